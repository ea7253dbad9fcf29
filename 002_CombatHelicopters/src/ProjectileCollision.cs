/*
 * Moves an unguided rocket that flies straight while its motor burns, then slows and sinks,
 * optionally turning each frame to face a ground target. Any trigger contact except the owner, or
 * entering the enemy base immunity zone, marks the rocket dead and starts the inherited explosion.
 * The dead flag hides the body and stops the trails. OnEnable resets per-flight state for the
 * pooled object and schedules recycling after DestroyTime.
 */
using UnityEngine;

public class ProjectileCollision : ProjectileExplosion {

	[Header("Время до уничтожения")]
	[SerializeField]
	private float DestroyTime = 10.0f;

	[Header("Время работы двигателя")]
	public float burnoutTime = 0.6f;
	[Header("Потеря скорости в секунду после отработки двигателя")]
	public float speedDecrease = 15f;
	[Header("Потеря высоты в секунду после отработки двигателя")]
	public float heightDecrease = 10f;

	[Header("Эффекты работы двигателя - эмитеры старой системы")]
	public ParticleSystem[] emitters;
	[Header("Эффекты работы двигателя - шурикены новой системы")]
	public ParticleSystem[] shuriken;
	[Header("НЕ ИСПОЛЬЗУЕТСЯ Эффекты трасера после отключения двигателя")]
	public ParticleSystem[] tracerEmitters;

	[Header("Тело ракеты - сразу удаляется при попадании")]
	public GameObject body;

	[Header("Скорость двигателя ракеты, только Z")]
	public Vector3 speed;

	private float burnTime;
	private float CurrentSpeed;
	private bool _IsDead;
	private bool motorBurnt = false;
	private float heightLossSpeed = 0f;
	private float shortCheck;

	/// <summary>
	/// Setting the flag also drops the ground target, so a dead rocket stops turning.
	/// </summary>
	private bool IsDead {
		get { return _IsDead; }
		set {
			groundTargetToLookAt = null;
			_IsDead = value;
			body.SetActive(!_IsDead);
			SwitchEffects(!_IsDead);
		}
	}

	private void OnEnable() {
		burnTime = Time.time + burnoutTime;
		motorBurnt = false;
		heightLossSpeed = 0f;

		CurrentSpeed = speed.z;

		IsDead = false;
		groundTargetToLookAt = null;

		PaintMaterials();
		InvokeRecycle(DestroyTime);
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

	private PossibleTarget groundTargetToLookAt = null;
	public void SetGroundTargetToPointAt(PossibleTarget newTargetToPointAt) {
		groundTargetToLookAt = newTargetToPointAt;
	}

	private void Update()
	{
		if (!motorBurnt && Time.time > burnTime) {
			 motorBurnt = true;
		}
		transform.Translate(Vector3.forward * CurrentSpeed * Time.deltaTime);
		if (motorBurnt) {
			// After burnout, speed drops by speedDecrease per second but is held at 50 or above,
			// and sinking speed grows by heightDecrease per second, so the fall accelerates. With
			// a heightDecrease of 10, the rocket sinks at 10 units per second one second after
			// burnout and at 20 after two.
			CurrentSpeed = Mathf.Max(50f, CurrentSpeed - speedDecrease * Time.deltaTime);
			heightLossSpeed += heightDecrease * Time.deltaTime;
			transform.Translate(-Vector3.up * (heightLossSpeed) * Time.deltaTime);
		}

		if (groundTargetToLookAt != null) {
			transform.LookAt(groundTargetToLookAt.GetCenterPosition());
		}

		// Base immunity is checked at most every 0.2 s. A zero or stale shortCheck makes the first
		// frame after enabling check at once.
		if (Time.time > shortCheck) {
			shortCheck = Time.time + 0.2f;
			if (!IsDead && BaseHelipad.IsInsideBaseImmunity(EnemyTeam, transform.position)) {
				IsDead = true;
				CurrentSpeed = 0f;
				StartExplosion(12, null);
			}
		}

	}

	private void OnTriggerEnter(Collider other) {
		if (IsDead) {
			return;
		}
		// Contacts with the owner's rigidbody object are ignored. Any other contact kills the
		// rocket and passes the hit layer and collider to StartExplosion.
		if (Owner != null && other.attachedRigidbody != null && other.attachedRigidbody.gameObject == Owner) {
			return;
		}
		IsDead = true;
		CurrentSpeed = 0f;
		StartExplosion(other.gameObject.layer, other);
	}

	protected void SwitchEffects(bool enabled) {
		SwitchMotorEffects(enabled);
		SwitchTracerEffects(enabled);
	}

	protected void SwitchMotorEffects(bool enabled) {
		foreach ( ParticleSystem emitter in emitters)
		{
			emitter.enableEmission = enabled;
			if (enabled) {
				emitter.Play();
			}
		}

		foreach ( ParticleSystem shur in shuriken)
		{
			shur.enableEmission = enabled;
			if (enabled) {
				shur.Play();
			}
		}
	}

	protected void SwitchTracerEffects(bool enabled) {
		foreach ( ParticleSystem emitter in tracerEmitters)
		{
			emitter.enableEmission = enabled;
			if (enabled) {
				emitter.Play();
			}
		}
	}
}
