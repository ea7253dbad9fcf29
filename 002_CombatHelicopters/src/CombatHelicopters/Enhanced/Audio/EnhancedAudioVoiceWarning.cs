/*
 * Holds localized clips for one voice warning code and looks them up by language. The lookup goes
 * first to the requested language, then to a fallback language, which by default is the lowercased
 * English default. GetClip throws instead of returning null when neither language has a clip.
 * AddClip rejects null clips and null languages.
 */
#region

using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

#endregion

namespace CombatHelicopters.Enhanced.Audio
{
    internal class EnhancedAudioVoiceWarning
    {
        [NotNull] private string Code { get; }

        private readonly List<EnhancedAudioVoiceItem> _localizedClips =
            new List<EnhancedAudioVoiceItem>();

        public EnhancedAudioVoiceWarning([NotNull] in string code)
        {
            Code = code ?? throw new ArgumentNullException(nameof(code));
        }

        [CanBeNull]
        private AudioClip InternalGetClip([NotNull] in String language)
        {
            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }

            UInt32 count = (UInt32) _localizedClips.Count;
            for (UInt32 i = 0U; i < count; i++)
            {
                EnhancedAudioVoiceItem item = _localizedClips[(Int32) i];
                if (item.Language == language)
                {
                    return item.Clip;
                }
            }

            return null;
        }

        [NotNull]
        public AudioClip GetClip([NotNull] in String language)
        {
            // The fallback is lowercased, so clips must be stored under lowercase language keys
            // for the fallback to find them.
            String fallbackLanguage = CombatHelicopters.HUD.Localization.DefaultEnglish.ToLower();
            return GetClip(in language, in fallbackLanguage);
        }

        [NotNull]
        public AudioClip GetClip([NotNull] in String language, [NotNull] in String fallbackLanguage)
        {
            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }

            if (fallbackLanguage == null)
            {
                throw new ArgumentNullException(nameof(fallbackLanguage));
            }

            AudioClip clip = InternalGetClip(in language);
            if (clip == null)
            {
                clip = InternalGetClip(in fallbackLanguage);
            }

            // The exception message names the code and both languages, for example the requested
            // language and the English fallback.
            if (clip == null)
            {
                throw new NullReferenceException("Unable to get audio clip at code " + Code +
                                                 " for language " + language + " nor the " +
                                                 fallbackLanguage + ".");
            }

            return clip;
        }

        public void AddClip([NotNull] in String language, [NotNull] in AudioClip loadedClip)
        {
            if (loadedClip == null)
            {
                throw new ArgumentNullException(nameof(loadedClip));
            }

            if (language == null)
            {
                throw new ArgumentNullException(nameof(language));
            }

            _localizedClips.Add(new EnhancedAudioVoiceItem(language, loadedClip));
        }
    }
}
