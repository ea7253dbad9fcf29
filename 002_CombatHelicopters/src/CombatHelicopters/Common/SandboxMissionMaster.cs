/*
 * Runs a sandbox game mode. The leading peer keeps a rotating set of randomly generated missions
 * and battlefield events. It resolves them against deadlines, counts completions and failures
 * against difficulty-driven win and loss thresholds, and broadcasts each change as a hashtable
 * message that other peers apply through ReceiveNetworkMessage. Start builds the difficulty table
 * and starts TryInitializeSandbox, which seeds landing zones, defenses and posts and queues the
 * first launch once this peer leads. Update runs every two seconds: it resolves missions, refills
 * them up to the concurrent limit through a delayed coroutine, and fires timed or queued events.
 * Mission outcomes queue follow-up launches and event requests, which Update drains one at a time;
 * TankAttackComposition turns weighted chances into vehicle prefab names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.Enums;
using UnityEngine;
using CombatHelicopters.Map.Spawns;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using JEM.Unity.Common;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HUD.Game.Minimap;
using ExitGames.Client.Photon;
using CodeStage.AntiCheat.ObscuredTypes;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace CombatHelicopters.Common
{
    [SkipRename]
    public class SandboxMissionMaster : MissionMaster
    {
        /// <summary>
        /// Delay in seconds between asking for a mission launch and CallMissionLaunchAfter actually
        /// creating the missions; every LaunchMissions call in this class passes it.
        /// </summary>
        private ObscuredFloat missionLaunchTimeout = 15f;
        /// <summary>
        /// Completed-mission count that wins the sandbox. Without sandbox settings it is -1, so
        /// IsSandboxCouldBeWonByAmount is false and no count-based win can happen.
        /// </summary>
        public int MissionsToWin
        {
            get
            {
                if (PlayerData.SandboxSettings != null)
                    return PlayerData.SandboxSettings.TotalTasks;
                return -1;
            }
        }
        /// <summary>
        /// Upper bound on missions running at once. Update only requests a launch below it, and
        /// PerformLaunchMissions refuses to add missions at or above it. Falls back to 2 without
        /// settings.
        /// </summary>
        public int MissionsConcurrent
        {
            get
            {
                if (PlayerData.SandboxSettings != null)
                    return PlayerData.SandboxSettings.ConcurrentTasks;
                return 2;
            }
        }
        /// <summary>
        /// Failed-mission count that loses the sandbox: 10, 5 or 3 for the medium, hard and very
        /// hard constants. It is -1 for any other difficulty or when settings are missing, so
        /// failures then never lose by count. Example: on hard, the fifth entry in missionsFailed
        /// makes IsSandboxLostByObjectives true.
        /// </summary>
        public int MissionsToLose
        {
            get
            {
                if (PlayerData.SandboxSettings != null)
                {
                    switch (PlayerData.SandboxSettings.Difficulty)
                    {
                        case PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM: return 10;
                        case PlayerData.SandboxMissionSettings.DIFFICULTY_HARD: return 5;
                        case PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD: return 3;
                    }
                    return -1;
                }
                return -1;
            }
        }

        /// <summary>
        /// Per-difficulty setups filled in the inspector. Start indexes them by difficulty into
        /// DifficultySettingsDict and separately picks the medium entry as the fallback.
        /// </summary>
        [SkipRename]
        public MissionMaster.DifficultySetting[] difficultySettings;
        [SkipRename]
        public bool isInsurgencyScenario;

        /// <summary>
        /// Maps the sandbox difficulty constants to entries of difficultySettings. It is filled
        /// once in Start, and a key maps to null when no entry matched.
        /// </summary>
        private Dictionary<int, DifficultySetting> DifficultySettingsDict = new Dictionary<int, DifficultySetting>();

        /// <summary>
        /// Vehicle pools per team for tank attacks; each is a TankAttackComposition whose
        /// GetVehicleComp draws weighted prefab names.
        /// </summary>
        [SkipRename]
        public SandboxMissionMaster.TankAttackComposition TankAttackCompositionForTeam1;
        [SkipRename]
        public SandboxMissionMaster.TankAttackComposition TankAttackCompositionForTeam2;
        [SkipRename]
        public List<GameObject> EnemyArtilleryWhenTeam1;
        [SkipRename]
        public List<GameObject> EnemyArtilleryWhenTeam2;

        /// <summary>
        /// Resolves the active difficulty's setting from DifficultySettingsDict. It returns
        /// mediumDifficultySetting when the key is absent or maps to null. The setter replaces only
        /// that fallback, so it changes nothing while the current difficulty has its own entry. The
        /// getter reads PlayerData.SandboxSettings without a null check, so settings must exist.
        /// </summary>
        public override MissionMaster.DifficultySetting Setting
        {
            get
            {
                var difficultySetting = PlayerData.SandboxSettings.Difficulty;
                if (!DifficultySettingsDict.ContainsKey(difficultySetting) || DifficultySettingsDict[difficultySetting] == null)
                {
                    return mediumDifficultySetting;
                }
                return DifficultySettingsDict[difficultySetting];
            }
            set
            {
                mediumDifficultySetting = value;
            }
        }

        /// <summary>
        /// Assigned in Start, so it points at the most recently started master.
        /// </summary>
        public static SandboxMissionMaster Instance = null;
        private MissionMaster.DifficultySetting mediumDifficultySetting;

        /// <summary>
        /// Set when TryInitializeSandbox finishes, whether or not this peer led. Update launches
        /// missions and events only once it is true.
        /// </summary>
        protected bool sandboxInitialized = false;
        /// <summary>
        /// Time.time stamps in seconds that gate Update's periodic work. Planned events are drained
        /// at most every 15 s, and HUD tasks refresh on their own timer.
        /// </summary>
        private float nextPlannedEvent = 0;
        /// <summary>
        /// Starts at -1, but Update reads it only after TryInitializeSandbox has moved it 70
        /// seconds past initialization.
        /// </summary>
        private float nextNegativeEvent = -1;
        private float nextTaskUpdate = 1;
        private float nextMissionCheck = 1;
        /// <summary>
        /// Update's work past its first line happens at most once per this many seconds.
        /// </summary>
        float missionCheckInterval = 2;

        public bool IsSandboxCouldBeLostByAmount()
        {
            return MissionsToLose > 0;
        }


        /// <summary>
        /// True only when a loss threshold exists and missionsFailed holds at least that many ids.
        /// </summary>
        public bool IsSandboxLostByObjectives()
        {
            if (!IsSandboxCouldBeLostByAmount()) return false;
            if (missionsFailed.Count < MissionsToLose) return false;
            return true;
        }
        public bool IsSandboxCouldBeWonByAmount()
        {
            return MissionsToWin > 0;
        }
        /// <summary>
        /// True only when a win threshold exists and missionsCompleted holds at least that many
        /// ids.
        /// </summary>
        public bool IsSandboxWonByObjectives()
        {
            if (!IsSandboxCouldBeWonByAmount()) return false;
            if (missionsCompleted.Count < MissionsToWin) return false;
            return true;
        }
        /// <summary>
        /// For the player's team this reports the player's win. For any other team it reports the
        /// player's loss, so the opposing side wins exactly when the player loses by objectives.
        /// </summary>
        public bool IsTeamWonByObjectives(EnhancedNationTeam team)
        {
            if (PlayerTeam == team)
                return IsSandboxWonByObjectives();
            return IsSandboxLostByObjectives();
        }

        /// <summary>
        /// Hook for subclasses; this class always allows it.
        /// </summary>
        public virtual bool IsEarlyNonObjectiveWinAllowed()
        {
            return true;
        }

        /// <summary>
        /// Null until Start creates it, which is why Update checks it. It holds only running
        /// missions; finished ones leave it either after Update's loop or in the *FromNetwork
        /// handlers.
        /// </summary>
        protected List<SandboxMission> currentMissions;
        /// <summary>
        /// Successful missions only, trimmed to the last five by AddSuccessfulMissionToHistory.
        /// </summary>
        protected List<SandboxMission> missionHistory = new List<SandboxMission>();
        /// <summary>
        /// UniqueIds of resolved missions. Their counts drive the win/loss checks and HUD counters,
        /// and peers replace both lists wholesale in MissionCountFromNetwork.
        /// </summary>
        protected List<int> missionsCompleted = new List<int>();
        protected List<int> missionsFailed = new List<int>();

        /// <summary>
        /// Shortest mission duration in minutes, which PerformLaunchMissions multiplies by 60: 3.5,
        /// 2 and 1.5 for medium, hard and very hard, and 5 for any other difficulty.
        /// </summary>
        protected virtual float MinimumObjectiveTime()
        {
            switch (PlayerData.SandboxSettings.Difficulty)
            {
                case PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM: return 3.5f;
                case PlayerData.SandboxMissionSettings.DIFFICULTY_HARD: return 2f;
                case PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD: return 1.5f;
            }
            return 5.0f;
        }

        /// <summary>
        /// Longest mission duration in minutes: 7, 4.5 and 2.5 for medium, hard and very hard,
        /// otherwise 8. On hard, deadlines therefore fall between 120 and 270 seconds before the
        /// additional-timer adjustment.
        /// </summary>
        protected virtual float MaximumObjectiveTime()
        {
            switch (PlayerData.SandboxSettings.Difficulty)
            {
                case PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM: return 7f;
                case PlayerData.SandboxMissionSettings.DIFFICULTY_HARD: return 4.5f;
                case PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD: return 2.5f;
            }
            return 8;
        }
     
        /// <summary>
        /// Builds the difficulty table before anything reads Setting. If no medium entry exists it
        /// returns early: ParseUnitSpawns and initialization never run and sandboxInitialized stays
        /// false, so no missions or events start, although currentMissions is already a list.
        /// </summary>
        void Start()
        {
            Instance = this;
            currentMissions = new List<SandboxMission>();

            var tmpDifficulties = new List<DifficultySetting>(this.difficultySettings);
            DifficultySettingsDict.Clear();

            // Find returns null when a difficulty is missing, so a key may map to null; the
            // Setting getter then falls back to the medium setting.
            DifficultySettingsDict.Add(PlayerData.SandboxMissionSettings.DIFFICULTY_EASY, tmpDifficulties.Find((s) => { return s.difficulty == MissionMaster.SandboxMissionDifficulty.Easy; }));
            DifficultySettingsDict.Add(PlayerData.SandboxMissionSettings.DIFFICULTY_MEDIUM, tmpDifficulties.Find((s) => { return s.difficulty == MissionMaster.SandboxMissionDifficulty.Medium; }));
            DifficultySettingsDict.Add(PlayerData.SandboxMissionSettings.DIFFICULTY_HARD, tmpDifficulties.Find((s) => { return s.difficulty == MissionMaster.SandboxMissionDifficulty.Hard; }));
            DifficultySettingsDict.Add(PlayerData.SandboxMissionSettings.DIFFICULTY_VERYHARD, tmpDifficulties.Find((s) => { return s.difficulty == MissionMaster.SandboxMissionDifficulty.Hard; }));

            Debug.Log("SandboxMissionMaster: Initialized " + DifficultySettingsDict.Count + " difficulties");

            // The fallback is looked up separately from the dictionary, and its absence aborts the
            // rest of Start.
            mediumDifficultySetting = new List<DifficultySetting>(this.difficultySettings).Find((s) => s.difficulty == MissionMaster.SandboxMissionDifficulty.Medium);
            if (mediumDifficultySetting == null)
            {
                Debug.LogError("SandboxMissionMaster: cant find medium difficulty setting for this sandbox!");
                return;
            }

            // Called before the initialization coroutine starts, so whatever it sets up on spawns
            // is in place when InitializeSandbox and the randomizers read this.spawns.
            ParseUnitSpawns();

            // Six tries at 0.4 s intervals give this peer up to 2.4 seconds to become the leader
            // before giving up.
            StartCoroutine(this.TryInitializeSandbox(6));
        }


        /// <summary>
        /// Polls leadership. Only the leader seeds the battlefield through InitializeSandbox, but
        /// every peer marks itself initialized and schedules the first timed negative event 70 s
        /// later. Non-leading peers leave Update before either value matters and take their state
        /// from network messages instead.
        /// </summary>
        protected IEnumerator TryInitializeSandbox(int tries)
        {
            for (int i = 0; i < tries; i++)
            {
                yield return new WaitForSeconds(0.4f);
                if (Battlefield.IsLeading()) break;
            }

            if (Battlefield.IsLeading())
            {
                InitializeSandbox();
            }
            else
                Debug.Log("Sandbox: all checks are out, not initializing");

            sandboxInitialized = true;
            nextNegativeEvent = Time.time + 70;
        }
        /// <summary>
        /// On the leader, each pass checks every running mission: it performs delayed starts and
        /// resolves deadlines or regular completion checks. It then removes finished missions and
        /// broadcasts counts. Next it refills missions up to MissionsConcurrent and fires the
        /// difficulty-timed negative event or one queued event.
        /// </summary>
        void Update()
        {
            // Throttle: everything below runs at most once per missionCheckInterval seconds.
            if (Time.time < nextMissionCheck) return;
            nextMissionCheck = Time.time + missionCheckInterval;
            if (currentMissions == null) return;

            // Because the body only runs every 2 s, this 1-second timer is due on practically
            // every pass, so HUD tasks refresh about every two seconds.
            if (Time.time > nextTaskUpdate)
            {
                nextTaskUpdate = Time.time + 1;
                UpdateMissionTasks();
            }
            // Peers that do not lead only refresh the conditions of regularly checked missions to
            // keep local state current. They never decide outcomes; those arrive as "done" and
            // "fail" messages.
            if (!Battlefield.IsLeading())
            {
                foreach (var m in currentMissions)
                {
                    if (m.CheckCompletionRegulary)
                    {
                        m.RegularConditionRefresh(this);
                    }
                }
                return;
            }

            // Finished missions are collected here and removed after the loop, because removing
            // from currentMissions inside the foreach would throw.
            var finished = new List<SandboxMission>();
            foreach (SandboxMission mission in currentMissions)
            {
                // Checked on every pass; MissionDelayedStart itself makes sure the start is
                // performed and broadcast only once.
                if (mission.IsDelayedStartTime())
                {
                    MissionDelayedStart(mission);
                }

                // At the deadline a mission is judged one last time: completed if its condition
                // holds now, failed otherwise. Missions without CheckCompletionRegulary are judged
                // only here.
                if (mission.IsDeadlineReached())
                {
                    if (mission.IsCompleted(this))
                    {
                        MissionCompleted(mission);
                    }
                    else
                    {
                        MissionFailed(mission);
                    }
                    finished.Add(mission);
                }
                else
                {
                    // Regularly checked missions can finish before the deadline. Completion is
                    // tested first, so a mission that is both complete and failed counts as
                    // completed.
                    if (mission.CheckCompletionRegulary)
                    {
                        mission.RegularConditionRefresh(this);
                        if (mission.IsCompleted(this))
                        {
                            MissionCompleted(mission);

                            finished.Add(mission);
                        }
                        else if (mission.IsFailedAlready(this))
                        {
                            MissionFailed(mission);

                            finished.Add(mission);
                        }
                    }
                }
            }
            // When anything finished, the leader broadcasts the full completed/failed lists and
            // refreshes the HUD so peers converge on the same counters.
            if (currentMissions.RemoveAll((m) => { return finished.Contains(m); }) > 0)
            {
                Debug.Log("SandboxMissionmaster mission finished, amount of missions left " + currentMissions.Count);

                SendMissionCountToNetwork();
                UpdateMissionTasks();
            }


            // Refill is requested only while no delayed launch is pending, so Update does not
            // stack launch coroutines. New missions arrive missionLaunchTimeout seconds later.
            if (sandboxInitialized)
            {
                if (!IsMissionBeingLaunched() && currentMissions.Count < MissionsConcurrent)
                {
                    LaunchMissions(missionLaunchTimeout, 1);
                }
            }

            if (sandboxInitialized)
            {
                // Timed negative event. The default gap is 7 minutes; difficulty values 2, 3 and 4
                // shorten it to 3.5 minutes, 1 minute and 0.65 minutes. Example: value 4 gives
                // 0.65 × 60 = 39 seconds between forced negative events.
                if (Time.time > nextNegativeEvent)
                {
                    float timeout = 7;
                    switch (PlayerData.SandboxSettings.Difficulty)
                    {
                        case 2: timeout = 3.5f; break;
                        case 3: timeout = 1f; break;
                        case 4: timeout = 0.65f; break;
                    }
                    timeout *= 60;
                    nextNegativeEvent = Time.time + timeout;

                    LaunchEvents(false, 1);
                }
                // Queued requests from AfterMissionCompleted and AfterMissionFailed are drained
                // one per 15 seconds, and negative ones go before positive ones.
                if (Time.time > nextPlannedEvent)
                {
                    nextPlannedEvent = Time.time + 15;
                    if (negativeEventsPlanned > 0)
                    {
                        LaunchEvents(false, 1);
                        negativeEventsPlanned--;
                    }
                    else if (positiveEventsPlanned > 0)
                    {
                        LaunchEvents(true, 1);
                        positiveEventsPlanned--;
                    }
                }
            }
        }
        /// <summary>
        /// IsDelayedStartTime stays true on later passes, so this guard keeps the start from being
        /// performed or broadcast twice. Peers apply it through MissionDelayedStartFromNetwork.
        /// </summary>
        protected void MissionDelayedStart(SandboxMission mission)
        {
            if (!mission.IsDelayedStartPerformed())
            {
                mission.PerformDelayedStart(this);
                Battlefield.SendSandboxMessage(mission.DelayedStartForNetwork());
            }
        }

        /// <summary>
        /// Keeps only the five most recent successes by trimming from the front. It logs an error
        /// when the mission just added is not the last entry.
        /// </summary>
        protected void AddSuccessfulMissionToHistory(SandboxMission mission)
        {
            missionHistory.Add(mission);
            while (missionHistory.Count > 5)
                missionHistory.RemoveFirst();
            if (missionHistory.Last() != mission)
                Debug.LogErrorFormat("MissionCompleted missionHistory.First() != {0} last mission", mission.ToString());
        }

        /// <summary>
        /// Leader-side completion. It cleans up, broadcasts "done", records the id and history,
        /// logs to the combat log and HUD, then runs AfterMissionCompleted. It does not touch
        /// currentMissions; Update removes the mission after its loop.
        /// </summary>
        protected void MissionCompleted(SandboxMission mission)
        {
            mission.CleanUp(this);
            Battlefield.SendSandboxMessage(mission.DoneForNetwork());
            missionsCompleted.Add(mission.UniqueId);
            AddSuccessfulMissionToHistory(mission);
            CombatLog.AddEvent(new CombatLog.CooperativeTaskDone());
            Debug.Log("SandboxMissionMaster.MissionCompleted " + mission.ToString() + " total completed missions = " + missionsCompleted.Count + " is it a win? = " + IsSandboxWonByObjectives());
            TaskHUD.UpdateTaskComplete(mission.UniqueId, 0);
            // Exfil missions clear signal smoke within 30 units of their position on either
            // outcome, here and in both failure paths.
            if(mission.MissionType == (int)SandboxMissionType.ExfilUnderFire)
            {
                SignalSmokeEntity.RemoveSmokeAround((((MissionExfilUnderFire)mission).around), 30.0f);
            }
            AfterMissionCompleted(mission);
        }
        /// <summary>
        /// Leader-side failure, mirroring MissionCompleted. It records the id in missionsFailed
        /// instead, adds nothing to the history, and ends with AfterMissionFailed.
        /// </summary>
        protected void MissionFailed(SandboxMission mission)
        {
            mission.CleanUp(this);
            Battlefield.SendSandboxMessage(mission.FailedForNetwork());
            missionsFailed.Add(mission.UniqueId);
            Debug.Log("SandboxMissionMaster.MissionFailed " + mission.ToString() + " total failed missions = " + missionsFailed.Count + " is it a loss? = " + IsSandboxLostByObjectives());
            TaskHUD.UpdateTaskFailed(mission.UniqueId, 0);

            if (mission.MissionType == (int)SandboxMissionType.ExfilUnderFire)
            {
                SignalSmokeEntity.RemoveSmokeAround((((MissionExfilUnderFire)mission).around), 30.0f);
            }
            // For both evac mission types this logs how many infantry were still in the mission's
            // evac list when it failed.
            if (mission.MissionType == (int)SandboxMissionType.ExfilUnderFire
                || mission.MissionType == (int)SandboxMissionType.EvacCasualties)
            {
                int left = 0;
                if (mission.MissionType == (int)SandboxMissionType.ExfilUnderFire)
                {
                    left = ((MissionExfilUnderFire)mission).infantryToEvac.Count;
                }
                if (mission.MissionType == (int)SandboxMissionType.EvacCasualties)
                {
                    left = ((MissionEvacCasualties)mission).infantryToEvac.Count;
                }

                Debug.LogFormat("Evac mission of type {0} failed, total infantry to rescue left = {1}", mission.MissionType, left);
            }
            AfterMissionFailed(mission);
        }

        /// <summary>
        /// Requests a replacement launch after missionLaunchTimeout and may queue one positive
        /// event. The chance is 30% by default and 20%, 10% or 5% for difficulty values 2, 3 and 4.
        /// Exceptions are logged rather than propagated into Update's resolution loop.
        /// </summary>
        protected virtual void AfterMissionCompleted(SandboxMission mission)
        {
            try
            {
                LaunchMissions(missionLaunchTimeout, 1);

                float chanceOfEvent = 0.3f;
                switch (PlayerData.SandboxSettings.Difficulty)
                {
                    case 2: chanceOfEvent = 0.2f; break;
                    case 3: chanceOfEvent = 0.1f; break;
                    case 4: chanceOfEvent = 0.05f; break;
                }
                if (UnityEngine.Random.Range(0f, 1f) < chanceOfEvent)
                    AddEventRequest(true, 1);
            }
            catch (Exception ex)
            {
                Debug.LogError("AfterMissionCompleted caught: " + ex);

            }
        }
        /// <summary>
        /// Requests a replacement launch and queues a random number of negative events. Integer
        /// Random.Range excludes its upper bound, hence maxEv + 1, and each of the drawn rolls
        /// succeeds with chanceOfEvent. Example: value 4 draws 2 to 4 rolls at 100%, queuing 2–4
        /// events; the default is one roll at 50%.
        /// </summary>
        protected virtual void AfterMissionFailed(SandboxMission mission)
        {
            try
            {
                LaunchMissions(missionLaunchTimeout, 1);

                int minEv = 1;
                int maxEv = 1;
                float chanceOfEvent = 0.5f;
                switch (PlayerData.SandboxSettings.Difficulty)
                {
                    case 2: chanceOfEvent = 0.75f; minEv = 1; maxEv = 2; break;
                    case 3: chanceOfEvent = 1.0f; minEv = 2; maxEv = 3; break;
                    case 4: chanceOfEvent = 1.0f; minEv = 2; maxEv = 4; break;
                }
                int amount = UnityEngine.Random.Range(minEv, maxEv + 1);
                for (int i = 0, l = amount; i < l; i++)
                {
                    if (UnityEngine.Random.Range(0f, 1f) <= chanceOfEvent)
                        AddEventRequest(false, 1);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("AfterMissionFailed caught: " + ex);
            }
        }


        /// <summary>
        /// Dispatches on the "t" key; "u" carries a mission UniqueId. Lookups search only
        /// currentMissions, so a message about an unknown or already removed mission is logged and
        /// otherwise ignored. "new" unpacks a full mission, and "count" and "event" are handed to
        /// their own handlers.
        /// </summary>
        public void ReceiveNetworkMessage(Hashtable message)
        {
            string type = (string)message["t"];

            if (type == "new")
            {
                SandboxMission mission = SandboxMission.UnpackNetworkMission(message, this);
                MissionLaunchFromNetwork(mission);
            }
            else if (type == "done")
            {
                int uniqueId = (int)message["u"];
                SandboxMission mission = currentMissions.Find((m) => { return m.UniqueId == uniqueId; });
                if (mission != null)
                {
                    MissionCompletedFromNetwork(mission);
                }
                else
                {

                    Debug.LogError("ReceiveNetworkMessage mission " + uniqueId + " done, but we cant find it in mission list!");
                }
            }
            else if (type == "fail")
            {
                int uniqueId = (int)message["u"];
                SandboxMission mission = currentMissions.Find((m) => { return m.UniqueId == uniqueId; });
                if (mission != null)
                {
                    MissionFailedFromNetwork(mission);
                }
                else
                {
                    Debug.LogError("ReceiveNetworkMessage mission " + uniqueId + " fail, but we cant find it in mission list!");
                }
            }
            else if (type == "event")
            {
                EventMessageFromNetwork(message);
            }
            else if (type == "count")
            {
                MissionCountFromNetwork(message);
            }
            else if (type == "delayed")
            {
                int uniqueId = (int)message["u"];
                SandboxMission mission = currentMissions.Find((m) => { return m.UniqueId == uniqueId; });
                if (mission != null)
                {
                    MissionDelayedStartFromNetwork(mission, message);
                }
                else
                {

                    Debug.LogError("ReceiveNetworkMessage mission " + uniqueId + " delayed start, but we cant find it in mission list!");
                }
            }
            else
            {
                Debug.LogError("SandboxMissionMaster.ReceiveNetworkMessage unknown type '" + type + "'");
            }
        }
        protected void MissionDelayedStartFromNetwork(SandboxMission mission, Hashtable data)
        {
            mission.DelayedStartPerformedOverNetwork(data);
        }

        /// <summary>
        /// Replaces the completed and failed lists wholesale with the leader's "co" and "fa" int
        /// arrays; a missing key leaves that list unchanged. The HUD refresh afterwards shows the
        /// leader's counters.
        /// </summary>
        public void MissionCountFromNetwork(Hashtable hash)
        {
            if (hash.ContainsKey("co"))
            {
                missionsCompleted = new List<int>((int[])hash["co"]);
                Debug.Log("SandboxMissionMaster.MissionCountFromNetwork: got new completed list from network, length = " + missionsCompleted.Count);
            }
            if (hash.ContainsKey("fa"))
            {
                missionsFailed = new List<int>((int[])hash["fa"]);
                Debug.Log("SandboxMissionMaster.MissionCountFromNetwork: got new failed list from network, length = " + missionsFailed.Count);
            }

            Debug.Log("SandboxMissionMaster.MissionCountFromNetwork: after receiving mission count from network, we won? = " + IsSandboxWonByObjectives() + " we lost? = " + IsSandboxLostByObjectives());
            UpdateMissionTasks();
        }

        /// <summary>
        /// Packs both id lists under "co" and "fa" with type "count", the format
        /// MissionCountFromNetwork reads.
        /// </summary>
        public Hashtable GetMissionCountForNetwork()
        {
            Hashtable result = new Hashtable();
            result.Add("t", "count");
            result.Add("co", missionsCompleted.ToArray());
            result.Add("fa", missionsFailed.ToArray());
            return result;
        }
        protected void SendMissionCountToNetwork()
        {
            Battlefield.SendSandboxMessage(GetMissionCountForNetwork());
        }

        /// <summary>
        /// Peer-side launch. The id is passed to SandboxMission.SetLastMissionId so local id
        /// tracking follows the leader's missions.
        /// </summary>
        public void MissionLaunchFromNetwork(SandboxMission mission)
        {
            Debug.Log("SandboxMissionMaster.MissionLaunchFromNetwork " + mission.ToString());
            currentMissions.Add(mission);
            SandboxMission.SetLastMissionId(mission.UniqueId);
            UpdateMissionTasks();
        }
        /// <summary>
        /// Peer-side completion. It removes the mission at once because no iteration is in
        /// progress. It does not run AfterMissionCompleted, so follow-up launches and events come
        /// only from the leader.
        /// </summary>
        public void MissionCompletedFromNetwork(SandboxMission mission)
        {
            mission.CleanUp(this);
            Debug.Log("SandboxMissionMaster.MissionCompletedFromNetwork " + mission.ToString());
            currentMissions.Remove(mission);
            missionsCompleted.Add(mission.UniqueId);
            CombatLog.AddEvent(new CombatLog.CooperativeTaskDone());
            TaskHUD.UpdateTaskComplete(mission.UniqueId, 0);
            AddSuccessfulMissionToHistory(mission);
            UpdateMissionTasks();
        }

        /// <summary>
        /// Peer-side failure; as with completion, no follow-up launches or events run here, and the
        /// history is not touched.
        /// </summary>
        public void MissionFailedFromNetwork(SandboxMission mission)
        {
            mission.CleanUp(this);
            Debug.Log("SandboxMissionMaster.MissionFailedFromNetwork " + mission.ToString());
            currentMissions.Remove(mission);
            missionsFailed.Add(mission.UniqueId);
            TaskHUD.UpdateTaskFailed(mission.UniqueId, 0);
            UpdateMissionTasks();

            if (mission.MissionType == (int)SandboxMissionType.ExfilUnderFire)
            {
                SignalSmokeEntity.RemoveSmokeAround((((MissionExfilUnderFire)mission).around), 30.0f);
            }
        }

        /// <summary>
        /// Shows the decoded event text in chat under the localized "Sandbox.Intel" sender, the
        /// same place LaunchEvents writes on the leader.
        /// </summary>
        public void EventMessageFromNetwork(Hashtable message)
        {
            string msg = SandboxEvent.DecodeNetworkMessage(message);
            Debug.Log("SandboxMissionMaster.EventMessageFromNetwork decoded: '" + msg + "'");
            IngameHUD.Ref.GameChat.AddMessage(CombatHelicopters.HUD.Localization.Get("Sandbox.Intel"), msg, true, false, false);
        }

        /// <summary>
        /// Snapshot of every running mission, each packed with PrepareForNetwork.
        /// </summary>
        public List<Hashtable> GetAllMissionsForNetwork()
        {
            List<Hashtable> result = new List<Hashtable>();
            foreach (SandboxMission m in currentMissions)
            {
                result.Add(m.PrepareForNetwork());
            }
            return result;
        }

        /// <summary>
        /// Waits 0.3 s before broadcasting a new mission and skips the broadcast if the mission was
        /// already resolved and removed in the meantime.
        /// </summary>
        IEnumerator WaitAndNetworkMission(SandboxMission mission)
        {
            yield return new WaitForSeconds(0.3f);
            if (currentMissions.Contains(mission))
            {
                Battlefield.SendSandboxMessage(mission.PrepareForNetwork());
            }
        }
        /// <summary>
        /// Same 0.3 s delay for event messages, with no check afterwards.
        /// </summary>
        IEnumerator WaitAndNetworkEvent(Hashtable message)
        {
            yield return new WaitForSeconds(0.3f);
            Battlefield.SendSandboxMessage(message);
        }
        /// <summary>
        /// Asynchronous: missions appear only after inTime seconds, when CallMissionLaunchAfter
        /// runs PerformLaunchMissions.
        /// </summary>
        protected void LaunchMissions(float inTime, int amount = 1)
        {
            StartCoroutine(CallMissionLaunchAfter(inTime, amount));
        }
        protected bool IsMissionBeingLaunched()
        {
            return preparingToCallMission;
        }
        /// <summary>
        /// True while a CallMissionLaunchAfter coroutine is waiting, and read by Update through
        /// IsMissionBeingLaunched. Coroutines started by AfterMissionCompleted/Failed share the
        /// flag, and whichever finishes first clears it.
        /// </summary>
        private bool preparingToCallMission = false;
        IEnumerator CallMissionLaunchAfter(float afterSeconds, int amountOfMissions)
        {
            preparingToCallMission = true;
            yield return new WaitForSeconds(afterSeconds);
            PerformLaunchMissions(amountOfMissions);
            preparingToCallMission = false;
        }

        /// <summary>
        /// Candidates are drawn first with unique mission types. If the concurrent limit is already
        /// reached, they are discarded and an error is logged. Each chosen mission gets a deadline,
        /// is prepared and added, is broadcast after 0.3 s, and triggers a new-task radio call.
        /// </summary>
        private void PerformLaunchMissions(int amount)
        {
            var elligble = RandomizeMissions(amount, true, false);
            if (currentMissions.Count >= MissionsConcurrent)
            {
                Debug.LogError(string.Format("SandboxMissionMaster.LaunchMissions cant launch {0} missions, ", amount) + string.Format("we already have {0} going", currentMissions.Count), this);
                return;
            }

            float minObjectiveTime = MinimumObjectiveTime();
            float maxObjectiveTime = MaximumObjectiveTime();
            foreach (var mission in elligble)
            {
                // The deadline is random minutes times 60. AdditionalTimer value 1 subtracts 90 s,
                // 2 adds 90 s and 3 adds 180 s, never below 60 s. Example: hard rolls 2.2 minutes
                // = 132 s; with value 1 that gives max(42, 60) = 60 s.
                var deadline = UnityEngine.Random.Range(minObjectiveTime, maxObjectiveTime) * 60;
                switch (PlayerData.SandboxSettings.AdditionalTimer)
                {
                    case 1: deadline = Mathf.Max(deadline - 90, 60); break;
                    case 2: deadline = Mathf.Max(deadline + 90, 60); break;
                    case 3: deadline = Mathf.Max(deadline + 180, 60); break;
                }

                // The log below prints deadline minus Time.time, so the stored deadline is an
                // absolute game time.
                mission.SetDeadline(deadline);
                mission.Prepare(this);
                Debug.LogFormat("SandboxMissionMaster mission {0} launched, deadline in {1}, sandbox difficulty = {2}", mission.ToString(), mission.deadline - Time.time, PlayerData.SandboxSettings.Difficulty);
                currentMissions.Add(mission);
                StartCoroutine(WaitAndNetworkMission(mission));
                RadioChatterSystem.Instance.RequestBattlefieldChatter("hq", RadioChatterSystem.ChatterType.TASK_NEW);
            }
            UpdateMissionTasks();
        }
        /// <summary>
        /// Merges grid positions from every mission that shows a grid into one task grid for the
        /// map. It then rewrites each task row with text, deadline and grid text, and finally
        /// updates the counters. It is called after any change to missions or counts on both leader
        /// and peers.
        /// </summary>
        protected void UpdateMissionTasks()
        {
            var allPositions = new List<Vector3>();

            foreach (var mission in currentMissions)
            {
                if (mission.ShouldShowGridMap())
                {
                    var positions = mission.GetMapGridPositions();
                    if (positions != null && positions.Count > 0)
                    {
                        allPositions.AddRange(positions);
                    }
                }
            }
            foreach (var mission in currentMissions)
            {
                TaskHUD.UpdateTask(mission.UniqueId, mission.GetTaskString(), mission.deadline, 0, mission.GetMapGridText());
            }
            MapTaskZones.BuildTaskGrid(allPositions);


            // Targets are passed as -1 when no win or loss threshold exists.
            PointsHUD.UpdateTaskCounter(missionsCompleted.Count, MissionsToWin, missionsFailed.Count, MissionsToLose);
        }
        /// <summary>
        /// Only counts requests; Update's 15-second timer later turns each into one LaunchEvents
        /// call.
        /// </summary>
        protected void AddEventRequest(bool isPositive, int amount = 1)
        {
            if (isPositive)
            {
                positiveEventsPlanned+=amount;
            }
            else
            {
                negativeEventsPlanned+=amount;
            }
        }

        /// <summary>
        /// Pending event requests; each is decremented once when Update launches one.
        /// </summary>
        private int positiveEventsPlanned = 0;
        private int negativeEventsPlanned = 0;

        /// <summary>
        /// Leader-only battlefield seeding. It assigns landing zones by frontline lines or by
        /// simple per-side rules, refreshes zone relations, places random defenses and post
        /// defenses, and queues the first mission launch.
        /// </summary>
        protected virtual void InitializeSandbox()
        {
            MissionMaster.DifficultySetting setting = this.Setting;
            if (MapDescriptor.Ref.gameModeFrontline)
            {
                // Frontline lines are mirrored. The second InitLZLine argument always comes from
                // the side playing TeamA and the third from TeamB. Each side counts lines from its
                // own end: when the player is TeamA, the first line takes the player's
                // firstLineAmount and the enemy's fourthLineAmount.
                if (PlayerTeam == EnhancedNationTeam.TeamA)
                {
                    InitLZLine(mapDescriptor.firstLine, setting.playerSide.firstLineAmount, setting.enemySide.fourthLineAmount);
                    InitLZLine(mapDescriptor.secondLine, setting.playerSide.secondLineAmount, setting.enemySide.thirdLineAmount);
                    InitLZLine(mapDescriptor.thirdLine, setting.playerSide.thirdLineAmount, setting.enemySide.secondLineAmount);
                    InitLZLine(mapDescriptor.fourthLine, setting.playerSide.fourthLineAmount, setting.enemySide.firstLineAmount);
                    // Explicitly listed zones go to the team each side plays, regardless of the
                    // line counts.
                    foreach (var sc in setting.playerSide.specificallyCaptured)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamA, true);
                    }
                    foreach (var sc in setting.enemySide.specificallyCaptured)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamB, true);
                    }
                }
                else
                {
                    InitLZLine(mapDescriptor.firstLine, setting.enemySide.firstLineAmount, setting.playerSide.fourthLineAmount);
                    InitLZLine(mapDescriptor.secondLine, setting.enemySide.secondLineAmount, setting.playerSide.thirdLineAmount);
                    InitLZLine(mapDescriptor.thirdLine, setting.enemySide.thirdLineAmount, setting.playerSide.secondLineAmount);
                    InitLZLine(mapDescriptor.fourthLine, setting.enemySide.fourthLineAmount, setting.playerSide.firstLineAmount);
                    foreach (var sc in setting.playerSide.specificallyCaptured)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamB, true);
                    }
                    foreach (var sc in setting.enemySide.specificallyCaptured)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamA, true);
                    }
                }
                Debug.Log("Prepared frontline mode LZ's, playerteam is " + PlayerTeam);
            }
            else
            {
                if (PlayerTeam == EnhancedNationTeam.TeamA)
                {
                    foreach (var sc in setting.simpleSides.specificallyFriendlyLZs)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamA, true);
                    }
                    foreach (var sc in setting.simpleSides.specificallyEnemyLZs)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamB, true);
                    }

                    // InitOnlyLandingZones receives the TeamA side's count first, so the arguments
                    // are swapped when the player is TeamB.
                    this.InitOnlyLandingZones(setting.simpleSides.friendlyCaptured, setting.simpleSides.enemyCaptured);
                }
                else
                {
                    foreach (var sc in setting.simpleSides.specificallyFriendlyLZs)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamB, true);
                    }
                    foreach (var sc in setting.simpleSides.specificallyEnemyLZs)
                    {
                        PrepareLZ(sc, EnhancedNationTeam.TeamA, true);
                    }

                    this.InitOnlyLandingZones(setting.simpleSides.enemyCaptured, setting.simpleSides.friendlyCaptured);
                }
            }
            // Relations are refreshed before the zones are grouped by lz.team below.
            Battlefield.UpdateLandingZoneRelations();
            List<UnitSpawn> playerTeamPosts = new List<UnitSpawn>();
            List<UnitSpawn> enemyTeamPosts = new List<UnitSpawn>();

            // Despite their names, the two lists hold spawns linked to team-1 and team-2 zones
            // respectively; every convoy zone is also marked controlled here.
            foreach (var lz in Battlefield.landingZones.Values)
            {
                if (lz.team == 1) playerTeamPosts.AddRange(this.spawns.FindAll((s) => { return s.linkedLZ.Contains(lz); }));
                else if (lz.team == 2) enemyTeamPosts.AddRange(this.spawns.FindAll((s) => { return s.linkedLZ.Contains(lz); }));

                if (lz is ConvoyZone)
                {
                    ((ConvoyZone)lz).controlled = true;
                }
            }
            Debug.Log("Spawn candidates for 1: " + playerTeamPosts.Count + " for 2: " + enemyTeamPosts.Count);

            int defAmountOfPlayerSide = MapDescriptor.Ref.gameModeFrontline ? setting.playerSide.defensesAmount : setting.simpleSides.friendlyDefenses;
            int defAmountOfEnemySide = MapDescriptor.Ref.gameModeFrontline ? setting.enemySide.defensesAmount : setting.simpleSides.enemyDefenses;
            // Defense counts are routed so team-1 spawns get the amount of the side playing TeamA.
            if (PlayerTeam == EnhancedNationTeam.TeamA)
            {
                InitializeRandomDefenses(playerTeamPosts, defAmountOfPlayerSide, EnhancedNationTeam.TeamA);
                InitializeRandomDefenses(enemyTeamPosts, defAmountOfEnemySide, EnhancedNationTeam.TeamB);
            }
            else
            {
                InitializeRandomDefenses(playerTeamPosts, defAmountOfEnemySide, EnhancedNationTeam.TeamA);
                InitializeRandomDefenses(enemyTeamPosts, defAmountOfPlayerSide, EnhancedNationTeam.TeamB);
            }
            // defenses in posts

            int playerPostsAmount = MapDescriptor.Ref.gameModeFrontline ? setting.playerSide.postAmount : setting.simpleSides.friendlyPosts;
            int enemyPostsAmount = MapDescriptor.Ref.gameModeFrontline ? setting.enemySide.postAmount : setting.simpleSides.enemyPosts;
            // Post counts are passed as TeamA's amount first, then TeamB's.
            this.InitializePostDefenses(this.spawns,
                (PlayerTeam == EnhancedNationTeam.TeamA) ? playerPostsAmount : enemyPostsAmount,
                (PlayerTeam == EnhancedNationTeam.TeamA) ? enemyPostsAmount : playerPostsAmount);
            Debug.Log("Initialized sandbox with difficulty = " + PlayerData.SandboxSettings.Difficulty);

            // First mission after missionLaunchTimeout; later ones come from Update's refill and
            // the after-mission hooks.
            this.LaunchMissions(missionLaunchTimeout, 1);
        }
        /// <summary>
        /// Positive events act for PlayerTeam and negative ones for EnemyTeam, executed immediately
        /// on the leader. Events with a message are shown in local chat and broadcast after 0.3 s
        /// so peers show the same text.
        /// </summary>
        protected void LaunchEvents(bool positiveEvents, int amount = 1)
        {
            var events = this.RandomizeEvents(amount, positiveEvents, true);
            Debug.Log("Randomized " + events.Count + " of " + (positiveEvents ? "positive" : "negative") + " events");
            EnhancedNationTeam team = positiveEvents ? PlayerTeam : EnemyTeam;
            foreach (var e in events)
            {
                e.Execute(this, team);
                if (e.HasMessage())
                {
                    IngameHUD.Ref.GameChat.AddMessage(CombatHelicopters.HUD.Localization.Get("Sandbox.Intel"), e.GetEventMessage(positiveEvents), true, false, false);
                    StartCoroutine(WaitAndNetworkEvent(e.GetNetworkMessage(positiveEvents)));
                }
            }
        }



        #region SANDBOX MISSIONS
        #region RandomizeMissionFunctions
        /// <summary>
        /// Function to randomize missions
        /// </summary>
        protected virtual List<SandboxMission> RandomizeMissions(int amount, bool unique = true, bool criticalTaskIfPossible = false)
        {
            // Builds candidate missions from landing-zone ownership, helicopter proximity and
            // spawn state. It may take one critical candidate first, then fills up to amount.
            // Critical candidates come only from player-held convoy zones supporting attacks on
            // self-reinforced enemy zones.
            List<SandboxMission> criticalCandidates = new List<SandboxMission>();
            List<SandboxMission> candidates = new List<SandboxMission>();

            foreach (LandingZone lz in Battlefield.landingZones.Values)
            {
                // skip onlyVehicleCapture landing zones
                if (lz.onlyVehicleCapture) continue;
                // Enemy-held: any nonzero team other than the player's.
                if (lz.team != 0 && lz.team != (int)this.PlayerTeam)
                {
                    if (lz is ConvoyZone)
                    {
                        ConvoyZone czEnemy = (ConvoyZone)lz;
                        var allFriendlyCZ = czEnemy.GetAllFriendlyCZs(false);
                        // Player helicopters within 350 units of this zone; their presence blocks
                        // the under-fire capture variants below.
                        var helisInCZ = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 350);

                        foreach(var ccz in allFriendlyCZ)
                        {
                            if (ccz.NeedsVehicleReinforcement()
                                && ccz.GetAllEnemyCZs(true, false).Count > 0)
                            {
                                candidates.Add(new MissionStopConvoy(czEnemy, ccz));
                            }
                        }

                        // Recon is offered only when the enemy zone links to at least one friendly
                        // zone and has defense spawns linked to it that the enemy holds.
                        if (allFriendlyCZ.Count >= 1)
                        {
                            // defenses
                            List<UnitSpawn> availableDefenses = new List<UnitSpawn>();
                            foreach (UnitSpawn spawn in spawns)
                            {
                                if (spawn.landingZoneDefense &&
                                    spawn.linkedLZ.Contains(czEnemy) &&
                                    spawn.IsTakenByEnemy(PlayerTeam))
                                {
                                    availableDefenses.Add(spawn);
                                }
                            }
                            if (availableDefenses.Count > 0)
                                candidates.Add(new MissionReconLZAndDefenses(czEnemy, availableDefenses));
                        }

                        // Each connected enemy zone held by a team and free of player helicopters
                        // within 350 units yields a stop-single-attack mission.
                        var allEnemyConnected = czEnemy.GetAllEnemyCZs(true, false);
                        foreach (var edz in allEnemyConnected)
                        {
                            if (edz.team != 0 && Battlefield.GetHelicoptersInRange(PlayerTeam, edz.transform.position, 350).Count == 0)
                                candidates.Add(new MissionStopSingleAttack(edz, czEnemy));
                        }

                        // A self-reinforced zone needs one connection for both clear and
                        // under-fire capture. Otherwise clearing needs one connection and
                        // under-fire capture needs two.
                        if (czEnemy.isSelfReinforced)
                        {
                            if (allEnemyConnected.Count >= 1)
                            {
                                if (helisInCZ.Count == 0)
                                    candidates.Add(new MissionCaptureLZUnderFire(lz));

                                candidates.Add(new MissionClearLZ(lz));
                            }
                        }
                        else
                        {
                            if (allEnemyConnected.Count >= 1)
                            {
                                candidates.Add(new MissionClearLZ(lz));
                                if (allEnemyConnected.Count >= 2 && helisInCZ.Count == 0)
                                    candidates.Add(new MissionCaptureLZUnderFire(lz));
                            }
                        }
                    }
                    else
                    {
                        candidates.Add(new MissionClearLZ(lz));
                    }

                }
                else if (lz.team == 0)
                {
                    List<Transform> helis = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 350);
                    if (!(lz is ConvoyZone))
                    {
                        if (helis.Count == 0)
                        {
                            candidates.Add(new MissionCaptureLZUnderFire(lz));
                        }
                        candidates.Add(new MissionCaptureLZ(lz));
                    }
                    else
                    {
                        if (((ConvoyZone)lz).GetAllRelatedWithTeam(EnemyTeam).Count > 0)
                        {
                            if (helis.Count == 0)
                                candidates.Add(new MissionCaptureLZUnderFire(lz));
                        }
                        else
                        {
                            candidates.Add(new MissionCaptureLZ(lz));
                        }
                    }
                }
                else if (lz.team == (int)this.PlayerTeam)
                {
                    List<Transform> helis = Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 350);

                    if (lz.GetSoldierPercent() != 100)
                    {
                        candidates.Add(new MissionResupply(lz));
                        if (Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 150).Count == 0)
                        {
                            candidates.Add(new MissionEvacCasualties(lz));
                        }
                    }
                    if (lz is ConvoyZone)
                    {
                        ConvoyZone czfriendly = (ConvoyZone)lz;

                        var czEnemyAttackable = czfriendly.GetAllEnemyCZs(false, false);

                        foreach(var czEnemy in czEnemyAttackable)
                        {
                            if (Battlefield.GetHelicoptersInRange(PlayerTeam, czEnemy.transform.position, 350).Count == 0)
                                candidates.Add(new MissionStopSingleAttack(lz, czEnemy));
                            candidates.Add(new MissionSupportVehicleAttack(lz, czEnemy));
                            // Attacks on self-reinforced enemy zones from a friendly zone that is
                            // vehicled and position-captured are also added as critical
                            // candidates.
                            if (czEnemy is ConvoyZone && (czEnemy as ConvoyZone).isSelfReinforced)
                            {
                                if (czfriendly.IsVehicledAndPositionCaptured())
                                {
                                    criticalCandidates.Add(new MissionSupportVehicleAttack(lz, czEnemy));
                                }
                            }
                        }
                        // Two or more attackable enemy zones make holding this zone a candidate.
                        if (czEnemyAttackable.Count > 1)
                            candidates.Add(new MissionHoldLZ(lz));
                        if (czEnemyAttackable.Count > 0 && Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 150).Count == 0)
                        {
                            candidates.Add(new MissionEvacCasualties(lz));
                        }
                    }


                    if (helis.Count == 0)
                        candidates.Add(new MissionClearAroundLZ(lz));
                }

            }

            // Spawn-based missions. A tank attack needs OnlyWhenTeamIs to be 0 or the player's
            // team, the attack to be empty, and a target not held by the enemy. Empty
            // artillery-hunt operations, enemy-held vehicle or infantry spawns, and empty infantry
            // spawns (exfil) follow.
            foreach (UnitSpawn spawn in spawns)
            {
                // FUNCTIONAL MISSIONS
                if (spawn is TankAttackOperation)
                {
                    TankAttackOperation tankAttack = (TankAttackOperation)spawn;
                    if ((tankAttack.OnlyWhenTeamIs == 0 || tankAttack.OnlyWhenTeamIs == (int)this.PlayerTeam))
                    {
                        if (tankAttack.IsEmpty() && tankAttack.towardsLZ.team != (int)this.EnemyTeam)
                            candidates.Add(new StopTankAttack(tankAttack));
                    }
                }
                else if (spawn is KillOrRescueOperation)
                {
                    KillOrRescueOperation killOrRescue = (KillOrRescueOperation)spawn;
                    if (killOrRescue.ArtilleryHuntOp && killOrRescue.IsEmpty())
                        candidates.Add(new ArtilleryHunt(killOrRescue));
                }
                else if (spawn.IsTakenByEnemy(this.PlayerTeam))
                {
                    if (spawn is CombatHelicopters.Map.Spawns.VehicleUnitSpawn)
                    {
                        candidates.Add(new MissionDestroyVehicles(spawn));
                    }
                    else if(spawn is InfantryUnitSpawn)
                    {
                        candidates.Add(new MissionSearchAndDestroyInfantry(spawn));
                    }

                }
                else if (spawn.IsEmpty())
                {
                    if (spawn is InfantryUnitSpawn)
                        candidates.Add(new MissionExfilUnderFire(spawn, PlayerTeam));
                }
            }
            Debug.Log("Total mission candidates = " + candidates.Count + " critical candidates = " + criticalCandidates.Count);

            // determining list of unique tasks
            List<SandboxMission> uniqueTasks = new List<SandboxMission>();
            // One representative per MissionType, in candidate order, used to choose types evenly
            // rather than by candidate count.
            foreach(var mission in candidates)
            {
                if (!uniqueTasks.Exists((t) => { return t.MissionType == mission.MissionType; }))
                    uniqueTasks.Add(mission);
            }

            // choosing final list
            List<SandboxMission> missionsChosen = new List<SandboxMission>();
            // Random above 0.5 gives about even odds. The critical pick is dropped if an equal
            // mission is already running, and when taken it counts toward amount.
            if (criticalCandidates.Count > 0 && UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                // adding critical candidate mission for at least 50% chance
                SandboxMission criticalMission = criticalCandidates.Random();
                if (!currentMissions.Exists((m) => m.IsEqual(criticalMission)))
                {
                    Debug.Log("Choosing at least one critical mission: " + criticalMission.GetTaskString());
                    missionsChosen.Add(criticalMission);
                }
            }
            // A skipped pick still uses up an iteration, so fewer than amount missions can be
            // returned. Example: with amount 1 and a duplicate pick the result is empty, and
            // Update asks again on a later pass.
            for (int i = 0, l = amount - missionsChosen.Count; i < l; i++)
            {
                if (candidates.Count == 0 || uniqueTasks.Count == 0)
                {
                    Debug.Log("No candidates (" + candidates.Count + ") or no unique candidates (" + uniqueTasks.Count + ") left!");
                    break;
                }

                if (unique)
                {
                    // A random type first, then a random candidate of that type. Once a type is
                    // chosen it is removed, so one call never returns two missions of the same
                    // type.
                    SandboxMission randomUniqueMission = uniqueTasks.Random();
                    // check if it's there any more
                    if (!candidates.Exists((c) => c.MissionType == randomUniqueMission.MissionType))
                    {
                        uniqueTasks.Remove(randomUniqueMission);
                        continue;
                    }

                    SandboxMission randomMission = candidates.FindAll((m) => m.MissionType == randomUniqueMission.MissionType).Random();
                    // check if already going
                    if (currentMissions.Exists((m) => m.IsEqual(randomMission)) || missionsChosen.Exists((m) => m.IsEqual(randomMission)))
                    {
                        candidates.Remove(randomMission);
                        continue;
                    }

                    missionsChosen.Add(randomMission);
                    candidates.Remove(randomMission);
                    uniqueTasks.Remove(randomUniqueMission);
                }
                else
                {
                    SandboxMission randomMission = candidates.Random();
                    if (currentMissions.Exists((m) => m.IsEqual(randomMission)) || missionsChosen.Exists((m) => m.IsEqual(randomMission)))
                    {
                        candidates.Remove(randomMission);
                        continue;
                    }

                    missionsChosen.Add(randomMission);
                    candidates.Remove(randomMission);
                }
            }
            return missionsChosen;
        }
        #endregion
        #endregion


        #region RandomizeEventsFunctions
        /// <summary>
        /// Function to randomize events
        /// </summary>
        protected virtual List<SandboxEvent> RandomizeEvents(int amount, bool positiveEvents, bool unique = true)
        {
            // Only the requested kind of events is built.
            bool buildPositive = positiveEvents;
            bool buildNegative = !positiveEvents;

            SortedList<float, SandboxEvent> sortedList = new SortedList<float, SandboxEvent>();

            List<SandboxEvent> criticalCandidates = new List<SandboxEvent>();
            List<SandboxEvent> positive = new List<SandboxEvent>();
            List<SandboxEvent> negative = new List<SandboxEvent>();
            // Neutral zones feed only negative events: enemy capture of empty linked defense
            // points, and of the zone itself when no player helicopter is within 600 units.
            foreach (LandingZone lz in Battlefield.landingZones.Values)
            {
                // skip onlyVehicleCapture landingzones
                if (lz.onlyVehicleCapture) continue;
                if (lz.team == 0)
                {
                    if(buildNegative)
                    {
                        foreach (UnitSpawn spawn in spawns.FindAll((s) => { return s.IsEmpty() && s.linkedLZ.Contains(lz); }))
                        {
                            negative.Add(new CaptureDefensePoint(spawn));
                        }
                        if (Battlefield.GetHelicoptersInRange(PlayerTeam, lz.transform.position, 600).Count == 0)
                        {
                            negative.Add(new CaptureLandingZone(lz));
                        }
                    }
                }
                else if (lz.team == (int)this.PlayerTeam)
                {
                    if (buildPositive)
                    {
                        foreach (UnitSpawn spawn in spawns.FindAll((s) => { return s.IsEmpty() && s.linkedLZ.Contains(lz); }))
                        {
                            positive.Add(new CaptureDefensePoint(spawn));
                        }
                        if (lz is ConvoyZone)
                        {
                            ConvoyZone czfriendly = (ConvoyZone)lz;
                            if(czfriendly.IsReinforcedWithVehicles())
                            {
                                foreach(var linkedCz in czfriendly.GetAllFriendlyCZs(false))
                                {
                                    // A reinforcement between friendly convoy zones needs an empty
                                    // route to a zone without vehicles. It becomes critical when
                                    // the target's line is not armored or the target is
                                    // self-reinforced.
                                    if (czfriendly.HasEmptyRouteTo(linkedCz as LandingZone, false) && !linkedCz.IsReinforcedWithVehicles())
                                    {
                                        // if line is not armored, then send rooky reinforcement :)
                                        if (!IsLineArmored(linkedCz, this.PlayerTeam) || linkedCz.isSelfReinforced)
                                        {
                                            criticalCandidates.Add(new VehicleConvoyReinforcement(czfriendly, linkedCz));
                                        }
                                        else
                                        {
                                            positive.Add(new VehicleConvoyReinforcement(czfriendly, linkedCz));
                                        }
                                    }
                                    
                                }
                            }

                        }
                    }
                }
                else if (lz.team != (int)this.PlayerTeam)
                {
                    if (buildNegative)
                    {
                        foreach (UnitSpawn spawn in spawns.FindAll((s) => { return s.IsEmpty() && s.linkedLZ.Contains(lz); }))
                        {
                            if (Battlefield.GetHelicoptersInRange(this.PlayerTeam, lz.transform.position, 350).Count == 0)
                            {
                                negative.Add(new CaptureDefensePoint(spawn));
                            }
                        }
                        if (lz is ConvoyZone)
                        {
                            ConvoyZone enemyCz = (ConvoyZone)lz;
                            var allEnemyLzsFromLz = enemyCz.GetAllEnemyCZs(false, false);

                            foreach(var targetLz in allEnemyLzsFromLz)
                            {
                                if (enemyCz.HasEmptyRouteTo(targetLz, false) && Battlefield.GetHelicoptersInRange(this.PlayerTeam, lz.transform.position, 350f).Count == 0)
                                {
                                    negative.Add(new EnemyVehicleAttack(enemyCz, targetLz));
                                }
                            }
                            // enemy is reinforced with vehicles - he can reinforce other LZs
                            if (enemyCz.IsReinforcedWithVehicles())
                            {
                                foreach(ConvoyZone alliedCz in enemyCz.GetAllFriendlyCZs(false))
                                {
                                    if(!alliedCz.IsReinforcedWithVehicles() && enemyCz.HasEmptyRouteTo(alliedCz as LandingZone, false) && Battlefield.GetHelicoptersInRange(this.PlayerTeam, lz.transform.position, 350f).Count == 0)
                                    {
                                        negative.Add(new VehicleConvoyReinforcement(enemyCz, alliedCz));
                                    }
                                }
                            }
                            if (enemyCz.IsReinforcedWithVehicles())
                            {
                                if (enemyCz.GetSoldierPercent() != 100)
                                {
                                    if (Battlefield.GetHelicoptersInRange(this.PlayerTeam, lz.transform.position, 350f).Count == 0)
                                        negative.Add(new ReinforceLandingZone(enemyCz));

                                }
                            }
                        }
                    }
                }
            }
            // POST EVENTS
            List<UnitSpawn> freeSpawns = spawns.FindAll((s) => { return s.postDefense && s.IsEmpty(); });
            if(freeSpawns.Count > 0)
                freeSpawns.RemoveAll((p) => { return !p.IsEmpty(); });

            if (PlayerTeam == EnhancedNationTeam.TeamA)
            {
                if (buildNegative && freeSpawns.Count > 0)
                {
                    freeSpawns.RemoveAll((p) =>
                    {
                        return Battlefield.GetHelicoptersInRange(PlayerTeam, p.transform.position, 300).Count > 0;
                    });
                    if (freeSpawns.Count > 0)
                    {
                        freeSpawns.Sort((s1, s2) =>
                        {
                            return s2.postLineForTeam1.CompareTo(s1.postLineForTeam1);
                        });
                        int currentLineEnemy = freeSpawns[0].postLineForTeam1;
                        var freeSpawnsEnemy = freeSpawns.FindAll((p) => { return p.postLineForTeam1 == currentLineEnemy; });
                        freeSpawnsEnemy.ForEach((p) => { negative.Add(new CaptureDefensePost(p)); });
                        freeSpawns.RemoveAll((p) => { return p.postLineForTeam1 == currentLineEnemy; });
                    }
                }

                if (buildPositive && freeSpawns.Count > 0)
                {
                    freeSpawns.Sort((s1, s2) =>
                    {
                        return s1.postLineForTeam1.CompareTo(s2.postLineForTeam1);
                    });
                    int currentLineFriendly = freeSpawns[0].postLineForTeam1;
                    freeSpawns.FindAll((p) => { return !p.onlyForEnemyTeam && p.postLineForTeam1 == currentLineFriendly; })
                        .ForEach((p) => { positive.Add(new CaptureDefensePost(p)); });
                }
            }
            else
            {
                if (buildNegative && freeSpawns.Count > 0)
                {
                    freeSpawns.RemoveAll((p) =>
                    {
                        return Battlefield.GetHelicoptersInRange(PlayerTeam, p.transform.position, 300).Count > 0;
                    });
                    if (freeSpawns.Count > 0)
                    {
                        freeSpawns.Sort((s1, s2) =>
                        {
                            return s1.postLineForTeam1.CompareTo(s2.postLineForTeam1);
                        });
                        int currentLineEnemy = freeSpawns[0].postLineForTeam1;

                        freeSpawns.FindAll((p) => { return p.postLineForTeam1 == currentLineEnemy; })
                            .ForEach((p) => { negative.Add(new CaptureDefensePost(p)); });
                        freeSpawns.RemoveAll((p) => { return p.postLineForTeam1 == currentLineEnemy; });
                    }
                }

                if (buildPositive && freeSpawns.Count > 0)
                {
                    freeSpawns.Sort((s1, s2) =>
                    {
                        return s2.postLineForTeam1.CompareTo(s1.postLineForTeam1);
                    });
                    int currentLineFriendly = freeSpawns[0].postLineForTeam1;
                    freeSpawns.FindAll((p) => { return !p.onlyForEnemyTeam && p.postLineForTeam1 == currentLineFriendly; })
                        .ForEach((p) => { positive.Add(new CaptureDefensePost(p)); });
                }
            }
            // END OF POST EVENTS
            var readyEvents = buildPositive ? positive : negative;
            // selected list of missions
            List<SandboxEvent> result = new List<SandboxEvent>();
            

            // A critical reinforcement is added on about half of positive calls and counts toward
            // amount, so with amount 1 it is the only event returned.
            if(buildPositive &&
                criticalCandidates.Count > 0 &&
                UnityEngine.Random.Range(0f,1f) > 0.5f)
            {
                var critEvent = criticalCandidates.Random();
                result.Add(critEvent);
            }

            // Non-unique selection draws random events without replacement until amount is reached
            // or the list runs out.
            if(!unique)
            {
                while (result.Count < amount && readyEvents.Count > 0)
                {
                    SandboxEvent randomEvent = readyEvents.Random();
                    result.Add(randomEvent);
                    readyEvents.Remove(randomEvent);
                }
                return result;
            }

            // determine list of unique events
            List<SandboxEvent> uniqueEvents = new List<SandboxEvent>();
            // Unique selection keeps each SandboxEventId at most once per call: pick an id, then a
            // random event carrying it.
            foreach(var evt in readyEvents)
            {
                if (!uniqueEvents.Exists((e) => { return e.SandboxEventId == evt.SandboxEventId; }))
                    uniqueEvents.Add(evt);
            }

            while (result.Count < amount && readyEvents.Count > 0 && uniqueEvents.Count > 0)
            {
                SandboxEvent randomUniqueEvent = uniqueEvents.Random();
                SandboxEvent randomEvent = readyEvents.FindAll((e) => e.SandboxEventId == randomUniqueEvent.SandboxEventId).Random();
                result.Add(randomEvent);
                uniqueEvents.Remove(randomUniqueEvent);
                readyEvents.Remove(randomEvent);
            }

            return result;
        }
        #endregion

       
        /// <summary>
        /// Finds which of the four map lines lists this zone's name. It returns false if any convoy
        /// zone on that line belongs to team, has soldiers and lacks vehicle reinforcement;
        /// otherwise true, including when the zone is on no line.
        /// </summary>
        private bool IsLineArmored(LandingZone lz, EnhancedNationTeam team)
        {
            string[] line = null;
            if (mapDescriptor.firstLine.Contains(lz.name))
                line = mapDescriptor.firstLine;
            else if (mapDescriptor.secondLine.Contains(lz.name))
                line = mapDescriptor.secondLine;
            else if (mapDescriptor.thirdLine.Contains(lz.name))
                line = mapDescriptor.thirdLine;
            else if (mapDescriptor.fourthLine.Contains(lz.name))
                line = mapDescriptor.fourthLine;

            if(line != null)
            {
                foreach (string id in line)
                {
                    LandingZone lineLz = Battlefield.GetLandingZone(id);
                    if (lineLz is ConvoyZone)
                    {
                        ConvoyZone cz = lineLz as ConvoyZone;
                        if (cz.team == (int)team && cz.GetSoldierPercent() > 0 && !cz.IsReinforcedWithVehicles())
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return true;
        }


        
        /// <summary>
        /// Vehicle prefab pools by role, filled in the inspector; only prefab names are handed out.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        [Serializable]
        public class TankAttackComposition
        {
            public List<GameObject> heavy = new List<GameObject>();
            public List<GameObject> antiair = new List<GameObject>();
            public List<GameObject> light = new List<GameObject>();
            public List<GameObject> unarmed = new List<GameObject>();

            public List<GameObject> lander = new List<GameObject>();
            public List<GameObject> amphi = new List<GameObject>();

            /// <summary>
            /// Random name from the light pool, or an empty name when the pool is empty;
            /// GetRandomUnarmedVehicle does the same for unarmed.
            /// </summary>
            public string GetRandomLightVehicleName()
            {
                if (light.Count > 0)
                {
                    return light.Random().name;
                }
                return "";
            }
            public string GetRandomUnarmedVehicle()
            {
                if (unarmed.Count > 0)
                {
                    return unarmed.Random().name;
                }
                return "";
            }

            /// <summary>
            /// Turns weights into cumulative thresholds and rolls once per vehicle. Example: heavy
            /// 0.2, aa 0.1, light 0.5, unarmed 0.2 give bounds 0.2, 0.3, 0.8 and 1.0, so a roll of
            /// 0.25 picks an anti-air prefab. Weights of empty pools are zeroed first.
            /// </summary>
            public List<string> GetVehicleComp(int amount, float heavyChance, float aaChance, float lightChance, float unarmedChance = 0)
            {
                // An empty heavy pool moves its weight to light. Example: heavy 0.2 and light 0.5
                // become light 0.7, unless the light pool is empty too, which then zeroes it.
                if (heavy == null || heavy.Count == 0)
                {
                    lightChance += heavyChance;
                    heavyChance = 0;
                }
                if (antiair == null || antiair.Count == 0)
                {
                    aaChance= 0;
                }
                if (light == null || light.Count == 0)
                {
                    lightChance = 0;
                }
                if (unarmed == null || unarmed.Count == 0)
                {
                    unarmedChance = 0;
                }
                float heavyL = heavyChance;
                float aaL = heavyChance + aaChance;
                float lightL = heavyChance + aaChance + lightChance;
                float unarL = heavyChance + aaChance + lightChance + unarmedChance;

                List<string> result = new List<string>(amount);
                for (int i = 0, l = amount; i < l; i++)
                {

                    // Float Random.Range includes both ends; a roll equal to the total falls past
                    // every threshold into the unarmed branch.
                    float roll = UnityEngine.Random.Range(0, unarL);
                    if (roll < heavyL)
                    {
                        result.Add(heavy.Random().name);
                    }
                    else if (roll < aaL)
                    {
                        result.Add(antiair.Random().name);
                    }
                    else if (roll < lightL)
                    {
                        result.Add(light.Random().name);
                    }
                    else
                    {
                        result.Add(unarmed.Random().name);
                    }
                }
                return result;
            }
        }
    }
}
