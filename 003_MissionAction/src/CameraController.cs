/*
 * Moves a camera rig that follows one helicopter model in third-person, cockpit or special weapon
 * view, with a None state after the model dies. ModelToFollow attaches a model and enters
 * third-person view; ModelDead detaches it and can start a coroutine that first watches the wreck
 * and then the killer. An outside caller runs CameraUpdate every frame, which picks a Move method
 * by viewState. The Move methods read input through GetAngle (per-frame deltas) or
 * GetAngleAdvanced and ProcessAdvancedLook (accumulated offsets), rotate this transform and copy
 * the result onto the aim axis. Each view switch goes through ChangeView, re-points the camera at
 * the previous aim point, sets visibility additions and raises OnViewChanged.
 */
using UnityEngine;
using System.Collections;
using System;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Free, Fixed and Course are the spectator modes. Total only gives the count used to cycle
    /// them modulo 3, so it is never selected.
    /// </summary>
    public enum SpectateMode
    {
        Free,
        Fixed,
        Course,
        Total
    }
    /// <summary>
    /// Set to Free in Start and changed only by the Spectate Mode button while a remote helicopter
    /// is followed (plh null).
    /// </summary>
    public SpectateMode CurrentSpecteMode { get; private set; }

    /// <summary>
    /// Starts as an empty lambda so ModelDead can invoke it without a null check. ModelDead invokes
    /// it last, after every reference has been cleared.
    /// </summary>
    public static Action OnFollowingModelDead = () => { }; //this action is used in PhotonLauncher to reset its internal cockpit/thirdperson mode
    /// <summary>
    /// Invoked at the start of every CameraUpdate, before the view-specific movement runs.
    /// </summary>
    public static Action BeforeCameraMoves = () => { }; //Used in PhotonLauncher to reform cameracoeff (zoom)

    public static readonly string CameraBaseObjectName = "CameraCenter";


    private Transform defaultDirection;
    private ModelBehaviour modelBeh;
    /// <summary>
    /// The CameraBump found in the children in Start. Its first child is the real camera object
    /// (cameraObject), whose local roll the Move methods set each frame.
    /// </summary>
    private CameraBump cameraOffset;
    private Transform cameraObject;
    private Transform _aimAxis;
    /// <summary>
    /// Chosen once between 4 and 10 in Start. It shifts the Perlin sample for the yaw shake in
    /// MoveCameraSpecial so that it differs from the pitch shake.
    /// </summary>
    private float randomOffset;

    /// <summary>
    /// Looks up a scene object named "AimAxis" on first access and caches it. That object must
    /// exist before the first use, because GameObject.Find returns null otherwise.
    /// </summary>
    private Transform aimAxis
    {
        get
        {
            if (_aimAxis == null)
                _aimAxis = GameObject.Find("AimAxis").transform;
            return _aimAxis;
        }
        set
        {
            _aimAxis = value;
        }
    }

    /// <summary>
    /// Rewired player 0, fetched in Start. Every input action below is read from it by name.
    /// </summary>
    private Rewired.Player playerInput;

    /// <summary>
    /// Component on cameraObject that receives the FOV and mode changes. Its IsFarView flag selects
    /// the zoom-dependent branches.
    /// </summary>
    private CameraMode CameraMode;
    private ISpecialViewArmament SpecialViewSettings;

    /// <summary>
    /// Rate factor pairs passed to GetAngle as vertical and horizontal factors: regular for
    /// third-person, hud for cockpit, special for special view.
    /// </summary>
    private float regularHorizontal = 90;
    private float regularVertical = 45;

    private float hudHorizontal = 30;
    private float hudVertical = 15;

    private float specialHorizontal = 20;
    private float specialVertical = 20;

    /// <summary>
    /// Fraction of the remaining gap closed each frame. For example, 100 units away the first frame
    /// moves 7 units. Rotations in the death coroutine use half of it.
    /// </summary>
    private float FollowLerpValue = 0.07f;

    /// <summary>
    /// The killer is shown only if its centre is within this distance of the camera when the
    /// wreck-watching phase ends.
    /// </summary>
    private float radiusToShowEnemy = 1250;

    public enum ViewMode
    {
        None,
        Third,
        Cockpit,
        Special,
    }

    public bool IsThirdPerson { get { return viewState == ViewMode.Third; } }
    public bool IsCockpit { get { return viewState == ViewMode.Cockpit; } }
    public bool IsSpecial { get { return viewState == ViewMode.Special; } }

    /// <summary>
    /// beforeSpecialState is written only on the transition into Special. Repeated IntoSpecial
    /// calls therefore keep the earlier mode, and CloseSpecial can return to it.
    /// SpecialViewSettings is always overwritten, so it becomes null for every non-special mode.
    /// </summary>
    private void ChangeView(ViewMode to, ISpecialViewArmament viewSettings = null)
    {
        SpecialViewSettings = viewSettings;
        if(to == ViewMode.Special && viewState != ViewMode.Special)
        {
            beforeSpecialState = viewState;
        }
        viewState = to;
    }
    private HelicopterInfo hinfo;
    private PhotonLocalHelicopter plh;
    private HitDetector hitDetector;
    /// <summary>
    /// Starts as None. CameraUpdate sends None to the third-person mover through its default case.
    /// </summary>
    private ViewMode viewState = ViewMode.None;
    /// <summary>
    /// Position of the cockpit marker in the model's local space, computed once per ModelToFollow
    /// and passed to the HUD camera modes.
    /// </summary>
    private Vector3 cockpitCameraPosition;
    private NewFlightPerf perf;
    private ViewMode beforeSpecialState = ViewMode.None;


    /// <summary>
    /// Needs a CameraBump in the children whose first child carries a CameraMode, otherwise these
    /// lookups throw.
    /// </summary>
    void Start()
    {
        CurrentSpecteMode = SpectateMode.Free;

        cameraOffset = base.GetComponentInChildren<CameraBump>();
        cameraObject = cameraOffset.transform.GetChild(0);
        this.CameraMode = cameraObject.GetComponent<CameraMode>();

        randomOffset = UnityEngine.Random.Range(4f, 10f);

        playerInput = Rewired.ReInput.players.GetPlayer(0);
    }

    /// <summary>
    /// pl must not be null, because GetHelicopterInfo is called on it. hinfo and perf must be set
    /// before IntoThird, which reads hinfo.SimpleFOV. The previous model's camera is disabled first
    /// so that only one model has it enabled. plh stays null for a remote helicopter, and
    /// MoveCameraThirdPerson treats that as spectating.
    /// </summary>
    public void ModelToFollow(ModelBehaviour mb, Transform dd, PhotonHelicopterBase pl)
    {
        if (modelBeh != null) modelBeh.DisableCamera();
        plh = pl as PhotonLocalHelicopter;
        modelBeh = mb;
        hinfo = pl.GetHelicopterInfo();

        // Stores the marker relative to the model, so the cockpit camera keeps its place in the
        // helicopter's frame as the helicopter moves.
        cockpitCameraPosition = modelBeh.transform.InverseTransformPoint(dd.position);

        perf = modelBeh.GetFlightPerformance();
        modelBeh.EnableCamera(this);
        CameraMode.SetParameters(hinfo);
        cameraOffset.RefreshPosition(modelBeh.perf.RadiusLanding);

        // Aligns the rig to the model's yaw and zeroes pitch and roll, so the first frame starts
        // level behind the model.
        transform.rotation = Quaternion.Euler(0, modelBeh.transform.eulerAngles.y, 0);

        IntoThird();

        // Only a local helicopter supplies a hitDetector. MoveCameraSpecial uses it for damage
        // shake.
        if (pl is PhotonLocalHelicopter)
        {
            Debug.Log("CameraController.ModelToFollow attached to local helicopter");
            hitDetector = (pl as PhotonLocalHelicopter).hitDetector;
        }
        else
        {
            Debug.Log("CameraController.ModelToFollow attached to remote helicopter, plh is null = " + (plh == null));
            hitDetector = null;
        }
    }

    /// <summary>
    /// IntoThird runs while hinfo is still set, because it reads it. The coroutine takes
    /// plh.transform before plh is cleared, so plh must be non-null whenever follow is true.
    /// IntoNone runs after plh is nulled, which skips RenderAsUsual there.
    /// </summary>
    public void ModelDead(bool follow = false, int killer = 0) 
    {
        IntoThird();
        if(follow)
        {
            StartCoroutine(LookAtDeadModelForAWhile(plh.transform, 3f, killer));
        }
        hinfo = null;
        plh = null;
        modelBeh = null;
        perf = null;
        IntoNone();
        CameraMode.SetParameters(null);
        OnFollowingModelDead();
    }

    IEnumerator LookAtDeadModelForAWhile(Transform deadModel, float timeToFollow, int killer = 0)
    {
        // Waits one frame so that ModelDead has cleared plh and modelBeh before the loop condition
        // is first checked.
        yield return null;
        var timeToStop = Time.time + timeToFollow;
        var timeToStopMoving = Time.time + 0.3f;
        // Runs for up to timeToFollow seconds. It stops early if a new model is followed (plh or
        // modelBeh set again) or if the wreck's transform is destroyed.
        while(timeToStop > Time.time && (plh == null && modelBeh == null && deadModel != null))
        {
            
            var desiredLook = Quaternion.LookRotation(deadModel.position - transform.position);
            // Applies Mathf.Clamp(-25, 25) to the look pitch's euler value and drops the roll.
            var desiredLookXandY = Quaternion.Euler(Mathf.Clamp(desiredLook.eulerAngles.x, -25, 25), desiredLook.eulerAngles.y, 0);
            transform.rotation = Quaternion.Lerp(transform.rotation, desiredLookXandY, FollowLerpValue / 2);
            // The rig slides toward the wreck only during the first 0.3 seconds and afterwards
            // only turns.
            if (Time.time < timeToStopMoving)
                transform.position = Vector3.Lerp(transform.position, deadModel.position, FollowLerpValue);
            yield return null;
        }
        // A killer id of 0 skips the killer shot.
        if (killer != 0)
        {
            //find killer
            PhotonHelicopterBase enemyHelo = Battlefield.GetPhotonHelicopter(killer);
            if(enemyHelo != null && Vector3.Distance(enemyHelo.GetCenterPosition(),transform.position) < radiusToShowEnemy)
            {
                // right is true when the enemy's right vector is closer in angle to the last light
                // direction than its left vector. The camera is then placed 7 units on the enemy's
                // left, looking along its right vector; when right is false the sides swap.
                bool right = Vector3.Angle(enemyHelo.transform.right, PhotonLauncher.Ref.LastLightWorldDirection) < Vector3.Angle(-enemyHelo.transform.right, PhotonLauncher.Ref.LastLightWorldDirection) ? true : false;
                //focus on enemy
                var timeToLookAtEnemy = Time.time + 5;
                // Holds the enemy shot for up to 5 seconds. It stops early if a new model is
                // followed, or if the enemy is destroyed or dead.
                while (timeToLookAtEnemy > Time.time && (plh == null && modelBeh == null && enemyHelo != null && !enemyHelo.IsDead()))
                {
                    var desiredPosition = enemyHelo.transform.position  - (right ? enemyHelo.transform.right :  - enemyHelo.transform.right) * 7f ;
                    var desiredLook = Quaternion.LookRotation(enemyHelo.transform.position - desiredPosition);
                    // Only the yaw of the look rotation is used, so the camera stays level on the
                    // enemy.
                    var desiredLookY = Quaternion.Euler(0, desiredLook.eulerAngles.y, 0);
                    // Beyond 20 units the rig moves 7% closer each frame, and within 20 units it
                    // snaps onto the spot.
                    if(Vector3.Distance(transform.position, desiredPosition) > 20f)
                    {
                        transform.position = Vector3.Lerp(transform.position, desiredPosition, FollowLerpValue);
                    }
                    else
                    {
                        transform.position = desiredPosition;
                    }
                    transform.rotation = Quaternion.Lerp(transform.rotation, desiredLookY, FollowLerpValue / 2);
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Ends following without a mode switch on CameraMode. The visibility addition returns to 0 and
    /// listeners get the None state.
    /// </summary>
    public void IntoNone()
    {
        if (plh != null)
            plh.RenderAsUsual();
        ChangeView(ViewMode.None);
        SetVisibilityAddition(0);
        OnViewChanged(viewState, SpecialViewSettings, CameraMode.IsFarView);
    }

    /// <summary>
    /// Needs hinfo to be set. The aim point is read before the FOV changes, and
    /// CameraHasChangedRefreshAim then points the new camera back at it. This order keeps the same
    /// point on screen across the switch. Third-person is the only view that enables the camera
    /// bump.
    /// </summary>
    public void IntoThird()
    {
        if (plh != null)
            plh.RenderAsUsual();

        ChangeView(ViewMode.Third);

        var previosAim = CameraAim.Aim;

        CameraMode.CameraModeSimple(hinfo.SimpleFOV);
        CameraHasChangedRefreshAim(previosAim);

        cameraOffset.EnableBump();
        SetVisibilityAddition(0);

        OnViewChanged(viewState, SpecialViewSettings, CameraMode.IsFarView);
    }

    /// <summary>
    /// For the local helicopter only shadows are drawn, so the cockpit camera is not blocked by the
    /// model. The camera starts in far HUD mode at the stored cockpit position.
    /// </summary>
    public void IntoCockpit()
    {
        if (plh != null)
            plh.RenderOnlyShadows();

        ChangeView(ViewMode.Cockpit);

        var previousAim = CameraAim.Aim;

        CameraMode.CameraModeHUDFar(cockpitCameraPosition, hinfo.CockpitFovFar);
        CameraHasChangedRefreshAim(previousAim);

        cameraOffset.DisableBump();
        SetVisibilityAddition(0);

        OnViewChanged(viewState, SpecialViewSettings, CameraMode.IsFarView);
    }

    /// <summary>
    /// specialShake is reset so that the first MoveCameraSpecial frame subtracts no shake left over
    /// from an earlier special view. The far ATGM visibility addition applies because the view
    /// opens in far mode.
    /// </summary>
    public void IntoSpecial(ISpecialViewArmament viewSettings)
    {

        if (plh != null)
            plh.RenderOnlyShadows();

        ChangeView(ViewMode.Special, viewSettings);
        specialShake = Vector2.zero;
        var previousAim = CameraAim.Aim;

        CameraMode.CameraModeATGMFar(viewSettings, hinfo.SpecialFovFar);
        CameraHasChangedRefreshAim(previousAim);

        cameraOffset.DisableBump();
        SetVisibilityAddition(Singleton<MatchLogic>.Instance.SkyScanner.ATGMVisibilityAdditionForCamera);

        OnViewChanged(viewState, SpecialViewSettings, CameraMode.IsFarView);
    }

    /// <summary>
    /// Returns to the cockpit only if the cockpit was active before Special. Any other earlier
    /// state, including None, goes to third-person.
    /// </summary>
    public void CloseSpecial()
    {
        if (beforeSpecialState == ViewMode.Cockpit)
            IntoCockpit();
        else
            IntoThird();
    }

    /// <summary>
    /// Switches between third-person and cockpit. In Special the view is not changed here; the
    /// current local helicopter is asked to change weapon. None ignores the toggle.
    /// </summary>
    public void ViewToggle()
    {
        switch (viewState)
        {
            case ViewMode.None:
                break;
            case ViewMode.Cockpit:
                IntoThird();
                break;
            case ViewMode.Third:
                IntoCockpit();
                break;
            case ViewMode.Special:
                PhotonLauncher.Ref.CurrentLocalHelicopter.ChangeWeaponFromSpecialView();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Updated only when the first-person aim ray hits something, so after a miss it keeps the last
    /// hit distance (1000 at start).
    /// </summary>
    [HideInInspector]
    public float lastFirstPersonAimDistance = 1000f;

    /// <summary>
    /// Special and Cockpit toggle between far and close. The visibility addition is then chosen
    /// from the new IsFarView value, and listeners are told. Cockpit can always zoom back out, but
    /// it zooms in only when hinfo allows it. For example, in far cockpit view with
    /// IsCockpitZoomAllowed false, nothing happens. Third-person and None ignore the call.
    /// </summary>
    public void ViewToggleZoom()
    {
        switch (viewState)
        {
            case ViewMode.Special:
                CameraMode.ToggleATGMmode(hinfo.SpecialFovFar, hinfo.SpecialFovClose);
                if(this.CameraMode.IsFarView)
                {
                    SetVisibilityAddition(Singleton<MatchLogic>.Instance.SkyScanner.ATGMVisibilityAdditionForCamera);
                }
                else
                {
                    SetVisibilityAddition(Singleton<MatchLogic>.Instance.SkyScanner.ATGMCloseVisibilityAdditionForCamera);
                }
                OnViewChanged(viewState, SpecialViewSettings, this.CameraMode.IsFarView);
                break;

            case ViewMode.Cockpit:
                if(!this.CameraMode.IsFarView || this.hinfo.IsCockpitZoomAllowed)
                {
                    this.CameraMode.ToggleHUDMode(this.cockpitCameraPosition, hinfo.CockpitFovFar, hinfo.CockpitFovClose);
                    if (this.CameraMode.IsFarView)
                    {
                        SetVisibilityAddition(Singleton<MatchLogic>.Instance.SkyScanner.ATGMVisibilityAdditionForCamera);
                    }
                    else
                    {
                        SetVisibilityAddition(Singleton<MatchLogic>.Instance.SkyScanner.ATGMCloseVisibilityAdditionForCamera);
                    }
                    OnViewChanged(viewState, SpecialViewSettings, this.CameraMode.IsFarView);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The cockpit aim is the raycast result of the last MoveCameraFirstPerson frame, which is the
    /// zero vector until the first such frame. Special uses the far aim, and every other state uses
    /// the regular aim.
    /// </summary>
    public Vector3 GetCurrentAimPoint()
    {
        switch (viewState)
        {
            case ViewMode.Cockpit:
                return firstPersonAim;
            case ViewMode.Special:
                return CameraAim.FarAim;
            default:
                return CameraAim.Aim;
        }
    }

    /// <summary>
    /// Divisors that turn the tobiiHead values into fractions of the look range in
    /// GetAngleAdvanced. For example, tobiiHeadY 20 gives half of the larger horizontal limit.
    /// </summary>
    float tobiiHeadMaximumX = 55f;
    float tobiiHeadMaximumY = 40f;

    /// <summary>
    /// advancedLookX and advancedLookY hold the accumulated look offsets in degrees: X is vertical,
    /// within ±45, and Y is horizontal, within ±150. They persist between frames. The Direction
    /// fields hold only this frame's raw input direction. advancedLookLastRequest is the time of
    /// the last look input, used for the auto-reset timeout. The base change speed is 30 degrees
    /// per second.
    /// </summary>
    float advancedLookXLimit = 45;
    float advancedLookYLimit = 150;
    float advancedLookX;
    float advancedLookY;
    float advancedLookDirectionX;
    float advancedLookDirectionY;
    float advancedLookLastRequest;
    float advancedLookChangeSpeed = 30;


    /// <summary>
    /// Raised after each view or zoom change with the mode, the special settings (null outside
    /// Special) and the far-view flag.
    /// </summary>
    public static System.Action<CameraController.ViewMode, ISpecialViewArmament, bool> OnViewChanged = (a, b, c) => { /*see PhotonLauncher*/ };

    float maxRecordedTobiiHeadX;
    float maxRecordedTobiiHeadY;
    float tobiiHeadX;
    float tobiiHeadY;

    /// <summary>
    /// Computed once, on the first advanced third-person frame. A value of 0 means it has not been
    /// computed yet.
    /// </summary>
    float offsetAngleAimDifference;

    /// <summary>
    /// Called each frame with the followed model and its data. After the view-specific move, the
    /// camera bump is updated with the landing radius, the combined speed and the landing flag.
    /// </summary>
    public void CameraUpdate(ModelBehaviour model, Helicopters.HeliData heli)
    {
        BeforeCameraMoves();
        // None has no case of its own and falls into the third-person default.
        switch (viewState)
        {
            case ViewMode.Cockpit:
                MoveCameraFirstPerson(model, heli);
                break;
            case ViewMode.Special:
                MoveCameraSpecial(model, heli);
                break;
            default:
            case ViewMode.Third:
                MoveCameraThirdPerson(model, heli);
                break;
        }
        cameraOffset.CameraUpdate(model.perf.RadiusLanding, heli.position.GetCombinedSpeed(), heli.position.landing);
    }

    public void CameraHasChangedRefreshAim(Vector3 aimPoint)
    {
        // The angle between the ray through viewport point (0.5, 0.6) and the centre ray. The
        // pitch is raised by this angle so that the point above centre, not the centre, lands on
        // aimPoint. For example, a 3° difference and a 10° look pitch give 13°. Camera.main must
        // already carry the new FOV, which is why callers change CameraMode first.
        var difference = Vector3.Angle(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0)).direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)).direction);
        var desiredLook = Quaternion.LookRotation(aimPoint - cameraOffset.transform.position);
        transform.eulerAngles = new Vector3(desiredLook.eulerAngles.x + difference, transform.eulerAngles.y, 0);
        // The aim axis copies the new pitch and yaw, so aiming does not jump when the view
        // changes.
        aimAxis.transform.localEulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
    }

    private Vector2 GetAngleAdvanced(float zoomCoef = 1, bool autoReset = true, float downMax = 45, float upMax = 45, float leftMax = 150, float rightMax = 150)
    {
        // zoomCoef scales the look speed. Callers pass the current FOV divided by the simple FOV,
        // so zoomed-in views turn more slowly. Precision Mode divides it further by
        // PrecisionModeValue clamped to 1..10.
        float joystickControlCoef = zoomCoef;

        if (playerInput.GetButton("Precision Mode"))
        {
            joystickControlCoef *= 1f / Mathf.Clamp(GameSettings.PrecisionModeValue, 1, 10);
        }

        ProcessAdvancedLook(joystickControlCoef, autoReset); //sets advancedLookX and advancedLookY variables modified with keyboard

        // These are absolute offsets, not deltas. The x component is vertical (positive is down)
        // and the y component is horizontal.
        float newVerticalAngle = advancedLookX;
        float newHorizontalAngle = advancedLookY;

        float horizontalChange = Mathf.Max(leftMax, rightMax) * tobiiHeadY / tobiiHeadMaximumY;
        float verticalChange = Mathf.Max(upMax, downMax) * tobiiHeadX / tobiiHeadMaximumX;

        newVerticalAngle += verticalChange;
        newHorizontalAngle += horizontalChange;

        // Clamps to -upMax..downMax and -leftMax..rightMax. For example, an accumulated 30° with
        // all limits at 0 (no gun restriction) returns 0, so looking stays fixed.
        newVerticalAngle = Mathf.Clamp(newVerticalAngle, -upMax, downMax );
        newHorizontalAngle = Mathf.Clamp(newHorizontalAngle, -leftMax, rightMax);


        return new Vector2(newVerticalAngle, newHorizontalAngle);
    }

    /// <summary>
    /// Regular control. result is in *surface* coordinates
    /// </summary>
    private Vector2 GetAngle(float sensivity, float verticalFactor, float horizontalFactor, float allowedTangageMin = 65, float allowedTangageMax = -45)
    {
        // chatMode (room waiting, or the HUD not listening to the mouse) zeroes both outputs
        // below.
        bool chatMode = (PhotonStarter.Ref != null && PhotonStarter.Ref.IsRoomWaiting()) ||
            (IngameHUD.Ref != null && (!IngameHUD.Ref.CanListenMouse()));

        // Returns per-frame deltas: prec × sensitivity × factor × deltaTime × input. For example,
        // sensitivity 1, verticalFactor 90, input 1 and deltaTime 0.02 give a pitch of -1.8.
        // Advanced control reads this frame's raw direction from ProcessAdvancedLook, simple
        // control reads the Rewired aim axes, and any other control mode gives zero.
        float tangage = 0;
        float yaw = 0;
        float prec = 1;

        if (GameSettings.IsAdvancedControl)
        {
            tangage = -advancedLookDirectionX;
            yaw = advancedLookDirectionY;
        }
        else if (GameSettings.IsSimpleControl)
        {
            tangage = playerInput.GetAxis("Move Aim Vertical");
            yaw = playerInput.GetAxis("Move Aim Horizontal");
        }

        if (playerInput.GetButton("Precision Mode"))
        {
            prec = 1f / Mathf.Clamp(GameSettings.PrecisionModeValue, 1, 10);
        }

        float pitch = chatMode ? 0 : (prec * sensivity * -verticalFactor * Time.deltaTime * tangage);
        float roll = chatMode ? 0 : (prec * sensivity * horizontalFactor * Time.deltaTime * yaw);

        // Maps the local pitch from 0..360 to -180..180, so that 350° becomes -10° before the
        // limits are compared.
        float tan = transform.localEulerAngles.x;
        if (tan > 180f)
            tan -= 360f;
        // Pitching further down is blocked past allowedTangageMin (65 by default), and pitching
        // further up is blocked below allowedTangageMax (-45 by default). Movement back toward the
        // range is still allowed.
        if ((((tan > allowedTangageMin) && (pitch > 0)) || ((tan < allowedTangageMax) && (pitch < 0))))
            pitch = 0;
        return new Vector2(pitch, roll);
    }

    float shiftIfMovingY;

    float shiftIfMovingYThreshold = 5f;
    float shiftIfMovingYThresholdLimit = 40f;
    float shiftIfMovingYMaximum = 30f;

    /// <summary>
    /// Reads one look direction per frame. A full-axis look comes first while looking around;
    /// otherwise the first held directional button in this order wins. x is vertical (positive is
    /// down) and y is horizontal. Unlisted states set lookChanged to false.
    /// </summary>
    private void ProcessAdvancedLook(float precisionCoef = 1, bool autoReset = true)
    {
        float x = 0;
        float y = 0;
        bool lookChanged = true;

        bool chatMode = (PhotonStarter.Ref != null && PhotonStarter.Ref.IsRoomWaiting()) ||
            (IngameHUD.Ref != null && (!IngameHUD.Ref.CanListenMouse()));

        if (ReadInputScript.IsLookingAroundStatic())
        {
            x = -playerInput.GetAxis("Look Vertical Full Axis");
            y = playerInput.GetAxis("Look Horizontal Full Axis");
        }
        else if (playerInput.GetButton("Look Right"))
        {
            y = 1;
        }
        else if (playerInput.GetButton("Look Down-Right"))
        {
            x = 0.5f;
            y = 0.5f;
        }
        else if (playerInput.GetButton("Look Down"))
        {
            x = 1;
        }
        else if (playerInput.GetButton("Look Down-Left"))
        {
            x = 0.5f;
            y = -0.5f;
        }
        else if (playerInput.GetButton("Look Left"))
        {
            y = -1;
        }
        else if (playerInput.GetButton("Look Up-Left"))
        {
            x = -0.5f;
            y = -0.5f;
        }
        else if (playerInput.GetButton("Look Up"))
        {
            x = -1;
        }
        else if (playerInput.GetButton("Look Up-Right"))
        {
            x = -0.5f;
            y = 0.5f;
        }
        else
        {
            lookChanged = false;
        }

        bool changed = true;
        if (!chatMode)
        {
            // Holding a snap button sets yaw to ±90, and releasing it sets yaw back to 0. Left is
            // checked first, so it wins when both are held. While a snap is active, the whole
            // accumulation block below is skipped: the Direction fields keep their previous values
            // and Look Reset is ignored.
            if (playerInput.GetButtonDown("Snap Look Left"))
            {
                advancedLookY = -90;
            }
            else if (playerInput.GetButton("Snap Look Left"))
            {
                advancedLookY = -90;
            }
            else if (playerInput.GetButtonUp("Snap Look Left"))
            {
                advancedLookY = 0;
            }
            else if (playerInput.GetButtonDown("Snap Look Right"))
            {
                advancedLookY = 90;
            }
            else if (playerInput.GetButton("Snap Look Right"))
            {
                advancedLookY = 90;
            }
            else if (playerInput.GetButtonUp("Snap Look Right"))
            {
                advancedLookY = 0;
            }
            else
            {
                changed = false;
            }
        }
        else
        {
            changed = false;
        }

        if(!changed)
        {

            float lookAroundCoef = GameSettings.LookAroundCoefficient;
            // For example, precisionCoef 1 and LookAroundCoefficient 2 give 60 degrees per second,
            // which is 1.2° per 0.02-second frame.
            float actualChangeSpeed = precisionCoef * advancedLookChangeSpeed * lookAroundCoef;
            float timeout = GameSettings.LookAroundResetTimeout;

            if (lookChanged)
            {
                if (!chatMode)
                {
                    // In chat mode nothing accumulates. Because lookChanged is still true, the
                    // auto-reset branch is not entered either.
                    advancedLookLastRequest = Time.time;

                    advancedLookX = Mathf.Clamp(advancedLookX + x * actualChangeSpeed * Time.deltaTime, -advancedLookXLimit, advancedLookXLimit);
                    advancedLookY = Mathf.Clamp(advancedLookY + y * actualChangeSpeed * Time.deltaTime, -advancedLookYLimit, advancedLookYLimit);
                }
            }
            else
            {
                if (autoReset)
                {
                    // Only after timeout seconds without look input do the offsets ease back
                    // toward 0, at the same speed as manual looking.
                    if (Time.time - advancedLookLastRequest > timeout)
                    {
                        advancedLookX = Mathf.MoveTowardsAngle(advancedLookX, 0, actualChangeSpeed * Time.deltaTime);
                        advancedLookY = Mathf.MoveTowardsAngle(advancedLookY, 0, actualChangeSpeed * Time.deltaTime);
                    }
                }
            }

            advancedLookDirectionX = x;
            advancedLookDirectionY = y;

            // Look Reset zeroes both offsets at once, even in chat mode.
            if (playerInput.GetButton("Look Reset"))
            {
                advancedLookX = 0;
                advancedLookY = 0;
            }
        }
    }

    float desiredX;

    private Vector2 specialShake;

    private Vector3 firstPersonAim;

    /// <summary>
    /// Builds a target euler 'origin' plus two masks. setting chooses which input-driven components
    /// are added; setFrom chooses which components are lerped from the current rotation. The local
    /// helicopter gets full input with setFrom zero, which snaps or uses lerpCoefficient. Spectator
    /// modes: Free ignores input roll; Fixed lerps toward the heli's direction with no input;
    /// Course takes pitch from input and lerps toward the model's desiredY.
    /// </summary>
    private void MoveCameraThirdPerson(ModelBehaviour model, Helicopters.HeliData heli)
    {
        Vector3 origin = Vector3.zero;
        Vector3 setting = Vector3.one;
        Vector3 setFrom = Vector3.zero;


        // plh is null while a remote helicopter is followed, which enables the spectator modes.
        bool isFirstPersonVisible = plh == null; //other player's plane

        if (isFirstPersonVisible)
        {
            switch (CurrentSpecteMode)
            {
                case SpectateMode.Free:
                    setting = new Vector3(1, 1, 0);
                    break;
                case SpectateMode.Fixed:
                    origin = heli.position.direction;
                    setting = Vector3.zero;
                    setFrom = Vector3.one;
                    break;
                case SpectateMode.Course:
                    origin.y = modelBeh.GetLastControl().desiredY;
                    setting = new Vector3(1, 0, 0);
                    setFrom = new Vector3(0, 1, 1);
                    break;
                default:
                    Debug.LogError("Unknown spectator mode: " + CurrentSpecteMode);
                    break;
            }
        }
        // Keys are read only while the HUD listens to them, so typing in chat does not move the
        // camera.
        if (IngameHUD.Ref.CanListenKeys()) //chat, etc... - no camera control
        {
            if (playerInput.GetButton("Look Behind"))
            {
                // Look Behind sets yaw to the heli's yaw plus 180. setting zero blocks input, so
                // for the local helicopter the rotation snaps. On the release frame, pitch returns
                // to the heli's pitch minus specialX.
                origin = new Vector3(0, heli.position.direction.y + 180, 0);
                setting = Vector3.zero;
            }
            else if (playerInput.GetButtonUp("Look Behind"))
            {
                origin = new Vector3(heli.position.direction.x - heli.control.specialX, heli.position.direction.y, 0);
                setting = Vector3.zero;
            }
            else if (isFirstPersonVisible && playerInput.GetButtonDown("Spectate Mode"))
            {
                // Cycles modulo Total, so Course (2) wraps to Free (0).
                int l = (int)SpectateMode.Total;
                int m = (int)CurrentSpecteMode;
                CurrentSpecteMode = (SpectateMode)((m + 1) % l);
            }
        }

        float lerpCoefficient = 1;

        if (GameSettings.IsAdvancedControl)
        {
            if (setting != Vector3.zero)
            {
                if (offsetAngleAimDifference == 0)
                {
                    //calculate difference between point in middle of camera and central line
                    offsetAngleAimDifference = Vector3.Angle(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0)).direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)).direction);
                }

                var l = GetAngleAdvanced(1, GameSettings.AdvancedLookAroundReset, 45, 45, 150, 150);
                float newAngleDirectionVertical = l.x;
                float newAngleDirectionHorizontal = l.y;
                
                float verticalTilt = plh != null ? plh.GetCurrentGunElevation() : 0;

                var addX = offsetAngleAimDifference - verticalTilt - perf.defaultTangage;

                // For example, heli pitch 5, offset 3, gun elevation 2, defaultTangage 4 and look
                // 10 give 12. Subtracting the gun elevation and default tangage matches the camera
                // pitch to the gun rather than the fuselage.
                var desiredX = heli.position.direction.x + addX + newAngleDirectionVertical;

                // --- SHIFT ON YAW ACCELERATION 

                // use shiftIfMovingY: our desired camera shift
                if (Mathf.Abs(heli.position.yawAcceleration) > shiftIfMovingYThreshold)
                {
                    float newValue = Mathf.Abs(heli.position.yawAcceleration) < shiftIfMovingYThresholdLimit ? 
                        (1 - (shiftIfMovingYThresholdLimit - Mathf.Abs(heli.position.yawAcceleration)) / (shiftIfMovingYThresholdLimit)) * shiftIfMovingYMaximum * Mathf.Sign(heli.position.yawSpeed): 
                        shiftIfMovingYMaximum * Mathf.Sign(heli.position.yawSpeed);
                    shiftIfMovingY = Mathf.MoveTowards(shiftIfMovingY, newValue, (shiftIfMovingYMaximum * Time.deltaTime / 2));
                }
                else
                {
                    shiftIfMovingY = Mathf.MoveTowards(shiftIfMovingY, 0, 
                        (1 - 0.5f * (shiftIfMovingYMaximum - Mathf.Abs(shiftIfMovingY)) / (shiftIfMovingYMaximum)) * shiftIfMovingYMaximum * Time.deltaTime * 1.3f);
                }

                // AdvancedCameraLerp 0 snaps the rotation. Otherwise the coefficient is 0.96 × (1
                // − L) + 0.04, so L = 0.5 gives 0.52 and L = 1 gives 0.04.
                if(GameSettings.AdvancedCameraLerp == 0)
                {
                    lerpCoefficient = 1;
                }
                else
                {
                    var realTimeCameraCoefficient = 0.96f;
                    lerpCoefficient = realTimeCameraCoefficient * (1 - GameSettings.AdvancedCameraLerp) + (1 - realTimeCameraCoefficient);
                }

                // The two-argument Vector3 has z = 0. Yaw is taken from the model, not from the
                // current camera, so look offsets stay relative to the heading.
                origin += Vector3.Scale(new Vector3(desiredX, model.transform.eulerAngles.y + newAngleDirectionHorizontal), setting);

                // Camera roll follows the heli only for the local helicopter with tilt enabled.
                // Here it is copied exactly, while the simple branch below turns toward it at 15
                // degrees per second.
                if (!isFirstPersonVisible && GameSettings.ThirdPersonCameraTilt)
                {
                    origin.z = heli.position.direction.z;
                }
                else
                {
                    origin.z = 0;
                }
            }
        }
        else
        {
            if (setting != Vector3.zero)
            {
                // The simple branch adds GetAngle's deltas to the current euler angles, so the
                // rotation accumulates from frame to frame.
                var l = GetAngle(GameSettings.Sensivity3DCoefficient, regularVertical, regularHorizontal, 65, -45);
                float newAngleDirectionVertical = l.x;
                float newAngleDirectionHorizontal = l.y;
                origin += Vector3.Scale((transform.eulerAngles + (Vector3)new Vector3(newAngleDirectionVertical, newAngleDirectionHorizontal, 0)), setting);

                if (!isFirstPersonVisible && GameSettings.ThirdPersonCameraTilt)
                {
                    origin.z = Mathf.MoveTowardsAngle(origin.z, heli.position.direction.z, 15 * Time.deltaTime);
                }
                else
                {
                    origin.z = 0;
                }
            }
        }

        Quaternion prevQuat = transform.rotation;
        // Only Course has a mixed mask. Components with setFrom 0 are copied from origin first, so
        // they snap, while the others are lerped by FollowLerpValue.
        if (setFrom != Vector3.one && setFrom != Vector3.zero)
        {
            Vector3 prevAngles = prevQuat.eulerAngles;
            prevAngles = new Vector3(setFrom.x == 0 ? origin.x : prevAngles.x, setFrom.y == 0 ? origin.y : prevAngles.y, setFrom.z == 0 ? origin.z : prevAngles.z);
            prevQuat = Quaternion.Euler(prevAngles);
        }
        Quaternion dQ = Quaternion.Euler(origin);
        if (setFrom != Vector3.zero)
        {
            transform.rotation = Quaternion.Lerp(prevQuat, dQ, FollowLerpValue);
        }
        else
        {
            if (lerpCoefficient != 1)
            {
                transform.rotation = Quaternion.Lerp(prevQuat, dQ, lerpCoefficient);
            }
            else
            {
                transform.rotation = dQ;
            }
        }

        // prohibit 360 rotation
        if(Vector3.Angle(transform.up, Vector3.up) > 120)
        {
            // Past 120° between the rig's up and world up, the rotation is rebuilt around world up
            // with the same forward direction. This keeps the camera from rolling over the top.
            transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
        }


        // In third-person, camera roll comes only from this rig, and the rig sits exactly on the
        // model.
        cameraObject.localEulerAngles = new Vector3(0, 0, 0);
        transform.position = model.transform.position;




        // The aim axis copies the position, pitch and yaw, but not the roll.
        aimAxis.position = transform.position;
        aimAxis.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);


    }
    private void MoveCameraSpecial(ModelBehaviour model, Helicopters.HeliData heli)
    {
        float vibration = 0;

        // Turn shake applies only while the current weapon index is 4. r ramps from 0 at a yaw gap
        // of 2° or less to 1 at 6° or more; a 4° gap gives 0.5. It is further scaled by forward
        // speed over the speed limit.
        if(plh != null && plh.GetCurrentWeapon() == 4)
        {
            float l = Mathf.Abs(Mathf.DeltaAngle(heli.position.direction.y, heli.control.actualY));
            float p = 2;
            float q = 6 - p;
            float r = l > p ? (Mathf.Min(l - p, q) / q) : 0;
            vibration = r * 0.45f * hinfo.specialVibrationOnMaxSpeed * Mathf.Abs(heli.position.GetForwardSpeed()) / perf.horForwSpeed.limit;
        }

        if(hitDetector != null)
        {
            var lastDamage = hitDetector.LastTimeDamaged;
            // For 5 seconds after damage, shake decays linearly. For example, one second later a =
            // 0.8, giving 0.272 × specialVibrationOnMaxSpeed. The larger of the two sources is
            // used.
            if(Time.time > lastDamage && Time.time - lastDamage < 5)
            {
                var a = Mathf.Max(0, 1 - (Time.time - lastDamage) / 5);
                float newVibration = 0.34f * a * hinfo.specialVibrationOnMaxSpeed;
                vibration = Mathf.Max(vibration, newVibration);
            }
        }

        // Perlin noise mapped to about ±1. h is added to pitch and v to yaw, and they use separate
        // noise samples.
        var h = 0.7f * vibration * (1 - 2 * Mathf.PerlinNoise(Time.time, 0));
        var v = vibration * (1 - 2 * Mathf.PerlinNoise(randomOffset + Time.time, 0));

        transform.position = model.transform.position;
        aimAxis.position = transform.position;

        Vector2 l;
        if (GameSettings.IsAdvancedControl)
        {
            // The advanced branch builds absolute angles from the heli's direction plus clamped
            // offsets (down 60, up 45, sideways MaxRotateSector) and applies no shake.
            float scale = (this.CameraMode.IsFarView ? hinfo.SpecialFovFar : hinfo.SpecialFovClose) / hinfo.SimpleFOV;
            l = GetAngleAdvanced(scale, false, 60, 45, SpecialViewSettings.MaxRotateSector, SpecialViewSettings.MaxRotateSector);
            var desiredX = heli.position.direction.x + l.x;
            var desiredY = heli.position.direction.y + l.y;
            transform.rotation = Quaternion.Euler(desiredX, desiredY, 0);
        }
        else
        {
            var l2 = GetAngle(GameSettings.Sensivity3DCoefficient, specialVertical, specialHorizontal, 65, -45);
            float newAngleDirectionVertical = l2.x;
            float newAngleDirectionHorizontal = l2.y;
            // The previous frame's shake is subtracted before the new input and shake are added,
            // so shake does not build up. Yaw stays within MaxRotateSector of the heli's yaw.
            float newX = transform.eulerAngles.x - specialShake.x + newAngleDirectionVertical;
            float newY = ClampAngle(heli.position.direction.y, transform.eulerAngles.y - specialShake.y + newAngleDirectionHorizontal, SpecialViewSettings.MaxRotateSector);

            transform.rotation = Quaternion.Euler(newX + h, newY + v, 0);
            specialShake = new Vector2(h, v);
        }
        // The camera object carries the heli's roll, while the aim axis below gets pitch and yaw
        // only.
        cameraObject.localEulerAngles = new Vector3(0, 0, heli.position.direction.z);
        
        aimAxis.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
    }

    private void MoveCameraFirstPerson(ModelBehaviour model, Helicopters.HeliData heli)
    {
        // Advanced far view locks the camera to the adjusted heli pitch and the model's yaw with
        // no look input. Advanced close view adds look offsets limited by the gun's turn
        // restrictions. The simple branch turns the aim axis separately from the camera, unless
        // look-around is active in close view.
        if (GameSettings.IsAdvancedControl)
        {
            var difference = Vector3.Angle(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0)).direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)).direction);

            transform.position = model.transform.position;
            aimAxis.transform.position = transform.position;

            if (this.CameraMode.IsFarView)
            {
                //not changing camera x
                transform.position = model.transform.position;
                var tilt = plh != null ? plh.GetCurrentGunElevation() : 0;
                //equalize gun tilt
                var addX = difference - tilt - perf.defaultTangage;

                var dx = heli.position.direction.x + addX;
                transform.rotation = Quaternion.Euler(dx, model.transform.eulerAngles.y, 0);

                aimAxis.position = transform.position;
                aimAxis.eulerAngles = new Vector3(dx, model.transform.eulerAngles.y, 0);

                cameraObject.localEulerAngles = new Vector3(0, 0, heli.position.direction.z);
            }
            else
            {
                var scale = hinfo.CockpitFovClose / hinfo.SimpleFOV;
                // When the weapon is not a GunController or has no htc, every restriction stays 0,
                // so looking is fixed.
                var cont = PhotonLauncher.Ref.CurrentLocalHelicopter.GetCurrentWeaponComponent() as GunController; //apply hard turn restrictions
                float leftRestrict = 0, rightRestrict = 0, upRestrict = 0, downRestrict = 0;
                if (cont != null && cont.htc != null)
                {
                    leftRestrict = cont.htc.leftMaxAngle;
                    rightRestrict = cont.htc.rightMaxAngle;
                    upRestrict = cont.htc.upMaxAngle;
                    downRestrict = cont.htc.downMaxAngle;
                }
                var l = GetAngleAdvanced(scale, false, downRestrict, upRestrict, leftRestrict, rightRestrict);

                float newAngleDirectionVertical = l.x;
                float newAngleDirectionHorizontal = l.y;

                var gunTilt = plh != null ? plh.GetCurrentGunElevation() : 0;

                var addX = difference - gunTilt - perf.defaultTangage;

                var dx = heli.position.direction.x + addX + newAngleDirectionVertical;
                var dy = heli.position.direction.y + newAngleDirectionHorizontal;
                transform.rotation = Quaternion.Euler(dx, dy, 0);
                aimAxis.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
            }

            cameraObject.localEulerAngles = new Vector3(0, 0, heli.position.direction.z);

            firstPersonAim = ConstructFirstPersonDesiredAim(difference);
        }
        else
        { 
            // The performance tangage bounds replace GetAngle's default pitch limits here.
            float tangageAngleDown = perf.tangageAngleDown; //NOTE: these values may lead to camera shaking, when the weapon is centered
            float tangageAngleUp = -perf.tangageAngleUp;

            var angleCoef = GetAngle(GameSettings.SensivityFirstPersonCoefficient, hudVertical, hudHorizontal, tangageAngleDown, tangageAngleUp);
            float changeVertical = angleCoef.x;
            float changeHorizontal = angleCoef.y;

            var difference = Vector3.Angle(Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0)).direction, Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)).direction);

            desiredX = desiredX + changeVertical;

            // While landing, aim pitch is frozen and ignores vertical input.
            float desiredXForAimAxis = heli.position.landing? aimAxis.eulerAngles.x : (aimAxis.eulerAngles.x + changeVertical);

            transform.position = model.transform.position;
            aimAxis.transform.position = transform.position;

            if (!ReadInputScript.IsLookingAroundStatic() || this.CameraMode.IsFarView) //helicopter head follow
            {
                var tilt = plh != null ? plh.GetCurrentGunElevation() : 0;

                var realTilt = difference - tilt - perf.defaultTangage;
                transform.rotation = Quaternion.Euler(heli.position.direction.x + realTilt, model.transform.eulerAngles.y, 0);
                //smooth horizontal rotation
                float newAimAxisY = ClampAngle(transform.eulerAngles.y, aimAxis.eulerAngles.y + changeHorizontal, 90);
                aimAxis.eulerAngles = new Vector3(desiredXForAimAxis, newAimAxisY, 0);
            } 
            else //local look around (firstpersonview is allowed to move around with platform)
            {
                // DeltaAngle gives the signed offset from the heli in -180..180, so crossing 0/360
                // gives small offsets instead of values near 360.
                float addVertical = Mathf.DeltaAngle(heli.position.direction.x, transform.eulerAngles.x + changeVertical); //normally, two equal angles, just have different values
                float addHorizontal = Mathf.DeltaAngle(heli.position.direction.y, transform.eulerAngles.y + changeHorizontal);

                GunController cont = PhotonLauncher.Ref.CurrentLocalHelicopter.GetCurrentWeaponComponent() as GunController;
                float leftRestrict = 0, rightRestrict = 0, upRestrict = 0, downRestrict = 0;
                if(cont != null && cont.htc != null)
                {
                    leftRestrict = cont.htc.leftMaxAngle;
                    rightRestrict = cont.htc.rightMaxAngle;
                    upRestrict = cont.htc.upMaxAngle;
                    downRestrict = cont.htc.downMaxAngle;
                }
                //clamp angles
                addVertical = Mathf.Clamp(addVertical, -upRestrict, downRestrict);
                addHorizontal = Mathf.Clamp(addHorizontal, -leftRestrict, rightRestrict);

                transform.rotation = Quaternion.Euler(
                    heli.position.direction.x + addVertical,
                    heli.position.direction.y + addHorizontal,
                    0
                );
                aimAxis.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
            } 


            cameraObject.localEulerAngles = new Vector3(0, 0, heli.position.direction.z);

            firstPersonAim = ConstructFirstPersonDesiredAim(difference);
        }
    }

    /// <summary>
    /// calculates aim point based on aimAxis and camera look's difference
    /// </summary>
    private Vector3 ConstructFirstPersonDesiredAim(float aimDifference)
    {
        // Raises the aim axis pitch by aimDifference, undoing the offset added to the camera
        // pitch. The ray starts 20 units ahead along the aim, so nothing in the first 20 units is
        // hit. On a miss, the point at the maximum check distance is used.
        var newRot = Quaternion.Euler(aimAxis.eulerAngles.x - aimDifference, aimAxis.eulerAngles.y, 0);
        var newForward = newRot * Vector3.forward;
        RaycastHit rayhit;
        Vector3 a = Vector3.zero;

        if (Physics.Raycast(cameraObject.position + newForward * 20, newForward, out rayhit, CameraAim.CheckLayerDistance))
        {
            a = rayhit.point;
            lastFirstPersonAimDistance = Vector3.Distance(a, cameraObject.position);
        }
        else
        {
            a = cameraObject.position + newForward * CameraAim.CheckLayerDistance;
        }
        return a;
    }

    /// <summary>
    /// Returns desired unless it lies more than maxDev from angle; then it returns the limit on
    /// that side. For example, angle 100, desired 220 and maxDev 90 give DeltaAngle -120, so the
    /// result is 190. Results may fall outside 0..360, which euler angles accept.
    /// </summary>
    private float ClampAngle(float angle, float desired, float maxDev)
    {
        if (Mathf.Abs(Mathf.DeltaAngle(desired, angle)) > maxDev)
        {
            if (Mathf.DeltaAngle(desired, angle) > 0)
                desired = angle - maxDev;
            else
                desired = angle + maxDev;
        }
        return desired;
    }
    
    /// <summary>
    /// The value goes to the camera quality script, if one exists, and to each active terrain that
    /// has a TerrainQualityScript. Third-person, cockpit and None pass 0.
    /// </summary>
    private void SetVisibilityAddition(float value)
    {
        CameraQualityScript quality = CameraQualityScript.Ref;
        if (quality != null)
        {
            quality.VisibilityAddition = value;
        }

        Terrain[] terrs = Terrain.activeTerrains;
        foreach(Terrain terr in terrs)
        {
            TerrainQualityScript script = terr.GetComponent<TerrainQualityScript>();
            if(script != null)
            {
                script.AddAditionalTreeDistance(value);
            }
        }
    }
}
