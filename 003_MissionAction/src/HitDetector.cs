/*
 * Tracks damage to the local helicopter and decides when and how it dies. Gun particle hits and
 * blast messages each fill a reused DamageStruct and go through TakeDamage. TakeDamage applies
 * module and armor results, scales health loss, records per-dealer totals, reports teamkills and,
 * on death, sends Killer and Dead messages and combat log events. Physical contacts go through
 * ProcessCollision, which scales damage by speed and landing state, while landing-module touches
 * are counted to send LandingStarted. The dead flag, set once, gates almost every path, and Awake
 * must run first because it builds the module system that the damage code uses.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rewired;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using UnityConstants;

public class HitDetector : MonoBehaviour
{
    /// <summary>
    /// These events are raised only by the IsInWarningBounds setter, and only when the value
    /// changes. They default to empty lambdas, so they can be invoked without a null check.
    /// </summary>
    public static Action OnDangerZoneEntered   = () => { };
    public static Action OnDangerZoneExited    = () => { };

    /// <summary>
    /// The arguments are the amount after historic scaling, the remaining health clamped at 0, and
    /// hitsMax. It is raised for every positive hit that reaches TakeDamage, including the killing
    /// one.
    /// </summary>
    public static Action<float, float, float> OnTakeDamage = (a, b, c) => { };

    /// <summary>
    /// This receives a fraction of hitsMax, not absolute hits. For example, 0.15 means 15% of max
    /// health, and it can be 0 for a soft landing-module contact.
    /// </summary>
    public static Action<float> OnCollisionDamage = a => { };

    /// <summary>
    /// TakeDamage sets this only when a hit kills. Awake resets it, and KillByCollision leaves it
    /// untouched. Some ground-fire branches also leave it unchanged.
    /// </summary>
    public static int LastKillReason = 0;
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

    private bool _IsInWarningBounds = false;
    public bool IsInWarningBounds
    {
        get
        {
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


	/// <summary>
	/// The same value is used as the initial delay and the repeat interval, in seconds, for
	/// CheckMapBounds.
	/// </summary>
	private float BoundsCheckPeriod = 0.5f;

    /// <summary>
    /// Nothing in this class ever resets this flag. Once it is true, damage, collision damage,
    /// landing detection and bounds checks stop, and ProcessCollision switches to its
    /// impact-effects branch.
    /// </summary>
    bool dead = false;

    SoundWhenHit soundWhenHit;
    Transform collisionModelHierarchy;
    ModelBehaviour modelBeh;
    HelicopterModuleSystem moduleSystem;
    SmokeWhenHit swh;
    PhotonLocalHelicopter helicopter;

    // properties
    ObscuredFloat hits = 0;
    /// <summary>
    /// hits counts accumulated damage, rising from 0, and the helicopter dies once hits reaches
    /// hitsMax. Awake replaces the hitsMax initializer with the model's flight-performance health.
    /// </summary>
    ObscuredFloat hitsMax = 40f;

    /// <summary>
    /// RepairTick overwrites this on every call, so the initializer never takes effect.
    /// </summary>
    float repairRate = 2.5f;

    float lastTimeDamaged;
    /// <summary>
    /// Gun hits carry no ExplosionData, so they are stored under default(ExplosionSource).
    /// </summary>
    Dictionary<ExplosionData.ExplosionSource, float> lastTimeDamagedBy = new Dictionary<ExplosionData.ExplosionSource, float>();
    /// <summary>
    /// This holds the running total of raw, scaled amounts per dealer id, not the health actually
    /// lost. It is never cleared, so the teamkill and assist thresholds compare lifetime totals.
    /// </summary>
    Dictionary<int, float> damageDealers = new Dictionary<int, float>();

    // historic settings: damage scale coeffs
    private static Dictionary<int, float> HistoricDamageCoef = new Dictionary<int, float>
    {
        { 1, 0.3f },
        { 2, 0.7f },
        { 3, 1f },
        { 4, 1f }
    };

    /// <summary>
    /// Health is applied before the module system exists, so ApplyMaxHealth skips Prepare here.
    /// InitializeModuleSystem then prepares the modules with the updated hitsMax.
    /// </summary>
    void Awake()
    {
        LastKillReason = KR_NO_DATA;
        soundWhenHit = transform.Find("Body").GetComponent<SoundWhenHit>();

        modelBeh = GetComponent<ModelBehaviour>();
        // The int cast truncates, so a health of 40.7 gives hitsMax 40.
        ApplyMaxHealth((int)modelBeh.GetFlightPerformance().health);

        touchesToLand = transform.Find("Body").GetComponent<LandingCenter>().touchesToLand;

        // The CollisionModel is looked up directly under Body first, then under Body's first
        // child. Later lines assume one of the two exists.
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

        // This is started by method name. The first check runs 0.5 s after Awake, then every 0.5 s
        // until CheckMapBounds cancels it on death.
        InvokeRepeating("CheckMapBounds", BoundsCheckPeriod, BoundsCheckPeriod);
        IsInWarningBounds = false;
    }

    /// <summary>
    /// Only direct children of the root are scanned. Modules nested deeper are not added.
    /// </summary>
    HelicopterModuleSystem InitializeModuleSystem(Transform moduleHierarchyRoot)
    {
        var moduleSystem = new HelicopterModuleSystem();
        foreach (Transform module in moduleHierarchyRoot)
        {
            if (module.GetComponent<HelicopterModule>() != null)
            {
                var moduleComponent = module.GetComponent<HelicopterModule>();
                moduleSystem.AddModule(moduleComponent);
            }
        }

        moduleSystem.Prepare(hitsMax);
        return moduleSystem;
    }

    /// <summary>
    /// If this is called after Awake, the modules are prepared again for the new maximum.
    /// Accumulated hits are kept.
    /// </summary>
    void ApplyMaxHealth(int health)
    {
        hitsMax = health;
        if (moduleSystem != null)
        {
            moduleSystem.Prepare(hitsMax);
        }
    }

    public void SetLocalHelicopter(PhotonLocalHelicopter plh)
    {
        helicopter = plh;
    }

	/// <summary>
	/// For example, hitsMax 40 and hits 10 give 75. hits is not capped, so this goes below 0 after
	/// overkill, such as the water case that adds a full hitsMax.
	/// </summary>
	public float HealthPercent
    {
        get { return 100f * (hitsMax - hits) / hitsMax; }
    }

    /// <summary>
    /// This returns 0 when no damage from that source was ever recorded.
    /// </summary>
    public float GetLastTimeFrom(ExplosionData.ExplosionSource type)
    {
        float ret = 0f;
        lastTimeDamagedBy.TryGetValue(type, out ret);
        return ret;
    }

    public float LastTimeDamaged
    {
        get { return lastTimeDamaged; }
    }

    /// <summary>
    /// The repair amount is hitsMax/17 times RepairCooldown. For example, hitsMax 40 with a
    /// RepairCooldown of 2 removes about 4.7 hits, floored at 0. About three calls in four also fix
    /// one random module and refresh the module HUD. There is no dead check here.
    /// </summary>
    public void RepairTick()
    {
        repairRate = hitsMax / 17f;
        float deltaHealth = repairRate * CombatHelicopters.Behaviours.Landing.EnhancedLandingBayController.RepairCooldown;
        float clockedValue = hits - deltaHealth;
        hits = (clockedValue < 0) ?  0f : clockedValue;

        if (UnityEngine.Random.Range(0f, 1f) > 0.25f)
        {
            moduleSystem.FixRandomModule();
            IngameHUD.Ref.PictureModuleSystem(moduleSystem, false);
        }
        IngameHUD.Ref.SetHealthPercent(HealthPercent);
    }

    public HelicopterModuleSystem ModuleSystem
    {
        get
        {
            return moduleSystem;
        }
    }

    /// <summary>
    /// This returns the dealer's total before this hit, so the caller can tell when the total first
    /// crosses a threshold. For example, with a prior 15 and a new 10, it returns 15 and the stored
    /// total becomes 25.
    /// </summary>
    float RecordDamage(float amount, int dealerId, bool shotFromGround = false, ExplosionData explosionData = null)
    {
        float damageBefore = 0;
        if (damageDealers.ContainsKey(dealerId))
        {
            damageBefore = damageDealers[dealerId];
            damageDealers[dealerId] += amount;
        }
        else
        {
            damageDealers.Add(dealerId, amount);
        }

        // A null explosionData is what gun hits pass, so they update the default-source timestamp.
        var source = explosionData == null ? default(ExplosionData.ExplosionSource) : explosionData.Source;
        if (lastTimeDamagedBy.ContainsKey(source))
        {
            lastTimeDamagedBy[source] = Time.time;
        }
        else
        {
            lastTimeDamagedBy.Add(source, Time.time);
        }

        lastTimeDamaged = Time.time;
        return damageBefore;
    }

    /// <summary>
    /// This picks the dealer with the largest total above half of hitsMax, skipping the killer and
    /// id 0. With hitsMax 40, a candidate needs more than 20. It returns 0 when nobody qualifies.
    /// </summary>
    int FindAssistDealer(int mainDealer)
    {
        int assistDealer = 0;
        float maxAssistDamage = 0;

        foreach (int dealerId in damageDealers.Keys)
        {
            if (mainDealer == dealerId || dealerId == 0)
            {
                continue;
            }

            float damage = damageDealers[dealerId];
            if (damage > 0.5f * hitsMax && damage > maxAssistDamage)
            {
                assistDealer = dealerId;
                maxAssistDamage = damage;
            }
        }

        return assistDealer;
    }

    /// <summary>
    /// A null explosion, meaning a gun particle hit, counts as bullet calibre, as does any
    /// penetration of 30 or less.
    /// </summary>
    public static bool IsBulletCalibre(ExplosionData explosionData)
    {
        return explosionData == null || explosionData.ArmorPenetration <= 30;
    }

    /// <summary>
    /// The shooter's owner id, ground-turret flag and door-gunner flag are resolved from the
    /// emitter's instance id through WeaponRegistry.
    /// </summary>
    void TakeDamageFromGun(float amount, Vector3 damageIntersection, int colliderId, int shooterObjectId)
    {
        lastGunDamagePackage.amount = amount;
        lastGunDamagePackage.dealerId = WeaponRegistry.GetGunOwnerId(shooterObjectId);
        lastGunDamagePackage.damageIntersection = damageIntersection;
        lastGunDamagePackage.colliderId = colliderId;
        lastGunDamagePackage.shotFromGround = WeaponRegistry.IsGroundTurret(shooterObjectId);
        lastGunDamagePackage.isDoorGunner = WeaponRegistry.IsDoorGunner(shooterObjectId);
        lastGunDamagePackage.explosionData = null;
        TakeDamage(lastGunDamagePackage);
    }

    /// <summary>
    /// data must not be null. Dealer, position, collider and flags all come from it.
    /// </summary>
    void TakeDamageFromBlast(float amount, ExplosionData data)
    {
        lastBlastDamage.amount = amount;
        lastBlastDamage.dealerId = data.OwnerID;
        lastBlastDamage.damageIntersection = data.Position;
        lastBlastDamage.colliderId = data.ColliderInstanceID;
        lastBlastDamage.shotFromGround = data.ShotFromGround;
        lastBlastDamage.isDoorGunner = data.IsDoorGunner;
        lastBlastDamage.explosionData = data;
        TakeDamage(lastBlastDamage);
    }

    /// <summary>
    /// DamageStruct is a struct, so this works on its own copy of the reused package.
    /// </summary>
    void TakeDamage(DamageStruct damageInfo)
    {
        float amount = damageInfo.amount;
        int dealerId = damageInfo.dealerId;
        Vector3 damageIntersection = damageInfo.damageIntersection;
        int colliderId = damageInfo.colliderId;
        bool shotFromGround = damageInfo.shotFromGround;
        bool isDoorGunner = damageInfo.isDoorGunner;
        ExplosionData explosionData = damageInfo.explosionData;

        if (!dead)
        {
            // PlayerData.HistoricSettings.Difficulty must be a key of HistoricDamageCoef, or the
            // indexer throws. For example, at difficulty 1 a hit of 10 becomes 3. Amounts of 1 or
            // less are never scaled.
            float historicDamageScaleCoefficient = PlayerData.IsHistoric ? HistoricDamageCoef[PlayerData.HistoricSettings.Difficulty] : 1f;
            if (amount > 1f) amount *= historicDamageScaleCoefficient;
            
            // This captures health before the hit, for the ATGM combat-log check further down.
            float healthBefore = HealthPercent;

            // When this returns true, the module HUD is redrawn and the other health rule below
            // applies. In that case, destroyed modules alone can also cause death.
            bool plowedThroughArmor = moduleSystem.ReceiveDamage(amount, colliderId, damageIntersection, explosionData);
            if (plowedThroughArmor)
            {
                IngameHUD.Ref.PictureModuleSystem(moduleSystem, false);
            }

            // With hitsMax 40: when ReceiveDamage returns true, a bullet costs nothing, a
            // DamagePercent of 25 costs 10, and a 20-point blast costs 10. When it returns false,
            // a bullet costs its full amount, DamagePercent still costs 10, and a 20-point blast
            // costs 13.
            if (plowedThroughArmor)
            {
                if (HitDetector.IsBulletCalibre(explosionData))
                {
                    // do not inflict any health damage
                }
                else if (explosionData?.DamagePercent > 0f)
                {
                    float healthDamage = (float)hitsMax * explosionData.DamagePercent / 100f;
                    hits = (ObscuredFloat)((float)hits + healthDamage);
                }
                else
                {
                    // halving health damage in this case, since this is kind of method for plowing through armour
                    hits = (ObscuredFloat)((float)hits + (amount / 2f));
                }
            }
            else
            {
                if (HitDetector.IsBulletCalibre(explosionData))
                {
                    hits = (ObscuredFloat)((float)hits + amount);
                }
                else if (explosionData?.DamagePercent > 0f)
                {
                    float healthDamage = (float)hitsMax * explosionData.DamagePercent / 100f;
                    hits = (ObscuredFloat)((float)hits + healthDamage);
                }
                else
                {
                    hits = (ObscuredFloat)((float)hits + 0.65f * amount);
                }
            }

            // Ground turrets are excluded from the shot report.
            if (PhotonStarter.Ref != null && !shotFromGround)
            {
                PhotonStarter.Ref.SendShotInfoToActor(dealerId);
            }

            // Smoke intensity is the hit as a percentage of hitsMax. For example, 4 of 40 gives
            // 10. A colliderId of 0 takes the whole-body path instead of the per-collider one.
            if (swh != null)
            {
                int status = 0;
                if (colliderId == 0)
                {
                    status = swh.HitWith(100f * (amount / hitsMax));
                }
                else
                {
                    status = swh.ColliderHitWith(colliderId, 100f * (amount / hitsMax));
                }

                if (PhotonStarter.Ref != null)
                {
                    PhotonStarter.Ref.SendSmoking(status, Mathf.CeilToInt(100f * (amount / hitsMax)));
                }
            }

            // The return value is the dealer's total before this hit, not health damage.
            float productionHealthDamage = RecordDamage(amount, dealerId, shotFromGround, explosionData);

            // This strikes a friendly air dealer on the hit that carries their total across half
            // of hitsMax. With hitsMax 40, a prior total of 18 or less plus this hit must exceed
            // 20. Dealer ids of 0 or below are excluded.
            if (PhotonStarter.Ref != null && 
                dealerId > 0 && 
                PhotonStarter.Ref.IsFriendly(dealerId) && 
                !shotFromGround && 
                productionHealthDamage <= hitsMax / 2f && 
                damageDealers[dealerId] > hitsMax / 2f)
            {
                PhotonStarter.Ref.StrikeTeamkill(dealerId);
            }

            // hits and hitsMax are both cast to float before comparing. Either condition alone is
            // enough to kill.
            bool deadByHits = (float)hits >= (float)hitsMax;
            bool deadByModuleDestruction = plowedThroughArmor && moduleSystem.HasDestroyedModules();

            if (deadByHits || deadByModuleDestruction)
            {
                Debug.LogFormat("Damage resulted in death, isDeadByHits = {0} isDeadByModuleDestruction = {1}", 
                                deadByHits, deadByModuleDestruction);

                if (GameSettings.DebugModeBool)
                {
                    Debug.Log(string.Empty + transform.name + " DEAD DEAD DEAD by damage from " + dealerId);
                }
                // dead is set before any messages are sent, so damage arriving during the Killer
                // or Dead handlers is ignored.
                dead = true;

                // This uses only the current total, so a friendly killer who also crossed half on
                // this same hit gets struck twice.
                if (PhotonStarter.Ref != null &&
                dealerId > 0 &&
                PhotonStarter.Ref.IsFriendly(dealerId) &&
                !shotFromGround &&
                damageDealers[dealerId] > hitsMax / 2f)
                {
                    PhotonStarter.Ref.StrikeTeamkill(dealerId);
                }

                // combat log stuff
                if (explosionData != null)
                {
                    // This logs the event only when health was above 80% before the hit and the
                    // forward speed was above 15.
                    if (healthBefore > 80f && explosionData.Source == ExplosionData.ExplosionSource.ATGM  && modelBeh.GetLastPosition().GetForwardSpeed() > 15)
                    {
                        CombatLog.AddEvent(new CombatLog.SnipedByATGM(explosionData.OwnerID));
                    }

                    if (explosionData.Source == ExplosionData.ExplosionSource.ManpadMissile)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByManpad(explosionData.OwnerID));
                    }

                    if (shotFromGround && explosionData.Source == ExplosionData.ExplosionSource.Rocket)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByRPG(explosionData.OwnerID));
                    }

                    if (isDoorGunner)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(explosionData.OwnerID));
                    }
                }
                else
                {
                    if (shotFromGround && dealerId != 0)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByAA(dealerId));
                    }
                    if (isDoorGunner)
                    {
                        CombatLog.AddEvent(new CombatLog.FraggedByDoorgunner(dealerId));
                    }
                }

                // Ground-fired non-mortar explosions keep NonEssential. A ground Missile maps to
                // KR_MANPAD, a ground Rocket to KR_RPG, and ground explosive rounds to
                // KR_HEAVY_GROUND_FIRE. Any other ground source keeps the previous LastKillReason.
                CombatLog.ShotdownType shotType = CombatLog.ShotdownType.NonEssential;

                if (explosionData != null)
                {
                    if (explosionData.ShotFromGround && explosionData.Source != ExplosionData.ExplosionSource.Mortar)
                    {
                        shotType = CombatLog.ShotdownType.NonEssential;
                        if (explosionData.Source == ExplosionData.ExplosionSource.Missile)
                            LastKillReason = HitDetector.KR_MANPAD;
                        else if (explosionData.Source == ExplosionData.ExplosionSource.Rocket)
                            LastKillReason = HitDetector.KR_RPG;
                        else if (explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRound || explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
                            LastKillReason = HitDetector.KR_HEAVY_GROUND_FIRE;
                    }
                    else if (explosionData.Source == ExplosionData.ExplosionSource.Missile)
                    {
                        shotType = CombatLog.ShotdownType.MissileOrAtgm;
                        LastKillReason = HitDetector.KR_MISSILE;
                    }
                    else if (explosionData.Source == ExplosionData.ExplosionSource.ATGM)
                    {
                        shotType = CombatLog.ShotdownType.MissileOrAtgm;
                        LastKillReason = HitDetector.KR_ATGM;
                    }
                    else if (explosionData.Source == ExplosionData.ExplosionSource.Rocket)
                    {
                        shotType = CombatLog.ShotdownType.Rocket;
                        LastKillReason = HitDetector.KR_ROCKET;
                    }
                    else if (explosionData.Source == ExplosionData.ExplosionSource.Mortar)
                    {
                        shotType = CombatLog.ShotdownType.Rocket;
                        // The supplier is credited only when the supplier is not the shooter and
                        // is not friendly.
                        if (dealerId != explosionData.SupplierID && 
                            PhotonStarter.Ref != null &&
                            !PhotonStarter.Ref.IsFriendly(explosionData.SupplierID))
                        {
                            CombatLog.AddEvent(new CombatLog.MortarFragSupply(explosionData.SupplierID));
                        }
                        LastKillReason = HitDetector.KR_MORTAR;
                    }
                    else if (explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRound ||
                             explosionData.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
                    {
                        shotType = CombatLog.ShotdownType.Guns;
                        if (isDoorGunner)
                        {
                            LastKillReason = HitDetector.KR_DOORGUNNERS;
                        }
                        else
                        {
                            LastKillReason = HitDetector.KR_HEAVY_GUN;
                        }
                    }
                }
                else
                {
                    // A gun kill is classified in this order: ground turret, then door gunner,
                    // then plain gun.
                    shotType = CombatLog.ShotdownType.Guns;
                    if (shotFromGround)
                    {
                        LastKillReason = HitDetector.KR_GROUND_FIRE;
                    } else if (isDoorGunner)
                    {
                        LastKillReason = HitDetector.KR_DOORGUNNERS;
                    } else
                    {
                        LastKillReason = HitDetector.KR_GUN;
                    }
                }

                KillerData kd = new KillerData();
                kd.KillerID = dealerId;
                kd.ShotFromGround = shotFromGround;
                kd.DoorGunner = isDoorGunner;
                // Killer must be sent before Dead so its receivers know the killer first.
                // RequireReceiver makes Unity log an error if no component handles it.
                gameObject.SendMessage("Killer", kd, SendMessageOptions.RequireReceiver);	// set killer id

                BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);

                CombatLog.AddEvent(new CombatLog.Shotdown(dealerId, shotType));
                // The assist needs more than half of hitsMax in total, and is never the killer or
                // dealer 0.
                int assistDealerId = FindAssistDealer(dealerId);
                if (assistDealerId > 0 && assistDealerId != dealerId)
                {
                    CombatLog.AddEvent(new CombatLog.ShotdownAssist(assistDealerId));
                }
            }

        }

        // This runs outside the dead check, so it fires on the killing hit too. Both callers
        // return early when dead, so it does not fire after death.
        if (0f < amount)
        {
            // Player has received damage: notify local player HUD and other listeners.
            float remainingHealth = ((float)hits < (float)hitsMax) ? (hitsMax - (float)hits) : 0f;
            OnTakeDamage(amount, remainingHealth, hitsMax);
        }
    }

    /// <summary>
    /// Base immunity is checked against the player's current team and position before any effect is
    /// applied.
    /// </summary>
    void MissileBlastDamage(ExplosionData data)
    {
        if (dead) return;

        if (BaseHelipad.IsInsideBaseImmunity(PlayerData.CurrentTeam, transform.position))
        {
            return;
        }

        // Showing both sides flashes the damage indicator on both sides. Direct explosive-round
        // hits get no flash.
        if (data.Source != ExplosionData.ExplosionSource.ExplosiveRoundDirectHit)
        {
            IngameHUD.Ref.ShowDamage(false);
            IngameHUD.Ref.ShowDamage(true);
        }

        if (data.Source == ExplosionData.ExplosionSource.ExplosiveRound && soundWhenHit != null)
        {
            soundWhenHit.HitWith(data.ArmorPenetration);
        }                

        var amount = data.Damage;
        TakeDamageFromBlast(amount, data);
        IngameHUD.Ref.SetHealthPercent(HealthPercent);

        // The heavy-hit chatter uses the raw unscaled data.Damage and requires more than a quarter
        // of hitsMax, for example more than 10 when hitsMax is 40.
        if (!dead && data.Damage > 0 && data.Damage > 0.25f * hitsMax)
        {
            Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_HEAVY_HIT);
        }
    }

	/// <summary>
	/// Sound, HUD flash and notification happen before the zero-damage check, so zero-damage
	/// weapons still give feedback.
	/// </summary>
	void OnParticleCollision(GameObject other)
    {
        if (dead) return;

        if (BaseHelipad.IsInsideBaseImmunity(PlayerData.CurrentTeam, transform.position))
        {
            return;
        }

        int size = other.GetComponent<ParticleSystem>().GetSafeCollisionEventSize();
        // The buffer only grows, to the size the particle system reports, and is never shrunk.
        if (collisionEvents.Length < size)
            collisionEvents = new ParticleCollisionEvent[size];

        int events = other.GetComponent<ParticleSystem>().GetCollisionEvents(gameObject, collisionEvents);

        if (events > 0)
        {
            float caliber = WeaponDamage.GetCaliber(other.name);

            if (soundWhenHit != null)
            {
                soundWhenHit.HitWith(caliber);
            }

            var posCameraToProjectileDir = (other.transform.position - Camera.main.transform.position);
            // This is true when the emitter is angularly closer to the camera's left axis than to
            // its right axis.
            bool isRightDir = Vector3.Angle(Camera.main.transform.right, posCameraToProjectileDir) > Vector3.Angle(-Camera.main.transform.right, posCameraToProjectileDir);

            IngameHUD.Ref.ShowDamage(isRightDir);
            BattlefieldNotificationCenter.OnPlayerWasDamaged(other.transform);
			
            float amount = WeaponDamage.GetDamage(other.name);
            if (amount == 0) return; // if weapon damage is 0, no need to process damage

            int emitterGunId = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());
            bool shotFromGround = WeaponRegistry.IsGroundTurret(other.GetInstanceID());
            bool fromDoorGunner = WeaponRegistry.IsDoorGunner(other.GetInstanceID());

            // Only the first collision event supplies the point and collider, so one callback
            // applies one weapon damage however many particles hit.
            TakeDamageFromGun(amount, collisionEvents[0].intersection, collisionEvents[0].colliderComponent.GetInstanceID(), other.GetInstanceID());
            IngameHUD.Ref.SetHealthPercent(HealthPercent);

            // There is a 20% chance per damaging callback of requesting small-arms chatter.
            if (!dead && UnityEngine.Random.Range(0f, 1f) > 0.8f)
            {
                Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Instance.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_SMALL_ARMS);
            }
        }
    }

    /// <summary>
    /// This is the shared cooldown, in seconds, after a damaging or zero-damage collision before
    /// another one of the same kind can count.
    /// </summary>
    private float minimalDamageIgnoreInterval = 0.2f;

    /// <summary>
    /// Landing-gear contacts cost 15% of hitsMax above 35 speed, 7% above 17.5, and nothing below
    /// that.
    /// </summary>
    private float landingModuleDamageVelocity = 35f;
    private float landingMaximumDamage        = 0.15f;
    private float landingMinimumDamage        = 0.07f;

    /// <summary>
    /// Non-gear ground damage is the minimum plus the maximum times min(speed, 30)/30. For example,
    /// at speed 15 in the air this gives 0.02 + 0.8*0.5 = 0.42, or 16.8 hits when hitsMax is 40.
    /// While landed, the landed minimum fills both terms, giving 0.3 + 0.3*0.5 = 0.45.
    /// </summary>
    private float nonLandingFullDamageVelocity = 30f;
    private float groundMinimalDamage          = 0.02f;
    private float groundLandedMinimalDamage    = 0.30f;
    private float groundMaximumDamage          = 0.80f;

    /// <summary>
    /// Objects cost 0.4 + 1.5*min(speed, 30)/30. At speed 30 or more that is 1.9 times hitsMax,
    /// which kills from full health.
    /// </summary>
    private float objectFullDamageVelocity = 30f;
    private float objectMinimalDamage      = 0.40f;
    private float objectMaximumDamage      = 1.50f;

    /// <summary>
    /// OnCollisionStay rechecks sustained contact at this interval. A negative value means no stay
    /// timer is armed.
    /// </summary>
    private float collisionCheckTimeout = 0.5f;
    private float checkCollisionStayAfter = -1f;

    /// <summary>
    /// Awake overwrites this with the LandingCenter value.
    /// </summary>
    int touchesToLand = 2;
    /// <summary>
    /// Each registered module maps to whether it currently touches something. The colliders listed
    /// below mark landing-gear contacts in ProcessCollision.
    /// </summary>
    Dictionary<LandingModuleBehaviour, bool> landingModules = new Dictionary<LandingModuleBehaviour, bool>();
    List<Collider> landingColliders = new List<Collider>();

    /// <summary>
    /// Colliders whose names start with PTUR_ are ignored. Layer 16 contacts are also ignored while
    /// inside the team's base immunity zone.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.name.StartsWith("PTUR_")) return;

        if (collision.gameObject.layer == 16 &&
            helicopter != null &&
            BaseHelipad.IsInsideBaseImmunity(helicopter.GetTeam(), helicopter.GetCenterPosition()))
        {
            return;
        }

        ProcessCollision(collision);
    }

    private void ProcessCollision(Collision collision)
    {
        int layer = collision.gameObject.layer;

        if (!dead)
        {
            if (layer != Layers.Water)
            {
                // Speed is the larger of the physics relative velocity and the model's own local
                // speed, built from strafe, vertical, and forward movement converted to local
                // space.
                Vector3 localLinearSpeed = new Vector3(modelBeh.GetLastPosition().strafeSpeed, modelBeh.GetLastPosition().verticalSpeed, 0f) + transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement);
                float elLinearSpeed = Mathf.Max(collision.relativeVelocity.magnitude, localLinearSpeed.magnitude);

                float damagePercentFromCollision = 0f;
                bool shouldDropLastCollisionTime = false;

                if (Helper.GroundLayers.Contains(layer))
                {
                    bool isLandingCollision = false;

                    // A contact counts as landing only if every contact involves a registered
                    // landing collider. One other contact makes it a non-landing hit, and a
                    // collision with no contacts stays non-landing.
                    foreach (var contact in collision.contacts)
                    {
                        if (landingColliders.Contains(contact.thisCollider) || landingColliders.Contains(contact.otherCollider))
                        {
                            isLandingCollision = true;
                        }
                        else
                        {
                            isLandingCollision = false;
                            break;
                        }
                    }

                    if (isLandingCollision)
                    {
                      // Landing and non-landing contacts keep separate cooldown timers, so a gear
                      // touch does not suppress a body strike 0.1 s later.
                      if (Time.time > nextLandingModuleCollisionTime)
                      {
                            shouldDropLastCollisionTime = true;
                            nextLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;

                            if (modelBeh.GetLastPosition().landing)
                            {
                                damagePercentFromCollision = 0f;
                            }
                            else if (modelBeh.InLandingCondition())
                            {
                                damagePercentFromCollision = 0f;
                            }
                            else if (localLinearSpeed.magnitude > landingModuleDamageVelocity)
                            {
                                damagePercentFromCollision = landingMaximumDamage;
                            }
                            else if (localLinearSpeed.magnitude > landingModuleDamageVelocity / 2f)
                            {
                                damagePercentFromCollision = landingMinimumDamage;
                            } else
                            {
                                damagePercentFromCollision = 0f;
                            }
                      }
                    } else
                    {
                        if (Time.time > nextNonLandingModuleCollisionTime)
                        {
                            shouldDropLastCollisionTime = true;
                            nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;

                            // The landed check reads the model's last position, not
                            // lastLandingStatus.
                            if (modelBeh.GetLastPosition().landing)
                            {
                                damagePercentFromCollision = groundLandedMinimalDamage + (groundLandedMinimalDamage * Mathf.Min(elLinearSpeed, nonLandingFullDamageVelocity) / nonLandingFullDamageVelocity);
                            } else
                            {
                                damagePercentFromCollision = groundMinimalDamage + (groundMaximumDamage * Mathf.Min(elLinearSpeed, nonLandingFullDamageVelocity) / nonLandingFullDamageVelocity);
                            }
                        }
                    }
                } else if (collision.gameObject.layer != 14)
                {
                    if (Time.time > nextNonLandingModuleCollisionTime)
                    {
                        shouldDropLastCollisionTime = true;
                        nextNonLandingModuleCollisionTime = Time.time + minimalDamageIgnoreInterval;

                        damagePercentFromCollision = objectMinimalDamage + (objectMaximumDamage * Mathf.Min(elLinearSpeed, objectFullDamageVelocity) / objectFullDamageVelocity);
                    }
                }

                // Damage applies only when a cooldown had expired. The fraction times hitsMax is
                // added to hits, and no armor or historic scaling is used.
                if (shouldDropLastCollisionTime)
                {
                    OnCollisionDamage(damagePercentFromCollision);
                    hits = (ObscuredFloat)((float)hits + (damagePercentFromCollision * hitsMax));
                }
            }
            else
            {
                // 4 is a Water layer
                hits = (ObscuredFloat)((float)hits + hitsMax);
            }
            IngameHUD.Ref.SetHealthPercent(HealthPercent);

            // This also catches deaths from the water branch, which always pushes hits past
            // hitsMax.
            if (hits >= hitsMax)
            {
                Debug.Log("HitDetector.ProcessCollision resulted in death, last collision with = " + collision.gameObject.name);
                CombatLog.AddEvent(new CombatLog.Crash());
                KillByCollision();
            }
        } else
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("collision with " + collision.gameObject.name + " layer " + layer);
            }
            // After death, the first water contact moves the whole hierarchy to layer 13 and sends
            // FirstHitWater once. It also marks firstHitWhenDead, so FirstHitGround is not sent
            // afterwards. A ground hit first still allows a later water message.
            if (layer == Layers.Water)
            {
                if (!firstHitWater)
                {
                    firstHitWater = true;
                    firstHitWhenDead = true;
                    SetLayerRecursively(gameObject, 13);

                    if (GameSettings.DebugModeBool)
                    {
                        Debug.Log("First hit water!");
                    }

                    BroadcastMessage("FirstHitWater", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
                }
            } else
            {
                if (!firstHitWhenDead)
                {
                    firstHitWhenDead = true;

		            if (GameSettings.DebugModeBool)
		            {
                        Debug.Log("First hit ground!");
		            }

		            BroadcastMessage("FirstHitGround", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
			    }
            }
        }
    }

    /// <summary>
    /// This is shared by crash deaths and the kill bounds. It sends Killer with id -2 and Dead, but
    /// adds no Shotdown event and leaves LastKillReason unchanged.
    /// </summary>
    private void KillByCollision()
    {
        collisionCount = 2; // forcefully

        if (GameSettings.DebugModeBool)
        {
            Debug.Log(string.Empty + transform.name + " DEAD DEAD DEAD by collision");
        }
        dead = true;

        KillerData kd = new KillerData();
        kd.KillerID = -2;

        gameObject.SendMessage("Killer", kd, SendMessageOptions.RequireReceiver);   // set killer id
        BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
    }

    int collisionCount = 0;

    float nextLandingModuleCollisionTime     = 0f;
    float nextNonLandingModuleCollisionTime  = 0f;

    /// <summary>
    /// The first stay callback only arms the timer. Later ones reprocess the contact every 0.5 s as
    /// a fresh collision. One timer serves all contacts, and any exit disarms it.
    /// </summary>
    void OnCollisionStay(Collision collisionInfo)
    {
        if (dead) return;

        if (checkCollisionStayAfter > 0)
        {
            if (Time.time > checkCollisionStayAfter)
            {
                ProcessCollision(collisionInfo);
                checkCollisionStayAfter = Time.time + collisionCheckTimeout;
            }
        } else
        {
            checkCollisionStayAfter = Time.time + collisionCheckTimeout;
        }
    }

    void OnCollisionExit(Collision collisionInfo)
    {
        checkCollisionStayAfter = -1f;
    }

    bool firstHitWhenDead = false;
    bool firstHitWater    = false;

    float nextRandomTime = 0f;
    bool lastLandingStatus = false;

    float relandingTimeout = 0f;

	/// <summary>
	/// This repeats the touch check from LandingTouched, so landing still starts when
	/// InLandingCondition becomes true after the gear has already touched.
	/// </summary>
	void FixedUpdate()
	{
        if (!dead)
        {
            if (!lastLandingStatus)
            {
               int touches = 0;
                foreach (var touched in landingModules.Values)
                {
                    if (touched) touches++;
                }

                // If we switched from non-landing state to landing one, after collision with ground module
                if (touches >= touchesToLand && Time.time > relandingTimeout && modelBeh.InLandingCondition())
                {
                    if (GameSettings.DebugModeBool)
		            {
                        Debug.Log("ALL LANDING TOUCHDOWN on check, LandingStarted, landing touches : " + touches);
                    }
                    SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
                    lastLandingStatus = true;
                }
            }

            // To avoid memory watchers, we reutilize Obscured storages from time to time (it is a simpliest way to reset them without additional reference object)
            if (Time.time > nextRandomTime)
            {
                hits.RandomizeCryptoKey();
                hitsMax.RandomizeCryptoKey();
                // Keys are refreshed at random intervals between 0.3 and 1.3 s.
                nextRandomTime = Time.time + UnityEngine.Random.Range(0.3f, 1.3f);
            }
        }
	}

    /// <summary>
    /// The indexer adds an unregistered module instead of throwing. Landing starts only when enough
    /// modules touch, no landing is active, the relanding timeout has passed, and the model is in
    /// landing condition.
    /// </summary>
    void LandingTouched(LandingModuleBehaviour lmb)
    {
        if (!dead)
        {
            landingModules[lmb] = true;

            int touches = 0;
            foreach (var touched in landingModules.Values)
            {
                if (touched) touches++;
            }
            if (touches >= touchesToLand && !lastLandingStatus && Time.time > relandingTimeout && modelBeh.InLandingCondition())
            {
                if (GameSettings.DebugModeBool)
		        {
                    Debug.Log("ALL LANDING TOUCHDOWN LandingStarted, landing touches : " + touches);
                }
                SendMessage("LandingStarted", SendMessageOptions.DontRequireReceiver);
                lastLandingStatus = true;
            }
        }
    }

    /// <summary>
    /// This runs even when dead. It clears the landing status while other modules may still count
    /// as touching.
    /// </summary>
    void LandingLeft(LandingModuleBehaviour lmb)
    {
        landingModules[lmb] = false;
        lastLandingStatus = false;
    }

    /// <summary>
    /// This blocks LandingStarted for notRelandIn seconds, in both LandingTouched and FixedUpdate.
    /// </summary>
    void TakeoffStarted(float notRelandIn)
    {
        relandingTimeout = Time.time + notRelandIn;
        lastLandingStatus = false;
    }

    /// <summary>
    /// Dictionary.Add throws if the same module registers twice.
    /// </summary>
    void RegisterLandingModule(LandingModuleBehaviour lmb)
    {
        landingModules.Add(lmb, false);
    }

    void RegisterLandingBaseCollider(Collider col)
    {
        landingColliders.Add(col);
    }

    void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;

        foreach (Transform child in go.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    /// <summary>
    /// Inside the kill bounds, the warning state is recomputed on every call and the events fire
    /// only on transitions.
    /// </summary>
    void CheckMapBounds()
    {
        if (dead)
        {
            CancelInvoke("CheckMapBounds");
            return;
        }

        var pos = transform.position;
        if (MapBound.IsOutsideKillBounds(pos))
        {
            KillByCollision();
            return;
        }

        IsInWarningBounds = MapBound.Warning.IsOutside(pos);
    }

    /// <summary>
    /// These are the per-hit inputs shared by the gun and blast paths.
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

    /// <summary>
    /// Each hit overwrites these packages. Because TakeDamage receives a copy, a hit arriving from
    /// a handler during processing cannot change the one in flight.
    /// </summary>
    private DamageStruct lastGunDamagePackage = new DamageStruct();
    private DamageStruct lastBlastDamage = new DamageStruct();

    /// <summary>
    /// The initial capacity is 16 events. OnParticleCollision enlarges it when needed.
    /// </summary>
    private ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];
}
