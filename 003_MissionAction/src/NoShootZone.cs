using UnityEngine;
using System.Collections.Generic;

public class NoShootZone : MonoBehaviour
{
   
    public float Radius;

    void Awake()
    {
        NoShootZones.RemoveAll(z => z == null);
    }

    void Start()
    {
        Register(this);
    }

    public bool IsInsideZone(Vector3 position)
    {
        // Only horizontal distance counts, so the zone is an endless vertical cylinder. The gizmo
        // sphere drawn 200 units up only shows its radius.
        if (Vector2.Distance(transform.position.GetXZ(), position.GetXZ()) < Radius)            
        {                
            return true;
        }
        return false;
    }

    void OnDestroy()
    {
        NoShootZones.Remove(this);
    }


    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position + 200 * Vector3.up, Radius);
    }
    #region statc

    /// <summary>
    /// One static list for the whole scene. Awake drops destroyed entries, OnDestroy removes only
    /// that zone, and Start registers each zone.
    /// </summary>
    private static List<NoShootZone> NoShootZones = new List<NoShootZone>();

    static void Clear()
    {
        if (NoShootZones != null)
        {                
            NoShootZones.Clear();
        }
        else
        {
          NoShootZones = new List<NoShootZone>();
        }
    }

    static void Register(NoShootZone nsz)
    {
        NoShootZones.Add(nsz);
    }

    /// <summary>
    /// Checks if position is inside any of the NoShootZones
    /// </summary>
    public static bool IsInside(Vector3 position)
    {
        if (NoShootZones != null && NoShootZones.Count > 0)
        {
            foreach (NoShootZone nsz in NoShootZones)
            {
                if (nsz.IsInsideZone(position))
                {
                 return true;   
                }
            }
        }
        return false;
    }


    #endregion

}
