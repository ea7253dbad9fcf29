/*
 * Plays a UI click sound when the button on the same object is clicked. The sound is CustomClip
 * when it is set, otherwise the clip that ResolveAudioClip maps from Preset using the
 * EnhancedAudio singleton. Nothing plays when no clip can be found.
 */
#region

using CombatHelicopters.HUD;
using JEM.Unity.Common;
using JetBrains.Annotations;
using System;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace CombatHelicopters.Enhanced.Audio
{
    [RequireComponent(typeof(Button))]
    [DisallowMultipleComponent]
    public sealed class EnhancedAudioButton : MonoBehaviour
    {
        public EnhancedAudioButtonPreset Preset;

        [CanBeNull]
        public AudioClip CustomClip;

        public Button Button { get; private set; }

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Public and called from Awake. Each call adds another click listener, so calling it again
        /// makes every click play once more.
        /// </summary>
        public void Init()
        {
            Button = GetComponent<Button>();
            if (Button != null)
            {
                Button.onClick.AddListener(OnButtonClick);
            }
        }

        private void OnButtonClick()
        {
            // CustomClip takes priority, and Preset is used only when CustomClip is empty.
            AudioClip clip = CustomClip;
            if (clip == null)
            {
                clip = ResolveAudioClip(Preset);
            }

            if (clip != null)
            {
                EnhancedAudio.PlayUI(clip);
            }
        }

        [CanBeNull]
        public static AudioClip ResolveAudioClip(EnhancedAudioButtonPreset preset)
        {
            // Returns null when no EnhancedAudio instance exists. Undefined enum values throw
            // InvalidEnumArgumentException, and defined presets that the switch does not handle
            // throw ArgumentOutOfRangeException.
            if (!Enum.IsDefined(typeof(EnhancedAudioButtonPreset), preset))
            {
                throw new InvalidEnumArgumentException(nameof(preset), (int) preset,
                    typeof(EnhancedAudioButtonPreset));
            }

            if (JEMSingletonBehaviour<EnhancedAudio>.Instance == null)
            {
                return null;
            }

            EnhancedAudio enhancedAudio = JEMSingletonBehaviour<EnhancedAudio>.Instance;
            switch (preset)
            {
                case EnhancedAudioButtonPreset.Default:
                    return enhancedAudio.UIButtonClickDefault;
                case EnhancedAudioButtonPreset.PresetB:
                    return enhancedAudio.UIButtonClickB;
                case EnhancedAudioButtonPreset.PresetC:
                    return enhancedAudio.UIButtonClickC;
                case EnhancedAudioButtonPreset.PresetD:
                    return enhancedAudio.UIButtonClickD;
                case EnhancedAudioButtonPreset.PresetE:
                    return enhancedAudio.UIButtonClickE;
                case EnhancedAudioButtonPreset.StartA:
                    return enhancedAudio.UIButtonStartA;
                default:
                    throw new ArgumentOutOfRangeException(nameof(preset), preset, null);
            }
        }
    }
}
