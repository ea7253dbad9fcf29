using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>Nguyen's missions in its mode scene (blank art): their control areas, unit spawns, routes and objects.</summary>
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
            Area(mission, new Vector3(-400, 0, 200), 2).invulnerableFor = 600f;
            mission.infantryToPickUp = Infantry(mission, new Vector3(-400, 0, 200), regular: 4);
            mission.greenSmoke.transform.position = mission.infantryToPickUp.transform.position;
            mission.greenSmoke.SetActive(false);
        }
    }
}
