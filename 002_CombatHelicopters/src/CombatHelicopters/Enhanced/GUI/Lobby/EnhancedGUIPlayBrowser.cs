/*
 * Runs the multiplayer room browser. SetRoomList and SetPregameList store static snapshots of the
 * room and pregame lists. A single coroutine copies those snapshots, filters them by the chosen
 * gamemode and generation, and keeps one row per passing room under roomContent. Gamemode and
 * generation changes, refresh, and opening the panel start non-silent rebuilds, which clear and
 * recreate every row. List updates start silent rebuilds, which only update rows and are dropped
 * while another rebuild is running. The create button sends a pregame request with fixed map
 * settings for the current gamemode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using JEM.Unity.Extension;
using JetBrains.Annotations;
using Photon.LoadBalancing.GameCommon.DataClasses;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIPlayBrowser : JEMSingletonBehaviour<EnhancedGUIPlayBrowser>
    {
        public MultiplayerGamemodeFilter GamemodeFilter { get; private set; }
        public MultiplayerGenerationFilter GenerationFilter { get; private set; }

        /// <summary>
        /// Static, so SetRoomList can store it even when no browser instance exists. It is null
        /// until the first call, and the rebuild treats null as having no rooms.
        /// </summary>
        public static Dictionary<string, RoomInfo> RoomList { get; private set; } = null;
        public static Dictionary<string, PregameRoom> PregameList { get; private set; } = null;
        
#pragma warning disable CS0108
        public UIFadeAnimation rootPanel;
#pragma warning restore CS0108
        
        public Button backButton;
        public TextMeshProUGUI browserHeaderText;

        [Space]
        public EnhancedGUIPlayBrowserGamemode gamemodeButtonPvP;
        public EnhancedGUIPlayBrowserGamemode gamemodeButtonPvE;
            
        [Space]
        public EnhancedUITextSelection generationSelection;

        [Space]
        public TextMeshProUGUI createNewRoomButtonText;
        public Button createNewRoomButton;
        public Button refreshButton;
        
        [Space]
        public RectTransform roomContent;
        public GameObject roomPrefab;
        /// <summary>
        /// These are the rows currently shown. A new row's RoomIndex is this list's count when the
        /// row is created, and GetRoomInstance searches the list by room name.
        /// </summary>
        private readonly List<EnhancedGUIPlayBrowserRoom> _roomInstances = new List<EnhancedGUIPlayBrowserRoom>();
        
        [Space]
        public UIFadeAnimation noRoomsInfo;
        public UIFadeAnimation refreshingInfo;
        public UIFadeAnimation requestingNewGame;
        
        [Space]
        public UIFadeAnimation enterPassword;
        public TMP_InputField enterPasswordInput;
        public Button enterPasswordContinue;
        public Button enterPasswordCancel;
        /// <summary>
        /// Called with the password field's text when Continue is clicked. If it is null, the click
        /// does nothing, and the dialog stays open either way.
        /// </summary>
        public Action<string> enterPasswordContinueEvent;

        [Space]
        public UIFadeAnimation browserError;
        public TextMeshProUGUI browserErrorHeader;
        public TextMeshProUGUI browserErrorMessage;
        public Button browserErrorContinue;

        protected override void OnAwake()
        {
            // This listener is removed again in OnSingletonDestroyed, so the launcher's event does
            // not keep calling a destroyed browser.
            PhotonLauncher.GameWasDisconnected.AddListener(OnGameWasDisconnected);

            backButton.onClick.AddListener(() =>
            {
                bool activeState = false;
                SetMultiplayerSelectionActive(in activeState);
            });
            
            gamemodeButtonPvP.OnGamemodeSelected += () => OnSelectGamemode(MultiplayerGamemodeFilter.PvP);
            gamemodeButtonPvE.OnGamemodeSelected += () => OnSelectGamemode(MultiplayerGamemodeFilter.PvE);

            // Indexes 1 to 4 map to Gen1 to Gen4, and any other index (for example 0) selects All.
            generationSelection.OnSelectionChanged += (i, _) =>
            {
                switch (i)
                {
                    case 1: OnSelectGeneration(MultiplayerGenerationFilter.Gen1); break;
                    case 2: OnSelectGeneration(MultiplayerGenerationFilter.Gen2); break;
                    case 3: OnSelectGeneration(MultiplayerGenerationFilter.Gen3); break;
                    case 4: OnSelectGeneration(MultiplayerGenerationFilter.Gen4); break;
                    default: OnSelectGeneration(MultiplayerGenerationFilter.All); break;
                }
            };
            
            enterPasswordContinue.onClick.AddListener(() =>
            {
                enterPasswordContinueEvent?.Invoke(enterPasswordInput.text);
            });
            
            enterPasswordCancel.onClick.AddListener(() =>
            {
                enterPassword.SetActive(false);
            });

            createNewRoomButton.onClick.AddListener(OnCreateNewRoom);
            refreshButton.onClick.AddListener(() =>
            {
                var silently = false;
                RebuildRoomList(in silently);
            });

            browserErrorContinue.onClick.AddListener(OnContinueBrowserError);
            
            // Disable.
            rootPanel.SetActive(false, true);
            refreshingInfo.SetActive(false, true);
            noRoomsInfo.SetActive(false, true);
            browserError.SetActive(false, true);
            enterPassword.SetActive(false, true);
            
            // The prefab is only a template and stays inactive. Each clone made during a rebuild
            // is activated right after Instantiate.
            roomPrefab.SetActive(false);
        }
        
        protected override void OnSingletonDestroyed()
        {
            base.OnSingletonDestroyed();
            
            PhotonLauncher.GameWasDisconnected.RemoveListener(OnGameWasDisconnected);
        }
        
        /// <summary>
        /// Only the overlays are hidden here. The panel stays open, and any rebuild that is running
        /// keeps going.
        /// </summary>
        private void OnGameWasDisconnected()
        {
            browserError.SetActive(false, true);
            noRoomsInfo.SetActive(false, true);
            refreshingInfo.SetActive(false, true);
            requestingNewGame.SetActive(false, true);
        }

        /// <summary>
        /// Opening the panel starts a full rebuild and refreshes the generation selector and the
        /// header texts. Closing it only hides the panel. In both cases the new state is reported
        /// to EnhancedGUIPlay.
        /// </summary>
        public void SetMultiplayerSelectionActive(in bool activeState)
        {
            rootPanel.SetActive(activeState);

            if (activeState)
            {
                var silently = false;
                RebuildRoomList(in silently);

                generationSelection.RefreshSelection();
                
                RefreshInfo();
            }
            
            EnhancedGUIPlay.GetInstance().ReportMultiplayerActiveState(activeState);
        }
        
        [CanBeNull]
        public EnhancedGUIPlayBrowserRoom GetRoomInstance([NotNull] in string roomName)
        {
            if (roomName == null)
            {
                throw new ArgumentNullException(nameof(roomName));
            }
            
            for (var i = 0; i < _roomInstances.Count; i++)
            {
                EnhancedGUIPlayBrowserRoom browserRoom = _roomInstances[i];
                
                if (browserRoom.RoomInfo.RoomName == roomName)
                {
                    return browserRoom;
                }
            }

            return null;
        }

        /// <summary>
        /// This handle is non-null while a rebuild is running. Only the worker's normal finish
        /// clears it, and that is also when the refresh button is enabled again.
        /// </summary>
        private Coroutine _rebuildRoomListCoroutine = null;
        /// <summary>
        /// Set by the first non-silent rebuild and never reset. Until it is set, silent requests
        /// are upgraded to full ones, so the first listing always clears old rows and shows the
        /// refreshing indicator.
        /// </summary>
        private bool _wasRefreshedNotSilently = false;

        /// <summary>
        /// If a rebuild is already running, a silent request is dropped. A non-silent request stops
        /// the running one and starts over, so the newest explicit request always wins.
        /// </summary>
        public void RebuildRoomList(in bool silently)
        {
            if (_rebuildRoomListCoroutine != null)
            {
                if (silently)
                {
                    return;
                }
                
                StopCoroutine(_rebuildRoomListCoroutine);
            }

            _rebuildRoomListCoroutine = StartCoroutine(RebuildRoomListWorker(silently));
        }
        
        private System.Collections.IEnumerator RebuildRoomListWorker(bool silently)
        {
            if (silently && !_wasRefreshedNotSilently)
            {
                silently = false;
            }

            // A full rebuild disables refresh and shows the indicator. It then waits one second
            // and destroys the old rows, one per frame. All rows are recreated below, with indexes
            // starting at 0.
            if (!silently)
            {
                _wasRefreshedNotSilently = true;

                refreshButton.interactable = false;
            
                refreshingInfo.SetActive(true);
                noRoomsInfo.SetActive(false);
                
                yield return new WaitForSeconds(1f);
                
                // Destroy all existed rooms
                for (var i = 0; i < _roomInstances.Count; i++)
                {
                    EnhancedGUIPlayBrowserRoom room = _roomInstances[i];
                    
                    if (room == null)
                    {
                        continue;
                    }
                    
                    Destroy(room.gameObject);
                    
                    yield return new WaitForEndOfFrame();
                }
            
                _roomInstances.Clear();
            }

            // Create new ones
            var destroyList = new List<EnhancedGUIPlayBrowserRoom>();
            
            // Shallow copies are taken so the frame-by-frame loops below go over a fixed set, even
            // if a caller changes the stored dictionary while the coroutine waits.
            Dictionary<string, RoomInfo> roomList = RoomList == null ? null : new Dictionary<string, RoomInfo>(RoomList);

            Dictionary<string, PregameRoom> pregameList = PregameList == null ? null : new Dictionary<string, PregameRoom>(PregameList);
            
            // totalCount ends up as the number of entries that pass the filter. For example, 5
            // pregames with 2 filtered out plus 3 rooms with 1 filtered out gives 3 + 2 = 5.
            var totalCount = 0;
            if (pregameList != null)
            {
                totalCount = pregameList.Count;
                
                foreach ((string key, PregameRoom value) in pregameList)
                {
                    var roomName = key;
                    PregameRoom pregameRoom = value;
                        
                    var isPvP = pregameRoom.IsPVP();
                    // A pregame has only one generation, so it is put into a list to match
                    // CheckForFilter's signature.
                    var generations = new List<int> { pregameRoom.Generation };
                    var valid = CheckForFilter(isPvP, generations);

                    if (!valid)
                    {
                        totalCount--;
                    }
                    
                    // An existing row that no longer passes the filter is queued for destruction
                    // after both loops. If it still passes, it is updated in place and keeps its
                    // RoomIndex. New passing entries get fresh rows.
                    EnhancedGUIPlayBrowserRoom instance = GetRoomInstance(roomName);
                    if (instance != null)
                    {
                        if (!valid)
                        {
                            destroyList.Add(instance);
                            continue;
                        }
                        
                        instance.SetPregameInfo(instance.RoomIndex, in roomName, pregameRoom);
                    }
                    // We didn't create room instance. Let does it.
                    else
                    {
                        if (!valid)
                        {
                            continue;
                        }
                        
                        GameObject instanceGo = Instantiate(roomPrefab, roomContent);
                        instanceGo.transform.ResetLocalPosition();
                        instanceGo.SetActive(true);
                        
                        instance = instanceGo.GetComponent<EnhancedGUIPlayBrowserRoom>();
                        instance.SetPregameInfo(_roomInstances.Count, in roomName, pregameRoom);
                        
                        _roomInstances.Add(instance);
                    }
                    
                    // The coroutine waits one frame per entry, so a long list is built over
                    // several frames.
                    yield return new WaitForEndOfFrame();
                }
            }

            if (roomList != null)
            {
                totalCount += roomList.Count;
                
                foreach ((string key, RoomInfo info) in roomList)
                {
                    var roomName = key;
                    var roomInfo = new EnhancedRoomInfo(in roomName, in info);
                    
                    // A started room must allow more than one player. It counts as PvP when it is
                    // not a mission, and it passes when any of its generations matches the
                    // generation filter.
                    var valid = info.MaxPlayers > 1 && CheckForFilter(!roomInfo.IsMission, roomInfo.Generations);

                    if (!valid)
                    {
                        totalCount--;
                    }
                    
                    // We already created room instance. Let update it.
                    EnhancedGUIPlayBrowserRoom instance = GetRoomInstance(roomName);
                    if (instance != null)
                    {
                        if (!valid)
                        {
                            destroyList.Add(instance);
                            continue;
                        }
                        
                        instance.SetRoomInfo(instance.RoomIndex, in roomName, in info);
                    }
                    // We didn't create room instance. Let does it.
                    else
                    {
                        if (!valid)
                        {
                            continue;
                        }
                        
                        GameObject instanceGo = Instantiate(roomPrefab, roomContent);
                        instanceGo.transform.ResetLocalPosition();
                        instanceGo.SetActive(true);
                        
                        instance = instanceGo.GetComponent<EnhancedGUIPlayBrowserRoom>();
                        instance.SetRoomInfo(_roomInstances.Count, in roomName, in info);
                        
                        _roomInstances.Add(instance);
                    }
                    
                    yield return new WaitForEndOfFrame();
                }

                // Each non-mission row is moved to the top in list order, so non-mission rows end
                // up above mission rows, with their own order reversed. For example, non-mission
                // rows A then B end up as B, A. This only runs when a room list exists.
                for (var i = 0; i < _roomInstances.Count; i++)
                {
                    EnhancedGUIPlayBrowserRoom room = _roomInstances[i];
                    if (!room.RoomInfo.IsMission)
                    {
                        room.transform.SetAsFirstSibling();
                    }
                }
            }

            // Queued rows are removed from the list and destroyed one at a time, and the yield
            // waits a frame after each one.
            for (var i = 0; i < destroyList.Count; i++)
            {
                EnhancedGUIPlayBrowserRoom room = destroyList[i];
                
                _roomInstances.Remove(room);
                Destroy(room.gameObject);

                yield return room;
            }

            // Rows for rooms that are in neither snapshot are never visited by the loops, so they
            // leave more rows than totalCount. For example, 4 rows where one room vanished gives 4
            // > 3. That case starts a full rebuild, which replaces this coroutine and recreates
            // every row.
            if (_roomInstances.Count > totalCount)
            {
                var rebuildSilently = false;
                RebuildRoomList(in rebuildSilently);
            }
            else
            {
                // When the row count matches, the rebuild finishes. The indicator is hidden, the
                // no-rooms notice shows only for zero rows, and after one frame the handle is
                // cleared and refresh is enabled again.
                refreshingInfo.SetActive(false);
                noRoomsInfo.SetActive(_roomInstances.Count == 0);
                
                yield return new WaitForEndOfFrame();

                _rebuildRoomListCoroutine = null;
                
                refreshButton.interactable = true;
            }
        }
        
        /// <summary>
        /// Marks the button for the current gamemode as selected, which also makes that button
        /// non-interactable. It then fills the header and create-button texts with the localized
        /// gamemode name. Any filter other than PvP or PvE throws.
        /// </summary>
        private void RefreshInfo()
        {
            var headerTextFormat = Localization.Get("Lobby.Play.Mode.Multiplayer.Browser.Header");
            var createNewRoomTextFormat = Localization.Get("Lobby.Play.Mode.Multiplayer.Browser.CreateNewRoom.Format");
            
            var gamemodeName = string.Empty;
            switch (GamemodeFilter)
            {
                case MultiplayerGamemodeFilter.PvP:
                    gamemodeButtonPvP.SetSelection(true);
                    gamemodeButtonPvE.SetSelection(false);
                    
                    gamemodeName = Localization.Get("Lobby.Play.Mode.PvP");
                    break;
                
                case MultiplayerGamemodeFilter.PvE:
                    gamemodeButtonPvP.SetSelection(false);
                    gamemodeButtonPvE.SetSelection(true);
                    
                    gamemodeName = Localization.Get("Lobby.Play.Mode.PvE");
                    break;
                
                default: throw new ArgumentOutOfRangeException(nameof(GamemodeFilter), GamemodeFilter, null);
            }
            
            browserHeaderText.text = String.Format(headerTextFormat, gamemodeName);
            createNewRoomButtonText.text = String.Format(createNewRoomTextFormat, gamemodeName);
        }
        
        /// <summary>
        /// The rebuild filters over later frames, so it uses whichever filter is set while it is
        /// running.
        /// </summary>
        private void OnSelectGamemode(MultiplayerGamemodeFilter filter)
        {
            GamemodeFilter = filter;

            var silently = false;
            RebuildRoomList(in silently);
            
            RefreshInfo();
        }
        
        private void OnSelectGeneration(MultiplayerGenerationFilter filter)
        {
            GenerationFilter = filter;
            
            var silently = false;
            RebuildRoomList(in silently);
            
            RefreshInfo();
        }
        
        /// <summary>
        /// Does nothing while the multiplayer lobby is waiting to join a room or waiting for a new
        /// one. Otherwise it shows the requesting overlay, which this method does not hide. It then
        /// sends a pregame request for the fixed map: the PvP mode with the last argument false, or
        /// the PvE mission with it true.
        /// </summary>
        private void OnCreateNewRoom()
        {
            if (EnhancedGUIPlayMultiplayerLobby.GetInstance().IsWaitingForRoomToJoin ||
                EnhancedGUIPlayMultiplayerLobby.GetInstance().IsWaitingForNewRoom)
            {
                return;
            }
            
            requestingNewGame.SetActive(true);

            // The request always uses this map's generation list, whatever generation filter is
            // selected.
            List<int> generations = GameData.GetMapGenerations("map_tonkin");

            switch (GamemodeFilter)
            {
                case MultiplayerGamemodeFilter.PvP:
                    var pvpSettings = new PlayerData.PvPMissionSettings
                    {
                        Map = "map_tonkin",
                        Mode = "mode_1",
                        SideAmount = 4
                    };

                    PlayerData.UsePvPSettings(pvpSettings);
                
                    PhotonLauncher.GetInstance().CreatePregameRequest(pvpSettings.Map, pvpSettings.Mode, generations, EnhancedNationTeam.TeamA, string.Empty, false);
                    break;
                
                case MultiplayerGamemodeFilter.PvE:
                    var pveSettings = new PlayerData.SandboxMissionSettings
                    {
                        Map = "map_tonkin",
                        Mission = "mission_5",
                        PlayerAmount = 2,
                        Difficulty = 2,
                        ConcurrentTasks = 2,
                        TotalTasks = 12,
                        AdditionalTimer = 2,
                        HardcoreModeValue = 0,
                    };

                    PlayerData.UseSandboxSettings(pveSettings);
                
                    PhotonLauncher.GetInstance().CreatePregameRequest(pveSettings.Map, pveSettings.Mission, generations, EnhancedNationTeam.TeamA, string.Empty, true);
                    break;
                
                default: throw new ArgumentOutOfRangeException(nameof(GamemodeFilter), GamemodeFilter, null);
            }
        }

        /// <summary>
        /// Rejects entries whose gamemode does not match the filter, then accepts if the generation
        /// filter is All or the list contains the selected generation.
        /// </summary>
        private bool CheckForFilter(bool isPvP, List<int> generations)
        {
            switch (GamemodeFilter)
            {
                case MultiplayerGamemodeFilter.PvP:
                {
                    if (!isPvP)
                    {
                        return false;
                    }
                    
                    break;
                }
                
                case MultiplayerGamemodeFilter.PvE:
                {
                    if (isPvP)
                    {
                        return false;
                    }
                    
                    break;
                }

                default: throw new ArgumentOutOfRangeException(nameof(GamemodeFilter), GamemodeFilter, null);
            }
            
            switch (GenerationFilter)
            {
                case MultiplayerGenerationFilter.Gen1:
                    // !All(a != n) means some element equals n. So {2,3} passes Gen3 but not Gen1,
                    // and an empty list fails every specific generation while still passing All.
                    if (!generations.All(a => a != 1)) return true;
                    break;

                case MultiplayerGenerationFilter.Gen2:
                    if (!generations.All(a => a != 2)) return true;
                    break;

                case MultiplayerGenerationFilter.Gen3:
                    if (!generations.All(a => a != 3)) return true;
                    break;

                case MultiplayerGenerationFilter.Gen4:
                    if (!generations.All(a => a != 4)) return true;
                    break;
                
                case MultiplayerGenerationFilter.All:
                    return true;

                default: throw new ArgumentOutOfRangeException(nameof(GenerationFilter), GenerationFilter, null);
            }
            
            return false;
        }
        
        /// <summary>
        /// Fills a localized header and the given message, then shows the error overlay. The
        /// Continue button hides it.
        /// </summary>
        public void ShowBrowserError([NotNull] string errorMessage)
        {
            if (errorMessage == null)
            {
                throw new ArgumentNullException(nameof(errorMessage));
            }
            
            browserErrorHeader.text = Localization.Get("Lobby.Play.Mode.Multiplayer.Browser.Error.Header");
            browserErrorMessage.text = errorMessage;
            browserError.SetActive(true);
        }
        
        public void HideBrowserError()
        {
            browserError.SetActive(false);
        }
        
        private void OnContinueBrowserError()
        {
            HideBrowserError();
        }

        /// <summary>
        /// Stores the given dictionary itself, not a copy. The browser rebuilds silently only while
        /// its panel is open. The lobby is asked to adjust its drawn game when it is showing a room
        /// instance.
        /// </summary>
        public static void SetRoomList([NotNull] in Dictionary<string, RoomInfo> roomList)
        {
            if (roomList == null)
            {
                throw new ArgumentNullException(nameof(roomList));
            }
            
            RoomList = roomList;

            if (Instance != null && Instance.rootPanel.IsActive)
            {
                var silently = true;
                Instance.RebuildRoomList(in silently);
            }
            
            if (EnhancedGUIPlayMultiplayerLobby.Instance != null &&
                EnhancedGUIPlayMultiplayerLobby.Instance.IsShowingRoomInstance)
            {
                EnhancedGUIPlayMultiplayerLobby.Instance.AdjustDrawnGame();
            }
        }
        
        /// <summary>
        /// Stores the list. If the multiplayer lobby exists, the first entry whose key equals the
        /// lobby's current room name is shown as its wait room. When the lobby instance is null,
        /// the method returns early and the silent browser rebuild below is skipped.
        /// </summary>
        public static void SetPregameList([NotNull] in Dictionary<string, PregameRoom> pregameList)
        {
            if (pregameList == null)
            {
                throw new ArgumentNullException(nameof(pregameList));
            }
            
            PregameList = pregameList;

            if (EnhancedGUIPlayMultiplayerLobby.Instance == null)
            {
                return;
            }
            
            foreach ((string key, PregameRoom value) in PregameList)
            {
                if (key != EnhancedGUIPlayMultiplayerLobby.Instance.RoomInfo.RoomName)
                {
                    continue;
                }
                
                EnhancedGUIPlayMultiplayerLobby.Instance.ShowWaitRoom(new EnhancedRoomInfo(key, value));
                break;
            }
            
            if (Instance != null && Instance.rootPanel.IsActive)
            {
                var silently = true;
                Instance.RebuildRoomList(in silently);
            }
        }
    }
}
