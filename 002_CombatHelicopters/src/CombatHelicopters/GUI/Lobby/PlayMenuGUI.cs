/*
 * Runs the play menu of the lobby, which has a browser of pregame rooms and battle rooms and a
 * list of create-room panels, one for each map with playable PvP. Room dictionaries arrive through
 * static update methods and are cached in static fields. While an instance is enabled,
 * ActiveInstance routes those updates and the static panel callbacks to it; otherwise the caches
 * are applied by the next OpenBattleList. Panels are pooled: an update reuses the panel with the
 * same name, else any inactive panel, else spawns one, and then the PvP/PvE and generation toggles
 * decide which panels are visible. At most one room is expanded at a time, tracked by
 * expandedRoomName, and ExpandAndReduceProperRooms brings every panel in line with it; expanding
 * another room leaves the pregame held by PhotonLauncher.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CombatHelicopters.GUI.Squad;
using CombatHelicopters.Common;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using CombatHelicopters.Photon;
using CombatHelicopters.HeliborneCommon.Utils;
using Photon.LoadBalancing.GameCommon.DataClasses;
using JEM.Unity.Common;

namespace CombatHelicopters.GUI.Lobby
{
    /// <summary>
    /// Lifecycle order matters: Awake empties the three containers, Start opens the battle list and
    /// only then sets launched, and OnEnable/OnDisable bind and unbind the instance to the static
    /// callbacks.
    /// </summary>
    public class PlayMenuGUI : ContentMenuBase
    {
        /// <summary>
        /// Used to reach the hangar menu and switch to it when a squad is created or edited.
        /// </summary>
        public MainMenuGUI mainMenu;
        //----
        public Button buttonSwitchToCreate;
        public Button buttonSwitchToList;
        [Space(12)]
        [Header("Корень списка комнат")]
        public GameObject battleBrowserRoot;
        /// <summary>
        /// Rect transforms whose layouts are forced to rebuild right after panels are shown,
        /// hidden, expanded or reduced, so sizes and scroll positions are correct in the same
        /// frame; a null list is skipped.
        /// </summary>
        public List<RectTransform> rebuildLayouts;
        //----
        [Header("Перечень боев-комнат")]
        public Transform battleList;        
        [Header("Перечень предбоевых комнат")]
        public Transform pregameList;
        //----
        [Header("Префаб боя-комнаты")]
        public GameObject battlePrefab;
        /// <summary>
        /// Scroll view of the battle browser; a vertical normalized position of 1 is the top of the
        /// content.
        /// </summary>
        public ScrollRect contentRect;
        [Header("Префаб предбоевой комнаты")]
        public GameObject pregamePrefab;
        //----

        [Space(12)]
        [Header("Корень создания новой комнаты")]
        public GameObject newBattleRoot;        
        //----
        [Header("Где будет перечень новых комнат")]
        public Transform newBattleList;
        //----
        [Header("Префаб новой комнаты")]
        public GameObject newBattlePrefab;
        /// <summary>
        /// Scroll view of the create-room list, reset to the top (1) whenever the create view
        /// opens.
        /// </summary>
        public ScrollRect createroomsRect;
        /// <summary>
        /// Filler prefab spawned as the last child of the battle list and of the create list, shown
        /// only while a room or create panel is expanded.
        /// </summary>
        public GameObject emptyElement;

        //----
        public Toggle pvpToggle;
        public Toggle pveToggle;
        public Toggle gen1Toggle;
        public Toggle gen2Toggle;
        public Toggle gen3Toggle;
        public Toggle gen4Toggle;
        /// <summary>
        /// Names requested before Start has run; ExpandAndReduceProperRooms moves one of them into
        /// expandedRoomName and clears both, with focusPregame taking precedence.
        /// </summary>
        public string focusPregame = "";
        public string focusGame = "";
        /// <summary>
        /// Pools of room panels; panels are never removed from these lists, only hidden and later
        /// reused under another room name.
        /// </summary>
        private List<BattleroomPanel> battleroomPanels = new List<BattleroomPanel>();
        private List<PregamePanel> pregamePanels = new List<PregamePanel>();
        /// <summary>
        /// Name of the one expanded pregame or battle room; the empty string means none.
        /// </summary>
        private string expandedRoomName = "";
        /// <summary>
        /// Toggle states are static so they outlive a disabled instance and are restored onto the
        /// toggles in OnEnable.
        /// </summary>
        private static bool pvpToggleValue = true;
        private static bool pveToggleValue = true;
        private static bool gen1ToggleValue = true;
        private static bool gen2ToggleValue = true;
        private static bool gen3ToggleValue = true;
        private static bool gen4ToggleValue = true;
        /// <summary>
        /// Set to the enabled instance in OnEnable and cleared in OnDisable; every static entry
        /// point does nothing while it is null.
        /// </summary>
        public static PlayMenuGUI ActiveInstance = null;
        /// <summary>
        /// When set, the next OnEnable drops the expanded room; OnPregameCreated cancels a pending
        /// request.
        /// </summary>
        private static bool clearPregameOnEnable = false;
        /// <summary>
        /// Becomes true at the end of Start; before that, focus requests are only stored, and
        /// OnEnable does not reopen the list because Start will.
        /// </summary>
        private bool launched = false;
        /// <summary>
        /// Last dictionaries pushed by PregameListUpdate and RoomListUpdate; they survive while no
        /// instance is enabled, and null means no update has arrived yet.
        /// </summary>
        private static Dictionary<string, PregameRoom> lastPregameList;
        private static Dictionary<string, RoomInfo> lastRoomList;
        /// <summary>
        /// Spawned on first need in battleList and kept as its last sibling.
        /// </summary>
        private GameObject emptyBattleroom;
        /// <summary>
        /// Container where helicopter details are shown; set by the expanded and register
        /// callbacks, cleared by the battleroom and pregame reduced callbacks, but not by
        /// CreateroomReduced.
        /// </summary>
        public static Transform LastBattleroomDetailsRoot;

        private List<CreateBattleroomPanel> createRooms = new List<CreateBattleroomPanel>();
        private GameObject emptyCreateroom;

        /// <summary>
        /// Set by OnPregameCreated so that the next pregame list update expands the player's
        /// current pregame; cleared once that update arrives or when details of the expanded
        /// pregame arrive.
        /// </summary>
        public bool tryOpenCurrentPregame = false;

        public GameObject helicopterDetailsPrefab;
        /// <summary>
        /// Details object last shown by ShowHelicopterDetailsLocal, hidden by
        /// ClearHelicopterDetailsLocal.
        /// </summary>
        private GameObject helicopterDetails;

        /// <summary>
        /// Empties the battle, pregame and create containers so the pools start with no children
        /// that the panel lists do not know about.
        /// </summary>
        private void Awake() {
            ClearChildren(battleList);
            ClearChildren(pregameList);
            ClearChildren(newBattleList);
        }

        /// <summary>
        /// Listeners are removed before being added so each button holds exactly one handler;
        /// OpenBattleList runs before launched is set, so it picks up any focusPregame or focusGame
        /// stored earlier.
        /// </summary>
        private new void Start() {
            OpenBattleList();
            buttonSwitchToCreate.onClick.RemoveAllListeners();
            buttonSwitchToCreate.onClick.AddListener(() => OpenCreateBattle());
            buttonSwitchToList.onClick.RemoveAllListeners();
            buttonSwitchToList.onClick.AddListener(() => OpenBattleList());
            launched = true;
            
        }

        private bool IsBattlelistOpen => battleBrowserRoot.activeSelf;

        private bool IsCreateGameOpen => newBattleRoot.activeSelf;

        /// <summary>
        /// Toggle values are written back before the listeners are replaced, and the listeners are
        /// replaced on every enable so each toggle keeps exactly one of them.
        /// </summary>
        private void OnEnable() {
            ActiveInstance = this;

            pvpToggle.isOn = pvpToggleValue;
            pveToggle.isOn = pveToggleValue;
            gen1Toggle.isOn = gen1ToggleValue;
            gen2Toggle.isOn = gen2ToggleValue;
            gen3Toggle.isOn = gen3ToggleValue;
            gen4Toggle.isOn = gen4ToggleValue;

            pvpToggle.onValueChanged.RemoveAllListeners();
            // Each toggle listener first stores its value in the static field, then refilters;
            // filtering reads every toggle's isOn, not the passed value.
            pvpToggle.onValueChanged.AddListener((bool val) => {
                pvpToggleValue = val;
                ToggleValueChanged(val);
            });

            pveToggle.onValueChanged.RemoveAllListeners();
            pveToggle.onValueChanged.AddListener((bool val) => {
                pveToggleValue = val;
                ToggleValueChanged(val);
            });

            gen1Toggle.onValueChanged.RemoveAllListeners();
            gen1Toggle.onValueChanged.AddListener((bool val) => {
                gen1ToggleValue = val;
                ToggleValueChanged(val);
            });

            gen2Toggle.onValueChanged.RemoveAllListeners();
            gen2Toggle.onValueChanged.AddListener((bool val) => {
                gen2ToggleValue = val;
                ToggleValueChanged(val);
            });

            gen3Toggle.onValueChanged.RemoveAllListeners();
            gen3Toggle.onValueChanged.AddListener((bool val) => {
                gen3ToggleValue = val;
                ToggleValueChanged(val);
            });

            gen4Toggle.onValueChanged.RemoveAllListeners();
            gen4Toggle.onValueChanged.AddListener((bool val) => {
                gen4ToggleValue = val;
                ToggleValueChanged(val);
            });

            // Static panel events are subscribed here and unsubscribed in OnDisable, keeping one
            // subscription per enabled instance.
            BattleroomPanel.OnJoinPressed += JoinBattleroom;
            CreateBattleroomPanel.OnLaunch += CreateNewBattleroom;
            CreateBattleroomPanel.OnCreatePregame += CreateNewPregame;
            if (clearPregameOnEnable) {
                clearPregameOnEnable = false;
                this.expandedRoomName = "";
            }
            // Refreshes only after Start has run and only if the browser view was showing; when
            // the create view was last open it stays open.
            if (launched && IsBattlelistOpen) {
                OpenBattleList();
            }
            
        }

        /// <summary>
        /// Leaves the current pregame when it is the expanded room; this is a plain string
        /// comparison, so it also leaves when both names are empty.
        /// </summary>
        private void OnDisable() {
            ActiveInstance = null;
            if (expandedRoomName == JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName) {
                JEMSingletonBehaviour<PhotonLauncher>.Instance.LeavePregame();
            }
            BattleroomPanel.OnJoinPressed -= JoinBattleroom;
            CreateBattleroomPanel.OnLaunch -= CreateNewBattleroom;
            CreateBattleroomPanel.OnCreatePregame -= CreateNewPregame;
        }

        /// <summary>
        /// Replaces lastRoomList with four rooms, Room1 to Room4, that share one property
        /// hashtable; it does not refresh an active instance.
        /// </summary>
        private static void SetTestRoomList() {
            ExitGames.Client.Photon.Hashtable props1 = new ExitGames.Client.Photon.Hashtable();
            props1.Add("ma", "map_khost");
            props1.Add("g", new int[] { 3 });
            props1.Add("t1", new string[] { "I", "D", "V", "K" });
            props1.Add("t2", new string[] { "R", "I", "K", "A" });
            RoomInfo room1 = new RoomInfo("Room1", props1);
            RoomInfo room2 = new RoomInfo("Room2", props1);
            RoomInfo room3 = new RoomInfo("Room3", props1);
            RoomInfo room4 = new RoomInfo("Room4", props1);

            Dictionary<string, RoomInfo> rmCache = new Dictionary<string, RoomInfo>();

            rmCache.Add("Room1", room1);
            rmCache.Add("Room2", room2);
            rmCache.Add("Room3", room3);
            rmCache.Add("Room4", room4);

            lastRoomList = rmCache;
        }

        /// <summary>
        /// Caches the list, then refreshes an active instance. With tryOpenCurrentPregame set and a
        /// current pregame name present, that pregame becomes the expanded room and
        /// ExpandAndReduceProperRooms (which rebuilds layouts itself) is run; in every other case
        /// the flag is cleared and only the layouts are rebuilt.
        /// </summary>
        public static void PregameListUpdate(Dictionary<string, PregameRoom> pregameList) {
            lastPregameList = pregameList;
            if (ActiveInstance != null) {
                ActiveInstance.UpdatePregameList();
                if (ActiveInstance.tryOpenCurrentPregame) {
                    if (JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != "") {
                        ActiveInstance.expandedRoomName = JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName;
                        ActiveInstance.ExpandAndReduceProperRooms();
                        ActiveInstance.tryOpenCurrentPregame = false;
                    }
                    else {
                        ActiveInstance.tryOpenCurrentPregame = false;
                        ActiveInstance.RebuildLayouts();
                    }
                }
                else {
                    ActiveInstance.RebuildLayouts();
                }
            }
        }

        /// <summary>
        /// Caches the list and refreshes panels and layouts of an active instance; the expanded
        /// state of panels is not reapplied here.
        /// </summary>
        public static void RoomListUpdate(Dictionary<string, RoomInfo> roomlist) {
            lastRoomList = roomlist;
            if (ActiveInstance != null) {
                ActiveInstance.UpdateBattleList();
                ActiveInstance.RebuildLayouts();
            }
        }

        /// <summary>
        /// Applies the panel's PvP mission settings to PlayerData before the request; the password
        /// is sent only when the panel enables it, otherwise empty, and the log shows *** instead
        /// of a non-empty password.
        /// </summary>
        public void CreateNewPregame(CreateBattleroomPanel cbr) {
            PlayerData.UsePvPSettings(cbr.GetPvPMissionSettings());
            string password = "";
            if (cbr.IsPasswordEnabled()) {
                password = cbr.GetPassword();
            }
            Debug.Log($"CreateNewBattleRoom mapName={cbr.MapName}, gameMission={cbr.GameMission}, password={(password != "" ? "***" : "")}");
            JEMSingletonBehaviour<PhotonLauncher>.Instance.CreatePregameRequest(
                cbr.MapName, cbr.GameMode, cbr.Generations, cbr.GetChoosedTeam(), password, false);
        }

        /// <summary>
        /// Same preparation as CreateNewPregame, but loads the map and creates the room directly,
        /// with matchmaking fixed to false.
        /// </summary>
        public void CreateNewBattleroom(CreateBattleroomPanel cbr) {
            PlayerData.UsePvPSettings(cbr.GetPvPMissionSettings());
            string password = "";
            if (cbr.IsPasswordEnabled()) {
                password = cbr.GetPassword();
            }
            bool isMatchmaking = false;
            Debug.Log($"CreateNewBattleRoom mapName={cbr.MapName}, gameMission={cbr.GameMission}, password={(password != "" ? "***" : "")}, isMatchmaking={isMatchmaking}");
            JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadMapThenCreateRoom(isMatchmaking, cbr.MapName, cbr.Generations, cbr.GameMode, password);
        }

        /// <summary>
        /// Forwards the pressed panel's map, mode, room name and mission flag to PhotonLauncher,
        /// which loads the map and joins.
        /// </summary>
        public void JoinBattleroom(BattleroomPanel battleRoom) {
            Debug.Log($"PlayMenuGUI.JoinBattleroom called, isMissionRoom = {battleRoom.IsMissionRoom}");
            JEMSingletonBehaviour<PhotonLauncher>.Instance.LoadMapThenJoinRoom(battleRoom.MapName, battleRoom.ModeName, battleRoom.RoomName, battleRoom.IsMissionRoom);
        }

        /// <summary>
        /// Prepares the hangar for a new squad of the given generation and nation team, then
        /// switches the main menu to the hangar.
        /// </summary>
        public void CreateNewSquadRequested(int gen, EnhancedNationTeam nationTeam) {
            mainMenu.hangarMenuScript.PrepareForNewSquad(gen, nationTeam, mainMenu.playMenuScript);
            mainMenu.OpenMenu(mainMenu.hangarMenuScript, true);
        }

        /// <summary>
        /// The squad is made current first because PrepareForEdit is given PlayerData.CurrentSquad.
        /// </summary>
        public void EditSquadRequested(SquadData squad) {
            PlayerData.SetCurrentSquad(squad);
            mainMenu.hangarMenuScript.PrepareForEdit(PlayerData.CurrentSquad, 0, 0, mainMenu.playMenuScript);
            mainMenu.OpenMenu(mainMenu.hangarMenuScript, true);
        }

        /// <summary>
        /// Before Start has run, only stores the name for ExpandAndReduceProperRooms. Afterwards it
        /// refreshes and opens the list, expands the pregame if it is joinable and either
        /// unprotected or already unlocked, and otherwise scrolls to it after 0.1 s; an unknown
        /// name only logs an error.
        /// </summary>
        public void FocusOnPregame(string pregameName) {
            Debug.LogFormat("PlayMenuGUI.FocusOnPregame pregameName = {0}", pregameName);
            if (launched) {
                OpenBattleList();
                PregamePanel focusBattleroomPanel = pregamePanels.Find((PregamePanel bp) => bp.RoomName == pregameName);
                if (focusBattleroomPanel == null) {
                    Debug.LogErrorFormat("PlayMenuGUI.FocusOnPregame cant find {0} among room list", pregameName);
                    return;
                }
                if (PregamePanel.CheckIfJoinable(pregameName)) {
                    // Equivalent to not protected or unlocked; a locked panel is scrolled to, not
                    // expanded.
                    if (!focusBattleroomPanel.IsPasswordProtected || (focusBattleroomPanel.IsPasswordProtected && focusBattleroomPanel.WasPasswordUnlocked)) {
                        expandedRoomName = pregameName;
                        ExpandAndReduceProperRooms();
                        return;
                    }
                }
                StartCoroutine(MoveBattlesRectScrollPosition(focusBattleroomPanel.GetVerticalPositionValue(), 0.1f));
            }
            else {
                focusPregame = pregameName;
            }
        }

        /// <summary>
        /// Same flow as FocusOnPregame for a battle room, without the joinable check.
        /// </summary>
        public void FocusOnGame(string gameName) {
            Debug.LogFormat("PlayMenuGUI.FocusOnGame gameName = {0}", gameName);
            if (launched) {
                OpenBattleList();
                BattleroomPanel focusBattleroomPanel = battleroomPanels.Find((BattleroomPanel bp) => bp.RoomName == gameName);
                if (focusBattleroomPanel == null) {
                    Debug.LogErrorFormat("PlayMenuGUI.FocusOnGame cant find {0} among room list", gameName);
                    return;
                }
                if (!focusBattleroomPanel.IsPasswordProtected || (focusBattleroomPanel.IsPasswordProtected && focusBattleroomPanel.WasPasswordUnlocked)) {
                    expandedRoomName = gameName;
                    ExpandAndReduceProperRooms();
                    return;
                }
                StartCoroutine(MoveBattlesRectScrollPosition(focusBattleroomPanel.GetVerticalPositionValue(), 0.1f));
            }
            else {
                focusGame = gameName;
            }
        }

        /// <summary>
        /// Both lists are refreshed before expansion because ExpandAndReduceProperRooms only
        /// matches panels that are active.
        /// </summary>
        public void OpenBattleList() {
            UpdatePregameList();
            UpdateBattleList();
            ExpandAndReduceProperRooms();
            battleBrowserRoot.SetActive(true);
            newBattleRoot.SetActive(false);
        }

        /// <summary>
        /// A pending focus name replaces expandedRoomName first. Active battle rooms are checked
        /// before pregames, so if the name is on an active panel in both lists, the battle room
        /// expands and every pregame reduces. With no active match, every panel reduces and the
        /// list scrolls to the top, but expandedRoomName is kept. Layouts are rebuilt in every
        /// case.
        /// </summary>
        private void ExpandAndReduceProperRooms() {
            if (focusPregame != "") {
                expandedRoomName = focusPregame;
                focusPregame = "";
                focusGame = "";
            }
            else if (focusGame != "") {
                expandedRoomName = focusGame;
                focusPregame = "";
                focusGame = "";
            }
            if (expandedRoomName != "" && battleroomPanels.Exists(b => { return b.RoomName == expandedRoomName && b.gameObject.activeSelf; })) {
                Debug.Log("expanding battlerooms");
                pregamePanels.ForEach(p => {
                    p.ForceReduce();
                });
                battleroomPanels.ForEach(b => {
                    b.ForceExpandOtherwiseReduce(expandedRoomName);
                });
            }
            else if (expandedRoomName != "" && pregamePanels.Exists(panel => { return panel.RoomName == expandedRoomName && panel.gameObject.activeSelf; })) {
                Debug.Log("expanding pregames");
                battleroomPanels.ForEach(p => {
                    p.ForceReduce();
                });
                pregamePanels.ForEach(panel => {
                    panel.ForceExpandOtherwiseReduce(expandedRoomName);
                });
            }
            else {
                Debug.Log("not expanding shit");
                pregamePanels.ForEach(p => {
                    p.ForceReduce();
                });
                battleroomPanels.ForEach(b => {
                    b.ForceReduce();
                });
                contentRect.verticalNormalizedPosition = 1;
            }
            RebuildLayouts();


        }

        /// <summary>
        /// Forces an immediate layout pass on each registered rect so sizes change in this frame,
        /// not in the next layout update.
        /// </summary>
        private void RebuildLayouts() {
            if (rebuildLayouts != null) {
                rebuildLayouts.ForEach(rl => {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rl);
                });
            }
        }

        private void RealignVerticalPosition() {
        }

        /// <summary>
        /// Refilters both lists; it neither sorts nor rebuilds layouts.
        /// </summary>
        private void ToggleValueChanged(bool toVal) {
            FilterBattlerooms(false);
            FilterPregames(false);
        }


        /// <summary>
        /// Panels whose room is no longer cached are hidden. The rest are shown by mode and map
        /// generation; a generation other than 1 to 4 leaves genActive false and hides the panel.
        /// Example: a mission room on a generation 2 map shows only while both pveToggle and
        /// gen2Toggle are on.
        /// </summary>
        private void FilterBattlerooms(bool newVal = false) {
            if (lastRoomList != null) {
                battleroomPanels.ForEach(b => {
                    if (!lastRoomList.ContainsKey(b.RoomName)) {
                        b.gameObject.SetActive(false);
                    }
                    else {
                        // Only the first generation listed for the map decides the filter.
                        int gen = GameData.GetMapGenerations(b.MapName)[0];
                        bool genActive = false;
                        if (gen == 1)
                            genActive = gen1Toggle.isOn;
                        if (gen == 2)
                            genActive = gen2Toggle.isOn;
                        if (gen == 3)
                            genActive = gen3Toggle.isOn;
                        if (gen == 4)
                            genActive = gen4Toggle.isOn;
                        if (b.IsMissionRoom) {
                            b.gameObject.SetActive(pveToggle.isOn & genActive);
                        } else {
                            b.gameObject.SetActive(pvpToggle.isOn & genActive);
                        }
                        
                    }
                });
            }
        }

        /// <summary>
        /// Orders battleList children: PvP rooms with a Steam friend first, other PvP rooms after
        /// them, and mission rooms with friends at index pvpRoomCount. The counts include cached
        /// panels that the filters hide, while sibling indices count every child, including the
        /// filler. Example: 5 cached PvP rooms, 2 with friends, and 1 friendly mission give
        /// firstNonFriendPvPIndex 3, siblingIndexStart 5 and siblingIndexEnd 6.
        /// </summary>
        private void SortBattlerooms() {
            if (lastRoomList != null) {
                List<BattleroomPanel> pvpPanelList = battleroomPanels.FindAll(
                    bp => lastRoomList.ContainsKey(bp.RoomName) && !bp.IsMissionRoom);
                int pvpRoomCount = pvpPanelList.Count;
                int pvpRoomWithFriendsCount = pvpPanelList.FindAll(
                    bp => bp.AtLeastOneSteamFriendInRoom).Count;
                int firstNonFriendPvPIndex = pvpRoomCount - pvpRoomWithFriendsCount;
                int friendlyMissionsCount = battleroomPanels.FindAll(
                    bp => lastRoomList.ContainsKey(bp.RoomName) && bp.IsMissionRoom).FindAll(
                    bp => bp.AtLeastOneSteamFriendInRoom).Count;
                int siblingIndexStart = pvpRoomCount;
                int siblingIndexEnd = pvpRoomCount + friendlyMissionsCount;
                battleroomPanels.ForEach(b => {
                    // Repeats the filter's rule: a panel whose room left the cache is hidden.
                    if (!lastRoomList.ContainsKey(b.RoomName)) {
                        b.gameObject.SetActive(false);
                    }
                    else if (b.IsMissionRoom) {
                        // A friendly mission at index 6 or beyond (in the example) is moved to
                        // index 5.
                        if (b.AtLeastOneSteamFriendInRoom && b.gameObject.transform.GetSiblingIndex() >= siblingIndexEnd) {
                            b.gameObject.transform.SetSiblingIndex(siblingIndexStart);
                        }
                    }
                    else {
                        // A friendly PvP room at index 2 or beyond (in the example) goes first; a
                        // non-friend PvP room at index 5 or beyond moves to index 3.
                        if (b.AtLeastOneSteamFriendInRoom && b.gameObject.transform.GetSiblingIndex() >= pvpRoomWithFriendsCount) {
                            b.gameObject.transform.SetAsFirstSibling();
                        }
                        else if (b.gameObject.transform.GetSiblingIndex() >= pvpRoomCount) {
                            b.gameObject.transform.SetSiblingIndex(firstNonFriendPvPIndex);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// For each cached room, a panel is matched by name, else an inactive panel is taken over
        /// and renamed by SetParameters, else a new one is spawned; new or taken-over PvP panels
        /// move to the top. Filtering and sorting follow, then the filler is put last and shown
        /// only while a room is expanded.
        /// </summary>
        public void UpdateBattleList() {
            if (lastRoomList != null) {
                foreach (var battle in lastRoomList) {
                    string battleName = battle.Key;
                    // Rooms with MaxPlayers of 1 get no panel.
                    if (battle.Value.MaxPlayers != 1) {
                        if (battleroomPanels.Exists(b => b.RoomName == battleName)) {
                            BattleroomPanel br = battleroomPanels.Find(b => b.RoomName == battleName);
                            br.gameObject.SetActive(true);
                            br.SetParameters(battleName, battle.Value);
                        }
                        else if (battleroomPanels.Exists(b => !b.gameObject.activeSelf)) {
                            BattleroomPanel br = battleroomPanels.Find(b => !b.gameObject.activeSelf);
                            br.gameObject.SetActive(true);
                            br.SetParameters(battleName, battle.Value);
                            if (!br.IsMissionRoom)
                                br.transform.SetAsFirstSibling();
                        }
                        else
                        {
                            // Newly spawned panels join the pool so later updates can reuse them.
                            GameObject battleObject = battlePrefab.Spawn(in battleList);
                            battleObject.SetActive(true);
                            BattleroomPanel br = battleObject.GetComponent<BattleroomPanel>();
                            br.SetParameters(battleName, battle.Value);
                            battleroomPanels.Add(br);
                            if (!br.IsMissionRoom)
                                br.transform.SetAsFirstSibling();
                        }
                    }
                }

                FilterBattlerooms(false);
                SortBattlerooms();

                // The filler is spawned once, after the first room list, and stays under
                // battleList.
                if (emptyBattleroom == null) {
                    emptyBattleroom = emptyElement.Spawn(in battleList);
                }
                emptyBattleroom.transform.SetAsLastSibling();
                if (this.expandedRoomName != "") {
                    emptyBattleroom.SetActive(true);
                }
                else {
                    emptyBattleroom.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Same rules as FilterBattlerooms, except that the expanded pregame keeps its current
        /// state whatever the toggles say. Returns true when any panel's active state changed,
        /// whether it was shown or hidden.
        /// </summary>
        private bool FilterPregames(bool newVal = false) {
            bool somethingWasDisabled = false;
            if (lastPregameList != null) {
                pregamePanels.ForEach(pregame => {
                    var old = pregame.gameObject.activeSelf;
                    if (!lastPregameList.ContainsKey(pregame.RoomName)) {
                        pregame.gameObject.SetActive(false);
                    }
                    else if (pregame.RoomName == expandedRoomName) {

                    }
                    else {
                        int gen = GameData.GetMapGenerations(pregame.MapName)[0];
                        bool genActive = false;
                        if (gen == 1)
                            genActive = gen1Toggle.isOn;
                        if (gen == 2)
                            genActive = gen2Toggle.isOn;
                        if (gen == 3)
                            genActive = gen3Toggle.isOn;
                        if (gen == 4)
                            genActive = gen4Toggle.isOn;
                        if (pregame.IsMissionRoom) {
                            pregame.gameObject.SetActive(pveToggle.isOn & genActive);
                        } else {
                            pregame.gameObject.SetActive(pvpToggle.isOn & genActive);
                        }

                    }
                    if (old != pregame.gameObject.activeSelf) {
                        somethingWasDisabled = true;
                    }

                });
            }
            return somethingWasDisabled;
        }

        private void SortPregames() {

        }

        /// <summary>
        /// Same pooling as UpdateBattleList, without the MaxPlayers check; a filter pass follows.
        /// </summary>
        public void UpdatePregameList() {
            if (lastPregameList != null) {
                foreach (var newRoom in lastPregameList) {
                    string pregameName = newRoom.Key;
                    PregameRoom pregameInfo = newRoom.Value;
                    if (pregamePanels.Exists(panel => panel.RoomName == pregameName)) {
                        var existingPanel = pregamePanels.Find(panel => panel.RoomName == pregameName);
                        existingPanel.gameObject.SetActive(true);
                        existingPanel.SetParameters(pregameName, pregameInfo);
                    }
                    else if(pregamePanels.Exists(p => !p.gameObject.activeSelf)) {
                        PregamePanel p = pregamePanels.Find(panel => !panel.gameObject.activeSelf);
                        p.gameObject.SetActive(true);
                        p.SetParameters(pregameName, pregameInfo);
                        if (!p.IsMissionRoom)
                            p.transform.SetAsFirstSibling();
                    }
                    else
                    {
                        GameObject pregameObject = pregamePrefab.Spawn(in pregameList);
                        pregameObject.SetActive(true);
                        PregamePanel p = pregameObject.GetComponent<PregamePanel>();
                        p.SetParameters(pregameName, pregameInfo);
                        pregamePanels.Add(p);
                        if (!p.IsMissionRoom)
                            p.transform.SetAsFirstSibling();
                    }
                }
                // The scroll position is read before filtering only so that a jump caused by
                // hiding panels can be logged.
                var oldPos = contentRect.verticalNormalizedPosition;
                FilterPregames(false);
                if (contentRect.verticalNormalizedPosition != oldPos) {
                    Debug.LogFormat($"UpdatePregameList scroll position moved from {oldPos} to {contentRect.verticalNormalizedPosition} because of disabling something");
                }
                SortPregames();
            }
        }

        /// <summary>
        /// Records the expanded panel's details container for helicopter details, then lets the
        /// active instance collapse the others and scroll.
        /// </summary>
        public static void BattleroomExpanded(GameObject hdRoot, string roomName) {
            if (ActiveInstance != null) {
                LastBattleroomDetailsRoot = hdRoot.transform;
                ActiveInstance.ProcessBattleroomExpanded(roomName);
            }
        }

        /// <summary>
        /// Drops the details container and collapses the expanded state.
        /// </summary>
        public static void BattleroomReduced() {
            if (ActiveInstance != null) {
                LastBattleroomDetailsRoot = null;
                ActiveInstance.ProcessBattleroomReduced();
            }
        }

        /// <summary>
        /// Pregame counterpart of BattleroomExpanded.
        /// </summary>
        public static void PregameExpanded(GameObject hdRoot, string roomName) {
            if (ActiveInstance != null) {
                LastBattleroomDetailsRoot = hdRoot.transform;
                ActiveInstance.ProcessPregameExpanded(roomName);
            }
        }

        /// <summary>
        /// Pregame counterpart of BattleroomReduced; its handler also leaves the pregame.
        /// </summary>
        public static void PregameReduced() {
            if (ActiveInstance != null) {
                LastBattleroomDetailsRoot = null;
                ActiveInstance.ProcessPregameReduced();
            }
        }

        /// <summary>
        /// Leaves any other current pregame (null or empty means none), then resets every panel's
        /// parameters. The filler is shown and layouts rebuilt before the expanded panel's vertical
        /// position is read, and the scroll is applied 0.1 s later. The filler exists here only
        /// once UpdateBattleList has spawned it.
        /// </summary>
        public void ProcessBattleroomExpanded(string roomName) {
            if (JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != null && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != "" && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != roomName) {
                JEMSingletonBehaviour<PhotonLauncher>.Instance.LeavePregame();
            }
            expandedRoomName = roomName;
            battleroomPanels.ForEach(b => {
                b.ResetParameters();
            });
            pregamePanels.ForEach(p => {
                p.ResetParameters();
            });
            BattleroomPanel exBattle = battleroomPanels.Find(c => c.RoomName == roomName);
            
            emptyBattleroom.SetActive(true);
            
            RebuildLayouts();
            StartCoroutine(MoveBattlesRectScrollPosition(exBattle.GetVerticalPositionValue(), 0.1f));
        }

        /// <summary>
        /// Clears the expansion, resets all panels and hides the filler before the layout rebuild.
        /// </summary>
        public void ProcessBattleroomReduced() {
            expandedRoomName = "";

            battleroomPanels.ForEach(b => {
                b.ResetParameters();
            });
            pregamePanels.ForEach(p => {
                p.ResetParameters();
            });
            emptyBattleroom.SetActive(false);
            RebuildLayouts();
        }

        /// <summary>
        /// Same as ProcessBattleroomExpanded for a pregame, but spawns the filler if it does not
        /// exist yet.
        /// </summary>
        public void ProcessPregameExpanded(string roomName) {
            if (JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != null && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != "" && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != roomName) {
                JEMSingletonBehaviour<PhotonLauncher>.Instance.LeavePregame();
            }
            expandedRoomName = roomName;
            battleroomPanels.ForEach(b => {
                b.ResetParameters();
            });
            pregamePanels.ForEach(p => {
                p.ResetParameters();
            });
            PregamePanel exPregame = pregamePanels.Find(c => c.RoomName == roomName);
            if (emptyBattleroom == null) {
                emptyBattleroom = emptyElement.Spawn(in battleList);
            }
            emptyBattleroom.SetActive(true);
            RebuildLayouts();
            StartCoroutine(MoveBattlesRectScrollPosition(exPregame.GetVerticalPositionValue(), 0.1f));
        }

        /// <summary>
        /// Always leaves the current pregame, then clears the expansion like
        /// ProcessBattleroomReduced.
        /// </summary>
        public void ProcessPregameReduced() {
            JEMSingletonBehaviour<PhotonLauncher>.Instance.LeavePregame();
            expandedRoomName = "";

            battleroomPanels.ForEach(b => {
                b.ResetParameters();
            });
            pregamePanels.ForEach(p => {
                p.ResetParameters();
            });
            emptyBattleroom.SetActive(false);
            RebuildLayouts();
        }

        /// <summary>
        /// A delay of 0 waits one frame, any other value waits that many seconds of scaled time;
        /// either way the position is set after this frame's layout changes.
        /// </summary>
        private IEnumerator MoveBattlesRectScrollPosition(float positionValue, float inTime) {
            if (inTime == 0) {
                yield return null;
            }
            else {
                yield return new WaitForSeconds(inTime);
            }
            contentRect.verticalNormalizedPosition = positionValue;
        }

        /// <summary>
        /// Only records the container, and only while an instance is enabled.
        /// </summary>
        public static void RegisterHelicopterDetailsRoot(GameObject hdRoot) {
            if (ActiveInstance != null) {
                LastBattleroomDetailsRoot = hdRoot.transform;
            }
        }

        /// <summary>
        /// Records the container and expands the create panel for the given map.
        /// </summary>
        public static void CreateroomExpanded(GameObject hdRoot, string mapname) {
            if (ActiveInstance != null) {
                LastBattleroomDetailsRoot = hdRoot.transform;
                ActiveInstance.ProcessCreateroomExpand(mapname);
            }
        }

        /// <summary>
        /// Collapses the create panels; LastBattleroomDetailsRoot keeps its value.
        /// </summary>
        public static void CreateroomReduced() {
            if (ActiveInstance != null) {
                ActiveInstance.ProcessCreateroomReduce();
            }
        }


        /// <summary>
        /// A browser expansion is dropped first, leaving any current pregame. The create panels are
        /// then updated and reduced, the create list scrolls to the top, and the views swap.
        /// </summary>
        public void OpenCreateBattle() {
            if (expandedRoomName != "") {
                if (JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != null && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentPregameName != "")
                {
                    JEMSingletonBehaviour<PhotonLauncher>.Instance.LeavePregame();
                }
                expandedRoomName = "";
                ExpandAndReduceProperRooms();
            }
            UpdateCreateBattleMenu();
            createRooms.ForEach(c => {
                c.ForceReduce();
            });
            createroomsRect.verticalNormalizedPosition = 1;
            battleBrowserRoot.SetActive(false);
            newBattleRoot.SetActive(true);
        }

        /// <summary>
        /// Counts maps with playable PvP and rebuilds the create panels only when the count differs
        /// from the pool size. Otherwise it reassigns maps to the existing children in map
        /// enumeration order; example: 3 playable maps and 3 panels give children 0, 1 and 2 the
        /// three maps in turn.
        /// </summary>
        public void UpdateCreateBattleMenu() {
            int playableMissions = 0;
            foreach(string mapKey in GameData.Maps.Keys) {
                if (GameData.Maps[mapKey].HasPlayablePVP()) {
                    playableMissions++;
                }
            }
            if (createRooms.Count != playableMissions) {
                // createRooms is cleared with the children, so after a rebuild it holds only the
                // new panels.
                ClearChildren(newBattleList);
                createRooms.Clear();
                foreach(string mapKey in GameData.Maps.Keys) {
                    if(GameData.Maps[mapKey].HasPlayablePVP())
                    {
                        GameObject now = newBattlePrefab.Spawn(in newBattleList);
                        now.SetActive(true);
                        CreateBattleroomPanel cbr = now.GetComponent<CreateBattleroomPanel>();
                        cbr.SetMap(mapKey, null, "");
                        createRooms.Add(cbr);
                    }
                }
                // The filler is spawned after the panels, so the first createRooms.Count children
                // are always panels.
                emptyCreateroom = emptyElement.Spawn(in newBattleList);
                emptyCreateroom.SetActive(false);
            }
            else
            {
                int ii = 0;
                foreach(string mapKey in GameData.Maps.Keys) {
                    if(GameData.Maps[mapKey].HasPlayablePVP()) {
                        // Relies on the panels being the first children of newBattleList, which
                        // the rebuild branch ensures.
                        newBattleList.GetChild(ii).GetComponent<CreateBattleroomPanel>().SetMap(mapKey, null, "");
                        ii++;
                    }
                }
            }
        }

        /// <summary>
        /// Resets every create panel, shows the filler and scrolls to the panel of the given map
        /// 0.1 s later.
        /// </summary>
        public void ProcessCreateroomExpand(string mapname) {
            createRooms.ForEach(c => {
                c.ResetMap();
            });
            var exRoom = createRooms.Find(c => c.MapName == mapname);
            emptyCreateroom.SetActive(true);
            StartCoroutine(MoveCreateRectScrollPosition(exRoom, 0.1f));
        }

        /// <summary>
        /// Resets every create panel and hides the filler.
        /// </summary>
        public void ProcessCreateroomReduce() {
            createRooms.ForEach(c => {
                c.ResetMap();
            });
            emptyCreateroom.SetActive(false);
        }

        /// <summary>
        /// Only sets the flag; the expansion is dropped at the next OnEnable.
        /// </summary>
        public static void ClearPregameOnEnable() {
            clearPregameOnEnable = true;
        }

        /// <summary>
        /// Collapses everything, then sets tryOpenCurrentPregame so the next pregame list update
        /// expands the new pregame; a pending clear-on-enable is cancelled.
        /// </summary>
        public void OnPregameCreated(string pregameName) {
            expandedRoomName = "";
            ExpandAndReduceProperRooms();
            tryOpenCurrentPregame = true;
            OpenBattleList();
            clearPregameOnEnable = false;
        }

        /// <summary>
        /// Acts only for the expanded pregame: it clears tryOpenCurrentPregame, since that pregame
        /// is already open, and has its panel refresh its details.
        /// </summary>
        public void PregameDetailsUpdate(string pregameName, PregameRoomDetails details) {
            if (expandedRoomName == pregameName) {
                tryOpenCurrentPregame = false;
                PregamePanel panel = pregamePanels.Find(p => p.RoomName == expandedRoomName);
                panel.TriggerUpdateDetails();
            }
            
        }

        /// <summary>
        /// Returns true for any name.
        /// </summary>
        public bool JoinPregameSucceed(string pregameName) {
            return true;
        }

        /// <summary>
        /// Acts only when the left pregame is the expanded room; it also clears
        /// BattleroomPanel.LastExpandedRoom before reopening the list, which then reduces every
        /// panel.
        /// </summary>
        public void OnPregameLeft(string leftFrom) {
            if (expandedRoomName == leftFrom) {
                expandedRoomName = "";
                BattleroomPanel.LastExpandedRoom = "";
                OpenBattleList();
            }
        }

        /// <summary>
        /// The panel's vertical position is read after the delay, once the expanded layout has been
        /// applied.
        /// </summary>
        private IEnumerator MoveCreateRectScrollPosition(CreateBattleroomPanel cbp, float inTime) {
            if (inTime == 0) {
                yield return null;
            }
            else {
                yield return new WaitForSeconds(inTime);
            }
            createroomsRect.verticalNormalizedPosition = cbp.GetVerticalPositionValue();
        }

        /// <summary>
        /// Does nothing while no instance is enabled.
        /// </summary>
        public static void ShowHelicopterDetails(SquadData.HelicopterData helo) {
            if (ActiveInstance != null) {
                ActiveInstance.ShowHelicopterDetailsLocal(helo);
            }
        }

        /// <summary>
        /// Uses the first child of the details container if there is one, reactivating it, and
        /// otherwise spawns the prefab there. Example: the second helicopter shown in the same room
        /// reuses the object spawned for the first. Nothing happens without a container.
        /// </summary>
        public void ShowHelicopterDetailsLocal(SquadData.HelicopterData helo) {
            if (LastBattleroomDetailsRoot == null) {
                return;
            }
            if (LastBattleroomDetailsRoot.childCount == 0) {
                helicopterDetails = helicopterDetailsPrefab.Spawn(in LastBattleroomDetailsRoot);
            }
            else {
                helicopterDetails = LastBattleroomDetailsRoot.GetChild(0).gameObject;
                helicopterDetails.SetActive(true);
            }

            helicopterDetails.GetComponent<HelicopterDetailsScript>().SetHelicopter(helo);
        }

        /// <summary>
        /// Does nothing while no instance is enabled.
        /// </summary>
        public static void ClearHelicopterDetails() {
            if (ActiveInstance != null) {
                ActiveInstance.ClearHelicopterDetailsLocal();
            }
        }

        /// <summary>
        /// Only hides the details object, which stays under its container for reuse.
        /// </summary>
        public void ClearHelicopterDetailsLocal() {
            if (helicopterDetails != null) {
                helicopterDetails.SetActive(false);
            }
        }
    }
}
