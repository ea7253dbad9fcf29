/*
 * Turns the local player's Rewired input into a HeliControl for the helicopter on the same
 * GameObject, and each frame publishes where the gun is aiming to CameraAim. Update raycasts along
 * the current gun direction, decays recoil and sets CameraAim's aim point, layer and friendly
 * flag. ReadInput clears the given HeliControl and fills it in one of two modes: simple
 * (move/climb/strafe axes plus desired pitch and yaw) or advanced (cyclic, collective and torque
 * axes). Critical hits on helicopter modules add noise to or override these values. The last
 * desired angles, look-around state and fire hold timers persist on the instance between reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Helicopters;
using Rewired;

public class ReadInputScript : MonoBehaviour
{
	/// <summary>
	/// Sibling helicopter component, cached in Start; the gun, weapon, team and critical-hit
	/// queries all go through it.
	/// </summary>
	private PhotonLocalHelicopter plh;
	/// <summary>
	/// Transform found under the body in Start; it is the ray origin and the fallback when the
	/// helicopter reports a zero gun position or direction.
	/// </summary>
	private Transform defaultDirection;
	private Vector3 defaultDirectionOffset;
	private Player playerInput = null;
	/// <summary>
	/// Set in Start, so it refers to whichever instance started last; IsLookingAroundStatic reads
	/// it.
	/// </summary>
	public static ReadInputScript Instance;

	/// <summary>
	/// Current recoil offsets. They are added to the target angles in simple mode and scaled into
	/// the cyclic and torque axes in advanced mode.
	/// </summary>
	private float recoilMoveHorizontal = 0;
	private float recoilMoveVertical = 0;

	// stoers latest known controll action for each timedweapon
	private int[] timedWeapons = new int[]{(int)Weapon.MAIN_GUN, (int)Weapon.ROCKET, (int)Weapon.GUNPOD, (int)Weapon.MINIGUN};
	// minimum time to keep fire pressed for
	private float minimumFireTime = 0.1f;
	// timers for timed weapons
	private Dictionary<int, float> firePressedTill = new Dictionary<int, float>();

	/// <summary>
	/// Desired point from the last read that had no sudden yaw jump; only the debug log reads it.
	/// </summary>
	Vector3 prevCA;

    /// <summary>
    /// Desired pitch and yaw from the last read that updated them. The next read starts from these,
    /// so they hold while looking around or while damage blocks an axis.
    /// </summary>
    private float oldAngleX = 0, oldAngleY = 0;
	private bool lookAroundRequested;
	private bool lookAroundState;

	void Start()
	{
		// Start needs a child chain Body, first child, DefaultDirection under this transform; Find
		// returns null if it is missing, and the next lines then throw.
		plh = (PhotonLocalHelicopter)this.GetComponent<PhotonLocalHelicopter>();

		ReadInputScript.Instance = this;

		defaultDirection = transform.Find("Body").GetChild(0).Find("DefaultDirection");
		defaultDirectionOffset = defaultDirection.position - transform.position;
		playerInput = ReInput.players.GetPlayer(0);
	}

	/// <summary>
	/// Subscribes only to logging handlers; nothing else reacts to a controller change.
	/// </summary>
	void Awake() {
		ReInput.ControllerConnectedEvent += OnControllerConnected;
		ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
		ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;
	}

	void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args) {
		Debug.Log("A controller was connected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
	}

	void OnControllerDisconnected(Rewired.ControllerStatusChangedEventArgs args) {
		Debug.Log("A controller was disconnected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
	}

	void OnControllerPreDisconnect(Rewired.ControllerStatusChangedEventArgs args) {
		Debug.Log("A controller is being disconnected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
	}

	/// <summary>
	/// Logs the four advanced-mode axes for debugging; it has no effect on control.
	/// </summary>
	void GetRewiredInput() {
		Debug.Log("Cyclic Forward = '" + GetRewiredAxis("Cyclic Forward") +
		          "' Cyclic Lateral = '" + GetRewiredAxis("Cyclic Lateral") +
		          "' Collective = '" + GetRewiredAxis("Collective Axis") +
		          "' Torque = '" + GetRewiredAxis("Torque Axis"));
	}

	private float GetRewiredAxis(string axisName) {
		return (float)playerInput.GetAxis(axisName);
	}

	void Update()
	{
		bool friendlyBody = false;
		Vector3 actualAim = Vector3.zero;
		// Gun position and direction come from the helicopter; a zero vector is treated as "none"
		// and replaced by the default transform.
		Vector3 aimDirection = plh.GetCurrentGunDirectionVector();
		Vector3 startPos = plh.GetCurrentGunPosition();
		if (aimDirection == Vector3.zero)
			aimDirection = defaultDirection.forward;
		if (startPos == Vector3.zero)
			startPos = defaultDirection.position;
		int layer = 0;

		float recoilModifyHorizontal = 0;
		float recoilModifyVertical = 0;
		if (plh.GetCurrentWeaponComponent() != null)
		{
			// The weapon's recoil array holds vertical at index 0 and horizontal at index 1.
			float[] f = plh.GetCurrentWeaponComponent().GetShootingRecoil();
			recoilModifyHorizontal = f[1];
			recoilModifyVertical = f[0];
		}
		// A non-zero recoil this frame replaces the offset outright. Otherwise it decays toward
		// zero by the larger of value*dt and 10*dt, so at least 10 units per second. Example: 20
		// at dt 0.02 drops by 0.4 to 19.6; a negative offset always steps by 10*dt.
		if (recoilModifyVertical != 0)
		{
			recoilMoveVertical = recoilModifyVertical;
		}
		else
		{
			recoilMoveVertical = Mathf.MoveTowards(recoilMoveVertical, 0, Mathf.Max(recoilMoveVertical * Time.deltaTime, 10f * Time.deltaTime));
		}
		if (recoilModifyHorizontal != 0)
		{
			recoilMoveHorizontal = recoilModifyHorizontal;
		}
		else
		{
			recoilMoveHorizontal = Mathf.MoveTowards(recoilMoveHorizontal, 0, Mathf.Max(recoilMoveHorizontal * Time.deltaTime, 10f * Time.deltaTime));
		}

		RaycastHit checkHit;
		// The ray starts 2 units ahead along the aim direction. The first cast hits ground layers
		// only and gives the aim point and its layer; a miss aims at the point at
		// CheckLayerDistance.
		Ray ray = new Ray(defaultDirection.position + 2f * aimDirection, aimDirection);
		if (Physics.Raycast(ray, out checkHit, CameraAim.CheckLayerDistance, (int)(Helper.GroundLayers)))
		{
			layer = checkHit.collider.gameObject.layer;
			actualAim = checkHit.point;
		}
		else
		{
			actualAim = ray.GetPoint(CameraAim.CheckLayerDistance);
		}
		// A second cast against all layers marks friendly only if the hit collider's rigidbody
		// belongs to a helicopter on this team.
		if (Physics.Raycast(ray, out checkHit, CameraAim.CheckLayerDistance) && checkHit.collider.attachedRigidbody != null &&
			HelicopterLoader.GetHelicopterTeam(checkHit.collider.attachedRigidbody.transform) == plh.GetTeam())
		{
			friendlyBody = true;
		}
		CameraAim.FriendlyBody = friendlyBody;

		// simple fix for cyclic missiles
		if (plh.GetCurrentWeapon() == (int)Weapon.HEAT)
		{
			Transform t = ((HeatSeekerController)plh.GetCurrentWeaponComponent()).GetCurrentTarget();
			if (t != null)
			{
				CameraAim.ActualAim = t.position - t.up * 1f;
			}
			else
			{
				CameraAim.ActualAim = actualAim;
			}
		}
		else
		{
			CameraAim.ActualAim = actualAim;
		}

		CameraAim.ActualLayer = layer;
	}
	
    /// <summary>
    /// Allocates a new HeliControl on each call; the other overload lets the caller reuse one.
    /// </summary>
    public HeliControl ReadInput(HeliPosition lastPosition, Vector3 desiredPoint)
    {
        return ReadInput(lastPosition, new HeliControl(), desiredPoint);
    }


	public HeliControl ReadInput(HeliPosition lastPosition, HeliControl control, Vector3 desiredPoint)
	{
		// clear previous state
		control.Clear();

		// Both modes still fill in damage effects and the held angles when controls cannot be
		// listened to; they just return before reading sticks.
		bool canListenControls = IngameHUD.Ref.CanListenControls();

		if (GameSettings.IsAdvancedControl)
		{
			return ReadAdvancedControls(control, desiredPoint, canListenControls);
		}
		return ReadSimpleControls(lastPosition, control, desiredPoint, canListenControls);
	}

	// return the stored timedWeapon state, given the currently pressed state, and its weapon ID
	private bool ProcessTimedFire(bool firing, int weaponId)
	{
		// Pressing sets the hold deadline to now plus minimumFireTime, and releasing keeps
		// reporting fire until it passes. Example: pressed at 5.00 gives 5.10, so a release read
		// at 5.05 returns true and one at 5.11 returns false. A weapon never pressed has no key
		// and returns false.
		if (firing)
		{
			// set the firedown state to our minimum, no matter wether we were pressed before or not, hold on
			if (!firePressedTill.ContainsKey(weaponId)) firePressedTill.Add(weaponId, Time.time);
			firePressedTill[weaponId] = Time.time + minimumFireTime;
			return true;
		}
		else
		{ // check if we pressed him before and are holding on to prolonged fire
			if (firePressedTill.ContainsKey(weaponId) && firePressedTill[weaponId] >= Time.time) return true;
			return false;
		}
	}

	private HeliControl ReadSimpleControls(HeliPosition lastPosition, HeliControl control, Vector3 desiredPoint, 
		bool canListenControls)
	{
		bool cameraBehind = false;
		control.advanced = false;
		float tailDamageMod = 0;
		float critBodyYMod = 0;
		float critBodyXMod = 0;
		float critClimbMod = 0;
		float critMoveMod = 0;
		float critStrafeMod = 0;
		bool forceMinSpeed = false;
		bool noFlip = false;
		// Each damaged module type adds noise over time. Hydraulics randomly sets noFlip and
		// forceMinSpeed, which keep desired pitch or yaw at its last value. Fuel caps axes at 0.25
		// and limits yaw per read. Rotor overrides pitch and adds strafe drift. Engine adds
		// downward climb, and tail forces yaw away from the current heading.
		if (plh != null && plh.CriticalHits.Count > 0)
		{
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.HYDRAULICS))
			{
				noFlip = (Mathf.PerlinNoise(50f, 0.6f * Time.time) > 0.4f) ? true : false;
				forceMinSpeed = (Mathf.PerlinNoise(60f, 0.45f * Time.time) > 0.35f) ? true : false;
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.FUEL))
			{
				critMoveMod = 5f + 7f * Mathf.PerlinNoise(40f, Time.time);
				critClimbMod = 0.25f;
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.ROTOR))
			{
				critStrafeMod = 10f + 25f * Mathf.PerlinNoise(20f, Time.time);
				critBodyYMod = -2f + 4f * Mathf.PerlinNoise(30f, Time.time / 2f);
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.ENGINE))
			{
				critBodyXMod = -1.5f * Mathf.PerlinNoise(0, Time.time);
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.TAIL))
			{
				// Target yaw is the current heading offset by 30 to 60 degrees, with the sign
				// taken from the rotor rotation direction.
				tailDamageMod = lastPosition.direction.y - plh.RotorRotationDirection*(30f + 30 * Mathf.PerlinNoise(5f, Time.time) );
			}
			
			
		}

		// FloorToHundred clamps every axis to this bound, so fuel damage caps move, climb and
		// strafe at ±0.25.
		float maxMove = critClimbMod==0?1f:critClimbMod;

		float move = 0;
		float climb = 0;
		float strafe = 0;

		if (canListenControls)
		{
			climb = playerInput.GetAxis("Climb");      // up/down
			move = playerInput.GetAxis("Move");        // forward/backward
			if (move > 0f) { control.forward = true; control.simpleMove = (move > 0) ? FloorToHundred(move, maxMove) : maxMove; }
			if (move < 0f) { control.backward = true; control.simpleMove = (move < 0) ? FloorToHundred(move, maxMove) : -maxMove; }
			strafe = playerInput.GetAxis("Strafe");    // left/right
		}

		// add random climb to imitate control failture
		float modClimb = climb + critBodyXMod;
		if (modClimb > 0) { control.up = true; control.simpleClimb = (modClimb > 0) ? FloorToHundred(modClimb, maxMove) : maxMove;}
        if (modClimb < 0) { control.down = true; control.simpleClimb = (modClimb < 0) ? FloorToHundred(modClimb, maxMove) : -maxMove;}
		// strafe
		float modstrafe = strafe + critBodyYMod;
        if (modstrafe < 0) { control.left = true; control.simpleStrafe = (modstrafe < 0) ? FloorToHundred(modstrafe, maxMove) : -maxMove; }
        if (modstrafe > 0) { control.right = true; control.simpleStrafe = (modstrafe > 0) ? FloorToHundred(modstrafe, maxMove) : maxMove;}

		// Fire requires the HUD to accept mouse input and reads player 0 directly, not the cached
		// player.
		bool fire = ( IngameHUD.Ref.CanListenMouse() && Rewired.ReInput.players.GetPlayer(0).GetButton("Fire") );
		// shoot single shots
		List<byte> shots = new List<byte>(1);
		int curWeapon = plh.GetCurrentWeapon();
		if (fire)
		{
			if ((curWeapon != (int)Weapon.NONE)
			    && plh.GetCurrentWeaponComponent().CanShootNow)
			{
				shots.Add((byte)curWeapon);
			}
		}

		// shoot timed weapons
		foreach (int weaponId in timedWeapons)
		{
			// check timedWeapon, and fire on both, new and old pressed state
			// check if timedWeapon is pressed in this state, and that we already have that weapon as a shot
			bool tfire = ProcessTimedFire((curWeapon == weaponId) && fire, weaponId);

			if (tfire && plh.GetWeapons().ContainsKey(weaponId) && plh.GetWeapons()[weaponId].CanShootNow	&& !shots.Contains((byte)weaponId)) shots.Add((byte)weaponId);
		}

		// control.shots is assigned only when something fired; otherwise it keeps whatever Clear
		// left.
		if (shots.Count > 0)
		{
			control.shots = new byte[shots.Count];
			for (int loop = 0; loop < shots.Count; loop++)
			{
				control.shots[loop] = shots[loop];
			}
		}

		// Defaults for desired pitch and yaw: the damage override if active, otherwise the last
		// stored angles. They are what an early return or a blocked camera sends.
		if (critStrafeMod != 0) control.desiredX = critStrafeMod;
		else control.desiredX = oldAngleX;
		if (tailDamageMod != 0) control.desiredY = tailDamageMod;
		else control.desiredY = oldAngleY;

		if (!canListenControls)
		{
			return control;
		}

		if (defaultDirection != null)
		{
			Quaternion rot;
			if (cameraBehind)
			{
				rot = Quaternion.LookRotation(desiredPoint);
			}
			else
			{
				Vector3 lookAt = desiredPoint - new Vector3(0, CameraBump.ActualCameraOffset.y - defaultDirectionOffset.y, 0) - defaultDirection.position;
				rot = Quaternion.LookRotation(desiredPoint - defaultDirection.position);
			}

			// Euler pitch is 0 to 360; values above 180 are mapped to negative. For example, 350
			// becomes -10, so looking up is negative.
			float targetAngleX = rot.eulerAngles.x > 180 ? -(360 - rot.eulerAngles.x) : rot.eulerAngles.x;
			float targetAngleY = rot.eulerAngles.y;
			targetAngleX += recoilMoveVertical;
			targetAngleY += recoilMoveHorizontal;


			// actualX and actualY always carry the camera target plus recoil, even when the
			// desired angles stay frozen.
			control.actualX = targetAngleX;
			control.actualY = targetAngleY;

			// Must run before IsLookingAround so the state reflects this frame's button edges.
			ProcessLookAround();

			// While looking around or holding Look Behind, desired angles keep their held values,
			// so the helicopter holds course while the camera moves.
			if (!IsLookingAround() && !Rewired.ReInput.players.GetPlayer(0).GetButton("Look Behind"))
			{
				// On the frame Look Behind is released, the held angles are kept for one more read
				// instead of snapping to where the camera points.
				if (canListenControls && Rewired.ReInput.players.GetPlayer(0).GetButtonUp("Look Behind"))
				{
					targetAngleX = control.desiredX;
					targetAngleY = control.desiredY;
				}

				if (noFlip)
				{
				}
				else if (critStrafeMod != 0)
				{
					control.desiredX = critStrafeMod;
				}
				else
				{
					control.desiredX = targetAngleX;
				}
				if (forceMinSpeed)
				{

				}
				else if (tailDamageMod != 0)
				{
					control.desiredY = tailDamageMod;
				}
				else if (critMoveMod != 0)
				{
					// With fuel damage, yaw may move at most critMoveMod degrees (5 to 12) from
					// the current heading per read; see LimitAngle.
					control.desiredY = LimitAngle(targetAngleY, lastPosition.direction.y, critMoveMod);
				}
				else
				{
					control.desiredY = targetAngleY;
				}


					// A yaw jump of more than 175 degrees is only logged. prevCA is not updated
					// then, so the logged distance is measured from the last point before the
					// jump.
					if (Mathf.Abs(Mathf.DeltaAngle(targetAngleY, oldAngleY)) > 175)
					{
						Debug.Log("SUDDENLY 180F!! at " + Time.time + " is " + Mathf.DeltaAngle(targetAngleY, oldAngleY) + " distance = " + Vector3.Distance(desiredPoint, prevCA));
					}
					else
					{
						prevCA = desiredPoint;
					}

					oldAngleX = control.desiredX;
					oldAngleY = control.desiredY;
				}
				else if (IsSwitchToLookAroundRequested())
				{
					// used as interpolate towards DESIRED, so old = local yaw when needed
					oldAngleY = Mathf.LerpAngle(lastPosition.direction.y, oldAngleY, 0.3f);
				}

			// process targetting

            if (plh.GetCurrentWeapon() != (int)Weapon.NONE && plh.GetCurrentWeaponComponent().HasSpecialTargetting())
            {
                // A weapon with special targeting may supply its own angles; null falls back to
                // the camera angles, and no special targeting sends zeros.
                float[] specialTargettingData = plh.GetCurrentWeaponComponent().GetTargettingAngles();
                if (specialTargettingData == null)
                {
                    specialTargettingData = new float[]{control.actualX, control.actualY};
                }
                control.specialX = specialTargettingData[0];
                control.specialY = specialTargettingData[1];
            }
            else 
            {
                control.specialX = 0;
                control.specialY = 0;
            }

        }
        return control;
	}



	/**
	 * read advanced controls
	 */
	private HeliControl ReadAdvancedControls(HeliControl control, Vector3 desiredPoint, bool canListenControls)
	{
		// Damage overrides are written into the axes before the input check, so they apply even
		// when controls are blocked; each one also stops the player's input for that axis below.
		control.advanced = true;
		// read values from controls and proceeds them
		float critModTorque = 0;
		float critModCollective = 0;
		float critModCyclicLateral = 0;
		float critModCyclicForward = 0;
		float critModMove = 0;
		bool forceMinSpeed = false;
		bool noFlip = false;
		if (plh != null && plh.CriticalHits.Count > 0)
		{
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.HYDRAULICS))
			{
				noFlip = (Mathf.PerlinNoise(50f, 0.6f * Time.time) > 0.4f) ? true : false;
				forceMinSpeed = (Mathf.PerlinNoise(60f, 0.45f * Time.time) > 0.35f) ? true : false;
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.FUEL))
			{
				critModMove = 0.25f;
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.ROTOR))
			{
				critModCyclicForward = -1 + 2 * Mathf.PerlinNoise(20f, Time.time);
				critModCyclicLateral = -1 + 2 * Mathf.PerlinNoise(30f, Time.time / 2f);
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.ENGINE))
			{
				critModCollective = -1.5f * Mathf.PerlinNoise(0, Time.time);
			}
			if (plh.CriticalHits.Exists((m) => m.type == HelicopterModule.HelicopterModuleType.TAIL))
			{
				critModTorque = plh.RotorRotationDirection;
			}
		}

		control.desiredX = oldAngleX;
		control.desiredY = oldAngleY;

		if (critModTorque != 0) { control.torque = FloorToHundred(critModTorque); }
		if (critModCollective != 0) { control.collective = FloorToHundred(critModCollective); }
		if (critModCyclicForward != 0) { control.cyclicForward = FloorToHundred(critModCyclicForward); }
		if (critModCyclicLateral != 0) { control.cyclicLateral = FloorToHundred(critModCyclicLateral); }

		
		if(!canListenControls) {
			return control;
		}
		

		float maxMove = critModMove==0?1f:critModMove;
		

		// If a joystick map has "Collective Half", its value is remapped from 0..1 to -1..1 as
		// |v|*2-1. For example, 0.75 becomes 0.5, or -0.5 with invert. This is used when it is
		// non-zero or the full axis reads zero, so both at zero give -1.
		ActionElementMap eMap = playerInput.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, "Collective Half", false);
		float collectiveAxisValue = playerInput.GetAxis("Collective Axis");

		if(eMap != null) {
			float collectiveHalfAxisValue = playerInput.GetAxis("Collective Half");
			if(collectiveHalfAxisValue != 0 || collectiveAxisValue == 0) {
				float invertMultiplier = eMap.invert == true ? -1f : 1f;
				collectiveAxisValue = invertMultiplier * ((Mathf.Abs(collectiveHalfAxisValue) * 2f) - 1f);
			} else {}
		} else {}

		// Deadzone: collective within ±0.05 counts as zero.
		if(Mathf.Abs(collectiveAxisValue) <= 0.05f) {
			collectiveAxisValue = 0;
		}

		float precisionMod = 1f;
		if(playerInput.GetButton("Precision Mode") == true) {
			// Holding Precision Mode divides all four axes by the setting clamped to 1..10; a
			// setting of 4 scales input by 0.25.
			precisionMod = 1f / Mathf.Clamp(GameSettings.PrecisionModeValue, 1f, 10f);
		}

		ProcessLookAround();

		// controls are blocked while looking around in advanced mode, if the setting asks for it
		if (!IsLookingAround() || !GameSettings.AdvancedCameraLookAroundBlockControls)
		{
			float cyclicForward = 0;
			float cyclicLateral = 0;
			float collective = 0;
			float torque = 0;

			// Hydraulic noFlip blocks both cyclic axes and forceMinSpeed blocks torque. Blocked
			// axes keep the value from Clear or the damage override.
			if (critModCyclicForward == 0 && !noFlip)
			{
				cyclicForward = playerInput.GetAxis("Cyclic Forward");
				// Recoil is added after the clamp, with vertical/30 on forward and horizontal/15
				// on lateral and torque, so the sum can go past maxMove.
				control.cyclicForward = FloorToHundred(precisionMod*cyclicForward, maxMove) + recoilMoveVertical/30;
			}
			if (critModCyclicLateral == 0 && !noFlip)
			{
				cyclicLateral = playerInput.GetAxis("Cyclic Lateral");
				control.cyclicLateral = FloorToHundred(precisionMod * cyclicLateral, maxMove) + recoilMoveHorizontal/15;
			}
			if (critModCollective == 0)
			{
				collective = collectiveAxisValue;
				control.collective = FloorToHundred(precisionMod * collectiveAxisValue, maxMove);
			}
			if (critModTorque == 0 && !forceMinSpeed)
			{
				torque = playerInput.GetAxis("Torque Axis");
				control.torque = FloorToHundred(precisionMod * torque, maxMove) + recoilMoveHorizontal/15;
			}
		}


		// shoot
		bool canMouse = IngameHUD.Ref.CanListenMouse();
		if ( canMouse == true) {
			// simpleShooting flags
			bool mainShot = ProcessTimedFire( playerInput.GetButton("Fire Main Gun"), (int)Weapon.MAIN_GUN);
			bool rocketShot = ProcessTimedFire(playerInput.GetButton("Fire Rockets"), (int)Weapon.ROCKET);
			bool gunpodShot = ProcessTimedFire(playerInput.GetButton("Fire Gunpods"), (int)Weapon.GUNPOD);
			bool fire = playerInput.GetButton("Fire");
			if (mainShot || rocketShot || gunpodShot || fire) {
				List<byte> shots = new List<byte>();
				if (mainShot && plh.GetWeapons().ContainsKey((int)Weapon.MAIN_GUN) && plh.GetWeapons()[(int)Weapon.MAIN_GUN].CanShootNow) { shots.Add((byte)Weapon.MAIN_GUN); }
				if (rocketShot && plh.GetWeapons().ContainsKey((int)Weapon.ROCKET) && plh.GetWeapons()[(int)Weapon.ROCKET].CanShootNow) { shots.Add((byte)Weapon.ROCKET); }
				if (gunpodShot && plh.GetWeapons().ContainsKey((int)Weapon.GUNPOD) && plh.GetWeapons()[(int)Weapon.GUNPOD].CanShootNow) { shots.Add((byte)Weapon.GUNPOD); }
                if (fire)
                {
                    int curWeapon = plh.GetCurrentWeapon();
                    // send as normal fire event
                    if (curWeapon != (int)Weapon.NONE && plh.GetCurrentWeaponComponent().CanShootNow && !shots.Contains((byte)curWeapon))
                    {
						shots.Add((byte)curWeapon);
                    }
                }
				if (shots.Count > 0) { control.shots = shots.ToArray(); }
			}
		}

		//Camera
		if (defaultDirection != null) {
			// Unlike simple mode, the advanced camera applies no recoil or damage to the desired
			// angles; they follow the camera unless looking around or behind.
			Quaternion rot = Quaternion.LookRotation(desiredPoint - defaultDirection.position);

			float targetAngleX = rot.eulerAngles.x > 180 ? -(360 - rot.eulerAngles.x) : rot.eulerAngles.x;
			float targetAngleY = rot.eulerAngles.y;
			control.actualX = targetAngleX;
			control.actualY = targetAngleY;
						
			if (!IsLookingAround() && !Rewired.ReInput.players.GetPlayer(0).GetButton("Look Behind") )
			{
				if (canListenControls && Rewired.ReInput.players.GetPlayer(0).GetButtonUp("Look Behind"))
				{
					targetAngleX = control.desiredX;
					targetAngleY = control.desiredY;
				}
				control.desiredX = targetAngleX;
				control.desiredY = targetAngleY;
				if (Mathf.Abs(Mathf.DeltaAngle(targetAngleY, oldAngleY)) > 175)
				{
					Debug.Log("SUDDENLY 180F!! at " + Time.time + " is " + Mathf.DeltaAngle(targetAngleY, oldAngleY) + " distance = " + Vector3.Distance(desiredPoint, prevCA));
				}
				else
				{
					prevCA = desiredPoint;
				}

				oldAngleX = targetAngleX;
				oldAngleY = targetAngleY;
			}
		}

		// process targetting
		if (plh.GetCurrentWeapon() != (int)Weapon.NONE && plh.GetCurrentWeaponComponent().HasSpecialTargetting()) {
			float[] specialTargettingData = plh.GetCurrentWeaponComponent().GetTargettingAngles();
			if (specialTargettingData == null) {
				specialTargettingData = new float[]{control.actualX, control.actualY};
			}
			control.specialX = specialTargettingData[0];
			control.specialY = specialTargettingData[1];
		} else {
			control.specialX = 0;
			control.specialY = 0;
		}

		return control;
	}

	/// <summary>
	/// Toggle mode flips the state on each press, and a request is raised only on the press that
	/// turns it on. Hold mode raises a request on the press frame and mirrors the held button. Both
	/// modes keep the state between reads.
	/// </summary>
	private void ProcessLookAround() {
		if(GameSettings.LookAroundTogglable == true) {
			if(Rewired.ReInput.players.GetPlayer(0).GetButtonDown("Look Around") == true) {
				lookAroundState = !lookAroundState;
				lookAroundRequested = lookAroundState;
			} else {
				lookAroundRequested = false;
			}
		} else {
			if(Rewired.ReInput.players.GetPlayer(0).GetButtonDown("Look Around") == true) {
				lookAroundRequested = true;
			} else {
				lookAroundRequested = false;
			}
			lookAroundState = Rewired.ReInput.players.GetPlayer(0).GetButton("Look Around");
		}
	}

	private bool IsLookingAround() {
		return lookAroundState;
	}

	private bool IsSwitchToLookAroundRequested() {
		return lookAroundRequested;
	}

	/// <summary>
	/// Returns false when no instance has started.
	/// </summary>
	public static bool IsLookingAroundStatic()	{
		if(Instance != null) { return Instance.IsLookingAround(); }
		return false;
	}

	/// <summary>
	/// Rounds to two decimals, then clamps to ±minMax. Example: 0.876 with minMax 0.25 rounds to
	/// 0.88 and clamps to 0.25.
	/// </summary>
	private float FloorToHundred(float initial, float minMax = 1)
	{
		return Mathf.Clamp(((float)(System.Math.Round(initial, 2))), -minMax, minMax);
	}

	/// <summary>
	/// Maps -180..0 onto 180..360, for example -30 to 330; other values pass through.
	/// </summary>
	private float AngleTo360(float angle)
	{
		return angle < 0 ? 360 + angle : angle;
	}

	/// <summary>
	/// Maps values above 180 to negative, for example 270 to -90.
	/// </summary>
	private float AngleTo180(float angle)
	{
		return angle > 180 ? angle - 360 : angle;
	}

	/// <summary>
	/// Keeps desiredAngle within limit degrees of baseAngle on the shorter arc. Example: desired
	/// 100, base 80, limit 10: DeltaAngle gives -20, its size exceeds 10 and the sign is negative,
	/// so the result is 90.
	/// </summary>
	private float LimitAngle(float desiredAngle, float baseAngle, float limit)
	{
		float delta = Mathf.DeltaAngle(desiredAngle, baseAngle);
		if (Mathf.Abs(delta) > limit)
		{
			if (Mathf.Sign(delta) > 0)
				return baseAngle - limit;
			return baseAngle + limit;
		}
		return desiredAngle;
	}

}
