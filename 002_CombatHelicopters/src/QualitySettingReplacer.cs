/*
 * Defines material presets for each quality level and rewrites helicopter mesh materials into
 * either an opaque or a premultiplied-transparent setup. ReplaceTransparent and ReplaceOpaque set
 * render tags, blend state and keywords, then swap the shader through SetHeliShader. Last, they
 * apply metallic, glossiness and an optional color from the matching entries of the preset asset.
 * That asset is read through QualitySettingsPresetManager.Instance, so that component must have
 * run Awake before any replacement.
 */
using UnityEngine;
using CombatHelicopters.HUD;

[CreateAssetMenu(fileName = "MaterialPresets", menuName = "ScriptableObjects/MaterialPresets")]
public class MaterialPresetsScriptableObject : ScriptableObject
{
    /// <summary>
    /// Entries are matched by their preset field, and several entries may share one quality level.
    /// </summary>
    public SingleMaterialPreset[] opaquePresets;
    public SingleMaterialPreset[] transparentPresets;

    public enum ShaderVariant
    {
        AutodeskInteractive,
        Standard,
        StandardSpecular
    }
}

[System.Serializable]
public class SingleMaterialPreset
{
    public QualitySettingReplacer.QUALITY_PRESET preset;
    public MaterialPresetsScriptableObject.ShaderVariant shaderVariant;
    public float glossiness;
    public float metallic;
    public bool setColor;
    public Color newColor;
}

public class QualitySettingReplacer
{
    public enum QUALITY_PRESET
    {
        QUALITY_PRESET_WIN,
        QUALITY_PRESET_XB,
        QUALITY_PRESET_PS,
        QUALITY_PRESET_SWT
    }

    public static void ReplaceHeliMaterials(EnhancedHelicopterInfo helo, QUALITY_PRESET preset = QUALITY_PRESET.QUALITY_PRESET_WIN)
    {
    }

    public static void ReplaceHeliMaterials(GameObject helo, QUALITY_PRESET preset = QUALITY_PRESET.QUALITY_PRESET_WIN)
    {
    }

    private static void ReplaceTransparent(MeshRenderer mf)
    {
        // Each access to Renderer.material works on this renderer's own material instance, so
        // these changes do not reach the shared asset.
        mf.material.SetOverrideTag("RenderType", "Transparent");
        mf.material.SetOverrideTag("Queue", "Transparent");
        mf.material.SetFloat("_Mode", 2f);
        SetHeliShader(mf);
        // One and OneMinusSrcAlpha blend colors that are already multiplied by alpha, which
        // matches the _ALPHAPREMULTIPLY_ON keyword enabled below. Depth writes are off so that
        // objects behind stay visible.
        mf.material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
        mf.material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        mf.material.SetInt("_ZWrite", 0);
        mf.material.DisableKeyword("_ALPHATEST_ON");
        mf.material.DisableKeyword("_ALPHABLEND_ON");
        mf.material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        mf.material.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Transparent;
        SetTransparentPresets(mf);
    }

    private static void ReplaceOpaque(MeshRenderer mf)
    {
        mf.material.SetOverrideTag("RenderType", "Opaque");
        mf.material.SetOverrideTag("Queue", "Geometry");
        mf.material.SetFloat("_Mode", 0f);
        SetHeliShader(mf);
        mf.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        mf.material.DisableKeyword("_ALPHATEST_ON");
        // A queue of -1 makes the material use the queue its shader declares.
        mf.material.renderQueue = -1;
        SetOpaquePresets(mf);
    }

    private static void SetHeliShader(
        MeshRenderer mf,
        QUALITY_PRESET preset = QUALITY_PRESET.QUALITY_PRESET_WIN)
    {
        // Only the WIN level swaps the shader; the callers here pass no level, so the default WIN
        // always applies.
        if (preset == QUALITY_PRESET.QUALITY_PRESET_WIN)
        {
            mf.material.shader = Shader.Find("Autodesk Interactive");
        }
    }

    private static void SetTransparentPresets(
        MeshRenderer mf,
        QUALITY_PRESET preset = QUALITY_PRESET.QUALITY_PRESET_WIN)
    {
        // Every entry for the level is applied in array order, so a later match overwrites the
        // values of an earlier one.
        foreach (var sp in QualitySettingsPresetManager.Instance.helicopterMaterialPresets.transparentPresets)
        {
            if (sp.preset == preset)
            {
                mf.material.SetFloat("_Metallic", sp.metallic);
                mf.material.SetFloat("_Glossiness", sp.glossiness);
                if (sp.setColor)
                {
                    mf.material.color = sp.newColor;
                }
            }
        }
    }

    private static void SetOpaquePresets(
        MeshRenderer mf,
        QUALITY_PRESET preset = QUALITY_PRESET.QUALITY_PRESET_WIN)
    {
        foreach (var sp in QualitySettingsPresetManager.Instance.helicopterMaterialPresets.opaquePresets)
        {
            if (sp.preset == preset)
            {
                mf.material.SetFloat("_Metallic", sp.metallic);
                mf.material.SetFloat("_Glossiness", sp.glossiness);
                if (sp.setColor)
                {
                    mf.material.color = sp.newColor;
                }
            }
        }
    }

}
