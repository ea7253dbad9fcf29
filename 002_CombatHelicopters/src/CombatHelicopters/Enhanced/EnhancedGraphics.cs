/*
 * Turns the saved graphics options into Unity quality settings in one pass. ApplyGraphicSettings
 * resets the quality level and lets the terrain, water, camera and post-process helpers apply
 * their own options. It then maps shadows, shadow distance, detail distance, texture resolution,
 * shader quality and vsync from enum values to fixed engine values. OnGraphicsApplied is raised
 * once everything is set. Each option is read from GameSettings as an integer and cast to its
 * enum, so values outside the named members fall into the default branches.
 */
using System;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Level;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced
{
    public static class EnhancedGraphics
    {
        /// <summary>
        /// Raised at the very end of ApplyGraphicSettings, after every setting below is in place.
        /// </summary>
        public static event Action OnGraphicsApplied;

        public static void ApplyGraphicSettings()
        {
            // Switching quality level overwrites the QualitySettings values, so it comes before they are set below.
            QualitySettings.SetQualityLevel(0);

            EnhancedTerrainQuality.SetupQualityAll();
            EnhancedWaterQuality.SetupQualityAll();
            EnhancedCameraQuality.SetupQualityAll();
            EnhancedPostProcessQuality.SetupQualityAll();

            var shadowsQuality = (GraphicsOptionOff5) GameSettings.GetGraphicSetting(GraphicsSettingsGroup.shadows_quality);
            // From Ultra down to Low, pixel lights step 8, 4, 2, 0, cascades step 4, 4, 2, 1, and
            // the shadow resolution falls; Low also limits shadows to hard ones.
            switch (shadowsQuality)
            {
                case GraphicsOptionOff5.Ultra:
                    QualitySettings.pixelLightCount = 8;
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowmaskMode = ShadowmaskMode.DistanceShadowmask;
                    break;

                case GraphicsOptionOff5.High:
                    QualitySettings.pixelLightCount = 4;
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowmaskMode = ShadowmaskMode.DistanceShadowmask;
                    break;

                case GraphicsOptionOff5.Normal:
                    QualitySettings.pixelLightCount = 2;
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.Medium;
                    QualitySettings.shadowCascades = 2;
                    QualitySettings.shadowmaskMode = ShadowmaskMode.Shadowmask;
                    break;

                case GraphicsOptionOff5.Low:
                    QualitySettings.pixelLightCount = 0;
                    QualitySettings.shadows = ShadowQuality.HardOnly;
                    QualitySettings.shadowResolution = ShadowResolution.Low;
                    QualitySettings.shadowCascades = 1;
                    QualitySettings.shadowmaskMode = ShadowmaskMode.Shadowmask;
                    break;

                case GraphicsOptionOff5.Off:
                // Off and any unknown value only disable shadows and per-pixel lights, leaving
                // resolution, cascades and shadowmask mode as quality level 0 set them.
                default:
                    QualitySettings.pixelLightCount = 0;
                    QualitySettings.shadows = ShadowQuality.Disable;
                    break;
            }

            // Set for every shadow option, including Off.
            QualitySettings.shadowProjection = ShadowProjection.CloseFit;

            var shadowDistance = (GraphicsOption4) GameSettings.GetGraphicSetting(GraphicsSettingsGroup.shadows_distance);
            // Shadow distances are 800, 450 and 350, and 150 for Low or any other value.
            switch (shadowDistance)
            {
                case GraphicsOption4.Ultra:
                    QualitySettings.shadowDistance = 800;
                    break;

                case GraphicsOption4.High:
                    QualitySettings.shadowDistance = 450;
                    break;

                case GraphicsOption4.Normal:
                    QualitySettings.shadowDistance = 350;
                    break;

                case GraphicsOption4.Low:
                default:
                    QualitySettings.shadowDistance = 150;
                    break;
            }

            var detailsDistance = (GraphicsOption4) GameSettings.GetGraphicSetting(GraphicsSettingsGroup.details_distance);
            // lodBias scales the distances at which LOD levels switch, so Ultra's 2.15 keeps
            // detailed meshes about twice as far out as Normal's 1.0.
            switch (detailsDistance)
            {
                case GraphicsOption4.Ultra:
                    QualitySettings.lodBias = 2.15f;
                    break;

                case GraphicsOption4.High:
                    QualitySettings.lodBias = 1.50f;
                    break;

                case GraphicsOption4.Normal:
                    QualitySettings.lodBias = 1.00f;
                    break;

                case GraphicsOption4.Low:
                default:
                    QualitySettings.lodBias = 0.75f;
                    break;
            }

            var texturesResolution = (GraphicsOption4) GameSettings.GetGraphicSetting(GraphicsSettingsGroup.textures_resolution);
            // masterTextureLimit skips that many top mip levels, halving resolution each step: a
            // 2048 texture shows at 2048 on Ultra, 1024 on High, 512 on Normal and 256 on Low.
            switch (texturesResolution)
            {
                case GraphicsOption4.Ultra:
                    QualitySettings.masterTextureLimit = 0;
                    break;

                case GraphicsOption4.High:
                    QualitySettings.masterTextureLimit = 1;
                    break;

                case GraphicsOption4.Normal:
                    QualitySettings.masterTextureLimit = 2;
                    break;

                case GraphicsOption4.Low:
                default:
                    QualitySettings.masterTextureLimit = 3;
                    break;
            }

            var shaderQuality = (GraphicsOption4) GameSettings.GetGraphicSetting(GraphicsSettingsGroup.shader_quality);
            // Shaders skip subshaders whose LOD is above Shader.globalMaximumLOD, so lower
            // settings fall back to cheaper subshaders.
            switch (shaderQuality)
            {
                case GraphicsOption4.Ultra:
                    Shader.globalMaximumLOD = 600;
                    break;

                case GraphicsOption4.High:
                    Shader.globalMaximumLOD = 300;
                    break;

                case GraphicsOption4.Normal:
                    Shader.globalMaximumLOD = 250;
                    break;

                case GraphicsOption4.Low:
                default:
                    Shader.globalMaximumLOD = 200;
                    break;
            }

            EnhancedShaderLOD.RefreshAll();

            var vSync = (GraphicsOptionOffOn) GameSettings.GetGraphicSetting(GraphicsSettingsGroup.vsync);
            // Equivalent to vSync == On; every other value, including out-of-range ones, turns
            // vsync off.
            if (vSync != GraphicsOptionOffOn.Off && vSync == GraphicsOptionOffOn.On)
                QualitySettings.vSyncCount = 1;
            else
                QualitySettings.vSyncCount = 0;

            // The scene at build index 0 is capped at 165 frames per second, and any other scene
            // uses -1, the platform default. Unity ignores this cap while vSyncCount is non-zero.
            Application.targetFrameRate = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 0
                ? 165
                : -1;

            OnGraphicsApplied?.Invoke();
        }
    }
}
