/*
 * Controls one infantry soldier that can be targeted as a PossibleTarget. An InitializeWarrior
 * overload sets id, team, type and subtype from local or network data, and EquipProperly then
 * applies team materials, team equipment and the chosen model subtype. While it has not arrived,
 * Update moves the CharacterController toward placeToRun after an optional delay. It stops on
 * arrival within 3 units, on water ahead, or when TestStuck sees too little progress, and it kills
 * the soldier on a fast fall. Damage builds up in hits until it reaches health; Death then sets
 * the dead state, schedules destruction and reports to Battlefield.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WarriorController : PossibleTarget
{
    internal const int WARRIOR_REGULAR = 0;
    internal const int WARRIOR_MANPAD = 1;
    internal const int WARRIOR_RPG = 2;
    internal const int WARRIOR_MORTAR = 3;
    internal const int WARRIOR_RIFLEMAN = 4;
    internal const int WARRIOR_HEAVY_MG = 5;

    internal const int WARRIOR_TOTAL = 4;
    /// <summary>
    /// Seconds of actual running after each RunTo before the stuck and fall tests start; Update
    /// counts it down only once DelayBeforeRunning has run out.
    /// </summary>
    internal const float STUCK_TEST_COOLDOWN = 1;

    [SerializeField]
    private Animator Animator = null;

    [Header("Это статическая позиция?")]
    public bool staticPositionSoldier = false;
    [Header("Если статическая позиция - живой корень")]
    public GameObject livePosition = null;
    [Header("Если статическая позиция - мертвый корень")]
    public GameObject deadPosition = null;

    [Header("Специфическая советская экипировка")]
    public Transform[] sovietEquipment = null;
    [Header("Специфическая американская экипировка")]
    public Transform[] americanEquipment = null;

    [Header("Рендререры которым надо переставить материалы")]
    public Renderer[] renderers = null;
    [Header("Советский материал")]
    public Material soviet;
    [Header("Американский материал")]
    public Material americ;

    [SerializeField]
    private GameObject[] ModelSubtypes = null;

    [SerializeField]
    private bool DestroyOnInterruptedRun = false;

    private Coroutine TestStuckCoroutine = null;
    private float StuckTestCooldown = 0;

    private float DelayBeforeRunning = 0;

    private bool _IsSitting = false;

    private CharacterController controller = null;
    private bool _IsDead = false;

    private float nextWaterCheck;
    private float invulnerabilityTill;
    /// <summary>
    /// Accumulated damage; the soldier dies when this reaches health.
    /// </summary>
    private float hits;
    /// <summary>
    /// Absolute Time.time at which Update removes the soldier; 0 means no cleanup is scheduled.
    /// </summary>
    private float cleanupMoment;

    public int health = 5;
    [Header("У солдата есть анимация?")]
    public bool hasAnimator = true;
    [SerializeField]
    private bool CanCaptureZones = true;

    /// <summary>
    /// Compared each frame against the layer-0 state hash to derive IsSitting.
    /// </summary>
    private static readonly int AnimationSitHash = Animator.StringToHash("Base Layer.Sit");

    /// <summary>
    /// Events start as empty lambdas, so they can be invoked without a null check.
    /// </summary>
    public Action OnRunFinished = () => { };
    public Action OnSoldierDead = () => { };
    public Action<bool> OnSitChanged = (bool a) => { };

    /// <summary>
    /// Keys of the Hashtable built by Info, one per synchronized field.
    /// </summary>
    public static byte NETWORK_ID = 1;
    public static byte NETWORK_POSITION = 2;
    public static byte NETWORK_DESTINATION = 3;
    public static byte NETWORK_TEAM = 4;
    public static byte NETWORK_TYPE = 5;
    public static byte NETWORK_SUBTYPE = 6;
    public static byte NETWORK_VARIANT = 7;
    public static byte NETWORK_OWNER = 8;
    public static byte NETWORK_PAINTED_FOR = 9;
    public static byte NETWORK_IS_EVACUEE = 10;
    public static byte NETWORK_CLEANUP_TIMER = 11;

    public int id { get; private set; }
    public int OwnerID { get; private set; }
    public SquadData.HelicopterData OwnerHelicopter { get; private set; }
    public int team { get; private set; }
    public Vector3 destination { get; private set; }
    public int type { get; private set; }
	public int SubType { get; private set; }
	public int Variant { get; private set; }

	public bool arrived { get; private set; }
	public bool Painted { get; private set; }


	private bool requiresEvac = false;

	/// <summary>
	/// MANPAD and RPG soldiers are painted this long unless PaintForNext is called with save set.
	/// </summary>
	private const int SECONDS_MANPAD_PAINTED = 1200;


	public bool IsSitting {
		get {
			return _IsSitting;
		}
		private set {
			// OnSitChanged fires only when the value actually flips.
			if (_IsSitting != value) {
				_IsSitting = value;
				OnSitChanged (_IsSitting);
			}
		}
	}

	public bool WarriorIsDead {
		get {
			return _IsDead;
		}
		// Setting false only clears the flag. Setting true disables the controller, removes the
		// soldier from SkyScanner, plays the death animation, swaps the static live/dead roots one
		// frame later and raises OnSoldierDead.
		private set {
			_IsDead = value;
			if (_IsDead) {
				GetComponent<CharacterController> ().enabled = false;
				MatchLogic.Instance.SkyScanner.Remove (transform);

				if (hasAnimator)
				{
					Animator.Play ("to-Death");
				}

				if (staticPositionSoldier) {
					StartCoroutine (WaitThenSetAliveTo (false));
				}

				OnSoldierDead ();
			}
		}
	}

	/// <summary>
	/// The other overload marks the soldier arrived at its current position; this one then
	/// overrides that with the destination, so Start will call RunTo. Network paint is restored 3 s
	/// later.
	/// </summary>
	public void InitializeWarrior(int i, int t, Vector3 dest, int typ, int subType, int ownerID, int paintedForSeconds = 0, int variant = 0, bool isEvacuee = false, float cleanupTimer = 0f) {
		InitializeWarrior (i, t, typ, subType, ownerID, variant, cleanupTimer);
		arrived = false;
		destination = dest;
        if (paintedForSeconds != 0) {
            StartCoroutine(RepaintFromNetworkIn(3f, paintedForSeconds));
        }
		if (isEvacuee) {
			MarkForEvac ();
		}
	}

    IEnumerator RepaintFromNetworkIn(float inTime, int forSeconds)
    {
        yield return new WaitForSeconds(inTime);
        PaintForNext(forSeconds);
    }

	public void InitializeWarrior(int i, int t, int typ, int subType, int ownerID, int variant = 0, float cleanupTimer = 0f) {
		if (GameSettings.DebugModeBool) {
			Debug.Log ("initializing warrior: " + i + " for " + t + " type = " + typ);
		}
        arrived = true;
        destination = transform.position;
		id = i;
		OwnerID = ownerID;
		// OwnerHelicopter is set only for soldiers owned by the local player.
		if (ownerID == PhotonStarter.Ref.LocalPlayerId()) {
			OwnerHelicopter = PhotonLauncher.Ref.CurrentHelicopterData;
		}
		team = t;
		type = typ;
		SubType = subType;  
		Variant = variant;
        if(cleanupTimer != 0f)
        {
            CleanupAfter(cleanupTimer);
        }
		EquipProperly ();
    }

	/// <summary>
	/// The cleanup timer is sent as remaining seconds, and only while it lies in the future; paint
	/// is sent only while it is still active.
	/// </summary>
	public ExitGames.Client.Photon.Hashtable Info() {
		ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable ();
		hash.Add (NETWORK_ID, id);
		hash.Add (NETWORK_POSITION, transform.position);
		hash.Add (NETWORK_DESTINATION, destination);
		hash.Add (NETWORK_TEAM, team);
		hash.Add (NETWORK_TYPE, type);
		hash.Add (NETWORK_SUBTYPE, SubType);
		hash.Add (NETWORK_VARIANT, Variant);
		hash.Add (NETWORK_OWNER, OwnerID);
        if (cleanupMoment > Time.time)
        {
            hash.Add(NETWORK_CLEANUP_TIMER, cleanupMoment - Time.time);
        }
        if (StillPainted ()) {
			hash.Add (NETWORK_PAINTED_FOR, PaintedForHowManySeconds ());
		}
		hash.Add (NETWORK_IS_EVACUEE, requiresEvac);

		return hash;
	}

    /// <summary>
    /// The change is sent over the network only when andSend is set and this client is leading the
    /// battlefield.
    /// </summary>
    public void MarkForEvac(bool andSend = false) {
		requiresEvac = true;
		MatchLogic.Instance.SkyScanner.SoldierMarkedForEvac (transform, true);
		if (andSend && Battlefield.IsLeading ()) {
			Battlefield.NetworkSoldierRequiresEvac (id);
		}
	}

	public bool RequiresEvac() {
		return requiresEvac;
    }

    public bool IsMarkedForEvac()
    {
        return this.RequiresEvac();
    }

	public void EvacuationNotRequiredAnymore(bool andSend = false) {
		requiresEvac = false;
		MatchLogic.Instance.SkyScanner.SoldierMarkedForEvac (transform, false);
		if (andSend && Battlefield.IsLeading ()) {
			Battlefield.NetworkSoldierDoesNotRequireEvac (id);
		}
	}

	private Vector3 placeToRun = Vector3.zero;

	/// <summary>
	/// Each call clears paint, resets the stuck cooldown and restarts TestStuck, so at most one
	/// stuck test runs per soldier.
	/// </summary>
	public void RunTo(Vector3 newDestination, float delay) {
		if (hasAnimator) {
			Animator.Play ("Stand-to-Drop");
		}
		destination = newDestination;
		placeToRun = newDestination;
		transform.LookAt (placeToRun);
		arrived = false;
        DelayBeforeRunning = delay;
		StuckTestCooldown = STUCK_TEST_COOLDOWN;
		PaintRemoved ();
		if (TestStuckCoroutine != null) {
			StopCoroutine (TestStuckCoroutine);
		}
		TestStuckCoroutine = StartCoroutine(TestStuck ());
	}


	/// <summary>
	/// Does nothing once arrived. An interrupted run on a soldier flagged DestroyOnInterruptedRun
	/// removes the soldier silently instead of settling it.
	/// </summary>
	public void StopRightThere(bool isInterruptedRun = true) {
		if (!arrived) {
			if (!isInterruptedRun || !DestroyOnInterruptedRun) {
				placeToRun = Vector3.zero;
                if (hasAnimator) {
                    Animator.Play ("Run-to-Sit");
                }
                Battlefield.LocalSoldierArrived (id, destination, CanCaptureZones);
                OnRunFinished ();
                arrived = true;
                if (TestStuckCoroutine != null)
                {
                    StopCoroutine(TestStuckCoroutine);
                }

			} else {
				Battlefield.RemoveSoldierSilently (this, true);
			}
		}
	}

	public void StopThere(Vector3 position) {
		transform.position = position;
		destination = position;
		StopRightThere ();
	}

	/// <summary>
	/// For MANPAD and RPG types, the seconds argument is replaced by 1200 unless save is true, and
	/// the painting is announced. The base call always gets save as false.
	/// </summary>
	public override void PaintForNext(float seconds, int paintedBy = -1, bool save=false) {
		if (type == WARRIOR_MANPAD || type == WARRIOR_RPG) {
            var paintSeconds = save ? seconds : SECONDS_MANPAD_PAINTED; 
			base.PaintForNext (paintSeconds, paintedBy, false);
			BattlefieldNotificationCenter.Instance.WarriorWasPainted(this);
		} else {
			base.PaintForNext (seconds, paintedBy, false);
		}
	}

	void Start(){
		controller = GetComponent<CharacterController> ();
        this.controller.enabled = true;
		MatchLogic.Instance.SkyScanner.SoldierChanged (transform, team);
		// A soldier created with a destination starts its run here, after the CharacterController
		// has been fetched.
		if (!arrived) {
			RunTo (destination, DelayBeforeRunning);
		}
    }

    void Update() {
        if (WarriorIsDead) 
        {
            return;
        }

		// cleanupMoment 0 means unscheduled, so only a real timer triggers removal.
		if (cleanupMoment != 0 && Time.time > cleanupMoment) {
			Battlefield.RemoveSoldierSilently (this, false);
		}

        if (this.IsPaintDriedUp())
        {
            BattlefieldNotificationCenter.Instance.WarriorPaintRemoved(this);
        }

        // A zero placeToRun means no run is in progress; StopRightThere resets it to zero.
        if (placeToRun != Vector3.zero && !arrived)
        {
            if (DelayBeforeRunning > 0)
            {
                DelayBeforeRunning -= Time.deltaTime;
            }
            else
            {
                float speed = 5;
                var prevPosition = this.transform.position;
                // SimpleMove applies gravity itself, and the direction is normalized, so the speed
                // is 5 units/s toward the target.
                this.controller.SimpleMove ((placeToRun - transform.position).normalized * speed);

                var newPosition = this.transform.position;

                // Arrival is tested in the XZ plane only, so differences in height do not block
                // stopping.
                float minimalDistForStopping = 3;
                var dist = VectorExtensions.Distance2DXZ(placeToRun, newPosition);
                if (dist < minimalDistForStopping)
                {
                    this.StopRightThere (false);
                }
                else
                {
                    if (Time.time > nextWaterCheck)
                    {
                        RaycastHit waterhit;

                        // The ray excludes layer 14 and starts 5 units above a point 3 units
                        // ahead. It runs 10 units down, and a first hit on layer 4 (Unity's
                        // built-in Water layer) halts the run.
                        var groundLayer = 1 << 14;
                        int layerMask = ~ groundLayer;

                        var length = 10.0f;
                        var raycast = Physics.Raycast (
                            transform.position + transform.forward * minimalDistForStopping + 5 * Vector3.up, Vector3.down, 
                            out waterhit, length, layerMask);

                        if (raycast && waterhit.collider.gameObject.layer == 4)
                        {
                            StopRightThere (false);
                        }
                        // The next water check comes after 3 / 5 = 0.6 s, roughly the time needed
                        // to cover the 3-unit look-ahead.
                        nextWaterCheck = Time.time + minimalDistForStopping / speed;
                    }


                    if (this.IsStuckTestCooldownExpired())
                    {
                        // Vertical speed over this frame. A fall faster than
                        // TrooperThresholdSpeed.y deals twice health, which is lethal unless the
                        // soldier is invulnerable or marked for evac.
                        var newSpeed = (newPosition.y - prevPosition.y) / Time.deltaTime;

                        if (newSpeed < 0)
                        {
                            if (MatchLogic.Instance.TrooperThresholdSpeed.y < -newSpeed)
                            {       
                                this.ReceiveDamage(2 * health);
                            }
                       
                        }
                    }

                }

             
            }

        }


        if (hasAnimator) {
			var currentAnimatorStateInfo = Animator.GetCurrentAnimatorStateInfo (0);
			IsSitting = currentAnimatorStateInfo.nameHash == AnimationSitHash;
		}

        // The cooldown only ticks after the start delay, so time spent waiting does not count as
        // running.
        if (!this.IsStuckTestCooldownExpired() && DelayBeforeRunning <= 0) {
            this.StuckTestCooldown -= Time.deltaTime;
        }

	}

	public const float stuckDistance = 0.5f;

	/// <summary>
	/// Every 0.3 s it compares XZ distance to the target. The first sample only sets a baseline;
	/// after that, progress below TrooperThresholdSpeed.x per interval calls StopRightThere as an
	/// interrupted run.
	/// </summary>
	private IEnumerator TestStuck() {

		float previousDistance = float.NaN;

		while (true) {
			yield return new WaitForSeconds (0.3f);

            if (!this.IsStuckTestCooldownExpired())
            {
                continue;
            }

			if (!WarriorIsDead && placeToRun != Vector3.zero && !arrived) {
				if (float.IsNaN (previousDistance)) {
					previousDistance = VectorExtensions.Distance2DXZ(this.placeToRun, transform.position);
				} else {
					float newDistance = VectorExtensions.Distance2DXZ(this.placeToRun, transform.position);
					float distanceDelta = previousDistance - newDistance;
                    if (distanceDelta < MatchLogic.Instance.TrooperThresholdSpeed.x)
                    {
						StopRightThere ();
					}
					previousDistance = newDistance;
				}
			}
		}

	}


	public void EquipProperly() {
		Material props;
		Transform[] prefer;
		Transform[] dontprefer;
		// Team 1 gets the Soviet set; every other team value falls through to the American set.
		switch (team) {
		case 1:
			props = soviet;
			prefer = sovietEquipment;
			dontprefer = americanEquipment;
			break;
		default:
		case 2:
			props = americ;
			prefer = americanEquipment;
			dontprefer = sovietEquipment;
			break;
		}
		if (props != null && renderers != null) {
			foreach (Renderer r in renderers) { // color soldiers
                if (r != null) {
				    r.material = props;
                }
			}
		}
		// Hiding the other team's items before showing the preferred ones leaves any transform
		// listed in both arrays active.
		if (dontprefer != null) {
			foreach (Transform t in dontprefer) {
				t.gameObject.SetActive (false);
			}
		}
		if (prefer != null) {
			foreach (Transform t in prefer) {
				t.gameObject.SetActive (true);
			}
		}

        if (ModelSubtypes != null)
        {
            for(int i = 0; i < ModelSubtypes.Length; i++) {     
                var obj = ModelSubtypes[i];
                if (obj == null) {
                    Debug.LogFormat("Equiping {0} for team {1} ModelSubtypes == null is {2} i={3}", name, team, ModelSubtypes == null, i);
                    continue;
                }
                // Only the model at index SubType stays active. If no Animator is assigned, it is
                // taken from that model.
                var activate = i == SubType;
                obj.SetActive(activate);
                if (hasAnimator && activate && this.Animator == null) {
                    this.Animator = obj.GetComponent<Animator>();
                }
            }
		}
	}

	public void SetInvulnerabilityTill(float till) {
		invulnerabilityTill = till;
	}


	private void ReceiveDamage(float damage, int offenderId = 0, bool isShotFromGround = false, ExplosionData explosionData = null, bool byDoorgunner = false) {
		// Hits are ignored once dead or already at health. While invulnerable or awaiting evac,
		// damage adds no hits but still causes suppression.
		if (hits < health && !WarriorIsDead) {
			if (Time.time > invulnerabilityTill && !RequiresEvac () ) {
				hits += damage;
			}

			// Suppression is damage as a share of 30% of health, capped at 100: with health 5,
			// damage 1 gives 1 / 1.5 × 100 ≈ 66.7, and damage 1.5 or more gives 100.
			float duration = 100 * Mathf.Min (damage, 0.3f * health) / (0.3f * health); //GREAT suppression !
			BroadcastMessage("SuppressionEvent", duration, SendMessageOptions.DontRequireReceiver);

			if (hits >= health) {
				DeathData deathData = null;
				if (explosionData != null)
				{
					if (explosionData.Source == ExplosionData.ExplosionSource.Mortar)
					{
						deathData = new DeathData()
						{
							OffenderId = offenderId,
							ShotFromMortar = true,
							SupplierId = explosionData.SupplierID
						};
					}
					else if (explosionData.IsDoorGunner)
					{
						deathData = new DeathData()
						{
							OffenderId = offenderId,
							ShotByDoorgunner = true
						};
					}
				}
				else if (byDoorgunner)
				{
					deathData = new DeathData()
					{
						OffenderId = offenderId,
						ShotByDoorgunner = byDoorgunner
					};
				}
				// A kill by the soldier's own owner is reported with offender 0.
				Death (offenderId == OwnerID ? 0 : offenderId, isShotFromGround, deathData);
			}
		}

	}

	public void OutOfAmmo() {
		// Every type above regular dies when it runs out of ammo.
		if (type > WARRIOR_REGULAR) {
			Death (-1, false, null);
		}
	}

	/* network */
	public void ReceiveRemoteMessage(ExitGames.Client.Photon.Hashtable message) {
		gameObject.BroadcastMessage ("RemoteMessage", message, SendMessageOptions.DontRequireReceiver);
	}

	public void SendRemoteMessage(ExitGames.Client.Photon.Hashtable data) {
		Battlefield.SendWarriorMessage (id, data);
	}
	public void Clear() {
		// Unlike Death, Clear destroys the object at once and does not report to Battlefield;
		// NetworkDeath below keeps the body for 10 s, also without reporting.
		WarriorIsDead = true;
		Destroy (gameObject);
	}

	/* networking */
	public void NetworkDeath() {
		WarriorIsDead = true;
		Destroy (gameObject, 10);
	}
    public void CleanupAfter(float timer)
    {
        cleanupMoment = Time.time + timer;
    }

    public bool IsCleaningUpSoon()
    {
        // Also true when the cleanup moment has already passed.
        return cleanupMoment != 0 && cleanupMoment - Time.time < 10;
    }

	private void Death(int offenderId = 0, bool shootFromGround = false, DeathData deathData = null) {

		WarriorIsDead = true;
		Destroy (gameObject, 10);
		Battlefield.LocalSoldierDead (id, offenderId, shootFromGround, deathData);
	}

	public Vector3 GetPosition() {
		return transform.position;
	}

	/* impl PossibleTarget */

	public int TeamRelation() {
		return team;
	}

	public override Vector3 GetCenterPosition() {
		return transform.position;
	}

	public override Vector3 GetCurrentPosition() {
		return transform.position;
	}

	public override int GetTeam() {
		return team;
	}

	public override bool IsDead() {
		return WarriorIsDead;
	}

	public override int GetTargetType() {
		return 3;
	}

	public override int GetTargetId() {
		return id;
	}

	void OnCollisionEnter(Collision collision) {
		// Any physical collision deals 100 damage, which is lethal at the default health of 5.
		ReceiveDamage (100);
	}

	private void OnParticleCollision(GameObject other) {
		// Damage comes from the particle object's name, and the owner and door-gunner flags from
		// its instance ID in WeaponRegistry.
		float damage = GetDamage (other.name);
        int ownerId = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());
        bool byDoorgunner = WeaponRegistry.IsDoorGunner(other.GetInstanceID());
		ReceiveDamage (damage, ownerId, false, null, byDoorgunner);
	}

	public void ReceiveDeathDamage() {
		// Deals damage equal to full health, which kills the soldier unless it is invulnerable or
		// awaiting evac.
		ReceiveDamage (health);
	}

	public void MissileBlastDamage(ExplosionData data) {
		ReceiveDamage (data.Damage, data.OwnerID, data.ShotFromGround, data);
	}



	private float GetDamage(string namefrom) {
		return WeaponDamage.GetDamage (namefrom);
	}

	private bool IsStuckTestCooldownExpired() {
		return StuckTestCooldown <= 0;
	}

	private IEnumerator WaitThenSetAliveTo(bool alive){
		// Waits one frame before swapping the live and dead roots so the animator state is kept.
		yield return null; // wait one frame to save animator state
		livePosition.SetActiveWithTest (alive);
		deadPosition.SetActiveWithTest (!alive);
	}
}
