/*
 * Flashes the attached Light. After a first delay of blinkPeriod, the light is on for blinkPeriod
 * seconds and then off for blinkTimeout seconds. This repeats while the component stays enabled
 * and the Light exists.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Light))]
public class BlinkingLight : MonoBehaviour
{
	Light Light;
	/// <summary>
	/// should be greater than 0
	/// </summary>
	public float blinkPeriod = 0.3f;
	public float blinkTimeout = 3.0f;
	void Start()
	{
		Light = GetComponent<Light>();
		StartCoroutine(Blink());
	}

	IEnumerator Blink()
	{
		// Both waits are built once from the field values, so changing blinkPeriod or blinkTimeout
		// after Start does not alter a running blink.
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
		yield break;
	}}
