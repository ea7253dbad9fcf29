/*
 * Drives a camera rig that follows a helicopter model in one of three view modes (third person,
 * cockpit, special) or in none. A caller attaches a model with ModelToFollow, which switches to
 * third person, and then calls CameraUpdate each frame. CameraUpdate dispatches on the view state
 * to a per-mode move method. That method reads look input through GetAngle or GetAngleAdvanced
 * (the latter fed by the offsets ProcessAdvancedLook accumulates), places and rotates the rig, and
 * keeps the separate AimAxis transform aligned with it. Mode switches go through ChangeView, which
 * remembers the state held before special view so CloseSpecial can return to it; each switch also
 * reconfigures CameraMode, the camera bump and the extra view distance, then raises OnViewChanged.
 * ModelDead detaches everything and may start a coroutine that watches the wreck and then the
 * killer.
 */
using System;
using System.Collections;
using UnityEngine;
using JEM.Unity.Common;
using CombatHelicopters;
using Rewired;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HUD;
using CombatHelicopters.Client;
using CombatHelicopters.Photon;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Level;

	/// <summary>
	/// Sits on the rig root. Start expects a CameraBump in its children whose first child carries
	/// the CameraMode component.
	/// </summary>
	public class CameraController : MonoBehaviour
	{
		public static readonly string CameraBaseObjectName = "CameraCenter";

		private Transform _aimAxis;

		/// <summary>
		/// Resolved lazily with GameObject.Find on first access, so an active object named AimAxis
		/// must exist in the scene by then; the result is cached afterwards.
		/// </summary>
		private Transform aimAxis
		{
			get
			{
				if (this._aimAxis == null)
				{
					this._aimAxis = GameObject.Find("AimAxis").transform;
				}
				return this._aimAxis;
			}
			set
			{
				this._aimAxis = value;
			}
		}

		/// <summary>
		/// Both events start as empty lambdas, so invoking them works with no subscribers; the null
		/// checks at the call sites only matter if a subscriber assigns null.
		/// </summary>
		public static System.Action OnFollowingModelDead = () => { };

		public static System.Action BeforeCameraMoves = () => { };

		/// <summary>
		/// Written only when the cockpit aim raycast hits something, so after a miss it keeps the
		/// previous hit distance (1000 before any hit).
		/// </summary>
		[HideInInspector]
		public float lastFirstPersonAimDistance = 1000f;

		private Transform defaultDirection;

		private ModelBehaviour modelBeh;

		private CameraBump cameraOffset;

		private Transform cameraObject;

		/// <summary>
		/// Sensitivity factors for GetAngle: the regular pair is used in third person, the hud pair
		/// in cockpit under simple control, and the special pair in special view.
		/// </summary>
		private float regularHorizontal = 90f;

		private float regularVertical = 45f;

		private float hudHorizontal = 30f;

		private float hudVertical = 15f;

		private float specialHorizontal = 20f;

		private float specialVertical = 20f;

		/// <summary>
		/// Fraction of the remaining gap closed per frame by Lerp: 0.07 moves 7% of the distance
		/// each frame. The death coroutine halves it for rotation.
		/// </summary>
		private float FollowLerpValue = 0.07f;

		private float radiusToShowEnemy = 1250f;

		/// <summary>
		/// Head-offset divisors in GetAngleAdvanced: a head value equal to its maximum maps to the
		/// full look limit.
		/// </summary>
		private float tobiiHeadMaximumX = 55f;

		private float tobiiHeadMaximumY = 40f;

		/// <summary>
		/// Bounds for the accumulated advanced look: pitch ±45 and yaw ±150 degrees. The change
		/// speed is in degrees per second before precision and sensitivity coefficients are
		/// applied.
		/// </summary>
		private float advancedLookXLimit = 45f;

		private float advancedLookYLimit = 150f;

		private float advancedLookChangeSpeed = 30f;

		/// <summary>
		/// Yaw-acceleration easing in third person: nothing below 5, a linear ramp up to 40, and a
		/// 30 degree cap.
		/// </summary>
		private float shiftIfMovingYThreshold = 5f;

		private float shiftIfMovingYThresholdLimit = 40f;

		private float shiftIfMovingYMaximum = 30f;

		private Player playerInput;

		private CameraMode CameraMode;

		public static System.Action<CameraController.ViewMode, ISpecialViewArmament, bool> OnViewChanged = (mode, viewSettings, isFarView) => { };

		private AudioListener _audioListener;

		/// <summary>
		/// Shifts the second Perlin sample in special view so the X and Y shake differ; chosen once
		/// in Start between 4 and 10.
		/// </summary>
		private float randomOffset;

		private ISpecialViewArmament SpecialViewSettings;

		private EnhancedHelicopterInfo hinfo;

		private PhotonLocalHelicopter plh;

		private HitLocalDetector hitDetector;

		/// <summary>
		/// Cockpit camera point in model-local space, computed once per ModelToFollow so it stays
		/// valid as the model moves.
		/// </summary>
		private Vector3 cockpitCameraPosition;

		private EnhancedNewFlightPerf perf;

		private CameraController.ViewMode viewState;

		/// <summary>
		/// View held just before entering special view; CloseSpecial reads it to decide where to
		/// return.
		/// </summary>
		private CameraController.ViewMode beforeSpecialState;

		private float maxRecordedTobiiHeadX;

		private float maxRecordedTobiiHeadY;

		private float tobiiHeadX;

		private float tobiiHeadY;

		/// <summary>
		/// Accumulated advanced look offsets in degrees, kept across frames and eased back to zero
		/// by the auto-reset.
		/// </summary>
		private float advancedLookX;

		private float advancedLookY;

		/// <summary>
		/// Raw look direction from the last ProcessAdvancedLook call; GetAngle reads it under
		/// advanced control.
		/// </summary>
		private float advancedLookDirectionX;

		private float advancedLookDirectionY;

		/// <summary>
		/// Time of the last axis look input; auto-reset waits LookAroundResetTimeout seconds after
		/// it.
		/// </summary>
		private float advancedLookLastRequest;

		/// <summary>
		/// Crosshair offset angle, measured once (while still zero) in advanced third-person mode
		/// and then reused.
		/// </summary>
		private float offsetAngleAimDifference;

		private float shiftIfMovingY;

		private float desiredX;

		/// <summary>
		/// Shake applied in the previous special-view frame. It is subtracted on the next frame so
		/// shake never accumulates into the rotation; IntoSpecial resets it.
		/// </summary>
		private Vector2 specialShake;

		/// <summary>
		/// Cockpit aim point returned by GetCurrentAimPoint, rebuilt at the end of each
		/// first-person update.
		/// </summary>
		private Vector3 firstPersonAim;

		public CameraController.SpectateMode CurrentSpecteMode { get; private set; }

		/// <summary>
		/// Total is not a real mode; it is the count (3) used as the modulus when cycling modes.
		/// </summary>
		public enum SpectateMode
		{
			Free,
			Fixed,
			Course,
			Total
		}

		public enum ViewMode
		{
			None,
			Third,
			Cockpit,
			Special
		}

		/// <summary>
		/// If ReInput.players is null it returns before any reference is set, so CameraMode stays
		/// null and ModelToFollow then throws.
		/// </summary>
		private void Start()
		{
			if (ReInput.players == null)
			{
				return;
			}
			this._audioListener = base.GetComponentInChildren<AudioListener>();
			// The listener is enabled only when it is the sole AudioListener in the scene, so two
			// listeners are never active at start.
			this._audioListener.enabled = (UnityEngine.Object.FindObjectsOfType<AudioListener>().Length <= 1);
			this.CurrentSpecteMode = CameraController.SpectateMode.Free;
			this.cameraOffset = base.GetComponentInChildren<CameraBump>();
			// The camera object is taken as the first child of the bump transform.
			this.cameraObject = this.cameraOffset.transform.GetChild(0);
			this.CameraMode = this.cameraObject.GetComponent<CameraMode>();
			this.randomOffset = UnityEngine.Random.Range(4f, 10f);
			this.playerInput = ReInput.players.GetPlayer(0);
		}

		/// <summary>
		/// Order matters here. The previous model's camera is disabled first. hinfo must be
		/// assigned before IntoThird, which reads hinfo.SimpleFOV. plh stays null when the
		/// helicopter is not a PhotonLocalHelicopter, and the rest of the class reads that null as
		/// a model that is not local.
		/// </summary>
		public void ModelToFollow(ModelBehaviour mb, Transform cameraPoint, PhotonHelicopterBase helicopter)
		{
			if (this.CameraMode == null)
			{
				throw new NullReferenceException("CameraMode is missing.");
			}
			if (this.modelBeh != null)
			{
				this.modelBeh.DisableCamera();
			}
			this.plh = (helicopter as PhotonLocalHelicopter);
			this.modelBeh = mb;
			this.hinfo = helicopter.GetHelicopterInfo();
			// Stored in model-local coordinates so IntoCockpit and ViewToggleZoom can hand
			// CameraMode a position relative to the model.
			this.cockpitCameraPosition = this.modelBeh.transform.InverseTransformPoint(cameraPoint.position);
			this.perf = this.modelBeh.GetFlightPerformance();
			this.modelBeh.EnableCamera(this);
			this.CameraMode.SetParameters(this.hinfo);
			this.cameraOffset.RefreshPosition(this.modelBeh.Perf.RadiusLanding);
			// Only the model's yaw is kept; pitch and roll start at zero, and IntoThird then sets
			// the pitch from the current aim.
			base.transform.rotation = Quaternion.Euler(0f, this.modelBeh.transform.eulerAngles.y, 0f);
			this.IntoThird();
			if (helicopter is PhotonLocalHelicopter)
			{
				if (GameSettings.DebugModeBool)
				{
					Debug.Log("CameraController.ModelToFollow attached to local helicopter");
				}
				this.hitDetector = (helicopter as PhotonLocalHelicopter).hitDetector;
			}
			else
			{
				if (GameSettings.DebugModeBool)
				{
					Debug.Log("CameraController.ModelToFollow attached to remote helicopter, plh is null = " + (this.plh == null));
				}
				this.hitDetector = null;
			}
			// Forced on for the followed model, whatever other listeners exist.
			this._audioListener.enabled = true;
		}

		/// <summary>
		/// IntoThird runs before the fields are cleared because it reads hinfo. The coroutine is
		/// started while plh is still set, since it needs plh.transform. Because the coroutine
		/// waits one frame first, the fields are already null when its loops check them. A killer
		/// of 0 means no killer view.
		/// </summary>
		public void ModelDead(bool follow = false, int killer = 0)
		{
			if (UnityEngine.Object.FindObjectsOfType<AudioListener>().Length >= 2)
			{
				this._audioListener.enabled = false;
			}
			this.IntoThird();
			if (follow)
			{
				base.StartCoroutine(this.LookAtDeadModelForAWhile(this.plh.transform, 3f, killer));
			}
			this.hinfo = null;
			this.plh = null;
			this.modelBeh = null;
			this.perf = null;
			this.IntoNone();
			this.CameraMode.SetParameters(null);
			if (CameraController.OnFollowingModelDead != null)
			{
				CameraController.OnFollowingModelDead();
			}
		}

		private IEnumerator LookAtDeadModelForAWhile(Transform deadModel, float timeToFollow, int killer = 0)
		{
			// Waits one frame so ModelDead has finished clearing plh and modelBeh before the loop
			// condition is tested.
			yield return null;
			float timeToStop = Time.time + timeToFollow;
			float timeToStopMoving = Time.time + 0.3f;
			// Runs for timeToFollow seconds and stops early if a new model is attached or the
			// wreck is destroyed.
			while (timeToStop > Time.time && (this.plh == null && this.modelBeh == null && deadModel != null))
			{
				Quaternion modelRot = Quaternion.LookRotation(deadModel.position - base.transform.position);
				// Aims at the wreck with pitch passed through Mathf.Clamp(-25, 25) and roll
				// dropped.
				Quaternion desiredModelRot = Quaternion.Euler(Mathf.Clamp(modelRot.eulerAngles.x, -25f, 25f), modelRot.eulerAngles.y, 0f);
				base.transform.rotation = Quaternion.Lerp(base.transform.rotation, desiredModelRot, this.FollowLerpValue / 2f);
				// Position eases toward the wreck only during the first 0.3 seconds; after that
				// the camera stays put and only turns.
				if (Time.time < timeToStopMoving)
				{
					base.transform.position = Vector3.Lerp(base.transform.position, deadModel.position, this.FollowLerpValue);
				}
				yield return null;
			}
			// The killer is shown only if it still exists and its center lies within
			// radiusToShowEnemy (1250) of the camera.
			if (killer != 0)
			{
				PhotonHelicopterBase enemyHelo = Battlefield.GetPhotonHelicopter(killer);
				if (enemyHelo != null && Vector3.Distance(enemyHelo.GetCenterPosition(), base.transform.position) < this.radiusToShowEnemy)
				{
					// Picks whichever of the enemy's right or left vectors makes the smaller angle
					// with LastLightWorldDirection. The camera is then placed 7 units opposite
					// that vector, looking along it.
					bool right = Vector3.Angle(enemyHelo.transform.right, PhotonLauncher.Instance.LastLightWorldDirection) < Vector3.Angle(-enemyHelo.transform.right, PhotonLauncher.Instance.LastLightWorldDirection);
					float timeToLookAtEnemy = Time.time + 5f;
					// Runs for up to 5 seconds while no new model is attached and the enemy is
					// alive.
					while (timeToLookAtEnemy > Time.time && (this.plh == null && this.modelBeh == null && enemyHelo != null && !enemyHelo.IsDead()))
					{
						Vector3 desiredPosition = enemyHelo.transform.position - (right ? enemyHelo.transform.right : (-enemyHelo.transform.right)) * 7f;
						Quaternion lookRot = Quaternion.LookRotation(enemyHelo.transform.position - desiredPosition);
						Quaternion desiredRot = Quaternion.Euler(0f, lookRot.eulerAngles.y, 0f);
						// More than 20 units away the camera eases in; within 20 it snaps to the
						// exact spot, so it then moves rigidly with the enemy. Rotation keeps yaw
						// only.
						if (Vector3.Distance(base.transform.position, desiredPosition) > 20f)
						{
							base.transform.position = Vector3.Lerp(base.transform.position, desiredPosition, this.FollowLerpValue);
						}
						else
						{
							base.transform.position = desiredPosition;
						}
						base.transform.rotation = Quaternion.Lerp(base.transform.rotation, desiredRot, this.FollowLerpValue / 2f);
						yield return null;
					}
				}
			}
			yield break;
		}

		public bool IsThirdPerson
		{
			get { return viewState == CameraController.ViewMode.Third; }
		}

		public bool IsCockpit
		{
			get { return viewState == CameraController.ViewMode.Cockpit; }
		}

		public bool IsSpecial
		{
			get { return viewState == CameraController.ViewMode.Special; }
		}

		/// <summary>
		/// The previous state is recorded only when entering Special from another state, so
		/// repeated IntoSpecial calls keep the original return target. SpecialViewSettings is
		/// overwritten on every call and is null for non-special views.
		/// </summary>
		private void ChangeView(CameraController.ViewMode to, ISpecialViewArmament viewSettings = null)
		{
			SpecialViewSettings = viewSettings;
			if (to == CameraController.ViewMode.Special && viewState != CameraController.ViewMode.Special)
			{
				this.beforeSpecialState = this.viewState;
			}
			this.viewState = to;
		}

		/// <summary>
		/// Restores normal rendering of a local helicopter and resets the view distance; CameraMode
		/// is left untouched.
		/// </summary>
		public void IntoNone()
		{
			if (this.plh != null)
			{
				this.plh.RenderAsUsual();
			}
			this.ChangeView(CameraController.ViewMode.None, null);
			this.SetVisibilityAddition(0f);
			if (CameraController.OnViewChanged != null)
			{
				CameraController.OnViewChanged(this.viewState, this.SpecialViewSettings, this.CameraMode.IsFarView);
			}
		}

		/// <summary>
		/// The aim is captured before CameraModeSimple changes the FOV, then
		/// CameraHasChangedRefreshAim re-pitches the rig so the same world point stays under the
		/// crosshair. hinfo must be non-null.
		/// </summary>
		public void IntoThird()
		{
			if (this.plh != null)
			{
				this.plh.RenderAsUsual();
			}
			this.ChangeView(CameraController.ViewMode.Third, null);
			Vector3 CurrentAim = CameraAim.Aim;
			this.CameraMode.CameraModeSimple(this.hinfo.SimpleFOV);
			this.CameraHasChangedRefreshAim(CurrentAim);
			this.cameraOffset.EnableBump();
			this.SetVisibilityAddition(0f);
			if (CameraController.OnViewChanged != null)
			{
				CameraController.OnViewChanged(this.viewState, this.SpecialViewSettings, this.CameraMode.IsFarView);
			}
		}

		/// <summary>
		/// The local helicopter renders only its shadows so its own body does not block the cockpit
		/// view. Cockpit always starts at the far FOV with the bump disabled.
		/// </summary>
		public void IntoCockpit()
		{
			if (this.plh != null)
			{
				this.plh.RenderOnlyShadows();
			}
			this.ChangeView(CameraController.ViewMode.Cockpit, null);
			Vector3 CurrentAim = CameraAim.Aim;
			this.CameraMode.CameraModeHUDFar(this.cockpitCameraPosition, this.hinfo.CockpitFovFar);
			this.CameraHasChangedRefreshAim(CurrentAim);
			this.cameraOffset.DisableBump();
			this.SetVisibilityAddition(0f);
			if (CameraController.OnViewChanged != null)
			{
				CameraController.OnViewChanged(this.viewState, this.SpecialViewSettings, this.CameraMode.IsFarView);
			}
		}

		/// <summary>
		/// Shake is cleared so the first special frame subtracts nothing, and the view distance is
		/// raised by the sky scanner's camera addition.
		/// </summary>
		public void IntoSpecial(ISpecialViewArmament viewSettings)
		{
			if (this.plh != null)
			{
				this.plh.RenderOnlyShadows();
			}
			this.ChangeView(CameraController.ViewMode.Special, viewSettings);
			this.specialShake = Vector2.zero;
			Vector3 CurrentAim = CameraAim.Aim;
			this.CameraMode.CameraModeATGMFar(viewSettings, this.hinfo.SpecialFovFar);
			this.CameraHasChangedRefreshAim(CurrentAim);
			this.cameraOffset.DisableBump();
			this.SetVisibilityAddition(MatchLogic.Instance.SkyScanner.ATGMVisibilityAdditionForCamera);
			if (CameraController.OnViewChanged != null)
			{
				CameraController.OnViewChanged(this.viewState, this.SpecialViewSettings, this.CameraMode.IsFarView);
			}
		}

		/// <summary>
		/// Returns to cockpit only if that was the state before special view; any other recorded
		/// state, including None, leads to third person.
		/// </summary>
		public void CloseSpecial()
		{
			if (this.beforeSpecialState == CameraController.ViewMode.Cockpit)
			{
				this.IntoCockpit();
				return;
			}
			this.IntoThird();
		}

		/// <summary>
		/// In special view the toggle is passed to the local helicopter's weapon change rather than
		/// switching view directly; None does nothing.
		/// </summary>
		public void ViewToggle()
		{
			switch (this.viewState)
			{
			case CameraController.ViewMode.Cockpit:
				this.IntoThird();
				break;
			case CameraController.ViewMode.Third:
				this.IntoCockpit();
				break;
			case CameraController.ViewMode.Special:
				PhotonLauncher.Instance.CurrentLocalHelicopter.ChangeWeaponFromSpecialView();
				break;
			}
		}

		/// <summary>
		/// Cockpit zoom can always leave close view, but can leave far view only when
		/// IsCockpitZoomAllowed. After a toggle the view distance matches the new FOV. Third person
		/// never zooms and raises no event.
		/// </summary>
		public void ViewToggleZoom()
		{
			bool viewEventInvoke = false;
			switch (this.viewState)
			{
			case CameraController.ViewMode.Cockpit:
				if (!this.CameraMode.IsFarView || this.hinfo.IsCockpitZoomAllowed)
				{
					this.CameraMode.ToggleHUDMode(this.cockpitCameraPosition, this.hinfo.CockpitFovFar, this.hinfo.CockpitFovClose);
					if (this.CameraMode.IsFarView)
					{
						this.SetVisibilityAddition(MatchLogic.Instance.SkyScanner.ATGMVisibilityAdditionForCamera);
					}
					else
					{
						this.SetVisibilityAddition(MatchLogic.Instance.SkyScanner.ATGMCloseVisibilityAdditionForCamera);
					}
					viewEventInvoke = true;
				}
				break;
			case CameraController.ViewMode.Third:
				break;
			case CameraController.ViewMode.Special:
				this.CameraMode.ToggleATGMmode(this.hinfo.SpecialFovFar, this.hinfo.SpecialFovClose);
				if (this.CameraMode.IsFarView)
				{
					this.SetVisibilityAddition(MatchLogic.Instance.SkyScanner.ATGMVisibilityAdditionForCamera);
				}
				else
				{
					this.SetVisibilityAddition(MatchLogic.Instance.SkyScanner.ATGMCloseVisibilityAdditionForCamera);
				}
				viewEventInvoke = true;
				break;
			}
			if (viewEventInvoke && CameraController.OnViewChanged != null)
			{
				CameraController.OnViewChanged(this.viewState, this.SpecialViewSettings, this.CameraMode.IsFarView);
			}
		}

		/// <summary>
		/// Cockpit uses the raycast point built each frame, special uses CameraAim.FarAim, and
		/// every other state uses CameraAim.Aim.
		/// </summary>
		public Vector3 GetCurrentAimPoint()
		{
			switch (this.viewState)
			{
			case CameraController.ViewMode.Cockpit:
				return this.firstPersonAim;
			case CameraController.ViewMode.Special:
				return CameraAim.FarAim;
			case CameraController.ViewMode.Third:
			default:
				return CameraAim.Aim;
			}
		}

		/// <summary>
		/// BeforeCameraMoves fires before any movement. None falls to the default case and moves
		/// like third person. The bump is updated last with the landing radius, combined speed and
		/// landing flag.
		/// </summary>
		public void CameraUpdate(ModelBehaviour model, HeliData heli)
		{
			if (CameraController.BeforeCameraMoves != null)
			{
				CameraController.BeforeCameraMoves();
			}
			switch (this.viewState)
			{
			case CameraController.ViewMode.Cockpit:
				this.MoveCameraFirstPerson(model, heli);
				break;
			case CameraController.ViewMode.Special:
				this.MoveCameraSpecial(model, heli);
				break;
			case CameraController.ViewMode.Third:
			default:
				this.MoveCameraThirdPerson(model, heli);
				break;
			}
			this.cameraOffset.CameraUpdate(model.Perf.RadiusLanding, heli.position.GetCombinedSpeed(), heli.position.landing);
		}

		public void CameraHasChangedRefreshAim(Vector3 aimPoint)
		{
			// Angle between the ray through viewport height 0.6 (the crosshair) and the center
			// ray. With a 60 degree vertical FOV: atan(0.2 * tan 30°) ≈ 6.6 degrees.
			float offset = Vector3.Angle(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f)).direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).direction);
			Quaternion desiredRot = Quaternion.LookRotation(aimPoint - this.cameraOffset.transform.position);
			// Adding the offset pitches the rig down (positive x is down in Unity), so the
			// crosshair ray, not the screen center, points at aimPoint. Yaw is kept.
			base.transform.eulerAngles = new Vector3(desiredRot.eulerAngles.x + offset, base.transform.eulerAngles.y, 0f);
			this.aimAxis.localEulerAngles = new Vector3(base.transform.eulerAngles.x, base.transform.eulerAngles.y, 0f);
		}

		/// <summary>
		/// Returns an absolute look offset (x pitch, y yaw), not a per-frame delta. Holding
		/// Precision Mode divides by PrecisionModeValue clamped to 1..10; a value of 4 gives 0.25.
		/// </summary>
		private Vector2 GetAngleAdvanced(float zoomCoef = 1f, bool autoReset = true, float downMax = 45f, float upMax = 45f, float leftMax = 150f, float rightMax = 150f)
		{
			float PrecisionCoef = zoomCoef;
			if (this.playerInput.GetButton("Precision Mode"))
			{
				PrecisionCoef *= 1f / Mathf.Clamp(GameSettings.PrecisionModeValue, 1f, 10f);
			}
			this.ProcessAdvancedLook(PrecisionCoef, autoReset);
			float LookX = this.advancedLookX;
			float LookY = this.advancedLookY;
			// Each head term is scaled by the larger of its two limits and then added to the
			// accumulated look.
			float headHorizontal = Mathf.Max(leftMax, rightMax) * this.tobiiHeadY / this.tobiiHeadMaximumY;
			float headVertical = Mathf.Max(upMax, downMax) * this.tobiiHeadX / this.tobiiHeadMaximumX;
			float angleX = LookX + headVertical;
			float angleY = LookY + headHorizontal;
			// Positive pitch is downward, so x is clamped to [-upMax, downMax] and yaw to
			// [-leftMax, rightMax]. These per-call limits can be tighter than the ±45/±150 that
			// ProcessAdvancedLook allows.
			float rotateX = Mathf.Clamp(angleX, -upMax, downMax);
			float rotateY = Mathf.Clamp(angleY, -leftMax, rightMax);
			return new Vector2(rotateX, rotateY);
		}

		/// <summary>
		/// Returns a per-frame rotation delta in degrees. Example: sensitivity 1, horizontal factor
		/// 90, deltaTime 0.02 and full axis give 1.8 degrees of yaw. While the room is waiting or
		/// the HUD does not listen to the mouse, both components are zero.
		/// </summary>
		private Vector2 GetAngle(float sensivity, float verticalFactor, float horizontalFactor, float allowedTangageMin = 65f, float allowedTangageMax = -45f)
		{
			bool isWaiting = (PhotonStarter.Ref != null && PhotonStarter.Ref.IsRoomWaiting()) || (IngameHUD.Ref != null && !IngameHUD.Ref.CanListenMouse());
			float lookVertical = 0f;
			float lookHorizontal = 0f;
			float precisionCoef = 1f;
			// Under advanced control the input is the direction ProcessAdvancedLook recorded on
			// its last call; with neither control scheme set, both inputs stay zero.
			if (GameSettings.IsAdvancedControl)
			{
				lookVertical = -this.advancedLookDirectionX;
				lookHorizontal = this.advancedLookDirectionY;
			}
			else if (GameSettings.IsSimpleControl)
			{
				lookVertical = this.playerInput.GetAxis("Move Aim Vertical");
				lookHorizontal = this.playerInput.GetAxis("Move Aim Horizontal");
			}
			if (this.playerInput.GetButton("Precision Mode"))
			{
				precisionCoef = 1f / Mathf.Clamp(GameSettings.PrecisionModeValue, 1f, 10f);
			}
			float RotationAroundRight = (isWaiting) ? 0f : (precisionCoef * sensivity * -verticalFactor * Time.deltaTime * lookVertical);
			float RotationAroundUp = (isWaiting) ? 0f : (precisionCoef * sensivity * horizontalFactor * Time.deltaTime * lookHorizontal);
			// Local pitch is mapped from 0..360 to -180..180, so 350 becomes -10.
			float rotationAroundRight = base.transform.localEulerAngles.x;
			if (rotationAroundRight > 180f)
			{
				rotationAroundRight -= 360f;
			}
			// Here allowedTangageMin acts as the downward bound and allowedTangageMax as the
			// upward one. With the defaults, pitch above 65 stops further downward change and
			// pitch below -45 stops further upward change.
			if ((rotationAroundRight > allowedTangageMin && RotationAroundRight > 0f) || (rotationAroundRight < allowedTangageMax && RotationAroundRight < 0f))
			{
				RotationAroundRight = 0f;
			}
			return new Vector2(RotationAroundRight, RotationAroundUp);
		}

		/// <summary>
		/// Look input comes from the full axes while looking around; otherwise it comes from eight
		/// direction buttons checked in a fixed order, where the first one pressed wins.
		/// </summary>
		private void ProcessAdvancedLook(float precisionCoef = 1f, bool autoReset = true)
		{
			float lookVertical = 0f;
			float lookHorizontal = 0f;
			bool FoundAxisCommand = true;
			bool isWaiting = (PhotonStarter.Ref != null && PhotonStarter.Ref.IsRoomWaiting()) || (IngameHUD.Ref != null && !IngameHUD.Ref.CanListenMouse());
			if (ReadInputScript.IsLookingAroundStatic())
			{
				lookVertical = -this.playerInput.GetAxis("Look Vertical Full Axis");
				lookHorizontal = this.playerInput.GetAxis("Look Horizontal Full Axis");
			}
			else if (this.playerInput.GetButton("Look Right"))
			{
				lookHorizontal = 1f;
			}
			else if (this.playerInput.GetButton("Look Down-Right"))
			{
				lookHorizontal = 0.5f;
				lookVertical = 0.5f;
			}
			else if (this.playerInput.GetButton("Look Down"))
			{
				lookVertical = 1f;
			}
			else if (this.playerInput.GetButton("Look Down-Left"))
			{
				lookHorizontal = -0.5f;
				lookVertical = 0.5f;
			}
			else if (this.playerInput.GetButton("Look Left"))
			{
				lookHorizontal = -1f;
			}
			else if (this.playerInput.GetButton("Look Up-Left"))
			{
				lookHorizontal = -0.5f;
				lookVertical = -0.5f;
			}
			else if (this.playerInput.GetButton("Look Up"))
			{
				lookVertical = -1f;
			}
			else if (this.playerInput.GetButton("Look Up-Right"))
			{
				lookHorizontal = 0.5f;
				lookVertical = -0.5f;
			}
			else
			{
				FoundAxisCommand = false;
			}
			bool FoundButtonCommand = true;
			// Snap buttons set the yaw directly to ±90 while held and to 0 on release. On any
			// frame a snap is active, accumulation, auto-reset, the direction record and Look
			// Reset are all skipped.
			if (!isWaiting)
			{
				if (this.playerInput.GetButtonDown("Snap Look Left"))
				{
					this.advancedLookY = -90f;
				}
				else if (this.playerInput.GetButton("Snap Look Left"))
				{
					this.advancedLookY = -90f;
				}
				else if (this.playerInput.GetButtonUp("Snap Look Left"))
				{
					this.advancedLookY = 0f;
				}
				else if (this.playerInput.GetButtonDown("Snap Look Right"))
				{
					this.advancedLookY = 90f;
				}
				else if (this.playerInput.GetButton("Snap Look Right"))
				{
					this.advancedLookY = 90f;
				}
				else if (this.playerInput.GetButtonUp("Snap Look Right"))
				{
					this.advancedLookY = 0f;
				}
				else
				{
					FoundButtonCommand = false;
				}
			}
			else
			{
				FoundButtonCommand = false;
			}
			if (!FoundButtonCommand)
			{
				float assumedSensitivity = GameSettings.LookAroundCoefficient;
				// Example: precision 1, change speed 30 and coefficient 1 give 30 degrees per
				// second, so full right input adds 0.6 degrees at deltaTime 0.02.
				float speed = precisionCoef * this.advancedLookChangeSpeed * assumedSensitivity;
				float waitForReset = GameSettings.LookAroundResetTimeout;
				if (FoundAxisCommand)
				{
					if (!isWaiting)
					{
						this.advancedLookLastRequest = Time.time;
						this.advancedLookX = Mathf.Clamp(this.advancedLookX + lookVertical * speed * Time.deltaTime, -this.advancedLookXLimit, this.advancedLookXLimit);
						this.advancedLookY = Mathf.Clamp(this.advancedLookY + lookHorizontal * speed * Time.deltaTime, -this.advancedLookYLimit, this.advancedLookYLimit);
					}
				}
				else if (autoReset && Time.time - this.advancedLookLastRequest > waitForReset)
				{
					this.advancedLookX = Mathf.MoveTowardsAngle(this.advancedLookX, 0f, speed * Time.deltaTime);
					this.advancedLookY = Mathf.MoveTowardsAngle(this.advancedLookY, 0f, speed * Time.deltaTime);
				}
				this.advancedLookDirectionX = lookVertical;
				this.advancedLookDirectionY = lookHorizontal;
				// Look Reset zeroes both offsets at once, overriding this frame's accumulation.
				if (this.playerInput.GetButton("Look Reset"))
				{
					this.advancedLookX = 0f;
					this.advancedLookY = 0f;
				}
			}
		}

		/// <summary>
		/// Direction is the target Euler rotation. Shift masks which axes follow look input.
		/// OnlyStatic marks axes whose current rotation is kept as the lerp start. The spectate
		/// modes apply only while plh is null.
		/// </summary>
		private void MoveCameraThirdPerson(ModelBehaviour model, HeliData heli)
		{
			Vector3 Direction = Vector3.zero;
			Vector3 Shift = Vector3.one;
			Vector3 OnlyStatic = Vector3.zero;
			bool isOwnModel = this.plh == null;
			if (isOwnModel)
			{
				switch (this.CurrentSpecteMode)
				{
				case CameraController.SpectateMode.Free:
					Shift = new Vector3(1f, 1f, 0f);
					break;
				case CameraController.SpectateMode.Fixed:
					Direction = heli.position.direction;
					Shift = Vector3.zero;
					OnlyStatic = Vector3.one;
					break;
				case CameraController.SpectateMode.Course:
					// Course takes yaw from the last control's desiredY and lets only pitch follow
					// input; pitch snaps while yaw and roll ease.
					Direction.y = this.modelBeh.GetLastControl().desiredY;
					Shift = new Vector3(1f, 0f, 0f);
					OnlyStatic = new Vector3(0f, 1f, 1f);
					break;
				default:
					Debug.LogError("Unknown spectator mode: " + this.CurrentSpecteMode);
					break;
				}
			}
			if (IngameHUD.Ref.CanListenKeys())
			{
				if (this.playerInput.GetButton("Look Behind"))
				{
					// Holding Look Behind turns to heli yaw plus 180 with input masked off. On
					// release the view returns to heli pitch minus control specialX and heli yaw.
					Direction = new Vector3(0f, heli.position.direction.y + 180f, 0f);
					Shift = Vector3.zero;
				}
				else if (this.playerInput.GetButtonUp("Look Behind"))
				{
					Direction = new Vector3(heli.position.direction.x - heli.control.specialX, heli.position.direction.y, 0f);
					Shift = Vector3.zero;
				}
				else if (isOwnModel && this.playerInput.GetButtonDown("Spectate Mode"))
				{
					int SpectateModes = (int)CameraController.SpectateMode.Total;
					int Now = (int)this.CurrentSpecteMode;
					// Cycles Free, Fixed, Course, then back to Free through the modulo by Total.
					this.CurrentSpecteMode = (CameraController.SpectateMode)((Now + 1) % SpectateModes);
				}
			}
			// A value of 1 means the rotation snaps to the target.
			float lerpRot = 1f;
			if (GameSettings.IsAdvancedControl)
			{
				if (Shift != Vector3.zero)
				{
					if (this.offsetAngleAimDifference == 0f)
					{
						this.offsetAngleAimDifference = Vector3.Angle(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f)).direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).direction);
					}
					Vector2 Angles = this.GetAngleAdvanced(1f, GameSettings.AdvancedLookAroundReset, 45f, 45f, 150f, 150f);
					float NewDirX = Angles.x;
					float NewDirY = Angles.y;
					float ElevationGun = (this.plh != null) ? this.plh.GetCurrentGunElevation() : 0f;
					// Pitch is the heli pitch plus the crosshair offset, minus gun elevation and
					// default tangage, plus the look offset.
					float shiftAngleX = this.offsetAngleAimDifference - ElevationGun - this.perf.defaultTangage;
					float DirX = heli.position.direction.x + shiftAngleX + NewDirX;
					if (Mathf.Abs(heli.position.yawAcceleration) > this.shiftIfMovingYThreshold)
					{
						// Between thresholds the target scales linearly: |acceleration| 22.5 gives
						// (1 - 17.5/40) * 30 ≈ 16.9 degrees, signed by yawSpeed. It moves toward
						// that target at 15 degrees per second.
						float DesiredRelativeRotateArround = (Mathf.Abs(heli.position.yawAcceleration) < this.shiftIfMovingYThresholdLimit) ? ((1f - (this.shiftIfMovingYThresholdLimit - Mathf.Abs(heli.position.yawAcceleration)) / this.shiftIfMovingYThresholdLimit) * (this.shiftIfMovingYMaximum * Mathf.Sign(heli.position.yawSpeed))) : (this.shiftIfMovingYMaximum * Mathf.Sign(heli.position.yawSpeed));
						this.shiftIfMovingY = Mathf.MoveTowards(this.shiftIfMovingY, DesiredRelativeRotateArround, this.shiftIfMovingYMaximum * Time.deltaTime / 2f);
					}
					else
					{
						// Decay speed grows with the current shift: 19.5 degrees per second at 0,
						// up to 39 at the 30 degree cap.
						this.shiftIfMovingY = Mathf.MoveTowards(this.shiftIfMovingY, 0f, (1f - 0.5f * (this.shiftIfMovingYMaximum - Mathf.Abs(this.shiftIfMovingY)) / this.shiftIfMovingYMaximum) * this.shiftIfMovingYMaximum * Time.deltaTime * 1.3f);
					}
					if (GameSettings.AdvancedCameraLerp != 0f)
					{
						// Maps the setting to a per-frame lerp: 0.5 gives 0.52 and 1 gives 0.04. A
						// setting of 0 leaves snapping.
						lerpRot = 0.96f * (1f - GameSettings.AdvancedCameraLerp) + 0.04f;
					}
					// Yaw is the model yaw plus the look offset; the two-component vector leaves z
					// at 0 before the mask is applied.
					Direction += Vector3.Scale(new Vector3(DirX, model.transform.eulerAngles.y + NewDirY), Shift);
					if (!isOwnModel && GameSettings.ThirdPersonCameraTilt)
					{
						Direction.z = heli.position.direction.z;
					}
					else
					{
						Direction.z = 0f;
					}
				}
			}
			else if (Shift != Vector3.zero)
			{
				Vector3 angle = this.GetAngle(GameSettings.Sensitivity3DCoefficient, this.regularVertical, this.regularHorizontal, 65f, -45f);
				// Simple control adds the per-frame delta to the current angles, masked by Shift.
				Direction += Vector3.Scale(base.transform.eulerAngles + angle, Shift);
				if (!isOwnModel && GameSettings.ThirdPersonCameraTilt)
				{
					// Roll eases toward the heli roll at 15 degrees per second, only when a local
					// helicopter is attached and tilt is enabled.
					Direction.z = Mathf.MoveTowardsAngle(Direction.z, heli.position.direction.z, 15f * Time.deltaTime);
				}
				else
				{
					Direction.z = 0f;
				}
			}
			Quaternion finalStart = base.transform.rotation;
			// A partial mask (Course) builds a lerp start that mixes target and current axes;
			// Fixed keeps the whole current rotation.
			if (OnlyStatic != Vector3.one && OnlyStatic != Vector3.zero)
			{
				Vector3 mixEulerAngles = finalStart.eulerAngles;
				mixEulerAngles = new Vector3(((OnlyStatic.x == 0f) ? Direction.x : mixEulerAngles.x), ((OnlyStatic.y == 0f) ? Direction.y : mixEulerAngles.y), ((OnlyStatic.z == 0f) ? Direction.z : mixEulerAngles.z));
				finalStart = Quaternion.Euler(mixEulerAngles);
			}
			Quaternion finalEnd = Quaternion.Euler(Direction);
			// Fixed and Course always ease at FollowLerpValue; Free uses the advanced lerp if set,
			// otherwise it snaps.
			if (OnlyStatic != Vector3.zero)
			{
				base.transform.rotation = Quaternion.Lerp(finalStart, finalEnd, this.FollowLerpValue);
			}
			else if (lerpRot != 1f)
			{
				base.transform.rotation = Quaternion.Lerp(finalStart, finalEnd, lerpRot);
			}
			else
			{
				base.transform.rotation = finalEnd;
			}
			// Past 120 degrees from upright, the rig is rebuilt around world up with the same
			// forward direction.
			if (Vector3.Angle(base.transform.up, Vector3.up) > 120f)
			{
				base.transform.rotation = Quaternion.LookRotation(base.transform.forward, Vector3.up);
			}
			this.cameraObject.localEulerAngles = new Vector3(0f, 0f, 0f);
			base.transform.position = model.transform.position;
			this.aimAxis.position = base.transform.position;
			this.aimAxis.eulerAngles = new Vector3(base.transform.eulerAngles.x, base.transform.eulerAngles.y, 0f);
		}

		private void MoveCameraSpecial(ModelBehaviour model, HeliData heli)
		{
			float shiftAmount = 0f;
			// Shake appears only with weapon 4 while the heading lags the control yaw. Below 2
			// degrees there is none, and from 2 to 6 degrees it ramps linearly; a 4 degree lag
			// gives 0.5, then times 0.45, the vibration setting and forward speed over its limit.
			if (this.plh != null && this.plh.GetCurrentWeapon() == 4)
			{
				float diff = Mathf.Abs(Mathf.DeltaAngle(heli.position.direction.y, heli.control.actualY));
				float DiffIndicationMin = 2f;
				float DiffIndicationMiddle = 6f - DiffIndicationMin;
				shiftAmount = ((diff > DiffIndicationMin) ? (Mathf.Min(diff - DiffIndicationMin, DiffIndicationMiddle) / DiffIndicationMiddle) : 0f) * 0.45f * this.hinfo.SpecialVibrationOnMaxSpeed * Mathf.Abs(heli.position.GetForwardSpeed()) / this.perf.horForwSpeed.limit;
			}
			if (this.hitDetector != null)
			{
				float lastDmg = this.hitDetector.LastTimeDamaged;
				// Damage shake fades linearly over 5 seconds; one second after a hit it is 0.8 *
				// 0.34 * vibration. The stronger of the two shakes wins.
				if (Time.time > lastDmg && Time.time - lastDmg < 5f)
				{
					float damageFade = Mathf.Max(0f, 1f - (Time.time - lastDmg) / 5f);
					float DmgShiftAmount = 0.34f * damageFade * this.hinfo.SpecialVibrationOnMaxSpeed;
					shiftAmount = Mathf.Max(shiftAmount, DmgShiftAmount);
				}
			}
			// Perlin noise in 0..1 is mapped to roughly -1..1; the X shake is scaled by 0.7.
			float RelativeShiftX = 0.7f * shiftAmount * (1f - 2f * Mathf.PerlinNoise(Time.time, 0f));
			float RelativeShiftY = shiftAmount * (1f - 2f * Mathf.PerlinNoise(this.randomOffset + Time.time, 0f));
			base.transform.position = model.transform.position;
			this.aimAxis.position = base.transform.position;
			if (GameSettings.IsAdvancedControl)
			{
				// The FOV ratio slows the look when zoomed: special FOV 10 over simple 60 gives
				// about 0.167. There is no auto-reset here, and the shake is applied only in the
				// simple-control branch.
				float zoomCoef = (this.CameraMode.IsFarView ? this.hinfo.SpecialFovFar : this.hinfo.SpecialFovClose) / this.hinfo.SimpleFOV;
				Vector2 Angles = this.GetAngleAdvanced(zoomCoef, false, 60f, 45f, this.SpecialViewSettings.MaxRotateSector, this.SpecialViewSettings.MaxRotateSector);
				float DirX = heli.position.direction.x + Angles.x;
				float DirY = heli.position.direction.y + Angles.y;
				base.transform.rotation = Quaternion.Euler(DirX, DirY, 0f);
			}
			else
			{
				Vector2 Angles = this.GetAngle(GameSettings.Sensitivity3DCoefficient, this.specialVertical, this.specialHorizontal, 65f, -45f);
				float AngleX = Angles.x;
				float AngleY = Angles.y;
				// The previous shake is removed, the input delta is added, yaw is kept within
				// MaxRotateSector of the heli heading, and then the new shake is applied and
				// stored.
				float DirX = base.transform.eulerAngles.x - this.specialShake.x + AngleX;
				float DirY = this.ClampAngle(heli.position.direction.y, base.transform.eulerAngles.y - this.specialShake.y + AngleY, this.SpecialViewSettings.MaxRotateSector);
				base.transform.rotation = Quaternion.Euler(DirX + RelativeShiftX, DirY + RelativeShiftY, 0f);
				this.specialShake = new Vector2(RelativeShiftX, RelativeShiftY);
			}
			// The camera child takes the heli roll, while AimAxis drops it.
			this.cameraObject.localEulerAngles = new Vector3(0f, 0f, heli.position.direction.z);
			this.aimAxis.eulerAngles = new Vector3(base.transform.eulerAngles.x, base.transform.eulerAngles.y, 0f);
		}

		private void MoveCameraFirstPerson(ModelBehaviour model, HeliData heli)
		{
			float aimDifference;
			if (GameSettings.IsAdvancedControl)
			{
				Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f));
				aimDifference = Vector3.Angle(ray.direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).direction);
				base.transform.position = model.transform.position;
				this.aimAxis.position = base.transform.position;
				// The far view is locked to the heli's forward direction: pitch comes from heli
				// pitch, crosshair offset, gun elevation and default tangage, and yaw from the
				// model.
				if (this.CameraMode.IsFarView)
				{
					base.transform.position = model.transform.position;
					float ElevationGun = (this.plh != null) ? this.plh.GetCurrentGunElevation() : 0f;
					float DirX = aimDifference - ElevationGun - this.perf.defaultTangage;
					DirX = heli.position.direction.x + DirX;
					base.transform.rotation = Quaternion.Euler(DirX, model.transform.eulerAngles.y, 0f);
					this.aimAxis.position = base.transform.position;
					this.aimAxis.eulerAngles = new Vector3(DirX, model.transform.eulerAngles.y, 0f);
					this.cameraObject.localEulerAngles = new Vector3(0f, 0f, heli.position.direction.z);
				}
				else
				{
					// The close view looks around within the current gun's turret limits. With no
					// GunController or turret, every limit is 0 and the view stays forward.
					float zoomCoef = this.hinfo.CockpitFovClose / this.hinfo.SimpleFOV;
					GunController TargetGun = PhotonLauncher.Instance.CurrentLocalHelicopter.GetCurrentWeaponComponent() as GunController;
					float leftMaxAngle = 0f;
					float rightMaxAngle = 0f;
					float upMaxAngle = 0f;
					float downMaxAngle = 0f;
					if (TargetGun != null && TargetGun.htc != null)
					{
						leftMaxAngle = TargetGun.htc.leftMaxAngle;
						rightMaxAngle = TargetGun.htc.rightMaxAngle;
						upMaxAngle = TargetGun.htc.upMaxAngle;
						downMaxAngle = TargetGun.htc.downMaxAngle;
					}
					Vector2 Angles = this.GetAngleAdvanced(zoomCoef, false, downMaxAngle, upMaxAngle, leftMaxAngle, rightMaxAngle);
					float NewDirX = Angles.x;
					float NewDirY = Angles.y;
					float ElevationGun = (this.plh != null) ? this.plh.GetCurrentGunElevation() : 0f;
					float DirX = aimDifference - ElevationGun - this.perf.defaultTangage;
					DirX = heli.position.direction.x + DirX + NewDirX;
					float DirY = heli.position.direction.y + NewDirY;
					base.transform.rotation = Quaternion.Euler(DirX, DirY, 0f);
					this.aimAxis.eulerAngles = new Vector3(base.transform.eulerAngles.x, base.transform.eulerAngles.y, 0f);
				}
				this.cameraObject.localEulerAngles = new Vector3(0f, 0f, heli.position.direction.z);
				this.firstPersonAim = this.ConstructFirstPersonDesiredAim(aimDifference);
				return;
			}
			float TargetMax = this.perf.tangageAngleDown;
			float TargetMin = -this.perf.tangageAngleUp;
			Vector2 HudAngles = this.GetAngle(GameSettings.SensitivityFirstPersonCoefficient, this.hudVertical, this.hudHorizontal, TargetMax, TargetMin);
			float relAngleX = HudAngles.x;
			float RelAngleY = HudAngles.y;
			Ray offsetRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f));
			aimDifference = Vector3.Angle(offsetRay.direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)).direction);
			float RealMouseRotationX = relAngleX;
			this.desiredX += RealMouseRotationX;
			// While landing, the aim pitch is not changed by input.
			float AimDirX = (!heli.position.landing) ? (this.aimAxis.eulerAngles.x + relAngleX) : this.aimAxis.eulerAngles.x;
			base.transform.position = model.transform.position;
			this.aimAxis.position = base.transform.position;
			// Outside look-around (or in far view) the rig stays locked forward and only AimAxis
			// turns, held within 90 degrees of yaw of the rig.
			if (!ReadInputScript.IsLookingAroundStatic() || this.CameraMode.IsFarView)
			{
				float GunElevation = (this.plh != null) ? this.plh.GetCurrentGunElevation() : 0f;
				float RelDirX = aimDifference - GunElevation - this.perf.defaultTangage;
				base.transform.rotation = Quaternion.Euler(heli.position.direction.x + RelDirX, model.transform.eulerAngles.y, 0f);
				float newAngleY = this.ClampAngle(base.transform.eulerAngles.y, this.aimAxis.eulerAngles.y + RelAngleY, 90f);
				this.aimAxis.eulerAngles = new Vector3(AimDirX, newAngleY, 0f);
			}
			else
			{
				// DeltaAngle brings the offsets into -180..180 so the turret clamps work across
				// the 0/360 seam.
				float RelDirX = Mathf.DeltaAngle(heli.position.direction.x, base.transform.eulerAngles.x + relAngleX);
				float DirY = Mathf.DeltaAngle(heli.position.direction.y, base.transform.eulerAngles.y + RelAngleY);
				GunController TargetGun = PhotonLauncher.Instance.CurrentLocalHelicopter.GetCurrentWeaponComponent() as GunController;
				float leftMaxAngle = 0f;
				float rightMaxAngle = 0f;
				float upMaxAngle = 0f;
				float downMaxAngle = 0f;
				if (TargetGun != null && TargetGun.htc != null)
				{
					leftMaxAngle = TargetGun.htc.leftMaxAngle;
					rightMaxAngle = TargetGun.htc.rightMaxAngle;
					upMaxAngle = TargetGun.htc.upMaxAngle;
					downMaxAngle = TargetGun.htc.downMaxAngle;
				}
				RelDirX = Mathf.Clamp(RelDirX, -upMaxAngle, downMaxAngle);
				DirY = Mathf.Clamp(DirY, -leftMaxAngle, rightMaxAngle);
				base.transform.rotation = Quaternion.Euler(heli.position.direction.x + RelDirX, heli.position.direction.y + DirY, 0f);
				this.aimAxis.eulerAngles = new Vector3(base.transform.eulerAngles.x, base.transform.eulerAngles.y, 0f);
			}
			this.cameraObject.localEulerAngles = new Vector3(0f, 0f, heli.position.direction.z);
			this.firstPersonAim = this.ConstructFirstPersonDesiredAim(aimDifference);
		}

		private Vector3 ConstructFirstPersonDesiredAim(float aimDifference)
		{
			// Subtracting the offset pitches the ray up from AimAxis by the crosshair angle.
			Vector3 rayDirection = Quaternion.Euler(this.aimAxis.eulerAngles.x - aimDifference, this.aimAxis.eulerAngles.y, 0f) * Vector3.forward;
			RaycastHit hitinfo;
			Vector3 desiredAim = Vector3.zero;
			// The ray starts 20 units ahead of the camera, so anything closer is ignored. The
			// recorded distance is measured from the camera and includes those 20 units.
			if (Physics.Raycast(this.cameraObject.position + rayDirection * 20f, rayDirection, out hitinfo, CameraAim.CheckLayerDistance))
			{
				desiredAim = hitinfo.point;
				this.lastFirstPersonAimDistance = Vector3.Distance(desiredAim, this.cameraObject.position);
			}
			else
			{
				// On a miss the aim point lies at CheckLayerDistance along the ray.
				desiredAim = this.cameraObject.position + rayDirection * CameraAim.CheckLayerDistance;
			}
			return desiredAim;
		}

		/// <summary>
		/// Returns desired unless it lies more than maxDev from angle; then it moves desired to the
		/// boundary on its side. Example: angle 10, desired 120, maxDev 90 gives DeltaAngle -110,
		/// so the result is 100. With angle 350 it returns 440, which Euler reads as 80.
		/// </summary>
		private float ClampAngle(float angle, float desired, float maxDev)
		{
			if (Mathf.Abs(Mathf.DeltaAngle(desired, angle)) > maxDev)
			{
				if (Mathf.DeltaAngle(desired, angle) > 0f)
				{
					desired = angle - maxDev;
				}
				else
				{
					desired = angle + maxDev;
				}
			}
			return desired;
		}

		/// <summary>
		/// One value raises both the camera far clip and the tree distance; callers pass 0 for
		/// views without the extra range.
		/// </summary>
		private void SetVisibilityAddition(float value)
		{
			EnhancedCameraQuality.SetAdditionalFarClip(value);
			EnhancedTerrainQuality.SetAdditionalTreeDistance(value);
		}
	}
