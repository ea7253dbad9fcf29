/*
 * Defines a mission to wear down enemy infantry gathered at a KillOrRescueOperation. Prepare fills
 * the location with enemy infantry and overwatch, then fixes the success threshold at a quarter of
 * the resulting enemy count. PrepareForNetwork sends that threshold as mt and the location's
 * position as lo. The hashtable constructor restores both, finding the location by its position.
 * Completion is polled, and the mission never fails on its own.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionDestroyInfantryBuildup : SandboxMission
    {
        public KillOrRescueOperation location;
        public int minimumInfantryThreshold = 1;

        public MissionDestroyInfantryBuildup(KillOrRescueOperation spawn)
        {
            MissionType = Type.MissionDestroyInfantryBuildup;
            CheckCompletionRegulary = true;
            location = spawn;
        }

        public MissionDestroyInfantryBuildup(Hashtable hash, MissionMaster master)
        {
            MissionType = Type.MissionDestroyInfantryBuildup;
            CheckCompletionRegulary = true;
            // The threshold comes from the sender's Prepare and is not recounted here.
            minimumInfantryThreshold = (int)hash["mt"];
            Vector3 position = (Vector3)hash["lo"];

            this.location = master.GetKillOrRescueOperation(position);
            minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize();
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("mt", minimumInfantryThreshold);
            hash.Add("lo", location.transform.position);
            return hash;
        }

        public override void Prepare(MissionMaster master)
        {
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureOverwatchFilling(master);

            // Runs after the filling calls so that the spawned troops are counted. The cast
            // truncates: 10 enemies give 2, so the mission ends once 2 or fewer remain. With 3 or
            // fewer enemies the threshold is 0, and every one must be gone.
            minimumInfantryThreshold = (int)(location.GetEnemyInfantryCount(master) * 0.25f);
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
            // Compares against the threshold fixed during preparation, not against a quarter of
            // the current count.
            return location.GetEnemyInfantryCount(master) <= minimumInfantryThreshold;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            return false;
        }

        public override bool IsEqual(SandboxMission another)
        {
            return another is MissionDestroyInfantryBuildup && ((MissionDestroyInfantryBuildup)another).location == this.location;
        }

        public override string GetTaskString()
        {
            return string.Format(Localization.Get("Sandbox.Mission.DestroyInfantryBuildup"));
        }

        public override List<Vector3> GetMapGridPositions()
        {
            return new List<Vector3>() {location.transform.position};
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }
}
