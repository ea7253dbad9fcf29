/*
 * Enables optional detail objects and renderer shadows only when the global shader maximum LOD
 * reaches the chosen Level. It lowers them otherwise: objects are deactivated and shadows forced
 * off. On the first pass each option saves its renderer's shadow mode so a later pass can restore
 * it. OnEnable refreshes one instance, and RefreshAll refreshes every instance found in loaded
 * scenes.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace CombatHelicopters.Enhanced.Common
{
    public sealed class EnhancedShaderLOD : MonoBehaviour
    {
        public EnhancedShaderLODLevel Level = EnhancedShaderLODLevel.BumpedSpecular;
        public EnhancedShaderLODOption[] Options;

        private void OnEnable() => Refresh();

        public void Refresh()
        {
            // Level is compared by its integer value. If that value is above
            // Shader.globalMaximumLOD, showSwitch is false and every option is lowered.
            bool showSwitch = Shader.globalMaximumLOD >= (int) Level;
            foreach (EnhancedShaderLODOption option in Options)
            {
                bool notNullObject = option.GameObjectToActivate != null;
                bool notNullMesh = option.MeshRendererToAdjust != null;
                
                // The flag becomes true after the first pass. The original mode has to be read
                // before the first write below, or Off could be saved as the original.
                if (!option.IsFirstRefresh)
                {
                    option.IsFirstRefresh = true;
                    if (notNullMesh)
                        option.OriginalCastingMode = option.MeshRendererToAdjust.shadowCastingMode;
                }
                if (notNullObject)
                    option.GameObjectToActivate.SetActive(showSwitch);
                if (notNullMesh)
                    option.MeshRendererToAdjust.shadowCastingMode = showSwitch ? option.OriginalCastingMode : ShadowCastingMode.Off;
            }
        }
        
        public static void RefreshAll()
        {
            foreach (EnhancedShaderLOD instance in FindObjectsOfType<EnhancedShaderLOD>())
                instance.Refresh();
        }
    }

    [Serializable]
    public class EnhancedShaderLODOption
    {
        public GameObject GameObjectToActivate;
        public MeshRenderer MeshRendererToAdjust;
 
        internal bool IsFirstRefresh { get; set; }
        internal ShadowCastingMode OriginalCastingMode { get; set; }
    }
}
