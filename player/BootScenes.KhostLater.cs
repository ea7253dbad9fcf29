using CombatHelicopters.Map.Spawns;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>Khost's fourth and fifth missions in its mode scene (blank art): their control areas and unit spawns.</summary>
    public static partial class BootScenes
    {
        /// <summary>
        /// Mission 4: the enemy's village of Karheil to the north-west (infantry and APCs, the first wave's targets) and Navaykot
        /// to the north-east (infantry, the second wave's); the friendly attack convoy at the start of the map's Route_1, which it
        /// drives north when the script calls it in, and the enemy convoy north of Navaykot (both in trigger areas).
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
            var ours = Vehicles<VehicleUnitSpawn>(mission, new Vector3(100, 0, -700), 3);
            ours.specialPath = "Route_1";
            mission.attackConvoyNavaykot = ours;
            Area(mission, new Vector3(400, 0, 400), 2, 150f, trigger: true);
            mission.convoyNavaykot = Vehicles<VehicleUnitSpawn>(mission, new Vector3(400, 0, 400), 3);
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
