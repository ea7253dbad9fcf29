/*
 * Plays a hit sound on the sibling AudioSource, taking the clip for a caliber from EnhancedAudio
 * and a volume picked between RandomVolumeScale.x and y, for example 0.6 to 0.7.
 */
using CombatHelicopters.Enhanced.Audio;
using JEM.Unity.Attribute;
using UnityEngine;

namespace CombatHelicopters.Behaviours.HeliPartsBehaviours
{
    [RequireComponent(typeof(AudioSource))]
    public sealed class EnhancedSoundWhenHit : MonoBehaviour
    {
        [JEMMinMaxRange(0f, 2f)]
        public Vector2 RandomVolumeScale = new Vector2(0.6f, 0.7f);

        /// <summary>
        /// Filled in Start, so PlayByCaliber must not run before Start.
        /// </summary>
        private AudioSource _audioPlayer;

        private void Start()
        {
            _audioPlayer = GetComponent<AudioSource>();
        }

        public void PlayByCaliber()
        {
            // A call with no caliber plays the sound for 7.62.
            var defaultCaliber = 7.62f;
            PlayByCaliber(in defaultCaliber);
        }

        public void PlayByCaliber(in float caliber)
        {
            _audioPlayer.PlayOneShot(EnhancedAudio.GetProperHitClip(in caliber),
                Random.Range(RandomVolumeScale.x, RandomVolumeScale.y));
        }
    }
}
