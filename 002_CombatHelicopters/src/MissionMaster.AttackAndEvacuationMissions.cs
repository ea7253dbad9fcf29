/*
 * Defines the sandbox mission kinds nested in MissionMaster that cover vehicle attacks, convoys,
 * destroying vehicles and equipment, clearing infantry and evacuating soldiers. Most kinds can be
 * built two ways: locally from scene objects, or from a Photon Hashtable that another peer
 * produced with PrepareForNetwork. The two constructors of a kind must agree on the short keys and
 * value types, such as "tl" holding an int[] or "fr" holding a zone name. Prepare spawns or
 * gathers the units a mission tracks. IsCompleted and IsFailedAlready then examine those ids,
 * IsEqual compares missions, and GetTaskString and GetMapGridPositions feed the HUD.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using Beebyte.Obfuscator;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Diagnostics.CodeAnalysis;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using Teams = CombatHelicopters.Common.EnhancedNationTeam;
using LocalizationManager = CombatHelicopters.HUD.Localization;

public abstract partial class MissionMaster : MonoBehaviour {
    public partial class MissionStopSingleAttack : SandboxMission {
        /// <summary>
        /// Rebuilds the mission from a network hashtable. "de" and "at" are landing-zone names
        /// resolved through Battlefield, and "tl" must hold an int[] of vehicle ids; a value of any
        /// other type fails its cast and throws.
        /// </summary>
        public MissionStopSingleAttack(Hashtable hash, MissionMaster master) {
            LandingZone defZone = Battlefield.GetLandingZone((string)hash["de"]);
            LandingZone attackZone = Battlefield.GetLandingZone((string)hash["at"]);
            List<int> prodTargetIdList = new List<int>((int[])hash["tl"]);
            defensiveZone = defZone;
            attackingZone = attackZone;
            targetList = prodTargetIdList;
            MissionType = (int)MissionTypes.StopVehicleAttack;
            minimumDeadline = 240f;
            CheckCompletionRegulary = true;
        }

        /// <summary>
        /// Vehicles are spawned only when the attack starts from a ConvoyZone. Otherwise targetList
        /// keeps whatever it already held, such as ids received over the network.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            if (attackingZone is ConvoyZone) {
                ConvoyZone conv = (ConvoyZone)attackingZone;
                // A COINMissionMaster limits the convoy to the number of free vehicle fortify
                // positions the enemy team has at the defended zone and passes the hint strings it
                // creates. Any other master passes null hints.
                if (master is COINMissionMaster) {
                    int maxVehicles = Battlefield.GetAmountOfFreeVehicleFortifyPositions(
                        defensiveZone, master.EnemyTeam);
                    List<string> hints = ((COINMissionMaster)master)
                        .CreateOutpostConvoy(maxVehicles);
                    targetList = conv.ProduceAttackConvoyTo(
                        defensiveZone, hints, EnhancedNationTeam.Unknown);
                } else {
                    targetList = conv.ProduceAttackConvoyTo(
                        defensiveZone, null, EnhancedNationTeam.Unknown);
                }
            }
        }

        /// <summary>
        /// Succeeds once no listed id maps to a living vehicle. Ids that Battlefield no longer
        /// resolves count as destroyed, and an empty list completes at once.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            foreach (var id in targetList) {
                Vehicle veh = Battlefield.GetVehicle(id);
                if (veh != null && !veh.IsDead()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reports failure when the defended zone already belongs to the enemy team while Time.time
        /// has not yet passed deadline. Once the deadline is past, this check never returns true.
        /// </summary>
        public override bool IsFailedAlready(MissionMaster master) {
            if (defensiveZone.team == (int)master.EnemyTeam
                    && Time.time <= (float)deadline) {
                return true; // player lost already
            }
            return false;
        }

        /// <summary>
        /// Two stop-attack missions match when they share both zones, whatever their target lists
        /// hold.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            return another is MissionStopSingleAttack
                    && ((MissionStopSingleAttack)another).defensiveZone == defensiveZone
                    && ((MissionStopSingleAttack)another).attackingZone == attackingZone;
        }

        /// <summary>
        /// The localized format receives the defended zone alias as argument 0 and the attacking
        /// zone alias as argument 1.
        /// </summary>
        public override string GetTaskString() {
            return string.Format(LocalizationManager.Get("Sandbox.Mission.StopAttack"),
                defensiveZone.Alias, attackingZone.Alias);
        }
    }

    /// <summary>
    /// Asks the player to help a vehicle attack on a zone. It succeeds when the target zone turns
    /// to the player team while at least one supported vehicle is still alive, and it fails as soon
    /// as none are alive.
    /// </summary>
    public class MissionSupportVehicleAttack : SandboxMission {
        protected LandingZone attackFrom;
        protected LandingZone attackOn;
        /// <summary>
        /// Ids of the supported vehicles. Prepare fills this list when attackFrom is a ConvoyZone,
        /// and the hashtable constructor fills it from "vs".
        /// </summary>
        public List<int> vehiclesToSupport;

        public MissionSupportVehicleAttack(LandingZone from, LandingZone to) {
            MissionType = (int)MissionTypes.SupportVehicleAttack;
            minimumDeadline = 240f;
            CheckCompletionRegulary = true;

            attackFrom = from;
            attackOn = to;
        }

        /// <summary>
        /// Writes the vehicle ids under "vs" and both zones by object name under "fr" and "on", the
        /// keys that the hashtable constructor below reads back.
        /// </summary>
        public override Hashtable PrepareForNetwork() {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("vs", vehiclesToSupport.ToArray());
            hash.Add("fr", attackFrom.name);
            hash.Add("on", attackOn.name);
            return hash;
        }

        public MissionSupportVehicleAttack(Hashtable hash, MissionMaster master) {
            LandingZone fromZone = Battlefield.GetLandingZone((string)hash["fr"]);
            LandingZone toZone = Battlefield.GetLandingZone((string)hash["on"]);
            List<int> prodTargetIdList = new List<int>((int[])hash["vs"]);

            attackFrom = fromZone;
            attackOn = toZone;
            vehiclesToSupport = prodTargetIdList;

            MissionType = (int)MissionTypes.SupportVehicleAttack;
            minimumDeadline = 240f;
            CheckCompletionRegulary = true;
        }

        /// <summary>
        /// Spawns a convoy from attackFrom toward attackOn when attackFrom is a ConvoyZone, passing
        /// null hints and EnhancedNationTeam.Unknown.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            if (attackFrom is ConvoyZone) {
                ConvoyZone conv = (ConvoyZone)attackFrom;
                vehiclesToSupport = conv.ProduceAttackConvoyTo(
                    attackOn, null, EnhancedNationTeam.Unknown);
            }
        }

        /// <summary>
        /// Example: with ids {5, 9}, where 5 is dead and 9 is alive, the mission completes once
        /// attackOn.team equals the player team. If both are dead it returns false even after the
        /// capture, and IsFailedAlready reports failure instead.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            if (attackOn.team == (int)master.PlayerTeam) {
                foreach (var id in vehiclesToSupport) {
                    Vehicle veh = Battlefield.GetVehicle(id);
                    if (veh != null && !veh.IsDead()) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fails when no listed vehicle is alive, which includes an empty list. Vehicles that
        /// Battlefield cannot find count as lost.
        /// </summary>
        public override bool IsFailedAlready(MissionMaster master) {
            bool found = false;
            foreach (var id in vehiclesToSupport) {
                Vehicle veh = Battlefield.GetVehicle(id);
                if (veh != null && !veh.IsDead()) {
                    found = true;
                    break;
                }
            }
            return !found;
        }

        public override bool IsEqual(SandboxMission another) {
            return another is MissionSupportVehicleAttack
                && ((MissionSupportVehicleAttack)another).attackFrom == attackFrom
                && ((MissionSupportVehicleAttack)another).attackOn == attackOn;
        }

        public override string GetTaskString() {
            return string.Format(LocalizationManager.Get("Sandbox.Mission.SupportConvoy"),
                attackFrom.Alias, attackOn.Alias);
        }
    }

    /// <summary>
    /// Asks the player to stop an enemy convoy between two zones. The convoy is spawned by
    /// PerformDelayedStart rather than by Prepare, so both the completion and failure checks stay
    /// neutral until DelayedStartPerformed is set.
    /// </summary>
    public class MissionStopConvoy : SandboxMission {
        private LandingZone convoyFrom;
        private LandingZone convoyTo;
        public List<int> targetList = new List<int>();

        /// <summary>
        /// Set when the source zone is no longer held by the enemy at delayed start. IsCompleted
        /// then reports success even though no convoy was spawned.
        /// </summary>
        private bool wonBeforeStart = false;

        public MissionStopConvoy(LandingZone from, LandingZone to) {
            MissionType = (int)MissionTypes.StopConvoy;
            CheckCompletionRegulary = true;

            convoyFrom = from;
            convoyTo = to;

            minimumDeadline = 180f;
            // The convoy is scheduled for 50 seconds of game time after the mission is created.
            delayedStartTime = Time.time + 50f;
        }

        /// <summary>
        /// The "delay" flag and the refreshed ids are added only after the delayed start has run. A
        /// peer that receives the mission earlier gets an empty "tl" array and starts its own
        /// 50-second timer.
        /// </summary>
        public override Hashtable PrepareForNetwork() {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("tl", targetList.ToArray());
            hash.Add("fr", convoyFrom.name);
            hash.Add("to", convoyTo.name);
            if (HasDelayedStart() && DelayedStartPerformed) {
                hash.Add("delay", true);
                // Rewrites the "tl" entry added above through the delayed-start hook, so the same
                // convoy ids are stored.
                DelayedStartSaveData(hash);
            }
            return hash;
        }

        public MissionStopConvoy(Hashtable hash, MissionMaster master) {
            LandingZone fromZone = Battlefield.GetLandingZone((string)hash["fr"]);
            LandingZone toZone = Battlefield.GetLandingZone((string)hash["to"]);
            List<int> prodTargetIdList = new List<int>((int[])hash["tl"]);

            convoyFrom = fromZone;
            convoyTo = toZone;
            targetList = prodTargetIdList;

            minimumDeadline = 180f;
            delayedStartTime = Time.time + 50f;

            MissionType = (int)MissionTypes.StopConvoy;
            CheckCompletionRegulary = true;

            // When the sender had already spawned its convoy, the receiver adopts those ids and
            // marks the delayed start as performed.
            if (HasDelayedStart() && hash.ContainsKey("delay")) {
                DelayedStartReceiveData(hash);
                DelayedStartPerformed = true;
                delayedStartTime = Time.time - 2f; // make it start immediately
            }
        }

        /// <summary>
        /// Does nothing; this mission's convoy is produced by PerformDelayedStart.
        /// </summary>
        public override void Prepare(MissionMaster master) {
        }

        public override bool HasDelayedStart() {
            return true;
        }

        /// <summary>
        /// If the source is a ConvoyZone still held by the enemy team, a convoy toward convoyTo is
        /// spawned and its ids replace targetList; if the zone has changed hands, the mission
        /// counts as won. A source that is not a ConvoyZone spawns nothing and leaves the list
        /// empty, so IsCompleted succeeds at its first check.
        /// </summary>
        public override void PerformDelayedStart(MissionMaster master) {
            if (convoyFrom is ConvoyZone) {
                if (convoyFrom.team != (int)master.EnemyTeam) {
                    wonBeforeStart = true;
                } else {
                    ConvoyZone conv = (ConvoyZone)convoyFrom;
                    targetList = conv.ProduceAttackConvoyTo(
                        convoyTo, null, EnhancedNationTeam.Unknown);
                }
            }

            DelayedStartPerformed = true;
        }

        /// <summary>
        /// These hooks carry the spawned convoy ids under "tl" for PrepareForNetwork and the
        /// hashtable constructor.
        /// </summary>
        public override void DelayedStartSaveData(Hashtable data) {
            data["tl"] = targetList.ToArray();
        }

        public override void DelayedStartReceiveData(Hashtable data) {
            targetList = new List<int>((int[])data["tl"]);
        }

        public override bool IsCompleted(MissionMaster master) {
            if (wonBeforeStart) {
                return true;
            }

            // Without this guard, the list that is still empty before the convoy exists would read
            // as every vehicle destroyed.
            if (!DelayedStartPerformed) {
                return false;
            }

            foreach (var id in targetList) {
                Vehicle veh = Battlefield.GetVehicle(id);
                if (veh != null && !veh.IsDead()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fails when every surviving convoy vehicle reports IsFortifiedAndStoped. Example: three
        /// alive and three stopped fails, while two of three stopped does not. With zero alive this
        /// never fails, because IsCompleted already handles that case.
        /// </summary>
        public override bool IsFailedAlready(MissionMaster master) {
            if (!DelayedStartPerformed) {
                return false;
            }

            int aliveTotal = 0;
            int stopCounter = 0;
            foreach (var id in targetList) {
                Vehicle veh = Battlefield.GetVehicle(id);
                if (veh != null && !veh.IsDead()) {
                    aliveTotal++;
                    if (veh.IsFortifiedAndStoped()) {
                            stopCounter++;
                    }
                }
            }

            if (aliveTotal > 0 && aliveTotal == stopCounter) {
                return true;
            }
            return false;
        }

        public override bool IsEqual(SandboxMission another) {
            return another is MissionStopConvoy
                    && ((MissionStopConvoy)another).convoyFrom == convoyFrom
                    && ((MissionStopConvoy)another).convoyTo == convoyTo;
        }

        public override string GetTaskString() {
            return string.Format(LocalizationManager.Get("Sandbox.Mission.StopConvoy"),
                convoyFrom.Alias, convoyTo.Alias);
        }
    }

    /// <summary>
    /// Asks the player to destroy the vehicles present at a UnitSpawn. The ids are collected in
    /// Prepare, and their positions are marked on the map grid with text.
    /// </summary>
    public class MissionDestroyVehicles : SandboxMission {
        public List<int> targetList;
        public UnitSpawn where;

        public MissionDestroyVehicles(UnitSpawn atSpawn) {
            MissionType = (int)MissionTypes.DestroyVehicles;
            CheckCompletionRegulary = true;

            where = atSpawn;
        }

        public override Hashtable PrepareForNetwork() {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("tl", targetList.ToArray());
            // The spawn is identified across the network by its world position, not by a name.
            hash.Add("s", where.transform.position);
            return hash;
        }

        /// <summary>
        /// Finds the local spawn by Vector3 equality against master.spawns; Unity's == allows a
        /// small tolerance. When nothing matches, where stays null and only a log line is written.
        /// </summary>
        public MissionDestroyVehicles(Hashtable hash, MissionMaster master) {
                List<int> newTargetList = new List<int>((int[])hash["tl"]);
                Vector3 spawnPos = (Vector3)hash["s"];
                UnitSpawn spawn = master.spawns.Find(
                    s => (s.transform.position == spawnPos));
                if (spawn != null) {
                    where = spawn;
                } else {
                    Debug.Log("MissionDestroyVehicles cannot find spawn");
                }

                targetList = newTargetList;

            MissionType = (int)MissionTypes.DestroyVehicles;
            CheckCompletionRegulary = true;
        }

        /// <summary>
        /// Takes a snapshot of the vehicles standing at the spawn when the mission is prepared;
        /// vehicles that arrive later are not tracked.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            targetList = where.GetVehiclesAtSpawn();
        }

        /// <summary>
        /// Complete when no listed id resolves to a living vehicle; an empty list completes
        /// immediately.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            foreach (var id in targetList) {
                Vehicle veh = Battlefield.GetVehicle(id);
                if (veh != null && !veh.IsDead()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Two destroy missions match when their target lists share at least one vehicle id. The
        /// spawns are compared only when either list is null. Example: {3, 4} and {4, 8} match, but
        /// {3} and {8} do not, even at the same spawn.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if (another is MissionDestroyVehicles) {
                MissionDestroyVehicles cast = (MissionDestroyVehicles)another;
                if (targetList != null && cast.targetList != null) {
                    return targetList.Exists(t => {
                        return ((MissionDestroyVehicles)another)
                                    .targetList.Contains(t);
                    });
                } else if (where != null && cast.where!= null) {
                    return where == cast.where;
                }
            }
            return false;
        }

        /// <summary>
        /// An outpost spawn selects a different localized line. string.Format with no arguments
        /// returns the text unchanged apart from brace sequences.
        /// </summary>
        public override string GetTaskString() {
            if (where is VehicleOutpost) {
                return string.Format(LocalizationManager.Get("Sandbox.Mission.DestroyVehicleOutpost"));
            }
            return string.Format(LocalizationManager.Get("Sandbox.Mission.DestroyVehicles"));
        }

        /// <summary>
        /// Returns the centres of every tracked vehicle that Battlefield still resolves, dead ones
        /// included, because IsDead is not checked here.
        /// </summary>
        public override List<Vector3> GetMapGridPositions() {
            List<Vector3> positions = new List<Vector3>();
            targetList.ForEach( id => {
                Vehicle veh = Battlefield.GetVehicle(id);
                if (veh != null) {
                    positions.Add(veh.GetCenterPosition());
                }
            });
            return positions;
        }

        public override bool ShouldShowGridText() {
            return true;
        }
    }

    //search and destroy
    public class MissionSearchAndDestroyInfantry : SandboxMission {
        /// <summary>
        /// Parallel lists: radius[i] is the search radius around around[i], so both lists must stay
        /// the same length.
        /// </summary>
        public List<Vector3> around;
        public List<float> radius;

        /// <summary>
        /// Builds one circle per spawn plus one per direct child transform of that spawn, each
        /// using the parent spawn's radius. Example: two spawns with three and zero children give
        /// five circles.
        /// </summary>
        public MissionSearchAndDestroyInfantry(List<UnitSpawn> unitSpawns) {
            MissionType = (int)MissionTypes.SearchAndDestroyInfantry;
            CheckCompletionRegulary = true;

            List<Vector3> aroundList = new List<Vector3>();
            List<float> radiusList = new List<float>();
            unitSpawns.ForEach(spawn => {
                aroundList.Add(spawn.transform.position);
                radiusList.Add(spawn.radius);
                foreach (Transform child in spawn.transform) {
                    aroundList.Add(child.position);
                    radiusList.Add(spawn.radius);
                }
            });
            around = aroundList;
            radius = radiusList;
        }

        public MissionSearchAndDestroyInfantry(UnitSpawn atSpawn) {
            MissionType = (int)MissionTypes.SearchAndDestroyInfantry;
            CheckCompletionRegulary = true;

            around = new List<Vector3>() { atSpawn.transform.position };
            radius = new List<float>() { atSpawn.radius };
        }

        /// <summary>
        /// Only the first circle is written, so a peer that rebuilds the mission searches around[0]
        /// alone, even when the local mission was built from several spawns.
        /// </summary>
        public override Hashtable PrepareForNetwork() {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("po", around[0]);
            hash.Add("ra", radius[0]);
            return hash;
        }

        public MissionSearchAndDestroyInfantry(Hashtable hash, MissionMaster master) {
            around = new List<Vector3>() { (Vector3)hash["po"] };
            radius = new List<float>() { (float)hash["ra"] };

            MissionType = (int)MissionTypes.SearchAndDestroyInfantry;
            CheckCompletionRegulary = true;
        }

        public override void Prepare(MissionMaster master) {
            // empty
        }

        /// <summary>
        /// Enemy infantry belongs to whichever of TeamA or TeamB the player is not; any player team
        /// other than TeamA maps the enemy to TeamA. Every circle must be free of enemy soldiers,
        /// and the loop keeps scanning after a hit although the result is already false.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            EnhancedNationTeam enemyInfTeam = master.PlayerTeam == EnhancedNationTeam.TeamA
                ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;

            bool foundSoldiers = false;
            for (int i = 0, c = around.Count; i < c; i++) {
                Vector3 pos = around[i];
                float rad = radius[i];
                if (Battlefield.CheckSoldiersInRange(enemyInfTeam, pos, rad, false)) {
                    foundSoldiers = true;
                }
            }
                
            return !foundSoldiers;
        }

        /// <summary>
        /// Matching uses only the first centre, compared with Unity's approximate Vector3 equality.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            return another is MissionSearchAndDestroyInfantry
                && ((MissionSearchAndDestroyInfantry)another).around[0] == around[0];
        }

        public override string GetTaskString() {
            return string.Format(
                LocalizationManager.Get("Sandbox.Mission.SearchAndDestroyInfantry"));
        }

        /// <summary>
        /// Returns the live list, so a caller that modifies it also changes the mission's search
        /// area.
        /// </summary>
        public override List<Vector3> GetMapGridPositions() {
            return around;
        }

        public override bool ShouldShowGridText() {
            return true;
        }
    }

    // evacuate x amounts
    public class MissionEvacuateInfantry : SandboxMission {
        /// <summary>
        /// Target count compared against master.GetEvacuatedAmount(). The start position is kept
        /// only for matching and for the map marker.
        /// </summary>
        public int evacAmount;
        public Vector3 from;

        public MissionEvacuateInfantry(UnitSpawn fromSpawn, int evAmount) {
            MissionType = (int)MissionTypes.EvacuateInfantry;
            CheckCompletionRegulary = true;

            evacAmount = evAmount;
            from = fromSpawn.transform.position;
        }

        /// <summary>
        /// Only the base mission fields go into the hashtable; evacAmount and from are not written.
        /// </summary>
        public override Hashtable PrepareForNetwork() {
            return GetMissionHashtable("new");
        }

        public MissionEvacuateInfantry(Hashtable hash, MissionMaster master) {
            MissionType = (int)MissionTypes.EvacuateInfantry;
            CheckCompletionRegulary = true;
        }

        public override void Prepare(MissionMaster master) {
            // empty
        }

        /// <summary>
        /// Completes once the master's evacuated total reaches evacAmount; a target of 6 completes
        /// at 6 or more.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            return master.GetEvacuatedAmount() >= evacAmount;
        }

        public override bool IsEqual(SandboxMission another) {
            return another is MissionEvacuateInfantry
                && ((MissionEvacuateInfantry)another).from == from;
        }

        public override string GetTaskString() {
            return string.Format(LocalizationManager.Get("Sandbox.Mission.MissionEvacuateInfantry"));
        }

        public override List<Vector3> GetMapGridPositions() {
            List<Vector3> l = new List<Vector3>();
            l.Add(from);
            return l;
        }
    }

    /// <summary>
    /// Uses the same logic as the infantry evacuation mission under its own mission type and task
    /// line: it completes on the master's evacuated total and matches other escort missions by
    /// start position.
    /// </summary>
    public class MissionEscortHelo : SandboxMission {
        public int evacAmount;
        public Vector3 from;

        public MissionEscortHelo(UnitSpawn fromSpawn, int evAmount) {
            MissionType = (int)MissionTypes.EscortHelo;
            CheckCompletionRegulary = true;

            evacAmount = evAmount;
            from = fromSpawn.transform.position;
        }

        public override Hashtable PrepareForNetwork() {
            return GetMissionHashtable("new");
        }

        public MissionEscortHelo(Hashtable hash, MissionMaster master) {
            MissionType = (int)MissionTypes.EscortHelo;
            CheckCompletionRegulary = true;
        }

        public override void Prepare(MissionMaster master) {
            // empty
        }

        public override bool IsCompleted(MissionMaster master) {
            return master.GetEvacuatedAmount() >= evacAmount;
        }

        public override bool IsEqual(SandboxMission another) {
            return another is MissionEscortHelo
                && ((MissionEscortHelo)another).from == from;
        }

        public override string GetTaskString() {
            return string.Format(LocalizationManager.Get("Sandbox.Mission.MissionEscortHelo"));
        }

        public override List<Vector3> GetMapGridPositions() {
            List<Vector3> l = new List<Vector3>();
            l.Add(from);
            return l;
        }
    }

    /// <summary>
    /// Asks the player to destroy a given set of SwapOnCollision objects, tracked by object
    /// reference rather than by id.
    /// </summary>
    public class MissionDestroyEquipment : SandboxMission {
        public List<SwapOnCollision> targetList;
        public UnitSpawn where;
        /// <summary>
        /// Optional localization key that replaces the default task line when it is not empty.
        /// </summary>
        public string substituteTaskLine = "";

        public MissionDestroyEquipment(List<SwapOnCollision> targets) {
            MissionType = (int)MissionTypes.DestroyEquipment;
            CheckCompletionRegulary = true;

            targetList = targets;
        }

        public override Hashtable PrepareForNetwork() {
            return GetMissionHashtable("new");
        }

        public MissionDestroyEquipment(Hashtable hash, MissionMaster master) {
            // doesn't support network
        }

        public override void Prepare(MissionMaster master) {
            Debug.Log("Preparing destroy equipent mission, targetList size = " + targetList.Count);
        }

        /// <summary>
        /// Completes when no target reports IsAlive; an empty list completes immediately.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            foreach (var e in targetList) {
                if (e.IsAlive()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Matches another equipment mission when both lists contain at least one of the same
        /// objects; a null list on either side never matches.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if (another is MissionDestroyEquipment) {
                MissionDestroyEquipment cast = (MissionDestroyEquipment)another;
                if (targetList != null && cast.targetList != null) {
                    return targetList.Exists(t => {
                        return ((MissionDestroyEquipment)another)
                                    .targetList.Contains(t);
                    });
                }
            }
            return false;
        }

        /// <summary>
        /// A null or empty substituteTaskLine falls back to the default equipment key.
        /// </summary>
        public override string GetTaskString() {
            return string.Format(
                LocalizationManager.Get(string.IsNullOrEmpty(substituteTaskLine)
                                            ? "Sandbox.Mission.MissionDestroyEquipment"
                                            : substituteTaskLine));
        }

        /// <summary>
        /// Only targets that are still alive are marked, so markers disappear as objects are
        /// destroyed.
        /// </summary>
        public override List<Vector3> GetMapGridPositions() {
            List<Vector3> positions = new List<Vector3>();
            targetList.ForEach(swap => {
                if (swap.IsAlive()) {
                    positions.Add(swap.transform.position);
                }
            });
            return positions;
        }
    }

    /// <summary>
    /// Spawns wounded soldiers of the player team on a landing zone for the player to fly out.
    /// Evacuated ids are removed from the list on each refresh, and the mission succeeds when the
    /// list is empty and fails if any listed evacuee has crashed.
    /// </summary>
    public class MissionEvacCasualties : SandboxMission {
        public int evacAmount;
        public List<int> infantryToEvac = new List<int>();
        public LandingZone landingZone;

        public MissionEvacCasualties(LandingZone fromSpawn) {
            MissionType = (int)MissionTypes.EvacCasualties;
            CheckCompletionRegulary = true;

            landingZone = fromSpawn;

            // Larger maps get a longer minimum deadline: a kill-bound diagonal above 8000 gives
            // 360, anything else gives 240.
            if (MapBound.Kill.Diagonal > 8000f) {
                minimumDeadline = 360f;
            } else {
                minimumDeadline = 240f;
            }
        }

        /// <summary>
        /// Writes the evacuee ids under "el" together with the starting count and the zone name, so
        /// the receiving peer tracks the same soldier ids.
        /// </summary>
        public override Hashtable PrepareForNetwork() {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("ea", evacAmount);
            hash.Add("lz", landingZone.name);
            hash.Add("el", infantryToEvac.ToArray());
            return hash;
        }

        public MissionEvacCasualties(Hashtable hash, MissionMaster master) {
            MissionType = (int)MissionTypes.EvacCasualties;
            CheckCompletionRegulary = true;

            evacAmount = (int)hash["ea"];
            landingZone = Battlefield.GetLandingZone((string)hash["lz"]);
            infantryToEvac = new List<int>((int[])hash["el"]);

            if (MapBound.Kill.Diagonal > 8000f) {
                minimumDeadline = 360f;
            } else {
                minimumDeadline = 240f;
            }
        }

        /// <summary>
        /// Spawns the casualties and stores their ids. evacAmount records the starting count and is
        /// not reduced as soldiers are evacuated.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            List<WarriorController> evac = master.SpawnCasualtiesOnLZ(landingZone, master.PlayerTeam);
            infantryToEvac = evac.ConvertAll<int>(sld => sld.id);
            evacAmount = infantryToEvac.Count;
            Debug.LogFormat("MissionEvacCasualties prepared, infantryToEvac count = {0}", infantryToEvac.Count);
        }

        /// <summary>
        /// Only ids still in infantryToEvac are affected, so soldiers already removed as evacuated
        /// are spared; missing or already dead ones are skipped.
        /// </summary>
        public override void CleanUp(MissionMaster master) {
            // kill all casualties left
            infantryToEvac.ForEach(soldierId => {
                WarriorController sld = Battlefield.GetWarrior(soldierId);
                if (sld != null && !sld.IsDead()) {
                    sld.ReceiveDeathDamage();
                }
            });
        }

        /// <summary>
        /// This pruning drives completion: IsCompleted only checks that the list is empty, so the
        /// mission cannot succeed unless this refresh runs.
        /// </summary>
        public override void RegularConditionRefresh(MissionMaster master) {
            // remove all evacuated from the list
            infantryToEvac.RemoveAll(soldierId => {
                return Battlefield.IsSoldierEvacuated(soldierId);
            });
        }

        public override bool IsCompleted(MissionMaster master) {
            return infantryToEvac.Count == 0;
        }

        /// <summary>
        /// A soldier already removed as evacuated is no longer checked and cannot fail the mission.
        /// </summary>
        public override bool IsFailedAlready(MissionMaster master) {
            // mission fail if at least one of the evacuees crashed
            bool found = infantryToEvac.Exists(soldierId => {
                if (Battlefield.IsEvacueeCrashed(soldierId)) {
                    Debug.LogFormat("MissionEvacCasualties IsFailedAlready check found crashed soldierId = {0}",
                        soldierId);
                    return true;
                }
                return false;
            });

            if (found) {
                Debug.LogFormat(
                    "MissionEvacCasualties IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}",
                    infantryToEvac.Count);
            }
    
            return found;
        }

        public override bool IsEqual(SandboxMission another) {
            return another is MissionEvacCasualties
                && ((MissionEvacCasualties)another).landingZone == landingZone;
        }

        /// <summary>
        /// The format arguments are the evacuees remaining, how many of them are on board right
        /// now, and the zone alias. Example: four left with one aboard passes 4, 1 and the alias.
        /// </summary>
        public override string GetTaskString() {
            return string.Format(LocalizationManager.Get("Sandbox.Mission.MissionEvacCasualties"),
                infantryToEvac.Count,
                infantryToEvac.FindAll(sld=> { return Battlefield.IsSoldierOnBoard(sld);}).Count,
                landingZone.Alias);
        }
    }

    public partial class MissionExfilUnderFire : SandboxMission {
        public int evacAmount;
        public List<int> infantryToEvac = new List<int>();
        public Vector3 around;
        public float radius;

        /// <summary>
        /// Centres the mission on the given team's infantry position at the spawn and sets the
        /// radius to 0.62 times the spawn radius, so a spawn radius of 50 gives 31.
        /// </summary>
        public MissionExfilUnderFire(UnitSpawn spawn, EnhancedNationTeam team) {
            MissionType = (int)MissionTypes.ExfilUnderFire;
            CheckCompletionRegulary = true;

            around = spawn.GetInfantryPosition(team);
            radius = 0.62f * spawn.radius;

            if (MapBound.Kill.Diagonal > 8000f) {
                minimumDeadline = 360f;
            } else {
                minimumDeadline = 240f;
            }
        }

        /// <summary>
        /// Writes the starting count, the centre and the evacuee ids; radius is not among the keys.
        /// </summary>
        public override Hashtable PrepareForNetwork() {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("ea", evacAmount);
            hash.Add("ar", around);
            hash.Add("el", infantryToEvac.ToArray());
            return hash;
        }

        /// <summary>
        /// Uses the same minimum deadline rule by map size as the local constructor.
        /// </summary>
        public MissionExfilUnderFire(Hashtable hash, MissionMaster master) {
            MissionType = (int)MissionTypes.ExfilUnderFire;
            CheckCompletionRegulary = true;

            evacAmount = (int)hash["ea"];
            around = (Vector3)hash["ar"];
            infantryToEvac = new List<int>((int[])hash["el"]);

            if (MapBound.Kill.Diagonal > 8000f) {
                minimumDeadline = 360f;
            } else {
                minimumDeadline = 240f;
            }
        }

    }
}
