using UnityEngine;

[RequireComponent(typeof(WarriorController))]
public class RPGHandler : MonoBehaviour
{
	[Header("Префаб гранаты")]
	public GameObject grenadePrefab;
	[Header("Точка стрельбы солдата (ракета рождается в нескольких метров от нее)")]
	public Transform shootingPoint;
	[Header("Расстояние на котором рождается ракета")]
	public float launchOffset = 3f;//by default
	private WarriorController WarriorController;
	private int launchesMade;
	public float groundRange = 400f;
	public float lookaroundInterval = 5f;
	private float lastShotTime;
	private bool lastShotTargetWasGround = false;
	public float aimingInterval = 2f;
	public float airRange = 250f;
	private bool trackingTarget;
	private float timeTrackStarted;
	public float maximumAirSpeed = 12f;
	private PossibleTarget ourTarget;
	private DefinitiveTargetInfo dti;
	public float missChance = 40f;//must be customizable, higher on low difficulty and higher on air target
	public float airMissChance = 30f;//must be customizable, higher on low difficulty and higher on air target
	public Vector2 missSpread = new Vector2(5f, 15f);//miss for _!accuracy math_
	public Vector2 airMissSpread = new Vector2(5f, 15f);//miss for _!accuracy math_
	public float reloadTime = 15f;
	public float groundReloadTime = 15f;
	public int ammo = 3;
	private float firedInterestDelay = 6f;//around this amount of time, the aim of projectile (launched at player) will shift, because his position will be different
	private System.Collections.Generic.List<PossibleTarget.Booked> targetBookedInVicinity = new System.Collections.Generic.List<PossibleTarget.Booked>();//when fired, by which dummy
	private Vector3 position1 = Vector3.zero;
	private Vector3 position2 = Vector3.zero;

	void Awake()
	{
		WarriorController = GetComponent<WarriorController>();
		WarriorController.OnRunFinished += RunFinished;
		ApplyProfile();
	}

	private void ApplyProfile()
	{
		var p = GameData.FindRPGProfile(WarriorController.OwnerID == 0);
		if(p != null)
		{
			missChance = p.groundMissChange;
			airMissChance = p.airMissChance;
		}
	}

	private void RunFinished()
	{
		CancelInvoke ("FindTarget");
		//start to find targets at each <lookaroundInterval>
		InvokeRepeating("FindTarget", Battlefield.IsSandboxGame() ? Battlefield.GetMobAimDelay() : lookaroundInterval, lookaroundInterval);
	}

	private void FindTarget()
	{
		if(PhotonStarter.Ref != null && PhotonStarter.Ref.IsLowestActorId())
		{//find target on host
			if(!PlayerData.IsHistoric && launchesMade >= ammo)
			{
				gameObject.BroadcastMessage("OutOfAmmo", SendMessageOptions.DontRequireReceiver);
				return;
			}
			float currentReload = lastShotTargetWasGround ? groundReloadTime : reloadTime;
			if(Time.time - currentReload < lastShotTime)
			{
				return;
			}
			if(trackingTarget)
			{
				return;
			}
			if(!WarriorController.IsSitting)
			{
				return;
			}

			int enemyTeam = (WarriorController.team == (int)Team.Alpha) ? (int)Team.Bravo : (int)Team.Alpha;
			ClearFiredList();

			var vehicles = Battlefield.GetVehiclesInRange(enemyTeam, transform.position, groundRange);
			if(FindAndTrackRandomTarget(vehicles.ConvertAll<PossibleTarget>(v => v), groundRange))//vehicles have fixed position
				return;
			var positions = Battlefield.GetPositionsInRange(enemyTeam, transform.position, groundRange);
			if(FindAndTrackRandomTarget(positions.ConvertAll<PossibleTarget>(v => v), groundRange))//not fixed, but host will quickly remove positions, that too far
				return;
			var helicopters = Battlefield.GetPhotonHelicoptersInRange(enemyTeam, transform.position, airRange);
			if(FindAndTrackRandomTarget(helicopters.ConvertAll<PossibleTarget>(v => v), groundRange))//not fixed, this call can possibly track helicopters
				return;
			var soldiers = Battlefield.GetSoldiersSpottedOrInRange(enemyTeam, transform.position, 150, groundRange);
			soldiers.RemoveAll(chap => chap.RequiresEvac());//we do not shoot at passengers
			if(FindAndTrackRandomTarget(soldiers.ConvertAll<PossibleTarget>(v => v), groundRange))
				return;
			var turrets = Battlefield.GetDynamicTurretsInRange(enemyTeam, transform.position, groundRange);
			if(FindAndTrackRandomTarget(turrets.ConvertAll<PossibleTarget>(v => v), groundRange))//live turrets can only be killed by army
				return;
		}
	}
	//Book the postion as our target to the host, so later it will shift the position at which projectile will be launched
	private void BookAsOurTarget(PossibleTarget targ)
	{
		var us = Battlefield.GetSoldiersInRange(WarriorController.team, transform.position, Singleton<MatchLogic>.Instance.DeployTrooperMaxDistance);
		if(us != null)
			us.ForEach(s => s.gameObject.SendMessage("RPGBookedInProximity", targ, SendMessageOptions.DontRequireReceiver));
	}

	/// <returns>How many RPG grenades was fired recently near target.</returns>
	/// <param name="onTarget">Object where.</param>
	int CalculateTimesFiredRecently(PossibleTarget onTarget)
	{
		var targets = targetBookedInVicinity.FindAll(tf => tf != null && tf.target == onTarget && tf.when + firedInterestDelay >= Time.time);
		return targets.Count;
	}

	void ClearFiredList()
	{
		targetBookedInVicinity.RemoveAll(tf => tf == null || tf.when + 2*firedInterestDelay < Time.time);
	}

	public void RPGBookedInProximity(PossibleTarget targ)
	{
		targetBookedInVicinity.Add(new PossibleTarget.Booked(){target = targ, when = Time.time});
		ClearFiredList();
	}

	//if an array of possible towards us, select and track one
	bool FindAndTrackRandomTarget(System.Collections.Generic.List<PossibleTarget> list, float allowedRange)
	{
		PossibleTarget t = null;
		if(list != null && list.Count > 0)
		{
			list.RemoveAll(v => ! CheckTarget(v, allowedRange));
			if(list.Count > 0)
			{
				t = list[UnityEngine.Random.Range(0, list.Count)];
			}
		}
		if(t == null)
			return false;
		TrackTarget(t, DefinitiveTargetInfo.PossibleTarget(t));
		BookAsOurTarget(t);
		return true;
	}
	//Is posisble to target
	bool CheckTarget(PossibleTarget targ, float range)
	{
		if(!targ.gameObject.activeSelf)//we do not track inactive objects (military troopers)
			return false;
		if(targ.IsDead())//is alive?
			return false;
		if(CalculateTimesFiredRecently(targ) > 0)
		{//RPG is expensive, it fire one grenade per one spot
			return false;
		}
		return CheckTargetHeavy(targ.GetCenterPosition(), Vector3.zero, range);
	}

	bool CheckTargetHeavy(Vector3 targPoint, Vector3 offset, float range)
	{
		if(Vector3.Distance(targPoint, transform.position) > range)
			return false;
		var pos = targPoint + offset;
		var tpos = shootingPoint.position;
		var dir = (pos-tpos).normalized;
		if(Physics.Linecast(tpos+dir*5f, pos-6f*dir, Helper.ObstaclesLayers))//don;t do suicide
		{
			Debug.DrawLine(tpos+dir*5f, pos-6f*dir, Color.cyan, 5f);
			return false;
		}
		return true;
	}

	private void TrackTarget(PossibleTarget targ, DefinitiveTargetInfo targetInfo, bool butDontShoot = false)
	{
		if(targ == null || WarriorController.IsDead())
			return;
		ourTarget = targ;
		timeTrackStarted = Time.time;
		position1 = ourTarget.GetCenterPosition();
		dti = targetInfo;
		trackingTarget = true;
		if(!butDontShoot)
		{
			SendTrackTarget();
			StartCoroutine(ShootAfter(Random.Range(1f*aimingInterval, 1.5f*aimingInterval)));
		}
	}
	//host to clients
	private void SendTrackTarget()
	{
		var h = DefinitiveTargetInfo.ToHashtable(dti);
		h.Add("t", 1);//t for track
		WarriorController.SendRemoteMessage(h);
	}
	//CODE AFTER ~aiming time
	private System.Collections.IEnumerator ShootAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		ShootTarget();
	}

	void ShootTarget(bool offsetIsDefined = false, float offsetToUse = 0f)
	{
	if(ourTarget == null || WarriorController.IsDead())
	{
		trackingTarget = false;
		return;
	}
	ClearFiredList();
	float targetOffset = 0f;
	if(offsetIsDefined)
	{
		targetOffset = offsetToUse;
	}
	else
	{
		float missChanceToUse = dti.IsHelicopter() ? airMissChance : missChance;
		Vector2 missSpreadToUse = dti.IsHelicopter() ? airMissSpread : missSpread;
		targetOffset = (Random.Range(0f, 100f) > missChanceToUse) ? 0f : Mathf.Sign(Random.Range(-1f, 1f)) * Random.Range(missSpreadToUse.x, missSpreadToUse.y);
	}
		float flightTime = Mathf.Min(aimingInterval*2.5f, (Time.time - timeTrackStarted));
		position2 = ourTarget.GetCenterPosition();
		Vector3 leadingTargetPos = position2;//start our own calculations from scratch here and now
		if(dti.IsHelicopter() && (Vector3.Distance(position2, position1) / flightTime) > maximumAirSpeed)
		{
			trackingTarget = false;
			return;
		}
		float distance = Vector3.Distance(transform.position, position2);
		float projectileSpeed = Mathf.Max(50f, grenadePrefab.GetComponent<ProjectileCollision>().speed.z);
		var targetPosCalculated = leadingTargetPos + distance/projectileSpeed*((position2-position1)/flightTime) + new Vector3(targetOffset/2f, 0, targetOffset/2f);
		var spawnPos = shootingPoint.position + 3f * (targetPosCalculated-shootingPoint.position).normalized;
		var go = grenadePrefab.Spawn(spawnPos);
		go.transform.LookAt(targetPosCalculated);
		go.GetComponent<ProjectileCollision>().ReceiveOwner(WarriorController.OwnerID, WarriorController.team, true);//grenade is an effector, for host it will not damage, for clients, it is an effector too, and it will go through the client-to-host path to make damage
		if(targetOffset == 0f && !dti.IsHelicopter())
		{
			go.GetComponent<ProjectileCollision>().SetGroundTargetToPointAt(ourTarget);
		}
		Destroy(go, 7);
		if(WarriorController.OwnerID == 0 || CargoSystem.IsReammoCargoNear(WarriorController.team, transform.position))//Player always have reammo = inf missiles
		{
			//do no reduction
		}
		else
		{
			launchesMade++;
		}
		lastShotTime = Time.time + Random.Range(0f, 3f);
		lastShotTargetWasGround = !dti.IsHelicopter();
		if(!offsetIsDefined)
		{
			SendShootTarget(targetOffset);
		}
	if(PlayerData.IsHistoric && PlayerData.HistoricSettings.Difficulty < 3 && Vector3.Distance(transform.position, Camera.main.transform.position) < 1000f)
	{
		if(WarriorController.team != PlayerData.CurrentTeam)
		{
			float paintDuration = 5f;
			WarriorController.PaintForNext(paintDuration);
			Singleton<MatchLogic>.Instance.SkyScanner.SoldierSpotted(WarriorController.id, paintDuration);
		}
	}
		trackingTarget = false;
		ourTarget = null;
		dti = null;
		//LOOK AT ----->
	Vector3 dir = targetPosCalculated - transform.position;
	Quaternion lookRot = Quaternion.LookRotation(dir);
	transform.eulerAngles = new Vector3(transform.eulerAngles.x, lookRot.eulerAngles.y, transform.eulerAngles.z);
	}

	private void SendShootTarget(float offset)
	{
		var h = DefinitiveTargetInfo.ToHashtable(dti);
		h.Add("s", 1);//s for shoot
		h.Add("o", offset);//o for offset
		WarriorController.SendRemoteMessage(h);
	}

	public void RemoteMessage(ExitGames.Client.Photon.Hashtable hashtable)
	{
		if(hashtable.ContainsKey("t"))
		{
			var dti = DefinitiveTargetInfo.FromHashtable(hashtable);
			PossibleTarget targ = dti.GetPossibleTarget();
			TrackTarget(targ, dti, true);
		}
		else if(hashtable.ContainsKey("s"))
		{
			float offset = (float)hashtable["o"];
			//if only tracked is host...
			ShootTarget(true, offset);
		}
	}
}
