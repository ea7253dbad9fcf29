/*
 * Drives a wheeled APC through a state machine and feeds its turret settings to the inherited
 * targeting logic. FixedUpdate runs every physics step: it moves in Alert, stops in Go and GetOut,
 * and in Fortify either advances toward fortifyPosition or halts near its target. It then checks
 * dust once a second and always calls TargetUpdate. RegularUpdate works only when
 * Vehicle.IsLeading() is true; it asks for a fortify position when none is set, then reports
 * position. ReceiveMovingTurretProfile can overwrite the inspector's target flags and ranges from
 * game data.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class APCVehicle : VehicleWheeled
{
    private static bool debug = false;

    [SkipRename]
    [Header("Минимальный экипаж для начала стрельбы")]
    public int minimalCrewToStart = 1;
    [SkipRename]
    [Header("Стрелять по своим - для тестов")]
    public bool shootAtFriendlies = false;
    [SkipRename]
    [Header("Стрелять по вертолетам или нет")]
    public bool shootHelicopters = false;
    [SkipRename]
    [Header("Стрелять по наземке или нет")]
    public bool shootGround = false;

    [SkipRename]
    [Header("Временно не используется - Угол поиска цели горизонтальный: [от] [до]")]
    public Vector2 horizontal;
    [SkipRename]
    [Header("Временно не используется - Угол поиска цели вертикальный: [от] [до]")]
    public Vector2 vertical;
    [SkipRename]
    [Header("Дистанция стрельбы по вертолетам")]
    public float range = 400;
    [SkipRename]
    [Header("Дистанция стрельбы по наземке")]
    public float rangeGround = 500;
    [SkipRename]
    [Header("Период быстрой проверки цели")]
    public float shortCheckPeriod = 0.25f;
    [SkipRename]
    [Header("Период длительной проверки и поиска цели")]
    public float longCheckPeriod = 2f;
    [SkipRename]
    [Header("Препятствия для поиска цели")]
    public LayerMask obstacleLayers;
    [SkipRename]
    [Header("Минимальная дистанция до цели")]
    public float minimumTargetDistance = 30f;
    [SkipRename]
    [Header("Останавливаться ли, если точка куда едем захвачена")]
    public bool stopIfDestinationIsHostile = false;
    [SkipRename]
    [Header("Минимальная дистанция до захваченой точки")]
    public float stopHostileDistance = 300f;

    protected float nextDustCheck;

    protected override void RegularUpdate()
    {
        // While getting out, no fortify handling or position reports happen, even for a leading
        // vehicle.
        if (state == (int)VehicleState.GetOut)
        {
            return;
        }

        if (Vehicle.IsLeading())
        {
            if (state == (int)VehicleState.Fortify)
            {
                // A fortifyPosition of Vector3.zero is read as "not set", so a real position at
                // the world origin would also trigger Fortify(false).
                if (fortifyPosition == Vector3.zero && IsReadyToMove())
                {
                    Fortify(false);
                    // The log prints fortifyPosition after Fortify(false) has run, so it shows
                    // whatever that call left.
                    Debug.Log("APCVehicle on " + name + " [" + id + "] waiting without fortifyPosition, new fortifyPosition = " + fortifyPosition);
                }
                else if (fortifyPosition == Vector3.zero && !IsReadyToMove())
                {
                    Debug.Log("APCVehicle on " + name + " [" + id + "] waiting without fortifyPosition, but its not ready to move");
                }
            }
            // Position is reported only while the vehicle is not Idle and its physics is enabled.
            if (state != (int)VehicleState.Idle && !physicsDisabled)
            {
                ReportPosition();
            }
        }
    }

    public override bool IsOnPath()
    {
        // Fortify counts as on-path only while physics is enabled; Alert and Go always count.
        return state == (int)VehicleState.Alert
            || state == (int)VehicleState.Go
            || (state == (int)VehicleState.Fortify && !physicsDisabled);
    }

    private void FixedUpdate()
    {
        switch (state)
        {
            case (int)VehicleState.Alert:
                Move(Time.fixedDeltaTime);
                break;
            case (int)VehicleState.Go:
            case (int)VehicleState.GetOut:
                Stop();
                break;
            case (int)VehicleState.Fortify:
                if (!physicsDisabled)
                {
                    // Speed is halved when the option is on, the path's destination is not
                    // reachable for this team, and the vehicle is within stopHostileDistance of
                    // fortifyPosition. For example, at 250 m with the default 300 the ratio is
                    // 0.5; otherwise it is reset to 1 on every step.
                    if (stopIfDestinationIsHostile && !Battlefield.IsDestinationReachableForVehicle(path, team)
                        && Vector3.Distance(transform.position, fortifyPosition) < stopHostileDistance)
                    {
                        SetSpeedRatio(0.5f);
                    }
                    else
                    {
                        SetSpeedRatio(1f);
                    }
                    // Within minimumTargetDistance of the target's center (30 m by default), the
                    // vehicle stops instead of advancing, so it holds at range.
                    if (target != null && Vector3.Distance(transform.position, target.GetCenterPosition()) < minimumTargetDistance)
                    {
                        Stop();
                    }
                    else
                    {
                        DoFortify(Time.fixedDeltaTime);
                    }
                }
                break;
            case (int)VehicleState.Idle:
            default:
                break;
        }
        // nextDustCheck starts at 0, so the first check runs on the first physics step and then at
        // most once per second.
        if (Time.time > nextDustCheck)
        {
            nextDustCheck = Time.time + 1f;
            CheckToggleDust();
        }
        // Target updates run on every physics step in every state, Idle included.
        TargetUpdate();
    }

    public void ReceiveMovingTurretProfile(GameData.MovingTurretProfile profile)
    {
        // A null profile keeps the values set in the inspector.
        if (profile == null) return;

        shootGround = profile.shootGround;
        rangeGround = profile.groundRange;
        shootHelicopters = profile.shootHelos;
        range = profile.heloRange;
    }

    protected override LayerMask GetObstacleLayers() { return obstacleLayers; }
    protected override float GetGroundRange() { return rangeGround; }
    protected override float GetAirRange() { return range; }
    /// <summary>
    /// Target search needs at least minimalCrewToStart crew aboard and more than 15 s since
    /// vehicleStartedAt.
    /// </summary>
    protected override bool CanWeSearchForTargets() { return crewInside >= minimalCrewToStart && Time.time > vehicleStartedAt + 15f; }
    protected override bool DoPrintDebug() { return debug; }
    protected override bool DoShootFriendlies() { return shootAtFriendlies; }
    protected override float GetShortCheckPeriod() { return shortCheckPeriod; }
    protected override float GetLongCheckPeriod() { return longCheckPeriod; }
    protected override bool DoTargetGround() { return shootGround; }
    protected override bool DoTargetAir() { return shootHelicopters; }
}
