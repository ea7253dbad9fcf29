using System.Collections.Generic;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// Signal smoke: an empty infantry spawn of the counter-insurgency mode near the friendly landing zone, where the
    /// master's recon group infiltration task marks its landing place with the loader's landing signal smoke.
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddCoinSmokeParts(COINMissionMaster master)
        {
            var spawn = At(Node("InfantrySpawn", master.unitSpawnRoot), new Vector3(300, 0, -360)).AddComponent<InfantryUnitSpawn>();
            spawn.linkedLZ = new List<LandingZone>();
        }
    }
}
