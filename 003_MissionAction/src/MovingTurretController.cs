/*
 * Aims a turret and gun at a target and fires particle-system guns mounted at each slot under the
 * shooting root. Awake may overwrite the gun settings with a profile looked up by this object's
 * name. Start spawns one gun prefab per slot, or defers that by 0.2 s when GunLoader.Ref is null,
 * and sends the slots' average position to other components. Each Update steers the shooting root
 * toward a target, with lead and noise when the target is a PhotonHelicopterBase, or toward a
 * one-off position. Shoot keeps emission on for 0.15 s at a time during the burst part of a
 * shoot/wait cycle, and HandleGuns switches it off once that window passes. Suppression shortens
 * bursts, lengthens pauses and widens the aim wobble.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class MovingTurretController : MonoBehaviour
{
	[SkipRename]
	public bool debug;

	[SkipRename]
	public Transform shootingRoot;

	[SkipRename]
	public Vector3[] slots;

	[SkipRename]
	public float shootPeriod = 1.5f;

	[SkipRename]
	public float waitPeriod = 1.5f;

	[SkipRename]
	public string gunPrefabName;

	[SkipRename]
	public Transform turret;

	[SkipRename]
	public Transform gun;

	[SkipRename]
	public Vector2 horizontal;

	[SkipRename]
	public Vector2 vertical;

	[SkipRename]
	public float rotationSpeed = 60f;

	/// <summary>
	/// Vector3.zero means "no position". It is cleared whenever a target is set and 1 s after
	/// ShootAtPositionOnce.
	/// </summary>
	private Vector3 shootAtPosition = Vector3.zero;

	/// <summary>
	/// A random phase of 0–30 s, so each turret's shoot/wait cycle starts at a different point.
	/// </summary>
	private float zeroTime;

	/// <summary>
	/// Holds every ParticleSystem found on direct children of the spawned guns. While it is null,
	/// Shoot and HandleGuns do nothing.
	/// </summary>
	private ParticleSystem[] shuriken;

	private PossibleTarget target;

	private float shootAtPositionTime;

	private bool operational = true;

	private AudioSource gunAudioSource;

	private float randomX;

	private float randomY;

	/// <summary>
	/// Ranges from 0 to 1. SuppressionEvent raises it, and Update decays it.
	/// </summary>
	private float suppression;

	private float suppressionCooldown = 30f;

	/// <summary>
	/// Seconds the current helicopter target has been tracked, added up at each 0.5 s sample. It is
	/// reset when the target changes.
	/// </summary>
	private float targetInSightFor;

	private float targetInSightMaxForAccuracy = 40f;

	/// <summary>
	/// Default value, replaced by the average start speed of the spawned bullet particle systems.
	/// </summary>
	private float bulletSpeed = 500f;

	private Vector3 enemyMovement = Vector3.zero;

	private Vector3 enemyPreviousPosition = Vector3.zero;

	/// <summary>
	/// -1 means no movement sample has been taken yet for the current target.
	/// </summary>
	private float lastEnemyCheck = -1f;

	private float enemyCheckTime = 0.5f;

	private const float minimumWobbling = 1f;

	private const float maximumWobbling = 25f;

	private const float minSpeedForStatic = 6f;

	private const float lowAltitudeLimit = 30f;

	private const float accuracyWhenStatic = 1f;

	private const float accuracyWhenFacing = 1f;

	private const float accuracyWhenAvoiding = 0.8f;

	private const float accuracyWhenLowAltitude = 0.7f;

	private float shootTime;

	protected void Awake()
	{
		if (gun != null)
		{
			gunAudioSource = gun.gameObject.GetComponent<AudioSource>();
		}
		ApplyMovingTurretProfile();
	}

	private void ApplyMovingTurretProfile()
	{
		// The profile is keyed by this GameObject's name, so renaming the object changes which
		// profile applies, if any.
		string turretKey = base.name;
		GameData.MovingTurretProfile movingTurretProfile = GameData.FindMovingTurretProfileFor(turretKey);
		if (movingTurretProfile != null)
		{
			gunPrefabName = movingTurretProfile.GunPrefabName;
			shootPeriod = movingTurretProfile.shootPeriod;
			waitPeriod = movingTurretProfile.waitPeriod;
			targetInSightMaxForAccuracy = movingTurretProfile.timeToMaxAccuracy;
			base.gameObject.SendMessage("ReceiveMovingTurretProfile", movingTurretProfile, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Set when the gun prefab's name starts with "Pushka_57". Shoot then gives bullets a lifetime
	/// based on the target's distance.
	/// </summary>
	private bool IsTimedDetonation
	{
		get;
		set;
	}

	private void Start()
	{
		zeroTime = UnityEngine.Random.Range(0f, 30f);
		if (GunLoader.Ref != null)
		{
			InitializeShuriken();
		}
		else
		{
			Invoke("InitializeShuriken", 0.2f);
		}
		// Per-turret offsets into the Perlin noise, so turrets wobble independently of one
		// another.
		randomX = UnityEngine.Random.Range(3f, 60f);
		randomY = UnityEngine.Random.Range(3f, 60f);
		if (shootingRoot != null)
		{
			Vector3 zero = Vector3.zero;
			if (slots != null)
			{
				Vector3[] array = slots;
				foreach (Vector3 vector in array)
				{
					zero += vector;
				}
				// Average slot offset. For example, slots (0,0,2) and (0,0,-2) give (0,0,0). It is
				// zero when slots is null.
				zero /= (float)slots.Length;
			}
			VehicleFightingBase.ShootingPosition shootingPosition = new VehicleFightingBase.ShootingPosition();
			shootingPosition.shootingRoot = shootingRoot;
			shootingPosition.shootingSlot = zero;
			base.SendMessage("ReceiveShootingRootTransform", shootingPosition, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void InitializeShuriken()
	{
		if (slots != null)
		{
			GameObject original = GunLoader.Ref.GetPrefab(gunPrefabName);
			System.Collections.Generic.List<ParticleSystem> list = new System.Collections.Generic.List<ParticleSystem>();
			float num = 0f;
			int num2 = 0;
			foreach (Vector3 localPosition in slots)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(original, shootingRoot.position, shootingRoot.rotation) as GameObject;
				gameObject.name = gunPrefabName;
				gameObject.transform.parent = shootingRoot;
				gameObject.transform.localPosition = localPosition;
				PaintExplosionRecursively(gameObject.transform);
				foreach (Transform item in gameObject.transform)
				{
					if (item.GetComponent<ParticleSystem>() != null)
					{
						// Only systems faster than 200 count as bullets for the speed average. For
						// example, speeds 600 and 400 give a bulletSpeed of 500. Slower systems
						// are still collected for emission.
						if (item.GetComponent<ParticleSystem>().startSpeed > 200f)
						{
							num += item.GetComponent<ParticleSystem>().startSpeed;
							num2++;
						}
						list.Add(item.GetComponent<ParticleSystem>());
					}
				}
			}
			if (num2 > 0)
			{
				bulletSpeed = num / (float)num2;
			}
			shuriken = list.ToArray();
			IsTimedDetonation = original.name.StartsWith("Pushka_57");
		}
	}

	/// <summary>
	/// Walks the whole hierarchy depth-first. It prefers a ParticleSystem's renderer and otherwise
	/// uses a legacy ParticleRenderer, then hands each one to GunLoader.ChangeToNightMaterial.
	/// </summary>
	private void PaintExplosionRecursively(Transform tr)
	{
		ParticleSystem particleSystem = tr.GetComponent<ParticleSystem>();
		if (particleSystem != null)
		{
			PaintMaterials(particleSystem.GetComponent<Renderer>());
		}
		else
		{
			ParticleRenderer component = tr.GetComponent<ParticleRenderer>();
			if (component != null)
			{
				PaintMaterials(component);
			}
		}
		foreach (Transform item in tr)
		{
			PaintExplosionRecursively(item);
		}
	}

	private void PaintMaterials(Renderer render)
	{
		GunLoader.ChangeToNightMaterial(render);
	}

	public void VehicleDead()
	{
		operational = false;
	}

	private void SuppressionEvent(float supRating)
	{
		// The rating is treated as a percentage. For example, 0.3 plus a rating of 50 gives 0.8,
		// and anything past 1 is clamped.
		suppression = Mathf.Clamp(suppression + supRating / 100f, 0f, 1f);
	}

	private void Update()
	{
		// Runs before the operational check, so the guns still fall silent after VehicleDead.
		HandleGuns();
		if (!operational)
		{
			return;
		}
		float num = 0f;
		float num2 = 0f;
		Vector3 vector = Vector3.zero;
		if (target != null)
		{
			shootAtPosition = Vector3.zero;
			vector = target.GetCenterPosition();
			if (target is PhotonHelicopterBase)
			{
				if (Time.time > lastEnemyCheck + enemyCheckTime)
				{
					// The first sample only records the position. Velocity is displacement divided
					// by the time since the previous 0.5 s sample.
					if (enemyPreviousPosition != Vector3.zero && lastEnemyCheck != -1f)
					{
						enemyMovement = (vector - enemyPreviousPosition) / (Time.time - lastEnemyCheck);
					}
					enemyPreviousPosition = vector;
					if (lastEnemyCheck != -1f)
					{
						targetInSightFor += Time.time - lastEnemyCheck;
					}
					lastEnemyCheck = Time.time;
				}
				// Leads the target by its flight time. At 1000 m with a bulletSpeed of 500, the
				// aim point moves 2 s of enemy movement ahead.
				vector += enemyMovement * (Vector3.Distance(base.transform.position, vector) / bulletSpeed);
				float num3 = 1f;
				if (target.GetRadioAltitude() < 30f)
				{
					num3 = 0.7f;
				}
				else if (enemyMovement.magnitude < 6f)
				{
					num3 = 1f;
				}
				else
				{
					Vector3 to = base.transform.position - vector;
					if (Vector3.Angle(to, enemyMovement) < 30f)
					{
						num3 = 1f;
					}
					else
					{
						num3 = 0.8f;
					}
				}
				// Wobble amplitude in degrees, from 25 down to 1. With suppression 0, factor 1 and
				// full sight time: 25 − 24 = 1. With suppression 0.5, factor 0.8 and half the
				// sight time: 25 − 0.5·0.8·24·0.5 = 20.2.
				float num4 = 25f - (1f - suppression) * num3 * 24f * Mathf.Min(targetInSightFor, targetInSightMaxForAccuracy) / targetInSightMaxForAccuracy;
				// Perlin noise minus 0.5 gives offsets of about ±half the amplitude, and these
				// drift smoothly over time.
				num = num4 * (Mathf.PerlinNoise(randomX + Time.time, 0f) - 0.5f);
				num2 = num4 * (Mathf.PerlinNoise(0f, randomY + Time.time) - 0.5f);
			}
		}
		else if (shootAtPosition != Vector3.zero)
		{
			vector = shootAtPosition;
			if (Time.time > shootAtPositionTime)
			{
				shootAtPosition = Vector3.zero;
			}
		}
		if (suppression > 0f)
		{
			// Decays by fixedDeltaTime/30 on each Update call.
			suppression = Mathf.MoveTowards(suppression, 0f, Time.fixedDeltaTime * 1f / suppressionCooldown);
		}
		// Zero doubles as "nothing to aim at", so an aim point exactly at the world origin is
		// skipped.
		if (!(vector != Vector3.zero))
		{
			return;
		}
		// After this shift, vector − transform.position equals the direction from the shooting
		// root to the aim point.
		vector -= shootingRoot.position - base.transform.position;
		Quaternion quaternion = Quaternion.LookRotation(vector - base.transform.position);
		if (debug)
		{
			Debug.DrawLine(shootingRoot.position, vector, Color.red, 1f, false);
		}
		if (num != 0f || num2 != 0f)
		{
			quaternion = Quaternion.Euler(quaternion.eulerAngles.x + num2, quaternion.eulerAngles.y + num, quaternion.eulerAngles.z);
		}
		Vector3 vector2 = base.transform.InverseTransformDirection(quaternion * Vector3.forward);
		Quaternion quaternion2 = Quaternion.LookRotation(vector2, base.transform.up);
		// ClampAngle maps Euler angles above 180 to negative values before clamping to the limits;
		// for example, 350 becomes −10. The limits therefore apply relative to the vehicle's own
		// axes.
		Quaternion quaternion4 = Quaternion.Euler(ClampAngle(quaternion2.eulerAngles.x, vertical.x, vertical.y), ClampAngle(quaternion2.eulerAngles.y, horizontal.x, horizontal.y), quaternion2.eulerAngles.z);
		// Turns at most rotationSpeed degrees per second.
		shootingRoot.localRotation = Quaternion.RotateTowards(shootingRoot.localRotation, quaternion4, rotationSpeed * Time.deltaTime);
		// Splits the root's heading into turret yaw and gun pitch.
		Vector3 vector4 = Quaternion.Euler(shootingRoot.eulerAngles.x, shootingRoot.eulerAngles.y, 0f) * Vector3.forward;
		Vector3 vector5 = base.transform.InverseTransformDirection(vector4);
		Quaternion quaternion5 = Quaternion.LookRotation(vector5, base.transform.up);
		if (turret != null)
		{
			turret.localRotation = Quaternion.Euler(0f, quaternion5.eulerAngles.y, 0f);
		}
		if (gun != null)
		{
			gun.localRotation = Quaternion.Euler(quaternion5.eulerAngles.x, 0f, 0f);
		}
		// Fires only once the root is within 7° of the wobbled aim rotation.
		if (Quaternion.Angle(shootingRoot.rotation, quaternion) < 7f)
		{
			Shoot();
		}
	}

	private void Shoot()
	{
		if (shuriken == null)
		{
			return;
		}
		// Example with both periods at 1.5: at suppression 0 the cycle is a 1.5 s burst then 1.5 s
		// wait; at suppression 1 it is a 0.3 s burst then 4.5 s wait.
		float val = shootPeriod - suppression * shootPeriod * 0.8f;
		float num = waitPeriod + suppression * 2f * waitPeriod;
		float num2 = Mathf.Repeat(Mathf.Abs(Time.time - zeroTime), val + num);
		if (num2 < val)
		{
			shootTime = Time.time + 0.15f;
			float num3 = 0f;
			if (IsTimedDetonation && target != null)
			{
				// Fuse time is distance plus 40–80, divided by bulletSpeed. For example, (460 +
				// 40) / 500 = 1 s. Only bullet systems (faster than 200) get it, plus up to 0.1 s
				// of jitter.
				num3 = (Vector3.Distance(base.transform.position, target.GetCenterPosition()) + UnityEngine.Random.Range(40f, 80f)) / bulletSpeed;
			}
			ParticleSystem[] array = shuriken;
			foreach (ParticleSystem particleSystem in array)
			{
				particleSystem.enableEmission = true;
				if (num3 != 0f)
				{
					ParticleSystem.MainModule main = particleSystem.main;
					if (main.startSpeedMultiplier > 200f)
					{
						main.startLifetime = num3 + UnityEngine.Random.Range(0f, 0.1f);
					}
				}
			}
			if (gunAudioSource != null && !gunAudioSource.isPlaying)
			{
				gunAudioSource.Play();
				gunAudioSource.loop = true;
			}
		}
	}

	private void HandleGuns()
	{
		if (shuriken != null && Time.time > shootTime)
		{
			ParticleSystem[] array = shuriken;
			foreach (ParticleSystem particleSystem in array)
			{
				particleSystem.enableEmission = false;
			}
			if (gunAudioSource != null)
			{
				gunAudioSource.Stop();
				gunAudioSource.loop = false;
			}
		}
	}

	public void HelicopterTarget(PossibleTarget targ)
	{
		// Tracking state resets only when the target actually changes. GroundTarget does not reset
		// it.
		if (!(targ == target))
		{
			target = targ;
			enemyMovement = Vector3.zero;
			enemyPreviousPosition = Vector3.zero;
			targetInSightFor = 0f;
			lastEnemyCheck = -1f;
		}
	}

	public void GroundTarget(PossibleTarget targ)
	{
		target = targ;
	}

	public void ShootAtPositionOnce(Vector3 positionToShoot)
	{
		// Ignored while a target is set, because the target branch in Update clears
		// shootAtPosition.
		shootAtPositionTime = Time.time + 1f;
		shootAtPosition = positionToShoot;
	}

	public void NoTarget()
	{
		target = null;
		enemyMovement = Vector3.zero;
		enemyPreviousPosition = Vector3.zero;
		targetInSightFor = 0f;
	}

	private float ClampAngle(float angle, float min, float max)
	{
		if (angle > 180f)
		{
			angle -= 360f;
		}
		angle = Mathf.Clamp(angle, min, max);
		return angle;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Vector3[] array = slots;
		foreach (Vector3 vector in array)
		{
			Gizmos.DrawWireSphere(shootingRoot.position + vector, 0.5f);
		}
	}
}
