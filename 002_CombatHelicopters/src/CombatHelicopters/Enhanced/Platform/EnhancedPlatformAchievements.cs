/*
 * Bridges the game's own achievement and stat enums to the string IDs used by the active platform.
 * The static constructor fills four lookup tables from enum value to platform ID, and every
 * platform call goes through the controller's AchievementsResolver. SyncAchievementsWithPlatforms
 * reads each mapped achievement and stat from the platform, copies it into the AchievementsManager
 * singleton, builds a summary that is printed only in debug mode, and then sets
 * IsSyncWithPlatform. UnlockAchievement and SetStatistic go the other way: they translate one enum
 * value and forward it. SaveStatistics and ResetStatistics pass straight through to the resolver.
 * With the Steam resolver, the sync runs from the stats-received callback that follows the load
 * started in OnPrepareAfterPlatform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;
using AchievementsManager = CombatHelicopters.WorldCommon.Managers.AchievementsManager;

namespace CombatHelicopters.Enhanced.Platform
{
    /// <summary>
    /// Singleton whose instance only drives the preparation step; every other member is static, so
    /// callers need no instance.
    /// </summary>
    public sealed class EnhancedPlatformAchievements : SystemSingleton<EnhancedPlatformAchievements>
    {
        /// <summary>
        /// An achievement missing from this table can be neither synced nor unlocked;
        /// UnlockAchievement then reports it only in debug mode and sends nothing.
        /// </summary>
        private static readonly Dictionary<AchievementsManager.Achievement, string> _achievementToSteamID;
        /// <summary>
        /// Integer stats; the sync reads their values through the integer path and writes them back
        /// with SetStatInt, and only these can be sent by SetStatistic.
        /// </summary>
        private static readonly Dictionary<AchievementsManager.StatI, string> _statIToSteamID;
        /// <summary>
        /// Float stats; the static constructor leaves this table empty, so the float loop of the
        /// sync only appends its heading.
        /// </summary>
        private static readonly Dictionary<AchievementsManager.StatF, string> _statFToSteamID;
        /// <summary>
        /// Average-rate stats; also left empty, and the sync loop for them only adds values to the
        /// summary without writing anything to AchievementsManager.
        /// </summary>
        private static readonly Dictionary<AchievementsManager.StatA, string> _statAToSteamID;

        /// <summary>
        /// Runs once the platform is ready.
        /// </summary>
        protected override IEnumerator OnPrepareAfterPlatform()
        {
            // Waits on the resolver's load coroutine. For Steam that wait is one frame, and the
            // stats themselves arrive later through a callback.
            yield return Controller.AchievementsResolver.LoadStatistics();
        }

        /// <summary>
        /// Pulls platform state into the local AchievementsManager, one table after another. An
        /// entry the platform can't read is logged and skipped so the rest still sync, and
        /// IsSyncWithPlatform is set at the end even if some reads failed.
        /// </summary>
        public static void SyncAchievementsWithPlatforms()
        {
            // achievements
            var builder = new StringBuilder("SteamAchievementsManager.OnUserStatsReceived\nAchievements:");
            foreach (var pair in _achievementToSteamID)
            {
                string steamID = pair.Value;
                bool achieved;
                // The return value tells whether the read worked; achieved is used only when it is
                // true.
                if (Controller.AchievementsResolver.IsAchievementAchieved(steamID, out achieved))
                {
                    // Both true and false are passed on, not only unlocks.
                    JEMSingletonBehaviour<AchievementsManager>.GetInstance().SetAchieved(pair.Key, achieved);

                    // Name and description are fetched only for this summary. The builder is
                    // filled even when debug mode is off and is then never printed.
                    builder.AppendFormat("\n - inner_id='{0}' steam_id='{1}' name='{2}', desc='{3}' achieved={4}", pair.Key,
                        pair.Value,
                        Controller.AchievementsResolver.GetAchievementDisplayAttribute(pair.Value, AchievementDisplayAttribute.Name),
                        Controller.AchievementsResolver.GetAchievementDisplayAttribute(pair.Value, AchievementDisplayAttribute.Description),
                        achieved);
                }
                else
                {
                    Debug.LogWarningFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetAchievement failed for '{0}'", pair.Value);
                }
            }

            // stats
            builder.Append("\nStats Int:");
            foreach (var pair in _statIToSteamID)
            {
                string steamID = pair.Value;
                float statValue;
                // isInt is true, so the resolver reads an int and widens it to float. The cast
                // below gives back the same int, e.g. 42 → 42f → 42, which is exact for magnitudes
                // up to 16,777,216.
                if (Controller.AchievementsResolver.GetStatistic(steamID, true, out statValue))
                {
                    JEMSingletonBehaviour<AchievementsManager>.GetInstance().SetStatInt(pair.Key, (int) statValue, false);

                    builder.AppendFormat("\n - inner_id='{0}' steam_id='{1}' value='{2}'", pair.Key,
                        pair.Value,
                        statValue);
                }
                else
                {
                    Debug.LogWarningFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetStat (I) failed for '{0}/{1}'", pair.Key, pair.Value);
                }
            }

            builder.Append("\nStats Float:");
            foreach (var pair in _statFToSteamID)
            {
                string steamID = pair.Value;
                float statValue;
                // isInt is false, so the stat is read as a float directly.
                if (Controller.AchievementsResolver.GetStatistic(steamID, false, out statValue))
                {
                    JEMSingletonBehaviour<AchievementsManager>.GetInstance().SetStatFloat(pair.Key, statValue, false);

                    builder.AppendFormat("\n - inner_id='{0}' steam_id='{1}' value='{2}'", pair.Key,
                        pair.Value,
                        statValue);
                }
                else
                {
                    Debug.LogErrorFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetStat (F) failed for '{0}/{1}'", pair.Key, pair.Value);
                }
            }

            builder.Append("\nStats Avgrate:");
            foreach (var pair in _statAToSteamID)
            {
                string steamID = pair.Value;
                float statValue;
                // Read through the integer path of GetStatistic; the value only goes into the
                // summary.
                if (Controller.AchievementsResolver.GetStatistic(steamID, true, out statValue))
                {
                    builder.AppendFormat("\n - inner_id='{0}' steam_id='{1}' value='{2}'", pair.Key,
                        pair.Value,
                        statValue);
                }
                else
                {
                    Debug.LogErrorFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetStat (A) failed for '{0}/{1}'", pair.Key, pair.Value);
                }
            }

            // Debug.Log takes the builder as an object and prints its ToString().
            if (GameSettings.DebugModeBool) Debug.Log(builder);
            // Only set to true here; nothing in this class clears it.
            IsSyncWithPlatform = true;
        }

        /// <summary>
        ///     Открыть достижение для Steam профиля
        /// </summary>
        /// <param name="achievementName">Название достижения</param>
        public static void UnlockAchievement(in AchievementsManager.Achievement achievementName)
        {
            // Enum.IsDefined rejects integers cast to the enum that match no member, so such
            // values throw before any table lookup.
            if (!Enum.IsDefined(typeof(AchievementsManager.Achievement), achievementName))
            {
                throw new InvalidEnumArgumentException(nameof(achievementName), (int) achievementName, typeof(AchievementsManager.Achievement));
            }

            string achievementNameString;
            // A defined member that has no table entry does not throw: it is reported in debug
            // mode only and nothing is sent.
            if (_achievementToSteamID.TryGetValue(achievementName, out achievementNameString))
            {
                // status is the resolver's immediate answer. Storing on the platform happens
                // separately through SaveStatistics.
                bool status = Controller.AchievementsResolver.UnlockAchievement(achievementNameString);
                if (GameSettings.DebugModeBool) Debug.Log($"EnhancedPlatformAchievements.UnlockAchievement({achievementName}) " +
                                                          $"achievementNameString={achievementNameString}, status={status}");
            }
            else
            {
                if (GameSettings.DebugModeBool) Debug.LogError($"EnhancedPlatformAchievements.UnlockAchievement({achievementName}) " +
                                                               "error - steam id of achievement not found!");
            }
        }

        /// <summary>
        ///     Отправка статистики игрока (int) на серверы Steam
        /// </summary>
        /// <param name="statisticName">Название статистики</param>
        /// <param name="value">Значение статистики</param>
        public static void SetStatistic(in AchievementsManager.StatI statisticName, in int value)
        {
            // The same check as in UnlockAchievement, applied to StatI.
            if (!Enum.IsDefined(typeof(AchievementsManager.StatI), statisticName))
            {
                throw new InvalidEnumArgumentException(nameof(statisticName), (int) statisticName, typeof(AchievementsManager.StatI));
            }

            string statisticNameString;
            if (_statIToSteamID.TryGetValue(statisticName, out statisticNameString))
            {
                // The int goes to the resolver unchanged; as with unlocks, SaveStatistics is what
                // stores it.
                bool status = Controller.AchievementsResolver.SetStatistic(statisticNameString, value);
                if (GameSettings.DebugModeBool) Debug.Log($"EnhancedPlatformAchievements.SetStatistic({statisticName}, {value}) " +
                                                          $"statisticNameString={statisticNameString}, status={status}");
            }
            else
            {
                if (GameSettings.DebugModeBool) Debug.LogErrorFormat("EnhancedPlatformAchievements.SetStatistic({0}, {1}) error - steam id for statistic not found!",
                    statisticName, value);
            }
        }

        /// <summary>
        ///     Сохранить статистику игрока на серверах Steam
        /// </summary>
        public static void SaveStatistics()
        {
            // The Steam resolver returns without doing anything when SteamManager is not
            // initialized.
            Controller.AchievementsResolver.SaveStatistics();
        }

        /// <summary>
        ///     Сбросить статистику игрока вместе с достижениями
        /// </summary>
        public static void ResetStatistics()
        {
            // Passes true, so achievements are cleared along with stats; the Steam resolver then
            // requests stats again, which leads to a fresh sync.
            Controller.AchievementsResolver.ResetStatistics(true);
        }

        /// <summary>
        /// Calls EnhancedPlatform.GetController() on every access instead of caching the result.
        /// </summary>
        public static IPlatformController Controller => EnhancedPlatform.GetController();

        /// <summary>
        /// False until the first SyncAchievementsWithPlatforms pass finishes.
        /// </summary>
        public static bool IsSyncWithPlatform { get; private set; }

        /// <summary>
        /// Runs once, before the first use of any static member, so every method sees filled
        /// tables. A duplicate key in any initializer would throw during type initialization and
        /// make the whole class unusable.
        /// </summary>
        static EnhancedPlatformAchievements()
        {
            _achievementToSteamID = new Dictionary<AchievementsManager.Achievement, string>()
            {
                {AchievementsManager.Achievement.RESEARCH_FIRST, "ach_new_toy"},
                {AchievementsManager.Achievement.UH1D_VALKYRIE_LANDING, "ach_uh_landing"},
                {AchievementsManager.Achievement.LOSE_NIGHT_MAP, "ach_night_lose"},
                {AchievementsManager.Achievement.RESEARCH_US_TIER_1_2, "air_cavalry"},
                {AchievementsManager.Achievement.RESEARCH_US_TIER_1_2_FULLY, "full_metal_cavalry"},
                {AchievementsManager.Achievement.RESEARCH_US_COBRAS_FULLY, "full_cobra"},
                {AchievementsManager.Achievement.RESEARCH_US_FULLY, "us_airforce"},
                {AchievementsManager.Achievement.RESEARCH_USSR_TIER_1_2, "red_machines"},
                {AchievementsManager.Achievement.RESEARCH_USSR_FULLY, "fear_capitalism"},
                {AchievementsManager.Achievement.RESEARCH_USSR_MI24_FULLY, "flying_tank"},
                {AchievementsManager.Achievement.RESEARCH_USSR_TIER_4_FULLY, "ru_airforce"},
                {AchievementsManager.Achievement.RESEARCH_KA60, "orca"},
                {AchievementsManager.Achievement.ACH47_I_LOVE_CHINOOK, "chinook_landing"},
                {AchievementsManager.Achievement.HH53_BUS_STOP, "hh_landing"},
                {AchievementsManager.Achievement.YAK24_TRAIN_STOP, "yak_landing"},
                {AchievementsManager.Achievement.EVERY_AWARD_ONCE, "full_awards"},
                {AchievementsManager.Achievement.BLACKHAWK_DOWN, "black_hawk"},
                {AchievementsManager.Achievement.SHOTDOWN_LOSER, "looser"},
                {AchievementsManager.Achievement.WIN_KA50_KA52, "two_sharks"},
                {AchievementsManager.Achievement.WIN_AH64A_AH64D, "two_apache"},
                {AchievementsManager.Achievement.WIN_MI28_MI28N, "mice_hunt"},
                {AchievementsManager.Achievement.WIN_AH64D_OH58D, "pom_pom"},
                {AchievementsManager.Achievement.WIN_MI8, "bears_lover"},
                {AchievementsManager.Achievement.WIN_EGGS, "three_eggs"},
                {AchievementsManager.Achievement.WIN_KA50_NIGHT_MAP, "black_shark"},
                {AchievementsManager.Achievement.WIN_KA, "six_blades"},
                {AchievementsManager.Achievement.WIN_NIGHT_MAP, "night_win"},
                {AchievementsManager.Achievement.WIN_COOP, "pve_win"},
                {AchievementsManager.Achievement.WIN_COOP_SOLO_VERYDIF, "pve_insane"},
                {AchievementsManager.Achievement.WIN_COOP_VERYDIF_UNTILVICTORY_4GEN, "pve_ironman"},
                {AchievementsManager.Achievement.MH6_FRAG, "delta"},
                {AchievementsManager.Achievement.KA226_FRAG, "alpha"},
                {AchievementsManager.Achievement.TANK_TORNADO, "tank_tornado"},
                {AchievementsManager.Achievement.MI2_APACHE_KILL, "not_old"},
                {AchievementsManager.Achievement.RECON_OVER_ALL, "sneak_peek"},
                {AchievementsManager.Achievement.MI1_KILL, "unlucky_hare"},
                {AchievementsManager.Achievement.H21_KILL, "banana_accident"},
                {AchievementsManager.Achievement.GET_TO_THE_CHOPPA, "get_choppa"},
                {AchievementsManager.Achievement.ON_A_WING_AND_A_PRAYER, "one_wing"},
                {AchievementsManager.Achievement.LOOT, "oh_shiny"},
                {AchievementsManager.Achievement.H34_COLCERI_WARHERO, "write_story"},
                {AchievementsManager.Achievement.SPEND_ALL_AMMO, "full_ammo"},
                {AchievementsManager.Achievement.IGLA_PILLOW, "needle_pillow"},
                {AchievementsManager.Achievement.AA_MISSILE_MISS, "kung_fu"}
            };

            // Seven int stats, each paired with the stat name the platform uses.
            _statIToSteamID = new Dictionary<AchievementsManager.StatI, string>()
            {
                {AchievementsManager.StatI.SNIPER_AWARD, "Sniper"},
                {AchievementsManager.StatI.TOP_AIR_AWARD, "TopAir"},
                {AchievementsManager.StatI.MORTAR_ASSIST, "MorAssist"},
                {AchievementsManager.StatI.AWARD_MORTAR_HUNTER, "MorHunter"},
                {AchievementsManager.StatI.AWARD_MANPAD_HUNTER, "ManHunter"},
                {AchievementsManager.StatI.AWARD_RPG_HUNTER, "RPGHunter"},
                {AchievementsManager.StatI.ANTI_INFANTRY_PROGRESS, "AntiInfantry"},
            };

            // Left empty, so no float stat is synced.
            _statFToSteamID = new Dictionary<AchievementsManager.StatF, string>()
            {
            };

            // Left empty, so the average-rate loop of the sync adds nothing beyond its heading.
            _statAToSteamID = new Dictionary<AchievementsManager.StatA, string>()
            {
            };
        }
    }
}
