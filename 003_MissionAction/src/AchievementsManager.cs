using ServerCommon.DataClasses;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Works and checks for player achievements.
/// </summary>
public partial class AchievementsManager : Singleton<AchievementsManager>
{
    #region Achievement types
    /// <summary>
    /// Achievement identifiers. Strictly according to achievement.vdf file.
    /// </summary>
    public enum Achievement
    {
        RESEARCH_FIRST,
        RESEARCH_US_TIER_1_2,                   // lock in US models: Lv.1* AH-1G, AH-1J, AH-64A Lv.1, Lv.1* OH-58A, Lv.2* AH-1S, Lv.2* OH-58C, Lv.2 OH-58D, Lv.2* AH-1Z.
        RESEARCH_US_TIER_1_2_FULLY,             // fully unlock (complete researching) the models above.
        RESEARCH_US_COBRAS_FULLY,               // fully unlock the AH-1G, AH-1J, AH-1S, AH-1Z
        RESEARCH_US_FULLY,                      // fully unlock all the US Models: AH-1G, AH-1J, AH-64A, AH-64 D, AH-1S, AH-1Z, OH-58A, OH-58C, OH-58D, OH-6, LH, AH-6, MH-6, AH-6M, MH-6M, HH-60L, MD-500, AH-56A.
        RESEARCH_USSR_TIER_1_2,                 // lock in at least 1st gen USSR models: Mi-24D, Mi-24V, Mi-8 group, Ka-27, Ka-28, Mil-X1, Ka-32A11VS, Mi-2URP
        RESEARCH_USSR_FULLY,                    // fully unlock all the USSR Models: Mi-8 group (except T modifications),  Ka-27, Mil-X1, Mi-28N, Mi-24 group, Ka-52, Ka-29, Ka-50, Mi-34, Mi-35M, Ka-26, Mi-26, Mi-2 group, Ka-32, Mi-1, Ansat, Ka-226, Ka-60.
        RESEARCH_USSR_MI24_FULLY,               // fully unlock all Mi-24 group helicopters: Mi-24A, Mi-24D, Mi-24V, Mi-24P, Mi-24VM
        RESEARCH_USSR_TIER_4_FULLY,             // fully unlock all the top gen helicopters: Mi-171, Mi-28N, Mi-26, Ka-52, Ka-226, Mil-X1
        RESEARCH_KA60,                          // fully unlock the Ka-60 model.
        UH1D_VALKYRIE_LANDING,                  // achievement on (...). Event id = 44
        ACH47_I_LOVE_CHINOOK,                   // picked up 4 troopers by chopper. Event id = 55
        HH53_BUS_STOP,                          // picked up 10 troopers by chopper. Event id = 55
        YAK24_TRAIN_STOP,                       // picked up 24 troopers by chopper. Event id = 55
        EVERY_AWARD_ONCE,                       // get all "active" awards at least once.
        BLACKHAWK_DOWN,                         // got yourself killed while on your make. Event id = 6

        SHOTDOWN_LOSER,                         // win the battle after your make has been killed.
        WIN_KA50_KA52,                          // win the battle in which player's all squad make are Ka50 and Ka52.
        WIN_AH64A_AH64D,                        // win the battle in which player's all squad make are AH-64A and AH-64 D.
        WIN_MI28_MI28N,                         // win the battle in which player's all squad make are Mi-28 and Mi-28N.
        WIN_AH64D_OH58D,                        // win the battle in which player's all squad make are AH-64 D and OH-58D.
        WIN_MI8,                                // win the battle in which player's all squad maken are any combination of Mi-8 group.
        WIN_EGGS,                               // win the battle in which player's squad has at least 3 "Eggs" - OH-6, Mh-6, AH-6, MD500. Note! it was known as "Mosquitos" achievement in earlier versions.
        WIN_KA50_NIGHT_MAP,                     // win the battle on any night map with solo player's Ka-50 chopper
        WIN_KA,                                 // win the battle in which player's all squad make have name starting with "Ka-". Exceptions: Ka-60
        WIN_NIGHT_MAP,                          // win the battle on any night map
        LOSE_NIGHT_MAP,                         // LOSE the battle on any night map
        WIN_COOP,                               // win the battle that was created on "Сooperative" game mode. Event id = 16
        WIN_COOP_SOLO_VERYDIF,                  // win the solo battle that was created on "Сooperative" game mode on "Hard" difficulty level with player's chopper.
        WIN_COOP_VERYDIF_UNTILVICTORY_4GEN,     // win the "4th gen" squad battle that was created on "Сooperative" game mode on "Hard" difficulty level with number of waves equal 0, "infinity".

        MH6_FRAG, // Event id = 1
        KA226_FRAG,
        TANK_TORNADO,
        MI2_APACHE_KILL,

        RECON_OVER_ALL, // win the battle, in which every team in game chose only "Reconnaissance" category choppers.

        MI1_KILL,
        H21_KILL,
        GET_TO_THE_CHOPPA,
        ON_A_WING_AND_A_PRAYER,
        LOOT,
        H34_COLCERI_WARHERO,    // kill AH-64A with "Phantom" Colceri helicopter with doorgunner.
        SPEND_ALL_AMMO,
        IGLA_PILLOW,
        AA_MISSILE_MISS
    };
    #endregion
    #region Stat types:
    public enum StatI
    {
        SNIPER_AWARD,           // Double kill (20)
        TOP_AIR_AWARD,          // triple kill
        MORTAR_ASSIST,          // kills to mortar

        AWARD_MORTAR_HUNTER,    // Mortar Hunter.
        AWARD_MANPAD_HUNTER,    // Manpad Hunter.
        AWARD_RPG_HUNTER,       // RPG Hunter.

        ANTI_INFANTRY_PROGRESS, // progress to "Three Trappers" achievement.
    }
    #endregion

    #region Private fields
    float previousAirKill;
    Dictionary<Achievement, bool> Achievements = new Dictionary<Achievement, bool>();
    Dictionary<StatI, int> StatsInt = new Dictionary<StatI, int>();
    Dictionary<StatF, float> StatsFloat = new Dictionary<StatF, float>();
    Dictionary<StatA, Tuple<float, double>> StatsAvgrate = new Dictionary<StatA, Tuple<float, double>>();
    #endregion
    #region Inner military models' names lists that will be used through achievements' checkings
    public List<string> USTier1and2Models = new List<string>();
    public List<string> USCobraLineup = new List<string> { "AH-1G", "AH-1J", "AH-1S", "AH-1Z" };
    public List<string> USAllModels = new List<string>();

    public List<string> USSRTier1and2Models = new List<string>();
    public List<string> USSRTier4Models = new List<string>();
    public List<string> USSRMi24Lineup = new List<string> { "Mi-24A", "Mi-24V", "Mi-24P", "Mi-24VM" };
    public List<string> USSRKa60 = new List<string> { "Ka-60" };
    public List<string> USSRAllModels = new List<string>();
    #endregion
    #region Event and awards' keys
    public int MERCILESS_AWARD_ID = 129; // merciless
    public int SNIPER_AWARD_ID = 116; // Sniper
    public int MORTAR_HUNTER_AWARD_ID = 114; // Mortar hunter
    public int MANPAD_HUNTER_AWARD_ID = 112; // Manpad hunter
    public int RPG_HUNTER_AWARD_ID = 113; // RPG hunter
    public int TOP_AIR_MASTER_AWARD_ID = 103;  // Triple kill

    public int AIR_KILL_EVENT_ID = 18; // air kill event
    #endregion
    public List<int> AllActiveAwardIds = new List<int>();

    #region Public methods for achievements management
    /// <summary>
    /// Returns <b>true</b> if achievement is currently unlocked.
    /// </summary>
    /// <param name="achievement">Achievement to check.</param>
    /// <returns>True if achievement is unlocked.</returns>
    public bool IsAchieved(Achievement achievement)
    {
        bool isAchieved;
        if (Achievements.TryGetValue(achievement, out isAchieved))
            return isAchieved;
        Debug.LogErrorFormat("AchievementsManager.IsAchieved({0}) error - achievement not found!", achievement);
        return false;
    }

    /// <summary>
    /// Returns current statistical value.
    /// </summary>
    /// <param name="stat">Statistics to check.</param>
    /// <returns>Stat value.</returns>
    public int GetStat(StatI stat)
    {
        int stats;
        if (StatsInt.TryGetValue(stat, out stats))
            return stats;
        Debug.LogErrorFormat("AchievementsManager.GetStat(I {0}) error - stat not found!", stat);
        return 0;
    }
    /// <summary>
    /// Returns current statistical value.
    /// </summary>
    /// <param name="stat">Statistics to check.</param>
    /// <returns>Stat value.</returns>
    public float GetStat(StatF stat)
    {
        float stats;
        if (StatsFloat.TryGetValue(stat, out stats))
            return stats;
        Debug.LogErrorFormat("AchievementsManager.GetStat(F {0}) error - stat not found!", stat);
        return 0;
    }
    /// <summary>
    /// Executes achievement unlocking if achieved.
    /// </summary>
    /// <param name="achievement">Achievement to check.</param>
    public void CheckAndSetAchieved(Achievement achievement)
    {
        if (!IsAchieved(achievement))
            SetAchieved(achievement);
    }
    /// <summary>
    /// Executes achievement unlocking.
    /// </summary>
    /// <param name="achievement">Achievement to check.</param>
    public void SetAchieved(Achievement achievement)
    {
        if (!IsAchieved(achievement))
        {
            Singleton<SteamAchievementsManager>.Instance.UnlockAchievement(achievement);
            SavePostponed();
        }
        else
            Debug.LogWarningFormat("AchievementsManager.SetAchieved({0}) warning - achievement has already achieved!", achievement);
    }

    /// <summary>
    /// Updates achievement value.<br/>
    /// Warning! Should be used from <b>SteamAchievementsManager</b> only.
    /// </summary>
    /// <param name="achievement">Achievement to set</param>
    /// <param name="value">Value to set.</param>
    /// <seealso cref="SteamAchievementsManager.SetAchieved(AchievementsManager.Achievement)"/>
    public void SetAchieved(Achievement achievement, bool value)
    {
        if (Achievements.ContainsKey(achievement))
            Achievements[achievement] = value;
        else
            Achievements.Add(achievement, value);
    }

    /// <summary>
    /// Executes stat increase.
    /// </summary>
    /// <param name="stat">Stat to increase.</param>
    /// <param name="save">Should we save stat now (and some other not-saved stats) or postpone saving later?<br/>Default: <b>true</b>.</param>
    public void IncreaseStat(StatI stat, bool save = true)
    {
        if (StatsInt.ContainsKey(stat))
            StatsInt[stat]++;
        else
            StatsInt.Add(stat, 1);
        if (save)
            SavePostponed();
    }
    /// <summary>
    /// Executes stat increase.
    /// </summary>
    /// <param name="stat">Stat to increase.</param>
    /// <param name="value">Value to set.</param>
    /// <param name="save">Should we save stat now (and some other not-saved stats) or postpone saving later?<br/>Default: <b>true</b>.</param>
    public void SetStat(StatI stat, int value, bool save = true)
    {
        if (StatsInt.ContainsKey(stat))
            StatsInt[stat] = value;
        else
            StatsInt.Add(stat, value);
        if (save)
            SavePostponed();
    }
    /// <summary>
    /// Executes stat increase.
    /// </summary>
    /// <param name="stat">Stat to increase.</param>
    /// <param name="value">Value to set.</param>
    /// <param name="save">Should we save stat now (and some other not-saved stats) or postpone saving later?<br/>Default: <b>true</b>.</param>
    public void SetStat(StatF stat, float value, bool save = true)
    {
        if (StatsFloat.ContainsKey(stat))
            StatsFloat[stat] = value;
        else
            StatsFloat.Add(stat, value);
        if (save)
            SavePostponed();
    }
    // Set statistics whose progress is averaged over the game time. Note that you have to set initial average value!
    public void SetStat(StatA stat, float value, double duration, bool save = true)
    {
        if (StatsAvgrate.ContainsKey(stat))
            StatsAvgrate[stat] = new Tuple<float, double>(value, duration);
        else
            StatsAvgrate.Add(stat, new Tuple<float, double>(value, duration));
        if (save)
            SavePostponed();
    }

    private void SavePostponed()
    {
        // Restarting the one-second timer on every change coalesces a burst of stat or achievement
        // changes into a single save, which runs one second after the last change in the burst.
        CancelInvoke("SaveImmediately");
        Invoke("SaveImmediately", 1);
    }

    private void SaveImmediately()
    {
        // Every held stat is pushed here. An averaged-rate pair is the amount over its duration
        // since the last push, so it is sent once and then dropped.
        foreach (var stat in StatsInt)
            Singleton<SteamAchievementsManager>.Instance.SetStat(stat.Key, stat.Value);
        foreach (var stat in StatsFloat)
            Singleton<SteamAchievementsManager>.Instance.SetStat(stat.Key, stat.Value);
        foreach (var stat in StatsAvgrate)
            Singleton<SteamAchievementsManager>.Instance.SetStat(stat.Key, stat.Value.Item1, stat.Value.Item2);
        StatsAvgrate.Clear();
        // Stats are committed once after all values are set, so a partial set of integer stats is
        // never stored on its own.
        Singleton<SteamAchievementsManager>.Instance.StoreStats();
    }

    #endregion
    #region Unity methods and events processing
    void Start()
    {
        // Every achievement is seeded as locked before anything is checked, so IsAchieved finds a
        // key for each enum value instead of logging an error and returning false.
        foreach (Achievement achievement in Enum.GetValues(typeof(Achievement)))
            Achievements.Add(achievement, false);
        // Model lists must be built before the progress listener is attached, because the research
        // checks read these lists.
        Prepare();
        Singleton<ProgressManager>.Instance.ProgressManagerUpdated.AddListener(OnProgressUpdate);
    }

    void OnApplicationQuit()
    {
        // Any save still waiting on the one-second timer would be lost on quit, so stats are
        // written directly here.
        SaveImmediately();
    }

    void OnDestroy()
    {
        // On shutdown the progress manager may already be gone, and touching its Instance here
        // could recreate it; checking Exists avoids that.
        if (Singleton<ProgressManager>.Exists())
            Singleton<ProgressManager>.Instance.ProgressManagerUpdated.RemoveListener(OnProgressUpdate);
    }
    #endregion
    #region Internal achievements' management methods
    void Prepare()
    {
        // Only this list is cleared, so calling Prepare more than once would add duplicate names
        // to the other lists, and duplicates raise the count a full-research check requires.
        USTier1and2Models.Clear();
        foreach (HelicopterInfo heliInfo in GameData.GetAllHelicopterInfo(true))
            if (!heliInfo.hidden)
            {
                if (heliInfo.nation == Nation.USA)
                {
                    if (heliInfo.generations != null && heliInfo.generations.Count > 0)
                    {
                        // Only the first generation entry decides the tier; for example a model
                        // whose generations are 2 and 3 counts as tier 1–2 and is never listed as
                        // tier 4.
                        int gen = heliInfo.generations[0];
                        if (gen <= 2)
                            USTier1and2Models.Add(heliInfo.name);
                    }
                    USAllModels.Add(heliInfo.name);
                }
                else if (heliInfo.nation == Nation.USSR)
                {
                    if (heliInfo.generations != null && heliInfo.generations.Count > 0)
                    {
                        int gen = heliInfo.generations[0];
                        if (gen <= 2)
                            USSRTier1and2Models.Add(heliInfo.name);
                        if (gen == 4)
                            USSRTier4Models.Add(heliInfo.name);
                    }
                    // Hidden models are skipped entirely, so they never block a "research all"
                    // achievement.
                    USSRAllModels.Add(heliInfo.name);
                }
            }

        AllActiveAwardIds.Clear();
        AwardsManager awMan = GameData.GetAwardInfo();
        foreach (AwardCriteria award in awMan.AwardsInfo.Awards)
            if (award.Active)
                AllActiveAwardIds.Add(award.AwardId);
        Debug.Log("AchievementsManager.Prepare: Total active awards count: " + AllActiveAwardIds.Count);
    }

    void OnProgressUpdate()
    {
        var gup = Singleton<PlayersProfilesManager>.Instance.GetPlayerProfile(-1);
        // Research achievements are evaluated only when the profile carries progress items, so an
        // empty profile never unlocks or fails them.
        if (gup.ProgressItems != null && gup.ProgressItems.Length > 0) // PreProgress success
        {
            if (!IsAchieved(Achievement.RESEARCH_FIRST)) // any RP spent
                if (Singleton<ProgressManager>.Instance.ResearchedHelos.Exists(h => h.Cost != 0))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_FIRST + " is achieved");
                    SetAchieved(Achievement.RESEARCH_FIRST);
                }

            if (!IsAchieved(Achievement.RESEARCH_US_TIER_1_2)) // lock in the first generation US choppers
                if (CheckHelicoptersResearch(USTier1and2Models, false))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_US_TIER_1_2 + " is achieved");
                    SetAchieved(Achievement.RESEARCH_US_TIER_1_2);
                }

            // The fully-researched tier is checked only after the lock-in tier is already held, so
            // on one update both can unlock in order.
            if (!IsAchieved(Achievement.RESEARCH_US_TIER_1_2_FULLY) && IsAchieved(Achievement.RESEARCH_US_TIER_1_2)) // fully unlock the first generation US choppers
                if (CheckHelicoptersResearch(USTier1and2Models))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_US_TIER_1_2_FULLY + " is achieved");
                    SetAchieved(Achievement.RESEARCH_US_TIER_1_2_FULLY);
                }

            if (!IsAchieved(Achievement.RESEARCH_US_COBRAS_FULLY)) // fully unlock the cobra line
                if (CheckHelicoptersResearch(USCobraLineup))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_US_COBRAS_FULLY + " is achieved");
                    SetAchieved(Achievement.RESEARCH_US_COBRAS_FULLY);
                }

            if (!IsAchieved(Achievement.RESEARCH_US_FULLY))
                if (CheckHelicoptersResearch(USAllModels))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_US_FULLY + " is achieved");
                    SetAchieved(Achievement.RESEARCH_US_FULLY);
                }

            if (!IsAchieved(Achievement.RESEARCH_USSR_TIER_1_2))
                if (CheckHelicoptersResearch(USSRTier1and2Models, false))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_USSR_TIER_1_2 + " is achieved");
                    SetAchieved(Achievement.RESEARCH_USSR_TIER_1_2);
                }

            if (!IsAchieved(Achievement.RESEARCH_USSR_FULLY))
                if (CheckHelicoptersResearch(USSRAllModels))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_USSR_FULLY + " is achieved");
                    SetAchieved(Achievement.RESEARCH_USSR_FULLY);
                }

            if (!IsAchieved(Achievement.RESEARCH_USSR_MI24_FULLY))
                if (CheckHelicoptersResearch(USSRMi24Lineup))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_USSR_MI24_FULLY + " is achieved");
                    SetAchieved(Achievement.RESEARCH_USSR_MI24_FULLY);
                }

            if (!IsAchieved(Achievement.RESEARCH_USSR_TIER_4_FULLY))
                if (CheckHelicoptersResearch(USSRTier4Models))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_USSR_TIER_4_FULLY + " is achieved");
                    SetAchieved(Achievement.RESEARCH_USSR_TIER_4_FULLY);
                }

            if (!IsAchieved(Achievement.RESEARCH_KA60))
                if (CheckHelicoptersResearch(USSRKa60))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.RESEARCH_KA60 + " is achieved");
                    SetAchieved(Achievement.RESEARCH_KA60);
                }
        }

        if (gup.Awards != null && gup.Awards.Length > 0)
        {
            // sniper
            int sniperLevel = CountAmountOfAward(Singleton<PlayersProfilesManager>.Instance.GetPlayerProfile(-1), SNIPER_AWARD_ID);
            // A count of zero is never written, so an award missing from the profile cannot reset
            // a stat that is already stored.
            if (sniperLevel > 0 && GetStat(StatI.SNIPER_AWARD) != sniperLevel)
                SetStat(StatI.SNIPER_AWARD, sniperLevel, true);

            // triple kill
            int britvaLevel = CountAmountOfAward(Singleton<PlayersProfilesManager>.Instance.GetPlayerProfile(-1), TOP_AIR_MASTER_AWARD_ID);
            if (britvaLevel > 0 && GetStat(StatI.TOP_AIR_AWARD) != britvaLevel)
                SetStat(StatI.TOP_AIR_AWARD, britvaLevel, true);

            // The award list comes from Prepare; if it is empty and the profile holds any award,
            // the zero-to-zero count match unlocks this.
            if (!IsAchieved(Achievement.EVERY_AWARD_ONCE))
            {
                if (AreAwardsEarned(Singleton<PlayersProfilesManager>.Instance.GetPlayerProfile(-1), AllActiveAwardIds))
                {
                    Debug.Log("AchievementsManager.OnProgressUpdate: " + Achievement.EVERY_AWARD_ONCE + " is achieved");
                    SetAchieved(Achievement.EVERY_AWARD_ONCE);
                }
            }
        }
    }
    #endregion
    #region Event handleing methods
    public void EventReceived(int eventId, bool local = false)
    {
        switch (eventId)
        {
            case 33: // Mortar killed enemy gunner! Way to kill trappers!!!
                // The mortar assist counter is stored only and unlocks nothing here.
                IncreaseStat(StatI.MORTAR_ASSIST, true);
                return;
        }
    }
    /// <summary>
    /// Several ifs are used instead of else-if; the ids are distinct, so one call takes at most one
    /// branch.
    /// </summary>
    public void AwardReceived(int awardId)
    {
        if (awardId == MORTAR_HUNTER_AWARD_ID)
        {
            IncreaseStat(StatI.AWARD_MORTAR_HUNTER, true);
            CheckAndSetTripleStatProgress();
        }
        if (awardId == MANPAD_HUNTER_AWARD_ID)
        {
            IncreaseStat(StatI.AWARD_MANPAD_HUNTER, true);
            CheckAndSetTripleStatProgress();
        }
        if (awardId == RPG_HUNTER_AWARD_ID)
        {
            IncreaseStat(StatI.AWARD_RPG_HUNTER, true);
            CheckAndSetTripleStatProgress();
        }
        if (awardId == MERCILESS_AWARD_ID)
            Singleton<GeforceHighlightsManager>.Instance.RecordMerciless();
        if (awardId == SNIPER_AWARD_ID)
            Singleton<GeforceHighlightsManager>.Instance.RecordSniper();
    }
    /// <summary>
    /// Handler of battle end event.
    /// </summary>
    public void BattleEnded()
    {
        if (Battlefield.IsTeamWinning(PlayerData.CurrentTeam))
        {
            // The pair achievements require a squad of exactly two; the two Exists checks then
            // mean the squad is exactly that pair.
            if (PlayerData.CurrentSquad.Helicopters.Count == 2)
            {
                if (!IsAchieved(Achievement.WIN_KA50_KA52))
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Ka-52"))
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Ka-50"))
                            SetAchieved(Achievement.WIN_KA50_KA52);

                if (!IsAchieved(Achievement.WIN_AH64A_AH64D))
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-64A"))
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-64 D"))
                            SetAchieved(Achievement.WIN_AH64A_AH64D);

                if (!IsAchieved(Achievement.WIN_MI28_MI28N))
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Mi-28"))
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Mi-28N"))
                            SetAchieved(Achievement.WIN_MI28_MI28N);

                if (!IsAchieved(Achievement.WIN_AH64D_OH58D))
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-64 D"))
                        if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "OH-58D"))
                            SetAchieved(Achievement.WIN_AH64D_OH58D);
            }

            if (!IsAchieved(Achievement.WIN_MI8))
                if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model.StartsWith("Mi-8")))
                {
                    // StartsWith covers every Mi-8 variant name, for example "Mi-8T" and
                    // "Mi-8MTV".
                    int miCount = PlayerData.CurrentSquad.Helicopters.FindAll(h => h.Model.StartsWith("Mi-8")).Count;
                    if (miCount == PlayerData.CurrentSquad.Helicopters.Count)
                        SetAchieved(Achievement.WIN_MI8);
                }

            if (PlayerData.CurrentSquad.Helicopters.Count == 3)
            {
                if (!IsAchieved(Achievement.WIN_KA))
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model.StartsWith("Ka-") && h.Model != "Ka-60"))
                    {
                        int kaCount = PlayerData.CurrentSquad.Helicopters.FindAll(h => h.Model.StartsWith("Ka-") && h.Model != "Ka-60").Count;
                        if (kaCount == PlayerData.CurrentSquad.Helicopters.Count)
                            SetAchieved(Achievement.WIN_KA);
                    }

                if (!IsAchieved(Achievement.WIN_EGGS))
                {
                    // Each model is counted at most once, so three eggs need three different
                    // models: two OH-6 plus one AH-6 gives 2 and fails.
                    int eggsCount = 0;
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "OH-6"))
                        ++eggsCount;
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "MH-6"))
                        ++eggsCount;
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "AH-6"))
                        ++eggsCount;
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "MD-500"))
                        ++eggsCount;
                    if (eggsCount >= 3)
                        SetAchieved(Achievement.WIN_EGGS);
                }
            }

            if (!IsAchieved(Achievement.RECON_OVER_ALL))
            {
                // Only the player's own squad is examined here, and each helicopter's info is
                // looked up once per check.
                if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.GetHelicopterInfo().combatClass == HelicopterInfo.CombatClass.Reconnaissance))
                {
                    int reconCount = PlayerData.CurrentSquad.Helicopters.FindAll(h => h.GetHelicopterInfo().combatClass == HelicopterInfo.CombatClass.Reconnaissance).Count;
                    if (reconCount > 0 && reconCount == PlayerData.CurrentSquad.Helicopters.Count)
                        SetAchieved(Achievement.RECON_OVER_ALL);
                }
            }

            if (PlayerData.IsNightMap)
            {
                // The solo Ka-50 check needs a squad of exactly one helicopter.
                if (!IsAchieved(Achievement.WIN_KA50_NIGHT_MAP) && PlayerData.CurrentSquad.Helicopters.Count == 1)
                    if (PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == "Ka-50"))
                        SetAchieved(Achievement.WIN_KA50_NIGHT_MAP);

                if (!IsAchieved(Achievement.WIN_NIGHT_MAP))
                    SetAchieved(Achievement.WIN_NIGHT_MAP);
            }
            if (PlayerData.IsMission)
            {
                if (!IsAchieved(Achievement.WIN_COOP))
                    SetAchieved(Achievement.WIN_COOP);

                // The solo hard co-op achievement needs difficulty 3 and one player or fewer; the
                // endless fourth-generation one needs difficulty 4 and battle generation 4.
                if (PlayerData.SandboxSettings != null && PlayerData.SandboxSettings.Difficulty == 3 &&
                    PlayerData.SandboxSettings.PlayerAmount <= 1 && !IsAchieved(Achievement.WIN_COOP_SOLO_VERYDIF))
                    SetAchieved(Achievement.WIN_COOP_SOLO_VERYDIF);

                if (PlayerData.SandboxSettings != null && PlayerData.SandboxSettings.Difficulty == 4 && PlayerData.BattleGeneration == 4 &&
                    !IsAchieved(Achievement.WIN_COOP_VERYDIF_UNTILVICTORY_4GEN))
                    SetAchieved(Achievement.WIN_COOP_VERYDIF_UNTILVICTORY_4GEN);
            }
        }
        else
        {
            if (PlayerData.IsNightMap)
            {
                if (!IsAchieved(Achievement.LOSE_NIGHT_MAP))
                    SetAchieved(Achievement.LOSE_NIGHT_MAP);
            }
        }
    }
    /// <summary>
    /// Handler of enemy helicopter being destroyed event.
    /// </summary>
    /// <param name="ourModel">Our helicopter model.</param>
    /// <param name="enemyModel">Enemy helicopter model.</param>
    public void HelicopterFraged(string ourModel, string enemyModel, bool byGroundUnit, bool withDoorgunner, float healthPercent100)
    {
        if (ourModel == "MH-6" && !IsAchieved(Achievement.MH6_FRAG))
            SetAchieved(Achievement.MH6_FRAG);
        if (ourModel == "Ka-226" && !IsAchieved(Achievement.KA226_FRAG))
            SetAchieved(Achievement.KA226_FRAG);
        if (ourModel == "Mi-2URP" && enemyModel == "AH-64A" && !IsAchieved(Achievement.MI2_APACHE_KILL))
            SetAchieved(Achievement.MI2_APACHE_KILL);

        if (ourModel == "Mi-1MU" && !IsAchieved(Achievement.MI1_KILL))
            SetAchieved(Achievement.MI1_KILL);

        if (ourModel == "H-21" && !IsAchieved(Achievement.H21_KILL))
            SetAchieved(Achievement.H21_KILL);

        if (ourModel == "H-34" && withDoorgunner && !IsAchieved(Achievement.H34_COLCERI_WARHERO))
            SetAchieved(Achievement.H34_COLCERI_WARHERO);

        if (!byGroundUnit)
        {
            if (withDoorgunner)
            {
                Singleton<GeforceHighlightsManager>.Instance.RecordDoorgunnerKill();
                // A door-gunner kill also starts the 25-second double-kill window for the next
                // non-gunner air kill.
                previousAirKill = Time.time;
            }
            else
            {
                // An air kill within 25 seconds of the previous one counts as a double kill and
                // takes priority over the egg, low-health and plain kinds. For example, kills at
                // 100 s and 120 s give a double, while 100 s and 126 s give two single kills.
                if ((Time.time < (previousAirKill + 25)))
                    Singleton<GeforceHighlightsManager>.Instance.RecordDoubleKill();
                else if (ourModel == "MH-6" || ourModel == "Ka-226")
                    Singleton<GeforceHighlightsManager>.Instance.RecordEggKill();
                else if (healthPercent100 < 10)
                    Singleton<GeforceHighlightsManager>.Instance.RecordWhileDamagedKill();
                else
                    Singleton<GeforceHighlightsManager>.Instance.RecordAirKill();
                // The window restarts on every air kill, so a chain of kills each under 25 seconds
                // apart records a double each time.
                previousAirKill = Time.time;
            }
        }
    }
    /// <summary>
    /// Handler of pickup event.
    /// </summary>
    public void TrooperPickedUp(int type)
    {
        if (!IsAchieved(Achievement.GET_TO_THE_CHOPPA))
            SetAchieved(Achievement.GET_TO_THE_CHOPPA);
    }
    #endregion

    void CheckAndSetTripleStatProgress()
    {
        int prog = GetStat(StatI.ANTI_INFANTRY_PROGRESS);
        // Progress is capped once it reaches 3, and after that it is never recomputed.
        if (prog < 3)
        {
            int counter = 0;
            // Each hunter award adds at most one, so progress counts distinct award types and not
            // totals: five mortar awards alone give 1.
            if (GetStat(StatI.AWARD_MORTAR_HUNTER) > 0) ++counter;
            if (GetStat(StatI.AWARD_MANPAD_HUNTER) > 0) ++counter;
            if (GetStat(StatI.AWARD_RPG_HUNTER) > 0) ++counter;
            // Progress is written only when it changes, which avoids starting a save for no
            // change.
            if (counter != prog)
                SetStat(StatI.ANTI_INFANTRY_PROGRESS, counter);
        }
    }

    /// <summary>
    /// Checks for specified awards opening in profile.
    /// </summary>
    /// <param name="gup">Profile.</param>
    /// <param name="awardIds">Awards to check.</param>
    /// <returns>False if some awards are missed.</returns>
    bool AreAwardsEarned(GameUserProfile gup, List<int> awardIds)
    {
        if (gup.Awards == null || gup.Awards.Length == 0)
            return false;
        int awardsOpenedCount = 0;
        // Every matching profile entry counts, so if the same award id appears twice it can make
        // up for a different award that is missing.
        foreach (GameUserAward award in gup.Awards)
            if (awardIds.Contains(award.Id))
                ++awardsOpenedCount;
        // An exact match is required, so extra matches beyond the list size make this return
        // false.
        return awardsOpenedCount == awardIds.Count;
    }

    int CountAmountOfAward(GameUserProfile gup, int awardId)
    {
        if (gup.Awards == null || gup.Awards.Length == 0)
            return 0;
        int awardAmount = 0;
        // Only the first matching entry is used, and its Num is the earned count.
        foreach (GameUserAward award in gup.Awards)
            if (award.Id == awardId)
            {
                awardAmount = award.Num;
                break;
            }
        return awardAmount;
    }

    /// <summary>
    /// With fullResearch false, the researched list is counted by entries, so a model listed twice
    /// counts twice.
    /// </summary>
    bool CheckHelicoptersResearch(List<string> modelNames, bool fullResearch = true)
    {
        int researchedModelsFound = 0;
        if (fullResearch)
        {
            foreach (string modelName in modelNames)
                if (Singleton<ProgressManager>.Instance.IsHelicopterFullyPurchased(modelName))
                    ++researchedModelsFound;
        }
        else
            researchedModelsFound = Singleton<ProgressManager>.Instance.ResearchedHelos.FindAll(h => modelNames.Contains(h.Model)).Count;

        // The check uses greater-or-equal, so an empty model list always returns true.
        if (researchedModelsFound >= modelNames.Count)
            return true;
        return false;
    }
}
