using System;
using System.Runtime.Serialization.Formatters.Binary;
using CombatHelicopters.EnhancedSettings;
using Beebyte.Obfuscator;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The object that holds the value in PlayerPrefs. Also contains OnValueChanged and other events.
/// </summary>
[Skip]
public class PlayerPrefsIntValue : PlayerPrefsValueBase<int> {
	public PlayerPrefsIntValue(string tag, int defaultValue = 0) : base(tag, defaultValue) { }

	protected override int LoadFromPlayerPrefs(int defaultValue) {
		return SettingsWorker.GetInt(Tag, defaultValue);
	}

	protected override void SaveToPlayerPrefs(int value) {
		SettingsWorker.SetInt(Tag, value);
	}
}

/// <summary>
/// The object that holds the value in PlayerPrefs. Also contains OnValueChanged and other events.
/// </summary>
[Skip]
public class PlayerPrefsFloatValue : PlayerPrefsValueBase<float> {
	public PlayerPrefsFloatValue(string tag, float defaultValue = 0) : base(tag, defaultValue) { }

	protected override float LoadFromPlayerPrefs(float defaultValue) {
		return SettingsWorker.GetFloat(Tag, defaultValue);
	}

	protected override void SaveToPlayerPrefs(float value) {
		SettingsWorker.SetFloat(Tag, value);
	}
}

/// <summary>
/// The object that holds the value in PlayerPrefs. Also contains OnValueChanged and other events.
/// </summary>
[Skip]
public class PlayerPrefsStringValue : PlayerPrefsValueBase<string> {
	public PlayerPrefsStringValue(string tag, string defaultValue = "") : base(tag, defaultValue) { }

	protected override string LoadFromPlayerPrefs(string defaultValue) {
		return SettingsWorker.GetString(Tag, defaultValue);
	}

	protected override void SaveToPlayerPrefs(string value) {
		SettingsWorker.SetString(Tag, value);
	}
}

/// <summary>
/// The object that holds the value in PlayerPrefs. Also contains OnValueChanged and other events.
/// </summary>
[Skip]
public class PlayerPrefsBoolValue : PlayerPrefsValueBase<bool> {
	public PlayerPrefsBoolValue(string tag, bool defaultValue = false) : base(tag, defaultValue) { }

	protected override bool LoadFromPlayerPrefs(bool defaultValue) {
		// The bool is stored as an int. Any non-zero value reads as true, and the default is
		// mapped to 1 or 0.
		return SettingsWorker.GetInt(Tag, (defaultValue) ? 1 : 0) != 0;
	}

	protected override void SaveToPlayerPrefs(bool value) {
		SettingsWorker.SetInt(Tag, (value) ? 1 : 0);
	}
}

/// <summary>
/// Base class for PlayerPrefsValue.
/// </summary>
[Skip]
public abstract class PlayerPrefsValueBase<T> {
	/// <summary>
	/// Starts as a no-op so the setter can invoke it without a null check. Subscribe with +=,
	/// because assigning null makes every set throw.
	/// </summary>
	public Action<T> OnValueChanged = a => { };

	/// <summary>
	/// The value of this preference. Changing it automatically saves it in PlayerPrefs.
	/// </summary>
	public T Value {
		get {
			return _Value;
		}
		// The order is store, save, notify. Handlers therefore see the new Value already
		// persisted. The setter fires even when the value is unchanged.
		set {
			_Value = value;
			SaveToPlayerPrefs(_Value);
			OnValueChanged(_Value);
		}
	}

	protected string Tag;
	T _Value;

	/// <summary>
	/// Tag must be set before the load. The abstract LoadFromPlayerPrefs runs before the derived
	/// constructor body, so overrides may rely only on Tag.
	/// </summary>
	public PlayerPrefsValueBase(string tag, T defaultValue) {
		Tag = tag;
		_Value = LoadFromPlayerPrefs(defaultValue);
	}

	protected abstract T LoadFromPlayerPrefs(T defaultValue);
	protected abstract void SaveToPlayerPrefs(T value);

	/// <summary>
	/// Throws NullReferenceException when v is null.
	/// </summary>
	public static implicit operator T(PlayerPrefsValueBase<T> v) {
		return v.Value;
	}

}
