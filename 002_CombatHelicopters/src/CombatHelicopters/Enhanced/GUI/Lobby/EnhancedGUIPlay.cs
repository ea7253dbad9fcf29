/*
 * Runs the lobby's play screen, which holds a mode-select panel and three mode panels:
 * singleplayer, multiplayer browser and campaign. OnAwake subscribes to master-status,
 * lobby-navigation and Photon disconnect events, and wires each mode button to open its panel.
 * Each ReportXActiveState callback toggles the select panel, closes the other two mode panels and
 * leaves any pregame battle room, so only one mode panel stays open. The multiplayer root is
 * hidden while the master is offline and after a game disconnect.
 */
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIPlay : SystemSingleton<EnhancedGUIPlay>
    {
        #region Protected Members

        protected override void OnAwake()
        {
            // Call base
            base.OnAwake();

            // Add events listeners
            EnhancedMaster.OnMasterStatusChanged += OnMasterStatusChanged;

            // GetInstance is used here, so the lobby singleton is expected to exist during awake.
            // Both navigation handlers act only on the item named "start".
            JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance().rootNavigation.OnItemSelected += OnRootNavigationChanged;
            JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance().rootNavigation.OnDuplicateRequested += OnDuplicateRequested;
            PhotonLauncher.GameWasDisconnected.AddListener(OnGameWasDisconnected);

            // Register listeners on the mode selection page
            singlePlayerButton.onClick.AddListener(() => JEMSingletonBehaviour<EnhancedGUIPlaySingleplayer>.GetInstance().SetSingleplayerSelectionActive(true));
            // Each button only opens its own panel. Closing the other panels is left to the
            // ReportXActiveState callbacks.
            multiPlayerButton.onClick.AddListener(() => JEMSingletonBehaviour<EnhancedGUIPlayBrowser>.GetInstance().SetMultiplayerSelectionActive(true));
            campaignButton.onClick.AddListener(() => JEMSingletonBehaviour<EnhancedGUIPlayCampaign>.GetInstance().SetCampaignSelectionActive(true));

            // Activate select mode panel
            selectModePanel.SetActive(true, true);

            // Active the multiplayer root
            multiPlayerRoot.SetActive(true);
        }

        protected override void OnSingletonDestroyed()
        {
            base.OnSingletonDestroyed();

            // Remove listeners
            PhotonLauncher.GameWasDisconnected.RemoveListener(OnGameWasDisconnected);
            EnhancedMaster.OnMasterStatusChanged -= OnMasterStatusChanged;

            // Instance can be null during teardown, for example when the lobby singleton was
            // destroyed first, so it is checked instead of calling GetInstance.
            if (JEMSingletonBehaviour<EnhancedGUILobby>.Instance != null)
            {
                JEMSingletonBehaviour<EnhancedGUILobby>.Instance.rootNavigation.OnItemSelected -= OnRootNavigationChanged;
            }
        }

        /// <summary>
        /// Reapplies the offline visibility on reinitialization, then yields one frame.
        /// </summary>
        protected override IEnumerator OnReinitializeFirstPhase()
        {
            AdjustOfflineMode();
            yield return null;
        }

        #endregion
        #region Events

        /// <summary>
        /// Closes all three mode panels and hides the multiplayer root. The root is shown again
        /// only when AdjustOfflineMode runs with a status other than IsOffline.
        /// </summary>
        private void OnGameWasDisconnected()
        {
            JEMSingletonBehaviour<EnhancedGUIPlayBrowser>.GetInstance().SetMultiplayerSelectionActive(false);
            JEMSingletonBehaviour<EnhancedGUIPlaySingleplayer>.GetInstance().SetSingleplayerSelectionActive(false);
            JEMSingletonBehaviour<EnhancedGUIPlayCampaign>.GetInstance().SetCampaignSelectionActive(false);
            multiPlayerRoot.SetActive(false);
        }

        /// <summary>
        /// Returning to "start" restores the main background, collapses the social panel over 0.5
        /// seconds and switches the aerodrome camera back to its default view.
        /// </summary>
        private void OnRootNavigationChanged(EnhancedUINavigationItem item)
        {
            if (item.Name == "start")
            {
                JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance().ShowMainBackground();
                JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance().ResetMainBackgroundSprite();
                JEMSingletonBehaviour<EnhancedGUIExpandBySocial>.GetInstance().Expand(false, 0.5f);
                JEMSingletonBehaviour<EnhancedAerodromeCamera>.GetInstance().SwitchToDefault(true);
            }
        }

        /// <summary>
        /// IsStarting is skipped so the root is not toggled mid-startup. Any later status reapplies
        /// visibility.
        /// </summary>
        private void OnMasterStatusChanged(EnhancedMasterStatus status)
        {
            if (status != EnhancedMasterStatus.IsStarting)
            {
                AdjustOfflineMode();
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Only IsOffline hides the multiplayer root, and every other status shows it. For example,
        /// a change to IsOffline sets it inactive.
        /// </summary>
        private void AdjustOfflineMode()
        {
            var isOffline = EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline;
            multiPlayerRoot.SetActive(!isOffline);
        }

        /// <summary>
        /// Selecting "start" again while already on it works as a back action. The open panel is
        /// checked in the order browser, singleplayer, campaign, and only the first active one is
        /// closed. The browser stays open while the multiplayer lobby is waiting for a new room.
        /// </summary>
        private void OnDuplicateRequested(EnhancedUINavigationItem item)
        {
            if (item.Name == "start")
            {
                if (JEMSingletonBehaviour<EnhancedGUIPlayBrowser>.GetInstance().rootPanel.IsActive)
                {
                    if (!JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>.GetInstance().IsWaitingForNewRoom)
                    {
                        JEMSingletonBehaviour<EnhancedGUIPlayBrowser>.GetInstance().SetMultiplayerSelectionActive(false);
                    }
                }
                else if (JEMSingletonBehaviour<EnhancedGUIPlaySingleplayer>.GetInstance().rootPanel.IsActive)
                {
                    JEMSingletonBehaviour<EnhancedGUIPlaySingleplayer>.GetInstance().SetSingleplayerSelectionActive(false);
                }
                else if (JEMSingletonBehaviour<EnhancedGUIPlayCampaign>.GetInstance().rootPanel.IsActive)
                {
                    JEMSingletonBehaviour<EnhancedGUIPlayCampaign>.GetInstance().SetCampaignSelectionActive(false);
                }
            }
        }

        #region Callbacks

        /// <summary>
        /// The select panel follows the inverse of activeState. The other two panels are hidden and
        /// the battle room is left whether activeState is true or false.
        /// </summary>
        internal void ReportSingleplayerActiveState(bool activeState)
        {
            // Hide / Show select mode panel
            selectModePanel.SetActive(!activeState, false);

            // Hide the other one
            JEMSingletonBehaviour<EnhancedGUIPlayBrowser>.GetInstance().rootPanel.SetActive(false, false);
            JEMSingletonBehaviour<EnhancedGUIPlayCampaign>.GetInstance().rootPanel.SetActive(false, false);
            ForceBattleRoomHide();
        }

        internal void ReportMultiplayerActiveState(bool activeState)
        {
            // Hide / Show select mode panel
            selectModePanel.SetActive(!activeState, false);

            // Hide the other one
            JEMSingletonBehaviour<EnhancedGUIPlaySingleplayer>.GetInstance().rootPanel.SetActive(false, false);
            JEMSingletonBehaviour<EnhancedGUIPlayCampaign>.GetInstance().rootPanel.SetActive(false, false);
            ForceBattleRoomHide();
        }

        internal void ReportCampaignActiveState(bool activeState)
        {
            // Hide / Show select mode panel
            selectModePanel.SetActive(!activeState, false);

            // Hide the other one
            JEMSingletonBehaviour<EnhancedGUIPlaySingleplayer>.GetInstance().rootPanel.SetActive(false, false);
            JEMSingletonBehaviour<EnhancedGUIPlayBrowser>.GetInstance().rootPanel.SetActive(false, false);
            ForceBattleRoomHide();
        }

        #endregion
        #region Battle Room

        /// <summary>
        /// If the multiplayer lobby panel is open, this hides the running-game view when a room
        /// instance is shown, and the wait room otherwise. LeavePregame is called in every case,
        /// even when the lobby panel is inactive.
        /// </summary>
        public void ForceBattleRoomHide()
        {
            if (JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>.GetInstance().rootPanel.IsActive)
            {
                if (JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>.GetInstance().IsShowingRoomInstance)
                {
                    JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>.GetInstance().HideRunningGame();
                }
                else
                {
                    JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>.GetInstance().HideWaitRoom(false);
                }
            }

            // Runs after the lobby views are hidden, so both the UI and the pregame session are
            // cleared together.
            JEMSingletonBehaviour<PhotonLauncher>.GetInstance().LeavePregame();
        }

        #endregion
        #endregion
        #region Fields & Properties

        /// <summary>
        /// OnAwake dereferences this field and every other serialized field below, so all of them
        /// must be assigned before the singleton awakes.
        /// </summary>
        public UIFadeAnimation selectModePanel;
        [Space]
        public Button singlePlayerButton;
        public Button multiPlayerButton;
        public Button campaignButton;
        [Space]
        public GameObject multiPlayerRoot;

        #endregion
    }
}
