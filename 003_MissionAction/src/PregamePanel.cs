/*
 * Drives one row of a lobby list for a single pregame room. The row shows map, mode, players and a
 * lock icon at reduced height; when expanded it shows a squad-choosing panel where the player
 * joins a side, picks a squad and, as admin, starts the battle. SetParameters is the entry point:
 * it caches mission settings per room name, rebuilds both team lists, and calls Expand or Reduce
 * depending on whether the static BattleroomPanel.LastExpandedRoom, which every row reads, names
 * this room. Joining goes through AutoJoinProcedure or SelectNation, which check free slots and
 * suitable squads before calling PhotonLauncher.Ref.JoinPregame. Player rows come from the live
 * PregameDetails profiles once the local player is inside this pregame, and from plain names
 * otherwise, reusing pooled widgets kept per parent transform.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.UI;

using Photon.LoadBalancing.GameCommon.DataClasses;

public class PregamePanel : GuiBehaviour {

    /// <summary>
    /// Its preferredHeight is switched between SizeReduced and SizeExpanded by Reduce and Expand,
    /// which is what grows or shrinks the row in the list layout.
    /// </summary>
    [SerializeField] private LayoutElement LayoutElement;
    [SerializeField] public float SizeReduced = 150f;
    [SerializeField] public float SizeExpanded = 670f;

	[Space(10)]
    [SerializeField] private Image MapImage;
    [SerializeField] private Text MapNameText;
    [SerializeField] private Text GameNameText;
	[SerializeField] private GameObject SecuredImage;
    [SerializeField] private Text PregameSizeText;
    [SerializeField] private Text WaitingTimeText;
	[SerializeField] private Text PlayersInsideText;

	/// <summary>
	/// Converted to hex and placed in a rich-text color tag around Steam friends' names in
	/// SetPlayers.
	/// </summary>
	[SerializeField] private Color FriendColorHex;

	[SerializeField] private Button SelectButton;
	[SerializeField] private InputField PasswordInput;
    [SerializeField] private GameObject KickedPanel;

    [SerializeField] private Transform SquadChoosingPanelRoot;
    [SerializeField] private GameObject SquadChoosingPanelPrefab;
    [SerializeField] private GenerationUISpawner GenerationsSpawner;

    /// <summary>
    /// Spawned once by the first SetParameters call and reused afterwards; methods that touch it
    /// assume SetParameters has already run.
    /// </summary>
    private SquadChoosingPanel squadChoosingPanel;

    /// <summary>
    /// The last room data given to SetParameters; ResetParameters replays it, and MaxSize is read
    /// from it for all slot counts.
    /// </summary>
    private PregameRoom RoomInfo;

    public string MapName { get; private set; }
	public string ModeName { get; private set; }
	public string RoomName { get; private set; }

    /// <summary>
    /// Copied from the room data on every SetParameters call; their counts decide free slots,
    /// auto-join order and the title text.
    /// </summary>
    private readonly List<string> Team1Players = new List<string>();
    private readonly List<string> Team2Players = new List<string>();

    /// <summary>
    /// 0 means no side chosen, 1 or 2 a side. Several views treat 1 as "team1 is ours" and any
    /// other value, including 0, as "team2 is ours".
    /// </summary>
    private int ChoosedNation = 0;

    /// <summary>
    /// Holds exactly one entry, the room's generation; index 0 is read for squad counts and for new
    /// squads.
    /// </summary>
    private List<int> BattleGenerations;

	public bool IsMissionRoom { get { return isMission; } }
	public bool AtLeastOneSteamFriendInRoom { get { return hasSteamFriends; } }

	#region Private Variables
	private bool roomPasswordEnabled	= false;
    private bool hashWasCorrect         = false;
    private bool hasSteamFriends		= false;
	private bool isMission				= false;
	#endregion

	public bool IsPasswordProtected		{ get { return roomPasswordEnabled; } }
	public bool WasPasswordUnlocked		{ get { return HashSucceeded; } }

    /// <summary>
    /// Set true when the typed text matches the stored hash, or when ExpandRequested finds the
    /// player already inside this pregame; reset when a room's password mode is set up.
    /// </summary>
    private bool HashSucceeded { get { return hashWasCorrect; } set { hashWasCorrect = value; } }

    /// <summary>
    /// These remember which room each settings object was built for, so a repeated SetParameters
    /// for the same room keeps the existing object instead of building a new one.
    /// </summary>
    private string lastRoomNameCoopSettings = null;
    private string lastRoomNamePvPSettings = null;
    private PlayerData.SandboxMissionSettings sandboxSettings = null;
	private PlayerData.PvPMissionSettings pvpSettings = null;

	/// <summary>
	/// Limits the password setup (listener rewiring and HashSucceeded reset) to once per room name,
	/// so refreshing the same room keeps an unlocked state.
	/// </summary>
	private string passwordModeSetForRoom = string.Empty;

    /// <summary>
    /// Backed by a static on BattleroomPanel, so all rows share it and at most one room name is
    /// marked as expanded.
    /// </summary>
    private string LastExpandedRoom
    {
        get { return BattleroomPanel.LastExpandedRoom; }
        set { BattleroomPanel.LastExpandedRoom = value; }
    }

    /// <summary>
    /// The empty default delegate means the event can be invoked without a null check when nothing
    /// has subscribed.
    /// </summary>
    public static System.Action<PregamePanel> OnJoinRequested = delegate (PregamePanel a) { };

    /// <summary>
    /// Returns false when no launcher exists, so panels treat the room as not joinable.
    /// </summary>
    public static bool CheckIfJoinable(string name)
    {
        if (PhotonLauncher.Ref != null && PhotonLauncher.Ref.IsPregameJoinable(name))
        {
            return true;
        }
        return false;
    }

	const string separator = ", ";
    /// <summary>
    /// Re-fetches the squad list when a row for the expanded room is re-enabled; the null check on
    /// squadChoosingPanel keeps this inert before the first SetParameters.
    /// </summary>
    void OnEnable()
    {
        if (RoomName != String.Empty && squadChoosingPanel != null && LastExpandedRoom == RoomName)
            RefreshSquadList();
    }

	void OnDisable()
	{

	}

	/// <summary>
	/// Requires an earlier SetParameters call, since it passes the stored RoomInfo back in.
	/// </summary>
	public void ResetParameters()
	{
		SetParameters(RoomName, RoomInfo);
	}

	public void SetParameters(string roomName, PregameRoom pregameInfo)
    {
        // First call only: spawn the squad panel under its root and hide it and both settings
        // views until Expand shows the right ones.
        if (squadChoosingPanel == null)
        {
            squadChoosingPanel = SquadChoosingPanelPrefab.Spawn(SquadChoosingPanelRoot)
                .GetComponent<SquadChoosingPanel>();

            squadChoosingPanel.gameObject.SetActive(false);
            squadChoosingPanel.SandboxSettings.gameObject.SetActiveWithTest(false);
            squadChoosingPanel.PvPSettings.gameObject.SetActiveWithTest(false);
        }

        RoomInfo = pregameInfo;

        MapName = pregameInfo.Map;
        // Mode key combines map and mode, e.g. map "Desert" with mode "Assault" gives
        // "Desert_Assault", used below as a localization key suffix.
        ModeName = pregameInfo.Map + "_" + pregameInfo.Mode;
        RoomName = roomName;

        // Coop rooms are missions: settings are rebuilt only when the room name changes, and the
        // nation always comes from those settings.
        if (pregameInfo.IsCoop())
        {
            isMission = true;
            if (lastRoomNameCoopSettings != RoomName)
            {
                lastRoomNameCoopSettings = RoomName;
                sandboxSettings = new PlayerData.SandboxMissionSettings(MapName, ModeName, pregameInfo.CoopData);
            }
            ChoosedNation = sandboxSettings.NationTeam;
        }
        else
        {
            // PvP settings are built only for PVP rooms and only when the room name differs from
            // the one they were built for.
            if (pregameInfo.IsPVP() && RoomName != lastRoomNamePvPSettings)
            {
                lastRoomNamePvPSettings = RoomName;
                pvpSettings = new PlayerData.PvPMissionSettings(MapName, ModeName, pregameInfo.PVPData);
            }
            isMission = false;
            
            // An existing choice is kept; the player's current team is used only when no side has
            // been chosen yet.
            if (ChoosedNation == 0)
                ChoosedNation = PlayerData.CurrentTeam;
        }

		GameNameText.text = Localization.Get("GameMode." + ModeName);
		MapNameText.text = Localization.Get("Lobby.Map." + MapName);

		MapImage.sprite = GetMapImage(MapName);

        BattleGenerations = new List<int>() { pregameInfo.Generation };
        GenerationsSpawner.SetGenerationIcons(BattleGenerations, true);

        Team1Players.Clear();
        Team1Players.AddRange(pregameInfo.Team1);
        Team2Players.Clear();
        Team2Players.AddRange(pregameInfo.Team2);

		// Stored as is; PasswordInputFinished compares typed text directly against it.
		PasswordHash = pregameInfo.Hash1;

        // A null or empty hash means no password; any other value turns password mode on.
        if (PasswordHash != null && PasswordHash != String.Empty)
        {
			// Only a new room name resets the unlock state and rewires the input, so each
			// keystroke calls PasswordInputFinished exactly once.
			if (passwordModeSetForRoom != roomName)
			{
				passwordModeSetForRoom = roomName;
				roomPasswordEnabled = true;
				HashSucceeded = false;
				PasswordInput.onValueChanged.RemoveAllListeners();
				PasswordInput.onValueChanged.AddListener((password) =>
				{
					PasswordInputFinished(password);
				});
			}
        }
        else
        {
			passwordModeSetForRoom = string.Empty;
            roomPasswordEnabled = false;
            HashSucceeded = false;
        }

        // The lock icon follows roomPasswordEnabled as set just above.
        if (roomPasswordEnabled)
        {
            SecuredImage.SetActive(true);
        }
        else
        {
            SecuredImage.SetActive(false);
        }

		UpdateTitlePlayers();

        // Only the row whose name matches the shared mark expands; it registers its helicopter
        // details root with PlayMenuGUI before Expand fills the panel.
        if (LastExpandedRoom == RoomName)
        {
            PlayMenuGUI.RegisterHelicopterDetailsRoot(squadChoosingPanel.HelicopterDetailsRoot);
            Expand();
        }
        else
        {
            Reduce();
        }
    }

	void UpdateTitlePlayers()
	{
		// Also rebuilds the title text, since SetPlayers writes the labels as a side effect.
		hasSteamFriends = SetPlayers(Team1Players, Team2Players);
	}

	/// <summary>
	/// Builds the one-line summary: our side first, then "   x   ", then the other, names joined by
	/// ", ", friends in bold and colored. Example: ChoosedNation 2, team1 [A], team2 [B, C] gives
	/// "B, C   x   A". Returns whether any listed name is a Steam friend.
	/// </summary>
	bool SetPlayers(List<string> team1, List<string> team2)
	{
		bool ourTeamListFirst = false;
		if (ChoosedNation == 1)
		{
			ourTeamListFirst = true;
		}

		var teamOurs = ourTeamListFirst ? team1 : team2;
		var teamTheirs = ourTeamListFirst ? team2 : team1;

		bool steamFriendExists = false;

		StringBuilder sb = new StringBuilder();
		for (int i = 0, c = teamOurs.Count; i < c; i++)
		{
			string player = teamOurs[i];
			if (PhotonLauncher.Ref.IsSteamFriend(player))
			{
				steamFriendExists = true;
				player = string.Format("<b><color=#{1}>{0}</color></b>", player, FriendColorHex.ToHexString(false, false));
			}
			sb.Append(player);
			if (i != teamOurs.Count - 1)
				sb.Append(separator);
		}
		// The versus marker only appears when both sides have at least one name.
		if (teamOurs.Count > 0 && teamTheirs.Count > 0)
			sb.Append("   x   ");
		for (int i = 0, c = teamTheirs.Count; i < c; i++)
		{
			string player = teamTheirs[i];
			if (PhotonLauncher.Ref.IsSteamFriend(player))
			{
				steamFriendExists = true;
				player = string.Format("<b><color=#{1}>{0}</color></b>", player, FriendColorHex.ToHexString(false, false));
			}
			sb.Append(player);
			if (i != teamTheirs.Count - 1)
				sb.Append(separator);
		}

		PlayersInsideText.text = sb.ToString();

		// Missions show one count, team1's unless it is empty, then team2's; PvP shows both counts
		// in team order.
		if (isMission)
			PregameSizeText.text = string.Format(Localization.Get("Lobby.Pregame.Versus.PVE"), team1.Count != 0 ? team1.Count : team2.Count);
		else
			PregameSizeText.text = string.Format(Localization.Get("Lobby.Pregame.Versus.PVP"), team1.Count, team2.Count);

		return steamFriendExists;
	}

    /// <summary>
    /// Clears the shared mark only if it points at this room, so another row's expansion survives.
    /// With the mark cleared first, the leave-pregame branch in Reduce no longer matches a
    /// non-empty RoomName, so this only collapses the view.
    /// </summary>
    public void ForceReduce()
    {
        if (LastExpandedRoom == RoomName)
            LastExpandedRoom = String.Empty;
        Reduce();
    }

    /// <summary>
    /// Called on each row with one chosen name: the matching row expands if joinable, every other
    /// row, and a non-joinable match, collapses.
    /// </summary>
    public void ForceExpandOtherwiseReduce(string roName)
    {
        if (RoomName == roName)
        {
            if (CheckIfJoinable(roName))
                ExpandRequested();
            else
                ForceReduce();
        }
        else
        {
            ForceReduce();
        }
    }

    /// <summary>
    /// Assumes the hierarchy row, list parent, list content, scroll rect. Returns a 0..1 vertical
    /// position where 1 is the top. Example: content 2000 high, viewport 500, so 1500 scrollable;
    /// row at y -300 with parent at 0 gives 1 - 300/1500 = 0.8. When the content is no taller than
    /// the viewport the division yields an infinite or negative ratio and Clamp01 pins the result
    /// to 0 or 1.
    /// </summary>
    public float GetVerticalPositionValue()
    {
        var scrollRect = transform.parent.parent.parent.GetComponent<RectTransform>();
        var listContent = transform.parent.parent.GetComponent<RectTransform>();
        var listParent = transform.parent.GetComponent<RectTransform>();
        var myTransform = transform.GetComponent<RectTransform>();
        
        float listTotalHeight = listContent.rect.height - scrollRect.rect.height;
        float listDistanceY = -myTransform.anchoredPosition.y - listParent.anchoredPosition.y;
        float progress = Mathf.Clamp01( 1f - listDistanceY / listTotalHeight);

        return progress;
    }

    /// <summary>
    /// Sets the shared mark but does not call Expand itself; in this class the row grows when
    /// SetParameters next runs and finds the mark.
    /// </summary>
    void ExpandRequested()
    {
        var wasExpanded = LastExpandedRoom == RoomName;
        LastExpandedRoom = RoomName;

        // Already inside this pregame: resync the side from PlayerData, resend helicopters, and
        // count the password as passed. Otherwise auto-join picks a side.
        if (PhotonLauncher.Ref.CurrentPregameName == RoomName)
        {
            ChoosedNation = PlayerData.CurrentTeam;
            PlayMenuGUI.PregameExpanded(squadChoosingPanel.HelicopterDetailsRoot, RoomName); //resend self helos
            HashSucceeded = true;
        }
        else
        {
            PlayMenuGUI.PregameExpanded(squadChoosingPanel.HelicopterDetailsRoot, RoomName);

            AutoJoinProcedure();
        }
    }

    /// <summary>
    /// Leaves the pregame if inside it, then clears the mark and the side. With ChoosedNation at 0,
    /// the title lists team2 first.
    /// </summary>
    void ReduceRequested()
    {
        if (PhotonLauncher.Ref.CurrentPregameName == RoomName)
            PhotonLauncher.Ref.LeavePregame();
        LastExpandedRoom = String.Empty;
        ChoosedNation = 0;
	

		UpdateTitlePlayers();
        PlayMenuGUI.PregameReduced();
        Reduce();
    }

    /// <summary>
    /// Both room types show PregameDetails and the right panel; missions hide the PVP view and left
    /// panel and show the sandbox settings read-only.
    /// </summary>
    void Expand()
    {
        LayoutElement.preferredHeight = SizeExpanded;

		squadChoosingPanel.gameObject.SetActive(true);

        squadChoosingPanel.PregameDetails.gameObject.SetActiveWithTest(true);

        if (isMission)
        {
            squadChoosingPanel.PregameDetails.PVPSettings.gameObject.SetActiveWithTest(false);
            squadChoosingPanel.PregameDetails.LeftPanel.SetActiveWithTest(false);
            squadChoosingPanel.PregameDetails.RightPanel.SetActiveWithTest(true);
            squadChoosingPanel.PregameDetails.PVESettings.gameObject.SetActiveWithTest(true);
            squadChoosingPanel.PregameDetails.PVESettings.ExecuteViewOnlyMode(sandboxSettings);
            // Missions always use the nation stored in the sandbox settings, overriding any
            // earlier choice.
            ChoosedNation = sandboxSettings.NationTeam;
        }
        else
        {
            squadChoosingPanel.PregameDetails.PVESettings.gameObject.SetActiveWithTest(false);
            // pvpSettings stays null until a PVP room has been seen, so the read-only PvP view is
            // filled only when it exists.
            if (pvpSettings != null) {
                squadChoosingPanel.PregameDetails.PVPSettings.SetupPossibleSizes(MapName, true);
                squadChoosingPanel.PregameDetails.PVPSettings.ExecuteViewOnlyMode(pvpSettings);
            }
			squadChoosingPanel.PregameDetails.PVPSettings.gameObject.SetActiveWithTest(true);
			squadChoosingPanel.PregameDetails.LeftPanel.SetActiveWithTest(true);
            squadChoosingPanel.PregameDetails.RightPanel.SetActiveWithTest(true);
            // The password notice is shown only for password-protected PvP rooms.
            squadChoosingPanel.PregamePVPPasswordNoPoints.SetActiveWithTest(IsPasswordProtected);
        }

        RefreshPlayerLists();
        RefreshStartButton();

		// Assigned rather than added, so repeated Expand calls keep a single squad click handler.
		squadChoosingPanel.SmallSquadList.OnSquadClicked = SelectSquad;
		RefreshSquadList();

		// Listeners are cleared each time so repeated expansions do not stack handlers; mission
		// rooms get none, which leaves the side fixed.
		squadChoosingPanel.Nation1Button.onClick.RemoveAllListeners();
		squadChoosingPanel.Nation2Button.onClick.RemoveAllListeners();
		if (!isMission)
		{
			squadChoosingPanel.Nation1Button.onClick.AddListener(() => { SelectNation(1); });
			squadChoosingPanel.Nation2Button.onClick.AddListener(() => { SelectNation(2); });
		}
		RefreshNationButtons();

        KickedPanel.SetActiveWithTest(false);
        PasswordInput.gameObject.SetActiveWithTest(false);
        SelectButton.enabled = true;
        SelectButton.gameObject.SetActiveWithTest(true);
		// Both child objects named "Reduced" and "Expanded" must exist under the select button,
		// otherwise Find returns null and this line throws.
		SelectButton.transform.Find("Reduced").gameObject.SetActive(false);
		SelectButton.transform.Find("Expanded").gameObject.SetActive(true);

        SelectButton.onClick.RemoveAllListeners();
        // In the expanded state the same button collapses the row.
        SelectButton.onClick.AddListener(() => { ReduceRequested(); });

		squadChoosingPanel.CreateNewSquad.onClick.RemoveAllListeners();
		squadChoosingPanel.CreateNewSquad.onClick.AddListener(() =>
		{
			// New squads are created for the room's generation and the currently chosen side.
			PlayMenuGUI.ActiveInstance.CreateNewSquadRequested(BattleGenerations[0], ChoosedNation);

		});
		squadChoosingPanel.SecurePanelRoot.SetActive(false);
    }

    /// <summary>
    /// Public refresh for when pregame details change; requires the squad panel to exist.
    /// </summary>
    public void TriggerUpdateDetails()
    {
        RefreshPlayerLists();
        RefreshStartButton();
    }

    /// <summary>
    /// Leaves the pregame only if this room is still marked expanded and the player is inside it.
    /// </summary>
    void Reduce()
    {
		if (LastExpandedRoom == RoomName && PhotonLauncher.Ref.CurrentPregameName == RoomName)
		{
			Debug.Log("leaving pregame");
			PhotonLauncher.Ref.LeavePregame();
		}

		LayoutElement.preferredHeight = SizeReduced;

        squadChoosingPanel.gameObject.SetActiveWithTest(false);
        squadChoosingPanel.EnterBattlePanel.SetActiveWithTest(false);

        RefreshReducedSelectButton();
    }

    /// <summary>
    /// Coroutine that waits before refreshing, giving the typed password time to settle before the
    /// button state changes.
    /// </summary>
    System.Collections.IEnumerator WaitAndRefreshSelect(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait);
        RefreshReducedSelectButton();
    }

    /// <summary>
    /// A non-joinable room shows KickedPanel. A locked, unpassed password hides the button and
    /// shows the input. Otherwise the button shows its "Reduced" face and expands on click.
    /// </summary>
    void RefreshReducedSelectButton()
    {
        if (CheckIfJoinable(RoomName) == false)
        {
            KickedPanel.SetActiveWithTest(true);
        }
        else
        {
            KickedPanel.SetActiveWithTest(false);

            if (roomPasswordEnabled && !HashSucceeded)
            {
                SelectButton.enabled = false;
                PasswordInput.gameObject.SetActiveWithTest(true);
                SelectButton.gameObject.SetActiveWithTest(false);
            }
            else
            {
				SelectButton.enabled = true;
				PasswordInput.gameObject.SetActiveWithTest(false);
				SelectButton.gameObject.SetActiveWithTest(true);
				SelectButton.transform.Find("Reduced").gameObject.SetActive(true);
				SelectButton.transform.Find("Expanded").gameObject.SetActive(false);
                SelectButton.onClick.RemoveAllListeners();
                SelectButton.onClick.AddListener(() => { ExpandRequested(); });
            }
        }
    }

    /// <summary>
    /// Mission rooms accept only the side already set. With a free slot and a suitable squad the
    /// join is sent. Without a squad, an admin gets an error that refreshes the start button after
    /// 5 seconds and nothing else changes, while anyone else leaves and still has the side recorded
    /// below.
    /// </summary>
    void SelectNation(int nationTeam)
    {
		if (IsMissionRoom && nationTeam != ChoosedNation)
		{
			Debug.Log("tried to join mission room with wrong nation!");
			return;
		}

        if (IsSideHasEnoughSlots(nationTeam))
        {
            if (HasSuitableSquadsFor(nationTeam))
            {
                SendJoinRequest(nationTeam);
            }
            else
            {
                if (IsPregameAdmin())
                {
                    DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSuitableSquad"), true);
                    return;
                }
                else
                {
                    DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSuitableSquad"));
                    SendLeaveRequest();
                }
            }

            // Records the side and refreshes every view that depends on it, in the same order as
            // an initial expansion.
            ChoosedNation = nationTeam;
            RefreshNationButtons();
            RefreshSquadList();
            UpdateTitlePlayers();
            RefreshPlayerLists();
            RefreshStartButton();
        }
        else
        {
            // Admins get the 5 second start-button refresh; others only see the message.
            DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSlotForThisSide"), IsPregameAdmin());
        }
    }

    /// <summary>
    /// The start button appears only for the admin of the pregame the player is inside; others see
    /// a wait message or nothing.
    /// </summary>
    void RefreshStartButton()
    {
        squadChoosingPanel.EnterBattlePanel.SetActiveWithTest(true);

		if (PhotonLauncher.Ref.CurrentPregameName == RoomName)
		{
			if (IsPregameAdmin())
			{
				//is admin and I can start mission if I see these
				if (IsMissionRoom)
				{
					squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.StartBattle").ToUpper();

					squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
					squadChoosingPanel.EnterBattle.onClick.AddListener(() => { OnStartPressed(); });

					squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(true);
					DisplayMessage(Localization.Get("Lobby.Pregame.ReadyToStart"));
				}
				else
				{
					squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.StartBattle").ToUpper();

					squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
					// Compares the head-count gap with what BattleroomPanel allows. Example: 3
					// versus 1 with an allowance of 1 gives a gap of 2, so the button is hidden
					// unless the room is password-protected.
					var allowedByEvent = Mathf.Abs(GetAmountOfPlayers(1) - GetAmountOfPlayers(2)) <= BattleroomPanel.GetAllowedTeamDifference(GetAmountOfPlayers(1), GetAmountOfPlayers(2));
					if (!IsPasswordProtected && !allowedByEvent)
					{
						squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(false);
						DisplayMessage(Localization.Get("Lobby.Pregame.Error.TeamDisadvantage"));
					}
					else
					{
						squadChoosingPanel.EnterBattle.onClick.AddListener(() => { OnStartPressed(); });

						squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(true);
						DisplayMessage(Localization.Get("Lobby.Pregame.ReadyToStart"));
					}
				}
			}
			else
			{
				squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(false);
				DisplayMessage(Localization.Get("Lobby.Pregame.WaitForStart"));
			}
		}
		else
		{
			squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(false);
		}
    }

    void OnStartPressed()
    {
        PhotonLauncher.Ref.PregameRequestStart();
    }

    /// <summary>
    /// Stores the squad as current in PlayerData; the helicopter model list is sent only while the
    /// player is inside this pregame.
    /// </summary>
    void SelectSquad(SquadData squad)
    {
		PlayerData.SetCurrentSquad(squad);
        RefreshSquadList();

        if (PhotonLauncher.Ref.CurrentPregameName == RoomName)
        {
            PhotonLauncher.Ref.PregameRequestHelicopterListUpdate(squad.Helicopters.ConvertAll((hel) => hel.Model));
        }
    }

    /// <summary>
    /// Each nation button's "Active" child marks the chosen side; with ChoosedNation 0 neither is
    /// lit.
    /// </summary>
    void RefreshNationButtons()
    {
		squadChoosingPanel.Nation1Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == 1);
		squadChoosingPanel.Nation2Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == 2);
    }

    void RefreshSquadList()
    {
        squadChoosingPanel.SmallSquadList.UpdateSquadList(ChoosedNation, BattleGenerations, true, null, false);
    }

    Sprite GetMapImage(string mapName)
    {
        return GameData.GetMapPicture(mapName);
    }

    /// <summary>
    /// Compares the local Steam ID with the room's kick list.
    /// </summary>
    bool IsPlayerKicked(PregameRoom pregameRoom)
    {
        var steamId = PhotonLauncher.Ref.GetSteamIdString();
        return pregameRoom.IsSteamIdKicked(steamId);
    }

	string passwordHash = string.Empty;
	string PasswordHash { get { return passwordHash; } set { passwordHash = value; } }

	/// <summary>
	/// Wired to onValueChanged, so it runs on every keystroke. A match unlocks the room; a mismatch
	/// leaves HashSucceeded unchanged. Each call starts its own 0.5 second refresh.
	/// </summary>
	void PasswordInputFinished(string passwordInput)
	{
		if (roomPasswordEnabled)
		{
			if (passwordInput == passwordHash)
			{
				HashSucceeded = true;
			}
			StartCoroutine(WaitAndRefreshSelect(0.5f));
		}
	}

	/// <summary>
	/// Missions have only the fixed side. PvP sides hold MaxSize / 2 each with integer division,
	/// e.g. MaxSize 8 gives 4 per side and 7 gives 3.
	/// </summary>
	bool IsSideHasEnoughSlots(int side)
    {
        if (IsMissionRoom)
        {
            return side == ChoosedNation;
        }
        else
        {
            return GetAmountOfPlayers(side) < RoomInfo.MaxSize / 2;
        }
    }

    /// <summary>
    /// Missions try the sandbox side with the whole MaxSize as capacity. PvP collects sides with
    /// room and tries them, least populated first, until one has a suitable squad.
    /// </summary>
    public void AutoJoinProcedure()
    {
        if (IsMissionRoom)
        {
			int controlledNation = sandboxSettings.NationTeam;

            if (GetAmountOfPlayers(controlledNation) < RoomInfo.MaxSize)
            {
                if (HasSuitableSquadsFor(controlledNation))
                {
                    SendJoinRequest(controlledNation);
                }
                else
                {
                    ChoosedNation = controlledNation;
                    DisplayMessage( Localization.Get("Lobby.Pregame.Error.NoSuitableSquad"));
                }
            }
            else
            {
                ChoosedNation = controlledNation;
                DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSlotInPregame"));
            }
            //if we can join we are fine, dont need to do anything, GUIs are ready
        }
        else
        {
            List<int> sidesOrganized = new List<int>();
            if (GetAmountOfPlayers(1) < RoomInfo.MaxSize / 2)
                sidesOrganized.Add(1);
            if (GetAmountOfPlayers(2) < RoomInfo.MaxSize / 2)
                sidesOrganized.Add(2);

            if (sidesOrganized.Count == 0)
            {
                // Range with int bounds excludes the maximum, so this picks 1 or 2 only so the
                // views have a side to show.
                ChoosedNation = UnityEngine.Random.Range(1, 3);
                DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSlotInPregame"));
            }
            else
            {
                int selectedNation = 1;
                bool playerHasASuitableSquad = false;
                // Sorted by ascending player count, so the emptier side is tried first.
                sidesOrganized.Sort((s1, s2) => GetAmountOfPlayers(s1).CompareTo(GetAmountOfPlayers(s2)));
                while (sidesOrganized.Count > 0)
                {
                    selectedNation = sidesOrganized[0];
                    if (HasSuitableSquadsFor(selectedNation))
                    {
                        playerHasASuitableSquad = true;
                        SendJoinRequest(selectedNation);
                        break;
                    }
                    else
                    {
                        sidesOrganized.Remove(selectedNation);
                    }
                }
                // When no side had a suitable squad, this is the last side removed from the list.
                ChoosedNation = selectedNation;

                if (!playerHasASuitableSquad)
                {
                    DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSuitableSquad"));
                }
            }
        }

        RefreshNationButtons();
        RefreshSquadList();
    }

    /// <summary>
    /// Any side other than 1 or 2 counts as empty.
    /// </summary>
    int GetAmountOfPlayers(int side)
    {
        if (side == 1)
            return Team1Players.Count;
        else if (side == 2)
            return Team2Players.Count;
        else
            return 0;
    }

    /// <summary>
    /// Counts the player's squads for the side at the room's generation; zero means joining that
    /// side is refused.
    /// </summary>
    bool HasSuitableSquadsFor(int side)
    {
        var battleGeneration = BattleGenerations[0];
        var count = PlayerData.GetSquadCountFor(side, battleGeneration, true);

        return count > 0;
    }

    /// <summary>
    /// The refresh is scheduled by method name through Invoke, so renaming RefreshStartButton
    /// silently stops it.
    /// </summary>
    void DisplayMessage(string error, bool refresh = false)
    {
        squadChoosingPanel.ErrorText.text = error;
        if (refresh)
            Invoke("RefreshStartButton", 5f);
    }

    void SendLeaveRequest()
    {
        PhotonLauncher.Ref.LeavePregame();
    }

    void SendJoinRequest(int side)
    {
        PhotonLauncher.Ref.JoinPregame(RoomName, side);
        DisplayMessage(Localization.Get("Lobby.Pregame.JoiningSide"));
    }

    /// <summary>
    /// Inside this pregame the live profiles with roles and kick buttons are used; otherwise only
    /// the names from the room listing.
    /// </summary>
    void RefreshPlayerLists()
    {
        if (PhotonLauncher.Ref.CurrentPregameName == RoomName)
        {
            FillWithDetails(PhotonLauncher.Ref.PregameDetails);
        }
        else
        {
            FillForView();
        }
    }

    /// <summary>
    /// Empty when no details exist; IsPregameAdmin then compares that empty value with the local
    /// Steam ID.
    /// </summary>
    string GetAdminSteamId()
    {
        if (PhotonLauncher.Ref.PregameDetails == null)
            return string.Empty;
        return PhotonLauncher.Ref.PregameDetails.BossId;
    }

    string GetOwnSteamId()
    {
        return PhotonLauncher.Ref.GetSteamIdString();
    }

    bool IsPregameAdmin()
    {
        return GetAdminSteamId() == GetOwnSteamId();
    }

    /// <summary>
    /// Our side goes on the right; ChoosedNation 1 means team1, anything else team2. Missions use
    /// the whole MaxSize for one side, PvP half per side.
    /// </summary>
    public void FillForView() {
		if (IsMissionRoom)
        {
            if (ChoosedNation == 1)
		    {
                FillPVESideOnlyView(RoomInfo.MaxSize, Team1Players);
		    }
		    else
		    {
                FillPVESideOnlyView(RoomInfo.MaxSize, Team2Players);
            }
		}
		else
        {
            Debug.Log("FillForView PVP, ChoosedNation = " + ChoosedNation);
            if (ChoosedNation == 1)
            {
                FillPVPSidesOnlyView(RoomInfo.MaxSize / 2, Team1Players, Team2Players);                
            }
            else
			{
                FillPVPSidesOnlyView(RoomInfo.MaxSize / 2, Team2Players, Team1Players);
            }
		}
    }

		/// <summary>
		/// The right side is offered ChoosedNation for empty-slot clicks and the left the other
		/// side. With ChoosedNation 0 the right slots get no listener and the left ones join side
		/// 1.
		/// </summary>
		public void FillPVPSidesOnlyView(int MaxSize, List<string> team1, List<string> team2)
	{
        var details = squadChoosingPanel.PregameDetails;


        FillSideWithNames(
            details.RightTeamRoot,
            details.RightPanelPlayer,
            details.RightPanelSlot,
            MaxSize,
            team1,
            ChoosedNation);


        int Swapped = (ChoosedNation == 1) ? 2 : 1;


        FillSideWithNames(
            details.LeftTeamRoot,
            details.LeftPanelPlayer,
            details.LeftPanelSlot,
            MaxSize,
            team2,
            Swapped);
	}

	
	public void FillPVESideOnlyView(int MaxSize, List<string> players)
	{
        var details = squadChoosingPanel.PregameDetails;

        FillSideWithNames(
            details.RightTeamRoot,
            details.RightPanelPlayer,
            details.RightPanelSlot,
            MaxSize,
            players);
	}

    /// <summary>
    /// Reuses pooled widgets: participant rows grow to at least the name count and extras are
    /// hidden; MaxSize minus the name count empty slots are shown and moved after the players. If
    /// names exceed MaxSize, no slots show.
    /// </summary>
    void FillSideWithNames(Transform side, LobbyParticipantGUI player, LobbyEmptySlot slot, int MaxSize, List<string> names, int joinSide = 0)
    {
        var participants = GetParticipantList(side, player, names.Count);
        var emptyslots = GetEmptySlots(side, slot, MaxSize - names.Count);

        for (int i = 0, c = participants.Count; i < c; i++)
        {
            var participant = participants[i];

            if (names.Count > i)
            {
                participant.OnlyName(names[i]);
                participant.gameObject.SetActiveWithTest(true);
            }
            else
            {
                participant.gameObject.SetActiveWithTest(false);
            }
        }

        int activeEmptySlotCount = MaxSize - names.Count;
        for (int i = 0, c = emptyslots.Count; i < c; i++)
        {
            emptyslots[i].hiddenButton.onClick.RemoveAllListeners();
            if (i < activeEmptySlotCount)
            {
                emptyslots[i].gameObject.SetActiveWithTest(true);
                if (joinSide != 0)
                    emptyslots[i].hiddenButton.onClick.AddListener(() => { OnJoinSideRequested(joinSide); });
            }
            else
            {
                emptyslots[i].gameObject.SetActiveWithTest(false);
            }

            emptyslots[i].transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Pools keyed by parent transform. The first request for a parent destroys its existing
    /// children, so participants must be fetched before empty slots for that parent, as both fill
    /// methods do; otherwise freshly spawned slots would be destroyed.
    /// </summary>
    Dictionary<Transform, List<LobbyParticipantGUI>> participantEntries = new Dictionary<Transform, List<LobbyParticipantGUI>>();
    List<LobbyParticipantGUI> GetParticipantList(Transform side, LobbyParticipantGUI player, int minAmount)
    {
        List<LobbyParticipantGUI> entry;
        if (!participantEntries.ContainsKey(side))
        {
            entry = new List<LobbyParticipantGUI>();
            participantEntries.Add(side, entry);
            ClearChildren(side);
        }

        entry = participantEntries[side];
        if (entry.Count < minAmount)
        {
            for (int i = minAmount - entry.Count; i > 0; i--)
            {
                entry.Add(player.Spawn<LobbyParticipantGUI>(side));
            }
        }

        return entry;
    }

    Dictionary<Transform, List<LobbyEmptySlot>> emptyEntries = new Dictionary<Transform, List<LobbyEmptySlot>>();
    /// <summary>
    /// Unlike the participant pool, the first request here clears nothing and new slots are placed
    /// last under the parent.
    /// </summary>
    List<LobbyEmptySlot> GetEmptySlots(Transform side, LobbyEmptySlot slot, int minAmount)
    {
        List<LobbyEmptySlot> entry;
        if (!emptyEntries.ContainsKey(side))
        {
            entry = new List<LobbyEmptySlot>();
            emptyEntries.Add(side, entry);
        }

        entry = emptyEntries[side];
        if (entry.Count < minAmount)
        {
            for (int i = minAmount - entry.Count; i > 0; i--)
            {
                var spawn = slot.Spawn<LobbyEmptySlot>(side);
                spawn.transform.SetAsLastSibling();
                entry.Add(spawn);
            }
        }

        return entry;
    }

    /// <summary>
    /// Picks each row's role: self and admin, self, admin, or a regular player. Regular rows get a
    /// kick callback only when the local player is the admin. Empty slots follow the same rules as
    /// FillSideWithNames.
    /// </summary>
    void FillSideWithProfiles(Transform side, LobbyParticipantGUI player, LobbyEmptySlot slot, int MaxSize, List<PregameProfile> profiles, int emptySlotTeam = 0)
    {
        var participants = GetParticipantList(side, player, profiles.Count);
        var emptyslots   = GetEmptySlots(side, slot, MaxSize - profiles.Count);

        for (int i = 0, c = participants.Count; i < c; i++)
        {
            var participant = participants[i];

            if (profiles.Count > i)
            {
                var profile = profiles[i];

                if (profiles[i].SteamId == GetOwnSteamId())
                {
                    if (profiles[i].SteamId == GetAdminSteamId())
                    {
                        participant.OnlySelfAdmin(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested);
                    }
                    else
                    {
                        participant.OnlySelf(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested);
                    }
                }
                else if(profiles[i].SteamId == GetAdminSteamId())
				{
					participant.OnlyAdmin(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested);
				}
                else
				{
                    if (IsPregameAdmin())
                    {
                        participant.OnlyRegular(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested, OnKickRequested);
                    }
                    else
                    {
                        participant.OnlyRegular(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested, null);
                    }
                }
                participant.gameObject.SetActiveWithTest(true);
            }
            else
            {
                participant.gameObject.SetActiveWithTest(false);
            }
        }

        int activeEmptySlotCount = MaxSize - profiles.Count;
        for (int i = 0, c = emptyslots.Count; i < c; i++)
        {
            emptyslots[i].hiddenButton.onClick.RemoveAllListeners();
            if (i < activeEmptySlotCount)
            {
                emptyslots[i].gameObject.SetActiveWithTest(true);
                if(emptySlotTeam != 0)
                    emptyslots[i].hiddenButton.onClick.AddListener(() => { OnJoinSideRequested(emptySlotTeam); });
            }
            else
            {
                emptyslots[i].gameObject.SetActiveWithTest(false);
            }

            emptyslots[i].transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Same side mapping as FillForView, but filled with the live profiles from the joined pregame.
    /// </summary>
    public void FillWithDetails(PregameRoomDetails details)
    {
        if (IsMissionRoom)
        {
            if (ChoosedNation == 1)
                FillPVESide(RoomInfo.MaxSize, details.team1);
            else
                FillPVESide(RoomInfo.MaxSize, details.team2);
        }
        else
        {
            if (ChoosedNation == 1)
                FillPVPSides(RoomInfo.MaxSize / 2, details.team1, details.team2);
            else
                FillPVPSides(RoomInfo.MaxSize / 2, details.team2, details.team1);
        }
    }

    /// <summary>
    /// The right side, ours, gets no join team, so clicking its empty slots does nothing; the left
    /// side offers the other team.
    /// </summary>
    public void FillPVPSides(int MaxSize, List<PregameProfile> profiles1, List<PregameProfile> profiles2)
    {
        var details = squadChoosingPanel.PregameDetails;

        //ChoosedNation may be 0 here for a little amount of time, but it's fine.
        FillSideWithProfiles(
            details.RightTeamRoot,
            details.RightPanelPlayer,
            details.RightPanelSlot,
            MaxSize,
            profiles1);
        
        int Swapped = (ChoosedNation == 1) ? 2 : 1;

        FillSideWithProfiles(
            details.LeftTeamRoot,
            details.LeftPanelPlayer,
            details.LeftPanelSlot,
            MaxSize,
            profiles2, Swapped);
    }

    public void FillPVESide(int MaxSize, List<PregameProfile> profiles)
    {
        var details = squadChoosingPanel.PregameDetails;

        FillSideWithProfiles(
            details.RightTeamRoot,
            details.RightPanelPlayer,
            details.RightPanelSlot,
            MaxSize,
            profiles);
    }

    /// <summary>
    /// GetProfileFor also reports the profile's side through the out parameter, which the profile
    /// view receives with the name.
    /// </summary>
    void OnProfileRequested(string steamId)
    {
        Debug.Log("OnProfileRequested for " + steamId);
		int side = 0;
        var profile = PhotonLauncher.Ref.PregameDetails.GetProfileFor(steamId, out side);
		squadChoosingPanel.ShowProfile.UpdateProfile(steamId, side, profile.Name);
        squadChoosingPanel.ShowProfile.gameObject.SetActiveWithTest(true);
    }

    /// <summary>
    /// Only sent to the server; the lists change when new pregame details arrive and
    /// TriggerUpdateDetails or a refill runs.
    /// </summary>
    void OnKickRequested(string steamId)
    {
        Debug.Log("OnKickRequested for " + steamId );
        PhotonLauncher.Ref.PregameRequestKick(steamId);
    }

    /// <summary>
    /// Empty-slot clicks end here; after skipping 0 and the side already held, SelectNation runs
    /// the usual slot and squad checks.
    /// </summary>
    void OnJoinSideRequested(int desiredTeam)
    {
        // No empty team provided
        if (desiredTeam == 0)
            return;

        // I am in the desired team, ignore
        if (PhotonLauncher.Ref.PregameDetails != null && PhotonLauncher.Ref.PregameDetails.GetSideFor(GetOwnSteamId()) == desiredTeam)
            return;

        SelectNation(desiredTeam);
    }

    /// <summary>
    /// Runs backwards from the last child; Unity's Destroy takes effect at the end of the frame, so
    /// childCount stays the same during the loop.
    /// </summary>
    protected void ClearChildren(Transform from)
    {
        for (int i = from.childCount - 1; i >= 0; i--)
            Destroy(from.GetChild(i).gameObject);
    }
}
