/*
 * Keeps a health value clamped between zero and MaxHealth and lowers it on collisions, particle
 * hits and explosion reports. Each change shows DeadObject in place of this object at zero health.
 * It also notifies OnhealthChanged listeners when a DeathData record comes with the change.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using System;
using UnityEngine;

public class DamagableObject : ModernBehaviour {

    [SerializeField]
    private int MaximumHealth = 10;
    [SerializeField]
    private GameObject DeadObject;

    public Action<float, DeathData> OnhealthChanged = (a, b) => { };

    public int MaxHealth => MaximumHealth;

    public bool IsAlive => Health > 0;

    public float Health { get; private set; }
    
    void Awake()
    {
        // Health starts at zero, so this call counts as a change and activates the live object;
        // listeners are not told, because no DeathData is passed.
        SetHealth(MaxHealth);
    }

    void OnCollisionEnter(Collision collision) {
        // Ground forces take all remaining health at once; other collisions cost damage looked up
        // by the collider's name.
        if (collision.gameObject.layer == UnityConstants.Layers.GroundForces) {
            ReceiveDamage(Health);
            return;
        }
        ReceiveDamage(GetDamage(collision.gameObject.name));
    }

    private void OnParticleCollision(GameObject other)
    {
	    // The particle system's instance id identifies the firing player and whether a door gunner
	    // fired.
	    var gunid = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());
        if (gunid == PhotonStarter.Ref.LocalPlayerId())
        {
	        IngameHUD.Ref.HitConfirmed();
        }
        
        var byDoorGunner = WeaponRegistry.IsDoorGunner(other.GetInstanceID());
        ReceiveDamage(GetDamage(other.name), gunid, byDoorGunner);
    }

    public void MissileBlastDamage(ExplosionData data)
    {
        var gunid = data.OwnerID;
        if (data.OwnerID == PhotonStarter.Ref.LocalPlayerId())
        {
	        IngameHUD.Ref.HitConfirmed();
        }

        DeathData deathData = new DeathData() 
        { 
	        OffenderId = gunid,
	        ShotByDoorgunner = data.IsDoorGunner
        };

        if (data != null && data.Source == ExplosionData.ExplosionSource.Mortar) {
	        deathData.ShotFromMortar = true;
	        deathData.SupplierId = data.SupplierID;
        }

        ReceiveDamage(data.Damage, deathData);
    }
    
    void ReceiveDamage(float damage, int offender = 0, bool byDoorgunner = false) {
        // At zero health, further damage is ignored.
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

    void ReceiveDamage(float damage, DeathData deathData)
    {
        if (IsAlive)
        {
            SetHealth(Health - damage, deathData);
        }
    }

    public void SetHealth(float amount, DeathData deathData = null, bool invokeChangeEvent = true) {
        // Example: Health 4 taking 10 damage gives -6, clamped to 0; an unchanged value skips both
        // the object swap and the event.
        amount = Mathf.Clamp(amount, 0, MaxHealth);
        if (Health != amount) {
            Health = amount;
            UpdateObjectsState();
            if (invokeChangeEvent && deathData != null)
            {
                OnhealthChanged.Invoke(Health, deathData);
            }
        }
    }

    void UpdateObjectsState() {
        var isAlive = IsAlive;
        // At zero health this object itself is deactivated.
        gameObject.SetActive(isAlive);
        DeadObject.SetActive(!isAlive);
    }

    /// <summary>
    /// Don't change unless need to change the damage profile of a VehicleObject
    /// </summary>
    private float GetDamage(string enemyName) => WeaponDamage.GetDamage(enemyName);
}
