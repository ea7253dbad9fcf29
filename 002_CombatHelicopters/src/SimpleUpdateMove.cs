/*
 * Moves this transform every frame at speed units per second along its own forward axis, its up
 * axis or both, as the flags select.
 */
using UnityEngine;

public class SimpleUpdateMove : MonoBehaviour
{
    public float speed = 5f;
    public bool forward;
    public bool up;

    private void Update()
    {
        Vector3 move = Vector3.zero;
        if (forward)
        {
            move.z += this.speed * Time.deltaTime;
        }

        if (up)
        {
            move.y += this.speed * Time.deltaTime;
        }

        if (move != Vector3.zero)
        {
            transform.Translate(move);
        }
    }
}
