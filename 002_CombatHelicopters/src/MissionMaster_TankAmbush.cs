/*
 * Defines a mission to find and destroy an artillery position placed by a kill-or-rescue
 * operation. Prepare asks the operation to fill the sector and report where the artillery went,
 * and that location is sent over the network together with the operation position. The mission
 * completes once the operation reports no enemy vehicles, and it never fails early. The HUD hides
 * the grid map but shows a direction hint and the grid text.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;

public abstract partial class MissionMaster {
    // hunt a tank, return its actual spot
    public class ArtilleryHunt : SandboxMission {
        public KillOrRescueOperation location;
        /// <summary>
        /// Holds Vector3.zero until Prepare or the network constructor fills it in.
        /// </summary>
        public Vector3 artilleryLocation;

        public ArtilleryHunt(KillOrRescueOperation spawn) {
            location = spawn;
            MissionType = (int)SandboxMissionTypes.MISSION_ARTILLERY_HUNT;
            CheckCompletionRegulary = true;
            // The deadline floor comes from map size, the same way in both constructors.
            minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize();
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            var hash = GetMissionHashtable("new");
            hash.Add("lo", location.transform.position);
            hash.Add("al", artilleryLocation);
            return hash;
        }

        public ArtilleryHunt(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            Vector3 pos = (Vector3)hash["lo"] ;
            // The operation is looked up by its world position, which PrepareForNetwork sent under
            // "lo".
            location = master.GetKillOrRescueOperation(pos);
            artilleryLocation = (Vector3)hash["al"] ;

            MissionType = (int)SandboxMissionTypes.MISSION_ARTILLERY_HUNT;
            CheckCompletionRegulary = true;
            minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize(); 
        }

        public override void Prepare(MissionMaster master) {
            // The operation chooses the artillery spot and writes it back through the out
            // parameter.
            location.EnsureArtilleryHuntFilling(master, out artilleryLocation);
        } 

        // clean up the sector
        public override void CleanUp(MissionMaster master) {
            location.GradualFullCleaning(master);
        }

        public override void RegularConditionRefresh(MissionMaster master) {
        }

        public override bool IsCompleted(MissionMaster master) {
            // Any enemy vehicle left at the location keeps the mission open, not only the
            // artillery itself.
            return location.GetEnemyVehicleCount(master) == 0;
        }

        public override bool IsFailedAlready(MissionMaster master) {
            // Only success or the deadline can end this mission.
            return false;
        }

        public override bool IsEqual(SandboxMission another) {
            // Two hunts count as equal when they share an operation, whatever their artillery
            // location.
            return another is ArtilleryHunt && ((ArtilleryHunt)another).location == location;
        }

        public override string GetTaskString() {
            // The direction code is computed from the artillery location and mapped to a localized
            // direction name.
            return string.Format(CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.ArtilleryHunt"),
                    CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.ArtilleryHunt." + location.GetArtilleryDirectionCode(artilleryLocation)) // where is the tank? north/east/south/west from Norman Airstation
                );
        }

        public override bool ShouldShowGridMap() {
            return false;
        }

        public override List<Vector3> GetMapGridPositions() {
            // Zero means the location has not been set yet, so no grid position is reported.
            if (artilleryLocation != Vector3.zero) {
                List<Vector3> list = new List<Vector3>();
                list.Add(artilleryLocation);
                return list;
            }

            return new List<Vector3>();
        }

        public override bool ShouldShowGridText() {
            return true;
        }
    }
}
