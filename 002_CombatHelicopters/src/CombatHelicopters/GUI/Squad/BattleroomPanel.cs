/*
 * Shows one joinable room in the lobby list and lets the player pick a team and squad before
 * joining it. SetParameters reads the room's custom properties into fields and texts, then calls
 * Expand or Reduce depending on whether the static LastExpandedRoom names this room, so only one
 * panel in the list is expanded at a time. Expand fills a lazily spawned squad-choosing panel and
 * wires its buttons. Each team or squad change re-runs RefreshEnterBattle, whose checks decide
 * whether the join button shows. Pressing it raises the static OnJoinPressed with this panel.
 * ChoosedNation decides which player list counts as friends, which squads are listed and which
 * side the join checks use.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon.LoadBalancing;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.HUD;
using CombatHelicopters.HeliborneCommon.Utils;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
namespace CombatHelicopters.GUI.Squad
{
	public class BattleroomPanel : HeliborneCommon.Utils.ModernBehaviour.GUIBehaviour 
	{
        [Space(10)] [SerializeField] private Image MapImage = null;
        [SerializeField] private Text MapNameText = null;
        [SerializeField] private Text GameNameText = null;
        [SerializeField] private GameObject SecuredImage = null;
        [SerializeField] private Button SelectButton = null;
        [SerializeField] private InputField PasswordInput = null;
        [SerializeField] private Transform SquadChoosingPanelRoot = null;
        [SerializeField] private GameObject SquadChoosingPanelPrefab = null;
        [SerializeField] private LayoutElement LayoutElement = null;
        [SerializeField] private Text StatusText = null;
        [SerializeField] private GenerationUISpawner GenerationsSpawner = null;
        [SerializeField] private GameObject ReducedPlayers = null;
        [SerializeField] private Text Team1Text = null;
        [SerializeField] private Text Team2Text = null;
        [SerializeField] private Color FriendColorHex;
        [SerializeField] private Image ReducedTeam1Nation = null;
        [SerializeField] private Image ReducedTeam2Nation = null;
        [SerializeField] private GameObject ExpandedPlayers = null;
        [SerializeField] private Text FriendsText = null;
        [SerializeField] private Text EnemiesText = null;
        [SerializeField] private Text BattleSizeText = null;
        [SerializeField] private Text TimeLeftText = null;
        [SerializeField] private Image ExpandedTeam1Pic = null;
        [SerializeField] private Image ExpandedTeam2Pic = null;
        [SerializeField] private Sprite Nation1Pic = null;
        [SerializeField] private Sprite Nation2Pic = null;
        [SerializeField] private Sprite[] NationSprites = null;


		/// <summary>
		/// Preferred heights of the LayoutElement for the collapsed and expanded states; Expand and
		/// Reduce switch between them.
		/// </summary>
		[SerializeField] public float SizeReduced = 150;
		[SerializeField] public float SizeExpanded = 650;

		private SquadChoosingPanel squadChoosingPanel;
		private RoomInfo RoomInfo;
		/// <summary>
		/// Team the local player would join. Unknown until Expand picks one or a mission fixes it;
		/// while Unknown, the checks and player texts treat Team2 as the player's side.
		/// </summary>
		private EnhancedNationTeam ChoosedNation;
		List<int> BattleGenerations;
	
		private readonly List<string> Team1Players = new List<string>();
		private readonly List<string> Team2Players = new List<string>();
        /// <summary>
        /// Room name for which the password listener was last set up, so repeated refreshes of the
        /// same room keep HashSucceeded and do not rewire the input.
        /// </summary>
        private string passwordModeSetForRoom = "";
        private bool roomPasswordEnabled;
        private string Team1Hash = "";
        private string Team2Hash = "";
        private bool HashSucceeded;
        private bool hasSteamFriends;

        public string MapName { get; private set; }
        public string ModeName { get; private set; }
        public string RoomName { get; private set; }
        private bool isMission;
        public bool IsMissionRoom => isMission;
        public bool AtLeastOneSteamFriendInRoom => hasSteamFriends;
        public bool IsPasswordProtected => roomPasswordEnabled;
        public bool WasPasswordUnlocked => HashSucceeded;

        /// <summary>
        /// Shared by every panel; an empty string means no room is expanded.
        /// </summary>
        public static string LastExpandedRoom = "";
        /// <summary>
        /// Starts as an empty delegate, so invoking it with no subscribers does not throw.
        /// </summary>
        public static System.Action<BattleroomPanel> OnJoinPressed = delegate {  };

        [System.Serializable]
        public class MapImageParameters
        {
            public string MapName;
            public Sprite MapImage;
        }

        private void OnEnable()
        {
            // Re-syncs the squad list and join state only for the panel that was expanded and has
            // already been set up.
            if (RoomName != "" && squadChoosingPanel != null && LastExpandedRoom == RoomName)
            {
                RefreshSquadList();
                RefreshEnterBattle();
            }
        }

        private void OnDisable()
        {
	        
        }

        public void JoinBattleButtonPressed()
        {
            // The join button is hidden before the event is raised, so it stays hidden until
            // RefreshEnterBattle runs again.
            squadChoosingPanel.EnterBattle.gameObject.SetActive(false);
	        OnJoinPressed(this);
        }

        public void ResetParameters()
        {
	        // Re-applies the stored room data; SetParameters must have run before, or RoomInfo is
	        // null.
	        SetParameters(RoomName, RoomInfo);
        }

        /// <summary>
        /// Room names for which sandboxSettings and pvpSettings were last built; the settings are
        /// rebuilt only when the room changes.
        /// </summary>
        private string lastRoomNameCoopSettings = "";
        private string lastRoomNamePvPSettings = "";
        private PlayerData.SandboxMissionSettings sandboxSettings;
        private PlayerData.PvPMissionSettings pvpSettings;
        
        public void SetParameters(string roomName, RoomInfo ri)
        {
	        // The squad-choosing panel is spawned once per list entry and starts hidden with its
	        // pregame details off; later calls reuse it.
	        if (squadChoosingPanel == null)
	        {
		        squadChoosingPanel = SquadChoosingPanelPrefab.Spawn(SquadChoosingPanelRoot).GetComponent<SquadChoosingPanel>();
		        squadChoosingPanel.gameObject.SetActive(false);
		        squadChoosingPanel.PregameDetails.gameObject.SetActive(false);
	        }
	        
	        RoomInfo = ri;
	        MapName = (string)ri.CustomProperties["ma"];
	        ModeName = (string)ri.CustomProperties["mo"];
	       
	        RoomName = roomName;

	        // A non-null "c" entry marks a mission room. Its settings come from that int array and
	        // fix the player's team.
	        if (ri.CustomProperties.ContainsKey("c") && ri.CustomProperties["c"] != null) 
	        {
		        isMission = true;

		        if (lastRoomNameCoopSettings != RoomName)
		        {
			        lastRoomNameCoopSettings = RoomName;
			        sandboxSettings = new PlayerData.SandboxMissionSettings(MapName, ModeName, (int[]) ri.CustomProperties["c"]); 
		        }
		        ChoosedNation = sandboxSettings.NationTeam;
	        }
	        else
	        {
		        // "p" settings are built only when the entry is present and the room differs from
		        // the last one built for.
		        if (ri.CustomProperties.ContainsKey("p") && ri.CustomProperties["p"] != null && RoomName != lastRoomNamePvPSettings) 
		        {
			        lastRoomNamePvPSettings = RoomName;
			        pvpSettings = new PlayerData.PvPMissionSettings(MapName, ModeName, (int[]) ri.CustomProperties["p"]);
		        }
		        isMission = false;
	        }

	        GameNameText.text = Localization.Get("GameMode." + ModeName);
	        MapNameText.text = Localization.Get("Lobby.Map."+MapName);
	        MapImage.sprite = GetMapImage(MapName);

	        // "g" must hold an int array. The cast and list constructor throw if it is missing,
	        // and the create-squad button later reads its first entry.
	        BattleGenerations = new List<int>((int[]) ri.CustomProperties["g"]);

	        GenerationsSpawner.SetGenerationIcons(BattleGenerations, true);

	        // A null "timer" value becomes -1 and shows "--". Otherwise seconds become whole
	        // minutes, e.g. 125 gives "2".
	        int t = (int)(ri.CustomProperties["timer"] ?? -1);
	        TimeLeftText.text =
		        string.Format(Localization.Get("Lobby.Squad.MapList.TimeLeft"),
			        t == -1 ? "--" : (t / 60).ToString());

	        // Each team list joins the "t" array with the "r" array of the same number; either may
	        // be absent or null.
	        Team1Players.Clear();
	        if (ri.CustomProperties.ContainsKey("t1") && ri.CustomProperties["t1"] != null)
		        Team1Players.AddRange((string[])ri.CustomProperties["t1"]);
	        if (ri.CustomProperties.ContainsKey("r1") && ri.CustomProperties["r1"] != null) 
		        Team1Players.AddRange((string[])ri.CustomProperties["r1"]);
			
	        Team2Players.Clear();
	        if (ri.CustomProperties.ContainsKey("t2") && ri.CustomProperties["t2"] != null)
		        Team2Players.AddRange((string[])ri.CustomProperties["t2"]);
	        if (ri.CustomProperties.ContainsKey("r2") && ri.CustomProperties["r2"] != null) 
		        Team2Players.AddRange((string[])ri.CustomProperties["r2"]);
	        
	        // A non-empty "h1" turns on password mode. The typed text is later compared with this
	        // string as is.
	        Team1Hash = (string)ri.CustomProperties["h1"] ?? "";

	        if (Team1Hash != "")
	        {
		        // Listener and flags are reset only when the room changes, so a password already
		        // matched stays accepted across refreshes.
		        if (passwordModeSetForRoom != roomName)
		        {
			        passwordModeSetForRoom = roomName;

			        roomPasswordEnabled = true;
			        HashSucceeded = false;
			        PasswordInput.onValueChanged.RemoveAllListeners();
			        PasswordInput.onValueChanged.AddListener((string password) =>
			        {
				        PasswordInputFinished(password);
			        });
		        }
	        }
	        else
	        {
		        passwordModeSetForRoom = "";
		        roomPasswordEnabled = false;
		        HashSucceeded = false;
	        }

	        if (roomPasswordEnabled)
	        {
		        SecuredImage.SetActive(true);
	        }
	        else
	        {
		        SecuredImage.SetActive(false);
	        }

	        UpdatePlayers();

	        // Expanded state survives list rebuilds through the static name; the expanded panel
	        // also hands its helicopter details root to PlayMenuGUI.
	        if (LastExpandedRoom == RoomName)
	        {
		        PlayMenuGUI.RegisterHelicopterDetailsRoot(squadChoosingPanel.HelicopterDetailsRoot);
		        Expand();
	        }
	        else
		        Reduce();
        }

        public void ForceReduce()
        {
	        Reduce();
        }

        public void ForceExpandOtherwiseReduce(string roName)
        {
	        // ExpandRequested only records the room and notifies PlayMenuGUI; it does not call
	        // Expand itself.
	        if (RoomName == roName) ExpandRequested();
	        else ForceReduce();
        }
        
	    /// <summary>
	    /// Returns a 0–1 scroll value for this entry, built from the parent, grandparent and
	    /// great-grandparent RectTransforms. For example, content 1000 high in a 400-high root
	    /// leaves 600 of scroll; an entry 150 down gives 1 - 150/600 = 0.75.
	    /// </summary>
	    public float GetVerticalPositionValue()
	    {
		    RectTransform rootRect = transform.parent.parent.parent.GetComponent<RectTransform>();
		    RectTransform contentRect = transform.parent.parent.GetComponent<RectTransform>();
		    RectTransform vertlayoutRect = transform.parent.GetComponent<RectTransform>();
		    RectTransform rect = transform.GetComponent<RectTransform>();
		    
		    // Calculate values
		    float contentBlank = contentRect.rect.height - rootRect.rect.height;
		    float battleroomPositionInVertlayout = -rect.anchoredPosition.y - vertlayoutRect.anchoredPosition.y;
		    return Mathf.Clamp01(1 - battleroomPositionInVertlayout / contentBlank);
	    }

	    private void ExpandRequested()
	    {
		    LastExpandedRoom = RoomName;
		    // PlayMenuGUI is told the room name and this panel's details root when expansion is
		    // requested.
		    PlayMenuGUI.BattleroomExpanded(squadChoosingPanel.HelicopterDetailsRoot, RoomName);
	    }

	    private void ReduceRequested()
	    {
		    LastExpandedRoom = "";
		    ChoosedNation = EnhancedNationTeam.Unknown; // reset nation in case user switched filter nation now and want to be other nation in battleroom
		    // LastExpandedRoom is cleared first so UpdatePlayers switches to the reduced player
		    // view before the panel collapses.
		    UpdatePlayers();
		    PlayMenuGUI.BattleroomReduced();
		    Reduce();
	    }

	    void Expand()
	    {
		    LayoutElement.preferredHeight = SizeExpanded;
		    squadChoosingPanel.gameObject.SetActive(true);
		    // Only one settings view is shown: sandbox for mission rooms, PvP otherwise, both
		    // read-only.
		    squadChoosingPanel.SandboxSettings.gameObject.SetActive(isMission);
		    squadChoosingPanel.PvPSettings.gameObject.SetActive(!isMission);
		    if (isMission)
		    {
			    squadChoosingPanel.SandboxSettings.ExecuteViewOnlyMode(sandboxSettings);
			    ChoosedNation = sandboxSettings.NationTeam;
		    }
		    else
		    {
			    if (pvpSettings != null)
			    {
				    squadChoosingPanel.PvPSettings.SetupPossibleSizes(MapName, true);
				    squadChoosingPanel.PvPSettings.ExecuteViewOnlyMode(pvpSettings);
			    }

			    // With no team chosen yet, the smaller team is picked; 3 against 5 in Team1 and
			    // Team2 gives TeamA. On a tie Random.Range(1, 3) returns 1 or 2, which is cast to
			    // the enum.
			    if (ChoosedNation == EnhancedNationTeam.Unknown)
			    {
				    if (Team2Players.Count > Team1Players.Count)
					    ChoosedNation = EnhancedNationTeam.TeamA;
				    else if (Team1Players.Count > Team2Players.Count)
					    ChoosedNation = EnhancedNationTeam.TeamB;
				    else 
					    ChoosedNation = (EnhancedNationTeam)Random.Range(1, 3);
			    }

			    squadChoosingPanel.PVPPasswordNoPoints.SetActive(IsPasswordProtected);
		    }

		    // Clicking a squad in the small list goes to SelectSquad, which stores it and
		    // re-validates joining.
		    squadChoosingPanel.SmallSquadList.OnSquadClicked = SelectSquad;
		    RefreshSquadList();

		    // Listeners are cleared every time Expand runs so they do not stack. Mission rooms get
		    // none back, which leaves the nation buttons inert.
		    squadChoosingPanel.Nation1Button.onClick.RemoveAllListeners();
		    squadChoosingPanel.Nation2Button.onClick.RemoveAllListeners();
		    if (!isMission)
		    {
			    squadChoosingPanel.Nation1Button.onClick.AddListener(() => SelectNation(EnhancedNationTeam.TeamA));
			    squadChoosingPanel.Nation2Button.onClick.AddListener(() => SelectNation(EnhancedNationTeam.TeamB));
		    }

		    RefreshNationButtons();

		    // In the expanded state the select button shows its "Expanded" child and collapses the
		    // panel when clicked.
		    SelectButton.enabled = true;
		    PasswordInput.gameObject.SetActive(false);
		    SelectButton.gameObject.SetActive(true);
		    SelectButton.transform.Find("Reduced").gameObject.SetActive(false);
		    SelectButton.transform.Find("Expanded").gameObject.SetActive(true);
		    SelectButton.onClick.RemoveAllListeners();
		    SelectButton.onClick.AddListener(() => ReduceRequested());
            
		    RefreshEnterBattle();

		    squadChoosingPanel.CreateNewSquad.onClick.RemoveAllListeners();
		    squadChoosingPanel.CreateNewSquad.onClick.AddListener(() => {
			    // New squads are created for the room's first listed generation and the currently
			    // chosen team.
			    PlayMenuGUI.ActiveInstance.CreateNewSquadRequested(BattleGenerations[0], ChoosedNation);
		    });
		    
		    squadChoosingPanel.SecurePanelRoot.SetActive(false);
        }

	    void Reduce()
	    {
            LayoutElement.preferredHeight = SizeReduced;
            squadChoosingPanel.gameObject.SetActive(false);
		    squadChoosingPanel.EnterBattlePanel.SetActive(false);
		    // After collapsing, the select button shows either the password field or an expand
		    // action.
		    RefreshSelectButton();
        }

        void RefreshSelectButton()
        {
	        // While the room is password-protected and no match has been typed, only the password
	        // field is shown, so the panel cannot be expanded.
	        if (roomPasswordEnabled && !HashSucceeded)
	        {
		        SelectButton.enabled = false;
		        PasswordInput.gameObject.SetActive(true);
		        SelectButton.gameObject.SetActive(false);
	        }
	        else
	        {
		        SelectButton.enabled = true;
		        PasswordInput.gameObject.SetActive(false);
		        SelectButton.gameObject.SetActive(true);
		        SelectButton.transform.Find("Reduced").gameObject.SetActive(true);
		        SelectButton.transform.Find("Expanded").gameObject.SetActive(false);
		        SelectButton.onClick.RemoveAllListeners();
		        SelectButton.onClick.AddListener(() => ExpandRequested());
	        }
        }

        /// <summary>
        /// A team change refreshes every view that depends on ChoosedNation: nation buttons, squad
        /// list, friend and enemy texts, and the join check.
        /// </summary>
        void SelectNation(EnhancedNationTeam nationTeam) {
            ChoosedNation = nationTeam;
            RefreshNationButtons();
            RefreshSquadList();
            UpdatePlayers();
            RefreshEnterBattle();
        }

        void SelectSquad(SquadData squad)
        {
	        // The chosen squad becomes the global current squad, which UpdateErrorText then
	        // checks.
	        PlayerData.SetCurrentSquad(squad);
	        RefreshSquadList();
	        RefreshEnterBattle();
        }

        void RefreshNationButtons() {
            // With ChoosedNation Unknown, neither button shows its "Active" child.
            squadChoosingPanel.Nation1Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == EnhancedNationTeam.TeamA);
            squadChoosingPanel.Nation2Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == EnhancedNationTeam.TeamB);
        }

        void RefreshSquadList()
        {
            // Squads are filtered by the chosen team and the room's generations.
            squadChoosingPanel.SmallSquadList.UpdateSquadList(ChoosedNation, BattleGenerations, true, null, false);
        }

        Sprite GetMapImage(string mapName) {
            return GameData.GetMapPicture(mapName);
        }

        bool PlayerIsKicked(RoomInfo ri) {
            Hashtable kick = ri.CustomProperties.ContainsKey("k") ? (Hashtable)ri.CustomProperties["k"] : null;
            string me = PhotonLauncher.GetSteamIdString();
            // The "k" hashtable maps player id strings to ints. The player counts as blocked only
            // when their own entry is present and at least 4.
            return kick == null ? false : kick.ContainsKey(me) ? ((int)kick[me]) >= 4 : false;
        }

        /// <summary>
        /// Runs on every change to the input. A match sets HashSucceeded for good, and a typo
        /// afterwards does not undo it.
        /// </summary>
        void PasswordInputFinished(string passwordInput) {
            if (roomPasswordEnabled)
            {
	            if (passwordInput == Team1Hash)
	            {
		            HashSucceeded = true;
	            }
	            // At most one delayed RefreshSelectButton is pending, so fast typing leads to a
	            // single refresh 0.03 s later.
	            if (!IsInvoking("RefreshSelectButton"))
		            Invoke("RefreshSelectButton", .03f);
            }
        }

        void RefreshEnterBattle()
        {
			squadChoosingPanel.PasswordInput.gameObject.SetActive(false);
			squadChoosingPanel.PasswordPanelRoot.SetActive(false);
			squadChoosingPanel.EnterBattlePanel.SetActive(true);
			
	        // The join button is rewired on each refresh but shown only when every check in
	        // UpdateErrorText passes.
	        bool isSquadValid = UpdateErrorText();
	        squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
	        squadChoosingPanel.EnterBattle.onClick.AddListener(() => JoinBattleButtonPressed());
	        squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.JoinBattle").ToUpper();
	        squadChoosingPanel.EnterBattle.gameObject.SetActive(isSquadValid);
      }

	  	/// <summary>
	  	/// Runs the checks in a fixed order and stops at the first failure, writing its message to
	  	/// ErrorText. The order is: kicked, room full, squad not fitting the team or generations,
	  	/// team balance, then empty squad. An empty ErrorText and true mean the player may join.
	  	/// </summary>
	  	bool UpdateErrorText()
		{
	 		List<int> gens = BattleGenerations;

	 		bool kicked = PlayerIsKicked(RoomInfo);
	 		int mySidePlayers = ChoosedNation == EnhancedNationTeam.TeamA
		        ? Team1Players.Count
		        : Team2Players.Count;
	 		int enemiesPlayers =  ChoosedNation == EnhancedNationTeam.TeamA
		        ? Team2Players.Count
		        : Team1Players.Count;
	 		// Positive when the player's side already outnumbers the other; for example, 3 against
	 		// 2 gives 1.
	 		int teamDiff = ChoosedNation == EnhancedNationTeam.TeamA
		        ? Team1Players.Count - Team2Players.Count
		        : Team2Players.Count - Team1Players.Count;
			
	 		bool isFull = RoomInfo.PlayerCount >= RoomInfo.MaxPlayers;
	 		
	        if (kicked)
	        {
		         squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.KickedForTeamkill");
		         return false;
	        }

	        if (isFull)
	        {
		        Debug.LogFormat("BattleroomPanel.isFull = true, count = {0}, maxplayers = {1}", RoomInfo.PlayerCount, RoomInfo.MaxPlayers);
		        squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.RoomIsFull");
		        return false;
	        }

	        if (
		        PlayerData.CurrentSquad.NationTeam != ChoosedNation ||
		        !gens.Contains(PlayerData.CurrentSquad.Generation) ||
		        !PlayerData.CurrentSquad.CheckIfPointValid() ||
		        !PlayerData.CurrentSquad.CheckIfResearched()
	        )
	        {
		        squadChoosingPanel.ErrorText.text =
			        Localization.Get("Lobby.Squad.MapList.CantJoin.ChooseProperSquadron");
		        return false;
	        }

	        // The balance rule applies only to public PvP rooms and is skipped for the developer
	        // id checked by PhotonStarter.
	        if (!roomPasswordEnabled && !isMission && !PhotonStarter.Ref.IsCurrentSteamIdBelongsToDev())
	        {
		        // Blocks when the lead reaches the allowed difference, or when the player's side
		        // already holds half the slots. For example, 2 against 1 gives min 1 ≤ 3, so the
		        // allowed difference is 1 and a lead of 1 blocks. With MaxPlayers 8, a side of 4
		        // also blocks.
		        if (teamDiff >= GetAllowedTeamDifference(mySidePlayers, enemiesPlayers) || (!isMission && mySidePlayers >= RoomInfo.MaxPlayers / 2))
		        {
			        squadChoosingPanel.ErrorText.text =
				        Localization.Get("Lobby.Squad.MapList.CantJoin.FriendliesInFavor");
			        return false;
		        }
	        }

	        if (PlayerData.CurrentSquad.Helicopters.Count == 0)
	        {
		        squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.YourSquadIsEmpty");
		        return false;
	        }

	        squadChoosingPanel.ErrorText.text = "";
	        return true;
		}

		/// <summary>
		/// The smaller team decides the limit: up to SmallBattleSideSize players allows a lead of
		/// SmallBattleTeamDiff, and larger battles allow BigBattleTeamDiff.
		/// </summary>
		public static int GetAllowedTeamDifference(int firstTeamSize, int secondTeamSize)
		{
			if (Mathf.Min(firstTeamSize, secondTeamSize) <= SmallBattleSideSize)
				return SmallBattleTeamDiff;
			
			return BigBattleTeamDiff;
		}
		
		/// <summary>
		/// Public and static, so the limits are shared by all panels and may be changed from
		/// outside.
		/// </summary>
		public static int BigBattleTeamDiff = 2, SmallBattleTeamDiff = 1, SmallBattleSideSize = 3;

		void UpdatePlayers() {
	        if (LastExpandedRoom == RoomName) {
		        ExpandedPlayers.SetActive(true);
		        ReducedPlayers.SetActive(false);
	        }
	        else
	        {
		        ExpandedPlayers.SetActive(false);
		        ReducedPlayers.SetActive(true);
	        }

	        // Shown as true when any listed player in either team is a Steam friend, friend or
	        // enemy.
	        hasSteamFriends = SetPlayers(Team1Players, Team2Players);
        }

        bool SetPlayers(List<string> team1, List<string> team2) {
            // Friend and enemy texts and pictures follow the chosen team, while Team1Text and
            // Team2Text always show the fixed room order.
            bool team1IsMine = ChoosedNation == EnhancedNationTeam.TeamA;
            List<string> myTeam = team1IsMine ? team1 : team2;
            List<string> enemiesTeam = team1IsMine ? team2 : team1;
            Sprite myTeamSprite = team1IsMine ? Nation1Pic : Nation2Pic;
            Sprite enemyTeamNation = team1IsMine ? Nation2Pic : Nation1Pic;

            // set colors and players
            bool areThereFriends = SetPlayersText(FriendsText, myTeam, " / ");
            if (SetPlayersText(EnemiesText, enemiesTeam, " / "))
	            areThereFriends = true;

            ExpandedTeam1Pic.overrideSprite = myTeamSprite;
            ExpandedTeam2Pic.overrideSprite = enemyTeamNation;

            if (SetPlayersText(Team1Text, team1, " / "))
	            areThereFriends = true;
            if (SetPlayersText(Team2Text, team2, " / "))
	            areThereFriends = true;

            ReducedTeam1Nation.gameObject.SetActive(team1 != null && team1.Count > 0);
            ReducedTeam2Nation.gameObject.SetActive(team2 != null && team2.Count > 0);

            // Shows the raw team sizes, e.g. "3 <Versus> 5" with the localized word in the middle.
            BattleSizeText.text = team1.Count + " " + Localization.Get("Lobby.Squad.MapList.Versus") + " " + team2.Count;

            return areThereFriends;
        }

        /// <summary>
        /// Builds a count prefix and a separated list, e.g. ["a", "b"] gives "[2] a / b" and an
        /// empty list gives an empty text. Returns true if any name is a Steam friend.
        /// </summary>
        bool SetPlayersText(Text text, List<string> players, string separator = " / ") {
            StringBuilder sb = new StringBuilder();

            if (players.Count > 0)
                sb.Append("[").Append(players.Count).Append("] ");

            bool friends_are_online = false;
	        for (int i = 0; i < players.Count; i++)
	        {
		        string player = players[i];
		        // Null or empty names are shown as "[unknown]" and passed to the friend check in
		        // that form.
		        if (string.IsNullOrEmpty(player))
			        player = "[unknown]";
		        
		        if (PhotonLauncher.GetInstance().IsSteamFriend(player))
		        {
			        friends_are_online = true;
			        // Friend names are wrapped in bold and coloured rich-text tags using
			        // FriendColorHex.
			        player = $"<b><color=#{FriendColorHex.ToHexString(false, false)}>{player}</color></b>";
		        }
		        
		        sb.Append(player);

		        // No separator is added after the last name, and none when there is only one name.
		        if (players.Count > 1 && i != players.Count - 1)
			        sb.Append(separator);
	        }
	        
            text.text = sb.ToString();
            return friends_are_online;
        }
    }
}
