/*
 * Populates a mission's battlefield: it gathers UnitSpawn components from a root transform, gives
 * landing zones and defensive posts to the two teams, and spawns infantry and vehicles around
 * them. ParseUnitSpawns fills the shared spawns list, and every lookup by position reads that
 * list, so parsing must run first. Unit counts and type mixes come either from the per-team
 * entries of the abstract Setting or from fixed tables keyed by sandbox difficulty 2, 3 and 4.
 * Weighted random draws turn those tables into soldier type lists or vehicle prefab names.
 * Subclasses supply Setting and override the virtual hooks, whose base versions return null,
 * false, zero or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Beebyte.Obfuscator;
using Steamworks;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Map.Spawns;
using CombatHelicopters.Common;

[SkipRename]
public abstract partial class MissionMaster : MonoBehaviour
{
    [SkipRename]
    public MapDescriptor mapDescriptor;
    /// <summary>
    /// Per-mission configuration that every post and landing-zone method reads; its units list is
    /// searched by side to find a team's bigPost, smallPost or boatPost.
    /// </summary>
    public abstract MissionMaster.DifficultySetting Setting { get; set; }
    /// <summary>
    /// Top of the hierarchy that ParseUnitSpawns scans; if it is unassigned, the spawn list stays
    /// empty and an error is logged.
    /// </summary>
    [SkipRename]
    public Transform unitSpawnRoot;

    /// <summary>
    /// Filled by ParseUnitSpawns in depth-first hierarchy order; the position lookups return the
    /// first match in this order.
    /// </summary>
    protected List<UnitSpawn> spawns;

    /// <summary>
    /// Both team properties read PlayerData on every access, so they follow any change to the
    /// current teams rather than a value cached at startup.
    /// </summary>
    public EnhancedNationTeam PlayerTeam { get { return PlayerData.CurrentTeam; } }
    public EnhancedNationTeam EnemyTeam { get { return PlayerData.CurrentEnemyTeam; } }

    protected int GetEvacuatedAmount()
    {
        return Battlefield.GetEvacuatedCount();
    }

    /// <summary>
    /// Radius of the ring around a landing zone that the spawn helpers add to zoneRadius; by
    /// default it comes from Setting, and subclasses may replace it.
    /// </summary>
    public virtual float LZSurroundRadius { get { return Setting.LZSurroundRadius; } }

    /// <summary>
    /// Plain recursive definition: GetFibonacci(4) = GetFibonacci(3) + GetFibonacci(2) = 2 + 1 = 3.
    /// Each call spawns two more calls, so the cost grows exponentially with n.
    /// </summary>
    public static int GetFibonacci(int n)
    {
        if (n == 0)
        {
            return 0;
        }
        if (n == 1)
        {
            return 1;
        }
        return GetFibonacci(n - 1) + GetFibonacci(n - 2);
    }

    protected void ParseUnitSpawns()
    {
        // The list is recreated before the root check, so later lookups always see an empty,
        // non-null list even when parsing stops early.
        spawns = new List<UnitSpawn>();

        if (unitSpawnRoot == null)
        {
            Debug.LogError("unitSpawnRoot is not set!", this);
            return;
        }

        Debug.Log(String.Format("MissionMaster: Parsing unit spawns at {0}, has {1} children", unitSpawnRoot.name, unitSpawnRoot.childCount), this);
        // The recursion appends into spawns directly and returns nothing.
        ParseForUnitSpawnsRecursively(unitSpawnRoot, spawns);
        Debug.Log("MissionMaster: spawns count = " + spawns.Count);
    }

    /// <summary>
    /// Pre-order walk: the node's own UnitSpawn is added before its children's, so list order
    /// follows the hierarchy from top to bottom.
    /// </summary>
    private void ParseForUnitSpawnsRecursively(Transform toCheck, List<UnitSpawn> listToAdd)
    {
        // Returning here skips the whole subtree, so spawns under a disabled parent are never
        // collected, even when their own objects are active.
        if (!toCheck.gameObject.activeSelf)
        {
            return;
        }
        UnitSpawn unitSpawn = toCheck.GetComponent<UnitSpawn>();
        if (unitSpawn != null)
        {
            listToAdd.Add(unitSpawn);
        }
        foreach (Transform child in toCheck)
        {
            ParseForUnitSpawnsRecursively(child, listToAdd);
        }
    }

    /// <summary>
    /// The flag only chooses a team: true asks for the player's team and false for the enemy's, and
    /// the team overload below does the real work.
    /// </summary>
    protected virtual COINMissionMaster.VehicleComposition GetVehicleComposition(bool friendly = false)
    {
        return friendly ? GetVehicleComposition(PlayerTeam) : GetVehicleComposition(EnemyTeam);
    }

    /// <summary>
    /// Hook for subclasses; the base returns null, which means no composition is defined for that
    /// side.
    /// </summary>
    protected virtual COINMissionMaster.VehicleComposition GetVehicleComposition(EnhancedNationTeam side)
    {
        return null;
    }

    /// <summary>
    /// Finds a spawn placed within 0.5 units of the given position, which in effect matches a spawn
    /// by its exact placement. The first match in parse order wins, and null means none was close
    /// enough.
    /// </summary>
    protected virtual KillOrRescueOperation GetKillOrRescueOperation(Vector3 position)
    {
        foreach (var spawn in spawns)
        {
            if (Vector3.Distance(spawn.transform.position, position) < 0.5f)
            {
                return ((KillOrRescueOperation)spawn);
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same 0.5-unit position match, but only returns the matching operation when it is
    /// flagged PreventLandingOp. If the first close spawn lacks the flag, the search moves on to
    /// later spawns.
    /// </summary>
    protected virtual KillOrRescueOperation GetPreventNavalLanding(Vector3 position)
    {
        foreach (var spawn in spawns)
        {
            if (Vector3.Distance(spawn.transform.position, position) < 0.5f)
            {
                var krop = ((KillOrRescueOperation)spawn);
                if (krop.PreventLandingOp)
                {
                    return krop;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same as the prevent variant, but the match must have SupportLandingOp set.
    /// </summary>
    protected virtual KillOrRescueOperation GetSupportNavalLanding(Vector3 position)
    {
        foreach (var spawn in spawns)
        {
            if (Vector3.Distance(spawn.transform.position, position) < 0.5f)
            {
                var krop = ((KillOrRescueOperation)spawn);
                if (krop.SupportLandingOp)
                {
                    return krop;
                }
            }
        }

        return null;
    }


    /// <summary>
    /// The type test filters the candidates, so a non-tank spawn at the same spot is skipped rather
    /// than returned.
    /// </summary>
    protected virtual TankAttackOperation GetTankAttackOperation(Vector3 position)
    {
        foreach (var spawn in spawns)
        {
            if (Vector3.Distance(spawn.transform.position, position) < 0.5f && spawn is TankAttackOperation)
            {
                return ((TankAttackOperation)spawn);
            }
        }

        return null;
    }

    /// <summary>
    /// Same position match as above, restricted to VehicleOutpost spawns.
    /// </summary>
    protected virtual VehicleOutpost GetVehicleOutpost(Vector3 position)
    {
        foreach (var spawn in spawns)
        {
            if (Vector3.Distance(spawn.transform.position, position) < 0.5f && spawn is VehicleOutpost)
            {
                return ((VehicleOutpost)spawn);
            }
        }

        return null;
    }

    /// <summary>
    /// Prefab hooks for subclasses; the base returns null when a mission defines no such prefab.
    /// </summary>
    protected virtual GameObject GetDownedHeloPrefab()
    {
        return null;
    }

    protected virtual GameObject GetDestroyedPatrolVehiclePrefab()
    {
        return null;
    }

    public virtual bool IsEvacuationLocation(LandingZone lz)
    {
        return false;
    }

    public virtual Vector3 GetPositionForRegularSoldier(Vector3 nearPosition, float radius, EnhancedNationTeam team)
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Gives random neutral landing zones to each team: size1 go to TeamA first, then size2 go to
    /// TeamB.
    /// </summary>
    protected void InitOnlyLandingZones(int size1, int size2)
    {
        List<LandingZone> lzs = new List<LandingZone>();
        foreach (var lz in Battlefield.landingZones.Values)
        {
            // Only unowned zones (team 0) that are neither convoy zones nor vehicle-only capture
            // zones go into the pool.
            if (!(lz is ConvoyZone) && !lz.onlyVehicleCapture && lz.team == 0)
            {
                lzs.Add(lz);
            }
        }

        // Each chosen zone leaves the pool, so no zone is given twice or to both teams. The loop
        // ends early when the pool runs dry: with 3 candidates and size1 = 5, TeamA gets all 3 and
        // TeamB gets none.
        for (int i1 = size1; i1 > 0 && lzs.Count > 0; i1--)
        {
            var lz = lzs.Random();
            lzs.Remove(lz);
            PrepareLZ(lz, EnhancedNationTeam.TeamA);
        }

        for (int i2 = size2; i2 > 0 && lzs.Count > 0; i2--)
        {
            var lz = lzs.Random();
            lzs.Remove(lz);
            PrepareLZ(lz, EnhancedNationTeam.TeamB);
        }
    }

    /// <summary>
    /// Same draw as InitOnlyLandingZones, but the pool is a caller-given list of zone names, and
    /// owned zones are not filtered out here. PrepareLZ instead logs and skips zones held by the
    /// other team.
    /// </summary>
    protected void InitLZLine(string[] lzNames, int size1, int size2)
    {
        // Copies the names so removing drawn entries leaves the caller's array untouched.
        List<string> lzs = new List<string>(lzNames);
        for (int i1 = size1; i1 > 0 && lzs.Count > 0; i1--)
        {
            var lz = lzs.Random();
            lzs.Remove(lz);
            PrepareLZ(lz, EnhancedNationTeam.TeamA);
        }

        for (int i2 = size2; i2 > 0 && lzs.Count > 0; i2--)
        {
            var lz = lzs.Random();
            lzs.Remove(lz);
            PrepareLZ(lz, EnhancedNationTeam.TeamB);
        }
    }

    public void CaptureLZ(LandingZone lz, EnhancedNationTeam team, bool fullCapture = true, float fireDelay = 0f)
    {
        PrepareLZ(lz, team);
    }

    /// <summary>
    /// Resolves the name through Battlefield and passes only the zone and team on, so the target
    /// overload uses its own defaults.
    /// </summary>
    protected void PrepareLZ(string lzName, EnhancedNationTeam team, bool fullCapture = true)
    {
        PrepareLZ(Battlefield.GetLandingZone(lzName), team);
    }

    /// <summary>
    /// Fills the soldier positions in a zone for a team. This only works on an unowned zone (team
    /// 0) or one the team already holds; a zone owned by the other side is only logged.
    /// </summary>
    protected void PrepareLZ(LandingZone lz, EnhancedNationTeam team, bool fullCapture = true, float fireDelay = 0f)
    {
        if (lz.team == 0 || lz.team == (int)team)
        {
            List<SoldierPosition> lzPositions = Battlefield.GetSoldierPositionsIn(lz);

            if (!fullCapture)
            {
                // Removes count/2 + 1 random positions: with 10 positions, max is 5 and i runs 0
                // to 5, so 6 are removed and 4 are restored. With a single position, none are
                // left.
                for (int i = 0, max = lzPositions.Count / 2; i <= max; i++)
                {
                    lzPositions.Remove(lzPositions.Random());
                }
            }

            foreach (var position in lzPositions)
            {
                position.RestorePosition(team);
            }
        }
        else
        {
            Debug.Log("MissionMaster.PrepareLZ: Cannot re-init lz " + lz.name + " of " + lz.team + " for team " + team + "!");
        }
    }

    /// <summary>
    /// When the zone belongs to the other team, one manned capture point there is made to run
    /// ProduceSuicide and up to two of that team's vehicles in range are destroyed. Insurgent
    /// riflemen are then spawned around the zone for byTeam in every case.
    /// </summary>
    public void PrepareAmbushLandingZone(LandingZone lz, EnhancedNationTeam byTeam)
    {
        if (!(lz.team == 0 || lz.team == (int)byTeam))
        {
            List<SoldierPosition> positions = Battlefield.GetSoldierPositionsIn(lz);
            // This keeps only capture points that still have soldiers, so whatever survives is a
            // CapturePoint for the cast below.
            positions.RemoveAll(p => p.GetSoldiersInside() == 0 || !(p is CapturePoint));
            if (positions.Count > 0)
            {
                ((CapturePoint)positions.Random()).ProduceSuicide();
            }

            // Vehicles are searched for the zone's owning team, within zoneRadius of the zone's
            // center.
            List<Vehicle> vehicles = Battlefield.GetVehiclesInRange((EnhancedNationTeam)lz.team, lz.transform.position, lz.zoneRadius);
            if (vehicles != null && vehicles.Count > 0)
            {
                Vehicle first = vehicles.Random();
                vehicles.Remove(first);
                first.CommitDieDamage();
                // A second vehicle dies only if at least two remain after the first one is
                // removed. With 2 vehicles in range only one is destroyed; with 3 or more, two
                // are.
                if (vehicles.Count > 1)
                {
                    vehicles.Random().CommitDieDamage();
                }
            }
        }
        SpawnInsurgencyAround(lz, byTeam);
    }

    public void PrepareCoverLandingZone(LandingZone lz, EnhancedNationTeam byTeam)
    {
        SpawnCoverAround(lz, byTeam);
    }

    /// <summary>
    /// Captures amount random candidates with the team's bigPost setup. Drawn spawns are removed
    /// from the caller's list, so the list shrinks and no spawn is picked twice.
    /// </summary>
    protected void InitializeRandomDefenses(List<UnitSpawn> candidates, int amount, EnhancedNationTeam team)
    {
        try
        {
            DifficultySetting setting = Setting;
            // Find returns null when Setting has no entry for the team. Any exception in setup or
            // in the loop ends up in the catch below, which logs it and stops, while spawns
            // captured before the failure keep their units.
            PostSetup postSetup = setting.units.Find(sus => sus.side == (int)team).bigPost;
            for (int i = 0; i < amount; i++)
            {
                var spawn = candidates.Random();
                candidates.Remove(spawn);

                CaptureSpawn(spawn, postSetup, team);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("MissionMaster: InitializeRandomDefenses caught exception: " + ex);
        }
    }

    /// <summary>
    /// Captures one spawn with the team's bigPost, the same setup InitializeRandomDefenses uses.
    /// </summary>
    public void CaptureLandingZoneDefense(UnitSpawn spawn, EnhancedNationTeam team)
    {
        DifficultySetting setting = Setting;
        CaptureSpawn(spawn, setting.units.Find(sus => sus.side == (int)team).bigPost, team);
    }

    /// <summary>
    /// Dispatches on the spawn type: vehicle spawns get a randomized list of prefab names, infantry
    /// spawns get the default difficulty-based soldier mix across their radius, and other spawn
    /// kinds get nothing.
    /// </summary>
    public void CaptureSpawn(UnitSpawn spawn, PostSetup setup, EnhancedNationTeam team)
    {
        if (spawn is VehicleUnitSpawn)
        {
            // When the spawn is also a BoatUnitSpawn, only prefabs carrying a PatrolBoatRiver
            // component are kept.
            spawn.ProduceVehicles(RandomizeVehiclePostSetup(setup, spawn is BoatUnitSpawn), team);
        }
        else if (spawn is InfantryUnitSpawn)
        {
            SpawnInfantryAround(spawn.transform.position, spawn.radius, team);
        }
    }

    public virtual void SpawnOneConvoyFromOutpost(VehicleOutpost outpost, EnhancedNationTeam team, LandingZone towardsLZ = null)
    {

    }

    public virtual void CaptureOutpost(VehicleOutpost vehicleOutpost, EnhancedNationTeam byTeam)
    {
    }

    protected virtual int GetMissionSpecificSoldierVariant(int type, EnhancedNationTeam team)
    {
        return 0;
    }

    /// <summary>
    /// Gives post-defense spawns to both teams: TeamA fills posts from the lowest postLineForTeam1
    /// upward, and TeamB fills them from the highest downward.
    /// </summary>
    protected virtual void InitializePostDefenses(List<UnitSpawn> candidates, int amount1, int amount2)
    {
        // FindAll builds a new list, so the caller's candidates are not changed, and spawns
        // reserved for the enemy team are excluded before drawing.
        List<UnitSpawn> orderedSpawns = candidates.FindAll(s => s.postDefense);
        orderedSpawns.RemoveAll(c => c.onlyForEnemyTeam);

        var setting = Setting;
        PostSetup team1Setup = setting.units.Find(sus => sus.side == (int)EnhancedNationTeam.TeamA).smallPost;
        PostSetup team2Setup = setting.units.Find(sus => sus.side == (int)EnhancedNationTeam.TeamB).smallPost;

        orderedSpawns.Sort((UnitSpawn s1, UnitSpawn s2) => { return s1.postLineForTeam1.CompareTo(s2.postLineForTeam1); });
        for (int i1 = 0; i1 < amount1 && orderedSpawns.Count > 0; i1++)
        {
            var currentLine = orderedSpawns[0].postLineForTeam1;
            UnitSpawn spawn = orderedSpawns.FindAll(p => p.postLineForTeam1 == currentLine).Random();
            orderedSpawns.Remove(spawn);

            // Boat spawns use the team's boatPost when one is set; otherwise they fall through to
            // the smallPost setup like any other spawn.
            if (spawn is BoatUnitSpawn)
            {
                PostSetup boatSetup = setting.units.Find(sus => sus.side == (int)EnhancedNationTeam.TeamA).boatPost;
                if (boatSetup != null)
                {
                    CaptureSpawn(spawn, boatSetup, EnhancedNationTeam.TeamA);
                    continue;
                }
            }

            CaptureSpawn(spawn, team1Setup, EnhancedNationTeam.TeamA);
        }

        // The sort is reversed on the same postLineForTeam1 key, so TeamB starts from the far end.
        // Spawns TeamA already took were removed, so the two teams never share a spawn.
        orderedSpawns.Sort((UnitSpawn s1, UnitSpawn s2) => { return s2.postLineForTeam1.CompareTo(s1.postLineForTeam1); });
        for (int i2 = 0; i2 < amount2 && orderedSpawns.Count > 0; i2++)
        {
            var currentLine = orderedSpawns[0].postLineForTeam1;
            UnitSpawn spawn = orderedSpawns.FindAll(p => p.postLineForTeam1 == currentLine).Random();
            orderedSpawns.Remove(spawn);

            if (spawn is BoatUnitSpawn)
            {
                PostSetup boatSetup = setting.units.Find(sus => sus.side == (int)EnhancedNationTeam.TeamB).boatPost;
                if (boatSetup != null)
                {
                    CaptureSpawn(spawn, boatSetup, EnhancedNationTeam.TeamB);
                    continue;
                }
            }
            CaptureSpawn(spawn, team2Setup, EnhancedNationTeam.TeamB);
        }
    }

    /// <summary>
    /// Captures one post spawn with the team's smallPost, or with its boatPost for boat spawns when
    /// that setup exists.
    /// </summary>
    public virtual void CapturePostDefense(UnitSpawn spawn, EnhancedNationTeam team)
    {
        var setting = Setting;

        if (spawn is BoatUnitSpawn)
        {
            SideUnitSetting sideSetting = setting.units.Find(sus => sus.side == (int)team);
            PostSetup boatSetup;
            // Without a boatPost, a boat spawn falls back to smallPost; its vehicles are still
            // filtered to boats in CaptureSpawn.
            if (sideSetting.boatPost != null)
            {
                boatSetup = sideSetting.boatPost;
            }
            else
            {
                boatSetup = sideSetting.smallPost;
            }
            CaptureSpawn(spawn, boatSetup, team);
            return;
        }
        CaptureSpawn(spawn, setting.units.Find(sus => sus.side == (int)team).smallPost, team);
    }

    /// <summary>
    /// Clears the opponent's soldiers from an infantry post: every soldier of the other team within
    /// the spawn's radius of its infantry position is passed to the mass cleanup. Vehicle spawns
    /// only log an error.
    /// </summary>
    public virtual void DestroyPostDefense(UnitSpawn spawn, EnhancedNationTeam byTeam)
    {
        if (spawn is InfantryUnitSpawn)
        {
            // Only two teams exist here, so anything other than TeamA maps to TeamA as the
            // opponent.
            EnhancedNationTeam enemyTeam = (byTeam == EnhancedNationTeam.TeamA) ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;

            List<WarriorController> soldiers = Battlefield.GetSoldiersInRange(enemyTeam, spawn.GetInfantryPosition(enemyTeam), spawn.radius);
            if (soldiers != null && soldiers.Count > 0)
            {
                Battlefield.LocalSoldierMassCleanup(soldiers.ConvertAll(w => w.id), 3f, 10f);
            }
        }
        else
        {
            Debug.LogErrorFormat("MissionMaster.DestroyPostDefense for VehicleUnitSpawn is not implemented");
        }
    }

    /// <summary>
    /// Draws a unit count from unitAmount, then picks that many prefabs by weight and returns their
    /// names. In boat-only mode, non-boat draws are dropped, so the list can hold fewer names than
    /// the count drawn.
    /// </summary>
    public static List<string> RandomizeVehiclePostSetup(PostSetup postSetup, bool boatVehiclesOnly = false)
    {
        List<string> units = new List<string>();

        // Integer Random.Range excludes its upper bound, so the +1 makes y inclusive: unitAmount
        // (2, 4) yields 2, 3 or 4 units.
        int amount = UnityEngine.Random.Range((int)postSetup.unitAmount.x, (int)postSetup.unitAmount.y + 1);

        float allWeights = 0;
        if (postSetup.choices != null)
        {
            allWeights += postSetup.choices.Sum(u => u.chance);
        }

        for (int i = 0, ma = amount; i < ma; i++)
        {
            // The weighted draw is made before the boat check, so the weights still cover every
            // choice and a dropped draw is not retried.
            if (boatVehiclesOnly)
            {
                GameObject prefab = GetRandomWeightedUnitPrefab(postSetup.choices, allWeights);
                if (prefab.GetComponent<PatrolBoatRiver>() != null)
                {
                    units.Add(prefab.name);
                }
                else
                {
                    Debug.LogFormat("Cant spawn {0} to boat spawn!", prefab.name);
                }
            }
            else
            {
                units.Add(GetRandomWeightedUnit(postSetup.choices, allWeights));
            }
        }

        return units;
    }

    private static string GetRandomWeightedUnit(List<UnitChoice> units, float totalWeight)
    {
        return GetRandomWeightedUnitPrefab(units, totalWeight).name;
    }

    /// <summary>
    /// Walks a running total: a random value in [0, totalWeight] is reduced by each choice's chance
    /// until it falls below one. For example, with chances 1 and 3 and a roll of 2.5, the first
    /// test fails (2.5 &lt; 1), the value drops to 1.5, and 1.5 &lt; 3 picks the second choice.
    /// </summary>
    private static GameObject GetRandomWeightedUnitPrefab(List<UnitChoice> units, float totalWeight)
    {
        float rndValue = UnityEngine.Random.Range(0.0f, totalWeight);

        foreach (UnitChoice uc in units)
        {
            if (rndValue < uc.chance)
            {
                return uc.prefab;
            }
            rndValue -= uc.chance;
        }

        // Reached when the roll equals the full total, since float Range can return its upper
        // bound, or when float rounding leaves a remainder; a uniform pick then covers that case.
        return units.Random().prefab;
    }

    /// <summary>
    /// Chances are relative weights and need not sum to 1; a zero weight never wins the
    /// running-total draw while any other weight is positive.
    /// </summary>
    public static List<SoldierChance> BuildSoldierChances(float riflemanChance, float rpgChance, float mgChance, float manpadChance)
    {
        List<SoldierChance> chances = new List<SoldierChance>();
        chances.Add(new SoldierChance((int)WarriorsPool.WarriorType.Rifleman, riflemanChance));
        chances.Add(new SoldierChance((int)WarriorsPool.WarriorType.RPGMan, rpgChance));
        chances.Add(new SoldierChance((int)WarriorsPool.WarriorType.MachineGunner, mgChance));
        chances.Add(new SoldierChance((int)WarriorsPool.WarriorType.ManPad, manpadChance));
        return chances;
    }

    /// <summary>
    /// Each count range is inclusive of both ends because of the +1. The arguments follow the
    /// overload's parameter order: rifles, rpg, manpad, mg.
    /// </summary>
    public static List<int> BuildSoldierTypes(InfantryGroup infantryGroup)
    {
        return BuildSoldierTypes(UnityEngine.Random.Range((int)infantryGroup.rifles.x, (int)infantryGroup.rifles.y + 1),
                        UnityEngine.Random.Range((int)infantryGroup.rpg.x, (int)infantryGroup.rpg.y + 1),
                        UnityEngine.Random.Range((int)infantryGroup.manpad.x, (int)infantryGroup.manpad.y + 1),
                        UnityEngine.Random.Range((int)infantryGroup.mg.x, (int)infantryGroup.mg.y + 1));

    }

    /// <summary>
    /// Builds a fixed mix grouped by type: all riflemen first, then RPG men, then MANPAD carriers,
    /// then machine gunners. A zero or negative count adds none of that type.
    /// </summary>
    public static List<int> BuildSoldierTypes(int rifles, int rpg, int manpad, int mg)
    {
        List<int> types = new List<int>();
        for (int i = 0; i < rifles; i++)
        {
            types.Add((int)WarriorsPool.WarriorType.Rifleman);
        }

        for (int i = 0; i < rpg; i++)
        {
            types.Add((int)WarriorsPool.WarriorType.RPGMan);
        }

        for (int i = 0; i < manpad; i++)
        {
            types.Add((int)WarriorsPool.WarriorType.ManPad);
        }

        for (int i = 0; i < mg; i++)
        {
            types.Add((int)WarriorsPool.WarriorType.MachineGunner);
        }

        return types;
    }

    /// <summary>
    /// Makes amount independent weighted draws, so the final mix varies from call to call even with
    /// the same chances.
    /// </summary>
    public static List<int> BuildSoldierTypes(int amount, List<SoldierChance> chances)
    {
        List<int> types = new List<int>();

        for (int i = 0; i < amount; i++)
        {
            types.Add(GetRandomSoldierType(chances));
        }

        return types;
    }

    /// <summary>
    /// Uses the same running-total draw as GetRandomWeightedUnitPrefab, but computes the total from
    /// the list itself.
    /// </summary>
    private static int GetRandomSoldierType(List<SoldierChance> soldiers)
    {
        float totalWeight = 0;
        soldiers.ForEach(s => { totalWeight += s.chance; });
        float rndValue = UnityEngine.Random.Range(0.0f, totalWeight);

        foreach (SoldierChance uc in soldiers)
        {
            if (rndValue < uc.chance)
            {
                return uc.soldierType;
            }
            rndValue -= uc.chance;
        }

        return soldiers.Random().soldierType;
    }

    /// <summary>
    /// Spawns a larger squad in a ring outside the given radius, between 40 and 100 units beyond
    /// it. RPG men are never chosen here, because their weight is 0 at every difficulty.
    /// </summary>
    private void SpawnInfantryAmbushAround(Vector3 position, float positionRadius, EnhancedNationTeam team)
    {
        float inRadius = positionRadius + 40;
        float outRadius = positionRadius + 100;

        // Integer Range excludes its upper bound, so the default squad has 6 to 9 soldiers.
        // Difficulties 2, 3 and 4 override both the count and the weights, and any other value
        // keeps these defaults.
        int soldierAmount = UnityEngine.Random.Range(6, 10);
        float rifleChance = 0.65f;
        float rpgChance = 0f;
        float mgChance = 0.25f;
        // MANPAD carriers appear only after BattleGeneration 2 at default difficulty, and after 1
        // at difficulty 2; higher difficulties always allow them.
        float manpadChance = PlayerData.BattleGeneration <= 2 ? 0f : 0.1f;

        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            soldierAmount = UnityEngine.Random.Range(6, 12);
            rifleChance = 0.6f;
            rpgChance = 0f;
            mgChance = 0.2f;
            manpadChance = PlayerData.BattleGeneration <= 1 ? 0f : 0.2f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            soldierAmount = UnityEngine.Random.Range(7, 14);
            rifleChance = 0.35f;
            rpgChance = 0f;
            mgChance = 0.35f;
            manpadChance = 0.3f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            soldierAmount = UnityEngine.Random.Range(12, 15);
            rifleChance = 0.36f;
            rpgChance = 0f;
            mgChance = 0.32f;
            manpadChance = 0.32f;
        }

        List<SoldierChance> chances = BuildSoldierChances(rifleChance, rpgChance, mgChance, manpadChance);
        SpawnSoldiersAround(position, inRadius, outRadius, BuildSoldierTypes(soldierAmount, chances), team);
    }

    /// <summary>
    /// Default post garrison: soldiers fill a full disc from the center out to outRadius, since
    /// inRadius is 0. There are 2 to 3 soldiers at default difficulty and up to 9 at difficulty 4,
    /// where the weights shift away from riflemen.
    /// </summary>
    protected void SpawnInfantryAround(Vector3 position, float outRadius, EnhancedNationTeam team)
    {
        float inRadius = 0;

        int soldierAmount = UnityEngine.Random.Range(2, 4);
        float rifleChance = 0.55f;
        float rpgChance = 0.2f;
        float mgChance = 0.15f;
        float manpadChance = PlayerData.BattleGeneration <= 2 ? 0f : 0.1f;

        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            soldierAmount = UnityEngine.Random.Range(2, 5);
            rifleChance = 0.35f;
            rpgChance = 0.2f;
            mgChance = 0.2f;
            manpadChance = PlayerData.BattleGeneration <= 1 ? 0f : 0.2f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            soldierAmount = UnityEngine.Random.Range(4, 8);
            rifleChance = 0.15f;
            rpgChance = 0.3f;
            mgChance = 0.25f;
            manpadChance = 0.3f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            soldierAmount = UnityEngine.Random.Range(5, 10);
            rifleChance = 0.1f;
            rpgChance = 0.2f;
            mgChance = 0.3f;
            manpadChance = 0.4f;
        }

        List<SoldierChance> chances = BuildSoldierChances(rifleChance, rpgChance, mgChance, manpadChance);
        SpawnSoldiersAround(position, inRadius, outRadius, BuildSoldierTypes(soldierAmount, chances), team);
    }

    /// <summary>
    /// Uses a caller-given soldier type list as is, skipping the difficulty tables, and passes
    /// invulnerableTill through to the spawn.
    /// </summary>
    public void SpawnInfantryAround(Vector3 position, float outRadius, EnhancedNationTeam team, List<int> soldierTypes, float invulnerableTill = 0f)
    {
        float inRadius = 0;
        SpawnSoldiersAround(position, inRadius, outRadius, soldierTypes, team, invulnerableTill);
    }

    /// <summary>
    /// Sets the size of the enemy squad placed around a zone by difficulty: 3 to 5 by default, up
    /// to 15 at difficulty 4. The type mix is chosen in the name-based overload.
    /// </summary>
    private void SpawnInfantryAroundLZ(LandingZone lz)
    {
        int soldierAmount = UnityEngine.Random.Range(3, 6);

        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            soldierAmount = UnityEngine.Random.Range(8, 12);
        }
        else if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            soldierAmount = UnityEngine.Random.Range(10, 14);
        }
        else if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            soldierAmount = UnityEngine.Random.Range(12, 16);
        }

        SpawnSoldiersAround(lz.name, soldierAmount, this.EnemyTeam);
    }

    /// <summary>
    /// Looks up the zone by name and spawns a rifle and RPG mix with no machine gunners, in a ring
    /// just outside the zone.
    /// </summary>
    private void SpawnSoldiersAround(string lzName, int soldierAmount, EnhancedNationTeam team)
    {
        LandingZone lz = Battlefield.GetLandingZone(lzName);
        float rifleChance = 0.65f;
        float rpgChance = 0.3f;
        float mgChance = 0f;
        float manpadChance = PlayerData.BattleGeneration <= 2 ? 0f : 0.05f;

        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            rifleChance = 0.5f;
            rpgChance = 0.4f;
            mgChance = 0f;
            manpadChance = PlayerData.BattleGeneration <= 1 ? 0f : 0.1f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            rifleChance = 0.4f;
            rpgChance = 0.4f;
            mgChance = 0f;
            manpadChance = 0.2f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            rifleChance = 0.25f;
            rpgChance = 0.5f;
            mgChance = 0f;
            manpadChance = 0.25f;
        }
        List<SoldierChance> chances = BuildSoldierChances(rifleChance, rpgChance, mgChance, manpadChance);

        // The ring starts a tenth of the way into the surround band. With zoneRadius 50 and
        // LZSurroundRadius 100, soldiers appear between 60 and 150 units from the center.
        float outRadius = lz.zoneRadius + LZSurroundRadius;
        float inRadius = lz.zoneRadius + 0.1f * LZSurroundRadius;
        SpawnSoldiersAround(lz.transform.position, inRadius, outRadius, BuildSoldierTypes(soldierAmount, chances), team);
    }

    /// <summary>
    /// Spawns riflemen only, since every other weight is 0; the count grows with difficulty, from 2
    /// to 4 by default up to 4 to 7 at difficulty 4.
    /// </summary>
    protected void SpawnInsurgencyAround(LandingZone lz, EnhancedNationTeam team)
    {
        int soldierAmount = UnityEngine.Random.Range(2, 5);
        float rifleChance = 1f;
        float rpgChance = 0;
        float mgChance = 0;
        float manpadChance = 0;

        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            soldierAmount = UnityEngine.Random.Range(2, 7);
        }
        else if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            soldierAmount = UnityEngine.Random.Range(3, 8);
        }
        else if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            soldierAmount = UnityEngine.Random.Range(4, 8);
        }

        List<SoldierChance> chances = BuildSoldierChances(rifleChance, rpgChance, mgChance, manpadChance);

        float outRadius = lz.zoneRadius + LZSurroundRadius;
        // The ring starts farther out than the LZ squad's: with zoneRadius 50 and LZSurroundRadius
        // 100, insurgents appear between 90 and 150 units from the center.
        float inRadius = lz.zoneRadius + 0.4f * LZSurroundRadius;

        SpawnSoldiersAround(lz.transform.position, inRadius, outRadius, BuildSoldierTypes(soldierAmount, chances), team);
    }
}
