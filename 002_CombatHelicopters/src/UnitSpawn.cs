/*
 * Marks an area made of this object and its direct children, each with a circle of radius, where
 * vehicles are checked for and spawned. The occupancy checks ask Battlefield about vehicles and
 * soldiers near each location and stop at the first hit. The spawn methods pick one location at
 * random, cast a ray down onto the ground at a random ring position and place the vehicle there,
 * aligned to the ground normal. Simple time stamps record when the spawn last respawned or was
 * found empty.
 */
using UnityEngine;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.Common;
using Beebyte.Obfuscator;

[SkipRename]
public class UnitSpawn : MonoBehaviour
{
    [SkipRename]
    public float radius = 20f;

    [SkipRename]
    public List<LandingZone> linkedLZ;

    [SkipRename]
    public int postLineForTeam1 = 1;

    [SkipRename]
    public bool groundPreferred = false;
    [SkipRename]
    public bool airPreferred = false;

    [SkipRename]
    public bool landingZoneDefense = false;
    [SkipRename]
    public bool postDefense = false;

    [SkipRename]
    public bool onlyForEnemyTeam = false;

    int groundLayerMask = UnityConstants.Layers.GroundMask;

    List<Transform> _locations;
    /// <summary>
    /// Built on first access as this transform followed by its direct children, and cached;
    /// children added later are not included.
    /// </summary>
    List<Transform> Locations
    {
        get
        {
            if (_locations == null)
            {
                _locations = new List<Transform>(1 + transform.childCount);
                _locations.Add(this.transform);
                foreach (Transform tf in transform)
                    _locations.Add(tf);
            }
            return _locations;
        }
    }

    public virtual bool IsEmpty()
    {
        // Empty means no vehicle and no soldier was found within radius of any location; the
        // soldier check is passed Unknown rather than one team.
        foreach (Transform tf in Locations)
        {
            if (Battlefield.GetVehiclesInRange(tf.position, radius).Count > 0)
            {
                return false;
            }
            if (Battlefield.CheckSoldiersInRange(EnhancedNationTeam.Unknown, tf.position, radius))
                return false;
        }
        return true;
    }


    public virtual bool IsTakenByEnemy(EnhancedNationTeam toTeam)
    {
        // Any value other than TeamA, including Unknown, treats TeamA as the enemy.
        EnhancedNationTeam enemyTeam = toTeam == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
        foreach (Transform tf in Locations)
        {
            if (Battlefield.GetVehiclesInRange(enemyTeam, tf.position, radius).Count > 0)
            {
                return true;
            }
            if (Battlefield.CheckSoldiersInRange(enemyTeam, tf.position, radius, false))
                return true;
        }
        return false;
    }

    public virtual List<int> GetVehiclesAtSpawn()
    {
        List<Vehicle> vehicles = new List<Vehicle>();
        foreach (Transform tf in Locations)
        {
            // A vehicle within range of two overlapping locations is added once for each of them.
            List<Vehicle> onLoc = Battlefield.GetVehiclesInRange(tf.position, radius);
            vehicles.AddRange(onLoc);
        }

        if (vehicles != null && vehicles.Count > 0)
        {
            return vehicles.ConvertAll(v => v.id);
        }
        else
        {
            return new List<int>();
        }
    }


    public virtual Vector3 GetInfantryPosition(EnhancedNationTeam forTeam)
    {
        // Returns the first location, in Locations order, that has soldiers of forTeam; otherwise
        // this object's own position.
        foreach (Transform tf in Locations)
        {
            if (Battlefield.CheckSoldiersInRange(forTeam, tf.position, radius, false))
                return tf.position;
        }

        return this.transform.position;
    }


    public virtual Vector3 GetRandomInfantryPosition()
    {
        return Locations.Random().position;
    }


    /// <summary>
    /// Draws the ring placement that ProduceVehicles uses, logging each ray hit without spawning
    /// anything.
    /// </summary>
    public void TestPositions(int amount)
    {
        float angle = 360f / amount;
        float angleRandomOffset = UnityEngine.Random.Range(0f, angle);

        Debug.DrawLine(transform.position, transform.position + 20f * Vector3.up, Color.blue, 120f);

        for (int i = 0; i < amount; i++)
        {
            float angleForPosition = angleRandomOffset + i * angle;
            // The distance is random between max(10, radius / 4) and radius, e.g. 10 to 20 for
            // radius 20, or 15 to 60 for radius 60.
            float randomRadiusForPosition = UnityEngine.Random.Range(Mathf.Max(10, 0.25f * radius), radius);

            Vector3 localPosition = Quaternion.Euler(0, angleForPosition, 0) * Vector3.forward * randomRadiusForPosition +
                Vector3.up * 200f;

            RaycastHit hitInfo;
            Ray ray = new Ray(transform.TransformPoint(localPosition), Vector3.down);
            if (Physics.Raycast(ray, out hitInfo, 300f))
            {
                Debug.DrawLine(hitInfo.point, hitInfo.point + 20f * hitInfo.normal, Color.red, 120f);
                Debug.Log("hit with angle " + angleForPosition + " radius " + randomRadiusForPosition + " x " + localPosition);
            }
            else
                Debug.Log("no hit!");
        }
    }


    /// <summary>
    /// All prefabs go around one randomly chosen location, spread evenly around it, e.g. four
    /// prefabs sit 90 degrees apart after a shared random offset.
    /// </summary>
    public virtual void ProduceVehicles(List<string> prefabs, EnhancedNationTeam team, float invulnerableTill = 0, string path = "")
    {
        float angle = 360f / prefabs.Count;
        float angleRandomOffset = UnityEngine.Random.Range(0f, angle);

        Transform produceAtLocation = Locations.Random();
        Vector3 locationCenter = produceAtLocation.position;

        Debug.DrawLine(locationCenter, locationCenter + 20f * Vector3.up, Color.blue, 120f);

        for (int i = 0, count = prefabs.Count; i < count; i++)
        {
            float angleForPosition = angleRandomOffset + i * angle;
            float randomRadiusForPosition = UnityEngine.Random.Range(Mathf.Max(10, 0.25f * radius), radius);

            // Starts 200 units above the ring point and casts 300 units down, so only ground
            // within 100 units below the location counts as a hit.
            Vector3 localPosition = Quaternion.Euler(0, angleForPosition, 0) * Vector3.forward * randomRadiusForPosition +
                Vector3.up * 200f;

            RaycastHit hitInfo;
            Ray ray = new Ray(produceAtLocation.TransformPoint(localPosition), Vector3.down);
            // A miss skips that prefab without retrying, so fewer vehicles than prefabs may
            // appear.
            if (Physics.Raycast(ray, out hitInfo, 300f))
            {
                Debug.DrawLine(hitInfo.point, hitInfo.point + 20f * hitInfo.normal, Color.red, 120f);
                // Random heading, with the vehicle's up axis set to the ground normal.
                Quaternion rotation = Quaternion.LookRotation(Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward,
                    hitInfo.normal);

                Vehicle localSpawnedVehicle = Battlefield.LocalDefensivePositionProduceVehicle(hitInfo.point, rotation, prefabs[i], team, path);
                // Invulnerability is set only for a positive time and a vehicle that was actually
                // spawned.
                if (invulnerableTill > 0 && localSpawnedVehicle != null)
                {
                    localSpawnedVehicle.SetInvulnerabilityTill(invulnerableTill);
                }
            }
        }
    }


    /// <summary>
    /// Single-vehicle form of ProduceVehicles using a fully random angle; returns null when the ray
    /// finds no ground.
    /// </summary>
    public virtual Vehicle ProduceVehicle(string prefab, EnhancedNationTeam team, float invulnerableTill = 0, string path = "")
    {
        float angle = UnityEngine.Random.Range(0f, 360f);

        Transform produceAtLocation = Locations.Random();
        Vector3 locationCenter = produceAtLocation.position;
        Debug.DrawLine(locationCenter, locationCenter + 20f * Vector3.up, Color.blue, 120f);

        float angleForPosition = angle;
        float randomRadiusForPosition = UnityEngine.Random.Range(Mathf.Max(10, 0.25f * radius), radius);

        Vector3 localPosition = Quaternion.Euler(0, angleForPosition, 0) * Vector3.forward * randomRadiusForPosition +
            Vector3.up * 200f;

        RaycastHit hitInfo;
        Ray ray = new Ray(produceAtLocation.TransformPoint(localPosition), Vector3.down);
        if (Physics.Raycast(ray, out hitInfo, 300f))
        {
            Debug.DrawLine(hitInfo.point, hitInfo.point + 20f * hitInfo.normal, Color.red, 120f);
            Quaternion rotation = Quaternion.LookRotation(Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward,
                hitInfo.normal);

            Vehicle localSpawnedVehicle = Battlefield.LocalDefensivePositionProduceVehicle(hitInfo.point, rotation, prefab, team, path);
            if (invulnerableTill > 0 && localSpawnedVehicle != null)
            {
                localSpawnedVehicle.SetInvulnerabilityTill(invulnerableTill);
            }
            return localSpawnedVehicle;
        }
        return null;
    }


    float lastMarkedRespawn = 0;
    /// <summary>
    /// Zero means MarkRespawn has never run, because the value is only ever set from Time.time.
    /// </summary>
    public bool IsFirstRespawn()
    {
        return lastMarkedRespawn == 0;
    }

    public void MarkRespawn()
    {
        lastMarkedRespawn = Time.time;
    }

    public float GetLastMarkedRespawn()
    {
        return lastMarkedRespawn;
    }

    float lastMarkedEmpty = 0;
    public void MarkEmpty()
    {
        lastMarkedEmpty = Time.time;
    }

    public float GetLastMarkedEmpty()
    {
        return lastMarkedEmpty;
    }


    /// <summary>
    /// Editor view when selected: the spawn radius, plus lines to the linked zones when
    /// landingZoneDefense is set.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, radius);

        if (landingZoneDefense && linkedLZ != null)
        {
            Gizmos.color = Color.green;
            foreach (LandingZone lz in linkedLZ)
            {
                Gizmos.DrawLine(transform.position, lz.transform.position);
            }
        }
    }

}
