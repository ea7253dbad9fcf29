/*
 * Shows the voice shortcut from received voice settings as text, listening to
 * DiscordSettings.OnSettingsRecieved only while this component is enabled.
 */
using Discord.Json;
using UnityEngine;
using UnityEngine.UI;

public class DiscordHotkeyVisualizer : MonoBehaviour
{
    [SerializeField]
    private Text HotkeyText;

    private void OnEnable()
    {
        Singleton<DiscordSettings>.Instance.OnSettingsRecieved += SettingsRecieved;
    }

    private void OnDisable()
    {
        // Unsubscribes only if the singleton still exists.
        if (Singleton<DiscordSettings>.Exists())
            Singleton<DiscordSettings>.Instance.OnSettingsRecieved -= SettingsRecieved;
    }

    private void SettingsRecieved(VoiceSettingsGet settings)
    {
        UpdateText(settings.mode.shortcut);
    }

    private void UpdateText(VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo[] keys)
    {
        string text = string.Empty;
        // Joins key names with ' + ', e.g. keys Ctrl and M give 'Ctrl + M'; an empty array clears
        // the text.
        for (int i = 0, j = keys.Length; i < j; i++)
        {
            var key = keys[i];
            text += key.name;
            if (i < j - 1)
            {
                text += " + ";
            }
        }
        HotkeyText.text = text;
    }
}
