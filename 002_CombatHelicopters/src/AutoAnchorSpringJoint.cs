/*
 * Pushes the attached Rigidbody downward every physics step with downforce.
 */
using UnityEngine;

public class AutoAnchorSpringJoint : MonoBehaviour
{
    public float downforce = 20f;

    void Start()
    {
    }

    void FixedUpdate()
    {
        GetComponent<Rigidbody>().AddForce(Vector3.down * this.downforce);
    }
}
