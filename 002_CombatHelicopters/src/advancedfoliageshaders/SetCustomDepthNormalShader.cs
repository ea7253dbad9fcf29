/*
 * Sets the engine's global DepthNormals shader to depthNormalShader when one is assigned, or back
 * to the built-in shader when it is empty. It runs again in Awake, Start and OnValidate, so it
 * follows Inspector edits and affects every camera, not just this object.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace advancedfoliageshaders
{
    public class SetCustomDepthNormalShader : MonoBehaviour
    {
        public Shader depthNormalShader;

        private void Start()
        {
            SetCustomShader();
        }

        private void Awake()
        {
            SetCustomShader();
        }

        private void OnValidate()
        {
            SetCustomShader();
        }

        private void SetCustomShader()
        {
            if (depthNormalShader != null)
            {
                // The mode must be UseCustom, or the custom shader set on the next line is
                // ignored.
                GraphicsSettings.SetShaderMode(BuiltinShaderType.DepthNormals, BuiltinShaderMode.UseCustom);
                GraphicsSettings.SetCustomShader(BuiltinShaderType.DepthNormals, depthNormalShader);
            }
            else
            {
                GraphicsSettings.SetShaderMode(BuiltinShaderType.DepthNormals, BuiltinShaderMode.UseBuiltin);
            }
        }
    }
}
