/*
 * Holds references to the squad choosing screen's widgets so other scripts can reach them: the
 * squad list, nation and creation buttons, battle entry controls, password panels, settings forms
 * and no-points notices. It has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class SquadChoosingPanel : MonoBehaviour {
    [SerializeField]
    public SmallSquadList SmallSquadList;

    [SerializeField]
    public Button Nation1Button;
    [SerializeField]
    public Button Nation2Button;
    [SerializeField]
    public Button CreateNewSquad;

    [SerializeField]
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
    /// The settings forms whose GetSandboxMissionSettings and GetPvPMissionSettings return the
    /// chosen mission settings.
    /// </summary>
    [SerializeField]
    public SandboxSettingsGUI SandboxSettings;
    [SerializeField]
    public PvPSettingsGUI PvPSettings;


    [SerializeField]
    public PregameDetailsGUI PregameDetails;

    [SerializeField]
    public ShowProfileGUI ShowProfile;


    #region NO POINTS
    [SerializeField]
    public GameObject SingleNoPoints;
    [SerializeField]
    public GameObject CoopPasswordNoPoints;
    [SerializeField]
    public GameObject PVPPasswordNoPoints;
    [SerializeField]
    public GameObject PregamePVPPasswordNoPoints;
    #endregion


}
