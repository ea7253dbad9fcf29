/*
 * Scripts a two-part mission that needs four primary objectives. At 20 s the first part adds an
 * infantry objective for infantryKarheil and a vehicle objective for one spawn from
 * vehiclesKarheil, both running out about 300 s after start. At 300 s the second part adds an
 * infantry objective for infantryNavaykot. At 360 s a convoy spawn is filled with no objective of
 * its own, and at 450 s a second convoy spawn is filled and becomes the last target. Chatter marks
 * each stage, and the completion and failure overrides choose which part's chatter to play from
 * the running primary completion count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class MagistralFourScript : CampaignMission
{
    [SkipRename]
    public List<UnitSpawn> infantryKarheil;
    [SkipRename]
    public List<UnitSpawn> vehiclesKarheil;
    [SkipRename]
    public UnitSpawn attackConvoyNavaykot;
    [SkipRename]
    public List<UnitSpawn> infantryNavaykot;
    [SkipRename]
    public UnitSpawn convoyNavaykot;

    /// <summary>
    /// Event times are seconds after MissionStartTime; each is set to -1 once fired, so it fires
    /// only once.
    /// </summary>
    private float startChatterAt = 5;
    private List<ChatterLine> startChatter = new List<ChatterLine>
    {
        new ChatterLine() {T = 7, L = "Khost.Scenario.Mission.4.Chatter.Waiting.1"},
        new ChatterLine() {T = 3, L = "Khost.Scenario.Mission.4.Chatter.Waiting.2"}
    };

    /// <summary>
    /// Set to true once the camera comes within visualDistance (1200 units) of the first
    /// infantryKarheil spawn, so visualChatter plays only once.
    /// </summary>
    private bool visualRange;
    private float visualDistance = 1200;
    private List<ChatterLine> visualChatter = new List<ChatterLine>
    {
        new ChatterLine() {T = 5, L = "Khost.Scenario.Mission.4.Chatter.FirstAttack.1"},
        new ChatterLine() {T = 15, L = "Khost.Scenario.Mission.4.Chatter.FirstAttack.2"},
        new ChatterLine(5,"Khost.Scenario.Mission.4.Chatter.FirstAttack.3"),
    };

    private List<ChatterLine> firstInfantryKillButNoVehicle = new List<ChatterLine>
    {
        new ChatterLine(10, "Khost.Scenario.Mission.4.Chatter.FirstAttack.4"),
        new ChatterLine(3, "Khost.Scenario.Mission.4.Chatter.FirstAttack.5"),
    };

    private List<ChatterLine> firstPartDone = new List<ChatterLine>
    {
        new ChatterLine(8, "Khost.Scenario.Mission.4.Chatter.FirstAttack.10"),
    };

    private List<ChatterLine> firstPartFailed = new List<ChatterLine>
    {
        new ChatterLine(8, "Khost.Scenario.Mission.4.Chatter.FirstAttack.9"),
    };

    private float firstWaveAt = 20;
    private float secondWaveAt = 300;

    private List<ChatterLine> secondPartStart = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.1"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.2"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.3"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.4"),
    };

    private float ourConvoyAt = 360;

    private List<ChatterLine> convoyStart = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.5"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.6"),
    };

    private float enemyConvoyAt = 450;

    private List<ChatterLine> convoyEnemy = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.7"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.8"),
    };

    private List<ChatterLine> secondPartFailed = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.12"),
    };

    private List<ChatterLine> secondPartDone = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.13"),
        new ChatterLine(5, "Khost.Scenario.Mission.4.Chatter.SecondAttack.14"),
    };

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);

        UnityEngine.Debug.Log("MagistralFourScript - Start!");
    }

    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);

        if (missionStarted)
        {
            if (IsTimeFor(this.startChatterAt))
            {
                this.startChatterAt = -1;
                this.LaunchChatterSequence(this.startChatter);
            }

            if (!visualRange)
            {
                // Requires infantryKarheil to hold at least one spawn.
                if (DistanceToCamera(this.infantryKarheil[0].transform.position) < visualDistance)
                {
                    visualRange = true;
                    LaunchChatterSequence(visualChatter);
                }

            }

            if (IsTimeFor(this.firstWaveAt))
            {
                // waveStart is copied before the reset to -1, so the deadline is 300 - 20 = 280
                // seconds. That is the same kind of remaining-seconds value the other objectives
                // get from TimeTillEnd, so the first part runs out when the second wave opens at
                // 300 s.
                float waveStart = this.firstWaveAt;
                this.firstWaveAt = -1;

                MissionMaster.MissionSearchAndDestroyInfantry mission = new MissionMaster.MissionSearchAndDestroyInfantry(infantryKarheil);
                mission.SetDeadline(300 - waveStart);
                mission.Prepare(master);
                mission.isPrimary = true;
                this.AddSandboxMission(mission);

                // Only the single spawn returned by vehiclesKarheil.Random() becomes the target of
                // this objective.
                MissionMaster.MissionDestroyVehicles vehicleMission = new MissionMaster.MissionDestroyVehicles(vehiclesKarheil.Random());
                vehicleMission.SetDeadline(300 - waveStart);
                vehicleMission.Prepare(master);
                vehicleMission.isPrimary = true;
                this.AddSandboxMission(vehicleMission);

            }

            if (IsTimeFor(this.secondWaveAt))
            {

                this.secondWaveAt = -1;

                MissionMaster.MissionSearchAndDestroyInfantry mission = new MissionMaster.MissionSearchAndDestroyInfantry(infantryNavaykot);
                mission.SetDeadline(TimeTillEnd());
                mission.Prepare(master);
                mission.isPrimary = true;
                this.AddSandboxMission(mission);

                LaunchChatterSequence(secondPartStart);
            }

            if (IsTimeFor(this.ourConvoyAt))
            {
                this.ourConvoyAt = -1;

                UnityEngine.Debug.Log("Spawning our convoy");
                // This convoy has no objective attached, so it adds nothing to the completion or
                // failure counts.
                this.TriggerRespawn(this.attackConvoyNavaykot);
                LaunchChatterSequence(convoyStart);
            }

            if (IsTimeFor(this.enemyConvoyAt))
            {
                this.enemyConvoyAt = -1;
                UnityEngine.Debug.Log("Spawning enemy convoy");
                // The enemy convoy is filled and then made the fourth primary objective, with the
                // rest of the mission clock as its deadline.
                this.TriggerRespawn(this.convoyNavaykot);
                LaunchChatterSequence(convoyEnemy);

                MissionMaster.MissionDestroyVehicles mission = new MissionMaster.MissionDestroyVehicles(this.convoyNavaykot);
                mission.SetDeadline(TimeTillEnd());
                mission.Prepare(master);
                mission.isPrimary = true;
                this.AddSandboxMission(mission);
            }


        }
    }

    private IEnumerator LaunchConvoy(UnitSpawn spawnConvoyToLaunch)
    {
        VehicleUnitSpawn spawn = (VehicleUnitSpawn)spawnConvoyToLaunch;

        foreach (MissionMaster.UnitChoice unit in spawn.units)
        {
            Vehicle produced = spawn.ProduceVehicle(unit.prefab.name, master.PlayerTeam, 0, spawn.specialPath);
            yield return new WaitForSeconds(3f);
        }
    }

    public override bool IsEvacuationMission
    {
        get
        {
            return false;
        }
    }

    public override int PrimariesToWin
    {
        get
        {
            // Four primaries: the two first-part objectives, the Navaykot infantry and the enemy
            // convoy.
            return 4;
        }
    }

    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);

        if (objective.isPrimary)
        {
            // The count already includes this objective. A type 10 objective finishing as the
            // first primary plays firstInfantryKillButNoVehicle. The second primary of either type
            // plays firstPartDone, and the fourth plays secondPartDone. The order of completion,
            // not which objective finished, picks the chatter.
            if (this.primaryCompleted == 1 && objective.MissionType == 10)
                this.LaunchChatterSequence(this.firstInfantryKillButNoVehicle);

            if (this.primaryCompleted == 2)
                LaunchChatterSequence(firstPartDone);
            else if (this.primaryCompleted == 4)
                LaunchChatterSequence(secondPartDone);
        }

        UnityEngine.Debug.Log("MagistralFourScript - ObjectiveCompleted!, type = " + objective.MissionType);


    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);
        // Fewer than two completed primaries means the first-part failure chatter, otherwise the
        // second-part one. A failed primary also fails the whole mission through the base
        // IsMissionFailed.
        if (objective.isPrimary)
            if (this.primaryCompleted < 2)
                LaunchChatterSequence(firstPartFailed);
            else
                LaunchChatterSequence(secondPartFailed);
        UnityEngine.Debug.Log("MagistralFourScript - ObjectiveFailed!, type = " + objective.MissionType);
    }
}
