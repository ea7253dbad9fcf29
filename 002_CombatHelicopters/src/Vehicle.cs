/*
 * Base class for networked ground vehicles that keeps a small state machine (wait, path, halt,
 * fortify, dead), a crew count, a team and four armor faces, and keeps them in step across the
 * match. When Battlefield reports this side as leading, state, path, crew and fortify changes are
 * packed into integer-keyed Photon hashtables, with the order kind under key 0, and sent through
 * Battlefield.SendVehicularMessage; on other peers RemoteMessage unpacks them into the same
 * setters. Damage comes from collisions, particle hits and explosions. It is scaled by a
 * penetration coefficient chosen from the hit direction and the matching armor face, and it adds
 * up in hits until it reaches hitpoints, which calls Dead. ProductionReport and
 * LoadVehicle(Hashtable) write and read the same full snapshot layout. Subclasses supply position
 * sync and hook into the Post* callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using Beebyte.Obfuscator;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[SkipRename]
public abstract class Vehicle : PossibleTarget
{
	/// <summary>
	/// Raised with the dying vehicle through OnVehicleWasDestroyed, which only the local Dead path
	/// invokes.
	/// </summary>
	[Serializable]
	public class VehicleWasDestroyed : UnityEvent<Vehicle>
	{
	}

	[Serializable]
	public class PointWasReached : UnityEvent<Vehicle, Vector3>
	{
	}

	public bool debugLogThisVehicle;

	[SkipRename]
	[Header("������������ ������")]
	public int crewMax = 3;

	[SkipRename]
	[Header("������ ������")]
	public int crewInside;

	[SkipRename]
	[Header("���������")]
	public int hitpoints = 100;

	[SkipRename]
	[Header("����� ��� ������������ � �������� ������� ��������")]
	public LayerMask fatalLayers;

	[SkipRename]
	[Header("������ ����")]
	public GameObject aliveRoot;

	[SkipRename]
	[Header("������ ����")]
	public GameObject deadRoot;

	[SkipRename]
	[Header("��������� ��������")]
	[Header("���� �� �������� ������ ��� �������")]
	[Space(15f)]
	public string path = "";

	[SkipRename]
	public int pathStep;

	[SkipRename]
	[Header("����� �������")]
	public int id;

	[SkipRename]
	public int state;

	[SkipRename]
	public int team;

	[SkipRename]
	public float hits;

	[SkipRename]
	private Vector3 startPosition;

	[SkipRename]
	protected List<Vector3> currentPath;

	[SkipRename]
	private VehicleTargeting targeting;

	[SkipRename]
	public int followingVehicleId;

	/// <summary>
	/// These codes travel as plain ints in state orders and snapshots, so every peer must use the
	/// same values.
	/// </summary>
	public const int STATE_WAIT = 0;

	public const int STATE_PATH = 1;

	public const int STATE_PATH_HALT = 2;

	public const int STATE_FORTIFY = 3;

	public const int STATE_DEAD = 4;

	[SkipRename]
	private string prefabName = "";

	/// <summary>
	/// Receives VehicleReport and VehicleDead through SendMessage; LandingZone reportLz below is
	/// told the same way.
	/// </summary>
	private SoldierPosition reportTo;

	private LandingZone reportLz;

	protected Rigidbody rigidbody;

	protected Vector3 birthPosition;

	[SkipRename]
	protected bool alive = true;

	/// <summary>
	/// A zero vector stands for no fortify position, so the code cannot tell it apart from the
	/// world origin.
	/// </summary>
	protected Vector3 fortifyPosition = Vector3.zero;

	/// <summary>
	/// Set in Start; before that, ResetPath and IncreaseCrewTo change local values without sending
	/// them over the network.
	/// </summary>
	private bool started;

	/// <summary>
	/// Order kinds stored under key 0 of each message; RemoteMessage has no case for ORDERS_STATE
	/// and handles it in its default branch.
	/// </summary>
	private const int ORDERS_PATH = 1;

	private const int ORDERS_STATE = 2;

	private const int ORDERS_POSITION = 3;

	private const int ORDERS_FLYTARGET = 4;

	private const int ORDERS_FORTIFY_POSITION = 5;

	private const int ORDERS_CREW_SIZE = 6;

	private const int ORDERS_GROUNDTARGET = 7;

	/// <summary>
	/// Paint duration that PaintForNext uses in place of the value the caller passes.
	/// </summary>
	private const int VEHICLE_PAINTED_SECONDS = 60;

	/// <summary>
	/// Found lazily through TryGetCarrier or set by LoadVehicle; ProductionReport writes the
	/// deployment amount only when it is set.
	/// </summary>
	private VehicleCarrier Carrier;

	/// <summary>
	/// Compared with Time.time; while Time.time is at or below it, hits stay unchanged.
	/// </summary>
	private float invulnerabilityTill;

	/// <summary>
	/// Counts every ReceiveDamage call, including calls made during invulnerability.
	/// </summary>
	private int hitCount;

	/// <summary>
	/// Zero means no cleanup is scheduled; CleanupAfter sets an absolute Time.time deadline.
	/// </summary>
	private float cleanupTime;

	[SkipRename]
	[Header("Armor Face")]
	public ArmorValue armorFront;

	[SkipRename]
	[Header("Armor barrel")]
	public ArmorValue armorSide;

	[SkipRename]
	[Header("Armor from behind")]
	public ArmorValue armorBack;

	[SkipRename]
	[Header("Roof armor")]
	public ArmorValue armorTop;

	/// <summary>
	/// Invoked only by Dead, not by RemoteDead, so listeners hear only about deaths resolved on
	/// this peer.
	/// </summary>
	[SkipRename]
	public Vehicle.VehicleWasDestroyed OnVehicleWasDestroyed = new Vehicle.VehicleWasDestroyed();

	[SkipRename]
	public Vehicle.PointWasReached OnPointWasReached = new Vehicle.PointWasReached();

	/// <summary>
	/// Cached local-space center used for aiming; zero means it has not been computed yet.
	/// </summary>
	private Vector3 relativeCenter = Vector3.zero;

	/// <summary>
	/// Static and shared by every vehicle, keyed by name; CachePrefab replaces an entry when the
	/// name is already present.
	/// </summary>
	private static Dictionary<string, GameObject> cachedVehiclePrefabs = new Dictionary<string, GameObject>();

	[SkipRename]
	public event VehicleEvent PathWasChanged;

	[SkipRename]
	public event VehicleEvent TeamWasChanged;

	/// <summary>
	/// The subclass fills this table with its position data; ReportPosition adds the order kind at
	/// key 0 afterwards, so the table must leave that key free.
	/// </summary>
	protected abstract Hashtable ProvidePositionReport();

	/// <summary>
	/// Receiving side of ProvidePositionReport, called from RemoteMessage for ORDERS_POSITION.
	/// </summary>
	protected abstract void RemotePositionOrders(Hashtable data);

	/// <summary>
	/// Applies the armor profile at once, so any hitpoints and armor set in the inspector are
	/// replaced whenever a profile exists for the name.
	/// </summary>
	public void SetPrefab(string pref)
	{
		prefabName = pref;
		ApplyArmorProfile();
	}

	private void ApplyArmorProfile()
	{
		// An empty name, or a name with no profile, leaves the current hitpoints and armor in
		// place.
		if (prefabName == "")
		{
			return;
		}
		GameData.ArmorUnitProfile armorUnitProfile = GameData.FindArmorProfile(prefabName);
		if (armorUnitProfile == null)
		{
			return;
		}
		// The health value is truncated to an int, so 150.9 becomes 150.
		hitpoints = (int)armorUnitProfile.health;
		armorFront = armorUnitProfile.armorFront;
		armorSide = armorUnitProfile.armorSide;
		armorBack = armorUnitProfile.armorBack;
		armorTop = armorUnitProfile.armorTop;
	}

	public void SetId(int tid)
	{
		id = tid;
	}

	public void ReportToSoldierPosition(SoldierPosition reportSp)
	{
		reportTo = reportSp;
	}

	public void ReportToLandingZone(LandingZone rtcz)
	{
		reportLz = rtcz;
	}

	public void SetTeam(EnhancedNationTeam newTeam)
	{
		if (team != (int)newTeam)
		{
			team = (int)newTeam;
			this.TeamWasChanged?.Invoke(this);
		}
	}

	public void SetConvoyFollow(int vehicleToFollow)
	{
		followingVehicleId = vehicleToFollow;
	}

	public void SetFortifyPosition(Vector3 pos)
	{
		fortifyPosition = pos;
		// The slot is claimed on the Battlefield only when the position is nonzero and known
		// there; in every other case it is just stored.
		if (fortifyPosition != Vector3.zero && Battlefield.IfFortifyPositionExist(fortifyPosition))
		{
			Battlefield.TakeVehicleFortifyPosition(this, pos, (EnhancedNationTeam)team);
		}
	}

	public void SetStartPosition(Vector3 pos)
	{
		startPosition = pos;
	}

	/// <summary>
	/// Runs in this order: start positions, component lookups, SkyScanner registration, Report
	/// (which sends the state when leading), the PostStart hook, the added notification, and
	/// finally RegularUpdate every 1.5 s starting after 0.5 s.
	/// </summary>
	private void Start()
	{
		started = true;
		birthPosition = base.transform.position;
		if (startPosition == Vector3.zero)
		{
			startPosition = base.transform.position;
		}
		// NewAirTarget depends on this component being present on the same object.
		targeting = GetComponent<VehicleTargeting>();
		rigidbody = GetComponent<Rigidbody>();
		if (crewInside > 0 && team != 0)
		{
			JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.VehicleChanged(base.transform, (EnhancedNationTeam)team);
		}
		Report();
		PostStart();
		BattlefieldNotificationCenter.OnVehicleWasAdded(this);
		// RegularUpdate is found by its string name, so renaming the method silently stops the
		// schedule.
		InvokeRepeating("RegularUpdate", 0.5f, 1.5f);
	}

	private void Update()
	{
		if (IsPaintDriedUp())
		{
			BattlefieldNotificationCenter.OnVehiclePaintExpired(this);
		}
		// The Math.Abs test treats a zero cleanupTime as nothing scheduled.
		if (Math.Abs(cleanupTime) > float.Epsilon && Time.time > cleanupTime)
		{
			Battlefield.RemoveVehicleSilently(id);
		}
	}

	protected virtual void PostStart()
	{
	}

	/// <summary>
	/// Every 1.5 s, halts a pathing vehicle whose destination its team can no longer reach and
	/// resumes a halted one once the destination can be reached again; the leading side then sends
	/// the position unless the vehicle is waiting.
	/// </summary>
	protected virtual void RegularUpdate()
	{
		if (state == STATE_DEAD)
		{
			return;
		}
		if (state == STATE_PATH)
		{
			if (!Battlefield.IsDestinationReachableForVehicle(path, team))
			{
				Halt();
			}
		}
		else if (state == STATE_PATH_HALT && Battlefield.IsDestinationReachableForVehicle(path, team))
		{
			Path();
		}
		if (IsLeading() && state != STATE_WAIT)
		{
			ReportPosition();
		}
	}

	/// <summary>
	/// Routes through the named methods so each one's side effects run; any unknown code falls back
	/// to Wait, and STATE_DEAD goes to RemoteDead, which skips the Battlefield kill report.
	/// fromNetwork affects only the fortify case.
	/// </summary>
	public void SetState(int st, bool fromNetwork = false)
	{
		if (state != STATE_DEAD)
		{
			switch (st)
			{
			case STATE_PATH:
				Path();
				break;
			case STATE_PATH_HALT:
				Halt();
				break;
			case STATE_FORTIFY:
				Fortify(fromNetwork);
				break;
			case STATE_DEAD:
				RemoteDead();
				break;
			default:
				Wait();
				break;
			}
		}
	}

	public void Wait()
	{
		ChangeState(STATE_WAIT);
	}

	public void Path()
	{
		ChangeState(STATE_PATH);
	}

	public void Halt()
	{
		ChangeState(STATE_PATH_HALT);
	}

	/// <summary>
	/// Resumes the path if one is set and waits otherwise.
	/// </summary>
	public void Continue()
	{
		if (path != "")
		{
			ChangeState(STATE_PATH);
		}
		else
		{
			ChangeState(STATE_WAIT);
		}
	}

	/// <summary>
	/// Fortifies on the current spot without claiming a Battlefield fortify slot.
	/// </summary>
	public void FieldFortify()
	{
		fortifyPosition = base.transform.position;
		ChangeState(STATE_FORTIFY);
	}

	/// <summary>
	/// Only the leading side searches for a slot. A network order sets the state directly, which
	/// skips the state notification and Report so the received order is not sent back out. The
	/// VehicleFortify message goes out in both cases.
	/// </summary>
	public void Fortify(bool fromNetwork = false)
	{
		if (IsLeading() && fortifyPosition == Vector3.zero)
		{
			FindFortifyPosition();
		}
		if (!fromNetwork)
		{
			ChangeState(STATE_FORTIFY);
		}
		else
		{
			state = STATE_FORTIFY;
		}
		SendMessage("VehicleFortify", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Every accepted change sends OnVehicleStateChanged and then Report, which also sends
	/// ReportState when leading; dead is terminal.
	/// </summary>
	protected void ChangeState(int st)
	{
		if (state != STATE_DEAD)
		{
			state = st;
			BattlefieldNotificationCenter.OnVehicleStateChanged(this);
			Report();
		}
	}

	public virtual bool IsOnPath()
	{
		if (state != STATE_PATH)
		{
			return state == STATE_PATH_HALT;
		}
		return true;
	}

	protected void FinalStop()
	{
		BattlefieldNotificationCenter.OnVehicleFinalStop(this);
	}

	/// <summary>
	/// When Battlefield returns the zero vector, no slot was found and nothing is reported.
	/// </summary>
	protected virtual void FindFortifyPosition()
	{
		fortifyPosition = Battlefield.FindVehicleFortifyPosition(this, base.transform.position, 50f, (EnhancedNationTeam)team, false);
		if (fortifyPosition != Vector3.zero)
		{
			ReportFortifyPosition();
		}
	}

	/// <summary>
	/// Sets the path name and step, looks up the point list if the name is non-empty, sends the
	/// change when started and leading, and then raises PathWasChanged.
	/// </summary>
	public void ResetPath(string newPath, int step = 0)
	{
		path = newPath;
		pathStep = step;
		if (path != "")
		{
			currentPath = Battlefield.GetPath(path);
		}
		if (started && IsLeading())
		{
			ReportPathChange();
		}
		this.PathWasChanged?.Invoke(this);
	}

	/// <summary>
	/// Sets the count rather than adding to it, despite the name; the PostIncreaseCrew hook runs on
	/// every call.
	/// </summary>
	public void IncreaseCrewTo(int to)
	{
		crewInside = to;
		if (crewInside > 0 && team != 0)
		{
			JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.VehicleChanged(base.transform, (EnhancedNationTeam)team);
		}
		if (started && IsLeading())
		{
			ReportIncreaseCrew();
		}
		PostIncreaseCrew();
	}

	/// <summary>
	/// Relative form of IncreaseCrewTo; a negative amount lowers the count.
	/// </summary>
	public void IncreaseCrew(int amount)
	{
		IncreaseCrewTo(crewInside + amount);
	}

	protected virtual void PostIncreaseCrew()
	{
	}

	/// <summary>
	/// Local listeners are told about every report, but the state goes to the network only from the
	/// leading side.
	/// </summary>
	private void Report()
	{
		if (reportTo != null)
		{
			reportTo.SendMessage("VehicleReport", this, SendMessageOptions.DontRequireReceiver);
		}
		if (reportLz != null)
		{
			reportLz.SendMessage("VehicleReport", this, SendMessageOptions.DontRequireReceiver);
		}
		if (IsLeading())
		{
			ReportState();
		}
	}

	private void ReportDead()
	{
		if (reportTo != null)
		{
			reportTo.SendMessage("VehicleDead", this, SendMessageOptions.DontRequireReceiver);
		}
		if (reportLz != null)
		{
			reportLz.SendMessage("VehicleDead", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Receives VehicleReport messages sent by another vehicle and passes them to the subclass
	/// hook.
	/// </summary>
	public void VehicleReport(Vehicle another)
	{
		PostVehicleReport(another);
	}

	protected virtual void PostVehicleReport(Vehicle another)
	{
	}

	/// <summary>
	/// Key 1 holds the state and key 100 the team; the receiving default branch applies the team
	/// before the state.
	/// </summary>
	protected void ReportState()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_STATE);
		hashtable.Add(1, state);
		hashtable.Add(100, team);
		SendOrders(hashtable);
	}

	/// <summary>
	/// Key 1 holds the path name and key 2 the step, matching the ORDERS_PATH case in
	/// RemoteMessage.
	/// </summary>
	protected void ReportPathChange()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_PATH);
		hashtable.Add(1, path);
		hashtable.Add(2, pathStep);
		SendOrders(hashtable);
	}

	protected void ReportFortifyPosition()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_FORTIFY_POSITION);
		hashtable.Add(1, fortifyPosition);
		SendOrders(hashtable);
	}

	protected void ReportPosition()
	{
		Hashtable hashtable = ProvidePositionReport();
		hashtable.Add(0, ORDERS_POSITION);
		SendOrders(hashtable);
	}

	/// <summary>
	/// Key 1 holds the actor id; receivers pass it on as a RemoteTarget message.
	/// </summary>
	public void ReportHelicopterTarget(int actorId)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_FLYTARGET);
		hashtable.Add(1, actorId);
		SendOrders(hashtable);
	}

	/// <summary>
	/// The three ground-target reports share one order kind and tell the payload apart by key: 1 is
	/// a vehicle id, 2 a position and 3 a warrior id. The receiver checks each key, so one message
	/// could carry several.
	/// </summary>
	public void ReportVehicleTarget(int vehicleId)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_GROUNDTARGET);
		hashtable.Add(1, vehicleId);
		SendOrders(hashtable);
	}

	public void ReportPositionTarget(Vector3 pos)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_GROUNDTARGET);
		hashtable.Add(2, pos);
		SendOrders(hashtable);
	}

	public void ReportWarriorTarget(int id)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_GROUNDTARGET);
		hashtable.Add(3, id);
		SendOrders(hashtable);
	}

	/// <summary>
	/// Sends the team under key 100 so the receiver sets the team before registering the crew with
	/// the SkyScanner.
	/// </summary>
	public void ReportIncreaseCrew()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, ORDERS_CREW_SIZE);
		hashtable.Add(1, crewInside);
		hashtable.Add(100, team);
		SendOrders(hashtable);
	}

	protected void SendOrders(Hashtable orders)
	{
		Battlefield.SendVehicularMessage(id, orders);
	}

	/// <summary>
	/// Entries are cast without checks, so a missing or mistyped value throws; any kind not listed,
	/// including ORDERS_STATE, falls to the default branch and is read as a state change.
	/// </summary>
	public void RemoteMessage(Hashtable mes)
	{
		int kind = (int)mes[0];
		switch (kind)
		{
		case ORDERS_POSITION:
			RemotePositionOrders(mes);
			break;
		case ORDERS_FLYTARGET:
		{
			int targetId = (int)mes[1];
			SendMessage("RemoteTarget", targetId, SendMessageOptions.DontRequireReceiver);
			break;
		}
		case ORDERS_PATH:
		{
			string newPath = (string)mes[1];
			int newPathStep = (int)mes[2];
			ResetPath(newPath, newPathStep);
			break;
		}
		case ORDERS_FORTIFY_POSITION:
			SetFortifyPosition((Vector3)mes[1]);
			break;
		case ORDERS_CREW_SIZE:
			// The team is applied first so that IncreaseCrewTo registers the vehicle under the new
			// team.
			if (mes.ContainsKey(100))
			{
				SetTeam((EnhancedNationTeam)(int)mes[100]);
			}
			IncreaseCrewTo((int)mes[1]);
			break;
		case ORDERS_GROUNDTARGET:
			if (mes.ContainsKey(1))
			{
				int vehicleTargetId = (int)mes[1];
				SendMessage("RemoteVehicleTarget", vehicleTargetId, SendMessageOptions.DontRequireReceiver);
			}
			if (mes.ContainsKey(2))
			{
				Vector3 positionTarget = (Vector3)mes[2];
				SendMessage("RemotePositionTarget", positionTarget, SendMessageOptions.DontRequireReceiver);
			}
			if (mes.ContainsKey(3))
			{
				int warriorTargetId = (int)mes[3];
				SendMessage("RemoteWarriorTarget", warriorTargetId, SendMessageOptions.DontRequireReceiver);
			}
			break;
		default:
		{
			if (mes.ContainsKey(100))
			{
				SetTeam((EnhancedNationTeam)(int)mes[100]);
			}
			int newState = (int)mes[1];
			SetState(newState, fromNetwork: true);
			break;
		}
		}
	}

	protected virtual void NewAirTarget(int id)
	{
		targeting.RemoteTarget(id);
	}

	protected virtual Hashtable ProvideAdditionalNetworkData()
	{
		return null;
	}

	public virtual void ReceiveAdditionalNetworkData(Hashtable ad)
	{
	}

	public void Clear()
	{
		Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Returns the stored team as is; EnemyTeam below treats team 1 as TeamA and every other value,
	/// including 0, as TeamA's enemy TeamB.
	/// </summary>
	public EnhancedNationTeam TeamRelation()
	{
		return (EnhancedNationTeam)team;
	}

	public EnhancedNationTeam EnemyTeam()
	{
		if (team != 1)
		{
			return EnhancedNationTeam.TeamA;
		}
		return EnhancedNationTeam.TeamB;
	}

	public bool IsFortified()
	{
		return state == STATE_FORTIFY;
	}

	public virtual bool IsFortifiedAndStoped()
	{
		return state == STATE_FORTIFY;
	}

	public virtual Vector3 GetFortifyPosition()
	{
		return fortifyPosition;
	}

	/// <summary>
	/// Measures horizontal distance only. For example, a fortify point at (10,5,0) and a vehicle at
	/// (13,0,4) give 5. 100000 is returned when no position is set.
	/// </summary>
	public virtual float DistanceToFortifyPosition()
	{
		if (fortifyPosition == Vector3.zero)
		{
			return 100000f;
		}
		return Vector2.Distance(new Vector2(fortifyPosition.x, fortifyPosition.z), new Vector2(base.transform.position.x, base.transform.position.z));
	}

	public override EnhancedNationTeam GetTeam()
	{
		return (EnhancedNationTeam)team;
	}

	/// <summary>
	/// The local center is cached once and changed to world space on each call, so it follows the
	/// vehicle; a center computed as exactly zero would be recomputed every call.
	/// </summary>
	public override Vector3 GetCenterPosition()
	{
		if (relativeCenter == Vector3.zero)
		{
			relativeCenter = FindRelativeCenterOfBounds();
		}
		return base.transform.TransformPoint(relativeCenter);
	}

	public override Vector3 GetCurrentPosition()
	{
		return base.transform.position;
	}

	public override bool IsDead()
	{
		return state == STATE_DEAD;
	}

	public override int GetTargetType()
	{
		return TARGET_VEHICLE;
	}

	public override int GetTargetId()
	{
		return id;
	}

	/// <summary>
	/// The seconds argument is ignored and VEHICLE_PAINTED_SECONDS is used in its place.
	/// </summary>
	public override void PaintForNext(float seconds, int paintedBy = -1, bool save = false)
	{
		base.PaintForNext(VEHICLE_PAINTED_SECONDS, paintedBy, save);
		BattlefieldNotificationCenter.OnVehicleWasPainted(this);
	}

	public void AcknowledgeCarrier()
	{
		Carrier = GetComponent<VehicleCarrier>();
	}

	/// <summary>
	/// Returns null when the object has no VehicleCarrier; the lookup is then repeated on the next
	/// call.
	/// </summary>
	public VehicleCarrier TryGetCarrier()
	{
		if (Carrier == null)
		{
			AcknowledgeCarrier();
		}
		return Carrier;
	}

	public Vector3 GetStartPosition()
	{
		return startPosition;
	}

	public Vector3 GetPosition()
	{
		return base.transform.position;
	}

	/// <summary>
	/// Writes a full snapshot under fixed keys 0 to 14 that LoadVehicle(Hashtable) reads back. Keys
	/// 5, 9, 10, 11, 13 and 14 are left out when their values are absent or zero.
	/// </summary>
	public Hashtable ProductionReport()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, id);
		hashtable.Add(1, prefabName);
		hashtable.Add(2, base.transform.position);
		hashtable.Add(3, base.transform.rotation);
		hashtable.Add(4, state);
		if (reportTo != null)
		{
			hashtable.Add(5, reportTo.ID());
		}
		hashtable.Add(6, path);
		hashtable.Add(7, pathStep);
		hashtable.Add(8, team);
		if (reportLz != null)
		{
			hashtable.Add(9, reportLz.GetName());
		}
		if (fortifyPosition != Vector3.zero)
		{
			hashtable.Add(10, fortifyPosition);
		}
		if (startPosition != Vector3.zero)
		{
			hashtable.Add(11, startPosition);
		}
		hashtable.Add(12, crewInside);
		Hashtable additionalNetworkData = ProvideAdditionalNetworkData();
		if (additionalNetworkData != null)
		{
			hashtable.Add(13, additionalNetworkData);
		}
		if (Carrier != null)
		{
			hashtable.Add(14, Carrier.GetDeploymentAmount());
		}
		return hashtable;
	}

	/// <summary>
	/// Averages the centers of the child colliders in local space. For example, centers at (0,1,1)
	/// and (0,2,-1) give (0,1.5,0). With no usable colliders, (0,1.1,0) is returned.
	/// </summary>
	private Vector3 FindRelativeCenterOfBounds()
	{
		List<Vector3> list = new List<Vector3>();
		GetAllColliderCentersRecursively(base.transform, list);
		if (list.Count > 0)
		{
			Vector3 centerSum = Vector3.zero;
			foreach (Vector3 item in list)
			{
				centerSum += base.transform.InverseTransformPoint(item);
			}
			centerSum /= list.Count;
			return centerSum;
		}
		return new Vector3(0f, 1.1f, 0f);
	}

	/// <summary>
	/// Walks only the children, never the root, and skips inactive children together with their
	/// subtrees. It counts only solid box, sphere and capsule colliders and raises each center by
	/// 10% of its bounds height; a height of 2 adds 0.2.
	/// </summary>
	private void GetAllColliderCentersRecursively(Transform inTransform, List<Vector3> centerList)
	{
		foreach (Transform item in inTransform)
		{
			if (!item.gameObject.activeSelf)
			{
				continue;
			}
			Collider collider = item.GetComponent<Collider>();
			if (collider != null && !collider.isTrigger && (collider is BoxCollider || collider is SphereCollider || collider is CapsuleCollider))
			{
				centerList.Add(collider.bounds.center + new Vector3(0f, 0.1f * collider.bounds.size.y, 0f));
			}
			GetAllColliderCentersRecursively(item, centerList);
		}
	}

	/// <summary>
	/// A fatal layer kills at once; any other hit applies the damage listed for the other object's
	/// name, with no armor check.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		if (state == STATE_DEAD)
		{
			return;
		}
		if (fatalLayers.Contains(collision.gameObject.layer))
		{
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("Vehicle " + id + " by colliding with fatal " + collision.gameObject.name + " layer " + collision.gameObject.layer);
			}
			Dead();
			return;
		}
		float damage = GetDamage(collision.gameObject.name);
		if (damage > 0f)
		{
			ReceiveDamage(damage);
		}
	}

	/// <summary>
	/// Damage and caliber are looked up by the particle object's name, and the hit direction picks
	/// the armor face. A coefficient of 0 blocks the hit; otherwise the shooter, if local, gets HUD
	/// hit confirmation.
	/// </summary>
	private void OnParticleCollision(GameObject other)
	{
		if (state == STATE_DEAD)
		{
			return;
		}
		float damage = GetDamage(other.name);
		if (damage == 0f)
		{
			return;
		}
		float caliber = GetCaliber(other.name);
		float topAngleTo = GetTopAngleTo(other.transform.position);
		float relativeAngleTo = GetRelativeAngleTo(other.transform.position);
		float directHitPenetrationCoef = GetDirectHitPenetrationCoef(topAngleTo, relativeAngleTo, caliber);
		if (directHitPenetrationCoef > 0f)
		{
			int gunOwnerId = WeaponRegistry.GetGunOwnerId(other.GetInstanceID());
			if (gunOwnerId == PhotonStarter.Ref.LocalPlayerId())
			{
				IngameHUD.Ref.HitConfirmed(false);
			}
			ReceiveDamage(directHitPenetrationCoef * damage, gunOwnerId, null, WeaponRegistry.IsDoorGunner(other.GetInstanceID()));
		}
	}

	/// <summary>
	/// Explosive direct hits with penetration below 50 against a front armor full value of at least
	/// 12.7 are capped at 6.25; for example, a coefficient of 1 and damage 20 yield 6.25.
	/// </summary>
	public void MissileBlastDamage(ExplosionData data)
	{
		if (state == STATE_DEAD)
		{
			return;
		}
		float damage = data.Damage;
		float effectiveDamage = GetExplosionPenetrationCoef(data) * damage;
		if (data != null && data.Source == ExplosionData.ExplosionSource.ExplosiveRoundDirectHit && data.ArmorPenetration < 50f && armorFront.full >= 12.7f)
		{
			effectiveDamage = Mathf.Clamp(effectiveDamage, 0f, 6.25f);
		}
		if (effectiveDamage > 0f)
		{
			int ownerID = data.OwnerID;
			if (ownerID == PhotonStarter.Ref.LocalPlayerId())
			{
				IngameHUD.Ref.HitConfirmed(false);
			}
			ReceiveDamage(effectiveDamage, ownerID, data);
		}
	}

	/// <summary>
	/// Only acts on a live vehicle, and the delayed coroutine skips one that has died meanwhile.
	/// </summary>
	public void CommitDieDamage()
	{
		if (state != STATE_DEAD)
		{
			// The random delay falls between 1 and 7 seconds.
			StartCoroutine(CommitDieAfter(Random.Range(1f, 7f)));
		}
	}

	private IEnumerator CommitDieAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if (state != STATE_DEAD)
		{
			// Damage equal to hitpoints pushes hits to at least hitpoints, unless the
			// invulnerability window blocks it.
			ReceiveDamage(hitpoints);
		}
	}

	public void SetInvulnerabilityTill(float till)
	{
		invulnerabilityTill = till;
	}

	/// <summary>
	/// Suppression is the damage as a percent of hitpoints, capped at 40 and scaled to 0–100. With
	/// 100 hitpoints, damage 10 gives 25 and damage 50 gives 100. During invulnerability the death
	/// check still runs against the unchanged hits.
	/// </summary>
	private void ReceiveDamage(float damage, int offender = 0, ExplosionData explosionData = null, bool byDoorgunner = false)
	{
		float suppressionPercent = ((!(hitpoints * 40f <= 100f * damage)) ? (100f * damage / hitpoints) : 40f);
		float suppression = 100f * suppressionPercent / 40f;
		float newHits = hits + damage;
		hitCount++;
		if (Time.time > invulnerabilityTill)
		{
			hits = newHits;
		}
		if (hits >= hitpoints)
		{
			// An ATGM kill is logged only when the offender is the local actor.
			if (explosionData != null && explosionData.Source == ExplosionData.ExplosionSource.ATGM && offender == Battlefield.ActorId())
			{
				CombatLog.AddEvent(new CombatLog.ATGMGroundKill(hitpoints, damage, team));
			}
			// Ground-fired rockets are tagged 2 and mortars 3; every other source stays at -1.
			int killByDeployedUnit = -1;
			DeathData deathData = null;
			if (explosionData != null && explosionData.ShotFromGround)
			{
				if (explosionData.Source == ExplosionData.ExplosionSource.Rocket)
				{
					killByDeployedUnit = 2;
				}
				else if (explosionData.Source == ExplosionData.ExplosionSource.Mortar)
				{
					killByDeployedUnit = 3;
					deathData = new DeathData
					{
						ShotFromMortar = true,
						SupplierId = explosionData.SupplierID
					};
				}
			}
			else if (explosionData != null && explosionData.IsDoorGunner)
			{
				deathData = new DeathData
				{
					OffenderId = offender,
					ShotByDoorgunner = explosionData.IsDoorGunner
				};
			}
			else if (byDoorgunner)
			{
				deathData = new DeathData
				{
					OffenderId = offender,
					ShotByDoorgunner = byDoorgunner
				};
			}
			Dead(offender, killByDeployedUnit, deathData);
		}
		else
		{
			DamageReceived();
			BroadcastMessage("SuppressionEvent", suppression, SendMessageOptions.DontRequireReceiver);
		}
	}

	private float GetDamage(string namefrom)
	{
		return WeaponDamage.GetDamage(namefrom);
	}

	private float GetCaliber(string namefrom)
	{
		return WeaponDamage.GetCaliber(namefrom);
	}

	/// <summary>
	/// Gives the angle between the vehicle's local up axis and the direction to the source; below
	/// 45 degrees the roof armor applies.
	/// </summary>
	private float GetTopAngleTo(Vector3 position)
	{
		Vector3 from = base.transform.InverseTransformDirection(position - base.transform.position);
		return Vector3.Angle(Vector3.up, from);
	}

	/// <summary>
	/// Gives a signed angle from the vehicle's forward axis: 0 is ahead and ±180 behind, and it is
	/// negative on the left. A source directly to the left gives forward 90 and right 180, so the
	/// result is -90, which picks the side armor.
	/// </summary>
	private float GetRelativeAngleTo(Vector3 position)
	{
		Vector3 from = base.transform.InverseTransformDirection(position - base.transform.position);
		float forwardAngle = Vector3.Angle(Vector3.forward, from);
		float rightAngle = Vector3.Angle(Vector3.right, from);
		return forwardAngle * ((rightAngle > 90f) ? (-1f) : 1f);
	}

	/// <summary>
	/// Direct hits use the caliber rule with penetration in place of caliber. Blasts with
	/// penetration up to 30 hurt only faces whose none value is below 20; ATGMs always do full
	/// damage; other blasts do 1, 0.85 or 0.55, depending on whether the face's none value is below
	/// 10, below 20, or higher.
	/// </summary>
	private float GetExplosionPenetrationCoef(ExplosionData data)
	{
		float topAngle = GetTopAngleTo(data.SourcePosition);
		float relativeAngle = GetRelativeAngleTo(data.SourcePosition);
		float armorPenetration = data.ArmorPenetration;
		if (data.DirectHit)
		{
			return GetDirectHitPenetrationCoef(topAngle, relativeAngle, armorPenetration);
		}
		if (data.ArmorPenetration <= 30f)
		{
			if (GetArmorValueForDirection(topAngle, relativeAngle).none < 20f)
			{
				return GetDirectHitPenetrationCoef(topAngle, relativeAngle, armorPenetration);
			}
			return 0f;
		}
		if (data.Source == ExplosionData.ExplosionSource.ATGM)
		{
			return 1f;
		}
		ArmorValue armorValueForDirection = GetArmorValueForDirection(topAngle, relativeAngle);
		if (armorValueForDirection.none < 10f)
		{
			return 1f;
		}
		Vector3.Distance(data.Position, base.transform.position);
		if (armorValueForDirection.none < 20f)
		{
			return 0.85f;
		}
		return 0.55f;
	}

	/// <summary>
	/// Checks run in priority order: roof first, then back (above 135), front (below 45), and
	/// otherwise side.
	/// </summary>
	private float GetDirectHitPenetrationCoef(float topAngle, float relativeAngle, float ammoCaliber)
	{
		if (topAngle < 45f)
		{
			return GetPenetrationCoefByCaliber(armorTop, ammoCaliber);
		}
		if (Mathf.Abs(relativeAngle) > 135f)
		{
			return GetPenetrationCoefByCaliber(armorBack, ammoCaliber);
		}
		if (Mathf.Abs(relativeAngle) < 45f)
		{
			return GetPenetrationCoefByCaliber(armorFront, ammoCaliber);
		}
		return GetPenetrationCoefByCaliber(armorSide, ammoCaliber);
	}

	private ArmorValue GetArmorValueForDirection(float topAngle, float relativeAngle)
	{
		if (topAngle < 45f)
		{
			return armorTop;
		}
		if (Mathf.Abs(relativeAngle) > 135f)
		{
			return armorBack;
		}
		if (Mathf.Abs(relativeAngle) < 45f)
		{
			return armorFront;
		}
		return armorSide;
	}

	/// <summary>
	/// With full 12.7 and none 20, a 7.62 caliber gives 0, 14.5 gives 0.5 and 30 gives 1.
	/// </summary>
	private float GetPenetrationCoefByCaliber(ArmorValue armor, float caliber)
	{
		if (armor.full >= caliber)
		{
			return 0f;
		}
		if (armor.none >= caliber)
		{
			return 0.5f;
		}
		return 1f;
	}

	/// <summary>
	/// Local death marks the vehicle dead first so later calls return early. It then tells
	/// Battlefield, frees any fortify slot, freezes physics, notifies listeners and the reporting
	/// targets, and lets PostDead schedule destruction.
	/// </summary>
	private void Dead(int offenderId = 0, int killByDeployedUnit = -1, DeathData deathData = null)
	{
		if (state != STATE_DEAD)
		{
			state = STATE_DEAD;
			base.gameObject.BroadcastMessage("VehicleDead", SendMessageOptions.DontRequireReceiver);
			JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
			StartCoroutine(WaitThenDead());
			Battlefield.LocalVehicleDead(id, offenderId, killByDeployedUnit, deathData);
			if (fortifyPosition != Vector3.zero)
			{
				Battlefield.FreeVehicleFortifyPosition(fortifyPosition, (EnhancedNationTeam)team);
			}
			GetComponent<Rigidbody>().isKinematic = true;
			this.OnVehicleWasDestroyed.Invoke(this);
			BattlefieldNotificationCenter.OnVehicleWasDeleted(this);
			ReportDead();
			PostDead();
		}
	}

	/// <summary>
	/// Same teardown as Dead, but it does not call LocalVehicleDead, raise OnVehicleWasDestroyed or
	/// send the deletion notification.
	/// </summary>
	public void RemoteDead()
	{
		if (state != STATE_DEAD)
		{
			state = STATE_DEAD;
			base.gameObject.BroadcastMessage("VehicleDead");
			JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
			StartCoroutine(WaitThenDead());
			if (fortifyPosition != Vector3.zero)
			{
				Battlefield.FreeVehicleFortifyPosition(fortifyPosition, (EnhancedNationTeam)team);
			}
			GetComponent<Rigidbody>().isKinematic = true;
			ReportDead();
			PostDead();
		}
	}

	/// <summary>
	/// With Time.time at 30 and a timeout of 5, Update removes the vehicle once Time.time passes
	/// 35.
	/// </summary>
	public void CleanupAfter(float cleanupTimeout)
	{
		cleanupTime = Time.time + cleanupTimeout;
	}

	public bool IsCleaningUp()
	{
		return cleanupTime != 0f;
	}

	/// <summary>
	/// The roots are swapped one frame after death.
	/// </summary>
	private IEnumerator WaitThenDead()
	{
		yield return null;
		aliveRoot.SetActive(value: false);
		deadRoot.SetActive(value: true);
	}

	/// <summary>
	/// The base version destroys the object 50 s later; overrides replace this.
	/// </summary>
	protected virtual void PostDead()
	{
		Object.Destroy(base.gameObject, 50f);
	}

	protected virtual void DamageReceived()
	{
	}

	public static void CachePrefab(string name, GameObject prefab)
	{
		if (cachedVehiclePrefabs.ContainsKey(name))
		{
			cachedVehiclePrefabs[name] = prefab;
		}
		else
		{
			cachedVehiclePrefabs.Add(name, prefab);
		}
	}

	/// <summary>
	/// Searches the map's prefabs for an exact name first and then for a name that starts with it,
	/// in array order, so "Tank" finds "Tank_A" when nothing is named exactly "Tank". Returns null
	/// and logs an error when there is no match or no MapDescriptor.
	/// </summary>
	[CanBeNull]
	public static GameObject GetPrefab(string vehicleName)
	{
		if ((bool)MapDescriptor.Ref)
		{
			for (int i = 0; i < MapDescriptor.Ref.vehiclePrefabs.Length; i++)
			{
				GameObject prefab = MapDescriptor.Ref.vehiclePrefabs[i];
				if (!(prefab == null) && prefab.name == vehicleName)
				{
					return prefab;
				}
			}
			for (int j = 0; j < MapDescriptor.Ref.vehiclePrefabs.Length; j++)
			{
				GameObject prefab = MapDescriptor.Ref.vehiclePrefabs[j];
				if (!(prefab == null) && prefab.name.StartsWith(vehicleName))
				{
					return prefab;
				}
			}
		}
		Debug.LogError("Vehicle.GetPrefab could not find prefab '" + vehicleName + "' in MapDescriptor vehiclePrefabs!");
		return null;
	}

	[CanBeNull]
	public static Vehicle LoadVehicle([NotNull] in string prefabName, in Vector3 position, in Quaternion orientation)
	{
		if (prefabName == null)
		{
			throw new ArgumentNullException("prefabName");
		}
		if (GetPrefab(prefabName) == null)
		{
			Debug.LogError("Failed to load vehicle. Vehicle prefab of name '" + prefabName + "' does not exists.");
			return null;
		}
		GameObject gameObject = Object.Instantiate(GetPrefab(prefabName), position, orientation);
		gameObject.transform.parent = Helper.VehiclesRoot;
		gameObject.transform.rotation.SetLookRotation(gameObject.transform.forward, Vector3.up);
		Vehicle vehicle = gameObject.GetComponent<Vehicle>();
		vehicle.SetPrefab(prefabName);
		return vehicle;
	}

	/// <summary>
	/// Rebuilds a vehicle from a ProductionReport snapshot using a pooled Spawn. The id is set
	/// before any call that may report, and SetState runs after the listeners and fortify position
	/// are in place.
	/// </summary>
	public static Vehicle LoadVehicle(Hashtable fulldata)
	{
		int actorId = (int)fulldata[0];
		string vehicleName = (string)fulldata[1];
		Vector3 position = (Vector3)fulldata[2];
		Quaternion rot = (Quaternion)fulldata[3];
		int vehicleState = (int)fulldata[4];
		SoldierPosition reportTo = null;
		if (fulldata.ContainsKey(5))
		{
			reportTo = Battlefield.GetSoldierPosition((Vector3)fulldata[5]);
		}
		LandingZone reportLz = null;
		if (fulldata.ContainsKey(9))
		{
			reportLz = Battlefield.GetLandingZone((string)fulldata[9]);
		}
		string pathCurrent = (string)fulldata[6];
		int pathStep = (int)fulldata[7];
		int team = (int)fulldata[8];
		// The temporary drop path must be registered before ResetPath, which looks the name up
		// through Battlefield.GetPath.
		if (pathCurrent.StartsWith("lp_"))
		{
			List<Vector3> path = Battlefield.FindClosestCarrier(position).GetDropPath(position, rot * Vector3.forward);
			Battlefield.TryAddTemporaryPath(pathCurrent, path);
		}
		Vector3 fortifyPosition = Vector3.zero;
		if (fulldata.ContainsKey(10))
		{
			fortifyPosition = (Vector3)fulldata[10];
		}
		Vector3 startPosition = Vector3.zero;
		if (fulldata.ContainsKey(11))
		{
			startPosition = (Vector3)fulldata[11];
		}
		else
		{
			// A missing start position falls back to the snapshot position.
			startPosition = position;
		}
		int amount = (int)fulldata[12];
		Hashtable additionalNetworkData = null;
		if (fulldata.ContainsKey(13))
		{
			additionalNetworkData = (Hashtable)fulldata[13];
		}
		GameObject poolObject = GetPrefab(vehicleName).Spawn(Helper.VehiclesRoot, position, rot);
		poolObject.transform.rotation.SetLookRotation(poolObject.transform.forward, Vector3.up);
		Vehicle vehicle = poolObject.GetComponent<Vehicle>();
		vehicle.SetId(actorId);
		vehicle.SetPrefab(vehicleName);
		vehicle.ResetPath(pathCurrent, pathStep);
		vehicle.SetTeam((EnhancedNationTeam)team);
		if (reportTo != null)
		{
			vehicle.ReportToSoldierPosition(reportTo);
		}
		if (reportLz != null)
		{
			vehicle.ReportToLandingZone(reportLz);
		}
		if (fortifyPosition != Vector3.zero)
		{
			vehicle.SetFortifyPosition(fortifyPosition);
		}
		if (startPosition != Vector3.zero)
		{
			vehicle.SetStartPosition(startPosition);
		}
		if (additionalNetworkData != null)
		{
			vehicle.ReceiveAdditionalNetworkData(additionalNetworkData);
		}
		vehicle.SetState(vehicleState);
		// Replaces the crew already on the pooled or prefab instance with the snapshot's count.
		vehicle.IncreaseCrewTo(amount);
		// Key 14 exists only for carriers; the component is assigned directly and given the
		// deployed count.
		if (fulldata.ContainsKey(14))
		{
			int deployedAmount = (int)fulldata[14];
			vehicle.Carrier = poolObject.GetComponent<VehicleCarrier>();
			vehicle.Carrier.NetworkDeployedAmount(deployedAmount);
		}
		return vehicle;
	}

	public static bool IsCarrierData(Hashtable data)
	{
		return data.ContainsKey(14);
	}

	public static bool IsLeading()
	{
		return Battlefield.IsLeading();
	}

	/// <summary>
	/// The base version logs an error and returns -1; subclasses override it to report real
	/// progress.
	/// </summary>
	public virtual float GetProgressOnPath()
	{
		return GetProgressOnPath(Vector3.zero, Vector3.zero);
	}

	public virtual float GetProgressOnPath(Vector3 startPosition, Vector3 finishPosition)
	{
		Debug.LogError("Vehicle.GetProgressOnPath " + base.name);
		return -1f;
	}
}
