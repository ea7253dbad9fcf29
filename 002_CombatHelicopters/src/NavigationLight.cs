/*
 * Caches the Light this component requires at Start and returns it from GetBulb, which gives null
 * until Start has run.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class NavigationLight : MonoBehaviour
{
    // Мерцает или горит непрерывно?
    [Header("Мерцать = да, гореть непрерывно = нет")]
    public bool blinkNotGlow;
    [Header("Период мерцания")]
    public float blinkPeriod = 0.07f;
    [Header("Период между мерцаниями")]
    public float blinkTimeout = 1.7f;

    private Light Light;

    void Start()
    {
        Light = GetComponent<Light>();
    }

    public Light GetBulb()
    {
        return Light;
    }
}
