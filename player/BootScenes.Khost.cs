using System.Collections.Generic;
using CombatHelicopters.Map.Spawns;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>Khost's missions in its mode scene (blank art): their control areas, unit spawns, routes and objects.</summary>
    public static partial class BootScenes
    {
        /// <summary>Mission 3: the An-12 fly-by and paratrooper airdrops, the attack's targets.</summary>
        private static void KhostThree(MagistralThreeScript drop)
        {
            drop.An12Prefab = Airplane("An-12");
            drop.Su25Prefab = Airplane("Su-25");
            drop.Su24Prefab = Airplane("Su-24");
            var paratrooper = Prefab("Paratrooper");
            paratrooper.AddComponent<BoxCollider>();
            drop.ParatrooperPrefab = paratrooper.AddComponent<AirdropObject>();
            // The An-12 crosses the map from west to east over the three drop points.
            drop.AN12RouteRoot = Node("AN12Route", drop.transform).transform;
            foreach (var x in new[] { -1400, -600, 0, 600, 1400 }) At(Node("Point", drop.AN12RouteRoot), new Vector3(x, 0, -200));
            drop.airdropPoint1 = drop.AN12RouteRoot.GetChild(1);
            drop.airdropPoint2 = drop.AN12RouteRoot.GetChild(2);
            drop.airdropPoint3 = drop.AN12RouteRoot.GetChild(3);
            drop.vehicles5.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(400, 0, 500)));
            drop.vehicles6.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(400, 0, 600)));
            drop.vehicles7.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(400, 0, 700)));
        }
    }
}
