/*
 * Pushes the rigidbody downward with a constant force every physics step.
 */
using UnityEngine;

public class AutoAnchorSpringJoint : MonoBehaviour {

    public float downforce = 20.0f;

	void Start () {
	
	}
	
	void FixedUpdate () {
        GetComponent<Rigidbody>().AddForce(Vector3.down * downforce);
        
	}
}
