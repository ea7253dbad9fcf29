/*
 * Shows one lobby room as a list entry that switches between a short reduced row and a tall
 * expanded view with squad and team selection. SetParameters is the entry point. It reads the
 * room's custom properties into map, mode, team lists, settings and password state. It then
 * expands or reduces the panel depending on whether the shared static LastExpandedRoom names this
 * room. Expanding wires the spawned SquadChoosingPanel's buttons to SelectNation, SelectSquad and
 * the join handler, and each selection re-runs RefreshEnterBattle, whose UpdateErrorText decides
 * whether the join button is shown. The select button expands or reduces the panel, and a password
 * field replaces it while a protected room is locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.UI;

public class BattleroomPanel : GuiBehaviour {

    [Space(10)]
    [SerializeField] private Image MapImage;
    [SerializeField] private Text MapNameText;
    [SerializeField] private Text GameNameText;
    [SerializeField] private GameObject SecuredImage;
    [SerializeField] private Button SelectButton;
    [SerializeField] private InputField PasswordInput;
    [SerializeField] private Transform SquadChoosingPanelRoot;
    [SerializeField] private GameObject SquadChoosingPanelPrefab;
    /// <summary>
    /// Its preferredHeight switches between SizeReduced and SizeExpanded, which is how the list row
    /// grows and shrinks.
    /// </summary>
    [SerializeField] private LayoutElement LayoutElement;

    [SerializeField] private Text StatusText;
    [SerializeField] private GenerationUISpawner GenerationsSpawner;

    [SerializeField] private GameObject ReducedPlayers;
    [SerializeField] private Text Team1Text;
    [SerializeField] private Text Team2Text;
    /// <summary>
    /// Converted to hex by SetPlayersText for the rich-text color of friend names.
    /// </summary>
    [SerializeField] private Color FriendColorHex;
    [SerializeField] private Image ReducedTeam1Nation;
    [SerializeField] private Image ReducedTeam2Nation;

    [SerializeField] private GameObject ExpandedPlayers;
    [SerializeField] private Text FriendsText;
    [SerializeField] private Text EnemiesText;
    [SerializeField] private Text BattleSizeText;
    [SerializeField] private Text TimeLeftText;
    [SerializeField] private Image ExpandedTeam1Pic;
    [SerializeField] private Image ExpandedTeam2Pic;
    [SerializeField] private Sprite Nation1Pic;
    [SerializeField] private Sprite Nation2Pic;

    [SerializeField] private Sprite[] NationSprites;

    /// <summary>
    /// Spawned once under SquadChoosingPanelRoot on the first SetParameters call and reused after
    /// that; it is null before then.
    /// </summary>
    private SquadChoosingPanel squadChoosingPanel;
    [SerializeField] public float SizeReduced = 150f;
    [SerializeField] public float SizeExpanded = 650f;

    /// <summary>
    /// Shared by every panel: it names the single room whose panel should be expanded, or is empty
    /// when none is.
    /// </summary>
    public static string LastExpandedRoom = string.Empty;
    /// <summary>
    /// Starts as an empty handler, so JoinBattleButtonPressed can invoke it when nothing has
    /// subscribed.
    /// </summary>
    public static Action<BattleroomPanel> OnJoinPressed = (BattleroomPanel a) => { };

    private RoomInfo RoomInfo;

    public string MapName { get; private set; }
    public string ModeName { get; private set; }
    public string RoomName { get; private set; }

    [Serializable]
    public class MapImageParameters {
        public string MapName;
        public Sprite MapImage;
    }

    private readonly List<string> Team1Players = new List<string>();
    private readonly List<string> Team2Players = new List<string>();

    /// <summary>
    /// 0 means no team is chosen; 1 and 2 make Team1Players or Team2Players the friendly side.
    /// </summary>
    private int ChoosedNation;

    /// <summary>
    /// Generations allowed in the room, read from the "g" property. The chosen squad's generation
    /// must be in it, and the first entry seeds newly created squads.
    /// </summary>
    private List<int> BattleGenerations;

    private bool roomPasswordEnabled;
    public bool IsMissionRoom {
        get {
            return isMission;
        }
    }

    public bool AtLeastOneSteamFriendInRoom {
        get { return hasSteamFriends; }
    }

    public bool IsPasswordProtected { get { return roomPasswordEnabled; } }

    public bool WasPasswordUnlocked { get { return HashSucceeded; } }

    private void OnEnable() {
        // squadChoosingPanel is null until SetParameters first runs, so this only re-syncs the
        // squad list and join button for the expanded panel once that panel exists.
        if (RoomName != string.Empty && squadChoosingPanel != null && LastExpandedRoom == RoomName) {
            RefreshSquadList();
            RefreshEnterBattle();
        }
    }

    private void OnDisable() {
    }

    public void JoinBattleButtonPressed() {
        // Hides the join button, then notifies OnJoinPressed subscribers with this panel.
        squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(false);
        OnJoinPressed(this);
    }

    public void ResetParameters() {
        // Re-applies the stored room name and RoomInfo, which redoes every derived value and the
        // expand or reduce layout.
        SetParameters(RoomName, RoomInfo);
    }

    /// <summary>
    /// Задание необходимых параметров и вычисление временных выражений лобби для текущего экземпляра
    /// </summary>
    /// <param name="roomName"> Название комнаты </param>
    public void SetParameters(string roomName, RoomInfo ri) {
        // Spawned hidden, with its pregame details hidden too, so only Expand reveals it.
        if (squadChoosingPanel == null) {
            squadChoosingPanel = SquadChoosingPanelPrefab.Spawn(SquadChoosingPanelRoot).GetComponent<SquadChoosingPanel>();
            squadChoosingPanel.gameObject.SetActiveWithTest(false);
            squadChoosingPanel.PregameDetails.gameObject.SetActiveWithTest(false);
        }

        RoomInfo = ri;

        MapName = (string)ri.CustomProperties["ma"];
        ModeName = (string)ri.CustomProperties["mo"];

        RoomName = roomName;

        // A non-null "c" array marks a mission room. Its settings object is rebuilt only when the
        // room name changes, so repeated refreshes of the same room keep it, and the team is fixed
        // by those settings.
        if (ri.CustomProperties.ContainsKey("c") && ri.CustomProperties["c"] != null) {
            isMission = true;
            if (lastRoomNameCoopSettings != RoomName) {
                lastRoomNameCoopSettings = RoomName;
                sandboxSettings = new PlayerData.SandboxMissionSettings(MapName, ModeName, (int[])ri.CustomProperties["c"]);
            }
            ChoosedNation = sandboxSettings.NationTeam;
        } else {
            // For other rooms the "p" array builds the PvP settings, again only once per room
            // name.
            if (ri.CustomProperties.ContainsKey("p") && ri.CustomProperties["p"] != null && lastRoomNamePvPSettings != RoomName) {
                lastRoomNamePvPSettings = RoomName;
                pvpSettings = new PlayerData.PvPMissionSettings(MapName, ModeName, (int[])ri.CustomProperties["p"]);
            }
            isMission = false;
        }

        GameNameText.text = Localization.Get("GameMode." + ModeName);
        MapNameText.text = Localization.Get("Lobby.Map." + MapName);
        MapImage.sprite = GetMapImage(MapName);

        BattleGenerations = new List<int>((int[])ri.CustomProperties["g"]);

        GenerationsSpawner.SetGenerationIcons(BattleGenerations);

        // A missing timer becomes -1 and shows "--"; otherwise whole minutes are shown, so 125
        // seconds displays 2.
        int secondsLeft = (int)(ri.CustomProperties["timer"] ?? -1);

        TimeLeftText.text = string.Format(
            Localization.Get("Lobby.Squad.MapList.TimeLeft"),
            secondsLeft == -1 ? "--" : string.Empty + secondsLeft / 60);

        // Each team list is rebuilt from scratch and combines the "t" names with the "r" names, so
        // its count includes both.
        Team1Players.Clear();
        if (ri.CustomProperties.ContainsKey("t1") && ri.CustomProperties["t1"] != null)
            Team1Players.AddRange((string[])ri.CustomProperties["t1"]);

        // for players that are to be spawned next battle
        if (ri.CustomProperties.ContainsKey("r1") && ri.CustomProperties["r1"] != null)
            Team1Players.AddRange((string[])ri.CustomProperties["r1"]);

        Team2Players.Clear();
        if (ri.CustomProperties.ContainsKey("t2") && ri.CustomProperties["t2"] != null)
            Team2Players.AddRange((string[])ri.CustomProperties["t2"]);

        // for players that are to be spawned next battle
        if (ri.CustomProperties.ContainsKey("r2") && ri.CustomProperties["r2"] != null)
            Team2Players.AddRange((string[])ri.CustomProperties["r2"]);

        // Typed passwords are compared against the "h1" string; empty or missing means no
        // password.
        Team1Hash = (string)ri.CustomProperties["h1"] ?? string.Empty;

        if (Team1Hash != string.Empty) { // HARDCODE - watch out
            // Guarding by room name keeps HashSucceeded from resetting to false when the same room
            // is refreshed after the user unlocked it. The listener is replaced rather than added,
            // so one handler runs per text change.
            if (passwordModeSetForRoom != roomName) {
                // mode set only once per room object
                passwordModeSetForRoom = roomName;

                roomPasswordEnabled = true;
                HashSucceeded = false;

                PasswordInput.onValueChanged.RemoveAllListeners();
                PasswordInput.onValueChanged.AddListener((string password) => { PasswordInputFinished(password); });
            }
        } else {
            passwordModeSetForRoom = string.Empty;
            roomPasswordEnabled = false;
            HashSucceeded = false;
        }

        if (roomPasswordEnabled)
            SecuredImage.SetActive(true);
        else
            SecuredImage.SetActive(false);

        // Must run after the team lists are filled, since it counts and renders them.
        UpdatePlayers();

        // Only the panel whose room matches the shared LastExpandedRoom expands; every other panel
        // shrinks to the reduced row.
        if (LastExpandedRoom == RoomName) {
            PlayMenuGUI.RegisterHelicopterDetailsRoot(squadChoosingPanel.HelicopterDetailsRoot);
            Expand();
        } else
            Reduce();
    }

    public void ForceReduce() {
        Reduce();
    }

    public void ForceExpandOtherwiseReduce(string roName) {
        if (RoomName == roName)
            ExpandRequested();
        else
            ForceReduce();
    }

    /// <summary>
    /// Vertical position of panel location in lobby. Used to detect battleroom that is currently on focus.
    /// </summary>
    /// <returns> From 0f to 1f, 0f - top, 1f - bottom</returns>
    public float GetVerticalPositionValue() {
        // The scrollable range is the grandparent's height minus the great-grandparent's height,
        // and the panel's distance is the negated anchored y of itself and its parent. Example:
        // heights 1000 and 400 give a range of 600; anchored y values of -150 and 0 give a
        // distance of 150, so the result is 1 - 150/600 = 0.75, clamped to 0..1.
        var parentride = this.transform.parent.parent.parent.GetComponent<RectTransform>();
        var parentrook = this.transform.parent.parent.GetComponent<RectTransform>();
        var parenthor = this.transform.parent.GetComponent<RectTransform>();
        var look = this.transform.GetComponent<RectTransform>();

        var endOfAdornPossible = parentrook.rect.height - (parentride.rect.height);
        var yPositionOfRectAbsolute = -look.anchoredPosition.y - parenthor.anchoredPosition.y;
        var currentPoint = Mathf.Clamp01(1f - (yPositionOfRectAbsolute / (endOfAdornPossible)));
        return currentPoint;
    }

    private void ExpandRequested() {
        // Does not call Expand itself; Expand runs from SetParameters once LastExpandedRoom names
        // this room.
        LastExpandedRoom = RoomName;
        PlayMenuGUI.BattleroomExpanded(squadChoosingPanel.HelicopterDetailsRoot, RoomName);
    }

    private void ReduceRequested() {
        // Clearing ChoosedNation makes the next Expand pick a team again from the current team
        // counts.
        LastExpandedRoom = string.Empty;
        ChoosedNation = 0;
        UpdatePlayers();
        PlayMenuGUI.BattleroomReduced();
        Reduce();
    }

    private void Expand() {
        // Expand runs on every SetParameters for the expanded room, so each listener list below is
        // cleared before adding. Without that, handlers would pile up and fire several times per
        // click.
        LayoutElement.preferredHeight = SizeExpanded;

        squadChoosingPanel.gameObject.SetActive(true);
        squadChoosingPanel.SandboxSettings.gameObject.SetActiveWithTest(isMission);
        squadChoosingPanel.PvPSettings.gameObject.SetActiveWithTest(!isMission);

        // Mission rooms take the team from their settings. PvP rooms keep an earlier choice or,
        // when there is none, join the smaller team.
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
            if (ChoosedNation == 0)
            {
                // Example: 3 players in team 1 and 5 in team 2 picks 1. A tie picks 1 or 2 at
                // random, since Random.Range excludes its int maximum.
                if (Team2Players.Count > Team1Players.Count)
                    ChoosedNation = 1;
                else if (Team1Players.Count > Team2Players.Count)
                    ChoosedNation = 2;
                else
                    ChoosedNation = UnityEngine.Random.Range(1, 3);
            }

            squadChoosingPanel.PVPPasswordNoPoints.SetActiveWithTest(IsPasswordProtected);
        }

        squadChoosingPanel.SmallSquadList.OnSquadClicked = SelectSquad;
        RefreshSquadList();

        squadChoosingPanel.Nation1Button.onClick.RemoveAllListeners();
        squadChoosingPanel.Nation2Button.onClick.RemoveAllListeners();

        // Nation buttons get listeners only in PvP, so a mission room's team cannot be changed
        // here.
        if (!isMission)
        {
            squadChoosingPanel.Nation1Button.onClick.AddListener(() => SelectNation(1));
            squadChoosingPanel.Nation2Button.onClick.AddListener(() => SelectNation(2));
        }

        RefreshNationButtons();



        // While the panel is expanded, the select button collapses it.
        SelectButton.enabled = true;
        PasswordInput.gameObject.SetActiveWithTest(false);
        SelectButton.gameObject.SetActiveWithTest(true);
        SelectButton.transform.Find("Reduced").gameObject.SetActive(false);
        SelectButton.transform.Find("Expanded").gameObject.SetActive(true);
        SelectButton.onClick.RemoveAllListeners();
        SelectButton.onClick.AddListener(() => ReduceRequested());

        RefreshEnterBattle();

        squadChoosingPanel.CreateNewSquad.onClick.RemoveAllListeners();
        squadChoosingPanel.CreateNewSquad.onClick.AddListener(() => {
            // The lambda reads the fields when clicked, so it uses the first allowed generation
            // and the team chosen at click time.
            PlayMenuGUI.ActiveInstance.CreateNewSquadRequested(this.BattleGenerations[0], this.ChoosedNation);
        });

        squadChoosingPanel.SecurePanelRoot.SetActive(false);
    }

    private void Reduce() {
        LayoutElement.preferredHeight = SizeReduced;
        squadChoosingPanel.gameObject.SetActive(false);
        squadChoosingPanel.EnterBattlePanel.SetActive(false);
        // Shows either the password input or a select button that requests expansion.
        RefreshSelectButton();
    }

    private void RefreshSelectButton()
    {
        // A protected room stays locked until a typed password matches, and shows the input
        // instead of the button.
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
            SelectButton.onClick.AddListener(() => ExpandRequested());
        }
    }

    private void SelectNation(int nationTeam)
    {
        // Each refresh depends on ChoosedNation: button highlights, the squad filter, friendly and
        // enemy labels, and join eligibility.
        ChoosedNation = nationTeam;
        RefreshNationButtons();
        RefreshSquadList();
        UpdatePlayers();
        RefreshEnterBattle();
    }

    private void SelectSquad(SquadData squad)
    {
        // Changes the current squad globally, then redraws the list and rechecks whether the
        // player can join.
        PlayerData.SetCurrentSquad(squad);
        RefreshSquadList();
        RefreshEnterBattle();
    }

    private void RefreshNationButtons()
    {
        squadChoosingPanel.Nation1Button.transform.Find("Active").gameObject.SetActive((this.ChoosedNation == 1));
        squadChoosingPanel.Nation2Button.transform.Find("Active").gameObject.SetActive((this.ChoosedNation == 2));
    }

    private void RefreshSquadList()
    {
        // Lists squads filtered by the chosen team and the room's generations.
        squadChoosingPanel.SmallSquadList.UpdateSquadList(this.ChoosedNation, this.BattleGenerations, true, null);
    }

    #region Images
    private Sprite GetMapImage(string mapName) {
        return GameData.GetMapPicture(mapName);
    }
    #endregion


    private bool PlayerIsKicked(RoomInfo ri) {
        // The "k" table maps a steam id string to an int; an entry of 4 or more blocks joining.
        var kickedPlayers = ri.CustomProperties.ContainsKey("k") ? (ExitGames.Client.Photon.Hashtable)ri.CustomProperties["k"] : null;
        var currentPlayer = PhotonLauncher.Ref.GetSteamIdString();
        return (kickedPlayers != null && kickedPlayers.ContainsKey(currentPlayer) && (int)kickedPlayers[currentPlayer] >= 4);
    }

    private void PasswordInputFinished(string passwordInput) {
        if (roomPasswordEnabled) {
            // Checked on every change of the field's text, so the match happens as soon as the
            // full string is typed.
            if (passwordInput == Team1Hash)
                HashSucceeded = true;
            // The IsInvoking guard folds several quick keystrokes into one deferred
            // RefreshSelectButton call.
            if (!IsInvoking("RefreshSelectButton"))
                Invoke("RefreshSelectButton", 0.03f);
        }
    }

    private void RefreshEnterBattle()
    {
        // Hides the in-panel password widgets and shows the enter panel, then shows the join
        // button only if UpdateErrorText allows it.
        squadChoosingPanel.PasswordInput.gameObject.SetActive(false);
        squadChoosingPanel.PasswordPanelRoot.SetActive(false);
        squadChoosingPanel.EnterBattlePanel.SetActive(true);
        var canJoin = UpdateErrorText();
        squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
        squadChoosingPanel.EnterBattle.onClick.AddListener(() => JoinBattleButtonPressed());
        squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.JoinBattle").ToUpper(); // Переименовать кнопку
        squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(canJoin);
    }

    private bool UpdateErrorText()
    {
        // Checks run in order, and the first failure sets its message: kicked, room full, squad
        // not matching the team, generation, points or research, then PvP team balance, then an
        // empty squad. The error text is cleared and true returned only when all of them pass.
        var gens = this.BattleGenerations;
        var kicked = PlayerIsKicked(RoomInfo);
        var friendlySize = ChoosedNation == 1 ? this.Team1Players.Count : this.Team2Players.Count;
        var enemySize = ChoosedNation == 1 ? this.Team2Players.Count : this.Team1Players.Count;
        // The balance rule is skipped for password rooms, missions and dev accounts. Example: team
        // 1 chosen with 4 players against 3 gives friendlyDiff 1; the smaller side is 3, so the
        // allowed difference is 1 and joining is refused. The half-capacity test uses integer
        // division, so with MaxPlayers 9 a friendly side of 4 is already refused.
        var friendlyDiff = ChoosedNation == 1 ? this.Team1Players.Count - this.Team2Players.Count : this.Team2Players.Count - this.Team1Players.Count;
        bool isFull = RoomInfo.PlayerCount >= RoomInfo.MaxPlayers;

        if (kicked)
        {
            squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.KickedForTeamkill");
            return false;
        }
        else if (isFull)
        {
            Debug.LogFormat("BattleroomPanel.isFull = true, count = {0}, maxplayers = {1}", RoomInfo.PlayerCount, RoomInfo.MaxPlayers);
            squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.RoomIsFull");
            return false;
        }
        else if (this.ChoosedNation != PlayerData.CurrentSquad.NationTeam || !gens.Contains(PlayerData.CurrentSquad.Generation) || !PlayerData.CurrentSquad.CheckIfPointValid() || !PlayerData.CurrentSquad.CheckIfResearched())
        {
            squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.ChooseProperSquadron");
            return false;
        }
        else if (!roomPasswordEnabled && !isMission && !PhotonStarter.Ref.IsCurrentSteamIdBelongsToDev())
        {
            // pvp
            if (friendlyDiff >= GetAllowedTeamDifference(friendlySize, enemySize) || (!isMission && friendlySize >= RoomInfo.MaxPlayers / 2))
            {
                squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.FriendliesInFavor");
                return false;
            }
        }
        // Reached when none of the earlier branches returned, including after a passed or skipped
        // balance check.
        if (PlayerData.CurrentSquad.Helicopters.Count == 0)
        {
            squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.YourSquadIsEmpty");
            return false;
        }
        else
        {
            squadChoosingPanel.ErrorText.text = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Public statics, so these thresholds apply to every panel and can be changed at runtime.
    /// </summary>
    public static int BigBattleTeamDiff = 2;
    public static int SmallBattleTeamDiff = 1;
    public static int SmallBattleSideSize = 3;

    public static int GetAllowedTeamDifference(int firstTeamSize, int secondTeamSize)
    {
        // The smaller side decides: with sizes 3 and 5 the limit is SmallBattleTeamDiff 1, and
        // with 4 and 6 it is BigBattleTeamDiff 2.
        int minteam = Mathf.Min(firstTeamSize, secondTeamSize);
        if (minteam <= SmallBattleSideSize)
        {
            return SmallBattleTeamDiff;
        }
        else
        {
            return BigBattleTeamDiff;
        }
    }

    private void UpdatePlayers()
    {
        // The expanded player view is shown only for the panel named by LastExpandedRoom.
        if (LastExpandedRoom == RoomName) {
            ExpandedPlayers.SetActive(true);
            ReducedPlayers.SetActive(false);
        } else {
            ExpandedPlayers.SetActive(false);
            ReducedPlayers.SetActive(true);
        }

        // Cached for AtLeastOneSteamFriendInRoom.
        hasSteamFriends = SetPlayers(this.Team1Players, this.Team2Players);
    }

    private bool hasSteamFriends;

    /// <summary>
    /// Set players on BattleroomPanel prefab and returns true if at least one player is steam friend.
    /// </summary>
    private bool SetPlayers(List<string> team1, List<string> team2) {
        // The expanded view labels teams relative to ChoosedNation, while the reduced texts always
        // show team 1 then team 2. With ChoosedNation 0, the friendly side is team 2.
        var friendlyIsTeam1 = ChoosedNation == 1;
        var friendlyTeam = friendlyIsTeam1 ? team1 : team2;
        var enemyTeam = friendlyIsTeam1 ? team2 : team1;
        var friendlyPic = friendlyIsTeam1 ? this.Nation1Pic : this.Nation2Pic;
        var enemyPic = friendlyIsTeam1 ? this.Nation2Pic : this.Nation1Pic;

        bool atLeastOneFriendInRoom = false;

        // Each team is rendered twice, once per view; any call that finds a friend sets the
        // result.
        if (SetPlayersText(FriendsText, friendlyTeam, " / "))
            atLeastOneFriendInRoom = true;

        if (SetPlayersText(EnemiesText, enemyTeam, " / "))
            atLeastOneFriendInRoom = true;

        ExpandedTeam1Pic.overrideSprite = friendlyPic;
        ExpandedTeam2Pic.overrideSprite = enemyPic;

        if (SetPlayersText(Team1Text, team1, " / "))
            atLeastOneFriendInRoom = true;

        if (SetPlayersText(Team2Text, team2, " / "))
            atLeastOneFriendInRoom = true;

        ReducedTeam1Nation.gameObject.SetActiveWithTest(team1 != null && team1.Count > 0);
        ReducedTeam2Nation.gameObject.SetActiveWithTest(team2 != null && team2.Count > 0);

        BattleSizeText.text = team1.Count + " " + Localization.Get("Lobby.Squad.MapList.Versus") + " " + team2.Count;

        return atLeastOneFriendInRoom;
    }

    /// <summary>
    /// Set player names for friends in bold (and with color).
    /// </summary>
    /// <param name="text"> Text element to receive players names </param>
    /// <param name="players"> Names of players </param>
    private bool SetPlayersText(Text text, List<string> players, string separator = " / ") {
        var tmpStringBuilder = new StringBuilder();
        // Example: names A and B give "[2] A / B", and an empty list gives an empty string.
        if(players.Count > 0)
            tmpStringBuilder.Append("[").Append(players.Count).Append("] ");
        bool hasAtLeastOneFriend = false;
        for (var i = 0; i < players.Count; i++) {
            var playerName = players[i];
            if (string.IsNullOrEmpty(playerName))
                playerName = "[unknown]";
            var playerIsFriend = PhotonLauncher.Ref.IsSteamFriend(playerName);
            if (playerIsFriend) {
                hasAtLeastOneFriend = true;
                // Friends are wrapped in bold and color rich-text tags.
                playerName = string.Format("<b><color=#{1}>{0}</color></b>", playerName, FriendColorHex.ToHexString());
            }
            tmpStringBuilder.Append(playerName);
            if (i != players.Count - 1)
                tmpStringBuilder.Append(separator);
        }
        text.text = tmpStringBuilder.ToString();
        return hasAtLeastOneFriend;
    }

    /// <summary>
    /// Set only by PasswordInputFinished on a match; SetParameters resets it when it sets up or
    /// turns off password mode.
    /// </summary>
    bool HashSucceeded;
    bool isMission;

    /// <summary>
    /// Room names for which the mission and PvP settings objects were last built.
    /// </summary>
    string lastRoomNameCoopSettings;
    string lastRoomNamePvPSettings;

    /// <summary>
    /// Room name for which password mode was last set up; empty for unprotected rooms.
    /// </summary>
    string passwordModeSetForRoom = string.Empty;

    string Team1Hash = string.Empty;
    string Team2Hash = string.Empty;

    PlayerData.SandboxMissionSettings sandboxSettings;
    PlayerData.PvPMissionSettings     pvpSettings;
}
