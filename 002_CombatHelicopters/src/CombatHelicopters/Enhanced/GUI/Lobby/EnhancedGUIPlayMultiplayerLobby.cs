/*
 * Drives the multiplayer wait-room screen: it creates or joins a pregame room, shows its settings
 * and teams, and lets the room boss change the map, mode, options and password. Creating or
 * joining starts a coroutine that polls the room browser for up to about a second, then hands the
 * result to ShowWaitRoom. ShowWaitRoom runs FullRebuildWaitRoom and CheckRoomForChanges, which
 * copy RoomInfo into the selectors and UI and check whether the broadcast squadron still fits the
 * room. User edits go through OnGameSettingsChanged, which sends a Photon configuration hashtable
 * and then redraws. Re-entrancy flags keep these programmatic redraws from sending settings again.
 * FullCleanup resets all of this state and restores the squadron that was active before the room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using Photon.LoadBalancing.GameCommon.DataClasses;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    /// <summary>
    /// Singleton screen for one pregame room at a time. RoomInfo holds that room, and the _is…
    /// flags guard against re-entry while selectors are set from code.
    /// </summary>
    public sealed class EnhancedGUIPlayMultiplayerLobby : JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>
    {
        // active room content
        public GameObject navigationInRoomPanel;
        public TextMeshProUGUI navigationInRoomText;
        [Space(10f)]
        public UIFadeAnimation rootPanel;
        [Space(10f)]
        public UIFadeAnimation creatingRoomPanel;
        public UIFadeAnimation joiningRoomPanel;
        public UIFadeAnimation adjustingRoomPanel;
        public GameObject runningGameMaskPanel;
        [Space(10f)]
        public TextMeshProUGUI roomNameText;
        public TextMeshProUGUI battleSettingsText;
        public TextMeshProUGUI battleOptionsText;
        public TextMeshProUGUI playersHeaderText;
        public TextMeshProUGUI playersAmountText;
        [Space(10f)]
        public Button leaveRoomButton;
        public Button startBattleButton;
        public Button joinRoomButton;
        [Space(10f)] public Color inactiveStartButtonColor;
        [Space(10f)] public Color activeStartButtonColor = new Color32(0x1D, 0x4E, 0x52, 0xFF);
        // game settings
        [Space(10f)]
        public EnhancedGUIPlayBrowserGamemode gamemodeButtonPvP;
        public EnhancedGUIPlayBrowserGamemode gamemodeButtonPvE;
        // environment
        [Space(10f)]
        public EnhancedGUIPlayMultiplayerLobbyTeam teamA;
        public EnhancedGUIPlayMultiplayerLobbyTeam teamB;
        // map fields
        [Space(10f)]
        public GUIInfoProviderMap mapInfoProvider;

        public TextMeshProUGUI mapGamemodeText;
        
        public EnhancedUITextSelection optionSelectionMap;
        public EnhancedUITextSelection optionSelectionTeam;
        public Button optionSelectionNext;
        public Button optionSelectionPrevious;
        
        public GameObject optionSelectedUSA;
        public GameObject optionSelectedUSSR;
        // advanced
        [Space(10f)]
        public EnhancedGUIGameSettings gameSettings;
        public InputField gamePassword;

        // squadrons
        [Space(10f)]
        public EnhancedGUISquadronsSelection squadronsToSelect;
        public TextMeshProUGUI squadronToSelectHeader;
        public GameObject squadronToSelectUSA;
        public GameObject squadronToSelectUSSR;
        public Button squadronToSelectAddNew;
        // joining failure
        [Space(10f)]
        public UIFadeAnimation lobbyError;
        public TextMeshProUGUI lobbyErrorHeader;
        public TextMeshProUGUI lobbyErrorMessage;
        public Button lobbyErrorContinue;
        
        /// <summary>
        /// Handle of the JoinGameWorker coroutine, kept so TryToLeaveRoom can stop a join that is
        /// still pending.
        /// </summary>
        private Coroutine _waitingCoroutine;
        /// <summary>
        /// Handle of the external-join coroutine; WaitForExternalGameJoin stops any previous one,
        /// so only one runs at a time.
        /// </summary>
        private Coroutine _waitForExternalGameJoin;
        
        /// <summary>
        /// Language the map list was last built for; TryRebuildMaps skips the rebuild while it
        /// matches Localization.CurrentLanguage.
        /// </summary>
        private string _mapLocalization;
        /// <summary>
        /// Raw map keys in the same order as the options of optionSelectionMap, so a selector index
        /// can be used directly as an index into this array.
        /// </summary>
        private string[] _rawMapsArray;

        /// <summary>
        /// Set just before a newly created room is shown; FullRebuildWaitRoom clears it when it
        /// finishes.
        /// </summary>
        private bool _isRebuildingNewRoomFirstTime;
        /// <summary>
        /// Re-entrancy guard shared by FullRebuildWaitRoom and PeekRunningGame;
        /// OnGameSettingsChanged also ignores input while it is set.
        /// </summary>
        private bool _isRebuildingWaitRoom;
        /// <summary>
        /// Becomes true after the first full rebuild. After that, the boss no longer has settings
        /// and UI re-applied from RoomInfo on later rebuilds.
        /// </summary>
        private bool _isRebuildingWaitRoomForFirstTime;
        private bool _isApplyingGameSettings;

        /// <summary>
        /// True while AdjustRoomSettings is writing selectors from RoomInfo, so the change events
        /// they raise do not send settings back to the server.
        /// </summary>
        private bool _isReadjustingRoomSettings;
        /// <summary>
        /// True while AdjustRoomUI runs; it also makes the password listener ignore the text
        /// written from RoomInfo.Hash.
        /// </summary>
        private bool _isReadjustingRoomUI;

        /// <summary>
        /// Set by SelectTeam when the boss changes side, so the next full rebuild sends the room
        /// settings again.
        /// </summary>
        private bool _wasBossChangingTeam;
        
        /// <summary>
        /// Room currently shown; it is default(EnhancedRoomInfo) when no room is shown, and many
        /// methods treat that value as "nothing to do".
        /// </summary>
        public EnhancedRoomInfo RoomInfo { get; private set; }
        public bool IsWaitingForNewRoom { get; private set; }
        public bool IsWaitingForRoomToJoin { get; private set; }
        
        public EnhancedGUIPlayBrowserRoom BrowserRoomReference { get; private set; }
        public bool IsShowingRoomInstance { get; private set; }

        public EnhancedNationTeam SelectedTeam { get; private set; }
        public bool SelectedGamemodeIsPvP { get; private set; }

        /// <summary>
        /// Index-based lookup into _rawMapsArray. For example, selection 2 of ["a","b","c"] with
        /// night on gives "c_night".
        /// </summary>
        [CanBeNull]
        public string SelectedMapName
        {
            get
            {
                // mapName is null when the list has not been built or the selector index is past
                // its end.
                var mapName = _rawMapsArray == null || optionSelectionMap.Selection >= _rawMapsArray.Length
                    ? null
                    : _rawMapsArray[optionSelectionMap.Selection];
                if (gameSettings.IsNight)
                    mapName += "_night";
                return mapName;
            }
        }

        /// <summary>
        /// PvP uses the map's PvP mode name; otherwise the first sandbox mission of the map. Both
        /// are looked up by the night-suffixed name from SelectedMapName.
        /// </summary>
        [NotNull]
        public string SelectedMapMode => SelectedGamemodeIsPvP
            ? GameData.GetMapPvPMode(SelectedMapName).modeName
            : GameData.GetMapSandboxMissions(SelectedMapName)[0];
            
        /// <summary>
        /// First generation listed for the selected map.
        /// </summary>
        public int SelectedGeneration => GameData.GetMapGenerations(SelectedMapName)[0];
        /// <summary>
        /// Maps the player-count selector to a room size. PvP: index 0 gives 6, 1 gives 8, 2 gives
        /// 10, and any other index also gives 6. PvE: index 1 gives 4, anything else gives 2.
        /// </summary>
        public int SelectedMaxPlayers
        {
            get
            {
                switch (SelectedGamemodeIsPvP)
                {
                    case true:
                        switch (gameSettings.optionPVPPlayers.Selection)
                        {
                            case 2: return 10;
                            case 1: return 8;
                            default: return 6;
                        }
                    default:
                        switch (gameSettings.optionPVEPlayers.Selection)
                        {
                            case 1: return 4;
                            default: return 2;
                        }
                }
            }
        }
        /// <summary>
        /// Selector index 0 means prototypes are not allowed; any other index allows them.
        /// </summary>
        public bool PrototypesDisallowed => gameSettings.optionAllowPrototypes.Selection == 0;

        /// <summary>
        /// Squadron last sent to the room; null when nothing has been sent or after
        /// ClearAndBroadcastSquadron.
        /// </summary>
        public SquadData BroadcastedSquadron { get; private set; }
        /// <summary>
        /// Squadron that was current before the first broadcast; it is written back to PlayerData
        /// on clear and on cleanup.
        /// </summary>
        public SquadData OriginalSquadron { get; private set; }
        
        /// <summary>
        /// True while either adjustment pass runs; OnGameSettingsChanged uses it to ignore events
        /// raised by its own selector updates.
        /// </summary>
        public bool IsReadjustingRoom => _isReadjustingRoomSettings || _isReadjustingRoomUI;

        /// <summary>
        /// Wires every input source into OnGameSettingsChanged or its own handler, then hides all
        /// panels until a room is shown.
        /// </summary>
        protected override void OnAwake()
        {
            gameSettings.OnSettingChanged += OnGameSettingsChanged;
            // Password edits count as a settings change only for the boss; for other players the
            // field just mirrors the room's hash.
            gamePassword.onValueChanged.AddListener(v =>
            {
                if (IsRoomBoss())
                    OnGameSettingsChanged();
            });

            // Map selector changes go through the same guarded path, so SetSelection calls made
            // during readjustment are ignored there.
            optionSelectionMap.OnSelectionChanged += (i, s) => OnGameSettingsChanged();
            
            gamemodeButtonPvP.OnGamemodeSelected += () => OnGamemodeChangeRequested(true);
            gamemodeButtonPvE.OnGamemodeSelected += () => OnGamemodeChangeRequested(false);

            leaveRoomButton.onClick.AddListener(OnLeaveRoom);
            startBattleButton.onClick.AddListener(OnStartBattle);
            joinRoomButton.onClick.AddListener(OnJoinRoom);
            lobbyErrorContinue.onClick.AddListener(OnContinueLobbyError);

            // With only two teams, both the previous and the next buttons switch to the other
            // side.
            optionSelectionPrevious.onClick.AddListener(() => SelectTeam(SelectedTeam == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA));
            optionSelectionNext.onClick.AddListener(() => SelectTeam(SelectedTeam == EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA));
            
            squadronToSelectAddNew.onClick.AddListener(OnAddNewSquadronForActiveContext);
            
            navigationInRoomPanel.SetActive(false);
            rootPanel.SetActive(false, true);
            creatingRoomPanel.SetActive(false, true);
            joiningRoomPanel.SetActive(false, true);
            adjustingRoomPanel.SetActive(false, true);
            lobbyError.SetActive(false, true);
            runningGameMaskPanel.SetActive(false);

            // A dropped game connection closes the wait room without bringing back the browser
            // panel (HideWaitRoom(false)).
            PhotonLauncher.GameWasDisconnected.AddListener(OnGameWasDisconnected);
        }

        /// <summary>
        /// Removes the static listener so the launcher does not keep calling into a destroyed
        /// singleton.
        /// </summary>
        protected override void OnSingletonDestroyed()
        {
            PhotonLauncher.GameWasDisconnected.RemoveListener(OnGameWasDisconnected);
        }
        
        private void OnGameWasDisconnected()
        {
            HideWaitRoom(false);
        }

        #region Room states

        /// <summary>
        /// Boss checks need both pregame details and a pregame RoomInfo; a peeked running game
        /// therefore never counts as bossed by the local user.
        /// </summary>
        public bool IsRoomBoss()
        {
            if (PregameRoomDetails == null || !RoomInfo.IsPregame)
                return false;

            return PregameRoomDetails.BossId == EnhancedPlatform.GetController().GetUserID();
        }

        /// <summary>
        /// Scans team1 and then team2 for the boss id. Unknown means there are no pregame details,
        /// the room is not pregame, or the boss is in neither list.
        /// </summary>
        public EnhancedNationTeam GetBossTeam()
        {
            if (PregameRoomDetails == null || !RoomInfo.IsPregame)
                return EnhancedNationTeam.Unknown;

            var boss = PregameRoomDetails.BossId;

            for (var i = 0; i < PregameRoomDetails.team1.Count; i++)
            {
                if (PregameRoomDetails.team1[i].SteamId == boss)
                    return EnhancedNationTeam.TeamA;
            }
            
            for (var i = 0; i < PregameRoomDetails.team2.Count; i++)
            {
                if (PregameRoomDetails.team2[i].SteamId == boss)
                    return EnhancedNationTeam.TeamB;
            }

            return EnhancedNationTeam.Unknown;
        }

        /// <summary>
        /// Unlike IsRoomBoss, this does not require RoomInfo to be a pregame room, only that
        /// pregame details exist.
        /// </summary>
        public bool IsPlayerRoomBoss([NotNull] in string identity)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            if (PregameRoomDetails == null)
                return false;

            return PregameRoomDetails.BossId == identity;
        }
        
        /// <summary>
        /// Capacity per side: in a mission one side may take all of MaxPlayers, in PvP half of it
        /// (integer division). For example, PvP with MaxPlayers 10 and 5 players on the side: 5
        /// &gt; 5 is false, so the side is full.
        /// </summary>
        public bool IsSideHasEnoughSlots(in EnhancedNationTeam side)
        {
            var amount = GetAmountOfPlayers(side);
            return RoomInfo.IsMission 
                ? RoomInfo.MaxPlayers > amount
                : (RoomInfo.MaxPlayers / 2) > amount;
        }
        
        /// <summary>
        /// Counts come from RoomInfo's team lists, not from PregameRoomDetails. A missing list or
        /// any other team value counts as 0.
        /// </summary>
        public int GetAmountOfPlayers(in EnhancedNationTeam side)
        {
            switch (side)
            {
                case EnhancedNationTeam.TeamA: return RoomInfo.TeamA?.Count ?? 0;
                case EnhancedNationTeam.TeamB: return RoomInfo.TeamB?.Count ?? 0;
                default: return 0;
            }
        }
        
        /// <summary>
        /// Uses the room's first generation, so RoomInfo.Generations must hold at least one entry.
        /// </summary>
        public bool HasSuitableSquadsFor(in EnhancedNationTeam side)
        {
            var generation = RoomInfo.Generations[0];
            return PlayerData.GetSquadCountFor(side, generation, true) > 0;
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Ignored while another create or join wait is running. Otherwise it clears any previous
        /// room state first, so the new room starts from defaults.
        /// </summary>
        public void WaitForNewlyCreateGame([NotNull] in string roomName)
        {
            if (roomName == null)
                throw new ArgumentNullException(nameof(roomName));
            
            if (IsWaitingForNewRoom || IsWaitingForRoomToJoin)
                return;

            FullCleanup();
            
            IsWaitingForNewRoom = true;
            StartCoroutine(NewGameWorker(roomName));
        }
        
        /// <summary>
        /// Shows the creating panel, waits 0.3 s, then checks the browser's pregame list every
        /// frame. The loop runs for up to one second of wall-clock time (DateTime.Now), so it does
        /// not depend on Unity's time scale.
        /// </summary>
        private IEnumerator NewGameWorker(string roomName)
        {
            creatingRoomPanel.SetActive(true, false);
            
            yield return new WaitForSeconds(0.3f);
            
            var target = (PregameRoom)null;
            var start = DateTime.Now;
            while (target == null && (DateTime.Now - start).TotalSeconds < 1.0)
            {
                if (EnhancedGUIPlayBrowser.PregameList.ContainsKey(roomName))
                    target = EnhancedGUIPlayBrowser.PregameList[roomName];
                
                yield return new WaitForEndOfFrame();
            }

            // The waiting flag and panel are cleared on both success and timeout, before the
            // result is checked.
            IsWaitingForNewRoom = false;
            creatingRoomPanel.SetActive(false, false);

            // Timeout: the room never appeared in the list, so the client leaves the pregame on
            // the server instead of staying in a room with no UI.
            if (target == null)
            {
                PhotonLauncher.GetInstance().LeavePregame();
                Debug.LogError($"New room of name '{roomName}' not found.");
                yield break;
            }
            
            // Set before ShowWaitRoom, because that call runs the first FullRebuildWaitRoom, which
            // clears the flag when done.
            _isRebuildingNewRoomFirstTime = true;
            
            var targetInfo = new EnhancedRoomInfo(in roomName, in target);
            ShowWaitRoom(targetInfo);
        }
        
        /// <summary>
        /// Moves the lobby to the play tab with the multiplayer browser open, then resolves the
        /// room once the list has been refreshed.
        /// </summary>
        public void WaitForExternalGameJoin(bool inLobby, string roomName)
        {
            if (_waitForExternalGameJoin != null)
                StopCoroutine(_waitForExternalGameJoin);
            
            EnhancedGUIPlay.GetInstance().ForceBattleRoomHide();
            EnhancedGUILobby.GetInstance().rootNavigation.Select("play");
            EnhancedGUIPlayBrowser.GetInstance().SetMultiplayerSelectionActive(true);
            
            _waitForExternalGameJoin = StartCoroutine(ExternalJoinGameWorker(inLobby, roomName));
        }

        private IEnumerator ExternalJoinGameWorker(bool inLobby, string roomName)
        {
            // When no refresh is running, one is started; the worker waits for the refresh to finish,
            // so the target room is in the browser list before the lookup. The 0.1 s pause gives the
            // refresh time to mark itself active.
            if (!EnhancedGUIPlayBrowser.GetInstance().refreshingInfo.IsActive)
            {
                EnhancedGUIPlayBrowser.GetInstance().RebuildRoomList(false);
                yield return new WaitForSeconds(0.1f);
            }
            
            while (EnhancedGUIPlayBrowser.GetInstance().refreshingInfo.IsActive)
            {
                yield return new WaitForEndOfFrame();
            }

            var browserInstance = EnhancedGUIPlayBrowser.GetInstance().GetRoomInstance(roomName);
            if (browserInstance == null)
            {
                Debug.LogError($"room of name '{roomName}' not exist");
                yield break;
            }

            // A room still in its lobby is joined through its browser entry; a room with a game
            // already running is only displayed through PeekRunningGame.
            if (inLobby)
            {
                browserInstance.Join();
            }
            else
            {
                PeekRunningGame(browserInstance);
            }

            _waitForExternalGameJoin = null;
        }

        /// <summary>
        /// Joins are skipped when the named room is already shown or when another create or join
        /// wait is running.
        /// </summary>
        public void WaitForInternalGameJoin([NotNull] in string roomName, bool isGameRunning)
        {
            if (roomName == null)
                throw new ArgumentNullException(nameof(roomName));
            
            if (RoomInfo.Equals(default(EnhancedRoomInfo)) == false && RoomInfo.RoomName == roomName)
            {
                Debug.LogWarning($"ignoring game join as we are already in room of name '{roomName}'", this);
                return;
            }
            
            if (IsWaitingForNewRoom || IsWaitingForRoomToJoin)
                return;

            // A panel is shown only for a running game: "adjusting" when a room is already on
            // screen (switching rooms), "joining" when none is.
            if (isGameRunning)
            {
                if (RoomInfo.Equals(default(EnhancedRoomInfo)) == false)
                    adjustingRoomPanel.SetActive(true, false);
                else
                    joiningRoomPanel.SetActive(true, false);
            }
            
            IsWaitingForRoomToJoin = true;
            _waitingCoroutine = StartCoroutine(JoinGameWorker(roomName));
        }
        
        /// <summary>
        /// Polls the browser for the room's entry each frame for up to one second, then shows the
        /// wait room from that entry's RoomInfo.
        /// </summary>
        private IEnumerator JoinGameWorker(string roomName)
        {
            var target = (EnhancedGUIPlayBrowserRoom)null;
            var start = DateTime.Now;
            while (target == null && (DateTime.Now - start).TotalSeconds < 1.0)
            {
                target = EnhancedGUIPlayBrowser.GetInstance().GetRoomInstance(roomName);
                yield return new WaitForEndOfFrame();
            }

            // Both panels are hidden whatever the outcome; only one of them may have been shown.
            IsWaitingForRoomToJoin = false;
            
            adjustingRoomPanel.SetActive(false, false);
            joiningRoomPanel.SetActive(false, false);

            // Same timeout handling as for a new room: leave the pregame and log.
            if (target == null)
            {
                PhotonLauncher.GetInstance().LeavePregame();
                Debug.LogError($"Room to join of name '{roomName}' not found.");
                yield break;
            }

            var targetInfo = target.RoomInfo;
            ShowWaitRoom(targetInfo);
        }
        
        /// <summary>
        /// Returns false only when a join was still pending; that join's coroutine is stopped and
        /// the screen is left as it was. Returns true in every other case.
        /// </summary>
        public bool TryToLeaveRoom([NotNull] in string roomName)
        {
            if (roomName == null)
                throw new ArgumentNullException(nameof(roomName));

            joiningRoomPanel.SetActive(false, false);
            
            if (IsWaitingForRoomToJoin)
            {
                StopCoroutine(_waitingCoroutine);
                IsWaitingForRoomToJoin = false;
                return false;
            }

            // Hides the room if its name matches, or, for an empty name, if the wait room is
            // visible. For example, TryToLeaveRoom("") with the panel open hides it. A null name
            // has already thrown.
            if ((string.IsNullOrEmpty(roomName) && rootPanel.IsActive) || RoomInfo.RoomName == roomName)
                HideWaitRoom(true);

            // Clears the expected map name, so a later ValidateLocalToRemoteRoomSync does not wait
            // for an update from the room just left.
            ResetLocalToRemoteRoomSyncState();
            return true;
        }

        /// <summary>
        /// RoomInfo must be set first, because the chat, FullRebuildWaitRoom and
        /// CheckRoomForChanges all read it.
        /// </summary>
        public void ShowWaitRoom(in EnhancedRoomInfo roomInfo)
        {
            RoomInfo = roomInfo;
            
            EnhancedGUIPlayMultiplayerChat.GetInstance().AdjustChatForPregame(roomInfo);
            
            rootPanel.SetActive(true, false);
            EnhancedGUIPlayBrowser.GetInstance().rootPanel.SetActive(false, false);
            
            FullRebuildWaitRoom();
            // Runs after the rebuild so it compares the room now shown with the last snapshot in
            // _oldRoomInfo.
            CheckRoomForChanges();
        }

        /// <summary>
        /// Cleanup runs after the panel is hidden, and it also restores the squadron that was
        /// current before the room.
        /// </summary>
        public void HideWaitRoom(bool reactivateBrowserRoot)
        {
            rootPanel.SetActive(false, false);

            if (reactivateBrowserRoot)
                EnhancedGUIPlayBrowser.GetInstance().rootPanel.SetActive(true, false);

            FullCleanup();
        }

        #endregion
        
        #region Game Configuration Tracking
        
        /// <summary>
        /// Returns the same flag that blocks OnStartBattle while it is true.
        /// </summary>
        public bool RoomIsDirty => _roomIsInSyncWithRemote;
        /// <summary>
        /// Snapshot of the room from the previous CheckRoomForChanges, used to detect changes in
        /// map, generation, prototypes and settings.
        /// </summary>
        private EnhancedRoomInfo _oldRoomInfo;
        /// <summary>
        /// True while a room change is waiting for the remote side. OnStartBattle starts a battle
        /// only when this and the squadron flag are both false.
        /// </summary>
        private bool _roomIsInSyncWithRemote;
        /// <summary>
        /// True while a squadron change is waiting for the remote side; set through
        /// SetSquadSyncingState.
        /// </summary>
        private bool _squadronsAreInSyncWithRemote;

        /// <summary>
        /// Map name recorded at the end of CheckRoomForChanges; ValidateLocalToRemoteRoomSync waits
        /// for RoomInfo to show this map again.
        /// </summary>
        private string _expectedRoomUpdateName;

        /// <summary>
        /// Clears the room-pending flag only when no expected name is set or RoomInfo.MapName
        /// matches it, and no squadron change is pending.
        /// </summary>
        public void ValidateLocalToRemoteRoomSync()
        {
            if (_expectedRoomUpdateName != null && !string.Equals(_expectedRoomUpdateName, RoomInfo.MapName))
                return;

            if (_squadronsAreInSyncWithRemote)
                return;
            
            _roomIsInSyncWithRemote = false;
            UpdateStartButtonState(true);
        }

        /// <summary>
        /// Passing true marks a squadron change as pending; pass false once it has been confirmed.
        /// </summary>
        public void SetSquadSyncingState(bool isSyncing) => _squadronsAreInSyncWithRemote = isSyncing;
        
        private void ResetLocalToRemoteRoomSyncState()
        {
            _expectedRoomUpdateName = null;
            UpdateStartButtonState(true);
        }

        public void UpdateStartButtonState(bool isActive)
        {
        }

        #endregion

        #region Rebuild

        /// <summary>
        /// Redraws the whole wait room from RoomInfo and PregameRoomDetails. It returns early while
        /// already rebuilding or when either source is missing.
        /// </summary>
        public void FullRebuildWaitRoom()
        {
            if (_isRebuildingWaitRoom)
            {
                Debug.Log("running game or wait room is being already rebuilding", this);
                return;
            }

            if (RoomInfo.Equals(default(EnhancedRoomInfo)) || string.IsNullOrEmpty(RoomInfo.MapName))
            {
                Debug.Log("ignore Wait Room rebuild because of missing room info", this);
                return;
            }

            if (PregameRoomDetails == null)
            {
                Debug.Log("ignore Wait Room rebuild because of missing pregame room info", this);
                return;
            }

            _isRebuildingWaitRoom = true;
            
            var isBoss = IsRoomBoss();
            // Non-bosses take settings from RoomInfo on every rebuild. The boss takes them only on
            // the first rebuild, since re-applying RoomInfo later would reset the boss's own
            // selectors.
            if (!_isRebuildingWaitRoomForFirstTime || !isBoss)
            {
                _isRebuildingWaitRoomForFirstTime = true;
                AdjustRoomSettings(true);
                AdjustRoomUI();
            }
           
            // teams update
            var bossTeam = GetBossTeam();

            // Slots per team list: all of MaxPlayers in a mission, half in PvP. For example,
            // MaxPlayers 8 in PvP gives 4 per side.
            var amount = RoomInfo.IsMission 
                ? RoomInfo.MaxPlayers 
                : RoomInfo.MaxPlayers / 2;
            
            
            // In a mission, the third argument is true for the team opposite the boss; in PvP it
            // is always false.
            teamA.SetTeamInfo(PregameRoomDetails.team1, amount, RoomInfo.IsMission && bossTeam == EnhancedNationTeam.TeamB);
            teamB.SetTeamInfo(PregameRoomDetails.team2, amount, RoomInfo.IsMission && bossTeam == EnhancedNationTeam.TeamA);

            // validate squadron sync
            if (BroadcastedSquadron != null && BroadcastedSquadron.NationTeam == SelectedTeam)
            {
                var localIdentity = EnhancedPlatform.GetController().GetUserID();
                var profiles = SelectedTeam == EnhancedNationTeam.TeamA ? PregameRoomDetails.team1 : PregameRoomDetails.team2;

                var discardedHelicopters = false;
                for (var i = 0; i < profiles.Count; i++)
                {
                    var profile = profiles[i];
                    if (profile.SteamId != localIdentity)
                        continue;

                    if (profile.HeloModels.Count > 0)
                        break;
                    
                    discardedHelicopters = true;
                    break;
                }

                if (discardedHelicopters)
                {
                    var squadron = BroadcastedSquadron;
                    SetAndBroadcastSquadron(squadron);
                    SetSquadSyncingState(true);
                }
            }
            
            // Ends the apply cycle that OnApplyGameSettings started.
            OnGameSettingsApplied();
            
            // A team switch by the boss is followed by sending the settings again once the new
            // team layout has been drawn.
            if (_wasBossChangingTeam)
            {
                _wasBossChangingTeam = false;
                OnApplyGameSettings();
            }
            
            if (IsRoomBoss())
            {
                UpdateStartButtonState(!_roomIsInSyncWithRemote && !_squadronsAreInSyncWithRemote);
            }
            
            _isRebuildingNewRoomFirstTime = false;
            _isRebuildingWaitRoom = false;
        }

        /// <summary>
        /// Shows a game that is already running, taken from its browser entry, in the same panel.
        /// There is no pregame data, so both team lists are drawn empty and no squadron checks run.
        /// </summary>
        public void PeekRunningGame([NotNull] in EnhancedGUIPlayBrowserRoom roomInstance)
        {
            if (roomInstance == null)
                throw new ArgumentNullException(nameof(roomInstance));
            
            if (_isRebuildingWaitRoom)
            {
                Debug.Log("running game or wait room is being already rebuilding", this);
                return;
            }
            
            _isRebuildingWaitRoom = true;
            // Marks the screen as a peek; OnLeaveRoom then hides it locally and AdjustDrawnGame
            // keeps it up to date.
            IsShowingRoomInstance = true;
            
            BrowserRoomReference = roomInstance;
            RoomInfo = roomInstance.RoomInfo;
            
            rootPanel.SetActive(true, false);
            EnhancedGUIPlayBrowser.GetInstance().rootPanel.SetActive(false, false);

            AdjustRoomSettings(true);
            AdjustRoomUI();

            var bossTeam = GetBossTeam();
            
            var amount = RoomInfo.IsMission 
                ? RoomInfo.MaxPlayers 
                : RoomInfo.MaxPlayers / 2;
            
            teamA.SetTeamInfo(new List<PregameProfile>(), amount, RoomInfo.IsMission && bossTeam == EnhancedNationTeam.TeamB);
            teamB.SetTeamInfo(new List<PregameProfile>(), amount, RoomInfo.IsMission && bossTeam == EnhancedNationTeam.TeamA);
            
            OnGameSettingsApplied();
            
            _isRebuildingWaitRoom = false;
        }

        /// <summary>
        /// Cleanup runs first, so RoomInfo is default before the browser comes back.
        /// </summary>
        public void HideRunningGame()
        {
            FullCleanup();
            rootPanel.SetActive(false, false);
            EnhancedGUIPlayBrowser.GetInstance().rootPanel.SetActive(true, false);
        }

        /// <summary>
        /// Compares the current room with the previous snapshot. Map, generation or prototype
        /// changes drop the broadcast squadron; for the boss, setting changes cause the room
        /// configuration to be sent again.
        /// </summary>
        private void CheckRoomForChanges()
        {
            var squadronValidationFail = false;
            
            // On the first call the snapshot is the current room, so nothing counts as changed.
            if (_oldRoomInfo.Equals(default(EnhancedRoomInfo)))
                _oldRoomInfo = RoomInfo;

            // The night suffix is removed before comparing, so switching "x" to "x_night" keeps
            // the squadron, while switching to a different map drops it.
            var oldMap = _oldRoomInfo.MapName.Replace("_night", string.Empty);
            var newMap = RoomInfo.MapName.Replace("_night", string.Empty);
            
            if (oldMap != newMap)
            {
                squadronValidationFail = true;
                _roomIsInSyncWithRemote = true;
            }
            else
            {
                // Same map but a different first generation from the broadcast squadron: the
                // squadron no longer fits and is cleared.
                var generations = GameData.GetMapGenerations(RoomInfo.MapName);
                if (BroadcastedSquadron != null && BroadcastedSquadron.generation != generations[0])
                {
                    squadronValidationFail = true;
                    _roomIsInSyncWithRemote = true;
                }
                else
                {
                    // Only the change from allowed to disallowed matters, and only if the current
                    // squad has at least one helicopter marked Prototype; entries with no info are
                    // skipped.
                    if (_oldRoomInfo.AllowsPrototypes != RoomInfo.AllowsPrototypes)
                    {
                        if (!RoomInfo.AllowsPrototypes)
                        {
                            var hasProto = false;
                            for (var i = 0; i < PlayerData.CurrentSquad.Helicopters.Count; i++)
                            {
                                var info = PlayerData.CurrentSquad.Helicopters[i].GetHelicopterInfo();
                                if (info == null)
                                    continue;
                                
                                if (!info.Prototype) 
                                    continue;

                                hasProto = true;
                                break;
                            }

                            if (hasProto)
                            {
                                _roomIsInSyncWithRemote = true;
                                squadronValidationFail = true;
                            }
                        }
                    }
                }
            }

            // Sends an empty helicopter list and restores the original squad, then marks the
            // squadron as pending until confirmed.
            if (squadronValidationFail)
            {
                ClearAndBroadcastSquadron();
                SetSquadSyncingState(true);
            }
            
            if (IsRoomBoss())
            {
                var settingChanged = false;
                // A change in size or mode is enough to send the settings again; the detailed
                // checks below run only when both match.
                if (_oldRoomInfo.MaxPlayers != RoomInfo.MaxPlayers)
                {
                    settingChanged = true;
                }
                else if (_oldRoomInfo.IsMission != RoomInfo.IsMission)
                {
                    settingChanged = true;
                }
                else
                {
                    // Rebuilds PlayerData's settings from the local selectors so they can be
                    // compared field by field with the settings stored in the room.
                    SetupInternalSettings();

                    // Uses the previous snapshot's mode, which here is the same as the current
                    // one, because the mode comparison above found no change.
                    if (_oldRoomInfo.IsMission)
                    {
                        if (PlayerData.SandboxSettings.PlayerAmount != RoomInfo.OriginalSandboxMissionSettings.PlayerAmount)
                            settingChanged = true;
                        else if (PlayerData.SandboxSettings.Difficulty != RoomInfo.OriginalSandboxMissionSettings.Difficulty)
                            settingChanged = true;
                        else if (PlayerData.SandboxSettings.HardcoreModeValue != RoomInfo.OriginalSandboxMissionSettings.HardcoreModeValue)
                            settingChanged = true;
                        else if (PlayerData.SandboxSettings.ConcurrentTasks != RoomInfo.OriginalSandboxMissionSettings.ConcurrentTasks)
                            settingChanged = true;
                        else if (PlayerData.SandboxSettings.AdditionalTimer != RoomInfo.OriginalSandboxMissionSettings.AdditionalTimer)
                            settingChanged = true;
                        else if (PlayerData.SandboxSettings.AdvancedMode != RoomInfo.OriginalSandboxMissionSettings.AdvancedMode)
                            settingChanged = true;
                    }
                    else
                    {
                        // PvP compares hardcore, advanced-only and side size. For example, a local
                        // SideAmount of 5 against a room value of 4 causes a resend.
                        if (PlayerData.PvPSettings.HardcoreMode != RoomInfo.OriginalPvPSettings.HardcoreMode)
                            settingChanged = true;
                        else if (PlayerData.PvPSettings.AdvancedOnly != RoomInfo.OriginalPvPSettings.AdvancedOnly)
                            settingChanged = true;
                        else if (PlayerData.PvPSettings.SideAmount != RoomInfo.OriginalPvPSettings.SideAmount)
                            settingChanged = true;
                    }
                }

                if (settingChanged)
                {
                    OnApplyGameSettings();
                }
            }
            
            if (IsRoomBoss())
            {
                UpdateStartButtonState(!_roomIsInSyncWithRemote && !_squadronsAreInSyncWithRemote);
            }

            // Records the map this check expects, then takes a new snapshot, so the next call
            // compares against this room.
            _expectedRoomUpdateName = RoomInfo.MapName;
            _oldRoomInfo = RoomInfo;
        }

        /// <summary>
        /// Returns the screen to "no room": clears RoomInfo and every flag, hides the transient
        /// panels, and writes the pre-room squadron back into PlayerData before dropping both
        /// squadron references.
        /// </summary>
        public void FullCleanup()
        {
            RoomInfo = default;
            IsShowingRoomInstance = false;
            BrowserRoomReference = null;
            _isRebuildingNewRoomFirstTime = false;
            _isRebuildingWaitRoom = false;
            _isRebuildingWaitRoomForFirstTime = false;
            _isApplyingGameSettings = false;
            _isReadjustingRoomSettings = false;
            _isReadjustingRoomUI = false;
            _wasBossChangingTeam = false;
            
            adjustingRoomPanel.SetActive(false, false);
            creatingRoomPanel.SetActive(false, false);
            joiningRoomPanel.SetActive(false, false);

            navigationInRoomPanel.SetActive(false);

            if (OriginalSquadron != null)
                PlayerData.SetCurrentSquad(OriginalSquadron);
            
            OriginalSquadron = null;
            BroadcastedSquadron = null;
            
            EnhancedGUIPlayMultiplayerChat.GetInstance().AdjustChatAfterLeavingPregame();
        }

        /// <summary>
        /// Only acts while a running game is being peeked. It refreshes that entry from the
        /// browser's room list, hides the screen if the room is gone, and otherwise redraws it.
        /// </summary>
        public void AdjustDrawnGame()
        {
            if (!IsShowingRoomInstance)
                return;

            if (BrowserRoomReference == null)
            {
                HideRunningGame();
                return;
            }
            
            var stillExist = false;
            foreach (var room in EnhancedGUIPlayBrowser.RoomList)
            {
                if (room.Key != BrowserRoomReference.RoomInfo.RoomName)
                    continue;

                // The browser entry's RoomInfo is replaced by a new one built from the latest list
                // data before PeekRunningGame reads it.
                BrowserRoomReference.RoomInfo = new EnhancedRoomInfo(room.Key, room.Value);
                stillExist = true;
                break;
            }
                
            if (!stillExist)
            {
                HideRunningGame();
                return;
            }

            PeekRunningGame(BrowserRoomReference);
        }

        #endregion
        #region Controller

        /// <summary>
        /// Refuses a full side with a lobby error. When ignoreNetworkMessage is true only local
        /// state changes: no join request is sent and settings are not resent.
        /// </summary>
        public void SelectTeam(in EnhancedNationTeam nationTeam, bool ignoreNetworkMessage = false)
        {
            if (!IsSideHasEnoughSlots(nationTeam))
            {
                ShowLobbyError(Localization.Get("Lobby.Pregame.Error.NoSlotForThisSide"));
                return;
            }

            // Records whether the boss is switching, so the next FullRebuildWaitRoom sends the
            // settings again.
            _wasBossChangingTeam = IsRoomBoss();
            SelectedTeam = nationTeam;
            
            if (!ignoreNetworkMessage)
                PhotonLauncher.GetInstance().JoinPregame(RoomInfo.RoomName, nationTeam);
            
            if (!ignoreNetworkMessage)
                OnGameSettingsChanged();
        }

        /// <summary>
        /// The first broadcast in a room saves the current squad as OriginalSquadron; later
        /// broadcasts keep that first value. Only helicopter model names are sent to the server.
        /// </summary>
        public void SetAndBroadcastSquadron([NotNull] in SquadData squadron)
        {
            if (squadron == null)
                throw new ArgumentNullException(nameof(squadron));
            
            if (OriginalSquadron == null && BroadcastedSquadron == null && PlayerData.CurrentSquad != null)
                OriginalSquadron = PlayerData.CurrentSquad;
            
            BroadcastedSquadron = squadron;
            PlayerData.SetCurrentSquad(squadron);

            var helicopterModels = squadron.Helicopters.ConvertAll(helicopter => helicopter.Model);
            PhotonLauncher.GetInstance().PregameRequestHelicopterListUpdate(helicopterModels);
        }

        /// <summary>
        /// Sends an empty helicopter list, then restores the squad that was active before the room.
        /// </summary>
        public void ClearAndBroadcastSquadron()
        {
            PhotonLauncher.GetInstance().PregameRequestHelicopterListUpdate(new List<string>());
            
            if (OriginalSquadron != null)
                PlayerData.SetCurrentSquad(OriginalSquadron);

            BroadcastedSquadron = null;
            OriginalSquadron = null;
        }
        
        /// <summary>
        /// Runs only when the language has changed since the last build. Night variants (matched
        /// without regard to case) and keys containing "plyuk" (matched with case) are left out,
        /// and the order from GameData.Maps is kept so that indices line up.
        /// </summary>
        private void TryRebuildMaps()
        {
            if (_mapLocalization == Localization.CurrentLanguage)
                return;

            _mapLocalization = Localization.CurrentLanguage;
            
            // map rebuild
            var mapNames = new List<string>();
            foreach (var source in GameData.Maps)
            {
                if (source.Key.ToLower().EndsWith("_night"))
                    continue;

                if (source.Key.Contains("plyuk"))
                    continue;

                mapNames.Add(source.Key);
            }

            _rawMapsArray = mapNames.ToArray();

            // Display names are added in the same order as _rawMapsArray, so both arrays share one
            // index space with the selector.
            var displayNames = new List<string>();
            foreach (var mapName in _rawMapsArray)
            {
                GUIHelper.GetMapDisplayName(mapName, out var displayName);
                displayNames.Add(displayName);
            }
            
            optionSelectionMap.SetOptions(displayNames.ToArray(), true);
        }

        /// <summary>
        /// Any team other than TeamB, Unknown included, lists TeamA's nation.
        /// </summary>
        public void TryRebuildSquadrons()
        {
            var nation = SelectedTeam == EnhancedNationTeam.TeamB ? EnhancedNation.EnhancedNationTeamB : EnhancedNation.EnhancedNationTeamA;
            
            // Old handlers are removed first; otherwise each rebuild would add another
            // OnSquadSelected subscriber and broadcast several times.
            squadronsToSelect.ClearSquadronSelectionEvents();
            squadronsToSelect.RebuildSuitableSquadrons(
                RoomInfo.MapName,
                false,
                in nation,
                RoomInfo.AllowsPrototypes,
                true,
                true);
            
            // After the list is rebuilt, the broadcast squadron is selected again if the selector
            // points at a different instance.
            if (BroadcastedSquadron != null)
            {
                if (!ReferenceEquals(squadronsToSelect.SelectedSquadronData, BroadcastedSquadron))
                    squadronsToSelect.SelectSquadron(BroadcastedSquadron, true);
            }
            
            // Choosing a squadron sends it at once and marks it pending until the server confirms
            // it.
            squadronsToSelect.OnSquadSelected += squadron =>
            {
                SetAndBroadcastSquadron(squadron);
                SetSquadSyncingState(true);
                
                if (IsRoomBoss())
                    UpdateStartButtonState(false);
            };
        }
        
        #endregion
        #region Adjustments

        /// <summary>
        /// Copies RoomInfo into the local selection state. When adjustSelectionState is false the
        /// team, mode, option and map selectors are left alone, and only squadrons, the mode panel
        /// and the enabled state are refreshed.
        /// </summary>
        private void AdjustRoomSettings(bool adjustSelectionState)
        {
            if (RoomInfo.Equals(default(EnhancedRoomInfo)) || string.IsNullOrEmpty(RoomInfo.MapName))
            {
                Debug.Log("ignore room ui rebuild because of missing room info", this);
                return;
            }
            
            if (_isReadjustingRoomSettings)
                return;
            
            _isReadjustingRoomSettings = true;
            
            var isBoss = IsRoomBoss();

            if (adjustSelectionState)
            {
                // The local user is looked up in team1 first, then in team2 unless TeamB is
                // already selected. If the user is not found, the earlier SelectedTeam is kept.
                if (RoomInfo.IsPregame)
                {
                    var localIdentity = EnhancedPlatform.GetController().GetUserID();

                    for (var i = 0; i < PregameRoomDetails.team1.Count; i++)
                    {
                        if (PregameRoomDetails.team1[i].SteamId != localIdentity)
                            continue;

                        SelectedTeam = EnhancedNationTeam.TeamA;
                        break;
                    }
                
                    if (SelectedTeam != EnhancedNationTeam.TeamB)
                    {
                        for (var i = 0; i < PregameRoomDetails.team2.Count; i++)
                        {
                            if (PregameRoomDetails.team2[i].SteamId != localIdentity)
                                continue;

                            SelectedTeam = EnhancedNationTeam.TeamB;
                            break;
                        }
                    }
                }
                else
                {
                    SelectedTeam = EnhancedNationTeam.Unknown;
                }
                
                SelectedGamemodeIsPvP = !RoomInfo.IsMission;
                
                gameSettings.AdjustSettings(RoomInfo);

                // Selects the map whose raw name matches the room's map. It is skipped until
                // TryRebuildMaps has built the list.
                if (_rawMapsArray != null)
                {
                    var rawMapName = RoomInfo.GetRawMapName();
                    for (var i = 0; i < _rawMapsArray.Length; i++)
                    {
                        if (_rawMapsArray[i] != rawMapName)
                            continue;

                        optionSelectionMap.SetSelection(i, true);
                        break;
                    }
                }
            }
            
            TryRebuildSquadrons();
            
            gameSettings.SetPvPMode(RoomInfo.IsMission ? GameSettingsPVPType.PvE : GameSettingsPVPType.PvP);
            // Only the boss may edit the game options; everyone else sees them disabled.
            gameSettings.SetOptionsDisableState(!isBoss);

            Debug.Log("Settings adjusted.");
            // The guard is released before the checks below, which do not change any selector.
            _isReadjustingRoomSettings = false;

            var generations = GameData.GetMapGenerations(RoomInfo.MapName);
            // A broadcast squadron from another generation is marked as pending for both the
            // squadron and the room; it is not cleared here.
            if (BroadcastedSquadron != null && BroadcastedSquadron.generation != generations[0])
            {
                SetSquadSyncingState(true);
                _roomIsInSyncWithRemote = true;
                return;
            }
            
            // checks box, edge cases validation
            if (_oldRoomInfo.AllowsPrototypes != RoomInfo.AllowsPrototypes)
            {
                if (!RoomInfo.AllowsPrototypes)
                {
                    var hasProto = false;
                    for (var i = 0; i < PlayerData.CurrentSquad.Helicopters.Count; i++)
                    {
                        var info = PlayerData.CurrentSquad.Helicopters[i].GetHelicopterInfo();
                        if (info == null)
                            continue;

                        if (!info.Prototype)
                            continue;

                        hasProto = true;
                        break;
                    }

                    if (hasProto)
                    {
                        SetSquadSyncingState(true);
                        _roomIsInSyncWithRemote = true;
                    }
                }
            }
        }

        /// <summary>
        /// Redraws all texts, buttons, team markers and the map panel from RoomInfo and the local
        /// selections.
        /// </summary>
        private void AdjustRoomUI()
        {
            if (RoomInfo.Equals(default(EnhancedRoomInfo)) || string.IsNullOrEmpty(RoomInfo.MapName))
            {
                Debug.Log("ignore room ui rebuild because of missing room info", this);
                return;
            }
            
            if (_isReadjustingRoomUI)
                return;
            
            _isReadjustingRoomUI = true;
            
            var isBoss = IsRoomBoss();
            // Pregame data is used only when details exist and the room is a pregame room;
            // otherwise the counts come from RoomInfo.
            var isPregame = PregameRoomDetails != null && RoomInfo.IsPregame;
            // The boss, or anyone in a PvP room, follows the local mode selection; a non-boss in a
            // mission room always sees PvE.
            var isPvP = isBoss || !RoomInfo.IsMission ? SelectedGamemodeIsPvP : RoomInfo.IsMission == false;
            var bossTeam = GetBossTeam();
            
            var gameModeName = Localization.Get(RoomInfo.IsMission ? "Lobby.Play.Mode.PvE" : "Lobby.Play.Mode.PvP");
            // Pregame counts fall back to 0 when a list is missing; running-game counts fall back
            // to -1.
            var amountLobbyA = isPregame 
                ? PregameRoomDetails.team1?.Count ?? 0 
                : RoomInfo.TeamA?.Count ?? -1;
            var amountLobbyB = isPregame 
                ? PregameRoomDetails.team2?.Count ?? 0 
                : RoomInfo.TeamB?.Count ?? -1;
            
            roomNameText.text = $"{Localization.Get("Lobby.Play.Mode.Multiplayer.Room.Header")} {gameModeName}, {RoomInfo.RoomName}";
            battleSettingsText.text = Localization.GetFormat("Lobby.Play.Mode.Multiplayer.Room.BattleSettings", gameModeName);
            battleOptionsText.text = Localization.GetFormat("Lobby.Play.Mode.Multiplayer.Room.BattleOptions", gameModeName);

            playersHeaderText.text = isPregame 
                ? Localization.Get("Lobby.Play.Mode.Multiplayer.Room.PlayersHeader.Default") 
                : Localization.Get("Lobby.Play.Mode.Multiplayer.Room.PlayersHeader.GameIsRunning");

            if (isPvP)
            {
                playersAmountText.text = Localization.GetFormat("Lobby.Play.Mode.Multiplayer.Room.Versus", amountLobbyA, amountLobbyB);
            }
            else
            {
                // In PvE the player total sits on the boss's side and the AI label on the other.
                // For example, boss on TeamA with 2+1 players gives ("3", AI); when the boss is
                // not on TeamA, the total goes in the second slot.
                var aiLabel = Localization.Get("Lobby.Play.Mode.Multiplayer.Room.AI");
                var playerCount = (amountLobbyA + amountLobbyB).ToString();
                
                playersAmountText.text = Localization.GetFormat("Lobby.Play.Mode.Multiplayer.Room.Versus", 
                    bossTeam == EnhancedNationTeam.TeamA ? playerCount : aiLabel,
                    bossTeam == EnhancedNationTeam.TeamA ? aiLabel : playerCount);
            }

            runningGameMaskPanel.SetActive(!isPregame);
            startBattleButton.SetActive(isBoss);
            joinRoomButton.SetActive(!isPregame);
            leaveRoomButton.SetActive(true);
            
            // The map list is rebuilt here, before the boss branch below indexes into
            // _rawMapsArray.
            TryRebuildMaps();

            // map info adjust
            var selectedMap = string.Empty;
            var selectedMode = string.Empty;
            // The boss sees the map chosen in the selector (with the night suffix when night is
            // on); others see the room's map. An out-of-range boss selection leaves both names
            // empty.
            if (isBoss)
            {
                if (optionSelectionMap.Selection >= 0 && optionSelectionMap.Selection < _rawMapsArray.Length) 
                {
                    selectedMap = _rawMapsArray[optionSelectionMap.Selection] + (gameSettings.IsNight ? "_night" : string.Empty);
                    var mapInfo = GameData.Maps[selectedMap];
                    selectedMode = isPvP ? mapInfo.mainPvPMode.modeName : mapInfo.sandboxMissions[0];
                    mapInfoProvider.SetMap(selectedMap, mapInfo, null);
                }
            }
            else
            {
                selectedMap = RoomInfo.MapName;
                var mapInfo = GameData.Maps[selectedMap];
                selectedMode = isPvP ? mapInfo.mainPvPMode.modeName : mapInfo.sandboxMissions[0];
                mapInfoProvider.SetMap(selectedMap, mapInfo, null);
            }
            
            // The key removes the night suffix: map "x_night" with mode "m" gives "GameMode.x_m".
            mapGamemodeText.text = Localization.Get($"GameMode.{selectedMap.Replace("_night", string.Empty)}_{selectedMode}");
            Debug.Log($"{selectedMap}_{selectedMode}");
            
            gamemodeButtonPvP.SetSelection(isPvP);
            gamemodeButtonPvE.SetSelection(isPvP == false);
            
            gamemodeButtonPvP.SetDisableState(!isBoss);
            gamemodeButtonPvE.SetDisableState(!isBoss);

            navigationInRoomPanel.SetActive(isPregame);
            if (isPregame)
            {
                var players = amountLobbyA + amountLobbyB;
                var playersString = $"{players}/{RoomInfo.MaxPlayers}";
                navigationInRoomText.text = Localization.GetFormat("Lobby.Play.Mode.Multiplayer.Room.InMultiplayerLobby", playersString);
            }

            // TeamA shows the USSR squadron and marker and selects option 0; TeamB shows USA and
            // selects option 1; Unknown hides all four. Any other value throws.
            switch (SelectedTeam)
            {
                case EnhancedNationTeam.Unknown:
                    squadronToSelectUSSR.SetActive(false);
                    squadronToSelectUSA.SetActive(false);    
                    optionSelectedUSSR.SetActive(false);
                    optionSelectedUSA.SetActive(false);
                    break;
                case EnhancedNationTeam.TeamA:
                    squadronToSelectUSSR.SetActive(true);
                    squadronToSelectUSA.SetActive(false);    
                    optionSelectionTeam.SetSelection(0, true);
                    optionSelectedUSSR.SetActive(true);
                    optionSelectedUSA.SetActive(false);
                    break;
                case EnhancedNationTeam.TeamB:
                    squadronToSelectUSSR.SetActive(false);
                    squadronToSelectUSA.SetActive(true);    
                    optionSelectionTeam.SetSelection(1, true);
                    optionSelectedUSSR.SetActive(false);
                    optionSelectedUSA.SetActive(true);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }

            if (!string.IsNullOrEmpty(selectedMap))
            {
                // Converts the team to a nation by subtracting one, which relies on the numeric
                // offset between the two enums.
                var nationName = GUIHelper.GetNationDisplayName((EnhancedNation)(SelectedTeam - 1));
                var generation = GameData.GetMapGenerations(selectedMap)[0];
                var generationName = GUIHelper.GetGenerationDisplayName(generation, GenerationDisplayType.ShortPrefix);

                squadronToSelectHeader.text = $"{Localization.Get("Lobby.Play.Mode.Singleplayer.SelectSquadron").ToUpper()}: {nationName}, {generationName}";
            }
            
            optionSelectionMap.SetDisableState(!isBoss);
            
            // Written while _isReadjustingRoomUI is still true, so the password listener's
            // OnGameSettingsChanged call returns at once instead of sending settings.
            gamePassword.text = RoomInfo.Hash;
            
            Debug.Log($"UI Adjusted", this);
            _isReadjustingRoomUI = false;
        }

        #endregion
        #region User input actions

        /// <summary>
        /// A peeked running game is only hidden locally; a real pregame room is left through the
        /// launcher.
        /// </summary>
        private void OnLeaveRoom()
        {
            if (IsShowingRoomInstance)
            {
                HideRunningGame();
                return;
            }
            
            PhotonLauncher.GetInstance().LeavePregame();
        }

        /// <summary>
        /// A battle starts only when no create or join wait is running and neither pending flag is
        /// set. Otherwise the user gets a chat notice and nothing is sent.
        /// </summary>
        private void OnStartBattle()
        {
            if (IsWaitingForNewRoom)
            {
                Debug.LogErrorFormat("{0}: Waiting for new room info", GetType());
                return;
            }

            if (IsWaitingForRoomToJoin)
            {
                Debug.LogErrorFormat("{0}: Still waiting for room info to join", GetType());
                return;
            }

            if (!_roomIsInSyncWithRemote && !_squadronsAreInSyncWithRemote)
            {
                PhotonLauncher.Starter.PhotonPregameStart();
                // Clears the expected map name after the start request.
                ResetLocalToRemoteRoomSyncState();
                return;
            }

            EnhancedGUIPlayMultiplayerChat.Instance.AppendText($"<color=green>[System]:</color> {Localization.Get("Lobby.Play.Mode.Multiplayer.Room.SyncingRoomChanges")}");
            Debug.LogWarningFormat("{0}: Can't start battle, room is syncing with remote", GetType());
        }

        private void OnJoinRoom()
        {
        }

        /// <summary>
        /// Stores the requested mode, then goes through the common guarded settings path.
        /// </summary>
        private void OnGamemodeChangeRequested(bool isPvP)
        {
            SelectedGamemodeIsPvP = isPvP;
            OnGameSettingsChanged();
        }

        /// <summary>
        /// Ignored while selectors are being written from code or a rebuild is running. Otherwise
        /// it sends the new settings first, then refreshes squadrons and UI without resetting the
        /// user's selections.
        /// </summary>
        private void OnGameSettingsChanged()
        {
            if (IsReadjustingRoom || _isRebuildingWaitRoom)
                return;

            OnApplyGameSettings();
            
            if (IsRoomBoss())
                UpdateStartButtonState(false);
            
            AdjustRoomSettings(false);
            AdjustRoomUI();
        }

        /// <summary>
        /// Writes the local selections into PlayerData's PvP or sandbox settings, creating the
        /// object the first time and updating it in place after that.
        /// </summary>
        private void SetupInternalSettings()
        {
            if (SelectedGamemodeIsPvP)
            {
                if (PlayerData.PvPSettings == null)
                {
                    // PvP side size is half the room size (10 gives 5), and hardcore is on only
                    // when HardcoreModeValue is 1.
                    PlayerData.UsePvPSettings(new PlayerData.PvPMissionSettings
                    {
                        Map = SelectedMapName,
                        Mode = SelectedMapMode,
                        SideAmount = SelectedMaxPlayers / 2,
                        HardcoreMode = gameSettings.HardcoreModeValue == 1
                    });
                }
                else
                {
                    PlayerData.PvPSettings.Map = SelectedMapName;
                    PlayerData.PvPSettings.Mode = SelectedMapMode;
                    PlayerData.PvPSettings.SideAmount = SelectedMaxPlayers / 2;
                    PlayerData.PvPSettings.HardcoreMode = gameSettings.HardcoreModeValue == 1;
                }
            }
            else
            {
                if (PlayerData.SandboxSettings == null)
                {
                    PlayerData.UseSandboxSettings(new PlayerData.SandboxMissionSettings
                    {
                        Map = SelectedMapName,
                        Mission = SelectedMapMode,
                        PlayerAmount = SelectedMaxPlayers,
                        Difficulty = gameSettings.Difficulty,
                        ConcurrentTasks = gameSettings.ConcurrentTasks,
                        TotalTasks = gameSettings.TotalTasks,
                        AdditionalTimer = gameSettings.AdditionalTimer,
                        HardcoreModeValue = gameSettings.HardcoreModeValue
                    });
                }
                else
                {
                    PlayerData.SandboxSettings.Map = SelectedMapName;
                    PlayerData.SandboxSettings.Mission = SelectedMapMode;
                    PlayerData.SandboxSettings.PlayerAmount = SelectedMaxPlayers;
                    PlayerData.SandboxSettings.Difficulty = gameSettings.Difficulty;
                    PlayerData.SandboxSettings.ConcurrentTasks = gameSettings.ConcurrentTasks;
                    PlayerData.SandboxSettings.TotalTasks = gameSettings.TotalTasks;
                    PlayerData.SandboxSettings.AdditionalTimer = gameSettings.AdditionalTimer;
                    PlayerData.SandboxSettings.HardcoreModeValue = gameSettings.HardcoreModeValue;
                }
            }
        }

        /// <summary>
        /// Builds the configuration hashtable from the current selections and sends it to the
        /// server. It does nothing without a map name.
        /// </summary>
        private void OnApplyGameSettings()
        {
            if (string.IsNullOrEmpty(SelectedMapName))
            {
                Debug.LogError("Can't continue with applying game settings because SelectedMap is null or empty.", this);
                return;
            }
                    
            _isApplyingGameSettings = true;
                    
            // The PvP or sandbox settings must exist before the hashtable below reads
            // PlayerData.PvPSettings or SandboxSettings.
            SetupInternalSettings();
                    
            var roomSettings = new Hashtable
            {
                { (short) 1, SelectedMapName },
                { (short) 2, SelectedMapMode },
                { (short) 3, SelectedGeneration },
                { (short) 8, SelectedMaxPlayers },
                { (short) 14, gameSettings.optionAllowPrototypes.Selection }
            };

            // A password entry is added only when the field is not empty.
            if (!string.IsNullOrEmpty(gamePassword.text))
                roomSettings.Add((short) 4, gamePassword.text);

            if (SelectedGamemodeIsPvP)
                roomSettings.Add((short) 10, PlayerData.PvPSettings.GetListOfValues().ToArray());
            else
                roomSettings.Add((short) 9, PlayerData.SandboxSettings.GetNetworkVersion().ToArray());
            
            Debug.Log($"Sending pregame update to server, Map: {SelectedMapName}, Mode: {SelectedMapMode}, " +
                      $"Generation: {SelectedGeneration}, MaxSize: {SelectedMaxPlayers}, IsPvP: {SelectedGamemodeIsPvP}, " +
                      $"PrototypesDisallowed: {PrototypesDisallowed}", this);
            
            PhotonLauncher.Starter.PhotonPregameUpdateConfiguration(roomSettings);

            // For a pregame room, RoomInfo is rebuilt at once from the same hashtable, so later
            // comparisons see the values just sent.
            if (RoomInfo.IsPregame)
            {
                var roomIdentity = RoomInfo.RoomName;
                var room = new PregameRoom(RoomInfo.OriginalPregameInfo.PregameName, roomSettings);
                RoomInfo = new EnhancedRoomInfo(roomIdentity, room);
            }
        }

        /// <summary>
        /// Ends the apply cycle; FullRebuildWaitRoom and PeekRunningGame call it once the room has
        /// been drawn.
        /// </summary>
        private void OnGameSettingsApplied()
        {
            _isApplyingGameSettings = false;
        }

        #endregion
        #region Toggles
        
        /// <summary>
        /// Shows the message under the localized error header; the continue button hides it again.
        /// </summary>
        public void ShowLobbyError([NotNull] string errorMessage)
        {
            if (errorMessage == null)
                throw new ArgumentNullException(nameof(errorMessage));

            lobbyErrorHeader.text = Localization.Get("Lobby.Play.Mode.Multiplayer.Room.Error.Header");
            lobbyErrorMessage.text = errorMessage;
            lobbyError.SetActive(true, false);
        }
        
        public void HideLobbyError()
        {
            lobbyError.SetActive(false, false);
        }
        
        #endregion
        #region Squadron actions

        private void OnContinueLobbyError()
        {
            HideLobbyError();
        }
        
        /// <summary>
        /// Opens squadron creation for the nation of the selected team (using the same offset of
        /// one) and the selected map's generation.
        /// </summary>
        private void OnAddNewSquadronForActiveContext()
        {
            EnhancedGUISquadrons.GetInstance().MakeSureToDrawSquadronsAndCreateNew(
                (EnhancedNation)(SelectedTeam - 1), 
                SelectedGeneration);
        }
        
        #endregion

        #region Obsolete but still used as workaround

        /// <summary>
        /// Read from the launcher on every access and may be null. Most methods here check it
        /// before use, and the boss and team lookups return defaults when it is missing.
        /// </summary>
        public static PregameRoomDetails PregameRoomDetails => PhotonLauncher.GetInstance().PregameDetails;

        #endregion
    }
}
