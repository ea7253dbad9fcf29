using System.Collections.Generic;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using UnityEngine;

public partial class SquadConstructor
{
    /// <summary>
    /// Checks generation and nation restrictions against a list of generations. The helicopter's
    /// own generation list decides; without exactGeneration, a modification whose armament group
    /// lists one of the generations also lets the helicopter in.
    /// </summary>
    public static bool HelicopterAllowed([NotNull] in EnhancedHelicopterInfo helicopterInfo, [NotNull] in List<int> generations,
        in bool exactGeneration, [NotNull] in List<int> nations)
    {
        if (!nations.Contains((int)helicopterInfo.Nation))
            return false;

        List<int> wanted = generations;
        if (helicopterInfo.Generations.Exists(g => wanted.Contains(g)))
            return true;

        if (exactGeneration)
            return false;

        foreach (Transform child in helicopterInfo.transform.GetChild(0))
        {
            ArmamentGroup group = child.GetComponent<ArmamentGroup>();
            if (group != null && group.generations != null && group.generations.Exists(g => wanted.Contains(g)))
                return true;
        }

        return false;
    }
}
