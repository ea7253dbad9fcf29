/*
 * Drives the lobby's main menu by keeping exactly one content menu active at a time and switching
 * the background cover, chat and friends list to suit it. OnEnable picks the first menu: the
 * battle report when the combat log is unread, the squadrons menu otherwise. A training flight
 * hides the menus and moves the aerodrome camera to its play view. It then hands off to the Photon
 * launcher and hangar HUD, and listens for the flight's end so StopTrainingFlight can reopen the
 * menu stored in menuToReturnTo. The progress button's flicker animation starts once progress data
 * reports unresearched basic items and stops when the progress menu is opened.
 */
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.GUI.Lobby.Chat;
using CombatHelicopters.GUI.Lobby.SteamFriends;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Core;
using JEM.Unity.Common;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace

namespace CombatHelicopters.GUI.Lobby
{
    /// <summary>
    /// Singleton holding the serialized references to every lobby menu panel it switches between.
    /// </summary>
    public class MainMenuGUI : JEM.Unity.Common.JEMSingletonBehaviour<MainMenuGUI>
    {
        public TopMenuGUI topMenuScript;
        public GameObject backgroundCover;
        public Image CustomBackground;
        public ChatModuleGUI ChatModule;
        public SteamFriendsGUI steamFriends;
        public Animator topButtonFlickerAnimator;


        public PlayMenuGUI playMenuScript;
        public SquadronsMenuGUI squadronsMenuScript;
        public HangarMenuGUI hangarMenuScript;
        public CareerMenuGUI careerMenuScript;
        public SettingsMenuGUI SettingsMenuScript;
        public SinglePlayerMenuGUI singlePlayerMenuScript;
        public BattleResultGUI BattleResultGUI;
        public ProgressMenuGUI ProgressMenuGUI;
        public MatchmakingGUI MatchMakingGUI;

        /// <summary>
        /// Set in OnEnable only when still null, so the first enabled instance keeps the reference.
        /// </summary>
        public static MainMenuGUI Instance;



        /// <summary>
        /// Menu reopened by StopTrainingFlight; set by whichever launch method started the flight.
        /// </summary>
        private ContentMenuBase menuToReturnTo;


        /// <summary>
        /// Guards the launch coroutine so a second launch request is ignored while one is still
        /// running.
        /// </summary>
        private bool launchingFlightCoroutine;

        protected override void OnAwake()
        {
            // Checked once here because progress may already be ready; the listener covers later
            // updates.
            StartFlickingProgression();
            ProgressManager.ProgressManagerUpdated.AddListener(StartFlickingProgression);
        }

        protected override void OnSingletonDestroyed()
        {
           
            ProgressManager.ProgressManagerUpdated.RemoveListener(StartFlickingProgression);
        }

        // Update is called once per frame
        void Update()
        {
            GameKey.IsDown("Hide HUD");
        }

        void OnEnable()
        {
            if(Instance == null)
            {
                Instance = this;
            }

            // A pending combat log means a battle just ended, so the report is shown instead of
            // the default squadrons tab.
            if (CombatLog.IsUnread())
            {
                BattleResultGUI.ShowAfterBattleReport();
                OpenMenu(BattleResultGUI);
            }
            else
            {
                squadronsMenuScript.LaunchWithoutCurtain();
                OpenMenu(squadronsMenuScript);
            }
        }


        public void LaunchTrainingFlight(bool fromBase, string model, int armament, int gunners, bool flares, int camo = 0)
        {
            // Training flights started this way return to the hangar when they finish.
            menuToReturnTo = hangarMenuScript;
            StartCoroutine(LaunchTrainingFlightCoroutine(fromBase, model, armament, gunners, flares, camo));
        }

        public void LaunchTrainingFlightFromSquadrons(string model, int armament, int gunners, bool flares, int camo = 0)
        {
            menuToReturnTo = squadronsMenuScript;
            // Always launches from base and returns to the squadrons menu afterwards.
            StartCoroutine(LaunchTrainingFlightCoroutine(true, model, armament, gunners, flares, camo));
        }


        private IEnumerator LaunchTrainingFlightCoroutine(bool fromBase, string model, int armament, int gunners, bool flares, int camo = 0)
        {
            
            // The flag is cleared only after the helicopter is loaded, so any call made during the
            // waits below does nothing.
            if (!launchingFlightCoroutine)
            {
                launchingFlightCoroutine = true;

                HideMainMenu();
                topMenuScript.HideTopMenu();

                JEMSingletonBehaviour<EnhancedAerodromeCamera>.GetInstance().SwitchToPlay();

                // Polls every 0.1 s for at most 5 s until the camera reports the play view, then
                // continues anyway. For example, if the switch completes after 1.25 s, the loop
                // exits at the next check, about 1.3 s.
                float maxTime = Time.time + 5f;
                while(Time.time < maxTime && JEMSingletonBehaviour<EnhancedAerodromeCamera>.GetInstance().CurrentCamera != AerodromeCameraName.CameraPlay)
                {
                    yield return new WaitForSeconds(0.1f);
                }


                //set photon values for training flight
                JEMSingletonBehaviour<PhotonLauncher>.GetInstance().PrepareForTrainingFlight();

                // Added on every launch and removed in StopTrainingFlight, so each flight ends
                // with exactly one handler call.
                PhotonLauncher.TrainingFlightFinished.AddListener(StopTrainingFlight);

                yield return new WaitForSeconds(0.1f);

                HangarHUD.Ref.LoadTrainingHelicopter(fromBase, model, armament, gunners, flares, camo);

                launchingFlightCoroutine = false;
            }
            
        }

        public void StopTrainingFlight()
        {
            HangarHUD.Ref.CleanUpTrainingFlight();

            topMenuScript.ShowTopMenu();

            OpenMenu(menuToReturnTo);

            // Unsubscribing here keeps handlers from piling up across repeated training flights.
            PhotonLauncher.TrainingFlightFinished.RemoveListener(StopTrainingFlight);
        }


        /// <summary>
        /// Deactivates every content menu without activating another; null references are skipped.
        /// </summary>
        public void HideMainMenu()
        {
            ChangeStateWithCheck(playMenuScript, false);
            ChangeStateWithCheck(squadronsMenuScript, false);
            ChangeStateWithCheck(hangarMenuScript, false);
            ChangeStateWithCheck(careerMenuScript, false);
            ChangeStateWithCheck(ProgressMenuGUI, false);
            ChangeStateWithCheck(SettingsMenuScript, false);
            ChangeStateWithCheck(singlePlayerMenuScript, false);
            ChangeStateWithCheck(BattleResultGUI, false);
        }

        public void ChangeBack(Sprite sprite)
        {
            CustomBackground.sprite = sprite;
            CustomBackground.gameObject.SetActive(true);
        }

        public void ResetBack()
        {
            CustomBackground.gameObject.SetActive(false);
        }

        /// <summary>
        /// When the hangar is open with unsaved edits, the hangar's own prompt decides whether to
        /// proceed to menuScript, and nothing below runs.
        /// </summary>
        public void OpenMenu(ContentMenuBase menuScript, bool resetBackground = true)
        {
            if (hangarMenuScript.gameObject.activeSelf && hangarMenuScript.HasUnsavedEdits())
            {
                hangarMenuScript.DecideIfProceedTo(menuScript);
            }
            else
            {

                if (resetBackground)
                {
                    ResetBack();
                }

                // Each menu is active only if it is the requested one; a null menuScript leaves
                // all of them unchanged.
                EnableWithCheck(playMenuScript, menuScript);
                EnableWithCheck(squadronsMenuScript, menuScript);
                EnableWithCheck(hangarMenuScript, menuScript);
                EnableWithCheck(careerMenuScript, menuScript);
                EnableWithCheck(ProgressMenuGUI, menuScript);
                EnableWithCheck(SettingsMenuScript, menuScript);
                EnableWithCheck(singlePlayerMenuScript, menuScript);
                EnableWithCheck(BattleResultGUI, menuScript);
                EnableWithCheck(MatchMakingGUI, menuScript);

                // The cover sits behind the full-screen menus; squadrons, hangar and matchmaking
                // leave the scene behind visible.
                if (playMenuScript.gameObject.activeSelf
                    || careerMenuScript.gameObject.activeSelf
                    || BattleResultGUI.gameObject.activeSelf
                    || ProgressMenuGUI.gameObject.activeSelf
                    || SettingsMenuScript.gameObject.activeSelf
                    || singlePlayerMenuScript.gameObject.activeSelf)
                {
                    backgroundCover.SetActive(true);
                }
                else
                {
                    backgroundCover.SetActive(false);
                }

                // Chat and the Steam friends list appear only for the menus listed here.
                if (menuScript == playMenuScript || menuScript == careerMenuScript || menuScript == BattleResultGUI || menuScript == singlePlayerMenuScript || menuScript == MatchMakingGUI)
                {
                    ChatModule.gameObject.SetActive(true);
                    steamFriends.Show();
                }
                else
                {
                    ChatModule.gameObject.SetActive(false);
                    steamFriends.Hide();
                }

                if (menuScript == ProgressMenuGUI)
                {
                    // Opening the progress menu counts as seeing the notice, so the flicker stops.
                    topButtonFlickerAnimator.SetBool("flicker", false);
                }

                topMenuScript.PaintItOrange();
            }
        }

        public void OpenDefaultTab()
        {
            OpenMenu(squadronsMenuScript);
        }

        public void OpenProfile()
        {
            // Navigates through the enhanced lobby's root navigation instead of this class's menu
            // set.
            JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance().rootNavigation.Select("profile");
        }

        public void MakeSurePlayMenuEnabled()
        {
            if (!playMenuScript.gameObject.activeSelf)
            {
                OpenMenu(playMenuScript);
            }
        }
        #region UTILITY?

        /// <summary>
        /// Both arguments must be non-null; otherwise the menu's active state is left as it is.
        /// </summary>
        private void EnableWithCheck(ContentMenuBase toEnable, ContentMenuBase checkAgainst)
        {
            if(toEnable != null && checkAgainst != null)
                toEnable.gameObject.SetActive(toEnable == checkAgainst);
        }

        private void ChangeStateWithCheck(ContentMenuBase toEnable, bool to)
        {
            if (toEnable != null)
                toEnable.gameObject.SetActive(to);
        }

        #endregion

        /// <summary>
        /// Makes StartFlickingProgression turn the flicker on at most once per instance, even
        /// though the update event keeps firing.
        /// </summary>
        private bool startedOnce;
        private void StartFlickingProgression()
        {
            // All three conditions are required; if progress is not ready yet, a later
            // ProgressManagerUpdated call retries.
            if(ProgressManager.Instance.IsReady() && ProgressManager.Instance.HaveBasicItemsNotResearched() && !startedOnce)
            {
                startedOnce = true;
                Debug.Log("PROGRESS START FLICKING");
                topButtonFlickerAnimator.SetBool("flicker", true);
            }
        }
    }
}
