/*
 * Reloads the lobby scene behind a restoring screen while game time is paused. RestoreLobby shows
 * the screen, sets timeScale to 0 and waits one second. It loads the scene unless the launcher
 * reports being in the hangar. In both cases it sets timeScale back to 1 and hides the screen one
 * second later.
 */
using System.Collections;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using UnityEngine;

using AsyncOperation = UnityEngine.AsyncOperation;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace CombatHelicopters.Enhanced
{
    /// <summary>
    /// Restores lobby scene.
    /// </summary>
    public sealed class EnhancedLobbyRestoring : JEMSingletonBehaviour<EnhancedLobbyRestoring>
    {
        [Header("UI")]
        public UIFadeAnimation lobbyRestoringScreen;
        public UIFadeAnimation lobbyPostRestoringScreen;

        protected override void OnAwake()
        {
        }

        public IEnumerator RestoreLobby()
        {
            lobbyRestoringScreen.SetActive(true);

            Time.timeScale = 0f;
            yield return new WaitForSecondsUnscaled(1f);

            if (PhotonLauncher.GetInstance().IsHangar)
            {
                Debug.LogError("Can't restore lobby because we are already in hangar.");
            }
            else
            {
                Debug.Log("Restoring lobby scene of name 'Lobby'.");
                var levelRequest = SceneManager.LoadSceneAsync(EnhancedEntry.SceneName);
                yield return levelRequest;
            }

            Time.timeScale = 1f;
            // Runs as a separate coroutine, so RestoreLobby finishes without waiting for the
            // screen to close.
            StartCoroutine(DisableScreen());
        }

        private IEnumerator DisableScreen()
        {
            yield return new WaitForSecondsUnscaled(1f);

            lobbyRestoringScreen.SetActive(false);
        }
    }
}
