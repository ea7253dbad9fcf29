/*
 * Runs a mission to destroy a convoy that is heading out from a vehicle outpost. Prepare spawns an
 * enemy convoy from the outpost when none is moving, then stores the vehicle IDs of the moving
 * convoy. PrepareForNetwork sends those IDs along with the outpost's position, and the Hashtable
 * constructor rebuilds the mission by finding the outpost at that position. Completion is polled
 * regularly and holds once no listed vehicle is found alive.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public class MissionDestroyAttackFromOutpost : SandboxMission
	{
		public List<int> targetList;
		public VehicleOutpost outpost;

		public MissionDestroyAttackFromOutpost(VehicleOutpost vehicleOutpost)
        {
			MissionType = MISSION_DESTROY_VEHICLE_OUTPOST_ATTACK;

			CheckCompletionRegulary = true;

			outpost = vehicleOutpost;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable result = GetMissionHashtable("new");
			result.Add("tl", targetList.ToArray());
			// The outpost is sent as its world position, and the receiving constructor turns it
			// back into an outpost through GetVehicleOutpost.
			result.Add("s", outpost.transform.position);

			return result;
		}

		public MissionDestroyAttackFromOutpost(Hashtable hash, MissionMaster master)
		{
			var targetsList = new List<int>((int[])hash["tl"]);
			var spawnPoint = (Vector3)hash["s"];
			var found = master.GetVehicleOutpost(spawnPoint);

			outpost = found;
			targetList = targetsList;

			MissionType = MISSION_DESTROY_VEHICLE_OUTPOST_ATTACK;

			CheckCompletionRegulary = true;
		}

		public override void Prepare(MissionMaster master)
        {
			if (!outpost.HasConvoyOnTheMove())
            {
				master.SpawnOneConvoyFromOutpost(outpost, master.EnemyTeam, null);
            }
			// This is read after the optional spawn, so the list covers a convoy that was just
			// produced. Unless the mission came from network data, targetList is null until this
			// line, so Prepare must run before PrepareForNetwork, IsCompleted and
			// GetMapGridPositions.
			targetList = outpost.GetOneConvoyOnTheMove();
		}

		public override bool IsCompleted(MissionMaster master)
		{
			foreach (var id in targetList)
			{
				// A vehicle the battlefield no longer knows counts as destroyed, and an empty
				// target list completes the mission at once.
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
			// Missions match by outpost reference alone, whatever their targets.
			return (another is MissionDestroyAttackFromOutpost && ((MissionDestroyAttackFromOutpost)another).outpost == outpost);
		}

		public override string GetTaskString()
		{
            // Attack outposts name their connected landing zone, while the patrol text takes no
            // arguments.
            if (outpost.IsAttackOutpost())
            {
				return string.Format(
					Localization.Get("Sandbox.Mission.DestroyOutpostAttack"),
					outpost.GetConnectedLandingZoneAlias()
				);
			} else
            {
				return string.Format(
					Localization.Get("Sandbox.Mission.DestroyOutpostPatrol")
				);
			}
		}

		public override bool ShouldShowGridMap()
		{
			return false;
		}

		public override List<Vector3> GetMapGridPositions()
		{
			List<Vector3> positions = new List<Vector3>();
			targetList.ForEach(id => {
				var vehicle = Battlefield.GetVehicle(id);
				// Only the null check filters here, so dead vehicles that are still known keep
				// their marker.
				if (vehicle != null)
				{
					positions.Add(vehicle.GetCenterPosition());
				}
			});
			return positions;
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}
}
