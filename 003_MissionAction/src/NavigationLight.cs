/*
 * Holds the settings for one light that NavigationLightControl switches: either blinking, on for
 * blinkPeriod and then off for blinkTimeout, or glowing steadily.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class NavigationLight : MonoBehaviour
{
    [Header("Мерцать = да, гореть непрерывно = нет")]
    public bool blinkNotGlow;
    private Light Light;
    [Header("Период мерцания")]
    public float blinkPeriod = 0.07f;
    [Header("Период между мерцаниями")]
    public float blinkTimeout = 1.7f;

    private void Start()
    {
        // GetBulb returns null until this has run.
        Light = GetComponent<Light>();
    }

    public Light GetBulb()
    {
        return Light;
    }
}
