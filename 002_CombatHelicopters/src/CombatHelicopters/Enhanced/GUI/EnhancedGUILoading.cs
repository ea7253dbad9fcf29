/*
 * Runs the full-screen loading overlay shown while a battle map loads. Activate is called from
 * outside: it resets the flags, picks splash art for the launcher's loaded map and fills in the
 * mission details. It then hides every panel and fades them in step by step in a coroutine. When
 * the launcher raises its battle-loaded event, a second coroutine switches to a static cover and a
 * "press any key" prompt. Update sends a key press to TryContinue, which either finishes right
 * away or waits until the cover hides. Finishing closes the overlay, tells the launcher, and may
 * start combat; moving to a lobby or aerodrome scene also closes it.
 */
using System;
using System.Collections;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    public sealed class EnhancedGUILoading : JEMSingletonBehaviour<EnhancedGUILoading>
    {
        [Header("Objects References")]
        [SerializeField] private UIFadeAnimation rootPanel;
        [SerializeField] private UIFadeAnimation backgroundDarkPanel;
        [SerializeField] private UIFadeAnimation backgroundArtPanel;
        [SerializeField] private Image backgroundArtImage;
        [SerializeField] private UIFadeAnimation backgroundStaticCoverPanel;
        [SerializeField] private Image staticCoverImage;
        [SerializeField] private UIFadeAnimation infoPanel;
        [Space]
        [SerializeField] private GameObject missionDetailsPanel;
        [SerializeField] private TextMeshProUGUI objectivesText;
        [SerializeField] private TextMeshProUGUI rulesText;
        [SerializeField] private TextMeshProUGUI notesText;
        [Space]
        [SerializeField] private UIFadeAnimation loadingAnimationPanel;
        [SerializeField] private UIFadeAnimation pressAnyKeyInfo;
        
        [Header("Settings")]
        [SerializeField] private Sprite defaultArt;
        [SerializeField] private EnhancedMapSplashArt[] splashArts;
        
        /// <summary>
        /// Set true only after the battle has loaded, so key presses during the loading phase are
        /// ignored by Update.
        /// </summary>
        private bool _waitForInput;
        /// <summary>
        /// True for the 1.5-second window in which the static cover is showing; a key press in that
        /// window is deferred, not handled at once.
        /// </summary>
        private bool _staticCoverIsShown;
        /// <summary>
        /// Records a key press that arrived while the cover was shown, so DelayedLoadingCompletion
        /// can finish the continue once the cover hides.
        /// </summary>
        private bool _isContinuing;

        /// <summary>
        /// Finds the first splash entry whose map name matches exactly and is case-sensitive, so
        /// with duplicates the earlier entry wins. When nothing matches, defaultArt is used for
        /// both the art image and the static cover. A null name throws before the search.
        /// </summary>
        private void GetBackImage([NotNull] in string mapName, out Sprite artImage, out Sprite staticCoverImage)
        {
            if (mapName is null)
            {
                throw new ArgumentNullException(nameof(mapName));
            }

            for (int i = 0; i < splashArts.Length; i++)
            {
                EnhancedMapSplashArt entry = splashArts[i];

                if (entry.mapName == mapName)
                {
                    artImage = entry.artImage;
                    staticCoverImage = entry.image;
                    return;
                }
            }
            
            artImage = defaultArt;
            staticCoverImage = defaultArt;
        }

        /// <summary>
        /// Subscribes to the battle-loaded event and to scene changes for the singleton's lifetime;
        /// OnSingletonDestroyed removes both subscriptions.
        /// </summary>
        protected override void OnAwake()
        {
            PhotonLauncher.BattleWasLoaded.AddListener(OnBattleWasLoaded);

            SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        protected override void OnSingletonDestroyed()
        {
            PhotonLauncher.BattleWasLoaded.RemoveListener(OnBattleWasLoaded);

            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        }

        /// <summary>
        /// Reacts to input only when the root panel is active and the battle-loaded sequence has
        /// enabled input.
        /// </summary>
        private void Update()
        {
            if (rootPanel.IsActive == false)
            {
                return;
            }

            if (_waitForInput == false)
            {
                return;
            }

            if (Input.anyKeyDown)
            {
                TryContinue();
            }
        }

        /// <summary>
        /// Ignores both arguments and reads the active scene name in lower case, so "Lobby" or
        /// "MainAerodrome" matches as well as "lobby".
        /// </summary>
        private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
        {
            var sceneName = SceneManager.GetActiveScene()
                                        .name.ToLower();

            if (sceneName.Contains("lobby") || sceneName.Contains("aerodrome"))
            {
                Deactivate();
            }
        }

        private void OnBattleWasLoaded()
        {
            Debug.Log("EnhancedGUILoading.OnBattleLoading");
            StartCoroutine(DelayedLoadingCompletion());
        }

        /// <summary>
        /// Timeline from the battle-loaded event: at 0 s the art panel hides. At 1 s the cover and
        /// the prompt appear, input is enabled and the spinner hides. At 2.5 s the dark panel and
        /// the cover hide. If a key came in between 1 s and 2.5 s, the continue runs at that point.
        /// </summary>
        private IEnumerator DelayedLoadingCompletion()
        {
            backgroundArtPanel.SetActive(false);

            yield return new WaitForSeconds(1.0f);

            _waitForInput = true;
            _staticCoverIsShown = true;
            _isContinuing = false;
            backgroundStaticCoverPanel.SetActive(true);
            loadingAnimationPanel.SetActive(false);
            pressAnyKeyInfo.SetActive(true);

            yield return new WaitForSeconds(1.5f);

            backgroundDarkPanel.SetActive(false);
            backgroundStaticCoverPanel.SetActive(false);
            _staticCoverIsShown = false;

            if (_isContinuing)
            {
                OnContinue();
            }
        }

        /// <summary>
        /// While the cover shows, only the info panel is hidden and the continue waits for
        /// DelayedLoadingCompletion; after that, a key press continues at once.
        /// </summary>
        private void TryContinue()
        {
            if (_staticCoverIsShown)
            {
                _isContinuing = true;
                infoPanel.SetActive(false);
            }
            else
            {
                OnContinue();
            }
        }

        /// <summary>
        /// Deactivate runs first so Update stops waiting for input. Combat is started only when the
        /// room is still waiting and this client is the room boss.
        /// </summary>
        private void OnContinue()
        {
            Deactivate();

            PhotonLauncher.GetInstance()
                          .OnLoadingScreenClosed();

            if (PhotonLauncher.GetInstance()
                              .IsRoomWaiting())
            {
                if (PhotonLauncher.GetInstance()
                                  .IsRoomBoss())
                {
                    IngameHUD.Ref.OnStartCombat();
                }
            }
        }

        /// <summary>
        /// Flags are cleared before anything else so input from an earlier load cannot leak into
        /// this one.
        /// </summary>
        public void Activate()
        {
            _waitForInput = false;
            _staticCoverIsShown = false;
            _isContinuing = false;

            string mapName = PhotonLauncher.GetInstance()
                                           .LoadedMapName;

            GetBackImage(in mapName, out Sprite artImage, out Sprite staticCoverSprite);
            
            backgroundArtImage.sprite = artImage;
            staticCoverImage.sprite = staticCoverSprite;

            // Mission details appear only for non-historical loads; the check below reads the
            // panel's own active flag to decide whether to fill its texts.
            missionDetailsPanel.SetActive(PhotonLauncher.GetInstance().LoadingHistorical == false);

            if (missionDetailsPanel.activeSelf)
            {
                // A map name ending in "_night" asks for the night variant of the display info,
                // e.g. "harbor_night" passes true.
                GUIHelper.GetMapDisplayInfo(
                    mapName,
                    mapName.EndsWith("_night"),
                    out string objectives,
                    out string rules,
                    out string notes);

                objectivesText.text = objectives;
                rulesText.text = rules;
                notesText.text = notes;
            }
            
            // Each child panel is switched off with the extra true argument before the coroutine
            // fades them back in.
            rootPanel.SetActive(true);
            backgroundArtPanel.SetActive(false, true);
            backgroundDarkPanel.SetActive(false, true);
            backgroundStaticCoverPanel.SetActive(false, true);
            infoPanel.SetActive(false, true);
            loadingAnimationPanel.SetActive(false, true);
            pressAnyKeyInfo.SetActive(false, true);
            StartCoroutine(ActivationActivation());
        }

        /// <summary>
        /// Fades in the dark background, then the art after 1 s, the info panel after another 0.5 s
        /// and the loading animation after a further 0.5 s, with the prompt kept hidden.
        /// </summary>
        private IEnumerator ActivationActivation()
        {
            backgroundDarkPanel.SetActive(true);

            yield return new WaitForSeconds(1.0f);

            backgroundArtPanel.SetActive(true);

            yield return new WaitForSeconds(0.5f);

            infoPanel.SetActive(true);
            
            yield return new WaitForSeconds(0.5f);
            
            loadingAnimationPanel.SetActive(true);
            pressAnyKeyInfo.SetActive(false);
        }

        /// <summary>
        /// Clearing the flags along with hiding the root stops Update and any deferred continue
        /// from reacting after the overlay closes.
        /// </summary>
        public void Deactivate()
        {
            _waitForInput = false;
            _staticCoverIsShown = false;
            _isContinuing = false;
            rootPanel.SetActive(false);
        }
    }
}
