/*
 * Fires a soldier's rifle on timers. On Start it hooks the WarriorController's run-finished and
 * death events, schedules a one-off read of the gun's bullet speed, and starts repeating scans for
 * enemy helicopters and, in historic or mission play, enemy infantry. Each scan gets candidates
 * from Battlefield and filters them through CheckTarget (active, alive, in range, no obstacle on
 * the line). It then points shootingPoint at the target and calls gun.Shoot. Air and ground fire
 * keep separate cooldown timestamps, and the death handler cancels both repeating scans.
 */
using UnityEngine;
using System.Collections.Generic;

public class RifleHandler : MonoBehaviour {
	public Transform shootingPoint;
	public GunController gun;
	public float airShootingIntervalMin = 1.25f;
	public float airShootingIntervalMax = 3f;
	public float airDistance = 300.0f;
	public Vector3 maxMiss = Vector3.zero;
    private bool debugShootAtFriendlies = false;

	private WarriorController warrior;
	private float nextShootTime;
	private float nextGroundShoot;
	/// <summary>
	/// Used for lead time until FindOutBulletSpeed copies the gun's value 0.3 s after Start.
	/// </summary>
	private float bulletSpeed = 800;

	// Use this for initialization
	void Start () {
		warrior = GetComponent<WarriorController> ();
		warrior.OnRunFinished += RunFinished;
		warrior.OnSoldierDead += WarriorDead;
		Invoke ("FindOutBulletSpeed", 0.3f);
		// Cancelling before scheduling keeps at most one repeating air scan on this component.
		CancelInvoke ("LookForAirTargetAndShoot");
		// The first air scan runs 15 s after Start and then every 0.5 s, but shots are still held
		// back by nextShootTime.
		InvokeRepeating ("LookForAirTargetAndShoot", 15.0f, 0.5f);
		CancelInvoke ("LookForEnemyInfantryAroundAndShoot");

		if (PlayerData.IsHistoric || PlayerData.IsMission) {
			InvokeRepeating ("LookForEnemyInfantryAroundAndShoot", 3.0f, 1.0f);
		}
	}

	private void FindOutBulletSpeed() {
		bulletSpeed = gun.BulletsSpeed;
	}

	private void RunFinished() {

	}

	private void WarriorDead() {
		CancelInvoke ("LookForAirTargetAndShoot");
		CancelInvoke ("LookForEnemyInfantryAroundAndShoot");
	}

	private void LookForAirTargetAndShoot() {
		if (Time.time < nextShootTime) {
			return;
		}
		// Teams are 1 and 2, and any team other than 1 targets team 1; the debug flag below
		// retargets the shooter's own team.
		int shootingVsTeam = warrior.GetTeam () == 1 ? 2 : 1;

        if (debugShootAtFriendlies)
        {
            shootingVsTeam = warrior.GetTeam();
        }

        List<PhotonHelicopterBase> helicoptersInAir = Battlefield.GetPhotonHelicoptersInRange (shootingVsTeam, transform.position, airDistance);

		if (helicoptersInAir.Count > 0) {
			// Nearest first, so the loop below shoots the closest helicopter that has a clear
			// line.
			helicoptersInAir.Sort (
				delegate(PhotonHelicopterBase h1, PhotonHelicopterBase h2) { 
					return Vector3.Distance (transform.position, h1.GetCurrentPosition()).CompareTo (Vector3.Distance (transform.position, h2.GetCurrentPosition())) ; 
				}
			);

			foreach (PhotonHelicopterBase heli in helicoptersInAir) {
				if (CheckTarget (heli, airDistance)) {
					ShootAtAir (heli);
					break;
				}
			}

		}
	}

	private bool CheckTarget(PossibleTarget targ, float range) {
		if (!targ.gameObject.activeSelf) {
			return false;
		}
		if (targ.IsDead ()) {
			return false;
		}
		return CheckTargetHeavy (targ.GetCenterPosition (), Vector3.zero , range);
	}

	/// <summary>
	/// Range is measured from the soldier's transform, but the line-of-sight test runs from
	/// shootingPoint to the target point plus offset.
	/// </summary>
	private bool CheckTargetHeavy(Vector3 targPoint, Vector3 offset,float range) {
		if (Vector3.Distance (targPoint, transform.position) > range) {
			return false;
		}

		Vector3 realTarget = targPoint + offset;
		Vector3 origin = shootingPoint.position;
		Vector3 dir = (realTarget - origin).normalized;
		// The linecast skips the first 1.5 units at the muzzle and the last 6 before the target,
		// so only obstacle-layer geometry in between blocks the shot.
		if (Physics.Linecast(origin + dir * 1.5f, realTarget - 6f * dir, (int) Helper.ObstaclesLayers)) {
			return false;
		}
		return true;
	}

	private void ShootAtAir(PhotonHelicopterBase targ) {
		Vector3 dirToTarget = targ.GetCenterPosition () - shootingPoint.position;

		Quaternion rotToTarget = Quaternion.LookRotation (dirToTarget);
		// Only the body's yaw turns toward the helicopter; pitch is handled by
		// shootingPoint.LookAt below.
		transform.eulerAngles = new Vector3 (transform.eulerAngles.x, rotToTarget.eulerAngles.y, transform.eulerAngles.z);

		// Clamped to at least 1 so the travel time and miss factor stay positive.
		float distance = Mathf.Max(1, Vector3.Distance(targ.GetCenterPosition(), shootingPoint.position));
		float timeToTravel = distance / bulletSpeed;
		// Spread grows with range and never drops below 0.15 of maxMiss: at 150 of 300 the factor
		// is 0.5, at 30 it is 0.1, clamped to 0.15.
		float missCoef = Mathf.Max(0.15f, distance / airDistance);
		Vector3 miss = missCoef * new Vector3(Random.Range(-maxMiss.x, maxMiss.x), Random.Range(-maxMiss.y, maxMiss.y), Random.Range(-maxMiss.z, maxMiss.z));


		// Leads the target by its forward movement over the bullet's flight time: 400 units at
		// speed 800 gives 0.5 s of lead.
		Vector3 extrapolatedTargetPosition = targ.GetCenterPosition() + timeToTravel * targ.GetLastPosition().forwardMovement + miss;
		shootingPoint.LookAt (extrapolatedTargetPosition);

		gun.Shoot ();

		nextShootTime = Time.time + Random.Range (airShootingIntervalMin, airShootingIntervalMax);

		// In historic mode below difficulty 3, a soldier not on the player's team firing within
		// 1000 units of the camera is painted for 3 s and reported to SkyScanner.
		if (PlayerData.IsHistoric && PlayerData.HistoricSettings.Difficulty < 3
			&& Vector3.Distance(transform.position, Camera.main.transform.position) < 1000
			&& warrior.team != PlayerData.CurrentTeam ) {

			float timeToPaint = 3f;
			warrior.PaintForNext (timeToPaint);
			MatchLogic.Instance.SkyScanner.SoldierSpotted (warrior.id, timeToPaint, false);
		}
	}

	private void LookForEnemyInfantryAroundAndShoot() {
		if (Time.time < nextGroundShoot) {
			return;
		}
		// Ground fire is skipped for soldiers more than 1500 units from the main camera.
		if (Vector3.Distance (transform.position, Camera.main.transform.position) > 1500f) {
			return;
		}
		int shootingVsTeam = warrior.GetTeam () == 1 ? 2 : 1;
        if (debugShootAtFriendlies)
        {
            shootingVsTeam = warrior.GetTeam();
        }
        // Ground range defaults to twice airDistance (600 with defaults), but missions cap it at
        // 200.
        float maxDistance = 2 * airDistance;
		if (PlayerData.IsMission) {
			maxDistance = 200;
		}
		List<WarriorController>  soldiers = Battlefield.GetSoldiersInRange (shootingVsTeam, transform.position, maxDistance);
		if (soldiers.Count > 0) {
			bool shootNow = false;
			// Makes up to four random picks (i = 1 to 4) and stops at the first that passes
			// CheckTarget; the same soldier may be picked twice.
			for (int i = 1; !shootNow && i < 5; ++i) {
				WarriorController enemy = soldiers.Random ();
				if (CheckTarget (enemy, maxDistance)) {
					ShootAtEnemySoldier (enemy);
					shootNow = false;
					break;
				}
			}

		}
	}

	private void ShootAtEnemySoldier(WarriorController targ) {
		float distance = 1; 
		// The vertical miss is only upward (0 to maxMiss.y), and distance stays 1, so the spread
		// is not scaled by range.
		Vector3 miss = distance * new Vector3(Random.Range(-maxMiss.x, maxMiss.x), Random.Range(0, maxMiss.y), Random.Range(-maxMiss.z, maxMiss.z));


		Vector3 extrapolatedTargetPosition = targ.GetCenterPosition() + miss;
		shootingPoint.LookAt (extrapolatedTargetPosition);

		gun.Shoot ();
		// The ground cooldown is three times the air interval, which is 3.75 to 9 s with the
		// default values.
		nextGroundShoot = Time.time + 3.0f * Random.Range (airShootingIntervalMin, airShootingIntervalMax);
	}
}
