/*
 * Spins this object about one local axis at a constant rate, taking fullCircleTime seconds per
 * full turn.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class SimpleRotationScript : MonoBehaviour {
    [Header("Вокруг оси X (красная)")]
    public bool axisX = false;
    [Header("Вокруг оси Z (синяя)")]
    public bool axisZ = false;
    [Header("Время полного проворота")]
    public float fullCircleTime = 10f;
    [Header("Вокруг оси Y (зеленая)")]
    public bool axisY = true;

    // Update is called once per frame
    void Update ()
    {
	    // Y takes priority over Z, and X is used only when both Y and Z are off.
	    Vector3 axis = Vector3.right;
	    if (axisY)
	    {
	        axis = Vector3.up;
	    }
	    else if (axisZ)
	    {
	        axis = Vector3.forward;
        }
        // E.g. 360 / 10 = 36 degrees a second, scaled by frame time.
        transform.Rotate(axis, (360f / fullCircleTime) * Time.deltaTime, Space.Self);
	}
}
