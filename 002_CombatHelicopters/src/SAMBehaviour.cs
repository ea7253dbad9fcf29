/*
 * Drives a pooled guided missile. A launch method (air, ground or network) sets target, owner and
 * speed. FixedUpdate then steers and accelerates toward the target, a decoy point or a random miss
 * point. Explode spawns an effect, sends blast damage to helicopters in range and recycles the
 * object after a delay. Local launches are announced to other clients as a hashtable, and
 * explosion, decoy and partial-blind events travel as keyed network messages. OnDisable resets the
 * per-flight fields for the next use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.Photon;
using CombatHelicopters.Common;
using ExitGames.Client.Photon;
using CombatHelicopters.HeliborneCommon.Utils;

[RequireComponent(typeof(Rigidbody))]
public class SAMBehaviour : NetworkEntityBehaviour
{
	[Tooltip("Стартовая скорость")]
	public float startingSpeed = 100f;
	[Tooltip("Время старта (без поворачиваемости)")]
	public float startPeriod = 0.4f;

	[Tooltip("Крейсерская скорость")]
	public float finalSpeed = 300f;
	[Tooltip("Акселерация")]
	public float acceleration = 100f;
	[Tooltip("Угловая скорость")]
	public float angleSpeed = 180f;
	[Tooltip("Дистанция полного ослепления ракеты")]
	public float fullBlindDistance = 400f;
	[Tooltip("Угловая скорость при частичном ослеплении")]
	public float partialBlindAngleSpeed = 10f;

	[Tooltip("Время жизни ракеты")]
	public float lifetime = 10.0f;
	[Tooltip("Подрыв только при столкновении с чем-либо")]
	public bool detonateOnCollision = true;
	[Tooltip("Дистанция подрыва если столкновение отключено или если выпущены ловушки")]
	public float detonationDistance = 2f;

	[Space(10)]
	[Tooltip("Радиус сферы поражения осколками")]
	public float blastRadius = 10.0f;
	[Tooltip("Повреждение в центре сферы")]
	public float blastDamage = 20.0f;
	[Tooltip("Повреждение вертолету в % от жизней, в дальнем радиусе")]
	public float farPercentDamage = 25.0f;
	[Tooltip("Повреждение вертолету в % от жизней, в ближнем радиусе")]
	public float nearPercentDamage = 35.0f;
	[Tooltip("Радарная ли ракета (игнорирует ловушки)")]
	public bool isRadarSAM = false;
	[Tooltip("Обязательное число критов при попадании")]
	public int blastMandatoryCrits = 0;
	[Tooltip("Тип взрыва")]
	public ExplosionData.ExplosionSource ExplosionType = ExplosionData.ExplosionSource.Missile;

	[Space(10)]
	[Tooltip("Взрыв в воздухе")]
	public GameObject explosionPrefab;
	[Tooltip("Всплеск при столкновении с водой")]
	public GameObject waterExplosionPrefab;
	[Space(10)]
	[Tooltip("время, после которого запускается дымление")]
	public float timeTillSmoke = 0f;
	[SerializeField]
	private float LiveAfterExplosionTime = 5f;
	[Tooltip("шурикены, которые надо остановить при взрыве")]
	public ParticleSystem[] shuriken;
	[Tooltip("тело ракеты, которое надо уничтожить при взрыве")]
	public GameObject body;
	private Coroutine delayedSmoking = null;

	/// <summary>
	/// Minus one means no lifetime is set yet, and FixedUpdate checks expiry only when the value
	/// differs from minus one.
	/// </summary>
	private float deathTime = -1;
	/// <summary>
	/// Until this time the missile flies straight along its launch direction without steering.
	/// </summary>
	private float rotationStartTime = -1;
	private Vector3 missfireTarget = Vector3.zero;
	private new Rigidbody rigidbody;
	private bool launchedFromGround = false;
	private bool launchedFromAir = false;
	private bool launchedViaNetwork = false;
	private bool missfire = false;
	private float launchSpeed = 10;
	private PossibleTarget target = null;
	private EnhancedNationTeam targetTeam;
	private Vector3 ircmPos = Vector3.zero;
	private int ownerTrueId = 0;
	/// <summary>
	/// Closest distance seen inside 20 units. It starts high, so the first distance measured there
	/// is always stored.
	/// </summary>
	private float previousDistanceToTarget = 10000;
	private bool alreadyInformedTargetWeLostInterest = false;
	private bool ircmBlinded = false;
	private bool ircmSpooked = false;
	private float speed;

	private bool _IsExploded = false;
	/// <summary>
	/// Set by the first Start so that later enables, on reuse, run Start again through
	/// RestartAfterLaunch.
	/// </summary>
	private bool startedOnce = false;

	/// <summary>
	/// Clearing IsExploded shows the body and smoke again. Unity calls Start only once per
	/// component, so a reused missile schedules it by hand.
	/// </summary>
	void OnEnable()
	{
		IsExploded = false;
		PaintMaterials();

		if (startedOnce)
			this.StartCoroutine(RestartAfterLaunch());
	}

	private System.Collections.IEnumerator RestartAfterLaunch()
	{
		// Start runs one frame after enabling, so it reads whatever was set on the object during
		// that frame.
		yield return null;
		Start();
	}

	private void PaintMaterials()
	{
		if (shuriken != null)
		{
			foreach(var ps in shuriken)
			{
				var renderer = ps.GetComponent<Renderer>();
				GunLoader.ChangeToNightMaterial(in renderer);
			}
		}
	}

	/// <summary>
	/// Walks the spawned effect hierarchy depth-first and gives each particle renderer its night
	/// material. A node without a ParticleSystem still counts if it has a ParticleSystemRenderer.
	/// </summary>
	private void PaintExplosionRecursively(Transform tr)
	{
		var ps = tr.GetComponent<ParticleSystem>();

		if (ps != null)
		{
			var render = ps.GetComponent<Renderer>();
			PaintMaterials(render);
		}
		else
		{
			var render = tr.GetComponent<ParticleSystemRenderer>();

			if (render != null)
				PaintMaterials(render);
		}

		foreach(Transform child in tr)
		{
			this.PaintExplosionRecursively(child);
		}
	}

	private void PaintMaterials(Renderer render)
	{
		GunLoader.ChangeToNightMaterial(in render);
	}

	// Start is called at the first frame where object is active
	void Start()
	{
		rigidbody = GetComponent<Rigidbody>();
		startedOnce = true;

		speed = launchSpeed;
		// Clamping keeps the direction but caps the magnitude. With launchSpeed 10, a body moving
		// at 30 drops to 10.
		rigidbody.velocity = Vector3.ClampMagnitude(rigidbody.velocity, speed);
		deathTime = Time.time + lifetime;
		rotationStartTime = Time.time + startPeriod;

		if (target != null)
			this.InformTarget();

		// A misfiring missile first locks on and then, 0.4 seconds later, tells the target it is
		// released.
		if (missfire)
			this.Invoke("InformTargetWeLostInterest", 0.4f);

		// Only the firing client announces the launch: air launches always, ground launches only
		// on the leading client. Copies created from the network never announce again.
		if (!launchedViaNetwork)
		{
			if (launchedFromAir)
			{
				this.PopulateMissileToNetwork();
			}
			else
			{
				if (Battlefield.IsLeading())
				{
					this.PopulateMissileToNetwork();
				}
			}
		}

		if (GetComponent<AudioSource>() != null)
			GetComponent<AudioSource>().Play();

		// Emission starts off and StartSmokingIn turns it on later, unless the missile has
		// exploded by then.
		if (timeTillSmoke > 0f)
		{
			TurnSmoke(false);
			delayedSmoking = this.StartCoroutine(this.StartSmokingIn(timeTillSmoke));
		}
	}

	private System.Collections.IEnumerator StartSmokingIn(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		if (IsExploded == false)
			TurnSmoke(true);
    }


	private void OnDisable()
	{
		DiscardEntity();

		if (delayedSmoking != null)
			this.StopCoroutine(delayedSmoking);

		target = null;
		targetTeam = EnhancedNationTeam.Unknown;
		ownerTrueId = 0;
		launchedFromGround = false;
		launchedFromAir = false;
		launchedViaNetwork = false;
		missfire = false;
		missfireTarget = Vector3.zero;
		alreadyInformedTargetWeLostInterest = false;
		ircmSpooked = false;
		ircmBlinded = false;
		speed = 0f;
		rotationStartTime = -1;
		deathTime = -1;
		previousDistanceToTarget = 10000;
	}

	/// <summary>
	/// Rolls for a misfire. With chance 0.3 and a roll of 0.2, the missile aims at a point 2000
	/// units ahead at a random height of 20 to 400. The owner id is resolved to a helicopter
	/// identity, and the target team is cached for the base-immunity check.
	/// </summary>
	public void AirLaunch(PossibleTarget targ, int ownId, float missfireChance = 0.0f, float ownerLaunchSpeed = 10)
	{
		if (missfireChance > 0)
		{
			var rand = UnityEngine.Random.Range(0f, 1f);

			if (missfireChance > rand)
			{
				missfire = true;
				missfireTarget = this.transform.position + this.transform.forward.normalized * 2000f;
				missfireTarget.y = UnityEngine.Random.Range(20f, 400f);
			}
		}

		launchSpeed = ownerLaunchSpeed;
		speed = launchSpeed;
		launchedFromAir = true;
		ownerTrueId = PhotonStarter.Ref.ResolveHelicopterIdentity(in ownId);
		target = targ;
		targetTeam = target.GetTeam();
		this.CreateNetworkEntity();
	}

	/// <summary>
	/// Works like AirLaunch, but the owner id is used as given and the misfire height is 100 to
	/// 400.
	/// </summary>
	public void GroundLaunch(PossibleTarget targ, int trueOwnerId, float missfireChance = 0.0f, float groundLaunchSpeed = 10)
	{
		if (missfireChance > 0)
		{
			var rand = UnityEngine.Random.Range(0f, 1f);

			if (missfireChance > rand)
			{
				missfire = true;
				missfireTarget = this.transform.position + this.transform.forward.normalized * 2000f;
				missfireTarget.y = UnityEngine.Random.Range(100f, 400f);
			}
		}

		launchSpeed = groundLaunchSpeed;
		speed = launchSpeed;
		launchedFromGround = true;
		ownerTrueId = trueOwnerId;
		target = targ;
		targetTeam = target.GetTeam();
		this.CreateNetworkEntity();
	}

	/// <summary>
	/// Rebuilds a missile from the hashtable that PopulateMissileToNetwork writes on another
	/// client, so the keys must match on both sides. A non-zero mf vector marks a misfire, and an
	/// air launch also notifies the remote owner helicopter.
	/// </summary>
	public void NetworkLaunch(Hashtable info)
	{
		launchedViaNetwork = true;
		ownerTrueId = (int)(info["o"] ?? 0);
		launchedFromGround = (bool)info["grnd"];
		launchSpeed = (int)(info["s"] ?? 0);
		speed = launchSpeed;
		int tId = (int)info["t"];
		int type = (int)info["y"];
		target = PossibleTarget.GetTarget(type, tId);
		targetTeam = target.GetTeam();

		var mtarg = (Vector3)(info["mf"] ?? Vector3.zero);

		if (mtarg != Vector3.zero)
		{
			missfire = true;
			missfireTarget = mtarg;
		}

		int entityId = (int)info["neb"];
		RegisterNetworkEntity(entityId);

		if (launchedFromGround == false)
		{
			PhotonRemoteHelicopter rem = (PhotonRemoteHelicopter)Battlefield.GetPhotonHelicopter(ownerTrueId);
			rem.NetworkAirMissileDeploy();
		}
	}

	public void PopulateMissileToNetwork()
	{
		var info = new Hashtable();
		string name = this.gameObject.name;
		name = name.Replace("(Clone)", "");
		info.Add("m", name);
		info.Add("p", this.transform.position);
		info.Add("r", this.transform.eulerAngles);
		// Speed is sent as an int, so 12.7 arrives as 12. The target, owner and mf keys are added
		// only when present.
		info.Add("s", (int)(launchSpeed));

		if (target != null)
		{
			info.Add("t", target.GetTargetId());
			info.Add("y", target.GetTargetType());
		}

		if (ownerTrueId != 0)
		{
			info.Add("o", ownerTrueId);
		}

		info.Add("grnd", launchedFromGround);
		info.Add("neb", this.GetNetworkEntityId());

		if (missfire)
		{
			info.Add("mf", this.missfireTarget);
		}

		PhotonStarter.Ref.SendSAMLaunch(info);
	}

	/// <summary>
	/// Key 1 means the remote copy exploded, which always uses the air effect here. Key 2 carries a
	/// decoy position and key 3 a partial-blind flag. Each is skipped when that state is already
	/// set.
	/// </summary>
	protected override void ReceiveNetworkMessage(Hashtable mes)
	{
		if (mes.ContainsKey(1))
		{
			var explode = (bool)mes[1];

			if (explode)
				this.Explode(false);
		}

		if (mes.ContainsKey(2))
		{
			if (ircmSpooked == false)
			{
				Vector3 position = (Vector3)mes[2];
				this.IrcmSpookProcedure(position);
			}
		}

		if (mes.ContainsKey(3))
		{
			if (ircmBlinded == false)
			{
				bool blinded = (bool)mes[3];
				this.IrcmPartiallyBlindedProcedure(blinded);
			}
		}
	}

	protected void NetworkMissileDead()
	{ 
		var mes = new Hashtable();
		mes.Add(1, true);
		SendNetworkMessage(mes);
	}

	protected void NetworkMissileSpooked(Vector3 spookPosition)
	{
		var mes = new Hashtable();
		mes.Add(2, spookPosition);
		SendNetworkMessage(mes);
	}

	protected void NetworkMissilePartiallyBlinded()
	{
		var mes = new Hashtable();
		mes.Add(3, true);
		SendNetworkMessage(mes);
	}

	private void InformTarget()
	{
		if (target != null)
			target.gameObject.SendMessage("MissileLocked", this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// The flag limits MissileUnlocked to once per flight, whether it comes from a misfire, a decoy
	/// or the explosion.
	/// </summary>
	void InformTargetWeLostInterest()
	{
		if (alreadyInformedTargetWeLostInterest == true)
			return;

		alreadyInformedTargetWeLostInterest = true;

		if (target != null)
			target.gameObject.SendMessage("MissileUnlocked", this, SendMessageOptions.DontRequireReceiver);
	}

	private bool CanBeIRCMSpooked
	{
		get
		{
			return isRadarSAM == false;
		}
	}

	/// <summary>
	/// A decoy works with chance 0.6, or 0.8 within 300 units. Within fullBlindDistance it fully
	/// diverts the missile and tells other clients; farther away it only slows turning. At 350
	/// units with fullBlindDistance 400, a roll of 0.5 diverts the missile.
	/// </summary>
	public void IRCMDeployed(Vector3 ircmLaunch)
	{
		if (CanBeIRCMSpooked == false)
			return;

		if (ircmSpooked == false)
		{
			float unspookChance = 0.6f;
			float distToVeryNearEnemy = Vector3.Distance(this.transform.position, ircmLaunch);

			if (distToVeryNearEnemy < 300)
				unspookChance = 0.8f;

			var rand = UnityEngine.Random.Range(0f, 1f);

			if (rand < unspookChance)
			{
				if (distToVeryNearEnemy < fullBlindDistance)
				{
					IrcmSpookProcedure(ircmLaunch);
					NetworkMissileSpooked(ircmLaunch);
				}
				else
				{
					// The partial-blind message goes out only on the first change, not on every
					// later decoy.
					if (ircmBlinded == false)
						NetworkMissilePartiallyBlinded();

					IrcmPartiallyBlindedProcedure(true);
				}
			}
		}
	}

	private void IrcmSpookProcedure(Vector3 ircmLaunch)
	{
		if (ircmSpooked == false)
		{
			ircmSpooked = true;
			// The new aim point lies 5000 units past the decoy, on the line from the missile
			// through the decoy.
			ircmPos = ircmLaunch + (ircmLaunch - this.transform.position).normalized * 5000;
			this.Invoke("InformTargetWeLostInterest", 0.1f);
		}
	}

	private void IrcmPartiallyBlindedProcedure(bool blinded)
	{
		if (ircmBlinded != blinded)
			ircmBlinded = blinded;
	}

	void FixedUpdate()
	{
		if (IsExploded)
			return;

		// Stop forward movement and start missile rotation after some time passes
		Vector3 pureMissfireShift = Vector3.zero;

		if (Time.time > rotationStartTime)
		{
			Quaternion targetRotation;

			// Aim order: misfire point, then decoy, then target centre. Without a target on the
			// helicopter layer the rotation is kept, so the missile flies straight.
			if (missfire)
			{
				targetRotation = Quaternion.LookRotation(missfireTarget - this.transform.position);
			}
			else
			{
				if (ircmSpooked)
				{
					targetRotation = Quaternion.LookRotation(ircmPos - this.transform.position);
				}
				else
				{
					if (target == null || target.gameObject.layer != UnityConstants.Layers.Helicopters)
						targetRotation = rigidbody.rotation;
					else
						targetRotation = Quaternion.LookRotation(target.GetCenterPosition() - this.transform.position);
				}
			}

			// Partial blinding limits turning only while the missile is not diverted. At 180
			// degrees per second and a 0.02 s step, it turns 3.6 degrees per step.
			float allAngleSpeed = ircmSpooked ? angleSpeed : ircmBlinded ? partialBlindAngleSpeed : angleSpeed;
			rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, targetRotation, allAngleSpeed * Time.fixedDeltaTime));

			if (missfire)
			{
				// The right offset sweeps between -80 and 20 over 0.8 seconds, and the up offset
				// between -35 and 35 over 1.2 seconds.
				pureMissfireShift = this.transform.right * (100.0f * (Mathf.PingPong(Time.time, 0.8f) / 0.8f) - 80f) + this.transform.up * (70.0f * (Mathf.PingPong(Time.time, 1.2f) / 1.2f) - 35f);
			}
		}

		// Move missile forward
		speed = Mathf.MoveTowards(speed, finalSpeed, acceleration * Time.fixedDeltaTime);
		// With launch speed 100, acceleration 100 and finalSpeed 300, the missile reaches 300
		// after 2 seconds and then holds it.
		var speedVector = this.transform.forward * speed;

		if (missfire)
			speedVector += pureMissfireShift;

		rigidbody.MovePosition(rigidbody.position + speedVector * Time.fixedDeltaTime);

		// Смотрим, не находится ли цель почти впритык
		if (this.ShouldDecideAboutMissile())
		{
			// Only the deciding client checks for proximity. Inside 20 units the missile explodes
			// once the distance grows again: after 15 and 12 are stored, a reading of 13 detonates
			// it.
			Vector3 targetLocation = target.GetCenterPosition();
			float distance = Vector3.Distance(this.transform.position, targetLocation);

			if (distance < 20.0f)
			{
				if (distance > previousDistanceToTarget)
				{
					NetworkMissileDead();
					Explode(false);
				}
				else
					previousDistanceToTarget = distance;
			}
		}

		// смотрим, не находесят ли ракета в защитной зоне игрока
		if (BaseHelipad.IsInsideBaseImmunity(targetTeam, this.transform.position))
		{ 
			// The base-zone and lifetime explosions send no death message, because each client
			// runs these checks itself.
			Explode(false);
		}

		// Check whether missile should be destroyed
		if (deathTime != -1 && deathTime < Time.time)
		{
			Explode(false);
		}
	}

	private void Update()
	{
		if (IsExploded)
			return;
	}

	/// <summary>
	/// True when the target is the local player, or when it is a missile target and this client is
	/// leading. Without a target the result is false.
	/// </summary>
	private bool ShouldDecideAboutMissile()
	{
		if (target != null)
		{
			if ((target.GetTargetType() == (int)TargetType.Player && target.GetTargetId() == Battlefield.ActorId()) ||
				target.GetTargetType() == (int)TargetType.Missile && Battlefield.IsLeading())
				return true;
		}
		return false;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (IsExploded == false)
		{
			int collLayer = collision.gameObject.layer;
			NetworkMissileDead();
			Explode(PhotonLauncher.IsWater(collLayer));
		}
	}

	/// <summary>
	/// With a target, only the deciding client reacts to triggers; without one, every client does.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if (target != null)
			if (this.ShouldDecideAboutMissile() == false)
				return;

		if (IsExploded == false)
		{
			if (other.attachedRigidbody != null)
			{
				// Do not allow missile to hit its owner
				// на локальном клиенте instancei id повторяются у разных игроков, поэтому для правильного определения ownerId используется специальная функция
                PhotonStarter starter = PhotonStarter.Ref;
				int iId = other.attachedRigidbody.gameObject.GetInstanceID();

				if (starter.ResolveHelicopterIdentity(in iId) == ownerTrueId)
				{
					return;
				}
			}

			int collLayer = other.gameObject.layer;
			NetworkMissileDead();
			Explode(PhotonLauncher.IsWater(collLayer));
		}
	}

	/// <summary>
	/// Setting the flag hides or shows the body and smoke in one step.
	/// </summary>
	private bool IsExploded
	{
		get { return _IsExploded; }
		set
		{ 
			_IsExploded = value;
			bool enableParticles = !_IsExploded;
			body.SetActive(enableParticles);
			this.TurnSmoke(enableParticles);
		}
	}

	private void TurnSmoke(bool emit)
	{
		foreach (var ps in shuriken)
			ps.enableEmission = emit;
    }

	// Instantiate "pretty" explosion and hide rocket itself
	private void Explode(bool inwater)
	{
		// The flag makes the explosion run once per flight even when several paths trigger it.
		// Damage is sent before the spawned effect is recolored and recycling is scheduled.
		if (IsExploded == false)
		{
			IsExploded = true;

			var prefab = inwater ? waterExplosionPrefab : explosionPrefab;
			var effectsRoot = Helper.EffectsRoot;
			var position = this.transform.position;
			var rotation = Quaternion.identity;
			var exp = prefab.Spawn(in effectsRoot, in position, in rotation);

			if (GetComponent<AudioSource>() != null)
				GetComponent<AudioSource>().Stop();

			InformTargetWeLostInterest();
			SendExplosionMessage();
			PaintExplosionRecursively(exp.transform);
			this.StartCoroutine(RecycleObject());
		}
	}

	private System.Collections.IEnumerator RecycleObject()
	{
		yield return new WaitForSeconds(this.LiveAfterExplosionTime);

		this.gameObject.Recycle();
	}

	// Send explosion-induced damage
	private void SendExplosionMessage()
	{
		// Get all objects in blast radius that has rigidbody
		var colliders = Physics.OverlapSphere(this.transform.position, blastRadius, UnityConstants.Layers.HelicoptersMask);
		// Colliders are grouped by their rigidbody's object, so a helicopter with several
		// colliders gets one message, measured from its nearest collider bounds.
		var objects = new List<GameObject>(colliders.Length);

		// Iterate through items (through colliders)
		foreach (var hitCollider in colliders)
		{
			GameObject parentObject = hitCollider.gameObject;

			if (hitCollider.attachedRigidbody != null)
			{
				parentObject = hitCollider.attachedRigidbody.gameObject;
			}

			// Check whether rigidbody was already iterated
			if (!objects.Contains(parentObject))
			{
				objects.Add(parentObject);

				// Calculate distance through all bounds `ClosestPointOnBounds` 
				float distance = Vector3.Distance(hitCollider.ClosestPointOnBounds(this.transform.position), this.transform.position);

				for (int i = 0, j = colliders.Length; i < j; i++)
				{
					if (colliders[i] != hitCollider && colliders[i].attachedRigidbody != null && colliders[i].attachedRigidbody.gameObject == parentObject)
					{
						var tmpDist = Vector3.Distance(colliders[i].ClosestPointOnBounds(this.transform.position), this.transform.position);

						if (tmpDist < distance)
						{
							distance = tmpDist;
						}
					}
                }
               
				// Calculate damage from the formula
				float dist = distance;
				// Damage falls linearly to 60% at the edge. With blastDamage 20, radius 10 and
				// distance 5, it is 20 * (0.6 + 0.4 * 0.5) = 16.
				var realDamage = blastDamage * (0.6f + 0.4f * (1 - (dist / blastRadius)));
                // The percent switches from near to far at 62% of the radius, and a distance of
                // zero counts as a direct hit.
                ExplosionData data = new ExplosionData()
                {
                    Position = this.transform.position,
                    OriginalDamage = blastDamage,
                    DamageRadius = blastRadius,
                    Damage = (int)realDamage,
                    DamagePercent = dist < 0.62f * blastRadius ? nearPercentDamage : farPercentDamage,
                    OwnerID = this.ownerTrueId,
                    Source = ExplosionType,
                    ShotFromGround = launchedFromGround,
                    DirectHit = dist == 0
                };

                // Mandatory crits apply only inside half the blast radius.
                if (this.blastMandatoryCrits > 0)
                    data.DamageMandatoryCrit = dist < 0.5f * blastRadius ? blastMandatoryCrits : 0;

                parentObject.SendMessage("MissileBlastDamage", data, SendMessageOptions.DontRequireReceiver);
            }
		}
	}
}
