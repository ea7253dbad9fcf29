/*
 * Builds the after-action report panel from the latest combat log and shows it. ShowReport reads
 * CombatLog and parses its events into per-helicopter and total statistics with
 * EnhancedGUIBattleReportParsedStats. It writes them into result cells that have three helicopter
 * slots and a total column, computes survival ratings, and rebuilds the list of stripes and medals
 * earned. OnAwake wires the close button and hides the panel, and OnEnable opens the report by
 * itself whenever the combat log says it is unread.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JEM.Unity.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIBattleReport : JEMSingletonBehaviour<EnhancedGUIBattleReport>
    {
        public UIFadeAnimation reportPanel;
        public Button reportCloseButton;

        [Space]
        [SerializeField]
        private Awards awards;

        [Space]
        public TextMeshProUGUI headerText;

        [Space]
        public EnhancedGUIBattleResultCell pointsEarned;
        public EnhancedGUIBattleResultCell objectivesDone;

        [Space]
        public EnhancedGUIBattleResultCell helicopterIcons;
        public EnhancedGUIBattleResultCell helicopterNames;

        [Space]
        public EnhancedGUIBattleResultCell sorties;
        public EnhancedGUIBattleResultCell deaths;
        public EnhancedGUIBattleResultCell crashes;
        public EnhancedGUIBattleResultCell survivalRating;

        [Space]
        public EnhancedGUIBattleResultCell soldiers;
        public EnhancedGUIBattleResultCell resupliesMade;
        public EnhancedGUIBattleResultCell manpadsDeployed;
        public EnhancedGUIBattleResultCell rpgsDeployed;
        public EnhancedGUIBattleResultCell mortarsDeployed;
        
        [Space]
        public EnhancedGUIBattleResultCell captureLandingZones;

        [Space]
        public EnhancedGUIBattleResultCell helicoptersDestroyted;
        public EnhancedGUIBattleResultCell groundVehiclesDestroyed;
        public EnhancedGUIBattleResultCell soldiersKilled;
        public EnhancedGUIBattleResultCell aaUnitsDestroyed;
        public EnhancedGUIBattleResultCell mortarAssist;

        [Space]
        public EnhancedGUIBattleResultCell friendlyFireOccurences;

        [Space]
        public GameObject rankAcquiredRoot;
        public EnhancedGUIBattleResultCell rankAcquired;

        [Space]
        public GameObject newAwardRoot;
        public RectTransform newAwardContent;
        public GameObject newAwardPrefab;
        /// <summary>
        /// Award entries created by the last ShowReport call. They are destroyed at the start of
        /// the next report so entries from repeated reports do not pile up in newAwardContent.
        /// </summary>
        private readonly List<GameObject> _spawnedAwards = new List<GameObject>();

        protected override void OnAwake()
        {
            reportCloseButton.onClick.AddListener(OnCloseReport);
            // The panel starts hidden, and ShowReport makes it visible.
            reportPanel.SetActive(false, true);
        }

        private void OnEnable()
        {
            // Runs each time the object is enabled, so returning to the lobby with an unread
            // combat result opens the report without a call from other code.
            if (CombatLog.IsUnread())
            {
                ShowReport();
            }
        }

        public void ShowReport()
        {
            Queue<CombatLog.Event> log = CombatLog.GetLatestCombatResult();

            // A null or empty log returns before any cell is touched, so the panel keeps its
            // previous contents and visibility.
            if (log == null || log.Count == 0)
            {
                Debug.Log("BattleReport: Battle log is null, not showing the battle report");
                return;
            }

            // Historic logs are parsed with the kill-log flag set to false. Other logs pass true.
            bool parseKillLog = !CombatLog.IsLogFromHistoric();
            EnhancedGUIBattleReportParsedStats stats = new EnhancedGUIBattleReportParsedStats(log, parseKillLog);

            bool objectiveMission = CombatLog.IsLogFromMission();
            
            GUIHelper.GetMapDisplayName(PhotonLauncher.LastMapName, out string mapName);
            // The header date comes from the local clock at display time, not from the battle. It
            // is formatted as year, day, month.
            headerText.text = $"After Action Report {mapName}/{DateTime.Now:yyyy.dd.MM}";

            CombatHelicopters.Common.EnhancedNationTeam team = PlayerData.CurrentTeam;
            // A historic log takes its team from the last historic campaign instead of the
            // player's current team, so friend and enemy indices match that campaign.
            if (CombatLog.IsLogFromHistoric())
                team = (CombatHelicopters.Common.EnhancedNationTeam)CombatLog.GetLastHistoricCampaign().team;

            // TeamA maps to TeamB, and any other value maps to TeamA. The result indexes the
            // per-team frag arrays below.
            CombatHelicopters.Common.EnhancedNationTeam enemyTeam = team == CombatHelicopters.Common.EnhancedNationTeam.TeamA ? CombatHelicopters.Common.EnhancedNationTeam.TeamB : CombatHelicopters.Common.EnhancedNationTeam.TeamA;

            pointsEarned.SetSingleText(CombatLog.GetLatestPointsEarned().ToString());
            objectivesDone.SetActive(objectiveMission);

            // The check runs after SetActive, so the objectives count is written only when the row
            // is shown, which is only for mission logs.
            if (objectivesDone.gameObject.activeSelf)
                objectivesDone.SetSingleText(stats.TotalCoopObjectives.ToString());

            // There are up to three helicopter slots. A missing slot is null, and every r?.Field
            // below then passes null to that slot's cell.
            EnhancedGUIBattleReportParsedStats.HelicopterReport r1 = stats.GetReport(0);
            EnhancedGUIBattleReportParsedStats.HelicopterReport r2 = stats.GetReport(1);
            EnhancedGUIBattleReportParsedStats.HelicopterReport r3 = stats.GetReport(2);
            
            Sprite icon1 = stats.GetReportIcon(0);
            Sprite icon2 = stats.GetReportIcon(1);
            Sprite icon3 = stats.GetReportIcon(2);
            helicopterIcons.SetMultiIcon(icon1, icon2, icon3);

            string name1 = stats.GetReportName(0);
            string name2 = stats.GetReportName(1);
            string name3 = stats.GetReportName(2);
            helicopterNames.SetMultiText(name1, name2, name3);

            // The fourth argument of each SetMultiText call fills the total column from the parsed
            // totals.
            sorties.SetMultiText(r1?.SortiesStarted, r2?.SortiesStarted, r3?.SortiesStarted, stats.TotalSortiesStarted);
            deaths.SetMultiText(r1?.Shotdowns, r2?.Shotdowns, r3?.Shotdowns, stats.TotalShotdowns);
            crashes.SetMultiText(r1?.Crashes, r2?.Crashes, r3?.Crashes, stats.TotalCrashes);

            int ratingSum = 0;
            int ratingCount = 0;
            if (r1 != null)
            {
                // Rating is 100 minus the loss percentage, using integer division. Sorties are
                // clamped up to at least 1, so zero sorties divide by 1. For example, 4 sorties
                // with 1 crash and 2 shotdowns give 100*3/4 = 75, for a rating of 25. Losses above
                // the sortie count give a value below zero.
                ratingSum += 100 - (100 * (r1.Crashes + r1.Shotdowns) / Mathf.Clamp(r1.SortiesStarted, 1, r1.SortiesStarted)); ratingCount++;
            }

            if (r2 != null)
            {
                ratingSum += 100 - (100 * (r2.Crashes + r2.Shotdowns) / Mathf.Clamp(r2.SortiesStarted, 1, r2.SortiesStarted)); ratingCount++;
            }

            if (r3 != null)
            {
                ratingSum += 100 - (100 * (r3.Crashes + r3.Shotdowns) / Mathf.Clamp(r3.SortiesStarted, 1, r3.SortiesStarted)); ratingCount++;
            }

            // The same formula is repeated to build each slot's text with a percent sign. A null
            // slot gets null text.
            string rating1 = r1 == null ? null : $"{100 - (100 * (r1.Crashes + r1.Shotdowns) / Mathf.Clamp(r1.SortiesStarted, 1, r1.SortiesStarted))}%";
            string rating2 = r2 == null ? null : $"{100 - (100 * (r2.Crashes + r2.Shotdowns) / Mathf.Clamp(r2.SortiesStarted, 1, r2.SortiesStarted))}%";
            string rating3 = r3 == null ? null : $"{100 - (100 * (r3.Crashes + r3.Shotdowns) / Mathf.Clamp(r3.SortiesStarted, 1, r3.SortiesStarted))}%";

            // The total is the mean of the ratings of the slots that exist, not a rating of the
            // summed sorties. For example, slots rated 25 and 100 give 62.5, which is shown
            // without decimals.
            float survival = (float)ratingSum / ratingCount;
            survivalRating.SetMultiText(rating1, rating2, rating3, $"{survival:0}%");
            
            // SoldierDeployed is read by position. Index 0 fills the soldiers row, 1 MANPADS, 2
            // RPGs and 3 mortars.
            soldiers.SetMultiText(r1?.SoldierDeployed[0], r2?.SoldierDeployed[0], r3?.SoldierDeployed[0], stats.TotalSoldierDeployed[0]);
            resupliesMade.SetMultiText(r1?.Resupplies, r2?.Resupplies, r3?.Resupplies, stats.TotalResupplies);
            manpadsDeployed.SetMultiText(r1?.SoldierDeployed[1], r2?.SoldierDeployed[1], r3?.SoldierDeployed[1], stats.TotalSoldierDeployed[1]);
            rpgsDeployed.SetMultiText(r1?.SoldierDeployed[2], r2?.SoldierDeployed[2], r3?.SoldierDeployed[2], stats.TotalSoldierDeployed[2]);
            mortarsDeployed.SetMultiText(r1?.SoldierDeployed[3], r2?.SoldierDeployed[3], r3?.SoldierDeployed[3], stats.TotalSoldierDeployed[3]);

            captureLandingZones.SetMultiText(r1?.Captures, r2?.Captures, r3?.Captures, stats.TotalCaptures);

            // Frag arrays are indexed by team. The entries for the enemy team count kills of that
            // team's units.
            helicoptersDestroyted.SetMultiText(r1?.HelicopterFrags[(int)enemyTeam], r2?.HelicopterFrags[(int)enemyTeam], r3?.HelicopterFrags[(int)enemyTeam], stats.TotalHelicopterFrags[(int)enemyTeam]);
            groundVehiclesDestroyed.SetMultiText(r1?.VehicleFrags[(int)enemyTeam], r2?.VehicleFrags[(int)enemyTeam], r3?.VehicleFrags[(int)enemyTeam], stats.TotalVehicleFrags[(int)enemyTeam]);
            soldiersKilled.SetMultiText(r1?.SoldierFrags[(int)enemyTeam], r2?.SoldierFrags[(int)enemyTeam], r3?.SoldierFrags[(int)enemyTeam], stats.TotalSoldierFrags[(int)enemyTeam]);
            aaUnitsDestroyed.SetMultiText(r1?.AAFrags[(int)enemyTeam], r2?.AAFrags[(int)enemyTeam], r3?.AAFrags[(int)enemyTeam], stats.TotalAAFrags[(int)enemyTeam]);
            mortarAssist.SetMultiText(r1?.MortarFragAssist, r2?.MortarFragAssist, r3?.MortarFragAssist, stats.TotalMortarFragAssist);

            // Friendly fire adds the own-team soldier, vehicle and AA frags. Helicopter frags are
            // not included. If a slot is null, its lifted addition stays null.
            friendlyFireOccurences.SetMultiText(r1?.SoldierFrags[(int)team] + r1?.VehicleFrags[(int)team] + r1?.AAFrags[(int)team], r2?.SoldierFrags[(int)team] + r2?.VehicleFrags[(int)team] + r2?.AAFrags[(int)team], r3?.SoldierFrags[(int)team] + r3?.VehicleFrags[(int)team] + r3?.AAFrags[(int)team], stats.TotalSoldierFrags[(int)team] + stats.TotalVehicleFrags[(int)team] + stats.TotalAAFrags[(int)team]);

            // Hide all
            if (rankAcquiredRoot)
                rankAcquiredRoot.SetActive(false);

            // Entries from the previous report are destroyed here. Unity removes them at the end
            // of the frame, so Clear is what stops them being reused.
            for (int i = 0; i < _spawnedAwards.Count; i++)
            {
                Destroy(_spawnedAwards[i].gameObject);
            }
            _spawnedAwards.Clear();

            List<int> medals = CombatLog.GetLatestCombatMedals();
            List<int> stripes = CombatLog.GetLatestCombatStripes();
            int stripeCount = stripes.Count;
            int medalCount = medals.Count;

            // The award list is built only when there is at least one stripe or medal. Otherwise
            // its root is hidden.
            if (0 < stripeCount + medalCount)
            {
                // Add all the stripes
                for (int i = 0; i < stripeCount; i++)
                {
                    GameObject spawn = Instantiate(newAwardPrefab, newAwardContent);
                    spawn.transform.ResetLocalPosition();
                    spawn.SetActive(true);

                    int awardId = stripes[i];
                    EnhancedGUIBattleResultCell cell = spawn.GetComponent<EnhancedGUIBattleResultCell>();
                    // The label is shown only on the first entry of each loop, so the stripes
                    // group and the medals group each show it once.
                    cell.label.enabled = (i == 0);
                    // awardId indexes awards.Data directly, so every stripe id must be a valid
                    // index into that table.
                    cell.icon.sprite = awards.Data[awardId].Icon;
                    cell.singleText.text = HUD.Localization.Get(awards.Data[awardId].LocalizationID);

                    _spawnedAwards.Add(spawn);
                }

                // Add the medals
                for (int i = 0; i < medalCount; i++)
                {
                    GameObject spawn = Instantiate(newAwardPrefab, newAwardContent);
                    spawn.transform.ResetLocalPosition();
                    spawn.SetActive(true);

                    // Medals go through the same steps as stripes and are added after them, so
                    // every stripe is listed before any medal.
                    int awardId = medals[i];
                    EnhancedGUIBattleResultCell cell = spawn.GetComponent<EnhancedGUIBattleResultCell>();
                    cell.label.enabled = (i == 0);
                    cell.icon.sprite = awards.Data[awardId].Icon;
                    cell.singleText.text = HUD.Localization.Get(awards.Data[awardId].LocalizationID);

                    _spawnedAwards.Add(spawn);
                }

                if (newAwardRoot != null) newAwardRoot.SetActive(true);
            }
            else
            {
                if (newAwardRoot != null) newAwardRoot.SetActive(false);
            }

            // The panel is shown last, after every cell and award entry has been filled in.
            if (reportPanel != null) reportPanel.SetActive(true);
        }

        void OnCloseReport()
        {
            // Closing only hides the panel. Spawned award entries stay in place until the next
            // ShowReport call destroys them.
            reportPanel.SetActive(false);
        }
    }
}
