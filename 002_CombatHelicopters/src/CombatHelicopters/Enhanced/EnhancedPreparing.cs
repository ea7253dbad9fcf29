/*
 * Boots the core systems once and refreshes them each time the lobby scene is loaded again.
 * OnAwake sends the game back to the entry scene if entry was not passed; otherwise it hooks
 * scene-load and Unity log handlers and keeps the object across scenes, and a failure at that
 * point shows a quit panel and stops Start from running the sequence. Start then runs
 * PreparingWorker, which loads localization, core data bundles, staged SingletonSystemPreparing
 * events around Photon setup, the lobby and player data, and finally opens server selection. Once
 * WasPreparedOnce is set, each lobby scene load runs ReinitializeWorker instead, and quitting the
 * application unhooks the handlers and copies the raw logs.
 */
using System;
using System.Collections;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Core.Debugging;
using JEM.Unity;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace CombatHelicopters.Enhanced {
    public sealed class EnhancedPreparing : JEMSingletonBehaviour<EnhancedPreparing> {
        /// <summary>
        /// Static, so it survives scene reloads. It is set at the end of PreparingWorker; after
        /// that, a second instance quits in Start, and OnSceneLoaded runs ReinitializeWorker.
        /// </summary>
        public static bool WasPreparedOnce {get; private set;}

        [Header("UI Settings")]
        public UIFadeAnimation loadingPanel;
        public TextMeshProUGUI loadingStatus;
        [Space]
        public UIFadeAnimation fatalQuitContinuePanel;
        public Button fatalQuitButton;
        [Space]
        public GameObject photonRoot;

        private bool _quit;

        protected override void OnAwake() {
            // Returns before InitializeCritical, so no handlers are hooked and the object is not
            // marked DontDestroyOnLoad.
            if (!EnhancedEntry.EntryPassed) {
                SceneManager.LoadScene(EnhancedEntry.EntrySceneName);
                return;
            }

            loadingPanel.SetActive(true, true);
            fatalQuitButton.onClick.AddListener(Quit);

            try {
                InitializeCritical();
            } catch (Exception e) {
                Debug.LogException(e);

                // Blocks Start from running the preparing sequence, leaving the fatal panel's quit
                // button as the only way on.
                _quit = true;

                loadingStatus.text = "FAILED TO INITIALIZE CRITICAL SYSTEMS";
                fatalQuitContinuePanel.SetActive(true);
            }
        }

        private void OnApplicationQuit() {
            DeinitializeCritical();
        }

        private void Quit() {
            Debug.Log("Quit();");
            PhotonLauncher.QuitGame();
        }

        /// <summary>
        /// Start runs as a coroutine. After a one-second wait, the whole sequence runs inside
        /// JEMOperation.WaitForCoroutineCatchException, with EnhancedEntry.CatchUnexpectedAndQuit
        /// as the handler for exceptions thrown by the loaders.
        /// </summary>
        private IEnumerator Start() {
            if (_quit)
                yield break;

            if (WasPreparedOnce) {
                EnhancedEntry.CatchUnexpectedAndQuit("Game was already prepared, yet there was another core manager spawned.");
                yield break;
            }

            yield return new WaitForSeconds(1f);
            yield return JEMOperation.WaitForCoroutineCatchException(PreparingWorker(), EnhancedEntry.CatchUnexpectedAndQuit);
        }

        // ------------------------------------------------------

        private IEnumerator ReportStatus([NotNull] string status) {
            return ReportStatus(status, false);
        }

        /// <summary>
        /// An iterator, so nothing runs until the caller yields it, and the null check is also
        /// deferred until then. It sets the upper-cased text and yields once so that a frame
        /// passes, and only then shows or hides the fatal panel.
        /// </summary>
        private IEnumerator ReportStatus([NotNull] string status, bool isFatal) {
            if (status == null)
                throw new ArgumentNullException(nameof(status));

            loadingStatus.text = status.ToUpper();

            yield return loadingStatus.text;
            fatalQuitContinuePanel.SetActive(isFatal);
        }

        // ------------------------------------------------------

        private IEnumerator PreparingWorker() {
            loadingPanel.SetActive(true);

            // Localization loads first because every later status text comes from
            // Localization.Get; for that reason this one label is a literal.
            yield return ReportStatus("LOCALIZATION");
            yield return InitializeLocalization();

            yield return ReportStatus(Localization.Get("Preparing.Status.Wait"));
            yield return new WaitForSeconds(0.1f);

            yield return ReportStatus(Localization.Get("Preparing.Status.LoadingCoreResources"));
            yield return LoadCoreResources();

            yield return ReportStatus(Localization.Get("Preparing.Status.PreparingSystems"));

            // BeforePhoton steps run while photonRoot is still inactive. AfterPhoton steps run
            // only after the launcher's PrepareBeforePlatform has finished.
            yield return SingletonSystemPreparing.ExecuteAllEvents("BEFORE PHOTON", reference => reference.BeforePhoton, _ => { });

            yield return ReportStatus(Localization.Get("Preparing.Status.InitializingCore"));
            // The Photon objects stay inactive until this point; activating the root wakes its
            // components before the launcher is fetched from it.
            photonRoot.SetActive(true);

            var launcher = photonRoot.GetComponent<PhotonLauncher>();
            yield return launcher.PrepareBeforePlatform();

            yield return ReportStatus(Localization.Get("Preparing.Status.ApplyingSystems"));
            yield return SingletonSystemPreparing.ExecuteAllEvents("AFTER PHOTON", reference => reference.AfterPhoton, _ => { });

            yield return ReportStatus(Localization.Get("Preparing.Status.PreparingLobby"));
            yield return EnhancedLobby.GetInstance().LoadLobby();

            yield return ReportStatus(Localization.Get("Preparing.Status.InitializingPlayer"));
            yield return InitializePlayer();

            // Set before the final status and server selection, so any lobby scene load from now
            // on triggers ReinitializeWorker.
            WasPreparedOnce = true;

            yield return ReportStatus(Localization.Get("Preparing.Status.Done"));
            yield return new WaitForSeconds(0.5f);
            loadingPanel.SetActive(false);

            EnhancedGUIMainMenu.GetInstance().SetServerSelectionActive(true);
        }

        /// <summary>
        /// Runs on lobby reloads after the first preparation. It shows the post-restoring screen
        /// and runs both reinitialize stages in order. It reloads the lobby inside its own
        /// exception wrapper, because this worker is started from OnSceneLoaded and not from Start,
        /// and then resets the aerodrome camera.
        /// </summary>
        private IEnumerator ReinitializeWorker() {
            EnhancedLobbyRestoring.GetInstance().lobbyPostRestoringScreen.SetActive(true);
            loadingPanel.SetActive(true);

            yield return ReportStatus(Localization.Get("Preparing.Status.RefreshingSystems"));
            yield return SingletonSystemPreparing.ExecuteAllEvents("REINITIALIZE", reference => reference.ReinitializeFirst, _ => { });

            yield return SingletonSystemPreparing.ExecuteAllEvents("REINITIALIZE (SECOND)", reference => reference.ReinitializeSecond, _ => { });

            yield return ReportStatus(Localization.Get("Preparing.Status.PreparingLobby"));
            yield return JEMOperation.WaitForCoroutineCatchException(EnhancedLobby.GetInstance().LoadLobby(), EnhancedEntry.CatchUnexpectedAndQuit);

            EnhancedAerodromeCamera.GetInstance().SwitchToDefault(false);

            yield return ReportStatus(Localization.Get("Preparing.Status.Done"));
            yield return new WaitForSeconds(0.5f);
            loadingPanel.SetActive(false);
        }

        // ------------------------------------------------------

        private void InitializeCritical() {
            // Both handlers are removed again in DeinitializeCritical when the application quits.
            SceneManager.sceneLoaded += OnSceneLoaded;
            Application.logMessageReceived += OnUnityLog;

            JEMLogger.ClearLoggerDirectory();

            // Keeps this object and its hooked handlers alive across scene loads, which
            // OnSceneLoaded and ReinitializeWorker depend on.
            DontDestroyOnLoad(gameObject);

            Debug.Log("Hello, Heliborne.");
        }

        private void DeinitializeCritical() {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Application.logMessageReceived -= OnUnityLog;

            DumpRawLogFiles.CopyRawLogs();
        }

        // ------------------------------------------------------

        private IEnumerator InitializeLocalization() {
            yield return Localization.LoadAllAsync();

            // The language comes from the platform controller and is applied only after all
            // localization tables are loaded.
            Localization.SetLanguage(EnhancedPlatform.GetController().GetLanguage());

            yield return new WaitForEndOfFrame();
        }

        private IEnumerator LoadCoreResources() {
            // The core bundle holds the tech tree and awards JSON. A missing bundle or asset
            // throws, which ends the sequence through the handler set in Start.
            var file = Application.streamingAssetsPath + "/content4";

            AssetBundleCreateRequest bundleOperation = AssetBundle.LoadFromFileAsync(file);

            yield return bundleOperation;

            if (bundleOperation.assetBundle == null)
                throw new NullReferenceException("Failed to load assets bundle from '" + file + "'.");

            AssetBundleRequest assetOperation = bundleOperation.assetBundle.LoadAssetAsync<TextAsset>("tech_tree.json");

            yield return assetOperation;

            // The pattern match fails both when the asset is null and when it is of another type.
            if (!(assetOperation.asset is TextAsset techTreeAsset))
                throw new NullReferenceException("Failed to load resource of type TextAsset(tech_tree) from bundle of file '" + file + "'.");

            Debug.Log("Asset of name tech_tree loaded from '" + file + "'.");

            ProgressManager.GetInstance().ProvideRawTechTreeData(techTreeAsset.text);

            assetOperation = bundleOperation.assetBundle.LoadAssetAsync<TextAsset>("awards.json");

            yield return assetOperation;

            if (!(assetOperation.asset is TextAsset awardsAsset))
                throw new NullReferenceException("Failed to load resource of type TextAsset(awards) from bundle of file '" + file + "'.");

            Debug.Log("Asset of name awards loaded from '" + file + "'.");

            GameData.ProvideRawAwardsData(awardsAsset.text);

            // The helicopter collection comes from a separate bundle named by
            // EnhancedHelicopterCollection, and the callback hands it to HelicopterLoader.
            yield return LoadResourceFromSystemBundle<EnhancedHelicopterCollection>(EnhancedHelicopterCollection.BundleName, EnhancedHelicopterCollection.AssetName, asset => {
                HelicopterLoader.HelicopterCollection = asset;
            });
        }

        /// <summary>
        /// Generic form of the bundle load above. It checks its arguments when enumerated, loads
        /// the bundle file from streaming assets and then the named asset of TResourceType, throws
        /// if either is missing, and passes the asset to onLoaded. The logged time is Time.time
        /// since the start: a start at 3.25 and an end at 4.61 logs 1.4s.
        /// </summary>
        private IEnumerator LoadResourceFromSystemBundle<TResourceType>([NotNull] string bundleName, [NotNull] string assetName, [NotNull] Action<TResourceType> onLoaded) where TResourceType : Object {
            if (bundleName == null)
                throw new ArgumentNullException(nameof(bundleName));

            if (assetName == null)
                throw new ArgumentNullException(nameof(assetName));

            if (onLoaded == null)
                throw new ArgumentNullException(nameof(onLoaded));

            var bundleTime = Time.time;
            var file = Application.streamingAssetsPath + "/" + bundleName;

            AssetBundleCreateRequest bundleOperation = AssetBundle.LoadFromFileAsync(file);

            yield return bundleOperation;

            if (bundleOperation.assetBundle == null)
                throw new NullReferenceException("Failed to load assets bundle from '" + file + "'.");

            AssetBundleRequest assetOperation = bundleOperation.assetBundle.LoadAssetAsync<TResourceType>(assetName);

            yield return assetOperation;

            if (!(assetOperation.asset is TResourceType asset))
                throw new NullReferenceException($"Failed to load resource of type {typeof(TResourceType)} from bundle of file '{file}'.");

            Debug.Log($"Asset of name {assetName} loaded from '{file}' in time {Time.time - bundleTime:0.0}s.");
            onLoaded.Invoke(asset);
        }

        private IEnumerator InitializePlayer() {
            PlayerData.Initialize();

            // Player data initialization runs synchronously; the end-of-frame wait only gives this
            // step one frame.
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Mirrors each Unity log message into JEMLogger under the tag UNITY, with its stack trace.
        /// Exception maps to Fatal and Log to Info, and an unknown type throws.
        /// </summary>
        private void OnUnityLog(string condition, string trace, LogType type) {
            switch (type) {
                case LogType.Error:
                    JEMLogger.Append(JEMLogType.Err, condition, "UNITY", trace);
                    break;

                case LogType.Assert:
                    JEMLogger.Append(JEMLogType.Assert, condition, "UNITY", trace);
                    break;

                case LogType.Warning:
                    JEMLogger.Append(JEMLogType.Warn, condition, "UNITY", trace);
                    break;

                case LogType.Log:
                    JEMLogger.Append(JEMLogType.Info, condition, "UNITY", trace);
                    break;

                case LogType.Exception:
                    JEMLogger.Append(JEMLogType.Fatal, condition, "UNITY", trace);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        // ------------------------------------------------------

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode) {
            // Reads the active scene, not the scene just loaded, and matches its name against
            // EnhancedEntry.SceneName as a case-insensitive substring, so an additive load tests
            // whichever scene is active.
            var activeScene = SceneManager.GetActiveScene().name;
            var isLobby = activeScene.ToLower().Contains(EnhancedEntry.SceneName.ToLower());

            if (GameSettings.DebugModeBool)
                Debug.Log($"OnSceneLoaded isLobby={isLobby}, WasPreparedOnce={WasPreparedOnce}");

            // Before the first full preparation, a lobby load is ignored, since PreparingWorker
            // loads the lobby itself.
            if (isLobby && WasPreparedOnce)
                StartCoroutine(ReinitializeWorker());
        }
    }
}
