// Stand-in for the Unity engine (AnimationCurve, Keyframe, Animator, Animation): curves are evaluated for real; nothing is animated on screen.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] keys_ = new Keyframe[0];

        public Keyframe[] keys
        {
            get => (Keyframe[])keys_.Clone();
            set { keys_ = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(keys_, (a, b) => a.time.CompareTo(b.time)); }
        }

        public int length => keys_.Length;

        /// <summary>Clamped at the ends; cubic Hermite between keys, from each key's tangents.</summary>
        public float Evaluate(float time)
        {
            if (keys_.Length == 0) return 0f;
            if (time <= keys_[0].time) return keys_[0].value;
            var last = keys_[keys_.Length - 1];
            if (time >= last.time) return last.value;
            var i = 0;
            while (keys_[i + 1].time < time) i++;
            Keyframe a = keys_[i], b = keys_[i + 1];
            var dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            var t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        public float speed { get; set; } = 1f;
    }

    /// <summary>The legacy animation component: it keeps a state for each clip played; poses are not computed.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }

        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;

        // Only a state already known, or the own clip by its name, can play.
        public bool Play(string animation)
        {
            if (states.ContainsKey(animation ?? "")) return true;
            if (clip == null || clip.name != animation) return false;
            states[animation] = new AnimationState();
            return true;
        }

        public IEnumerator GetEnumerator() => states.Values.GetEnumerator();
    }

    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
    }

    /// <summary>An animator controller asset, as far as it is run here: a state's exit transition (the state that follows, after its seconds).</summary>
    public class RuntimeAnimatorController : Object
    {
        public readonly Dictionary<string, (string next, float seconds)> exits = new Dictionary<string, (string next, float seconds)>();
    }

    /// <summary>Parameters are held and the state asked for is kept; of the controller's state machine only its exit transitions run.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private int state;
        private string stateName;
        private float stateStart;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;

        public static int StringToHash(string name)
        {
            unchecked
            {
                var h = (int)2166136261;
                foreach (var ch in name) h = (h ^ ch) * 16777619;
                return h;
            }
        }

        public void Play(string stateName)
        {
            this.stateName = stateName;
            state = StringToHash(stateName);
            stateStart = Time.time;
        }

        public void Play(string stateName, int layer, float normalizedTime) => Play(stateName);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            while (stateName != null && runtimeAnimatorController != null && runtimeAnimatorController.exits.TryGetValue(stateName, out var exit)
                   && Time.time - stateStart >= exit.seconds)
            {
                stateStart += exit.seconds;
                stateName = exit.next;
                state = StringToHash(stateName);
            }
            return new AnimatorStateInfo { nameHash = state };
        }

        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => parameters[id] = value;
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(int id) => parameters.Remove(id);
    }
}
