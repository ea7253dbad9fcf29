/*
 * Shows smoke on a helicopter for a time that grows with the damage received. Start indexes each
 * direct child collider by instance id, in child order, and creates one smoke object under this
 * transform. Each hit either moves the smoke to the hit part and starts a timer, or extends the
 * running timer. Each hit returns the list index of the part that is smoking. ExternalHitWith
 * takes such an index, so callers can refer to parts by index rather than by instance id.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SmokeWhenHit : MonoBehaviour {
    public float secondsPerPercent = 0.5f;
    public GameObject smokePrefab;

    private int firstId;
    private GameObject smokeObject;
    private Collider smokingCollider;
    private float smokeTill;

    private List<int> damageableId = new List<int>();
    private Dictionary<int, Collider> damageable = new Dictionary<int, Collider>();
    

    void Start() {
        // Only direct children are scanned; deeper colliders are not registered.
        foreach (Transform tr in transform)
        {
            if (tr.GetComponent<Collider>() == null)
                continue;

            // The first child with a collider becomes the fallback whenever a hit cannot be
            // matched.
            if (firstId == 0)
            {
                firstId = tr.GetComponent<Collider>().GetInstanceID();
            }

            damageable.Add(tr.GetComponent<Collider>().GetInstanceID(), tr.GetComponent<Collider>());
            damageableId.Add(tr.GetComponent<Collider>().GetInstanceID());
        }

        // The smoke starts hidden and is shown only by a hit.
        smokeObject = (GameObject)GameObject.Instantiate(smokePrefab, Vector3.zero, Quaternion.identity);
        smokeObject.transform.parent = transform;
        smokeObject.transform.localPosition = Vector3.zero;
        smokeObject.transform.localRotation = Quaternion.identity;

        PaintExplosionRecursively(smokeObject.transform);

        SetSmokeState(smokeObject.transform, false);
    }

    private void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem ps = tr.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            PaintMaterials(ps.GetComponent<Renderer>());
        }
        else
        {
            ParticleRenderer pr = tr.GetComponent<ParticleRenderer>();
            if (pr != null)
            {
                PaintMaterials(pr);
            }
        }

        foreach (Transform tre in tr)
        {
            PaintExplosionRecursively(tre);
        }
    }

    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(render);
    }

    /// <summary>
    /// id is a list index, not an instance id; an index outside the list throws.
    /// </summary>
    public int ExternalHitWith(int id, float hpPercent)
    {
        int newId = damageableId[id];

        if (!damageable.ContainsKey(newId))
        {
            newId = firstId;
        }

        return ColliderHitWith(damageable[newId], hpPercent);
    }

    public int HitWith(float hpPercent)
    {
        return ColliderHitWith(damageable[firstId], hpPercent);
    }

    public int ColliderHitWith(int whatsHitId, float hpPercent)
    {
        if (damageable.ContainsKey(whatsHitId))
        {
            return ColliderHitWith(damageable[whatsHitId], hpPercent);
        }

        return ColliderHitWith(damageable[firstId], hpPercent);
    }

    /// <summary>
    /// If earlier smoke has ended, the smoke moves to the hit part and lasts at least 1 s. For
    /// example, 10% × 0.5 gives 5 s, and 1% gives 1 s. While smoke is still active, the hit only
    /// adds time and the smoke stays on its current part.
    /// </summary>
    public int ColliderHitWith(Collider whatsHit, float hpPercent)
    {
        if (Time.time > smokeTill)
        {
            smokingCollider = whatsHit;
            smokeObject.transform.localPosition = smokingCollider.transform.localPosition;

            smokeTill = Time.time + Mathf.Max(1f, hpPercent * secondsPerPercent);

            SetSmokeState(smokeObject.transform, true);

            StartCoroutine(EndSmoke());
        }
        else
        {
            smokeTill += hpPercent * secondsPerPercent;
        }

        // Returns the smoking part's position in the list, which may differ from the part just
        // hit.
        return damageableId.IndexOf(smokingCollider.GetInstanceID());
    }

    /// <summary>
    /// Re-checks after each wait, because hits can push smokeTill later while the coroutine sleeps.
    /// </summary>
    private IEnumerator EndSmoke()
    {
        while (Time.time < smokeTill)
        {
            yield return new WaitForSeconds(smokeTill - Time.time);
        }

        SetSmokeState(smokeObject.transform, false);
    }

    /// <summary>
    /// Switches both legacy particle emitters and particle systems, recursing through every
    /// descendant.
    /// </summary>
    private void SetSmokeState(Transform tr, bool to)
    {
        foreach (ParticleEmitter pe in tr.GetComponents<ParticleEmitter>())
        {
            pe.emit = to;
        }

        foreach (ParticleSystem pe in tr.GetComponents<ParticleSystem>())
        {
            pe.enableEmission = to;
        }

        foreach (Transform t in tr)
        {
            SetSmokeState(t, to);
        }

    }

}
