/*
 * Scripts a timed paratrooper-drop mission with support strikes the player can call.
 * PerformMission launches the transport coroutine at 30 s and adds two objective groups, at 40 s
 * and 420 s, whose deadlines run to mission end. It also polls whether the squad has no strike
 * left and then grants a random one. StrikePoped is registered as the squad's strike callback. It
 * plays chatter, starts an attack-aircraft flyby for bomb strikes, and pushes the next grant check
 * 22 s into the future. RemoveBombsIn takes back an unused bomb strike after 55 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;

[SkipRename]
public class MagistralThreeScript : CampaignMission
{
	[SkipRename]
	public AirplaneObject An12Prefab;

	[SkipRename]
	public AirplaneObject Su25Prefab;

	[SkipRename]
	public AirplaneObject Su24Prefab;

	[SkipRename]
	public AirdropObject ParatrooperPrefab;

	[SkipRename]
	public Transform AN12RouteRoot;

	[SkipRename]
	public Transform airdropPoint1;

	[SkipRename]
	public Transform airdropPoint2;

	[SkipRename]
	public Transform airdropPoint3;

	[SkipRename]
	public List<InfantryUnitSpawn> infantry1;

	[SkipRename]
	public List<InfantryUnitSpawn> infantry2;

	[SkipRename]
	public List<InfantryUnitSpawn> infantry3;

	[SkipRename]
	public List<InfantryUnitSpawn> infantry4;

	[SkipRename]
	public List<VehicleUnitSpawn> vehicles5;

	[SkipRename]
	public List<VehicleUnitSpawn> vehicles6;

	[SkipRename]
	public List<VehicleUnitSpawn> vehicles7;

	/// <summary>
	/// Trigger times in seconds, compared through IsTimeFor. Each one-shot field is set to -1 as it
	/// fires. nextAirCheckAt is the exception: it is repeatedly moved forward rather than disarmed.
	/// </summary>
	private float launchAN12At = 30f;

	private float nextAirCheckAt = 10f;

	private float firstTargetGroupAt = 40f;

	private float secondTargetGroupAt = 420f;

	private List<ChatterLine> an12In = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.Drop.1"
		},
		new ChatterLine
		{
			T = 25f,
			L = "Khost.Scenario.Mission.3.Chatter.Drop.2"
		},
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.Drop.3"
		}
	};

	private List<ChatterLine> an12Out = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.Drop.4"
		},
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.Drop.5"
		}
	};

	private List<ChatterLine> mlrsAdded = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 6f,
			L = "Khost.Scenario.Mission.3.Chatter.MLRSAttack.1"
		}
	};

	private List<ChatterLine> mlrsDrop = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.MLRSAttack.2"
		},
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.MLRSAttack.3"
		}
	};

	private List<ChatterLine> artyAdded = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 4f,
			L = "Khost.Scenario.Mission.3.Chatter.ArtilleryAttack.1"
		}
	};

	private List<ChatterLine> artyDrop = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.ArtilleryAttack.2"
		}
	};

	private List<ChatterLine> su25added = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 2f,
			L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.1"
		}
	};

	private List<ChatterLine> su25drop = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.2"
		},
		new ChatterLine
		{
			T = 3f,
			L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.3"
		},
		new ChatterLine
		{
			T = 4f,
			L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.4"
		}
	};

	private List<ChatterLine> su25hit = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 3f,
			L = "Khost.Scenario.Mission.3.Chatter.Su25Attack.5"
		}
	};

	private List<ChatterLine> su25removed = new List<ChatterLine>
	{
		new ChatterLine
		{
			T = 5f,
			L = "Khost.Scenario.Mission.3.Chatter.BombAttack.Failed"
		}
	};

	public override void StartMission(HistoricMissionMaster missionMaster)
	{
		base.StartMission(missionMaster);
		Debug.Log("MagistralThreeScript - Start!");
	}

	public override void PerformMission(bool missionStarted = false)
	{
		base.PerformMission(missionStarted);
		if (!missionStarted)
		{
			return;
		}
		if (IsTimeFor(launchAN12At))
		{
			launchAN12At = -1f;
			StartCoroutine(LaunchAndControlAN12());
		}
		// A strike is granted only when the squad holds none. While one is held, the check repeats
		// every 10 s.
		if (IsTimeFor(nextAirCheckAt))
		{
			if (PlayerData.CurrentSquad.Features.AvailableStrikes.Count == 0)
			{
				// A single roll splits three ways. Above 0.7 gives a bomb strike (about 30%).
				// Above 0.35 gives an MLRS strike (about 35%). Anything else gives artillery
				// (about 35%).
				float num = UnityEngine.Random.Range(0f, 1f);
				if (num > 0.7f)
				{
					PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
					PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.BombStrike);
					// Only bomb strikes expire. MLRS and artillery stay until used.
					StartCoroutine(RemoveBombsIn(55f));
					LaunchChatterSequence(su25added);
				}
				else if (num > 0.35f)
				{
					PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
					PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.GradStrike);
					LaunchChatterSequence(mlrsAdded);
				}
				else
				{
					PlayerData.CurrentSquad.Features.SetCallback(StrikePoped);
					PlayerData.CurrentSquad.Features.AddStrike(SquadFeatures.StrikeAbility.ArtyStrike);
					LaunchChatterSequence(artyAdded);
				}
				// Adds to the scheduled time, not to now. A grant at the 10 s check makes the next
				// check at 70 s, unless StrikePoped resets it sooner.
				nextAirCheckAt += 60f;
			}
			else
			{
				nextAirCheckAt += 10f;
			}
		}
		if (IsTimeFor(firstTargetGroupAt))
		{
			firstTargetGroupAt = -1f;
			// The first group adds three primaries: two infantry and one vehicle. The second group
			// adds two more, matching the PrimariesToWin value of 5.
			MissionMaster.MissionSearchAndDestroyInfantry missionSearchAndDestroyInfantry = new MissionMaster.MissionSearchAndDestroyInfantry(infantry1.ConvertAll((Converter<InfantryUnitSpawn, UnitSpawn>)((InfantryUnitSpawn ius) => ius)));
			missionSearchAndDestroyInfantry.SetDeadline(TimeTillEnd());
			missionSearchAndDestroyInfantry.Prepare(master);
			missionSearchAndDestroyInfantry.isPrimary = true;
			AddSandboxMission(missionSearchAndDestroyInfantry);
			MissionMaster.MissionSearchAndDestroyInfantry missionSearchAndDestroyInfantry2 = new MissionMaster.MissionSearchAndDestroyInfantry(infantry2.ConvertAll((Converter<InfantryUnitSpawn, UnitSpawn>)((InfantryUnitSpawn ius) => ius)));
			missionSearchAndDestroyInfantry2.SetDeadline(TimeTillEnd());
			missionSearchAndDestroyInfantry2.Prepare(master);
			missionSearchAndDestroyInfantry2.isPrimary = true;
			AddSandboxMission(missionSearchAndDestroyInfantry2);
			MissionMaster.MissionDestroyVehicles missionDestroyVehicles = new MissionMaster.MissionDestroyVehicles(vehicles5.Random());
			missionDestroyVehicles.SetDeadline(TimeTillEnd());
			missionDestroyVehicles.Prepare(master);
			missionDestroyVehicles.isPrimary = true;
			AddSandboxMission(missionDestroyVehicles);
		}
		if (IsTimeFor(secondTargetGroupAt))
		{
			secondTargetGroupAt = -1f;
			MissionMaster.MissionSearchAndDestroyInfantry missionSearchAndDestroyInfantry3 = new MissionMaster.MissionSearchAndDestroyInfantry(infantry3.ConvertAll((Converter<InfantryUnitSpawn, UnitSpawn>)((InfantryUnitSpawn ius) => ius)));
			missionSearchAndDestroyInfantry3.SetDeadline(TimeTillEnd());
			missionSearchAndDestroyInfantry3.Prepare(master);
			missionSearchAndDestroyInfantry3.isPrimary = true;
			AddSandboxMission(missionSearchAndDestroyInfantry3);
			MissionMaster.MissionSearchAndDestroyInfantry missionSearchAndDestroyInfantry4 = new MissionMaster.MissionSearchAndDestroyInfantry(infantry4.ConvertAll((Converter<InfantryUnitSpawn, UnitSpawn>)((InfantryUnitSpawn ius) => ius)));
			missionSearchAndDestroyInfantry4.SetDeadline(TimeTillEnd());
			missionSearchAndDestroyInfantry4.Prepare(master);
			// The fourth infantry group and the vehicles7 target are secondary, so they do not
			// count toward the five primaries.
			missionSearchAndDestroyInfantry4.isSecondary = true;
			AddSandboxMission(missionSearchAndDestroyInfantry4);
			MissionMaster.MissionDestroyVehicles missionDestroyVehicles2 = new MissionMaster.MissionDestroyVehicles(vehicles6.Random());
			missionDestroyVehicles2.SetDeadline(TimeTillEnd());
			missionDestroyVehicles2.Prepare(master);
			missionDestroyVehicles2.isPrimary = true;
			AddSandboxMission(missionDestroyVehicles2);
			MissionMaster.MissionDestroyVehicles missionDestroyVehicles3 = new MissionMaster.MissionDestroyVehicles(vehicles7.Random());
			missionDestroyVehicles3.SetDeadline(TimeTillEnd());
			missionDestroyVehicles3.Prepare(master);
			missionDestroyVehicles3.isSecondary = true;
			AddSandboxMission(missionDestroyVehicles3);
		}
	}

	/// <summary>
	/// Called back when the player uses a strike. The bomb strike aims the flyby at the strike
	/// point currently held by the mortars controller.
	/// </summary>
	private void StrikePoped(SquadFeatures.StrikeAbility typeOfStrike)
	{
		switch (typeOfStrike)
		{
		case SquadFeatures.StrikeAbility.BombStrike:
			LaunchSu25FlyBy(Singleton<MatchLogic>.Instance.MortarsController.StrikeAimPoint);
			LaunchChatterSequence(su25drop);
			break;
		case SquadFeatures.StrikeAbility.GradStrike:
			LaunchChatterSequence(mlrsDrop);
			break;
		case SquadFeatures.StrikeAbility.ArtyStrike:
			LaunchChatterSequence(artyDrop);
			break;
		}
		// Measured from now. A strike used at 40 s schedules the next check for 62 s, overriding
		// any later check already set.
		nextAirCheckAt = SecondsSinceStart() + 22f;
	}

	private IEnumerator RemoveBombsIn(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		// Removes the strike only if the bomb is still next in line. If the player already used
		// it, or another strike is on top, nothing happens.
		if (PlayerData.CurrentSquad.Features.ShowNextStrike() == SquadFeatures.StrikeAbility.BombStrike)
		{
			PlayerData.CurrentSquad.Features.PopOneStrike(true);
			LaunchChatterSequence(su25removed);
		}
	}

	/// <summary>
	/// Builds a V-shaped pass at 400 units of altitude. The aircraft enters at -x/+z from the turn
	/// point, crosses it, and leaves at +x/+z, with each offset drawn between 1400 and 1800. The
	/// Vector2 y maps to world z.
	/// </summary>
	private void LaunchSu25FlyBy(Vector2 turnPoint)
	{
		float num = 400f;
		// For example, with the turn point at (0,0) and draws of 1500 and 1600, the entry point is
		// (-1500, 400, 1600).
		Vector3 vector = new Vector3(turnPoint.x - UnityEngine.Random.Range(1400f, 1800f), num, turnPoint.y + UnityEngine.Random.Range(1400f, 1800f));
		Vector3 vector2 = new Vector3(turnPoint.x + UnityEngine.Random.Range(1400f, 1800f), num, turnPoint.y + UnityEngine.Random.Range(1400f, 1800f));
		List<AirplaneFlyBy.FlightWaypoint> path = AirplaneFlyBy.ConstructFlightPlan(new List<Vector2>
		{
			vector.GetXZ(),
			turnPoint,
			vector2.GetXZ()
		}, 20f, num);
		// The spawn heading keeps only the yaw toward the turn point, so the aircraft starts level
		// even if entry and turn heights differ.
		Quaternion quaternion = Quaternion.LookRotation(new Vector3(turnPoint.x, num, turnPoint.y) - vector);
		Quaternion rotation = Quaternion.Euler(0f, quaternion.eulerAngles.y, 0f);
		AirplaneFlyBy airplaneFlyBy = HelicopterLoader.Ref.LoadAirplaneFlyBy(Su25Prefab, path, vector, rotation);
		Debug.Log("MagistralThreeScript - strike flyby started");
	}

	private IEnumerator LaunchAndControlAN12()
	{
		// The route root needs at least two children. The first two set the spawn point and
		// heading at 700 units of altitude.
		Vector3 startPosition = new Vector3(AN12RouteRoot.GetChild(0).position.x, 700f, AN12RouteRoot.GetChild(0).position.z);
		Vector3 secondPosition = new Vector3(AN12RouteRoot.GetChild(1).position.x, 700f, AN12RouteRoot.GetChild(1).position.z);
		Quaternion lookDirection = Quaternion.LookRotation(secondPosition - startPosition);
		Quaternion lookDirectionOnlyY = Quaternion.Euler(0f, lookDirection.eulerAngles.y, 0f);
		List<AirplaneFlyBy.FlightWaypoint> flightPlan = AirplaneFlyBy.ConstructFlightPlan(AN12RouteRoot, 240f, 700f);
		// Waits one frame before loading the transport.
		yield return null;
		AirplaneFlyBy flyBy = HelicopterLoader.Ref.LoadAirplaneFlyBy(An12Prefab, flightPlan, startPosition, lookDirectionOnlyY);
		Debug.Log("MagistralThreeScript - flyby started");
		// Polls every 0.1 s for horizontal distance only. Each drop point is watched in turn, so
		// the route must pass within 100 units of points 1, 2 and 3 in that order, or the
		// coroutine waits here indefinitely.
		while (Vector2.Distance(flyBy.transform.position.GetXZ(), airdropPoint1.position.GetXZ()) > 100f)
		{
			yield return new WaitForSeconds(0.1f);
		}
		Debug.Log("first set of drops in 5 seconds");
		yield return new WaitForSeconds(5f);
		// The inbound chatter plays only before the first drop set, and the outbound chatter only
		// after the third.
		LaunchChatterSequence(an12In);
		yield return null;
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(1f);
			// Each set drops ten paratroopers one second apart, at wherever the transport is at
			// that moment. Each drop spreads along the flight path over about 10 s, and all drops
			// join the player's team.
			Airdrop airdrop = HelicopterLoader.Ref.LoadAirdrop(ParatrooperPrefab, flyBy.transform.position, 180f, master.PlayerTeam);
		}
		while (Vector2.Distance(flyBy.transform.position.GetXZ(), airdropPoint2.position.GetXZ()) > 100f)
		{
			yield return new WaitForSeconds(0.1f);
		}
		Debug.Log("second set of drops in 5 seconds");
		yield return new WaitForSeconds(5f);
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(1f);
			Airdrop airdrop = HelicopterLoader.Ref.LoadAirdrop(ParatrooperPrefab, flyBy.transform.position, 180f, master.PlayerTeam);
		}
		while (Vector2.Distance(flyBy.transform.position.GetXZ(), airdropPoint3.position.GetXZ()) > 100f)
		{
			yield return new WaitForSeconds(0.1f);
		}
		Debug.Log("third set of drops in 5 seconds");
		yield return new WaitForSeconds(5f);
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(1f);
			Airdrop airdrop = HelicopterLoader.Ref.LoadAirdrop(ParatrooperPrefab, flyBy.transform.position, 180f, master.PlayerTeam);
		}
		LaunchChatterSequence(an12Out);
		yield return null;
	}

	public override bool IsEvacuationMission
	{
		get
		{
			return true;
		}
	}

	public override int PrimariesToWin
	{
		get
		{
			return 5;
		}
	}

	protected override void ObjectiveCompleted(MissionMaster.SandboxMission objective)
	{
		base.ObjectiveCompleted(objective);
		Debug.Log("MagistralThreeScript - ObjectiveCompleted!, type = " + objective.MissionType);
	}

	protected override void ObjectiveFailed(MissionMaster.SandboxMission objective)
	{
		base.ObjectiveFailed(objective);
		Debug.Log("MagistralThreeScript - ObjectiveFailed!, type = " + objective.MissionType);
	}
}
