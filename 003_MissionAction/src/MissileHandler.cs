/*
 * Runs a soldier's heat-seeking missile launcher, but only on the client with the lowest actor id.
 * When the warrior's run finishes, a repeating scan picks the nearest unobstructed air target
 * inside an altitude-dependent range. The scan then schedules a delayed re-check, and that
 * re-check spawns the missile. Each launch is reported to allied soldiers within 70 units through
 * ManpadLaunchInProximity. Their shared record of recent launches caps how many missiles a group
 * sends at one target. Ammo and reload time gate every launch.
 */
using UnityEngine;

[RequireComponent(typeof(WarriorController))]
public class MissileHandler : MonoBehaviour
{
	public float minimumRange = 400f;
	public float maximumRange = 1200f;
	public float altitudeVisibilityCoef = 2.7f;
	public float aimingTime = 4f;
	public float reloadTime = 30f;
	public float ircmDefenseTime = 10f;
	public GameObject missile;
	public GameObject earlyMissile;
	private WarriorController WarriorController;
	private int launchesMade;
	public int ammo = 2;
	private int groupLaunchesLimit = 2;
	private float firedInterestDelay = 10f;
	/// <summary>
	/// Each entry is one launch. Entries count toward the group limit for firedInterestDelay (10 s)
	/// and are pruned after twice that (20 s).
	/// </summary>
	private System.Collections.Generic.List<PossibleTarget.Booked> targetFiredInVicinity = new System.Collections.Generic.List<PossibleTarget.Booked>(); //when fired, by which dummy
	private bool shootAtFriendlies = false;
	private PossibleTarget possibleTarget = null;
	private const float minLaunchDistance = 170f;
	const float minLaunchAngle = 37f;//0.65f rad = 37 degrees
	private float reload;

	void Awake()
	{
		WarriorController = GetComponent<WarriorController>();
	}

	void OnEnable()
	{
		WarriorController.OnRunFinished += RunFinished;
		WarriorController.OnSoldierDead += SoldierDead;
	}

	void OnDisable()
	{
		WarriorController.OnRunFinished -= RunFinished;
		WarriorController.OnSoldierDead -= SoldierDead;
	}

	private void RunFinished()
	{
		// Cancelling first keeps repeated run finishes from stacking several scan loops.
		CancelInvoke ("LookAroundLaunchMissile");
		//start to find targets at each <aimingTime> seconds
		InvokeRepeating("LookAroundLaunchMissile", Battlefield.IsSandboxGame () ? Battlefield.GetMobAimDelay () : aimingTime, aimingTime);
	}

	private void SoldierDead()
	{
		Destroy(this);
	}
	//used by host 
	private void ShootAtFriendlies()
	{
		shootAtFriendlies = true;
		Debug.Log ("Manpad will shoot at friendlies from now on");
	}

	private void LookAroundLaunchMissile()
	{
		if(PhotonStarter.Ref  !=null && PhotonStarter.Ref.IsLowestActorId())
		{//ask host, manpads shouldn't have own authority
			// In non-historic games OutOfAmmo is broadcast on every scan once ammo is spent. In
			// historic games launchesMade still blocks firing on the next check.
			if(!PlayerData.IsHistoric && launchesMade >= ammo)
			{
				gameObject.BroadcastMessage("OutOfAmmo", SendMessageOptions.DontRequireReceiver);
			}
			if(Time.time < reload || launchesMade >= ammo)
			{
				return;
			}
			if(!WarriorController.IsSitting)
			{
				return;
			}
			// Any team other than Alpha targets Alpha, and Alpha targets Bravo. ShootAtFriendlies
			// switches this to the soldier's own team.
			int enemyTeam = shootAtFriendlies ? WarriorController.team : (WarriorController.team == (int)Team.Alpha) ? (int)Team.Bravo : (int)Team.Alpha;
			var potentialTargets = Battlefield.GetUFOInRange(enemyTeam, transform.position, maximumRange);
			
			potentialTargets.RemoveAll(u => {
				if(!u.IsHeatAirTarget())
					return true;
				float dist = Vector3.Distance(transform.position, u.GetCurrentPosition());
				// For example, a target at radio altitude 100 gives a funnel of 400 + 100 × 2.7 =
				// 670, so a target 800 away is dropped.
				if(dist > GetShootingDistanceByFunnel(u.GetRadioAltitude()) || dist > u.GetSpottingDistance())
					return true;
				return false;
			});
			potentialTargets.Sort((h1, h2) => Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition())));//sorted by distance, short first
			foreach(var heli in potentialTargets)
			{
				var pos = heli.GetCenterPosition();
				var tpos = transform.position;
				var dir = (pos-tpos).normalized;
				// The sight line starts 2 units out from the soldier toward the target.
				if( ! Physics.Linecast(tpos+dir*2f, pos, Helper.ObstaclesLayers))
				{
					// The helicopter pass below can overwrite this choice before the delayed check
					// runs, because only one check is pending at a time.
					possibleTarget = heli;
					if( ! IsInvoking("CheckTargetAndLaunchMissile"))
					{
						Invoke("CheckTargetAndLaunchMissile", UnityEngine.Random.Range(1.5f, 2.5f));
					}
					break;
				}
			}
			var heliBattles = Battlefield.GetPhotonHelicoptersInRange(enemyTeam, transform.position, maximumRange);
			heliBattles.RemoveAll(h => {
				float dist = Vector3.Distance(transform.position, h.GetCurrentPosition());
				if(dist > GetShootingDistanceByFunnel(h.GetLastPosition().radioHeight) || dist > h.GetSpottingDistance())
					return true;
				return false;
			});
			heliBattles.Sort((h1, h2) => Vector3.Distance(transform.position, h1.GetCurrentPosition()).CompareTo(Vector3.Distance(transform.position, h2.GetCurrentPosition())));//sorted by distance, short first
			// Stale launch records are pruned before counting recent launches per helicopter.
			ClearFiredList();
			foreach(var heli in heliBattles)
			{
				// Helicopters that released countermeasures within ircmDefenseTime (10 s) are
				// skipped.
				if(Time.time - heli.GetLastIRCMLaunch() < ircmDefenseTime)
					continue;
				if(CalculateTimesFiredRecently(heli) >= groupLaunchesLimit)
					continue;

				var pos = heli.GetCenterPosition();
				var tpos = transform.position;
				var dir = (pos-tpos).normalized;
				float distance = Vector3.Distance(tpos, pos);
				Quaternion forward = Quaternion.LookRotation(dir);
				if(distance < minLaunchDistance)//closer 170 then, not launch if target below 37 deg
				{
					// Unity reports upward pitch as a negative euler x. Inside 170 units, a target
					// is kept only if it sits more than 37° above the horizon. A target 100 away
					// horizontally and 50 up is about 27° up, so it is skipped.
					if(Mathf.DeltaAngle(0f, forward.eulerAngles.x) > -minLaunchAngle)
						continue;
				}
				if( ! Physics.Linecast(tpos+dir*2f, pos, Helper.ObstaclesLayers))
				{
					possibleTarget = heli;
					if( ! IsInvoking("CheckTargetAndLaunchMissile"))
					{
						Invoke("CheckTargetAndLaunchMissile", UnityEngine.Random.Range(0.7f, aimingTime-0.2f));
					}
					break;
				}
			}
		}
	}

	float GetShootingDistanceByFunnel(float height)
	{
		// Negative altitude counts as 0, giving 400. An altitude of 400 gives 400 + 1080 = 1480,
		// which is capped at 1200.
		return Mathf.Min(minimumRange + Mathf.Max(0, height) * altitudeVisibilityCoef, maximumRange);
	}

	private void CheckTargetAndLaunchMissile()
	{
		// Every scan condition is checked again because the target may have moved during the
		// random delay. When the group limit is reached, possibleTarget is left set.
		if(possibleTarget != null && possibleTarget.gameObject.activeSelf)
		{
			if(possibleTarget.IsDead() || WarriorController.IsDead())
			{
				possibleTarget = null;
				return;
			}
			if(Time.time - possibleTarget.GetLastIRCMLaunch() < ircmDefenseTime)
			{
				possibleTarget = null;
				return;
			}
			ClearFiredList();
			if(CalculateTimesFiredRecently(possibleTarget) >= groupLaunchesLimit)
			{
				return;
			}

			var pos = possibleTarget.GetCenterPosition();
			var tpos = transform.position;
			float allowedRange = GetShootingDistanceByFunnel(possibleTarget.GetRadioAltitude());
			var distance = Vector3.Distance(tpos, pos);
			if(distance > allowedRange)
			{
				possibleTarget = null;
				return;
			}
			var dir = (pos-tpos).normalized;
			Quaternion forward = Quaternion.LookRotation(dir);
			if(distance < minLaunchDistance)//closer 170 then, not launch if target below 37 deg
			{
				if(Mathf.DeltaAngle(0f, forward.eulerAngles.x) > -minLaunchAngle)
				{
					possibleTarget = null;
					return;
				}
			}
			if( ! Physics.Linecast(tpos+dir*2f, pos, Helper.ObstaclesLayers))
			{
				LaunchMissile(possibleTarget);
			}
			else
			{
				possibleTarget = null;
				return;
			}
		}
	}

	void ClearFiredList()
	{
		targetFiredInVicinity.RemoveAll(tf => tf.when + 2*firedInterestDelay < Time.time);
	}

	/// <returns>How many manpad missiles was fired recently near.</returns>
	/// <param name="onTarget">Object where.</param>
	int CalculateTimesFiredRecently(PossibleTarget onTarget)
	{
		// Only launches from the last 10 s count, even though ClearFiredList keeps them for 20 s.
		var targets = targetFiredInVicinity.FindAll(tf => tf.target == onTarget && tf.when + firedInterestDelay >= Time.time);
		return targets.Count;
	}

	public void ManpadLaunchInProximity(PossibleTarget onTarget)
	{
		// Reached through SendMessage from LaunchMissile on same-team soldiers within 70 units,
		// which can include this soldier itself.
		targetFiredInVicinity.Add(new PossibleTarget.Booked(){target = onTarget, when = Time.time});
		ClearFiredList();
	}

	private void LaunchMissile(PossibleTarget target)
	{
		if( Time.time > reload && launchesMade < ammo)//enough time passed, less than max. missiles
		{
			GameObject missilePrefab = (PlayerData.BattleGeneration <= 2) ? earlyMissile : missile;
			var direction = (possibleTarget.GetCenterPosition() - transform.position).normalized;

			// Lead is applied only to Photon helicopters. The flight time is sqrt(distance /
			// acceleration), so 900 units at acceleration 100 gives 3 s.
			if(target is PhotonHelicopterBase)//lead
			{
				var distance = Vector3.Distance(possibleTarget.GetCenterPosition(), transform.position);
				float estimatedFlightTime = Mathf.Sqrt(distance / missilePrefab.GetComponent<SAMBehaviour>().acceleration);
				var heli = (PhotonHelicopterBase)target;
				direction = (heli.PredictCenterPositionIn(estimatedFlightTime) - transform.position).normalized;
			}

			Quaternion forward = Quaternion.LookRotation(direction);
			// Clamps the launch pitch to at least 37° upward. Yaw and roll are kept.
			if(Mathf.DeltaAngle(0f, forward.eulerAngles.x) > -minLaunchAngle)
			{
				forward = Quaternion.Euler(-minLaunchAngle, forward.eulerAngles.y, forward.eulerAngles.z);
			}
			// The missile spawns 5 units ahead along the launch direction.
			var go = missilePrefab.Spawn(Helper.RocketsRoot, transform.position + forward*Vector3.forward*5, forward);

			// The countermeasure time handed to the missile depends on battle generation: 0.4 for
			// generation 1, 0.25 for 2, 0.15 for 3, and 0.1 otherwise.
			float ircmTime = 0.1f;
			if(PlayerData.BattleGeneration == 1)
			{
				ircmTime = 0.4f;
			}
			else if(PlayerData.BattleGeneration == 2)
			{
				ircmTime = 0.25f;
			}
			else if(PlayerData.BattleGeneration == 3)
			{
				ircmTime = 0.15f;
			}
			go.GetComponent<SAMBehaviour>().GroundLaunch(target, WarriorController.OwnerID, ircmTime);

			// Owner id 0, or a reammo cargo nearby, leaves launchesMade unchanged.
			if(WarriorController.OwnerID == 0 || CargoSystem.IsReammoCargoNear(WarriorController.team, transform.position))//Player always have reammo = inf missiles
			{
				//do no reduction
			}
			else
			{
				launchesMade++;
			}
			// Historic games double the reload, so 30 s becomes 60 s.
			reload = Time.time + (PlayerData.IsHistoric ? 2f : 1f) * reloadTime;
			var soldiersAtTarget = Battlefield.GetSoldiersInRange(WarriorController.team, transform.position, 70);
			if(soldiersAtTarget != null)
				soldiersAtTarget.ForEach(s => s.gameObject.SendMessage("ManpadLaunchInProximity", target, SendMessageOptions.DontRequireReceiver));

			// In historic games below difficulty 3, an enemy launcher within 1000 units of the
			// main camera is painted and reported to the sky scanner for 10 s.
			if(PlayerData.IsHistoric && PlayerData.HistoricSettings.Difficulty < 3 && Vector3.Distance(transform.position, Camera.main.transform.position) < 1000f)
			{
				if(WarriorController.team != PlayerData.CurrentTeam)
				{
					float paintDuration = 10f;
					WarriorController.PaintForNext(paintDuration);
					Singleton<MatchLogic>.Instance.SkyScanner.SoldierSpotted(WarriorController.id, paintDuration);
				}
			}
		}
	}
}
