/*
 * Holds the damage data for one explosion; the sender fills it and passes it through SendMessage
 * to receivers such as MissileBlastDamage handlers.
 */
using UnityEngine;

public class ExplosionData
{

    public enum ExplosionSource
    {
        NotSpecified, 
        Rocket,
        ATGM,
        Missile,
        ManpadMissile,
        Mortar,
        ExplosiveRound,
        BigGunRound,
        ExplosiveRoundDirectHit
    }

    public Vector3 Position = Vector3.zero;
    public Vector3 SourcePosition = Vector3.zero;
    public float Damage = 0.0f;
    public float OriginalDamage = 0.0f;
    public float DamagePercent = 0.0f;
    public int DamageMandatoryCrit = 0;
    public int OwnerID = -1;
    public int SupplierID = -1;
    public float ArmorPenetration = 100.0f;
    public int ColliderInstanceID = 0;
    public bool ShotFromGround = false;
    public bool IsDoorGunner = false;
    public float DamageRadius = 0;
    public ExplosionSource Source = ExplosionSource.NotSpecified;
    public bool DirectHit = false;

    public ExplosionData() {

    }

    /// <summary>
    /// True only for explosions not fired from the ground whose OwnerID matches the local player's
    /// id.
    /// </summary>
    public bool ShowHitConfirmed() {
        return !ShotFromGround && OwnerID == PhotonStarter.Ref.LocalPlayerId();
    }
}
