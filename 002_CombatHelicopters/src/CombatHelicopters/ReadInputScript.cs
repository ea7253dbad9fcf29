/*
 * Turns Rewired player input into a HeliControl each time ReadInput is called. It chooses between
 * a simple mode, which steers the helicopter toward an aim point, and an advanced mode, which
 * passes cyclic, collective and torque axes through. Update runs every frame to raycast along the
 * current gun direction, publish the aim point, hit layer and friendly-target flag to the static
 * CameraAim fields, and decay the recoil offsets that the read methods add to the aim angles or
 * axes. Both read paths overlay effects from the helicopter's critical hits and keep the last
 * committed heading in oldAngleX and oldAngleY so it holds while looking around. They also share
 * ProcessTimedFire's per-weapon hold timers for shot requests.
 */
namespace CombatHelicopters
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Photon;
    using CombatHelicopters.Common;
    using Rewired;
    using CombatHelicopters.Client;
    using CombatHelicopters.HUD.Game;

    public class ReadInputScript : MonoBehaviour
    {
        /// <summary>
        /// Component on the same GameObject that supplies gun direction, weapons, team and critical
        /// hits.
        /// </summary>
        private PhotonLocalHelicopter plh;
        /// <summary>
        /// Child transform found in Start. It is the origin for aim raycasts and aim angles, and
        /// stands in when the gun reports a zero direction or position.
        /// </summary>
        private Transform defaultDirection;
        private Vector3 defaultDirectionOffset;

        private Rewired.Player playerInput;

        /// <summary>
        /// Set in Start, so it refers to the most recently started instance; IsLookingAroundStatic
        /// reads it.
        /// </summary>
        public static ReadInputScript Instance;

        /// <summary>
        /// Recoil offsets in the units of the weapon's GetShootingRecoil values. They are set
        /// directly while a weapon reports recoil and eased back toward zero in Update otherwise.
        /// </summary>
        private float recoilMoveHorizontal;
        private float recoilMoveVertical;

        /// <summary>
        /// Last aim point accepted without a yaw jump above 175 degrees; it is used only in the
        /// debug message.
        /// </summary>
        private Vector3 prevCA;

        /// <summary>
        /// Last committed desired pitch and yaw. They are reused as the target whenever the
        /// player's aim is not applied on a read, so the helicopter holds its heading.
        /// </summary>
        private float oldAngleX;
        private float oldAngleY;

        /// <summary>
        /// Weapon ids whose fire requests stay alive for minimumFireTime seconds after the button
        /// is released, tracked in firePressedTill.
        /// </summary>
        private int[] timedWeapons = new int[] { 1, 2, 3, 7 };
        private float minimumFireTime = 0.1f;
        /// <summary>
        /// For each weapon id, the Time.time until which that timed weapon still counts as firing.
        /// </summary>
        private Dictionary<int, float> firePressedTill = new Dictionary<int, float>();

        /// <summary>
        /// lookAroundRequested is true only on the read where look-around was switched on;
        /// lookAroundState is whether look-around is active now.
        /// </summary>
        private bool lookAroundRequested;
        private bool lookAroundState = false;

        /// <summary>
        /// Resolves the references that Update and the read methods depend on. Until this runs,
        /// ReadSimpleControls returns the cleared control unchanged because playerInput is still
        /// null.
        /// </summary>
        void Start()
        {
            plh = gameObject.GetComponent<PhotonLocalHelicopter>();

            Instance = this;

            // The helicopter hierarchy must contain Body, whose first child holds a
            // DefaultDirection child; otherwise this chain of lookups fails.
            defaultDirection = transform.Find("Body").GetChild(0).Find("DefaultDirection");
            defaultDirectionOffset = defaultDirection.position - transform.position;

            // Rewired player 0 supplies every axis and button read in this class.
            playerInput = ReInput.players.GetPlayer(0);
        }

        /// <summary>
        /// Registered in Awake, which runs before Start; these handlers only log controller
        /// changes.
        /// </summary>
        void Awake()
        {
            ReInput.ControllerConnectedEvent += OnControllerConnected;
            ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
            ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;
        }

        void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            Debug.Log("A controller was connected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
        }

        void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
        {
            Debug.Log("A controller was disconnected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);

        }

        void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
        {
            Debug.Log("A controller is being disconnected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
        }

        private void GetRewiredInput()
        {
            Debug.Log("Cyclic Forward = '" + GetRewiredAxis("Cyclic Forward") + "' Cyclic Lateral = '" + GetRewiredAxis("Cyclic Lateral") + "' Collective = '" + GetRewiredAxis("Collective Axis") + "' Torque = '" + GetRewiredAxis("Torque Axis"));
        }

        private float GetRewiredAxis(string axisName)
        {
            return playerInput.GetAxis(axisName);
        }

        void Update()
        {
            // Runs every frame: works out where the gun points, publishes the result through
            // CameraAim, and decays recoil.
            Vector3 actualCameraAim = Vector3.zero;
            Vector3 gunDir = plh.GetCurrentGunDirectionVector();
            Vector3 gunPos = plh.GetCurrentGunPosition();
            // A zero vector from the helicopter is treated as no gun, so the DefaultDirection
            // transform stands in for direction and position.
            if (gunDir == Vector3.zero) gunDir = defaultDirection.forward;
            if (gunPos == Vector3.zero) gunPos = defaultDirection.position;

            float recoilMoveVerticalTemp = 0f;
            float recoilMoveHorizontalTemp = 0f;
            if (plh.GetCurrentWeaponComponent() != null)
            {
                // Index 0 is the vertical recoil and index 1 the horizontal recoil.
                float[] recoil = plh.GetCurrentWeaponComponent().GetShootingRecoil();
                recoilMoveVerticalTemp = recoil[0];
                recoilMoveHorizontalTemp = recoil[1];
            }

            // Fresh recoil replaces the offset; otherwise the offset moves toward zero by at least
            // 10 units per second, and faster when it is large. Example: an offset of 20 at
            // deltaTime 0.02 moves by max(0.4, 0.2) = 0.4 to 19.6. For a negative offset the first
            // term is negative, so it returns at the 10-per-second rate.
            if (recoilMoveHorizontalTemp != 0f) recoilMoveHorizontal = recoilMoveHorizontalTemp;
            else recoilMoveHorizontal = Mathf.MoveTowards(recoilMoveHorizontal, 0f, Mathf.Max(recoilMoveHorizontal * Time.deltaTime, 10f * Time.deltaTime));

            if (recoilMoveVerticalTemp != 0f) recoilMoveVertical = recoilMoveVerticalTemp;
            else recoilMoveVertical = Mathf.MoveTowards(recoilMoveVertical, 0f, Mathf.Max(recoilMoveVertical * Time.deltaTime, 10f * Time.deltaTime));

            RaycastHit hit;
            // The ray starts two units ahead of DefaultDirection along the gun direction, so
            // colliders closer to the origin than that are not hit.
            Ray ray = new Ray(defaultDirection.position + 2 * gunDir, gunDir);
            bool friendlyBody = false;
            int layer = 0;
            // This cast only sees ground layers and gives the aim point and its layer. With no
            // hit, the aim sits at the full check distance along the ray.
            if (Physics.Raycast(ray, out hit, CameraAim.CheckLayerDistance, Helper.GroundLayers))
            {
                layer = hit.collider.gameObject.layer;
                actualCameraAim = hit.point;
            }
            else
            {
                actualCameraAim = ray.GetPoint(CameraAim.CheckLayerDistance);
            }
            // This cast has no layer mask, so anything in front can set the friendly flag when its
            // rigidbody belongs to a helicopter on the player's team.
            if (Physics.Raycast(ray, out hit, CameraAim.CheckLayerDistance) && hit.collider.attachedRigidbody != null && CombatHelicopters.Common.HelicopterLoader.GetHelicopterTeam(hit.collider.attachedRigidbody.transform) == plh.GetTeam())
            {
                friendlyBody = true;
            }
            CameraAim.FriendlyBody = friendlyBody;

            // Weapon 5's component is cast to HeatSeekerController. While it has a target, the aim
            // point is the target's position moved one unit down along the target's own up axis.
            if (plh.GetCurrentWeapon() == 5)
            {
                Transform target = ((HeatSeekerController)plh.GetCurrentWeaponComponent()).GetCurrentTarget();
                if (target != null)
                {
                    CameraAim.ActualAim = target.position - target.up * 1f;
                }
                else
                {
                    CameraAim.ActualAim = actualCameraAim;
                }
            }
            else
            {
                CameraAim.ActualAim = actualCameraAim;
            }
            // ActualLayer stays 0 when the ground cast missed.
            CameraAim.ActualLayer = layer;
        }

        public HeliControl ReadInput(HeliPosition lastPosition, Vector3 desiredPoint)
        {
            // Convenience overload that fills a new HeliControl.
            return ReadInput(lastPosition, new HeliControl(), desiredPoint);
        }

        public HeliControl ReadInput(HeliPosition lastPosition, HeliControl control, Vector3 desiredPoint)
        {
            // Clear runs first, so a caller that reuses one HeliControl gets fresh state on every
            // read.
            control.Clear();
            // When the HUD blocks controls, both modes still apply damage effects and the held
            // heading, but they skip player steering.
            bool canListenControls = IngameHUD.Ref.CanListenControls();

            if (GameSettings.IsAdvancedControl)
                return ReadAdvancedControls(control, desiredPoint, canListenControls);

            return ReadSimpleControls(lastPosition, control, desiredPoint, canListenControls);
        }

        /// <summary>
        /// Returns whether weaponId counts as firing. While the button is held, it extends the hold
        /// to minimumFireTime past now; after release, it keeps returning true until that time
        /// passes. Example: last held at t=4.98, so firing continues through t=5.08.
        /// </summary>
        private bool ProcessTimedFire(bool firing, int weaponId)
        {
            if (firing)
            {
                if (!firePressedTill.ContainsKey(weaponId)) firePressedTill.Add(weaponId, Time.time);
                firePressedTill[weaponId] = Time.time + minimumFireTime;
                return true;
            }
            else if (firePressedTill.ContainsKey(weaponId) && firePressedTill[weaponId] >= Time.time)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Simple mode turns axes into direction flags, with magnitudes rounded to hundredths and
        /// clamped to ±powerRateVar, and steers the heading toward desiredPoint.
        /// </summary>
        private HeliControl ReadSimpleControls(HeliPosition lastPosition, HeliControl control, Vector3 desiredPoint, bool canListenControls)
        {
            if (playerInput == null) return control;

            control.advanced = false;

            float desiredTorque = 0;
            float desiredClimb = 0;
            float desiredStrafe = 0;
            float desiredAngle = 0;

            float angleRange = 0;
            float powerRate = 0;
            bool jitter = false;
            bool torqueJitter = false;

            // Critical hits disturb or override input. HYDRAULICS randomly stops the aim from
            // being applied to pitch (jitter) and yaw (torqueJitter). FUEL limits yaw change and
            // caps magnitudes at 0.25. ROTOR forces a pitch of roughly 10 to 35 and adds a strafe
            // drift of roughly -2 to 2. ENGINE adds a downward climb of up to about 1.5. TAIL sets
            // yaw to the current heading minus RotorRotationDirection times 30 to 60 degrees.
            if (plh != null && plh.CriticalHits.Count > 0)
            {
                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.HYDRAULICS))
                {
                    // PerlinNoise with a fixed first coordinate and a time-driven second one
                    // varies smoothly, so these flags switch on and off in stretches rather than
                    // from frame to frame.
                    jitter = Mathf.PerlinNoise(50f, 0.6f * Time.time) > 0.4f;
                    torqueJitter = Mathf.PerlinNoise(60f, 0.45f * Time.time) > 0.35f;
                }
                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.FUEL))
                {
                    angleRange = 5 + 7 * Mathf.PerlinNoise(40f, Time.time);
                    powerRate = 0.25f;
                }

                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.ROTOR))
                {
                    desiredAngle = 10 + 25 * Mathf.PerlinNoise(20f, Time.time);
                    desiredStrafe = -2 + 4 * Mathf.PerlinNoise(30f, Time.time / 2f);
                }

                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.ENGINE))
                {
                    desiredClimb = -1.5f * Mathf.PerlinNoise(0, Time.time);
                }

                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.TAIL))
                {
                    desiredTorque = lastPosition.direction.y - plh.RotorRotationDirection * (30f + 30 * Mathf.PerlinNoise(5f, Time.time));
                }
            }

            // A powerRate of 0 means no fuel damage and gives a full ±1 range; FUEL damage narrows
            // it to ±0.25. Example: a Move axis of 0.876 rounds to 0.88 and is then clamped to
            // 0.25.
            float powerRateVar = (powerRate == 0 ? 1 : powerRate);

            float readAxisResult = 0;
            float moveReadAxisResult = 0;

            // Move and Climb are read only when the HUD allows it. The engine offset is added
            // regardless, so a damaged helicopter still sinks while controls are blocked.
            if (canListenControls)
            {
                readAxisResult = playerInput.GetAxis("Climb");
                moveReadAxisResult = playerInput.GetAxis("Move");

                if (moveReadAxisResult > 0)
                {
                    control.forward = true;
                    control.simpleMove = moveReadAxisResult > 0 ? FloorToHundred(moveReadAxisResult, powerRateVar) : powerRateVar;
                }
                if (moveReadAxisResult < 0)
                {
                    control.backward = true;
                    control.simpleMove = moveReadAxisResult < 0 ? FloorToHundred(moveReadAxisResult, powerRateVar) : -powerRateVar;
                }
            }
            readAxisResult = readAxisResult + desiredClimb;
            if (readAxisResult > 0)
            {
                control.up = true;
                control.simpleClimb = readAxisResult > 0 ? FloorToHundred(readAxisResult, powerRateVar) : powerRateVar;
            }
            if (readAxisResult < 0)
            {
                control.down = true;
                control.simpleClimb = readAxisResult < 0 ? FloorToHundred(readAxisResult, powerRateVar) : -powerRateVar;
            }

            float strafeReadAxisResult = 0;
            // Strafe follows the same pattern, so rotor drift applies even without input; a
            // negative value means left.
            if (canListenControls)
            {
                strafeReadAxisResult = playerInput.GetAxis("Strafe");
            }
            strafeReadAxisResult = strafeReadAxisResult + desiredStrafe;
            if (strafeReadAxisResult < 0)
            {
                control.left = true;
                control.simpleStrafe = strafeReadAxisResult < 0 ? FloorToHundred(strafeReadAxisResult, powerRateVar) : -powerRateVar;
            }
            if (strafeReadAxisResult > 0)
            {
                control.right = true;
                control.simpleStrafe = strafeReadAxisResult > 0 ? FloorToHundred(strafeReadAxisResult, powerRateVar) : powerRateVar;
            }

            // Firing requires the HUD to accept the mouse as well as the Fire button being held.
            bool isFiring = IngameHUD.Ref.CanListenMouse() && playerInput.GetButton("Fire");

            // Send shots
            List<byte> shots = new List<byte>(1);

            // The selected weapon is added only when its component reports CanShootNow; id 0 is
            // skipped without touching the component.
            int currentWeapon = plh.GetCurrentWeapon();
            if (isFiring && currentWeapon != 0 && plh.GetCurrentWeaponComponent().CanShootNow)
                shots.Add((byte) currentWeapon);

            // Timed weapons are checked every frame, even when not selected, so a held-over timer
            // can still send a shot after release, if weaponId's own weapon can shoot.
            foreach (int weaponId in timedWeapons)
            {
                bool state = ProcessTimedFire(currentWeapon == weaponId && isFiring, weaponId);
                // The Contains check keeps a timed weapon that was already added as the selected
                // weapon from appearing twice.
                if (state && plh.GetWeapons().ContainsKey(weaponId) && plh.GetWeapons()[weaponId].CanShootNow && !shots.Contains((byte)weaponId))
                    shots.Add((byte)weaponId);
            }

            // control.shots is assigned only when at least one shot is requested.
            if (shots.Count > 0)
            {
                control.shots = shots.ToArray();
            }

            // These defaults hold the last heading or the forced damage values. They stand when
            // controls are blocked, while looking around, or while hydraulics jitter suppresses
            // the aim.
            if (desiredAngle != 0)
            {
                control.desiredX = desiredAngle;
            }
            else
            {
                control.desiredX = oldAngleX;
            }

            if (desiredTorque != 0)
            {
                control.desiredY = desiredTorque;
            }
            else
            {
                control.desiredY = oldAngleY;
            }

            if (!canListenControls)
                return control;

            if (defaultDirection != null)
            {
                // Aim angles run from DefaultDirection to desiredPoint. A Euler pitch above 180 is
                // mapped to negative, so 350 becomes -10, and then the recoil offsets are added.
                Quaternion lookRot = Quaternion.LookRotation(desiredPoint - defaultDirection.position);

                float angleX = (lookRot.eulerAngles.x > 180 ? -(360 - lookRot.eulerAngles.x) : lookRot.eulerAngles.x) + recoilMoveVertical;
                float angleY = lookRot.eulerAngles.y + recoilMoveHorizontal;
                control.actualX = angleX;
                control.actualY = angleY;

                // Must run before IsLookingAround so that the state reflects this read's button
                // presses.
                ProcessLookAround();

                // Player aim is committed only when neither look-around nor Look Behind is active,
                // so the view can turn without turning the helicopter.
                if (!IsLookingAround() && !playerInput.GetButton("Look Behind"))
                {
                    // On the read where Look Behind is released, the angles are replaced by the
                    // held values. The helicopter then keeps its heading instead of snapping
                    // toward that read's aim point.
                    if (canListenControls && playerInput.GetButtonUp("Look Behind"))
                    {
                        angleX = control.desiredX;
                        angleY = control.desiredY;
                    }

                    if (!jitter)
                    {
                        if (desiredAngle != 0)
                        {
                            control.desiredX = desiredAngle;
                        }
                        else
                        {
                            control.desiredX = angleX;
                        }
                    }

                    if(!torqueJitter)
                    {
                        if (desiredTorque != 0)
                        {
                            control.desiredY = desiredTorque;
                        }
                        else if (angleRange != 0)
                        {
                            // With FUEL damage, yaw may not move more than angleRange degrees from
                            // the current heading; see LimitAngle.
                            control.desiredY = LimitAngle(angleY, lastPosition.direction.y, angleRange);
                        }
                        else
                        {
                            control.desiredY = angleY;
                        }
                    }

                    // A yaw change above 175 degrees between reads is only logged. prevCA is not
                    // updated on such a read, so the logged distance is measured from the last aim
                    // point without a jump.
                    if (Mathf.Abs(Mathf.DeltaAngle(angleY, oldAngleY)) > 175f)
                    {
                        Debug.Log("SUDDENLY 180F!! at " + Time.time + " is " + Mathf.DeltaAngle(angleY, oldAngleY) + " distance = " + Vector3.Distance(desiredPoint, prevCA));
                    }
                    else
                    {
                        prevCA = desiredPoint;
                    }
                    // The committed values, including damage overrides, become the held heading
                    // for later reads.
                    oldAngleX = control.desiredX;
                    oldAngleY = control.desiredY;
                }
                else if (IsSwitchToLookAroundRequested())
                {
                    // On the read where look-around turns on, the held yaw is pulled 70 percent of
                    // the way to the current heading. Example: LerpAngle(current 0, old 100, 0.3)
                    // gives 30.
                    oldAngleY = Mathf.LerpAngle(lastPosition.direction.y, oldAngleY, 0.3f);
                }

                // Weapons with special targeting supply their own angles; a null result falls back
                // to the aim angles.
                if (plh.GetCurrentWeapon() != 0 && plh.GetCurrentWeaponComponent().HasSpecialTargetting())
                {
                    float[] targettingAngles = plh.GetCurrentWeaponComponent().GetTargettingAngles();
                    if (targettingAngles == null)
                    {
                        targettingAngles = new float[] { control.actualX, control.actualY };
                    }
                    control.specialX = targettingAngles[0];
                    control.specialY = targettingAngles[1];
                }
                else
                {
                    control.specialX = 0;
                    control.specialY = 0;
                }
            }
            return control;
        }

        /// <summary>
        /// Advanced mode passes cyclic, collective and torque axes through with damage overrides.
        /// It adds separate fire buttons for weapons 1 to 3 and tracks the heading without recoil.
        /// </summary>
        private HeliControl ReadAdvancedControls(HeliControl control, Vector3 desiredPoint, bool canListenControls)
        {
            control.advanced = true;
            
            float desiredTorque = 0;
            float desiredCollective = 0;
            float desiredCyclicForward = 0;
            float desiredCyclicLateral = 0;
            float powerRate = 0;
            bool jitter = false;
            bool torqueJitter = false;

            // These are the same critical-hit checks as simple mode, with different effects. FUEL
            // only caps magnitudes, ROTOR drives both cyclic axes with noise in roughly -1 to 1,
            // ENGINE pulls the collective down, and TAIL sets torque to RotorRotationDirection.
            if (plh != null && plh.CriticalHits.Count > 0)
            {
                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.HYDRAULICS))
                {
                    jitter = Mathf.PerlinNoise(50f, 0.6f * Time.time) > 0.4f;
                    torqueJitter = Mathf.PerlinNoise(60f, 0.45f * Time.time) > 0.35f;
                }

                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.FUEL))
                {
                    powerRate = 0.25f;
                }

                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.ROTOR))
                {
                    desiredCyclicForward = -1f + 2f * Mathf.PerlinNoise(20f, Time.time);
                    desiredCyclicLateral = -1f + 2f * Mathf.PerlinNoise(30f, Time.time / 2f);
                }

                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.ENGINE))
                {
                    desiredCollective = -1.5f * Mathf.PerlinNoise(0, Time.time);
                }

                if (plh.CriticalHits.Exists(m => m.type == HelicopterModule.HelicopterModuleType.TAIL))
                {
                    desiredTorque = plh.RotorRotationDirection;
                }
            }

            // Held angles are set first, so a blocked or look-around read keeps the last heading.
            control.desiredX = oldAngleX;
            control.desiredY = oldAngleY;

            // Critical parts stuff here
            if (desiredTorque != 0)
            {
                // Damage values are written before the canListenControls check, so they apply even
                // when the HUD blocks controls; each is clamped to ±1.
                control.torque = FloorToHundred(desiredTorque, 1);
            }

            if (desiredCollective != 0)
            {
                control.collective = FloorToHundred(desiredCollective, 1);
            }

            if (desiredCyclicForward != 0)
            {
                control.cyclicForward = FloorToHundred(desiredCyclicForward, 1);
            }

            if (desiredCyclicLateral != 0)
            {
                control.cyclicLateral = FloorToHundred(desiredCyclicLateral, 1);
            }


            if (!canListenControls)
                return control;

            float powerRateVar = (powerRate == 0 ? 1 : powerRate);

            // If a joystick binds Collective Half, that half-axis overrides the full collective
            // when it is non-zero or when the full axis reads zero. It maps 0..1 onto -1..1
            // through |v|*2-1, so 0.75 gives 0.5 and 0 gives -1, negated when the binding is
            // inverted.
            ActionElementMap collectiveHalf = playerInput.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, "Collective Half", false);
            float collective = playerInput.GetAxis("Collective Axis");
            if (collectiveHalf != null)
            {
                float vHalf = playerInput.GetAxis("Collective Half");
                if (vHalf != 0 || collective == 0) collective = (collectiveHalf.invert ? -1 : 1) * (Mathf.Abs(vHalf) * 2 - 1);
            }
            // Dead zone: readings within ±0.05 become 0.
            if (Mathf.Abs(collective) <= 0.05f) collective = 0;
            float modifier = 1;

            // Precision mode divides every axis by the setting clamped to 1..10; a setting of 4
            // scales input by 0.25.
            if (playerInput.GetButton("Precision Mode")) modifier = 1 / Mathf.Clamp(GameSettings.PrecisionModeValue, 1f, 10f);

            ProcessLookAround();

            // With the blocking setting off, the sticks still fly the helicopter during
            // look-around.
            if (!IsLookingAround() || !GameSettings.AdvancedCameraLookAroundBlockControls)
            {
                float cyclicForward = 0;
                float cyclicLateral = 0;
                float torque = 0;

                // An axis is read only when damage is not driving it, and both cyclic axes are
                // skipped during hydraulics jitter. In those cases the control keeps whatever it
                // already holds for them.
                if (desiredCyclicForward == 0 && !jitter)
                {
                    cyclicForward = playerInput.GetAxis("Cyclic Forward");
                    // Recoil is added after the clamp, vertical divided by 30 and horizontal by
                    // 15, so the sum can leave the ±powerRateVar range.
                    control.cyclicForward = FloorToHundred((modifier * cyclicForward), powerRateVar) + recoilMoveVertical / 30;
                }

                if (desiredCyclicLateral == 0 && !jitter)
                {
                    cyclicLateral = playerInput.GetAxis("Cyclic Lateral");
                    control.cyclicLateral = FloorToHundred((modifier * cyclicLateral), powerRateVar) + recoilMoveHorizontal / 15;
                }

                if (desiredCollective == 0)
                {
                    control.collective = FloorToHundred((modifier * collective), powerRateVar);
                }
                if (desiredTorque == 0 && !torqueJitter)
                {
                    torque = playerInput.GetAxis("Torque Axis");
                    control.torque = FloorToHundred((modifier * torque), powerRateVar) + recoilMoveHorizontal / 15;
                }
            }

            // Weapons control
            if (IngameHUD.Ref.CanListenMouse())
            {
                // Weapons 1, 2 and 3 each have their own button with the hold timer; Fire triggers
                // the selected weapon without one.
                bool isFiring1 = ProcessTimedFire(playerInput.GetButton("Fire Main Gun"), 1);
                bool isFiring2 = ProcessTimedFire(playerInput.GetButton("Fire Rockets"), 2);
                bool isFiring3 = ProcessTimedFire(playerInput.GetButton("Fire Gunpods"), 3);
                bool isFiring4 = playerInput.GetButton("Fire");

                // Send shots
                if (isFiring1 || isFiring2 || isFiring3 || isFiring4)
                {
                    List<byte> shots = new List<byte>();
                    if (isFiring1 && plh.GetWeapons().ContainsKey(1) && plh.GetWeapons()[1].CanShootNow)
                        shots.Add((byte)1);
                    if (isFiring2 && plh.GetWeapons().ContainsKey(2) && plh.GetWeapons()[2].CanShootNow)
                        shots.Add((byte)2);
                    if (isFiring3 && plh.GetWeapons().ContainsKey(3) && plh.GetWeapons()[3].CanShootNow)
                        shots.Add((byte)3);
                    if (isFiring4)
                    {
                        int currentWeapon = plh.GetCurrentWeapon();
                        // The selected weapon is skipped if its dedicated button already added it.
                        if (currentWeapon != 0 && plh.GetCurrentWeaponComponent().CanShootNow && !shots.Contains((byte) currentWeapon))
                            shots.Add((byte)currentWeapon);
                    }

                    if (shots.Count > 0)
                    {
                        control.shots = shots.ToArray();
                    }
                }
            }

            if (defaultDirection != null)
            {
                Quaternion lookRot = Quaternion.LookRotation(desiredPoint - defaultDirection.position);

                // Unlike simple mode, no recoil is added, so the held heading follows the aim
                // point directly.
                float angleX = lookRot.eulerAngles.x > 180 ? -(360 - lookRot.eulerAngles.x) : lookRot.eulerAngles.x;
                float angleY = lookRot.eulerAngles.y;
                control.actualX = angleX;
                control.actualY = angleY;

                if (!IsLookingAround() && !playerInput.GetButton("Look Behind"))
                {
                    // As in simple mode, the held angles replace the aim on the read where Look
                    // Behind is released.
                    if (canListenControls && playerInput.GetButtonUp("Look Behind"))
                    {
                        angleX = control.desiredX;
                        angleY = control.desiredY;
                    }

                    control.desiredX = angleX;
                    control.desiredY = angleY;

                    if (Mathf.Abs(Mathf.DeltaAngle(angleY, oldAngleY)) > 175f)
                    {
                        Debug.Log("SUDDENLY 180F!! at " + Time.time + " is " + Mathf.DeltaAngle(angleY, oldAngleY) + " distance = " + Vector3.Distance(desiredPoint, prevCA));
                    }
                    else
                    {
                        prevCA = desiredPoint;
                    }
                    oldAngleX = angleX;
                    oldAngleY = angleY;
                }
            }

            // This sits outside the DefaultDirection check, so it still runs when that transform
            // is missing.
            if (plh.GetCurrentWeapon() != 0 && plh.GetCurrentWeaponComponent().HasSpecialTargetting())
            {
                float[] targettingAngles = plh.GetCurrentWeaponComponent().GetTargettingAngles();
                if (targettingAngles == null)
                {
                    targettingAngles = new float[] { control.actualX, control.actualY };
                }
                control.specialX = targettingAngles[0];
                control.specialY = targettingAngles[1];
            }
            else
            {
                control.specialX = 0;
                control.specialY = 0;
            }

            return control;
        }

        /// <summary>
        /// Updates look-around state from the Look Around button; both read paths call it once per
        /// read before IsLookingAround. In toggle mode, each press flips the state and requests a
        /// switch only when turning on. Otherwise the state follows the held button, and a switch
        /// is requested on the press read.
        /// </summary>
        private void ProcessLookAround()
        {
            if (GameSettings.LookAroundTogglable)
            {
                if (playerInput.GetButtonDown("Look Around"))
                {
                    lookAroundState = !lookAroundState;
                    lookAroundRequested = lookAroundState;
                }
                else
                {
                    lookAroundRequested = false;
                }
            } else
            {
                if (playerInput.GetButtonDown("Look Around"))
                {
                    lookAroundRequested = true;
                }
                else
                {
                    lookAroundRequested = false;
                }

                lookAroundState = playerInput.GetButton("Look Around");
            }
        }

        private bool IsLookingAround()
        {
            return lookAroundState;
        }

        private bool IsSwitchToLookAroundRequested()
        {
            return lookAroundRequested;
        }

        public static bool IsLookingAroundStatic()
        {
            // False until an instance has started.
            return Instance != null && Instance.IsLookingAround();
        }

        /// <summary>
        /// Rounds to two decimals, then clamps to ±minMax; Math.Round on a double rounds halves to
        /// even by default. Example: -0.4567 with minMax 0.25 gives -0.46, clamped to -0.25.
        /// </summary>
        private float FloorToHundred(float initial, float minMax = 1)
        {
            return Mathf.Clamp((float)Math.Round(initial, 2), -minMax, minMax);
        }

        /// <summary>
        /// Maps a negative angle into 0..360 by adding 360, so -30 becomes 330. Only one turn is
        /// added, so -400 gives -40.
        /// </summary>
        private float AngleTo360(float angle)
        {
            if (angle < 0)
            {
                return 360.0f + angle;
            }
            return angle;
        }

        /// <summary>
        /// Angles above 180 lose 360, so 350 becomes -10.
        /// </summary>
        private float AngleTo180(float angle)
        {
            if (angle > 180)
            {
                return angle - 360.0f;
            }
            return angle;

        }

        /// <summary>
        /// Keeps desiredAngle within limit degrees of baseAngle along the shortest arc. Example:
        /// desired 100, base 80, limit 10: DeltaAngle gives -20, which is beyond the limit and
        /// negative, so the result is 90.
        /// </summary>
        private float LimitAngle(float desiredAngle, float baseAngle, float limit)
        {
            float deltaAngle = Mathf.DeltaAngle(desiredAngle, baseAngle);
            if (Mathf.Abs(deltaAngle) > limit)
            {
                if (Mathf.Sign(deltaAngle) > 0)
                {
                    return baseAngle - limit;
                }
                return baseAngle + limit;
            }
            return desiredAngle;
        }
    }
}
