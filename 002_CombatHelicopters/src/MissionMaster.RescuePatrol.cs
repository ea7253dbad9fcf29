/*
 * Drives a mission to evacuate a stranded allied patrol. Prepare fills the location with enemy
 * infantry, overwatch and the allies to rescue. It records their IDs and the rescue zone positions
 * and marks each zone with smoke, which PrepareAfterNetwork repeats on receipt. Evacuated soldiers
 * are dropped on each refresh, the mission completes when none remain, and it fails as soon as any
 * remaining evacuee is reported crashed. CleanUp clears the location and its smoke.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon;
using CombatHelicopters.HeliborneCommon.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public partial class MissionRescuePatrol : SandboxMission, IMissionWithLandingZoneEvac
	{
		public override void Prepare(MissionMaster master)
        {
			location.EnsureEnemyInfantryFilling(master);
			location.EnsureOverwatchFilling(master);
			// rescueZones is filled through the out parameter here, and it drives the smoke
			// placement below and in CleanUp.
			var alliesToRescue = location.EnsurePatrolRescueFilling(master, out rescueZones);
			infantryToEvac.AddRange(alliesToRescue.ConvertAll((war) => war.id));
			foreach (var place in rescueZones)
			{
				SignalSmokeEntity.EnsureSmokeIn(place, 30, null);
			}
		}

		public override void PrepareAfterNetwork(MissionMaster master)
		{
			foreach (var place in rescueZones)
			{
				SignalSmokeEntity.EnsureSmokeIn(place, 30, null);
			}
		}

		public override void CleanUp(MissionMaster master)
		{
			location.GradualFullCleaning(master);
			foreach (var place in rescueZones)
			{
				SignalSmokeEntity.RemoveSmokeAround(place, 30);
			}
		}

		public override void RegularConditionRefresh(MissionMaster master)
		{
			infantryToEvac.RemoveAll(soldierId => Battlefield.IsSoldierEvacuated(soldierId));
		}

		public override bool IsCompleted(MissionMaster master)
		{
			return infantryToEvac.Count == 0;
		}

		public override bool IsFailedAlready(MissionMaster master)
		{
			// Only evacuees still listed are checked, so soldiers already removed as evacuated
			// cannot fail the mission.
			var crashExist = infantryToEvac.Exists(soldierId => {
				if (Battlefield.IsEvacueeCrashed(soldierId))
                {
					Debug.LogFormat("MissionRescuePatrol IsFailedAlready check found crashed soldierId = {0}", soldierId);
					return true;
                } return false;
			});
			if (crashExist)
            {
				Debug.LogFormat("MissionRescuePatrol IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
			}
			return crashExist;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return (another is MissionRescuePatrol && ((MissionRescuePatrol)another).location == location);
		}

		public override string GetTaskString()
		{
			var total = infantryToEvac.Count;
			var onBoard = infantryToEvac.FindAll(sld => Battlefield.IsSoldierOnBoard(sld)).Count;
			// Example: 5 soldiers still to evacuate with 2 on board leave 3 on the ground.
			var leftOnGround = total - onBoard;
			return string.Format(
				Localization.Get("Sandbox.Mission.RescuePatrol"),
				leftOnGround, onBoard,
				(alternativeEvac == null) ? Localization.Get("Sandbox.Mission.ToBase") : string.Format(Localization.Get("Sandbox.Mission.ToBaseOrLandingZone"), alternativeEvac.Alias)
			);
		}

		public override List<Vector3> GetMapGridPositions()
		{
			List<Vector3> gridPositions = new List<Vector3>();
			gridPositions.Add(location.RescueZoneCenter);
			return gridPositions;
		}

		public override bool ShouldShowGridText()
		{
			return true;
		}
	}
}
