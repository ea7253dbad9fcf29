// Stand-in for the Unity engine (audio): sources hold their state and time runs on the frame loop's clock; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public class AudioClip : Object
    {
        public float length { get; set; }
        public bool LoadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        private readonly Dictionary<AudioSourceCurveType, AnimationCurve> curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        private bool playing;
        private float startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public float spread { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        private float elapsed => (Time.time - startTime) * Mathf.Abs(pitch);

        public bool isPlaying => playing && (loop || clip == null || elapsed < clip.length);

        public void Play() { playing = true; startTime = Time.time; }
        /// <summary>The clips PlayOneShot was given, oldest first.</summary>
        public List<AudioClip> oneShotClips { get; } = new List<AudioClip>();

        public void PlayOneShot(AudioClip c) => oneShotClips.Add(c);
        public void PlayOneShot(AudioClip c, float volumeScale) => oneShotClips.Add(c);
        public void Stop() => playing = false;
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => curves[type] = curve;
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => curves.TryGetValue(type, out var c) ? c : null;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public class AudioEchoFilter : Behaviour { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        /// <summary>
        /// This always returns true and stores any name, while Unity returns false for a parameter
        /// the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
    }

    public class AudioMixerGroup : Object { }
}
