/*
 * Tracks signal smoke objects in a static list, so callers can drop smoke on the ground, make sure
 * smoke exists near a point, or stop any smoke near given points. DropSmokeIn finds ground by
 * casting a capsule downward. SpawnSmoke then places the prefab there and gives its entity a death
 * time MaximumSmokeTimeout seconds ahead. Each entity registers in Start. When its death time
 * passes, or when it is stopped, it leaves the list, switches off particle emission across its
 * whole hierarchy and destroys this component 15 seconds later.
 */
using CombatHelicopters.HeliborneCommon.Utils;
using System.Collections.Generic;
using UnityEngine;
using UObject = UnityEngine.Object;

public class SignalSmokeEntity : MonoBehaviour
{
    /// <summary>
    /// Seven minutes expressed in seconds, which is 420.
    /// </summary>
    public static float MaximumSmokeTimeout = 7f*60f;

    /// <summary>
    /// A value of -1 means no death time is set, and Update then never stops the smoke on its own.
    /// </summary>
    private float deathTime = -1f;

    public void SetDeathTimeTo(float time)
    {
        deathTime = time;
    }

    void Start()
    {
        RegisterSmoke(this);
    }

    void Update()
    {
        if( deathTime != -1 && Time.time > deathTime)
        {
            StopSmoke();
        }
    }

    public void StopSmoke()
    {
        UnregisterSmoke(this);
        RecursiveStop(transform);
        // Only this component is destroyed, after 15 seconds; the GameObject that carries the
        // particle systems stays.
        UObject.Destroy(this, 15f);
    }

    /// <summary>
    /// Walks the whole subtree depth-first, so nested emitters under child transforms are also
    /// switched off.
    /// </summary>
    private void RecursiveStop(Transform tr)
    {
        ParticleSystem ps = tr.GetComponent<ParticleSystem>();
        if( ps != null )
        {
            ps.enableEmission = false;
        }
        foreach( Transform sub in tr )
        {
            RecursiveStop(sub);
        }
    }

    static protected List<SignalSmokeEntity> Smokes = new List<SignalSmokeEntity>();

    protected static void RegisterSmoke(SignalSmokeEntity smk)
    {
        // Destroyed Unity objects compare equal to null, so they are purged first. The Exists
        // check keeps at most one entry per entity.
        Smokes.RemoveAll(sm => { return sm == null; });
        if (!Smokes.Exists(s => { return s == smk; }))
        {
            Smokes.Add(smk);
        }
    }

    protected static void UnregisterSmoke(SignalSmokeEntity smk)
    {
        Smokes.Remove(smk);
    }

    public static void RemoveSmokeAround(List<Vector3> positionList)
    {
        foreach (Vector3 po in positionList)
        {
            RemoveSmokeAround(po);
        }
    }

    public static void RemoveSmokeAround(Vector3 pos, float radius = 30f)
    {
        Smokes.RemoveAll(sm => { return sm == null; });
        // Uses full 3D distance and includes the rim. For example, smoke exactly 30 units away is
        // caught by the default radius.
        List<SignalSmokeEntity> found = Smokes.FindAll(smk => { return Vector3.Distance(smk.transform.position, pos) <= radius; });
        if(found!=null && found.Count > 0)
        {
            // StopSmoke removes each entity from Smokes, so the loop runs over the separate found
            // list rather than over Smokes itself.
            found.ForEach(smk => {smk.StopSmoke();});
        }
    }

    public static void EnsureSmokeIn(Vector3 pos, float radius = 30f, GameObject customPrefab = null)
    {
        Smokes.RemoveAll(sm => { return sm == null; });
        // A new drop happens only if no live smoke lies within radius. Smoke 25 units away with
        // radius 30 suppresses it.
        if(!Smokes.Exists(smk => { return Vector3.Distance(smk.transform.position, pos) <= radius; }))
        {
            DropSmokeIn(pos, customPrefab);
        }
    }

    public static void EnsureSmokeIn(List<Vector3> pos, float radius = 30f, GameObject customPrefab = null)
    {
        foreach (Vector3 po in pos)
        {
            EnsureSmokeIn(po, radius, customPrefab);
        }
    }

    public static void DropSmokeIn(Vector3 pos, GameObject customPrefab = null)
    {
        // The cast always starts at height 1000 and reaches 2000 down, so only pos.x and pos.z
        // affect where the smoke lands.
        Vector3 rayPos = new Vector3(pos.x, 1000f, pos.z);
        Vector3 capEnd = new Vector3(pos.x, rayPos.y - 5f, pos.z);
        if(Physics.CapsuleCast(rayPos, capEnd, 6f, Vector3.down, out RaycastHit rh, 2000f, (int)Helper.GroundLayers))
        {
            // The hit collider's layer is checked against the ground layers again before spawning.
            if(Helper.GroundLayers.Contains(rh.collider.gameObject.layer))
            {
                SpawnSmoke(rh.point, rh.normal, customPrefab);
            }
            else
            {
                Debug.LogErrorFormat("Cannot spawn smoke at {0} - not groun layer {1}", pos, rh.collider.gameObject.layer);
            }
        }
        else
        {
            Debug.LogErrorFormat("Cannot spawn smoke at {0} - found no ground", pos);
        }
    }

    

    protected static void SpawnSmoke(Vector3 at, Vector3 normal, GameObject smokePrefab = null)
    {
        // Without a custom prefab, it falls back to the rescueSignalSmoke prefab on the
        // HelicopterLoader singleton.
        var prefab = smokePrefab == null ? JEM.Unity.Common.JEMSingletonBehaviour<CombatHelicopters.Common.HelicopterLoader>.Instance.rescueSignalSmoke : smokePrefab;
        if (prefab == null)
        {
            Debug.LogErrorFormat("No signal smoke entity prefab found");
            return;
        }
        // The smoke faces a random horizontal yaw, with its up axis turned toward the ground
        // normal at the hit point.
        GameObject smokeBody = prefab.Spawn(Helper.EffectsRoot, at, Quaternion.LookRotation(Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward, normal));
        SignalSmokeEntity spawned = smokeBody.GetComponent<SignalSmokeEntity>();
        if (spawned == null)
        {
            // Prefabs lacking this component receive one, so the timeout and the registry still
            // apply to them.
            spawned = smokeBody.AddComponent<SignalSmokeEntity>();
        }
        // The new entity's Start registers it in Smokes; this line only sets when it expires.
        spawned.SetDeathTimeTo(Time.time + MaximumSmokeTimeout);
    }
}
