/*
 * Keeps persisted Discord voice preferences and reconciles them with voice settings objects.
 * OnAwake creates each preference value with its key and default, so the getters work only after
 * this singleton has awoken. ConvertData compares each preference with the settings object and,
 * depending on direction, either writes the preference into the settings or saves the settings
 * value into the preference. UpdateDataFromSettings reads and SetDataToSettings writes;
 * OnSettingsRecieved fires with the last full settings after a read, or after a write that found
 * nothing to change.
 */
using System;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;
using Discord.Json;

public sealed class DiscordSettings : JEMSingletonBehaviour<DiscordSettings>
{
    #region Settings
    public PlayerPrefsIntValue UseDiscordValue;

    public PlayerPrefsIntValue InputTypeValue;
    public PlayerPrefsStringValue InputDeviceValue;
    public PlayerPrefsIntValue InputVolumeValue;
    public PlayerPrefsIntValue InputSensitiivtyValue;

    public PlayerPrefsStringValue OutputDeviceValue;
    public PlayerPrefsIntValue OutputVolumeValue;
    #endregion

    #region Getters
    /// <summary>
    /// Stored as an int; any nonzero value counts as enabled.
    /// </summary>
    public bool UseDiscord => UseDiscordValue != 0;

    /// <summary>
    /// The stored int is cast straight to the VoiceType enum, so it must hold a value of that enum.
    /// </summary>
    public Discord.Json.VoiceSettingsBase.VoiceSettingsMode.VoiceType InputType => (Discord.Json.VoiceSettingsBase.VoiceSettingsMode.VoiceType)(int)InputTypeValue;
    public int VoiceTypesCount => 2;

    public static string DefaultDeviceID = "default";
    public string InputDevice => InputDeviceValue;
    public int InputVolume => InputVolumeValue;
    public int InputSensitiivty => InputSensitiivtyValue;


    public string OutputDevice => OutputDeviceValue;
    public int OutputVolume => OutputVolumeValue;
    #endregion

    public VoiceSettingsGet LastFullSettings { get; private set; } = null;

    protected override void OnAwake()
    {
        // Discord use defaults to off (0), volumes to 100 and input sensitivity to -60.
        UseDiscordValue = new PlayerPrefsIntValue("Settings.Discord.UseDiscord", 0);

        InputTypeValue = new("Settings.Discord.InputType", 0);
        InputDeviceValue = new("Settings.Discord.InputDevice", DefaultDeviceID);
        InputVolumeValue = new("Settings.Discord.InputVolume", 100);
        InputSensitiivtyValue = new("Settings.Discord.InputSensitivity", -60);

        OutputDeviceValue = new("Settings.Discord.OutputDevice", DefaultDeviceID);
        OutputVolumeValue = new("Settings.Discord.OutputVolume", 100);
    }

    /// <summary>
    /// Initialized to an empty lambda so it can be invoked without a null check.
    /// </summary>
    public event System.Action<VoiceSettingsGet> OnSettingsRecieved = (a) => { };

    // Concerts both From Json data & to
    private bool ConvertData(VoiceSettingsSet settings, VoiceSettingsGet settingsFull, bool toJson)
    {
        // Set before any comparison, so LastFullSettings holds the settings from the latest call
        // in either direction.
        LastFullSettings = settingsFull;

        bool anythingChanged = false;

        // Input type
        if (InputType != settings.mode.GetVoiceType())
        {
            // With toJson the stored preference overwrites the settings object; otherwise the
            // settings value is saved into the preference. Each block below follows this pattern.
            if (toJson) settings.mode.SetVoiceType(InputType);
            else InputTypeValue.Value = (int)settings.mode.GetVoiceType();

            anythingChanged = true;
            Debug.Log("VoiceType changed, writing to json: " + toJson);
        }

        // Input device
        if (InputDevice != settings.input.device_id)
        {
            // Если в опцию выбранного впервый ример, вписали просто выбранное устройство, чтобы не сейвить в плеерпрефсы
            if (settingsFull.input.ContainsDeviceID(InputDevice))
            {
                if (toJson) settings.input.device_id = InputDevice;
                else InputDeviceValue.Value = settings.input.device_id;

                anythingChanged = true;
                Debug.Log("InputDevice changed, writing to json: " + toJson);
            }
            else
            {
                // When the stored device is not in the full device list, the preference takes the
                // settings' device in both directions, and anythingChanged stays false.
                InputDeviceValue.Value = settings.input.device_id;
            }
        }

        // Input volume
        if (InputVolume != Mathf.RoundToInt(settings.input.volume))
        {
            // Volumes are compared after rounding the settings float, so for example 99.6 rounds
            // to 100, matches a stored 100 and is not counted as a change.
            if (toJson) settings.input.volume = InputVolume;
            else InputVolumeValue.Value = Mathf.RoundToInt(settings.input.volume);

            anythingChanged = true;
            Debug.Log("InputVolume changed, writing to json: " + toJson);
        }


        // Threshold
        if (InputSensitiivty != Mathf.RoundToInt(settings.mode.threshold))
        {
            // The threshold uses the same rounding; for example -60.4 rounds to -60 and matches
            // the default.
            if (toJson) settings.mode.threshold = InputSensitiivty;
            else InputSensitiivtyValue.Value = Mathf.RoundToInt(settings.mode.threshold);

            anythingChanged = true;
            Debug.Log("InputSensitiivty changed, writing to json: " + toJson);
        }



        // Out device
        if (OutputDevice != settings.output.device_id)
        {
            // Если в опцию выбранного впервый ример, вписали просто выбранное устройство, чтобы не сейвить в плеерпрефсы
            if (settingsFull.output.ContainsDeviceID(OutputDevice))
            {
                if (toJson) settings.output.device_id = OutputDevice;
                else OutputDeviceValue.Value = settings.output.device_id;

                anythingChanged = true;
                Debug.Log("OutputDevice changed, writing to json: " + toJson);
            }
            else
            {
                // Same fallback as for the input device: an unlisted stored device is replaced by
                // the settings' device.
                OutputDeviceValue.Value = settings.output.device_id;
            }
        }

        // Out volume 
        if (OutputVolume != Mathf.RoundToInt(settings.output.volume))
        {
            if (toJson) settings.output.volume = OutputVolume;
            else OutputVolumeValue.Value = Mathf.RoundToInt(settings.output.volume);

            anythingChanged = true;
            Debug.Log("OutputVolume changed, writing to json: " + toJson);
        }



        // The event fires on every read; on a write it fires only when nothing changed, so a write
        // that changed something raises no event.
        if (!toJson || !anythingChanged) OnSettingsRecieved(LastFullSettings);

        // True when at least one compared setting differed and was copied; device fallbacks do not
        // count.
        return anythingChanged;
    }

    /// <summary>
    /// Read direction: settings values are saved into the preferences. The next line is the write
    /// direction.
    /// </summary>
    public bool UpdateDataFromSettings(VoiceSettingsSet settings, VoiceSettingsGet settingsFull) => ConvertData(settings, settingsFull, false);
    public bool SetDataToSettings(VoiceSettingsSet settings, VoiceSettingsGet settingsFull) => ConvertData(settings, settingsFull, true);
}
