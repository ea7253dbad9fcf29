using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Audio
{
    public sealed partial class EnhancedAudio
    {
        /// <summary>
        /// A hit sound for the caliber: small (up to 10), medium (below 20) or cannon (20 and up);
        /// when that set is empty, any helicopter hit sound.
        /// </summary>
        [CanBeNull]
        public static AudioClip GetProperHitClip(in float caliber)
        {
            // Without an EnhancedAudio instance there are no clips, so callers must accept null.
            if (EnhancedAudio.Instance == null) return null;

            EnhancedAudioFragment fragment = null;
            if (caliber <= 10f) fragment = EnhancedAudio.Instance.HelicopterSmallCaliberHits;
            else if (caliber < 20f) fragment = EnhancedAudio.Instance.HelicopterMediumHits;
            else fragment = EnhancedAudio.Instance.HelicopterCannonHits;

            // A missing or empty caliber set falls back to the general hit set. If that is empty
            // too, GetRandomClip returns null.
            if (fragment == null || fragment.Count == 0)
                fragment = EnhancedAudio.Instance.HelicopterHitClips;

            return GetRandomClip(fragment);
        }

        [CanBeNull]
        public static AudioClip GetRandomFarExplosionClip()
        {
            if (EnhancedAudio.Instance == null) return null;

            return GetRandomClip(EnhancedAudio.Instance.FarExplosionClips);
        }

        [CanBeNull]
        private static AudioClip GetRandomClip([CanBeNull] EnhancedAudioFragment fragment)
        {
            if (fragment == null || fragment.Count == 0) return null;

            // The int overload of Random.Range excludes its maximum, so any index from 0 to Count
            // - 1 can be picked.
            return fragment[Random.Range(0, fragment.Count)];
        }
    }
}
