/*
 * Holds an id, a prefab and slot offsets, and in the editor draws a small yellow sphere at each
 * offset added unrotated to the object's position.
 */
using UnityEngine;

public class GunSlot : MonoBehaviour
{
    public int id;
    public GameObject prefab;
    public Vector3[] slots;

    void OnDrawGizmosSelected()
    {
        Color storeColor = Gizmos.color;
        Gizmos.color = Color.yellow;
        if (slots != null)
            foreach (Vector3 slot in slots)
            {
                Gizmos.DrawWireSphere(transform.position + slot, 0.2f);
            }
        Gizmos.color = storeColor;
    }
}
