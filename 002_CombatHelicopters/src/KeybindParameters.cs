/*
 * Describes one input binding as a tagged union: Type selects whether KeyCode, AxisName with
 * AxisPositive, or MouseButton is meaningful. Serialize and Deserialize convert a binding to and
 * from the pipe-separated string that Keybind saves. SameAs compares only the fields of the active
 * type, and ToString gives a display name from KeybindsManager tables. AxisWasPressed is runtime
 * state for edge detection and is reset by every Set.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public class KeybindParameters
{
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
	public bool AxisWasPressed;
	public int MouseButton;

	/// <summary>
	/// The numeric type comes first, then its payload, e.g. Key with code 32 gives "1|32", axis
	/// "Vertical" on its positive side gives "2|Vertical|1", and None gives "0".
	/// </summary>
	public static string Serialize(KeybindParameters key)
	{
		StringBuilder builder = new StringBuilder();
		builder.Append((int)key.Type);
		switch (key.Type)
		{
			case KeyType.Key:
				builder.Append('|').Append((int)key.KeyCode);
				break;
			case KeyType.Axis:
				builder.Append('|').Append(key.AxisName).Append('|').Append(key.AxisPositive ? 1 : 0);
				break;
			case KeyType.Mouse:
				builder.Append('|').Append(key.MouseButton);
				break;
			case KeyType.None:
				// Nothing
				break;
			default:
				Debug.LogError("Unsupported KeyParameters type: " + key.Type);
				break;
		}
		return builder.ToString();
	}

	/// <summary>
	/// Reverses Serialize; a non-numeric part throws FormatException from int.Parse, a missing part
	/// throws IndexOutOfRangeException, and an unknown type number logs an error and returns null.
	/// </summary>
	public static KeybindParameters Deserialize(string data)
	{
		string[] parts = data.Split('|');
		KeyType type = (KeyType)int.Parse(parts[0]);
		switch (type)
		{
			case KeyType.None:
				return new KeybindParameters();
			case KeyType.Key:
				return new KeybindParameters((KeyCode)int.Parse(parts[1]));
			case KeyType.Axis:
				return new KeybindParameters(parts[1], int.Parse(parts[2]) == 1);
			case KeyType.Mouse:
				return new KeybindParameters(int.Parse(parts[1]));
			default:
				Debug.LogError("Unsupported KeyParameters type: " + type);
				return null;
		}
	}

	public KeybindParameters()
	{
		Clear();
		Type = KeyType.None;
	}

	public KeybindParameters(KeyCode code)
	{
		Set(code);
	}

	public KeybindParameters(string axisName, bool positive)
	{
		Set(axisName, positive);
	}

	public KeybindParameters(int mouseButton)
	{
		Set(mouseButton);
	}

	public void Set()
	{
		Clear();
		Type = KeyType.None;
	}

	/// <summary>
	/// Copies type and payload fields, while AxisWasPressed stays at the false value set by Clear.
	/// </summary>
	public void Set(KeybindParameters keyParams)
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

	/// <summary>
	/// Resets only AxisWasPressed; payload fields from a previous type remain but are ignored,
	/// because Type decides which field is read.
	/// </summary>
	private void Clear()
	{
		AxisWasPressed = false;
	}

	public bool SameAs(KeybindParameters key)
	{
		if (Type != key.Type) return false;
		switch (Type)
		{
			case KeyType.None:
				// Empty bindings never match, so Keybind.AddKey does not deduplicate them.
				return false;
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
				// Names from the KeybindsManager tables take priority; otherwise the enum name or
				// the button number is shown.
				if (KeybindsManager.KeycodeNames.TryGetValue(KeyCode, out string name)) return name;
				return KeyCode.ToString();
			case KeyType.Axis:
				string axisname = AxisName;
				if(AxisName == KeybindsManager.MousewheelAxis) axisname = KeybindsManager.MouseWheelName;
				return axisname + (AxisPositive ? " UP" : " DOWN");
			case KeyType.Mouse:
				if (KeybindsManager.MouseButtonNames.TryGetValue(MouseButton, out name)) return name;
				return "Mouse " + MouseButton;
			default:
				Debug.LogError("Unsupported KeyType: " + Type);
				return "###";
		}
	}
}
