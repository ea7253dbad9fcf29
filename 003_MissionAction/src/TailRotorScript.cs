/*
 * Spins the object every frame about one local axis at 3140 degrees per second times Direction.
 * The axis is taken from the first flag that is set, checked in right, forward, up order.
 */
using UnityEngine;

public class TailRotorScript : MonoBehaviour {
	[SerializeField] bool forwardVector;
	[SerializeField] bool upVector;
	[SerializeField] bool rightVector = true;
	
	[SerializeField] float Direction = 1f;

	void Start () {
	}

	void Update () {
		transform.Rotate (GetRotationVetor () * (3140f * Time.deltaTime)); //почти фиксированная скорость
	}

	public Vector3 GetRotationVetor(){
		if(rightVector)
			return Vector3.right * Direction;
		if(forwardVector)
			return Vector3.forward * Direction;
		if(upVector)
			return Vector3.up * Direction;
		// Logs an error when no flag is set and falls back to the right axis.
		Debug.LogError ("Rotation vector not set!");
		return Vector3.right * Direction;
	}
}
