/*
 * Keeps the static registry of one match's battlefield: landing zones, soldier positions,
 * warriors, vehicles, helicopters, parking spots for fortified vehicles and evacuation state. It
 * also keeps every peer's copy of that registry in step over Photon. Local* methods change the
 * registry and then send a Hashtable tagged with "k" through SendBattlefieldUpdate.
 * ReceiveBattlefieldUpdate routes each incoming message by that tag to a Network* or Remote*
 * counterpart, which applies the same change without sending anything back. Most changes to who
 * stands where end in UpdateLandingZoneRelations, which recomputes each zone's owner, contest and
 * reinforcement flags. The leading actor drives the point ticks and the timer sync from Update. A
 * joining peer is filled in by FullBattlefieldInfo on one side and NetworkFullBattlefieldInfo on
 * the other. All state is static, so FlushBattlefield, ClearBattlefield or UnloadBattlefield must
 * run before a new round reuses it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Maps;
using CombatHelicopters.Mobs.Air;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using JetBrains.Annotations;
using ServerCommon.DataClasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

/// <summary>
/// The singleton instance only runs the Update timers and the group-spawn coroutine. Everything
/// else is static, so other systems can reach the registry without holding a reference.
/// </summary>
public sealed class Battlefield : PhotonSystem<Battlefield>
{
	public static float MaxRoundDuration => 3600.0f;

	/// <summary>
	/// Temporary landing paths are named with this prefix plus the vehicle id. For example, vehicle
	/// 3005 gets the path "lp_3005" in TemporaryPaths.
	/// </summary>
	public const string LandingPathPrefix = "lp_";

	/// <summary>
	/// Set once by ExpireTimer and reset only by FullClearBattlefield.
	/// </summary>
	public static bool                  BattleEnded       = false;
	/// <summary>
	/// Wall-clock end of the battle. BattleEndUnityTime holds the same moment in Time.time units.
	/// </summary>
	public static DateTime              BattleEndTime     = new DateTime();
	/// <summary>
	/// -1 means no timer is set, and IsTimerExpired treats any value of 0 or less as "not expired".
	/// </summary>
	public static ObscuredFloat         BattleEndUnityTime = -1f;
	/// <summary>
	/// Accumulated points, added only on the leader's one-second tick and overwritten on other
	/// peers by ReceiveTeamPointsUpdate.
	/// </summary>
	public static ObscuredInt           Team1Points       = 0;
	public static ObscuredInt           Team2Points       = 0;
	/// <summary>
	/// Rebuilt from zero on every RecalculateTeamPoints call as the sum of costBeingCapted over the
	/// zones this team owns, so it never accumulates.
	/// </summary>
	public static ObscuredInt           Team1Temporary    = 0;
	public static ObscuredInt           Team2Temporary    = 0;
	/// <summary>
	/// Starts as an empty lambda so it can be invoked without a null check. RegisterLandingZone
	/// passes it the whole live dictionary.
	/// </summary>
	public static Action<Dictionary<string, LandingZone>> OnLandingZonesChanged = (a) => { };

	/// <summary>
	/// Keyed by the exact registered position. Network messages and arrivals look positions up with
	/// the same Vector3, so a sender must send that position unchanged.
	/// </summary>
	public static Dictionary<Vector3, SoldierPosition>  soldierPosition            = new Dictionary<Vector3, SoldierPosition>();      

	/// <summary>
	/// Holds position info from NetworkFullBattlefieldInfo that arrived before its SoldierPosition
	/// registered. RegisterSoldierPosition applies the entry and removes it.
	/// </summary>
	public static Dictionary<Vector3, ExitGames.Client.Photon.Hashtable> soldierPositionNetworkData = new Dictionary<Vector3, Hashtable>();

	/// <summary>
	/// Keyed by zone name. RegisterLandingZone uses Add, so a second zone with the same name
	/// throws.
	/// </summary>
	public static Dictionary<string, LandingZone> landingZones = new Dictionary<string, LandingZone>();                                 

	/// <summary>
	/// Filled only by RegisterSoldierPosition, and only for zones that are already registered at
	/// that moment. A position inside overlapping zones is listed under each of them.
	/// </summary>
	public static Dictionary<LandingZone, List<SoldierPosition>> landingZonesPositionsInside = new Dictionary<LandingZone, List<SoldierPosition>>(); 

	/// <summary>
	/// Hands out the live dictionary rather than a copy, so callers see later changes.
	/// </summary>
	public static Dictionary<int, WarriorController> Troops => warriors;

	/// <summary>
	/// Seconds to wait between warriors of one group drop. No wait follows the last warrior.
	/// </summary>
	[SerializeField] private float SoldierGroupDropPause = 1f;

	// warriors    = all active soldiers on the map
	// warriorsInsideLZ = soldiers who are standing inside somePosition/LZ, waiting for zone update
	// runningWarriors  = soldiers running for somePosition, waiting for arrival
	private static Dictionary<int, WarriorController> warriors = new Dictionary<int, WarriorController>();
	/// <summary>
	/// Entries are added only in LocalSoldierArrived, when the warrior may capture. RemoveWarrior
	/// and RemoveSoldierDead drop them together with the warrior.
	/// </summary>
	private static Dictionary<int, LandingZone>       warriorsInsideLZ = new Dictionary<int, LandingZone>();
	/// <summary>
	/// Each entry is added by SoldierRunToPosition. It is removed on arrival or on death, and the
	/// position is told about either outcome.
	/// </summary>
	private static Dictionary<int, SoldierPosition>   runningWarriors  = new Dictionary<int, SoldierPosition>();

	// evacuation = ids of active evacuees marked by IsSoldierOnBoard
	// recentlyEvacuatedWarriors = ids of already programmatically removed warriors
	private static Dictionary<int, int> evacuatedOnBoard = new Dictionary<int, int> (); // soldierID, helicopterID
	/// <summary>
	/// Grows until FlushBattlefield. GetEvacuatedCount reports its length.
	/// </summary>
	private static List<int> recentlyEvacuatedWarriors = new List<int> ();
	/// <summary>
	/// Receives evacuees whose helicopter vanished with them aboard, and evacuees who died on the
	/// ground. RemoveSoldierDead checks Contains before adding.
	/// </summary>
	private static List<int> recentlyCrashedEvacuees = new List<int> ();

	/// <summary>
	/// Warriors currently running to the local helicopter. LocalSoldierArrived invokes the stored
	/// callback with (id, type). CountMyPickingUpWarriors counts the keys when seats are checked.
	/// </summary>
	private static Dictionary<int, Action<int, int>> pickUpWarriorsCallbacks = new Dictionary<int, Action<int, int>>();
	/// <summary>
	/// Keyed by vehicle id, which every peer shares because the producer broadcasts the id in its
	/// production report.
	/// </summary>
	private static Dictionary<int, Vehicle> vehicles = new Dictionary<int, Vehicle>();

	/// <summary>
	/// Ids of vehicles that act as carriers. FindClosestCarrier searches only these, and
	/// NetworkFullBattlefieldInfo uses the list to produce carriers before the other vehicles.
	/// </summary>
	private static List<int> KnownCarriers = new List<int> ();

	/// <summary>
	/// Tracks whether one parking spot is held, separately for each team, so both teams can hold
	/// the same spot at once.
	/// </summary>
	private class FortifyPositionDetails
	{
		bool takenByTeam1;
		bool takenByTeam2;

		Vehicle vehTeam1;
		Vehicle vehTeam2;

		VehicleParking source;
		public VehicleParking ParkingSource { get { return source; } }

		public static FortifyPositionDetails Empty(VehicleParking script)
		{
			return new FortifyPositionDetails()
			{
				source = script
			};
		}

		/// <summary>
		/// Are there any special requirements in vehicle combinations if this position/parking zone is taken?
		/// </summary>
		public bool IsTankPositionFor(EnhancedNationTeam team)
		{
			// Any team other than TeamA, Unknown included, reads the team-2 flag.
			return team == EnhancedNationTeam.TeamA ? source.tankPositionTeam1 : source.tankPositionTeam2;
		}

		/// <summary>
		/// Is this position available to take right now?
		/// </summary>
		public bool IsAvailableFor(EnhancedNationTeam team)
		{
			// Frees a stale hold lazily: if the holding vehicle is null or dead, the spot becomes
			// free here. A vehicle's death therefore needs no explicit release.
			if (team == EnhancedNationTeam.TeamA)
			{
				if (takenByTeam1)
				{
					if (vehTeam1 == null || vehTeam1.IsDead())
					{
						vehTeam1 = null;
						takenByTeam1 = false;
					}
				}
				return !takenByTeam1;
			}
			else
			{
				if (takenByTeam2)
				{
					if (vehTeam2 == null || vehTeam2.IsDead())
					{
						vehTeam2 = null;
						takenByTeam2 = false;
					}
				}
				return !takenByTeam2;
			}
		}

		/// <summary>
		/// Overwrites any holder without checking. The callers in this class check IsAvailableFor
		/// first.
		/// </summary>
		public void TakenBy(EnhancedNationTeam team, Vehicle veh)
		{
			if (team == EnhancedNationTeam.TeamA)
			{
				takenByTeam1 = true;
				vehTeam1 = veh;
			}
			else
			{
				takenByTeam2 = true;
				vehTeam2 = veh;
			}
		}

		public void FreedBy(EnhancedNationTeam team)
		{
			if (team == EnhancedNationTeam.TeamA)
			{
				takenByTeam1 = false;
				vehTeam1 = null;
			}
			else
			{
				takenByTeam2 = false;
				vehTeam2 = null;
			}
		}
	}
	
	// counts every airborne used unit for system's purpose - to store soldier airOrigin and maybe smth else
	// ID[i] = local hardcoded increamenting id per participant player
	// value = some positiony identity,

	// airborne units can be both warriors and crew
	private static int airborneCounter = 1;
	/// <summary>
	/// Both counters are reseeded by RoundStart to LocalPlayerId * 1000 + 1, so player 2 hands out
	/// 2001, 2002 and so on, and player 3 starts at 3001. Ids from different players stay apart
	/// while each player allocates fewer than 1000.
	/// </summary>
	private static int vehicleCounter = 1;

	/// <summary>
	/// Add throws on a repeated id.
	/// </summary>
	private static Dictionary<int, GameObject> indexedPoints = new Dictionary<int, GameObject>(); 

	/// <summary>
	/// Keyed by actor id, so each actor has at most one entry.
	/// </summary>
	private static Dictionary<int, PhotonHelicopterBase> helicopters = new Dictionary<int, PhotonHelicopterBase>();

	/// <summary>
	/// Keyed by the parking's transform position at the time it registered.
	/// </summary>
	private static Dictionary<Vector3, FortifyPositionDetails> vehicleFortifyPosition = new Dictionary<Vector3, FortifyPositionDetails>();

	// ------- NETWORK DEFINITIONS begin
	private static byte NETWORK_SOLDIER_ID       = 201;
	private static byte NETWORK_OFFENDER         = 202;
	private static byte NETWORK_FROM_GROUND      = 203;
	private static byte NETWORK_DEATH_DATA       = 204;
	private static byte NETWORK_SOLDIER_POSITION = 205;
	private static byte NETWORK_DAMAGE_AMOUNT    = 206;
	private static byte NETWORK_WARRIOR_INFO     = 207;
	private static byte NETWORK_VEHICLE_INFO     = 208;
	private static byte NETWORK_SOLDIER_DESTINATION = 209;
	private static byte NETWORK_POSITION_DATA    = 210;
	private static byte NETWORK_POSITION_TEAM    = 211;
	private static byte NETWORK_VEHICLE_ID       = 212;
	private static byte NETWORK_BY_DEPLOYED      = 213;
	private static byte NETWORK_WARRIOR_DESTINATION = 214;
	private static byte NETWORK_TIME_PERIOD      = 215;
	private static byte NETWORK_SANDBOX_MESSAGE  = 216;
	private static byte NETWORK_CHATTER          = 217;
	private static byte NETWORK_CARGO            = 218;
	private static byte NETWORK_VEHICLE_LANDING  = 219;
	private static byte NETWORK_HELICOPTER_ID    = 220;
	private static byte NETWORK_EVAC_STATUS      = 221;
	private static byte NETWORK_CLEANUP_TIMER    = 222;
	private static byte NETWORK_VEHICLE_CLEANUP  = 223;
	// network updates ids
	internal const int UPDATE_DROP = 1;
	internal const int UPDATE_DEAD = 2;
	internal const int UPDATE_ARRIVAL = 3;
	internal const int UPDATE_LESS_SOLDIERS = 4;
	internal const int UPDATE_SP = 5;
	internal const int UPDATE_VEHICLE_PRODUCE = 6;
	internal const int UPDATE_VEHICLE_DEAD = 7;
	internal const int UPDATE_VEHICLE_ORDERS = 8;
	internal const int UPDATE_VEHICLE_POSITION = 9;
	internal const int UPDATE_WARRIOR_MESSAGE = 10;
	internal const int UPDATE_WARRIOR_RUN_TO = 11;
	internal const int UPDATE_WARRIOR_STAY_HERE = 12;
	internal const int UPDATE_WARRIOR_PICK_UP = 13;
	internal const int UPDATE_SANDBOX_MESSAGE = 14;
	internal const int UPDATE_RESTORE_POSITION = 15;
	internal const int UPDATE_TIMER_SYNC = 16; // is also used by non-sandbox
	internal const int UPDATE_CHATTER = 17;
	internal const int UPDATE_CARGO = 18;
	internal const int UPDATE_VEHICLE_LANDING = 19;
	internal const int UPDATE_SOLDIER_EVAC = 20;
	internal const int UPDATE_SOLDIER_MASS_EVAC = 21;
	internal const int UPDATE_SOLDIER_EVAC_DONE = 22;
	internal const int UPDATE_CLEANUP_TIMER = 23;
	// ------- NETWORK DEFINITIONS end

	private void Update()
	{
		// Point tick once per pointCooldown, and only in points-based maps. Every peer refreshes
		// the temporary sums, but only the leading actor adds real points.
		if(Time.time > nextPointCount)
		{
			nextPointCount = Time.time + pointCooldown;
			if (pointsBasedMode)
				RecalculateTeamPoints(IsLeading());
		}

		// Every sendCooldown the leader broadcasts the points. Every peer then re-keys its
		// obscured values, which changes how they are stored in memory but not their value.
		if (Time.time > nextSendTime)
		{
			nextSendTime = Time.time + sendCooldown;
			if (LeadingActor())
				SendTeamPoints();
			
			Team1Points      .RandomizeCryptoKey();
			Team2Points      .RandomizeCryptoKey();
			Team1Temporary   .RandomizeCryptoKey();
			Team2Temporary   .RandomizeCryptoKey();
			BattleEndUnityTime.RandomizeCryptoKey();
		}
		// Every three seconds the zone relations are refreshed. While the timer runs, the leader
		// also pushes the remaining seconds to its own finish timer and to the other peers.
		if(Time.time > updateZoneRelationsTime)
		{
			updateZoneRelationsTime = Time.time +updateZoneRelationsCooldown;
			UpdateLandingZoneRelations();
			if(LeadingActor() && !IsTimerExpired())
			{
				PhotonStarter.Ref.UpdateFinishTimer((float)BattleEndUnityTime - Time.time);
				SendTimerSync((float)BattleEndUnityTime - Time.time);
			}
		}
	}
	/// <summary>
	/// Time.time moments at which the next tick of each kind in Update fires. They start at 0, so
	/// each tick fires on the first frame.
	/// </summary>
	private float nextPointCount;
	private float nextSendTime;
	private float updateZoneRelationsTime;
	private float pointCooldown = 1.0f;
	private float sendCooldown  = 3.0f;
	private float updateZoneRelationsCooldown = 3.0f;
	/// <summary>
	/// Both are filled by MapReporting. mapMaxHeight is returned by GetCurrentMaxHeight.
	/// </summary>
	private  static string mapName = "";
	private static float  mapMaxHeight = 172.0f;
	/// <summary>
	/// Turned on per map by MapReporting and off again by FlushBattlefield.
	/// </summary>
	private static bool pointsBasedMode = false;

	/// <summary>
	/// Reused buffers that collect ids first, so evacuatedOnBoard is never changed while its keys
	/// are being enumerated.
	/// </summary>
	private static List<int> evacuationRemoveBuffer = new List<int>();
	private static List<int> deadEvacueesBuffer = new List<int>();

	/// <summary>
	/// Matches any scene whose name contains "lobby" in any letter case, and then wipes all static
	/// state.
	/// </summary>
	private void OnActiveSceneChanged (Scene previousScene, Scene currentScene)
	{
		if (currentScene.name.ToLower().Contains("Lobby".ToLower()))
		{
			FlushBattlefield();
		}
	}

	/// <summary>
	/// Resets the state held on the objects themselves before FullClearBattlefield empties the
	/// registry. Parking spots are kept but lose their holders. Unlike FlushBattlefield, this
	/// leaves the evacuation lists and the id counters alone.
	/// </summary>
	public static void ClearBattlefield()
	{
		foreach (SoldierPosition sp in (soldierPosition.Values)){
			sp.ClearStatus();
		}
		foreach (LandingZone lz in (landingZones.Values)){
			lz.ClearStatus();
		}
		// clear vehicles
		foreach (Vehicle vehicle in vehicles.Values)
		{
			vehicle.Clear();
		}
		// Keys are copied to an array first, because assigning to an entry while enumerating Keys
		// would invalidate the enumerator.
		foreach (var k in vehicleFortifyPosition.Keys.ToArray())
		{
			vehicleFortifyPosition[k] = FortifyPositionDetails.Empty(vehicleFortifyPosition[k].ParkingSource);
		}

		FullClearBattlefield();
	}

	/// <summary>
	/// Like ClearBattlefield, but the parking spots and their extensions are dropped as well.
	/// </summary>
	public static void UnloadBattlefield()
	{
		ClearBattlefield();
		VehicleParking.ClearExtensions();
		vehicleFortifyPosition.Clear();
	}

	/// <summary>
	/// The id counters must be seeded per player before any local spawn, or ids from different
	/// players would collide.
	/// </summary>
	public static void RoundStart()
	{
		// need to match up the compiled ids here.
		airborneCounter = 1;
		vehicleCounter = 1;
		if (PhotonStarter.Ref != null)
		{
			airborneCounter = PhotonStarter.Ref.LocalPlayerId() * 1000 + 1;
			vehicleCounter  = PhotonStarter.Ref.LocalPlayerId() * 1000 + 1;
		}

		// Only the leader sets the end time. Other peers get it through UPDATE_TIMER_SYNC or the
		// full battlefield info.
		if (IsLeading())
		{
			if (MapDescriptor.Ref != null)
			{
				// Sets the end time in two clocks: Time.time seconds for IsTimerExpired and
				// wall-clock minutes for BattleEndTime.
				BattleEndUnityTime = Time.time + MapDescriptor.Ref.GetModeTimerSeconds();
				BattleEndTime = DateTime.Now.AddMinutes(MapDescriptor.Ref.GetModeTimerMinutes());
			}
			else
			{
				// Without a map descriptor the end equals the current time, so IsTimerExpired
				// becomes true as soon as Time.time advances.
				BattleEndUnityTime = Time.time;
				BattleEndTime = DateTime.Now.AddMinutes(9999);
			}
		}
		Team1Points = 0;
		Team2Points = 0;
	}
	
	/// <summary>
	/// Full reset: mode flag, evacuation bookkeeping, counters back to 1 until RoundStart reseeds
	/// them, parking spots, then the shared clear.
	/// </summary>
	public static void FlushBattlefield()
	{
		pointsBasedMode = false;

		evacuatedOnBoard.Clear(); 
		recentlyEvacuatedWarriors.Clear();
		recentlyCrashedEvacuees.Clear();

		airborneCounter = 1;
		vehicleCounter  = 1;

		VehicleParking.ClearExtensions();
		vehicleFortifyPosition.Clear();
		FullClearBattlefield();
	}

    /// <summary>
    /// Notifies the notification center about every zone and warrior before the dictionaries are
    /// cleared, so listeners can drop their references. It leaves BattleEndUnityTime at -1, meaning
    /// no timer, and BattleEndTime one year past DateTime's default.
    /// </summary>
    private static void FullClearBattlefield()
    {
        helicopters.Clear();
        soldierPosition.Clear();
        CargoSystem.ClearCargo();
        foreach (LandingZone lz in landingZones.Values)
        {
            BattlefieldNotificationCenter.OnLandingZoneWasDeleted(lz);
        }

        landingZones.Clear();

        foreach (KeyValuePair<int, WarriorController> pair in warriors)
        {
            BattlefieldNotificationCenter.OnWarriorWasDeleted(pair.Value);
        }

        warriors.Clear();
        WarriorsCounter.RemoveAllWarriors();
        warriorsInsideLZ.Clear();
        runningWarriors.Clear();
        landingZonesPositionsInside.Clear();
        TemporaryPaths.Clear();
        pickUpWarriorsCallbacks.Clear();
        vehicles.Clear();
        KnownCarriers.Clear();

        Team1Points       = 0;
        Team2Points       = 0;
        BattleEnded       = false;
        BattleEndUnityTime = -1;
        BattleEndTime     = new DateTime().AddYears(1);
    }

    /// <summary>
    /// Zones must be registered before the soldier positions inside them. RegisterSoldierPosition
    /// only links a position to zones that already exist. If the notification center is missing,
    /// the zone still stays registered; only that notification is skipped.
    /// </summary>
    public static void RegisterLandingZone(string name, LandingZone lz)
	{
		landingZones.Add(name, lz);
		OnLandingZonesChanged(landingZones);
		if (BattlefieldNotificationCenter.Instance == null)
		{
			Debug.LogWarning("BattlefieldNotificationCenter.Instance == null");
			return;
		}

		BattlefieldNotificationCenter.OnLandingZoneWasAdded(lz);
	}


	/// <summary>
	/// Add throws if two positions share the same world position. After linking, any deferred
	/// network data is applied and zone ownership is recomputed.
	/// </summary>
	public static void RegisterSoldierPosition(Vector3 pos, SoldierPosition sp)
	{
		soldierPosition.Add(pos, sp);

		foreach (LandingZone lz in landingZones.Values)
		{
			if (lz.IsInsideLZ(pos))
			{
				if (!landingZonesPositionsInside.ContainsKey(lz))
				{
					landingZonesPositionsInside.Add(lz, new List<SoldierPosition>());
				}
					
				landingZonesPositionsInside[lz].Add(sp);
				// A VehiclePoint inside a zone switches that zone's view to Dock once. Zones that
				// are already Dock are left alone.
				if (sp is VehiclePoint && lz.viewType != LandingZone.ViewType.Dock)
				{
					lz.ChangeViewType(LandingZone.ViewType.Dock);
					if (BattlefieldNotificationCenter.Instance == null)
					{
						Debug.LogWarning("BattlefieldNotificationCenter.Instance == null");
						// Skips only the notification. The view type has already changed.
						continue;
					}
					BattlefieldNotificationCenter.OnLandingZoneWasChanged(lz);
				}
			}
		}

		// Info that arrived in the full battlefield snapshot before this position existed is
		// applied now and then discarded.
		if (soldierPositionNetworkData.ContainsKey(pos))
		{
			Debug.Log("Battlefield.RegisterSoldierPosition have delayed network initialization for " + pos);
			sp.SetupByInfo(soldierPositionNetworkData[pos]);
			soldierPositionNetworkData.Remove(pos);
		}

		UpdateLandingZoneRelations();
	}


	/// <summary>
	/// Only an exact key match removes the position. It is then taken out of every zone list it
	/// appears in.
	/// </summary>
	public static void DestroySoldierPosition(Vector3 pos, SoldierPosition sp)
	{
		Debug.Log("destroying soldier position at " + pos);
		if (soldierPosition.ContainsKey(pos))
		{
			Debug.Log("removing position at " + pos);
			soldierPosition.Remove(pos);
			foreach (LandingZone lz in landingZones.Values)
			{
				if (landingZonesPositionsInside.ContainsKey(lz))
				{
					if (landingZonesPositionsInside[lz].Contains(sp))
					{
						landingZonesPositionsInside[lz].Remove(sp);
					}
				}
			}
			UpdateLandingZoneRelations();
		}
	}

	public static void RegisterIndexedPoint(int id, GameObject point)
	{
		indexedPoints.Add(id, point);
	}

	/// <summary>
	/// A second parking at the same position is rejected with an error log, and the first keeps the
	/// spot.
	/// </summary>
	public static void RegisterVehicleFortifyPosition(VehicleParking parking)
	{
		if (vehicleFortifyPosition.ContainsKey(parking.transform.position))
		{
			Debug.LogErrorFormat("RegisterVehicleFortifyPosition double positioning from {0}", parking.name);
			return;
		}
		vehicleFortifyPosition.Add(parking.transform.position, FortifyPositionDetails.Empty(parking));
	}

	/// <summary>
	/// Pairs a free spot with its measured distance so the spots can be sorted in
	/// FindVehicleFortifyPosition.
	/// </summary>
	private class VehicleFortifySortingValue
	{
		public Vector3 pos;
		public FortifyPositionDetails details;
		public float distanceToParking;

		public VehicleFortifySortingValue(Vector3 v, FortifyPositionDetails det, float distance)
		{
			pos = v;
			details = det;
			distanceToParking = distance;
		}
	}

	/// <summary>
	/// Collects the spots free for the team whose parking lies within range of `at`, sorts them,
	/// and marks the winner as held by veh. Distance runs from `at` to the closest extension of
	/// each parking, not to the spot itself. Vector3.zero doubles as "nothing found", so a spot
	/// registered exactly at the origin is never returned or held.
	/// </summary>
	public static Vector3 FindVehicleFortifyPosition(Vehicle veh, Vector3 at, float range, EnhancedNationTeam team, bool isTank = false)
	{
		Vector3 res = Vector3.zero;

		var sortable = new List<VehicleFortifySortingValue>();
		foreach (KeyValuePair<Vector3, FortifyPositionDetails> pair in vehicleFortifyPosition)
		{
			FortifyPositionDetails details = pair.Value;
			if (details.IsAvailableFor(team))
			{
				Vector3 pos = pair.Key;

				// optimal position for our vehicle is the position closest to the union of parking presentation spline.
				// that's why we don't use the vehicle position in range estimation
				float distance = Vector3.Distance(VehicleParking.ClosestExtensionToParking(at, pos), at);
				if (distance > range) continue;
				
				sortable.Add(new VehicleFortifySortingValue(pos, details, distance));
			}
		}
		if (sortable.Count > 0)
		{
			// Tank spots and other spots form two groups, and distance only breaks ties within a
			// group. Example: spot A is a tank spot 40 away and spot B is not, 10 away. With
			// isTank true A comes first (0 against 1); with isTank false B comes first.
			sortable.Sort((VehicleFortifySortingValue p1, VehicleFortifySortingValue p2) =>
			{
				int goodIndex1 = p1.details.IsTankPositionFor(team) ? 0 : 1;
				int goodIndex2 = p2.details.IsTankPositionFor(team) ? 0 : 1;
				if (goodIndex1 == goodIndex2) return p1.distanceToParking.CompareTo(p2.distanceToParking);
				return isTank ? goodIndex1.CompareTo(goodIndex2) : goodIndex2.CompareTo(goodIndex1);
			});

			res = sortable.First().pos;
		}

		if (res != Vector3.zero)
		{
			vehicleFortifyPosition[res].TakenBy(team, veh);
		}

		return res;
	}

	public static bool IfFortifyPositionExist(Vector3 pos)
	{
		return vehicleFortifyPosition.ContainsKey(pos);
	}

	/// <summary>
	/// An unknown or already held spot only logs an error. Calling IsAvailableFor first also frees
	/// a spot whose holder has died.
	/// </summary>
	public static void TakeVehicleFortifyPosition(Vehicle veh, Vector3 pos, EnhancedNationTeam team)
	{
		if (vehicleFortifyPosition.ContainsKey(pos))
		{
			if (!vehicleFortifyPosition[pos].IsAvailableFor(team))
			{
				Debug.LogError("Cant TakeVehicleFortifyPosition cant find fortifyPosition " + pos + " its already taken by team " + team);
				return;
			}
			vehicleFortifyPosition[pos].TakenBy(team, veh);
		}
		else
		{
			Debug.LogError("TakeVehicleFortifyPosition cant find fortifyPosition " + pos + " for vehicle " + veh.name + " id " + veh.id + " from team " + team);
		}
	}

	/// <summary>
	/// An unknown position is ignored without a log.
	/// </summary>
	public static void FreeVehicleFortifyPosition(Vector3 pos, EnhancedNationTeam team)
	{
		if (vehicleFortifyPosition.ContainsKey(pos))
		{
			vehicleFortifyPosition[pos].FreedBy(team);
		}
	}

	/// <summary>
	/// Counts free spots whose XZ distance to the zone centre is at most zoneRadius. This is a
	/// plain radius test, not IsInsideLZ.
	/// </summary>
	public static int GetAmountOfFreeVehicleFortifyPositions(LandingZone lz, EnhancedNationTeam team)
	{
		int counter = 0;
		foreach (KeyValuePair<Vector3, FortifyPositionDetails> pair in vehicleFortifyPosition)
		{
			if (pair.Value.IsAvailableFor(team) && Vector2.Distance(pair.Key.GetXZ(), lz.transform.position.GetXZ()) <= lz.zoneRadius)
			{
				counter++;
			}
		}
		return counter;
	}
	
	/// <summary>
	/// Merges up to three sources of claims on each zone, in order: warriors standing inside,
	/// soldier positions inside, and fortified vehicles when the zone allows vehicle capture or
	/// reinforcement. The first claim sets the team, and a later claim from another team resets it
	/// to Unknown and marks the zone contested. Because team is then Unknown again, a further claim
	/// can set it once more while contested stays true.
	/// </summary>
	public static void UpdateLandingZoneRelations()
	{
		foreach (KeyValuePair<string, LandingZone> pair in landingZones)
		{
			var     lz             = pair.Value;
			var     team           = EnhancedNationTeam.Unknown;
			int     ownerId        = -1;
			bool    warriorChecked = false;
			bool    positionsAffectedByWarriors = false;
			int     aliveSoldiers  = 0;
			int aliveStandardSoldiers = 0;
			bool    contested      = false;

			foreach (KeyValuePair<int, LandingZone> kvp in warriorsInsideLZ)
			{
				int id = kvp.Key;
				LandingZone lz1 = kvp.Value;

				if (lz == lz1)
				{
					// warriorsInsideLZ and warriors must stay in step, or this indexer throws.
					// RemoveWarrior removes from both.
					WarriorController warrior = warriors[id];
					EnhancedNationTeam teamr   = warrior.TeamRelation();
					// A value above Unknown is read as "a team has already been chosen for this
					// zone".
					if (team > EnhancedNationTeam.Unknown && team != teamr)
					{
						team = EnhancedNationTeam.Unknown;
						contested = true;
					}
					else if (team <= EnhancedNationTeam.Unknown)
					{
						team = teamr;
						ownerId = warrior.OwnerID;
						warriorChecked = true;
					}
				}
			}
			if (landingZonesPositionsInside.ContainsKey(lz))
			{
				List<SoldierPosition> knownSoldiers = landingZonesPositionsInside[lz];
				for (int i = 0, iLen = knownSoldiers.Count; i < iLen; i++)
				{
					SoldierPosition sp = knownSoldiers[i];
					// The position's team is refreshed before it is read.
					sp.UpdateTeamStatus();
					var posteam = sp.GetTeam();

					// aliveSoldiers counts every position that is not a DynamicTurret, whatever
					// its team. It counts positions, not soldiers.
					if (sp is DynamicTurret == false)
					{
						aliveSoldiers++;
					}

					if (posteam != EnhancedNationTeam.Unknown)
					{
						if (team > EnhancedNationTeam.Unknown && team != posteam)
						{
							team = EnhancedNationTeam.Unknown;
							contested = true;
						}
						else if (team <= EnhancedNationTeam.Unknown && posteam > EnhancedNationTeam.Unknown)
						{
							// A position's capturer becomes the zone owner only if no warrior has
							// already set the team.
							team = posteam;
							ownerId = sp.CapturingPlayedID;
							positionsAffectedByWarriors = true;
						}
					}
					// The result depends on order: a position adds to aliveStandardSoldiers only
					// if it matches the team resolved at the moment it is visited.
					if (posteam != EnhancedNationTeam.Unknown && posteam == team)
					{
						positionsAffectedByWarriors = true;

						if (sp is DynamicTurret == false)
						{
							aliveStandardSoldiers++;
						}
					}
				}
			}

			// A vehicle counts only while fortified, with its fortify point inside the zone and
			// within 10 units of that point. lzHasCrew ends true when any such vehicle belongs to
			// the resolved team.
			if (lz.onlyVehicleCapture || lz.canBeReinforced)
			{
				var lzHasCrew = false;
				foreach (KeyValuePair<int, Vehicle> kvp in vehicles)
				{
					int id = kvp.Key;
					Vehicle veh = kvp.Value;

					if (veh.IsFortified() && lz.IsInsideLZ(veh.GetFortifyPosition()) && veh.DistanceToFortifyPosition() <= 10.0f)
					{
						EnhancedNationTeam teamr = veh.TeamRelation();
						if (lz.onlyVehicleCapture)
						{
							if (team > EnhancedNationTeam.Unknown && team != teamr)
							{
								team = EnhancedNationTeam.Unknown;
								contested = true;
							}
							else
							{
								if (team <= EnhancedNationTeam.Unknown)
								{
									team = teamr;
								}
								if (teamr == team)
								{
									lzHasCrew = true;
								}
							}
						}
						else if (lz.canBeReinforced)
						{
							if (team > EnhancedNationTeam.Unknown && team != teamr)
							{
								team = EnhancedNationTeam.Unknown;
								contested = true;
							}
							else
							{
								if (team <= EnhancedNationTeam.Unknown)
								{
									team = teamr;
								}
								if (teamr == team)
								{
									lzHasCrew = true;
								}
							}
						}
					}
				}
				lz.ChangeReinforced(lzHasCrew);
			}

			// Positions, warriors, owner and contest flag are pushed to the zone in this order on
			// every pass, even if nothing changed.
			lz.SetPositionsStatus(positionsAffectedByWarriors, aliveStandardSoldiers, aliveSoldiers);

			lz.SetWarriorsStatus(warriorChecked);
			lz.ChangeTeam(team, ownerId);
			lz.SetContestedStatus(contested);
		}
	}

	/// <summary>
	/// Returns the first zone in dictionary order that contains the point. With overlapping zones
	/// the result depends on registration order.
	/// </summary>
	private static LandingZone FindLandingZoneForPoint(Vector3 point)
	{
		foreach (LandingZone lz in landingZones.Values)
		{
			if (lz.IsInsideLZ(point))
			{
				return lz;
			}
		}
		return null;
	}

	private static LandingZone FindLandingZoneForPosition(SoldierPosition sp)
	{
		foreach (LandingZone lz in landingZonesPositionsInside.Keys)
		{
			if (landingZonesPositionsInside[lz].Contains(sp))
			{
				return lz;
			}
		}
		return null;
	}
	/// <summary>
	/// Keeps only zones owned by byTeam, sorts them by XZ distance, then picks at random among the
	/// nearest two. Example: zones at 50, 80 and 120 give the 50 or the 80 zone with equal chance,
	/// because the int Random.Range excludes its upper bound. Returns null if the team owns no
	/// zone.
	/// </summary>
	public static LandingZone GetLandingZoneCloseBy(Vector3 toPosition, EnhancedNationTeam byTeam)
	{
		var    sortableList = new List<LandingZone>(landingZones.Values);
		sortableList = sortableList.FindAll(lz => lz.team == (int)byTeam);
		if (sortableList.Count == 0)
		{
			return null;
		}
		sortableList.Sort((lz1,lz2) => (Vector2.Distance(toPosition.GetXZ(), lz1.transform.position.GetXZ()).CompareTo(Vector2.Distance(toPosition.GetXZ(), lz2.transform.position.GetXZ()))));
		var minNumber = Mathf.Min(2, sortableList.Count);
		var randomInListNumber = Random.Range(0, minNumber);

		return sortableList[randomInListNumber];
	}

	public static bool PossibleCapturePointAt(Vector3 pos, EnhancedNationTeam team, int warriorType)
	{
		if (FindSoldierPositionAt(pos, team, warriorType) != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Vector3.zero means no destination, which is always the answer outside sandbox games.
	/// </summary>
	public static Vector3 GetTemporaryDestinationForRegularSoldier(Vector3 pos, EnhancedNationTeam team, float radius)
	{
		if (IsSandboxGame())
		{
			return SandboxMissionMaster.Instance.GetPositionForRegularSoldier(pos, radius, team);
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Returns the first position that wants a soldier of this team and type, taken from the first
	/// zone available to the team that contains pos.
	/// </summary>
	public static SoldierPosition FindSoldierPositionAt(Vector3 pos, EnhancedNationTeam team, int warriorType)
	{
		foreach (string lzName in landingZones.Keys)
		{
			LandingZone lz = landingZones[lzName];
			if (lz.IsAvailableToTeam(team))
			{
				if (lz.IsInsideLZ(pos) && landingZonesPositionsInside.ContainsKey(lz))
				{
					foreach(SoldierPosition sp in landingZonesPositionsInside[lz])
					{
						if(sp.InNeedOfSoldiers(team, warriorType))
						{
							return sp;
						}
					}
				}
			}
		}
		return null;
	}
	public static List<SoldierPosition> GetSoldierPositionsIn(string lzname)
	{
		return GetSoldierPositionsIn(GetLandingZone(lzname));
	}

	/// <summary>
	/// The zone must have at least one registered position, or the indexer throws. An unknown name
	/// gives null, which the dictionary rejects.
	/// </summary>
	public static List<SoldierPosition> GetSoldierPositionsIn(LandingZone lz)
	{
		return landingZonesPositionsInside[lz];
	}

	/// <summary>
	/// A drop outside every zone is allowed. Inside, every zone containing pos must be available to
	/// the team.
	/// </summary>
	public static bool PossibleFreeDropAt(Vector3 pos, EnhancedNationTeam team)
	{
		foreach (string lzname in landingZones.Keys)
		{
			LandingZone lz = landingZones[lzname];
			if (lz.IsInsideLZ(pos))
			{
				if (!lz.IsAvailableToTeam(team))
				{
					return false;
				}
			}
		}
		return true;
	}

	public static LandingZone GetLandingZone(string name)
	{
		if (landingZones.ContainsKey(name))
		{
			return landingZones[name];
		}
		return null;
	}

	/// <summary>
	/// inProximity switches the test from IsInsideLZ to IsInProximity. The first matching zone
	/// available to the team wins.
	/// </summary>
	public static LandingZone GetLandingZoneAt(EnhancedNationTeam team, Vector3 position, bool inProximity = false)
	{
		foreach (string lzname in landingZones.Keys)
		{
			LandingZone lz = landingZones[lzname];
			if (lz.IsAvailableToTeam(team))
			{
				if (inProximity)
				{
					if (lz.IsInProximity(position))
					{
						return lz;
					}
				}
				else
				{
					if (lz.IsInsideLZ(position))
					{
						return lz;
					}
				}
			}
		}
		return null;
	}

	public static SoldierPosition GetSoldierPosition(Vector3 pos)
	{
		if (soldierPosition.TryGetValue(pos, out var result))
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Both appear methods register by actor id, and a second registration for the same actor is
	/// logged and ignored.
	/// </summary>
	public static void LocalHelicopterAppeared(PhotonHelicopterBase phb)
	{
		if (helicopters.ContainsKey(phb.GetActorId()))
		{
			Debug.LogError("Battlefield.LocalHelicopterAppeared() already have helicopter #" + phb.GetActorId());
			return;
		}
		helicopters.Add(phb.GetActorId(), phb);
	}

	public static void RemoteHelicopterAppeared(PhotonHelicopterBase phb)
	{
		if (helicopters.ContainsKey(phb.GetActorId()))
		{
			Debug.LogError("Battlefield.RemoteHelicopterAppeared() already have helicopter #" + phb.GetActorId());
			return;
		}
		helicopters.Add(phb.GetActorId(), phb);
	}

	/// <summary>
	/// Evacuees aboard are moved to the crashed list before the helicopter leaves the registry.
	/// </summary>
	public static void HelicopterDisappered(PhotonHelicopterBase phb)
	{
		if (helicopters.ContainsKey(phb.GetActorId()))
		{
			RemoveEvacueesFromDeadHelicopter(phb.GetActorId());
			helicopters.Remove(phb.GetActorId());
		}
		else
		{
			Debug.LogError("Battlefield.HelicopterDisappered() didnt have helicopter #" + phb.GetActorId());
		}
	}

	/// <summary>
	/// Gives each known warrior its own random delay in [minTimer, maxTimer] and sends the matching
	/// ids and delays as parallel arrays, so every peer cleans up at the same moment. Example: ids
	/// [5, 9, 12] with 9 unknown send [5, 12] with two delays.
	/// </summary>
	public static void LocalSoldierMassCleanup(List<int> warriorList, float minTimer, float maxTimer)
	{
		List<float> cleanupTimes = new List<float>();
		List<int> sentIds = new List<int>();
		foreach (int warriorId in warriorList)
		{
			if (warriors.ContainsKey(warriorId))
			{
				float r = UnityEngine.Random.Range(minTimer, maxTimer);
				warriors[warriorId].CleanupAfter(r);
				cleanupTimes.Add(r);
				sentIds.Add(warriorId);
			}
		}
		SendMassWarriorCleanup(sentIds, cleanupTimes);
	}

	/// <summary>
	/// Same as the warrior cleanup, but for vehicles. ReceiveNetworkCleanup tells the two apart by
	/// the vehicle flag.
	/// </summary>
	public static void LocalVehicleMassCleanup(List<int> vehicleList, float minTimer, float maxTimer)
	{
		List<float> cleanupTimes = new List<float>();
		List<int> sentIds = new List<int>();
		foreach (int vehicleId in vehicleList)
		{
			if (vehicles.ContainsKey(vehicleId))
			{
				float r = UnityEngine.Random.Range(minTimer, maxTimer);
				vehicles[vehicleId].CleanupAfter(r);
				cleanupTimes.Add(r);
				sentIds.Add(vehicleId);
			}
		}
		SendMassVehicleCleanup(sentIds, cleanupTimes);
	}

	/// <summary>
	/// Routed through the singleton instance because the staggered group spawn runs as a coroutine.
	/// </summary>
	public static void LocalSoldierDrop(Vector3 position, Vector3 destination, Quaternion rotation, EnhancedNationTeam team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, float cleanupTimer = 0f)
	{
		JEMSingletonBehaviour<Battlefield>.Instance.StartSoldierSpawn(position, destination, rotation, team, type, playerID, variant, invulnerableTill, cleanupTimer);
	}

	public static WarriorController LocalSoldierImmediateDrop(Vector3 position, Vector3 destination, Quaternion rotation, EnhancedNationTeam team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, bool isEvacuee = false)
	{
		return LocalSoldierSingularSpawn (position, destination, rotation, team, type, playerID, variant, invulnerableTill, isEvacuee);
	}

	/// <summary>
	/// Reserves consecutive ids. Example: with the counter at 2001 and amount 3, it appends 2001,
	/// 2002 and 2003 and leaves the counter at 2004.
	/// </summary>
	public static void GenerateSoldierIDs(int amount, List<int> resultIDs)
	{
		for (int i = 0; i < amount; i++)
		{
			resultIDs.Add (airborneCounter++);
		}
	}

	/// <summary>
	/// Spawns warriors under ids reserved beforehand, with no destination, no drop message and no
	/// combat log entry, so other peers do not learn of them through this call. Asking for more
	/// warriors than the prefab holds logs an error and spawns only the prefab's count.
	/// </summary>
	public static void LocalSoldierSilentSpawn(Vector3 position, Quaternion rotation, EnhancedNationTeam team, int type, int[] warriorIDs)
	{
		int amountOfWarriorsToSpawn = warriorIDs.Length;

		int amountInPrefab = JEMSingletonBehaviour<HelicopterLoader>.Instance.GetWarriorsInPrefabAmount(type);
		if (amountOfWarriorsToSpawn > amountInPrefab)
		{
			Debug.LogError("Trying to silent spawn more soldiers of type " + type + " (" + amountOfWarriorsToSpawn + ") then there is in prefab: " + amountInPrefab);
			amountOfWarriorsToSpawn = amountInPrefab;
		}

		for (int i = 0; i < amountOfWarriorsToSpawn; i++)
		{
			int variant = PlayerData.GetDefaultSoldierVariantForThisGame(type, team);
			var warrior = JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadSingleWarrior(type, position, rotation, variant);

			var id = warriorIDs[i];
			warrior.InitializeWarrior(id, team, type, i, PhotonStarter.Ref.LocalPlayerId(), 0);
			AddWarrior(id, warrior);
		}
	}

	private void StartSoldierSpawn (Vector3 position, Vector3 destination, Quaternion rotation, EnhancedNationTeam team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, float cleanupTimer = 0f)
	{
		StartCoroutine (LocalSoldierSpawnRoutine(position, destination, rotation, team, type, playerID, variant, invulnerableTill, cleanupTimer));
	}

	/// <summary>
	/// The target position is looked up once, at the drop point and only for regular soldiers, and
	/// every warrior of the group then runs to it. Without a target, only warrior 0 computes a
	/// destination and the rest reuse it. Each warrior is sent and registered as it lands, with
	/// SoldierGroupDropPause between them.
	/// </summary>
	private IEnumerator LocalSoldierSpawnRoutine(Vector3 position, Vector3 destinationPoint, Quaternion rotation, EnhancedNationTeam team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, float cleanupTimer = 0f)
	{
		SoldierPosition targetSP = GetSoldierPositionForType(type, position, team);
		Vector3         destination = position;
		if (variant == 0)
		{
			variant = PlayerData.GetDefaultSoldierVariantForThisGame(type, team);
		}

		int   total = JEMSingletonBehaviour<HelicopterLoader>.Instance.GetWarriorsInPrefabAmount(type);
		for (int i = 0; i < total; i++)
		{
			var warrior = JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadSingleWarrior(type, position, rotation, variant);
			var id = airborneCounter++;

			if (targetSP != null)
			{
				destination = targetSP.transform.position;
				SoldierRunToPosition(id, targetSP, team, playerID);
			}
			else if (i == 0)
			{
				// A zero destinationPoint means none was given. The warrior then heads 3–6 units
				// ahead and up to 5 units to either side of where it landed.
				if (destinationPoint == Vector3.zero)
				{
					destination = warrior.transform.position + warrior.transform.TransformDirection(Vector3.forward) * Random.Range(3.0f, 6.0f) + warrior.transform.TransformDirection(Vector3.right) * Random.Range(-5.0f, 5.0f);
				}
				else
				{
					// Scatters around the requested point by up to DeployTrooperDelta in X and in
					// Z.
					var delta = JEMSingletonBehaviour<MatchLogic>.Instance.DeployTrooperDelta;
					destination = destinationPoint + Vector3.forward * Random.Range(-delta, delta) + Vector3.right * Random.Range(-delta, delta);
				}
			}
			warrior.InitializeWarrior (id, team, destination, type, i, playerID, 0, variant, false, cleanupTimer);
			if (invulnerableTill > 0)
			{
				warrior.SetInvulnerabilityTill(invulnerableTill);
			}
			// Only drops made by this player are written to the combat log.
			if (playerID == ActorId())
			{
				CombatLog.AddEvent(new CombatLog.SoldierDeployed(type));
			}

			SendSoldierDrop(warrior);
			AddWarrior(id, warrior);

			if (i != total - 1) { yield return new WaitForSeconds(SoldierGroupDropPause); }
		}
	}

	/// <summary>
	/// Spawns exactly one warrior and returns it, or returns null before loading anything if the
	/// prefab for this type holds more than one.
	/// </summary>
	private static WarriorController LocalSoldierSingularSpawn(Vector3 position, Vector3 destinationPoint, Quaternion rotation, EnhancedNationTeam team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, bool isEvacuee = false)
	{
		SoldierPosition targetSP    = null;
		Vector3         destination = position;
		if (variant == 0)
		{
			variant = PlayerData.GetDefaultSoldierVariantForThisGame(type, team);
		}

		int   total = JEMSingletonBehaviour<HelicopterLoader>.Instance.GetWarriorsInPrefabAmount(type);
		if (total > 1)
		{
			return null;
		}

		var warrior = JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadSingleWarrior(type, position, rotation, variant);
		var id = airborneCounter++;

		if (targetSP != null)
		{
			destination = targetSP.transform.position;
			SoldierRunToPosition(id, targetSP, team, playerID);
		}
		else if (destinationPoint == Vector3.zero)
		{
			destination = warrior.transform.position + warrior.transform.TransformDirection(Vector3.forward) * Random.Range(3.0f, 6.0f) + warrior.transform.TransformDirection(Vector3.right) * Random.Range(-5.0f, 5.0f);
		}
		else
		{
			var delta = JEMSingletonBehaviour<MatchLogic>.Instance.DeployTrooperDelta;
			destination = destinationPoint + Vector3.forward * Random.Range(-delta, delta) + Vector3.right * Random.Range(-delta, delta);
		}
		warrior.InitializeWarrior (id, team, destination, type, 0, playerID, 0, variant, false, 0f);
		if (isEvacuee)
		{
			// The evacuee mark is applied before the drop is sent and registered.
			warrior.MarkForEvac(false);
		}
		if (invulnerableTill > 0)
		{
			warrior.SetInvulnerabilityTill(invulnerableTill);
		}
		if (playerID == ActorId())
		{
			CombatLog.AddEvent(new CombatLog.SoldierDeployed(type));
		}

		SendSoldierDrop(warrior);
		AddWarrior(id, warrior);
		return warrior;
	}

	/// <summary>
	/// Painted-for and cleanup timer are optional and default to 0. The evacuee flag must be
	/// present for the cast. No variant is read, so the overload's default of 0 is passed.
	/// </summary>
	private static void NetworkSoldierDrop(int id, Hashtable data)
	{
		NetworkSoldierDrop(id,
		                   (Vector3)data[WarriorController.NETWORK_POSITION],
		                   (Vector3)data[WarriorController.NETWORK_DESTINATION],
		                   (EnhancedNationTeam)((int)data[WarriorController.NETWORK_TEAM]),
		                   (int)data[WarriorController.NETWORK_TYPE],
		                   (int)data[WarriorController.NETWORK_SUBTYPE],
		                   (int)data[WarriorController.NETWORK_OWNER],
		                   data.ContainsKey(WarriorController.NETWORK_PAINTED_FOR) ? (int)data[WarriorController.NETWORK_PAINTED_FOR] : 0,
		                   isEvacuee: (bool)data[WarriorController.NETWORK_IS_EVACUEE],
		                   cleanupTimer: data.ContainsKey(WarriorController.NETWORK_CLEANUP_TIMER) ? (float)data[WarriorController.NETWORK_CLEANUP_TIMER] : 0.0f);
	}

	private static void NetworkSoldierDrop(int id, Vector3 position, Vector3 destination, EnhancedNationTeam team, int type, int subType, int ownerID, int paintedFor, int variant = 0, bool isEvacuee = false, float cleanupTimer = 0.0f)
	{
		// A repeated drop for an id that is already known is logged and ignored.
		if (warriors.ContainsKey(id) == true)
		{
			Debug.LogError("Battlefield.NetworkSoldierDrop soldier " + id + " already exists!");
			return;
		}

		WarriorController warrior = JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadSingleWarrior(type, position, Quaternion.identity, variant);
		if (warrior != null)
		{
			// A runner is registered only when the destination is exactly a registered position.
			// This matches the sender, whose destination was set to that position's transform
			// position.
			SoldierPosition sp = GetSoldierPositionForDestination(type, destination);
			if (sp != null)
			{
				SoldierRunToPosition(id, sp, team, ownerID);
			}
			warrior.InitializeWarrior(id, team, destination, type, subType, ownerID, paintedFor, variant, isEvacuee, cleanupTimer);
			AddWarrior(id, warrior);
		}
	}

	/// <summary>
	/// Updates the warriors known here and broadcasts one status per id with no helicopter ids, so
	/// receivers take the helicopter-0 path.
	/// </summary>
	public static void MultipleSoldiersDoNotRequireEvacAnymore(List<int> soldierList)
	{
		foreach (int id in soldierList)
		{
			if (warriors.ContainsKey(id))
			{
				warriors[id].EvacuationNotRequiredAnymore(false);
			}
		}
		SendSoldierMassEvac(soldierList, null, soldierList.ConvertAll(s => false));
	}

	public static void MultipleSoldiersRequireEvac(List<int> soldierList)
	{
		foreach (int id in soldierList)
		{
			if (warriors.ContainsKey(id))
			{
				warriors[id].MarkForEvac(false);
			}
		}
		SendSoldierMassEvac(soldierList, null, soldierList.ConvertAll(s => true));
	}

	/// <summary>
	/// Only the first boarding of a soldier is recorded and broadcast.
	/// </summary>
	public static void LocalSoldierEvacuated(int soldierId, int helicopterId)
	{
		if (!evacuatedOnBoard.ContainsKey(soldierId))
		{
			evacuatedOnBoard.Add(soldierId, helicopterId);
			SendSoldierEvac(soldierId, helicopterId, true);
		}
	}

	/// <summary>
	/// Only broadcasts. The local warrior's state is not touched here.
	/// </summary>
	public static void NetworkSoldierDoesNotRequireEvac(int soldierId)
	{
		SendSoldierEvac(soldierId, 0, false);
	}

	public static void NetworkSoldierRequiresEvac(int soldierId)
	{
		SendSoldierEvac(soldierId, 0, true);
	}

	/// <summary>
	/// The helicopter id is optional and becomes 0 when absent.
	/// </summary>
	private static void NetworkSoldierEvac(Hashtable data)
	{
		int soldierId = (int)data[NETWORK_SOLDIER_ID];
		int heliId = 0;
		if (data.ContainsKey(NETWORK_HELICOPTER_ID))
		{
			heliId = (int)data[NETWORK_HELICOPTER_ID];
		}
		bool evacStatus = (bool)data[NETWORK_EVAC_STATUS];
		NetworkSoldierEvac(soldierId, heliId, evacStatus);
	}

	/// <summary>
	/// Four cases. Status true with a helicopter records or overwrites the boarding. Status true
	/// without one marks the warrior as waiting for evacuation. Status false drops any boarding
	/// record, and without a helicopter it also clears the warrior's need for evacuation.
	/// </summary>
	private static void NetworkSoldierEvac(int soldierId, int helicopterId, bool evacStatus)
	{
		Debug.LogFormat("NetworkSoldierEvac soldier={0}, helicopter={1}, evac={2}", soldierId, helicopterId, evacStatus);
		if (evacStatus)
		{
			if (helicopterId != 0)
			{
				if (evacuatedOnBoard.ContainsKey(soldierId))
				{
					evacuatedOnBoard[soldierId] = helicopterId;
				}
				else 
				{
					evacuatedOnBoard.Add(soldierId, helicopterId);
				}
			}
			else if (warriors.ContainsKey(soldierId))
			{
				warriors[soldierId].MarkForEvac(false);
			}
		}
		else
		{
			if (evacuatedOnBoard.ContainsKey(soldierId))
			{
				evacuatedOnBoard.Remove(soldierId);
			}
			if (helicopterId == 0 && warriors.ContainsKey(soldierId))
			{
				warriors[soldierId].EvacuationNotRequiredAnymore(false);
			}
		}
	}

	/// <summary>
	/// The arrays are parallel, and the helicopter array is optional. Index i of each belongs to
	/// the same soldier.
	/// </summary>
	private static void NetworkSoldierMassEvac(Hashtable data)
	{
		List<int> soldierId = new List<int>((int[])data[NETWORK_SOLDIER_ID]);
		List<int> heliId = null;
		if (data.ContainsKey(NETWORK_HELICOPTER_ID))
		{
			heliId = new List<int>((int[])data[NETWORK_HELICOPTER_ID]);
		}
		List<bool> evacStatus = new List<bool>((bool[]) data[NETWORK_EVAC_STATUS]);
		for (int i = 0, iLen = soldierId.Count; i < iLen; i++)
		{
			NetworkSoldierEvac(soldierId[i], heliId != null ? heliId[i] : 0, evacStatus[i]);
		}
	}

	/// <summary>
	/// Moves everyone aboard this helicopter to the evacuated list and broadcasts their ids. The
	/// broadcast is sent even when the list is empty.
	/// </summary>
	public static void LocalEvacuationPerformed(int helicopterId)
	{
		evacuationRemoveBuffer.Clear();
		foreach (int soldierId in evacuatedOnBoard.Keys)
		{
			if (evacuatedOnBoard[soldierId] == helicopterId)
			{
				evacuationRemoveBuffer.Add(soldierId);
			}
		}
		foreach (int soldierId in evacuationRemoveBuffer)
		{
			recentlyEvacuatedWarriors.Add(soldierId);
			evacuatedOnBoard.Remove(soldierId);
		}

		Debug.LogFormat("LocalEvacuationPerformed for {0} soldiers", evacuationRemoveBuffer.Count);
		SendSoldierEvacFinished(evacuationRemoveBuffer);
	}

	public static void RemoveEvacueesFromDeadHelicopter(int helicopterId)
	{
		deadEvacueesBuffer.Clear();
		foreach (int soldierId in evacuatedOnBoard.Keys)
		{
			if (evacuatedOnBoard[soldierId] == helicopterId)
			{
				deadEvacueesBuffer.Add(soldierId);
			}
		}
		foreach (int soldierId in deadEvacueesBuffer)
		{
			evacuatedOnBoard.Remove(soldierId);
			Debug.LogFormat("RemoveEvacueesFromDeadHelicopter {0}, new crashed evacuee is {1}", helicopterId, soldierId);
			recentlyCrashedEvacuees.Add(soldierId);
		}
	}

	/// <summary>
	/// Mirrors LocalEvacuationPerformed on receiving peers. An update without soldier ids is
	/// ignored.
	/// </summary>
	private static void NetworkSoldierEvacFinish(Hashtable data)
	{
		Debug.LogFormat("NetworkSoldierEvacFinish received");
		if (data.ContainsKey(NETWORK_SOLDIER_ID))
		{
			List<int> soldierId = new List<int>((int[]) data[NETWORK_SOLDIER_ID]);
			foreach (int s in soldierId)
			{
				recentlyEvacuatedWarriors.Add(s);
				evacuatedOnBoard.Remove(s);
			}

			Debug.LogFormat("NetworkSoldierEvacFinish for {0} soldiers", soldierId.Count);
		}
	}

	/// <summary>
	/// Only regular soldiers look for a position to man.
	/// </summary>
	private static SoldierPosition GetSoldierPositionForType(int warriorType, Vector3 position, EnhancedNationTeam team)
	{
		if (warriorType == (int)WarriorController.WarriorType.WARRIOR_TYPE_REGULAR_SOLDIER)
		{
			return FindSoldierPositionAt(position, team, warriorType);
		}
		return null;
	}

	private static SoldierPosition GetSoldierPositionForDestination(int warriorType, Vector3 destination)
	{
		if (warriorType == (int)WarriorController.WarriorType.WARRIOR_TYPE_REGULAR_SOLDIER)
		{
			if (soldierPosition.ContainsKey(destination))
			{
				return (SoldierPosition)soldierPosition[destination];
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Counts this player's own warriors of the type, plus friendly warriors of any type that need
	/// evacuation, within maxDistance on XZ. For snipers it also adds the soldiers inside this
	/// player's living turrets nearer than maxDistance.
	/// </summary>
	public static int CountMySuitableWarrior(Vector3 position, float maxDistance, int type)
	{
		int count = 0;
		foreach (KeyValuePair<int, WarriorController> pair in warriors)
		{
			WarriorController warrior = pair.Value;
			if ((warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId() && warrior.type == type) || (warrior.GetTeam() == PlayerData.CurrentTeam && warrior.RequiresEvac()))
			{
				if (warrior.transform.position.Distance2DXZ(position) <= maxDistance)
				{
					count++;
				}
			}
		}

		if (type == (int)WarriorController.WarriorType.WARRIOR_TYPE_SNIPER)
		{
			foreach(var s in JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.Turrets)
			{
				if (s.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId() && !s.IsDead() && position.Distance2DXZ(s.transform.position) < maxDistance)
				{
					count += s.GetSoldiersInside();
				}	
			}
		}
		return count;
	}

	public static int CountEvacueesAround(Vector3 position, float maxDistance)
	{
		int count = 0;
		foreach (KeyValuePair<int, WarriorController> pair in warriors)
		{
			WarriorController warrior = pair.Value;
			if (warrior.GetTeam() == PlayerData.CurrentTeam && warrior.RequiresEvac())
			{
				if (warrior.transform.position.Distance2DXZ(position) <= maxDistance)
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Warriors in pick-up whose controller is gone are skipped. When asked for regular soldiers,
	/// evacuees of any type count too.
	/// </summary>
	public static int CountMyPickingUpWarriors(int type)
	{
		int count = 0;
		foreach(int warriorId in pickUpWarriorsCallbacks.Keys)
		{
			WarriorController warrior;
			if (warriors.TryGetValue(warriorId, out warrior) && (warrior.type == type || (type == (int)WarriorController.WarriorType.WARRIOR_TYPE_REGULAR_SOLDIER && warrior.RequiresEvac())))
			{
				count++;
			}
		}
		return count;
	}
	/// <summary>
	/// Reused between calls by PickUpSoldierStart, which clears it first.
	/// </summary>
	private static List<int> TempIDsStorage = new List<int>();
	/// <summary>
	/// Picks the nearest sitting candidate that is not already running, which is either one of this
	/// player's non-regular warriors or a friendly evacuee, as long as its seats allow one more.
	/// Then any of this player's turrets that is closer and fits replaces the choice. The chosen
	/// turret is despawned locally and its soldier ids go into warriorIDs. Returns true when
	/// something was chosen.
	/// </summary>
	public static bool GetWarriorIDForPickUp(Vector3 position, float maxDistance, ObscuredInt[] availableSeatsAmount, ObscuredInt maxEvacSeats, List<int> warriorIDs, ref int warriorType)
	{
		bool   res      = false;
		float  bestDist = maxDistance;
		foreach (KeyValuePair<int, WarriorController> pair in warriors)
		{
			int   id      = pair.Key;
			WarriorController warrior = pair.Value;
			if ((warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId() && warrior.type != (int)WarriorController.WarriorType.WARRIOR_TYPE_REGULAR_SOLDIER) || (warrior.Team == PlayerData.CurrentTeam && warrior.RequiresEvac()))
			{
				if (!pickUpWarriorsCallbacks.ContainsKey(id))
				{
					float dist = warrior.transform.position.Distance2DXZ(position);
					if (dist < bestDist && warrior.IsSitting)
					{
						int t = warrior.type;
						// A Confu warrior is handled as a regular soldier for seat counting.
						if (t == (int)WarriorController.WarriorType.WARRIOR_TYPE_CONFU)
						{
							t = (int)WarriorController.WarriorType.WARRIOR_TYPE_REGULAR_SOLDIER;
						}
						
						int amountOfWarriorsItsPickingUp = CountMyPickingUpWarriors(t);
						var availableSeats = availableSeatsAmount[t];
						// Evacuees use the separate evacuation seat limit. Example: 3 already
						// picking up against 4 seats accepts one more, while 4 against 4 rejects.
						if (warrior.RequiresEvac())
						{
							availableSeats = maxEvacSeats;
						}
						
						if (amountOfWarriorsItsPickingUp + 1 <= availableSeats)
						{
							bestDist = dist;
							
							warriorIDs.Clear ();
							warriorIDs.Add (id);
							warriorType = t;
							
							res = true;
						}
						else {
							// passengers are fly/walking to somewhere else.
							continue;
						}
					}
				}
			}
		}

		DynamicTurretsManager turretsManager = JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager;
		DynamicTurret topCandidate = null;
		foreach(DynamicTurret region in turretsManager.Turrets)
		{
			if (region.CapturingPlayedID != PhotonStarter.Ref.LocalPlayerId())
			{
				continue;
			}

			float dist = position.Distance2DXZ(region.transform.position);
			if (dist >= bestDist)
			{
				continue;
			}
			int type = turretsManager.TurretToSoldierTypes[region.TurretType];

			int amountOfWarriorsItsPickingUp = CountMyPickingUpWarriors(type);
			// A turret needs room for all its soldiers at once. Example: 2 picking up plus 5
			// inside against 6 seats gives 7 > 6, so the turret is skipped.
			if (amountOfWarriorsItsPickingUp + region.GetSoldiersInside() > (int)availableSeatsAmount[type])
			{
				continue;
			}

			bestDist = dist;
			topCandidate = region;
			warriorType = type;
			
			res = true;
		}
		// Only the final turret is despawned, so turrets passed over along the way stay in place.
		if (topCandidate != null)
		{
			warriorIDs.Clear();
			turretsManager.DespawnTurretLocal(topCandidate, warriorIDs);
		}
		return res;
	}

	/// <summary>
	/// Returns 0 when the transform has no WarriorController.
	/// </summary>
	public static int GetWarriorOwnerID(Transform transform)
	{
		int ownerID = 0;
		WarriorController control = transform.GetComponent<WarriorController>();
		if (control != null)
		{
			ownerID = control.OwnerID;
		}
		else
		{
			Debug.LogWarning("Can't find WarriorController for transform " + transform.name);
		}
		return ownerID;
	}

	/// <summary>
	/// Add throws on a repeated id. Only this player's own warriors go into WarriorsCounter.
	/// </summary>
	private static void AddWarrior(int id, WarriorController warrior)
	{
		warriors.Add(id, warrior);
		BattlefieldNotificationCenter.OnWarriorWasAdded(warrior);
		if (warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId())
		{
			WarriorsCounter.AddWarrior(warrior.type, 1);
		}
	}

	/// <summary>
	/// Add throws if the warrior is already running somewhere. Zones are refreshed because the
	/// position's status changes.
	/// </summary>
	private static void SoldierRunToPosition(int warriorId, SoldierPosition sp, EnhancedNationTeam team, int ownerID)
	{
		runningWarriors.Add(warriorId, sp);
		sp.SoldierRunning(team, ownerID);
		UpdateLandingZoneRelations();
	}

	private static void SoldierDeadRunning(int warriorId)
	{
		runningWarriors[warriorId].SoldierWhichWasRunningNowDead();
		UpdateLandingZoneRelations();
		runningWarriors.Remove(warriorId);
	}

	/// <summary>
	/// An unknown id is ignored entirely, and nothing is sent. If someone else made the kill, the
	/// local player still gets a painted-kill entry when they painted the warrior. If the local
	/// player made it, a frag is logged. A mortar kill of an enemy also credits a different
	/// supplier, unless that supplier had painted the warrior.
	/// </summary>
	public static void LocalSoldierDead(int id, int offenderId, bool fromGround = false, DeathData deathData = null)
	{
		WarriorController warrior;

		if(warriors.TryGetValue(id, out warrior))
		{
			if (offenderId >= 0 && offenderId != ActorId())
			{
				if (warriors[id].IsPaintedBy(ActorId()))
				{
					CombatLog.AddEvent(new CombatLog.PaintedSoldierKill());
				}
			}
			if (offenderId == ActorId())
			{
				bool killedByDoorgunner = false;
				if (deathData != null)
				{
					killedByDoorgunner = deathData.ShotByDoorgunner;
				}
				CombatLog.AddEvent(new CombatLog.FragSoldier(warrior.TeamRelation(), warrior.type, fromGround) { wasPainted = warrior.IsPainted(), byDoorgunner = killedByDoorgunner } );
				if (deathData != null && deathData.ShotFromMortar && warrior.TeamRelation() == PlayerData.CurrentEnemyTeam && deathData.SupplierId > 0 && deathData.SupplierId != offenderId)
				{
					// check for paint specifically: if we shot it from mortar.
					// but it was also painted - we may fall into the case "many people piled up their den to kill this soldier, there is one who painted it and shot from mortar - this person doesn't earn bonus" 
					if (!warrior.IsPaintedBy(deathData.SupplierId))
					{
						CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
					}
				}
			}

			// The warrior is removed locally before the death is broadcast and the game mode is
			// told.
			RemoveSoldierDead(id);
			SendSoldierDead(id, offenderId, fromGround, deathData);
			GameModeManager.OnTrooperWasDestroyed(id, offenderId);
		}
	}

	/// <summary>
	/// Repeats the local credit rules on receiving peers, plays the warrior's network death and
	/// removes it without sending anything.
	/// </summary>
	private static void NetworkSoldierDead(int id, int offenderId, bool fromGround = false, DeathData deathData = null)
	{
		WarriorController warrior;

		if (warriors.TryGetValue(id, out warrior))
		{
			if (offenderId >= 0 && offenderId != ActorId())
			{
				if (warriors[id].IsPaintedBy(ActorId()))
				{
					CombatLog.AddEvent(new CombatLog.PaintedSoldierKill());
				}
			}
			warrior.NetworkDeath();

			RemoveSoldierDead(id);

			if (offenderId == ActorId())
			{
				bool killedByDoorgunner = false;
				if (deathData != null)
				{
					killedByDoorgunner = deathData.ShotByDoorgunner;
				}
				CombatLog.AddEvent(new CombatLog.FragSoldier(warrior.TeamRelation(), warrior.type, fromGround) { wasPainted = warrior.IsPainted(), byDoorgunner = killedByDoorgunner } );
				if (deathData != null && deathData.ShotFromMortar && warrior.TeamRelation() == PlayerData.CurrentEnemyTeam && deathData.SupplierId > 0 && deathData.SupplierId != offenderId)
				{
					if (!warrior.IsPaintedBy(deathData.SupplierId))
					{
						CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
					}
				}
			}
		}
	}

	/// <summary>
	/// Every chosen id gets the callback and runs to the venue, staggered by 0.7 s. Example: three
	/// turret soldiers start at 0, 0.7 and 1.4 s.
	/// </summary>
	public static bool PickUpSoldierStart(Vector3 venue, float maxDistance, Action<int, int> callback, ObscuredInt[] availableSeatsAmount, ObscuredInt maxEvacSeats)
	{
		TempIDsStorage.Clear();
		int warriorType = -1;
		bool res = GetWarriorIDForPickUp(venue, maxDistance, availableSeatsAmount, maxEvacSeats, TempIDsStorage, ref warriorType);
		if (res)
		{
			float delay = 0.0f;
			foreach(int sid in TempIDsStorage)
			{
				pickUpWarriorsCallbacks.Add(sid, callback);
				SoldierRunToLocal(sid, venue, delay);
				delay += 0.7f;
			}
		}
		return res;
	}

	/// <summary>
	/// The keys are copied and the callbacks cleared before the stop orders go out. Each stop also
	/// broadcasts a stay-here.
	/// </summary>
	public static void PickUpSoldierInterrupt()
	{
		if (pickUpWarriorsCallbacks.Count > 0)
		{
			int[] ids = pickUpWarriorsCallbacks.Keys.ToArray<int>();
			pickUpWarriorsCallbacks.Clear();
			for (int i = 0, iLen = ids.Length; i < iLen; i++)
			{
				SoldierStopRightThereLocal(ids[i]);
			}
		}
	}

	/// <summary>
	/// The pick-up is broadcast before the local removal. For an evacuee the boarding is also
	/// recorded against the helicopter.
	/// </summary>
	public static void PickUpSoldierFinish(int id, int helicopterId, bool isEvacuee = false)
	{
		SendWarriorPickUp(id);
		PickUpSoldier(id);
		pickUpWarriorsCallbacks.Remove(id);

		if (isEvacuee)
		{
			LocalSoldierEvacuated(id, helicopterId);
		}
	}

	public static void SoldierRunToLocal(int id, Vector3 destination, float delay = 0)
	{
		SendWarriorRunTo(id, destination, delay);
		SoldierRunTo(id, destination, delay);
	}

	public static void SoldierRunTo(int id, Vector3 destination, float delay)
	{
		WarriorController warrior;
		if (warriors.TryGetValue(id, out warrior))
		{
			warrior.RunTo(destination, delay);
		}
	}

	public static void SoldierStopRightThereLocal(int id)
	{
		WarriorController warrior;
		if (warriors.TryGetValue(id, out warrior))
		{
			SoldierStopRightThere(warrior);
			// The warrior's current position is sent, so remote copies stop at the sender's spot
			// rather than wherever they happen to be.
			SendWarriorStayHere(id, warrior.GetPosition());
		}
	}

	public static void SoldierStopRightThere(int id, Vector3 position)
	{
		WarriorController warrior;
		if (warriors.TryGetValue(id, out warrior))
		{
			SoldierStopRightThere(warrior, position);
		}
	}

	public static void SoldierStopRightThere(WarriorController warrior)
	{
		SoldierStopRightThere(warrior, Vector3.zero);
	}

	/// <summary>
	/// Vector3.zero means stop in place. Any other position sends the warrior to stop at that
	/// point.
	/// </summary>
	public static void SoldierStopRightThere(WarriorController warrior, Vector3 position)
	{
		if (position != Vector3.zero)
		{
			warrior.StopThere(position);
		}
		else
		{
			warrior.StopRightThere(true);
		}
	}

	/// <summary>
	/// The game mode is told even when the id is not known here.
	/// </summary>
	private static void PickUpSoldier(int id)
	{
		WarriorController warrior;
		if (warriors.TryGetValue(id, out warrior))
		{
			RemoveSoldierSilently(warrior);
		}
		GameModeManager.OnTrooperWasPickedUp(id);
	}

	/// <summary>
	/// Outcomes in priority order. An exact registered position absorbs the warrior, and the
	/// arrival is sent. A pick-up callback fires instead if the warrior is bound for a helicopter.
	/// A warrior that may capture joins the zone containing the point. Anything else is reported to
	/// the game mode as an arrival.
	/// </summary>
	public static void LocalSoldierArrived(int id, Vector3 position, bool canCapture)
	{
		SoldierPosition sp = null;
		if (soldierPosition.TryGetValue(position, out sp))
		{
			RemoveArrivedSoldier(id, sp);
			SendSoldierArrived(id);

		}
		else
		{
			Action<int, int> pickUpAction;
			if (pickUpWarriorsCallbacks.TryGetValue(id, out pickUpAction))
			{
				WarriorController warrior;
				if (warriors.TryGetValue(id, out warrior))
				{
					pickUpAction(id, warrior.type);
				}
			}
			else
			{
				LandingZone lz = FindLandingZoneForPoint(position);
				if (lz != null && canCapture)
				{
					if (!warriorsInsideLZ.ContainsKey(id))
					{
						warriorsInsideLZ.Add(id, lz);
						UpdateLandingZoneRelations();
					}
				}
				else
				{
					GameModeManager.OnSoldierArrived(0, position);
				}
			}
		}
	}

	private static void NetworkSoldierArrived(int id)
	{
		if (warriors.ContainsKey(id))
		{
			// The message carries only the id, so the position comes from runningWarriors.
			// NetworkSoldierDrop must have registered the runner on this peer.
			SoldierPosition sp = runningWarriors[id];
			RemoveArrivedSoldier(id, sp);
		}
	}

	/// <summary>
	/// The warrior is handed to the position and then leaves the battlefield without a death.
	/// </summary>
	private static void RemoveArrivedSoldier(int id, SoldierPosition sp)
	{
		WarriorController warrior = warriors[id];
		sp.SoldierArrived(warrior);

		if (runningWarriors.ContainsKey(id))
		{
			runningWarriors.Remove(id);
		}
		RemoveSoldierSilently(warrior);
	}

	/// <summary>
	/// Sends nothing over the network. doZoneUpdate false lets a caller remove several warriors and
	/// refresh zones once.
	/// </summary>
	public static void RemoveSoldierSilently(WarriorController warrior, bool doZoneUpdate = true)
	{
		warrior.Clear();
		RemoveWarrior(warrior.id);
		if (doZoneUpdate)
		{
			UpdateLandingZoneRelations();
		}
	}

	/// <summary>
	/// The evacuee check must come before RemoveWarrior, which drops the controller it reads.
	/// </summary>
	private static void RemoveSoldierDead(int id)
	{
		if (runningWarriors.ContainsKey(id))
		{
			SoldierDeadRunning(id);
		}
		if (warriorsInsideLZ.ContainsKey(id))
		{
			warriorsInsideLZ.Remove(id);
			UpdateLandingZoneRelations();
		}

		WarriorController w;
		if (warriors.TryGetValue(id, out w))
		{
			if (w.RequiresEvac())
			{
				if (!recentlyCrashedEvacuees.Contains(id))
				{
					Debug.LogFormat("RemoveSoldierDead {0}, adding as new crashed evacuee", id);
					recentlyCrashedEvacuees.Add(id);
				}
			}
		}

		RemoveWarrior(id);
	}

	/// <summary>
	/// The counter is decremented per owner helicopter, and only for this player's warriors.
	/// </summary>
	private static void RemoveWarrior(int id)
	{
		WarriorController warrior;
		if (warriors.TryGetValue(id, out warrior))
		{
			if (warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId())
			{
				WarriorsCounter.RemoveWarrior(warrior.OwnerHelicopter, warrior.type, 1);
			}
			BattlefieldNotificationCenter.OnWarriorWasDeleted(warrior);
			warriors.Remove(id);
		}
		if (warriorsInsideLZ.ContainsKey(id))
		{
			warriorsInsideLZ.Remove(id);
		}
	}

	/// <summary>
	/// Only broadcasts and refreshes zones. The local position object is not changed here.
	/// </summary>
	public static void LocalSoldierPositionRestored(Vector3 pos, EnhancedNationTeam newteam)
	{
		if (soldierPosition.ContainsKey(pos))
		{
			SendSoldierPositionRestore(pos, newteam);
			UpdateLandingZoneRelations();
		}
	}
	public static void NetworkSoldierPositionRestored(Vector3 pos, EnhancedNationTeam newteam)
	{
		if (soldierPosition.ContainsKey(pos))
		{
			soldierPosition[pos].RestoreSoldiersExternally(newteam);
			UpdateLandingZoneRelations();
		}
		else
		{
			Debug.LogError("Battlefield.NetworkSoldierPositionRestored unknown position " + pos);
		}
	}

	/// <summary>
	/// Credits a painted position kill when the position still reports soldiers, newamount is 0 and
	/// the local player painted it.
	/// </summary>
	public static void LocalSoldierPositionDamaged(Vector3 pos, int newamount)
	{
		if (soldierPosition.ContainsKey(pos))
		{
			if (soldierPosition[pos].GetSoldiersInside() > 0 && newamount == 0 && soldierPosition[pos].IsPaintedBy(ActorId()))
			{
				CombatLog.AddEvent(new CombatLog.PaintedPositionKill());
			}
			SendSoldierPositionDamage(pos, newamount);
			UpdateLandingZoneRelations();
		}
	}

	private static void NetworkSoldierPositionDamaged(Vector3 pos, int amount)
	{
		if (soldierPosition.ContainsKey(pos))
		{
			SoldierPosition sp = soldierPosition[pos];
			// The old count is read before the reduction is applied, so the kill credit sees the
			// state before the hit.
			int oldsoldiers = sp.GetSoldiersInside();
			sp.SoldiersDecreasedExternally(amount);
			if (oldsoldiers > 0 && amount == 0 && soldierPosition[pos].IsPaintedBy(ActorId()))
			{
				CombatLog.AddEvent(new CombatLog.PaintedPositionKill());
			}
			UpdateLandingZoneRelations();
		}
		else
		{
			Debug.LogError("Battlefield.NetworkSoldierPositionDamaged unknown position " + pos);
		}
	}
	public static WarriorController GetWarrior(int warId)
	{
		WarriorController warrior;
		if (warriors.TryGetValue(warId, out warrior))
		{
			return warrior;
		}
		return null;
	}

	public static Vehicle GetVehicle(int vehId)
	{
		if (vehicles.ContainsKey(vehId))
		{
			return vehicles[vehId];
		}
		return null;
	}

	/// <summary>
	/// The id is taken before loading, so a failed load leaves a gap in the ids and returns null.
	/// With a path the vehicle follows it; otherwise it fortifies in the field. Success is
	/// registered and broadcast.
	/// </summary>
	[CanBeNull]
	public static Vehicle LocalDefensivePositionProduceVehicle(in Vector3 pos, in Quaternion quat, in string prefabName, in EnhancedNationTeam team, in string path = "")
	{
		int vehicleId = vehicleCounter++;

		var vehicle = Vehicle.LoadVehicle(prefabName, pos, quat);
		if (vehicle == null)
		{
			return null;
		}
		vehicle.SetId(vehicleId);
		vehicle.SetTeam(team);

		vehicle.IncreaseCrewTo(vehicle.crewMax);

		if (!string.IsNullOrEmpty (path)) {
			vehicle.Path();
			vehicle.ResetPath (path);
		} else {
			vehicle.FieldFortify ();
		}

		vehicles.Add(vehicleId, vehicle);

		SendVehicleProduced(vehicle.ProductionReport());
		return vehicle;
	}

	/// <summary>
	/// Registers the vehicle locally only: no broadcast and no notification center.
	/// </summary>
	public static Vehicle LocalIndexedPointProduceVehicle(int pointIndex, Vector3 pos, Quaternion quat, string prefabName, EnhancedNationTeam team, string path = "")
	{
		int vehicleId = vehicleCounter++;

		var vehicle = Vehicle.LoadVehicle(prefabName, pos, quat);
		vehicle.SetId(vehicleId);
		vehicle.SetTeam(team);
		vehicle.IncreaseCrewTo(vehicle.crewMax);

		if (!string.IsNullOrEmpty(path))
		{
			vehicle.ResetPath(path);
			vehicle.Path();
		}
		vehicles.Add(vehicleId, vehicle);

		return vehicle;
	}

	/// <summary>
	/// The id is consumed only after the load succeeds. The soldier position must be registered, or
	/// the indexer throws.
	/// </summary>
	public static void LocalVehiclePointProduceVehicle([NotNull] string prefabName, Vector3 position, Quaternion orientation, Vector3 soldierPositionID, EnhancedNationTeam team, string path = "")
	{
		if (prefabName == null) throw new ArgumentNullException("prefabName");
		Vehicle vehicle = Vehicle.LoadVehicle(prefabName, position, orientation);
		if (vehicle == null)
		{
			Debug.LogError("VEHICLE PRODUCTION FAILED=" + prefabName);
			return;
		}
		int vehicleId = vehicleCounter++;
		vehicle.SetId(vehicleId);
		vehicle.SetTeam(team);
		vehicle.Wait();
		vehicle.ReportToSoldierPosition(soldierPosition[soldierPositionID]);
		vehicle.ResetPath(path, 0);
		vehicles.Add(vehicleId, vehicle);
		
		BattlefieldNotificationCenter.OnVehicleWasAdded(vehicle);
		SendVehicleProduced(vehicle.ProductionReport());
	}

	/// <summary>
	/// Travels as a Hashtable with int keys 0–5 in field order. The constructor and GetHashtable
	/// must keep the same mapping.
	/// </summary>
	public class CarrierDeployOrder
	{
		public int  LanderId;
		public string Name;
		public Vector3 BackupPosition;
		public Vector3 BackupDirection;
		public int VehicleId;
		public int Team;

		public CarrierDeployOrder() { }

		public CarrierDeployOrder(Hashtable hash)
		{
			LanderId = (int) hash[0];
			Name = (string) hash[1];
			BackupPosition = (Vector3) hash[2];
			BackupDirection = (Vector3) hash[3];
			VehicleId = (int) hash[4];
			Team = (int) hash[5];
		}

		public Hashtable GetHashtable()
		{
			var hash = new Hashtable();
			hash.Add(0, LanderId);
			hash.Add(1, Name);
			hash.Add(2, BackupPosition);
			hash.Add(3, BackupDirection);
			hash.Add(4, VehicleId);
			hash.Add(5, Team);
			return hash;
		}
	}

	/// <summary>
	/// Spawns the vehicle directly at the backup position under the id the sender chose, so every
	/// peer shares that id. It is fortified at once and not broadcast.
	/// </summary>
	public static int LocalLanderBackupProduce(CarrierDeployOrder cdo)
	{
		int  vehId  = cdo.VehicleId;
		int  team   = cdo.Team;
		Vector3 pos    = cdo.BackupPosition;
		Quaternion quat  = Quaternion.Euler(cdo.BackupDirection);
		string name = cdo.Name;
		var vehicle = Vehicle.LoadVehicle(name, pos, quat);
		vehicle.SetId(vehId);
		vehicle.SetTeam((EnhancedNationTeam)team);
		vehicle.Fortify(false);
		vehicles.Add(vehId, vehicle);
		return vehId;
	}

	/// <summary>
	/// Uses the id it is given instead of the counter, and registers its own "lp_" path.
	/// </summary>
	public static int LocalLanderProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, EnhancedNationTeam team, List<Vector3> landingPath, int vehicleId)
	{
		string name = LandingPathPrefix + vehicleId;
		AddTemporaryPath(name, landingPath);
		var vehicle = Vehicle.LoadVehicle(prefabName, pos, quat);
		vehicle.SetId(vehicleId);
		vehicle.SetTeam(team);

		vehicle.Path();
		vehicle.ResetPath(name);

		vehicles.Add(vehicleId, vehicle);

		return vehicleId;
	}

	/// <summary>
	/// Allocates an id, registers the landing path "lp_&lt;id&gt;", fills the order with that id
	/// and team, and broadcasts it. Receivers handle it in RemoteVehicleLanding.
	/// </summary>
	public static int PublishLanderProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, EnhancedNationTeam team, List<Vector3> landingPath, CarrierDeployOrder initialOrder)
	{
		if (!KnownCarriers.Exists(car => car == initialOrder.LanderId))
		{
			KnownCarriers.Add(initialOrder.LanderId);
		}
			
		int vehicleId = vehicleCounter++;
		string name = LandingPathPrefix + vehicleId;
		AddTemporaryPath(name, landingPath);
		var vehicle = Vehicle.LoadVehicle(prefabName, pos, quat);
		vehicle.SetId(vehicleId);
		vehicle.SetTeam(team);

		vehicle.Path();
		vehicle.ResetPath(name);

		vehicles.Add(vehicleId, vehicle);

		initialOrder.VehicleId = vehicleId;
		initialOrder.Team = (int)team;
		SendVehicleLanded(initialOrder.GetHashtable());
		return vehicleId;
	}

	/// <summary>
	/// The carrier delivers the vehicle if it is known, alive and has a VehicleCarrier. In every
	/// other case the backup spawn makes the vehicle appear anyway.
	/// </summary>
	private static void RemoteVehicleLanding(Hashtable details)
	{
		CarrierDeployOrder cdo = new CarrierDeployOrder(details);
		if (vehicles.ContainsKey(cdo.LanderId))
		{
			Vehicle lander = vehicles[cdo.LanderId];
			if (lander.IsDead())
			{
				LocalLanderBackupProduce(cdo);
				return;
			}
			VehicleCarrier carrier = lander.gameObject.GetComponent<VehicleCarrier>();
			if (carrier == null)
			{
				LocalLanderBackupProduce(cdo);
				return;
			}

			if (!KnownCarriers.Exists(car => car == cdo.LanderId))
			{
				KnownCarriers.Add(cdo.LanderId);
			}
			carrier.NetworkDeployOrder(cdo);
		}
		else
		{
			LocalLanderBackupProduce(cdo);
		}
	}

	/// <summary>
	/// Returns -1 if loading fails, and that id is still consumed. The zone name must be
	/// registered. convoyFollow 0 means the vehicle follows no other vehicle.
	/// </summary>
	public static int LocalConvoyZoneProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, string name, EnhancedNationTeam team, string path = "", int convoyFollow = 0)
	{
		int vehicleId = vehicleCounter++;
		var vehicle = Vehicle.LoadVehicle(prefabName, pos, quat);
		if (vehicle == null)
		{
			Debug.LogError("vehicle == null");
			return -1;
		}

		vehicle.SetId(vehicleId);
		vehicle.SetTeam(team);

		if (convoyFollow != 0)
		{
			vehicle.SetConvoyFollow(convoyFollow);
		}

		vehicle.Path();
		vehicle.ReportToLandingZone(landingZones[name]);
		vehicle.ResetPath(path);

		vehicles.Add(vehicleId, vehicle);

		BattlefieldNotificationCenter.OnVehicleWasAdded(vehicle);
		SendVehicleProduced(vehicle.ProductionReport());

		return vehicleId;
	}

	/// <summary>
	/// Key 0 of the report holds the id. A vehicle that is already known is logged and ignored.
	/// </summary>
	public static void RemoteProduceVehicle(Hashtable data)
	{
		int vehicleId = (int)data[0];
		if (vehicles.ContainsKey(vehicleId))
		{
			Debug.LogError("Battlefield.RemoteProduceVehicle we already have vehicle " + vehicleId);
			return;
		}

		Vehicle vehicle = Vehicle.LoadVehicle(data);
		vehicles.Add(vehicle.id, vehicle);

		BattlefieldNotificationCenter.OnVehicleWasAdded(vehicle);
	}

	/// <summary>
	/// Only the local player's helicopter cancels pick-ups in progress.
	/// </summary>
	public static void HelicopterDead(int id)
	{
		if (id == PhotonStarter.Ref.LocalPlayerId())
		{
			PickUpSoldierInterrupt();
		}
	}

	/// <summary>
	/// Here an offenderId of 0 means no offender. The frag records whether the vehicle died in or
	/// near a zone open to its enemy. Removal triggers a zone refresh, because a fortified vehicle
	/// may have been holding a zone.
	/// </summary>
	public static void LocalVehicleDead(int id, int offenderId, int byDeployedUnit = -1, DeathData deathData = null)
	{
		Vehicle v = null;
		if (vehicles.TryGetValue(id, out v))
		{
			if (offenderId != 0 && offenderId != ActorId())
			{
				if (vehicles[id].IsPaintedBy(ActorId()))
				{
					CombatLog.AddEvent(new CombatLog.PaintedVehicleKill());
				}
			}
			if (offenderId == ActorId())
			{
				LandingZone lz = GetLandingZoneAt(vehicles[id].EnemyTeam(), vehicles[id].GetCenterPosition(), true);
				bool killedByDoorgunner = false;
				if (deathData != null)
				{
					killedByDoorgunner = deathData.ShotByDoorgunner;
				}
				CombatLog.AddEvent(new CombatLog.FragVehicle(vehicles[id].TeamRelation(), vehicles[id].hitpoints, byDeployedUnit, lz != null) { wasPainted = v.IsPainted(), byDoorgunner = killedByDoorgunner });
				if (deathData != null && deathData.ShotFromMortar && vehicles[id].TeamRelation() == PlayerData.CurrentEnemyTeam && deathData.SupplierId > 0 && deathData.SupplierId != offenderId)
				{
					if (!vehicles[id].IsPaintedBy(deathData.SupplierId))
					{
						CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
					}
				}
			}
			
			vehicles.Remove(id);

			BattlefieldNotificationCenter.OnVehicleWasDeleted(v);
			UpdateLandingZoneRelations();

			SendVehicleDead(id, offenderId, byDeployedUnit, deathData);
		}
	}

	/// <summary>
	/// The remote frag never passes the in-zone flag.
	/// </summary>
	private static void RemoteVehicleDead(int id, int offenderId, int byDeployedUnit = -1, DeathData deathData = null)
	{
		Vehicle v = null;
		if (vehicles.TryGetValue(id, out v))
		{
			vehicles[id].RemoteDead();
			if (offenderId != 0 && offenderId != ActorId())
			{
				if (vehicles[id].IsPaintedBy(ActorId()))
				{
					CombatLog.AddEvent(new CombatLog.PaintedVehicleKill());
				}
			}
			if (offenderId == ActorId())
			{
				bool killedByDoorgunner = false;
				if (deathData != null)
				{
					killedByDoorgunner = deathData.ShotByDoorgunner;
				}
				CombatLog.AddEvent(new CombatLog.FragVehicle(vehicles[id].TeamRelation(), vehicles[id].hitpoints, byDeployedUnit, false) { wasPainted = v.IsPainted(), byDoorgunner = killedByDoorgunner });
				if (deathData != null && deathData.ShotFromMortar && vehicles[id].TeamRelation() == PlayerData.CurrentEnemyTeam && deathData.SupplierId > 0 && deathData.SupplierId != offenderId)
				{
					if (!vehicles[id].IsPaintedBy(deathData.SupplierId))
					{
						CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
					}
				}
			}

			vehicles.Remove(id);

			BattlefieldNotificationCenter.OnVehicleWasDeleted(v);
			UpdateLandingZoneRelations();
		}
	}

	/// <summary>
	/// Only refreshes zone relations, since fortified vehicles count toward zone ownership.
	/// </summary>
	public static void LocalVehicleFortified(int id)
	{
		UpdateLandingZoneRelations();
	}

	/// <summary>
	/// Sends no message and notifies nothing.
	/// </summary>
	public static void RemoveVehicleSilently(int id)
	{
		Vehicle v = null;
		if (vehicles.TryGetValue(id, out v))
		{
			vehicles.Remove(id);
			v.Clear();
			UpdateLandingZoneRelations();
		}
	}

	/// <summary>
	/// A two-part code "A,B" also matches the reverse "B,A". Only vehicles currently travelling on
	/// the path are returned.
	/// </summary>
	public static List<Vehicle> GetVehiclesOnPath(string pathname, string secondCheck = null)
	{
		if (secondCheck == null)
		{
			string[] segments = pathname.Split(',');
			if (segments.Length == 2)
			{
				secondCheck = segments[1] + "," + segments[0];
			}
		}

		var result = new List<Vehicle>();
		foreach(Vehicle vehicle in vehicles.Values)
		{
			if (vehicle.IsOnPath())
			{
				string p = vehicle.path;
				if (p == pathname || (secondCheck != null && p == secondCheck))
				{
					result.Add(vehicle); 
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the team of the first vehicle found travelling on the path, or 0 if there is none.
	/// </summary>
	public static int GetVehicleTeamOnPath(string pathname, string secondCheck = null)
	{
		if (secondCheck == null)
		{
			string[] segments = pathname.Split(',');
			if (segments.Length == 2)
			{
				secondCheck = segments[1] + "," + segments[0];
			}
		}

		foreach(Vehicle vehicle in vehicles.Values)
		{
			if (vehicle.IsOnPath())
			{
				string p = vehicle.path;
				if (p == pathname || (secondCheck != null && p == secondCheck))
				{
					return vehicle.team;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Unlike GetVehiclesOnPath, this takes every living vehicle assigned the path, whether or not
	/// it is moving.
	/// </summary>
	public static List<Vehicle> GetVehiclesFromPath(string pathname, string secondCheck = null)
	{
		if (secondCheck == null)
		{
			string[] segments = pathname.Split(',');
			if (segments.Length == 2)
			{
				secondCheck = segments[1] + "," + segments[0];
			}
		}

		var result = new List<Vehicle>();
		foreach(Vehicle vehicle in vehicles.Values)
		{
			if (!vehicle.IsDead())
			{
				string p = vehicle.path;
				if (p == pathname || (secondCheck != null && p == secondCheck))
				{
					result.Add(vehicle);
				}
			}
		}
		return result;
	}

	public static int GetVehicleTeamFromPath(string pathname, string secondCheck = null)
	{
		if (secondCheck == null)
		{
			string[] segments = pathname.Split(',');
			if (segments.Length == 2)
			{
				secondCheck = segments[1] + "," + segments[0];
			}
		}

		foreach(Vehicle vehicle in vehicles.Values)
		{
			if (!vehicle.IsDead())
			{
				string p = vehicle.path;
				if (p == pathname || (secondCheck != null && p == secondCheck))
				{
					return vehicle.team;
				}
			}
		}
		return 0;
	}

	private static LandingZone FindLandingZoneOnPathEnd(Vector3 pos)
	{
		foreach (LandingZone lz in landingZones.Values)
		{
			if (lz.IsRoutePointClose(pos))
			{
				return lz;
			}
		}
		return null;
	}

	/// <summary>
	/// The vehicle may go if no zone is found, if the zone is neutral but can be captured or
	/// reinforced by vehicles, or if the zone already belongs to its team.
	/// </summary>
	public static bool IsDestinationReachableForVehicle(string pathname, int team)
	{
		LandingZone lz = null;
		string[] segments = pathname.Split(',');
		// below we find exact single LandingZone to which the vehicle must go
		if (segments.Length == 1)
		{
			// Temporary paths take precedence over the map's named paths. The path must hold at
			// least one point.
			List<Vector3> path = TemporaryPaths.ContainsKey(pathname) ? TemporaryPaths[pathname] : PathMap.GetPath(pathname);
			lz = FindLandingZoneOnPathEnd(path[path.Count - 1]);
		}
		else 
		{
			// there is a little problem when a vehicle is being produced it still doesn't have lz report, that's why we check points in convoy zone
			lz = landingZones[segments[1]];
		}

		if (lz != null)
		{
			if (lz.team == (int)EnhancedNationTeam.Unknown)
			{
				if (lz.onlyVehicleCapture || lz.canBeReinforced)
				{
					return true;
				}
			}
			else if (lz.team == team)
			{
				return true;
			}
		}
		else
		{
			// probably a transportation mission
			return true;
		}
		return false;
	}

    /// <summary>
    /// A path with the same name is replaced.
    /// </summary>
    private static void AddTemporaryPath(string pathName, List<Vector3> path)
    {
        if (TemporaryPaths.ContainsKey(pathName))
            TemporaryPaths[pathName] = path;
        else
            TemporaryPaths.Add(pathName, path);
    }

	public static void TryAddTemporaryPath(string pathName, List<Vector3> path)
	{
		AddTemporaryPath(pathName, path);
	}

	private static Dictionary<string, List<Vector3>> TemporaryPaths = new Dictionary<string, List<Vector3>>();

	/// <summary>
	/// Lookup order: temporary path first, then a single map path name, then "A,B" for the route
	/// between zones A and B. Three or more parts log an error and return null.
	/// </summary>
	public static List<Vector3> GetPath(string pathcode)
	{
		if (TemporaryPaths.ContainsKey(pathcode))
		{
			return TemporaryPaths[pathcode];
		}

		string[] segments = pathcode.Split(',');
		if (segments.Length == 1)
		{
			return PathMap.GetPath(segments[0]);
		}
		else if (segments.Length == 2)
		{
			return PathMap.GetPath(landingZones[segments[0]], landingZones[segments[1]]);
		}
		// error
		Debug.LogError("Battlefield.GetPath unsupported pathcode: " + pathcode + " lzs length = " + segments.Length);
		return null;
	}

	/// <summary>
	/// The zone name must end in "_" and one or two digits, e.g. "base_3" gives "3". A team vehicle
	/// on a path then counts if its path ends in ",base_3", or has the form
	/// "&lt;word&gt;_&lt;n&gt;_3" with optional trailing letters, as in "road_1_3". "route_2_30"
	/// does not match zone 3.
	/// </summary>
	public static bool IsThereTeamReinforcementToLZ(string lzName, EnhancedNationTeam team, bool deb = false)
	{
		string re = "^\\w+_(?<num>\\d{1,2})$";
		Match m   = Regex.Match(lzName, re, RegexOptions.IgnoreCase);
		string patternCtr;
		if (m.Success)
		{
			patternCtr = m.Groups["num"].Value;
		}
		else
		{
			return false;
		}

		string pattern1 = "^\\w+_(\\d{1,2})_" + patternCtr + "[A-Za-z_]{0,}$";
		string pattern2 = "^\\w+," + lzName + "$";
		foreach (KeyValuePair<int, Vehicle> pair in vehicles)
		{
			Vehicle vehicle = pair.Value;
			if (vehicle.TeamRelation() == team && vehicle.IsOnPath())
			{
				Match m1 = Regex.Match(vehicle.path, pattern2, RegexOptions.IgnoreCase);
				if (m1.Success)
				{
					return true;
				}

				Match m2 = Regex.Match(vehicle.path, pattern1, RegexOptions.IgnoreCase);
				if (m2.Success)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Uses HelicopterLoader's transforms and a 3D distance below range.
	/// </summary>
	public static List<Transform> GetHelicoptersInRange(EnhancedNationTeam team, Vector3 point, float range)
	{
		var result = new List<Transform>();
		foreach (KeyValuePair<Transform, EnhancedNationTeam> pair in HelicopterLoader.GetHeliTeams())
		{
			if (pair.Value == team)
			{
				Transform t = pair.Key;
				if (Vector3.Distance(t.position, point) < range)
				{
					result.Add(t);
				}
			}
		}
		return result;
	}

	public static List<PhotonHelicopterBase> GetPhotonHelicoptersInRange(EnhancedNationTeam team, Vector3 point, float range)
	{
		var result = new List<PhotonHelicopterBase>();
		foreach (PhotonHelicopterBase phb in helicopters.Values)
		{
			if (phb.GetTeam() == team)
			{
				if (Vector3.Distance(phb.GetCurrentPosition(), point) < range)
				{
					result.Add(phb);
				}
			}
		}
		return result;
	}

	public static PhotonHelicopterBase GetPhotonHelicopter(int id)
	{
		if (helicopters.ContainsKey(id))
		{
			return helicopters[id];
		}
		return null;
	}

	/// <summary>
	/// Unknown means any team.
	/// </summary>
	public static PhotonHelicopterBase FindPhotonHelicopter(Transform targ, EnhancedNationTeam team = EnhancedNationTeam.Unknown)
	{
		foreach (KeyValuePair<int, PhotonHelicopterBase> pair in helicopters)
		{
			if (pair.Value.transform == targ)
			{
				if (team == EnhancedNationTeam.Unknown)
				{
					return pair.Value;
				}
				else if (pair.Value.GetTeam() == team)
				{
					return pair.Value;
				}
			}
		}
		return null;
	}

	private static List<Airdrop> airdrops = new List<Airdrop> ();
	public static void RegisterAirdrop(Airdrop drop)
	{
		if (!airdrops.Contains(drop))
		{
			airdrops.Add(drop);
		}
	}

	/// <summary>
	/// Also prunes entries that have become null.
	/// </summary>
	public static void UnregisterAirdrop(Airdrop drop)
	{
		airdrops.RemoveAll((Airdrop u) => { return u == null || u == drop; });
	}

	/// <summary>
	/// Range is measured on XZ only, with a strict bound.
	/// </summary>
	public static List<Airdrop> GetAirdropsInRange(EnhancedNationTeam team, Vector3 point, float range)
	{
		var result = new List<Airdrop>();
		foreach (Airdrop drop in airdrops)
		{
			if (drop.GetTeam() == team)
			{
				if (Vector2.Distance(drop.GetCenterPosition().GetXZ(), point.GetXZ()) < range)
				{
					result.Add(drop);
				}
			}
		}
		return result;
	}


	private static List<UFOScript> ufos = new List<UFOScript>();
	public static void RegisterUFO(UFOScript ufo)
	{
		if (!ufos.Contains(ufo))
		{
			ufos.Add(ufo);
		}
	}

	public static void UnregisterUFO(UFOScript ufo)
	{
		ufos.RemoveAll((UFOScript u) => { return u == ufo; });
	}

	/// <summary>
	/// Range is measured on XZ only.
	/// </summary>
	public static List<UFOScript> GetUFOInRange(int team, Vector3 point, float range)
	{
		var result = new List<UFOScript>();
		foreach (UFOScript ufo in ufos)
		{
			if (Vector2.Distance(ufo.GetCenterPosition().GetXZ(), point.GetXZ()) < range)
			{
				result.Add(ufo);
			}
		}
		return result;
	}

	/// <summary>
	/// Nearest known carrier that is still registered, on XZ and within 10000. An id of 0 stands
	/// for none, and the result can still be null if the vehicle has no carrier component.
	/// </summary>
	public static VehicleCarrier FindClosestCarrier(Vector3 position)
	{
		float minDestination = 10000.0f;
		int closestId = 0;
		foreach(int vehicleId in KnownCarriers)
		{
			if (vehicles.ContainsKey(vehicleId))
			{
				float dist = Vector2.Distance(position.GetXZ(), vehicles[vehicleId].GetPosition().GetXZ());
				if (dist < minDestination)
				{
					minDestination = dist;
					closestId = vehicleId;
				}
			}
		}

		if (closestId != 0)
		{
			return vehicles[closestId].TryGetCarrier();
		}

		return null;
	}

	/// <summary>
	/// Range is measured on XZ only, and a vehicle exactly at range is excluded.
	/// </summary>
	public static List<Vehicle> GetVehiclesInRange(Vector3 point, float range)
	{
		var result = new List<Vehicle>();
		foreach (KeyValuePair<int, Vehicle> pair in vehicles)
		{
			Vehicle vehicle = pair.Value;
			if (Vector2.Distance(vehicle.GetPosition().GetXZ(), point.GetXZ()) < range)
			{
				result.Add(vehicle);
			}
		}
		return result;
	}

	public static List<Vehicle> GetVehiclesInRange(EnhancedNationTeam team, Vector3 point, float range)
	{
		var result = new List<Vehicle>();
		foreach (KeyValuePair<int, Vehicle> pair in vehicles)
		{
			Vehicle vehicle = pair.Value;
			if (vehicle.team == (int)team)
			{
				if (Vector2.Distance(vehicle.GetPosition().GetXZ(), point.GetXZ()) < range)
				{
					result.Add(vehicle);
				}
			}
		}
		return result;
	}

	public static List<SoldierPosition> GetPositionsInRange(EnhancedNationTeam team, Vector3 point, float range)
	{
		var result = new List<SoldierPosition>();
		foreach (KeyValuePair<Vector3, SoldierPosition> pair in soldierPosition)
		{
			Vector3 pos = pair.Key;
			SoldierPosition position = pair.Value;
			if (position.GetTeam() == team)
			{
				if (Vector2.Distance(pos.GetXZ(), point.GetXZ()) < range)
				{
					result.Add(position);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// anySoldiers true ignores the team.
	/// </summary>
	public static bool CheckSoldiersInRange(EnhancedNationTeam team, Vector3 point, float range, bool anySoldiers = false)
	{
		foreach (KeyValuePair<int, WarriorController> pair in warriors)
		{
			WarriorController wc = pair.Value;
			if (!anySoldiers)
			{
				if (wc.Team != team)
				{
					continue;
				}
			}
			if (wc.GetPosition().Distance2DXZ(point) < range)
			{
				return true;
			}
		}
		return false;
	}

	public static List<WarriorController> GetSoldiersInRange(EnhancedNationTeam team, Vector3 point, float inRange)
	{
		var result =  new List<WarriorController>();
		foreach (var pair in warriors)
		{
			var wc = pair.Value;
			if (wc.Team != team)
			{
				continue;
			}

			if (wc.GetPosition().Distance2DXZ(point) < inRange)
			{
				result.Add(wc);
			}
		}
		return result;
	}

	/// <summary>
	/// A painted warrior is included anywhere below maxSpotRange, an unpainted one only below
	/// minDetectionRange. With the defaults, a painted warrior at 250 counts, an unpainted one at
	/// 250 does not, and an unpainted one at 80 does.
	/// </summary>
	public static List<WarriorController> GetSoldiersSpottedOrInRange(EnhancedNationTeam team, Vector3 point, float minDetectionRange = 100.0f, float maxSpotRange = 300.0f)
	{
		var result = new List<WarriorController>();
		foreach (var pair in warriors)
		{
			var wc = pair.Value;
			if (wc.Team != team)
			{
				continue;
			}

			var dist = wc.GetPosition().Distance2DXZ(point);
			if (dist >= maxSpotRange)
			{
				continue;
			}

			if (wc.StillPainted())
			{
				result.Add(wc);
				continue;
			}

			if (dist >= minDetectionRange)
			{
				// not painted and can't be seen
				continue;
			}

			result.Add(wc);
		}
		return result;
	}

	/// <summary>
	/// A null filter matches everything. Squared distances avoid a square root, so range 20 is
	/// compared against 400.
	/// </summary>
	public static List<int> GetSoldiersIDs(int? playerID, EnhancedNationTeam? team, Vector3 point, float range)
	{
		var sqrRange = range * range;
		var result = new List<int>();
		foreach (var pair in warriors)
		{
			var wc = pair.Value;

			// filter bulk: team and player
			if (playerID.HasValue && playerID.Value != wc.OwnerID)
			{
				continue;
			}

			if (team.HasValue && wc.Team != team.Value)
			{
				continue;
			}

			if (wc.GetPosition().SqrDistance2DXZ(point) < sqrRange)
			{
				result.Add(pair.Key);
			}
		}
		return result;
	}
	
	public static List<DynamicTurret> GetDynamicTurretsInRange(EnhancedNationTeam team, Vector3 point, float range)
	{
		float sqrRange = Mathf.Pow(range, 2.0f);
		var result = new List<DynamicTurret>();
		foreach (DynamicTurret region in JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.Turrets)
		{
			if(region.GetTeam() == team)
			{
				if (region.GetCenterPosition().SqrDistance2DXZ(point) < sqrRange)
				{
					result.Add(region);
				}
			}
		}
		return result;
	}

	public static DynamicTurret GetDynamicTurret(Vector3 pos)
	{
		return JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.GetTurretByID(pos);
	}

	/// <summary>
	/// Every name must be registered. A zone counts when the team owns it and it holds both
	/// vehicles and soldiers.
	/// </summary>
	public static bool AtLeastOneCaptured(string[] lzs, EnhancedNationTeam team)
	{
		foreach (string name in lzs)
		{
			LandingZone lz = Battlefield.landingZones[name];
			if (lz.team == (int)team)
			{
				if (lz.IsVehicledAndSoldiered())
				{
					return true;
				}
			}
		}
		return false;
	}

	public static int AmountOfCaptured(string[] lzs, EnhancedNationTeam team)
	{
		int cnt = 0;
		foreach (string name in lzs)
		{
			LandingZone lz = Battlefield.landingZones[name];
			if (lz.team == (int)team)
			{
				if (lz.IsVehicledAndSoldiered())
				{
					cnt++;
				}
			}
		}
		return cnt;
	}

	/// <summary>
	/// Every Send* method builds its table with Prepare, so the kind of update sits under "k".
	/// </summary>
	private static void SendSoldierDrop(WarriorController warrior)
	{
		var hash = Prepare(UPDATE_DROP);
		hash.Add(NETWORK_WARRIOR_INFO, warrior.Info());
		SendBattlefieldUpdate(hash);
	}

	/// <summary>
	/// Death data is optional, and receivers check for it.
	/// </summary>
	private static void SendSoldierDead(int id, int offenderId, bool fromGround = false, DeathData deathData = null)
	{
		var hash = Prepare(UPDATE_DEAD);
		hash.Add(NETWORK_SOLDIER_ID, id);
		hash.Add(NETWORK_OFFENDER, offenderId);
		hash.Add(NETWORK_FROM_GROUND, fromGround);
		if (deathData != null)
		{
			hash.Add(NETWORK_DEATH_DATA, deathData.ToHashtable());
		}
		SendBattlefieldUpdate(hash);
	}

	/// <summary>
	/// A helicopter id of 0 is left out, and the receiver defaults it back to 0.
	/// </summary>
	private static void SendSoldierEvac(int id, int helicopterId, bool evacStatus)
	{
		var hash = Prepare(UPDATE_SOLDIER_EVAC);
		hash.Add(NETWORK_SOLDIER_ID, id);
		if (helicopterId != 0)
		{
			hash.Add(NETWORK_HELICOPTER_ID, helicopterId);
		}
		hash.Add(NETWORK_EVAC_STATUS, evacStatus);
		SendBattlefieldUpdate(hash);
	}
	
	private static void SendSoldierMassEvac(List<int> soldierId, List<int> helicopterId, List<bool> evacStatus)
	{
		var hash = Prepare(UPDATE_SOLDIER_MASS_EVAC);
		hash.Add(NETWORK_SOLDIER_ID, soldierId.ToArray());
		if (helicopterId != null && helicopterId.Count > 0)
		{
			hash.Add(NETWORK_HELICOPTER_ID, helicopterId.ToArray());
		}
		hash.Add(NETWORK_EVAC_STATUS, evacStatus.ToArray());
		SendBattlefieldUpdate(hash);
	}

	private static void SendSoldierEvacFinished(List<int> soldierId)
	{
		var hash = Prepare(UPDATE_SOLDIER_EVAC_DONE);
		hash.Add(NETWORK_SOLDIER_ID, soldierId.ToArray());
		SendBattlefieldUpdate(hash);
	}

	private static void SendSoldierArrived(int id)
	{
		var hash = Prepare(UPDATE_ARRIVAL);
		hash.Add(NETWORK_SOLDIER_ID, id);
		SendBattlefieldUpdate(hash);
	}

	private static void SendSoldierPositionDamage(Vector3 pos, int am)
	{
		var hash = Prepare(UPDATE_LESS_SOLDIERS);
		hash.Add(NETWORK_SOLDIER_POSITION, pos);
		hash.Add(NETWORK_DAMAGE_AMOUNT, am);
		SendBattlefieldUpdate(hash);
	}

	private static void SendSoldierPositionRestore(Vector3 pos, EnhancedNationTeam t)
	{
		var hash = Prepare(UPDATE_RESTORE_POSITION);
		hash.Add(NETWORK_SOLDIER_POSITION, pos);
		hash.Add(NETWORK_POSITION_TEAM, (int)t);
		SendBattlefieldUpdate(hash);
	}

	/// <summary>
	/// Receivers index the position directly, so it must be registered on every peer.
	/// </summary>
	public static void SendSoldierPositionMessage(Vector3 pos, Hashtable mes)
	{
		var hash = Prepare(UPDATE_SP);
		hash.Add(NETWORK_SOLDIER_POSITION, pos);
		hash.Add(NETWORK_POSITION_DATA, mes);
		SendBattlefieldUpdate(hash);
	}

	private static void SendVehicleLanded(Hashtable vehData)
	{
		var hash = Prepare(UPDATE_VEHICLE_LANDING);
		hash.Add(NETWORK_VEHICLE_LANDING, vehData);
		SendBattlefieldUpdate(hash);
	}

	private static void SendVehicleProduced(Hashtable vehData)
	{
		var hash = Prepare(UPDATE_VEHICLE_PRODUCE);
		hash.Add(NETWORK_VEHICLE_INFO, vehData);
		SendBattlefieldUpdate(hash);
	}

	private static void SendVehicleDead(int id, int offenderId, int byDeployedUnit = -1, DeathData deathData = null)
	{
		var hash = Prepare(UPDATE_VEHICLE_DEAD);
		hash.Add(NETWORK_VEHICLE_ID, id);
		hash.Add(NETWORK_OFFENDER, offenderId);
		hash.Add(NETWORK_BY_DEPLOYED, byDeployedUnit);
		if (deathData != null)
		{
			hash.Add(NETWORK_DEATH_DATA, deathData.ToHashtable());
		}
		SendBattlefieldUpdate(hash);
	}

	public static void SendWarriorMessage(int warriorId, Hashtable data)
	{
		var hash = Prepare(UPDATE_WARRIOR_MESSAGE);
		hash.Add(NETWORK_SOLDIER_ID, warriorId);
		hash.Add(NETWORK_WARRIOR_INFO, data);
		SendBattlefieldUpdate(hash);
	}

	/// <summary>
	/// A message for an unknown warrior is dropped without a log.
	/// </summary>
	public static void ReceiveWarriorMessage(Hashtable hash)
	{
		int id = (int) hash[NETWORK_SOLDIER_ID];
		var inner = (Hashtable) hash[NETWORK_WARRIOR_INFO];

		WarriorController warrior;
		if (warriors.TryGetValue(id, out warrior))
		{
			warrior.ReceiveRemoteMessage(inner);
		}
	}

	public static void SendSandboxMessage(Hashtable mes)
	{
		var hash = Prepare(UPDATE_SANDBOX_MESSAGE);
		hash.Add(NETWORK_SANDBOX_MESSAGE, mes);
		SendBattlefieldUpdate(hash);
	}

	public static void ReceiveSandboxMessage(Hashtable message)
	{
		if (SandboxMissionMaster.Instance != null)
		{
			var inner = (Hashtable) message[NETWORK_SANDBOX_MESSAGE];
			SandboxMissionMaster.Instance.ReceiveNetworkMessage(inner);
		}
	}

	/// <summary>
	/// Adds the vehicle id into the caller's own table and sends it over the vehicle channel, not
	/// as a "k" battlefield update.
	/// </summary>
	public static void SendVehicularMessage(int vehId, Hashtable d)
	{
		d.Add(NETWORK_VEHICLE_ID, vehId);
		PhotonStarter.Ref.SendVehicleMessage(d);
	}

	public static void ReceiveVehicularMessage(Hashtable mes)
	{
		int id = (int)mes[NETWORK_VEHICLE_ID];
		if (vehicles.ContainsKey(id))
		{
			vehicles[id].RemoteMessage(mes);
		}
		else if (GameSettings.DebugModeBool)
		{
			Debug.Log("ReceiveVehicularMessage for unknown vehicle " + id + " mes[0] = " + (int)mes[0]);
		}
	}

	private static void SendWarriorRunTo(int id, Vector3 destination, float delay)
	{
		var hash = Prepare(UPDATE_WARRIOR_RUN_TO);
		hash.Add(NETWORK_SOLDIER_ID, id);
		hash.Add(NETWORK_WARRIOR_DESTINATION, destination);
		hash.Add(NETWORK_TIME_PERIOD, delay);
		SendBattlefieldUpdate(hash);
	}

	private static void SendWarriorStayHere(int id, Vector3 position)
	{
		var hash = Prepare(UPDATE_WARRIOR_STAY_HERE);
		hash.Add(NETWORK_SOLDIER_ID, id);
		hash.Add(NETWORK_WARRIOR_DESTINATION, position);
		SendBattlefieldUpdate(hash);
	}

	private static void SendWarriorPickUp(int id)
	{
		var hash = Prepare(UPDATE_WARRIOR_PICK_UP);
		hash.Add(NETWORK_SOLDIER_ID, id);
		SendBattlefieldUpdate(hash);
	}

	/// <summary>
	/// Remaining seconds go under the string key "timer".
	/// </summary>
	private static void SendTimerSync(float timer)
	{
		var hash = Prepare(UPDATE_TIMER_SYNC);
		hash.Add("timer", timer);
		SendBattlefieldUpdate(hash);
	}

	public static void ReceiveTimerSync(Hashtable message)
	{
		UpdateTimer((float)message["timer"]);
	}

	public static void SendChatterMessage(Hashtable chatter)
	{
		var hash = Prepare(UPDATE_CHATTER);
		hash.Add(NETWORK_CHATTER, chatter);
		SendBattlefieldUpdate(hash);
	}

	private static void ReceiveChatterMessage(Hashtable message)
	{
		Hashtable chatterData = (Hashtable)message[NETWORK_CHATTER];
		RadioChatterSystem.Instance.ReceiveNetworkChatter(chatterData);
	}

	public static void SendCargoUpdate(Hashtable cargoInfo)
	{
		var hash = Prepare(UPDATE_CARGO);
		hash.Add(NETWORK_CARGO, cargoInfo);
		SendBattlefieldUpdate(hash);
	}

	private static void ReceiveCargoUpdate(Hashtable message)
	{
		CargoSystem.ReceiveNetworkUpdate((Hashtable)message[NETWORK_CARGO]);
	}

	private static void SendMassWarriorCleanup(List<int> soldierList, List<float> cleanupTimes)
	{
		var hash = Prepare(UPDATE_CLEANUP_TIMER);
		hash.Add(NETWORK_SOLDIER_ID, soldierList.ToArray());
		hash.Add(NETWORK_CLEANUP_TIMER, cleanupTimes.ToArray());
		SendBattlefieldUpdate(hash);
	}

	/// <summary>
	/// Shares the update kind with the warrior cleanup. The vehicle flag tells
	/// ReceiveNetworkCleanup which dictionary to use.
	/// </summary>
	private static void SendMassVehicleCleanup(List<int> vehicleList, List<float> cleanupTimes)
	{
		var hash = Prepare(UPDATE_CLEANUP_TIMER);
		hash.Add(NETWORK_VEHICLE_CLEANUP, true);
		hash.Add(NETWORK_VEHICLE_ID, vehicleList.ToArray());
		hash.Add(NETWORK_CLEANUP_TIMER, cleanupTimes.ToArray());
		SendBattlefieldUpdate(hash);
	}

	/// <summary>
	/// The id and time arrays are parallel. Ids without a matching time, and ids unknown here, are
	/// skipped.
	/// </summary>
	private static void ReceiveNetworkCleanup(Hashtable data)
	{
		if (data.ContainsKey(NETWORK_VEHICLE_CLEANUP))
		{
			if (data.ContainsKey(NETWORK_VEHICLE_ID))
			{
				List<float> cleanupTimeList = new List<float>((float[])data[(byte)NETWORK_CLEANUP_TIMER]);
				List<int> vehicleIdList = new List<int>((int[])data[(byte)NETWORK_VEHICLE_ID]);

				for (int i = 0, iLen = vehicleIdList.Count; i < iLen; i++)
				{
					if (i < cleanupTimeList.Count)
					{
						float cleanupTime = cleanupTimeList[i];
						// Despite its name, this variable holds a vehicle id.
						int warriorId = vehicleIdList[i];
						if (vehicles.ContainsKey(warriorId))
						{
							vehicles[warriorId].CleanupAfter(cleanupTime);
						}
					}
				}
			}
		}
		else if (data.ContainsKey(NETWORK_SOLDIER_ID))
		{
			List<float> cleanupTimeList = new List<float>((float[])data[(byte)NETWORK_CLEANUP_TIMER]);
			List<int> warriorIdList = new List<int>((int[])data[(byte)NETWORK_SOLDIER_ID]);

			for (int i = 0, iLen = warriorIdList.Count; i < iLen; i++)
			{
				if (i < cleanupTimeList.Count)
				{
					float cleanupTime = cleanupTimeList[i];
					int warriorId = warriorIdList[i];
					if (warriors.ContainsKey(warriorId))
					{
						warriors[warriorId].CleanupAfter(cleanupTime);
					}
				}
			}
		}
	}

	private static void SendBattlefieldUpdate(Hashtable upd)
	{
		PhotonStarter.Ref.SendBattlefieldUpdate(upd);
	}
	
	/// <summary>
	/// Routes each update to its handler by the int under "k". Unknown kinds are logged and
	/// otherwise ignored.
	/// </summary>
	public static void ReceiveBattlefieldUpdate(Hashtable info)
	{
		int       k    = (int)info["k"];

		switch (k)
		{
			case UPDATE_DROP:
			{
				var data = (Hashtable) info[NETWORK_WARRIOR_INFO];
				NetworkSoldierDrop((int) data[WarriorController.NETWORK_ID], data);
				break;
			}
			case UPDATE_DEAD:
			{
				DeathData deathData = null;
				if (info.ContainsKey(NETWORK_DEATH_DATA))
				{
					deathData = new DeathData((Hashtable)info[NETWORK_DEATH_DATA]);
				}
				NetworkSoldierDead((int) info[NETWORK_SOLDIER_ID], (int) info[NETWORK_OFFENDER], (bool)info[NETWORK_FROM_GROUND], deathData);
				break;
			}
			case UPDATE_ARRIVAL:
			{
				NetworkSoldierArrived((int) info[NETWORK_SOLDIER_ID]);
				break;
			}
			case UPDATE_LESS_SOLDIERS:
			{
				NetworkSoldierPositionDamaged((Vector3) info[NETWORK_SOLDIER_POSITION], (int) info[NETWORK_DAMAGE_AMOUNT]);
				break;
			}
			case UPDATE_RESTORE_POSITION:
			{
				NetworkSoldierPositionRestored((Vector3) info[NETWORK_SOLDIER_POSITION], (EnhancedNationTeam) ((int) info[NETWORK_POSITION_TEAM]));
				break;
			}
			case UPDATE_SP:
			{
				// Throws if the position is not registered on this peer.
				soldierPosition[(Vector3) info[NETWORK_SOLDIER_POSITION]].ReceiveMessage((Hashtable)info[NETWORK_POSITION_DATA]);
				break;
			}
			case UPDATE_VEHICLE_PRODUCE:
			{
				RemoteProduceVehicle((Hashtable)info[NETWORK_VEHICLE_INFO]);
				break;
			}
			case UPDATE_VEHICLE_LANDING:
			{
				RemoteVehicleLanding((Hashtable)info[NETWORK_VEHICLE_LANDING]);
				break;
			}
			case UPDATE_VEHICLE_DEAD:
			{
				DeathData deathData = null;
				if (info.ContainsKey(NETWORK_DEATH_DATA))
				{
					deathData = new DeathData((Hashtable)info[NETWORK_DEATH_DATA]);
				}
				RemoteVehicleDead((int)info[NETWORK_VEHICLE_ID], (int)info[NETWORK_OFFENDER], (int) info[NETWORK_BY_DEPLOYED], deathData);
				break;
			}
			case UPDATE_WARRIOR_MESSAGE:
			{
				ReceiveWarriorMessage(info);
				break;
			}
			case UPDATE_WARRIOR_RUN_TO:
			{
				SoldierRunTo((int)info[NETWORK_SOLDIER_ID], (Vector3)info[NETWORK_WARRIOR_DESTINATION], (float)info[NETWORK_TIME_PERIOD]);
				break;
			}
			case UPDATE_WARRIOR_STAY_HERE:
			{
				SoldierStopRightThere((int)info[NETWORK_SOLDIER_ID], (Vector3)info[NETWORK_WARRIOR_DESTINATION]);
				break;
			}
			case UPDATE_WARRIOR_PICK_UP:
			{
				PickUpSoldier((int)info[NETWORK_SOLDIER_ID]);
				break;
			}
			case UPDATE_SANDBOX_MESSAGE:
			{
				ReceiveSandboxMessage(info);
				break;
			}
			case UPDATE_TIMER_SYNC:
			{
				ReceiveTimerSync(info);
				break;
			}
			case UPDATE_CHATTER:
			{
				ReceiveChatterMessage(info);
				break;
			}
			case UPDATE_CARGO:
			{
				ReceiveCargoUpdate(info);
				break;
			}
			case UPDATE_SOLDIER_EVAC:
			{
				NetworkSoldierEvac(info);
				break;
			}
			case UPDATE_SOLDIER_MASS_EVAC:
			{
				NetworkSoldierMassEvac(info);
				break;
			}
			case UPDATE_SOLDIER_EVAC_DONE:
			{
				NetworkSoldierEvacFinish(info);
				break;
			}
			case UPDATE_CLEANUP_TIMER:
			{
				ReceiveNetworkCleanup(info);
				break;
			}
			default:
			{
				Debug.LogError("ReceiveBattlefieldUpdate : strange key = " + k);
				break;
			}
		}
	}
	
	/// <summary>
	/// Applies a snapshot in order: timer, turrets, positions (applied or deferred), warriors,
	/// carriers, other vehicles, missions, cargo, evacuation, and finally a zone refresh. Each
	/// position, warrior and vehicle entry has its own try, so one bad entry does not stop the
	/// rest.
	/// </summary>
	public static void NetworkFullBattlefieldInfo(Hashtable battlefieldInfo)
	{
		float timer = (float) battlefieldInfo["timer"];
		Debug.Log("Battlefield: received timer from network: " + timer + " seconds");
		UpdateTimer(timer);


		Hashtable dynamicTurretsInfo = (Hashtable)battlefieldInfo["dynamicTurrets"];
		JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.CreateAllTurrets(dynamicTurretsInfo);

		Hashtable sphash = (Hashtable)battlefieldInfo["sphash"];
		Debug.Log("Battlefield.NetworkFullBattlefieldInfo position hash, total of " + sphash.Count + " items");
		foreach (DictionaryEntry o in sphash)
		{
			try
			{
				Vector3   pos = (Vector3) o.Key;
				Hashtable spd = (Hashtable) o.Value;
				if (soldierPosition.ContainsKey(pos))
				{
					soldierPosition[pos].SetupByInfo((Hashtable) spd);
				}
				else
				{
					// Positions that are not registered yet keep their data until
					// RegisterSoldierPosition applies it.
					soldierPositionNetworkData.Add(pos, spd);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("NetworkFullBattlefieldInfo sp exception: " + ex);
			}
		}

		Hashtable warhash = (Hashtable)battlefieldInfo["warhash"];
		Debug.Log("Battlefield.NetworkFullBattlefieldInfo soldiers hash, total of " + warhash.Count + " items");
		foreach (DictionaryEntry o in warhash)
		{
			try
			{
				int       id = (int) o.Key;
				Hashtable wd = (Hashtable) o.Value;

				NetworkSoldierDrop(id, wd);
			}
			catch (Exception ex)
			{
				Debug.LogError("NetworkFullBattlefieldInfo warriors exception: " + ex);
			}
		}

		Hashtable vehash = (Hashtable)battlefieldInfo["vehash"];
		Debug.Log("Battlefield.NetworkFullBattlefieldInfo vehicle hash, total of " + vehash.Count + " items");
		foreach (DictionaryEntry o in vehash)
		{
			try
			{
				Hashtable vd = (Hashtable) o.Value;
				if (Vehicle.IsCarrierData(vd))
				{
					RemoteProduceVehicle(vd);
					KnownCarriers.Add((int) o.Key);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("NetworkFullBattlefieldInfo lander exception: " + ex);
			}
		}
		// Carrier keys are removed so the second pass produces every remaining vehicle once.
		// Removing a key the table lacks does nothing.
		foreach (int key in KnownCarriers)
		{
			vehash.Remove(key);
		}
		foreach (DictionaryEntry o in vehash)
		{
			try
			{
				Hashtable vd = (Hashtable)o.Value;
				RemoteProduceVehicle(vd);
			}
			catch (Exception ex)
			{
				Debug.LogError("NetworkFullBattlefieldInfo vehicles exception: " + ex);
			}
		}

		// missions
		if (battlefieldInfo.ContainsKey("mihash"))
		{
			Debug.Log("Battlefield.NetworkFullBattlefieldInfo has mihash");
			var hs = (Hashtable[]) battlefieldInfo["mihash"];
			foreach (var h in hs)
			{
				Debug.Log("Battlefield.NetworkFullBattlefieldInfo unpacking mission");
				ReceiveSandboxMessage(h);
			}
		}

		// cargo
		if (battlefieldInfo.ContainsKey("cahash"))
		{
			Debug.Log("Battlefield.NetworkFullBattlefieldInfo has cahash");
			CargoSystem.ReceiveNetworkUpdate((Hashtable) battlefieldInfo["cahash"]);
		}
		if (battlefieldInfo.ContainsKey("evac"))
		{
			var h = (Hashtable) battlefieldInfo["evac"];
			Debug.LogFormat("Battlefield.NetworkFullBattlefieldInfo has evac, count = {0}", h.Count);
			foreach (DictionaryEntry d in h)
			{
				int soldierId = (int) d.Key;
				int heliId = (int) d.Value;
				evacuatedOnBoard.Add(soldierId, heliId);
			}
			Debug.LogFormat("Battlefield.NetworkFullBattlefieldInfo evacuatedOnBoard count = {0}", evacuatedOnBoard.Count);
		}

		UpdateLandingZoneRelations();
	}
	
	/// <summary>
	/// Builds the snapshot that NetworkFullBattlefieldInfo reads. Warriors and vehicles about to be
	/// cleaned up are left out, and the timer is sent as remaining seconds.
	/// </summary>
	public static Hashtable FullBattlefieldInfo()
	{	
		var result = new Hashtable();

		// dynamic turrets
		Hashtable dynamicTurretsInfo = JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.GetAllTurretsInfo();
		result.Add("dynamicTurrets", dynamicTurretsInfo);
		
		var sphash = new Hashtable();
		foreach (KeyValuePair<Vector3, SoldierPosition> pair in soldierPosition)
		{
			Vector3 pos = pair.Key;
			SoldierPosition sp  = pair.Value;

			sphash.Add(pos, sp.Info());
		}
		result.Add("sphash", sphash);

		var warhash = new Hashtable();
		foreach (KeyValuePair<int, WarriorController> pair in warriors)
		{
			int id = pair.Key;
			WarriorController wc = pair.Value;
			if (wc.IsCleaningUpSoon())
			{
				continue;
			}
			warhash.Add(id, wc.Info());
		}
		result.Add("warhash", warhash);

		var vehash = new Hashtable();
		foreach (KeyValuePair<int, Vehicle> pair in vehicles)
		{
			int     id = pair.Key;
			Vehicle v  = pair.Value;

			if (v.IsCleaningUp())
			{
				continue;
			}

			vehash.Add(id, v.ProductionReport());
		}

		result.Add("timer", (float)BattleEndUnityTime - Time.time);
		result.Add("vehash", vehash);

		if (SandboxMissionMaster.Instance != null)
		{
			var missions = new List<Hashtable>();

			// Each mission is wrapped as an ordinary sandbox update, so the receiver feeds it
			// straight to ReceiveSandboxMessage. The mission count is appended last.
			foreach (var mission in SandboxMissionMaster.Instance.GetAllMissionsForNetwork())
			{
				var hash = Prepare(UPDATE_SANDBOX_MESSAGE);
				hash.Add(NETWORK_SANDBOX_MESSAGE, mission);
				missions.Add(hash);
			}
			var pck = Prepare(UPDATE_SANDBOX_MESSAGE);
			pck.Add(NETWORK_SANDBOX_MESSAGE, SandboxMissionMaster.Instance.GetMissionCountForNetwork());
			missions.Add(pck);
			result.Add("mihash", missions.ToArray());
		}

		if (CargoSystem.HasCargo())
		{
			result.Add("cahash", CargoSystem.PrepareCargoReport());
		}

		// Written only when someone is aboard, and the receiver checks for the key.
		if (evacuatedOnBoard.Count > 0)
		{
			Hashtable evac = new Hashtable();
			foreach (KeyValuePair<int, int> pair in evacuatedOnBoard)
			{
				evac.Add(pair.Key, pair.Value);
			}
			result.Add("evac", evac);
		}

		return result;
	}

	/// <summary>
	/// Every battlefield update carries its kind under the string key "k".
	/// </summary>
	private static Hashtable Prepare(int key)
	{
		var result = new Hashtable();
		result.Add("k", key);
		return result;
	}

	public static bool IsSoldierOnBoard(int soldierId)
	{
		return evacuatedOnBoard.ContainsKey(soldierId);
	}

	public static bool IsSoldierEvacuated(int soldierId)
	{
		return recentlyEvacuatedWarriors.Contains(soldierId);
	}

	public static bool IsEvacueeCrashed(int soldierId)
	{
		return recentlyCrashedEvacuees.Contains(soldierId);
	}

	public static int GetEvacuatedCount()
	{
		return recentlyEvacuatedWarriors.Count;
	}

	public static int GetTeamSize(int team)
	{
		return PhotonStarter.Ref.GetTeamSize(team);
	}

	/// <summary>
	/// Priority: historic mode; then in sandbox a win by objectives (100), a map percent if the
	/// sandbox cannot be won by amount, or 0 if it can; otherwise the map percent, or 0 without a
	/// map. The clamp keeps a sandbox map percent at 99 or below unless an early win is allowed.
	/// </summary>
	public static float GetTeam1Percent()
	{
		if (PlayerData.IsHistoric)
		{
			return HistoricMissionMaster.Instance.GetTeam1Percent();
		}
		if (IsSandboxGame())
		{
			if (SandboxMissionMaster.Instance.IsTeamWonByObjectives(EnhancedNationTeam.TeamA))
			{
				return 100.0f;
			}
			if (!SandboxMissionMaster.Instance.IsSandboxCouldBeWonByAmount())
			{
				if (MapDescriptor.Ref != null)
				{
					var result = MapDescriptor.Ref.GetTeamPercent(1);
					if(SandboxMissionMaster.Instance.IsEarlyNonObjectiveWinAllowed() == false)
					{
						result = Mathf.Clamp(result, 0.0f, 99.0f);
					}
					return result;
				}
			}
			else
			{
				return 0.0f;
			}
		}
		if (MapDescriptor.Ref != null)
		{
			return MapDescriptor.Ref.GetTeamPercent(1);
		}
		return 0.0f;
	}

	public static float GetTeam2Percent()
	{
		if (PlayerData.IsHistoric)
		{
			return HistoricMissionMaster.Instance.GetTeam2Percent();
		}
		if (IsSandboxGame())
		{
			if (SandboxMissionMaster.Instance.IsTeamWonByObjectives(EnhancedNationTeam.TeamB))
			{
				return 100.0f;
			}
			if (!SandboxMissionMaster.Instance.IsSandboxCouldBeWonByAmount())
			{
				if (MapDescriptor.Ref != null)
				{
					var result = MapDescriptor.Ref.GetTeamPercent(2);
					if(SandboxMissionMaster.Instance.IsEarlyNonObjectiveWinAllowed() == false)
					{
						result = Mathf.Clamp(result, 0.0f, 99.0f);
					}
					return result;
				}
			}
			else
			{
				return 0.0f;
			}
		}
		if (MapDescriptor.Ref != null)
		{
			return MapDescriptor.Ref.GetTeamPercent(2);
		}
		return 0.0f;
	}

	/// <summary>
	/// A tie counts as winning for both teams.
	/// </summary>
	public static bool IsTeamWinning(EnhancedNationTeam team)
	{
		if (team == EnhancedNationTeam.TeamA)
		{
			return (GetTeam1Percent() >= GetTeam2Percent());
		}
		return (GetTeam2Percent() >= GetTeam1Percent());
	}

	/// <summary>
	/// The smaller team's tick total is subtracted from both, so only the team ahead gains.
	/// Example: 5 against 3 gives bonus 3, so team 1 gains 2 and team 2 gains 0. With 5 against 0,
	/// team 1 gains 5. Points are added only when fullpoints is true.
	/// </summary>
	private static void RecalculateTeamPoints(bool fullpoints)
	{
		Team1Temporary = 0;
		Team2Temporary = 0;
		int team1manual = 0;
		int team2manual = 0;
		foreach(LandingZone lz in landingZones.Values)
		{
			if (lz.GetTeam() == EnhancedNationTeam.TeamA)
			{
				team1manual                                     += lz.costPerTick;
				Team1Temporary = Team1Temporary + lz.costBeingCapted;
			}
			if (lz.GetTeam() == EnhancedNationTeam.TeamB)
			{
				team2manual                                     += lz.costPerTick;
				Team2Temporary = Team2Temporary + lz.costBeingCapted;
			}
		}
		int bonus    = (team1manual > team2manual) ? team2manual : team1manual;
		int team1pct = (team1manual == 0) ? 0 : ((1 + bonus == 0) ? team1manual - 1 : team1manual - bonus);
		int team2pct = (team2manual == 0) ? 0 : ((1 + bonus == 0) ? team2manual - 1 : team2manual - bonus);
		if (fullpoints)
		{
			Team1Points += team1pct;
			Team2Points += team2pct;
		}
	}

	/// <summary>
	/// Sends the plain values under keys 1 and 2. Receivers overwrite their own values with them.
	/// </summary>
	private static void SendTeamPoints()
	{
		Hashtable upd = new Hashtable();
		upd.Add(1, Team1Points.GetDecrypted());
		upd.Add(2, Team2Points.GetDecrypted());
		PhotonStarter.Ref.SendTeamPoints(upd);
	}

	public static void ReceiveTeamPointsUpdate(Hashtable upd)
	{
		Team1Points = (int)upd[1];
		Team2Points = (int)upd[2];
	}

	/// <summary>
	/// Requires MapDescriptor.Ref to be set.
	/// </summary>
	public static void MapReporting()
	{
		mapMaxHeight = MapDescriptor.Ref.maxHeight;
		pointsBasedMode = MapDescriptor.Ref.gameModeSimple;
		mapName      = MapDescriptor.Ref.levelName;
	}

	/// <summary>
	/// A non-positive end time never expires.
	/// </summary>
	public static bool IsTimerExpired()
	{
		return BattleEndUnityTime > 0 && Time.time > BattleEndUnityTime;
	}

	public static bool IsGameEnded()
	{
		return BattleEnded;
	}

	public static bool IsGameWon()
	{
		MatchResults mr = JEMSingletonBehaviour<PhotonLauncher>.Instance.GetMatchResults();
		if (mr != null)
		{
			return mr.WinnerTeam == PlayerData.CurrentTeam;
		}

		return IsTeamWinning(PlayerData.CurrentTeam);
	}

	/// <summary>
	/// Puts the end 5 s in the past so IsTimerExpired is true at once. The achievement call runs
	/// only on the first expiry.
	/// </summary>
	public static void ExpireTimer()
	{
		Debug.Log("Battlefield.ExpireTimer from launcher/network");
		BattleEndUnityTime   = Time.time - 5.0f;
		BattleEndTime   = DateTime.Now;
		if (BattleEnded == false)
		{
			BattleEnded = true;
			JEMSingletonBehaviour<AchievementsManager>.Instance.BattleEnded();
		}
	}

	/// <summary>
	/// Takes remaining seconds and converts them into both clocks. A negative value is replaced by
	/// 600 s.
	/// </summary>
	public static void UpdateTimer(float newTimer)
	{
		float timerValue = newTimer;
		if (timerValue < 0)
		{
			timerValue = 600;
			Debug.Log("Battlefield.UpdateTimer: timer is < 0F, changing timer to " + timerValue + " seconds");
		}

		BattleEndUnityTime     = Time.time + timerValue;
		BattleEndTime     = DateTime.Now.AddSeconds(timerValue);
	}

	public static bool ShouldShowTeamPoints()
	{
		return (MapDescriptor.Ref != null && MapDescriptor.Ref.IsPointGame());
	}

	public static bool IsNightMap()
	{
		return PlayerData.IsNightMap;
	}

	public static bool IsSandboxGame()
	{
		return SandboxMissionMaster.Instance != null;
	}

	public static float GetMobAimDelay()
	{
		return IsSandboxGame() ? 15.0f : 0.0f;
	}

	public static bool IsSandboxCouldBeLostByAmount()
	{
		return SandboxMissionMaster.Instance.IsSandboxCouldBeLostByAmount();
	}

	public static bool IsSandboxCouldBeWonByAmount()
	{
		return SandboxMissionMaster.Instance.IsSandboxCouldBeWonByAmount();
	}

	public static bool IsEvacLocation(LandingZone lz)
	{
		return IsSandboxGame() && SandboxMissionMaster.Instance.IsEvacuationLocation(lz);
	}
	
	public static bool IsLeading()
	{
		return LeadingActor();
	}

	/// <summary>
	/// False without a PhotonStarter, so offline nothing acts as leader.
	/// </summary>
	public static bool LeadingActor()
	{
		if (PhotonStarter.Ref == null)
		{
			return false;
		}
		return PhotonStarter.Ref.IsLowestActorId();
	}

	/// <summary>
	/// Requires PhotonStarter.Ref to be set.
	/// </summary>
	public static int ActorId()
	{
		return PhotonStarter.Ref.LocalPlayerId();
	}

	public static float GetCurrentMaxHeight()
	{
		return mapMaxHeight;
	}

    public static Vehicle[] GetAllVehicles()
    {
	    return vehicles.Values.ToArray();
    }


    /// <summary>
    /// The handler on the static scene event is removed again in OnSingletonDestroyed, so a
    /// destroyed instance is not called.
    /// </summary>
    protected override void OnAwake()
    {
	    base.OnAwake();
	    SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    /// <summary>
    /// Needs no Photon preparation and finishes after a single yield.
    /// </summary>
    protected override IEnumerator OnPreparePhoton()
    {
	    yield return null;
    }

    protected override void OnSingletonDestroyed()
    {
	    base.OnSingletonDestroyed();
	    SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }
}
