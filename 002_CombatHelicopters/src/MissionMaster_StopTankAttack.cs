/*
 * Defines a mission to destroy tank waves attacking toward a landing zone. The tank operation is
 * launched only when the delayed start fires, DELAY_SECONDS after creation. The number of extra
 * waves comes from difficulty, and each wave gets a randomised launch offset. PrepareForNetwork
 * sends the operation position, the wave offsets and whether the start has already happened, so a
 * new host can rebuild the mission with the same waves. Until the start, completion stays false
 * and the map shows nothing; afterwards, completion means every wave is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;

public abstract partial class MissionMaster {
    // support squad is sent to destroy tanks
    public class StopTankAttack : SandboxMission {
        /// <summary>
        /// The operation whose tanks make up the waves. It is found again by position when the
        /// mission arrives over the network.
        /// </summary>
        public TankAttackOperation tao;
        /// <summary>
        /// Launch offsets in seconds for waves after the first, and empty when there are none.
        /// </summary>
        List<int> additionalWaves;

        /// <summary>
        /// Seconds between creating the mission and launching the first wave.
        /// </summary>
        const float DELAY_SECONDS = 40.0f;
        /// <summary>
        /// Used to turn route length into an estimated travel time.
        /// </summary>
        const float AVERAGE_SPEED = 7.0f; // m/s

        public StopTankAttack(TankAttackOperation tao) {
            MissionType = (int)SandboxMissionTypes.MISSION_STOP_TANK_ATTACK;
            this.tao = tao;
            // determine additional waves depending on difficulty
            int additionalWaves = 0;
            // Difficulty 3 adds one wave and 4 adds two. Any other value leaves the local count at
            // zero.
            switch (PlayerData.SandboxDifficulty) {
                case 2:
                    additionalWaves = 0; break;
                case 3:
                    additionalWaves = 1; break;
                case 4:
                    additionalWaves = 2; break;
            }
            this.additionalWaves = new List<int>();
            // The local count shadows the field and is used again in the deadline estimate below.
            for (int i = 1, end = additionalWaves; i <= end; i++) {
                // The integer Random.Range excludes 50, so wave i launches at 40 to 49 seconds
                // times i, for example 40 to 49 and then 80 to 98 for two waves.
                this.additionalWaves.Add(Random.Range(40, 50) * i); // 40-50 seconds
            }

            // calculate minimum mission time
            float distToLz = tao.GetLongestAttackRoute();
            // For example, a 1400 m route with two waves gives 40 + 200 + 100 = 340 seconds.
            float timeToAssemble = DELAY_SECONDS + distToLz / AVERAGE_SPEED + additionalWaves * 50;
            // The deadline floor is never below 240 seconds.
            minimumDeadline = Mathf.Max(4*60, timeToAssemble);
            // PerformDelayedStart is due once game time reaches this value.
            delayedStartTime = Time.time + DELAY_SECONDS;       
            CheckCompletionRegulary = true;
        }

        /// <summary>
        /// Requests shorter than the nonzero minimum are raised to it. For example, with a 340
        /// second minimum, a 300 second request becomes 340, while 500 stays 500.
        /// </summary>
        public override void SetDeadline(float inSeconds) {
            if (minimumDeadline != 0 && inSeconds < minimumDeadline)
                deadline = Time.time + minimumDeadline;
            else
                deadline = Time.time + inSeconds;        
        }

        /// <summary>
        /// Delayed start data is attached only once the start has already happened, so the receiver
        /// can tell whether the waves are already out.
        /// </summary>
        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            var hash = GetMissionHashtable("new");
            hash.Add("tao", tao.transform.position);
            // The key is omitted when there are no extra waves. The receiving constructor treats
            // its absence as an empty list.
            if (additionalWaves.Count > 0)
                hash.Add("waves", additionalWaves.ToArray());

            if (HasDelayedStart() && DelayedStartPerformed) {
                hash.Add("delay", true);
                DelayedStartSaveData(hash);
            }

            return hash;
        }

        /// <summary>
        /// Rebuilds the mission from PrepareForNetwork data, reusing the sent wave offsets instead
        /// of rolling new ones.
        /// </summary>
        public StopTankAttack(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            Vector3 pos = (Vector3)hash["tao"];
            tao = master.GetTankAttackOperation(pos);
            if (hash.ContainsKey("waves"))
                additionalWaves = new List<int>((int[])hash["waves"]);
            else
                additionalWaves = new List<int>();

            float distToLz = tao.GetLongestAttackRoute();
            // This estimate leaves out the per-wave term used by the first constructor.
            float timeToAssemble = DELAY_SECONDS + distToLz / AVERAGE_SPEED;
            MissionType = (int)SandboxMissionTypes.MISSION_STOP_TANK_ATTACK;
            // need to estimate time to travel, assuming some average speed
            minimumDeadline = Mathf.Max(4*60, timeToAssemble);
            delayedStartTime = Time.time + DELAY_SECONDS;       
            CheckCompletionRegulary = true;

            // If the start already happened on the sender, the start time is placed two seconds in
            // the past.
            if (hash.ContainsKey("delay")) {
                DelayedStartPerformedOverNetwork(hash);
                delayedStartTime = Time.time - 2.0f;
            }
        }

        public override void Prepare(MissionMaster master) {
        }

        // regular conditions don't support delayed start, the delayed start functions need to be implemented manually
        public override bool HasDelayedStart() {
            return true;
        }

        /// <summary>
        /// Launches the first wave and schedules the extra ones at their offsets, then marks the
        /// start as done so completion checks begin.
        /// </summary>
        public override void PerformDelayedStart(MissionMaster master) {
            tao.LaunchFirstAttackWave(master);
            tao.LaunchAdditionalWavesAt(master, additionalWaves);

            DelayedStartPerformed = true;
        }

        public override void DelayedStartSaveData(ExitGames.Client.Photon.Hashtable data) {
            // current implementation doesn't need to save anything
        }

        public override void DelayedStartReceiveData(ExitGames.Client.Photon.Hashtable data) {
            // current implementation doesn't need to save anything
        }

        /// <summary>
        /// Completion is not checked before the waves exist, since an operation with no launched
        /// tanks would otherwise look destroyed.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            if (!DelayedStartPerformed)
                return false;

            return tao.AreAllAttackWavesDestroyed();
        }

        public override void CleanUp(MissionMaster master) {
            tao.GraduallyCleanUp();
        }

        /// <summary>
        /// Matches a stop or support mission on the same operation, so both kinds are never active
        /// on one tank attack at the same time.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if (another is StopTankAttack && ((StopTankAttack)another).tao == tao)
                return true;
            if (another is SupportTankBattle && ((SupportTankBattle)another).tao == tao)
                return true;
            return false;
        }

        public override string GetTaskString() {
            // The localization key switches from the preparation text to the active text once the
            // start has happened. Both take the attack direction and the target zone alias.
            if (DelayedStartPerformed)
                return string.Format(CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.StopTankAttack"),
                    CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.ArtilleryHunt." + tao.GetAttackDirectionCode()), // towards Norman LZ from south/east/north/west
                    tao.towardsLZ.Alias);
            else
                return string.Format(CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.PrepareStopTankAttack"),
                    CombatHelicopters.HUD.Localization.Get("Sandbox.Mission.ArtilleryHunt." + tao.GetAttackDirectionCode()), // towards Norman LZ from south/east/north/west
                    tao.towardsLZ.Alias);
        }

        /// <summary>
        /// The grid map, the positions and the grid text all stay hidden until the waves are
        /// launched.
        /// </summary>
        public override bool ShouldShowGridMap() {
            return DelayedStartPerformed;
        }

        /// <summary>
        /// Returns whatever tank positions the operation reports, and an empty list before launch.
        /// </summary>
        public override List<Vector3> GetMapGridPositions() {
            if (DelayedStartPerformed)
                return tao.GetAnyAttackTankPosition();
            return new List<Vector3>();
        }

        public override bool ShouldShowGridText() {
            return DelayedStartPerformed;
        }
    }

    // not yet implemented, one wave is spawned and supporting by the player, no objective
    public abstract class SupportTankBattle : SandboxMission {
        public TankAttackOperation tao;
        List<int> additionalWaves;

        public SupportTankBattle(TankAttackOperation tao) {
            
        }
    }

}
