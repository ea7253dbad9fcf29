/*
 * Picks, keeps and drops combat targets for a vehicle, and hands the current target to its weapon
 * components by message. TargetUpdate is the driver: a short timer re-checks the held target by
 * range, life and team, and a long timer also re-checks line of sight and, on the leading client
 * only, searches for a new target and reports it to others. The Remote* methods apply targets that
 * come from the network. Subclasses supply ranges, check periods, obstacle layers and which kinds
 * of target are allowed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.Mobs.Air;
using CombatHelicopters.Common;
using UnityEngine.Events;

public abstract class VehicleFightingBase : VehicleMovementBase
{
	/// <summary>
	/// Optional muzzle point used for line-of-sight tests; when unset, the vehicle's own position
	/// is used.
	/// </summary>
	private ShootingPosition shootingPosition;
	protected PossibleTarget target;
	/// <summary>
	/// Time.time after which the next short (light) re-check may run.
	/// </summary>
	protected float shortCheck;
	/// <summary>
	/// Time.time after which the next long (heavy) re-check and target search may run.
	/// </summary>
	protected float longCheck;

	public void ReceiveShootingRootTransform(ShootingPosition shotPosition)
	{
		shootingPosition = shotPosition;
	}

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

	protected void TargetUpdate()
	{
		if (state == STATE_DEAD) return;
		if (!CanWeSearchForTargets()) return;

		// With DoShootFriendlies set, ourTeam becomes the opposing team, so the team filter
		// rejects that team and the searches, which look at the team opposite ourTeam, scan the
		// vehicle's own team.
		int ourTeam = DoShootFriendlies() ? (team == NationTeam.TEAM1 ? NationTeam.TEAM2 : NationTeam.TEAM1) : team;
		
		if (Time.time > shortCheck)
		{
			if (target != null)
			{
				// Helicopters are judged against the air range and every other target against the
				// ground range.
				if (!CheckTargetLight(ourTeam, target, target is PhotonHelicopterBase ? GetAirRange() : GetGroundRange()))
				{
					DropTarget();
				}
			}
			if (target != null) AimAndShootTarget();
			shortCheck = Time.time + GetShortCheckPeriod();
		} else if (Time.time > longCheck)
		{
			if (target != null)
			{
				// Ground targets stop the line-of-sight test 5 units short of their center, while
				// helicopters are tested right up to it.
				if (!CheckTargetHeavy(ourTeam, target, target is PhotonHelicopterBase ? GetAirRange() : GetGroundRange(), target is PhotonHelicopterBase ? 0f : 5f))
				{
					DropTarget();
				}
			}
			if (target == null)
			{
				// Only the leading client searches; the others get the target through the Remote*
				// methods.
				if (IsLeading())
				{
					// Ground targets come first; the air search runs only when no ground target
					// was found.
					if (DoTargetGround()) target = FindGroundTarget(ourTeam);
					if (target == null && DoTargetAir()) target = FindHelicopterTarget(ourTeam);
					if (target != null)
					{
						if (DoPrintDebug() || this.debugLogThisVehicle) Debug.Log("VehFightBase on " + this.name + " [" + this.id + "] new target on " + gameObject.name + " is " + target.name);
						MessageTarget(target);
					}
				}
			}

			longCheck = Time.time + GetLongCheckPeriod();
			if (target != null) AimAndShootTarget();
		}
	}

	/// <summary>
	/// Sends the new target's identifier through the matching Report* call: actor id for
	/// helicopters, id for vehicles and warriors, position for soldier positions and turrets.
	/// </summary>
	private void MessageTarget(PossibleTarget targ)
	{
		if (targ is PhotonHelicopterBase) ReportHelicopterTarget(((PhotonHelicopterBase)targ).GetActorId());
		if (targ is Vehicle) ReportVehicleTarget(((Vehicle)targ).id);
		if (targ is SoldierPosition) ReportPositionTarget(((SoldierPosition)targ).GetPosition());
		if (targ is DynamicTurret) ReportPositionTarget(((DynamicTurret)targ).GetPosition());
		if (targ is WarriorController) ReportWarriorTarget(((WarriorController)targ).id);
	}

	/// <summary>
	/// Clears the target and tells child components to stop aiming.
	/// </summary>
	private void DropTarget()
	{
		target = null;
		BroadcastMessage("NoTarget", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Child weapon components get a different message for helicopters than for any other target.
	/// </summary>
	private void AimAndShootTarget()
	{
		if (target is PhotonHelicopterBase)
		{
			BroadcastMessage("HelicopterTarget", target, SendMessageOptions.DontRequireReceiver);
		} else
		{
			BroadcastMessage("GroundTarget", target, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Sets the target from the network without range or sight checks; the next short or long check
	/// can still drop it.
	/// </summary>
	public void RemoteTarget(int targetId)
	{
		if (DoPrintDebug()) Debug.Log("VehFightBase on " + this.name + "[" + this.id + "] got new RemoteTarget: " +  targetId);
		target = Battlefield.GetPhotonHelicopter(targetId);
		if (target != null) AimAndShootTarget();
	}

	public void RemoteVehicleTarget(int vehId)
	{
		target = Battlefield.GetVehicle(vehId);
		if (target != null) AimAndShootTarget();
	}

	/// <summary>
	/// A position may stand for a soldier position or a dynamic turret; soldier positions are
	/// looked up first.
	/// </summary>
	public void RemotePositionTarget(Vector3 pos)
	{
		target = Battlefield.GetSoldierPosition(pos);
		if (target != null)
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
		if (target != null) AimAndShootTarget();
	}

	/// <summary>
	/// Airdrops within twice the air range take priority; helicopters count only when this vehicle
	/// is also within the helicopter's own spotting distance.
	/// </summary>
	private PossibleTarget FindHelicopterTarget(int ourTeam)
	{
		int team = ourTeam == NationTeam.TEAM1 ? NationTeam.TEAM2 : NationTeam.TEAM1;
		List<Airdrop> airdropList = Battlefield.GetAirdropsInRange((EnhancedNationTeam)team, transform.position, 2 * GetAirRange());
		PossibleTarget airdropTarget = FindRandomTargetInList(airdropList.ConvertAll(h => (PossibleTarget)h), ourTeam, 2 * GetAirRange(), 0f);
		if (airdropTarget != null) return airdropTarget;

		List<PhotonHelicopterBase> listHeli = Battlefield.GetPhotonHelicoptersInRange((EnhancedNationTeam)team, transform.position, GetAirRange());
		listHeli.RemoveAll(h => Vector3.Distance(this.transform.position, h.GetCurrentPosition()) > h.GetSpottingDistance());
		return FindRandomTargetInList(listHeli.ConvertAll(h => (PossibleTarget)h), ourTeam, GetAirRange(), 0f);
	}

	/// <summary>
	/// Tries vehicles, then soldier positions, then turrets, then soldiers, and returns the first
	/// kind that yields a valid target.
	/// </summary>
	private PossibleTarget FindGroundTarget(int team)
	{
		int otherTeam = team == NationTeam.TEAM1 ? NationTeam.TEAM2 : NationTeam.TEAM1;
		PossibleTarget result = null;

		List<Vehicle> alVehicles = Battlefield.GetVehiclesInRange((EnhancedNationTeam)otherTeam, transform.position, GetGroundRange());
		result = FindRandomTargetInList(alVehicles.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
		if (result != null) return result;

		List<SoldierPosition> alPositions = Battlefield.GetPositionsInRange((EnhancedNationTeam)otherTeam, transform.position, GetGroundRange());
		result = FindRandomTargetInList(alPositions.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
		if (result != null) return result;

		var alTurrets = Battlefield.GetDynamicTurretsInRange((EnhancedNationTeam)otherTeam, transform.position, GetGroundRange());
		result = FindRandomTargetInList(alTurrets.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
		if (result != null) return result;

		// Soldiers are gathered with fixed distances rather than the ground range, but are still
		// filtered by the ground range below; those needing evacuation are skipped.
		List<WarriorController> alWarriorControllers = Battlefield.GetSoldiersSpottedOrInRange((EnhancedNationTeam)otherTeam, transform.position, 75f, 300f);
		alWarriorControllers.RemoveAll(chap => chap.RequiresEvac());
		result = FindRandomTargetInList(alWarriorControllers.ConvertAll(v => (PossibleTarget)v), team, GetGroundRange(), 5f);
		if (result != null) return result;
		return null;
	}

	/// <summary>
	/// Filters the list in place by the heavy check and returns a random survivor, or null when the
	/// list is null, empty or fully filtered out; Random.Range with ints excludes the upper bound.
	/// </summary>
	private PossibleTarget FindRandomTargetInList(List<PossibleTarget> list, int ourteam, float allowedRange, float raycastOffset)
	{
		if (list != null && list.Count > 0)
		{
			list.RemoveAll(v => !CheckTargetHeavy(ourteam, v, allowedRange, raycastOffset));
			if (list.Count > 0) return list[UnityEngine.Random.Range(0, list.Count)];
		}
		return null;
	}


	/// <summary>
	/// Cheap test: the target must be active, alive, within allowedRange and belong to a
	/// non-neutral team other than ourteam.
	/// </summary>
	private bool CheckTargetLight(int ourteam, PossibleTarget targ, float allowedRange)
	{
		if (!targ.gameObject.activeSelf) return false;
		if (targ.IsDead()) return false;
		if (Vector3.Distance(targ.GetCurrentPosition(), transform.position) > allowedRange) return false;
		EnhancedNationTeam targTeam = targ.GetTeam();
		if (targTeam == EnhancedNationTeam.NEUTRAL || (int)targTeam == ourteam) return false;

		return true;
	}

	/// <summary>
	/// Adds a line-of-sight test on obstacle layers to the light check.
	/// </summary>
	private bool CheckTargetHeavy(int ourteam, PossibleTarget targ, float allowedRange, float raycastOffset)
	{
		if (!CheckTargetLight(ourteam, targ, allowedRange)) return false;

		Vector3 targPos = targ.GetCenterPosition();
		Vector3 startPos = GetShootingPosition();
		Vector3 direction = (targPos - startPos).normalized;
		// The line starts 0.3 units out from the muzzle and ends raycastOffset before the target
		// center; for a target 100 units away with offset 5, only the stretch from 0.3 to 95 is
		// tested.
		if (Physics.Linecast(startPos + direction * 0.3f, targPos - direction * raycastOffset, GetObstacleLayers())) return false;
		Debug.DrawRay(startPos + direction * 5f, targPos - direction * raycastOffset, Color.red, 5f);
		return true;
	}

	private Vector3 GetShootingPosition()
	{
		if (shootingPosition != null && shootingPosition.shootingRoot != null)
		{
			// The slot is local to the shooting root and is converted to world space here.
			return shootingPosition.shootingRoot.TransformPoint(shootingPosition.shootingSlot);
		}
		return this.transform.position;
	}

	private float ConvertAngle(float angle)
	{
		return angle > 180 ? angle - 360 : angle; 
	}

	private float ClampAngle(float angle, float min, float max)
	{
		if (angle > 180) angle -= 360;
		angle = Mathf.Clamp(angle, min, max);
		return angle;
	}

	private bool IsLeading()
	{
		return Battlefield.IsLeading();
	}

	public class ShootingPosition
	{
		public Transform shootingRoot;
		public Vector3 shootingSlot;
	}

}
