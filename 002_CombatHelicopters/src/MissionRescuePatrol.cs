/*
 * Holds the state of a patrol rescue, namely the operation, the ids of soldiers to evacuate, the
 * rescue zone positions and an optional alternative landing zone, and moves it over the network as
 * a Hashtable. PrepareForNetwork writes the keys "el", "lo", "rz" and, if a zone is set, "lz", and
 * the Hashtable constructor reads them back, finding the operation by its position and the zone by
 * its name. rescueZones must be assigned before PrepareForNetwork, because ToArray is called on
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using CombatHelicopters.HUD;
using JEM.Unity.Common;
using CombatHelicopters.Enums;
using CombatHelicopters.Photon;
using CombatHelicopters.Common;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionRescuePatrol : SandboxMission, IMissionWithLandingZoneEvac
    {
        public KillOrRescueOperation location = default;
        public List<int> infantryToEvac = new List<int>();
        public List<Vector3> rescueZones = default;
        public LandingZone alternativeEvac = default;

        /// <summary>
        /// Only alternativeEvac counts as this mission's evacuation landing zone, so a null
        /// alternativeEvac matches only a null lz.
        /// </summary>
        public bool IsEvacuationLocation(LandingZone lz)
        {
            return lz == alternativeEvac;
        }

        public MissionRescuePatrol(KillOrRescueOperation spawn, LandingZone aEvacLZ)
        {
            MissionType = SandboxMissionType.RESCUE_PATROL;
            CheckCompletionRegulary = true;

            alternativeEvac = aEvacLZ;
            location = spawn;
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable table = GetMissionHashtable();
            
            table.Add("el", infantryToEvac.ToArray());
            table.Add("lo", location.transform.position);
            table.Add("rz", rescueZones.ToArray());
            if (alternativeEvac != null)
            {
                table.Add("lz", alternativeEvac.name);
            }
            return table;
        }

        public MissionRescuePatrol(Hashtable hash, MissionMaster master)
        {
            MissionType = SandboxMissionType.RESCUE_PATROL;
            CheckCompletionRegulary = true;

            infantryToEvac = new List<int>((int[])hash["el"]);

            Vector3 location = (Vector3)hash["lo"];
            this.location = master.GetKillOrRescueOperation(location);

            rescueZones = new List<Vector3>((Vector3[])hash["rz"]);

            if (hash.ContainsKey("lz"))
            {
                alternativeEvac = Battlefield.GetLandingZone((string)hash["lz"]);
            }

            minimumDeadline = CalculateMinimumDeadlineFromMapSize();
        }
    }
}
