/*
 * Drives the lobby screen's panels from Photon connection events and the aerodrome loading state.
 * LoadLobby subscribes to the launcher's disconnect, loading and lobby-joined events, applies
 * whichever state is already current, and then waits for the aerodrome to load. The lobby panel
 * replaces the login panel only when the lobby is joined and the aerodrome is loaded. The switch
 * is triggered by whichever of the two happens last.
 */
using System.Collections;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace CombatHelicopters.Enhanced
{
    public sealed class EnhancedLobby : SystemSingleton<EnhancedLobby>
    {
        #region InspectorFields

        [Space] public UIFadeAnimation loginPanel;
        public UIFadeAnimation lobbyPanel;
        [Space] public UIFadeAnimation disconnectedInfo;
        public Button disconnectedInfoContinue;
        public UIFadeAnimation aerodromeMask;

        #endregion

        /// <summary>
        /// Lets the first disconnect the user did not start pass without showing the disconnected
        /// notice.
        /// </summary>
        private bool ignoreFirst;

        public static bool IsHangarLoaded => EnhancedAerodromeLoader.CurrentState == EnhancedAerodromeState.Loaded;
        public static bool WasLoadedOnce { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();

            aerodromeMask.SetActive(true, true);

            loginPanel.SetActive(true, true);
            lobbyPanel.SetActive(false, true);
            disconnectedInfo.SetActive(false, true);

            disconnectedInfoContinue.onClick.AddListener(() =>
            {
                disconnectedInfo.SetActive(false);

                EnhancedGUIMainMenu.GetInstance().SetServerSelectionActive(true);
            });
        }

        protected override IEnumerator OnReinitializeFirstPhase()
        {
            loginPanel.SetActive(false);
            lobbyPanel.SetActive(true);

            yield return null;
        }

        public IEnumerator LoadLobby()
        {
            // Every call after the first shows the post-restoring screen, which
            // OnAerodromeStateChanged hides once the aerodrome is loaded.
            if (WasLoadedOnce)
                EnhancedLobbyRestoring.GetInstance().lobbyPostRestoringScreen.SetActive(true);
            else
                WasLoadedOnce = true;

            PhotonLauncher.GameWasDisconnected.AddListener(OnGameWasDisconnected);
            PhotonLauncher.LoadingWasStarted.AddListener(OnLoadingWasStarted);
            PhotonLauncher.LobbyWasJoined.AddListener(OnLobbyWasJoined);

            // The launcher events may have fired before these subscriptions, so the current state
            // is applied by hand.
            if (PhotonLauncher.IsDisconnected)
                OnGameWasDisconnected();
            else if (PhotonLauncher.IsLevelLoading)
                OnLoadingWasStarted();
            else if (PhotonLauncher.IsLobbyJoined)
                if (IsHangarLoaded)
                    OnHangarWasLoaded();

            EnhancedAerodromeLoader.OnAerodromeStateChanged += OnAerodromeStateChanged;
            yield return EnhancedAerodromeLoader.GetInstance().LoadAerodrome();
        }

        private void OnAerodromeStateChanged(EnhancedAerodromeState state)
        {
            // Only the Loaded state removes the mask; other states are ignored.
            if (state != EnhancedAerodromeState.Loaded) return;

            aerodromeMask.SetActive(false);
            EnhancedLobbyRestoring.GetInstance().lobbyPostRestoringScreen.SetActive(false);

            if (PhotonLauncher.IsLobbyJoined) OnHangarWasLoaded();
        }

        private void OnLobbyWasJoined()
        {
            if (IsHangarLoaded) OnHangarWasLoaded();
        }

        private void OnHangarWasLoaded()
        {
            GeforceHighlightsManager.GetInstance().RequestPermissions();

            loginPanel.SetActive(false);
            lobbyPanel.SetActive(true);
        }

        private void OnLoadingWasStarted()
        {
            EnhancedGUILoading.GetInstance().Activate();
        }

        private void OnGameWasDisconnected()
        {
            loginPanel.SetActive(true);
            lobbyPanel.SetActive(false);

            var camera = EnhancedAerodromeCamera.GetInstance();
            if (camera.IsInitialized) camera.SwitchToLobby();

            // A disconnect the user chose goes straight back to server selection and returns
            // before ignoreFirst is checked, so it never uses up the ignored disconnect.
            if (PhotonLauncher.WasDisconnectedByUser)
            {
                disconnectedInfo.SetActive(false);

                EnhancedGUIMainMenu.GetInstance().SetServerSelectionActive(true);
                return;
            }

            if (!ignoreFirst)
            {
                ignoreFirst = true;
                return;
            }

            disconnectedInfo.SetActive(true);
        }
    }
}
