/*
 * Defines several sandbox missions nested in MissionMaster: evacuating friendly soldiers under
 * fire, spotting enemy units around a landing zone or vehicle outpost, capturing a landing zone,
 * thinning out infantry or vehicle buildups, and dropping soldiers to set up a temporary landing
 * zone. Each mission is built either from scene objects or from a Photon Hashtable, which
 * PrepareForNetwork fills with short keys and the second constructor reads back, finding objects
 * again by name or position. Prepare spawns or fills forces and collects the ids to track, so it
 * must run before PrepareForNetwork for those ids to be sent. After that, RegularConditionRefresh
 * prunes the tracked ids, IsCompleted and IsFailedAlready read the pruned state, and CleanUp
 * removes smoke and units. IsEqual treats two missions as duplicates when they share a location.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using Beebyte.Obfuscator;
using CombatHelicopters.HeliborneCommon;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using JEM.Unity.Common;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public abstract partial class MissionMaster : MonoBehaviour
{

    public partial class MissionExfilUnderFire : SandboxMission
    {
        /// <summary>
        /// Prefers friendly soldiers already standing within radius of around and spawns casualties
        /// only when none of them qualify, so infantryToEvac always ends up holding soldier ids
        /// from one source or the other.
        /// </summary>
        public override void Prepare(MissionMaster master)
        {
            //At first try to convert any existing infantry to_evac, if there are any
            //Otherwise, spawn some new ones
            bool shouldSpawnNewEvacuees = true; // at first we expect to spawn new evacuees
            if (Battlefield.CheckSoldiersInRange(master.PlayerTeam, around, radius, false))
            {
                List<WarriorController> potentialEvacuees = Battlefield.GetSoldiersInRange(master.PlayerTeam, around, radius);
                // We can evacuate only:
                //   1. dismounted infantry 
                //   2. crew
                potentialEvacuees.RemoveAll(warrior => warrior.type != SoldierType.DismountedInfantry && warrior.type != SoldierType.Crew);
                // If filtering leaves nobody, for example when every soldier in range has some
                // other SoldierType, shouldSpawnNewEvacuees stays true and casualties are spawned
                // below.
                if (potentialEvacuees.Count > 0)
                {
                    shouldSpawnNewEvacuees = false;
                    // Existing soldiers are flagged for evacuation before their ids are stored.
                    // Spawned casualties get no MarkForEvac call here.
                    potentialEvacuees.ForEach(sld => sld.MarkForEvac(true));
                    infantryToEvac = potentialEvacuees.ConvertAll<int>(sld => sld.id);
                }
            }

            if (shouldSpawnNewEvacuees)
            {
                List<WarriorController> newEvacuees = master.SpawnCasualtiesAround(around, radius, master.PlayerTeam);
                infantryToEvac = newEvacuees.ConvertAll<int>(sld => sld.id);
            }

            // Keeps the starting count, because RegularConditionRefresh later shrinks
            // infantryToEvac as soldiers are evacuated.
            evacAmount = infantryToEvac.Count;
            // The enemy ambush is spawned in both branches, around the same point and radius as
            // the evacuees.
            master.SpawnInfantryAmbushAround(around, radius, master.EnemyTeam); 
            Debug.LogFormat("MissionExfilUnderFire prepared, infantryToEvac count = {0}", infantryToEvac.Count);

            // Marks the pickup point with smoke. CleanUp removes it with the same 30.0f radius.
            SignalSmokeEntity.EnsureSmokeIn(around, 30.0f);
        }

        /// <summary>
        /// Repeats only the smoke step of Prepare. No soldiers or ambush are spawned again here.
        /// </summary>
        public override void PrepareAfterNetwork(MissionMaster master)
        {
            SignalSmokeEntity.EnsureSmokeIn(around, 30.0f);
        }

        public override void CleanUp(MissionMaster master)
        {
            // Only the leading side releases evacuees. Ids whose warrior can no longer be found,
            // or whose warrior is dead, are skipped.
            if (Battlefield.IsLeading())
            {
                infantryToEvac.ForEach(soldierId =>
                {
                    WarriorController warrior = Battlefield.GetWarrior(soldierId);
                    if (warrior != null && !warrior.IsDead())
                    {
                        warrior.EvacuationNotRequiredAnymore();
                    }
                });
            }

            // Smoke is removed on every side, whether or not it is leading.
            SignalSmokeEntity.RemoveSmokeAround(around, 30.0f);
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            // Drops each id the battlefield reports as evacuated, so the list holds only the
            // soldiers still waiting. IsCompleted and GetTaskString read this list.
            infantryToEvac.RemoveAll(soldierId => Battlefield.IsSoldierEvacuated(soldierId));
        }

        public override bool IsCompleted(MissionMaster master)
        {
            // Completes once every tracked id has been reported evacuated. For example, 4 evacuees
            // become 0 after the fourth is evacuated.
            return infantryToEvac.Count == 0;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            // Exists stops at the first crashed evacuee, so the log inside reports only that one
            // id.
            bool anyEvacueeCrashed = infantryToEvac.Exists(soldierId =>
            {
                if (Battlefield.IsEvacueeCrashed(soldierId))
                {
                    Debug.LogFormat("MissionExfilUnderFire IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                }
                return false;

            });
            if (anyEvacueeCrashed)
            {
                Debug.LogFormat("MissionExfilUnderFire IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
            }
            return anyEvacueeCrashed;
        }

        public override bool IsEqual(SandboxMission another)
        {
            // Missions compare only by pickup position, so two exfil missions at the same point
            // count as equal whatever their soldier counts.
            MissionExfilUnderFire other = (another as MissionExfilUnderFire);
            return (other != null && other.around == around);
        }

        public override string GetTaskString()
        {
            // The first argument is the number of soldiers still to evacuate and the second is how
            // many of them are on board right now. For example, 5 remaining with 2 aboard fills
            // {0}=5 and {1}=2.
            return string.Format(Localization.Get("Sandbox.Mission.MissionExfilUnderFire"), infantryToEvac.Count, infantryToEvac.FindAll(sld => Battlefield.IsSoldierOnBoard(sld)).Count);
        }

        public override List<Vector3> GetMapGridPositions()
        {
            List<Vector3> gridPositions = new List<Vector3>();
            gridPositions.Add(around);
            return gridPositions;
        }
        
        public override bool ShouldShowGridText()
        {
            return true;
        }

    }


    /// <summary>
    /// Tracks enemy soldiers and vehicles found near a set of unit spawns. The mission completes
    /// once each of them is painted, dead or gone.
    /// </summary>
    public class MissionReconLZAndDefenses : SandboxMission
    {
        public LandingZone landingZone;
        /// <summary>
        /// around and radius are parallel lists: around[i] is a spawn position and radius[i] is the
        /// search radius used there.
        /// </summary>
        public List<Vector3> around;
        public List<float> radius;
        public List<int> infantryToSpot = new List<int>();
        public List<int> vehiclesToSpot = new List<int>();

        public MissionReconLZAndDefenses(LandingZone lz, List<UnitSpawn> unitSpawns)
        {
            MissionType = SandboxConstants.MISSION_RECON_LZ_AND_DEFENSE;
            CheckCompletionRegulary = true;
            landingZone = lz;
            // Both lists are built from unitSpawns in the same order, which keeps index i paired
            // between them.
            around = unitSpawns.ConvertAll(us => us.transform.position);
            radius = unitSpawns.ConvertAll(us => us.radius);
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork()
        {
            // Set up basic params: type, etc
            Hashtable hash = GetMissionHashtable();
            // Set up specific params
            hash.Add("lz", landingZone.name);
            // The ids chosen by Prepare travel with the mission, so receivers track the same
            // targets without searching again. radius is not part of the hashtable.
            hash.Add("is", infantryToSpot.ToArray());
            hash.Add("vs", vehiclesToSpot.ToArray());
            hash.Add("ar", around.ToArray());
            return hash;
        }

        public MissionReconLZAndDefenses(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxConstants.MISSION_RECON_LZ_AND_DEFENSE;
            CheckCompletionRegulary = true;
            //Setup all parameters from hash table sent over the network
            landingZone = Battlefield.GetLandingZone((string)hash["lz"]);
            infantryToSpot = new List<int>((int[])hash["is"]);
            vehiclesToSpot = new List<int>((int[])hash["vs"]);
            around = new List<Vector3>((Vector3[])hash["ar"]);
        }


        public override void Prepare(MissionMaster master)
        {
            // n is the number of positions. radius[i] is read with the same index, so radius must
            // hold at least as many entries as around.
            for (int i = 0, n = around.Count; i < n; ++i)
            {
                Vector3 location = around[i];
                float rad = radius[i];
                //for each soldier spawn group find all soldiers
                List<WarriorController> soldiers = Battlefield.GetSoldiersInRange(master.EnemyTeam, location, rad);
                if (soldiers != null && soldiers.Count > 0)
                {
                    // Ids are appended without checking for duplicates. A soldier inside two
                    // overlapping spawn circles is added twice, and RemoveAll later removes both
                    // copies at once.
                    infantryToSpot.AddRange(soldiers.ConvertAll(sld => sld.id));
                }

                List<Vehicle> vehicles = Battlefield.GetVehiclesInRange(master.EnemyTeam, location, rad);
                if (vehicles != null && vehicles.Count > 0)
                {
                    vehiclesToSpot.AddRange(vehicles.ConvertAll(veh => veh.id));
           
                }
            }
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            // Removes ids whose warrior can't be found, is painted or is dead, so killing a target
            // counts the same as spotting it.
            infantryToSpot.RemoveAll(soldierId =>
            {
                WarriorController controller = Battlefield.GetWarrior(soldierId);
                if (controller == null) return true;
                if (controller.IsPainted() || controller.IsDead()) return true;
                return false;
            });

            // Vehicles use the same removal rule as infantry.
            vehiclesToSpot.RemoveAll(vehicleId =>
            {
                Vehicle controller = Battlefield.GetVehicle(vehicleId);
                if (controller == null) return true;
                if (controller.IsPainted() || controller.IsDead()) return true;
                return false;
            });

        }

        public override bool IsCompleted(MissionMaster master)
        {
            // Completes only when both the infantry list and the vehicle list are empty.
            return vehiclesToSpot.Count == 0 && infantryToSpot.Count == 0;
        }

        public override bool IsEqual(SandboxMission another)
        {
            MissionReconLZAndDefenses other = (another as MissionReconLZAndDefenses);
            return (other != null && other.landingZone == landingZone);
        }

        public override string GetTaskString()
        {
            // Remaining infantry and vehicles are shown as one number. For example, 3 soldiers
            // plus 2 vehicles gives 5.
            int totalAmount = infantryToSpot.Count + vehiclesToSpot.Count;
            return string.Format(Localization.Get("Sandbox.Mission.MissionReconLZAndDefenses"), totalAmount, landingZone.Alias);
        }

        public override List<Vector3> GetMapGridPositions()
        {
            // Returns the mission's own list rather than a new one, so changes made by a caller
            // alter around itself.
            return around;
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }


    /// <summary>
    /// Tracks enemy vehicles near a vehicle outpost and near its waypoints. The mission completes
    /// when each is painted, dead or gone.
    /// </summary>
    public class MissionReconVehicleOutpost : SandboxMission
    {
        public VehicleOutpost outpost;
        public List<int> vehiclesToSpot = new List<int>();

        public MissionReconVehicleOutpost(VehicleOutpost outpost)
        {
            MissionType = SandboxConstants.MISSION_RECON_VEHICLE_OUTPOST;
            CheckCompletionRegulary = true;
            this.outpost = outpost;
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork()
        {
            // Set up basic params: type, etc
            Hashtable hash = GetMissionHashtable();
            // Set up specific params
            hash.Add("vs", vehiclesToSpot.ToArray());
            // Only the outpost's position is sent. The receiving constructor finds the outpost
            // again through master.GetVehicleOutpost(pos).
            hash.Add("lo", this.outpost.transform.position);
            return hash;
        }

        public MissionReconVehicleOutpost(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxConstants.MISSION_RECON_VEHICLE_OUTPOST;
            CheckCompletionRegulary = true;
            //Setup all parameters from hash table sent over the network
            vehiclesToSpot = new List<int>((int[])hash["vs"]);
            Vector3 pos = (Vector3)hash["lo"];
            this.outpost = master.GetVehicleOutpost(pos);
        }


        public override void Prepare(MissionMaster master)
        {
            // First collects vehicles within outpost.radius of the outpost itself.
            List<Vehicle> vehiclesAtZero = Battlefield.GetVehiclesInRange(master.EnemyTeam, outpost.transform.position, outpost.radius);
            if (vehiclesAtZero != null && vehiclesAtZero.Count > 0)
            {
                vehiclesToSpot.AddRange(vehiclesAtZero.ConvertAll(veh => veh.id));
            }

            // Cycle through waypoints
            foreach (Transform wp in outpost.transform)
            {
                // Enumerating a Transform yields its direct children, and each child is searched
                // as a waypoint with the outpost's radius. A vehicle near both the outpost and a
                // waypoint is added once per match.
                List<Vehicle> vehicles = Battlefield.GetVehiclesInRange(master.EnemyTeam, wp.position, outpost.radius);
                if (vehicles != null && vehicles.Count > 0)
                {
                    vehiclesToSpot.AddRange(vehicles.ConvertAll(veh => veh.id));

                }
            }
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            // Removes ids whose vehicle can't be found, is painted or is dead.
            vehiclesToSpot.RemoveAll(vehicleId =>
            {
                Vehicle controller = Battlefield.GetVehicle(vehicleId);
                if (controller == null) return true;
                if (controller.IsPainted() || controller.IsDead()) return true;
                return false;
            });

        }

        public override bool IsCompleted(MissionMaster master)
        {
            return vehiclesToSpot.Count == 0;
        }

        public override bool IsEqual(SandboxMission another)
        {
            MissionReconVehicleOutpost other = (another as MissionReconVehicleOutpost);
            return (other != null && other.outpost == this.outpost);
        }

        public override string GetTaskString()
        {
            return string.Format(Localization.Get("Sandbox.Mission.ReconVehicleOutpost"), vehiclesToSpot.Count);
        }

        /// <summary>
        /// The grid map is hidden for this mission, while the grid text is still shown and a
        /// position is still supplied.
        /// </summary>
        public override bool ShouldShowGridMap()
        {
            return false;
        }
        public override List<Vector3> GetMapGridPositions()
        {
            List<Vector3> gridPositions = new List<Vector3>();
            gridPositions.Add(outpost.transform.position);
            return gridPositions;
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }


    }

    /// <summary>
    /// Completes when the chosen landing zone belongs to the player's team. Prepare spawns infantry
    /// around it.
    /// </summary>
    public class MissionCaptureLZUnderFire : SandboxMission
    {
        public LandingZone landingZone;

        public MissionCaptureLZUnderFire(LandingZone lz)
        {
            MissionType = SandboxConstants.MISSION_CAPTURE_LZ_UNDER_FIRE;
            CheckCompletionRegulary = true;
            landingZone = lz;
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork()
        {
            // Set up basic params: type, etc
            Hashtable hash = GetMissionHashtable();
            // Set up specific params
            hash.Add("lz", landingZone.name);
            return hash;
        }

        public MissionCaptureLZUnderFire(Hashtable hash, MissionMaster master)
        {
            // The landing zone is found again by the name sent under "lz".
            LandingZone lz = Battlefield.GetLandingZone((string)hash["lz"]);

            landingZone = lz;
            MissionType = SandboxConstants.MISSION_CAPTURE_LZ_UNDER_FIRE;
            CheckCompletionRegulary = true;
        }


        public override void Prepare(MissionMaster master)
        {
             master.SpawnInfantryAroundLZ(landingZone);
        }

        public override bool IsCompleted(MissionMaster master)
        {
            // landingZone.team holds an int, so PlayerTeam is cast before comparing. No override
            // of RegularConditionRefresh is needed because the check reads live state.
            return (landingZone.team == (int)master.PlayerTeam);
        }

        public override bool IsEqual(SandboxMission another)
        {
            MissionCaptureLZUnderFire other = (another as MissionCaptureLZUnderFire);
            return (other != null && other.landingZone == landingZone);
        }

        public override string GetTaskString()
        {
            return string.Format(Localization.Get("Sandbox.Mission.MissionCaptureLZUnderFire"), landingZone.Alias);
        }
    }

    /// <summary>
    /// Fills an operation site with enemy infantry and overwatch, then completes when live enemy
    /// infantry falls to a quarter of the starting count or fewer.
    /// </summary>
    public class MissionDestroyInfantryBuildup : SandboxMission
    {
        public KillOrRescueOperation location;
        /// <summary>
        /// Holds 1 until Prepare replaces it with the computed threshold. Receivers take the value
        /// sent under "mt".
        /// </summary>
        public int minimumInfantryThreshold = 1;

        public MissionDestroyInfantryBuildup(KillOrRescueOperation spawn)
        {
            MissionType = SandboxConstants.MISSION_DESTROY_INFANTRY_BUILDUP;
            CheckCompletionRegulary = true;
            location = spawn;
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork()
        {
            // Set up basic params: type, etc
            Hashtable hash = GetMissionHashtable();
            // Set up specific params
            hash.Add("mt", minimumInfantryThreshold);
            hash.Add("lo", location.transform.position);
            return hash;
        }

        public MissionDestroyInfantryBuildup(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxConstants.MISSION_DESTROY_INFANTRY_BUILDUP;
            CheckCompletionRegulary = true;
            //Setup all parameters from hash table sent over the network
            minimumInfantryThreshold = (int)hash["mt"];
            Vector3 pos = (Vector3)hash["lo"];
            location = master.GetKillOrRescueOperation(pos);
            // Receivers compute minimumDeadline locally from the map size.
            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }


        public override void Prepare(MissionMaster master)
        {
            // Filling has to happen before GetEnemyInfantryCount, or the threshold would be
            // computed from an empty site.
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureOverwatchFilling(master);
            // The cast truncates. For example, 10 infantry give a threshold of 2, while 3 infantry
            // give 0, which means all of them must die.
            minimumInfantryThreshold = (int)(location.GetEnemyInfantryCount(master) * 0.25f);
        }

        public override void CleanUp(MissionMaster master)
        {
            // Runs the full cleaning of the site, not just the enemy cleaning used by
            // MissionEstablishTemporaryLZ.
            location.GradualFullCleaning(master);
        }

        /// <summary>
        /// Nothing is cached, because IsCompleted asks the site for the live count on each check.
        /// </summary>
        public override void RegularConditionRefresh(MissionMaster master)
        {

        }

        public override bool IsCompleted(MissionMaster master)
        {
            // With 10 starting infantry and a threshold of 2, the mission completes once 2 or
            // fewer remain.
            return location.GetEnemyInfantryCount(master) <= minimumInfantryThreshold;
       }

        public override bool IsFailedAlready(MissionMaster master)
        {
            // This mission never fails on its own conditions.
            return false; 
        }

        public override bool IsEqual(SandboxMission another)
        {
            MissionDestroyInfantryBuildup other = (another as MissionDestroyInfantryBuildup);
            return (other != null && other.location == location);
        }

        public override string GetTaskString()
        {
            return string.Format(Localization.Get("Sandbox.Mission.DestroyInfantryBuildup"));
        }

        public override List<Vector3> GetMapGridPositions()
        {
            List<Vector3> gridPositions = new List<Vector3>();
            gridPositions.Add(location.transform.position);
            return gridPositions;
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }

    /// <summary>
    /// Like the infantry buildup, but the site also gets vehicles, and completion depends only on
    /// the remaining vehicle count.
    /// </summary>
    public class MissionDestroyVehicleBuildup : SandboxMission
    {
        public KillOrRescueOperation location;
        public int minimumVehicleThreshold = 1;

        public MissionDestroyVehicleBuildup(KillOrRescueOperation spawn)
        {
            MissionType = SandboxConstants.MISSION_DESTROY_VEHICLE_BUILDUP;
            CheckCompletionRegulary = true;
            location = spawn;
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork()
        {
            // Set up basic params: type, etc
            Hashtable hash = GetMissionHashtable();
            // Set up specific params
            hash.Add("mt", minimumVehicleThreshold);
            hash.Add("lo", location.transform.position);
            return hash;
        }

        public MissionDestroyVehicleBuildup(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxConstants.MISSION_DESTROY_VEHICLE_BUILDUP;
            CheckCompletionRegulary = true;
            //Setup all parameters from hash table sent over the network
            minimumVehicleThreshold = (int)hash["mt"];
            Vector3 pos = (Vector3)hash["lo"];
            location = master.GetKillOrRescueOperation(pos);
            // Receivers compute minimumDeadline locally from the map size.
            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }


        public override void Prepare(MissionMaster master)
        {
            location.EnsureEnemyInfantryFilling(master);
            // Vehicles come from master.GetVehicleComposition(false). Infantry and overwatch are
            // filled too but do not affect completion.
            location.EnsureVehicleFilling(master, master.GetVehicleComposition(false));
            location.EnsureOverwatchFilling(master);
            // For example, 8 vehicles give a threshold of 2, and 3 vehicles give 0, so every
            // vehicle must be destroyed.
            minimumVehicleThreshold = (int)(location.GetEnemyVehicleCount(master) * 0.25f);
        }

        public override void CleanUp(MissionMaster master)
        {
            location.GradualFullCleaning(master);
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {

        }

        public override bool IsCompleted(MissionMaster master)
        {
            // Reads the live vehicle count each time, so the empty RegularConditionRefresh is
            // enough.
            return location.GetEnemyVehicleCount(master) <= minimumVehicleThreshold;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            // This mission never fails on its own conditions.
            return false;
        }

        public override bool IsEqual(SandboxMission another)
        {
            MissionDestroyVehicleBuildup other = (another as MissionDestroyVehicleBuildup);
            return (other != null && other.location == location);
        }

        public override string GetTaskString()
        {
            return string.Format(Localization.Get("Sandbox.Mission.DestroyVehicleBuildup"));
        }

        public override List<Vector3> GetMapGridPositions()
        {
            List<Vector3> gridPositions = new List<Vector3>();
            gridPositions.Add(location.transform.position);
            return gridPositions;
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }

    /// <summary>
    /// The player's team must drop a required number of soldiers into the operation's rescue zones,
    /// which are marked with landing smoke. The mission also offers drop points and an alternative
    /// evacuation landing zone through its two interfaces.
    /// </summary>
    public class MissionEstablishTemporaryLZ : SandboxMission, IMissionWithSoldierDrop, IMissionWithLandingZoneEvac
    {
        public KillOrRescueOperation location;
        public int amountOfSoldiersToDeploy;
        public LandingZone alternativeEvac;

        /// <summary>
        /// Cached count of soldiers still to drop, updated by RecalculateSoldiersToDeploy.
        /// GetDropoffLocationFor reads it without recalculating, so it depends on an earlier
        /// IsDropoffPossibleFor or RegularConditionRefresh call.
        /// </summary>
        private int SoldierToDeployLeft;

        public bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team)  
        {
            // Only the player's team may drop soldiers here. The count is recalculated before it
            // is used.
            if (master.PlayerTeam != team) return false;
            RecalculateSoldiersToDeploy(master);
            if (SoldierToDeployLeft <= 0) return false;
            // Distance is measured on the XZ plane, so altitude is ignored. For example, a
            // helicopter 150 m up but 20 m to the side of a zone passes when radius is 50.
            return location.GetRescueZonePositions().Exists(spawnLocation => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);
        }

        public Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team)
        {
            if (master.PlayerTeam != team) return Vector3.zero;
            if (SoldierToDeployLeft <= 0) return Vector3.zero;
            // Collects every rescue zone within radius horizontally. Vector3.zero is returned as
            // the "no location" result throughout this method.
            List<Vector3> availableDropPositions = location.GetRescueZonePositions().FindAll(spawnLocation => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);
            if (availableDropPositions.Count == 0) return Vector3.zero;
            // One eligible zone is picked at random, and its own radius bounds how far the
            // soldiers scatter.
            Vector3 dropRandomPoint = availableDropPositions.Random();
            float dropZoneRadius = location.GetRescueZoneRadius(dropRandomPoint);

            // clusterRadius is used only to step the angle between attempts. Each failed try adds
            // 12 to 240 degrees.
            float clusterRadius = 120.0f;
            float scatterAngle = Random.Range(0.0f, 360.0f);
            // Makes up to three attempts and returns Vector3.zero if none of them finds usable
            // ground.
            for (int i = 0; i < 3; ++i)
            {
                float randomLength = Random.Range(2.0f, dropZoneRadius);
                // Picks a point at scatterAngle, between 2 and dropZoneRadius from the zone
                // centre, lifted 201 units up so the cast starts above terrain.
                Vector3 randomRadiusPoint = Quaternion.Euler(0, scatterAngle, 0) * Vector3.forward * randomLength + Vector3.up * 201.0f;
                Vector3 rayPoint = dropRandomPoint + randomRadiusPoint;
                Vector3 rayBoundPoint = rayPoint - Vector3.up * 1.0f;
                RaycastHit rayHit;
                // A capsule with radius 6 is swept down up to 400 units, so an obstacle within 6
                // units of the line is hit before the ground underneath it.
                if (Physics.CapsuleCast(rayPoint, rayBoundPoint, 6.0f, Vector3.down, out rayHit, 400.0f))
                {
                    // The point is accepted only on the Ground layer, with a slope under 45
                    // degrees from vertical.
                    if (rayHit.collider.gameObject.layer == UnityConstants.Layers.Ground && Vector3.Angle(rayHit.normal, Vector3.up) < 45.0f)
                    {
                        RaycastHit rayRightToDropZone;
                        // A second ray 0.7 units to the side must land within 5 units of the same
                        // height. This rejects points on ledges or steps.
                        if (Physics.Raycast(rayPoint + Vector3.left * 0.7f, Vector3.down, out rayRightToDropZone, 500.0f))
                        {
                            if (Mathf.Abs(rayHit.point.y - rayRightToDropZone.point.y) < 5.0f)
                            {
                                // Draws the chosen ground normal for 120 seconds as a debugging
                                // aid.
                                Debug.DrawLine(rayHit.point, rayHit.point + 20.0f * rayHit.normal, Color.red, 120);
                                return rayHit.point;
                            }
                        }
                    }
                }
                scatterAngle += Random.Range(0.1f * clusterRadius, 2.0f * clusterRadius);
            }
            return Vector3.zero;
        }

        public bool IsEvacuationLocation(LandingZone lz)
        {
            // A landing zone counts as an evacuation location for this mission only if it is the
            // stored alternative.
            return lz == alternativeEvac;
        }

        public MissionEstablishTemporaryLZ(KillOrRescueOperation spawn, LandingZone alternativeEvacZone)
        {
            MissionType = SandboxConstants.MISSION_ESTABLISH_TEMPORARY_LZ;
            CheckCompletionRegulary = true;
            alternativeEvac = alternativeEvacZone;
            location = spawn;
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork()
        {
            // Set up basic params: type, etc
            Hashtable hash = GetMissionHashtable();
            // Set up specific params
            hash.Add("am", amountOfSoldiersToDeploy);
            hash.Add("lo", location.transform.position);
            // The "lz" key is optional. The receiving constructor checks ContainsKey before
            // reading it, leaving alternativeEvac null when the key is absent.
            if (alternativeEvac != null)
            {
                hash.Add("lz", alternativeEvac.name);
            }
            return hash;
        }

        public MissionEstablishTemporaryLZ(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxConstants.MISSION_ESTABLISH_TEMPORARY_LZ;
            CheckCompletionRegulary = true;
            //Setup all parameters from hash table sent over the network
            Vector3 pos = (Vector3)hash["lo"];
            location = master.GetKillOrRescueOperation(pos);
            amountOfSoldiersToDeploy = (int)hash["am"];
            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            }
            // Receivers compute minimumDeadline locally from the map size.
            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }


        public override void Prepare(MissionMaster master)
        {
            location.EnsureOverwatchFilling(master);
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureVehicleFilling(master, master.GetVehicleComposition(false));
            // The deploy requirement is read after the site is filled.
            amountOfSoldiersToDeploy = location.GetDeployInfantryRequirement();
            foreach (Vector3 pos in location.GetRescueZonePositions())
            {
                // Every rescue zone gets landing smoke. CleanUp removes the smoke using the same
                // positions and 30.0f radius.
                SignalSmokeEntity.EnsureSmokeIn(pos, 30.0f, HelicopterLoader.Instance.landingSignalSmoke);
            }
        }

        public override void PrepareAfterNetwork(MissionMaster master)
        {
            foreach (Vector3 pos in location.GetRescueZonePositions())
            {
                SignalSmokeEntity.EnsureSmokeIn(pos, 30.0f, HelicopterLoader.Instance.landingSignalSmoke);
            }
        }

        public override void CleanUp(MissionMaster master)
        {
            // Only the enemy side of the site is cleaned gradually here, and the smoke around each
            // rescue zone is removed after it.
            location.GradualEnemyCleaning(master);
            foreach (Vector3 pos in location.GetRescueZonePositions())
            {
                SignalSmokeEntity.RemoveSmokeAround(pos, 30.0f);
            }
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            RecalculateSoldiersToDeploy(master);
        }

        protected void RecalculateSoldiersToDeploy(MissionMaster master)
        {
            // For example, a requirement of 6 with 4 soldiers already in the zones leaves 2. The
            // result goes negative if more than required are present.
            int currentCount = location.GetRescueZoneCount(master);
            SoldierToDeployLeft = amountOfSoldiersToDeploy - currentCount;
        }

        public override bool IsCompleted(MissionMaster master)
        {
            int currentCount = location.GetRescueZoneCount(master);
            // Recounts the rescue zone rather than trusting the cached SoldierToDeployLeft. This
            // mission never fails on its own conditions.
            return (currentCount >= amountOfSoldiersToDeploy);
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            return false;
        }

        public override bool IsEqual(SandboxMission another)
        {
            // Establish, Reinforce and Evacuate missions on the same operation count as equal, so
            // at most one of them exists per KillOrRescueOperation; any other type leaves otherLocation null.
            KillOrRescueOperation otherLocation = null;
            if (another is MissionEstablishTemporaryLZ)
            {
                otherLocation = (another as MissionEstablishTemporaryLZ).location;
            }
            if (another is MissionReinforceTemporaryLZ)
            {
                otherLocation = (another as MissionReinforceTemporaryLZ).location;
            }

            if (another is MissionEvacuateTemporaryLZ)
            {
                otherLocation = (another as MissionEvacuateTemporaryLZ).location;
            }

            // If location were null, any unrelated mission type would compare equal because otherLocation
            // also stays null.
            return (otherLocation == location);
        }

        public override string GetTaskString()
        {
            if (alternativeEvac == null)
            {
                // Mathf.Max hides a negative remainder, so the text never shows fewer than 0
                // soldiers left.
                return string.Format(Localization.Get("Sandbox.Mission.EstablishTemporaryLZNoAlternativeEvac"), Mathf.Max(0, SoldierToDeployLeft));
            }
            else
            {
                // This variant also names the alternative evacuation landing zone by its alias.
                return string.Format(Localization.Get("Sandbox.Mission.EstablishTemporaryLZ"), Mathf.Max(0, SoldierToDeployLeft), alternativeEvac.Alias);
            }
        }

        public override List<Vector3> GetMapGridPositions()
        {
            List<Vector3> gridPositions = new List<Vector3>();
            // The map marker uses the rescue zone centre, not the operation's transform position.
            gridPositions.Add(location.RescueZoneCenter);
            return gridPositions;
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }

    public partial class MissionReinforceTemporaryLZ : SandboxMission, IMissionWithLandingZoneEvac, IMissionWithSoldierDrop
    {
        public KillOrRescueOperation location;
        /// <summary>
        /// Holds the ids of soldiers to evacuate for this operation.
        /// </summary>
        public List<int> infantryToEvac;

        public int amountOfSoldiersRequired;
        public LandingZone alternativeEvac;

        /// <summary>
        /// Count of soldiers the player still has to bring. IsDropoffPossibleFor refreshes it
        /// through CalculateAmountOfInfantryToReplace before reading it.
        /// </summary>
        private int AmountOfInfantryToBring;

        public bool IsEvacuationLocation(LandingZone lz)
        {
            // A landing zone counts as an evacuation location only if it is the stored
            // alternative.
            return lz == alternativeEvac;
        }

        /// <summary>
        /// Same gate as in MissionEstablishTemporaryLZ: the player's team only, with some soldiers
        /// still to bring, and a rescue zone within radius on the XZ plane.
        /// </summary>
        public bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team)
        {
            if (master.PlayerTeam != team) return false;
            CalculateAmountOfInfantryToReplace(master);
            if (AmountOfInfantryToBring <= 0) return false;
            return location.GetRescueZonePositions().Exists(spawnLocation => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);
        }

    }


}
