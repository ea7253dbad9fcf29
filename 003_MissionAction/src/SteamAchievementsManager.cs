/*
 * Bridges the game's AchievementsManager enums to Steam user stats and achievements through
 * Steamworks. Start waits for SteamManager.Initialized, records the app's game ID, registers three
 * callbacks and requests the current stats. When the stats arrive, OnUserStatsReceived copies
 * every mapped achievement and int or float stat into AchievementsManager.Instance and marks the
 * manager ready. In the other direction, UnlockAchievement and the SetStat overloads turn an enum
 * value into its Steam name through the lookup tables built in the constructor. StoreStats uploads
 * pending changes and retries every second until it succeeds. Every callback ignores events whose
 * game ID differs from the stored one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Steamworks;
using CombatHelicopters.WorldCommon.Steamworks;

public class SteamAchievementsManager : Singleton<SteamAchievementsManager>
{
    /// <summary>
    /// Turns true once OnUserStatsReceived completes a successful pass and is never reset here, so
    /// a failed first request leaves IsReady false until a later request succeeds.
    /// </summary>
    private bool IsReadyValue;

    /// <summary>
    /// Keys are the game's achievement values and values are Steam API names. An achievement
    /// missing here can't be unlocked, because UnlockAchievement only logs an error, and it is
    /// never synced back from Steam.
    /// </summary>
    private Dictionary<AchievementsManager.Achievement, string> AchievementToSteamID;

    private Dictionary<AchievementsManager.StatI, string> StatIToSteamID;

    /// <summary>
    /// The float and average-rate tables both stay empty after construction. Until entries are
    /// added, the matching SetStat overloads always take their error branch and their sync loops do
    /// nothing.
    /// </summary>
    private Dictionary<AchievementsManager.StatF, string> StatFToSteamID;

    private Dictionary<AchievementsManager.StatA, string> StatAToSteamID;

    public bool IsReady
    {
        get
        {
            return this.IsReadyValue;
        }
    }

    /// <summary>
    /// Set in Start from the running app ID; each callback compares its m_nGameID with this value
    /// to drop events meant for another app.
    /// </summary>
    private CGameID GameID { get; set; }

    /// <summary>
    /// The Callback objects are kept in properties so the registrations made in Start stay
    /// referenced for the manager's lifetime.
    /// </summary>
    private Callback<UserStatsReceived_t> UserStatsReceived { get; set; }

    private Callback<UserStatsStored_t> UserStatsStored { get; set; }

    private Callback<UserAchievementStored_t> UserAchievementStored { get; set; }

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so each enum value may be listed only once; two
    /// enum values sharing one Steam name would not be caught.
    /// </summary>
    public SteamAchievementsManager()
    {
        Dictionary<AchievementsManager.Achievement, string> achievement_to_steam_id = new Dictionary<AchievementsManager.Achievement, string>();
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_FIRST, "ach_new_toy");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.UH1D_VALKYRIE_LANDING, "ach_uh_landing");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.LOSE_NIGHT_MAP, "ach_night_lose");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_US_TIER_1_2, "air_cavalry");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_US_TIER_1_2_FULLY, "full_metal_cavalry");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_US_COBRAS_FULLY, "full_cobra");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_US_FULLY, "us_airforce");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_USSR_TIER_1_2, "red_machines");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_USSR_FULLY, "fear_capitalism");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_USSR_MI24_FULLY, "flying_tank");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_USSR_TIER_4_FULLY, "ru_airforce");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RESEARCH_KA60, "orca");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.ACH47_I_LOVE_CHINOOK, "chinook_landing");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.HH53_BUS_STOP, "hh_landing");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.YAK24_TRAIN_STOP, "yak_landing");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.EVERY_AWARD_ONCE, "full_awards");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.BLACKHAWK_DOWN, "black_hawk");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.SHOTDOWN_LOSER, "looser");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_KA50_KA52, "two_sharks");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_AH64A_AH64D, "two_apache");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_MI28_MI28N, "mice_hunt");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_AH64D_OH58D, "pom_pom");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_MI8, "bears_lover");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_EGGS, "three_eggs");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_KA50_NIGHT_MAP, "black_shark");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_KA, "six_blades");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_NIGHT_MAP, "night_win");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_COOP, "pve_win");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_COOP_SOLO_VERYDIF, "pve_insane");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.WIN_COOP_VERYDIF_UNTILVICTORY_4GEN, "pve_ironman");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.MH6_FRAG, "delta");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.KA226_FRAG, "alpha");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.TANK_TORNADO, "tank_tornado");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.MI2_APACHE_KILL, "not_old");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.RECON_OVER_ALL, "sneak_peek");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.MI1_KILL, "unlucky_hare");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.H21_KILL, "banana_accident");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.GET_TO_THE_CHOPPA, "get_choppa");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.ON_A_WING_AND_A_PRAYER, "one_wing");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.LOOT, "oh_shiny");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.H34_COLCERI_WARHERO, "write_story");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.SPEND_ALL_AMMO, "full_ammo");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.IGLA_PILLOW, "needle_pillow");
        achievement_to_steam_id.Add(AchievementsManager.Achievement.AA_MISSILE_MISS, "kung_fu");
        this.AchievementToSteamID = achievement_to_steam_id;
        Dictionary<AchievementsManager.StatI, string> stat_to_steam_id = new Dictionary<AchievementsManager.StatI, string>();
        stat_to_steam_id.Add(AchievementsManager.StatI.SNIPER_AWARD, "Sniper");
        stat_to_steam_id.Add(AchievementsManager.StatI.TOP_AIR_AWARD, "TopAir");
        stat_to_steam_id.Add(AchievementsManager.StatI.MORTAR_ASSIST, "MorAssist");
        stat_to_steam_id.Add(AchievementsManager.StatI.AWARD_MORTAR_HUNTER, "MorHunter");
        stat_to_steam_id.Add(AchievementsManager.StatI.AWARD_MANPAD_HUNTER, "ManHunter");
        stat_to_steam_id.Add(AchievementsManager.StatI.AWARD_RPG_HUNTER, "RPGHunter");
        stat_to_steam_id.Add(AchievementsManager.StatI.ANTI_INFANTRY_PROGRESS, "AntiInfantry");
        this.StatIToSteamID = stat_to_steam_id;
        this.StatFToSteamID = new Dictionary<AchievementsManager.StatF, string>();
        this.StatAToSteamID = new Dictionary<AchievementsManager.StatA, string>();
    }

    /// <summary>
    /// SetAchievement only changes the local copy in the Steam client; the unlock reaches the
    /// server once StoreStats is called afterwards.
    /// </summary>
    public void UnlockAchievement(AchievementsManager.Achievement achievement)
    {
        string steam_id;
        if (this.AchievementToSteamID.TryGetValue(achievement, out steam_id))
        {
            bool status = SteamUserStats.SetAchievement(steam_id);
            Debug.LogFormat("SteamAchievementsManager.UnlockAchievement({0}) SteamUserStats.SetAchievement({1}) returned status={2}", achievement, steam_id, status);
        }
        else
        {
            Debug.LogErrorFormat("SteamAchievementsManager.UnlockAchievement({0}) error - steam id for achievement not found!", achievement);
        }
    }

    /// <summary>
    /// This overload logs only the missing-mapping case; the value returned by
    /// SteamUserStats.SetStat is not reported.
    /// </summary>
    public void SetStat(AchievementsManager.StatI stat, int value)
    {
        string steam_id;
        if (this.StatIToSteamID.TryGetValue(stat, out steam_id))
        {
            bool status = SteamUserStats.SetStat(steam_id, value);
        }
        else
        {
            Debug.LogErrorFormat("SteamAchievementsManager.SetStat({0}, {1}) error - steam id for stat not found!", stat, value);
        }
    }

    public void SetStat(AchievementsManager.StatF stat, float value)
    {
        string steam_id;
        if (this.StatFToSteamID.TryGetValue(stat, out steam_id))
        {
            bool status = SteamUserStats.SetStat(steam_id, value);
            Debug.LogFormat("SteamAchievementsManager.SetStat({0}, {1}) SteamUserStats.SetStat({2}, {1}) returned status={3}", stat, value, steam_id, status);
        }
        else
        {
            Debug.LogErrorFormat("SteamAchievementsManager.SetStat({0}, {1}) error - steam id for stat not found!", stat, value);
        }
    }

    /// <summary>
    /// The value counted over duration is passed straight to UpdateAvgRateStat, and a false status
    /// is logged as an error instead of a plain message.
    /// </summary>
    public void SetStat(AchievementsManager.StatA stat, float value, double duration)
    {
        string steam_id;
        if (this.StatAToSteamID.TryGetValue(stat, out steam_id))
        {
            bool status = SteamUserStats.UpdateAvgRateStat(steam_id, value, duration);
            string message = string.Format("SteamAchievementsManager.SetStat({0}, {1}, {2}) SteamUserStats.UpdateAvgRateStat({3}, {1}, {2}) returned status={4}", stat, value, duration, steam_id, status);
            if (status)
            {
                Debug.Log(message);
            }
            else
            {
                Debug.LogError(message);
            }
        }
        else
        {
            Debug.LogErrorFormat("SteamAchievementsManager.SetStat({0}, {1}, {2}) error - steam id for stat not found!", stat, value, duration);
        }
    }

    /// <summary>
    /// Uploads everything set since the last store; the outcome also arrives asynchronously through
    /// OnUserStatsStored.
    /// </summary>
    public void StoreStats()
    {
        bool status = SteamUserStats.StoreStats();
        if (status)
        {
            Debug.LogFormat("SteamAchievementsManager.StoreStats() SteamUserStats.StoreStats() returned status={0}", status);
        }
        else
        {
            Debug.LogErrorFormat("SteamAchievementsManager.StoreStats() SteamUserStats.StoreStats() returned status={0}", status);

            // Any retry already scheduled is cancelled before one new retry is scheduled a second
            // later. Repeated failures therefore keep at most one pending call and retry about
            // once per second until StoreStats returns true.
            this.CancelInvoke("StoreStats");
            this.Invoke("StoreStats", 1.0f);
        }
    }

    /// <summary>
    /// Only starts the request. The data is handled in OnUserStatsReceived, whose callback is
    /// registered in Start, so a call made before Start finishes gets no handling here.
    /// </summary>
    public void RequestCurrentStats()
    {
        bool status = SteamUserStats.RequestCurrentStats();
    }

    /// <summary>
    /// Wipes all stats on Steam, and because the argument is true, achievements too. It then
    /// requests fresh values so OnUserStatsReceived pushes the cleared state into
    /// AchievementsManager.
    /// </summary>
    public void Reset()
    {
        SteamUserStats.ResetAllStats(true);
        SteamUserStats.RequestCurrentStats();
    }

    /// <summary>
    /// Runs for a finished stats request, or for the synthetic one built in OnUserStatsStored. It
    /// pushes Steam's values into AchievementsManager.Instance while building one combined log
    /// message.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        if ((ulong)this.GameID == callback.m_nGameID)
        {
            if (callback.m_eResult == EResult.k_EResultOK)
            {
                StringBuilder achievements_sb = new StringBuilder("SteamAchievementsManager.OnUserStatsReceived\nAchievements:");
                foreach (var kv in this.AchievementToSteamID)
                {
                    bool achieved;
                    // If the read fails, the local achievement is left untouched and only an error
                    // is logged. For example, a successful read of ach_new_toy with achieved=false
                    // calls SetAchieved(RESEARCH_FIRST, false).
                    bool status = SteamUserStats.GetAchievement(kv.Value, out achieved);
                    if (status)
                    {
                        AchievementsManager.Instance.SetAchieved(kv.Key, achieved);
                        achievements_sb.AppendFormat("\n - inner_id='{0}' steam_id='{1}' name='{2}', desc='{3}' achieved={4}", kv.Key, kv.Value, SteamUserStats.GetAchievementDisplayAttribute(kv.Value, "name"), SteamUserStats.GetAchievementDisplayAttribute(kv.Value, "desc"), achieved);
                    }
                    else
                    {
                        Debug.LogErrorFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetAchievement failed for '{0}'", kv.Value);
                    }
                }
                achievements_sb.Append("\nStats Int:");
                foreach (var kv in this.StatIToSteamID)
                {
                    int value;
                    if (SteamUserStats.GetStat(kv.Value, out value))
                    {
                        AchievementsManager.Instance.SetStat(kv.Key, value);
                        achievements_sb.AppendFormat("\n - inner_id='{0}' steam_id='{1}' value='{2}'", kv.Key, kv.Value, value);
                    }
                    else
                    {
                        Debug.LogErrorFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetStat (I) failed for '{0}/{1}'", kv.Key, kv.Value);
                    }
                }
                achievements_sb.Append("\nStats Float:");
                foreach (var kv in this.StatFToSteamID)
                {
                    float value;
                    if (SteamUserStats.GetStat(kv.Value, out value))
                    {
                        AchievementsManager.Instance.SetStat(kv.Key, value);
                        achievements_sb.AppendFormat("\n - inner_id='{0}' steam_id='{1}' value='{2}'", kv.Key, kv.Value, value);
                    }
                    else
                    {
                        Debug.LogErrorFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetStat (F) failed for '{0}/{1}'", kv.Key, kv.Value);
                    }
                }
                achievements_sb.Append("\nStats Avgrate:");
                // Average-rate stats are only read for the log; nothing is written back to
                // AchievementsManager for them.
                foreach (var kv in this.StatAToSteamID)
                {
                    float value;
                    if (SteamUserStats.GetStat(kv.Value, out value))
                    {
                        achievements_sb.AppendFormat("\n - inner_id='{0}' steam_id='{1}' value='{2}'", kv.Key, kv.Value, value);
                    }
                    else
                    {
                        Debug.LogErrorFormat("SteamAchievementsManager.OnUserStatsReceived() error - SteamUserStats.GetStat (A) failed for '{0}/{1}'", kv.Key, kv.Value);
                    }
                }
                Debug.Log(achievements_sb);
                // Set even when some of the individual reads above failed, since those failures
                // are only logged.
                this.IsReadyValue = true;
            }
            else
            {
                // No retry is scheduled here, and IsReady keeps its previous value.
                Debug.Log("RequestStats - failed, " + callback.m_eResult);
            }
        }
    }

    private void OnUserStatsStored(UserStatsStored_t callback)
    {
        if ((ulong)this.GameID == callback.m_nGameID)
        {
            if (callback.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("SteamAchievementsManager.OnUserStatsStored - success");
            }
            else if (callback.m_eResult == EResult.k_EResultInvalidState)
            {
                // On k_EResultInvalidState the local state is re-synced by calling the received
                // handler directly.
                Debug.Log("SteamAchievementsManager.OnUserStatsStored - failed to validate");

                // refresh achievements
                var result = new UserStatsReceived_t();
                // The synthetic result carries OK and the current game ID, so it passes both
                // guards in OnUserStatsReceived, which then re-reads every mapped value from the
                // Steam client.
                result.m_eResult = EResult.k_EResultOK;
                result.m_nGameID = (ulong)this.GameID;
                this.OnUserStatsReceived(result);
            }
            else
            {
                Debug.Log("StoreStats - failed, " + callback.m_eResult);
            }
        }
    }

    private void OnAchievementStored(UserAchievementStored_t callback)
    {
        if ((ulong)this.GameID == callback.m_nGameID)
        {
            // A maximum progress of zero is treated as a full unlock; any other value is logged as
            // a progress notice in current/max form.
            if (callback.m_nMaxProgress == 0)
            {
                Debug.LogFormat("SteamAchievementsManager.OnAchievementStored '{0}' unlocked!", callback.m_rgchAchievementName);
            }
            else
            {
                Debug.LogFormat("SteamAchievementsManager.OnAchievementStored: '{0}' progress: {1}/{2}", callback.m_rgchAchievementName, callback.m_nCurProgress, callback.m_nMaxProgress);
            }
        }
    }

    /// <summary>
    /// Unity runs this as a coroutine, and WaitUntil re-checks once per frame, so registration and
    /// the first request wait for SteamManager.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitUntil(() => SteamManager.Initialized);
        // GameID is set before any callback exists, so no callback can compare against an unset
        // ID.
        this.GameID = new CGameID(SteamUtils.GetAppID());
        this.UserStatsReceived = Callback<UserStatsReceived_t>.Create(this.OnUserStatsReceived);
        this.UserStatsStored = Callback<UserStatsStored_t>.Create(this.OnUserStatsStored);
        this.UserAchievementStored = Callback<UserAchievementStored_t>.Create(this.OnAchievementStored);

        // The first request goes out only after the handlers are registered, so its reply reaches
        // OnUserStatsReceived.
        RequestCurrentStats();
    }
}
