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
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] keys_;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])keys_.Clone();
            set { keys_ = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(keys_, (a, b) => a.time.CompareTo(b.time)); }
        }

        public int length => keys_.Length;
        public Keyframe this[int index] => keys_[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            var s = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
        }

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
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public bool enabled { get; set; }
        public float weight { get; set; }
    }

    /// <summary>The legacy animation component: it keeps which clip plays; poses are not computed.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        private AnimationState playing;

        public AnimationClip clip { get; set; }
        public bool isPlaying => playing != null;

        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;

        public void AddClip(AnimationClip c, string newName) => states[newName] = new AnimationState { name = newName, clip = c };

        public bool Play() => clip != null ? Play(clip.name) : false;

        public bool Play(string animation)
        {
            if (!states.TryGetValue(animation ?? "", out var s))
            {
                if (clip == null || clip.name != animation) return false;
                AddClip(clip, animation);
                s = states[animation];
            }
            playing = s;
            s.enabled = true;
            s.time = 0f;
            return true;
        }

        public void Stop() { if (playing != null) playing.enabled = false; playing = null; }
        public bool IsPlaying(string name) => playing != null && playing.name == name;
        public IEnumerator GetEnumerator() => states.Values.GetEnumerator();
    }

    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
    }

    /// <summary>Parameters are held and the state asked for is kept; no state machine runs.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private int state;

        public float speed { get; set; } = 1f;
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

        public void Play(string stateName) => state = StringToHash(stateName);
        public void Play(string stateName, int layer) => Play(stateName);
        public void Play(string stateName, int layer, float normalizedTime) => Play(stateName);
        public void Play(int stateNameHash) => state = stateNameHash;
        public void Play(int stateNameHash, int layer) => Play(stateNameHash);
        public void Play(int stateNameHash, int layer, float normalizedTime) => Play(stateNameHash);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { nameHash = state };

        private T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => parameters.Remove(StringToHash(name));
        public void ResetTrigger(int id) => parameters.Remove(id);
    }
}
