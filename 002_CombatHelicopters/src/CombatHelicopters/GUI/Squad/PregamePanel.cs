using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.GUI.Lobby.Pregame;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using Photon.LoadBalancing.GameCommon.DataClasses;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    /// <summary>
    /// Inspector references are assigned on the prefab; the squad-choosing panel is spawned lazily
    /// on the first SetParameters call, so nearly every method here requires SetParameters to have
    /// run first.
    /// </summary>
    public class PregamePanel : GUIBehaviour
    {
        [SerializeField]
        private LayoutElement LayoutElement;
        /// <summary>
        /// Reduce and Expand write these two values into LayoutElement.preferredHeight to switch
        /// the row between its collapsed and open heights.
        /// </summary>
        [SerializeField]
        public float SizeReduced = 150f;
        [SerializeField]
        public float SizeExpanded = 670f;

        [Space(10)]
        [SerializeField]
        private Image MapImage;
        [SerializeField]
        private Text MapNameText;
        [SerializeField]
        private Text GameNameText;
        [SerializeField]
        private GameObject SecuredImage;
        [SerializeField]
        private Text PregameSizeText;
        [SerializeField]
        private Text WaitingTimeText;
        [SerializeField]
        private Text PlayersInsideText;
        /// <summary>
        /// Despite the name this is a Color; SetPlayers converts it with ToHexString into a
        /// rich-text color tag that highlights Steam friends.
        /// </summary>
        [SerializeField]
        private Color FriendColorHex;
        [SerializeField]
        private Button SelectButton;
        /// <summary>
        /// SetParameters wires onValueChanged to PasswordInputFinished, so every edit of the field
        /// is checked, not only the final one.
        /// </summary>
        [SerializeField]
        private InputField PasswordInput;
        /// <summary>
        /// Shown by RefreshReducedSelectButton when CheckIfJoinable reports this room as not
        /// joinable.
        /// </summary>
        [SerializeField]
        private GameObject KickedPanel;
        [SerializeField]
        private Transform SquadChoosingPanelRoot;
        [SerializeField]
        private GameObject SquadChoosingPanelPrefab;
        [SerializeField]
        private GenerationUISpawner GenerationsSpawner;

        /// <summary>
        /// Spawned once under SquadChoosingPanelRoot and kept for the life of this row; it stays
        /// null until the first SetParameters call.
        /// </summary>
        private SquadChoosingPanel squadChoosingPanel;
        /// <summary>
        /// The last PregameRoom passed to SetParameters; MaxSize is read from it for slot counts,
        /// and ResetParameters replays it.
        /// </summary>
        private PregameRoom RoomInfo;

        public string MapName { get; private set; }
        public string ModeName { get; private set; }
        public string RoomName { get; private set; }

        /// <summary>
        /// Starts as a no-op delegate so it can be invoked without a null check.
        /// </summary>
        public static Action<PregamePanel> OnJoinRequested = (a) => { };

        /// <summary>
        /// The side the local player is viewing or joining; Unknown means none is chosen yet. It
        /// decides which team list is drawn first in the title and on the right-hand panel, and
        /// coop rooms force it to the mission's nation.
        /// </summary>
        private EnhancedNationTeam ChoosedNation = EnhancedNationTeam.Unknown;
        /// <summary>
        /// Built in SetParameters with exactly one element, the room's Generation;
        /// HasSuitableSquadsFor and the create-squad button read index 0.
        /// </summary>
        private List<int> BattleGenerations;

        private bool roomPasswordEnabled;
        public bool IsMissionRoom { get { return isMission; } }
        /// <summary>
        /// Set to true when the typed password matches or when the player is already inside this
        /// pregame; reset to false whenever the room's password state is re-established.
        /// </summary>
        private bool hashWasCorrect;
        private bool hasSteamFriends;
        public bool AtLeastOneSteamFriendInRoom { get { return hasSteamFriends; } }
        /// <summary>
        /// Remembers the room name the password listener was set up for, so repeated SetParameters
        /// calls for the same room neither reset HashSucceeded nor add the listener again.
        /// </summary>
        private string passwordModeSetForRoom = "";
        /// <summary>
        /// Copied from PregameRoom.Hash1; PasswordInputFinished compares the typed text against it
        /// for exact string equality.
        /// </summary>
        private string PasswordHash = "";

        private bool isMission;

        public bool IsPasswordProtected => roomPasswordEnabled;
        public bool WasPasswordUnlocked => HashSucceeded;

        private bool HashSucceeded
        {
            get { return hashWasCorrect; }
            set { hashWasCorrect = value; }
        }

        /// <summary>
        /// These room-name keys make SetParameters rebuild a settings object only when the room
        /// name changes, so refreshes of the same room keep the existing object.
        /// </summary>
        private string lastRoomNameCoopSettings;
        private string lastRoomNamePvPSettings;

        private PlayerData.SandboxMissionSettings sandboxSettings;
        private PlayerData.PvPMissionSettings pvpSettings;

        /// <summary>
        /// Copies of the room's team name lists, cleared and refilled on each SetParameters;
        /// GetAmountOfPlayers counts these, not the server-side details.
        /// </summary>
        private readonly List<string> Team1Players = new List<string>();
        private readonly List<string> Team2Players = new List<string>();
        private const string separator = ", ";

        private int previousTeam1ListHashCode;
        private int previousTeam2ListHashCode;

        /// <summary>
        /// Widget pools keyed by the parent Transform of each side panel; they only grow, and
        /// entries that are not needed are hidden rather than destroyed.
        /// </summary>
        private Dictionary<Transform, List<LobbyParticipantGUI>> participantEntries = new Dictionary<Transform, List<LobbyParticipantGUI>>();
        private Dictionary<Transform, List<LobbyEmptySlot>> emptyEntries = new Dictionary<Transform, List<LobbyEmptySlot>>();

        /// <summary>
        /// Backed by a static field on BattleroomPanel, so every row shares one marker and only one
        /// room name can be marked expanded at a time; an empty string means none.
        /// </summary>
        private string LastExpandedRoom { get { return BattleroomPanel.LastExpandedRoom; } set { BattleroomPanel.LastExpandedRoom = value; } }

        /// <summary>
        /// Returns false while PhotonLauncher.Instance is null; otherwise the answer comes from
        /// IsPregameJoinable for the given room name.
        /// </summary>
        public static bool CheckIfJoinable(string name)
        {
            if (PhotonLauncher.Instance != null && PhotonLauncher.Instance.IsPregameJoinable(name))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// RoomName is null before the first SetParameters, and null differs from "", so the
        /// squadChoosingPanel null check is what stops this from running on a row that was never
        /// set up.
        /// </summary>
        private void OnEnable()
        {
            if (RoomName != "" && squadChoosingPanel != null && LastExpandedRoom == RoomName)
            {
                RefreshSquadList();
            }
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// Replays the last room data; RoomInfo is null before the first SetParameters, and reading
        /// pregameInfo.Map would then throw a NullReferenceException.
        /// </summary>
        public void ResetParameters()
        {
            SetParameters(RoomName, RoomInfo);
        }

        public void SetParameters(string roomName, PregameRoom pregameInfo)
        {
            // The panel and both of its settings views start hidden; Expand turns on only the
            // parts that fit the room type.
            if (squadChoosingPanel == null)
            {
                squadChoosingPanel = SquadChoosingPanelPrefab.Spawn(SquadChoosingPanelRoot).GetComponent<SquadChoosingPanel>();
                squadChoosingPanel.gameObject.SetActive(false);
                squadChoosingPanel.SandboxSettings.gameObject.SetActive(false);
                squadChoosingPanel.PvPSettings.gameObject.SetActive(false);
            }
            RoomInfo = pregameInfo;
            MapName = pregameInfo.Map;
            // For example, Map "Desert" and Mode "TDM" give "Desert_TDM", which is then looked up
            // as the localization key "GameMode.Desert_TDM".
            ModeName = pregameInfo.Map + "_" + pregameInfo.Mode;
            RoomName = roomName;
            // Coop rooms always force ChoosedNation to the mission settings' nation on every call,
            // even when the settings object itself is reused from an earlier call.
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
                // Settings are built only for PVP rooms; a room that is neither coop nor PVP keeps
                // whatever pvpSettings held before, which Expand checks for null. An already
                // chosen nation is kept, and only Unknown falls back to PlayerData.CurrentTeam.
                if (pregameInfo.IsPVP() && RoomName != lastRoomNamePvPSettings)
                {
                    lastRoomNamePvPSettings = RoomName;
                    pvpSettings = new PlayerData.PvPMissionSettings(MapName, ModeName, pregameInfo.PVPData);
                }
                isMission = false;
                if (ChoosedNation == EnhancedNationTeam.Unknown)
                {
                    ChoosedNation = PlayerData.CurrentTeam;
                }
            }
            GameNameText.text = Localization.Get("GameMode." + ModeName);
            MapNameText.text = Localization.Get("Lobby.Map." + MapName);
            MapImage.sprite = GetMapImage(MapName);
            BattleGenerations = new List<int> { pregameInfo.Generation };
            GenerationsSpawner.SetGenerationIcons(BattleGenerations);

            // Refresh the local name lists before UpdateTitlePlayers and the slot counters read
            // them.
            Team1Players.Clear();
            Team1Players.AddRange(pregameInfo.Team1);
            Team2Players.Clear();
            Team2Players.AddRange(pregameInfo.Team2);
            PasswordHash = pregameInfo.Hash1;
            // A non-empty Hash1 locks the room. The lock and its listener are reset only when the
            // room name differs from the one last set up, so a room that was already unlocked
            // stays unlocked across refreshes; a null or empty Hash1 clears all three fields.
            if (PasswordHash != null && PasswordHash != "")
            {
                if (passwordModeSetForRoom != roomName)
                {
                    passwordModeSetForRoom = roomName;
                    roomPasswordEnabled = true;
                    HashSucceeded = false;
                    // Removing listeners first keeps exactly one handler on the shared input field
                    // when it is rewired for a new room.
                    PasswordInput.onValueChanged.RemoveAllListeners();
                    PasswordInput.onValueChanged.AddListener((password) => { PasswordInputFinished(password); });
                }
            }
            else
            {
                passwordModeSetForRoom = "";
                roomPasswordEnabled = false;
                HashSucceeded = false;
            }
            // The lock icon follows roomPasswordEnabled, whether or not the player has already
            // entered the password.
            if (roomPasswordEnabled)
            {
                SecuredImage.SetActive(true);
            }
            else
            {
                SecuredImage.SetActive(false);
            }
            UpdateTitlePlayers();
            //jeżeli jest to te pregame co jest rozwinięte albo ma się rozwinąć to uzupełniamy szczegóły - albo przy stworzeniu jeżeli to last...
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

        /// <summary>
        /// Caches the friend flag that AtLeastOneSteamFriendInRoom exposes.
        /// </summary>
        private void UpdateTitlePlayers()
        {
            hasSteamFriends = SetPlayers(Team1Players, Team2Players);
        }

        /// <summary>
        /// Builds the "my side x other side" title. Example: ChoosedNation TeamA, team1 ["A","B"],
        /// team2 ["C"] gives "A, B   x   C". Any other nation, Unknown included, puts team2 first.
        /// Names that IsSteamFriend accepts are wrapped in bold colored tags, and the return value
        /// is true if any name on either side is a friend.
        /// </summary>
        private bool SetPlayers(List<string> team1, List<string> team2)
        {
            bool ownNationIsTeamA = ChoosedNation == EnhancedNationTeam.TeamA;

            List<string> mySide = ownNationIsTeamA ? team1 : team2;
            List<string> otherSide = ownNationIsTeamA ? team2 : team1;
            bool hasFriendsInside = false;

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0, n = mySide.Count; i < n; i++)
            {
                string nick = mySide[i];
                if (PhotonLauncher.Instance.IsSteamFriend(nick))
                {
                    hasFriendsInside = true;
                    nick = string.Format("<b><color=#{1}>{0}</color></b>", nick, FriendColorHex.ToHexString());
                }
                builder.Append(nick);
                // Only the last name on a side is written without a trailing separator.
                if (i != mySide.Count - 1)
                {
                    builder.Append(separator);
                }
            }
            // The " x " divider appears only when both sides have players, so a one-sided room
            // shows a bare list.
            if (mySide.Count > 0 && otherSide.Count > 0)
            {
                builder.Append("   x   ");
            }

            for (int i = 0, n = otherSide.Count; i < n; i++)
            {
                string nick = otherSide[i];
                if (PhotonLauncher.Instance.IsSteamFriend(nick))
                {
                    hasFriendsInside = true;
                    nick = string.Format("<b><color=#{1}>{0}</color></b>", nick, FriendColorHex.ToHexString());
                }
                builder.Append(nick);
                if (i != otherSide.Count - 1)
                {
                    builder.Append(separator);
                }
            }
            PlayersInsideText.text = builder.ToString();
            if (isMission)
            {
                // PVE rooms report one count: team1's size, or team2's if team1 is empty. For
                // example, team1 empty and team2 with 3 names gives 3.
                PregameSizeText.text = string.Format(Localization.Get("Lobby.Pregame.Versus.PVE"), team1.Count != 0 ? team1.Count : team2.Count);
            }
            else
            {
                PregameSizeText.text = string.Format(Localization.Get("Lobby.Pregame.Versus.PVP"), team1.Count, team2.Count);
            }
            return hasFriendsInside;
        }

        /// <summary>
        /// The shared marker is cleared only if it names this room, leaving another row's expanded
        /// state untouched; after clearing it, Reduce's leave-pregame check no longer matches, so
        /// this path does not leave the pregame.
        /// </summary>
        public void ForceReduce()
        {
            if (LastExpandedRoom == RoomName) LastExpandedRoom = "";
            Reduce();
        }

        /// <summary>
        /// Only a matching and joinable room name goes through the full expand request, including
        /// auto-join; any other name collapses this row.
        /// </summary>
        public void ForceExpandOtherwiseReduce(string roName)
        {
            if (RoomName == roName && CheckIfJoinable(roName))
            {
                ExpandRequested();
            }
            else
            {
                ForceReduce();
            }
        }

        /// <summary>
        /// Assumes the hierarchy row, list, content, viewport, each holding a RectTransform. It
        /// returns 1 for a row at the top of the content and 0 for one a full scrollHeight down.
        /// Example: content 2000, viewport 800 gives scrollHeight 1200; row y -300 inside a list at
        /// y -300 gives tabletPosition 600, and 1 - 600/1200 = 0.5.
        /// </summary>
        public float GetVerticalPositionValue()
        {
            var viewRect = transform.parent.parent.parent.GetComponent<RectTransform>();
            var contentRect = transform.parent.parent.GetComponent<RectTransform>();
            var tabletRect = transform.parent.GetComponent<RectTransform>();
            var transectRect = transform.GetComponent<RectTransform>();

            float scrollHeight = contentRect.rect.height - viewRect.rect.height;
            float tabletPosition = -transectRect.anchoredPosition.y - tabletRect.anchoredPosition.y;
            return Mathf.Clamp01(1f - tabletPosition / scrollHeight);
        }
        /// <summary>
        /// Marks this room as the expanded one before anything else, so later Reduce and
        /// SetParameters calls recognise it. Inside the current pregame it only restores the nation
        /// from PlayerData.CurrentTeam and treats the password as passed, skipping auto-join.
        /// Neither branch calls Expand here.
        /// </summary>
        private void ExpandRequested()
        {
            LastExpandedRoom = RoomName;

            if (PhotonLauncher.Instance.CurrentPregameName == RoomName)
            {
                ChoosedNation = PlayerData.CurrentTeam;
                PlayMenuGUI.PregameExpanded(squadChoosingPanel.HelicopterDetailsRoot, RoomName);
                HashSucceeded = true;
                return;
            }

            PlayMenuGUI.PregameExpanded(squadChoosingPanel.HelicopterDetailsRoot, RoomName);
            //auto join
            AutoJoinProcedure();



        }

        /// <summary>
        /// Leaves the pregame if inside it, then clears the marker before Reduce so that Reduce's
        /// own leave check does not fire a second time. Resetting the nation to Unknown lets the
        /// next PvP SetParameters fall back to PlayerData.CurrentTeam, and the title is rebuilt
        /// with team2 first.
        /// </summary>
        private void ReduceRequested()
        {
            if (PhotonLauncher.Instance.CurrentPregameName == RoomName)
            {
                PhotonLauncher.Instance.LeavePregame();
            }

            LastExpandedRoom = "";
            ChoosedNation = EnhancedNationTeam.Unknown;
            UpdateTitlePlayers();
            PlayMenuGUI.PregameReduced();
            Reduce();
        }

        /// <summary>
        /// Mission rooms hide the left panel and show only the right one, with read-only sandbox
        /// settings; this relies on the coop branch of SetParameters having built sandboxSettings.
        /// PvP rooms show both panels and the PVP settings view.
        /// </summary>
        private void Expand()
        {
            LayoutElement.preferredHeight = SizeExpanded;
            squadChoosingPanel.gameObject.SetActive(true);
            squadChoosingPanel.PregameDetails.gameObject.SetActive(true);
            if (isMission)
            {
                squadChoosingPanel.PregameDetails.PVPSettings.gameObject.SetActive(false);
                squadChoosingPanel.PregameDetails.LeftPanel.SetActive(false);
                squadChoosingPanel.PregameDetails.RightPanel.SetActive(true);
                squadChoosingPanel.PregameDetails.PVESettings.gameObject.SetActive(true);
                squadChoosingPanel.PregameDetails.PVESettings.ExecuteViewOnlyMode(sandboxSettings);
                ChoosedNation = sandboxSettings.NationTeam;
            }
            else
            {
                squadChoosingPanel.PregameDetails.PVESettings.gameObject.SetActive(false);
                if (pvpSettings != null)   //sometimes settings are null, not a good fix by the way
                {
                    squadChoosingPanel.PregameDetails.PVPSettings.SetupPossibleSizes(MapName, true);
                    squadChoosingPanel.PregameDetails.PVPSettings.ExecuteViewOnlyMode(pvpSettings);
                }
                squadChoosingPanel.PregameDetails.PVPSettings.gameObject.SetActive(true);
                squadChoosingPanel.PregameDetails.LeftPanel.SetActive(true);
                squadChoosingPanel.PregameDetails.RightPanel.SetActive(true);
                squadChoosingPanel.PregamePVPPasswordNoPoints.SetActive(IsPasswordProtected);
            }
            // These refreshes read ChoosedNation, so they must run after the branch above has set
            // it for mission rooms.
            RefreshPlayerLists();
            RefreshStartButton();

            // Assigning the callback replaces any earlier one, so repeated expands do not stack
            // squad handlers.
            squadChoosingPanel.SmallSquadList.OnSquadClicked = SelectSquad;
            RefreshSquadList();

            // Both nation buttons are cleared on every expand and rewired only for PvP, so in
            // mission rooms they do nothing when clicked.
            squadChoosingPanel.Nation1Button.onClick.RemoveAllListeners();
            squadChoosingPanel.Nation2Button.onClick.RemoveAllListeners();
            if (!isMission)
            {
                squadChoosingPanel.Nation1Button.onClick.AddListener(() => { SelectNation(EnhancedNationTeam.TeamA); });
                squadChoosingPanel.Nation2Button.onClick.AddListener(() => { SelectNation(EnhancedNationTeam.TeamB); });
            }
            RefreshNationButtons();

            KickedPanel.SetActive(false);

            // In the expanded state the password field is hidden and the same select button shows
            // its "Expanded" child and collapses the row on click. The children are found by name,
            // so renaming them in the prefab makes Find return null and throw here.
            PasswordInput.gameObject.SetActive(false);
            SelectButton.enabled = true;
            SelectButton.gameObject.SetActive(true);
            SelectButton.transform.Find("Reduced").gameObject.SetActive(false);
            SelectButton.transform.Find("Expanded").gameObject.SetActive(true);
            SelectButton.onClick.RemoveAllListeners();
            SelectButton.onClick.AddListener(() =>
            {
                ReduceRequested();
            });
            squadChoosingPanel.CreateNewSquad.onClick.RemoveAllListeners();
            squadChoosingPanel.CreateNewSquad.onClick.AddListener(() =>
            {
                // New squads are requested for the room's single generation and the nation chosen
                // at the moment of the click.
                PlayMenuGUI.ActiveInstance.CreateNewSquadRequested(BattleGenerations[0], ChoosedNation);
            });
            squadChoosingPanel.SecurePanelRoot.SetActive(false);
        }

        /// <summary>
        /// Redraws only the side lists and the start button, without relaying out the row or
        /// touching the settings views.
        /// </summary>
        public void TriggerUpdateDetails()
        {
            //force refreshing of internals
            RefreshPlayerLists();
            RefreshStartButton();
        }

        /// <summary>
        /// The pregame is left only when this room is both marked expanded and the current pregame;
        /// callers that clear the marker first skip that step.
        /// </summary>
        private void Reduce()
        {
            if (LastExpandedRoom == RoomName && PhotonLauncher.Instance.CurrentPregameName == RoomName)
            {
                Debug.Log("leaving pregame");
                PhotonLauncher.Instance.LeavePregame();
            }
            LayoutElement.preferredHeight = SizeReduced;
            squadChoosingPanel.gameObject.SetActive(false);
            squadChoosingPanel.EnterBattlePanel.SetActive(false);
            RefreshReducedSelectButton();
        }

        /// <summary>
        /// Waits before refreshing so the collapsed button state changes shortly after typing
        /// rather than on the same frame.
        /// </summary>
        private IEnumerator WaitAndRefreshSelect(float timeToWait)
        {
            yield return new WaitForSeconds(timeToWait);
            RefreshReducedSelectButton();
        }

        /// <summary>
        /// A room that is not joinable shows KickedPanel and returns early, leaving the button and
        /// input in their previous state. A locked room that has not been unlocked shows the
        /// password field instead of the button; otherwise the button shows its "Reduced" child and
        /// requests expansion.
        /// </summary>
        private void RefreshReducedSelectButton()
        {
            if (!CheckIfJoinable(RoomName))
            {
                KickedPanel.SetActive(true);
                return;
            }
            else
            {
                KickedPanel.SetActive(false);
            }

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
                SelectButton.onClick.AddListener(() =>
                {
                    ExpandRequested();
                });
            }
        }

        /// <summary>
        /// In mission rooms a different nation only logs. When the side has slots but no usable
        /// squad, an admin gets the error, a start-button refresh 5 s later and an early return
        /// with the nation unchanged. A non-admin gets the error and leaves the pregame, yet still
        /// switches to the side and refreshes. Without free slots, only an admin gets the delayed
        /// refresh.
        /// </summary>
        private void SelectNation(EnhancedNationTeam nationTeam)
        {
            if (IsMissionRoom && nationTeam != ChoosedNation)
            {
                Debug.Log("tried to join mission room with wrong nation!");
            }
            else
            {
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
                    ChoosedNation = nationTeam;
                    RefreshNationButtons();
                    RefreshSquadList();
                    UpdateTitlePlayers();
                    RefreshPlayerLists();
                    RefreshStartButton();
                }
                else
                {
                    DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSlotForThisSide"), IsPregameAdmin());
                }
            }
        }

        /// <summary>
        /// EnterBattlePanel is always shown, but the start button appears only for the admin of the
        /// current pregame. In PvP the teams must also be balanced unless the room is password
        /// protected. For example, 4 against 1 gives a difference of 3, compared with
        /// GetAllowedTeamDifference(4, 1).
        /// </summary>
        private void RefreshStartButton()
        {
            squadChoosingPanel.EnterBattlePanel.SetActive(true);
            if (PhotonLauncher.Instance.CurrentPregameName == RoomName)
            {
                //this is current pregame!
                if (IsPregameAdmin())
                {
                    if (IsMissionRoom)
                    {
                        //start mission without doing anytihng
                        squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.StartBattle").ToUpper();
                        squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
                        squadChoosingPanel.EnterBattle.onClick.AddListener(() =>
                        {
                            OnStartPressed();
                        });
                        squadChoosingPanel.EnterBattle.gameObject.SetActive(true);
                        DisplayMessage(Localization.Get("Lobby.Pregame.ReadyToStart"));
                    }
                    else
                    {
                        //make sure teams have proper size
                        squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.StartBattle").ToUpper();
                        squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
                        // Listeners are removed before this check, so when the check fails the
                        // hidden button has no click handler.
                        int playersDifference = Mathf.Abs(GetAmountOfPlayers(EnhancedNationTeam.TeamA) - GetAmountOfPlayers(EnhancedNationTeam.TeamB));
                        if (!IsPasswordProtected
                            && playersDifference > BattleroomPanel.GetAllowedTeamDifference(GetAmountOfPlayers(EnhancedNationTeam.TeamA), GetAmountOfPlayers(EnhancedNationTeam.TeamB)))
                        {
                            //disable "fight" button
                            squadChoosingPanel.EnterBattle.gameObject.SetActive(false);
                            DisplayMessage(Localization.Get("Lobby.Pregame.Error.TeamDisadvantage"));
                        }
                        else
                        {
                            squadChoosingPanel.EnterBattle.onClick.AddListener(() =>
                            {
                                OnStartPressed();
                            });
                            squadChoosingPanel.EnterBattle.gameObject.SetActive(true);
                            DisplayMessage(Localization.Get("Lobby.Pregame.ReadyToStart"));
                        }
                    }
                }
                else
                {
                    squadChoosingPanel.EnterBattle.gameObject.SetActive(false);
                    DisplayMessage(Localization.Get("Lobby.Pregame.WaitForStart"));
                }
            }
            else
            {
                // Outside this pregame the button is hidden and ErrorText keeps whatever message
                // it last showed.
                squadChoosingPanel.EnterBattle.gameObject.SetActive(false);
            }
        }

        private void OnStartPressed()
        {
            PhotonLauncher.Instance.PregameRequestStart();
        }

        /// <summary>
        /// Stores the squad locally first; only when inside this pregame is its helicopter model
        /// list, one Model per helicopter, sent through PregameRequestHelicopterListUpdate.
        /// </summary>
        private void SelectSquad(SquadData squad)
        {
            PlayerData.SetCurrentSquad(squad);
            RefreshSquadList();
            if (PhotonLauncher.Instance.CurrentPregameName == RoomName)
            {
                PhotonLauncher.Instance.PregameRequestHelicopterListUpdate(squad.Helicopters.ConvertAll((hel) => { return hel.Model; }));
            }
        }

        /// <summary>
        /// Each button's "Active" child marks the chosen side; with Unknown both are off.
        /// </summary>
        private void RefreshNationButtons()
        {
            squadChoosingPanel.Nation1Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == EnhancedNationTeam.TeamA);
            squadChoosingPanel.Nation2Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == EnhancedNationTeam.TeamB);
        }

        private void RefreshSquadList()
        {
            squadChoosingPanel.SmallSquadList.UpdateSquadList(ChoosedNation, BattleGenerations);
        }

        private Sprite GetMapImage(string mapName)
        {
            return GameData.GetMapPicture(mapName);
        }

        /// <summary>
        /// Checks the local Steam id string against the room's kicked list.
        /// </summary>
        private bool IsPlayerKicked(PregameRoom pregameRoom)
        {
            string steamID = PhotonLauncher.GetSteamIdString();
            return pregameRoom.IsSteamIdKicked(steamID);
        }

        /// <summary>
        /// Runs on every edit of the field. An exact match sets HashSucceeded, and nothing here
        /// sets it back to false. Each edit starts its own delayed refresh, which then hides the
        /// field and shows the select button once unlocked.
        /// </summary>
        private void PasswordInputFinished(string passwordInput)
        {
            if (roomPasswordEnabled)
            {
                if (passwordInput == PasswordHash)
                {
                    HashSucceeded = true;
                }
                StartCoroutine(WaitAndRefreshSelect(0.5f));
            }
        }


        /// <summary>
        /// Mission rooms accept only the chosen nation. PvP allows half of MaxSize per side by
        /// integer division: 8 gives 4 per side and 7 gives 3.
        /// </summary>
        private bool IsSideHasEnoughSlots(EnhancedNationTeam side)
        {
            if (IsMissionRoom)
            {
                return side == ChoosedNation;
            }
            return GetAmountOfPlayers(side) < RoomInfo.MaxSize / 2;
        }

        /// <summary>
        /// Mission rooms check the mission nation against the full MaxSize. PvP collects the sides
        /// below half capacity and tries them from fewest players up, joining the first side with a
        /// usable squad. Example: MaxSize 8, TeamA 2, TeamB 1 gives [TeamB, TeamA], so TeamB is
        /// tried first. The nation buttons and squad list are refreshed on every path.
        /// </summary>
        public void AutoJoinProcedure()
        {
            if (IsMissionRoom)
            {
                EnhancedNationTeam missionNation = sandboxSettings.NationTeam;
                if (GetAmountOfPlayers(missionNation) < RoomInfo.MaxSize)
                {
                    if (HasSuitableSquadsFor(missionNation))
                    {
                        SendJoinRequest(missionNation);
                    }
                    else
                    {
                        ChoosedNation = missionNation;
                        DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSuitableSquad"));
                    }
                }
                else
                {
                    ChoosedNation = missionNation;
                    DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSlotInPregame"));
                }
            }
            else
            {
                List<EnhancedNationTeam> possibleTeams = new List<EnhancedNationTeam>();
                if (GetAmountOfPlayers(EnhancedNationTeam.TeamA) < RoomInfo.MaxSize / 2)
                {
                    possibleTeams.Add(EnhancedNationTeam.TeamA);
                }
                if (GetAmountOfPlayers(EnhancedNationTeam.TeamB) < RoomInfo.MaxSize / 2)
                {
                    possibleTeams.Add(EnhancedNationTeam.TeamB);
                }

                if (possibleTeams.Count == 0)
                {
                    // The integer overload of Random.Range excludes its upper bound, so this
                    // yields 1 or 2, giving each side an even chance for the view.
                    ChoosedNation = UnityEngine.Random.Range(1, 3) == 1 ? EnhancedNationTeam.TeamA : EnhancedNationTeam.TeamB;
                    DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSlotInPregame"));
                }
                else
                {
                    EnhancedNationTeam teamToJoin = EnhancedNationTeam.TeamA;
                    bool joinFailed = true;
                    // Sorts by ascending player count so the emptier side is tried first.
                    possibleTeams.Sort((s1, s2) => GetAmountOfPlayers((s1)).CompareTo(GetAmountOfPlayers(s2)));
                    while (possibleTeams.Count > 0)
                    {
                        teamToJoin = possibleTeams[0];
                        if (HasSuitableSquadsFor(teamToJoin))
                        {
                            joinFailed = false;
                            SendJoinRequest(teamToJoin);
                            break;
                        }
                        else
                        {
                            possibleTeams.Remove(teamToJoin);
                        }
                    }
                    // After a failed loop teamToJoin holds the last side tried, which becomes the
                    // viewed side alongside the error.
                    ChoosedNation = teamToJoin;
                    if (joinFailed)
                    {
                        DisplayMessage(Localization.Get("Lobby.Pregame.Error.NoSuitableSquad"));
                    }
                }
            }

            RefreshNationButtons();
            RefreshSquadList();
        }

        /// <summary>
        /// Counts come from the name lists of the last SetParameters call; Unknown and any other
        /// value count as 0.
        /// </summary>
        private int GetAmountOfPlayers(EnhancedNationTeam side)
        {
            if (side == EnhancedNationTeam.TeamA) return Team1Players.Count;
            if (side == EnhancedNationTeam.TeamB) return Team2Players.Count;
            return 0;
        }

        /// <summary>
        /// True when PlayerData has at least one squad for this side in the room's generation.
        /// </summary>
        private bool HasSuitableSquadsFor(EnhancedNationTeam side)
        {
            int generation = BattleGenerations[0];
            return PlayerData.GetSquadCountFor(side, generation) > 0;
        }

        /// <summary>
        /// The refresh is scheduled by method name through Invoke, so renaming RefreshStartButton
        /// silently stops it. When it runs 5 s later inside the pregame, it replaces the message
        /// with a status text.
        /// </summary>
        private void DisplayMessage(string error, bool refresh = false)
        {
            squadChoosingPanel.ErrorText.text = error;
            if (refresh) Invoke("RefreshStartButton", 5f);
        }

        private void SendLeaveRequest()
        {
            PhotonLauncher.Instance.LeavePregame();
        }

        /// <summary>
        /// The joining message is shown as soon as the request is sent; this method does not wait
        /// for the join to finish.
        /// </summary>
        private void SendJoinRequest(EnhancedNationTeam side)
        {
            PhotonLauncher.Instance.JoinPregame(RoomName, side);
            DisplayMessage(Localization.Get("Lobby.Pregame.JoiningSide"));
        }

        /// <summary>
        /// Inside this pregame the side lists use the server profiles, which allow admin and kick
        /// views; otherwise they use the plain name lists.
        /// </summary>
        private void RefreshPlayerLists()
        {
            if (PhotonLauncher.Instance.CurrentPregameName == RoomName)
            {
                FillWithDetails(PhotonLauncher.Instance.PregameDetails);
            }
            else
            {
                FillForView();
            }
        }

        /// <summary>
        /// Returns "" when no pregame details are loaded.
        /// </summary>
        private string GetAdminSteamId()
        {
            if (PhotonLauncher.Instance.PregameDetails == null) return "";
            return PhotonLauncher.Instance.PregameDetails.BossId;
        }

        private string GetOwnSteamId()
        {
            return PhotonLauncher.GetSteamIdString();
        }

        private bool IsPregameAdmin()
        {
            return GetAdminSteamId() == GetOwnSteamId();
        }

        /// <summary>
        /// Mission rooms put every slot (MaxSize) on one side; PvP gives each side half. The chosen
        /// side goes to the right-hand panel, and any nation other than TeamA, Unknown included,
        /// takes the team2 branch.
        /// </summary>
        public void FillForView()
        {
            if (IsMissionRoom)
            {
                if (ChoosedNation == EnhancedNationTeam.TeamA)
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
                if (ChoosedNation == EnhancedNationTeam.TeamA)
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
        /// Empty slots on the right get ChoosedNation as their join side and those on the left get
        /// the opposite side, so clicking an empty slot requests that side through
        /// OnJoinSideRequested.
        /// </summary>
        public void FillPVPSidesOnlyView(int MaxSize, List<string> team1, List<string> team2)
        {
            PregameDetailsGUI details = squadChoosingPanel.PregameDetails;

            FillSideWithNames(details.RightTeamRoot, details.RightPanelPlayer, details.RightPanelSlot, MaxSize, team1, ChoosedNation);
            EnhancedNationTeam enemyToChooseCode = ChoosedNation == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
            FillSideWithNames(details.LeftTeamRoot, details.LeftPanelPlayer, details.LeftPanelSlot, MaxSize, team2, enemyToChooseCode);
        }

        /// <summary>
        /// No join side is passed, so empty slots in a mission view do nothing when clicked.
        /// </summary>
        public void FillPVESideOnlyView(int MaxSize, List<string> players)
        {
            PregameDetailsGUI details = squadChoosingPanel.PregameDetails;

            FillSideWithNames(details.RightTeamRoot, details.RightPanelPlayer, details.RightPanelSlot, MaxSize, players);
        }

        /// <summary>
        /// Grows the pools to names.Count participants and MaxSize - names.Count empty slots, then
        /// shows what is needed and hides the rest. Example: MaxSize 4, 3 names, 5 pooled
        /// participants and 2 empties gives 3 names shown, 2 participants hidden, 1 empty shown and
        /// 1 hidden. If names exceed MaxSize the count goes negative, so no empties are spawned and
        /// all are hidden.
        /// </summary>
        private void FillSideWithNames(
            Transform side,
            LobbyParticipantGUI player,
            LobbyEmptySlot slot,
            int MaxSize,
            List<string> names,
            EnhancedNationTeam joinSide = EnhancedNationTeam.Unknown
            )
        {
            List<LobbyParticipantGUI> participants = GetParticipantList(side, player, names.Count);
            List<LobbyEmptySlot> empties = GetEmptySlots(side, slot, MaxSize - names.Count);
            for (int i = 0, n = participants.Count; i < n; i++)
            {
                LobbyParticipantGUI part = participants[i];
                if (names.Count > i)
                {
                    part.OnlyName(names[i]);
                    part.gameObject.SetActive(true);
                }
                else
                {
                    part.gameObject.SetActive(false);
                }
            }
            int emptySlots = MaxSize - names.Count;
            for (int i = 0, n = empties.Count; i < n; i++)
            {
                // Listeners are cleared on each pass so a reused slot never collects click
                // handlers from earlier refreshes.
                empties[i].hiddenButton.onClick.RemoveAllListeners();
                if (i < emptySlots)
                {
                    empties[i].gameObject.SetActive(true);
                    if (joinSide != EnhancedNationTeam.Unknown)
                    {
                        empties[i].hiddenButton.onClick.AddListener(() =>
                        {
                            OnJoinSideRequested(joinSide);
                        }
                        );
                    }
                }
                else
                {
                    empties[i].gameObject.SetActive(false);
                }
                // Newly spawned participants are appended as last children, so moving every empty
                // slot to the end on each pass keeps the empties below the names.
                empties[i].transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// The first time a side Transform is seen, its existing children are destroyed. Both fill
        /// methods call this before GetEmptySlots, so the clearing happens before any empty slot
        /// exists under that side; calling them in the other order would destroy freshly spawned
        /// empties at the end of the frame.
        /// </summary>
        private List<LobbyParticipantGUI> GetParticipantList(Transform side, LobbyParticipantGUI player, int minAmount)
        {
            if (!participantEntries.ContainsKey(side))
            {
                participantEntries.Add(side, new List<LobbyParticipantGUI>());
                ClearChildren(side);
            }
            List<LobbyParticipantGUI> entries = participantEntries[side];
            if (entries.Count < minAmount)
            {
                for (int i = minAmount - entries.Count; i > 0; i--)
                {
                    entries.Add(player.Spawn<LobbyParticipantGUI>(side));
                }
            }
            return entries;
        }

        private List<LobbyEmptySlot> GetEmptySlots(Transform side, LobbyEmptySlot slot, int minAmount)
        {
            if (!emptyEntries.ContainsKey(side))
            {
                emptyEntries.Add(side, new List<LobbyEmptySlot>());
            }
            List<LobbyEmptySlot> entries = emptyEntries[side];
            if (entries.Count < minAmount)
            {
                for (int i = minAmount - entries.Count; i > 0; i--)
                {
                    LobbyEmptySlot newSlot = slot.Spawn<LobbyEmptySlot>(side);
                    newSlot.transform.SetAsLastSibling();
                    entries.Add(newSlot);
                }
            }
            return entries;
        }

        /// <summary>
        /// Same pooling as FillSideWithNames, but each profile picks its view from two facts:
        /// whether it is the local player and whether it is the admin. The kick callback is passed
        /// only when the local player is the admin and the profile is someone else's.
        /// </summary>
        private void FillSideWithProfiles(
            Transform side,
            LobbyParticipantGUI player,
            LobbyEmptySlot slot,
            int MaxSize,
            List<PregameProfile> profiles,
            EnhancedNationTeam emptySlotTeam = EnhancedNationTeam.Unknown
            )
        {
            List<LobbyParticipantGUI> participants = GetParticipantList(side, player, profiles.Count);
            List<LobbyEmptySlot> empties = GetEmptySlots(side, slot, MaxSize - profiles.Count);
            for (int i = 0, n = participants.Count; i < n; i++)
            {
                var part = participants[i];
                if (profiles.Count > i)
                {
                    var profile = profiles[i];

                    if (profiles[i].SteamId == GetOwnSteamId()) //if it is us
                    {
                        if (profiles[i].SteamId == GetAdminSteamId())
                        {
                            part.OnlySelfAdmin(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested);
                        }
                        else
                        {
                            part.OnlySelf(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested);
                        }
                    }
                    else
                    {
                        if (profiles[i].SteamId == GetAdminSteamId())
                        {
                            part.OnlyAdmin(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested);
                        }
                        else
                        {
                            if (IsPregameAdmin())
                            {
                                part.OnlyRegular(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested, OnKickRequested);
                            }
                            else
                            {
                                part.OnlyRegular(profile.Name, profile.Rank, profile.SteamId, profile.HeloModels, OnProfileRequested);
                            }
                        }
                    }
                    part.gameObject.SetActive(true);
                }
                else
                {
                    part.gameObject.SetActive(false);
                }
            }
            int emptySlots = MaxSize - profiles.Count;
            for (int i = 0, n = empties.Count; i < n; i++)
            {
                empties[i].hiddenButton.onClick.RemoveAllListeners();
                if (i < emptySlots)
                {
                    empties[i].gameObject.SetActive(true);
                    if (emptySlotTeam != EnhancedNationTeam.Unknown)
                    {
                        empties[i].hiddenButton.onClick.AddListener(() =>
                        {
                            OnJoinSideRequested(emptySlotTeam);
                        }
                        );
                    }
                }
                else
                {
                    empties[i].gameObject.SetActive(false);
                }
                empties[i].transform.SetAsLastSibling();
            }
        }
        /// <summary>
        /// Mirrors FillForView, but with the server profiles of the current pregame in place of the
        /// name lists.
        /// </summary>
        public void FillWithDetails(PregameRoomDetails details)
        {
            if (IsMissionRoom)
            {
                if (ChoosedNation == EnhancedNationTeam.TeamA)
                {
                    FillPVESide(RoomInfo.MaxSize, details.team1);
                }
                else
                {
                    FillPVESide(RoomInfo.MaxSize, details.team2);
                }
            }
            else
            {
                if (ChoosedNation == EnhancedNationTeam.TeamA)
                {
                    FillPVPSides(RoomInfo.MaxSize / 2, details.team1, details.team2);
                }
                else
                {
                    FillPVPSides(RoomInfo.MaxSize / 2, details.team2, details.team1);
                }
            }
        }

        /// <summary>
        /// Own-side empty slots get Unknown and so cannot be clicked; the opposite side's empties
        /// carry that side, so clicking one requests a switch.
        /// </summary>
        public void FillPVPSides(int MaxSize, List<PregameProfile> profiles1, List<PregameProfile> profiles2)
        {
            PregameDetailsGUI details = squadChoosingPanel.PregameDetails;
            FillSideWithProfiles(details.RightTeamRoot, details.RightPanelPlayer, details.RightPanelSlot, MaxSize, profiles1, EnhancedNationTeam.Unknown);
            EnhancedNationTeam enemyToChooseCode = ChoosedNation == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
            FillSideWithProfiles(details.LeftTeamRoot, details.LeftPanelPlayer, details.LeftPanelSlot, MaxSize, profiles2, enemyToChooseCode);
        }

        public void FillPVESide(int MaxSize, List<PregameProfile> profiles)
        {
            PregameDetailsGUI details = squadChoosingPanel.PregameDetails;
            FillSideWithProfiles(details.RightTeamRoot, details.RightPanelPlayer, details.RightPanelSlot, MaxSize, profiles);
        }

        /// <summary>
        /// Assumes PregameDetails is loaded and returns a profile for this id; the side comes back
        /// through the out parameter.
        /// </summary>
        private void OnProfileRequested(string steamId)
        {
            Debug.Log("OnProfileRequested for " + steamId);
            PregameProfile profile;
            EnhancedNationTeam side;
            profile = PhotonLauncher.Instance.PregameDetails.GetProfileFor(steamId, out side);
            squadChoosingPanel.ShowProfile.UpdateProfile(steamId, side, profile.Name);
            squadChoosingPanel.ShowProfile.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only reachable through the kick callback, which FillSideWithProfiles passes only to the
        /// admin.
        /// </summary>
        private void OnKickRequested(string steamId)
        {
            Debug.Log("OnKickRequested for " + steamId);
            PhotonLauncher.Instance.PregameRequestKick(steamId);
        }

        /// <summary>
        /// Ignores Unknown and any side the server details already list the local player on;
        /// everything else goes through the normal side-selection checks.
        /// </summary>
        private void OnJoinSideRequested(EnhancedNationTeam desiredTeam)
        {
            if (desiredTeam == EnhancedNationTeam.Unknown) return;
            if (PhotonLauncher.Instance.PregameDetails != null && PhotonLauncher.Instance.PregameDetails.GetSideFor(GetOwnSteamId()) == desiredTeam) return;
            SelectNation(desiredTeam);
        }


        /// <summary>
        /// Iterates backwards over the children; Destroy takes effect at the end of the frame, so
        /// childCount stays the same during the loop.
        /// </summary>
        protected void ClearChildren(Transform from)
        {
            for (int i = from.childCount - 1; i >= 0; i--)
            {
                Destroy(from.GetChild(i).gameObject);
            }
        }
    }
}
