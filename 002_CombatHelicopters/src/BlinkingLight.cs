/*
 * Blinks the required Light. After a first wait of blinkPeriod, it turns the light on for
 * blinkPeriod seconds and off for blinkTimeout seconds, and repeats while the component is enabled
 * and the Light exists. Both waits are built once, so later edits to the fields do not take
 * effect.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Light))]
public class BlinkingLight : MonoBehaviour
{
    public float blinkPeriod = 0.3f;
    public float blinkTimeout = 3f;


    private Light Light;


    void Start()
    {
        Light = GetComponent<Light>();
        StartCoroutine(Blink());
    }

    IEnumerator Blink()
    {
        var blinkEnablePause = new WaitForSeconds(blinkPeriod);
        var blinkDisablePause = new WaitForSeconds(blinkTimeout);
        yield return blinkEnablePause;
        while (enabled && Light != null)
        {
            Light.enabled = true;
            yield return blinkEnablePause;
            Light.enabled = false;
            yield return blinkDisablePause;
        }
    }
}
