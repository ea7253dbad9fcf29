/*
 * Drives a heat-seeking missile launcher. On the local owner, a repeating HeatCheck poll searches
 * a cone ahead for enemy helicopters and picks the one nearest the nose by angle. It then counts
 * consecutive successful checks until that target's computed lock threshold is reached.
 * DeployMissile launches at the locked target and resets the count, while Update trickles reloaded
 * missiles in and re-keys the obscured counters. The fields checks and CurrentTarget are the
 * shared lock state read by Readiness, IsReady, DirectionVector and GetCurrentTarget, and an enemy
 * flare event can reset it or blind the seeker for a few seconds.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CombatHelicopters;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.Enhanced.Level;
using CombatHelicopters.HeliborneCommon.Utils;

using UnityEngine;
using UnityEngine.Serialization;

using CodeStage.AntiCheat.ObscuredTypes;

public class HeatSeekerController : ArmamentController
{
    [SerializeField] 
    public ObscuredInt maxAmount = 4;
    
    /// <summary>
    /// Current missile count: PostAwake fills it to maxAmount, Update adds reloaded missiles capped
    /// at maxAmount, and DeployMissile and NetworkMissileLaunch each subtract one.
    /// </summary>
    private ObscuredInt amount = 0;

    private float ammoAddInterval = 1f;
    
    /// <summary>
    /// Fractional reload credit from RefillWeapons, of which Update spends only whole units. With
    /// AA_RELOAD_SPEED 0.3, one call gives 0.9 and adds nothing, while a second call brings it to
    /// 1.8 and releases one missile.
    /// </summary>
    private float ammoToAdd = 0f;
    private float nextAmmoAddStep = 0f;
    /// <summary>
    /// Next time Update may re-key the obscured counters.
    /// </summary>
    private float nextRandomTime = 0f;

    public GameObject missilePrefab;
    
     /// <summary>
     /// When missiles is used, spawn points are indexed in step with it by the remaining count;
     /// otherwise they are cycled through spIndex.
     /// </summary>
     [SerializeField] public Transform[] spawnPoint;

    [Tooltip("Объекты ракет если они открыты и убираются после выстрела")]
    [SerializeField] public Transform[] missiles;

    [Tooltip("Угол поворота вправо/влево от направления вертолета при поиске цели")]
    [SerializeField]  public float maxSector = 37f;

    [Tooltip("Минимальная дистанция поиска")]
    [SerializeField]  public float mindistance = 25f;

    [Tooltip("Радиус шара поиска")]
    [SerializeField]  public float radius = 70f;

    [Tooltip("Дистанция на которую шар поиска продвинется вперед от минимальной дистанции + его радиус")]
    [SerializeField]  public float distance = 200f;

    [Tooltip("Число проверок захваченности цели, после которых цель считается захваченой")]
    [SerializeField] public int checkAmount = 12;

    /// <summary>
    /// Missiles regained per second of refill, shared by every instance; it is also the divisor in
    /// GetTimeTillFullRefill.
    /// </summary>
    public static float AA_RELOAD_SPEED = 0.3f;
    
    [Tooltip("Время в секундах междy двумя проверками")]
    [SerializeField]  public float checkInterval = 0.25f;

    [Tooltip("Угол между направляющей ракеты и направлением на цель, преодолев который захват сбрасывается, если цель была до того захвачена")]
    [SerializeField] public float dropAngle = 60f;

    [Tooltip("Максимальная дистанция, после которой захват сбрасывается, если цель была до того захвачена")]
    [SerializeField] public float dropDistance = 700f;

    [Tooltip("Layers среди которых искать цель - должно быть только Helicopters (12)")]
    public LayerMask heatLayers;

private PhotonLocalHelicopter _plh;
    private ModelBehaviour _modelBeh;
    private EnhancedNationTeam enemyTeam;
    /// <summary>
    /// Instance ID of the owning object, passed to each launched missile.
    /// </summary>
    private int _ownerId;
    
    /// <summary>
    /// Lock threshold for the current target, recomputed by RecalculateCheckAmountForCurrentTarget;
    /// it starts equal to the default checkAmount.
    /// </summary>
    private int checkAmountForCurrentTarget = 12;
    /// <summary>
    /// Time until which the seeker is blinded by a close flare; HeatCheck drops any lock until
    /// Time.time passes it.
    /// </summary>
    private float heatSeekerFried = 0f;
    private float heatSeekerFriedTime = 3f;

    // Считаем где цель если она есть
    private PhotonHelicopterBase CurrentTarget = null;

    // Валидность считается на наши проверки
    private int checks = 0;


    private int spIndex;

    /// <summary>
    /// The flare event is static, so the handler is attached only while this component is enabled
    /// and removed again in OnDisable.
    /// </summary>
    void OnEnable()
    {
        PhotonRemoteHelicopter.OnIRCMSucceeded += EnemyIRCMSucceeded;
    }
    
    void OnDisable()
    {
        PhotonRemoteHelicopter.OnIRCMSucceeded -= EnemyIRCMSucceeded;
    }

    /// <summary>
    /// Starts full, re-keys both obscured values, and schedules the first periodic re-key 30 to 50
    /// seconds later.
    /// </summary>
    protected override void PostAwake()
    {
        amount = maxAmount;
        
        amount.RandomizeCryptoKey();
        maxAmount.RandomizeCryptoKey();
        
        nextRandomTime = Time.time + Random.Range(30f, 50f);
    }

    /// <summary>
    /// Always returns false; missiles leave only through DeployMissile.
    /// </summary>
    public override bool Shoot()
    {
        return false;
    }
    
    public override bool IsEmpty()
    {
        return (int)amount <= 0;
    }


    public override void RefillWeaponsPartial()
    {
    }
    
    public override void RefillWeapons()
    {
        ammoToAdd += 3 * AA_RELOAD_SPEED;
    }

    /// <summary>
    /// Example: 4 max and 1 loaded gives 3 / 0.3 = 10 seconds.
    /// </summary>
    public override float GetTimeTillFullRefill()
    {
        return (MaxAmount() - Amount()) / AA_RELOAD_SPEED;
    }
    
    void Update()
    {
        // Adds at most one missile per ammoAddInterval (one second) while whole reload credit
        // remains, then re-shows the visible missile models up to the new count.
        if ((int)ammoToAdd > 0 && Time.time > nextAmmoAddStep)
        {
            ammoToAdd--;
            nextAmmoAddStep = Time.time + ammoAddInterval;
            amount = (int) amount + 1 > (int) maxAmount ? (int) maxAmount : (int) amount + 1;
            
            ActivateMissiles();
        }
        
        // Keys are re-randomized only when no reload credit is pending, then again every 0.4 to
        // 2.1 seconds.
        if (ammoToAdd == 0 && Time.time > nextRandomTime)
        {
            amount.RandomizeCryptoKey();
            maxAmount.RandomizeCryptoKey();
            nextRandomTime = Time.time + Random.Range(0.4f, 2.1f);
        }
    }

    /// <summary>
    /// Mirrors a launch reported for a remote copy: it lowers the count and hides the model at the
    /// new count's index, without targeting or spawning anything.
    /// </summary>
    public void NetworkMissileLaunch()
    {
        // Выкидываем ракетку для удалённого
        amount--;
        if (missiles != null && missiles.Length > 0)
        {
            missiles[(int) amount].gameObject.SetActive(false);
        }
    }

    private void ActivateMissiles()
    {
        if (missiles != null && missiles.Length > 0)
        {
            // Only enables models; hiding is done by the launch methods, so entries at and above
            // amount keep whatever state they had.
            for (int i = 0; i < (int)amount; i++)
            {
                missiles[i].gameObject.SetActive(true);
            }
        }
    }

    public override int Amount()
    {
        return (int)amount;
    }

    public override int MaxAmount()
    {
        return (int)maxAmount;
    }

    /// <summary>
    /// Sets up team and polling once the owner is known. Only a non-remote owner gets _plh and the
    /// HeatCheck repeat, so remote copies never acquire targets.
    /// </summary>
    protected override void PostOwnerReceived(GameObject go)
    {
        _ownerId = go.GetInstanceID();
        _modelBeh = go.GetComponent<ModelBehaviour>();

        // An owner on TeamA targets TeamB; any other team value targets TeamA.
        enemyTeam = _modelBeh.GetTeam() == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;

        if (!_modelBeh.IsRemote())
        {
            _plh = go.GetComponent<PhotonLocalHelicopter>();
            InvokeRepeating("HeatCheck", checkInterval, checkInterval);
        }
    }

    /// <summary>
    /// True only when a target exists and the consecutive check count has reached its current
    /// threshold.
    /// </summary>
    public bool IsReady
    {
        get { return CurrentTarget != null && checks >= GetLastCheckAmountForTarget(); }
    }

    /// <summary>
    /// Points at the target's center once more than two checks have passed; otherwise it points
    /// straight ahead of the launcher.
    /// </summary>
    public override Vector3 DirectionVector()
    {
        if (CurrentTarget != null && Readiness() > 0f)
        {
            return CurrentTarget.GetCenterPosition() - transform.position;
        }
        return transform.forward;
    }

    public Transform GetCurrentTarget()
    {
        if (CurrentTarget != null && Readiness() > 0f)
        {
            return CurrentTarget.transform;
        }

        return null;
    }
    
    /// <summary>
    /// Coarse lock stage from the check count. With a threshold of 12, up to 2 checks give 0, 3 to
    /// 5 give 1, 6 to 11 give 50, and 12 or more give 100.
    /// </summary>
    public float Readiness()
    {
        if (checks <= 2)
        {
            return 0f;
        }
        else if (checks < (GetLastCheckAmountForTarget() / 2))
        {
            return 1f;
        }
        else if (checks < GetLastCheckAmountForTarget())
        {
            return 50f;
        }
        else
        {
            return 100f;
        }
    }

    private int GetLastCheckAmountForTarget()
    {
        return checkAmountForCurrentTarget;
    }

    /// <summary>
    /// The threshold grows for small and low-flying targets. Example with checkAmount 12, size
    /// coefficient 0.5, radio altitude 30 and not hovering: size bonus floor(0.3*12*0.5)=1,
    /// altitude bonus floor(12*30/60)=6, motion bonus 1, total 19. At or above altitude 60 the
    /// altitude bonus is 0, and hovering halves the size-based bonus.
    /// </summary>
    private void RecalculateCheckAmountForCurrentTarget()
    {
        if (CurrentTarget == null)
        {
            checkAmountForCurrentTarget = checkAmount;
        }
        else
        {
            int bonusCheckAmountBySize = Mathf.Max(0, Mathf.FloorToInt(0.3f * checkAmount * (1 - CurrentTarget.GetSizeCoefficient())));
            int bonusCheckAmountByRadioAltitude = Mathf.Max(0, Mathf.FloorToInt(12f * (60f - CurrentTarget.GetRadioAltitude()) / 60f));

            int bonusCheckAmountByMotion = (int) ((CurrentTarget.IsHelicopterHovering() ? 0.5f : 1f) * bonusCheckAmountBySize);
            
            checkAmountForCurrentTarget = checkAmount + bonusCheckAmountByMotion + bonusCheckAmountByRadioAltitude;
        }
    }

    /// <summary>
    /// Search and hold range is the larger of distance and the camera's maximum viewing distance
    /// minus 20; for example, 200 and 500 give 480.
    /// </summary>
    float GetAcquisitionDistance()
    {
        return Mathf.Max(
                distance, 
                EnhancedCameraQuality.MaximumViewingDistance - 20
            );
    }

    /// <summary>
    /// Runs every checkInterval seconds on the local owner. It either re-validates an established
    /// lock, or searches for a candidate and advances the check count, and then recomputes the
    /// threshold.
    /// </summary>
    void HeatCheck()
    {
        // Тиканье проверок цели
        if (amount <= 0 || heatSeekerFried >= Time.time || _plh.GetCurrentWeapon() != 5)
        {
            checks = 0;
            CurrentTarget = null;
            
            return;
        }
        
        Vector3 ourForward = transform.forward;
        
        // Если цель есть и она до сих пор наша
        if (CurrentTarget != null && checks >= GetLastCheckAmountForTarget())
        {
            // Цель неактуальна, если препятствия есть, или её уже не захватить
            if (
                    CurrentTarget.GetTeam() != enemyTeam ||
                    !InsideLockingCone(CurrentTarget.GetCenterPosition(), transform.position, ourForward, dropAngle, radius) ||
                    Vector3.Distance(CurrentTarget.GetCenterPosition(), transform.position) > GetAcquisitionDistance()
                )
            {
                // Reached when the target changed team, left the dropAngle cone (same radius), or
                // moved beyond the acquisition distance.
                Debug.Log("HeatSeeker dropped target because of angle " + Vector3.Angle(CurrentTarget.GetCenterPosition() - transform.position, ourForward) + ", distance " + Vector3.Distance(CurrentTarget.GetCenterPosition(), transform.position) + " or team: " + CurrentTarget.GetTeam());
                CurrentTarget = null;
                checks = 0;
                
                return;
            }
            else if (Physics.Linecast(transform.position + (ourForward * 5f), CurrentTarget.GetCenterPosition(), out RaycastHit dropHit) && !heatLayers.Contains(dropHit.collider.gameObject.layer))
            {
                // Any collider not on heatLayers between a point 5 units ahead and the target's
                // center breaks the lock.
                Debug.Log("HeatSeeker dropped target, " + dropHit.collider.gameObject.name + " is in the way!");
                CurrentTarget = null;
                checks = 0;
                
                return;
            }

            // The lock still holds and the count is not raised here. If the new threshold exceeds
            // checks, the next tick takes the search path, where a still-visible target resumes
            // counting.
            RecalculateCheckAmountForCurrentTarget();

            return;
        }

        // Ищем новые потенциально-доступные цели
        List<PhotonHelicopterBase> allTargets = Battlefield.GetPhotonHelicoptersInRange(enemyTeam, transform.position, GetAcquisitionDistance());
        List<PhotonHelicopterBase> visibleTargets = new List<PhotonHelicopterBase>();

        for (int i = 0; i < allTargets.Count; i++)
        {
            PhotonHelicopterBase target = allTargets[i];
            
            Vector3 distVector = target.GetCenterPosition() - transform.position;

            if (InsideLockingCone(target.GetCenterPosition(), transform.position, ourForward, maxSector, radius))
            {
                // The line starts 5 units ahead of the launcher; no hit, or a hit on a heatLayers
                // collider, counts as a clear view.
                if (!Physics.Linecast(transform.position + (ourForward * 5f), target.GetCenterPosition(), out RaycastHit hit) || heatLayers.Contains(hit.collider.gameObject.layer))
                {
                    // Keeps a helicopter that appears twice in the list from being added twice.
                    if (!visibleTargets.Contains(target))
                    {
                        visibleTargets.Add(target);
                    }
                }
            }
        }
        
        // Если видимые цели имеют прошлую цель то добавляем проверку прошлой цели
        if (CurrentTarget != null && visibleTargets.Contains(CurrentTarget))
        {
            // The same target seen again earns one more consecutive check toward the lock.
            checks++;
        }
        else
        {
            // Otherwise starts over on the candidate nearest the nose by angle; ties keep the
            // earlier one, and with no candidates the lock stays empty at zero checks.
            CurrentTarget = null;
            checks = 0;

            float minAngle = 0f;
            foreach (PhotonHelicopterBase visibleTarget in visibleTargets)
            {
                float targetAngle;
                if (CurrentTarget == null)
                {
                    CurrentTarget = visibleTarget;
                    minAngle = Vector3.Angle(CurrentTarget.GetCenterPosition() - transform.position, ourForward);
                }
                else if ((targetAngle = Vector3.Angle(visibleTarget.GetCenterPosition() - transform.position, ourForward)) < minAngle)
                {
                    CurrentTarget = visibleTarget;
                    minAngle = targetAngle;
                }
            }

            if (CurrentTarget != null)
            {
                // A fresh target starts at one check, so Readiness needs two more ticks before
                // reporting above 0.
                checks = 1;
            }
        }

        RecalculateCheckAmountForCurrentTarget();
    }


    /// <summary>
    /// The target must lie within maxAngle of forward and within maxRadius of the point on the
    /// forward ray at the same range. The radius narrows the cone with range: with radius 70, a
    /// target 100 away passes up to about 41°, one 200 away only up to about 20°.
    /// </summary>
    private bool InsideLockingCone(Vector3 targetPosition, Vector3 ourPosition, Vector3 forwardDirection, float maxAngle, float maxRadius)
    {
        if (Vector3.Angle(targetPosition - ourPosition, forwardDirection) < maxAngle)
        {
            float distance = Vector3.Distance(targetPosition, ourPosition);
            if (Vector3.Distance(ourPosition + (forwardDirection.normalized * distance), targetPosition) < maxRadius)
            {
                return true;
            }
        }

        return false;
    }
    
    
    /// <summary>
    /// Only our current target within 700 counts. It zeroes the check count but keeps the target;
    /// within 400 it also blinds the seeker for heatSeekerFriedTime (3 s), during which HeatCheck
    /// clears the target.
    /// </summary>
    private void EnemyIRCMSucceeded(PhotonRemoteHelicopter heli)
    {
        if (CurrentTarget == heli && Vector3.Distance(transform.position, CurrentTarget.GetCenterPosition()) < 700f)
        {
            checks = 0;
            
            if (Vector3.Distance(transform.position, CurrentTarget.GetCenterPosition()) < 400f)
                heatSeekerFried = Time.time + heatSeekerFriedTime;
        }
    }

    /// <summary>
    /// Launches at the locked target if IsReady and ammo remains, returning the missile object, or
    /// null otherwise.
    /// </summary>
    public GameObject DeployMissile()
    {
        if (IsReady && amount > 0)
        {
            amount--;

            Transform sp;

            if (missiles != null && missiles.Length > 0)
            {
                // The count after decrement selects both the model to hide and its spawn point, so
                // the arrays are used from the top down: with 4 loaded, index 3 fires first.
                missiles[(int)amount].gameObject.SetActive(false);

                sp = spawnPoint[(int) amount];
            }
            else
            {
                // Without models, spawn points rotate round-robin.
                sp = spawnPoint[spIndex];
                spIndex++;
                if (spIndex >= spawnPoint.Length)
                {
                    spIndex = 0;
                }
            }
            
            // Skill value handed to the missile: 0.25 at generation 0, lowered by 0.5 per
            // generation.
            float enemySkill = 0.25f - (PlayerData.BattleGeneration * 0.5f);
            
            // Spawned 5 units ahead of the spawn point along the launcher's forward and facing
            // that way; the missile gets the target, owner ID, skill and the owner's forward
            // speed.
            GameObject missile = missilePrefab.Spawn(Helper.RocketsRoot, sp.position + (transform.forward * 5f), Quaternion.LookRotation(transform.forward));
            missile.GetComponent<SAMBehaviour>().AirLaunch(CurrentTarget, _ownerId, enemySkill, _modelBeh.GetLastPosition().GetForwardSpeed());

            // Every launch resets the check count, so the next missile needs a fresh lock; the
            // target itself is kept only while ammo remains.
            if (amount > 0)
            {
                checks = 0;
                return missile;
            }
            checks = 0;
            CurrentTarget = null;
            return missile;
        }

        return null;
    }


    /// <summary>
    /// Linear search of the missile short names; returns -1 when none matches.
    /// </summary>
    protected override int GetShortnameIndex(string shortName)
    {
        for (int i = 0; i < GameData.MissileShortNames.Length; i++)
        {
            if (GameData.MissileShortNames[i] == shortName)
            {
                return i;
            }
        }

        return -1;
    }
}
