/*
 * Drives the NavigationLight children of this object from one coroutine. Start collects the lights
 * and gives each a next-switch time. Every 0.07 seconds, CycleLights switches any light whose time
 * has passed, either blinking it or holding it steady. NavigationLightsOn and NavigationLightsOff
 * only set a flag, which the loop applies at each light's next switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NavigationLightControl : MonoBehaviour {
    NavigationLight[] lights;
    float[] blinkSwitches;
    bool lightsOff;
    float minimumBlinkPeriod = 0.07f;
  
    // Use this for initialization
    void Start ()
    {
	    List<NavigationLight> lightsList = new List<NavigationLight>();
        // Only direct children are searched, not deeper descendants.
        foreach (Transform tr in transform)
	    {
	        if (tr.GetComponent<NavigationLight>() != null)
	        {
	            lightsList.Add(tr.GetComponent<NavigationLight>());
	        }
	    }
	    lights = lightsList.ToArray();
	    // All switch times start at zero, so the first pass switches every light.
	    blinkSwitches = new float[lights.Length];

	    StartCoroutine(CycleLights());
	}

    IEnumerator CycleLights()
    {
        // Firstly, due to the Array size > 0, the for() cycle may (and likely to) run before the light parameters are set i.e. blinkPeriod is 0
        yield return new WaitForSeconds(minimumBlinkPeriod);
        // The loop ends once the component is disabled, and nothing here restarts it.
        while (enabled && lights != null)
        {

            for (int i = 0, j = lights.Length; i < j; i++)
            {
                NavigationLight navLight = lights[i];
                if (navLight.blinkNotGlow)
                {
                    if (Time.time > blinkSwitches[i])
                    {
                        Light light = navLight.GetBulb();
                        // While lights are off, a blinking light is held off and checked again
                        // every half second.
                        if (lightsOff)
                        {
                            light.enabled = false;
                            blinkSwitches[i] = Time.time + 0.5f;
                        }
                        else if (light.enabled)
                        {
                            // With the defaults a blink is 0.07 s on and 1.7 s off, but switches
                            // only happen at the 0.07 s checks, so the times are rounded up to
                            // them.
                            blinkSwitches[i] = Time.time + navLight.blinkTimeout;
                            light.enabled = false;
                        }
                        else
                        {
                            blinkSwitches[i] = Time.time + navLight.blinkPeriod;
                            light.enabled = true;
                        }
                    }
                }
                else
                {
                    if (Time.time > blinkSwitches[i])
                    {
                        Light light = navLight.GetBulb();
                        // Steady lights follow the flag within half a second.
                        light.enabled = !lightsOff;
                        blinkSwitches[i] = Time.time + 0.5f;
                    }
                }
            }
            yield return new WaitForSeconds(minimumBlinkPeriod);
        }
    }

    public void NavigationLightsOn()
    {
        lightsOff = false;
    }

    public void NavigationLightsOff()
    {
        lightsOff = true;
    }
}
