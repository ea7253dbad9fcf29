/*
 * Defines a mission at a KillOrRescueOperation where the player must bring enough soldiers into
 * the rescue zones while a chosen set of soldiers there is evacuated. Prepare fills the
 * opposition, sets the required count, picks the soldiers to evacuate, registers them with
 * Battlefield and marks the zones with smoke. RegularConditionRefresh prunes evacuated soldiers
 * and recomputes AmountOfInfantryToBring. The drop-off methods and the task text both read that
 * value.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionReinforceTemporaryLZ : SandboxMission, IMissionWithLandingZoneEvac, IMissionWithSoldierDrop
    {
        public KillOrRescueOperation location;
        public List<int> infantryToEvac;
        public int amountOfSoldiersRequired;
        public LandingZone alternativeEvac;
        /// <summary>
        /// Soldiers the player still has to bring; it is never below 0. Only
        /// CalculateAmountOfInfantryToReplace sets it.
        /// </summary>
        private int AmountOfInfantryToBring;

        public MissionReinforceTemporaryLZ(KillOrRescueOperation spawn, LandingZone al)
        {
            MissionType = Type.MissionReinforceTemporaryLZ;
            CheckCompletionRegulary = true;
            alternativeEvac = al;
            location = spawn;
        }

        public MissionReinforceTemporaryLZ(Hashtable hash, MissionMaster master)
        {
            MissionType = Type.MissionReinforceTemporaryLZ;
            CheckCompletionRegulary = true;
            Vector3 position = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(position);
            amountOfSoldiersRequired = (int) hash["am"];
            infantryToEvac = new List<int>((int[]) hash["el"]);

            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string) hash["lz"]);
            }

            minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize();
        }

        public bool IsEvacuationLocation(LandingZone lz)
        {
            return lz == alternativeEvac;
        }

        public bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, int team)
        {
            if (master.PlayerTeam != team)
                return false;

            // Recomputes before testing, so boardings and arrivals since the last refresh are
            // counted.
            CalculateAmountOfInfantryToReplace(master);

            if (AmountOfInfantryToBring <= 0)
                return false;
            
            return location.GetRescueZonePositions().Exists((spawnLocation) => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);
        }

        public Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, int team)
        {
            if (master.PlayerTeam != team)
                return Vector3.zero;

            // Reads the value from the last calculation; Vector3.zero means no landing point was
            // found.
            if (AmountOfInfantryToBring <= 0)
                return Vector3.zero;

            List<Vector3> spawnLocations = location.GetRescueZonePositions().FindAll((spawnLocation) => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);

            if (spawnLocations.Count == 0)
                return Vector3.zero;
            
            Vector3 spawnCenter = spawnLocations.Random();
            float searchRadius = location.GetRescueZoneRadius(spawnCenter);
            float searchArc = 120f;
            float yaw = UnityEngine.Random.Range(0f, 360f);
            float yawChange = yaw;

            // Makes three tries at random points between 2 units and the zone radius from a
            // randomly chosen in-range zone. Between tries the direction turns by 12 to 240
            // degrees.
            for (int i = 0; i < 3; i++)
            {
                float distance = UnityEngine.Random.Range(2f, searchRadius);
                Vector3 offset = Quaternion.Euler(0f, yawChange, 0f) * Vector3.forward * distance + Vector3.up * 201f;
                RaycastHit hit, secondHit;
                Vector3 pointAbove = spawnCenter + offset;
                Vector3 pointBelow = pointAbove - Vector3.up * 1f;

                if (Physics.CapsuleCast(pointAbove, pointBelow, 6f, Vector3.down, out hit, 400f))
                {
                    // Accepts only a layer 8 collider tilted under 45 degrees. A second ray, 0.7
                    // units to the side, must also hit within 5 units of the same height.
                    if (hit.collider.gameObject.layer == 8 && Vector3.Angle(hit.normal, Vector3.up) < 45f)
                    {
                        // Check side hit
                        bool isGround = Physics.Raycast(pointAbove + Vector3.left * 0.7f, Vector3.down, out secondHit, 500f);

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

        public override Hashtable PrepareForNetwork()
        {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("am", amountOfSoldiersRequired);
            hash.Add("lo", location.transform.position);
            hash.Add("el", infantryToEvac.ToArray());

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
            List<WarriorController> infantry = location.GetRescueInfantryList(master);
            // The requirement is at least the number of soldiers now in the zones: with 6 present
            // and a deploy requirement of 4, it becomes 6.
            amountOfSoldiersRequired = Mathf.Max(infantry.Count, location.GetDeployInfantryRequirement());
            int evacReq = location.GetEvacuateInfantryRequirement();

            // Drops soldiers at random until the list fits the evacuation requirement. With 6
            // present and a requirement of 3, three chosen soldiers remain; if the count already
            // fits, nothing is removed.
            while (evacReq < infantry.Count)
            {
                infantry.Remove(infantry.Random());
            }

            infantryToEvac = infantry.ConvertAll((warrior) => warrior.id);

            // Registers the soldiers only after trimming, so only the chosen ones are marked as
            // needing evacuation.
            Battlefield.MultipleSoldiersRequireEvac(infantryToEvac);

            location.GetRescueZonePositions().ForEach((loc) =>
            {
                SignalSmokeEntity.EnsureSmokeIn(loc, 30f);
            });
            
            CalculateAmountOfInfantryToReplace(master);
        }

        /// <summary>
        /// Restores only the smoke and the derived count; the list and the requirement arrived
        /// through the hashtable.
        /// </summary>
        public override void PrepareAfterNetwork(MissionMaster master)
        {
            location.GetRescueZonePositions().ForEach((loc) =>
            {
                SignalSmokeEntity.EnsureSmokeIn(loc, 30f);
            });

            CalculateAmountOfInfantryToReplace(master);
        }

        public override void CleanUp(MissionMaster master)
        {
            // Runs only when Battlefield.IsLeading() is true and listed soldiers remain.
            if (Battlefield.IsLeading() && infantryToEvac.Count > 0)
            {
                Battlefield.MultipleSoldiersDoNotRequireEvacAnymore(infantryToEvac);
            }

            location.GradualEnemyCleaning(master);

            location.GetRescueZonePositions().ForEach((loc) =>
            {
                SignalSmokeEntity.RemoveSmokeAround(loc, 30f);
            });
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            // Removes evacuated soldiers first, so the calculation below and IsCompleted count
            // only those still waiting.
            infantryToEvac.RemoveAll(Battlefield.IsSoldierEvacuated);
            CalculateAmountOfInfantryToReplace(master);
        }

        public override bool IsCompleted(MissionMaster master)
        {
            // Both parts must hold: with a requirement of 6, six soldiers in the zones are not
            // enough while any listed soldier is still waiting.
            return location.GetRescueZoneCount(master) >= amountOfSoldiersRequired && infantryToEvac.Count == 0;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            return false;
        }

        public override bool IsEqual(SandboxMission another)
        {
            // Counts any of the three temporary LZ missions at the same location as equal; the
            // local shadows the field.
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

        private void CalculateAmountOfInfantryToReplace(MissionMaster master)
        {
            int TotalInf = infantryToEvac.Count;
            int InfOnBoard = infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count;
            int InfToReplace = TotalInf - InfOnBoard;
            // Listed soldiers still on the ground are subtracted from the zone count because they
            // will leave. Required 6, 6 in the zones and 3 listed soldiers with none aboard give 6
            // - (6 - 3) = 3 to bring. With one aboard and 5 in the zones, the result is 6 - (5 -
            // 2) = 3.
            AmountOfInfantryToBring = Mathf.Max(0, amountOfSoldiersRequired - (location.GetRescueZoneCount(master) - InfToReplace));
        }

        public override string GetTaskString()
        {
            int TotalInf = infantryToEvac.Count;
            // Recomputes the same split as CalculateAmountOfInfantryToReplace, but the amount to
            // bring shown is the value stored by the last calculation.
            int InfOnBoard = infantryToEvac.FindAll(Battlefield.IsSoldierOnBoard).Count;
            int InfToReplace = TotalInf - InfOnBoard;

            return alternativeEvac == null ? string.Format(Localization.Get("Sandbox.Mission.ReinforceTemporaryLZNoAlternativeEvac"), AmountOfInfantryToBring, InfToReplace, InfOnBoard) : string.Format(Localization.Get("Sandbox.Mission.ReinforceTemporaryLZ"), AmountOfInfantryToBring, InfToReplace, InfOnBoard, alternativeEvac.Alias);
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
