/*
 * Defines a mission to thin out an enemy vehicle group at a KillOrRescueOperation. Prepare fills
 * the location with infantry, with vehicles from the master's composition and with overwatch. It
 * then sets the success threshold to a quarter of the enemy vehicle count there. The threshold and
 * the location's position travel as mt and lo, and the hashtable constructor restores them,
 * resolving the location from its position. Completion is polled and depends only on the vehicle
 * count; infantry left alive does not matter.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionDestroyVehicleBuildup : SandboxMission
    {
        public KillOrRescueOperation location;
        public int minimumVehicleThreshold = 1;

        public MissionDestroyVehicleBuildup(KillOrRescueOperation spawn)
        {
            MissionType = Type.MissionDestroyVehicleBuildup;
            CheckCompletionRegulary = true;
            location = spawn;
        }

        public MissionDestroyVehicleBuildup(Hashtable hash, MissionMaster master)
        {
            MissionType = Type.MissionDestroyVehicleBuildup;
            CheckCompletionRegulary = true;
            minimumVehicleThreshold = (int)hash["mt"];
            Vector3 position = (Vector3)hash["lo"];

            this.location = master.GetKillOrRescueOperation(position);
            minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize();
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("mt", minimumVehicleThreshold);
            hash.Add("lo", location.transform.position);
            return hash;
        }

        public override void Prepare(MissionMaster master)
        {
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureVehicleFilling(master, master.GetVehicleComposition(false));
            location.EnsureOverwatchFilling(master);

            // Computed after the vehicle filling so that spawned vehicles count. The cast
            // truncates: 5 vehicles give a threshold of 1, and 3 give 0, meaning all of them must
            // be destroyed.
            minimumVehicleThreshold = (int)(location.GetEnemyVehicleCount(master) * 0.25f);
        }

        public override void CleanUp(MissionMaster master)
        {
            location.GradualFullCleaning(master);
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
        }

        public override bool IsCompleted(MissionMaster master)
        {
            // Uses the threshold fixed at preparation, not a fresh quarter of the current count.
            return location.GetEnemyVehicleCount(master) <= minimumVehicleThreshold;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            return false;
        }

        public override bool IsEqual(SandboxMission another)
        {
            return another is MissionDestroyVehicleBuildup && ((MissionDestroyVehicleBuildup)another).location == this.location;
        }

        public override string GetTaskString()
        {
            return string.Format(Localization.Get("Sandbox.Mission.DestroyVehicleBuildup"));
        }
        public override List<Vector3> GetMapGridPositions()
        {
            return new List<Vector3>() { location.transform.position };
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }
}
