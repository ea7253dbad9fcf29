/*
 * Defines sandbox missions that each wrap one map operation object and answer the mission master's
 * lifecycle calls: construction, Prepare, an optional delayed start, repeated completion and
 * failure checks, then CleanUp. A mission is built either locally from its operation or on another
 * peer from the hashtable PrepareForNetwork writes, where the operation is looked up again by its
 * world position. SupportNavalLanding and StopTankAttack hold back their real spawning until
 * PerformDelayedStart, and their checks, task text and map markers change once
 * DelayedStartPerformed is set; a "delay" key tells the receiving peer that this point has already
 * passed. ArtilleryHunt has no delayed start and is done when its location has no enemy vehicles
 * left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cypher;
using Helicopter;
using JetBrains.Annotations;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour {
    public partial class SupportNavalLanding : SandboxMission {
        // Constructor for new missions
        public SupportNavalLanding(KillOrRescueOperation koro) {
            MissionType = MissionType.ProtectNavalLandings;
            CheckCompletionRegulary = true;
            this.location = koro;

            // Find length of path of lander
            var pathName = location.LanderRouteNames.Random();
            // The lander route is drawn at random and its length divided by 20 gives the travel
            // time; e.g. a 2000-unit path gives 100 + 120 = 220, and 300 once the 80 below is
            // added.
            float length = PathMap.GetPathLength(pathName);
            // we will spawn the lander 2 minutes from now
            float minutesFromNow = 120f;
            // lander will need length / speed to land plus 2 more minutes to fully back and then
            // spawn time needs to be added to deadline
            float deadline = (length / 20f) + minutesFromNow;

            // as start we use the landing of the chinook because we want the player to focus on it
            delayedStartTime = Time.time + 80f;
            // The local deadline shadows the field of the same name; only minimumDeadline is kept,
            // as the floor SetDeadline applies, and it carries the same 80-second offset as
            // delayedStartTime.
            minimumDeadline = deadline + 80f; // add for spawn and arrival / waiting of the player to react to the support
        }

        // Constructor from hashtable
        public SupportNavalLanding(Hashtable hash, MissionMaster master) {
            MissionType = MissionType.ProtectNavalLandings;
            CheckCompletionRegulary = true;

            // "lo" is the operation's world position written by PrepareForNetwork; the master maps
            // it back to the operation object.
            Vector3 locPos = (Vector3) hash["lo"];
            this.location = master.GetSupportNavalLanding(locPos);

            // Find length of path of lander
            var pathName = location.LanderRouteNames.Random();
            // The route is drawn at random again here, so this peer's minimumDeadline can differ
            // from the sender's when the routes differ in length.
            float length = PathMap.GetPathLength(pathName);
            // we will spawn the lander 2 minutes from now
            float minutesFromNow = 120f;
            // lander will need length / speed to land plus 2 minutes to fully back and then
            // spawn time needs to be added to deadline
            float deadline = (length / 20f) + minutesFromNow;

            // as start we use the landing of the chinook because we want the player to focus on it
            delayedStartTime = Time.time + 80f;
            minimumDeadline = deadline + 80f; // add for spawn and arrival / waiting of the player to react to the support

            // PrepareForNetwork writes "delay" only after the sender has performed its delayed
            // start.
            if (hash.ContainsKey("delay")) {
                DelayedStartPerformedOverNetwork(hash);
                delayedStartTime = Time.time - 2f; // back in time, so it activates right away
            }
        }

        // Method to change the deadline for countdown
        public override void SetDeadline(float inSeconds) {
            // The requested time never drops below minimumDeadline: with a minimum of 300, a
            // request of 200 gives now + 300 and a request of 400 gives now + 400. With a minimum
            // of 0 the else branch runs, so a negative request becomes now + 0.
            if (minimumDeadline != 0f && inSeconds < minimumDeadline) {
                deadline = Time.time + minimumDeadline;
            } else {
                deadline = Time.time + Mathf.Max(minimumDeadline, inSeconds);
            }
        }

        // Mission Master: notice there is minimize overhead, don't search for too many objects one by one here
        public override void Prepare(MissionMaster master) {
            // Overwatch and infantry are placed for any master. Enemy vehicles against the landing
            // need the COIN master and are skipped otherwise.
            location.EnsureOverwatchFilling(master);
            location.EnsureEnemyInfantryFilling(master);
            if (master is COINMissionMaster coinMissionMaster) {
                location.EnsureEnemyVehiclesAgainstLanding(coinMissionMaster);
            }
        }

        // Mission Master: this should prepare a hashtable with data for the other end of the network
        public override Hashtable PrepareForNetwork() {
            // Only the location position goes over the network, and the receiving constructor
            // rebuilds everything else from it.
            Hashtable data = GetMissionHashtable("new");
            data.Add("lo", location.transform.position);
            if (HasDelayedStart() && DelayedStartPerformed) {
                data.Add("delay", true);
                DelayedStartSaveData(data);
            }

            return data;
        }

        public override void CleanUp(MissionMaster master) {
            location.GradualPreventLandingCleanup(master);
        }

        public override bool HasDelayedStart() {
            return true;
        }

        public override void PerformDelayedStart(MissionMaster master) {
            if (master is COINMissionMaster coinMissionMaster) {
                // Landers and landing support spawn only under a COINMissionMaster.
                location.EnsureLandersSpawning(coinMissionMaster, master.PlayerTeam, 40f);
                location.EnsureLandingSupportSpawning(coinMissionMaster, master.PlayerTeam);
            }

            // The flag is set for every master type, and it is what unlocks the checks in
            // IsFailedAlready and IsCompleted.
            DelayedStartPerformed = true;
        }

        public override void DelayedStartSaveData(Hashtable data) {
        }

        public override void DelayedStartReceiveData(Hashtable data) {
        }

        public override bool IsFailedAlready(MissionMaster master) {
            if (!DelayedStartPerformed) {
                return false;
            }
            
            // Before the delayed start the mission cannot fail; after it, it fails as soon as the
            // landing is destroyed.
            return location.IsNavalLandingDestroyed();
        }

        public override bool IsCompleted(MissionMaster master) {
            if (!DelayedStartPerformed) {
                return false;
            }
            
            // Success comes either early, once the landing is secured, or at the deadline, if the
            // landing is then merely still present.
            if (IsDeadlineReached()) {
                return location.IsNavalLandingPresent(master);
            }

            return location.IsNavalLandingSecured(master);
        }

        public override bool IsEqual(SandboxMission another) {
            // A PreventNavalLanding at the same location counts as equal too, so either mission
            // type on one location matches the other.
            if (another is PreventNavalLanding preventNavalLanding) {
                var otherLocation = preventNavalLanding.location;
                if (otherLocation == location) {
                    return true;
                }
            }
            
            if (another is SupportNavalLanding supportNavalLanding) {
                var otherLocation = supportNavalLanding.location;
                if (otherLocation == location) {
                    return true;
                }
            }

            return false;
        }

        public override string GetTaskString() {
            // The task text switches from the preparation key to the support key once the delayed
            // start has run.
            return DelayedStartPerformed
                ? string.Format(Localization.Get("Sandbox.Mission.SupportNavalLanding"))
                : string.Format(Localization.Get("Sandbox.Mission.PrepareToSupportNavalLanding"));
        }

        public override List<Vector3> GetMapGridPositions() {
            var options = location.GetLanderFinalWaypoints();
            // A null list and an empty list are both logged and replaced by a new empty list, so
            // callers never get null.
            if (options == null) {
                Debug.LogErrorFormat("SupportNavalLanding.GetMapGridPositions: lander final waypoints is empty for {0}", location.name);
                return new List<Vector3>();
            }

            if (options.Count == 0) {
                Debug.LogErrorFormat("SupportNavalLanding.GetMapGridPositions: lander final waypoints count is 0 for {0}", location.name);
                return new List<Vector3>();
            }
            
            return options;
        }

        public override bool ShouldShowGridText() {
            return true;
        }

        public override string ToString() {
            return "SupportNavalLanding at " + location.name;
        }
    }

    /// <summary>
    /// Tank attack along the operation's routes: waves launch after a 40-second delay, and the
    /// mission completes when every wave is destroyed.
    /// </summary>
    public class StopTankAttack : SandboxMission {
        public TankAttackOperation tao;
        private List<int> additionalWaves;
        /// <summary>
        /// DELAY_SECONDS is both the offset of the delayed start and the first term of the minimum
        /// deadline.
        /// </summary>
        private const float DELAY_SECONDS = 40f;
        private const float AVERAGE_SPEED = 7f;
        
        // Constructor for new missions
        public StopTankAttack(TankAttackOperation tao) {
            MissionType = MissionType.StopTankAttack;
            this.tao = tao;
            
            int additionalWaveCount = 0;
            // Difficulty 3 adds one extra wave and 4 adds two; 2 and every other value add none.
            if (PlayerData.SandboxDifficulty == 2) {
                additionalWaveCount = 0;
            } else if (PlayerData.SandboxDifficulty == 3) {
                additionalWaveCount = 1;
            } else if (PlayerData.SandboxDifficulty == 4) {
                additionalWaveCount = 2;
            }

            additionalWaves = new List<int>();
            for (int i = 1; i <= additionalWaveCount; i++) {
                // Random.Range with ints excludes the upper bound, so each value is 40..49 times
                // the wave index, e.g. 45 and 2 × 47 = 94 on difficulty 4.
                additionalWaves.Add(UnityEngine.Random.Range(40, 50) * i);
            }

            float routeLength = tao.GetLongestAttackRoute();
            // E.g. a 1400-unit longest route with two extra waves gives 40 + 1400 / 7 + 100 = 340.
            float deadline = DELAY_SECONDS + (routeLength / AVERAGE_SPEED) + (additionalWaveCount * 50f);
            // The result is floored at 240, so a 700-unit route with no extra waves (40 + 100 =
            // 140) still gets 240.
            minimumDeadline = Mathf.Max(4 * 60, deadline);

            this.delayedStartTime = Time.time + DELAY_SECONDS;
            this.CheckCompletionRegulary = true;
        }

        // Constructor from hashtable
        public StopTankAttack(Hashtable hash, MissionMaster master) {
            Vector3 taoPos = (Vector3) hash["tao"];
            tao = master.GetTankAttackOperation(taoPos);
            // PrepareForNetwork omits "waves" when the list is empty, so a missing key means no
            // additional waves.
            if (hash.ContainsKey("waves")) {
                additionalWaves = new List<int>((int[]) hash["waves"]);
            } else {
                additionalWaves = new List<int>();
            }

            float routeLength = tao.GetLongestAttackRoute();
            // Here the minimum comes from the delay and the route only, e.g. a 1400-unit route
            // gives 40 + 200 = 240.
            float deadline = DELAY_SECONDS + (routeLength / AVERAGE_SPEED);

            MissionType = MissionType.StopTankAttack;
            this.minimumDeadline = Mathf.Max(4 * 60, deadline);
            this.delayedStartTime = Time.time + DELAY_SECONDS;
            this.CheckCompletionRegulary = true;

            if(hash.ContainsKey("delay")) {
                DelayedStartPerformedOverNetwork(hash);
                this.delayedStartTime = Time.time - 2f; // back in time, so it activates right away
            }
        }

        // Method to change the deadline for countdown
        public override void SetDeadline(float inSeconds) {
            if (minimumDeadline != 0f && inSeconds < minimumDeadline) {
                deadline = Time.time + minimumDeadline;
            } else {
                deadline = Time.time + Mathf.Max(minimumDeadline, inSeconds);
            }
        }

        // Mission Master: this should prepare a hashtable with data for the other end of the network
        public override Hashtable PrepareForNetwork() {
            Hashtable data = GetMissionHashtable("new");
            data.Add("tao", tao.transform.position);
            if (additionalWaves.Count > 0) {
                data.Add("waves", additionalWaves.ToArray());
            }
            
            if (HasDelayedStart() && DelayedStartPerformed) {
                data.Add("delay", true);
                DelayedStartSaveData(data);
            }
            
            return data;
        }

        /// <summary>
        /// Nothing spawns here; the attack starts in PerformDelayedStart.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            // start the timer some 40 seconds later
        }

        public override bool HasDelayedStart() {
            return true;
        }

        public override void PerformDelayedStart(MissionMaster master) {
            // The first wave is launched before the additional waves, which are given the same
            // wave list that is sent over the network.
            this.tao.LaunchFirstAttackWave(master);
            this.tao.LaunchAdditionalWavesAt(master, additionalWaves);
            DelayedStartPerformed = true;
        }
        
        public override void DelayedStartSaveData(Hashtable data) {
        }

        public override void DelayedStartReceiveData(Hashtable data) {
        }

        public override bool IsCompleted(MissionMaster master) {
            if (!DelayedStartPerformed) {
                return false;
            }
            // There is no completion before the waves launch, since before that there is nothing
            // to destroy.
            return tao.AreAllAttackWavesDestroyed();
        }

        public override void CleanUp(MissionMaster master) {
            tao.GraduallyCleanUp();
        }

        public override bool IsEqual(SandboxMission another) {
            // A SupportTankBattle on the same operation also counts as equal.
            if (another is StopTankAttack mission) {
                if (mission.tao == this.tao) {
                    return true;
                }
            }

            if (another is SupportTankBattle tankBattle) {
                if (tankBattle.tao == this.tao) {
                    return true;
                }
            }

            return false;
        }

        public override string GetTaskString() {
            if (DelayedStartPerformed) {
                // Both texts take the localized attack direction, which reuses the ArtilleryHunt
                // key prefix, and the alias of the landing zone under attack.
                return string.Format(Localization.Get("Sandbox.Mission.StopTankAttack"), 
                    Localization.Get("Sandbox.Mission.ArtilleryHunt." + tao.GetAttackDirectionCode()),
                    tao.towardsLZ.Alias);
            }

            return string.Format(Localization.Get("Sandbox.Mission.PrepareStopTankAttack"), 
                Localization.Get("Sandbox.Mission.ArtilleryHunt." + tao.GetAttackDirectionCode()),
                tao.towardsLZ.Alias);
        }

        public override bool ShouldShowGridMap() {
            // The grid map, its text and the tank positions stay hidden until the waves are
            // launched.
            return DelayedStartPerformed;
        }

        public override List<Vector3> GetMapGridPositions() {
            if (DelayedStartPerformed)
                return tao.GetAnyAttackTankPosition();
            return new List<Vector3>();
        }

        public override bool ShouldShowGridText() {
            return DelayedStartPerformed;
        }
    }

    /// <summary>
    /// Only its tao field is read here, by StopTankAttack.IsEqual.
    /// </summary>
    public abstract class SupportTankBattle : SandboxMission {
        public TankAttackOperation tao;
        private List<int> additionalWaves;

        public SupportTankBattle(TankAttackOperation tao) {
        }
    }

    /// <summary>
    /// Destroy the enemy vehicles at a location; there is no delayed start and it never fails
    /// early.
    /// </summary>
    public class ArtilleryHunt : SandboxMission {
        public KillOrRescueOperation location;
        public Vector3 artilleryLocation;

        public ArtilleryHunt(KillOrRescueOperation spawn) {
            this.location = spawn;
            MissionType = MissionType.ArtilleryAssault;
            CheckCompletionRegulary = true;
            // Both constructors use the same map-size-based minimum, so it does not depend on
            // which peer built the mission.
            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }

        public ArtilleryHunt(Hashtable hash, MissionMaster master) {
            Vector3 locPos = (Vector3) hash["lo"];
            this.location = master.GetKillOrRescueOperation(locPos);
            // "al" carries the artillery position chosen on the sending side by Prepare, so this
            // side does not choose its own.
            artilleryLocation = (Vector3) hash["al"];

            MissionType = MissionType.ArtilleryAssault;
            CheckCompletionRegulary = true;
            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }

        public override Hashtable PrepareForNetwork() {
            Hashtable data = GetMissionHashtable("new");
            data.Add("lo", location.transform.position);
            data.Add("al", artilleryLocation);
            return data;
        }

        public override void Prepare(MissionMaster master) {
            // artilleryLocation is set only here or by the hashtable constructor; until then it
            // stays Vector3.zero.
            location.EnsureArtilleryHuntFilling(master, out artilleryLocation);
        }

        public override void CleanUp(MissionMaster master) {
            location.GradualFullCleaning(master);
        }

        public override void RegularConditionRefresh(MissionMaster master) {
        }

        public override bool IsCompleted(MissionMaster master) {
            // Completion is a live count of the location's enemy vehicles, so it holds only while
            // none remain.
            return location.GetEnemyVehicleCount(master) == 0;
        }

        public override bool IsFailedAlready(MissionMaster master) {
            return false;
        }

        public override bool IsEqual(SandboxMission another) {
            // Equality needs the same mission type and the same location object.
            return another is ArtilleryHunt && ((ArtilleryHunt)another).location == location;
        }

        public override string GetTaskString() {
            // The direction key is derived from artilleryLocation, so the text depends on Prepare
            // having set it.
            return string.Format(Localization.Get("Sandbox.Mission.ArtilleryHunt"),
                Localization.Get("Sandbox.Mission.ArtilleryHunt." + location.GetArtilleryDirectionCode(artilleryLocation)));
        }

        public override bool ShouldShowGridMap() {
            // The grid map stays off, yet grid text is shown and grid positions are still supplied
            // below.
            return false;
        }

        public override List<Vector3> GetMapGridPositions() {
            // Vector3.zero is treated as "no artillery position yet" and gives an empty list.
            if (artilleryLocation != Vector3.zero)
                return new List<Vector3>() {artilleryLocation};
            else
                return new List<Vector3>();
        }

        public override bool ShouldShowGridText() {
            return true;
        }
    }

    public enum SandboxMissionDifficulty {
        Easy, Medium, Hard
    };

    /// <summary>
    /// Lets a mission report whether a given landing zone is one of its evacuation points.
    /// </summary>
    public interface IMissionWithLandingZoneEvac {
        bool IsEvacuationLocation(LandingZone lz);
    }
    /// <summary>
    /// Lets a mission accept soldier drops near a position: the first method checks whether a drop
    /// is possible within the radius for a team, the second picks the spot.
    /// </summary>
    public interface IMissionWithSoldierDrop {
        bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, int team);
        Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, int team);
    }
}
