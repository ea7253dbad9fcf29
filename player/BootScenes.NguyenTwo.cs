using System.Collections.Generic;
using CombatHelicopters.Map.Spawns;
using UnityEngine;

namespace CombatHelicopters.Player
{
    public static partial class BootScenes
    {
        /// <summary>
        /// Mission 2: the friendly APC convoy, which leaves the player's side (north) down its road toward the enemy's front;
        /// south of the road's end, the enemy's trigger areas where the three infantry waves, the two vehicle waves and the boat
        /// wave (on its river route) appear when the script calls them.
        /// </summary>
        private static void NguyenTwo(MissionTwoScript mission)
        {
            // A route map started after the map's, so it holds the map's routes too (the last to start is the one read).
            var routes = Node("Routes", mission.transform).AddComponent<PathMap>();
            routes.additionalPathMaps = new List<Transform> { Object.FindObjectOfType<MapDescriptor>().transform };
            void Route(string name, params Vector3[] points)
            {
                var route = Node(name, routes.transform);
                route.AddComponent<Pathshoulder>();
                for (int i = 0; i < points.Length; i++) At(Node("Point" + i, route.transform), points[i]);
            }
            Route("BulldogRoute", new Vector3(-150, 0, 600), new Vector3(-150, 0, 350), new Vector3(-100, 0, 100), new Vector3(-100, 0, -50));
            Route("RiverRoute", new Vector3(500, 0, -600), new Vector3(500, 0, -200), new Vector3(450, 0, 200));
            mission.bulldogRoute = "BulldogRoute";
            // The convoy's spawn stands outside every area: only the script's launch fills it, with the player's team.
            mission.bulldogConvoy.Add(Vehicles<VehicleUnitSpawn>(mission, new Vector3(-150, 0, 650)));
            var apc = Object.FindObjectOfType<MapDescriptor>().vehiclePrefabs[0];
            mission.bulldogPrefabs.AddRange(new[] { apc, apc, apc });

            Area(mission, new Vector3(-300, 0, -250), 1, trigger: true);
            Area(mission, new Vector3(300, 0, -150), 1, trigger: true);
            Area(mission, new Vector3(-100, 0, -500), 1, trigger: true);
            Area(mission, new Vector3(500, 0, -550), 1, trigger: true);
            mission.firstInfantryWave.Add(Infantry(mission, new Vector3(-320, 0, -220)));
            mission.firstInfantryWave.Add(Infantry(mission, new Vector3(-260, 0, -280)));
            mission.secondInfantryWave.Add(Infantry(mission, new Vector3(270, 0, -120)));
            mission.secondInfantryWave.Add(Infantry(mission, new Vector3(330, 0, -180)));
            mission.thirdInfantryWave.Add(Infantry(mission, new Vector3(-300, 0, -300)));
            mission.thirdInfantryWave.Add(Infantry(mission, new Vector3(300, 0, -200)));
            mission.firstVehicleWave = Vehicles<VehicleUnitSpawn>(mission, new Vector3(-150, 0, -500), 2);
            mission.secondVehicleWave = Vehicles<VehicleUnitSpawn>(mission, new Vector3(-50, 0, -500), 2);
            mission.waterVehicleWave = Vehicles<BoatUnitSpawn>(mission, new Vector3(500, 0, -600), 2);
            mission.waterVehicleWave.boatRoute = "RiverRoute";
        }
    }
}
