/*
 * Holds the voice items for one radio command. GetClip returns one of the clips whose Language
 * equals the requested string exactly, chosen with the Random list extension.
 */
#region

using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;

#endregion

namespace CombatHelicopters.Enhanced.Audio
{
    internal class EnhancedAudioRadioCommandVariants
    {
        private readonly List<EnhancedAudioVoiceItem> _relatedAudio = new List<EnhancedAudioVoiceItem>();

        public AudioClip GetClip(string language)
        {
            List<EnhancedAudioVoiceItem> matches = _relatedAudio.FindAll(rc => rc.Language == language);

            // If no clip matches the language, null is returned.
            if (matches.Count == 0)
                return null;

            return matches.Random().Clip;
        }

        /// <summary>
        /// The stored item uses assignment as its language key, so GetClip matches on that string.
        /// </summary>
        public void AddClip(AudioClip loadedClip, string assignment, string variant)
        {
            _relatedAudio.Add(new EnhancedAudioVoiceItem(assignment, loadedClip));
        }
    }
}
