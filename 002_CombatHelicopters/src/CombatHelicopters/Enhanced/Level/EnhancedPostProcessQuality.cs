/*
 * Switches the post-processing effects of a volume on or off from the game's graphics settings.
 * Awake caches each effect's settings from the volume's shared profile, and OnEnable applies the
 * current options. SetupQualityAll reapplies them to every active instance after the options
 * change. Because the shared profile is edited, the changes reach every volume that uses the same
 * profile asset.
 */
using Beebyte.Obfuscator;
using CombatHelicopters.Client;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using AmbientOcclusion = UnityEngine.Rendering.PostProcessing.AmbientOcclusion;
using Bloom = UnityEngine.Rendering.PostProcessing.Bloom;
using ColorGrading = UnityEngine.Rendering.PostProcessing.ColorGrading;
using MotionBlur = UnityEngine.Rendering.PostProcessing.MotionBlur;
using ScreenSpaceReflections = UnityEngine.Rendering.PostProcessing.ScreenSpaceReflections;

namespace CombatHelicopters.Enhanced.Level {
    [Skip, RequireComponent(typeof(PostProcessVolume))]
    public sealed class EnhancedPostProcessQuality : MonoBehaviour
    {
        public PostProcessVolume Volume { get; private set; }
        /// <summary>
        /// Looked up once from the shared profile; GetSetting gives null when the profile lacks
        /// that effect, which is why each assignment below checks for null.
        /// </summary>
        public AmbientOcclusion AmbientOcclusion { get; private set; }
        public Vignette Vignette { get; private set; }
        public Bloom Bloom { get; private set; }
        public MotionBlur MotionBlur { get; private set; }
        public ScreenSpaceReflections ScreenSpaceReflections { get; private set; }
        public ColorGrading ColorGrading { get; private set; }

        private void Awake()
        {
            Volume = GetComponent<PostProcessVolume>();
            AmbientOcclusion = Volume.sharedProfile.GetSetting<AmbientOcclusion>();
            Vignette = Volume.sharedProfile.GetSetting<Vignette>();
            Bloom = Volume.sharedProfile.GetSetting<Bloom>();
            MotionBlur = Volume.sharedProfile.GetSetting<MotionBlur>();
            ScreenSpaceReflections = Volume.sharedProfile.GetSetting<ScreenSpaceReflections>();
            ColorGrading = Volume.sharedProfile.GetSetting<ColorGrading>();
        }

        private void OnEnable()
        {
            SetupQuality();
        }

        public void SetupQuality()
        {
            var treesDrawingType = (GraphicsOptionOffOn)GameSettings.GetGraphicSetting(GraphicsSettingsGroup.trees_drawing_type);

            // A post setting counts as on when its stored value is 1 or more, and as off at 0.
            var ambientOccludeOption = GameSettings.GetGraphicSetting(GraphicsSettingsGroup.post_ao) >= 1;
            var vignetteOption =  GameSettings.GetGraphicSetting(GraphicsSettingsGroup.post_vignette) >= 1;
            var bloomOption = GameSettings.GetGraphicSetting(GraphicsSettingsGroup.post_bloom) >= 1;
            var motionBlurOption = GameSettings.GetGraphicSetting(GraphicsSettingsGroup.post_motionblur) >= 1;
            var screenSpaceReflectionsOption = GameSettings.GetGraphicSetting(GraphicsSettingsGroup.post_screenspacereflections) >= 1;

            if (AmbientOcclusion != null)
            {
                AmbientOcclusion.enabled.value = ambientOccludeOption;
            }

            if (Vignette != null)
            {
                Vignette.enabled.value = vignetteOption;
            }

            if (Bloom != null)
            {
                Bloom.enabled.value = bloomOption;
            }

            if (MotionBlur != null)
            {
                MotionBlur.enabled.value = motionBlurOption;
            }

            if (ScreenSpaceReflections != null)
            {
                // Reflections need their own setting and also a tree drawing type other than On.
                // Example: post_screenspacereflections set to 1 with trees On leaves reflections
                // disabled.
                ScreenSpaceReflections.enabled.value = screenSpaceReflectionsOption && treesDrawingType != GraphicsOptionOffOn.On;
            }
        }

        public static void SetupQualityAll()
        {
            // Only active instances are found, so disabled volumes pick up the options through
            // OnEnable when they are enabled again.
            foreach (EnhancedPostProcessQuality quality in FindObjectsOfType<EnhancedPostProcessQuality>())
            {
                quality.SetupQuality();
            }
        }
    }
}
