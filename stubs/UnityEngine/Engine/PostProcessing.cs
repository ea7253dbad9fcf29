// Stand-in for the Unity post-processing package: settings are held, no image effect runs.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
    }

    public sealed class BoolParameter : ParameterOverride<bool> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    public sealed class AmbientOcclusion : PostProcessEffectSettings { }
    public sealed class Vignette : PostProcessEffectSettings { }
    public sealed class Bloom : PostProcessEffectSettings { }
    public sealed class MotionBlur : PostProcessEffectSettings { }
    public sealed class ScreenSpaceReflections : PostProcessEffectSettings { }
    public sealed class ColorGrading : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (var s in settings)
                if (s is T t) return t;
            return null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        /// <summary>
        /// A new volume gets an empty profile here; in the package, sharedProfile is null until one
        /// is assigned.
        /// </summary>
        public PostProcessProfile sharedProfile { get; set; } = ScriptableObject.CreateInstance<PostProcessProfile>();
    }

    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low, Medium, High }
        public Quality quality = Quality.High;
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing }
        public Antialiasing antialiasingMode = Antialiasing.None;
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
    }
}
