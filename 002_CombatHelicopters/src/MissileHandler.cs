/*
 * Runs a ground soldier's anti-air launcher. After each finished run, LookAroundLaunchMissile
 * repeats every aimingTime seconds. It picks the nearest unobstructed heat-emitting UFO, then the
 * nearest eligible helicopter, and schedules CheckTargetAndLaunchMissile after a short random
 * delay. That check re-validates the stored possibleTarget and calls LaunchMissile, which spawns
 * the missile, starts the reload, counts ammo and tells nearby friendly soldiers about the launch.
 * Those soldiers record it in targetFiredInVicinity through ManpadLaunchInProximity, which caps
 * how many launchers in a group fire at one helicopter within a short window.
 */
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;

[RequireComponent(typeof(WarriorController))]
public class MissileHandler : MonoBehaviour {

	public GameObject missile;
	public GameObject earlyMissile;
	public float minimumRange = 400f;
	public float maximumRange = 1200f;
	public float altitudeVisibilityCoef = 2.7f;
	public float aimingTime = 4f;
	public float reloadTime = 30f;
	public float ircmDefenseTime = 10f;
	public int ammo = 2;

	// PRIVATES
	private WarriorController WarriorController;
	/// <summary>
	/// Counts toward ammo only for soldiers with a nonzero OwnerID and no reammo cargo nearby, so
	/// other soldiers never run dry.
	/// </summary>
	private int launchesMade = 0;
	/// <summary>
	/// Time.time from which the next launch is allowed; it starts at zero, so the first launch has
	/// no reload wait.
	/// </summary>
	private float reload;

	// PRIVATE SERVER
	private int groupLaunchesLimit = 2;
	private float firedInterestDelay = 10f;
	/// <summary>
	/// Launch bookings from this and nearby launchers; entries older than 2 * firedInterestDelay
	/// (20 s) are pruned, and only those within firedInterestDelay (10 s) count against
	/// groupLaunchesLimit.
	/// </summary>
	private List<PossibleTarget.Booked> targetFiredInVicinity = new List<PossibleTarget.Booked>();

	private bool shootAtFriendlies = false;
	private PossibleTarget possibleTarget = null;
	private const float minLaunchDistance = 170f;
	/// <summary>
	/// 37 degrees; Unity reports upward pitch as negative, so a direction pitched up by less than
	/// this gives DeltaAngle above -minLaunchAngle.
	/// </summary>
	private const float minLaunchAngle = 180-143f;

	void Awake() {
		WarriorController = GetComponent<WarriorController>();
	}

	 void OnEnable() {
		WarriorController.OnRunFinished+=RunFinished;
		WarriorController.OnSoldierDead+=SoldierDead;
	}

	void OnDisable() {
		WarriorController.OnRunFinished-=RunFinished;
		WarriorController.OnSoldierDead-=SoldierDead;
	}

	/// <summary>
	/// Cancelling first keeps repeated run completions from stacking several repeating scans.
	/// </summary>
	void RunFinished() {
		CancelInvoke("LookAroundLaunchMissile");
		InvokeRepeating("LookAroundLaunchMissile", Battlefield.IsSandboxGame() ? Battlefield.GetMobAimDelay() : aimingTime, aimingTime);
	}

	void SoldierDead() {
		Destroy(this);
	}

	void ShootAtFriendlies() {
		shootAtFriendlies = true;
		Debug.Log("Manpad will shoot at friendlies from now on");
	}

	void LookAroundLaunchMissile() {
		// Scanning runs only on the peer where PhotonStarter.Ref exists and IsLowestActorId is
		// true.
		if (CombatHelicopters.Photon.PhotonStarter.Ref != null && CombatHelicopters.Photon.PhotonStarter.Ref.IsLowestActorId()) {
			// Outside historic mode an exhausted launcher broadcasts OutOfAmmo on every scan; the
			// next check then stops the scan in every mode.
			if(!PlayerData.IsHistoric && launchesMade >= ammo) {
				gameObject.BroadcastMessage("OutOfAmmo",SendMessageOptions.DontRequireReceiver);
			}
			if(Time.time < reload || launchesMade >= ammo) {
				return;
			}
			if(!WarriorController.IsSitting) {
				return;
			}

			EnhancedNationTeam usedTeam = shootAtFriendlies ? WarriorController.Team : (WarriorController.Team == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA);

			List<UFOScript> ufos = Battlefield.GetUFOInRange((int)usedTeam, transform.position, maximumRange);
			ufos.RemoveAll(delegate(UFOScript u) {
				if(!u.IsHeatAirTarget()) return true;
				float distance = Vector3.Distance(transform.position, u.GetCurrentPosition());
				// A target must lie within both the altitude funnel and its own spotting distance.
				if(distance > GetShootingDistanceByFunnel(u.GetRadioAltitude()) || distance > u.GetSpottingDistance()) return true;
				return false;
			});
			ufos.Sort(delegate(UFOScript h1, UFOScript h2) {
				return Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition()));
			});
			foreach(UFOScript target in ufos) {
				Vector3 destination = target.GetCenterPosition();
				Vector3 pointLaunched = transform.position;
				Vector3 direction = (destination - pointLaunched).normalized;
				// The line starts 2 m toward the target, so geometry within the first 2 m from the
				// shooter does not count as an obstacle.
				bool isObstacleInTheWay = Physics.Linecast(pointLaunched + direction * 2f, destination, Helper.ObstaclesLayers);
				if(!isObstacleInTheWay) {
					possibleTarget = target;
					// A pending check is not rescheduled; a later assignment before it fires only
					// changes which target it tests.
					if(!IsInvoking("CheckTargetAndLaunchMissile")) {
						Invoke("CheckTargetAndLaunchMissile",UnityEngine.Random.Range(1.5f,2.5f));
					}
					break;
				}
			}

			// Helicopters are searched after UFOs, so an eligible helicopter replaces a UFO chosen
			// in the same scan.
			List<PhotonHelicopterBase> helicopters = Battlefield.GetPhotonHelicoptersInRange(usedTeam, transform.position, maximumRange);
			helicopters.RemoveAll(delegate(PhotonHelicopterBase h) {
				float distance = Vector3.Distance(transform.position, h.GetCurrentPosition());
				if(distance > GetShootingDistanceByFunnel(h.GetLastPosition().radioHeight) || distance > h.GetSpottingDistance()) return true;
				return false;
			});
			helicopters.Sort(delegate(PhotonHelicopterBase h1, PhotonHelicopterBase h2) {
				return Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition()));
			});
			ClearFiredList();
			foreach(PhotonHelicopterBase target in helicopters) {
				if(Time.time - target.GetLastIRCMLaunch() < ircmDefenseTime) {
					continue;
				}
				int timesFired = CalculateTimesFiredRecently(target);
				if(timesFired >= groupLaunchesLimit) {
					continue;
				}
				Vector3 destination = target.GetCenterPosition();
				Vector3 pointLaunched = transform.position;
				Vector3 direction = (destination - pointLaunched).normalized;

				float distance = Vector3.Distance(pointLaunched, destination);
				Quaternion rotation = Quaternion.LookRotation(direction);
				// Targets closer than 170 m must be at least 37 degrees up: one 100 m out and 40 m
				// up (about 22 degrees) is skipped, one 100 m out and 100 m up (45 degrees)
				// passes.
				if(distance < minLaunchDistance && Mathf.DeltaAngle(0, rotation.eulerAngles.x) > -minLaunchAngle) {
					continue;
				}
				bool isObstacleInTheWay = Physics.Linecast(pointLaunched + direction * 2f, destination, Helper.ObstaclesLayers);
				if(!isObstacleInTheWay) {
					possibleTarget = target;
					if(!IsInvoking("CheckTargetAndLaunchMissile")) {
						Invoke("CheckTargetAndLaunchMissile",UnityEngine.Random.Range(0.7f,aimingTime-0.2f));
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// With defaults, 100 m of height gives 400 + 270 = 670 m, 400 m gives 1480 capped to 1200, and
	/// negative heights give 400.
	/// </summary>
	float GetShootingDistanceByFunnel(float height) {
		float newMax = minimumRange + Mathf.Max(0, height) * altitudeVisibilityCoef;
		return Mathf.Min(newMax, maximumRange);
	}

	/// <summary>
	/// A missing or inactive target and the group limit leave possibleTarget set; every other
	/// failure clears it.
	/// </summary>
	void CheckTargetAndLaunchMissile() {
		if(possibleTarget == null || !possibleTarget.gameObject.activeSelf) {
			return;
		}
		if(possibleTarget.IsDead() || WarriorController.IsDead()) {
			possibleTarget = null;
			return;
		}
		if(Time.time - possibleTarget.GetLastIRCMLaunch() < ircmDefenseTime) {
			possibleTarget = null;
			return;
		}
		ClearFiredList();
		int timesFired = CalculateTimesFiredRecently(possibleTarget);
		if(timesFired >= groupLaunchesLimit) {
			return;
		}
		Vector3 destination = possibleTarget.GetCenterPosition();
		Vector3 pointLaunched = transform.position;
		float funnel = GetShootingDistanceByFunnel(possibleTarget.GetRadioAltitude());
		float distance = Vector3.Distance(pointLaunched, destination);
		if(distance > funnel) {
			possibleTarget = null;
			return;
		}
		Vector3 direction = (destination - pointLaunched).normalized;
		Quaternion rotation = Quaternion.LookRotation(direction);
		if(distance < minLaunchDistance && Mathf.DeltaAngle(0, rotation.eulerAngles.x) > -minLaunchAngle) {
			possibleTarget = null;
			return;
		}
		bool isObstacleInTheWay = Physics.Linecast(pointLaunched + direction * 2f, destination, Helper.ObstaclesLayers);
		if(!isObstacleInTheWay) {
			LaunchMissile(possibleTarget);
		}
		else {
			possibleTarget = null;
		}
	}

	void ClearFiredList() {
		targetFiredInVicinity.RemoveAll(delegate(PossibleTarget.Booked tf) {
			// Pruning at twice the window keeps the list short while still covering everything
			// CalculateTimesFiredRecently counts.
			return tf.when + 2*firedInterestDelay < Time.time;
		});
	}

	int CalculateTimesFiredRecently(PossibleTarget onTarget) {
		return targetFiredInVicinity.FindAll(delegate(PossibleTarget.Booked tf) {
			return tf.target == onTarget && tf.when + firedInterestDelay >= Time.time;
		}).Count;
	}

	public void ManpadLaunchInProximity(PossibleTarget onTarget) {
		targetFiredInVicinity.Add(new PossibleTarget.Booked { target = onTarget, when = Time.time});
		ClearFiredList();
	}
	
	void LaunchMissile(PossibleTarget target) {
		// Reload and ammo are checked again because this runs after a delay.
		if(Time.time > reload && launchesMade < ammo) {
			GameObject usedMissile = PlayerData.BattleGeneration <= 2 ? earlyMissile : missile;
			Vector3 direction = (possibleTarget.GetCenterPosition() - transform.position).normalized;
			if(target is PhotonHelicopterBase) {
				// For helicopters, flight time is estimated as the square root of distance over
				// acceleration (for example, 800 m at 50 gives 4 s), and the aim moves to the
				// predicted position.
				float time = Mathf.Sqrt(Vector3.Distance(possibleTarget.GetCenterPosition(), transform.position) / usedMissile.GetComponent<SAMBehaviour>().acceleration);
				Vector3 predictedPosition = (target as PhotonHelicopterBase).PredictCenterPositionIn(time);
				direction = (predictedPosition - transform.position).normalized;
			}
			Quaternion rotation = Quaternion.LookRotation(direction);
			// Flatter directions are raised to exactly 37 degrees up with yaw kept, and the
			// missile spawns 5 m along that heading.
			if(Mathf.DeltaAngle(0, rotation.eulerAngles.x) > -minLaunchAngle) {
				rotation = Quaternion.Euler(-minLaunchAngle, rotation.eulerAngles.y, rotation.eulerAngles.z);
			}
			GameObject rocket = usedMissile.Spawn(Helper.RocketsRoot,transform.position + rotation * Vector3.forward * 5f,rotation);
			float misfireChance = 0.1f;
			// Generations 1 to 3 give 0.4, 0.25 and 0.15; any other generation keeps 0.1.
			if(PlayerData.BattleGeneration == 1) {
				misfireChance = 0.4f;
			}
			else if(PlayerData.BattleGeneration == 2) {
				misfireChance = 0.25f;
			}
			else if(PlayerData.BattleGeneration == 3) {
				misfireChance = 0.15f;
			}
			rocket.GetComponent<SAMBehaviour>().GroundLaunch(target, WarriorController.OwnerID, misfireChance);
			if(WarriorController.OwnerID != 0 && !CargoSystem.IsReammoCargoNear(WarriorController.Team, transform.position)) {
				launchesMade++;
			}
			// Historic mode doubles the reload, e.g. 60 s instead of 30.
			reload = Time.time + (PlayerData.IsHistoric ? 2f : 1f) * reloadTime;
			List<WarriorController> soldiers = Battlefield.GetSoldiersInRange(WarriorController.Team, transform.position, 70f);
			if(soldiers != null) {
				soldiers.ForEach(delegate(WarriorController s) {
					s.gameObject.SendMessage("ManpadLaunchInProximity",target, SendMessageOptions.DontRequireReceiver);
				});
			}
			// In historic mode below difficulty 3, an enemy launcher within 1000 m of the main
			// camera is marked and reported spotted for 10 s after firing.
			if(PlayerData.IsHistoric && PlayerData.HistoricSettings.Difficulty < 3 && Vector3.Distance(transform.position, Camera.main.transform.position) < 1000f && WarriorController.Team != PlayerData.CurrentTeam) {
				float time = 10f;
				WarriorController.PaintForNext(time,-1,false);
				MatchLogic.Instance.SkyScanner.SoldierSpotted(WarriorController.id, time, false);
			}
		}
	}
}
