/*
 * Represents another player's helicopter on this client, driven by network messages. After
 * SetStarter and InitializeComponents wire up the model behaviour and body components,
 * PositionUpdate and ControlsUpdate pass received state to the model behaviour and publish the
 * position to the shared Map. Weapon events are routed to controllers found in the model's gun
 * dictionary, and a single tracked ATGM can trigger a clock-position warning for a nearby enemy
 * local player. Die, DieByClearing and LeftRoom each unregister the helicopter from
 * HelicopterLoader, Battlefield and SkyScanner, and Die also turns the body into a falling
 * rigidbody with delayed destruction. Once dead is set, updates and repeated Die or DieByClearing
 * calls are ignored.
 */
using Helicopters;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PhotonRemoteHelicopter : PhotonHelicopterBase {
  private PhotonStarter starter;
  private SoundWhenHit soundWhenHit;
  private SmokeWhenHit swh;

  public bool enableBattleBottle;
  private Transform collisionModelHierarchy;

  private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
  private string Name;
  /// <summary>
  /// Stays 1 unless a RotorScript is found while gathering renderers; Die passes it to
  /// DeadFlyingBehaviour.
  /// </summary>
  private float rotorRotationDirection = 1f;
  
  private bool bottleEnabled = false;

  public void SetStarter(PhotonStarter starter) {
    this.starter = starter;
    this.modelBeh = GetComponent<ModelBehaviour>();
  }

  public void SetBasePosition(Vector3 basePos) {
    this.basePosition = basePos;
  }

  /// <summary>
  /// Requires a child named "Body"; without one, Find returns null and the following GetComponent
  /// call throws.
  /// </summary>
  public void InitializeComponents() {
    modelBeh = GetComponent<ModelBehaviour>();
    soundWhenHit = transform.Find("Body").GetComponent<SoundWhenHit>();
    this.modelBeh.PrepareRemote(); // just sync the dictionary, don't set up a controller.

    this.landingCenter = transform.Find("Body").GetComponent<LandingCenter>();
    this.helicopterInfo = transform.Find("Body").GetComponent<HelicopterInfo>();
    // some models keep the collision model one level deeper in the hierarchy.
    if (transform.Find ("Body").Find ("CollisionModel") != null) {
        this.collisionModelHierarchy = transform.Find ("Body").Find ("CollisionModel");
    } else {
        this.collisionModelHierarchy = transform.Find ("Body").GetChild (0).Find ("CollisionModel");
    }
    this.swh = collisionModelHierarchy.GetComponent<SmokeWhenHit>();
  }

  void Start() {
    Battlefield.RemoteHelicopterAppeared(this);

    Singleton<MatchLogic>.Instance.SkyScanner.HelicopterChanged(transform, team);

    this.BroadcastMessage("DisableExhaust", SendMessageOptions.DontRequireReceiver);
	// Animated navigation lights run only when the details setting is at its maximum; at any lower
	// setting they are switched off.
	if (GameSettings.GetGraphicSetting("details", false) == GameSettings.GetGraphicSettingMax("details")) {
		this.StartCoroutine(ControlNavigationLights());
	} else {
		this.BroadcastMessage("NavigationLightsOff", SendMessageOptions.DontRequireReceiver);
	}
	this.GatherAllRenderers();
  }

  void GatherAllRenderers() {
	this.meshRenderers.Clear();
	this.GatherAllRenderersRecursive(this.meshRenderers, transform);
  }

  /// <summary>
  /// Descent stops at any transform with a RotorScript, so rotor meshes and their children are not
  /// collected. With several rotors, the last one visited sets the direction, and Mathf.Sign of
  /// zero gives 1.
  /// </summary>
  void GatherAllRenderersRecursive(List<MeshRenderer> listToAdd, Transform child) {
	if(child.GetComponent<RotorScript>() != null) {
		this.rotorRotationDirection = Mathf.Sign(child.GetComponent<RotorScript>().direction * child.GetComponent<RotorScript>().rotorSpeed); 
		return;
	}
	MeshRenderer renderer = child.GetComponent<MeshRenderer>();
	if(renderer != null) {
		listToAdd.Add(renderer);
	}
	foreach(Transform nextChild in child) {
		GatherAllRenderersRecursive(listToAdd, nextChild);
	}
  }
  
  /// <summary>
  /// Only stores the values in base-class fields; nothing is rebuilt here.
  /// </summary>
  public void Modelname(string modelName, int armId, int nteam, int newGunners, bool newFlares, int newCamo)
  {
	modelname = modelName;
	armamentId = armId;
	team = nteam;
	gunners = newGunners;
	flares = newFlares;
	camoNum = newCamo;
  }

  public override bool IsLocalHelicopter() { return false; }
  public override bool IsRemoteHelicopter() { return true; }
  
  public override string GetPlayerName() { return GetName(); }
	public Transform GetHeliTransform() { return transform;	}
  public GameObject GetHeliGameObject() { return gameObject; }
  public int GetGameObjectId() { return gameObject.GetInstanceID(); }

  public void SetName(string name) {
    this.Name = name;
  }
  public void ActorNr(int anr, string pname) {
	this.actorNr = anr;
	this.Name = pname;
	IngameHUD.Ref.Frags.AddPlayerSelectedHelicopterMessage(anr);
  }

  public string GetName() {
    return this.Name;
  }

  /// <summary>
  /// The loaded model sits at zero local offset, so setting the container's position from parameter
  /// key 1 also places the model.
  /// </summary>
  public void Init(Dictionary<byte, object> parameters) {
    GameObject helicopter = HelicopterLoader.Ref.LoadHelicopter((string) parameters[(byte) 10]);
    helicopter.transform.parent = this.transform;
    helicopter.transform.localPosition = Vector3.zero;

    this.transform.position = (Vector3) parameters[(byte) 1];
  }

  /// <summary>
  /// The battle bottle is attached or removed whenever enableBattleBottle and bottleEnabled differ,
  /// so toggling the public flag takes effect on the next update. FromFloat runs before the
  /// position is read, and the Map only gets the yaw, direction.y.
  /// </summary>
  public void PositionUpdate(HeliPosition position) {
    if (!dead) {
	  if (enableBattleBottle && !bottleEnabled) {
        GameObject bottle = Instantiate(HelicopterLoader.Ref.battleBottlePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        this.modelBeh.ReceiveBattleBottle(bottle.transform);
		this.bottleEnabled = true;
      } else if (!enableBattleBottle && bottleEnabled) {
        this.modelBeh.ClearBattleBottle();
        this.bottleEnabled = false;
      }
      position.FromFloat();
      Map.UpdatePos(actorNr, position.position, position.direction.y);
      modelBeh.ReceiveServerPosition(position);
    }
  }

  public void ControlsUpdate(HeliControl control, float tripTimeMS) { 
    if (!dead) {
      modelBeh.ReceiveControl(control, tripTimeMS);
    }
  }
  
  public void HitUpdate(UnityEngine.Object param) {
  }
  
  public void NetworkAirMissileDeploy() { 
    // Does nothing if the model has no heat seeker.
    if(this.modelBeh.GetGunDict().ContainsKey((int) GunType.HeatSeeker)) {
      ((HeatSeekerController)this.modelBeh.GetGunDict()[(int) GunType.HeatSeeker]).NetworkMissileLaunch();
    }
  }
  
  private bool IRCMAvailible { get { return IRCMComponent != null; } }
  private DropIRCM IRCMComponent;
  /// <summary>
  /// Starts as an empty delegate, so invoking it with no subscribers does not throw.
  /// </summary>
  public static Action<PhotonRemoteHelicopter> OnIRCMSucceeded = (heli) => { 
	// Subscribe!
  };
  
  /// <summary>
  /// A second registration logs an error but still replaces the earlier component.
  /// </summary>
  public void RegisterIRCM(object ircmComponent) {
    if(IRCMComponent != null) {
      Debug.LogError("Duplicate IRCM component found!");
    }
    IRCMComponent = (DropIRCM) ircmComponent;
  }
  
  /// <summary>
  /// OnIRCMSucceeded is invoked even when no component exists, after the error is logged.
  /// </summary>
  public void NetworkIRCMDeploy() {
    if(IRCMAvailible) {
      IRCMComponent.DeployIRCM(true);
      RecordIRCMLaunch();
    } else {
      Debug.LogError("Trying to start IRCM on remote helicopter with no IRCM Component");
    }
    OnIRCMSucceeded(this); // This is set to tell IRCM Components that their missiles were probably deflected.
  }

  // Local encapsulation to determine where the ATGM target is - to see it on the radar
  private ATGMBehaviour atgmMissile;
  /// <summary>
  /// Warning thresholds: the missile must be under 1600 units from the local helicopter and aimed
  /// within 20 degrees of the line to it.
  /// </summary>
  private float atgmInformDistance = 1600f;
  private float atgmInformAngle = 20f;
  private List<SAMBehaviour> lockedMissiles = new List<SAMBehaviour>();
  
  // when a remote helicopter launches an ATGM
  public void NetworkATGMDeploy(int atgmId, float tripTimeMS) {
    // Only one ATGM is tracked. A launch arriving while one is alive is ignored until ATGMisDead,
    // ATGMhitHeli or NetworkATGMDead clears the field.
    if(atgmMissile != null) return; // should not happen, IDs differentiate on launching side

    if (GameSettings.DebugModeBool) {
      Debug.Log("NetworkATGMDeploy " + Name + ": got network atgm launch");
    }
    
    // Indexing directly throws KeyNotFoundException if the model has no ATGM controller.
    ATGMController atgm = (ATGMController) modelBeh.GetGunDict()[(int)GunType.ATGM];
    ATGMBehaviour atgmMissileClone = atgm.DeployATGM(atgmId);
    
    atgmMissile = atgmMissileClone;
	atgmMissile.SentBy(transform, GetLastPosition().GetForwardSpeed(), tripTimeMS);
	
	// Only a local player on another team is warned, and only when a local helicopter exists.
	if((PhotonLauncher.Ref.CurrentLocalHelicopter != null) && 
	    (PhotonLauncher.Ref.CurrentLocalHelicopter.GetTeam() != this.GetTeam())) {
	  StartCoroutine(InformPlayerAboutATGMLaunch(0.15f));
	}
  }
  
  /// <summary>
  /// Waits, polls until the missile has target coordinates, then checks distance, aim angle and
  /// line of sight before showing a clock-position warning.
  /// </summary>
  private IEnumerator InformPlayerAboutATGMLaunch(float inSeconds) {
  
	// wait a bit, get as processed as possible
	yield return  new WaitForSeconds(inSeconds);
	
	// The local helicopter is captured once and used for the whole coroutine.
	PhotonLocalHelicopter plh = PhotonLauncher.Ref.CurrentLocalHelicopter;
	
	// here, we can't always know the target coordinates of the ATGM because there is a little delay in sending a "ATGM deploy"
	// vs. "ATGM target coordinated update"
	// therefore, for a short amount of time, wait for the ATGM info
	Vector3 atgmMissileTarget = atgmMissile != null ? atgmMissile.GetLastTargetCoordinates() : Vector3.zero;
	// The loop ends once a nonzero target arrives or the missile is cleared, polling every
	// inSeconds.
	while(atgmMissile != null && plh != null && atgmMissileTarget == Vector3.zero) {
		yield return new WaitForSeconds(inSeconds);
		if(atgmMissile != null)
			atgmMissileTarget = atgmMissile.GetLastTargetCoordinates();
	}
	
	// in this frame we filter out ATGM unterwitscher - there is alowed to be some unknown target coordinates (defaults to (0, 0, 0)) when the missile is spawned
	if(plh != null && atgmMissile != null) {

		// now check the distance and angle to the player - if close enough, inform user
		// to not scare the user too much, just show that there is something heading in the general direction the missile is flying
		// do this to enable the user to know something is going on and be able to launch flares, do some evasive maneouvers at the least

		float distFromPlayer = Vector3.Distance(plh.GetCenterPosition(), atgmMissile.transform.position);

		// A target still at zero counts as unknown, and no warning is given.
		if(distFromPlayer < this.atgmInformDistance && atgmMissileTarget != Vector3.zero) {
		
			// calculate angle

			Vector3 normlizedVectorFromPlayerToMissile = (plh.GetCenterPosition() - atgmMissile.transform.position).normalized;
			// Both vectors start at the missile, so the angle measures how far its target
			// direction deviates from the line to the player.
			Vector3 normalizedTargetVectorOfMissile = (atgmMissileTarget - atgmMissile.transform.position).normalized;

			float angleBetweenMissileTargetVectorToPlayer = Vector3.Angle(normlizedVectorFromPlayerToMissile, normalizedTargetVectorOfMissile);
		
			if(angleBetweenMissileTargetVectorToPlayer < this.atgmInformAngle) {
			// inform player about missile launch
			
				// but only if we see it
				if(Physics.Linecast(atgmMissile.transform.position, plh.GetCenterPosition(), Helper.GroundLayers) == false) {
					// The offset is expressed in the local helicopter's axes and flattened onto
					// its horizontal plane, so height difference does not affect the bearing.
					Vector3 relativePositionOfEnemyMissile = plh.transform.InverseTransformDirection(atgmMissile.transform.position - plh.GetCenterPosition());
					Vector3 relativePositionOfEnemyMissileOnPlane = Vector3.ProjectOnPlane(relativePositionOfEnemyMissile, Vector3.up);
					
					float directFrontAngle = Vector3.Angle(Vector3.forward, relativePositionOfEnemyMissileOnPlane);
					float directToRightAngle = Vector3.Angle(Vector3.right, relativePositionOfEnemyMissileOnPlane);
					
					// Vector3.Angle gives only 0 to 180. A missile on the left side is mirrored
					// into 180 to 360, so the bearing runs clockwise from the nose; directly left,
					// front 90 and right 180 give 270, which is 9 o'clock.
					if(directToRightAngle > 90f)
						directFrontAngle = 360f - directFrontAngle;
					
					int enemyPositionOClock = GetOclockFromAngle(directFrontAngle);
					
					bool hasAtgmMissile = true;
					
					AudioInHUD.PlayIncomingMissile(enemyPositionOClock, hasAtgmMissile);
					IngameHUD.Ref.ShowATGMIncoming(enemyPositionOClock, hasAtgmMissile);
				}
			}
		}
	}
  }

    /// <summary>
    /// Example: 45 gives 1.5, ceiled to 2; 345 gives 11.5, ceiled to 12; 10 becomes 370, is clamped
    /// to 360 and gives 12. Angles below 15 therefore read as 12 instead of 1.
    /// </summary>
    private int GetOclockFromAngle(float angle) {
    // Convert to 12 o'clock
    return Mathf.CeilToInt(Mathf.Clamp(angle < 15f ? angle + 360f : angle, 0, 360f) / 30f);
    }
  
  public void NetworkATGMControl(Vector3 position) {
    // Ignored when no ATGM is tracked.
    if (atgmMissile != null) {
      atgmMissile.TargetCoordinates(position);
    }
  }
  
  public void ATGMisDead(ATGMBehaviour whichOne) {
    // Clears the tracked missile without comparing it to whichOne.
    if(atgmMissile != null) {
      if(GameSettings.DebugModeBool) {
        Debug.Log("ATGMisDead " + Name + ": got ATGM is dead");
      }
      this.atgmMissile = null;
    }
  }

  public void ATGMhitHeli(ATGMBehaviour whichOne) {
    // The field is cleared before reporting, so the hit is sent once, with this actor number and
    // the missile's id.
    if(atgmMissile != null) {
      if(GameSettings.DebugModeBool) {
        Debug.Log("ATGMhitHeli " + Name + ":got ATGM hit Heli");
      }
      this.atgmMissile = null;
      if(starter != null) {
        starter.SendATGMHit(actorNr, whichOne.GetATGMId());
      }
    } 
  }
  
  public void NetworkATGMDead() {
    if(atgmMissile != null) {
      atgmMissile.DeadFromNetwork();
      this.atgmMissile = null;
    }
  }

  public void NetworkHelicopterRefilled(int type) {
    this.BroadcastMessage("NetworkRefilled", type, SendMessageOptions.DontRequireReceiver);
  }
  
  /// <summary>
  /// The list accepts duplicates, and Remove drops only one occurrence.
  /// </summary>
  public void MissileLocked(SAMBehaviour missileScript) {
    this.lockedMissiles.Add(missileScript);
  }

  public void MissileUnlocked(SAMBehaviour missileScript) {
    this.lockedMissiles.Remove(missileScript);
  }

  public void ReceiveDoorGunnerMessage(ExitGames.Client.Photon.Hashtable mes) {
    if(modelBeh.GetGunDict().ContainsKey((int) GunType.DoorGunner)) {
      ((DoorGunnerController) modelBeh.GetGunDict()[(int) GunType.DoorGunner]).ReceiveMessageFromNetwork(mes);
    }
  }

  public void Die() {
    // Die and DieByClearing both return early once dead is set.
    if (!dead) {
	  if (GameSettings.DebugModeBool) {
        Debug.Log ("PhotonRemoteHelicopter " + transform.name + ": DEAD DEAD DEAD from network");
      }
	  
	  // because this one is broadcasted across the network by the "network shotdown calculation", we don't need the network skyscanner message or broadcast message
	  BattlefieldNotificationCenter.Instance.HelicopterWasShotdown(this, GetTeam()); // Classes that subscribe to this are only listening on the local client

      CombatStatistics.PlayerDead(actorNr);
      // Setting dead also stops PositionUpdate and ControlsUpdate from touching the model.
      dead = true;
      gameObject.name = "(Dead) " + gameObject.name;
	  
      // SwitchToDead is broadcast one frame later, after the Dead broadcast below in this frame.
      StartCoroutine(WaitThenDead());
      
      // Unlocks all constraints and enables gravity with light drag, so the wreck falls under
      // physics.
      GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
      GetComponent<Rigidbody>().useGravity = true;
      GetComponent<Rigidbody>().isKinematic = false;
      GetComponent<Rigidbody>().drag = 0.5f;
      GetComponent<Rigidbody>().angularDrag = 0.5f;
      
      HeliPosition position = modelBeh.GetLastPosition();
      float forwSpeed = position.GetForwardSpeed();
      float righSpeed = position.strafeSpeed;
      float torqSpeed = position.yawSpeed * Mathf.Sign(Mathf.DeltaAngle(position.direction.y, modelBeh.GetLastControl().desiredY));
      
      DeadFlyingBehaviour deadFlyingBehaviour = gameObject.AddComponent<DeadFlyingBehaviour>();
      // Initial velocity combines strafe and vertical speed with the forward movement converted
      // into local space.
      deadFlyingBehaviour.Initialize(
        new Vector3(modelBeh.GetLastPosition().strafeSpeed, modelBeh.GetLastPosition().verticalSpeed, 0.0f) + transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement),
        modelBeh.GetFlightPerformance(),
        rotorRotationDirection);
      deadFlyingBehaviour.ReceiveAfterHitDestructionValues(this.basePosition, 2f);
      
      
      this.BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
      	
      HelicopterLoader.HelicopterIsDead(transform, basePosition);
      Battlefield.HelicopterDisappered(this);
      
      Destroy(modelBeh);
      Destroy(this, 90);
      
	  // next, see how far we are away from the base (if in projectile (ex-SAM missle) story, etc.)
	  Singleton<MatchLogic>.Instance.SkyScanner.Remove(transform);
	  
	  // A wreck within 100 units of basePosition is destroyed after 4 seconds; otherwise it stays
	  // for 90.
	  if(Vector3.Distance(transform.position, basePosition) < 100.0f) {
		Destroy(this, 4);
		Destroy(gameObject, 4);
	  } else {
		Destroy(this, 90);
		Destroy(gameObject, 90);
	  }
    }
  }

  private IEnumerator WaitThenDead() {
    // Yielding null waits exactly one frame.
    yield return null;
    this.BroadcastMessage("SwitchToDead", SendMessageOptions.DontRequireReceiver);
  }
  
  public void DieByClearing() {
      // Unlike Die, no falling physics or death broadcasts run, and the object is destroyed
      // immediately.
      if (! dead) {
      if (GameSettings.DebugModeBool) {
		Debug.Log("PhotonRemoteHelicopter " + transform.name + ": CLEARED from network");
	  } 
      CombatStatistics.PlayerDead(actorNr);
      dead = true;
      
      HelicopterLoader.HelicopterIsDead(transform, basePosition);
      Battlefield.HelicopterDisappered(this);
      Singleton<MatchLogic>.Instance.SkyScanner.Remove(transform);
      
      GameObject.Destroy(gameObject);
    }
  }
  
  /// <summary>
  /// Forces shrink linearly to zero over time: with forward 100 and time 2, one second in gives
  /// 100*1/2 = 50. The loop also stops once the wreck hits water and is applied each physics step.
  /// </summary>
  private IEnumerator FlyingDeathForce(float forward, float right, float torque, float time) {
  float tillTime = Time.time + time;
  while(Time.time < tillTime && !this.deadHitWater){
    float forwSpeed = forward*(tillTime-Time.time)/time;
    float righSpeed = right*(tillTime-Time.time)/time;
    float torqSpeed = torque*(tillTime-Time.time)/time;
    
    GetComponent<Rigidbody>().AddForce(transform.forward*forwSpeed);
    GetComponent<Rigidbody>().AddForce(transform.right*righSpeed);
    GetComponent<Rigidbody>().AddTorque(transform.up*torqSpeed);
    
    yield return new WaitForFixedUpdate();
    }
  }
  
  public void HitSmoke(int colliderId, int amount) {
	// Skipped when no SmokeWhenHit was found on the collision model.
	if(swh != null)
		swh.ExternalHitWith(colliderId, amount);
  }

  // Death Transitions
  private bool deadHitGround = false;
  private bool deadHitWater = false;
  /// <summary>
  /// Reacts only while dead, and each transition fires once with the first contact point. Water
  /// also sets deadHitGround, so a later ground contact does not fire FirstHitGround.
  /// </summary>
  void OnCollisionEnter (Collision collision) {
	if (this.dead) {
		if (collision.gameObject.layer == 4) { // hit water (early)
			if (!this.deadHitWater) {
				this.deadHitWater = true;
				this.deadHitGround = true; // Treat like ground
				SetLayerRecursively(this.gameObject, 13); //Change layer so CiC Cam will start shaking and not go under.
				if (GameSettings.DebugModeBool) {
					Debug.Log("PhotonRemoteHelicopter " + transform.name + ": First hit water!");
				}
				this.BroadcastMessage("FirstHitWater", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
			}
		} else {
			if (!this.deadHitGround) {
				this.deadHitGround = true;
				if (GameSettings.DebugModeBool) {
					Debug.Log("PhotonRemoteHelicopter " + transform.name + ": First hit ground!");
				}
				this.BroadcastMessage("FirstHitGround", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
  }
  
  void SetLayerRecursively(GameObject go, int layer) {
    go.layer = layer;
    foreach(Transform child in go.transform) {
        SetLayerRecursively(child.gameObject, layer);
    }	
  }
  
  void OnParticleCollision (GameObject other) {
	// Any particle hit while alive plays the hit sound with the fixed value 7.62.
	if (!dead && soundWhenHit != null) {
		soundWhenHit.HitWith(7.62f);
	}
  }
  
  /// <summary>
  /// Runs whether or not the helicopter is dead: it clears the cargo system and Map entry,
  /// unregisters from HelicopterLoader, Battlefield and SkyScanner, then destroys the object.
  /// </summary>
  public void LeftRoom() {
    CargoSystem.ClearHelicopter(this);
    Map.Remove(this.actorNr);
    
    if(GameSettings.DebugModeBool) {
		Debug.Log("PhotonRemoteHelicopter " + transform.name + ": our remote left room, destroying gameobj");
	}
    
    HelicopterLoader.HelicopterIsDead(transform, basePosition);
    Battlefield.HelicopterDisappered(this);
    Singleton<MatchLogic>.Instance.SkyScanner.Remove(transform);
    
    GameObject.Destroy(gameObject);
  }
  
  public void MissileBlastDamage(ExplosionData data) {
  }
  
  public void NetworkWeaponSwitch(int newWeaponID) {
	// Passes this helicopter and the new weapon id to OnWeaponSwitched.
	OnWeaponSwitched(this, newWeaponID);
  }
}
