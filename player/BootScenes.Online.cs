using System.Collections.Generic;
using System.Reflection;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.WorldCommon.Managers;
using UnityEngine;

namespace CombatHelicopters.Player
{
    public static partial class BootScenes
    {
        /// <summary>
        /// The lobby's parts that only the online path reaches: the research window's flares cell (research is offered
        /// only online) gets its labels and roots, and the achievements' research lineups, which online progress checks,
        /// name the data's helicopters: none of the Cobras, Mi-24s or the Ka-60 are in it.
        /// </summary>
        static partial void AddOnlineParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            var window = screens.GetComponentInChildren<HelicopterWindow>(true);
            if (window != null)
                Fill((EnhancedGUIModificationCell)typeof(HelicopterWindow).GetField("FlareCell", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window), 1, screens);
            var achievements = core.gameObject.GetComponentInChildren<AchievementsManager>(true);
            if (achievements == null) return;
            achievements.USCobraLineup = new List<string>();
            achievements.USSRMi24Lineup = new List<string>();
            achievements.USSRKa60 = new List<string>();
        }
    }
}
