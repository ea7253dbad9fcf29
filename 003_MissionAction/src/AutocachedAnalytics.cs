/*
 * Base for analytics singletons that time named activities and keep a total duration and a count
 * per name, reporting them through the subclass's SendData. Start loads totals saved at the
 * previous quit, sends them, and sends again every TimeBetweenSendings minutes. OnApplicationQuit
 * closes any open record and saves unsent totals under the subclass's PlayerPrefs key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public abstract class AutocachedAnalytics<T> : Singleton<T> where T : MonoBehaviour
{
	[SerializeField]
	private float TimeBetweenSendings = 30.1f;

	private float StartTime;

	private string TargetNameValue = string.Empty;

	private Dictionary<string, Data> DataStorage = new Dictionary<string, Data>();

	protected string TargetName
	{
		get
		{
			return TargetNameValue;
		}
		private set
		{
			TargetNameValue = value;
		}
	}

	protected bool IsEmpty
	{
		get
		{
			return string.Empty == TargetName;
		}
	}

	protected abstract string PlayerPrefsKey { get; }

	public void StartRecord(string name)
	{
		// Starting while a record is open replaces its name and start time, so the earlier span is
		// never counted.
		TargetName = name;
		StartTime = Time.realtimeSinceStartup;
	}

	public void StopRecord()
	{
		if (!IsEmpty)
		{
			// Example: started at 10 s and stopped at 25 s adds 15 s and one occurrence to that
			// name's entry.
			float duration = Time.realtimeSinceStartup - StartTime;
			Data data = null;
			if (!DataStorage.TryGetValue(TargetName, out data))
			{
				data = new Data();
				data.Name = TargetName;
				DataStorage.Add(TargetName, data);
			}
			data.Duration += duration;
			data.NumberOfTimes++;
			Reset();
		}
	}

	private void Reset()
	{
		TargetName = string.Empty;
	}

	private void SaveData()
	{
		try
		{
			string value = JsonConvert.SerializeObject(DataStorage);
			PlayerPrefs.SetString(PlayerPrefsKey, value);
		}
		catch (System.Exception ex)
		{
			Debug.LogError("AutocachedAnalytics.SaveData exception:\n" + ex);
		}
	}

	private void LoadData()
	{
		string @string = PlayerPrefs.GetString(PlayerPrefsKey, string.Empty);
		if (@string != string.Empty)
		{
			try
			{
				DataStorage = JsonConvert.DeserializeObject<Dictionary<string, Data>>(@string);
			}
			catch (System.Exception ex)
			{
				Debug.LogError("AutocachedAnalytics.LoadData exception:\n" + ex);
			}
		}
		// The key is emptied after reading, so saved totals are loaded only once.
		PlayerPrefs.SetString(PlayerPrefsKey, string.Empty);
	}

	protected abstract void SendData(string name, float duration, int numberOfTimes);

	protected void SendData()
	{
		if (0 < DataStorage.Count)
		{
			foreach (Data value in DataStorage.Values)
			{
				SendData(value.Name, value.Duration, value.NumberOfTimes);
			}
			DataStorage.Clear();
		}
	}

	protected void Start()
	{
		LoadData();
		SendData();
		// The default of 30.1 minutes gives 1806 s between sends.
		float interval = TimeBetweenSendings * 60f;
		InvokeRepeating("SendData", interval, interval);
	}

	protected void OnApplicationQuit()
	{
		StopRecord();
		// StopRecord runs first so an open record is included in the saved totals.
		SaveData();
	}

	[SerializeField]
	private class Data
	{
		public float Duration;

		public int NumberOfTimes;

		public string Name = string.Empty;
	}
}
