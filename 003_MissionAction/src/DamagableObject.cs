/*
 * Tracks a hit-point value between 0 and MaxHealth for an object, lowers it from collisions,
 * particle hits and explosion data, and swaps the live object for DeadObject once it reaches zero.
 * Every damage path ends in SetHealth, which clamps the value, toggles the two objects and raises
 * OnhealthChanged only when a DeathData comes with the change.
 */
using System;
using UnityEngine;

public class DamagableObject : ModernBehaviour
{    
    [SerializeField]
    private GameObject DeadObject;

    [SerializeField]
    private int MaximumHealth = 10;

    public int MaxHealth
    {
        get { return MaximumHealth; }
    }

    public bool IsAlive
    {
        get { return Health > 0; }
    }

    public float Health { get; private set; }


    /// <summary>
    /// Starts as an empty delegate so it can be called without a null check; subscribers get the
    /// new health and the data on who caused the change.
    /// </summary>
    public Action<float, DeathData> OnhealthChanged = (float a, DeathData b) => { };

    protected void Awake()
    {
        // Health starts at 0, so this changes it to MaxHealth, activating this object and hiding
        // DeadObject; no event fires because no DeathData is passed.
        SetHealth(MaxHealth);
    }

    protected void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == 11)
        {
            // Collisions with objects on layer 11 deal the whole remaining health, leaving 0 with
            // no offender.
            ReceiveDamage(Health, 0);
        }
        else
        {
            ReceiveDamage(GetDamage(collision.gameObject.name));
        }
    }

    protected void OnParticleCollision(GameObject other)
    {       
        // The offender is looked up in the weapon registry by the particle system's instance ID; a
        // hit by the local player also lights the HUD hit marker.
        int offender = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());

        if (offender == PhotonStarter.Ref.LocalPlayerId())
        {
            IngameHUD.Ref.HitConfirmed(false);
        }

        bool dg = WeaponRegistry.IsDoorGunner(other.GetInstanceID());

        ReceiveDamage(GetDamage(other.name), offender, dg);
    }

    public void MissileBlastDamage(ExplosionData data)
    {
        int offender = data.OwnerID;

        if (data.OwnerID == PhotonStarter.Ref.LocalPlayerId())
        {
            IngameHUD.Ref.HitConfirmed(false);
        }

        DeathData deathData = new DeathData()
        {
            OffenderId = offender,
            ShotByDoorgunner = data.IsDoorGunner,
        };

        if (data != null && data.Source == ExplosionData.ExplosionSource.Mortar)
        {
            deathData.ShotFromMortar = true;
            deathData.SupplierId = data.SupplierID;
        }

        ReceiveDamage(data.Damage, deathData);
    }

    private void ReceiveDamage(float damage, int offender = 0, bool byDoorgunner = false)
    {
        // Damage to an object already at 0 is ignored, so a kill is reported once.
        if (IsAlive)
        {
            var deathData = new DeathData()
            {
                OffenderId = offender,
                ShotByDoorgunner = byDoorgunner,
            };

            SetHealth(Health - damage, deathData);
        }
    }
    private void ReceiveDamage(float damage, DeathData deathData)
    {
        if (IsAlive)
        {
            SetHealth(Health - damage, deathData);
        }
    }

    public void SetHealth(float amount, DeathData deathData = null, bool invokeChangeEvent = true)
    {
        // Clamping keeps Health in 0..MaxHealth: with MaxHealth 10 and Health 3, 5 damage gives
        // -2, which becomes 0.
        amount = Mathf.Clamp(amount, 0, MaxHealth);

        // An unchanged value skips both the object toggling and the event.
        if (Health != amount)
        {
            Health = amount;
            UpdateObjectsState();

            if (invokeChangeEvent && deathData != null)
            {
                OnhealthChanged(Health, deathData);
            }
        }
    }

    private void UpdateObjectsState()
    {
        bool alive = IsAlive;

        // An inactive GameObject has no active colliders, so it takes no more hits until health is
        // set above 0 again.
        gameObject.SetActive(alive);
        DeadObject.SetActive(!alive);
    }

    private float GetDamage(string enemyName)
    {
        return WeaponDamage.GetDamage(enemyName);        
    }        
}
