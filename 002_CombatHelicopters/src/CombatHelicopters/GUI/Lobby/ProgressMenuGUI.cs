/*
 * Chooses which progress side to remember for a helicopter, given either a model string or its
 * info. Side 0 is stored when the nation is USSR and side 1 for any other nation.
 */
using UnityEngine;
using UnityEngine.UI;
using JEM.Unity.Common;
using TMPro;
using CombatHelicopters.HeliborneCommon;
using CombatHelicopters.HUD;
using CombatHelicopters.Client;

namespace CombatHelicopters.GUI.Lobby
{
    public class ProgressMenuGUI : ContentMenuBase
    {
        public void PrepareForOpen(string model)
        {
            PrepareForOpen(GameData.GetHelicopterInfo(model));
        }

        public void PrepareForOpen(EnhancedHelicopterInfo helicopterInfo)
        {
            if (helicopterInfo.Nation == CombatHelicopters.Common.EnhancedNation.USSR)
            {
                GameSettings.LastOpenedProgressSide(0);
                return;
            }
            GameSettings.LastOpenedProgressSide(1);
        }
    }
}
