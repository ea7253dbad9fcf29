/*
 * Picks, checks and hands out combat targets for a vehicle on two timers driven by TargetUpdate.
 * The short timer re-checks the current target by team, life and range, and passes it to aiming.
 * The long timer does a line-of-sight check. When this side is leading, it also searches for a new
 * target and reports it through the Report* methods. Other sides receive targets through the
 * Remote* methods, which set the target without checks. Every aim or drop is sent to child
 * components with BroadcastMessage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class VehicleFightingBase : VehicleMovementBase
{
    /// <summary>
    /// Set from outside through ReceiveShootingRootTransform; while it or its root is null,
    /// line-of-sight checks start from the vehicle's own position.
    /// </summary>
    private ShootingPosition shootingPosition;

    /// <summary>
    /// Shared by the timer checks and the Remote* setters; null means no target, and DropTarget is
    /// the only path that also broadcasts NoTarget.
    /// </summary>
    protected PossibleTarget target;

    public class ShootingPosition
    {
        /// <summary>
        /// Transform whose space shootingSlot is given in; GetShootingPosition turns the slot into
        /// a world point with it.
        /// </summary>
        public Transform shootingRoot;
        public Vector3 shootingSlot;
    }

    /// <summary>
    /// nextShortCheck
    /// </summary>
    protected float shortCheck;

    /// <summary>
    /// nextLongCheck
    /// </summary>
    protected float longCheck;

    #region Fighting updates

    protected abstract LayerMask GetObstacleLayers();

    protected abstract float GetGroundRange();
    protected abstract float GetAirRange();

    protected abstract bool CanWeSearchForTargets();

    protected abstract bool DoPrintDebug();

    protected abstract bool DoShootFriendlies();

    protected abstract float GetShortCheckPeriod();

    protected abstract float GetLongCheckPeriod();

    protected abstract bool DoTargetGround();

    protected abstract bool DoTargetAir();

    public void ReceiveShootingRootTransform(ShootingPosition shotPosition)
    {
        shootingPosition = shotPosition;
    }

    /// <summary>
    /// Meant to be called every physics step; the timers limit how often work is done, so it is
    /// cheap when nothing is due.
    /// </summary>
    protected void TargetUpdate()
    {
        if (state == VehicleState.DISINTEGRATED)
        {
            return;
        }

        // Returns before the timers are touched, so shortCheck and longCheck keep their old values
        // until searching is allowed again.
        if (!CanWeSearchForTargets()) return;

        int ourteam;
        // With friendly fire on, the opposite team is passed on as "ours", so every later check
        // treats the real own team as the enemy; team 1 becomes 2 and any other value becomes 1.
        if (this.DoShootFriendlies())
        {
            ourteam = (team == 1) ? 2 : 1;
        }
        else
        {
            ourteam = team;
        }
        // The long check sits in an else branch, so it never runs in the same call as a due short
        // check. With periods 0.25 and 2, when both are due the short check runs first and the
        // long one runs on the next call.
        if (Time.time > shortCheck)
        {
            // check if target still alive or in optimal range
            if (target != null)
            {
                if (!CheckTargetLight(ourteam, target, target is PhotonHelicopterBase ? GetAirRange() : GetGroundRange()))
                {
                    DropTarget();
                }
            }

            if (target != null)
            {
                AimAndShootTarget();
            }

            shortCheck = Time.time + GetShortCheckPeriod();
        }
        else if (Time.time > longCheck)
        {
            // drop target if killed
            if (target != null)
            {
                // Ground targets get a 5 unit offset, so blockers within the last 5 units before
                // their centre do not fail the line of sight; helicopters need a clear line all
                // the way.
                if (!CheckTargetHeavy(ourteam, target, target is PhotonHelicopterBase ? GetAirRange() : GetGroundRange(), target is PhotonHelicopterBase ? 0 : 5.0f))
                {
                    DropTarget();
                }
            }

            // New targets are searched only on the leading side; other sides wait for a Remote*
            // call.
            if (target == null && this.IsLeading())
            {
                if (DoTargetGround())
                {
                    target = FindGroundTarget(ourteam);
                }
                // Air is searched only when the ground search found nothing or ground targeting is
                // off, so ground targets win.
                if (target == null && DoTargetAir())
                {
                    target = FindHelicopterTarget(ourteam);
                }

                if (target != null)
                {
                    if (this.DoPrintDebug() || debugLogThisVehicle)
                    {
                        Debug.Log("VehFightBase on " + this.name + " [" + this.id + "] new target on " + this.gameObject.name + " is " + target.name);
                    }
                    MessageTarget(target);
                }

            }

            // always drop long timer
            longCheck = Time.time + GetLongCheckPeriod();

            if (target != null)
            {
                AimAndShootTarget();
            }

           
        }
    }

    /// <summary>
    /// Turns the target into a report keyed by its type: an actor id for helicopters, a vehicle or
    /// warrior id, or a world position for soldier positions and turrets. A type not listed here is
    /// not reported.
    /// </summary>
    private void MessageTarget(PossibleTarget targ)
    {
        if (targ is PhotonHelicopterBase)
        {
            ReportHelicopterTarget(((PhotonHelicopterBase)targ).GetActorId());
        }

        if (targ is Vehicle)
        {
            ReportVehicleTarget(((Vehicle)targ).id);
        }

        if (targ is SoldierPosition)
        {
            ReportPositionTarget(((SoldierPosition)targ).GetPosition());
        }

        if (targ is DynamicTurret)
        {
            ReportPositionTarget(((DynamicTurret)targ).GetPosition());
        }

        if (targ is WarriorController)
        {
            ReportWarriorTarget(((WarriorController)targ).id);
        }
    }

    private void DropTarget()
    {
        target = null;

        // DontRequireReceiver lets this run when no child handles NoTarget.
        BroadcastMessage("NoTarget", SendMessageOptions.DontRequireReceiver);
    }

    private void AimAndShootTarget()
    {
        if (target is PhotonHelicopterBase)
        {
            BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            BroadcastMessage("GroundTarget", target, SendMessageOptions.DontRequireReceiver);
        }
        
    }

    /// <summary>
    /// Takes a helicopter id; if the lookup finds nothing, target becomes null without a NoTarget
    /// broadcast.
    /// </summary>
    public void RemoteTarget(int targetId)
    {
        if (DoPrintDebug())
        {
            Debug.Log("VehFightBase on " + this.name + "[" + this.id + "] got new RemoteTarget: " + targetId);
        }

        target = Battlefield.GetPhotonHelicopter(targetId);

        if (target != null)
        {
            AimAndShootTarget();
        }
    }

    public void RemoteVehicleTarget(int vehId)
    {
        target = Battlefield.GetVehicle(vehId);

        if (target != null)
        {
            AimAndShootTarget();
        }
    }

    /// <summary>
    /// A position can belong to a soldier position or a dynamic turret, so the soldier positions
    /// are tried first and the turret lookup runs only if that fails.
    /// </summary>
    public void RemotePositionTarget(Vector3 pos)
    {
        target = Battlefield.GetSoldierPosition(pos);
        if (target!=null)
        {
            AimAndShootTarget();
            return;
        }

        target = Battlefield.GetDynamicTurret(pos);
        if (target != null)
        {
            AimAndShootTarget();
            return;
        }
    }

    public void RemoteWarriorTarget(int warId)
    {
        target = Battlefield.GetWarrior(warId);
        if (target != null)
        {
            AimAndShootTarget();
        }
    }

    #region FindTargets

    /// <summary>
    /// Airdrops come first and use twice the air range, for example 1400 with the default range of
    /// 700. Helicopters use the plain air range and are also dropped when they are farther away
    /// than their own spotting distance.
    /// </summary>
    private PossibleTarget FindHelicopterTarget(int ourTeam)
    {
        int enemyteam = (ourTeam == 1) ? 2 : 1;

        List<Airdrop> airdrops = Battlefield.GetAirdropsInRange(enemyteam, this.transform.position, GetAirRange() * 2);
        PossibleTarget targ = FindRandomTargetInList(airdrops.ConvertAll(h => (PossibleTarget)h), ourTeam, (GetAirRange() * 2), 0);
        if (targ != null) return targ;

        List<PhotonHelicopterBase> helicopters = Battlefield.GetPhotonHelicoptersInRange(enemyteam, this.transform.position, GetAirRange());
        helicopters.RemoveAll(h => Vector3.Distance(this.transform.position, h.GetCurrentPosition()) > h.GetSpottingDistance()); // slided out

        return FindRandomTargetInList(helicopters.ConvertAll(h => (PossibleTarget)h), ourTeam, GetAirRange(), 0);
    }

    /// <summary>
    /// Searches vehicles, then soldier positions, then turrets, then soldiers, and returns a random
    /// valid target from the first group that has one. Soldiers that require evac are removed
    /// before the pick.
    /// </summary>
    private PossibleTarget FindGroundTarget(int team)
    {
        int enemyteam = (team == 1) ? 2 : 1;

        PossibleTarget targ = null;
        
        List<Vehicle> vehs = Battlefield.GetVehiclesInRange(enemyteam, this.transform.position, GetGroundRange());
        targ = FindRandomTargetInList(vehs.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
        if (targ != null) return targ;

        List<SoldierPosition> posts = Battlefield.GetPositionsInRange(enemyteam, this.transform.position, GetGroundRange());
        targ = FindRandomTargetInList(posts.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
        if (targ != null) return targ;

        List<DynamicTurret> turrets = Battlefield.GetDynamicTurretsInRange(enemyteam, this.transform.position, GetGroundRange());
        targ = FindRandomTargetInList(turrets.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
        if (targ != null) return targ;

        // Soldiers are gathered with the fixed values 75 and 300 rather than the ground range, but
        // the ground range still applies in the heavy check that follows.
        List<WarriorController> soldiers = Battlefield.GetSoldiersSpottedOrInRange(enemyteam, this.transform.position, 75, 300);

        soldiers.RemoveAll(chap => chap.RequiresEvac());

        targ = FindRandomTargetInList(soldiers.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
        if (targ != null) return targ;

        return null;
    }

    /// <summary>
    /// Removes every entry that fails the heavy check from the passed list and returns one of the
    /// rest at random. The integer Random.Range excludes its upper bound, so the index stays within
    /// the list. A null or empty list gives null.
    /// </summary>
    private PossibleTarget FindRandomTargetInList(List<PossibleTarget> list, int ourteam, float allowedRange, float raycastOffset)
    {
        if (list != null && list.Count > 0)
        {
            list.RemoveAll(v => !CheckTargetHeavy(ourteam, v, allowedRange, raycastOffset));
            if (list.Count > 0)
            {
                return list[UnityEngine.Random.Range(0, list.Count)];
            }
        }
        return null;
    }

    /// <summary>
    /// Checks only cheap things and casts no ray: whether the object is active and alive, whether
    /// it is within allowedRange of the vehicle, and whether its team is non-zero and not ours.
    /// </summary>
    private bool CheckTargetLight(int ourteam, PossibleTarget targ, float allowedRange)
    {
        // check if already destroyed
        if (!targ.gameObject.activeSelf) return false;
        if (targ.IsDead()) return false;

        // check if range is not correct
        if (Vector3.Distance(targ.GetCurrentPosition(), this.transform.position) > allowedRange) return false;

        // check if they are friendlies
        int targetTeam = targ.GetTeam();
        if (targetTeam == 0 || targetTeam == ourteam) return false;

        return true;
    }

    /// <summary>
    /// Даблчекинг с линкастом
    /// </summary>
    /// <param name="ourteam"></param>
    /// <param name="targ"></param>
    /// <param name="allowedRange"></param>
    /// <param name="raycastOffset">на сколько оффсетить линкаст с конца, если мы хотим стрелять в сам предмет, то оно 0, если нам достаточно подойти, то сколько-то</param>
    /// <returns></returns>
    private bool CheckTargetHeavy(int ourteam, PossibleTarget targ, float allowedRange, float raycastOffset)
    {
        // The light check runs first so the linecast is paid only for targets that pass it.
        bool simpleCheck = CheckTargetLight(ourteam, targ, allowedRange);
        if (!simpleCheck) return false;

        Vector3 targCenterposition = targ.GetCenterPosition();

        // check if we can see it with a raycast
        Vector3 shootingPosition = GetShootingPosition();

        Vector3 shootingDirection = (targCenterposition - shootingPosition).normalized;

        // The line starts 0.3 units out from the shooting point so it does not hit the vehicle's
        // own colliders there. Any hit on the obstacle layers counts as blocked.
        if (Physics.Linecast(shootingPosition + shootingDirection * 0.3f, targCenterposition - shootingDirection * raycastOffset, GetObstacleLayers()))
        {
            return false;
        }

        Debug.DrawRay(shootingPosition + (shootingDirection * 5), targCenterposition - shootingDirection * raycastOffset, Color.red, 5.0f);

        return true;
    }

    /// <summary>
    /// Returns shooting position
    /// </summary>
    private Vector3 GetShootingPosition()
    {
        if (this.shootingPosition != null && this.shootingPosition.shootingRoot != null)
        {
            // Turns the slot offset, given in the root's local space, into a world position so
            // line of sight follows the turret as it turns.
            return this.shootingPosition.shootingRoot.TransformPoint(this.shootingPosition.shootingSlot);
        }
        return this.transform.position;
    }

    /// <summary>
    /// Maps an angle from 0..360 into -180..180, so 270 becomes -90.
    /// </summary>
    private float ConvertAngle(float angle)
    {
        return (angle > 180) ? angle - 360 : angle;
    }

    /// <summary>
    /// Moves the angle into -180..180 the same way before clamping, so 350 with limits -20..20
    /// becomes -10 rather than 20.
    /// </summary>
    private float ClampAngle(float angle, float min, float max)
    {
        if (angle > 180) angle -= 360;
        angle = Mathf.Clamp(angle, min, max);
        return angle;
    }

    #endregion
    #endregion

    #region Synchronisation

    private bool IsLeading()
    {
        return Battlefield.IsLeading();
    }


    #endregion
}
