/*
 * Runs a mission to destroy an enemy convoy fleeing from one landing zone to another. Both
 * constructors derive the minimum deadline from the route length plus the parking distance at the
 * destination. Prepare produces the convoy and stores its vehicle IDs, which the network data
 * carries. The mission completes once no listed vehicle is found alive, and the task text names
 * the destination only when the deadline is near or past.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public class StopRunawayConvoy : SandboxMission
	{
		public LandingZone convoyFrom;
		public LandingZone convoyTo;
		public List<int> targetList;

		public StopRunawayConvoy(LandingZone from, LandingZone to)
        {
			MissionType = MISSION_STOP_RUNAWAY_CONVOY;

			convoyFrom = from;
			convoyTo = to;

			var route = ((ConvoyZone)convoyFrom).GetConvoyRouteTo(convoyTo, true);
			var actualPathLength = PathMap.GetPathLength(route);
			// Parking distance is measured from the route's last point to the destination.
			// Example: a 900-unit path plus 60 units of parking gives 960 / 8 = 120 seconds.
			var parkingZoneDist = VehicleParking.GetParkingDistance(PathMap.GetPath(route).Last(), convoyTo.transform.position, convoyTo.zoneRadius);
			var minimumTime = (actualPathLength + parkingZoneDist) / 8f;
			minimumDeadline = minimumTime;

			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable result = GetMissionHashtable("new");
			result.Add("fr", convoyFrom.name);
			result.Add("on", convoyTo.name);
			result.Add("tl", targetList.ToArray());

			return result;
		}

		public StopRunawayConvoy(Hashtable hash, MissionMaster master)
		{
			var from = Battlefield.GetLandingZone((string)hash["fr"]);
			var to = Battlefield.GetLandingZone((string)hash["on"]);
			var targetsList = new List<int>((int[])hash["tl"]);
			convoyFrom = from;
			convoyTo = to;

			var route = ((ConvoyZone)convoyFrom).GetConvoyRouteTo(convoyTo, true);
			var actualPathLength = PathMap.GetPathLength(route);
			var parkingZoneDist = VehicleParking.GetParkingDistance(PathMap.GetPath(route).Last(), convoyTo.transform.position, convoyTo.zoneRadius);
			var minimumTime = (actualPathLength + parkingZoneDist) / 8f;
			MissionType = MISSION_STOP_RUNAWAY_CONVOY;
			minimumDeadline = minimumTime;
			targetList = targetsList;
			CheckCompletionRegulary = true;
		}

		public override void Prepare(MissionMaster master)
		{
			if (convoyFrom is ConvoyZone)
			{
				ConvoyZone convoyZone = (ConvoyZone)convoyFrom;
				// At least three vehicles are requested, more when the destination has more free
				// fortify positions for the enemy team.
				int amountVehiclesRequested = Mathf.Max(3, Battlefield.GetAmountOfFreeVehicleFortifyPositions(convoyTo, master.EnemyTeam));

				var vehiclesToUse = ((COINMissionMaster)master).CreateRunawayConvoyVehicles(amountVehiclesRequested);

				// Unless the mission came from network data, targetList is null until this line,
				// so Prepare must run before PrepareForNetwork and IsCompleted.
				targetList = convoyZone.ProduceAttackConvoyTo(convoyTo, vehiclesToUse, master.EnemyTeam);
			}
		}

		public override bool IsCompleted(MissionMaster master)
		{
			foreach (var id in targetList)
			{
				// Vehicles no longer known count as destroyed, and an empty list completes the
				// mission at once.
				var vehicle = Battlefield.GetVehicle(id);
				if (vehicle != null && !vehicle.IsDead())
				{
					return false;
				}
			}
			return true;
		}

		public override bool IsEqual(SandboxMission another)
		{
			// Missions match by origin alone, whatever the destination.
			return (another is StopRunawayConvoy && ((StopRunawayConvoy)another).convoyFrom == convoyFrom);
		}

		protected bool ShowWhereConvoyIsGoing()
        {
			if (IsDeadlineReached())
            {
				return true;
            }
			// A zero deadline keeps the destination hidden.
			if ((float)deadline == 0f)
            {
				return false;
            }
			// Otherwise the destination appears in the last 120 seconds, so 90 seconds left
			// reveals it and 150 does not.
			return ((float)deadline - Time.time) < 120f;
        }

		public override string GetTaskString()
		{
			if (!ShowWhereConvoyIsGoing())
            {
				return string.Format(
					Localization.Get("Sandbox.Mission.StopRunawayConvoy"),
					convoyFrom.Alias
				);
			} else
            {
				return string.Format(
					Localization.Get("Sandbox.Mission.StopRunawayConvoyFromAndTo"),
					convoyFrom.Alias,
					convoyTo.Alias
				);
			}
		}
	}
}
