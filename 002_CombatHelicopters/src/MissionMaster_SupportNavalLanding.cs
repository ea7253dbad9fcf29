using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;

public abstract partial class MissionMaster {
    // support the friendly naval landing until it is secured
    public class SupportNavalLanding : SandboxMission {
        public KillOrRescueOperation location;

        /// <summary>
        /// Same deadline formula as PreventNavalLanding: route length / 20 + 120 s, plus the 80 s
        /// delay.
        /// </summary>
        public SupportNavalLanding(KillOrRescueOperation operation) {
            MissionType = (int)SandboxMissionTypes.MISSION_SUPPORT_NAVAL_LANDING;
            CheckCompletionRegulary = true;

            location = operation;
            float length = PathMap.GetPathLength(location.LanderRouteNames.Random());
            float baseTime = 120.0f; // 2 minutes
            float timeToReachAttackEntry = length / 20.0f + baseTime;
            delayedStartTime = Time.time + 80;
            minimumDeadline = timeToReachAttackEntry + 80;
        }

        /// <summary>
        /// Keeps the deadline at least minimumDeadline, when a minimum
        /// is set.
        /// </summary>
        public override void SetDeadline(float inSeconds) {
            if (minimumDeadline != 0 && inSeconds < minimumDeadline)
                deadline = Time.time + minimumDeadline;
            else
                deadline = Time.time + Mathf.Max(minimumDeadline, inSeconds);
        }

        public override void Prepare(MissionMaster master) {
            location.EnsureOverwatchFilling(master);
            location.EnsureEnemyInfantryFilling(master);
            if (master is COINMissionMaster) {
                location.EnsureEnemyVehiclesAgainstLanding((COINMissionMaster)master);
            }
        }

        /// <summary>
        /// Unlike PreventNavalLanding, delayedStartTime is not pushed back here after sending.
        /// </summary>
        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            var hash = GetMissionHashtable("new");
            hash.Add("lo", location.transform.position);

            if (HasDelayedStart() && DelayedStartPerformed) {
                hash.Add("delay", true);
                DelayedStartSaveData(hash);
            }
            return hash;
        }

        public SupportNavalLanding(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            MissionType = (int)SandboxMissionTypes.MISSION_SUPPORT_NAVAL_LANDING;
            CheckCompletionRegulary = true;

            Vector3 operationPosition = (Vector3)hash["lo"];
            location = master.GetSupportNavalLanding(operationPosition);
            float length = PathMap.GetPathLength(location.LanderRouteNames.Random());
            float baseTime = 120.0f; // 2 minutes
            float timeToReachAttackEntry = length / 20.0f + baseTime;
            delayedStartTime = Time.time + 80;
            minimumDeadline = timeToReachAttackEntry + 80;

            if (hash.ContainsKey("delay")) {
                DelayedStartPerformedOverNetwork(hash);
                delayedStartTime = Time.time - 2.0f;
            }
        }

        public override void CleanUp(MissionMaster master) {
            location.GradualPreventLandingCleanup(master);
        }

        // regular conditions don't support delayed start, the delayed start functions need to be implemented manually
        public override bool HasDelayedStart() {
            return true;
        }

        public override void PerformDelayedStart(MissionMaster master) {
            if (master is COINMissionMaster) {
                // The landers belong to the player team here, with an extra 40.0f argument
                // compared with the prevent variant.
                location.EnsureLandersSpawning((COINMissionMaster)master, master.PlayerTeam, 40.0f); // spawning another landing team
                location.EnsureLandingSupportSpawning((COINMissionMaster)master, master.PlayerTeam); // send vehicles to help the landers to break the perimeter
            }

            DelayedStartPerformed = true;
        }

        public override void DelayedStartSaveData(ExitGames.Client.Photon.Hashtable data) {
            // current implementation doesn't need to save anything
            // (current implementation uses delta: when AI is sent to assist the lander, it is done so with certain delay and delta applied.
            // this means that as time goes by from landing real time, to the lander route it is already not zero, and the delay for helicopter
            // is also constantly decreasing)
        }

        public override void DelayedStartReceiveData(ExitGames.Client.Photon.Hashtable data) {
            
        }

        /// <summary>
        /// Fails when the friendly landing is destroyed, but only after it has been spawned.
        /// </summary>
        public override bool IsFailedAlready(MissionMaster master) {
            if (!DelayedStartPerformed)
                return false; // wait until delayed start allows to start checking completion

            return location.IsNavalLandingDestroyed();
        }

        /// <summary>
        /// Before the deadline, success needs the landing secured. After the deadline, it is enough
        /// that the landing still exists.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            if (!DelayedStartPerformed)
                return false; // wait until delayed start allows to start checking completion

            if (IsDeadlineReached())
                return location.IsNavalLandingPresent(master);
            return location.IsNavalLandingSecured(master);
        }

        public override bool IsEqual(SandboxMission another) {
            if (another is PreventNavalLanding && ((PreventNavalLanding)another).location == location)
                return true;
            if (another is SupportNavalLanding && ((SupportNavalLanding)another).location == location)
                return true;
            return false;
        }

        public override string GetTaskString() {
            if (DelayedStartPerformed)
                return string.Format(CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.SupportNavalLanding"));
            else
			    return string.Format(CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.PrepareToSupportNavalLanding"));
        }

        /// <summary>
        /// Both null and empty lists are logged and give no markers.
        /// </summary>
        public override List<Vector3> GetMapGridPositions() {
            // populate current location of the lander
            List<Vector3> lander = location.GetLanderFinalWaypoints();
            
            if (lander == null) {
                Debug.LogErrorFormat("SupportNavalLanding.GetMapGridPositions: lander final waypoints is empty for {0}", location.name);
                return new List<Vector3>();
            }
            if (lander.Count == 0) {
                Debug.LogErrorFormat("SupportNavalLanding.GetMapGridPositions: lander final waypoints count is 0 for {0}", location.name);
                return new List<Vector3>();
            }
            return lander;
        }

        public override bool ShouldShowGridText() {
            return true;
        }

        public override string ToString() {
            return "SupportNavalLanding at " + location.name;
        }
    }

}
