using System.Globalization;
using System.Linq;
using UnityEngine;

namespace CombatHelicopters.EnhancedSettings
{
	/// <summary>
	/// The game's settings store. Values are kept in PlayerPrefs; bools as 0/1 ints, arrays and
	/// colours as one string each. Nothing is written to disk until Save.
	/// </summary>
	public static class SettingsWorker
	{
		private const char ArraySeparator = '|';

		public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
		public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

		public static float GetFloat(string key, float defaultValue = 0f) => PlayerPrefs.GetFloat(key, defaultValue);
		public static void SetFloat(string key, float value) => PlayerPrefs.SetFloat(key, value);

		public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);
		public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

		public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
		public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

		/// <summary>
		/// Returns null when nothing is stored under the key.
		/// </summary>
		public static string[] GetStringArray(string key)
		{
			if (!PlayerPrefs.HasKey(key)) return null;
			var value = PlayerPrefs.GetString(key);
			return value.Length == 0 ? new string[0] : value.Split(ArraySeparator);
		}

		public static void SetStringArray(string key, string[] value) => PlayerPrefs.SetString(key, string.Join(ArraySeparator.ToString(), value));

		/// <summary>
		/// Returns null when nothing is stored under the key.
		/// </summary>
		public static int[] GetIntArray(string key) =>
			GetStringArray(key)?.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();

		public static void SetIntArray(string key, int[] value) =>
			SetStringArray(key, value.Select(i => i.ToString(CultureInfo.InvariantCulture)).ToArray());

		public static void SetColor(string key, Color value) =>
			SetStringArray(key, new[] {value.r, value.g, value.b, value.a}.Select(f => f.ToString(CultureInfo.InvariantCulture)).ToArray());

		public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

		public static void Save() => PlayerPrefs.Save();
	}
}
