/*
 * Boots the game from the entry scene into the lobby behind a loading screen. Awake keeps the
 * object alive across scene loads, and Start waits briefly and then runs LoadingWorker. Any
 * exception escaping that worker goes to CatchUnexpectedAndQuit, which logs it and shuts the game
 * down. LoadingWorker loads settings and makes the lobby scene loadable, either from the build
 * settings or from an asset bundle in streaming assets. It then loads the scene, hides the screen
 * and finally destroys this object.
 */
using System;
using System.Collections;
using CombatHelicopters.Client;
using CombatHelicopters.Photon;
using JEM.Unity;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace CombatHelicopters.Enhanced
{
    /// <summary>
    ///     Entry of game which serves loading screen if necessary.
    /// </summary>
    public sealed class EnhancedEntry : MonoBehaviour
    {
        #region InspectorFields

        [Header("UI")]
        public UIFadeAnimation loadingScreen;
        public TextMeshProUGUI loadingScreenText;

        #endregion

        public const string EntrySceneName = "Entry";
        public const string SceneName = "Lobby";
        public const string BundleName = "content0";

        public static bool EntryPassed { get; private set; }

        private void Awake()
        {
            // Without this, the object would be unloaded with the entry scene before LoadingWorker
            // finishes; it is destroyed explicitly at the end of the worker instead.
            DontDestroyOnLoad(gameObject);

            loadingScreen.SetActive(false, true);

            // Set as soon as this component wakes and never reset in this class.
            EntryPassed = true;
        }

        private IEnumerator Start()
        {
            yield return new WaitForSeconds(0.5f);

            yield return JEMOperation.WaitForCoroutineCatchException(LoadingWorker(), CatchUnexpectedAndQuit);
        }

        private IEnumerator ReportStatus([NotNull] string status)
        {
            if (status == null) throw new ArgumentNullException(nameof(status));

            loadingScreenText.text = status.ToUpper();

            yield return loadingScreenText.text;
        }

        private IEnumerator LoadingWorker()
        {
            loadingScreen.SetActive(true);
            yield return new WaitForSeconds(0.4f);

            yield return ReportStatus("STARTING");


            yield return InitializeSettings();

            yield return new WaitForSeconds(0.1f);

            // The bundle is only tried when the scene can't already be loaded, for example when it
            // is not in the build settings.
            if (!Application.CanStreamedLevelBeLoaded(SceneName))
            {
                var bundlePath = Application.streamingAssetsPath + "/" + BundleName;
                if (!System.IO.File.Exists(bundlePath))
                    throw new System.IO.FileNotFoundException("Lobby bundle file not found.", bundlePath);

                UnityEngine.Debug.Log($"Loading bundle of {SceneName} from {bundlePath}");

                var bundleRequest = AssetBundle.LoadFromFileAsync(bundlePath);
                yield return bundleRequest;

                // A failed load leaves assetBundle null, so the worker stops here with an
                // exception that ends in a quit.
                if (bundleRequest == null || bundleRequest.assetBundle == null)
                    throw new InvalidOperationException("Failed to load asset bundle at " + bundlePath);

                if (!bundleRequest.assetBundle.isStreamedSceneAssetBundle)
                    throw new InvalidOperationException("Loaded " + SceneName + " bundle=" + bundlePath +
                                                        " is not a streamed scene.");


                // The bundle must list the lobby scene at this exact asset path.
                if (!bundleRequest.assetBundle.GetAllScenePaths().Contains("Assets/Heliborne/Scenes/Lobby.unity"))
                    throw new InvalidOperationException("Loaded " + SceneName + " bundle=" + bundlePath +
                                                        " does not contain Aerodrome scene.");
            }


            // Checked again after any bundle load, because only a loaded bundle holding the scene
            // makes it loadable by name.
            if (!Application.CanStreamedLevelBeLoaded(SceneName))
                throw new InvalidOperationException(
                    $"Application can't load target level `{SceneName}`. Is target scene defined in build settings?");

            UnityEngine.Debug.Log($"Loading lobby scene of name '{SceneName}'.");
            var levelRequest = SceneManager.LoadSceneAsync(SceneName);

            yield return levelRequest;

            loadingScreen.SetActive(false);

            yield return new WaitForSeconds(1f);

            Destroy(gameObject);
        }

        /// <summary>
        /// Loads the saved settings and then the special settings from the data folder, and waits
        /// for the end of the frame before the worker moves on.
        /// </summary>
        private IEnumerator InitializeSettings()
        {
            GameSettings.LoadValues();
            GameSettings.TryLoadSpecialSettings(Application.dataPath);

            yield return new WaitForEndOfFrame();
        }

        public static void CatchUnexpectedAndQuit(Exception exception)
        {
            // A null exception is only logged, and the game keeps running.
            if (exception == null)
            {
                UnityEngine.Debug.LogError("CatchUnexceptedAndQuit has been called without providing exception.");
                return;
            }

            UnityEngine.Debug.LogException(exception);
            UnityEngine.Debug.LogError("FATAL ERROR OCCURRED. QUITTING.");

            Quit();
        }

        public static void CatchUnexpectedAndQuit([NotNull] string exception)
        {
            if (exception == null) throw new ArgumentNullException(nameof(exception));

            // A null message throws above, but an empty one is ignored without quitting.
            if (string.IsNullOrEmpty(exception)) return;

            UnityEngine.Debug.LogError("An unexpected problem occured: " + exception);
            UnityEngine.Debug.LogError("FATAL ERROR OCCURED. QUITTING.");

            Quit();
        }

        /// <summary>
        /// Both catch helpers end here, and the quit itself is handed to PhotonLauncher.QuitGame.
        /// </summary>
        public static void Quit()
        {
            UnityEngine.Debug.Log(nameof(Quit) + "();");
            PhotonLauncher.QuitGame();
        }
    }
}
