/*
 * Counts how often the controls settings screen is closed with and without changes, and reports
 * both counts through HeliborneAnalitics. Start restores counts saved at the last quit, sends them
 * at once and then every TimeBetweenSendings minutes. Each send resets both counters, and
 * OnApplicationQuit saves whatever remains.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class ControlsSettingsAnalytics : Singleton<ControlsSettingsAnalytics>
{
	private const string PlayerPrefsKey = "Analytics.ControlsSettingsAnalytics";

	private int WithChanges;

	private int WithoutChanges;

	[SerializeField]
	private float TimeBetweenSendings = 30.1f;

	public void OnControlsClosed(bool isChanged)
	{
		if (isChanged)
		{
			WithChanges++;
		}
		else
		{
			WithoutChanges++;
		}
	}

	protected void Start()
	{
		LoadData();
		SendData();
		float interval = TimeBetweenSendings * 60f;
		InvokeRepeating("SendData", interval, interval);
	}

	protected void OnApplicationQuit()
	{
		SaveData();
	}

	private void SaveData()
	{
		try
		{
			// These JSON key names must match the ones LoadData reads.
			string value = JsonConvert.SerializeObject((object)new Dictionary<string, int>
			{
				{ "WithChange", WithChanges },
				{ "WithoutChanges", WithoutChanges }
			});
			PlayerPrefs.SetString(PlayerPrefsKey, value);
		}
		catch (System.Exception ex)
		{
			Debug.LogError(typeof(ControlsSettingsAnalytics).ToString() + ".SaveData exception:\n" + ex);
		}
	}

	private void LoadData()
	{
		string @string = PlayerPrefs.GetString(PlayerPrefsKey, string.Empty);
		if (@string != string.Empty)
		{
			try
			{
				Dictionary<string, int> dictionary = JsonConvert.DeserializeObject<Dictionary<string, int>>(@string);
				// A missing key throws here; the catch logs it and keeps WithChanges if it was
				// already read.
				WithChanges = dictionary["WithChange"];
				WithoutChanges = dictionary["WithoutChanges"];
			}
			catch (System.Exception ex)
			{
				Debug.LogError(typeof(ControlsSettingsAnalytics).ToString() + ".LoadData exception:\n" + ex);
			}
		}
		// Emptying the key stops the same counts being restored and sent twice.
		PlayerPrefs.SetString(PlayerPrefsKey, string.Empty);
	}

	private void SendData()
	{
		// Nothing is sent while both counters are zero.
		if (0 < WithChanges + WithoutChanges)
		{
			HeliborneAnalitics.SendControlsSettings(WithChanges, WithoutChanges);
			WithChanges = 0;
			WithoutChanges = 0;
		}
	}
}
