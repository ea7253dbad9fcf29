/*
 * Tracks the aerodrome scene's load state in a static property whose setter raises
 * OnAerodromeStateChanged only when the value changes. LoadAerodrome refuses to run unless the
 * state is NotLoaded. When the scene is not in the build, the worker first loads it from an asset
 * bundle in streaming assets and checks that bundle, then loads the scene as Single and brings the
 * lobby object across, and finally reports Loaded. Any later scene load that leaves a
 * non-aerodrome scene active resets the state to NotLoaded.
 */
#region

using JEM.Unity.Common;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

#endregion

namespace CombatHelicopters.Enhanced.Aerodrome
{
    public sealed class EnhancedAerodromeLoader : JEMSingletonBehaviour<EnhancedAerodromeLoader>
    {
        private const String SceneName = "Aerodrome";
        public const String BundleName = "content1";

        public static event AerodromeLoaded OnAerodromeStateChanged;

        /// <summary>
        /// The state is static, so it and its event outlive any single loader instance.
        /// </summary>
        private static EnhancedAerodromeState _currentStateValue = EnhancedAerodromeState.NotLoaded;

        public static EnhancedAerodromeState CurrentState
        {
            get => _currentStateValue;
            private set
            {
                if (_currentStateValue == value)
                {
                    return;
                }

                _currentStateValue = value;
                OnAerodromeStateChanged?.Invoke(value);
            }
        }

        protected override void OnAwake()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected override void OnSingletonDestroyed()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // Resetting through the property raises the event, so subscribers learn that the
            // aerodrome is gone.
            CurrentState = EnhancedAerodromeState.NotLoaded;
        }

        internal IEnumerator LoadAerodrome()
        {
            if (CurrentState != EnhancedAerodromeState.NotLoaded)
            {
                Debug.LogError($"Can't load aerodrome, {nameof(CurrentState)}={CurrentState}");
                yield break;
            }

            yield return LoadAerodromeWorker();

            yield return new WaitForEndOfFrame();
        }

        private IEnumerator LoadAerodromeWorker()
        {
            // Keeps the lobby object alive through the Single-mode load, which would otherwise
            // destroy it along with the old scenes.
            DontDestroyOnLoad(JEMSingletonBehaviour<EnhancedLobby>.GetInstance().gameObject);

            // Only when the scene is not in the build does it come from the bundle. Each failure
            // throws: missing file, failed load, a bundle that is not a scene bundle, or a bundle
            // without the expected scene path.
            if (!Application.CanStreamedLevelBeLoaded(SceneName))
            {
                String bundlePath = Application.streamingAssetsPath + '/' + BundleName;
                if (!File.Exists(bundlePath))
                {
                    throw new FileNotFoundException("Aerodrome bundle file not found.", bundlePath);
                }

                Debug.Log("Loading bundle of Aerodrome from " + bundlePath);

                AssetBundleCreateRequest bundleAsync = AssetBundle.LoadFromFileAsync(bundlePath);
                yield return bundleAsync;

                if (bundleAsync?.assetBundle == null)
                {
                    throw new InvalidOperationException("Failed to load asset bundle at " + bundlePath);
                }

                if (!bundleAsync.assetBundle.isStreamedSceneAssetBundle)
                {
                    throw new InvalidOperationException(
                        "Loaded Aerodrome bundle=" + bundlePath + " is not a streamed scene.");
                }

                String[] scenePaths = bundleAsync.assetBundle.GetAllScenePaths();

                if (!scenePaths.Contains("Assets/Heliborne/Scenes/Aerodrome.unity"))
                {
                    throw new InvalidOperationException(
                        "Loaded Aerodrome bundle=" + bundlePath + " does not contain Aerodrome scene.");
                }
            }

            // State turns to Loading only after the bundle checks pass, so a thrown check leaves
            // it NotLoaded.
            CurrentState = EnhancedAerodromeState.Loading;

            Debug.Log("Aerodrome will be loaded from scene Aerodrome", this);

            AsyncOperation loadAsync = SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Single);
            yield return loadAsync;

            Scene activeScene = SceneManager.GetSceneByName(SceneName);
            // Moves the lobby object back into the aerodrome scene, so it stops being
            // DontDestroyOnLoad and now belongs to that scene.
            SceneManager.MoveGameObjectToScene(
                JEMSingletonBehaviour<EnhancedLobby>.GetInstance().gameObject, activeScene);

            EnhancedGraphics.ApplyGraphicSettings();

            CurrentState = EnhancedAerodromeState.Loaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            // The comparison ignores case and matches any active scene name that contains the
            // aerodrome name. During the aerodrome load itself it matches, so the Loading state is
            // kept.
            if (!SceneManager.GetActiveScene().name.ToLower().Contains(SceneName.ToLower()))
            {
                CurrentState = EnhancedAerodromeState.NotLoaded;
            }
        }
    }
}
