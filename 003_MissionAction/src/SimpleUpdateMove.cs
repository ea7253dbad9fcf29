/*
 * Moves the object each frame along its local forward and/or up axis at speed units per second.
 */
using UnityEngine;

public class SimpleUpdateMove : MonoBehaviour {

    public bool forward = false;
    public bool up = false;
    public float speed = 5.0f;

	void Update () {
	   Vector3 vec = Vector3.zero;
	   if(forward)
	       vec.z += speed * Time.deltaTime;
       if(up)
           vec.y += speed * Time.deltaTime;
	   if(vec != Vector3.zero)
	        transform.Translate(vec);
	}
}
