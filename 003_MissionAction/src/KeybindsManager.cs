/*
 * Builds the game's full set of keybinds at Awake from built-in defaults and saved player prefs,
 * and offers static lookups by tag for reading input. It also rebinds or restores slots while
 * keeping one input from being bound to two actions. Load fills Keybinds with one Keybind per
 * DefaultKeyBinds entry, one ValueKeybind per DefaultValuesBinds entry, then three fixed mouse
 * binds and ten number binds. Each frame Update marks every keybind dirty, so the first read of
 * its state that frame refreshes it from Unity's Input. SetBind routes a change to the keybind and
 * then, unless told not to, clears clashing slots through CheckRepeating.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeybindsManager : Singleton<KeybindsManager>
{
    /// <summary>
    /// Prefs key for AllowKeyMultipleBinds; Load reads the same text written as a literal.
    /// </summary>
    public static readonly string AllowMultipleKeybindsPrefs = "Keybinds.Params.AllowMultiple";
   
    public List<Keybind>   Keybinds = new List<Keybind>();

    private bool _AllowKeyMultipleBinds;
    /// <summary>
    /// Every assignment, including the one in Load, writes the value back through PlayerPrefsX.
    /// </summary>
    public bool AllowKeyMultipleBinds
    {
        get { return _AllowKeyMultipleBinds; }
        set
        {
            _AllowKeyMultipleBinds = value;
            PlayerPrefsX.SetBool(AllowMultipleKeybindsPrefs, value);
        }
    }

    /// <summary>
    /// Fixed binds created by LoadMouseBinds; CheckRepeating never clears their slots when another
    /// keybind changes.
    /// </summary>
    public Keybind MouseLeft;
    public Keybind MouseRight;
    public Keybind MouseMiddle;
    
    public static readonly string NoKeybind = "-----";
    public static readonly string MousewheelAxis = "Mouse ScrollWheel";
    public static readonly string MouseWheelName = "MWheel";

    /// <summary>
    /// Display overrides used by KeyParameters.ToString; keys missing here fall back to the KeyCode
    /// name.
    /// </summary>
    public static readonly Dictionary<KeyCode, string> KeycodeNames = new Dictionary<KeyCode, string>()
    {
        {KeyCode.Alpha0, "0"},
        {KeyCode.Alpha1, "1"},
        {KeyCode.Alpha2, "2"},
        {KeyCode.Alpha3, "3"},
        {KeyCode.Alpha4, "4"},
        {KeyCode.Alpha5, "5"},
        {KeyCode.Alpha6, "6"},
        {KeyCode.Alpha7, "7"},
        {KeyCode.Alpha8, "8"},
        {KeyCode.Alpha9, "9"},
    };

    /// <summary>
    /// Labels for mouse buttons; buttons missing here show as "Mouse" followed by the number.
    /// </summary>
    public static readonly Dictionary<int, string> MouseButtonNames = new Dictionary<int, string>()
    {
        { 0, "Mouse Left" },
        { 1, "Mouse Right" },
        { 2, "Mouse Middle" },
    };

    /// <summary>
    /// Holds only the mouse wheel axis name.
    /// </summary>
    public static readonly List<string> AvailibleAxes = new List<string>() { MousewheelAxis };
    
    /// <summary>
    /// Default for one value keybind: Key when IsAxis is false, otherwise the Axis side given by
    /// Positive; the two factors go to the ValueKeybind constructor.
    /// </summary>
    private class DefaultValueParams
    {
        public bool IsAxis = false;

        public string Axis = "#NONE#";
        public bool   Positive = true;

        public KeyCode Key;

        public float KeyFactor = 1f;
        public float AxisFactor = 1f;
    }

    /// <summary>
    /// Default first and optional second slot per tag; a null second becomes an empty slot on load
    /// and a cleared slot on Restore. Some inputs appear under more than one tag, such as Space for
    /// up and SpectateFollow, and both stay bound because neither Load nor Restore runs
    /// CheckRepeating.
    /// </summary>
    private static readonly Dictionary<string, Tuple<KeyParameters, KeyParameters>> DefaultKeyBinds = new Dictionary<string, Tuple<KeyParameters, KeyParameters>>()
    {
         //Prefs tag                               : keybind1            : keybind2 (optional)
         {"forward",                               new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.W), null)},
         {"backward",                              new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.S), null)},
         {"strafe_left",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.A), null)},
         {"strafe_right",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.D), null)},
         {"up",                                    new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Space), null)},
         {"down",                                  new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.LeftShift), null)},
         {"deploy_ircm",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Q), null)},
         {"radio_spotter",                         new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.V), null)},
         {"deploy_trooper_1",                      new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.E), null)},
         {"deploy_trooper_2",                      new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.R), null)},
         {"deploy_trooper_3",                      new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.T), null)},
         {"pick_up_trooper",                       new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Z), null)},
         {"choose_gun_1",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Alpha1), null)},
         {"choose_gun_2",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Alpha2), null)},
         {"choose_gun_3",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Alpha3), null)},
         {"choose_gun_4",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Alpha4), null)},
         {"choose_gun_5",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Alpha5), null)},
         {"choose_gun_6",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Alpha6), null)},
         {"choose_gun_7",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Alpha7), null)},
         {"switch_cockpit",                        new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.C), new KeyParameters(2))},
         {"switch_zoom",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F), null)},
         {"rear_view",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.X), null)},
         {"SpectateFollow",                        new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Space), null)},
         {"go_repair",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.G), null)},
         {"attack",                                new Tuple<KeyParameters, KeyParameters>( new KeyParameters(0), null)}, //Mouse left
         {"rotate",                                new Tuple<KeyParameters, KeyParameters>( new KeyParameters(1), null)}, //Mouse right
         {"Weapon_Next",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(MousewheelAxis, false), null)},
         {"Weapon_Prev",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(MousewheelAxis, true), null)},
         {"show_nicknames",                        new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.LeftAlt), null)},
         {"Send_Ping",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.LeftControl), null)},
         {"Show_Ping_Menu",                        new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.BackQuote), null)},
         {"Radio_Yes",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F2), null)},
         {"Radio_No",                              new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F3), null)},
         {"Radio_Attacking",                       new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F4), null)},
         {"Radio_Cover",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F5), null)},
         {"Radio_Follow",                          new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F6), null)},
         {"Radio_Help",                            new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F7), null)},
         {"Radio_Backing",                         new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F8), null)},
         {"team_list",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Tab), null)},
         {"chat_open",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Return), new KeyParameters(KeyCode.KeypadEnter)) },
         {"chat_switch",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Tab), null)},
         {"chat_send",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Return), new KeyParameters(KeyCode.KeypadEnter)) },
         {"menu_open",                             new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.Escape), null)},
         {"menu_f1help",                           new Tuple<KeyParameters, KeyParameters>( new KeyParameters(KeyCode.F1), null)},
    };

    /// <summary>
    /// Both entries use keypad keys with KeyFactor 10, so holding the key makes the ValueKeybind's
    /// Value 10; AxisFactor 400 applies only when an axis is bound.
    /// </summary>
    private static readonly Dictionary<string, DefaultValueParams> DefaultValuesBinds = new Dictionary<string, DefaultValueParams>()
    {
        {
            "Zoom_Up", new DefaultValueParams()
            {
                IsAxis = false,
                Key = KeyCode.KeypadPlus,

                KeyFactor = 10,
                AxisFactor = 400
            }
        },
        {
            "Zoom_Down", new DefaultValueParams()
            {
                IsAxis = false,
                Key = KeyCode.KeypadMinus,

                KeyFactor = 10,
                AxisFactor = 400
            }
        },
    };

    /// <summary>
    /// Rebuilds the list from scratch, so keybind objects looked up before a second Load are no
    /// longer in Keybinds. Lookups by tag return the first match, so list order matters if tags
    /// repeat.
    /// </summary>
    public void Load()
    {
        // Reading goes through the property, so the loaded value is written straight back to
        // prefs.
        AllowKeyMultipleBinds = PlayerPrefsX.GetBool("Keybinds.Params.AllowMultiple", false);

        Keybinds.Clear();

        //Spawning Keybinds with Key binds
        foreach (var ktp in DefaultKeyBinds)
        {
            LoadKeybind(ktp.Key, ktp.Value);
        }

        //Spawning value keybinds
        foreach (var ktp in DefaultValuesBinds)
        {
            LoadKeybind(ktp.Key, ktp.Value);
        }

        LoadMouseBinds();

        LoadDefaultBinds();

    }

    /// <summary>
    /// Each fixed mouse bind gets its button in slot 0 and an empty slot 1; these tags are not read
    /// from prefs, though AddMouseButton and AddKey still save them.
    /// </summary>
    private void LoadMouseBinds()
    {
        MouseLeft = new Keybind("MouseLeft");
        MouseLeft.AddMouseButton(0);
        MouseLeft.AddKey(new KeyParameters());
        Keybinds.Add(MouseLeft);

        MouseRight = new Keybind("MouseRight");
        MouseRight.AddMouseButton(1);
        MouseRight.AddKey(new KeyParameters());
        Keybinds.Add(MouseRight);

        MouseMiddle = new Keybind("MouseMiddle");
        MouseMiddle.AddMouseButton(2);
        MouseMiddle.AddKey(new KeyParameters());
        Keybinds.Add(MouseMiddle);
    }

    private void LoadDefaultBinds()
    {
        // Relies on Alpha0 to Alpha9 being consecutive KeyCode values, so i = 3 gives Alpha3 for
        // tag "Num.3"; these binds have a single slot and are not read from prefs.
        int code = (int)KeyCode.Alpha0;

        for (int i = 0; i <= 9; ++i)
        {
            Keybind kb = new Keybind("Num." + i);
            KeyCode key = (KeyCode)(code + i);
            kb.AddKey(new KeyParameters(key));
            Keybinds.Add(kb);
        }
    }

    /// <summary>
    /// Wraps the defaults in callbacks so they are added only when prefs hold nothing for that
    /// slot; a null default leaves the callback null, which ParseSavedKeybind turns into an empty
    /// slot.
    /// </summary>
    void LoadKeybind(string tag, Tuple<KeyParameters, KeyParameters> binds)
    {
        Keybind kb = new Keybind(tag);

        Action onNoSavedKey = null;
        if (binds.First != null)
        {
            onNoSavedKey = () => kb.AddKey(binds.First);
        }

        Action onNoSavedSecondKey = null;
        if (binds.Second != null)
        {
            onNoSavedSecondKey = () => kb.AddKey(binds.Second);
        }

        LoadSavedKeybind(kb, onNoSavedKey, onNoSavedSecondKey);

    }

    /// <summary>
    /// Value keybinds get a default only for slot 0; slot 1 is loaded from prefs or left as an
    /// empty slot.
    /// </summary>
    private void LoadKeybind(string tag, DefaultValueParams parameters)
    {
        ValueKeybind kb = new ValueKeybind(tag, parameters.KeyFactor, parameters.AxisFactor);

        LoadSavedKeybind(kb, () =>
            {
                if (parameters.IsAxis)
                {
                    kb.AddAxis(parameters.Axis, parameters.Positive);
                }
                else
                {
                    kb.AddCode(parameters.Key);
                }
            }
        );
    }

    /// <summary>
    /// Slot 0 is parsed before slot 1 so list positions match the prefs indices; if both saved
    /// slots decode to the same input, AddKey drops the second and the keybind ends up with one
    /// slot.
    /// </summary>
    void LoadSavedKeybind(Keybind kb, Action onNoSavedKey, Action onNoSavedSecondKey = null)
    {
        string key = kb.GetTag(0);
        string keyPrefs = PlayerPrefs.GetString(key);
        ParseSavedKeybind(kb, keyPrefs, onNoSavedKey);

        string second = kb.GetTag(1);
        string secondPrefs = PlayerPrefs.GetString(second);
        ParseSavedKeybind(kb, secondPrefs, onNoSavedSecondKey);

        Keybinds.Add(kb);
    }

    private void ParseSavedKeybind(Keybind kb, string savedPrefs, Action onNoSavedBind)
    {
        // PlayerPrefs.GetString returns an empty string for a missing key, so this branch covers
        // slots never saved; a saved empty slot is "0" and goes through Deserialize instead.
        if (savedPrefs == string.Empty)
        {
            if (onNoSavedBind != null)
            {
                onNoSavedBind();
            }
            else
            {
                // An empty slot holds the position, so a second slot still lands at index 1.
                kb.AddKey(new KeyParameters());
            }
        }
        else
        {
            KeyParameters keyParameters = KeyParameters.Deserialize(savedPrefs);
            // AddKey saves right away, so loading also writes every slot back to prefs.
            kb.AddKey(keyParameters);
        }
    }

    /// <summary>
    /// Resets only the tags in DefaultKeyBinds and DefaultValuesBinds; the mouse and number binds
    /// and the multiple-binds flag are untouched. Passing false skips CheckRepeating, so defaults
    /// that share an input, such as Tab for team_list and chat_switch, both stay bound. Each reset
    /// saves through Keybind, so prefs hold the defaults afterwards.
    /// </summary>
    public void Restore()
    {
        foreach (KeyValuePair<string, Tuple<KeyParameters, KeyParameters>> ktp in DefaultKeyBinds)
        {
            Keybind keybind = GetKeybind(ktp.Key);

            if (ktp.Value.First != null)
            {
                SetBind(ktp.Key, 0, ktp.Value.First, false);
            }
            else
            {
                // ClearBind sets the slot to None rather than removing it, so indices stay stable.
                keybind.ClearBind(0);
            }

            if (ktp.Value.Second != null)
            {
                SetBind(ktp.Key, 1, ktp.Value.Second, false);
            }
            else
            {
                keybind.ClearBind(1);
            }
        }

        foreach (KeyValuePair<string, DefaultValueParams> ktp in DefaultValuesBinds)
        {
            if (ktp.Value.IsAxis)
            {
                SetBind(ktp.Key, 0, ktp.Value.Axis, ktp.Value.Positive, false);
            }
            else
            {
                SetBind(ktp.Key, 0, ktp.Value.Key, false);
            }

            //Clearing validation key for value binds
            GetKeybind(ktp.Key).ClearBind(1);
        }
    }

    /// <summary>
    /// An unknown tag makes GetKeybind return null and the call throws; the index must be an
    /// existing slot of that keybind.
    /// </summary>
    public void SetBind(string tag, int index, KeyParameters keyParameters, bool checkRepeating = true)
    {
        Keybind keybind = GetKeybind(tag);
        keybind.SetBind(index, keyParameters);
        if (checkRepeating)
        {
            CheckRepeating(keybind, index);
        }
    }

    public void SetBind(string tag, int index, KeyCode code, bool checkRepeating = true)
    {
        Keybind keybind = GetKeybind(tag);
        keybind.SetBind(index, code);
        if (checkRepeating)
        {
            CheckRepeating(keybind, index);
        }
    }

    public void SetBind(string tag, int index, string axis, bool positive, bool checkRepeating = true)
    {
        Keybind keybind = GetKeybind(tag);
        keybind.SetBind(index, axis, positive);
        if (checkRepeating)
        {
            CheckRepeating(keybind, index);
        }
    }

    public void SetBind(string tag, int index, int mouseButton, bool checkRepeating = true)
    {
        Keybind keybind = GetKeybind(tag);
        keybind.SetBind(index, mouseButton);
        if (checkRepeating)
        {
            CheckRepeating(keybind, index);
        }
    }
    
    /// <summary>
    /// No CheckRepeating here, since an empty slot never matches another.
    /// </summary>
    public void ClearBind(string tag, int index)
    {
        Keybind keybind = GetKeybind(tag);
        keybind.ClearBind(index);
    }

    /// <summary>
    /// Clears every other slot, except the fixed mouse and number binds, that has the same input
    /// as slot keyIndex of kb. When multiple binds
    /// are allowed, only kb's own other slot is checked.
    /// </summary>
    private void CheckRepeating(Keybind kb, int keyIndex)
    {
        KeyParameters newParam = kb.GetKeyParameter(keyIndex);

        foreach (Keybind otherKeybind in Keybinds)
        {
            // The fixed mouse and number binds are not set again by Restore, so they are kept.
            if (otherKeybind != kb && (otherKeybind == MouseLeft || otherKeybind == MouseRight || otherKeybind == MouseMiddle || otherKeybind.Tag.StartsWith("Num.")))
            {
                continue;
            }

            // Works on a copy of the slots, so ClearBind changes are not seen through param.
            KeyParameters[] param = otherKeybind.CloneKeyParameters();

            for (int i = 0, len = param.Length; i < len; ++i)
            {
                // With multiple binds off, setting forward slot 0 to W while up has W in slot 1
                // clears up's slot 1. With multiple binds on, other keybinds are skipped and only
                // kb's other slot can be cleared.
                if ((AllowKeyMultipleBinds && kb != otherKeybind)
                    || (kb == otherKeybind && keyIndex == i)) //Do not try to clear the same key
                {
                    continue;
                }
                    
                KeyParameters otherParam = param[i];
                if (otherParam.SameAs(newParam))
                {
                    Debug.Log(string.Format("Keybind '{0}' with key '{1}' overrides another keybind '{2}', clearing it", kb.Tag, KeyParameters.Serialize(newParam), otherKeybind.Tag));
                    // Clears by tag, which finds the first keybind with that tag; this is
                    // otherKeybind as long as tags are unique.
                    ClearBind(otherKeybind.Tag, i);
                }
            }
        }
    }

    /// <summary>
    /// Returns null if keybind is not loaded
    /// </summary>
    public static Keybind GetKeybind(string tag)
    {
        // Linear search over all keybinds on each call; the first tag match wins.
        for (int i = 0; i < Instance.Keybinds.Count; ++i)
        {
            Keybind kb = Instance.Keybinds[i];
            if (kb.Tag == tag)
            {
                return kb;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null if keybind is not loaded
    /// </summary>
    public static ValueKeybind GetValueKeybind(string tag)
    {
        for (int i = 0; i < Instance.Keybinds.Count; ++i)
        {
            Keybind kb = Instance.Keybinds[i];
            if (kb.Tag == tag)
            {
                // The cast throws InvalidCastException if the tag belongs to a plain Keybind
                // rather than a ValueKeybind.
                return (ValueKeybind)kb;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns empty string if keybind has no bindings
    /// </summary>
    public static string GetKeybindKey(Keybind kb)
    {
        // Scans slots in order and labels the first non-empty one, so a keybind bound only in slot
        // 1 still shows that input.
        foreach (KeyParameters parameters in kb.GetKeyParameters())
        {
            if (parameters.Type != KeyParameters.KeyType.None)
            {
                return parameters.ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns empty string if keybind has no bindings or is not found
    /// </summary>
    public static string GetKeybindKey(string tag)
    {
        Keybind kb = GetKeybind(tag);
        if (kb == null)
        {
            return string.Empty;
        }

        return GetKeybindKey(kb);
    }

    /// <summary>
    /// This is how to get if input is down
    /// </summary>
    public static bool IsKeyDown(string tag)
    {
        // An unknown tag reads as not down instead of throwing; IsKey and IsKeyUp behave the same
        // way.
        Keybind kb = GetKeybind(tag);
        if (kb == null)
        {
            return false;
        }
        return kb.IsDown;
    }

    /// <summary>
    /// This is how to get if input is pressed
    /// </summary>
    public static bool IsKey(string tag)
    {
        Keybind kb = GetKeybind(tag);
        if (kb == null)
        {
            return false;
        }
        return kb.IsPressed;
    }

    /// <summary>
    /// This is how to get if input is up
    /// </summary>
    public static bool IsKeyUp(string tag)
    {
        Keybind kb = GetKeybind(tag);
        if (kb == null)
        {
            return false;
        }
        return kb.IsUp;
    }

    void Awake()
    {
        base.Awake();

        Load();
    }

    void Update()
    {
        // Only marks keybinds dirty; the refresh happens lazily on the first IsDown, IsPressed,
        // IsUp or Value read, so unread keybinds cost nothing. A script whose Update runs before
        // this one in a frame may read values cached in the previous frame.
        for (int i = 0, len = Keybinds.Count; i < len; ++i)
        {
            Keybinds[i].SetDirty();
        }
    }
}
