/*
 * Waits one second, then spawns the night-light prefab as a child of this object, but only if
 * RenderSettings has no sun light set.
 */
using System.Collections;
using UnityEngine;

public class NightLightsEnabler : MonoBehaviour
{
    [SerializeField]
    private Transform nightLightPrefab;

    private void Start()
    {
        StartCoroutine(EnableLightsAfterTime());
    }

    private IEnumerator EnableLightsAfterTime()
    {
        yield return new WaitForSeconds(1.0f);
        CreateNightLights();
    }

    private void CreateNightLights()
    {
        if (RenderSettings.sun == null)
        {
            Instantiate(nightLightPrefab, transform);
        }
    }
}
