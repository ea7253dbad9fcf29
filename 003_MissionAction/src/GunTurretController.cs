using System;
using UnityEngine;

#if !SKIP_OBFUSCATING
[Beebyte.Obfuscator.SkipRename]
#endif
public class GunTurretController : MonoBehaviour
{
#region LogicFunc

    public delegate void CallbackTargetDecided(int targetId);

#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public bool debugShootFriendlies = false;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public int friendlyTeam = 1;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float topElevation = 300f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float bottomElevation = 370f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float traverse = 360f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float checkTime = 2f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float detectRadius = 1000f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float shootRadius = 500f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float aimingTime = 1f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float shootTime = 2f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public float reloadTime = 1f;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public bool dynamicPosition;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    public bool baseDefence = false;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    [Tooltip("Турели или компоненты которые поднимаются вместе с турелями (например ЗРК модуль связаный с турелью)")]
    public Transform[] barrels;
#if !SKIP_OBFUSCATING
    [Beebyte.Obfuscator.SkipRename]
#endif
    [Tooltip("Шурикены у которых надо запускать стрельбу")]
    public GunController[] guns;
    
    public Transform FirstShooter { get; private set; }

    private float zeroTime = 0f;
    private float reloadTimeFactor = 1f;
    private float randomX = 0f;
    private float randomY = 0f;
    private int team = 0;
    private bool operational = false;
    private float operationalTimeout =0f;

    private float suppression = 0f;
    private float suppressionCooldown = 30f;

    private float targetInSightMaxForAccuracy = 40f;

    private float targetInSightFor = 0f;

    private const float minimumWobbling = 1f;
    private const float maximumWobbling = 20f;
    private const float minSpeedForStatic = 6f;
    private const float lowAltitudeLimit = 30f;
    private const float accuracyWhenStatic = 1f;
    private const float accuracyWhenFacing = 1f;
    private const float accuracyWhenAvoiding = 0.8f;
    private const float accuracyWhenLowAltitude = 0.7f;

    private float TimeToTurnOnTarget
    {
        get { return accuracyWhenStatic; }
    }

    private float bulletSpeed = 270f;

    private float timeSinceLastCheck = 0f;

    private Vector3 enemyMovement      = Vector3.zero;
    private Vector3 enemyPreviousPosition = Vector3.zero;
    private float enemyCheckTime = 0.5f;
    private float lastEnemyCheck = -1f;

    private PossibleTarget target;
    private int targetLowerThenSpottingTicks = 0;
    private int targetLowerThenSpottingMax = 2;

    private static bool debug = false;

    CallbackTargetDecided OnTargetDecided;

    void Start()
    {
        timeSinceLastCheck = Time.time + checkTime;
        zeroTime = UnityEngine.Random.Range(0f, lowAltitudeLimit);
        reloadTimeFactor = UnityEngine.Random.Range(0.9f, 1.1f);

        if (guns != null)
        {
            bulletSpeed = this.guns[0].BulletsSpeed;
        }

        if (FirstShooter == null)
        {
            FirstShooter = this.guns[0].GetFirstShooter();
        }

        randomX = UnityEngine.Random.Range(3f, lowAltitudeLimit);
        randomY = UnityEngine.Random.Range(3f, lowAltitudeLimit);

        if (!this.dynamicPosition) HelicopterLoader.Ref.RegisterMapObject(this.gameObject);

        if (this.baseDefence)
            this.Invoke("ReEvaluateOperationalForBaseDefense", 0.3f);
    }

    public void ApplyGunTurretProfile(GameData.GunTurretProfile turretProfile)
    {
        if (turretProfile == null)
        {
            return;
        }

        shootTime = turretProfile.shootPeriod;
        reloadTime = turretProfile.waitPeriod;
        aimingTime = turretProfile.aimingTime;
        detectRadius = turretProfile.heloRange;
        shootRadius = turretProfile.heloRange;
        targetInSightMaxForAccuracy = turretProfile.timeToMaxAccuracy;
    }

    #endregion

    public void ReEvaluateOperationalForBaseDefense()
    {
        if (Battlefield.IsSandboxGame())
        {
            NotOperational();
        }
        else
        {
            Operational(friendlyTeam);
        }
    }

    public void Operational(int t)
    {
        OperationWithTimeout(t);
    }

    public void SetOperationalTimeout(float timeout)
    {
        if (timeout != 0f) this.operationalTimeout = UnityEngine.Time.time + timeout;
    }

    public void OperationWithTimeout(int t, float timeout = 0f)
    {
        this.suppression = 0f;
        this.SetOperationalTimeout(timeout);
        this.team        = t;
        this.operational = true;
    }

    private void GoShootFriendlies()
    {
        debugShootFriendlies = true;
    }

    private void SuppressionEvent(float supRating)
    {
        this.suppression = Mathf.Clamp(suppression + (supRating / 100f), 0f, 1f);
    }

    private void SoldierPositionOwnerUpdate(int ownerID)
    {
        foreach (GunController gun in this.guns)
        {
            gun.UpdateRealOwner(ownerID, true);
        }
    }

    public void NotOperational()
    {
        operational      = false;
    }

    void FixedUpdate()
    {
        if (!operational)
        {
            return;
        }

        if (Time.time > timeSinceLastCheck)
        {
            timeSinceLastCheck = Time.time + checkTime;
            OnceInAwhile();
        }

        if (suppression > 0)
        {
            suppression = Mathf.MoveTowards(suppression, 0, Time.fixedDeltaTime * 1f / suppressionCooldown);
        }

        if (target != null)
        {
            if (!target.gameObject.activeSelf || target.IsDead())
            {
                LostTarget();
                return;
            }

            Vector3 enemyAimingPoint = target.GetCenterPosition();

            if (Time.time > lastEnemyCheck + enemyCheckTime)
            {
                if (enemyPreviousPosition != Vector3.zero && lastEnemyCheck != -1f)
                {
                    enemyMovement = (enemyAimingPoint - enemyPreviousPosition) / (Time.time - lastEnemyCheck);
                }

                enemyPreviousPosition = enemyAimingPoint;

                if (lastEnemyCheck != -1f)
                {
                    targetInSightFor += (Time.time - lastEnemyCheck);
                }

                lastEnemyCheck = Time.time;
            }

            float accuracyCoefficient = accuracyWhenStatic;
            if (target.GetRadioAltitude() < lowAltitudeLimit)
            {
                accuracyCoefficient = accuracyWhenLowAltitude;
            }
            else if (enemyMovement.magnitude < minSpeedForStatic)
            {
                accuracyCoefficient = accuracyWhenStatic;
            }
            else
            {
                Vector3 fromHeloToTurret = (transform.position - enemyAimingPoint);
                if (Vector3.Angle(fromHeloToTurret, enemyMovement) < lowAltitudeLimit)
                {
                    accuracyCoefficient = accuracyWhenFacing;
                }
                else
                {
                    accuracyCoefficient = accuracyWhenAvoiding;
                }
            }

            enemyAimingPoint += enemyMovement * (Vector3.Distance(transform.position, enemyAimingPoint) / bulletSpeed);

            float sizeCoefficient = Mathf.Max((targetInSightMaxForAccuracy + 0.75f * targetInSightMaxForAccuracy * (1 - target.GetSizeCoefficient())), targetInSightMaxForAccuracy);
            float wobble = maximumWobbling - (1-suppression) * accuracyCoefficient * (maximumWobbling-minimumWobbling) * Mathf.Min(targetInSightFor, sizeCoefficient) / sizeCoefficient;
            if (baseDefence)
                wobble = accuracyWhenStatic;

            float wobblingAzimuth   = wobble * (Mathf.PerlinNoise(randomX + Time.time, 0f) - 0.5f);
            float wobblingElevation = wobble * (Mathf.PerlinNoise(0f, randomY + Time.time) - 0.5f);

            enemyAimingPoint -= (this.FirstShooter.position - this.transform.position);

            Quaternion lookRotation = Quaternion.LookRotation(enemyAimingPoint - transform.position);
            float lookElevation = lookRotation.eulerAngles.x + wobblingElevation;
            if (lookElevation < 180)
            {
                lookElevation += 360;
            }
            float lookAzimuth = lookRotation.eulerAngles.y + wobblingAzimuth;
            
            Quaternion azimuthRotation          = Quaternion.Euler(transform.eulerAngles.x, lookAzimuth, transform.eulerAngles.z);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, azimuthRotation, 360f * Time.deltaTime / TimeToTurnOnTarget);

            if (lookElevation > topElevation && lookElevation < bottomElevation)
            {
                float maxElevationDif = 0f;
                               
                foreach (Transform barrel in barrels)
                {
                    Quaternion elevationRotation        = Quaternion.Euler(lookRotation.eulerAngles.x + wobblingElevation, barrel.eulerAngles.y, barrel.eulerAngles.z);
                    barrel.rotation = Quaternion.RotateTowards(barrel.rotation, elevationRotation, 360f * Time.deltaTime / TimeToTurnOnTarget);
                    if (Mathf.Abs(Mathf.DeltaAngle(barrel.eulerAngles.x, lookElevation)) > maxElevationDif)
                    {
                        maxElevationDif = Mathf.Abs(Mathf.DeltaAngle(barrel.eulerAngles.x, lookElevation));
                    }
                }
                
                float azimuthalCheck = Mathf.Abs(transform.eulerAngles.y - lookAzimuth);
                if (azimuthalCheck < 5f && maxElevationDif < 5f && Vector3.Distance(transform.position, target.GetCenterPosition()) < shootRadius)
                {
                    bool shootState = Shoot();
                    if (shootState)
                    {
                        var data = BattlefieldNotificationCenter.Instance.ShootingDataPool.Get();
                        data.Reset();
                        data.Shooter = this.transform;
                        data.Target = this.target.transform;
                        BattlefieldNotificationCenter.Instance.ShootingWasStarted.Invoke(data);
                        BattlefieldNotificationCenter.Instance.ShootingDataPool.Release(data);
                    }
                }
            }
            else
            {
                LostTarget();
            }


        }
    }

    private void OnceInAwhile()
    {
        if (target != null)
        {
            if (!target.gameObject.activeSelf || ((target is PhotonHelicopterBase) && target.gameObject.layer != (int)BuildingMask.Helicopter))
            {
                LostTarget();
            }
            else if ((Vector3.Distance(this.transform.position, target.GetCurrentPosition()) > ((shootRadius + detectRadius) / 2f) || (!debugShootFriendlies && target.GetTeam() == team)))
            {
                LostTarget();
            }
            else
            {
                if (target is PhotonHelicopterBase)
                {
                    if (Vector3.Distance(this.transform.position, target.GetCurrentPosition()) > ((PhotonHelicopterBase)target).GetSpottingDistance())
                    {
                        targetLowerThenSpottingTicks++;
                    }
                    else
                    {
                        targetLowerThenSpottingTicks = 0;
                    }
                }
                else
                {
                    targetLowerThenSpottingTicks = 0;
                }

                if (targetLowerThenSpottingTicks > targetLowerThenSpottingMax)
                {
                    LostTarget();
                }
                else
                {
                    Vector3 from = guns[0].GetFirstSlotWorldPosition();
                    Vector3 to = target.GetCenterPosition();
                    Vector3 toNormalized = (to - from).normalized;

                    if (Physics.Linecast(from + toNormalized * 0.2f, target.GetCenterPosition(), (int)Helper.ObstaclesLayers))
                    {
                        LostTarget();
                    }
                }
            }
        }

        if (!AreWeInCharge()) return;
        if (guns == null) return;
        if (operationalTimeout > Time.time) return;

        if (target == null)
        {
            int enemyTeam = team == 1 ? 2 : 1;

            if (debugShootFriendlies) enemyTeam = team;

            var airdrops = Battlefield.GetAirdropsInRange(enemyTeam, transform.position, detectRadius);
            airdrops.Sort((h1, h2) => Vector3.Distance(this.transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(this.transform.position, h2.GetCurrentPosition())));
            foreach(var airdrop in airdrops)
            {
                Vector3 airdropCenterPosition = airdrop.GetCenterPosition();
                Vector3 from = this.guns[0].GetFirstSlotWorldPosition();
                Vector3 to = airdropCenterPosition;
                Vector3 toNormalized = (to - from).normalized;

                if (!Physics.Linecast(from + toNormalized * 0.2f, airdropCenterPosition, (int)Helper.ObstaclesLayers))
                {
                    UnityEngine.Debug.Log("candidate " + airdrop.name + " is ok Airdrop target");
                    NewTarget(airdrop);
                    break;
                }
            }

            var ufos = Battlefield.GetUFOInRange(enemyTeam, transform.position, detectRadius);
            ufos.RemoveAll((u) => Vector3.Distance(this.transform.position, u.GetCurrentPosition()) > u.GetSpottingDistance());
            ufos.Sort((h1, h2) => Vector3.Distance(this.transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(this.transform.position, h2.GetCurrentPosition())));
            foreach (var ufo in ufos)
            {
                Vector3 ufoCenterPosition = ufo.GetCenterPosition();
                Vector3 from = this.guns[0].GetFirstSlotWorldPosition();
                Vector3 to = ufoCenterPosition;
                Vector3 toNormalized = (to - from).normalized;

                if (!Physics.Linecast(from + toNormalized * 0.2f, ufoCenterPosition, (int)Helper.ObstaclesLayers))
                {
                    UnityEngine.Debug.Log("candidate " + ufo.name + " is ok UFO target");
                    NewTarget(ufo);
                    break;
                }
            }

            var helicopters = Battlefield.GetPhotonHelicoptersInRange(enemyTeam, transform.position, detectRadius);
            
            var nightTimeCoef = Battlefield.IsNightMap() ? .75f : 1f;
            
            helicopters.RemoveAll((h) => Vector3.Distance(this.transform.position, h.GetCurrentPosition()) > (nightTimeCoef * h.GetSpottingDistance()));
            helicopters.Sort((h1, h2) => Vector3.Distance(this.transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(this.transform.position, h2.GetCurrentPosition())));
            foreach (var heli in helicopters)
            {
                Vector3 heliCenterPosition = heli.GetCenterPosition();
                Vector3 from = this.guns[0].GetFirstSlotWorldPosition();
                Vector3 to = heliCenterPosition;
                Vector3 toNormalized = (to - from).normalized;

                if (!Physics.Linecast(from + toNormalized * 0.2f, heliCenterPosition, (int)Helper.ObstaclesLayers))
                {
                    NewTarget(heli);
                    break;
                }
            }
        }
    }

    private void NewTarget(Airdrop drop)
    {
        target = drop;
        targetInSightFor = 0f;
        targetLowerThenSpottingTicks = 0;
    }

    private void NewTarget(UFOScript ufo)
    {
        target = ufo;
        targetInSightFor = 0f;
        targetLowerThenSpottingTicks = 0;
    }

    private void NewTarget(PhotonHelicopterBase phb)
    {
        target = phb;
        targetInSightFor = 0f;
        targetLowerThenSpottingTicks = 0;
        if (AreWeInCharge())
        {
            this.SendTarget(phb.GetActorId());
        }
    }

    private void LostTarget()
    {
        this.enemyMovement = Vector3.zero;
        this.enemyPreviousPosition = Vector3.zero;
        this.lastEnemyCheck = -1f;
        target = null;
        targetInSightFor = 0f;
        targetLowerThenSpottingTicks = 0;
    }

    private bool Shoot()
    {
        float effectiveShootTime = shootTime - suppression * shootTime * accuracyWhenAvoiding;
        float effectiveReloadTime = reloadTimeFactor * reloadTime + suppression * 2f * reloadTime;

        float cycleTime = Mathf.Repeat(Mathf.Abs(Time.time - zeroTime), effectiveShootTime + effectiveReloadTime);

        if (cycleTime < effectiveShootTime)
        {
            foreach (GunController gunController in guns)
            {
                gunController.Shoot();
            }

            return true;
        }
        return false;
    }

    private bool AreWeInCharge()
    {
        if (PhotonStarter.Ref != null && !PhotonStarter.Ref.IsLowestActorId())
        {
            return false;
        }

        return true;
    }

    private void ReceiveTarget()
    {
        if (AreWeInCharge())
        {
            // this shouldn't happen, that means that more than one players was in charge
            UnityEngine.Debug.Log("CONFLICT!!! GunTurretController " + this.name + " received target over network!");
            return;
        }
    }

    private void ReceiveStatus()
    {
        if (AreWeInCharge())
        {
            // this shouldn't happen, that means that more than one players was in charge
            UnityEngine.Debug.Log("CONFLICT!!! GunTurretController " + this.name + " received status over network!");
            return;
        }
    }

    public void RegisterTargetDecidedCallback(CallbackTargetDecided targetFunction)
    {
        OnTargetDecided = targetFunction;
    }

    private void SendTarget(int actorId)
    {
        if (!this.dynamicPosition)
        {
            if (PhotonStarter.Ref != null)
            {
                PhotonStarter.Ref.SendGunTurretTarget(this.transform.position, actorId);
            }
        }
        else
        {
            if (OnTargetDecided != null)
            {
                OnTargetDecided(actorId);
            }
        }
    }

    public void NetworkReceiveTarget(int targetId)
    {
        PhotonHelicopterBase phb = Battlefield.GetPhotonHelicopter(targetId);
        if (phb == null)
        {
            this.Log("cannot resolve new target, id = " + targetId);
            return;
        }
        NewTarget(phb);
    }

    protected void Log(string txt)
    {
        if (debug)
        {
            UnityEngine.Debug.Log("GunTurretController " + this.name + " at " 
                + this.transform.position +": " + txt);
        }
    }

    private void OnDrawGizmos()
    {
        if (debugShootFriendlies)
        {
            if (target == null)
            {
                Gizmos.color = Color.grey;
            }
            else
            {
                Gizmos.color = Color.red;
            }

            Gizmos.DrawWireSphere(this.transform.position + Vector3.up * 10f, 5f);
        }
    }
}
