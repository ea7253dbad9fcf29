/*
 * Turns accumulated weapon damage into a one-time building collapse. Particle hits, triggers,
 * collisions and missile blasts add to one hit total, and crossing HitsToFall calls GoFall. GoFall
 * shows the effects, sends TargetDead and switches off colliders. It then starts Fall, which sinks
 * and optionally tilts the object along Curve before deactivating it, and EnableDead, which
 * reveals the Dead replacement after a delay. DeadExternally starts the same collapse without any
 * damage.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Beebyte.Obfuscator;

[SkipRename]
public class FallingBuilding : MonoBehaviour
{
    [FormerlySerializedAs("hitsToFall")]
    [SkipRename] 
    public int HitsToFall = 10;
    [SkipRename, FormerlySerializedAs("effects")] 
    public Transform[] Effects;

    [SkipRename, Space, FormerlySerializedAs("fallDistance")] 
    public float FallDistance;
    [SkipRename, FormerlySerializedAs("fallTime")] 
    public float FallTime;

    [SkipRename, Space, FormerlySerializedAs("dead")] 
    public GameObject Dead;
    [SkipRename, FormerlySerializedAs("enableDeadAfter")] 
    public float EnableDeadAfter;

    [SkipRename, Space, FormerlySerializedAs("curve")] 
    public AnimationCurve Curve;

    [SkipRename, FormerlySerializedAs("xRotation")] 
    public float XRotation;
    [SkipRename, FormerlySerializedAs("curveX")] 
    public AnimationCurve CurveX;
    [SkipRename, FormerlySerializedAs("zRotation")] 
    public float ZRotation;
    [SkipRename, FormerlySerializedAs("curveZ")] 
    public AnimationCurve CurveZ;

    private bool _falling;
    /// <summary>
    /// Float total of damage received. Particle, trigger and blast hits must exceed HitsToFall,
    /// while a collision only needs to reach it.
    /// </summary>
    private float _hits;

    private bool _fallingCoroutineStarted;
    private bool _deadCoroutineStarted;

    private void Start()
    {
        foreach (Transform effect in Effects)
        {
            effect.gameObject.SetActive(false);
        }
        if (Curve != null && Curve.length > 0)
        {
            Debug.Log(string.Format("curve on {0} length = {1}", gameObject.name, Curve.length), this);
        }
    }

    private void OnParticleCollision(GameObject other)
    {
        // Damage comes from WeaponDamage, looked up by the name of the hitting object.
        _hits += GetDamage(other.name);
        if (_hits > HitsToFall)
        {
            GoFall();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Contact with the GroundForces layer adds a whole HitsToFall, which by itself reaches the
        // >= check below when earlier damage was non-negative.
        if (collision.gameObject.layer == UnityConstants.Layers.GroundForces)
        {
            _hits += HitsToFall;
        }
        else
        {
            _hits += GetDamage(collision.gameObject.name);
        }
        if (_hits >= HitsToFall)
        {
            GoFall();
        }
    }

    public void MissileBlastDamage(ExplosionData data)
    {
        _hits += data.Damage;
        if (_hits > HitsToFall) 
        {
            GoFall();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        _hits += GetDamage(other.name);
        if (_hits > HitsToFall)
        {
            GoFall();
        }
    }

    private void GoFall()
    {
        // The _falling flag makes the collapse one-shot, so later hits or a repeated
        // DeadExternally do nothing.
        if (_falling)
        {
            return;
        }

        _falling = true;
        StartEffects();
        gameObject.SendMessage("TargetDead", SendMessageOptions.DontRequireReceiver);
        foreach (var c in gameObject.GetComponents<Collider>())
        {
            c.enabled = false;
        }
        if (Dead == null)
        {
            Debug.LogError("Dead property is not set for falling building", this);
        }
        else
        {
            // Colliders on Dead and on its direct children are turned off before Dead is shown, so
            // the replacement appears without collision at those two levels.
            var components = Dead.GetComponents<Collider>();
            if (components != null)
            {
                foreach (var t in components)
                {
                    t.enabled = false;
                }
                foreach (Transform tra in Dead.transform)
                {
                    var childColliders = tra.GetComponents<Collider>();
                    if (childColliders != null) foreach (var t in childColliders)
                    {
                          t.enabled = false;
                    }
                }
            }
        }
        StartCoroutine(Fall());
        StartCoroutine(EnableDead());
    }

    private void Register()
    {
        GameObject go = gameObject;
        Map.RegisterBuilding(go.GetInstanceID(), go);
    }

    private void Alert()
    {
        Map.BuildingDeadInternally(gameObject.GetInstanceID());
    }

    public void DeadExternally()
    {
        GoFall();
    }

    private void StartEffects()
    {
        foreach (Transform effect in Effects)
        {
            // Moving the effects out from under this object keeps them active when Fall later
            // deactivates the building.
            effect.parent = Helper.EffectsRoot;
            effect.gameObject.SetActive(true);
        }
    }

    private IEnumerator Fall()
    {
        if (_fallingCoroutineStarted)
        {
            yield break;
        }
        
        _fallingCoroutineStarted = true;
        float realFallDistance;
        // A zero FallDistance means sinking by the renderer's bounds height, or by nothing if
        // there is no Renderer.
        if (Math.Abs(FallDistance) < float.Epsilon)
        {
            var rend = GetComponent<Renderer>();
            realFallDistance = rend == null ? 0f : rend.bounds.size.y;
        }
        else
        {
            realFallDistance = FallDistance;
        }

        // A zero FallTime defaults to 1.5 seconds. Without a curve, speed is distance over time:
        // 20 units in 2 s gives 10 per second, and the first segment check comes after twice the
        // fall time.
        float realFallTime = Math.Abs(FallTime) < float.Epsilon ? 1.5f : FallTime;
        var speed = realFallDistance / realFallTime;

        var pos = transform.position + new Vector3(0f, -realFallDistance, 0f);
        
        var nextI = Time.time + realFallTime * 2f;
        var i = 0;
        // Each curve segment sets its own speed: the value drop between consecutive keys times the
        // distance, over that segment's share of the fall time. Keys (0, 1) and (0.5, 0.2) with 20
        // units over 2 s give a 1 s segment at 0.8*20/1 = 16 units per second.
        if (Curve.length > 1)
        {
            var localWay = realFallTime * (Curve.keys[i + 1].time - Curve.keys[i].time);
            speed = (Curve.keys[i].value - Curve.keys[i + 1].value) * realFallDistance / localWay;
            nextI = Time.time + localWay;
            i++;
        }

        yield return null;

        // Rotation runs at a constant rate, the full angle spread over the fall time, and only
        // while the loop is still moving.
        var xrSpeed = XRotation / realFallTime;
        var zrSpeed = ZRotation / realFallTime;
        while (Vector3.Distance(transform.position, pos) > 0.1f)
        {
            if (Time.time > nextI)
            {
                nextI = Time.time + realFallTime;
                // After the last key the current speed is kept, and the check simply re-arms one
                // fall time later.
                if (i < Curve.length - 1)
                {
                    var localWay = realFallTime * (Curve.keys[i + 1].time - Curve.keys[i].time);
                    speed = (Curve.keys[i].value - Curve.keys[i + 1].value) * realFallDistance / localWay;
                    nextI = Time.time + localWay;
                    i++;
                }
            }
            if (Math.Abs(XRotation) > float.Epsilon)
            {
                transform.Rotate(xrSpeed * Time.deltaTime, 0f, 0f, Space.Self);
            }
            if (Math.Abs(ZRotation) > float.Epsilon)
            {
                transform.Rotate(0f, 0f, zrSpeed * Time.deltaTime, Space.Self);
            }
            transform.position = Vector3.MoveTowards(transform.position, pos, speed * Time.deltaTime);
            yield return null;
        }

        // Deactivating the object also stops any coroutine still running on it, including
        // EnableDead, so its delay has to end before the fall does.
        gameObject.SetActive(false);
    }

    private IEnumerator EnableDead()
    {
        if (_deadCoroutineStarted)
        {
            yield break;
        }

        _deadCoroutineStarted = true;
        if (Dead == null)
        {
            Debug.Log("DEAD is NULL on " + gameObject.name, this);
            yield break;
        }
        // The extra 0.1 s keeps a zero EnableDeadAfter from showing Dead in the same frame the
        // collapse starts.
        yield return new WaitForSeconds(0.1f + EnableDeadAfter);
        Dead.SetActive(true);
    }

    private float GetDamage(string nameFrom)
    {
        return WeaponDamage.GetDamage(nameFrom);
    }
}
