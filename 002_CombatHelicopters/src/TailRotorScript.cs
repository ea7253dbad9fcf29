/*
 * Spins the object every frame at a fixed 3140 degrees per second about the local axis picked by
 * its flags.
 */
using UnityEngine;

/// <summary>
/// Time fansrot animation for blurring effect
/// </summary>
public class TailRotorScript : MonoBehaviour {
	[SerializeField] private bool rightVector = true;
	[SerializeField] private bool forwardVector;
	[SerializeField] private bool upVector;
	[SerializeField] private float Direction = 1f;  // Rotation direction

    private void Start() {
	}

	private void Update () {
		this.transform.Rotate (GetRotationVetor() * (3140f * Time.deltaTime));
	}

	public Vector3 GetRotationVetor() {
		// The first flag that is set wins, in the order right, forward, up. Direction scales the
		// vector, so a negative value reverses the spin.
		if (rightVector)
			return Vector3.right * Direction;
		else if (forwardVector)
			return Vector3.forward * Direction;
		else if (upVector)
			return Vector3.up * Direction;

		// When no flag is set, the error is logged every frame and the right axis is used.
		Debug.LogError ("Rotation vector not set!");
		return Vector3.right * Direction;
	}
}
