/*
 * Copies the Inspector values into Unity's global RenderSettings once, in Start, and only when
 * onStart is set. Every listed field is written, including any left at its default, so unset
 * colours or a null skybox replace the scene's values.
 */
using UnityEngine;

public class ApplyRenderSettings : MonoBehaviour
{
    [Header("Изменить RenderSettings при старте/загрузке")]
    public bool onStart = true;
    [Header("Список параметров")]
    public bool fog;
    public Color fogColor;
    public FogMode fogMode;
    public float fogDensity;
    public float linearFogStart;
    public float linearFogEnd;
    public Color ambientLight;
    public Material skybox;
    public float haloStrength;
    public float flareStrength;
    public float flareFadeSpeed;

    private void Start()
    {
        if(onStart)
        {
            RenderSettings.fog = fog;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogDensity = fogDensity;
            // The linear start and end distances are written whatever fogMode is; Unity uses them
            // only for linear fog.
            RenderSettings.fogStartDistance = linearFogStart;
            RenderSettings.fogEndDistance = linearFogEnd;
            RenderSettings.ambientLight = ambientLight;
            RenderSettings.skybox = skybox;
            RenderSettings.haloStrength = haloStrength;
            RenderSettings.flareStrength = flareStrength;
            RenderSettings.flareFadeSpeed = flareFadeSpeed;
        }
    }
}
