/*
 * Builds the post-battle report window from the latest combat log. ShowAfterCombatReport fills the
 * awards block, opens either the team summary or the general report, and stores the close
 * callback. The four tab buttons, bound in OnEnable, switch between a team summary, a general
 * report, a per-helicopter squad table and an event history, and each view rebuilds its panel from
 * scratch. Every numeric view gets its totals from the nested ParsedStats tally, which walks the
 * event queue once and counts events by type, optionally for a single helicopter model.
 * PrintAchievementsIfNeeded must run before ShowTeamStat, because the summary drops some lines
 * while the awards block is visible.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.BattleReport
{
    /// <summary>
    /// Every serialized reference must be assigned, and each tab must have a child named Image. The
    /// view methods call Find on tab and prefab children and use the result directly, so a missing
    /// child throws.
    /// </summary>
    public class AfterCombatGUI : MonoBehaviour
    {
        /// <summary>
        /// This is the tab for the team summary. Unlike the other three tabs it is a Button rather
        /// than a Transform, so its Image child is reached through its transform.
        /// </summary>
        public Button teamStatButton;
        /// <summary>
        /// teamStatPanel and detailStatPanel are toggled as a pair. The team summary shows only the
        /// first, and the other three views show only the second.
        /// </summary>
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
        private GameObject AwardsAndAchievementsRoot;
        /// <summary>
        /// Shown only when the battle produced stripes or medals. Its active state also decides
        /// which lines the team summary leaves out.
        /// </summary>
        [Header("Блок ячеек наград")]
        [SerializeField]
        private Transform AwardsRoot;
        /// <summary>
        /// Receives one cell per stripe id from the latest combat.
        /// </summary>
        [Header("Заготовка ячейки награды")]
        [SerializeField]
        private GameObject AwardCellPrefab;
        [Header("Заготовка ячейки достижения")]
        [SerializeField]
        private Transform AchievementsRoot;
        /// <summary>
        /// Receives one cell per medal id from the latest combat.
        /// </summary>
        [Header("Заготовка ячейки достижения")]
        [SerializeField]
        private GameObject AchievementCellPrefab;
        [Header("Кнопка Закрыть")]
        public Button closeButton;
        /// <summary>
        /// Starts as an empty delegate, so invoking it before any report is shown does nothing.
        /// ShowAfterCombatReport replaces it with the caller's callback.
        /// </summary>
        private Action OnAfterBattleClosed = delegate
        {
        };
        /// <summary>
        /// Cells spawned for the current report. They are kept so the next report with awards can
        /// recycle them before spawning new ones.
        /// </summary>
        private List<GameObject> AwardsCells = new List<GameObject>();
        private List<GameObject> AchievementsCells = new List<GameObject>();
        /// <summary>
        /// Holds whichever instance was enabled most recently; it is not cleared when the component
        /// is disabled.
        /// </summary>
        public static AfterCombatGUI Instance;
        /// <summary>
        /// Prefix for every history line except sortie start and end, so the events inside a sortie
        /// read as indented under it.
        /// </summary>
        private string inflightTab = "--- ";

        /// <summary>
        /// Listeners are removed before each one is added, so every tab stays bound to exactly one
        /// handler however often the window is enabled.
        /// </summary>
        private void OnEnable()
        {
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
        /// Unbinds the three Transform tabs; the team tab keeps its handler until the next OnEnable
        /// clears it. When the main menu exists, its chat module is asked for the post-combat drop.
        /// </summary>
        private void OnDisable()
        {
            generalReportButton.GetComponent<Button>().onClick.RemoveListener(PrintGeneralReport);
            squadReportButton.GetComponent<Button>().onClick.RemoveListener(PrintSquadReport);
            historyLogButton.GetComponent<Button>().onClick.RemoveListener(PrintCombatLog);
            if (MainMenuGUI.Instance != null)
                MainMenuGUI.Instance.ChatModule.RequestPostCombatDrop();
        }

        /// <summary>
        /// Entry point for each battle's report. callWhenClosed is later invoked directly by the
        /// close button, so it must not be null.
        /// </summary>
        public void ShowAfterCombatReport(Action callWhenClosed)
        {
            closeButton.onClick.RemoveAllListeners();
            // The lambda reads OnAfterBattleClosed at click time, so assigning the callback at the
            // end of this method still takes effect.
            closeButton.onClick.AddListener(() => CloseButtonPressed());
            tacticalHistory.Prepare();
            // Runs before ShowTeamStat, because that method reads
            // AwardsAndAchievementsRoot.activeSelf to decide which lines to drop.
            PrintAchievementsIfNeeded();
            // A full record with more than one entry opens the team summary and, if the launcher
            // gives a non-empty last battle name, requests the post-combat chat. Otherwise the
            // team tab is hidden and the general report opens.
            if (CombatStatistics.FullRecordSize > 1)
            {
                teamStatButton.gameObject.SetActive(true);
                ShowTeamStat();
                string lastBattleName = JEMSingletonBehaviour<Photon.PhotonLauncher>.Instance.GetLastBattleName();
                if (lastBattleName != "" && 
                    null != MainMenuGUI.Instance)
                {
                    MainMenuGUI.Instance.ChatModule.RequestPostCombatChat(lastBattleName);
                }
            }
            else
            {
                teamStatButton.gameObject.SetActive(false);
                PrintGeneralReport();
            }
            OnAfterBattleClosed = callWhenClosed;
        }

        /// <summary>
        /// Only writes a log message; no rank display is built here.
        /// </summary>
        public void NewRankAcquired()
        {
            Debug.Log("AfterCombatGUI got new rank acquired message, lets show it!");
        }

        /// <summary>
        /// Team summary view: it marks only the team tab, rebuilds teamInformationPreview and lists
        /// a short set of totals parsed from the whole log with no helicopter filter.
        /// </summary>
        public void ShowTeamStat()
        {
            teamStatPanel.SetActive(true);
            detailStatPanel.SetActive(false);
            generalReportButton.Find("Image").gameObject.SetActive(false);
            squadReportButton.Find("Image").gameObject.SetActive(false);
            historyLogButton.Find("Image").gameObject.SetActive(false);
            teamStatButton.transform.Find("Image").gameObject.SetActive(true);
            ClearChildren(teamInformationPreview);
            ParsedStats parsedStats = new ParsedStats(CombatLog.GetLatestCombatResult());
            // In a historic campaign, our side comes from the campaign record instead of the
            // player's current team.
            EnhancedNationTeam ourTeam = PlayerData.CurrentTeam;
            if (CombatLog.IsLogFromHistoric())
                ourTeam = (EnhancedNationTeam)CombatLog.GetLastHistoricCampaign().team;
            // Only TeamA maps to TeamB; any other value maps to TeamA. For example, ourTeam TeamB
            // gives otherTeam TeamA. Both values, cast to int, index the three-slot frag arrays.
            EnhancedNationTeam otherTeam = ourTeam == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
            // The highlights button is added only when the manager exists and its count is above
            // zero. That count is formatted into the localized label.
            if (JEMSingletonBehaviour<GeforceHighlightsManager>.Instance != null && JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount() > 0)
            {
                int currentHighlightAmount = JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount();
                Debug.LogFormat("AfterCombatGUI.ShowTeamStat showing GeforceHighlights for {0}", currentHighlightAmount);
                GameObject highlightsButton = gfeHighlightsPrefab.Spawn(teamInformationPreview);
                highlightsButton.transform.Find("Text").GetComponent<Text>().text = string.Format(Localization.Get("GFEHighlights.PostBattle"), currentHighlightAmount);
                highlightsButton.GetComponent<Button>().onClick.RemoveAllListeners();
                highlightsButton.GetComponent<Button>().onClick.AddListener(() => RequestHighlightSummary());
            }
            GameObject pointsLine = pointsEarnedPrefab.Spawn(teamInformationPreview);
            pointsLine.transform.Find("Text").GetComponent<Text>().text = Localization.Get("Lobby.CombatReport.General.PointsEarned");
            // string.Concat with a single argument just turns the points total into text.
            pointsLine.transform.Find("Value").GetComponent<Text>().text = string.Concat(CombatLog.GetLatestPointsEarned());
            // Coop objectives need a mission log and a hidden awards block. Soldiers deployed and
            // helicopter frags are also dropped while the awards block is visible, and helicopter
            // frags are dropped for mission logs too.
            if (!AwardsAndAchievementsRoot.activeSelf && CombatLog.IsLogFromMission())
                CreateTextLine(Localization.Get("Lobby.CombatReport.General.CoopObjectivesDone"), parsedStats.coopObjectives, teamInformationPreview);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SortiesTotal"), parsedStats.sortiesStarted, teamInformationPreview);
            if (!AwardsAndAchievementsRoot.activeSelf)
                CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldiersDeployed"), parsedStats.soldierDeployed[0], teamInformationPreview);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.LZCaptured"), parsedStats.captures, teamInformationPreview);
            // Frag lines read the opposing team's slot, which counts enemy units destroyed. The
            // own-team slots are used for friendly fire in the other reports.
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.VehicleFrags"), parsedStats.vehicleFrags[(int)otherTeam], teamInformationPreview);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldierFrags"), parsedStats.soldierFrags[(int)otherTeam], teamInformationPreview);
            if (!AwardsAndAchievementsRoot.activeSelf && !CombatLog.IsLogFromMission())
                CreateTextLine(Localization.Get("Lobby.CombatReport.General.HelicopterFrags"), parsedStats.helicopterFrags[(int)otherTeam], teamInformationPreview);
            // Fifty or more enemy vehicle frags request the TANK_TORNADO achievement. The same
            // check runs in PrintGeneralReport, so one report can request it more than once.
            if (parsedStats.vehicleFrags[(int)otherTeam] >= 50)
                JEMSingletonBehaviour<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.TANK_TORNADO);
        }

        /// <summary>
        /// Bound to the highlights button in both summary views; it hands the request to the
        /// highlights manager.
        /// </summary>
        private void RequestHighlightSummary()
        {
            Debug.LogFormat("AfterCombatGUI.RequestHighlightSummary requesting summary");
            JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.RequestSummaryFromLastGroup();
        }

        /// <summary>
        /// History view: one line per event the translator recognises, in queue order. Events that
        /// translate to an empty string get no line.
        /// </summary>
        private void PrintCombatLog()
        {
            teamStatPanel.SetActive(false);
            detailStatPanel.SetActive(true);
            ClearChildren(informationPanelRoot);
            generalReportButton.Find("Image").gameObject.SetActive(false);
            squadReportButton.Find("Image").gameObject.SetActive(false);
            historyLogButton.Find("Image").gameObject.SetActive(true);
            teamStatButton.transform.Find("Image").gameObject.SetActive(false);
            // ToArray copies the queue, so the log is read without dequeuing and stays available
            // to the other views.
            CombatLog.Event[] events = CombatLog.GetLatestCombatResult().ToArray();
            for (int index = 0, length = events.Length; index < length; index++)
            {
                string translation = GetTranslation(events[index]);
                if (translation != "")
                {
                    GameObject eventLine = combatEventStringPrefab.Spawn(informationPanelRoot);
                    eventLine.transform.Find("Text").GetComponent<Text>().text = translation ?? "";
                    // Lines are named by their event index, so skipped events leave gaps. For
                    // example, CombatLog_0 is followed by CombatLog_2 when event 1 had no text.
                    eventLine.name = "CombatLog_" + index;
                }
            }
        }

        /// <summary>
        /// Maps one event to a localized line. Frag events compare the event's team with
        /// PlayerData.CurrentTeam: a match gives the fixed friendly-fire text, and otherwise the
        /// amount is formatted in. Event types with no branch here, such as CooperativeTaskDone or
        /// MortarFragSupply, return an empty string.
        /// </summary>
        private string GetTranslation(CombatLog.Event combatEvent)
        {
            if (combatEvent is CombatLog.SortieStart)
                return string.Format(Localization.Get("Lobby.CombatReport.Event.SortieStart"), Localization.Get("Helicopter.Name." + combatEvent.heli));
            if (combatEvent is CombatLog.SortieEnd)
                return Localization.Get("Lobby.CombatReport.Event.SortieEnd");
            if (combatEvent is CombatLog.Shotdown)
                return inflightTab + Localization.Get("Lobby.CombatReport.Event.Shotdown");
            if (combatEvent is CombatLog.Crash)
                return inflightTab + Localization.Get("Lobby.CombatReport.Event.Crash");
            if (combatEvent is CombatLog.ResupplyAtBase)
                return inflightTab + Localization.Get("Lobby.CombatReport.Event.ResupplyAtBase");
            switch (combatEvent)
            {
                case CombatLog.SoldierDeployed soldierDeployed:
                    // The soldier type selects the sub-key, so type 1 reads the key ending in .1.
                    // The amount fills the second placeholder of the main text.
                    return inflightTab + string.Format(Localization.Get("Lobby.CombatReport.Event.SoldierDeployed"), Localization.Get("Lobby.CombatReport.Event.SoldierDeployed." + soldierDeployed.type), soldierDeployed.amount);
                default:
                    if (combatEvent is CombatLog.Capture)
                        return inflightTab + Localization.Get("Lobby.CombatReport.Event.Capture");
                    if (combatEvent is CombatLog.FragSoldier)
                    {
                        bool isFriendly = PlayerData.CurrentTeam == ((CombatLog.FragSoldier)combatEvent).team;
                        return inflightTab + (isFriendly ? Localization.Get("Lobby.CombatReport.Event.FragSoldierFriendly") : string.Format(Localization.Get("Lobby.CombatReport.Event.FragSoldier"), ((CombatLog.FragSoldier)combatEvent).amount));
                    }
                    if (combatEvent is CombatLog.FragAA)
                    {
                        bool isFriendly = PlayerData.CurrentTeam == ((CombatLog.FragAA)combatEvent).team;
                        return inflightTab + (isFriendly ? Localization.Get("Lobby.CombatReport.Event.FragAAFriendly") : string.Format(Localization.Get("Lobby.CombatReport.Event.FragAA"), ((CombatLog.FragAA)combatEvent).amount));
                    }
                    else if (combatEvent is CombatLog.FragVehicle)
                    {
                        bool isFriendly = PlayerData.CurrentTeam == ((CombatLog.FragVehicle)combatEvent).team;
                        return inflightTab + (isFriendly ? Localization.Get("Lobby.CombatReport.Event.FragVehicleFriendly") : string.Format(Localization.Get("Lobby.CombatReport.Event.FragVehicle"), ((CombatLog.FragVehicle)combatEvent).amount));
                    }
                    else if (combatEvent is CombatLog.FragHelicopter)
                    {
                        bool isFriendly = PlayerData.CurrentTeam == ((CombatLog.FragHelicopter)combatEvent).team;
                        // Unlike the other frag lines, the enemy helicopter line shows the model
                        // instead of an amount.
                        return inflightTab + (isFriendly ? Localization.Get("Lobby.CombatReport.Event.FragHelicopterFriendly") : string.Format(Localization.Get("Lobby.CombatReport.Event.FragHelicopter"), ((CombatLog.FragHelicopter)combatEvent).model));
                    }
                    if (combatEvent is CombatLog.FragByTroops)
                        return inflightTab + Localization.Get("Lobby.CombatReport.Event.FragByTroops");
                    return "";
            }
        }

        /// <summary>
        /// Full totals for the whole log, shown in detailStatPanel. Every line is always listed,
        /// except coop objectives, which need a mission log.
        /// </summary>
        private void PrintGeneralReport()
        {
            teamStatPanel.SetActive(false);
            detailStatPanel.SetActive(true);
            generalReportButton.Find("Image").gameObject.SetActive(true);
            squadReportButton.Find("Image").gameObject.SetActive(false);
            historyLogButton.Find("Image").gameObject.SetActive(false);
            teamStatButton.transform.Find("Image").gameObject.SetActive(false);
            ClearChildren(informationPanelRoot);
            ParsedStats parsedStats = new ParsedStats(CombatLog.GetLatestCombatResult());
            EnhancedNationTeam ourTeam = PlayerData.CurrentTeam;
            if (CombatLog.IsLogFromHistoric())
                ourTeam = (EnhancedNationTeam)CombatLog.GetLastHistoricCampaign().team;
            EnhancedNationTeam otherTeam = ourTeam == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
            if (JEMSingletonBehaviour<GeforceHighlightsManager>.Instance != null && JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount() > 0)
            {
                int currentHighlightAmount = JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.GetCurrentHighlightAmount();
                GameObject highlightsButton = gfeHighlightsPrefab.Spawn(informationPanelRoot);
                highlightsButton.transform.Find("Text").GetComponent<Text>().text = string.Format(Localization.Get("GFEHighlights.PostBattle"), currentHighlightAmount);
                highlightsButton.GetComponent<Button>().onClick.RemoveAllListeners();
                highlightsButton.GetComponent<Button>().onClick.AddListener(() => RequestHighlightSummary());
            }
            GameObject pointsLine = pointsEarnedPrefab.Spawn(informationPanelRoot);
            pointsLine.transform.Find("Text").GetComponent<Text>().text = Localization.Get("Lobby.CombatReport.General.PointsEarned");
            pointsLine.transform.Find("Value").GetComponent<Text>().text = string.Concat(CombatLog.GetLatestPointsEarned());
            if (CombatLog.IsLogFromMission())
                CreateTextLine(Localization.Get("Lobby.CombatReport.General.CoopObjectivesDone"), parsedStats.coopObjectives);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SortiesTotal"), parsedStats.sortiesStarted);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.ShotAmount"), parsedStats.shotdowns);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.CrashAmount"), parsedStats.crashes);
            // Share of sorties that ended without a crash or shotdown, in integer math. For
            // example, 3 sorties with 1 loss give 100 - 100*1/3 = 100 - 33 = 67%. Math.Max turns
            // zero sorties into a divisor of 1.
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SavedPercent"), 100 - 100 * (parsedStats.crashes + parsedStats.shotdowns) / Math.Max(1, parsedStats.sortiesStarted) + "%");
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SuppliesAmount"), parsedStats.resupplies);
            // Slots 0 to 3 of soldierDeployed feed these four labels in order.
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldiersDeployed"), parsedStats.soldierDeployed[0]);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.ManpadsDeployed"), parsedStats.soldierDeployed[1]);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.RPGDeployed"), parsedStats.soldierDeployed[2]);
            // The mortar count is halved with integer division, so 5 becomes 2.
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.MortarsDeployed"), parsedStats.soldierDeployed[3] / 2);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.LZCaptured"), parsedStats.captures);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.VehicleFrags"), parsedStats.vehicleFrags[(int)otherTeam]);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.SoldierFrags"), parsedStats.soldierFrags[(int)otherTeam]);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.AAFrags"), parsedStats.aaFrags[(int)otherTeam]);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.MortarAssist"), parsedStats.mortarFragAssist);
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.HelicopterFrags"), parsedStats.helicopterFrags[(int)otherTeam]);
            // Friendly fire adds up the own-team slot of all four frag arrays.
            CreateTextLine(Localization.Get("Lobby.CombatReport.General.FriendlyFireAmount"), parsedStats.helicopterFrags[(int)ourTeam] + parsedStats.soldierFrags[(int)ourTeam] + parsedStats.vehicleFrags[(int)ourTeam] + parsedStats.aaFrags[(int)ourTeam]);
            if (parsedStats.vehicleFrags[(int)otherTeam] >= 50)
                JEMSingletonBehaviour<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.TANK_TORNADO);
        }

        /// <summary>
        /// Stripes become award cells and medals become achievement cells. Old cells are recycled
        /// and replaced only when at least one list is non-empty. With neither, the root is just
        /// hidden and earlier cells stay under it.
        /// </summary>
        private void PrintAchievementsIfNeeded()
        {
            List<int> combatMedals = CombatLog.GetLatestCombatMedals();
            List<int> combatStripes = CombatLog.GetLatestCombatStripes();
            int awardsCount = combatStripes.Count;
            int achievementsCount = combatMedals.Count;
            if (0 < awardsCount + achievementsCount)
            {
                foreach (GameObject go in AwardsCells)
                    go.Recycle();
                AwardsCells.Clear();
                for (int i = 0; i < awardsCount; i++)
                {
                    GameObject newCell = AwardCellPrefab.Spawn(AwardsRoot);
                    int awardID = combatStripes[i];
                    // The cell receives its id through AwardView and is activated explicitly after
                    // it is spawned.
                    newCell.GetComponent<AwardView>().AwardID = awardID;
                    newCell.SetActive(true);
                    AwardsCells.Add(newCell);
                }
                foreach (GameObject go in AchievementsCells)
                    go.Recycle();
                AchievementsCells.Clear();
                for (int i = 0; i < achievementsCount; i++)
                {
                    GameObject newCell = AchievementCellPrefab.Spawn(AchievementsRoot);
                    int awardID = combatMedals[i];
                    newCell.GetComponent<AwardView>().AwardID = awardID;
                    newCell.SetActive(true);
                    AchievementsCells.Add(newCell);
                }
                AwardsAndAchievementsRoot.SetActive(true);
            }
            else
                AwardsAndAchievementsRoot.SetActive(false);
        }

        /// <summary>
        /// Per-helicopter table: one column per model found in the log, up to three, and one row
        /// per stat label.
        /// </summary>
        private void PrintSquadReport()
        {
            // Enable correct panel
            teamStatPanel.SetActive(false);
            detailStatPanel.SetActive(true);
            // Set correct button
            generalReportButton.Find("Image").gameObject.SetActive(false);
            squadReportButton.Find("Image").gameObject.SetActive(true);
            historyLogButton.Find("Image").gameObject.SetActive(false);
            teamStatButton.transform.Find("Image").gameObject.SetActive(false);
            // Print data
            ClearChildren(informationPanelRoot);
            // Here our team is always the player's current team; there is no historic-campaign
            // override.
            EnhancedNationTeam ourTeam = PlayerData.CurrentTeam;
            EnhancedNationTeam otherTeam = ourTeam == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
            // Find out helicopters that are in the list
            List<string> heliModels = CombatLog.GetHeliModelsUsedSoFar();
            // An empty model list leaves the panel cleared, with no header.
            if (heliModels.Count == 0)
                return; //No log means there was no combat, no reason to print the report
            // The header shows the first three models; a missing model becomes an empty cell.
            CreateHeader(heliModels[0], heliModels.Count > 1 ? heliModels[1] : "", heliModels.Count > 2 ? heliModels[2] : "");
            // For each helicopter model, collect stats
            List<ParsedStats> squadStats = new List<ParsedStats>();
            foreach (string heliModel in heliModels)
            {
                // Each model gets its own pass over the full log, keeping only events whose heli
                // matches it.
                squadStats.Add(new ParsedStats(CombatLog.GetLatestCombatResult(), heliModel));
            }
            // Prestructurize stats
            Dictionary<string, List<string>> squadStatTable = new Dictionary<string, List<string>>();
            // Rows are keyed by localized label text, so each label's list collects one value per
            // model, in heliModels order.
            foreach (ParsedStats stats in squadStats)
            {
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.SortiesTotal"), stats.sortiesStarted);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.ShotAmount"), stats.shotdowns);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.CrashAmount"), stats.crashes);
                // Same saved-percent formula as the general report. For example, 2 sorties with 1
                // crash give 100 - 100*1/2 = 50%.
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.SavedPercent"), 100 - 100 * (stats.crashes + stats.shotdowns) / stats.sortiesStarted + "%");
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.SuppliesAmount"), stats.resupplies);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.SoldiersDeployed"), stats.soldierDeployed[0]);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.ManpadsDeployed"), stats.soldierDeployed[1]);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.RPGDeployed"), stats.soldierDeployed[2]);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.MortarsDeployed"), stats.soldierDeployed[3] / 2);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.LZCaptured"), stats.captures);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.VehicleFrags"), stats.vehicleFrags[(int)otherTeam]);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.SoldierFrags"), stats.soldierFrags[(int)otherTeam]);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.AAFrags"), stats.aaFrags[(int)otherTeam]);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.MortarAssist"), stats.mortarFragAssist);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.HelicopterFrags"), stats.helicopterFrags[(int)otherTeam]);
                AddToStattable(squadStatTable, Localization.Get("Lobby.CombatReport.General.FriendlyFireAmount"), stats.helicopterFrags[(int)ourTeam] + stats.soldierFrags[(int)ourTeam] + stats.vehicleFrags[(int)ourTeam] + stats.aaFrags[(int)ourTeam]);
            }
            // Each row's values go to CreateSquadStat, which shows at most the first three.
            foreach (KeyValuePair<string, List<string>> kvp in squadStatTable)
            {
                CreateSquadStat(kvp.Key, kvp.Value.ToArray());
            }
        }

        private void AddToStattable(Dictionary<string, List<string>> stattable, string stat, int val)
        {
            AddToStattable(stattable, stat, val.ToString());
        }

        /// <summary>
        /// Appends val to the list under stat and creates the list the first time a label appears.
        /// </summary>
        private void AddToStattable(Dictionary<string, List<string>> stattable, string stat, string val)
        {
            if (stattable.ContainsKey(stat))
                stattable[stat].Add(val);
            else
                stattable.Add(stat, new List<string>() { val });
        }

        /// <summary>
        /// Adds the line only when the value is above zero; zero and negative counts produce no
        /// line.
        /// </summary>
        private void CreateTextLineNotEmpty(string infotext, int val)
        {
            if (val > 0)
                CreateTextLine(infotext, val);
        }

        /// <summary>
        /// The int and float overloads format with ToString and pass the text to the string
        /// overload.
        /// </summary>
        private void CreateTextLine(string infotext, int val, Transform specificRoot = null)
        {
            CreateTextLine(infotext, val.ToString(), specificRoot);
        }

        private void CreateTextLine(string infotext, float val, Transform specificRoot = null)
        {
            CreateTextLine(infotext, val.ToString(), specificRoot);
        }

        /// <summary>
        /// A null root sends the line to informationPanelRoot; the team summary passes
        /// teamInformationPreview instead.
        /// </summary>
        private void CreateTextLine(string infotext, string val, Transform specificRoot = null)
        {
            GameObject newLine = specificRoot == null ? statStringPrefab.Spawn(informationPanelRoot) : statStringPrefab.Spawn(specificRoot);
            newLine.transform.Find("Text").GetComponent<Text>().text = infotext;
            newLine.transform.Find("Value").GetComponent<Text>().text = val;
        }

        private void CreateHeader(string heli1, string heli2, string heli3)
        {
            GameObject newString = headerPrefab.Spawn(informationPanelRoot);
            newString.transform.Find("Heli1").GetComponent<Text>().text = heli1;
            newString.transform.Find("Heli2").GetComponent<Text>().text = heli2;
            newString.transform.Find("Heli3").GetComponent<Text>().text = heli3;
        }

        /// <summary>
        /// values needs at least one entry; with fewer than three, the empty columns get empty
        /// strings, and entries after the third are ignored.
        /// </summary>
        private void CreateSquadStat(string infotext, string[] values)
        {
            CreateSquadStat(infotext, values[0], values.Length > 1 ? values[1] : "", values.Length > 2 ? values[2] : "");
        }

        private void CreateSquadStat(string infotext, string val1, string val2, string val3)
        {
            GameObject newString = squadStatPrefab.Spawn(informationPanelRoot);
            newString.transform.Find("Text").GetComponent<Text>().text = infotext;
            newString.transform.Find("Value1").GetComponent<Text>().text = val1;
            newString.transform.Find("Value2").GetComponent<Text>().text = val2;
            newString.transform.Find("Value3").GetComponent<Text>().text = val3;
        }

        /// <summary>
        /// Walks children from last to first and destroys each. Unity defers Destroy to the end of
        /// the frame, so the old lines disappear along with the frame in which the new ones are
        /// added.
        /// </summary>
        private void ClearChildren(Transform from)
        {
            for (int i = from.childCount - 1; i >= 0; i--)
                Destroy(from.GetChild(i).gameObject);
        }

        /// <summary>
        /// Invokes whichever callback the latest ShowAfterCombatReport call stored.
        /// </summary>
        private void CloseButtonPressed()
        {
            OnAfterBattleClosed();
        }

        /// <summary>
        /// Class that holds parsed data from combat log to simplify referral to relevant stats
        /// </summary>
        private class ParsedStats
        {
            /// <summary>
            /// Event counters: each matching event adds one.
            /// </summary>
            public int sortiesStarted;
            public int shotdowns;
            public int crashes;
            /// <summary>
            /// Frag arrays have three slots, indexed by the event's team cast to int.
            /// soldierDeployed has four slots, indexed by soldier type. A value outside those
            /// ranges throws on indexing.
            /// </summary>
            public int[] helicopterFrags = new int[3];
            public int[] vehicleFrags = new int[3];
            public int[] soldierFrags = new int[3];
            public int[] aaFrags = new int[3];
            public int[] soldierDeployed = new int[4];
            public int mortarFragAssist;
            public int captures;
            public int resupplies;
            public int coopObjectives;

            /// <summary>
            /// An empty forHelimodel counts every event; otherwise, events whose heli differs are
            /// skipped. The queue is copied with ToArray, so it stays intact for the other views.
            /// </summary>
            public ParsedStats(Queue<CombatLog.Event> combatLog, string forHelimodel = "")
            {
                CombatLog.Event[] events = combatLog.ToArray();
                for (int index = 0, length = events.Length; index < length; ++index)
                {
                    if (forHelimodel != "" && events[index].heli != forHelimodel) continue;
                    switch (events[index])
                    {
                        case CombatLog.CooperativeTaskDone _:
                            coopObjectives++;
                            break;
                        case CombatLog.SortieStart _:
                            sortiesStarted++;
                            break;
                        case CombatLog.Shotdown _:
                            shotdowns++;
                            break;
                        case CombatLog.Crash _:
                            crashes++;
                            break;
                        case CombatLog.SoldierDeployed soldierDeployed:
                            // Deployments and soldier, AA and vehicle frags add the event's amount
                            // rather than one.
                            this.soldierDeployed[soldierDeployed.type] += soldierDeployed.amount;
                            break;
                        case CombatLog.ResupplyAtBase _:
                            resupplies++;
                            break;
                        case CombatLog.MortarFragSupply _:
                            mortarFragAssist++;
                            break;
                        case CombatLog.Capture _:
                            captures++;
                            break;
                        case CombatLog.FragSoldier fragSoldier:
                            soldierFrags[(int)fragSoldier.team] += fragSoldier.amount;
                            break;
                        case CombatLog.FragAA fragAA:
                            aaFrags[(int)fragAA.team] += fragAA.amount;
                            break;
                        case CombatLog.FragVehicle fragVehicle:
                            vehicleFrags[(int)fragVehicle.team] += fragVehicle.amount;
                            break;
                        case CombatLog.FragHelicopter fragHelicopter:
                            // Helicopter frags add exactly one per event, whatever else the event
                            // carries.
                            helicopterFrags[(int)fragHelicopter.team]++;
                            break;
                    }
                }
            }
        }
    }
}
