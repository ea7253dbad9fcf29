/*
 * Scripts a timed campaign mission in which PerformMission is polled and compares mission time and
 * distances against stored thresholds. Reaching them plays radio chatter, spawns enemy waves with
 * search-and-destroy or destroy-vehicles objectives, sends a friendly convoy through a coroutine
 * and later a medevac helicopter. Time thresholds are overwritten with -1 once their block runs,
 * and distance triggers latch a bool, so a distance trigger cannot restart its chatter. LaunchVaga
 * and LaunchMedevac fill vagaLead and medHelo, which the distance checks wait on while they are
 * null. A failed primary objective adds its own chatter.
 */
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Map.Spawns;
using JEM.Unity.Common;
using UnityEngine;

[SkipRename]
public class MagistralOneScript : CampaignMission
{
    /// <summary>
    /// Reference point for the camera visual-range check and both convoy distance checks.
    /// </summary>
    [SkipRename] public InfantryUnitSpawn friendlySpawn;
    /// <summary>
    /// Supplies the medevac route plus the first landing point and landing time read by
    /// LaunchMedevac.
    /// </summary>
    [SkipRename] public AirFlightDescriptor medHeliFlight;
    [SkipRename] public List<InfantryUnitSpawn> firstWaveInfantry;
    [SkipRename] public List<UnitSpawn> vehiclesFirst;
    [SkipRename] public List<UnitSpawn> vehiclesSecond;
    [SkipRename] public List<UnitSpawn> vehiclesThird;
    /// <summary>
    /// Each entry in its units list becomes one player-team vehicle on its specialPath, produced by
    /// LaunchVaga.
    /// </summary>
    [SkipRename] public VehicleUnitSpawn vagaConvoy;
    /// <summary>
    /// Start-phase trigger times passed to IsTimeFor; each is set to -1 when its block runs.
    /// </summary>
    private float startChatterAt = 5f, firstWaveAt = 20f;
    /// <summary>
    /// Latch flags for the 650 and 100 unit convoy distance checks.
    /// </summary>
    private bool vagaClose, vagaHere;
    /// <summary>
    /// Vehicle waves come 120 apart (150, 270, 390), followed by the medevac at 480.
    /// </summary>
    private float vehiclesFirstAt = 150f, vehiclesSecondAt = 270f, vehiclesThirdAt = 390f, launchMedevacAt = 480f;
    private bool visualRange;
    private float visualDistance = 1000f;
    private bool heloLanding;
    /// <summary>
    /// Holds -1 until the medevac first comes within 300 units of its landing point.
    /// </summary>
    private float takeoffChatterAt = -1f;
    /// <summary>
    /// First vehicle produced by LaunchVaga; null until the coroutine produces it.
    /// </summary>
    private Vehicle vagaLead;
    private UFOHelicopter medHelo;
    private Vector3 landingPosition;
    /// <summary>
    /// The default of 20 is replaced by the flight's first landing time in LaunchMedevac.
    /// </summary>
    private float landingTime = 20f;

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);

        Debug.Log("MagistralOneScript - Start!");
    }

    /// <summary>
    /// Each ChatterLine pairs a float with a string key, and every list is passed whole to
    /// LaunchChatterSequence.
    /// </summary>
    private List<ChatterLine> startChatter = new List<ChatterLine>
    {
        new ChatterLine {T = 3f, L = "Khost.Scenario.Mission.1.Chatter.Start.1"},
        new ChatterLine {T = 15f, L = "Khost.Scenario.Mission.1.Chatter.Start.2"},
    };

    private List<ChatterLine> visualChatter = new List<ChatterLine>
    {
        new ChatterLine {T = 4f, L = "Khost.Scenario.Mission.1.Chatter.AfterLeavingBase.1"},
        new ChatterLine {T = 4f, L = "Khost.Scenario.Mission.1.Chatter.AfterLeavingBase.2"},
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.AfterLeavingBase.3"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.Approaching.1"),
        new ChatterLine(10f, "Khost.Scenario.Mission.1.Chatter.Approaching.2"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.Approaching.3"),
    };

    private List<ChatterLine> armor1Minute = new List<ChatterLine>
    {
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.1"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.2"),
    };

    /// <summary>
    /// Played only from ObjectiveFailed, and only when the failed objective is primary.
    /// </summary>
    private List<ChatterLine> primaryFail = new List<ChatterLine>
    {
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.3"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.4"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.5"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.6"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.7"),
    };

    private List<ChatterLine> armoredHere = new List<ChatterLine>
    {
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.8"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.9"),
        new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.10"),
    };

    private List<ChatterLine> medHeloClose = new List<ChatterLine>
    {
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.1"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.2"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.3"),
    };
    private List<ChatterLine> medHeloLanding = new List<ChatterLine>
    {
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.4"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.5"),
    };
    private List<ChatterLine> medHeloTakeoff = new List<ChatterLine>
    {
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.1"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.2"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.3"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.4"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.5"),
        new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.6"),
    };

    /// <summary>
    /// Runs the base logic first and checks triggers only when missionStarted is true, so no event
    /// can fire before the start.
    /// </summary>
    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);

        if (missionStarted)
        {
            if (IsTimeFor(startChatterAt))
            {
                startChatterAt = -1f;

                LaunchChatterSequence(startChatter);

                // The convoy is launched together with the opening chatter, so vagaLead stays
                // null, and both convoy checks stay idle, until then.
                StartCoroutine(LaunchVaga());
            }

            if (IsTimeFor(firstWaveAt))
            {
                firstWaveAt = -1f;

                // ConvertAll casts each infantry spawn to UnitSpawn, the type the objective
                // constructor takes.
                var missionDOA =
                    new MissionMaster.MissionSearchAndDestroyInfantry(
                        firstWaveInfantry.ConvertAll((ius) => ius as UnitSpawn));
                // This is the only primary objective added here, with a deadline of 270.
                missionDOA.SetDeadline(270);
                missionDOA.Prepare(master);
                missionDOA.isPrimary = true;
                AddSandboxMission(missionDOA);
            }

            if (IsTimeFor(vehiclesFirstAt))
            {
                vehiclesFirstAt = -1f;

                // Every spawn in the wave is respawned, but the objective targets only one
                // randomly picked spawn.
                vehiclesFirst.ForEach(us => { TriggerRespawn(us); });
                var missionDOA =
                    new MissionMaster.MissionDestroyVehicles(vehiclesFirst.Random());
                missionDOA.SetDeadline(240);
                missionDOA.Prepare(master);
                missionDOA.isSecondary = true;
                AddSandboxMission(missionDOA);
            }

            if (IsTimeFor(vehiclesSecondAt))
            {
                vehiclesSecondAt = -1f;

                vehiclesSecond.ForEach(us => { TriggerRespawn(us); });
                var missionDOA =
                    new MissionMaster.MissionDestroyVehicles(vehiclesSecond.Random());
                missionDOA.SetDeadline(240);
                missionDOA.Prepare(master);
                missionDOA.isSecondary = true;
                AddSandboxMission(missionDOA);
            }

            if (IsTimeFor(vehiclesThirdAt))
            {
                vehiclesThirdAt = -1f;

                vehiclesThird.ForEach(us => { TriggerRespawn(us); });
                var missionDOA =
                    new MissionMaster.MissionDestroyVehicles(vehiclesThird.Random());
                missionDOA.SetDeadline(240);
                missionDOA.Prepare(master);
                missionDOA.isSecondary = true;
                AddSandboxMission(missionDOA);
            }

            // Fires once, the first time the camera is within 1000 units of the friendly spawn.
            if (!visualRange && DistanceToCamera(friendlySpawn.transform.position) < visualDistance)
            {
                visualRange = true;
                LaunchChatterSequence(visualChatter);
            }

            // Both convoy checks measure the same lead-to-spawn distance; if the first measurement
            // is already under 100, both sequences launch in the same call.
            if (!vagaClose && vagaLead != null && Vector3.Distance(friendlySpawn.transform.position, vagaLead.transform.position) < 650)
            {
                vagaClose = true;
                LaunchChatterSequence(armor1Minute);
            }

            if (!vagaHere && vagaLead != null && Vector3.Distance(friendlySpawn.transform.position, vagaLead.transform.position) < 100)
            {
                vagaHere = true;
                LaunchChatterSequence(armoredHere);
            }

            if (IsTimeFor(launchMedevacAt))
            {
                launchMedevacAt = -1f;
                LaunchMedevac();
                LaunchChatterSequence(medHeloClose);
            }

            // medHelo stays null until LaunchMedevac runs, so this check waits for the medevac
            // launch.
            if (!heloLanding && medHelo != null && Vector3.Distance(medHelo.transform.position, landingPosition) < 300f)
            {
                heloLanding = true;
                LaunchChatterSequence(medHeloLanding);
                // Arms the takeoff chatter: for example, a helicopter reaching 300 units at 530
                // with a landing time of 20 schedules it for 550.
                takeoffChatterAt = SecondsSinceStart() + landingTime;
            }

            if (IsTimeFor(takeoffChatterAt))
            {
                takeoffChatterAt = -1f;
                LaunchChatterSequence(medHeloTakeoff);
            }
        }
    }

    /// <summary>
    /// Produces the convoy one vehicle at a time, with 3 seconds between spawns, and keeps the
    /// first as the lead that the distance checks follow.
    /// </summary>
    IEnumerator LaunchVaga()
    {
        foreach (var choice in vagaConvoy.units)
        {
            var vehicle = vagaConvoy.ProduceVehicle(choice.prefab.name, master.PlayerTeam, 0f, vagaConvoy.specialPath);
            if (vagaLead == null)
            {
                vagaLead = vehicle;
            }

            yield return new WaitForSeconds(3f);
        }
    }

    private void LaunchMedevac()
    {
        // Loads the AI helicopter on medHeliFlight, then caches index 0 of the flight's landing
        // points and landing times for the landing check and takeoff timing.
        medHelo = HelicopterLoader.Instance.LoadAIHelicopter("Mi-8MTV", 1, medHeliFlight, 0, false, 0);
        landingPosition = medHeliFlight.landingPoint[0].position;
        landingTime = medHeliFlight.landingTimes[0];
    }

    public override bool IsEvacuationMission => false;

    /// <summary>
    /// Tells the base class that ten completed primaries are needed to win.
    /// </summary>
    public override int PrimariesToWin => 10;

    public override int PrimariesFailLimitToWinByTime => 0;

    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);

        Debug.LogFormat("MagistralOneScript - ObjectiveCompleted!, type = {0}, isPrimary = {1}",
            objective.MissionType,
            objective.isPrimary);
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);
        
        // Secondary failures are only logged, without chatter.
        if (objective.isPrimary)
        {
            LaunchChatterSequence(primaryFail);
        }

        Debug.LogFormat("MagistralOneScript - ObjectiveFailed!, type = {0}, isPrimary = {1}",
            objective.MissionType,
            objective.isPrimary);
    }
}
