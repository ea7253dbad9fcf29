/*
 * Defines several sandbox mission kinds nested inside MissionMaster: escorting a friendly vehicle
 * convoy, stopping an enemy convoy, spotting enemy units around a post, inserting player soldiers
 * into an area, evacuating soldiers to a landing zone, and destroying an enemy naval landing. Most
 * of these missions can be built locally or rebuilt from an ExitGames Photon Hashtable using the
 * short keys that their PrepareForNetwork writes. Prepare spawns or gathers units,
 * RegularConditionRefresh prunes or recounts tracked state, and IsCompleted or IsFailedAlready
 * read that state. Units are held as integer ids and looked up through Battlefield at each check,
 * so a removed unit shows up as null. The escort and naval landing missions only make progress
 * after PerformDelayedStart sets DelayedStartPerformed.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour {
    public partial class MissionEscortVehicleConvoy : SandboxMission {
        /// <summary>
        /// Spawns the friendly convoy only when the origin is a ConvoyZone held by the player team;
        /// an origin held by another team sets lostBeforeStart, which makes IsFailedAlready report
        /// failure at once. The vehicle count is the number of free fortify positions at the
        /// destination for the player team, raised to at least 2: 0 free positions gives 2 vehicles
        /// and 5 gives 5.
        /// </summary>
        public override void PerformDelayedStart(MissionMaster master) {
            if(convoyFrom is ConvoyZone) {
                if(convoyFrom.team != master.PlayerTeam) {
                    lostBeforeStart = true;
                } else {
                    ConvoyZone cz = (ConvoyZone)convoyFrom;
                    int amountOfVehicles = Mathf.Max(2, Battlefield.GetAmountOfFreeVehicleFortifyPositions(convoyTo, master.PlayerTeam));
                    List<string> conv = ((COINMissionMaster)master).CreateLogisticsConvoyVehicles(amountOfVehicles);
                    vehiclesToSupport = cz.ProduceAttackConvoyTo(convoyTo, conv, 0);
                }
            }

            // Set on every path, including the lost one, so the completion and failure checks stop
            // treating the mission as not yet started.
            DelayedStartPerformed = true;
        }

        /// <summary>
        /// Writes the convoy vehicle ids under "vs" as an int array; DelayedStartReceiveData reads
        /// the same key back with the same cast, so both sides track the same vehicles.
        /// </summary>
        public override void DelayedStartSaveData(ExitGames.Client.Photon.Hashtable data) {
            data.Add("vs", vehiclesToSupport.ToArray());
        }

        public override void DelayedStartReceiveData(ExitGames.Client.Photon.Hashtable data) {
            vehiclesToSupport = new List<int>((int[])data["vs"]);
        }

        /// <summary>
        /// Success means surviving: the deadline must be reached while at least one convoy vehicle
        /// still exists and is alive. For example, with 3 vehicles of which 2 are destroyed, the
        /// mission completes once the deadline passes.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            if(lostBeforeStart)
                return false;
            if(!DelayedStartPerformed)
                return false;

            // Starts true and is cleared by the first live vehicle found; the loop stops there,
            // because one survivor is enough.
            bool couldNotFindAliveDudes = true;
            foreach(int vehId in this.vehiclesToSupport) {
                Vehicle veh = Battlefield.GetVehicle(vehId);
                if(veh != null && !veh.IsDead()) {
                    couldNotFindAliveDudes = false;
                    break;
                }
            }
            return this.IsDeadlineReached() && !couldNotFindAliveDudes;
        }
        /// <summary>
        /// Fails as soon as no tracked vehicle is both found and alive; an empty id list therefore
        /// counts as failed. Before the delayed start, only lostBeforeStart can fail the mission.
        /// </summary>
        public override bool IsFailedAlready(MissionMaster master) {
            if(lostBeforeStart)
                return true;

            if(!DelayedStartPerformed)
                return false;

            bool couldNotFindAliveDudes = true;
            foreach(int vehId in this.vehiclesToSupport) {
                Vehicle veh = Battlefield.GetVehicle(vehId);
                if(veh != null && !veh.IsDead()) {
                    couldNotFindAliveDudes = false;
                    break;
                }
            }
            return couldNotFindAliveDudes;
        }
        /// <summary>
        /// Treats two escort missions as the same when they share a destination, or when one runs
        /// the reverse route of the other.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if(another is MissionEscortVehicleConvoy) {
                MissionEscortVehicleConvoy mek = (MissionEscortVehicleConvoy)another;
                if(mek.convoyTo == convoyTo)
                    return true;
                if(mek.convoyFrom == convoyTo && mek.convoyTo == convoyFrom) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Before the delayed start, only the origin is named; after it, both the origin and the
        /// destination are named.
        /// </summary>
        public override string GetTaskString() {
            if(!DelayedStartPerformed)
                return string.Format(Localization.Get("Sandbox.Mission.EscortVehicleAttackPreparation"), convoyFrom.Alias);
            else
                return string.Format(Localization.Get("Sandbox.Mission.EscortVehicleAttackStarted"), convoyFrom.Alias, convoyTo.Alias);
        }
    }

    /// <summary>
    /// An enemy convoy drives from convoyFrom to convoyTo. The mission completes once every tracked
    /// vehicle is gone or dead, and this class adds no failure check of its own.
    /// </summary>
    public class StopRunawayConvoy : SandboxMission {
        public LandingZone convoyFrom;
        public LandingZone convoyTo;
        public List<int> targetList;

        public StopRunawayConvoy(LandingZone from, LandingZone to) {
            MissionType = MissionType.RUNAWAY_CONVOY;
            this.convoyFrom = from;
            this.convoyTo = to;

            // The cast requires convoyFrom to be a ConvoyZone. The minimum deadline is route
            // length plus parking distance, divided by 8. For example, a route of 2000 plus a
            // parking distance of 400 gives 2400 / 8 = 300 seconds.
            string routeName = ((ConvoyZone)convoyFrom).GetConvoyRouteTo(this.convoyTo, installSharedRoute: true);
            float routeLength = PathMap.GetPathLength(routeName);

            Vector3 routeLastPoint = PathMap.GetPath(routeName).Last();
            float paritngRange = VehicleParking.GetParkingDistance(routeLastPoint, this.convoyTo.transform.position, this.convoyTo.zoneRadius);
            float timeToSpendParking = (routeLength + paritngRange) / 8f;
            this.minimumDeadline = timeToSpendParking;
            CheckCompletionRegulary = true;
        }

        /// <summary>
        /// Rebuilds the mission from the "fr", "on" and "tl" keys written by PrepareForNetwork, and
        /// recomputes the minimum deadline with the same formula as the local constructor.
        /// </summary>
        public StopRunawayConvoy(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {

            LandingZone fromLz = Battlefield.GetLandingZone((string)hash["fr"]);
            LandingZone toLz = Battlefield.GetLandingZone((string)hash["on"]);
            this.targetList = new List<int>((int[])hash["tl"]);

            this.convoyFrom = fromLz;
            this.convoyTo = toLz;

            string routeName = ((ConvoyZone)convoyFrom).GetConvoyRouteTo(this.convoyTo, installSharedRoute: true);
            float routeLength = PathMap.GetPathLength(routeName);

            Vector3 routeLastPoint = PathMap.GetPath(routeName).Last();
            float paritngRange = VehicleParking.GetParkingDistance(routeLastPoint, this.convoyTo.transform.position, this.convoyTo.zoneRadius);
            float timeToSpendParking = (routeLength + paritngRange) / 8f;

            MissionType = MissionType.RUNAWAY_CONVOY;
            this.minimumDeadline = timeToSpendParking;
            CheckCompletionRegulary = true;
        }

        /// <summary>
        /// targetList is only assigned by Prepare or by the network constructor, so on the creating
        /// side Prepare has to run before this; otherwise ToArray is called on null.
        /// </summary>
        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            ExitGames.Client.Photon.Hashtable inHash = base.GetMissionHashtable("new");
            inHash.Add("fr", this.convoyFrom.name);
            inHash.Add("on", this.convoyTo.name);
            inHash.Add("tl", this.targetList.ToArray());
            return inHash;
        }
        public override void Prepare(MissionMaster master) {
            if(this.convoyFrom is ConvoyZone) {
                ConvoyZone cz = (ConvoyZone)this.convoyFrom;
                // Uses at least 3 vehicles, or more when the destination has more free fortify
                // positions for the enemy team. The vehicle ids returned become the targets.
                int amountOfVehicles = Mathf.Max(3, Battlefield.GetAmountOfFreeVehicleFortifyPositions(convoyTo, master.EnemyTeam));

                List<string> conv = ((COINMissionMaster)master).CreateRunawayConvoyVehicles(amountOfVehicles);
                this.targetList = cz.ProduceAttackConvoyTo(this.convoyTo, conv, master.EnemyTeam);
            }
        }
        /// <summary>
        /// Returns false at the first target that exists and is alive; an empty target list counts
        /// as completed.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            foreach(int convoyVehId in this.targetList) {
                Vehicle vehicle = Battlefield.GetVehicle(convoyVehId);
                if(vehicle != null && !vehicle.IsDead()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Duplicates are decided by the origin zone alone; the destination is ignored.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if(another is StopRunawayConvoy) {
                StopRunawayConvoy rwc = (StopRunawayConvoy)another;
                if(rwc.convoyFrom == this.convoyFrom)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The destination is revealed once the deadline has been reached or is less than 120
        /// seconds away; a deadline of 0 is taken as not set and keeps it hidden. For example, with
        /// the deadline at 500 and Time.time at 400, 100 is less than 120, so the destination is
        /// shown.
        /// </summary>
        protected bool ShowWhereConvoyIsGoing() {
            if(this.IsDeadlineReached()) {
                return true;
            }
            if((float)this.deadline == 0) {
                return false;
            }
            return ((float)this.deadline - Time.time < 120);
        }

        public override string GetTaskString() {
            if(!ShowWhereConvoyIsGoing())
                return string.Format(Localization.Get("Sandbox.Mission.StopRunawayConvoy"), convoyFrom.Alias);
            else
                return string.Format(Localization.Get("Sandbox.Mission.StopRunawayConvoyFromAndTo"), convoyFrom.Alias, convoyTo.Alias);
        }
    }

    /// <summary>
    /// Enemy soldiers and vehicles found near each position in around must each be spotted
    /// (painted) or be gone. The lists around and radius are parallel, one radius per position.
    /// </summary>
    public class ReconEnemyInfantryPost : SandboxMission {
        public List<int> infantryToSpot = new List<int>();
        public List<int> vehiclesToSpot = new List<int>();

        public List<Vector3> around;
        public List<float> radius;

        /// <summary>
        /// Starts with one position, the enemy infantry position of the spawn, paired with the
        /// spawn's radius.
        /// </summary>
        public ReconEnemyInfantryPost(InfantryUnitSpawn unitSpawn, int enemyTeam) {
            MissionType = MissionType.RECON_ENEMY_INFANTRY_POST;
            CheckCompletionRegulary = true;

            this.around = new List<Vector3>() { unitSpawn.GetInfantryPosition(enemyTeam) };
            this.radius = new List<float>() { unitSpawn.radius };
        }

        /// <summary>
        /// Restores the id lists from "is" and "vs" and the positions from "ar", matching the keys
        /// written by PrepareForNetwork.
        /// </summary>
        public ReconEnemyInfantryPost(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            MissionType = MissionType.RECON_ENEMY_INFANTRY_POST;
            CheckCompletionRegulary = true;

            this.infantryToSpot = new List<int>((int[])hash["is"]);
            this.vehiclesToSpot = new List<int>((int[])hash["vs"]);

            this.around = new List<Vector3>((Vector3[])hash["ar"]);
        }

        /// <summary>
        /// Collects the ids of enemy soldiers and vehicles inside each circle. The index around_i
        /// reads both lists, so radius needs at least as many entries as around. A unit in two
        /// overlapping circles is added twice; this does no harm, because RemoveAll in the refresh
        /// removes every copy.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            for(int around_i = 0, len = this.around.Count; around_i < len; around_i++) {
                Vector3 r_around = this.around[around_i];
                float r_radius = this.radius[around_i];

                List<WarriorController> enemies = Battlefield.GetSoldiersInRange(master.EnemyTeam, r_around, r_radius);
                if(enemies != null && enemies.Count > 0) {
                    this.infantryToSpot.AddRange(
                        enemies.ConvertAll((sld) => sld.id)
                    );
                }
                List<Vehicle> vehicles = Battlefield.GetVehiclesInRange(master.EnemyTeam, r_around, r_radius);
                if(vehicles != null && vehicles.Count > 0) {
                    this.vehiclesToSpot.AddRange(
                        vehicles.ConvertAll((veh) => veh.id)
                    );
                }
            }
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            ExitGames.Client.Photon.Hashtable inHash = base.GetMissionHashtable("new");
            inHash.Add("is", infantryToSpot.ToArray());
            inHash.Add("vs", vehiclesToSpot.ToArray());
            inHash.Add("ar", around.ToArray());
            return inHash;
        }

        /// <summary>
        /// Drops each id whose unit is gone, painted or dead, so killing a unit counts the same as
        /// spotting it. The remaining counts drive both completion and the task text.
        /// </summary>
        public override void RegularConditionRefresh(MissionMaster master) {
            infantryToSpot.RemoveAll((soldierId) => {
                WarriorController wc = Battlefield.GetWarrior(soldierId);
                if(wc == null) {
                    return true;
                }
                if(wc.IsPainted()) {
                    return true;
                }
                if(wc.IsDead()) {
                    return true;
                }
                return false;
            });
            // The vehicle pass is skipped when the list is already empty.
            if(this.vehiclesToSpot.Count > 0) {
                this.vehiclesToSpot.RemoveAll((vehicleId) => {
                    Vehicle veh = Battlefield.GetVehicle(vehicleId);
                    if(veh == null) {
                        return true;
                    }
                    if(veh.IsPainted()) {
                        return true;
                    }
                    if(veh.IsDead()) {
                        return true;
                    }
                    return false;
                });
            }
        }

        /// <summary>
        /// When Prepare found no enemies in range, both lists start empty and the mission completes
        /// at the first check.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            return this.vehiclesToSpot.Count == 0 && this.infantryToSpot.Count == 0;
        }

        /// <summary>
        /// Two recon missions are equal when any position of the other one appears in this one's
        /// list.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if(another is ReconEnemyInfantryPost) {
                ReconEnemyInfantryPost pn = (ReconEnemyInfantryPost)another;
                if(pn.around.Exists((Vector3 coord) => this.around.Contains(coord)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shows how many units are left to spot: soldiers plus vehicles.
        /// </summary>
        public override string GetTaskString() {
            return string.Format(Localization.Get("Sandbox.Mission.ReconEnemyPost"), infantryToSpot.Count + vehiclesToSpot.Count);
        }

        public override bool ShouldShowGridMap() {
            return false;
        }

        public override List<Vector3> GetMapGridPositions() {
            return this.around;
        }

        public override bool ShouldShowGridText() {
            return true;
        }
    }

    /// <summary>
    /// The player must get amountOfSoldiersToDeploy soldiers inside the circle given by around and
    /// radius, and alternativeEvac names the landing zone used for evacuation.
    /// </summary>
    public class InfiltrateReconGroup : SandboxMission, IMissionWithSoldierDrop, IMissionWithLandingZoneEvac {
        const MissionType TYPE_OF_MISSION = MissionType.INFILTRATE_RECON_GROUP;

        /// <summary>
        /// A cached count of player soldiers inside the circle. RegularConditionRefresh and
        /// IsDropoffPossibleFor refresh it; IsCompleted, GetTaskString and GetDropoffLocationFor
        /// read it without refreshing it.
        /// </summary>
        int SoldiersDeployedAlready;

        public Vector3 around;
        public float radius;
        public int amountOfSoldiersToDeploy;

        public LandingZone alternativeEvac;

        public InfiltrateReconGroup(InfantryUnitSpawn spawn, LandingZone alz) {
            MissionType = TYPE_OF_MISSION;
            CheckCompletionRegulary = true;

            this.alternativeEvac = alz;
            this.around = spawn.GetRandomInfantryPosition();
            this.radius = spawn.radius;
            // The integer overload of Random.Range excludes its upper bound, so the value is 2, 3
            // or 4.
            this.amountOfSoldiersToDeploy = UnityEngine.Random.Range(2, 5);
        }

        /// <summary>
        /// "lz" is optional here and alternativeEvac stays null without it. In this constructor the
        /// minimum deadline is derived from the map size.
        /// </summary>
        public InfiltrateReconGroup(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            MissionType = TYPE_OF_MISSION;
            CheckCompletionRegulary = true;

            this.around = (Vector3)hash["ar"];
            this.radius = (float)hash["ra"];
            this.amountOfSoldiersToDeploy = (int)hash["am"];
            if(hash.ContainsKey("lz"))
                this.alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            this.minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }

        /// <summary>
        /// The radius compared here is the caller's parameter, which hides the field. The drop is
        /// allowed only for the player team, only while the quota is unmet after a fresh recount,
        /// and only when pos lies within that radius of the center on the horizontal plane.
        /// </summary>
        public bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, int team) {
            if(master.PlayerTeam != team)
                return false;

            RecalculateSoldiersDeployedAlready(master);

            if(this.SoldiersDeployedAlready >= this.amountOfSoldiersToDeploy)
                return false;

            return Vector2.Distance(this.around.GetXZ(), pos.GetXZ()) < radius;
        }

        /// <summary>
        /// Returns Vector3.zero to mean no location. It tries up to 3 random directions from the
        /// center and returns the first ground point that passes the checks.
        /// </summary>
        public Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, int team) {

            if(master.PlayerTeam != team)
                return Vector3.zero;

            if(this.SoldiersDeployedAlready >= this.amountOfSoldiersToDeploy)
                return Vector3.zero;


            Vector3 startAround = this.around;
            float r = this.radius;

            float tryConeAngle = 120f; // degrees
            float centerAngle = UnityEngine.Random.Range(0, 360f);
            float lookAtAngle = centerAngle;

            float x;

            for(int i = 0; i < 3; i++) {
                // Distance from the center for this try, between 2 and the mission's own radius
                // field.
                x = UnityEngine.Random.Range(2, r);
                // Starts the cast 201 units above a point in the chosen direction, so the downward
                // cast can reach the terrain from above.
                Vector3 randOffset = Quaternion.Euler(0f, lookAtAngle, 0f) * Vector3.forward * x + Vector3.up * 201f;

                RaycastHit hit;
                Vector3 vec = startAround + randOffset;

                // Sweeps a capsule of radius 6 downward for up to 400 units. The hit is accepted
                // only if its object is on layer 8 and its surface is tilted less than 45 degrees
                // from flat.
                if(Physics.CapsuleCast(vec, vec - Vector3.up * 1.0f, 6.0f, Vector3.down, out hit, 400f) && hit.collider.gameObject.layer == 8 && Vector3.Angle(hit.normal, Vector3.up) < 45f) {
                    RaycastHit floorHit;
                    // A second ray, offset 0.7 units to the side, samples the floor next to the
                    // hit. This rejects hit points that sit on top of something high above the
                    // surrounding ground.
                    if(Physics.Raycast(vec + 0.7f * Vector3.left, Vector3.down, out floorHit, 500f)) {
                        // should not be higher than 5 meter from other floor
                        if(Mathf.Abs(hit.point.y - floorHit.point.y) < 5) {
                            // Draws the surface normal for 120 seconds, for debugging only.
                            Debug.DrawLine(hit.point, hit.point + 20 * hit.normal, Color.red, 120f);
                            return hit.point;
                        }
                    }
                }

                // Turns the direction by between 12 and 240 degrees before the next try. For
                // example, a start at 30 degrees plus a turn of 100 degrees tries 130 degrees
                // next.
                lookAtAngle += UnityEngine.Random.Range(0.1f * tryConeAngle, 2 * tryConeAngle);
            }

            return Vector3.zero;
        }

        public bool IsEvacuationLocation(LandingZone lz) {
            return this.alternativeEvac == lz;
        }

        /// <summary>
        /// Always writes "lz", so alternativeEvac must be set here, even though the receiving
        /// constructor treats that key as optional.
        /// </summary>
        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            ExitGames.Client.Photon.Hashtable inHash = base.GetMissionHashtable("new");
            inHash.Add("am", this.amountOfSoldiersToDeploy);
            inHash.Add("ar", this.around);
            inHash.Add("ra", this.radius);
            inHash.Add("lz", this.alternativeEvac.name);
            return inHash;
        }

        /// <summary>
        /// Places signal smoke within 30 units of the center on the creating side;
        /// PrepareAfterNetwork does the same for receivers, and CleanUp removes smoke within the
        /// same 30 units.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            Vector3 ar = this.around;
            GameObject sso = HelicopterLoader.Ref.landingSignalSmoke;
            SignalSmokeEntity.EnsureSmokeIn(ar, 30f, sso);
        }
        public override void PrepareAfterNetwork(MissionMaster master) {
            Vector3 ar = this.around;
            GameObject sso = HelicopterLoader.Ref.landingSignalSmoke;
            SignalSmokeEntity.EnsureSmokeIn(ar, 30f, sso);
        }

        public override void CleanUp(MissionMaster master) {
            SignalSmokeEntity.RemoveSmokeAround(this.around, 30f);
        }

        public override void RegularConditionRefresh(MissionMaster master) {
            RecalculateSoldiersDeployedAlready(master);
        }

        /// <summary>
        /// Any player soldier inside the circle counts, not only soldiers dropped for this mission.
        /// </summary>
        protected void RecalculateSoldiersDeployedAlready(MissionMaster master) {
            this.SoldiersDeployedAlready = Battlefield.GetSoldiersInRange(master.PlayerTeam, around, radius).Count;
        }

        public override bool IsCompleted(MissionMaster master) {
            return SoldiersDeployedAlready >= amountOfSoldiersToDeploy;
        }

        /// <summary>
        /// Missions are equal when their centers match under Unity's Vector3 equality, which allows
        /// a tiny tolerance.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if(another is InfiltrateReconGroup) {
                InfiltrateReconGroup ses = (InfiltrateReconGroup)another;
                if(ses.around == this.around)
                    return true;
            }
            return false;
        }

        public override string GetTaskString() {
            // The remaining count is clamped at 0 when more soldiers than required stand inside
            // the circle.
            return string.Format(Localization.Get("Sandbox.Mission.InfiltrateReconGroup"), Mathf.Max(0, amountOfSoldiersToDeploy - this.SoldiersDeployedAlready), alternativeEvac.Alias);
        }

        public override List<Vector3> GetMapGridPositions() {
            return new List<Vector3>() { this.around };
        }

        public override bool ShouldShowGridText() {
            return true;
        }
    }

    /// <summary>
    /// Soldiers inside the circle must be carried out until each one counts as evacuated. The
    /// mission fails when any of them is reported crashed, and alternativeEvac is the landing zone
    /// used as the destination.
    /// </summary>
    public class MissionExfilUnderFireToLZ : SandboxMission, IMissionWithLandingZoneEvac {
        const MissionType TYPE_OF_MISSION = MissionType.EXFIL_UNDER_FIRE;

        /// <summary>
        /// The number of evacuees at preparation. It is kept separately because infantryToEvac
        /// shrinks as soldiers are evacuated.
        /// </summary>
        public int evacAmount;
        public List<int> infantryToEvac = new List<int>();

        public Vector3 around;
        public float radius;

        public LandingZone alternativeEvac;

        public MissionExfilUnderFireToLZ(UnitSpawn spawn, int team, LandingZone evacZone) {
            MissionType = TYPE_OF_MISSION;
            CheckCompletionRegulary = true;
            this.around = spawn.GetInfantryPosition(team);
            this.radius = spawn.radius;
            alternativeEvac = evacZone;
            // The minimum deadline is 360 seconds when the kill-bound diagonal exceeds 8000, and
            // 240 seconds otherwise.
            if(MapBound.Kill.Diagonal > 8000f) { minimumDeadline = 360f; } else { minimumDeadline = 240f; }
        }

        public MissionExfilUnderFireToLZ(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            MissionType = MissionType.EXFIL_UNDER_FIRE;
            CheckCompletionRegulary = true;
            this.evacAmount = (int)hash["ea"];
            this.around = (Vector3)hash["ar"];
            this.infantryToEvac = new List<int>((int[])hash["el"]);
            this.alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            if(MapBound.Kill.Diagonal > 8000f) { minimumDeadline = 360f; } else { minimumDeadline = 240f; }
        }

        public bool IsEvacuationLocation(LandingZone lz) {
            return this.alternativeEvac == lz;
        }

        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            ExitGames.Client.Photon.Hashtable inHash = base.GetMissionHashtable("new");
            inHash.Add("ea", evacAmount);
            inHash.Add("ar", around);
            inHash.Add("el", infantryToEvac.ToArray());
            inHash.Add("lz", alternativeEvac.name);
            return inHash;
        }

        /// <summary>
        /// Player soldiers already in the circle are used as evacuees when at least one of them is
        /// AIR_ASSAULT or RECON. Those soldiers are marked for evacuation; otherwise casualties are
        /// spawned instead. An enemy ambush is always spawned, and the smoke is always placed.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            bool spawnCasualties = true;
            if(Battlefield.CheckSoldiersInRange(master.PlayerTeam, around, radius, false)) {
                List<WarriorController> cds = Battlefield.GetSoldiersInRange(master.PlayerTeam, around, radius);
                // Keeps only AIR_ASSAULT and RECON soldiers by removing every other type.
                cds.RemoveAll((WarriorController warrior) => {
                    return warrior.type != SoldierType.AIR_ASSAULT && warrior.type != SoldierType.RECON;
                });
                if(cds.Count > 0) {
                    spawnCasualties = false;
                    cds.ForEach((sld) => sld.MarkForEvac());
                    this.infantryToEvac = cds.ConvertAll((sld) => sld.id);
                }
            }
            if(spawnCasualties) {
                List<WarriorController> casualties = master.SpawnCasualtiesAround(around, radius, master.PlayerTeam);
                this.infantryToEvac = casualties.ConvertAll((sld) => sld.id);
            }
            // Recorded after both branches, so it holds the starting size of whichever list was
            // chosen.
            this.evacAmount = this.infantryToEvac.Count;

            master.SpawnInfantryAmbushAround(around, radius, master.EnemyTeam);
            Debug.LogFormat("MissionExfilUnderFire prepared, infantryToEvac count = {0}", infantryToEvac.Count);

            SignalSmokeEntity.EnsureSmokeIn(around, 30f);
        }

        public override void PrepareAfterNetwork(MissionMaster master) {
            SignalSmokeEntity.EnsureSmokeIn(around, 30f);
        }

        /// <summary>
        /// Only the leading side releases surviving evacuees from evacuation, while smoke removal
        /// runs on every side.
        /// </summary>
        public override void CleanUp(MissionMaster master) {
            if(Battlefield.IsLeading()) {
                this.infantryToEvac.ForEach((int soldierId) => {
                    WarriorController warrior = Battlefield.GetWarrior(soldierId);
                    if(warrior != null && !warrior.IsDead()) {
                        warrior.EvacuationNotRequiredAnymore();
                    }
                });
            }
            SignalSmokeEntity.RemoveSmokeAround(this.around, 30f);
        }

        public override void RegularConditionRefresh(MissionMaster master) {
            // Removes every id that Battlefield reports as evacuated, so completion comes when the
            // list runs empty.
            infantryToEvac.RemoveAll(Battlefield.IsSoldierEvacuated);
        }

        public override bool IsCompleted(MissionMaster master) {
            return infantryToEvac.Count == 0;
        }

        /// <summary>
        /// A single crashed evacuee fails the whole mission; Exists stops at the first one found.
        /// </summary>
        public override bool IsFailedAlready(MissionMaster master) {
            bool crashedExist = infantryToEvac.Exists((soldierId) => {
                if(Battlefield.IsEvacueeCrashed(soldierId)) {
                    Debug.LogFormat("MissionExfilUnderFire IsFailedAlready check found crashed soldierId = {0}", soldierId);
                    return true;
                }
                return false;
            });

            if(crashedExist) {
                Debug.LogFormat("MissionExfilUnderFire IsFailedAlready is true, crashed evacuee exist, amount of inf to evac = {0}", infantryToEvac.Count);
            }

            return crashedExist;
        }

        /// <summary>
        /// Also matches the related MissionExfilUnderFire type at the same position, so the two
        /// kinds are not offered at one spot.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if(another is MissionExfilUnderFire && ((MissionExfilUnderFire)another).around == this.around)
                return true;
            if(another is MissionExfilUnderFireToLZ && ((MissionExfilUnderFireToLZ)another).around == this.around)
                return true;
            return false;
        }

        public override string GetTaskString() {
            // The format arguments are the remaining evacuees, how many of them are on board, and
            // the evacuation zone's alias.
            return string.Format(Localization.Get("Sandbox.Mission.MissionExfilUnderFireToLZ"), infantryToEvac.Count, infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count, alternativeEvac.Alias);
        }

        public override List<Vector3> GetMapGridPositions() {
            return new List<Vector3>() { this.around };
        }

        public override bool ShouldShowGridText() {
            return true;
        }
    }

    /// <summary>
    /// Enemy landers arrive after an 80 second delay; the mission completes when the location
    /// reports the naval landing destroyed.
    /// </summary>
    public class PreventNavalLanding : SandboxMission {
        const MissionType TYPE_OF_MISSION = MissionType.PREVENT_NAVAL_LANDING;

        public KillOrRescueOperation location;

        public PreventNavalLanding(KillOrRescueOperation koro) {
            MissionType = TYPE_OF_MISSION;
            CheckCompletionRegulary = true;
            this.location = koro;

            // A coastal route is picked at random each time a mission is constructed, and the
            // deadline is estimated from its length.
            string coastRoute = ListExtensions.Random(this.location.LanderRouteNames);
            float routeLength = PathMap.GetPathLength(coastRoute);
            float floatingLifeTime = 120f;

            // Time to finish is route length / 20 plus 120 seconds afloat. For example, a route of
            // 2000 gives 100 + 120 = 220 seconds, and adding the 80 second delay gives a minimum
            // deadline of 300.
            float timeToFinishOperation = routeLength / 20f + floatingLifeTime;

            this.delayedStartTime = Time.time + 80f; // startup delay in seconds (80f)
            this.minimumDeadline = timeToFinishOperation + 80f; // startup delay in seconds (80f)
        }

        public PreventNavalLanding(ExitGames.Client.Photon.Hashtable hash, MissionMaster master) {
            MissionType = TYPE_OF_MISSION;
            CheckCompletionRegulary = true;

            Vector3 location = (Vector3)hash["lo"];
            // The location is looked up by its position, which PrepareForNetwork writes under
            // "lo".
            this.location = master.GetPreventNavalLanding(location);

            string coastRoute = ListExtensions.Random(this.location.LanderRouteNames);
            float routeLength = PathMap.GetPathLength(coastRoute);
            float floatingLifeTime = 120f;

            float timeToFinishOperation = routeLength / 20f + floatingLifeTime;

            this.delayedStartTime = Time.time + 80f; // startup delay in seconds (80f)
            this.minimumDeadline = timeToFinishOperation + 80f; // startup delay in seconds (80f)

            // When the sender had already performed the delayed start, the saved data is applied,
            // and delayedStartTime is moved 2 seconds into the past so that the start counts as
            // already due.
            if(this.HasDelayedStart() && hash.ContainsKey("delay")) {
                this.DelayedStartPerformedOverNetwork(hash);

                this.delayedStartTime = Time.time - 2;
            }
        }

        /// <summary>
        /// Never sets a deadline shorter than minimumDeadline from now. With a minimum of 300, a
        /// request of 200 gives 300 and a request of 400 gives 400; with a minimum of 0, the
        /// request is used unless it is negative.
        /// </summary>
        public override void SetDeadline(float inSeconds) {
            if(this.minimumDeadline != 0 && inSeconds < this.minimumDeadline) {
                deadline = Time.time + this.minimumDeadline;
            } else {
                deadline = Time.time + Mathf.Max(this.minimumDeadline, inSeconds);
            }
        }

        /// <summary>
        /// Fills the overwatch and enemy infantry at once; landing support is only spawned for a
        /// COINMissionMaster.
        /// </summary>
        public override void Prepare(MissionMaster master) {
            this.location.EnsureOverwatchFilling(master);
            this.location.EnsureEnemyInfantryFilling(master);
            if(master is COINMissionMaster) {
                this.location.EnsureLandingSupportSpawning((COINMissionMaster)master, master.EnemyTeam);
            }
        }

        /// <summary>
        /// Besides building the hash, this also moves the local delayedStartTime into the past once
        /// the start is done, so calling it has a side effect.
        /// </summary>
        public override ExitGames.Client.Photon.Hashtable PrepareForNetwork() {
            ExitGames.Client.Photon.Hashtable inHash = base.GetMissionHashtable("new");
            inHash.Add("lo", this.location.transform.position);
            if(this.HasDelayedStart() && DelayedStartPerformed) {
                inHash.Add("delay", true);
                // Adds nothing for this mission, because DelayedStartSaveData is empty here.
                this.DelayedStartSaveData(inHash);

                this.delayedStartTime = Time.time - 2;
            }
            return inHash;
        }

        public override void CleanUp(MissionMaster master) {
            this.location.GradualPreventLandingCleanup(master);
        }

        public override bool HasDelayedStart() {
            return true;
        }

        /// <summary>
        /// Landers and their support are spawned only for a COINMissionMaster, but the flag is set
        /// on every path, so IsCompleted starts checking the landing either way.
        /// </summary>
        public override void PerformDelayedStart(MissionMaster master) {
            if(master is COINMissionMaster) {
                this.location.EnsureLandersSpawning((COINMissionMaster)master, master.EnemyTeam);
                this.location.EnsureLandingSupportSpawning((COINMissionMaster)master, master.EnemyTeam);
            }
            DelayedStartPerformed = true;
        }

        public override void DelayedStartSaveData(ExitGames.Client.Photon.Hashtable data) {
        }

        public override void DelayedStartReceiveData(ExitGames.Client.Photon.Hashtable data) {
        }

        /// <summary>
        /// Cannot complete before the landers have been started.
        /// </summary>
        public override bool IsCompleted(MissionMaster master) {
            if(!DelayedStartPerformed)
                return false;
            return this.location.IsNavalLandingDestroyed();
        }

        /// <summary>
        /// Equal to either a prevent or a support naval landing at the same operation, so the two
        /// are never both active at one location.
        /// </summary>
        public override bool IsEqual(SandboxMission another) {
            if(another is PreventNavalLanding) {
                KillOrRescueOperation loc = ((PreventNavalLanding)another).location;
                if(loc == this.location)
                    return true;
            }
            if(another is SupportNavalLanding) {
                KillOrRescueOperation loc = ((SupportNavalLanding)another).location;
                if(loc == this.location)
                    return true;
            }
            return false;
        }

        public override string GetTaskString() {
            return string.Format(Localization.Get("Sandbox.Mission.PreventNavalLanding"));
        }

        /// <summary>
        /// A null waypoint list is logged and replaced by an empty list, so callers never receive
        /// null.
        /// </summary>
        public override List<Vector3> GetMapGridPositions() {
            List<Vector3> fw = this.location.GetLanderFinalWaypoints();
            if(fw == null) {
                Debug.LogErrorFormat("PreventNavalLanding.GetMapGridPositions: lander final waypoints is empty for {0}", location.name);
                return new List<Vector3>();
            }
            return fw;
        }

        public override bool ShouldShowGridText() {
            return true;
        }

        public override string ToString() {
            return "PreventNavalLanding at " + this.location.name;
        }
    }

    public partial class SupportNavalLanding : SandboxMission {
        /// <summary>
        /// Compared by reference in PreventNavalLanding.IsEqual to block a prevent mission at the
        /// same operation.
        /// </summary>
        public KillOrRescueOperation location;
    }
}
