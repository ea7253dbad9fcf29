/*
 * Shows either the hotkey panel or the sensitivity panel, depending on the voice input type. Awake
 * gathers both serialized panels into one list. OnEnable reads the last full settings from the
 * DiscordSettings singleton and, if there are any, passes the stored voice type to
 * InputTypeChanged. UI events can also call InputTypeChanged with an integer option index. The
 * panel that matches the type is activated and the other is deactivated.
 */
using System.Collections.Generic;

using Discord.Json;

using JEM.Unity.Common;

using UnityEngine;


namespace CombatHelicopters.GUI.Audio
{
    public class DiscordInputTypeGUI : MonoBehaviour
    {
        [SerializeField] 
        private GameObject HotkeyObject;

        [SerializeField] 
        private GameObject SensitivityObject;

        private List<GameObject> AllObjects = new List<GameObject>();

        void Awake()
        {
            this.AllObjects.Add(HotkeyObject);
            this.AllObjects.Add(SensitivityObject);
        }

        private void OnEnable()
        {
            var fullSettings = JEMSingletonBehaviour<DiscordSettings>.Instance.LastFullSettings;

            if (fullSettings != null)
            {
                this.InputTypeChanged((int) fullSettings.mode.GetVoiceType());
            }
        }

        public void InputTypeChanged(int value)
        {
            GameObject visibleObject = null;

            // The int is cast straight to the enum, so UI option indices must match the enum's
            // numeric values.
            var voiceMode = (VoiceSettingsBase.VoiceSettingsMode.VoiceType) value;

            switch (voiceMode)
            {
                case VoiceSettingsBase.VoiceSettingsMode.VoiceType.PushToTalk:
                {
                    visibleObject = this.HotkeyObject;
                    break;
                }
                case VoiceSettingsBase.VoiceSettingsMode.VoiceType.VoiceActivity:
                {
                    visibleObject = this.SensitivityObject;
                    break;
                }
                // For any other value visibleObject stays null, so the loop below hides both
                // panels.
                default:
                {
                    Debug.LogWarning("Unknown voice type updated" + voiceMode);
                    break;
                }
            }

            for (var i = 0; i < this.AllObjects.Count; i++)
            {
                var currObject = this.AllObjects[i];

                currObject.SetActive(currObject == visibleObject);
            }
        }
    }
}
