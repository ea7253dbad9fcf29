/*
 * Fires unguided rockets from spawn points in turn, either singly or in volleys, and reloads them.
 * Shoot fires the first rocket of a volley and blocks the next volley. Update fires the remaining
 * volley rockets every smallCooldown, adds reload rockets one every 0.1 s from a budget set by
 * RefillWeapons, and rotates the obscured counters' keys when no reload is pending. ShootRocket
 * spends one rocket and adds dispersion when the spawn point tilts down less than idealAngle. It
 * then spawns the projectile and an optional effect and plays a shot sound.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class RocketController : ArmamentController
{
    /// <summary>
    /// Rockets per second of reload, chosen by caliber class in GetReloadSpeedForCaliber.
    /// </summary>
    public static int BIG_ROCKET_RELOAD_SPEED = 1;
    public static int ROCKET_RELOAD_SPEED = 4;
    public static int SMALL_ROCKET_RELOAD_SPEED = 10;

    [Header("Префаб выпускаемой ракеты")]
    public GameObject rocket;
    [Header("Разброс ракет по вертикали и горизонтали (30% в горизонталь, 70% в вертикаль)")]
    public float angularDispersion;
    [Header("Интервал пуска между двумя ракетами в залпе")]
    public float smallCooldown;
    [Header("Точки рождения ракет")]
    public Transform[] spawnPoint;
    int spIndex;
    [Header("Эффект выстрела ракеты на каждую ракету")]
    public GameObject effectOnShot;
    AudioData.AudioVariants customClipVariants;
    AudioSource ShotAudio;
    ObscuredInt amount = 33;
    [Header("Макс число ракет")]
    public ObscuredInt maxAmount = 33;
    [Header("Число ракет перезаряжаемых в секунду")]
    public int ammoRefillSpeed = 2;
    [Header("Угол наклона вниз при котором ракеты из блока идут бе дополнительного разброса")]
    public float idealAngle = 25;
    [Header("Дополнительный разброс за каждый градус вверх от угла выше")]
    public float angularDispersionBonus = 0.1f;
    [Header("Интервал пуска между двумя залпами")]
    public float cooldown = 1f;
    [Header("Число ракет в залпе")]
    public int volleySize = 1;

    float ammoAddInterval = 0.1f;
    int ammoToAdd;
    float nextAmmoAddStep;

    float nextRandomTime;

    int notShotVolley;
    float timeNextInVolley;
    float timeNoShoot;

    // PhotonBehaviour's post-Awake, after the owner is set
    protected override void PostAwake()
    {
        amount = maxAmount;
        amount.RandomizeCryptoKey();
        maxAmount.RandomizeCryptoKey();
        ShotAudio = this.GetComponent<AudioSource>();

        // When named clip variants exist, the audio source gets linear rolloff to 500 units and no
        // doppler.
        customClipVariants = AudioData.GetAudioVariants(rocket.name);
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
        return amount <= 0;
    }

    public override void RefillWeaponsPartial()
    {
        RefillWeapons();
    }

    private int GetReloadSpeedForCaliber(float caliber)
    {
        // A caliber of 0 counts as standard. At 100 or more the rate is 1/s, from 50 up to 100 it
        // is 4/s, and below 50 it is 10/s.
        if (caliber == 0)
        {
            return ROCKET_RELOAD_SPEED;
        }
        else if (caliber >= 100)
        {
            return BIG_ROCKET_RELOAD_SPEED;
        }
        else if (caliber >= 50)
        {
            return ROCKET_RELOAD_SPEED;
        }
        else
        {
            return SMALL_ROCKET_RELOAD_SPEED;
        }
    }

    public override void RefillWeapons()
    {
        // The budget is truncated to whole rockets; a cooldown of 2.5 at 4/s, for example, adds
        // 10.
        ammoToAdd += (int)(LandingBayController.WEAPON_REFILL_COOLDOWN * GetReloadSpeedForCaliber(caliber));
    }

    public override float GetTimeTillFullRefill()
    {
        // The division is integer before conversion to float, so 33 missing rockets at 10/s give
        // 3, not 3.3.
        return (MaxAmount() - Amount()) / GetReloadSpeedForCaliber(caliber);
    }

    public override int Amount()
    {
        return amount;
    }

    public override int MaxAmount()
    {
        return maxAmount;
    }

    void Update()
    {
        // Fires the remaining rockets of the current volley, one every smallCooldown.
        if (Time.time > timeNextInVolley && notShotVolley > 0)
        {
            ShootRocket();
            timeNextInVolley = Time.time + smallCooldown;
            notShotVolley--;
        }

        // Adds one rocket every 0.1 s, clamped at maxAmount; the budget unit is spent either way.
        if (ammoToAdd > 0 && Time.time > nextAmmoAddStep)
        {
            ammoToAdd--;
            nextAmmoAddStep = Time.time + ammoAddInterval;
            amount = (amount + 1 > maxAmount ? maxAmount : amount + 1);
        }

        if (ammoToAdd == 0 && Time.time > nextRandomTime)
        {
            amount.RandomizeCryptoKey();
            maxAmount.RandomizeCryptoKey();
            nextRandomTime = Time.time + Random.Range(0.3f, 1.2f);
        }
    }

    public override bool Shoot()
    {
        if (Time.time > timeNoShoot)
        {
            if (spawnPoint != null && spawnPoint.Length > 0)
            {
                // A volley blocks the next shot for smallCooldown × volleySize, e.g. 0.1 × 4 = 0.4
                // s. A single shot uses cooldown.
                timeNoShoot = Time.time + (volleySize > 1 ? smallCooldown * volleySize : cooldown);
                if (volleySize > 1)
                {
                    // The first rocket fires now and Update fires the other volleySize − 1.
                    notShotVolley = volleySize - 1;
                    timeNextInVolley = Time.time + smallCooldown;
                }
                ShootRocket();
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    void ShootRocket()
    {
        // A count above the maximum is treated as empty.
        if (amount > maxAmount)
        {
            amount = 0;
        }
        // An empty magazine returns quietly. Update still counts a volley rocket as fired.
        if (amount <= 0)
        {
            return;
        }
        --amount;

        Transform sp = spawnPoint[spIndex];

        Quaternion rot = sp.rotation;
        float finalDispersion = 0f;

        // Converts pitch to the range −180 to 180. With idealAngle 25 and bonus 0.1, a pitch of
        // 350 (−10) adds 3.5, split as +1.05 horizontal and +2.45 vertical.
        float angle = rot.eulerAngles.x > 180f ? rot.eulerAngles.x - 360f : rot.eulerAngles.x;
        if (angle < idealAngle)
        {
            finalDispersion = (angularDispersionBonus * (idealAngle - angle));
        }

        float horizontalDispersion = angularDispersion + 0.3f * finalDispersion;
        float verticalDispersion = angularDispersion + 0.7f * finalDispersion;

        if (angularDispersion != 0f || horizontalDispersion != 0f)
        {
            rot = Quaternion.Euler(rot.eulerAngles.x + Random.Range(-verticalDispersion, verticalDispersion), rot.eulerAngles.y + Random.Range(-horizontalDispersion, horizontalDispersion), rot.eulerAngles.z);
        }

        // Each rocket is spawned at the current spawn point with the dispersed rotation and
        // receives this armament's owner.
        GameObject go = rocket.Spawn(Helper.RocketsRoot, sp.position, rot);
        go.GetComponent<ProjectileCollision>().ReceiveOwner(owner, false, 0);
        if (effectOnShot != null)
        {
            effectOnShot.Spawn(Helper.EffectsRoot, sp.position, rot);
        }

        // Moves to the next spawn point, wrapping to 0 after the last.
        spIndex++;

        if (spIndex >= spawnPoint.Length)
        {
            spIndex = 0;
        }

        if (ShotAudio != null)
        {
            // Without variants it plays the audio source's own clip; otherwise it plays a randomly
            // chosen variant.
            if (customClipVariants == null)
            {
                ShotAudio.PlayOneShot(this.GetComponent<AudioSource>().clip);
            }
            else
            {
                int idx = Random.Range(0, customClipVariants.Variants.Count);
                ShotAudio.PlayOneShot(customClipVariants.Variants[idx]);
            }
        }
    }

    ///////
    /// Must override

    protected override int GetShortnameIndex(string shortName)
    {
        // Linear search of the rocket name table; returns -1 when the name is absent.
        for (int i = 0; i < GameData.RocketShortNames.Length; ++i)
        {
            if (GameData.RocketShortNames[i] == shortName)
            {
                return i;
            }
        }
        return -1;
    }
}
