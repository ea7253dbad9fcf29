/*
 * Scripts a timed mission with three primary objectives on top of CampaignMission. Each
 * PerformMission call checks one-shot timers measured from mission start: chatter at 5 s, an
 * infantry objective for infantry1 at 20 s and another for infantry2 at 60 s. At 180 s the caravan
 * spawn is filled and an objective to destroy its vehicles is added. Camera-distance checks start
 * more chatter when the camera nears the first infantry1 spawn or any existing caravan vehicle.
 * The completion override picks follow-up chatter from the objective's type and the running
 * primary count.
 */
using System.Collections.Generic;

using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class MagistralFiveScript : CampaignMission
{

    [SkipRename]
    public List<UnitSpawn> infantry1;

    [SkipRename]
    public List<UnitSpawn> infantry2;

    [SkipRename]
    public UnitSpawn caravan;

    /// <summary>
    /// Event times are seconds after MissionStartTime; each is set to -1 once fired, so IsTimeFor
    /// never fires it again.
    /// </summary>
    private float startChatterAt = 5;
    private List<ChatterLine> startChatter = new List<ChatterLine>
    {
        new ChatterLine() {T = 5, L = "Khost.Scenario.Mission.5.Chatter.TakeOff.1"},
        new ChatterLine() {T = 3, L = "Khost.Scenario.Mission.5.Chatter.TakeOff.2"}
    };

    /// <summary>
    /// Set to true once the in-zone chatter starts, so that chatter plays only once.
    /// </summary>
    private bool inZoneChatter = false;

    private List<ChatterLine> inZoneChatterLines = new List<ChatterLine>
    {
        new ChatterLine() {T = 5, L = "Khost.Scenario.Mission.5.Chatter.TakeOff.3"},
        new ChatterLine() {T = 15, L = "Khost.Scenario.Mission.5.Chatter.TakeOff.4"},
        new ChatterLine() {T = 5, L = "Khost.Scenario.Mission.5.Chatter.TakeOff.5"}
    };

    private float firstWaveAt = 20;

    private List<ChatterLine> infantryOne = new List<ChatterLine>
    {
        new ChatterLine() {T = 5, L = "Khost.Scenario.Mission.5.Chatter.InfantryDone.1"},
        new ChatterLine() {T = 5, L = "Khost.Scenario.Mission.5.Chatter.InfantryDone.2"},
    };

    private float secondWaveAt = 60;

    private float caravatStartAt = 180;

    private bool caravanSpotted = false;

    /// <summary>
    /// Distances from the main camera in world units: 4000 to reach the infantry zone and 1000 to
    /// spot a caravan vehicle.
    /// </summary>
    private float zoneDistance = 4000;
    private float vehicleSpottingDistance = 1000;

    private List<ChatterLine> vehicleSpot = new List<ChatterLine>
    {
        new ChatterLine(4, "Khost.Scenario.Mission.5.Chatter.VehicleSpot.1"),
        new ChatterLine(4, "Khost.Scenario.Mission.5.Chatter.VehicleSpot.2"),
    };

    private List<ChatterLine> vehicleDone = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.5.Chatter.VehicleDone.1"),
        new ChatterLine(5, "Khost.Scenario.Mission.5.Chatter.VehicleDone.2"),
    };

    private List<ChatterLine> bigInfantryDone = new List<ChatterLine>
    {
        new ChatterLine(8, "Khost.Scenario.Mission.5.Chatter.BigDone.1"),
        new ChatterLine(8, "Khost.Scenario.Mission.5.Chatter.BigDone.2"),
    };

    private List<ChatterLine> finish = new List<ChatterLine>
    {
        new ChatterLine(5, "Khost.Scenario.Mission.5.Chatter.Finish.1"),
    };

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);

        UnityEngine.Debug.Log("MagistralFiveScript - Start!");
    }

    public override void PerformMission(bool missionStarted = false)
    {
        // The base call runs first, so spawns refill and settled objectives are handled before
        // this frame adds new ones.
        base.PerformMission(missionStarted);

        if (missionStarted)
        {
            if (IsTimeFor(this.startChatterAt))
            {
                this.startChatterAt = -1;
                this.LaunchChatterSequence(this.startChatter);
            }

            if (!inZoneChatter)
            {
                // Reads infantry1[0], so infantry1 must not be empty in the scene setup.
                if (DistanceToCamera(this.infantry1[0].transform.position) < zoneDistance)
                {
                    inZoneChatter = true;
                    LaunchChatterSequence(inZoneChatterLines);
                }
            }

            if (IsTimeFor(this.firstWaveAt))
            {
                this.firstWaveAt = -1;

                MissionMaster.MissionSearchAndDestroyInfantry mission = new MissionMaster.MissionSearchAndDestroyInfantry(infantry1);
                // Each objective's deadline is the time left on the mission clock, so it runs out
                // together with the mission timer.
                mission.SetDeadline(TimeTillEnd());
                mission.Prepare(master);
                mission.isPrimary = true;
                this.AddSandboxMission(mission);
            }


            if (IsTimeFor(this.secondWaveAt))
            {
                this.secondWaveAt = -1;

                MissionMaster.MissionSearchAndDestroyInfantry mission = new MissionMaster.MissionSearchAndDestroyInfantry(infantry2);
                mission.SetDeadline(TimeTillEnd());
                mission.Prepare(master);
                mission.isPrimary = true;
                this.AddSandboxMission(mission);
            }

            if (IsTimeFor(this.caravatStartAt))
            {
                this.caravatStartAt = -1;
                UnityEngine.Debug.Log("caravan time!");
                // The caravan spawn is filled on demand, and the objective is then built from that
                // same spawn.
                this.TriggerRespawn(this.caravan);

                MissionMaster.MissionDestroyVehicles mission = new MissionMaster.MissionDestroyVehicles(this.caravan);
                mission.SetDeadline(TimeTillEnd());
                mission.Prepare(master);
                mission.isPrimary = true;
                this.AddSandboxMission(mission);


                UnityEngine.Debug.Log("caravan start!");
            }

            if (!caravanSpotted)
            {
                // The cast assumes the entry of type 9 is a MissionDestroyVehicles. Once that
                // objective is settled and removed, the spotting check no longer runs.
                if (this.currentMissions.Exists(m => m.MissionType == 9))
                {
                    MissionMaster.MissionDestroyVehicles destroyMission = (MissionMaster.MissionDestroyVehicles)this.currentMissions.Find(m => m.MissionType == 9);

                    if (destroyMission.targetList.Exists(t =>
                    {
                        // Targets for which Battlefield.GetVehicle returns null are skipped. If
                        // any other target is within 1000 units of the camera, the chatter starts,
                        // and it does so only once.
                        Vehicle vehicle = Battlefield.GetVehicle(t);
                        if (vehicle != null && DistanceToCamera(vehicle.GetCenterPosition()) < vehicleSpottingDistance)
                            return true;
                        return false;
                    }))
                    {
                        caravanSpotted = true;
                        LaunchChatterSequence(vehicleSpot);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Reports this as an evacuation mission, unlike the base default.
    /// </summary>
    public override bool IsEvacuationMission
    {
        get
        {
            return true;
        }
    }

    public override int PrimariesToWin
    {
        get
        {
            // Three primaries are added: the two infantry objectives and the caravan objective.
            return 3;
        }
    }
    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);

        if (objective.isPrimary)
        {
            // primaryCompleted already includes this objective, so if a type 10 objective is the
            // first primary to finish it plays bigInfantryDone; a later one plays infantryOne.
            if (objective.MissionType == 10)
            {
                if (this.primaryCompleted == 1)
                    LaunchChatterSequence(bigInfantryDone);
                else
                    LaunchChatterSequence(infantryOne);
            }
            else if (objective.MissionType == 9)
            {
                LaunchChatterSequence(vehicleDone);
            }
        }
        
        // On the third primary the finish sequence is launched after the type-specific one, so it
        // waits its turn on the chatter flag.
        if (this.primaryCompleted == this.PrimariesToWin)
            LaunchChatterSequence(this.finish);



        UnityEngine.Debug.Log("MagistralFiveScript - ObjectiveCompleted!, type = " + objective.MissionType);
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);

        UnityEngine.Debug.Log("MagistralFiveScript - ObjectiveFailed!, type = " + objective.MissionType);
    }
}
