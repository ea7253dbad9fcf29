/*
 * Drives the main menu: its buttons start offline play, toggle an online server browser, open
 * settings or raise the quit confirmation. Opening the browser or pressing retry stops any build
 * in progress and starts BuildServerSelection. That coroutine shows a loading panel and polls
 * EnhancedServerList every frame until the list reports downloaded or failed. It then either shows
 * the failure panel with an error sound, or replaces the previous server entries with filled-in
 * copies of a hidden template. The _buildWorker handle keeps at most one build running, and
 * _serverInstances holds the entries to destroy on the next rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Audio;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    public class EnhancedGUIMainMenu : JEMSingletonBehaviour<EnhancedGUIMainMenu>
    {
        public UIFadeAnimation rootPanel;

        [Space] 
        
        public Button gamePlayOffline;
        public Button gamePlayOnline;
        public Button gameSettingsButton;
        public Button gameExitButton;
        
        [Space] 
        
        public UIFadeAnimation serverServerRoot;
        public UIFadeAnimation selectServerPanel;
        public RectTransform selectServerContent;
        public GameObject selectServerPrefab;

        [Space] 
        
        public UIFadeAnimation loadingServersPanel;
        public UIFadeAnimation loadingServersFailedPanel;
        public Button loadingServersRetryButton;
        
        [Space] 
        
        public GameObject socialLinksRoot;
        
        /// <summary>
        /// Handle of the running BuildServerSelection coroutine; the coroutine sets it back to null
        /// when it finishes, so callers can stop an old build before starting a new one.
        /// </summary>
        Coroutine _buildWorker;
        
        /// <summary>
        /// Entries made by the last successful build; they are destroyed and the list cleared
        /// before each rebuild, so entries never pile up.
        /// </summary>
        readonly List<GameObject> _serverInstances = new List<GameObject>();

        public bool IsActive { get; private set; } = false;

        protected override void OnAwake()
        {
            gamePlayOffline.onClick.AddListener(OnPlayOffline);
            gamePlayOnline.onClick.AddListener(OnPlayOnline);
            gameSettingsButton.onClick.AddListener(OnGameSettings);
            gameExitButton.onClick.AddListener(OnGameExit);
            loadingServersRetryButton.onClick.AddListener(OnRetryServerLoading);
            // Sets the starting state: the browser root and both loading panels hidden, with the
            // list panel marked visible inside the hidden root.
            selectServerPanel.SetActive(true, true);
            serverServerRoot.SetActive(false, true);
            loadingServersPanel.SetActive(false, true);
            loadingServersFailedPanel.SetActive(false, true);
            // The template stays inactive; each clone is activated only after its label and button
            // are set up.
            selectServerPrefab.SetActive(false);
        }

        void OnRetryServerLoading()
        {
            // Clicks are ignored while the loading panel is showing, so a load in progress is not
            // restarted.
            if (loadingServersPanel.IsActive) return;
            EnhancedServerList.GetInstance().RefreshServerList();
            if (_buildWorker != null) StopCoroutine(_buildWorker);
            // Waits half a second before polling the list's status flags.
            _buildWorker = StartCoroutine(BuildServerSelection(0.5f));
        }

        public void SetServerSelectionActive(bool activeState)
        {
            rootPanel.SetActive(activeState);
            IsActive = activeState;
            // Closing the menu also hides the inner panels, so none stays visible after the root
            // fades out.
            if (!activeState)
            {
                loadingServersPanel.SetActive(false);
                loadingServersFailedPanel.SetActive(false);
                selectServerPanel.SetActive(false);
            }
        }

        IEnumerator BuildServerSelection(float wait = 0f)
        {
            loadingServersPanel.SetActive(true);
            loadingServersFailedPanel.SetActive(false);
            selectServerPanel.SetActive(false);
            yield return new WaitForSeconds(wait);
            while (!EnhancedServerList.GetInstance().IsDownloaded && !EnhancedServerList.GetInstance().IsFailed) yield return new WaitForEndOfFrame();
            loadingServersPanel.SetActive(false);
            // One frame passes between hiding the loading panel and showing the result.
            yield return new WaitForEndOfFrame();
            if (EnhancedServerList.GetInstance().IsFailed)
            {
                EnhancedAudio.PlayUI(EnhancedAudio.GetInstance().UIErrorNoise);
                loadingServersFailedPanel.SetActive(true);
            }
            else
            {
                EnhancedServerListCollection collection = EnhancedServerList.GetInstance().Collection;
                // Old entries are destroyed first, so a rebuild after Retry or reopening shows
                // each server once.
                for (int i = 0; i < _serverInstances.Count; i++)
                {
                    Destroy(_serverInstances[i].gameObject);
                }
                _serverInstances.Clear();
                for (int i = 0; i < collection.Servers.Count; i++)
                {
                    EnhancedServerReference server = collection.Servers[i];
                    GameObject go = Instantiate(selectServerPrefab, selectServerContent);
                    go.transform.ResetLocalPosition();
                    Transform select = go.transform.Find("Select");
                    TextMeshProUGUI text = select.GetComponentInChildren<TextMeshProUGUI>();
                    // Label reads "Name (Region)" from the server's fields.
                    text.text = $"{server.Name} ({server.Region})";
                    // server is declared inside the loop, so each lambda captures its own entry
                    // and each button starts that entry's server.
                    select.GetComponentInChildren<Button>().onClick.AddListener(() => EnhancedMaster.GetInstance().StartWithMaster(server));
                    go.SetActive(true);
                    _serverInstances.Add(go);
                }
                // now we can activate the servers panel to display it
                selectServerPanel.SetActive(true);
            }
            _buildWorker = null;
        }

        void OnPlayOffline()
        {
            EnhancedMaster.GetInstance().StartWithOfflineMode();
        }

        void OnPlayOnline()
        {
            // Each press toggles the browser; closing it only stops the build in progress.
            serverServerRoot.SetActive(!serverServerRoot.IsActive);
            if (_buildWorker != null) StopCoroutine(_buildWorker);
            if (serverServerRoot.IsActive)
            {
                // Hides the stale list until the new build shows it again.
                selectServerPanel.SetActive(false, true); 
                _buildWorker = StartCoroutine(BuildServerSelection(0.75f));
            }
        }

        void OnGameSettings()
        {
            CombatHelicopters.GUI.MenuController.Ref.OpenSettings();
        }

        void OnGameExit()
        {
            Debug.Log("Quit();");
            EnhancedGUIQuitConfirm.GetInstance().SetQuitConfirmPanel(true);
        }
    }
}
