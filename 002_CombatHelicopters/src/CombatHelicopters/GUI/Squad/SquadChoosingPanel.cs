/*
 * Gathers Inspector-assigned references to the parts of the squad choosing panel: the squad list,
 * the nation, create and battle buttons, the secure and password inputs, the sandbox, PvP and
 * pregame settings panels, the profile view and four objects named for missing points. It has no
 * methods; everything is reached through its public fields.
 */
using CombatHelicopters.Common;
using CombatHelicopters.GUI.Lobby.BattleReport;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    public class SquadChoosingPanel : MonoBehaviour
    {
        [SerializeField]
        public SmallSquadList SmallSquadList;
        [SerializeField]
        public Button Nation1Button;
        [SerializeField]
        public Button Nation2Button;
        [SerializeField]
        public Button CreateNewSquad;
        [SerializeField] //the right part of the panel with further details on the chosen squad
        public GameObject HelicopterDetailsRoot;
        [SerializeField]
        public GameObject EnterBattlePanel;
        [SerializeField]
        public Text ErrorText;
        [SerializeField]
        public Button EnterBattle;
        [SerializeField]
        public Button CreatePregame;
        [SerializeField]
        public GameObject SecurePanelRoot;
        [SerializeField]
        public Button SecurePanelToggle;
        [SerializeField]
        public GameObject SecurePanelDetails;
        [SerializeField]
        public InputField SecurePanelPassword1;
        [SerializeField]
        public InputField SecurePanelPassword2;
        [SerializeField]
        public GameObject PasswordPanelRoot;
        [SerializeField]
        public InputField PasswordInput;

        /// <summary>
        /// These hold the SandboxSettingsGUI and PvPSettingsGUI panels, whose mission settings are
        /// read with GetSandboxMissionSettings and GetPvPMissionSettings.
        /// </summary>
        [SerializeField]
        public SandboxSettingsGUI SandboxSettings;
        [SerializeField]
        public PvPSettingsGUI PvPSettings;
        [SerializeField]
        public PregameDetailsGUI PregameDetails;
        [SerializeField]
        public ShowProfileGUI ShowProfile;

        [SerializeField]
        public GameObject SingleNoPoints;
        [SerializeField]
        public GameObject CoopPasswordNoPoints;
        [SerializeField]
        public GameObject PVPPasswordNoPoints;
        [SerializeField]
        public GameObject PregamePVPPasswordNoPoints;
    }
}
