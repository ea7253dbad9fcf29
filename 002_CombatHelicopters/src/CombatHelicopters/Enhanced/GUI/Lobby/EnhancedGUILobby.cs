using System;
using System.Collections;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.Managers;
using JetBrains.Annotations;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    /// <summary>
    /// Enhanced version of lobby
    /// </summary>
    public sealed class EnhancedGUILobby : SystemSingleton<EnhancedGUILobby>
    {
        #region Scene Inspector

        /// <summary>
        /// Root navigation
        /// </summary>
        public EnhancedUINavigation rootNavigation;

        /// <summary>
        /// Lobby root
        /// </summary>
        public UIFadeAnimation lobbyRoot;

        /// <summary>
        /// Offline mode info
        /// </summary>
        public GameObject offlineModeInfo;

        /// <summary>
        /// All test backgrounds
        /// </summary>
        [Space]
        public GameObject[] testBackgrounds;

        /// <summary>
        /// Main background view
        /// </summary>
        [Space]
        public UIFadeAnimation mainBackground;

        /// <summary>
        /// Default sprite
        /// </summary>
        public Sprite mainBackgroundDefaultSprite;

        /// <summary>
        /// Background image
        /// </summary>
        public Image[] mainBackgroundImages;

        /// <summary>
        /// Active gamemode and server text
        /// </summary>
        [Space]
        public TextMeshProUGUI activeGamemodeAndServerText;

        /// <summary>
        /// Curent points text
        /// </summary>
        [Space]
        public TextMeshProUGUI currentPointsText;

        #endregion

        /// <inheritdoc />
        protected override void OnAwake()
        {
            base.OnAwake();

            // Listeners are static events, so they are removed again in OnSingletonDestroyed;
            // without that a destroyed lobby would keep receiving points and master status
            // callbacks.
            ProgressManager.PointsCountUpdated.AddListener(OnCurrentPointUpdated);
            EnhancedMaster.OnMasterStatusChanged += OnMasterStatusChanged;

            // The lobby starts shown and the offline notice hidden; the real offline state is
            // applied once the platform is prepared.
            lobbyRoot.SetActive(true, true);
            offlineModeInfo.SetActive(false);
            // Every test background is hidden on wake, so none shows unless enabled later.
            for (int i = 0; i < testBackgrounds.Length; i++)
                testBackgrounds[i].SetActive(false);
        }

        /// <inheritdoc />
        protected override void OnSingletonDestroyed()
        {
            base.OnSingletonDestroyed();

            ProgressManager.PointsCountUpdated.RemoveListener(OnCurrentPointUpdated);
            EnhancedMaster.OnMasterStatusChanged -= OnMasterStatusChanged;
        }

        /// <inheritdoc />
        protected override IEnumerator OnPrepareAfterPlatform()
        {
            rootNavigation.Select("start");

            // Points, offline notice and server text are refreshed together here and again on
            // reinitialization, so the lobby matches the current master state each time.
            RefreshCurrentPoints();
            AdjustOfflineMode();
            AdjustActiveGamemodeAndServerText();

            yield return null;
        }

        /// <inheritdoc />
        protected override IEnumerator OnReinitializeFirstPhase()
        {
            RefreshCurrentPoints();
            AdjustOfflineMode();
            AdjustActiveGamemodeAndServerText();

            yield return null;
        }

        /// <summary>
        /// On master status changed callback
        /// </summary>
        /// <param name="status">Status</param>
        private void OnMasterStatusChanged(EnhancedMasterStatus status)
        {
            // A starting master is neither offline nor connected yet, so the display keeps its
            // last state until a settled status arrives.
            if (status == EnhancedMasterStatus.IsStarting)
                return;

            AdjustOfflineMode();
            AdjustActiveGamemodeAndServerText();
        }

        /// <summary>
        /// Adjust offline mode
        /// </summary>
        private void AdjustOfflineMode()
        {
            // Only the IsOffline status counts as offline; any other settled status hides the
            // notice.
            var isOffline = EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline;
            offlineModeInfo.SetActive(isOffline);
        }

        /// <summary>
        /// Adjust active gamemode and server text
        /// </summary>
        private void AdjustActiveGamemodeAndServerText()
        {
            // Offline mode
            if (EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline)
            {
                // Offline mode shows a fixed localized label instead of a region and server name.
                activeGamemodeAndServerText.text = CombatHelicopters.HUD.Localization.Get("MainMenu.Server.Offline");
                return;
            }

            // Online mode
            var format = CombatHelicopters.HUD.Localization.Get("Lobby.GameServerName");
            // The server ID is written as "Region/Name", e.g. region "eu" and name "01" give
            // "eu/01", and fills the localized format string.
            var serverID = $"{EnhancedMaster.ServerReference.Region}/{EnhancedMaster.ServerReference.Name}";
            activeGamemodeAndServerText.text = string.Format(format, serverID);
        }

        /// <summary>
        /// Set active state
        /// </summary>
        /// <param name="activeState">Active state</param>
        public void SetTrainingFlightActive(in bool activeState)
        {
            // The lobby is hidden while a training flight is active and shown again when it ends.
            lobbyRoot.SetActive(!activeState);
        }

        /// <summary>
        /// Hide main background
        /// </summary>
        public void HideMainBackground()
        {
            mainBackground.SetActive(false);
        }

        /// <summary>
        /// Show main background
        /// </summary>
        public void ShowMainBackground()
        {
            mainBackground.SetActive(true);
        }

        /// <summary>
        /// Set main background sprite
        /// </summary>
        /// <param name="sprite">Sprite</param>
        public void SetMainBackgroundSprite([NotNull] Sprite sprite)
        {
            // Null is rejected up front so no background image is left with a cleared sprite.
            if (sprite == null) throw new ArgumentNullException(nameof(sprite));

            // The same sprite goes to every background image so they all stay in step.
            for (int i = 0; i < mainBackgroundImages.Length; i++)
            {
                var image = mainBackgroundImages[i];
                image.sprite = sprite;
            }
        }

        /// <summary>
        /// Reset main background sprite
        /// </summary>
        public void ResetMainBackgroundSprite()
        {
            // Goes back to the sprite assigned in the inspector.
            SetMainBackgroundSprite(mainBackgroundDefaultSprite);
        }

        /// <summary>
        /// On current points updated
        /// </summary>
        /// <param name="points">Points</param>
        private void OnCurrentPointUpdated(int points)
        {
            RefreshCurrentPoints();
        }

        /// <summary>
        /// Refresh current points 
        /// </summary>
        private void RefreshCurrentPoints()
        {
            // Shows "N/A" while no ProgressManager instance exists, so the text is never left
            // stale or empty.
            currentPointsText.text = ProgressManager.Instance != null ? ProgressManager.Instance.CurrentPointsCount.ToString() : "N/A";
        }
    }
}
