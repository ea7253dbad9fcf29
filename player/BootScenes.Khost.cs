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
            // The attack's targets, north of the drop line, all there from the start: the first wave's (at 40 s) west and east,
            // the second wave's (at 420 s) further north; each vehicle list holds two spawns, of which the script picks one.
            Area(drop, new Vector3(-500, 0, 300), 2, 200f);
            drop.infantry1.Add(Infantry(drop, new Vector3(-520, 0, 280)));
            drop.infantry1.Add(Infantry(drop, new Vector3(-460, 0, 320)));
            drop.vehicles5.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(-560, 0, 360), 2));
            Area(drop, new Vector3(500, 0, 300), 2, 200f);
            drop.infantry2.Add(Infantry(drop, new Vector3(480, 0, 280)));
            drop.infantry2.Add(Infantry(drop, new Vector3(540, 0, 320), regular: 4, rpg: 1, mg: 1));
            drop.vehicles5.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(560, 0, 360), 2));
            Area(drop, new Vector3(-300, 0, 700), 2, 200f);
            drop.infantry3.Add(Infantry(drop, new Vector3(-320, 0, 680)));
            drop.infantry4.Add(Infantry(drop, new Vector3(-250, 0, 740)));
            drop.vehicles6.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(-380, 0, 720)));
            drop.vehicles7.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(-300, 0, 800)));
            Area(drop, new Vector3(300, 0, 700), 2, 200f);
            drop.infantry3.Add(Infantry(drop, new Vector3(280, 0, 680)));
            drop.infantry4.Add(Infantry(drop, new Vector3(350, 0, 740)));
            drop.vehicles6.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(380, 0, 720)));
            drop.vehicles7.Add(Vehicles<VehicleUnitSpawn>(drop, new Vector3(300, 0, 800)));
        }
    }
}
