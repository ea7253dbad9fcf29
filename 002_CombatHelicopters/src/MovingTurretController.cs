/*
 * Aims and fires a vehicle-mounted gun at a target or a short-lived position order, and shows the
 * shots with particle systems. Awake applies a profile looked up by object name. Start spawns one
 * gun prefab per slot under shootingRoot, either at once or after 0.2 s if the gun loader is not
 * ready yet, and reports the averaged slot position to other components. Each Update first
 * switches emission off once the firing window has passed, then builds an aim point, turns
 * shootingRoot within the horizontal and vertical limits, drives the turret and gun transforms,
 * and fires when close enough. For a helicopter target the aim point leads by its sampled velocity
 * and adds Perlin wobble. HelicopterTarget, GroundTarget, ShootAtPositionOnce and NoTarget set
 * what is aimed at.
 */
using System.Collections.Generic;

using Beebyte.Obfuscator;

using UnityEngine;

[SkipRename]
public class MovingTurretController : MonoBehaviour
{
	[SkipRename]
	public float shootPeriod = 1.5f;

	[SkipRename]
	public float waitPeriod = 1.5f;

	[SkipRename]
	public float rotationSpeed = 60f;

	[SkipRename]
	public bool debug = false;

	[SkipRename]
	public Transform shootingRoot;

	[SkipRename]
	public Vector3[] slots;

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

	/// <summary>
	/// Random phase offset (0–30 s) for the shoot/wait cycle in Shoot, so each turret runs its
	/// cycle at a different point.
	/// </summary>
	private float zeroTime;

	/// <summary>
	/// Every ParticleSystem on the direct children of the spawned guns. Shoot and HandleGuns do
	/// nothing while this is null.
	/// </summary>
	private ParticleSystem[] shuriken;
	private PossibleTarget target;

	/// <summary>
	/// Vector3.zero means there is no position order, so an order aimed exactly at the world origin
	/// is ignored.
	/// </summary>
	private Vector3 shootAtPosition = Vector3.zero;
	private float shootAtPositionTime;

	private AudioSource gunAudioSource;

	private float randomX;
	private float randomY;

	/// <summary>
	/// Ranges from 0 to 1. It raises wobble, shortens bursts and lengthens pauses, and it decays
	/// back toward 0 in Update.
	/// </summary>
	private float suppression = 0f;

	private bool operational = true;

	private float suppressionCooldown = 30f;
	/// <summary>
	/// Seconds the current helicopter target has been sampled. Wobble stops shrinking once this
	/// reaches targetInSightMaxForAccuracy.
	/// </summary>
	private float targetInSightFor = 0f;
	private float targetInSightMaxForAccuracy = 40f;

	/// <summary>
	/// Used for lead time and timed detonation. InitializeShuriken replaces it with the mean start
	/// speed of the fast particle systems.
	/// </summary>
	private float bulletSpeed = 500f;

	private Vector3 enemyMovement = Vector3.zero;
	private Vector3 enemyPreviousPosition = Vector3.zero;
	/// <summary>
	/// A value of -1 means no velocity sample has been taken for the current target. Samples are
	/// taken every enemyCheckTime seconds.
	/// </summary>
	private float lastEnemyCheck = -1f;
	private float enemyCheckTime = 0.5f;

	/// <summary>
	/// Wobble limits are added to Euler angles, so they are in degrees.
	/// </summary>
	private const float minimumWobbling = 1f;
	private const float maximumWobbling = 25f;
	private const float minSpeedForStatic = 6f;
	private const float lowAltitudeLimit = 30f;

	private const float accuracyWhenStatic = 1f;
	private const float accuracyWhenFacing = 1f;
	private const float accuracyWhenAvoiding = 0.8f;
	private const float accuracyWhenLowAltitude = 0.7f;

	protected void Awake()
	{
		if (gun != null)
		{
			gunAudioSource = gun.gameObject.GetComponent<AudioSource>();
		}

		ApplyMovingTurretProfile();
	}

	/// <summary>
	/// When no profile matches the object name, the inspector values stay. When one matches, it
	/// overrides the gun prefab, the periods and the accuracy time, and is also sent to other
	/// components on this object.
	/// </summary>
	private void ApplyMovingTurretProfile()
	{
		GameData.MovingTurretProfile profile = GameData.FindMovingTurretProfileFor(name);

		if (profile == null)
		{
			return;
		}

		gunPrefabName = profile.GunPrefabName;
		shootPeriod = profile.shootPeriod;
		waitPeriod = profile.waitPeriod;
		targetInSightMaxForAccuracy = profile.timeToMaxAccuracy;
		gameObject.SendMessage("ReceiveMovingTurretProfile", profile, SendMessageOptions.DontRequireReceiver);
	}

	private bool IsTimedDetonation
	{
		get;
		set;
	}

	/// <summary>
	/// Emission stays on until this time. Each Shoot call pushes it 0.15 s ahead, so firing
	/// continues only while Shoot keeps being called.
	/// </summary>
	private float shootTime;

	private void Start()
	{
		zeroTime = Random.Range(0, 30f);

		if (GunLoader.Ref != null)
		{
			InitializeShuriken();
		}
		else
		{
			// This retries only once. If the loader is still missing after 0.2 s, shuriken stays
			// null and the turret never fires.
			Invoke("InitializeShuriken", 0.2f);
		}


		randomX = Random.Range(3f, 60f);
		randomY = Random.Range(3f, 60f);

		if (shootingRoot != null)
		{
			Vector3 shootingSlot = Vector3.zero;

			// The mean slot becomes the reported firing point. For example, slots (1,0,0) and
			// (-1,0,2) give (0,0,1). With slots null it stays zero.
			if (slots != null)
			{
				foreach (Vector3 s in slots)
				{
					shootingSlot += s;
				}

				shootingSlot /= slots.Length;
			}

			var message = new VehicleFightingBase.ShootingPosition
			{
				shootingRoot = shootingRoot,
				shootingSlot = shootingSlot
			};

			SendMessage("ReceiveShootingRootTransform", message, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Spawns one prefab per slot at that slot's local position and recolours its particles.
	/// Systems with a start speed above 200 count as projectile streams: speeds 600 and 800 give
	/// bulletSpeed 700.
	/// </summary>
	private void InitializeShuriken()
	{
		if (slots != null && GunLoader.Ref != null)
		{
			GameObject prefab = GunLoader.Ref.GetPrefab(gunPrefabName);

			List<ParticleSystem> particles = new List<ParticleSystem>();

			float avgShurikenSpeed = 0f;
			int shurikenCounter = 0;

			foreach (Vector3 slot in slots)
			{
				GameObject spawnedGun = Instantiate(prefab, shootingRoot.position, shootingRoot.rotation);

				spawnedGun.name = gunPrefabName;
				spawnedGun.transform.parent = shootingRoot;
				spawnedGun.transform.localPosition = slot;

				PaintExplosionRecursively(spawnedGun.transform);

				foreach (Transform ch in spawnedGun.transform)
				{
					if (ch.GetComponent<ParticleSystem>() != null)
					{
						if (ch.GetComponent<ParticleSystem>().startSpeed > 200f)
						{
							avgShurikenSpeed += ch.GetComponent<ParticleSystem>().startSpeed;
							shurikenCounter++;
						}

						particles.Add(ch.GetComponent<ParticleSystem>());
					}
				}
			}

			if (shurikenCounter > 0)
			{
				bulletSpeed = avgShurikenSpeed / shurikenCounter;
			}

			shuriken = particles.ToArray();

			// Timed detonation is chosen by the prefab name prefix and enables the per-shot
			// lifetime setting in Shoot.
			IsTimedDetonation = (prefab.name).StartsWith("Pushka_57");
		}
	}

	/// <summary>
	/// Walks the whole hierarchy, not just the direct children, and converts each particle
	/// renderer's materials.
	/// </summary>
	void PaintExplosionRecursively(Transform tr)
	{
		ParticleSystem ps = tr.GetComponent<ParticleSystem>();
		if (ps != null)
		{
			PaintMaterials(ps.GetComponent<Renderer>());
		}
		else
		{
			ParticleSystemRenderer psr = tr.GetComponent<ParticleSystemRenderer>();

			if (psr != null)
			{
				PaintMaterials(psr);
			}
		}

		foreach (Transform ch in tr)
		{
			PaintExplosionRecursively(ch);
		}
	}

	private void PaintMaterials(Renderer render)
	{
		GunLoader.ChangeToNightMaterial(in render);
	}

	public void VehicleDead()
	{
		operational = false;
	}

	private void SuppressionEvent(float supRating)
	{
		// The rating is scaled by 1/100 and clamped. For example, 0.9 plus a rating of 25 gives
		// 1.0.
		suppression = Mathf.Clamp(suppression + (supRating / 100), 0f, 1f);
	}

	private void Update()
	{
		// This runs before the operational check so that a dead vehicle still shuts its guns off.
		HandleGuns();

		if (!operational)
		{
			return;
		}

		float randomWobbingX = 0f;
		float randomWobbingY = 0f;

		Vector3 target_position = Vector3.zero;

		if (target != null)
		{
			// A live target cancels any pending position order.
			shootAtPosition = Vector3.zero;

			target_position = target.GetCenterPosition();

			if (target is PhotonHelicopterBase)
			{
				if (Time.time > (lastEnemyCheck + enemyCheckTime))
				{
					// The first sample only records a position. Velocity and time in sight start
					// accumulating from the second sample.
					if (enemyPreviousPosition != Vector3.zero && lastEnemyCheck != -1f)
					{
						enemyMovement = (target_position - enemyPreviousPosition) / (Time.time - lastEnemyCheck);
					}

					enemyPreviousPosition = target_position;

					if (lastEnemyCheck != -1f)
					{
						targetInSightFor += Time.time - lastEnemyCheck;
					}

					lastEnemyCheck = Time.time;
				}

				// Lead time is distance divided by bulletSpeed. At 1000 m and 500 m/s the aim
				// moves 2 s ahead along the target's velocity.
				target_position += enemyMovement * (Vector3.Distance(transform.position, target_position) / bulletSpeed);

				float accuracy = accuracyWhenStatic;

				// Low altitude is checked first, so it wins over the other cases. The static and
				// facing cases both use 1.
				if (target.GetRadioAltitude() < lowAltitudeLimit)
				{
					accuracy = accuracyWhenLowAltitude;
				}
				else if (enemyMovement.magnitude < minSpeedForStatic)
				{
					accuracy = accuracyWhenStatic;
				}
				else if (Vector3.Angle(transform.position - target_position, enemyMovement) < 30f)
				{
					accuracy = accuracyWhenFacing;
				}
				else
				{
					accuracy = accuracyWhenAvoiding;
				}

				// With suppression 0, accuracy 1 and 20 of 40 s tracked: 25 − 24·0.5 = 13°. Fully
				// tracked gives 1°, and full suppression keeps it at 25°.
				float wobbling = maximumWobbling -
					((1 - suppression) * accuracy * (maximumWobbling - minimumWobbling) * Mathf.Min(targetInSightFor, targetInSightMaxForAccuracy) / targetInSightMaxForAccuracy);

				// Noise minus 0.5 gives a smooth offset of about ±half the wobble. randomX and
				// randomY give each turret its own noise path.
				randomWobbingX = wobbling * (Mathf.PerlinNoise(randomX + Time.time, 0) - 0.5f);
				randomWobbingY = wobbling * (Mathf.PerlinNoise(0, randomY + Time.time) - 0.5f);
			}
		}
		else if (shootAtPosition != Vector3.zero)
		{
			target_position = shootAtPosition;
			// The order is still used this frame, then cleared once its time is up.
			// ShootAtPositionOnce sets that time to about one second ahead.
			if (Time.time > shootAtPositionTime)
			{
				shootAtPosition = Vector3.zero;
			}
		}

		if (suppression > 0)
		{
			// The decay rate is set by suppressionCooldown and scaled by Time.fixedDeltaTime.
			suppression = Mathf.MoveTowards(suppression, 0f, Time.fixedDeltaTime * (1f / suppressionCooldown));
		}

		if (target_position != Vector3.zero)
		{
			/// соосность орудия - компенсируем разницу в позиции
			target_position -= (shootingRoot.position - transform.position);

			Quaternion rot = Quaternion.LookRotation(target_position - transform.position);

			if (debug)
			{
				Debug.DrawLine(shootingRoot.position, target_position, Color.red, 1f, false);
			}

			// Y noise is added to pitch and X noise to yaw.
			if (randomWobbingX != 0f || randomWobbingY != 0f)
			{
				rot = Quaternion.Euler(rot.eulerAngles.x + randomWobbingY, rot.eulerAngles.y + randomWobbingX, rot.eulerAngles.z);
			}

			/// берем кватернион внутреннего поворота из таргет-позиции относительно корпуса
			Quaternion iVehicleRotation = Quaternion.LookRotation(transform.InverseTransformDirection(rot * Vector3.forward), transform.up);

			/// камлаем в плоскости поворота кватернион внутреннего угла
			Quaternion crampRot = Quaternion.Euler(ClampAngle(iVehicleRotation.eulerAngles.x, vertical.x, vertical.y),
				ClampAngle(iVehicleRotation.eulerAngles.y, horizontal.x, horizontal.y),
				iVehicleRotation.eulerAngles.z);

			/// реплицируем
			shootingRoot.localRotation = Quaternion.RotateTowards(shootingRoot.localRotation,
				crampRot, rotationSpeed * Time.deltaTime);

			/// сервосленинг башни и орудийного канала
			Vector3 gunForward = Quaternion.Euler(shootingRoot.eulerAngles.x, shootingRoot.eulerAngles.y, 0f) * Vector3.forward;
			// The actual shootingRoot direction is expressed in vehicle space. The turret takes
			// only its yaw and the gun only its pitch.
			Quaternion finalRotation = Quaternion.LookRotation(transform.InverseTransformDirection(gunForward), transform.up);

			if (turret != null)
			{
				turret.localRotation = Quaternion.Euler(0, finalRotation.eulerAngles.y, 0);
			}

			if (gun != null)
			{
				gun.localRotation = Quaternion.Euler(finalRotation.eulerAngles.x, 0, 0);
			}

			// The check compares against the wobbled, unclamped rotation, so a target outside the
			// angle limits is never fired on.
			if (Quaternion.Angle(shootingRoot.rotation, rot) < 7f)
			{
				Shoot();
			}
		}
	}

	private void Shoot()
	{
		if (shuriken == null)
		{
			return;
		}

		// With defaults of 1.5/1.5 and suppression 0.5, the burst is 0.9 s and the pause 3.0 s.
		// Firing happens while the phase within the 3.9 s cycle is below 0.9.
		float dynamicShootPeriod = shootPeriod - suppression * shootPeriod * 0.8f;
		float dynamicWaitPeriod = waitPeriod + suppression * 2 * waitPeriod;

		bool timeToShoot = (Mathf.Repeat(Mathf.Abs(Time.time - zeroTime), dynamicShootPeriod + dynamicWaitPeriod) < dynamicShootPeriod);

		if (timeToShoot)
		{
			shootTime = Time.time + 0.15f;

			float timedFragParticle = 0f;

			if (IsTimedDetonation && target != null)
			{
				// The lifetime makes fast particles end 40–80 m past the target. For example, (920
				// + 80) / 500 gives 2 s, plus up to 0.1 s.
				timedFragParticle = (Vector3.Distance(transform.position, target.GetCenterPosition()) + Random.Range(40f, 80f)) / bulletSpeed;
			}

			foreach (ParticleSystem sh in shuriken)
			{
				sh.enableEmission = true;

				if (timedFragParticle != 0f)
				{
					ParticleSystem.MainModule pm = sh.main;
					if (pm.startSpeedMultiplier > 200f)
					{
						pm.startLifetime = timedFragParticle + Random.Range(0f, 0.1f);
					}
				}
			}

			// The sound starts once and loops. HandleGuns stops it after the window ends.
			if (gunAudioSource != null && !gunAudioSource.isPlaying)
			{
				gunAudioSource.Play();
				gunAudioSource.loop = true;
			}
		}
	}

	private void HandleGuns()
	{
		if (shuriken == null)
		{
			return;
		}

		if (Time.time > shootTime)
		{
			foreach (ParticleSystem sh in shuriken)
			{
				sh.enableEmission = false;
			}

			if (gunAudioSource != null)
			{
				gunAudioSource.Stop();
				gunAudioSource.loop = false;
			}
		}
	}

	/// <summary>
	/// Tracking state resets only when the target changes, so reassigning the same helicopter keeps
	/// the accuracy it has built up.
	/// </summary>
	public void HelicopterTarget(PossibleTarget targ)
	{
		/// same object - do nothing
		if (targ == target)
		{
			return;
		}

		/// new target
		target = targ;
		enemyMovement = Vector3.zero;
		enemyPreviousPosition = Vector3.zero;
		targetInSightFor = 0f;
		lastEnemyCheck = -1f;
	}

	/// <summary>
	/// Replaces the target without resetting velocity or time-in-sight state.
	/// </summary>
	public void GroundTarget(PossibleTarget targ)
	{
		target = targ;
	}

	public void ShootAtPositionOnce(Vector3 positionToShoot)
	{
		shootAtPositionTime = Time.time + 1;
		shootAtPosition = positionToShoot;
	}

	public void NoTarget()
	{

		target = null;
		enemyMovement = Vector3.zero;
		enemyPreviousPosition = Vector3.zero;
		targetInSightFor = 0f;
	}

	/// <summary>
	/// Maps 0–360 to −180..180 before clamping. For example, 350 becomes −10, and with limits [−5,
	/// 30] the result is −5.
	/// </summary>
	private float ClampAngle(float angle, float min, float max)
	{
		if (angle > 180)
			angle -= 360;

		angle = Mathf.Clamp(angle, min, max);

		return angle;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		foreach (Vector3 v in slots)
		{
			Gizmos.DrawWireSphere(shootingRoot.position + v, 0.5f);
		}
	}
}
