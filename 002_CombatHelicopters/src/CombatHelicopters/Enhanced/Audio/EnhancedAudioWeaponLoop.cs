/*
 * Serializable name with optional start, loop and end clips for one weapon's sound.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Audio
{
    [Serializable]
    public class EnhancedAudioWeaponLoop
    {
        public string Name;

        [CanBeNull]
        public AudioClip Start;

        [CanBeNull]
        public AudioClip Loop;

        [CanBeNull]
        public AudioClip End;
    }
}
