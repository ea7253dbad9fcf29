/*
 * Runs the sandbox mission and event flow for this game mode. Start registers the instance and
 * parses unit spawns. InitializeSandbox then splits landing zones and defense posts between the
 * teams by difficulty and launches the first missions. On the leading client, Update resolves
 * missions by deadline or by regular checks, refills mission slots and fires timed and queued
 * events, while other clients only refresh mission conditions. RandomizeMissions and
 * RandomizeEvents build candidates from zone and spawn state and draw a mix from them. Vehicle
 * name lists come from the per-team SideComposition chosen by PlayerTeam, and difficulty values 2
 * to 4 tune most counts, ratios and timers, with any other value using the easiest settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// A concrete SandboxMissionMaster that overrides composition, timing and selection rules.
/// LaunchMissions, ParseUnitSpawns, spawns and the other members it calls without defining them are
/// inherited, because the class is not partial.
/// </summary>
public class COINMissionMaster : SandboxMissionMaster
{

    /// <summary>
    /// Per-team vehicle and wreck prefab sets. GetSideComposition reads whenTeam1 or whenTeam2
    /// according to PlayerTeam, so the set for the side being played must be assigned.
    /// </summary>
    public COINMissionSettings missionSettings;

    /// <summary>
    /// Holds one SideComposition for a player on team 1 and one for a player on team 2.
    /// </summary>
    [Serializable] public class COINMissionSettings { public SideComposition whenTeam1, whenTeam2; }

    /// <summary>
    /// Prefab pools for one player side: wreck props for downed-helicopter and destroyed-patrol
    /// missions, and the vehicle pools for the enemy and for the player's own team.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    [Serializable]
    public class SideComposition
    {
        /// <summary>
        /// Read by GetDownedHeloPrefab, which draws one entry per call.
        /// </summary>
        public List<GameObject> downedHeloEntities;
        /// <summary>
        /// Read by GetDestroyedPatrolVehiclePrefab, which draws one entry per call.
        /// </summary>
        public List<GameObject> destroyedPatrolEntities;
        /// <summary>
        /// enemyVehicles feeds enemy outposts, convoys and landing defenses. friendlyVehicles feeds
        /// the player's convoys and any outpost captured by the player's team.
        /// </summary>
        public VehicleComposition enemyVehicles, friendlyVehicles;
    }

    /// <summary>
    /// Vehicle prefab pools sorted by role. Every method here and in the enclosing class returns
    /// prefab names, not GameObjects.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    [Serializable]
    public class VehicleComposition
    {
        /// <summary>
        /// Returns an empty string when the light pool is empty, and the logistics convoy builder
        /// tests for that value to fall back to a weighted mix.
        /// </summary>
        public string GetRandomLightVehicleName() {
            if (light.Count > 0) {
                return light.Random().name;
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns an empty string when the unarmed pool is empty, which both the runaway and the
        /// logistics convoy builders use as their fallback signal.
        /// </summary>
        public string GetRandomUnarmedVehicle() {
            if (unarmed.Count > 0) {
                return unarmed.Random().name;
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds amount prefab names by weighted draw over the four role pools. The chances act as
        /// relative weights and need not sum to 1. Weights of missing or empty pools are zeroed
        /// before the thresholds are built.
        /// </summary>
        public List<string> GetVehicleComp(int amount, float heavyChance, float aaChance, float lightChance, float unarmedChance = 0f) {
            // A missing heavy pool hands its weight to light. The light check runs after this one,
            // so an empty light pool also drops the weight it was just given.
            if (this.heavy == null || this.heavy.Count == 0) {
                lightChance += heavyChance;
                heavyChance = 0f;
            }
            // Empty antiair or unarmed pools lose their share outright, which scales up the
            // remaining roles in proportion.
            if (this.antiair == null || this.antiair.Count == 0) {
                aaChance = 0f;
            }
            if (this.light == null || this.light.Count == 0) {
                lightChance = 0f;
            }
            if (this.unarmed == null || this.unarmed.Count == 0) {
                unarmedChance = 0f;
            }
            // These are cumulative thresholds. Weights 0.4, 0.4, 0.2, 0 give heavy below 0.4,
            // antiair below 0.8 and light below 1.0. With heavy empty, the same call becomes 0,
            // 0.4, 0.6, so lvl1 is 0 and no draw can pick heavy.
            float lvl1 = heavyChance;
            float lvl2 = lvl1 + aaChance;
            float lvl3 = lvl2 + lightChance;
            float lvl4 = lvl3 + unarmedChance;
            var outputData = new List<string>(amount);

            // Each draw is independent, so names can repeat and the list always has exactly amount
            // entries.
            for (int i = 0, l = amount; i < l; i++) {
                // Float Random.Range draws from zero to lvl4 inclusive. Each value is tested band
                // by band, and anything at or above lvl3 falls to the unarmed branch.
                float f = UnityEngine.Random.Range(0f, lvl4);
                if (f < lvl1)
                    outputData.Add(heavy.Random().name);
                else if (f < lvl2)
                    outputData.Add(antiair.Random().name);
                else if (f < lvl3)
                    outputData.Add(light.Random().name);
                else
                    outputData.Add(unarmed.Random().name);

            }
            return outputData;
        }

        public List<GameObject> heavy = new List<GameObject>();
        public List<GameObject> antiair = new List<GameObject>();
        public List<GameObject> light = new List<GameObject>();
        public List<GameObject> unarmed = new List<GameObject>();
        /// <summary>
        /// The lander and amphi pools are read only by GetRandomLanderVehicle and
        /// GetAmphibiousList, never by the weighted draw.
        /// </summary>
        public List<GameObject> lander = new List<GameObject>();
        public List<GameObject> amphi = new List<GameObject>();
    }
    
    // Use this for initialization
    void Start()
    {
        // Registers this component as the shared SandboxMissionMaster instance, so callers going
        // through Instance reach this mode's overrides.
        SandboxMissionMaster.Instance = this;

        // Update returns early while this list is null, so it is created here before any mission
        // logic can run.
        currentMissions = new List<MissionMaster.SandboxMission>();

        // Spawn parsing runs before the sandbox initialization coroutine is started.
        ParseUnitSpawns();
        StartCoroutine(TryInitializeSandbox(6));
    }

    /// <summary>
    /// Timeout passed to every LaunchMissions call in this class. It is stored as an ObscuredFloat
    /// from the CodeStage library, which keeps the value encoded in memory.
    /// </summary>
    private ObscuredFloat missionLaunchTimeout = 15f;
    
    /// <summary>
    /// Fixed surround radius of 120 for this mode.
    /// </summary>
    public override float LZSurroundRadius => 120;

    /// <summary>
    /// Chooses map-specific soldier variants. Any case not listed returns the base class result.
    /// </summary>
    protected override int GetMissionSpecificSoldierVariant(int type, int team) {
        // The map is matched by plain string equality against the map name loaded through
        // PhotonLauncher.
        if (PhotonLauncher.Ref.LoadedMapName == "map_khost") {
            // On map_khost, soldiers not on the player's team use variant 2 for AT, sniper, medic
            // and rifleman roles, and variant 4 for SoldierZoT.
            if (team != PlayerTeam) {
                switch (type) {
                    case (int)MilitaryEntityType.SoldierAT:
                        return 2;
                    case (int)MilitaryEntityType.SoldierSniper:
                        return 2;
                    case (int)MilitaryEntityType.SoldierMedic:
                        return 2;
                    case (int)MilitaryEntityType.SoldierRifleman:
                        return 2;
                    case (int)MilitaryEntityType.SoldierZoT:
                        return 4;
                    default:
                        return base.GetMissionSpecificSoldierVariant(type, team);
                }
            } else {
                // On map_khost, the player's own snipers get variant 3 only when the player is on
                // team 1. Team 2 players fall through to the base call at the end.
                if (PlayerTeam == 1) {
                    switch (type) {
                        case (int)MilitaryEntityType.SoldierSniper:
                            return 3;
                        default:
                            return base.GetMissionSpecificSoldierVariant(type, team);
                    }
                }
            }
        } else if (PhotonLauncher.Ref.LoadedMapName == "map_fznamznon" && team == 2) {
            switch (type) {
            case (int)MilitaryEntityType.SoldierSniper:
                return 4;
            }
        }
        return base.GetMissionSpecificSoldierVariant(type, team);
    }

    /// <summary>
    /// The side argument is not read. The result is always the enemy pool of the composition for
    /// the current PlayerTeam.
    /// </summary>
    protected override VehicleComposition GetVehicleComposition(int side)
    {
        if (PlayerTeam == 1)
        {
            return missionSettings.whenTeam1.enemyVehicles;
        }
        return missionSettings.whenTeam2.enemyVehicles;
    }

    /// <summary>
    /// Returns the first spawn within 0.5 units of position, effectively a lookup by exact
    /// location, or null when none is that close. The explicit cast throws if the matched spawn is
    /// not a KillOrRescueOperation.
    /// </summary>
    protected override KillOrRescueOperation GetKillOrRescueOperation(Vector3 position)
    {
        foreach (UnitSpawn spawn in spawns)
        {
            if (Vector3.Distance(spawn.transform.position, position) < 0.5f)
            {
                return (KillOrRescueOperation) spawn;
            }
        }
        return null;
    }

    /// <summary>
    /// The wreck comes from the side composition that matches PlayerTeam.
    /// </summary>
    protected override GameObject GetDownedHeloPrefab()
    {
        return GetSideComposition().downedHeloEntities.Random();
    }

    protected override GameObject GetDestroyedPatrolVehiclePrefab()
    {
        return GetSideComposition().destroyedPatrolEntities.Random();
    }

    /// <summary>
    /// True when any active mission implements the landing-zone evacuation interface and claims
    /// this zone. Missions without that interface are ignored.
    /// </summary>
    public override bool IsEvacuationLocation(LandingZone lz)
    {
        return currentMissions.Exists(mission => mission is MissionMaster.IMissionWithLandingZoneEvac &&
                                                 ((MissionMaster.IMissionWithLandingZoneEvac) mission).IsEvacuationLocation(lz));
    }

    /**
     * Gets position for regular soldier near operation around landing zone from active missions
     * 
     * @nearPosition point near to get drop location
     * @radius max distance from @nearPosition 
     * @team correct team of soldier
     */

    public override Vector3 GetPositionForRegularSoldier(Vector3 nearPosition, float radius, int team)
    {
        // Keeps only active missions that support soldier drops and accept this position, radius
        // and team, then hands the request to one of them chosen at random.
        List<MissionMaster.SandboxMission> missions = currentMissions.FindAll(mission =>
            mission is MissionMaster.IMissionWithSoldierDrop &&
            ((MissionMaster.IMissionWithSoldierDrop) mission).IsDropoffPossibleFor(this, nearPosition, radius,
                team));

        if (missions != null && missions.Count > 0)
        {
            MissionMaster.IMissionWithSoldierDrop mission =
                (MissionMaster.IMissionWithSoldierDrop) missions.Random();
            return mission.GetDropoffLocationFor(this, nearPosition, radius, team);
        }

        // Vector3.zero means no mission can take the soldier, so callers have to read the origin
        // as "no position".
        return Vector3.zero;
    }

    /// <summary>
    /// This mode never allows an early win without objectives.
    /// </summary>
    public override bool IsEarlyNonObjectiveWinAllowed()
    {
        return false;
    }

    /// <summary>
    /// Lower bound of objective time by difficulty: 6.5 by default, 5 at 2, 3.5 at 3 and 3 at 4.
    /// Each value stays below the matching MaximumObjectiveTime.
    /// </summary>
    protected override float MinimumObjectiveTime()
    {
        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            return 5f;
        }
        if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            return 3.5f;
        }
        if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            return 3f;
        }
        return 6.5f;
    }

    /// <summary>
    /// Upper bound by difficulty: 8, 7, 5.5 and 4.5, so harder settings give shorter, tighter
    /// windows.
    /// </summary>
    protected override float MaximumObjectiveTime()
    {
        if (PlayerData.SandboxSettings.Difficulty == 2)
        {
            return 7f;
        }
        if (PlayerData.SandboxSettings.Difficulty == 3)
        {
            return 5.5f;
        }
        if (PlayerData.SandboxSettings.Difficulty == 4)
        {
            return 4.5f;
        }
        return 8f;
    }

    /// <summary>
    /// Any PlayerTeam other than 1 uses the whenTeam2 set.
    /// </summary>
    private SideComposition GetSideComposition()
    {
        if (PlayerTeam == 1) return missionSettings.whenTeam1;
        return missionSettings.whenTeam2;
    }

    /// <summary>
    /// Sets up starting ownership. Part of the landing zones go to PlayerTeam, defense posts are
    /// staffed for both teams, and enemy vehicle outposts are stocked before the first missions
    /// launch.
    /// </summary>
    protected override void InitializeSandbox()
    {
        MissionMaster.DifficultySetting setting = Setting;

        int lzAmount = Battlefield.landingZones.Count;
        // Share of landing zones prepared for PlayerTeam by difficulty: all of them by default,
        // then 70%, 50% and 30%.
        float lzFriendlyPercent = 1f;

        if (PlayerData.SandboxDifficulty == 2)
        {
            lzFriendlyPercent = 0.7f;
        }
        else if (PlayerData.SandboxDifficulty == 3)
        {
            lzFriendlyPercent = 0.5f;
        }
        else if (PlayerData.SandboxDifficulty == 4)
        {
            lzFriendlyPercent = 0.3f;
        }

        // The count is truncated. With 10 zones, difficulty 3 gives (int)(0.5*10)=5 and difficulty
        // 4 gives (int)(0.3*10)=3.
        int lzFriendly = (int) (lzFriendlyPercent * lzAmount);

        var map = new List<LandingZone>(Battlefield.landingZones.Values);
        var pickableFriendlyLandingZones = new List<LandingZone>();
        // Random zones are moved out of map until only lzFriendly remain, and the zones left are
        // the ones prepared below. When lzFriendly equals the zone count, the loop never runs.
        while (map.Count > lzFriendly)
        {
            LandingZone popped = map.Random();
            map.Remove(popped);
            pickableFriendlyLandingZones.Add(popped);
        }
        foreach (LandingZone lz in map)
        {
            // Each remaining zone is prepared for PlayerTeam.
            // Battlefield.UpdateLandingZoneRelations then runs once, after every zone is prepared.
            PrepareLZ(lz, PlayerTeam, true);
        }

        Battlefield.UpdateLandingZoneRelations();

        List<UnitSpawn> friendlyUnitSpawnsNearbyLZ = new List<UnitSpawn>();
        List<UnitSpawn> enemyUnitSpawnsNearbyLZ = new List<UnitSpawn>();
        // Gathers spawns linked to team-1 zones and team-2 zones into separate lists, and marks
        // every ConvoyZone as controlled whatever its team.
        foreach (LandingZone lz in Battlefield.landingZones.Values)
        {
            if (lz.team == 1)
            {
                friendlyUnitSpawnsNearbyLZ.AddRange(spawns.FindAll(s => s.linkedLZ.Contains(lz)));
            }
            else if (lz.team == 2)
            {
                enemyUnitSpawnsNearbyLZ.AddRange(spawns.FindAll(s => s.linkedLZ.Contains(lz)));
            }

            if (lz is ConvoyZone) {
                ((ConvoyZone) lz).controlled = true;
            }
        }

        // Share of post-defense spawns staffed for the player's side: 60% by default, then 45%,
        // 30% and 10% at difficulty 2, 3 and 4.
        float postRatio = 0.6f;

        if (PlayerData.SandboxDifficulty == 2)
        {
            postRatio = 0.45f;
        }
        else if (PlayerData.SandboxDifficulty == 3)
        {
            postRatio = 0.3f;
        }
        else if (PlayerData.SandboxDifficulty == 4)
        {
            postRatio = 0.1f;
        }

        // These locals size the enemy side. The local enemyReconPercent is the enemy's share of
        // posts and postEnemyRatio its share of vehicle outposts. By default the enemy gets no
        // posts and a quarter of the outposts. This local is separate from the field of the same
        // name used by CalculateIfEnemyShouldPush.
        float postEnemyRatio = 0.25f;

        float enemyReconPercent = 0f;

        if (PlayerData.SandboxDifficulty == 2)
        {
            enemyReconPercent = 0.4f;
            postEnemyRatio = 0.3f;
        }
        else if (PlayerData.SandboxDifficulty == 3)
        {
            enemyReconPercent = 0.6f;
            postEnemyRatio = 0.5f;
        }
        else if (PlayerData.SandboxDifficulty == 4)
        {
            enemyReconPercent = 0.8f;
            postEnemyRatio = 0.7f;
        }

        // Counts spawns flagged postDefense of any spawn type, although only infantry posts are
        // staffed later.
        int postsCount = spawns.FindAll(post => {
            bool p = true;
            return post.postDefense == p;
        }) .Count;
        int outpostsCount = spawns.FindAll(post => post is VehicleOutpost).Count;
        // Example at difficulty 3 with 10 posts and 4 outposts: 3 player posts, 6 enemy posts and
        // (int)(0.5*4)=2 enemy outposts.
        int postsFriendly = (int)(postRatio * postsCount);
        int postsEnemy = (int)(enemyReconPercent * postsCount);
        int outpostsEnemy = (int)(postEnemyRatio * outpostsCount);

        // Keeps the two shares within the post count and gives the enemy priority: the player
        // share shrinks to whatever is left, never below zero.
        if (postsFriendly + postsEnemy > postsCount) {
            postsFriendly = Mathf.Max(0, postsCount - postsEnemy);
        }

        Debug.LogFormat("Spawning friendPosts: {0}, enemyPosts: {1}, enemyRecon: {2}", postsFriendly, postsEnemy, outpostsEnemy);

        // Amounts are passed in team order, so the player share goes to whichever of team 1 or
        // team 2 is PlayerTeam.
        InitializePostDefenses(spawns, PlayerTeam == 1 ? postsFriendly : postsEnemy, PlayerTeam == 1 ? postsEnemy : postsFriendly);
        // Enemy outposts are stocked before LaunchMissions is called at the end.
        InitializeReconPosts(spawns, outpostsEnemy, EnemyTeam);

        Debug.Log("Initialized COIN with difficulty = " + PlayerData.SandboxSettings.Difficulty);
        LaunchMissions(missionLaunchTimeout);
    }

    /// <summary>
    /// Stocks up to amount empty recon vehicle outposts for team. Outposts reserved for the enemy
    /// team and VehicleOutposts with NoAutoSpawn are excluded. Vehicle names always come from the
    /// enemy-team draw in CreateEnemyOutpostVehicles, whatever team is given.
    /// </summary>
    protected void InitializeReconPosts(List<UnitSpawn> candidates, int amount, int team) {

        var reconOutposts = candidates.FindAll(s => s is VehicleOutpost || s is InfantryOutpost);
        reconOutposts.RemoveAll(c => c.onlyForEnemyTeam);
        reconOutposts.RemoveAll(c => c is VehicleOutpost && ((VehicleOutpost)c).NoAutoSpawn == true);

        int initRecons = 0;
        // Each pick leaves the pool, so the loop ends when amount outposts are stocked or no
        // candidates remain.
        while (initRecons < amount && reconOutposts.Count > 0) {

            UnitSpawn rand = reconOutposts.Random();
            reconOutposts.Remove(rand);

            // Only VehicleOutposts that are still empty count toward amount. Infantry outposts and
            // occupied vehicle outposts are used up from the pool without counting.
            if (rand is VehicleOutpost) {

                var reconVehicleOutpost = (VehicleOutpost)rand;

                if (reconVehicleOutpost.IsEmpty()) {
                    reconVehicleOutpost.ProduceVehicles(CreateEnemyOutpostVehicles(), team);
                    initRecons++;
                }
            }
            else if (rand is InfantryOutpost) {
                var reconInfantryOutpost = (InfantryOutpost)rand;
            }
        }
    }

    /// <summary>
    /// Staffs amount1 posts for team 1 and amount2 posts for team 2. Team 1 fills from the lowest
    /// postLineForTeam1 upward and team 2 from the highest downward, so each side starts at its own
    /// end of the line order.
    /// </summary>
    protected override void InitializePostDefenses(List<UnitSpawn> candidates, int amount1, int amount2)
    {
        // Only candidates marked as post defense, without those reserved for the enemy team
        var postDefenses = candidates.FindAll(s => s.postDefense);
        postDefenses.RemoveAll(c => c.onlyForEnemyTeam);
        // With ascending order, index 0 is the lowest line still available. Picking at random
        // within that line before moving on fills the lines one at a time.
        postDefenses.Sort((s1, s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
        int taken1 = 0;
        while (taken1 < amount1 && postDefenses.Count > 0)
        {
            //pick a post from the first line for team 1
            int currentLine = postDefenses[0].postLineForTeam1;
            UnitSpawn rand = postDefenses.FindAll(p => p.postLineForTeam1 == currentLine).Random();
            postDefenses.Remove(rand);
            // Non-infantry posts leave the pool without counting, so the list keeps shrinking and
            // the loop always ends.
            if (rand is InfantryUnitSpawn)
            {
                SpawnInfantryAround(rand.transform.position, rand.radius, 1);
                taken1++;
            }

        }
        // Sorting in descending order gives team 2 the highest remaining line. Posts already taken
        // by team 1 are gone from the list, so the two teams never share a post.
        postDefenses.Sort((s1, s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
        int taken2 = 0;
        while (taken2 < amount2 && postDefenses.Count > 0)
        {
            int currentLine = postDefenses[0].postLineForTeam1;
            UnitSpawn rand = postDefenses.FindAll(p => p.postLineForTeam1 == currentLine).Random();
            postDefenses.Remove(rand);
            if (rand is InfantryUnitSpawn)
            {
                SpawnInfantryAround(rand.transform.position, rand.radius, 2);
                taken2++;
            }
        }

        Debug.LogFormat("InitializePostDefenses: team 1 took {0} posts, team 2 took {1} posts", taken1, taken2);
    }

    /// <summary>
    /// A captured infantry post is re-occupied by spawning infantry of the capturing team within
    /// the post's radius.
    /// </summary>
    public override void CapturePostDefense(UnitSpawn spawn, int team)
    {
        if (spawn is VehicleUnitSpawn)
        {
            Debug.LogErrorFormat("COINMissionMaster.CapturePostDefense for VehicleUnitSpawn is not implemented");
        }
        else if (spawn is InfantryUnitSpawn)
        {
            SpawnInfantryAround(spawn.transform.position, spawn.radius, team);
        }
    }

    /// <summary>
    /// Builds the convoy with CreateOutpostConvoy at its difficulty-based default size, always from
    /// the enemy pool, and the outpost sends it for team.
    /// </summary>
    public override void SpawnOneConvoyFromOutpost(VehicleOutpost outpost, int team, LandingZone towardsLZ = null)
    {
        var vehicles = CreateOutpostConvoy();
        outpost.SpawnOneConvoyFromOutpost(vehicles, team, towardsLZ);
    }

    /// <summary>
    /// Restocks a captured outpost with vehicles drawn from the capturing team's pool.
    /// </summary>
    public override void CaptureOutpost(VehicleOutpost vehicleOutpost, int byTeam)
    {
        vehicleOutpost.ProduceVehicles(CreateOutpostVehicles(byTeam), byTeam);
    }

    /// <summary>
    /// Uses the player's friendly pool when team is PlayerTeam and the enemy pool otherwise, then
    /// sets the size and weights by difficulty.
    /// </summary>
    private List<string> CreateOutpostVehicles(int team)
    {
        // heavy/antiair/light
        VehicleComposition composition = (team == PlayerTeam ? GetSideComposition().friendlyVehicles : GetSideComposition().enemyVehicles);

        if (PlayerData.SandboxDifficulty == 4)
        {
            // Integer Random.Range excludes its upper bound, so this gives 4 to 7 vehicles. The
            // other settings give 3 to 6 at difficulty 3, 2 to 5 at difficulty 2, and 2 to 3 by
            // default.
            int vehicleAmount = UnityEngine.Random.Range(4, 8);
            return composition.GetVehicleComp(vehicleAmount, 0.4f, 0.4f, 0.2f);
        }
        if (PlayerData.SandboxDifficulty == 3)
        {
            int vehicleAmount = UnityEngine.Random.Range(3, 7);
            return composition.GetVehicleComp(vehicleAmount, 0.4f, 0.3f, 0.3f);
        }
        if (PlayerData.SandboxDifficulty == 2)
        {
            int vehicleAmount = UnityEngine.Random.Range(2, 6);
            // Only difficulty 2 and the default add an unarmed weight. Harder settings draw heavy,
            // antiair and light only.
            return composition.GetVehicleComp(vehicleAmount, 0.3f, 0.3f, 0.3f, 0.1f);
        }

        int vehicleAmountEasy = UnityEngine.Random.Range(2, 4);
        return composition.GetVehicleComp(vehicleAmountEasy, 0.2f, 0.3f, 0.3f, 0.2f);
    }

    /// <summary>
    /// Shortcut that stocks outposts for EnemyTeam.
    /// </summary>
    private List<string> CreateEnemyOutpostVehicles()
    {
        return CreateOutpostVehicles(EnemyTeam);
    }

    /// <summary>
    /// An ofSize of 0 means the difficulty default: 6, 5, 4 or 3 vehicles at difficulty 4, 3, 2 or
    /// otherwise. Higher difficulty also shifts weight from light vehicles toward heavy and
    /// antiair.
    /// </summary>
    public List<string> CreateOutpostConvoy(int ofSize = 0) {

        if (PlayerData.SandboxDifficulty == 4) {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize == 0 ? 6 : ofSize, 0.4f, 0.4f, 0.2f);
        }
        else if (PlayerData.SandboxDifficulty == 3) {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize == 0 ? 5 : ofSize, 0.3f, 0.3f, 0.4f);
        }
        else if (PlayerData.SandboxDifficulty == 2) {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize == 0 ? 4 : ofSize, 0.2f, 0.2f, 0.6f);
        }
        else {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize == 0 ? 3 : ofSize, 0.1f, 0.2f, 0.7f);
        }
    }

    /// <summary>
    /// Enemy pool with a size chosen by the caller. The light weight drops from 0.8 by default to
    /// 0.4 at difficulty 4, with heavy and antiair taking up the rest.
    /// </summary>
    public List<string> CreateLandingDefenseVehicles(int ofSize) {

        if (PlayerData.SandboxDifficulty == 4) {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.3f, 0.3f, 0.4f);
        }
        else if (PlayerData.SandboxDifficulty == 3) {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.25f, 0.2f, 0.55f);
        }
        else if (PlayerData.SandboxDifficulty == 2) {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.1f, 0.2f, 0.7f);
        }
        else {
            return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.1f, 0.1f, 0.8f);
        }
    }

    /// <summary>
    /// Uses the same weight table as CreateOutpostConvoy but draws from the player's friendly pool.
    /// It is also the fallback for the runaway and logistics convoy builders when a pool they need
    /// is empty.
    /// </summary>
    public List<string> CreateFriendlyConvoyVehicles(int vehicleAmount)
    {
        if (PlayerData.SandboxDifficulty == 4)
        {
            return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.4f, 0.4f, 0.2f);
        }
        else if (PlayerData.SandboxDifficulty == 3)
        {
            return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.3f, 0.3f, 0.4f);
        }
        else if (PlayerData.SandboxDifficulty == 2)
        {
            return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.2f, 0.2f, 0.6f);
        }
        else
        {
            return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.1f, 0.2f, 0.7f);
        }
    }

    /// <summary>
    /// Names a random lander from the friendly pool for the player's team, and from the enemy pool
    /// for any other team.
    /// </summary>
    public string GetRandomLanderVehicle(int forTeam) {
        if (forTeam == PlayerTeam) {
            return GetSideComposition().friendlyVehicles.lander.Random().name;
        }
        else {
            return GetSideComposition().enemyVehicles.lander.Random().name;
        }
    }

    // generate all amphi vehicles
    public List<string> GetAmphibiousList(int amount, int forTeam) {

        // Draws amount amphibious names independently, so repeats can occur. The team rule is the
        // same as in GetRandomLanderVehicle.
        List<string> retAmphibs = new List<string>();
        VehicleComposition comp = (forTeam == PlayerTeam ? GetSideComposition().friendlyVehicles : GetSideComposition().enemyVehicles);
        for (int i = 0, l = amount; i < l; i++) {
            retAmphibs.Add(comp.amphi.Random().name);
        }

        return retAmphibs;
    }

    public List<string> CreateRunawayConvoyVehicles(int vehicleAmount) {

        // A runaway convoy is made only of unarmed friendly vehicles.
        List<string> output = new List<string>();

        for (int i = 0, l = vehicleAmount; i < l; i++) {
            output.Add(GetSideComposition().friendlyVehicles.GetRandomUnarmedVehicle());
        }

        // An empty name means the unarmed pool is empty, and the whole convoy is then rebuilt from
        // the weighted friendly mix.
        if (output.Exists(name => name == String.Empty))
            return CreateFriendlyConvoyVehicles(vehicleAmount);

        output.Reverse();
        return output;
    }

    /// <summary>
    /// Logistics convoys place light vehicles at the ends and unarmed vehicles between them.
    /// </summary>
    public List<string> CreateLogisticsConvoyVehicles(int vehicleAmount) {

        // Up to three vehicles get a single light vehicle at index 0, which ends up last after the
        // Reverse. For example, 3 vehicles are built as L, U, U and returned as U, U, L.
        if (vehicleAmount <= 3) {
            List<string> output = new List<string>();

            for (int i = 0, l = vehicleAmount; i < l; i++) {
                if (i == 0) {
                    output.Add(GetSideComposition().friendlyVehicles.GetRandomLightVehicleName());
                }
                else {
                    output.Add(GetSideComposition().friendlyVehicles.GetRandomUnarmedVehicle());
                }
            }

            // An empty light or unarmed pool leaves a blank name, and the weighted friendly convoy
            // then replaces the whole list.
            if (output.Exists(name => name == String.Empty))
                return CreateFriendlyConvoyVehicles(vehicleAmount);

            output.Reverse();
            return output;
        }
        else {
            List<string> output = new List<string>();

            for (int i = 0, l = vehicleAmount; i < l; i++) {
                // Longer convoys get a light vehicle at both ends. For example, 5 vehicles give L,
                // U, U, U, L, a pattern the Reverse leaves in place.
                if (i == 0 || i == l-1) {
                    output.Add(GetSideComposition().friendlyVehicles.GetRandomLightVehicleName());
                }
                else {
                    output.Add(GetSideComposition().friendlyVehicles.GetRandomUnarmedVehicle());
                }
            }

            if (output.Exists(name => name == String.Empty))
                return CreateFriendlyConvoyVehicles(vehicleAmount);

            output.Reverse();
            return output;
        }
    }

    private void Update()
    {
        // Everything below runs at most once per missionCheckInterval (2 s), so the 1 s task
        // refresh below actually runs at that slower rate.
        if (Time.time < nextMissionCheck)
            return;

        nextMissionCheck = Time.time + missionCheckInterval;

        // Nothing is evaluated until currentMissions exists.
        if (currentMissions == null) return;

        if (Time.time > nextTaskUpdate) {
            nextTaskUpdate = Time.time + 1f;
            UpdateMissionTasks();
        }

        // NOT A HOST 
        if (!Battlefield.IsLeading()) {
            foreach (var mission in currentMissions)
                if (mission.CheckCompletionRegulary)
                    mission.RegularConditionRefresh(this);

            return;
        }

        // ONLY FOR HOST

        List<MissionMaster.SandboxMission> finished = new List<MissionMaster.SandboxMission>();

        foreach (var mission in currentMissions)
        {
            // A delayed-start mission is started in the same pass that detects it is due.
            if (mission.IsDelayedStartTime())
            {
                MissionDelayedStart(mission);
            }

            // A reached deadline always ends the mission in this pass. A final refresh decides
            // between completed and failed, so missions without regular checks are judged only
            // here.
            if (mission.IsDeadlineReached())
            {
                // force refresh to be sure
                mission.RegularConditionRefresh(this);

                if (mission.IsCompleted(this))
                    MissionCompleted(mission);
                else
                    MissionFailed(mission);

                finished.Add(mission);
            }
            else if (mission.CheckCompletionRegulary)
            {
                mission.RegularConditionRefresh(this);
                if (mission.IsCompleted(this))
                {
                    MissionCompleted(mission);
                    finished.Add(mission);
                }
                else if (mission.IsFailedAlready(this))
                {
                    MissionFailed(mission);
                    finished.Add(mission);
                }
            }
        }

        // Remove all finished missions
        if (currentMissions.RemoveAll(m => finished.Contains(m)) > 0)
        {
            // Removal happens after the loop because changing currentMissions inside foreach would
            // throw. The count is sent and tasks are refreshed only when something was removed.
            Debug.Log("SandboxMissionmaster mission finished, amount of missions left " + currentMissions.Count);
            SendMissionCountToNetwork();
            UpdateMissionTasks();
        }

        // Refills free slots up to MissionsConcurrent, unless a launch is already in progress.
        if (sandboxInitialized && !IsMissionBeingLaunched() && currentMissions.Count < MissionsConcurrent)
        {
            LaunchMissions(missionLaunchTimeout);
        }

        if (sandboxInitialized)
        {
            // The push state is recomputed on every pass and shortens the negative-event timer
            // below.
            CalculateIfEnemyShouldPush();

            if (Time.time > nextNegativeEvent)
            {
                // Negative-event interval in minutes by difficulty: 4, 2, 1 and 0.75, converted to
                // seconds below, so 0.75 gives 45 s. While the enemy pushes, the next event comes
                // after 30 s instead.
                float interval = 4f;
                if (PlayerData.SandboxSettings.Difficulty == 2)
                {
                    interval = 2f;
                }
                else if (PlayerData.SandboxSettings.Difficulty == 3)
                {
                    interval = 1f;
                }
                else if (PlayerData.SandboxSettings.Difficulty == 4)
                {
                    interval = 0.75f;
                }
                interval *= 60f;
                if (shouldEnemyPush)
                {
                    nextNegativeEvent = Time.time + 30f;
                }
                else
                {
                    nextNegativeEvent = Time.time + interval;
                }
                LaunchEvents(false);
            }

            // Queued events are released one every 15 s, negative ones first. Positive events wait
            // until no negative events remain queued.
            if (Time.time > nextPlannedEvent)
            {
                nextPlannedEvent = Time.time + 15f;
                if (negativeEventsPlanned > 0)
                {
                    LaunchEvents(false);
                    negativeEventsPlanned--;
                }
                else if (positiveEventsPlanned > 0)
                {
                    LaunchEvents(true);
                    positiveEventsPlanned--;
                }
            }
        }
    }

    private float nextTaskUpdate = 1f;
    /// <summary>
    /// Time.time from which Update does its work. Starting at 1 means nothing runs in the first
    /// second.
    /// </summary>
    private float nextMissionCheck = 1f;
    /// <summary>
    /// Seconds between Update passes.
    /// </summary>
    private float missionCheckInterval = 2.0f;

    private float nextPlannedAttack = 0f;

    /// <summary>
    /// Negative at start, so the first initialized Update pass fires a negative event at once.
    /// </summary>
    private float nextNegativeEvent = -1f;

    private float nextPlannedEvent = 0f;
    /// <summary>
    /// Queued event counts, each used up one per planned-event tick in Update.
    /// </summary>
    private float negativeEventsPlanned = 0;
    private float positiveEventsPlanned = 0;

    private int EvacMissionWeight = 5;

    private float enemyReconPercent = 0f;
    private float enemyDefensePercent = 0f;
    private float enemyLZPercent = 0f;
    private bool shouldEnemyPush = false;

    private const int WEIGHT_DEFENSIVE = 1;
    private const int WEIGHT_OFFENSIVE = 2;
    private const int LZ_WEIGHT = 3;
    private const int TRANSPORT_WEIGHT = 4;
    private const int RECON_WEIGHT = 5;

    /// <summary>
    /// Sets shouldEnemyPush when the enemy's share of vehicle outposts, infantry defense posts and
    /// landing zones are all below the difficulty minimums.
    /// </summary>
    protected void CalculateIfEnemyShouldPush() {

        // Fraction of VehicleOutposts for which IsTakenByEnemy(PlayerTeam) holds. The count is
        // stored in a float, so the division is floating point. With no VehicleOutposts this is
        // 0/0, which gives NaN, and a NaN share never counts as below its minimum.
        enemyReconPercent = spawns.FindAll(s => s is VehicleOutpost && ((VehicleOutpost)s).IsTakenByEnemy(PlayerTeam)).Count;
        enemyReconPercent /= spawns.FindAll(s => s is VehicleOutpost).Count;

        // The same ratio, for infantry post-defense spawns held against the player.
        enemyDefensePercent = spawns.FindAll(s => s is InfantryUnitSpawn && s.postDefense && s.IsTakenByEnemy(PlayerTeam)).Count;
        enemyDefensePercent /= spawns.FindAll(s => s is InfantryUnitSpawn && s.postDefense).Count;

        enemyLZPercent = 0f;
        // Zones marked onlyVehicleCapture are skipped when counting enemy zones but still count in
        // the denominator. For example, 2 enemy zones out of 10 zones, 2 of them vehicle-only,
        // gives 0.2.
        foreach (var lz in Battlefield.landingZones.Values) {
            if (lz.onlyVehicleCapture)
                continue;

            if (lz.team == EnemyTeam) {
                enemyLZPercent += 1f;
            }
        }

        enemyLZPercent /= Battlefield.landingZones.Count;

        // Minimum enemy shares by difficulty. With the all-zero default, the strict comparisons
        // below never pass, and at difficulty 2 the LZ minimum of 0 never passes either.
        float reconMin = 0f;
        float defenseMin = 0f;
        float LZMin = 0f;
        if (PlayerData.SandboxSettings.Difficulty == 2) {
            reconMin = 0.15f;
            defenseMin = 0.15f;
            LZMin = 0f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 3) {
            reconMin = 0.2f;
            defenseMin = 0.2f;
            LZMin = 0.2f;
        }
        else if (PlayerData.SandboxSettings.Difficulty == 4) {
            reconMin = 0.4f;
            defenseMin = 0.4f;
            LZMin = 0.3f;
        }

        int numBelow = 0;
        if (reconMin > enemyReconPercent) numBelow++;
        if (defenseMin > enemyDefensePercent) numBelow++;
        if (LZMin > enemyLZPercent) numBelow++;

        // A push needs all three shares below their minimums, so it can only happen at difficulty
        // 3 or 4. For example, at difficulty 4 the enemy must hold under 40% of outposts, under
        // 40% of posts and under 30% of zones.
        shouldEnemyPush = numBelow >= 3;
    }

    /// <summary>
    /// Refills mission slots, then rolls once to queue a positive event: a 30% chance by default,
    /// then 20%, 10% and 5% at difficulty 2, 3 and 4.
    /// </summary>
    protected override void AfterMissionCompleted(MissionMaster.SandboxMission mission)
    {
        // Exceptions are caught and logged, so they never propagate to the caller.
        try
        {
            // If there are free slots, launch mission
            LaunchMissions(missionLaunchTimeout);

            float informationChance = 0.3f;
            if (PlayerData.SandboxSettings.Difficulty == 2)
            {
                informationChance = 0.2f;
            }
            else if (PlayerData.SandboxSettings.Difficulty == 3)
            {
                informationChance = 0.1f;
            }
            else if (PlayerData.SandboxSettings.Difficulty == 4)
            {
                informationChance = 0.05f;
            }

            if (UnityEngine.Random.Range(0f, 1f) < informationChance)
            {
                AddEventRequest(true);
            }
        }
        catch(Exception ex)
        {
            Debug.LogError("COIN.AfterMissionFailed caught: " + ex.ToString());
        }

    }

    /// <summary>
    /// Refills mission slots, then queues a difficulty-based number of negative events. Exceptions
    /// are caught and logged, as in the completed handler.
    /// </summary>
    protected override void AfterMissionFailed(MissionMaster.SandboxMission mission)
    {
        try
        {
            // If there are free slots, launch mission
            LaunchMissions(missionLaunchTimeout);

            int minimum = 1;
            int maximum = 1;

            float negativeChance = 0.5f;

            if (PlayerData.SandboxSettings.Difficulty == 2)
            {
                negativeChance = 0.75f;
                minimum = 1;
                maximum = 2;
            }
            else if (PlayerData.SandboxSettings.Difficulty == 3)
            {
                negativeChance = 1f;
                minimum = 2;
                maximum = 3;
            }
            else if (PlayerData.SandboxSettings.Difficulty == 4)
            {
                negativeChance = 1f;
                minimum = 2;
                maximum = 4;
            }

            // Integer Range excludes its upper bound, hence maximum+1. Difficulty 4 gives 2 to 4
            // rolls, difficulty 3 gives 2 or 3, difficulty 2 gives 1 or 2, and the default exactly
            // 1.
            int events = UnityEngine.Random.Range(minimum, maximum + 1);
            for (int i = 0; i < events; i++)
            {
                // Each roll queues a negative event with probability negativeChance. At difficulty
                // 3 and 4 the chance is 1, and Range(0,1) never exceeds 1, so every roll queues an
                // event.
                if (UnityEngine.Random.Range(0f, 1f) <= negativeChance)
                {
                    AddEventRequest(false);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("COIN.AfterMissionFailed caught: " + ex.ToString());
        }
    }

    /// <summary>
    /// Builds every candidate from the current zone and spawn state and gathers critical ones:
    /// clear or capture tasks while the player holds fewer than three zones, plus follow-ups from
    /// PickMissionsForSequence. It then returns up to amount missions that are not already in play.
    /// </summary>
    protected override List<MissionMaster.SandboxMission> RandomizeMissions(int amount, bool unique = true, bool criticalTaskIfPossible = false)
    {
        List<MissionMaster.SandboxMission> criticalMissions = new List<MissionMaster.SandboxMission>();
        List<MissionMaster.SandboxMission> candidates = new List<MissionMaster.SandboxMission>();

        int friendlies = 0;

        foreach (LandingZone landingZone in Battlefield.landingZones.Values)
        {
            //FORBIDDEN_ZONE:
            if (landingZone.onlyVehicleCapture)
                continue;

            // if landing zone is captured by enemy, add clear lz task
            if (landingZone.team != 0 && landingZone.team != PlayerTeam)
            {
                candidates.Add((MissionMaster.SandboxMission)new MissionMaster.MissionClearLZ(landingZone));
            }
            else if (landingZone.team == 0) // landing zone is neutral
            {
                // CTX - does landing zone has helicopter inside
                var helicoptersNearLZ = Battlefield.GetHelicoptersInRange(PlayerTeam, landingZone.transform.position,
                    350);

                if (helicoptersNearLZ.Count == 0)
                {
                    // capture only when we don't have our own helicopter inside,
                    // This is to prevent capture land from the air
                    candidates.Add(
                        (MissionMaster.SandboxMission) new MissionMaster.MissionCaptureLZUnderFire(landingZone));
                }
                // A plain capture task is offered for every neutral zone, whether or not a
                // helicopter is nearby.
                candidates.Add((MissionMaster.SandboxMission)new MissionMaster.MissionCaptureLZ(landingZone));
            }
            else if (landingZone.team == PlayerTeam) // landing zone is player team
            {
                // Count the number of friendly landing zones
                friendlies++;
                
                // Clear around LZ if we are not the one there
                {
                    // This check uses a 350 radius, while the evacuation check below uses 150. A
                    // player helicopter between 150 and 350 away therefore blocks only the
                    // clear-around task.
                    var helicoptersNearLZ = Battlefield.GetHelicoptersInRange(PlayerTeam, landingZone.transform.position,
                        350);
                    if (helicoptersNearLZ.Count == 0)
                    {
                        candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionClearAroundLZ(landingZone));
                    }
                }

                // resupply if landing zone is damaged
                if (landingZone.GetSoldierPercent() != 100)
                {
                    // Resupply is offered whenever GetSoldierPercent is anything other than
                    // exactly 100.
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionResupply(landingZone));
                }

                // transport wounded to landing zone
                var helicoptersNearLZ2 = Battlefield.GetHelicoptersInRange(PlayerTeam, landingZone.transform.position,
                    150);
                if (helicoptersNearLZ2.Count == 0) {
                    candidates.Add((MissionMaster.SandboxMission)new MissionMaster.MissionEvacCasualties(landingZone));
                }


                // move cargo near landing zone
                if (!CargoSystem.IsAnyCargoDeployedNear(landingZone.transform.position, 100))
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionTransferCargo(landingZone));


                if (landingZone is ConvoyZone) {
                    ConvoyZone cz = (ConvoyZone)landingZone;
                    // An escort is offered for each friendly destination that has an empty route
                    // from here, at least two free vehicle fortify positions for the player and no
                    // friendly convoy already inbound.
                    var friendlyCZs = cz.GetAllFriendlyCZs(true);
                    // is there any friendly convoy zone next to this zone where we would like to send convoy 
                    foreach (ConvoyZone destinationCZ in friendlyCZs) {
                        // does route exist
                        if (cz.HasEmptyRouteTo(destinationCZ)) {
                            // only when we have at least 2 vehicles
                            int fortifyPos = Battlefield.GetAmountOfFreeVehicleFortifyPositions(destinationCZ, PlayerTeam);
                            if (fortifyPos >= 2) {
                                bool convoyInbound = destinationCZ.HasFriendlyConvoyInbound();
                                if (!convoyInbound) {
                                    candidates.Add(
                                        (MissionMaster.SandboxMission)new MissionMaster.MissionEscortVehicleConvoy(
                                            landingZone, destinationCZ));
                                }
                            }
                        }
                    }

                    // is there any enemy convoy zone next to this zone to which enemy send attacks and we would like to stop them
                    List<LandingZone> enemyCZs = cz.GetAllEnemyCZs(false);
                    // For each enemy convoy zone, an empty enemy route into this zone offers an
                    // interdiction. An empty route from this zone into it offers a runaway-convoy
                    // task, provided the enemy zone has at least two free fortify positions for
                    // EnemyTeam.
                    foreach (LandingZone enemyLZ in enemyCZs) {
                        if (enemyLZ is ConvoyZone) {
                            // do we have an enemy route to this zone, if so interdiction mission
                            if (((ConvoyZone)enemyLZ).HasEmptyRouteTo(cz)) {
                                candidates.Add(
                                    (MissionMaster.SandboxMission)new MissionMaster.MissionStopSingleAttack(cz,
                                        enemyLZ));
                            }
                            // does this zone have a route to the enemy convoy zone, if so REVERSED interdiction
                            if (cz.HasEmptyRouteTo((ConvoyZone)enemyLZ)) {
                                int fortifyPosEnemy = Battlefield.GetAmountOfFreeVehicleFortifyPositions(enemyLZ, EnemyTeam);
                                if (fortifyPosEnemy >= 2) {
                                    candidates.Add(new MissionMaster.StopRunawayConvoy(cz, enemyLZ));
                                }
                            }
                        }
                    }
                }
            }
        }

        // With fewer than three player-held zones, every enemy or neutral zone that is not
        // vehicle-only also gets a critical clear or capture mission. This repeats tasks already
        // present among the candidates.
        int minimumFriendlies = 3;
        if (friendlies < minimumFriendlies)
        {
            // This is the start and player hasn't captured enough friendlies yet, add new candidates.
            foreach (LandingZone landingZone in Battlefield.landingZones.Values)
            {
                //FORBIDDEN_ZONE:
                if (landingZone.onlyVehicleCapture)
                    continue;

                // if landing zone is captured by enemy, add clear lz task
                if (landingZone.team != 0 && landingZone.team != PlayerTeam)
                {
                    criticalMissions.Add((MissionMaster.SandboxMission)new MissionMaster.MissionClearLZ(landingZone));
                }
                else if (landingZone.team == 0) // landing zone is neutral
                {
                    criticalMissions.Add((MissionMaster.SandboxMission)new MissionMaster.MissionCaptureLZ(landingZone));
                }
            }
        }

        // ENEMY TEAM ATTACK TASKS
        foreach (UnitSpawn unitSpawn in spawns)
        {
            // A TankAttackOperation restricted to the other player team skips all remaining checks
            // for this spawn. Otherwise it offers a stop task only while empty and while its
            // target zone is not enemy-held. It then still goes through the checks below.
            if (unitSpawn is TankAttackOperation)
            {
                TankAttackOperation attack = (TankAttackOperation) unitSpawn;
                if (attack.OnlyWhenTeamIs != 0 && attack.OnlyWhenTeamIs != PlayerTeam)
                {
                    continue;
                }
                if (attack.IsEmpty() && attack.towardsLZ.team != EnemyTeam)
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.StopTankAttack(attack));
                }
            }

            // Only the first flag in this chain whose conditions hold is acted on. A flag whose
            // emptiness test fails lets the chain move on to the next flag. Landing operations use
            // IsLandingEmpty instead of IsEmpty.
            if (unitSpawn is KillOrRescueOperation)
            {
                KillOrRescueOperation autoOperation = (KillOrRescueOperation) unitSpawn;
                if (autoOperation.KillInfantryOp && autoOperation.IsEmpty())
                {
                    // kill operations canot be player team specific
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionDestroyInfantryBuildup(autoOperation));
                }
                else if (autoOperation.KillVehiclesOp && autoOperation.IsEmpty())
                {
                    // kill operations canot be player team specific
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionDestroyVehicleBuildup(autoOperation));
                }
                else if (autoOperation.PatrolRescueOp && autoOperation.IsEmpty())
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionRescuePatrol(autoOperation, Battlefield.GetLandingZoneCloseBy(autoOperation.transform.position, PlayerTeam)));
                }
                else if (autoOperation.PilotRescueOp && autoOperation.IsEmpty())
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionRescueDownedPilots(autoOperation));
                }
                else if (autoOperation.DriverRescueOp && autoOperation.IsEmpty())
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionRescueVehicleConvoy(autoOperation, Battlefield.GetLandingZoneCloseBy(autoOperation.transform.position, PlayerTeam)));
                }
                else if (autoOperation.TemporaryLZOp)
                {
                    if (autoOperation.IsEmpty())
                    {
                        candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionEstablishTemporaryLZ(autoOperation, Battlefield.GetLandingZoneCloseBy(autoOperation.transform.position, PlayerTeam)));
                    }
                    else
                    {
                        candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionReinforceTemporaryLZ(autoOperation, Battlefield.GetLandingZoneCloseBy(autoOperation.transform.position, PlayerTeam)));
                        candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionEvacuateTemporaryLZ(autoOperation, Battlefield.GetLandingZoneCloseBy(autoOperation.transform.position, PlayerTeam)));
                    }
                }
                else if (autoOperation.PreventLandingOp && autoOperation.IsLandingEmpty())
                {
                    // Landing operations restricted to the other player team are skipped entirely.
                    if (autoOperation.OnlyWhenPlayerTeamIs != 0 && autoOperation.OnlyWhenPlayerTeamIs != PlayerTeam)
                    {
                        continue;
                    }
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.PreventNavalLanding(autoOperation));
                }
                else if (autoOperation.SupportLandingOp && autoOperation.IsLandingEmpty())
                {
                    if (autoOperation.OnlyWhenPlayerTeamIs != 0 && autoOperation.OnlyWhenPlayerTeamIs != PlayerTeam)
                    {
                        continue;
                    }
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.SupportNavalLanding(autoOperation));
                }
            }
            else if (unitSpawn.IsTakenByEnemy(PlayerTeam))
            {
                // transform taken either to infantry or vehicle unit spawn,
                // depending on what was spawned inside
                if (unitSpawn is VehicleOutpost)
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionDestroyVehicles(unitSpawn));
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionReconVehicleOutpost((VehicleOutpost) unitSpawn));

                    VehicleOutpost vehicleOutpost = (VehicleOutpost) unitSpawn;
                    
                    // Attack outposts offer an attack-destroy task when no convoy is moving or the
                    // convoy is still before halfway. Other outposts offer it only while a convoy
                    // is moving.
                    if (vehicleOutpost.IsAttackOutpost())
                    {
                        if (vehicleOutpost.HasConvoyBeforeHalfway() || !vehicleOutpost.HasConvoyOnTheMove())
                        {
                            candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionDestroyAttackFromOutpost((VehicleOutpost) unitSpawn));
                        }
                    }
                    else if (vehicleOutpost.HasConvoyOnTheMove())
                    {
                        candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionDestroyAttackFromOutpost((VehicleOutpost) unitSpawn));
                    }
                }
                else if (unitSpawn is InfantryUnitSpawn)
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.ReconEnemyInfantryPost((InfantryUnitSpawn) unitSpawn, EnemyTeam));
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionSearchAndDestroyInfantry(unitSpawn));
                }
            }
            else if (unitSpawn.IsEmpty())
            {
                // Empty infantry spawns offer infiltration from a nearby player zone, or a plain
                // exfil when GetLandingZoneCloseBy finds none.
                if (unitSpawn is InfantryUnitSpawn)
                {
                    LandingZone lz = Battlefield.GetLandingZoneCloseBy(unitSpawn.transform.position, PlayerTeam);
                    if (lz != null)
                    {
                        candidates.Add((MissionMaster.SandboxMission) new MissionMaster.InfiltrateReconGroup((InfantryUnitSpawn) unitSpawn, lz));
                    }
                    else
                    {
                        candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionExfilUnderFire(unitSpawn, PlayerTeam));
                    }
                }
            }
            else if (unitSpawn is InfantryUnitSpawn)
            {
                // Infantry spawns that are neither empty nor enemy-held offer an exfil, ending at
                // a nearby zone when one exists.
                LandingZone lz = Battlefield.GetLandingZoneCloseBy(unitSpawn.transform.position, PlayerTeam);
                if (lz != null)
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionExfilUnderFireToLZ(unitSpawn, PlayerTeam, lz));
                }
                else
                {
                    candidates.Add((MissionMaster.SandboxMission) new MissionMaster.MissionExfilUnderFire(unitSpawn, PlayerTeam));
                }
            }
        }
        
        Debug.Log("Total mission candidates = " + candidates.Count + " critical candidates = " + criticalMissions.Count);

        // Keeps one representative per MissionType. In unique mode the loop picks a type first, so
        // each type has equal odds however many candidates it has.
        List<MissionMaster.SandboxMission> candidateTypes = new List<MissionMaster.SandboxMission>();
        foreach (var mission in candidates) {
            if (!candidateTypes.Exists(t => t.MissionType == mission.MissionType))
                candidateTypes.Add(mission);
        }

        List<MissionMaster.SandboxMission> finalMissions = new List<MissionMaster.SandboxMission>();
        // Follow-ups chained from mission history join the critical pool and compete with the
        // low-zone tasks for the single critical slot.
        List<MissionMaster.SandboxMission> availableCandidates = PickMissionsForSequence(candidates);

        criticalMissions.AddRange(availableCandidates);

        // A value above 0.65 gives about a 35% chance per call of adding one critical mission, and
        // only when an equal mission is not already running.
        if (criticalMissions.Count > 0 && UnityEngine.Random.Range(0f, 1f) > 0.65f) {
            MissionMaster.SandboxMission criticalMission = criticalMissions.Random();
            if (!currentMissions.Exists(m => m.IsEqual(criticalMission))) {
                Debug.Log("COIN Master: choosing at least one critical mission: " + criticalMission.GetTaskString());
                finalMissions.Add(criticalMission);
            }
            else {
                Debug.Log("COIN Master: critical mission could not be added, because same mission is already in play");
            }
        }

        // The loop runs amount minus any critical pick times. An iteration that hits a duplicate
        // or a used-up type adds nothing, so fewer than amount missions can be returned.
        for (int i = 0, l = amount - finalMissions.Count; i < l; i++)
        {
            if (candidates.Count == 0 || candidateTypes.Count == 0)
            {
                Debug.Log("No candidates (" + candidates.Count + ") or no unique candidates (" + candidateTypes.Count + ") left!");
                break;
            }
            if (unique)
            {
                MissionMaster.SandboxMission randomType = candidateTypes.Random();
                // A type whose candidates have all been removed is dropped here, and the iteration
                // is spent without adding anything.
                if (!candidates.Exists(c => c.MissionType == randomType.MissionType))
                {
                    // No missions left of this randomized type
                    candidateTypes.Remove(randomType);
                }
                else
                {
                    MissionMaster.SandboxMission randomMission = candidates.FindAll(m => m.MissionType == randomType.MissionType).Random();
                    // A duplicate leaves the candidate pool but keeps its type, so a later
                    // iteration can still try another mission of that type.
                    if (currentMissions.Exists(m => m.IsEqual(randomMission)) ||
                        finalMissions.Exists(m => m.IsEqual(randomMission)))
                    {
                        candidates.Remove(randomMission);
                    }
                    else
                    {
                        finalMissions.Add(randomMission);
                        candidates.Remove(randomMission);
                        // Removing the type after a pick allows at most one loop-picked mission
                        // per type.
                        candidateTypes.Remove(randomType);
                    }
                }
            }
            else
            {
                // Non-unique mode draws straight from all candidates, so types with many
                // candidates come up more often.
                MissionMaster.SandboxMission randomMission = candidates.Random();
                if (currentMissions.Exists(m => m.IsEqual(randomMission)) ||
                    finalMissions.Exists(m => m.IsEqual(randomMission)))
                {
                    candidates.Remove(randomMission);
                }
                else
                {
                    finalMissions.Add(randomMission);
                    candidates.Remove(randomMission);
                }
            }

            
        }

        return finalMissions;
    }

    /// <summary>
    /// Scans missionHistory and, for each past mission of certain kinds, takes the first available
    /// candidate that continues it on the same zone, outpost or area. A candidate can be added more
    /// than once when several history entries lead to it, which raises its odds in the critical
    /// draw.
    /// </summary>
    private List<MissionMaster.SandboxMission> PickMissionsForSequence(List<MissionMaster.SandboxMission> availableCandidates)
    {
        List<MissionMaster.SandboxMission> criticalMissions = new List<MissionMaster.SandboxMission>();
        int i = 0;
        foreach (MissionMaster.SandboxMission di in missionHistory) {
            if (di is MissionMaster.MissionClearAroundLZ mca) {
                var nextMission = availableCandidates.Find(cand => { 
                    return cand is MissionMaster.MissionEvacuateInfantry && ((MissionMaster.MissionEvacCasualties)cand).landingZone == mca.landingZone;
                });
                if (nextMission != null)
                    criticalMissions.Add(nextMission);
            }

            // After a capture, looks for an escort into that zone, a cargo transfer near it, and
            // an infantry-post recon with any location within 1200 units of it on the XZ plane.
            if (di is MissionMaster.MissionCaptureLZ mclz) {
                var nextMission = availableCandidates.Find(cand => (cand is MissionMaster.MissionEscortVehicleConvoy && ((MissionMaster.MissionEscortVehicleConvoy)cand).convoyTo == mclz.landingZone));
                if (nextMission != null)
                    criticalMissions.Add(nextMission);

                var nextMission2 = availableCandidates.Find(cand => (cand is MissionMaster.MissionTransferCargo && (((MissionMaster.MissionTransferCargo)cand).placeNear == mclz.landingZone)));
                if (nextMission2 != null)
                    criticalMissions.Add(nextMission2);

                var nextMission3 = availableCandidates.Find(cand => (cand is MissionMaster.ReconEnemyInfantryPost && ((MissionMaster.ReconEnemyInfantryPost)cand).around.Exists(loc => Vector2.Distance(loc.GetXZ(), mclz.landingZone.transform.position.GetXZ()) < 1200)));
                if (nextMission3 != null)
                    criticalMissions.Add(nextMission3);

            }

            if (di is MissionMaster.MissionTransferCargo mtc) {
                var nextMission = availableCandidates.Find(cand => (cand is MissionMaster.MissionEscortVehicleConvoy && ((MissionMaster.MissionEscortVehicleConvoy)cand).convoyFrom == mtc.placeNear));
                if (nextMission != null)
                    criticalMissions.Add(nextMission);
            }

            // A recon of a vehicle outpost leads to attack-destroy or destroy-vehicles tasks at
            // the same outpost.
            if (di is MissionMaster.MissionReconVehicleOutpost mrvo) {   
                var nextMission = availableCandidates.Find(cand => (cand is MissionMaster.MissionDestroyAttackFromOutpost && ((MissionMaster.MissionDestroyAttackFromOutpost)cand).outpost == mrvo.outpost));
                if (nextMission != null) 
                    criticalMissions.Add(nextMission);

                var nextMission2 = availableCandidates.Find(cand => (cand is MissionMaster.MissionDestroyVehicles && ((MissionMaster.MissionDestroyVehicles)cand).where == mrvo.outpost));
                if (nextMission2 != null)
                    criticalMissions.Add(nextMission2);
            }

            // A cleared zone leads to capturing it, either under fire or plain.
            if (di is MissionMaster.MissionClearLZ mrvo2) {
                var nextMission = availableCandidates.Find(cand => (cand is MissionMaster.MissionCaptureLZUnderFire && ((MissionMaster.MissionCaptureLZUnderFire)cand).landingZone == mrvo2.landingZone));
                if (nextMission != null)
                    criticalMissions.Add(nextMission);

                var nextMission2 = availableCandidates.Find(cand => (cand is MissionMaster.MissionCaptureLZ && ((MissionMaster.MissionCaptureLZ)cand).landingZone == mrvo2.landingZone));
                if (nextMission2 != null)
                    criticalMissions.Add(nextMission2);

            }

            // ENEMY RECON
            if (di is MissionMaster.ReconEnemyInfantryPost mrep) {
                var nextMission = availableCandidates.Find(cand => (cand is MissionMaster.MissionSearchAndDestroyInfantry && ((MissionMaster.MissionSearchAndDestroyInfantry)cand).around == mrep.around));
                if (nextMission != null)
                    criticalMissions.Add(nextMission);
            }

            // ENEMY RECON SEARCH AND DESTROY
            if (di is MissionMaster.MissionSearchAndDestroyInfantry msadi) {
                var nextMission = availableCandidates.Find(cand => cand is MissionMaster.InfiltrateReconGroup && msadi.around.Exists(pos => pos == ((MissionMaster.InfiltrateReconGroup)cand).around));
                if (nextMission != null)
                    criticalMissions.Add(nextMission);
            }

            // INFILTRATE RECON - return back to LZ mission
            if (di is MissionMaster.InfiltrateReconGroup mird) {
                // InfiltrateReconGroup follow-ups are taken only for history entries at index 2 or
                // later, where i counts every entry regardless of type.
                if (i >= 2) {
                    var nextMission = availableCandidates.Find(cand => (cand is MissionMaster.MissionExfilUnderFireToLZ && ((MissionMaster.MissionExfilUnderFireToLZ)cand).around == mird.around));
                    if (nextMission != null)
                        criticalMissions.Add(nextMission);

                    var nextMission2 = availableCandidates.Find(cand => cand is MissionMaster.MissionExfilUnderFire && ((MissionMaster.MissionExfilUnderFire)cand).around == mird.around);
                    if (nextMission2 != null)
                        criticalMissions.Add(nextMission2);
                }
            }
            i++;
        }

        return criticalMissions;
    }

    /// <summary>
    /// Passes the request to the positive or negative builder. Both return up to amount events,
    /// with at most one per SandboxEventId.
    /// </summary>
    protected override List<MissionMaster.SandboxEvent> RandomizeEvents(int amount, bool positiveEvents, bool unique = true)
    {
        if (positiveEvents)
        {
            return GeneratePositiveEvents(amount, unique);
        }
        else
        {
            return GenerateNegativeEvents(amount, unique);
        }

    }

    private List<MissionMaster.SandboxEvent> GenerateNegativeEvents(int amount, bool unique)
    {
        List<MissionMaster.SandboxEvent> negativeEvents = new List<MissionMaster.SandboxEvent>();

        List<UnitSpawn> outposts = spawns.FindAll(s => s is VehicleOutpost);
        if (outposts != null)
        {
            if (outposts.Count > 0)
            {
                foreach (UnitSpawn sp in outposts)
                {
                    VehicleOutpost outpost = (VehicleOutpost) sp;
                    bool isEmpty = outpost.IsEmpty();
                    // Enemy-held, stocked outposts send an attack or a patrol only when no convoy
                    // is already moving. Empty outposts that allow auto spawn can be
                    // re-established as attack outposts.
                    if (!isEmpty && outpost.IsTakenByEnemy(PlayerTeam))
                    {
                        if (outpost.IsAttackOutpost())
                        {
                            if (!outpost.HasConvoyOnTheMove())
                            {
                                negativeEvents.Add(new MissionMaster.AttackFromOutpost(outpost, outpost.GetConnectedLandingZone()));
                            }
                        }
                        else if (!outpost.HasConvoyOnTheMove())
                        {
                            negativeEvents.Add(new MissionMaster.PatrolFromOutpost(outpost));
                        }
                    }
                    else if (isEmpty && !outpost.NoAutoSpawn)
                    {
                        negativeEvents.Add((MissionMaster.SandboxEvent) new MissionMaster.EstablishAttackOutpost(outpost));
                    }
                }
            }
        }

        // COIN uses post enemy defense to force enemy inside LZ
        List<UnitSpawn> postDefensesEnemy = spawns.FindAll(s => s is InfantryUnitSpawn && s.postDefense && s.IsEmpty());
        if (postDefensesEnemy.Count > 0)
        {
            // To enemy we want to bring the LZ really close so we start from front
            if (PlayerTeam == 1)
            {
                // Only the frontmost line of empty posts is offered: the highest postLineForTeam1
                // for a team-1 player and the lowest for a team-2 player. Every empty post on that
                // line becomes a capture event.
                postDefensesEnemy.Sort((s1, s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
            }
            else
            {
                postDefensesEnemy.Sort((s1, s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
            }
            int currentLineEnemy = postDefensesEnemy[0].postLineForTeam1;
            List<UnitSpawn> result1 = postDefensesEnemy.FindAll(p => p.postLineForTeam1 == currentLineEnemy);
            foreach (UnitSpawn sp in result1)
            {
                negativeEvents.Add(new MissionMaster.CaptureDefensePost(sp));
            }
        }

        // Uses the same front-line pick for posts where IsTakenByEnemy(EnemyTeam) holds, and
        // offers each one as a destroy event.
        List<UnitSpawn> postDefensesFriendly = spawns.FindAll(s => s is InfantryUnitSpawn && s.postDefense && s.IsTakenByEnemy(EnemyTeam));
        if (postDefensesFriendly.Count > 0)
        {
            if (PlayerTeam == 1)
            {
                postDefensesFriendly.Sort((s1, s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
            }
            else
            {
                postDefensesFriendly.Sort((s1, s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
            }
            int currentLineFriendly = postDefensesFriendly[0].postLineForTeam1;
            List<UnitSpawn> result2 = postDefensesFriendly.FindAll(p => p.postLineForTeam1 == currentLineFriendly);
            foreach(UnitSpawn sp in result2)
            {
               negativeEvents.Add(new MissionMaster.DestroyDefensePost(sp));
            }
        }

        foreach (LandingZone lz in Battlefield.landingZones.Values)
        {
            //FORBIDDEN_ZONE:
            if (lz.onlyVehicleCapture)
                continue;

            if (lz.team == 0)
            {
                // CTX - check if any helicopter has been sent to capture this lz
                List<Transform> helicoptersNearLZ = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 600);
                if (helicoptersNearLZ.Count == 0)
                {
                    // capture only when we don't have our own helicopter inside,
                    // This is to prevent capture land from the air
                    negativeEvents.Add(new MissionMaster.CaptureLandingZone(lz));
                }
                negativeEvents.Add(new MissionMaster.CoverLandingZone(lz));
            }
            else if (lz.team == PlayerTeam)
            {
                negativeEvents.Add(new MissionMaster.AmbushLandingZone(lz));
            }
            else
            {
                negativeEvents.Add(new MissionMaster.CoverLandingZone(lz));
                // Enemy-held zones offer cover, plus reinforcement when below full strength with
                // no player helicopter within 500.
                if (lz.GetSoldierPercent() < 100)
                {
                    List<Transform> helicoptersNearLZ = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 500);
                    if (helicoptersNearLZ.Count == 0)
                    {
                        negativeEvents.Add(new MissionMaster.ReinforceLandingZone(lz));
                    }
                }
            }
        }

        // Keeps one representative per SandboxEventId for the draw below.
        List<MissionMaster.SandboxEvent> eventTypes = new List<MissionMaster.SandboxEvent>();
        foreach (var se in negativeEvents) {
            if (!eventTypes.Exists(tse => tse.SandboxEventId == se.SandboxEventId))
                eventTypes.Add(se);
        }

        List<MissionMaster.SandboxEvent> finalEvents = new List<MissionMaster.SandboxEvent>();

        // Each pass picks an unused event id and a random event with that id, then removes both.
        // The result therefore has at most one event per id and stops at amount or when the ids
        // run out.
        while (finalEvents.Count < amount && negativeEvents.Count > 0 && eventTypes.Count > 0)
        {
            MissionMaster.SandboxEvent randomUniqueEvent = eventTypes.Random();
            MissionMaster.SandboxEvent randomEvent = negativeEvents.FindAll(e => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
            finalEvents.Add(randomEvent);
            eventTypes.Remove(randomUniqueEvent);
            negativeEvents.Remove(randomEvent);
        }

        return finalEvents;
    }

    /// <summary>
    /// Builds friendly events: capture of the frontmost line of empty posts, ordered as in the
    /// negative builder; cover for player-held zones; and vehicle reinforcement from a reinforced
    /// convoy zone to friendly neighbours that are not reinforced and are reachable over an empty
    /// route.
    /// </summary>
    private List<MissionMaster.SandboxEvent> GeneratePositiveEvents(int amount, bool unique)
    {
        List<MissionMaster.SandboxEvent> positiveEvents = new List<MissionMaster.SandboxEvent>();

        // COIN uses post enemy defense to force enemy inside LZ
        List<UnitSpawn> postDefensesFriendly = spawns.FindAll(s => s is InfantryUnitSpawn && s.postDefense && s.IsEmpty());
        if (postDefensesFriendly.Count > 0)
        {
            // To enemy we want to bring the LZ really close so we start from front
            if (PlayerTeam == 1)
            {
                postDefensesFriendly.Sort((s1, s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
            }
            else
            {
                postDefensesFriendly.Sort((s1, s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
            }
            int currentLineEnemy = postDefensesFriendly[0].postLineForTeam1;
            List<UnitSpawn> result1 = postDefensesFriendly.FindAll(p => p.postLineForTeam1 == currentLineEnemy);
            foreach (UnitSpawn sp in result1)
            {
                positiveEvents.Add(new MissionMaster.CaptureDefensePost(sp));
            }
        }

        foreach (LandingZone lz in Battlefield.landingZones.Values)
        {
            //FORBIDDEN_ZONE:
            if (lz.onlyVehicleCapture)
                continue;

            if (lz.team == 0)
            {
            }
            else if (lz.team == PlayerTeam)
            {
                positiveEvents.Add(new MissionMaster.CoverLandingZone(lz));

                if (lz is ConvoyZone) {
                    ConvoyZone cz = (lz) as ConvoyZone;
                    if (cz.IsReinforcedWithVehicles()) {
                        List<ConvoyZone> friendlyCZs = cz.GetAllFriendlyCZs(false);
                        foreach (var friendlyCZ in friendlyCZs) {
                            ConvoyZone ft = friendlyCZ;
                            if (cz.HasEmptyRouteTo(friendlyCZ) && !ft.IsReinforcedWithVehicles()) {
                                positiveEvents.Add(new MissionMaster.VehicleConvoyReinforcement(cz, friendlyCZ));
                            }
                        }
                    }
                }
            }
            else
            {
            }
        }


        List<MissionMaster.SandboxEvent> eventTypes = new List<MissionMaster.SandboxEvent>();
        foreach (var se in positiveEvents) {
            if (!eventTypes.Exists(tse => tse.SandboxEventId == se.SandboxEventId))
                eventTypes.Add(se);
        }

        List<MissionMaster.SandboxEvent> finalEvents = new List<MissionMaster.SandboxEvent>();

        // Uses the same one-per-id draw as the negative builder.
        while (finalEvents.Count < amount && positiveEvents.Count > 0 && eventTypes.Count > 0)
        {
            MissionMaster.SandboxEvent randomUniqueEvent = eventTypes.Random();
            MissionMaster.SandboxEvent randomEvent = positiveEvents.FindAll(e => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
            finalEvents.Add(randomEvent);
            eventTypes.Remove(randomUniqueEvent);
            positiveEvents.Remove(randomEvent);
        }

        return finalEvents;
    }
}
