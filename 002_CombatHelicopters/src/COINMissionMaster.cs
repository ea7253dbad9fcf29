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

public class COINMissionMaster : SandboxMissionMaster
{
	[global::System.Serializable]
	public class COINMissionSettings
	{
		public SideComposition whenTeam1;

		public SideComposition whenTeam2;
	}

	[global::System.Serializable]
	[SkipRename]
	public class SideComposition
	{
		public List<GameObject> downedHeloEntities;

		public List<GameObject> destroyedPatrolEntities;

		public VehicleComposition enemyVehicles;

		public VehicleComposition friendlyVehicles;
	}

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
		/// Returns an empty string when there is no light vehicle. The convoy builders below test
		/// for that empty string to fall back to a mixed convoy.
		/// </summary>
		public string GetRandomLightVehicleName()
		{
			if (light.Count > 0)
			{
				return light.Random().name;
			}
			return "";
		}

		public string GetRandomUnarmedVehicle()
		{
			if (unarmed.Count > 0)
			{
				return unarmed.Random().name;
			}
			return "";
		}

		/// <summary>
		/// Returns prefab names rather than objects, and always exactly `amount` of them. The order
		/// is the order drawn.
		/// </summary>
		public List<string> GetVehicleComp(int amount, float heavyChance, float aaChance, float lightChance, float unarmedChance = 0f)
		{
			// An empty heavy list hands its share to light, so a side with no heavy vehicles gets
			// more light ones instead. Empty anti-air, light or unarmed lists just lose their
			// share and the other kinds are scaled up through the total.
			if (heavy == null || heavy.Count == 0)
			{
				lightChance += heavyChance;
				heavyChance = 0f;
			}
			// If every list is empty, num4 is 0, every roll is 0 and falls into the unarmed
			// branch, which picks from an empty list. Callers are expected to configure at least
			// one kind.
			if (antiair == null || antiair.Count == 0)
			{
				aaChance = 0f;
			}
			if (light == null || light.Count == 0)
			{
				// Light is zeroed after taking heavy's share, so with no heavy and no light both
				// shares are dropped.
				lightChance = 0f;
			}
			if (unarmed == null || unarmed.Count == 0)
			{
				unarmedChance = 0f;
			}
			float num = heavyChance;
			float num2 = num + aaChance;
			float num3 = num2 + lightChance;
			float num4 = num3 + unarmedChance;
			List<string> list = new List<string>(amount);
			for (int i = 0; i < amount; i++)
			{
				// Draws one point on the cumulative scale: [0,num) heavy, [num,num2) anti-air,
				// [num2,num3) light, rest unarmed. With 0.2/0.3/0.3/0.2 a roll of 0.45 lands in
				// anti-air (0.2 to 0.5). The weights need not sum to 1, since the roll spans their
				// total.
				float num5 = Random.Range(0f, num4);
				if (num5 < num)
				{
					list.Add(heavy.Random().name);
				}
				else if (num5 < num2)
				{
					list.Add(antiair.Random().name);
				}
				else if (num5 < num3)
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

	public COINMissionSettings missionSettings;

	private ObscuredFloat missionLaunchTimeout = 15f;

	private float nextTaskUpdate = 1f;

	private float nextMissionCheck = 1f;

	private float missionCheckInterval = 2f;

	private float nextNegativeEvent = -1f;

	private int EvacMissionWeight = 5;

	private float nextPlannedAttack;

	private float nextPlannedEvent;

	private float negativeEventsPlanned;

	private float positiveEventsPlanned;

	private float enemyReconPercent;

	private float enemyDefensePercent;

	private float enemyLZPercent;

	private bool shouldEnemyPush;

	private const int WEIGHT_DEFENSIVE = 1;

	private const int WEIGHT_OFFENSIVE = 2;

	private const int LZ_WEIGHT = 3;

	private const int TRANSPORT_WEIGHT = 4;

	private const int RECON_WEIGHT = 5;

	public override float LZSurroundRadius => 120f;

	protected override int GetMissionSpecificSoldierVariant(int type, global::CombatHelicopters.Common.EnhancedNationTeam team)
	{
		if (JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadedMapName == "map_khost")
		{
			if (team != PlayerTeam)
			{
				switch (type)
				{
				case 5:
					return 4;
				case 4:
				case 2:
					return 2;
				case 1:
					return 2;
				case 0:
					return 2;
				}
			}
			else if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA && type == 4)
			{
				return 3;
			}
		}
		else if (JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadedMapName == "map_fznamznon" && team == CombatHelicopters.Common.EnhancedNationTeam.TeamB && type == 4)
		{
			return 4;
		}
		return base.GetMissionSpecificSoldierVariant(type, team);
	}

	protected override VehicleComposition GetVehicleComposition(CombatHelicopters.Common.EnhancedNationTeam side)
	{
		if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
		{
			return missionSettings.whenTeam1.enemyVehicles;
		}
		return missionSettings.whenTeam2.enemyVehicles;
	}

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

	protected override GameObject GetDownedHeloPrefab()
	{
		return GetSideComposition().downedHeloEntities.Random();
	}

	protected override GameObject GetDestroyedPatrolVehiclePrefab()
	{
		return GetSideComposition().destroyedPatrolEntities.Random();
	}

	public override bool IsEvacuationLocation(LandingZone lz)
	{
		return currentMissions.Exists((SandboxMission mission) => mission is IMissionWithLandingZoneEvac && ((IMissionWithLandingZoneEvac)mission).IsEvacuationLocation(lz));
	}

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

	public override bool IsEarlyNonObjectiveWinAllowed()
	{
		return false;
	}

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

	private SideComposition GetSideComposition()
	{
		if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
		{
			return missionSettings.whenTeam1;
		}
		return missionSettings.whenTeam2;
	}

	private void Start()
	{
		Instance = this;
		currentMissions = new List<SandboxMission>();
		ParseUnitSpawns();
		StartCoroutine(TryInitializeSandbox(6));
	}

	protected override void InitializeSandbox()
	{
		_ = Setting;
		int count = Battlefield.landingZones.Count;
		float num = 1f;
		if (PlayerData.SandboxDifficulty == 2)
		{
			num = 0.7f;
		}
		else if (PlayerData.SandboxDifficulty == 3)
		{
			num = 0.5f;
		}
		else if (PlayerData.SandboxDifficulty == 4)
		{
			num = 0.3f;
		}
		// The fraction of landing zones kept for the player shrinks with difficulty: 1.0, 0.7, 0.5
		// or 0.3. With 10 zones on difficulty 3, 5 are prepared as friendly and 5 are left alone.
		// The cast truncates, so 7 zones at 0.3 gives 2.
		int num2 = (int)(num * (float)count);
		List<LandingZone> list = new List<LandingZone>(Battlefield.landingZones.Values);
		List<LandingZone> list2 = new List<LandingZone>();
		// Removes random zones until exactly num2 remain. The zones that remain in `list` are the
		// friendly ones, and `list2` holds the rest.
		while (list.Count > num2)
		{
			LandingZone landingZone = list.Random();
			list.Remove(landingZone);
			list2.Add(landingZone);
		}
		foreach (LandingZone item in list)
		{
			PrepareLZ(item, PlayerTeam, true);
		}
		// Relations are refreshed after the friendly caps are set, because the team checks below
		// read `value.team`.
		Battlefield.UpdateLandingZoneRelations();
		List<UnitSpawn> list3 = new List<UnitSpawn>();
		List<UnitSpawn> list4 = new List<UnitSpawn>();
		foreach (LandingZone value in Battlefield.landingZones.Values)
		{
			if (value.team == 1)
			{
				list3.AddRange(spawns.FindAll((UnitSpawn s) => s.linkedLZ.Contains(value)));
			}
			else if (value.team == 2)
			{
				list4.AddRange(spawns.FindAll((UnitSpawn s) => s.linkedLZ.Contains(value)));
			}
			if (value is ConvoyZone)
			{
				((ConvoyZone)value).controlled = true;
			}
		}
		float num3 = 0.6f;
		if (PlayerData.SandboxDifficulty == 2)
		{
			num3 = 0.45f;
		}
		else if (PlayerData.SandboxDifficulty == 3)
		{
			num3 = 0.3f;
		}
		else if (PlayerData.SandboxDifficulty == 4)
		{
			num3 = 0.1f;
		}
		float num4 = 0.25f;
		float num5 = 0f;
		if (PlayerData.SandboxDifficulty == 2)
		{
			num5 = 0.4f;
			num4 = 0.3f;
		}
		else if (PlayerData.SandboxDifficulty == 3)
		{
			num5 = 0.6f;
			num4 = 0.5f;
		}
		else if (PlayerData.SandboxDifficulty == 4)
		{
			num5 = 0.8f;
			num4 = 0.7f;
		}
		int num6 = spawns.FindAll((UnitSpawn post) => post.postDefense).Count;
		int count2 = spawns.FindAll((UnitSpawn post) => post is VehicleOutpost).Count;
		// Counts of posts to seed. Friendly posts take num3 of all defence posts, enemy posts take
		// num5 and recon outposts take num4 of vehicle outposts. With 20 posts on difficulty 4
		// that is 2 friendly and 16 enemy.
		int num7 = (int)(num3 * (float)num6);
		int num8 = (int)(num5 * (float)num6);
		int num9 = (int)(num4 * (float)count2);
		// The two sides must not ask for more posts than exist. Enemy posts take priority, and the
		// friendly count shrinks to what is left, never below 0.
		if (num7 + num8 > num6)
		{
			num7 = Mathf.Max(0, num6 - num8);
		}
		Debug.LogFormat("Spawning friendPosts: {0}, enemyPosts: {1}, enemyRecon: {2}", num7, num8, num9);
		// InitializePostDefenses fills the team-1 lines first, so the counts are swapped when the
		// player is not TeamA. This keeps the player's count going to the player's side.
		InitializePostDefenses(spawns, (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA) ? num7 : num8, (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA) ? num8 : num7);
		InitializeReconPosts(spawns, num9, EnemyTeam);
		Debug.Log("Initialized COIN with difficulty = " + PlayerData.SandboxSettings.Difficulty);
		LaunchMissions(missionLaunchTimeout);
	}

	protected void InitializeReconPosts(List<UnitSpawn> candidates, int amount, global::CombatHelicopters.Common.EnhancedNationTeam team)
	{
		// Only outposts that are not enemy-only and, for vehicle outposts, not NoAutoSpawn are
		// eligible. Each candidate is drawn at most once.
		List<UnitSpawn> list = candidates.FindAll((UnitSpawn s) => s is VehicleOutpost || s is InfantryOutpost);
		list.RemoveAll((UnitSpawn c) => c.onlyForEnemyTeam);
		list.RemoveAll((UnitSpawn c) => c is VehicleOutpost && ((VehicleOutpost)c).NoAutoSpawn);
		int num = 0;
		while (num < amount && list.Count > 0)
		{
			UnitSpawn unitSpawn = list.Random();
			list.Remove(unitSpawn);
			if (unitSpawn is VehicleOutpost)
			{
				VehicleOutpost vehicleOutpost = (VehicleOutpost)unitSpawn;
				if (vehicleOutpost.IsEmpty())
				{
					vehicleOutpost.ProduceVehicles(CreateEnemyOutpostVehicles(), team);
					// Only a vehicle outpost that was empty and got vehicles counts toward
					// `amount`. Infantry outposts are drawn and discarded without counting, so the
					// loop may use up the list before reaching `amount`.
					num++;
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
		// Ascending by postLineForTeam1, so team 1 takes posts from the lowest line outward and
		// always picks randomly within the current lowest line.
		list.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
		int i = 0;
		int num;
		// A non-infantry post is removed but does not advance the counter. The loop still ends,
		// because every pass removes one candidate.
		for (; i < amount1 && list.Count > 0; i = num)
		{
			int currentLine = list[0].postLineForTeam1;
			UnitSpawn unitSpawn = list.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLine).Random();
			list.Remove(unitSpawn);
			if (unitSpawn is InfantryUnitSpawn)
			{
				SpawnInfantryAround(unitSpawn.transform.position, unitSpawn.radius, CombatHelicopters.Common.EnhancedNationTeam.TeamA);
				num = i + 1;
				continue;
			}
			num = i;
		}
		// The remaining posts are re-sorted descending so team 2 fills from the opposite end of
		// the lines. Posts team 1 already took were removed, so the sides never share a post.
		list.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
		int j = 0;
		int num2;
		for (; j < amount2 && list.Count > 0; j = num2)
		{
			int currentLine2 = list[0].postLineForTeam1;
			UnitSpawn unitSpawn2 = list.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLine2).Random();
			list.Remove(unitSpawn2);
			if (unitSpawn2 is InfantryUnitSpawn)
			{
				SpawnInfantryAround(unitSpawn2.transform.position, unitSpawn2.radius, CombatHelicopters.Common.EnhancedNationTeam.TeamB);
				num2 = j + 1;
				continue;
			}
			num2 = j;
		}
		// i and j are the number of infantry posts actually taken, which may be below the
		// requested amounts.
		Debug.LogFormat("InitializePostDefenses: team 1 took {0} posts, team 2 took {1} posts", i, j);
	}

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

	public override void SpawnOneConvoyFromOutpost(VehicleOutpost outpost, global::CombatHelicopters.Common.EnhancedNationTeam team, LandingZone towardsLZ = null)
	{
		List<string> vehicles = CreateOutpostConvoy();
		outpost.SpawnOneConvoyFromOutpost(vehicles, team, towardsLZ);
	}

	public override void CaptureOutpost(VehicleOutpost vehicleOutpost, global::CombatHelicopters.Common.EnhancedNationTeam byTeam)
	{
		vehicleOutpost.ProduceVehicles(CreateOutpostVehicles(byTeam), byTeam);
	}

	private List<string> CreateOutpostVehicles(global::CombatHelicopters.Common.EnhancedNationTeam team)
	{
		VehicleComposition vehicleComposition = ((team == PlayerTeam) ? GetSideComposition().friendlyVehicles : GetSideComposition().enemyVehicles);
		if (PlayerData.SandboxDifficulty == 4)
		{
			// Random.Range with ints excludes the upper bound, so this gives 4 to 7 vehicles. The
			// smaller ranges below give 3 to 6, 2 to 5 and 2 to 3.
			int amount = Random.Range(4, 8);
			return vehicleComposition.GetVehicleComp(amount, 0.4f, 0.4f, 0.2f);
		}
		if (PlayerData.SandboxDifficulty == 3)
		{
			int amount2 = Random.Range(3, 7);
			return vehicleComposition.GetVehicleComp(amount2, 0.4f, 0.3f, 0.3f);
		}
		if (PlayerData.SandboxDifficulty == 2)
		{
			int amount3 = Random.Range(2, 6);
			return vehicleComposition.GetVehicleComp(amount3, 0.3f, 0.3f, 0.3f, 0.1f);
		}
		int amount4 = Random.Range(2, 4);
		return vehicleComposition.GetVehicleComp(amount4, 0.2f, 0.3f, 0.3f, 0.2f);
	}

	private List<string> CreateEnemyOutpostVehicles()
	{
		return CreateOutpostVehicles(EnemyTeam);
	}

	/// <summary>
	/// ofSize 0 means use the difficulty default of 6, 5, 4 or 3 vehicles.
	/// </summary>
	public List<string> CreateOutpostConvoy(int ofSize = 0)
	{
		if (PlayerData.SandboxDifficulty == 4)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 6 : ofSize, 0.4f, 0.4f, 0.2f);
		}
		if (PlayerData.SandboxDifficulty == 3)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 5 : ofSize, 0.3f, 0.3f, 0.4f);
		}
		if (PlayerData.SandboxDifficulty == 2)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 4 : ofSize, 0.2f, 0.2f, 0.6f);
		}
		return GetSideComposition().enemyVehicles.GetVehicleComp((ofSize == 0) ? 3 : ofSize, 0.1f, 0.2f, 0.7f);
	}

	public List<string> CreateLandingDefenseVehicles(int ofSize)
	{
		if (PlayerData.SandboxDifficulty == 4)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.3f, 0.3f, 0.4f);
		}
		if (PlayerData.SandboxDifficulty == 3)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.25f, 0.2f, 0.55f);
		}
		if (PlayerData.SandboxDifficulty == 2)
		{
			return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.1f, 0.2f, 0.7f);
		}
		return GetSideComposition().enemyVehicles.GetVehicleComp(ofSize, 0.1f, 0.1f, 0.8f);
	}

	public List<string> CreateFriendlyConvoyVehicles(int vehicleAmount)
	{
		if (PlayerData.SandboxDifficulty == 4)
		{
			return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.4f, 0.4f, 0.2f);
		}
		if (PlayerData.SandboxDifficulty == 3)
		{
			return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.3f, 0.3f, 0.4f);
		}
		if (PlayerData.SandboxDifficulty == 2)
		{
			return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.2f, 0.2f, 0.6f);
		}
		return GetSideComposition().friendlyVehicles.GetVehicleComp(vehicleAmount, 0.1f, 0.2f, 0.7f);
	}

	public string GetRandomLanderVehicle(global::CombatHelicopters.Common.EnhancedNationTeam forTeam)
	{
		if (forTeam == PlayerTeam)
		{
			return GetSideComposition().friendlyVehicles.lander.Random().name;
		}
		return GetSideComposition().enemyVehicles.lander.Random().name;
	}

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
	/// Falls back to a mixed friendly convoy if any unarmed pick came back empty, meaning the
	/// unarmed list has nothing. Otherwise the list is reversed before returning.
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
	/// Up to 3 vehicles get one light escort followed by unarmed vehicles. Larger convoys get light
	/// escorts at both ends. Any empty name falls back to a mixed friendly convoy. After the
	/// reverse, the first escort ends up last.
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

	private void Update()
	{
		// Everything below runs at most once per missionCheckInterval (2 s). So the one-second
		// task update is in practice limited by this gate.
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
		// A non-leading peer only refreshes conditions so its state stays current. Finishing
		// missions, launching them and events are left to the leading peer.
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
		// Finished missions are collected and removed after the loop, since removing them while
		// enumerating currentMissions would throw.
		List<SandboxMission> finished = new List<SandboxMission>();
		foreach (SandboxMission currentMission2 in currentMissions)
		{
			if (currentMission2.IsDelayedStartTime())
			{
				MissionDelayedStart(currentMission2);
			}
			// At the deadline a mission is refreshed once more and then settled either way. The
			// regular check only settles it early on clear success or failure.
			if (currentMission2.IsDeadlineReached())
			{
				currentMission2.RegularConditionRefresh(this);
				if (currentMission2.IsCompleted(this))
				{
					MissionCompleted(currentMission2);
				}
				else
				{
					MissionFailed(currentMission2);
				}
				finished.Add(currentMission2);
			}
			else
			{
				if (!currentMission2.CheckCompletionRegulary)
				{
					continue;
				}
				currentMission2.RegularConditionRefresh(this);
				if (currentMission2.IsCompleted(this))
				{
					MissionCompleted(currentMission2);
					finished.Add(currentMission2);
				}
				else if (currentMission2.IsFailedAlready(this))
				{
					MissionFailed(currentMission2);
					finished.Add(currentMission2);
				}
			}
		}
		// The count is sent and tasks updated only when something was actually removed.
		if (currentMissions.RemoveAll((SandboxMission m) => finished.Contains(m)) > 0)
		{
			Debug.Log("SandboxMissionmaster mission finished, amount of missions left " + currentMissions.Count);
			SendMissionCountToNetwork();
			UpdateMissionTasks();
		}
		// Tops missions back up to MissionsConcurrent, but never while a launch is still pending.
		if (sandboxInitialized && !IsMissionBeingLaunched() && currentMissions.Count < MissionsConcurrent)
		{
			LaunchMissions(missionLaunchTimeout);
		}
		if (!sandboxInitialized)
		{
			return;
		}
		CalculateIfEnemyShouldPush();
		if (Time.time > nextNegativeEvent)
		{
			float num = 4f;
			if (PlayerData.SandboxSettings.Difficulty == 2)
			{
				num = 2f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == 3)
			{
				num = 1f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == 4)
			{
				num = 0.75f;
			}
			// The base spacing of negative events is in minutes: 4, 2, 1 or 0.75 by difficulty, so
			// 240 s down to 45 s. An enemy push shortens it to 30 s.
			num *= 60f;
			if (shouldEnemyPush)
			{
				nextNegativeEvent = Time.time + 30f;
			}
			else
			{
				nextNegativeEvent = Time.time + num;
			}
			LaunchEvents(positiveEvents: false);
		}
		if (Time.time > nextPlannedEvent)
		{
			// Planned events drain one per 15 s, negative ones before positive.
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

	protected void CalculateIfEnemyShouldPush()
	{
		enemyReconPercent = spawns.FindAll((UnitSpawn s) => s is VehicleOutpost && ((VehicleOutpost)s).IsTakenByEnemy(PlayerTeam)).Count;
		// Ratios of enemy-held vehicle outposts, infantry defence posts and infantry-capturable
		// landing zones. The LZ ratio divides by all zones, including vehicle-only ones. If a map
		// has no posts of a kind, the division is 0/0 and gives NaN, and NaN never satisfies the
		// threshold checks below.
		enemyReconPercent /= spawns.FindAll((UnitSpawn s) => s is VehicleOutpost).Count;
		enemyDefensePercent = spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense && s.IsTakenByEnemy(PlayerTeam)).Count;
		enemyDefensePercent /= spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense).Count;
		enemyLZPercent = 0f;
		foreach (LandingZone value in Battlefield.landingZones.Values)
		{
			if (!value.onlyVehicleCapture && value.team == (int)EnemyTeam)
			{
				enemyLZPercent += 1f;
			}
		}
		enemyLZPercent /= Battlefield.landingZones.Count;
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		if (PlayerData.SandboxSettings.Difficulty == 2)
		{
			num = 0.15f;
			num2 = 0.15f;
			num3 = 0f;
		}
		else if (PlayerData.SandboxSettings.Difficulty == 3)
		{
			num = 0.2f;
			num2 = 0.2f;
			num3 = 0.2f;
		}
		else if (PlayerData.SandboxSettings.Difficulty == 4)
		{
			num = 0.4f;
			num2 = 0.4f;
			num3 = 0.3f;
		}
		int num4 = 0;
		// The enemy pushes only when it is below all three thresholds. On difficulty 2 the LZ
		// threshold is 0, which can never exceed the ratio, so pushing never happens there. On
		// difficulty 1 all three are 0, so it never happens either.
		if (num > enemyReconPercent)
		{
			num4++;
		}
		if (num2 > enemyDefensePercent)
		{
			num4++;
		}
		if (num3 > enemyLZPercent)
		{
			num4++;
		}
		shouldEnemyPush = num4 >= 3;
	}

	protected override void AfterMissionCompleted(SandboxMission mission)
	{
		// Exceptions are logged and swallowed so a follow-up error does not break the completion
		// handling that called this.
		try
		{
			LaunchMissions(missionLaunchTimeout);
			float num = 0.3f;
			if (PlayerData.SandboxSettings.Difficulty == 2)
			{
				num = 0.2f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == 3)
			{
				num = 0.1f;
			}
			else if (PlayerData.SandboxSettings.Difficulty == 4)
			{
				num = 0.05f;
			}
			// The chance of a bonus positive event after a win falls with difficulty: 30%, 20%,
			// 10% or 5%.
			if (Random.Range(0f, 1f) < num)
			{
				AddEventRequest(isPositive: true);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("COIN.AfterMissionCompleted caught: " + ex);
		}
	}

	protected override void AfterMissionFailed(SandboxMission mission)
	{
		try
		{
			LaunchMissions(missionLaunchTimeout);
			int num = 1;
			int num2 = 1;
			float num3 = 0.5f;
			if (PlayerData.SandboxSettings.Difficulty == 2)
			{
				num3 = 0.75f;
				num = 1;
				num2 = 2;
			}
			else if (PlayerData.SandboxSettings.Difficulty == 3)
			{
				num3 = 1f;
				num = 2;
				num2 = 3;
			}
			else if (PlayerData.SandboxSettings.Difficulty == 4)
			{
				num3 = 1f;
				num = 2;
				num2 = 4;
			}
			// Random.Range with ints excludes the upper bound, hence the +1. On difficulty 4 there
			// are 2 to 4 rolls, each adding a negative event with probability num3 (1.0 here, so
			// always).
			int num4 = Random.Range(num, num2 + 1);
			for (int i = 0; i < num4; i++)
			{
				if (Random.Range(0f, 1f) <= num3)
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

	protected override List<SandboxMission> RandomizeMissions(int amount, bool unique = true, bool criticalTaskIfPossible = false)
	{
		List<SandboxMission> list = new List<SandboxMission>();
		List<SandboxMission> list2 = new List<SandboxMission>();
		int num = 0;
		foreach (LandingZone value in Battlefield.landingZones.Values)
		{
			if (value.onlyVehicleCapture)
			{
				continue;
			}
			// Any nonzero team other than the player's counts as enemy. Team 0 is neutral.
			if (value.team != 0 && value.team != (int)PlayerTeam)
			{
				list2.Add(new MissionClearLZ(value));
			}
			else if (value.team == 0)
			{
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, value.transform.position, 350f).Count == 0)
				{
					list2.Add(new MissionCaptureLZUnderFire(value));
				}
				list2.Add(new MissionCaptureLZ(value));
			}
			else
			{
				if (value.team != (int)PlayerTeam)
				{
					continue;
				}
				num++;
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, value.transform.position, 350f).Count == 0)
				{
					list2.Add(new MissionClearAroundLZ(value));
				}
				if (value.GetSoldierPercent() != 100)
				{
					list2.Add(new MissionResupply(value));
				}
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, value.transform.position, 150f).Count == 0)
				{
					list2.Add(new MissionEvacCasualties(value));
				}
				if (!CargoSystem.IsAnyCargoDeployedNear(value.transform.position, 100f))
				{
					list2.Add(new MissionTransferCargo(value));
				}
				if (!(value is ConvoyZone))
				{
					continue;
				}
				ConvoyZone convoyZone = (ConvoyZone)value;
				foreach (ConvoyZone allFriendlyCZ in convoyZone.GetAllFriendlyCZs(true))
				{
					if (convoyZone.HasEmptyRouteTo(allFriendlyCZ, true) && Battlefield.GetAmountOfFreeVehicleFortifyPositions(allFriendlyCZ, PlayerTeam) >= 2 && !allFriendlyCZ.HasFriendlyConvoyInbound(true))
					{
						list2.Add(new MissionEscortVehicleConvoy(value, allFriendlyCZ));
					}
				}
				foreach (LandingZone allEnemyCZ in convoyZone.GetAllEnemyCZs(false, true))
				{
					if (allEnemyCZ is ConvoyZone && ((ConvoyZone)allEnemyCZ).HasEmptyRouteTo(convoyZone, true))
					{
						list2.Add(new MissionStopSingleAttack(convoyZone, allEnemyCZ));
					}
					if (allEnemyCZ is ConvoyZone && convoyZone.HasEmptyRouteTo(allEnemyCZ, true) && Battlefield.GetAmountOfFreeVehicleFortifyPositions(allEnemyCZ, EnemyTeam) >= 2)
					{
						list2.Add(new StopRunawayConvoy(convoyZone, allEnemyCZ));
					}
				}
			}
		}
		// When the player holds fewer than 3 infantry zones, every enemy and neutral zone becomes
		// a critical clear or capture candidate.
		int num2 = 3;
		if (num < num2)
		{
			foreach (LandingZone value2 in Battlefield.landingZones.Values)
			{
				if (!value2.onlyVehicleCapture)
				{
					if (value2.team != 0 && value2.team != (int)PlayerTeam)
					{
						list.Add(new MissionClearLZ(value2));
					}
					else if (value2.team == 0)
					{
						list.Add(new MissionCaptureLZ(value2));
					}
				}
			}
		}
		foreach (UnitSpawn spawn in spawns)
		{
			if (spawn is TankAttackOperation)
			{
				TankAttackOperation tankAttackOperation = (TankAttackOperation)spawn;
				if (tankAttackOperation.OnlyWhenTeamIs != 0 && tankAttackOperation.OnlyWhenTeamIs != (int)PlayerTeam)
				{
					continue;
				}
				if (tankAttackOperation.IsEmpty() && tankAttackOperation.towardsLZ.team != (int)EnemyTeam)
				{
					list2.Add(new StopTankAttack(tankAttackOperation));
				}
			}
			if (spawn is KillOrRescueOperation)
			{
				KillOrRescueOperation op = (KillOrRescueOperation)spawn;
				if (op.KillInfantryOp && op.IsEmpty())
				{
					list2.Add(new MissionDestroyInfantryBuildup(op));
				}
				else if (op.KillVehiclesOp && op.IsEmpty())
				{
					list2.Add(new MissionDestroyVehicleBuildup(op));
				}
				else if (op.PatrolRescueOp && op.IsEmpty())
				{
					list2.Add(new MissionRescuePatrol(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
				}
				else if (op.PilotRescueOp && op.IsEmpty())
				{
					list2.Add(new MissionRescueDownedPilots(op));
				}
				else if (op.DriverRescueOp && op.IsEmpty())
				{
					list2.Add(new MissionRescueVehicleConvoy(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
				}
				else if (op.TemporaryLZOp)
				{
					if (op.IsEmpty())
					{
						list2.Add(new MissionEstablishTemporaryLZ(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
					}
					else
					{
						list2.Add(new MissionReinforceTemporaryLZ(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
						list2.Add(new MissionEvacuateTemporaryLZ(op, Battlefield.GetLandingZoneCloseBy(op.transform.position, PlayerTeam)));
					}
				}
				else if (op.PreventLandingOp && op.IsLandingEmpty())
				{
					if (op.OnlyWhenPlayerTeamIs == 0 || op.OnlyWhenPlayerTeamIs == (int)PlayerTeam)
					{
						list2.Add(new PreventNavalLanding(op));
					}
				}
				else if (op.SupportLandingOp && op.IsLandingEmpty() && (op.OnlyWhenPlayerTeamIs == 0 || op.OnlyWhenPlayerTeamIs == (int)PlayerTeam))
				{
					list2.Add(new SupportNavalLanding(op));
				}
			}
			else if (spawn.IsTakenByEnemy(PlayerTeam))
			{
				if (spawn is VehicleOutpost)
				{
					list2.Add(new MissionDestroyVehicles(spawn));
					list2.Add(new MissionReconVehicleOutpost((VehicleOutpost)spawn));
					VehicleOutpost vehicleOutpost = (VehicleOutpost)spawn;
					if (vehicleOutpost.IsAttackOutpost())
					{
						if (vehicleOutpost.HasConvoyBeforeHalfway() || !vehicleOutpost.HasConvoyOnTheMove())
						{
							list2.Add(new MissionDestroyAttackFromOutpost((VehicleOutpost)spawn));
						}
					}
					else if (vehicleOutpost.HasConvoyOnTheMove())
					{
						list2.Add(new MissionDestroyAttackFromOutpost((VehicleOutpost)spawn));
					}
				}
				else if (spawn is InfantryUnitSpawn)
				{
					list2.Add(new ReconEnemyInfantryPost((InfantryUnitSpawn)spawn, EnemyTeam));
					list2.Add(new MissionSearchAndDestroyInfantry(spawn));
				}
			}
			else if (spawn.IsEmpty())
			{
				if (spawn is InfantryUnitSpawn)
				{
					LandingZone landingZoneCloseBy = Battlefield.GetLandingZoneCloseBy(spawn.transform.position, PlayerTeam);
					if (landingZoneCloseBy != null)
					{
						list2.Add(new InfiltrateReconGroup((InfantryUnitSpawn)spawn, landingZoneCloseBy));
					}
					else
					{
						list2.Add(new MissionExfilUnderFire(spawn, PlayerTeam));
					}
				}
			}
			else if (spawn is InfantryUnitSpawn)
			{
				LandingZone landingZoneCloseBy2 = Battlefield.GetLandingZoneCloseBy(spawn.transform.position, PlayerTeam);
				if (landingZoneCloseBy2 != null)
				{
					list2.Add(new MissionExfilUnderFireToLZ(spawn, PlayerTeam, landingZoneCloseBy2));
				}
				else
				{
					list2.Add(new MissionExfilUnderFire(spawn, PlayerTeam));
				}
			}
		}
		Debug.Log("Total mission candidates = " + list2.Count + " critical candidates = " + list.Count);
		List<SandboxMission> list3 = new List<SandboxMission>();
		foreach (SandboxMission item in list2)
		{
			// Keeps one sample per MissionType. Drawing from this list first gives each type an
			// equal chance, however many candidates it has.
			if (!list3.Exists((SandboxMission t) => t.MissionType == item.MissionType))
			{
				list3.Add(item);
			}
		}
		List<SandboxMission> list4 = new List<SandboxMission>();
		List<SandboxMission> list5 = PickMissionsForSequence(list2);
		list.AddRange(list5);
		// Roughly a 35% chance to force one critical or sequence mission in, unless an equal
		// mission is already running.
		if (list.Count > 0 && UnityEngine.Random.Range(0f, 1f) > 0.65f)
		{
			SandboxMission criticalMission = list.Random();
			if (!currentMissions.Exists((SandboxMission m) => m.IsEqual(criticalMission)))
			{
				Debug.Log("COIN Master: choosing at least one critical mission: " + criticalMission.GetTaskString());
				list4.Add(criticalMission);
			}
			else
			{
				Debug.Log("COIN Master: critical mission could not be added, because same mission is already in play");
			}
		}
		// The remaining slots after the critical pick. Each pass consumes or discards one
		// candidate or type, so the loop stops early when candidates run out. Rejected duplicates
		// still use up a pass.
		for (int num3 = 0, num4 = amount - list4.Count; num3 < num4; num3++)
		{
			if (list2.Count == 0 || list3.Count == 0)
			{
				Debug.Log("No candidates (" + list2.Count + ") or no unique candidates (" + list3.Count + ") left!");
				break;
			}
			if (unique)
			{
				SandboxMission sandboxMission = list3.Random();
				// A type with no candidates left is dropped so it cannot be drawn again.
				if (!list2.Exists((SandboxMission c) => c.MissionType == sandboxMission.MissionType))
				{
					list3.Remove(sandboxMission);
					continue;
				}
				SandboxMission sandboxMission2 = list2.FindAll((SandboxMission m) => m.MissionType == sandboxMission.MissionType).Random();
				if (currentMissions.Exists((SandboxMission m) => m.IsEqual(sandboxMission2)) || list4.Exists((SandboxMission m) => m.IsEqual(sandboxMission2)))
				{
					list2.Remove(sandboxMission2);
					continue;
				}
				list4.Add(sandboxMission2);
				list2.Remove(sandboxMission2);
				list3.Remove(sandboxMission);
				continue;
			}
			SandboxMission sandboxMission3 = list2.Random();
			if (currentMissions.Exists((SandboxMission m) => m.IsEqual(sandboxMission3)) || list4.Exists((SandboxMission m) => m.IsEqual(sandboxMission3)))
			{
				list2.Remove(sandboxMission3);
			}
			else
			{
				list4.Add(sandboxMission3);
				list2.Remove(sandboxMission3);
			}
		}
		return list4;
	}

	/// <summary>
	/// Chains follow-up missions from missionHistory. A candidate can be added more than once if
	/// several history entries match it. num is the history index, so exfil follow-ups to
	/// InfiltrateReconGroup are considered only from the third history entry on.
	/// </summary>
	private List<SandboxMission> PickMissionsForSequence(List<SandboxMission> availableCandidates)
	{
		List<SandboxMission> list = new List<SandboxMission>();
		int num = 0;
		foreach (SandboxMission item in missionHistory)
		{
			if (item is MissionClearAroundLZ)
			{
				MissionClearAroundLZ mca = (MissionClearAroundLZ)item;
				SandboxMission sandboxMission = availableCandidates.Find((SandboxMission cand) => cand is MissionEvacuateInfantry && ((MissionEvacCasualties)cand).landingZone == mca.landingZone);
				if (sandboxMission != null)
				{
					list.Add(sandboxMission);
				}
			}
			if (item is MissionCaptureLZ)
			{
				MissionCaptureLZ mclz = (MissionCaptureLZ)item;
				SandboxMission sandboxMission2 = availableCandidates.Find((SandboxMission cand) => cand is MissionEscortVehicleConvoy && ((MissionEscortVehicleConvoy)cand).convoyTo == mclz.landingZone);
				if (sandboxMission2 != null)
				{
					list.Add(sandboxMission2);
				}
				SandboxMission sandboxMission3 = availableCandidates.Find((SandboxMission cand) => cand is MissionTransferCargo && ((MissionTransferCargo)cand).placeNear == mclz.landingZone);
				if (sandboxMission3 != null)
				{
					list.Add(sandboxMission3);
				}
				// The distance is measured on the ground plane (XZ), so altitude differences are
				// ignored.
				SandboxMission sandboxMission4 = availableCandidates.Find((SandboxMission cand) => cand is ReconEnemyInfantryPost && ((ReconEnemyInfantryPost)cand).around.Exists((Vector3 loc) => Vector2.Distance(loc.GetXZ(), mclz.landingZone.transform.position.GetXZ()) < 1200f));
				if (sandboxMission4 != null)
				{
					list.Add(sandboxMission4);
				}
			}
			if (item is MissionTransferCargo)
			{
				MissionTransferCargo mtc = (MissionTransferCargo)item;
				SandboxMission sandboxMission5 = availableCandidates.Find((SandboxMission cand) => cand is MissionEscortVehicleConvoy && ((MissionEscortVehicleConvoy)cand).convoyFrom == mtc.placeNear);
				if (sandboxMission5 != null)
				{
					list.Add(sandboxMission5);
				}
			}
			if (item is MissionReconVehicleOutpost)
			{
				MissionReconVehicleOutpost mrvo = (MissionReconVehicleOutpost)item;
				SandboxMission sandboxMission6 = availableCandidates.Find((SandboxMission cand) => cand is MissionDestroyAttackFromOutpost && ((MissionDestroyAttackFromOutpost)cand).outpost == mrvo.outpost);
				if (sandboxMission6 != null)
				{
					list.Add(sandboxMission6);
				}
				SandboxMission sandboxMission7 = availableCandidates.Find((SandboxMission cand) => cand is MissionDestroyVehicles && ((MissionDestroyVehicles)cand).where == mrvo.outpost);
				if (sandboxMission7 != null)
				{
					list.Add(sandboxMission7);
				}
			}
			if (item is MissionClearLZ)
			{
				MissionClearLZ mrvo = (MissionClearLZ)item;
				SandboxMission sandboxMission8 = availableCandidates.Find((SandboxMission cand) => cand is MissionCaptureLZUnderFire && ((MissionCaptureLZUnderFire)cand).landingZone == mrvo.landingZone);
				if (sandboxMission8 != null)
				{
					list.Add(sandboxMission8);
				}
				SandboxMission sandboxMission9 = availableCandidates.Find((SandboxMission cand) => cand is MissionCaptureLZ && ((MissionCaptureLZ)cand).landingZone == mrvo.landingZone);
				if (sandboxMission9 != null)
				{
					list.Add(sandboxMission9);
				}
			}
			if (item is ReconEnemyInfantryPost)
			{
				ReconEnemyInfantryPost mrep = (ReconEnemyInfantryPost)item;
				SandboxMission sandboxMission10 = availableCandidates.Find((SandboxMission cand) => cand is MissionSearchAndDestroyInfantry && ((MissionSearchAndDestroyInfantry)cand).around == mrep.around);
				if (sandboxMission10 != null)
				{
					list.Add(sandboxMission10);
				}
			}
			if (item is MissionSearchAndDestroyInfantry)
			{
				MissionSearchAndDestroyInfantry msadi = (MissionSearchAndDestroyInfantry)item;
				SandboxMission sandboxMission11 = availableCandidates.Find((SandboxMission cand) => cand is InfiltrateReconGroup && msadi.around.Exists((Vector3 pos) => pos == ((InfiltrateReconGroup)cand).around));
				if (sandboxMission11 != null)
				{
					list.Add(sandboxMission11);
				}
			}
			if (item is InfiltrateReconGroup && num >= 2)
			{
				InfiltrateReconGroup mird = (InfiltrateReconGroup)item;
				SandboxMission sandboxMission12 = availableCandidates.Find((SandboxMission cand) => cand is MissionExfilUnderFireToLZ && ((MissionExfilUnderFireToLZ)cand).around == mird.around);
				if (sandboxMission12 != null)
				{
					list.Add(sandboxMission12);
				}
				SandboxMission sandboxMission13 = availableCandidates.Find((SandboxMission cand) => cand is MissionExfilUnderFire && ((MissionExfilUnderFire)cand).around == mird.around);
				if (sandboxMission13 != null)
				{
					list.Add(sandboxMission13);
				}
			}
			num++;
		}
		return list;
	}

	protected override List<SandboxEvent> RandomizeEvents(int amount, bool positiveEvents, bool unique = true)
	{
		if (positiveEvents)
		{
			return GeneratePositiveEvents(amount, unique);
		}
		return GenerateNegativeEvents(amount, unique);
	}

	private List<SandboxEvent> GenerateNegativeEvents(int amount, bool unique)
	{
		List<SandboxEvent> list = new List<SandboxEvent>();
		List<UnitSpawn> list2 = spawns.FindAll((UnitSpawn s) => s is VehicleOutpost);
		if (list2 != null && list2.Count > 0)
		{
			foreach (VehicleOutpost item in list2)
			{
				bool num = item.IsEmpty();
				if (!num && item.IsTakenByEnemy(PlayerTeam))
				{
					if (item.IsAttackOutpost())
					{
						if (!item.HasConvoyOnTheMove())
						{
							list.Add(new AttackFromOutpost(item, item.GetConnectedLandingZone()));
						}
					}
					else if (!item.HasConvoyOnTheMove())
					{
						list.Add(new PatrolFromOutpost(item));
					}
				}
				else if (num && !item.NoAutoSpawn)
				{
					list.Add(new EstablishAttackOutpost(item));
				}
			}
		}
		List<UnitSpawn> list3 = spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense && s.IsEmpty());
		if (list3.Count > 0)
		{
			// Empty defence posts are ordered so the enemy advances from the line nearest its own
			// side, which depends on which team the player is. Only that one line is offered.
			if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
			{
				list3.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
			}
			else
			{
				list3.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
			}
			int currentLineEnemy = list3[0].postLineForTeam1;
			foreach (UnitSpawn item2 in list3.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLineEnemy))
			{
				list.Add(new CaptureDefensePost(item2));
			}
		}
		List<UnitSpawn> list4 = spawns.FindAll(IsPlayerHeldDefensePost);
		if (list4.Count > 0)
		{
			if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
			{
				list4.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
			}
			else
			{
				list4.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
			}
			int currentLineFriendly = list4[0].postLineForTeam1;
			foreach (UnitSpawn item3 in list4.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLineFriendly))
			{
				list.Add(new DestroyDefensePost(item3));
			}
		}
		foreach (LandingZone value in Battlefield.landingZones.Values)
		{
			if (value.onlyVehicleCapture)
			{
				continue;
			}
			if (value.team == 0)
			{
				if (Battlefield.GetHelicoptersInRange(PlayerTeam, value.transform.position, 600f).Count == 0)
				{
					list.Add(new CaptureLandingZone(value));
				}
				list.Add(new CoverLandingZone(value));
			}
			else if (value.team == (int)PlayerTeam)
			{
				list.Add(new AmbushLandingZone(value));
			}
			else
			{
				list.Add(new CoverLandingZone(value));
				if (value.GetSoldierPercent() < 100 && Battlefield.GetHelicoptersInRange(PlayerTeam, value.transform.position, 500f).Count == 0)
				{
					list.Add(new ReinforceLandingZone(value));
				}
			}
		}
		// One sample per SandboxEventId, so each event type is picked at most once per call and
		// all types are equally likely.
		List<SandboxEvent> list5 = new List<SandboxEvent>();
		foreach (SandboxEvent item4 in list)
		{
			SandboxEvent sandevent = item4;
			if (!list5.Exists((SandboxEvent t) => t.SandboxEventId == sandevent.SandboxEventId))
			{
				list5.Add(sandevent);
			}
		}
		List<SandboxEvent> list6 = new List<SandboxEvent>();
		// Each pass removes one id, so the loop ends after at most as many events as there are
		// distinct ids.
		while (list6.Count < amount && list.Count > 0 && list5.Count > 0)
		{
			SandboxEvent randomUniqueEvent = list5.Random();
			SandboxEvent item = list.FindAll((SandboxEvent e) => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
			list6.Add(item);
			list5.Remove(randomUniqueEvent);
			list.Remove(item);
		}
		return list6;
	}

	private List<SandboxEvent> GeneratePositiveEvents(int amount, bool unique)
	{
		List<SandboxEvent> list = new List<SandboxEvent>();
		List<UnitSpawn> list2 = spawns.FindAll((UnitSpawn s) => s is InfantryUnitSpawn && s.postDefense && s.IsEmpty());
		if (list2.Count > 0)
		{
			if (PlayerTeam == CombatHelicopters.Common.EnhancedNationTeam.TeamA)
			{
				list2.Sort((UnitSpawn s1, UnitSpawn s2) => s2.postLineForTeam1.CompareTo(s1.postLineForTeam1));
			}
			else
			{
				list2.Sort((UnitSpawn s1, UnitSpawn s2) => s1.postLineForTeam1.CompareTo(s2.postLineForTeam1));
			}
			int currentLineEnemy = list2[0].postLineForTeam1;
			foreach (UnitSpawn item in list2.FindAll((UnitSpawn p) => p.postLineForTeam1 == currentLineEnemy))
			{
				list.Add(new CaptureDefensePost(item));
			}
		}
		foreach (LandingZone value in Battlefield.landingZones.Values)
		{
			if (value.onlyVehicleCapture || value.team == 0 || value.team != (int)PlayerTeam)
			{
				continue;
			}
			list.Add(new CoverLandingZone(value));
			if (!(value is ConvoyZone))
			{
				continue;
			}
			ConvoyZone convoyZone = value as ConvoyZone;
			if (convoyZone.IsReinforcedWithVehicles())
			{
				foreach (ConvoyZone allFriendlyCZ in convoyZone.GetAllFriendlyCZs(false))
				{
					if (convoyZone.HasEmptyRouteTo(allFriendlyCZ, true) && !allFriendlyCZ.IsReinforcedWithVehicles())
					{
						list.Add(new VehicleConvoyReinforcement(convoyZone, allFriendlyCZ));
					}
				}
			}
		}
		List<SandboxEvent> list3 = new List<SandboxEvent>();
		foreach (SandboxEvent item2 in list)
		{
			SandboxEvent sandevent = item2;
			if (!list3.Exists((SandboxEvent t) => t.SandboxEventId == sandevent.SandboxEventId))
			{
				list3.Add(sandevent);
			}
		}
		List<SandboxEvent> list4 = new List<SandboxEvent>();
		while (list4.Count < amount && list.Count > 0 && list3.Count > 0)
		{
			SandboxEvent randomUniqueEvent = list3.Random();
			SandboxEvent item = list.FindAll((SandboxEvent e) => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
			list4.Add(item);
			list3.Remove(randomUniqueEvent);
			list.Remove(item);
		}
		return list4;
	}

	/// <summary>
	/// A defence post counts as held by the player when it is taken by the side opposing EnemyTeam.
	/// </summary>
	private bool IsPlayerHeldDefensePost(UnitSpawn s)
	{
		return s is InfantryUnitSpawn && s.postDefense && s.IsTakenByEnemy(EnemyTeam);
	}
}
