/*
 * Runs an evacuation mission through repeated PerformMission calls. StartMission makes the
 * player's soldiers inside the pickup zone invulnerable until the mission end time. PerformMission
 * then fires one-shot steps by seconds since start: at 10 s it marks the zone's soldiers for
 * evacuation and adds the primary evacuation objective, and at 30 s it adds a secondary
 * enemy-clearing objective. Radio chatter follows when the camera nears the zone, at the reminder
 * time, once the end time passes, and when the local helicopter holds every soldier to evacuate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.SkipRenameAttribute]
public class MagistralTwoScript : CampaignMission
{
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public InfantryUnitSpawn infantryToPickUp;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<UnitSpawn> infantryToClean;

    /// <summary>
    /// Seconds since start for the enemy objective (30) and the pickup (10); pickupAt is set to -1f
    /// when its step runs, and the approach check reads that value.
    /// </summary>
    private float killEnemyLaunchAt = 30f;
    private float pickupAt = 10f;
    private float visualDistance = 1000f;
    private float reminderTime = 300f;

    /// <summary>
    /// The helicopter must hold this many soldiers for the after-evacuation chatter; 10 applies
    /// only until the pickup step replaces it with the count actually found in the zone.
    /// </summary>
    private int amountToEvac = 10;

    /// <summary>
    /// Each ChatterLine pairs a time value T with a localization key L, and LaunchChatterSequence
    /// plays a list in order.
    /// </summary>
    List<ChatterLine> startChatter = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.1"},
        new ChatterLine {T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.2"},
        new ChatterLine {T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.3"},
        new ChatterLine {T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.4"},
        new ChatterLine {T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.5"}
    };

    List<ChatterLine> visualChatter = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Khost.Scenario.Mission.2.Chatter.OnApproach.1"},
        new ChatterLine {T = 7f, L = "Khost.Scenario.Mission.2.Chatter.OnApproach.2"},
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.OnApproach.3"),
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.OnApproach.4"),
        new ChatterLine(4f, "Khost.Scenario.Mission.2.Chatter.OverDowned.1"),
        new ChatterLine(3f, "Khost.Scenario.Mission.2.Chatter.OverDowned.2"),
        new ChatterLine(4f, "Khost.Scenario.Mission.2.Chatter.OverDowned.3"),
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.OverDowned.4"),
        new ChatterLine(2f, "Khost.Scenario.Mission.2.Chatter.OverDowned.5")
    };

    List<ChatterLine> evac = new List<ChatterLine> {
        new ChatterLine(5f, "Khost.Scenario.Mission.2.Chatter.AfterEvac.1"),
        new ChatterLine(5f, "Khost.Scenario.Mission.2.Chatter.AfterEvac.2")
    };

    List<ChatterLine> reminderChatter = new List<ChatterLine> {
        new ChatterLine(5f, "Khost.Scenario.Mission.2.Chatter.Waiting")
    };

    List<ChatterLine> failureChatter = new List<ChatterLine> {
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.Shelling.1"),
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.Shelling.2")
    };

    private bool firstVisualRange;
    private bool reminderStep;
    private bool failureStep;
    private bool afterEvac;

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission One - Start!");

        // Only soldiers inside the zone at this moment are covered by this call; the pickup step
        // queries the zone again on its own.
        List<WarriorController> soldiersInRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, infantryToPickUp.transform.position, infantryToPickUp.radius);
        soldiersInRange.ForEach(s => s.SetInvulnerabilityTill(MissionEndTime()));
        Debug.Log("Marked soldiers invincible!");

    }
    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        if (missionStarted)
        {
            if (IsTimeFor(killEnemyLaunchAt))
            {
                killEnemyLaunchAt = -1f;
                MissionMaster.MissionSearchAndDestroyInfantry newEnemyElim = new MissionMaster.MissionSearchAndDestroyInfantry(infantryToClean);
                newEnemyElim.SetDeadline(missionMaxTimer * 60f);
                newEnemyElim.Prepare(master);
                newEnemyElim.isSecondary = true;
                AddSandboxMission(newEnemyElim);
            }

            if (IsTimeFor(pickupAt))
            {
                pickupAt = -1f;
                List<WarriorController> soldiersInRange = Battlefield.GetSoldiersInRange(master.PlayerTeam, infantryToPickUp.transform.position, infantryToPickUp.radius);
                soldiersInRange.ForEach(w => w.MarkForEvac());
                MissionMaster.MissionEvacuateInfantry newPickUp = new MissionMaster.MissionEvacuateInfantry(infantryToPickUp, soldiersInRange.Count);
                // Subtracting the elapsed seconds gives the time that remains rather than the full
                // length: with missionMaxTimer 15, pickup at 10 s gives 900 - 10 = 890.
                newPickUp.SetDeadline(missionMaxTimer * 60f - SecondsSinceStart());
                newPickUp.Prepare(master);
                newPickUp.isPrimary = true;
                AddSandboxMission(newPickUp);
                amountToEvac = soldiersInRange.Count;

                LaunchChatterSequence(startChatter);
            }

            // This test for -1f keeps the approach chatter from playing before the evacuation
            // objective exists.
            if (pickupAt == -1f && !firstVisualRange && DistanceToCamera(infantryToPickUp.transform.position) < visualDistance)
            {
                firstVisualRange = true;
                LaunchChatterSequence(visualChatter);
            }

            // Plays only if the camera has not reached the zone by reminderTime; once the approach
            // chatter has played, it never plays.
            if (!reminderStep && !firstVisualRange && IsTimeFor(reminderTime))
            {
                reminderStep = true;
                LaunchChatterSequence(reminderChatter);
            }

            // MissionEndTime is compared with Time.time, so it is an absolute game time, the same
            // value passed to SetInvulnerabilityTill at start.
            if (!failureStep && Time.time > MissionEndTime())
            {
                failureStep = true;
                LaunchChatterSequence(failureChatter);
            }

            // Needs an exact match between the helicopter's evacuated count and amountToEvac, and
            // is skipped on frames with no local helicopter.
            if (!afterEvac && PhotonLauncher.Ref.CurrentLocalHelicopter != null && PhotonLauncher.Ref.CurrentLocalHelicopter.GetEvacuatedOnBoardCount() == amountToEvac)
            {
                afterEvac = true;
                LaunchChatterSequence(evac);
            }
        }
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
