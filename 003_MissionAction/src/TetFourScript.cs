/*
 * Runs a mission with four artillery groups to destroy while the squad is granted artillery
 * strikes one at a time. PerformMission polls nextArtyCheckAt: when the squad holds no strike, it
 * registers StrikePoped as the callback, grants one ArtyStrike and checks again 12 s later;
 * otherwise it checks again in 5 s. StrikePoped plays chatter and pushes the next check back
 * another 12 s. At 20 s four primary destroy-equipment objectives are added, one per group, each
 * with its deadline at TimeTillEnd(). Chatter also plays at 5 s, as a reminder at 390 s, when a
 * strike is granted again, and on completions and primary failures.
 */
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.SkipRenameAttribute]
public class TetFourScript : CampaignMission
{
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<SwapOnCollision> artyGroup1;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<SwapOnCollision> artyGroup2;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<SwapOnCollision> artyGroup3;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<SwapOnCollision> artyGroup4;

    /// <summary>
    /// Seconds since start. nextArtyCheckAt is a moving poll time that every check and every fired
    /// strike move forward; the other three are set to -1f after they fire.
    /// </summary>
    private float startChatterAt = 5f;
    private float nextArtyCheckAt = 30f;
    private float artyTaskLaunchAt = 20f;
    private float artyReminderAt = 390f;


    List<ChatterLine> startChatter = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.1"},
        new ChatterLine {T = 7f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.2"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.3"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.4"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.4.Chatter.Start.5"}
    };

    List<ChatterLine> artyAdded = new List<ChatterLine> {
        new ChatterLine {T = 3f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.1"},
        new ChatterLine {T = 3f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.2"}
    };

    List<ChatterLine> artyFired = new List<ChatterLine> {
        new ChatterLine {T = 6f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.3"},
        new ChatterLine {T = 3f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtillerySpootted.4"}
    };

    List<ChatterLine> artyHit = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtilleryDestroyed.1"}
    };

    List<ChatterLine> artyReminder = new List<ChatterLine> {
        new ChatterLine {T = 9f, L = "Nguyen.Scenario.Mission.4.Chatter.Reminder.1"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.4.Chatter.Reminder.2"}
    };

    List<ChatterLine> artyFailure = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.4.Chatter.ArtilleryDestroyed.1"}
    };

    /// <summary>
    /// Stays false until the first strike grant, so the strike-added chatter is skipped for the
    /// first strike and plays for every later one.
    /// </summary>
    private bool artyFirstTimeDone;

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission Four - Start!");
    }

    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        if (missionStarted)
        {
            if (startChatterAt != -1f && IsTimeFor(startChatterAt))
            {
                startChatterAt = -1f;
                LaunchChatterSequence(startChatter);
            }

            if (IsTimeFor(nextArtyCheckAt))
            {
                // Worked example: at 30 s there is no strike, so one is granted and the next check
                // moves to 42; if it is still unused at 42, the check moves to 47; if it is fired
                // at 45, StrikePoped moves the check from 47 to 59, where a new strike is granted.
                if (PlayerData.CurrentSquad.Features.AvailableStrikes.Count == 0)
                {
                    // The callback is registered on every grant, before the strike is added.
                    PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
                    PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.ArtyStrike);
                    if (!artyFirstTimeDone)
                    {
                        artyFirstTimeDone = true;
                    } else
                    {
                        LaunchChatterSequence(artyAdded);
                    }
                    nextArtyCheckAt += 12f;
                } else
                {
                    nextArtyCheckAt += 5f;
                }
            }

            if (IsTimeFor(artyTaskLaunchAt))
            {
                artyTaskLaunchAt = -1f;
                // All four tasks get the same setup: a deadline at TimeTillEnd(), primary status,
                // and a shared substitute task-line key assigned after Prepare.
                MissionMaster.MissionDestroyEquipment artyTask1 = new MissionMaster.MissionDestroyEquipment(artyGroup1);
                artyTask1.SetDeadline(TimeTillEnd());
                artyTask1.isPrimary = true;
                artyTask1.Prepare(master);
                artyTask1.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
                AddSandboxMission(artyTask1);

                MissionMaster.MissionDestroyEquipment artyTask2 = new MissionMaster.MissionDestroyEquipment(artyGroup2);
                artyTask2.SetDeadline(TimeTillEnd());
                artyTask2.isPrimary = true;
                artyTask2.Prepare(master);
                artyTask2.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
                AddSandboxMission(artyTask2);

                MissionMaster.MissionDestroyEquipment artyTask3 = new MissionMaster.MissionDestroyEquipment(artyGroup3);
                artyTask3.SetDeadline(TimeTillEnd());
                artyTask3.isPrimary = true;
                artyTask3.Prepare(master);
                artyTask3.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
                AddSandboxMission(artyTask3);

                MissionMaster.MissionDestroyEquipment artyTask4 = new MissionMaster.MissionDestroyEquipment(artyGroup4);
                artyTask4.SetDeadline(TimeTillEnd());
                artyTask4.isPrimary = true;
                artyTask4.Prepare(master);
                artyTask4.substituteTaskLine = "Sandbox.Mission.MissionDestroyArtillery";
                AddSandboxMission(artyTask4);
            }

            // Plays at 390 s whether or not any artillery has been destroyed.
            if (IsTimeFor(artyReminderAt))
            {
                artyReminderAt = -1f;
                LaunchChatterSequence(artyReminder);
            }
        }
    }

    /// <summary>
    /// Reached through the callback set at each grant; the 12 s push delays the next grant after a
    /// strike is used.
    /// </summary>
    public void StrikePoped(SquadFeatures.StrikeAbility type)
    {
        LaunchChatterSequence(artyFired);
        nextArtyCheckAt+= 12f;
    }

    public override int PrimariesToWin
    {
        get
        {
            // Four, equal to the number of artillery objectives created at 20 s.
            return 4;
        }
    }

    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);
        // The hit chatter plays only for objectives whose MissionType is 13; other completions
        // only log.
        if (objective.MissionType == 13)
        {
            LaunchChatterSequence(artyHit);
        }
        Debug.Log("Nguyen Mission One - ObjectiveCompleted!");
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);
        
        // Only primaries trigger this, and all four artillery tasks are primary.
        if (objective.isPrimary)
        {
            LaunchChatterSequence(artyFailure);
        }

        Debug.Log("Nguyen Mission One - ObjectiveFailed!");
    }
}
