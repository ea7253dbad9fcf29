/*
 * Runs a mission to mark every enemy soldier and vehicle found around one or more infantry post
 * centers. Prepare collects the IDs found within each center's radius. RegularConditionRefresh
 * then drops those that are painted, dead or no longer known, and the mission completes when both
 * lists are empty. The ID lists and the centers are sent over the network.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public class ReconEnemyInfantryPost : SandboxMission
	{
		public List<Vector3> around;
		public List<float> radius;
		public List<int> infantryToSpot = new List<int>();
		public List<int> vehiclesToSpot = new List<int>();

		public ReconEnemyInfantryPost(InfantryUnitSpawn unitSpawn, EnhancedNationTeam enemyTeam)
		{
			MissionType = MISSION_RECON_INFANTRY_POST;

			CheckCompletionRegulary = true;

			around = new List<Vector3> { unitSpawn.GetInfantryPosition(enemyTeam) };
			radius = new List<float> { unitSpawn.radius };
		}

		public override void Prepare(MissionMaster master)
		{
			// around and radius are parallel lists, and index j pairs each center with its own
			// radius.
			for (int j = 0, jMax = around.Count; j < jMax; j++)
			{
				Vector3 pos = around[j];

				var soldiers = Battlefield.GetSoldiersInRange(master.EnemyTeam, pos, radius[j]);
				if (soldiers != null && soldiers.Count > 0)
				{
					infantryToSpot.AddRange(soldiers.ConvertAll<int>(sld => sld.id));
				}

				var vehicles = Battlefield.GetVehiclesInRange(master.EnemyTeam, pos, radius[j]);
				if (vehicles != null && vehicles.Count > 0)
				{
					vehiclesToSpot.AddRange(vehicles.ConvertAll<int>(veh => veh.id));
				}
			}
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable result = GetMissionHashtable("new");
			result.Add("is", infantryToSpot.ToArray());
			result.Add("vs", vehiclesToSpot.ToArray());
			result.Add("ar", around.ToArray());

			return result;
		}

		public ReconEnemyInfantryPost(Hashtable hash, MissionMaster master)
		{
			MissionType = MISSION_RECON_INFANTRY_POST;
			CheckCompletionRegulary = true;
			infantryToSpot = new List<int>((int[])hash["is"]);
			vehiclesToSpot = new List<int>((int[])hash["vs"]);
			around = new List<Vector3>((Vector3[])hash["ar"]);
		}

		public override void RegularConditionRefresh(MissionMaster master)
		{
			// An ID leaves the list once its soldier is missing, painted or dead, and vehicles
			// below follow the same rule.
			infantryToSpot.RemoveAll(soldierId =>
			{
				var warrior = Battlefield.GetWarrior(soldierId);
				if (warrior == null)
                {
					return true;
                }
				if (warrior.IsPainted() || warrior.IsDead())
				{
					return true;
				}
				return false;
			});
			if (vehiclesToSpot.Count > 0)
			{
				vehiclesToSpot.RemoveAll(vehicleId =>
				{
					var vehicle = Battlefield.GetVehicle(vehicleId);
					if (vehicle == null)
					{
						return true;
					}
					if (vehicle.IsPainted() || vehicle.IsDead())
					{
						return true;
					}
					return false;
				});
			}
		}

		public override bool IsCompleted(MissionMaster master)
		{
			// If Prepare found no enemies, the mission completes on its first check.
			return (vehiclesToSpot.Count == 0 && infantryToSpot.Count == 0);
		}

		public override bool IsEqual(SandboxMission another)
		{
			// Two recon missions match when they share any center position exactly.
			return (another is ReconEnemyInfantryPost && ((ReconEnemyInfantryPost)another).around.Exists(coord => around.Contains(coord)));
		}

		public override string GetTaskString()
		{
			// The count covers everything still unmarked, so 4 soldiers and 1 vehicle show 5.
			int allSpots = infantryToSpot.Count + vehiclesToSpot.Count;
			return string.Format(
				Localization.Get("Sandbox.Mission.ReconEnemyPost"),
				allSpots
			);
		}

		public override bool ShouldShowGridMap()
		{
			return false;
		}

		public override List<Vector3> GetMapGridPositions()
		{
			// This returns the mission's own list, so a caller that changes it changes the
			// mission's centers.
			return around;
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}
}
