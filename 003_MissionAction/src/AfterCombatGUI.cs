/*
 * Builds the post-battle report screen from the latest combat log by tallying its events into
 * counters and rendering them as prefab rows under one of four tabs: a team summary, a general
 * report, a per-helicopter squad table and a chronological event history. ShowAfterCombatReport is
 * the entry point. It prepares the tactical map, fills the award and achievement cells, opens
 * either the team tab or the general report, and stores the callback that the close button runs.
 * Each tab method switches the two panels and the tab highlight images, clears the rows left by
 * the previous tab, and spawns fresh rows. OnEnable wires the tab buttons and publishes the static
 * Instance, and OnDisable unwires them and asks the chat module to drop the post-combat chat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class AfterCombatGUI : MonoBehaviour {

    public Button teamStatButton;
    public GameObject teamStatPanel;
    public GameObject detailStatPanel;

    public TeamResultsGUI teamResults;

    [Header("Выборка базовой информации для командной панели")]
    public Transform teamInformationPreview;

    [Header("Кнопка-вкладка общий отчет")]
    public Transform generalReportButton;

    [Header("Кнопка-вкладка отчет по вертолетам отряда")]
    public Transform squadReportButton;

    [Header("Кнопка-вкладка история событий")]
    public Transform historyLogButton;

    [Header("Панель с информацией")]
    public Transform informationPanelRoot;

    [Header("Префаб строки истории боя")]
    public GameObject combatEventStringPrefab;

    [Header("Префаб строки статистики")]
    public GameObject statStringPrefab;

    [Header("Префаб строки заработаных очков")]
    public GameObject pointsEarnedPrefab;

    [Header("Префаб GeForceExperience отчета")]
    public GameObject gfeHighlightsPrefab;

    [Header("Префаб строки заголовка")]
    public GameObject headerPrefab;

    [Header("Префаб строки статистики отряда")]
    public GameObject squadStatPrefab;

    [Header("Карта передвижений и тактики")]
    public TacticalHistoryGUI tacticalHistory;

    [Header("Блок наград и достижений")]
    [SerializeField]
    GameObject AwardsAndAchievementsRoot;

    [Header("Блок ячеек наград")]
    [SerializeField]
    Transform AwardsRoot;

    [Header("Заготовка ячейки награды")]
    [SerializeField]
    GameObject AwardCellPrefab;

    [Header("Заготовка ячейки достижения")]
    [SerializeField]
    Transform AchievementsRoot;

    [Header("Заготовка ячейки достижения")]
    [SerializeField]
    GameObject AchievementCellPrefab;

    [Header("Кнопка Закрыть")]
    public Button closeButton;

    /// <summary>
    /// Holds the callback run by the close button. It starts as a no-op so a click before
    /// ShowAfterCombatReport does nothing. ShowAfterCombatReport overwrites it with its argument,
    /// so passing null there makes the next close click throw.
    /// </summary>
    Action OnAfterBattleClosed = () => { };

    /// <summary>
    /// Remembers the award cells spawned by the last PrintAchievementsIfNeeded call so the next
    /// call can recycle them before spawning new ones.
    /// </summary>
    List<GameObject> AwardsCells = new List<GameObject>();
    /// <summary>
    /// Same bookkeeping as AwardsCells, but for the achievement cells under AchievementsRoot.
    /// </summary>
    List<GameObject> AchievementsCells = new List<GameObject>();

    /// <summary>
    /// Set to whichever instance was enabled most recently; OnEnable assigns it and nothing shown
    /// here clears it.
    /// </summary>
    public static AfterCombatGUI Instance = null;


    /// <summary>
    /// Prefix put before every in-flight event line in the history tab, so those lines read as
    /// nested under the preceding sortie-start line, which has no prefix.
    /// </summary>
    string inflightTab = "--- ";
    /// <summary>
    /// Counters built in one pass over a combat log. The three-element arrays are indexed directly
    /// by an event's team value, so a team outside 0..2 throws IndexOutOfRangeException. The tab
    /// methods read only indexes 1 and 2 of these arrays.
    /// </summary>
    class ParsedStats {
        public int sortiesStarted;
        public int shotdowns;
        public int crashes;
        public int mortarFragAssist;
        public int captures;
        public int resupplies;
        public int coopObjectives;
        public int[] helicopterFrags = new int[3];
        public int[] vehicleFrags = new int[3];
        public int[] soldierFrags = new int[3];
        public int[] aaFrags = new int[3];
        /// <summary>
        /// Indexed by the deployed type, 0..3. The report labels read index 0 as soldiers, 1 as
        /// MANPADS, 2 as RPG and 3 as mortars.
        /// </summary>
        public int[] soldierDeployed = new int[4];

        /// <summary>
        /// Copies the queue to an array, so the caller's log is not dequeued. When forHelimodel is
        /// non-empty, only events whose heli matches it are counted; the default empty string
        /// counts every event. The type tests are separate ifs rather than else-ifs, so an event
        /// that passes several `is` tests is counted under each of them.
        /// </summary>
        public ParsedStats(Queue<CombatLog.Event> combatLog, string forHelimodel="") {
            CombatLog.Event[] events = combatLog.ToArray();
            for (int i = 0, c = events.Length; i < c; i++) {
                if (forHelimodel != string.Empty && events[i].heli!=forHelimodel)
                    continue;
                if (events[i] is CombatLog.CooperativeTaskDone)
                    coopObjectives++;
                if (events[i] is CombatLog.SortieStart)
                    sortiesStarted++;
                if (events[i] is CombatLog.Shotdown)
                    shotdowns++;
                if (events[i] is CombatLog.Crash)
                    crashes++;
                if (events[i] is CombatLog.SoldierDeployed) {
                    CombatLog.SoldierDeployed ev = (CombatLog.SoldierDeployed) events[i];
                    // Adds the event's amount rather than 1. For example, two deployments of 4 and
                    // 3 soldiers of type 0 give soldierDeployed[0] = 7.
                    soldierDeployed[ev.type] += ev.amount;
                }
                if (events[i] is CombatLog.ResupplyAtBase)
                    resupplies++;
                if (events[i] is CombatLog.MortarFragSupply)
                    mortarFragAssist++;
                if (events[i] is CombatLog.Capture)
                    captures++;
                if (events[i] is CombatLog.FragSoldier) {
                    CombatLog.FragSoldier e = (CombatLog.FragSoldier) events[i];
                    soldierFrags[e.team] += e.amount;
                }
                if (events[i] is CombatLog.FragAA) {
                    CombatLog.FragAA e = (CombatLog.FragAA) events[i];
                    aaFrags[e.team] += e.amount;
                }
                if (events[i] is CombatLog.FragVehicle) {
                    CombatLog.FragVehicle e = (CombatLog.FragVehicle) events[i];
                    vehicleFrags[e.team] += e.amount;
                }
                if (events[i] is CombatLog.FragHelicopter) {
                    CombatLog.FragHelicopter e = (CombatLog.FragHelicopter) events[i];
                    // Unlike the other frag kinds, helicopter frags count one per event and ignore
                    // any amount.
                    helicopterFrags[e.team]++;
                }
            }
        }
    }

    /// <summary>
    /// Makes this instance the static Instance and binds each tab button to its print method.
    /// RemoveAllListeners runs before each AddListener, so repeated enable cycles leave exactly one
    /// handler per button and also drop any handlers added elsewhere.
    /// </summary>
    void OnEnable() {
        Instance = this;

        
        generalReportButton.GetComponent<Button>().onClick.RemoveAllListeners();
        generalReportButton.GetComponent<Button>().onClick.AddListener(PrintGeneralReport);

        squadReportButton.GetComponent<Button>().onClick.RemoveAllListeners();
        squadReportButton.GetComponent<Button>().onClick.AddListener(PrintSquadReport);

        historyLogButton.GetComponent<Button>().onClick.RemoveAllListeners();
        historyLogButton.GetComponent<Button>().onClick.AddListener(PrintCombatLog);

        teamStatButton.onClick.RemoveAllListeners();
        teamStatButton.onClick.AddListener(ShowTeamStat);
    }

    /// <summary>
    /// Unbinds the three tab buttons. The team-stat handler is not removed here; it is replaced on
    /// the next OnEnable. Disabling also asks the chat module to drop the post-combat chat, which
    /// needs MainMenuGUI.Instance to exist at that moment.
    /// </summary>
    void OnDisable() {
        generalReportButton.GetComponent<Button>().onClick.RemoveListener(PrintGeneralReport);
        squadReportButton.GetComponent<Button>().onClick.RemoveListener(PrintSquadReport);
        historyLogButton.GetComponent<Button>().onClick.RemoveListener(PrintCombatLog);

        MainMenuGUI.Instance.ChatModule.RequestPostCombatDrop();
    }


    /// <summary>
    /// PrintAchievementsIfNeeded must run before ShowTeamStat, because ShowTeamStat reads whether
    /// the awards block is active to decide which lines to show. The close callback is stored last,
    /// which still works because the button lambda reads OnAfterBattleClosed only when clicked.
    /// </summary>
    public void ShowAfterCombatReport(Action callWhenClosed) {
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => {CloseButtonPressed();});

        tacticalHistory.Prepare();

        PrintAchievementsIfNeeded();

        // With more than one full record, the team tab is offered and opened first, and a
        // post-combat chat is requested for the last battle if it has a name. Otherwise the team
        // tab button is hidden and the general report is shown instead.
        if (CombatStatistics.FullRecordSize > 1) {
            teamStatButton.gameObject.SetActiveWithTest(true);
            ShowTeamStat();
            string lastBattleName = PhotonLauncher.Ref.GetLastBattleName();
            if (lastBattleName != string.Empty) {
                MainMenuGUI.Instance.ChatModule.RequestPostCombatChat(lastBattleName);
            }
        }
        else {
            teamStatButton.gameObject.SetActiveWithTest(false);
            PrintGeneralReport();
        }
        OnAfterBattleClosed = callWhenClosed;
    }

    /// <summary>
    /// Only writes a log message; no rank display happens here.
    /// </summary>
    public void NewRankAcquired() {
        Debug.Log("AfterCombatGUI got new rank acquired message, lets show it!");
    }


    /// <summary>
    /// Shows the compact team summary in teamInformationPreview, leaving the detail panel hidden.
    /// Several lines appear only under some conditions. Coop objectives are shown for mission logs,
    /// and helicopter frags for non-mission logs; both, and soldiers deployed, are shown only while
    /// the awards block is inactive.
    /// </summary>
    public void ShowTeamStat() {
        teamStatPanel.SetActiveWithTest(true);
        detailStatPanel.SetActiveWithTest(false);
        generalReportButton.Find("Image").gameObject.SetActive(false);
        squadReportButton.Find("Image").gameObject.SetActive(false);
        historyLogButton.Find("Image").gameObject.SetActive(false);
        teamStatButton.transform.Find("Image").gameObject.SetActiveWithTest(true);

        ClearChildren(teamInformationPreview);
        ParsedStats stats = new ParsedStats(CombatLog.GetLatestCombatResult());

        // False positive if not 1
        int ownTeam = PlayerData.CurrentTeam;
        // For a log from a historic campaign, the team comes from that campaign rather than from
        // the player's current team.
        if (CombatLog.IsLogFromHistoric())
            ownTeam = CombatLog.GetLastHistoricCampaign().team;
        // Any team other than 1 is treated as team 1's opponent. For example, ownTeam 2 gives
        // enemyTeam 1, and ownTeam 1 gives enemyTeam 2.
        int enemyTeam = ownTeam == 1 ? 2 : 1;

        // The highlights row is added only when the manager exists and reports at least one
        // highlight; its button requests the summary of the last group.
        if (Singleton<GeforceHighlightsManager>.Instance != null && Singleton<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount() > 0) {
            int currentHighlightCount = Singleton<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount();
            Debug.LogFormat("AfterCombatGUI.ShowTeamStat showing GeforceHighlights for {0}", currentHighlightCount);
            GameObject go = gfeHighlightsPrefab.Spawn(teamInformationPreview);
            go.transform.Find("Text").GetComponent<Text>().text = String.Format(Localization.Get("GFEHighlights.PostBattle"),currentHighlightCount);
            go.GetComponent<Button>().onClick.RemoveAllListeners();
            go.GetComponent<Button>().onClick.AddListener(() => { RequestHighlightSummary(); });
        }



        GameObject go2 = pointsEarnedPrefab.Spawn(teamInformationPreview);
        go2.transform.Find("Text").GetComponent<Text>().text = Localization.Get("Lobby.CombatReport.General.PointsEarned");
        // Points come straight from the combat log, not from ParsedStats.
        go2.transform.Find("Value").GetComponent<Text>().text = ""+CombatLog.GetLatestPointsEarned();

        if(!AwardsAndAchievementsRoot.activeSelf && CombatLog.IsLogFromMission())
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.CoopObjectivesDone"), stats.coopObjectives,teamInformationPreview);

        CreateTextLine(Localization.Get("Lobby.CombatReport.General.SortiesTotal"), stats.sortiesStarted, teamInformationPreview);

        if(!AwardsAndAchievementsRoot.activeSelf)
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldiersDeployed"), stats.soldierDeployed[0], teamInformationPreview);

        CreateTextLine(Localization.Get("Lobby.CombatReport.General.LZCaptured"), stats.captures, teamInformationPreview);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.VehicleFrags"), stats.vehicleFrags[enemyTeam], teamInformationPreview);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldierFrags"), stats.soldierFrags[enemyTeam], teamInformationPreview);

        if(!AwardsAndAchievementsRoot.activeSelf && !CombatLog.IsLogFromMission())
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.HelicopterFrags"), stats.helicopterFrags[enemyTeam], teamInformationPreview);



        // Reaching 50 or more enemy vehicle frags triggers the achievement check.
        // PrintGeneralReport runs the same check, so it can be called once from each tab.
        if (stats.vehicleFrags[enemyTeam] >= 50)
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.TANK_TORNADO);
    }

    private void RequestHighlightSummary() {
        Debug.LogFormat("AfterCombatGUI.RequestHighlightSummary requesting summary");
        Singleton<GeforceHighlightsManager>.Instance.RequestSummaryFromLastGroup();
    }

    /// <summary>
    /// Lists one row per event that GetTranslation can describe, in log order. Each row's name uses
    /// the event's index in the full array, so skipped events leave gaps. For example, rows
    /// CombatLog_0 and CombatLog_2 appear when event 1 has no translation.
    /// </summary>
    void PrintCombatLog() {
        teamStatPanel.SetActiveWithTest(false);
        detailStatPanel.SetActiveWithTest(true);
        ClearChildren(informationPanelRoot);
        generalReportButton.Find("Image").gameObject.SetActive(false);
        squadReportButton.Find("Image").gameObject.SetActive(false);
        historyLogButton.Find("Image").gameObject.SetActive(true);
        teamStatButton.transform.Find("Image").gameObject.SetActiveWithTest(false);
        CombatLog.Event[] events = CombatLog.GetLatestCombatResult().ToArray();
        for (int i = 0, c = events.Length; i < c; i++) {
            string translation = GetTranslation(events[i]);
            if (translation != string.Empty) {
                GameObject go = combatEventStringPrefab.Spawn(informationPanelRoot);
                string add = string.Empty + translation;
                go.transform.Find("Text").GetComponent<Text>().text = add;
                go.name = "CombatLog_" + i;
            }
        }
    }

    /// <summary>
    /// Maps an event to a localized line using a chain of type tests where the first match wins;
    /// moving a base type above its subtype would change which text is used. Unknown event types
    /// return an empty string, which PrintCombatLog skips.
    /// </summary>
    string GetTranslation(CombatLog.Event combatEvent) {
        if (combatEvent is CombatLog.SortieStart)
            return String.Format(Localization.Get("Lobby.CombatReport.Event.SortieStart"), Localization.Get("Helicopter.Name."+combatEvent.heli));

        if (combatEvent is CombatLog.SortieEnd)
            return Localization.Get("Lobby.CombatReport.Event.SortieEnd");

        if (combatEvent is CombatLog.Shotdown)
            return inflightTab + Localization.Get("Lobby.CombatReport.Event.Shotdown");

        if (combatEvent is CombatLog.Crash)
            return inflightTab + Localization.Get("Lobby.CombatReport.Event.Crash");

        if (combatEvent is CombatLog.ResupplyAtBase)
            return inflightTab + Localization.Get("Lobby.CombatReport.Event.ResupplyAtBase");

        if (combatEvent is CombatLog.SoldierDeployed) {
            CombatLog.SoldierDeployed ev = (CombatLog.SoldierDeployed) combatEvent;
            return inflightTab + String.Format(Localization.Get("Lobby.CombatReport.Event.SoldierDeployed"), Localization.Get("Lobby.CombatReport.Event.SoldierDeployed." + ev.type), ev.amount);
        }

        if (combatEvent is CombatLog.Capture)
            return inflightTab + Localization.Get("Lobby.CombatReport.Event.Capture");

        if (combatEvent is CombatLog.FragSoldier) {
            // An event counts as friendly when its team equals PlayerData.CurrentTeam. This check
            // does not apply the historic-campaign team override that the stat tabs use.
            bool me = PlayerData.CurrentTeam == ((CombatLog.FragSoldier) combatEvent).team;
            return inflightTab + (me ? Localization.Get("Lobby.CombatReport.Event.FragSoldierFriendly") : String.Format(Localization.Get("Lobby.CombatReport.Event.FragSoldier"), ((CombatLog.FragSoldier) combatEvent).amount));
        }

        if (combatEvent is CombatLog.FragAA) {
            bool me = PlayerData.CurrentTeam == ((CombatLog.FragAA) combatEvent).team;
            return inflightTab + (me ? Localization.Get("Lobby.CombatReport.Event.FragAAFriendly") : String.Format(Localization.Get("Lobby.CombatReport.Event.FragAA"), ((CombatLog.FragAA) combatEvent).amount));
        }

        if (combatEvent is CombatLog.FragVehicle) {
            bool me = PlayerData.CurrentTeam == ((CombatLog.FragVehicle) combatEvent).team;
            return inflightTab + (me ? Localization.Get("Lobby.CombatReport.Event.FragVehicleFriendly") : String.Format(Localization.Get("Lobby.CombatReport.Event.FragVehicle"), ((CombatLog.FragVehicle) combatEvent).amount));
        }

        if (combatEvent is CombatLog.FragHelicopter) {
            bool me = PlayerData.CurrentTeam == ((CombatLog.FragHelicopter) combatEvent).team;
            // The enemy helicopter line formats the event's model, not an amount.
            return inflightTab + (me ? Localization.Get("Lobby.CombatReport.Event.FragHelicopterFriendly") : String.Format(Localization.Get("Lobby.CombatReport.Event.FragHelicopter"), ((CombatLog.FragHelicopter) combatEvent).model));
        }

        if (combatEvent is CombatLog.FragByTroops)
            return inflightTab + Localization.Get("Lobby.CombatReport.Event.FragByTroops");

        return string.Empty;
    }

    /// <summary>
    /// Shows the full single-column report in informationPanelRoot. It uses the same team
    /// resolution as ShowTeamStat and the same optional highlights and points rows. It then adds
    /// one row per counter, with the rows for ParsedStats indexed by the resolved enemy team.
    /// </summary>
    void PrintGeneralReport() {
        teamStatPanel.SetActiveWithTest(false);
        detailStatPanel.SetActiveWithTest(true);
        generalReportButton.Find("Image").gameObject.SetActive(true);
        squadReportButton.Find("Image").gameObject.SetActive(false);
        historyLogButton.Find("Image").gameObject.SetActive(false);
        teamStatButton.transform.Find("Image").gameObject.SetActiveWithTest(false);
        ClearChildren(informationPanelRoot);
        ParsedStats stats = new ParsedStats(CombatLog.GetLatestCombatResult());

        // False positive if not 1
        int ownTeam = PlayerData.CurrentTeam;
        if (CombatLog.IsLogFromHistoric())
            ownTeam = CombatLog.GetLastHistoricCampaign().team;
        int enemyTeam = ownTeam == 1 ? 2 : 1;


        if (Singleton<GeforceHighlightsManager>.Instance != null && Singleton<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount() > 0) {
            int currentHighlightCount = Singleton<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount();
            GameObject go = gfeHighlightsPrefab.Spawn(informationPanelRoot);
            go.transform.Find("Text").GetComponent<Text>().text = string.Format(Localization.Get("GFEHighlights.PostBattle"), currentHighlightCount);
            go.GetComponent<Button>().onClick.RemoveAllListeners();
            go.GetComponent<Button>().onClick.AddListener(() => { RequestHighlightSummary(); });
        }

        GameObject go2 = pointsEarnedPrefab.Spawn(informationPanelRoot);
        go2.transform.Find("Text").GetComponent<Text>().text = Localization.Get("Lobby.CombatReport.General.PointsEarned");
        go2.transform.Find("Value").GetComponent<Text>().text = "" + CombatLog.GetLatestPointsEarned();

        if (CombatLog.IsLogFromMission())
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.CoopObjectivesDone"), stats.coopObjectives);

        CreateTextLine(Localization.Get("Lobby.CombatReport.General.SortiesTotal"), stats.sortiesStarted);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.ShotAmount"), stats.shotdowns);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.CrashAmount"), stats.crashes);
        // Integer arithmetic, then string concatenation. For example, 7 sorties with 1 crash and 1
        // shotdown give 100*2/7 = 28, then 100 - 28 = 72, shown as "72%". With zero sorties, "-"
        // is shown instead to avoid division by zero.
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.SavedPercent"), stats.sortiesStarted > 0 ? 100 - 100 * (stats.crashes + stats.shotdowns) / stats.sortiesStarted + "%" : "-");
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.SuppliesAmount"), stats.resupplies);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldiersDeployed"), stats.soldierDeployed[0]);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.ManpadsDeployed"), stats.soldierDeployed[1]);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.RPGDeployed"), stats.soldierDeployed[2]);
        // Integer division truncates: 6 logged gives 3, and 5 logged gives 2.
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.MortarsDeployed"), stats.soldierDeployed[3] / 2); //Мортиры повторяются
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.LZCaptured"), stats.captures);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.VehicleFrags"), stats.vehicleFrags[enemyTeam]);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldierFrags"), stats.soldierFrags[enemyTeam]);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.AAFrags"), stats.aaFrags[enemyTeam]);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.MortarAssist"), stats.mortarFragAssist);
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.HelicopterFrags"), stats.helicopterFrags[enemyTeam], null);
        // Friendly fire is the sum of the own-team entries of all four frag counters. For example,
        // 1 helicopter, 2 soldiers, 0 vehicles and 1 AA gives 4.
        CreateTextLine(Localization.Get("Lobby.CombatReport.General.FriendlyFireAmount"), stats.helicopterFrags[ownTeam] + stats.soldierFrags[ownTeam] + stats.vehicleFrags[ownTeam] + stats.aaFrags[ownTeam], null);

        if (stats.vehicleFrags[enemyTeam] >= 50)
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.TANK_TORNADO);
    }

    /// <summary>
    /// Fills the award (stripe) and achievement (medal) cells from the latest combat. When both
    /// lists are empty, it only hides the block and returns, leaving any earlier cells under the
    /// hidden roots. Otherwise it recycles the previous cells of each kind before spawning the new
    /// ones.
    /// </summary>
    void PrintAchievementsIfNeeded()
    {

        List<Int32> medals = CombatLog.GetLatestCombatMedals();
        List<Int32> stripes = CombatLog.GetLatestCombatStripes();

        Int32 prepareNumStripes = stripes.Count;
        Int32 prepareNumMedals = medals.Count;

        // True only when the combined count is zero or less, which means both lists are empty.
        if (0 >= prepareNumStripes + prepareNumMedals)
        {
            AwardsAndAchievementsRoot.SetActiveWithTest(false);
            return;
        }

        //Отчищение старого
        foreach (GameObject s in AwardsCells)
            s.Recycle();
        AwardsCells.Clear();

        for (Int32 i = 0; i < prepareNumStripes; i++)
        {
            GameObject currentStripe = AwardCellPrefab.Spawn(AwardsRoot);

            Int32 valorAward = stripes[i];

            var av = currentStripe.GetComponent<AwardView>();
            av.AwardID = valorAward;
            // Tooltips are parented to this GUI's transform rather than to the cell.
            av.Tooltip.Parent = this.transform;

            GameObjectExtensions.SetActiveWithTest(currentStripe, true);

            AwardsCells.Add(currentStripe);
        }


        foreach (GameObject s in AchievementsCells)
            s.Recycle();
        AchievementsCells.Clear();

        for (Int32 i = 0; i < prepareNumMedals; i++)
        {
            GameObject currentMedal = AchievementCellPrefab.Spawn(AchievementsRoot);

            Int32 valorAward = medals[i];

            var av = currentMedal.GetComponent<AwardView>();
            av.AwardID = valorAward;
            av.Tooltip.Parent = this.transform;

            GameObjectExtensions.SetActiveWithTest(currentMedal, true);

            AchievementsCells.Add(currentMedal);
        }

        // The block is activated only after every cell is in place; ShowTeamStat then sees it as
        // active.
        GameObjectExtensions.SetActiveWithTest(AwardsAndAchievementsRoot, true);
    }

    /// <summary>
    /// Shows a table with one column per helicopter model used so far. It uses
    /// PlayerData.CurrentTeam without the historic override. When no model was used, it returns
    /// after clearing the panel, leaving it empty.
    /// </summary>
    void PrintSquadReport() {
        teamStatPanel.SetActiveWithTest(false);
        detailStatPanel.SetActiveWithTest(true);
        generalReportButton.Find("Image").gameObject.SetActive(false);
        squadReportButton.Find("Image").gameObject.SetActive(true);
        historyLogButton.Find("Image").gameObject.SetActive(false);
        teamStatButton.transform.Find("Image").gameObject.SetActiveWithTest(false);

        ClearChildren(informationPanelRoot);

        int ownTeam = PlayerData.CurrentTeam;
        int enemyTeam = ownTeam == 1 ? 2 : 1;
        List<string> heliModels = CombatLog.GetHeliModelsUsedSoFar();

        if (heliModels.Count == 0)
            return;

        // The header holds at most three models, and missing ones get empty text. For example, two
        // models give the header (A, B, "").
        CreateHeader(heliModels[0], heliModels.Count > 1 ? heliModels[1] : string.Empty, heliModels.Count > 2 ? heliModels[2] : string.Empty);

        List<ParsedStats> stats = new List<ParsedStats>();
        foreach (string helicopterModelName in heliModels) {
            // Each column is tallied from the whole log, filtered to events with that model.
            stats.Add(new ParsedStats(CombatLog.GetLatestCombatResult(), helicopterModelName));
        }

        // Maps each localized label to its values in model order, so list index i belongs to
        // heliModels[i]. Two labels that localize to the same text would merge into one row.
        Dictionary<string, List<string>> stattable = new Dictionary<string, List<string>>();

        foreach (ParsedStats individual in stats) {
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.SortiesTotal"), individual.sortiesStarted);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.ShotAmount"), individual.shotdowns);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.CrashAmount"), individual.crashes);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.SavedPercent"), individual.sortiesStarted > 0 ? 100 - 100 * (individual.crashes + individual.shotdowns) / individual.sortiesStarted + "%" : "-");
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.SuppliesAmount"), individual.resupplies);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.SoldiersDeployed"), individual.soldierDeployed[0]);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.ManpadsDeployed"), individual.soldierDeployed[1]);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.RPGDeployed"), individual.soldierDeployed[2]);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.MortarsDeployed"), individual.soldierDeployed[3] / 2); //Мортиры повторяются
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.LZCaptured"), individual.captures);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.VehicleFrags"), individual.vehicleFrags[enemyTeam]);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.SoldierFrags"), individual.soldierFrags[enemyTeam]);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.AAFrags"), individual.aaFrags[enemyTeam]);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.MortarAssist"), individual.mortarFragAssist);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.HelicopterFrags"), individual.helicopterFrags[enemyTeam]);
            AddToStattable(stattable, Localization.Get("Lobby.CombatReport.General.FriendlyFireAmount"), individual.helicopterFrags[ownTeam] + individual.soldierFrags[ownTeam] + individual.vehicleFrags[ownTeam] + individual.aaFrags[ownTeam]);
        }

        foreach (KeyValuePair<string, List<string>> item in stattable) {
            // CreateSquadStat shows only the first three values of a row, matching the three
            // header columns.
            CreateSquadStat(item.Key, item.Value.ToArray());
        }
    }

    /// <summary>
    /// Converts the number to its string form so every cell in the table is text.
    /// </summary>
    void AddToStattable(Dictionary<string, List<string>> stattable, string stat, int val) {
        AddToStattable(stattable, stat, val.ToString());
    }

    /// <summary>
    /// Appends to an existing label's list, or starts one, so repeated labels keep the values from
    /// every model in order.
    /// </summary>
    void AddToStattable(Dictionary<string, List<string>> stattable, string stat, string val) {
        if (stattable.ContainsKey(stat))
            stattable[stat].Add(val);
        else
            stattable.Add(stat, new List<string> {val});
    }

    /// <summary>
    /// Zero or negative values produce no row.
    /// </summary>
    void CreateTextLineNotEmpty(string infotext, int val) {
        if(val> 0)
            CreateTextLine(infotext, val);
    }

    /// <summary>
    /// Leaving the root out, or passing null, puts the row under informationPanelRoot; a root is
    /// passed only to target the team summary preview.
    /// </summary>
    void CreateTextLine(string infotext, int val, Transform specificRoot = null) {
        CreateTextLine(infotext, val.ToString(), specificRoot);
    }

    /// <summary>
    /// Uses the default float ToString, so the number format follows the current culture.
    /// </summary>
    void CreateTextLine(string infotext, float val, Transform specificRoot = null) {
        CreateTextLine(infotext, val.ToString(), specificRoot);
    }

    /// <summary>
    /// The row prefab must have child objects named "Text" and "Value" with Text components; Find
    /// returns null otherwise and the access throws.
    /// </summary>
    void CreateTextLine(string infotext, string val, Transform specificRoot = null) {
        GameObject go = specificRoot == null ? statStringPrefab.Spawn(informationPanelRoot) : statStringPrefab.Spawn(specificRoot);
        go.transform.Find("Text").GetComponent<Text>().text = infotext;
        go.transform.Find("Value").GetComponent<Text>().text = val;
    }

    /// <summary>
    /// The header prefab must have children named Heli1, Heli2 and Heli3.
    /// </summary>
    void CreateHeader(string heli1, string heli2, string heli3) {
        GameObject go = headerPrefab.Spawn(informationPanelRoot);
        go.transform.Find("Heli1").GetComponent<Text>().text = heli1;
        go.transform.Find("Heli2").GetComponent<Text>().text = heli2;
        go.transform.Find("Heli3").GetComponent<Text>().text = heli3;
    }

    /// <summary>
    /// Needs at least one value; the lists built by AddToStattable always have one. A missing
    /// second or third value becomes an empty cell.
    /// </summary>
    void CreateSquadStat(string infotext, string[] values) {
        CreateSquadStat(infotext, values[0], values.Length > 1 ? values[1] : string.Empty, values.Length > 2 ? values[2] : string.Empty);
    }

    /// <summary>
    /// The squad row prefab must have children named Text, Value1, Value2 and Value3.
    /// </summary>
    void CreateSquadStat(string infotext, string val1, string val2, string val3) {
        GameObject go = squadStatPrefab.Spawn(informationPanelRoot);
        go.transform.Find("Text").GetComponent<Text>().text = infotext;
        go.transform.Find("Value1").GetComponent<Text>().text = val1;
        go.transform.Find("Value2").GetComponent<Text>().text = val2;
        go.transform.Find("Value3").GetComponent<Text>().text = val3;
    }


    /// <summary>
    /// Walks from the last child to the first. Destroy takes effect after the current frame's
    /// update, so childCount stays the same during the loop, and the spawned rows are destroyed
    /// rather than recycled.
    /// </summary>
    void ClearChildren(Transform from) {
        for (int i = from.childCount - 1; i >= 0; i--) {
            Destroy(from.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Runs whatever callback ShowAfterCombatReport stored.
    /// </summary>
    void CloseButtonPressed() {
        OnAfterBattleClosed();
    }
}
