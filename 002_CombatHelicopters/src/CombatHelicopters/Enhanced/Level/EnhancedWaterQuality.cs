/*
 * Applies the water graphics settings to the Suimono and AQUAS water systems found in the loaded
 * scenes, in that order. The Suimono part sets transparency and reflection flags on the single
 * SuimonoModule. It then rewrites foam, shoreline, reflection resolution and tessellation values
 * on every SuimonoObject. The AQUAS part enables or resizes each AQUAS_Reflection according to the
 * reflection mode. Settings are read fresh on each call, so calling SetupQualityAll again after
 * they change re-applies them.
 */
using JEM.Unity.Extension;
using Suimono.Core;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Level
{
    public static class EnhancedWaterQuality
    {
        public static void SetupQualityAll()
        {
            SetupSuimono();
            SetupAquas();
        }
        
        #region SUIMONO

        private static void SetupSuimono()
        {
            SuimonoModule module = Object.FindObjectOfType<SuimonoModule>();
            // Without the module, no Suimono values change, including the per-object ones, but
            // AQUAS is still set up.
            if (module == null)
            {
                Debug.LogWarning("EnhancedWaterQuality: SuimonoModule is not found, settings won't be applied");
                return;
            }

            SuimonoObject[] objects = Object.FindObjectsOfType<SuimonoObject>();

            int shadowsQuality = CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.shadows_quality);
            CombatHelicopters.Client.GraphicsOption4 transparencyDistance = (Client.GraphicsOption4)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.water_transparency_distance);
            CombatHelicopters.Client.GraphicsOptionOffOn transparencyResolution = (Client.GraphicsOptionOffOn)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.water_transparency_resolution);
            CombatHelicopters.Client.GraphicsOption4 reflectionMode = (Client.GraphicsOption4)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.water_reflection_mode);
            CombatHelicopters.Client.GraphicsOptionOffOn tessellation = (Client.GraphicsOptionOffOn)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.water_tessellation);

            // Shadow quality 0 turns transparency off and skips the distance choice.
            if (shadowsQuality == 0)
            {
                module.enableTransparency = false;
            }
            else
            {
                switch (transparencyDistance)
                {
                    case Client.GraphicsOption4.Ultra:
                        module.enableTransparency = true;
                        module.transRenderDistance = 545;
                        break;
                        
                    case Client.GraphicsOption4.High:
                        module.enableTransparency = true;
                        module.transRenderDistance = 415;
                        break;
                        
                    case Client.GraphicsOption4.Normal:
                        module.enableTransparency = true;
                        module.transRenderDistance = 305;
                        break;
                        
                    case Client.GraphicsOption4.Low:
                        module.enableTransparency = true;
                        module.transRenderDistance = 165;
                        break;
                    default:
                        module.enableTransparency = true;
                        module.transRenderDistance = 165;
                        break;
                }
            }

            // Runs after the block above and sets enableTransparency again, so the resolution
            // setting decides its final value. The distance chosen above is kept either way.
            if (transparencyResolution == Client.GraphicsOptionOffOn.On)
            {
                module.enableTransparency = true;
                module.transResolution = 2;
            }
            else
            {
                module.enableTransparency = false;
            }

            // Only Low turns dynamic reflections off on the module. Any other value, including one
            // outside the enum, turns them on.
            if (reflectionMode == Client.GraphicsOption4.Low)
            {
                module.enableReflections = true;
                module.enableDynamicReflections = false;
            }
            else
            {
                module.enableReflections = true;
                module.enableDynamicReflections = true;
            }

            for (int i = 0; i < objects.Length; i++)
            {
                SuimonoObject so = objects[i];

                // Surfaces with typeIndex 0 have their surface renderer switched off and, below,
                // their heightProjection set to 0. Other types keep both.
                if (so.surfaceRenderer != null && so.typeIndex == 0)
                {
                    so.surfaceRenderer.SetActive(false);
                }

                if (so.scaleRenderer != null)
                {
                    so.scaleRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
                }

                so.enableFoam = false;
                so.oceanScale = 8f;
                so.shorelineHeight = 0;
                so.shorelineFreq = 0;
                so.shorelineSpeed = 0;
                so.shorelineNorm = 1f;
                so.heightFoamAmt = 0;
                so.hFoamHeight = 1;
                so.hFoamSpread = 0;

                if (so.typeIndex == 0)
                {
                    so.heightProjection = 0;
                }

                // The alpha is capped at 0.25, so a colour parsed without an alpha component,
                // which comes out fully opaque, ends up as 25% alpha foam.
                ColorUtility.TryParseHtmlString("#D4D0C6", out Color col);
                col.SetAlpha(Mathf.Clamp(col.a, 0, 0.25f));
                so.foamColor = col;

                // Lower quality maps to a larger reflectResolution number, from Ultra 2 to Low 5,
                // and unknown values are treated like Low.
                switch (reflectionMode)
                {
                    case Client.GraphicsOption4.Ultra:
                        so.reflectResolution = 2;
                        break;
                    case Client.GraphicsOption4.High:
                        so.reflectResolution = 3;
                        break;
                    case Client.GraphicsOption4.Normal:
                        so.reflectResolution = 4;
                        break;
                    case Client.GraphicsOption4.Low:
                        so.reflectResolution = 5;
                        break;
                    default:
                        so.reflectResolution = 5;
                        break;
                }

                so.enableReflections = true;
                so.enableDynamicReflections = false;

                so.reflectFallback = 1;

                // The final dynamic reflection flag follows the reflection mode: off for Low, on
                // for anything else.
                if (reflectionMode == CombatHelicopters.Client.GraphicsOption4.Low)
                {
                    so.enableDynamicReflections = false;
                }
                else
                {
                    so.enableDynamicReflections = true;
                }

                if (tessellation == Client.GraphicsOptionOffOn.On)
                {
                    so.enableTess = true;
                }
                else
                {
                    so.enableTess = false;
                }
            }
        }
        #endregion

        #region AQUAS
        private static void SetupAquas()
        {
            AQUAS_Reflection[] reflections = Object.FindObjectsOfType<AQUAS_Reflection>();
            if (reflections == null)
            {
                Debug.LogWarning("EnhancedWaterQuality: AQUAS_Reflection is not found, settings won't be applied");
                return;
            }

            foreach (var reflection in reflections)
            {
                // A null entry ends the whole loop, leaving any later reflections unchanged.
                if (reflection == null)
                {
                    Debug.LogWarning("EnhancedWaterQuality: AQUAS_Reflection is not found, settings won't be applied");
                    return;
                }

                CombatHelicopters.Client.GraphicsOption4 reflectionMode = (Client.GraphicsOption4)CombatHelicopters.Client.GameSettings.GetGraphicSetting(CombatHelicopters.Client.GraphicsSettingsGroup.water_reflection_mode);

                // The setting is read again for each reflection. Low disables it, Normal uses 512,
                // and High and Ultra both use 1024. Any other value leaves the reflection
                // untouched.
                if (reflectionMode == CombatHelicopters.Client.GraphicsOption4.Low)
                {
                    reflection.enabled = false;
                }
                else if (reflectionMode == CombatHelicopters.Client.GraphicsOption4.Normal)
                {
                    reflection.enabled = true;
                    reflection.m_TextureSize = 512;
                }
                else if (reflectionMode == CombatHelicopters.Client.GraphicsOption4.High)
                {
                    reflection.enabled = true;
                    reflection.m_TextureSize = 1024;
                } 
                else if (reflectionMode == CombatHelicopters.Client.GraphicsOption4.Ultra)
                {
                    reflection.enabled = true;
                    reflection.m_TextureSize = 1024;
                }
            }
        }
        #endregion
    }
}
