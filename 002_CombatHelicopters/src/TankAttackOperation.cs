/*
 * Sets up scripted ground assaults: it reads named paths from route transforms, spawns enemy
 * vehicles at the start of those paths in staggered lines, and reports whether the assault is
 * still alive. Route names are built lazily from the transform lists and cached, and every query
 * walks those cached names through Battlefield and PathMap. The first wave starts through
 * LaunchFirstAttackWave and later waves through LaunchAdditionalWavesAt. Two flags,
 * moreWavesIncoming and launchingInProcess, keep IsEmpty and IsEnemyGone false while waves are
 * still scheduled or being spawned. GetAnyAttackTankPosition and GetAttackDirectionCode give other
 * code a front-line position and a compass side for the assault.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.Common;

public class TankAttackOperation : UnitSpawn
{
    /// <summary>
    /// Spawn whose position GetStartingPoint falls back to when no attack path yields a point.
    /// </summary>
    public UnitSpawn from;

    /// <summary>
    /// Each transform contributes only its name, which is used as a PathMap and Battlefield path
    /// key; the positions come from PathMap.
    /// </summary>
    public List<Transform> tankRoutes;
    public List<Transform> bmpRoutes;
    public List<Transform> supportRoutes;

    public LandingZone towardsLZ;
    /// <summary>
    /// Paths whose occupancy alone keeps IsEmpty false, whatever the state of the attack waves.
    /// </summary>
    public List<Transform> counterAttack;

    public int OnlyWhenTeamIs;

    List<String> _centerAttackNames;
    List<String> _leftAttackNames;
    List<String> _rightAttackNames;

    List<String> _allAttackPaths;
    List<String> _bmpAndTankPaths;

    List<String> _counterAttackNames;

    List<Vector3> _endPositions;

    /// <summary>
    /// Zero means not yet computed; GetAttackDirectionCode fills it once and keeps it.
    /// </summary>
    int directionCode = 0;
    const int DIRECTION_NORTH = 1;
    const int DIRECTION_EAST = 2;
    const int DIRECTION_SOUTH = 3;
    const int DIRECTION_WEST = 4;

    /// <summary>
    /// True from the first scheduled extra wave until the last one has been launched.
    /// </summary>
    bool moreWavesIncoming = false;
    /// <summary>
    /// True while ProduceAttackWave is still spawning its lines of vehicles.
    /// </summary>
    bool launchingInProcess = false;


    public override bool IsEmpty()
    {
        // Any vehicle team found on a counter-attack path makes the operation count as occupied,
        // even if the assault itself is gone.
        foreach (string pathName in CounterAttackNames)
        {
            EnhancedNationTeam vehicleTeam = (EnhancedNationTeam)Battlefield.GetVehicleTeamOnPath(pathName);
            if (vehicleTeam != EnhancedNationTeam.Unknown)
            {
                // something along counter attack path (-> it would mean that someone engaged enemies)
                return false;
            }
        }

        // Returns false while waves are pending or spawning, otherwise true only if every attack
        // path is clear.
        return IsEnemyGone();
    }


    public float GetLongestAttackRoute()
    {
        /// <summary>
        /// This does not calculate attack route i.e. from one LZ to another, but for the purposes of transport does not matter
        /// </summary>

        float longestRoute = 0;

        // Takes the maximum over tank, support and BMP paths; with no routes at all the result
        // stays 0.
        TankAttackRoutes.ForEach(pathName =>
        {
            float length = PathMap.GetPathLength(pathName);
            if (longestRoute < length)
            {
                longestRoute = length;
            }
        }
        );

        AAAttackRoutes.ForEach(pathName =>
        {
            float length = PathMap.GetPathLength(pathName);
            if (longestRoute < length)
            {
                longestRoute = length;
            }
        }
        );

        BMPAttackRoutes.ForEach(pathName =>
        {
            float length = PathMap.GetPathLength(pathName);
            if (longestRoute < length)
            {
                longestRoute = length;
            }
        }
        );

        return longestRoute;
    }


    /// <summary>
    /// Never returns null, so callers can iterate or AddRange without checks; a null or empty input
    /// gives an empty list.
    /// </summary>
    List<string> RetrieveNames(List<Transform> transformList)
    {
        List<string> nameList = new List<string>();
        if (transformList != null && transformList.Count > 0)
            foreach (Transform tf in transformList)
                nameList.Add(tf.name);
        return nameList;
    }


    protected List<String> TankAttackRoutes
    {
        get
        {
            // Computed on first access and never refreshed, so changes to tankRoutes after that
            // are not seen; the other cached lists below behave the same way.
            if (_centerAttackNames == null)
                _centerAttackNames = RetrieveNames(tankRoutes);
            return _centerAttackNames;
        }
    }

    protected List<String> BMPAttackRoutes
    {
        get
        {
            if (_leftAttackNames == null)
                _leftAttackNames = RetrieveNames(bmpRoutes);
            return _leftAttackNames;
        }
    }

    protected List<String> AAAttackRoutes
    {
        get
        {
            if (_rightAttackNames == null)
                _rightAttackNames = RetrieveNames(supportRoutes);
            return _rightAttackNames;
        }
    }

    protected List<String> AllAttackPaths
    {
        get
        {
            if (_allAttackPaths == null)
            {
                // Order is tank, BMP, support, so index 0 is the first tank route when one exists;
                // GetStartingPoint depends on that.
                _allAttackPaths = RetrieveNames(tankRoutes);
                _allAttackPaths.AddRange(RetrieveNames(bmpRoutes));
                _allAttackPaths.AddRange(RetrieveNames(supportRoutes));
            }
            return _allAttackPaths;
        }
    }

    protected List<String> BmpTankPaths
    {
        get
        {
            if (_bmpAndTankPaths == null)
            {
                // The second line of a wave uses this list, so it spawns on tank paths as well as
                // BMP paths.
                _bmpAndTankPaths = RetrieveNames(tankRoutes);
                _bmpAndTankPaths.AddRange(RetrieveNames(bmpRoutes));
            }
            return _bmpAndTankPaths;
        }
    }

    protected List<String> CounterAttackNames
    {
        get
        {
            if (_counterAttackNames == null)
                _counterAttackNames = RetrieveNames(counterAttack);
            return _counterAttackNames;
        }
    }


    protected List<Vector3> EndPositionsForAttackRoutes
    {
        get
        {
            if (_endPositions == null)
                _endPositions = GatherEndPositions(AllAttackPaths);
            return _endPositions;
        }
    }

    /// <summary>
    /// Each path must have at least one point, because the last point is read by index.
    /// </summary>
    List<Vector3> GatherEndPositions(List<String> pathNames)
    {
        List<Vector3> endPositions = new List<Vector3>();
        foreach (string pathName in pathNames)
        {
            List<Vector3> path = PathMap.GetPath(pathName);
            endPositions.Add(path[path.Count - 1]);
        }
        return endPositions;
    }


    public Vector3 GetStartingPoint()
    {
        // Prefers the first point of the first attack path, then the position of from, then this
        // object's own position.
        if (AllAttackPaths.Count > 0)
        {
            List<Vector3> path = PathMap.GetPath(AllAttackPaths[0]);
            if (path != null)
                return path[0];
        }

        if (from != null)
        {
            return from.transform.position;
        }
        else
        {
            return transform.position;
        }
    }

    public int GetAttackDirectionCode()
    {
        Vector3 pos = GetStartingPoint();
        if (directionCode == 0)
        {
            // The larger horizontal axis decides the side, e.g. a start at (30, 0, -50) has |z| >
            // |x| and z < 0, giving DIRECTION_SOUTH (3).
            if (Mathf.Abs(pos.x) > Mathf.Abs(pos.z))
            {
                directionCode = pos.x > 0 ? DIRECTION_EAST : DIRECTION_WEST;
            }
            else
            {
                directionCode = pos.z > 0 ? DIRECTION_NORTH : DIRECTION_SOUTH;
            }
        }

        return directionCode;
    }


    public bool IsEnemyGone()
    {
        // Pending or in-progress waves count as enemies still present, even when no vehicle is on
        // the paths yet.
        if (moreWavesIncoming || launchingInProcess)
        {
            return false;
        }

        return IsEnemyWaveCleared();
    }

    public bool IsEnemyWaveCleared()
    {
        // Only path occupancy is checked; this ignores the wave flags, unlike IsEnemyGone.
        foreach (string pathName in AllAttackPaths)
        {
            EnhancedNationTeam vehicleTeam = (EnhancedNationTeam)Battlefield.GetVehicleTeamFromPath(pathName);
            if (vehicleTeam != EnhancedNationTeam.Unknown)
            {
                return false;
            }
        }
        return true;
    }

    public bool AreAllAttackWavesDestroyed()
    {
        return IsEnemyGone();
    }


    /// <summary>
    /// Tries three tiers in order: live vehicles on tank paths, then on BMP paths, then live
    /// enemy-team vehicles within 5 units of any attack path end point. The result can be empty if
    /// the paths report a team but none of the tiers finds a live vehicle.
    /// </summary>
    public List<Vector3> GetAnyAttackTankPosition()
    {
        // selects attacking tank as border
        if (IsEnemyWaveCleared())
        {
            // no attackers -> return LZ position
            List<Vector3> positions = new List<Vector3>();
            positions.Add(GetStartingPoint());
            return positions;
        }

        List<Vector3> attackingTanks = new List<Vector3>();
        foreach (string attackPath in TankAttackRoutes)
        {
            List<Vehicle> vehiclesOnPath = Battlefield.GetVehiclesOnPath(attackPath);
            if (vehiclesOnPath != null && vehiclesOnPath.Count > 0)
            {
                // pick first not dead vehicle on path
                Vehicle attacker = vehiclesOnPath.Find(v => !v.IsDead());
                if (attacker != null)
                    attackingTanks.Add(attacker.GetCenterPosition());
            }
        }

        // second line offensive units
        if (attackingTanks.Count == 0)
        {
            foreach (string attackPath in BMPAttackRoutes)
            {
                List<Vehicle> vehiclesOnPath = Battlefield.GetVehiclesOnPath(attackPath);
                if (vehiclesOnPath != null && vehiclesOnPath.Count > 0)
                {
                    // pick first not dead vehicle on path
                    Vehicle attacker = vehiclesOnPath.Find(v => !v.IsDead());
                    if (attacker != null)
                        attackingTanks.Add(attacker.GetCenterPosition());
                }
            }
        }

        // any remaining vehicles
        if (attackingTanks.Count == 0)
        {
            foreach (Vector3 endPosition in EndPositionsForAttackRoutes)
            {
                // Vehicles that have finished their path may no longer be listed on it, so this
                // tier looks around the path end points instead.
                List<Vehicle> vehiclesInRange = Battlefield.GetVehiclesInRange(PlayerData.CurrentEnemyTeam, endPosition, 5);
                if (vehiclesInRange != null && vehiclesInRange.Count > 0)
                {
                    // pick first not dead vehicle in range
                    Vehicle attacker = vehiclesInRange.Find(v => !v.IsDead());
                    if (attacker != null)
                        attackingTanks.Add(attacker.GetCenterPosition());
                }
            }
        }

        return attackingTanks;
    }


    public void LaunchFirstAttackWave(MissionMaster master)
    {
        LaunchAttackWave(master);
    }

    public void LaunchAdditionalWavesAt(MissionMaster master, List<int> additionalTimings)
    {
        if (additionalTimings != null && additionalTimings.Count > 0)
        {
            // Nothing is scheduled for a null or empty list, so moreWavesIncoming stays false.
            StartCoroutine(LaunchAdditionalWaves(master, additionalTimings));
        }
    }


    IEnumerator LaunchAdditionalWaves(MissionMaster master, List<int> waveTimings)
    {
        moreWavesIncoming = true;

        // Each timing is a delay after the previous launch, not an absolute time; for example [30,
        // 60] launches waves at 30 s and 90 s.
        foreach (int timing in waveTimings)
        {
            yield return new WaitForSeconds(timing);
            // Returns right away because the wave itself runs as its own coroutine, so the next
            // wait starts without waiting for the spawning to finish.
            LaunchAttackWave(master);
        }

        moreWavesIncoming = false;
    }

    void LaunchAttackWave(MissionMaster master)
    {
        float chanceTank = 1; // easier!
        float chanceBMP = 1; // easier!
        float chanceAA = 1; // easier!

        // With every chance at 1, each route in each line gets a vehicle, since Random.Range(0f,
        // 1f) never exceeds 1.
        StartCoroutine(ProduceAttackWave(master, master.EnemyTeam, chanceTank, chanceBMP, chanceAA));
    }

    string GetPrefabTank(MissionMaster master)
    {
        // Casts master to SandboxMissionMaster and picks the composition of the enemy team, taking
        // the first name returned.
        return (master.EnemyTeam == EnhancedNationTeam.TeamA ? ((SandboxMissionMaster)master).TankAttackCompositionForTeam1.GetVehicleComp(1, 1, 0, 0, 0) : ((SandboxMissionMaster)master).TankAttackCompositionForTeam2.GetVehicleComp(1, 1, 0, 0, 0))[0];
    }

    string GetPrefabAPC(MissionMaster master)
    {
        return (master.EnemyTeam == EnhancedNationTeam.TeamA ? ((SandboxMissionMaster)master).TankAttackCompositionForTeam1.GetVehicleComp(1, 0, 0, 1, 0) : ((SandboxMissionMaster)master).TankAttackCompositionForTeam2.GetVehicleComp(1, 0, 0, 1, 0))[0];
    }

    string GetPrefabAA(MissionMaster master)
    {
        return (master.EnemyTeam == EnhancedNationTeam.TeamA ? ((SandboxMissionMaster)master).TankAttackCompositionForTeam1.GetVehicleComp(1, 0, 1, 0, 0) : ((SandboxMissionMaster)master).TankAttackCompositionForTeam2.GetVehicleComp(1, 0, 1, 0, 0))[0];
    }

    IEnumerator ProduceAttackWave(MissionMaster master, EnhancedNationTeam team, float tankChance, float bmpChance, float aaChance)
    {
        launchingInProcess = true;

        // Both delays are rolled once per wave, so every vehicle in that wave waits the same
        // interval.
        WaitForSeconds waitNextLine = new WaitForSeconds(UnityEngine.Random.Range(10f, 15f));
        WaitForSeconds waitNextVehicle = new WaitForSeconds(UnityEngine.Random.Range(0.4f, 0.7f));
        float appearCheck;

        string tankPrefab = GetPrefabTank(master);
        string bmpPrefab = GetPrefabAPC(master);
        string aaPrefab = GetPrefabAA(master);

        for (int i = 0; i < TankAttackRoutes.Count; i++)
        {
            // A vehicle is skipped only when the roll exceeds the chance, e.g. a chance of 0.6 and
            // a roll of 0.7 skips that route.
            if (!(tankChance < UnityEngine.Random.Range(0f, 1f)))
            {
                yield return waitNextVehicle;

                string attackPath = TankAttackRoutes[i];
                // Vehicles start on the first path point and face the second, so every attack path
                // needs at least two points.
                Vector3 pos = PathMap.GetPath(attackPath)[0];
                Vector3 dir = PathMap.GetPath(attackPath)[1] - pos;
                master.ProduceVehicleAt(tankPrefab, team, pos, dir, attackPath);
            }
        }

        yield return waitNextLine;

        for (int i = 0; i < BmpTankPaths.Count; i++)
        {
            if (!(bmpChance < UnityEngine.Random.Range(0f, 1f)))
            {
                yield return waitNextVehicle;

                string attackPath = BmpTankPaths[i];
                Vector3 pos = PathMap.GetPath(attackPath)[0];
                Vector3 dir = PathMap.GetPath(attackPath)[1] - pos;

                appearCheck = UnityEngine.Random.Range(0f, 1f);
                // About 83 percent of second-line vehicles are BMPs and the rest are AA vehicles.
                if (appearCheck < 0.83f)
                {
                    master.ProduceVehicleAt(bmpPrefab, team, pos, dir, attackPath);
                }
                else
                {
                    master.ProduceVehicleAt(aaPrefab, team, pos, dir, attackPath);
                }
            }
        }

        yield return new WaitForSeconds(UnityEngine.Random.Range(7f, 13f));

        for (int i = 0; i < AAAttackRoutes.Count; i++)
        {
            if (!(aaChance < UnityEngine.Random.Range(0f, 1f)))
            {
                yield return waitNextVehicle;

                string attackPath = AAAttackRoutes[i];
                Vector3 pos = PathMap.GetPath(attackPath)[0];
                Vector3 dir = PathMap.GetPath(attackPath)[1] - pos;
                master.ProduceVehicleAt(aaPrefab, team, pos, dir, attackPath);
            }
        }

        // Cleared only after the last support vehicle is placed; until then IsEnemyGone stays
        // false.
        launchingInProcess = false;
    }


    public void GraduallyCleanUp()
    {
        List<int> vehicleIds = new List<int>();
        // Collects ids from every attack path; counter-attack paths are not included.
        foreach (string attackPath in AllAttackPaths)
        {
            List<Vehicle> vehiclesOnPath = Battlefield.GetVehiclesFromPath(attackPath);
            if (vehiclesOnPath != null && vehiclesOnPath.Count > 0)
            {
                vehicleIds.AddRange(vehiclesOnPath.ConvertAll(veh => veh.id));
            }
        }

        if (vehicleIds.Count > 0)
        {
            // Called only when there are ids, with the two float arguments passed through
            // unchanged.
            Battlefield.LocalVehicleMassCleanup(vehicleIds, 10f, 30f);
        }
    }
}
