/*
 * Tracks the local helicopter's damage, death and landing state. Gun particles, remote gun hits,
 * blast data, physics contacts and map-bound checks all feed one damage counter, `hits`, and the
 * module system. TakeDamage applies difficulty scaling and calibre rules, reports teamkills, and
 * on death classifies the kill for CombatLog and LastKillReason. Collisions add damage as a
 * fraction of max health, with rate limits. Landing contacts are counted to raise LandingStarted.
 * Awake must run first: it reads max health, builds the module system and starts the repeating
 * bounds check.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;
using System;
using CombatHelicopters.Maps;
using CombatHelicopters.Behaviours.HeliPartsBehaviours;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using CombatHelicopters.Client;
using CodeStage.AntiCheat.ObscuredTypes;
using JEM.Unity.UI;
using CombatHelicopters.HUD.Game;

public class HitLocalDetector : MonoBehaviour
{
    /// <summary>
    /// Static hooks start as empty lambdas, so they can be invoked without a null check. Being
    /// static, they are shared by every instance, and their subscribers are not tied to any one
    /// helicopter.
    /// </summary>
    public static Action OnDangerZoneEntered = () => { };
    public static Action OnDangerZoneExited = () => { };
    public static Action<float, float, float> OnTakeDamage = (a, b, c) => { };
    public static Action<float> OnCollisionDamage = _ => { };

    /// <summary>
    /// Static and shared, reset to KR_NO_DATA in Awake. TakeDamage overwrites it only for the
    /// sources its classification covers, so other fatal sources leave the earlier value in place.
    /// </summary>
    public static int LastKillReason = KR_NO_DATA;

    public static int KR_NO_DATA = 0;
    public static int KR_GROUND_FIRE = 1;
    public static int KR_HEAVY_GROUND_FIRE = 2;
    public static int KR_RPG = 3;
    public static int KR_MANPAD = 4;
    public static int KR_MORTAR = 5;
    public static int KR_GUN = 6;
    public static int KR_HEAVY_GUN = 7;
    public static int KR_ROCKET = 8;
    public static int KR_ATGM = 9;
    public static int KR_MISSILE = 10;
    public static int KR_DOORGUNNERS = 11;

    private bool _IsInWarningBounds;
    /// <summary>
    /// The setter fires OnDangerZoneEntered or OnDangerZoneExited only when the value actually
    /// changes. Repeated bounds checks with the same result raise no event.
    /// </summary>
    public bool IsInWarningBounds
    {
        get {
            return _IsInWarningBounds;
        }

        private set
        {
            if (_IsInWarningBounds != value)
            {
                _IsInWarningBounds = value;
                if (value)
                {
                    OnDangerZoneEntered();    
                }
                else
                {
                    OnDangerZoneExited();
                }
            }
        }
    }
    
    void Awake()
    {
		// LastKillReason is static, so it is cleared here so that a new helicopter does not
		// inherit the previous one's kill reason.
		LastKillReason = KR_NO_DATA;
        
        soundWhenHit = transform.Find("Body").GetComponent<EnhancedSoundWhenHit>();

        modelBeh = GetComponent<ModelBehaviour>();
        // At this point moduleSystem is still null, so ApplyMaxHealth only stores hitsMax. The
        // module system is prepared with it a few lines later, in InitializeModuleSystem.
        ApplyMaxHealth((int)modelBeh.GetFlightPerformance().health);

        touchesToLand = transform.Find("Body").GetComponent<EnhancedLandingCenter>().TouchesToLand;
        // The collision model sits either directly under Body or under Body's first child. Body's
        // first child is used when the direct lookup fails.
        if (transform.Find("Body").Find("CollisionModel") != null)
        {
            collisionModelHierarchy = transform.Find("Body").Find("CollisionModel");
        }
        else
        {
            collisionModelHierarchy = transform.Find("Body").GetChild(0).Find("CollisionModel");
        }
        
        swh = collisionModelHierarchy.GetComponent<SmokeWhenHit>();
        
        moduleSystem = InitializeModuleSystem(collisionModelHierarchy);
        IngameHUD.Ref.PictureModuleSystem(moduleSystem, true);
        
        // Checks start after one period and repeat every 0.5 seconds. CheckMapBounds cancels them
        // itself once the helicopter is dead.
        InvokeRepeating("CheckMapBounds", BoundsCheckPeriod, BoundsCheckPeriod);
        // The backing field is already false, so this assignment raises no danger-zone event.
        IsInWarningBounds = false;
    }
    
	private float BoundsCheckPeriod = .5f; // seconds
    /// <summary>
    /// Runs by name from InvokeRepeating. Leaving the kill bounds ends the flight through
    /// KillByCollision, with no Crash event added to CombatLog. Otherwise, only the warning flag is
    /// updated.
    /// </summary>
    void CheckMapBounds()
    {
        if (dead)
        {
            CancelInvoke("CheckMapBounds");
            return;
        }

        Vector3 playerPos = transform.position;
        bool closeToKillBounds = MapBound.IsOutsideKillBounds(playerPos);
        
        if (closeToKillBounds)
        {
            KillByCollision();
            return;
        }
        
        IsInWarningBounds = MapBound.Warning.IsOutside(playerPos);
    }
    
    /// <summary>
    /// Only direct children of the collision model that carry a HelicopterModule are added. Deeper
    /// descendants are not searched.
    /// </summary>
    private HelicopterModuleSystem InitializeModuleSystem(Transform moduleHierarchyRoot)
    {
        HelicopterModuleSystem system = new HelicopterModuleSystem();
        foreach (Transform child in moduleHierarchyRoot)
        {
            if (child.GetComponent<HelicopterModule>() != null)
            {
                HelicopterModule module = child.GetComponent<HelicopterModule>();
                system.AddModule(module);
            }
        }

        // hitsMax must already hold the flight-performance health here, which is why Awake calls
        // ApplyMaxHealth before this method.
        system.Prepare(hitsMax);

        return system;
    }

    void ApplyMaxHealth(int health)
    {
        hitsMax = health;
        // Re-preparing the module system keeps its per-module limits in step with a changed max
        // health. The null check covers the call made from Awake before the system exists.
        moduleSystem?.Prepare(hitsMax);
    }

    PhotonLocalHelicopter helicopter;
    public void SetLocalHelicopter(PhotonLocalHelicopter plh)
    {
        helicopter = plh;
    }
    
    /// <summary>
    /// `hits` counts damage taken, not health left. For example, hitsMax 40 and hits 10 give 100 *
    /// 30 / 40 = 75. The value can drop below zero, since hits can exceed hitsMax on the fatal hit.
    /// </summary>
    public float HealthPercent
    {
        get
        {
            return 100 * (hitsMax - hits) / hitsMax;
        }
    }

    /// <summary>
    /// Last Time.time at which each explosion source did recorded damage. Gun hits are stored under
    /// NotSpecified.
    /// </summary>
    private Dictionary<ExplosionData.ExplosionSource, float> lastTimeDamagedBy = new Dictionary<ExplosionData.ExplosionSource, float>();

    public float GetLastTimeFrom(ExplosionData.ExplosionSource type)
    {
        float lastTime = 0;
        // TryGetValue writes 0 to lastTime when the source was never recorded, so callers see 0
        // for "never".
        lastTimeDamagedBy.TryGetValue(type, out lastTime);

        return lastTime;
    }

    private float lastTimeDamaged;
    public float LastTimeDamaged { get { return lastTimeDamaged; } }

    /// <summary>
    /// Total damage per dealer id. It is filled by RecordDamage and read by the teamkill check and
    /// by FindAssistDealer.
    /// </summary>
    Dictionary<int, float> damageDealers = new Dictionary<int, float>();
    /// <summary>
    /// Reusable buffer for particle collision events. It starts at 16 and is only ever grown, in
    /// OnParticleCollision.
    /// </summary>
    private ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];
	[SerializeField]
    private ObscuredFloat hits = .0f;
    [SerializeField]
    private ObscuredFloat hitsMax = 40;
    private float _repairRate = 2.5f;

    /// <summary>
    /// Each tick removes one seventeenth of max health from the damage counter, clamped at zero.
    /// For example, with hitsMax 40, one tick removes about 2.35, so about 17 ticks take a wrecked
    /// helicopter to full health.
    /// </summary>
    public void RepairTick()
    {
        _repairRate = hitsMax / 17f;
        float newHits = (float)hits - _repairRate * 1f;
        hits = newHits < 0 ? 0 : newHits;
        // Range(0,1) > .25 passes about three times in four, so most ticks also repair one random
        // module and redraw it on the HUD.
        if (UnityEngine.Random.Range(0f, 1f) > .25f)
        {
            moduleSystem.FixRandomModule();
            IngameHUD.Ref.PictureModuleSystem(moduleSystem, false);
        }
        IngameHUD.Ref.SetHealthPercent(HealthPercent);
    }

    public HelicopterModuleSystem ModuleSystem { get { return moduleSystem; } }

    /// <summary>
    /// Adds the amount to this dealer's running total and stamps the time for the explosion's
    /// source. It returns the total as it was before this hit, which lets the caller detect the hit
    /// that crosses a threshold.
    /// </summary>
    private float RecordDamage(float amount, int dealerId, bool shotFromGround = false, ExplosionData explosionData = null)
    {
        float accumulated = 0f;
        if (damageDealers.ContainsKey(dealerId))
        {
            accumulated = damageDealers[dealerId];
            damageDealers[dealerId] += amount;
        }
        else
        {
            damageDealers.Add(dealerId, amount);
        }

        ExplosionData.ExplosionSource source = explosionData == null ? ExplosionData.ExplosionSource.NotSpecified : explosionData.Source;

        if (lastTimeDamagedBy.ContainsKey(source))
        {
            lastTimeDamagedBy[source] = Time.time;
        }
        else
        {
            lastTimeDamagedBy.Add(source, Time.time);
        }
        lastTimeDamaged = Time.time;
        // Returns 0 for a dealer seen for the first time, because accumulated stays 0.
        return accumulated;
    }

    //if there are big damage dealers that are not mainDealer, and damage they did is bigger than half of max Health,
    //then get id of such minor damage dealers.
    //Note we want to count an assist if a dealer dealt to overall of more than 50% of helicopter's max health
    //that is why it is preferable to deal MORE damage with assist  
    private int FindAssistDealer(int mainDealer)
    {
        int actualDealer = 0;
        float maxAssist = 0;
        foreach (int KEY in damageDealers.Keys)
        {
            float curAssist = 0;
            // Skips the killer and id 0. Only a dealer whose total exceeds half of max health can
            // qualify, and the largest such total wins. For example, with hitsMax 40 and totals
            // {3:40, 5:25, 7:30} for killer 3, the result is 7. With no qualifying dealer, the
            // result is 0.
            if (mainDealer != KEY && KEY != 0)
            {
                if ((curAssist = damageDealers[KEY]) > (hitsMax * .5f) && curAssist > maxAssist)
                {
                    actualDealer = KEY;
                    maxAssist = curAssist;
                }
            }
        }

        return actualDealer;
    }

    /// <summary>
    /// Gun hits carry no explosion data and count as bullets. Explosions count as bullets when
    /// their ArmorPenetration is 30 or less.
    /// </summary>
    public static bool IsBulletCalibre(ExplosionData explosionData)
    {
        return explosionData == null || explosionData.ArmorPenetration <= 30f;
    }

    /// <summary>
    /// Carries one hit into TakeDamage. It is a struct, so the copy passed there is independent of
    /// the cached field that was filled.
    /// </summary>
    private struct DamageStruct
    {
        public float amount;
        public int dealerId;
        public Vector3 damageIntersection;
        public int colliderId;
        public bool shotFromGround;
        public bool isDoorGunner;
        public ExplosionData explosionData;
    }

    public void TakeDamageFromGun(float amount, Vector3 damageIntersection, int colliderId, int shooterObjectId, bool shooterIsDealer)
    {
        _lastGunDamagePackage.amount = amount;

        // With shooterIsDealer, the id is the owner, and the gun id is looked up from it.
        // Otherwise, the id is the gun, and its owner becomes the dealer. Either way, the
        // ground-turret and door-gunner checks below receive a gun id.
        if(shooterIsDealer)
        {
            _lastGunDamagePackage.dealerId = shooterObjectId;
            shooterObjectId = WeaponRegistry.GetGunIdByOwner(shooterObjectId);
        }
        else
        {
            _lastGunDamagePackage.dealerId = WeaponRegistry.GetGunOwnerId(shooterObjectId);
        }

        _lastGunDamagePackage.damageIntersection = damageIntersection;
        _lastGunDamagePackage.colliderId = colliderId;
        _lastGunDamagePackage.shotFromGround = WeaponRegistry.IsGroundTurret(shooterObjectId);
        _lastGunDamagePackage.isDoorGunner = WeaponRegistry.IsDoorGunner(shooterObjectId);
        _lastGunDamagePackage.explosionData = null;

        TakeDamage(_lastGunDamagePackage);
    }

    /// <summary>
    /// The blast's owner, hit point, collider and flags all come from ExplosionData, and the data
    /// is kept so TakeDamage can apply explosive rules.
    /// </summary>
    private void TakeDamageFromBlast(float amount, ExplosionData data)
    {
        _lastBlastDamage.amount = amount;

        _lastBlastDamage.dealerId = data.OwnerID;

        _lastBlastDamage.damageIntersection = data.Position;
        _lastBlastDamage.colliderId = data.ColliderInstanceID;
        _lastBlastDamage.shotFromGround = data.ShotFromGround;
        _lastBlastDamage.isDoorGunner = data.IsDoorGunner;
        _lastBlastDamage.explosionData = data;

        TakeDamage(_lastBlastDamage);
    }
		
    /// <summary>
    /// Applies a hit while alive: it scales by difficulty, damages modules, adds health damage by
    /// calibre rules, smokes, checks teamkill, and on death logs and classifies the kill.
    /// OnTakeDamage still fires afterwards, even when already dead, for any positive amount.
    /// </summary>
    private void TakeDamage(DamageStruct damageInfo)
    {
        float amount = damageInfo.amount;
        int dealerId = damageInfo.dealerId;
        Vector3 damageIntersection = damageInfo.damageIntersection;
        int colliderId = damageInfo.colliderId;
        bool shotFromGround = damageInfo.shotFromGround;
        bool isDoorGunner = damageInfo.isDoorGunner;
        ExplosionData explosion = damageInfo.explosionData;

        if (!dead)
        {
            // Only historic mode scales damage. The difficulty must be a key of
            // HistoricDamageCoef, or the indexer throws.
            float difficultyCoef = PlayerData.IsHistoric ? HistoricDamageCoef[PlayerData.HistoricSettings.Difficulty] : 1f;
            // Amounts of 1 or less are never scaled. For example, 10 at difficulty 1 becomes 3,
            // while 0.8 stays 0.8.
            if (amount > 1f)
            {
                amount *= difficultyCoef;
            }

            float prevHealth = HealthPercent;
            // Returns whether a module took the hit. That decides which health-damage rule below
            // applies and whether a destroyed module can kill.
            bool moduleWasDamaged = moduleSystem.ReceiveDamage(amount, colliderId, damageIntersection, explosion);
            if (moduleWasDamaged)
            {
                IngameHUD.Ref.PictureModuleSystem(moduleSystem, false);
            }

            // When a module absorbs a bullet-calibre hit, no health damage is added. Explosive
            // hits still add DamagePercent of max health, or half the amount if no percent is set.
            if (moduleWasDamaged)
            {
                if (!IsBulletCalibre(explosion))
                {
                    //extra health damage for explosive hits
                    if (explosion != null && explosion.DamagePercent > 0f)
                    {
                        float points = hitsMax * explosion.DamagePercent / 100f;
                        hits += points;
                    }
                    else
                    {
                        hits += amount / 2;
                    }
                }
            }
            else
            {
                // Without module damage, bullets add their full amount. Explosives add
                // DamagePercent of max health, or 65% of the amount otherwise. For example, a
                // 20-point blast with no percent adds 13. A 25% blast on hitsMax 40 adds 10.
                if (IsBulletCalibre(explosion))
                {
                    hits += amount;
                }
                else if (explosion != null && explosion.DamagePercent > 0f)
                {
                    float points = hitsMax * explosion.DamagePercent / 100f;
                    hits += points;
                }
                else
                {
                    hits += amount * .65f;
                }
            }

            //Send damage indicator if the shot came not from a ground turret
            if (PhotonStarter.Ref != null)
            {
                if (!shotFromGround)
                    PhotonStarter.Ref.SendShotInfoToActor(dealerId);
            }

            if (swh != null)
            {
                int sMask = 0;
                // Collider id 0 means no specific collider, so smoke is applied to the whole
                // model. The smoke scale is this hit as a percentage of max health.
                if (colliderId == 0)
                {
                    sMask = swh.HitWith(100 * (amount / hitsMax));
                }
                else
                {
                    sMask = swh.ColliderHitWith(colliderId, 100 * (amount / hitsMax));
                }

                if (PhotonStarter.Ref != null)
                    PhotonStarter.Ref.SendSmoking(sMask, Mathf.CeilToInt(100 * (amount / hitsMax)));
            }

            // damageDealers and lastTimeDamagedBy are only updated here, for friendly dealers with
            // a positive id whose shot did not come from the ground.
            if (PhotonStarter.Ref != null && dealerId > 0 && PhotonStarter.Ref.IsFriendly(dealerId) && !shotFromGround)
            {
                float previousTotal = RecordDamage(amount, dealerId, shotFromGround, explosion);

                // A teamkill strike is raised on the hit that pushes the dealer's total past half
                // of max health. For example, with hitsMax 40, a previous total of 15 plus 10
                // gives 25, which is above 20, so a strike is raised. A later hit from 25 to 30
                // raises none.
                if (previousTotal <= hitsMax / 2 && damageDealers[dealerId] > hitsMax / 2)
                    PhotonStarter.Ref.StrikeTeamkill(dealerId);
            }

            bool isDeadByHits = hits >= hitsMax;
            // A destroyed module kills only when this same hit damaged a module.
            bool isDeadByModuleDestruction = moduleWasDamaged && moduleSystem.HasDestroyedModules();
            if (isDeadByHits || isDeadByModuleDestruction)
            {
                Debug.LogFormat("Damage resulted in death, isDeadByHits = {0} isDeadByModuleDestruction = {1}", isDeadByHits, isDeadByModuleDestruction);

                if (GameSettings.DebugModeBool)
                    Debug.Log(transform.name + " DEAD DEAD DEAD by damage from " + dealerId);

                // Setting dead blocks every later damage path, stops the bounds check and
                // FixedUpdate work, and switches ProcessCollision to its after-death branch.
                dead = true;

                // The dictionary key exists here because the same friendly, non-ground conditions
                // made RecordDamage run above. Here, a total over half of max health is enough to
                // raise a strike at death.
                if (PhotonStarter.Ref != null && dealerId > 0 && PhotonStarter.Ref.IsFriendly(dealerId) && !shotFromGround && damageDealers[dealerId] > hitsMax / 2)
                    PhotonStarter.Ref.StrikeTeamkill(dealerId);

                if (explosion != null)
                {
                    //sniping with ATGM
                    if (prevHealth > 80f && explosion.Source == ExplosionData.ExplosionSource.ATGM)
                    {
                        // Counts as a snipe only if health was above 80% before this hit and the
                        // forward speed is over 15.
                        if (modelBeh.GetLastPosition().GetForwardSpeed() > 15f)
                        {
                            CombatLog.AddEvent(new CombatLog.SnipedByATGM(explosion.OwnerID));
                        }
                    }
                    //frag by Manpad
                    if (explosion.Source == ExplosionData.ExplosionSource.ManpadMissile)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByManpad(explosion.OwnerID));
                    }

                    //frag by rpg-7
                    if (shotFromGround && explosion.Source == ExplosionData.ExplosionSource.Rocket)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByRPG(explosion.OwnerID));
                    }
                    
                    if(isDoorGunner)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(explosion.OwnerID));
                    }
                }
                else
                {
                    if (dealerId != 0)
                    {
                        //frag by AA gun
                        if (shotFromGround)
                        {
                            CombatLog.AddEvent(new CombatLog.FraggedByAA(dealerId));	
                        }
                    }
                    
                    if(isDoorGunner)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(dealerId));
                    }
                }

                // Only gun kills, air-fired missiles, ATGMs, rockets and mortars change the type
                // from NonEssential.
                CombatLog.ShotdownType shotdownType = CombatLog.ShotdownType.NonEssential;
     
                if (explosion != null)
                {
                    // Ground-fired explosions other than mortars keep NonEssential. Missile,
                    // Rocket and explosive-round sources map to the MANPAD, RPG and
                    // heavy-ground-fire reasons. Other ground sources leave LastKillReason
                    // unchanged.
                    if (explosion.ShotFromGround && explosion.Source != ExplosionData.ExplosionSource.Mortar)
                    {
                        shotdownType = CombatLog.ShotdownType.NonEssential;

                        if (explosion.Source == ExplosionData.ExplosionSource.Missile)
                        {
                            LastKillReason = KR_MANPAD;
                        }
                        else if (explosion.Source == ExplosionData.ExplosionSource.Rocket)
                        {
                            LastKillReason = KR_RPG;
                        }
                        else if (explosion.Source == ExplosionData.ExplosionSource.ExplosiveRound || explosion.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
                        {
                            LastKillReason = KR_HEAVY_GROUND_FIRE;
                        }
                    }
                    else if (explosion.Source == ExplosionData.ExplosionSource.Missile)
                    {
                        shotdownType = CombatLog.ShotdownType.MissileOrAtgm;
                        LastKillReason = KR_MISSILE;
                    }
                    else if (explosion.Source == ExplosionData.ExplosionSource.ATGM)
                    {
                        shotdownType = CombatLog.ShotdownType.MissileOrAtgm;
                        LastKillReason = KR_ATGM;
                    }
                    else if (explosion.Source == ExplosionData.ExplosionSource.Rocket)
                    {
                        shotdownType = CombatLog.ShotdownType.Rocket;
                        LastKillReason = KR_ROCKET;
                    }
                    else if (explosion.Source == ExplosionData.ExplosionSource.Mortar)
                    {
                        shotdownType = CombatLog.ShotdownType.Rocket;
                        // The mortar's supplier gets credit only when it is not the dealer and is
                        // not friendly to the local player.
                        if (dealerId != explosion.SupplierID && PhotonStarter.Ref != null && !PhotonStarter.Ref.IsFriendly(explosion.SupplierID))
                        {
                            CombatLog.AddEvent(new CombatLog.MortarFragSupply(explosion.SupplierID));
                        }
                        LastKillReason = KR_MORTAR;
                    }
                    else if (explosion.Source == ExplosionData.ExplosionSource.ExplosiveRound || explosion.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
                    {
                        shotdownType = CombatLog.ShotdownType.Guns;
                        if (isDoorGunner)
                        {
                            LastKillReason = KR_DOORGUNNERS;
                        }
                        else
                        {
                            LastKillReason = KR_HEAVY_GUN;
                        }
                    }
                }
                else
                {
                    shotdownType = CombatLog.ShotdownType.Guns;
                    if (shotFromGround)
                    {
                        LastKillReason = KR_GROUND_FIRE;
                    }
                    else if (isDoorGunner)
                    {
                        LastKillReason = KR_DOORGUNNERS;
                    }
                    else
                    {
                        LastKillReason = KR_GUN;
                    }
                }
                
                KillerData killData = new KillerData { KillerID = dealerId, ShotFromGround = shotFromGround, DoorGunner = isDoorGunner };
                // RequireReceiver makes Unity log an error if no component on this object handles
                // Killer. Dead is broadcast to the whole hierarchy, with no receiver required.
                gameObject.SendMessage("Killer", killData, SendMessageOptions.RequireReceiver);
                BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);

                CombatLog.AddEvent(new CombatLog.Shotdown(dealerId, shotdownType));

                // The assist is searched after the kill is logged, and the killer's own id is
                // excluded both in FindAssistDealer and here.
                int assistDealer = FindAssistDealer(dealerId);
                if (assistDealer > 0 && assistDealer != dealerId)
                {
                    CombatLog.AddEvent(new CombatLog.ShotdownAssist(assistDealer));
                }
            }
        }
      
        // `amount` here is the scaled value when alive. The second argument is the health left,
        // hitsMax minus hits, floored at zero.
        if (0f < amount)
        {
            float healthRemoved = (float)hits < (float)hitsMax ? (float)hitsMax - (float)hits : 0f;
            OnTakeDamage(amount, healthRemoved, (float)hitsMax);
        }
    }

    private float nextLandingModuleCollisionTime = 0.0F;
    private float nextNonLandingModuleCollisionTime = 0.0F;

    /// <summary>
    /// Historic difficulty multipliers, used by TakeDamage. Levels 1 and 2 cut damage to 30% and
    /// 70%, and levels 3 and 4 leave it unchanged.
    /// </summary>
    private static Dictionary<int, float> HistoricDamageCoef = new Dictionary<int, float>
    {
        { 1, 0.3f },
        { 2, 0.7f },
        { 3, 1f },
        { 4, 1f }
    };

    /// <summary>
    /// Cached packages, rewritten field by field on every hit before being passed by value to
    /// TakeDamage.
    /// </summary>
    private DamageStruct _lastGunDamagePackage;
    private DamageStruct _lastBlastDamage;

    /// <summary>
    /// Entry point for a gun hit computed elsewhere. It exits inside the own team's base immunity,
    /// plays the hit sound, flags the HUD side, and applies damage with the shooter id treated as
    /// the owner.
    /// </summary>
    public void DamageRequestedFromRemote(float caliber, Vector3 origin, float amount, Vector3 damageIntersection, int colliderId, int shooterObjectId)
    {
        if (BaseHelipad.IsInsideBaseImmunity(PlayerData.CurrentTeam, transform.position)) return;
        
        if (soundWhenHit != null)
        {
            soundWhenHit.PlayByCaliber(in caliber);
        }
        
        Vector3 playerFlatVector = origin - Camera.main.transform.position;
        // The side mark is true when the origin is angularly closer to the camera's left than to
        // its right.
        bool sideMark = Vector3.Angle(Camera.main.transform.right, playerFlatVector) > Vector3.Angle(-Camera.main.transform.right, playerFlatVector);
        
        IngameHUD.Ref.ShowDamage(sideMark);

        TakeDamageFromGun(amount, damageIntersection, colliderId, shooterObjectId, true);
		IngameHUD.Ref.SetHealthPercent(HealthPercent);

        // The chatter roll runs only if this hit did not kill. Random > .8 gives about a 20%
        // chance.
        if (dead)
            return;

        if (UnityEngine.Random.Range(0f, 1f) > .8f)
        {
            RadioChatterSystem.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_SMALL_ARMS);
        }
    }

    /// <summary>
    /// Ignores particles from any helicopter, then does the dead and base-immunity checks. Only the
    /// first collision event supplies the hit point and collider, and damage comes from the
    /// particle object's name.
    /// </summary>
    private void OnParticleCollision(GameObject other) 
	{
		if(other.GetComponentInParent<PhotonHelicopterBase>() != null)
		{
			Debug.Log("helicopter damage ignored.", this);
			return;
		}

        if (dead)
        {
            return;        
        }

        if (BaseHelipad.IsInsideBaseImmunity(PlayerData.CurrentTeam, transform.position))
        {
            return;
        }

        // The buffer grows to the size the system reports, so GetCollisionEvents can fill it.
        int eventCapacity = other.GetComponent<ParticleSystem>().GetSafeCollisionEventSize();
        if(collisionEvents.Length < eventCapacity)
        {
            collisionEvents = new ParticleCollisionEvent[eventCapacity];
        }

        // No events for this object means no hit is applied and no feedback is shown.
        if(other.GetComponent<ParticleSystem>().GetCollisionEvents(this.gameObject, collisionEvents) <= 0)
        {
            return;
        }

        if (soundWhenHit != null)
        {
            float caliber = WeaponDamage.GetCaliber(other.name);
            soundWhenHit.PlayByCaliber(in caliber);
        }

        Vector3 playerFlatVector = other.transform.position - Camera.main.transform.position;
        bool sideMark = Vector3.Angle(Camera.main.transform.right, playerFlatVector) > Vector3.Angle(-Camera.main.transform.right, playerFlatVector);

        IngameHUD.Ref.ShowDamage(sideMark);
        
        BattlefieldNotificationCenter.OnPlayerWasDamaged(other.transform);

        var damage = WeaponDamage.GetDamage(other.name);

        // Zero-damage particles stop here, after the sound, HUD flash and battlefield notification
        // have already fired.
        if(Math.Abs(damage) < float.Epsilon)
        {
            return;
        }

        // The particle system's instance id is passed as a gun id (shooterIsDealer false), so its
        // owner becomes the dealer.
        TakeDamageFromGun(damage, collisionEvents[0].intersection, collisionEvents[0].colliderComponent.GetInstanceID(), other.GetInstanceID(), false);
		IngameHUD.Ref.SetHealthPercent(HealthPercent);

        if (dead)
            return;

        if (UnityEngine.Random.Range(0f, 1f) > .8f)
        {
            RadioChatterSystem.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType .HELO_SMALL_ARMS);
        }
    }

    /// <summary>
    /// Applies a blast from ExplosionData unless the helicopter is dead or inside base immunity,
    /// then updates HUD health.
    /// </summary>
    private void MissileBlastDamage(ExplosionData data)
    {
        if (dead)
            return;

        if(BaseHelipad.IsInsideBaseImmunity(PlayerData.CurrentTeam, transform.position))
        {
            return;
        }
        
        // Non-direct hits flash both HUD sides, because a blast has no single side.
        if (data.Source != ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
        {
            IngameHUD.Ref.ShowDamage(false);
            IngameHUD.Ref.ShowDamage(true);
        }

        if (data.Source == ExplosionData.ExplosionSource.ExplosiveRound && soundWhenHit != null)
        {
            soundWhenHit.PlayByCaliber(in data.ArmorPenetration);
        }

        TakeDamageFromBlast(data.Damage, data);
        IngameHUD.Ref.SetHealthPercent(HealthPercent);

        if (dead)
            return;

        // Heavy-hit chatter plays when the blast damage exceeds a quarter of max health. For
        // example, with hitsMax 40, it needs more than 10.
        if (data.Damage > 0f && data.Damage > .25f * hitsMax)
        {
            RadioChatterSystem.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_HEAVY_HIT);
        }
    }

    float minimalDamageIgnoreInterval = 0.2F;

    /// <summary>
    /// Collision damage values are fractions of max health, added to hits as damage * hitsMax.
    /// Velocities are speeds, used to cap the scaling.
    /// </summary>
    float landingModuleDamageVelocity = 35.0F;
    float landingMaximumDamage = 0.15F;
    float landingMinimumDamage = 0.07F;
    float nonLandingFullDamageVelocity = 30.0F;
    float groundMinimalDamage = 0.02F;
    float groundLandedMinimalDamage = 0.3F;
    float groundMaximumDamage = 0.8F;
    float objectFullDamageVelocity = 30.0F;
    float objectMinimalDamage = 0.4F;
    float objectMaximumDamage = 1.5F;
    
    private bool firstHitWhenDead = false;
    private bool firstHitWater = false;
    /// <summary>
    /// OnCollisionStay treats a negative checkCollisionStayAfter as "not armed". OnCollisionExit
    /// sets it back to -1.
    /// </summary>
    float collisionCheckTimeout = .5f;
    float checkCollisionStayAfter = -1;
    private bool dead;
    private SmokeWhenHit swh;
    private EnhancedSoundWhenHit soundWhenHit;
    private Transform collisionModelHierarchy;
    private ModelBehaviour modelBeh;
    private HelicopterModuleSystem moduleSystem;

    int touchesToLand = 2;
    /// <summary>
    /// Landing modules mapped to whether they currently touch something. They are registered by
    /// RegisterLandingModule and flipped by LandingTouched and LandingLeft.
    /// </summary>
    Dictionary<LandingModuleBehaviour, bool> landingModules = new Dictionary<LandingModuleBehaviour, bool>();
    /// <summary>
    /// Colliders whose contacts are treated as landing-gear contacts in ProcessCollision.
    /// </summary>
    List<Collider> landingColliders = new List<Collider>();

    int collisionCount = 0;

    /// <summary>
    /// Contacts from colliders named with the PTUR_ prefix and Ammo-layer contacts inside the base
    /// immunity zone are dropped before any damage processing.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.name.StartsWith("PTUR_"))
        {
            //data base's console turret desn't need any collision processing
            return;
        }
      // Ammo-layer contacts are ignored while inside the own team's base immunity zone.
      if (collision.gameObject.layer == UnityConstants.Layers.Ammo && helicopter != null && BaseHelipad.IsInsideBaseImmunity(helicopter.GetTeam(), helicopter.GetCenterPosition()))
      {
          return;
      }
		ProcessCollision(collision);
    }

    /// <summary>
    /// Depth-first, so every descendant gets the layer, not just direct children.
    /// </summary>
    private void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    float nextRandomTime = 0;
    /// <summary>
    /// Repeats the landing check each physics step, because LandingTouched may fire before
    /// InLandingCondition becomes true. Obscured values are re-keyed at a random 0.3 to 1.3 second
    /// interval.
    /// </summary>
    private void FixedUpdate()
    {
        if (!dead)
        {
            if (!lastLandingStatus)
            {
                int activeModules = 0;
                foreach (bool moduleActive in landingModules.Values)
                {
                    if (moduleActive)
                        activeModules++;
                }

                // Landing needs at least touchesToLand touching modules, the relanding timeout
                // passed, and the model reporting a landing condition.
                if (activeModules >= touchesToLand && Time.time > relandingTimeout && modelBeh.InLandingCondition())
                {
                    if (GameSettings.DebugModeBool)
                        Debug.Log("ALL LANDING TOUCHDOWN on check, LandingStarted, landing touches : " + activeModules);

                    SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
                    lastLandingStatus = true;
                }
            }
            
            if(Time.time > nextRandomTime)
            {
                hits.RandomizeCryptoKey();
                hitsMax.RandomizeCryptoKey();
                nextRandomTime = Time.time + UnityEngine.Random.Range(.3f, 1.3f);
            }
        }
    }

    /// <summary>
    /// Turns a contact into health damage while alive. While dead, it only announces the first
    /// water or ground impact.
    /// </summary>
    private void ProcessCollision(Collision collision)
    {
        int collLayer = collision.gameObject.layer;

        // GhostHelicopter-layer contacts are ignored both alive and dead.
        if (collLayer == UnityConstants.Layers.GhostHelicopter)
        {
            Debug.Log("pricess is in another castle");
            return;
        }

        if (!dead)
        {
            //collision logic
            if (!PhotonLauncher.IsWater(collLayer))
            {
                Vector3 playerLocalMovement = new Vector3(modelBeh.GetLastPosition().strafeSpeed, modelBeh.GetLastPosition().verticalSpeed, 0)
                                                                    + transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement);

                // The harder of the impact speed and the helicopter's own local speed drives
                // damage, so even a glancing contact while moving fast is punished.
                float velocity = Mathf.Max(collision.relativeVelocity.magnitude, playerLocalMovement.magnitude);
                float damage = 0f;
                bool passDamage = false;

                if (LayerMaskExtensions.Contains(Helper.GroundLayers, collLayer))
                {
                    bool ignoreCollision = false;
                    // True only if every contact involves a landing collider. The first contact
                    // without one sets false and stops the loop. With no contacts at all, it stays
                    // false, and the contact is treated as hull-to-ground.
                    foreach (ContactPoint point in collision.contacts)
                    {
                        if (landingColliders.Contains(point.thisCollider) || landingColliders.Contains(point.otherCollider))
                        {
                            ignoreCollision = true;
                        }
                        else
                        {
                            ignoreCollision = false;
                            break;
                        }
                    }

                    if (ignoreCollision)
                    {
                        // Landing-gear contacts are rate-limited to one every 0.2 seconds. Landed
                        // or landing-condition contacts deal nothing. Above 35 speed they deal
                        // 0.15, above 17.5 they deal 0.07, and otherwise they deal nothing.
                        if (Time.time > nextLandingModuleCollisionTime)
                        {
                            passDamage = true;
                            nextLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;

                            if (modelBeh.GetLastPosition().landing)
                            {
                                damage = 0f; //i.e. landed
                            }
                            else if (modelBeh.InLandingCondition())
                            {
                                damage = 0f;
                            }
                            else if (playerLocalMovement.magnitude > landingModuleDamageVelocity)
                            {
                                damage = landingMaximumDamage;
                            }
                            else if (playerLocalMovement.magnitude > landingModuleDamageVelocity / 2)
                            {
                                damage = landingMinimumDamage;
                            }
                            else
                            {
                                damage = 0f;
                            }
                        }
                    }
                    else if (Time.time > nextNonLandingModuleCollisionTime)
                    {
                        passDamage = true;
                        nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;

                        // Hull-to-ground damage scales with speed capped at 30. While landed it is
                        // 0.3 plus up to 0.3 more. In flight it is 0.02 plus up to 0.8 more. For
                        // example, at speed 15 in flight, the result is 0.42, which is 16.8 hits
                        // on hitsMax 40.
                        if (modelBeh.GetLastPosition().landing)
                        {
                            damage = groundLandedMinimalDamage + groundLandedMinimalDamage * Mathf.Min(velocity, nonLandingFullDamageVelocity) / nonLandingFullDamageVelocity;
                        }
                        else
                        {
                            damage = groundMinimalDamage + groundMaximumDamage * Mathf.Min(velocity, nonLandingFullDamageVelocity) / nonLandingFullDamageVelocity;
                        }
                    }
                }
                else if (collLayer != UnityConstants.Layers.Airborne && Time.time > nextNonLandingModuleCollisionTime)
                {
                    // Other non-Airborne layers deal 0.4 plus up to 1.5 by speed. From speed 12,
                    // this reaches 1.0, a full max health.
                    passDamage = true;
                    nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;
                    damage = objectMinimalDamage + objectMaximumDamage * Mathf.Min(velocity, objectFullDamageVelocity) / objectFullDamageVelocity;
                }

                // OnCollisionDamage receives the fraction, even when it is 0. hits gets the
                // fraction times max health.
                if (passDamage)
                {
                    OnCollisionDamage(damage);
                    hits += damage * hitsMax;
                }
            }
            else
            {
                //water kil
                hits += hitsMax;
            }

            // Water contact has already added a full max health to hits here, so the check below
            // always kills.
            IngameHUD.Ref.SetHealthPercent(HealthPercent);

            // Collision deaths log a Crash and go through KillByCollision, so no kill
            // classification or assist search happens.
            if (hits >= hitsMax)
            {
                if (GameSettings.DebugModeBool)
                    Debug.Log("HitDetector.ProcessCollision resulted in death, last collision with = " + collision.gameObject.name, collision.collider);

                CombatLog.AddEvent(new CombatLog.Crash());
                KillByCollision();
                return;
            }
        }
        else
        {
            //after death

            if (GameSettings.DebugModeBool)
                Debug.Log("collision with " + collision.gameObject.name + " layer " + collLayer);
            // A first water hit moves the whole hierarchy to the DeadHelicopter layer and also
            // marks the ground hit as done, so FirstHitGround never follows it. A ground hit first
            // still allows one later FirstHitWater.
            if (PhotonLauncher.IsWater(collLayer))
            {
                if (!firstHitWater)
                {
                    firstHitWater = true;
                    firstHitWhenDead = true;
                    SetLayerRecursively(gameObject, UnityConstants.Layers.DeadHelicopter);
                    if (GameSettings.DebugModeBool)
                        Debug.Log("First hit water!");
                    BroadcastMessage("FirstHitWater", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                if (!firstHitWhenDead)
                {
                    firstHitWhenDead = true;
                    if (GameSettings.DebugModeBool)
                        Debug.Log("First hit ground!");
                    BroadcastMessage("FirstHitGround", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Shared by crashes and the map-bound kill. The killer id is -2, with no ground or door-gunner
    /// flags.
    /// </summary>
    private void KillByCollision()
    {
        collisionCount = 2;
        if (GameSettings.DebugModeBool)
        {
            Debug.Log(transform.name + " DEAD DEAD DEAD by collision");
        }

        dead = true;

        KillerData killData = new KillerData { KillerID = -2 };
        gameObject.SendMessage("Killer", killData, SendMessageOptions.RequireReceiver);
        BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// The first stay arms a 0.5-second timer. After that, the ongoing contact is reprocessed once
    /// per timeout while it lasts.
    /// </summary>
    private void OnCollisionStay(Collision collisionInfo)
    {
        if (!dead)
        {
            if (checkCollisionStayAfter > 0)
            {
                if (Time.time > checkCollisionStayAfter)
                {
                    ProcessCollision(collisionInfo);
                    checkCollisionStayAfter = Time.time + collisionCheckTimeout;
                }
            }
            else
            {
                checkCollisionStayAfter = Time.time + collisionCheckTimeout;
            }
        }
    }

    /// <summary>
    /// Any exiting contact disarms the stay timer, even if other contacts remain.
    /// </summary>
    private void OnCollisionExit(Collision collisionInfo)
    {
        checkCollisionStayAfter = -1;
    }

    /// <summary>
    /// Set once landing starts, and cleared by LandingLeft or TakeoffStarted. It stops
    /// LandingStarted from repeating while landed.
    /// </summary>
    private bool lastLandingStatus;
    /// <summary>
    /// Time before which landing cannot start again, set from TakeoffStarted's argument.
    /// </summary>
    private float relandingTimeout;

    /// <summary>
    /// No caller in this class. As a private method, it can be reached by name through Unity's
    /// SendMessage. It marks the module as touching and raises LandingStarted under the same
    /// conditions FixedUpdate checks.
    /// </summary>
    private void LandingTouched(LandingModuleBehaviour lmb)
    {
        if (!dead)
        {
            landingModules[lmb] = true;
            int activeModules = 0;
            foreach (bool moduleActive in landingModules.Values)
            {
                if (moduleActive)
                    activeModules++;
            }

            if (activeModules >= touchesToLand && !lastLandingStatus && Time.time > relandingTimeout && modelBeh.InLandingCondition())
            {
                if (GameSettings.DebugModeBool)
                    Debug.Log("ALL LANDING TOUCHDOWN LandingStarted, landing touches : " + activeModules);

                SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
                lastLandingStatus = true;
            }
        }
    }
    /// <summary>
    /// Any single module lifting off clears the landed state, so landing must be detected again.
    /// </summary>
    private void LandingLeft(LandingModuleBehaviour lmb)
    {
        landingModules[lmb] = false;
        lastLandingStatus = false;
    }

    /// <summary>
    /// For example, an argument of 3 blocks a new LandingStarted for 3 seconds from now.
    /// </summary>
    private void TakeoffStarted(float notRelandIn)
    {
        relandingTimeout = Time.time + notRelandIn;
        lastLandingStatus = false;
    }

    /// <summary>
    /// Registering twice keeps one entry and resets it to not touching.
    /// </summary>
    private void RegisterLandingModule(LandingModuleBehaviour lmb)
    {
        if (!landingModules.ContainsKey(lmb))
        {
            landingModules.Add(lmb, false);
        }
        else
        {
            landingModules[lmb] = false;
        }
    }

    /// <summary>
    /// Added without a duplicate check. Duplicates do not change the Contains test in
    /// ProcessCollision.
    /// </summary>
    private void RegisterLandingBaseCollider(Collider col)
    {
        landingColliders.Add(col);
    }
}
