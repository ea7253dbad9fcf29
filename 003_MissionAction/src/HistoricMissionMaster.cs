/*
 * Runs one historic campaign mission. On Start it picks the mission whose position matches the
 * player's chosen mission number, counting from 1. It activates only that mission and its
 * additional spawns, maps unit spawns to control areas, and starts the mission. Update then ticks
 * the mission every 0.1 s. It passes false until a local helicopter exists and true after that,
 * and resets the battle timer from the mission's limit at that moment. The mission squad is built
 * lazily from the mission's helicopter codes. Shotdowns of the local helicopter are forwarded to
 * the mission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using VectorExtension;
using GameObjectExtension;
using Beebyte.Obfuscator;
using Debug = UnityEngine.Debug;

[SkipRename]
public class HistoricMissionMaster : MissionMaster
{
	[SkipRename]
	public List<CampaignMission> missions;
	
	[SkipRename]
	public List<InfantryGroup> standardInfantry;
	
	[SkipRename]
	public List<PostSetup> standardVehicles;

	public static HistoricMissionMaster Instance;
	
	public override DifficultySetting Setting { get { return null; } set {} } // dont need 
	
	private SquadData _missionSquad;
	private CampaignMission _startedMission;
	
	/// <summary>
	/// Set in Awake so the reference exists before Start runs.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		Debug.Log ("Historic mission master instance set");
	}

	/// <summary>
	/// Built on first read and then cached. BuildMissionSquad reads CurrentMission, so the first
	/// read must come after PrepareMission.
	/// </summary>
	public SquadData CurrentMissionSquad
	{
		get
		{
			if(_missionSquad == null)
			{
				_missionSquad = BuildMissionSquad();
			}

			return _missionSquad;
		}
	}

	private CampaignMission CurrentMission { get {return _startedMission;} }

	private bool missionStarted;

	private bool initialized;

	private int deaths;

	public float MissionStartTime{ get {return missionStartAt;}}

	private void Start()
	{
		Debug.Log ("HistoricMissionMaster.Start, we have a histric mission " + PlayerData.HistoricSettings.campaign.codename + " mission num = " + PlayerData.HistoricSettings.mission.num);

		if (MissionMasterEnabler.Instance != null) 
		{
			Debug.Log ("HistoricMissionMaster Found MissionMasterEnabler, running it");
			MissionMasterEnabler.Instance.DoEnabling ();
		}

		if(missions != null)
		{
			Debug.Log("total mission list count = " + missions.Count);
		}
		
		// Mission numbers start at 1: num 3 selects missions[2]. A number of 0, or one above the
		// list count, logs an error and prepares nothing.
		var missionnum = PlayerData.HistoricSettings.mission.num;
		var mindex = missionnum - 1;
		if(missionnum > 0 && missionnum <= missions.Count)
		{
			for(var i=0; i<missions.Count; i++)
			{
				// Only the selected mission stays active. Every other mission object is
				// deactivated, and so are its additional spawns.
				missions[i].gameObject.SetActiveWithTest(i==mindex);

				if(missions[i].additionalSpawns != null && missions[i].additionalSpawns.Count > 0)
				{
					missions[i].additionalSpawns.ForEach(asp =>
					{
						asp.gameObject.SetActiveWithTest(i == mindex);
					});
				}
			}

			PrepareMission(missions[mindex]);
		}
		else 
		{
			Debug.LogError("HistoricMissionMaster cant find proper mission for " + PlayerData.HistoricSettings.mission.num);
		}
		
		// Sets the battle timer before the flight begins. Update replaces this value with the
		// mission's own limit once a local helicopter appears.
		Battlefield.UpdateTimer(1020);
		IngameHUD.Ref.EnableHistoricBriefing();
		

		// Subscribed here and removed in OnDestroy, so shotdowns reach the current mission only
		// while this object exists.
		BattlefieldNotificationCenter.Instance.HelicopterWasShotdown.AddListener(OnHelicopterShotdown);
		AudioData.LoadMissionSpecificChatter
		(
			PlayerData.HistoricSettings.campaign.codename, 
			PlayerData.HistoricSettings.mission.num
		);
		// Update does nothing until this flag is set.
		initialized = true;
	}

	public void AddChatter(string code)
	{
		ChatterHUD.Instance.AddChatter(code);
		AudioInHUD.PlayMissionRadioChatter (code);
	}

	void OnDestroy()
	{
		BattlefieldNotificationCenter.Instance.HelicopterWasShotdown.RemoveListener(OnHelicopterShotdown);
	}
	
	/// <summary>
	/// Returns 100 for team 1 in two cases: it is the player's team and the mission is completed,
	/// or it is the enemy team and the mission failed without being completed. Otherwise returns 0.
	/// </summary>
	public float GetTeam1Percent()
	{
		if(PlayerTeam == 1 && CurrentMission.IsMissionCompleted())
			return 100;
		
		if(EnemyTeam == 1 && !CurrentMission.IsMissionCompleted() && CurrentMission.IsMissionFailed())
			return 100;
		
		return 0;
	}
	
	/// <summary>
	/// Mirrors GetTeam1Percent for team 2.
	/// </summary>
	public float GetTeam2Percent()
	{
		if(PlayerTeam == 2 && CurrentMission.IsMissionCompleted())
			return 100;
		
		if(EnemyTeam == 2 && !CurrentMission.IsMissionCompleted() && CurrentMission.IsMissionFailed())
			return 100;
		
		return 0;
	}

	public List<ControlAreaSpawn> missionControlAreas;
	public Dictionary<UnitSpawn, ControlAreaSpawn> spawnToAreaDictionary;
	
	/// <summary>
	/// Stores the mission and resets both area collections. It then activates the additional
	/// spawns, collects unit spawns and control areas, links each spawn to an area, and finally
	/// starts the mission.
	/// </summary>
	private void PrepareMission(CampaignMission mission)
	{
		Debug.Log("HistoricMissionMaster preparing mission #" + PlayerData.HistoricSettings.mission.num + " on object '" + mission.name + "'");
		_startedMission = mission;
		missionControlAreas = new List<ControlAreaSpawn>();
		spawnToAreaDictionary = new Dictionary<UnitSpawn, ControlAreaSpawn>();
		
		if(mission.additionalSpawns != null)
		{
			foreach (var spawn in mission.additionalSpawns) 
			{
				spawn.SetActiveWithTest(true);
			}
		}

	
		
		ParseUnitSpawns();
		ParseControlAreas(mission.controlAreaRoot, missionControlAreas);
		
		// A spawn inside several overlapping areas is linked only to the first one found in
		// depth-first order. The break also keeps Add from receiving the same spawn twice.
		foreach (var spawn in spawns) 
		{
			foreach (var ca in missionControlAreas) 
			{
				if(IsSpawnInControlArea(spawn, ca))
				{
					spawnToAreaDictionary.Add(spawn, ca);
					break;
				}
			}
		}
		
		mission.StartMission(this);
	}
	
	/// <summary>
	/// Compares horizontal distance only. A spawn 30 units from the area centre on the ground plane
	/// is inside a radius of 40, however high it sits.
	/// </summary>
	bool IsSpawnInControlArea(UnitSpawn spawn, ControlAreaSpawn controlArea)
	{
		return Vector2.Distance (spawn.transform.position.GetXZ (), controlArea.transform.position.GetXZ ()) < controlArea.controlRadius;
	}
	
	/// <summary>
	/// Walks the transform tree depth first and adds the root before its children.
	/// </summary>
	private void ParseControlAreas(Transform missionRoute, List<ControlAreaSpawn> controlAreas) 
	{
		var unitSpawn = missionRoute.GetComponent<ControlAreaSpawn>();
		if(unitSpawn != null)
		{
			controlAreas.Add(unitSpawn);
		}
		
		foreach(Transform t in missionRoute) 
		{
			ParseControlAreas(t, controlAreas);
		}
	}
	
	private SquadData BuildMissionSquad()
	{
		var squad = new SquadData(PlayerData.BattleGeneration, "temp for " + PlayerData.HistoricSettings.campaign + " mission " + PlayerData.HistoricSettings.mission.num);
		
		foreach(string s in PlayerData.HistoricSettings.mission.helicopterCodes)
		{
			// Each code is split at '.' into a model code and a count, so "X.2" gives code X and
			// count 2.
			var strs = s.Split('.');
			var code = strs[0];
			var num = 1;
			int.TryParse(strs[1], out num);
			// The last argument is true only for generation 3 campaigns.
			squad.AddHelicopter(code, num, true, PlayerData.HistoricSettings.campaign. generation == 3);
		}
		
		// In evacuation missions, every helicopter that can carry soldiers is marked for
		// evacuation.
		if(CurrentMission.IsEvacuationMission)
		{
			foreach(var hd in squad.Helicopters)
			{
				if(hd.MaxSoldierAmount > 0)
					hd.IsEvacuationHelo = true;
			}
		}
		
		squad.RecalculateNation();
		squad.TemporarySquad = true;
		
		return squad;
	}
	
	private float missionStartAt = -1;
	
	private float nextControlCheck = 1;
	
	private void Update()
	{	
		if(!initialized) return;
		
		// Throttles the work to at most ten passes per second, because each pass schedules the
		// next one 0.1 s later.
		if(Time.time < nextControlCheck)
			return;
		
		nextControlCheck = Time.time + 0.1f;
		
		// Until the local helicopter spawns, the mission is ticked with false. On the first pass
		// where it exists, the start time is recorded and the timer is set to missionMaxTimer
		// minutes, so 15 gives 900 seconds.
		if(!missionStarted)
		{
			if(PhotonLauncher.Ref.CurrentLocalHelicopter != null)
			{
				missionStarted = true;
				missionStartAt = Time.time;
				Battlefield.UpdateTimer(CurrentMission.missionMaxTimer*60f);
			}
			
			CurrentMission.PerformMission(false);
		}
		else
		{
			CurrentMission.PerformMission(true);
		}
	}
	
	/// <summary>
	/// Only the local player's helicopter counts as a loss for the mission; remote shotdowns are
	/// just logged.
	/// </summary>
	private void OnHelicopterShotdown(PhotonHelicopterBase helo, int team)
	{
		if(helo is PhotonLocalHelicopter)
		{
			Debug.Log("HistoricMissionMaster got LOCAL helicopter shotdown for " + helo.GetModelName() + " of team " + team);
			CurrentMission.PlayerHelicopterDead();
		}
		else
		{
			Debug.Log("HistoricMissionMaster got REMOTE helicopter shotdown for " + helo.GetModelName() + " of team " + team);
		}
	}
}
