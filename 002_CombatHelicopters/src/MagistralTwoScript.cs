/*
 * Runs an evacuation mission from PerformMission, which is polled each update. Soldiers around
 * infantryToPickUp are made invulnerable at start. At 10 seconds they are marked for pickup and an
 * evacuation objective is created. At 30 seconds a secondary objective to clear infantryToClean is
 * added. One-shot bool flags then gate several chatter sequences: the first approach within camera
 * range, a reminder if no approach happens, a shelling warning once the mission end time has
 * passed, and a closing sequence when the local helicopter carries everyone to be evacuated.
 */
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Map.Spawns;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class MagistralTwoScript : CampaignMission
{
    [SkipRename]
    public InfantryUnitSpawn infantryToPickUp;

    [SkipRename]
    public List<UnitSpawn> infantryToClean;

    /// <summary>
    /// Pickup at 10 s runs before the kill objective at 30 s. Both are set to -1 when done, and
    /// pickupAt == -1 is later read as "pickup already set up".
    /// </summary>
    private float killEnemyLaunchAt = 30f;
    private float pickupAt = 10f;
    private bool firstVisualRange = false;
    private float visualDistance = 1000f;
    private bool reminderStep = false;
    private float reminderTime = 300f;
    private bool failureStep = false;

    private bool afterEvac = false;

    /// <summary>
    /// Before pickup runs this holds 10. At pickup it is replaced by the number of soldiers
    /// actually found in range.
    /// </summary>
    private int amountToEvac = 10;

    private List<ChatterLine> startChatter = new List<ChatterLine>
    {
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.1" },
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.2" },
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.3" },
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.4" },
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.2.Chatter.AfterLeavingBase.5" }
    };

    private List<ChatterLine> visualChatter = new List<ChatterLine>
    {
        new ChatterLine { T = 5f, L = "Khost.Scenario.Mission.2.Chatter.OnApproach.1" },
        new ChatterLine { T = 7f, L = "Khost.Scenario.Mission.2.Chatter.OnApproach.2" },
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.OnApproach.3"),
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.OnApproach.4"),
        new ChatterLine(4f, "Khost.Scenario.Mission.2.Chatter.OverDowned.1"),
        new ChatterLine(3f, "Khost.Scenario.Mission.2.Chatter.OverDowned.2"),
        new ChatterLine(4f, "Khost.Scenario.Mission.2.Chatter.OverDowned.3"),
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.OverDowned.4"),
        new ChatterLine(2f, "Khost.Scenario.Mission.2.Chatter.OverDowned.5")
    };
    
    private List<ChatterLine> evac = new List<ChatterLine>
    {
        new ChatterLine(5f, "Khost.Scenario.Mission.2.Chatter.AfterEvac.1"),
        new ChatterLine(5f, "Khost.Scenario.Mission.2.Chatter.AfterEvac.2")
    };
    
    private List<ChatterLine> reminderChatter = new List<ChatterLine>
    {
        new ChatterLine(5f, "Khost.Scenario.Mission.2.Chatter.Waiting")
    };
    
    private List<ChatterLine> failureChatter = new List<ChatterLine>
    {
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.Shelling.1"),
        new ChatterLine(7f, "Khost.Scenario.Mission.2.Chatter.Shelling.2")
    };
    
    /// <summary>
    /// Called before Match start.
    /// </summary>
    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission One - Start!");
        
        // Soldiers of the player's team within the pickup spawn's radius stay invulnerable until
        // MissionEndTime(). This covers the same radius that is later used to pick who gets
        // evacuated.
        Battlefield.GetSoldiersInRange(master.PlayerTeam, this.infantryToPickUp.transform.position, this.infantryToPickUp.radius)
            .ForEach(s => s.SetInvulnerabilityTill(this.MissionEndTime()));
        
        Debug.Log("Marked soldiers invincible!");
    }

    /// <summary>
    /// Called in each Update cycle of HistoricMissionMaster script.
    /// </summary>
    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        
        if (missionStarted)
        {
            if (IsTimeFor(this.killEnemyLaunchAt))
            {
                this.killEnemyLaunchAt = -1f;
                
                MissionMaster.MissionSearchAndDestroyInfantry missionKill = new MissionMaster.MissionSearchAndDestroyInfantry(
                    this.infantryToClean);
                // missionMaxTimer * 60 puts the limit in seconds. Unlike the evac deadline,
                // nothing is subtracted for time already elapsed.
                missionKill.SetDeadline(this.missionMaxTimer * 60f);
                missionKill.Prepare(master);
                missionKill.isSecondary = true;
                this.AddSandboxMission(missionKill);
            }
            
            if (IsTimeFor(this.pickupAt))
            {
                this.pickupAt = -1f;
                var soldiersToEvacuate = Battlefield.GetSoldiersInRange(master.PlayerTeam, this.infantryToPickUp.transform.position,
                    this.infantryToPickUp.radius);
                // Soldiers are marked and counted at this moment only. Soldiers who enter the
                // radius later are not part of the evac objective.
                soldiersToEvacuate.ForEach(w => w.MarkForEvac(false));
                
                MissionMaster.MissionEvacuateInfantry missionEvac =
                    new MissionMaster.MissionEvacuateInfantry(this.infantryToPickUp, soldiersToEvacuate.Count);
                // The time left in the mission. For example, if missionMaxTimer were 15, then 900
                // s minus about 10 s elapsed gives an 890 s deadline.
                missionEvac.SetDeadline(this.missionMaxTimer * 60f - this.SecondsSinceStart());
                missionEvac.Prepare(master);
                missionEvac.isPrimary = true;
                this.AddSandboxMission(missionEvac);
                this.amountToEvac = soldiersToEvacuate.Count;

                LaunchChatterSequence(this.startChatter);
            }

            // Approach chatter waits until the pickup step has run, then plays the first time the
            // camera comes within 1000 units of the pickup point.
            if (this.pickupAt == -1f && !this.firstVisualRange &&
                this.DistanceToCamera(this.infantryToPickUp.transform.position) < this.visualDistance)
            {
                this.firstVisualRange = true;
                LaunchChatterSequence(this.visualChatter);
            }
            
            // The reminder plays once at 300 s, and only if the player has not yet come within
            // visual range.
            if (!this.reminderStep && !this.firstVisualRange && this.IsTimeFor(this.reminderTime))
            {
                this.reminderStep = true;
                LaunchChatterSequence(this.reminderChatter);
            }

            // Compares Unity's Time.time to MissionEndTime(), the same limit used for the
            // soldiers' invulnerability.
            if (!this.failureStep && Time.time > MissionEndTime())
            {
                this.failureStep = true;
                LaunchChatterSequence(this.failureChatter);
            }

            // Plays the closing chatter once, when the local helicopter's on-board evacuee count
            // equals the count taken at pickup. If no soldiers were found, that count is 0, and
            // the sequence plays as soon as a local helicopter exists.
            if (!this.afterEvac && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter != null && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter.GetEvacuatedOnBoardCount() == this.amountToEvac)
            {
                this.afterEvac = true;
                LaunchChatterSequence(this.evac);
            }
        }
    }
    
    /// <summary>
    /// Return true if mission is sort of evacuation.
    /// Used for special HUD effect.
    /// </summary>
    public override bool IsEvacuationMission => true;
    
    /// <summary>
    /// Called after Objective Completed.
    /// </summary>
    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);
        Debug.Log("Nguyen Mission One - ObjectiveCompleted!");
    }

    /// <summary>
    /// Called after Objective Failed.
    /// </summary>
    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);
        Debug.Log("Nguyen Mission One - ObjectiveFailed!");
    }
}
