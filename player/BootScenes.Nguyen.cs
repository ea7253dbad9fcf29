using CombatHelicopters.Map.Spawns;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>Nguyen's five missions in its mode scene (blank art): their control areas, unit spawns, routes and objects.</summary>
    public static partial class BootScenes
    {
        /// <summary>
        /// Mission 1: the enemy's infantry in a clearing south-east of the base, which the hunt targets, and the friendly
        /// squad waiting for its pickup to the west, kept alive for the mission, with its green smoke (blank).
        /// </summary>
        private static void NguyenOne(MissionOneScript mission)
        {
            Area(mission, new Vector3(300, 0, 250), 1, 200f);
            mission.infantryToKill.Add(Infantry(mission, new Vector3(260, 0, 230)));
            mission.infantryToKill.Add(Infantry(mission, new Vector3(340, 0, 280)));
            Area(mission, new Vector3(-400, 0, 200), 2).invulnerableFor = mission.missionMaxTimer * 60f;
            mission.infantryToPickUp = Infantry(mission, new Vector3(-400, 0, 200), regular: 4);
            mission.greenSmoke.transform.position = mission.infantryToPickUp.transform.position;
            mission.greenSmoke.SetActive(false);
        }

        /// <summary>
        /// Mission 2: the friendly APC convoy, which leaves the player's side (north) down its road toward the enemy's front;
        /// south of the road's end, the enemy's trigger areas where the three infantry waves, the two vehicle waves and the boat
        /// wave (on its river route) appear when the script calls them.
        /// </summary>
        private static void NguyenTwo(MissionTwoScript mission)
        {
            mission.bulldogRoute = Route(mission, "BulldogRoute", new Vector3(-150, 0, 600), new Vector3(-150, 0, 350), new Vector3(-100, 0, 100), new Vector3(-100, 0, -50));
            // The convoy's spawn stands outside every area: only the script's launch fills it, with the player's team.
            mission.bulldogConvoy.Add(Vehicles<VehicleUnitSpawn>(mission, new Vector3(-150, 0, 650)));
            mission.bulldogPrefabs.AddRange(new[] { MapApc, MapApc, MapApc });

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
            mission.waterVehicleWave.boatRoute = Route(mission, "RiverRoute", new Vector3(500, 0, -600), new Vector3(500, 0, -200), new Vector3(450, 0, 200));
        }

        /// <summary>
        /// Mission 3: the enemy's infantry and vehicles around the southern landing zones (LZ_1, LZ_2 and LZ_5), outside
        /// their capture circles, and the friendly troops behind LZ_4.
        /// </summary>
        private static void NguyenThree(TetThreeScript mission)
        {
            Area(mission, new Vector3(0, 0, -120), 1);
            Infantry(mission, new Vector3(-110, 0, -100));
            Infantry(mission, new Vector3(110, 0, -140));
            Area(mission, new Vector3(0, 0, -360), 1);
            Infantry(mission, new Vector3(-100, 0, -380));
            Vehicles<VehicleUnitSpawn>(mission, new Vector3(110, 0, -400));
            Area(mission, new Vector3(300, 0, -300), 1);
            Infantry(mission, new Vector3(300, 0, -190), regular: 4, rpg: 1);
            Vehicles<VehicleUnitSpawn>(mission, new Vector3(400, 0, -380));
            Area(mission, new Vector3(0, 0, 360), 2);
            Infantry(mission, new Vector3(0, 0, 470), regular: 5, mg: 1);
        }

        /// <summary>
        /// Mission 4: the enemy's four artillery batteries south of the valley, three guns each (a collider to take rounds, a
        /// wreck shown when destroyed), each guarded by infantry, the second and third also by vehicles.
        /// </summary>
        private static void NguyenFour(TetFourScript mission)
        {
            var groups = new[] { mission.artyGroup1, mission.artyGroup2, mission.artyGroup3, mission.artyGroup4 };
            var positions = new[] { new Vector3(-500, 0, -300), new Vector3(-250, 0, -550), new Vector3(250, 0, -550), new Vector3(500, 0, -300) };
            var batteries = Node("Artillery", mission.transform).transform;
            for (int i = 0; i < 4; i++)
            {
                Area(mission, positions[i], 1);
                Infantry(mission, positions[i] + new Vector3(0, 0, 50));
                if (i == 1 || i == 2) Vehicles<VehicleUnitSpawn>(mission, positions[i] + new Vector3(0, 0, -70));
                for (int g = -1; g <= 1; g++) groups[i].Add(Gun(batteries, positions[i] + new Vector3(20 * g, 0, 0)));
            }
        }

        /// <summary>An enemy (team 1) field gun destroyed by damage: its wreck (blank) is shown in its place then.</summary>
        private static SwapOnCollision Gun(Transform parent, Vector3 at)
        {
            var gun = At(Node("Gun", parent), at);
            var alive = Node("Alive", gun.transform);
            var body = alive.AddComponent<BoxCollider>();
            body.center = new Vector3(0, 1, 0);
            body.size = new Vector3(2.5f, 2, 5);
            var swap = alive.AddComponent<SwapOnCollision>();
            swap.HitsToDeath = 50;
            swap.IsTarget = true;
            swap.TargetTeam = 1;
            swap.Ubit = Node("Wreck", gun.transform);
            swap.Ubit.SetActive(false);
            return swap;
        }

        /// <summary>
        /// Mission 5: the friendly troops patrolling the valley north-west of LZ_3, and the enemy's infantry and vehicles
        /// west and east of the valley and south of LZ_1.
        /// </summary>
        private static void NguyenFive(TetFiveScript mission)
        {
            Area(mission, new Vector3(-200, 0, 250), 2, 120f);
            Infantry(mission, new Vector3(-200, 0, 250), regular: 6, mg: 1);
            Area(mission, new Vector3(-350, 0, -150), 1);
            Infantry(mission, new Vector3(-380, 0, -120));
            Infantry(mission, new Vector3(-320, 0, -180), regular: 3, rpg: 1);
            Vehicles<VehicleUnitSpawn>(mission, new Vector3(-350, 0, -230));
            Area(mission, new Vector3(350, 0, -150), 1);
            Infantry(mission, new Vector3(350, 0, -120));
            Vehicles<VehicleUnitSpawn>(mission, new Vector3(380, 0, -220));
            Area(mission, new Vector3(0, 0, -540), 1);
            Infantry(mission, new Vector3(-30, 0, -540));
            Infantry(mission, new Vector3(40, 0, -560));
        }
    }
}
