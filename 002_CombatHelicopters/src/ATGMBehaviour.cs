/*
 * Flies a pooled anti-tank guided missile. SentBy records the launching helicopter and its launch
 * speed, TargetCoordinates supplies the aim point, and FixedUpdate turns the rigidbody toward that
 * point, accelerates it and adds optional weave and climb. Every ending goes through Explode: a
 * collision, a trigger near a helicopter that is not the owner, drifting out of the steering
 * sector, entering the enemy base immunity zone, running out of lifetime, or a network call.
 * Explode runs once per flight. It spawns the effect, notifies the owner, sends distance-scaled
 * blast damage to every object in range and recycles the missile after a delay. OnDisable puts the
 * per-flight state back to defaults for the next spawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Photon;
using UnityEngine;
using JetBrains.Annotations;

[RequireComponent(typeof(Rigidbody))]
public class ATGMBehaviour : MonoBehaviour {

	[Space(10f)]
	[Tooltip("Стартовая скорость")]
	public float startingSpeed = 100.0f;
	[Tooltip("Крейсерская скорость")]
	public float finalSpeed = 300.0f;
	[Tooltip("Акселерация")]
	public float acceleration = 100.0f;
	[Tooltip("Угловая скорость")]
	public float angleSpeed = 180.0f;
	[Tooltip("Время на уменьшение угловой скорости")]
	public float angleSpeedDecreaseTime = 1.5f;
	[Tooltip("Финальная угловая скорость")]
	public float angleSpeedFinal = 10.0f;
	[Tooltip("Время жизни ракеты")]
	public float lifetime = 10.0f;

	[Tooltip("Производить ли подрыв если рядом с враж вертолетом, для правлиьной работы должен присутствовать триггер")]
	public bool detonateWhenNear = true;


	[Tooltip("Уровни, объекты которых повреждать")]
	public LayerMask blastLayers;

	[Space(10f)]
	[Tooltip("Радиус сферы поражения осколками")]
	public float blastRadius = 10.0f;
	[Tooltip("Повреждение в центре сферы")]
	public float blastDamage = 20.0f;

	[Space(10f)]
	[Tooltip("Взрыв в воздухе")]
	public GameObject explosionPrefab = null;

	[Tooltip("Всплеск при столкновении с водой")]
	public GameObject waterExplosionPrefab = null;

	[Space(10f)]
	[Tooltip("эмиттеры, которые надо остановить при взрыве")]
	public ParticleSystem[] emitters;
	[Tooltip("шурикены, которые надо остановить при взрыве")]
	public ParticleSystem[] shuriken;
	[Tooltip("тело ракеты, которое надо уничтожить при взрыве")]
	public GameObject body;

	/// <summary>
	/// Both are absolute Time.time stamps set in OnEnable, which FixedUpdate compares against.
	/// </summary>
	private float deathTime;
	private float startTime;

	/// <summary>
	/// Vector3.zero means there is no aim point. FixedUpdate skips turning while target is zero,
	/// and OnDisable resets it to zero.
	/// </summary>
	private Vector3 target = Vector3.zero;

	private Transform _owner = null;
	private int _ownerId = -1;
	/// <summary>
	/// Stays Unknown unless this client owns the launching helicopter. It selects whose base
	/// immunity zone makes the missile explode.
	/// </summary>
	private EnhancedNationTeam _enemyTeam = EnhancedNationTeam.Unknown;
	private float _ownerSpeed = 0f;

	private int randomATGMId;

	private bool informed = false;

	public float horAmplitude = 15.0f;

	public float horFrequency = 0.4f;

	public float verAmplitude = 20.0f;

	public float verFrequency = 0.5f;


	[Space(10f)]
	public bool rotateInFlight = false;

	[Space(10f)]
	public bool makeAClimb = false;

	public float climbTime = 3f;
	public float climbSpeed = 10f;


	[Space(10f)]
	[Tooltip("Через сколько секунд ограничивать сектор поворота")]
	public float steeringDropTime = 3f;
	[Tooltip("Сектор поворота (в обе стороны)")]
	public float steeringSector = 60f;
	/// <summary>
	/// Steering-limit state: once timeToLimitDirection passes, steerBase captures the current yaw,
	/// and limitSteering stays true until OnDisable.
	/// </summary>
	private float timeToLimitDirection;
	private float speed;
	private bool limitSteering;
	private float steerBase;

	private void OnEnable() {
		IsExploded = false;

		// On a fresh spawn OnDisable has already zeroed _ownerSpeed, so speed starts at 0 unless
		// SentBy ran first. SentBy also sets speed itself.
		speed = _ownerSpeed;
		startTime = Time.time;
		deathTime = Time.time + lifetime;
		timeToLimitDirection = Time.time + steeringDropTime;

		// Collisions stay off for a short delay after launch. The delay below approximates the
		// time needed to cover about 30 units.
		GetComponent<Rigidbody>().detectCollisions = false;

		// Example: speed 100 and acceleration 100 give 30/133.3 = 0.225 s. Speed 0 uses
		// sqrt(30/100) = 0.55 s. Either result is floored at 0.2 s.
		float colliderDisableTime = Mathf.Max( 0.2f, speed > 20 ? 30f/(speed + acceleration/3) : Mathf.Sqrt(30f/acceleration) );
		Invoke("StartCollisionDetection", colliderDisableTime);

		PaintMaterials();

		if (GetComponent<AudioSource>() != null) {
			GetComponent<AudioSource>().Play();
		}
	}

	private void PaintMaterials() {
		if (emitters != null) {
			foreach (var emitter in emitters) {
				Renderer render = emitter.GetComponent<Renderer>();
				GunLoader.ChangeToNightMaterial(render);
			}
		}

		if (shuriken != null) {
			foreach (var shur in shuriken) {
				Renderer render = shur.GetComponent<Renderer>();
				GunLoader.ChangeToNightMaterial(render);
			}
		}
	}

	/// <summary>
	/// Walks the spawned explosion hierarchy depth-first and swaps each particle renderer to its
	/// night material. A ParticleSystem's Renderer is used first, otherwise a bare
	/// ParticleSystemRenderer.
	/// </summary>
	private void PaintExplosionRecursively(Transform tr) {
		var emitter = tr.GetComponent<ParticleSystem>();
		if (emitter != null) {
			PaintMaterials(emitter.GetComponent<Renderer>());
		} else {
			var render = tr.GetComponent<ParticleSystemRenderer>();
			if (render != null) {
				PaintMaterials(render);
			}
		}

		foreach (Transform trans in tr) {
			PaintExplosionRecursively(trans);
		}
	}

	private void PaintMaterials(Renderer render) {
		GunLoader.ChangeToNightMaterial(render);
	}

	private void OnDisable() {
		// Cancels the pending collision re-enable so it cannot fire on the pooled object after it
		// is disabled.
		CancelInvoke("StartCollisionDetection");

		compensateFlightTime = 0f;
		_owner = null;
		_ownerId = -1;
		_enemyTeam = EnhancedNationTeam.Unknown;
		target = Vector3.zero;
		informed = false;
		limitSteering = false;
		steerBase = 0f;
		_ownerSpeed = 0f;
	}

	private void StartCollisionDetection() {
		GetComponent<Rigidbody>().detectCollisions = true;
	}

	private float compensateFlightTime = 0f;
	/// <summary>
	/// compensateTime is extra acceleration time that FixedUpdate drains. The owner's instance id
	/// is resolved through Photon; when it matches the local player, the enemy team is set and a
	/// launch event is logged.
	/// </summary>
	public void SentBy(Transform owner, float startSpeedFromOwner = 0.0f, float compensateTime = 0.0f) {
		compensateFlightTime = compensateTime;
		_owner = owner;
		_ownerSpeed = startSpeedFromOwner;
		speed = _ownerSpeed;
		_ownerId = _owner.gameObject.GetInstanceID();

		if (PhotonStarter.Ref.LocalPlayerId() == PhotonStarter.Ref.ResolveHelicopterIdentity(_ownerId)) {
			_enemyTeam = PlayerData.CurrentEnemyTeam;
			CombatLog.AddEvent(new CombatLog.ATGMLaunch());
		}
	}

	public void TargetCoordinates(Vector3 pos) {
		target = pos;
	}

	public void SetATGMId(int atgmId) {
		randomATGMId = atgmId;
	}

	public int GetATGMId() {
		return randomATGMId;
	}

	public Vector3 GetLastTargetCoordinates() {
		return target;
	}

	[SerializeField]
	private float LiveAfterExplosionTime = 5.0f;
	private bool _IsExploded;

	/// <summary>
	/// informed limits the owner to one notification per flight. The owner receives ATGMhitHeli for
	/// a helicopter hit and ATGMisDead otherwise, and having no handler causes no error.
	/// </summary>
	private void InformOwnerWeDead(bool collidedWithHeli = false) {
		if (informed) {
			return;
		}
		informed = true;
		if (_owner != null) {
			if (collidedWithHeli) {
				_owner.gameObject.SendMessage("ATGMhitHeli", this, SendMessageOptions.DontRequireReceiver);
			} else {
				_owner.gameObject.SendMessage("ATGMisDead", this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// Переехали через сеть останавливаем атгму
	public void DeadFromNetwork() {
		Debug.Log("ATGM: our atgm exploded via network");
		Explode(false);
	}

	void FixedUpdate ()	{
		if (IsExploded) {
			return;
		}

		// Runs once per flight: after steeringDropTime the current yaw becomes the centre of the
		// allowed steering sector.
		if (Time.time > timeToLimitDirection && !limitSteering) {
			limitSteering = true;
			steerBase = transform.eulerAngles.y;
		}

		// Плавно поворачиваем ракету, чтобы она была направлена в сторону цели
		if (target != Vector3.zero) {
			var rotation = Quaternion.LookRotation(target - transform.position);

			//Плавность уменьшения угловой скорости ракеты 
			var targetAngle = angleSpeed - (angleSpeed - angleSpeedFinal) * Mathf.Min((Time.time - startTime), angleSpeedDecreaseTime) / angleSpeedDecreaseTime;

			GetComponent<Rigidbody>().MoveRotation(Quaternion.RotateTowards(GetComponent<Rigidbody>().rotation, rotation, targetAngle * Time.fixedDeltaTime));
		}

		float accelerationTime = Time.fixedDeltaTime;
		// Drains the compensation by half a physics step each step and adds the drained amount to
		// this step's acceleration time. Example: 0.1 s to compensate with a 0.02 s step drains
		// 0.01 per step, so acceleration runs 1.5 times faster for 10 steps.
		if (compensateFlightTime > 0f) {
			float previousCompensation = compensateFlightTime;
			compensateFlightTime = Mathf.MoveTowards(compensateFlightTime, 0f, Time.fixedDeltaTime/2f);
			float compensate = previousCompensation - compensateFlightTime;
			accelerationTime += compensate;
		}

		// MoveTowards never overshoots finalSpeed, and it also brings a speed above finalSpeed
		// down to it.
		speed = Mathf.MoveTowards(speed, finalSpeed, acceleration * accelerationTime);

		Vector3 dir = transform.forward * speed;
		if (rotateInFlight) {
			// PingPong divided by the frequency sweeps from 0 to 1, so each offset swings between
			// minus and plus half its amplitude. horAmplitude 15 gives plus or minus 7.5 units per
			// second along the missile's own right axis.
			dir +=
				transform.right * (horAmplitude * ((Mathf.PingPong(Time.time, horFrequency))/horFrequency) - (horAmplitude/2f) ) +
				transform.up    * (verAmplitude * ((Mathf.PingPong(Time.time, verFrequency)) /verFrequency) - (verAmplitude/2f));
		}
		if (makeAClimb && (Time.time - startTime) < climbTime) {
			dir += transform.up * climbSpeed;
		}

		if (limitSteering) {
			// DeltaAngle takes the shortest angle, so yaws of 350 and 10 differ by 20, not 340.
			// Drifting beyond steeringSector in either direction explodes the missile.
			var deltaAngle = Mathf.Abs(Mathf.DeltaAngle(steerBase, transform.eulerAngles.y));
			if (deltaAngle > steeringSector) {
				Explode(false);
			}
		}

		GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position + (dir * Time.fixedDeltaTime) );

		// Uses _enemyTeam, which stays Unknown on clients that do not own the launch.
		if (BaseHelipad.IsInsideBaseImmunity(_enemyTeam, transform.position)) {
			Explode(false);
		}

		if (deathTime < Time.time) {
			Explode(false);
		}
    }

	private void OnCollisionEnter(Collision collision)	{
		var layer = collision.gameObject.layer;
		// The Helicopters layer counts as a helicopter hit here and in OnTriggerEnter.
		Explode(PhotonLauncher.IsWater(layer), layer == UnityConstants.Layers.Helicopters, collision.collider);
	}

	private void OnTriggerEnter(Collider other) {
		if (!detonateWhenNear) {
			return;
		}

		// Only trigger contacts that have a rigidbody count. The launching helicopter is ignored,
		// another helicopter explodes the missile with the helicopter flag set, and a rigidbody on
		// layer 16 explodes it without the flag.
		if (other.attachedRigidbody != null) {
			if (other.attachedRigidbody.gameObject.layer == UnityConstants.Layers.Helicopters) {
				if (other.attachedRigidbody.transform == _owner) {
					return;
				}

				Debug.Log("ATGM: trigger collision with another helo: " + other.attachedRigidbody.gameObject.name);
				Explode(false, true, other);
				return;
			}
			if (other.attachedRigidbody.gameObject.layer == 16) {
				Debug.Log("ATGM: trigger collision with cargo: " + other.attachedRigidbody.gameObject.name);
				Explode(false, false, other);
				return;
			}
		}
	}

	/// <summary>
	/// Setting the flag hides or shows the body and stops or restarts every trail emitter. OnEnable
	/// sets it false, which restarts the trails on a reused object.
	/// </summary>
	private bool IsExploded {
		get { return _IsExploded; }
		set {
			_IsExploded = value;
			var activeState = !_IsExploded;
			body.SetActive(activeState);
			foreach (var emitter in emitters) {
				emitter.enableEmission = activeState;
				if (activeState) {
					emitter.Play();
				}
			}
			foreach (var shur in shuriken) {
				shur.enableEmission = activeState;
				if (activeState) {
					shur.Play();
				}
			}
		}
	}

	/// <summary>
	/// The early return means only the first call acts, since collisions, triggers and several
	/// FixedUpdate checks can each reach Explode during one flight.
	/// </summary>
	private void Explode(bool inwater, bool withheli = false, [CanBeNull] Collider contactCollider = null) {
		if (IsExploded) {
			return;
		}
		IsExploded = true;

		// Water contact selects the splash prefab; every other ending uses the air explosion.
		GameObject currentPrefab = (inwater) ? waterExplosionPrefab : explosionPrefab;
		var explosion = currentPrefab.Spawn(Helper.EffectsRoot, transform.position, Quaternion.identity);

		// Явно отключаем звук
		if (GetComponent<AudioSource>() != null) {
			GetComponent<AudioSource>().Stop();
		}

		InformOwnerWeDead(withheli);
		SendExplosionMessage(contactCollider);

		// Only the client that owns the launch logs completion, matching the launch event logged
		// in SentBy.
		if (PhotonStarter.Ref.LocalPlayerId() == PhotonStarter.Ref.ResolveHelicopterIdentity(_ownerId)) {
			CombatLog.AddEvent(new CombatLog.ATGMDone());
		}

		PaintExplosionRecursively(explosion.transform);
		// The object goes back to the pool only after LiveAfterExplosionTime, and its body is
		// already hidden by then.
		StartCoroutine(RecycleObject());
	}

	private IEnumerator RecycleObject() {
		yield return new WaitForSeconds(LiveAfterExplosionTime);
		gameObject.Recycle();
	}

	private void SendExplosionMessage([CanBeNull] Collider contactCollider = null) {
		if (PhotonStarter.Ref == null) {
			return;
		}
		// если вертолет не указан посылаем сами себя, чтобы не назначили другого хелика сбитым
		int ownerId = PhotonStarter.Ref.ResolveHelicopterIdentity(_ownerId);

		// Each struck object is damaged once. Colliders are grouped under their rigidbody's
		// object, or under their own object when they have no rigidbody, and checkedHits skips
		// repeats.
		Collider[] hits = Physics.OverlapSphere(transform.position, blastRadius, blastLayers);
		var checkedHits = new List<GameObject>(hits.Length);
		foreach (var hit in hits) {
			GameObject theParent = hit.gameObject;
			if (hit.attachedRigidbody != null) theParent = hit.attachedRigidbody.gameObject;
			if (checkedHits.Contains(theParent)) {
				continue;
			}
			checkedHits.Add(theParent);

			Collider possibleContact = hit;
			float distToClosestPoint = Vector3.Distance(possibleContact.ClosestPointOnBounds(transform.position), transform.position);
			// Unless this collider is the one actually touched, the nearest collider belonging to
			// the same rigidbody object sets the distance. A collider without a rigidbody keeps
			// its own distance.
			if (possibleContact != contactCollider) {
				float minFromManyColliders = distToClosestPoint;
				for (int idx = 0, len = hits.Length; idx < len; idx++) {
					var possibleAnotherContact = hits[idx];
					if (possibleAnotherContact == possibleContact) continue;
					if (possibleAnotherContact.attachedRigidbody == null) continue;
					if (possibleAnotherContact.attachedRigidbody.gameObject != theParent) continue;
					var distToAnother = Vector3.Distance(possibleAnotherContact.ClosestPointOnBounds(transform.position), transform.position);
					if (distToAnother < minFromManyColliders) {
						minFromManyColliders = distToAnother;
						possibleContact = possibleAnotherContact;
					}
				}
				distToClosestPoint = minFromManyColliders;
			}

			// Уменьшение дамаги пропорционально расстоянию до точки, в которой взорвалась ракета
			var blastDamageMult = 1f - distToClosestPoint / blastRadius;
			var blastDamageProper = blastDamage * blastDamageMult;

			// DirectHit is true only at distance zero. ClosestPointOnBounds gives that when the
			// blast point lies inside the collider's bounds.
			var data = new ExplosionData {
				Position = transform.position,
				OriginalDamage = blastDamage,
				DamageRadius = blastRadius,
				Damage = (int)blastDamageProper,
				OwnerID = ownerId,
				Source = ExplosionData.ExplosionSource.ATGM,
				DirectHit = distToClosestPoint == 0f,
			};
			theParent.SendMessage("MissileBlastDamage", data, SendMessageOptions.DontRequireReceiver);
		}
	}
}
