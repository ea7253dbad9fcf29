/*
 * At Start, reports each collider on this object upward through RegisterLandingBaseCollider,
 * sending one message per collider.
 */
using UnityEngine;

public class LandingBaseBehaviour : MonoBehaviour
{
    private void Start()
    {
        var colliders = gameObject.GetComponents<Collider>();
        foreach (var col in colliders)
        {
            SendMessageUpwards("RegisterLandingBaseCollider", col, SendMessageOptions.DontRequireReceiver);
        }
    }
}
