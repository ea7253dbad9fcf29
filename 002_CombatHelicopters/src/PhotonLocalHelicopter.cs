/*
 * Runs the locally piloted helicopter. Each frame it reads player input, adjusts gun elevation,
 * passes the control to the model behaviour and mirrors that control and the position to the
 * network starter. It also fires the special weapons, handles weapon selection, countermeasures,
 * cargo hooking, radio spotting and radio chatter. SetInitialData must run before CallSortie,
 * which sends the packed data. InitializeComponents must run before Start and Update, because both
 * rely on the input reader, model behaviour and hit detector it wires up. The guns dictionary, the
 * selected slot, the guided missile in flight, the hooked cargo and the dead flag are shared
 * across all these paths. The three ending paths (shot down, cleared for repair, round end) each
 * run at most once, guarded by the dead flag.
 */
using CombatHelicopters.Enhanced.Experimental;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters;
using CombatHelicopters.Behaviours;
using CombatHelicopters.Behaviours.HeliPartsBehaviours;
using CombatHelicopters.Behaviours.Landing;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Level;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using WeaponsHUD = CombatHelicopters.HUD.Game.WeaponsHUD;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using CombatHelicopters.Pings;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using JEM.Unity;
using static CombatHelicopters.Enhanced.Experimental.LocalHelicopterGhost;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using static CombatHelicopters.Common.ModelBehaviour;
using static UnityEngine.Mathf;

public class PhotonLocalHelicopter : PhotonHelicopterBase
{
	/// <summary>
	/// First shot slot seen on the previous frame, or -1 when nothing was held. Update compares
	/// against it so the mortar reacts only on the frame the held slot changes.
	/// </summary>
	private int CurrentWeaponShot = -1;
	private PhotonStarter starter;
	/// <summary>
	/// These hide the base class events. Starting them as empty delegates lets the code invoke them
	/// without a null check, even when nobody has subscribed.
	/// </summary>
	new public static System.Action OnMissileLocked = () => {};
    new public static System.Action OnMissileApproaching = () => {};
    new public static System.Action OnTeamChanged = () => {};

    private string nickname = "noname";

    public HitLocalDetector hitDetector { get; private set; }
	private ReadInputScript readInput;
	private PhotonInitialData pid;

    /// <summary>
    /// Filled by GatherAllRenderers and used by the two shadow-mode methods; destroyed entries are
    /// purged before each use.
    /// </summary>
    private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();

    /// <summary>
    /// Sign of the independent rotor's spin (+1 or -1), taken while gathering renderers and later
    /// handed to the falling wreck on death.
    /// </summary>
    private float rotorRotationDirection = 1;
    
    /// <summary>
    /// Weapon controllers keyed by slot id. The key set decides which slots can be selected,
    /// scrolled to or fired. GetWeapons overwrites it from the model each time it is called.
    /// </summary>
    private Dictionary<int, ArmamentController> guns;
    private Player playerInput;

    private EnhancedLandingBayController landingBay;
    /// <summary>
    /// This field, nextStatusRecording and nextClosestCargoCheck hold Time.time deadlines; Update
    /// runs the matching task once Time.time passes the value, then pushes it forward by the
    /// cooldown.
    /// </summary>
    private float timeForNextRegularChatterCheck;
    private bool barelyAliveCalled;
    private float nextStatusRecording;
    private float nextClosestCargoCheck;
    private CargoBehaviour closestGroundedCargo;
    private CargoBehaviour connectedCargo;
    private ATGMBehaviour atgmMissile;
    private DropIRCM IRCMComponent;
    /// <summary>
    /// Slot currently selected. PreviousWeaponID remembers the slot that was stowed on landing so
    /// it can be restored after takeoff.
    /// </summary>
    private int curWeaponId;
    private int PreviousWeaponID;
    /// <summary>
    /// Fixed zeroing distance; the bullet drop and zeroing angle queries for the current gun are
    /// all evaluated at this range.
    /// </summary>
    private float gunAimingDistance = 300f;

    /// <summary>
    /// Active critical-module alerts; Update removes each entry once Time.time passes its timeTill.
    /// </summary>
    public List<HelicopterModuleCritical> CriticalHits = new List<HelicopterModuleCritical>();

    public HelicopterStateRecorder StateRecorder { get; private set; }
    public LocalHelicopterGhost HelicopterGhost { get; private set; }
    
    public void SetName(string nick)
    {
        nickname = nick;
    }
    
    /// <summary>
    /// Copies the spawn choices into the inherited fields and packs them into the initial-data
    /// object that CallSortie sends. yDirection is kept only inside that packed object.
    /// </summary>
    public void SetInitialData(string model, Vector3 position, float yDirection, EnhancedNationTeam nteam, int armament, int newGunners, bool newFlares, int newCamo)
    {
        modelname = model;
        basePosition = position;
        team = nteam;
        armamentId = armament;
        gunners = newGunners;
        flares = newFlares;
        camoNum = newCamo;

        pid = new PhotonInitialData(modelname, position, yDirection, team, armament, gunners, flares, camoNum);
    }

    public void CallSortie()
    {
        // The actor number is set from the starter before the helicopter is announced. Without a
        // starter nothing is sent or logged, but the HUD message below still appears.
        if (starter != null)
        {
            actorNr = starter.LocalPlayerId();
            starter.SendOurHelicopter(pid, this);
            CombatStatistics.PlayerSortie(starter.LocalPlayerId(), GameData.GetHelicopterName(modelname, armamentId), (int)team, modelname);
            CombatLog.AddEvent(new CombatLog.SortieStart(modelname));
        }
        else
        {
            Debug.LogError("PhotonStarter is null in PLH");
        }

        if (IngameHUD.Ref != null)
            IngameHUD.Ref.Frags.AddYouSelectedHelicopterMessage();
    }

	/// <summary>
	/// Expects a ModelBehaviour on this object and the landing center, landing bay and helicopter
	/// info on its first child. The ghosting setup gives the recorder its snapshot target and
	/// preallocates snapshots before the ghost is generated.
	/// </summary>
	public void InitializeComponents()
	{
		readInput = gameObject.AddComponent<ReadInputScript>();
		modelBeh = gameObject.GetComponent<ModelBehaviour>();
		hitDetector = gameObject.AddComponent<HitLocalDetector>();
		hitDetector.SetLocalHelicopter(this);
		landingCenter = transform.GetChild(0).GetComponent<EnhancedLandingCenter>();
		landingBay = transform.GetChild(0).GetComponent<EnhancedLandingBayController>();
        helicopterInfo = transform.GetChild(0).GetComponent<EnhancedHelicopterInfo>();

        if (GameSettings.LocalHitboxGhosting)
        {
            StateRecorder = gameObject.AddComponent<HelicopterStateRecorder>();
            StateRecorder.StateManager.SnapshotTarget = transform;
            
            StateRecorder.PreallocateSnapshotCollection();
            
            HelicopterGhost = gameObject.AddComponent<LocalHelicopterGhost>();
            HelicopterGhost.GenerateGhost();
        }
    }

	void Awake()
	{
        // Cached once; later network calls all test this field for null, so a scene without a
        // starter runs fully offline.
        starter = PhotonStarter.Ref;
    }

	/// <summary>
	/// Set at the end of Start; the chatter check uses it to suppress the approaching-base call
	/// during the first 60 seconds of a sortie.
	/// </summary>
	float SpawnTime { get; set; }

    void Start()
    {
        playerInput = ReInput.players.GetPlayer(0);
        
        if (IngameHUD.Ref != null)
        {
            IngameHUD.Ref.Enable(this);
        }

        Battlefield.LocalHelicopterAppeared(this);
        MatchLogic.Instance.SkyScanner.HelipadChanged(basePosition);
        MatchLogic.Instance.SkyScanner.HelicopterChanged(this.transform, this.team);
        AttachCameraToHelicopter();
        StartCoroutine(ControlNavigationLights());

        GatherAllRenderers();

        // The HUD fills guns only when it is shown, so they are taken from the model here.
        guns = modelBeh.GetGunDict();
        // Assigned directly rather than through CurrentWeapon. So at spawn no weapon-switch
        // message is sent, and the cached localized gun name is not built until the first real
        // switch.
        curWeaponId = GetLowestWeaponId();
        PreviousWeaponID = 0;

        // Update has not run yet, so both cargo references are still null here and the HUD starts
        // with no connected or nearby cargo.
        if (WeaponsHUD.CargoHUD.Instance != null)
        {
            WeaponsHUD.CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
            WeaponsHUD.CargoHUD.Instance.RegisterNearestCargo(closestGroundedCargo);
        }

        IPlatformRPCResolver serviceResolver = EnhancedPlatform.GetController().RPCResolver;
        string modelName = GetModelName();
        int armamentNum = GetArmamentNum();
        // Reports the current model name and armament number to the platform's RPC resolver; the
        // locals exist so they can be passed as in arguments.
        serviceResolver.UpdateHelicopter(in modelName, in armamentNum);
        
        SpawnTime = Time.time;
    }

    private void GatherAllRenderers()
    {
        // Clearing first keeps repeated calls from adding the same renderer twice.
        meshRenderers.Clear();
        GatherAllRenderersRecursive(meshRenderers, transform);
    }

    private void GatherAllRenderersRecursive(List<MeshRenderer> listToAdd, Transform child)
    {
        // Hack 1: The rotor is a child of the actual Rotor, so it's not really all that independent. When the rotor script is attached,
        // it's because this is an independent rotor component.
        var rotorScript = child.GetComponent<RotorScript>();
        if (rotorScript != null)
        {
            // Mathf.Sign gives 1 for zero or positive and -1 for negative. For example, direction
            // -1 and speed 300 give -1. Returning here skips this transform's renderer and its
            // whole subtree. If several rotors are found, the last one visited sets the direction.
            rotorRotationDirection = Sign(rotorScript.direction * rotorScript.rotorSpeed);
            return;
        }
        
        var renderer = child.GetComponent<MeshRenderer>();
        if (renderer != null)
            listToAdd.Add(renderer);

        foreach (Transform grandChild in child)
            GatherAllRenderersRecursive(listToAdd, grandChild);
    }

    public float RotorRotationDirection => rotorRotationDirection;

    public void RenderOnlyShadows()
    {
        // Destroyed renderers compare equal to null in Unity, so they are dropped before use.
        // ShadowsOnly hides the mesh but keeps its shadow; RenderAsUsual restores normal rendering
        // with shadows.
        meshRenderers.RemoveAll(r => r == null);
        foreach (var mr in meshRenderers)
            mr.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
    }
    
    public void RenderAsUsual()
    {
        meshRenderers.RemoveAll(r => r == null);
        foreach (var mr in meshRenderers)
            mr.shadowCastingMode = ShadowCastingMode.On;
    }

    void Update()
	{
        // Input is read and elevation adjusted on every frame, even while the room is still
        // waiting and the rest of Update is skipped.
        HeliPosition lastPosition = modelBeh.GetLastPosition();
        HeliControl control = readInput.ReadInput(lastPosition, GetCurrentAimPoint());

        if (IsSpecialMode()) 
        {
            // In special view the player's pitch request is replaced by the gun's extra elevation;
            // otherwise it is added. For example, a request of 2 with elevation 1.5 gives 3.5. A
            // missing guns dictionary or slot contributes 0.
            control.desiredX = guns == null || !guns.ContainsKey(GetCurrentWeapon()) ? 0f : guns[GetCurrentWeapon()].additionalElevation;
        } else
        {
            control.desiredX = control.desiredX + (guns == null || !guns.ContainsKey(GetCurrentWeapon()) ? 0f : guns[GetCurrentWeapon()].additionalElevation);
        }

        // While the room is waiting, nothing past this point runs: no control reaches the model,
        // and firing, keys, cargo and timers are all paused.
        if (starter != null && PhotonStarter.Ref.IsRoomWaiting())
        {
            return;
        }

        if (!dead)
        {
            // Only training flights block fire, and only inside a no-shoot zone. Every other
            // frame, including frames without shots, sets weaponsAllowed back to true.
            if (control.shots != null && control.shots.Length > 0 && PhotonLauncher.Instance.IsTrainingFlight()) 
            {
                if (NoShootZone.IsInside(lastPosition.position))
                {
                    control.shots = null;
                    weaponsAllowed = false;
                }
                else
                {
                    weaponsAllowed = true;
                }
            }
            else
            {
                weaponsAllowed = true;
            }

            modelBeh.ReceiveControl(control);

            if (starter != null)
            {
                // The starter gets the control as the model recorded it after applying it, not the
                // raw input.
                starter.ReceiveInput(modelBeh.GetLastControl());
                starter.ReceivePosition(lastPosition);
            }

            Map.UpdatePos(0, lastPosition.position, lastPosition.direction.y);

            // Runs the ammo, health and base chatter check at most once per
            // regularChatterCheckCooldown (5 s).
            if (Time.time > timeForNextRegularChatterCheck)
            {
                timeForNextRegularChatterCheck = Time.time + regularChatterCheckCooldown;
                DoRegularChatterCheck();
            }
        }

        // Only the first shot slot is examined, and this block runs even when dead. A guided
        // missile launches only when none is in flight. The heat seeker is attempted every frame
        // the shot is held and fires when ready. The mortar acts once per press: it uses a waiting
        // squad strike if one exists, otherwise the local mortars.
        if (control.shots != null && control.shots.Length > 0)
        {
            int currentWeaponShot = control.shots[0];
            bool isWeaponSwitch = currentWeaponShot != CurrentWeaponShot;
            CurrentWeaponShot = currentWeaponShot;
            switch (CurrentWeaponShot)
            {
                case PhotonLauncher.WEAPON_ATGM_LAUNCHER:
                    if (atgmMissile == null) LaunchATGMissile();
                    break;
                case PhotonLauncher.WEAPON_HEATSEEKER:
                    LaunchHeatSeeker();
                    break;
                case PhotonLauncher.WEAPON_MORTAR:
                    if (isWeaponSwitch)
                    {
                        if (PlayerData.CurrentSquad.Features.HasStrikeWaiting())
                        {
                            SquadFeatures.StrikeAbility strikeAbility = PlayerData.CurrentSquad.Features.PopOneStrike(false);
                            Debug.Log("PhotonLauncher.WEAPON_MORTAR call strike " + strikeAbility);
                            MatchLogic.Instance.MortarsController.LaunchStrike(strikeAbility);
                        }
                        else
                        {
                            JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.ShootMortarsLocal();
                        }
                    }

                    break;
            }
        }
        else
        {
            // Resetting to -1 makes the next press count as a change, so the mortar can fire
            // again.
            CurrentWeaponShot = -1;
        }

        // Listen for the following keys only if the chat is closed
        if (IngameHUD.Ref.CanListenKeys())
        {
            // Reloading needs a selected, air-refillable weapon while airborne; the cast assumes
            // every air-refillable weapon is a GunController.
            if (GameKey.IsDown("Reload") && GetCurrentWeapon() != PhotonLauncher.WEAPON_NONE && GetCurrentWeaponComponent().IsAirRefillable && !IsLanded())
            {
                ((GunController)GetCurrentWeaponComponent()).StartAirReloadIfPossible();
            }

            if (atgmMissile != null)
            {
                // With the guided missile selected, it follows the camera's far aim point and the
                // same point is sent to the network so remote copies steer alike.
                if (GetCurrentWeapon() == PhotonLauncher.WEAPON_ATGM_LAUNCHER)
                {
                    atgmMissile.TargetCoordinates(CameraAim.FarAim);
                    if (starter != null && !dead)
                        starter.UpdateATGMControl(CameraAim.FarAim);
                }
                else
                {
                    // After switching away, the missile is nudged off its last target by Perlin
                    // noise, about ±5 m in x and z and ±1 m in y. For example, a sample of 0.25
                    // gives 1 - 0.5 = 0.5, so a 2.5 m offset in x.
                    Vector3 noise = new Vector3(
                        5f * (1f - 2f * PerlinNoise(Time.time, 7.7f)),
                        1f * (1f - 2f * PerlinNoise(Time.time, 8.7f)),
                        5f * (1f - 2f * PerlinNoise(Time.time, 9.7f)));
                    Vector3 misaligned = atgmMissile.GetLastTargetCoordinates() + noise;
                    atgmMissile.TargetCoordinates(misaligned);
                    if (starter != null && !dead)
                        starter.UpdateATGMControl(misaligned);
                }
            }

            if (playerInput.GetButtonDown("Drop IRCM"))
            {
                IRCMButtonPressed();
            }

            if (playerInput.GetButtonDown("Radio Spot") && HasRadioSpotter && !IsLanded())
            {
                SpotAndRadioPressed();
            }

            // Within 20 m of the helipad while landed, the change key ends the sortie through the
            // repair path.
            if (IsLandedOnBase() && playerInput.GetButtonDown("Change Helicopter"))
            {
                DeadByClearing();
            }

            if (GameKey.IsDown("Toggle Lock") && !IsLanded())
            {
                CameraAim.ToggleLocking();
            }
        }

	    // The gun dictionary is taken in Start; it is fetched here only if still missing, and
	    // weapon switching is processed only on frames after that.
	    if (guns == null)
	    {
		    guns = modelBeh.GetGunDict();
	    }
	    else
	    {
	        ProcessWeaponSwitch();
	    }

        // A newly critical module raises a 12-second alert; expired alerts are then dropped in the
        // same frame.
        if (hitDetector.ModuleSystem.HasRecentCriticalModules())
            AddCriticalHit(hitDetector.ModuleSystem.GetRecentCritical());
        CriticalHits.RemoveAll(ch => Time.time > ch.timeTill);

        if (Time.time > nextStatusRecording)
        {
            nextStatusRecording = Time.time + statusRecordingCooldown;
            RecordStatus(statusRecordingCooldown);
        }

        if (Time.time > nextClosestCargoCheck)
        {
            nextClosestCargoCheck = Time.time + cargoCheckCooldown;
            // Every 0.25 s, looks for the nearest waiting cargo of our team within 20 m, measured
            // in 2D. The HUD hears about it only if this helicopter has a cargo connection point.
            CargoBehaviour found = CargoSystem.CheckForClosestWaitingCargo2D((int)GetTeam(), transform.position, 20f);
            if (found != closestGroundedCargo)
            {
                closestGroundedCargo = found;
            }

            if (CanCarryCargo())
            {
                WeaponsHUD.CargoHUD.Instance.RegisterNearestCargo(closestGroundedCargo);
            }
        }

        // Load/Unload cargo
        if (CanCarryCargo())
        {
            // While carrying, the hook key releases the cargo. Otherwise it hooks the nearest
            // cargo only if that cargo is deployed and no other eligible helicopter is at least as
            // close.
            if (IsCarryingCargo())
            {
                if (IngameHUD.Ref.CanListenKeys() && playerInput.GetButtonDown("Hook Cargo"))
                {
                    CargoSystem.UnhookCargo(this, connectedCargo);
                    connectedCargo = null;
                    WeaponsHUD.CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
                    AudioInHUD.PlayHookDisconnected();
                }
            }
            else
            {
                if (closestGroundedCargo != null)
                {
                    if (IngameHUD.Ref.CanListenKeys() && playerInput.GetButtonDown("Hook Cargo"))
                    {
                        if (closestGroundedCargo.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && IsCargoInHookingSpot(closestGroundedCargo))
                        {
                            CargoSystem.HookCargo(this, closestGroundedCargo);
                            connectedCargo = closestGroundedCargo;
                            WeaponsHUD.CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
                            AudioInHUD.PlayHookConnected();
                        }
                    }
                }
                else
                {
                    // Sometimes, cargos load without the server knowing and the ModelBehavior get's the notices.
                    // In that case, we cannot assume another cargo will take that place, so we just detach it here.
                    if (modelBeh.GetLastPosition().carryingCargo)
                    {
                        modelBeh.CargoDetached();
                        AudioInHUD.PlayHookDisconnected();
                    }
                }
            }
        }
	}

    private void RecordStatus(float timeInterval)
    {
        // Keeps the last maxHealthSteps (5) once-per-second health samples. If health dropped by
        // 50 or more between the oldest and newest sample, for example 100 to 45, a survival check
        // is scheduled 5 s later. That happens once per sortie.
        LastHealthStatus.Add(hitDetector.HealthPercent);
        while (LastHealthStatus.Count > maxHealthSteps)
            LastHealthStatus.RemoveFirst();

        if (!barelyAliveCalled && LastHealthStatus.Count >= 2)
        {
            if (LastHealthStatus[0] - LastHealthStatus[LastHealthStatus.Count - 1] >= 50f)
            {
                StartCoroutine(CheckIfStillAliveIn(5f));
                barelyAliveCalled = true;
            }
        }
    }
    /// <summary>
    /// Records the barely-alive highlight only if the hit detector still exists and health is above
    /// zero after the wait. Unity stops the coroutine if this component is destroyed first.
    /// </summary>
    IEnumerator CheckIfStillAliveIn(float timeInterval)
    {
        yield return new WaitForSeconds(timeInterval);
        if (hitDetector != null && hitDetector.HealthPercent > 0f)
        {
            GeforceHighlightsManager.Instance.RecordBarelyAlive();
        }
    }

    bool CanCarryCargo()
    {
        // Carrying cargo depends solely on whether the landing center exposes a cargo connection.
        return landingCenter.CargoConnection != null;
    }

    bool IsCarryingCargo()
    {
        return connectedCargo != null;
    }

    bool IsCargoInHookingSpot(CargoBehaviour cargo)
    {
        // Other same-team helicopters within 20 m of the ideal attaching point win the cargo on a
        // tie: if any of them can attach at a distance less than or equal to ours, we cannot hook.
        if (!cargo.IsAttachingPossible(this)) return false;
        List<PhotonHelicopterBase> nearHelicopters = Battlefield.GetPhotonHelicoptersInRange(GetTeam(), cargo.GetIdealAttachingPosition(), 20f);
        if (nearHelicopters.Count > 0)
        {
            float ourDistance = cargo.GetAttachingDistance(this);
            foreach (PhotonHelicopterBase hbase in nearHelicopters)
            {
                if (hbase == this) continue;
                if (cargo.IsAttachingPossible(hbase))
                {
                    if (cargo.GetAttachingDistance(hbase) <= ourDistance) return false;
                }
            }
        }
        return true;
    }

    public override void CargoWasDetached()
    {
        // Called from outside when the cargo comes off; after the base handling it clears the
        // local reference, the HUD entry and plays the disconnect sound.
        base.CargoWasDetached();
        connectedCargo = null;
        WeaponsHUD.CargoHUD.Instance.RegisterConnectedCargo(connectedCargo);
        AudioInHUD.PlayHookDisconnected();
    }

    void AddCriticalHit(HelicopterModule.HelicopterModuleType moduleType)
    {
        // One alert lasts 12 seconds, and the HUD background, voice message and module display all
        // use that same duration.
        float inTime = 12f;
        CriticalHits.Add(new HelicopterModuleCritical(moduleType, Time.time + inTime));
        Debug.Log("PhotonLocalHelicopter.AddCriticalHit of type " + moduleType);
        AudioInHUD.PlayCriticalBackgroundFor(inTime);
        AudioInHUD.PlayCriticalMessage(moduleType);
        IngameHUD.Ref.ShowModuleCritical(moduleType, inTime);
    }

    /// <summary>
    /// Cooldowns in seconds, except maxHealthSteps, which is the size of the health sample window
    /// used by RecordStatus.
    /// </summary>
    private float regularChatterCheckCooldown = 5f;
    private int maxHealthSteps = 5;
    private List<float> LastHealthStatus = new List<float>();
    private float statusRecordingCooldown = 1f;
    private float cargoCheckCooldown = 0.25f;

    void DoRegularChatterCheck()
    {
        // Slots with keys above zero count as guns, and as empty when their amount is 0. Any key
        // at zero or below counts as empty outright. With no weapons at all, both counts are zero
        // and the spend-all-ammo condition holds.
        int weaponsNoAmmo = 0;
        int weaponsAmount = GetWeapons().Count;
        int gunsWithAmmo = 0;
        if (weaponsAmount > 0)
        {
            foreach (var wpnPair in GetWeapons())
            {
                if (wpnPair.Key > 0)
                {
                    gunsWithAmmo++;
                    if (wpnPair.Value.Amount() == 0)
                    {
                        weaponsNoAmmo++;
                    }
                }
                else
                {
                    weaponsNoAmmo++;
                }
            }
        }

        if (weaponsNoAmmo == weaponsAmount && helicopterInfo.CombatClass == EnhancedHelicopterCombatClass.Attack)
        {
            AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.SPEND_ALL_AMMO);
        }

        // At most one chatter per minute since the last local request, and only the first matching
        // case is used. Low ammo needs more than half the guns empty under integer division: with
        // 3 guns, 3 / 2 = 1, so 2 empty slots are needed.
        if (Time.time - RadioChatterSystem.Instance.LastLocalRequestTime > 60f) // 1 minute
        {
            if (gunsWithAmmo > 0 && weaponsNoAmmo > (gunsWithAmmo / 2))
            {
                RadioChatterSystem.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_LOW_AMMO);
            }
            else if (!IsLanded() && this.SpawnTime + 60f < Time.time && Vector3.Distance(this.GetLastPosition().position, this.basePosition) < BaseHelipad.BaseImmunityRange)
            {
                RadioChatterSystem.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_APPROACHING_BASE);
            }
            else if (this.hitDetector.HealthPercent < 20f)
            {
                RadioChatterSystem.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_LOW_HEALTH);
            }
            else if (CanCarrySoldiers() && GetCurrentSoldierAmount() == 0)
            {
                RadioChatterSystem.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_NO_SOLDIERS);
            }
        }
    }

    private float healthBeforeLanding = 100f;
    private int amountOfSoldierBeforeLanding = 0;
    /// <summary>
    /// Snapshots health and troop count at touchdown so TakeoffStarted can tell what changed during
    /// the stop.
    /// </summary>
    public void LandingStarted()
    {
        healthBeforeLanding = hitDetector.HealthPercent;
        amountOfSoldierBeforeLanding = GetCurrentSoldierAmount();
    }

    public void TakeoffStarted(float notRelandIn)
    {
        // Lifting off within 4 m of the helipad triggers the leaving-base chatter; this happens
        // even in training flights, which skip everything below.
        if (Vector3.Distance(GetLastPosition().position, basePosition) < 4f)
        {
            RadioChatterSystem.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_LEAVING_BASE);
        }

        if (PhotonLauncher.GetInstance() != null && PhotonLauncher.GetInstance().IsTrainingFlight())
        {
            return;
        }

        // These achievements compare against specific model name strings. One needs a full load
        // unloaded; the others need all troops gone outside evacuation mode.
        if (GetModelName() == "UH-1D" && amountOfSoldierBeforeLanding == GetHelicopterInfo().InfantryMaxAmount && GetCurrentSoldierAmount() == 0)
        {
            AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.UH1D_VALKYRIE_LANDING);
        }

        if (GetModelName() == "ACH-47" && !LandingBayEvacuationMode() && GetCurrentSoldierAmount() == 0)
        {
            AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.ACH47_I_LOVE_CHINOOK);
        }

        if (GetModelName() == "HH-53" && !LandingBayEvacuationMode() && GetCurrentSoldierAmount() == 0)
        {
            AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.HH53_BUS_STOP);
        }

        if (GetModelName() == "Yak-24" && !LandingBayEvacuationMode() && GetCurrentSoldierAmount() == 0)
        {
            AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.YAK24_TRAIN_STOP);
        }

        // The landing-under-fire highlight needs at least one soldier off and a loss of 10 or more
        // health points since touchdown.
        if (!LandingBayEvacuationMode() && amountOfSoldierBeforeLanding > GetCurrentSoldierAmount() && (healthBeforeLanding - hitDetector.HealthPercent) >= 10f)
        {
            GeforceHighlightsManager.Instance.RecordLandingUnderFire();
        }
    }

    void ProcessWeaponSwitch()
    {
	    // Nothing here reacts while the chat or another key-capturing UI holds input.
	    if (!IngameHUD.Ref.CanListenKeys()) return;

        if (playerInput.GetButtonDown("Switch Cockpit"))
        {
            ViewToggle();
        }

        int currentWeapon = GetCurrentWeapon();

        if (playerInput.GetButtonDown("Weapon Mode"))
	    {
            //Weapon Mode is now used for all options (tilt/zoom etc)
            if (currentWeapon == PhotonLauncher.WEAPON_DOOR_GUNNERS)
            {
                GetCurrentWeaponComponent().ChangeMode();
            }
		    ViewToggleZoom();
        }

	    ProcessWeaponToggle();

        // Comparing the slot before and after toggling lets the view close a special camera left
        // behind and open one for the new weapon; GetWeapons refreshes guns as a side effect.
        int switchedWeapon = GetCurrentWeapon();
        if (switchedWeapon != currentWeapon)
        {
            Dictionary<int, ArmamentController> wps = GetWeapons();
            ArmamentController currentWeaponController;
            if (wps.TryGetValue(currentWeapon, out currentWeaponController))
            {
                if (currentWeaponController.NeedsSpecialView)
                {
                    ViewCloseSpecial();
                }
            }

            ArmamentController switchedWeaponController;
            if (wps.TryGetValue(switchedWeapon, out switchedWeaponController))
            {
                if (switchedWeaponController.NeedsSpecialView)
                {
                    ViewGoSpecial((switchedWeaponController as ISpecialViewArmament));
                }
            }
        }
    }

    private bool SwitchFromSpecialViewRequested = false;
    /// <summary>
    /// The request is only flagged here; ProcessWeaponToggle consumes it on the next frame that
    /// accepts keys.
    /// </summary>
    public void ChangeWeaponFromSpecialView()
    {
        SwitchFromSpecialViewRequested = true;
    }

    void ProcessWeaponToggle()
    {
        // Landing stows the weapon and returns early, so no selection keys work on the ground.
        // After takeoff the stowed slot is restored and the memory cleared.
        if (IsLanded())
        {
            int currentWeapon = GetCurrentWeapon();
            if (currentWeapon != PhotonLauncher.WEAPON_NONE)
            {
                PreviousWeaponID = currentWeapon;
                SwitchWeapon(PhotonLauncher.WEAPON_NONE);
            }
            return;
        }
        else
        {
            int currentWeapon = GetCurrentWeapon();
            if (currentWeapon == PhotonLauncher.WEAPON_NONE && PreviousWeaponID != PhotonLauncher.WEAPON_NONE)
            {
                SwitchWeapon(PreviousWeaponID);
                PreviousWeaponID = PhotonLauncher.WEAPON_NONE;
            }
        }

        if (SwitchFromSpecialViewRequested)
        {
            SwitchFromSpecialViewRequested = false;
            int newWeapon = GetCurrentWeapon();
            // Falls back to the lowest present of slots 1, 2 and 3, or to no weapon, unless slot 1
            // is already selected.
            if (newWeapon != 1)
            {
                if (guns.ContainsKey(1)) SwitchWeapon(1);
                else if (guns.ContainsKey(2)) SwitchWeapon(2);
                else if (guns.ContainsKey(3)) SwitchWeapon(3);
                else SwitchWeapon(PhotonLauncher.WEAPON_NONE);
            }
        }

        // Checks slots 1 to 7 and handles only the first pressed slot that exists. The guided
        // missile and mortar keys toggle: pressing them again returns to the lowest gun slot.
        for (int k = 1; k < 8; k++)
        {
            if (guns.ContainsKey(k) && GameKey.IsGunButtonDown(k))
            {
                switch (k)
                {
                    case PhotonLauncher.WEAPON_ATGM_LAUNCHER:
                    case PhotonLauncher.WEAPON_MORTAR:
                        int nextNotAtgm = GetLowestWeaponId();
                        ToggleWeapon(k, nextNotAtgm);
                        break;
                    default:
                        SwitchWeapon(k);
                        break;
                }
                break;
            }
        }

	    if (IngameHUD.Ref.CanScrollWeapons())
	    {
            // The next-weapon button scrolls upward through slot numbers because ScrollWeapon
            // increments for a negative direction; previous-weapon scrolls downward.
            if (playerInput.GetButtonDown("Next weapon"))
            {
                ScrollWeapon(-1);
            }

            if (playerInput.GetButtonDown("Prev weapon"))
            {
                ScrollWeapon(1);
            }
        }
    }

    /// <summary>
    /// Thin wrappers over the camera controller so view changes in this class go through one place.
    /// </summary>
    void ViewToggle() { CameraController.ViewToggle(); }
    void ViewToggleZoom() { CameraController.ViewToggleZoom(); }
    void ViewGoThird() { CameraController.IntoThird(); }
    void ViewGoCockpit() { CameraController.IntoCockpit(); }
    void ViewGoSpecial(ISpecialViewArmament viewSettings) { CameraController.IntoSpecial(viewSettings); }
    void ViewCloseSpecial() { CameraController.CloseSpecial(); }
    
    public bool IsZeroingChangeableATM()
    {
        int weapon = GetCurrentWeapon();
        // Zeroing can only be changed while slot 1 or slot 3 is selected.
        return weapon == 1 || weapon == 3;
    }

    public float GetZeroingDistance()
    {
        return gunAimingDistance;
    }

    public float GetBulletHeightDrop()
    {
        // Drop is evaluated at the fixed 300 m zeroing distance; 0 when the current slot has no
        // controller.
        return guns.ContainsKey(curWeaponId) ? guns[curWeaponId].GetDropForDistance(gunAimingDistance) : 0f;
    }

    void LaunchATGMissile()
    {
        // Only one guided missile may be in flight, and a new one must wait 1 s after the last one
        // died. The cast assumes that slot holds an ATGMController, and the deploy call may return
        // null.
        if (atgmMissile != null) return;
        if (!ReadyToATGM()) return;
        ATGMBehaviour missile = ((ATGMController)guns[PhotonLauncher.WEAPON_ATGM_LAUNCHER]).DeployATGM(0);
        if (missile == null) return;
        atgmMissile = missile;
        missile.SentBy(transform, GetLastPosition().GetForwardSpeed(), 0f);
        if (starter != null) starter.SendATGMLaunch(missile.GetATGMId());
        JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_ATGM);
    }

    void LaunchHeatSeeker()
    {
        // The slot is assumed to hold a HeatSeekerController; called every frame the shot is held,
        // it fires only when the controller reports ready.
        HeatSeekerController hsc = ((HeatSeekerController)guns[PhotonLauncher.WEAPON_HEATSEEKER]);
        if (hsc.IsReady)
        {
            hsc.DeployMissile();
            JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_AA);
        }
    }

    public bool IsWeaponsAllowed()
    {
        return weaponsAllowed;
    }

    private bool weaponsAllowed = true;

    public bool IRCMAvailible { get { return IRCMComponent != null; } }

	/// <summary>
	/// The component arrives as an object and is cast to DropIRCM; a second registration logs an
	/// error and replaces the first.
	/// </summary>
	public void RegisterIRCM(object ircmComponent)
	{
		if (IRCMComponent != null)
		{
			Debug.LogError("Duplicate IRCM component found!");
		}
		IRCMComponent = (DropIRCM)ircmComponent;
	}

	public void IRCMButtonPressed()
	{
		// On a successful drop, each locked missile is given a decoy point 75 m from the
		// helicopter. The direction is drawn separately per missile, and the debug line draws yet
		// another random direction.
		if (IRCMAvailible && IRCMComponent.DeployIRCM(false))
		{
		    RecordIRCMLaunch();

            foreach (SAMBehaviour sam in lockedMissiles)
			{
				if (sam != null) sam.IRCMDeployed(transform.position + GetWorldFlareDirection() * 75f);
			}

            Debug.DrawLine(transform.position, transform.position + GetWorldFlareDirection() * 75f, Color.red, 5f);

            if (starter != null)
			{
                PhotonStarter.Ref.SendIRCMDeploy();
            }
		}
	}

    private Vector3 GetWorldFlareDirection()
    {
        // Picks a random local drop direction and converts it to world space. Without one, it
        // picks world up or world right with even odds.
        if (IRCMAvailible && IRCMComponent != null && IRCMComponent.LocalDropDirections.Count > 0)
        {
            Vector3 localRandomDirection = IRCMComponent.LocalDropDirections.Random();
            return transform.TransformDirection(localRandomDirection).normalized;
        }
        else
        {
            if (UnityEngine.Random.RandomRange(0f, 1f) > 0.5f) return Vector3.up;
            else return Vector3.right; 
        }
    }

	public DropIRCM GetIRCM()
	{
		return IRCMComponent;
	}

	public void MissileLocked( SAMBehaviour missileScript )
	{
		// Each lock starts its own approach tracker and a 10 s miss check. The highlight check
		// starts only when exactly two missiles are locked.
		lockedMissiles.Add( missileScript );
		OnMissileLocked();
		StartCoroutine(FollowMissileCoroutine(missileScript));
		StartCoroutine(CheckForMissileDamageEvent(10f));
		if (lockedMissiles.Count == 2)
		{
			StartCoroutine(CheckForHighlightRecord(10f));
		}
		JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatterChance(GetActorId(), RadioChatterSystem.ChatterType.HELO_MISSILE_LOCK);
	}

	public void MissileUnlocked( SAMBehaviour missileScript )
	{
		lockedMissiles.Remove( missileScript );
	}

	private IEnumerator FollowMissileCoroutine(SAMBehaviour missileScript)
	{
		// Samples every 0.5 s and fires the approaching event while the missile keeps closing. It
		// stops once the distance fails to shrink, the missile is destroyed, or it is unlocked.
		// The first sample only needs to be under 10,000 m.
		WaitForSeconds waitBeforeCheck = new WaitForSeconds(0.5f);
		float previousDistance = 10000f;
		while (missileScript != null && missileScript.transform != null && lockedMissiles.Contains(missileScript))
		{
			float curDist = Vector3.Distance(missileScript.transform.position, transform.position);
			if (curDist >= previousDistance)
			{
				break;
			}
			else
			{
				previousDistance = curDist;
			}
			OnMissileApproaching();
			yield return waitBeforeCheck;
		}
        yield break;
	}

	private int missileAvoidanceSeries = 0;
	private bool missileAvoidanceSeriesFinished = false;
	/// <summary>
	/// After the delay, counts a miss if no shoulder-launched missile explosion hit within the last
	/// inTime seconds. For example, locked at t=100, checked at t=110, last hit at t=95: 15 ≥ 10
	/// counts. At 10 misses the series is logged and later checks do nothing.
	/// </summary>
	private IEnumerator CheckForMissileDamageEvent(float inTime)
	{
		if (!missileAvoidanceSeriesFinished)
		{
			yield return new WaitForSeconds( inTime );

			if (Time.time - hitDetector.GetLastTimeFrom(ExplosionData.ExplosionSource.ManpadMissile) >= inTime)
			{
				missileAvoidanceSeries++;
				AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.AA_MISSILE_MISS);
			}

			if (missileAvoidanceSeries >= 10)
			{
				CombatLog.AddEvent(new CombatLog.AvoidedMissile(missileAvoidanceSeries));
				missileAvoidanceSeriesFinished = true;
			}


        }
        yield break;
    }

	private IEnumerator CheckForHighlightRecord(float inTime)
	{
        yield return new WaitForSeconds(inTime);

        // Uses the same no-recent-hit test as the miss check to record an anti-air miss highlight.
        if (Time.time - hitDetector.GetLastTimeFrom(ExplosionData.ExplosionSource.ManpadMissile) >= inTime)
        {
			JEM.Unity.Common.JEMSingletonBehaviour<GeforceHighlightsManager>.Instance.RecordAAMiss();
		}
    }

	private bool runningMissileCheck = false;
	private IEnumerator RunWhileHaveMissileOnUs()
	{
        // The flag lets only one loop run at a time. It repeats the locked event every 0.3 s and
        // drops destroyed missiles until the list is empty.
        if (!runningMissileCheck)
        {
            runningMissileCheck = true;
            while ( lockedMissiles.Count > 0 )
            {
                OnMissileLocked();
                lockedMissiles.RemoveAll( lm => lm == null );
                yield return new WaitForSeconds( 0.3f );
            }

            runningMissileCheck = false;
        }
    }

	List<SAMBehaviour> lockedMissiles = new List<SAMBehaviour>();

    #region radio_spotter

    /// <summary>
    /// spottingTime is reassigned from the game mode each time targets are painted; the cooldown
    /// values are seconds, and the sphere radius is in metres around the aimed point.
    /// </summary>
    private float spottingTime = 50f;
    private float radioSpotterCooldownLastLength = 10f;
    private float radioSpotterUseCooldown = 10f;
    private float radioSpotterSphereRadius = 70f;
    private float radioSoldierSpotDistance = 500f;
    private void SpotAndRadioPressed()
    {
        if (IsRadioSpotterReady())
        {
            // The enemy is team number 2 when we are TeamA and 1 otherwise. SpotInView starts the
            // cooldown even when nothing is found, in which case only the fail sound plays.
            int enemyTeam = GetTeam() == EnhancedNationTeam.TeamA ? 2 : 1;
            RadioSpotter.TargetArray targets = SpotInView(enemyTeam);
            if (targets != null && !targets.IsEmpty)
            {
                // Found targets are painted locally under our actor id, sent to the others, and
                // marked with a ping at their center.
                LightUpTargetArray(targets, Battlefield.ActorId());
                PhotonStarter.Ref.SendTargetArray(targets);

                PingData ping = PingFactory.SpotPing(targets.centerPosition);
                if (ping != null)
                {
                    JEMSingletonBehaviour<PingsManager>.Instance.SendPing(ping);
                }
            }
            else
            {
                AudioInHUD.PlaySpotFailed();
            }
        }
    }

    /// <summary>
    /// Entry point for targets spotted by other players; they are painted under the sender's actor
    /// id.
    /// </summary>
    public void ReceiveSpottedTargets(RadioSpotter.TargetArray targets, int actorId)
    {
        if (targets != null && !targets.IsEmpty)
        {
            LightUpTargetArray(targets, actorId);
        }
    }

    private void LightUpTargetArray(RadioSpotter.TargetArray targets, int byPlayer = -1)
    {
        // Paint lasts 35 s in hardcore, 600 s in historic, and 50 s otherwise.
        if (PlayerData.IsHardcoreMode())
        {
            spottingTime = 35f;
        }
        else if (PlayerData.IsHistoric)
        {
            spottingTime = 600f;
        }
        else
        {
            spottingTime = 50f;
        }

        // Every listed target is painted. The sky scanner and combat log are told only when the
        // array's team differs from ours, that is when enemies were spotted. Soldier positions and
        // turrets are looked up by position, vehicles and warriors by id.
        if (targets.soldierPositionIds != null)
        {
            foreach (Vector3 soldierPos in targets.soldierPositionIds)
            {
                SoldierPosition position = Battlefield.GetSoldierPosition(soldierPos);
                position.PaintForNext(spottingTime, byPlayer);
                if (targets.team != (int)GetTeam())
                {
                    MatchLogic.Instance.SkyScanner.AntiaircraftSpotted(soldierPos, spottingTime, true);
                    CombatLog.AddEvent(new CombatLog.PaintedPosition(targets.team));
                }
            }
        }
        if (targets.mortarsIds != null)
        {
            foreach (Vector3 mortarId in targets.mortarsIds)
            {
                Battlefield.GetDynamicTurret(mortarId).PaintForNext(spottingTime, byPlayer);
                if (targets.team != (int)GetTeam())
                {
                    MatchLogic.Instance.SkyScanner.DynamicTurretSpotted(mortarId, spottingTime, true);
                    CombatLog.AddEvent(new CombatLog.PaintedMortar(targets.team));
                }
            }
        }
        if (targets.vehicleIds != null)
        {
            foreach (int vehicleId in targets.vehicleIds)
            {
                Battlefield.GetVehicle(vehicleId).PaintForNext(spottingTime, byPlayer);
                if (targets.team != (int)GetTeam())
                {
                    MatchLogic.Instance.SkyScanner.VehicleSpotted(vehicleId, spottingTime, true);
                    CombatLog.AddEvent(new CombatLog.PaintedVehicle(targets.team));
                }
            }
        }
        if (targets.warriorIds != null)
        {
            foreach (int warriorId in targets.warriorIds)
            {
                Battlefield.GetWarrior(warriorId).PaintForNext(spottingTime, byPlayer);
                if (targets.team != (int)GetTeam())
                {
                    MatchLogic.Instance.SkyScanner.SoldierSpotted(warriorId, spottingTime, true);
                    CombatLog.AddEvent(new CombatLog.PaintedSoldier(targets.team));
                }
            }
        }
    }

    #endregion radio_spotter

    void ToggleWeapon(int id, int nextId)
    {
	    // Pressing the slot that is already selected switches to nextId instead.
	    if (GetCurrentWeapon() == id)
	    {
		    CurrentWeapon(nextId);
	    }
	    else
	    {
		    CurrentWeapon(id);
	    }
    }

	/// <summary>
	/// Returns the first present slot among 1, 2 and 3, or 0 when none exist; higher slots are
	/// never chosen here.
	/// </summary>
	int GetLowestWeaponId()
	{
		if (!guns.ContainsKey(1))
		{
			if (!guns.ContainsKey(2))
			{
				if (!guns.ContainsKey(3))
				{
					return 0;
				}
				else
				{
				    return 3;
				}
			}
			else
			{
			    return 2;
			}
		}
		else
		{
		    return 1;
		}
	}

	void SwitchWeapon(int id)
	{
		CurrentWeapon(id);
	}

	void ScrollWeapon(float dir)
	{
		int currentNum = GetCurrentWeapon();

		// Upward example with guns {1, 3, 5} and slot 3 selected: 4 is absent, 5 exists, so 5 is
		// chosen.
		if (dir < 0f)
		{
            currentNum++;
            // Searching upward wraps to WEAPON_NONE once the slot reaches 8, and stops back at the
            // current slot when no other slot is a key in guns.
            while (guns.ContainsKey(currentNum) == false && currentNum != GetCurrentWeapon())
            {
                currentNum++;
                if (currentNum >= 8) currentNum = PhotonLauncher.WEAPON_NONE;
            }
        }
		else if (dir > 0f)
		{
            // Downward example with guns {1, 5}, from slot 1: 0 is absent, -1 wraps to 7, then 6,
            // then 5 exists and is chosen.
            currentNum--;
            // Searching downward wraps from below zero back to slot 7, and stops back at the
            // current slot when no other slot is a key in guns.
            while (guns.ContainsKey(currentNum) == false && currentNum != GetCurrentWeapon())
            {
                currentNum--;
                if (currentNum < 0) currentNum = 7;
            }
        }
        CurrentWeapon(currentNum);
	}

	int killerId = 0;
	public void Killer(KillerData data)
	{
		// The stored killer id is later sent with the death message and given to the camera when
		// the helicopter dies.
		killerId = data.KillerID;
		BattlefieldNotificationCenter.OnPlayerWasKilled(FragsHUD.PlayerID, data);
		PhotonStarter.Ref.SendLogDeath(data);
        JEMSingletonBehaviour<RadioChatterSystem>.Instance.RequestLocalChatter(GetActorId(), RadioChatterSystem.ChatterType.HELO_SHOTDOWN);
	}

	private int GetRepairTime()
	{
		// The squad's point utilization cuts repair time to 25% below the big-bonus limit and to
		// 50% below the normal limit.
		float repairModifier = 1f;
		float curSquadUtilization = PlayerData.CurrentSquad.GetPointUtilization();
		if (curSquadUtilization < SquadData.BIG_BONUS_REPAIR_LIMIT)
		{
			repairModifier = 0.25f;
        }
		else if (curSquadUtilization < SquadData.BONUS_REPAIR_LIMIT)
		{
			repairModifier = 0.5f;
        }
		float teamRestingBonus = 0f;

		if (!Battlefield.IsSandboxGame())
		{
			// advantage is the enemy team size minus ours. The bonus is 0.15 per player beyond the
			// first: a 3-player advantage gives 0.3, and an advantage of 1 gives nothing.
			int teamA = Battlefield.GetTeamSize(1);
		    int teamB = Battlefield.GetTeamSize(2);

            int advantage = (team == EnhancedNationTeam.TeamA) ? (teamB - teamA) : (teamA - teamB);
            if (advantage >= 1)
            {
                teamRestingBonus = (0.15f * (advantage - 1.0f));
            }
		}

		// Scales the base repair time by missing health. For example, a base of 120 at 40% health
		// with a modifier of 1 gives 120 * 60 / 100 = 72.
		int repairTime = (int)(repairModifier * helicopterInfo.GetRepairTime(armamentId) * (100f - hitDetector.HealthPercent) / 100f);

		// Is squad is limited to some level
		repairTime += PlayerData.CurrentSquad.GetRepairDebuff();

		float timeTillFullReload = 0f;
		foreach (ArmamentController ac in GetWeapons().Values)
		{
			if (timeTillFullReload < ac.GetTimeTillFullRefill())
			{
				timeTillFullReload = ac.GetTimeTillFullRefill();
			}
		}

		// The wait covers whichever takes longer, the repair or the slowest weapon refill.
		int finalWaitTime = Max(repairTime, (int)timeTillFullReload);

		if (teamRestingBonus > 0f)
		{
			// The cut is the larger of bonus * 100 seconds and bonus * wait. For example, bonus
			// 0.3 and wait 80 give max(30, 24) = 30, leaving 50. The result never falls below 15
			// s.
			int wastedTime = (int)Max( teamRestingBonus * 100f, teamRestingBonus * finalWaitTime );
			finalWaitTime -= wastedTime;
		}

		return Mathf.Max(15, finalWaitTime);
	}

	private int GetRespawnTime()
	{
		float myLeadershipBonus = PlayerData.CurrentSquad.GetPointUtilization();
		float teamRestingBonus = 0f;
		if (!Battlefield.IsSandboxGame())
		{
		    int teamA = Battlefield.GetTeamSize(1);
		    int teamB = Battlefield.GetTeamSize(2);

            int advantage = (team == EnhancedNationTeam.TeamA) ? (teamB - teamA) : (teamA - teamB);
            if (advantage >= 1)
            {
                teamRestingBonus = (0.15f * (advantage - 1.0f));
            }
        }

		// Modify repair time based on squad bonus
		int totalRepairTime = 37;
		if (myLeadershipBonus < SquadData.BIG_BONUS_REPAIR_LIMIT)
		{
			totalRepairTime = helicopterInfo.GetRepairTime(armamentId);
		}
        else if (myLeadershipBonus < SquadData.BONUS_REPAIR_LIMIT)
        {
            totalRepairTime = (int) Mathf.Min(helicopterInfo.RespawnTime, 2 /* small bonus repair */ * helicopterInfo.GetRepairTime(armamentId));
        }
        else
        {
            totalRepairTime = helicopterInfo.GetRespawnTime(armamentId) + PlayerData.CurrentSquad.GetRespawnDebuff();
        }

		if (teamRestingBonus > 0f)
		{
			// The team bonus cut works as in GetRepairTime; for example, bonus 0.15 with 60 s
			// gives max(15, 9) = 15, leaving 45, and the floor stays at 15 s.
			int wastedTime = (int)Max( teamRestingBonus * 100f, teamRestingBonus * totalRepairTime );
			totalRepairTime -= wastedTime;
		}

		return (int)Mathf.Max(15f, totalRepairTime);
	}

	private void Dead()
	{
		if ( !dead )
		{
			dead = true;
		    // The ghost is switched off and any cargo released first. Training flights skip the
		    // respawn penalty and the shot-down notifications.
		    if (HelicopterGhost != null) HelicopterGhost.SetGhostActive(false);
			if (IsCarryingCargo()) CargoSystem.UnhookCargo(this, connectedCargo);
			if (!PhotonLauncher.Instance.IsTrainingFlight())
			{
				int respawnTime = GetRespawnTime();
				PlayerData.ModelDead(modelname, PhotonLauncher.GetRoomName(), respawnTime);
				HelicopterLoader.HelicopterIsDead(transform, basePosition);
				BattlefieldNotificationCenter.OnHelicopterWasShootdown(this, GetTeam());
			}

			Battlefield.HelicopterDisappered( this );

			if (starter != null)
			{
				
				// Sends the stored killer id, which stays 0 unless Killer was called.
				starter.SendLocalDead( killerId );
				CombatStatistics.PlayerDead( starter.LocalPlayerId() );
			}
			else
			{
				GameObject launcher = GameObject.Find("LocalLauncher");
				if (launcher != null) launcher.SendMessage ("LostHelicopter");
			}

			// Releases the rigidbody to fall freely under gravity with light drag.
			Rigidbody body = GetComponent<Rigidbody>();
			body.constraints = RigidbodyConstraints.None;
			body.useGravity = true;
			body.isKinematic = false;
			body.drag = 0.5f;
			body.angularDrag = 0.5f;
			
			DeadFlyingBehaviour dfb = gameObject.AddComponent<DeadFlyingBehaviour>();
			// The wreck starts with the last local velocity: strafe and vertical speed plus the
			// forward movement converted into local space.
			dfb.Initialize(new Vector3(modelBeh.GetLastPosition().strafeSpeed, modelBeh.GetLastPosition().verticalSpeed, 0) + transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement),
				modelBeh.GetFlightPerformance(),
				rotorRotationDirection);
			dfb.ReceiveAfterHitDestructionValues(basePosition, 2.0f);

			if (IngameHUD.Ref != null)
			{
			    IngameHUD.Ref.Disable();
			}

			AudioInHUD.HelicopterDead();

			MatchLogic.Instance.SkyScanner.Remove(basePosition);
			MatchLogic.Instance.SkyScanner.Remove(this.transform);

			BroadcastMessage("WaitThenDie", SendMessageOptions.DontRequireReceiver);
			CameraController.ModelDead(true, killerId);

			if (GetModelName() == "UH-60A" && PhotonLauncher.Instance.LoadedMapName == "map_khost")
			{
				AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.BLACKHAWK_DOWN);
			}

			// The all-lost achievement applies only outside historic mode to a squad of exactly
			// three helicopters, when none of them is ready for battle in this room.
			if (!PlayerData.IsHistoric && PlayerData.CurrentSquad.Helicopters.Count == 3)
			{
				int amountOfHeliAvailible = 0;
				foreach (SquadData.HelicopterData hd in PlayerData.CurrentSquad.Helicopters)
				{
					if (PlayerData.IsModelReadyForBattle(hd.Model, PhotonLauncher.GetRoomName()))
					{
						amountOfHeliAvailible++;
					}
				}

				if (amountOfHeliAvailible == 0)
				{
					AchievementsManager.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.SHOTDOWN_LOSER);
				}
			}

			// Unity defers destruction to the end of the frame, so the lines below still run. The
			// wreck is removed after 4 s if it fell within 100 m of the start position, otherwise
			// after 90 s.
			Destroy(modelBeh);
			Destroy(this);
			if (Vector3.Distance(transform.position, StartPosition()) < 100f)
			{
				Destroy(gameObject, 4f);
			}
			else
			{
				Destroy(gameObject, 90f);
			}
			
		}
	}

	public void DeadByClearing()
	{
		// Ending by choice charges a repair wait scaled by damage instead of a respawn, unless
		// this is a training flight.
		if (!dead)
		{
			dead = true;

			if (!PhotonLauncher.GetInstance().IsTrainingFlight())
			{
				int repairTime = GetRepairTime();
				PlayerData.ModelRepair(modelname, PhotonLauncher.GetRoomName(), repairTime);
				BattlefieldNotificationCenter.OnHelicopterGoneRepairing(this, GetTeam());

				int numberCritedModules = hitDetector.ModuleSystem.GetAmountOfCritedModules();
				// Returning with three or more critical modules earns the limping-home
				// achievement.
				if (numberCritedModules >= 3)
				{
					AchievementsManager.GetInstance().CheckAndSetAchieved(AchievementsManager.Achievement.ON_A_WING_AND_A_PRAYER);
				}
			}

			if (IsCarryingCargo()) CargoSystem.UnhookCargo(this, connectedCargo);

			if (starter != null)
			{
				starter.SendLocalClearing();
				CombatStatistics.PlayerDead( starter.LocalPlayerId() );
			}
			else
			{
				GameObject launcher = GameObject.Find("LocalLauncher");
				if (launcher != null) launcher.SendMessage("LostHelicopter");
			}

		    if (IngameHUD.Ref != null)
		    {
		        IngameHUD.Ref.Disable();
		    }

			AudioInHUD.HelicopterDead();

			MatchLogic.Instance.SkyScanner.Remove(basePosition);
			MatchLogic.Instance.SkyScanner.Remove(this.transform);
			HelicopterLoader.HelicopterIsDead(transform, basePosition);
			Battlefield.HelicopterDisappered(this);

			// The sortie ends with the current health, and the object is removed at once with no
			// falling wreck.
			CombatLog.AddEvent(new CombatLog.SortieEnd(hitDetector.HealthPercent));

			CameraController.ModelDead(false, 0);

			Destroy(modelBeh);
			Destroy(gameObject);
		}
	}

	public void DeadByRoundEnd()
	{
		// Ends the sortie without any repair or respawn penalty; it sends killer id 0, logs full
		// health, and removes only the helipad from the sky scanner.
		if (!dead)
		{
			dead = true;
			if (starter != null)
			{
				starter.SendLocalDead(0);
				CombatStatistics.PlayerDead(starter.LocalPlayerId());
			}
			else
			{
				GameObject launcher = GameObject.Find("LocalLauncher");
				if (launcher != null) launcher.SendMessage("LostHelicopter");
			}

		    if (IngameHUD.Ref != null)
		    {
		        IngameHUD.Ref.Disable();
		    }

			AudioInHUD.HelicopterDead();
			MatchLogic.Instance.SkyScanner.Remove(basePosition);
			HelicopterLoader.HelicopterIsDead(transform, basePosition);
			Battlefield.HelicopterDisappered(this);

			CombatLog.AddEvent(new CombatLog.SortieEnd(100f));

			Destroy(gameObject);
		}
	}

    /// <summary>
    /// Time.time before which no new guided missile may launch; NextAtgmDelay sets it 1 s ahead.
    /// </summary>
    private float atgmLaunchCooldown = 0;
    public void ATGMisDead(ATGMBehaviour whichOne)
    {
        // The argument is not checked, so any death report clears whichever missile is in flight
        // and starts the 1 s launch delay.
        if (atgmMissile != null)
        {
            if (starter != null)
            {
                starter.SendATGMDead();
            }
            atgmMissile = null;
            NextAtgmDelay();
        }
    }

    public void ATGMhitHeli(ATGMBehaviour whichOne)
    {
        ATGMisDead(whichOne);
    }

    public void NetworkATGMHit(int atgmId)
    {
	    if (atgmMissile != null)
	    {
	        if (GameSettings.DebugModeBool)
	        {
	            Debug.Log("PhotonLocalHelicopter NetworkATGMHit");
	        }
		    // A network hit ends the missile only when its id matches the one in flight; otherwise
		    // it just logs an error.
		    if (atgmMissile.GetATGMId() != atgmId)
		    {
			    Debug.LogError( "PhotonLocalHelicopter got ATGM Hit, but wrong atgmId == " + atgmId );
		    }
		    else
		    {
			    atgmMissile.DeadFromNetwork();
			    atgmMissile = null;
			    NextAtgmDelay();
		    }
	    }
    }

    private bool ReadyToATGM()
    {
        return Time.time > atgmLaunchCooldown;
    }

    private void NextAtgmDelay()
    {
        atgmLaunchCooldown = Time.time + 1f;
    }

    /// <summary>
    /// Only reconnaissance-class helicopters can radio-spot targets.
    /// </summary>
    public bool HasRadioSpotter { get { return GetCombatClass() == EnhancedHelicopterCombatClass.Reconnaissance; } }

    private float radioSpotterCooldown = 0.0f;
    public bool IsRadioSpotterReady()
    {
        return (radioSpotterCooldown < Time.time);
    }

    public float GetRadioSpotterProgress(float valueIfReady = -1f)
    {
        if (IsRadioSpotterReady())
        {
            return valueIfReady;
        }

        // Fraction of the current cooldown already elapsed. For example, a 10 s cooldown with 4 s
        // left gives 1 - 4 / 10 = 0.6.
        return 1f - (radioSpotterCooldown - Time.time) / radioSpotterCooldownLastLength;
    }

    public RadioSpotter.TargetArray SpotInView(int opTeam)
    {
        if (radioSpotterCooldown > Time.time) return null;

        RadioSpotter.TargetArray ret;
        RaycastHit hit;
        // Casts the camera's viewing ray up to the short viewing distance, then collects enemies
        // within 70 m of the hit point. Soldiers and turrets farther from the helicopter than the
        // class's soldier range are dropped.
        if (Physics.Raycast(CameraAim.ViewerRay, out hit, EnhancedCameraQuality.MaximumViewingDistanceShort))
        {
            List<SoldierPosition> positions = Battlefield.GetPositionsInRange((EnhancedNationTeam)opTeam, hit.point, radioSpotterSphereRadius);
            List<Vehicle> vehicles = Battlefield.GetVehiclesInRange((EnhancedNationTeam)opTeam, hit.point, radioSpotterSphereRadius);
            List<WarriorController> warriors = Battlefield.GetSoldiersInRange((EnhancedNationTeam)opTeam, hit.point, radioSpotterSphereRadius);
            warriors.RemoveAll(w => Vector3.Distance(w.GetCenterPosition(), this.transform.position) > MatchLogic.Instance.SkyScanner.soldierDistanceByClass[(int) GetCombatClass()]);
            List<DynamicTurret> mortars = Battlefield.GetDynamicTurretsInRange((EnhancedNationTeam)opTeam, hit.point, radioSpotterSphereRadius);
            mortars.RemoveAll(w => Vector3.Distance(w.GetCenterPosition(), this.transform.position) > MatchLogic.Instance.SkyScanner.soldierDistanceByClass[(int) GetCombatClass()]);

            ret = new RadioSpotter.TargetArray(opTeam, hit.point, positions, vehicles, warriors, mortars);
        }
        else
        {
            ret = new RadioSpotter.TargetArray();
        }

        // Cooldown is 10 s after a successful spot and 5 s after an empty one; hardcore doubles
        // both to 20 s and 10 s. Returns null while a cooldown is running.
        float cooldownModifier = PlayerData.IsHardcoreMode() ? 2f : 1f;

        if (ret.IsEmpty)
        {
            radioSpotterCooldownLastLength = cooldownModifier * radioSpotterUseCooldown / 2f;
            radioSpotterCooldown = Time.time + radioSpotterCooldownLastLength;
        }
        else
        {
            radioSpotterCooldownLastLength = cooldownModifier * radioSpotterUseCooldown;
            radioSpotterCooldown = Time.time + radioSpotterCooldownLastLength;
        }
        return ret;
    }

    public void HelicopterRefilled(int type)
    {
        if (starter != null)
        {
            starter.SendHelicopterRefilled(type);
        }
    }

    public void LeaveRoom()
    {
        // Detaches cargo through the clear-helicopter path rather than the normal unhook when
        // leaving the room.
        if (IsCarryingCargo())
            CargoSystem.ClearHelicopter(this, connectedCargo);

        if (IngameHUD.Ref != null)
            IngameHUD.Ref.Disable();
    }

    public bool IsThirdPersonMode()
    {
        return CameraController.IsThirdPerson;
    }

    public override bool IsCockpitMode()
    {
        return CameraController != null && CameraController.IsCockpit;
    }

    public override bool IsSpecialMode()
    {
        return CameraController != null && CameraController.IsSpecial;
    }

    public Vector3 GetCurrentAimPoint()
    {
        return CameraController.GetCurrentAimPoint();
    }

    void CurrentWeapon(int id)
	{
        // A switch message goes out only when the mortar is involved. Moving from the mortar to
        // gun 1 sends -1; moving onto the mortar sends its slot id.
        bool switchingOff = ShouldSendWeaponSwitch(curWeaponId);
        bool switchingOn = ShouldSendWeaponSwitch(id);
		if (switchingOn || switchingOff)
        {
            int finalId = switchingOn ? id : -1;
            PhotonStarter.Ref.SendWeaponSwitch(finalId);
            OnWeaponSwitched(this, finalId);
        }

        // Changing off cockpit mode
        if (curWeaponId == PhotonLauncher.WEAPON_DOOR_GUNNERS)
        {
            if (id == PhotonLauncher.WEAPON_DOOR_GUNNERS)
            {
                (GetCurrentWeaponComponent() as DoorGunnerController).ChangeMode();
            }
            else
            {
                (GetCurrentWeaponComponent() as DoorGunnerController).ChangeToAuto();
            }
        }

        curWeaponId = id;

        // Changing in cockpit mode
        if (curWeaponId == PhotonLauncher.WEAPON_DOOR_GUNNERS)
        {
            (GetCurrentWeaponComponent() as DoorGunnerController).ChangeToManual();
        }

        // Rebuilt on every switch so the HUD can read the localized name without formatting each
        // frame.
        ConstructCachedLocalizedGunName();
	}

	protected bool ShouldSendWeaponSwitch(int weaponIndex)
	{
		return weaponIndex == PhotonLauncher.WEAPON_MORTAR;
	}

    public int GetCurrentWeapon()
    {
        return curWeaponId;
    }

    private string cachedLocalizedNameWithCaliber = "";
	public Vector3 GetCurrentGunDirectionVector()
	{
        return guns != null && guns.ContainsKey(curWeaponId) ? guns[curWeaponId].DirectionVector() : Vector3.zero;
	}

    public Vector3 GetCurrentGunPosition()
    {
        return guns != null && guns.ContainsKey(curWeaponId) ? guns[curWeaponId].GetPosition() : Vector3.zero;
    }

    public float GetCurrentGunZeroingAngle()
    {
        return guns != null && guns.ContainsKey(curWeaponId) ? guns[curWeaponId].GetAngleForDistance(gunAimingDistance) : 0f;
    }

    public float GetCurrentGunElevation()
    {
        return guns != null && guns.ContainsKey(curWeaponId) ? guns[curWeaponId].additionalElevation : 0f;
    }

    public string GetCurrentGunShortName()
    {
        if (!guns.ContainsKey(curWeaponId))
        {
            Debug.LogError( "GetCurrentGunShortName cannot find gun #" + curWeaponId );
            return "ERROR";
        }

        return guns[curWeaponId].shortName;
    }

    private void ConstructCachedLocalizedGunName()
    {
        // Only slots 1 to 5 get a name. Slots 1 to 4 also show the caliber followed by the
        // localized millimetre suffix; slot 5 shows the name alone.
        if (curWeaponId < 1 || curWeaponId > 5)
        {
            cachedLocalizedNameWithCaliber = "";
            return;
        }
        
        if (!guns.ContainsKey(curWeaponId))
        {
            Debug.LogError("ConstructCachedLocalizedName cannot find gun #" + curWeaponId);
            cachedLocalizedNameWithCaliber = "ERROR";
            return;
        }

        cachedLocalizedNameWithCaliber = Localization.Get("Armament." + guns[curWeaponId].shortName)
            + (curWeaponId <= 4 ? " " + guns[curWeaponId].caliber + Localization.Get("Armament.mm") : "");
    }

    public string GetCurrentGunShortNameWithCaliberLocalized()
    {
        return cachedLocalizedNameWithCaliber;
    }

	public HeliData GetHeliData()
	{
		return modelBeh.GetHeliData();
	}

    public bool IsLanded()
    {
        // Also false once the model behaviour has been destroyed on death or clearing.
        return modelBeh != null && modelBeh.GetLastPosition().landing;
    }

    public bool IsLandedOnBase()
    {
        // Landed within 20 m of the helipad counts as landed on base, which is what lets the
        // change key end the sortie.
        return IsLanded() && Vector3.Distance(basePosition, transform.position) < 20f;
    }

    public bool IsLandedInRepairZone()
    {
        return IsLanded() && landingBay.IsInsideRepairZone;
    }

    public bool IsLandedInWeaponReinforcementZone()
    {
        return IsLanded() && landingBay.IsInsideWeaponReinforcement;
    }

    public bool IsLandedInSoldierReinforcementZone()
    {
        return IsLanded() && landingBay.IsInsideSoldierReinforcement;
    }

    public Dictionary<int, ArmamentController> GetWeapons()
    {
		// Refreshes the cached guns dictionary from the model as a side effect of every call.
		return guns = modelBeh.GetGunDict();
    }

    public ArmamentController GetCurrentWeaponComponent()
    {   
        // Returns null both when no weapon is selected and when the selected slot has no
        // controller; only the second case logs an error.
        if (GetCurrentWeapon() != PhotonLauncher.WEAPON_NONE)
        {
            if (guns.ContainsKey(GetCurrentWeapon()))
            {
                return guns[GetCurrentWeapon()];
            }
            else
            {
                Debug.LogError("GetCurrentWeaponComponent cannot find GetCurrentWeapon() = " + GetCurrentWeapon());
                return null;
            }
        }
        else
        {
            return null;
        }
    }

	public string GetNickname()
	{
		return nickname;
	}

    public override bool IsLocalHelicopter()
    {
        return true;
    }

    public override bool IsRemoteHelicopter()
    {
        return false;
    }

    public override string GetPlayerName()
    {
        return GetNickname();
    }

    public Transform GetHeliTransform()
    {
        return transform;
    }

    public GameObject GetHeliGameObject()
    {
        return gameObject;
    }

    public int GetGameObjectId()
    {
        return gameObject.GetInstanceID();
    }

    public bool IsIRCMAvailable()
    {
        return IRCMAvailible;
    }

    public bool HasLandingBay()
    {
        return landingBay != null;
    }

    public bool CanCarrySoldiers()
    {
        return landingBay != null && GetHelicopterInfo().InfantryMaxAmount > 0;
    }

    public bool LandingBayEvacuationMode()
    {
        return landingBay != null && landingBay.IsEvacuationMode();
    }

    public int GetEvacuatedOnBoardCount()
    {
        return landingBay == null ? 0 : landingBay.GetEvacuatedCount();
    }

    public int GetCurrentSoldierAmount()
    {
        return landingBay == null ? 0 : landingBay.GetCurrentSoldierAmount();
    }

    public int GetCurrentSoldierAmount(int type)
    {
        return landingBay == null ? 0 : landingBay.GetCurrentSoldierAmount(type);
    }

    public int GetTotalSoldierAmount(int type)
    {
        return landingBay == null ? 0 : landingBay.GetTotalSoldierAmount(type);
    }

    public int GetDeployedSoldierAmount(int type)
    {
        // The count comes from a static method; the instance bay only decides whether 0 is
        // returned instead.
        return landingBay == null ? 0 : EnhancedLandingBayController.GetDeployedSoldierAmount(type);
    }

    public int GetTotalSpecialSoldierAmount()
    {
        return landingBay == null ? 0 : landingBay.GetTotalSpecialSoldierAmount();
    }

    public int CountMySuitableWarrior()
    {
        return landingBay == null ? 0 : landingBay.CountMySuitableWarrior();
    }

    public int CountMySuitableWarrior(int type)
    {
        return landingBay == null ? 0 : landingBay.CountMySuitableWarrior(type);
    }

    public int GetAmountOfEvacueesAround()
    {
        return landingBay == null ? 0 : landingBay.GetAmountOfEvacueesAround();
    }

    public int CountMyPickingUpWarriors(int type)
    {
        return landingBay == null ? 0 : EnhancedLandingBayController.CountMyPickingUpWarriors(type);
    }

    public bool ShowTroopsDeployer()
    {
        return (landingBay != null && landingBay.GetCurrentSpecialSoldierAmount() > 0 && landingBay.ShowTroopsDeployer);
	}

    public bool IsPossibleToDeployTroops()
    {
        return landingBay != null && landingBay.IsPossibleToDeployTroops;
    }

	/// <summary>
	/// Reports true whenever a landing bay exists, without checking the result of the deployment
	/// itself.
	/// </summary>
	public bool DeployTrooper(Vector3 spawnPosition, int type, Vector3 destination, int seatsAmount)
	{
		if(landingBay != null)
		{
			landingBay.DeployTrooper(spawnPosition, type, destination, seatsAmount);
            return true;
		}

	    return false;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        // Editor-only: draws a 1 m blue sphere at the position offset by the rigidbody's centre of
        // mass while the object is selected.
        Gizmos.DrawSphere(transform.position + GetComponent<Rigidbody>().centerOfMass, 1f);
    }

    public float GetHealthPercent()
    {
        return hitDetector.HealthPercent;
    }

    /// <summary>
    /// One active critical-module alert: the module type and the Time.time at which Update drops
    /// it.
    /// </summary>
    public class HelicopterModuleCritical
    {
        public HelicopterModule.HelicopterModuleType type;
        public float timeTill;

        public HelicopterModuleCritical(HelicopterModule.HelicopterModuleType t, float deadline)
        {
            type = t;
            timeTill = deadline;
        }
    }
}
