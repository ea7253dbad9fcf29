/*
 * Sets the attached Rigidbody's center of mass to an inspector offset on Start.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class CenterOfMass : MonoBehaviour
{
  public Vector3 centerOfMassRelative;

  void Start()
  {
    GetComponent<Rigidbody>().centerOfMass = centerOfMassRelative;
  }
}
