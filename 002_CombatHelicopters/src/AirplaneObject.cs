/*
 * Holds the visual parts and turning limits that AirplaneFlyBy reads and drives. Bank is the local
 * Z angle of tiltingBody. GetDead swaps the alive object for the dead one.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[Skip]
public class AirplaneObject : MonoBehaviour
{
    public GameObject tiltingBody;
    public GameObject aliveRoot;
    public GameObject deadRoot;
    public float tiltMax = 30f;
    public float tiltSpeed = 15f;
    public float rotationSpeed = 45f;

    /// <summary>
    /// The value comes from Euler angles, so it lies in 0–360 and a bank of -10° reads as 350.
    /// </summary>
    public float CurrentTilt { get { return tiltingBody.transform.localEulerAngles.z; } }

    public void SetTilt(float tiltValue)
    {
        tiltingBody.transform.localEulerAngles = new Vector3(0f, 0f, tiltValue);
    }

    public void FlatOut()
    {
        tiltingBody.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
    }

    public void GetDead()
    {
        // Either root may be left unset; only the ones that are assigned are toggled.
        if (aliveRoot != null)
        {
            aliveRoot.SetActive(false);
        }
        if (deadRoot != null)
        {
            deadRoot.SetActive(true);
        }
    }
}
