/*
 * Base class for AI-driven vehicles whose state is kept in step across clients through Photon
 * hashtables. It runs a small state machine (wait, path, halted, fortify, dead) and reports each
 * change to the soldier position or landing zone it belongs to. On the leading client it also
 * sends state, path, crew, target and position orders through Battlefield.SendVehicularMessage,
 * and other clients replay them in RemoteMessage. Incoming collisions, particles and explosions
 * are scaled by armor on the face toward the source, added to hits, and end in Dead once hits
 * reach hitpoints. ProductionReport and LoadVehicle(Hashtable) write and read the same
 * integer-keyed snapshot, so their key meanings must stay matched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Beebyte.Obfuscator;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Subclasses must supply ProvidePositionReport and RemotePositionOrders, and may override the
/// Post* hooks. Deriving from PossibleTarget lets targeting code query team, center and death
/// through the overrides below.
/// </summary>
[SkipRename]
public abstract class Vehicle : PossibleTarget {
  public bool debugLogThisVehicle;

  /// <summary>
  /// crewInside counts the crew aboard. Whenever it is above zero and team is non-zero, Start and
  /// IncreaseCrewTo register the vehicle with SkyScanner.
  /// </summary>
  [Header("Bot vehicle")]
  [SkipRename]
  public int crewInside;
  [SkipRename]
  public int crewMax = 3;

  /// <summary>
  /// A collision with any object on one of these layers kills the vehicle at once in
  /// OnCollisionEnter, with no offender and no armor check.
  /// </summary>
  [Header("Health state")]
  [SkipRename]
  public LayerMask fatalLayers;
  /// <summary>
  /// Damage capacity: the vehicle dies once the accumulated hits reach this value.
  /// ApplyArmorProfile overwrites it with the profile's health, truncated to an int.
  /// </summary>
  [SkipRename]
  public int hitpoints = 100;

  /// <summary>
  /// WaitThenDead hides aliveRoot and shows deadRoot one frame after death, so both must be
  /// assigned on every prefab.
  /// </summary>
  [Header("Composite vehicle parts")]
  [SkipRename]
  public GameObject aliveRoot;
  [SkipRename]
  public GameObject deadRoot;

  /// <summary>
  /// pathStep travels with path in ORDERS_PATH messages and snapshots; this class only stores it
  /// and hands it on.
  /// </summary>
  [Space(15.0f)]
  [Header("Vehicle orders")]
  [SkipRename]
  public int pathStep;
  /// <summary>
  /// Owners told about this vehicle through SendMessage. Report sends them "VehicleReport" on each
  /// state change, and ReportDead sends "VehicleDead".
  /// </summary>
  private SoldierPosition reportTo;
  private LandingZone reportLz;
  /// <summary>
  /// Name of the path to follow; empty means none. Continue then falls back to waiting, and
  /// ResetPath keeps the old currentPath. A name starting with "lp_" makes LoadVehicle rebuild it
  /// as a drop path from the closest carrier.
  /// </summary>
  [Header("Path to drive by for vehicle")]
  public string path = string.Empty;
  /// <summary>
  /// Set by SetPrefab and used to look up the armor profile. It is also written as key 1 of the
  /// snapshot so that remote clients spawn the same prefab.
  /// </summary>
  [SkipRename]
  string prefabName = string.Empty;

  /// <summary>
  /// Network identity: every outbound order is addressed by it, and Update removes the vehicle by
  /// it when cleanup runs.
  /// </summary>
  [Header("Vehicle ID")]
  [SkipRename]
  public int id;
  /// <summary>
  /// Holds one of the STATE_ constants. These ints are sent over the network, so their values must
  /// match on all clients. STATE_DEAD is final: SetState and ChangeState refuse to leave it.
  /// </summary>
  [SkipRename]
  public int state;
  [SkipRename]
  public int team;
  /// <summary>
  /// Accumulated damage. Hits that land while the vehicle is invulnerable are not added, though
  /// they are still counted in hitCount.
  /// </summary>
  [SkipRename]
  public float hits;

  /// <summary>
  /// Vector3.zero means unset. Start then fills it with the spawn position, and ProductionReport
  /// leaves key 11 out.
  /// </summary>
  [SkipRename]
  Vector3 startPosition;

  // Public / Protected:
  protected Rigidbody rigidbody;
  /// <summary>
  /// Waypoints resolved from path by Battlefield.GetPath. Resetting path to an empty name leaves
  /// the previous list in place.
  /// </summary>
  [SkipRename]
  protected List<Vector3> currentPath;
  [SkipRename]
  protected bool alive = true;
  /// <summary>
  /// Records the transform position at the moment Start runs.
  /// </summary>
  protected Vector3 birthPosition;

  /// <summary>
  /// Becomes true in Start. Before that, ResetPath and IncreaseCrewTo do not send network reports,
  /// so the setup calls LoadVehicle makes before Start are not re-broadcast.
  /// </summary>
  bool started;

  // Identity
  [SkipRename]
  VehicleTargeting targeting;

  [SkipRename]
  public int followingVehicleId;

  // vehicle states
  public const int STATE_WAIT = 0;
  public const int STATE_PATH = 1;
  public const int STATE_PATH_HALT = 2;
  public const int STATE_FORTIFY = 3;
  public const int STATE_DEAD = 4;

  // network order types
  const int ORDERS_PATH = 1;
  /// <summary>
  /// Order type codes go in key 0 of every message. RemoteMessage handles ORDERS_STATE and any
  /// unknown code in its final branch, as a state order.
  /// </summary>
  const int ORDERS_STATE = 2;
  const int ORDERS_POSITION = 3;
  const int ORDERS_FLYTARGET = 4;
  const int ORDERS_FORTIFY_POSITION = 5;
  const int ORDERS_CREW_SIZE = 6;
  const int ORDERS_GROUNDTARGET = 7;

  /// <summary>
  /// Fired only from the local Dead, not from RemoteDead.
  /// </summary>
  [System.Serializable]
  public class VehicleWasDestroyed : UnityEngine.Events.UnityEvent<Vehicle> {}
  [SkipRename]
  public VehicleWasDestroyed OnVehicleWasDestroyed = new VehicleWasDestroyed();

  [System.Serializable]
  public class PointWasReached : UnityEngine.Events.UnityEvent<Vehicle, Vector3> {}
  [SkipRename]
  public PointWasReached OnPointWasReached = new PointWasReached();

  /// <summary>
  /// ResetPath fires this on every call, even when the path name has not changed.
  /// </summary>
  [SkipRename]
  public BattlefieldNotificationCenter.VehicleEvent PathWasChanged = 
      new BattlefieldNotificationCenter.VehicleEvent();
  /// <summary>
  /// SetTeam fires this only when the team value actually changes.
  /// </summary>
  [SkipRename]
  public BattlefieldNotificationCenter.VehicleEvent TeamWasChanged =
      new BattlefieldNotificationCenter.VehicleEvent();

  /// <summary>
  /// Vector3.zero means no fortify position. Dead, snapshots, DistanceToFortifyPosition and
  /// LoadVehicle all test for it.
  /// </summary>
  protected Vector3 fortifyPosition = Vector3.zero;
  /// <summary>
  /// Each ArmorValue is compared with the ammo caliber in GetPenetrationCoefByCaliber. An armor
  /// profile found for the prefab replaces all four faces.
  /// </summary>
  [Header("Броня лицо")]
  [SkipRename]
  public ArmorValue armorFront;
  [Header("Броня бочок")]
  [SkipRename]
  public ArmorValue armorSide;
  [Header("Броня сзади")]
  [SkipRename]
  public ArmorValue armorBack;
  [Header("Броня крыша")]
  [SkipRename]
  public ArmorValue armorTop;

  protected Vehicle() {
  }

  /// <summary>
  /// Storing the name first is required, because ApplyArmorProfile looks the profile up by
  /// prefabName.
  /// </summary>
  public void SetPrefab(string pref) {
    prefabName = pref;
    ApplyArmorProfile();
  }

  /// <summary>
  /// Does nothing for an empty name or an unknown profile, so the inspector's hitpoints and armor
  /// stay in effect.
  /// </summary>
  void ApplyArmorProfile() {
    if (prefabName == string.Empty) {
      return;
    }
    GameData.ArmorUnitProfile profile = GameData.FindArmorProfile(prefabName);
    if (profile == null) {
      return;
    }
    hitpoints = (int)profile.health;
    armorFront = profile.armorFront;
    armorSide = profile.armorSide;
    armorBack = profile.armorBack;
    armorTop = profile.armorTop;
  }

  // How vehicle know with which player is he interact
  public void SetId(int tid) {
    id = tid;
  }

  public void ReportToSoldierPosition(SoldierPosition reportSp) {
    reportTo = reportSp;
  }
  public void ReportToLandingZone(LandingZone rtcz) {
    reportLz = rtcz;
  }

  // How we know enemies we are shooting at
  public void SetTeam(int t) {
    // Only a real change assigns the team and fires TeamWasChanged, so repeated network team keys
    // raise no events.
    if (team != t) {
      team = t;
      TeamWasChanged.Invoke(this);
    }
  }

  public void SetConvoyFollow (int vehicleToFollow) {
    followingVehicleId = vehicleToFollow;
  }

  /// <summary>
  /// The position is always stored. It is claimed with Battlefield only when it is non-zero and
  /// Battlefield knows it as a fortify position; other values are kept locally without a claim.
  /// </summary>
  public void SetFortifyPosition(Vector3 pos) {
    fortifyPosition = pos;
    if (fortifyPosition != Vector3.zero && Battlefield.IfFortifyPositionExist(fortifyPosition)) {
      Battlefield.TakeVehicleFortifyPosition(this, pos, team);
    }
  }

  public void SetStartPosition(Vector3 pos) {
    startPosition = pos;
  }


  /// <summary>
  /// The order matters. Components are fetched before Report and PostStart, which may rely on them.
  /// Report then tells owners and the network the initial state, and RegularUpdate starts 0.5 s
  /// later, repeating every 1.5 s.
  /// </summary>
  void Start() {
    started = true;
    birthPosition = transform.position;
    // A start position set earlier, such as by LoadVehicle's SetStartPosition, is kept; only an
    // unset zero value is replaced.
    if (startPosition == Vector3.zero) {
      startPosition = transform.position;
    }
    targeting = GetComponent<VehicleTargeting>();
    rigidbody = GetComponent<Rigidbody>();
    if (crewInside > 0 && team != 0) {
      Singleton<MatchLogic>.Instance.SkyScanner.VehicleChanged(transform, team);
    }
    Report();
    PostStart();
    BattlefieldNotificationCenter.Instance.VehicleWasAdded.Invoke(this);
    InvokeRepeating("RegularUpdate", 0.5f, 1.5f);
  }

  void Update() {
    // Each frame, fires VehiclePaintExpired whenever the inherited IsPaintDriedUp returns true.
    if (IsPaintDriedUp()) {
      BattlefieldNotificationCenter.Instance.VehiclePaintExpired.Invoke(this);
    }
    // A cleanupTime of zero means no cleanup is scheduled; CleanupAfter sets a real deadline.
    if (cleanupTime != 0 && Time.time > cleanupTime) {
      Battlefield.RemoveVehicleSilently(id);
    }
  }

  protected virtual void PostStart() {
  }

  /// <summary>
  /// Pauses and resumes path travel as reachability changes. A vehicle in PATH whose destination
  /// becomes unreachable is halted, and on a later tick it is set back to PATH once reachable
  /// again. The leading client also broadcasts its position on each tick unless the vehicle is
  /// waiting.
  /// </summary>
  protected virtual void RegularUpdate() {
    if (state == STATE_DEAD) {
      return;
    }
    if (state == STATE_PATH) {
      if (Battlefield.IsDestinationReachableForVehicle(path, team) == false) {
        Halt();
      }
    } else if (state == STATE_PATH_HALT) {
      if (Battlefield.IsDestinationReachableForVehicle(path, team)) {
        Path();
      }
    }
    if (IsLeading()) {
      if (state != STATE_WAIT) {
        ReportPosition();
      }
    }
  }

  /// <summary>
  /// Entry point for snapshot and network states. An unrecognised value falls through to Wait.
  /// fromNetwork only changes how STATE_FORTIFY is applied.
  /// </summary>
  public void SetState(int st, bool fromNetwork = false) {
    if (state == STATE_DEAD) {
      return;
    }
    if (st == STATE_PATH) {
      Path();
    } else if (st == STATE_PATH_HALT) {
      Halt();
    } else if (st == STATE_FORTIFY) {
      Fortify(fromNetwork);
    } else if (st == STATE_DEAD) {
      // A death arriving as a state goes to RemoteDead, which does not report a local kill to
      // Battlefield.
      RemoteDead();
    } else {
      Wait();
    }
  }

  public void Wait() {
    ChangeState(STATE_WAIT);
  }

  public void Path() {
    ChangeState(STATE_PATH);
  }

  public void Halt() {
    ChangeState(STATE_PATH_HALT);
  }

  public void Continue() {
    // Resumes the path when one is set, otherwise the vehicle waits.
    if (path != string.Empty) {
      ChangeState(STATE_PATH);
    } else {
      ChangeState(STATE_WAIT);
    }
  }

  /// <summary>
  /// Uses the current position as the fortify position without searching for one or claiming it
  /// with Battlefield.
  /// </summary>
  public void FieldFortify() {
    fortifyPosition = transform.position;
    ChangeState(STATE_FORTIFY);
  }

  /// <summary>
  /// The leading client searches for a position only if none is set. A network-driven fortify
  /// assigns state directly, skipping ChangeState's notification and Report, so it is not echoed.
  /// Either way the components receive "VehicleFortify".
  /// </summary>
  public void Fortify(bool fromNetwork = false) {
    if (IsLeading() && fortifyPosition == Vector3.zero) {
      FindFortifyPosition();
    }
    if (!fromNetwork) {
      ChangeState(STATE_FORTIFY);
    } else {
      state = STATE_FORTIFY;
    }
    SendMessage("VehicleFortify", SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// Every local state change passes through here. Listeners are notified and Report runs, which on
  /// the leading client sends the new state to others.
  /// </summary>
  protected void ChangeState(int st) {
    if (state != STATE_DEAD) {
      state = st;
      BattlefieldNotificationCenter.Instance.VehicleStateChanged.Invoke(this);
      Report();
    }
  }

  public virtual bool IsOnPath() {
    return state == STATE_PATH || state == STATE_PATH_HALT;
  }

  protected void FinalStop() {
    BattlefieldNotificationCenter.Instance.VehicleFinalStop.Invoke(this);
  }

  // New Abstract Orders:
  protected abstract ExitGames.Client.Photon.Hashtable ProvidePositionReport();
  protected abstract void RemotePositionOrders(ExitGames.Client.Photon.Hashtable data);

  /// <summary>
  /// Searches within a 50-unit radius and gets zero when nothing is found. Only a found position is
  /// sent to other clients.
  /// </summary>
  protected virtual void FindFortifyPosition() {
    fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, transform.position, 50.0f, team, false);
    if (fortifyPosition != Vector3.zero) {
      ReportFortifyPosition();
    }
  }

  /// <summary>
  /// RemoteMessage also calls this. The IsLeading check keeps non-leading clients from echoing the
  /// change back.
  /// </summary>
  public void ResetPath(string p, int step) {
    path = p;
    pathStep = step;
    if (path != string.Empty) {
      currentPath = Battlefield.GetPath(path);
    }
    if (started && IsLeading()) {
      ReportPathChange();
    }
    PathWasChanged.Invoke(this);
  }

  /// <summary>
  /// Sets an absolute count and can lower it as well. For example, IncreaseCrewTo(1) on a vehicle
  /// with 3 crew leaves it with 1.
  /// </summary>
  public void IncreaseCrewTo(int to) {
    crewInside = to;
    if (crewInside > 0 && team != 0) {
      Singleton<MatchLogic>.Instance.SkyScanner.VehicleChanged(transform, team);
    }
    if (started && IsLeading()) {
      ReportIncreaseCrew();
    }
    PostIncreaseCrew();
  }
  /// <summary>
  /// Relative form: with crewInside 2, IncreaseCrew(1) sets 3, and a negative amount lowers the
  /// count.
  /// </summary>
  public void IncreaseCrew(int amount) {
    IncreaseCrewTo(crewInside + amount);
  }

  protected virtual void PostIncreaseCrew() {
  }

  // Evaluation of state changes
  private void Report() {
    // Local owners are always told; the network state order goes out only from the leading client.
    if (reportTo != null) {
      reportTo.SendMessage("VehicleReport", this, SendMessageOptions.DontRequireReceiver);
    }
    if (reportLz != null) {
      reportLz.SendMessage("VehicleReport", this, SendMessageOptions.DontRequireReceiver);
    }
    if (IsLeading()) {
      ReportState();
    }
  }
  
  private void ReportDead () {
    if (reportTo != null) {
      reportTo.SendMessage("VehicleDead", this, SendMessageOptions.DontRequireReceiver);
    }
    if (reportLz != null) {
      reportLz.SendMessage("VehicleDead", this, SendMessageOptions.DontRequireReceiver);
    }
  }

  /// <summary>
  /// Receiver for "VehicleReport" messages; it forwards to PostVehicleReport, which does nothing in
  /// this class.
  /// </summary>
  public void VehicleReport(Vehicle another) {
    PostVehicleReport(another);
  }
  protected virtual void PostVehicleReport(Vehicle another) {
  }

  // Network Reporting

  protected void ReportState() {
    // Layout: key 0 is the type, key 1 the state, key 100 the team. RemoteMessage's final branch
    // reads exactly these keys.
    Hashtable orders = new Hashtable {
      {0, ORDERS_STATE},
      {1, state},
      {100, team}
    };
    SendOrders(orders);
  }
  protected void ReportPathChange() {
    Hashtable orders = new Hashtable {
      {0, ORDERS_PATH},
      {1, path},
      {2, pathStep}
    };
    SendOrders(orders);
  }
  protected void ReportFortifyPosition() {
    Hashtable orders = new Hashtable {
      {0, ORDERS_FORTIFY_POSITION},
      {1, fortifyPosition}
    };
    SendOrders(orders);
  }

  protected void ReportPosition () {
    // Subclasses build the rest of the table. It must not already hold key 0, because Add on an
    // existing key throws.
    Hashtable orders = ProvidePositionReport();
    orders.Add(0, ORDERS_POSITION);
    SendOrders(orders);
  }

  public void ReportHelicopterTarget(int actorId) {
    // The target actor goes under key 1; the receiver forwards it as "RemoteTarget".
    Hashtable orders = new Hashtable {
      {0, ORDERS_FLYTARGET},
      {1, actorId}
    };
    SendOrders(orders);
  }
  public void ReportVehicleTarget(int vehicleId) {
    // All three ground-target orders share ORDERS_GROUNDTARGET and differ only in the key used: 1
    // for a vehicle, 2 for a position, 3 for a warrior. RemoteMessage checks each key on its own.
    Hashtable orders = new Hashtable {
      {0, ORDERS_GROUNDTARGET},
      {1, vehicleId}
    };
    SendOrders(orders);
  }
  public void ReportPositionTarget(Vector3 pos) {
    Hashtable orders = new Hashtable {
      {0, ORDERS_GROUNDTARGET},
      {2, pos}
    };
    SendOrders(orders);
  }

  public void ReportWarriorTarget(int id) {
    Hashtable orders = new Hashtable {
      {0, ORDERS_GROUNDTARGET},
      {3, id}
    };
    SendOrders(orders);
  }

  public void ReportIncreaseCrew() {
    Hashtable orders = new Hashtable {
      {0, ORDERS_CREW_SIZE},
      {1, crewInside},
      {100, team}
    };
    SendOrders(orders);
  }

  protected void SendOrders(Hashtable orders) {
    // Every message is addressed by id, so the id must be set before anything is reported.
    Battlefield.SendVehicularMessage(id, orders);
  }

  // Received orders from internet:
  public void RemoteMessage (Hashtable mes) {
    // Dispatches on key 0. The unboxing casts throw if a required key is missing or holds another
    // type.
    int type = (int)mes[0];
    if (type == ORDERS_POSITION) {
      RemotePositionOrders(mes);
    } else if (type == ORDERS_FLYTARGET) {
      int tid = (int)mes[1];
      SendMessage("RemoteTarget", tid, SendMessageOptions.DontRequireReceiver);
    } else if (type == ORDERS_PATH) {
      string p = (string)mes[1];
      int step = (int)mes[2];
      ResetPath(p, step);
    } else if (type == ORDERS_FORTIFY_POSITION) {
      Vector3 fp = (Vector3)mes[1];
      SetFortifyPosition(fp);
    } else if (type == ORDERS_CREW_SIZE) {
      // A team carried with a crew order is applied first, so the SkyScanner registration in
      // IncreaseCrewTo uses the new team.
      if (mes.ContainsKey(100)) {
        SetTeam((int)mes[100]);
      }
      int increaseCrewTo = (int)mes[1];
      IncreaseCrewTo(increaseCrewTo);
    } else if (type == ORDERS_GROUNDTARGET) {
      if (mes.ContainsKey(1)) {
        int tid = (int)mes[1];
        SendMessage("RemoteVehicleTarget", tid, SendMessageOptions.DontRequireReceiver);
      }
      if (mes.ContainsKey(2)) {
        Vector3 p = (Vector3)mes[2];
        SendMessage("RemotePositionTarget", p, SendMessageOptions.DontRequireReceiver);
      }
      if (mes.ContainsKey(3)) {
        int tid = (int)mes[3];
        SendMessage("RemoteWarriorTarget", tid, SendMessageOptions.DontRequireReceiver);
      }
    } else {
      // Handles ORDERS_STATE and any unrecognised type, so key 1 must hold an int state.
      if (mes.ContainsKey(100)) {
        SetTeam((int)mes[100]);
      }
      int remoteState = (int)mes[1];
      // Path, halt and wait changes still go through ChangeState and Report here; only fortify is
      // applied silently.
      SetState(remoteState, true);
    }
  }

  protected virtual void NewAirTarget(int id) {
    targeting.RemoteTarget(id);
  }

  /// <summary>
  /// Returning null leaves key 13 out of the snapshot.
  /// </summary>
  protected virtual Hashtable ProvideAdditionalNetworkData() {
    return null;
  }

  public virtual void ReceiveAdditionalNetworkData(Hashtable ad) {
  }

  // Living
  public void Clear() {
    Destroy(gameObject);
  }
  public int TeamRelation() {
    return team;
  }
  public int EnemyTeam () {
    // Any team other than 1 maps to 1; for example, team 0 gives 1.
    return team == 1 ? 2 : 1;
  }

  public bool IsFortified() {
    return state == STATE_FORTIFY;
  }
  public virtual bool IsFortifiedAndStoped() {
    return state == STATE_FORTIFY;
  }
  public virtual Vector3 GetFortifyPosition() {
    return fortifyPosition;
  }
  /// <summary>
  /// Distance in the horizontal plane only, ignoring height. It returns 100000 when no position is
  /// set. Example: fortify at (10,5,0) and vehicle at (13,0,4) give 5.
  /// </summary>
  public virtual float DistanceToFortifyPosition() {
    if (fortifyPosition == Vector3.zero) {
      return 100000.0f;
    }
    float dist = Vector2.Distance(new Vector2(fortifyPosition.x, fortifyPosition.z), new Vector2(transform.position.x, transform.position.z));
    return dist;
  }


  /// <summary>
  /// Local-space center, computed on first use. A zero value means not yet computed, so a true zero
  /// center would be recomputed on every call.
  /// </summary>
  private Vector3 relativeCenter = Vector3.zero;

  // From PossibleTarget
  public override int GetTeam () {
    return team;
  }
  public override Vector3 GetCenterPosition () {
    if (relativeCenter == Vector3.zero) {
      relativeCenter = FindRelativeCenterOfBounds();
    }
    return transform.TransformPoint(relativeCenter);
  }
  public override Vector3 GetCurrentPosition () {
    return transform.position;
  }
  public override bool IsDead () {
    return state == STATE_DEAD;
  }
  public override int GetTargetType () {
    return 1;
  }
  public override int GetTargetId () {
    return id;
  }
  /// <summary>
  /// The requested duration is ignored; the paint always lasts VEHICLE_PAINTED_SECONDS (60).
  /// </summary>
  public override void PaintForNext(float seconds, int paintedBy = -1, bool save = false) {
    base.PaintForNext(VEHICLE_PAINTED_SECONDS, paintedBy, save);
    BattlefieldNotificationCenter.Instance.VehicleWasPainted.Invoke(this);
  }

  // Specific vehicle type
  const int VEHICLE_PAINTED_SECONDS = 60;
  /// <summary>
  /// Looked up lazily by AcknowledgeCarrier or TryGetCarrier, or set by LoadVehicle. Until then
  /// ProductionReport leaves key 14 out.
  /// </summary>
  VehicleCarrier Carrier = null;

  public void AcknowledgeCarrier() {
    Carrier = GetComponent<VehicleCarrier>();
  }
  public VehicleCarrier TryGetCarrier() {
    if (Carrier == null) {
      AcknowledgeCarrier();
    }
    return Carrier;
  }

  // New Informational method:
  public Vector3 GetStartPosition() {
    return startPosition;
  }
  public Vector3 GetPosition() {
    return this.transform.position;
  }

  public Hashtable ProductionReport() {
    // LoadVehicle reads keys 0-4, 6, 7, 8 and 12 without checks, so they must always be written.
    // Keys 5, 9, 10, 11, 13 and 14 are optional.
    Hashtable report = new Hashtable {
      {0, id},
      {1, prefabName},
      {2, transform.position},
      {3, transform.rotation},
      {4, state}
    };

    if (reportTo != null) {
      // LoadVehicle casts this value to Vector3 and resolves it with
      // Battlefield.GetSoldierPosition.
      report.Add(5, reportTo.ID());
    }

    report.Add(6, path);
    report.Add(7, pathStep);
    report.Add(8, team);

    if (reportLz != null) {
      report.Add(9, reportLz.GetName());
    }

    if (fortifyPosition != Vector3.zero) {
      report.Add(10, fortifyPosition);
    }

    if (startPosition != Vector3.zero) {
      report.Add(11, startPosition);
    }

    // Optional data:
    report.Add(12, crewInside);

    Hashtable extraNetworkData = ProvideAdditionalNetworkData();
    if (extraNetworkData != null) {
      report.Add(13, extraNetworkData);
    }
    if (Carrier != null) {
      report.Add(14, Carrier.GetDeploymentAmount());
    }
    return report;
  }

  /// <summary>
  /// Averages collider centers in local space, so the cached value follows the vehicle as it moves.
  /// Example: centers at local (0,1,1) and (0,1,-1) give (0,1,0). With no usable colliders it falls
  /// back to (0,1.1,0).
  /// </summary>
  Vector3 FindRelativeCenterOfBounds () {
    List<Vector3> allcenters = new List<Vector3>();
    GetAllColliderCentersRecursively(transform, allcenters);
    if (allcenters.Count > 0) {
      Vector3 center = Vector3.zero;
      foreach (Vector3 c in allcenters ) {
        center += transform.InverseTransformPoint(c);
      }
      center = center / allcenters.Count;
      return center;

    } else {
      return new Vector3(0, 1.1f, 0);
    }
  }

  /// <summary>
  /// An inactive child is skipped together with its whole subtree, because the continue comes
  /// before the recursion. Only solid box, sphere and capsule colliders count, and each center is
  /// raised by a tenth of its bounds height; for example, a height of 2 adds 0.2.
  /// </summary>
  void GetAllColliderCentersRecursively (Transform inTransform, List<Vector3> centerList) {
    foreach (Transform child in inTransform) {
      if (!child.gameObject.activeSelf) {
        continue;
      }
      Collider collider = child.GetComponent<Collider>();
      if (collider != null) {
        if (collider.isTrigger == false) {
          if (collider is BoxCollider || collider is SphereCollider || collider is CapsuleCollider) {
            centerList.Add(collider.bounds.center + new Vector3(0, 0.1f * collider.bounds.size.y, 0));
          }
        }
      }
      GetAllColliderCentersRecursively(child, centerList);
    }
  }

  /// <summary>
  /// Non-fatal collisions deal the weapon-table damage for the other object's name, with no armor
  /// scaling and no offender.
  /// </summary>
  void OnCollisionEnter(Collision collision) {
    if (state == STATE_DEAD) {
      return;
    }
    if (fatalLayers.Contains(collision.gameObject.layer)) {
      if (GameSettings.DebugModeBool) {
        Debug.Log("Vehicle " + id + " by colliding with fatal " + collision.gameObject.name + " layer " + collision.gameObject.layer);
      }
      Dead();
      return;
    }
    float damage = GetDamage(collision.gameObject.name);
    if (damage > 0.0f) {
      ReceiveDamage(damage);
    }
  }
  /// <summary>
  /// The particle object's position stands for the shot's origin when picking the armor face.
  /// Damage is scaled by the penetration coefficient and credited to the registered gun owner.
  /// </summary>
  void OnParticleCollision(UnityEngine.GameObject other) {
    if (state == STATE_DEAD) {
      return;
    }
    float damage = GetDamage(other.name);
    if (damage == 0.0f) {
      return;
    }
    float ammoCaliber = GetCaliber(other.name);

    float topAngle = GetTopAngleTo(other.transform.position);
    float relativeAngle = GetRelativeAngleTo(other.transform.position);

    float penetrationCoef = GetDirectHitPenetrationCoef(topAngle, relativeAngle, ammoCaliber);
    if (penetrationCoef > 0) {
      int attackerId = WeaponRegistry.GetGunOwnerId(other.gameObject.GetInstanceID());
      // The HUD hit marker is shown only for shots fired by the local player.
      if (attackerId == PhotonStarter.Ref.LocalPlayerId()) {
        IngameHUD.Ref.HitConfirmed(false);
      }
      float calculatedDamage = penetrationCoef * damage;
      ReceiveDamage(calculatedDamage, attackerId, null, WeaponRegistry.IsDoorGunner(other.gameObject.GetInstanceID()));
    }
  }

  /// <summary>
  /// The coefficient comes from GetExplosionPenetrationCoef and multiplies the explosion's full
  /// damage.
  /// </summary>
  public void MissileBlastDamage (ExplosionData data) {
    if (state == STATE_DEAD) {
      return;
    }
    float fullDamage = data.Damage;
    float penetration = 1.0f;
    penetration = GetExplosionPenetrationCoef(data);

    float calculatedDamage = penetration * fullDamage;

    // A direct explosive round with penetration below 50 against front armor of 12.7 or more deals
    // at most 6.25 damage.
    if (data != null && data.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit && data.ArmorPenetration < 50 && armorFront.full >= 12.7f) {
      calculatedDamage = Mathf.Clamp(calculatedDamage, 0, 6.25f);
    }

    if (calculatedDamage > 0.0f) {
      int attakerId = data.OwnerID;
      if (attakerId == PhotonStarter.Ref.LocalPlayerId()) {
        IngameHUD.Ref.HitConfirmed(false);
      }
      ReceiveDamage(calculatedDamage, attakerId, data);
    }
  }

  /// <summary>
  /// Schedules a kill 1-7 s later. By then the vehicle may already be dead, which the coroutine
  /// checks again.
  /// </summary>
  public void CommitDieDamage() {
    if (state != STATE_DEAD) {
      StartCoroutine(CommitDieAfter(Random.Range(1.0f, 7.0f)));
    }
  }
  IEnumerator CommitDieAfter(float seconds) {
    yield return new WaitForSeconds(seconds);
    if (state != STATE_DEAD) {
      // Adding a full hitpoints of damage always reaches the death threshold, unless the vehicle
      // is invulnerable at that moment.
      ReceiveDamage(hitpoints);
    }
  }


  /// <summary>
  /// Compared with Time.time, so this is an absolute game time, not a duration.
  /// </summary>
  float invulnerabilityTill = 0.0f;

  // Damage Received
  int hitCount = 0;
  /// <summary>
  /// cleanupTime is zero until CleanupAfter sets an absolute Time.time deadline.
  /// </summary>
  float cleanupTime = 0;

  public void SetInvulnerabilityTill (float till) {
    invulnerabilityTill = till;
  }

  /// <summary>
  /// The suppression value percs reaches 100 when the damage is 40% of hitpoints. Example: with 100
  /// hitpoints, 10 damage gives min(10,40)/40*100 = 25. The death check runs even when
  /// invulnerability blocked the new damage.
  /// </summary>
  void ReceiveDamage(float damage, int offender = 0, ExplosionData explosionData = null, bool byDoorgunner = false) {
    float damageBeforeEffective = this.hitpoints - this.hits;
    float hitsLeft = damageBeforeEffective - (damageBeforeEffective - damage);
    float percs = 100 * Mathf.Min(100 * damage / this.hitpoints, 40) / 40;

    float fullHits = hits + damage;
    hitCount++;
    if (Time.time > invulnerabilityTill) {
      hits = fullHits;
    }
    if (hits >= hitpoints) {
      if (explosionData != null && explosionData.Source == ExplosionData.ExplosionSource.ATGM && offender == Battlefield.ActorId()) {
        CombatLog.AddEvent(new CombatLog.ATGMGroundKill(hitpoints, damage, team));
      }

      // Defaults are -1 and no death data. A ground-fired rocket gives 2 and a ground-fired mortar
      // gives 3 plus supplier data; door-gunner kills carry the offender instead.
      int customisedKillatype = -1;
      DeathData customDeathData = null;
      if (explosionData != null && explosionData.ShotFromGround) {
        if (explosionData.Source == ExplosionData.ExplosionSource.Rocket) {
          customisedKillatype = 2;
        } else if (explosionData.Source == ExplosionData.ExplosionSource.Mortar) {
          customisedKillatype = 3;
          customDeathData = new DeathData {
            ShotFromMortar = true,
            SupplierId = explosionData.SupplierID
          };
        }
      } else if (explosionData != null && explosionData.IsDoorGunner) {
        customDeathData = new DeathData {
          OffenderId = offender,
          ShotByDoorgunner = explosionData.IsDoorGunner
        };
      } else if (byDoorgunner) {
        customDeathData = new DeathData {
          OffenderId = offender,
          ShotByDoorgunner = byDoorgunner
        };
      }
      Dead(offender, customisedKillatype, customDeathData);
    } else {
      DamageReceived();
      BroadcastMessage("SuppressionEvent", percs, SendMessageOptions.DontRequireReceiver);
    }
  }

  float GetDamage (string namefrom) {
    return WeaponDamage.GetDamage(namefrom);
  }

  float GetCaliber(string namefrom) {
    return WeaponDamage.GetCaliber(namefrom);
  }

  /// <summary>
  /// Angle between the vehicle's up axis and the direction to the source: 0 is straight above and
  /// 90 is level.
  /// </summary>
  float GetTopAngleTo(Vector3 position) {
    Vector3 sourceRelativePosition = transform.InverseTransformDirection(position - transform.position);
    float topAngle = Vector3.Angle(Vector3.up, sourceRelativePosition);
    return topAngle;
  }

  /// <summary>
  /// Signed angle from forward, from -180 to 180, negative when the source is on the left. Example:
  /// a source straight to the left gives 90 from forward and 180 from right, so -90.
  /// </summary>
  float GetRelativeAngleTo(Vector3 position) {
    Vector3 sourceRelativePosition = this.transform.InverseTransformDirection(position - transform.position);
    float angleFront = Vector3.Angle(Vector3.forward, sourceRelativePosition);
    float angleLeft = Vector3.Angle(Vector3.right, sourceRelativePosition);
    angleFront *= angleLeft > 90 ? -1.0f : 1.0f;
    return angleFront;
  }

  /// <summary>
  /// Direct hits use the caliber rules. Splash with penetration of 30 or less harms only if the
  /// facing armor's none is below 20. Stronger ATGM splash always counts in full; other splash
  /// scales to 1, 0.85 or 0.55 as the facing none value is below 10, below 20, or higher.
  /// </summary>
  float GetExplosionPenetrationCoef(ExplosionData data) {
    float topAngle = GetTopAngleTo(data.SourcePosition);
    float relativeAngle = GetRelativeAngleTo(data.SourcePosition);
    float caliber = data.ArmorPenetration;

    if (data.DirectHit == true) {
      return GetDirectHitPenetrationCoef(topAngle, relativeAngle, caliber);
    } else {
      if (data.ArmorPenetration <= 30) {
        ArmorValue faced = GetArmorValueForDirection(topAngle, relativeAngle);
        if (faced.none < 20) {
          return GetDirectHitPenetrationCoef(topAngle, relativeAngle, caliber);
        } else {
          return 0;
        }
      } else {
        if (data.Source == ExplosionData.ExplosionSource.ATGM) {
          return 1.0f;
          // more aggressive, ATGM always explode near armor, should have 100% damage
        } else {
          ArmorValue faced = GetArmorValueForDirection(topAngle, relativeAngle);
          if (faced.none < 10) {
            return 1.0f;
          } else {

            float weirdDistance = Vector3.Distance(data.Position, transform.position);
            if (faced.none < 20) {
              return 0.85f; // 85% at armor
            } else {
              return 0.55f; // 55% at no amror
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// The top armor applies within 45 degrees of vertical. Otherwise the back applies beyond 135
  /// degrees from forward, the front within 45, and the side in between on either hand.
  /// </summary>
  float GetDirectHitPenetrationCoef(float topAngle, float relativeAngle, float ammoCaliber) {
    if (topAngle < 45) {
      return GetPenetrationCoefByCaliber(armorTop, ammoCaliber);
    } else if (Mathf.Abs(relativeAngle) > 135) {
      return GetPenetrationCoefByCaliber(armorBack, ammoCaliber);
    } else if (Mathf.Abs(relativeAngle) < 45) {
      return GetPenetrationCoefByCaliber(armorFront, ammoCaliber);
    } else if (relativeAngle > 0) {
      return GetPenetrationCoefByCaliber(armorSide, ammoCaliber);
    } else {
      return GetPenetrationCoefByCaliber(armorSide, ammoCaliber);
    }
  }

  ArmorValue GetArmorValueForDirection(float topAngle, float relativeAngle) {
    if (topAngle < 45) {
      return armorTop;
    } else if (Mathf.Abs(relativeAngle) > 135) {
      return armorBack;
    } else if (Mathf.Abs(relativeAngle) < 45) {
      return armorFront;
    } else if (relativeAngle > 0) {
      return armorSide;
    } else {
      return armorSide;
    }
  }

  /// <summary>
  /// Example with full 20 and none 40: caliber 12.7 gives 0, 30 gives 0.5 and 50 gives 1.
  /// </summary>
  float GetPenetrationCoefByCaliber(ArmorValue armor, float caliber) {
    if (armor.full >= caliber) {
      return 0;
    } else {
      if (armor.none >= caliber) {
        return 0.5f;
      } else {
        return 1.0f;
      }
    }
  }

  /// <summary>
  /// Local death. The state is set first, so re-entry and further damage are ignored. Battlefield
  /// is told of the kill and offender, the fortify slot is freed, physics stops, events fire, and
  /// PostDead runs.
  /// </summary>
  void Dead (int offenderId = 0, int killByDeployedUnit = -1, DeathData deathData = null) {
    if (state != STATE_DEAD) {
      state = STATE_DEAD;
      gameObject.BroadcastMessage("VehicleDead", SendMessageOptions.DontRequireReceiver);
      Singleton<MatchLogic>.Instance.SkyScanner.Remove(transform);
      StartCoroutine(WaitThenDead());
      Battlefield.LocalVehicleDead(id, offenderId, killByDeployedUnit, deathData);
      if (fortifyPosition != Vector3.zero) {
        Battlefield.FreeVehicleFortifyPosition(fortifyPosition, team);
      }
      GetComponent<Rigidbody>().isKinematic = true;
      OnVehicleWasDestroyed.Invoke(this);
      BattlefieldNotificationCenter.Instance.VehicleWasDeleted.Invoke(this);
      ReportDead();
      PostDead();
    }
  }

  /// <summary>
  /// Death replayed from the network. It skips the kill report to Battlefield and the destruction
  /// events, and its BroadcastMessage requires a receiver.
  /// </summary>
  public void RemoteDead() {
    if (state != STATE_DEAD) {
      state = STATE_DEAD;
      gameObject.BroadcastMessage("VehicleDead");
      Singleton<MatchLogic>.Instance.SkyScanner.Remove(transform);
      StartCoroutine(WaitThenDead());
      if (fortifyPosition != Vector3.zero) {
        Battlefield.FreeVehicleFortifyPosition(fortifyPosition, team);
      }
      GetComponent<Rigidbody>().isKinematic = true;
      ReportDead();
      PostDead();
    }
  }

  /// <summary>
  /// The deadline is absolute; Update removes the vehicle through Battlefield once Time.time passes
  /// it.
  /// </summary>
  public void CleanupAfter (float cleanupTimeout) {
    cleanupTime = Time.time + cleanupTimeout;
  }

  public bool IsCleaningUp() {
    return cleanupTime != 0;
  }

  IEnumerator WaitThenDead () {
    // Waits one frame before swapping the alive and dead models.
    yield return null;
    aliveRoot.SetActive(false);
    deadRoot.SetActive(true);
  }

  /// <summary>
  /// By default the object is destroyed 50 s after death; an override replaces this.
  /// </summary>
  protected virtual void PostDead () {
    Destroy(gameObject, 50);
  }

  protected virtual void DamageReceived () {
  }

  static Dictionary<string, GameObject> cachedVehiclePrefabs = new Dictionary<string, GameObject>();

  /// <summary>
  /// Inserts the prefab or overwrites an existing entry with the same name.
  /// </summary>
  public static void CachePrefab (string name, GameObject prefab) {
    if (cachedVehiclePrefabs.ContainsKey(name)) {
      cachedVehiclePrefabs[name] = prefab;
    } else {
      cachedVehiclePrefabs.Add(name, prefab);
    }
  }

  /// <summary>
  /// An exact name match wins over a prefix match; among prefix matches the first in the list is
  /// used. If neither matches or there is no MapDescriptor, it logs an error and returns null.
  /// </summary>
  public static GameObject GetPrefab (string name) {
    if (MapDescriptor.Ref != null) {
      foreach (GameObject go in MapDescriptor.Ref.vehiclePrefabs) {
        if (go.name == name) {
          return go;
        }
      }
      foreach (GameObject go in MapDescriptor.Ref.vehiclePrefabs) {
        if (go.name.StartsWith(name)) {
          return go;
        }
      }

    }
    Debug.LogError("Vehicle.GetPrefab couldnt find prefab " + name + " in MapDescriptor vehiclePrefabs!");
    return null;
  }

  /// <summary>
  /// Creates the vehicle under VehiclesRoot and applies its armor profile. Id, team and orders are
  /// left for the caller to set.
  /// </summary>
  public static Vehicle LoadVehicle (Vector3 pos, Quaternion quat, string prefabName) {
    GameObject subject = GameObject.Instantiate(GetPrefab(prefabName), pos, quat);
    subject.transform.parent = Helper.VehiclesRoot;
    subject.transform.rotation.SetLookRotation(subject.transform.forward, Vector3.up);
    Vehicle vehicle = subject.GetComponent<Vehicle>();
    vehicle.SetPrefab(prefabName);
    return vehicle;
  }

  /// <summary>
  /// Rebuilds a vehicle from a ProductionReport table. The setup order matters: id first so reports
  /// are addressed; path and team before state; crew last, so the SkyScanner registration sees the
  /// final team.
  /// </summary>
  public static Vehicle LoadVehicle(Hashtable fulldata) {
    int id = (int)fulldata[0];
    string prefabName = (string)fulldata[1];
    Vector3 position = (Vector3)fulldata[2];
    Quaternion rotation = (Quaternion)fulldata[3];

    int state = (int)fulldata[4];
    SoldierPosition reportSp = null;
    if (fulldata.ContainsKey(5)) {
      reportSp = Battlefield.GetSoldierPosition((Vector3)fulldata[5]);
    }

    LandingZone reportLz = null;
    if (fulldata.ContainsKey(9)) {
      reportLz = Battlefield.GetLandingZone((string)fulldata[9]);
    }

    string path = (string)fulldata[6];
    int pathStep = (int)fulldata[7];
    int team = (int)fulldata[8];

    // Drop paths are rebuilt on this client from the nearest carrier's geometry and registered
    // before ResetPath looks the name up.
    if (path.StartsWith("lp_")) {
      VehicleCarrier gadrop = Battlefield.FindClosestCarrier(position);
      List<Vector3> positions = gadrop.GetDropPath(position, rotation * Vector3.forward);
      Battlefield.TryAddTemporaryPath(path, positions);
    }

    Vector3 fortifyPos = Vector3.zero;
    if (fulldata.ContainsKey(10)) {
      fortifyPos = (Vector3)fulldata[10];
    }

    Vector3 startingPosition = Vector3.zero;
    if (fulldata.ContainsKey(11)) {
      startingPosition = (Vector3)fulldata[11];
    } else {
      startingPosition = position;
    }
    int crewInside = (int)fulldata[12];

    Hashtable extraNetworkData = null;
    if (fulldata.ContainsKey(13)) {
      extraNetworkData = (Hashtable)fulldata[13];
    }

    GameObject loadedPrefab = GetPrefab(prefabName);
    GameObject subject = loadedPrefab.Spawn(Helper.VehiclesRoot, position, rotation);
    subject.transform.rotation.SetLookRotation(subject.transform.forward, Vector3.up);
    Vehicle vehicle = subject.GetComponent<Vehicle>();
    vehicle.SetId(id);
    vehicle.SetPrefab(prefabName);
    vehicle.ResetPath(path, pathStep);
    vehicle.SetTeam(team);

    if (reportSp != null) {
      vehicle.ReportToSoldierPosition(reportSp);
    }
    if (reportLz != null) {
      vehicle.ReportToLandingZone(reportLz);
    }
    if (fortifyPos != Vector3.zero) {
      vehicle.SetFortifyPosition(fortifyPos);
    }
    if (startingPosition != Vector3.zero) {
      vehicle.SetStartPosition(startingPosition);
    }
    if (extraNetworkData != null) {
      vehicle.ReceiveAdditionalNetworkData(extraNetworkData);
    }
    // Applied without fromNetwork, so a fortify state goes through ChangeState here.
    vehicle.SetState(state);
    // This replaces the crew the prefab already has with the snapshot's count.
    vehicle.IncreaseCrewTo(crewInside);
    if (fulldata.ContainsKey(14)) {
      int deploymentAmount = (int)fulldata[14];
      // Caches the carrier directly so later snapshots include its deployment amount.
      vehicle.Carrier = subject.GetComponent<VehicleCarrier>();
      vehicle.Carrier.NetworkDeployedAmount(deploymentAmount);
    }
    return vehicle;
  }

  /// <summary>
  /// Key 14 is present only in snapshots of vehicles whose carrier had been looked up.
  /// </summary>
  public static bool IsCarrierData(Hashtable data) {
    return data.ContainsKey(14);
  }

  public static bool IsLeading() {
    return Battlefield.IsLeading();
  }

  /// <summary>
  /// The base two-argument form logs an error and returns -1; subclasses that track path progress
  /// override it.
  /// </summary>
  public virtual float GetProgressOnPath () {
    float progress = GetProgressOnPath(Vector3.zero, Vector3.zero);
    return progress;
  }
  public virtual float GetProgressOnPath (Vector3 startPosition, Vector3 finishPosition) {
    Debug.LogError("Vehicle.GetProgressOnPath " + this.name);
    return -1;
  }
}
