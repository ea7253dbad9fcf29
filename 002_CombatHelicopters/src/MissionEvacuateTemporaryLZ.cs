/*
 * Tracks one evacuation from a temporary landing zone. Prepare fills the KillOrRescueOperation
 * with enemies, stores the ids of its rescue infantry as infantryToEvac, marks those soldiers as
 * needing evac and puts smoke on each rescue zone position. PrepareForNetwork sends this state,
 * the Hashtable constructor rebuilds it on a receiver, and the receiver then only adds the smoke
 * in PrepareAfterNetwork. Each regular refresh drops ids that Battlefield reports as evacuated;
 * the mission completes once the list is empty and it never fails. infantryToEvac is null until
 * Prepare or the Hashtable constructor fills it, so one of them must run before any other call.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using CombatHelicopters.HUD;
using CombatHelicopters.Enums;
using CombatHelicopters.Common;

public abstract partial class MissionMaster : MonoBehaviour
{
    public class MissionEvacuateTemporaryLZ : SandboxMission, IMissionWithLandingZoneEvac
    {
        public KillOrRescueOperation location = default;
        public List<int> infantryToEvac = default;
        public LandingZone alternativeEvac = default;

        /// <summary>
        /// Only the alternative landing zone matches, and when alternativeEvac is null only a null
        /// lz matches.
        /// </summary>
        public bool IsEvacuationLocation(LandingZone lz)
        {
            return lz == alternativeEvac;
        }

        public MissionEvacuateTemporaryLZ(KillOrRescueOperation spawn, LandingZone alternativeEvacZone)
        {
            MissionType = SandboxMissionType.EVACUATE_TEMPORARY_LZ;
            CheckCompletionRegulary = true;
            alternativeEvac = alternativeEvacZone;
            location = spawn;
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable table = GetMissionHashtable();
            // The operation is sent as its position, and the receiving constructor finds it again
            // through master.GetKillOrRescueOperation, so that position must identify the
            // operation.
            table.Add("lo", location.transform.position);
            table.Add("el", infantryToEvac.ToArray());
            // When there is no alternative zone the "lz" key is left out, so receivers keep
            // alternativeEvac null and the task text offers only the base.
            if (alternativeEvac != null)
            {
                table.Add("lz", alternativeEvac.name);
            }
            return table;
        }

        public MissionEvacuateTemporaryLZ(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxMissionType.EVACUATE_TEMPORARY_LZ;
            CheckCompletionRegulary = true;

            Vector3 location = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(location);

            infantryToEvac = new List<int>((int[])hash["el"]);

            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            }

            // On the receiving side, minimumDeadline is derived from the map size.
            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }

        public override void Prepare(MissionMaster master)
        {
            location.EnsureOverwatchFilling(master);
            location.EnsureEnemyInfantryFilling(master);
            location.EnsureVehicleFilling(master, master.GetVehicleComposition());

            // Only the ids are kept, because Battlefield is queried by id for evacuation and
            // boarding state.
            infantryToEvac = location.GetRescueInfantryList(master).ConvertAll(warrior => warrior.id);
            Battlefield.MultipleSoldiersRequireEvac(infantryToEvac);

            location.GetRescueZonePositions().ForEach(pos => SignalSmokeEntity.EnsureSmokeIn(pos, 30f));
        }

        public override void PrepareAfterNetwork(MissionMaster master)
        {
            location.GetRescueZonePositions().ForEach(pos => SignalSmokeEntity.EnsureSmokeIn(pos, 30f));
        }

        public override void CleanUp(MissionMaster master)
        {
            // Only the leading side clears the evac requirement, and only for soldiers still
            // listed, because RegularConditionRefresh has already removed the evacuated ones.
            if (Battlefield.IsLeading() && infantryToEvac.Count > 0)
            {
                Battlefield.MultipleSoldiersDoNotRequireEvacAnymore(infantryToEvac);
            }

            location.GradualFullCleaning(master);
            location.GetRescueZonePositions().ForEach( pos => SignalSmokeEntity.RemoveSmokeAround(pos, 30f));
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            infantryToEvac.RemoveAll(soldierId => Battlefield.IsSoldierEvacuated(soldierId));
        }

        public override bool IsCompleted(MissionMaster master)
        {
            return infantryToEvac.Count == 0;
        }

        public override bool IsFailedAlready(MissionMaster master)
        {
            return false;
        }

        public override bool IsEqual(SandboxMission another)
        {
            KillOrRescueOperation otherLocation = null;
            // Establish, reinforce and evacuate missions at the same location count as equal,
            // while any other kind leaves otherLocation null and matches only when location is
            // null too.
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

        public override string GetTaskString()
        {
            int toEvac = infantryToEvac.Count;
            int onBoard = infantryToEvac.FindAll(sld => Battlefield.IsSoldierOnBoard(sld)).Count;
            // Every listed soldier who is not on board counts as still in the zone: with 5 listed
            // and 2 on board, the text shows 3 waiting and 2 on board.
            int insideOfLZ = toEvac - onBoard;

            return string.Format(Localization.Get("Sandbox.Mission.EvacuateTemporaryLZ"), insideOfLZ, onBoard, alternativeEvac == null ? Localization.Get("Sandbox.Mission.ToBase") : string.Format(Localization.Get("Sandbox.Mission.ToBaseOrLandingZone"), alternativeEvac.Alias));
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
