/*
 * Keeps one smoke effect under this object and moves it to whichever child collider is hit,
 * keeping it on for a time that grows with the damage. Start records each direct child's collider
 * by instance id, in child order, and spawns the smoke switched off. The hit methods resolve an
 * index or id to a collider and call ColliderHitWith. That method either starts a new smoke period
 * at the hit collider or extends the running one, and returns the index of the collider now
 * smoking. EndSmoke turns emission off when the period ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Провешивается обязательно в корневой объект. Скрипт обрабатывает выкладывание в воздух столбов дыма в указанных точках
/// </summary>
public class SmokeWhenHit : MonoBehaviour
{
    /// <summary>
    /// Префаб с эффектом дыма массового поражения
    /// </summary>
    public GameObject smokePrefab;

    /// <summary>
    /// Seconds of smoke per percent of damage: a 20 percent hit gives 10 s at the default 0.5.
    /// </summary>
    public float secondsPerPercent  = 0.5f;

    /// <summary>
    /// Both collections hold the same colliders. The list keeps child order so indices can be
    /// passed back and forth, and the dictionary finds a collider by instance id.
    /// </summary>
    private List<int> damageableId = new List<int>();
    private Dictionary<int, Collider> damageable = new Dictionary<int, Collider>();

    /// <summary>
    /// Instance id of the first child collider, used as the fallback target. The check against 0
    /// treats it as not yet set.
    /// </summary>
    private int firstId;

    private GameObject smokeObject;
    private Collider smokingCollider;
    private float smokeTill;
    
    // Стартовая отрисовка
    void Start()
    {
        // Only direct children are scanned, and a child without a Collider is skipped.
        foreach (Transform tr in transform)
        {
            if(tr.GetComponent<Collider>() == null)
                continue;
            if (firstId == 0)
            {
                firstId = tr.GetComponent<Collider>().GetInstanceID();
            }
            damageable.Add(tr.GetComponent<Collider>().GetInstanceID(), tr.GetComponent<Collider>());
            damageableId.Add(tr.GetComponent<Collider>().GetInstanceID());
        }
        
        if (smokePrefab != null)
        {
            // The smoke is parented at this object's origin; ColliderHitWith later moves it to the
            // hit child's local position.
            smokeObject = Instantiate(smokePrefab, Vector3.zero, Quaternion.identity);
            smokeObject.transform.parent = transform;
            smokeObject.transform.localPosition = Vector3.zero;
            smokeObject.transform.localRotation = Quaternion.identity;
            
            PaintExplosionRecursively(smokeObject.transform);
            // Starts with emission off on every particle system in the smoke hierarchy.
            SetSmokeState(smokeObject.transform, false);
        } else Debug.LogErrorFormat("{0}: SmokePrefab is null!", this.GetType());

    }
    
    private void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem explosion = tr.GetComponent<ParticleSystem>();
        
        if(explosion != null) PaintMaterials(explosion.GetComponent<Renderer>());
        else
        {
            ParticleSystemRenderer partRend = tr.GetComponent<ParticleSystemRenderer>();
            if (partRend != null) PaintMaterials(partRend);
        }

        foreach (Transform trChild in tr)
        {
            PaintExplosionRecursively(trChild);
        }
    }
    
    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(in render);
    }

    /// <summary>
    /// Разрыв от внешнего элемента. Нужно для передачи разрыва от модуля дальше
    /// </summary>
    /// <param name="id">id объекта</param>
    /// <param name="hpPercent">урон, если критический, будет повторяться, если нет, будет менять точку появления диыма</param>
    /// <returns>возвращает id модуля, в который по факту нанесли урон, если в нужном не было урона, берет первый</returns>
    public int ExternalHitWith(int id, float hpPercent)
    {
        // id is an index into the child-order list, not an instance id, and it must lie within the
        // list's range.
        int whatsHitId = damageableId[id];
        if (!damageable.ContainsKey(whatsHitId))
            whatsHitId = firstId;
        return ColliderHitWith(damageable[whatsHitId], hpPercent);
    }

    /// <summary>
    /// Always targets the first child collider.
    /// </summary>
    public int HitWith(float hpPercent)
    {
        return ColliderHitWith(damageable[firstId], hpPercent);
    }

    /// <summary>
    /// Takes an instance id and falls back to the first collider when the id is unknown.
    /// </summary>
    public int ColliderHitWith(int whatsHitId, float hpPercent)
    {
        if (damageable.ContainsKey(whatsHitId))
            return ColliderHitWith(damageable[whatsHitId], hpPercent);
        return ColliderHitWith(damageable[firstId], hpPercent);
    }

    public int ColliderHitWith(Collider whatsHit, float hpPercent)
    {
        // Example: a 30 percent hit with no smoke running moves the smoke and sets it for max(1,
        // 15) = 15 s. A 4 percent hit during that time adds 2 s without moving it.
        if (Time.time > smokeTill)
        {
            smokingCollider = whatsHit;
            if (smokeObject != null)
            {
                smokeObject.transform.localPosition = smokingCollider.transform.localPosition;
                // The period is at least one second, even for a zero-percent hit.
                smokeTill = Time.time + Mathf.Max(1f, hpPercent * secondsPerPercent);
                SetSmokeState(smokeObject.transform, true);
                StartCoroutine(EndSmoke());
            }
            else
            {
                Debug.LogWarningFormat("{0}: SmokeObject is null!, preventing smoke rendering", name);
            }
        }
        else
        {
            smokeTill += hpPercent * secondsPerPercent;
        }

        // Returns the smoking collider's index in child order, which is the form ExternalHitWith
        // accepts.
        return damageableId.IndexOf(smokingCollider.GetInstanceID());
    }

    private IEnumerator EndSmoke()
    {
        // Waits again if smokeTill was pushed later during the wait.
        while (Time.time < smokeTill)
        {
            yield return new WaitForSeconds(smokeTill - Time.time);
        }
        
        SetSmokeState(smokeObject.transform, false);
    }

    private void SetSmokeState(Transform tr, bool to)
    {
        if (tr == null)
        {
            Debug.LogErrorFormat("{0}: Provided transform reference is null!", name);
            return;
        }
        // Switches emission on this transform and, through recursion, on all its descendants.
        var particleSystems = tr.GetComponents<ParticleSystem>();
        foreach (var ps in particleSystems)
        {
            ps.enableEmission = to;
        }
        
        foreach (Transform trChild in tr)
        {
            SetSmokeState(trChild, to);
        }
    }
}
