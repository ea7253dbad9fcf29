/*
 * Runs a sandbox mission mode on a map of landing zones and unit spawns. At start it splits zones
 * and defence posts between the player's team and the enemy according to difficulty, fills enemy
 * vehicle outposts and launches the first missions. After that, Update keeps a rolling set of
 * missions and timed events going on the leading instance. Mission and event candidates come from
 * the live state of Battlefield zones and the shared `spawns` list. Vehicle picks come from
 * per-side prefab lists chosen by the player's team.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Difficulty is read from two sources: PlayerData.SandboxDifficulty for setup and vehicle mixes,
/// and PlayerData.SandboxSettings.Difficulty for timing and events. Every ladder treats any value
/// other than medium, hard or very hard as the easiest case.
/// </summary>
public class COINMissionMaster : SandboxMissionMaster
{
	/// <summary>
	/// Holds one SideComposition per player team. GetSideComposition reads whenTeam1 when the
	/// player is TeamA and whenTeam2 otherwise, so each entry describes the world as seen by that
	/// player team.
	/// </summary>
	[global::System.Serializable]
	public class COINMissionSettings
	{
		public SideComposition whenTeam1;

		public SideComposition whenTeam2;
	}

	/// <summary>
	/// enemyVehicles and friendlyVehicles are relative to the player: CreateOutpostVehicles,
	/// GetRandomLanderVehicle and GetAmphibiousList take friendlyVehicles when the requested team
	/// is PlayerTeam. The two prefab lists feed GetDownedHeloPrefab and
	/// GetDestroyedPatrolVehiclePrefab, which pick one entry at random.
	/// </summary>
	[global::System.Serializable]
	[SkipRename]
	public class SideComposition
	{
		public List<GameObject> downedHeloEntities;

		public List<GameObject> destroyedPatrolEntities;

		public VehicleComposition enemyVehicles;

		public VehicleComposition friendlyVehicles;
	}

	/// <summary>
	/// Prefab lists grouped by role. The helpers return GameObject names rather than objects, so
	/// every caller works with name strings.
	/// </summary>
	[global::System.Serializable]
	[SkipRename]
	public class VehicleComposition
	{
		public List<GameObject> heavy = new List<GameObject>();

		public List<GameObject> antiair = new List<GameObject>();

		public List<GameObject> light = new List<GameObject>();

		public List<GameObject> unarmed = new List<GameObject>();

		public List<GameObject> lander = new List<GameObject>();

		public List<GameObject> amphi = new List<GameObject>();

		/// <summary>
		/// Returns an empty string when no light prefab is configured. The logistics and runaway
		/// convoy builders look for that empty string and then fall back to
		/// CreateFriendlyConvoyVehicles.
		/// </summary>
		public string GetRandomLightVehicleName()
		{
			if (light.Count > 0)
			{
				return light.Random().name;
			}
			return "";
		}

		/// <summary>
		/// Same contract as GetRandomLightVehicleName: an empty string signals that the unarmed
		/// list is empty.
		/// </summary>
		public string GetRandomUnarmedVehicle()
		{
			if (unarmed.Count > 0)
			{
				return unarmed.Random().name;
			}
			return "";
		}

		/// <summary>
		/// Builds `amount` names by weighted roll. Before the cumulative limits are built, any kind
		/// with no prefabs has its weight zeroed so it can never be rolled. Heavy's weight is first
		/// moved onto light, so 0.4/0.4/0.2 with no heavy becomes 0/0.4/0.6. If light is also
		/// empty, the moved weight is then dropped by the light check. An `amount` of 0 gives an
		/// empty list.
		/// </summary>
		public List<string> GetVehicleComp(int amount, float heavyChance, float aaChance, float lightChance, float unarmedChance = 0f)
		{
			if (heavy == null || heavy.Count == 0)
			{
				lightChance += heavyChance;
				heavyChance = 0f;
			}
			// If every list is empty, totalChance is 0, every roll is 0 and falls into the unarmed
			// branch, which picks from an empty list. Callers are expected to configure at least
			// one kind.
			if (antiair == null || antiair.Count == 0)
			{
				aaChance = 0f;
			}
			if (light == null || light.Count == 0)
			{
				lightChance = 0f;
			}
			if (unarmed == null || unarmed.Count == 0)
			{
				unarmedChance = 0f;
			}
			// The limits are running sums, so the order heavy, anti-air, light, unarmed decides
			// which interval each kind owns. For example, 0.3/0.3/0.3/0.1 gives limits of 0.3, 0.6
			// and 0.9 and a total of 1.0.
			float heavyLimit = heavyChance;
			float antiairLimit = heavyLimit + aaChance;
			float lightLimit = antiairLimit + lightChance;
			float totalChance = lightLimit + unarmedChance;
			List<string> list = new List<string>(amount);
			for (int i = 0; i < amount; i++)
			{
				// Draws one point on the cumulative scale: [0,heavyLimit) heavy,
				// [heavyLimit,antiairLimit) anti-air, [antiairLimit,lightLimit) light, rest unarmed. With
				// 0.2/0.3/0.3/0.2 a roll of 0.45 lands in anti-air (0.2 to 0.5). The weights need
				// not sum to 1, since the roll spans their total.
				float roll = Random.Range(0f, totalChance);
				if (roll < heavyLimit)
				{
					list.Add(heavy.Random().name);
				}
				else if (roll < antiairLimit)
				{
					list.Add(antiair.Random().name);
				}
				else if (roll < lightLimit)
				{
					list.Add(light.Random().name);
				}
				else
				{
					list.Add(unarmed.Random().name);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Configured per map. Both side compositions must be set, because GetSideComposition and
	/// GetVehicleComposition dereference them directly.
	/// </summary>
	public COINMissionSettings missionSettings;

	/// <summary>
	/// Passed to every LaunchMissions call made from setup, Update and the after-mission hooks.
	/// </summary>
	private ObscuredFloat missionLaunchTimeout = 15f;

	/// <summary>
	/// Time.time stamp after which Update refreshes mission tasks again. Each refresh pushes it one
	/// second ahead, but the refresh still runs only on the slower missionCheckInterval passes.
	/// </summary>
	private float nextTaskUpdate = 1f;

	/// <summary>
	/// Time.time stamp that gates the whole Update body. With missionCheckInterval at 2, the body
	/// runs at most once every 2 seconds.
	/// </summary>
	private float nextMissionCheck = 1f;

	private float missionCheckInterval = 2f;

	/// <summary>
	/// Starts below any Time.time value, so once the sandbox is initialized, the first Update pass
	/// that reaches the event code launches a negative event at once.
	/// </summary>
	private float nextNegativeEvent = -1f;

	private int EvacMissionWeight = 5;

	private float nextPlannedAttack;

	private float nextPlannedEvent;

	/// <summary>
	/// Counts of queued events. Update spends one per 15-second slot, negatives before positives.
	/// </summary>
	private float negativeEventsPlanned;

	private float positiveEventsPlanned;

	private float enemyReconPercent;

	private float enemyDefensePercent;

	private float enemyLZPercent;

	/// <summary>
	/// Recomputed by CalculateIfEnemyShouldPush on each leading Update pass after initialization.
	/// While it is true, negative events come every 30 seconds instead of at the difficulty
	/// spacing.
	/// </summary>
	private bool shouldEnemyPush;

	private const int WEIGHT_DEFENSIVE = 1;

	private const int WEIGHT_OFFENSIVE = 2;

	private const int LZ_WEIGHT = 3;

	private const int TRANSPORT_WEIGHT = 4;

	private const int RECON_WEIGHT = 5;

	public override float LZSurroundRadius => 120f;

	/// <summary>
	/// Overrides the variant choice only on two maps, chosen by loaded map name. On map_khost,
	/// enemy soldiers of the five listed types map to fixed variant numbers, and riflemen on the
	/// player's side use another when the player is TeamA. On map_fznamznon, only TeamB riflemen
	/// change. Every other case, including a khost enemy type outside the switch, falls through to
	/// the base choice.
	/// </summary>
	protected override int GetMissionSpecificSoldierVariant(int type, global::CombatHelicopters.Common.EnhancedNationTeam team)
	{
		if (JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadedMapName == "map_khost")
		{
			if (team != PlayerTeam)
			{
				switch (type)
				{
				case WarriorController.WARRIOR_HEAVY_MG:
					return 4;
				case WarriorController.WARRIOR_RIFLEMAN:
				case WarriorController.WARRIOR_RPG:
					return 2;
				case WarriorController.WARRIOR_MANPAD:
					return 2;
				case WarriorController.WARRIOR_REGULAR:
					return 2;
				}
			}
			else if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA && type == WarriorController.WARRIOR_RIFLEMAN)
			{
				return 3;
			}
		}
		else if (JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadedMapName == "map_fznamznon" && team == CombatHelicopters.Common.EnhancedNationTeam.TeamB && type == WarriorController.WARRIOR_RIFLEMAN)
		{
			return 4;
		}
		return base.GetMissionSpecificSoldierVariant(type, team);
	}

	/// <summary>
	/// Returns the enemy vehicle lists of the player's side composition; the `side` argument does
	/// not affect the result.
	/// </summary>
	protected override VehicleComposition GetVehicleComposition(CombatHelicopters.Common.EnhancedNationTeam side)
	{
		if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
		{
			return missionSettings.whenTeam1.enemyVehicles;
		}
		return missionSettings.whenTeam2.enemyVehicles;
	}

	/// <summary>
	/// Matches by position: the first spawn whose transform lies within 0.5 of `position` is
	/// returned. That spawn must be a KillOrRescueOperation, because the cast throws otherwise. A
	/// null result means no spawn is that close.
	/// </summary>
	protected override KillOrRescueOperation GetKillOrRescueOperation(Vector3 position)
	{
		foreach (UnitSpawn spawn in spawns)
		{
			if (Vector3.Distance(spawn.transform.position, position) < 0.5f)
			{
				return (KillOrRescueOperation)spawn;
			}
		}
		return null;
	}

	/// <summary>
	/// The prefab choice depends on PlayerTeam through GetSideComposition, as does
	/// GetDestroyedPatrolVehiclePrefab below.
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
	/// True when any running mission that supports landing-zone evacuation claims `lz`. Missions
	/// without that interface are ignored.
	/// </summary>
	public override bool IsEvacuationLocation(LandingZone lz)
	{
		return currentMissions.Exists((SandboxMission mission) => mission is IMissionWithLandingZoneEvac && ((IMissionWithLandingZoneEvac)mission).IsEvacuationLocation(lz));
	}

	/// <summary>
	/// Gathers running missions that accept a drop near `nearPosition` for `team`, picks one at
	/// random and lets it choose the spot. Vector3.zero is the result when no mission accepts, so
	/// callers must treat the origin as "no position".
	/// </summary>
	public override Vector3 GetPositionForRegularSoldier(Vector3 nearPosition, float radius, CombatHelicopters.Common.EnhancedNationTeam team)
	{
		List<SandboxMission> list = currentMissions.FindAll((SandboxMission mission) => mission is IMissionWithSoldierDrop && ((IMissionWithSoldierDrop)mission).IsDropoffPossibleFor(this, nearPosition, radius, team));
		if (list != null && list.Count > 0)
		{
			IMissionWithSoldierDrop missionWithSoldierDrop = (IMissionWithSoldierDrop)list.Random();
			return missionWithSoldierDrop.GetDropoffLocationFor(this, nearPosition, radius, team);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Always false, so this mode gives no early win on anything other than objectives.
	/// </summary>
	public override bool IsEarlyNonObjectiveWinAllowed()
	{
		return false;
	}

	/// <summary>
	/// Difficulty ladder for objective timing. Together with MaximumObjectiveTime it forms the
	/// ranges 5–7 on medium, 3.5–5.5 on hard, 3–4.5 on very hard and 6.5–8 otherwise, so harder
	/// settings give shorter and tighter windows.
	/// </summary>
	protected override float MinimumObjectiveTime()
	{
		if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			return 5f;
		}
		if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			return 3.5f;
		}
		if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			return 3f;
		}
		return 6.5f;
	}

	/// <summary>
	/// Must stay at or above MinimumObjectiveTime for the same difficulty; each current pair
	/// differs by 1.5 to 2.
	/// </summary>
	protected override float MaximumObjectiveTime()
	{
		if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			return 7f;
		}
		if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			return 5.5f;
		}
		if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			return 4.5f;
		}
		return 8f;
	}

	/// <summary>
	/// The single switch point between the two configured sides, keyed on PlayerTeam: TeamA uses
	/// whenTeam1 and any other team uses whenTeam2.
	/// </summary>
	private SideComposition GetSideComposition()
	{
		if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
		{
			return missionSettings.whenTeam1;
		}
		return missionSettings.whenTeam2;
	}

	/// <summary>
	/// Update returns early while currentMissions is null, so creating the list here is what lets
	/// the mission loop run. The spawns are parsed before the initialization coroutine starts.
	/// </summary>
	private void Start()
	{
		Instance = this;
		currentMissions = new List<SandboxMission>();
		ParseUnitSpawns();
		StartCoroutine(TryInitializeSandbox(6));
	}

	/// <summary>
	/// Seeds the starting state in order: choose friendly zones, refresh zone relations, count and
	/// seed defence and recon posts, then launch the first missions. zoneFraction is the share of
	/// all landing zones given to the player; 10 zones on hard gives (int)(0.5 × 10) = 5. The cast
	/// truncates, so 3 zones on medium give 2.
	/// </summary>
	protected override void InitializeSandbox()
	{
		// The value of Setting is read and discarded; any work happens inside its getter.
		_ = Setting;
		int count = Battlefield.landingZones.Count;
		float zoneFraction = 1f;
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			zoneFraction = 0.7f;
		}
		else if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			zoneFraction = 0.5f;
		}
		else if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			zoneFraction = 0.3f;
		}
		int friendlyZoneCount = (int)(zoneFraction * count);
		List<LandingZone> friendlyZones = new List<LandingZone>(Battlefield.landingZones.Values);
		List<LandingZone> otherZones = new List<LandingZone>();
		// Removes random zones until exactly friendlyZoneCount remain. The zones that remain in
		// `friendlyZones` are the friendly ones, and `otherZones` holds the rest.
		while (friendlyZones.Count > friendlyZoneCount)
		{
			LandingZone landingZone = friendlyZones.Random();
			friendlyZones.Remove(landingZone);
			otherZones.Add(landingZone);
		}
		// Each remaining zone is prepared for the player's team. Zones moved to otherZones are
		// left untouched here.
		foreach (LandingZone zone in friendlyZones)
		{
			PrepareLZ(zone, PlayerTeam, true);
		}
		// Relations are refreshed after the friendly caps are set, because the team checks below
		// read `zone.team`.
		Battlefield.UpdateLandingZoneRelations();
		List<UnitSpawn> team1Spawns = new List<UnitSpawn>();
		List<UnitSpawn> team2Spawns = new List<UnitSpawn>();
		foreach (LandingZone zone in Battlefield.landingZones.Values)
		{
			if (zone.team == 1)
			{
				team1Spawns.AddRange(spawns.FindAll((UnitSpawn s) => s.linkedLZ.Contains(zone)));
			}
			else if (zone.team == 2)
			{
				team2Spawns.AddRange(spawns.FindAll((UnitSpawn s) => s.linkedLZ.Contains(zone)));
			}
			// Every convoy zone is marked controlled, whatever its team.
			if (zone is ConvoyZone)
			{
				((ConvoyZone)zone).controlled = true;
			}
		}
		// Share of defence posts seeded for the player, from 0.6 by default down to 0.1 on very
		// hard. The enemy share below rises from 0 to 0.8, so harder settings start with fewer
		// friendly posts and more enemy ones.
		float friendlyPostFraction = 0.6f;
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			friendlyPostFraction = 0.45f;
		}
		else if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			friendlyPostFraction = 0.3f;
		}
		else if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			friendlyPostFraction = 0.1f;
		}
		// reconFraction scales how many vehicle outposts get enemy vehicles; on medium with 10
		// vehicle outposts, (int)(0.3 × 10) = 3.
		float reconFraction = 0.25f;
		float enemyPostFraction = 0f;
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			enemyPostFraction = 0.4f;
			reconFraction = 0.3f;
		}
		else if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			enemyPostFraction = 0.6f;
			reconFraction = 0.5f;
		}
		else if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			enemyPostFraction = 0.8f;
			reconFraction = 0.7f;
		}
		// These totals include enemy-only posts, which the seeding methods later exclude, so fewer
		// posts may actually be seeded than counted.
		int defensePostCount = spawns.FindAll((UnitSpawn post) => post.postDefense).Count;
		int vehicleOutpostCount = spawns.FindAll((UnitSpawn post) => post is VehicleOutpost).Count;
		// Counts of posts to seed. Friendly posts take friendlyPostFraction of all defence posts,
		// enemy posts take enemyPostFraction and recon outposts take reconFraction of vehicle
		// outposts. With 20 posts on difficulty 4 that is 2 friendly and 16 enemy.
		int friendlyPosts = (int)(friendlyPostFraction * defensePostCount);
		int enemyPosts = (int)(enemyPostFraction * defensePostCount);
		int enemyReconPosts = (int)(reconFraction * vehicleOutpostCount);
		// Caps the two counts at the post total by shrinking the friendly side first. With the
		// fractions above, the sum never exceeds 0.9 of the total, so the guard only takes effect
		// if those fractions change.
		if (friendlyPosts + enemyPosts > defensePostCount)
		{
			friendlyPosts = Mathf.Max(0, defensePostCount - enemyPosts);
		}
		Debug.LogFormat("Spawning friendPosts: {0}, enemyPosts: {1}, enemyRecon: {2}", friendlyPosts, enemyPosts, enemyReconPosts);
		// InitializePostDefenses seeds TeamA from its first count and TeamB from its second, so
		// the friendly and enemy counts swap places when the player is TeamB.
		InitializePostDefenses(spawns, (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA) ? friendlyPosts : enemyPosts, (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA) ? enemyPosts : friendlyPosts);
		// Recon posts always go to EnemyTeam.
		InitializeReconPosts(spawns, enemyReconPosts, EnemyTeam);
		Debug.Log("Initialized COIN with difficulty = " + PlayerData.SandboxSettings.Difficulty);
		LaunchMissions(missionLaunchTimeout);
	}

	/// <summary>
	/// Fills up to `amount` empty vehicle outposts for `team`, using vehicles from
	/// CreateEnemyOutpostVehicles whatever `team` is. Candidates are drawn at random without
	/// replacement, and enemy-only spawns and NoAutoSpawn vehicle outposts are excluded. Infantry
	/// outposts and occupied vehicle outposts are drawn and discarded without counting. The loop
	/// therefore ends when `amount` outposts are filled or when candidates run out.
	/// </summary>
	protected void InitializeReconPosts(List<UnitSpawn> candidates, int amount, global::CombatHelicopters.Common.EnhancedNationTeam team)
	{
		List<UnitSpawn> list = candidates.FindAll((UnitSpawn s) => s is VehicleOutpost || s is InfantryOutpost);
		list.RemoveAll((UnitSpawn c) => c.onlyForEnemyTeam);
		list.RemoveAll((UnitSpawn c) => c is VehicleOutpost && ((VehicleOutpost)c).NoAutoSpawn);
		int filledOutposts = 0;
		while (filledOutposts < amount && list.Count > 0)
		{
			UnitSpawn unitSpawn = list.Random();
			list.Remove(unitSpawn);
			if (unitSpawn is VehicleOutpost)
			{
				VehicleOutpost vehicleOutpost = (VehicleOutpost)unitSpawn;
				if (vehicleOutpost.IsEmpty())
				{
					vehicleOutpost.ProduceVehicles(CreateEnemyOutpostVehicles(), team);
					filledOutposts++;
				}
			}
			else if (unitSpawn is InfantryOutpost)
			{
				_ = (InfantryOutpost)unitSpawn;
			}
		}
	}

	protected override void InitializePostDefenses(List<UnitSpawn> candidates, int amount1, int amount2)
	{
		List<UnitSpawn> list = candidates.FindAll((UnitSpawn s) => s.postDefense);
		list.RemoveAll((UnitSpawn c) => c.onlyForEnemyTeam);
		list.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
		int i = 0;
		int nextI;
		// A non-infantry post is removed but leaves the counter unchanged (nextI = i), so it does
		// not use up one of amount1. The loop still ends when the list is empty.
		for (; i < amount1 && list.Count > 0; i = nextI)
		{
			int currentLine = list[0].postLineForTeam1;
			UnitSpawn unitSpawn = list.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLine).Random();
			list.Remove(unitSpawn);
			if (unitSpawn is InfantryUnitSpawn)
			{
				SpawnInfantryAround(unitSpawn.transform.position, unitSpawn.radius, CombatHelicopters.Common.EnhancedNationTeam.TeamA);
				nextI = i + 1;
				continue;
			}
			nextI = i;
		}
		// Re-sorting in descending order puts the highest remaining line first, which is where
		// TeamB starts.
		list.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
		int j = 0;
		int nextJ;
		for (; j < amount2 && list.Count > 0; j = nextJ)
		{
			int currentLine = list[0].postLineForTeam1;
			UnitSpawn unitSpawn = list.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLine).Random();
			list.Remove(unitSpawn);
			if (unitSpawn is InfantryUnitSpawn)
			{
				SpawnInfantryAround(unitSpawn.transform.position, unitSpawn.radius, CombatHelicopters.Common.EnhancedNationTeam.TeamB);
				nextJ = j + 1;
				continue;
			}
			nextJ = j;
		}
		// i and j end as the number of infantry posts actually seeded, which can fall short of the
		// requested counts when posts run out.
		Debug.LogFormat("InitializePostDefenses: team 1 took {0} posts, team 2 took {1} posts", i, j);
	}

	/// <summary>
	/// Only infantry posts are re-garrisoned on capture. A vehicle post logs an error and spawns
	/// nothing, and any other spawn type is ignored.
	/// </summary>
	public override void CapturePostDefense(UnitSpawn spawn, global::CombatHelicopters.Common.EnhancedNationTeam team)
	{
		if (spawn is global::CombatHelicopters.Map.Spawns.VehicleUnitSpawn)
		{
			Debug.LogErrorFormat("COINMissionMaster.CapturePostDefense for VehicleUnitSpawn is not implemented");
		}
		else if (spawn is InfantryUnitSpawn)
		{
			SpawnInfantryAround(spawn.transform.position, spawn.radius, team);
		}
	}

	/// <summary>
	/// Convoy contents come from CreateOutpostConvoy at its per-difficulty default size. That
	/// method always draws from the enemy lists, whatever `team` is.
	/// </summary>
	public override void SpawnOneConvoyFromOutpost(VehicleOutpost outpost, global::CombatHelicopters.Common.EnhancedNationTeam team, LandingZone towardsLZ = null)
	{
		List<string> vehicles = CreateOutpostConvoy();
		outpost.SpawnOneConvoyFromOutpost(vehicles, team, towardsLZ);
	}

	/// <summary>
	/// Restocks a captured outpost with vehicles from the capturing side's composition.
	/// </summary>
	public override void CaptureOutpost(VehicleOutpost vehicleOutpost, global::CombatHelicopters.Common.EnhancedNationTeam byTeam)
	{
		vehicleOutpost.ProduceVehicles(CreateOutpostVehicles(byTeam), byTeam);
	}

	/// <summary>
	/// Picks the friendly lists when `team` is the player's and the enemy lists otherwise, then
	/// rolls a count and a mix by difficulty. Random.Range with ints excludes the top value, so
	/// very hard yields 4–7 vehicles, hard 3–6, medium 2–5 and otherwise 2–3. Only medium and the
	/// default give unarmed vehicles any weight.
	/// </summary>
	private List<string> CreateOutpostVehicles(global::CombatHelicopters.Common.EnhancedNationTeam team)
	{
		VehicleComposition vehicleComposition = ((team == PlayerTeam) ? GetSideComposition().friendlyVehicles : GetSideComposition().enemyVehicles);
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			return vehicleComposition.GetVehicleComp(Random.Range(4, 8), 0.4f, 0.4f, 0.2f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			return vehicleComposition.GetVehicleComp(Random.Range(3, 7), 0.4f, 0.3f, 0.3f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			return vehicleComposition.GetVehicleComp(Random.Range(2, 6), 0.3f, 0.3f, 0.3f, 0.1f);
		}
		return vehicleComposition.GetVehicleComp(Random.Range(2, 4), 0.2f, 0.3f, 0.3f, 0.2f);
	}

	private List<string> CreateEnemyOutpostVehicles()
	{
		return CreateOutpostVehicles(EnemyTeam);
	}

	/// <summary>
	/// An `ofSize` of 0 means the difficulty default: 6 on very hard, 5 on hard, 4 on medium and 3
	/// otherwise. Harder settings move weight from light towards heavy and anti-air, and unarmed
	/// gets no weight at any level.
	/// </summary>
	public List<string> CreateOutpostConvoy(int ofSize = 0)
	{
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 6 : ofSize, 0.4f, 0.4f, 0.2f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 5 : ofSize, 0.3f, 0.3f, 0.4f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 4 : ofSize, 0.2f, 0.2f, 0.6f);
		}
		return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 3 : ofSize, 0.1f, 0.2f, 0.7f);
	}

	/// <summary>
	/// Uses the same enemy lists as the convoy but leans more on light vehicles at every difficulty
	/// (0.4 to 0.8), with no unarmed ones. The caller sets the size.
	/// </summary>
	public List<string> CreateLandingDefenseVehicles(int ofSize)
	{
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.3f, 0.3f, 0.4f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.25f, 0.2f, 0.55f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.1f, 0.2f, 0.7f);
		}
		return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.1f, 0.1f, 0.8f);
	}

	/// <summary>
	/// Friendly mix with the same weights as CreateOutpostConvoy. It is the fallback for the
	/// runaway and logistics builders when a light or unarmed name is missing.
	/// </summary>
	public List<string> CreateFriendlyConvoyVehicles(int vehicleAmount)
	{
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.4f, 0.4f, 0.2f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.3f, 0.3f, 0.4f);
		}
		if (PlayerData.SandboxDifficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.2f, 0.2f, 0.6f);
		}
		return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.1f, 0.2f, 0.7f);
	}

	/// <summary>
	/// Draws from the lander list of the friendly or the enemy composition, depending on whether
	/// `forTeam` is the player's team.
	/// </summary>
	public string GetRandomLanderVehicle(global::CombatHelicopters.Common.EnhancedNationTeam forTeam)
	{
		if (forTeam == PlayerTeam)
		{
			return GetSideComposition().friendlyVehicles.lander.Random().name;
		}
		return GetSideComposition().enemyVehicles.lander.Random().name;
	}

	/// <summary>
	/// Each of the `amount` names is an independent pick, so repeats are possible; an `amount` of 0
	/// returns an empty list.
	/// </summary>
	public List<string> GetAmphibiousList(int amount, global::CombatHelicopters.Common.EnhancedNationTeam forTeam)
	{
		List<string> list = new List<string>();
		VehicleComposition vehicleComposition = ((forTeam == PlayerTeam) ? GetSideComposition().friendlyVehicles : GetSideComposition().enemyVehicles);
		for (int i = 0; i < amount; i++)
		{
			list.Add(vehicleComposition.amphi.Random().name);
		}
		return list;
	}

	/// <summary>
	/// Builds an all-unarmed friendly convoy. If the unarmed list is empty, every entry is an empty
	/// string and the whole result is replaced by a mixed friendly convoy. A `vehicleAmount` of 0
	/// returns an empty list.
	/// </summary>
	public List<string> CreateRunawayConvoyVehicles(int vehicleAmount)
	{
		List<string> list = new List<string>();
		for (int i = 0; i < vehicleAmount; i++)
		{
			list.Add(GetSideComposition().friendlyVehicles.GetRandomUnarmedVehicle());
		}
		if (list.Exists((string name) => name == ""))
		{
			return CreateFriendlyConvoyVehicles(vehicleAmount);
		}
		list.Reverse();
		return list;
	}

	/// <summary>
	/// With up to three vehicles, a light vehicle is built first and the rest are unarmed; the
	/// reversal leaves the light one last, so 3 gives unarmed, unarmed, light. Longer convoys put a
	/// light vehicle at both ends, so 5 gives light, unarmed, unarmed, unarmed, light. Any empty
	/// name, meaning a missing light or unarmed list, discards the list in favour of
	/// CreateFriendlyConvoyVehicles.
	/// </summary>
	public List<string> CreateLogisticsConvoyVehicles(int vehicleAmount)
	{
		List<string> list;
		if (vehicleAmount <= 3)
		{
			list = new List<string>();
			for (int i = 0; i < vehicleAmount; i++)
			{
				if (i == 0)
				{
					list.Add(GetSideComposition().friendlyVehicles.GetRandomLightVehicleName());
				}
				else
				{
					list.Add(GetSideComposition().friendlyVehicles.GetRandomUnarmedVehicle());
				}
			}
			if (list.Exists((string name) => name == ""))
			{
				return CreateFriendlyConvoyVehicles(vehicleAmount);
			}
			list.Reverse();
			return list;
		}
		list = new List<string>();
		for (int j = 0; j < vehicleAmount; j++)
		{
			if (j == 0 || j == vehicleAmount - 1)
			{
				list.Add(GetSideComposition().friendlyVehicles.GetRandomLightVehicleName());
			}
			else
			{
				list.Add(GetSideComposition().friendlyVehicles.GetRandomUnarmedVehicle());
			}
		}
		if (list.Exists((string name) => name == ""))
		{
			return CreateFriendlyConvoyVehicles(vehicleAmount);
		}
		list.Reverse();
		return list;
	}

	/// <summary>
	/// Runs its body at most once per missionCheckInterval. Non-leading instances only refresh
	/// missions that check themselves regularly. The leading instance also resolves deadlines,
	/// completions and failures, removes finished missions, tops missions up to MissionsConcurrent
	/// and schedules events.
	/// </summary>
	private void Update()
	{
		if (Time.time < nextMissionCheck)
		{
			return;
		}
		nextMissionCheck = Time.time + missionCheckInterval;
		if (currentMissions == null)
		{
			return;
		}
		if (Time.time > nextTaskUpdate)
		{
			nextTaskUpdate = Time.time + 1f;
			UpdateMissionTasks();
		}
		// Non-leading instances stop after this refresh, so completion, launching and events are
		// decided only where Battlefield.IsLeading holds.
		if (!Battlefield.IsLeading())
		{
			{
				foreach (SandboxMission currentMission in currentMissions)
				{
					if (currentMission.CheckCompletionRegulary)
					{
						currentMission.RegularConditionRefresh(this);
					}
				}
				return;
			}
		}
		// Finished missions are collected and removed after the loop, because removing them from
		// currentMissions inside the foreach would break the enumeration.
		List<SandboxMission> finished = new List<SandboxMission>();
		foreach (SandboxMission mission in currentMissions)
		{
			if (mission.IsDelayedStartTime())
			{
				MissionDelayedStart(mission);
			}
			// At the deadline, a mission is always resolved, as completed or failed, after one
			// last condition refresh. Before the deadline, only regularly checked missions are
			// evaluated, and they stay active while they are neither completed nor already failed.
			if (mission.IsDeadlineReached())
			{
				mission.RegularConditionRefresh(this);
				if (mission.IsCompleted(this))
				{
					MissionCompleted(mission);
				}
				else
				{
					MissionFailed(mission);
				}
				finished.Add(mission);
			}
			else
			{
				if (!mission.CheckCompletionRegulary)
				{
					continue;
				}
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
		// On any removal, the new mission count is sent to the network and tasks are refreshed at
		// once instead of at the next task update.
		if (currentMissions.RemoveAll((SandboxMission m) => finished.Contains(m)) > 0)
		{
			Debug.Log("SandboxMissionmaster mission finished, amount of missions left " + currentMissions.Count);
			SendMissionCountToNetwork();
			UpdateMissionTasks();
		}
		// Skipped while a launch is in progress. Once fewer than MissionsConcurrent missions
		// remain, a refill is requested.
		if (sandboxInitialized && !IsMissionBeingLaunched() && currentMissions.Count < MissionsConcurrent)
		{
			LaunchMissions(missionLaunchTimeout);
		}
		if (!sandboxInitialized)
		{
			return;
		}
		CalculateIfEnemyShouldPush();
		// The spacing is in minutes before the ×60: 4 by default, 2 on medium, 1 on hard and 0.75
		// on very hard, which is 240, 120, 60 and 45 seconds. While shouldEnemyPush holds, the
		// next negative event comes after 30 seconds instead.
		if (Time.time > nextNegativeEvent)
		{
			float eventSpacing = 4f;
			if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
			{
				eventSpacing = 2f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
			{
				eventSpacing = 1f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
			{
				eventSpacing = 0.75f;
			}
			eventSpacing *= 60f;
			if (shouldEnemyPush)
			{
				nextNegativeEvent = Time.time + 30f;
			}
			else
			{
				nextNegativeEvent = Time.time + eventSpacing;
			}
			LaunchEvents(positiveEvents: false);
		}
		// Queued events are released one per 15-second slot, and every queued negative event goes
		// before any positive one.
		if (Time.time > nextPlannedEvent)
		{
			nextPlannedEvent = Time.time + 15f;
			if (negativeEventsPlanned > 0f)
			{
				LaunchEvents(positiveEvents: false);
				negativeEventsPlanned -= 1f;
			}
			else if (positiveEventsPlanned > 0f)
			{
				LaunchEvents(positiveEvents: true);
				positiveEventsPlanned -= 1f;
			}
		}
	}

	/// <summary>
	/// Measures the enemy's hold as three fractions: vehicle outposts taken, infantry defence posts
	/// taken, and zones owned by EnemyTeam out of all zones. The enemy pushes only when all three
	/// fall below the difficulty thresholds. A threshold of 0 can never exceed a fraction, so
	/// pushing is impossible by default and on medium, where the LZ threshold is 0. On hard, 1 of
	/// 10 outposts, 1 of 10 posts and 1 of 10 zones give 0.1 below each 0.2, so shouldEnemyPush
	/// becomes true.
	/// </summary>
	protected void CalculateIfEnemyShouldPush()
	{
		enemyReconPercent = spawns.FindAll((UnitSpawn s) => s is VehicleOutpost && ((VehicleOutpost)s).IsTakenByEnemy(PlayerTeam)).Count;
		enemyReconPercent /= spawns.FindAll((UnitSpawn s) => s is VehicleOutpost).Count;
		enemyDefensePercent = spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense && s.IsTakenByEnemy(PlayerTeam)).Count;
		enemyDefensePercent /= spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense).Count;
		enemyLZPercent = 0f;
		foreach (LandingZone zone in Battlefield.landingZones.Values)
		{
			if (!zone.onlyVehicleCapture && zone.team == (int)EnemyTeam)
			{
				enemyLZPercent += 1f;
			}
		}
		// The numerator skips zones flagged onlyVehicleCapture, while the divisor counts every
		// zone.
		enemyLZPercent /= Battlefield.landingZones.Count;
		float reconThreshold = 0f;
		float defenseThreshold = 0f;
		float lzThreshold = 0f;
		if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
		{
			reconThreshold = 0.15f;
			defenseThreshold = 0.15f;
			lzThreshold = 0f;
		}
		else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
		{
			reconThreshold = 0.2f;
			defenseThreshold = 0.2f;
			lzThreshold = 0.2f;
		}
		else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
		{
			reconThreshold = 0.4f;
			defenseThreshold = 0.4f;
			lzThreshold = 0.3f;
		}
		int belowThresholds = 0;
		if (reconThreshold > enemyReconPercent)
		{
			belowThresholds++;
		}
		if (defenseThreshold > enemyDefensePercent)
		{
			belowThresholds++;
		}
		if (lzThreshold > enemyLZPercent)
		{
			belowThresholds++;
		}
		shouldEnemyPush = belowThresholds >= 3;
	}

	/// <summary>
	/// Refills missions first, then may queue one positive event: 30% by default, 20% on medium,
	/// 10% on hard and 5% on very hard. Exceptions are logged rather than passed on, so a failure
	/// here does not reach the caller.
	/// </summary>
	protected override void AfterMissionCompleted(SandboxMission mission)
	{
		try
		{
			LaunchMissions(missionLaunchTimeout);
			float bonusEventChance = 0.3f;
			if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
			{
				bonusEventChance = 0.2f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
			{
				bonusEventChance = 0.1f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
			{
				bonusEventChance = 0.05f;
			}
			if (Random.Range(0f, 1f) < bonusEventChance)
			{
				AddEventRequest(isPositive: true);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("COIN.AfterMissionCompleted caught: " + ex);
		}
	}

	/// <summary>
	/// Refills missions, then rolls for negative event requests: by default 1 roll at 50%, on
	/// medium 1–2 rolls at 75%, and on hard 2–3 rolls that each always succeed.
	/// </summary>
	protected override void AfterMissionFailed(SandboxMission mission)
	{
		try
		{
			LaunchMissions(missionLaunchTimeout);
			int minRolls = 1;
			int maxRolls = 1;
			float negativeEventChance = 0.5f;
			if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM)
			{
				negativeEventChance = 0.75f;
				minRolls = 1;
				maxRolls = 2;
			}
			else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_HARD)
			{
				negativeEventChance = 1f;
				minRolls = 2;
				maxRolls = 3;
			}
			else if (PlayerData.SandboxSettings.Difficulty == PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD)
			{
				negativeEventChance = 1f;
				minRolls = 2;
				maxRolls = 4;
			}
			// Random.Range with ints excludes the upper bound, hence the +1. On difficulty 4 there
			// are 2 to 4 rolls, each adding a negative event with probability negativeEventChance
			// (1.0 here, so always).
			int rolls = Random.Range(minRolls, maxRolls + 1);
			for (int i = 0; i < rolls; i++)
			{
				if (Random.Range(0f, 1f) <= negativeEventChance)
				{
					AddEventRequest(isPositive: false);
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("COIN.AfterMissionFailed caught: " + ex);
		}
	}

	/// <summary>
	/// Builds every possible mission from zone and spawn states and adds sequence follow-ups as
	/// critical candidates. When the player holds fewer than three zones, it also adds capture and
	/// clear missions to that critical list. It then picks up to `amount` missions. With a 35%
	/// chance (roll above 0.65), one critical candidate is taken first unless an equal mission is
	/// already running. Each remaining slot gets one pick attempt, and a rejected duplicate uses up
	/// its attempt, so fewer than `amount` missions can be returned.
	/// </summary>
	protected override List<SandboxMission> RandomizeMissions(int amount, bool unique = true, bool criticalTaskIfPossible = false)
	{
		List<SandboxMission> criticalCandidates = new List<SandboxMission>();
		List<SandboxMission> candidates = new List<SandboxMission>();
		int playerZoneCount = 0;
		foreach (LandingZone zone in Battlefield.landingZones.Values)
		{
			// Zones flagged onlyVehicleCapture take no part in missions. Team 0 counts as unowned,
			// and any other non-player team gets a clear mission.
			if (zone.onlyVehicleCapture)
			{
				continue;
			}
			if (zone.team != 0 && zone.team != (int)PlayerTeam)
			{
				candidates.Add(new MissionClearLZ(zone));
			}
			else if (zone.team == 0)
			{
				// The under-fire capture is offered only when no player helicopter is within 350
				// of the zone; the plain capture is always offered.
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, zone.transform.position, 350f).Count == 0)
				{
					candidates.Add(new MissionCaptureLZUnderFire(zone));
				}
				candidates.Add(new MissionCaptureLZ(zone));
			}
			else
			{
				if (zone.team != (int)PlayerTeam)
				{
					continue;
				}
				// This count of player zones drives the critical list below.
				playerZoneCount++;
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, zone.transform.position, 350f).Count == 0)
				{
					candidates.Add(new MissionClearAroundLZ(zone));
				}
				// Resupply is offered whenever the garrison is not at exactly 100 percent.
				if (zone.GetSoldierPercent() != 100)
				{
					candidates.Add(new MissionResupply(zone));
				}
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, zone.transform.position, 150f).Count == 0)
				{
					candidates.Add(new MissionEvacCasualties(zone));
				}
				if (!CargoSystem.IsAnyCargoDeployedNear(zone.transform.position, 100f))
				{
					candidates.Add(new MissionTransferCargo(zone));
				}
				if (!(zone is ConvoyZone))
				{
					continue;
				}
				// Convoy zones add route missions. An escort to a friendly convoy zone needs an
				// empty route, at least two free vehicle fortify positions there and no friendly
				// convoy already inbound. For each enemy convoy zone, a stop mission needs an
				// empty route towards this zone. A runaway mission needs an empty route the other
				// way plus two free enemy fortify positions.
				ConvoyZone convoyZone = (ConvoyZone)zone;
				foreach (ConvoyZone friendlyCZ in convoyZone.GetAllFriendlyCZs(true))
				{
					if (convoyZone.HasEmptyRouteTo(friendlyCZ, true) && Battlefield.GetAmountOfFreeVehicleFortifyPositions(friendlyCZ, PlayerTeam) >= 2 && !friendlyCZ.HasFriendlyConvoyInbound(true))
					{
						candidates.Add(new MissionEscortVehicleConvoy(zone, friendlyCZ));
					}
				}
				foreach (LandingZone enemyCZ in convoyZone.GetAllEnemyCZs(false, true))
				{
					if (enemyCZ is ConvoyZone && ((ConvoyZone)enemyCZ).HasEmptyRouteTo(convoyZone, true))
					{
						candidates.Add(new MissionStopSingleAttack(convoyZone, enemyCZ));
					}
					if (enemyCZ is ConvoyZone && convoyZone.HasEmptyRouteTo(enemyCZ, true) && Battlefield.GetAmountOfFreeVehicleFortifyPositions(enemyCZ, EnemyTeam) >= 2)
					{
						candidates.Add(new StopRunawayConvoy(convoyZone, enemyCZ));
					}
				}
			}
		}
		// Fewer than three player zones triggers the critical list: every unowned zone becomes a
		// capture and every enemy zone a clear, with no helicopter checks.
		int minPlayerZones = 3;
		if (playerZoneCount < minPlayerZones)
		{
			foreach (LandingZone zone in Battlefield.landingZones.Values)
			{
				if (!zone.onlyVehicleCapture)
				{
					if (zone.team != 0 && zone.team != (int)PlayerTeam)
					{
						criticalCandidates.Add(new MissionClearLZ(zone));
					}
					else if (zone.team == 0)
					{
						criticalCandidates.Add(new MissionCaptureLZ(zone));
					}
				}
			}
		}
		foreach (UnitSpawn spawn in spawns)
		{
			// An OnlyWhenTeamIs of 0 allows any player team. The attack is offered only while the
			// operation is empty and its target zone does not belong to the enemy.
			if (spawn is TankAttackOperation)
			{
				TankAttackOperation tankAttackOperation = (TankAttackOperation)spawn;
				if (tankAttackOperation.OnlyWhenTeamIs != 0 && tankAttackOperation.OnlyWhenTeamIs != (int)PlayerTeam)
				{
					continue;
				}
				if (tankAttackOperation.IsEmpty() && tankAttackOperation.towardsLZ.team != (int)EnemyTeam)
				{
					candidates.Add(new StopTankAttack(tankAttackOperation));
				}
			}
			// Only the first matching operation flag counts. Most flags require the operation to
			// be empty. A temporary-LZ operation offers establish when empty, and reinforce plus
			// evacuate otherwise. Naval landings use IsLandingEmpty with the same
			// OnlyWhenPlayerTeamIs rule.
			if (spawn is KillOrRescueOperation)
			{
				KillOrRescueOperation op = (KillOrRescueOperation)spawn;
				if (op.KillInfantryOp && op.IsEmpty())
				{
					candidates.Add(new MissionDestroyInfantryBuildup(op));
				}
				else if (op.KillVehiclesOp && op.IsEmpty())
				{
					candidates.Add(new MissionDestroyVehicleBuildup(op));
				}
				else if (op.PatrolRescueOp && op.IsEmpty())
				{
					candidates.Add(new MissionRescuePatrol(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
				}
				else if (op.PilotRescueOp && op.IsEmpty())
				{
					candidates.Add(new MissionRescueDownedPilots(op));
				}
				else if (op.DriverRescueOp && op.IsEmpty())
				{
					candidates.Add(new MissionRescueVehicleConvoy(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
				}
				else if (op.TemporaryLZOp)
				{
					if (op.IsEmpty())
					{
						candidates.Add(new MissionEstablishTemporaryLZ(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
					}
					else
					{
						candidates.Add(new MissionReinforceTemporaryLZ(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
						candidates.Add(new MissionEvacuateTemporaryLZ(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
					}
				}
				else if (op.PreventLandingOp && op.IsLandingEmpty())
				{
					if (op.OnlyWhenPlayerTeamIs == 0 || op.OnlyWhenPlayerTeamIs == (int)PlayerTeam)
					{
						candidates.Add(new PreventNavalLanding(op));
					}
				}
				else if (op.SupportLandingOp && op.IsLandingEmpty() && (op.OnlyWhenPlayerTeamIs == 0 || op.OnlyWhenPlayerTeamIs == (int)PlayerTeam))
				{
					candidates.Add(new SupportNavalLanding(op));
				}
			}
			else if (spawn.IsTakenByEnemy(PlayerTeam))
			{
				if (spawn is VehicleOutpost)
				{
					candidates.Add(new MissionDestroyVehicles(spawn));
					candidates.Add(new MissionReconVehicleOutpost((VehicleOutpost)spawn));
					VehicleOutpost vehicleOutpost = (VehicleOutpost)spawn;
					if (vehicleOutpost.IsAttackOutpost())
					{
						// An attack outpost is a target while its convoy is still before halfway
						// or not moving; any other outpost only while a convoy is on the move.
						if (vehicleOutpost.HasConvoyBeforeHalfway() || !vehicleOutpost.HasConvoyOnTheMove())
						{
							candidates.Add(new MissionDestroyAttackFromOutpost((VehicleOutpost)spawn));
						}
					}
					else if (vehicleOutpost.HasConvoyOnTheMove())
					{
						candidates.Add(new MissionDestroyAttackFromOutpost((VehicleOutpost)spawn));
					}
				}
				else if (spawn is InfantryUnitSpawn)
				{
					candidates.Add(new ReconEnemyInfantryPost((InfantryUnitSpawn)spawn, EnemyTeam));
					candidates.Add(new MissionSearchAndDestroyInfantry(spawn));
				}
			}
			else if (spawn.IsEmpty())
			{
				if (spawn is InfantryUnitSpawn)
				{
					LandingZone nearbyLZ = Battlefield.GetLandingZoneCloseBy(spawn.transform.position, PlayerTeam);
					if (nearbyLZ != null)
					{
						candidates.Add(new InfiltrateReconGroup((InfantryUnitSpawn)spawn, nearbyLZ));
					}
					else
					{
						candidates.Add(new MissionExfilUnderFire(spawn, PlayerTeam));
					}
				}
			}
			else if (spawn is InfantryUnitSpawn)
			{
				LandingZone nearbyLZ = Battlefield.GetLandingZoneCloseBy(spawn.transform.position, PlayerTeam);
				if (nearbyLZ != null)
				{
					candidates.Add(new MissionExfilUnderFireToLZ(spawn, PlayerTeam, nearbyLZ));
				}
				else
				{
					candidates.Add(new MissionExfilUnderFire(spawn, PlayerTeam));
				}
			}
		}
		Debug.Log("Total mission candidates = " + candidates.Count + " critical candidates = " + criticalCandidates.Count);
		// One sample per MissionType. In unique mode a type is drawn first, so each type has the
		// same chance however many candidates it has.
		List<SandboxMission> typeSamples = new List<SandboxMission>();
		foreach (SandboxMission item in candidates)
		{
			if (!typeSamples.Exists((SandboxMission t) => t.MissionType == item.MissionType))
			{
				typeSamples.Add(item);
			}
		}
		List<SandboxMission> chosen = new List<SandboxMission>();
		// Follow-ups are appended to the critical list, so they share its 35% chance. They also
		// stay in `candidates` for the normal draw.
		criticalCandidates.AddRange(PickMissionsForSequence(candidates));
		if (criticalCandidates.Count > 0 && UnityEngine.Random.Range(0f, 1f) > 0.65f)
		{
			SandboxMission criticalMission = criticalCandidates.Random();
			if (!currentMissions.Exists((SandboxMission m) => m.IsEqual(criticalMission)))
			{
				Debug.Log("COIN Master: choosing at least one critical mission: " + criticalMission.GetTaskString());
				chosen.Add(criticalMission);
			}
			else
			{
				Debug.Log("COIN Master: critical mission could not be added, because same mission is already in play");
			}
		}
		for (int attempt = 0, openSlots = amount - chosen.Count; attempt < openSlots; attempt++)
		{
			if (candidates.Count == 0 || typeSamples.Count == 0)
			{
				Debug.Log("No candidates (" + candidates.Count + ") or no unique candidates (" + typeSamples.Count + ") left!");
				break;
			}
			// Unique mode draws a random type, then a random candidate of that type. A type with
			// no candidates left is dropped. A duplicate of a running or chosen mission is removed
			// from candidates, but its type stays. A success removes the type, so each type
			// appears at most once per call.
			if (unique)
			{
				SandboxMission typeSample = typeSamples.Random();
				if (!candidates.Exists((SandboxMission c) => c.MissionType == typeSample.MissionType))
				{
					typeSamples.Remove(typeSample);
					continue;
				}
				SandboxMission candidateOfType = candidates.FindAll((SandboxMission m) => m.MissionType == typeSample.MissionType).Random();
				if (currentMissions.Exists((SandboxMission m) => m.IsEqual(candidateOfType)) || chosen.Exists((SandboxMission m) => m.IsEqual(candidateOfType)))
				{
					candidates.Remove(candidateOfType);
					continue;
				}
				chosen.Add(candidateOfType);
				candidates.Remove(candidateOfType);
				typeSamples.Remove(typeSample);
				continue;
			}
			// Non-unique mode draws straight from candidates, so types with many candidates are
			// more likely to be picked.
			SandboxMission candidate = candidates.Random();
			if (currentMissions.Exists((SandboxMission m) => m.IsEqual(candidate)) || chosen.Exists((SandboxMission m) => m.IsEqual(candidate)))
			{
				candidates.Remove(candidate);
			}
			else
			{
				chosen.Add(candidate);
				candidates.Remove(candidate);
			}
		}
		return chosen;
	}

	/// <summary>
	/// Chains follow-up missions from missionHistory. A candidate can be added more than once if
	/// several history entries match it. historyIndex is the position in the history, so exfil follow-ups to
	/// InfiltrateReconGroup are considered only from the third history entry on.
	/// </summary>
	private List<SandboxMission> PickMissionsForSequence(List<SandboxMission> availableCandidates)
	{
		List<SandboxMission> list = new List<SandboxMission>();
		int historyIndex = 0;
		foreach (SandboxMission item in missionHistory)
		{
			if (item is MissionClearAroundLZ)
			{
				MissionClearAroundLZ mca = (MissionClearAroundLZ)item;
				// Find returns only the first match, so each rule adds at most one follow-up per
				// history entry.
				SandboxMission evacMission = availableCandidates.Find((SandboxMission cand) => cand is MissionEvacuateInfantry && ((MissionEvacCasualties)cand).landingZone == mca.landingZone);
				if (evacMission != null)
				{
					list.Add(evacMission);
				}
			}
			if (item is MissionCaptureLZ)
			{
				MissionCaptureLZ mclz = (MissionCaptureLZ)item;
				SandboxMission escortMission = availableCandidates.Find((SandboxMission cand) => cand is MissionEscortVehicleConvoy && ((MissionEscortVehicleConvoy)cand).convoyTo == mclz.landingZone);
				if (escortMission != null)
				{
					list.Add(escortMission);
				}
				SandboxMission cargoMission = availableCandidates.Find((SandboxMission cand) => cand is MissionTransferCargo && ((MissionTransferCargo)cand).placeNear == mclz.landingZone);
				if (cargoMission != null)
				{
					list.Add(cargoMission);
				}
				// Distance is measured on the XZ plane, ignoring height; any recon location within
				// 1200 of the captured zone qualifies.
				SandboxMission reconMission = availableCandidates.Find((SandboxMission cand) => cand is ReconEnemyInfantryPost && ((ReconEnemyInfantryPost)cand).around.Exists((Vector3 loc) => Vector2.Distance(loc.GetXZ(), mclz.landingZone.transform.position.GetXZ()) < 1200f));
				if (reconMission != null)
				{
					list.Add(reconMission);
				}
			}
			if (item is MissionTransferCargo)
			{
				MissionTransferCargo mtc = (MissionTransferCargo)item;
				SandboxMission escortMission = availableCandidates.Find((SandboxMission cand) => cand is MissionEscortVehicleConvoy && ((MissionEscortVehicleConvoy)cand).convoyFrom == mtc.placeNear);
				if (escortMission != null)
				{
					list.Add(escortMission);
				}
			}
			if (item is MissionReconVehicleOutpost)
			{
				MissionReconVehicleOutpost mrvo = (MissionReconVehicleOutpost)item;
				SandboxMission attackMission = availableCandidates.Find((SandboxMission cand) => cand is MissionDestroyAttackFromOutpost && ((MissionDestroyAttackFromOutpost)cand).outpost == mrvo.outpost);
				if (attackMission != null)
				{
					list.Add(attackMission);
				}
				SandboxMission destroyMission = availableCandidates.Find((SandboxMission cand) => cand is MissionDestroyVehicles && ((MissionDestroyVehicles)cand).where == mrvo.outpost);
				if (destroyMission != null)
				{
					list.Add(destroyMission);
				}
			}
			if (item is MissionClearLZ)
			{
				MissionClearLZ mcl = (MissionClearLZ)item;
				SandboxMission captureUnderFireMission = availableCandidates.Find((SandboxMission cand) => cand is MissionCaptureLZUnderFire && ((MissionCaptureLZUnderFire)cand).landingZone == mcl.landingZone);
				if (captureUnderFireMission != null)
				{
					list.Add(captureUnderFireMission);
				}
				SandboxMission captureMission = availableCandidates.Find((SandboxMission cand) => cand is MissionCaptureLZ && ((MissionCaptureLZ)cand).landingZone == mcl.landingZone);
				if (captureMission != null)
				{
					list.Add(captureMission);
				}
			}
			if (item is ReconEnemyInfantryPost)
			{
				ReconEnemyInfantryPost mrep = (ReconEnemyInfantryPost)item;
				SandboxMission searchMission = availableCandidates.Find((SandboxMission cand) => cand is MissionSearchAndDestroyInfantry && ((MissionSearchAndDestroyInfantry)cand).around == mrep.around);
				if (searchMission != null)
				{
					list.Add(searchMission);
				}
			}
			if (item is MissionSearchAndDestroyInfantry)
			{
				MissionSearchAndDestroyInfantry msadi = (MissionSearchAndDestroyInfantry)item;
				SandboxMission infiltrateMission = availableCandidates.Find((SandboxMission cand) => cand is InfiltrateReconGroup && msadi.around.Exists((Vector3 pos) => pos == ((InfiltrateReconGroup)cand).around));
				if (infiltrateMission != null)
				{
					list.Add(infiltrateMission);
				}
			}
			if (item is InfiltrateReconGroup && historyIndex >= 2)
			{
				InfiltrateReconGroup mird = (InfiltrateReconGroup)item;
				SandboxMission exfilToLZMission = availableCandidates.Find((SandboxMission cand) => cand is MissionExfilUnderFireToLZ && ((MissionExfilUnderFireToLZ)cand).around == mird.around);
				if (exfilToLZMission != null)
				{
					list.Add(exfilToLZMission);
				}
				SandboxMission exfilMission = availableCandidates.Find((SandboxMission cand) => cand is MissionExfilUnderFire && ((MissionExfilUnderFire)cand).around == mird.around);
				if (exfilMission != null)
				{
					list.Add(exfilMission);
				}
			}
			historyIndex++;
		}
		return list;
	}

	/// <summary>
	/// Dispatches on `positiveEvents`, passing `amount` and `unique` through.
	/// </summary>
	protected override List<SandboxEvent> RandomizeEvents(int amount, bool positiveEvents, bool unique = true)
	{
		if (positiveEvents)
		{
			return GeneratePositiveEvents(amount, unique);
		}
		return GenerateNegativeEvents(amount, unique);
	}

	/// <summary>
	/// Collects every possible enemy-side event from outposts, defence posts and zones, then picks
	/// up to `amount` of them with at most one event per SandboxEventId. The result can be shorter
	/// than `amount` when fewer event types exist.
	/// </summary>
	private List<SandboxEvent> GenerateNegativeEvents(int amount, bool unique)
	{
		List<SandboxEvent> events = new List<SandboxEvent>();
		List<UnitSpawn> outposts = spawns.FindAll((UnitSpawn s) => s is VehicleOutpost);
		if (outposts != null && outposts.Count > 0)
		{
			foreach (VehicleOutpost outpost in outposts)
			{
				bool isEmpty = outpost.IsEmpty();
				// A stocked enemy-held outpost launches an attack or a patrol only when no convoy
				// is already moving. An empty outpost without NoAutoSpawn can be re-established.
				if (!isEmpty && outpost.IsTakenByEnemy(PlayerTeam))
				{
					if (outpost.IsAttackOutpost())
					{
						if (!outpost.HasConvoyOnTheMove())
						{
							events.Add(new AttackFromOutpost(outpost, outpost.GetConnectedLandingZone()));
						}
					}
					else if (!outpost.HasConvoyOnTheMove())
					{
						events.Add(new PatrolFromOutpost(outpost));
					}
				}
				else if (isEmpty && !outpost.NoAutoSpawn)
				{
					events.Add(new EstablishAttackOutpost(outpost));
				}
			}
		}
		List<UnitSpawn> emptyPosts = spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense && s.IsEmpty());
		if (emptyPosts.Count > 0)
		{
			// The sort direction depends on PlayerTeam, so the first entry is the line nearest the
			// end the enemy seeded from in InitializePostDefenses; that is the highest line when
			// the player is TeamA. Only empty posts on that one line become capture events.
			if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
			{
				emptyPosts.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
			}
			else
			{
				emptyPosts.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
			}
			int currentLineEnemy = emptyPosts[0].postLineForTeam1;
			foreach (UnitSpawn post in emptyPosts.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLineEnemy))
			{
				events.Add(new CaptureDefensePost(post));
			}
		}
		// Player-held posts use the same ordering, so only the player's posts on the line nearest
		// the enemy end become destruction targets.
		List<UnitSpawn> playerPosts = spawns.FindAll(IsPlayerHeldDefensePost);
		if (playerPosts.Count > 0)
		{
			if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
			{
				playerPosts.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
			}
			else
			{
				playerPosts.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
			}
			int currentLineFriendly = playerPosts[0].postLineForTeam1;
			foreach (UnitSpawn post in playerPosts.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLineFriendly))
			{
				events.Add(new DestroyDefensePost(post));
			}
		}
		foreach (LandingZone zone in Battlefield.landingZones.Values)
		{
			if (zone.onlyVehicleCapture)
			{
				continue;
			}
			// Unowned zones can be covered, and captured when no player helicopter is within 600.
			// Player zones can be ambushed. Other zones are covered, and reinforced when under
			// strength with no player helicopter within 500.
			if (zone.team == 0)
			{
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, zone.transform.position, 600f).Count == 0)
				{
					events.Add(new CaptureLandingZone(zone));
				}
				events.Add(new CoverLandingZone(zone));
			}
			else if (zone.team == (int)PlayerTeam)
			{
				events.Add(new AmbushLandingZone(zone));
			}
			else
			{
				events.Add(new CoverLandingZone(zone));
				if (zone.GetSoldierPercent() < 100 && Battlefield.GetHelicoptersInRange(PlayerTeam, zone.transform.position, 500f).Count == 0)
				{
					events.Add(new ReinforceLandingZone(zone));
				}
			}
		}
		List<SandboxEvent> typeSamples = new List<SandboxEvent>();
		foreach (SandboxEvent candidate in events)
		{
			SandboxEvent sandevent = candidate;
			if (!typeSamples.Exists((SandboxEvent t) => t.SandboxEventId == sandevent.SandboxEventId))
			{
				typeSamples.Add(sandevent);
			}
		}
		List<SandboxEvent> chosen = new List<SandboxEvent>();
		// Each pass picks a random type, then a random event of that type, and drops the type.
		// Each SandboxEventId therefore appears at most once, and the loop ends after `amount`
		// picks or when types run out. `unique` does not change this.
		while (chosen.Count < amount && events.Count > 0 && typeSamples.Count > 0)
		{
			SandboxEvent randomUniqueEvent = typeSamples.Random();
			SandboxEvent picked = events.FindAll((SandboxEvent e) => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
			chosen.Add(picked);
			typeSamples.Remove(randomUniqueEvent);
			events.Remove(picked);
		}
		return chosen;
	}

	/// <summary>
	/// Builds player-side events. Empty posts on the line nearest the enemy end get capture events,
	/// and each player zone gets cover. A reinforced convoy zone can send vehicle reinforcement to
	/// each friendly convoy zone that is not reinforced and has an empty route. Selection works as
	/// in GenerateNegativeEvents.
	/// </summary>
	private List<SandboxEvent> GeneratePositiveEvents(int amount, bool unique)
	{
		List<SandboxEvent> events = new List<SandboxEvent>();
		List<UnitSpawn> emptyPosts = spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense && s.IsEmpty());
		if (emptyPosts.Count > 0)
		{
			if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
			{
				emptyPosts.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
			}
			else
			{
				emptyPosts.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
			}
			int currentLineEnemy = emptyPosts[0].postLineForTeam1;
			foreach (UnitSpawn post in emptyPosts.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLineEnemy))
			{
				events.Add(new CaptureDefensePost(post));
			}
		}
		foreach (LandingZone zone in Battlefield.landingZones.Values)
		{
			// Only zones owned by the player's team pass, and vehicle-capture-only zones are
			// skipped.
			if (zone.onlyVehicleCapture || zone.team == 0 || zone.team != (int)PlayerTeam)
			{
				continue;
			}
			events.Add(new CoverLandingZone(zone));
			if (!(zone is ConvoyZone))
			{
				continue;
			}
			ConvoyZone convoyZone = zone as ConvoyZone;
			if (convoyZone.IsReinforcedWithVehicles())
			{
				foreach (ConvoyZone friendlyCZ in convoyZone.GetAllFriendlyCZs(false))
				{
					if (convoyZone.HasEmptyRouteTo(friendlyCZ, true) && !friendlyCZ.IsReinforcedWithVehicles())
					{
						events.Add(new VehicleConvoyReinforcement(convoyZone, friendlyCZ));
					}
				}
			}
		}
		List<SandboxEvent> typeSamples = new List<SandboxEvent>();
		foreach (SandboxEvent candidate in events)
		{
			SandboxEvent sandevent = candidate;
			if (!typeSamples.Exists((SandboxEvent t) => t.SandboxEventId == sandevent.SandboxEventId))
			{
				typeSamples.Add(sandevent);
			}
		}
		List<SandboxEvent> chosen = new List<SandboxEvent>();
		while (chosen.Count < amount && events.Count > 0 && typeSamples.Count > 0)
		{
			SandboxEvent randomUniqueEvent = typeSamples.Random();
			SandboxEvent picked = events.FindAll((SandboxEvent e) => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
			chosen.Add(picked);
			typeSamples.Remove(randomUniqueEvent);
			events.Remove(picked);
		}
		return chosen;
	}

	/// <summary>
	/// A post counts as player-held when IsTakenByEnemy(EnemyTeam) is true, that is, when it is
	/// held by a team hostile to the enemy.
	/// </summary>
	private bool IsPlayerHeldDefensePost(UnitSpawn s)
	{
		return s is InfantryUnitSpawn && s.postDefense && s.IsTakenByEnemy(EnemyTeam);
	}
}
