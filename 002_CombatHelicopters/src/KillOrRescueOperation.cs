/*
 * Sets up and runs a battlefield operation around circular spawn zones that are child transforms
 * of this object: rescue zones, enemy infantry, enemy vehicles and enemy overwatch.
 * RebuildSpawnList builds the circle lists from child names. The Ensure… methods then pick a
 * difficulty-scaled subset of circles through Fillrate and GetAppropriateAmountOfCircles, and
 * start coroutines that spawn soldiers, vehicles, artillery or landing craft over time. Landing
 * operations also use route transforms whose names are looked up in PathMap, plus a root of
 * defensive positions. The Is… predicates and count methods query Battlefield to judge progress,
 * and the Gradual… methods clear units from circles, but each does so only while
 * Battlefield.IsLeading() is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;

/// <summary>
/// Holds the inspector-set circle lists and landing roots. Runtime state is lazily filled caches
/// (fill rate, route names and ends, artillery code) that are computed on first use and then
/// reused.
/// </summary>
public class KillOrRescueOperation : UnitSpawn
{
    /// <summary>
    /// A circular area centred on root's position, with radius in world units. The default of 30
    /// matches the one AddToSpawnList uses when a child name has no radius suffix.
    /// </summary>
    [Serializable]
    public class SpawnCircle
    {
        public Transform root;
        public float radius = 30f;
    }

    /// <summary>
    /// Fraction of a circle list to fill for each sandbox difficulty. Fillrate uses the inspector
    /// copy only when useCustomFillrate is set; otherwise it uses a fresh instance with these
    /// defaults.
    /// </summary>
    [Serializable]
    public class FillRateOptions
    {
        public float easy = 0.4f;
        public float medium = 0.58f;
        public float hard = 0.75f;
        public float veryhard = 1f;

        /// <summary>
        /// Maps difficulty 1–4 to the matching field. Any other value, such as 0 or 5, falls back
        /// to the easy rate.
        /// </summary>
        public float GetRateFor(int difficulty)
        {
            switch (difficulty)
            {
                case 1:
                    return easy;
                case 2:
                    return medium;
                case 3:
                    return hard;
                case 4:
                    return veryhard;
                default:
                    return easy;
            }
        }
    }

    public int OnlyWhenPlayerTeamIs;
    [Space(10)] public bool KillInfantryOp;
    public bool KillVehiclesOp;
    public bool TemporaryLZOp;
    public bool PilotRescueOp;
    public bool DriverRescueOp;
    public bool PatrolRescueOp;
    public bool ArtilleryHuntOp;

    [Space(10)] public bool PreventLandingOp;
    public bool SupportLandingOp;
    public Transform landerRoutesRoot;
    public Transform amphibRoutesRoot;
    public Transform defensePosRoot;

    [HideInInspector] public int desiredRescueZones;
    [HideInInspector] public int desiredEnemyInfantry = 1;
    [HideInInspector] public int desiredEnemyVehicles;
    [HideInInspector] public int desiredEnemyOverwatch = 3;

    [HideInInspector] public float desiredRescueRadius = 30f;
    [HideInInspector] public float desiredInfantryRadius = 40f;
    [HideInInspector] public float desiredVehicleRadius = 30f;
    [HideInInspector] public float desiredOverwatchRadius = 30f;

    public FillRateOptions customFillrate = new FillRateOptions();

    public bool useCustomFillrate;

    public List<SpawnCircle> rescueZones;
    public List<SpawnCircle> enemyInfantry;
    public List<SpawnCircle> enemyVehicles;
    public List<SpawnCircle> enemyOverwatch;

    /// <summary>
    /// Zero means not computed yet. Fillrate stores its first non-zero result here.
    /// </summary>
    private float fillrateCalculated;

    /// <summary>
    /// Resolves the rate from PlayerData.SandboxDifficulty on first read; for example, difficulty 2
    /// without custom rates gives 0.58. Once a non-zero value is stored, later difficulty changes
    /// are ignored. A custom rate of exactly 0 is looked up again on every read.
    /// </summary>
    public float Fillrate
    {
        get
        {
            if (fillrateCalculated == 0)
            {
                if (useCustomFillrate)
                {
                    fillrateCalculated = customFillrate.GetRateFor(PlayerData.SandboxDifficulty);
                }
                else
                {
                    var stdFrate = new FillRateOptions();
                    fillrateCalculated = stdFrate.GetRateFor(PlayerData.SandboxDifficulty);
                }
            }

            return fillrateCalculated;
        }
    }

    private Vector3 _rescueZoneCenter = Vector3.zero;

    /// <summary>
    /// Floor on how many infantry circles get filled. Being an int, it selects the integer overload
    /// of GetAppropriateAmountOfCircles.
    /// </summary>
    private int infantryMinimumNum = 2;

    /// <summary>
    /// Minimum share of overwatch circles to fill. With 7 circles, ceil(0.5 × 7) = 4 is the floor,
    /// whatever the fill rate.
    /// </summary>
    private float overwatchMinimumCoef = 0.5f;

    /// <summary>
    /// Minimum share of vehicle circles to fill, applied the same way as overwatchMinimumCoef.
    /// </summary>
    private float vehicleMinimumCoef = 0.5f;

    /// <summary>
    /// Floor on how many rescue circles EnsurePatrolRescueFilling keeps.
    /// </summary>
    private int rescueMinimumNum = 2;

    private List<string> _landerRouteNames;

    /// <summary>
    /// Built once from the children of landerRoutesRoot that carry a Pathshoulder component, in
    /// child order, and then cached. When the root is unset it returns null without caching, so a
    /// root assigned later is still picked up.
    /// </summary>
    public List<string> LanderRouteNames
    {
        get
        {
            if (_landerRouteNames == null)
            {
                if (landerRoutesRoot == null)
                    return null;
                _landerRouteNames = new List<string>();
                foreach (Transform route in landerRoutesRoot)
                {
                    if (route.GetComponent<Pathshoulder>() != null)
                    {
                        _landerRouteNames.Add(route.name);
                    }
                }
            }

            return _landerRouteNames;
        }
    }

    private List<Vector3> _landerRouteEnds;

    /// <summary>
    /// The last waypoint of each lander route, in the same order as LanderRouteNames. It is built
    /// once and cached. Each route must exist in PathMap with at least one point.
    /// </summary>
    public List<Vector3> LanderRouteEnds
    {
        get
        {
            if (_landerRouteEnds == null)
            {
                if (LanderRouteNames == null)
                    return null;
                _landerRouteEnds = new List<Vector3>();

                foreach (var routeName in LanderRouteNames)
                {
                    var path = PathMap.GetPath(routeName);
                    _landerRouteEnds.Add(path[path.Count - 1]);
                }
            }

            return _landerRouteEnds;
        }
    }

    private List<string> _amphiRouteNames;

    /// <summary>
    /// Same lazy, cached child scan as LanderRouteNames, but over amphibRoutesRoot.
    /// </summary>
    public List<string> AmphibiousRouteNames
    {
        get
        {
            if (_amphiRouteNames == null)
            {
                if (amphibRoutesRoot == null)
                    return null;


                _amphiRouteNames = new List<string>();
                foreach (Transform route in amphibRoutesRoot)
                {
                    if (route.GetComponent<Pathshoulder>() != null)
                    {
                        _amphiRouteNames.Add(route.name);
                    }
                }
            }

            return _amphiRouteNames;
        }
    }

    /// <summary>
    /// True when none of the four circle lists holds any vehicle or any soldier. Every list must be
    /// non-null, because the check enumerates all four.
    /// </summary>
    public override bool IsEmpty()
    {
        return IsEveryCircleEmpty(rescueZones) && IsEveryCircleEmpty(enemyInfantry) &&
               IsEveryCircleEmpty(enemyVehicles) && IsEveryCircleEmpty(enemyOverwatch);
    }

    /// <summary>
    /// False whenever no route root is set, so a mission without landing routes never counts as an
    /// empty landing. Otherwise every route must report team 0, no vehicle may sit on a defense
    /// position, and the enemy vehicle circles must be empty.
    /// </summary>
    public bool IsLandingEmpty()
    {
        if (landerRoutesRoot == null && amphibRoutesRoot == null)
            return false;

        // A route root left unset counts as having no routes; defensePosRoot must be set.
        foreach (var name in LanderRouteNames ?? new List<string>())
        {
            if (Battlefield.GetVehicleTeamFromPath(name) != 0)
            {
                return false;
            }
        }

        foreach (var name in AmphibiousRouteNames ?? new List<string>())
        {
            if (Battlefield.GetVehicleTeamFromPath(name) != 0)
            {
                return false;
            }
        }

        foreach (Transform defensePos in defensePosRoot)
        {
            // 5 units is the radius for matching a vehicle to a defense position.
            // IsNavalLandingSecured and CleanUpDefenseVehicles use the same value.
            if (Battlefield.GetVehiclesInRange(defensePos.position, 5f).Count > 0)
                return false;
        }

        // A null enemyVehicles list counts as empty here. IsEveryCircleEmpty itself would throw on
        // it.
        return enemyVehicles == null || IsEveryCircleEmpty(enemyVehicles);
    }

    /// <summary>
    /// Like IsLandingEmpty, but it skips the defense positions and checks enemy vehicle circles
    /// without a team filter. Air-cushion landers whose carrier has nothing left to deploy are
    /// ignored, so unloaded landers do not keep the landing alive.
    /// </summary>
    public bool IsNavalLandingDestroyed()
    {
        if (landerRoutesRoot == null && amphibRoutesRoot == null)
            return false;

        foreach (var name in LanderRouteNames ?? new List<string>())
        {
            if (Battlefield.GetVehicleTeamFromPath(name) != 0)
            {
                return false;
            }
        }

        foreach (var name in AmphibiousRouteNames ?? new List<string>())
        {
            if (Battlefield.GetVehicleTeamFromPath(name) != 0)
            {
                return false;
            }
        }

        if (enemyVehicles != null)
        {
            foreach (var sc in enemyVehicles)
            {
                List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(sc.root.position, sc.radius);
                // Removes only AirCushionLander instances that have finished unloading. All other
                // vehicles and still-loaded landers remain and block the result.
                vehiclesInRange.RemoveAll(delegate(Vehicle veh)
                {
                    if (!(veh is AirCushionLander))
                        return false;

                    AirCushionLander acl = (AirCushionLander) veh;
                    return !acl.TryGetCarrier().HaveSomethingToDeploy();
                });

                if (vehiclesInRange.Count > 0)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Secured means no enemy-team soldier or vehicle is in any infantry or vehicle circle, and no
    /// enemy vehicle is within 5 units of a defense position. Null lists and a null defense root
    /// are skipped rather than failing.
    /// </summary>
    public bool IsNavalLandingSecured(MissionMaster master)
    {
        if (enemyInfantry != null && !IsEveryCircleEmpty(enemyInfantry, (int) master.EnemyTeam))
        {
            return false;
        }

        if (enemyVehicles != null && !IsEveryCircleEmpty(enemyVehicles, (int) master.EnemyTeam))
        {
            return false;
        }

        if (defensePosRoot != null)
        {
            foreach (Transform defensePos in defensePosRoot)
            {
                List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(master.EnemyTeam, defensePos.position, 5f);
                if (vehiclesInRange.Count > 0)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True as soon as any player-team vehicle stands inside any rescue zone. It is false without
    /// route roots or rescue zones.
    /// </summary>
    public bool IsNavalLandingPresent(MissionMaster master)
    {
        if (landerRoutesRoot == null && amphibRoutesRoot == null)
            return false;

        if (rescueZones != null)
        {
            // A running total of vehicles across zones. Only whether it exceeds zero is used.
            int found = 0;
            foreach (var sc in rescueZones)
            {
                var vehiclesInRange = Battlefield.GetVehiclesInRange(master.PlayerTeam, sc.root.position, sc.radius);
                if (vehiclesInRange.Count > 0)
                    found += vehiclesInRange.Count;
            }

            if (found > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Team-agnostic check. Vehicles are queried with no team, and soldiers with
    /// EnhancedNationTeam.Unknown and the flag set to true. The first circle containing anything
    /// ends the scan with false. An empty list gives true.
    /// </summary>
    private bool IsEveryCircleEmpty(List<SpawnCircle> circleList)
    {
        foreach (var circle in circleList)
        {
            var vehiclesInRange = Battlefield.GetVehiclesInRange(circle.root.position, circle.radius);
            if (vehiclesInRange.Count > 0 ||
                Battlefield.CheckSoldiersInRange(EnhancedNationTeam.Unknown, circle.root.position, circle.radius, true))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Team-filtered variant. Both vehicles and soldiers are restricted to fromTeam, with the
    /// soldier flag false. An empty list gives true.
    /// </summary>
    private bool IsEveryCircleEmpty(List<SpawnCircle> circleList, int fromTeam)
    {
        foreach (var circle in circleList)
        {
            var vehiclesInRange =
                Battlefield.GetVehiclesInRange((EnhancedNationTeam) fromTeam, circle.root.position, circle.radius);
            if (vehiclesInRange.Count > 0 ||
                Battlefield.CheckSoldiersInRange((EnhancedNationTeam) fromTeam, circle.root.position, circle.radius,
                    false))
            {
                return false;
            }
        }

        return true;
    }

    #region ops routines
    /// <summary>
    /// 1 - north direction, facing south | Z-north, 2 - east direction, facing west | x-east, 3 - south direction, facing north | z-south, 4 - west direction, facing east | x-west
    /// </summary>
    private int artilleryCode;

    private const int DIRECTION_NORTH = 1;
    private const int DIRECTION_EAST = 2;
    private const int DIRECTION_SOUTH = 3;
    private const int DIRECTION_WEST = 4;

    /// <summary>
    /// Syncs the four circle lists with this object's active children. Entries whose root is
    /// destroyed or inactive are dropped first, and then each active child is routed by name
    /// prefix. Existing entries keep their position in the list and only get their radius
    /// refreshed.
    /// </summary>
    public void RebuildSpawnList()
    {
        //purge null elements
        rescueZones.RemoveAll(el => el.root == null || !el.root.gameObject.activeSelf);
        // Runs before the child scan, so a child that was deactivated does not survive from an
        // earlier rebuild.
        enemyInfantry.RemoveAll(el => el.root == null || !el.root.gameObject.activeSelf);
        enemyVehicles.RemoveAll(el => el.root == null || !el.root.gameObject.activeSelf);
        enemyOverwatch.RemoveAll(el => el.root == null || !el.root.gameObject.activeSelf);

        foreach (Transform tr in transform)
        {
            if (!tr.gameObject.activeSelf)
                continue;

            // The short prefixes are case-sensitive, and the long ones ignore case. A child whose
            // name matches several prefixes is added to each matching list, because the checks are
            // independent ifs.
            if (tr.name.StartsWith("RZ") || tr.name.StartsWith("RescueZone", StringComparison.OrdinalIgnoreCase))
            {
                AddToSpawnList(rescueZones, tr);
            }

            if (tr.name.StartsWith("EI") || tr.name.StartsWith("EnemyInfantry", StringComparison.OrdinalIgnoreCase))
            {
                AddToSpawnList(enemyInfantry, tr);
            }

            if (tr.name.StartsWith("EV") || tr.name.StartsWith("EnemyVehicles", StringComparison.OrdinalIgnoreCase))
            {
                AddToSpawnList(enemyVehicles, tr);
            }

            if (tr.name.StartsWith("EO") || tr.name.StartsWith("EnemyOverwatch", StringComparison.OrdinalIgnoreCase))
            {
                AddToSpawnList(enemyOverwatch, tr);
            }

        }
    }

    /// <summary>
    /// Reads the radius from the text after the last underscore. "EI_45" gives 45, "EI" and "EI_"
    /// keep the default of 30. If the element is already listed, its radius is updated instead of
    /// adding a duplicate.
    /// </summary>
    private void AddToSpawnList(List<SpawnCircle> list, Transform element)
    {
        float radius = 30f;
        if (element.name.Contains("_"))
        {
            var radiusText = element.name.Substring(element.name.LastIndexOf("_") + 1);
            // The empty-text test short-circuits, so a trailing underscore skips parsing and logs
            // nothing.
            if (radiusText != "" && !float.TryParse(radiusText, out radius))
            {
                Debug.LogErrorFormat("InfantryRescueOperation failed to parse '{0}'", radiusText);
            }
        }

        // Matches by the root Transform reference, not by name. Renaming a child therefore updates
        // its radius in place.
        if (list != null && list.Exists(el => el.root == element))
        {
            list.Find(el => el.root == element).radius = radius;
        }
        else
        {
            if (list == null)
                list = new List<SpawnCircle>();

            list.Add(new SpawnCircle() {root = element, radius = radius});
        }
    }

    /// <summary>
    /// The average of the rescue-zone root positions. For example, roots at (0,0,0) and (10,0,20)
    /// give (5,0,10). It falls back to this object's position when there are no rescue zones, and
    /// returns _rescueZoneCenter instead whenever that field is non-zero.
    /// </summary>
    public Vector3 RescueZoneCenter
    {
        get
        {
            if (_rescueZoneCenter == Vector3.zero)
            {
                if (rescueZones != null && rescueZones.Count > 0)
                {
                    Vector3 average = Vector3.zero;
                    rescueZones.ForEach(rz => average += rz.root.position);

                    average /= rescueZones.Count;

                    return average;
                }
                else
                    return transform.position;
            }
            else
                return _rescueZoneCenter;
        }
    }

    /// <summary>
    /// Same values as LanderRouteEnds, but resolved through PathMap on every call instead of being
    /// cached. It returns null when no lander route root is set.
    /// </summary>
    public List<Vector3> GetLanderFinalWaypoints()
    {
        if (LanderRouteNames == null)
            return null;

        return LanderRouteNames.ConvertAll(routeName => PathMap.GetPath(routeName).Last());
    }

    /// <summary>
    /// Sums player-team soldiers over all rescue zones. A soldier standing where zones overlap is
    /// counted once per zone.
    /// </summary>
    public int GetRescueZoneCount(MissionMaster master)
    {
        int foundCount = 0;
        //check soldiers already in the area
        foreach (var rescueCircle in rescueZones)
        {
            List<WarriorController> warriors =
                Battlefield.GetSoldiersInRange(master.PlayerTeam, rescueCircle.root.position, rescueCircle.radius);
            if (warriors != null && warriors.Count > 0)
            {
                foundCount += warriors.Count;
            }
        }

        return foundCount;
    }

    public List<Vector3> GetRescueZonePositions()
    {
        if (rescueZones != null)
        {
            return rescueZones.ConvertAll(rz => rz.root.position);
        }

        return new List<Vector3>();
    }

    /// <summary>
    /// Finds the zone by comparing root positions with Vector3 equality. Callers should pass a
    /// position from GetRescueZonePositions. An unknown position yields 22.
    /// </summary>
    public float GetRescueZoneRadius(Vector3 zonePosition)
    {
        SpawnCircle zone = rescueZones.Find(rz => rz.root.position == zonePosition);
        if (zone != null)
        {
            return zone.radius;
        }
        else
        {
            return 22f;
        }
    }

    /// <summary>
    /// Same zone scan as GetRescueZoneCount, but returns the soldiers themselves. Overlapping zones
    /// can list a soldier more than once.
    /// </summary>
    public List<WarriorController> GetRescueInfantryList(MissionMaster master)
    {
        List<WarriorController> foundList = new List<WarriorController>();

        //check soldiers already in the area
        foreach (var rescueCircle in rescueZones)
        {
            List<WarriorController> warriors =
                Battlefield.GetSoldiersInRange(master.PlayerTeam, rescueCircle.root.position, rescueCircle.radius);
            if (warriors != null && warriors.Count > 0)
            {
                foundList.AddRange(warriors);
            }
        }

        return foundList;
    }

    /// <summary>
    /// Counts enemy-team soldiers across all enemy infantry circles.
    /// </summary>
    public int GetEnemyInfantryCount(MissionMaster master)
    {
        int foundCount = 0;
        //check soldiers already in the area
        foreach (var eiCircle in enemyInfantry)
        {
            List<WarriorController> warriors =
                Battlefield.GetSoldiersInRange(master.EnemyTeam, eiCircle.root.position, eiCircle.radius);
            if (warriors != null && warriors.Count > 0)
            {
                foundCount += warriors.Count;
            }
        }

        return foundCount;
    }

    /// <summary>
    /// Counts enemy-team vehicles across the enemy vehicle circles. It requires enemyVehicles to be
    /// non-null.
    /// </summary>
    public int GetEnemyVehicleCount(MissionMaster master)
    {
        int foundCount = 0;
        //check vehicles already in the area
        foreach (var eiCircle in enemyVehicles)
        {
            List<Vehicle> vehicles =
                Battlefield.GetVehiclesInRange(master.EnemyTeam, eiCircle.root.position, eiCircle.radius);
            if (vehicles != null && vehicles.Count > 0)
            {
                foundCount += vehicles.Count;
            }
        }

        return foundCount;
    }

    /// <summary>
    /// Computed from the first position passed in and then fixed. Later calls return the cached
    /// code whatever they pass. The dominant horizontal axis decides: (300,0,-100) gives east (2),
    /// and (50,0,-200) gives south (3). A tie between |x| and |z| falls to the z branch.
    /// </summary>
    public int GetArtilleryDirectionCode(Vector3 artilleryPosition)
    {
        if (artilleryCode == 0)
        {
            //calculate the direction code

            if (Mathf.Abs(artilleryPosition.x) > Mathf.Abs(artilleryPosition.z))
            {
                if (artilleryPosition.x > 0)
                {
                    artilleryCode = DIRECTION_EAST;
                }
                else
                {
                    artilleryCode = DIRECTION_WEST;
                }
            }
            else if (artilleryPosition.z > 0)
            {
                artilleryCode = DIRECTION_NORTH;
            }
            else
            {
                artilleryCode = DIRECTION_SOUTH;
            }
        }

        return artilleryCode;
    }

    /// <summary>
    /// Returns the cached code. It is 0 until the overload that takes a position has run.
    /// </summary>
    public int GetArtilleryDirectionCode()
    {
        return artilleryCode;
    }

    /// <summary>
    /// Clears soldiers of both teams in the infantry and overwatch circles, and vehicles on the
    /// defense positions. The rescue zones are left untouched.
    /// </summary>
    public void GradualPreventLandingCleanup(MissionMaster master)
    {
        if (Battlefield.IsLeading())
        {
            CleanUpInfantryCircles(master, enemyInfantry);
            CleanUpInfantryCircles(master, enemyOverwatch);

            CleanUpDefenseVehicles(master, defensePosRoot);
        }
    }

    /// <summary>
    /// Same as GradualPreventLandingCleanup, and also removes non-lander vehicles from the rescue
    /// zones, so landing craft stay in place.
    /// </summary>
    public void GradualSupportLandingCleanup(MissionMaster master)
    {
        if (Battlefield.IsLeading())
        {
            CleanUpInfantryCircles(master, enemyInfantry);
            CleanUpInfantryCircles(master, enemyOverwatch);

            CleanUpDefenseVehicles(master, defensePosRoot);

            CleanUpLandingCircles(master, rescueZones);
        }
    }

    /// <summary>
    /// Clears soldiers of both teams from the infantry and overwatch circles, and every vehicle in
    /// the vehicle circles.
    /// </summary>
    public void GradualEnemyCleaning(MissionMaster master)
    {
        if (Battlefield.IsLeading())
        {
            CleanUpInfantryCircles(master, enemyInfantry);
            CleanUpInfantryCircles(master, enemyOverwatch);
            CleanUpVehicleCircles(master, enemyVehicles);
        }
    }

    /// <summary>
    /// Like GradualEnemyCleaning, but also clears soldiers from the rescue zones.
    /// </summary>
    public void GradualFullCleaning(MissionMaster master)
    {
        if (Battlefield.IsLeading())
        {
            CleanUpInfantryCircles(master, enemyInfantry);
            CleanUpInfantryCircles(master, rescueZones);
            CleanUpInfantryCircles(master, enemyOverwatch);
            CleanUpVehicleCircles(master, enemyVehicles);
        }
    }

    /// <summary>
    /// Clears one circle of soldiers and then vehicles. EnsurePatrolRescueFilling uses it for
    /// rescue zones that are not chosen.
    /// </summary>
    private void CleanUpInCircle(MissionMaster master, SpawnCircle spawnCircle)
    {
        CleanUpInfantryInCircle(master, spawnCircle);
        CleanUpVehiclesInCircle(master, spawnCircle);
    }

    /// <summary>
    /// Gathers the ids of enemy-team and player-team soldiers within radius + 2, so units on the
    /// rim are included. It passes them to one soldier cleanup call with the same 5 and 20
    /// arguments as the multi-circle version.
    /// </summary>
    private void CleanUpInfantryInCircle(MissionMaster master, SpawnCircle spawnCircle)
    {
        List<int> killList = new List<int>();

        var enemies = Battlefield.GetSoldiersInRange(master.EnemyTeam, spawnCircle.root.position,
            spawnCircle.radius + 2f);
        if (enemies != null && enemies.Count > 0)
            killList.AddRange(enemies.ConvertAll(warrior => warrior.id));

        var natives = Battlefield.GetSoldiersInRange(master.PlayerTeam, spawnCircle.root.position,
            spawnCircle.radius + 2f);
        if (natives != null && natives.Count > 0)
            killList.AddRange(natives.ConvertAll(warrior => warrior.id));

        if (killList.Count > 0)
        {
            Battlefield.LocalSoldierMassCleanup(killList, 5f, 20f);
        }
    }

    /// <summary>
    /// Gathers every vehicle in the circle, of any team, and cleans them up in one call.
    /// </summary>
    private void CleanUpVehiclesInCircle(MissionMaster master, SpawnCircle spawnCircle)
    {
        List<int> killList = new List<int>();

        var list = Battlefield.GetVehiclesInRange(spawnCircle.root.position, spawnCircle.radius);
        if (list != null && list.Count > 0)
            killList.AddRange(list.ConvertAll(veh => veh.id));

        if (killList.Count > 0)
        {
            Battlefield.LocalVehicleMassCleanup(killList, 10f, 30f);
        }
    }

    /// <summary>
    /// Collects ids across all circles first and then issues a single cleanup call. The call is
    /// skipped when nothing was found. A soldier in overlapping circles may appear more than once
    /// in the list.
    /// </summary>
    private void CleanUpInfantryCircles(MissionMaster master, List<SpawnCircle> circles)
    {
        List<int> killList = new List<int>();

        foreach (var spawnCircle in circles)
        {
            var enemies = Battlefield.GetSoldiersInRange(master.EnemyTeam, spawnCircle.root.position,
                spawnCircle.radius + 2f);
            if (enemies != null && enemies.Count > 0)
                killList.AddRange(enemies.ConvertAll(warrior => warrior.id));

            var natives = Battlefield.GetSoldiersInRange(master.PlayerTeam, spawnCircle.root.position,
                spawnCircle.radius + 2f);
            if (natives != null && natives.Count > 0)
                killList.AddRange(natives.ConvertAll(warrior => warrior.id));
        }

        if (killList.Count > 0)
        {
            Battlefield.LocalSoldierMassCleanup(killList, 5f, 20f);
        }
    }

    /// <summary>
    /// Vehicle counterpart of CleanUpInfantryCircles, with no team filter and no +2 margin.
    /// </summary>
    private void CleanUpVehicleCircles(MissionMaster master, List<SpawnCircle> circles)
    {
        List<int> killList = new List<int>();

        foreach (var spawnCircle in circles)
        {
            var list = Battlefield.GetVehiclesInRange(spawnCircle.root.position, spawnCircle.radius);
            if (list != null && list.Count > 0)
                killList.AddRange(list.ConvertAll(veh => veh.id));
        }

        if (killList.Count > 0)
        {
            Battlefield.LocalVehicleMassCleanup(killList, 10f, 30f);
        }
    }

    /// <summary>
    /// Collects any vehicle within 5 units of each child of the defense root. defensePositionsRoot
    /// must be non-null.
    /// </summary>
    private void CleanUpDefenseVehicles(MissionMaster master, Transform defensePositionsRoot)
    {
        List<int> killList = new List<int>();

        foreach (Transform defPos in defensePositionsRoot)
        {
            var list = Battlefield.GetVehiclesInRange(defPos.position, 5f);
            if (list != null && list.Count > 0)
                killList.AddRange(list.ConvertAll(veh => veh.id));
        }

        if (killList.Count > 0)
        {
            Battlefield.LocalVehicleMassCleanup(killList, 10f, 30f);
        }
    }

    /// <summary>
    /// Like CleanUpVehicleCircles, but AirCushionLander vehicles are removed from each result
    /// before their ids are collected, so landing craft are never cleaned here.
    /// </summary>
    private void CleanUpLandingCircles(MissionMaster master, List<SpawnCircle> circles)
    {
        List<int> killList = new List<int>();

        foreach (var spawnCircle in circles)
        {
            var list = Battlefield.GetVehiclesInRange(spawnCircle.root.position, spawnCircle.radius);

            if (list != null && list.Count > 0)
            {
                //get rid of all landing stuff from vehiclesInRange for sure
                list.RemoveAll(v => v is AirCushionLander);

                killList.AddRange(list.ConvertAll(veh => veh.id));
            }
        }

        if (killList.Count > 0)
        {
            Battlefield.LocalVehicleMassCleanup(killList, 10f, 30f);
        }
    }


    #endregion

    #region infantry completters

    /// <summary>
    /// Overwatch soldiers per circle come from the radius alone, at one per 4 units: radius 30
    /// gives (int)7.5 = 7.
    /// </summary>
    private int GetEnemyOverwatchAverage(MissionMaster master, float radius)
    {
        return (int) (radius / 4);
    }

    /// <summary>
    /// A fixed weight set, passed to BuildSoldierTypes, that chooses soldier types for overwatch
    /// circles.
    /// </summary>
    private List<MissionMaster.SoldierChance> GetOverwatchChances(MissionMaster master)
    {
        return MissionMaster.BuildSoldierChances(0.5f, 0.1f, 0.2f, 0.2f);
    }

    /// <summary>
    /// Infantry soldiers per circle come from the radius, at one per 4.5 units: radius 40 gives
    /// (int)8.9 = 8.
    /// </summary>
    private int GetEnemyInfantryAverage(MissionMaster master, float radius)
    {
        return (int) (radius / 4.5f);
    }

    /// <summary>
    /// A fixed weight set for ordinary infantry circles, passed to BuildSoldierTypes.
    /// </summary>
    private List<MissionMaster.SoldierChance> GetInfantryChances(MissionMaster master)
    {
        return MissionMaster.BuildSoldierChances(0.7f, 0.2f, 0.05f, 0.05f);
    }

    /// <summary>
    /// Vehicles per circle come from the radius, at one per 5 units: radius 30 gives 6, and a
    /// radius under 5 gives 0.
    /// </summary>
    private int GetEnemyVehiclesAverage(MissionMaster master, float radius)
    {
        return (int) (radius / 5f);
    }

    /// <summary>
    /// Passes difficulty-specific weights to GetVehicleComp. The first weight rises from 0 at
    /// difficulty 1 to 0.4 at difficulty 4, and the third falls from 0.75 to 0.3. Unknown
    /// difficulties use the difficulty 1 weights.
    /// </summary>
    private List<string> GetEnemyVehiclePrefabs(MissionMaster master, COINMissionMaster.VehicleComposition vehicleComp, int amount)
    {
        switch (PlayerData.SandboxDifficulty)
        {
            case 1:
                return vehicleComp.GetVehicleComp(amount, 0f, 0.25f, 0.75f, 0f);
            case 2:
                return vehicleComp.GetVehicleComp(amount, 0.15f, 0.3f, 0.55f, 0f);
            case 3:
                return vehicleComp.GetVehicleComp(amount, 0.25f, 0.3f, 0.45f, 0f);
            case 4:
                return vehicleComp.GetVehicleComp(amount, 0.4f, 0.3f, 0.3f, 0f);
        }

        return vehicleComp.GetVehicleComp(amount, 0f, 0.25f, 0.75f, 0f);
    }

    /// <summary>
    /// Lets StartSoldierSpawn use the infantry or overwatch per-radius formula without knowing
    /// which one it has.
    /// </summary>
    private delegate int AverageCount(MissionMaster master, float radius);

    /// <summary>
    /// Integer Random.Range excludes its maximum, so difficulty 3 returns 20–32. Unknown
    /// difficulties use the difficulty 1 range, 10–19.
    /// </summary>
    public int GetDeployInfantryRequirement()
    {
        switch (PlayerData.SandboxDifficulty)
        {
            case 1:
                return UnityEngine.Random.Range(10, 20);
            case 2:
                return UnityEngine.Random.Range(15, 25);
            case 3:
                return UnityEngine.Random.Range(20, 33);
            case 4:
                return UnityEngine.Random.Range(20, 40);
        }

        return UnityEngine.Random.Range(10, 20);
    }

    /// <summary>
    /// For example, difficulty 2 returns 6–14. Any difficulty outside 1–4 returns 5–8.
    /// </summary>
    public int GetEvacuateInfantryRequirement()
    {
        switch (PlayerData.SandboxDifficulty)
        {
            case 1:
                return UnityEngine.Random.Range(5, 9);
            case 2:
                return UnityEngine.Random.Range(6, 15);
            case 3:
                return UnityEngine.Random.Range(9, 18);
            case 4:
                return UnityEngine.Random.Range(10, 21);
        }

        return UnityEngine.Random.Range(5, 9);
    }

    /// <summary>
    /// Number of amphibious support vehicles. Difficulty 4 gives 6–9, and unknown difficulties give
    /// 2–5.
    /// </summary>
    public int GetLandingSupportAmount()
    {
        switch (PlayerData.SandboxDifficulty)
        {
            case 1:
                return UnityEngine.Random.Range(2, 6);
            case 2:
                return UnityEngine.Random.Range(4, 8);
            case 3:
                return UnityEngine.Random.Range(4, 10);
            case 4:
                return UnityEngine.Random.Range(6, 10);
        }

        return UnityEngine.Random.Range(2, 6);
    }

    /// <summary>
    /// Scales the maximum by a random float fraction and floors the result. With a maximum of 6 at
    /// difficulty 3, 0.4–0.8 × 6 = 2.4–4.8 floors to 2–4. The result never exceeds the maximum.
    /// </summary>
    public int GetLandingOppositionAmount(int maximumOposition)
    {
        switch (PlayerData.SandboxDifficulty)
        {
            case 1:
                return Mathf.FloorToInt(UnityEngine.Random.Range(0.1f, 0.4f) * maximumOposition);
            case 2:
                return Mathf.FloorToInt(UnityEngine.Random.Range(0.2f, 0.5f) * maximumOposition);
            case 3:
                return Mathf.FloorToInt(UnityEngine.Random.Range(0.4f, 0.8f) * maximumOposition);
            case 4:
                return Mathf.FloorToInt(UnityEngine.Random.Range(0.7f, 1f) * maximumOposition);
        }

        return Mathf.FloorToInt(UnityEngine.Random.Range(0.1f, 0.4f) * maximumOposition);
    }

    /// <summary>
    /// Gets a difficulty-sized list of amphibious prefabs from the master and spreads them over the
    /// amphibious routes in a coroutine. amphibRoutesRoot must be set, because the coroutine
    /// iterates the route names.
    /// </summary>
    public void EnsureLandingSupportSpawning(COINMissionMaster master, EnhancedNationTeam forTeam)
    {
        int amountToSpawn = GetLandingSupportAmount();


        List<string> vehiclePrefabs = master.GetAmphibiousList(amountToSpawn, forTeam);

        StartCoroutine(SpawnLandingSupport(vehiclePrefabs, AmphibiousRouteNames, forTeam));
    }

    /// <summary>
    /// Makes at most five passes (tries 0 to 4). Each pass walks every route, spawns the next
    /// prefab where the start is clear and ground is found, then waits 4–7 s. Prefabs still left
    /// after the fifth pass are not spawned.
    /// </summary>
    private IEnumerator SpawnLandingSupport(List<string> vehiclePrefabs, List<string> routeNames,
        EnhancedNationTeam forTeam)
    {
        int tries = 0;
        while (vehiclePrefabs.Count > 0 && tries <= 4)
        {
            for (int i = 0, n = routeNames.Count; i < n; i++)
            {
                if (vehiclePrefabs.Count == 0)
                    break;

                var route = routeNames[i];
                Debug.LogFormat("SpawnLandingSupport spawning on route {0}", route);
                var path = PathMap.GetPath(route);

                // Every route needs at least two waypoints, because the first segment sets the
                // spawn direction.
                var first = path[0];
                var second = path[1];

                var point = first;
                var pointDirection = (second - first).normalized;
                // Steps 5 units back from the first waypoint, against the route's opening
                // direction. With first (0,0,0) and second (0,0,10), the spawn point is (0,0,-5),
                // facing +z.
                var movedSpawnPoint = point - (pointDirection * 5);

                var rot = Quaternion.LookRotation(first - movedSpawnPoint);

                Vector3 boxsize = new Vector3(2, 2, 5);
                // CheckBox takes half-extents, so the tested volume is 4 × 4 × 10, lifted by 2 to
                // sit above the ground. A blocked route is skipped for this pass, and its prefab
                // waits for another route or pass.
                bool boxhit = Physics.CheckBox(movedSpawnPoint + Vector3.up * boxsize.y, boxsize, rot);
                if (boxhit)
                {
                    Debug.LogFormat("SpawnLandingSupport cant spawn on {0}, checbox found something inside checkbox", i);
                    continue;
                }

                // Casts down from 200 units above for up to 400 units, so ground within 200 below
                // the route start is found. A miss leaves the prefab queued.
                Vector3 firstpoint = movedSpawnPoint + Vector3.up * 200;
                RaycastHit hit;
                if (Physics.Raycast(new Ray(firstpoint, Vector3.down), out hit, 400f))
                {
                    Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 30);

                    // A prefab is consumed only on a successful spawn, which keeps the retry loop
                    // working on what is still unplaced.
                    var prefabName = vehiclePrefabs.First();
                    vehiclePrefabs.RemoveAt(0);

                    var spawnPoint = hit.point;

                    Battlefield.LocalDefensivePositionProduceVehicle(spawnPoint, rot, prefabName, forTeam, route);
                    yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
                }
            }

            // The pause runs even when every prefab was placed in this pass. The loop then exits
            // on the empty list.
            yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 7f));
            tries++;
        }
    }

    /// <summary>
    /// Team A needs one lander and any other team needs two. Difficulty 3 adds one and difficulty 4
    /// adds two, and the total is capped by the route count: team B at difficulty 4 with 3 routes
    /// gives 4, capped to 3. landerRoutesRoot must be set.
    /// </summary>
    public void EnsureLandersSpawning(COINMissionMaster master, EnhancedNationTeam forTeam, float delay = 0)
    {
        int amountRequired = forTeam == EnhancedNationTeam.TeamA ? 1 : 2;

        int maxByRoutes = LanderRouteNames.Count;

        if (PlayerData.SandboxDifficulty == 3)
            amountRequired += 1;
        else if (PlayerData.SandboxDifficulty == 4)
            amountRequired += 2;

        if (amountRequired > maxByRoutes)
            amountRequired = maxByRoutes;

        List<string> routesToUse = new List<string>();
        // Picks distinct routes at random, because each pick comes only from routes not yet
        // chosen. The loop breaks when none remain.
        while (routesToUse.Count < amountRequired && routesToUse.Count <= LanderRouteNames.Count)
        {
            var found = LanderRouteNames.FindAll(r => !routesToUse.Contains(r));
            if (found == null || found.Count == 0)
                break;

            routesToUse.Add(found.Random());
        }

        StartCoroutine(SpawnLanders(master, routesToUse, forTeam, delay));
    }

    /// <summary>
    /// An optional delay applies once before the first lander. Landers are then spawned one per
    /// route, 1–4 s apart.
    /// </summary>
    private IEnumerator SpawnLanders(COINMissionMaster master, List<string> routesToUse, EnhancedNationTeam forTeam,
        float delay = 0)
    {
        if (delay != 0)
            yield return new WaitForSeconds(delay);

        foreach (string route in routesToUse)
        {
            var path = PathMap.GetPath(route);
            var first = path[0];
            var second = path[1];
            //move closer to lz
            var point = first;
            var pointDirection = (second - first).normalized;
            var movedSpawnPoint = point - (pointDirection * 5);

            var rot = Quaternion.LookRotation(first - movedSpawnPoint);
            var prefab = master.GetRandomLanderVehicle(forTeam);

            // Uses the same 5-unit setback as SpawnLandingSupport, but the height is forced to 0
            // instead of ray-cast, and no occupancy check is made.
            Battlefield.LocalDefensivePositionProduceVehicle(new Vector3(movedSpawnPoint.x, 0, movedSpawnPoint.z), rot,
                prefab, forTeam, route);

            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 4f));
        }
    }

    /// <summary>
    /// Picks a random subset of the defense positions, sized by GetLandingOppositionAmount from
    /// their count, and asks the master for that many vehicle prefabs. defensePosRoot must be set.
    /// </summary>
    public void EnsureEnemyVehiclesAgainstLanding(COINMissionMaster master)
    {
        int availableDefensePos = defensePosRoot.childCount;
        int amountRequired = GetLandingOppositionAmount(availableDefensePos);

        List<Vector3> positions = new List<Vector3>(amountRequired);

        foreach (Transform defensePos in defensePosRoot)
        {
            positions.Add(defensePos.position);
        }

        // Removes random positions until exactly amountRequired remain. The count cannot drop
        // below it, because the amount is floored from the position count.
        while (positions.Count > amountRequired)
        {
            positions.Remove(positions.Random());
        }

        var vehicleList = master.CreateLandingDefenseVehicles(amountRequired);
        StartCoroutine(SpawnEnemyLandingDefense(vehicleList, positions, master.EnemyTeam));
    }

    /// <summary>
    /// Pairs the position and prefab lists by index, so the prefab list needs at least as many
    /// entries as there are positions. A position where the downward ray finds no ground is
    /// skipped, but still waits before the next one.
    /// </summary>
    private IEnumerator SpawnEnemyLandingDefense(List<string> defenseVehicles, List<Vector3> defensivePositions,
        EnhancedNationTeam forTeam)
    {
        for (int i = 0, n = defensivePositions.Count; i < n; i++)
        {
            var pos = defensivePositions[i];
            var prefab = defenseVehicles[i];

            Vector3 firstpoint = pos + Vector3.up * 200;

            RaycastHit hit;
            if (Physics.Raycast(new Ray(firstpoint, Vector3.down), out hit, 400f))
            {
                Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120);

                // Faces each vehicle toward this operation object's position. The yaw is then
                // jittered by up to ±45°, and the up vector is tilted to the ground normal.
                Quaternion directionFixedRotation =
                    Quaternion.LookRotation(transform.position - pos, Vector3.up);
                Quaternion normalTiltedRotation = Quaternion.LookRotation(
                    (Quaternion.Euler(0, directionFixedRotation.eulerAngles.y + UnityEngine.Random.Range(-45f, 45f), 0) *
                     Vector3.forward), hit.normal);
                Vector3 spawnPoint = hit.point;

                String route = "";

                Battlefield.LocalDefensivePositionProduceVehicle(spawnPoint, normalTiltedRotation, prefab, forTeam,
                    route);
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));
        }
    }


    /// <summary>
    /// The integer minimum selects the count-based overload. With 10 circles at fill rate 0.58, 5
    /// circles are filled.
    /// </summary>
    public void EnsureEnemyInfantryFilling(MissionMaster master)
    {
        int amount = GetAppropriateAmountOfCircles(enemyInfantry, Fillrate, infantryMinimumNum);

        EnsureSoldierSpawnCircles(master, enemyInfantry, GetInfantryChances(master), amount, (m, r) => GetEnemyInfantryAverage(m, r));
    }

    public void EnsureOverwatchFilling(MissionMaster master)
    {
        // The float coefficient selects the share-based overload: 7 circles at fill rate 0.4 give
        // (int)2.8 = 2, raised to the floor of 4.
        int amount = GetAppropriateAmountOfCircles(enemyOverwatch, Fillrate, overwatchMinimumCoef);

        EnsureSoldierSpawnCircles(master, enemyOverwatch, GetOverwatchChances(master), amount, (m, r) => GetEnemyOverwatchAverage(m, r));
    }

    /// <summary>
    /// Keeps the same number of overwatch circles as EnsureOverwatchFilling, but prefers circles
    /// near the position. Up to 30 random draws try to drop a circle, and farther circles are
    /// dropped more readily. Any excess after that is removed at random.
    /// </summary>
    public void EnsureOverwatchFillingArround(MissionMaster master, Vector3 position)
    {
        int amount = GetAppropriateAmountOfCircles(enemyOverwatch, Fillrate, overwatchMinimumCoef);

        int guard = 0;
        var available = enemyOverwatch.FindAll(sc => true);
        while (available.Count > amount && guard < 30)
        {
            guard++;
            

            // Select and try to remove
            var selected = available.Random();
            
            // The drop chance is 0.3 within 1000 units on the XZ plane, 0.7 beyond 1000 and 1
            // beyond 2000. A circle can be drawn again after surviving a draw.
            float chance = 0.3f;
            if (Vector2.Distance(selected.root.position.GetXZ(), position.GetXZ()) > 1000)
            {
                chance = 0.7f;
            }

            if (Vector2.Distance(selected.root.position.GetXZ(), position.GetXZ()) > 2000)
            {
                chance = 1f;
            }

            if (UnityEngine.Random.Range(0f, 1f) < chance)
            {
                available.Remove(selected);
            }

            
        }

        while (available.Count > amount)
        {
            available.Remove(available.Random());
        }

        StartCoroutine(StartOverwatchByDistanceFilling(master, available));
    }

    /// <summary>
    /// Spawns each circle's overwatch group in one call rather than in portions. The group is
    /// 90–110 % of the radius-based average.
    /// </summary>
    private IEnumerator StartOverwatchByDistanceFilling(MissionMaster master, List<SpawnCircle> places)
    {
        // The random delay is picked once, so every circle in this run waits the same length of
        // time.
        var waitPeriod = new WaitForSeconds(UnityEngine.Random.Range(1f, 5f));
        foreach (SpawnCircle place in places)
        {
            var average = GetEnemyOverwatchAverage(master, place.radius);
            var amountOfSoldiers = (int) UnityEngine.Random.Range(0.9f * average, 1.1f * average);
            var chances = GetOverwatchChances(master);
            var soldierTypes = MissionMaster.BuildSoldierTypes(amountOfSoldiers, chances);
            master.SpawnSoldiersAround(place.root.position, 0, radius, soldierTypes, master.EnemyTeam);


            yield return waitPeriod;
        }
    }

    /// <summary>
    /// Picks a random subset of vehicle circles, sized by the share-based overload, and fills them
    /// in a coroutine with the given vehicle composition.
    /// </summary>
    public void EnsureVehicleFilling(MissionMaster master, COINMissionMaster.VehicleComposition vehicleComp)
    {
        var amount = GetAppropriateAmountOfCircles(enemyVehicles, Fillrate, vehicleMinimumCoef);

        var available = enemyVehicles.FindAll(sc => true);
        while (available.Count > amount)
        {
            available.Remove(available.Random());
        }

        StartCoroutine(StartVehicleFilling(master, available, vehicleComp));
    }

    private IEnumerator StartVehicleFilling(MissionMaster master, List<SpawnCircle> places, COINMissionMaster.VehicleComposition vehicleComp)
    {
        var waitPeriod = new WaitForSeconds(UnityEngine.Random.Range(1f, 7f));
        foreach (SpawnCircle place in places)
        {
            var avg = GetEnemyVehiclesAverage(master, place.radius);
            // 80–120 % of the radius-based average, truncated. For radius 30 (average 6), that is
            // 4.8–7.2, which gives 4–7 vehicles.
            var amount = (int) UnityEngine.Random.Range(0.8f * avg, 1.2f * avg);
            var vehicles = GetEnemyVehiclePrefabs(master, vehicleComp, amount);
            master.ProduceVehiclesTo(vehicles, master.EnemyTeam, place.root, place.radius);


            yield return waitPeriod;
        }
    }

    /// <summary>
    /// Acts only when the master is a SandboxMissionMaster; any other master leaves
    /// artilleryLocation at zero. One random vehicle circle serves as the anchor, artillery is
    /// placed in every vehicle circle within 200 units of it, including the anchor, and overwatch
    /// is filled around it.
    /// </summary>
    public void EnsureArtilleryHuntFilling(MissionMaster master, out Vector3 artilleryLocation)
    {
        artilleryLocation = Vector3.zero;
        if (!(master is SandboxMissionMaster))
        {
            return;
        }

        Vector3 randomArtilleryPosition = enemyVehicles.Random().root.position;

        // The anchor is always included, because its distance to itself is 0. enemyVehicles must
        // be non-empty.
        var places = enemyVehicles.FindAll(sc => Vector3.Distance(sc.root.position, randomArtilleryPosition) < 200f);
        StartCoroutine(StartArtilleryFilling((SandboxMissionMaster) master, places));
        EnsureOverwatchFillingArround(master, randomArtilleryPosition);
        artilleryLocation = randomArtilleryPosition;
    }

    private IEnumerator StartArtilleryFilling(SandboxMissionMaster master, List<SpawnCircle> places)
    {
        var waitPeriod = new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));
        foreach (SpawnCircle place in places)
        {
            var artilleryPrefabName = master.PlayerTeam == EnhancedNationTeam.TeamA
                ? master.EnemyArtilleryWhenTeam1.Random().name
                : master.EnemyArtilleryWhenTeam2.Random().name;

            // The rotation looks from the circle toward the world origin. Multiplied by forward,
            // it gives the facing direction for the artillery piece.
            Quaternion nodePush = Quaternion.LookRotation(Vector3.zero - place.root.position, Vector3.up);

            master.ProduceVehicleAt(artilleryPrefabName, master.EnemyTeam, place.root.position, nodePush * Vector3.forward);


            yield return waitPeriod;
        }
    }

    /// <summary>
    /// Spawns player-team casualties spread over a fill-rate share of the rescue zones and returns
    /// them, with the chosen zone centres in spawnCenterList. Difficulties outside 1–4 spawn 3 in
    /// total.
    /// </summary>
    public List<WarriorController> EnsurePatrolRescueFilling(MissionMaster master,
        out List<Vector3> spawnCenterList)
    {
        int totalToSpawn = 3;
        if (PlayerData.SandboxDifficulty == 1)
        {
            totalToSpawn = UnityEngine.Random.Range(6, 10);
        }
        else if (PlayerData.SandboxDifficulty == 2)
        {
            totalToSpawn = UnityEngine.Random.Range(8, 13);
        }
        else if (PlayerData.SandboxDifficulty == 3)
        {
            totalToSpawn = UnityEngine.Random.Range(10, 17);
        }
        else if (PlayerData.SandboxDifficulty == 4)
        {
            totalToSpawn = UnityEngine.Random.Range(10, 21);
        }

        int circleNumber = GetAppropriateAmountOfCircles(rescueZones, Fillrate, rescueMinimumNum);

        List<SpawnCircle> chosenSpawnZones = rescueZones.FindAll(sc => true);

        EnhancedNationTeam spawnTeam = master.PlayerTeam;

        // Each rescue zone that is not chosen is cleared of soldiers and vehicles, so leftovers do
        // not appear where no casualties were planned.
        while (chosenSpawnZones.Count > circleNumber)
        {
            var toRemove = chosenSpawnZones.Random();
            chosenSpawnZones.Remove(toRemove);

            CleanUpInCircle(master, toRemove);
        }

        // Splits the total evenly over the chosen zones. For 12 casualties over 4 zones, each zone
        // draws 2.7–3.3, which truncates to 2 or 3, so the actual total can fall short of the
        // target.
        float averagePerZone = ((float) totalToSpawn / (float) circleNumber);

        List<WarriorController> spawnedWarriors = new List<WarriorController>();

        foreach (var spawnCircle in chosenSpawnZones)
        {
            var spawnTotal = (int) UnityEngine.Random.Range(0.9f * averagePerZone, 1.1f * averagePerZone);

            spawnedWarriors.AddRange(master.SpawnCasualties(spawnCircle.root.position, 7, radius, spawnTotal, spawnTeam));

        }

        spawnCenterList = chosenSpawnZones.ConvertAll(sc => sc.root.position);

        return spawnedWarriors;
    }

    /// <summary>
    /// Spawns one to three player-team casualties, or one to two when the player is not team A, in
    /// a single random rescue zone. That zone's centre is returned as heloPosition. rescueZones
    /// must be non-empty.
    /// </summary>
    public List<WarriorController> EnsurePilotRescueFilling(MissionMaster master,
        out Vector3 heloPosition)
    {
        int totalToSpawn = 2;

        if (master.PlayerTeam == EnhancedNationTeam.TeamA)
        {
            totalToSpawn = UnityEngine.Random.Range(1, 4);
        }
        else
        {
            totalToSpawn = UnityEngine.Random.Range(1, 3);
        }

        var chosenSpawnZones = rescueZones.FindAll(sc => true);

        EnhancedNationTeam spawnTeam = master.PlayerTeam;

        var circle = chosenSpawnZones.Random();

        heloPosition = circle.root.position;

        List<WarriorController> spawnedWarriors = new List<WarriorController>();
        spawnedWarriors.AddRange(master.SpawnCasualties(circle.root.position, 7, radius, totalToSpawn, spawnTeam));

        return spawnedWarriors;
    }

    /// <summary>
    /// Scales the list by the fill rate, with a fixed minimum count capped to the list size. With
    /// 10 circles, fill rate 0.58 and minimum 2, the result is 5. With a single circle, (int)0.58 =
    /// 0 is raised to 1. An empty list gives 0.
    /// </summary>
    private int GetAppropriateAmountOfCircles(List<SpawnCircle> circles, float fillrate, int minimumCircleAmount)
    {
        var total = circles.Count;

        var minCircleNumber = Mathf.Min(minimumCircleAmount, total);

        return Mathf.Clamp((int) (fillrate * total), minCircleNumber, total);
    }
    
    /// <summary>
    /// Like the overload above, but the minimum is a share of the list, rounded up. With 7 circles
    /// and a coefficient of 0.5, the floor is 4 even when the fill rate would give fewer.
    /// </summary>
    private int GetAppropriateAmountOfCircles(List<SpawnCircle> circles, float fillrate, float minimumCircleCoef)
    {
        var total = circles.Count;

        var minCircleNumber =Mathf.Min(Mathf.CeilToInt(minimumCircleCoef * total), total);

        return Mathf.Clamp((int) (fillrate * total), minCircleNumber, total);
    }

    /// <summary>
    /// Removes random circles until at most amount remain, then spawns soldiers into the rest in a
    /// coroutine. The list passed in is not modified, because FindAll returns a copy.
    /// </summary>
    private void EnsureSoldierSpawnCircles(MissionMaster master, List<SpawnCircle> circles,
        List<MissionMaster.SoldierChance> soldierChances, float amount, AverageCount Average)
    {
        //=== Preset selection to be filled ===
        List<SpawnCircle> chosenSpawnZones = circles.FindAll(sc => true);
        while (chosenSpawnZones.Count > amount)
        {
            var toRemove = chosenSpawnZones.Random();
            chosenSpawnZones.Remove(toRemove);
        }

        StartCoroutine(StartSoldierSpawn(master, chosenSpawnZones, soldierChances, Average));

    }

    /// <summary>
    /// For each circle, draws 90–110 % of the per-radius average and spawns it in portions of 3–6.
    /// For example, 8 soldiers could come as 5 and then 3. A circle whose average truncates to 0
    /// spawns nothing but still waits.
    /// </summary>
    private IEnumerator StartSoldierSpawn(MissionMaster master, List<SpawnCircle> spawnZones, List<MissionMaster.SoldierChance> soldierChances, AverageCount Average)
    {
        // Both delays are drawn once per coroutine, so every circle and every portion in this run
        // reuses the same lengths.
        WaitForSeconds waitBetweenCircles = new WaitForSeconds(UnityEngine.Random.Range(1f, 6f));
        WaitForSeconds waitBetweenPortions = new WaitForSeconds(UnityEngine.Random.Range(0.1f, 1f));

        foreach (SpawnCircle spawnCircle in spawnZones)
        {
            var averageAmount = Average(master, spawnCircle.radius);

            var amountOfSoldiers = (int)UnityEngine.Random.Range(0.9f * averageAmount, 1.1f * averageAmount);

            int soldiersLeftToSpawn = amountOfSoldiers;

            while (soldiersLeftToSpawn > 0)
            {
                // Skips the wait before the first portion, so each circle starts spawning right
                // away.
                if (soldiersLeftToSpawn != amountOfSoldiers)
                    yield return waitBetweenPortions;

                // Integer Random.Range excludes the maximum, so each portion is 3 to 6 soldiers,
                // cut to the number still remaining.
                var serialSoldiersLimit = UnityEngine.Random.Range(3, 7);

                var serialToSpawn = Mathf.Min(serialSoldiersLimit, soldiersLeftToSpawn);

                var soldierTypes = MissionMaster.BuildSoldierTypes(serialToSpawn, soldierChances);

                master.SpawnSoldiersAround(spawnCircle.root.position, 5, radius, soldierTypes, master.EnemyTeam);


                soldiersLeftToSpawn -= serialToSpawn;
            }

            yield return waitBetweenCircles;
        }
    }
    #endregion
}
