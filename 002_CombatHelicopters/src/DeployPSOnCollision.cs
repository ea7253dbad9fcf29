/*
 * Drives a bullet-firing particle system and reacts where its particles hit. UpdateGunParameters
 * writes the gun's rate, spread, force, speed and lifetime into the system's modules, so Awake
 * must have cached the ParticleSystem first. For each collision event, OnParticleCollision picks a
 * water, armour or other hit effect by the struck object's layer or tag, and spawns it near the
 * camera, plus a ricochet when one is rolled. With blast on, the first event of a call also sends
 * distance-scaled damage through SendMessage to the objects it reaches.
 */
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;
using Beebyte.Obfuscator;
using CombatHelicopters.Enhanced.Level;
using JEM.Unity.Extension;
using CombatHelicopters.Photon;

[SkipRename]
public class DeployPSOnCollision : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and null before it; every module access in this class goes through it.
    /// </summary>
    public ParticleSystem ParticleSystem { get; private set; }

    [SkipRename]
    public GameObject waterPS;
    [SkipRename]
    public GameObject otherPS;
    [SkipRename]
    public GameObject armorPS;

    [SkipRename, Tooltip("Наземный радиус взрыва")]
    public float blastRadius = 3f;
    [SkipRename, Tooltip("Сила взрыва в центре")]
    public float blastDamage = 10f;
    [SkipRename, Tooltip("Калибр взрыва")]
    public float blastCaliber = 7.62f;
    [SkipRename, Tooltip("Наносить повреждения в радиусе?")]
    public bool blast;
    [SkipRename, Tooltip("Не переназначать кодом значение калибра ниже")]
    public bool customCaliber;
    [SkipRename, Tooltip("Уровни, объекты которых повреждать")]
    public LayerMask blastLayers;

    [SkipRename, Tooltip("Может ли происходить рикошет")]
    public bool ricochet = true;

    public void UpdateGunParameters(
        GunController.GunParameters gunParams,
        GunController.BulletParameters bulletParams
    ) {
        var emit = ParticleSystem.emission;
        if (gunParams.RateOfFire > 0)
        {
            // Rate of fire is treated as per minute, while rateOverTime is per second: 600 gives
            // 10 particles a second.
            emit.rateOverTime = gunParams.RateOfFire / 60f;
        }

        var shape = ParticleSystem.shape;
        if (gunParams.BulletScattering > 0f)
        {
            shape.enabled = true;
            // The spread becomes the emission cone's angle in degrees; a value of zero or less
            // leaves the authored shape alone.
            shape.angle = gunParams.BulletScattering;
        }

        var force = ParticleSystem.forceOverLifetime;
        // The force is written when the Y or the Z velocity is nonzero; a zero Y keeps its
        // authored value.
        if (bulletParams.YVelocity != 0f || bulletParams.ZVelocity != 0f)
        {
            force.enabled = true;
            if (bulletParams.YVelocity != 0f)
            {
                force.yMultiplier = bulletParams.YVelocity;
            }
            // Z is written whenever this branch runs, so a zero Z with a nonzero Y clears any
            // authored Z force.
            force.zMultiplier = bulletParams.ZVelocity;
            // Local space makes the force axes turn with the emitter's transform.
            force.space = ParticleSystemSimulationSpace.Local;
        }

        var main = ParticleSystem.main;
        if (bulletParams.StartSpeed > 0f)
        {
            // A start speed of zero or less keeps the authored speed, which the lifetime formula
            // below then uses.
            main.startSpeedMultiplier = bulletParams.StartSpeed;
        }

        if (bulletParams.DeathSpeed > 0f && force.zMultiplier != 0f)
        {
            // The time for a bullet to slow from start speed to death speed under the Z force.
            // Example: (800 - 200) / 60 gives 10 s. If the Z force is zero the authored lifetime
            // is kept.
            float lifetime = (
                main.startSpeedMultiplier - bulletParams.DeathSpeed
            ) / Mathf.Abs(force.zMultiplier);
            main.startLifetimeMultiplier = lifetime;
        }

        // Reports the start speed now in effect, whether authored or overridden, back through
        // bulletParams.
        bulletParams.SetRealStartSpeed(main.startSpeedMultiplier);
    }

    public void UpdateGunCaliber(float newCal)
    {
        // customCaliber keeps the inspector value against calibres pushed from the gun.
        if (!customCaliber)
        {
            blastCaliber = newCal;
        }
    }

    private void Awake()
    {
        ParticleSystem = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// A reusable buffer for collision events that is kept across calls.
    /// </summary>
    private List<ParticleCollisionEvent> collisionEvents =
        new List<ParticleCollisionEvent>(16);

    private void OnParticleCollision(GameObject other)
    {
        int safeLength = ParticlePhysicsExtensions.GetSafeCollisionEventSize(
            ParticleSystem);
        // The buffer is recreated with capacity for the reported number of events whenever its
        // Count is below that number.
        if (collisionEvents.Count < safeLength)
        {
            collisionEvents = new List<ParticleCollisionEvent>(safeLength);
        }

        int numCollisionEvents = ParticlePhysicsExtensions.GetCollisionEvents(
            ParticleSystem,
            other,
            collisionEvents);

        // Limits blast damage to one application per call, taken from the first collision event.
        bool hasBlastDamage = false;

        for (int i = 0; i < numCollisionEvents; i++)
        {
            Vector3 hitPos = collisionEvents[i].intersection;
            Quaternion hitRot = Quaternion.identity;
            GameObject effectPrefab = null;
            Vector3 surfaceNormal = collisionEvents[i].normal;
            // Direction runs from the emitter to the hit point, not along the particle's own
            // velocity.
            Vector3 hitDirection = (
                hitPos - transform.position).normalized;

            if (PhotonLauncher.IsWater(other.layer) || other.tag == "Ris")
            {
                effectPrefab = waterPS;
            }
            else if (armorPS != null &&
               Helper.MetallOrHardLayers.Contains(other.layer)
            )
            {
                // Turns the armour effect's forward axis back toward the emitter.
                effectPrefab = armorPS;
                hitRot = Quaternion.LookRotation(-hitDirection);
            }
            else
            {
                effectPrefab = otherPS;
            }

            // Only the visual effects are skipped by distance; blast damage below still applies to
            // far hits.
            if (Vector3.Distance(hitPos, Camera.main.transform.position) <
                    EnhancedCameraQuality
                        .MaximumViewingDistanceShort // все равно не увидим
               && effectPrefab != null
            ) {
                var ps = effectPrefab.Spawn(
                    Helper.EffectsRoot,
                    hitPos,
                    hitRot
                );
                // Swaps each renderer in the spawned effect to its night material.
                PaintExplosionRecursively(ps.transform);

                if (ricochet)
                {
                    var angle = Vector3.Angle(surfaceNormal, hitDirection);
                    // The angle to the normal becomes an angle to the surface plane: a head-on hit
                    // measures 180° and becomes 90°, and a 120° hit becomes 30°.
                    angle = angle > 90f ? angle - 90f : 90f - angle;
                    if (GunLoader.CalculateRicochetFromSurface(
                            angle,
                            other.layer))
                    {
                        var ric = GunLoader.RicochetPrefab.Spawn(
                            Helper.EffectsRoot,
                            hitPos,
                            Quaternion.LookRotation(Vector3.Reflect(hitDirection, surfaceNormal))
                        );
                        PaintExplosionRecursively(ric.transform);
                    }
                }
            }

            if (blast && !hasBlastDamage)
            {
                hasBlastDamage = true;
                BlastDamage(
                    hitPos,
                    transform.position,
                    collisionEvents[i].colliderComponent as Collider);
            }
        }
    }

    /// <summary>
    /// For each node, the renderer comes from the ParticleSystem when there is one, and otherwise
    /// from a ParticleSystemRenderer; the method then recurses into every child.
    /// </summary>
    void PaintExplosionRecursively(Transform tr)
    {
        var ps = tr.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            PaintMaterials(ps.GetComponent<Renderer>());
        }
        else
        {
            var pssr = tr.GetComponent<ParticleSystemRenderer>();
            if (pssr != null)
            {
                PaintMaterials(pssr);
            }
        }
        foreach (Transform child in tr) PaintExplosionRecursively(child);
    }

    void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(render);
    }

    private void BlastDamage(
        Vector3 position,
        Vector3 sourcePosition,
        Collider mainCollider
    ) {
        // A hit on a rigidbody's collider damages only that body, marked as a direct hit, and
        // skips the area search; its distance is near zero, so it takes close to the full
        // blastDamage.
        if (mainCollider.attachedRigidbody != null)
        {
            BlastCollider(
                mainCollider,
                position,
                sourcePosition,
                mainCollider.attachedRigidbody.gameObject,
                true);
            return;
        }

        // Надо определить по-хитрому, в чем, собственно, и попали
        // Отсорируем наши коллайдеры в радиусе так, чтобы рассмотреть сначала
        // тех, кто ближе, и, соответственно, важнее.
        var gotAlready = new List<GameObject>();
        var colliders = new List<Collider>(Physics.OverlapSphere(
            position,
            blastRadius,
            blastLayers));
        colliders.Sort((c1, c2) =>
        {
            var c1dist = Vector3.Distance(c1.ClosestPointOnBounds(position),
                position);
            var c2dist = Vector3.Distance(c2.ClosestPointOnBounds(position),
                position);
            return c1dist.CompareTo(c2dist);
        });
        for (int i = 0, cnt = colliders.Count; i < cnt; i++)
        {
            var col = colliders[i];
            var interest = col.gameObject; // даже если у него нет rigidbody
            if (col.attachedRigidbody != null)
            {
                interest = col.attachedRigidbody.gameObject;
            }
            // Objects are deduplicated by rigidbody, or by their own object when they have none. A
            // body with several colliders is therefore damaged once, through its nearest collider,
            // thanks to the sort above.
            if (!gotAlready.Contains(interest))
            {
                gotAlready.Add(interest);
                BlastCollider(
                    col,
                    position,
                    sourcePosition, interest);
            }
        }

        gotAlready.Clear();
    }

    private void BlastCollider(
        Collider col,
        Vector3 position,
        Vector3 sourcePosition,
        GameObject interest,
        bool directHit = false
    ) {
        var dist = Vector3.Distance(
            col.ClosestPointOnBounds(position),
            position);
        // Linear falloff from the closest bounds point: with blastDamage 10 and blastRadius 3, a
        // distance of 1.5 gives 5, and 0 gives the full 10.
        var dmg = blastDamage * (1f - dist / blastRadius);
        // Owner, door-gunner and ground-turret flags are looked up by this emitter object's
        // instance ID.
        var ownerId = WeaponRegistry.GetGunOwnerId(gameObject.GetInstanceID());

        var explData = new ExplosionData
        {
            Damage = dmg,
            OwnerID = ownerId,
            ColliderInstanceID = col.GetInstanceID(),
            IsDoorGunner = WeaponRegistry.IsDoorGunner(
                gameObject.GetInstanceID()),
            ShotFromGround = WeaponRegistry.IsGroundTurret(
                gameObject.GetInstanceID()),
            ArmorPenetration = blastCaliber,
            Position = position,
            OriginalDamage = blastDamage,
            DamageRadius = blastRadius,
            Source = directHit ? ExplosionData.ExplosionSource.Missile : ExplosionData.ExplosionSource.MissileBlast,
            DirectHit = directHit,
            SourcePosition = sourcePosition
        };

        // Calls MissileBlastDamage on every component of the target; objects without it are passed
        // over silently.
        interest.SendMessage(
            "MissileBlastDamage",
            explData,
            SendMessageOptions.DontRequireReceiver);
    }
}
