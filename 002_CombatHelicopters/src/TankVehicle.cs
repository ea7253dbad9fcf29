/*
 * Drives a tracked tank through a state machine and feeds its turret settings to the inherited
 * targeting logic. FixedUpdate moves in Alert, stops in Go and GetOut, and in Fortify advances
 * toward fortifyPosition unless it is within 1.5× minimumTargetDistance of its target. It then
 * checks ground effects each period and calls TargetUpdate. RegularUpdate, only when
 * Vehicle.IsLeading() is true, asks for a fortify position when none is set and reports position.
 * Logging is gated by debugLogThisVehicle, and Awake staggers the first ground-effects check.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;

[SkipRename]
public class TankVehicle : VehicleTracked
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
    public float range = 700f;
    [SkipRename]
    [Header("Дистанция стрельбы по наземке")]
    public float rangeGround = 1000f;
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

    /// <summary>
    /// Seconds between ground-effect checks; this also sets the range of the random first delay.
    /// </summary>
    protected float dustCheckPeriod = 1f;
    protected float nextDustCheck;

    protected override void RegularUpdate()
    {
        // While getting out, no fortify handling or position reports happen.
        if (state == VehicleState.GetOut)
        {
            return;
        }

        if (Vehicle.IsLeading())
        {
            if (state == VehicleState.Fortify)
            {
                // A zero fortifyPosition is read as "not set"; Fortify(false) is called only once
                // the tank is ready to move.
                if (fortifyPosition == Vector3.zero && IsReadyToMove())
                {
                    Fortify(false);
                    if (debugLogThisVehicle)
                    {
                        Debug.Log("TankVehicle on " + name + " [" + id + "] waiting without fortifyPosition, new fortifyPosition = " + fortifyPosition);
                    }
                }
                else if (fortifyPosition == Vector3.zero && !IsReadyToMove() && debugLogThisVehicle)
                {
                    Debug.Log("TankVehicle on " + name + " [" + id + "] waiting without fortifyPosition, but its not ready to move");
                }
            }
            // Position is reported only when not Idle and physics is enabled.
            if (state != VehicleState.Idle && !physicsDisabled)
            {
                ReportPosition();
            }
        }
    }

    public override bool IsOnPath()
    {
        // Fortify counts as on-path only while physics is enabled.
        return state == VehicleState.Alert
            || state == VehicleState.Go
            || (state == VehicleState.Fortify && !physicsDisabled);
    }

    protected override void Awake()
    {
        base.Awake();
        // The first check is delayed by a random 0–1 s, so tanks created together do not all check
        // on the same physics step.
        nextDustCheck = Time.time + UnityEngine.Random.Range(0f, dustCheckPeriod);
    }

    private void FixedUpdate()
    {
        switch (state)
        {
            case VehicleState.Alert:
                Move(Time.fixedDeltaTime);
                break;
            case VehicleState.Go:
            case VehicleState.GetOut:
                Stop();
                break;
            case VehicleState.Fortify:
                if (!physicsDisabled)
                {
                    // An empty path skips the reachability query, so the speed ratio stays 1.
                    // Otherwise, for example at 250 m from fortifyPosition with the default 300,
                    // the ratio drops to 0.5.
                    if (stopIfDestinationIsHostile && path != "" && !Battlefield.IsDestinationReachableForVehicle(path, team)
                        && Vector3.Distance(transform.position, fortifyPosition) < stopHostileDistance)
                    {
                        SetSpeedRatio(0.5f);
                    }
                    else
                    {
                        SetSpeedRatio(1f);
                    }
                    // The stop distance is 1.5 × minimumTargetDistance; the default 30 gives 45 m.
                    if (target != null && Vector3.Distance(transform.position, target.GetCenterPosition()) < 1.5f * minimumTargetDistance)
                    {
                        Stop();
                    }
                    else
                    {
                        DoFortify(Time.fixedDeltaTime);
                    }
                }
                break;
            case VehicleState.Idle:
            default:
                break;
        }
        if (Time.time > nextDustCheck)
        {
            nextDustCheck = Time.time + dustCheckPeriod;
            // This runs on each fixed step once the staggered time has passed, then every
            // dustCheckPeriod seconds.
            CheckToggleGroundEffects();
        }
        // Target updates run every physics step in every state.
        TargetUpdate();
    }

    public void ReceiveMovingTurretProfile(GameData.MovingTurretProfile profile)
    {
        // A null profile keeps the inspector values.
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
    /// Target search needs at least minimalCrewToStart crew and more than 15 s since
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
