/*
 * Reports each collider on this object, one message per collider, to any ancestor that handles
 * RegisterLandingBaseCollider.
 */
using UnityEngine;

public class LandingBaseBehaviour : MonoBehaviour {
    void Start() {
        Collider[] cl = gameObject.GetComponents<Collider>();

        foreach(Collider c in cl)
        {
            SendMessageUpwards("RegisterLandingBaseCollider", c, SendMessageOptions.DontRequireReceiver);
        }
    }
}
