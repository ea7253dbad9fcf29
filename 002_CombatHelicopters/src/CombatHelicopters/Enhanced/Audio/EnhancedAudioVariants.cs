/*
 * A serializable name paired with a list of audio clip variants, edited in the Unity inspector.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Audio
{
    [Serializable]
    public class EnhancedAudioVariants
    {
        public string Name;
        public List<AudioClip> Variants;
    }
}
