/*
 * Copies a fixed set of fog, ambient light, skybox, halo and flare values from this component into
 * Unity's global RenderSettings once, when the component starts, so each scene can carry its own
 * lighting setup.
 */
using UnityEngine;

public class ApplyRenderSettings : MonoBehaviour
{
    [Header("Список параметров")]
    public bool  fog;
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

    [Header("Изменить RenderSettings при старте/загрузке")]
    public bool onStart = true;

    /// <summary>
    /// Runs once per component. With onStart false nothing is written, and RenderSettings keep
    /// whatever values they already had. The start and end distances apply to Linear fog, and the
    /// density applies to the exponential fog modes.
    /// </summary>
    void Start()
    {
        if (onStart)
        {
            RenderSettings.fog = fog;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogDensity = fogDensity;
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
