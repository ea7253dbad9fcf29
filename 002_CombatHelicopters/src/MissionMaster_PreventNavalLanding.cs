using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;

public abstract partial class MissionMaster {
    // destroy the enemy host landing site and lander
    public class PreventNavalLanding : SandboxMission {
        public KillOrRescueOperation location;

        /// <summary>
        /// Deadline example: a 2000 m route gives 2000/20 + 120 = 220 s, plus the 80 s start delay
        /// = 300 s. The route is picked at random, so hosts can compute different minimums.
        /// </summary>
        public PreventNavalLanding(KillOrRescueOperation operation) {
            MissionType = (int)SandboxMissionTypes.MISSION_PREVENT_NAVAL_LANDING;
            CheckCompletionRegulary = true;

            location = operation;
            float length = PathMap.GetPathLength(location.LanderRouteNames.Random());
            float baseTime = 120.0f; // 2 minutes
            float timeToReachAttackEntry = length / 20.0f + baseTime;
            delayedStartTime = Time.time + 80;
            minimumDeadline = timeToReachAttackEntry + 80;
        }

        /// <summary>
        /// Never shorter than minimumDeadline. Longer requests are kept as given, so
        /// minimumDeadline acts as a floor when one is set.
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
                location.EnsureLandingSupportSpawning((COINMissionMaster)master, master.EnemyTeam);
            }
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            var hash = GetMissionHashtable("new");

            hash.Add("lo", location.transform.position);
            // Once started, the delay marker is sent and delayedStartTime is moved into the past
            // so this client does not start it again.
            if (HasDelayedStart() && DelayedStartPerformed) {
                hash.Add("delay", true);
                DelayedStartSaveData(hash);

                delayedStartTime = Time.time - 2.0f;
            }
            return hash;
        }

        /// <summary>
        /// Location is matched by position, so operations must sit in the same place on all
        /// clients. A performed start is marked as done without respawning the landers.
        /// </summary>
        public PreventNavalLanding(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            MissionType = (int)SandboxMissionTypes.MISSION_PREVENT_NAVAL_LANDING;
            CheckCompletionRegulary = true;

            Vector3 operationPosition = (Vector3)hash["lo"];
            location = master.GetPreventNavalLanding(operationPosition);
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

        /// <summary>
        /// Spawning only works under a COIN master. The flag is set anyway, so completion checks
        /// begin even without spawns.
        /// </summary>
        public override void PerformDelayedStart(MissionMaster master) {
            if (master is COINMissionMaster) {
                location.EnsureLandersSpawning((COINMissionMaster)master, master.EnemyTeam); // spawning another landing team
                location.EnsureLandingSupportSpawning((COINMissionMaster)master, master.EnemyTeam); // send vehicles to help the landers to break the perimeter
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
        /// The landing does not exist before the delayed start, so checking earlier would report it
        /// destroyed right away.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            if (!DelayedStartPerformed)
                return false; // wait until delayed start allows to start checking completion

            return location.IsNavalLandingDestroyed();
        }

        /// <summary>
        /// Prevent and support missions on one location are treated as the same, so they never run
        /// together.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if (another is PreventNavalLanding && ((PreventNavalLanding)another).location == location)
                return true;
            if (another is SupportNavalLanding && ((SupportNavalLanding)another).location == location)
                return true;
            return false;
        }

        public override string GetTaskString() {
            return string.Format(CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.PreventNavalLanding"));
        }

        public override List<Vector3> GetMapGridPositions() {
            // populate current location of the lander
            List<Vector3> lander = location.GetLanderFinalWaypoints();

            // A null list falls back to an empty list so the map gets no markers instead of an
            // exception.
            if (lander == null) {
                Debug.LogErrorFormat("PreventNavalLanding.GetMapGridPositions: lander final waypoints is empty for {0}", location.name);
                return new List<Vector3>();
            }
            return lander;
        }

        public override bool ShouldShowGridText() {
            return true;
        }


        public override string ToString() {
            return "PreventNavalLanding at " + location.name;
        }
    }

}
