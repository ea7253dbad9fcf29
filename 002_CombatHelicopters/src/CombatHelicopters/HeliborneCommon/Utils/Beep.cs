/*
 * Holds a value and raises OnChanged with the new value whenever an assignment changes it, using
 * the type's default equality comparer. The constructor sets the starting value without raising
 * the event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

// ReSharper disable once CheckNamespace

namespace CombatHelicopters.HeliborneCommon.Utils
{
    public sealed class Beep<T> {
        private T _value;
        public event Action<T> OnChanged = a => { };
        public T Value
        {
            get => _value;
            set
            {
                // Assigning an equal value, such as the same int again, returns here, so listeners
                // are not notified.
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            
                _value = value;
                OnChanged?.Invoke(value);
            }
        }
        
        public Beep(in T value)
        {
            _value = value;
        }
    }
}
