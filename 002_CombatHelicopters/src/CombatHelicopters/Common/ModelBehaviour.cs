/*
 * Drives one helicopter's transform each frame from the flight state held in a HeliData. Update
 * re-evaluates the position model with the latest control, rotates and moves the body, then writes
 * the transform back into the data, so speed, height and heading stay in step with what is drawn.
 * Network input arrives through ReceiveControl and ReceiveServerPosition. Server positions are
 * either queued into an interpolator or turned into a predicted correction that
 * GetPositionSmoothing feeds in over about a second. Landing hands the body to Rigidbody physics
 * until held climb input or a server flag triggers takeoff, and PrepareServer, PrepareClient or
 * PreparePhoton must run before the first Update because Update reads _helicopter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Experimental.Interpolation;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace CombatHelicopters.Common
{
    public class ModelBehaviour : HelicopterMath
    {
        /// <summary>
        /// Static hook that defaults to an empty delegate, so it can be invoked without a null
        /// check; nothing in this class raises it.
        /// </summary>
        public static Action<HeliData, EnhancedFlightPerformance> OnDebugDataUpdate = delegate { };

        /// <summary>
        /// Set in Start by a non-remote instance; a later non-remote instance overwrites it.
        /// </summary>
        private static ModelBehaviour _local;
        private Transform _body;
        private Rigidbody _rigidbody;
        [FormerlySerializedAs("perf")]
        public EnhancedNewFlightPerf Perf;
        private bool _remote;
        private EnhancedNationTeam _team;
        private HeliData _helicopter;
        private float _helicopterHeight;
        /// <summary>
        /// Latency in milliseconds supplied with each control message. Update stretches its time
        /// step by it, and the legacy path projects server positions forward by it.
        /// </summary>
        private float _combinedMessageDelayInMs;
        /// <summary>
        /// Control last passed to ReEvaluate; it stays null until the first non-landed Update, so
        /// GetLastControl falls back to the raw received control.
        /// </summary>
        private HeliControl _processedControl;
        /// <summary>
        /// The first field holds the latest predicted server position; the second, with
        /// _lastServerPositionTime, holds the raw previous sample that the legacy path uses for its
        /// speed estimate.
        /// </summary>
        private Vector3 _interpolatedServerPosition, _lastServerPosition;
        private float _lastServerPositionTime;

        /// <summary>
        /// Toggled on each accepted prediction, so consecutive debug lines alternate between yellow
        /// and green.
        /// </summary>
        [FormerlySerializedAs("blue")]
        public bool Blue;

        private readonly List<MakeShot> _shots = new List<MakeShot>();
        private HeliObjectInterpolator _heliInterpolator;
        /// <summary>
        /// Written by the interpolator callbacks and copied to _ziemniaki in Update.
        /// </summary>
        private Vector3 _finalPositionInterpolated;
        private float _expectedPositionFrequency = 0.1f;
        private Transform _battleBottle;
        private CameraController _newCamera;
        /// <summary>
        /// _positionDelta is the full gap between the predicted server position and the local one;
        /// _compensatedDelta is how much of it has been applied so far.
        /// </summary>
        private Vector3 _positionDelta = Vector3.zero, _compensatedDelta = Vector3.zero;
        /// <summary>
        /// Time before which LandingStarted is ignored; TakingOff sets it one takeoff period ahead,
        /// so the helicopter cannot re-land at once.
        /// </summary>
        private float _relandingTimeout;

        /// <summary>
        /// Transforms snapped to this helicopter's position at the end of each Update.
        /// </summary>
        private readonly List<Transform> _together = new List<Transform>();

        /// <summary>
        /// Forward speed at or above _forwardLandingForced blocks landing, forward speed below
        /// _forwardLandingFree allows landing on descent alone, and strafe speed must stay under
        /// _strafeLandingMax. ReceiveLandingCoeffs overwrites all of these.
        /// </summary>
        private float _forwardLandingForced = 35, _forwardLandingFree = 20, _strafeLandingMax = 14;
        /// <summary>
        /// Scale the speeds captured at touchdown into the slide forces and the spin torque that
        /// LandingStarted applies.
        /// </summary>
        private float _forwardSlideCoef = 25, _strafeSlideCoef = 25, _yawSlideCoeff = 0.25f;

        /// <summary>
        /// Seconds of held climb input needed to take off, and also the re-landing lockout after a
        /// takeoff.
        /// </summary>
        private const float StartTakeoffTime = 1f;

        /// <summary>
        /// Fetches the Rigidbody lazily, so calls that arrive before Start, such as a landing flag
        /// from the server, still find it.
        /// </summary>
        private Rigidbody Rigidbody
        {
            get
            {
                if (_rigidbody == null)
                {
                    _rigidbody = this.GetComponent<Rigidbody>();
                }

                return _rigidbody;
            }
            set => _rigidbody = value;
        }

        /// <summary>
        /// Seconds the climb input has been held while landed; it resets to zero as soon as the
        /// input is released.
        /// </summary>
        private float _landingBar;
        private bool _dead;

        /// <summary>
        /// Finds the child named Body that RotateHelicopter tilts, announces startup to this object
        /// and its children, and starts the altimeter at fifteen readings a second. PrepareRemote
        /// must already have run for the remote message and the _local choice to reflect it.
        /// </summary>
        private void Start()
        {
            _body = transform.Find("Body");
            Rigidbody = GetComponent<Rigidbody>();
            BroadcastMessage("ModelBehaviourStartedWithOwner", gameObject, SendMessageOptions.DontRequireReceiver);
            BroadcastMessage("ModelBehaviourStarted", SendMessageOptions.DontRequireReceiver);
            if (_remote)
            {
                BroadcastMessage("ModelBehaviourIsRemote", SendMessageOptions.DontRequireReceiver);
            }

            if (!_remote)
            {
                _local = this;
            }

            StartCoroutine(RadioAltimeterCoroutine(1.0f / 15.0f));
        }

        public void PrepareServer()
        {
            PrepareInitialHeliData();
        }

        /// <summary>
        /// Builds fresh data at the current transform position; no Perf is set here.
        /// </summary>
        private void PrepareInitialHeliData()
        {
            _helicopter = new HeliData
            {
                control = new HeliControl(),
                position = new HeliPosition()
            };
            Vector3 position = transform.position;
            _helicopter.position.position = new Vector3(position.x, position.y, position.z);
        }

        public void PrepareClient(HeliData heliInitial)
        {
            _helicopter = heliInitial;
            transform.position = new Vector3(_helicopter.position.position.x, _helicopter.position.position.y,
                _helicopter.position.position.z);
        }

        /// <summary>
        /// Sets what Update and the altimeter need on the Photon path: flight performance, team,
        /// model height used as the altimeter offset, and the starting position and heading.
        /// </summary>
        public void PreparePhoton(in Vector3 position, in float yDirection, in EnhancedNewFlightPerf flightPerf,
            in EnhancedNationTeam team, in float helicopterHeight)
        {
            _helicopter = new HeliData();
            Perf = flightPerf;
            _helicopter.control = new HeliControl();
            _helicopter.position = new HeliPosition();
            _helicopter.position.position = position;
            _helicopter.position.direction.y = yDirection;
            _team = team;
            _helicopterHeight = helicopterHeight;
        }

        public void ReceiveLandingCoeffs(in float forwardSlide, in float strafeSlide, in float yawCoeff, in float forwardLandingForced, in float forwardLandingFree, in float strafeMax)
        {
            _forwardSlideCoef = forwardSlide;
            _strafeSlideCoef = strafeSlide;
            _yawSlideCoeff = yawCoeff;
            _forwardLandingForced = forwardLandingForced;
            _forwardLandingFree = forwardLandingFree;
            _strafeLandingMax = strafeMax;
        }

        public void PrepareRemote()
        {
            _remote = true;
        }

        public bool IsRemote()
        {
            return _remote;
        }

        public EnhancedNewFlightPerf GetFlightPerformance()
        {
            return Perf;
        }

        public HeliData GetHeliData()
        {
            return _helicopter;
        }

        public HeliControl GetLastControl()
        {
            return _processedControl ?? _helicopter.control;
        }

        public HeliPosition GetLastPosition()
        {
            return _helicopter.position;
        }

        public EnhancedNationTeam GetTeam()
        {
            return _team;
        }

        /// <summary>
        /// Replaces the control wholesale. addTime is the message delay in milliseconds, and it
        /// stays in force until the next control arrives.
        /// </summary>
        public void ReceiveControl(HeliControl control, float addTime = 0)
        {
            _helicopter.control = control;
            _combinedMessageDelayInMs = addTime;
        }

        /// <summary>
        /// The server position never overwrites the local one directly. The new path queues it as a
        /// snapshot stamped with the server frame. The legacy path estimates speed from two
        /// samples, projects the position forward by the message delay and stores the gap as a
        /// correction. Landing and cargo flags are applied on both paths.
        /// </summary>
        public void ReceiveServerPosition(in HeliPosition position)
        {
            // A repeated position skips the position handling, so it cannot feed a zero-distance
            // sample into the speed estimate.
            if (position.position == _lastServerPosition)
            {
                ApplyServerFlags(position);
                return;
            }

            // When present, the battle bottle shows the raw server pose.
            if (_battleBottle != null)
            {
                _battleBottle.position = position.position;
                _battleBottle.eulerAngles = position.direction;
            }

            if (!PhotonLauncher.LegacyInterpolationEnabled)
            {
                // Created on first use. Its callbacks only store the snapshot position, which
                // Update copies and FixedUpdate applies while landed.
                if (_heliInterpolator == null)
                {
                    _heliInterpolator = new HeliObjectInterpolator();
                    _heliInterpolator.OnApplyState += snapshot => { _finalPositionInterpolated = snapshot.Position; };
                    _heliInterpolator.OnResetState += (snapshot, first) =>
                    {
                        _finalPositionInterpolated = snapshot.Position;
                    };
                }

                _heliInterpolator.AddSnapshot(new HeliSnapshot
                {
                    Position = position.position
                }, PhotonStarter.ServerFrame);
            }
            else
            {
                // The first sample only records its time and position, because with
                // _lastServerPositionTime still zero there is no earlier sample to take a speed
                // from.
                if (Math.Abs(_lastServerPositionTime) > float.Epsilon)
                {
                    var deltaTime = Time.time - _lastServerPositionTime;
                    Vector3 deltaSpeed;
                    // After a gap of more than half a second the previous sample is stale, so
                    // speed is taken from the local position over a fixed 0.5 s. Example: server
                    // x=110 and local x=100 give 20 m/s, and a 100 ms delay then predicts x=112.
                    if (deltaTime > 0.5f)
                    {
                        deltaSpeed = (position.position - _helicopter.position.position) / 0.5f;
                    }
                    else
                    {
                        // Example: samples at x=100 and x=102 taken 0.1 s apart give 20 m/s.
                        deltaSpeed = (position.position - _lastServerPosition) / deltaTime;
                    }

                    // Milliseconds to seconds.
                    var messageDelay = _combinedMessageDelayInMs / 1000;
                    var preDictPosition = position.position + deltaSpeed * messageDelay;
                    // Two samples in the same frame give a deltaTime of zero and an infinite or
                    // undefined speed. Such a prediction is dropped and the previous correction is kept.
                    if (!float.IsNaN(preDictPosition.x) && !float.IsInfinity(preDictPosition.x))
                    {
                        var lineColor = Blue ? Color.yellow : Color.green;
                        Debug.DrawLine(preDictPosition + Vector3.right * 1f,
                            _interpolatedServerPosition + Vector3.right * 1f,
                            lineColor, 5f);
                        Debug.DrawLine(preDictPosition + Vector3.right * 2f,
                            _helicopter.position.position + Vector3.right * 2f,
                            Color.blue, 5f);
                        DebugExtension.DebugWireSphere(preDictPosition + Vector3.right * 2f,
                            Color.blue, 1f, 5f);
                        Blue = !Blue;
                        // The whole gap is stored and the applied part is reset, so smoothing
                        // restarts from zero toward the newest target.
                        _interpolatedServerPosition = preDictPosition;
                        _positionDelta = _interpolatedServerPosition - _helicopter.position.position;
                        _compensatedDelta = Vector3.zero;
                    }
                }

                _lastServerPositionTime = Time.time;
                _lastServerPosition = position.position;
            }

            ApplyServerFlags(position);
        }

        /// <summary>
        /// Acts only when a flag changes. A server landing that LandingStarted ignores during the
        /// lockout leaves the local flag false, so the next position that still carries the landing
        /// flag tries again.
        /// </summary>
        private void ApplyServerFlags(in HeliPosition position)
        {
            if (_helicopter.position.landing != position.landing)
            {
                if (position.landing)
                {
                    LandingStarted();
                }
                else
                {
                    TakingOff();
                }
            }

            if (_helicopter.position.carryingCargo != position.carryingCargo)
            {
                if (position.carryingCargo)
                {
                    CargoAttached();
                }
                else
                {
                    CargoDetached();
                }
            }
        }

        public void ReceiveShots(MakeShot shot)
        {
            _shots.Add(shot);
        }

        public void ReceiveBattleBottle(Transform battleBottle)
        {
            _battleBottle = battleBottle;
        }

        public void ClearBattleBottle()
        {
            Destroy(_battleBottle.gameObject);
            _battleBottle = null;
        }

        /// <summary>
        /// The same transform can be added more than once, and DontMoveTogether removes one entry
        /// per call.
        /// </summary>
        public void MoveTogether(Transform tr)
        {
            _together.Add(tr);
        }

        public void DontMoveTogether(Transform tr)
        {
            _together.Remove(tr);
        }

        public void EnableCamera(CameraController cameraController)
        {
            _newCamera = cameraController;
        }

        public void DisableCamera()
        {
            _newCamera = null;
        }

        /// <summary>
        /// Checks run in order. Too much strafe or forward speed rules landing out; otherwise down
        /// input or collective below -0.3 asks for it; otherwise any descent below the free-landing
        /// forward speed qualifies. With the defaults, forward 18 and descending gives true, while
        /// forward 25 and descending without down input gives false.
        /// </summary>
        public bool InLandingCondition()
        {
            var forwardSpeed = Mathf.Abs(_helicopter.position.forwardMovement.magnitude);
            var strafeSpeed = Mathf.Abs(_helicopter.position.strafeSpeed);
            var verticalSpeed = _helicopter.position.verticalSpeed;
            if (strafeSpeed >= _strafeLandingMax)
            {
                return false;
            }

            if (forwardSpeed >= _forwardLandingForced)
            {
                return false;
            }

            if (_helicopter.control.down || _helicopter.control.collective < -0.3f)
            {
                return true;
            }

            if (verticalSpeed < 0 && forwardSpeed < _forwardLandingFree)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Captures forward, strafe and signed yaw speed before clearing the movement model. It
        /// then hands the body to gravity with all constraints removed and pushes it down and along
        /// its previous motion, so it slides instead of stopping dead.
        /// </summary>
        public void LandingStarted()
        {
            if (Time.time <= _relandingTimeout)
            {
                return;
            }

            if (_helicopter.position.landing)
            {
                return;
            }

            _helicopter.position.landing = true;
            var fspeed = _helicopter.position.GetForwardSpeed();
            var sspeed = _helicopter.position.strafeSpeed;
            // The yaw speed takes the sign of the remaining turn toward desiredY, so the spin
            // continues in the direction the helicopter was turning.
            var yspeed = _helicopter.position.yawSpeed *
                         Mathf.Sign(Mathf.DeltaAngle(_helicopter.position.direction.y, _helicopter.control.desiredY));
            _helicopter.position.NilMovement();
            Rigidbody.useGravity = true;
            Rigidbody.constraints = RigidbodyConstraints.None;
            Rigidbody.AddForce(-transform.up * 20);
            Rigidbody.AddForce(transform.forward * (fspeed * _forwardSlideCoef));
            Rigidbody.AddForce(transform.right * (sspeed * _strafeSlideCoef));
            if (yspeed != 0)
            {
                // The spin decays over one second.
                StartCoroutine(LandingTorque(yspeed * _yawSlideCoeff, 1));
            }
        }

        /// <summary>
        /// Applies torque on each physics step, falling linearly from full to zero over time
        /// seconds. Example: speed 2 and time 1 give a torque of 1 half a second in.
        /// </summary>
        private IEnumerator LandingTorque(float speed, float time)
        {
            var tillTime = Time.time + time;
            while (Time.time < tillTime)
            {
                var speedAdded = speed * (tillTime - Time.time) / time;
                Rigidbody.AddTorque(transform.up * speedAdded);
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Restores flight handling: gravity off, velocity cleared and rotation constrained. It
        /// starts the lockout that blocks LandingStarted for StartTakeoffTime seconds, and sends
        /// TakeoffStarted with that duration to the other components on this object.
        /// </summary>
        public void TakingOff()
        {
            _helicopter.position.landing = false;
            _relandingTimeout = Time.time + StartTakeoffTime;
            Rigidbody.useGravity = false;
            Rigidbody.velocity = Vector3.zero;
            Rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ & ~RigidbodyConstraints.FreezeRotationY;
            SendMessage("TakeoffStarted", StartTakeoffTime, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Called on each physics step while landed. Climb input must be held without a break; with
        /// 0.02 s steps, takeoff comes after about 50 steps, and any release starts the count
        /// again.
        /// </summary>
        private void CheckTakeoff(in float deltaTime)
        {
            if (_helicopter.control.up || _helicopter.control.collective > 0.3f)
            {
                _landingBar += deltaTime;
            }
            else
            {
                _landingBar = 0;
            }

            if (_landingBar > StartTakeoffTime)
            {
                TakingOff();
            }
        }

        public void CargoAttached()
        {
            _helicopter.position.carryingCargo = true;
        }

        public void CargoDetached()
        {
            _helicopter.position.carryingCargo = false;
        }

        /// <summary>
        /// Once this is set, FixedUpdate does nothing, Update stops re-evaluating and moving the
        /// model, and the altimeter loop ends at its next check.
        /// </summary>
        public void Dead()
        {
            if (_dead)
            {
                return;
            }

            _dead = true;
        }

        /// <summary>
        /// Interpolated position copied in Update and applied by FixedUpdate while landed on the
        /// new interpolation path.
        /// </summary>
        private Vector3 _ziemniaki;

        private const float AlwaysSeen = 220; // metrów
        private const float MetersPerHeight = 6; // metry na metr wysokości
        private const float AdditionalMetersPerHeightIfStatic = 14; // dodatkowe metry na metr wysokości, gdy heli stoi
        private const float MaximumDistance = 1200; // metry
        /// <summary>
        /// Roughly how long one correction takes to apply in full.
        /// </summary>
        private readonly float _smoothingPeriod = 1f;
        private readonly float _staticForMax = 7; // 7 sekund żeby wypatrzeć heliego

        /// <summary>
        /// Moves _compensatedDelta toward _positionDelta at a rate that covers the whole gap in
        /// _smoothingPeriod whatever its size, and returns this frame's share. Example: a 5 m gap
        /// at deltaTime 0.02 gives 0.1 m per frame and finishes in about one second. Within 0.1 m
        /// it returns zero and leaves the remainder.
        /// </summary>
        private Vector3 GetPositionSmoothing(in float deltaTime)
        {
            if (_positionDelta == Vector3.zero)
            {
                return Vector3.zero;
            }

            if (Vector3.Distance(_compensatedDelta, _positionDelta) > 0.1f)
            {
                var prevCompensated = _compensatedDelta;
                _compensatedDelta = Vector3.MoveTowards(_compensatedDelta, _positionDelta,
                    deltaTime * _positionDelta.magnitude / _smoothingPeriod);
                return _compensatedDelta - prevCompensated;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// While landed, it keeps pushing the body down along its own axis and world down so it
        /// settles, counts climb input toward takeoff, and applies network correction through
        /// MovePosition so physics stays in charge. While flying it only eases the Rigidbody
        /// rotation toward identity at 0.5 degrees per second.
        /// </summary>
        private void FixedUpdate()
        {
            if (_dead)
            {
                return;
            }

            if (_helicopter.position.landing)
            {
                Rigidbody.AddForce(-transform.up * 5 + -Vector3.up * 15);
                var deltaTime = Time.fixedDeltaTime;
                CheckTakeoff(deltaTime);
                if (!PhotonLauncher.LegacyInterpolationEnabled)
                {
                    _heliInterpolator?.Interpolate();
                    Rigidbody.MovePosition(_ziemniaki);
                }
                else
                {
                    var positionSmoothing = GetPositionSmoothing(deltaTime);
                    if (positionSmoothing != Vector3.zero)
                    {
                        Rigidbody.MovePosition(Rigidbody.position + positionSmoothing);
                    }
                }
            }
            else
                Rigidbody.rotation = Quaternion.RotateTowards(Rigidbody.rotation, Quaternion.identity,
                    0.5f * Time.fixedDeltaTime);
        }

        /// <summary>
        /// The result of Physics.Raycast is ignored, so a miss returns a default RaycastHit whose
        /// collider is null.
        /// </summary>
        public RaycastHit Raycast(Vector3 rayDirection, float length, int bitMask)
        {
            Physics.Raycast(new Ray(_helicopter.position.position, rayDirection * length), out var raycastHit, length,
                bitMask);
            return raycastHit;
        }

        /// <summary>
        /// Runs the flight step. The time step is stretched by the message delay so a late control
        /// catches up: 0.02 s with a 50 ms delay gives 0.021 s. While alive and flying it
        /// re-evaluates, rotates, moves and adds the correction. It then always copies the
        /// transform back into the data, and handles shots, aiming, the camera and pinned
        /// transforms.
        /// </summary>
        private void Update()
        {
            if (!PhotonLauncher.LegacyInterpolationEnabled)
            {
                _heliInterpolator?.Apply();
                _ziemniaki = _finalPositionInterpolated;
            }

            var deltaTime = Time.deltaTime + Time.deltaTime * (_combinedMessageDelayInMs / 1000);
            // Keeps a negative delay from pushing the step below zero.
            if (deltaTime < 0)
            {
                deltaTime = 0;
            }

            Vector3 positionSmoothing;
            if (!_dead && !_helicopter.position.landing)
            {
                _helicopter.position.ReEvaluate(Perf, _helicopter.control, deltaTime, IsRemote());
                _processedControl = _helicopter.control;
                RotateHelicopter(deltaTime);
                MoveHelicopter(deltaTime);
                positionSmoothing = GetPositionSmoothing(deltaTime);
                if (positionSmoothing != Vector3.zero)
                {
                    transform.position += positionSmoothing;
                }
            }

            // The heading is the world yaw, while pitch and roll come from Body's local tilt.
            _helicopter.position.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            _helicopter.position.direction = new Vector3(_body.localEulerAngles.x, transform.eulerAngles.y,
                _body.localEulerAngles.z);

            // Each entry is a gun id that Shoot looks up in _guns.
            if (_helicopter.control.shots != null)
            {
                for (int i = 0, l = _helicopter.control.shots.Length; i < l; i++)
                {
                    var shot = _helicopter.control.shots[i];
                    Shoot(shot);
                }
            }

            TargetWeapons();

            if (_newCamera != null)
            {
                _newCamera.CameraUpdate(this, _helicopter);
            }

            if (_together.Count > 0)
            {
                for (int i = 0, l = _together.Count; i < l; i++)
                {
                    _together[i].position = transform.position;
                }
            }
        }

        private IEnumerator RadioAltimeterCoroutine(float radioAltimeterCoroutineFrequency)
        {
            var pauseWait = new WaitForSeconds(radioAltimeterCoroutineFrequency);
            while (!_dead)
            {
                RadioAltimeterReading();
                yield return pauseWait;
            }
        }

        /// <summary>
        /// Casts down from helicopter height minus two metres below the origin and measures from
        /// the model's bottom to the hit. If nothing lies within 400 m, the reading stays 400.
        /// Example: origin y=50, height 3 and ground at y=10 give 37.
        /// </summary>
        private void RadioAltimeterReading()
        {
            var radioHeight = 400f;
            if (Physics.Raycast(transform.position + Vector3.down * (_helicopterHeight - 2), Vector3.down,
                out var altimeterHit, 400f, Helper.ObstaclesLayers))
            {
                radioHeight = transform.position.y - _helicopterHeight - altimeterHit.point.y;
            }

            _helicopter.position.radioHeight = radioHeight;
        }

        public float GetHelicopterHeight()
        {
            return _helicopterHeight;
        }

        public float GetSizeCoefficient()
        {
            return Perf.size;
        }

        /// <summary>
        /// True only once _staticFor has reached its cap, which MoveHelicopter climbs toward while
        /// the helicopter moves slowly.
        /// </summary>
        public bool IsHovering()
        {
            return Mathf.Approximately(_staticFor, _staticForMax);
        }

        public float GetSpottingDistance()
        {
            return GetSpottingDistance(Perf.size, _helicopter.position.radioHeight, IsHovering());
        }

        /// <summary>
        /// The distance grows linearly with size times height above ground, on top of a base that
        /// is always visible, and is capped at the maximum. Example: size 1 at altitude 30 gives
        /// 220 + 20*30 = 820 while hovering and 400 otherwise. At altitude 25 or below, hovering
        /// adds nothing.
        /// </summary>
        public static float GetSpottingDistance(in float size, in float altitude, in bool isHovering = false)
        {
            var extraHovering =
                altitude > 25
                    ? (isHovering ? AdditionalMetersPerHeightIfStatic : 0.0f)
                    : 0.0f;
            var metersPerHeight = MetersPerHeight + extraHovering;
            var valueAdd = Mathf.Min(MaximumDistance, AlwaysSeen + size * metersPerHeight * altitude);
            return valueAdd;
        }

        /// <summary>
        /// Multiplies the distance by 1.5 when the helicopter is above 70% of the map ceiling and
        /// higher than the viewer, then caps it by the viewer's standard visibility, which by
        /// default sets no cap.
        /// </summary>
        public float GetSpottingDistanceFromHelicopter(in float viewerY,
            in float standardVisibilityDistance = float.MaxValue)
        {
            var metersPerHeight = GetSpottingDistance();
            var divisor = 1f;
            if (0.7f * Battlefield.GetCurrentMaxHeight() < transform.position.y && viewerY < transform.position.y)
            {
                // Gdy wyżej jest heli niż pilot, co raczej się nie dzieje zbyt często, dzielnik idzie nagle do 0.66
                divisor = 1.5f;
            }

            var lowestDistance = Mathf.Min(standardVisibilityDistance, divisor * metersPerHeight);
            return lowestDistance;
        }

        /// <summary>
        /// Tilts Body toward the model's pitch plus the default pitch and the final roll. The root
        /// keeps the model's heading and levels any stray pitch or roll at ten degrees per second.
        /// </summary>
        private void RotateHelicopter(in float t)
        {
            var heliData = _helicopter;
            var bodyEuler = new Vector3(
                heliData.position.currentTangage + Perf.defaultTangage,
                0,
                heliData.position.finalTilt);
            // A step of a third of a second or more snaps Body fully to the target, because Slerp
            // clamps its blend at one.
            _body.localRotation = Quaternion.Slerp(_body.localRotation, Quaternion.Euler(bodyEuler), t * 3);
            var offsetRotate = transform.eulerAngles;
            offsetRotate = new Vector3(Mathf.MoveTowardsAngle(offsetRotate.x, 0, 10 * t), heliData.position.direction.y,
                Mathf.MoveTowardsAngle(offsetRotate.z, 0, 10 * t));
            transform.eulerAngles = offsetRotate;
        }

        /// <summary>
        /// Seconds of near-stillness, from 0 up to _staticForMax. It rises at one per second while
        /// the helicopter is slow and falls at 1.5 per second while it moves.
        /// </summary>
        private float _staticFor;

        /// <summary>
        /// Strafe and vertical speed are already local, but forward movement is a world vector, so
        /// it is converted to local space before Translate applies the combined step in local
        /// space.
        /// </summary>
        private void MoveHelicopter(in float timepart)
        {
            var heliData = _helicopter;
            var distance = new Vector3(heliData.position.strafeSpeed, heliData.position.verticalSpeed, 0);
            // Above the battlefield ceiling only climbing is cut, so descent still works.
            if (transform.position.y > Battlefield.GetCurrentMaxHeight() && distance.y > 0)
            {
                distance.y = 0;
            }

            var forwardVector = transform.InverseTransformVector(heliData.position.forwardMovement);
            var thatDistance = (distance + forwardVector) * timepart;
            transform.Translate(thatDistance);
            // thatDistance is the per-frame step, so the 10 m/s hover limit is scaled by the step time.
            if (thatDistance.magnitude < 10 * timepart)
            {
                _staticFor = Mathf.MoveTowards(_staticFor, _staticForMax, timepart);
            }
            else
            {
                _staticFor = Mathf.MoveTowards(_staticFor, 0, 1.5f * timepart);
            }
        }

        /// <summary>
        /// Guns keyed by id. RegisterGun uses Add, so registering the same id twice throws.
        /// </summary>
        private readonly Dictionary<int, ArmamentController> _guns = new Dictionary<int, ArmamentController>();

        public Dictionary<int, ArmamentController> GetGunDict()
        {
            return _guns;
        }

        public void RegisterGun(ArmamentController.GunDescriptor gunDesc)
        {
            _guns.Add(gunDesc.id, gunDesc.gunController);
            // Only the last door gunner registered is kept.
            if (gunDesc.gunController is DoorGunnerController doorGunController)
            {
                _doorGunners = doorGunController;
            }
        }

        public bool HaveGunnerControl()
        {
            return _doorGunners != null;
        }

        public DoorGunnerController GetGunnerControl()
        {
            return _doorGunners;
        }

        private DoorGunnerController _doorGunners;

        private void TargetWeapons()
        {
            foreach (var gunDescValue in _guns.Values)
            {
                gunDescValue.Target();
            }
        }

        /// <summary>
        /// Fires the gun, then announces the shot with a pooled data object that goes back to the
        /// pool right after the notification, so listeners cannot hold on to it. An unknown id logs
        /// an error and fires nothing.
        /// </summary>
        private void Shoot(in int weaponIdentity)
        {
            if (_guns.TryGetValue(weaponIdentity, out var shootingGun))
            {
                shootingGun.Shoot();
                var shootData = BattlefieldNotificationCenter.ShootingDataPool.Get();
                shootData.Reset();
                shootData.Shooter = shootingGun.transform;
                shootData.Direction = shootingGun.DirectionVector();
                BattlefieldNotificationCenter.OnShootingWasStarted(shootData);
                BattlefieldNotificationCenter.ShootingDataPool.Release(shootData);
            }
            else
            {
                Debug.LogError(
                    $"Request to shoot gun #{weaponIdentity} on {gameObject.name}'s ModelBehaviours: gun is not found");
            }
        }
    }

    /// <summary>
    /// Spawn data for one helicopter, carried in a Photon Hashtable keyed by single bytes.
    /// </summary>
    public class PhotonInitialData
    {
        private const byte B_MODELNAME = (byte)1;
        private const byte B_POSITION = (byte)2;
        private const byte B_TEAM = (byte)3;
        private const byte B_ARMAMENT = (byte)4;
        private const byte B_NAME = (byte)5;
        private const byte B_YDIRECTION = (byte)6;
        private const byte B_GUNNERS = (byte)7;
        private const byte B_FLARES = (byte)8;
        private const byte B_CAMO = (byte)9;

        [CanBeNull] public string PlayerName;

        public string ModelName { get; }
        public Vector3 Position { get; }
        public EnhancedNationTeam Team { get; }
        public int Armament { get; } = 1;
        public int Gunners { get; }
        public bool Flares { get; }
        public float YDirection { get; }
        public int Camo { get; }

        public PhotonInitialData(string name, Vector3 pos, float yDir, EnhancedNationTeam tm, int arm, int gun,
            bool fla, int cam)
        {
            ModelName = name;
            Position = pos;
            Team = tm;
            Armament = arm;
            YDirection = yDir;
            Gunners = gun;
            Flares = fla;
            Camo = cam;
        }

        public void SetName(string name)
        {
            PlayerName = name;
        }

        /// <summary>
        /// Reads each entry by its byte key and unboxes it to a fixed type; only the player name
        /// entry is optional.
        /// </summary>
        public PhotonInitialData(Hashtable ht)
        {
            ModelName = (string)ht[B_MODELNAME];
            Position = (Vector3)ht[B_POSITION];
            Team = (EnhancedNationTeam)(int)ht[B_TEAM];
            Armament = (int)ht[B_ARMAMENT];
            YDirection = (float)ht[B_YDIRECTION];
            if (ht.ContainsKey(B_NAME))
            {
                PlayerName = (string)ht[B_NAME];
            }

            Gunners = (int)ht[B_GUNNERS];
            Flares = (bool)ht[B_FLARES];
            Camo = (int)ht[B_CAMO];
        }

        /// <summary>
        /// The player name is written only when it is not the empty string.
        /// </summary>
        public Hashtable ToHashtable()
        {
            var ht = new Hashtable
            {
                [B_MODELNAME] = ModelName,
                [B_POSITION] = Position,
                [B_TEAM] = Team,
                [B_ARMAMENT] = Armament,
                [B_YDIRECTION] = YDirection
            };
            if (PlayerName != "")
            {
                ht[B_NAME] = PlayerName;
            }

            ht[B_GUNNERS] = Gunners;
            ht[B_FLARES] = Flares;
            ht[B_CAMO] = Camo;
            return ht;
        }
    }
}
