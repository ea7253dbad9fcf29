/*
 * Holds the references for one player's row in the battle report: avatar, name, rank badge,
 * per-helicopter icon, sortie and tooltip lists, and Steam action buttons. TeamResultsGUI fills
 * these fields and reads the helicopter lists with a shared index bounded by helicopters, so the
 * other lists must be at least as long.
 */
using System.Collections.Generic;

using Steamworks;

using UnityEngine;
using UnityEngine.UI;

using JEM.Unity.Common;

using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.GUI;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;


namespace CombatHelicopters.GUI.Lobby.BattleReport
{
    public class BattleParticipantGUI : MonoBehaviour
    {
        public Image avatar;
        public Text  name;
        public AwardView rank;

        public List<GameObject> helicopters;
        public List<Image> helicopterImages;
        public List<Text> helicopterSorties;
        public List<Tooltip> helicopterTooltips;

        public Button steamFriendButton;
        public Button steamProfileButton;
        public Button steamMessageButton;
        public Button hiddenButton;
    }
}
