/*
 * Keeps a map from aerodrome camera names to camera objects, shows one of them at a time, and
 * steers the squadron and single-helicopter cameras from input. When the loader reports the
 * aerodrome as Loaded, Initialize fills the map from the scene's HangarDescriptor, or uses the
 * lobby camera for every slot, then hides all of them and shows the lobby camera. The switch
 * methods either swap cameras at once or run a curtain fade that swaps while the screen is
 * covered. MoveCamera, ZoomCamera and SetSquadronCameraToPosition change only stored target
 * rotations and zoom, and Update eases the live transforms toward those targets every frame.
 */
#region

using CombatHelicopters.Client;
using CombatHelicopters.GUI;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

#endregion

namespace CombatHelicopters.Enhanced.Aerodrome
{
    public sealed class EnhancedAerodromeCamera : JEMSingletonBehaviour<EnhancedAerodromeCamera>
    {
        /// <summary>
        /// These public constants have the same values as the AerodromeCameraName members, so
        /// callers can refer to the screens by these names.
        /// </summary>
        public const AerodromeCameraName ScreenLobby = AerodromeCameraName.CameraLobby;
        public const AerodromeCameraName ScreenSquadron = AerodromeCameraName.CameraSquad;
        public const AerodromeCameraName ScreenSquadronEditor = AerodromeCameraName.CameraSquadEdit;
        public const AerodromeCameraName ScreenPlay = AerodromeCameraName.CameraPlay;
        /// <summary>
        /// Filled only by Initialize, with one entry per camera name it knows; InternalSwitchCamera
        /// deactivates every entry before it activates one.
        /// </summary>
        private readonly Dictionary<AerodromeCameraName, GameObject> _cameras =
            new Dictionary<AerodromeCameraName, GameObject>();

        /// <summary>
        /// Required: OnAwake quits through CatchUnexpectedAndQuit when it is missing, and the same
        /// object also fills every slot when no HangarDescriptor is found.
        /// </summary>
        [NotNull] public Camera lobbyCameraReference;
        public AerodromeCameraName CurrentCamera { get; private set; }

        public Boolean IsInitialized { get; private set; }

        /// <summary>
        /// This value and fromAngleZ are the lower and upper clamp for the camera's x (pitch) euler
        /// angle in ChangeCameraRotation. With the defaults 0 and 73, pitch stays between 0 and 73
        /// degrees.
        /// </summary>
        public float toAngleZ;

        [Space]
        public float cameraLerpSpeed = 10f;

        /// <summary>
        /// Horizontal input is multiplied by this to turn yaw. Vertical input is multiplied by
        /// cameraTangageSpeed, whose negative default makes upward input lower the x angle.
        /// </summary>
        public float cameraRotationSpeed = 10f;
        public float cameraTangageSpeed = -10f;
        public float fromAngleZ = 73f;

        /// <summary>
        /// Yaw targets indexed by squadron slot for SetSquadronCameraToPosition; the array length
        /// also sets the valid position range.
        /// </summary>
        public float[] squadronYAngles =
        {
            58f,
            192f,
            312f
        };

        /// <summary>
        /// Each default yaw in squadronYAngles lies inside the range at the same index here, for
        /// example 58 inside 50..90.
        /// </summary>
        public Vector2[] squadronHelicopterAngles =
        {
            new Vector2(50f, 90f),
            new Vector2(170f, 210f),
            new Vector2(300f, 340f)
        };

        [Space]
        public float zoomSpeed = 10f;

        /// <summary>
        /// Scroll input is multiplied by zoomFactor and deltaTime to get the zoom change; zoomMin
        /// is the fixed lower clamp for the single-camera zoom.
        /// </summary>
        public float zoomFactor = 100f;
        public float zoomMin = -19f;
        /// <summary>
        /// SetZoomMax adds this to the landing-radius bound to get the upper zoom limit.
        /// </summary>
        public float zoomMaxDobavka = -1.5f;

        /// <summary>
        /// Length of the whole fade. Each half, darkening and clearing, takes half of it.
        /// </summary>
        [SerializeField] private float curtainTime = 0.2f;

        [SerializeField] [Space] private CanvasGroup curtain;

        /// <summary>
        /// Upper clamp for _singleCameraZoom. It starts at -17 and is replaced by SetZoomMax.
        /// </summary>
        private float _zoomMax = -17f;
        private GameObject _defaultCameraReference;
        private Single _startTime;

        /// <summary>
        /// The target rotations below are changed by input and read by Update. The live camera
        /// transforms follow them with a lerp; they are never set directly.
        /// </summary>
        private Quaternion _squadronEditCameraRotation;

        private Quaternion _squadronCameraRotation;

        /// <summary>
        /// Target local z for the single camera's first child, kept within [zoomMin, _zoomMax].
        /// </summary>
        private float _singleCameraZoom;

        protected override void OnAwake()
        {
            // When the lobby camera is missing the method returns before subscribing, so
            // Initialize is never called by a state change.
            if (lobbyCameraReference == null)
            {
                EnhancedEntry.CatchUnexpectedAndQuit(
                    $"{nameof(EnhancedAerodromeCamera)}." +
                    "LobbyCameraReference is equals null.");
                return;
            }

            // Initialize runs from this handler once the loader reports Loaded. Setting the
            // curtain alpha to 0 starts it fully clear.
            EnhancedAerodromeLoader.OnAerodromeStateChanged += OnAerodromeStateChanged;
            curtain.alpha = 0f;
        }

        protected override void OnSingletonDestroyed()
        {
            EnhancedAerodromeLoader.OnAerodromeStateChanged -= OnAerodromeStateChanged;
        }

        private void OnAerodromeStateChanged(EnhancedAerodromeState state)
        {
            // A value outside EnhancedAerodromeState throws here; every defined state other than
            // Loaded is ignored.
            if (!Enum.IsDefined(typeof(EnhancedAerodromeState), state))
            {
                throw new InvalidEnumArgumentException(nameof(state), (int) state,
                    typeof(EnhancedAerodromeState));
            }

            if (state == EnhancedAerodromeState.Loaded)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Runs once. Later calls return at once, because IsInitialized is set only at the end and
        /// nothing in this class clears it.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            // Clear keeps the Add calls below from throwing on keys left by an earlier, unfinished
            // fill.
            _cameras.Clear();

            _cameras.Add(AerodromeCameraName.CameraLobby, lobbyCameraReference.gameObject);

            HangarDescriptor hd = JEMSingletonBehaviour<HangarDescriptor>.Instance;
            if (hd != null)
            {
                _cameras.Add(AerodromeCameraName.CameraSquad, hd.SquadCamera);
                _cameras.Add(AerodromeCameraName.CameraSquadEdit, hd.SingleCamera);
                _cameras.Add(AerodromeCameraName.CameraPlay, hd.PlayCamera);
                _cameras.Add(AerodromeCameraName.CameraDefault, hd.DefaultCamera);
            }
            else
            {
                // Without a HangarDescriptor every name maps to the lobby camera. Switching
                // between names then keeps that camera visible.
                Debug.LogError("HangarDescriptor not detected on loaded scene. " +
                               "Setting every camera reference to the default.", this);
                _cameras.Add(AerodromeCameraName.CameraSquad, lobbyCameraReference.gameObject);
                _cameras.Add(AerodromeCameraName.CameraSquadEdit, lobbyCameraReference.gameObject);
                _cameras.Add(AerodromeCameraName.CameraPlay, lobbyCameraReference.gameObject);
                _cameras.Add(AerodromeCameraName.CameraDefault, lobbyCameraReference.gameObject);
            }

            // Hides every mapped camera, and afterwards only the lobby camera is shown. The lobby
            // camera also serves as the fallback in InternalSwitchCamera.
            foreach (KeyValuePair<AerodromeCameraName, GameObject> entry in _cameras)
            {
                entry.Value.SetActive(false);
            }

            _defaultCameraReference = _cameras[AerodromeCameraName.CameraLobby];
            _defaultCameraReference.SetActive(true);

            IsInitialized = true;
        }

        public void SwitchToLobby(Boolean withCurtain = false)
        {
            SwitchCamera(AerodromeCameraName.CameraLobby, withCurtain);
        }

        public void SwitchToDefault(Boolean withCurtain = true)
        {
            SwitchCamera(AerodromeCameraName.CameraDefault, withCurtain);
        }

        public void SwitchToSquadron(Boolean withCurtain = true)
        {
            // Takes the squadron camera's current rotation as the new target, so switching to it
            // does not start a lerp from an old target. Without a HangarDescriptor the previous
            // target is kept.
            if (JEMSingletonBehaviour<HangarDescriptor>.Instance != null)
            {
                _squadronCameraRotation =
                    JEMSingletonBehaviour<HangarDescriptor>.Instance.SquadCamera.transform.rotation;
            }


            SwitchCamera(AerodromeCameraName.CameraSquad, withCurtain);
        }

        public void SwitchToSquadronEdit(Boolean withCurtain = true)
        {
            if (JEMSingletonBehaviour<HangarDescriptor>.Instance != null)
            {
                _squadronEditCameraRotation =
                    JEMSingletonBehaviour<HangarDescriptor>.Instance.SingleCamera.transform.rotation;
            }


            SwitchCamera(AerodromeCameraName.CameraSquadEdit, withCurtain);
        }

        public void SwitchToPlay()
        {
            SwitchCamera(AerodromeCameraName.CameraPlay, true);
        }

        /// <summary>
        /// Undefined enum values throw. A fade runs only when withCurtain is set and the target
        /// differs from CurrentCamera; otherwise the swap is immediate.
        /// </summary>
        public void SwitchCamera(AerodromeCameraName cameraName, Boolean withCurtain = true)
        {
            if (!Enum.IsDefined(typeof(AerodromeCameraName), cameraName))
            {
                throw new InvalidEnumArgumentException(nameof(cameraName), (int) cameraName,
                    typeof(AerodromeCameraName));
            }

            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"{nameof(EnhancedAerodromeCamera)}."
                          + $"{nameof(SwitchCamera)} "
                          + $"{nameof(cameraName)}={cameraName}, "
                          + $"{nameof(withCurtain)}={withCurtain}", this);
            }

            // CurrentCamera changes only when InternalSwitchCamera runs, in the middle of the
            // fade. Until then the comparison still sees the camera that was active when the call
            // was made.
            if (withCurtain && CurrentCamera != cameraName)
            {
                StartCoroutine(InternalSwitchCameraWorker(cameraName));
            }
            else
            {
                InternalSwitchCamera(cameraName);
            }
        }

        /// <summary>
        /// The sequence is: wait one frame, darken, hold 0.1 s, swap cameras, hold 0.1 s, clear.
        /// With curtainTime 0.2, each fade takes 0.1 s, about six frames at 60 fps.
        /// </summary>
        private IEnumerator InternalSwitchCameraWorker(AerodromeCameraName cameraName)
        {
            yield return null;

            Single time = 0.5f * curtainTime;
            float alpha = 0f;
            // Alpha grows by deltaTime / time each frame. A frame of 0.016 s adds 0.16, so the
            // loop can go past 1, and the line after it pins the curtain to fully opaque.
            while (alpha < 1f)
            {
                curtain.alpha = alpha;
                yield return new WaitForEndOfFrame();
                alpha += Time.deltaTime / time;
            }

            curtain.alpha = 1f;

            yield return new WaitForSeconds(0.1f);

            // The swap happens while the curtain is fully opaque, so the change of camera is
            // hidden.
            InternalSwitchCamera(cameraName);

            yield return new WaitForSeconds(0.1f);

            alpha = 0f;
            // The same step size run in reverse: the curtain alpha is 1 minus the progress, and it
            // ends pinned at 0.
            while (alpha < 1f)
            {
                curtain.alpha = 1f - alpha;
                yield return new WaitForEndOfFrame();
                alpha += Time.deltaTime / time;
            }

            curtain.alpha = 0f;
        }

        private void InternalSwitchCamera(AerodromeCameraName cameraName)
        {
            // Before Initialize there is no map, so only the lobby camera is shown and
            // CurrentCamera stays as it was.
            if (!IsInitialized)
            {
                lobbyCameraReference.SetActive(true);
                return;
            }

            _defaultCameraReference.SetActive(false);

            foreach (KeyValuePair<AerodromeCameraName, GameObject> entry in _cameras)
            {
                entry.Value.SetActive(false);
            }

            // A name missing from the map shows the lobby camera instead. CurrentCamera still
            // takes the requested name.
            if (!_cameras.ContainsKey(cameraName))
            {
                if (_defaultCameraReference == null)
                {
                    throw new NullReferenceException(
                        $"Unable to switch to camera of name={cameraName}. " +
                        $"We failed to find camera of provided name and yet " +
                        $"there is no default camera reference set :/");
                }

                _defaultCameraReference.SetActive(true);

                if (GameSettings.DebugModeBool)
                {
                    Debug.Log($"CameraActivated={cameraName}", _defaultCameraReference);
                }
            }
            else
            {
                _cameras[cameraName].SetActive(true);

                if (GameSettings.DebugModeBool)
                {
                    Debug.Log($"CameraActivated={cameraName}", _cameras[cameraName]);
                }
            }

            CurrentCamera = cameraName;
        }

        /// <summary>
        /// Input only changes the stored target rotation, and only for the squadron and
        /// squadron-edit cameras; any other current camera ignores it.
        /// </summary>
        public void MoveCamera(Vector2 delta)
        {
            switch (CurrentCamera)
            {
                case AerodromeCameraName.CameraSquad: {
                    ChangeCameraRotation(delta, ref _squadronCameraRotation);
                    break;
                }
                case AerodromeCameraName.CameraSquadEdit: {
                    ChangeCameraRotation(delta, ref _squadronEditCameraRotation);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Only the squadron-edit camera zooms. Example: scroll 1, zoomFactor 100 and deltaTime
        /// 0.02 add 2 to the zoom before it is clamped to [zoomMin, _zoomMax].
        /// </summary>
        public void ZoomCamera(Vector2 delta)
        {
            switch (CurrentCamera)
            {
                case AerodromeCameraName.CameraSquadEdit: {
                    Single scroll = delta.y;

                    if (Math.Abs(scroll) > Single.Epsilon)
                    {
                        _singleCameraZoom = Mathf.Clamp(_singleCameraZoom + scroll * zoomFactor * Time.deltaTime,
                            zoomMin, _zoomMax);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Example: landingRadius 10 gives Max(-10, -19) = -10 and _zoomMax = -11.5. The current
        /// zoom is clamped again at once, so it respects the new limit.
        /// </summary>
        public void SetZoomMax(Single landingRadius)
        {
            Single minRadius = Mathf.Max(-Mathf.Abs(landingRadius), zoomMin);

            _zoomMax = minRadius + zoomMaxDobavka;
            _singleCameraZoom = Mathf.Clamp(_singleCameraZoom, zoomMin, _zoomMax);
        }

        /// <summary>
        /// Input below Single.Epsilon on both axes changes nothing. Example: delta.y 1, speed -10
        /// and deltaTime 0.02 change pitch by -0.2 before the clamp.
        /// </summary>
        private void ChangeCameraRotation(Vector2 delta, ref Quaternion cameraRotation)
        {
            if (Math.Abs(delta.x) > Single.Epsilon ||
                Math.Abs(delta.y) > Single.Epsilon)
            {
                Vector2 result = new Vector2(
                    delta.x * cameraRotationSpeed * Time.deltaTime,
                    delta.y * cameraTangageSpeed * Time.deltaTime
                );

                Vector3 eulerAngles = cameraRotation.eulerAngles;
                eulerAngles.y += result.x;
                // Keeps the roll angle in the -180..180 range before the rotation is rebuilt; only
                // yaw and pitch are changed by input.
                if (eulerAngles.z > 180f)
                {
                    eulerAngles.z -= 360f;
                }

                eulerAngles.x =
                    Mathf.Clamp(eulerAngles.x + result.y, toAngleZ, fromAngleZ);
                cameraRotation = Quaternion.Euler(eulerAngles);
            }
        }
        
        /// <summary>
        /// Turns only the yaw by direction times speed per second; pitch and roll stay as they are.
        /// </summary>
        private void SpinCameraRotation(Single direction, Single speed, ref Quaternion cameraRotation)
        {
            Vector3 eulerAngles = cameraRotation.eulerAngles;
            eulerAngles.y += direction * speed * Time.deltaTime;
            cameraRotation = Quaternion.Euler(eulerAngles);
        }

        /// <summary>
        /// Sets only the yaw of the squadron target, keeping pitch and roll. Positions outside the
        /// squadronYAngles range are ignored, and Update then turns the camera there smoothly.
        /// </summary>
        public void SetSquadronCameraToPosition(Int32 position)
        {
            if (position < 0 || position >= squadronYAngles.Length)
            {
                return;
            }

            _squadronCameraRotation = Quaternion.Euler(
                _squadronCameraRotation.eulerAngles.x,
                squadronYAngles[position],
                _squadronCameraRotation.eulerAngles.z);
        }

        /// <summary>
        /// Each frame the active squadron or edit camera moves toward its stored targets. Other
        /// cameras are not touched.
        /// </summary>
        private void Update()
        {
            switch (CurrentCamera)
            {
                case AerodromeCameraName.CameraSquad: {
                    if (!_cameras.ContainsKey(CurrentCamera))
                    {
                        Debug.Log("Activators size = " + _cameras.Count);
                        break;
                    }

                    RotateCameraTo(_cameras[CurrentCamera].transform, _squadronCameraRotation);
                    break;
                }
                case AerodromeCameraName.CameraSquadEdit: {
                    // While X is held and neither the menu nor the F1 help is open, the edit
                    // target spins at the rotor's slow speed, in the direction HangarHUD reports.
                    if (!MenuController.IsMenuOpen() && !MenuController.IsF1HelpOpen() &&
                        Input.GetKey(KeyCode.X))
                    {
                        SpinCameraRotation(HangarHUD.Ref.GetSingleModelRotorRotationDir(),
                            StopRotorScript.SlowRotationSpeed, ref _squadronEditCameraRotation);
                    }

                    // The edit camera must be in the map and must have at least one child, because
                    // ZoomCameraTo moves child 0.
                    ZoomCameraTo(_cameras[CurrentCamera].transform, _singleCameraZoom);
                    RotateCameraTo(_cameras[CurrentCamera].transform, _squadronEditCameraRotation);
                    break;
                }
            }
        }

        /// <summary>
        /// Quaternion.Lerp clamps t to [0, 1]. With speed 10 and deltaTime 0.016, t is 0.16, so
        /// each frame closes about 16 % of the remaining angle.
        /// </summary>
        private void RotateCameraTo(Transform cameraTransform, Quaternion cameraRotation)
        {
            if (cameraTransform.rotation != cameraRotation)
            {
                cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation,
                    cameraRotation, cameraLerpSpeed * Time.deltaTime);
            }
        }


        /// <summary>
        /// Moves the first child's local z a deltaTime-scaled fraction of the way toward the zoom
        /// target, so the zoom eases in the same way the rotation does.
        /// </summary>
        private void ZoomCameraTo(Transform cameraTransform, float currentZoom)
        {
            Transform child = cameraTransform.GetChild(0);

            child.SetLocalPositionZ(Mathf.Lerp(child.localPosition.z,
                currentZoom, zoomSpeed * Time.deltaTime));
        }
    }
}
