using System.Collections.Generic;
using CombatHelicopters.Map.Spawns;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>Khost's first two missions in its mode scene (blank art): their control areas, unit spawns, routes and flight.</summary>
    public static partial class BootScenes
    {
        /// <summary>
        /// Mission 1: the friendly outpost west of the centre, the enemy's first wave of infantry north of it, three waves of
        /// enemy vehicles further north that the script calls in, the friendly armoured convoy that drives up from the south-west
        /// to the outpost along its own route, and the medical helicopter's flight from the base to the outpost and away.
        /// </summary>
        private static void KhostOne(MagistralOneScript mission)
        {
            Area(mission, new Vector3(-300, 0, 0), 1);
            mission.friendlySpawn = Infantry(mission, new Vector3(-300, 0, 0));
            Area(mission, new Vector3(-300, 0, 450), 2, 200f);
            mission.firstWaveInfantry.Add(Infantry(mission, new Vector3(-340, 0, 430)));
            mission.firstWaveInfantry.Add(Infantry(mission, new Vector3(-260, 0, 480)));
            // Each wave's two spawns share a trigger area; the script fills them at 150, 270 and 390 s.
            var waves = new[] { mission.vehiclesFirst, mission.vehiclesSecond, mission.vehiclesThird };
            var at = new[] { new Vector3(-700, 0, 500), new Vector3(200, 0, 600), new Vector3(-300, 0, 1000) };
            for (int i = 0; i < 3; i++)
            {
                Area(mission, at[i], 2, trigger: true);
                waves[i].Add(Vehicles<VehicleUnitSpawn>(mission, at[i] + new Vector3(-30, 0, 0), 2));
                waves[i].Add(Vehicles<VehicleUnitSpawn>(mission, at[i] + new Vector3(30, 0, 0), 2));
            }
            // The convoy stands in no area: the script produces its vehicles itself, on its route (read by a PathMap of the
            // mission's own, which keeps the map's routes too).
            mission.vagaConvoy = Vehicles<VehicleUnitSpawn>(mission, new Vector3(-700, 0, -900), 3);
            mission.vagaConvoy.specialPath = "VagaRoute";
            var mapRoutes = Object.FindObjectOfType<PathMap>().transform;
            var routes = Node("Routes", mission.transform).AddComponent<PathMap>();
            routes.additionalPathMaps = new List<Transform> { mapRoutes };
            var vaga = Node("VagaRoute", routes.transform).AddComponent<Pathshoulder>();
            foreach (var p in new[] { new Vector3(-700, 0, -900), new Vector3(-500, 0, -450), new Vector3(-300, 0, -60) })
                At(Node("Point", vaga.transform), p);
            // The medical flight: from the base's west side to the outpost, where it lands for half a minute, then back south.
            var flight = mission.medHeliFlight;
            flight.altitude = 100f;
            flight.followTerrain = true;
            flight.routeRoot = Node("MedRoute", flight.transform).transform;
            foreach (var p in new[] { new Vector3(-200, 0, -800), new Vector3(-300, 0, -300), new Vector3(-250, 0, 60), new Vector3(-200, 0, -700), new Vector3(-200, 0, -1100) })
                At(Node("Point", flight.routeRoot), p);
            flight.landingPoint.Add(flight.routeRoot.GetChild(2));
            flight.landingTimes.Add(30f);
            flight.deathPoint = null;
        }

        /// <summary>
        /// Mission 2: the downed crew waiting west of the centre for its pickup, kept alive for the mission, and the enemy's
        /// infantry to the north-east, which the secondary task clears.
        /// </summary>
        private static void KhostTwo(MagistralTwoScript mission)
        {
            Area(mission, new Vector3(-400, 0, 300), 1).invulnerableFor = mission.missionMaxTimer * 60f;
            mission.infantryToPickUp = Infantry(mission, new Vector3(-400, 0, 300), regular: 3);
            Area(mission, new Vector3(100, 0, 500), 2, 200f);
            mission.infantryToClean.Add(Infantry(mission, new Vector3(60, 0, 480)));
            mission.infantryToClean.Add(Infantry(mission, new Vector3(140, 0, 530)));
        }
    }
}
