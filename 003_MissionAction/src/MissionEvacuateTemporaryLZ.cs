/*
 * Defines a mission to evacuate soldiers held at a KillOrRescueOperation, with an optional
 * alternative landing zone as the evacuation point. Prepare fills the location with overwatch,
 * enemy infantry and vehicles, and records the ids of the soldiers to rescue. It then registers
 * those soldiers with Battlefield as needing evacuation and marks the rescue zones with smoke. The
 * id list, position and optional zone are sent as el, lo and lz, and the hashtable constructor
 * restores them.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionEvacuateTemporaryLZ : SandboxMission, IMissionWithLandingZoneEvac
    {
        public KillOrRescueOperation location;
        public List<int> infantryToEvac;
        public LandingZone alternativeEvac;

        public MissionEvacuateTemporaryLZ(KillOrRescueOperation spawn, LandingZone al)
        {
            MissionType = Type.MissionEvacuateTemporaryLZ;
            CheckCompletionRegulary = true;
            alternativeEvac = al;
            location = spawn;
        }

        public MissionEvacuateTemporaryLZ(Hashtable hash, MissionMaster master)
        {
            MissionType = Type.MissionEvacuateTemporaryLZ;
            CheckCompletionRegulary = true;
            Vector3 position = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(position);
            // The ids arrive as the int array written by PrepareForNetwork and are copied into a
            // list.
            infantryToEvac = new List<int>((int[]) hash["el"]);

            // The lz key exists only when the sender had an alternative zone; otherwise
            // alternativeEvac stays null.
            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string) hash["lz"]);
            }

            minimumDeadline = SandboxMission.CalculateMinimumDeadlineFromMapSize();
        }

        /// <summary>
        /// Compares references with the optional zone; when none was set, only a null argument
        /// matches.
        /// </summary>
        public bool IsEvacuationLocation(LandingZone lz)
        {
            return lz == alternativeEvac;
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable hash = GetMissionHashtable("new");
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

            // Runs after the filling calls, so the list reflects the soldiers present once the
            // location is populated.
            infantryToEvac = location.GetRescueInfantryList(master).ConvertAll((warrior) => warrior.id);

            Battlefield.MultipleSoldiersRequireEvac(infantryToEvac);

            location.GetRescueZonePositions().ForEach((loc) =>
            {
                SignalSmokeEntity.EnsureSmokeIn(loc, 30f);
            });
        }
    }
}
