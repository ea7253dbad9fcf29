/*
 * Turns a projectile's impact into a visual effect and damage for each target hit, then returns
 * the object to its pool. A launcher first calls one of the ReceiveOwner overloads to record the
 * shooter's id, team and ground flag. On impact, StartExplosion schedules recycling and spawns a
 * water or land effect repainted with night materials. It then sends each body inside blastRadius
 * one MissileBlastDamage message, with damage falling off with the distance from the blast centre
 * to that body's nearest collider, by one of three formulas. OnDisable clears the owner state so a
 * pooled instance starts clean.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;

public class ProjectileExplosion : ModernBehaviour {
    /// <summary>
    /// Owner state is filled by ReceiveOwner and cleared in OnDisable; OwnerId and IsGroundUnit go
    /// into every damage message.
    /// </summary>
    protected GameObject Owner;
    protected int OwnerId;
    protected int EnemyTeam;
    protected bool IsGroundUnit;
    /// <summary>
    /// Non-zero only when a mortarOwner argument was given, and then copied into each message as
    /// SupplierID.
    /// </summary>
    protected int SupplierOwner;

    [Header("Наземный радиус взрыва ракеты")]
    [SerializeField]
    protected float blastRadius = 3f;
    [Header("Сила взрыва в центре")]
    [SerializeField]
    protected float blastDamage = 20f;
    [Header("Эффект наземного взрыва")]
    [SerializeField]
    protected GameObject landExlosion;
    [Header("Эффект взрыва на воде")]
    [SerializeField]
    protected GameObject waterExplosion;

    [Header("Тип взрыва")]
    [SerializeField]
    protected ExplosionData.ExplosionSource ExplosionType = ExplosionData.ExplosionSource.Rocket;

    [Space(10), Header("Способ распределения дамага от взрыва")]
    [SerializeField]
    protected BlastType blastType;
    /// <summary>
    /// This value also gates percent damage: when it is zero or less, DamagePercent is left unset
    /// in the messages, even if blastPercentNear is set.
    /// </summary>
    [Header("Повреждения вертолету в % от жизней в дальнем радиусе")]
    [SerializeField]
    protected float blastPercentFar;
    [Header("Повреждения вертолету в % от жизней в ближнем радиусе")]
    [SerializeField]
    protected float blastPercentNear;
    /// <summary>
    /// Zero or less leaves DamageMandatoryCrit unset.
    /// </summary>
    [Header("Обязательное число критов вертолету в ближнем радиусе")]
    [SerializeField]
    protected int blastMandatoryCrits;

    /// <summary>
    /// Only colliders on these layers are found by the overlap sphere in SendExplosionMessage.
    /// </summary>
    [Header("Уровни, объекты которых повреждать")]
    [SerializeField]
    protected LayerMask blastLayers;

    /// <summary>
    /// Chooses the falloff formula in CalculateDamage for targets that are not on layer 11.
    /// </summary>
    public enum BlastType { Linear, LinearToHalf }

    //Armored vehicles
    private float armoredBlastRadius;
    private float armoredBlastDamage;
    private float armoredCriticalRadius;
    private float armoredCriticalDamage;

    /// <summary>
    /// Pooled instances are reused, so owner data is wiped here; otherwise a later explosion could
    /// carry the previous shooter's id if ReceiveOwner is not called again.
    /// </summary>
    private void OnDisable()
    {
        Owner = null;
        OwnerId = 0;
        EnemyTeam = 0;
        SupplierOwner = 0;
        IsGroundUnit = false;
    }

    /// <summary>
    /// Records the owner by helicopter id; with id 0, Owner is left as it was (null after
    /// OnDisable). The team argument is stored in EnemyTeam exactly as given.
    /// </summary>
    public void ReceiveOwner(int ownerid, int ownerTeam, bool is_ground_unit = false)
    {
        OwnerId = ownerid;
        if (OwnerId != 0)
        {
            PhotonHelicopterBase heli = Battlefield.GetPhotonHelicopter(ownerid);
            if (heli != null)
            {
                Owner = heli.gameObject;
            }
        }

        EnemyTeam = ownerTeam;
        IsGroundUnit = is_ground_unit; //Передаём, если выстрел вёлся с земли
    }

    /// <summary>
    /// The instance id is resolved to a helicopter id, and EnemyTeam becomes the other side of that
    /// helicopter's team: team 1 gives 2, any other team gives 1. If the id resolves to 0 or no
    /// helicopter is found, EnemyTeam keeps its previous value.
    /// </summary>
    public void ReceiveOwner(GameObject own, bool isGroundUnit = false, int mortarOwner = 0)
    {
        Owner = own;
        int actorId = Owner.GetInstanceID();
        OwnerId = PhotonStarter.Ref.ResolveHeliId(actorId);
        if (OwnerId != 0)
        {
            PhotonHelicopterBase heli = Battlefield.GetPhotonHelicopter(OwnerId);
            if (heli != null)
            {
                EnemyTeam = heli.GetTeam() == 1 ? 2 : 1;
            }
        }
        SupplierOwner = mortarOwner;
        IsGroundUnit = isGroundUnit;
    }

    /// <summary>
    /// Recycling is scheduled first, so this object returns to the pool 5 seconds later, while the
    /// effect is spawned under Helper.EffectsRoot rather than under this object. With no collider,
    /// the tag passed on is empty.
    /// </summary>
    public void StartExplosion(int collisionLayer, Collider collisionWith = null)
    {
        InvokeRecycle(5f);
        SpawnExplosion(collisionLayer, (collisionWith != null) ? collisionWith.tag : string.Empty);
        SendExplosionMessage(collisionWith);
    }

    //Отправляет сообщение вертолётам, попавшим под взрыв
    protected void SendExplosionMessage(Collider contactCollider /*Указанное тело выводим. возле него должен гарантированно быть взрыв*/)
    {
        // Returns one entry per collider, so a body with several colliders appears several times;
        // affectedObjects makes sure each body gets only one message.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, blastRadius, (int)blastLayers);
        List<GameObject> affectedObjects = new List<GameObject>(hitColliders.Length);

        for(int i=0; i < hitColliders.Length; i++)
        {
            Collider col = hitColliders[i];

            GameObject targetObj = col.gameObject;
            // Colliders with a rigidbody are grouped under that rigidbody's GameObject, which is
            // also where the message is sent.
            if (col.attachedRigidbody != null)
            {
                targetObj = col.attachedRigidbody.gameObject;
            }

            if (!affectedObjects.Contains(targetObj))
            {
                affectedObjects.Add(targetObj);
                Collider first = col;
                // If the struck collider belongs to this body, it becomes the reference collider
                // regardless of distance.
                if (contactCollider != null && contactCollider.attachedRigidbody != null &&
                    contactCollider.attachedRigidbody.gameObject == targetObj)
                {
                    first = contactCollider;
                }
                // Distance is measured to the nearest point of the collider's bounds, so a blast
                // centre inside the bounds gives 0.
                float firstDist = Vector3.Distance(first.ClosestPointOnBounds(transform.position), transform.position);

                if (first != contactCollider) //Если это тот же объект, то дистанция = 0, и первичным будет тот же объект
                {
                    // Otherwise the collider of this body whose bounds lie nearest the blast is
                    // picked; colliders without a rigidbody are never grouped, so such an object
                    // keeps its own collider.
                    float minDist = firstDist;

                    for (int hk = 0, hc = hitColliders.Length; hk < hc; hk++) //Ищем первый из коллайдеров этого тела
                    {
                        if (hitColliders[hk] == col)
                        {
                            continue; // Исключаем проверку самого объекта, тут ничего не поменяется
                        }
                        if (hitColliders[hk].attachedRigidbody != null && hitColliders[hk].attachedRigidbody.gameObject == targetObj)
                        {
                            float dist = Vector3.Distance(hitColliders[hk].ClosestPointOnBounds(transform.position), transform.position);
                            if(dist < minDist)
                            {
                                minDist = dist;
                                first = hitColliders[hk];
                            }
                        }
                    }

                    firstDist = minDist;
                }
                else
                {
                    // The struck collider counts as a direct hit at distance 0, which gives full
                    // blastDamage under every formula.
                    firstDist = 0;
                }

                // The damage is truncated to int below; with blastDamage 20, blastRadius 3 and
                // distance 1 it gives 8.89 → 8 on layer 11, 13.33 → 13 linear, and 16.67 → 16
                // linear-to-half.
                float resultDamage = CalculateDamage(firstDist, targetObj.layer == 11);
                ExplosionData data = new ExplosionData
                {
                    Position = transform.position,
                    OriginalDamage = blastDamage,
                    DamageRadius = blastRadius,
                    Damage = (int)resultDamage,
                    OwnerID = OwnerId,
                    ColliderInstanceID = first.GetInstanceID(),
                    ShotFromGround = IsGroundUnit,
                    Source = ExplosionType,
                    DirectHit = (firstDist == 0)
                };

                if (blastPercentFar > 0f)
                {
                    // With blastRadius 3, the near percentage applies below 1.86 units and the far
                    // one from there out to the edge.
                    data.DamagePercent = (firstDist < (0.62f * blastRadius)) ? blastPercentNear : blastPercentFar;
                }

                if (blastMandatoryCrits > 0)
                {
                    // Crits are forced only inside half the radius, below 1.5 units for radius 3.
                    data.DamageMandatoryCrit = (firstDist < (0.5f * blastRadius)) ? blastMandatoryCrits : 0;
                }

                if (SupplierOwner != 0)
                {
                    data.SupplierID = SupplierOwner;
                }

                // Objects without a MissileBlastDamage receiver are skipped silently.
                targetObj.SendMessage("MissileBlastDamage", data, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Returns blastDamage at distance 0. Layer 11 uses a quadratic drop to 0 at the radius; the
    /// other layers drop linearly to 0, or to half of blastDamage with LinearToHalf. Distances from
    /// SendExplosionMessage stay within 0..blastRadius, because bounds enclose each collider the
    /// sphere found.
    /// </summary>
    private float CalculateDamage(float distance, bool isGroundForces)
    {
        if (isGroundForces) //Обсчитываем для танков и пр., если взрыв совершается на земле
        {
            return blastDamage * Mathf.Pow(blastRadius - distance, 2) / Mathf.Pow(blastRadius, 2);
        }
        else
        {
            switch (blastType)
            {
                case BlastType.LinearToHalf:
                    return blastDamage * (1f - 0.5f * distance / blastRadius); //Линейный с понижающим коэффициентом
                case BlastType.Linear:
                default:
                    return blastDamage * (1f - distance / blastRadius); //Простой линейный
            }
        }
    }

    /// <summary>
    /// Uses the water effect when the hit layer is Layers.Water or the tag equals "Ris", and the
    /// land effect otherwise.
    /// </summary>
    protected void SpawnExplosion(int collisionLayer, string layerTag = "") //Спавн префаба в зависимости от слоя
    {
        GameObject explo;
        if (collisionLayer == Layers.Water || layerTag == "Ris")
            explo = this.waterExplosion;
        else
            explo = this.landExlosion;

        GameObject firePlaceObj = explo.Spawn(Helper.EffectsRoot, this.transform.position, Quaternion.identity);
        PaintExplosionRecursively(firePlaceObj.transform);
    }


    //Красим в ночной режим
    private void PaintExplosionRecursively(Transform tr)
    {
        ParticleSystem exp = tr.GetComponent<ParticleSystem>();
        if (exp != null)
        {
            PaintMaterials(exp.GetComponent<Renderer>());
        }
        else
        {
            ParticleRenderer ger = tr.GetComponent<ParticleRenderer>();
            if (ger != null)
            {
                PaintMaterials(ger);
            }
        }

        foreach (Transform t in tr)
        {
            PaintExplosionRecursively(t);
        }
    }

    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(render);
    }

    /// <summary>
    /// Cancelling first means repeated calls restart the timer instead of scheduling several
    /// recycles.
    /// </summary>
    protected void InvokeRecycle(float time)
    {
        CancelInvoke("RecycleRocket");
        Invoke("RecycleRocket", time);
    }

    protected void RecycleRocket()
    {
        this.gameObject.Recycle();
    }
}
