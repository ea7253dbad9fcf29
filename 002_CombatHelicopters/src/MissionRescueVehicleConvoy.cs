/*
 * Runs a rescue after a destroyed vehicle convoy. Prepare fills enemy infantry, vehicles and
 * overwatch, then has the operation place the survivors and report the destroyed vehicle
 * positions, and the survivors' ids become infantryToEvac. When a destroyed vehicle prefab exists,
 * those positions are marked with the prefab under smoke, both on the preparing side and, in
 * PrepareAfterNetwork, on receivers. Refreshes drop evacuated ids; the mission completes when none
 * remain and fails as soon as a remaining evacuee is reported crashed. destroyedVehiclesPositions
 * stays null until Prepare or the Hashtable constructor sets it, so PrepareForNetwork and CleanUp
 * need one of them to run first.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using System;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using CombatHelicopters.Enums;
using CombatHelicopters.Photon;
using CombatHelicopters.Common;

public abstract partial class MissionMaster : MonoBehaviour
{
    public class MissionRescueVehicleConvoy : SandboxMission, IMissionWithLandingZoneEvac
    {
        public KillOrRescueOperation location = default;
        public List<int> infantryToEvac = new List<int>();
        public List<Vector3> destroyedVehiclesPositions = default;
        public LandingZone alternativeEvac = default;

        public bool IsEvacuationLocation(LandingZone lz)
        {
            return lz == alternativeEvac;
        }

        public MissionRescueVehicleConvoy(KillOrRescueOperation spawn, LandingZone aEvacLZ)
        {
            MissionType = SandboxMissionType.RESCUE_VC;
            CheckCompletionRegulary = true;

            alternativeEvac = aEvacLZ;
            location = spawn;
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable table = GetMissionHashtable();
            
            table.Add("el", infantryToEvac.ToArray());
            table.Add("lo", location.transform.position);
            // The wreck positions are sent as an array so that receivers can place the same
            // markers.
            table.Add("dv", destroyedVehiclesPositions.ToArray());
            if (alternativeEvac != null)
            {
                table.Add("lz", alternativeEvac.name);
            }
            return table;
        }

        public MissionRescueVehicleConvoy(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxMissionType.RESCUE_VC;
            CheckCompletionRegulary = true;

            infantryToEvac = new List<int>((int[])hash["el"]);

            Vector3 location = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(location);

            destroyedVehiclesPositions = new List<Vector3>((Vector3[])hash["dv"]);

            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            }

            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }

        public override void Prepare(MissionMaster master)
        {
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureVehicleFilling(master, master.GetVehicleComposition());
            location.EnsureOverwatchFilling(master);

            // This filling call both returns the survivors and writes the wreck positions that the
            // markers and the network data use.
            List<WarriorController> rescued = location.EnsurePatrolRescueFilling(master, out destroyedVehiclesPositions);
            infantryToEvac.AddRange(rescued.ConvertAll(war => war.id));

            GameObject crashSitePrefab = master.GetDestroyedPatrolVehiclePrefab();
            if (crashSitePrefab != null)
            {
                // Any old smoke around the wrecks is removed before the new markers are placed.
                SignalSmokeEntity.RemoveSmokeAround(destroyedVehiclesPositions);
                SignalSmokeEntity.EnsureSmokeIn(destroyedVehiclesPositions, 30f, crashSitePrefab);
            }
        }

        public override void PrepareAfterNetwork(MissionMaster master)
        {
            GameObject crashSitePrefab = master.GetDestroyedPatrolVehiclePrefab();
            if (crashSitePrefab != null)
            {
                SignalSmokeEntity.EnsureSmokeIn(destroyedVehiclesPositions, 30f, crashSitePrefab);
            }
        }

        public override void CleanUp(MissionMaster master)
        {
            location.GradualFullCleaning(master);
            // Wreck smoke is removed here whether or not a prefab placed it.
            SignalSmokeEntity.RemoveSmokeAround(destroyedVehiclesPositions);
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
            // Any crashed evacuee fails the mission, and Exists stops at the first one it finds.
            bool result = infantryToEvac.Exists( soldierId =>
            {
                if (Battlefield.IsEvacueeCrashed(soldierId))
                {
                    Debug.LogFormat("MissionRescueVehicleConvoy IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                }
                return false;
            });
            
            if (result)
            {
                Debug.LogFormat("MissionRescueVehicleConvoy IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
            }

            return result;
        }

        public override bool IsEqual(SandboxMission another)
        {
            // This mission is equal only to another convoy rescue at the same operation.
            return another is MissionRescueVehicleConvoy && ((MissionRescueVehicleConvoy)another).location == location;
        }

        public override string GetTaskString()
        {
            int toEvac = infantryToEvac.Count;
            int onBoard = infantryToEvac.FindAll(sld => Battlefield.IsSoldierOnBoard(sld)).Count;
            int insideOfLZ = toEvac - onBoard;

            return string.Format(Localization.Get("Sandbox.Mission.RescueVehicleConvoy"), insideOfLZ, onBoard, alternativeEvac == null ? Localization.Get("Sandbox.Mission.ToBase") : string.Format(Localization.Get("Sandbox.Mission.ToBaseOrLandingZone"), alternativeEvac.Alias));
        }

        public override List<Vector3> GetMapGridPositions()
        {
            List<Vector3> result = new List<Vector3>();
            // The grid marks the operation's rescue zone center, not the wreck positions.
            result.Add(location.RescueZoneCenter);
            return result;
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }
}
