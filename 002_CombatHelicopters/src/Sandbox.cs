/*
 * Builds a static table of named waypoint routes from scene children, draws those routes in the
 * editor, and drives anti-aircraft turrets. PathMap.Start fills two static collections, and the
 * static queries read only those collections, so before any Start has run they return null, false
 * or 0. GunTurretController does nothing until Operational is called. From then on, FixedUpdate
 * runs OnceInAwhile every checkTime seconds. OnceInAwhile drops invalid targets and, only on the
 * client that is in charge, searches for a new one. Every physics step the turret leads and aims
 * at its target with noise-based wobble and fires the guns through the duty cycle in Shoot.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Beebyte.Obfuscator;
using JetBrains.Annotations;
using CombatHelicopters.Common;
using CombatHelicopters.Mobs.Air;
using CombatHelicopters.Photon;

/// <summary>
/// Each direct child that carries a Pathshoulder or WayBuilder becomes one route. A route is the
/// world positions of that child's own children, kept in hierarchy order and stored under the
/// child's name.
/// </summary>
[Skip]
public class PathMap : MonoBehaviour
{
    public List<Transform> additionalPathMaps;
    /// <summary>
    /// Static and shared by every PathMap instance. Holds the position of every point whose name
    /// starts with "Anchor", across all routes, and may hold duplicates.
    /// </summary>
    private static List<Vector3> routeAnchors = new List<Vector3>();
    /// <summary>
    /// The lists are stored by reference, so the list that GetPath(name) returns is the same object
    /// kept here.
    /// </summary>
    private static Dictionary<string, List<Vector3>> pathmap = new Dictionary<string, List<Vector3>>();

    // Use this for initialization
    void Start()
    {
        // Clearing the static state first means a second PathMap's Start replaces whatever an
        // earlier one had loaded.
        routeAnchors.Clear();
        pathmap.Clear();

        foreach (Transform route in transform)
        {
            Pathshoulder shoulder = route.GetComponent<Pathshoulder>();
            WayBuilder wayBuilder = route.GetComponent<WayBuilder>();
            if (shoulder != null || wayBuilder != null)
            {
                List<Vector3> plist = new List<Vector3>();
                foreach (Transform point in route)
                {
                    plist.Add(point.position);
                    if (point.name.StartsWith("Anchor"))
                    {
                        routeAnchors.Add(point.position);
                    }
                }

                // Dictionary.Add throws ArgumentException if two routes under this object share a
                // name. The extra maps below check for this first.
                pathmap.Add(route.name, plist);

            }
        }


        if (additionalPathMaps != null && additionalPathMaps.Count > 0)
        {
            foreach (Transform extraMap in additionalPathMaps)
            {

                foreach (Transform route in extraMap)
                {
                    // Extra maps take only Pathshoulder routes; a route that has only a WayBuilder
                    // is skipped here.
                    if (route.GetComponent<Pathshoulder>() == null)
                        continue;

                    List<Vector3> plist = new List<Vector3>();
                    foreach (Transform tr in route)
                    {
                        plist.Add(tr.position);
                        if (tr.name.StartsWith("Anchor"))
                        {
                            routeAnchors.Add(tr.position);
                        }
                    }

                    // The first route with a given name wins. A later duplicate is logged and
                    // dropped, but its anchors were already added to routeAnchors above.
                    if (!pathmap.ContainsKey(route.name))
                        pathmap.Add(route.name, plist);
                    else
                        UnityEngine.Debug.LogErrorFormat("PathMap already contains path {0}", route.name);
                }
            }
        }
    }

    /// <summary>
    /// List.Contains compares with Vector3.Equals, which is exact, so the point must equal a stored
    /// anchor in every component; a nearby point gives false.
    /// </summary>
    public static bool IsPathAnchor(Vector3 point)
    {
        if (routeAnchors.Contains(point))
            return true;

        return false;
    }

    /// <summary>
    /// Sums the Vector2 distances between the GetXZ values of consecutive points. An unknown name,
    /// or a route of zero or one point, gives 0.
    /// </summary>
    public static float GetPathLength(string name)
    {
        var path = GetPath(name);

        if (path == null)
            return 0f;

        float length = 0f;
        for (int i = 1, c = path.Count; i < c; i++)
        {
            length += Vector2.Distance(path[i].GetXZ(), path[i - 1].GetXZ());
        }

        return length;
    }


    [CanBeNull]
    public static List<Vector3> GetPath([CanBeNull]string name)
    {
        // Null or empty names return null without a lookup.
        if (string.IsNullOrEmpty(name))
            return null;

        if (pathmap.ContainsKey(name))
            return pathmap[name];

        return null;
    }

    /// <summary>
    /// First looks for a stored route running from lzStart to lzEnd and returns that stored list
    /// itself. Failing that, it looks for a route running the other way and returns a new reversed
    /// copy. Each route must have at least one point, because path[0] and path[Count-1] are indexed
    /// directly. If several routes match, the one returned depends on the dictionary's enumeration
    /// order.
    /// </summary>
    public static List<Vector3> GetPath(LandingZone lzStart, LandingZone lzEnd)
    {
        foreach (KeyValuePair<string, List<Vector3>> pair in PathMap.pathmap)
        {
            var path = pair.Value;
            if (lzStart.IsRoutePointClose(path[0]) && lzEnd.IsRoutePointClose(path[path.Count - 1]))
            {
                return path;
            }
        }
        foreach (KeyValuePair<string, List<Vector3>> pair in PathMap.pathmap)
        {
            var path = pair.Value;
            if (lzStart.IsRoutePointClose(path[path.Count - 1]) && lzEnd.IsRoutePointClose(path[0]))
            {
                List<Vector3> reversed = new List<Vector3>();
                // Walks from the last index down; for example A,B,C becomes C,B,A.
                for (int i = path.Count; i > 0; i--)
                    reversed.Add(path[i - 1]);
                return reversed;
            }
        }

        // The caller gets null after this log and must handle it.
        Debug.LogError("PathMap.GetPath cant find path between " + lzStart.GetName() + " and " + lzEnd.GetName());

        return null;
    }
}

/// <summary>
/// Editor gizmo for a route. Consecutive children are joined by lines; the first point gets a
/// radius-5 sphere and the last a 5-unit cube. Anchor points get a radius-5 sphere plus a line to
/// the last point, and other points get a radius-2 sphere.
/// </summary>
[Skip]
public class Pathshoulder : MonoBehaviour
{
    public Color color = Color.green;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnDrawGizmos()
    {
        Gizmos.color = color;

        Vector3 prev = Vector3.zero;
        int childNumber = 1;
        foreach (Transform child in transform)
        {
            // Vector3.zero marks "no previous point", so no segment is drawn from a child that
            // sits exactly at the world origin.
            if (prev != Vector3.zero)
                Gizmos.DrawLine(prev, child.position);
            // With a single child this first branch wins, so that point is drawn as a sphere, not
            // a cube.
            if (childNumber == 1)
            {
                // first point
                Gizmos.DrawWireSphere(child.position, 5);

            }
            else if (childNumber == transform.childCount)
            {
                // last point
                Gizmos.DrawWireCube(child.position, new Vector3(5, 5, 5));
            }
            else if (child.name.StartsWith("Anchor"))
            {
                Gizmos.DrawWireSphere(child.position, 5);
                // link to the last point
                Gizmos.DrawLine(transform.GetChild(transform.childCount - 1).position, child.position);
            }
            else
            {
                Gizmos.DrawWireSphere(child.position, 2);
            }
            prev = child.position;
            childNumber++;
        }
    }
}

/// <summary>
/// Marker component; its Start and Update have empty bodies.
/// </summary>
[Skip]
public class TurnaroundPoint : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

/// <summary>
/// Управляет турелями зенитных пушек и турелями вертолета
/// по двум крайним положениям осуществляет угловое сглаживание (slerp) поворота из одного положения в другое 
/// </summary>
/// 
[SkipRename]
public class GunTurretController : MonoBehaviour
{
    /// <summary>
    /// Set in Start from guns[0]. FixedUpdate uses its offset from the pivot to shift the aim
    /// point.
    /// </summary>
    public Transform FirstShooter { get; private set; }

    [SkipRename]
    public int friendlyTeam = 1;
    /// <summary>
    /// Limits for pitch after FixedUpdate maps it into 180..540. With 300 and 370, the target may
    /// be up to 60 degrees above the horizontal and just under 10 below it. Outside that window the
    /// target is dropped.
    /// </summary>
    [SkipRename]
    public float topElevation = 300f;
    [SkipRename]
    public float bottomElevation = 370f;
    [SkipRename]
    public float traverse = 360f;
    [SkipRename]
    public float checkTime = 2f;   // корректировка наведения раз в n секунд
    /// <summary>
    /// detectRadius bounds the search; shootRadius bounds firing. OnceInAwhile drops a target
    /// beyond their average, which is 750 with the defaults.
    /// </summary>
    [SkipRename]
    public float detectRadius = 1000f;
    [SkipRename]
    public float shootRadius = 500f;
    [SkipRename]
    public float aimingTime = 1f;  //секунд требуется для наведения (пролета половины диапа возвышений, после отклонения цели)
    [SkipRename]
    public float shootTime = 2f; //сколько секунд ведет огонь турель
    [SkipRename]
    public float reloadTime = 1.0f; //сколько секунд турель не ведет огонь

    /// <summary>
    /// Static switch for Log; with it off, Log prints nothing.
    /// </summary>
    private static bool debug = false;

    [SkipRename]
    public bool debugShootFriendlies = false;

    /// <summary>
    /// Stationary turrets register with HelicopterLoader and report targets through PhotonStarter.
    /// Dynamic ones report through the OnTargetDecided callback.
    /// </summary>
    [SkipRename]
    public bool dynamicPosition = false;

    /// <summary>
    /// Forces the smallest wobble. Start also schedules ReEvaluateOperationalForBaseDefense for a
    /// turret with this set.
    /// </summary>
    [SkipRename]
    public bool baseDefence = false;

    [SkipRename]
    [Tooltip("Турели или компоненты которые поднимаются вместе с турелями (например ЗРК модуль связаный с турелью)")]
    public Transform[] barrels; // кто еще поднимается из компонентов игрового объекта

    [SkipRename]
    [Tooltip("Шурикены у которых надо запускать стрельбу")]
    public GunController[] guns; // кто должен получить приказ на стрельбу


    /// <summary>
    /// Holds an absolute Time.time deadline, not an elapsed time: OnceInAwhile runs once Time.time
    /// passes it.
    /// </summary>
    private float timeSinceLastCheck = 0.0f; //сколько прошло после периодической корректировки курса

    /// <summary>
    /// Random 0..30 s phase, so turrets sharing the same times do not fire in step.
    /// </summary>
    private float zeroTime = 0f; // время от которого идет последовательность стрельба-ожвидание-стрельба-ожидание и так далее
    /// <summary>
    /// Random 0.9..1.1 scale on reloadTime, fixed per turret for its lifetime.
    /// </summary>
    private float reloadTimeFactor = 1f;

    /// <summary>
    /// Suppression decays at 1/30 per second, so full suppression fades in 30 s.
    /// </summary>
    private float suppressionCooldown = 30f; // как быстро восстанавливается после подавления 30 сек. 

    private float targetInSightMaxForAccuracy = 40f; // какое время нужно наблюдать цель для максимальной точности

    /// <summary>
    /// Per-turret offsets into the Perlin noise, so each turret wobbles along a different curve.
    /// </summary>
    private float randomX, randomY;  //чтоб цель не заснулась и не удерживалась в перекрестии

    private PossibleTarget target = null; // цель
    /// <summary>
    /// Counts consecutive OnceInAwhile checks where a helicopter target is beyond its spotting
    /// distance. A closer check resets it to 0.
    /// </summary>
    private int targetLowerThenSpottingTicks = 0; // сколько время цель находится ниже чем ей положено быть (варнинг банана)

    private int team;
    private bool operational = false;
    /// <summary>
    /// Absolute time; until it passes, OnceInAwhile does no target search.
    /// </summary>
    private float operationalTimeout = 0.0f; // WP: включает турель перед стартом миссии

    /// <summary>
    /// Lead speed used for a turret built without guns; Start replaces it with the first gun's
    /// bullet speed.
    /// </summary>
    private float bulletSpeed = 270f;
    private Vector3 enemyMovement = Vector3.zero;
    private Vector3 enemyPreviousPosition = Vector3.zero;
    /// <summary>
    /// -1 means no sample yet. FixedUpdate and LostTarget both test or restore this value.
    /// </summary>
    private float lastEnemyCheck = -1;
    private float enemyCheckTime = 0.5f; // раз в полсекунды вычисляем движение цели
    /// <summary>
    /// SuppressionEvent clamps it to 0..1 and FixedUpdate decays it toward 0.
    /// </summary>
    private float suppression = 0.0f; // 0..1+
    private float targetInSightFor = 0.0f;

    /// <summary>
    /// A target is dropped once the counter exceeds 2, so on the third straight check. With
    /// checkTime 2, that is about 6 s.
    /// </summary>
    private int targetLowerThenSpottingMax = 2; // За сколько ПРОВЕРОК цель может быть ниже чем ей положено

    // ПОЛЯ ЧЕСТНОЙ ЗЕНИТНОЙ ПУШКИ
    private const float minimumWobbling = 1.0f; // "коэффициенты плохости" наведения
    /// <summary>
    /// Wobble is in degrees and is added to the aim's Euler angles.
    /// </summary>
    private const float maximumWobbling = 20.0f;

    /// <summary>
    /// Target speed in units per second, from the sampled enemyMovement.
    /// </summary>
    private const float minSpeedForStatic = 6.0f;
    private const float lowAltitudeLimit = 30.0f;

    private const float accuracyWhenStatic = 1.0f;
    private const float accuracyWhenFacing = 1.0f;
    private const float accuracyWhenAvoiding = 0.8f;
    private const float accuracyWhenLowAltitude = 0.7f;

    /// <summary>
    /// Constant 1, so turret and barrels turn at up to 360 degrees per second.
    /// </summary>
    private float TimeToTurnOnTarget
    {
        get
        {
            return 1f;
        }
    }


    // Use this for initialization
    void Start()
    {
        // The first periodic check comes checkTime seconds after Start.
        timeSinceLastCheck = Time.time + checkTime;

        zeroTime = UnityEngine.Random.Range(0.0f, 30.0f);
        reloadTimeFactor = UnityEngine.Random.Range(0.9f, 1.1f);


        // guns must hold at least one element, because guns[0] is also read below whenever
        // FirstShooter is unset.
        if (guns != null)
            bulletSpeed = guns[0].BulletsSpeed;

        if (FirstShooter == null)
            FirstShooter = guns[0].GetFirstShooter();


        randomX = UnityEngine.Random.Range(3.0f, 30.0f);
        randomY = UnityEngine.Random.Range(3.0f, 30.0f);

        // Only stationary turrets register as map objects.
        if (!dynamicPosition)
        {
            if (HelicopterLoader.Instance != null)
                HelicopterLoader.Instance.RegisterMapObject(gameObject);
        }

        if (baseDefence)
            Invoke("ReEvaluateOperationalForBaseDefense", 0.3f); // задержка для того чтобы загрузилась фабрика ракет (где-то в TeamBarel)
    }

    /// <summary>
    /// A null profile leaves the current values. Both radii become heloRange, so the drop distance
    /// equals that range.
    /// </summary>
    public void ApplyGunTurretProfile(GameData.GunTurretProfile turretProfile)
    {
        if (turretProfile == null)
            return;

        shootTime = turretProfile.shootPeriod;
        reloadTime = turretProfile.waitPeriod;
        aimingTime = turretProfile.aimingTime;
        detectRadius = turretProfile.heloRange;
        shootRadius = turretProfile.heloRange;
        this.targetInSightMaxForAccuracy = turretProfile.timeToMaxAccuracy;
    }

    /// <summary>
    /// Sandbox games switch base-defence turrets off. Otherwise they fight for friendlyTeam.
    /// </summary>
    public void ReEvaluateOperationalForBaseDefense()
    {
        if (Battlefield.IsSandboxGame())
            NotOperational();
        else
            Operational(friendlyTeam); // охраняется всегда в одной своей ситуации
    }

    public void Operational(int newTeam)
    {
        OperationWithTimeout(newTeam);
    }

    /// <summary>
    /// A zero timeout leaves any earlier deadline in place. Another timeout replaces it with
    /// Time.time plus that timeout.
    /// </summary>
    public void SetOperationalTimeout(float timeout)
    {
        if (timeout != 0.0f)
            operationalTimeout = Time.time + timeout;
    }

    /// <summary>
    /// Also clears suppression. Any current target is kept.
    /// </summary>
    public void OperationWithTimeout(int newTeam, float timeout = 0.0f)
    {
        suppression = 0.0f;
        SetOperationalTimeout(timeout);
        team = newTeam;
        operational = true;

    }

    private void GoShootFriendlies()
    {
        debugShootFriendlies = true;
    }

    /// <summary>
    /// supRating is read as a percentage: 25 adds 0.25, and the sum is clamped to 0..1.
    /// </summary>
    private void SuppressionEvent(float supRating)
    {
        this.suppression = Mathf.Clamp(suppression + supRating / 100f, 0, 1);

    }
    /// <summary>
    /// Forwards the owner id to every gun, passing true as the second argument.
    /// </summary>
    private void SoldierPositionOwnerUpdate(int ownerID)
    {
        foreach (GunController gun in guns)
        {
            gun.UpdateRealOwner(ownerID, true);
        }
    }


    /// <summary>
    /// Stops FixedUpdate without clearing the target, so a target from before is still held when
    /// the turret is switched back on.
    /// </summary>
    public void NotOperational()
    {
        operational = false;
    }


    void FixedUpdate()
    {
        if (!operational)
            return;

        // Resets the deadline before the check, so checks stay checkTime apart however long
        // OnceInAwhile takes.
        if (Time.time > timeSinceLastCheck)
        {
            timeSinceLastCheck = Time.time + checkTime;
            OnceInAwhile();
        }

        // Each step lowers suppression by fixedDeltaTime / 30, for example about 0.00067 at a 0.02
        // s step.
        if (suppression > 0.0f)
            suppression = Mathf.MoveTowards(suppression, 0.0f, Time.fixedDeltaTime * 1f / suppressionCooldown);

        if (target != null)
        {
            // A disabled or dead target is dropped at once, without waiting for the periodic
            // check.
            if (!target.gameObject.activeSelf || target.IsDead())
            {
                LostTarget();
                return;
            }
            Vector3 targetPosition = target.GetCenterPosition();
            // Samples the target every 0.5 s. The first sample only stores a position; later ones
            // give velocity. For example, 20 units moved in 0.5 s gives 40 units/s. Time in sight
            // grows only from the second sample on.
            if (Time.time > lastEnemyCheck + enemyCheckTime)
            {
                if (enemyPreviousPosition != Vector3.zero && lastEnemyCheck != -1)
                    enemyMovement = (targetPosition - enemyPreviousPosition) / (Time.time - lastEnemyCheck);

                enemyPreviousPosition = targetPosition;
                if (lastEnemyCheck != -1)
                    targetInSightFor += Time.time - lastEnemyCheck;
                lastEnemyCheck = Time.time;
            }

            // The branches are tested in order, so low altitude overrides everything else.
            // "Facing" means the target moves within 30 degrees of the direction toward the
            // turret. Static and facing targets both use 1.0.
            float accuracyCoef = 1f;
            // low altitude flying or just flying
            if (target.GetRadioAltitude() < lowAltitudeLimit)
                accuracyCoef = accuracyWhenLowAltitude;
            else if (enemyMovement.magnitude < minSpeedForStatic)
                accuracyCoef = accuracyWhenStatic;
            else if (Vector3.Angle(transform.position - targetPosition, enemyMovement) < 30.0f)
                accuracyCoef = accuracyWhenFacing;
            else
                accuracyCoef = accuracyWhenAvoiding;

            // Leads by bullet flight time. At 540 units and speed 270 that is 2 s, so a target
            // moving at 40 units/s is aimed 80 units ahead.
            targetPosition += enemyMovement * (Vector3.Distance(transform.position, targetPosition) / bulletSpeed);

            // Time needed for best accuracy grows as the size coefficient falls. With 40 s and a
            // coefficient of 0.5 it is 40 + 0.75*40*0.5 = 55 s. The Max stops it from dropping
            // below 40 for coefficients above 1.
            float lowTimeForTarget = Mathf.Max(targetInSightMaxForAccuracy + 0.75f * targetInSightMaxForAccuracy * (1 - target.GetSizeCoefficient()), targetInSightMaxForAccuracy);

            // Wobble runs from 20 down to 1 as time in sight fills. With no suppression,
            // coefficient 1 and 20 s of a 40 s need, it is 20 - 19*0.5 = 10.5. Full suppression
            // keeps it at 20.
            float wobblingAmount = maximumWobbling - (1 - suppression) * accuracyCoef * (maximumWobbling - minimumWobbling) * Mathf.Min(targetInSightFor, lowTimeForTarget) / lowTimeForTarget;

            if (baseDefence == true) // база прямо прицеливается по идеальной линии
            {
                wobblingAmount = minimumWobbling;
            }

            // Perlin noise centred by subtracting 0.5 scrolls with Time.time, giving an offset of
            // about plus or minus half the wobble in degrees.
            float lookingDeltaX = wobblingAmount * (Mathf.PerlinNoise(randomX + Time.time, 0) - 0.5f);
            float lookingDeltaY = wobblingAmount * (Mathf.PerlinNoise(0, randomY + Time.time) - 0.5f);

            // Moves the aim point by the muzzle's offset from the pivot.
            targetPosition -= FirstShooter.position - transform.position;

            Quaternion directionToTarget = Quaternion.LookRotation(targetPosition - transform.position);

            float directionTargetEulerX = directionToTarget.eulerAngles.x + lookingDeltaY;

            // Unity reports pitch upward as 270..360 and downward as 0..90. Adding 360 to small
            // values makes the range continuous: 10 degrees down becomes 370 and 30 up stays 330.
            if (directionTargetEulerX < 180)
                directionTargetEulerX += 360;

            float directionTargetEulerY = directionToTarget.eulerAngles.y + lookingDeltaX;

            // The turret body only yaws; its own x and z angles are kept.
            Quaternion directionToTargetY = Quaternion.Euler(transform.eulerAngles.x, directionTargetEulerY, transform.eulerAngles.z);

            transform.rotation = Quaternion.RotateTowards(transform.rotation, directionToTargetY, 360 * Time.deltaTime / TimeToTurnOnTarget);


            // проверяем борта
            if (directionTargetEulerX > topElevation && directionTargetEulerX < bottomElevation)
            {
                // Barrels pitch separately, and the loop keeps the largest barrel error from the
                // wanted pitch.
                float maxDiffIncludingBarrels = 0;
                foreach (Transform barrel in barrels)
                {
                    Quaternion directionToTargetBarrel = Quaternion.Euler(directionToTarget.eulerAngles.x + lookingDeltaY, barrel.eulerAngles.y, barrel.eulerAngles.z);

                    barrel.rotation = Quaternion.RotateTowards(barrel.rotation, directionToTargetBarrel, 360 * Time.deltaTime / TimeToTurnOnTarget);

                    // DeltaAngle works across the wrap: a barrel at 359 and a wanted 370 (that is,
                    // 10) differ by 11 degrees.
                    if (Mathf.Abs(Mathf.DeltaAngle(barrel.eulerAngles.x, directionTargetEulerX)) > maxDiffIncludingBarrels)
                        maxDiffIncludingBarrels = Mathf.Abs(Mathf.DeltaAngle(barrel.eulerAngles.x, directionTargetEulerX));
                }
                // Fires only when yaw is within 5 degrees, every barrel is within 5 degrees, and
                // the target's true, unled position is inside shootRadius.
                if (Mathf.Abs(transform.eulerAngles.y - directionTargetEulerY) < 5f && maxDiffIncludingBarrels < 5
                && Vector3.Distance(transform.position, target.GetCenterPosition()) < shootRadius)
                    // shoot
                    if (this.Shoot())
                    {
                        // The pooled message is taken, filled, sent and returned within this
                        // block.
                        CombatHelicopters.Maps.ShootingData msg = CombatHelicopters.Maps.BattlefieldNotificationCenter.ShootingDataPool.Get();
                        msg.Reset();
                        msg.Shooter = transform;
                        msg.Target = target.transform;
                        CombatHelicopters.Maps.BattlefieldNotificationCenter.OnShootingWasStarted(msg);
                        CombatHelicopters.Maps.BattlefieldNotificationCenter.ShootingDataPool.Release(msg);
                    }
                // else wait 

            }
            else
            {
                // we cant spot shoot due to gun elevation limits
                LostTarget();
            }
        }
    }


    /// <summary>
    /// Runs every checkTime seconds. It first re-validates any current target on every client, then
    /// searches for a new target only on the client in charge.
    /// </summary>
    private void OnceInAwhile()
    {
        if (target != null)
        {
            // проверим цель
            if (!target.gameObject.activeSelf || (target is PhotonHelicopterBase && target.gameObject.layer != UnityConstants.Layers.Helicopters)) // выключена или включен проход сквозь нее
            {
                LostTarget();
            }
            else if (Vector3.Distance(transform.position, target.GetCurrentPosition()) > (shootRadius + detectRadius) / 2f || (!debugShootFriendlies && (int)target.GetTeam() == team))
            {
                // цель далеко или своя
                LostTarget();
            }
            else
            {
                // второй варнинг если слишком низко над ним
                if (target is PhotonHelicopterBase)
                {
                    // Only helicopters have the spotting-distance counter; other targets keep it
                    // at 0.
                    if (Vector3.Distance(transform.position, target.GetCurrentPosition()) > ((PhotonHelicopterBase)target).GetSpottingDistance())
                        targetLowerThenSpottingTicks++;
                    else
                        targetLowerThenSpottingTicks = 0;
                }
                else
                    targetLowerThenSpottingTicks = 0;

                if (targetLowerThenSpottingTicks > targetLowerThenSpottingMax)
                {
                    LostTarget();
                }
                else
                {
                    // примерная линия огня
                    Vector3 linecastfrom = guns[0].GetFirstSlotWorldPosition();
                    // The line of fire starts 0.2 units along its own direction, so geometry
                    // within that first 0.2 units does not block it. Any hit on ObstaclesLayers
                    // drops the target.
                    Vector3 shiftForOptimization = (target.GetCenterPosition() - linecastfrom).normalized;

                    if (Physics.Linecast(linecastfrom + shiftForOptimization * 0.2f, target.GetCenterPosition(), Helper.ObstaclesLayers))
                    {
                        LostTarget();
                    }
                }


            }
        }


        // Validation above runs on every client; only the client in charge goes on to search.
        if (!AreWeInCharge())
            return;

        if (guns == null)
            return;

        if (operationalTimeout > Time.time)
            return;

        // если цели нет, то ищем цель

        if (target == null)
        {
            // Team 1 targets 2, and any other team targets 1. The debug flag makes the turret
            // target its own team.
            int anemyTeam = (team == 1 ? 2 : 1);
            if (debugShootFriendlies)
                anemyTeam = team;

            List<Airdrop> airdrops = Battlefield.GetAirdropsInRange((EnhancedNationTeam)anemyTeam, transform.position, detectRadius);

            // Nearest first, so the first candidate with clear sight is chosen. The UFO and
            // helicopter searches below run anyway, and a later match replaces an earlier one, so
            // a visible helicopter takes precedence, then a UFO, then an airdrop.
            airdrops.Sort(delegate (Airdrop h1, Airdrop h2)
            {
                return Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition()));
            }
            );

            foreach (var airdrop in airdrops)
            {
                Vector3 cp = airdrop.GetCenterPosition();

                Vector3 linecastfrom = guns[0].GetFirstSlotWorldPosition();
                Vector3 shiftForOptimization = (cp - linecastfrom).normalized;
                if (!Physics.Linecast(linecastfrom + shiftForOptimization * 0.2f, cp, Helper.ObstaclesLayers))
                {
                    UnityEngine.Debug.Log("candidate " + airdrop.name + " is ok Airdrop target");
                    NewTarget(airdrop); break;
                }
            }

            // UFOs, unlike airdrops, must also be within their own spotting distance.
            List<UFOScript> listUFO = Battlefield.GetUFOInRange(anemyTeam, transform.position, detectRadius);

            listUFO.RemoveAll(u => Vector3.Distance(transform.position, u.GetCurrentPosition()) > u.GetSpottingDistance());

            listUFO.Sort(delegate (UFOScript h1, UFOScript h2)
            {
                return Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition()));
            }
            );

            foreach (var ufo in listUFO)
            {
                Vector3 cp = ufo.GetCenterPosition();

                Vector3 linecastfrom = guns[0].GetFirstSlotWorldPosition();
                Vector3 shiftForOptimization = (cp - linecastfrom).normalized;
                if (!Physics.Linecast(linecastfrom + shiftForOptimization * 0.2f, cp, Helper.ObstaclesLayers))
                {
                    UnityEngine.Debug.Log("candidate " + ufo.name + " is ok UFO target");
                    NewTarget(ufo); break;
                }
            }

            // At night helicopters are seen at 0.75 of their spotting distance; for example 800
            // becomes 600.
            List<PhotonHelicopterBase> helicopters = Battlefield.GetPhotonHelicoptersInRange((EnhancedNationTeam)anemyTeam, transform.position, detectRadius);

            float nightTimeCoef = Battlefield.IsNightMap() ? 0.75f : 1f;

            helicopters.RemoveAll(h => Vector3.Distance(this.transform.position, h.GetCurrentPosition()) > nightTimeCoef * h.GetSpottingDistance());

            helicopters.Sort(delegate (PhotonHelicopterBase h1, PhotonHelicopterBase h2)
            {
                return Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition()));
            }
            );

            foreach (var h in helicopters)
            {
                Vector3 cp = h.GetCenterPosition();

                Vector3 linecastfrom = guns[0].GetFirstSlotWorldPosition();

                Vector3 shiftForOptimization = (cp - linecastfrom).normalized;
                if (!Physics.Linecast(linecastfrom + shiftForOptimization * 0.2f, cp, Helper.ObstaclesLayers))
                {
                    NewTarget(h);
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

    /// <summary>
    /// Only helicopter targets are shared, and only by the client in charge.
    /// </summary>
    private void NewTarget(PhotonHelicopterBase phb)
    {
        target = phb;
        targetInSightFor = 0f;
        targetLowerThenSpottingTicks = 0;
        if (AreWeInCharge())
            SendTarget(phb.GetActorId());
    }

    /// <summary>
    /// Clears the velocity sample and time in sight, so the next target starts with no lead and
    /// with the widest wobble.
    /// </summary>
    private void LostTarget()
    {
        enemyMovement = Vector3.zero;
        enemyPreviousPosition = Vector3.zero;
        lastEnemyCheck = -1;

        target = null;
        targetInSightFor = 0f;
        targetLowerThenSpottingTicks = 0;
    }

    private bool Shoot()
    {

        // Suppression cuts up to 80% of the firing window: shootTime 2 at suppression 0.5 gives
        // 1.2 s.
        float effectiveShootTime = shootTime - suppression * shootTime * 0.8f; //можем отработать из-за подавления не всё отведённое время


        // Reload varies by ±10 percent per turret, and suppression adds up to twice reloadTime. At
        // suppression 1 with reloadTime 1, the rest lasts 2.9 to 3.1 s.
        float effectiveReloadTime = reloadTimeFactor * reloadTime + suppression * 2 * reloadTime;

        // The firing cycle is shoot then rest, measured from zeroTime. With shootTime 2,
        // reloadTime 1 and no suppression, a cycle is 2 plus 0.9 to 1.1 seconds, and the guns fire
        // only in its first 2 seconds.
        if (Mathf.Repeat(Mathf.Abs(Time.time - zeroTime), effectiveShootTime + effectiveReloadTime) < effectiveShootTime)
        {
            // Called from FixedUpdate while aimed, so each gun gets Shoot on every physics step
            // inside the firing window.
            foreach (GunController gun in guns)
            {
                gun.Shoot();
            }

            return true;
        }
        return false;
    }




    /// <summary>
    /// True when there is no PhotonStarter, as offline, or when this client has the lowest actor
    /// id.
    /// </summary>
    bool AreWeInCharge()
    {
        // определяет кто из клиентов в сети управляет турелями
        if (PhotonStarter.Ref != null && !PhotonStarter.Ref.IsLowestActorId())
            return false;

        return true;

    }

    /// <summary>
    /// Only logs when this client is in charge; otherwise it does nothing.
    /// </summary>
    private void ReceiveTarget()
    {
        if (AreWeInCharge())
            UnityEngine.Debug.Log("CONFLICT!!! GunTurretController " + this.name + " received target over network!");
        return;
    }

    /// <summary>
    /// Same pattern as ReceiveTarget: logs only when this client is in charge.
    /// </summary>
    private void ReceiveStatus()
    {
        if (AreWeInCharge())
            UnityEngine.Debug.Log("CONFLICT!!! GunTurretController " + this.name + " received status over network!");
        return;
    }

    public delegate void CallbackTargetDecided(int targetId);

    /// <summary>
    /// Holds one callback; registering again replaces it.
    /// </summary>
    CallbackTargetDecided OnTargetDecided;
    public void RegisterTargetDecidedCallback(CallbackTargetDecided targetFunction)
    {
        OnTargetDecided = targetFunction;
    }


    /// <summary>
    /// Отправка информации об цели для стрельбы
    /// </summary>
    /// 

    private void SendTarget(int actorId)
    {
        // Stationary turrets are identified by position in the network message. A dynamic turret
        // with no registered callback sends nothing.
        if (!dynamicPosition) // стационарные установки
        {
            if (PhotonStarter.Ref != null)
                PhotonStarter.Ref.SendGunTurretTarget(transform.position, actorId);
        }
        else //динамические установки будут уведомлены по другой линии связи
        {
            if (OnTargetDecided != null)
                OnTargetDecided(actorId);
        }


    }


    /// <summary>
    /// An unknown id is logged, and only when debug is on; the current target is kept. The
    /// NewTarget call resends the target if this client is in charge.
    /// </summary>
    public void NetworkReceiveTarget(int targetId)
    {
        PhotonHelicopterBase phb = Battlefield.GetPhotonHelicopter(targetId);

        if (phb == null)
        {
            Log("cannot resolve new target, id = " + targetId);
            return;
        }

        NewTarget(phb);
    }

    /// <summary>
    /// Prefixes the turret's name and position.
    /// </summary>
    protected void Log(string txt)
    {
        if (debug)
            UnityEngine.Debug.Log("GunTurretController " + this.name + " at " + this.transform.position + ": " + txt);
    }

    /// <summary>
    /// With the debug flag set, draws a sphere 10 units above the turret: red with a target, grey
    /// without.
    /// </summary>
    void OnDrawGizmos()
    {
        if (debugShootFriendlies)
        {
            if (target == null)
                Gizmos.color = Color.grey;
            else
                Gizmos.color = Color.red;

            Gizmos.DrawWireSphere(transform.position + Vector3.up * 10f, 5.0f);
        }
    }


}
