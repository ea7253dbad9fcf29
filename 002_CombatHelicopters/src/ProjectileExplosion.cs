/*
 * Handles a projectile's explosion: it spawns a land or water effect, applies night materials to
 * the effect's particle renderers, and sends blast damage to each object found in the blast
 * sphere. Owner data should be set through one of the ReceiveOwner overloads before
 * StartExplosion, because each damage message carries OwnerId, IsGroundUnit and SupplierOwner.
 * StartExplosion schedules recycling, then spawns the effect, then sends damage. OnDisable clears
 * the owner data, so a later explosion reports no owner unless ReceiveOwner is called again.
 */
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using UnityEngine;
using Random = UnityEngine.Random;

public class ProjectileExplosion : ModernBehaviour
{
    [Header("Эффект наземного взрыва")]
    [SerializeField] protected GameObject landExlosion;

    [Header("Эффект взрыва на воде")]
    [SerializeField] protected GameObject waterExplosion;

    [Space(10)]
    [Header("Способ распределения дамага от взрыва")]
    [SerializeField] protected BlastType blastType;

    [Header("Повреждения вертолету в % от жизней в дальнем радиусе")]
    [SerializeField] protected float blastPercentFar;

    [Header("Повреждения вертолету в % от жизней в ближнем радиусе")]
    [SerializeField] protected float blastPercentNear;

    [Header("Обязательное число критов вертолету в ближнем радиусе")]
    [SerializeField] protected int blastMandatoryCrits;

    [Header("Уровни, объекты которых повреждать")]
    [SerializeField] protected LayerMask blastLayers;

    [Header("Наземный радиус взрыва ракеты")]
    [SerializeField] protected float blastRadius = 3.0f;

    [Header("Сила взрыва в центре")]
    [SerializeField] protected float blastDamage = 20.0f;

    [Header("Тип взрыва")]
    [SerializeField] protected ExplosionData.ExplosionSource ExplosionType = ExplosionData.ExplosionSource.Rocket;


    private float armoredBlastRadius = 0f;
    private float armoredBlastDamage = 0f;
    
    private float armoredCriticalRadius = 0f;
    private float armoredCriticalDamage = 0f;
    
    /// <summary>
    /// Owner, OwnerId, EnemyTeam, IsGroundUnit and SupplierOwner are filled by ReceiveOwner and
    /// reset by OnDisable. A zero OwnerId or SupplierOwner means there is none.
    /// </summary>
    protected GameObject Owner;
    protected int OwnerId;
    protected EnhancedNationTeam EnemyTeam;
    protected bool IsGroundUnit;
    protected int SupplierOwner;

    private void OnDisable()
    {
        Owner = null;
        OwnerId = 0;
        EnemyTeam = EnhancedNationTeam.Unknown;
        SupplierOwner = 0;
        IsGroundUnit = false;
    }

    /// <summary>
    /// Takes a network helicopter id. When the id is 0 or no helicopter is found, Owner keeps its
    /// current value, which is null after OnDisable.
    /// </summary>
    public void ReceiveOwner(int ownerid, EnhancedNationTeam ownerTeam, bool is_ground_unit = false)
    {
        OwnerId = ownerid;
        if (OwnerId != 0)
        {
            var photonHelicopter = Battlefield.GetPhotonHelicopter(ownerid);
            if (photonHelicopter != null)
            {
                Owner = photonHelicopter.gameObject;
            }
        }
        // The given team is stored as is, while the GameObject overload derives the opposing team
        // itself.
        EnemyTeam = ownerTeam;
        IsGroundUnit = is_ground_unit;
    }

    /// <summary>
    /// Owner must not be null, because its instance id is resolved to a helicopter id.
    /// </summary>
    public void ReceiveOwner(GameObject own, bool isGroundUnit = false, int mortarOwner = 0)
    {
        Owner = own;
        OwnerId = PhotonStarter.Ref.ResolveHelicopterIdentity(Owner.GetInstanceID());
        if (OwnerId != 0)
        {
            var photonHelicopter = Battlefield.GetPhotonHelicopter(OwnerId);
            // TeamA gives TeamB and any other team gives TeamA. With no id or no helicopter,
            // EnemyTeam keeps its previous value.
            if(photonHelicopter!=null)
                EnemyTeam = photonHelicopter.GetTeam() == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
        }
        SupplierOwner = mortarOwner;
        IsGroundUnit = isGroundUnit;
    }

    public void StartExplosion(int collisionLayer, Collider collisionWith = null)
    {
        // Recycling is scheduled first, so the object is returned five seconds later even if the
        // steps below throw.
        InvokeRecycle(5.0f);
        // The collider's tag helps choose the water effect. With no collider, an empty tag is
        // passed.
        SpawnExplosion(collisionLayer, collisionWith != null ? collisionWith.tag : "");
        SendExplosionMessage(collisionWith);
    }

    protected void SendExplosionMessage(Collider contactCollider)
    {
        // One rigidbody can have several colliders in the sphere. The handled list makes sure each
        // object gets only one message.
        var colliders = Physics.OverlapSphere(transform.position, blastRadius, blastLayers);
        var handled = new List<GameObject>(colliders.Length);
        foreach (var col in colliders)
        {
            var go = col.gameObject;
            // Colliders are grouped under their rigidbody's object. A collider without a rigidbody
            // counts as its own object.
            if (col.attachedRigidbody != null)
            {
                go = col.attachedRigidbody.gameObject;
            }
            if (!handled.Contains(go))
            {
                handled.Add(go);
                var rigidbodyCollider = col; 
                // If the contact collider belongs to this object, the hit is treated as direct. A
                // contact collider without a rigidbody never matches here.
                if (contactCollider != null && contactCollider.attachedRigidbody != null &&
                    contactCollider.attachedRigidbody.gameObject == go)
                {
                    rigidbodyCollider = contactCollider;
                }
                var distance = Vector3.Distance(rigidbodyCollider.ClosestPointOnBounds(transform.position), transform.position);
                float finalDamage;
                if (rigidbodyCollider != contactCollider)
                {
                    // подсчитываем минимальную дистанцию до одного из ригидбодиевых коллайдеров, чтобы на всех объектах урон был одинаковый
                    var minDistance = distance;
                    
                    // For example, two colliders of one rigidbody at 1.2 and 0.7 give a distance
                    // of 0.7, and the message uses the 0.7 collider's instance id.
                    for (int i = 0, n = colliders.Length; i < n; i++)
                    {
                        if (colliders[i] != col && colliders[i].attachedRigidbody != null &&
                            colliders[i].attachedRigidbody.gameObject == go)
                        {
                            var newDistance = Vector3.Distance(colliders[i].ClosestPointOnBounds(transform.position), transform.position);
                            if (newDistance < minDistance)
                            {
                                minDistance = newDistance;
                                rigidbodyCollider = colliders[i];
                            }
                        }
                    }
                    distance = minDistance;
                }
                else
                {
                    // A direct hit counts as distance 0, so it gets the full blastDamage.
                    distance = 0;
                }
                
                // Objects on the GroundForces layer use the parabolic falloff. All others use
                // blastType.
                finalDamage = CalculateDamage(distance, go.layer == UnityConstants.Layers.GroundForces);


                // Damage is truncated, so 17.9 becomes 17. DirectHit is also true when the
                // explosion lies inside a collider's bounds, because ClosestPointOnBounds then
                // returns the explosion position itself.
                var damage = new ExplosionData
                {
                    Position = transform.position,
                    OriginalDamage = blastDamage,
                    DamageRadius = blastRadius,
                    Damage = (int) finalDamage,
                    OwnerID = OwnerId,
                    ColliderInstanceID = rigidbodyCollider.GetInstanceID(),
                    ShotFromGround = IsGroundUnit,
                    Source = ExplosionType,
                    DirectHit = distance == 0,
                };
                 
                // зависимые параметры от бронированности цели
                if (blastPercentFar > 0)
                {
                    // дистанция двойного взрыва как определено в доках геймдизайна
                    damage.DamagePercent = distance < 0.62f * blastRadius ? blastPercentNear : blastPercentFar;   
                }
                // With blastRadius 3, blastPercentNear applies below 1.86 and mandatory crits
                // apply below 1.5.
                if (blastMandatoryCrits > 0)
                {
                    // дистанция обязательного кита как определено в доках геймдизайна
                    damage.DamageMandatoryCrit = distance < 0.5f * blastRadius ? blastMandatoryCrits : 0;   
                }
                
                // When the value is zero, SupplierID keeps the default value of the data.
                if (SupplierOwner != 0)
                {
                    damage.SupplierID = SupplierOwner;
                }

                // The call reaches MissileBlastDamage on every component of the object. Objects
                // without that method are skipped without an error.
                go.SendMessage("MissileBlastDamage", damage, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// расчет урона взрыва ракеты
    /// </summary>
    /// <param name="distance">дистанция до центра взрыва</param>
    /// <param name="isGroundForces">цель является наземным объектом</param>
    /// <returns></returns>
    private float CalculateDamage(float distance, bool isGroundForces)
    {
        // With blastDamage 20, blastRadius 3 and distance 1.5, ground objects take 20·1.5²/9 = 5,
        // LinearToHalf gives 15 and Linear gives 10.
        if (isGroundForces)
        {
            // параболическая формула для наземных объектов
            return blastDamage * Mathf.Pow(blastRadius - distance, 2.0f) / Mathf.Pow(blastRadius, 2.0f);
        }

        // линейная формула расчета взрыва
        if (blastType == BlastType.LinearToHalf)
        {
            // At the edge of the radius, this still gives half of blastDamage.
            return blastDamage * (1 - 0.5f * distance / blastRadius);
        }

        // At the edge of the radius, this gives zero.
        return blastDamage * (1 - distance / blastRadius);
    }
    
    
    /// <summary>
    /// отображение эффекта взрыва
    /// </summary>
    protected void SpawnExplosion(int collisionLayer, string layerTag="")
    {
        // Either the water layer or that one tag selects the water effect. Anything else gets the
        // land effect.
        var isWater = PhotonLauncher.IsWater(collisionLayer) || layerTag == "Ris";
        var explosion =  isWater ? waterExplosion : landExlosion;
        
        GameObject blast;
        var parent = Helper.EffectsRoot;
        var position = transform.position;
        var rotation = Quaternion.identity;
        // The effect is placed under the shared effects root, at the projectile's position, with
        // no rotation.
        blast = explosion.Spawn(parent, position, rotation);
        PaintExplosionRecursively(blast.transform);
    }


    /// <summary>
    /// раскраска эффекта взрыва
    /// </summary>
    private void PaintExplosionRecursively(Transform tr)
    {
        // The renderer of a ParticleSystem is preferred. Otherwise a bare ParticleSystemRenderer
        // is used, so every particle node in the hierarchy is painted, depth first.
        var particleSystem = tr.GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            PaintMaterials(particleSystem.GetComponent<Renderer>());
        }
        else
        {
            var particleRenderer = tr.GetComponent<ParticleSystemRenderer>();
            if (particleRenderer != null)
            {
                PaintMaterials(particleRenderer);
            }
        }

        foreach (Transform child in tr)
        {
            PaintExplosionRecursively(child);
        }
    }

    private void PaintMaterials(Renderer render)
    {
        // The material change is left to GunLoader.
        GunLoader.ChangeToNightMaterial(in render);
    }

    /// <summary>
    /// инвокация для уничтожения меша и трансформа ракеты
    /// </summary>
    protected void InvokeRecycle(float time)
    {
        // Cancelling first means a repeat call restarts the timer instead of queueing a second
        // recycle.
        CancelInvoke(nameof(RecycleRocket));
        Invoke(nameof(RecycleRocket), time);
    }

    /// <summary>
    /// уничтожения меша и трансформа ракеты
    /// </summary>
    protected void RecycleRocket()
    {
        gameObject.Recycle();
    }
    
    /// <summary>
    /// This only affects objects that are not ground forces. Linear falls to zero at the blast edge
    /// and LinearToHalf falls to half.
    /// </summary>
    public enum BlastType
    {
        Linear, 
        LinearToHalf
    }
    
}
