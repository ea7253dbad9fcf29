/*
 * Collects water colliders into a static list shared by every instance. Each instance registers
 * its own collider on Awake, skipping duplicates, and destroying any instance empties the whole
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

[Beebyte.Obfuscator.Skip]
public class WaterColliderData : MonoBehaviour {

    public static List<Collider> Colliders = new List<Collider>();

    private Collider waterCollider;

    private void Awake()
    {
        if (waterCollider == null)
        {
            waterCollider = GetComponent<Collider>();
        }
        if (waterCollider != null)
        {
            RegisterCollider(waterCollider);
        }
    }

    private void OnDestroy()
    {
        ClearColliders();
    }

    public static void RegisterCollider(Collider waterCol)
    {
        if (!Colliders.Contains(waterCol))
        {
            Colliders.Add(waterCol);
        } 
    }

    public static void ClearColliders()
    {
        Colliders.Clear();
    }
}
