/*
 * Schedules a timed battle with no evacuation, firing one-shot steps from PerformMission by
 * seconds since start. At 10 s a coroutine sends the player's convoy vehicles one at a time along
 * a named route. Three infantry waves (20, 210, 420 s) and two vehicle waves (120, 300 s) respawn,
 * and each adds a search-and-destroy or destroy-vehicles objective; a boat wave at 480 s respawns
 * with no objective. Chatter plays with the convoy, when the camera first nears the first infantry
 * wave, at 300 and 480 s, and whenever a primary objective fails. Wave steps use -1f as their done
 * marker; chatter steps use boolean flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.SkipRenameAttribute]
public class MissionTwoScript : CampaignMission
{
    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<VehicleUnitSpawn> bulldogConvoy;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public string bulldogRoute;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<GameObject> bulldogPrefabs;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<UnitSpawn> firstInfantryWave;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<UnitSpawn> secondInfantryWave;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public List<UnitSpawn> thirdInfantryWave;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public VehicleUnitSpawn firstVehicleWave;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public VehicleUnitSpawn secondVehicleWave;

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public BoatUnitSpawn waterVehicleWave;

    private bool bulldogLaunched;
    private bool visualRange;
    private bool armor5Minutes;
    private bool armor9Minutes;
    /// <summary>
    /// Timeline in seconds since start: convoy 10, infantry 20/210/420, vehicles 120/300, armor
    /// chatter 300 and 480; the second vehicle wave coincides with the first armor chatter, and the
    /// boat wave with the second.
    /// </summary>
    private float launchBulldogAt = 10f;
    private float visualDistance = 500f;
    private float armor5MinutesAt = 300f;
    private float armor9MinutesAt = 480f;  
    private float infantryFirstAt = 20f;
    private float infantrySecondAt = 210f;
    private float infantryThirdAt = 420f;
    private float vehicleFirstAt = 120f;
    private float vehicleSecondAt = 300f;
    /// <summary>
    /// The boat wave comes at 480 s.
    /// </summary>
    private float waterFirstAt = 480f;

    List<ChatterLine> startChatter = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.1"},
        new ChatterLine {T = 12f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.2"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.3"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.4"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.5"},
        new ChatterLine {T = 8f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.6"},
        new ChatterLine {T = 8f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.7"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.8"}         
    };

    List<ChatterLine> visualChatter = new List<ChatterLine> {
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.9"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.10"}
    };

    List<ChatterLine> armor5 = new List<ChatterLine> {
        new ChatterLine {T = 6f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorSoon.1"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorSoon.2"},
    };

    List<ChatterLine> armor9 = new List<ChatterLine> {
        new ChatterLine {T = 6f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHere.4"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHere.5"}
    };

    List<ChatterLine> failed = new List<ChatterLine> {
        new ChatterLine {T = 6f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.1"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.2"},
        new ChatterLine {T = 6f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.3"},
        new ChatterLine {T = 5f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.4"}
    };

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission Two - Start!");
    }

    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        if (missionStarted)
        {
            if (!bulldogLaunched && IsTimeFor(launchBulldogAt))
            {
                bulldogLaunched = true;
                StartCoroutine(LaunchBulldog());



                LaunchChatterSequence(startChatter);

            }

            // Checked every frame from the start, not only after the convoy launches, and plays
            // only once.
            if (!visualRange && DistanceToCamera(firstInfantryWave[0].transform.position) < visualDistance)
            {
                visualRange = true;
                LaunchChatterSequence(visualChatter);
            }

            if (!armor5Minutes && IsTimeFor(armor5MinutesAt))
            {
                armor5Minutes = true;
                LaunchChatterSequence(armor5);
            }

            if (!armor9Minutes && IsTimeFor(armor9MinutesAt))
            {
                armor9Minutes = true;
                LaunchChatterSequence(armor9);
            }


            if (infantryFirstAt != -1f && IsTimeFor(infantryFirstAt))
            {
                infantryFirstAt = -1f;
                // Every spawn in the wave respawns, but the objective is built on just one spawn
                // picked by Random() from the wave.
                firstInfantryWave.ForEach(sp => TriggerRespawn(sp));
                MissionMaster.MissionSearchAndDestroyInfantry newInfElim = new MissionMaster.MissionSearchAndDestroyInfantry(firstInfantryWave.Random());
                // Infantry objectives get a fixed 180, whatever the mission length; waves one and
                // three are primary, and the second wave is secondary.
                newInfElim.SetDeadline(180f);
                newInfElim.Prepare(master);
                newInfElim.isPrimary = true;
                AddSandboxMission(newInfElim);
            }

            if (infantrySecondAt != -1f && IsTimeFor(infantrySecondAt))
            {
                infantrySecondAt = -1f;
                secondInfantryWave.ForEach(sp => TriggerRespawn(sp));
                MissionMaster.MissionSearchAndDestroyInfantry newInfElim = new MissionMaster.MissionSearchAndDestroyInfantry(secondInfantryWave.Random());
                newInfElim.SetDeadline(180f);
                newInfElim.Prepare(master);
                newInfElim.isSecondary = true;
                AddSandboxMission(newInfElim);
            }

            if (infantryThirdAt != -1f && IsTimeFor(infantryThirdAt))
            {
                infantryThirdAt = -1f;
                thirdInfantryWave.ForEach(sp => TriggerRespawn(sp));
                MissionMaster.MissionSearchAndDestroyInfantry newInfElim = new MissionMaster.MissionSearchAndDestroyInfantry(thirdInfantryWave.Random());
                newInfElim.SetDeadline(180f);
                newInfElim.Prepare(master);
                newInfElim.isPrimary = true;
                AddSandboxMission(newInfElim);
            }

            if (vehicleFirstAt != -1f && IsTimeFor(vehicleFirstAt))
            {
                vehicleFirstAt = -1f;
                TriggerRespawn(firstVehicleWave);
                MissionMaster.MissionDestroyVehicles newVehElim = new MissionMaster.MissionDestroyVehicles(firstVehicleWave);
                // Both vehicle objectives get a fixed 300 and are secondary.
                newVehElim.SetDeadline(300f);
                newVehElim.Prepare(master);
                newVehElim.isSecondary = true;
                AddSandboxMission(newVehElim);
            }

            if (vehicleSecondAt != -1f && IsTimeFor(vehicleSecondAt))
            {
                vehicleSecondAt = -1f;
                TriggerRespawn(secondVehicleWave);
                MissionMaster.MissionDestroyVehicles newVehElim = new MissionMaster.MissionDestroyVehicles(secondVehicleWave);
                newVehElim.SetDeadline(300f);
                newVehElim.Prepare(master);
                newVehElim.isSecondary = true;
                AddSandboxMission(newVehElim);
            }

            if (waterFirstAt != -1f && IsTimeFor(waterFirstAt))
            {
                waterFirstAt = -1f;
                // The boat wave only respawns; no objective is created for it.
                TriggerRespawn(waterVehicleWave);
            }
        }
    }

    /// <summary>
    /// Produces one vehicle per prefab for the player's team from the first convoy spawn, waiting 3
    /// seconds after each: with four prefabs the last one starts about 9 s after the first.
    /// </summary>
    private IEnumerator LaunchBulldog()
    {
        foreach(GameObject bulldogPart in bulldogPrefabs)
        {
            // A new one-element list on each pass requests exactly one vehicle by prefab name.
            bulldogConvoy[0].ProduceVehicles(new List<string>(){bulldogPart.name}, master.PlayerTeam, 0f, bulldogRoute);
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

    /// <summary>
    /// Override values for the base CampaignMission thresholds: 10 primaries to win here, and a
    /// fail limit of 2 below.
    /// </summary>
    public override int PrimariesToWin
    {
        get
        {
            return 10;
        }
    }

    public override int PrimariesFailLimitToWinByTime
    {
        get
        {
            return 2;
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
        
        // Only primary failures, infantry waves one and three in this class, play the failure
        // chatter; other failures only get the base handling and the log line.
        if (objective.isPrimary)
        {
            LaunchChatterSequence(failed);
        }

        Debug.Log("Nguyen Mission One - ObjectiveFailed!");
    }

}
