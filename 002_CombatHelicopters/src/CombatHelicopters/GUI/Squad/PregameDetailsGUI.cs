/*
 * Holds no logic: its public fields, which Unity serializes and shows in the inspector, reference
 * the PvE and PvP settings panels and a left and right team panel.
 */
using UnityEngine;
using CombatHelicopters.GUI.Lobby.Pregame;

namespace CombatHelicopters.GUI.Squad
{

    public class PregameDetailsGUI : MonoBehaviour
    {
        public SandboxSettingsGUI PVESettings;
        public PvPSettingsGUI PVPSettings;


        public GameObject RightPanel;

        /// <summary>
        /// Each side has the same four references: a panel object, a root transform, a participant
        /// component and an empty-slot component.
        /// </summary>
        public Transform RightTeamRoot;
        public LobbyParticipantGUI RightPanelPlayer;
        public LobbyEmptySlot RightPanelSlot;

        public GameObject LeftPanel;
        public Transform LeftTeamRoot;
        public LobbyParticipantGUI LeftPanelPlayer;
        public LobbyEmptySlot LeftPanelSlot;
    }

    
}
