/*
 * Runs a helicopter's door gunners. Each configured gun position is initialized against the
 * helicopter's armament number and spawns its gun prefabs. Once the owner is known, those guns are
 * registered with the weapon registry. Every frame, Update lets each position follow its current
 * target, turns its turret toward the requested rotation, and starts or stops particle and sound
 * fire. On the local helicopter in Auto mode with enough crew, targets are searched every 0.3 s,
 * handed out nearest first and sent over Photon, and ReceiveMessageFromNetwork applies such
 * messages. In Manual mode the camera aim drives all gunners, and firing goes through Shoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Helicopters;

using UnityEngine;

using Hashtable = ExitGames.Client.Photon.Hashtable;

public class DoorGunnerController : ArmamentController
{

	public enum ControlState { Manual, Hold, Auto };

	[System.Serializable]
	public class DoorGunnerPosition
	{
		public string shortName = string.Empty;
		/// <summary>
		/// When null or empty, the position is used with every armament; otherwise it is used only
		/// with the listed armament numbers.
		/// </summary>
		public List<int> onlyInArmament;

		// where the gunner is located
		public Transform gunnerRoot;
		// gun prefab
		public GameObject gunPrefab;
		// caliber to be printed on indicator, yes
		public float caliber;
		// time of continious fire
		public float shootTime;
		// cool down time between firings
		public float cooldownTime;

		// turret that rotates horizontally
		private Transform turret;
		// barrel that elevetates vertically
		private Transform barrel;

		// left - right - top - bottom angles in degrees relative to its parent
		private float leftAngle;
		private float rightAngle;
		private float topAngle;
		private float bottomAngle;

		// object responsible for rotating
		private Transform shooter;
		// object emitting bullets
		private ParticleSystem[] gunCarrier;
		// sound effect of firing
		private AudioSource audio;

		/// <summary>
		/// Set true only after Initialize finds all four limits and spawns guns; the controller
		/// ignores positions where it stays false.
		/// </summary>
		public bool IsInitialized = false;

		/// <summary>
		/// Target kept across frames; null means this gunner is free for the search in
		/// LetsFindSomeTargets.
		/// </summary>
		private PossibleTarget currentTarget = null;
		/// <summary>
		/// Seconds of continuous tracking of the current target, which narrows the aim wobble.
		/// </summary>
		private float targetInSightFor = 0f;
		/// <summary>
		/// Next Time.time at which the line of sight to the current target is rechecked.
		/// </summary>
		private float timeToLinecastCheck = 0f;
		/// <summary>
		/// Set by RotateToPoint when the shooter is within 10 degrees of the desired rotation;
		/// firing requires it.
		/// </summary>
		private bool onTarget = false;
		/// <summary>
		/// Rotation relative to gunnerRoot that RotateToPoint turns toward; identity is the rest
		/// pose.
		/// </summary>
		private Quaternion desiredLocalRotation = Quaternion.identity;

		// sometimes we are only shooting for few seconds then need to rest
		private float continuingShooting = 0f;
		/// <summary>
		/// Time.time before which Shoot does nothing, after a burst has reached shootTime.
		/// </summary>
		private float cooldownTill = 0f;
		private bool shooting = false;
		// a bit of delay in ceasing fire
		private float shootStopTime = 0f;
		private float shootZeroTime = 0f;
		// how much suppression do we have
		private float suppression = 0f;

		/// <summary>
		/// Wobble amplitude in degrees, falling linearly from the maximum to the minimum over
		/// targetInSightMaxForAccuracy seconds of tracking.
		/// </summary>
		private float maximumWobbling = 5.0f;
		private float minimumWobbling = 1.5f;
		private float targetInSightMaxForAccuracy = 10f;

		/// <summary>
		/// Returns early and leaves IsInitialized unchanged when a limit marker is missing; the
		/// armament filter deactivates the gunner object instead. Limit angles are stored in the
		/// -180..180 range so they compare directly in CheckAngles.
		/// </summary>
		public void Initialize(int armamentNumber)
		{
			// special weapon equipment availability check
			if(onlyInArmament != null && onlyInArmament.Count > 0)
			{
				if(!onlyInArmament.Contains(armamentNumber))
				{
					Debug.Log("Not initializing gunner on " + gunnerRoot.name + " because we were marked");
					gunnerRoot.gameObject.SetActiveWithTest(false);
					IsInitialized = false;
					return;
				}
			}
			Transform left = gunnerRoot.Find("LeftLimit");
			Transform right = gunnerRoot.Find("RightLimit");
			Transform top = gunnerRoot.Find("TopLimit");
			Transform bottom = gunnerRoot.Find("BottomLimit");
			shooter = gunnerRoot.Find("Shooter");

			if(left == null || right == null || top == null || bottom == null)
			{
				Debug.LogError("DoorGunnerController on " + gunnerRoot + " cant find one of the angle limits: left " + (left == null) + " right " + (right == null) + " top " + (top == null) + " bottom " + (bottom == null));
				return;
			}

			turret = gunnerRoot.Find("Turret");
			barrel = turret.Find("Gun");

			audio = gunnerRoot.gameObject.GetComponent<AudioSource>();

			// Example: a LeftLimit yawed to 300 degrees is stored as -60.
			leftAngle = CircleAngle(left.localEulerAngles.y);
			rightAngle = CircleAngle(right.localEulerAngles.y);
			topAngle = CircleAngle(top.localEulerAngles.x);
			bottomAngle = CircleAngle(bottom.localEulerAngles.x);

			// fill the shooters
			SpawnGuns();
			// turn off
			DontShoot(true);
			// finished
			IsInitialized = true;
		}

		/// <summary>
		/// Instantiates the gun prefab at each child of shooter named Slot and reparents it to
		/// shooter. It collects the particle systems on the prefab's direct children; these are the
		/// emitters that Shoot and DontShoot toggle.
		/// </summary>
		protected void SpawnGuns()
		{
			List<ParticleSystem> allguns = new List<ParticleSystem>();

			foreach(Transform tr in shooter)
			{
				if(tr.name == "Slot")
				{
					GameObject gun = UnityEngine.Object.Instantiate(gunPrefab, tr.position, tr.rotation) as GameObject;
					gun.name = gunPrefab.name;
					gun.transform.parent = shooter;
					foreach(Transform childtr in gun.transform)
					{
						if(childtr.GetComponent<ParticleSystem>() != null)
						{
							allguns.Add(childtr.GetComponent<ParticleSystem>());
						}
					}
					PaintExplosionRecursively(gun.transform);
				}
			}
			gunCarrier = allguns.ToArray();
			shootZeroTime = UnityEngine.Random.Range(0f, 30f);
		}

		/// <summary>
		/// Walks the whole spawned hierarchy, giving each particle renderer the night material from
		/// GunLoader; the legacy ParticleRenderer is checked only where no ParticleSystem is
		/// present.
		/// </summary>
		private void PaintExplosionRecursively(Transform tr)
		{
			ParticleSystem ps = tr.GetComponent<ParticleSystem>();
			if(ps != null)
			{
				PaintMaterials(ps.GetComponent<Renderer>());
			}
			else
			{
				ParticleRenderer pr = tr.GetComponent<ParticleRenderer>();
				if(pr != null)
				{
					PaintMaterials(pr);
				}
			}

			foreach(Transform childtr in tr)
			{
				PaintExplosionRecursively(childtr);
			}
		}

		private void PaintMaterials(Renderer render)
		{
			GunLoader.ChangeToNightMaterial(render);
		}

		/// <summary>
		/// Registers every emitter's instance id with the owner and flags it as a door gunner gun.
		/// Returns false on the first registration failure, or when SpawnGuns has not run, so the
		/// caller can retry.
		/// </summary>
		public bool ReceiveGunOwner(int ownerGameObjectId, GameObject own)
		{
			if(gunCarrier == null)
			{
				Debug.Log("DoorGunnerPosition ReceiveGunOwner on " + gunnerRoot.name + " of " + own.name + ": gunCarrier array is null, trying again in a second");
				return false;
			}
			foreach(ParticleSystem ps in gunCarrier)
			{
				if(!WeaponRegistry.AddGun(ps.gameObject.GetInstanceID(), ownerGameObjectId))
				{
					Debug.LogError("DoorGunnerPosition failed to add gun to WeaponRegistry on " + gunnerRoot.name + " of " + own.name + " ps = " + ps.gameObject.name + " actorId for owner is " + PhotonStarter.Ref.ResolveHeliId(ownerGameObjectId) + " trying again in a second");
					return false;
				}
				WeaponRegistry.AddDoorGunner(ps.gameObject.GetInstanceID());
			}
			return true;
		}

		public bool HasTarget()
		{
			return currentTarget != null;
		}

		public PossibleTarget GetTarget()
		{
			return currentTarget;
		}

		/// <summary>
		/// Also stops any fire under way, but does not re-point the gun.
		/// </summary>
		public void DropTarget()
		{
			currentTarget = null;
			targetInSightFor = 0f;
			DontShoot();
		}

		/// <summary>
		/// Returns true at once for the target already held. Otherwise it accepts a new target only
		/// when it lies within the angle limits and no obstacle blocks the line. It then resets the
		/// tracking time and starts turning toward the target.
		/// </summary>
		public bool CanShootTarget(PossibleTarget target)
		{
			if(currentTarget != null && currentTarget == target) return true;

			Quaternion localRot;
			if(CheckAngles(target, out localRot))
			{
				// DirectLineToTarget returns true when something is in the way, so the target is
				// taken on false.
				if(!DirectLineToTarget(target))
				{
					targetInSightFor = 0.0f;
					currentTarget = target;
					Point(localRot);
					return true;
				}
				else return false;
			}
			else return false;
		}

		/// <summary>
		/// Drops the target when it is dead, farther than targetFollowRange, blocked (checked at
		/// most once per intervalLinecastCheck) or outside the angle limits. Otherwise it re-aims
		/// with wobble and fires when the previous RotateToPoint reached the aim.
		/// </summary>
		public void FollowTarget(float timepart, int currentSoldierAmount = 0)
		{
			if(currentTarget == null)
			{
				return;
			}

			if(currentTarget.IsDead())
			{
				DropTarget();
				return;
			}

			if(Vector3.Distance(gunnerRoot.position, currentTarget.GetCenterPosition()) > DoorGunnerController.targetFollowRange)
			{
				DropTarget();
				return;
			}

			if(Time.time > timeToLinecastCheck)
			{
				timeToLinecastCheck = Time.time + DoorGunnerController.intervalLinecastCheck;
				if(DirectLineToTarget(currentTarget))
				{
					DropTarget();
					return;
				}
			}

			targetInSightFor += timepart;

			Vector3 direction = currentTarget.GetCenterPosition() - gunnerRoot.position;

			Quaternion rotation;
			if(CheckAngles(direction, out rotation))
			{
				// Example: after 4 s in sight, 5 - 3.5*0.4 = 3.6 degrees. Perlin noise minus 0.5
				// gives offsets of roughly ±1.8 degrees, and from 10 s on the amplitude stays at
				// 1.5.
				float fluctuate = maximumWobbling - (maximumWobbling - minimumWobbling)*(Mathf.Min(targetInSightFor, targetInSightMaxForAccuracy)/targetInSightMaxForAccuracy);
				float deltax = fluctuate*(Mathf.PerlinNoise(Time.time, 0.0f) - 0.5f);
				float deltay = fluctuate*(Mathf.PerlinNoise(0.0f, Time.time) - 0.5f);
				// deltay perturbs pitch and deltax perturbs yaw; they are sampled along different
				// Perlin axes so they vary independently.
				rotation = Quaternion.Euler(rotation.eulerAngles.x + deltay, rotation.eulerAngles.y + deltax, rotation.eulerAngles.z);
				Point(rotation);
				// onTarget comes from the previous frame's RotateToPoint, since Update calls
				// FollowTarget before UpdateShooters.
				if(onTarget)
				{
					Shoot();
				}
			}
			else
			{
				DropTarget();
				currentTarget = null;
			}
		}

		/// <summary>
		/// Returns true when an obstacle is hit. The line starts 2 units out from gunnerRoot toward
		/// the target and ends 2 units short of the target centre, so colliders in those end
		/// segments are not counted.
		/// </summary>
		protected bool DirectLineToTarget(PossibleTarget targ)
		{
			Vector3 start = gunnerRoot.position;
			Vector3 shift = (targ.GetCenterPosition() - gunnerRoot.position).normalized;
			start += shift*(2f);
			RaycastHit rh;
			if(Physics.Linecast(
				start,
				(targ.GetCenterPosition() - shift*(2f)),
				out rh,
				(int)Helper.ObstaclesLayers
			))
			{
				// there's an obstacle on the way
				return true;
			}
			// no obstables on the way
			return false;
		}

		protected bool CheckAngles(PossibleTarget targ, out Quaternion localRotation)
		{
			Vector3 direction = targ.GetCenterPosition() - gunnerRoot.position;
			return CheckAngles(direction, out localRotation);
		}
		
		/// <summary>
		/// Turns the world direction into a rotation relative to gunnerRoot. It accepts the
		/// rotation only when its yaw lies between leftAngle and rightAngle and its pitch between
		/// topAngle and bottomAngle, all in -180..180. Example: with limits -60..60, a local yaw of
		/// 290 maps to -70 and is rejected.
		/// </summary>
		protected bool CheckAngles(Vector3 desiredWorldForward, out Quaternion localRotation)
		{
			Vector3 localDirection = gunnerRoot.InverseTransformDirection(desiredWorldForward);
			localRotation = Quaternion.LookRotation(localDirection, gunnerRoot.up);

			bool returnVal = false;
			if(	CircleAngle(localRotation.eulerAngles.y) < leftAngle
				||
				CircleAngle(localRotation.eulerAngles.y) > rightAngle
				||
				CircleAngle(localRotation.eulerAngles.x) < topAngle
				||
				CircleAngle(localRotation.eulerAngles.x) > bottomAngle
			)
			{
				returnVal = false;
			}
			else
			{
				returnVal = true;
			}
			return returnVal;
		}

		/// <summary>
		/// worldRotation is the world look rotation from gunnerRoot toward the point, returned
		/// whether or not the limits allow it.
		/// </summary>
		public bool CheckAnglesAndPoint(Vector3 pointingAt, out Quaternion worldRotation)
		{
			Vector3 direction = (pointingAt - gunnerRoot.position).normalized;
			worldRotation = Quaternion.LookRotation(direction);
			return CheckAnglesAndPoint(worldRotation * Vector3.forward);
		}
		
		/// <summary>
		/// Points at the direction when it is reachable; otherwise it sends the gun to rest and
		/// stops fire. The debug ray shows the shooter's current forward in green or red.
		/// </summary>
		public bool CheckAnglesAndPoint(Vector3 desiredWorldForward)
		{
			Quaternion localRotation;
			bool returnVal = CheckAngles(desiredWorldForward, out localRotation);
			
			Color col = Color.red;
			if(returnVal)
			{
				col = Color.green;
				Point(localRotation);
			}
			else
			{
				col = Color.red;
				Point();
			}
			
			Debug.DrawRay(shooter.position, shooter.forward*800f, col, 0.5f);
			
			return returnVal;
			
		}

		/// <summary>
		/// Does nothing before initialization. Clearing onTarget here keeps TryToShoot from firing
		/// until RotateToPoint reaches a new aim.
		/// </summary>
		public void Point()
		{
			if(!IsInitialized)
			{
				return;
			}
			Point(Quaternion.identity);
			onTarget = false;
			if(shooting)
			{
				DontShoot(true);
			}
		}

		public void Point(Quaternion localRotation)
		{
			desiredLocalRotation = localRotation;
		}

		/// <summary>
		/// Turns shooter at up to 270 degrees per second, about 4.5 degrees per frame at 60 fps,
		/// and counts as on target within 10 degrees.
		/// </summary>
		private void RotateToPoint()
		{
			// rotate shooter
			shooter.localRotation = Quaternion.RotateTowards(shooter.localRotation, desiredLocalRotation, 270f*Time.deltaTime);
			if(Quaternion.Angle(shooter.localRotation, desiredLocalRotation) < 10f)
			{
				onTarget = true;
			}
			else
			{
				onTarget = false;
			}
			// now divide its rotation into 2 parts for barrel and turret, calculated irregardless of parent orientationg

			Vector3 goalForward = Quaternion.Euler(shooter.eulerAngles.x, shooter.eulerAngles.y, 0f) * Vector3.forward;
			Vector3 localGoalForward = gunnerRoot.InverseTransformDirection(goalForward);
			Quaternion localBarrelRotation = Quaternion.LookRotation(localGoalForward, gunnerRoot.up);

			if(turret != null)
			{
				turret.localRotation = Quaternion.Euler(0, localBarrelRotation.eulerAngles.y, 0);
			}
			if(barrel != null)
			{
				barrel.localRotation = Quaternion.Euler(localBarrelRotation.eulerAngles.x, 0, 0);
			}
		}

		/// <summary>
		/// Fires only when aimed and when the desired rotation is not the identity rest pose set by
		/// Point().
		/// </summary>
		public void TryToShoot(int currentSoldierAmount = 0)
		{
			if(onTarget && desiredLocalRotation != Quaternion.identity)
			{
				Shoot();
			}
		}

		// this is an overall update function for both shooting and turning towards target
		public void UpdateShooters()
		{
			// Must be called each frame: it is what moves the gun, and it ends fire once Shoot
			// stops being called.
			RotateToPoint();

			if(shooting)
			{
				// Shoot pushes shootStopTime 0.1 s ahead, so fire stops when no Shoot call arrives
				// for a tenth of a second.
				if(Time.time > shootStopTime)
				{
					DontShoot();
				}
				continuingShooting += Time.deltaTime;
				// After shootTime seconds of accumulated fire, a forced cooldown of cooldownTime
				// starts. While idle, the accumulator drains at the same rate, so short pauses do
				// not reset it.
				if(continuingShooting > shootTime)
				{
					cooldownTill = Time.time + cooldownTime;
					continuingShooting = 0f;
					DontShoot();
				}
			}
			else
			{
				continuingShooting = Mathf.Max(0f, continuingShooting - Time.deltaTime);
			}
		}
		
		// this function gets called when shooting, but not each frame, effectively waiting each frame for
		// firing to get cancelled
		private void Shoot()
		{
			if(Time.time < cooldownTill)
			{
				// cooling down
				return;
			}
			// Emission and looping audio are switched on only when shooting starts; later calls
			// just extend shootStopTime.
			shootStopTime = Time.time + 0.1f;
			if(!shooting)
			{
				// first time shooting this time
				shooting = true;
				if(gunCarrier != null)
				{
					foreach(ParticleSystem ps in gunCarrier)
					{
						ps.enableEmission = true;
					}
					if(audio != null && !audio.isPlaying)
					{
						audio.Play();
						audio.loop = true;
					}
				}
			}
		}
		
		/// <summary>
		/// forceStop turns emission and audio off even when the shooting flag is already false, as
		/// right after spawning.
		/// </summary>
		public void DontShoot(bool forceStop = false)
		{
			if(shooting || forceStop)
			{
				shooting = false;
				if(gunCarrier != null)
				{
					foreach(ParticleSystem ps in gunCarrier)
					{
						ps.enableEmission = false;
					}
				}
				if(audio != null)
				{
					audio.Stop();
					audio.loop = false;
				}
			}

		}

	}

	/// <summary>
	/// Ranges in world units used by the target search and by FollowTarget; intervalLinecastCheck
	/// is in seconds.
	/// </summary>
	public const float targetSearchRange = 220f;
	public const float soldierSpottedRange = 400f;
	public const float positionSearchRange = 400f;
	public const float targetFollowRange = 500f;
	public const float intervalLinecastCheck = 1f;

	// how many seats should be occupied in the helicopter before the gunner starts operating
	public int minimumSoldiersForOperation;

	/// <summary>
	/// Positions configured on the prefab; only those that initialize are copied to WorkingGunners.
	/// </summary>
	public DoorGunnerPosition[] gunners;

	public int doorGunnerVariant = 1;
	private ControlState mode = ControlState.Auto;

	/// <summary>
	/// Order matters: gunner indices sent over the network refer to positions in this list.
	/// </summary>
	private List<DoorGunnerPosition> WorkingGunners = new List<DoorGunnerPosition>();

	private ModelBehaviour modelBeh;
	private PhotonLocalHelicopter localHelicopter;

	private float timeToFindTargets = 0f;
	/// <summary>
	/// Manual aim results from Target, returned by GetPosition, DirectionVector and
	/// GetTargettingAngles; desiredAngles holds pitch, then yaw.
	/// </summary>
	private Vector3 lastGunnerPosition = Vector3.zero;
	private Vector3 desiredWorldDirection = Vector3.zero;
	private float[] desiredAngles = new float[2] {0f, 0f};

	/// <summary>
	/// Seconds between automatic target searches.
	/// </summary>
	private float timeSearchInterval = 0.3f;
	
	protected override void PostAwake()
	{

	}
	
	/// <summary>
	/// Initializes every configured position for the owner's armament and registers the guns of
	/// those that succeed. Each position whose registration fails is retried once, after a second,
	/// by RetryOwnerForGunner.
	/// </summary>
	protected override void PostOwnerReceived(GameObject own)
	{
		modelBeh = own.GetComponent<ModelBehaviour>();
		// Only the local helicopter gets localHelicopter, so IsLocalyOperational is false on
		// remote copies.
		if(!modelBeh.IsRemote())
		{
			localHelicopter = own.GetComponent<PhotonLocalHelicopter>();
		}
		int armamentNumber = own.GetComponent<PhotonHelicopterBase>().GetArmamentNum();
		WorkingGunners.Clear();
		if(gunners != null)
		{
			foreach(DoorGunnerPosition i in gunners)
			{
				i.Initialize(armamentNumber);
				if(i.IsInitialized)
				{
					WorkingGunners.Add(i);
				}
			}
		}
		List<DoorGunnerPosition> firstFails = new List<DoorGunnerPosition>();
		foreach(DoorGunnerPosition i in WorkingGunners)
		{
			if(!i.ReceiveGunOwner(ownerGameObjectId, own))
			{
				firstFails.Add(i);
			}
		}
		if(firstFails.Count > 0)
		{
			foreach(DoorGunnerPosition i in firstFails)
			{
				StartCoroutine(RetryOwnerForGunner(ownerGameObjectId, own, i));
			}
		}
	}

	/// <summary>
	/// In Manual mode, reports the last aim computed by Target; otherwise, the controller's own
	/// forward and position.
	/// </summary>
	public override Vector3 DirectionVector()
	{
		if(mode == ControlState.Manual)
		{
			return desiredWorldDirection;
		}
		else
		{
			return transform.forward;
		}
	}

	public virtual Vector3 GetPosition()
	{
		if(mode == ControlState.Manual)
		{
			return lastGunnerPosition;
		}
		else
		{
			return transform.position;
		}
	}

	/// <summary>
	/// Moves Manual or Hold to Auto, and Auto to Manual; entering Manual clears all automatic
	/// targets.
	/// </summary>
	public override void ChangeMode()
	{
		switch (mode) {
		case ControlState.Manual:
			mode = ControlState.Auto;
			break;
		case ControlState.Hold:
			mode = ControlState.Auto;
			break;
		case ControlState.Auto:
			mode = ControlState.Manual;
			DropAutoTargets();
			break;
		default:
			Debug.LogErrorFormat ("Unsupported mode change from {0}", this.mode);
			break;
		}
	}

	/// <summary>
	/// Any mode other than Manual, Hold included, switches to Manual and drops automatic targets.
	/// </summary>
	public void ChangeToManual()
	{
		switch (mode) {
		case ControlState.Manual:
			break;
		default:
		case ControlState.Auto:
			mode = ControlState.Manual;
			DropAutoTargets();
			break;
		}
	}

	public void ChangeToAuto()
	{
		switch (mode) {
		case ControlState.Manual:
			mode = ControlState.Auto;
			break;
		case ControlState.Auto:
			break;
		default:
			mode = ControlState.Auto;
			break;
		}
	}

	public ControlState GetMode()
	{
		return mode;
	}

	/// <summary>
	/// Logs an error when the single retry also fails; does nothing when the owner object is gone.
	/// </summary>
	private IEnumerator RetryOwnerForGunner(int ownId, GameObject own, DoorGunnerPosition gunner)
	{
		yield return new WaitForSeconds(1f);
		if(own != null)
		{
			if(gunner != null && !gunner.ReceiveGunOwner(ownId, own))
			{
				Debug.LogError("RetryOwnerForGunner failed to put owner " + own.name + " on gunner " + gunner.gunnerRoot.name);
			}
		}
	}

	/// <summary>
	/// On a remote copy, the owner's aim arrives as pitch and yaw in the last control input's
	/// special fields, and a zero pair leaves the guns as they are. On the local helicopter in
	/// Manual mode, each gunner is aimed at CameraAim.Aim.
	/// </summary>
	public override void Target()
	{
		if(WorkingGunners == null || WorkingGunners.Count == 0)
		{
			return;
		}

		if(modelBeh == null)
		{
			return;
		}

		if(modelBeh.IsRemote())
		{
			Helicopters.HeliControl heliControl = modelBeh.GetLastControl();
			float pitch = heliControl.specialX;
			float yaw = heliControl.specialY;
			if(pitch == 0f && yaw == 0f)
			{
				return;
			}
			Quaternion totalRot = Quaternion.Euler(pitch, yaw, transform.eulerAngles.z);
			Vector3 pointingAt = totalRot*Vector3.forward;
			foreach(DoorGunnerPosition i in WorkingGunners)
			{
				if(i.CheckAnglesAndPoint(pointingAt)) {}
			}
		}
		else if(mode == ControlState.Manual)
		{
			bool badtarget = false;
			Quaternion gunnerLocalRotation;
			foreach(DoorGunnerPosition i in WorkingGunners)
			{
				// The out value is the world look rotation toward the aim point. When several
				// gunners can reach it, the last one in the list sets the reported angles and
				// position.
				if(i.CheckAnglesAndPoint(CameraAim.Aim, out gunnerLocalRotation))
				{
					badtarget = true;
					// Pitch is mapped to -180..180, while yaw stays in 0..360.
					float newPitch = CircleAngle(gunnerLocalRotation.eulerAngles.x);
					float newYaw = gunnerLocalRotation.eulerAngles.y;
					desiredAngles[0] = newPitch;
					desiredAngles[1] = newYaw;
					desiredWorldDirection = gunnerLocalRotation*Vector3.forward;
					lastGunnerPosition = i.gunnerRoot.position;
				}
			}
			// No gunner can reach the aim, so the helicopter's own forward and position are
			// reported with zero angles.
			if(!badtarget)
			{
				desiredAngles[0] = 0f;
				desiredAngles[1] = 0f;
				desiredWorldDirection = transform.forward;
				lastGunnerPosition = transform.position;
			}
		}
	}

	public override bool HasSpecialTargetting()
	{
		return mode == ControlState.Manual;
	}

	public override float[] GetTargettingAngles()
	{
		return desiredAngles;
	}

    /// <summary>
    /// True only in Manual mode with enough soldiers aboard the local helicopter.
    /// </summary>
    public override bool CanShootNow
    {
		get
		{
			return mode == ControlState.Manual && IsLocalyOperational();
		}
    }
	
    /// <summary>
    /// Remote copies also follow targets and move their guns; only the local helicopter in Auto
    /// mode with enough crew searches for new targets.
    /// </summary>
    public void Update()
	{
		if(WorkingGunners == null || WorkingGunners.Count == 0)
		{
			return;
		}

		if(modelBeh == null)
		{
			return;
		}

		foreach(DoorGunnerPosition i in WorkingGunners)
		{
			i.FollowTarget(Time.deltaTime);
			i.UpdateShooters();
		}

		if(!modelBeh.IsRemote() && mode == ControlState.Auto && Time.time > timeToFindTargets && IsLocalyOperational())
		{
			timeToFindTargets = Time.time + timeSearchInterval;
			LetsFindSomeTargets();
		}
	}

	/// <summary>
	/// Re-sends every held target first, then returns if no gunner is free. Otherwise it gathers
	/// enemy soldiers, turrets and positions, randomly thins the first two, sorts all by distance
	/// and offers each target, nearest first, to the free gunners.
	/// </summary>
	private void LetsFindSomeTargets()
	{
		// find targets in a sphere
		bool somebody_without_target = false;
		for(int i = 0, j = WorkingGunners.Count; i < j; i++)
		{
			DoorGunnerPosition gunnerPosition = WorkingGunners[i];
			if(!gunnerPosition.HasTarget())
			{
				somebody_without_target = true;
			}
			else
			{
				SendTargetToNetwork(gunnerPosition.GetTarget(), i);
			}
		}
		if(!somebody_without_target)
		{
			return;
		}

		// Any team other than 1 is treated as fighting team 1.
		int enemyTeam = modelBeh.GetTeam() == 1 ? 2 : 1;
		List<PossibleTarget> allPossible = new List<PossibleTarget>();

		// spawned in the vicinity
		float soldierDetectDistance = 50f;
		List<WarriorController> spawnedWarriors = Battlefield.GetSoldiersSpottedOrInRange(
			enemyTeam,
			transform.position,
			DoorGunnerController.targetSearchRange,
			DoorGunnerController.soldierSpottedRange
		);
		// Keeps a soldier with chance 0.2 + 0.5*(max(50, d) - 50)/350: 0.2 at 50 units or closer,
		// 0.45 at 225, 0.7 at 400.
		spawnedWarriors.RemoveAll(c => UnityEngine.Random.Range(0f, 1f) > 0.2f + 0.5f*(
			Mathf.Max(soldierDetectDistance, Vector3.Distance(transform.position, c.GetCenterPosition())) - soldierDetectDistance
		)/(soldierSpottedRange - soldierDetectDistance));

		float mortarDetectDistance = 100f;
		List<DynamicTurret> netTurrets = Battlefield.GetDynamicTurretsInRange(
			enemyTeam,
			transform.position,
			DoorGunnerController.targetSearchRange
		);
		// Keeps a turret with chance 1 - 0.8*(max(100, d) - 50)/170: about 0.76 at 100 units or
		// closer, 0.2 at 220.
		netTurrets.RemoveAll(c => UnityEngine.Random.Range(0f, 1f) > 1f - 0.8f*(
			Mathf.Max(mortarDetectDistance, Vector3.Distance(transform.position, c.GetCenterPosition())) - soldierDetectDistance
		)/(targetSearchRange - soldierDetectDistance));

		// just in the vicinity, mostly for stationary mortars
		List<SoldierPosition> positions = Battlefield.GetPositionsInRange(
			enemyTeam,
			transform.position,
			DoorGunnerController.positionSearchRange
		);

		allPossible.AddRange(spawnedWarriors.ConvertAll(t => (PossibleTarget)t));
		allPossible.AddRange(netTurrets.ConvertAll(t => (PossibleTarget)t));
		allPossible.AddRange(positions.ConvertAll(t => (PossibleTarget)t));

		allPossible.Sort(new Comparison<PossibleTarget>((t1, t2) => Vector3.Distance(transform.position, t1.GetCenterPosition()).CompareTo(
			Vector3.Distance(transform.position, t2.GetCenterPosition()))));

		// A target goes to the first free gunner that can reach it, and the scan stops once one
		// pass counts every gunner as engaged.
		foreach(PossibleTarget t in allPossible)
		{
			int howManyEngaged = 0;
			for(int i = 0, j = WorkingGunners.Count; i < j; i++)
			{
				DoorGunnerPosition gunnerPosition = WorkingGunners[i];
				if(gunnerPosition.HasTarget())
				{
					howManyEngaged++;
					continue;
				}
				if(gunnerPosition.CanShootTarget(t))
				{
					howManyEngaged++;
					SendTargetToNetwork(t, i);
					break;
				}
			}
			if(howManyEngaged == WorkingGunners.Count)
			{
				break; // everyone is engaged, stop procucing
			}
		}
	}

	/// <summary>
	/// Requires localHelicopter, so it is false on remote copies; otherwise it compares the seated
	/// soldier count with minimumSoldiersForOperation.
	/// </summary>
	private bool IsLocalyOperational()
	{
		if(localHelicopter != null)
		{
			return localHelicopter.GetCurrentSoldierAmount() >= minimumSoldiersForOperation;
		}
		return false;
	}

	private void DropAutoTargets()
	{
		foreach(DoorGunnerPosition i in WorkingGunners)
		{
			i.DropTarget();
		}
		// A drop received from the network on a remote copy is applied without being sent again.
		if(!modelBeh.IsRemote())
		{
			SendDropTargetsToNetwork();
		}
	}

	private void SendDropTargetsToNetwork()
	{
		Hashtable data = new Hashtable();
		data.Add("d", 0);
		PhotonStarter.Ref.SendDoorGunnerMessage(data);
	}
	/// <summary>
	/// Message layout: "g" is the index into WorkingGunners, plus one key naming the target: "sp" a
	/// soldier position, "w" a warrior id, "dt" a turret ID. A "d" key alone means drop all
	/// targets.
	/// </summary>
	private void SendTargetToNetwork(PossibleTarget targ, int gunnerId)
	{
		Hashtable data = new Hashtable();
		data.Add("g", gunnerId);
		if(targ is SoldierPosition)
		{
			data.Add("sp", ((SoldierPosition)targ).GetPosition());
		}
		else if(targ is WarriorController)
		{
			data.Add("w", ((WarriorController)targ).id);
		}
		else if(targ is DynamicTurret)
		{
			data.Add("dt", ((DynamicTurret)targ).ID());
		}
		PhotonStarter.Ref.SendDoorGunnerMessage(data);
	}

	public void ReceiveMessageFromNetwork(Hashtable mes)
	{
		if(mes.ContainsKey("d"))
		{
			ReceiveDropTargetsFromNetwork(mes);
		}
		else if(mes.ContainsKey("g"))
		{
			ReceiveTargetFromNetwork(mes);
		}
	}
	public void ReceiveDropTargetsFromNetwork(Hashtable mes)
	{
		DropAutoTargets();
	}
	/// <summary>
	/// Resolves the target through Battlefield by its kind and ignores unknown targets and indices
	/// beyond WorkingGunners. The receiving gunner takes the target only if its own angle and line
	/// checks pass.
	/// </summary>
	public void ReceiveTargetFromNetwork(Hashtable mes)
	{
		if(!mes.ContainsKey("g"))
		{
			return;
		}
		int gunnerId = (int)mes["g"];
		PossibleTarget rightTarget = null;
		if(mes.ContainsKey("sp"))
		{
			rightTarget = Battlefield.GetSoldierPosition((Vector3)mes["sp"]);
		}
		else if(mes.ContainsKey("w"))
		{
			rightTarget = Battlefield.GetWarrior((int)mes["w"]);
		}
		else if(mes.ContainsKey("dt"))
		{
			rightTarget = Battlefield.GetDynamicTurret((Vector3)mes["dt"]);
		}
		if(rightTarget == null)
		{
			return;
		}
		if(gunnerId < WorkingGunners.Count)
		{
			bool canShoot = WorkingGunners[gunnerId].CanShootTarget(rightTarget);
		}
	}
	/// <summary>
	/// Remote copies fire whenever asked, local ones only in Manual mode; each gunner still fires
	/// only when aimed. Always returns true.
	/// </summary>
	public override bool Shoot()
	{
		if(WorkingGunners != null)
		{
			if(modelBeh.IsRemote())
			{
				foreach(DoorGunnerPosition i in WorkingGunners)
				{
					i.TryToShoot();
				}
			}
			else if(mode == ControlState.Manual)
			{
				foreach(DoorGunnerPosition i in WorkingGunners)
				{
					i.TryToShoot();
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Maps an angle from 0..360 to -180..180: 350 becomes -10, while 180 and 10 are unchanged.
	/// </summary>
	public static float CircleAngle(float a)
	{
		if(a > 180f)
		{
			a -= 360f;
		}
		return a;
	}

	#region implemented abstract methods of ArmamentController

	/// <summary>
	/// Linear search of GameData.GunShortNames; returns -1 when the name is absent.
	/// </summary>
	protected override int GetShortnameIndex(string shortName)
	{
		for(int i=0; i<GameData.GunShortNames.Length; i++)
		{
			if(GameData.GunShortNames[i] == shortName)
				return i;
		}
		return -1;
	}

	#endregion
}
