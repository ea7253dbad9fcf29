using System.Globalization;
using UnityEngine;

/// <summary>
/// Reads values stored in PlayerPrefs in a composite form: a colour is one string of its four
/// channels separated by '|', as SettingsWorker.SetColor writes it.
/// </summary>
public static class PlayerPrefsX
{
	public static Color GetColor(string key, Color defaultValue)
	{
		string[] parts = PlayerPrefs.GetString(key, "").Split('|');
		if (parts.Length != 4)
		{
			return defaultValue;
		}
		float[] channels = new float[4];
		for (int i = 0; i < 4; i++)
		{
			if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out channels[i]))
			{
				return defaultValue;
			}
		}
		return new Color(channels[0], channels[1], channels[2], channels[3]);
	}
}
