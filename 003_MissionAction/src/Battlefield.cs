/*
 * Keeps one static registry of a networked battle and keeps every client's copy in step over
 * Photon. The registry holds landing zones, capture positions, infantry, vehicles, helicopters,
 * evacuees, vehicle parking spots and runtime paths. A local action first changes the local
 * dictionaries, then sends a Hashtable tagged under "k" with an UPDATE_ code;
 * ReceiveBattlefieldUpdate sends each code to a Network or Remote handler, which applies the same
 * change without sending again. Zone ownership is rebuilt from scratch by
 * UpdateLandingZoneRelations after most changes and every three seconds from Update. A joining
 * client gets the whole state at once through FullBattlefieldInfo and NetworkFullBattlefieldInfo,
 * while the leading client (LeadingActor) sets the round timer, accumulates team points and syncs
 * both.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using ServerCommon.DataClasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Battlefield : Singleton<Battlefield>
{
    /// <summary>
    /// Prefix of runtime path names made for landed vehicles: vehicle id 3005 gets the path
    /// "lp_3005". The path is stored in TemporaryPaths, so GetPath finds it before any PathMap
    /// lookup.
    /// </summary>
    public const string LandingPathPrefix = "lp_";

    /// <summary>
    /// Message kinds, carried under key "k" of every battlefield update (see Prepare).
    /// ReceiveBattlefieldUpdate switches on them, so a new kind needs both a Send method and a
    /// matching case there; a code with no case is logged as an error on receipt.
    /// </summary>
    internal const int UPDATE_DROP               = 1;
    internal const int UPDATE_DEAD               = 2;
    internal const int UPDATE_ARRIVAL            = 3;
    internal const int UPDATE_LESS_SOLDIERS      = 4;
    internal const int UPDATE_SP                 = 5;
    internal const int UPDATE_VEHICLE_PRODUCE    = 6;
    internal const int UPDATE_VEHICLE_DEAD       = 7;
    internal const int UPDATE_VEHICLE_ORDERS     = 8;
    internal const int UPDATE_VEHICLE_POSITION   = 9;
    internal const int UPDATE_WARRIOR_MESSAGE    = 10;
    internal const int UPDATE_WARRIOR_RUN_TO     = 11;
    internal const int UPDATE_WARRIOR_STAY_HERE  = 12;
    internal const int UPDATE_WARRIOR_PICK_UP    = 13;
    internal const int UPDATE_SANDBOX_MESSAGE    = 14;
    internal const int UPDATE_RESTORE_POSITION   = 15;
    internal const int UPDATE_TIMER_SYNC         = 16;
    internal const int UPDATE_CHATTER            = 17;
    internal const int UPDATE_CARGO              = 18;
    internal const int UPDATE_VEHICLE_LANDING    = 19;
    internal const int UPDATE_SOLDIER_EVAC       = 20;
    internal const int UPDATE_SOLDIER_MASS_EVAC  = 21;
    internal const int UPDATE_SOLDIER_EVAC_DONE  = 22;
    internal const int UPDATE_CLEANUP_TIMER      = 23;

    /// <summary>
    /// Called with the whole zone dictionary after each RegisterLandingZone. It starts as an empty
    /// lambda, so it can be invoked without a null check.
    /// </summary>
    public static System.Action<Dictionary<string, LandingZone>> OnLandingZonesChanged = (a) => { };
    /// <summary>
    /// Capture positions keyed by world position. Dictionary lookups on Vector3 keys use Equals,
    /// which compares components exactly, so a position must be looked up with the very coordinates
    /// it registered with.
    /// </summary>
    public static Dictionary<Vector3, SoldierPosition> soldierPosition = new Dictionary<Vector3, SoldierPosition>();
    /// <summary>
    /// Position state from a full-state snapshot that arrived before the matching position
    /// registered. RegisterSoldierPosition applies the entry and removes it.
    /// </summary>
    public static Dictionary<Vector3, ExitGames.Client.Photon.Hashtable> soldierPositionNetworkData = new Dictionary<Vector3, ExitGames.Client.Photon.Hashtable>();
    /// <summary>
    /// Zones keyed by name. Two-part path codes and several helpers index this dictionary directly,
    /// so an unknown name throws there instead of returning null.
    /// </summary>
    public static Dictionary<string, LandingZone> landingZones = new Dictionary<string, LandingZone>();
    /// <summary>
    /// For each zone, the positions found inside it when they registered. It is filled only by
    /// RegisterSoldierPosition, and a position can appear under several zones.
    /// </summary>
    public static Dictionary<LandingZone, List<SoldierPosition>> landingZonesPositionsInside = new Dictionary<LandingZone, List<SoldierPosition>>();
    // delay between each trooper of a group, to disperse it
    [SerializeField]
    private float SoldierGroupDropPause = 1;
    
    /// <summary>
    /// Live infantry by id. Ids come from airborneCounter for local spawns or from the message for
    /// remote ones, and each id appears at most once.
    /// </summary>
    private static Dictionary<int, WarriorController> warriors = new Dictionary<int, WarriorController>();
    /// <summary>
    /// Warriors that arrived inside a zone and count toward holding it. Every key must also be in
    /// warriors; RemoveWarrior keeps this true by removing from both.
    /// </summary>
    private static Dictionary<int, LandingZone> warriorsInsideLZ = new Dictionary<int, LandingZone>();
    /// <summary>
    /// Warriors still running toward a capture position, together with that position. A death on
    /// the way uses this to release the place the warrior reserved.
    /// </summary>
    private static Dictionary<int, SoldierPosition> runningWarriors = new Dictionary<int, SoldierPosition>();
    /// <summary>
    /// Soldier id to helicopter actor id, for evacuees now on board.
    /// </summary>
    private static Dictionary<int, int> evacuatedOnBoard = new Dictionary<int, int>();
    /// <summary>
    /// Soldiers whose evacuation finished, and evacuees lost with their helicopter or killed while
    /// waiting. Only FlushBattlefield clears either list.
    /// </summary>
    private static List<int> recentlyEvacuatedWarriors = new List<int>();
    private static List<int> recentlyCrashedEvacuees = new List<int>();

    /// <summary>
    /// Warriors now running to a helicopter for pickup, each with the callback that
    /// LocalSoldierArrived runs when it gets there. The same keys are counted against free seats.
    /// </summary>
    private static Dictionary<int, System.Action<int, int>> pickUpWarriorsCallbacks = new Dictionary<int, System.Action<int, int>>();

    private static Dictionary<int, Vehicle> vehicles = new Dictionary<int, Vehicle>();
    /// <summary>
    /// Ids of carrier vehicles. FindClosestCarrier searches them, and NetworkFullBattlefieldInfo
    /// uses them to load carriers before other vehicles.
    /// </summary>
    private static List<int> KnownCarriers = new List<int>();
    /// <summary>
    /// Parking spots keyed by the parking transform position, each with one slot per team.
    /// </summary>
    private static Dictionary<Vector3, FortifyPositionDetails> vehicleFortifyPosition = new Dictionary<Vector3, FortifyPositionDetails>();

    /// <summary>
    /// Next ids for infantry and for vehicles. RoundStart gives both a per-player offset.
    /// </summary>
    private static int airborneCounter = 1;
    private static int vehicleCounter = 1;

    /// <summary>
    /// Points registered by id. Dictionary.Add throws on a repeated id.
    /// </summary>
    private static Dictionary<int, GameObject> indexedPoints = new Dictionary<int, GameObject>();

    /// <summary>
    /// Helicopters keyed by the actor id of their player, so each player has at most one entry.
    /// </summary>
    private static Dictionary<int,PhotonHelicopterBase> helicopters = new Dictionary<int, PhotonHelicopterBase>();
    /// <summary>
    /// Reused lists that collect keys before removal, because a Dictionary cannot change while its
    /// Keys are enumerated.
    /// </summary>
    private static List<int> evacuationRemoveBuffer = new List<int>();
    private static List<int> deadEvacueesBuffer = new List<int>();

    /// <summary>
    /// Scratch list that GetWarriorIDForPickUp fills inside PickUpSoldierStart and that is read at
    /// once.
    /// </summary>
    private static List<int> TempIDsStorage = new List<int>();

    /// <summary>
    /// Paths made at runtime, by name. GetPath and IsDestinationReachableForVehicle check it before
    /// PathMap.
    /// </summary>
    private static Dictionary<string, List<Vector3>> TemporaryPaths = new Dictionary<string, List<Vector3>>();

    /// <summary>
    /// Airdrops and UFOs now in the world, kept for the range queries below.
    /// </summary>
    private static List<Airdrop> airdrops = new List<Airdrop>();
    private static List<UFOScript> ufos = new List<UFOScript>();

    //==========================================================================

    public static DateTime BattleEndTime;

    /// <summary>
    /// Fixed round cap of one hour, in seconds.
    /// </summary>
    public static float MaxRoundDuration => 3600f;
    
    /// <summary>
    /// Keys for payload fields inside battlefield updates. Sender and receiver must use the same
    /// key and the same value type for each field.
    /// </summary>
    private static byte NETWORK_SOLDIER_ID          = 201;
    private static byte NETWORK_OFFENDER            = 202;
    private static byte NETWORK_FROM_GROUND         = 203;
    private static byte NETWORK_DEATH_DATA          = 204;
    private static byte NETWORK_SOLDIER_POSITION    = 205;
    private static byte NETWORK_DAMAGE_AMOUNT       = 206;
    private static byte NETWORK_WARRIOR_INFO        = 207;
    private static byte NETWORK_VEHICLE_INFO        = 208;
    private static byte NETWORK_SOLDIER_DESTINATION = 209;
    private static byte NETWORK_POSITION_DATA       = 210;
    private static byte NETWORK_POSITION_TEAM       = 211;
    private static byte NETWORK_VEHICLE_ID          = 212;
    private static byte NETWORK_BY_DEPLOYED         = 213;
    private static byte NETWORK_WARRIOR_DESTINATION = 214;
    private static byte NETWORK_TIME_PERIOD         = 215;
    private static byte NETWORK_SANDBOX_MESSAGE     = 216;
    private static byte NETWORK_CHATTER             = 217;
    private static byte NETWORK_CARGO               = 218;
    private static byte NETWORK_VEHICLE_LANDING     = 219;
    private static byte NETWORK_HELICOPTER_ID       = 220;
    private static byte NETWORK_EVAC_STATUS         = 221;
    private static byte NETWORK_CLEANUP_TIMER       = 222;
    private static byte NETWORK_VEHICLE_CLEANUP     = 223;

    /// <summary>
    /// Set once per battle by ExpireTimer and reset by FullClearBattlefield.
    /// </summary>
    public static bool BattleEnded = false;

    /// <summary>
    /// Obscured values from the anti-cheat library are kept encrypted in memory, and Update changes
    /// their keys every send cycle. BattleEndUnityTime is the Time.time at which the round ends; -1
    /// means no timer is set.
    /// </summary>
    public static ObscuredFloat BattleEndUnityTime = -1F;
    public static ObscuredInt Team1Points = 0;
    public static ObscuredInt Team2Points = 0;
    /// <summary>
    /// Sums of costBeingCapted over the zones each team holds, rebuilt on every point tick.
    /// </summary>
    public static ObscuredInt Team1Temporary = 0;
    public static ObscuredInt Team2Temporary = 0;

    private static string mapName = string.Empty;
    /// <summary>
    /// Map height returned by GetCurrentMaxHeight until MapReporting reads it from the map
    /// descriptor.
    /// </summary>
    private static float mapMaxHeight = 172F;
    /// <summary>
    /// Time.time after which Update runs the next one-second point tick.
    /// </summary>
    private float nextPointCount = 0.0f;
    private float pointCooldown = 1.0f;
    /// <summary>
    /// Set by MapReporting from the map's simple-mode flag. Points are recalculated only while it
    /// is true.
    /// </summary>
    private static bool pointsBasedMode = false;

    /// <summary>
    /// Time.time after which team points are sent and cipher keys change, every three seconds.
    /// </summary>
    private float nextSendTime = 0.0f;
    private float sendCooldown = 3.0f;

    /// <summary>
    /// Time.time after which zone relations are rebuilt and the timer is synced, every three
    /// seconds.
    /// </summary>
    private float updateZoneRelationsTime = 0.0f;
    private float updateZoneRelationsCooldown = 3.0f;

    /// <summary>
    /// One parking spot. Each team can hold it with one vehicle at a time, independent of the other
    /// team, and any team value other than 1 is treated as team 2.
    /// </summary>
    private class FortifyPositionDetails
    {
        bool takenByTeam1 = false;
        bool takenByTeam2 = false;
        Vehicle vehTeam1 = null;
        Vehicle vehTeam2 = null;
        VehicleParking source = null;
        
        public VehicleParking ParkingSource => source;

        /// <summary>
        /// A record for the parking with both slots free. ClearBattlefield uses it to reset spots
        /// and still keep which parking each belongs to.
        /// </summary>
        public static FortifyPositionDetails Empty(VehicleParking script)
        {
            return new FortifyPositionDetails {source = script};
        }
        
        public bool IsTankPositionFor(int team)
        {
            // Reads the parking's per-team tank flag; FindVehicleFortifyPosition sorts candidates
            // on it.
            return team == 1 ? source.tankPositionTeam1 : source.tankPositionTeam2;
        }

        /// <summary>
        /// A taken slot is freed lazily. If its vehicle was destroyed (Unity null) or is dead, the
        /// slot is cleared here before the answer, so a spot held by a gone vehicle reads as free.
        /// </summary>
        public bool IsAvailableFor(int team)
        {
            if (team == 1)
            {
                if (takenByTeam1) // then check if the vehicle is gone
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
                if (takenByTeam2) // then check if the vehicle is gone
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
        /// Overwrites whatever vehicle held the team's slot. The callers in this class check
        /// IsAvailableFor first.
        /// </summary>
        public void TakenBy(int team, Vehicle veh)
        {
            if (team == 1)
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

        /// <summary>
        /// Clears the team's slot no matter which vehicle holds it.
        /// </summary>
        public void FreedBy(int team)
        {
            if (team == 1)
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

    /// <summary>
    /// One candidate spot during FindVehicleFortifyPosition, with the distance from the search
    /// point to that parking's nearest extension.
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
    /// Order for a vehicle landed from a carrier, sent as UPDATE_VEHICLE_LANDING. The hashtable
    /// form uses keys 0 to 5 in field order, and the constructor below casts each key directly.
    /// Both members must therefore change together, and a missing key or wrong type throws.
    /// </summary>
    public class CarrierDeployOrder
    {
        public int LanderId;
        public string Name;
        public Vector3 BackupPosition;
        public Vector3 BackupDirection;
        public int VehicleId;
        public int Team;

        public CarrierDeployOrder()
        {
        }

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
    
    //================================
    
    public static Dictionary<int, WarriorController> Troops => warriors;

    /// <summary>
    /// Ends a battle but keeps the registered parking spots. It first resets every position, zone
    /// and vehicle while they can still be reached through the dictionaries. It then replaces each
    /// parking record with an empty one and empties the registries in FullClearBattlefield.
    /// Evacuation records and id counters stay; FlushBattlefield resets those.
    /// </summary>
    public static void ClearBattlefield()
    {
        foreach (SoldierPosition sp in soldierPosition.Values)
            sp.ClearStatus();
        foreach (LandingZone lz in landingZones.Values)
            lz.ClearStatus();
        foreach (Vehicle veh in vehicles.Values)
            veh.Clear();
        // Keys are copied first, because assigning a dictionary entry while enumerating its Keys
        // throws.
        var keys = new List<Vector3>(vehicleFortifyPosition.Keys);
        foreach (var key in keys)
            vehicleFortifyPosition[key] = FortifyPositionDetails.Empty(vehicleFortifyPosition[key].ParkingSource);
        FullClearBattlefield();
    }

    /// <summary>
    /// Like ClearBattlefield, but it also drops parking extensions and forgets every spot, so
    /// parkings must register again in the next scene.
    /// </summary>
    public static void UnloadBattlefield()
    {
        ClearBattlefield();
        VehicleParking.ClearExtensions();
        vehicleFortifyPosition.Clear();
    }

    // Ивент вызывается при старте раунда
    public static void RoundStart()
    {
        // Ids restart each round. For local player id 3, both counters start at 3001, so that
        // player's ids run 3001, 3002, and so on, apart from player 4's range from 4001 while
        // fewer than 1000 are made. Without PhotonStarter both counters start at 1.
        airborneCounter = 1;
        vehicleCounter = 1;
        if (PhotonStarter.Ref != null)
        {
            airborneCounter = PhotonStarter.Ref.LocalPlayerId() * 1000 + 1; // per-player offset, so ids of different players will not conflict
            vehicleCounter = PhotonStarter.Ref.LocalPlayerId() * 1000 + 1;
        }
        // Only the leader sets the round end here. Other clients get it from UPDATE_TIMER_SYNC or
        // from the full snapshot.
        if (IsLeading())
        {
            var timer = MapDescriptor.Ref.GetModeTimerSeconds();
            // The Unity time drives IsTimerExpired; the DateTime end goes to rich presence for
            // display.
            BattleEndUnityTime = Time.time + timer;
            BattleEndTime = DateTime.Now.AddMinutes(MapDescriptor.Ref.GetModeTimerMinutes());
            if (Singleton<DiscordRichPresence>.Instance != null)
            {
                Singleton<DiscordRichPresence>.Instance.UpdateBattleTime(BattleEndTime);
            }
        }
        Team1Points = 0;
        Team2Points = 0;
    }

    /// <summary>
    /// Full reset, run when the lobby scene becomes active. Beyond the shared clearing, it clears
    /// evacuation records, points mode and id counters, and drops parking spots so the next map
    /// registers its own.
    /// </summary>
    public static void FlushBattlefield()
    {
        pointsBasedMode = false;
        evacuatedOnBoard.Clear();
        recentlyEvacuatedWarriors.Clear();
        recentlyCrashedEvacuees.Clear();

        // Back to 1; RoundStart applies the per-player offset again.
        airborneCounter = 1;
        vehicleCounter = 1;

        VehicleParking.ClearExtensions();
        vehicleFortifyPosition.Clear();
        FullClearBattlefield();
    }

    /// <summary>
    /// Empties the registries used by both reset paths. Deletion notices go out for each zone and
    /// warrior before their dictionary is cleared, so listeners can still find them there.
    /// </summary>
    private static void FullClearBattlefield()
    {
        helicopters.Clear();
        soldierPosition.Clear();

        // clear all cargo
        CargoSystem.ClearCargo();
        
        foreach (var lz in landingZones.Values)
            BattlefieldNotificationCenter.Instance.LandingZoneWasDeleted.Invoke(lz);
        landingZones.Clear();

        foreach (var keyValue in warriors)
            BattlefieldNotificationCenter.Instance.WarriorWasDeleted.Invoke(keyValue.Value);
        warriors.Clear();
        
        // Counters are reset in bulk because RemoveWarrior, which lowers them one by one, is not
        // called here.
        WarriorsCounter.RemoveAllWarriors();
        warriorsInsideLZ.Clear();
        runningWarriors.Clear();
        landingZonesPositionsInside.Clear();
        TemporaryPaths.Clear();

        pickUpWarriorsCallbacks.Clear();
        vehicles.Clear();
        KnownCarriers.Clear();

        Team1Points = 0;
        Team2Points = 0;
        BattleEnded = false;

        // Back to -1, so IsTimerExpired reads false until a new timer is set.
        BattleEndUnityTime = -1F;
        BattleEndTime = new DateTime().AddYears(1);
    }

    //-----------------------------------------------------------------------------------
    // INFO REGISTRATION
    //-----------------------------------------------------------------------------------
    public static void RegisterLandingZone(string name, LandingZone lz)
    {
        // Add throws if a zone with this name exists. Zones must register before their positions,
        // because RegisterSoldierPosition matches a new position only against zones already
        // present.
        landingZones.Add(name, lz);
        OnLandingZonesChanged(landingZones);
        BattlefieldNotificationCenter.Instance.LandingZoneWasAdded.Invoke(lz);
    }
    
    /// <summary>
    /// Links a new capture position to every registered zone that contains it. It then applies any
    /// snapshot state that came before it and rebuilds zone ownership. Add throws for a second
    /// position at exactly the same coordinates.
    /// </summary>
    public static void RegisterSoldierPosition(Vector3 pos, SoldierPosition sp)
    {
        soldierPosition.Add(pos, sp);
        foreach (var lz in landingZones.Values)
        {
            if (lz.IsInsideLZ(pos))
            {
                if (!landingZonesPositionsInside.ContainsKey(lz))
                    landingZonesPositionsInside.Add(lz, new List<SoldierPosition>()); 
                landingZonesPositionsInside[lz].Add(sp);
                // A vehicle point inside a zone turns that zone's view into Dock. The check keeps
                // the change notice from firing again for a zone that is already a dock.
                if (sp is VehiclePoint && lz.viewType != LandingZone.ViewType.Dock)
                {
                    lz.ChangeViewType(LandingZone.ViewType.Dock);
                    BattlefieldNotificationCenter.Instance.LandingZoneWasChanged.Invoke(lz);
                }
            }
        }


        // State from NetworkFullBattlefieldInfo that reached this client before the position
        // loaded is applied now and dropped.
        if (soldierPositionNetworkData.ContainsKey(pos))
        {
            Debug.Log("Battlefield.RegisterSoldierPosition have delayed network initialization for " + pos);
            sp.SetupByInfo(soldierPositionNetworkData[pos]);
            soldierPositionNetworkData.Remove(pos);
        }

        UpdateLandingZoneRelations();
    }
    
    /// <summary>
    /// Does nothing for an unknown position. Otherwise it removes the position from the registry
    /// and from every zone list, then rebuilds ownership so zones stop counting it.
    /// </summary>
    public static void DestroySoldierPosition(Vector3 pos, SoldierPosition sp)
    {
        Debug.Log("destroying soldier position at " + pos);
        if (soldierPosition.ContainsKey(pos))
        {
            Debug.Log("removing position at " + pos);
            soldierPosition.Remove(pos);
            foreach (var lz in landingZones.Values)
            {
                if (landingZonesPositionsInside.ContainsKey(lz))
                    if (landingZonesPositionsInside[lz].Contains(sp))
                        landingZonesPositionsInside[lz].Remove(sp);
            }

            UpdateLandingZoneRelations();
        }
    }

    public static void RegisterIndexedPoint(int id, GameObject point)
    {
        indexedPoints.Add(id, point);
    }

    /// <summary>
    /// Spots are keyed by transform position; a second parking at the same point is logged and
    /// ignored.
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
    /// Picks and reserves a parking spot for the team near at. A spot qualifies when its team slot
    /// is free and the parking's nearest extension is within range of at. The result is
    /// Vector3.zero when none qualifies; otherwise the key returned is the one
    /// FreeVehicleFortifyPosition later expects.
    /// </summary>
    public static Vector3 FindVehicleFortifyPosition(Vehicle veh, Vector3 at, float range, int team, bool isTank = false)
    {
        Vector3 position = Vector3.zero;

        var sorting = new List<VehicleFortifySortingValue>();

        foreach (var v in vehicleFortifyPosition)
        {
            var details = v.Value;
            if (!details.IsAvailableFor(team))
                continue;
            var point = v.Key;

            // Distance is measured to the parking's nearest extension, not to its key position.
            var closeSpot = VehicleParking.ClosestExtensionToParking(at, point);
            var distance = Vector3.Distance(closeSpot, at);

            if (distance > range)
                continue;
            
            sorting.Add(new VehicleFortifySortingValue(point, details, distance));
        }

        if (sorting.Count > 0)
        {
            // Tank spots sort with key 0 and others with 1. isTank true sorts ascending, so tank
            // spots come first; false sorts descending, so plain spots come first, and ties go to
            // the nearer spot. Example for a non-tank request with a tank spot at 5 and plain
            // spots at 20 and 12: order 12, 20, 5.
            sorting.Sort((p1, p2) =>
            {
                var isTank1 = p1.details.IsTankPositionFor(team) ? 0 : 1;
                var isTank2 = p2.details.IsTankPositionFor(team) ? 0 : 1;

                if (isTank1 == isTank2)
                {
                    return p1.distanceToParking.CompareTo(p2.distanceToParking);
                }
                
                return isTank
                    ? isTank1.CompareTo(isTank2)
                    : isTank2.CompareTo(isTank1);
            });
            position = sorting.First().pos;
        }

        // !!!!! DONT FORGET TO USE Battlefield.FreeVehicleFortifyPosition EVERYWHERE !!!!!

        if (position != Vector3.zero)
        {
            // The reservation is made here, for the chosen spot only.
            vehicleFortifyPosition[position].TakenBy(team, veh);
        }

        return position;
    }

    /// <summary>
    /// Exact-key check, with the same exact Vector3 matching as the other spot methods.
    /// </summary>
    public static bool IfFortifyPositionExist(Vector3 pos)
    {
        return vehicleFortifyPosition.ContainsKey(pos);
    } 

    /// <summary>
    /// Reserves a known spot directly, without a range search. It logs and changes nothing when the
    /// position is unknown or a live vehicle holds the team slot.
    /// </summary>
    public static void TakeVehicleFortifyPosition(Vehicle veh, Vector3 pos, int team)
    {
        if (vehicleFortifyPosition.ContainsKey(pos))
        {
            if (!vehicleFortifyPosition[pos].IsAvailableFor(team))
            {
                Debug.LogError("Cant TakeVehicleFortifyPosition cant find fortifyPosition " + pos +
                               " its already taken by team " + team);
                return;
            }

            vehicleFortifyPosition[pos].TakenBy(team, veh);
        }
        else
        {
            Debug.LogError("TakeVehicleFortifyPosition cant find fortifyPosition " + pos + " for vehicle " + veh.name +
                           " id " + veh.id + " from team " + team);
        }
    }

    /// <summary>
    /// Unknown positions are ignored.
    /// </summary>
    public static void FreeVehicleFortifyPosition(Vector3 pos, int team)
    {
        if (vehicleFortifyPosition.ContainsKey(pos))
        {
            vehicleFortifyPosition[pos].FreedBy(team);
        }
    }

    /// <summary>
    /// Counts spots free for the team whose key lies within the zone radius on the XZ plane; height
    /// is ignored. With radius 50, a spot 30 units away across and 40 units lower still counts.
    /// </summary>
    public static int GetAmountOfFreeVehicleFortifyPositions(LandingZone lz, int team)
    {
        int amount = 0;
        foreach (var v in vehicleFortifyPosition)
        {
            var details = v.Value;
            if (!details.IsAvailableFor(team))
                continue;
            
            var position = v.Key;
            if (Vector2.Distance(position.GetXZ(), lz.transform.position.GetXZ()) > lz.zoneRadius)
                continue;

            amount++;
        }

        return amount;
    }
    
    //-----------------------------------------------------------------------------------
    
    //-----------------------------------------------------------------------------------
    // LANDING ZONE RELATIONS
    //-----------------------------------------------------------------------------------
    public static void UpdateLandingZoneRelations()
    {
        // Первый цикл проходим по всем зонам;
        // Здесь заполняется информация о контроле зон,пехотой и техникой
        foreach (var item in landingZones)
        {
            // Each zone's owner is rebuilt from nothing on every call; newTeam 0 means no owner or
            // contested. Warriors inside the zone are read first, then its positions, then
            // fortified vehicles for vehicle zones. The first with a team claims the zone; a later
            // one of another team resets newTeam to 0 and sets isContested. A still later one can
            // claim it again while isContested stays true, so warriors of teams 1, 2, 1 end with
            // newTeam 1, contested.
            LandingZone lz = item.Value;
            int newTeam = 0;
            int newControlPlayer = -1;
            bool hasWarrior = false;
            bool hasPosition = false;

            int totalSoldiers = 0;
            int activeSoldiers = 0;
            
            bool isContested = false;

            foreach (var warIDZoneInfo in warriorsInsideLZ)
            {
                int warriorID = warIDZoneInfo.Key;
                LandingZone warLZ = warIDZoneInfo.Value;
                if (lz == warLZ)
                {
                    // The indexer relies on every warriorsInsideLZ key also being in warriors.
                    var warrior = warriors[warriorID];
                    int warRelation = warrior.TeamRelation();
                    if (newTeam > 0 && newTeam != warRelation)
                    {
                        newTeam = 0; //Contested
                        isContested = true;
                    }
                    else if (newTeam <= 0)
                    {
                        newTeam = warRelation;
                        newControlPlayer = warrior.OwnerID;
                        hasWarrior = true;
                    }
                }
            }
            if (landingZonesPositionsInside.ContainsKey(lz))
            {
                foreach (var sp in landingZonesPositionsInside[lz])
                {
                    // Each position refreshes its own team before it is read.
                    sp.UpdateTeamStatus();
                    var spTeam = sp.GetTeam();

                    // Dynamic turret is not taken into account
                    if (!(sp is DynamicTurret)) {
                        ++totalSoldiers;
                    }
                    // Only positive teams can claim. activeSoldiers counts non-turret positions
                    // whose team equals newTeam at the moment they are visited: positions of teams
                    // 1, 1, 2 give total 3 and active 2, while the zone ends contested.
                    if (spTeam != 0) 
                    {
                        if (newTeam > 0 && newTeam != spTeam) 
                        {
                            newTeam = 0; //Contested
                            isContested = true;
                        }
                        else if (newTeam <= 0 && spTeam > 0)  
                        {
                            newTeam = spTeam;
                            newControlPlayer = sp.CapturingPlayedID;
                            hasPosition = true;
                        }
                    }

                    if (spTeam != 0 && spTeam == newTeam) 
                    {
                        hasPosition = true;
                        
                        // Dynamic turret does not provide a control point
                        if (!(sp is DynamicTurret)) {
                            ++activeSoldiers;
                        }
                    }
                }
            }

            // Vehicles count only in zones marked onlyVehicleCapture or canBeReinforced. A vehicle
            // must be fortified, its fortify point must lie inside the zone, and it must be within
            // 10 units of that point. A vehicle of another team contests the zone; one of the
            // owning team sets the reinforced flag.
            if (lz.onlyVehicleCapture || lz.canBeReinforced)
            {
                bool hasVehicleInTheZone = false;
                foreach (var entry in vehicles)
                {
                    var veh = entry.Value;
                    if (!veh.IsFortified())
                        continue;
                    if (!lz.IsInsideLZ(veh.GetFortifyPosition()))
                        continue;
                    if (veh.DistanceToFortifyPosition() > 10.0f)
                    {
                        continue;
                    }
                    
                    var vehRelation = veh.TeamRelation();

                    if (lz.onlyVehicleCapture)
                    {
                        if (newTeam > 0 && newTeam != vehRelation)
                        {
                            newTeam = 0; //Contested
                            isContested = true;
                            continue;
                        }

                        if (newTeam <= 0)
                        {
                            newTeam = vehRelation;
                        }

                        if (vehRelation == newTeam)
                        {
                            hasVehicleInTheZone = true;
                        }
                    }
                    else if (lz.canBeReinforced)
                    {
                        if (newTeam > 0 && newTeam != vehRelation)
                        {
                            newTeam = 0; //Contested
                            isContested = true;
                            continue;
                        }

                        if (newTeam <= 0)
                        {
                            newTeam = vehRelation;
                        }

                        if (vehRelation == newTeam)
                        {
                            hasVehicleInTheZone = true;
                        }
                    }
                }
                // The reinforced flag is set only for these zone kinds; other zones keep theirs.
                lz.ChangeReinforced(hasVehicleInTheZone);
            }

            // The zone receives every result on each pass, even when nothing changed.
            lz.SetPositionsStatus(hasPosition, totalSoldiers, activeSoldiers);
            lz.SetWarriorsStatus(hasWarrior);
            lz.ChangeTeam(newTeam, newControlPlayer);
            lz.SetContestedStatus(isContested);
        }
    }
    
    /// <summary>
    /// Returns the first zone, in dictionary order, that contains the point, so overlapping zones
    /// resolve to whichever comes first.
    /// </summary>
    private static LandingZone FindLandingZoneForPoint(Vector3 point)
    {
        foreach (var lz in landingZones.Values)
        {
            if (lz.IsInsideLZ(point))
                return lz;
        }
        return null;
    }
    
    /// <summary>
    /// Returns the zone that listed the position when it registered, or null.
    /// </summary>
    private static LandingZone FindLandingZoneForPosition(SoldierPosition sp)
    {
        foreach (var lz in landingZonesPositionsInside.Keys)
        {
            if (landingZonesPositionsInside[lz].Contains(sp))
                return lz;
        }
        return null;
    }

    /// <summary>
    /// Chooses at random between the two zones of byTeam nearest to toPosition on the XZ plane, or
    /// the only one if the team holds just one; null if it holds none. Random.Range with int bounds
    /// leaves out the upper bound, so maxRange 2 gives index 0 or 1.
    /// </summary>
    public static LandingZone GetLandingZoneCloseBy(Vector3 toPosition, int byTeam)
    {
        var landingZones = new List<LandingZone>(Battlefield.landingZones.Values);
        landingZones = landingZones.FindAll((lz) => lz.team == byTeam);
        if (landingZones.Count == 0)
        {
            return null;
        }

        landingZones.Sort((lz1, lz2) =>
        {
            return Vector2.Distance(toPosition.GetXZ(), lz1.transform.position.GetXZ()).CompareTo(
                Vector2.Distance(toPosition.GetXZ(), lz2.transform.position.GetXZ()));
        });
        
        int maxRange = Mathf.Min(2, landingZones.Count);
        int randomIndex = UnityEngine.Random.Range(0, maxRange);
        var closeLz = landingZones[randomIndex];
        return closeLz;
    }

    //-----------------------------------------------------------------------------------
    
    //===================================================================================
    
    public static bool PossibleCapturePointAt(Vector3 pos, int team, int warriorType)
    {
        var sp = FindSoldierPositionAt(pos, team, warriorType);
        return sp != null;
    }

    /// <summary>
    /// Outside sandbox games this is always Vector3.zero.
    /// </summary>
    public static Vector3 GetTemporaryDestinationForRegularSoldier(Vector3 pos, int team, float radius)
    {
        if (IsSandboxGame())
        {
            return SandboxMissionMaster.Instance.GetPositionForRegularSoldier(pos, radius, team);
        }
        return Vector3.zero;
    }
    
    /// <summary>
    /// Returns the first position that needs soldiers of this type and team, taken from the first
    /// zone that is available to the team and contains pos; null if there is none.
    /// </summary>
    public static SoldierPosition FindSoldierPositionAt(Vector3 pos, int team, int warriorType)
    {
        foreach (var zoneName in landingZones.Keys)
        {
            var lz = landingZones[zoneName];
            if (lz.IsAvailableToTeam(team))
            {
                if (lz.IsInsideLZ(pos) && landingZonesPositionsInside.ContainsKey(lz))
                {
                    foreach (var sp in landingZonesPositionsInside[lz])
                    {
                        if (sp.InNeedOfSoldiers(team, warriorType))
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
    /// Throws for a zone that never got a position, and for the null that GetLandingZone returns
    /// for an unknown name.
    /// </summary>
    public static List<SoldierPosition> GetSoldierPositionsIn(LandingZone lz)
    {
        return landingZonesPositionsInside[lz];
    }

    /// <summary>
    /// False if pos lies in any zone not available to the team. A point outside every zone counts
    /// as free.
    /// </summary>
    public static bool PossibleFreeDropAt(Vector3 pos, int team)
    {
        foreach (var zoneName in landingZones.Keys)
        {
            var lz = landingZones[zoneName];
            if (lz.IsInsideLZ(pos) && !lz.IsAvailableToTeam(team))
                return false;
        }
        return true;
    }

    public static LandingZone GetLandingZone(string name)
    {
        return landingZones.ContainsKey(name) ? landingZones[name] : null;
    }

    /// <summary>
    /// With inProximity, the zone's proximity test replaces its inside test; LocalVehicleDead uses
    /// this to tell whether a kill happened near an enemy zone.
    /// </summary>
    public static LandingZone GetLandingZoneAt(int team, Vector3 position, bool inProximity = false)
    {
        foreach (var lz in landingZones.Values)
        {
            if (lz.IsAvailableToTeam(team))
            {
                if (inProximity ? lz.IsInProximity(position) : lz.IsInsideLZ(position))
                {
                    return lz;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Exact-coordinate lookup; null for unknown positions.
    /// </summary>
    public static SoldierPosition GetSoldierPosition(Vector3 pos)
    {
        if (soldierPosition.TryGetValue(pos, out var res))
        {
            return res;
        }

        return null;
    }
    
    //-----------------------------------------------------------------------------------
    // HELICOPTER MANAGEMENT
    //-----------------------------------------------------------------------------------
    public static void LocalHelicopterAppeared (PhotonHelicopterBase phb)
    {
        // Local and remote helicopters register the same way, keyed by actor id. A second
        // registration for one id is logged and ignored.
        if (helicopters.ContainsKey(phb.GetActorId()))
        {
            Debug.LogError("Battlefield.LocalHelicopterAppeared() already have helicopter #" + phb.GetActorId());
            return;
        }
        helicopters.Add(phb.GetActorId(), phb);
    }

    public static void RemoteHelicopterAppeared (PhotonHelicopterBase phb)
    {
        if (helicopters.ContainsKey(phb.GetActorId()))
        {
            Debug.LogError("Battlefield.RemoteHelicopterAppeared() already have helicopter #" + phb.GetActorId());
            return;
        }
        helicopters.Add(phb.GetActorId(), phb);
    }

    /// <summary>
    /// Evacuees aboard become crashed evacuees before the helicopter is dropped. Unknown ids are
    /// only logged.
    /// </summary>
    public static void HelicopterDisappered (PhotonHelicopterBase phb)
    {
        if (!helicopters.ContainsKey(phb.GetActorId()))
        {
            Debug.LogError("Battlefield.HelicopterDisappered() didnt have helicopter #" + phb.GetActorId());
            return;
        }

        RemoveEvacueesFromDeadHelicopter(phb.GetActorId());
        helicopters.Remove(phb.GetActorId());
    }

    /// <summary>
    /// Gives each known warrior its own random cleanup delay between minTimer and maxTimer and
    /// applies it locally. The ids and delays are then sent as parallel arrays, so every client
    /// removes each warrior after the same delay. Unknown ids go into neither array, which keeps
    /// the two aligned.
    /// </summary>
    public static void LocalSoldierMassCleanup(List<int> warriorList, float minTimer, float maxTimer)
    {
        var timers = new List<float>();
        var sentIds = new List<int>();
        foreach (var wid in warriorList)
        {
            if (warriors.ContainsKey(wid))
            {
                var timer = UnityEngine.Random.Range(minTimer, maxTimer);
                warriors[wid].CleanupAfter(timer);
                timers.Add(timer);
                sentIds.Add(wid);
            }
        }

        SendMassWarriorCleanup(sentIds, timers);
    }
    
    /// <summary>
    /// Vehicle version of the mass cleanup, with the same per-id random delay and the same parallel
    /// arrays.
    /// </summary>
    public static void LocalVehicleMassCleanup(List<int> vehicleList, float minTimer, float maxTimer)
    {
        var timers = new List<float>();
        var sentIds = new List<int>();
        foreach (var vehId in vehicleList)
        {
            if (vehicles.ContainsKey(vehId))
            {
                var timer = UnityEngine.Random.Range(minTimer, maxTimer);
                vehicles[vehId].CleanupAfter(timer);
                timers.Add(timer);
                sentIds.Add(vehId);
            }
        }

        SendMassVehicleCleanup(sentIds, timers);
    }
    
    /// <summary>
    /// The group drop runs as a coroutine on the singleton instance, because static code cannot
    /// start one.
    /// </summary>
    public static void LocalSoldierDrop(Vector3 position, Vector3 destination, Quaternion rotation, int team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, float cleanupTimer = 0f)
    {
        Singleton<Battlefield>.Instance.StartSoldierSpawn(position, destination, rotation, team, type, playerID, variant, invulnerableTill, cleanupTimer);
    }

    /// <summary>
    /// Returns null when the type's prefab holds more than one warrior.
    /// </summary>
    public static WarriorController LocalSoldierImmediateDrop(Vector3 position, Vector3 destination, Quaternion rotation, int team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, bool isEvacuee = false)
    {
        return LocalSoldierSingularSpawn(position, destination, rotation, team, type, playerID, variant, invulnerableTill, isEvacuee);
    }

    /// <summary>
    /// Appends amount ids from the counter. With counter 3001 and amount 3, it appends 3001, 3002,
    /// 3003 and leaves the counter at 3004.
    /// </summary>
    public static void GenerateSoldierIDs(int amount, List<int> resultIDs)
    {
        for (int i = 0; i < amount; i++)
        {
            resultIDs.Add(airborneCounter++);
        }
    }

    /// <summary>
    /// Spawns warriors under ids made beforehand (see GenerateSoldierIDs), owned by the local
    /// player, with no destination and no network message. At most the prefab's warrior count is
    /// spawned; extra ids are logged and left unused. Each warrior gets its array index, as in the
    /// group drop.
    /// </summary>
    public static void LocalSoldierSilentSpawn(Vector3 position, Quaternion rotation, int team, int type, int[] warriorIDs)
    {
        var needToSpawnAmount = warriorIDs.Length;
        var realSpawnAmount = HelicopterLoader.Ref.GetWarriorsInPrefabAmount(type);
        if (needToSpawnAmount > realSpawnAmount)
        {
            Debug.LogError("Trying to silent spawn more soldiers of type " + type + " (" + needToSpawnAmount + ") then there is in prefab: " + realSpawnAmount);
            needToSpawnAmount = realSpawnAmount;
        }
        
        for (int i = 0; i < needToSpawnAmount; i++)
        {
            var variant = PlayerData.GetDefaultSoldierVariantForThisGame(type, team);
            
            var warrior = HelicopterLoader.Ref.LoadSingleWarrior(type, position, rotation, variant);
            var id = warriorIDs[i];
            warrior.InitializeWarrior(id, team, type, i, PhotonStarter.Ref.LocalPlayerId());
            AddWarrior(id, warrior);
        }
    }
    
    //===================================================================================
    
    //-----------------------------------------------------------------------------------
    // АИРДРОП ТРУППОВ В ГРУППЫ
    void StartSoldierSpawn (Vector3 position, Vector3 destination, Quaternion rotation, int team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, float cleanupTimer = 0f)
    {
        StartCoroutine(LocalSoldierSpawnRoutine(position, destination, rotation, team, type, playerID, variant, invulnerableTill, cleanupTimer));
    }
    
    // Выгрузка всей группы бойцов
    IEnumerator LocalSoldierSpawnRoutine (Vector3 position, Vector3 destinationPoint, Quaternion rotation, int team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, float cleanupTimer = 0f)
    {
        // Drops the prefab's whole group one warrior at a time, SoldierGroupDropPause seconds
        // apart, with no wait after the last: 4 warriors with a pause of 1 take 3 seconds. Only
        // type 0 looks for a capture position, once, before the loop; if one is found, every
        // warrior is sent to it. Otherwise the first warrior's destination is computed, and since
        // destination keeps its value between iterations, the rest share it.
        SoldierPosition targetSP = GetSoldierPositionForType(type, position, team);
        Vector3 destination = position;

        if (variant == 0)
        {
            variant = PlayerData.GetDefaultSoldierVariantForThisGame(type, team);
        }
        
        int total = HelicopterLoader.Ref.GetWarriorsInPrefabAmount(type);
        for (int i = 0; i < total; i++)
        {
            WarriorController warrior = HelicopterLoader.Ref.LoadSingleWarrior(type, position, rotation, variant);
            // Each warrior takes its own id as it spawns, so ids of one group are consecutive only
            // if nothing else spawns in between.
            int id = airborneCounter++;

            if (targetSP != null)
            {
                destination = targetSP.transform.position;
                SoldierRunToPosition(id, targetSP, team, playerID);
            }
            else if (i == 0)
            {
                // A zero destinationPoint means none was given, so the warrior runs 3 to 6 units
                // ahead and up to 5 sideways in its own frame. Otherwise the destination scatters
                // around the point by up to DeployTrooperDelta on world X and Z.
                if (destinationPoint == Vector3.zero)
                {
                    // first warrior of the group runs forward, a little bit randomly
                    destination = warrior.transform.position +
                                  warrior.transform.TransformDirection(Vector3.forward) * UnityEngine.Random.Range(3f, 6f) + 
                                  warrior.transform.TransformDirection(Vector3.right) * UnityEngine.Random.Range(-5f, 5f);
                }
                else
                {
                    float delta = Singleton<MatchLogic>.Instance.DeployTrooperDelta;
                    destination = destinationPoint +
                                  Vector3.forward * UnityEngine.Random.Range(-delta, delta) + 
                                  Vector3.right * UnityEngine.Random.Range(-delta, delta);
                }
            }

            warrior.InitializeWarrior(id, team, destination, type, i, playerID, 0, variant, false, cleanupTimer);
            if (invulnerableTill > 0f)
            {
                warrior.SetInvulnerabilityTill(invulnerableTill);
            }

            // The combat log records only the local player's own deployments.
            if (playerID == ActorId())
            {
                CombatLog.AddEvent(new CombatLog.SoldierDeployed(type));
            }

            // The drop is sent before the warrior is registered; AddWarrior then sends the added
            // notice and updates the counter.
            SendSoldierDrop(warrior);

            AddWarrior(id, warrior);
            if (i != total - 1)
            {
                yield return new WaitForSeconds(SoldierGroupDropPause);
            }
        }
    }

    /// <summary>
    /// Immediate single-warrior counterpart of the group routine, which returns the new warrior.
    /// Its destination follows the same rules as the group's first warrior, and an evacuee is
    /// marked after initialization.
    /// </summary>
    private static WarriorController LocalSoldierSingularSpawn(Vector3 position, Vector3 destinationPoint, Quaternion rotation, int team, int type, int playerID, int variant = 0, float invulnerableTill = 0f, bool isEvacuee = false)
    {
        SoldierPosition targetSP = null;
        Vector3 destination = position;

        if (variant == 0)
        {
            variant = PlayerData.GetDefaultSoldierVariantForThisGame(type, team);
        }
        
        // Only single-soldier prefabs can be spawned this way
        int total = HelicopterLoader.Ref.GetWarriorsInPrefabAmount(type);
        // Multi-warrior prefabs are refused before anything loads or any id is used.
        if (total > 1)
            return null;
        
        WarriorController warrior = HelicopterLoader.Ref.LoadSingleWarrior(type, position, rotation, variant);
        int id = airborneCounter++;

        if (targetSP != null)
        {
            destination = targetSP.transform.position;
            SoldierRunToPosition(id, targetSP, team, playerID);
        }
        else
        {
            if (destinationPoint == Vector3.zero)
            {
                // the warrior runs forward, a little bit randomly
                destination = warrior.transform.position +
                              warrior.transform.TransformDirection(Vector3.forward) * UnityEngine.Random.Range(3f, 6f) + 
                              warrior.transform.TransformDirection(Vector3.right) * UnityEngine.Random.Range(-5f, 5f);
            }
            else
            {
                var delta = Singleton<MatchLogic>.Instance.DeployTrooperDelta;
                destination = destinationPoint +
                              Vector3.forward * UnityEngine.Random.Range(-delta, delta) + 
                              Vector3.right * UnityEngine.Random.Range(-delta, delta);
            }
        }

        warrior.InitializeWarrior(id, team, destination, type, 0, playerID, 0, variant);
        if (isEvacuee)
        {
            warrior.MarkForEvac();
        }

        if (invulnerableTill > 0f)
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

    //------------------------------------------------------------------------
    // NETWORK SOLDIER DROP
    private static void NetworkSoldierDrop (int id, ExitGames.Client.Photon.Hashtable data)
    {
        // Unpacks a warrior's Info hashtable. Painted-for and the cleanup timer are optional and
        // default to 0; every other key is required, and a missing one or a wrong type throws.
        // NetworkFullBattlefieldInfo catches that per warrior.
        var position = (Vector3) data[WarriorController.NETWORK_POSITION];
        var destination = (Vector3) data[WarriorController.NETWORK_DESTINATION];
        var team = (int) data[WarriorController.NETWORK_TEAM];
        var type = (int) data[WarriorController.NETWORK_TYPE];
        var subType = (int) data[WarriorController.NETWORK_SUBTYPE];
        var owner = (int) data[WarriorController.NETWORK_OWNER];
        var paintedFor = data.ContainsKey(WarriorController.NETWORK_PAINTED_FOR) 
            ? (int) data[WarriorController.NETWORK_PAINTED_FOR] 
            : 0;
        var isEvac = (bool) data[WarriorController.NETWORK_IS_EVACUEE];

        var cleanupTimer = data.ContainsKey(WarriorController.NETWORK_CLEANUP_TIMER)
            ? (float) data[WarriorController.NETWORK_CLEANUP_TIMER]
            : 0f;
        
        NetworkSoldierDrop(id, position, destination, team, type, subType, owner, paintedFor, 0, isEvac, cleanupTimer);
    }

    /// <summary>
    /// Ignores an id that already exists. For type 0, a destination that exactly matches a
    /// registered position reserves it through SoldierRunToPosition, as the sender did, so later
    /// arrival and death messages find the running entry.
    /// </summary>
    private static void NetworkSoldierDrop(int id, Vector3 position, Vector3 destination, int team, int type, int subType,
        int ownerID, int paintedFor, int variant = 0, bool isEvacuee = false, float cleanupTimer = 0f)
    {
        if (warriors.ContainsKey(id))
        {
            Debug.LogError("Battlefield.NetworkSoldierDrop soldier " + id + " already exists!");
            return;
        }

        WarriorController warrior = HelicopterLoader.Ref.LoadSingleWarrior(type, position, Quaternion.identity, variant);
        if (warrior != null)
        {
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
    /// Clears the evacuation mark locally, then sends one mass message with every status false and
    /// no helicopter list, so receivers only clear marks. Ids unknown on this client still go into
    /// the message.
    /// </summary>
    public static void MultipleSoldiersDoNotRequireEvacAnymore(List<int> soldierList)
    {
        foreach (var id in soldierList)
        {
            if (warriors.ContainsKey(id))
            {
                warriors[id].EvacuationNotRequiredAnymore();
            }
        }

        SendSoldierMassEvac(soldierList, null,
            soldierList.ConvertAll<bool>(s => false));
    }
    
    /// <summary>
    /// Marks locally, then sends one mass message with every status true and no helicopter list, so
    /// receivers only set marks.
    /// </summary>
    public static void MultipleSoldiersRequireEvac(List<int> soldierList)
    {
        foreach (var id in soldierList)
        {
            if (warriors.ContainsKey(id))
            {
                warriors[id].MarkForEvac();
            }
        }

        SendSoldierMassEvac(soldierList, null,
            soldierList.ConvertAll<bool>(s => true));
    }
    
    /// <summary>
    /// The first record wins. A repeat for the same soldier neither changes the helicopter nor
    /// sends again.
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
    /// These two only send and change nothing locally.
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
    /// The helicopter id is optional in the message and counts as 0 when absent.
    /// </summary>
    private static void NetworkSoldierEvac(ExitGames.Client.Photon.Hashtable data)
    {
        var soldierId = (int) data[NETWORK_SOLDIER_ID];
        var helicopterId = 0;
        if (data.ContainsKey(NETWORK_HELICOPTER_ID))
        {
            helicopterId = (int) data[NETWORK_HELICOPTER_ID];
        }

        var evacStatus = (bool) data[NETWORK_EVAC_STATUS];
        NetworkSoldierEvac(soldierId, helicopterId, evacStatus);
    }

    private static void NetworkSoldierEvac(int soldierId, int helicopterId, bool evacStatus)
    {
        Debug.LogFormat("NetworkSoldierEvac soldier={0}, helicopter={1}, evac={2}", soldierId, helicopterId, evacStatus);
        // A helicopter id means the soldier is on board. Without one, the soldier is only marked
        // as waiting for evacuation. A false status removes the on-board record and the mark.
        if (evacStatus)
        {
            // When the status is false, the mark is cleared only if no helicopter id came with it;
            // with an id, only the on-board record goes.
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
            else
            {
                if (warriors.ContainsKey(soldierId))
                {
                    var warrior = warriors[soldierId];
                    warrior.MarkForEvac();
                }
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
                warriors[soldierId].EvacuationNotRequiredAnymore();
            }
        }
    }

    /// <summary>
    /// The arrays are parallel by index. Without a helicopter array every entry counts as
    /// helicopter 0, so the message only sets or clears marks.
    /// </summary>
    private static void NetworkSoldierMassEvac(ExitGames.Client.Photon.Hashtable data)
    {
        var soldierIdArray = (int[]) data[NETWORK_SOLDIER_ID];
        var helicopterIdArray = data.ContainsKey(NETWORK_HELICOPTER_ID)
            ? (int[]) data[NETWORK_HELICOPTER_ID]
            : null;
        var statusArray = (bool[]) data[NETWORK_EVAC_STATUS];
        
        var soldierList = new List<int>(soldierIdArray);
        var helicopterList = helicopterIdArray != null
            ? new List<int>(helicopterIdArray)
            : null;
        var statusList = new List<bool>(statusArray);

        for (int i = 0, len = soldierList.Count; i < len; ++i)
        {
            NetworkSoldierEvac(soldierList[i], helicopterList != null ? helicopterList[i] : 0, statusList[i]);
        }
    }

    /// <summary>
    /// Moves every soldier recorded aboard this helicopter into the evacuated list, then sends
    /// their ids. The ids are gathered first because entries cannot be removed while
    /// evacuatedOnBoard.Keys is enumerated; ToArray in the send copies the buffer before it is
    /// reused.
    /// </summary>
    public static void LocalEvacuationPerformed(int helicopterId)
    {
        evacuationRemoveBuffer.Clear();
        foreach (var soldierId in evacuatedOnBoard.Keys)
        {
            var evacValue = evacuatedOnBoard[soldierId];
            if (evacValue == helicopterId)
            {
                evacuationRemoveBuffer.Add(soldierId);
            }
        }
        foreach (var soldierId in evacuationRemoveBuffer)
        {
            recentlyEvacuatedWarriors.Add(soldierId);
            evacuatedOnBoard.Remove(soldierId);
        }
        Debug.LogFormat("LocalEvacuationPerformed for {0} soldiers", evacuationRemoveBuffer.Count);
        SendSoldierEvacFinished(evacuationRemoveBuffer);
    }

    /// <summary>
    /// Local counterpart for a lost helicopter, with no message: each client runs it from its own
    /// HelicopterDisappered. The same buffer pattern avoids changing the dictionary while it is
    /// enumerated.
    /// </summary>
    public static void RemoveEvacueesFromDeadHelicopter(int helicopterId)
    {
        deadEvacueesBuffer.Clear();
        foreach (var soldierId in evacuatedOnBoard.Keys)
        {
            var evacValue = evacuatedOnBoard[soldierId];
            if (evacValue == helicopterId)
            {
                deadEvacueesBuffer.Add(soldierId);
            }
        }
        foreach (var soldierId in deadEvacueesBuffer)
        {
            evacuatedOnBoard.Remove(soldierId);
            
            Debug.LogFormat("RemoveEvacueesFromDeadHelicopter {0}, new crashed evacuee is {1}", helicopterId, soldierId);
            recentlyCrashedEvacuees.Add(soldierId);
        }
    }
    
    /// <summary>
    /// Applies LocalEvacuationPerformed's result for the ids received. Remove on a soldier that is
    /// not on board does nothing.
    /// </summary>
    private static void NetworkSoldierEvacFinish(ExitGames.Client.Photon.Hashtable data)
    {
        Debug.LogFormat("NetworkSoldierEvacFinish received");
        if (data.ContainsKey(NETWORK_SOLDIER_ID))
        {
            var soldierIdArray = (int[]) data[NETWORK_SOLDIER_ID];
            var soldierList = new List<int>(soldierIdArray);
            foreach (var soldierId in soldierList)
            {
                recentlyEvacuatedWarriors.Add(soldierId);
                evacuatedOnBoard.Remove(soldierId);
            }
            Debug.LogFormat("NetworkSoldierEvacFinish for {0} soldiers", soldierList.Count);
        }
    }
    
    //------------------------------------------------------------------------
    // HELPER METHODS FOR SOLDIER DROP
    private static SoldierPosition GetSoldierPositionForType(int warriorType, Vector3 position, int team)
    {
        // Only type 0 infantry look for a capture position; every other type gets null.
        switch (warriorType)
        {
            // Any soldier, has a chance to run to a capture point
            case 0:
                return FindSoldierPositionAt(position, team, warriorType);
            default:
                return null;
        }
    }

    // Soldier position the new warrior is running to, found by its destination
    private static SoldierPosition GetSoldierPositionForDestination(int warriorype, Vector3 destination)
    {
        // Receiving side of the same rule: the position is the one registered at exactly the
        // destination.
        switch (warriorype)
        {
            // Any soldier, has a chance to run to a capture point
            case 0:
                return soldierPosition.ContainsKey(destination) ? soldierPosition[destination] : null;
            default:
                return null;
        }
    }
 
    //------------------------------------------------------------------------
    // HELPER METHODS FOR SOLDIER PICK UP
    public static int CountMySuitableWarrior(Vector3 position, float maxDistance, int type)
    {
        // Counts warriors within maxDistance on XZ. It counts the local player's warriors of this
        // type, plus any same-team warrior awaiting evacuation, whatever its owner or type. For
        // type 3 it also adds soldiers inside the local player's live dynamic turrets closer than
        // maxDistance; warriors count at exactly maxDistance, turrets do not.
        var count = 0;
        foreach (var item in warriors)
        {
            var warrior = item.Value;
            if ((warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId() && warrior.type == type) ||
                (warrior.GetTeam() == PlayerData.CurrentTeam && warrior.RequiresEvac()))
            {
                var distance = (warrior.transform.position).Distance2DXZ(position);
                if (distance <= maxDistance)
                    count += 1;
            }
        }
        // Чекаем турельки (чекаем локально)
        if (type  == 3)
        {
            var tm = Singleton<MatchLogic>.Instance.DynamicTurretsManager;
            
            foreach (var turr in tm.Turrets)
            {
                if (turr.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId() && !turr.IsDead())
                {
                    float distance = position.Distance2DXZ(turr.transform.position);
                    if (distance < maxDistance)
                    {
                        count += turr.GetSoldiersInside();
                    }
                }

            }
        }
        return count;
    }

    /// <summary>
    /// Same-team evacuees within maxDistance on XZ, whatever their owner or type.
    /// </summary>
    public static int CountEvacueesAround(Vector3 position, float maxDistance)
    {
        var count = 0;
        foreach (var item in warriors)
        {
            var warrior = item.Value;
            if (warrior.GetTeam() == PlayerData.CurrentTeam && warrior.RequiresEvac()) 
            {
                var distance = (warrior.transform.position).Distance2DXZ(position);
                if (distance <= maxDistance)
                    count += 1;
            }
        }
        return count;
    }

    public static int CountMyPickingUpWarriors(int type)
    {
        // Enteties which are willing to run for pick up, but not picked up yet
        var count = 0;
        foreach (var id in pickUpWarriorsCallbacks.Keys)
        {
            WarriorController warrior;
            // && binds tighter than ||, so type 0 also counts pending evacuees of any type. Ids
            // whose warrior is gone are not counted.
            if (warriors.TryGetValue(id, out warrior) && (warrior.type == type || type == 0 && warrior.RequiresEvac()))
            {
                count += 1;
            }
        }
        return count;
    }

    /// <summary>
    /// Finds the single nearest thing to pick up within maxDistance on XZ and fills warriorIDs and
    /// warriorType. Candidates are sitting warriors the local player owns with a type other than 0,
    /// or same-team evacuees, not already being picked up. The local player's turrets come after
    /// and win only if nearer than the best warrior, since minDist carries over. Returns whether
    /// anything was found.
    /// </summary>
    public static bool GetWarriorIDForPickUp(Vector3 position, float maxDistance, ObscuredInt[] availableSeatsAmount, ObscuredInt maxEvacSeats, List<int> warriorIDs, ref int warriorType)
    {
        var found = false;
        // Чекаем обычных пехотинцев
        var minDist = maxDistance;
        foreach (var item in warriors)
        {
            var warId = item.Key;
            var warrior = item.Value;
            
            if ((warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId() && warrior.type != 0) ||
                (warrior.team == PlayerData.CurrentTeam && warrior.RequiresEvac())) // any soldier of local team can be evacuated
            {
                if (!pickUpWarriorsCallbacks.ContainsKey(warId))
                {
                    // Вычисляем дистанцию по XZ!
                    var distance = (warrior.transform.position).Distance2DXZ(position);
                    if (distance < minDist)
                    {
                        if (warrior.IsSitting)
                        {
                            var warType = warrior.type;
                            
                            // Type 4 is counted against type 0 seats.
                            if (warType == 4)
                            {
                                warType = 0;
                            }

                            // Pickups already under way plus this one must fit the free seats.
                            // With 2 free seats and 1 warrior of the type already running, 1 + 1
                            // <= 2 passes; with 2 running, it fails. Evacuees check against
                            // maxEvacSeats whatever their type.
                            var pickingUp = CountMyPickingUpWarriors(warType);
                            int hasSeatsLeft = availableSeatsAmount[warType];

                            if (warrior.RequiresEvac())
                            {
                                hasSeatsLeft = maxEvacSeats;
                            }
                        
                            if (pickingUp + 1 <= hasSeatsLeft)
                            {
                                minDist = distance;
                                warriorIDs.Clear();
                                warriorIDs.Add(item.Key);

                                warriorType = warType;
                                found = true;
                            }
                        }
                    }
                }
            }
        }
        // Чекаем турельки
        var dynamicTurretsManager = Singleton<MatchLogic>.Instance.DynamicTurretsManager;
        DynamicTurret toPickUp = null;
        foreach (var turr in dynamicTurretsManager.Turrets)
        {
            if (turr.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId())
            {
                float distance = position.Distance2DXZ(turr.transform.position);
                if (distance < minDist)
                {
                    var warType = dynamicTurretsManager.TurretToSoldierTypes[turr.TurretType];
                    var pickingUp = CountMyPickingUpWarriors(warType);
                    int seatsLeft = availableSeatsAmount[warType];
                    var alreadyInThere = turr.GetSoldiersInside();
                   
                    // A turret compares pickups under way plus the soldiers already inside it with
                    // the free seats for its soldier type.
                    if (pickingUp + alreadyInThere <= seatsLeft)
                    {
                        minDist = distance;
                        toPickUp = turr;
                        warriorType = warType;
                        found = true;
                    }
                }
            }
        }

        // Choosing a turret despawns it here, and DespawnTurretLocal refills the id list,
        // replacing any warrior chosen earlier.
        if (toPickUp != null)
        {
            warriorIDs.Clear();
            dynamicTurretsManager.DespawnTurretLocal(toPickUp, warriorIDs);
        }

        return found;
    }

    /// <summary>
    /// Returns 0, with a warning, when the transform has no WarriorController.
    /// </summary>
    public static int GetWarriorOwnerID(Transform transform)
    {
        var ownerId = 0;
        var warrior = transform.GetComponent<WarriorController>();
        if (warrior != null)
        {
            ownerId = warrior.OwnerID;
        }
        else
        {
            Debug.LogWarning("Can't find WarriorController for transform " + transform.name);
        }
        return ownerId;
    }

    /// <summary>
    /// Add throws on a duplicate id. WarriorsCounter counts only warriors the local player owns, as
    /// RemoveWarrior does.
    /// </summary>
    private static void AddWarrior(int id, WarriorController warrior)
    {
        warriors.Add(id, warrior);
        BattlefieldNotificationCenter.Instance.WarriorWasAdded.Invoke(warrior);
        if (warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId())
        {
            WarriorsCounter.AddWarrior(warrior.type, 1);
        }
    }

    /// <summary>
    /// Reserves the position for the running warrior and rebuilds ownership. Add throws if the
    /// warrior already runs to a position.
    /// </summary>
    private static void SoldierRunToPosition(int warriorId, SoldierPosition sp, int team, int ownerID)
    {
        runningWarriors.Add(warriorId, sp);
        sp.SoldierRunning(team, ownerID);
        UpdateLandingZoneRelations();
    }

    /// <summary>
    /// Releases the reservation of a warrior that died on the way; the id must be in
    /// runningWarriors.
    /// </summary>
    private static void SoldierDeadRunning(int warriorId)
    {
        var sp = runningWarriors[warriorId];
        sp.SoldierWhichWasRunningNowDead();
        UpdateLandingZoneRelations();
        runningWarriors.Remove(warriorId);
    }

    //------------------------------------------------------------------------
    // SOLDIER DEATH
    private static bool IsMortarSupplyFrag(DeathData deathData, int victimTeam, int offenderId)
    {
        // True for a mortar kill on a victim of the current enemy team when the mortar was
        // supplied by someone other than the shooter.
        return deathData != null
               && deathData.ShotFromMortar
               && victimTeam == PlayerData.CurrentEnemyTeam
               && deathData.SupplierId > 0
               && deathData.SupplierId != offenderId;
    }

    /// <summary>
    /// Logs the kill for the local shooter and, for a supplied mortar kill, a supply event unless
    /// the supplier had painted the victim.
    /// </summary>
    private static void AddSoldierFragEvents(WarriorController warrior, int offenderId, bool fromGround, DeathData deathData)
    {
        CombatLog.AddEvent(new CombatLog.FragSoldier(warrior.TeamRelation(), warrior.type, fromGround)
        {
            wasPainted = warrior.IsPainted(),
            byDoorgunner = deathData != null && deathData.ShotByDoorgunner
        });

        if (IsMortarSupplyFrag(deathData, warrior.TeamRelation(), offenderId) && !warrior.IsPaintedBy(deathData.SupplierId))
        {
            CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
        }
    }

    /// <summary>
    /// Unknown ids are ignored, which also drops repeat reports. A kill by another player (negative
    /// offender ids excluded) of a warrior the local player painted counts as a painted kill. Local
    /// state is removed before the death is sent; receivers run NetworkSoldierDead, which sends
    /// nothing further.
    /// </summary>
    public static void LocalSoldierDead(int id, int offenderId, bool fromGround = false, DeathData deathData = null)
    {
        if (!warriors.TryGetValue(id, out var warrior))
            return;

        if (offenderId >= 0 && offenderId != ActorId() && warrior.IsPaintedBy(ActorId()))
        {
            CombatLog.AddEvent(new CombatLog.PaintedSoldierKill());
        }

        if (offenderId == ActorId())
        {
            AddSoldierFragEvents(warrior, offenderId, fromGround, deathData);
        }

        RemoveSoldierDead(id);
        SendSoldierDead(id, offenderId, fromGround, deathData);
        GameModeManager.OnTrooperWasDestroyed(id, offenderId);
    }

    /// <summary>
    /// Receiving side: the warrior runs its networked death before removal. The game-mode hook is
    /// called only on the client where the death was reported locally.
    /// </summary>
    private static void NetworkSoldierDead(int id, int offenderId, bool fromGround = false, DeathData deathData = null)
    {
        if (!warriors.TryGetValue(id, out var warrior))
            return;

        if (offenderId >= 0 && offenderId != ActorId() && warrior.IsPaintedBy(ActorId()))
        {
            CombatLog.AddEvent(new CombatLog.PaintedSoldierKill());
        }

        warrior.NetworkDeath();
        RemoveSoldierDead(id);

        if (offenderId == ActorId())
        {
            AddSoldierFragEvents(warrior, offenderId, fromGround, deathData);
        }
    }

    //------------------------------------------------------------------------
    // SOLDIER PICK UP AND ORDERS
    public static bool PickUpSoldierStart(Vector3 venue, float maxDistance, System.Action<int, int> callback, ObscuredInt[] availableSeatsAmount, ObscuredInt maxEvacSeats)
    {
        // Gives every chosen id the same callback and orders them to run 0.7 seconds apart, so
        // three ids start at 0, 0.7 and 1.4. Add throws if an id already has a callback; the
        // warrior search skips those.
        TempIDsStorage.Clear();
        var warriorType = -1;
        var found = GetWarriorIDForPickUp(venue, maxDistance, availableSeatsAmount, maxEvacSeats, TempIDsStorage, ref warriorType);
        if (found)
        {
            var delay = 0f;
            foreach (var id in TempIDsStorage)
            {
                pickUpWarriorsCallbacks.Add(id, callback);
                SoldierRunToLocal(id, venue, delay);
                delay += 0.7f;
            }
        }
        return found;
    }

    public static void PickUpSoldierInterrupt()
    {
        if (pickUpWarriorsCallbacks.Count > 0)
        {
            // Keys are copied to an array because the dictionary is emptied before the loop.
            var ids = pickUpWarriorsCallbacks.Keys.ToArray();
            pickUpWarriorsCallbacks.Clear();
            foreach (var id in ids)
            {
                SoldierStopRightThereLocal(id);
            }
        }
    }

    /// <summary>
    /// Sends the pickup first, then removes the warrior locally and drops its callback. Evacuees
    /// are then recorded aboard helicopterId.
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

    /// <summary>
    /// Sends the order, then applies it locally; receivers only apply it.
    /// </summary>
    public static void SoldierRunToLocal(int id, Vector3 destination, float delay = 0f)
    {
        SendWarriorRunTo(id, destination, delay);
        SoldierRunTo(id, destination, delay);
    }

    public static void SoldierRunTo(int id, Vector3 destination, float delay)
    {
        if (warriors.TryGetValue(id, out var warrior))
        {
            warrior.RunTo(destination, delay);
        }
    }

    public static void SoldierStopRightThereLocal(int id)
    {
        if (warriors.TryGetValue(id, out var warrior))
        {
            SoldierStopRightThere(warrior);
            // Stops the warrior where it stands and sends that spot, so remote copies stop at the
            // same point instead of where they happen to be.
            SendWarriorStayHere(id, warrior.GetPosition());
        }
    }

    public static void SoldierStopRightThere(int id, Vector3 position)
    {
        if (warriors.TryGetValue(id, out var warrior))
        {
            SoldierStopRightThere(warrior, position);
        }
    }

    public static void SoldierStopRightThere(WarriorController warrior)
    {
        SoldierStopRightThere(warrior, Vector3.zero);
    }

    /// <summary>
    /// Vector3.zero means stop where it is; any other value is a point to stop at.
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
    /// Removal without death. Game mode is notified even when the id is unknown.
    /// </summary>
    private static void PickUpSoldier(int id)
    {
        if (warriors.TryGetValue(id, out var warrior))
        {
            RemoveSoldierSilently(warrior, true);
        }
        GameModeManager.OnTrooperWasPickedUp(id);
    }

    //------------------------------------------------------------------------
    // SOLDIER ARRIVAL AND REMOVAL
    public static void LocalSoldierArrived(int id, Vector3 position, bool canCapture)
    {
        // Arrival cases in order. At a capture position, the soldier joins it, leaves the map and
        // the arrival is sent. With a pending pickup, the callback gets the id and type. Inside a
        // zone with canCapture, it is counted once toward holding it. Otherwise game mode is told.
        if (soldierPosition.TryGetValue(position, out var sp))
        {
            RemoveArrivedSoldier(id, sp);
            SendSoldierArrived(id);
        }
        else if (pickUpWarriorsCallbacks.TryGetValue(id, out var callback))
        {
            if (warriors.TryGetValue(id, out var warrior))
            {
                callback(id, warrior.type);
            }
        }
        else
        {
            var lz = FindLandingZoneForPoint(position);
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

    /// <summary>
    /// Expects the warrior to be running to a position, as NetworkSoldierDrop reserved it; the
    /// sender sends arrivals only at capture positions.
    /// </summary>
    private static void NetworkSoldierArrived(int id)
    {
        if (warriors.ContainsKey(id))
        {
            var sp = runningWarriors[id];
            RemoveArrivedSoldier(id, sp);
        }
    }

    /// <summary>
    /// The position takes the warrior before the running entry and the warrior itself are removed.
    /// </summary>
    private static void RemoveArrivedSoldier(int id, SoldierPosition sp)
    {
        var warrior = warriors[id];
        sp.SoldierArrived(warrior);
        if (runningWarriors.ContainsKey(id))
        {
            runningWarriors.Remove(id);
        }
        RemoveSoldierSilently(warrior, true);
    }

    /// <summary>
    /// Removes with no death event and no message. With doZoneUpdate false, ownership stays as it
    /// was until the next rebuild; Update runs one every three seconds.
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
    /// Order matters. A reservation on the way is released first, then the zone count is dropped
    /// with a rebuild, then the crash record is taken while the warrior can still be read, and only
    /// then is it removed.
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

        if (warriors.TryGetValue(id, out var warrior) && warrior.RequiresEvac() && !recentlyCrashedEvacuees.Contains(id))
        {
            Debug.LogFormat("RemoveSoldierDead {0}, adding as new crashed evacuee", id);
            recentlyCrashedEvacuees.Add(id);
        }

        RemoveWarrior(id);
    }

    /// <summary>
    /// Also drops any zone entry, so warriorsInsideLZ never keeps an id missing from warriors.
    /// </summary>
    private static void RemoveWarrior(int id)
    {
        if (warriors.TryGetValue(id, out var warrior))
        {
            if (warrior.OwnerID == PhotonStarter.Ref.LocalPlayerId())
            {
                WarriorsCounter.RemoveWarrior(warrior.OwnerHelicopter, warrior.type, 1);
            }
            BattlefieldNotificationCenter.Instance.WarriorWasDeleted.Invoke(warrior);
            warriors.Remove(id);
        }

        if (warriorsInsideLZ.ContainsKey(id))
        {
            warriorsInsideLZ.Remove(id);
        }
    }

    //------------------------------------------------------------------------
    // SOLDIER POSITIONS STATE
    public static void LocalSoldierPositionRestored(Vector3 pos, int newteam)
    {
        // Sends and rebuilds only for a known position; the position itself is not changed here.
        // Receivers apply RestoreSoldiersExternally.
        if (soldierPosition.ContainsKey(pos))
        {
            SendSoldierPositionRestore(pos, newteam);
            UpdateLandingZoneRelations();
        }
    }

    public static void NetworkSoldierPositionRestored(Vector3 pos, int newteam)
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
    /// Reads the count before sending and logs a painted-position kill when a position the local
    /// player painted goes from occupied to empty. Receivers apply the new amount.
    /// </summary>
    public static void LocalSoldierPositionDamaged(Vector3 pos, int newamount)
    {
        if (soldierPosition.ContainsKey(pos))
        {
            var soldiersBefore = soldierPosition[pos].GetSoldiersInside();
            if (soldiersBefore > 0 && newamount == 0 && soldierPosition[pos].IsPaintedBy(ActorId()))
            {
                CombatLog.AddEvent(new CombatLog.PaintedPositionKill());
            }
            SendSoldierPositionDamage(pos, newamount);
            UpdateLandingZoneRelations();
        }
    }

    /// <summary>
    /// The count is read before the external change, so the painted kill is detected the same way
    /// as on the sender.
    /// </summary>
    private static void NetworkSoldierPositionDamaged(Vector3 pos, int amount)
    {
        if (soldierPosition.ContainsKey(pos))
        {
            var sp = soldierPosition[pos];
            var soldiersBefore = sp.GetSoldiersInside();
            sp.SoldiersDecreasedExternally(amount);
            if (soldiersBefore > 0 && amount == 0 && sp.IsPaintedBy(ActorId()))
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
        if (warriors.TryGetValue(warId, out var warrior))
        {
            return warrior;
        }
        return null;
    }

    /// <summary>
    /// Returns null for unknown ids.
    /// </summary>
    public static Vehicle GetVehicle(int vehId)
    {
        return vehicles.ContainsKey(vehId) ? vehicles[vehId] : null;
    }

    //------------------------------------------------------------------------
    // VEHICLE PRODUCTION
    public static Vehicle LocalDefensivePositionProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, int team, string path = "")
    {
        // With a path, the vehicle drives it from the start; without one, it fortifies where it
        // stands. It gets a full crew and is registered and sent with its production report.
        var id = vehicleCounter++;
        var vehicle = Vehicle.LoadVehicle(pos, quat, prefabName);
        vehicle.SetId(id);
        vehicle.SetTeam(team);
        vehicle.IncreaseCrewTo(vehicle.crewMax);
        if (!string.IsNullOrEmpty(path))
        {
            vehicle.Path();
            vehicle.ResetPath(path, 0);
        }
        else
        {
            vehicle.FieldFortify();
        }
        vehicles.Add(id, vehicle);
        SendVehicleProduced(vehicle.ProductionReport());
        return vehicle;
    }

    /// <summary>
    /// Registered on this client only, with no message and no added notice.
    /// </summary>
    public static Vehicle LocalIndexedPointProduceVehicle(int pointIndex, Vector3 pos, Quaternion quat, string prefabName, int team, string path = "")
    {
        var id = vehicleCounter++;
        var vehicle = Vehicle.LoadVehicle(pos, quat, prefabName);
        vehicle.SetId(id);
        vehicle.SetTeam(team);
        vehicle.IncreaseCrewTo(vehicle.crewMax);
        if (!string.IsNullOrEmpty(path))
        {
            vehicle.ResetPath(path, 0);
            vehicle.Path();
        }
        vehicles.Add(id, vehicle);
        return vehicle;
    }

    /// <summary>
    /// Waits at, and reports to, the position registered at spId; the indexer throws for an unknown
    /// key.
    /// </summary>
    public static void LocalVehiclePointProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, Vector3 spId, int team, string path = "")
    {
        var id = vehicleCounter++;
        var vehicle = Vehicle.LoadVehicle(pos, quat, prefabName);
        vehicle.SetId(id);
        vehicle.SetTeam(team);
        vehicle.Wait();
        vehicle.ReportToSoldierPosition(soldierPosition[spId]);
        vehicle.ResetPath(path, 0);
        vehicles.Add(id, vehicle);
        BattlefieldNotificationCenter.Instance.VehicleWasAdded.Invoke(vehicle);
        SendVehicleProduced(vehicle.ProductionReport());
    }

    /// <summary>
    /// The vehicle id from the order is used as the vehicle id.
    /// </summary>
    public static int LocalLanderBackupProduce(CarrierDeployOrder cdo)
    {
        // Every client builds this vehicle from the same order, so the order's id is used and
        // nothing is sent.
        var id = cdo.VehicleId;
        var vehicle = Vehicle.LoadVehicle(cdo.BackupPosition, Quaternion.Euler(cdo.BackupDirection), cdo.Name);
        vehicle.SetId(id);
        vehicle.SetTeam(cdo.Team);
        vehicle.Fortify(false);
        vehicles.Add(id, vehicle);
        return id;
    }

    /// <summary>
    /// The runtime path is stored under "lp_" plus the given id before the vehicle is pointed at
    /// it.
    /// </summary>
    public static int LocalLanderProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, int team, List<Vector3> landingPath, int vehicleId)
    {
        var pathName = LandingPathPrefix + vehicleId;
        AddTemporaryPath(pathName, landingPath);
        var vehicle = Vehicle.LoadVehicle(pos, quat, prefabName);
        vehicle.SetId(vehicleId);
        vehicle.SetTeam(team);
        vehicle.Path();
        vehicle.ResetPath(pathName, 0);
        vehicles.Add(vehicleId, vehicle);
        return vehicleId;
    }

    /// <summary>
    /// Run on the lander's own client. It records the carrier, takes a new vehicle id, fills the
    /// order with id and team and sends it, so other clients build the same vehicle.
    /// </summary>
    public static int PublishLanderProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, int team, List<Vector3> landingPath, CarrierDeployOrder initialOrder)
    {
        if (!KnownCarriers.Contains(initialOrder.LanderId))
        {
            KnownCarriers.Add(initialOrder.LanderId);
        }

        var id = vehicleCounter++;
        var pathName = LandingPathPrefix + id;
        AddTemporaryPath(pathName, landingPath);
        var vehicle = Vehicle.LoadVehicle(pos, quat, prefabName);
        vehicle.SetId(id);
        vehicle.SetTeam(team);
        vehicle.Path();
        vehicle.ResetPath(pathName, 0);
        vehicles.Add(id, vehicle);

        initialOrder.VehicleId = id;
        initialOrder.Team = team;
        SendVehicleLanded(initialOrder.GetHashtable());
        return id;
    }

    /// <summary>
    /// When the lander is registered, alive and has a VehicleCarrier, the carrier deploys the
    /// order; otherwise the vehicle appears at the order's backup position.
    /// </summary>
    private static void RemoteVehicleLanding(ExitGames.Client.Photon.Hashtable details)
    {
        var cdo = new CarrierDeployOrder(details);

        VehicleCarrier carrier = null;
        if (vehicles.TryGetValue(cdo.LanderId, out var lander) && !lander.IsDead())
        {
            carrier = lander.gameObject.GetComponent<VehicleCarrier>();
        }

        if (carrier == null)
        {
            // the carrier is gone, so the vehicle appears at its backup position
            LocalLanderBackupProduce(cdo);
            return;
        }

        if (!KnownCarriers.Contains(cdo.LanderId))
        {
            KnownCarriers.Add(cdo.LanderId);
        }
        carrier.NetworkDeployOrder(cdo);
    }

    /// <summary>
    /// landingZones[name] throws for an unknown zone. A convoyFollow of 0 means no vehicle to
    /// follow.
    /// </summary>
    public static int LocalConvoyZoneProduceVehicle(Vector3 pos, Quaternion quat, string prefabName, string name, int team, string path = "", int convoyFollow = 0)
    {
        var id = vehicleCounter++;
        var vehicle = Vehicle.LoadVehicle(pos, quat, prefabName);
        vehicle.SetId(id);
        vehicle.SetTeam(team);
        if (convoyFollow != 0)
        {
            vehicle.SetConvoyFollow(convoyFollow);
        }
        vehicle.Path();
        vehicle.ReportToLandingZone(landingZones[name]);
        vehicle.ResetPath(path, 0);
        vehicles.Add(id, vehicle);
        BattlefieldNotificationCenter.Instance.VehicleWasAdded.Invoke(vehicle);
        SendVehicleProduced(vehicle.ProductionReport());
        return id;
    }

    /// <summary>
    /// Key 0 of a production report is the vehicle id. A vehicle already known is logged and
    /// ignored.
    /// </summary>
    public static void RemoteProduceVehicle(ExitGames.Client.Photon.Hashtable data)
    {
        var id = (int) data[0];
        if (vehicles.ContainsKey(id))
        {
            Debug.LogError("Battlefield.RemoteProduceVehicle we already have vehicle " + id);
            return;
        }

        var vehicle = Vehicle.LoadVehicle(data);
        vehicles.Add(vehicle.id, vehicle);
        BattlefieldNotificationCenter.Instance.VehicleWasAdded.Invoke(vehicle);
    }

    /// <summary>
    /// The id is an actor id; only the local player's helicopter cancels pending pickups.
    /// </summary>
    public static void HelicopterDead(int id)
    {
        if (id == PhotonStarter.Ref.LocalPlayerId())
        {
            PickUpSoldierInterrupt();
        }
    }

    //------------------------------------------------------------------------
    // VEHICLE DEATH AND REMOVAL
    private static void AddVehicleFragEvents(Vehicle vehicle, int offenderId, int byDeployedUnit, bool nearEnemyZone, DeathData deathData)
    {
        CombatLog.AddEvent(new CombatLog.FragVehicle(vehicle.TeamRelation(), vehicle.hitpoints, byDeployedUnit, nearEnemyZone)
        {
            wasPainted = vehicle.IsPainted(),
            byDoorgunner = deathData != null && deathData.ShotByDoorgunner
        });

        if (IsMortarSupplyFrag(deathData, vehicle.TeamRelation(), offenderId) && !vehicle.IsPaintedBy(deathData.SupplierId))
        {
            CombatLog.AddEvent(new CombatLog.MortarFragSupply(deathData.SupplierId));
        }
    }

    /// <summary>
    /// Unknown ids are ignored, which drops repeat reports; offender 0 means no offender. For a
    /// local kill, nearEnemyZone is true when the vehicle's center is within proximity of a zone
    /// held by its enemy team.
    /// </summary>
    public static void LocalVehicleDead(int id, int offenderId, int byDeployedUnit = -1, DeathData deathData = null)
    {
        if (!vehicles.TryGetValue(id, out var vehicle))
            return;

        if (offenderId != 0 && offenderId != ActorId() && vehicle.IsPaintedBy(ActorId()))
        {
            CombatLog.AddEvent(new CombatLog.PaintedVehicleKill());
        }

        if (offenderId == ActorId())
        {
            var enemyZone = GetLandingZoneAt(vehicle.EnemyTeam(), vehicle.GetCenterPosition(), true);
            AddVehicleFragEvents(vehicle, offenderId, byDeployedUnit, enemyZone != null, deathData);
        }

        vehicles.Remove(id);
        BattlefieldNotificationCenter.Instance.VehicleWasDeleted.Invoke(vehicle);
        UpdateLandingZoneRelations();
        SendVehicleDead(id, offenderId, byDeployedUnit, deathData);
    }

    /// <summary>
    /// Receiving side: nothing is sent again, and nearEnemyZone is always passed as false.
    /// </summary>
    private static void RemoteVehicleDead(int id, int offenderId, int byDeployedUnit = -1, DeathData deathData = null)
    {
        if (!vehicles.TryGetValue(id, out var vehicle))
            return;

        vehicle.RemoteDead();

        if (offenderId != 0 && offenderId != ActorId() && vehicle.IsPaintedBy(ActorId()))
        {
            CombatLog.AddEvent(new CombatLog.PaintedVehicleKill());
        }

        if (offenderId == ActorId())
        {
            AddVehicleFragEvents(vehicle, offenderId, byDeployedUnit, false, deathData);
        }

        vehicles.Remove(id);
        BattlefieldNotificationCenter.Instance.VehicleWasDeleted.Invoke(vehicle);
        UpdateLandingZoneRelations();
    }

    /// <summary>
    /// A fortified vehicle affects zones only after this rebuild or the periodic one.
    /// </summary>
    public static void LocalVehicleFortified(int id)
    {
        UpdateLandingZoneRelations();
    }

    /// <summary>
    /// Removes with no death event, no message and no deleted notice.
    /// </summary>
    public static void RemoveVehicleSilently(int id)
    {
        if (vehicles.TryGetValue(id, out var vehicle))
        {
            vehicles.Remove(id);
            vehicle.Clear();
            UpdateLandingZoneRelations();
        }
    }

    //------------------------------------------------------------------------
    // VEHICLE PATHS
    // "a,b" path code read the other way round: "b,a"
    private static string ReversePathName(string pathname)
    {
        // "zone_1,zone_3" becomes "zone_3,zone_1"; a single name or more than two parts gives
        // null.
        var parts = pathname.Split(',');
        return parts.Length == 2 ? parts[1] + "," + parts[0] : null;
    }

    private static bool IsSamePath(string vehiclePath, string pathname, string secondCheck)
    {
        // With a null second check, only an exact match counts.
        return vehiclePath == pathname || secondCheck != null && vehiclePath == secondCheck;
    }

    /// <summary>
    /// Vehicles now driving the path in either direction. The "From" variants below also count any
    /// living vehicle whose path is set, whether it is driving or not.
    /// </summary>
    public static List<Vehicle> GetVehiclesOnPath(string pathname, string secondCheck = null)
    {
        if (secondCheck == null)
        {
            secondCheck = ReversePathName(pathname);
        }

        var result = new List<Vehicle>();
        foreach (var veh in vehicles.Values)
        {
            if (veh.IsOnPath() && IsSamePath(veh.path, pathname, secondCheck))
            {
                result.Add(veh);
            }
        }
        return result;
    }

    /// <summary>
    /// Team of the first match in dictionary order, or 0.
    /// </summary>
    public static int GetVehicleTeamOnPath(string pathname, string secondCheck = null)
    {
        if (secondCheck == null)
        {
            secondCheck = ReversePathName(pathname);
        }

        foreach (var veh in vehicles.Values)
        {
            if (veh.IsOnPath() && IsSamePath(veh.path, pathname, secondCheck))
            {
                return veh.team;
            }
        }
        return 0;
    }

    public static List<Vehicle> GetVehiclesFromPath(string pathname, string secondCheck = null)
    {
        if (secondCheck == null)
        {
            secondCheck = ReversePathName(pathname);
        }

        var result = new List<Vehicle>();
        foreach (var veh in vehicles.Values)
        {
            if (!veh.IsDead() && IsSamePath(veh.path, pathname, secondCheck))
            {
                result.Add(veh);
            }
        }
        return result;
    }

    public static int GetVehicleTeamFromPath(string pathname, string secondCheck = null)
    {
        if (secondCheck == null)
        {
            secondCheck = ReversePathName(pathname);
        }

        foreach (var veh in vehicles.Values)
        {
            if (!veh.IsDead() && IsSamePath(veh.path, pathname, secondCheck))
            {
                return veh.team;
            }
        }
        return 0;
    }

    private static LandingZone FindLandingZoneOnPathEnd(Vector3 pos)
    {
        foreach (var lz in landingZones.Values)
        {
            if (lz.IsRoutePointClose(pos))
                return lz;
        }
        return null;
    }

    /// <summary>
    /// A single-name path ends at whatever zone has a route point close to its last point; a
    /// two-part code ends at its second zone, which throws if unknown. No zone at the end means
    /// reachable. A neutral zone is reachable only if vehicles can capture or reinforce it;
    /// otherwise the zone must already be the team's.
    /// </summary>
    public static bool IsDestinationReachableForVehicle(string pathname, int team)
    {
        LandingZone destination;
        var parts = pathname.Split(',');
        if (parts.Length == 1)
        {
            var path = TemporaryPaths.ContainsKey(pathname) ? TemporaryPaths[pathname] : PathMap.GetPath(pathname);
            destination = FindLandingZoneOnPathEnd(path[path.Count - 1]);
        }
        else
        {
            destination = landingZones[parts[1]];
        }

        if (destination == null)
            return true;

        if (destination.team == 0)
            return destination.onlyVehicleCapture || destination.canBeReinforced;

        return destination.team == team;
    }

    /// <summary>
    /// Overwrites any path of the same name.
    /// </summary>
    private static void AddTemporaryPath(string pathName, List<Vector3> path)
    {
        TemporaryPaths[pathName] = path;
    }

    public static void TryAddTemporaryPath(string pathName, List<Vector3> path)
    {
        AddTemporaryPath(pathName, path);
    }

    /// <summary>
    /// Runtime paths take priority. One name is a named map path and two names are the path between
    /// those zones; any other count is logged and returns null.
    /// </summary>
    public static List<Vector3> GetPath(string pathcode)
    {
        if (TemporaryPaths.ContainsKey(pathcode))
        {
            return TemporaryPaths[pathcode];
        }

        var lzs = pathcode.Split(',');
        if (lzs.Length == 1)
        {
            return PathMap.GetPath(lzs[0]);
        }
        if (lzs.Length == 2)
        {
            return PathMap.GetPath(landingZones[lzs[0]], landingZones[lzs[1]]);
        }

        Debug.LogError("Battlefield.GetPath unsupported pathcode: " + pathcode + " lzs length = " + lzs.Length);
        return null;
    }

    public static bool IsThereTeamReinforcementToLZ(string lzName, int team, bool deb = false)
    {
        // The zone name must end in an underscore and one or two digits, such as "zone_3". The
        // vehicle then counts when its path is "anything,zone_3" or of the numbered form
        // "name_1_3" with optional trailing letters or underscores. Only living-path vehicles of
        // the given team relation are checked.
        var match = Regex.Match(lzName, @"^\w+_(?<num>\d{1,2})$", RegexOptions.IgnoreCase);
        if (!match.Success)
        {
            return false;
        }

        var num = match.Groups["num"].Value;
        // The matched name holds only word characters and an underscore, so it goes into the
        // patterns as literal text.
        var numberedPathPattern = @"^\w+_(\d{1,2})_" + num + "[A-Za-z_]{0,}$";
        var zonePathPattern = @"^\w+," + lzName + "$";

        foreach (var entry in vehicles)
        {
            var veh = entry.Value;
            if (veh.TeamRelation() != team || !veh.IsOnPath())
                continue;

            if (Regex.Match(veh.path, zonePathPattern, RegexOptions.IgnoreCase).Success)
                return true;
            if (Regex.Match(veh.path, numberedPathPattern, RegexOptions.IgnoreCase).Success)
                return true;
        }
        return false;
    }

    //------------------------------------------------------------------------
    // OBJECTS IN RANGE
    public static List<Transform> GetHelicoptersInRange(int team, Vector3 point, float range)
    {
        // Uses full 3D distance, unlike most range queries here.
        var result = new List<Transform>();
        foreach (var entry in HelicopterLoader.GetHeliTeams())
        {
            if (entry.Value != team)
                continue;

            var heli = entry.Key;
            if (Vector3.Distance(heli.position, point) < range)
            {
                result.Add(heli);
            }
        }
        return result;
    }

    /// <summary>
    /// Registered helicopters of the team within range of their current position, by 3D distance.
    /// </summary>
    public static List<PhotonHelicopterBase> GetPhotonHelicoptersInRange(int team, Vector3 point, float range)
    {
        var result = new List<PhotonHelicopterBase>();
        foreach (var heli in helicopters.Values)
        {
            if (heli.GetTeam() == team && Vector3.Distance(heli.GetCurrentPosition(), point) < range)
            {
                result.Add(heli);
            }
        }
        return result;
    }

    public static PhotonHelicopterBase GetPhotonHelicopter(int id)
    {
        return helicopters.ContainsKey(id) ? helicopters[id] : null;
    }

    /// <summary>
    /// team 0 matches any team.
    /// </summary>
    public static PhotonHelicopterBase FindPhotonHelicopter(Transform targ, int team = 0)
    {
        foreach (var heli in helicopters.Values)
        {
            if (heli.transform == targ && (team == 0 || heli.GetTeam() == team))
            {
                return heli;
            }
        }
        return null;
    }

    /// <summary>
    /// Duplicates are ignored.
    /// </summary>
    public static void RegisterAirdrop(Airdrop drop)
    {
        if (!airdrops.Contains(drop))
        {
            airdrops.Add(drop);
        }
    }

    /// <summary>
    /// Also prunes destroyed airdrops, which compare equal to null in Unity.
    /// </summary>
    public static void UnregisterAirdrop(Airdrop drop)
    {
        airdrops.RemoveAll(u => u == null || u == drop);
    }

    /// <summary>
    /// XZ distance to the drop's center.
    /// </summary>
    public static List<Airdrop> GetAirdropsInRange(int team, Vector3 point, float range)
    {
        var result = new List<Airdrop>();
        foreach (var drop in airdrops)
        {
            if (drop.GetTeam() != team)
                continue;

            if (Vector2.Distance(drop.GetCenterPosition().GetXZ(), point.GetXZ()) < range)
            {
                result.Add(drop);
            }
        }
        return result;
    }

    public static void RegisterUFO(UFOScript ufo)
    {
        if (!ufos.Contains(ufo))
        {
            ufos.Add(ufo);
        }
    }

    public static void UnregisterUFO(UFOScript ufo)
    {
        ufos.RemoveAll(u => u == ufo);
    }

    public static List<UFOScript> GetUFOInRange(int team, Vector3 point, float range)
    {
        var result = new List<UFOScript>();
        foreach (var ufo in ufos)
        {
            if (Vector2.Distance(ufo.GetCenterPosition().GetXZ(), point.GetXZ()) < range)
            {
                result.Add(ufo);
            }
        }
        return result;
    }

    /// <summary>
    /// Nearest registered carrier on the XZ plane within 10000 units, or null. Carrier ids no
    /// longer among vehicles are skipped; id 0 serves as "none", and counters start at 1 or above.
    /// </summary>
    public static VehicleCarrier FindClosestCarrier(Vector3 position)
    {
        var minDistance = 10000f;
        var closestId = 0;
        foreach (var carrierId in KnownCarriers)
        {
            if (!vehicles.ContainsKey(carrierId))
                continue;

            var distance = Vector2.Distance(position.GetXZ(), vehicles[carrierId].GetPosition().GetXZ());
            if (distance < minDistance)
            {
                minDistance = distance;
                closestId = carrierId;
            }
        }

        return closestId != 0 ? vehicles[closestId].TryGetCarrier() : null;
    }

    /// <summary>
    /// XZ distance, any team.
    /// </summary>
    public static List<Vehicle> GetVehiclesInRange(Vector3 point, float range)
    {
        var result = new List<Vehicle>();
        foreach (var entry in vehicles)
        {
            var veh = entry.Value;
            if (Vector2.Distance(veh.GetPosition().GetXZ(), point.GetXZ()) < range)
            {
                result.Add(veh);
            }
        }
        return result;
    }

    /// <summary>
    /// XZ distance, team compared by raw team value.
    /// </summary>
    public static List<Vehicle> GetVehiclesInRange(int team, Vector3 point, float range)
    {
        var result = new List<Vehicle>();
        foreach (var entry in vehicles)
        {
            var veh = entry.Value;
            if (veh.team != team)
                continue;

            if (Vector2.Distance(veh.GetPosition().GetXZ(), point.GetXZ()) < range)
            {
                result.Add(veh);
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the registry key, not the object's current transform, as the position.
    /// </summary>
    public static List<SoldierPosition> GetPositionsInRange(int team, Vector3 point, float range)
    {
        var result = new List<SoldierPosition>();
        foreach (var entry in soldierPosition)
        {
            var sp = entry.Value;
            if (sp.GetTeam() != team)
                continue;

            if (Vector2.Distance(entry.Key.GetXZ(), point.GetXZ()) < range)
            {
                result.Add(sp);
            }
        }
        return result;
    }

    /// <summary>
    /// anySoldiers true ignores the team; stops at the first warrior found.
    /// </summary>
    public static bool CheckSoldiersInRange(int team, Vector3 point, float range, bool anySoldiers = false)
    {
        foreach (var entry in warriors)
        {
            var warrior = entry.Value;
            if (!anySoldiers && warrior.team != team)
                continue;

            if (warrior.GetPosition().Distance2DXZ(point) < range)
                return true;
        }
        return false;
    }

    public static List<WarriorController> GetSoldiersInRange(int team, Vector3 point, float inRange)
    {
        var result = new List<WarriorController>();
        foreach (var entry in warriors)
        {
            var warrior = entry.Value;
            if (warrior.team != team)
                continue;

            if (warrior.GetPosition().Distance2DXZ(point) < inRange)
            {
                result.Add(warrior);
            }
        }
        return result;
    }

    /// <summary>
    /// Painted warriors are seen up to maxSpotRange, others only within minDetectionRange. With the
    /// defaults, a painted warrior at 250 is included, an unpainted one at 250 is not, and nothing
    /// at 300 or beyond is.
    /// </summary>
    public static List<WarriorController> GetSoldiersSpottedOrInRange(int team, Vector3 point, float minDetectionRange = 100f, float maxSpotRange = 300f)
    {
        var result = new List<WarriorController>();
        foreach (var entry in warriors)
        {
            var warrior = entry.Value;
            if (warrior.team != team)
                continue;

            var distance = warrior.GetPosition().Distance2DXZ(point);
            if (distance >= maxSpotRange)
                continue;

            // painted soldiers are seen from afar, others only up close
            if (warrior.StillPainted() || distance < minDetectionRange)
            {
                result.Add(warrior);
            }
        }
        return result;
    }

    /// <summary>
    /// Null playerID or team disables that filter. Squared distances are compared, so range 10
    /// checks against 100.
    /// </summary>
    public static List<int> GetSoldiersIDs(int? playerID, int? team, Vector3 point, float range)
    {
        var sqrRange = Mathf.Pow(range, 2.0f);
        var ids = new List<int>();
        foreach (var keyVal in warriors)
        {
            var warrior = keyVal.Value;

            // Check for player
            if (playerID.HasValue)
            {
                if (playerID != warrior.OwnerID)
                {
                    continue;
                }
            }
            
            // Now for the team
            if (team.HasValue)
            {
                if (warrior.team != team)
                {
                    continue;
                }
            }
            
            var warriorPos = warrior.GetPosition();
            var dist = warriorPos.SqrDistance2DXZ(point);
            if (dist < sqrRange)
            {
                ids.Add(keyVal.Key);
            }
        }
        return ids;
    }

    /// <summary>
    /// Compares squared XZ distances, as GetSoldiersIDs does.
    /// </summary>
    public static List<DynamicTurret> GetDynamicTurretsInRange(int team, Vector3 point, float range)
    {
        var sqrRange = Mathf.Pow(range, 2.0f);
        var list = new List<DynamicTurret>();
        var dynamicTurretsManager = Singleton<MatchLogic>.Instance.DynamicTurretsManager;

        foreach (var turret in dynamicTurretsManager.Turrets)
        {
            if (turret.GetTeam() != team) {
                continue;
            }
            
            var turretPosition = turret.GetCenterPosition();

            // Distance in XZ
            var dist = turretPosition.SqrDistance2DXZ(point);
            if (dist < sqrRange)
            {
                list.Add(turret);
            }
        }

        return list;
    }

    public static DynamicTurret GetDynamicTurret(Vector3 pos)
    {
        var dynamicTurretsManager = Singleton<MatchLogic>.Instance.DynamicTurretsManager;
        return dynamicTurretsManager.GetTurretByID(pos);
    }

    /// <summary>
    /// A zone counts only if the team holds it and IsVehicledAndSoldiered says so. Unknown names
    /// throw.
    /// </summary>
    public static bool AtLeastOneCaptured(string [] lzs, int team) {
        foreach (var lzName in lzs)
        {
            var lz = landingZones[lzName];
            if (lz.team == team && lz.IsVehicledAndSoldiered()) return true;
        }
        return false;
    }
    
    public static int AmountOfCaptured(string [] lzs, int team)
    {
        var captured = 0;
        
        foreach (var lzName in lzs)
        {
            var lz = landingZones[lzName];
            if (lz.team == team && lz.IsVehicledAndSoldiered())
                captured++;
        }
        
        return captured;
    }

    /// <summary>
    /// Each Send method builds Prepare(code), adds fields under NETWORK_ keys and sends; the
    /// matching case in ReceiveBattlefieldUpdate must read the same keys with the same types.
    /// </summary>
    private static void SendSoldierDrop(WarriorController warrior)
    {
        var upd = Prepare(UPDATE_DROP);
        upd.Add(NETWORK_WARRIOR_INFO, warrior.Info());
        SendBattlefieldUpdate(upd);
    }
    
    /// <summary>
    /// Death data is optional; the receiver checks for its key.
    /// </summary>
    private static void SendSoldierDead(int id, int offenderId, bool fromGround = false, DeathData deathData = null)
    {
        var upd = Prepare(UPDATE_DEAD);
        upd.Add(NETWORK_SOLDIER_ID, id);
        upd.Add(NETWORK_OFFENDER, offenderId);
        upd.Add(NETWORK_FROM_GROUND, fromGround);
        if (deathData != null)
        {
            upd.Add(NETWORK_DEATH_DATA, deathData.ToHashtable());
        }
        SendBattlefieldUpdate(upd);
    }
    
    /// <summary>
    /// The helicopter id is left out when 0, and the receiver then defaults to 0.
    /// </summary>
    private static void SendSoldierEvac(int id, int helicopterId, bool evacStatus)
    {
        var upd = Prepare(UPDATE_SOLDIER_EVAC);
        upd.Add(NETWORK_SOLDIER_ID, id);
        if (helicopterId != 0)
        {
            upd.Add(NETWORK_HELICOPTER_ID, helicopterId);
        }
        upd.Add(NETWORK_EVAC_STATUS, evacStatus);
        SendBattlefieldUpdate(upd);
    }
    
    /// <summary>
    /// The helicopter array is left out when null or empty; the other two arrays must have matching
    /// lengths.
    /// </summary>
    private static void SendSoldierMassEvac(List<int> soldierId, List<int> helicopterId, List<bool> evacStatus)
    {
        var upd = Prepare(UPDATE_SOLDIER_MASS_EVAC);
        upd.Add(NETWORK_SOLDIER_ID, soldierId.ToArray());
        if (helicopterId != null && helicopterId.Count != 0)
        {
            upd.Add(NETWORK_HELICOPTER_ID, helicopterId.ToArray());
        }
        upd.Add(NETWORK_EVAC_STATUS, evacStatus.ToArray());
        SendBattlefieldUpdate(upd);
    }

    private static void SendSoldierEvacFinished(List<int> soldierId)
    {
        var upd = Prepare(UPDATE_SOLDIER_EVAC_DONE);
        upd.Add(NETWORK_SOLDIER_ID, soldierId.ToArray());
        SendBattlefieldUpdate(upd);
    }
    
    private static void SendSoldierArrived(int id)
    {
        var upd = Prepare(UPDATE_ARRIVAL);
        upd.Add(NETWORK_SOLDIER_ID, id);
        SendBattlefieldUpdate(upd);
    }
    
    private static void SendSoldierPositionDamage(Vector3 pos, int am)
    {
        var upd = Prepare(UPDATE_LESS_SOLDIERS);
        upd.Add(NETWORK_SOLDIER_POSITION, pos);
        upd.Add(NETWORK_DAMAGE_AMOUNT, am);
        SendBattlefieldUpdate(upd);
    }

    private static void SendSoldierPositionRestore(Vector3 pos, int t)
    {
        var upd = Prepare(UPDATE_RESTORE_POSITION);
        upd.Add(NETWORK_SOLDIER_POSITION, pos);
        upd.Add(NETWORK_POSITION_TEAM, t);
        SendBattlefieldUpdate(upd);
    }

    public static void SendSoldierPositionMessage(Vector3 pos, ExitGames.Client.Photon.Hashtable mes)
    {
        var upd = Prepare(UPDATE_SP);
        upd.Add(NETWORK_SOLDIER_POSITION, pos);
        upd.Add(NETWORK_POSITION_DATA, mes);
        SendBattlefieldUpdate(upd);
    }

    private static void SendVehicleLanded (ExitGames.Client.Photon.Hashtable vehData)
    {
        var upd = Prepare(UPDATE_VEHICLE_LANDING);
        upd.Add(NETWORK_VEHICLE_LANDING, vehData);
        SendBattlefieldUpdate(upd);
    }
    
    private static void SendVehicleProduced(ExitGames.Client.Photon.Hashtable vehData)
    {
        var upd = Prepare(UPDATE_VEHICLE_PRODUCE);
        upd.Add(NETWORK_VEHICLE_INFO, vehData);
        SendBattlefieldUpdate(upd);
    }

    private static void SendVehicleDead(int id, int offenderId, int byDeployedUnit = -1, DeathData deathData = null)
    {
        var upd = Prepare(UPDATE_VEHICLE_DEAD);
        upd.Add(NETWORK_VEHICLE_ID, id);
        upd.Add(NETWORK_OFFENDER, offenderId);
        upd.Add(NETWORK_BY_DEPLOYED, byDeployedUnit);
        if (deathData != null)
        {
            upd.Add(NETWORK_DEATH_DATA, deathData.ToHashtable());
        }
        SendBattlefieldUpdate(upd);
    }

    public static void SendWarriorMessage(int warriorId, ExitGames.Client.Photon.Hashtable data)
    {
        var upd = Prepare(UPDATE_WARRIOR_MESSAGE);
        upd.Add(NETWORK_SOLDIER_ID, warriorId);
        upd.Add(NETWORK_WARRIOR_INFO, data);
        SendBattlefieldUpdate(upd);
    }
    
    public static void ReceiveWarriorMessage(ExitGames.Client.Photon.Hashtable hash)
    {
        var warId = (int)hash[NETWORK_SOLDIER_ID];
        var info = (ExitGames.Client.Photon.Hashtable) hash[NETWORK_WARRIOR_INFO];
        if (warriors.TryGetValue(warId, out var warrior))
        {
            warrior.ReceiveRemoteMessage(info);
        }
    }

    public static void SendSandboxMessage(ExitGames.Client.Photon.Hashtable mes)
    {
        var upd = Prepare(UPDATE_SANDBOX_MESSAGE);
        upd.Add(NETWORK_SANDBOX_MESSAGE, mes);
        SendBattlefieldUpdate(upd);
    }

    public static void ReceiveSandboxMessage(ExitGames.Client.Photon.Hashtable message)
    {
        if (SandboxMissionMaster.Instance != null)
        {
            var photonData = (ExitGames.Client.Photon.Hashtable)message[NETWORK_SANDBOX_MESSAGE];
            SandboxMissionMaster.Instance.ReceiveNetworkMessage(photonData);
        }
    }

    /// <summary>
    /// Adds the vehicle id into the caller's own hashtable and sends it through the separate
    /// vehicle message channel. Add throws if the table already holds that key, so one table cannot
    /// be sent twice.
    /// </summary>
    public static void SendVehicularMessage(int vehId, Hashtable d)
    {
        d.Add(NETWORK_VEHICLE_ID, vehId);
        PhotonStarter.Ref.SendVehicleMessage(d);
    }

    /// <summary>
    /// Messages for vehicles this client does not know are dropped, logged only in debug mode.
    /// </summary>
    public static void ReceiveVehicularMessage(Hashtable mes)
    {
        var id = (int) mes[NETWORK_VEHICLE_ID];
        if (vehicles.ContainsKey(id))
        {
            vehicles[id].RemoteMessage(mes);
        }
        else
        {
            if (GameSettings.DebugModeBool)
                Debug.Log("ReceiveVehicularMessage for unknown vehicle " + id + " mes[0] = " + (int) mes[0]);
        }
    }

    #region Soldier orders

    private static void SendWarriorRunTo(int id, Vector3 destination, float delay)
    {
        var upd = Prepare(UPDATE_WARRIOR_RUN_TO);
        upd.Add(NETWORK_SOLDIER_ID, id);
        upd.Add(NETWORK_WARRIOR_DESTINATION, destination);
        upd.Add(NETWORK_TIME_PERIOD, delay);
        SendBattlefieldUpdate(upd);
    }
    
    private static void SendWarriorStayHere(int id, Vector3 position)
    {
        var upd = Prepare(UPDATE_WARRIOR_STAY_HERE);
        upd.Add(NETWORK_SOLDIER_ID, id);
        upd.Add(NETWORK_WARRIOR_DESTINATION, position);
        SendBattlefieldUpdate(upd);
    }
    
    private static void SendWarriorPickUp(int id)
    {
        var upd = Prepare(UPDATE_WARRIOR_PICK_UP);
        upd.Add(NETWORK_SOLDIER_ID, id);
        SendBattlefieldUpdate(upd);
    }

    #endregion

    #region Synchronization of time
    
    /// <summary>
    /// Sends remaining seconds under "timer", not an absolute time, so each client adds it to its
    /// own Time.time.
    /// </summary>
    private static void SendTimerSync(float timer)
    {
        var upd = Prepare(UPDATE_TIMER_SYNC);
        upd.Add("timer", timer);
        SendBattlefieldUpdate(upd);
    }

    public static void ReceiveTimerSync(Hashtable message)
    {
        var newTimerValue = (float) message["timer"];
        UpdateTimer(newTimerValue);
    }

    #endregion

    /// <summary>
    /// The chatter payload is passed on unchanged; RadioChatterSystem reads it.
    /// </summary>
    public static void SendChatterMessage(Hashtable chatter)
    {
        var upd = Prepare(UPDATE_CHATTER);
        upd.Add(NETWORK_CHATTER, chatter);
        SendBattlefieldUpdate(upd);
    }

    private static void ReceiveChatterMessage(Hashtable message)
    {
        var chatterInfo = (Hashtable) message[NETWORK_CHATTER];
        Singleton<RadioChatterSystem>.Instance.ReceiveNetworkChatter(chatterInfo);
    }

    public static void SendCargoUpdate(Hashtable cargoInfo)
    {
        var upd = Prepare(UPDATE_CARGO);
        upd.Add(NETWORK_CARGO, cargoInfo);
        SendBattlefieldUpdate(upd);
    }

    private static void ReceiveCargoUpdate(Hashtable message)
    {
        var cargoInfo = (Hashtable) message[NETWORK_CARGO];
        CargoSystem.ReceiveNetworkUpdate(cargoInfo);
    }

    // Cleanup

    private static void SendMassWarriorCleanup(List<int> soldierList, List<float> cleanupTimes)
    {
        var upd = Prepare(UPDATE_CLEANUP_TIMER);
        upd.Add(NETWORK_SOLDIER_ID, soldierList.ToArray());
        upd.Add(NETWORK_CLEANUP_TIMER, cleanupTimes.ToArray());
        SendBattlefieldUpdate(upd);
    }
    
    /// <summary>
    /// Shares UPDATE_CLEANUP_TIMER with the warrior cleanup; the NETWORK_VEHICLE_CLEANUP flag tells
    /// them apart.
    /// </summary>
    private static void SendMassVehicleCleanup(List<int> vehicleList, List<float> cleanupTimes)
    {
        var upd = Prepare(UPDATE_CLEANUP_TIMER);
        upd.Add(NETWORK_VEHICLE_CLEANUP, true);
        upd.Add(NETWORK_VEHICLE_ID, vehicleList.ToArray());
        upd.Add(NETWORK_CLEANUP_TIMER, cleanupTimes.ToArray());
        SendBattlefieldUpdate(upd);
    }

    /// <summary>
    /// Pairs ids and timers by index; ids past the end of the timer array are skipped, and unknown
    /// ids are ignored.
    /// </summary>
    private static void ReceiveNetworkCleanup(Hashtable data)
    {
        if (data.ContainsKey(NETWORK_VEHICLE_CLEANUP))
        {
            if (data.ContainsKey(NETWORK_VEHICLE_ID))
            {
                // MassVehicleCleanup
                var timerList = new List<float>((float[]) data[NETWORK_CLEANUP_TIMER]);
                var vehList = new List<int>((int[]) data[NETWORK_VEHICLE_ID]);
                for (int i = 0, len = vehList.Count; i < len; ++i)
                {
                    if (timerList.Count <= i)
                    {
                        continue;
                    }
                    
                    var timer = timerList[i];
                    var vehId = vehList[i];
                    if (vehicles.ContainsKey(vehId))
                    {
                        vehicles[vehId].CleanupAfter(timer);
                    }
                }
            }
        }
        else if (data.ContainsKey(NETWORK_SOLDIER_ID))
        {
            // MassWarriorCleanup
            var timerList = new List<float>((float[]) data[NETWORK_CLEANUP_TIMER]);
            var wpList = new List<int>((int[]) data[NETWORK_SOLDIER_ID]);
            for (int i = 0, len = wpList.Count; i < len; ++i)
            {
                if (timerList.Count <= i)
                {
                    continue;
                }
                
                var timer = timerList[i];
                var wpId = wpList[i];
                if (warriors.ContainsKey(wpId))
                {
                    warriors[wpId].CleanupAfter(timer);
                }
            }
        }
    }
    
    //------------------------------------------------------------------
    // PERSONAL EVENTS CONVEYOR
    //------------------------------------------------------------------
    private static void SendBattlefieldUpdate(Hashtable upd)
    {
        // All battlefield updates go out through PhotonStarter.
        PhotonStarter.Ref.SendBattlefieldUpdate(upd);
    }
    
    //------------------------------------------------------------------
    public static void ReceiveBattlefieldUpdate (Hashtable info)
    {
        // Every update must carry an int under "k"; a missing key or wrong type throws before the
        // switch.
        var msgID = (int) info["k"];

        switch (msgID)
        {
            #region Received
            
            case UPDATE_DROP:
            {
                var warriorHash = (ExitGames.Client.Photon.Hashtable) info[NETWORK_WARRIOR_INFO];
                NetworkSoldierDrop((int) warriorHash[WarriorController.NETWORK_ID], warriorHash);
                break;
            }
            case UPDATE_DEAD:
            {
                DeathData deathData = null;
                if (info.ContainsKey(NETWORK_DEATH_DATA))
                {
                    deathData = new DeathData((ExitGames.Client.Photon.Hashtable) info[NETWORK_DEATH_DATA]);
                }
                NetworkSoldierDead((int) info[NETWORK_SOLDIER_ID], (int) info[NETWORK_OFFENDER], (bool) info[NETWORK_FROM_GROUND], deathData);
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
                NetworkSoldierPositionRestored((Vector3) info[NETWORK_SOLDIER_POSITION], (int) info[NETWORK_POSITION_TEAM]);
                break;
            }
            case UPDATE_SP:
            {
                // The position is looked up by exact key.
                var sp = Battlefield.soldierPosition[(Vector3) info[NETWORK_SOLDIER_POSITION]];
                sp.ReceiveMessage((ExitGames.Client.Photon.Hashtable) info[NETWORK_POSITION_DATA]);
                break;
            }
            
            case UPDATE_VEHICLE_PRODUCE:
            {
                RemoteProduceVehicle((ExitGames.Client.Photon.Hashtable)info[NETWORK_VEHICLE_INFO]);
                break;
            }
            case UPDATE_VEHICLE_LANDING:
            {
                RemoteVehicleLanding((ExitGames.Client.Photon.Hashtable)info[NETWORK_VEHICLE_LANDING]);
                break;
            }
            case UPDATE_VEHICLE_DEAD:
            {
                DeathData deathData = null;
                if (info.ContainsKey(NETWORK_DEATH_DATA))
                {
                    deathData = new DeathData((ExitGames.Client.Photon.Hashtable) info[NETWORK_DEATH_DATA]);
                }
                RemoteVehicleDead((int) info[NETWORK_VEHICLE_ID], (int) info[NETWORK_OFFENDER], (int) info[NETWORK_BY_DEPLOYED], deathData);
                break;
            }
            case UPDATE_WARRIOR_MESSAGE:
            {
                ReceiveWarriorMessage(info);
                break;
            }
            case UPDATE_WARRIOR_RUN_TO:
            {
                SoldierRunTo((int) info[NETWORK_SOLDIER_ID], (Vector3) info[NETWORK_WARRIOR_DESTINATION], (float) info[NETWORK_TIME_PERIOD]);
                break;
            }
            case UPDATE_WARRIOR_STAY_HERE:
            {
                SoldierStopRightThere((int) info[NETWORK_SOLDIER_ID], (Vector3) info[NETWORK_WARRIOR_DESTINATION]);
                break;
            }
            case UPDATE_WARRIOR_PICK_UP:
            {
                PickUpSoldier((int) info[NETWORK_SOLDIER_ID]);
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
                Debug.LogError("ReceiveBattlefieldUpdate : strange key = " + msgID);
                break;
            }
            #endregion
        }
    }

    /// <summary>
    /// Applies a full-state snapshot from FullBattlefieldInfo: timer, turrets, positions, warriors,
    /// carriers, other vehicles, missions, cargo and evacuees, in that order, then rebuilds
    /// ownership. Timer, turret, position, warrior and vehicle entries are required; "mihash",
    /// "cahash" and "evac" are optional.
    /// </summary>
    public static void NetworkFullBattlefieldInfo(Hashtable battlefieldInfo)
    {
        var timer = (float)battlefieldInfo["timer"];

        Debug.Log("Battlefield: received timer from network: " + timer + " seconds");
        UpdateTimer(timer);
        
        // Dynamic turrets
        var turretsInformation = (ExitGames.Client.Photon.Hashtable) battlefieldInfo["dynamicTurrets"];
        Singleton<MatchLogic>.Instance.DynamicTurretsManager.CreateAllTurrets(turretsInformation);
        
        // Обработка позиций
        var soldierPositionHash = (ExitGames.Client.Photon.Hashtable) battlefieldInfo["sphash"];
        Debug.Log("Battlefield.NetworkFullBattlefieldInfo position hash, total of " + soldierPositionHash.Count + " items");
        // Each position, warrior and vehicle entry has its own try, so one bad entry is logged and
        // the rest still load.
        foreach (DictionaryEntry entry in soldierPositionHash)
        {
            try
            {
                var upd = (ExitGames.Client.Photon.Hashtable)entry.Value;
                
                var pos = (Vector3) entry.Key;
                if (soldierPosition.ContainsKey(pos))
                {
                    var sp = soldierPosition[pos];
                    sp.SetupByInfo(upd);
                }
                else
                {
                    // applied when the position registers
                    soldierPositionNetworkData.Add(pos, upd);
                }
            }
            catch(Exception e) {
                Debug.LogError("NetworkFullBattlefieldInfo sp exception: " + e);
            }
        }

        var warriorsHash = (ExitGames.Client.Photon.Hashtable) battlefieldInfo["warhash"];
        Debug.Log("Battlefield.NetworkFullBattlefieldInfo soldiers hash, total of " + warriorsHash.Count + " items");
        foreach (DictionaryEntry entry in warriorsHash)
        {
            try
            {
                var id = (int) entry.Key;
                var info = (ExitGames.Client.Photon.Hashtable) entry.Value;
                NetworkSoldierDrop(id, info);
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkFullBattlefieldInfo warriors exception: " + e);
            }
        }
        var vehicleHash = (ExitGames.Client.Photon.Hashtable) battlefieldInfo["vehash"];
        #region Spawning vehicles
        Debug.Log("Battlefield.NetworkFullBattlefieldInfo vehicle hash, total of " + vehicleHash.Count + " items");
        // Для того что бы избежать рассинхронизации, десантные корабли будут обрабатываться первыми.
        foreach (DictionaryEntry entry in vehicleHash)
        {
            try
            {
                ExitGames.Client.Photon.Hashtable info = (ExitGames.Client.Photon.Hashtable) entry.Value;
                if (Vehicle.IsCarrierData(info))
                {
                    RemoteProduceVehicle(info);
                    KnownCarriers.Add((int)entry.Key);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkFullBattlefieldInfo lander exception: " + e);
            }
        }
        // В свою очередь удалим их из списка.
        foreach (var carrierKey in KnownCarriers)
        {
            // Carrier entries leave the hash so the loop below does not build them twice.
            // Hashtable.Remove does nothing for ids not in the hash.
            vehicleHash.Remove(carrierKey);
        }
        
        // Остальная техника
        foreach (DictionaryEntry entry in vehicleHash)
        {
            try
            {
                ExitGames.Client.Photon.Hashtable info = (ExitGames.Client.Photon.Hashtable) entry.Value;
                RemoteProduceVehicle(info);
            }
            catch (Exception e)
            {
                Debug.LogError("NetworkFullBattlefieldInfo vehicles exception: " + e);
            }
        }

        #endregion
        if (battlefieldInfo.ContainsKey("mihash"))
        {
            Debug.Log("Battlefield.NetworkFullBattlefieldInfo has mihash");
            // Each mission arrives wrapped as a sandbox update and goes through the same path as a
            // live one.
            var all = (ExitGames.Client.Photon.Hashtable[]) battlefieldInfo["mihash"];
            foreach (var message in all)
            {
                Debug.Log("Battlefield.NetworkFullBattlefieldInfo unpacking mission");
                ReceiveSandboxMessage(message);
            }
        }

        if (battlefieldInfo.ContainsKey("cahash"))
        {
            Debug.Log("Battlefield.NetworkFullBattlefieldInfo has cahash");
            CargoSystem.ReceiveNetworkUpdate((ExitGames.Client.Photon.Hashtable)battlefieldInfo["cahash"]);
        }

        // Add throws if a soldier already has an on-board record.
        if (battlefieldInfo.ContainsKey("evac"))
        {
            var evacInfo = (ExitGames.Client.Photon.Hashtable) battlefieldInfo["evac"];
            Debug.LogFormat("Battlefield.NetworkFullBattlefieldInfo has evac, count = {0}", evacInfo.Count);

            foreach (DictionaryEntry entry in evacInfo)
            {
                var soldierId = (int) entry.Key;
                var helicopterId = (int) entry.Value;
                evacuatedOnBoard.Add(soldierId, helicopterId);
            }
            
            Debug.LogFormat("Battlefield.NetworkFullBattlefieldInfo evacuatedOnBoard count = {0}", evacuatedOnBoard.Count);
        }

        UpdateLandingZoneRelations();
    }

    /// <summary>
    /// Builds the full-state snapshot that NetworkFullBattlefieldInfo reads. The keys here and
    /// there must match: "dynamicTurrets", "sphash", "warhash", "vehash" and "timer" always,
    /// "mihash", "cahash" and "evac" only when there is something to send.
    /// </summary>
    public static Hashtable FullBattlefieldInfo()
    {
        var infoBundle = new Hashtable();

        #region DynamicTurretsInformation

        var turretsDescription = Singleton<MatchLogic>.Instance.DynamicTurretsManager.GetAllTurretsInfo();
        infoBundle.Add("dynamicTurrets", turretsDescription);

        #endregion

        #region SoldierPosition data
        var soldierPositionsHash = new Hashtable();
        foreach (var entry in soldierPosition)
            soldierPositionsHash.Add(entry.Key, entry.Value.Info());
        infoBundle.Add("sphash", soldierPositionsHash);
        #endregion

        #region Creating hash with warriors

        var warriorHash = new Hashtable();
        foreach (var entry in warriors)
        {
            var id = entry.Key;
            var warrior = entry.Value;
            // Warriors and vehicles about to be cleaned up are left out, so a joining client does
            // not build them.
            if (warrior.IsCleaningUpSoon())
            {
                continue;
            }
            
            warriorHash.Add(id, warrior.Info());
        }

        infoBundle.Add("warhash", warriorHash);

        #endregion

        #region Creating hash with vehicles
        var vehicleHash = new Hashtable();
        foreach (var entry in vehicles) {
            var id = entry.Key;
            var vehicle = entry.Value;
            
            if (vehicle.IsCleaningUp())
            {
                continue;
            }
            
            vehicleHash.Add(id, vehicle.ProductionReport());
        }

        // Remaining seconds, negative once the round has expired; the receiver's UpdateTimer turns
        // a negative value into 600.
        infoBundle.Add("timer", BattleEndUnityTime - Time.time);
        infoBundle.Add("vehash", vehicleHash);

        #endregion

        #region Creating hash with sandbox missions
        if (SandboxMissionMaster.Instance != null)
        {
            var missions = new List<Hashtable>();
            foreach (var entry in SandboxMissionMaster.Instance.GetAllMissionsForNetwork())
            {
                // Each mission is wrapped as a sandbox update, with the mission count as the last
                // entry, so the receiver passes each through ReceiveSandboxMessage in order.
                var upd = Prepare(UPDATE_SANDBOX_MESSAGE);
                upd.Add(NETWORK_SANDBOX_MESSAGE, entry);
                missions.Add(upd);
            }

            var missionCount = Prepare(UPDATE_SANDBOX_MESSAGE);
            missionCount.Add(NETWORK_SANDBOX_MESSAGE, SandboxMissionMaster.Instance.GetMissionCountForNetwork());
            missions.Add(missionCount);
            infoBundle.Add("mihash", missions.ToArray());
        }
        #endregion
        #region Creating hash with cargo
        if (CargoSystem.HasCargo())
        {
            infoBundle.Add("cahash", CargoSystem.PrepareCargoReport());
        }
        #endregion
        
        if (evacuatedOnBoard.Count > 0)
        {
            var hash = new Hashtable();
            foreach (var item in evacuatedOnBoard)
            {
                hash.Add(item.Key, item.Value);
            }
            infoBundle.Add("evac", hash);
        }

        return infoBundle;
    }

    /// <summary>
    /// Every update starts as a new table with only its kind under "k".
    /// </summary>
    private static Hashtable Prepare(int key)
    {
        var hash = new Hashtable();
        hash.Add("k", key);
        return hash;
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
    
    // Возвращает процентное количество очков команды 1.
    public static float GetTeam1Percent()
    {
        // Historic games ask their mission master. In sandbox, a win by objectives gives 100. When
        // the sandbox cannot be won by amount, the map's percent is used, held to 0–99 unless an
        // early non-objective win is allowed (100 becomes 99). When it can be won by amount, 0 is
        // returned. Other modes use the map percent, or 0 without a map descriptor.
        if (PlayerData.IsHistoric)
            return HistoricMissionMaster.Instance.GetTeam1Percent();
        if (IsSandboxGame())
        {
            if (SandboxMissionMaster.Instance.IsTeamWonByObjectives(1))
            {
                return 100F;
            }

            if (!SandboxMissionMaster.Instance.IsSandboxCouldBeWonByAmount())
            {
                if (MapDescriptor.Ref != null)
                {
                    float teamPercent = MapDescriptor.Ref.GetTeamPercent(1);
                    if (!SandboxMissionMaster.Instance.IsEarlyNonObjectiveWinAllowed())
                        teamPercent = Mathf.Clamp(teamPercent, 0F, 99F);
                    return teamPercent;
                }
            }
            else
            {
                return 0F;
            }
        }

        if (MapDescriptor.Ref != null)
            return MapDescriptor.Ref.GetTeamPercent(1);
        return 0F;
    }

    // Возвращает процентное количество очков команды 2.
    public static float GetTeam2Percent()
    {
        // Same rules as GetTeam1Percent, for team 2.
        if (PlayerData.IsHistoric)
            return HistoricMissionMaster.Instance.GetTeam2Percent();
        if (IsSandboxGame())
        {
            if (SandboxMissionMaster.Instance.IsTeamWonByObjectives(2))
            {
                return 100F;
            }

            if (!SandboxMissionMaster.Instance.IsSandboxCouldBeWonByAmount())
            {
                if (MapDescriptor.Ref != null)
                {
                    float teamPercent = MapDescriptor.Ref.GetTeamPercent(2);
                    if (!SandboxMissionMaster.Instance.IsEarlyNonObjectiveWinAllowed())
                        teamPercent = Mathf.Clamp(teamPercent, 0F, 99F);
                    return teamPercent;
                }
            }
            else
            {
                return 0F;
            }
        }

        if (MapDescriptor.Ref != null)
            return MapDescriptor.Ref.GetTeamPercent(2);
        return 0F;
    }
    
    /// <summary>
    /// A tie counts as winning for both teams.
    /// </summary>
    public static bool IsTeamWinning(int team)
    {
        if (team == 1)
            return GetTeam1Percent() >= GetTeam2Percent();
        return GetTeam2Percent() >= GetTeam1Percent();
    }

    private static void RecalculateTeamPoints(bool fullpoints)
    {
        // Adds up costPerTick for each team's zones and subtracts the smaller sum from both, so
        // only the leader gains. With 5 against 3, team 1 gains 2 and team 2 gains 0. With
        // fullpoints false only the temporary values are rebuilt.
        Team1Temporary = 0;
        Team2Temporary = 0;

        int team1Amount = 0;
        int team2Amount = 0;

        foreach (var lz in landingZones.Values)
        {
            if (lz.GetTeam() == 1)
            {
                team1Amount += lz.costPerTick; 
                Team1Temporary += lz.costBeingCapted;
            }
            if (lz.GetTeam() == 2)
            {
                team2Amount += lz.costPerTick;
                Team2Temporary += lz.costBeingCapted;
            }
        }

        var maxDifference = team1Amount > team2Amount ? team2Amount : team1Amount;
        
        // By precedence this reads: 0 if the team has nothing, else (1 + maxDifference) == 0 ?
        // amount - 1 : amount - maxDifference.
        var team1Points = team1Amount == 0 ? 0 : 1 + maxDifference == 0 ? team1Amount - 1 : team1Amount - maxDifference;
        var team2Points = team2Amount == 0 ? 0 : 1 + maxDifference == 0 ? team2Amount - 1 : team2Amount - maxDifference;

        if (fullpoints)
        {
            Team1Points += team1Points;
            Team2Points += team2Points;
        }
    }
    
    /// <summary>
    /// Sends plain decrypted values under keys 1 and 2; ReceiveTeamPointsUpdate reads the same
    /// keys.
    /// </summary>
    private static void SendTeamPoints()
    {
        var hash = new ExitGames.Client.Photon.Hashtable();
        hash.Add(1, Team1Points.GetDecrypted());
        hash.Add(2, Team2Points.GetDecrypted());
        PhotonStarter.Ref.SendTeamPoints(hash);
    }

    public static void ReceiveTeamPointsUpdate(Hashtable upd)
    {
        Team1Points = (int)upd[1];
        Team2Points = (int)upd[2];
    }
    
    //------------------------------------------------------------------
    
    public static void MapReporting ()
    {
        // Must run before points mode takes effect, because Update reads pointsBasedMode.
        mapMaxHeight = MapDescriptor.Ref.maxHeight;

        pointsBasedMode = MapDescriptor.Ref.gameModeSimple;
        
        mapName = MapDescriptor.Ref.levelName;
    }
    
    //------------------------------------------------------------------
    public static bool IsTimerExpired()
    {
        // A round with no timer (-1) never reads as expired.
        return BattleEndUnityTime > 0 && Time.time > BattleEndUnityTime;
    }

    public static bool IsGameEnded()
    {
        return BattleEnded;
    }
    
    /// <summary>
    /// Final match results decide when present; otherwise the current percentages do.
    /// </summary>
    public static bool IsGameWon()
    {
        var stats = PhotonLauncher.Ref.GetMatchResults();
        if (stats != null)
        {
            return stats.WinnerTeam == PlayerData.CurrentTeam;
        }

        return IsTeamWinning(PlayerData.CurrentTeam);
    }
    
    public static void ExpireTimer()
    {
        Debug.Log("Battlefield.ExpireTimer from launcher/network");
        // Set 5 seconds in the past so IsTimerExpired reads true at once, given the value stays
        // positive.
        BattleEndUnityTime = Time.time - 5F;
        BattleEndTime = DateTime.Now;
        
        if (Singleton<DiscordRichPresence>.Instance != null)
        {
            Singleton<DiscordRichPresence>.Instance.UpdateBattleTime(BattleEndTime);
        }

        // The achievement hook runs only once per battle.
        if (!BattleEnded)
        {
            BattleEnded = true;
            Singleton<AchievementsManager>.Instance.BattleEnded();
        }
    }
    
    public static void UpdateTimer(float newTimer)
    {
        var minimalTimer = newTimer;
        // A negative remaining time becomes 600 seconds.
        if (minimalTimer < 0F)
        {
            minimalTimer = 600.0f;
            Debug.Log("Battlefield.UpdateTimer: timer is < 0F, changing timer to " + minimalTimer + " seconds");
        }

        BattleEndUnityTime = Time.time + minimalTimer;
        BattleEndTime = DateTime.Now.AddSeconds(minimalTimer);
        
        if (Singleton<DiscordRichPresence>.Instance != null)
        {
            Singleton<DiscordRichPresence>.Instance.UpdateBattleTime(BattleEndTime);
        }
    }

    public static bool ShouldShowTeamPoints()
    {
        return MapDescriptor.Ref.IsPointGame();
    }
    
    //WEATHER AND PREBATTLE
    public static bool IsNightMap()
    {
        return PlayerData.IsNightMap;
    }
    
    public static bool IsSandboxGame()
    {
        return SandboxMissionMaster.Instance != null;
    }

    /// <summary>
    /// Sandbox games add a 15-second delay; all other modes add none.
    /// </summary>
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

    /// <summary>
    /// Only sandbox games have evacuation locations.
    /// </summary>
    public static bool IsEvacLocation(LandingZone lz)
    {
        if (IsSandboxGame())
        {
            return SandboxMissionMaster.Instance.IsEvacuationLocation(lz);
        }
        return false;
    }
    
    //===================================================================================
    void Update ()
    {
        // Three independent clocks. Every second, points are recalculated, and only the leader
        // adds them to the totals. Every three seconds, the leader sends points and the cipher
        // keys change. Every three seconds, ownership is rebuilt and the leader syncs the
        // remaining time while the round runs.
        if (Time.time > nextPointCount)
        {

            nextPointCount = Time.time + pointCooldown;
            if (pointsBasedMode)
            {
                RecalculateTeamPoints(IsLeading());
            }
        }

        if (Time.time > nextSendTime)
        {
            nextSendTime = Time.time + sendCooldown;
            if (LeadingActor())
            {
                SendTeamPoints();
            }
            
            // randomize crypto keys
            Team1Points.RandomizeCryptoKey();
            // Every client changes its own keys; the stored values stay the same.
            Team2Points.RandomizeCryptoKey();
            Team1Temporary.RandomizeCryptoKey();
            Team2Temporary.RandomizeCryptoKey();
            BattleEndUnityTime.RandomizeCryptoKey();
        }

        if (Time.time > updateZoneRelationsTime)
        {
            updateZoneRelationsTime = Time.time + updateZoneRelationsCooldown;
            UpdateLandingZoneRelations();
            if (LeadingActor() && !IsTimerExpired()) {
                PhotonStarter.Ref.UpdateFinishTimer(BattleEndUnityTime - Time.time);
                SendTimerSync(BattleEndUnityTime - Time.time);
            }
        }
    }

    private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
    {
        // Build index 0 is treated as the lobby, and entering it fully resets the static state.
        if (currentScene.buildIndex == 0) // means it's a lobby
        {
            FlushBattlefield();   
        }
    }

    public static bool IsLeading() {
        return LeadingActor();
    }
    
    /// <summary>
    /// Defers to PhotonStarter.IsLowestActorId; IsLeading is the same check.
    /// </summary>
    public static bool LeadingActor() {
        return PhotonStarter.Ref.IsLowestActorId();
    }

    public static int ActorId() {
        return PhotonStarter.Ref.LocalPlayerId();
    }

    public static float GetCurrentMaxHeight()
    {
        return mapMaxHeight;
    }

    /// <summary>
    /// A copy as an array, so callers can iterate while vehicles are added or removed.
    /// </summary>
    public static Vehicle[] GetAllVehicles()
    {
        return vehicles.Values.ToArray();
    }

    void Start()
    {
        // Subscribed here and removed in OnDestroy, so a destroyed instance stops receiving scene
        // changes.
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        base.OnDestroy();
    }
}
