/*
 * Drives the NavigationLight components on this object's direct children from one coroutine that
 * wakes about every 0.07 seconds. Blinking lights are on for blinkPeriod and off for blinkTimeout;
 * glowing lights are simply switched on or off. NavigationLightsOn and NavigationLightsOff only
 * flip a flag that the loop reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NavigationLightControl : MonoBehaviour {

    float minimumBlinkPeriod = 0.07f;

    NavigationLight[] lights;
    /// <summary>
    /// For each light, the Time.time at which it is next updated; all start at 0, so the first pass
    /// handles every light.
    /// </summary>
    float[] blinkSwitches;

    bool lightsOff;

    void Start() {
        List<NavigationLight> lightsFound = new List<NavigationLight>();

        foreach (Transform holderChild in transform) {
            if (holderChild.GetComponent<NavigationLight>() != null) {
                lightsFound.Add(holderChild.GetComponent<NavigationLight>());
            }
        }

        lights = lightsFound.ToArray();
        blinkSwitches = new float[lights.Length];
        StartCoroutine(CycleLights());
    }

    IEnumerator CycleLights() {
        yield return new WaitForSeconds(minimumBlinkPeriod);

        while (enabled && lights != null) {
            for (int i = 0, l = lights.Length; i < l; i++) {
                NavigationLight light = lights[i];

                if (light.blinkNotGlow) {
                    // Lights change only on coroutine ticks, so times round up to the 0.07 s step:
                    // a blinkPeriod of 0.1 keeps the bulb on for about 0.14 s.
                    if (Time.time > blinkSwitches[i]) {
                        Light bulb = light.GetBulb();

                        if (lightsOff) {
                            bulb.enabled = false;
                            blinkSwitches[i] = Time.time + 0.5f;
                        } else if (bulb.enabled) {
                            blinkSwitches[i] = Time.time + light.blinkTimeout;
                            bulb.enabled = false;
                        } else {
                            blinkSwitches[i] = Time.time + light.blinkPeriod;
                            bulb.enabled = true;
                        }
                    }
                } else {
                    if (Time.time > blinkSwitches[i]) {
                        Light bulb = light.GetBulb();

                        if (bulb != null) {
                            bulb.enabled = lightsOff ? false : true;
                        }

                        // Glow lights are checked again only every 0.5 s, so switching them on or
                        // off can take that long to show.
                        blinkSwitches[i] = Time.time + 0.5f;
                    }
                }
            }

            yield return new WaitForSeconds(minimumBlinkPeriod);
        }
    }

    public void NavigationLightsOn() {
        lightsOff = false;
    }

    public void NavigationLightsOff() {
        lightsOff = true;
    }
}
