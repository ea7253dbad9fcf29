/*
 * Runs an artillery mission. After missionStarted is true, the start chatter plays at 5 s, and at
 * 20 s four primary destroy-equipment tasks are added, one per artillery group. From 30 s the
 * squad is polled for available strikes. When none remain, an artillery strike is added with
 * StrikePoped as its callback. nextArtyCheckAt moves forward 12 s after a grant, 5 s otherwise,
 * and another 12 s each time the callback runs. A reminder plays at 390 s.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class TetFourScript : CampaignMission
{
    // Task info
    [SkipRename]
    public List<SwapOnCollision> artyGroup1;
    [SkipRename]
    public List<SwapOnCollision> artyGroup2;
    [SkipRename]
    public List<SwapOnCollision> artyGroup3;
    [SkipRename]
    public List<SwapOnCollision> artyGroup4;

    // Private props
    private float startChatterAt = 5.0f;
    /// <summary>
    /// This is the next poll time in seconds. It only ever increases, through the poll below and
    /// through StrikePoped.
    /// </summary>
    private float nextArtyCheckAt = 30.0f;
    private bool artyFirstTimeDone;

    private float artyTaskLaunchAt = 20.0f;

    private float artyReminderAt = 6.5f * 60.0f; // 6.5 minutes

    // Chatters
    private List<ChatterLine> startChatter;
    private List<ChatterLine> artyAdded;
    private List<ChatterLine> artyFired;
    private List<ChatterLine> artyHit;
    private List<ChatterLine> artyReminder;
    private List<ChatterLine> artyFailure;

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission Four - Start!");

    }

    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        if (!missionStarted)
            return;
        // Setting the value to -1 marks the start chatter as played, so the != -1f test skips it
        // afterwards.
        if (startChatterAt != -1f && IsTimeFor(startChatterAt))
        {
            startChatterAt = -1f;
            LaunchChatterSequence(startChatter);
        }

        // Look for a strike on the squad
        if (IsTimeFor(nextArtyCheckAt))
        {
            // A strike is granted only when the squad has none available, so this loop never
            // stacks a new strike on one still waiting.
            if (PlayerData.CurrentSquad.Features.AvailableStrikes.Count == 0)
            {
                PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
                PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.ArtyStrike);
                // The first grant is silent; every later grant plays artyAdded.
                if (!artyFirstTimeDone) // No chatter the first time
                {
                    artyFirstTimeDone = true;
                }
                else
                {
                    LaunchChatterSequence(artyAdded);
                }

                // Reset counter
                nextArtyCheckAt += 12;
            }
            else
            {
                nextArtyCheckAt += 5;
            }
        }

        // Mission launching
        if (IsTimeFor(artyTaskLaunchAt))
        {
            artyTaskLaunchAt = -1f;
            // Each of the four tasks gets TimeTillEnd() as its deadline, so it runs for the rest
            // of the mission. substituteTaskLine swaps in the artillery task text. The four blocks
            // differ only in the group passed.
            MissionMaster.MissionDestroyEquipment task1 = new MissionMaster.MissionDestroyEquipment(artyGroup1);
            task1.SetDeadline(TimeTillEnd());
            task1.isPrimary = true;
            task1.Prepare(master);
            task1.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
            AddSandboxMission(task1);

            MissionMaster.MissionDestroyEquipment task2 = new MissionMaster.MissionDestroyEquipment(artyGroup2);
            task2.SetDeadline(TimeTillEnd());
            task2.isPrimary = true;
            task2.Prepare(master);
            task2.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
            AddSandboxMission(task2);

            MissionMaster.MissionDestroyEquipment task3 = new MissionMaster.MissionDestroyEquipment(artyGroup3);
            task3.SetDeadline(TimeTillEnd());
            task3.isPrimary = true;
            task3.Prepare(master);
            task3.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
            AddSandboxMission(task3);

            MissionMaster.MissionDestroyEquipment task4 = new MissionMaster.MissionDestroyEquipment(artyGroup4);
            task4.SetDeadline(TimeTillEnd());
            task4.isPrimary = true;
            task4.Prepare(master);
            task4.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
            AddSandboxMission(task4);
        }

        // Triggers
        if (IsTimeFor(artyReminderAt))
        {
            artyReminderAt = -1f;
            LaunchChatterSequence(artyReminder);
        }
    }

    // We have a new strike? Enable it and tell with the callback
    public void StrikePoped(SquadFeatures.StrikeAbility type)
    {
        // This runs through the callback registered with SetCallback before each grant. Besides
        // the chatter, it delays the next poll by another 12 s. For example, a poll due at 42
        // moves to 54.
        LaunchChatterSequence(artyFired);
        nextArtyCheckAt += 12;
    }


    /// <summary>
    /// This matches the four primary artillery tasks added at 20 s.
    /// </summary>
    public override int PrimariesToWin => 4;


    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);
        // Only destroy-equipment objectives play artyHit, and here those are the four artillery
        // tasks.
        if (objective.MissionType == MissionMaster.SandboxMission.MISSION_DESTROY_EQUIPMENT)
        {
            LaunchChatterSequence(artyHit);
        }

        Debug.Log("Nguyen Mission One - ObjectiveCompleted!");
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);

        // Every primary failure plays artyFailure; all primaries created in this file are
        // artillery tasks.
        if(objective.isPrimary)
            LaunchChatterSequence(artyFailure);
        Debug.Log("Nguyen Mission One - ObjectiveFailed!");

    }

    /// <summary>
    /// Builds the chatter lists once per instance. Each entry pairs a float T with a key string L
    /// and is passed to LaunchChatterSequence as a whole list.
    /// </summary>
    public TetFourScript()
    {
        startChatter = new List<ChatterLine>()
        {
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.1" },
            new ChatterLine() { T = 7.0f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.2" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.3" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.4" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.5" },
        };
        artyAdded = new List<ChatterLine>()
        {
            new ChatterLine() { T = 3.0f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.1" },
            new ChatterLine() { T = 3.0f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.2" },
        };
        artyFired = new List<ChatterLine>()
        {
            new ChatterLine() { T = 6.0f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.3" },
            new ChatterLine() { T = 3.0f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.4" },
        };
        artyHit = new List<ChatterLine>()
        {
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtilleryDestroyed.1" },
        };
        artyReminder = new List<ChatterLine>()
        {
            new ChatterLine() { T = 9.0f, L = "Nguyen.Scenario.Mission.4.Chatter.Reminder.1" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.4.Chatter.Reminder.2" },
        };
        artyFailure = new List<ChatterLine>()
        {
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtilleryDestroyed.1" },
        };
    }
}
