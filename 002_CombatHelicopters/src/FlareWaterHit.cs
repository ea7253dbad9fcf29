/*
 * At Start, registers each collider in WaterColliderData.Colliders as a trigger on this particle
 * system, so particles that enter or sit inside water are killed. The overlap test uses half the
 * particle radius. With no colliders listed, the trigger module is turned off. The list is read
 * once, so later changes to it are not picked up.
 */
using UnityEngine;

public class FlareWaterHit : MonoBehaviour
{
    private ParticleSystem ps;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        var triggs = ps.trigger;
        var list = WaterColliderData.Colliders;
        if (list != null && list.Count > 0)
        {
            triggs.enabled = true;
            for (var i = 0; i < list.Count; i++)
            {
                triggs.SetCollider(i, list[i]);
            }
            triggs.inside = ParticleSystemOverlapAction.Kill;
            triggs.enter = ParticleSystemOverlapAction.Kill;
            triggs.exit = ParticleSystemOverlapAction.Ignore;
            triggs.outside = ParticleSystemOverlapAction.Ignore;
            triggs.radiusScale = 0.5f;
        }
        else
        {
            triggs.enabled = false;
        }
    }
}
