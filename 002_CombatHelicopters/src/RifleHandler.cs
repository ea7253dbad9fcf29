/*
 * Drives a soldier's rifle on timers: it picks enemy helicopters or, in historic and mission
 * modes, enemy soldiers, checks line of sight, aims the shooting point with a random miss and
 * fires the gun. Start subscribes to the WarriorController's events and schedules both searches
 * with Invoke, and the death event cancels them. Air and ground fire keep separate cooldowns in
 * nextShootTime and nextGroundShoot, so one kind of shot does not delay the other.
 */
using UnityEngine;

using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;

public class RifleHandler : MonoBehaviour {

    public Transform shootingPoint;
    public GunController gun;

    public float airShootingIntervalMin = 1.25f;
    public float airShootingIntervalMax = 3.0f;
    public float airDistance = 300f;
    /// <summary>
    /// Half-range of the random aim error on each axis; a zero vector makes every shot dead on.
    /// </summary>
    public Vector3 maxMiss = Vector3.zero;

    /// <summary>
    /// When true, both searches target the warrior's own team instead of the opposing one.
    /// </summary>
    private bool debugShootAtFriendlies = false;

    private WarriorController warrior;
    /// <summary>
    /// Used for the lead calculation until FindOutBulletSpeed copies the gun's value 0.3 s after
    /// Start.
    /// </summary>
    private float bulletSpeed = 800f;
    private float nextShootTime = 0;
    private float nextGroundShoot = 0;

	void Start () {
        warrior = GetComponent<WarriorController>();

        warrior.OnRunFinished += RunFinished;
        warrior.OnSoldierDead += WarriorDead;
        Invoke("FindOutBulletSpeed", 0.3f);

        CancelInvoke("LookForAirTargetAndShoot");
        // The air search waits 15 s, then runs every 0.5 s, and each run returns at once while the
        // air cooldown is pending.
        InvokeRepeating("LookForAirTargetAndShoot", 15.0f, 0.5f);

        CancelInvoke("LookForEnemyInfantryAroundAndShoot");
        // The ground search is scheduled only in historic or mission play, starting after 3 s and
        // repeating every second.
        if (PlayerData.IsHistoric || PlayerData.IsMission) {
            InvokeRepeating("LookForEnemyInfantryAroundAndShoot", 3.0f, 1f);
        }
    }

    void FindOutBulletSpeed() {
        bulletSpeed = gun.BulletsSpeed;
    }

    void RunFinished() {
    }

    void WarriorDead() {
        CancelInvoke("LookForAirTargetAndShoot");
        CancelInvoke("LookForEnemyInfantryAroundAndShoot");
    }

    void LookForAirTargetAndShoot() {
        // Оружие недавно уже стреляло, не ищем новую цель
        if(Time.time < nextShootTime) return;

        // Any team other than TeamA is treated as TeamB here, so its opponent is TeamA.
        EnhancedNationTeam targetTeam = (warrior.GetTeam() == EnhancedNationTeam.TeamA) ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
        if(debugShootAtFriendlies) targetTeam = warrior.GetTeam();

        var helicoptersInRange = Battlefield.GetPhotonHelicoptersInRange(targetTeam, transform.position, airDistance);
        
        if (helicoptersInRange.Count > 0) {
            // Nearest helicopters come first, so the closest one with a clear line is chosen and
            // at most one shot is fired per call.
            helicoptersInRange.Sort((h1, h2) => {
                return Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition()));
            });

            foreach (var h in helicoptersInRange) {
                if (CheckTarget(h, airDistance)) {
                    ShootAtAir(h);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rejects inactive or dead targets before the costlier range and raycast test.
    /// </summary>
    bool CheckTarget(PossibleTarget targ, float range) {
        if (!targ.gameObject.activeSelf)
            return false;
        if (targ.IsDead())
            return false;
        
        return CheckTargetHeavy(targ.GetCenterPosition(), Vector3.zero, range);
    }

    /// <summary>
    /// Range is measured from the soldier's transform, but line of sight is traced from the
    /// shooting point.
    /// </summary>
    bool CheckTargetHeavy(Vector3 targPoint, Vector3 offset, float range) {
        if (Vector3.Distance(targPoint, transform.position) > range)
            return false;

        Vector3 goodPoint = targPoint + offset;
        Vector3 fromPoint = shootingPoint.position;

        Vector3 fromTargPrenormed = (goodPoint - fromPoint).normalized;
        // The segment is trimmed by 1.5 m at the muzzle and 6 m before the target, so colliders
        // within those distances do not count; any ObstaclesLayers hit in between fails the check.
        if (Physics.Linecast(fromPoint + (fromTargPrenormed * 1.5f), goodPoint - 6.0f * fromTargPrenormed, Helper.ObstaclesLayers))
            return false;

        return true;
    }

    void ShootAtAir(PhotonHelicopterBase targ) {
        Quaternion rot = Quaternion.LookRotation(targ.GetCenterPosition() - shootingPoint.position);
        // Only yaw is turned toward the target; pitch comes from the shooting point's own LookAt
        // below.
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, rot.eulerAngles.y, transform.eulerAngles.z);

        float distanceToTarget = Mathf.Max(1.0f, Vector3.Distance(targ.GetCenterPosition(), shootingPoint.position));
        // For example, 400 m at 800 m/s gives 0.5 s, so the aim point is moved ahead by half a
        // second of the target's forwardMovement.
        float travelTime = distanceToTarget / bulletSpeed;
        // The miss grows with distance relative to airDistance but never drops below 15 percent of
        // maxMiss: at 150 of 300 m the factor is 0.5, at 30 m it is 0.15 rather than 0.1.
        var miss = Mathf.Max(0.15f, distanceToTarget / airDistance) * new Vector3(Random.Range(-maxMiss.x, maxMiss.x), Random.Range(-maxMiss.y, maxMiss.y), Random.Range(-maxMiss.z, maxMiss.z));
        var goodPoint = targ.GetCenterPosition() + travelTime * targ.GetLastPosition().forwardMovement + miss;

        shootingPoint.LookAt(goodPoint);
        gun.Shoot();
        nextShootTime = Time.time + Random.Range(airShootingIntervalMin, airShootingIntervalMax);

        // On lower historic difficulties, an enemy rifleman within 1000 m of the main camera
        // reveals itself for 3 s each time it fires at air.
        if (PlayerData.IsHistoric && PlayerData.HistoricSettings.Difficulty < 3) {
            if (Vector3.Distance(transform.position, Camera.main.transform.position) < 1000f) {
                if (warrior.Team != PlayerData.CurrentTeam) {
                    float timeToStayPainted = 3f;
                    warrior.PaintForNext(timeToStayPainted);
                    MatchLogic.Instance.SkyScanner.SoldierSpotted(warrior.id, timeToStayPainted);
                }
            }
        }
    }

    void LookForEnemyInfantryAroundAndShoot() {
        if (Time.time < nextGroundShoot)
            return;
        // Squared distances are compared, so soldiers more than 1500 m from the main camera skip
        // ground fire.
        if ((Camera.main.transform.position - transform.position).sqrMagnitude > 1500.0f * 1500.0f)
            return;

        EnhancedNationTeam targetTeam = (warrior.GetTeam() == EnhancedNationTeam.TeamA) ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
        if(debugShootAtFriendlies) targetTeam = warrior.GetTeam();

        // 600 m with the default airDistance; missions use a fixed 200 m.
        var distance = 2 * airDistance;

        if (PlayerData.IsMission) {
            distance = 200;
        }

        var warriasInRange = Battlefield.GetSoldiersInRange(targetTeam, transform.position, distance);
        
        if (warriasInRange.Count > 0) {
            bool shot = false;
            // Up to four random picks, with repeats possible; the first pick that passes
            // CheckTarget is shot.
            for(int i = 1; !shot && i < 5; i++) {
                var candidate = warriasInRange.Random();
                if (CheckTarget(candidate, distance)) {
                    ShootAtEnemySoldier(candidate);
                    shot = false;
                    break;
                }
            }
        }
    }

    void ShootAtEnemySoldier(WarriorController targ) {
        // Vertical error is only upward, from 0 to maxMiss.y, unlike the symmetric horizontal
        // axes.
        var miss = 1.0f * new Vector3(Random.Range(-maxMiss.x, maxMiss.x), Random.Range(0, maxMiss.y), Random.Range(-maxMiss.z, maxMiss.z));
        var goodPoint = targ.GetCenterPosition() + miss;

        shootingPoint.LookAt(goodPoint);
        gun.Shoot();
        // The ground cooldown is three times an air interval: 3.75 to 9 s with the default 1.25 to
        // 3 s.
        nextGroundShoot = Time.time + 3.0f * Random.Range(airShootingIntervalMin, airShootingIntervalMax);
    }
}
