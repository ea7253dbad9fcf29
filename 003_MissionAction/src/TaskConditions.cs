/*
 * Tracks whether a mission task's goals are met: a landing zone to be captured by a given team,
 * and a vehicle respawn to be destroyed. Start subscribes to the events of whichever targets are
 * assigned. The handlers set the done flags, and IsCompleted reports true once each assigned goal
 * is done.
 */
using UnityEngine;


public class TaskConditions : MonoBehaviour {
	public string taskCode = "default";

	public LandingZone lzToCapture;
	public int captureTeam = 2;

	public VehicleRespawn spawnToDestroy;

	private bool captureRequired = false;
	private bool captureDone = false;
	private bool destructionRequired = false;
	private bool destructionDone = false;

	void Start() {
		if(lzToCapture != null) {
			captureRequired = true;
			captureDone = false;
			lzToCapture.OnZoneWasCaptured.AddListener(OnRelatedZoneWasCaptured);
		}

		if(spawnToDestroy != null) {
			destructionRequired = true;
			destructionDone = false;
			spawnToDestroy.OnRespawnDestroyed.AddListener(OnRelatedRespawnWasDestroyed);
		}
	}

	public bool IsCompleted() {
		// An unassigned goal counts as met, so a task with neither target reports completed
		// straight away.
		return (captureRequired ? captureDone : true) && (destructionRequired ? destructionDone : true);
	}

	public void OnRelatedZoneWasCaptured(LandingZone lz, int t) {
		if(lz != lzToCapture)
			return;
		if(t == captureTeam) {
			captureDone = true;
			Debug.Log("Task " + name + " related landing zone was captured by proper team!");
		}
	}

	public void OnRelatedRespawnWasDestroyed(VehicleRespawn resp) {
		if(resp != spawnToDestroy)
			return;
		destructionDone = true;
		Debug.Log("Task " + name + " related spawn was destroyed!");
	}
}
