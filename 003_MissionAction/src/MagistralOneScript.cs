/*
 * Scripts a timed escort mission, driven by repeated PerformMission calls. Clock thresholds start
 * opening chatter and the convoy spawn, then a primary infantry objective, then three secondary
 * vehicle waves, then a medevac helicopter. Distance checks against the friendly spawn fire
 * chatter once each: one when the camera comes near, and two as the convoy lead closes in.
 * LaunchVaga fills vagaLead and LaunchMedevac fills medHelo, landingPosition and landingTime. The
 * later distance checks read those fields, so they stay idle until those calls have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;

[SkipRename]
public class MagistralOneScript : CampaignMission
{
	[SkipRename]
	public InfantryUnitSpawn friendlySpawn;

	[SkipRename]
	public AirFlightDescriptor medHeliFlight;

	[SkipRename]
	public List<InfantryUnitSpawn> firstWaveInfantry;

	[SkipRename]
	public List<UnitSpawn> vehiclesFirst;

	[SkipRename]
	public List<UnitSpawn> vehiclesSecond;

	[SkipRename]
	public List<UnitSpawn> vehiclesThird;

	[SkipRename]
	public VehicleUnitSpawn vagaConvoy;

	/// <summary>
	/// Trigger times in seconds, compared through IsTimeFor. Each block sets its field to -1 as it
	/// fires. That is the same value takeoffChatterAt holds before a landing arms it, so -1 means
	/// disarmed and each timed block runs once.
	/// </summary>
	private float startChatterAt = 5f;

	private float firstWaveAt = 20f;

	private float vehiclesFirstAt = 150f;

	private float vehiclesSecondAt = 270f;

	private float vehiclesThirdAt = 390f;

	private float launchMedevacAt = 480f;

	/// <summary>
	/// One-shot latches for the distance-based chatter. Without them, the same sequence would
	/// restart on every call while the condition stays true.
	/// </summary>
	private bool vagaClose;

	private bool vagaHere;

	private bool visualRange;

	private bool heloLanding;

	/// <summary>
	/// Camera distance, in world units, from the friendly spawn that starts the visual-range
	/// chatter.
	/// </summary>
	private float visualDistance = 1000f;

	private float takeoffChatterAt = -1f;

	/// <summary>
	/// Default only: LaunchMedevac replaces it with the flight's first landing time before the
	/// landing check can use it.
	/// </summary>
	private float landingTime = 20f;

	private List<ChatterLine> startChatter = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 3f,
			L = "Khost.Scenario.Mission.1.Chatter.Start.1"
		},
		new ChatterLine
		{
			T = 15f,
			L = "Khost.Scenario.Mission.1.Chatter.Start.2"
		}
	};

	private List<ChatterLine> visualChatter = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 4f,
			L = "Khost.Scenario.Mission.1.Chatter.AfterLeavingBase.1"
		},
		new ChatterLine
		{
			T = 4f,
			L = "Khost.Scenario.Mission.1.Chatter.AfterLeavingBase.2"
		},
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.AfterLeavingBase.3"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.Approaching.1"),
		new ChatterLine(10f, "Khost.Scenario.Mission.1.Chatter.Approaching.2"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.Approaching.3")
	};

	private List<ChatterLine> armor1Minute = new List<ChatterLine>
	{
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.1"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.2")
	};

	private List<ChatterLine> primaryFail = new List<ChatterLine>
	{
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.3"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.4"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.5"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.6"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.7")
	};

	private List<ChatterLine> armoredHere = new List<ChatterLine>
	{
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.8"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.9"),
		new ChatterLine(4f, "Khost.Scenario.Mission.1.Chatter.ArmoredClose.10")
	};

	private List<ChatterLine> medHeloClose = new List<ChatterLine>
	{
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.1"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.2"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.3")
	};

	private List<ChatterLine> medHeloLanding = new List<ChatterLine>
	{
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.4"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedClose.5")
	};

	private List<ChatterLine> medHeloTakeoff = new List<ChatterLine>
	{
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.1"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.2"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.3"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.4"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.5"),
		new ChatterLine(5f, "Khost.Scenario.Mission.1.Chatter.MedLanded.6")
	};

	/// <summary>
	/// First vehicle LaunchVaga produces. It stays null until then, so the convoy distance checks
	/// null-guard it.
	/// </summary>
	private Vehicle vagaLead;

	private UFOHelicopter medHelo;

	private Vector3 landingPosition;

	public override void StartMission(HistoricMissionMaster missionMaster)
	{
		base.StartMission(missionMaster);
		Debug.Log("MagistralOneScript - Start!");
	}

	/// <summary>
	/// Runs each tick, and the base call always runs first. The checks below are independent ifs,
	/// so several triggers can fire in the same call.
	/// </summary>
	public override void PerformMission(bool missionStarted = false)
	{
		base.PerformMission(missionStarted);
		if (!missionStarted)
		{
			return;
		}
		if (IsTimeFor(startChatterAt))
		{
			startChatterAt = -1f;
			LaunchChatterSequence(startChatter);
			StartCoroutine(LaunchVaga());
		}
		if (IsTimeFor(firstWaveAt))
		{
			firstWaveAt = -1f;
			// List<T> is not covariant, so the infantry spawns are converted into a
			// List<UnitSpawn> for the objective.
			MissionMaster.MissionSearchAndDestroyInfantry missionSearchAndDestroyInfantry = new MissionMaster.MissionSearchAndDestroyInfantry(firstWaveInfantry.ConvertAll((Converter<InfantryUnitSpawn, UnitSpawn>)((InfantryUnitSpawn ius) => ius)));
			missionSearchAndDestroyInfantry.SetDeadline(270f);
			missionSearchAndDestroyInfantry.Prepare(master);
			missionSearchAndDestroyInfantry.isPrimary = true;
			AddSandboxMission(missionSearchAndDestroyInfantry);
		}
		if (IsTimeFor(vehiclesFirstAt))
		{
			vehiclesFirstAt = -1f;
			// Every spawn in the wave is respawned, but the destroy objective targets only
			// vehiclesFirst.Random(). This wave and the next two are secondary, so only the
			// infantry objective above is primary.
			vehiclesFirst.ForEach(delegate(UnitSpawn us)
			{
				TriggerRespawn(us);
			});
			MissionMaster.MissionDestroyVehicles missionDestroyVehicles = new MissionMaster.MissionDestroyVehicles(vehiclesFirst.Random());
			missionDestroyVehicles.SetDeadline(240f);
			missionDestroyVehicles.Prepare(master);
			missionDestroyVehicles.isSecondary = true;
			AddSandboxMission(missionDestroyVehicles);
		}
		if (IsTimeFor(vehiclesSecondAt))
		{
			vehiclesSecondAt = -1f;
			vehiclesSecond.ForEach(delegate(UnitSpawn us)
			{
				TriggerRespawn(us);
			});
			MissionMaster.MissionDestroyVehicles missionDestroyVehicles2 = new MissionMaster.MissionDestroyVehicles(vehiclesSecond.Random());
			missionDestroyVehicles2.SetDeadline(240f);
			missionDestroyVehicles2.Prepare(master);
			missionDestroyVehicles2.isSecondary = true;
			AddSandboxMission(missionDestroyVehicles2);
		}
		if (IsTimeFor(vehiclesThirdAt))
		{
			vehiclesThirdAt = -1f;
			vehiclesThird.ForEach(delegate(UnitSpawn us)
			{
				TriggerRespawn(us);
			});
			MissionMaster.MissionDestroyVehicles missionDestroyVehicles3 = new MissionMaster.MissionDestroyVehicles(vehiclesThird.Random());
			missionDestroyVehicles3.SetDeadline(240f);
			missionDestroyVehicles3.Prepare(master);
			missionDestroyVehicles3.isSecondary = true;
			AddSandboxMission(missionDestroyVehicles3);
		}
		if (!visualRange && DistanceToCamera(friendlySpawn.transform.position) < visualDistance)
		{
			visualRange = true;
			LaunchChatterSequence(visualChatter);
		}
		// There are two thresholds on the same distance. At 650 the one-minute warning plays, and
		// at 100 the arrival chatter plays. If the lead first appears already inside 100, both
		// fire in the same call.
		if (!vagaClose && vagaLead != null && Vector3.Distance(friendlySpawn.transform.position, vagaLead.transform.position) < 650f)
		{
			vagaClose = true;
			LaunchChatterSequence(armor1Minute);
		}
		if (!vagaHere && vagaLead != null && Vector3.Distance(friendlySpawn.transform.position, vagaLead.transform.position) < 100f)
		{
			vagaHere = true;
			LaunchChatterSequence(armoredHere);
		}
		if (IsTimeFor(launchMedevacAt))
		{
			launchMedevacAt = -1f;
			LaunchMedevac();
			LaunchChatterSequence(medHeloClose);
		}
		// medHelo stays null until LaunchMedevac runs at the 480 s trigger, so this check cannot
		// fire before that.
		if (!heloLanding && medHelo != null && Vector3.Distance(medHelo.transform.position, landingPosition) < 300f)
		{
			heloLanding = true;
			LaunchChatterSequence(medHeloLanding);
			// Arms the takeoff chatter relative to the moment of arrival. For example, at 500 s
			// with a landingTime of 20, takeoffChatterAt becomes 520.
			takeoffChatterAt = SecondsSinceStart() + landingTime;
		}
		if (IsTimeFor(takeoffChatterAt))
		{
			takeoffChatterAt = -1f;
			LaunchChatterSequence(medHeloTakeoff);
		}
	}

	private IEnumerator LaunchVaga()
	{
		// Spawns the convoy one unit at a time, 3 s apart, on the player's team along its special
		// path. With four units, the last one appears 9 s after the first.
		foreach (MissionMaster.UnitChoice unit in vagaConvoy.units)
		{
			Vehicle produced = vagaConvoy.ProduceVehicle(unit.prefab.name, master.PlayerTeam, 0f, vagaConvoy.specialPath);
			// Only the first vehicle produced becomes the lead that the distance checks track.
			if (vagaLead == null)
			{
				vagaLead = produced;
			}
			yield return new WaitForSeconds(3f);
		}
	}

	private void LaunchMedevac()
	{
		// landingPoint and landingTimes must each have at least one entry, because index 0 is read
		// from both.
		medHelo = HelicopterLoader.Ref.LoadAIHelicopter("Mi-8MTV", 1, medHeliFlight, 0, false, 0);
		landingPosition = medHeliFlight.landingPoint[0].position;
		landingTime = medHeliFlight.landingTimes[0];
	}

	public override bool IsEvacuationMission
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Win threshold of 10 primaries, while PrimariesFailLimitToWinByTime below is 0.
	/// </summary>
	public override int PrimariesToWin
	{
		get
		{
			return 10;
		}
	}

	public override int PrimariesFailLimitToWinByTime
	{
		get
		{
			return 0;
		}
	}

	protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
	{
		base.ObjectiveCompleted(objective);
		Debug.LogFormat("MagistralOneScript - ObjectiveCompleted!, type = {0}, isPrimary = {1}", new object[2]
		{
			objective.MissionType,
			objective.isPrimary
		});
	}

	protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
	{
		base.ObjectiveFailed(objective);
		// Only primary failures play the failure chatter. Secondary vehicle objectives fail
		// silently apart from the log.
		if (objective.isPrimary)
		{
			LaunchChatterSequence(primaryFail);
		}
		Debug.LogFormat("MagistralOneScript - ObjectiveFailed!, type = {0}, isPrimary = {1}", new object[2]
		{
			objective.MissionType,
			objective.isPrimary
		});
	}
}
