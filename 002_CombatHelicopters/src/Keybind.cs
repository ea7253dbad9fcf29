/*
 * Holds the input bindings for one named action (keyboard keys, input axes and mouse buttons) and
 * turns them into down, held and up flags. Every change made through the Add, SetBind or ClearBind
 * methods rewrites the whole list to SettingsWorker, one tag per index, and then raises
 * OnKeybindUpdated. The flags are computed lazily through KeybindBase: UpdateState runs on the
 * first read after SetDirty and combines the results of all bindings.
 */
using CombatHelicopters.EnhancedSettings;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Keybind : KeybindBase
{
	/// <summary>
	/// Starts as an empty handler so SavePrefs can invoke it without a null check; being static,
	/// its subscribers hear about every Keybind instance.
	/// </summary>
	public static Action<Keybind> OnKeybindUpdated = new Action<Keybind>((Keybind a) => { });
	private string TagPrefix;
	public string GetTag(int index) => this.TagPrefix + index;
	protected List<KeybindParameters> Keys = new List<KeybindParameters>();
	
	public Keybind(string tag)
	{
		Tag = tag;
		// Saved tags are this prefix plus the list index, e.g. tag "Fire" gives
		// "TestKeybindzz.Fire.0", "TestKeybindzz.Fire.1" and so on.
		TagPrefix = "TestKeybindzz." + tag + ".";
	}

	public void AddKey(KeybindParameters key)
	{
		// SameAs treats two None entries as different, so empty slots are always appended; any
		// other duplicate is ignored without saving or notifying.
		KeybindParameters param = Keys.Find((KeybindParameters a) => a.SameAs(key));
		if (param == null)
		{
			Keys.Add(key);
			SavePrefs();
		}
	}

	public void AddCode(KeyCode code)
	{
		KeybindParameters param = Keys.Find((KeybindParameters a) => a.Type == KeybindParameters.KeyType.Key && a.KeyCode == code);
		if (param == null)
		{
			Keys.Add(new KeybindParameters(code));
			SavePrefs();
		}
	}

	public void AddAxis(string axis, bool positiveSide)
	{
		KeybindParameters param = Keys.Find((KeybindParameters a) => a.Type == KeybindParameters.KeyType.Axis && a.AxisName == axis && a.AxisPositive == positiveSide);
		if (param == null)
		{
			Keys.Add(new KeybindParameters(axis, positiveSide));
			SavePrefs();
		}
	}

	public void AddMouseButton(int button)
	{
		KeybindParameters param = Keys.Find((KeybindParameters a) => a.Type == KeybindParameters.KeyType.Mouse && a.MouseButton == button);
		if (param == null)
		{
			Keys.Add(new KeybindParameters(button));
			SavePrefs();
		}
	}

	/// <summary>
	/// Replaces the entry in place, so its slot and saved tag stay the same; an index outside Keys
	/// throws from the List indexer.
	/// </summary>
	public void SetBind(int index, KeybindParameters keyParameters)
	{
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
	/// Empties the slot but keeps it in the list, so later entries keep their indexes and saved
	/// tags.
	/// </summary>
	public void ClearBind(int index)
	{
		Keys[index].Set();
		SavePrefs();
	}

	protected void SavePrefs()
	{
		for (int i = 0; i < Keys.Count; i++)
		{
			KeybindParameters key = Keys[i];
			SettingsWorker.SetString(GetTag(i), KeybindParameters.Serialize(key));
		}
		OnKeybindUpdated(this);
	}

	/// <summary>
	/// Returns the live list, so edits made through it skip SavePrefs and the event.
	/// </summary>
	public List<KeybindParameters> GetKeyParameters() => Keys;

	/// <summary>
	/// Copies type and payload but not AxisWasPressed, which Set resets; null entries stay null in
	/// the copy.
	/// </summary>
	public KeybindParameters[] CloneKeyParameters()
	{
		var clone = new KeybindParameters[Keys.Count];
		for (int i = 0; i < Keys.Count; i++)
		{
			if (Keys[i] != null)
			{
				clone[i] = new KeybindParameters();
				clone[i].Set(Keys[i]);
			}
		}
		return clone;
	}

	public KeybindParameters GetKeyParameter(int index) => Keys[index];

	public KeybindParameters GetKeyParameter()
	{
		foreach (KeybindParameters keyParameter in Keys)
		{
			if (keyParameter != null) return keyParameter;
		}
		Debug.LogWarning("Couldn't find non-null key for keybind: " + this.TagPrefix);
		return null;
	}

	/// <summary>
	/// Removes entries without saving or raising OnKeybindUpdated.
	/// </summary>
	public void Clear()
	{
		Keys.Clear();
	}

	protected override void UpdateState()
	{
		IsDownValue = false;
		IsPressedValue = false;
		IsUpValue = false;

		// Flags are ORed across bindings, so any single binding that is down, held or released
		// sets the matching flag.
		for (int i = 0; i < Keys.Count; i++)
		{
			KeybindParameters key = Keys[i];
			switch (key.Type)
			{
				case KeybindParameters.KeyType.None:
					{
						break;
					}
				case KeybindParameters.KeyType.Key:
					{
						KeyCode code = key.KeyCode;
						IsDownValue |= Input.GetKeyDown(code);
						IsPressedValue |= Input.GetKey(code);
						IsUpValue |= Input.GetKeyUp(code);
						break;
					}
				case KeybindParameters.KeyType.Axis:
					{
						float axisValue = Input.GetAxis(key.AxisName);
						// Pressed only when the axis is non-zero and on the bound side, e.g. -0.3
						// counts for AxisPositive false but not true; AxisWasPressed from the
						// previous update supplies the down and up edges.
						bool isPressed = (axisValue != 0) && key.AxisPositive == (axisValue > 0);
						IsDownValue |= isPressed && !key.AxisWasPressed;
						IsPressedValue |= isPressed;
						IsUpValue |= !isPressed && key.AxisWasPressed;
						key.AxisWasPressed = isPressed;
						break;
					}
				case KeybindParameters.KeyType.Mouse:
					{
						int button = key.MouseButton;
						IsDownValue |= Input.GetMouseButtonDown(button);
						IsPressedValue |= Input.GetMouseButton(button);
						IsUpValue |= Input.GetMouseButtonUp(button);
						break;
					}
				default:
					{
						Debug.LogError("Unsupported key type: " + key.Type);
						break;
					}
			}
		}
	}

	public override string ToString()
	{
		return Tag + " [" + Keys.Count + "]";
	}
}
