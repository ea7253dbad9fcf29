/*
 * Defines a mission where the player must land a set number of soldiers in the rescue zones of a
 * KillOrRescueOperation, with an optional alternative evacuation zone. Prepare fills the location
 * with enemies, reads the deploy requirement and marks each rescue zone with signal smoke. The
 * requirement, position and optional zone travel as am, lo and lz. As an IMissionWithSoldierDrop,
 * the mission decides whether a drop is possible and picks a landing point. Both decisions use
 * SoldierToDeployLeft.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionEstablishTemporaryLZ : SandboxMission, IMissionWithSoldierDrop, IMissionWithLandingZoneEvac
    {
        public KillOrRescueOperation location;
        public int amountOfSoldiersToDeploy;
        public LandingZone alternativeEvac;
        /// <summary>
        /// Soldiers still needed: the requirement minus the count already in the rescue zones. It
        /// goes negative when more soldiers are present than required.
        /// </summary>
        private int SoldierToDeployLeft;

        public MissionEstablishTemporaryLZ(KillOrRescueOperation spawn, LandingZone alz)
        {
            MissionType = Type.MissionEstablishTemporaryLZ;
            CheckCompletionRegulary = true;
            alternativeEvac = alz;
            location = spawn;
        }

        public MissionEstablishTemporaryLZ(Hashtable hash, MissionMaster master)
        {
            MissionType = Type.MissionEstablishTemporaryLZ;
            CheckCompletionRegulary = true;
            Vector3 position = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(position);
            amountOfSoldiersToDeploy = (int)hash["am"];

            // PrepareForNetwork writes lz only when an alternative zone exists, so a missing key
            // leaves alternativeEvac null.
            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            }

            minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize();
        }

        public bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, int team)
        {
            if (master.PlayerTeam != team)
                return false;

            // Refreshes the remaining count before testing it, so arrivals since the last periodic
            // refresh are taken into account.
            RecalculateSoldiersToDeploy(master);

            if (SoldierToDeployLeft <= 0)
                return false;
            
            return location.GetRescueZonePositions().Exists((spawnLocation) => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);
        }

        public Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, int team)
        {
            if (master.PlayerTeam != team)
                return Vector3.zero;

            // Reads the remaining count as last computed by IsDropoffPossibleFor or
            // RegularConditionRefresh; this method does not recompute it. The method returns
            // Vector3.zero whenever it finds no landing point.
            if (SoldierToDeployLeft <= 0)
                return Vector3.zero;

            List<Vector3> spawnLocations = location.GetRescueZonePositions().FindAll((spawnLocation) => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);

            if (spawnLocations.Count == 0)
                return Vector3.zero;

            // Picks one in-range zone at random. The sampled points lie between 2 units and that
            // zone's radius from its center.
            Vector3 spawnCenter = spawnLocations.Random();
            float searchRadius = location.GetRescueZoneRadius(spawnCenter);
            float searchArc = 120f;
            float yaw = UnityEngine.Random.Range(0f, 360f);
            float yawChange = yaw;

            // Makes up to three tries. Between tries the direction turns by a random 12 to 240
            // degrees, which is 0.1 and 2 times the 120 degree arc.
            for (int i = 0; i < 3; i++)
            {
                float distance = UnityEngine.Random.Range(2f, searchRadius);
                // The probe starts 201 units above the zone center's height, and the 400-unit
                // capsule sweep reaches about 200 units below it.
                Vector3 offset = Quaternion.Euler(0f, yawChange, 0f) * Vector3.forward * distance + Vector3.up * 201f;
                RaycastHit hit, secondHit;
                Vector3 pointAbove = spawnCenter + offset;
                Vector3 pointBelow = pointAbove - Vector3.up * 1f;

                if (Physics.CapsuleCast(pointAbove, pointBelow, 6f, Vector3.down, out hit, 400f))
                {
                    // A hit is accepted only on a collider in layer 8 whose surface tilts less
                    // than 45 degrees from horizontal.
                    if (hit.collider.gameObject.layer == 8 && Vector3.Angle(hit.normal, Vector3.up) < 45f)
                    {
                        // Check side hit
                        bool isGround = Physics.Raycast(pointAbove + Vector3.left * 0.7f, Vector3.down, out secondHit, 500f);

                        // A second ray, 0.7 units to the side, must hit within 5 units of the same
                        // height. This rejects points where the ground drops away next to the hit.
                        if (isGround && Mathf.Abs(hit.point.y - secondHit.point.y) < 5f)
                        {
                            Debug.DrawLine(hit.point, hit.point + 20f * hit.normal, Color.red, 120f);
                            return hit.point;
                        }
                    }
                }

                yawChange += UnityEngine.Random.Range(0.1f * searchArc, 2f * searchArc);
            }

            return Vector3.zero;
        }

        public bool IsEvacuationLocation(LandingZone lz)
        {
            return lz == alternativeEvac;
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("am", amountOfSoldiersToDeploy);
            hash.Add("lo", location.transform.position);

            if (alternativeEvac != null)
            {
                hash.Add("lz", alternativeEvac.name);
            }

            return hash;
        }

        public override void Prepare(MissionMaster master)
        {
            location.EnsureOverwatchFilling(master);
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureVehicleFilling(master, master.GetVehicleComposition(false));
            amountOfSoldiersToDeploy = location.GetDeployInfantryRequirement();

            location.GetRescueZonePositions().ForEach((loc) =>
            {
                SignalSmokeEntity.EnsureSmokeIn(loc, 30f, HelicopterLoader.Ref.landingSignalSmoke);
            });
        }

        /// <summary>
        /// Only restores the smoke markers; the spawning and the requirement are not redone here.
        /// </summary>
        public override void PrepareAfterNetwork(MissionMaster master)
        {
            location.GetRescueZonePositions().ForEach((loc) =>
            {
                SignalSmokeEntity.EnsureSmokeIn(loc, 30f, HelicopterLoader.Ref.landingSignalSmoke);
            });
        }

        /// <summary>
        /// Clears enemies gradually and removes the smoke within 30 units of each rescue position.
        /// </summary>
        public override void CleanUp(MissionMaster master)
        {
            location.GradualEnemyCleaning(master);

            location.GetRescueZonePositions().ForEach((loc) =>
            {
                SignalSmokeEntity.RemoveSmokeAround(loc, 30f);
            });
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            RecalculateSoldiersToDeploy(master);
        }

        protected void RecalculateSoldiersToDeploy(MissionMaster master)
        {
            SoldierToDeployLeft = amountOfSoldiersToDeploy - location.GetRescueZoneCount(master);
        }

        public override bool IsCompleted(MissionMaster master)
        {
            return location.GetRescueZoneCount(master) >= amountOfSoldiersToDeploy;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            return false;
        }

        public override bool IsEqual(SandboxMission another)
        {
            // Counts any of the three temporary LZ mission types at the same location as equal.
            // The local shadows the field, hence the use of this.location below.
            KillOrRescueOperation location = null;

            if (another is MissionEstablishTemporaryLZ) {
                location = ((MissionEstablishTemporaryLZ)another).location;
            }

            if (another is MissionReinforceTemporaryLZ) {
                location = ((MissionReinforceTemporaryLZ)another).location;
            }

            if (another is MissionEvacuateTemporaryLZ) {
                location = ((MissionEvacuateTemporaryLZ)another).location;
            }

            return location == this.location;
        }

        public override string GetTaskString()
        {
            // The remaining count is clamped at 0 for display: a requirement of 5 with 7 soldiers
            // present gives -2, which is shown as 0.
            return alternativeEvac == null ? string.Format(Localization.Get("Sandbox.Mission.EstablishTemporaryLZNoAlternativeEvac"), Mathf.Max(0, SoldierToDeployLeft)) : string.Format(Localization.Get("Sandbox.Mission.EstablishTemporaryLZ"), Mathf.Max(0, SoldierToDeployLeft), alternativeEvac.Alias);
        }

        public override List<Vector3> GetMapGridPositions()
        {
            return new List<Vector3>() { location.RescueZoneCenter };
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }
}
