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

	void Start()
	{
		InvokeRepeating("CheckIfStillTriggered", regularCheckTime, regularCheckTime);
	}

	void CheckIfStillTriggered()
	{
		if (triggered && triggeringRoot == null)
		{
			triggered = false;
			SendMessageUpwards(whenTriggerExit);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (Helper.ObstaclesForMovingVehicles.Contains(other.gameObject.layer))
		{
			triggered = true;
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
			triggered = false;
			triggeringRoot = null;
			SendMessageUpwards(whenTriggerExit);
		}
	}
}
