/*
 * Runs an evacuation mission through repeated PerformMission calls, after StartMission has made
 * the player's soldiers in the pickup zone invulnerable until the mission end time. At 10 s a
 * secondary enemy-clearing objective is added, and at 30 s the zone's soldiers are marked for
 * evacuation and the primary evacuation objective starts. When the camera first comes within range
 * of the zone, the approach chatter starts and green smoke is switched on 30 seconds later through
 * Invoke. Reminder and failure chatter play once each, guarded by boolean flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.SkipRenameAttribute]
public class MissionOneScript : CampaignMission
{
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<UnitSpawn> infantryToKill;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public InfantryUnitSpawn infantryToPickUp;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public GameObject greenSmoke;

    /// <summary>
    /// Explicit launched flags guard the two timed objectives, so the trigger times keep their
    /// values.
    /// </summary>
    private bool killEnemyLaunched;
    private bool pickupLaunched;
    private float killEnemyLaunchAt = 10f;
    private float pickupAt = 30f;
    private float visualDistance = 1000f;
    private float reminderTime = 300f;

    List<ChatterLine> startChatter = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.1.Chatter.Start.1"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.1.Chatter.Start.2"}
    };

    List<ChatterLine> visualChatter = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.1.Chatter.Visual.1"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.1.Chatter.Close.1"},
        new ChatterLine (12f, "Nguyen.Scenario.Mission.1.Chatter.Close.2"),
        new ChatterLine (5f, "Nguyen.Scenario.Mission.1.Chatter.Close.3"),
        new ChatterLine (5f, "Nguyen.Scenario.Mission.1.Chatter.Close.4"),
        new ChatterLine (5f, "Nguyen.Scenario.Mission.1.Chatter.Close.5"),
        new ChatterLine (5f, "Nguyen.Scenario.Mission.1.Chatter.Close.6")
    };

    List<ChatterLine> partialEvac = new List<ChatterLine> {
        new ChatterLine (1f, "Nguyen.Scenario.Mission.1.Chatter.PartialEvac.1")
    };

    List<ChatterLine> reminderChatter = new List<ChatterLine> {
        new ChatterLine (1f, "Nguyen.Scenario.Mission.1.Chatter.Reminder.1")
    };

    List<ChatterLine> failureChatter = new List<ChatterLine> {
        new ChatterLine (7f, "Nguyen.Scenario.Mission.1.Chatter.Failure.1"),
        new ChatterLine (7f, "Nguyen.Scenario.Mission.1.Chatter.Failure.2")
    };

    private bool firstVisualRange;
    private bool reminderStep;
    private bool failureStep;
    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission One - Start!");

        List<WarriorController> soldiersInRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, infantryToPickUp.transform.position, infantryToPickUp.radius);
        soldiersInRange.ForEach(s => s.SetInvulnerabilityTill(MissionEndTime()));
        Debug.Log("Marked soldiers invincible!");
    }

    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        if (missionStarted)
        {
            if (!killEnemyLaunched && IsTimeFor(killEnemyLaunchAt))
            {
                killEnemyLaunched = true;
                MissionMaster.MissionSearchAndDestroyInfantry newEnemyElim = new MissionMaster.MissionSearchAndDestroyInfantry(infantryToKill);
                // The enemy objective gets half the mission length: missionMaxTimer 20 gives 20 *
                // 60 / 2 = 600.
                newEnemyElim.SetDeadline(missionMaxTimer*60f/2f);
                newEnemyElim.Prepare(master);
                newEnemyElim.isSecondary = true;
                AddSandboxMission(newEnemyElim);
            }

            if (!pickupLaunched && IsTimeFor(pickupAt))
            {
                pickupLaunched = true;
                // Soldiers are counted again at 30 s instead of reusing the StartMission query, so
                // the objective expects whoever is in the zone now.
                List<WarriorController> soldiersInRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, infantryToPickUp.transform.position, infantryToPickUp.radius);
                soldiersInRange.ForEach(w => w.MarkForEvac());
                MissionMaster.MissionEvacuateInfantry newPickUp = new MissionMaster.MissionEvacuateInfantry(infantryToPickUp, soldiersInRange.Count);
                newPickUp.SetDeadline(missionMaxTimer*60f - SecondsSinceStart());
                newPickUp.Prepare(master);
                newPickUp.isPrimary = true;
                AddSandboxMission(newPickUp);

                LaunchChatterSequence(startChatter);
            }

            // Gated on pickupLaunched, so the approach chatter and the smoke come only after the
            // evacuation objective exists.
            if (pickupLaunched && !firstVisualRange && DistanceToCamera(infantryToPickUp.transform.position) < visualDistance)
            {
                firstVisualRange = true;
                LaunchChatterSequence(visualChatter);
                // Invoke finds the method by its name string, so renaming PopSmoke stops the smoke
                // without any compile error.
                Invoke("PopSmoke", 30f);
            }

            // Once the approach chatter has played, this reminder never plays.
            if (!reminderStep && !firstVisualRange && IsTimeFor(reminderTime))
            {
                reminderStep = true;
                LaunchChatterSequence(reminderChatter);
            }

            // Plays once, on the first frame whose Time.time is past the mission end time.
            if (!failureStep && Time.time > MissionEndTime())
            {
                failureStep = true;
                LaunchChatterSequence(failureChatter);
            }
        }
    }

    /// <summary>
    /// Takes no parameters because Invoke cannot pass any.
    /// </summary>
    void PopSmoke() 
    {
        greenSmoke.SetActiveWithTest(true);
    }

    public override bool IsEvacuationMission
    {
        get
        {
            return true;
        }
    }


    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);
        Debug.Log("Nguyen Mission One - ObjectiveCompleted!");
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);
        Debug.Log("Nguyen Mission One - ObjectiveFailed!");
    }

}
