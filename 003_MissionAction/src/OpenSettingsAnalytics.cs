/*
 * Counts how often the settings are opened and sends the count periodically, keeping unsent counts
 * across runs in PlayerPrefs. Start loads any saved count, sends it at once if it is positive, and
 * then repeats the send every TimeBetweenSendings minutes. OnApplicationQuit stores the pending
 * count as JSON.
 */
using System.Collections.Generic;

using Beebyte.Obfuscator;
using UnityEngine;

using Newtonsoft.Json;
using Exception = System.Exception;

/// <summary>
/// Send info about how often the settings are opened.
/// </summary>
[Skip]
public class OpenSettingsAnalytics : Singleton<OpenSettingsAnalytics>
{
    private const string PlayerPrefsKey = "Analytics.OpenSettingsAnalytics";

    private int Count = 0;

    [SerializeField]
    private float TimeBetweenSendings = 30.1f;


    public void OnSettingsOpened()
    {
        ++Count;
    }

    protected void Start()
    {
        LoadData();
        SendData();
        var time = TimeBetweenSendings * 60;
        // Invoked by method name, so renaming SendData stops the repeats without a compile error.
        InvokeRepeating("SendData", time, time);
    }

    protected void OnApplicationQuit()
    {
        SaveData();
    }

    private void SaveData()
    {
        try
        {
            // Stored as JSON such as {"NumberOfTimes":3}.
            var dict = new Dictionary<string, int> { { "NumberOfTimes", Count } };
            var data = JsonConvert.SerializeObject(dict);
            PlayerPrefs.SetString(PlayerPrefsKey, data);
        }
        catch (Exception exc)
        {
            Debug.LogError("OpenSettingsAnalytics.SaveData exception:\n" + exc);
        }
    }

    private void LoadData()
    {
        var data = PlayerPrefs.GetString(PlayerPrefsKey, string.Empty);
        if (data != string.Empty)
        {
            try
            {
                var dict = JsonConvert.DeserializeObject<Dictionary<string, int>>(data);
                // A missing key throws inside the try, and Count then stays unchanged.
                Count = dict["NumberOfTimes"];
            }
            catch (Exception exc)
            {
                Debug.LogError("OpenSettingsAnalytics.LoadData exception:\n" + exc);
            }
        }
        // The stored value is cleared even after a failed parse, so a saved count is never loaded
        // twice.
        PlayerPrefs.SetString(PlayerPrefsKey, string.Empty);
    }

    private void SendData()
    {
        // Nothing is sent for a zero count, and the count restarts after each send.
        if (0 < Count)
        {
            HeliborneAnalitics.SendOpenSettings(Count);
            Count = 0;
        }
    }
}
