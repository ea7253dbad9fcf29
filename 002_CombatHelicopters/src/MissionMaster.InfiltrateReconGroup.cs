/*
 * Runs a mission to land a recon team of two to four player soldiers inside a circle around a
 * random infantry spawn point. The deployed count is a fresh count of player soldiers inside that
 * circle, refreshed by RegularConditionRefresh and IsDropoffPossibleFor. The mission completes
 * once that count reaches the target. GetDropoffLocationFor offers a landing point by probing the
 * terrain, and signal smoke at the center is placed in Prepare and PrepareAfterNetwork and removed
 * in CleanUp.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public class InfiltrateReconGroup : SandboxMission, IMissionWithSoldierDrop, IMissionWithLandingZoneEvac
	{
		public Vector3 around;
		public float radius;
		public int amountOfSoldiersToDeploy;
		public LandingZone alternativeEvac;

		private int SoldiersDeployedAlready = 0;

		public bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team)
		{
			if (master.PlayerTeam != team)
            {
				return false;
            }
			RecalculateSoldiersDeployedAlready(master);
			if (SoldiersDeployedAlready >= amountOfSoldiersToDeploy)
            {
				return false;
            }
			// Distance is measured on the horizontal plane against the caller's radius parameter,
			// which hides the mission's own radius field.
			return Vector2.Distance(around.GetXZ(), pos.GetXZ()) < radius;
		}

		public Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team)
		{
			if (master.PlayerTeam != team)
			{
				return Vector3.zero;
			}
			// This uses the count from the latest recount, since this method does not recount.
			if (SoldiersDeployedAlready >= amountOfSoldiersToDeploy)
			{
				return Vector3.zero;
			}
			var center = around;
			float itemRadius = this.radius;

			// Try to find a place for infantry landing
			float coneAngle = 120.0f;
			// At most three attempts are made. After each miss the bearing turns by a random 12 to
			// 240 degrees, which is 0.1 and 2 times the 120-degree cone.
			float bearing = UnityEngine.Random.Range(0f, 360f);
			int failsafe = 0;
			while (failsafe < 3)
			{
				float dist = UnityEngine.Random.Range(2, itemRadius);
				// The probe starts 201 units above a point that lies between 2 units and the
				// mission radius from the center.
				var local = Quaternion.Euler(0, bearing, 0) * Vector3.forward * dist + Vector3.up * 201;
				RaycastHit hit;

				var castOrigin = center + local;
				var castTo = castOrigin - Vector3.up;

				// A 6-unit capsule swept down for up to 400 units must hit the Ground layer on a
				// slope under 45 degrees.
				if (Physics.CapsuleCast(castOrigin, castTo, 6f, Vector3.down, out hit, 400) &&
					hit.collider.gameObject.layer == UnityConstants.Layers.Ground && Vector3.Angle(hit.normal, Vector3.up) < 45)
				{
					RaycastHit hitCheck;
					// A second ray 0.7 units to the left must land within 5 units of the same
					// height, which rejects spots on a sharp step.
					if (Physics.Raycast(castOrigin + Vector3.left * 0.7f, Vector3.down, out hitCheck, 500) &&
						Mathf.Abs(hit.point.y - hitCheck.point.y) < 5.0f)
					{
						Debug.DrawLine(hit.point, hit.point + 20 * hit.normal, Color.red, 120f);
						return hit.point;
					}
				}
				failsafe += 1;
				bearing += UnityEngine.Random.Range(0.1f * coneAngle, 2.0f * coneAngle);
			}
			// Vector3.zero means no permitted or suitable spot, the same value the early exits
			// return.
			return Vector3.zero;
		}

		public bool IsEvacuationLocation(LandingZone lz)
		{
			return (alternativeEvac == lz);
		}

		public InfiltrateReconGroup(InfantryUnitSpawn spawn, LandingZone alternativeEvacZone)
		{
			MissionType = MISSION_INFIL_RECON_POST;

			CheckCompletionRegulary = true;

			alternativeEvac = alternativeEvacZone;
			around = spawn.GetRandomInfantryPosition();
			radius = spawn.radius;
			// The integer overload excludes its upper bound, so the target is 2, 3 or 4.
			amountOfSoldiersToDeploy = UnityEngine.Random.Range(2, 5);
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable result = GetMissionHashtable("new");
			result.Add("am", amountOfSoldiersToDeploy);
			result.Add("ar", around);
			result.Add("ra", radius);
			result.Add("lz", alternativeEvac.name);

			return result;
		}

		public InfiltrateReconGroup(Hashtable hash, MissionMaster master)
		{
			MissionType = MISSION_INFIL_RECON_POST;

			CheckCompletionRegulary = true;

			around = (Vector3)hash["ar"];
			radius = (float)hash["ra"];
			amountOfSoldiersToDeploy = (int)hash["am"];
			// The evacuation zone is optional on receipt and stays null when the key is absent.
			if (hash.ContainsKey("lz"))
			{
				alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
			}
			minimumDeadline = CalculateMinimumDeadlineFromMapSize();
		}

		public override void Prepare(MissionMaster master)
		{
			SignalSmokeEntity.EnsureSmokeIn(this.around, 30, JEMSingletonBehaviour<HelicopterLoader>.Instance.landingSignalSmoke);
		}

		public override void PrepareAfterNetwork(MissionMaster master)
		{
			SignalSmokeEntity.EnsureSmokeIn(this.around, 30, JEMSingletonBehaviour<HelicopterLoader>.Instance.landingSignalSmoke);
		}

		public override void CleanUp(MissionMaster master)
		{
			SignalSmokeEntity.RemoveSmokeAround(this.around, 30);
		}

		public override void RegularConditionRefresh(MissionMaster master)
		{
			RecalculateSoldiersDeployedAlready(master);
		}

		protected void RecalculateSoldiersDeployedAlready(MissionMaster master)
		{
			// Any player-team soldier inside the circle counts, however it got there.
			SoldiersDeployedAlready = Battlefield.GetSoldiersInRange(master.PlayerTeam, around, radius).Count;
		}

		public override bool IsCompleted(MissionMaster master)
		{
			return SoldiersDeployedAlready >= amountOfSoldiersToDeploy;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return (another is InfiltrateReconGroup && ((InfiltrateReconGroup)another).around == around);
		}

		public override string GetTaskString()
		{
			return string.Format(
				Localization.Get("Sandbox.Mission.InfiltrateReconGroup"),
				Mathf.Max(0, amountOfSoldiersToDeploy - SoldiersDeployedAlready),
				alternativeEvac.Alias
			);
		}

		public override List<Vector3> GetMapGridPositions()
		{
			List<Vector3> gridPositions = new List<Vector3>();
			gridPositions.Add(around);
			return gridPositions;
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}
}
