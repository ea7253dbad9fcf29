/*
 * Runs a soldier's grenade launcher. After a run, FindTarget repeats on the peer whose
 * IsLowestActorId check passes. It tries categories in order (vehicles, positions, helicopters,
 * soldiers not awaiting evac, dynamic turrets) and takes a random usable target from the first
 * category that has one. TrackTarget records the start position, sends a "t" message and schedules
 * ShootTarget, which estimates velocity, adds lead and any miss offset, spawns the grenade and
 * sends an "s" message. Other peers replay both steps through RemoteMessage, and nearby soldiers
 * share bookings so two launchers avoid the same target.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;

[RequireComponent(typeof(WarriorController))]
public class RPGHandler : MonoBehaviour {

	[Header("Префаб гранаты")]
	public GameObject grenadePrefab;
	[Header("Точка стрельбы солдата (ракета рождается в нескольких метров от нее)")]
	public Transform shootingPoint;
	[Header("Расстояние на котором рождается ракета")]
	public float launchOffset = 3f;
	public float groundRange = 400f;
	public float lookaroundInterval = 5f;
	public float aimingInterval = 2f;
	public float airRange = 250f;
	public float maximumAirSpeed = 12f;
	public float missChance = 40f;
	public float airMissChance = 30f;
	public Vector2 missSpread = new Vector2(5f,15f);
	public Vector2 airMissSpread = new Vector2(5f,15f);
	public float reloadTime = 15f;
	public float groundReloadTime = 15f;
	public int ammo = 3;

	// PRIVATE COMMON
	private WarriorController WarriorController;
	/// <summary>
	/// Counts toward ammo only for soldiers with a nonzero OwnerID and no reammo cargo nearby.
	/// </summary>
	private int launchesMade = 0;

	// PRIVATE SERVER
	private float lastShotTime = 0f;
	/// <summary>
	/// Selects groundReloadTime or reloadTime for the wait after the last shot.
	/// </summary>
	private bool lastShotTargetWasGround = false;
	private float firedInterestDelay = 6f;
	/// <summary>
	/// Any booking within firedInterestDelay (6 s) excludes its target; null entries and entries
	/// older than 12 s are pruned.
	/// </summary>
	private List<PossibleTarget.Booked> targetBookedInVicinity = new List<PossibleTarget.Booked>();

	// PRIVATE CLIENTS
	private Vector3 position1 = Vector3.zero;
	private Vector3 position2 = Vector3.zero;
	private bool trackingTarget = false;
	private float timeTrackStarted;
	private PossibleTarget ourTarget;
	private DefinitiveTargetInfo dti;

	void Awake() {
		WarriorController = GetComponent<WarriorController>();
		WarriorController.OnRunFinished+=RunFinished;
		ApplyProfile();
	}

	/// <summary>
	/// The profile is chosen by whether OwnerID is 0; without a profile the inspector miss chances
	/// stay.
	/// </summary>
	void ApplyProfile() {
		GameData.RPGProfile profile = GameData.FindRPGProfile(WarriorController.OwnerID == 0);
		if(profile == null)
			return;
		missChance = profile.groundMissChange;
		airMissChance = profile.airMissChance;
	}

	void RunFinished() {
		CancelInvoke("FindTarget");
		InvokeRepeating("FindTarget", Battlefield.IsSandboxGame() ? Battlefield.GetMobAimDelay() : lookaroundInterval, lookaroundInterval);
	}

	void FindTarget() {
		if (CombatHelicopters.Photon.PhotonStarter.Ref != null && CombatHelicopters.Photon.PhotonStarter.Ref.IsLowestActorId()) {
			// Here, running out of ammo outside historic mode stops the search right after the
			// broadcast.
			if(!PlayerData.IsHistoric && launchesMade >= ammo) {
				gameObject.BroadcastMessage("OutOfAmmo",SendMessageOptions.DontRequireReceiver);
				return;
			}

			float reloadDuration = lastShotTargetWasGround ? groundReloadTime : reloadTime;
			// lastShotTime already carries a random 0 to 3 s added at the shot, so with defaults
			// the wait is 15 to 18 s.
			if(Time.time - reloadDuration < lastShotTime) {
				return;
			}

			// No new search starts while a tracked shot is pending.
			if(trackingTarget) {
				return;
			}

			if(!WarriorController.IsSitting) {
				return;
			}

			EnhancedNationTeam usedTeam = WarriorController.Team == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
			
			ClearFiredList();
			
			List<Vehicle> vehicles = Battlefield.GetVehiclesInRange(usedTeam, transform.position, groundRange);
			if (FindAndTrackRandomTarget(vehicles.ConvertAll<PossibleTarget>(v => v), groundRange)) {
				return;
			}

			List<SoldierPosition> positions = Battlefield.GetPositionsInRange(usedTeam, transform.position, groundRange);
			if (FindAndTrackRandomTarget(positions.ConvertAll<PossibleTarget>(v => v), groundRange)) {
				return;
			}

			List<PhotonHelicopterBase> helis = Battlefield.GetPhotonHelicoptersInRange(usedTeam, transform.position, airRange);
			if (FindAndTrackRandomTarget(helis.ConvertAll<PossibleTarget>(v => v), groundRange)) {
				return;
			}

			List<WarriorController> soldiersSpottedOrInRange = Battlefield.GetSoldiersSpottedOrInRange(usedTeam,transform.position,150f,groundRange);
			// Soldiers that require evac are never targeted.
			soldiersSpottedOrInRange.RemoveAll(delegate(WarriorController chap) {
				return chap.RequiresEvac();
			});
			if (FindAndTrackRandomTarget(soldiersSpottedOrInRange.ConvertAll<PossibleTarget>(v => v), groundRange)) {
				return;
			}

			List<DynamicTurret> dynamicTurrets = Battlefield.GetDynamicTurretsInRange(usedTeam, transform.position, groundRange);
			FindAndTrackRandomTarget(dynamicTurrets.ConvertAll<PossibleTarget>(v => v), groundRange);
		}
	}

	/// <summary>
	/// Same-team soldiers within the deploy distance receive the booking through SendMessage and
	/// store it in RPGBookedInProximity.
	/// </summary>
	private void BookAsOurTarget(PossibleTarget targ) {
		List<WarriorController> soldiers = Battlefield.GetSoldiersInRange(WarriorController.Team,transform.position,MatchLogic.Instance.DeployTrooperMaxDistance);
		if(soldiers != null) {
			soldiers.ForEach(delegate(WarriorController s) {
				s.gameObject.SendMessage("RPGBookedInProximity",targ, SendMessageOptions.DontRequireReceiver);
			});
		}
	}

	int CalculateTimesFiredRecently(PossibleTarget onTarget) {
		return targetBookedInVicinity.FindAll(delegate(PossibleTarget.Booked tf) {
			return tf != null && tf.target == onTarget && tf.when + firedInterestDelay >= Time.time;
		}).Count;
	}

	void ClearFiredList() {
		targetBookedInVicinity.RemoveAll(delegate(PossibleTarget.Booked tf) {
			return tf == null || (tf.when + 2f * firedInterestDelay < Time.time);
		});
	}

	public void RPGBookedInProximity(PossibleTarget targ) {
		targetBookedInVicinity.Add(new PossibleTarget.Booked { target = targ, when = Time.time});
		ClearFiredList();
	}

	/// <summary>
	/// The list is filtered in place through CheckTarget, and a survivor is picked uniformly; a
	/// null or empty result returns false without tracking.
	/// </summary>
	bool FindAndTrackRandomTarget(List<PossibleTarget> list, float allowedRange) {
		PossibleTarget target = null;
		if(list != null && list.Count > 0) {
			list.RemoveAll(delegate(PossibleTarget v) {
				return !CheckTarget (v, allowedRange);
			});
			if(list.Count > 0) {
				target = list[UnityEngine.Random.Range(0, list.Count)];
			}
		}
		if(target == null) {
			return false;
		}
		TrackTarget(target, DefinitiveTargetInfo.PossibleTarget(target));
		BookAsOurTarget(target);
		return true;
	}

	// ТОЛЬКО ДЛЯ СЕРВЕРА
	bool CheckTarget(PossibleTarget targ, float range) {
		if(!targ.gameObject.activeSelf) {
			return false;
		}
		if(targ.IsDead()) {
			return false;
		}
		// Unlike the missile group limit, a single recent booking rules a target out.
		int timesFired = CalculateTimesFiredRecently(targ);
		if(timesFired > 0) {
			return false;
		}
		return CheckTargetHeavy(targ.GetCenterPosition(), Vector3.zero, range);
	}

	// ТОЛЬКО ДЛЯ СЕРВЕРА
	bool CheckTargetHeavy(Vector3 targPoint, Vector3 offset, float range) {
		// Range is measured from the transform, but line of sight from shootingPoint; the first 5
		// m and the last 6 m before the target point are not tested.
		float distance = Vector3.Distance(targPoint, transform.position);
		if(distance > range) {
			return false;
		}
		Vector3 finalTarget = targPoint + offset;
		Vector3 pointLaunched = shootingPoint.position;
		Vector3 direction = (finalTarget - pointLaunched).normalized;
		bool isObstacleInTheWay = Physics.Linecast(pointLaunched + direction * 5f, finalTarget - 6f * direction, Helper.ObstaclesLayers);
		if(isObstacleInTheWay) {
			Debug.DrawLine(
				pointLaunched + direction * 5f,
				finalTarget - 6f*direction,
				Color.cyan,
				5f
			);
			return false;
		}
		return true;
	}

	// СЕРВЕР - ECHO КЛИЕНТ - НЕТ ЭХО
	void TrackTarget(PossibleTarget targ, DefinitiveTargetInfo targetInfo, bool butDontShoot = false) {
		if(targ == null || WarriorController.IsDead()) {
			return;
		}

		ourTarget = targ;

		// Start time and position1 are the baseline for the velocity estimate in ShootTarget.
		timeTrackStarted = Time.time;
		position1 = ourTarget.GetCenterPosition();

		dti = targetInfo;
		trackingTarget = true;

		// The deciding peer sends the track message and shoots after 1 to 1.5 aimingInterval (2 to
		// 3 s by default); with butDontShoot only the state is recorded until the shot message
		// arrives.
		if(!butDontShoot) {
			SendTrackTarget();
			StartCoroutine(ShootAfter(UnityEngine.Random.Range(1f*aimingInterval,1.5f*aimingInterval)));
		}
	}

	void SendTrackTarget() {
		ExitGames.Client.Photon.Hashtable message = DefinitiveTargetInfo.ToHashtable(dti);
		message.Add("t",1);
		WarriorController.SendRemoteMessage(message);
	}

	// ТОЛЬКО ДЛЯ СЕРВЕРА
	IEnumerator ShootAfter(float seconds) {
		yield return new WaitForSeconds(seconds);
		ShootTarget();
	}

	// ТОЛЬКО ДЛЯ СЕРВЕРА
	void ShootTarget(bool offsetIsDefined = false, float offsetToUse = 0f) {
		if(ourTarget == null || WarriorController.IsDead()) {
			trackingTarget = false;
			return;
		}

		ClearFiredList();
		position2 = ourTarget.GetCenterPosition();

		float toHit = 0f;
		if(offsetIsDefined) {
			toHit = offsetToUse;
		}
		else {
			float miss = dti.IsHelicopter() ? airMissChance : missChance;
			Vector2 spread = dti.IsHelicopter() ? airMissSpread : missSpread;
			// A roll above the miss chance gives 0; otherwise a spread magnitude with random sign
			// is used. With missChance 40, a roll of 63 hits, while 25 might give -9.
			toHit = UnityEngine.Random.Range(0f,100f) > miss ? 0f : Mathf.Sign(UnityEngine.Random.Range(-1f,1f)) * UnityEngine.Random.Range(spread.x,spread.y);
		}

		// Velocity is displacement over tracked time, capped at 5 s by default; a helicopter
		// covering 30 m in 2 s (15 m/s) exceeds maximumAirSpeed and the shot is dropped.
		float timeTracked = Mathf.Min(aimingInterval * 2.5f, Time.time - timeTrackStarted);
		Vector3 targetPosition = ourTarget.GetCenterPosition();
		Vector3 near = targetPosition;
		if(dti.IsHelicopter() && Vector3.Distance(targetPosition,position1)/timeTracked > maximumAirSpeed) {
			trackingTarget = false;
			return;
		}

		float myDistance = Vector3.Distance(transform.position,targetPosition);
		float grenadeSpeed = Mathf.Max(50, grenadePrefab.GetComponent<ProjectileCollision>().speed.z);
		// Lead is flight time (distance over speed, at least 50) times velocity: 200 m at 50 m/s
		// is 4 s, so 3 m/s gives 12 m; the miss is split as toHit/2 on x and z.
		Vector3 finalTarget = near + (myDistance/grenadeSpeed)*((targetPosition-position1)/timeTracked) + new Vector3(toHit/2f,0,toHit/2f);

		// Spawns 3 m from shootingPoint toward the aim point; the grenade is destroyed after 7 s.
		Vector3 launchTo = shootingPoint.position + (finalTarget-shootingPoint.position).normalized*3f;
		GameObject spawned = grenadePrefab.Spawn(launchTo);
		spawned.transform.LookAt(finalTarget);
		spawned.GetComponent<ProjectileCollision>().ReceiveOwner(WarriorController.OwnerID,WarriorController.Team);
		// Only non-missing shots at ground targets get pointed at the target itself.
		if(toHit == 0f && !dti.IsHelicopter()) {
			spawned.GetComponent<ProjectileCollision>().SetGroundTargetToPointAt(ourTarget);
		}
		Destroy(spawned,7f);
		
		if(WarriorController.OwnerID != 0 && !CargoSystem.IsReammoCargoNear(WarriorController.Team, transform.position)) {
			launchesMade++;
		}

		lastShotTime = Time.time + UnityEngine.Random.Range(0f,3f);

		lastShotTargetWasGround = !dti.IsHelicopter();
		
		// Peers replaying a received shot send nothing back.
		if(!offsetIsDefined) {
			SendShootTarget(toHit);
		}

		// In historic mode below difficulty 3, an enemy launcher near the camera is marked and
		// spotted for 5 s.
		if(PlayerData.IsHistoric && PlayerData.HistoricSettings.Difficulty < 3 && Vector3.Distance(transform.position, Camera.main.transform.position) < 1000f && WarriorController.Team != PlayerData.CurrentTeam) {
			float time = 5f;
			WarriorController.PaintForNext(time,-1,false);
			MatchLogic.Instance.SkyScanner.SoldierSpotted(WarriorController.id, time, false);
		}

		// Clearing these lets FindTarget search again.
		trackingTarget = false;
		ourTarget = null;
		dti = null;

		// ПОВОРОТ К ЦЕЛОЧКЕ
		Quaternion look = Quaternion.LookRotation(finalTarget - transform.position);
		// Only yaw changes, turning the soldier toward the aim point.
		transform.eulerAngles = new Vector3(transform.eulerAngles.x,look.eulerAngles.y,transform.eulerAngles.z);
	}

	void SendShootTarget(float offset) {
		ExitGames.Client.Photon.Hashtable message = DefinitiveTargetInfo.ToHashtable(dti);
		message.Add("s",1);
		message.Add("o",offset);
		WarriorController.SendRemoteMessage(message);
	}

	public void RemoteMessage(ExitGames.Client.Photon.Hashtable hashtable) {
		// Because the shot message carries the offset, every peer applies the same miss.
		if(hashtable.ContainsKey("t")) {
			DefinitiveTargetInfo dti_ = DefinitiveTargetInfo.FromHashtable(hashtable);
			PossibleTarget temporalTarget = dti_.GetPossibleTarget();
			TrackTarget(temporalTarget, dti_, true);
			return;
		}
		if(hashtable.ContainsKey("s")) {
			float offset = (float)hashtable["o"];
			ShootTarget(true,offset);
			return;
		}
	}
}
