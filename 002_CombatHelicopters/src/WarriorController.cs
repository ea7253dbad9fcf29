/*
 * Represents one soldier as a battlefield target: it stores identity, team, type and owner,
 * dresses the model for its team, and runs it toward a destination with a CharacterController,
 * ending the run on arrival, on water ahead or on lack of progress. Damage from particles,
 * collisions, blasts and falls accumulates in hits until health is reached, and the death path
 * then reports to Battlefield and schedules destruction. Info packs the soldier's state into a
 * Hashtable under the byte keys at the end of the class. The dead flag's setter is where movement
 * is disabled, the death animation plays and OnSoldierDead fires, which RifleHandler uses to stop
 * its timers.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;

using UnityEngine;

using CombatHelicopters;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using CombatHelicopters.Client;
using CombatHelicopters.Maps;

using Hashtable = ExitGames.Client.Photon.Hashtable;

public partial class WarriorController : PossibleTarget {

    #region CONSTANTS

    /// <summary>
    /// Values stored in type; OutOfAmmo kills any type above WARRIOR_REGULAR, and PaintForNext
    /// gives MANPAD and RPG soldiers a long paint.
    /// </summary>
    internal const int WARRIOR_REGULAR = 0;
    internal const int WARRIOR_MANPAD = 1;
    internal const int WARRIOR_RPG = 2;
    internal const int WARRIOR_MORTAR = 3;
    internal const int WARRIOR_RIFLEMAN = 4;
    internal const int WARRIOR_HEAVY_MG = 5;
    
    internal const int WARRIOR_TOTAL = 4;
    #endregion
    #region Animator
    [SerializeField]
    private Animator Animator = null;

    /// <summary>
    /// Compared in Update against the current state's nameHash to set IsSitting.
    /// </summary>
    private static readonly int AnimationSitHash = Animator.StringToHash("Base Layer.Sit");

    [Header("Это статическая позиция?")]
    public bool staticPositionSoldier;

    /// <summary>
    /// For static soldiers, WaitThenSetAliveTo swaps this root and deadPosition one frame after
    /// death.
    /// </summary>
    [Header("Если статическая позиция - живой корень")]
    public GameObject livePosition;

    [Header("Если статическая позиция - мертвый корень")]
    public GameObject deadPosition;
    #endregion
    [Header("Специфическая советская экипировка")]
    public Transform[] sovietEquipment;

    [Header("Специфическая американская экипировка")]
    public Transform[] americanEquipment;

    [Header("Рендререры которым надо переставить материалы")]
    public Renderer[] renderers;

    [Header("Советский материал")]
    public Material soviet;

    [Header("Американский материал")]
    public Material americ;

    /// <summary>
    /// Alternative models; EquipProperly activates only the one whose index equals SubType.
    /// </summary>
    [SerializeField]
    private GameObject[] ModelSubtypes = null;

    public int id { get; private set; }
    public int OwnerID { get; private set; }
    public SquadData.HelicopterData OwnerHelicopter { get; private set; }

    public EnhancedNationTeam Team { get; private set; }

    /// <summary>
    /// The soldier dies once accumulated hits reach this value.
    /// </summary>
    public int health = 5;

    [HeaderAttribute("У солдата есть анимация?")]
    public bool hasAnimator = true;

    [SerializeField]
    private bool CanCaptureZones = true;

    /// <summary>
    /// Vector3.zero here means no run is in progress; Update moves the soldier only while this is
    /// non-zero and arrived is false.
    /// </summary>
    private Vector3 placeToRun = Vector3.zero;
    public Vector3 destination { get; private set; }

    public System.Action OnRunFinished = () => { };

    public System.Action OnSoldierDead = () => { };

    public bool arrived { get; private set; }

    public bool Painted { get; private set; }

    /// <summary>
    /// When set, a run stopped as interrupted removes the soldier instead of settling it.
    /// </summary>
    [SerializeField]
    private bool DestroyOnInterruptedRun = false;

    Coroutine TestStuckCoroutine;
    /// <summary>
    /// Counts down in Update only after the start delay; while it is positive, the stuck and fall
    /// checks are skipped.
    /// </summary>
    private float StuckTestCooldown = 0.0f;

    private float DelayBeforeRunning = 0.0f;
    internal const float STUCK_TEST_COOLDOWN = 1f;
    private const int SECONDS_MANPAD_PAINTED = 1200;
   
    public int type { get; private set; }
    public int SubType { get; private set; }
    public int Variant { get; private set; }

    private bool _IsSitting = false;
    public bool IsSitting {
        get => _IsSitting;
        // OnSitChanged fires only on an actual change, even though Update assigns the value every
        // frame.
        private set {
            if (_IsSitting != value) {
                _IsSitting = value;
                OnSitChanged(_IsSitting);
            }
        }
    }

    public System.Action<bool> OnSitChanged = (bool a) => { };
    CharacterController controller;

    bool _IsDead = false;
    public bool WarriorIsDead
    {
        get { return _IsDead; }
        // Only assigning true has side effects, and each such assignment repeats them; assigning
        // false just stores the flag.
        private set
        {
            _IsDead = value;
            if (_IsDead)
            {
                GetComponent<CharacterController>().enabled = false;
                MatchLogic.Instance.SkyScanner.Remove(gameObject.transform);
                if (hasAnimator) {
                    Animator.Play("to-Death");
                }
                if (staticPositionSoldier) {
                    StartCoroutine(WaitThenSetAliveTo(false));
                }
                OnSoldierDead();
            }
        }
    }

    /// <summary>
    /// Overload for a soldier that must run: the base initialization marks it arrived, then arrived
    /// is cleared so Start begins the run to dest.
    /// </summary>
    public void InitializeWarrior(int warriorId, EnhancedNationTeam team, Vector3 dest, int warriorType, int subType, int ownerID, int paintedForSeconds = 0, int variant = 0, bool isEvacuee = false, float cleanupTimer = 0.0f)
    {
        InitializeWarrior(warriorId, team, warriorType, subType, ownerID, variant, cleanupTimer);

        arrived = false;
        destination = dest;
        if (paintedForSeconds != 0) {
            // Paint received over the network is applied after a 3 s delay.
            StartCoroutine(RepaintFromNetworkIn(3.0f, paintedForSeconds));
        }
        if (isEvacuee) {
            MarkForEvac();
        }
    }

    IEnumerator RepaintFromNetworkIn(float inTime, int forSeconds) {
        yield return new WaitForSeconds(inTime);
        PaintForNext(forSeconds);
    }

    /// <summary>
    /// Marks the soldier as arrived at its own position, so Start begins no run unless the other
    /// overload or RunTo changes that.
    /// </summary>
    public void InitializeWarrior(int warriorId, EnhancedNationTeam team, int warriorType, int subType, int ownerID, int variant = 0, float cleanupTimer = 0.0f)
    {
        if (GameSettings.DebugModeBool) {
            Debug.Log("initializing warrior: " + warriorId + " for " + team + " type = " + warriorType);
        }
        arrived = true;

        destination = transform.position;

        id = warriorId;
        OwnerID = ownerID;
        // OwnerHelicopter is set only for soldiers owned by the local player.
        if (ownerID == PhotonStarter.Ref.LocalPlayerId()) {
            OwnerHelicopter = PhotonLauncher.Instance.CurrentHelicopterData;
        }
        Team = team;
        type = warriorType;
        SubType = subType;
        Variant = variant;

        if (cleanupTimer != 0.0f) {
            CleanupAfter(cleanupTimer);     // По истечению этого таймера, солдат может быть сразу же удален (т.к. слишком далеко от всех), независимо от того, была ли подсветка
        }

        // Одеть правильно
        EquipProperly();
    }

    /// <summary>
    /// Cleanup and paint are sent as seconds remaining rather than as this client's Time.time, and
    /// are left out once expired.
    /// </summary>
    public Hashtable Info()
    {
        Hashtable WarriorData = new Hashtable();
        WarriorData.Add(NETWORK_ID, id);
        WarriorData.Add(NETWORK_POSITION, transform.position);
        WarriorData.Add(NETWORK_DESTINATION, destination);
        WarriorData.Add(NETWORK_TEAM, Team);
        WarriorData.Add(NETWORK_TYPE, type);
        WarriorData.Add(NETWORK_SUBTYPE, SubType);
        WarriorData.Add(NETWORK_VARIANT, Variant);
        WarriorData.Add(NETWORK_OWNER, OwnerID);

        if (cleanupMoment > Time.time) {        // Если стоит таймер на удаление, его нужно передать клиентам
            WarriorData.Add(NETWORK_CLEANUP_TIMER, cleanupMoment - Time.time);
        }

        // Заметен или нет?
        if (StillPainted()) {
            WarriorData.Add(NETWORK_PAINTED_FOR, PaintedForHowManySeconds());
        }
        
        // Если нужна эвакуация - то да :3
        WarriorData.Add(NETWORK_IS_EVACUEE, requiresEvac);
        return WarriorData;
    }

    private bool requiresEvac = false;

    /// <summary>
    /// With andSend true, the change is broadcast only if Battlefield.IsLeading returns true.
    /// </summary>
    public void MarkForEvac(bool andSend = false) {
        requiresEvac = true;
        MatchLogic.Instance.SkyScanner.SoldierMarkedForEvac(transform, true);

        if (andSend) {
            if (Battlefield.IsLeading()) {
                Battlefield.NetworkSoldierRequiresEvac(this.id);
            }
        }
    }
    
    public bool RequiresEvac() {
        return requiresEvac;
    }
    public bool IsMarkedForEvac() {
        return RequiresEvac();
    }

    /// <summary>
    /// Mirrors MarkForEvac, clearing the flag and the SkyScanner mark.
    /// </summary>
    public void EvacuationNotRequiredAnymore(bool andSend = false) {
        requiresEvac = false;
        MatchLogic.Instance.SkyScanner.SoldierMarkedForEvac(transform, false);

        if (andSend) {
            if (Battlefield.IsLeading()) {
                Battlefield.NetworkSoldierDoesNotRequireEvac(this.id);
            }
        }
    }

    /// <summary>
    /// Starts or restarts a run: it resets the stuck cooldown to 1 s, clears any paint and replaces
    /// a running TestStuck coroutine, so a soldier has only one stuck checker.
    /// </summary>
    public void RunTo(Vector3 newDestination, float delay)
    {
        if (hasAnimator) {
            Animator.Play("Stand-to-Drop");
        }

        destination = newDestination;
        placeToRun = newDestination;
        transform.LookAt(placeToRun);
        arrived = false;
        DelayBeforeRunning = delay;
        StuckTestCooldown = STUCK_TEST_COOLDOWN;
        
        PaintRemoved();

        if (TestStuckCoroutine != null) {
            StopCoroutine(TestStuckCoroutine);
        }

        TestStuckCoroutine = StartCoroutine(TestStuck());
    }

    /// <summary>
    /// Does nothing once arrived. A normal stop, or an interrupted one without
    /// DestroyOnInterruptedRun, settles the soldier, reports arrival with CanCaptureZones and fires
    /// OnRunFinished; an interrupted stop with DestroyOnInterruptedRun removes it silently.
    /// </summary>
    public void StopRightThere(bool isInterruptedRun = true)
    {
        if (!arrived)
        {
            if (!isInterruptedRun || !DestroyOnInterruptedRun) {
                placeToRun = Vector3.zero;
                if (hasAnimator) {
                    Animator.Play("Run-to-Sit");
                }

                Battlefield.LocalSoldierArrived(id, destination, CanCaptureZones);

                OnRunFinished();
                arrived = true;

                if (TestStuckCoroutine != null) {
                    StopCoroutine(TestStuckCoroutine);
                }
            } else {
                Battlefield.RemoveSoldierSilently(this);
            }
        }
    }

    /// <summary>
    /// Teleports and then stops as an interrupted run, so a soldier with DestroyOnInterruptedRun is
    /// removed rather than placed.
    /// </summary>
    public void StopThere(Vector3 position) {
        transform.position = position;
        destination = position;
        StopRightThere(true);
    }

    /// <summary>
    /// MANPAD and RPG soldiers stay painted for 1200 s unless save is true, in which case the given
    /// seconds are used; save is always passed to the base as false.
    /// </summary>
    public override void PaintForNext(float seconds, int paintedBy = -1, bool save = false) {
        if (type == WARRIOR_MANPAD || type == WARRIOR_RPG) {
            float waitSeconds = save ? seconds : SECONDS_MANPAD_PAINTED;
            base.PaintForNext(waitSeconds, paintedBy, false);

            BattlefieldNotificationCenter.OnWarriorWasPainted(this);

            return;
        }

        base.PaintForNext(seconds, paintedBy, false);
    }

    void Start()
    {
        controller = GetComponent<CharacterController>();
        controller.enabled = true;

        // Start reads Team and arrived, so InitializeWarrior must have run by then for the right
        // team and for the run to start.
        MatchLogic.GetInstance().SkyScanner.SoldierChanged(transform, Team);
        if (!arrived)
            RunTo(destination, DelayBeforeRunning);
    }

    void Update()
    {
        if (WarriorIsDead)
            return;
        // A zero cleanupMoment means no cleanup is scheduled.
        if(Math.Abs(cleanupMoment) > float.Epsilon && Time.time > cleanupMoment) {
            Battlefield.RemoveSoldierSilently(this, false);
        }

        if (IsPaintDriedUp()) {
            BattlefieldNotificationCenter.OnWarriorPaintWasRemoved(this);
        }
        

        if (placeToRun != Vector3.zero && !arrived)
        {
            if (DelayBeforeRunning > 0)
                DelayBeforeRunning -= Time.deltaTime;
            else
            {
                // SimpleMove takes a velocity and applies gravity, so the soldier moves at 5 m/s.
                float runSpeed = 5.0f;

                Vector3 prev = transform.position;
                controller.SimpleMove((placeToRun - transform.position).normalized * runSpeed);
                Vector3 now = transform.position;
                float error = 3.0f;
                // Arrival uses horizontal distance only, within 3 m; this is a normal stop, so it
                // never destroys the soldier.
                if (placeToRun.Distance2DXZ(now) < error)
                {
                    StopRightThere(false);
                }
                else
                {
                    if (Time.time > nextWaterCheck) {
                        RaycastHit hit;
                        int layerMask = ~(1 << 14);     // Игнорируем только солдат
                        float rayDistance = 10f;

                        // Casts 10 m down from 5 m above a point 3 m ahead; water there ends the
                        // run as a normal stop.
                        if (Physics.Raycast(transform.position + transform.forward * error + 5f * Vector3.up, Vector3.down, out hit, rayDistance, layerMask)) {
                            if (hit.collider.gameObject.layer == UnityConstants.Layers.Water) {
                                StopRightThere(false);
                            }
                        }
                        // Rechecks every 0.6 s, the time needed to cover the 3 m look-ahead at 5
                        // m/s.
                        nextWaterCheck = Time.time + (error / runSpeed);
                    }

                    if (IsStuckTestCooldownExpired()) {
                        float startPoint = prev.y;
                        float endPoint = now.y;
                        float deltaTime = Time.deltaTime;
                        float speed = (endPoint - startPoint) / deltaTime; // метров в секунду, не легко ли ему? :D
                        // Falling faster than TrooperThresholdSpeed.y m/s kills: 2 × health damage
                        // reaches the threshold from any hit count, unless invulnerability or
                        // evacuation blocks it.
                        if (speed < 0 && MatchLogic.Instance.TrooperThresholdSpeed.y < -speed) {
                            ReceiveDamage(2 * health);
                        }
                    }
                }
            }
        }

        if (hasAnimator) {
            var info = Animator.GetCurrentAnimatorStateInfo(0);
            IsSitting = info.nameHash == AnimationSitHash;
        }

        // The cooldown ticks only once the start delay is over, so the checks begin 1 s after
        // movement actually starts.
        if (!IsStuckTestCooldownExpired() && DelayBeforeRunning <= 0) {
            StuckTestCooldown -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Every 0.3 s after the cooldown, compares the horizontal distance to the target with the
    /// previous sample. Progress below TrooperThresholdSpeed.x per sample counts as stuck and ends
    /// the run as interrupted. The first sample only records a baseline, and the loop runs until
    /// RunTo or StopRightThere stops it.
    /// </summary>
    IEnumerator TestStuck() {
        float previousDistance = float.NaN;


        while (true) {
            yield return new WaitForSeconds(0.3f);
            if (IsStuckTestCooldownExpired()) {
                if (!WarriorIsDead) {
                    if (placeToRun != Vector3.zero) {
                        if (!arrived) {
                            if (float.IsNaN(previousDistance)) {
                                previousDistance = placeToRun.Distance2DXZ(transform.position);
                            } else {
                                var currentDistance = placeToRun.Distance2DXZ(transform.position);
                                if (previousDistance - currentDistance < MatchLogic.Instance.TrooperThresholdSpeed.x) {
                                    StopRightThere(true);
                                }
                                previousDistance = currentDistance;
                            }
                        }
                    }
                }
            }
        }
    }

    public void EquipProperly() {
        Material subMaterial;
        Transform[] subMaterialParts, anotherMaterialParts;

        // TeamA gets the soviet set; TeamB and any other value get the american set.
        switch (Team) {
            case EnhancedNationTeam.TeamA:
                subMaterial = soviet;
                subMaterialParts = sovietEquipment;
                anotherMaterialParts = americanEquipment;
                break;
            case EnhancedNationTeam.TeamB:
            default:
                subMaterial = americ;
                subMaterialParts = americanEquipment;
                anotherMaterialParts = sovietEquipment;
                break;
        }

        // Перерисовать материалы
        if (subMaterial != null && renderers != null) {
            foreach (Renderer r in renderers) {
                if (r != null) {
                    r.material = subMaterial;
                }
            }
        }

        // Выключить ненужные части тела (вторая национальная)
        if (anotherMaterialParts != null) {
            // The other nation's parts are turned off before this nation's are turned on, so a
            // part listed in both ends up active.
            foreach (Transform part in anotherMaterialParts) {
               part.gameObject.SetActive(false);
            }
        }

        // Включить нужные части тела
        if (subMaterialParts != null) {
            foreach (Transform part in subMaterialParts) {
                part.gameObject.SetActive(true);
            }
        }

        if (ModelSubtypes != null) {
            for (int i = 0; i < ModelSubtypes.Length; i++) {
                if (ModelSubtypes[i] == null) {
                    Debug.LogFormat("Equiping {0} for team {1} ModelSubtypes == null is {2} i={3}", name, Team, ModelSubtypes == null, i);
                }
                bool enabled = i == SubType;
                ModelSubtypes[i].SetActive(enabled);

                if (hasAnimator) {
                    // When Animator was not assigned in the inspector, it is taken from the active
                    // subtype model.
                    if (enabled && Animator == null) {
                        Animator = ModelSubtypes[i].GetComponent<Animator>();
                    }
                }
            }
        }
    }

    float nextWaterCheck = 0.0f;
    float invulnerabilityTill = 0.0f;

    public void SetInvulnerabilityTill(float till) {
        invulnerabilityTill = till;
    }

    float hits = 0;

    /// <summary>
    /// Damage accumulates only after invulnerabilityTill and while no evacuation is required, but
    /// suppression is broadcast regardless. Suppression reaches 100 at 30 percent of health: with
    /// health 5, damage 1 gives 100 × 1 / 1.5 ≈ 67, and damage 2 is capped at 1.5 and gives 100.
    /// </summary>
    void ReceiveDamage(float damage, int offenderId = 0, bool isShotFromGround = false, ExplosionData explosionData = null, bool byDoorgunner = false) {
        if (hits < health && !WarriorIsDead) {
            if (Time.time > invulnerabilityTill && !RequiresEvac()) {
                hits += damage;
            }

            float suppressionAdd = 100 * Mathf.Min(damage, 0.3f * health) / (0.3f * health);
            BroadcastMessage("SuppressionEvent", suppressionAdd, SendMessageOptions.DontRequireReceiver);

            if (hits >= health) {
                // Mortar blasts record the supplier; door gunner blasts or door gunner particles
                // set ShotByDoorgunner; other kills carry no DeathData.
                DeathData deathData = null;
                if (explosionData != null) {
                    if (explosionData.Source == ExplosionData.ExplosionSource.Mortar) {
                        deathData = new DeathData {
                            OffenderId = offenderId,
                            ShotFromMortar = true,
                            SupplierId = explosionData.SupplierID
                        };
                    } else if(explosionData.IsDoorGunner) {
                        deathData = new DeathData {
                            OffenderId = offenderId,
                            ShotByDoorgunner = true
                        };
                    }
                } else {
                    if (byDoorgunner) {
                        deathData = new DeathData {
                            OffenderId = offenderId,
                            ShotByDoorgunner = byDoorgunner
                        };
                    }
                }
                // Kills by the soldier's own owner are reported with offender 0.
                Death(offenderId == OwnerID ? 0 : offenderId, isShotFromGround, deathData);
            }
        }
    }

    /// <summary>
    /// Regular soldiers are unaffected; every other type dies with offender -1.
    /// </summary>
    public void OutOfAmmo() {
        if (type > WARRIOR_REGULAR) {
            Death(-1);
        }
    }

    public void ReceiveRemoteMessage(Hashtable message) {
        gameObject.BroadcastMessage("RemoteMessage", message, SendMessageOptions.DontRequireReceiver);
    }

    public void SendRemoteMessage(Hashtable data) {
        Battlefield.SendWarriorMessage(id, data);
    }

    /// <summary>
    /// Clear destroys at once without reporting to Battlefield; NetworkDeath keeps the body 10 s,
    /// also without reporting; Death keeps it 10 s and reports the kill.
    /// </summary>
    public void Clear()
    {
        WarriorIsDead = true;
        Destroy(gameObject);
    }

    public void NetworkDeath() {
        WarriorIsDead = true;
        Destroy(gameObject, 10f);
    }

    float cleanupMoment = 0.0f;

    public void CleanupAfter(float timer) {
        cleanupMoment = Time.time + timer;
    }

    /// <summary>
    /// Also true once the cleanup moment has already passed.
    /// </summary>
    public bool IsCleaningUpSoon() {
        return cleanupMoment != 0.0f && cleanupMoment - Time.time < 10.0f;  // 10 секунд
    }

    void Death(int offenderId = 0, bool shootFromGround = false, DeathData deathData = null)
    {
        WarriorIsDead = true;
        Destroy(gameObject, 10f);
        Battlefield.LocalSoldierDead(id, offenderId, shootFromGround, deathData);
    }

    public Vector3 GetPosition() { return transform.position; }
    public EnhancedNationTeam TeamRelation() { return Team; }

    #region PossibleTarget
    public override Vector3 GetCenterPosition()
    {
        return transform.position;
    }

    public override Vector3 GetCurrentPosition()
    {
        return transform.position;
    }

    public override EnhancedNationTeam GetTeam()
    {
        return Team;
    }

    public override bool IsDead()
    {
        return WarriorIsDead;
    }

    public override int GetTargetType()
    {
        return TARGET_SOLDIER;
    }

    public override int GetTargetId()
    {
        return id;
    }

    private void OnCollisionEnter(Collision collision) {
        // Any collision deals 100 damage, which kills any soldier whose health is 100 or less.
        ReceiveDamage(100f);
    }

    #endregion

    /// <summary>
    /// Keys for the Hashtable built by Info; each must stay distinct.
    /// </summary>
    public static byte NETWORK_ID = 1;
    public static byte NETWORK_POSITION = 2;
    public static byte NETWORK_DESTINATION = 3;
    public static byte NETWORK_TEAM = 4;
    public static byte NETWORK_TYPE = 5;
    public static byte NETWORK_SUBTYPE = 6;
    public static byte NETWORK_VARIANT = 7;
    public static byte NETWORK_OWNER = 8;
    public static byte NETWORK_PAINTED_FOR = 9;
    public static byte NETWORK_IS_EVACUEE = 10;
    public static byte NETWORK_CLEANUP_TIMER = 11;
    
    void OnParticleCollision(GameObject other) {
        // Damage is looked up by the particle object's name, and the shooter and door gunner flag
        // by its instance id.
        ReceiveDamage(GetDamage(other.name), WeaponRegistry.GetGunOwnerId(other.GetInstanceID()), false, null, WeaponRegistry.IsDoorGunner(other.GetInstanceID()));
    }

    public void ReceiveDeathDamage() {
        ReceiveDamage(health);
    }

    public void MissileBlastDamage(ExplosionData data) {
        ReceiveDamage(data.Damage, data.OwnerID, data.ShotFromGround, data);
    }

    float GetDamage(string namefrom) {
        return WeaponDamage.GetDamage(namefrom);
    }

    private bool IsStuckTestCooldownExpired() {
        return StuckTestCooldown <= 0.0f;
    }

    IEnumerator WaitThenSetAliveTo(bool alive) {
        // Waits one frame before swapping the live and dead roots.
        yield return null;
        livePosition.SetActive(alive);
        deadPosition.SetActive(!alive);
    }
}
