/*
 * Keeps a static list of circular zones so that any caller can ask, through IsInside, whether a
 * point lies inside at least one of them. Zones are measured on the XZ plane only. Each zone
 * registers itself in Start and removes itself in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class NoShootZone : MonoBehaviour
{
    public float Radius;
    static List<NoShootZone> NoShootZones = new List<NoShootZone>();

    void Awake()
    {
        // Awake drops only destroyed entries; OnDestroy removes only this zone.
        NoShootZones.RemoveAll(z => z == null);
    }

    void Start()
    {
        Register(this);
    }

    public bool IsInsideZone(Vector3 position)
    {
        // Height is ignored. The test is strictly less than Radius, so a point exactly on the rim
        // counts as outside.
        if(Vector2.Distance(transform.position.GetXZ(), position.GetXZ()) < Radius)
        {
            return true;
        }
        return false;
    }

    void OnDestroy()
    {
        NoShootZones.Remove(this);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // The gizmo sphere is drawn 200 units above the zone's centre, with the zone's radius.
        Gizmos.DrawSphere(transform.position + 200f * Vector3.up, Radius);
    }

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

    public static bool IsInside(Vector3 position)
    {
        // With no zones registered, every position is reported as outside.
        if(NoShootZones != null && NoShootZones.Count > 0)
        {
            foreach(NoShootZone z in NoShootZones)
            {
                if(z.IsInsideZone(position))
                {
                    return true;
                }
            }
        }
        return false;
    }
}
