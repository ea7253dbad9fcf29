using System.Reflection;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI.Lobby;
using UnityEngine;

namespace CombatHelicopters.Player
{
    public static partial class BootScenes
    {
        /// <summary>
        /// The lobby's parts that only the online path reaches: the research window's flares cell (research is offered
        /// only online) gets its labels and roots.
        /// </summary>
        static partial void AddOnlineParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            var window = screens.GetComponentInChildren<HelicopterWindow>(true);
            if (window == null) return;
            var flares = (EnhancedGUIModificationCell)typeof(HelicopterWindow).GetField("FlareCell", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
            Fill(flares, 1, screens);
        }
    }
}
