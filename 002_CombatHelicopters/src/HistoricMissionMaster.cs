/*
 * Runs one historic campaign mission as a Unity component. Start takes the 1-based mission number
 * from PlayerData.HistoricSettings, leaves only that mission object and its additional spawns
 * active, and hands it to PrepareMission, which parses unit spawns and control areas, links each
 * spawn to a control area, and starts the mission. Update is gated by the initialized flag, runs
 * every 0.1 s, and calls CurrentMission.PerformMission. It passes false until a local helicopter
 * exists and true after that. Shootdowns of the local helicopter are passed to the mission, and
 * each team percent reads the mission's completed or failed state.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HUD.Game.Chat;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Time = UnityEngine.Time;

[SkipRename]
public class HistoricMissionMaster : MissionMaster
{
	public override MissionMaster.DifficultySetting Setting
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public SquadData CurrentMissionSquad
	{
		get
		{
			// Built on first read and then cached. BuildMissionSquad reads
			// CurrentMission.IsEvacuationMission, so this needs PrepareMission to have set the
			// mission first.
			return this._missionSquad ?? (this._missionSquad = this.BuildMissionSquad());
		}
	}

	private CampaignMission CurrentMission
	{
		get
		{
			return this._startedMission;
		}
	}

	public float MissionStartTime
	{
		get
		{
			return this.missionStartAt;
		}
	}

	private void Awake()
	{
		// Set in Awake so other components can reach the instance before any Start runs.
		HistoricMissionMaster.Instance = this;
		UnityEngine.Debug.Log("Historic mission master instance set");
	}

	private void Start()
	{
		UnityEngine.Debug.Log(string.Concat(new object[]
		{
			"HistoricMissionMaster.Start, we have a histric mission ",
			PlayerData.HistoricSettings.campaign.codename,
			" mission num = ",
			PlayerData.HistoricSettings.mission.num
		}));
		if (MissionMasterEnabler.Instance != null)
		{
			Debug.Log("HistoricMissionMaster Found MissionMasterEnabler, running it");
			MissionMasterEnabler.Instance.DoEnabling();
		}
		if (missions != null)
		{
			Debug.Log("total mission list count = " + missions.Count);
		}
		int missionNumber = PlayerData.HistoricSettings.mission.num;
		// Mission numbers are 1-based, so mission 3 selects missions[2]; numbers outside 1..Count
		// skip preparation and only log an error.
		int missionIndex = missionNumber - 1;
		if (missionNumber > 0 && missionNumber <= missions.Count)
		{
			for (int i = 0; i < missions.Count; i++)
			{
				missions[i].gameObject.SetActive(i == missionIndex);
				if (missions[i].additionalSpawns != null && missions[i].additionalSpawns.Count > 0)
				{
					// ForEach runs the delegate at once, so it reads the current i and the extra
					// spawns follow their mission's active state.
					missions[i].additionalSpawns.ForEach(delegate(GameObject asp)
					{
						asp.gameObject.SetActive(i == missionIndex);
					});
				}
			}
			this.PrepareMission(missions[missionIndex]);
		}
		else
		{
			Debug.LogError("HistoricMissionMaster cant find proper mission for " + PlayerData.HistoricSettings.mission.num);
		}
		// Sets a first timer value that Update replaces from missionMaxTimer once the local
		// helicopter appears.
		Battlefield.UpdateTimer(1020f);
		IngameHUD.Ref.EnableHistoricBriefing();
		// The matching unsubscribe is in OnDestroy, so a destroyed master stops receiving
		// shootdown events.
		BattlefieldNotificationCenter.HelicopterWasShootdown += OnHelicopterShootdown;

		EnhancedAudio.LoadMissionSpecificChatter(PlayerData.HistoricSettings.campaign.codename, PlayerData.HistoricSettings.mission.chatterNum);
		// Update does nothing until this is set, so PerformMission is only called after setup.
		this.initialized = true;
	}

	private void OnDestroy()
	{
		BattlefieldNotificationCenter.HelicopterWasShootdown -= OnHelicopterShootdown;
	}

	private void OnHelicopterShootdown(PhotonHelicopterBase helicopter, EnhancedNationTeam team)
	{
		if (helicopter is PhotonLocalHelicopter)
		{
			Debug.Log(string.Format("HistoricMissionMaster got LOCAL helicopter shootdown for {0} of team {1}", helicopter.GetModelName(), team));
			// Only the local player's helicopter counts toward mission failure; remote losses are
			// just logged.
			this.CurrentMission.PlayerHelicopterDead();
		}
		else
		{
			Debug.Log(string.Format("HistoricMissionMaster got REMOTE helicopter shootdown for {0} of team {1}", helicopter.GetModelName(), team));
		}
	}

	public void AddChatter(string code)
	{
		ChatterHUD.Instance.AddChatter(code, 120f);
		AudioInHUD.PlayMissionRadioChatter(code);
	}

	public float GetTeam1Percent()
	{
		// The result is 100 or 0, never in between: TeamA gets 100 when it is the player team and
		// the mission is completed, or when it is the enemy team and the mission failed without
		// being completed.
		if (this.PlayerTeam == EnhancedNationTeam.TeamA && this.CurrentMission.IsMissionCompleted())
		{
			return 100f;
		}
		if (this.EnemyTeam == EnhancedNationTeam.TeamA && !this.CurrentMission.IsMissionCompleted() && this.CurrentMission.IsMissionFailed())
		{
			return 100f;
		}
		return 0f;
	}

	public float GetTeam2Percent()
	{
		if (this.PlayerTeam == EnhancedNationTeam.TeamB && this.CurrentMission.IsMissionCompleted())
		{
			return 100f;
		}
		if (this.EnemyTeam == EnhancedNationTeam.TeamB && !this.CurrentMission.IsMissionCompleted() && this.CurrentMission.IsMissionFailed())
		{
			return 100f;
		}
		return 0f;
	}

	private void PrepareMission(CampaignMission mission)
	{
		Debug.Log(string.Concat(new object[]
		{
			"HistoricMissionMaster preparing mission #",
			PlayerData.HistoricSettings.mission.num,
			" on object '",
			mission.name,
			"'"
		}));
		this._startedMission = mission;
		// New collections are created on each call, so earlier area links are dropped.
		this.missionControlAreas = new List<ControlAreaSpawn>();
		this.spawnToAreaDictionary = new Dictionary<UnitSpawn, ControlAreaSpawn>();
		if (mission.additionalSpawns != null)
		{
			foreach (GameObject spawn in mission.additionalSpawns)
			{
				// The extra spawns are switched on before unit spawns and control areas are
				// parsed.
				spawn.SetActive(true);
			}
		}
		base.ParseUnitSpawns();
		this.ParseControlAreas(mission.controlAreaRoot.transform, this.missionControlAreas);
		foreach (UnitSpawn unitSpawn in base.spawns)
		{
			foreach (ControlAreaSpawn controlAreaSpawn in this.missionControlAreas)
			{
				// Only the first area that contains the spawn is linked; the break keeps each
				// spawn to one dictionary entry.
				if (this.IsSpawnInControlArea(unitSpawn, controlAreaSpawn))
				{
					this.spawnToAreaDictionary.Add(unitSpawn, controlAreaSpawn);
					break;
				}
			}
		}
		mission.StartMission(this);
	}

	private bool IsSpawnInControlArea(UnitSpawn spawn, ControlAreaSpawn controlArea)
	{
		// Compares horizontal distance only and ignores height. For a spawn at x=0,z=30, an area
		// at the origin and a radius of 30, the distance is 30, which does not count as inside.
		return Vector2.Distance(spawn.transform.position.GetXZ(), controlArea.transform.position.GetXZ()) < controlArea.controlRadius;
	}

	private void ParseControlAreas(Transform missionRoute, List<ControlAreaSpawn> controlAreas)
	{
		// Walks the hierarchy depth-first and adds a parent's area before its children's areas.
		ControlAreaSpawn controlArea = missionRoute.GetComponent<ControlAreaSpawn>();
		if (controlArea != null)
		{
			controlAreas.Add(controlArea);
		}
		foreach (object child in missionRoute)
		{
			this.ParseControlAreas((Transform)child, controlAreas);
		}
	}

	private SquadData BuildMissionSquad()
	{
		SquadData squadData = new SquadData(PlayerData.BattleGeneration, string.Format("temp for {0} mission {1}", PlayerData.HistoricSettings.campaign, PlayerData.HistoricSettings.mission.num));
		foreach (string code in PlayerData.HistoricSettings.mission.helicopterCodes)
		{
			// Each code is expected as "model.number"; a code without a dot makes parts[1] throw,
			// and an unparsable number yields 0.
			string[] parts = code.Split(new char[]
			{
				'.'
			});
			string model = parts[0];
			int number;
			int.TryParse(parts[1], out number);
			// The final flag is true only for generation-3 campaigns.
			squadData.AddHelicopter(model, number, true, PlayerData.HistoricSettings.campaign.generation == 3);
		}
		if (this.CurrentMission.IsEvacuationMission)
		{
			for (int i = 0; i < squadData.Helicopters.Count; i++)
			{
				SquadData.HelicopterData helicopterData = squadData.Helicopters[i];
				// In evacuation missions, every helicopter that can carry soldiers becomes an
				// evacuation helicopter.
				if (helicopterData.MaxSoldierAmount > 0)
				{
					helicopterData.IsEvacuationHelo = true;
				}
			}
		}
		squadData.RecalculateNation();
		squadData.TemporarySquad = true;
		return squadData;
	}

	private void Update()
	{
		if (!this.initialized)
		{
			return;
		}
		// The first check waits for 1 s of game time, then checks repeat at most every 0.1 s.
		if (Time.time < this._nextControlCheck)
		{
			return;
		}
		this._nextControlCheck = Time.time + 0.1f;
		if (this.missionStarted)
		{
			this.CurrentMission.PerformMission(true);
			return;
		}
		if (PhotonLauncher.GetInstance().CurrentLocalHelicopter != null)
		{
			// On the first tick with a local helicopter, the start time is recorded and the timer
			// is set from minutes to seconds; that tick still calls PerformMission(false).
			this.missionStarted = true;
			this.missionStartAt = Time.time;
			Battlefield.UpdateTimer(this.CurrentMission.missionMaxTimer * 60f);
		}
		this.CurrentMission.PerformMission(false);
	}
	
	/// <summary>
	/// Stays at -1 until the mission starts.
	/// </summary>
	private float missionStartAt = -1f;
	private float _nextControlCheck = 1f;

	public new static HistoricMissionMaster Instance;

	[SkipRename]
	public List<CampaignMission> missions;

	[SkipRename]
	public List<MissionMaster.InfantryGroup> standardInfantry;

	[SkipRename]
	public List<MissionMaster.PostSetup> standardVehicles;

	private SquadData _missionSquad;

	private bool missionStarted;

	private bool initialized;

	private CampaignMission _startedMission;

	public List<ControlAreaSpawn> missionControlAreas;

	public Dictionary<UnitSpawn, ControlAreaSpawn> spawnToAreaDictionary;
}
