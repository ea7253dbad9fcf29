/*
 * Reports obstacle-layer colliders entering and leaving this trigger to parent objects via
 * SendMessageUpwards. Overlaps are counted so the exit message goes out only when the last one
 * leaves.
 */
using Beebyte.Obfuscator;

using UnityEngine;

[Skip]
public class OnTriggerSendMessage : MonoBehaviour
{
	public string whenTriggerEnter = "ObstacleClose";
	public string whenTriggerExit = "NoObstacleClose";
	public float regularCheckTime = 1.5f;

	private bool triggered = false;
	private GameObject triggeringRoot = null;
	private int triggerCount = 0;

	void Start()
	{
		InvokeRepeating("CheckIfStillTriggered", regularCheckTime, regularCheckTime);
	}

	/// <summary>
	/// An object destroyed while inside raises no OnTriggerExit. This periodic check sends the exit
	/// for it, but it only watches the most recently entered root.
	/// </summary>
	void CheckIfStillTriggered()
	{
		if (triggered && triggeringRoot == null)
		{
			triggered = false;
			triggerCount = 0;
			SendMessageUpwards(whenTriggerExit);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (Helper.ObstaclesForMovingVehicles.Contains(other.gameObject.layer))
		{
			triggered = true;
			triggerCount++;
			if (other.attachedRigidbody != null)
			{
				triggeringRoot = other.attachedRigidbody.gameObject;
			}
			else
			{
				triggeringRoot = other.gameObject;
			}
			SendMessageUpwards(whenTriggerEnter);
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (Helper.ObstaclesForMovingVehicles.Contains(other.gameObject.layer))
		{
			// Clamped at zero so unmatched exits cannot drive the count negative.
			triggerCount = Mathf.Max(0, triggerCount - 1);
			if (triggerCount > 0)
			{
				return;
			}
			triggered = false;
			triggeringRoot = null;
			SendMessageUpwards(whenTriggerExit);
		}
	}
}
