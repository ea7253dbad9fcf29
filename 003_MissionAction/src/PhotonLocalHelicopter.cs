/*
 * Flies the player's own helicopter and reports it to the match. Each frame Update reads input
 * through ReadInputScript, adds the selected weapon's extra elevation, applies the control to
 * ModelBehaviour, sends control and position through PhotonStarter, and then handles firing, ATGM
 * guidance, countermeasures, radio spotting, weapon and view switching, critical-module alerts,
 * health sampling and cargo hooking. SetInitialData must run before CallSortie, because it builds
 * the payload CallSortie sends, and InitializeComponents must run before the first frame, because
 * Update and Start use the components it creates. The guns dictionary, curWeaponId, atgmMissile,
 * lockedMissiles and the cargo references are shared by these paths. Dead, DeadByClearing and
 * DeadByRoundEnd each run once behind the dead flag, tell the network, HUD and sky scanner, and
 * destroy the helicopter.
 */
using ExitGames.Client.Photon;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhotonLocalHelicopter : PhotonHelicopterBase {
    /// <summary>
    /// Taken from PhotonStarter.Ref in Awake. When it is null, network sends are skipped, and the
    /// death paths instead send "LostHelicopter" to an object named "LocalLauncher".
    /// </summary>
    private PhotonStarter starter;
    private ReadInputScript readInput;
    /// <summary>
    /// Built by SetInitialData and sent as-is by CallSortie, so SetInitialData has to run first.
    /// </summary>
    private Helicopters.PhotonInitialData pid;

    /// <summary>
    /// Maps weapon id to its armament controller, as returned by ModelBehaviour.GetGunDict. Every
    /// GetWeapons call reassigns it. Number keys only scan ids 1 to 7.
    /// </summary>
    private Dictionary<int, ArmamentController> guns;
    private Rewired.Player playerInput;
    /// <summary>
    /// Set by ChangeWeaponFromSpecialView and consumed once by ProcessWeaponToggle on a later
    /// frame, so the switch happens inside the normal weapon-switch pass.
    /// </summary>
    private bool SwitchFromSpecialViewRequested = false;

    /// <summary>
    /// Filled by GatherAllRenderers. Rotor subtrees are left out, so switching shadow modes never
    /// touches rotor meshes.
    /// </summary>
    private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
    /// <summary>
    /// Holds -1 or +1, taken from the last RotorScript met in the depth-first walk. It stays 1 when
    /// there is no rotor, and Dead passes it to DeadFlyingBehaviour.
    /// </summary>
    private float rotorRotationDirection = 1f;

    private LandingBayController landingBay;
    /// <summary>
    /// Absolute Time.time at which Update next runs DoRegularChatterCheck; each run pushes it
    /// regularChatterCheckCooldown (5 s) ahead.
    /// </summary>
    private float timeForNextRegularChatterCheck = 0;
    private float regularChatterCheckCooldown = 5f;

    /// <summary>
    /// Set once RecordStatus schedules the barely-alive check, so at most one such check starts per
    /// helicopter.
    /// </summary>
    private bool barelyAliveCalled = false;
    private float nextStatusRecording = 0f;
    private int maxHealthSteps = 5; //maxHealthSteps*statusRecordingCooldown -> 5s or 10s
    /// <summary>
    /// Sliding window of HealthPercent samples, oldest first, trimmed to maxHealthSteps entries by
    /// RecordStatus.
    /// </summary>
    private List<float> LastHealthStatus = new List<float>();
    private float statusRecordingCooldown = 1f;

    /// <summary>
    /// Absolute time of the next cargo scan; scans repeat every cargoCheckCooldown (0.25 s) instead
    /// of every frame.
    /// </summary>
    private float nextClosestCargoCheck = 0f;
    private float cargoCheckCooldown = 0.25f;
    /// <summary>
    /// Nearest waiting cargo of this team within 20 m in 2D from the last scan, or null; only a
    /// candidate for hooking.
    /// </summary>
    private CargoBehaviour closestGroundedCargo = null;
    /// <summary>
    /// The cargo hooked by this helicopter, or null. IsCarryingCargo tests it, and every unhook,
    /// detach, death and leave path clears it or releases the cargo.
    /// </summary>
    private CargoBehaviour connectedCargo = null;

    /// <summary>
    /// Active critical-module alerts. Update removes an entry once Time.time passes its timeTill.
    /// </summary>
    public List<HelicopterModuleCritical> CriticalHits = new List<HelicopterModuleCritical>();
    /// <summary>
    /// Pairs a damaged module type with the absolute Time.time at which its alert expires.
    /// </summary>
    public class HelicopterModuleCritical {
        public HelicopterModule.HelicopterModuleType type;
        public float timeTill;
        public HelicopterModuleCritical(HelicopterModule.HelicopterModuleType t, float deadline) {
            type = t;
            timeTill = deadline;
        }
    }

    public HitDetector hitDetector { get; private set; }

    /// <summary>
    /// Snapshot taken by LandingStarted and compared in TakeoffStarted to detect troop drops made
    /// while losing health.
    /// </summary>
    float healthBeforeLanding = 100;
    int amountOfSoldierBeforeLanding = 0;

    public void SetName(string nick) {
        nickname = nick;
    }

    /// <summary>
    /// Copies the spawn choices into the base-class fields and builds pid. yDirection is stored
    /// only in pid, not in any field.
    /// </summary>
    public void SetInitialData(string model, Vector3 position, float yDirection, int nteam, int armament, int newGunners, bool newFlares, int newCamo) {
        modelname = model;
        basePosition = position;
        team = nteam;
        armamentId = armament;
        gunners = newGunners;
        flares = newFlares;
        camoNum = newCamo;
        
        pid = new Helicopters.PhotonInitialData(modelname, position, yDirection, team, armament, gunners, flares, camoNum);
    }

    /// <summary>
    /// Sets actorNr from the local player id, sends pid with this helicopter, and starts sortie
    /// statistics and the combat log. The HUD message is added even when starter is null.
    /// </summary>
    public void CallSortie() {
        if (starter != null) {
            actorNr = starter.LocalPlayerId();
            starter.SendOurHelicopter(pid, this);
            CombatStatistics.PlayerSortie(starter.LocalPlayerId(), GameData.GetHelicopterName( modelname, armamentId ), team, modelname);
            CombatLog.AddEvent(new CombatLog.SortieStart(modelname));
        } else {
            Debug.LogError("PhotonStarter is null in PLH");
        }
        if (IngameHUD.Ref != null)
        {
            IngameHUD.Ref.Frags.AddYouSelectedHelicopterMessage();
        }
    }

    /// <summary>
    /// Adds the input reader and hit detector, then looks up LandingCenter, LandingBayController
    /// and HelicopterInfo on the first child, so the model must have that child. landingBay may
    /// come back null; the soldier getters below handle that case.
    /// </summary>
    public void InitializeComponents() {
        readInput = gameObject.AddComponent<ReadInputScript>();

        modelBeh = gameObject.GetComponent<ModelBehaviour>();

        hitDetector = gameObject.AddComponent<HitDetector>();
        hitDetector.SetLocalHelicopter(this);

        landingCenter = transform.GetChild(0).GetComponent<LandingCenter>();
        landingBay = transform.GetChild(0).GetComponent<LandingBayController>();
        helicopterInfo = transform.GetChild(0).GetComponent<HelicopterInfo>();
    }

    /// <summary>
    /// Static events shared by every instance. The empty-delegate default lets them be invoked
    /// without a null check.
    /// </summary>
    public static Action OnMissileLocked = delegate { };
    public static Action OnMissileApproaching = delegate { };
    public static Action OnTeamChanged = delegate { };
    
    /// <summary>
    /// Caches the starter in Awake so it is set before Start and the first Update.
    /// </summary>
    void Awake() {
        starter = PhotonStarter.Ref;
    }
    
    /// <summary>
    /// Set at the end of Start; DoRegularChatterCheck allows approaching-base chatter only 60 s
    /// after this time.
    /// </summary>
    private float SpawnTime { get; set; }

    /// <summary>
    /// Registers the helicopter with HUD, Battlefield and the sky scanner, attaches the camera,
    /// starts the navigation lights, caches renderers and guns, selects the lowest available
    /// weapon, and hands the cargo HUD the current cargo references, both null at this point.
    /// </summary>
    void Start() {
        playerInput = Rewired.ReInput.players.GetPlayer(0);
        if (IngameHUD.Ref != null)
        {
            IngameHUD.Ref.Enable(this);
        }

        Battlefield.LocalHelicopterAppeared(this);
        Singleton<MatchLogic>.Instance.SkyScanner.HelipadChanged(basePosition);
        Singleton<MatchLogic>.Instance.SkyScanner.HelicopterChanged(base.transform, team);
        
        AttachCameraToHelicopter();

        StartCoroutine(ControlNavigationLights());

        GatherAllRenderers();
        
        guns = modelBeh.GetGunDict();
        curWeaponId = GetLowestWeaponId();
        // Zero is the value GetLowestWeaponId returns when no gun, rocket or bomb exists.
        PreviousWeaponID = 0;

        CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
        CargoHUD.Instance.RegisterNearestCargo(closestGroundedCargo);

        Singleton<SteamRichPresence>.Instance.UpdateHelicopter( GetModelName(), GetArmamentNum() );
        Singleton<DiscordRichPresence>.Instance.UpdateHeloPresence(GetModelName(), GetArmamentNum());

        SpawnTime = Time.time;
    }
    
    /// <summary>
    /// Rebuilds the renderer cache from scratch, so calling it again does not add duplicates.
    /// </summary>
    private void GatherAllRenderers() {
        meshRenderers.Clear();
        GatherAllRenderersRecursive(meshRenderers, transform);
    }

    /// <summary>
    /// Depth-first walk that stops at any object with a RotorScript: that rotor's meshes and
    /// children are skipped, and only its spin sign is kept.
    /// </summary>
    private void GatherAllRenderersRecursive(List<MeshRenderer> listToAdd, Transform child) {
        if (child.GetComponent<RotorScript>() != null) {
            // The sign of direction times speed, e.g. direction -1 and rotorSpeed 300 give -1. A
            // later rotor in the walk overwrites an earlier one.
            rotorRotationDirection = Mathf.Sign(child.GetComponent<RotorScript>().direction * child.GetComponent<RotorScript>().rotorSpeed);
            return;
        }

        MeshRenderer candidateRenderer = child.GetComponent<MeshRenderer>();
        if (candidateRenderer != null) {
            listToAdd.Add(candidateRenderer);
        }

        foreach (Transform subChild in child) {
            GatherAllRenderersRecursive(listToAdd, subChild);
        }
    }

    public float RotorRotationDirection {
        get {
            return rotorRotationDirection;
        }
    }
    
    /// <summary>
    /// Removes destroyed renderers first, since destroyed Unity objects compare equal to null. The
    /// helicopter then casts shadows without being drawn.
    /// </summary>
    public void RenderOnlyShadows() {
        meshRenderers.RemoveAll(r => r == null);
        foreach (MeshRenderer mr in meshRenderers) {
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        }
    }

    public void RenderAsUsual() {
        meshRenderers.RemoveAll(r => r == null);
        foreach (MeshRenderer mr in meshRenderers) {
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }
    }

    /// <summary>
    /// Id of the weapon fired on the previous frame, or -1 after a frame with no shot; used to spot
    /// the first frame of a press.
    /// </summary>
    private int CurrentWeaponShot = -1;

    /// <summary>
    /// Per-frame flow: read input, adjust pitch by weapon elevation, return early while the room is
    /// waiting, apply and send control while alive, fire, handle keys, switch weapons, update
    /// criticals, sample health, then handle cargo.
    /// </summary>
    void Update() {
        Helicopters.HeliPosition pos = modelBeh.GetLastPosition(); //absolute

        Helicopters.HeliControl controlChanges 
            = readInput.ReadInput(pos, GetCurrentAimPoint() );

        if (IsSpecialMode()) {
            //special mode occurs only on cockpit mode, when switching to special mode desiredX will be overriden
            controlChanges.desiredX = guns == null || !guns.ContainsKey(GetCurrentWeapon()) ? 0 : guns[GetCurrentWeapon()].additionalElevation;
        } else {
            //while 3d, additionalElevation will be combined with PerlinNoise from readInput.ReadInput
            controlChanges.desiredX += guns == null || !guns.ContainsKey(GetCurrentWeapon()) ? 0 : guns[GetCurrentWeapon()].additionalElevation;
        }

        // While the room is waiting, input is read but nothing is applied or sent. Firing, keys,
        // weapon switching, criticals and cargo are all skipped for that frame.
        if (starter != null && PhotonStarter.Ref.IsRoomWaiting()) {
            return;
        }

        // Control, network updates, the map and chatter run only while alive. The firing and key
        // handling below still run on frames after dead is set.
        if (!dead) {
            // Only in training flights: shots inside a no-shoot zone are dropped and
            // weaponsAllowed is cleared; in every other case it is set true.
            if ((controlChanges.shots != null) && (controlChanges.shots.Length > 0) && PhotonLauncher.Ref.IsTrainingFlight()) {
                if (NoShootZone.IsInside(pos.position)) {
                    controlChanges.shots = null;
                    weaponsAllowed = false;
                } else {
                    weaponsAllowed = true;
                }
            } else {
                weaponsAllowed = true;
            }

            //update locally
            modelBeh.ReceiveControl(controlChanges, 0);
            //feed control into photon
            if (starter != null) {
                // Sends the control as ModelBehaviour last recorded it after ReceiveControl, not
                // the raw input struct.
                starter.ReceiveInput(modelBeh.GetLastControl());
                starter.ReceivePosition(pos);
            }
            //feed the map
            Map.UpdatePos(0, pos.position, pos.direction.y);

            // Throttles DoRegularChatterCheck to one run per 5 s of game time.
            if (Time.time > timeForNextRegularChatterCheck) {
                timeForNextRegularChatterCheck = Time.time + regularChatterCheckCooldown;
                DoRegularChatterCheck();
            }
        }

        // Only the first shot id in the array is handled each frame.
        if (controlChanges.shots != null && 0 < controlChanges.shots.Length) {
            //shoot local missile
            int shotId = controlChanges.shots[0];
            // True on the first frame a given id appears after no shot or a different shot, e.g.
            // ids 5,5,5 give true,false,false.
            bool firstTimeCall = (shotId != CurrentWeaponShot);
            CurrentWeaponShot = shotId;
            switch (CurrentWeaponShot) {
                // Only one guided missile may exist. LaunchATGMissile also enforces the 1 s
                // cooldown.
                case PhotonLauncher.WEAPON_ATGM:
                    if (atgmMissile == null) {
                        LaunchATGMissile();
                    }
                    //don't track unguided missiles
                    break;
                // Called on every frame the shot is held; LaunchHeatSeeker fires only when the
                // controller reports IsReady.
                case PhotonLauncher.WEAPON_HYDRA:
                    LaunchHeatSeeker();
                    break;
                // Fires once per press. A waiting squad strike is used up before any regular
                // mortar volley.
                case PhotonLauncher.WEAPON_MORTAR:
                    if (firstTimeCall) {
                        if (PlayerData.CurrentSquad.Features.HasStrikeWaiting()) {
                            var strike = PlayerData.CurrentSquad.Features.PopOneStrike();
                            Debug.Log("PhotonLauncher.WEAPON_MORTAR call strike " + strike);
                            Singleton<MatchLogic>.Instance.MortarsController.LaunchStrike(strike);
                        } else {
                            Singleton<MatchLogic>.Instance.MortarsController.ShootMortarsLocal();
                        }
                    }
                    break;
            }
        } else {
            // Resetting to -1 makes the next press count as a first call again.
            CurrentWeaponShot = -1;
        }

        // All key-driven actions below are ignored while the HUD is not accepting keys.
        if (IngameHUD.Ref.CanListenKeys()) {
            // Air reload needs a real weapon (id not 0) marked air-refillable and the helicopter
            // off the ground.
            if (GameKey.IsDown("Reload") && GetCurrentWeapon() != 0 && GetCurrentWeaponComponent().IsAirRefillable && !IsLanded()) {
                ((GunController)(object)GetCurrentWeaponComponent()).StartAirReloadIfPossible(); //bypass cooldown, we are sure that it is GunController
            }

            // With the ATGM selected, the missile steers to the camera's far aim point. Otherwise
            // its last target drifts by Perlin noise: each axis is scale*(1-2p) with p from 0 to
            // 1, so up to ±5 m sideways and ±1 m vertically; p=0.25 gives 2.5 m on x.
            if (atgmMissile != null) {
                if (GetCurrentWeapon() == PhotonLauncher.WEAPON_ATGM) {
                    atgmMissile.TargetCoordinates(CameraAim.FarAim);
                    // Guidance updates go to the network only while alive, though the local
                    // missile keeps steering.
                    if (starter != null && !dead) {
                        starter.UpdateATGMControl(CameraAim.FarAim);
                    }
                } else {
                    //do this only when destroyed, because some atgms still need guiding after fired
                    Vector3 trackingNoise = new Vector3(
                        5f * (1f - 2 * Mathf.PerlinNoise(Time.time, 7.7f)),
                        1f * (1f - 2 * Mathf.PerlinNoise(Time.time, 8.7f)),
                        5f * (1f - 2 * Mathf.PerlinNoise(Time.time, 9.7f))
                    );
                    Vector3 newTarget = atgmMissile.GetLastTargetCoordinates() + trackingNoise;
                    atgmMissile.TargetCoordinates(newTarget);
                    if (starter != null && !dead) {
                        starter.UpdateATGMControl(newTarget);
                    }
                }
            }

            if (playerInput.GetButtonDown("Drop IRCM")) {
                IRCMButtonPressed();
            }

            // Radio spotting needs the Reconnaissance combat class and the helicopter off the
            // ground.
            if (playerInput.GetButtonDown("Radio Spot") && HasRadioSpotter && !IsLanded()) {
                SpotAndRadioPressed();
            }

            // Change Helicopter works only when landed within 20 m of the helipad. It ends the
            // sortie through the repair path, not the death path.
            if (IsLandedOnBase() && playerInput.GetButtonDown("Change Helicopter")) {
                DeadByClearing();
            }

            // Lock toggling is ignored while landed.
            if (GameKey.IsDown("Toggle Lock") && !IsLanded()) {
                CameraAim.ToggleLocking();
            }
        }

        // The gun dictionary is taken in Start; it is fetched here only if still missing, and
        // weapon switching then waits a frame, because ProcessWeaponSwitch indexes guns directly.
        if (guns == null) {
            guns = modelBeh.GetGunDict();
        } else {
            ProcessWeaponSwitch();
        }

        // At most one new critical is turned into an alert per frame.
        if (hitDetector.ModuleSystem.HasRecentCriticalModules()) {
            AddCriticalHit(hitDetector.ModuleSystem.GetRecentCritical());
        }

        // Removing expired criticals
        CriticalHits.RemoveAll(ch => Time.time > ch.timeTill);

        // Samples health once per statusRecordingCooldown (1 s), which feeds the barely-alive
        // detection.
        if (Time.time > nextStatusRecording) {
            nextStatusRecording = Time.time + statusRecordingCooldown;
            RecordStatus(statusRecordingCooldown);
        }

        //update closest cargo data
        if (Time.time > nextClosestCargoCheck) {
            // The next scan time is pushed ahead before scanning, so scans stay 0.25 s apart.
            nextClosestCargoCheck = Time.time + cargoCheckCooldown;
            //check at 20 m withing attaching radius - 25 m
            var newClosestCargo = CargoSystem.CheckForClosestWaitingCargo2D(GetTeam(), transform.position, 20f);
            if (newClosestCargo != closestGroundedCargo) {
                closestGroundedCargo = newClosestCargo;
            }
            // The nearest-cargo HUD is updated only for helicopters with a cargo connection point.
            if (CanCarryCargo()) {
                CargoHUD.Instance.RegisterNearestCargo(closestGroundedCargo);
            }
        }

        // Three cases: while carrying, Hook Cargo unhooks; while not carrying with a candidate
        // nearby, Hook Cargo hooks a deployed cargo if this helicopter wins the hooking spot; with
        // no candidate but the model still flagged as carrying, the model is detached.
        if (CanCarryCargo()) {
            if (IsCarryingCargo()) {
                if (IngameHUD.Ref.CanListenKeys() && playerInput.GetButtonDown("Hook Cargo")) {
                    CargoSystem.UnhookCargo(this, connectedCargo);
                    connectedCargo = null;
                    CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
                    AudioInHUD.PlayHookDisconnected();
                }
            } else {
                // Hooking needs the key press, the cargo in CARGO_DEPLOYED state, and
                // IsCargoInHookingSpot to confirm no closer teammate.
                if (closestGroundedCargo != null) {
                    if (IngameHUD.Ref.CanListenKeys() && playerInput.GetButtonDown("Hook Cargo")
                        && closestGroundedCargo.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && IsCargoInHookingSpot(closestGroundedCargo)) {
                        //mark as attach preparing. use one of cargoController's attach point
                        CargoSystem.HookCargo(this, closestGroundedCargo);
                        connectedCargo = closestGroundedCargo;
                        CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
                        AudioInHUD.PlayHookConnected();
                    }
                } else {//no closest cargo, but prehooked one - plane was landed in no-cargo area
                    if (modelBeh.GetLastPosition().carryingCargo) {
                        modelBeh.CargoDetached();
                        AudioInHUD.PlayHookDisconnected();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends the current health and keeps the newest five samples. If the oldest sample exceeds
    /// the newest by 50 points or more, it schedules a check 5 s later. Example: window
    /// 90,80,60,40,35 gives 90-35=55, which triggers it. After that the check never triggers again.
    /// </summary>
    void RecordStatus(float timeInverval) {
        LastHealthStatus.Add(hitDetector.HealthPercent);
        while (LastHealthStatus.Count > maxHealthSteps) {
            LastHealthStatus.RemoveFirst();
        }

        if (!barelyAliveCalled) {
            if (LastHealthStatus.Count >= 2) {
                float healthThreshold = 50f;
                float healthDifference = LastHealthStatus[0] - LastHealthStatus[LastHealthStatus.Count - 1];
                if (healthDifference >= healthThreshold) {
                    float timeLeftTillPlaneIsDied = 5f;
                    StartCoroutine(CheckIfStillAliveIn(timeLeftTillPlaneIsDied));
                    barelyAliveCalled = true;
                }
            }
        }
    }

    /// <summary>
    /// After the wait, the highlight is recorded only if the hit detector still exists and health
    /// is above zero.
    /// </summary>
    IEnumerator CheckIfStillAliveIn(float timeInterval) {
        yield return new WaitForSeconds(timeInterval);

        if (hitDetector != null && hitDetector.HealthPercent > 0) {
            Singleton<GeforceHighlightsManager>.Instance.RecordBarelyAlive();
        }
    }

    /// <summary>
    /// True only when the landing center has a cargo connection point. Both the cargo HUD and
    /// hooking depend on it.
    /// </summary>
    private bool CanCarryCargo() {
        return landingCenter.CargoConnection != null;
    }

    private bool IsCarryingCargo() {
        return connectedCargo != null;
    }

    /// <summary>
    /// To perform hook, cargo should be at hooking spot and do not have any closer competitors to hook this cargo
    /// </summary>
    /// <param name="cargo"></param>
    /// <returns></returns>
    private bool IsCargoInHookingSpot(CargoBehaviour cargo) {
        // This helicopter must be able to attach. Any other team helicopter within 20 m of the
        // ideal attach point that can also attach at an equal or shorter distance blocks it, e.g.
        // 6 m versus 6 m returns false because ties count against this helicopter.
        bool currentHeliIsPossiblyHook = cargo.IsAttachingPossible(this);
        if (!currentHeliIsPossiblyHook) {
            return false;
        }
        var nearestHelicopters = Battlefield.GetPhotonHelicoptersInRange(GetTeam(), cargo.GetIdealAttachingPosition(), 20f);
        if (nearestHelicopters.Count > 0) {
            float curHeliAttachingDistance = cargo.GetAttachingDistance(this);
            foreach (var hel in nearestHelicopters) {
                if (hel == this) continue;
                if (cargo.IsAttachingPossible(hel)) {
                    float competitorAttachingDistance = cargo.GetAttachingDistance(hel);
                    if (competitorAttachingDistance <= curHeliAttachingDistance) {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the base detach, then clears the local reference, the HUD and plays the disconnect
    /// sound, so a detach started elsewhere stays in step here.
    /// </summary>
    override public void CargoWasDetached() {
        base.CargoWasDetached();
        connectedCargo = null;
        CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
        AudioInHUD.PlayHookDisconnected();
    }

    /// <summary>
    /// Each alert lasts 12 s: the list entry, the background sound and the HUD panel all use the
    /// same length.
    /// </summary>
    private void AddCriticalHit(HelicopterModule.HelicopterModuleType moduleType) {
        float timeToShowAlertInSeconds = 12;

        CriticalHits.Add(new HelicopterModuleCritical(moduleType, Time.time + timeToShowAlertInSeconds));
        Debug.Log("PhotonLocalHelicopter.AddCriticalHit of type " + moduleType);

        AudioInHUD.PlayCriticalBackgroundFor(timeToShowAlertInSeconds);
        AudioInHUD.PlayCriticalMessage(moduleType);

        IngameHUD.Ref.ShowModuleCritical(moduleType, timeToShowAlertInSeconds);
    }

    /// <summary>
    /// Counts weapons: ids 0 or below always count as empty but not as normal, and ids above 0
    /// count as empty when Amount is 0. Example: ids 0,1,2 with gun 1 empty give all=3, normal=2,
    /// empty=2.
    /// </summary>
    void DoRegularChatterCheck() {
        int amountOfEmptyWeapons = 0;
        int amountOfAllWeapons = GetWeapons().Count;
        int amountOfNormalWeapons = 0; //weaponId > 0
        if (amountOfAllWeapons > 0) {
            foreach (var idWeapon in GetWeapons()) {
                int id = idWeapon.Key;
                if (id > 0) {
                    amountOfNormalWeapons++;
                    ArmamentController gun = idWeapon.Value;
                    if (gun.Amount() == 0) {
                        amountOfEmptyWeapons++;
                    }
                }
                else {
                    amountOfEmptyWeapons++;
                }
            }
        }

        // All entries empty on an Attack-class helicopter grants the spend-all-ammo achievement.
        if ((amountOfEmptyWeapons == amountOfAllWeapons) && helicopterInfo.combatClass == HelicopterInfo.CombatClass.Attack)
        {
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.SPEND_ALL_AMMO);
        }

        // At most one chatter request per 60 s of local requests, and the first matching rule
        // wins. Low ammo uses integer division: with 3 normal weapons, 2 empty ones are needed,
        // since 2 > 3/2 = 1.
        if (Time.time - Singleton<RadioChatterSystem>.Instance.LastLocalRequestTime > 60f) {
            if (amountOfNormalWeapons > 0 && amountOfEmptyWeapons > amountOfNormalWeapons / 2) {
                Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_LOW_AMMO);
            }
            else if (!IsLanded() && SpawnTime + 60f < Time.time && Vector3.Distance(GetLastPosition().position, basePosition) < BaseHelipad.BaseImmunityRange) {
                //is is automatically checked, that player has left the base either using mission duration or distance
                Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_APPROACHING_BASE);
            }
            else if (hitDetector.HealthPercent < 20f) {
                Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_LOW_HEALTH);
            }
            else if (CanCarrySoldiers() && GetCurrentSoldierAmount() == 0) {
                Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_NO_SOLDIERS);
            }
        }
    }

    /// <summary>
    /// Stores the health and soldier count at touchdown so takeoff can measure what changed during
    /// the landing.
    /// </summary>
    public void LandingStarted() {
        healthBeforeLanding = hitDetector.HealthPercent;
        amountOfSoldierBeforeLanding = GetCurrentSoldierAmount();
    }

    /// <summary>
    /// Runs on takeoff. It requests leaving-base chatter within 4 m of the helipad, checks
    /// model-specific achievements against the landing snapshot, and records a highlight for troop
    /// drops made under fire.
    /// </summary>
    public void TakeoffStarted(float notRelandIn) {
        if (Vector3.Distance(GetLastPosition().position, basePosition) < 4f) {
            Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_LEAVING_BASE);
        }

        // Requires the bay to have been full at landing and empty at takeoff.
        if (GetModelName() == "UH-1D" && amountOfSoldierBeforeLanding == GetHelicopterInfo().infantryMaxAmount && GetCurrentSoldierAmount() == 0) {
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.UH1D_VALKYRIE_LANDING);
        }

        if (GetModelName() == "ACH-47" && !LandingBayEvacuationMode() && GetCurrentSoldierAmount() == 0)
        {
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.ACH47_I_LOVE_CHINOOK);
        }

        if (GetModelName() == "HH-53" && !LandingBayEvacuationMode() && GetCurrentSoldierAmount() == 0)
        {
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.HH53_BUS_STOP);
        }
        
        if ( GetModelName() == "Yak-24" && !LandingBayEvacuationMode() && GetCurrentSoldierAmount() == 0)
        {
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.YAK24_TRAIN_STOP);
        }

        //set at the end when all algorithms were done
        bool hasBeenDoneUnderFire = !LandingBayEvacuationMode() && amountOfSoldierBeforeLanding > GetCurrentSoldierAmount() && healthBeforeLanding - hitDetector.HealthPercent >= 10;
        if (hasBeenDoneUnderFire) {
            Singleton<GeforceHighlightsManager>.Instance.RecordLandingUnderFire();
        }
    }

    /// <summary>
    /// Order matters: the view toggle and weapon mode run first, then ProcessWeaponToggle, and the
    /// special-view transitions compare the weapon before and after that toggle.
    /// </summary>
    private void ProcessWeaponSwitch() {
        if (!IngameHUD.Ref.CanListenKeys()) return;

        if (playerInput.GetButtonDown("Switch Cockpit")) {
            ViewToggle();
        }

        // Captured before ProcessWeaponToggle so a change made this frame can close the old
        // weapon's special view and open the new one's.
        int prevWeapon = GetCurrentWeapon();
        if (playerInput.GetButtonDown("Weapon Mode")) {
            if (prevWeapon == PhotonLauncher.WEAPON_MINIGUN) { //weaponId == 7
                GetCurrentWeaponComponent().ChangeMode();
            }
            ViewToggleZoom();
        }

        ProcessWeaponToggle();

        int newWeapon = GetCurrentWeapon();
        // When the weapon changes, a special view is closed if the previous weapon needed one and
        // opened if the new one does.
        if (newWeapon != prevWeapon) {
            var weaponIndexToSpecialViewSettings = GetWeapons();
            ArmamentController armamentController;

            if (weaponIndexToSpecialViewSettings.TryGetValue(prevWeapon, out armamentController)) {
                if (armamentController.NeedsSpecialView) {
                    ViewCloseSpecial();
                }
            }

            if (weaponIndexToSpecialViewSettings.TryGetValue(newWeapon, out armamentController)) {
                if (armamentController.NeedsSpecialView) {
                    ViewGoSpecial(armamentController as ISpecialViewArmament); //actually armamentController supports this interface. we've checked this before
                }
            }
        }
    }
    /// <summary>
    /// Only raises a flag; the switch is carried out by ProcessWeaponToggle.
    /// </summary>
    public void ChangeWeaponFromSpecialView() {
        SwitchFromSpecialViewRequested = true;
    }

    /// <summary>
    /// The weapon selected before landing, restored on takeoff. After the restore it is set to
    /// WEAPON_INSTRUCTOR so the restore happens only once.
    /// </summary>
    int PreviousWeaponID = 0;

    /// <summary>
    /// While landed, the instructor weapon is forced and the method returns, so no other switching
    /// happens on the ground. In flight it restores the pre-landing weapon, honours a special-view
    /// exit, then reads number keys and scroll.
    /// </summary>
    private void ProcessWeaponToggle() {
        if (IsLanded()) {
            int curWeapon = GetCurrentWeapon();
            if (curWeapon != PhotonLauncher.WEAPON_INSTRUCTOR) {
                PreviousWeaponID = curWeapon;
                SwitchWeapon(PhotonLauncher.WEAPON_INSTRUCTOR);
            }
            return;
        } else {
            int curWeapon = GetCurrentWeapon();
            if (curWeapon == PhotonLauncher.WEAPON_INSTRUCTOR && PreviousWeaponID != PhotonLauncher.WEAPON_INSTRUCTOR) {
                SwitchWeapon(PreviousWeaponID);
                this.PreviousWeaponID = PhotonLauncher.WEAPON_INSTRUCTOR;
            }
        }

        // Leaving a special view selects id 1, else 2, else 3, else the instructor weapon, unless
        // id 1 is already selected.
        if (SwitchFromSpecialViewRequested) {
            SwitchFromSpecialViewRequested = false;
            if (GetCurrentWeapon() != 1) {
                if (guns.ContainsKey(1)) {
                    SwitchWeapon(1);
                } else if (guns.ContainsKey(2)) {
                    SwitchWeapon(2);
                } else if (guns.ContainsKey(3)) {
                    SwitchWeapon(3);
                } else {
                    SwitchWeapon(PhotonLauncher.WEAPON_INSTRUCTOR); // if there is no weapons or laser designator or whatever - go to neutral
                }
            }
        }

        // The first pressed key for an existing id wins. ATGM and mortar keys toggle: pressing the
        // ATGM key while it is selected goes to GetLowestWeaponId, e.g. id 1 when a gun exists.
        for (int i = 1; i < 8; i++) {
            if (guns.ContainsKey(i) && GameKey.IsGunButtonDown(i)) {
                if (i != PhotonLauncher.WEAPON_ATGM && i != PhotonLauncher.WEAPON_MORTAR) {
                    SwitchWeapon(i);
                } else {
                    int nextIdWeapon = GetLowestWeaponId();
                    ToggleWeapon(i, nextIdWeapon);
                }
                break;
            }
        }

        // "Next weapon" passes -1, which ScrollWeapon treats as upward to higher ids; "Prev
        // weapon" passes 1.
        if (IngameHUD.Ref.CanScrollWeapons()) {
            if (playerInput.GetButtonDown("Next weapon")) {
                float deltaScroll = -1;
                ScrollWeapon(deltaScroll);
            }

            if (playerInput.GetButtonDown("Prev weapon")) {
                float deltaScroll = 1;
                ScrollWeapon(deltaScroll);
            }
        }
    }

    private void ViewToggle() {
        CameraController.ViewToggle();
    }

    private void ViewToggleZoom() {
        CameraController.ViewToggleZoom();
    }

    private void ViewGoThird() {
        CameraController.IntoThird();
    }

    private void ViewGoCockpit() {
        CameraController.IntoCockpit();
    }
    
    private void ViewGoSpecial(ISpecialViewArmament viewSettings) {
        CameraController.IntoSpecial(viewSettings);
    }
    
    private void ViewCloseSpecial() {
        CameraController.CloseSpecial();
    }


    #region Weapon information
    /// <summary>
    /// Fixed zeroing range in metres used for bullet drop and zeroing angle; nothing in this class
    /// changes it.
    /// </summary>
    float gunAimingDistance = 300;

    /// <summary>
    /// Only ids 1 and 3 allow zeroing changes.
    /// </summary>
    public bool IsZeroingChangeableATM() {
        int curWeapon = GetCurrentWeapon();
        return curWeapon == 1 || curWeapon == 3;
    }

    public float GetZeroingDistance() {
        return gunAimingDistance;
    }

    /// <summary>
    /// Drop at the 300 m zeroing range for the current weapon, or 0 if it has no controller.
    /// </summary>
    public float GetBulletHeightDrop() {
        if (guns.ContainsKey(curWeaponId)) {
            return guns[curWeaponId].GetDropForDistance(gunAimingDistance);
        }
        return 0f;
    }

    /// <summary>
    /// Returns without launching while a missile is active, during the 1 s cooldown, or when
    /// DeployATGM returns null. Otherwise it stores the missile, seeds it with the current forward
    /// speed, and announces its id.
    /// </summary>
    private void LaunchATGMissile() {
        if (atgmMissile != null) {
            return;
        }

        if (!ReadyToATGM()) {
            return;
        }

        // The cast assumes the ATGM slot holds an ATGMController; any other type would throw here.
        ATGMBehaviour atgm = ((ATGMController)(object)guns[PhotonLauncher.WEAPON_ATGM]).DeployATGM(0); //if we here then WEAPON_ATGM type is ATGMController
        if (atgm == null) {
            return;
        }

        // Stored before SentBy so guidance in Update and the death callbacks find the missile.
        atgmMissile = atgm;
        atgm.SentBy(transform, GetLastPosition().GetForwardSpeed(), 0f);
        if (starter != null) {
            starter.SendATGMLaunch(atgm.GetATGMId());
        }

        Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_ATGM);
    }

    /// <summary>
    /// The cast assumes the Hydra slot is a HeatSeekerController; a missing key would throw on
    /// lookup.
    /// </summary>
    private void LaunchHeatSeeker() {
        HeatSeekerController Hydra = (HeatSeekerController)(object)guns[PhotonLauncher.WEAPON_HYDRA]; //saftey if this error occurs it's because armament has bad wiring
        if (Hydra.IsReady) {
            Hydra.DeployMissile();
            Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_AA);
        }
    }
    #endregion

    #region weapons

    #region missile avoidance attributes
    /// <summary>
    /// Number of lock-ons that ended without a MANPAD hit. At 10 it logs an AvoidedMissile event
    /// and the finished flag stops further counting.
    /// </summary>
    int missileAvoidanceSeries = 0;
    bool missileAvoidanceSeriesFinished = false;
    #endregion

    /// <summary>
    /// Recomputed by Update each alive frame and exposed through IsWeaponsAllowed.
    /// </summary>
    private bool weaponsAllowed = true;

    public bool IsWeaponsAllowed() {
        return weaponsAllowed;
    }

    public bool IRCMAvailible { get { return IRCMComponent != null; } }
    private DropIRCM IRCMComponent;


    /// <summary>
    /// A second registration logs an error but still replaces the first. The cast throws if the
    /// object is not a DropIRCM.
    /// </summary>
    public void RegisterIRCM(object ircmComponent) {
        if (IRCMComponent != null) {
            Debug.LogError("Duplicate IRCM component found!");
        }
        this.IRCMComponent = (DropIRCM)ircmComponent; //if it is not DropIRCM instance everything will crash
    }

    /// <summary>
    /// On a successful deploy, each live locked missile is sent toward a decoy point 75 m from the
    /// helicopter. Every call to GetWorldFlareDirection picks its own random direction, so decoy
    /// points can differ per missile.
    /// </summary>
    public void IRCMButtonPressed() {
        bool smoked = IRCMAvailible && IRCMComponent.DeployIRCM();
        if (smoked) {
            RecordIRCMLaunch();
            foreach (var missileScript in lockedMissiles) {
                if (missileScript != null) {
                    missileScript.IRCMDeployed(transform.position + GetWorldFlareDirection() * 75f);
                }
            }
            Debug.DrawLine(transform.position, transform.position + GetWorldFlareDirection() * 75, Color.red, 5f);

            if (starter != null) {
                PhotonStarter.Ref.SendIRCMDeploy();
            }
        }
    }

    /// <summary>
    /// Picks a random local drop direction and converts it to world space. Without drop directions
    /// it falls back to a world axis, not one relative to the helicopter.
    /// </summary>
    private Vector3 GetWorldFlareDirection() {
        if (IRCMAvailible && IRCMComponent != null && IRCMComponent.LocalDropDirections.Count > 0) {
            Vector3 flareDir = IRCMComponent.LocalDropDirections.Random();
            return transform.TransformDirection(flareDir).normalized;
        } else {
            //Selects left or right half of the 90 degree cone
            return UnityEngine.Random.RandomRange(0f, 1f) > 0.5f ? Vector3.right : Vector3.up;
        }
    }

    public DropIRCM GetIRCM() {
        return IRCMComponent;
    }

    #region missile warning

    /// <summary>
    /// Guards RunWhileHaveMissileOnUs so only one copy of its loop runs at a time.
    /// </summary>
    private bool runningMissileCheck = false;

    /// <summary>
    /// Missiles locked on this helicopter. Entries may be destroyed objects, and Add does not check
    /// for duplicates.
    /// </summary>
    List<SAMBehaviour> lockedMissiles = new List<SAMBehaviour>();
    /// <summary>
    /// Each lock starts its own approach tracker and a 10 s avoidance check. The highlight check
    /// starts only when this lock makes exactly two at once.
    /// </summary>
    public void MissileLocked(SAMBehaviour missileScript) {
        lockedMissiles.Add(missileScript);
        OnMissileLocked();

        StartCoroutine(FollowMissileCoroutine(missileScript));
        StartCoroutine(CheckForMissileDamageEvent(10f));

        if (lockedMissiles.Count == 2) {
            StartCoroutine(CheckForHighlightRecord(10f));
        }

        Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_MISSILE_LOCK);
    }

    public void MissileUnlocked(SAMBehaviour missileScript) {
        lockedMissiles.Remove(missileScript);
    }

    /// <summary>
    /// Every 0.5 s it raises OnMissileApproaching while the distance keeps shrinking. It stops when
    /// the missile is destroyed or unlocked, or the distance stops falling, e.g. 800, 650, 650
    /// stops on the third sample. The 10000 start lets the first sample count.
    /// </summary>
    private IEnumerator FollowMissileCoroutine(SAMBehaviour missileScript) {
        WaitForSeconds waitBeforeCheck = new WaitForSeconds(0.5f);
        float previousDistance = 10000f;
        while (missileScript != null
            && missileScript.transform != null
            && lockedMissiles.Contains(missileScript)) {

            float distanceToMissile = Vector3.Distance(missileScript.transform.position, transform.position);
            // Equal distance also ends the loop, so only a strictly closing missile keeps the
            // warning going.
            if (distanceToMissile >= previousDistance) {
                //missile began to recede or stayed at the same distance - it is not an approach anymore
                break;
            }
            previousDistance = distanceToMissile;

            OnMissileApproaching();

            yield return waitBeforeCheck;
        }
    }

    // been avoided without an explosive hit
    private IEnumerator CheckForMissileDamageEvent(float inTime) {
        // The finished flag is tested before the wait, so checks already waiting still count once
        // it is set.
        if (missileAvoidanceSeriesFinished) yield break;
        yield return new WaitForSeconds(inTime);
        // Counts as avoided when the last MANPAD explosion hit is at least inTime old, i.e. none
        // landed during the wait.
        if (Time.time - hitDetector.GetLastTimeFrom(ExplosionData.ExplosionSource.ManpadMissile) >= inTime) {
            missileAvoidanceSeries++;
            Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.AA_MISSILE_MISS);
        }
        if (missileAvoidanceSeries >= 10) {
            CombatLog.AddEvent(new CombatLog.AvoidedMissile(missileAvoidanceSeries));
            missileAvoidanceSeriesFinished = true;
        }
    }

    //been avoided without an explosive hit
    private IEnumerator CheckForHighlightRecord(float inTime) {
        // Same test as the avoidance check, but it records a highlight instead of counting.
        yield return new WaitForSeconds(inTime);
        if (Time.time - hitDetector.GetLastTimeFrom(ExplosionData.ExplosionSource.ManpadMissile) >= inTime) {
            Singleton<GeforceHighlightsManager>.Instance.RecordAAMiss();
        }
    }

    #endregion

    /// <summary>
    /// While any lock remains, it re-raises OnMissileLocked every 0.3 s and prunes destroyed
    /// missiles, then clears its guard flag.
    /// </summary>
    private IEnumerator RunWhileHaveMissileOnUs() {
        if (!runningMissileCheck) {
            runningMissileCheck = true;
            while (lockedMissiles.Count > 0) {
                OnMissileLocked();
                lockedMissiles.RemoveAll(lm => lm == null);
                yield return new WaitForSeconds(0.3f);
            }
            runningMissileCheck = false;
        }
    }


    #region radio spot
    /// <summary>
    /// Paint duration in seconds, reset by LightUpTargetArray on every call from the current game
    /// mode.
    /// </summary>
    float spottingTime = 50f;

    /// <summary>
    /// The opposing team is whichever of USA and RUSSIA this helicopter is not. SpotInView starts
    /// the cooldown whether or not it finds anything. A hit is painted locally, sent to the network
    /// and pinged at its center; a miss plays the failure sound.
    /// </summary>
    private void SpotAndRadioPressed() {
        if (IsRadioSpotterReady()) {
            int opTeam = GetTeam() == PhotonLauncher.USA ? PhotonLauncher.RUSSIA : PhotonLauncher.USA;
            var targetArray = SpotInView(opTeam);
            if (targetArray != null && !targetArray.IsEmpty) {
                LightUpTargetArray(targetArray, Battlefield.ActorId());
                PhotonStarter.Ref.SendTargetArray(targetArray);

                var radioSpotPing = PingFactory.SpotPing(targetArray.centerPosition);
                if (radioSpotPing != null) {
                    Singleton<PingsManager>.Instance.SendPing(radioSpotPing);
                }
            } else {
                AudioInHUD.PlaySpotFailed();
            }
        }
    }

    /// <summary>
    /// Entry point for arrays spotted by other players; null or empty arrays are ignored.
    /// </summary>
    public void ReceiveSpottedTargets(RadioSpotter.TargetArray targets, int actorId) {
        if (targets != null && !targets.IsEmpty) {
            LightUpTargetArray(targets, actorId);
        }
    }

    /// <summary>
    /// Paints soldiers' positions, mortars, vehicles and soldiers for 35 s in hardcore, 600 s in
    /// historic, otherwise 50 s. byPlayer defaults to -1.
    /// </summary>
    private void LightUpTargetArray(RadioSpotter.TargetArray targets, int byPlayer = -1) {
        if (PlayerData.IsHardcoreMode()) {
            spottingTime = 35f;
        } else if (PlayerData.IsHistoric) {
            spottingTime = 600f;
        } else {
            spottingTime = 50f;
        }

        if (targets.soldierPositionIds != null) {
            foreach (var soldierId in targets.soldierPositionIds) {
                Battlefield.GetSoldierPosition(soldierId).PaintForNext(spottingTime, byPlayer, false);
                // Sky-scanner and combat-log updates happen only when the array's team differs
                // from this helicopter's, i.e. for enemy targets.
                if (targets.team != GetTeam()) {
                    Singleton<MatchLogic>.Instance.SkyScanner.AntiaircraftSpotted(soldierId, spottingTime, takeIntoAccount: true);
                    CombatLog.AddEvent(new CombatLog.PaintedPosition(targets.team));
                }
            }
        }

        if (targets.mortarsIds != null) {
            foreach (var turretId in targets.mortarsIds) {
                Battlefield.GetDynamicTurret(turretId).PaintForNext(spottingTime, byPlayer, false);
                if (targets.team != GetTeam()) {
                    Singleton<MatchLogic>.Instance.SkyScanner.DynamicTurretSpotted(turretId, spottingTime, takeIntoAccount: true);
                    CombatLog.AddEvent(new CombatLog.PaintedMortar(targets.team));
                }
            }
        }

        if (targets.vehicleIds != null) {
            foreach (var vehicleId in targets.vehicleIds) {
                Battlefield.GetVehicle(vehicleId).PaintForNext(spottingTime, byPlayer, false);
                if (targets.team != GetTeam()) {
                    Singleton<MatchLogic>.Instance.SkyScanner.VehicleSpotted(vehicleId, spottingTime, takeIntoAccount: true);
                    CombatLog.AddEvent(new CombatLog.PaintedVehicle(targets.team));
                }
            }
        }

        if (targets.warriorIds != null) {
            foreach (var warriorId in targets.warriorIds) {
                Battlefield.GetWarrior(warriorId).PaintForNext(spottingTime, byPlayer, false);
                if (targets.team != GetTeam()) {
                    Singleton<MatchLogic>.Instance.SkyScanner.SoldierSpotted(warriorId, spottingTime, takeIntoAccount: true);
                    CombatLog.AddEvent(new CombatLog.PaintedSoldier(targets.team));
                }
            }
        }
    }
    #endregion

    #region weapons selection
    /// <summary>
    /// Selects id, or falls back to nextId when id is already selected.
    /// </summary>
    private void ToggleWeapon(int id, int nextId) {
        if (GetCurrentWeapon() == id) {
            CurrentWeapon(nextId);
        } else {
            CurrentWeapon(id);
        }
    }

    /// <summary>
    /// Preference is id 1, then id 2, then the bomb id; 0 when none exists.
    /// </summary>
    private int GetLowestWeaponId() {
        if (guns.ContainsKey(1)) {
            return PhotonLauncher.WEAPON_GUN;
        } else if (guns.ContainsKey(2)) {
            return PhotonLauncher.WEAPON_ROCKET;
        } else if (guns.ContainsKey(PhotonLauncher.WEAPON_BOMB)) {
            return PhotonLauncher.WEAPON_BOMB;
        } else {
            return 0;
        }
    }

    private void SwitchWeapon(int id) {
        CurrentWeapon(id);
    }

    ///DON'T USE CurrentWeapon = newWeapon! It doesn't update the value shown in editor
    /// dir is mice ScrollWheel delta, positive is down, negative is up
    private void ScrollWeapon(float dir) {
        int weapon = GetCurrentWeapon();

        if (dir < 0.0f) {
            weapon++;
            // Stopping at the current id means a single-weapon helicopter returns to the same
            // weapon instead of looping forever.
            while (!guns.ContainsKey(weapon) && weapon != GetCurrentWeapon()) {
                weapon++;
                if (weapon >= 8) weapon = 0;
            }
        } else if (dir > 0.0f) {
            weapon--;
            while (!guns.ContainsKey(weapon) && weapon != GetCurrentWeapon()) {
                weapon--;
                if (weapon < 0) weapon = 7;
            }
        }

        CurrentWeapon(weapon);
    }
    #endregion

    #endregion

    #region death

    /// <summary>
    /// Set by Killer, then sent by Dead and passed to the camera; -1 when no killer was reported.
    /// </summary>
    private int killerId = -1;
    /// <summary>
    /// Notifies listeners and the network of the kill before Dead runs, so Dead can forward
    /// killerId.
    /// </summary>
    public void Killer(KillerData data) {
        killerId = data.KillerID;
        BattlefieldNotificationCenter.Instance.PlayerWasKilled.Invoke(FragsHUD.PlayerID, data);

        PhotonStarter.Ref.SendLogDeath(data);
        
        Singleton<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_SHOTDOWN);
    }

    /// <summary>
    /// Combines damage-scaled repair time, the squad debuff and the longest rearm time, then cuts
    /// it for outnumbered teams, with a floor of 15 s.
    /// </summary>
    private int GetRepairTime() {
        //number is in range (0..1] where 0.25 is big_bonus_repair level and 0.5 is bonus_repair level
        float repairBonus = 1.0f;

        float squadUtilization = PlayerData.CurrentSquad.GetPointUtilization(); //return 0..4
        if (squadUtilization < SquadData.BIG_BONUS_REPAIR_LIMIT) {
            repairBonus = 0.25f;
        } else if (squadUtilization < SquadData.BONUS_REPAIR_LIMIT) {
            repairBonus = 0.5f;
        }

        float advantage = 0;
        if (!Battlefield.IsSandboxGame()) {
            int totalUs = Battlefield.GetTeamSize(PhotonLauncher.USA);
            int totalRus = Battlefield.GetTeamSize(PhotonLauncher.RUSSIA);

            // Positive when opponents outnumber this team. Each player beyond the first adds 0.15,
            // e.g. 3 more opponents give 0.3.
            int advantageTeam = (this.team == PhotonLauncher.USA) ? (totalRus - totalUs) : (totalUs - totalRus);
            if (advantageTeam >= 1) {
                advantage = 0.15f * (advantageTeam - 1);
            }
        }

        // The integer cast truncates. Example: repair time 120 at 40 percent health with bonus 1
        // gives 120*60/100 = 72.
        int firstNumber = (int)(repairBonus * helicopterInfo.GetRepairTime(armamentId) * (100 - hitDetector.HealthPercent) / 100);
        
        firstNumber += PlayerData.CurrentSquad.GetRepairDebuff();

        float maxTime = 0;
        var weaponsIdToGun = GetWeapons();
        foreach (var idWeapon in weaponsIdToGun.Values) {
            if (maxTime < idWeapon.GetTimeTillFullRefill()) {
                maxTime = idWeapon.GetTimeTillFullRefill();
            }
        }

        // Rearming can take longer than repair, so the larger wins, e.g. 72 against a 50 s refill
        // stays 72.
        int numberToReturn = Mathf.Max(firstNumber, (int)maxTime);

        // The cut is at least advantage*100 seconds, e.g. 0.3 on 72 gives max(30, 21.6) = 30,
        // leaving 42.
        if (advantage > 0) {
            int reduce = (int)Mathf.Max(advantage * 100, advantage * numberToReturn);
            numberToReturn -= reduce;
        }

        return Mathf.Max(15, numberToReturn);
    }

    /// <summary>
    /// Picks the time by squad point utilization: below the big-bonus limit it is the repair time,
    /// below the bonus limit it is the smaller of respawnTime and twice the repair time, otherwise
    /// the respawn time plus debuff. The same outnumbered cut and 15 s floor apply.
    /// </summary>
    private int GetRespawnTime() {
        float squadUtilization = PlayerData.CurrentSquad.GetPointUtilization(); //return 0..4

        float advantage = 0;
        if (!Battlefield.IsSandboxGame()) {
            int totalUs = Battlefield.GetTeamSize(PhotonLauncher.USA);
            int totalRus = Battlefield.GetTeamSize(PhotonLauncher.RUSSIA);

            int advantageTeam = (this.team == PhotonLauncher.USA) ? (totalRus - totalUs) : (totalUs - totalRus);
            if (advantageTeam >= 1) {
                advantage = 0.15f * (advantageTeam - 1);
            }
        }

        int numberToReturn = 37;

        // The initial 37 is overwritten in every branch.
        if (squadUtilization < SquadData.BIG_BONUS_REPAIR_LIMIT) {
            numberToReturn = helicopterInfo.GetRepairTime(armamentId);
        } else if (squadUtilization < SquadData.BONUS_REPAIR_LIMIT) {
            numberToReturn = (int)Mathf.Min((float)(helicopterInfo.respawnTime), 2.0f * helicopterInfo.GetRepairTime(armamentId));
        } else {
            numberToReturn = helicopterInfo.GetRespawnTime(armamentId) + PlayerData.CurrentSquad.GetRespawnDebuff();
        }

        if (advantage > 0) {
            int reduce = (int)Mathf.Max(advantage * 100, advantage * numberToReturn);
            numberToReturn -= reduce;
        }

        return (int)Mathf.Max(15, numberToReturn);
    }

    /// <summary>
    /// Runs once. It releases cargo, books the respawn timer outside training, informs Battlefield
    /// and the network, turns the body into a free-falling wreck, disables HUD and scanner
    /// tracking, checks loss achievements, and schedules destruction.
    /// </summary>
    private void Dead() {
        if (!dead) {
            dead = true;

            if (IsCarryingCargo()) {
                CargoSystem.UnhookCargo(this, connectedCargo);
            }

            // Training flights book no respawn time, leave HelicopterLoader and the shot-down
            // event out.
            if (!PhotonLauncher.Ref.IsTrainingFlight()) {
                var hi = GameData.GetHelicopterInfo( GetModelName() );
                PlayerData.ModelDead( GetModelName(), PhotonLauncher.GetRoomName() , GetRespawnTime());

                HelicopterLoader.HelicopterIsDead(transform, basePosition);
                BattlefieldNotificationCenter.Instance.HelicopterWasShotdown.Invoke(this, GetTeam());
            }

            Battlefield.HelicopterDisappered(this);

            if (starter != null) {
                starter.SendLocalDead(killerId);
                CombatStatistics.PlayerDead(starter.LocalPlayerId());
            } else {
                GameObject launcher = GameObject.Find("LocalLauncher");
                if (launcher != null) {
                    launcher.SendMessage("LostHelicopter");
                }
            }

            // Frees all rigidbody constraints and turns on gravity so physics takes over the
            // wreck.
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            rigidbody.constraints = RigidbodyConstraints.None;
            rigidbody.useGravity = true;
            rigidbody.isKinematic = false;
            rigidbody.drag = 0.5f;
            rigidbody.angularDrag = 0.5f;

            Helicopters.HeliPosition newPosition = modelBeh.GetLastPosition();

            float forwardSpeed = newPosition.GetForwardSpeed();
            float strafeSpeed = newPosition.strafeSpeed;
            float yawSpeed = newPosition.yawSpeed * Mathf.Sign(
                    Mathf.DeltaAngle(newPosition.direction.y, modelBeh.GetLastControl().desiredY)
            );

            // Seeds the falling wreck with local velocity: strafe and vertical speed plus the
            // forward movement converted into local space.
            DeadFlyingBehaviour dfb = gameObject.AddComponent<DeadFlyingBehaviour>();
            dfb.Initialize(
                new Vector3(modelBeh.GetLastPosition().strafeSpeed, modelBeh.GetLastPosition().verticalSpeed, 0) + transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement),
                modelBeh.GetFlightPerformance(),
                rotorRotationDirection);
            dfb.ReceiveAfterHitDestructionValues(basePosition);

            if (IngameHUD.Ref != null)
            {
                IngameHUD.Ref.Disable();
            }

            AudioInHUD.HelicopterDead();

            Singleton<MatchLogic>.Instance.SkyScanner.Remove(basePosition);
            Singleton<MatchLogic>.Instance.SkyScanner.Remove(transform);

            // Lets every child that implements WaitThenDie react; children without it are ignored.
            BroadcastMessage("WaitThenDie", SendMessageOptions.DontRequireReceiver);

            CameraController.ModelDead(true, killerId);

            if (GetModelName() == "UH-60A" && PhotonLauncher.Ref.LoadedMapName == "map_khost") {
                Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.BLACKHAWK_DOWN);
            }

            if (!PlayerData.IsHistoric && 
                PlayerData.CurrentSquad.Helicopters.Count == 3)
            {
                int totalAvailible = 0;
                foreach (var helData in PlayerData.CurrentSquad.Helicopters)
                {
                    if (PlayerData.IsModelReadyForBattle(helData.Model, PhotonLauncher.GetRoomName()))
                    {
                        totalAvailible++;
                    }
                }

                if (totalAvailible == 0)
                    Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.SHOTDOWN_LOSER);
            }

            // Unity defers Destroy to the end of the frame, so the lines after it still run with
            // this object alive.
            Destroy(modelBeh);
            Destroy(this);

            // A wreck within 100 m of the start position disappears after 4 s; elsewhere it stays
            // 90 s.
            if (Vector3.Distance(transform.position, StartPosition()) < 100) {
                Destroy(gameObject, 4);
            } else {
                Destroy(gameObject, 90);
            }
        }
    }

    /// <summary>
    /// Leaving for repair rather than dying. Outside training it books the repair time and the
    /// repair event, checks the three-critical achievement, releases cargo, tells the network, logs
    /// the sortie end with current health, and destroys the object at once, leaving no wreck.
    /// </summary>
    public void DeadByClearing() {
        if (!dead) {
            dead = true;

            if (!PhotonLauncher.Ref.IsTrainingFlight()) {
                var hi = GameData.GetHelicopterInfo(GetModelName());
                PlayerData.ModelRepair(GetModelName(), PhotonLauncher.GetRoomName(), GetRepairTime());
                BattlefieldNotificationCenter.Instance.HelicopterGoneRepairing.Invoke(this, GetTeam());

                // Three or more crit modules on the way out grant the achievement.
                if (hitDetector.ModuleSystem.GetAmountOfCritedModules() >= 3) {
                    Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.ON_A_WING_AND_A_PRAYER);
                }
            }

            if (IsCarryingCargo()) {
                CargoSystem.UnhookCargo(this, connectedCargo);
            }

            if (starter != null) {
                starter.SendLocalClearing();
                CombatStatistics.PlayerDead(starter.LocalPlayerId());
            } else {
                GameObject launcher = GameObject.Find("LocalLauncher");
                if (launcher != null) {
                    launcher.SendMessage("LostHelicopter");
                }
            }

            if (IngameHUD.Ref != null)
            {
                IngameHUD.Ref.Disable();
            }
            AudioInHUD.HelicopterDead();

            Singleton<MatchLogic>.Instance.SkyScanner.Remove(basePosition);
            Singleton<MatchLogic>.Instance.SkyScanner.Remove(transform);
            HelicopterLoader.HelicopterIsDead(transform, basePosition);
            Battlefield.HelicopterDisappered(this);

            CombatLog.AddEvent(new CombatLog.SortieEnd(hitDetector.HealthPercent));

            CameraController.ModelDead(false, 0);

            Destroy(modelBeh);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Ends the sortie when the round ends. It reports the death with killer 0, logs the sortie end
    /// at full health and destroys the object at once, with no repair or respawn booking.
    /// </summary>
    public void DeadByRoundEnd() {
        if (!dead) {
            dead = true;
            
            if (starter != null) {
                starter.SendLocalDead(0);
                CombatStatistics.PlayerDead(starter.LocalPlayerId());
            } else {
                GameObject launcher = GameObject.Find("LocalLauncher");
                if (launcher != null) {
                    launcher.SendMessage("LostHelicopter");
                }
            }
            
            if (IngameHUD.Ref != null)
            {
                IngameHUD.Ref.Disable();
            }
            AudioInHUD.HelicopterDead();
            Singleton<MatchLogic>.Instance.SkyScanner.Remove(basePosition);
            HelicopterLoader.HelicopterIsDead(transform, basePosition);
            Battlefield.HelicopterDisappered(this);
            
            CombatLog.AddEvent(new CombatLog.SortieEnd(healthPercent: 100f));

            Destroy(gameObject);
        }
    }

    #endregion

    #region ATGM

    /// <summary>
    /// The one guided missile in flight, or null; LaunchATGMissile refuses to launch while it is
    /// set.
    /// </summary>
    private ATGMBehaviour atgmMissile;

    /// <summary>
    /// Acts only while a missile is tracked: it tells the network, clears the reference and starts
    /// the 1 s relaunch delay. The argument is not compared.
    /// </summary>
    public void ATGMisDead(ATGMBehaviour whichOne) {
        if (atgmMissile != null) {
            if (starter != null) {
                starter.SendATGMDead();
            }
            atgmMissile = null;

            NextAtgmDelay();
        }
    }

    public void ATGMhitHeli(ATGMBehaviour whichOne) {
        ATGMisDead(whichOne);
    }

    /// <summary>
    /// Clears the missile only when the network id matches the tracked one; a mismatch is logged
    /// and the missile is kept.
    /// </summary>
    public void NetworkATGMHit(int atgmId) {
        if (atgmMissile != null) {
            if (GameSettings.DebugModeBool) {
                Debug.Log("PhotonLocalHelicopter NetworkATGMHit");
            }
            if (atgmMissile.GetATGMId() == atgmId) {
                atgmMissile.DeadFromNetwork();
                atgmMissile = null;

                NextAtgmDelay();
            } else {
                Debug.LogError("PhotonLocalHelicopter got ATGM Hit, but wrong atgmId == " + atgmId);
            }
        }
    }

    /// <summary>
    /// True once Time.time passes the stored deadline. The deadline starts at 0, so the first
    /// launch is allowed at once.
    /// </summary>
    private bool ReadyToATGM() {
        return (Time.time > atgmLaunchCooldown);
    }
    /// <summary>
    /// Absolute time before which no new ATGM may launch, set 1 s ahead whenever a missile ends.
    /// </summary>
    float atgmLaunchCooldown = 0;

    private void NextAtgmDelay() {
        this.atgmLaunchCooldown = Time.time + 1f;
    }
    #endregion

    #region Spotting
    public bool HasRadioSpotter { get { return GetCombatClass() == HelicopterInfo.CombatClass.Reconnaissance; } }
    /// <summary>
    /// Absolute time when spotting is ready again; the length of the last cooldown is kept for the
    /// progress bar.
    /// </summary>
    float radioSpotterCooldown = 0;
    float radioSpotterCooldownLastLength = 10f;
    float radioSpotterUseCooldown = 10f;
    float radioSpotterSphereRadius = 70;
    float radioSoldierSpotDistance = 500;
    public bool IsRadioSpotterReady() {
        return radioSpotterCooldown < Time.time;
    }
    /// <summary>
    /// Fraction of the cooldown elapsed, or valueIfReady when ready. Example: a 10 s cooldown with
    /// 4 s left gives 1 - 0.4 = 0.6.
    /// </summary>
    public float GetRadioSpotterProgress(float valueIfReady = -1f) {
        if (IsRadioSpotterReady()) return valueIfReady;
        return 1f - ((radioSpotterCooldown - Time.time) / radioSpotterCooldownLastLength);
    }


    /// <summary>
    /// Casts the camera's view ray up to the maximum viewing distance and collects enemies within
    /// 70 m of the hit point. A miss gives an empty array, and a call during cooldown returns null.
    /// </summary>
    public RadioSpotter.TargetArray SpotInView(int opTeam) {
        RadioSpotter.TargetArray newArray;
        if (radioSpotterCooldown > Time.time) return null;

        RaycastHit hit;
        if (Physics.Raycast(CameraAim.ViewerRay, out hit, CameraQualityScript.MaximumViewingDistance)) {

            List<SoldierPosition> newTmpPos = Battlefield.GetPositionsInRange(opTeam, hit.point, radioSpotterSphereRadius);
            List<Vehicle> newVehicles = Battlefield.GetVehiclesInRange(opTeam, hit.point, radioSpotterSphereRadius);
            List<WarriorController> newWarr = Battlefield.GetSoldiersInRange(opTeam, hit.point, radioSpotterSphereRadius);
            // Soldiers and turrets further than the class-specific scanner distance from the
            // helicopter are dropped, even inside the 70 m sphere.
            newWarr.RemoveAll(w => Vector3.Distance(w.GetCenterPosition(), transform.position) > Singleton<MatchLogic>.Instance.SkyScanner.soldierDistanceByClass[((int)GetCombatClass())]);

            List<DynamicTurret> newTurret = Battlefield.GetDynamicTurretsInRange(opTeam, hit.point, radioSpotterSphereRadius);
            newTurret.RemoveAll(w => Vector3.Distance(w.GetCenterPosition(), transform.position) > Singleton<MatchLogic>.Instance.SkyScanner.soldierDistanceByClass[((int)GetCombatClass())]);

            newArray = new RadioSpotter.TargetArray(opTeam, hit.point, newTmpPos, newVehicles, newWarr, newTurret);
        } else {
            newArray = new RadioSpotter.TargetArray();
        }

        // An empty result costs half the cooldown: 5 s normally, 10 s in hardcore. A hit costs 10
        // s, or 20 s in hardcore.
        var cdMultiplier = PlayerData.IsHardcoreMode() ? 2f : 1f; // doubled CD for Hardcore mode 
        if (newArray.IsEmpty) {
            this.radioSpotterCooldownLastLength = cdMultiplier * this.radioSpotterUseCooldown / 2;
            this.radioSpotterCooldown = Time.time + this.radioSpotterCooldownLastLength;
        } else {
            this.radioSpotterCooldownLastLength = cdMultiplier * this.radioSpotterUseCooldown;
            this.radioSpotterCooldown = Time.time + this.radioSpotterCooldownLastLength;
        }

        return newArray;
    }
    #endregion

    #region refill

    public void HelicopterRefilled(int type) {
        if (starter != null) {
            starter.SendHelicopterRefilled(type);
        }
    }
    #endregion

    /// <summary>
    /// Carried cargo is handed to CargoSystem.ClearHelicopter instead of unhooked, and the HUD is
    /// disabled.
    /// </summary>
    public void LeaveRoom() {
        if (IsCarryingCargo()) {
            CargoSystem.ClearHelicopter(this, connectedCargo);
        }

        if (IngameHUD.Ref != null)
        {
            IngameHUD.Ref.Disable();
        }
    }

    #region camera
    public bool IsThirdPersonMode() {
        return CameraController.IsThirdPerson;
    }

    public override bool IsCockpitMode() {
        return CameraController != null ? CameraController.IsCockpit : false;
    }

    public override bool IsSpecialMode() {
        return CameraController != null ? CameraController.IsSpecial : false;
    }

    public Vector3 GetCurrentAimPoint() {
        return CameraController.GetCurrentAimPoint();
    }
    #endregion

    #region getters/setters

    #region weapons settings

    private int curWeaponId;

    /// <summary>
    /// Only switches to or from the mortar are sent: gun to mortar sends the mortar id, mortar to
    /// gun sends -1, and gun to rockets sends nothing.
    /// </summary>
    private void CurrentWeapon(int id) {
        int curWeapon = curWeaponId;

        // Both ids are tested before curWeaponId changes, so leaving the mortar is also detected.
        bool sendCurWeapon = ShouldSendWeaponSwitch(curWeapon);
        bool sendNewWeapon = ShouldSendWeaponSwitch(id);

        // weapon switches only rarely, don't send all switches
        if (sendNewWeapon || sendCurWeapon) {
            int weaponToSend = sendNewWeapon ? id : -1;
            PhotonStarter.Ref.SendWeaponSwitch(weaponToSend);
            OnWeaponSwitched.Invoke(this, weaponToSend);
        }

        // Acts on the old weapon because curWeaponId is not yet updated: reselecting the minigun
        // cycles its mode, and leaving it sets it to automatic.
        if (curWeaponId == PhotonLauncher.WEAPON_MINIGUN) {
            if (id == PhotonLauncher.WEAPON_MINIGUN) {
                ((object)GetCurrentWeaponComponent() as DoorGunnerController).ChangeMode();
            } else {
                ((object)GetCurrentWeaponComponent() as DoorGunnerController).ChangeToAuto();
            }
        }

        curWeaponId = id;

        // A newly selected minigun switches to manual.
        if (curWeaponId == PhotonLauncher.WEAPON_MINIGUN) {
            ((object)GetCurrentWeaponComponent() as DoorGunnerController).ChangeToManual();
        }

        ConstructCachedLocalizedGunName();
    }

    protected bool ShouldSendWeaponSwitch(int weaponIndex) {
        return weaponIndex == PhotonLauncher.WEAPON_MORTAR;
    }

    public int GetCurrentWeapon() {
        return curWeaponId;
    }

    public Vector3 GetCurrentGunDirectionVector() {
        if (guns != null && guns.ContainsKey(curWeaponId)) {
            return guns[curWeaponId].DirectionVector();
        } else {
            return Vector3.zero;
        }
    }

    public Vector3 GetCurrentGunPosition() {
        if (guns != null && guns.ContainsKey(curWeaponId)) {
            return guns[curWeaponId].GetPosition();
        } else {
            return Vector3.zero;
        }
    }

    public float GetCurrentGunZeroingAngle() {
        if (guns != null && guns.ContainsKey(curWeaponId)) {
            return guns[curWeaponId].GetAngleForDistance(gunAimingDistance);
        } else {
            return 0;
        }
    }

    public float GetCurrentGunElevation() {
        if (guns != null && guns.ContainsKey(curWeaponId)) {
            return guns[curWeaponId].additionalElevation;
        } else {
            return 0;
        }
    }

    public string GetCurrentGunShortName() {
        if (!guns.ContainsKey(curWeaponId)) {
            Debug.LogError("GetCurrentGunShortName cannot find gun #" + curWeaponId);
            return "ERROR";
        }
        return guns[curWeaponId].shortName;
    }

    string cachedLocalizedNameWithCaliber = string.Empty;
    /// <summary>
    /// Caches the HUD label for ids 1 to 5. Ids 1 to 4 get the caliber and a localized millimetre
    /// suffix; id 5 gets only its localized name. Any other id gives an empty label.
    /// </summary>
    private void ConstructCachedLocalizedGunName() {
        if (curWeaponId < 1 || curWeaponId > 5) {
            cachedLocalizedNameWithCaliber = string.Empty;
            return;
        }
        if (!guns.ContainsKey(curWeaponId)) {
            Debug.LogError("ConstructCachedLocalizedName cannot find gun #" + curWeaponId);
            cachedLocalizedNameWithCaliber = "ERROR";
            return;
        }
        string localizedShortNameOrKey = Localization.Get("Armament." + guns[curWeaponId].shortName);
        // Example: a weapon at id 2 with caliber 70 gives its localized name, a space, 70 and the
        // millimetre suffix.
        cachedLocalizedNameWithCaliber = localizedShortNameOrKey + (curWeaponId <= 4 ? (" " + guns[curWeaponId].caliber + Localization.Get("Armament.mm")) : string.Empty);
    }

    public string GetCurrentGunShortNameWithCaliberLocalized() {
        return cachedLocalizedNameWithCaliber;
    }

    #endregion
    public Helicopters.HeliData GetHeliData() {
        return modelBeh.GetHeliData();
    }

    /// <summary>
    /// False once modelBeh is gone, as after Dead destroys it.
    /// </summary>
    public bool IsLanded() {
        return modelBeh != null ? modelBeh.GetLastPosition().landing : false;
    }

    /// <summary>
    /// On base means landed within 20 m of the helipad position.
    /// </summary>
    public bool IsLandedOnBase() {
        return IsLanded() && Vector3.Distance(basePosition, transform.position) < 20f;
    }

    public bool IsLandedInRepairZone() {
        return IsLanded() && landingBay.IsInsideRepairZone;
    }

    public bool IsLandedInWeaponReinforcementZone() {
        return IsLanded() && landingBay.IsInsideWeaponReinforcement;
    }

    public bool IsLandedInSoldierReinforcementZone() {
        return IsLanded() && landingBay.IsInsideSoldierReinforcement;
    }

    /// <summary>
    /// Also refreshes the cached guns dictionary, so the other guns readers see the latest one.
    /// </summary>
    public Dictionary<int, ArmamentController> GetWeapons() {
        return guns = modelBeh.GetGunDict();
    }

    /// <summary>
    /// Returns null for the instructor weapon or, after logging an error, for an id missing from
    /// guns; callers that cast the result must expect null.
    /// </summary>
    public ArmamentController GetCurrentWeaponComponent() {
        if (GetCurrentWeapon() != PhotonLauncher.WEAPON_INSTRUCTOR) { //== 0 means shooting not available: instructor
            if ((guns).ContainsKey(GetCurrentWeapon())) {
                return guns[GetCurrentWeapon()];
            } else {
                Debug.LogError("GetCurrentWeaponComponent cannot find GetCurrentWeapon() = " + GetCurrentWeapon());
                return null;
            }
        } else {
            return null;
        }
    }

    private string nickname = "noname";
    public string GetNickname() {
        return nickname;
    }

    //PhotonHelicopterBase methods
    public override bool IsLocalHelicopter() {
        return true;
    }
    
    public override bool IsRemoteHelicopter() {
        return false;
    }

    public override string GetPlayerName() {
        return GetNickname();
    }

    public Transform GetHeliTransform() {
        return transform;
    }

    public GameObject GetHeliGameObject() {
        return gameObject;
    }
    
    public int GetGameObjectId() {
        return gameObject.GetInstanceID();
    }

    public bool IsIRCMAvailable() {
        return IRCMAvailible;
    }

    public bool HasLandingBay() {
        return landingBay != null;
    }

    public bool CanCarrySoldiers() {
        return landingBay != null && GetHelicopterInfo().infantryMaxAmount > 0;
    }

    public bool LandingBayEvacuationMode() {
        return landingBay != null ? landingBay.IsEvacuationMode() : false;
    }

    public int GetEvacuatedOnBoardCount() {
        return landingBay != null ? landingBay.GetEvacuatedCount() : 0;
    }

    public int GetCurrentSoldierAmount() {
        return landingBay != null ? landingBay.GetCurrentSoldierAmount() : 0;
    }

    public int GetCurrentSoldierAmount(int type) {
        return landingBay != null ? landingBay.GetCurrentSoldierAmount(type) : 0;
    }

    public int GetTotalSoldierAmount(int type) {
        return landingBay != null ? landingBay.GetTotalSoldierAmount(type) : 0;
    }

    public int GetDeployedSoldierAmount(int type) {
        return landingBay != null ? landingBay.GetDeployedSoldierAmount(type) : 0;
    }

    public int GetTotalSpecialSoldierAmount() {
        return landingBay != null ? landingBay.GetTotalSpecialSoldierAmount() : 0;
    }

    public int CountMySuitableWarrior() {
        return landingBay != null ? landingBay.CountMySuitableWarrior() : 0;
    }

    public int CountMySuitableWarrior(int type) {
        return landingBay != null ? landingBay.CountMySuitableWarrior(type) : 0;
    }

    public int GetAmountOfEvacueesAround() {
        return landingBay != null ? landingBay.GetAmountOfEvacueesAround() : 0;
    }

    public int CountMyPickingUpWarriors(int type) {
        return landingBay != null ? landingBay.CountMyPickingUpWarriors(type) : 0;
    }

    /// <summary>
    /// The deployer is shown only while special soldiers are aboard.
    /// </summary>
    public bool ShowTroopsDeployer() {
        return landingBay != null && landingBay.GetCurrentSpecialSoldierAmount() > 0 ? landingBay.ShowTroopsDeployer : false;
    }

    public bool IsPossibleToDeployTroops() {
        return landingBay != null ? landingBay.IsPossibleToDeployTroops : false;
    }

    /// <summary>
    /// Returns true whenever a landing bay exists, whatever the bay does with the request.
    /// </summary>
    public bool DeployTrooper(Vector3 spawnPosition, int type, Vector3 destination, int seatsAmount) {
        if (landingBay != null) {
            landingBay.DeployTrooper(spawnPosition, type, destination, seatsAmount);
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Editor-only marker drawn at the rigidbody's center of mass when the object is selected.
    /// </summary>
    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position + GetComponent<Rigidbody>().centerOfMass, 1);
    }

    public float GetHealthPercent() {
        return hitDetector.HealthPercent;
    }
    #endregion // #region getters/setters

}
