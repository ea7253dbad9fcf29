/*
 * Runs a mission to keep a player logistics convoy alive on its way between two landing zones.
 * Both constructors derive a minimum deadline from the length of the convoy route and schedule the
 * start 60 seconds after creation. PerformDelayedStart then either spawns the convoy and records
 * its vehicle IDs, or marks the mission lost if the origin has changed hands. Success needs the
 * deadline to pass with at least one escorted vehicle alive, while failure follows a lost origin
 * or, once started, the loss of every vehicle.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon;
using CombatHelicopters.HeliborneCommon.Utils;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public class MissionEscortVehicleConvoy : SandboxMission
	{
		public LandingZone convoyFrom;
		public LandingZone convoyTo;
		public List<int> vehiclesToSupport = new List<int>();

		private bool lostBeforeStart = false;

		public MissionEscortVehicleConvoy(LandingZone from, LandingZone to)
        {
			MissionType = MISSION_ESCORT_VEHICLE_CONVOY;

			convoyFrom = from;
			convoyTo = to;

			// The origin must be a ConvoyZone or the cast throws. Example: a 640-unit route gives
			// 640 / 8 = 80 seconds, so minimumDeadline becomes 140. heliRouteLength adds nothing
			// while it is zero.
			var infRouteLength = PathMap.GetPathLength(((ConvoyZone)convoyFrom).GetConvoyRouteTo(convoyTo, true));
			var heliRouteLength = 0.0f;
			var timeTotal = (infRouteLength + heliRouteLength) / 8f;

			delayedStartTime = Time.time + 60f;
			minimumDeadline = 60f + timeTotal;

			CheckCompletionRegulary = true;
		}

		public override void SetDeadline(float inSeconds)
		{
			// Requests shorter than the minimum are raised to it; longer ones are kept as given,
			// so a nonzero minimum acts as a floor.
			if ((minimumDeadline != 0) && (inSeconds < minimumDeadline))
			{
				deadline = Time.time + minimumDeadline;
			} 
			else
			{
				deadline = Time.time + Mathf.Max(minimumDeadline, inSeconds);
			}
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable result = GetMissionHashtable("new");
			result.Add("fr", convoyFrom.name);
			result.Add("on", convoyTo.name);

			// Vehicle IDs exist only after the delayed start, so they are sent only from then on.
			if (HasDelayedStart() && DelayedStartPerformed)
			{
				result.Add("delay", true);
				DelayedStartSaveData(result);
			}

			return result;
		}

		public MissionEscortVehicleConvoy(Hashtable hash, MissionMaster master)
		{
			var from = Battlefield.GetLandingZone((string)hash["fr"]);
			var to = Battlefield.GetLandingZone((string)hash["on"]);
			convoyFrom = from;
			convoyTo = to;
			var infRouteLength = PathMap.GetPathLength(((ConvoyZone)convoyFrom).GetConvoyRouteTo(convoyTo, true));
			var heliRouteLength = 0.0f;
			var timeTotal = (infRouteLength + heliRouteLength) / 8f;
			MissionType = MISSION_ESCORT_VEHICLE_CONVOY;

			minimumDeadline = 60f + timeTotal;
			delayedStartTime = Time.time + 60f;
			CheckCompletionRegulary = true;

			// A "delay" key means the sender had already started the convoy. The IDs are loaded,
			// and the start time is placed two seconds in the past instead of 60 seconds ahead.
			if (hash.ContainsKey("delay"))
			{
				DelayedStartReceiveData(hash);
				DelayedStartPerformed = true;
				delayedStartTime = Time.time - 2.0f;
			}
		}

		public override void Prepare(MissionMaster master)
		{
			if (convoyFrom.team == (int)master.PlayerTeam)
			{
				// Ambushes are placed only when the player owns the origin, and they receive the
				// seconds left until the deadline, for example 140 when the deadline is 140
				// seconds away.
				master.SpawnAmbushesAlongRoute((ConvoyZone)convoyFrom, convoyTo, master.EnemyTeam, (float)deadline - Time.time);
			}
		}

		public override bool HasDelayedStart()
        {
			return true;
        }

		public override void PerformDelayedStart(MissionMaster master)
        {
			if (convoyFrom is ConvoyZone)
			{
				if (convoyFrom.team != (int)master.PlayerTeam)
				{
					lostBeforeStart = true;
				} else
                {
					ConvoyZone convoyZone = (ConvoyZone)convoyFrom;
					// At least two vehicles are requested, more when the destination has more free
					// fortify positions for the player. For example, 5 free positions request 5,
					// and none requests 2.
					int amountVehiclesRequested = Mathf.Max(2, Battlefield.GetAmountOfFreeVehicleFortifyPositions(convoyTo, master.PlayerTeam));
					// The master must be a COINMissionMaster, otherwise the cast throws.
					var vehiclesToUse = ((COINMissionMaster)master).CreateLogisticsConvoyVehicles(amountVehiclesRequested);

					vehiclesToSupport = convoyZone.ProduceAttackConvoyTo(convoyTo, vehiclesToUse, EnhancedNationTeam.Unknown);
				}
            }
			// This is set on both branches, so a lost origin also counts as started; IsCompleted
			// and IsFailedAlready test lostBeforeStart first.
			DelayedStartPerformed = true;
        }

		public override void DelayedStartSaveData(Hashtable data)
        {
			data.Add("vs", vehiclesToSupport.ToArray());
        }

		public override void DelayedStartReceiveData(Hashtable data)
        {
			vehiclesToSupport = new List<int>((int[])data["vs"]);
		}

		public override bool IsCompleted(MissionMaster master)
		{
			if (lostBeforeStart)
            {
				return false;
            }
			if (!DelayedStartPerformed)
            {
				return false;
            }
			bool oneAround = false;
			// Vehicles missing from the battlefield count as lost, so with an empty list the
			// mission can never complete.
			foreach (var id in vehiclesToSupport)
			{
				var vehicle = Battlefield.GetVehicle(id);
				if (vehicle != null && !vehicle.IsDead())
				{
					oneAround = true;
					break;
				}
			}
			return IsDeadlineReached() && oneAround;
		}

		public override bool IsFailedAlready(MissionMaster master)
		{
			if (lostBeforeStart)
            {
				return true;
            }
			if (!DelayedStartPerformed)
            {
				return false;
            }
			bool oneAround = false;
			foreach (var id in vehiclesToSupport)
			{
				var vehicle = Battlefield.GetVehicle(id);
				if (vehicle != null && !vehicle.IsDead())
				{
					oneAround = true;
					break;
				}
			}
			// Once started, an empty or fully destroyed convoy fails the mission.
			return !oneAround;
		}

		public override bool IsEqual(SandboxMission another)
		{
			bool isEqual = false;
			if (another is MissionEscortVehicleConvoy)
            {
				MissionEscortVehicleConvoy otherMission = (MissionEscortVehicleConvoy)another;
				// Two escorts match when they share a destination or run the same route in
				// reverse.
				if (otherMission.convoyTo == convoyTo)
                {
					isEqual = true;
                } else if (otherMission.convoyFrom == convoyTo && otherMission.convoyTo == convoyFrom)
                {
					isEqual = true;
                }
            }
			return isEqual;
		}

		public override string GetTaskString()
		{
			// Before the start, only the origin is named.
			if (!DelayedStartPerformed)
            {
				return string.Format(
					Localization.Get("Sandbox.Mission.EscortVehicleAttackPreparation"),
					convoyFrom.Alias
				);
			} else
            {
				return string.Format(
					Localization.Get("Sandbox.Mission.EscortVehicleAttackStarted"),
					convoyFrom.Alias,
					convoyTo.Alias
				);
			}
		}
	}
}
