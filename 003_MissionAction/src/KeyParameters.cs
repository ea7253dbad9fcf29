/*
 * Describes one input slot as a plain key, one side of a named input axis, or a mouse button, and
 * converts it to and from the pipe-separated text kept in player prefs. The Set overloads retype a
 * slot in place, so Keybind can rebind without replacing the object. SameAs decides when two slots
 * count as the same input. ToString gives the label for a slot, using the name tables on
 * KeybindsManager.
 */
using System.Text;
using UnityEngine;

public class KeyParameters
{
    /// <summary>
    /// None marks an empty slot; the int value of each member is the first field of the serialized
    /// form, so reordering members changes how saved strings load.
    /// </summary>
    public enum KeyType
    {
        None,
        Key,
        Axis,
        Mouse
    }

    public KeyType Type;

    public KeyCode KeyCode;

    public string AxisName;
    public bool AxisPositive;
    /// <summary>
    /// Edge state for axis slots, written by Keybind.UpdateState; every Set overload resets it, so
    /// a rebound slot starts released.
    /// </summary>
    public bool AxisWasPressed;

    public int MouseButton;

    public KeyParameters()
    {
        Clear();

        Type = KeyType.None;
    }

    public KeyParameters(KeyCode code)
    {
        Set(code);
    }

    public KeyParameters(string axisName, bool positive)
    {
        Set(axisName, positive);
    }

    public KeyParameters(int mouseButton)
    {
        Set(mouseButton);
    }

    /// <summary>
    /// Writes the type number, then a pipe and that type's fields: mouse button 1 gives "3|1" and
    /// an empty slot gives just "0". AxisWasPressed is not stored.
    /// </summary>
    public static string Serialize(KeyParameters key)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append((int)key.Type);

        switch (key.Type)
        {
            case KeyType.None:
                break;
            case KeyType.Key:
                sb.Append('|').Append((int)key.KeyCode);
                break;
            case KeyType.Axis:
                sb.Append('|').Append(key.AxisName).Append('|').Append(key.AxisPositive ? 1 : 0);
                break;
            case KeyType.Mouse:
                sb.Append('|').Append(key.MouseButton);
                break;
            default:
                Debug.LogError("Unsupported KeyParameters type: " + key.Type);
                break;
        }

        return sb.ToString();
    }

    public static KeyParameters Deserialize(string data)
    {
        // Reverses Serialize; a string with too few fields or non-numeric parts throws from the
        // indexing or int.Parse rather than returning null.
        var splitData = data.Split('|');

        KeyType type = (KeyType) int.Parse(splitData[0]);

        switch (type)
        {
            case KeyType.None:
                return new KeyParameters();

            case KeyType.Key:
                return new KeyParameters((KeyCode)int.Parse(splitData[1]));

            case KeyType.Axis:
                // The axis side counts as positive only for exactly 1, matching the 1 or 0 that
                // Serialize writes.
                return new KeyParameters(splitData[1], int.Parse(splitData[2]) == 1);
            
            case KeyType.Mouse:
                return new KeyParameters(int.Parse(splitData[1]));

            default:
                Debug.LogError("Unsupported KeyParameters type: " + type);
                return null;
        }
    }

    public void Set()
    {
        Clear();

        Type = KeyType.None;
    }

    /// <summary>
    /// Copies the input description but not AxisWasPressed, which Clear has just reset.
    /// </summary>
    public void Set(KeyParameters keyParams)
    {
        Clear();

        Type = keyParams.Type;
        KeyCode = keyParams.KeyCode;
        AxisName = keyParams.AxisName;
        AxisPositive = keyParams.AxisPositive;
        MouseButton = keyParams.MouseButton;
    }

    public void Set(KeyCode code)
    {
        Clear();

        Type = KeyType.Key;
        KeyCode = code;
    }

    public void Set(string axisName, bool positive)
    {
        Clear();

        Type = KeyType.Axis;
        AxisName = axisName;
        AxisPositive = positive;
    }

    public void Set(int mouseButton)
    {
        Clear();

        Type = KeyType.Mouse;
        MouseButton = mouseButton;
    }

    private void Clear()
    {
        AxisWasPressed = false;
    }

    public bool SameAs(KeyParameters key)
    {
        if (Type != key.Type)
        {
            return false;
        }

        switch (Type)
        {
            // Two None slots never match, so AddKey keeps appending empty slots and CheckRepeating
            // never clears a slot just for being empty too.
            case KeyType.None:
                return false; //Assuming null keys are not the same

            case KeyType.Key:
                return KeyCode == key.KeyCode;

            case KeyType.Axis:
                return AxisName == key.AxisName && AxisPositive == key.AxisPositive;

            case KeyType.Mouse:
                return MouseButton == key.MouseButton;

            default:
                Debug.LogError("Unsupported key type: " + Type);
                return false;
        }
    }

    public override string ToString()
    {
        switch (Type)
        {
            case KeyType.None:
                return KeybindsManager.NoKeybind;

            case KeyType.Key:
                string keyCodeName;
                if (KeybindsManager.KeycodeNames.TryGetValue(KeyCode, out keyCodeName))
                {
                    return keyCodeName;
                }
                return KeyCode.ToString();

            case KeyType.Axis:
                string axisName = AxisName;
                // Only the mouse wheel axis gets a short display name; the positive wheel side
                // shows as "MWheel UP", and other axes show their own names.
                if (AxisName == KeybindsManager.MousewheelAxis)
                {
                    axisName = KeybindsManager.MouseWheelName;
                }

                return axisName + (AxisPositive ? " UP" : " DOWN");

            case KeyType.Mouse:
                string mouseButtonName;
                if (KeybindsManager.MouseButtonNames.TryGetValue(MouseButton, out mouseButtonName))
                {
                    return mouseButtonName;
                }

                return "Mouse " + MouseButton;

            default:
                Debug.LogError("Unsupported KeyType: " + Type);
                return "###";
        }
    }
}
