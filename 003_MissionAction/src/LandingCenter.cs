/*
 * Sets the attached Rigidbody's centre of mass and finds the cargo attachment point. The remaining
 * public fields hold landing parameters that this class only stores.
 */
using UnityEngine;

public class LandingCenter : MonoBehaviour {

    public Vector3 center;

    public float height = 7f;
    public int touchesToLand = 2;

    public float forwardSlide = 50f;
    public float strafeSlide = 50f;
    public float yawCoeff = 0.5f;

    public float forwardLandingForced = 35f;
    public float forwardLandingFree = 20f;

    public float strafeMax = 14f;

    private Transform cargoConnection;

    public Transform CargoConnection
    {
        get { return cargoConnection; }
    }

    void Awake()
    {
        if (GetComponent<Rigidbody>() != null)
            GetComponent<Rigidbody>().centerOfMass = center;

        // Looks under the first child, so an object with no children throws here.
        cargoConnection = transform.GetChild(0).FindChild("CargoConnection");
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // Adds the offset unrotated, so the marker matches the physics centre only while the
        // object is unrotated.
        Gizmos.DrawSphere(transform.position + center, 0.5f);
    }

}
