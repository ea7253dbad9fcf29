/*
 * Keeps an ordered list of input slots for one action tag and merges their live state into the
 * down, pressed and up flags that BaseKeybind caches per frame. Each slot is saved to player prefs
 * under the tag prefix plus its list index. Every method that adds or rebinds a slot ends in
 * SavePrefs, which also raises the static OnKeybindUpdated event; Clear does neither.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Keybind : BaseKeybind
{
    private string TagPrefix;

    protected List<KeyParameters> Keys = new List<KeyParameters>();

    /// <summary>
    /// Starts as an empty lambda, so SavePrefs can invoke it without a null check; being static,
    /// one subscriber hears about every keybind.
    /// </summary>
    public static Action<Keybind> OnKeybindUpdated = (a) => { };

    public Keybind(string tag)
    {
        Tag = tag;
        TagPrefix = "TestKeybindzz." + tag + ".";
    }

    /// <summary>
    /// Returns key prefs tag
    /// </summary>
    public string GetTag(int index)
    {
        // For tag "forward" and index 1 this gives "TestKeybindzz.forward.1".
        return TagPrefix + index;
    }

    /// <summary>
    /// Will not add same keys twice even when calling this multiple times
    /// </summary>
    public void AddKey(KeyParameters key)
    {
        // Duplicates are judged by SameAs, under which None slots never match, so empty slots are
        // appended on every call.
        if (Keys.Find(a => a.SameAs(key)) == null)
        {
            Keys.Add(key);
            
            SavePrefs();
        }
    }

    /// <summary>
    /// Will not add same keys twice even when calling this multiple times
    /// </summary>
    public void AddCode(KeyCode code)
    {
        if (Keys.Find(a => a.Type == KeyParameters.KeyType.Key && a.KeyCode == code) == null)
        {
            Keys.Add(new KeyParameters(code));
           
            SavePrefs();
        }
    }

    /// <summary>
    /// Will not add same keys twice even when calling this multiple times
    /// </summary>
    public void AddAxis(string axis, bool positiveSide)
    {
        if (Keys.Find(a => a.Type == KeyParameters.KeyType.Axis && a.AxisName == axis && a.AxisPositive == positiveSide) == null)
        {
            Keys.Add(new KeyParameters(axis, positiveSide));

            SavePrefs();
        }
    }

    /// <summary>
    /// Will not add same keys twice even when calling this multiple times
    /// </summary>
    public void AddMouseButton(int button)
    {
        if (Keys.Find(a => a.Type == KeyParameters.KeyType.Mouse && a.MouseButton == button) == null)
        {
            Keys.Add(new KeyParameters(button));

            SavePrefs();
        }
    }

    public void SetBind(int index, KeyParameters keyParameters)
    {
        // Rebinds the existing slot in place; an index past the end throws, so the slot must have
        // been added first.
        Keys[index].Set(keyParameters);
        
        SavePrefs();
    }

    public void SetBind(int index, KeyCode code)
    {
        Keys[index].Set(code);

        SavePrefs();
    }

    public void SetBind(int index, string axis, bool positiveSide)
    {
        Keys[index].Set(axis, positiveSide);

        SavePrefs();
    }

    public void SetBind(int index, int button)
    {
        Keys[index].Set(button);

        SavePrefs();
    }

    /// <summary>
    /// Clears bind with no locks
    /// </summary>
    public void ClearBind(int index)
    {
        Keys[index].Set();

        SavePrefs();
    }

    /// <summary>
    /// Writes every slot, not just the changed one, so prefs indices stay aligned with list
    /// positions; keys for indices beyond Keys.Count are left as they are.
    /// </summary>
    protected void SavePrefs()
    {
        for (int i = 0; i < Keys.Count; ++i)
        {
            KeyParameters key = Keys[i];

            PlayerPrefs.SetString(GetTag(i), KeyParameters.Serialize(key));
        }

        OnKeybindUpdated(this);
    }

    public List<KeyParameters> GetKeyParameters()
    {
        // Returns the live list, so changes made through it skip SavePrefs and the update event.
        return Keys;
    }

    public KeyParameters[] CloneKeyParameters()
    {
        // Copies go through Set, so each clone has AxisWasPressed reset, while null entries stay
        // null in the array.
        KeyParameters[] clone = new KeyParameters[Keys.Count];

        for (int i = 0; i < Keys.Count; ++i)
        {
            if (Keys[i] != null)
            {
                clone[i] = new KeyParameters(KeyCode.None);
                clone[i].Set(Keys[i]);
            }
        }

        return clone;
    }

    public KeyParameters GetKeyParameter(int index)
    {
        return Keys[index];
    }

    public KeyParameters GetKeyParameter()
    {
        foreach (KeyParameters param in Keys)
        {
            if (param != null)
            {
                return param;
            }
        }

        Debug.LogWarning("Couldn't find non-null key for keybind: " + TagPrefix);

        return null;
    }

    public void Clear()
    {
        Keys.Clear();
    }

    protected override void UpdateState()
    {
        // Results are ORed over all slots, so the action counts as down, held or released if any
        // one bound input is.
        IsDownValue    = false;
        IsPressedValue = false;
        IsUpValue      = false;

        for (int i = 0; i < Keys.Count; ++i)
        {
            KeyParameters kt = Keys[i];

            switch (kt.Type)
            {
                case KeyParameters.KeyType.None:
                        break;
                case KeyParameters.KeyType.Key:
                    {
                        KeyCode key = kt.KeyCode;
                        IsDownValue    |= Input.GetKeyDown(key);
                        IsPressedValue |= Input.GetKey(key);
                        IsUpValue      |= Input.GetKeyUp(key);
                        break;
                    }
                case KeyParameters.KeyType.Axis:
                    {
                        float axis = Input.GetAxis(kt.AxisName);
                        // An axis slot reacts only to its own side: AxisPositive true needs a
                        // value above 0, false needs one below 0, and 0 counts as released.
                        bool positive = (axis != 0 && kt.AxisPositive == (axis > 0));

                        // Axes have no down or up events, so edges come from the previous read. On
                        // a positive slot, reads of 0, 0.5, 0.5, 0 give down on the second, held
                        // on the second and third, and up on the fourth. The stored state advances
                        // only when this method runs, so frames where nothing reads the keybind
                        // are skipped.
                        IsDownValue    |=  positive && !kt.AxisWasPressed;
                        IsPressedValue |=  positive;
                        IsUpValue      |= !positive &&  kt.AxisWasPressed;

                        kt.AxisWasPressed = positive;
                        break;
                    }
                case KeyParameters.KeyType.Mouse:
                    {
                        int button = kt.MouseButton;
                        IsDownValue    |= Input.GetMouseButtonDown(button);
                        IsPressedValue |= Input.GetMouseButton(button);
                        IsUpValue      |= Input.GetMouseButtonUp(button);
                        break;
                    }
                default:
                    Debug.LogError("Unsupported key type: " + kt.Type);
                    break;
            }
        }
    }

    public override string ToString()
    {
        return Tag + " [" + Keys.Count + "]";
    }
}
