/*
 * Turns particle collisions of a bullet or rocket particle system into hit effects, ricochets and
 * optional area damage. A gun calls UpdateGunParameters and UpdateGunCaliber to shape the emitter
 * and set the blast caliber, and Awake must have cached the ParticleSystem before either runs. On
 * each OnParticleCollision call, every collision event picks a water, armor or generic effect. The
 * effect is spawned if the hit is within viewing range, tinted through GunLoader, and may be
 * followed by a ricochet. At most one event per call triggers BlastDamage, which sends
 * ExplosionData to the hit objects by message.
 */
using Beebyte.Obfuscator;
using System.Collections.Generic;
using UnityEngine;

[SkipRename]
public class DeployPSOnCollision : MonoBehaviour
{
    [SkipRename]
    public GameObject waterPS; // Spawn if Collision hit with water
    [SkipRename]
    public GameObject otherPS; // Spawn if Collision hit with other object (except water and armor)
    [SkipRename]
    public GameObject armorPS; // Spawn if Collision hit with armor
    [SkipRename]
    [Tooltip("Наносить повреждения в радиусе?")]
    public bool blast = false;
    /// <summary>
    /// When set, UpdateGunCaliber leaves blastCaliber as set in the inspector; blastCaliber is what
    /// BlastCollider sends as ArmorPenetration.
    /// </summary>
    [SkipRename]
    [Tooltip("Не переназначать кодом значение калибра ниже")]
    public bool customCaliber;
    [SkipRename]
    [Tooltip("Уровни, объекты которых повреждать")]
    public LayerMask blastLayers;

    /// <summary>
    /// Used both as the OverlapSphere radius and as the distance at which blast damage falls to
    /// zero.
    /// </summary>
    [SkipRename]
    [Tooltip("Наземный радиус взрыва")]
    public float blastRadius = 3f;

    [SkipRename]
    [Tooltip("Сила взрыва в центре")]
    public float blastDamage = 10f;

    [SkipRename]
    [Tooltip("Калибр взрыва")]
    public float blastCaliber = 7.62f;

    [SkipRename]
    [Tooltip("Может ли происходить рикошет")]
    public bool ricochet = true;

    /// <summary>
    /// Buffer reused for GetCollisionEvents, replaced by a larger list when the safe event size
    /// calls for it.
    /// </summary>
    private List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>(16);

    public ParticleSystem ParticleSystem { get; private set; }

    /// <summary>
    /// Parameters of zero or less keep the prefab's own setting, except the Z force, which is
    /// written whenever either velocity is non-zero.
    /// </summary>
    public void UpdateGunParameters(GunController.GunParameters gunParams, GunController.BulletParameters bulletParams)
    {
        ParticleSystem.EmissionModule em = ParticleSystem.emission;
        if (gunParams.RateOfFire > 0)
        {
            // Rate of fire is per minute and emission is per second, e.g. 600 / 60 = 10 particles
            // a second.
            em.rateOverTime = gunParams.RateOfFire / 60f;
        }

        ParticleSystem.ShapeModule sh = ParticleSystem.shape;
        if (gunParams.BulletScattering > 0f)
        {
            // Scattering is used as the shape module's cone angle.
            sh.enabled = true;
            sh.angle = gunParams.BulletScattering;
        }

        ParticleSystem.ForceOverLifetimeModule force = ParticleSystem.forceOverLifetime;
        // The force module is enabled when either the Y or the Z velocity is set, so the lifetime
        // below uses the Z deceleration given by the bullet parameters.
        if (bulletParams.YVelocity != 0 || bulletParams.ZVelocity != 0)
        {
            force.enabled = true;
            if (bulletParams.YVelocity != 0)
            {
                force.yMultiplier = bulletParams.YVelocity;
            }
            force.zMultiplier = bulletParams.ZVelocity;
            force.space = ParticleSystemSimulationSpace.Local;
        }

        ParticleSystem.MainModule main = ParticleSystem.main;
        if (bulletParams.StartSpeed > 0f)
        {
            main.startSpeedMultiplier = bulletParams.StartSpeed;
        }
        // If the force block above was skipped, force.zMultiplier here is the prefab's own value.
        if (bulletParams.DeathSpeed > 0f && force.zMultiplier != 0f)
        {
            // Lifetime is how long the Z force takes to bring the bullet from start speed down to
            // death speed, e.g. (800 - 200) / 100 = 6 seconds. A zero Z force keeps the prefab's
            // lifetime.
            float sl = (main.startSpeedMultiplier - bulletParams.DeathSpeed) / Mathf.Abs(force.zMultiplier);
            main.startLifetimeMultiplier = sl;
        }
        // Reports the start speed actually in use, which is the prefab's when StartSpeed was not
        // positive.
        bulletParams.SetRealStartSpeed(main.startSpeedMultiplier);
    }

    public void UpdateGunCaliber(float newCal)
    {
        if (!customCaliber)
        {
            blastCaliber = newCal;
        }
    }

    private void Awake()
    {
        // Cached here; the other methods read this property and need Awake to have run first.
        ParticleSystem = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Unity calls this while the collision module sends collision messages; other is the object
    /// hit, and the loop handles every event this call reports for it.
    /// </summary>
    private void OnParticleCollision(GameObject other)
    {
        // The list is replaced before reading so it can hold every event GetCollisionEvents may
        // return.
        var safeLength = ParticlePhysicsExtensions.GetSafeCollisionEventSize(ParticleSystem);
        if (collisionEvents.Count < safeLength)
        {
            collisionEvents = new List<ParticleCollisionEvent>(safeLength);
        }

        int numCollisionEvents = ParticlePhysicsExtensions.GetCollisionEvents(ParticleSystem, other, collisionEvents);
	    // Limits area damage to one blast per call, even when several particles hit the same
	    // object.
	    bool blasted = false;
	    for (int i = 0; i < numCollisionEvents; i++)
	    {
            Vector3 spawnPoint = collisionEvents[i].intersection;

            Quaternion rotationEffect = Quaternion.identity;
	        GameObject effectPrefab = null;
	        Vector3 reflectionNormal = collisionEvents[i].normal;
	        // Direction from the emitter to the hit point, used to turn the armor effect back
	        // toward the shooter and to compute the ricochet.
	        Vector3 shotDir = (spawnPoint - transform.position).normalized;
	        // Layer 4 is Unity's built-in Water layer, and objects tagged Ris also get the water
	        // effect. Armor applies only if armorPS is set and the layer is in
	        // Helper.MetallOrHardLayers; everything else uses otherPS, which may be null.
	        if (other.layer == 4 || other.tag == "Ris")
	        {
	            effectPrefab = waterPS;
	        }
	        else if(armorPS != null && Helper.MetallOrHardLayers.Contains(other.layer))
	        {
                effectPrefab = armorPS;
                rotationEffect = Quaternion.LookRotation(-shotDir);
            }
	        else
	        {
	            effectPrefab = otherPS;
	        }

            // Effects are spawned only within CameraQualityScript.MaximumViewingDistance of the
            // main camera; the blast further down does not depend on this check.
            if (Vector3.Distance(spawnPoint, Camera.main.transform.position) < CameraQualityScript.MaximumViewingDistance
                && effectPrefab != null)
            {
                GameObject result = effectPrefab.Spawn(Helper.EffectsRoot, spawnPoint, rotationEffect);
                // The spawned effect and all its children go through the night material change.
                PaintExplosionRecursively(result.transform);

                // Do ricochet
                if (ricochet)
                {
                    // Vector3.Angle between the surface normal and the shot is 180 for a head-on
                    // hit. Folding it around 90 gives the angle above the surface, e.g. 150
                    // becomes 60 and 95 becomes 5, so small values mean grazing shots.
                    float shotAngle = Vector3.Angle(reflectionNormal, shotDir);
                    shotAngle = (shotAngle > 90f) ? (shotAngle - 90f) : (90f - shotAngle);
                    if (GunLoader.CalculateRicochetFromSurface(shotAngle, other.layer))
                    {
                        // Create a ricochet
                        GameObject ricochetObj;
                        // The ricochet points along the shot mirrored about the surface normal.
                        ricochetObj = GunLoader.RicochetPrefab.Spawn(Helper.EffectsRoot, spawnPoint,
                            Quaternion.LookRotation(Vector3.Reflect(shotDir, reflectionNormal)));
                        PaintExplosionRecursively(ricochetObj.transform);
                    }
                }

            }

            if (blast && !blasted)
	        {
	            blasted = true;
                // The blast is centred on the first event's hit point and uses that event's
                // collider to detect a direct hit.
                BlastDamage(spawnPoint, transform.position, (Collider)collisionEvents[i].colliderComponent);
	        }
        }
    }

    /// <summary>
    /// Walks the effect hierarchy depth first. On each transform the ParticleSystem's renderer is
    /// used, and the legacy ParticleRenderer is used only when no ParticleSystem is there.
    /// </summary>
    private void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem part1 = tr.GetComponent<ParticleSystem>();
        if (part1 != null)
        {
            PaintMaterials(part1.GetComponent<Renderer>());
        }
        else
        {
            ParticleRenderer part2 = tr.GetComponent<ParticleRenderer>();
            if (part2 != null)
            {
                PaintMaterials(part2);
            }
        }

        foreach (Transform t in tr)
            PaintExplosionRecursively(t);
    }

    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(render);
    }
    
    /// <summary>
    /// Works in two modes: a collider with an attached Rigidbody is treated as a direct hit and
    /// damaged alone; otherwise every object within blastRadius on blastLayers is damaged once.
    /// </summary>
    private void BlastDamage(Vector3 position, Vector3 sourcePosition, Collider mainCollider)
    {
        // if directly hitting something - only damage that object
        if (mainCollider.attachedRigidbody != null)
        {
            BlastCollider(mainCollider, position, sourcePosition, mainCollider.attachedRigidbody.gameObject, true);
            return;
        }

        List<GameObject> damagedObjects = new List<GameObject>();
        // Массив коллайдеров в указанной области
        List<Collider> cols = new List<Collider>(Physics.OverlapSphere(position, blastRadius, blastLayers));
        // Объекты в списке упорядочены по дистанции: от ближнего к дальней, дистанция ищется от каждой точки BoundingBox каждого объекта до центра взрыва
        cols.Sort((Collider c1, Collider c2) =>
        {
            var d0 = Vector3.Distance(c1.ClosestPointOnBounds(position), position);
            var d1 = Vector3.Distance(c2.ClosestPointOnBounds(position), position);
            return d0.CompareTo(d1);
        });
        for (int i = 0, j = cols.Count; i < j; i++)
        {
            var col = cols[i];
            // Colliders of one Rigidbody are grouped under that body's GameObject, which also
            // receives the message.
            GameObject interest = col.gameObject;

            // attachedRigidbody - "The Rigidbody attached to this Collider". 
            if (col.attachedRigidbody != null)
                interest = col.attachedRigidbody.gameObject;
            // Because the list is sorted nearest first, an object with several colliders is
            // damaged once, through the collider closest to the blast.
            if (!damagedObjects.Contains(interest))
            {
                damagedObjects.Add(interest);
                BlastCollider(col, position, sourcePosition, interest);
            }
        }
        damagedObjects.Clear();
    }

    private void BlastCollider(Collider col, Vector3 position, Vector3 sourcePosition, GameObject interest, bool directHit = false)
    {
        Vector3 closestPoint = col.ClosestPointOnBounds(position);
        float distance = Vector3.Distance(closestPoint, position);
        // Damage falls linearly from blastDamage at the centre to zero at blastRadius, e.g. 10 *
        // (1 - 1.5 / 3) = 5 at 1.5 m from a 3 m blast.
        float finalDamage = blastDamage * (1 - (distance/blastRadius));

        // The owner and shooter kind are looked up in WeaponRegistry by this emitter's instance
        // ID.
        int ownerId = WeaponRegistry.GetGunOwnerId(gameObject.GetInstanceID());

        ExplosionData explosionData = new ExplosionData()
        {
            Damage = finalDamage,
            OwnerID = ownerId,
            ColliderInstanceID = col.GetInstanceID(),
            IsDoorGunner = WeaponRegistry.IsDoorGunner(gameObject.GetInstanceID()),
            ShotFromGround = WeaponRegistry.IsGroundTurret(gameObject.GetInstanceID()),
            ArmorPenetration = blastCaliber,
            Position = position,
            OriginalDamage = blastDamage,
            DamageRadius = blastRadius,
            Source = (directHit ? ExplosionData.ExplosionSource.RocketDirectHit : ExplosionData.ExplosionSource.RocketExplosion),
            DirectHit = directHit,
            SourcePosition = sourcePosition,
        };

        // Sent with SendMessage to the target GameObject; objects without a MissileBlastDamage
        // method ignore it.
        interest.SendMessage("MissileBlastDamage", explosionData, SendMessageOptions.DontRequireReceiver);
    }
}
