/*
 * Binds toggles and sliders to the voice values held by the DiscordSettings singleton. On enable
 * it subscribes to OnSettingsRecieved and fills the controls from the last full settings. Each UI
 * callback writes into the settings and sets a dirty flag. On disable, a dirty flag leads to one
 * DiscordManager.VoiceSettingsChanged call, and the handler is unsubscribed if the singleton still
 * exists.
 */
using Discord.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Responsible for setting Discord voice chat settings
/// </summary>
public class DiscordSettingsGUI : MonoBehaviour
{
    #region private serialized fields
    [SerializeField]
    ToggleList ToggleUseDiscord;
    [SerializeField]
    ToggleList ToggleInputDevice;
    [SerializeField]
    Slider InputVolumeSlider;
    [SerializeField]
    ToggleList ToggleInputType;
    [SerializeField]
    Slider InputSensitivitySlider;
    [SerializeField]
    ToggleList ToggleOutputDevice;
    [SerializeField]
    Slider OutputVolumeSlider;
    #endregion

    #region private fields
    /// <summary>
    /// Cleared on enable and set by the handlers, so OnDisable reports all changes from one opening
    /// of the panel in a single call.
    /// </summary>
    bool SettingsIsDirty;
    #endregion


    DiscordSettings Settings { get { return Singleton<DiscordSettings>.Instance; } }

    void Start()
    {
        // Start follows the first OnEnable, so the handler is already subscribed here. Destroying
        // the object runs OnDisable, which removes it.
        if (!Singleton<DiscordManager>.Instance.UseDiscord)
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        SettingsIsDirty = false;
        Singleton<DiscordSettings>.Instance.OnSettingsRecieved += SettingsRecieved;
        // Fills the controls at once from the cached snapshot. A null snapshot falls back to the
        // default device entries.
        SettingsRecieved(Singleton<DiscordSettings>.Instance.LastFullSettings);
    }
    void OnDisable()
    {
        if (SettingsIsDirty)
        {
            Singleton<DiscordManager>.Instance.VoiceSettingsChanged();
        }
        // The singleton is checked first, so the handler is removed only if it still exists.
        if (Singleton<DiscordSettings>.Exists(false))
        {
            Singleton<DiscordSettings>.Instance.OnSettingsRecieved -= SettingsRecieved;
        }
    }


    /// <summary>
    /// Called on ToggleUseDiscord.OnValueChangedDelegate
    /// </summary>
    /// <param name="value"></param>
    public void UseDiscordChanged(int value)
    {
        // Repeating the current choice does nothing, so the Discord client is started or stopped
        // only on a real change, according to UseDiscord after the write.
        if (Settings.UseDiscordValue != value)
        {
            Settings.UseDiscordValue.Value = value;
            SettingsIsDirty = true;
            if (Settings.UseDiscord)
            {
                Singleton<DiscordManager>.Instance.StartClientIfNeeded(true);
            }
            else
            {
                Singleton<DiscordManager>.Instance.StopClient();
            }
        }
    }


    /// <summary>
    /// Called on ToggleInputType.OnValueChangedDelegate
    /// </summary>
    /// <param name="value"></param>
    public void InputTypeChanged(int value)
    {
        // This handler has no equality check, so every call marks the settings dirty.
        Settings.InputTypeValue.Value = value;
        SettingsIsDirty = true;
    }
    /// <summary>
    /// Called on ToggleInputDevice.OnValueChangedDelegate
    /// </summary>
    /// <param name="value"></param>
    public void InputDeviceChanged(int value)
    {
        // Without a full settings snapshot there is no device list, and the selection is ignored
        // without logging.
        if (Singleton<DiscordSettings>.Instance.LastFullSettings != null)
        {
            VoiceSettingsBase.VoiceSettingsIO.Device[] InputAvailableDevices = Singleton<DiscordSettings>.Instance.LastFullSettings.input.available_devices;
            // The toggle index picks an entry of available_devices, and that entry's id is stored.
            // Out-of-range indices are logged and change nothing.
            if (0 <= value && value < InputAvailableDevices.Length)
            {
                string deviceID = InputAvailableDevices[value].id;
                Settings.InputDeviceValue.Value = deviceID;
                SettingsIsDirty = true;
            }
            else
            {
                Debug.LogError("DiscordSettingsGUI: Wrong input device index: " + value);
            }
        }
    }
    /// <summary>
    /// Called on InputVolumeSlider.onValueChanged
    /// </summary>
    /// <param name="value"></param>
    public void InputVolumeChanged(float value)
    {
        // Rounded to a whole number, so 49.6 becomes 50. Drags that stay on the same integer
        // neither write nor dirty the settings.
        int intValue = Mathf.RoundToInt(value);
        if (intValue != Settings.InputVolume)
        {
            Settings.InputVolumeValue.Value = intValue;
            SettingsIsDirty = true;
        }
    }
    /// <summary>
    /// Called on InputSensitivitySlider.onValueChanged
    /// </summary>
    /// <param name="value"></param>
    public void InputSensitivityChanged(float value)
    {
        int intValue = Mathf.RoundToInt(value);
        // Uses the same rounding and change test as the volume handlers.
        if (intValue != Settings.InputSensitiivty)
        {
            Settings.InputSensitiivtyValue.Value = intValue;
            SettingsIsDirty = true;
        }
    }


    /// <summary>
    /// Called on ToggleOutputDevice.OnValueChangedDelegate
    /// </summary>
    /// <param name="value"></param>
    public void OutputDeviceChanged(int value)
    {
        if (Singleton<DiscordSettings>.Instance.LastFullSettings != null)
        {
            // Mirrors InputDeviceChanged, but for the output device list.
            VoiceSettingsBase.VoiceSettingsIO.Device[] outputAvailableDevices = Singleton<DiscordSettings>.Instance.LastFullSettings.output.available_devices;
            if (0 <= value && value < outputAvailableDevices.Length)
            {
                string deviceID = outputAvailableDevices[value].id;
                Settings.OutputDeviceValue.Value = deviceID;
                SettingsIsDirty = true;
            }
            else
            {
                Debug.LogError("DiscordSettingsGUI: Wrong output device index: " + value);
            }
        }
    }
    /// <summary>
    /// Called on OutputVolumeSlider.onValueChanged
    /// </summary>
    /// <param name="value"></param>
    public void OutputVolumeChanged(float value)
    {
        int intValue = Mathf.RoundToInt(value);
        if (intValue != Settings.OutputVolume)
        {
            Settings.OutputVolumeValue.Value = intValue;
            SettingsIsDirty = true;
        }
    }


    /// <summary>
    /// Runs on enable and on every OnSettingsRecieved event. Device names and current device
    /// positions come from the argument, while the other controls read the stored Settings.
    /// </summary>
    void SettingsRecieved(VoiceSettingsGet settings)
    {
        if (settings != null)
        {
            ToggleUseDiscord.SetValue(Settings.UseDiscordValue, false);
            var inputDevicesList = settings.input.GetDeviceNames();
            ToggleInputDevice.SetCustomTexts(inputDevicesList);
            int inputDeviceNumber = settings.input.GetCurrentDeviceID();
            ToggleInputDevice.SetValue(inputDeviceNumber, false);
            ToggleInputType.SetValue(Settings.InputTypeValue, false);
            // Passes the highest zero-based type index, for example 2 when there are 3 voice
            // types.
            ToggleInputType.SetLastValue(Settings.VoiceTypesCount - 1);
            // Setting a slider value can raise onValueChanged, but the handler compares against
            // this same stored value, so it normally does not mark the settings dirty.
            InputVolumeSlider.value = Settings.InputVolume;
            InputSensitivitySlider.value = Settings.InputSensitiivty;

            var outputDevicesList = settings.output.GetDeviceNames();
            ToggleOutputDevice.SetCustomTexts(outputDevicesList);
            int outputDeviceNumber = settings.output.GetCurrentDeviceID();
            ToggleOutputDevice.SetValue(outputDeviceNumber, false);
            OutputVolumeSlider.value = Settings.OutputVolume;
        }
        else
        {
            // With no settings, each device toggle offers only a default entry, and the other
            // controls keep their state.
            ToggleInputDevice.SetCustomTexts(new System.Collections.Generic.List<string>() { "default" });
            ToggleOutputDevice.SetCustomTexts(new System.Collections.Generic.List<string>() { "default" });
        }
    }
}
