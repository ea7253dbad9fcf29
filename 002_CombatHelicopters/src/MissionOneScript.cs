/*
 * Scripts an evacuation mission. At start, friendly soldiers inside the pickup zone are made
 * invulnerable until MissionEndTime(). After that, PerformMission runs one-shot steps, each
 * guarded by a bool flag, but only once missionStarted is true. At 10 s a secondary kill task is
 * added, and at 30 s the primary evacuation task is added with the start chatter. When
 * DistanceToCamera of the pickup point first drops below 1000, the visual chatter plays and green
 * smoke appears 30 s later. A reminder plays at 300 s only if that point was never approached, and
 * failure chatter plays once Time.time passes MissionEndTime().
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class MissionOneScript : CampaignMission
{
    // Task info
    [SkipRename]
    public List<UnitSpawn> infantryToKill;

    [SkipRename]
    public InfantryUnitSpawn infantryToPickUp;

    [SkipRename]
    public GameObject greenSmoke;

    // Private props
    private float killEnemyLaunchAt = 10.0f;
    private bool killEnemyLaunched;

    private float pickupAt = 30f;
    private bool pickupLaunched;

    private bool firstVisualRange;
    private readonly float visualDistance = 1000f;

    private bool reminderStep;
    private float reminderTime = 300f; // At 5 min

    private bool failureStep;

    // Chaters
    private List<ChatterLine> startChatter;
    private List<ChatterLine> visualChatter;
    private List<ChatterLine> partialEvac;
    private List<ChatterLine> reminderChatter;
    private List<ChatterLine> failureChatter;

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission One - Start!");

        // Make sure the pickup infantry is safe
        var units = Battlefield.GetSoldiersInRange(master.PlayerTeam, infantryToPickUp.transform.position, infantryToPickUp.radius);
        // This uses the same radius query as the pickup step, so the soldiers counted for
        // evacuation are normally these protected ones. Protection lasts until MissionEndTime(),
        // the same value the failure check compares Time.time against.
        units.ForEach(s => { s.SetInvulnerabilityTill(MissionEndTime()); });
        Debug.Log("Marked soldiers invincible!");
    }


    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        // Until the caller passes missionStarted true, only the base update runs and none of the
        // timed steps below can fire.
        if (!missionStarted)
            return;
        // Kill enemy
        if (!killEnemyLaunched && IsTimeFor(killEnemyLaunchAt))
        {
            killEnemyLaunched = true;
            MissionMaster.MissionSearchAndDestroyInfantry task =
                new MissionMaster.MissionSearchAndDestroyInfantry(infantryToKill);
            // The deadline is half the mission length in seconds. For example, missionMaxTimer 20
            // gives 20 * 60 / 2 = 600.
            task.SetDeadline(missionMaxTimer * 60f / 2f);
            task.Prepare(master);
            task.isSecondary = true;
            AddSandboxMission(task);
        }

        // Setup mission
        if (!pickupLaunched && IsTimeFor(pickupAt))
        {
            pickupLaunched = true;

            var units = Battlefield.GetSoldiersInRange(master.PlayerTeam, infantryToPickUp.transform.position,
                infantryToPickUp.radius);
            // Soldiers are flagged and counted at this moment, and units.Count becomes the task's
            // expected number. Soldiers who enter the zone later are not part of that count.
            units.ForEach(w => { w.MarkForEvac(false); });

            // Pickup all units in range
            MissionMaster.MissionEvacuateInfantry task =
                new MissionMaster.MissionEvacuateInfantry(infantryToPickUp, units.Count);
            // The deadline is whatever remains of the mission. For example, with missionMaxTimer
            // 20 and launch at 30 s: 1200 - 30 = 1170.
            task.SetDeadline(missionMaxTimer * 60f - SecondsSinceStart());
            task.Prepare(master);
            task.isPrimary = true;
            AddSandboxMission(task);
            // Launch chatter
            LaunchChatterSequence(startChatter);
        }

        // Visual guideline
        if (pickupLaunched && !firstVisualRange &&
            DistanceToCamera(infantryToPickUp.transform.position) < visualDistance)
        {
            firstVisualRange = true;
            LaunchChatterSequence(visualChatter);
            // Green smoke
            Invoke("PopSmoke", 30f);
        }

        // Reminder
        if (!reminderStep && !firstVisualRange && IsTimeFor(reminderTime))
        {
            reminderStep = true;
            LaunchChatterSequence(reminderChatter);
        }

        // Failure
        if (!failureStep && Time.time > MissionEndTime())
        {
            failureStep = true;
            LaunchChatterSequence(failureChatter);
        }
    }

    private void PopSmoke()
    {
        greenSmoke.SetActive(true);
    }

    public override bool IsEvacuationMission => true;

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

    /// <summary>
    /// The private chatter lists are built here once per instance. Each entry pairs a float T with
    /// a key string L, and each list is passed whole to LaunchChatterSequence.
    /// </summary>
    public MissionOneScript()
    {
        startChatter = new List<ChatterLine>()
        {
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Start.1"},
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Start.2"},
        };
        visualChatter = new List<ChatterLine>()
        {
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Visual.1"},
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Close.1"},
            new ChatterLine() {T = 12.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Close.2"},
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Close.3"},
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Close.4"},
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Close.5"},
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Close.6"},
        };
        partialEvac = new List<ChatterLine>()
        {
            new ChatterLine() {T = 1.0f, L = "Nguyen.Scenario.Mission.1.Chatter.PartialEvac.1"},
        };
        reminderChatter = new List<ChatterLine>()
        {
            new ChatterLine() {T = 1.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Reminder.1"}
        };
        failureChatter = new List<ChatterLine>()
        {
            new ChatterLine() {T = 7.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Failure.1"},
            new ChatterLine() {T = 7.0f, L = "Nguyen.Scenario.Mission.1.Chatter.Failure.2"}
        };
    }
}
