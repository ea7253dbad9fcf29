/*
 * Runs a mission to deliver cargo to a landing zone. Only the zone's name is sent over the
 * network, and the receiving constructor also derives a minimum deadline from the map size.
 * Prepare has nothing to spawn.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using Newtonsoft.Json;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour
{
	public class MissionTransferCargo : SandboxMission
	{
		public LandingZone placeNear;

		public MissionTransferCargo(LandingZone whereTo)
        {
			MissionType = MISSION_TRANSFER_CARGO;

			CheckCompletionRegulary = true;

			placeNear = whereTo;
        }

		public override void Prepare(MissionMaster master)
		{

		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable result = GetMissionHashtable("new");
			result.Add("lz", placeNear.name);

			return result;
		}

		public MissionTransferCargo(Hashtable hash, MissionMaster master)
		{
			MissionType = MISSION_TRANSFER_CARGO;

			CheckCompletionRegulary = true;

			placeNear = Battlefield.GetLandingZone((string)hash["lz"]);
			minimumDeadline = CalculateMinimumDeadlineFromMapSize();
		}

		public override bool IsCompleted(MissionMaster master)
		{
			// Completes once any cargo is reported deployed within 100 units of the zone's
			// position.
			return CargoSystem.IsAnyCargoDeployedNear(placeNear.transform.position, 100f);
		}

		public override bool IsFailedAlready(MissionMaster master)
		{
			// This mission never fails by its own check.
			return false;
		}

		public override bool IsEqual(SandboxMission another)
		{
			// Missions match by destination zone alone.
			return (another is MissionTransferCargo && ((MissionTransferCargo)another).placeNear == placeNear);
		}

		public override string GetTaskString()
		{
			return string.Format(
				Localization.Get("Sandbox.Mission.TransferCargo"),
				placeNear.Alias
			);
		}
	}
}
