/*
 * Immutable pair of a language key and an audio clip, used by the voice and radio lookups; a null
 * language throws ArgumentNullException.
 */
#region

using JetBrains.Annotations;
using System;
using UnityEngine;

#endregion

namespace CombatHelicopters.Enhanced.Audio
{
    internal readonly struct EnhancedAudioVoiceItem
    {
        [NotNull] public string Language { get; }

        [NotNull] public AudioClip Clip { get; }

        public EnhancedAudioVoiceItem([NotNull] in string language, in AudioClip clip)
        {
            Language = language ?? throw new ArgumentNullException(nameof(language));
            Clip = clip;
        }
    }
}
