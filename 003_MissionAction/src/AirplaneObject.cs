/*
 * Holds an airplane's bank and turn limits that AirplaneFlyBy reads, applies bank as the local Z
 * rotation of tiltingBody, and swaps alive visuals for dead ones.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class AirplaneObject : MonoBehaviour {
  public GameObject tiltingBody;
  public GameObject aliveRoot;
  public GameObject deadRoot;

  public float tiltMax = 30f;
  public float tiltSpeed = 15f;
  public float rotationSpeed = 45f;

  public float CurrentTilt {
    get {
      // Unity reports this angle in 0 to 360, so a bank of -10 reads as 350.
      return tiltingBody.transform.localEulerAngles.z;
    }
  }

  public void SetTilt(float tiltValue) {
    tiltingBody.transform.localEulerAngles = new Vector3(0f, 0f, tiltValue);
  }

  public void FlatOut() {
    tiltingBody.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
  }

  public void GetDead()
  {
    if (aliveRoot != null) {
      aliveRoot.SetActiveWithTest(false);
    }
    if (deadRoot != null) {
      deadRoot.SetActiveWithTest(true);
    }
  }
}
