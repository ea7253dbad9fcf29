/*
 * Runs the in-game pause menu and its settings pages. The menu and help keys open and close it,
 * and the quit buttons shown depend on whether the launcher reports a battle, a training flight or
 * neither. Start stores the instance in the static Ref, loads stored settings and copies them into
 * the widgets, while InitializingSettingsValues mutes the handlers that check it. Step methods add
 * a delta to the current value, clamp it to the widget's range and write both the setting and the
 * widget; Changed methods copy a widget value into its setting. Key rebinding is a small state
 * machine: ChangeKeybindPressed arms it, and the first key, axis or mouse button reported back
 * stores the bind and disarms it.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired.UI.ControlMapper;

public class MenuController : MonoBehaviour 
{
    /// <summary>
    /// Set in Start to the instance that ran it; the static IsMenuOpen and IsF1HelpOpen read
    /// through it, so they need Start to have run first.
    /// </summary>
    public static MenuController Ref;

    /// <summary>
    /// Logical open state flipped by ToggleMenuAndMouseLock; the quit buttons clear it directly
    /// without going through the toggle.
    /// </summary>
    public bool menuOpen = false;
    public GameObject menu;
    [SerializeField]
    private GameObject F1HelpHolder;

    /// <summary>
    /// When true, Start skips the launcher lookup so pl stays null, and mouse-lock requests go to
    /// LocalLauncher.Ref instead.
    /// </summary>
    public bool localMode = false;
    public GameObject mainMenu;
    public GameObject settingsMenu;
    public GameObject SettingsHeader;
    public GameObject SettingsCloseButton;
    public GameObject quitCombat;
    public GameObject quitApplication;
    public GameObject quitTrainingFlight;
    public GameObject disconnectServer;
    public GameObject controllersNote;
    public UnityEngine.UI.Text controllersNoteText;

    [SerializeField]
    private ControlMapper ControlMapper;

    /// <summary>
    /// Launcher taken from the PhotonRoot object in Start; with it null, ToggleMenuAndMouseLock
    /// falls through to the quit-application and disconnect buttons and the controller hint stays
    /// hidden.
    /// </summary>
    private PhotonLauncher pl;
    /// <summary>
    /// Target slot of the pending rebind, together with changeKeybindIndex; ChangeKeybindPressed
    /// sets both and HideKeychangeWindow resets them to empty and -1.
    /// </summary>
    private string changeKeybindTag = string.Empty;
    private int changeKeybindIndex = -1;
    /// <summary>
    /// True only while UpdateSettingsValues writes stored values into widgets, so ValueChanged and
    /// InterfaceColorValueChanged ignore the callbacks those writes raise instead of writing the
    /// values back.
    /// </summary>
    private bool InitializingSettingsValues = false;

    [HeaderAttribute("Цвета")]

    [SerializeField]
    private Slider InterfaceColorSlider;
    /// <summary>
    /// Saturation and Brightness stay fixed and are combined with the slider's hue in
    /// InterfaceColorValueChanged, so only the hue of the interface colour is adjustable.
    /// </summary>
    [SerializeField]
    private float Saturation = 0.6f;
    [SerializeField]
    private float Brightness = 0.7f;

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

    public Toggle showHelicopterNamesToggle;
    public Toggle preferHelicopterNicknamesToggle;
    public Toggle advancedLookAroundResetToggle;
    public Toggle ThirdPersonViewTiltToggle;
    public Toggle FirstPersonHUDImageToggle;
    public Toggle TeamChatByDefaultToggle;
    public Toggle BuildAndFPSAlwaysToggle;

    public MultipleOptionElement speedometerType;

    public MultipleOptionElement altimeterType;

    public GameObject NvidiaHighlightsPanel;

    public Slider masterAudioSlider;
    public Slider musicAudioSlider;
    public Slider soundtrackAudioSlider;
    public Slider chatterAudioSlider;

    public Slider sens3DSlider;
    public Slider sensFirstPersonSlider;
    public Slider sensPrecisionSlider;
    public Slider advancedCameraLerpSlider;
    public Slider sensLookAroundSlider;
    public Slider sensLookAroundTimeoutSlider;
    public Toggle mouseInversionToggle;
    public Toggle cameraSwayToggle;
    public Toggle lookAroundToggle;
    public Toggle advancedLookAroundControlsToggle;

    public Toggle combatChatTimestampToggle;
    public Toggle debugModeToggle;
    public Toggle networkDebugModeToggle;
    public Slider networkCountAllowanceSlider;

    /// <summary>
    /// Filled from Screen.resolutions in UpdateGraphics. currentResolution indexes it and wraps in
    /// both directions, and fullscreenMode holds the toggle state until MenuGraphicsApplyResolution
    /// saves both.
    /// </summary>
    private Resolution[] resolutionArray;
    private int currentResolution = 0;
    private bool fullscreenMode = true;

    public GameObject keybindPanel;
    [SerializeField]
    public Toggle multipleKeybindsToggle;

    public Text resolutionText;
    public Toggle fullscreenToggle;

    public GameObject settingPanel;

    /// <summary>
    /// Armed while waiting for a new key; the Some...Pressed handlers return at once when it is
    /// false.
    /// </summary>
    bool changeKeybindMode = false;
    /// <summary>
    /// Set when a rebind starts so that the next menu-key press is swallowed by Update instead of
    /// toggling the menu; that press clears it.
    /// </summary>
    bool escapeOneStop;
    /// <summary>
    /// Set by OpenMenuExternal so the menu key cannot close a menu opened from outside; only
    /// CloseMenuExternal clears it.
    /// </summary>
    bool NoEscape;
    /// <summary>
    /// Objects forming the rebind prompt; ChangeKeybindPressed shows all of them and
    /// DisableKeybindPanel hides all of them.
    /// </summary>
    public GameObject[] changeKeybindMenuObjects;
    public Text keybindTitle;
    public Text previousKeybind;

    public GameObject menuCommon;
    public GameObject menuGraphics;
    public GameObject menuControls;
    public GameObject menuInterface;
    public GameObject menuAudio;

    /// <summary>
    /// Order matters: Ref is set before anything can reach the static helpers, and stored values
    /// are loaded before UpdateSettingsValues copies them into the widgets.
    /// </summary>
    private void Start()
    {
        Ref = this;
        GameSettings.LoadValues();
        UpdateSettingsValues();
        if (!localMode)
        {
            // The Find result is used directly, so outside localMode a PhotonRoot object with a
            // PhotonLauncher component must exist when Start runs.
            pl = GameObject.Find("PhotonRoot").GetComponent<PhotonLauncher>();
        }

        Debug.Log("Rewired test key = " + GameKey.GetButtonKey("Look Horizontal Full Axis"));
    }

    /// <summary>
    /// Menu-key priority: first a press swallowed after a rebind, then closing an open help
    /// overlay, then toggling the menu unless NoEscape is set.
    /// </summary>
    private void Update()
    {
        if (GameKey.IsDown("Open Menu") || GameKey.MenuOpen.IsDown)
        {
            if (escapeOneStop)
            {
                escapeOneStop = false;
            }
            else
            {
                if (IsF1HelpOpen())
                {
                    SwitchF1HelpActive();
                }
                else
                {
                    if (!NoEscape)
                    {
                        ToggleMenuAndMouseLock();
                    }
                }
            }
        }
        else
        {
            // The help key is only checked in frames where the menu key was not pressed, and only
            // toggles help while the menu is shut.
            if (GameKey.IsDown("Open Help"))
            {
                if (!IsMenuOpen())
                {
                    SwitchF1HelpActive();
                }
            }
        }

        // The virtual cursor can only be toggled while the menu is open.
        if (GameKey.IsDown("UIVirtualCursorToggle") && IsMenuOpen())
        {
            VirtualCursorHandle.ToggleVirtualCursor();
        }
    }

    /// <summary>
    /// Opens the menu on its main page; does nothing when it is already open, so repeated calls
    /// cannot close it.
    /// </summary>
    public void OpenMainMenuExternal()
    {
        if (!IsMenuOpen())
        {
            ToggleMenuAndMouseLock();
        }
    }

    /// <summary>
    /// Opens straight onto the settings page, with header and close button shown only when
    /// showHeader is true, and sets NoEscape so the menu key leaves it open.
    /// </summary>
    public void OpenMenuExternal(bool showHeader = true)
    {
        if (!IsMenuOpen())
        {
            ToggleMenuAndMouseLock();
            // ToggleMenuAndMouseLock has just shown the menu with its main page, so the main page
            // is swapped for settings here.
            mainMenu.SetActive(false);
            SettingsHeader.SetActiveWithTest(showHeader);
            SettingsCloseButton.SetActiveWithTest(showHeader);
            settingsMenu.SetActive(true);
            MenuSettingsOpened();
            NoEscape = true;
        }
    }

    /// <summary>
    /// Unlike the open methods this does not test the state: it always toggles, so it only closes
    /// if the menu is open. It then calls MenuSettingsClosed, which saves the settings.
    /// </summary>
    public void CloseMenuExternal()
    {
        NoEscape = false;
        ToggleMenuAndMouseLock();
        MenuSettingsClosed();
    }

    public static bool IsMenuOpen()
    {
        return Ref.menuOpen;
    }

    public static bool IsF1HelpOpen()
    {
        return Ref.F1HelpHolder.activeSelf;
    }

    /// <summary>
    /// Flips menuOpen and drives visibility from it. On opening, the mouse is unlocked in every
    /// branch and one exit set is shown: quit combat alone in a battle, quit training flight alone
    /// in a training flight, otherwise quit application plus disconnect. Closing resets the pages
    /// to main so the next open starts there; this branch does not touch the mouse lock.
    /// </summary>
    public void ToggleMenuAndMouseLock()
    {
        menuOpen = !menuOpen;
        if (menuOpen)
        {
            menu.SetActive(true);
            if (pl != null && pl.IsInGame())
            {
                ToggleMouseLock(false);
                quitCombat.SetActive(true);
                quitApplication.SetActive(false);
                quitTrainingFlight.SetActive(false);
                disconnectServer.SetActive(false);
            }
            else
            {
                ToggleMouseLock(false);
                quitCombat.SetActive(false);

                if (pl != null && pl.IsTrainingFlight())
                {
                    quitApplication.SetActive(false);
                    quitTrainingFlight.SetActive(true);
                    disconnectServer.SetActive(false);
                }
                else
                {
                    quitApplication.SetActive(true);
                    quitTrainingFlight.SetActive(false);
                    disconnectServer.SetActive(true);
                }
            }

            CheckIfVirtualCursorNotificationEligible();
        }
        else
        {
            menu.SetActive(false);
            mainMenu.SetActive(true);
            settingsMenu.SetActive(false);
        }
    }

    /// <summary>
    /// The hint is shown only when the launcher reports connected controllers; the localized format
    /// string gets the joystick binding of the virtual-cursor action.
    /// </summary>
    void CheckIfVirtualCursorNotificationEligible()
    {
        if (pl != null && pl.AreControllersConnected())
        {
            controllersNote.SetActive(true);
            controllersNoteText.text = string.Format(Localization.Get("Menu.ToggleVirtualCursor"), GameKey.GetButtonStartingWithJoystick("UIVirtualCursorToggle"));
        }
        else
        {
            controllersNote.SetActive(false);
        }
    }

    /// <summary>
    /// Routes the lock request to the active launcher: LocalLauncher.Ref in localMode, otherwise
    /// pl.
    /// </summary>
    void ToggleMouseLock(bool mouseLocked)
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
    /// Resets the menu to its closed main-page state by hand rather than through the toggle, and
    /// hides help. It then notifies LeaveBattle before leaving the room.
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
        LeaveBattle.Instance.ByExitButton();
        pl.LeaveRoom();
    }

    /// <summary>
    /// Does nothing while in a battle; otherwise closes the menu the same way as quitting and
    /// disconnects through the static launcher call.
    /// </summary>
    public void ButtonChangeServer()
    {
        Debug.Log("change server pressed, are we in game = " + pl.IsInGame());
        if (pl.IsInGame())
        {
            return;
        }
        menuOpen = false;
        menu.SetActive(false);
        F1HelpHolder.SetActive(false);
        mainMenu.SetActive(true);
        settingsMenu.SetActive(false);
        PhotonLauncher.Disconnect();
    }

    /// <summary>
    /// Only clears the open flag before quitting; the panels are left as they are.
    /// </summary>
    public void ButtonQuitApplication()
    {
        Debug.Log("quit application pressed, are we in game = " + pl.IsInGame());
        menuOpen = false;
        PhotonLauncher.QuitGame();
    }

    /// <summary>
    /// Closes the menu whether or not a training flight is running, but only asks the launcher to
    /// end the flight when it reports one.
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
    /// Resets the settings tabs to the common page, then copies each stored setting into its
    /// widget. Toggles and buttons wired here drop their runtime listeners before adding new ones,
    /// so each keeps a single handler if this runs again.
    /// </summary>
    private void UpdateSettingsValues()
    {
        menuCommon.SetActiveWithTest(true);
        menuGraphics.SetActiveWithTest(false);
        menuControls.SetActiveWithTest(false);
        menuInterface.SetActiveWithTest(false);
        menuAudio.SetActiveWithTest(false);

        // Only ValueChanged and InterfaceColorValueChanged check this flag; the audio, sensitivity
        // and toggle Changed methods do not.
        InitializingSettingsValues = true;
        masterAudioSlider.value = GameSettings.MasterAudio;
        musicAudioSlider.value = GameSettings.MusicAudio;
        soundtrackAudioSlider.value = GameSettings.SoundtrackAudio;
        // The chatter slider is optional here and is skipped when it is not assigned.
        if (chatterAudioSlider != null)
        {
            chatterAudioSlider.value = GameSettings.ChatterAudio;
        }
        sens3DSlider.value = GameSettings.Sensivity3DCoefficient;
        sensFirstPersonSlider.value = GameSettings.SensivityFirstPersonCoefficient;
        sensPrecisionSlider.value = GameSettings.PrecisionModeValue;
        sensLookAroundSlider.value = GameSettings.LookAroundCoefficient;
        sensLookAroundTimeoutSlider.value = GameSettings.LookAroundResetTimeout;
        advancedCameraLerpSlider.value = GameSettings.AdvancedCameraLerp;
        // Applies the stored master volume at startup, so it takes effect before the menu is ever
        // opened.
        AudioListener.volume = GameSettings.MasterAudio;
        // Inversion is stored as a sign multiplier: only -1 shows the toggle on, and
        // MenuMouseInversionChanged writes back -1 or 1.
        mouseInversionToggle.isOn = GameSettings.MouseInversion == -1f ? true : false;
        combatChatTimestampToggle.isOn = GameSettings.CombatChatTimestamp;
        // DebugMode is stored as an int, and only the value 1 counts as on.
        debugModeToggle.isOn = GameSettings.DebugMode == 1 ? true : false;
        networkDebugModeToggle.isOn = GameSettings.DumpNetworkDebug;
        networkCountAllowanceSlider.value = GameSettings.NetworkCountAllowance;
        lookAroundToggle.isOn = GameSettings.LookAroundTogglable;
        cameraSwayToggle.isOn = GameSettings.CameraSway;
        advancedLookAroundControlsToggle.isOn = GameSettings.AdvancedCameraLookAroundBlockControls;

        // SetupOption gets the stored option index and the callback that writes a newly chosen
        // index back into GameSettings.
        speedometerType.SetupOption(GameSettings.SpeedometerUnits, MenuSpeedometerUnitsChanged);
        altimeterType.SetupOption(GameSettings.AltimeterUnits, MenuAltimeterUnitsChanged);
        if (showHelicopterNamesToggle != null)
        {
            showHelicopterNamesToggle.isOn = GameSettings.ShowHelicopterNames;
            showHelicopterNamesToggle.onValueChanged.RemoveAllListeners();
            showHelicopterNamesToggle.onValueChanged.AddListener((val) => { GameSettings.ShowHelicopterNames = val; });
        }
        if (preferHelicopterNicknamesToggle != null)
        {
            preferHelicopterNicknamesToggle.isOn = GameSettings.PreferHelicopterNicknames;
            preferHelicopterNicknamesToggle.onValueChanged.RemoveAllListeners();
            preferHelicopterNicknamesToggle.onValueChanged.AddListener((val) => { GameSettings.PreferHelicopterNicknames = val; });
        }
        if (advancedLookAroundResetToggle != null)
        {
            advancedLookAroundResetToggle.isOn = GameSettings.AdvancedLookAroundReset;
            advancedLookAroundResetToggle.onValueChanged.RemoveAllListeners();
            advancedLookAroundResetToggle.onValueChanged.AddListener((val) => { GameSettings.AdvancedLookAroundReset = val; });
        }
        if (ThirdPersonViewTiltToggle != null)
        {
            ThirdPersonViewTiltToggle.isOn = GameSettings.ThirdPersonCameraTilt;
            ThirdPersonViewTiltToggle.onValueChanged.RemoveAllListeners();
            ThirdPersonViewTiltToggle.onValueChanged.AddListener((val) => { GameSettings.ThirdPersonCameraTilt = val; });
        }
        if (FirstPersonHUDImageToggle != null)
        {
            FirstPersonHUDImageToggle.isOn = GameSettings.FirstPersonHUDPicture;
            FirstPersonHUDImageToggle.onValueChanged.RemoveAllListeners();
            FirstPersonHUDImageToggle.onValueChanged.AddListener((val) => { GameSettings.FirstPersonHUDPicture = val; });
        }
        if (TeamChatByDefaultToggle != null)
        {
            // TeamChatByDefault is a wrapper, so the flag is read and written through its Value.
            TeamChatByDefaultToggle.isOn = GameSettings.TeamChatByDefault.Value;
            TeamChatByDefaultToggle.onValueChanged.RemoveAllListeners();
            TeamChatByDefaultToggle.onValueChanged.AddListener((val) => { GameSettings.TeamChatByDefault.Value = val; });
        }
        if (BuildAndFPSAlwaysToggle != null)
        {
            BuildAndFPSAlwaysToggle.isOn = GameSettings.ShowBuildAndFPSAlways;
            BuildAndFPSAlwaysToggle.onValueChanged.RemoveAllListeners();
            BuildAndFPSAlwaysToggle.onValueChanged.AddListener((val) => { GameSettings.ShowBuildAndFPSAlways = val; });
        }
        InterfaceTangageSlider.value = GameSettings.InterfaceTangageTransparency.Value;
        InterfaceAngleOfListSlider.value = GameSettings.InterfaceAngleOfListTransparency.Value;
        InterfaceCourseSlider.value = GameSettings.InterfaceCourseTransparency.Value;
        InterfaceSpeedAndHeightSlider.value = GameSettings.InterfaceSpeedAndHeightTransparency.Value;
        InterfaceNightTimeBrightnessSlider.value = GameSettings.InterfaceNightUIBrightness.Value;
        // The night brightness slider and its arrows are wired in code. The slider goes through
        // InterfaceNightTimeBrightnessChanged, and each arrow moves it by a tenth of maxValue:
        // with maxValue 1, a click moves 0.1 before clamping.
        InterfaceNightTimeBrightnessSlider.onValueChanged.RemoveAllListeners();
        InterfaceNightTimeBrightnessSlider.onValueChanged.AddListener((val) => { InterfaceNightTimeBrightnessChanged(val); });
        InterfaceNightTimeBrightnessRight.onClick.RemoveAllListeners();
        InterfaceNightTimeBrightnessRight.onClick.AddListener(() => { InterfaceNightTimeBrightnessMoved(InterfaceNightTimeBrightnessSlider.maxValue/10f); });
        InterfaceNightTimeBrightnessLeft.onClick.RemoveAllListeners();
        InterfaceNightTimeBrightnessLeft.onClick.AddListener(() => { InterfaceNightTimeBrightnessMoved((-1) * InterfaceNightTimeBrightnessSlider.maxValue / 10f); });


        // The slider holds only the hue of the saved colour; saturation and brightness come from
        // the serialized fields when the colour is rebuilt.
        InterfaceColorSlider.value = GameSettings.InterfaceColor.Value.GetHue();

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
    /// Steps from the stored value, not from the slider. Example: stored 0.95, step 0.1, slider
    /// range 0 to 1 gives 1.05, clamped to 1. The new volume is applied at once through
    /// AudioListener.volume.
    /// </summary>
    public void MenuMasterAudioValueStep(float to)
    {
        float val = GameSettings.MasterAudio + to;
        val = Mathf.Clamp(val, masterAudioSlider.minValue, masterAudioSlider.maxValue);
        GameSettings.MasterAudio = val;
        masterAudioSlider.value = GameSettings.MasterAudio;
        AudioListener.volume = GameSettings.MasterAudio;
    }

    /// <summary>
    /// Besides storing the slider value, this also sets the global listener volume, which the
    /// music, soundtrack and chatter handlers leave alone.
    /// </summary>
    public void MenuMasterAudioValueChanged()
    {
        GameSettings.MasterAudio = masterAudioSlider.value;
        AudioListener.volume = GameSettings.MasterAudio;
    }

    /// <summary>
    /// Same stored-value step and clamp as master audio, but without touching AudioListener.volume.
    /// </summary>
    public void MenuMusicAudioValueStep(float to)
    {
        float val = GameSettings.MusicAudio + to;
        val = Mathf.Clamp(val, musicAudioSlider.minValue, musicAudioSlider.maxValue);
        GameSettings.MusicAudio = val;
        musicAudioSlider.value = GameSettings.MusicAudio;
    }

    public void MenuMusicAudioValueChanged()
    {
        GameSettings.MusicAudio = musicAudioSlider.value;
    }

    /// <summary>
    /// Soundtrack step: stored value plus delta, clamped to the slider's range, written to both
    /// setting and slider.
    /// </summary>
    public void SoundtrackAudioValueStep(float to)
    {
        float val = GameSettings.SoundtrackAudio + to;
        val = Mathf.Clamp(val, soundtrackAudioSlider.minValue, soundtrackAudioSlider.maxValue);
        GameSettings.SoundtrackAudio = val;
        soundtrackAudioSlider.value = GameSettings.SoundtrackAudio;
    }

    public void SoundtrackAudioValueChanged()
    {
        GameSettings.SoundtrackAudio = soundtrackAudioSlider.value;
    }

    /// <summary>
    /// Chatter step, same pattern; this method uses chatterAudioSlider without the null test that
    /// UpdateSettingsValues applies to it.
    /// </summary>
    public void ChatterAudioValueStep(float to)
    {
        float val = GameSettings.ChatterAudio + to;
        val = Mathf.Clamp(val, chatterAudioSlider.minValue, chatterAudioSlider.maxValue);
        GameSettings.ChatterAudio = val;
        chatterAudioSlider.value = GameSettings.ChatterAudio;
    }

    public void ChatterAudioValueChanged()
    {
        GameSettings.ChatterAudio = chatterAudioSlider.value;
    }

    /// <summary>
    /// Sensitivity steps start from the slider value rather than from GameSettings, then write the
    /// clamped result to both. Example: slider 2.9, step 0.2, maximum 3 stores 3.
    /// </summary>
    public void MenuSensivity3DValueStep(float to)
    {
        float val = sens3DSlider.value + to;
        val = Mathf.Clamp(val, sens3DSlider.minValue, sens3DSlider.maxValue);
        GameSettings.Sensivity3DCoefficient = val;
        sens3DSlider.value = val;
    }

    public void MenuSensivity3DValueChanged()
    {
        GameSettings.Sensivity3DCoefficient = sens3DSlider.value;
    }

    public void MenuSensivityFirstPersonValueStep(float to)
    {
        float val = sensFirstPersonSlider.value + to;
        val = Mathf.Clamp(val, sensFirstPersonSlider.minValue, sensFirstPersonSlider.maxValue);
        GameSettings.SensivityFirstPersonCoefficient = val;
        sensFirstPersonSlider.value = val;
    }

    public void MenuSensivityFirstPersonValueChanged()
    {
        GameSettings.SensivityFirstPersonCoefficient = sensFirstPersonSlider.value;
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
    /// Toggle on stores -1 and off stores 1, matching the read in UpdateSettingsValues.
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
    /// Stores 1 or 0, the int form UpdateSettingsValues reads back.
    /// </summary>
    public void MenuMouseDebugModeChanged()
    {
        GameSettings.DebugMode = debugModeToggle.isOn ? 1 : 0;
    }

    public void MenuNetworkDebugModeChanged()
    {
        GameSettings.DumpNetworkDebug = networkDebugModeToggle.isOn;
    }

    /// <summary>
    /// Integer step: the slider value is truncated before adding, so slider 4.7 plus 1 gives 5. The
    /// float clamp result is cast back to int before being stored.
    /// </summary>
    public void MenuNetworkCountAllowanceStep(int to)
    {
        int val = ((int)networkCountAllowanceSlider.value) + to;
        val = (int)Mathf.Clamp(val, networkCountAllowanceSlider.minValue, networkCountAllowanceSlider.maxValue);
        GameSettings.NetworkCountAllowance = val;
        networkCountAllowanceSlider.value = val;
    }

    public void MenuNetworkCountAllowanceChanged()
    {
        GameSettings.NetworkCountAllowance = (int)networkCountAllowanceSlider.value;
    }

    /// <summary>
    /// Cycles forward through resolutionArray, wrapping from the last entry to index 0. Only the
    /// label changes until MenuGraphicsApplyResolution, and UpdateGraphics must have filled the
    /// array first.
    /// </summary>
    public void MenuGraphicsResolutionNext()
    {
        currentResolution++;
        if (currentResolution >= resolutionArray.Length)
        {
            currentResolution = 0;
        }
        resolutionText.text = string.Empty + resolutionArray[currentResolution].width + " x " + resolutionArray[currentResolution].height;
    }

    /// <summary>
    /// Backward counterpart; from index 0 it wraps to the last entry.
    /// </summary>
    public void MenuGraphicsResolutionPrev()
    {
        currentResolution--;
        if (currentResolution < 0)
        {
            currentResolution = resolutionArray.Length - 1;
        }
        resolutionText.text = string.Empty + resolutionArray[currentResolution].width + " x " + resolutionArray[currentResolution].height;
    }

    /// <summary>
    /// Only records the choice; nothing is saved until the resolution is applied.
    /// </summary>
    public void MenuGraphicsToggleFullscreenMode()
    {
        fullscreenMode = fullscreenToggle.isOn;
    }

    /// <summary>
    /// Flags for the analytics handlers: cleared when the graphics or controls page is shown,
    /// reported when it is hidden.
    /// </summary>
    bool IsGraphicsSettingsChanged = false;
    bool IsControlsSettingsChanged = false;
    /// <summary>
    /// In the editor the save is skipped but the launcher is still asked to apply, and the graphics
    /// page is marked as changed either way.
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

    public void MenuGraphicsSettingNext(string name)
    {
        MenuGraphicsSettingChange(name, 1);
    }

    public void MenuGraphicsSettingPrev(string name)
    {
        MenuGraphicsSettingChange(name, -1);
    }

    /// <summary>
    /// Cycles a named graphics setting through 0 to max inclusive with wraparound. Example: max 2
    /// gives a modulus of 3, so from 0 a step of -1 yields ((0-1)+3)%3 = 2, and from 2 a step of +1
    /// yields 0.
    /// </summary>
    private void MenuGraphicsSettingChange(string name, int value)
    {
        // Adding 1 turns the highest index into the count of values. Adding it again before the
        // modulo keeps a -1 step from going negative.
        int max = GameSettings.GetGraphicSettingMax(name) + 1;
        int currentValue = GameSettings.GetGraphicSetting(name, false);
        int nextValue = ((currentValue + value) + max) % max;
        GameSettings.SaveGraphicSetting(name, nextValue);
        // Only the row whose object name equals the setting name is refreshed, found as a direct
        // child of settingPanel.
        UpdateGraphicSettingLine(settingPanel.transform.Find(name));
        pl.ApplyGraphicSettings();
        IsGraphicsSettingsChanged = true;
    }

    /// <summary>
    /// Each time settings open, the keybind and graphics rows are rebuilt from current state. The
    /// highlights panel shows only when its manager reports itself initialized, and the opening is
    /// reported to analytics.
    /// </summary>
    public void MenuSettingsOpened()
    {
        UpdateKeybinds();
        UpdateGraphics();

        NvidiaHighlightsPanel.SetActiveWithTest(GeforceHighlightsManager.Instance.IsInitialized());
        OnSettingsOpened();
    }

    /// <summary>
    /// Calls GameSettings.SaveValues; CloseMenuExternal runs this right after closing the menu.
    /// </summary>
    public void MenuSettingsClosed()
    {
        GameSettings.SaveValues();
    }

    /// <summary>
    /// Rebuilds each keybind row from the panel's children. A child's object name is the keybind
    /// id, used for its localization key and its binding lookup. Slot 0 is shown under Primary and
    /// slot 1 under Alternative.
    /// </summary>
    private void UpdateKeybinds()
    {
        KeybindsManager.CreateInstance(true);
        multipleKeybindsToggle.isOn = KeybindsManager.Instance.AllowKeyMultipleBinds;
        foreach (Transform child in keybindPanel.transform)
        {
            // Declared inside the loop body, so each row's lambdas capture that row's own id and
            // slot index.
            string bind = child.name;
            Text bindName = child.Find("Title").Find("Text").GetComponent<Text>();
            bindName.text = Localization.Get("Keybind." + bind);

            Keybind bindVal = KeybindsManager.GetKeybind(bind);

            KeyParameters bindValP = bindVal.GetKeyParameter(0);
            int bindIndexP = 0;
            Text bindP = child.Find("Primary").Find("Text").GetComponent<Text>();
            bindP.text = bindValP.ToString();

            KeyParameters bindValA = bindVal.GetKeyParameter(1);
            int bindIndexA = 1;
            Text bindA = child.Find("Alternative").Find("Text").GetComponent<Text>();
            bindA.text = bindValA.ToString();

            Button buttonP = child.Find("Primary").GetComponent<Button>();
            // Listeners are replaced rather than appended, because this runs again after every
            // successful rebind.
            buttonP.onClick.RemoveAllListeners();
            buttonP.onClick.AddListener(() =>
            {
                ChangeKeybindPressed(bind, bindIndexP);
            });
            Button buttonA = child.Find("Alternative").GetComponent<Button>();
            buttonA.onClick.RemoveAllListeners();
            buttonA.onClick.AddListener(() =>
            {
                ChangeKeybindPressed(bind, bindIndexA);
            });
        }
    }

    public void ToggleMultipleKeysPressed()
    {
        KeybindsManager.Instance.AllowKeyMultipleBinds = multipleKeybindsToggle.isOn;
    }

    /// <summary>
    /// Selects the saved resolution within the current list of supported modes. If nothing matches
    /// the saved width and height, currentResolution keeps its previous value, which starts at 0.
    /// When sizes repeat, the first match wins.
    /// </summary>
    private void UpdateGraphics()
    {
        resolutionArray = Screen.resolutions;
        int[] resol = GameSettings.GetResolutionPair();
        for (int i = 0; i < resolutionArray.Length; i++)
        {
            if (resol[0] == resolutionArray[i].width && resol[1] == resolutionArray[i].height)
            {
                currentResolution = i;
                Debug.Log("UpdateGraphics currentResolution = " + i + " " + resol[0] + " x " + resol[1]);
                break;
            }
        }

        fullscreenMode = GameSettings.GetFullscreenMode();
        fullscreenToggle.isOn = fullscreenMode;

        Debug.Log("UpdateGraphics fullscreenMode = " + fullscreenMode);

        resolutionText.text = string.Empty + resolutionArray[currentResolution].width + " x " + resolutionArray[currentResolution].height;
        UpdateGraphicSettings();
    }

    private void UpdateGraphicSettings()
    {
        foreach (Transform child in settingPanel.transform)
        {
            UpdateGraphicSettingLine(child);
        }
    }

    /// <summary>
    /// A row needs Title, ValueName/ValueName, NextValue and PrevValue children. The value label
    /// key is the row's name plus the numeric index, so a row named X at index 2 uses
    /// Menu.Settings.X.2.
    /// </summary>
    private void UpdateGraphicSettingLine(Transform tr)
    {
        string setting = tr.name;
        Text name = tr.Find("Title").GetComponent<Text>();
        Text value = tr.Find("ValueName").Find("ValueName").GetComponent<Text>();

        name.text = Localization.Get("Menu.Settings." + setting);
        value.text = Localization.Get("Menu.Settings." + setting + "." + GameSettings.GetGraphicSetting(setting, false));
        Button buttonNext = tr.Find("NextValue").GetComponent<Button>();
        buttonNext.onClick.RemoveAllListeners();
        buttonNext.onClick.AddListener(() =>
        {
            MenuGraphicsSettingNext(setting);
        });
        Button buttonPrev = tr.Find("PrevValue").GetComponent<Button>();
        buttonPrev.onClick.RemoveAllListeners();
        buttonPrev.onClick.AddListener(() =>
        {
            MenuGraphicsSettingPrev(setting);
        });
    }

    /// <summary>
    /// Arms rebind mode for one slot and shows the prompt with that slot's current binding.
    /// escapeOneStop makes Update swallow the next menu-key press, because the key pressed to
    /// assign or cancel may also be the menu key.
    /// </summary>
    public void ChangeKeybindPressed(string bind, int index)
    {
        changeKeybindMode = true;
        escapeOneStop = true;
        changeKeybindTag = bind;
        changeKeybindIndex = index;

        keybindTitle.text = Localization.Get("Keybind." + bind);
        string cur = KeybindsManager.GetKeybind(bind).GetKeyParameter(index).ToString();
        previousKeybind.text = Localization.Get("Combat.Settings.CurentKeybind") + " " + cur;

        foreach (GameObject obj in changeKeybindMenuObjects)
        {
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Escape cancels without changing the bind. Any other key is stored in the pending slot, the
    /// rows are refreshed and the controls page is marked changed. The prompt closes in both cases.
    /// </summary>
    public void SomeKeyPressed(KeyCode pressed)
    {
        if (!changeKeybindMode)
        {
            return;
        }

        Debug.Log("SomeKeyPressed: " + pressed);

        if (pressed != KeyCode.Escape)
        {
            KeybindsManager.Instance.SetBind(changeKeybindTag, changeKeybindIndex, pressed, true);
            UpdateKeybinds();
            IsControlsSettingsChanged = true;
        }
        HideKeychangeWindow();
    }

    public void SomeAxisPressed(string axisName, float value)
    {
        if (!changeKeybindMode)
        {
            return;
        }

        Debug.Log("SomeAxisPressed: " + axisName + ", " + value);

        // Only the sign is kept: any positive value stores the positive direction, while zero and
        // negative values store the other one.
        bool sign = value > 0;
        KeybindsManager.Instance.SetBind(changeKeybindTag, changeKeybindIndex, axisName, sign, true);
        UpdateKeybinds();
        IsControlsSettingsChanged = true;
        HideKeychangeWindow();
    }

    public void SomeMousePressed(int button)
    {
        if (!changeKeybindMode)
        {
            return;
        }

        // Every mouse button pressed while armed is stored; unlike keys, no button cancels the
        // rebind.
        KeybindsManager.Instance.SetBind(changeKeybindTag, changeKeybindIndex, button, true);
        UpdateKeybinds();
        IsControlsSettingsChanged = true;
        HideKeychangeWindow();
    }

    /// <summary>
    /// Rebind mode is disarmed at once, but the prompt is hidden through a zero-delay Invoke, so it
    /// disappears on a later update rather than during this call.
    /// </summary>
    void HideKeychangeWindow()
    {
        changeKeybindMode = false;
        changeKeybindTag = string.Empty;
        changeKeybindIndex = -1;
        Invoke("DisableKeybindPanel", 0);
    }

    void DisableKeybindPanel()
    {
        foreach (GameObject obj in changeKeybindMenuObjects)
        {
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// Restores defaults for whichever settings pages are active. Graphics restores and then
    /// reloads through UpdateGraphics, and controls defer to the ControlMapper; the other pages
    /// only log.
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
    /// Only moves the hue slider; this method itself does not write GameSettings.
    /// </summary>
    public void InterfaceColorValueChangedBy(float delta)
    {
        InterfaceColorSlider.value += delta;
    }

    /// <summary>
    /// Rebuilds a full colour from the hue and the fixed Saturation and Brightness. During the
    /// initial load it is skipped, so the stored colour is not replaced by a rebuilt one whose
    /// saturation and brightness may differ.
    /// </summary>
    public void InterfaceColorValueChanged(float hue)
    {
        if (!InitializingSettingsValues)
        {
            var newColor = ColorsExtensions.HSVtoRGB(hue, Saturation, Brightness);
            GameSettings.InterfaceColor.Value = newColor;
        }
    }

    /// <summary>
    /// The slider is set to the default's hue first, then the full default colour is written, so
    /// the saved colour keeps the default's own saturation and brightness rather than the fixed
    /// ones.
    /// </summary>
    public void InterfaceColorResetPressed()
    {
        var color = GameSettings.InterfaceDefaultColor;
        var huedColor = color.GetHue();
        InterfaceColorSlider.value = huedColor;
        GameSettings.InterfaceColor.Value = color;
    }


    #region HUD

    /// <summary>
    /// Each HUD transparency pair uses ValueChangedBy for arrow steps and ValueChanged for direct
    /// slider changes.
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
    /// After storing, asks the HUD, when one exists, to redraw its night-time alpha so the change
    /// shows at once.
    /// </summary>
    public void InterfaceNightTimeBrightnessChanged(float newVal)
    {
        ValueChanged(GameSettings.InterfaceNightUIBrightness, newVal);
        if (IngameHUD.Ref != null)
        {
            IngameHUD.Ref.ForceRedrawNightTimeAlpha();
        }
    }

    /// <summary>
    /// Arrow-button path for night brightness: steps the slider and setting together, then forces
    /// the same HUD redraw.
    /// </summary>
    public void InterfaceNightTimeBrightnessMoved(float delta)
    {
        ValueChangedBy(GameSettings.InterfaceNightUIBrightness, delta, InterfaceNightTimeBrightnessSlider);
        if (IngameHUD.Ref != null)
        {
            IngameHUD.Ref.ForceRedrawNightTimeAlpha();
        }
    }

    #endregion

    #region Internal Methods


    /// <summary>
    /// Steps from the slider's current value, clamps to its range and writes the same value to the
    /// holder and the slider. Example: slider 0.95, range 0 to 1, delta 0.1 stores 1. This path
    /// does not check InitializingSettingsValues.
    /// </summary>
    private void ValueChangedBy(Beep<float> valueHolder, float delta, Slider slider)
    {
        float val = slider.value + delta;
        val = Mathf.Clamp(val, slider.minValue, slider.maxValue);
        valueHolder.Value = val;
        slider.value = val;
    }

    /// <summary>
    /// Writes only outside the initial load, so slider assignments in UpdateSettingsValues do not
    /// echo back.
    /// </summary>
    private void ValueChanged(Beep<float> valueHolder, float value)
    {
        if (!InitializingSettingsValues)
        {
            valueHolder.Value = value;
        }
    }

    #endregion

    /// <summary>
    /// Flips the help overlay; used both by the help key and by the menu key while help is open.
    /// </summary>
    void SwitchF1HelpActive()
    {
        bool activeState = F1HelpHolder.activeSelf;
        F1HelpHolder.SetActive(!activeState);
    }

    #region Analytics

    public void OnSettingsOpened()
    {
        OpenSettingsAnalytics.Instance.OnSettingsOpened();
    }

    /// <summary>
    /// A true value resets the graphics flag; a false value reports whether an apply or a setting
    /// change happened since it was last reset.
    /// </summary>
    public void OnGraphicsActiveChanged(bool value)
    {
        if (value)
        {
            IsGraphicsSettingsChanged = false;
        }
        else
        {
            GraphicsSettingsAnalytics.Instance.OnGraphicsClosed(IsGraphicsSettingsChanged);
        }
    }

    /// <summary>
    /// Same pattern for controls: a true value resets the flag, and a false value reports whether
    /// any rebind was stored in between.
    /// </summary>
    public void OnControlsActiveChanged(bool value)
    {
        if (value)
        {
            IsControlsSettingsChanged = false;
        }
        else
        {
            ControlsSettingsAnalytics.Instance.OnControlsClosed(IsControlsSettingsChanged);
        }
    }

    #endregion
}
