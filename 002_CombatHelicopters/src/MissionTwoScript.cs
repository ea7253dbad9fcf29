/*
 * Runs a timed defence mission in which PerformMission, once missionStarted is true, walks a fixed
 * schedule in seconds and fires each step only once. At 10 s a coroutine spawns the player's
 * convoy vehicles 3 s apart. Infantry waves respawn with search-and-destroy tasks at 20, 210 and
 * 420 s, vehicle waves with destroy tasks at 120 and 300 s, and a boat wave with no task at 480 s.
 * Chatter plays at 10, 300 and 480 s and when the camera first nears the first infantry spawn. Any
 * failed primary objective plays the failure chatter.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Map.Spawns;
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class MissionTwoScript : CampaignMission
{
    // Task info
    [SkipRename]
    public List<VehicleUnitSpawn> bulldogConvoy;
    [SkipRename]
    public string bulldogRoute;
    [SkipRename]
    public List<GameObject> bulldogPrefabs;
    [SkipRename]
    public List<UnitSpawn> firstInfantryWave;
    [SkipRename]
    public List<UnitSpawn> secondInfantryWave;
    [SkipRename]
    public List<UnitSpawn> thirdInfantryWave;

    [SkipRename]
    public VehicleUnitSpawn firstVehicleWave;
    [SkipRename]
    public VehicleUnitSpawn secondVehicleWave;

    [SkipRename]
    public BoatUnitSpawn waterVehicleWave;

    // Private props
    private float launchBulldogAt = 10.0f;
    private bool bulldogLaunched;

    private bool visualRange;
    private readonly float visualDistance = 500f;

    private float armor5MinutesAt = 300.0f;
    private bool armor5Minutes;
    private float armor9MinutesAt = 480.0f;
    private bool armor9Minutes;

    /// <summary>
    /// The wave times double as their own done flags. Each one is set to -1 once its wave fires, so
    /// the != -1f test skips it on every later tick.
    /// </summary>
    private float infantryFirstAt = 20.0f;
    private float infantrySecondAt = 210.0f;
    private float infantryThirdAt = 420.0f;

    private float vehicleFirstAt = 120.0f;
    private float vehicleSecondAt = 300f;

    private float waterFirstAt = 480.0f;

    // Chatters
    private List<ChatterLine> startChatter;
    private List<ChatterLine> visualChatter;
    private List<ChatterLine> armor5;
    private List<ChatterLine> armor9;
    private List<ChatterLine> failed;

    public override void StartMission(HistoricMissionMaster missionMaster)
    {
        base.StartMission(missionMaster);
        Debug.Log("Nguyen Mission Two - Start!");

    }

    // Add win condition - by time
    public override int PrimariesFailLimitToWinByTime => 2;

    public override void PerformMission(bool missionStarted = false)
    {
        base.PerformMission(missionStarted);
        if (!missionStarted)
            return;

        // Launch bulldog
        if (!bulldogLaunched && IsTimeFor(launchBulldogAt))
        {
            bulldogLaunched = true;
            // LaunchBulldog runs as a Unity coroutine, so PerformMission returns at once while the
            // vehicles keep spawning over later frames.
            StartCoroutine(LaunchBulldog());
            LaunchChatterSequence(startChatter);
        }

        // Visual
        if (!visualRange && DistanceToCamera(firstInfantryWave[0].transform.position) < visualDistance)
        {
            visualRange = true;
            LaunchChatterSequence(visualChatter);
        }

        // 5 minutes
        if (!armor5Minutes && IsTimeFor(armor5MinutesAt))
        {
            armor5Minutes = true;
            LaunchChatterSequence(armor5);
        }

        // 9 minutes
        if (!armor9Minutes && IsTimeFor(armor9MinutesAt))
        {
            armor9Minutes = true;
            LaunchChatterSequence(armor9);
        }

        // Infantry waves
        if (infantryFirstAt != -1f && IsTimeFor(infantryFirstAt))
        {
            infantryFirstAt = -1f;
            // Every spawn in the wave is respawned, but the task is built from
            // firstInfantryWave.Random() rather than the whole list. It gets a fixed 180 s
            // deadline and counts as primary.
            firstInfantryWave.ForEach(sp => { TriggerRespawn(sp); });
            MissionMaster.MissionSearchAndDestroyInfantry task =
                new MissionMaster.MissionSearchAndDestroyInfantry(firstInfantryWave.Random());
            task.SetDeadline(180.0f);
            task.Prepare(master);
            task.isPrimary = true;
            AddSandboxMission(task);
        }
        if (infantrySecondAt != -1f && IsTimeFor(infantrySecondAt))
        {
            infantrySecondAt = -1f;
            secondInfantryWave.ForEach(sp => { TriggerRespawn(sp); });
            // This matches the first wave, except that the resulting task is secondary.
            MissionMaster.MissionSearchAndDestroyInfantry task =
                new MissionMaster.MissionSearchAndDestroyInfantry(secondInfantryWave.Random());
            task.SetDeadline(180.0f);
            task.Prepare(master);
            task.isSecondary = true;
            AddSandboxMission(task);
        }
        if (infantryThirdAt != -1f && IsTimeFor(infantryThirdAt))
        {
            infantryThirdAt = -1f;
            thirdInfantryWave.ForEach(sp => { TriggerRespawn(sp); });
            // The third wave mirrors the first and is primary. That makes the first and third
            // infantry tasks the only primaries this file creates.
            MissionMaster.MissionSearchAndDestroyInfantry task =
                new MissionMaster.MissionSearchAndDestroyInfantry(thirdInfantryWave.Random());
            task.SetDeadline(180.0f);
            task.Prepare(master);
            task.isPrimary = true;
            AddSandboxMission(task);
        }

        // Waves
        if (vehicleFirstAt != -1f && IsTimeFor(vehicleFirstAt))
        {
            vehicleFirstAt = -1f;
            // Both vehicle waves get 300 s destroy tasks marked secondary. Together with the
            // infantry timings this gives a timeline of 20, 120, 210, 300 and 420 s.
            TriggerRespawn(firstVehicleWave);
            MissionMaster.MissionDestroyVehicles task =
                new MissionMaster.MissionDestroyVehicles(firstVehicleWave);
            task.SetDeadline(300.0f);
            task.Prepare(master);
            task.isSecondary = true;
            AddSandboxMission(task);
        }

        if (vehicleSecondAt != -1f && IsTimeFor(vehicleSecondAt))
        {
            vehicleSecondAt = -1f;
            TriggerRespawn(secondVehicleWave);
            MissionMaster.MissionDestroyVehicles task =
                new MissionMaster.MissionDestroyVehicles(secondVehicleWave);
            task.SetDeadline(300.0f);
            task.Prepare(master);
            task.isSecondary = true;
            AddSandboxMission(task);
        }

        // Boat wave
        if (waterFirstAt != -1f && IsTimeFor(waterFirstAt))
        {
            waterFirstAt = -1f;
            // The boat wave is only respawned; no sandbox task is created for it here.
            TriggerRespawn(waterVehicleWave);
        }
    }

    /// <summary>
    /// Spawns one vehicle per prefab, by prefab name, from the first convoy spawn only, on the
    /// player's team and along bulldogRoute. It waits 3 s after each one. For example, three
    /// prefabs spawn at 0, 3 and 6 s after launch, and the coroutine ends at 9 s.
    /// </summary>
    private IEnumerator LaunchBulldog()
    {
        foreach (var prefab in bulldogPrefabs)
        {
            bulldogConvoy[0].ProduceVehicles(new List<string>() { prefab.name }, master.PlayerTeam, 0.0f, bulldogRoute);
            yield return new WaitForSeconds(3f);
        }
    }

    public override bool IsEvacuationMission => false;

    public override int PrimariesToWin => 10;

    protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveCompleted(objective);
        Debug.Log("Nguyen Mission One - ObjectiveCompleted!");
    }

    protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
    {
        base.ObjectiveFailed(objective);

        // Only primary failures play the failed chatter, which here means the first or third
        // infantry task. Secondary failures are just logged.
        if(objective.isPrimary)
            LaunchChatterSequence(failed);
        
        Debug.Log("Nguyen Mission One - ObjectiveFailed!");
    }

    /// <summary>
    /// Builds the chatter lists once per instance. Each entry is a float T and a key string L, and
    /// each list is fed whole to LaunchChatterSequence.
    /// </summary>
    public MissionTwoScript()
    {
        startChatter = new List<ChatterLine>()
        {
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.1" },
            new ChatterLine() { T = 12.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.2" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.3" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.4" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.5" },
            new ChatterLine() { T = 8.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.6" },
            new ChatterLine() { T = 8.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.7" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.8" },
        };
        visualChatter = new List<ChatterLine>()
        {
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.9"},
            new ChatterLine() {T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.Start.10"},
        };
        armor5 = new List<ChatterLine>()
        {
            new ChatterLine() { T = 6.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorSoon.1" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorSoon.2" },
        };
        armor9 = new List<ChatterLine>()
        {
            new ChatterLine() { T = 6.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHere.4" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHere.5" },
        };
        failed = new List<ChatterLine>()
        {
            new ChatterLine() { T = 6.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.1" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.2" },
            new ChatterLine() { T = 6.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.3" },
            new ChatterLine() { T = 5.0f, L = "Nguyen.Scenario.Mission.2.Chatter.ArmorHereFailed.4" },
        };
    }
}
