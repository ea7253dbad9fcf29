/*
 * On start, sets the Rigidbody on this object to use the configured local center of mass; a
 * Rigidbody must be present on the same object.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class CenterOfMass : MonoBehaviour
{
    public Vector3 centerOfMassRelative;
	// Use this for initialization
	void Start () {
        GetComponent<Rigidbody>().centerOfMass = centerOfMassRelative;
    }
}
