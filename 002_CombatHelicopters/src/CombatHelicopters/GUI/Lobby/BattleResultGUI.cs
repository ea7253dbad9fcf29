/*
 * Shows the after-battle report and then, on later frames, the items-received and rank-achieved
 * popups without opening one while the other is showing. ShowAfterBattleReport opens the report
 * and sets two pending flags from CombatLog, and NewRankAcquired can set the rank flag from
 * outside. Update clears each flag and shows its popup only once the other popup reports it is not
 * showing. Instance is set in Awake, so the last awakened copy wins.
 */
namespace CombatHelicopters.GUI.Lobby
{
    using UnityEngine;
    using BattleReport;

    public sealed class BattleResultGUI : ContentMenuBase
    {
        [SerializeField] private MainMenuGUI MainMenu;
        [SerializeField] private GameObject ReportRoot;

        public RankAchievedGUI RankAchieved;
        public ItemsReceivedGUI ItemsReceived;

        private AfterCombatGUI _afterCombatUI;
        public static BattleResultGUI Instance { get; private set; }

        bool _showRankAchievedOnUpdate;
        bool _showReceivedItemsOnUpdate;

        private void Awake()
        {
            Instance = this;
            _afterCombatUI = ReportRoot.GetComponent<AfterCombatGUI>();
        }

        private void Update()
        {
            // Each flag stays set until its popup can open, so a popup held back by the other one
            // is retried on every frame.
            if (_showRankAchievedOnUpdate && !ItemsReceived.IsShowing())
            {
                _showRankAchievedOnUpdate = false;
                ShowRankAchieved();
            }

            if (_showReceivedItemsOnUpdate && !RankAchieved.IsShowing())
            {
                _showReceivedItemsOnUpdate = false;
                ShowReceivedItems();
            }
        }

        public void ShowAfterBattleReport()
        {
            // The component is fetched again here if Awake has not set it yet.
            if (_afterCombatUI == null)
            {
                _afterCombatUI = ReportRoot.GetComponent<AfterCombatGUI>();
            }

            _afterCombatUI.ShowAfterCombatReport(AfterBattleReportClosed);

            if (CombatLog.AnySteamItemsReceived())
            {
                _showReceivedItemsOnUpdate = true;
            }

            if (CombatLog.IsNewRankAcquired())
            {
                _showRankAchievedOnUpdate = true;
            }
        }

        public void AfterBattleReportClosed()
        {

        }

        void ShowReceivedItems()
        {
            ItemsReceived.Clear();
            ItemsReceived.gameObject.SetActive(true);
            ItemsReceived.StartShowing();
        }

        void ShowRankAchieved()
        {
            RankAchieved.Prepare();
            RankAchieved.gameObject.SetActive(true);
        }

        /// <summary>
        /// Queues the rank popup in the same way as a new rank found in CombatLog.
        /// </summary>
        public void NewRankAcquired()
        {
            _showRankAchievedOnUpdate = true;
        }
    }
}
