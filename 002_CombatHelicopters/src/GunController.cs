/*
 * Drives a helicopter's particle-based gun. On awake it spawns one copy of the gun prefab at each
 * slot, collects the particle systems that act as muzzles and bullets, and derives bullet speed
 * and fire rate from them. Callers invoke Shoot every frame while the trigger is held, and each
 * call pushes stopTime a short delay ahead, so Update stops emission once the calls cease. Update
 * also drains ammo while firing locally, runs the in-air reload timer and ends bursts, sharing the
 * shooting, shootingTime and cooldownTime fields with Shoot and DontShoot. Guns are registered
 * with WeaponRegistry under their owner, with a retry a second later on failure, and firing starts
 * and stops looping audio and toggles the particle objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Beebyte.Obfuscator;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Ammo is a continuous float drained at BulletsPerSecond rather than counted per particle, and all
/// firing visuals come from particle emission switched on and off.
/// </summary>
[SkipRename]
public class GunController : ArmamentController
{

    //weapon params
    [Space(10), SkipRename, Header("Gun parameters")]
    public GameObject prefab;
    [SkipRename]
    public bool showAndDragSlots;
    /// <summary>
    /// Gun positions. PostAwake divides each by the object's lossyScale before TransformPoint, so
    /// they act as offsets in world units: x = 2 at scale 0.5 becomes local 4, which TransformPoint
    /// scales back to 2. The slot count also multiplies RoundsAmount in TotalRounds.
    /// </summary>
    [SkipRename]
    public Vector3[] slots = null;
    /// <summary>
    /// Extra particle systems, not cloned from the prefab, that are switched on and off together
    /// with the gun carriers in Shoot, DontShoot and SetParticleObjects.
    /// </summary>
    [SkipRename]
    public ParticleSystem[] shotCases = null;
    /// <summary>
    /// Seconds a single Shoot call keeps firing alive. Shoot must be called again within this
    /// window, or Update calls DontShoot.
    /// </summary>
    [SkipRename]
    public float delay = 0.05f;
    /// <summary>
    /// Seconds after DontShoot before the particle GameObjects are deactivated through Invoke. A
    /// new Shoot cancels the pending call.
    /// </summary>
    [Header("Время без стрельбы, через которое партиклы полностью выключатся")]
    [SerializeField] private float DisableTime = 5f;

    //reloading params
    [Header("Параметры перезарядки")]
    public bool IsRealoadingPossible = false;
    /// <summary>
    /// Seconds an in-air reload takes. It is also the denominator of AirRefillProgress, so it needs
    /// to be positive.
    /// </summary>
    public float ReloadTime = 30;

    [Header("Параметры выстрелов")]
    public GunParameters GunParams1;
    public GunParameters GunParams2;
    private GunParameters CurrentGun;

    /// <summary>
    /// Ballistics shared by both profiles. They are handed to each bullet system and used by
    /// GetDropForDistance.
    /// </summary>
    [Header("Постоянные параметры пуль")]
    public BulletParameters BulletParams;

    //recoil params
    public AnimationCurve recoilHorizontal;
    /// <summary>
    /// Recoil curves sampled at shootingTime by GetShootingRecoil. PostAwake sets either curve to
    /// null if it has no keys, so it counts as absent.
    /// </summary>
    public AnimationCurve recoilVertical;

    //values
    private ObscuredFloat CurrentRoundsLeft;
    /// <summary>
    /// CurrentRoundsLeft is fractional because it drains by deltaTime. CurrentReloadTime counts
    /// down from ReloadTime while a refill runs.
    /// </summary>
    private ObscuredFloat CurrentReloadTime;

    /// <summary>
    /// Rounds per slot. TotalRounds multiplies it by the slot count, so 4 slots with 250 rounds
    /// each give 1000.
    /// </summary>
    public ObscuredInt RoundsAmount = 0;
    /// <summary>
    /// With this set, running dry starts an automatic reload. Without it, CanShootNow turns false
    /// once the rounds reach zero.
    /// </summary>
    public bool CanBeReloadedInAir = true;

    //data
    ParticleSystem[] gunCarrier;

    /// <summary>
    /// Time at which firing lapses unless Shoot refreshes it.
    /// </summary>
    float stopTime;
    /// <summary>
    /// Collision components found under every spawned gun. When the list is not empty, these define
    /// BulletsSpeed and BulletsPerSecond instead of gunCarrier.
    /// </summary>
    private List<DeployPSOnCollision> BulletSystems = new List<DeployPSOnCollision>();
    /// <summary>
    /// Set when a burst ends. Shoot refuses to fire until Time.time passes it.
    /// </summary>
    private float cooldownTime;
    /// <summary>
    /// Set by ModelBehaviourIsRemote. Such copies still show effects but never drain ammo or start
    /// reloads.
    /// </summary>
    private bool onRemoteHelicopter;

    /// <summary>
    /// Whether emission is on. Shoot sets it and DontShoot clears it.
    /// </summary>
    bool shooting;
    /// <summary>
    /// Seconds of continuous local fire. It grows while shooting, decays at the same rate when
    /// idle, and drives both burst length and recoil.
    /// </summary>
    private float shootingTime;

    /// <summary>
    /// Starts true to match objects that begin active, which lets SetParticleObjects skip toggles
    /// that would change nothing.
    /// </summary>
    private bool ParticleObjectsEnabled = true;

    /// <summary>
    /// Next moment at which Update re-keys the obscured ammo values while idle.
    /// </summary>
    private float nextRandomTime;

    /// <summary>
    /// Total capacity, or 0 for guns without ammo management.
    /// </summary>
    public override int MaxAmount()
    {
        if (!IsRealoadingPossible)
            return 0;
        return TotalRounds;
    }
    public float MaxReloadTime()
    {
        if (!IsRealoadingPossible)
            return 0;
        return ReloadTime;
    }
    /// <summary>
    /// Rounds are rounded up, so 0.2 of a round left still reports 1.
    /// </summary>
    public override int Amount()
    {
        if (!IsRealoadingPossible)
            return 0;
        return Mathf.CeilToInt(CurrentRoundsLeft);
    }

    /// <summary>
    /// Main source, which plays the firing loop. PostAwake reads it from the same GameObject and
    /// sets its properties directly, so that GameObject needs an AudioSource.
    /// </summary>
    private AudioSource AudioSource;
    /// <summary>
    /// Added only when a custom weapon loop exists. It plays the one-shot start and end clips.
    /// </summary>
    private AudioSource AuxAudioSource;
    /// <summary>
    /// Custom clip set looked up by prefab name. Null means the AudioSource's own clip is used.
    /// </summary>
    private EnhancedAudioWeaponLoop customWeaponAudio;

    /// <summary>
    /// Count of registration attempts, shown in the retry error logs.
    /// </summary>
    private int tries = 1;

    /// <summary>
    /// False during an in-air refill, and also when the magazine is empty and no in-air refill can
    /// start.
    /// </summary>
    public override bool CanShootNow
    {
        get
        {
            if (IsRefillingInAir)
                return false;

            if (!CanBeReloadedInAir && CurrentRoundsLeft == 0)
                return false;

            return true;
        }
    }

    public override bool IsAirRefillable => IsRealoadingPossible && CanBeReloadedInAir;

    /// <summary>
    /// Fraction of the reload done. With ReloadTime 30 and 12 seconds left it returns (30 - 12) /
    /// 30 = 0.6. It is 0 when no refill is running.
    /// </summary>
    public override float AirRefillProgress => IsRefillingInAir ?
                                                   (ReloadTime - CurrentReloadTime) / ReloadTime :
                                                   0;

    /// <summary>
    /// A partial refill is handled as a full refill.
    /// </summary>
    public override void RefillWeaponsPartial()
    {
        RefillWeapons();
    }

    /// <summary>
    /// Instant full refill that also cancels a running in-air reload. It has no effect on guns
    /// without ammo management.
    /// </summary>
    public override void RefillWeapons()
    {
        if (!IsRealoadingPossible)
            return;
        IsRefillingInAir = false;
        CurrentRoundsLeft = TotalRounds;
    }


    /// <summary>
    /// Ballistic constants for bullets, read from and written to a CSV row of CsvLength columns.
    /// </summary>
    [Serializable]
    public class BulletParameters
    {
        /// <summary>
        /// Vertical acceleration used for drop: GetHeightDrop returns YVelocity * t² / 2.
        /// </summary>
        public float YVelocity;
        /// <summary>
        /// A negative value acts as forward deceleration in GetTimeTo. Zero or a positive value
        /// means constant speed.
        /// </summary>
        public float ZVelocity;
        public float StartSpeed;
        public float DeathSpeed;

        /// <summary>
        /// The speed GetTimeTo uses, supplied through SetRealStartSpeed rather than taken from
        /// StartSpeed. It stays 0 until set.
        /// </summary>
        private float actualStartSpeed;

        /// <summary>
        /// Zero values become empty cells, and ReadFromCSV reads those back as 0. Numbers use the
        /// invariant culture, so no comma appears inside a value.
        /// </summary>
        public string ToCSV()
        {
            return (YVelocity == 0 ? "" : YVelocity.ToString(CultureInfo.InvariantCulture)) + ","
                + (ZVelocity == 0 ? "" : ZVelocity.ToString(CultureInfo.InvariantCulture)) + ","
                + (StartSpeed == 0 ? "" : StartSpeed.ToString(CultureInfo.InvariantCulture)) + ","
                + (DeathSpeed == 0 ? "" : DeathSpeed.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads four consecutive cells starting at startIndex, so line needs at least startIndex +
        /// 4 entries. A non-numeric cell makes float.Parse throw.
        /// </summary>
        public void ReadFromCSV(string[] line, int startIndex, string heliErrorName)
        {
            int i = startIndex;
            YVelocity = string.IsNullOrEmpty(line[i]) ? 0 : float.Parse(line[i], CultureInfo.InvariantCulture);
            i++;
            ZVelocity = string.IsNullOrEmpty(line[i]) ? 0 : float.Parse(line[i], CultureInfo.InvariantCulture);
            i++;
            StartSpeed = string.IsNullOrEmpty(line[i]) ? 0 : float.Parse(line[i], CultureInfo.InvariantCulture);
            i++;
            DeathSpeed = string.IsNullOrEmpty(line[i]) ? 0 : float.Parse(line[i], CultureInfo.InvariantCulture);
        }

        public static int CsvLength => 4;

        /// <summary>
        /// Column titles in the same order that ToCSV writes them.
        /// </summary>
        public static string CsvHeader()
        {
            return "Y Velocity,Z Velocity,Speed,Death Speed";
        }

        public void SetRealStartSpeed(float realStartSpeed)
        {
            actualStartSpeed = realStartSpeed;
        }

        /// <summary>
        /// When decelerating, it solves distance = v·t − a·t²/2 for the earlier root. With speed
        /// 100, |Z| 10 and distance 400, t = (100 − √2000) / 10 ≈ 5.53 s. Otherwise t = distance /
        /// speed, so 400 / 100 = 4 s.
        /// </summary>
        public float GetTimeTo(float distance)
        {
            float time;
            if (ZVelocity < 0)
                time = (actualStartSpeed - Mathf.Sqrt(actualStartSpeed * actualStartSpeed - 2 * Mathf.Abs(ZVelocity) * distance)) / Mathf.Abs(ZVelocity);
            else
                time = distance / actualStartSpeed;

            return time;
        }

        /// <summary>
        /// Drop under constant vertical acceleration over the flight time. YVelocity 9.8 with t = 4
        /// gives 9.8 * 16 / 2 = 78.4.
        /// </summary>
        public float GetHeightDrop(float distance)
        {
            float time = GetTimeTo(distance);
            return YVelocity * time * time / 2;
        }
    }

    /// <summary>
    /// Firing profile with an optional burst limit, stored in a CSV row of CsvLength columns.
    /// </summary>
    [Serializable]
    public class GunParameters
    {
        /// <summary>
        /// With a burst, Update cuts fire after BurstTime seconds of shootingTime, and Shoot is
        /// then blocked for BurstCooldown.
        /// </summary>
        public bool HasBurst;
        public float BurstTime;
        public float BurstCooldown;

        /// <summary>
        /// Handed to the bullet systems through UpdateGunParameters. This class only stores and
        /// serialises it.
        /// </summary>
        [Header("Скорость стрельбы (выстрелов/мин)")]
        public int RateOfFire;

        [Header("Разброс пуль (угол конуса)")]
        public float BulletScattering;

        /// <summary>
        /// HasBurst is always written as 1 or 0, while the other fields leave zero values empty.
        /// </summary>
        public string ToCSV()
        {
            return (HasBurst ? 1 : 0) + "," + (BurstTime == 0 ? "" : BurstTime.ToString(CultureInfo.InvariantCulture)) + ","
                   + (BurstCooldown == 0 ? "" : BurstCooldown.ToString(CultureInfo.InvariantCulture)) + ","
                   + (RateOfFire == 0 ? "" : RateOfFire.ToString()) + ","
                   + (BulletScattering == 0 ? "" : BulletScattering.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The first cell goes through int.Parse with no empty fallback, so a blank burst flag
        /// throws. Only values above 0 enable the burst.
        /// </summary>
        public void ReadFromCSV(string[] line, int startIndex, string heliErrorName)
        {
            int i = startIndex;
            HasBurst = int.Parse(line[i]) > 0;
            i++;
            BurstTime = string.IsNullOrEmpty(line[i]) ? 0 : float.Parse(line[i], CultureInfo.InvariantCulture);
            i++;
            BurstCooldown = string.IsNullOrEmpty(line[i]) ? 0 : float.Parse(line[i], CultureInfo.InvariantCulture);
            // A burst with no time set is disabled rather than cutting fire on every frame.
            if (HasBurst && BurstTime <= 0)
            {
                Debug.LogError("Gun burstTime and burstCooldown are not set properly on " + heliErrorName +
                               ", burst will be disabled!");
                HasBurst = false;
            }
            i++;
            RateOfFire = string.IsNullOrEmpty(line[i]) ? 0 : int.Parse(line[i]);
            i++;
            BulletScattering = string.IsNullOrEmpty(line[i]) ? 0 : float.Parse(line[i], CultureInfo.InvariantCulture);
        }

        public static int CsvLength => 5;

        /// <summary>
        /// The suffix tells the two profiles' columns apart; suffix "A" gives "has burst A", "burst
        /// time A" and so on.
        /// </summary>
        public static string CsvHeader(string suffix)
        {
            return string.Format("has burst {0},burst time {0},cooldown {0},rate of fire {0},scattering {0}", suffix);
        }
    }

    /// <summary>
    /// Builds the gun instances and collects their emitters. It then selects profile 0, which
    /// derives bullet stats and fills the magazine, and then forces fire off. The order matters
    /// because SelectGunParameters reads BulletSystems and gunCarrier.
    /// </summary>
    protected override void PostAwake()
    {
        List<ParticleSystem> carrierSystems = new List<ParticleSystem>();
        htc = GetComponent<HeliTurretController>();

        // Cleared so that a repeated call does not count emitters twice in the rate sum.
        BulletSystems.Clear();

        int gunsAmount = slots != null ? slots.Length : 0;
        // Empty curves are treated as absent, so GetShootingRecoil can return early.
        if (recoilHorizontal == null || recoilHorizontal.keys == null || recoilHorizontal.keys.Length == 0)
            recoilHorizontal = null;
        if (recoilVertical == null || recoilVertical.keys == null || recoilVertical.keys.Length == 0)
            recoilVertical = null;

        if (slots != null)
        {
            for (int i = 0; i < gunsAmount; ++i)
            {
                // Dividing by lossyScale and then applying TransformPoint keeps slot offsets in
                // world units whatever the helicopter's scale.
                Vector3 transSlot = new Vector3(slots[i].x / gameObject.transform.lossyScale.x, slots[i].y / gameObject.transform.lossyScale.y, slots[i].z / gameObject.transform.lossyScale.z);
                GameObject gun = Instantiate(prefab, gameObject.transform.TransformPoint(transSlot), gameObject.transform.rotation) as GameObject;
                // Removes Unity's "(Clone)" suffix. prefab.name is also the key for the custom
                // audio lookup.
                gun.name = prefab.name;
                gun.transform.parent = transform;

                // Applies night materials to every particle renderer in the new gun.
                PaintExplosionRecursively(gun.transform);

                // Only direct children with a ParticleSystem become gun carriers; deeper systems
                // are not collected here.
                foreach (Transform child in gun.transform)
                {
                    if (child.GetComponent<ParticleSystem>() != null)
                    {
                        carrierSystems.Add(child.GetComponent<ParticleSystem>());
                    }
                }

                var bulletRigidBodies = gun.GetComponentsInChildren<DeployPSOnCollision>();
                BulletSystems.AddRange(bulletRigidBodies);
            }
        }
        gunCarrier = carrierSystems.ToArray();
        if (gunCarrier.Length == 0)
        {
            Debug.LogWarning("NO GUNS ON " + gameObject.name + " GunController!!!");
        }
        SelectGunParameters(0);
        // Forced because shooting is still false. A normal call would skip turning emission off
        // and scheduling the object deactivation.
        DontShoot(true);

        if (CurrentGun.HasBurst && IsRefillingInAir)
            Debug.LogWarning("Burst and reloading on GunController were not tested together!");

        // Re-keys the obscured values after their first assignment in SelectGunParameters.
        CurrentRoundsLeft.RandomizeCryptoKey();
        RoundsAmount.RandomizeCryptoKey();

        AudioSource = GetComponent<AudioSource>();
        AudioSource.bypassListenerEffects = false;

        customWeaponAudio = EnhancedAudio.GetWeaponAudioLoop(prefab.name);
        // With custom audio, a second source is added for the start and end clips. Both sources
        // share linear rolloff to 500 units, no Doppler effect and the same spatial-blend curve,
        // and the main source gets the loop clip.
        if (customWeaponAudio != null)
        {
            AuxAudioSource = gameObject.AddComponent<AudioSource>();
            AuxAudioSource.loop = false;
            AuxAudioSource.volume = 1.0f;
            AuxAudioSource.pitch = 1.0f;
            AuxAudioSource.priority = AudioSource.priority;
            AuxAudioSource.spatialBlend = AudioSource.spatialBlend;
            AuxAudioSource.minDistance = AudioSource.minDistance;
            AuxAudioSource.rolloffMode = AudioRolloffMode.Linear;
            AudioSource.rolloffMode = AudioRolloffMode.Linear;
            AuxAudioSource.maxDistance = 500.0f;
            AudioSource.maxDistance = 500.0f;
            AuxAudioSource.dopplerLevel = 0;
            AudioSource.dopplerLevel = 0;
            AuxAudioSource.SetCustomCurve(AudioSourceCurveType.SpatialBlend, EnhancedAudio.Instance.weapon2DspreadCurve);
            AudioSource.SetCustomCurve(AudioSourceCurveType.SpatialBlend, EnhancedAudio.Instance.weapon2DspreadCurve);
            AudioSource.volume = 1.0f;
            AudioSource.pitch = 1.0f;
            AudioSource.clip = customWeaponAudio.Loop;
        }
    }

    /// <summary>
    /// Depth-first walk over the hierarchy. A node with a ParticleSystem paints that object's
    /// Renderer; otherwise a ParticleSystemRenderer on the node is painted.
    /// </summary>
    private void PaintExplosionRecursively(Transform tr)
    {
        var ps = tr.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            PaintMaterials(ps.GetComponent<Renderer>());
        }
        else
        {
            var psr = tr.GetComponent<ParticleSystemRenderer>();
            if (psr != null)
            {
                PaintMaterials(psr);
            }
        }

        foreach (Transform child in tr)
        {
            PaintExplosionRecursively(child);
        }
    }

    private void PaintMaterials(Renderer render)
    {
        GunLoader.ChangeToNightMaterial(in render);
    }

    /// <summary>
    /// Registers each muzzle GameObject's instance ID under the owner. If carriers are not built
    /// yet, or on the first failed registration, it stops and schedules a retry pass a second
    /// later.
    /// </summary>
    protected override void PostOwnerReceived(GameObject own)
    {
        if (gunCarrier == null)
        {
            Debug.Log("PostOwnerReceived on GunController " + name + " of " + own.name + ": gunCarrier array is null, trying again in a second");
            StartCoroutine(TryAddingGunsAgain(own));
            return;
        }
        foreach (var ps in gunCarrier)
        {
            if (!WeaponRegistry.AddGun(ps.gameObject.GetInstanceID(), ownerGameObjectId))
            {
                Debug.LogError("WeaponRegistry failed to add gun " + name + " of " + own.name + " ps = "
                               + ps.gameObject.name + " actorId for owner is " 
                               + PhotonStarter.Ref.ResolveHelicopterIdentity(in ownerGameObjectId)
                               + " trying again in a second");
                StartCoroutine(TryAddingGunsAgain(own));
                return;
            }
        }

        return;
    }

    /// <summary>
    /// Registers with an already resolved owner ID instead of ownerGameObjectId and, by default,
    /// also marks each gun as a ground turret. Does nothing before PostAwake has built gunCarrier.
    /// </summary>
    public void UpdateRealOwner(int ownerID, bool isGroundAttacks = true)
    {
        if (gunCarrier == null)
        {
            return;
        }
        foreach (var ps in gunCarrier)
        {
            var gunID = ps.gameObject.GetInstanceID();
            if (!WeaponRegistry.AddGunResolvedID(gunID, ownerID))
            {
                Debug.LogError("WeaponRegistry failed to add gun " + name + " of ID " + ownerID + " ps = "
                               + ps.gameObject.name + " actorId for owner is "
                               + PhotonStarter.Ref.ResolveHelicopterIdentity(in ownerGameObjectId)
                               + " trying again in a second");
                StartCoroutine(TryAddingGunsAgain());
                return;
            }

            if (isGroundAttacks)
            {
                WeaponRegistry.AddGroundTurret(gunID);
            }
        }

        return;
    }

    /// <summary>
    /// Waits one second and retries each carrier. A failure here only logs, while a success also
    /// records the gun's short-name index.
    /// </summary>
    private IEnumerator TryAddingGunsAgain(GameObject own = null)
    {
        yield return new WaitForSeconds(1f);
        tries += 1;
        if (own != null)
        {
            foreach (var ps in gunCarrier)
            {
                if (!WeaponRegistry.AddGun(ps.gameObject.GetInstanceID(), ownerGameObjectId))
                {
                    Debug.LogError("WeaponRegistry failed to add gun " + tries + " TIME " + name + " of " + (own != null ? own.name : "#null#") + " ps = "
                                   + ps.gameObject.name + " actorId for owner is " + PhotonStarter.Ref.ResolveHelicopterIdentity(in ownerGameObjectId));
                }
                else
                {
                    WeaponRegistry.AddGunNameIndex(ps.gameObject.GetInstanceID(), GetShortnameIndex(shortName));
                }
            }
        }
    }

    /// <summary>
    /// Marks this gun as a replica, so Update then skips ammo consumption.
    /// </summary>
    public void ModelBehaviourIsRemote()
    {
        onRemoteHelicopter = true;
    }

    #region Monobehaviour

    /// <summary>
    /// Per frame it first lapses fire if Shoot stopped coming, then advances any reload, then
    /// consumes ammo or cools shootingTime, and last enforces the burst limit.
    /// </summary>
    void Update()
    {
        if (Time.time > stopTime)
        {
            DontShoot();
        }
        ProcessReloading();
        if (shooting)
        {
            if (!onRemoteHelicopter)
                ProcessRoundsShooting();
        }
        else
        {
            // shootingTime decays instead of resetting, so a short pause keeps part of the recoil
            // and the burst count.
            shootingTime = Mathf.Max(0, shootingTime - Time.deltaTime);
            if (Time.time > nextRandomTime)
            {
                CurrentRoundsLeft.RandomizeCryptoKey();
                RoundsAmount.RandomizeCryptoKey();
                // Re-keys are spaced a random 0.3 to 1.2 seconds apart.
                nextRandomTime = Time.time + Random.Range(0.3f, 1.2f);
            }
        }

        // With BurstTime 2 and BurstCooldown 1, after 2 seconds of fire Shoot is refused for 1
        // second and shootingTime restarts at 0.
        if (CurrentGun.HasBurst && shootingTime > CurrentGun.BurstTime)
        {
            cooldownTime = Time.time + CurrentGun.BurstCooldown;
            shootingTime = 0.0f;
            DontShoot();
        }
    }

    #endregion
    /// <summary>
    /// Capacity across all slots. slots must not be null here.
    /// </summary>
    private int TotalRounds => slots.Length * RoundsAmount;

    #region Reloading/consumption
    /// <summary>
    /// Manual reload trigger. It is ignored when a refill is already running or the magazine is
    /// full.
    /// </summary>
    public void StartAirReloadIfPossible()
    {
        if (IsRealoadingPossible && CanBeReloadedInAir && !IsRefillingInAir &&
            CurrentRoundsLeft < TotalRounds)
            StartReload();
    }

    /// <summary>
    /// Stops fire at once. Until ProcessReloading finishes, Shoot keeps returning true but does
    /// nothing.
    /// </summary>
    private void StartReload()
    {
        IsRefillingInAir = true;
        CurrentReloadTime = ReloadTime;
        DontShoot();
    }

    /// <summary>
    /// Counts down and, on reaching zero, refills to TotalRounds and plays the HUD cue.
    /// </summary>
    private void ProcessReloading()
    {
        if (!IsRefillingInAir)
            return;

        CurrentReloadTime -= Time.deltaTime;
        if (CurrentReloadTime <= 0)
        {
            IsRefillingInAir = false;
            CurrentRoundsLeft = TotalRounds;
            AudioInHUD.PlayReloadFinished();
        }
    }

    /// <summary>
    /// Drains rounds in proportion to time: at 20 bullets per second, a 0.05 s frame removes 1
    /// round, clamped at 0. An empty magazine starts an automatic reload only when in-air reloading
    /// is allowed.
    /// </summary>
    private void ProcessRoundsShooting()
    {
        shootingTime += Time.deltaTime;
        if (IsRealoadingPossible)
        {
            CurrentRoundsLeft = Mathf.Max(0, CurrentRoundsLeft - Time.deltaTime * BulletsPerSecond);
            if (CurrentRoundsLeft <= 0 && CanBeReloadedInAir)
            {
                StartReload();
            }
        }
    }

    #endregion


    #region Shooting
    /// <summary>
    /// Indices other than 0 and 1 are logged and leave the current profile unchanged. A valid index
    /// pushes the profile, ballistics and caliber to every bullet system, then recomputes speed and
    /// rate, which also refills the magazine.
    /// </summary>
    private void SelectGunParameters(int parametersIndex)
    {
        if (parametersIndex == 0)
        {
            CurrentGun = GunParams1;
        }
        else if (parametersIndex == 1)
        {
            CurrentGun = GunParams2;
        }
        else
        {
            Debug.LogError("Cant select gun parameters with index " + parametersIndex);
            return;
        }

        foreach (var ps in BulletSystems)
        {
            ps.UpdateGunParameters(CurrentGun, BulletParams);
            ps.UpdateGunCaliber(caliber);
        }

        UpdateBulletsParameters();
    }

    /// <summary>
    /// Speed is averaged across emitters but rates are summed, since all guns fire together: two
    /// emitters at 10 per second give BulletsPerSecond 20. Without collision bullets, only carriers
    /// whose start speed exceeds 200 count. If none are found, defaults of 800 and 20 apply.
    /// </summary>
    private void UpdateBulletsParameters()
    {
        float speedSum = 0;
        float rateSum = 0;
        int sumAmount = 0;
        if (BulletSystems.Count > 0)
        {
            foreach (var ps in BulletSystems)
            {
                speedSum += ps.ParticleSystem.startSpeed;
                rateSum += ps.ParticleSystem.emissionRate;
                ++sumAmount;
            }
        }
        else if (gunCarrier != null && gunCarrier.Length > 0)
        {
            foreach (ParticleSystem ps in gunCarrier)
            {
                if (ps.main.startSpeedMultiplier > 200)
                {
                    speedSum += ps.main.startSpeedMultiplier;
                    rateSum += ps.emission.rateOverTimeMultiplier;
                    ++sumAmount;
                }
            }
        }
        else
        {
            Debug.LogError("GunController: no bullet systems or gun carriers for " + name);
        }

        if (sumAmount != 0)
        {
            BulletsSpeed = speedSum / sumAmount;
            BulletsPerSecond = rateSum;
        }
        else
        {
            Debug.LogWarning("Couldn't find any emitters for gun '" + name + "', setting defaults");
            BulletsSpeed = 800;
            BulletsPerSecond = 20;
        }

        // Every profile change refills the magazine.
        CurrentRoundsLeft = TotalRounds;
    }

    public float BulletsSpeed { get; private set; }
    public float BulletsPerSecond { get; private set; }

    public HeliTurretController htc { get; private set; }

    public override Vector3 DirectionVector()
    {
        return transform.forward;
    }

    public override void Target()
    {
        if (htc != null)
            htc.Target();
    }

    public override bool HasSpecialTargetting()
    {
        return htc != null;
    }

    public override float GetDropForDistance(float distance)
    {
        return BulletParams.GetHeightDrop(distance);
    }

    /// <summary>
    /// Returns {vertical, horizontal} sampled at shootingTime. A missing curve contributes 0, and
    /// NO_RECOIL is returned when there is no fire time.
    /// </summary>
    public override float[] GetShootingRecoil()
    {
        if (recoilHorizontal == null && recoilVertical == null)
        {
            return NO_RECOIL;
        }

        if (shootingTime > 0)
        {
            return new[]
            {
                recoilVertical != null ? recoilVertical.Evaluate(shootingTime) : 0,
                recoilHorizontal != null ? recoilHorizontal.Evaluate(shootingTime) : 0
            };
        }

        return NO_RECOIL;
    }

    /// <summary>
    /// True - if shot, false - if shooting skipped due cooldown
    /// </summary>
    public override bool Shoot()
    {
        // A cooldown refusal is the only false result. During a refill the call reports success
        // without firing; otherwise it extends stopTime by delay.
        if (Time.time < cooldownTime)
            return false;
        if (IsRefillingInAir)
            return true;
        stopTime = Time.time + delay;

        // Only the first call of a firing run re-enables the particle objects, emission and audio.
        // Later calls just extend stopTime.
        if (!shooting)
        {
            shooting = true;
            // Cancels a pending deactivation, so the objects are not switched off while firing.
            CancelInvoke("DisableParticleObjects");
            EnableParticleObjects();

            for (int i = 0, IN = gunCarrier.N(); i < IN; i++)
            {
                var em = gunCarrier[i].emission;
                em.enabled = true;
            }
            for (int i = 0, IN = shotCases.N(); i < IN; i++)
            {
                var em = shotCases[i].emission;
                em.enabled = true;
            }
            
            StartShootingAudio();
        }

        return true;
    }

    /// <summary>
    ///Call it when you whant to enfors stop shooting*
    /// </summary>
    public void DontShoot(bool forceStop = false)
    {
        // Runs when firing or when forced. Each run stops emission and audio and restarts the
        // DisableTime countdown that deactivates the particle objects.
        if ((shooting | forceStop))
        {
            shooting = false;
            if (gunCarrier != null && gunCarrier.Length > 0)
            {
                foreach (ParticleSystem ps in gunCarrier)
                    ps.enableEmission = false;
            }
            if (shotCases != null && shotCases.Length > 0)
            {
                foreach (ParticleSystem ps in shotCases)
                    ps.enableEmission = false;
            }
            StopShootingAudio();

            CancelInvoke("DisableParticleObjects");
            Invoke("DisableParticleObjects", DisableTime);
        }
    }

    #region Audio
    /// <summary>
    /// A looping source that is already playing is left alone, while a non-looping one is stopped
    /// and restarted. Without custom audio the source's own clip loops. With a start clip, a
    /// coroutine plays it first; otherwise the loop starts at once.
    /// </summary>
    private void StartShootingAudio()
    {
        if (AudioSource == null)
            return;
        if (AudioSource.isPlaying)
        {
            if (AudioSource.loop)
                return;
            else
                AudioSource.Stop();
        }

        if (customWeaponAudio == null)
        {
            AudioSource.Play();
            AudioSource.loop = true;
            return;
        }

        if (customWeaponAudio.Start != null)
            StartCoroutine(StartShootingAudioCoroutine(customWeaponAudio));
        else
        {
            // Stopping the aux source cuts off a still-playing end clip, and the end clip is kept
            // loaded for the next StopShootingAudio.
            if (AuxAudioSource.isPlaying)
            {
                AuxAudioSource.Stop();
                if (AuxAudioSource.clip != customWeaponAudio.End)
                    AuxAudioSource.clip = customWeaponAudio.End;
            }
            AudioSource.loop = true;
            AudioSource.Play();
        }
    }

    /// <summary>
    /// Plays the start clip and, near its end, switches to the loop unless firing has stopped. The
    /// end clip is then loaded for StopShootingAudio.
    /// </summary>
    private IEnumerator StartShootingAudioCoroutine(EnhancedAudioWeaponLoop weaponAudio)
    {
        AuxAudioSource.Stop();
        AuxAudioSource.loop = false;
        AuxAudioSource.clip = weaponAudio.Start;
        AuxAudioSource.Play();

        // The cutoff falls two frames' worth of the current deltaTime before the clip ends.
        float cutoffTime = Time.time + AuxAudioSource.clip.length - 2 * Time.deltaTime;
        while (cutoffTime > Time.time && AuxAudioSource.isPlaying)
        {
            if (!shooting) break;
            yield return null;
        }
        if (shooting)
        {
            if (AuxAudioSource.isPlaying)
            {
                AuxAudioSource.Stop();
            }

            AudioSource.loop = true;
            AudioSource.Play();
            AuxAudioSource.clip = weaponAudio.End;
        }
    }

    /// <summary>
    /// With custom audio, the loop stops and the end clip plays on the aux source.
    /// </summary>
    private void StopShootingAudio()
    {
        if (AudioSource == null)
            return;
        if (customWeaponAudio == null)
        {
            AudioSource.Stop();
            AudioSource.loop = false;
            return;
        }

        AudioSource.Stop();
        AudioSource.loop = false;
        if (AuxAudioSource.clip != customWeaponAudio.End)
            AuxAudioSource.clip = customWeaponAudio.End;
        AuxAudioSource.Play();
    }
    #endregion
    #endregion

    private void DisableParticleObjects()
    {
        SetParticleObjects(false);
    }

    private void EnableParticleObjects()
    {
        SetParticleObjects(true);
    }

    /// <summary>
    /// Returns early when already in the requested state. It is reached from the first Shoot of a
    /// run, or after the DisableTime delay that DontShoot schedules.
    /// </summary>
    private void SetParticleObjects(bool active)
    {
        if (ParticleObjectsEnabled == active)
            return;

        ParticleObjectsEnabled = active;
        if(gunCarrier != null && gunCarrier.Length > 0)
        {
            foreach (ParticleSystem ps in gunCarrier)
                ps.gameObject.SetActive(active);
        }
        if (shotCases != null && shotCases.Length > 0)
        {
            foreach (ParticleSystem ps in shotCases)
                ps.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Linear search of GameData.GunShortNames, returning -1 when the name is absent.
    /// </summary>
    protected override int GetShortnameIndex(string shortName)
    {
        for(int i = 0; i < GameData.GunShortNames.Length; i++)
        {
            if (GameData.GunShortNames[i] == shortName)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Uses the same scale-compensated transform as PostAwake for slot 0, and returns Vector3.zero
    /// when slots is null.
    /// </summary>
    public Vector3 GetFirstSlotWorldPosition()
    {
        if (slots != null)
        {
            var slot = slots[0];
            Vector3 transSlot = new Vector3(slot.x / gameObject.transform.lossyScale.x, slot.y / gameObject.transform.lossyScale.y, slot.z / gameObject.transform.lossyScale.z);
            return gameObject.transform.TransformPoint(transSlot);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Returns the spawned gun instance that holds the first carrier, since carriers are its direct
    /// children.
    /// </summary>
    public Transform GetFirstShooter()
    {
        if (gunCarrier != null && gunCarrier.Length > 0)
        {
            return gunCarrier[0].transform.parent;
        }
        return null;
    }
}
