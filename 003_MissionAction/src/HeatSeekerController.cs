/*
 * Runs an infrared missile launcher on a helicopter: it counts loaded missiles, reloads them from
 * a refill budget, and locks onto enemy helicopters. For the locally controlled owner only, a
 * repeating HeatCheck picks the enemy closest to the nose inside a search cone and counts how many
 * ticks in a row it stays visible. Once that count reaches a per-target threshold the lock is
 * ready, and DeployMissile spends a missile and hands the target to the spawned SAMBehaviour. An
 * enemy countermeasure event resets the count and can blind the seeker for a few seconds. The
 * obscured counters get new crypto keys from time to time while no reload is pending.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class HeatSeekerController : ArmamentController
{
    /// <summary>
    /// Missiles per second of reload. RefillWeapons multiplies by it and GetTimeTillFullRefill
    /// divides by it, so 3 missing missiles take 3 / 0.3 = 10 seconds.
    /// </summary>
    public static float AA_RELOAD_SPEED = 0.3f;
    public GameObject missilePrefab;
    public Transform[] spawnPoint;
    [Tooltip("Укажите трубы ракет для систем с четырьмя трубами запуска")]
    public Transform[] missiles;
    [Tooltip("Должно хватать объекта камеры сеть - оптимум слои камера Helicopters (12)")]
    public LayerMask heatLayers;
    /// <summary>
    /// Loaded missile count. After each decrement it is also the index of the tube just emptied in
    /// missiles and spawnPoint.
    /// </summary>
    ObscuredInt amount = 0;
    float ammoAddInterval = 1;
    int enemyTeam;

    public ObscuredInt maxAmount = 4;

    [Tooltip("Угол поворота вправо/влево от направления вертолета при поиске цели")]
    public float maxSector = 37;
    [Tooltip("Минимальная дистанция поиска")]
    public float mindistance = 25;
    [Tooltip("Радиус сети поиска")]
    public float radius = 70;
    [Tooltip("Растояние на которое при поиск пространство сдвигам на направление вертолета + для поиска")]
    public float distance = 200;
    [Tooltip("Число проверок обязательного трека, после которых цель считается распознаной")]
    public int checkAmount = 12;
    [Tooltip("Время в сукундах между трека сигнатуры")]
    public float checkInterval = 0.25f;
    [Tooltip("Угол через который ракенета с направлением на трек, сигнатура пытаться нового обнаружения, даже если если цель по всем проверкам")]
    public float dropAngle = 60;
    [Tooltip("Дистанционный указатель, когда пытаться делать обнаружения, даже если петля занята отлипать")]
    public float dropDistance = 700;
    
    /// <summary>
    /// Reload budget as a float. Update takes one whole unit at a time while (int)ammoToAdd &gt; 0.
    /// </summary>
    float ammoToAdd;
    float nextAmmoAddStep;
    float nextRandomTime;

    /// <summary>
    /// Number of confirmations the current target needs before the lock counts as ready. It is
    /// recomputed after every HeatCheck.
    /// </summary>
    int checkAmountForCurrentTarget = 12;

    PhotonLocalHelicopter plh;
    ModelBehaviour modelBeh;

    int ownerId;
    /// <summary>
    /// Game time until which HeatCheck clears any lock. A countermeasure sets it
    /// heatSeekerFriedTime seconds ahead.
    /// </summary>
    float heatSeekerFried = 0f;
    float heatSeekerFriedTime = 3f;
    /// <summary>
    /// Consecutive HeatCheck ticks the current target has stayed visible. Readiness and IsReady
    /// both read it.
    /// </summary>
    int checks = 0;
    PhotonHelicopterBase CurrentTarget = null;
    /// <summary>
    /// Round-robin index into spawnPoint, used only when no tube transforms are set.
    /// </summary>
    int spIndex;

    void OnEnable()
    {
        // The event is static, so it is subscribed only while the component is enabled and removed
        // in OnDisable.
        PhotonRemoteHelicopter.OnIRCMSucceeded += EnemyIRCMSucceeded;
    }

    void OnDisable()
    {
        PhotonRemoteHelicopter.OnIRCMSucceeded -= EnemyIRCMSucceeded;
    }


    // PhotonBehaviour's post-Awake, after the owner and team is set
    protected override void PostAwake()
    {
        // Fills the magazine. RandomizeCryptoKey re-encrypts the stored value under a fresh key
        // without changing the value.
        amount = maxAmount;
        amount.RandomizeCryptoKey();
        maxAmount.RandomizeCryptoKey();
        // The first key rotation waits 30 to 50 seconds; later rotations in Update come every 0.4
        // to 2.1 seconds.
        nextRandomTime = Time.time + Random.Range(30.0f, 50.0f);
    }

    public override bool Shoot()
    {
        // Shoot never launches anything; missiles leave through DeployMissile.
        return false;
    }

    public override bool IsEmpty()
    {
        return amount <= 0;
    }

    public override void RefillWeaponsPartial()
    {
    }

    public override void RefillWeapons()
    {
        // Adds WEAPON_REFILL_COOLDOWN × 0.3 missiles to the budget. A cooldown of 10, for example,
        // gives 3 missiles, which Update then releases one per second.
        ammoToAdd += LandingBayController.WEAPON_REFILL_COOLDOWN * AA_RELOAD_SPEED;
    }

    public override float GetTimeTillFullRefill()
    {
        return (MaxAmount() - Amount()) / AA_RELOAD_SPEED;
    }

    void Update()
    {
        // Releases one missile per ammoAddInterval (1 s). The budget unit is spent even when
        // amount is already at maxAmount, because of the clamp.
        if ((int)ammoToAdd > 0 && Time.time > nextAmmoAddStep)
        {
            ammoToAdd--;
            nextAmmoAddStep = Time.time + ammoAddInterval;
            amount = (amount + 1 > maxAmount ? maxAmount : amount + 1);

            // Shows the tube meshes again for the new count.
            ActivateMissiles();
        }

        // Key rotation runs only while no reload budget remains.
        if (ammoToAdd == 0 && Time.time > nextRandomTime)
        {
            amount.RandomizeCryptoKey();
            maxAmount.RandomizeCryptoKey();
            nextRandomTime = Time.time + Random.Range(0.4f, 2.1f);
        }
    }

    public void NetworkMissileLaunch()
    {
        // Records a launch without checking IsReady. After the decrement, amount points at the
        // tube that fired, which is then hidden.
        --amount;

        if (missiles != null && missiles.Length > 0)
        {
            missiles[amount].gameObject.SetActive(false);
        }
    }

    void ActivateMissiles()
    {
        if (missiles != null && missiles.Length > 0)
        {
            // Activates tubes 0 to amount − 1. Tubes at higher indices are left as they are.
            for (int i = 0, ilen = amount; i < ilen; ++i)
            {
                missiles[i].gameObject.SetActive(true);
            }
        }
    }

    public override int Amount()
    {
        return amount;
    }

    public override int MaxAmount()
    {
        return maxAmount;
    }

    protected override void PostOwnerReceived(GameObject go)
    {
        // This instance ID is passed to every launched missile as its owner.
        ownerId = go.GetInstanceID();
        modelBeh = go.GetComponent<ModelBehaviour>();
        // Any team other than Ally gets Ally as its enemy team.
        if (modelBeh.GetTeam() == (int)BFTeam.Ally)
        {
            enemyTeam = (int)BFTeam.Enemy;
        }
        else
        {
            enemyTeam = (int)BFTeam.Ally;
        }
        // Only a non-remote owner starts the seeker. Remote copies never run HeatCheck, so their
        // CurrentTarget stays null. The first run comes after checkInterval and repeats at the
        // same period.
        if (!modelBeh.IsRemote())
        {
            plh = go.GetComponent<PhotonLocalHelicopter>();
            InvokeRepeating("HeatCheck", checkInterval, checkInterval);
        }
    }

    public bool IsReady
    {
        get
        {
            return CurrentTarget != null && checks >= GetLastCheckAmountForTarget();
        }
    }

    public override Vector3 DirectionVector()
    {
        // Points at the target once Readiness is above zero, that is, from the third confirmation
        // on. Otherwise it returns the launcher's forward.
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
    /// Tiered lock strength. With a threshold of 12: 0–2 checks give 0, 3–5 give 1, 6–11 give 50,
    /// and 12 or more give 100.
    /// </summary>
    public float Readiness()
    {
        if (checks <= 2)
        {
            return 0f;
        }

        if (checks < (GetLastCheckAmountForTarget() / 2))
        {
            return 1f;
        }

        if (checks < GetLastCheckAmountForTarget())
        {
            return 50f;
        }

        return 100f;
    }

    int GetLastCheckAmountForTarget()
    {
        return checkAmountForCurrentTarget;
    }
    void RecalculateCheckAmountForCurrentTarget()
    {
        if (CurrentTarget == null)
        {
            checkAmountForCurrentTarget = checkAmount;
            return;
        }

        // Example with checkAmount 12: a size coefficient of 0.5 gives floor(1.8) = 1, and
        // altitude 30 gives 12 × 30 / 60 = 6. Hovering halves the size term to (int)0.5 = 0, so
        // the threshold is 12 + 0 + 6 = 18. Altitude of 60 or more, or a size coefficient of 1 or
        // more, adds nothing.
        int targetSizeFactor = Mathf.Max(0, Mathf.FloorToInt(0.3f * checkAmount * ((1f - CurrentTarget.GetSizeCoefficient()))));
        int targetAltitudeFactor = Mathf.Max(0, Mathf.FloorToInt(12f * (60f - CurrentTarget.GetRadioAltitude()) / 60f));
        int targetHoverFactor = (int)((CurrentTarget.IsHelicopterHovering() ? 0.5f : 1f) * targetSizeFactor);

        checkAmountForCurrentTarget = checkAmount + targetHoverFactor + targetAltitudeFactor;
    }

    float GetAcquisitionDistance()
    {
        if (CameraQualityScript.Ref != null)
        {
            // Uses the larger of distance and the camera's visibility minus 20. A visibility of
            // 500 gives 480 if that exceeds distance.
            return Mathf.Max(distance, CameraQualityScript.Ref.MaximumVisibilityDistance - 20f);
        }

        return distance;
    }

    void HeatCheck()
    {
        // Clears the lock when the magazine is empty, the seeker is blinded, or the owner's
        // current weapon index is not 5.
        if ((amount <= 0) || (heatSeekerFried >= Time.time) || plh.GetCurrentWeapon() != 5)
        {
            checks = 0;
            CurrentTarget = null;
            return;
        }

        Vector3 fwd = transform.forward;

        // already locked on someone
        // check whether we need to drop the lock...
        if (CurrentTarget != null && checks >= GetLastCheckAmountForTarget())
        {
            if (CurrentTarget.GetTeam() != enemyTeam || !InsideLockingCone(CurrentTarget.GetCenterPosition(), transform.position, fwd, dropAngle, radius) || Vector3.Distance(CurrentTarget.GetCenterPosition(), transform.position) > GetAcquisitionDistance())
            {
                Debug.Log("HeatSeeker dropped target because of angle " + Vector3.Angle(CurrentTarget.GetCenterPosition() - transform.position, fwd) +
                          ", distance " + Vector3.Distance(CurrentTarget.GetCenterPosition(), transform.position) +
                          " or team: " + CurrentTarget.GetTeam());
                CurrentTarget = null;
                checks = 0;
                return;
            }

            RaycastHit hitInfo;
            // The line starts 5 units ahead of the launcher. A hit whose layer is outside
            // heatLayers counts as an obstruction; hits on heatLayers do not.
            if (Physics.Linecast(transform.position + fwd * 5f, CurrentTarget.GetCenterPosition(), out hitInfo) && !heatLayers.Contains(hitInfo.collider.gameObject.layer))
            {
                Debug.Log("HeatSeeker dropped target, " + hitInfo.collider.gameObject.name + " is in the way!");
                CurrentTarget = null;
                checks = 0;
                return;
            }

            // Checks stop rising once the lock is complete. The threshold is still recomputed, so
            // a change in the target's altitude can move it above checks again and send the next
            // tick back to the search branch.
            RecalculateCheckAmountForCurrentTarget();
        }
        else
        {
            // Search branch: collects enemies in range that are inside the maxSector cone and have
            // a clear line.
            List<PhotonHelicopterBase> vs = Battlefield.GetPhotonHelicoptersInRange(enemyTeam, transform.position, GetAcquisitionDistance());
            List<PhotonHelicopterBase> vss = new List<PhotonHelicopterBase>();

            for (int v = 0; v < vs.Count; v++)
            {
                PhotonHelicopterBase t = vs[v];
                Vector3 dir = (t.GetCenterPosition() - transform.position);

                if (!InsideLockingCone(t.GetCenterPosition(), transform.position, fwd, maxSector, radius))
                {
                    continue;
                }

                RaycastHit hitInfo;
                if (Physics.Linecast(transform.position + fwd * 5f, t.GetCenterPosition(), out hitInfo) && !heatLayers.Contains(hitInfo.collider.gameObject.layer))
                {
                    continue;
                }

                // Keeps each helicopter only once, even if the range query lists it twice.
                if (!vss.Contains(t))
                {
                    vss.Add(t);
                }
            }

            // old target is still there, increase the counter
            if (CurrentTarget != null && vss.Contains(CurrentTarget))
            {
                checks++;
            }
            else
            {
                // lost the target, start over
                CurrentTarget = null;
                checks = 0;

                // there are potential targets
                float dotRef = 0f;
                // Picks the candidate with the smallest angle to forward. dotRef and dot hold
                // angles in degrees, and on a tie the earlier candidate stays.
                foreach (PhotonHelicopterBase v in vss)
                {
                    if (CurrentTarget == null)
                    {
                        CurrentTarget = v;
                        dotRef = Vector3.Angle(CurrentTarget.GetCenterPosition() - transform.position, fwd);
                    }
                    else
                    {
                        float dot = Vector3.Angle(v.GetCenterPosition() - transform.position, fwd);
                        if (dot < dotRef)
                        {
                            CurrentTarget = v;
                            dotRef = dot;
                        }
                    }
                }

                if (CurrentTarget != null)
                {
                    // A new target starts at one confirmation.
                    checks = 1;
                }
            }

            RecalculateCheckAmountForCurrentTarget();
        }
    }

    bool InsideLockingCone(Vector3 targetPosition, Vector3 ourPosition, Vector3 forwardDirection, float maxAngle, float maxRadius)
    {
        // Angle test first. Then the distance from the target to a point on the forward axis at
        // the same range: a target 200 away at 10° is about 34.9 off axis, which passes a radius
        // of 70, while one at 30° is about 103.5 off axis and fails even though 30 is below 37.
        if (Vector3.Angle(targetPosition - ourPosition, forwardDirection) < maxAngle)
        {
            float distance = Vector3.Distance(targetPosition, ourPosition);
            Vector3 centerOfCone = ourPosition + forwardDirection.normalized * distance;
            if (Vector3.Distance(centerOfCone, targetPosition) < maxRadius)
            {
                return true;
            }
        }

        return false;
    }

    void EnemyIRCMSucceeded(PhotonRemoteHelicopter heli)
    {
        // re-search for a target
        if (CurrentTarget == heli && Vector3.Distance(transform.position, CurrentTarget.GetCenterPosition()) < 700f)
        {
            checks = 0;
            if (Vector3.Distance(transform.position, CurrentTarget.GetCenterPosition()) < 400f)
            {
                heatSeekerFried = Time.time + heatSeekerFriedTime;
            }
        }
    }

    public GameObject DeployMissile()
    {
        // Launches only with a complete lock and at least one missile loaded.
        if (IsReady && amount > 0)
        {
            --amount;
            Transform t;
            if (missiles != null && missiles.Length > 0)
            {
                // With tubes, the decremented amount indexes both missiles and spawnPoint, so the
                // two arrays are paired by index.
                missiles[amount].gameObject.SetActive(false);
                t = spawnPoint[amount];
            }
            else
            {
                t = spawnPoint[spIndex];
                spIndex++;

                if (spIndex >= spawnPoint.Length)
                {
                    spIndex = 0;
                }
            }

            GameObject go = missilePrefab.Spawn(Helper.RocketsRoot, t.position + transform.forward * 5f, Quaternion.LookRotation(transform.forward));
            // BattleGeneration 0 gives 0.25; each generation subtracts 0.5.
            float guidanceTime = 0.25f - PlayerData.BattleGeneration * 0.5f;

            go.GetComponent<SAMBehaviour>().AirLaunch(CurrentTarget, ownerId, guidanceTime, modelBeh.GetLastPosition().GetForwardSpeed());

            // Every launch restarts the confirmation count. The target is kept only while missiles
            // remain.
            if (amount > 0)
            {
                checks = 0;
            }
            else
            {
                checks = 0;
                CurrentTarget = null;
            }

            return go;
        }

        return null;
    }

    ///////
    /// Must override

    protected override int GetShortnameIndex(string shortName)
    {
        // Linear search of the missile name table; returns -1 when the name is absent.
        for (int i = 0; i < GameData.MissileShortNames.Length; ++i)
        {
            if (GameData.MissileShortNames[i] == shortName)
            {
                return i;
            }
        }
        return -1;
    }
}
