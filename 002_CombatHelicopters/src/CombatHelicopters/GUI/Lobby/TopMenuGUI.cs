/*
 * Runs the lobby's top bar of menu buttons. Start binds eight buttons, each opening its menu
 * through MainMenuGUI.OpenMenu. OnEnable hides the play, stats, progression and matchmaking
 * buttons in offline play. PaintItOrange shows each button's "Image" child only while that
 * button's menu object is active. The bar as a whole is shown and hidden by toggling its own
 * GameObject.
 */
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby {
    public class TopMenuGUI : MonoBehaviour {

        public MainMenuGUI mainMenu;

        public Button playButton;
        public Button squadronsButton;
        public Button hangarButton;
        public Button statsButton;
        public Button progressionButton;
        public Button shopButton;
        public Button settingsButton;
        public Button SinglePlayerButton;
        public Button MatchMakingButton;

        /// <summary>
        /// Listeners are cleared before adding, so each bound button holds exactly one handler from
        /// this script. The menu field is read inside the lambda at click time, so an unassigned
        /// menu is reported by OpenMenu on that click rather than here.
        /// </summary>
        void Start () {
            playButton.onClick.RemoveAllListeners();
            playButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.playMenuScript);
                    }
                );
            squadronsButton.onClick.RemoveAllListeners();
            squadronsButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.squadronsMenuScript);
                    }
                );
            hangarButton.onClick.RemoveAllListeners();
            hangarButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.hangarMenuScript);
                    }
                );
            statsButton.onClick.RemoveAllListeners();
            statsButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.careerMenuScript);
                    }
                );
            progressionButton.onClick.RemoveAllListeners();
            progressionButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.ProgressMenuGUI);
                    }
                );
            settingsButton.onClick.RemoveAllListeners();
            settingsButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.SettingsMenuScript);
                    }
                );
            SinglePlayerButton.onClick.RemoveAllListeners();
            SinglePlayerButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.singlePlayerMenuScript);
                    }
                );
            MatchMakingButton.onClick.RemoveAllListeners();
            MatchMakingButton.onClick.AddListener(
                    () => {
                        OpenMenu(mainMenu.MatchMakingGUI);
                    }
                );
        }

        /// <summary>
        /// Checked on each enable, so the visibility follows IsOfflinePlay as it stood when the bar
        /// last became active.
        /// </summary>
        void OnEnable() {
            playButton.gameObject.SetActive(!PhotonLauncher.Instance.IsOfflinePlay);
            statsButton.gameObject.SetActive(!PhotonLauncher.Instance.IsOfflinePlay);
            progressionButton.gameObject.SetActive(!PhotonLauncher.Instance.IsOfflinePlay);
            MatchMakingButton.gameObject.SetActive(!PhotonLauncher.Instance.IsOfflinePlay);
        }

        /// <summary>
        /// A null menu only logs an error and leaves the current menu unchanged.
        /// </summary>
        void OpenMenu (ContentMenuBase menuScript) {
            if (menuScript != null) {
                mainMenu.OpenMenu(menuScript);
            } else {
                Debug.LogError("TopMenuGUI.OpenMenu argument is null!");
            }
        }

        /// <summary>
        /// Reflects menu state only when called. It reads each menu's activeSelf, so a menu whose
        /// own flag is set counts as active even when a parent is inactive.
        /// </summary>
        public void PaintItOrange () {
            playButton.transform.Find("Image").gameObject.SetActive(mainMenu.playMenuScript.gameObject.activeSelf);
            squadronsButton.transform.Find("Image").gameObject.SetActive(mainMenu.squadronsMenuScript.gameObject.activeSelf);
            hangarButton.transform.Find("Image").gameObject.SetActive(mainMenu.hangarMenuScript.gameObject.activeSelf);
            statsButton.transform.Find("Image").gameObject.SetActive(mainMenu.careerMenuScript.gameObject.activeSelf);
            progressionButton.transform.Find("Image").gameObject.SetActive(mainMenu.ProgressMenuGUI.gameObject.activeSelf);
            SinglePlayerButton.transform.Find("Image").gameObject.SetActive(mainMenu.singlePlayerMenuScript.gameObject.activeSelf);
            settingsButton.transform.Find("Image").gameObject.SetActive(mainMenu.SettingsMenuScript.gameObject.activeSelf);
            MatchMakingButton.transform.Find("Image").gameObject.SetActive(mainMenu.MatchMakingGUI.gameObject.activeSelf);
        }


        /// <summary>
        /// Because the bar is hidden by deactivating its GameObject, ShowTopMenu triggers OnEnable
        /// again and re-evaluates the buttons that are hidden offline.
        /// </summary>
        public void HideTopMenu() {
            gameObject.SetActive(false);
        }

        public void ShowTopMenu() {
            gameObject.SetActive(true);
        }
    }

}
