/*
 * Inspector references for the pregame screen: PvE and PvP settings, and left and right team
 * panels with participant and empty-slot entries.
 */
using UnityEngine;

public class PregameDetailsGUI : MonoBehaviour
{
	public SandboxSettingsGUI PVESettings;

	public PvPSettingsGUI PVPSettings;

	public GameObject RightPanel;

	public Transform RightTeamRoot;

	public LobbyParticipantGUI RightPanelPlayer;

	public LobbyEmptySlot RightPanelSlot;

	public GameObject LeftPanel;

	public Transform LeftTeamRoot;

	public LobbyParticipantGUI LeftPanelPlayer;

	public LobbyEmptySlot LeftPanelSlot;
}
