/*
 * Manages an unguided rocket pod: Shoot starts a single shot or a volley, and Update fires the
 * rest of a volley one rocket per smallCooldown and trickles in reloads. Each rocket comes from
 * the next spawn point in turn, with random dispersion that grows when the pod points less steeply
 * down than idealAngle. The reload rate depends on caliber, and the counters are obscured and
 * re-keyed periodically while no reload is pending.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

public class RocketController : ArmamentController
{
    [Header("Макс число ракет")]
    public ObscuredInt maxAmount = 33;
    
    [Header("Число ракет перезаряжаемых в секунду")]
    public int ammoRefillSpeed = 2;

    /// <summary>
    /// Loaded rockets, set to maxAmount in PostAwake.
    /// </summary>
    private ObscuredInt amount = 33;
    
    private float ammoAddInterval = 0.1f;
    
    [Header("Префаб выпускаемой ракеты")]
    public GameObject rocket;

    [Header("Разброс ракет по вертикали и горизонтали (30% в горизонталь, 70% в вертикаль)")]
    public float angularDispersion;
    
    [Header("Угол наклона вниз при котором ракеты из блока идут бе дополнительного разброса")]
    public float idealAngle = 25f;
    
    [Header("Дополнительный разброс за каждый градус вверх от угла выше")]
    public float angularDispersionBonus = 0.1f;
    
    [Header("Интервал пуска между двумя залпами")]
    public float cooldown = 1f;
    
    [Header("Интервал пуска между двумя ракетами в залпе")]
    public float smallCooldown;
    
    /// <summary>
    /// Rockets per reload unit by caliber, shared by every instance; see GetReloadSpeedForCaliber.
    /// </summary>
    public static int BIG_ROCKET_RELOAD_SPEED = 1;
    public static int ROCKET_RELOAD_SPEED = 4;
    public static int SMALL_ROCKET_RELOAD_SPEED = 10;

    [Header("Число ракет в залпе")]
    public int volleySize = 1;
    
    [Header("Точки рождения ракет")]
    [SerializeField] public Transform[] spawnPoint;
    private int spIndex = 0;
    
    [Header("Эффект выстрела ракеты на каждую ракету")]
    public GameObject effectOnShot;

    private EnhancedAudioVariants customClipVariants;
    private AudioSource ShotAudio;
    
    private int ammoToAdd = 0;
    private float nextAmmoAddStep = 0f;
    private float nextRandomTime = 0f;

    /// <summary>
    /// Rockets still to fire in the current volley, and the time the next of them may go.
    /// </summary>
    private int notShotVolley = 0;
    private float timeNextInVolley = 0f;
    /// <summary>
    /// Until this time Shoot refuses to start another shot.
    /// </summary>
    private float timeNoShoot = 0f;

    protected override void PostAwake()
    {
        amount = maxAmount;
        
        amount.RandomizeCryptoKey();
        maxAmount.RandomizeCryptoKey();
        
        // Sound variants are looked up by the rocket prefab's name; when found, the source gets
        // linear falloff to 500, full volume, normal pitch and no Doppler.
        ShotAudio = GetComponent<AudioSource>();
        customClipVariants = EnhancedAudio.GetAudioVariants(rocket.name);
        if (customClipVariants != null)
        {
            ShotAudio.rolloffMode = AudioRolloffMode.Linear;
            ShotAudio.maxDistance = 500f;
            ShotAudio.volume = 1f;
            ShotAudio.pitch = 1f;
            ShotAudio.dopplerLevel = 0f;
        }
    }
    

    public override bool IsEmpty()
    {
        return (int)amount <= 0;
    }

    public override void RefillWeaponsPartial()
    {
        RefillWeapons();
    }

    /// <summary>
    /// Caliber 0 counts as the middle class. 100 and above gives 1, 50 up to below 100 gives 4, and
    /// below 50 gives 10.
    /// </summary>
    private int GetReloadSpeedForCaliber(float caliber)
    {
        if (caliber == 0)
        {
            return ROCKET_RELOAD_SPEED;
        }

        if (caliber >= 100)
        {
            return BIG_ROCKET_RELOAD_SPEED;
        }

        if (caliber >= 50)
        {
            return ROCKET_RELOAD_SPEED;
        }

        return SMALL_ROCKET_RELOAD_SPEED;
    }
    
    public override void RefillWeapons()
    {
        // Queues 3 units of the caliber rate, for example 12 rockets at caliber 80, which Update
        // adds one every 0.1 s.
        ammoToAdd += 3 * GetReloadSpeedForCaliber(caliber);
    }

    public override float GetTimeTillFullRefill()
    {
        // Both operands are int, so the result is whole seconds rounded down: 13 missing at rate 4
        // gives 3.
        return (MaxAmount() - Amount()) / GetReloadSpeedForCaliber(caliber);
    }

    public override int Amount()
    {
        return (int)amount;
    }

    public override int MaxAmount()
    {
        return (int)maxAmount;
    }
    
    private void Update()
    {
        // Continues a volley started by Shoot.
        if (Time.time > timeNextInVolley && notShotVolley > 0)
        {
            ShootRocket();
            timeNextInVolley = Time.time + smallCooldown;
            notShotVolley--;
        }

        if (ammoToAdd > 0 && Time.time > nextAmmoAddStep)
        {
            ammoToAdd--;
            nextAmmoAddStep = Time.time + ammoAddInterval;
            // Capped at maxAmount.
            amount = ((int)amount + 1) > (int) maxAmount ? (int) maxAmount : (int)amount + 1;
        }
        
        // Re-keys both obscured counters every 0.3 to 1.2 s, but only when no reload is queued.
        if (ammoToAdd == 0 && Time.time > nextRandomTime)
        {
            amount.RandomizeCryptoKey();
            maxAmount.RandomizeCryptoKey();
            nextRandomTime = Time.time + Random.Range(0.3f, 1.2f);
        }
    }

    public override bool Shoot()
    {
        // Returns true whenever the cooldown has passed and spawn points exist, even if
        // ShootRocket then finds no ammo. A volley blocks new shots for smallCooldown times
        // volleySize (4 rockets at 0.1 gives 0.4 s); a single shot uses cooldown.
        if (Time.time > timeNoShoot )
        {
            if (spawnPoint != null && spawnPoint.Length > 0)
            {
                timeNoShoot = Time.time + (volleySize > 1 ? smallCooldown * volleySize : cooldown);

                if (volleySize > 1)
                {
                    // This call fires the first rocket; Update fires the remaining volleySize - 1.
                    notShotVolley = volleySize - 1;
                    timeNextInVolley = Time.time + smallCooldown;
                }

                ShootRocket();

                return true;
            }
            
            return false;
        }
        
        return false;
    }

    private void ShootRocket()
    {
        // A count above the maximum is treated as empty.
        if ((int) amount > (int) maxAmount)
        {
            amount = 0;
        }

        if ((int) amount <= 0)
        {
            return;
        }
        
        amount--;

        Transform spawn = spawnPoint[spIndex];

        Quaternion rotation = spawn.rotation;

        float bonusAngularDispersion = 0f;
        // Pitch is mapped to -180..180, where positive means nose down. Pointing less steeply down
        // than idealAngle adds dispersion: at pitch 5 with idealAngle 25 and bonus 0.1 the extra
        // is 2, giving ranges of dispersion + 0.6 and dispersion + 1.4.
        float angle = rotation.eulerAngles.x > 180 ? rotation.eulerAngles.x - 360f : rotation.eulerAngles.x;
        if (angle < idealAngle)
        {
            bonusAngularDispersion = angularDispersionBonus * (idealAngle - angle);
        }
        
        float vertical = angularDispersion + (0.3f * bonusAngularDispersion);
        float horizontal = angularDispersion + (0.7f * bonusAngularDispersion);

        // The horizontal range perturbs Euler x and the vertical range Euler y, each uniformly
        // within plus or minus its value.
        if (angularDispersion != 0 || vertical != 0)
        {
            rotation = Quaternion.Euler(
                rotation.eulerAngles.x + Random.Range(-horizontal, horizontal),
                rotation.eulerAngles.y + Random.Range(-vertical, vertical),
                rotation.eulerAngles.z
            );
        }

        
        
        // Each rocket's ProjectileCollision is given this weapon's owner.
        rocket.Spawn(Helper.RocketsRoot, spawn.position, rotation).GetComponent<ProjectileCollision>().ReceiveOwner(owner);

        if (effectOnShot != null)
        {
        effectOnShot.Spawn(Helper.EffectsRoot, spawn.position, rotation);
        }
        
        // Spawn points are used round-robin.
        spIndex++;
        if (spIndex >= spawnPoint.Length)
        {
            spIndex = 0;
        }

        if (ShotAudio != null)
            PlaySound();
    }
    
    /// <summary>
    /// Without variants, plays the AudioSource's own clip and warns if none is set; with variants,
    /// plays a random one.
    /// </summary>
    void PlaySound()
    {
        AudioSource source;
        if (customClipVariants == null)
        {
            source = GetComponent<AudioSource>();
            if (source.clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.", (UnityEngine.Object)source);
            }
            else
            {
                ShotAudio.PlayOneShot(source.clip);
            }
        }
        else
        {
            int variantIndex = UnityEngine.Random.Range(0, customClipVariants.Variants.Count);
            ShotAudio.PlayOneShot(customClipVariants.Variants[variantIndex]);
        }
    }
    
    /// <summary>
    /// Linear search of the rocket short names; returns -1 when none matches.
    /// </summary>
    protected override int GetShortnameIndex(string shortName)
    {
        for (int i = 0; i < GameData.RocketShortNames.Length; i++)
        {
            if (GameData.RocketShortNames[i] == shortName)
            {
                return i;
            }
        }

        return -1;
    }
}
