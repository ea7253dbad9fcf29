/*
 * Runs a temporary landing zone reinforcement, in which the player team must bring the operation's
 * rescue zone up to a required strength while a chosen subset of the soldiers already there is
 * evacuated. Prepare fills enemies, sets amountOfSoldiersRequired, trims the rescue infantry to
 * the evacuation requirement, marks those soldiers for evac and puts smoke on the rescue zones,
 * and the Hashtable constructor rebuilds the same state on receivers.
 * CalculateAmountOfInfantryToReplace runs after Prepare, after network setup and on every refresh,
 * and the AmountOfInfantryToBring it sets drives both GetDropoffLocationFor and the task text. The
 * mission completes when the zone count reaches the requirement and no evacuees remain, and it
 * never fails.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using System;
using CombatHelicopters.HUD;
using CombatHelicopters.Enums;
using CombatHelicopters.Common;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionReinforceTemporaryLZ : SandboxMission, IMissionWithLandingZoneEvac, IMissionWithSoldierDrop
    {
        /// <summary>
        /// Returns a ground point for dropping soldiers near pos, or Vector3.zero if there is none:
        /// for another team, when no more soldiers are needed, or when no rescue zone position lies
        /// within radius of pos on the XZ plane.
        /// </summary>
        public Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team)
        {
            if (master.PlayerTeam != team)
            {
                return Vector3.zero;
            }

            if (AmountOfInfantryToBring <= 0)
            {
                return Vector3.zero;
            }

            List<Vector3> arroundLZZone = location.GetRescueZonePositions().FindAll(spawnLocation => Vector2.Distance(spawnLocation.GetXZ(), pos.GetXZ()) < radius);
            if (arroundLZZone.Count == 0)
            {
                return Vector3.zero;
            }

            // One zone position within the radius is picked at random, and that position's own
            // rescue zone radius limits how far from it the drop may land.
            Vector3 hitPosition = arroundLZZone.Random();
            float range = location.GetRescueZoneRadius(hitPosition);
            float edgeAngle = 120f;
            float sourceRaycastAngle = UnityEngine.Random.Range(0f, 360f);

            // There are up to three tries, each along a new heading from the chosen zone position
            // and at a random distance of at least 2 units.
            for(int i = 0; i < 3; ++i)
            {
                float rngDistance = UnityEngine.Random.Range(2f, range);
                // The probe starts 201 units above the offset point, so the downward casts below
                // come from high above the terrain.
                Vector3 rngDrop = Quaternion.Euler(0f, sourceRaycastAngle, 0f) * Vector3.forward * rngDistance + Vector3.up * 201f;

                RaycastHit hit;
                Vector3 capsuleStart = hitPosition + rngDrop;
                Vector3 capsuleEnd = capsuleStart - Vector3.up * 1f;
                float capsuleRadius = 6f; //helicopter

                // A capsule of radius 6 cast straight down for up to 400 units must hit the Ground
                // layer on a slope under 45 degrees.
                if (Physics.CapsuleCast(capsuleStart, capsuleEnd, capsuleRadius, Vector3.down, out hit, 400) && hit.collider.gameObject.layer == UnityConstants.Layers.Ground
                    && Vector3.Angle(hit.normal, Vector3.up) < 45f)
                {
                    //a bit inaccurate if we reach deep cave due to small raycast length, but accepted without complications
                    RaycastHit checkSpace;
                    // A second ray, started 0.7 units to the left, must hit within 5 units of
                    // height of the capsule hit, which rejects spots where the ground height
                    // jumps.
                    if (Physics.Raycast(capsuleStart + Vector3.left * 0.7f, Vector3.down, out checkSpace, 500f)
                        && Mathf.Abs(hit.point.y - checkSpace.point.y) < 5f)
                    {
                        // Draws the accepted normal in red for 120 seconds in the scene view and
                        // does not change the result.
                        Debug.DrawLine(hit.point, hit.point + hit.normal * 20f, Color.red, 120f);
                        return hit.point;
                    }
                }

                // The next heading turns by a random 12 to 240 degrees, which is 0.1 to 2 times
                // the edgeAngle of 120.
                sourceRaycastAngle += UnityEngine.Random.Range(0.1f * edgeAngle, 2f * edgeAngle);
            }
            // All three tries failed, so this returns the same Vector3.zero no-result value as the
            // early returns.
            return Vector3.zero;
        }

        public MissionReinforceTemporaryLZ(KillOrRescueOperation spawn, LandingZone alternativeEvacZone)
        {
            MissionType = SandboxMissionType.REINFORCE_TEMPORARY_LZ;
            CheckCompletionRegulary = true;
            alternativeEvac = alternativeEvacZone;
            location = spawn;
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable table = GetMissionHashtable();
            // The required strength is sent as "am" because the receiving constructor reads it
            // back instead of recomputing it.
            table.Add("am", amountOfSoldiersRequired);
            table.Add("lo", location.transform.position);
            table.Add("el", infantryToEvac.ToArray());
            if (alternativeEvac != null)
            {
                table.Add("lz", alternativeEvac.name);
            }
            return table;
        }

        public override void Prepare(MissionMaster master)
        {
            location.EnsureOverwatchFilling(master);
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureVehicleFilling(master, master.GetVehicleComposition());

            List<WarriorController> rescuedInfantry = location.GetRescueInfantryList(master);
            // The required strength is taken before trimming: 3 rescue soldiers with a deploy
            // requirement of 5 give 5, and 6 soldiers with a requirement of 4 give 6.
            amountOfSoldiersRequired = Mathf.Max(rescuedInfantry.Count, location.GetDeployInfantryRequirement());

            int evacuationRequirement = location.GetEvacuateInfantryRequirement();

            // Random soldiers are removed until the list fits the evacuation requirement, so 6
            // soldiers with a requirement of 2 leave 2 to evacuate and the rest stay out of
            // infantryToEvac.
            while (evacuationRequirement < rescuedInfantry.Count)
            {
                rescuedInfantry.Remove(rescuedInfantry.Random());
            }

            infantryToEvac = rescuedInfantry.ConvertAll(warrior => warrior.id);
            Battlefield.MultipleSoldiersRequireEvac(infantryToEvac);

            location.GetRescueZonePositions().ForEach(pos => SignalSmokeEntity.EnsureSmokeIn(pos, 30f));

            CalculateAmountOfInfantryToReplace(master);
        }

        public MissionReinforceTemporaryLZ(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxMissionType.REINFORCE_TEMPORARY_LZ;
            CheckCompletionRegulary = true;

            Vector3 location = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(location);

            amountOfSoldiersRequired = (int)hash["am"];
            infantryToEvac = new List<int>((int[])hash["el"]);

            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            }

            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }

        public override void PrepareAfterNetwork(MissionMaster master)
        {
            location.GetRescueZonePositions().ForEach(pos => SignalSmokeEntity.EnsureSmokeIn(pos, 30f));

            // AmountOfInfantryToBring is not sent, so each receiver derives it here from the
            // synced state.
            CalculateAmountOfInfantryToReplace(master);
        }

        public override void CleanUp(MissionMaster master)
        {
            // Only the leading side clears the evac requirement, and only for soldiers still
            // listed.
            if (Battlefield.IsLeading() && infantryToEvac.Count > 0)
            {
                Battlefield.MultipleSoldiersDoNotRequireEvacAnymore(infantryToEvac);
            }

            // Only enemies are cleared gradually here, while the evacuation mission does a full
            // cleaning.
            location.GradualEnemyCleaning(master);
            location.GetRescueZonePositions().ForEach(pos => SignalSmokeEntity.RemoveSmokeAround(pos, 30f));
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            infantryToEvac.RemoveAll(soldierId => Battlefield.IsSoldierEvacuated(soldierId));
            CalculateAmountOfInfantryToReplace(master);
        }

        public override bool IsCompleted(MissionMaster master)
        {
            // Both conditions must hold: enough soldiers counted in the rescue zone, and every
            // listed evacuee evacuated.
            return location.GetRescueZoneCount(master) >= amountOfSoldiersRequired && infantryToEvac.Count == 0;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            return false;
        }

        /// <summary>
        /// Any of the three temporary LZ mission kinds on the same location counts as equal, so two
        /// of them cannot share a location. Any other kind leaves otherLocation null and is equal only
        /// when location is also null.
        /// </summary>
        public override bool IsEqual(SandboxMission another)
        {
            KillOrRescueOperation otherLocation = null;
            if (another is MissionEstablishTemporaryLZ)
            {
                otherLocation = ((MissionEstablishTemporaryLZ)another).location;
            }
            if (another is MissionReinforceTemporaryLZ)
            {
                otherLocation = ((MissionReinforceTemporaryLZ)another).location;
            }
            if (another is MissionEvacuateTemporaryLZ)
            {
                otherLocation = ((MissionEvacuateTemporaryLZ)another).location;
            }

            return otherLocation == location;
        }

        private void CalculateAmountOfInfantryToReplace(MissionMaster master)
        {
            int toEvac = infantryToEvac.Count;
            int onBoard = infantryToEvac.FindAll(sld => Battlefield.IsSoldierOnBoard(sld)).Count;
            int insideOfLZ = toEvac - onBoard;
            // Evacuees still on the ground are subtracted from the zone count because they are
            // leaving: with 5 required, 6 counted and 2 evacuees not on board, 5 - (6 - 2) = 1
            // more to bring, and any surplus clamps to 0.
            AmountOfInfantryToBring = Mathf.Max(0, amountOfSoldiersRequired - (location.GetRescueZoneCount(master) - insideOfLZ));
        }

        public override string GetTaskString()
        {
            int toEvac = infantryToEvac.Count;
            int onBoard = infantryToEvac.FindAll(sld => Battlefield.IsSoldierOnBoard(sld)).Count;
            int insideOfLZ = toEvac - onBoard;

            // Without an alternative zone, a separate template that has no zone alias is used.
            if(alternativeEvac == null)
            {
                return string.Format(Localization.Get("Sandbox.Mission.ReinforceTemporaryLZNoAlternativeEvac"), AmountOfInfantryToBring, insideOfLZ, onBoard);
            }

            return string.Format(Localization.Get("Sandbox.Mission.ReinforceTemporaryLZ"), AmountOfInfantryToBring, insideOfLZ, onBoard, alternativeEvac.Alias);
        }

        public override List<Vector3> GetMapGridPositions()
        {
            List<Vector3> result = new List<Vector3>();
            result.Add(location.RescueZoneCenter);
            return result;
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }
}
