/*
 * Implements the achievements resolver on top of Steamworks' SteamUserStats. LoadStatistics
 * records the app ID, registers three callbacks and asks Steam for the current user's stats. The
 * answer arrives later in OnUserStatsReceived, which runs
 * EnhancedPlatformAchievements.SyncAchievementsWithPlatforms on success. The get, set and unlock
 * methods are thin wrappers, and set values are sent by SaveStatistics through StoreStats, whose
 * outcome reaches OnUserStatsStored and OnAchievementStored. Each callback ignores results for any
 * game ID other than the one recorded in LoadStatistics.
 */
using System;
using System.Collections;
using CombatHelicopters.Client;
using CombatHelicopters.WorldCommon.Steamworks;
using Steamworks;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
    // https://partner.steamgames.com/doc/api/ISteamUserStats
    public sealed class SteamAchievements : IPlatformAchievementsResolver, IPlatformSubSystem
    {
        #region private data

        /// <summary>
        ///     Данные о текущей игре. Будет равен 0 если используем стим в тестовом режиме
        /// </summary>
        private CGameID _gameID;

        // --------------------

        /// <summary>
        ///     Колбэк для получения статистики игрока из Steam
        /// </summary>
        private Callback<UserStatsReceived_t> _userStatsReceived;

        /// <summary>
        ///     Колбэк для сохранения статистики
        /// </summary>
        private Callback<UserStatsStored_t> _userStatsStored;

        /// <summary>
        ///     Колбэк для сохранения статистики для достижения
        /// </summary>
        private Callback<UserAchievementStored_t> _userAchievementStored;

        #endregion

        #region init/uninit functions

        /// <summary>
        /// Nothing is set up on creation; callbacks are registered only when LoadStatistics runs.
        /// </summary>
        void IPlatformSubSystem.OnCreate()
        {
        }

        void IPlatformSubSystem.OnDestroy()
        {
            // Null-conditional because the callbacks exist only after LoadStatistics. Disposing
            // them unregisters them, so Steam stops calling into this object.
            _userStatsReceived?.Dispose();
            _userStatsStored?.Dispose();
            _userAchievementStored?.Dispose();
        }

        #endregion

        #region public functions

        IEnumerator IPlatformAchievementsResolver.LoadStatistics()
        {
            // Recorded here so the callbacks below can filter by it.
            _gameID = new CGameID(SteamUtils.GetAppID());
            _userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            _userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            _userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            // This only starts the request, and its result is just logged. Whether the fetch
            // itself succeeded shows up in OnUserStatsReceived.
            var result = SteamUserStats.RequestCurrentStats();
            if (GameSettings.DebugModeBool) Debug.LogFormat($"SteamAchievementsResolver.RequestCurrentStats() status='{result}'");
            // Yields for one frame, so a caller waiting on this coroutine continues before the
            // stats have arrived.
            yield return new WaitForEndOfFrame();
        }

        bool IPlatformAchievementsResolver.IsAchievementAchieved(in string achievementName, out bool achieved)
        {
            return SteamUserStats.GetAchievement(achievementName, out achieved);
        }

        string IPlatformAchievementsResolver.GetAchievementDisplayAttribute(in string achievementName, in AchievementDisplayAttribute displayAttribute)
        {
            // Maps the enum to Steam's display-attribute keys "name" and "desc"; any other value
            // throws.
            switch (displayAttribute)
            {
                case AchievementDisplayAttribute.Name:
                    return SteamUserStats.GetAchievementDisplayAttribute(achievementName, "name");
                case AchievementDisplayAttribute.Description:
                    return SteamUserStats.GetAchievementDisplayAttribute(achievementName, "desc");
                default:
                    throw new ArgumentOutOfRangeException(nameof(displayAttribute), displayAttribute, null);
            }
        }

        bool IPlatformAchievementsResolver.UnlockAchievement(in string achievementName)
        {
            return SteamUserStats.SetAchievement(achievementName);
        }

        bool IPlatformAchievementsResolver.GetStatistic(in string statisticName, in bool isInt, out float value)
        {
            // Steam keeps int and float stats apart, so int stats must be read with the int
            // getter. The int is then widened to float to fit the shared signature.
            if (isInt)
            {
                bool result = SteamUserStats.GetStat(statisticName, out int intValue);
                value = intValue;
                return result;
            }

            return SteamUserStats.GetStat(statisticName, out value);
        }

        bool IPlatformAchievementsResolver.SetStatistic(in string statisticName, in int value)
        {
            return SteamUserStats.SetStat(statisticName, value);
        }

        void IPlatformAchievementsResolver.SaveStatistics()
        {
            // When Steam isn't initialized, nothing is stored or logged.
            if (!SteamManager.Initialized) return;
            var result = SteamUserStats.StoreStats();
            if (GameSettings.DebugModeBool) Debug.Log($"SteamAchievementsResolver.SaveStatistics() status={result}");
        }

        void IPlatformAchievementsResolver.ResetStatistics(in bool achievementsAsWell)
        {
            SteamUserStats.ResetAllStats(achievementsAsWell);
            // Requesting stats again makes OnUserStatsReceived fire, which resyncs the local
            // manager with the cleared values.
            SteamUserStats.RequestCurrentStats();
        }

        #endregion

        #region callbacks

        private void OnUserStatsReceived(UserStatsReceived_t callback)
        {
            // Results for any other game ID are ignored.
            if ((ulong) _gameID != callback.m_nGameID) return;
            if (EResult.k_EResultOK == callback.m_eResult)
            {
                EnhancedPlatformAchievements.SyncAchievementsWithPlatforms();
            }
            else
            {
                if (GameSettings.DebugModeBool) Debug.Log($"RequestStats - failed, {callback.m_eResult}");
            }
        }

        private void OnUserStatsStored(UserStatsStored_t callback)
        {
            if ((ulong) _gameID != callback.m_nGameID) return;
            switch (callback.m_eResult)
            {
                case EResult.k_EResultOK:
                    if (GameSettings.DebugModeBool) Debug.Log("SteamAchievementsManager.OnUserStatsStored - success");
                    break;
                case EResult.k_EResultInvalidParam:
                {
                    if (GameSettings.DebugModeBool) Debug.Log("SteamAchievementsManager.OnUserStatsStored - failed to validate");
                    // On a validation failure, the local manager is resynced from the values Steam
                    // holds.
                    EnhancedPlatformAchievements.SyncAchievementsWithPlatforms();
                    break;
                }
                default:
                    // Logged even when debug mode is off, unlike the other outcomes.
                    Debug.Log($"StoreStats - failed, {callback.m_eResult}");
                    break;
            }
        }

        private void OnAchievementStored(UserAchievementStored_t callback)
        {
            if ((ulong) _gameID != callback.m_nGameID) return;
            // A max progress of 0 marks a full unlock; otherwise this is a progress notice such as
            // 3/10.
            if (callback.m_nMaxProgress == 0)
                Debug.LogFormat("SteamAchievementsManager.OnAchievementStored '{0}' unlocked!", callback.m_rgchAchievementName);
            else
                Debug.LogFormat("SteamAchievementsManager.OnAchievementStored: '{0}' progress: {1}/{2}", callback.m_rgchAchievementName, callback.m_nCurProgress, callback.m_nMaxProgress);
        }

        #endregion
    }
}
