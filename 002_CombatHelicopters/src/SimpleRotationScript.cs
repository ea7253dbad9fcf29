/*
 * Spins the object about one local axis, one full turn every fullCircleTime seconds; 10 gives 36
 * degrees per second.
 */
using UnityEngine;
using Beebyte.Obfuscator;

[Skip]
public class SimpleRotationScript : MonoBehaviour {

	[Header("Время полного проворота")]
	public float fullCircleTime = 10;

	[Header("Вокруг оси X (красная)")]
	public bool axisX;

	[Header("Вокруг оси Y (зеленая)")]
	public bool axisY = true;

	[Header("Вокруг оси Z (синяя)")]
	public bool axisZ;

	void Update () {
		Vector3 axis = Vector3.right;
		// Y takes precedence over Z, and X is used otherwise, even when axisX is off.
		if (axisY) {
			axis = Vector3.up;
		}
		else if (axisZ) {
			axis = Vector3.forward;
		}

		transform.Rotate(axis, 360f / fullCircleTime * Time.deltaTime, Space.Self);
	}

}
