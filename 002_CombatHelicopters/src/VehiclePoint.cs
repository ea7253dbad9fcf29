/*
 * Runs a vehicle spawn point that doubles as a soldier position. Vehicles spawn at slots marked by
 * example transforms, wait there, and are sent along a path once crew boards. Slot flags and a
 * list of pending respawn times drive Update, which every second consumes one expired timer and,
 * when IsLeading is true, produces a vehicle in the first free slot. Vehicles report back through
 * VehicleReport and VehicleDead, which update the waiting list and slot flags. Reevaluate then
 * republishes the waiting seats as the soldier capacity used by the base class.
 */
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using UnityEngine;
using JEM.Unity.Common;
using CombatHelicopters.Client;

[Beebyte.Obfuscator.SkipRename]
public class VehiclePoint : SoldierPosition
{
    [Beebyte.Obfuscator.SkipRename]
    [Header("Путь по которому пойдет техника 1 команды 1")]
    public string[] pathname;
    [Beebyte.Obfuscator.SkipRename]
    [Header("Путь по которому пойдет техника 2 команды 2")]
    public string[] pathname2;  
    [Beebyte.Obfuscator.SkipRename]
    [Header("Примеры техники")]
    public Transform[] vehicleExamples;

    /// <summary>
    /// Slot occupancy is keyed by each example's world position and is true once a vehicle holds
    /// the slot. Two examples at the same position make PostStart throw.
    /// </summary>
    private Dictionary<Vector3, bool> positions = new Dictionary<Vector3, bool>();
    private Dictionary<Vector3, Quaternion> rotations = new Dictionary<Vector3, Quaternion>();
    /// <summary>
    /// Absolute Time.time values at which a new vehicle is due; the list is not kept sorted.
    /// </summary>
    private List<float> respawnTimers = new List<float>();
    /// <summary>
    /// Vehicles parked at this point awaiting crew; their seats make up the point's soldier
    /// capacity.
    /// </summary>
    private List<Vehicle> vehiclesWaiting = new List<Vehicle>();

    [Beebyte.Obfuscator.SkipRename]
    public float respawnTime = 30f;

    /// <summary>
    /// Update checks the timers at most once per checkCooldown seconds.
    /// </summary>
    private float checkCooldown = 1, checkTime;

    /// <summary>
    /// Each example overwrites this, so the last example's name is the prefab used for every slot.
    /// </summary>
    private string prefabName = "";

    private int soldiersRequired = 0;

    [Beebyte.Obfuscator.SkipRename]
    public VehicleWasDeployed OnVehicleWasDeployed = new VehicleWasDeployed();

    protected override void PostStart()
    {
        // Staggers the first spawns one second apart: three examples give timers at now+1, now+2
        // and now+3. The examples are hidden so that only spawned vehicles appear.
        int delay = 1;
        foreach (Transform example in vehicleExamples)
        {
            prefabName = example.name;
            Vector3 position = example.position;
            positions.Add(position, false);
            rotations.Add(position, example.rotation);
            example.gameObject.SetActive(false);
            respawnTimers.Add(Time.time + delay);
            delay++;
        }
    }

    // Update is called once per frame
    new void Update ()
    {
        if(PhotonLauncher.Instance == null) { return; }
        if (Time.time > checkTime && PhotonLauncher.Instance.IsInRoom())
        {
            checkTime = Time.time + checkCooldown;
            // Zero stands for no expired timer, and only the first expired timer in list order is
            // handled per check. The timer is removed even when not leading, so that instance
            // drops the spawn without producing it.
            float expiredTimer = 0;
            foreach (float timer in respawnTimers)
            {
                if(Time.time > timer)
                {
                    if (IsLeading())
                    {
                        ProduceVehicle();
                    }
                    expiredTimer = timer;
                    break;
                }
            }
            if(expiredTimer != 0)
            {
                // List.Remove drops the first entry equal in value, which is the one found above.
                respawnTimers.Remove(expiredTimer);
            }
        }
    }

    private void ProduceVehicle()
    {
        // Vector3.zero means no free slot, so a slot placed exactly at the world origin is never
        // chosen.
        Vector3 chosenPosition = Vector3.zero;
        Quaternion rot = Quaternion.identity;

        foreach (KeyValuePair<Vector3, bool> kvp in positions)
        {
            if (!kvp.Value)
            {
                chosenPosition = kvp.Key;
                rot = rotations[kvp.Key];
                break;
            }
        }
        if(chosenPosition != Vector3.zero)
        {
            // The slot is marked occupied before the spawn request, so the next call picks another
            // slot.
            positions[chosenPosition] = true;
            ProduceVehicle(chosenPosition, rot, prefabName);
        }
    }

    private string ChoosePath(int teamToUse = 0)
    {
        // A teamToUse of 0 falls back to this point's team. TEAM1 uses pathname, and any other
        // team uses pathname2.
        int team = teamToUse == 0 ? this.team : teamToUse;
        string[] paths = pathname2;
        if (team == NationTeam.TEAM1)
        {
            paths = pathname;
        }
        foreach (string path in paths) 
        {
            // Prefers the first path that has no vehicle team on it (TEAM0); if every path is
            // taken, one is picked at random.
            if (Battlefield.GetVehicleTeamOnPath(path) == NationTeam.TEAM0)
            {
                return path;
            }
        }
        return paths[ Random.Range(0, paths.Length) ];
    }

    /// <summary>
    /// Like the overload above, but also skips free paths already given to another waiting vehicle.
    /// Passing exclude lets the vehicle being re-pathed keep its own path.
    /// </summary>
    private string ChoosePath(Vehicle exclude, int teamToUse = 0)
    {
        int team = teamToUse == 0 ? this.team : teamToUse;
        string[] paths = pathname2;
        if (team == NationTeam.TEAM1)
        {
            paths = pathname;
        }
        foreach (string path in paths)
        {
            if (Battlefield.GetVehicleTeamOnPath(path) == NationTeam.TEAM0)
            {
                bool fine = true;
                foreach(Vehicle veh in vehiclesWaiting)
                {
                    if(veh != exclude && veh.path == path)
                    {
                        fine = false;
                    }
                }
                if (fine) { return path; }
            }
        }
        return paths[Random.Range(0, paths.Length)];
    }

    private void ProduceVehicle(Vector3 position, Quaternion rotation, string prefName)
    {
        // The path is chosen from this point's team lists at creation, and ResetPath may replace
        // it later.
        Battlefield.LocalVehiclePointProduceVehicle(prefName, position, rotation, ID(), (EnhancedNationTeam)team, ChoosePath());
    }

    /// <summary>
    /// STATE_WAIT from an unlisted vehicle registers it as waiting and occupies the slot within 1.5
    /// units. STATE_PATH from a listed vehicle releases it and raises OnVehicleWasDeployed. Any other
    /// combination is only logged.
    /// </summary>
    public void VehicleReport(Vehicle vehicle)
    {
        if (vehicle.state == Vehicle.STATE_WAIT && !vehiclesWaiting.Contains(vehicle))
        {
            Vector3 vehicleStartPosition = vehicle.GetPosition();
            // Slots are matched by a distance under 1.5 units rather than by exact position.
            foreach (KeyValuePair<Vector3, bool> kvp in positions)
            {
                if(Vector3.Distance(kvp.Key, vehicleStartPosition) < 1.5f)
                {
                    positions[kvp.Key] = true;
                    break;
                }
            }
            vehiclesWaiting.Add(vehicle);
            Reevaluate();
        }
        else if(vehicle.state == Vehicle.STATE_PATH && vehiclesWaiting.Contains(vehicle))
        {
            // do not forget! Vehicle will call also call a point after we do this!
            vehiclesWaiting.Remove(vehicle);
            Reevaluate();
            OnVehicleWasDeployed.Invoke(vehicle);
        }
        else
        {
            // here we get when someone fill the vehicle with one or several soldiers
            if(GameSettings.DebugModeBool) { Debug.Log("what to do with this vehicle? vehiclesWaiting.Conntains = " + vehiclesWaiting.Contains(vehicle)); }
        }
    }

    public void VehicleDead(Vehicle vehicle)
    {
        bool triggerSpawner = false;
        // Uses the vehicle's start position, so a vehicle that dies after leaving still frees the
        // slot it came from. A respawn is queued only if that start lies within 1.5 units of a
        // slot.
        Vector3 vehicleStartPosition = vehicle.GetStartPosition();
        foreach (KeyValuePair<Vector3, bool> kvp in positions)
        {
            if (Vector3.Distance(kvp.Key, vehicleStartPosition) < 1.5f)
            {
                // vehicle dead on one of the spawning positions
                positions[kvp.Key] = false;
                triggerSpawner = true;
                break;
            }
        }
        
        // Removing an unlisted vehicle changes nothing; Reevaluate then drops its seats from the
        // capacity if it was listed.
        vehiclesWaiting.Remove(vehicle);
        Reevaluate();
        if (IsLeading() && triggerSpawner)
        {
            // i'm leading and i need to trigger timer to revive new vehicle
            float timerTime = Time.time + respawnTime;
            if(GameSettings.DebugModeBool) { Debug.Log("VehiclePoint " + ID() + " respawning new vehicle in " + timerTime); }
            // With respawnTime 30, the new timer falls 30 seconds from now.
            respawnTimers.Add(timerTime);
        }
    }

    protected override void SoldierPopulationClear()
    {
        // Frees every slot and queues staggered timers as PostStart does. Timers already pending
        // stay in the list.
        vehiclesWaiting.Clear();
        Reevaluate();
        
        int delay = 1;
        foreach (Transform example in vehicleExamples)
        {
            Vector3 position = example.position;
            positions[position] = false;
            respawnTimers.Add(Time.time + delay);
            delay++;
        }
    }

    // калькулятор свободных мест в вейтинге
    private void Reevaluate()
    {
        // Two waiting vehicles with crewMax 4 and crewInside 1 and 3 give a capacity of 8 and an
        // occupancy of 4. Only when IsLeading is true is the occupied count pushed to the base
        // class.
        int seatsOccupied = 0;
        int allSeats = 0;

        foreach(Vehicle v in vehiclesWaiting)
        {
            allSeats += v.crewMax;
            seatsOccupied += v.crewInside;
        }
        soldiersRequired = allSeats;
        if (IsLeading())
        {
            SoldiersDecreasedLocally(seatsOccupied);
        }
    }

    public override int GetSoldierMax()
    {
        // Zero when no vehicle is waiting.
        return soldiersRequired;
    }

    // этой фунцией CaptureZone двигает технику в свою сторону
    public void DeployVehicleFor(int deployTeam)
    {
        // Fills only the first not-full waiting vehicle to capacity, switches it to deployTeam and
        // picks its path from deployTeam's list.
        Debug.Log("DeployVehicleFor " + deployTeam);
        // Unlike SoldierPopulationIncreased, this runs without checking IsLeading. If every
        // waiting vehicle is full, nothing happens and nothing is logged.
        if (vehiclesWaiting.Count > 0)
        {
            foreach (Vehicle v in vehiclesWaiting)
            {
                if (v.crewInside < v.crewMax)
                {
                    v.SetTeam((EnhancedNationTeam)deployTeam);
                    v.ResetPath(ChoosePath(deployTeam));
                    v.IncreaseCrew(v.crewMax - v.crewInside);
                    Reevaluate();
                    return;
                }
            }
        }
        else
        {
            Debug.Log("VehiclePoint.DeployVehicleFor but there's no waiting vehicles!");
        }
    }

    protected override void SoldierPopulationIncreased()
    {
        if (IsLeading())
        {
            if (vehiclesWaiting.Count > 0)
            {
                foreach (Vehicle v in vehiclesWaiting)
                {
                    // Each population increase adds one crew member to the first vehicle with a
                    // free seat, sets it to this point's team, and re-picks its path while
                    // excluding itself from the clash check.
                    if (v.crewInside < v.crewMax)
                    {
                        v.SetTeam((EnhancedNationTeam) team);
                        v.ResetPath(ChoosePath(v));
                        v.IncreaseCrew(1);
                        Reevaluate();
                        return;
                    }
                }
            }
            else
            {
                Debug.Log("VehiclePoint.SoldierPopulationIncreased but there's no waiting vehicles!");
            }
        }
    }

    /// <summary>
    /// External decreases change nothing at this point.
    /// </summary>
    protected override void SoldierPopulationDecreasedExternally()
    {
    }

    void OnDrawGizmosSelected()
    {
        if(vehicleExamples != null)
        {
            for(int i = 0, len = vehicleExamples.Length; i < len; i++)
            {
                // Example i is drawn in the colour at index i of colors.
                Gizmos.color = colors[i];
                Gizmos.DrawSphere(vehicleExamples[i].position, 2);
            }
        }
    }

    /// <summary>
    /// Per-example gizmo colours, indexed in the same order as vehicleExamples.
    /// </summary>
    Color[] colors = new Color[] {Color.red, new Color(1, 0.647f, 0f, 1), Color.yellow, Color.green, new Color(0.678f, 0.847f, 0.902f, 1), Color.blue, Color.magenta};

    /// <summary>
    /// Serializable so that listeners taking the deployed Vehicle can be wired in the Inspector.
    /// </summary>
    [System.Serializable]
    [Beebyte.Obfuscator.SkipRename]
    public class VehicleWasDeployed : UnityEngine.Events.UnityEvent<Vehicle>
    {
    }
}
