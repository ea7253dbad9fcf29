/*
 * Keeps a static list of water colliders that each component adds its own collider to on Awake.
 * Destroying any one component clears the whole list.
 */
using System.Collections.Generic;
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class WaterColliderData : MonoBehaviour
{
  private Collider waterCollider;

  public static List<Collider> Colliders = new List<Collider>();

  void Awake()
  {
    if (waterCollider == null) {
      waterCollider = GetComponent<Collider>();
    }
    if (waterCollider != null) {
      RegisterCollider(waterCollider);
    }
  }

  void OnDestroy()
  {
    ClearColliders();
  }

  public static void RegisterCollider(Collider waterCol)
  {
    if (!Colliders.Contains(waterCol)) {
      Colliders.Add(waterCol);
    }
  }

  public static void ClearColliders()
  {
    Colliders.Clear();
  }
}
