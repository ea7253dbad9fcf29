/*
 * Holds the player's Discord voice choices as PlayerPrefs-backed values and syncs them with a
 * voice-settings object in either direction. UpdateDataFromSettings copies incoming settings into
 * the prefs, and SetDataToSettings copies the prefs into outgoing settings. Both run the same
 * field-by-field comparison in ConvertData. Device ids are checked against the device lists in the
 * full settings. The last full settings are kept and sent to OnSettingsRecieved listeners.
 */
using System;
using Discord.Json;
using UnityEngine;

public class DiscordSettings : Singleton<DiscordSettings>
{
    public PlayerPrefsIntValue UseDiscordValue;
    public PlayerPrefsIntValue InputTypeValue;
    public PlayerPrefsStringValue InputDeviceValue;
    public PlayerPrefsIntValue InputVolumeValue;
    public PlayerPrefsIntValue InputSensitiivtyValue;
    public PlayerPrefsStringValue OutputDeviceValue;
    public PlayerPrefsIntValue OutputVolumeValue;

    public Action<VoiceSettingsGet> OnSettingsRecieved = delegate { };

    #region Getters
    /// <summary>
    /// The pref defaults to 0, so Discord stays off until the player turns it on.
    /// </summary>
    public bool UseDiscord { get { return UseDiscordValue != 0; } }

    /// <summary>
    /// The stored int is cast straight to VoiceType. The default 0 is PushToTalk.
    /// </summary>
    public VoiceSettingsBase.VoiceSettingsMode.VoiceType InputType { get { return (VoiceSettingsBase.VoiceSettingsMode.VoiceType)(int)InputTypeValue; } }
    /// <summary>
    /// Total is 2, the number of real modes, usable as a count for option lists.
    /// </summary>
    public int VoiceTypesCount { get { return (int)VoiceSettingsBase.VoiceSettingsMode.VoiceType.Total; } }
    public string InputDevice { get { return InputDeviceValue; } }
    public int InputVolume { get { return InputVolumeValue; } }
    public int InputSensitiivty { get { return InputSensitiivtyValue; } }

    public string OutputDevice { get { return OutputDeviceValue; } }
    public int OutputVolume { get { return OutputVolumeValue; } }

    public VoiceSettingsGet LastFullSettings { get; private set; }
    #endregion

    private void Awake()
    {
        base.Awake();

        UseDiscordValue = new PlayerPrefsIntValue("Settings.Discord.UseDiscord", 0);
        InputTypeValue = new PlayerPrefsIntValue("Settings.Discord.InputType", 0);
        InputDeviceValue = new PlayerPrefsStringValue("Settings.Discord.InputDevice", DefaultDeviceID);
        InputVolumeValue = new PlayerPrefsIntValue("Settings.Discord.InputVolume", 100);
        // Sensitivity defaults to -60 and is compared with mode.threshold after rounding.
        InputSensitiivtyValue = new PlayerPrefsIntValue("Settings.Discord.InputSensitivity", -60);
        OutputDeviceValue = new PlayerPrefsStringValue("Settings.Discord.OutputDevice", DefaultDeviceID);
        OutputVolumeValue = new PlayerPrefsIntValue("Settings.Discord.OutputVolume", 100);
    }

    public static string DefaultDeviceID = "default";

    public bool UpdateDataFromSettings(VoiceSettingsSet settings, VoiceSettingsGet settingsFull)
    {
        return ConvertData(settings, settingsFull, false);
    }
    public bool SetDataToSettings(VoiceSettingsSet settings, VoiceSettingsGet settingsFull)
    {
        return ConvertData(settings, settingsFull, true);
    }

    /// <summary>
    /// Compares each pref with the matching field in settings. If toJson is true, the pref is
    /// written into settings. If false, the settings value is written into the pref.
    /// LastFullSettings is updated first, so listeners and device checks use the current lists. The
    /// return value tells whether any field differed.
    /// </summary>
    private bool ConvertData(VoiceSettingsSet settings, VoiceSettingsGet settingsFull, bool toJson)
    {
        LastFullSettings = settingsFull;

        bool isChanged = false;
        if (InputType != settings.mode.GetVoiceType())
        {
            if (toJson)
                settings.mode.SetVoiceType(InputType);
            else
                InputTypeValue.Value = (int) settings.mode.GetVoiceType();

            isChanged = true;
            Debug.Log("VoiceType changed, writing to json: " + toJson);
        }
        // A differing device is copied only if the pref's id is in the full settings' device list.
        // If it is not, the pref takes the settings' id in either direction, and this does not
        // count as a change.
        if (InputDevice != settings.input.device_id)
        {
            if (settingsFull.input.ContainsDeviceID(InputDevice))
            {
                if (toJson)
                    settings.input.device_id = InputDevice;
                else
                    InputDeviceValue.Value = settings.input.device_id;

                isChanged = true;
                Debug.Log("InputDevice changed, writing to json: " + toJson);
            }
            else
            {
                InputDeviceValue.Value = settings.input.device_id; // resetting to default device id
            }
        }
        // Volumes are floats in the settings and ints in the prefs, so they are rounded before
        // comparing. A volume of 99.6 rounds to 100 and matches a pref of 100, so nothing is
        // written.
        if (InputVolume != Mathf.RoundToInt(settings.input.volume))
        {
            if (toJson)
                settings.input.volume = InputVolume;
            else
                InputVolumeValue.Value = Mathf.RoundToInt(settings.input.volume);

            isChanged = true;
            Debug.Log("InputVolume changed, writing to json: " + toJson);
        }
        if (InputSensitiivty != Mathf.RoundToInt(settings.mode.threshold))
        {
            if (toJson)
                settings.mode.threshold = InputSensitiivty;
            else
                InputSensitiivtyValue.Value = Mathf.RoundToInt(settings.mode.threshold);

            isChanged = true;
            Debug.Log("InputSensitiivty changed, writing to json: " + toJson);
        }

        if (OutputDevice != settings.output.device_id)
        {
            if (settingsFull.output.ContainsDeviceID(OutputDevice))
            {
                if (toJson)
                    settings.output.device_id = OutputDevice;
                else
                    OutputDeviceValue.Value = settings.output.device_id;

                isChanged = true;
                Debug.Log("OutputDevice changed, writing to json: " + toJson);
            }
            else
            {
                OutputDeviceValue.Value = settings.output.device_id; // resetting to default device id
            }
        }
        if (OutputVolume != Mathf.RoundToInt(settings.output.volume))
        {
            if (toJson)
                settings.output.volume = OutputVolume;
            else
                OutputVolumeValue.Value = Mathf.RoundToInt(settings.output.volume);

            isChanged = true;
            Debug.Log("OutputVolume changed, writing to json: " + toJson);
        }
        // Listeners are told after a read from the settings, or when a write found nothing to
        // send. A write that changed something returns true and raises no event here.
        if (!toJson || !isChanged)
            OnSettingsRecieved(LastFullSettings);

        return isChanged;
    }
}
