/*
 * Runs the pause menu and its settings screen as one scene component that registers itself as the
 * static Ref in Start. The menu opens and closes through ToggleMenuAndMouseLock, from the Open
 * Menu key in Update or from the external open and close calls. Each time it opens, that method
 * picks which exit buttons to show from the launcher's in-game, training and main-menu state.
 * Start loads GameSettings and copies the values into the widgets through UpdateSettingsValues.
 * After that, widget callbacks and step buttons write straight back into GameSettings, and
 * MenuSettingsClosed saves them. Graphics options cycle by setting name with wrap-around, and key
 * rebinding is a mode armed by ChangeKeybindPressed and ended by the next key, axis or mouse
 * report.
 */
using System;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JetBrains.Annotations;
using Rewired;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CombatHelicopters.GUI
{
    public class MenuController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start. IsMenuOpen returns false while it is still null, but IsF1HelpOpen
        /// reads through it directly.
        /// </summary>
        public static MenuController Ref;

        /// <summary>
        /// Logical open state of the pause menu. ToggleMenuAndMouseLock flips it, and the quit
        /// buttons and MakeSureToCloseCombatMenu set it false directly. It is kept apart from
        /// menu.IsActive, which the toggle checks so the pause noise plays only when the menu's
        /// visibility actually changes.
        /// </summary>
        public bool menuOpen;
        public JEM.Unity.UI.Animation.UIFadeAnimation menu;

        /// <summary>
        /// Root of the help overlay, whose activeSelf is the help-open state. SwitchF1HelpActive
        /// flips it, and the quit and change-server buttons force it off.
        /// </summary>
        [SerializeField]
        private GameObject F1HelpHolder;

        /// <summary>
        /// When true, Start skips the PhotonRoot lookup and ToggleMouseLock goes through
        /// LocalLauncher.Ref instead.
        /// </summary>
        public bool localMode;

        [Space]
        public GameObject mainMenu;

        /// <summary>
        /// ToggleMenuAndMouseLock shows only the exit buttons that fit the current launcher state
        /// each time the menu opens, so their active state is rewritten on every open.
        /// </summary>
        public Button MainMenuButtonContinue;
        public Button MainMenuButtonQuitCombat;
        public Button MainMenuButtonQuitTraining;
        public Button MainMenuButtonChangeServer;
        public Button MainMenuButtonGoToSettings;
        /// <summary>
        /// CheckIfVirtualCursorNotificationEligible shows this button and fills controllersNoteText
        /// only while controllers are connected.
        /// </summary>
        public Button MainMenuButtonVirtualCursorToggle;
        public TextMeshProUGUI controllersNoteText;
        public Button MainMenuButtonQuitApplication;
        /// <summary>
        /// Target of a pending rebind. ChangeKeybindPressed sets the tag and index, and
        /// HideKeychangeWindow resets them to an empty tag and -1.
        /// </summary>
        private string changeKeybindTag = "";
        private int changeKeybindIndex = -1;
        [Space]
        public GameObject settingsMenu;
        public GameObject SettingsHeader;
        public GameObject SettingsCloseButton;
        [Space]
        [SerializeField]
        private ControlMapper ControlMapper;
        /// <summary>
        /// Found in Start only when localMode is false, so it stays null in local mode.
        /// ToggleMenuAndMouseLock null-checks it before asking about game or training state.
        /// </summary>
        private PhotonLauncher pl;

        /// <summary>
        /// Raised while UpdateSettingsValues copies stored values into the widgets. Setting
        /// Slider.value fires its onValueChanged event, so ValueChanged and
        /// InterfaceColorValueChanged skip their writes while this is true.
        /// </summary>
        private bool InitializingSettingsValues;

        /// <summary>
        /// Set by OpenMenuExternal so that Update's Open Menu key no longer toggles the menu. Only
        /// CloseMenuExternal clears it.
        /// </summary>
        private bool NoEscape;
        /// <summary>
        /// When true, leaving the settings screen closes the whole menu instead of returning to the
        /// main page. It is set when settings were opened directly, and the toggle or
        /// MenuSettingsClosed resets it once used.
        /// </summary>
        private bool _disableMenuOnSettingsClose;
        [Space]
        public Slider masterAudioSlider;

        public Slider musicAudioSlider;
        public Slider soundtrackAudioSlider;
        public Slider chatterAudioSlider;
        public Slider uiAudioSlider;
        public Slider sens3DSlider;

        public Slider sensFirstPersonSlider;
        public Slider sensPrecisionSlider;
        public Slider advancedCameraLerpSlider;
        public Slider sensLookAroundSlider;
        public Slider sensLookAroundTimeoutSlider;
        [Space]
        [SerializeField]
        private Slider InterfaceTangageSlider;
        [SerializeField]
        private Slider InterfaceAngleOfListSlider;

        [SerializeField]
        private Slider InterfaceCourseSlider;

        [SerializeField]
        private Slider InterfaceSpeedAndHeightSlider;

        [SerializeField]
        private Slider InterfaceNightTimeBrightnessSlider;
        [SerializeField]
        private Button InterfaceNightTimeBrightnessRight;
        [SerializeField]
        private Button InterfaceNightTimeBrightnessLeft;
        [Space]
        public Toggle showHelicopterNamesToggle;

        public Toggle preferHelicopterNicknamesToggle;

        public Toggle advancedLookAroundResetToggle;
        [Space]
        public Toggle ThirdPersonViewTiltToggle;

        public Toggle FirstPersonHUDImageToggle;
        [Space]
        public Toggle TeamChatByDefaultToggle;
        [Space]
        public Toggle BuildAndFPSAlwaysToggle;
        [Space]
        public Lobby.MultipleOptionElement speedometerType;

        public Lobby.MultipleOptionElement altimeterType;
        [Space]
        public GameObject NvidiaHighlightsPanel;
        [Space]
        public Toggle mouseInversionToggle;
        [Space]
        public Toggle cameraSwayToggle;
        [Space]
        public Toggle lookAroundToggle;
        [Space]
        public Toggle advancedLookAroundControlsToggle;
        [Space]
        public Toggle combatChatTimestampToggle;
        [Space]
        public Toggle debugModeToggle;
        [Space]
        public Toggle networkDebugModeToggle;
        [Space]
        public Slider networkCountAllowanceSlider;

        /// <summary>
        /// Working state for the graphics page. UpdateGraphics fills it from Screen.resolutions and
        /// the saved pair, the Next and Prev handlers move the index, and only
        /// MenuGraphicsApplyResolution writes the choice to GameSettings.
        /// </summary>
        private Resolution[] resolutionArray;
        private int      currentResolution;
        private bool     fullscreenMode;
        [Space]
        public Text resolutionText;

        public Toggle fullscreenToggle;
        [Space]
        public GameObject[] settingPanels;

        /// <summary>
        /// escapeOneStop is armed together with changeKeybindMode. It lets Update swallow the next
        /// Open Menu press, so the press that ends or cancels a rebind does not also close the
        /// menu.
        /// </summary>
        private bool changeKeybindMode;
        private bool escapeOneStop;
        [Space]
        public GameObject menuCommon;

        public GameObject menuGraphics;
        public GameObject menuControls;
        public GameObject menuInterface;
        public GameObject menuAudio;
        [Space]
        [Header("Цвета")]
        [SerializeField]
        private Slider InterfaceColorSlider;

        /// <summary>
        /// Fixed saturation and value used with the hue slider. The stored interface colour is
        /// rebuilt from hue alone, and UpdateSettingsValues reads only its hue back.
        /// </summary>
        [SerializeField]
        private float Saturation = 0.6f;

        [SerializeField]
        private float Brightness = 0.7f;

        /// <summary>
        /// Start wires the main-page buttons, loads settings and fills the widgets, then finds the
        /// launcher unless localMode is set.
        /// </summary>
        private void Start()
        {
            Ref = this;

            MainMenuButtonContinue.onClick.AddListener(ButtonContinueGame);
            MainMenuButtonChangeServer.onClick.AddListener(ButtonChangeServer);
            // Does the same as OpenSettings but leaves _disableMenuOnSettingsClose false, so
            // closing settings returns to the main page instead of closing the menu.
            MainMenuButtonGoToSettings.onClick.AddListener(delegate
            {
                mainMenu.SetActive(false);
                settingsMenu.SetActive(true);
                MenuSettingsOpened();
                SettingsHeader.SetActive(true);
                SettingsCloseButton.SetActive(true);
            });
            MainMenuButtonQuitCombat.onClick.AddListener(ButtonQuitGame);
            MainMenuButtonQuitTraining.onClick.AddListener(ButtonQuitTrainingFlight);
            MainMenuButtonQuitApplication.onClick.AddListener(ButtonQuitApplication);

            // LoadValues must run before UpdateSettingsValues, because the widgets are filled from
            // whatever GameSettings holds at that moment.
            GameSettings.LoadValues();

            UpdateSettingsValues();

            if (!localMode)
            {
                // The launcher is found by object name, so a scene without a PhotonRoot object
                // fails here when localMode is off.
                pl = GameObject.Find("PhotonRoot").GetComponent<PhotonLauncher>();
            }
        }

        /// <summary>
        /// Opens the menu first if needed, then jumps to the settings page. Setting the flag makes
        /// the next settings close shut the whole menu.
        /// </summary>
        public void OpenSettings()
        {
            if (!menuOpen)
            {
                ToggleMenuAndMouseLock();
            }
            mainMenu.SetActive(false);
            settingsMenu.SetActive(true);
            MenuSettingsOpened();
            SettingsHeader.SetActive(true);
            SettingsCloseButton.SetActive(true);
            _disableMenuOnSettingsClose = true;
        }

        private void Update()
        {
            // True only while the quit confirmation panel is hidden, despite the variable name.
            bool enhancedPanelShown = !EnhancedGUIQuitConfirm.IsPanelShown;
            // Either the named binding or the GameKey.MenuOpen shortcut counts as an Open Menu
            // press.
            bool openMenu = GameKey.IsDown("Open Menu") || GameKey.MenuOpen.IsDown;
            if (enhancedPanelShown)
            {
                // An Open Menu press is used by at most one action, in priority order: first
                // consume escapeOneStop after a rebind, then close the help overlay, and only then
                // toggle the menu unless NoEscape is set.
                if (openMenu)
                {
                    if (escapeOneStop)
                    {
                        escapeOneStop = false;
                    }
                    else if (IsF1HelpOpen())
                    {
                        SwitchF1HelpActive();
                    }
                    else if (!NoEscape)
                    {
                        ToggleMenuAndMouseLock();
                    }
                }
                else if (GameKey.IsDown("Open Help") && !IsMenuOpen())
                {
                    // The Help key works only while the menu is closed. With the menu open, only
                    // Open Menu can close the overlay.
                    SwitchF1HelpActive();
                }
            }
            else if (openMenu)
            {
                // While the quit confirmation is showing, Open Menu dismisses that panel and does
                // not touch the menu.
                EnhancedGUIQuitConfirm panel = EnhancedGUIQuitConfirm.GetInstance();
                panel.SetQuitConfirmPanel(false);
            }

            // The virtual cursor toggle is read every frame, but it acts only while the menu is
            // open.
            if (GameKey.IsDown("UIVirtualCursorToggle") && IsMenuOpen())
            {
                VirtualCursorHandle.ToggleVirtualCursor();
            }
        }

        /// <summary>
        /// Does nothing if the menu is already open, so an outside caller cannot accidentally close
        /// it with the toggle.
        /// </summary>
        public void OpenMainMenuExternal()
        {
            if (IsMenuOpen())
            {
                return;
            }
            ToggleMenuAndMouseLock();
        }

        /// <summary>
        /// Opens the menu directly on the settings page; showHeader controls whether the header and
        /// close button appear. NoEscape then blocks the Open Menu key until CloseMenuExternal
        /// runs.
        /// </summary>
        public void OpenMenuExternal(bool showHeader = true)
        {
            if (IsMenuOpen())
            {
                return;
            }
            ToggleMenuAndMouseLock();

            mainMenu.SetActive(false);
            SettingsHeader.SetActive(showHeader);
            SettingsCloseButton.SetActive(showHeader);
            settingsMenu.SetActive(true);
            MenuSettingsOpened();

            NoEscape = true;
        }

        /// <summary>
        /// If settings are showing, the flag makes the toggle hide settings and close the whole
        /// menu. The toggle also resets the flag, so the following MenuSettingsClosed only saves.
        /// If settings are not showing, this is a plain toggle.
        /// </summary>
        public void CloseMenuExternal()
        {
            NoEscape = false;

            if (settingsMenu.activeSelf)
            {
                _disableMenuOnSettingsClose = true;
            }
            ToggleMenuAndMouseLock();
            MenuSettingsClosed();
        }

        /// <summary>
        /// Safe to call before any controller has started, since it returns false while Ref is
        /// null.
        /// </summary>
        public static bool IsMenuOpen()
        {
            return Ref != null && Ref.menuOpen;
        }

        public static bool IsF1HelpOpen()
        {
            return Ref.F1HelpHolder.activeSelf;
        }

        /// <summary>
        /// Closes the menu and resets it to the main page without playing the pause noise, changing
        /// mouse lock or touching the settings flags.
        /// </summary>
        public void MakeSureToCloseCombatMenu()
        {
            menuOpen = false;
            menu.SetActive(false);
            mainMenu.SetActive(true);
            settingsMenu.SetActive(false);
        }

        /// <summary>
        /// Either goes back from the settings page or flips the open state. forced is passed to
        /// menu.SetActive only on the hide paths.
        /// </summary>
        public void ToggleMenuAndMouseLock(bool forced = false)
        {
            // With settings showing, the call means "back" and menuOpen is not flipped. For
            // example, with the flag false, settings are hidden and the main page is shown.
            // menuOpen stays true, so the open branch below redraws the menu and its buttons.
            if (settingsMenu.activeSelf)
            {
                settingsMenu.SetActive(false);
                mainMenu.SetActive(!_disableMenuOnSettingsClose);
                if (_disableMenuOnSettingsClose)
                {
                    menu.SetActive(false, forced);
                    menuOpen = false;
                    _disableMenuOnSettingsClose = false;
                    return;
                }
            }
            else
            {
                menuOpen = !menuOpen;
            }

            if (menuOpen)
            {
                // The noise plays only if the menu was hidden, so returning from settings to the
                // main page is silent.
                if (!menu.IsActive)
                {
                    EnhancedAudio.PlayUI(EnhancedAudio.GetInstance().PauseNoise);
                }

                menu.SetActive(true);
                // In a match, only the quit-combat exit is offered. Both open branches unlock the
                // mouse and differ only in which exits they show.
                if (pl != null && pl.IsInGame())
                {
                    ToggleMouseLock(false);
                    MainMenuButtonQuitCombat.SetActive(true);
                    MainMenuButtonQuitApplication.SetActive(false);
                    MainMenuButtonQuitTraining.SetActive(false);
                    MainMenuButtonChangeServer.SetActive(false);
                }
                else
                {
                    ToggleMouseLock(false);
                    MainMenuButtonQuitCombat.SetActive(false);

                    // Outside a match, a training flight offers quit-training. An active enhanced
                    // main menu offers quit-application and change-server. Any other state hides
                    // all of these exits.
                    if (pl != null && pl.IsTrainingFlight())
                    {
                        MainMenuButtonQuitApplication.SetActive(false);
                        MainMenuButtonQuitTraining.SetActive(true);
                        MainMenuButtonChangeServer.SetActive(false);
                    }
                    else if (EnhancedGUIMainMenu.Instance != null && EnhancedGUIMainMenu.Instance.IsActive)
                    {
                        MainMenuButtonQuitApplication.SetActive(true);
                        MainMenuButtonQuitTraining.SetActive(false);
                        MainMenuButtonChangeServer.SetActive(true);
                    }
                    else
                    {
                        MainMenuButtonQuitApplication.SetActive(false);
                        MainMenuButtonQuitTraining.SetActive(false);
                        MainMenuButtonChangeServer.SetActive(false);
                    }
                }

                // The controller notice is refreshed on every open, because controllers may have
                // been connected or removed since the last one.
                CheckIfVirtualCursorNotificationEligible();
            }
            else
            {
                // On close, the page is reset to the main page, so the next open never starts on
                // settings.
                if (menu.IsActive)
                {
                    EnhancedAudio.PlayUI(EnhancedAudio.GetInstance().PauseNoise);
                }
                menu.SetActive(false, forced);
                mainMenu.SetActive(true);
                settingsMenu.SetActive(false);
            }
        }

        private void CheckIfVirtualCursorNotificationEligible()
        {
            if (PhotonLauncher.AreControllersConnected())
            {
                MainMenuButtonVirtualCursorToggle.SetActive(true);
                // The localized template gets the joystick button currently bound to the
                // virtual-cursor toggle as its argument.
                controllersNoteText.text = string.Format(Localization.Get("Menu.ToggleVirtualCursor"), GameKey.GetButtonStartingWithJoystick("UIVirtualCursorToggle"));
            }
            else
            {
                MainMenuButtonVirtualCursorToggle.SetActive(false);
            }
        }

        /// <summary>
        /// Sends mouse-lock changes to the local launcher in local mode and to the network launcher
        /// otherwise.
        /// </summary>
        private void ToggleMouseLock(bool mouseLocked)
        {
            if (localMode)
            {
                LocalLauncher.Ref.ToggleMouseLock(mouseLocked);
            }
            else
            {
                pl.ToggleMouseLock(mouseLocked);
            }
        }

        public void ButtonContinueGame()
        {
            ToggleMenuAndMouseLock();
        }

        /// <summary>
        /// Resets the menu to a closed main page and hides help before leaving the room. menuOpen
        /// is cleared directly rather than through the toggle, so no pause noise plays.
        /// </summary>
        public void ButtonQuitGame()
        {
            Debug.Log("quit game pressed, are we in game = " + pl.IsInGame());
            menuOpen = false;
            if (pl.IsInGame())
            {
                ToggleMouseLock(false);
            }
            menu.SetActive(false);
            F1HelpHolder.SetActive(false);
            mainMenu.SetActive(true);
            settingsMenu.SetActive(false);

            pl.LeaveRoom();
        }

        public void ButtonChangeServer()
        {
            Debug.Log("change server pressed, are we in game = " + pl.IsInGame());

            // Changing server is ignored during a match. The menu is closed and reset only when
            // the disconnect actually goes ahead.
            if (pl.IsInGame())
            {
                return;
            }

            menuOpen = false;
            menu.SetActive(false);
            F1HelpHolder.SetActive(false);
            mainMenu.SetActive(true);
            settingsMenu.SetActive(false);

            PhotonLauncher.Disconnect(true);
        }

        public void ButtonQuitApplication()
        {
            Debug.Log("quit application pressed, are we in game = " + pl.IsInGame());

            // In the hangar, this shows the quit confirmation panel and leaves the menu as it is.
            // Update then lets Open Menu dismiss that panel.
            if (PhotonLauncher.GetInstance().IsHangar)
            {
                EnhancedGUIQuitConfirm panel = EnhancedGUIQuitConfirm.GetInstance();
                panel.SetQuitConfirmPanel(true);
                return;
            }

            menuOpen = false;
            PhotonLauncher.QuitGame();
        }

        /// <summary>
        /// The menu is closed and reset even when no training flight is running. Only the quit call
        /// depends on the training check.
        /// </summary>
        public void ButtonQuitTrainingFlight()
        {
            Debug.Log("quit training flight pressed, are we in game = " + pl.IsInGame() + " in training flight = " + pl.IsTrainingFlight());
            menuOpen = false;
            menu.SetActive(false);
            F1HelpHolder.SetActive(false);
            mainMenu.SetActive(true);
            settingsMenu.SetActive(false);

            if (pl.IsTrainingFlight())
            {
                pl.QuitTrainingFlight();
            }
        }

        /// <summary>
        /// Copies every stored setting into its widget and re-attaches code-side listeners. The
        /// flag below keeps the change events fired by these assignments from writing back.
        /// </summary>
        private void UpdateSettingsValues()
        {
            // The settings screen always reopens on the common tab.
            // ButtonRestoreDefaultKeybindsPressed decides what to restore from which tab is
            // active.
            menuCommon.SetActive(true);
            menuGraphics.SetActive(false);

            menuControls.SetActive(false);

            menuInterface.SetActive(false);

            menuAudio.SetActive(false);

            InitializingSettingsValues = true;

            masterAudioSlider.value = GameSettings.MasterAudio;
            musicAudioSlider.value = GameSettings.MusicAudio;
            soundtrackAudioSlider.value = GameSettings.SoundtrackAudio;
            // The chatter and UI volume sliders are optional in the scene, so they are filled only
            // when assigned.
            if (chatterAudioSlider != null)
            {
                chatterAudioSlider.value = GameSettings.ChatterAudio;
            }
            if (uiAudioSlider != null)
            {
                uiAudioSlider.value = GameSettings.UIAudio;
            }
            sens3DSlider.value = GameSettings.Sensitivity3DCoefficient;
            sensFirstPersonSlider.value = GameSettings.SensitivityFirstPersonCoefficient;
            sensPrecisionSlider.value = GameSettings.PrecisionModeValue;
            sensLookAroundSlider.value = GameSettings.LookAroundCoefficient;
            sensLookAroundTimeoutSlider.value = GameSettings.LookAroundResetTimeout;
            advancedCameraLerpSlider.value = GameSettings.AdvancedCameraLerp;

            // Master volume is applied to the listener here, so it takes effect before the menu is
            // ever opened.
            AudioListener.volume = GameSettings.MasterAudio;
            // Mouse inversion is stored as a float multiplier. -1 means inverted, and
            // MenuMouseInversionChanged writes -1 or 1.
            mouseInversionToggle.isOn = GameSettings.MouseInversion == -1f;
            combatChatTimestampToggle.isOn = GameSettings.CombatChatTimestamp;
            // Debug mode is stored as an integer, with 1 for on and 0 for off, matching
            // MenuMouseDebugModeChanged.
            debugModeToggle.isOn = GameSettings.DebugMode == 1;
            networkDebugModeToggle.isOn = GameSettings.DumpNetworkDebug;
            networkCountAllowanceSlider.value = GameSettings.NetworkCountAllowance;
            lookAroundToggle.isOn = GameSettings.LookAroundTogglable;
            cameraSwayToggle.isOn = GameSettings.CameraSway;
            advancedLookAroundControlsToggle.isOn = GameSettings.AdvancedCameraLookAroundBlockControls;

            speedometerType.SetupOption(GameSettings.SpeedometerUnits, MenuSpeedometerUnitsChanged);
            altimeterType.SetupOption(GameSettings.AltimeterUnits, MenuAltimeterUnitsChanged);
            // Each optional toggle is set first, then its code-side listeners are cleared and one
            // is added. This keeps repeated calls from stacking duplicate handlers.
            if (showHelicopterNamesToggle != null)
            {
                showHelicopterNamesToggle.isOn = GameSettings.ShowHelicopterNames;
                showHelicopterNamesToggle.onValueChanged.RemoveAllListeners();
                showHelicopterNamesToggle.onValueChanged.AddListener(delegate (bool val) 
                {
                    GameSettings.ShowHelicopterNames = val;
                });
            }
            if (preferHelicopterNicknamesToggle != null)
            {
                preferHelicopterNicknamesToggle.isOn = GameSettings.PreferHelicopterNicknames;
                preferHelicopterNicknamesToggle.onValueChanged.RemoveAllListeners();
                preferHelicopterNicknamesToggle.onValueChanged.AddListener(delegate (bool val) 
                {
                    GameSettings.PreferHelicopterNicknames = val;
                });
            }
            if (advancedLookAroundResetToggle != null)
            {
                advancedLookAroundResetToggle.isOn = GameSettings.AdvancedLookAroundReset;
                advancedLookAroundResetToggle.onValueChanged.RemoveAllListeners();
                advancedLookAroundResetToggle.onValueChanged.AddListener(delegate (bool val) 
                {
                    GameSettings.AdvancedLookAroundReset = val;
                });
            }
            if (ThirdPersonViewTiltToggle != null)
            {
                ThirdPersonViewTiltToggle.isOn = GameSettings.ThirdPersonCameraTilt;
                ThirdPersonViewTiltToggle.onValueChanged.RemoveAllListeners();
                ThirdPersonViewTiltToggle.onValueChanged.AddListener(delegate (bool val) 
                {
                    GameSettings.ThirdPersonCameraTilt = val;
                });
            }
            if (FirstPersonHUDImageToggle != null)
            {
                FirstPersonHUDImageToggle.isOn = GameSettings.FirstPersonHudPicture;
                FirstPersonHUDImageToggle.onValueChanged.RemoveAllListeners();
                FirstPersonHUDImageToggle.onValueChanged.AddListener(delegate (bool val) 
                {
                    GameSettings.FirstPersonHudPicture = val;
                });
            }

            if (TeamChatByDefaultToggle != null)
            {
                TeamChatByDefaultToggle.isOn = GameSettings.TeamChatByDefault.Value;
                TeamChatByDefaultToggle.onValueChanged.RemoveAllListeners();
                TeamChatByDefaultToggle.onValueChanged.AddListener(delegate (bool val)
                {
                    GameSettings.TeamChatByDefault.Value = val;
                });
            }

            if (BuildAndFPSAlwaysToggle != null)
            {
                BuildAndFPSAlwaysToggle.isOn = GameSettings.ShowBuildAndFpsAlways;
                BuildAndFPSAlwaysToggle.onValueChanged.RemoveAllListeners();
                BuildAndFPSAlwaysToggle.onValueChanged.AddListener(delegate (bool val)
                {
                    GameSettings.ShowBuildAndFpsAlways = val;
                });
            }

            // These transparency sliders have no code-side listener here. Their change handlers
            // are the public InterfaceXValueChanged methods, which ignore calls while the flag is
            // up.
            InterfaceTangageSlider.value = GameSettings.InterfaceTangageTransparency.Value;
            InterfaceAngleOfListSlider.value = GameSettings.InterfaceAngleOfListTransparency.Value;
            InterfaceCourseSlider.value = GameSettings.InterfaceCourseTransparency.Value;
            InterfaceSpeedAndHeightSlider.value = GameSettings.InterfaceSpeedAndHeightTransparency.Value;
            InterfaceNightTimeBrightnessSlider.value = GameSettings.InterfaceNightUIBrightness.Value;

            InterfaceNightTimeBrightnessSlider.onValueChanged.RemoveAllListeners();
            InterfaceNightTimeBrightnessSlider.onValueChanged.AddListener(delegate (float val)
            {
                InterfaceNightTimeBrightnessChanged(val);
            });

            InterfaceNightTimeBrightnessRight.onClick.RemoveAllListeners();
            // Each arrow moves night brightness by a tenth of the slider maximum. With a maximum
            // of 1, a click moves it by 0.1, and ValueChangedBy clamps the result to the slider
            // range.
            InterfaceNightTimeBrightnessRight.onClick.AddListener(() => InterfaceNightTimeBrightnessMoved( InterfaceNightTimeBrightnessSlider.maxValue / 10));

            InterfaceNightTimeBrightnessLeft.onClick.RemoveAllListeners();
            InterfaceNightTimeBrightnessLeft.onClick.AddListener(() => InterfaceNightTimeBrightnessMoved(-1 * InterfaceNightTimeBrightnessSlider.maxValue / 10));

            // The colour slider holds a hue, not a colour. InterfaceColorValueChanged turns it
            // back into RGB with the fixed Saturation and Brightness.
            InterfaceColorSlider.value = GameSettings.InterfaceColor.Value.GetHue();

            // Lowered only after all widgets are set, so later user edits reach GameSettings
            // again.
            InitializingSettingsValues = false;
        }

        public void MenuSpeedometerUnitsChanged(int val)
        {
            GameSettings.SpeedometerUnits = val;
        }

        public void MenuAltimeterUnitsChanged(int val)
        {
            GameSettings.AltimeterUnits = val;
        }

        /// <summary>
        /// Audio steps start from the stored setting, not the slider, and clamp to the slider's
        /// range. For example, master at 0.95 plus a 0.1 step with a maximum of 1 gives 1.0, which
        /// is stored, shown and applied to the listener.
        /// </summary>
        public void MenuMasterAudioValueStep(float to)
        {
            GameSettings.MasterAudio =
                Mathf.Clamp(GameSettings.MasterAudio + to, masterAudioSlider.minValue, masterAudioSlider.maxValue);
            masterAudioSlider.value = GameSettings.MasterAudio;
            AudioListener.volume = GameSettings.MasterAudio;
        }

        /// <summary>
        /// Only master volume is pushed to AudioListener here. The other volume channels are only
        /// stored in GameSettings.
        /// </summary>
        public void MenuMasterAudioValueChanged()
        {
            GameSettings.MasterAudio = masterAudioSlider.value;
            AudioListener.volume = GameSettings.MasterAudio;
        }

        public void MenuMusicAudioValueStep(float to)
        {
            GameSettings.MusicAudio =
                Mathf.Clamp(GameSettings.MusicAudio + to, musicAudioSlider.minValue, musicAudioSlider.maxValue);
            musicAudioSlider.value = GameSettings.MusicAudio;
        }

        public void MenuMusicAudioValueChanged()
        {
            GameSettings.MusicAudio = musicAudioSlider.value;
        }

        public void SoundtrackAudioValueStep(float to)
        {
            GameSettings.SoundtrackAudio =
                Mathf.Clamp(GameSettings.SoundtrackAudio + to, soundtrackAudioSlider.minValue, soundtrackAudioSlider.maxValue);
            soundtrackAudioSlider.value = GameSettings.SoundtrackAudio;
        }

        public void SoundtrackAudioValueChanged()
        {
            GameSettings.SoundtrackAudio = soundtrackAudioSlider.value;
        }

        public void ChatterAudioValueStep(float to)
        {
            GameSettings.ChatterAudio =
                Mathf.Clamp(GameSettings.ChatterAudio + to, chatterAudioSlider.minValue, chatterAudioSlider.maxValue);
            chatterAudioSlider.value = GameSettings.ChatterAudio;
        }

        public void ChatterAudioValueChanged()
        {
            GameSettings.ChatterAudio = chatterAudioSlider.value;
        }

        public void UIAudioValueStep(float to)
        {
            GameSettings.UIAudio =
                Mathf.Clamp(GameSettings.UIAudio + to, uiAudioSlider.minValue, uiAudioSlider.maxValue);
            uiAudioSlider.value = GameSettings.UIAudio;
        }

        public void UIAudioValueChanged()
        {
            GameSettings.UIAudio = uiAudioSlider.value;
        }

        /// <summary>
        /// Sensitivity steps start from the slider's current value rather than the stored setting,
        /// then clamp, store and move the slider.
        /// </summary>
        public void MenuSensivity3DValueStep(float to)
        {
            float val = sens3DSlider.value + to;
            val = Mathf.Clamp(val, sens3DSlider.minValue, sens3DSlider.maxValue);
            GameSettings.Sensitivity3DCoefficient = val;
            sens3DSlider.value = val;
        }

        public void MenuSensivity3DValueChanged()
        {
            GameSettings.Sensitivity3DCoefficient = sens3DSlider.value;
        }

        public void MenuSensivityFirstPersonValueStep(float to)
        {
            float val = sensFirstPersonSlider.value + to;
            val = Mathf.Clamp(val, sensFirstPersonSlider.minValue, sensFirstPersonSlider.maxValue);
            GameSettings.SensitivityFirstPersonCoefficient = val;
            sensFirstPersonSlider.value = val;
        }

        public void MenuSensivityFirstPersonValueChanged()
        {
            GameSettings.SensitivityFirstPersonCoefficient = sensFirstPersonSlider.value;
        }

        public void MenuPrecisionModeValueStep(float to)
        {
            float val = sensPrecisionSlider.value + to;
            val = Mathf.Clamp(val, sensPrecisionSlider.minValue, sensPrecisionSlider.maxValue);
            GameSettings.PrecisionModeValue = val;
            sensPrecisionSlider.value = val;
        }

        public void MenuPrecisionModeValueChanged()
        {
            GameSettings.PrecisionModeValue = sensPrecisionSlider.value;
        }

        public void MenuLookAroundValueStep(float to)
        {
            float val = sensLookAroundSlider.value + to;
            val = Mathf.Clamp(val, sensLookAroundSlider.minValue, sensLookAroundSlider.maxValue);
            GameSettings.LookAroundCoefficient = val;
            sensLookAroundSlider.value = val;
        }

        public void MenuLookAroundValueChanged()
        {
            GameSettings.LookAroundCoefficient = sensLookAroundSlider.value;
        }

        public void MenuLookAroundTimeoutValueStep(float to)
        {
            float val = sensLookAroundTimeoutSlider.value + to;
            val = Mathf.Clamp(val, sensLookAroundTimeoutSlider.minValue, sensLookAroundTimeoutSlider.maxValue);
            GameSettings.LookAroundResetTimeout = val;
            sensLookAroundTimeoutSlider.value = val;
        }

        public void MenuLookAroundTimeoutValueChanged()
        {
            GameSettings.LookAroundResetTimeout = sensLookAroundTimeoutSlider.value;
        }

        public void MenuAdvancedCameraFollowLerpValueStep(float to)
        {
            float val = advancedCameraLerpSlider.value + to;
            val = Mathf.Clamp(val, advancedCameraLerpSlider.minValue, advancedCameraLerpSlider.maxValue);
            GameSettings.AdvancedCameraLerp = val;
            advancedCameraLerpSlider.value = val;
        }

        public void MenuAdvancedCameraFollowLerpValueChanged()
        {
            GameSettings.AdvancedCameraLerp = advancedCameraLerpSlider.value;
        }

        /// <summary>
        /// Maps the toggle to the float multiplier that UpdateSettingsValues reads back.
        /// </summary>
        public void MenuMouseInversionChanged()
        {
            GameSettings.MouseInversion = mouseInversionToggle.isOn ? -1f : 1f;
        }

        public void MenuCameraSwayChanged()
        {
            GameSettings.CameraSway = cameraSwayToggle.isOn;
        }

        public void MenuLookAroundTogglableChanged()
        {
            GameSettings.LookAroundTogglable = lookAroundToggle.isOn;
        }

        public void MenuAdvancedLookAroundControlsBlockChanged()
        {
            GameSettings.AdvancedCameraLookAroundBlockControls = advancedLookAroundControlsToggle.isOn;
        }

        public void MenuCombatChatTimestampChanged()
        {
            GameSettings.CombatChatTimestamp = combatChatTimestampToggle.isOn;
        }

        /// <summary>
        /// Stored as an integer flag: 1 when on, 0 when off.
        /// </summary>
        public void MenuMouseDebugModeChanged()
        {
            GameSettings.DebugMode = debugModeToggle.isOn ? 1 : 0;
        }

        public void MenuNetworkDebugModeChanged()
        {
            GameSettings.DumpNetworkDebug = networkDebugModeToggle.isOn;
        }

        public void MenuNetworkCountAllowanceStep(int to)
        {
            // The slider value is truncated to an integer before the step is added. The clamped
            // result is truncated again, so the setting always stays a whole number inside the
            // slider range.
            int val = (int)networkCountAllowanceSlider.value + to;
            val = (int)Mathf.Clamp(val, networkCountAllowanceSlider.minValue, networkCountAllowanceSlider.maxValue);
            GameSettings.NetworkCountAllowance = val;
            networkCountAllowanceSlider.value = val;
        }

        public void MenuNetworkCountAllowanceChanged()
        {
            GameSettings.NetworkCountAllowance = (int)networkCountAllowanceSlider.value;
        }

        /// <summary>
        /// Cycles forward through the resolution list with wrap-around. With three entries, index 2
        /// moves to 0. The label shows width x height @ refresh rate, and nothing is applied until
        /// MenuGraphicsApplyResolution.
        /// </summary>
        public void MenuGraphicsResolutionNext()
        {
            currentResolution++;
            if (currentResolution >= resolutionArray.Length)
            {
                currentResolution = 0;
            }
            resolutionText.text = $"{resolutionArray[currentResolution].width}x{resolutionArray[currentResolution].height}@{resolutionArray[currentResolution].refreshRate}";
        }

        /// <summary>
        /// Cycles backward with wrap-around, so index 0 moves to the last entry.
        /// </summary>
        public void MenuGraphicsResolutionPrev()
        {
            currentResolution--;
            if (currentResolution < 0)
            {
                currentResolution = resolutionArray.Length - 1;
            }
            resolutionText.text = $"{resolutionArray[currentResolution].width}x{resolutionArray[currentResolution].height}@{resolutionArray[currentResolution].refreshRate}";
        }

        /// <summary>
        /// Only stages the fullscreen choice. MenuGraphicsApplyResolution is what saves it.
        /// </summary>
        public void MenuGraphicsToggleFullscreenMode()
        {
            fullscreenMode = fullscreenToggle.isOn;
        }

        /// <summary>
        /// In the editor the resolution is not saved, but the launcher still applies its settings
        /// and the graphics-changed flag is still raised.
        /// </summary>
        public void MenuGraphicsApplyResolution()
        {
            if (!Application.isEditor)
            {
                GameSettings.SaveResolution(resolutionArray[currentResolution].width, resolutionArray[currentResolution].height, fullscreenMode);
            }

            pl.ApplyResolution();
            IsGraphicsSettingsChanged = true;
        }

        /// <summary>
        /// Public entry used by each line's NextValue button. It rejects null before moving the
        /// named setting up by one.
        /// </summary>
        public void MenuGraphicsSettingNext([NotNull] string settingName)
        {
            if (settingName == null) throw new ArgumentNullException("settingName");
            MenuGraphicsSettingChange(settingName, 1);
        }

        public void MenuGraphicsSettingPrev([NotNull] string settingName)
        {
            if (settingName == null) throw new ArgumentNullException("settingName");
            MenuGraphicsSettingChange(settingName, -1);
        }

        /// <summary>
        /// Adds the step, then wraps inside 0..max with max inclusive. With max 3, stepping up from
        /// 3 gives 0, and stepping down from 0 gives 3. The new value is saved and applied, and any
        /// panel that holds a line of that name is relabelled.
        /// </summary>
        private void MenuGraphicsSettingChange([NotNull] string settingName, int value)
        {
            if (settingName == null) throw new ArgumentNullException("settingName");

            int max = GameSettings.GetGraphicSettingMax(settingName);
            int val = GameSettings.GetGraphicSetting(settingName) + value;
            if (val < 0)
            {
                val = max;
            }
            else if (val > max)
            {
                val = 0;
            }

            GameSettings.SaveGraphicSetting(settingName, val);
            EnhancedGraphics.ApplyGraphicSettings();

            for (int i = 0; i < settingPanels.Length; i++)
            {
                GameObject go = settingPanels[i];
                Transform tr = go.transform.Find(settingName);
                if (tr != null)
                {
                    UpdateGraphicSettingLine(go.transform.Find(settingName));
                }
            }

            IsGraphicsSettingsChanged = true;
        }

        /// <summary>
        /// Refreshes the graphics page from current state each time settings open. The highlights
        /// panel is shown only when that manager reports it is initialized.
        /// </summary>
        public void MenuSettingsOpened()
        {
            UpdateGraphics();
            NvidiaHighlightsPanel.SetActive(GeforceHighlightsManager.GetInstance().IsInitialized());
        }

        /// <summary>
        /// Saves every setting. If settings were opened directly, it also force-closes the whole
        /// menu through the toggle and then clears the flag.
        /// </summary>
        public void MenuSettingsClosed()
        {
            GameSettings.SaveValues();

            if (_disableMenuOnSettingsClose)
            {
                ToggleMenuAndMouseLock(true);
                _disableMenuOnSettingsClose = false;
            }
        }

        /// <summary>
        /// Finds the saved width and height in the current resolution list. The first entry that
        /// matches both wins, and refresh rate is ignored. With no match, currentResolution keeps
        /// its previous index.
        /// </summary>
        private void UpdateGraphics()
        {
            resolutionArray = Screen.resolutions;

            int[] pair = GameSettings.GetResolutionPair();
            for (int i = 0, l = resolutionArray.Length; i < l; i++)
            {
                if (pair[0] == resolutionArray[i].width && pair[1] == resolutionArray[i].height)
                {
                    currentResolution = i;
                    Debug.Log($"UpdateGraphics currentResolution = {i} {pair[0]} x {pair[1]}");
                    break;
                }
            }

            fullscreenMode = GameSettings.GetFullscreenMode();
            fullscreenToggle.isOn = fullscreenMode;
            Debug.Log("UpdateGraphics fullscreenMode = " + fullscreenMode);

            // The label uses the selected entry's refresh rate, so it can differ from the rate
            // that was saved.
            resolutionText.text = $"{resolutionArray[currentResolution].width}x{resolutionArray[currentResolution].height}@{resolutionArray[currentResolution].refreshRate}";
            UpdateGraphicSettings();
        }

        /// <summary>
        /// Relabels every child of every panel and re-attaches its buttons, treating each child as
        /// a setting line named after its GameSettings key.
        /// </summary>
        private void UpdateGraphicSettings()
        {
            for (int i = 0; i < settingPanels.Length; i++)
            {
                foreach (Transform tr in settingPanels[i].transform)
                {
                    UpdateGraphicSettingLine(tr);
                }
            }
        }

        /// <summary>
        /// The line's object name is both the settings key and the localization key. A line named X
        /// with value 2 shows the strings for Menu.Settings.X and Menu.Settings.X.2.
        /// </summary>
        private void UpdateGraphicSettingLine(Transform tr)
        {
            string setting = tr.name;

            Text title = tr.Find("Title").GetComponent<Text>();
            Text valueName = tr.Find("ValueName").Find("ValueName").GetComponent<Text>();

            int currentValue = GameSettings.GetGraphicSetting(setting);
            title.text = Localization.Get("Menu.Settings." + setting);
            valueName.text = Localization.Get($"Menu.Settings.{setting}.{currentValue}");

            // Listeners are cleared before adding, because this runs on every settings open and
            // every change. Each lambda captures the setting name read from the line.
            Button options_2 = tr.Find("NextValue").GetComponent<Button>();
            options_2.onClick.RemoveAllListeners();
            options_2.onClick.AddListener(() => MenuGraphicsSettingNext(setting));

            Button options_3 = tr.Find("PrevValue").GetComponent<Button>();
            options_3.onClick.RemoveAllListeners();
            options_3.onClick.AddListener(() => MenuGraphicsSettingPrev(setting));
        }

        /// <summary>
        /// Arms rebinding for the given binding and slot. The next reported key, axis or mouse
        /// button completes it, and escapeOneStop makes Update ignore one Open Menu press.
        /// </summary>
        public void ChangeKeybindPressed(string bind, int index)
        {
            changeKeybindMode = true;
            escapeOneStop = true;

            changeKeybindTag = bind;
            changeKeybindIndex = index;
        }

        /// <summary>
        /// Reports arriving while no rebind is armed are ignored.
        /// </summary>
        public void SomeKeyPressed(KeyCode pressed)
        {
            if (!changeKeybindMode)
            {
                return;
            }
            Debug.Log("SomeKeyPressed: " + pressed);

            // Escape cancels the rebind without changing the binding, but it still leaves rebind
            // mode.
            if (KeyCode.Escape != pressed)
            {
                KeybindsManager.Instance.SetBind(changeKeybindTag, changeKeybindIndex, pressed);
                IsControlsSettingsChanged = true;
            }

            HideKeychangeWindow();
        }

        /// <summary>
        /// Binds the axis with a direction taken from the sign of value. A value of exactly 0
        /// counts as negative. There is no cancel path here, so any reported axis completes the
        /// rebind.
        /// </summary>
        public void SomeAxisPressed(string axisName, float value)
        {
            if (!changeKeybindMode)
            {
                return;
            }
            Debug.Log($"SomeAxisPressed: {axisName}, {value}");

            bool positive = value > 0;
            KeybindsManager.Instance.SetBind(changeKeybindTag, changeKeybindIndex, axisName, positive);

            IsControlsSettingsChanged = true;
            HideKeychangeWindow();

        }

        /// <summary>
        /// Binds the reported mouse button number and leaves rebind mode.
        /// </summary>
        public void SomeMousePressed(int button)
        {
            if (!changeKeybindMode)
            {
                return;
            }

            KeybindsManager.Instance.SetBind(changeKeybindTag, changeKeybindIndex, button);
            IsControlsSettingsChanged = true;
            HideKeychangeWindow();
        }

        /// <summary>
        /// Leaves rebind mode and clears the target back to its empty state.
        /// </summary>
        private void HideKeychangeWindow()
        {
            changeKeybindMode = false;

            changeKeybindTag = "";
            changeKeybindIndex = -1;
        }

        /// <summary>
        /// Resets only the tabs that are currently active. The graphics tab restores its settings
        /// and redraws them, and the controls tab asks ControlMapper to restore all defaults. The
        /// other tabs only log.
        /// </summary>
        public void ButtonRestoreDefaultKeybindsPressed()
        {
            if (menuCommon.activeSelf)
            {
                Debug.Log("MenuController.ButtonRestoreDefaultKeybindsPressed: restore general");
            }
            if (menuGraphics.activeSelf)
            {
                Debug.Log("MenuController.ButtonRestoreDefaultKeybindsPressed: restore graphics");
                GameSettings.RestoreGraphicSettings();
                UpdateGraphics();
            }
            if (menuControls.activeSelf)
            {
                Debug.Log("MenuController.ButtonRestoreDefaultKeybindsPressed: restore controls");
                ControlMapper.OnRestoreAllDefaults();
            }
            if (menuInterface.activeSelf)
            {
                Debug.Log("MenuController.ButtonRestoreDefaultKeybindsPressed: restore interface");
            }
            if (menuAudio.activeSelf)
            {
                Debug.Log("MenuController.ButtonRestoreDefaultKeybindsPressed: restore audio");
            }
        }

        /// <summary>
        /// The slider clamps the new value to its own range. Storing the colour is left to the
        /// slider's change handler.
        /// </summary>
        public void InterfaceColorValueChangedBy(float delta)
        {
            InterfaceColorSlider.value += delta;
        }

        /// <summary>
        /// Rebuilds an opaque colour from the hue with the fixed saturation and brightness. Calls
        /// made while UpdateSettingsValues fills the widgets are skipped.
        /// </summary>
        public void InterfaceColorValueChanged(float hue)
        {
            if (!InitializingSettingsValues)
            {
                Color color = JEMExtensionColor.HSVtoRGB(hue, Saturation, Brightness, 1f);
                GameSettings.InterfaceColor.Value = color;
            }
        }

        /// <summary>
        /// The slider is moved first and the exact default colour is stored afterwards. Even if the
        /// slider's change handler stores a colour rebuilt from hue, the default's own saturation
        /// and brightness win.
        /// </summary>
        public void InterfaceColorResetPressed()
        {
            Color color = GameSettings.InterfaceDefaultColor;
            float hue = color.GetHue();
            InterfaceColorSlider.value = hue;
            GameSettings.InterfaceColor.Value = color;
        }

        /// <summary>
        /// Each transparency setting has a step method and a slider-change method, both routed
        /// through the shared helpers below.
        /// </summary>
        public void InterfaceTangageValueChangedBy(float delta)
        {
            ValueChangedBy(GameSettings.InterfaceTangageTransparency, delta, InterfaceTangageSlider);
        }

        public void InterfaceTangageValueChanged(float value)
        {
            ValueChanged(GameSettings.InterfaceTangageTransparency, value);
        }

        public void InterfaceAngleOfListValueChangedBy(float delta)
        {
            ValueChangedBy(GameSettings.InterfaceAngleOfListTransparency, delta, InterfaceAngleOfListSlider);
        }

        public void InterfaceAngleOfListValueChanged(float value)
        {
            ValueChanged(GameSettings.InterfaceAngleOfListTransparency, value);
        }

        public void InterfaceCourseValueChangedBy(float delta)
        {
            ValueChangedBy(GameSettings.InterfaceCourseTransparency, delta, InterfaceCourseSlider);
        }

        public void InterfaceCourseValueChanged(float value)
        {
            ValueChanged(GameSettings.InterfaceCourseTransparency, value);
        }

        public void InterfaceSpeedAndHeightValueChangedBy(float delta)
        {
            ValueChangedBy(GameSettings.InterfaceSpeedAndHeightTransparency, delta, InterfaceSpeedAndHeightSlider);
        }

        public void InterfaceSpeedAndHeightValueChanged(float value)
        {
            ValueChanged(GameSettings.InterfaceSpeedAndHeightTransparency, value);
        }

        /// <summary>
        /// The in-game HUD exists only during play, so the redraw is skipped when it is null.
        /// </summary>
        public void InterfaceNightTimeBrightnessChanged(float newVal)
        {
            ValueChanged(GameSettings.InterfaceNightUIBrightness, newVal);
            if(IngameHUD.Ref != null)
            {
                IngameHUD.Ref.ForceRedrawNightTimeAlpha();
            }
        }
        
        public void InterfaceNightTimeBrightnessMoved(float delta)
        {
            ValueChangedBy(GameSettings.InterfaceNightUIBrightness, delta, InterfaceNightTimeBrightnessSlider);
            if (IngameHUD.Ref != null)
            {
                IngameHUD.Ref.ForceRedrawNightTimeAlpha();
            }
        }

        /// <summary>
        /// Steps from the slider's current value and clamps to its range, then stores the result
        /// and moves the slider. For example, a 0..1 slider at 0.95 with delta 0.1 ends at 1.0.
        /// </summary>
        private void ValueChangedBy(Beep<float> valueHolder, float delta, Slider slider)
        {
            float val = slider.value + delta;
            val = Mathf.Clamp(val, slider.minValue, slider.maxValue);
            valueHolder.Value = val;
            slider.value = val;
        }

        /// <summary>
        /// Stores slider-driven values except while UpdateSettingsValues is filling the widgets.
        /// </summary>
        private void ValueChanged(Beep<float> valueHolder, float value)
        {
            if (!InitializingSettingsValues)
            {
                valueHolder.Value = value;
            }
        }

        private void SwitchF1HelpActive()
        {
            bool currentVal = F1HelpHolder.activeSelf;
            F1HelpHolder.SetActive(!currentVal);
        }

        /// <summary>
        /// Raised when a resolution is applied, a graphics option changes or a binding changes.
        /// They are cleared when the matching tab becomes active.
        /// </summary>
        private bool IsGraphicsSettingsChanged;
        private bool IsControlsSettingsChanged;

        /// <summary>
        /// Called with the tab's new active state. A false value leaves the flag unchanged.
        /// </summary>
        public void OnGraphicsActiveChanged(bool value)
        {
            if (value)
            {
                // is settings changed was already shown to the user now - reset it
                IsGraphicsSettingsChanged = false;
            }
        }

        public void OnControlsActiveChanged(bool value)
        {
            if (value)
            {
                // is settings changed was already shown to the user now - reset it
                IsControlsSettingsChanged = false;
            }
        }

        /// <summary>
        /// Saves the chosen control mode before passing the category to ControlMapper.
        /// </summary>
        public void OnMapCategorySelected(int id)
        {
            GameSettings.SaveControlMode(id);

            ControlMapper.OnMapCategorySelected(id, true);
        }
    }
}
