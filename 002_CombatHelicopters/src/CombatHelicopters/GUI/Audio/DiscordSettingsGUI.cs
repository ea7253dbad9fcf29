/*
 * Holds scene references to Discord voice controls (toggle lists and sliders) and exposes public
 * handlers that UI events can target. Toggle-list handlers take an int selection and slider
 * handlers take a float. Start destroys the component's GameObject, so the object is removed soon
 * after it first becomes active. Before that, OnEnable clears the dirty flag each time the object
 * is enabled.
 */
using CombatHelicopters.HUD;
using UnityEngine;

using UnityEngine.UI;
using CombatHelicopters.Photon;
using JEM.Unity.Common;

using Discord.Json;

namespace CombatHelicopters.GUI.Audio
{
    public class DiscordSettingsGUI : MonoBehaviour
    {
        [SerializeField]
        private ToggleList ToggleUseDiscord;

        [SerializeField]
        private ToggleList ToggleInputDevice;

        [SerializeField]
        private Slider InputVolumeSlider;

        [SerializeField]
        private ToggleList ToggleInputType;

        [SerializeField]
        private Slider InputSensitivitySlider;

        [SerializeField]
        private ToggleList ToggleOutputDevice;

        [SerializeField]
        private Slider OutputVolumeSlider;

        bool _settingsIsDirty;

        private void Start()
        {
            // Destroy takes effect at the end of the current frame, so OnEnable has already run by
            // the time the object goes away.
            Destroy(gameObject);
        }


        private void OnEnable()
        {
            _settingsIsDirty = false;
        }

        private void OnDisable()
        {
        }

        public void UseDiscordChanged(int value)
        {

        }

        

        public void InputTypeChanged(int value)
        {
            
        }

        public void InputDeviceChanged(int value)
        {
            
        }

        public void OutputDeviceChanged(int value)
        {

        }
        
        public void InputVolumeChanged(float value)
        {

        }

        public void InputSensitivityChanged(float value)
        {

        }

        public void OutputVolumeChanged(float value)
        {

        }
    }
}
