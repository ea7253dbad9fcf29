/*
 * Tracks damage to a destructible map object and swaps it for the Ubit object when it dies.
 * Collisions, particle hits, missile blasts and killing blows pass through ReceiveDamage into
 * ProcessHealth. ProcessHealth stores the new total, detects crossings between alive and dead,
 * and, once CapturePointInCharge has switched reporting on, sends BuildingIsDead or BuildingDamage
 * up the hierarchy. Armored objects scale damage by the face that is hit and the caliber. Network
 * calls can kill, revive or restore health directly.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using JEM.Unity.Common;

[SkipRename]
public class SwapOnCollision : MonoBehaviour
{
    [Header("Number of lives"), FormerlySerializedAs("hitsToDeath"), SkipRename] 
    public int HitsToDeath = 10;
    [Header("Killed Object"), FormerlySerializedAs("ubit"), SkipRename] 
    public GameObject Ubit;
    
    [Header("Mark as target"), FormerlySerializedAs("isTarget"), SkipRename] 
    public bool IsTarget;
    [Header("Command for the target"), FormerlySerializedAs("targetTeam"), SkipRename] 
    public int TargetTeam;
    
    [Header("Is there a reservation"), FormerlySerializedAs("hasArmor"), SkipRename] 
    public bool HasArmor;
    [Header("Armor Face"), FormerlySerializedAs("armorFront"), SkipRename] 
    public ArmorValue ArmorFront;
    [Header("Armor flank"), FormerlySerializedAs("armorSide"), SkipRename] 
    public ArmorValue ArmorSide;
    [Header("Armor from behind"), FormerlySerializedAs("armorBack"), SkipRename] 
    public ArmorValue ArmorBack;
    [Header("Roof armor"), FormerlySerializedAs("armorTop"), SkipRename] 
    public ArmorValue ArmorTop;

    /// <summary>
    /// Set by CapturePointInCharge; until then no health change is reported upward or to the
    /// network.
    /// </summary>
    private bool _report;
    /// <summary>
    /// Id of the latest damaging player, reused in death reports even when the final blow comes
    /// from a collision.
    /// </summary>
    private int _lastOffenderId;
    /// <summary>
    /// Accumulated damage; the object counts as dead whenever this is at or above HitsToDeath.
    /// </summary>
    private float _hits;

    private void Start()
    {
        if (HasArmor)
        {
            ApplyArmorProfile();
        }
    }

    private void ApplyArmorProfile()
    {
        // The profile is looked up by this object's name, so an unnamed or unlisted object keeps
        // its inspector values.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        var profile = GameData.FindArmorProfile(name);
        if (profile == null)
        {
            Debug.LogFormat("NOT FOUND armor profile for {0}", name);
            return;
        }

        // Profile health is truncated to an int and replaces the inspector HitsToDeath.
        HitsToDeath = (int) profile.health;
        ArmorFront = profile.armorFront;
        ArmorSide = profile.armorSide;
        ArmorBack = profile.armorBack;
        ArmorTop = profile.armorTop;
    }

    public void RegisterTarget()
    {
        MatchLogic.Instance.SkyScanner.VehicleChanged(transform, (EnhancedNationTeam)TargetTeam);
    }

    public void CapturePointInCharge(GameObject gob)
    {
        _report = true;
        gob.SendMessage("BuildingSwapOnCollision", this);
        if (HelicopterLoader.Instance != null)
        {
            HelicopterLoader.Instance.RegisterMapObject(gameObject);
        }
    }

    public void RestoreHealthTo(int percent)
    {
        // percent is the health left. With HitsToDeath 10 and 35 percent, integer math gives
        // 35*10/100 = 3, so hits become 7. Because noreport is passed, this can revive or kill
        // without sending messages.
        int hp = HitsToDeath - (percent*HitsToDeath/100);
        ProcessHealth(hp, null, true);
    }

    private void Alert()
    {
        Map.BuildingDeadInternally(gameObject.GetInstanceID());
    }

    public void RevivedExternally()
    {
        // Resetting to zero hits revives a dead object through UnRekt and, when reporting, sends
        // BuildingDamage 100.
        ProcessHealth(0, null, false);
    }

    public void DeadExternally()
    {
        // An object that is already dead is left alone. Otherwise this skips ProcessHealth, so
        // neither BuildingIsDead nor a network death is sent, only BuildingIsDeadByNetwork.
        if (_hits >= HitsToDeath)
        {
            return;
        }

        _hits = HitsToDeath;
        GetRekt();

        if (_report)
        {
            SendMessageUpwards("BuildingIsDeadByNetwork", SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == UnityConstants.Layers.GroundForces)
        {
            // A GroundForces collision deals a whole HitsToDeath, and armor is not applied to
            // collisions.
            ReceiveDamage(HitsToDeath);
        }
        else
        {
            float damage = GetDamage(collision.gameObject.name);
            ReceiveDamage(damage);
        }
    }

    private void OnParticleCollision(GameObject other)
    {
        if (!IsAlive())
        {
            return;
        }

        float ammoDamage = GetDamage(other.name);
        // Names that carry no weapon damage are ignored before any armor math or offender
        // tracking.
        if (Math.Abs(ammoDamage) < float.Epsilon)
        {
            return;
        }

        float coef = 1f;
        bool byDg;
        if (HasArmor)
        {
            float ammoCaliber = GetCaliber(other.name);
            Vector3 position = other.transform.position;
            float topAngle = GetTopAngleTo(position);
            float relativeAngle = GetRelativeAngleTo(position);
            // The top angle picks roof armor; the signed horizontal angle picks front, side or
            // back.
            coef = GetPenetrationCoef(topAngle, relativeAngle, ammoCaliber);
        }

        // Fully stopped hits leave the offender and the hit marker untouched.
        if (coef <= 0f)
        {
            return;
        }

        _lastOffenderId = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());
        byDg = WeaponRegistry.IsDoorGunner(other.GetInstanceID());
        // Only the local player's own hits show a marker, and only on armored or reporting
        // objects.
        if (_lastOffenderId == PhotonStarter.Ref.LocalPlayerId())
        {
            if (ShouldShowHitMarker())
            {
                IngameHUD.Ref.HitConfirmed(false);
            }
        }
        ReceiveDamage(coef*ammoDamage, null, byDg);
    }

    public void MissileBlastDamage(ExplosionData data)
    {
        if (!IsAlive())
        {
            return;
        }

        float coef = 1f;
        // A zero SourcePosition is treated as having no direction, so armor is skipped and full
        // damage applies.
        if (HasArmor && data.SourcePosition != Vector3.zero)
        {
            float topAngle = GetTopAngleTo(data.SourcePosition);
            float relativeAngle = GetRelativeAngleTo(data.SourcePosition);
            float ammoCaliber = data.ArmorPenetration;
            coef = GetPenetrationCoef(topAngle, relativeAngle, ammoCaliber);
        }
        
        float damage = data.Damage;
        float resultDamage = coef * damage;
        
        if (resultDamage <= 0f)
        {
            return;
        }

        _lastOffenderId = data.OwnerID;
        if (_lastOffenderId == PhotonStarter.Ref.LocalPlayerId())
        {
            if (ShouldShowHitMarker())
            {
                IngameHUD.Ref.HitConfirmed(false);
            }
        }
        
        ReceiveDamage(resultDamage, data);
    }

    public void ReceiveKillingBlow()
    {
        if (!IsAlive())
        {
            return;
        }

        _lastOffenderId = 0;
        // One hit over the limit guarantees death, and the report carries offender 0.
        ReceiveDamage(HitsToDeath + 1);
    }

    private void ReceiveDamage(float damage, ExplosionData explosion = null, bool byDoorgunner = false)
    {
        float resultHits = _hits + damage;
        ProcessHealth(resultHits, explosion, false, byDoorgunner);
    }

    private float GetDamage(string nameFrom)
    {
        return WeaponDamage.GetDamage(nameFrom);
    }
    
    private float GetCaliber(string nameFrom)
    {
        return WeaponDamage.GetCaliber(nameFrom);
    }

    private float GetTopAngleTo(Vector3 position)
    {
        // Directions are taken in this object's local space, so the armor faces turn with it; 0
        // degrees is straight above.
        Vector3 localDirection = transform.InverseTransformDirection(position - transform.position);
        return Vector3.Angle(Vector3.up, localDirection);
    }
    
    private float GetRelativeAngleTo(Vector3 position)
    {
        Vector3 localDirection = transform.InverseTransformDirection(position - transform.position);
        float forwardAngle = Vector3.Angle(Vector3.forward, localDirection);
        float rightAngle = Vector3.Angle(Vector3.right, localDirection);
        // Sources more than 90 degrees from local right get a negative angle: directly behind is
        // 180, and left-front at 30 degrees is -30.
        return forwardAngle * (rightAngle > 90f ? -1f : 1f);
    }
    
    private float GetPenetrationCoef(float topAngle, float relativeAngle, float ammoCaliber)
    {
        // The order matters. Roof wins within 45 degrees of up, then back beyond 135, front within
        // 45, and everything else is side.
        if (topAngle < 45f)
        {
            return GetPenetrationCoefByCaliber(ArmorTop, ammoCaliber);
        }
        
        if (Mathf.Abs(relativeAngle) > 135f)
        {
            return GetPenetrationCoefByCaliber(ArmorBack, ammoCaliber);
        }
        
        if (Mathf.Abs(relativeAngle) < 45f)
        {
            return GetPenetrationCoefByCaliber(ArmorFront, ammoCaliber);
        }
        
        return GetPenetrationCoefByCaliber(ArmorSide, ammoCaliber);
    }

    private float GetPenetrationCoefByCaliber(ArmorValue armor, float caliber)
    {
        // A caliber at or below full stops the hit, at or below none passes a third, and above
        // both passes fully. With full 20 and none 40, a caliber of 30 gets 0.33.
        if (armor.full >= caliber)
        {
            return 0f;
        }
        if (armor.none >= caliber)
        {
            return 0.33f;
        }

        return 1f;
    }

    private void ProcessHealth(float newhits, ExplosionData explosion = null, bool noreport = false, bool byDoorgunner = false)
    {
        bool rektTriggered = false;
        bool unrektTriggered = false;
        // dead
        if (_hits >= HitsToDeath)
        {
            if (newhits < HitsToDeath)
            {
                unrektTriggered = true;
            }
        }
        // still alive
        else if (newhits >= HitsToDeath)
        {
            rektTriggered = true;
        }

        _hits = newhits;

        if (!noreport && _report)
        {
            if (_hits >= HitsToDeath)
            {
                DeathData data = new DeathData {OffenderId = _lastOffenderId, ShotByDoorgunner = byDoorgunner};
                // Mortar explosions add the supplier id to the death report.
                if (explosion != null && explosion.Source == ExplosionData.ExplosionSource.Mortar)
                {
                    data.ShotFromMortar = true;
                    data.SupplierId = explosion.SupplierID;
                }
                
                SendMessageUpwards("BuildingIsDead", data, SendMessageOptions.DontRequireReceiver);
                if (PhotonStarter.Ref != null)
                {
                    PhotonStarter.Ref.SendBuildingDead(transform.position);
                }
            }
            else
            {
                // Remaining health percent, truncated: 3.5 hits out of 10 gives 100 - (int)35 =
                // 65.
                SendMessageUpwards("BuildingDamage", 100 - (int) (100f*_hits/HitsToDeath), SendMessageOptions.DontRequireReceiver);
            }
        }

        // These run after _hits is updated, so IsAlive already reflects the new state inside them.
        if (unrektTriggered)
        {
            UnRekt();
        }

        if (rektTriggered)
        {
            GetRekt();
        }
    }

    public bool IsAlive()
    {
        return _hits < HitsToDeath;
    }

    public bool ShouldShowHitMarker()
    {
        return HasArmor || _report;
    }

    private void UnRekt()
    {
        if (IsTarget)
        {
            MatchLogic.Instance.SkyScanner.VehicleChanged(transform, (EnhancedNationTeam) TargetTeam);
        }
        // Reviving turns the parent colliders that GetRekt switched off back on.
        var parent = transform.parent;
        if (parent != null)
        {
            foreach (var c in parent.GetComponents<Collider>())
            {
                c.enabled = true;
            }
        }
        Ubit.SetActive(false);
        gameObject.SetActive(true);
    }

    private void GetRekt()
    {
        if (IsTarget)
        {
            MatchLogic.Instance.SkyScanner.Remove(transform);
        }
        var parent = transform.parent;
        if (parent != null)
        {
            foreach (var c in parent.GetComponents<Collider>())
            {
                c.enabled = false;
            }
        }
        // The swap to Ubit happens one frame later, from the coroutine.
        StartCoroutine(WaitThenSetAliveTo(false));
    }

    private IEnumerator WaitThenSetAliveTo(bool alive)
    {
        yield return null;
        // Without Ubit the object is not hidden, though the parent colliders are already off.
        if (Ubit == null)
        {
            Debug.LogError("Ubit property of SwapOnCollision script is not set on '" + name + "'!", this);
            yield break;
        }

        Ubit.SetActive(!alive);
        gameObject.SetActive(alive);
    }

    private void DisableAutodestructRecursively(Transform tra)
    {
        foreach (Transform child in tra)
        {
            DisableAutodestructRecursively(child);
        }
    }

    private void RefreshEffectsRecursively(Transform tra)
    {
        // Clears particles on this transform and on every descendant, depth first.
        var particleSystem = tra.GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            particleSystem.Clear();
        }

        foreach (Transform tra2 in tra)
        {
            RefreshEffectsRecursively(tra2);
        }
    }
}
