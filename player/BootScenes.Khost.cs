using CombatHelicopters.Map.Spawns;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>Khost's five missions in its mode scene (blank art): their control areas, unit spawns, routes and objects.</summary>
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
            // The convoy stands in no area: the script produces its vehicles itself, on its route.
            mission.vagaConvoy = Vehicles<VehicleUnitSpawn>(mission, new Vector3(-725, 0, -955), 3);
            mission.vagaConvoy.specialPath = Route(mission, "VagaRoute", new Vector3(-700, 0, -900), new Vector3(-500, 0, -450), new Vector3(-300, 0, -60));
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

        /// <summary>Mission 3: the An-12 fly-by and paratrooper airdrops, and the attack's targets.</summary>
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

        /// <summary>
        /// Mission 4: the enemy's village of Karheil to the north-west (infantry and APCs, the first wave's targets) and Navaykot
        /// to the north-east (infantry, the second wave's); the friendly attack convoy short of the map's Route_1, which it drives
        /// north when the script calls it in, and the enemy convoy north of Navaykot, which drives south through it (both in
        /// trigger areas).
        /// </summary>
        private static void KhostFour(MagistralFourScript mission)
        {
            Area(mission, new Vector3(-400, 0, 400), 2, 200f);
            mission.infantryKarheil.Add(Infantry(mission, new Vector3(-420, 0, 380)));
            mission.infantryKarheil.Add(Infantry(mission, new Vector3(-360, 0, 430)));
            mission.vehiclesKarheil.Add(Vehicles<VehicleUnitSpawn>(mission, new Vector3(-460, 0, 450), 2));
            Area(mission, new Vector3(300, 0, 100), 2, 200f);
            mission.infantryNavaykot.Add(Infantry(mission, new Vector3(280, 0, 80)));
            mission.infantryNavaykot.Add(Infantry(mission, new Vector3(330, 0, 130), regular: 4, rpg: 1, mg: 1));
            Area(mission, new Vector3(100, 0, -700), 1, 100f, trigger: true);
            var ours = Vehicles<VehicleUnitSpawn>(mission, new Vector3(100, 0, -760), 3);
            ours.specialPath = "Route_1";
            mission.attackConvoyNavaykot = ours;
            Area(mission, new Vector3(400, 0, 400), 2, 150f, trigger: true);
            var theirs = Vehicles<VehicleUnitSpawn>(mission, new Vector3(420, 0, 460), 3);
            // It drives south through Navaykot toward the friendly convoy's road.
            theirs.specialPath = Route(mission, "NavaykotRoute", new Vector3(400, 0, 400), new Vector3(300, 0, 100), new Vector3(150, 0, -250));
            mission.convoyNavaykot = theirs;
        }

        /// <summary>
        /// Mission 5: two enemy infantry positions north of the base, west and east (the first and second waves' targets), and the
        /// enemy caravan's stop further north, in a trigger area, filled when the script calls it in.
        /// </summary>
        private static void KhostFive(MagistralFiveScript mission)
        {
            Area(mission, new Vector3(-300, 0, 300), 2, 200f);
            mission.infantry1.Add(Infantry(mission, new Vector3(-320, 0, 280)));
            mission.infantry1.Add(Infantry(mission, new Vector3(-260, 0, 330)));
            Area(mission, new Vector3(300, 0, 450), 2, 200f);
            mission.infantry2.Add(Infantry(mission, new Vector3(280, 0, 430)));
            mission.infantry2.Add(Infantry(mission, new Vector3(340, 0, 480), regular: 4, rpg: 1, mg: 1));
            Area(mission, new Vector3(0, 0, 700), 2, 150f, trigger: true);
            mission.caravan = Vehicles<VehicleUnitSpawn>(mission, new Vector3(0, 0, 700), 3);
        }
    }
}
