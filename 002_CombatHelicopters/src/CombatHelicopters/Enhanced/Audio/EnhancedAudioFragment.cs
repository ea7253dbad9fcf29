/*
 * Asset that holds a list of audio clips, created from the Heliborne editor menu. It gives indexed
 * and counted access to the list and adds clips only when they are not null.
 */
#region

using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

namespace CombatHelicopters.Enhanced.Audio
{
    [CreateAssetMenu(
        fileName = "newAudioFragment",
        menuName = "Heliborne/Audio Fragment",
        order = -100)]
    public sealed class EnhancedAudioFragment : ScriptableObject
    {
        public List<AudioClip> Collection;

        /// <summary>
        /// Count throws when Collection is null; only Add creates the list.
        /// </summary>
        public Int32 Count => Collection.Count;

        public AudioClip this[in Int32 index] => Collection[index];

        /// <summary>
        /// A null clip is ignored, and the list is created on first use.
        /// </summary>
        public void Add([CanBeNull] in AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            if (Collection == null)
            {
                Collection = new List<AudioClip>();
            }

            Collection.Add(clip);
        }
    }
}
