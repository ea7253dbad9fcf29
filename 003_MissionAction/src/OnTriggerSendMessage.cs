/*
 * Turns trigger contacts with colliders on the layers in Helper.ObstaclesForMovingVehicles into
 * messages sent up the hierarchy. whenTriggerEnter goes out on every entry, and whenTriggerExit
 * once the entry count falls back to zero. A repeating check every regularCheckTime seconds also
 * sends the exit message if the last recorded obstacle object has been destroyed.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class OnTriggerSendMessage : MonoBehaviour
{
	public string whenTriggerEnter = "ObstacleClose";

	public string whenTriggerExit = "NoObstacleClose";

	public float regularCheckTime = 1.5f;

	private bool triggered;

	/// <summary>
	/// Only the most recently entered obstacle is remembered: the rigidbody's object when the
	/// collider has one, otherwise the collider's own object.
	/// </summary>
	private GameObject triggeringRoot;

	private int triggerCount;

	private void Start()
	{
		InvokeRepeating("CheckIfStillTriggered", regularCheckTime, regularCheckTime);
	}

	private void CheckIfStillTriggered()
	{
		if (triggered && triggeringRoot == null)
		{
			triggered = false;
			triggerCount = 0;
			SendMessageUpwards(whenTriggerExit);
		}
	}

	private void OnTriggerEnter(Collider other)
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

	private void OnTriggerExit(Collider other)
	{
		if (Helper.ObstaclesForMovingVehicles.Contains(other.gameObject.layer))
		{
			// The flag is cleared only when the last obstacle inside the trigger leaves.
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
