/*
 * Shows the hotkey panel for push-to-talk or the sensitivity panel for voice activity, and hides
 * the other. The GUI passes the selected voice type as an int. OnEnable replays the last full
 * settings, if any, so the panels match them on opening.
 */
using Discord.Json;
using System.Collections.Generic;
using UnityEngine;

public class DiscordInputTypeGUI : MonoBehaviour
{
    [SerializeField]
    private GameObject HotkeyObject;
    [SerializeField]
    private GameObject SensitivityObject;
    private List<GameObject> AllObjects = new List<GameObject>();

    private void Awake()
    {
        // This list drives the show-one-hide-the-rest loop, so a new panel has to be added here.
        AllObjects.Add(HotkeyObject);
        AllObjects.Add(SensitivityObject);
    }

    private void OnEnable()
    {
        if (Singleton<DiscordSettings>.Instance.LastFullSettings != null)
            InputTypeChanged((int)Singleton<DiscordSettings>.Instance.LastFullSettings.mode.GetVoiceType());
    }

    // Called from GUI
    public void InputTypeChanged(int value)
    {
        GameObject toActivate = null;
        VoiceSettingsBase.VoiceSettingsMode.VoiceType type = (VoiceSettingsBase.VoiceSettingsMode.VoiceType)value;
        switch (type)
        {
            case VoiceSettingsBase.VoiceSettingsMode.VoiceType.PushToTalk:
                toActivate = HotkeyObject;
                break;
            case VoiceSettingsBase.VoiceSettingsMode.VoiceType.VoiceActivity:
                toActivate = SensitivityObject;
                break;
            // An unknown type leaves toActivate null, so every panel is hidden.
            default:
                Debug.LogWarning("Unknown voice type updated" + type);
                break;
        }
        foreach (GameObject obj in AllObjects)
        {
            obj.SetActiveWithTest(obj == toActivate);
        }
    }
}
