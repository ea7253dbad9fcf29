/*
 * Keeps local achievement flags and counters, works out unlocks from research progress, profile
 * awards, battle results and kills, and passes unlocks and statistics to
 * EnhancedPlatformAchievements. OnPrepareBeforePhoton seeds every Achievement with false and
 * subscribes OnProgressUpdate to ProgressManager updates. Prepare fills the per-nation model lists
 * and the active award ids from GameData, and the research and every-award checks compare against
 * these. The public hooks test PlayerData and their arguments and then call SetAchieved. Every
 * stat setter edits an in-memory dictionary and schedules a debounced save, which pushes the
 * integer stats one second later or at application quit.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using JEM.Unity.Common;

using ServerCommon.DataClasses;

using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Platform;




namespace CombatHelicopters.WorldCommon.Managers
{
    public sealed partial class AchievementsManager : SystemSingleton<AchievementsManager>
    {
        /// <summary>
        /// Each member has an explicit number, so its integer value stays fixed even if members are
        /// reordered or inserted.
        /// </summary>
        public enum Achievement : int
        {
            RESEARCH_FIRST = 0,

            RESEARCH_US_TIER_1_2 = 1,
            RESEARCH_US_TIER_1_2_FULLY = 2,
            RESEARCH_US_COBRAS_FULLY = 3,
            RESEARCH_US_FULLY = 4,

            RESEARCH_USSR_TIER_1_2 = 5,
            RESEARCH_USSR_FULLY = 6,
            RESEARCH_USSR_MI24_FULLY = 7,
            RESEARCH_USSR_TIER_4_FULLY = 8,

            RESEARCH_KA60 = 9,

            UH1D_VALKYRIE_LANDING = 10,
            ACH47_I_LOVE_CHINOOK = 11,
            HH53_BUS_STOP = 12,
            YAK24_TRAIN_STOP = 13,

            EVERY_AWARD_ONCE = 14,
            BLACKHAWK_DOWN = 15,
            SHOTDOWN_LOSER = 16,

            WIN_KA50_KA52 = 17,
            WIN_AH64A_AH64D = 18,
            WIN_MI28_MI28N = 19,
            WIN_AH64D_OH58D = 20,
            WIN_MI8 = 21,

            WIN_EGGS = 22,
            WIN_KA50_NIGHT_MAP = 23,
            WIN_KA = 24,
            WIN_NIGHT_MAP = 25,
            LOSE_NIGHT_MAP = 26,

            WIN_COOP = 27,
            WIN_COOP_SOLO_VERYDIF = 28,
            WIN_COOP_VERYDIF_UNTILVICTORY_4GEN = 29,

            MH6_FRAG = 30,
            KA226_FRAG = 31,

            TANK_TORNADO = 32,
            MI2_APACHE_KILL = 33,

            RECON_OVER_ALL = 34,
            MI1_KILL = 35,
            H21_KILL = 36,

            GET_TO_THE_CHOPPA = 37,

            ON_A_WING_AND_A_PRAYER = 38,

            LOOT = 39,

            H34_COLCERI_WARHERO = 40,

            SPEND_ALL_AMMO = 41,

            IGLA_PILLOW = 42,
            AA_MISSILE_MISS = 43
        };

        /// <summary>
        /// Integer counters kept in StatsInt. Members take implicit values counting up from 0.
        /// </summary>
        public enum StatI : int
        {
            SNIPER_AWARD,

            TOP_AIR_AWARD,

            MORTAR_ASSIST,

            AWARD_MORTAR_HUNTER,
            AWARD_MANPAD_HUNTER,
            AWARD_RPG_HUNTER,

            ANTI_INFANTRY_PROGRESS
        };

        /// <summary>
        /// Local unlock flags. Setup fills them with false for each enum member. This is the only
        /// source IsAchieved reads.
        /// </summary>
        private Dictionary<Achievement, bool> Achievements = new Dictionary<Achievement, bool>();
        /// <summary>
        /// Integer counters. They start empty, so GetStat logs an error and returns 0 for a stat
        /// until one of the setters has stored it.
        /// </summary>
        private Dictionary<StatI, int> StatsInt = new Dictionary<StatI, int>();
        private Dictionary<StatF, float> StatsFloat = new Dictionary<StatF, float>();
        /// <summary>
        /// Each entry holds a value together with its duration, as passed to SetStat; a later call
        /// replaces the whole pair.
        /// </summary>
        private Dictionary<StatA, System.Tuple<float, double>> StatsAvgrate = new Dictionary<StatA, System.Tuple<float, double>>();



        /// <summary>
        /// Prepare fills this list with the names of visible US helicopters whose first generation
        /// is 2 or lower.
        /// </summary>
        public List<string> USTier1and2Models = new List<string>();
        /// <summary>
        /// Fixed name lists, such as this one, are checked exactly as written against research
        /// progress, so each entry must match a model name used by ProgressManager.
        /// </summary>
        public List<string> USCobraLineup = new List<string> { "AH-1G", "AH-1J", "AH-1S", "AH-1Z" };
        public List<string> USAllModels = new List<string>();

        public List<string> USSRTier1and2Models = new List<string>();
        public List<string> USSRTier4Models = new List<string>();
        public List<string> USSRMi24Lineup = new List<string> { "Mi-24A", "Mi-24V", "Mi-24P", "Mi-24VM" };
        public List<string> USSRKa60 = new List<string> { "Ka-60" };
        public List<string> USSRAllModels = new List<string>();

        /// <summary>
        /// Award ids that AwardReceived and OnProgressUpdate compare against incoming ids and
        /// profile award entries.
        /// </summary>
        public int MERCILESS_AWARD_ID = 129;
        public int SNIPER_AWARD_ID = 116;
        public int MORTAR_HUNTER_AWARD_ID = 114;
        public int MANPAD_HUNTER_AWARD_ID = 112;
        public int RPG_HUNTER_AWARD_ID = 113;
        public int TOP_AIR_MASTER_AWARD_ID = 103;


        public int AIR_KILL_EVENT_ID = 18;


        /// <summary>
        /// Ids of every award marked Active in GameData, rebuilt by Prepare. EVERY_AWARD_ONCE
        /// requires the profile to hold all of them.
        /// </summary>
        public List<int> AllActiveAwardIds = new List<int>();




        /// <summary>
        /// Returns the stored flag. An enum value with no entry yields false and logs an error,
        /// which setup prevents by seeding every member.
        /// </summary>
        public bool IsAchieved(Achievement achievement)
        {
            if (Achievements.TryGetValue(achievement, out bool achieved))
            {
                return achieved;
            }

            Debug.LogErrorFormat("AchievementsManager.IsAchieved({0}) error - achievement not found!", achievement);

            return false;
        }
        /// <summary>
        /// Returns 0 for a stat that was never set and logs an error. Callers such as
        /// CheckAndSetTripleStatProgress therefore treat a missing stat as zero.
        /// </summary>
        public int GetStat(StatI stat)
        {
            if (StatsInt.TryGetValue(stat, out int value))
            {
                return value;
            }

            Debug.LogErrorFormat("AchievementsManager.GetStat(I {0}) error - stat not found!", stat);

            return 0;
        }
        public float GetStat(StatF stat)
        {
            if (StatsFloat.TryGetValue(stat, out float value))
            {
                return value;
            }

            Debug.LogErrorFormat("AchievementsManager.GetStat(F {0}) error - stat not found!", stat);

            return 0;
        }

        /// <summary>
        /// The outer check means an achievement that is already unlocked returns quietly, instead
        /// of reaching the warning in SetAchieved.
        /// </summary>
        public void CheckAndSetAchieved(Achievement achievement)
        {
            if (!IsAchieved(achievement))
            {
                SetAchieved(achievement);
            }
        }
        /// <summary>
        /// Asks the platform layer to unlock the achievement and schedules a save. This overload
        /// leaves the Achievements dictionary untouched; recording the flag locally is the job of
        /// the two-argument overload.
        /// </summary>
        public void SetAchieved(Achievement achievement)
        {
            if (!IsAchieved(achievement))
            {
                EnhancedPlatformAchievements.UnlockAchievement(achievement);

                SavePostponed();
            }
            else
            {
                Debug.LogWarningFormat("AchievementsManager.SetAchieved({0}) warning - achievement has already achieved!", achievement);
            }
        }
        /// <summary>
        /// Writes the local flag directly, adding the key if it is absent. It does not contact the
        /// platform and does not schedule a save.
        /// </summary>
        public void SetAchieved(Achievement achievement, bool value)
        {
            if (Achievements.ContainsKey(achievement))
            {
                Achievements[achievement] = value;
            }
            else
            {
                Achievements.Add(achievement, value);
            }
        }

        /// <summary>
        /// Counts up from 1 when the stat is new. With save left true it starts the one-second
        /// delayed save.
        /// </summary>
        public void IncreaseStat(StatI stat, bool save = true)
        {
            if (StatsInt.ContainsKey(stat))
            {
                StatsInt[stat] = StatsInt[stat] + 1;
            }
            else
            {
                StatsInt.Add(stat, 1);
            }

            if (save)
            {
                SavePostponed();
            }
        }
        /// <summary>
        /// Overwrites or adds the value. Passing save as false lets a caller batch several changes
        /// without restarting the save timer.
        /// </summary>
        public void SetStatInt(StatI stat, int value, bool save = true)
        {
            if (StatsInt.ContainsKey(stat))
            {
                StatsInt[stat] = value;
            }
            else
            {
                StatsInt.Add(stat, value);
            }

            if (save)
            {
                SavePostponed();
            }
        }
        public void SetStatFloat(StatF stat, float value, bool save = true)
        {
            if (StatsFloat.ContainsKey(stat))
            {
                StatsFloat[stat] = value;
            }
            else
            {
                StatsFloat.Add(stat, value);
            }

            if (save)
            {
                SavePostponed();
            }
        }
        /// <summary>
        /// Both values are wrapped into a new tuple, so the earlier pair for the stat is replaced
        /// and not merged.
        /// </summary>
        public void SetStat(StatA stat, float value, double duration, bool save = true)
        {
            if (StatsAvgrate.ContainsKey(stat))
            {
                StatsAvgrate[stat] = new System.Tuple<float, double>(value, duration);
            }
            else
            {
                StatsAvgrate.Add(stat, new System.Tuple<float, double>(value, duration));
            }


            if (save)
            {
                SavePostponed();
            }
        }

        /// <summary>
        /// Debounces saving: each call cancels any pending SaveImmediately and schedules a new one
        /// one second ahead. For example, stat changes at 0.0 s, 0.4 s and 0.9 s produce a single
        /// save at 1.9 s.
        /// </summary>
        void SavePostponed()
        {
            this.CancelInvoke("SaveImmediately");

            this.Invoke("SaveImmediately", 1f);
        }

        /// <summary>
        /// Sends every integer stat to the platform one by one and then commits them with a single
        /// SaveStatistics call. Float and average-rate stats are not sent from here.
        /// </summary>
        void SaveImmediately()
        {
            foreach (var pair in StatsInt)
            {
                var key   = pair.Key;
                var value = pair.Value;

                EnhancedPlatformAchievements.SetStatistic(key, value);
            }

            // Called once, after the loop, so all values set above go out in one commit.
            EnhancedPlatformAchievements.SaveStatistics();
        }






        /// <summary>
        /// Adds a false entry for every Achievement member that is missing, without overwriting
        /// entries that already exist. IsAchieved relies on this to find each key.
        /// </summary>
        protected override IEnumerator OnPrepareBeforePhoton()
        {
            foreach (var achievement in System.Enum.GetValues(typeof(Achievement)))
            {
                if (!Achievements.ContainsKey((Achievement)achievement))
                {
                    Achievements.Add((Achievement)achievement, false);
                }
            }

            // OnProgressUpdate runs from now on whenever ProgressManager raises this event.
            // OnSingletonDestroyed removes the listener.
            ProgressManager.ProgressManagerUpdated.AddListener(OnProgressUpdate);





            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Delegates to Prepare, which builds the model and award lists used by the progress
        /// checks.
        /// </summary>
        protected override IEnumerator OnPrepareAfterPhoton()
        {
            yield return Prepare();
        }

        protected override void OnSingletonDestroyed()
        {
            base.OnSingletonDestroyed();

            // Unsubscribing here stops the event from calling OnProgressUpdate on a destroyed
            // manager.
            ProgressManager.ProgressManagerUpdated.RemoveListener(OnProgressUpdate);
        }

        /// <summary>
        /// Unity calls this on quit. Saving right away flushes stats whose delayed save has not
        /// fired yet.
        /// </summary>
        void OnApplicationQuit()
        {
            SaveImmediately();
        }



        /// <summary>
        /// Builds the nation and tier model lists and the active award ids from GameData. Hidden
        /// helicopters are skipped, so they never count toward research achievements.
        /// </summary>
        IEnumerator Prepare()
        {
            USTier1and2Models.Clear();
            // Only USTier1and2Models is cleared here; the other generated lists are appended to.
            var usHelicopters = GameData.GetAllHelicopterInfo(true);
            for (int i = 0; i < usHelicopters.Count; i++)
            {
                var helicopter = usHelicopters[i];

                if (!helicopter.Hidden)
                {
                    if (helicopter.Nation == EnhancedNation.USA)
                    {
                        // The first entry of Generations serves as the tier. A helicopter with a
                        // null or empty Generations list still goes into the nation's all-models
                        // list but into no tier list.
                        if (helicopter.Generations != null && helicopter.Generations.Count > 0)
                        {
                            // For example, a US helicopter whose first generation is 2 goes into
                            // both USTier1and2Models and USAllModels, while one at 3 goes only
                            // into USAllModels.
                            if (helicopter.Generations[0] <= 2)
                            {
                                USTier1and2Models.Add(helicopter.name);
                            }
                        }

                        USAllModels.Add(helicopter.name);
                    }
                    else if (helicopter.Nation == EnhancedNation.USSR)
                    {
                        if (helicopter.Generations != null && helicopter.Generations.Count > 0)
                        {
                            // For USSR helicopters, generation 3 falls into neither tier list;
                            // generations 1 and 2 go into the tier 1 and 2 list, and only 4 goes
                            // into the tier 4 list.
                            int generation = helicopter.Generations[0];

                            if (generation <= 2)
                            {
                                USSRTier1and2Models.Add(helicopter.name);
                            }

                            if (generation == 4)
                            {
                                USSRTier4Models.Add(helicopter.name);
                            }
                        }

                        USSRAllModels.Add(helicopter.name);
                    }
                }
            }





            // Rebuilt from scratch on each call, so awards that are no longer active drop out of
            // the EVERY_AWARD_ONCE requirement.
            AllActiveAwardIds.Clear();
            var awardsInfo = GameData.GetAwardInfo();
            for (int i = 0; i < awardsInfo.AwardsInfo.Awards.Count; i++)
            {
                var award = awardsInfo.AwardsInfo.Awards[i];

                if (award.Active)
                {
                    AllActiveAwardIds.Add(award.AwardId);
                }
            }

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("AchievementsManager.Prepare: Total active awards count: " + AllActiveAwardIds.Count);
            }





            yield return new WaitForEndOfFrame();
        }

        void OnProgressUpdate()
        {
            // The profile is fetched once here for the null checks; the award helpers below fetch
            // it again with the same argument.
            var gup = PlayersProfilesManager.Instance.GetPlayerProfile(-1);

            // Research achievements are checked only when the profile has progress items. Each
            // check is skipped once its flag is set, so the model-list scans stop for achievements
            // that are already unlocked.
            if (gup.ProgressItems != null && gup.ProgressItems.Length > 0)
            {
                if (!IsAchieved(Achievement.RESEARCH_FIRST))
                {
                    // Items with a Cost of 0 are left out, so only a researched helicopter that
                    // cost something triggers this.
                    if (ProgressManager.Instance.ResearchedHelos.Exists(h => h.Cost != 0))
                    {
                        if (GameSettings.DebugModeBool)
                        {
                            Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_FIRST);
                        }

                        SetAchieved(Achievement.RESEARCH_FIRST);
                    }
                }

                if (!IsAchieved(Achievement.RESEARCH_US_TIER_1_2) && CheckHelicoptersResearch(USTier1and2Models, false))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_US_TIER_1_2);
                    }

                    SetAchieved(Achievement.RESEARCH_US_TIER_1_2);
                }

                // The full tier 1 and 2 achievement is checked only after the partial one is
                // recorded. Both can therefore not unlock in the same update unless the partial
                // flag is already stored.
                if (!IsAchieved(Achievement.RESEARCH_US_TIER_1_2_FULLY) && IsAchieved(Achievement.RESEARCH_US_TIER_1_2) && CheckHelicoptersResearch(USTier1and2Models, true))
                {
                    Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_US_TIER_1_2_FULLY);

                    SetAchieved(Achievement.RESEARCH_US_TIER_1_2_FULLY);
                }

                // The fully flag passes true, which requires every listed model to be fully
                // purchased and not just researched.
                if (!IsAchieved(Achievement.RESEARCH_US_COBRAS_FULLY) && CheckHelicoptersResearch(USCobraLineup, true))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_US_COBRAS_FULLY);
                    }

                    SetAchieved(Achievement.RESEARCH_US_COBRAS_FULLY);
                }
                if (!IsAchieved(Achievement.RESEARCH_US_FULLY) && CheckHelicoptersResearch(USAllModels, true))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_US_FULLY);
                    }

                    SetAchieved(Achievement.RESEARCH_US_FULLY);
                }

                // Passing false counts helicopters present in ResearchedHelos instead of checking
                // full purchase.
                if (!IsAchieved(Achievement.RESEARCH_USSR_TIER_1_2) && CheckHelicoptersResearch(USSRTier1and2Models, false))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_USSR_TIER_1_2);
                    }

                    SetAchieved(Achievement.RESEARCH_USSR_TIER_1_2);
                }
                if (!IsAchieved(Achievement.RESEARCH_USSR_FULLY) && CheckHelicoptersResearch(USSRAllModels, true))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_USSR_FULLY);
                    }

                    SetAchieved(Achievement.RESEARCH_USSR_FULLY);
                }
                if (!IsAchieved(Achievement.RESEARCH_USSR_MI24_FULLY) && CheckHelicoptersResearch(USSRMi24Lineup, true))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_USSR_MI24_FULLY);
                    }

                    SetAchieved(Achievement.RESEARCH_USSR_MI24_FULLY);
                }
                if (!IsAchieved(Achievement.RESEARCH_USSR_TIER_4_FULLY) && CheckHelicoptersResearch(USSRTier4Models, true))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_USSR_TIER_4_FULLY);
                    }

                    SetAchieved(Achievement.RESEARCH_USSR_TIER_4_FULLY);
                }

                if (!IsAchieved(Achievement.RESEARCH_KA60) && CheckHelicoptersResearch(USSRKa60, true))
                {
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.LogFormat("{0}.OnProgressUpdate: {1} is achieved", typeof(AchievementsManager).Name, Achievement.RESEARCH_KA60);
                    }

                    SetAchieved(Achievement.RESEARCH_KA60);
                }
            }





            // The award-based stats and achievements below are checked only when the profile holds
            // at least one award entry.
            if (gup.Awards != null && gup.Awards.Length > 0)
            {
                int sniperCount = CountAmountOfAward(PlayersProfilesManager.Instance.GetPlayerProfile(-1), SNIPER_AWARD_ID);
                // The stat is written only when the profile count is positive and differs from the
                // stored one, so repeated updates with no change do not restart the save timer.
                if (sniperCount > 0 && GetStat(StatI.SNIPER_AWARD) != sniperCount)
                {
                    SetStatInt(StatI.SNIPER_AWARD, sniperCount);
                }

                int topAirMasterCount = CountAmountOfAward(PlayersProfilesManager.Instance.GetPlayerProfile(-1), TOP_AIR_MASTER_AWARD_ID);
                if (topAirMasterCount > 0 && GetStat(StatI.TOP_AIR_AWARD) != topAirMasterCount)
                {
                    SetStatInt(StatI.TOP_AIR_AWARD, topAirMasterCount);
                }



                // Uses the ids collected by Prepare. The profile must contain every active award
                // id for this achievement to unlock.
                if (!IsAchieved(Achievement.EVERY_AWARD_ONCE))
                {
                    if (AreAwardsEarned(PlayersProfilesManager.Instance.GetPlayerProfile(-1), AllActiveAwardIds))
                    {
                        Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.EVERY_AWARD_ONCE + " is achieved");

                        SetAchieved(Achievement.EVERY_AWARD_ONCE);
                    }
                }
            }
        }


        /// <summary>
        /// Only event id 33 has an effect here; any other id, and the local flag, change nothing.
        /// </summary>
        public void EventReceived(int eventId, bool local = false)
        {
            if (eventId == 33)
            {
                IncreaseStat(StatI.MORTAR_ASSIST);
            }
        }


        /// <summary>
        /// The checks are independent ifs, so an id equal to more than one configured field runs
        /// every matching branch. Each hunter award increments its own counter and then recomputes
        /// the combined progress.
        /// </summary>
        public void AwardReceived(int awardId)
        {
            if (awardId == MORTAR_HUNTER_AWARD_ID)
            {
                IncreaseStat(StatI.AWARD_MORTAR_HUNTER);
                CheckAndSetTripleStatProgress();
            }
            if (awardId == MANPAD_HUNTER_AWARD_ID)
            {
                IncreaseStat(StatI.AWARD_MANPAD_HUNTER);
                CheckAndSetTripleStatProgress();
            }
            if (awardId == RPG_HUNTER_AWARD_ID)
            {
                IncreaseStat(StatI.AWARD_RPG_HUNTER);
                CheckAndSetTripleStatProgress();
            }

            // These two awards also produce highlight recordings; they do not change any stat
            // here.
            if (awardId == MERCILESS_AWARD_ID)
            {
                GeforceHighlightsManager.Instance.RecordMerciless();
            }
            if (awardId == SNIPER_AWARD_ID)
            {
                GeforceHighlightsManager.Instance.RecordSniper();
            }
        }

        /// <summary>
        /// Decides the end-of-battle achievements from the winning flag of the player's team and
        /// the current squad. Each branch skips achievements that are already unlocked before
        /// testing the squad.
        /// </summary>
        public void BattleEnded()
        {
            if (Battlefield.IsTeamWinning(PlayerData.CurrentTeam))
            {
                // The pair achievements need a squad of exactly two, with each named model
                // present. Model names are compared exactly as written, including the spaced
                // "AH-64 D".
                if (PlayerData.CurrentSquad.Helicopters.Count == 2)
                {
                    if (!IsAchieved(Achievement.WIN_KA50_KA52))
                    {
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Ka-52"))
                        {
                            if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Ka-50"))
                            {
                                SetAchieved(Achievement.WIN_KA50_KA52);
                            }
                        }
                    }

                    if (!IsAchieved(Achievement.WIN_AH64A_AH64D))
                    {
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-64A"))
                        {
                            if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-64 D"))
                            {
                                SetAchieved(Achievement.WIN_AH64A_AH64D);
                            }
                        }
                    }

                    if (!IsAchieved(Achievement.WIN_MI28_MI28N))
                    {
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Mi-28"))
                        {
                            if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Mi-28N"))
                            {
                                SetAchieved(Achievement.WIN_MI28_MI28N);
                            }
                        }
                    }

                    if (!IsAchieved(Achievement.WIN_AH64D_OH58D))
                    {
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-64 D"))
                        {
                            if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "OH-58D"))
                            {
                                SetAchieved(Achievement.WIN_AH64D_OH58D);
                            }
                        }
                    }
                }
                if (!IsAchieved(Achievement.WIN_MI8))
                {
                    // The Exists check makes sure the squad has at least one Mi-8. Without it, an
                    // empty squad would pass the count comparison below as 0 equals 0.
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model.StartsWith("Mi-8")))
                    {
                        // Every helicopter in the squad must have a model starting with "Mi-8".
                        // For example, two Mi-8 variants plus one Mi-24 give 2 against 3 and fail.
                        if (PlayerData.CurrentSquad.Helicopters.FindAll(h => h.Model.StartsWith("Mi-8")).Count == PlayerData.CurrentSquad.Helicopters.Count)
                        {
                            SetAchieved(Achievement.WIN_MI8);
                        }
                    }
                }



                if (PlayerData.CurrentSquad.Helicopters.Count == 3)
                {
                    if (!IsAchieved(Achievement.WIN_KA))
                    {
                        // Ka-60 is excluded by name, so a squad of three Ka- models unlocks this
                        // only if none of them is the Ka-60.
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model.StartsWith("Ka-") && h.Model != "Ka-60"))
                        {
                            if (PlayerData.CurrentSquad.Helicopters.FindAll(h => h.Model.StartsWith("Ka-") && h.Model != "Ka-60").Count == PlayerData.CurrentSquad.Helicopters.Count)
                            {
                                SetAchieved(Achievement.WIN_KA);
                            }
                        }
                    }

                    // Counts distinct models from the four listed, not helicopters. Three OH-6
                    // give 1 and fail, while OH-6, MH-6 and AH-6 give 3 and pass.
                    if (!IsAchieved(Achievement.WIN_EGGS))
                    {
                        int eggHeliCount = 0;

                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "OH-6")) { eggHeliCount++; }
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "MH-6")) { eggHeliCount++; }
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-6")) { eggHeliCount++; }
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "MD-500")) { eggHeliCount++; }

                        if (eggHeliCount >= 3)
                        {
                            SetAchieved(Achievement.WIN_EGGS);
                        }
                    }
                }


                // Every helicopter in the squad must have the Reconnaissance combat class. The
                // Exists check and the count being positive both rule out an empty squad.
                if (!IsAchieved(Achievement.RECON_OVER_ALL))
                {
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.GetHelicopterInfo().CombatClass == EnhancedHelicopterCombatClass.Reconnaissance))
                    {
                        int reconSquadCount = PlayerData.CurrentSquad.Helicopters.FindAll(h => h.GetHelicopterInfo().CombatClass == EnhancedHelicopterCombatClass.Reconnaissance).Count;

                        if (reconSquadCount > 0 && reconSquadCount == PlayerData.CurrentSquad.Helicopters.Count)
                        {
                            SetAchieved(Achievement.RECON_OVER_ALL);
                        }
                    }
                }




                // Any win on a night map unlocks WIN_NIGHT_MAP. The Ka-50 variant also needs a
                // one-helicopter squad made up of that model.
                if (PlayerData.IsNightMap)
                {
                    if (!IsAchieved(Achievement.WIN_KA50_NIGHT_MAP) && PlayerData.CurrentSquad.Helicopters.Count == 1)
                    {
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Ka-50"))
                        {
                            SetAchieved(Achievement.WIN_KA50_NIGHT_MAP);
                        }
                    }

                    if (!IsAchieved(Achievement.WIN_NIGHT_MAP))
                    {
                        SetAchieved(Achievement.WIN_NIGHT_MAP);
                    }
                }




                if (PlayerData.IsMission)
                {
                    if (!IsAchieved(Achievement.WIN_COOP))
                    {
                        SetAchieved(Achievement.WIN_COOP);
                    }

                    // A null SandboxSettings skips both difficulty achievements. The solo one
                    // accepts a PlayerAmount of 1 or less at VeryDifficult.
                    if (PlayerData.SandboxSettings != null && PlayerData.SandboxSettings.Difficulty == EnhancedMissionDifficulty.VeryDifficult && PlayerData.SandboxSettings.PlayerAmount <= 1)
                    {
                        if (!IsAchieved(Achievement.WIN_COOP_SOLO_VERYDIF))
                        {
                            SetAchieved(Achievement.WIN_COOP_SOLO_VERYDIF);
                        }
                    }

                    // This one needs ExtremeDifficult and a BattleGeneration of exactly 4,
                    // whatever the player count.
                    if (PlayerData.SandboxSettings != null && PlayerData.SandboxSettings.Difficulty == EnhancedMissionDifficulty.ExtremeDifficult && PlayerData.BattleGeneration == 4)
                    {
                        if (!IsAchieved(Achievement.WIN_COOP_VERYDIF_UNTILVICTORY_4GEN))
                        {
                            SetAchieved(Achievement.WIN_COOP_VERYDIF_UNTILVICTORY_4GEN);
                        }
                    }
                }
            }
            else
            {
                // On a loss, only the night-map loss achievement is considered.
                if (PlayerData.IsNightMap)
                {
                    if (!IsAchieved(Achievement.LOSE_NIGHT_MAP))
                    {
                        SetAchieved(Achievement.LOSE_NIGHT_MAP);
                    }
                }
            }



        }

        /// <summary>
        /// Time.time of the last air kill that was not made by a ground unit. It starts at 0 and is
        /// compared against the next kill for the double-kill window.
        /// </summary>
        float previousAirKill;

        /// <summary>
        /// Unlocks achievements tied to the player's model or enemy model first, for every kill,
        /// including those by ground units. After that it picks at most one highlight type for
        /// kills that were not made by a ground unit.
        /// </summary>
        public void HelicopterFraged(string ourModel, string enemyModel, bool byGroundUnit, bool withDoorgunner, float healthPercent100)
        {
            if (ourModel == "MH-6" && !IsAchieved(Achievement.MH6_FRAG))
            {
                SetAchieved(Achievement.MH6_FRAG);
            }
            if (ourModel == "Ka-226" && !IsAchieved(Achievement.KA226_FRAG))
            {
                SetAchieved(Achievement.KA226_FRAG);
            }
            if (ourModel == "Mi-2URP" && enemyModel == "AH-64A" && !IsAchieved(Achievement.MI2_APACHE_KILL))
            {
                SetAchieved(Achievement.MI2_APACHE_KILL);
            }

            if (ourModel == "Mi-1MU" && !IsAchieved(Achievement.MI1_KILL))
            {
                SetAchieved(Achievement.MI1_KILL);
            }
            if (ourModel == "H-21" && !IsAchieved(Achievement.H21_KILL))
            {
                SetAchieved(Achievement.H21_KILL);
            }

            if (ourModel == "H-34" && withDoorgunner && !IsAchieved(Achievement.H34_COLCERI_WARHERO))
            {
                SetAchieved(Achievement.H34_COLCERI_WARHERO);
            }


            // Ground-unit kills record no highlight and do not move previousAirKill.
            if (!byGroundUnit)
            {
                // A doorgunner kill records only its own highlight and returns early. It still
                // resets the timer, so the next air kill within 25 seconds counts as a double
                // kill.
                if (withDoorgunner)
                {
                    GeforceHighlightsManager.Instance.RecordDoorgunnerKill();
                    previousAirKill = Time.time;
                    return;
                }


                // Double kill has priority over the model and health cases. For example, a
                // previous kill at 100 s and one at 120 s gives 120 < 125, a double kill, while
                // one at 130 s falls through. Because previousAirKill starts at 0, a kill before
                // 25 s of game time also takes this branch.
                if (Time.time < previousAirKill + 25)
                {
                    GeforceHighlightsManager.Instance.RecordDoubleKill();
                }
                else
                {
                    // Outside the double-kill window, the two small models get the egg highlight
                    // whatever their health.
                    if (ourModel == "MH-6" || ourModel == "Ka-226")
                    {
                        GeforceHighlightsManager.Instance.RecordEggKill();
                    }
                    else
                    {
                        // For other models, health below 10 records the damaged-kill highlight;
                        // otherwise a plain air kill is recorded.
                        if (healthPercent100 < 10f)
                        {
                            GeforceHighlightsManager.Instance.RecordWhileDamagedKill();
                        }
                        else
                        {
                            GeforceHighlightsManager.Instance.RecordAirKill();
                        }
                    }

                }
                previousAirKill = Time.time;
            }
        }
        /// <summary>
        /// Any pickup unlocks the achievement; the type argument does not change the outcome.
        /// </summary>
        public void TrooperPickedUp(int type)
        {
            if (!IsAchieved(Achievement.GET_TO_THE_CHOPPA))
            {
                SetAchieved(Achievement.GET_TO_THE_CHOPPA);
            }
        }

        /// <summary>
        /// Sets ANTI_INFANTRY_PROGRESS to how many of the three hunter awards have been earned at
        /// least once. For example, mortar 2, manpad 1 and rpg 0 give 2. Once the stored value
        /// reaches 3 it is no longer recomputed.
        /// </summary>
        void CheckAndSetTripleStatProgress()
        {
            int curStatValue = GetStat(StatI.ANTI_INFANTRY_PROGRESS);

            if (curStatValue < 3)
            {
                int hunterCountValue = 0;

                if (GetStat(StatI.AWARD_MORTAR_HUNTER) > 0) { ++hunterCountValue; }
                if (GetStat(StatI.AWARD_MANPAD_HUNTER) > 0) { ++hunterCountValue; }
                if (GetStat(StatI.AWARD_RPG_HUNTER) > 0) { ++hunterCountValue; }

                // Writes only when the count changed. The resulting save joins the one already
                // scheduled by IncreaseStat, since SavePostponed restarts the same timer.
                if (hunterCountValue != curStatValue)
                {
                    SetStatInt(StatI.ANTI_INFANTRY_PROGRESS, hunterCountValue);
                }
            }
        }



        /// <summary>
        /// Counts profile award entries whose Id appears in awardIds and requires that count to
        /// equal the list size. For example, 3 active ids with entries for 2 of them gives 2
        /// against 3, which is false. With an empty id list, any non-empty award array returns
        /// true.
        /// </summary>
        bool AreAwardsEarned(GameUserProfile gup, List<int> awardIds)
        {
            // A profile with no awards always returns false, even when awardIds is empty.
            if (gup.Awards == null || gup.Awards.Length <= 0)
            {
                return false;
            }

            int count = 0;
            foreach (var gua in gup.Awards)
            {
                if (awardIds.Contains(gua.Id))
                {
                    ++count;
                }
            }

            return (count == awardIds.Count);
        }
        /// <summary>
        /// Returns the Num field of the first entry with the matching id, not the number of
        /// entries. An absent award, or a profile with no awards, gives 0.
        /// </summary>
        int CountAmountOfAward(GameUserProfile gup, int awardId)
        {
            if (gup.Awards == null || gup.Awards.Length <= 0)
            {
                return 0;
            }

            int count = 0;
            foreach (var gua in gup.Awards)
            {
                if (gua.Id == awardId)
                {
                    count = gua.Num;
                    break;
                }
            }

            return count;
        }

        /// <summary>
        /// Counts how many of modelNames meet the chosen research condition and succeeds when the
        /// count reaches the list size. For example, the four-model Cobra list with three fully
        /// purchased gives 3 against 4, which is false. An empty list always succeeds, since 0
        /// &gt;= 0.
        /// </summary>
        bool CheckHelicoptersResearch(List<string> modelNames, bool fullResearch = true)
        {
            int count = 0;

            // Full mode checks each listed name against ProgressManager, so a duplicated name in
            // the list counts once per occurrence.
            if (fullResearch)
            {
                foreach (var model in modelNames)
                {
                    if (ProgressManager.Instance.IsHelicopterFullyPurchased(model))
                    {
                        ++count;
                    }
                }
            }
            else
            {
                // Partial mode counts entries of ResearchedHelos whose Model is in the list, so it
                // depends on what ProgressManager holds there, not on the order of the list.
                count = ProgressManager.Instance.ResearchedHelos.FindAll(h => modelNames.Contains(h.Model)).Count;
            }

            
            // The comparison uses >= instead of ==, so a count that goes past the list size still
            // passes.
            if (count >= modelNames.Count)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }
}
