/*
 * Defines a mission to spot every enemy vehicle around an outpost. Prepare collects the ids of
 * enemy vehicles within outpost.radius of the outpost and of each of its direct child transforms.
 * The ids and the outpost position travel as vs and lo. Each periodic refresh drops ids whose
 * vehicle is gone, painted or dead, and the mission is complete once the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionReconVehicleOutpost : SandboxMission
    {
        public override Hashtable PrepareForNetwork()
        {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("vs", vehiclesToSpot.ToArray());
            hash.Add("lo", outpost.transform.position);
            return hash;
        }

        public override void Prepare(MissionMaster master)
        {
            List<Vehicle> vehiclesInCenterRange = Battlefield.GetVehiclesInRange(master.EnemyTeam, outpost.transform.position, outpost.radius);

            // A null or empty result from GetVehiclesInRange adds nothing.
            if (vehiclesInCenterRange != null && vehiclesInCenterRange.Count > 0)
            {
                vehiclesToSpot.AddRange(vehiclesInCenterRange.ConvertAll((veh) => {return veh.id;}));
            }

            // Each child transform is a further search center with the same radius. A vehicle in
            // range of several centers is added once per center, so the list can hold the same id
            // more than once.
            foreach(Transform child in outpost.transform)
            {
                List<Vehicle> vehiclesInChildRange = Battlefield.GetVehiclesInRange(master.EnemyTeam, child.position, outpost.radius);

                if (vehiclesInChildRange != null && vehiclesInChildRange.Count > 0)
                {
                    vehiclesToSpot.AddRange(vehiclesInChildRange.ConvertAll((veh) => { return veh.id; }));
                }
            }
        }

        public override void RegularConditionRefresh(MissionMaster master)
        {
            // RemoveAll drops every copy of a matching id in one pass.
            vehiclesToSpot.RemoveAll((int vehicleId) => {
                Vehicle veh = Battlefield.GetVehicle(vehicleId);

                if (veh == null)
                    return true;
                
                if (veh.IsPainted() || veh.IsDead())
                    return true;

                return false;
            });
        }

        public override bool IsCompleted(MissionMaster master)
        {
            return vehiclesToSpot.Count == 0;
        }

        public override bool IsEqual(SandboxMission another)
        {
            return another is MissionReconVehicleOutpost && ((MissionReconVehicleOutpost)another).outpost == this.outpost;
        }

        public override string GetTaskString()
        {
            return string.Format(Localization.Get("Sandbox.Mission.ReconVehicleOutpost"), vehiclesToSpot.Count);
        }

        /// <summary>
        /// Hides the grid map, while the grid text still uses the outpost position from
        /// GetMapGridPositions.
        /// </summary>
        public override bool ShouldShowGridMap()
        {
            return false;
        }

        public override List<Vector3> GetMapGridPositions()
        {
            return new List<Vector3>(){outpost.transform.position};
        }

        public override bool ShouldShowGridText()
        {
            return true;
        }
    }
}
