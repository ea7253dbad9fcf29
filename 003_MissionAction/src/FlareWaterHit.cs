/*
 * At Start, registers every collider from WaterColliderData.Colliders with the particle trigger
 * module, so flare particles that enter or sit inside water are killed; with no water colliders
 * the trigger is turned off.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlareWaterHit : MonoBehaviour
{
    // Ссылка на компонент системы частиц
    private ParticleSystem ps;
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        ParticleSystem.TriggerModule trigger = ps.trigger;
        List<Collider> cols = WaterColliderData.Colliders;
        if (cols != null && cols.Count > 0)
        {
            trigger.enabled = true;
            for (int i = 0, j = cols.Count; i < j; i++)
            {
                trigger.SetCollider(i, cols[i]);
            }
            trigger.inside = ParticleSystemOverlapAction.Kill;
            trigger.enter = ParticleSystemOverlapAction.Kill;
            trigger.exit = ParticleSystemOverlapAction.Ignore;
            trigger.outside = ParticleSystemOverlapAction.Ignore;
            // Particles count as touching water at half their radius.
            trigger.radiusScale = 0.5f;
        }
        else
        {
            trigger.enabled = false;
        }
    }
}
