/*
 * Keeps the game's player settings as static state: LoadValues fills the fields from Unity
 * PlayerPrefs, each read with its own fallback, and SaveValues writes them all back and flushes.
 * Most setters change memory only until SaveValues runs, while a few change methods write their
 * key at once, some flushing and some not. Graphics settings are never cached; they are read on
 * demand from "Settings.Graphics.<name>" keys, falling back to graphicsDefault, and in the hangar
 * a per-level table chosen by the stored hangar value. The control mode also decides which Rewired
 * controller map category is enabled. TryLoadSpecialSettings reads an optional XML file that
 * overrides server, cursor, developer and test flags.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using System.Xml.Linq;
using System.Linq;

/// <summary>
/// All members are static, so every caller shares one copy of each value for the whole process.
/// </summary>
public static class GameSettings
{
    /// <summary>
    /// The hangar key is both an ordinary graphics setting (max and default 2) and the index into
    /// graphicsHangar's three rows, 0 to 2, in GetGraphicSetting.
    /// </summary>
    private static readonly string HANGAR_SETTING_NAME = "hangar";
    /// <summary>
    /// With a max of 1, the two vsync entries only take the values 0 and 1.
    /// </summary>
    private static readonly string VSYNC_SETTING_NAME = "vsync";
    /// <summary>
    /// A separate vsync value for the hangar; like the plain vsync key, it has no entry in the
    /// graphicsHangar rows.
    /// </summary>
    private static readonly string VSYNC_IN_HANGAR_SETTING_NAME = "vsync_hangar";

    // highest level of each graphic setting
    public static Dictionary<string, int> graphicsMax = new Dictionary<string, int>()
    {
        { "details", 2 },
        { "shadows", 1 },
        { "textures", 2 },
        { "antialiasing", 2 },
        { "vision", 2 },
        { HANGAR_SETTING_NAME, 2 },
        { VSYNC_SETTING_NAME, 1 },
        { VSYNC_IN_HANGAR_SETTING_NAME, 1 }
    };

    // defaults
    public static Dictionary<string, int> graphicsDefault = new Dictionary<string, int>()
    {
        { "details", 1 },
        { "shadows", 1 },
        { "textures", 2 },
        { "antialiasing", 0 },
        { "vision", 1 },
        { HANGAR_SETTING_NAME, 2 },
        { VSYNC_SETTING_NAME, 0 },
        { VSYNC_IN_HANGAR_SETTING_NAME, 0 }
    };

    // settings used for each hangar quality level
    public static Dictionary<string, int>[] graphicsHangar = new Dictionary<string, int>[]
    {
        new Dictionary<string, int>(){ { "details", 2 }, { "shadows", 0 }, { "textures", 0 }, { "antialiasing", 0 }, { "vision", 0 } },
        new Dictionary<string, int>(){ { "details", 2 }, { "shadows", 1 }, { "textures", 1 }, { "antialiasing", 1 }, { "vision", 1 } },
        new Dictionary<string, int>(){ { "details", 2 }, { "shadows", 2 }, { "textures", 2 }, { "antialiasing", 2 }, { "vision", 2 } }
    };

    /// <summary>
    /// These three volumes start at 1 here, but LoadValues replaces them, and its fallback for the
    /// soundtrack is 0.2, not 1.
    /// </summary>
    private static float masterAudio = 1f;
    private static float musicAudio = 1f;
    private static float soundtrackAudio = 1f;

    private static float sens3D = 1f;
    private static float sensFirstPerson = 1f;
    /// <summary>
    /// The default of 4 is repeated as the fallback in LoadValues.
    /// </summary>
    private static float precisionValue = 4f;

    private static float lookAroundCoef = 1f;
    private static float lookAroundResetTimeout = 1f;
    /// <summary>
    /// Kept as a float and saved with SetFloat under "Settings.MouseInversion", not as a bool.
    /// </summary>
    private static float _mouseInversion = 1;

    /// <summary>
    /// DebugModeBool is true only when this is exactly 1; any other number reads as false.
    /// </summary>
    private static int _debugMode = 0;
    private static bool _dontShowAndLock = false;

    private static bool _dumpNetworkDebug = false;
    private static bool _combatChatTimestamp = false;
    /// <summary>
    /// The default of 7 matches the fallback used in LoadValues.
    /// </summary>
    private static int _networkCountAllowance = 7;

    /// <summary>
    /// Stored as 1 or 0 so it can go through PlayerPrefs.SetInt; the bool property reads only 1 as
    /// true.
    /// </summary>
    private static int _advancedCameraFollow = 1;
    private static float _advancedCameraLerp = 1f;
    private static int _advancedCameraMouseBlock = 0;

    private static bool _cameraSway = true;
    /// <summary>
    /// The property setter clamps to 0..1, but LoadValues assigns this field directly, so a stored
    /// value is not clamped on load.
    /// </summary>
    private static float _cameraZoomPercent = 0.5f;

    private static bool _lookAroundTogglable = false;
    private static bool _showPlayerNicknames = true;
    private static bool _showHelicopterNames = true;
    private static bool _preferHelicopterNicknames = true;
    private static bool _advancedLookAroundReset = true;
    private static bool _thirdPersonCameraTilt = false;

    private static bool _firstPersonHUDPicture = false;

    private static bool _showTrainingTips = true;

    /// <summary>
    /// "RU" is also the fallback in LoadValues; HelmetSideChanged persists changes, and SaveValues
    /// does not write this key.
    /// </summary>
    private static string _lastHelmetSide = "RU";
    private static int _lastProgressSide = 0;

    /// <summary>
    /// Persisted under the key "Settings.OutputLogDetails", both by the LastOwnProfile setter and
    /// in LoadValues.
    /// </summary>
    private static string _lastOwnProfile = string.Empty;

    private static int _spedometerUnits = 0;
    private static int _altimeterUnits = 0;

    /// <summary>
    /// Holds a ControlModes value as an int; the same number is used as the Rewired map category id
    /// in EnableProperControllerMaps.
    /// </summary>
    private static int _controlMode = (int)ControlModes.Simple;


    /// <summary>
    /// Loaded and saved through its Value member in LoadValues and SaveValues.
    /// </summary>
    public static Beep<bool> TeamChatByDefault = new Beep<bool>(false);

    // brightness of the interface during the night time
    public static Beep<float> InterfaceNightUIBrightness = new Beep<float>(1);

    /// <summary>
    /// The four transparency values are each loaded and saved under their own
    /// "Settings.Interface...Transparency" key, with a fallback of 1.
    /// </summary>
    public static Beep<float> InterfaceTangageTransparency = new Beep<float>(1);
    public static Beep<float> InterfaceAngleOfListTransparency = new Beep<float>(1);
    public static Beep<float> InterfaceCourseTransparency = new Beep<float>(1);
    public static Beep<float> InterfaceSpeedAndHeightTransparency = new Beep<float>(1);

    /// <summary>
    /// The channels are given on a 0 to 255 scale and divided by 255; for example, 196 / 255 ≈
    /// 0.769, 233 / 255 ≈ 0.914 and 184 / 255 ≈ 0.722.
    /// </summary>
    public static Color InterfaceDefaultColor = new Color(196f / 255f, 233f / 255f, 184f / 255f);
    /// <summary>
    /// Starts at the default color; LoadValues uses InterfaceDefaultColor as the fallback when no
    /// HUD color is stored.
    /// </summary>
    public static Beep<Color> InterfaceColor = new Beep<Color>(InterfaceDefaultColor);
 
    /// <summary>
    /// If _controlMode holds a number other than these two, for example one read from the XML file,
    /// both properties return false.
    /// </summary>
    public static bool IsSimpleControl { get { return _controlMode == (int)ControlModes.Simple; } }
    public static bool IsAdvancedControl { get { return _controlMode == (int)ControlModes.Advanced; } }

    public static string LastHelmetSide { get { return _lastHelmetSide; } private set { _lastHelmetSide = value; } }
    public static int LastProgressSide { get { return _lastProgressSide; } private set { _lastProgressSide = value; } }

    public static string LastOwnProfile
    {
        get
        {
            return _lastOwnProfile;
        }

        set
        {
            _lastOwnProfile = value;
            // Unlike most setters, this one writes and flushes its key at once, so SaveValues does
            // not need to include it.
            PlayerPrefs.SetString("Settings.OutputLogDetails", _lastOwnProfile);
            PlayerPrefs.Save();
        }
    }

    public static float MasterAudio { get { return masterAudio; } set { masterAudio = value; } }
    public static float MusicAudio { get { return musicAudio; } set { musicAudio = value; } }
    public static float SoundtrackAudio { get { return soundtrackAudio; } set { soundtrackAudio = value; } }
    /// <summary>
    /// Default is 0 until LoadValues runs, which uses 1 as the fallback.
    /// </summary>
    public static float ChatterAudio { get; set; }
    public static float Sensivity3DCoefficient { get { return sens3D; } set { sens3D = value; } }
    public static float SensivityFirstPersonCoefficient { get { return sensFirstPerson; } set { sensFirstPerson = value; } }

    public static float PrecisionModeValue { get { return precisionValue; } set { precisionValue = value; } }
    public static bool CameraSway { get { return _cameraSway; } set { _cameraSway = value; } }

    /// <summary>
    /// The int is translated in both directions: true becomes 1, and only 1 reads back as true.
    /// </summary>
    public static bool AdvancedCameraFollow { get { return _advancedCameraFollow == 1; } set { _advancedCameraFollow = value ? 1 : 0; } }
    /// <summary>
    /// Clamp01 keeps the value in 0..1; for example, 1.5 becomes 1 and -0.2 becomes 0.
    /// </summary>
    public static float AdvancedCameraLerp { get { return _advancedCameraLerp; } set { _advancedCameraLerp = Mathf.Clamp01(value); } }
    public static bool AdvancedCameraLookAroundBlockControls { get { return _advancedCameraMouseBlock == 1; } set { _advancedCameraMouseBlock = value ? 1 : 0; } }

    public static float LookAroundCoefficient { get { return lookAroundCoef; } set { lookAroundCoef = value; } }
    public static float LookAroundResetTimeout { get { return lookAroundResetTimeout; } set { lookAroundResetTimeout = value; } }

    public static bool AdvancedLookAroundReset { get { return _advancedLookAroundReset; } set { _advancedLookAroundReset = value; } }

    public static float MouseInversion { get { return _mouseInversion; } set { _mouseInversion = value; } }

    public static int SpeedometerUnits 
    { 
        get 
        { 
            return _spedometerUnits; 
        }
        // The field is set before the callback runs, so a handler reading SpeedometerUnits sees
        // the new value; nothing is persisted until SaveValues.
        set 
        {
            _spedometerUnits = value;
            OnSpeedometerUnitsChanged();
        } 
    }

    public static int AltimeterUnits
    { 
        get 
        { 
            return _altimeterUnits; 
        } 
        // Same order as SpeedometerUnits. LoadValues writes the field directly, so loading raises
        // neither callback.
        set 
        {
            _altimeterUnits = value;
            OnAltimeterUnitsChanged();
        }
    }

    /// <summary>
    /// The setter is private; outside code changes the value through CameraZoomPercentChanged,
    /// which also writes it to PlayerPrefs.
    /// </summary>
    public static float CameraZoomPercent { get { return _cameraZoomPercent; } private set { _cameraZoomPercent = Mathf.Clamp01(value); } }

    public static int DebugMode { get { return _debugMode; } set { _debugMode = value; } }
    public static bool DebugModeBool { get { return _debugMode == 1; } }

    public static bool DontLockAndShowCursor { get { return _dontShowAndLock; } set { _dontShowAndLock = value; } }

    public static bool DumpNetworkDebug { get { return _dumpNetworkDebug; } set { _dumpNetworkDebug = value; } }

    public static int NetworkCountAllowance { get { return _networkCountAllowance; } set { _networkCountAllowance = value; } }

    public static bool CombatChatTimestamp { get { return _combatChatTimestamp; } set { _combatChatTimestamp = value; } }


    public static bool LookAroundTogglable { get { return _lookAroundTogglable; } set { _lookAroundTogglable = value; } }
    public static bool ShowPlayerNicknames { get { return _showPlayerNicknames; } set { _showPlayerNicknames = value; } }
    public static bool ShowHelicopterNames { get { return _showHelicopterNames; } set { _showHelicopterNames = value; } }
    public static bool PreferHelicopterNicknames { get { return _preferHelicopterNicknames; } set { _preferHelicopterNicknames = value; } }

    /// <summary>
    /// Changed only through ChangeShowTrainingTipsTo, which saves and flushes immediately.
    /// </summary>
    public static bool ShowTrainingTips { get { return _showTrainingTips; } private set { _showTrainingTips = value; } }

    /// <summary>
    /// Auto-property: it is false until LoadValues reads it, with a fallback of false.
    /// </summary>
    public static bool ShowBuildAndFPSAlways { get; set; }


    public static bool ThirdPersonCameraTilt { get { return _thirdPersonCameraTilt; } set { _thirdPersonCameraTilt = value; } }

    public static bool FirstPersonHUDPicture { get { return _firstPersonHUDPicture; } set { _firstPersonHUDPicture = value; } }


    /// <summary>
    /// Empty lambdas as defaults mean the unit setters can call these without a null check;
    /// subscribers add handlers with +=.
    /// </summary>
    public static Action OnSpeedometerUnitsChanged = () => { };
    public static Action OnAltimeterUnitsChanged = () => { };

    /// <summary>
    /// Maps a model name to a chosen camo id, where 0 means no preference. It is persisted as two
    /// parallel arrays, one of names and one of ids.
    /// </summary>
    private static Dictionary<string, int> preferedCamo = new Dictionary<string, int>();
    

    /// <summary>
    /// Server setting (scene with menu will be overwritten with this server)
    /// </summary>
    public static string SpecialServer = string.Empty;
    /// <summary>
    /// Set only by TryLoadSpecialSettings: taken from the file when present, otherwise empty.
    /// </summary>
    public static string DevSecret = string.Empty;
    public static bool ShowDeveloperStatus = true;

    /// <summary>
    /// Both test flags are reset to false when the file has no matching element; only TestLanguages
    /// is also reset when the file is missing.
    /// </summary>
    public static bool TestLanguages = false;
    public static bool TestMode = false;
    /// <summary>
    /// Changed only when the XML file has a steam_inventory element; otherwise it keeps its current
    /// value.
    /// </summary>
    public static bool SteamInventory = true;

    /// <summary>
    /// Ends by calling EnableProperControllerMaps, so Rewired player 0 must exist when this runs.
    /// It also overwrites _controlMode from prefs, so a control_mode read from the XML file
    /// survives only if TryLoadSpecialSettings runs after this.
    /// </summary>
    public static void LoadValues()
    {
        masterAudio = PlayerPrefs.GetFloat("Settings.MasterAudio", 1f);
        musicAudio = PlayerPrefs.GetFloat("Settings.MusicAudio", 1f);
        soundtrackAudio = PlayerPrefs.GetFloat("Settings.SoundtrackAudio", 0.2f);
        ChatterAudio = PlayerPrefs.GetFloat("Settings.ChatterAudio", 1f);

        sens3D = PlayerPrefs.GetFloat("Settings.Sensivity3D", 1);
        sensFirstPerson = PlayerPrefs.GetFloat("Settings.SensivityFirstPerson", 1);
        precisionValue = PlayerPrefs.GetFloat("Settings.PrecisionModeValue", 4);

        _advancedCameraFollow = PlayerPrefs.GetInt("Settings.AdvancedCameraFollow", 1);
        lookAroundCoef = PlayerPrefs.GetFloat("Settings.LookAroundCoef", 1);
        lookAroundResetTimeout = PlayerPrefs.GetFloat("Settings.LookAroundResetTimeout", 1f);
        _advancedCameraLerp = PlayerPrefs.GetFloat("Settings.AdvancedCameraLerp", 1f);
        _advancedCameraMouseBlock = PlayerPrefs.GetInt("Settings.AdvancedCameraLookAroundMouseBlock", 0);

        _mouseInversion = PlayerPrefs.GetFloat("Settings.MouseInversion", 1f);

        // These unit fields are assigned directly, so the change callbacks do not fire during
        // loading.
        _spedometerUnits = PlayerPrefs.GetInt("Settings.SpeedometerUnits", 0);
        _altimeterUnits = PlayerPrefs.GetInt("Settings.AltimeterUnits", 0);

        _debugMode = PlayerPrefs.GetInt("Settings.DebugMode", 0);
        _dumpNetworkDebug = PlayerPrefsX.GetBool("Settings.DumpNetworkDebug", false);
        _networkCountAllowance = PlayerPrefs.GetInt("Settings.NetworkCountAllowance", 7);
        _combatChatTimestamp = PlayerPrefsX.GetBool("Settings.CombatChatTimestamp", false);

        _controlMode = PlayerPrefs.GetInt("Settings.ControlMode", (int)ControlModes.Simple);

        // This bypasses the clamping in the CameraZoomPercent setter.
        _cameraZoomPercent = PlayerPrefs.GetFloat("Settings.CameraZoomPercent", 0.5f);

        _cameraSway = PlayerPrefsX.GetBool("Settings.CameraSway", true);

        _lookAroundTogglable = PlayerPrefsX.GetBool("Settings.LookAroundTogglable", false);

        _showPlayerNicknames = PlayerPrefsX.GetBool("Settings.ShowPlayerNicknames", true);
        _showHelicopterNames = PlayerPrefsX.GetBool("Settings.ShowHelicopterNames", true);

        _advancedLookAroundReset = PlayerPrefsX.GetBool("Settings.AdvancedLookAroundReset", true);

        _firstPersonHUDPicture = PlayerPrefsX.GetBool("Settings.FirstPersonHUDPicture", false);

        _thirdPersonCameraTilt = PlayerPrefsX.GetBool("Settings.ThirdPersonCameraTilt", false);

        InterfaceNightUIBrightness.Value = PlayerPrefs.GetFloat("Settings.NightTimeUIBrightness", 1);

        TeamChatByDefault.Value = PlayerPrefsX.GetBool("Settings.TeamChatByDefault", false);

        _lastHelmetSide = PlayerPrefs.GetString("Settings.LastHelmetSide", "RU");
        _lastProgressSide = PlayerPrefs.GetInt("Settings.LastProgressSide", 0);

        _lastOwnProfile = PlayerPrefs.GetString("Settings.OutputLogDetails", String.Empty);

        _showTrainingTips = PlayerPrefsX.GetBool("Settings.ShowTrainingTips", true);

        ShowBuildAndFPSAlways = PlayerPrefsX.GetBool("Settings.ShowBuildAndFPSAlways", false);

        // Must follow the _controlMode read above, so the enabled map category matches the loaded
        // mode.
        EnableProperControllerMaps();

        InterfaceTangageTransparency.Value = PlayerPrefs.GetFloat("Settings.InterfaceTangageTransparency", 1);
        InterfaceAngleOfListTransparency.Value = PlayerPrefs.GetFloat("Settings.InterfaceAngleOfListTransparency", 1);
        InterfaceCourseTransparency.Value = PlayerPrefs.GetFloat("Settings.InterfaceCourseTransparency", 1);
        InterfaceSpeedAndHeightTransparency.Value = PlayerPrefs.GetFloat("Settings.InterfaceSpeedAndHeightTransparency", 1);

        InterfaceColor.Value = PlayerPrefsX.GetColor("Settings.InterfaceHudColor", InterfaceDefaultColor);

        string[] camoIds = PlayerPrefsX.GetStringArray("Settings.PreferedCamoList.Model");
        int[] camoPrefs = PlayerPrefsX.GetIntArray("Settings.PreferedCamoList.Id");
        // If either array lookup gives null, the current camo preferences are left unchanged.
        if(camoIds != null && camoPrefs != null)
        {
            // The two arrays are paired by index, so their lengths must match; with, say, 3 names
            // and 2 ids, the error is logged and the old dictionary is kept.
            if(camoIds.Length == camoPrefs.Length)
            {
                // Clearing first lets LoadValues run more than once, since Dictionary.Add throws
                // on a key that is already present.
                preferedCamo.Clear();
                for(int i = 0, l = camoIds.Length; i < l; i++)
                {
                    preferedCamo.Add(camoIds[i], camoPrefs[i]);
                }
            }
            else
            {
                Debug.LogError("GameSettings.LoadValues: prefered camo model and id array have different size! " + camoIds.Length + " and " + camoPrefs.Length);
            }
        }
    }

    /// <summary>
    /// Writes the in-memory settings and flushes once at the end. The helmet side, last own
    /// profile, resolution and graphics keys are not written here; their own methods write them.
    /// </summary>
    public static void SaveValues()
    {
        PlayerPrefs.SetFloat("Settings.MasterAudio", masterAudio);
        PlayerPrefs.SetFloat("Settings.MusicAudio", musicAudio);
        PlayerPrefs.SetFloat("Settings.SoundtrackAudio", soundtrackAudio);
        PlayerPrefs.SetFloat("Settings.ChatterAudio", ChatterAudio);

        PlayerPrefs.SetFloat("Settings.Sensivity3D", sens3D);
        PlayerPrefs.SetFloat("Settings.SensivityFirstPerson", sensFirstPerson);
        PlayerPrefs.SetFloat("Settings.PrecisionModeValue", precisionValue);

        PlayerPrefs.SetInt("Settings.AdvancedCameraFollow", _advancedCameraFollow);
        PlayerPrefs.SetFloat("Settings.AdvancedCameraLerp", _advancedCameraLerp);
        PlayerPrefs.SetInt("Settings.AdvancedCameraLookAroundMouseBlock", _advancedCameraMouseBlock);

        PlayerPrefs.SetFloat("Settings.LookAroundCoef", lookAroundCoef);
        PlayerPrefs.SetFloat("Settings.LookAroundResetTimeout", lookAroundResetTimeout);

        PlayerPrefs.SetFloat("Settings.MouseInversion", _mouseInversion);

        PlayerPrefs.SetInt("Settings.DebugMode", _debugMode);
        PlayerPrefsX.SetBool("Settings.DumpNetworkDebug", _dumpNetworkDebug);
        PlayerPrefs.SetInt("Settings.NetworkCountAllowance", _networkCountAllowance);
        PlayerPrefsX.SetBool("Settings.CombatChatTimestamp", _combatChatTimestamp);

        PlayerPrefs.SetInt("Settings.ControlMode", _controlMode);

        PlayerPrefs.SetFloat("Settings.CameraZoomPercent", _cameraZoomPercent);

        PlayerPrefsX.SetBool("Settings.CameraSway", _cameraSway);

        PlayerPrefsX.SetBool("Settings.LookAroundTogglable", _lookAroundTogglable);
        PlayerPrefsX.SetBool("Settings.ShowPlayerNicknames", _showPlayerNicknames);
        PlayerPrefsX.SetBool("Settings.ShowHelicopterNames", _showHelicopterNames);
        PlayerPrefsX.SetBool("Settings.AdvancedLookAroundReset", _advancedLookAroundReset);

        PlayerPrefsX.SetBool("Settings.FirstPersonHUDPicture", _firstPersonHUDPicture);

        PlayerPrefsX.SetBool("Settings.ThirdPersonCameraTilt", _thirdPersonCameraTilt);

        PlayerPrefsX.SetBool("Settings.ShowTrainingTips", _showTrainingTips);

        PlayerPrefsX.SetBool("Settings.TeamChatByDefault", TeamChatByDefault.Value);

        PlayerPrefsX.SetBool("Settings.ShowBuildAndFPSAlways", ShowBuildAndFPSAlways);

        // These go through the property getters, which have no side effects, so this is the same
        // as saving the fields.
        PlayerPrefs.SetInt("Settings.SpeedometerUnits", SpeedometerUnits);
        PlayerPrefs.SetInt("Settings.AltimeterUnits", AltimeterUnits);

        PlayerPrefs.SetInt("Settings.LastProgressSide", LastProgressSide);

        PlayerPrefs.SetFloat("Settings.NightTimeUIBrightness", InterfaceNightUIBrightness.Value);

        PlayerPrefs.SetFloat("Settings.InterfaceTangageTransparency", InterfaceTangageTransparency.Value);
        PlayerPrefs.SetFloat("Settings.InterfaceAngleOfListTransparency", InterfaceAngleOfListTransparency.Value);
        PlayerPrefs.SetFloat("Settings.InterfaceCourseTransparency", InterfaceCourseTransparency.Value);
        PlayerPrefs.SetFloat("Settings.InterfaceSpeedAndHeightTransparency", InterfaceSpeedAndHeightTransparency.Value);

        PlayerPrefsX.SetColor("Settings.InterfaceHudColor", InterfaceColor.Value);

        // Both lists are filled in the same loop, so index i of each array belongs to the same
        // dictionary entry, as LoadValues expects.
        List<string> camoIds = new List<string>();
        List<int> camoPrefs = new List<int>();
        foreach(KeyValuePair<string, int> pair in preferedCamo)
        {
            camoIds.Add(pair.Key);
            camoPrefs.Add(pair.Value);
        }
        PlayerPrefsX.SetStringArray("Settings.PreferedCamoList.Model", camoIds.ToArray());
        PlayerPrefsX.SetIntArray("Settings.PreferedCamoList.Id", camoPrefs.ToArray());

        PlayerPrefs.Save();
    }

    public static void ChangeShowTrainingTipsTo(bool val)
    {
        // Writes and flushes at once, so the choice is kept even if SaveValues is never called.
        _showTrainingTips = val;
        PlayerPrefsX.SetBool("Settings.ShowTrainingTips", _showTrainingTips);
        PlayerPrefs.Save();
    }

    public static void CameraZoomPercentChanged(float v)
    {
        // This goes through the clamping setter before writing; for example, 1.3 is stored as 1.
        // There is no Save call, so the write is flushed by a later PlayerPrefs.Save.
        CameraZoomPercent = v;
        PlayerPrefs.SetFloat("Settings.CameraZoomPercent", CameraZoomPercent);
    }

    public static void HelmetSideChanged(string to)
    {
        // Written but not flushed; a later PlayerPrefs.Save persists it.
        LastHelmetSide = to;
        PlayerPrefs.SetString("Settings.LastHelmetSide", LastHelmetSide);
    }

    public static void LastOpenedProgressSide(int side)
    {
        // Unlike HelmetSideChanged, this flushes immediately.
        LastProgressSide = side;
        PlayerPrefs.SetInt("Settings.LastProgressSide", LastProgressSide);
        PlayerPrefs.Save();
    }

    public static int GetControlModeId()
    {
        return _controlMode;
    }

    public static void SaveControlMode(int mode)
    {
        // Written without a Save call; the new mode then takes effect in Rewired right away.
        _controlMode = mode;
        PlayerPrefs.SetInt("Settings.ControlMode", _controlMode);

        EnableProperControllerMaps();
    }

    private static void EnableProperControllerMaps()
    {
        // Only player 0 is configured.
        Rewired.Player p = Rewired.ReInput.players.GetPlayer(0);
        // Each category is enabled only when it matches the current mode, so at most one of the
        // two is active; if the mode matches neither, both are disabled.
        p.controllers.maps.SetMapsEnabled(_controlMode == (int)ControlModes.Simple, (int)ControlModes.Simple);
        p.controllers.maps.SetMapsEnabled(_controlMode == (int)ControlModes.Advanced, (int)ControlModes.Advanced);
    }

    public static int GetPreferedCamo(string modelName)
    {
        // A missing model returns 0, the same value SavePreferedCamo treats as no preference.
        if(preferedCamo.ContainsKey(modelName))
        {
            return preferedCamo[modelName];
        }
        else
        {
            return 0;
        }
    }

    public static void SavePreferedCamo(string modelName, int camoId)
    {
        // An id of 0 is ignored rather than removing the entry, so an earlier preference stays.
        // Changes are only persisted by SaveValues.
        if(camoId != 0)
        {
            if(preferedCamo.ContainsKey(modelName))
            {
                preferedCamo[modelName] = camoId;
            }
            else
            {
                preferedCamo.Add(modelName, camoId);
            }
        }
    }

    // graphics settings
    public static void SaveResolution(int width, int height, bool fullscreen)
    {
        // Written without a Save call; GetResolutionPair and GetFullscreenMode read these keys
        // back.
        PlayerPrefs.SetInt("Settings.Resolution.Width", width);
        PlayerPrefs.SetInt("Settings.Resolution.Height", height);
        PlayerPrefsX.SetBool("Settings.Resolution.Fullscreen", fullscreen);
    }

    public static int[] GetResolutionPair()
    {
        // The largest available resolution is the fallback when no width or height has been
        // stored.
        int[] resolutionMax = GetResolutionMax();
        int[] ret = new int[2];
        ret[0] = PlayerPrefs.GetInt("Settings.Resolution.Width", resolutionMax[0]);
        ret[1] = PlayerPrefs.GetInt("Settings.Resolution.Height", resolutionMax[1]);
        return ret;
    }

    public static int[] GetResolutionMax()
    {
        Resolution[] resolutions = Screen.resolutions;
        // Takes the last entry of Screen.resolutions, which Unity lists as the largest.
        return new int[] { resolutions[resolutions.Length - 1].width, resolutions[resolutions.Length - 1].height };
    }

    public static void SaveGraphicSetting(string setting, int val)
    {
        // The key is the setting name after "Settings.Graphics."; there is no range check against
        // graphicsMax and no Save call.
        PlayerPrefs.SetInt("Settings.Graphics." + setting, val);
    }

    /// <summary>
    /// Example: GetGraphicSetting("shadows", true) reads the stored hangar level, 2 by default, and
    /// returns graphicsHangar[2]["shadows"], which is 2. A name missing from graphicsDefault makes
    /// the dictionary lookup throw KeyNotFoundException.
    /// </summary>
    public static int GetGraphicSetting(string setting, bool getHangarSetting = false)
    {
        // if hangar == false, just return requested setting
        // if hangar == true, valid only if just setting is 'hangar' value, 
        // otherwise look for hangar value and return graphicsHangar[hangar]['just setting']
        if (!getHangarSetting || setting == HANGAR_SETTING_NAME)
        {
            // A missing pref falls back to the matching graphicsDefault entry.
            return PlayerPrefs.GetInt("Settings.Graphics." + setting, graphicsDefault[setting]);
        }
        else
        {
            // The recursive call uses getHangarSetting = false, so it returns the stored hangar
            // level or its default of 2.
            int hangar = GameSettings.GetGraphicSetting(HANGAR_SETTING_NAME);
            return graphicsHangar[hangar][setting];
        }
    }

    /// <summary>
    /// watch description of graphicsMax dictionary
    /// </summary>
    public static int GetGraphicSettingMax(string setting)
    {
        // Uses the dictionary indexer, so an unknown setting name throws rather than returning a
        // value.
        return graphicsMax[setting];
    }

    public static void RestoreGraphicSettings()
    {
        // Writes every default, including the hangar and vsync keys, without flushing; resolution
        // and fullscreen are not reset.
        foreach (KeyValuePair<string, int> def in graphicsDefault)
        {
            string setting = def.Key;
            int val = def.Value;
            GameSettings.SaveGraphicSetting(setting, val);
        }
    }

    public static bool GetFullscreenMode()
    {
        // Fullscreen is assumed when no value has been saved.
        return PlayerPrefsX.GetBool("Settings.Resolution.Fullscreen", true);
    }

    /// <summary>
    /// Looked up in the folder passed to TryLoadSpecialSettings.
    /// </summary>
    private static string specialSettingsFilename = "special_settings.xml";
    /// <summary>
    /// Finds file "special_settings.xml" and parses it for some (private, of course) info, like private server etc
    /// </summary>
    /// <returns>Whether the file has been read or not (defaults will be applied)</returns>
    public static bool TryLoadSpecialSettings(string path)
    {
        // The folder and file name are joined with "/".
        string pathToTarget = path + "/" + specialSettingsFilename;
        if (File.Exists(pathToTarget))
        {
            Debug.Log("we have special settings file at " + pathToTarget);
            XDocument xDoc = XDocument.Load(pathToTarget);
            // Only the first element of each name, at any depth in the document, is used.
            var servers = xDoc.Descendants("server").Select(xml => xml).FirstOrDefault();
            var cursor_lock = xDoc.Descendants("cursor_lock").Select(xml => xml).FirstOrDefault();
            var dev_status = xDoc.Descendants("dev_status").Select(xml => xml).FirstOrDefault();
            var dev_secret = xDoc.Descendants("dev_secret").Select(xml => xml).FirstOrDefault();
            var test_languages = xDoc.Descendants("test_languages").Select(xml => xml).FirstOrDefault();
            var test_mode = xDoc.Descendants("test_mode").Select(xml => xml).FirstOrDefault();
            var control_mode = xDoc.Descendants("control_mode").Select(xml => xml).FirstOrDefault();
            var steam_inventory = xDoc.Descendants("steam_inventory").Select(xml => xml).FirstOrDefault();

            if (servers != null) SpecialServer = servers.Value;
            // Only the exact text "false" sets the flag; any other value leaves
            // DontLockAndShowCursor unchanged.
            if (cursor_lock != null)
                if (cursor_lock.Value == "false")
                {
                    DontLockAndShowCursor = true;
                    Debug.Log("SpecialSettings: DontLockAndShowCursor = " + DontLockAndShowCursor);
                }
            if (dev_status != null)
            {
                // The comparison is case-sensitive, so only the exact text "true" gives true.
                ShowDeveloperStatus = dev_status.Value == "true";
                Debug.Log("SpecialSettings: ShowDeveloperStatus = " + ShowDeveloperStatus);
            }

            // These three are reset whenever the file exists, so a missing element clears a value
            // set earlier.
            DevSecret = dev_secret != null ? dev_secret.Value : string.Empty;
            TestLanguages = test_languages != null ? test_languages.Value == "true" : false;
            TestMode = test_mode != null ? test_mode.Value == "true" : false;

            if(control_mode != null)
            {
                // Sets the mode only in memory: it is neither saved to prefs nor applied to the
                // Rewired maps.
                _controlMode = int.Parse(control_mode.Value);
                Debug.Log("Settings.ControlMode read from xml = " + _controlMode);
            }

            if(steam_inventory != null)
            {
                SteamInventory = steam_inventory.Value == "true";
            }

            return true;
        }
        else
        {
            // Only these four fields are reset; DevSecret, TestMode, SteamInventory and
            // _controlMode keep their current values.
            DontLockAndShowCursor = false;
            SpecialServer = string.Empty;
            ShowDeveloperStatus = true;
            TestLanguages = false;
            return false;
        }
    }
}
