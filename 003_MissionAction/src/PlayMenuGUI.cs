/*
 * Runs the multiplayer play menu, which has two views: a browser that lists live battle rooms and
 * pregame lobbies, and a create view with one panel for each map that has playable PvP. Room and
 * pregame dictionaries arrive through the static RoomListUpdate and PregameListUpdate. They are
 * cached in static fields and pushed into whichever instance ActiveInstance holds; OnEnable sets
 * it and OnDisable clears it. Panels are pooled: each update refreshes a panel with the same name,
 * or reuses an inactive one, or spawns a new prefab. The PvP/PvE and generation toggles then
 * filter the panels, and sorting reorders them as siblings. At most one room is expanded at a
 * time, held in expandedRoomName, and the expand and reduce callbacks from panels reset the
 * others, show or hide a trailing spacer, rebuild layouts and scroll after a short delay.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;
using Pathfinding.Ionic.Zip;
using Photon.LoadBalancing.GameCommon.DataClasses;
using Photon.LoadBalancing;

/// <summary>
/// Its static methods are the entry points for the network layer and for the panels, and they do
/// nothing while no instance is enabled.
/// </summary>
public class PlayMenuGUI : ContentMenuBase
{
    /// <summary>
    /// Used to reach the hangar menu when a squad is created or edited; mainMenu.playMenuScript is
    /// passed along to the hangar.
    /// </summary>
    public MainMenuGUI mainMenu;

    public Button buttonSwitchToCreate;
    public Button buttonSwitchToList;
    
    [Space(12)]
    [Header("Корень списка комнат")]
    public GameObject battleBrowserRoot;
    /// <summary>
    /// Layout roots that RebuildLayouts forces to recompute at once, so sizes and scroll positions
    /// are current right after a panel expands, collapses or is refreshed.
    /// </summary>
    public List<RectTransform> rebuildLayouts;

    [Header("Перечень боев-комнат")]
    public Transform battleList;

    [Header("Перечень предбоевых комнат")]
    public Transform pregameList;

    [Header("Префаб боя-комнаты")]
    public GameObject battlePrefab;
    /// <summary>
    /// Scroll view of the browser. It is set to 1 (the top) when nothing is expanded, and to a
    /// panel's own position value when that panel is brought into view.
    /// </summary>
    public ScrollRect contentRect;

    [Header("Префаб предбоевой комнаты")]
    public GameObject pregamePrefab;
        
    [Space(12)]
    [Header("Корень создания новой комнаты")]
    public GameObject newBattleRoot;
    
    [Header("Где будет перечень новых комнат")]
    public Transform newBattleList;
    [Header("Префаб новой комнаты")]
    public GameObject newBattlePrefab;
    public ScrollRect createroomsRect;

    /// <summary>
    /// Prefab for the spacer placed last in the battle list and in the create list. The spacer is
    /// shown only while a room or create panel is expanded.
    /// </summary>
    public GameObject emptyElement;

    /// <summary>
    /// Set at the end of Start. Until then, Focus calls only store the requested name, and OnEnable
    /// does not refresh the list.
    /// </summary>
    private bool launched;

    /// <summary>
    /// The enabled instance, or null while the menu is hidden; in that case static updates are only
    /// cached in lastRoomList and lastPregameList.
    /// </summary>
    public static PlayMenuGUI ActiveInstance;

    /// <summary>
    /// Pending focus targets, consumed once by ExpandAndReduceProperRooms. If both are set, the
    /// pregame wins and both are cleared.
    /// </summary>
    public string focusPregame = string.Empty;
    public string focusGame = string.Empty;

    private List<BattleroomPanel> battleroomPanels = new List<BattleroomPanel>();
    private List<PregamePanel> pregamePanels = new List<PregamePanel>();

    /// <summary>
    /// Name of the single expanded battle room or pregame, or empty when none is expanded. It is
    /// compared with PhotonLauncher.Ref.CurrentPregameName to decide when to leave the joined
    /// pregame.
    /// </summary>
    private string expandedRoomName = string.Empty;

    /// <summary>
    /// The toggle states are kept in static fields so the filter choices survive disabling and
    /// re-enabling; OnEnable copies them back into the Toggle components.
    /// </summary>
    private static bool pvpToggleValue = true;
    public Toggle pvpToggle;
    private static bool pveToggleValue = true;
    public Toggle pveToggle;
    private static bool gen1ToggleValue = true;
    public Toggle gen1Toggle;
    private static bool gen2ToggleValue = true;
    public Toggle gen2Toggle;
    private static bool gen3ToggleValue = true;
    public Toggle gen3Toggle;
    private static bool gen4ToggleValue = true;
    public Toggle gen4Toggle;

    /// <summary>
    /// Last dictionaries received from the network. They stay null until the first update, and
    /// every list method does nothing while its dictionary is null.
    /// </summary>
    private static Dictionary<string, PregameRoom> lastPregameList;
    private static Dictionary<string, RoomInfo> lastRoomList;

    private GameObject emptyBattleroom;
    /// <summary>
    /// Details area of the most recently expanded battle, pregame or create panel; helicopter
    /// details are shown under it. Battle and pregame reduce clear it, but create-panel reduce does
    /// not.
    /// </summary>
    public static Transform LastBattleroomDetailsRoot;

    private List<CreateBattleroomPanel> createRooms = new List<CreateBattleroomPanel>();
    private GameObject emptyCreateroom;

    public GameObject helicopterDetailsPrefab;
    private GameObject helicopterDetails;

    /// <summary>
    /// Set through ClearPregameOnEnable and consumed by the next OnEnable, which then drops
    /// expandedRoomName; OnPregameCreated resets it so a fresh pregame stays expanded.
    /// </summary>
    private static bool clearPregameOnEnable = false;
    /// <summary>
    /// Set by OnPregameCreated. On the next pregame list update the launcher's current pregame is
    /// expanded, and the flag is cleared either way.
    /// </summary>
    public bool tryOpenCurrentPregame;

    private void Awake()
    {
        // Empties the three containers so they hold only panels this class spawns, matching the
        // empty panel lists.
        ClearChildren(battleList);
        ClearChildren(pregameList);
        ClearChildren(newBattleList);
    }

    private void Start()
    {
        // Opening the list before launched is set lets ExpandAndReduceProperRooms apply any
        // focusPregame or focusGame stored by earlier Focus calls.
        OpenBattleList();

        buttonSwitchToCreate.onClick.RemoveAllListeners();
        buttonSwitchToCreate.onClick.AddListener(() => { OpenCreateBattle(); });

        buttonSwitchToList.onClick.RemoveAllListeners();
        buttonSwitchToList.onClick.AddListener(() => { OpenBattleList(); });
        launched = true;
    }

    /// <summary>
    /// True while the browser view, rather than the create view, is shown.
    /// </summary>
    private bool IsBattlelistOpen
    {
        get
        {
            return battleBrowserRoot.activeSelf;
        }
    }

    private bool IsCreateGameOpen
    {
        get
        {
            return newBattleRoot.activeSelf;
        }
    }

    private void OnEnable()
    {
        ActiveInstance = this;

        // Restores the saved filter state, so the user's choices persist across hiding and showing
        // the menu.
        pvpToggle.isOn = pvpToggleValue;
        pveToggle.isOn = pveToggleValue;
        gen1Toggle.isOn = gen1ToggleValue;
        gen2Toggle.isOn = gen2ToggleValue;
        gen3Toggle.isOn = gen3ToggleValue;
        gen4Toggle.isOn = gen4ToggleValue;
        
        // OnEnable runs on every enable, so existing listeners are removed first to keep a single
        // handler per toggle. Each handler saves its value statically and refilters both lists.
        pvpToggle.onValueChanged.RemoveAllListeners();
        pvpToggle.onValueChanged.AddListener((val) => {pvpToggleValue = val; ToggleValueChanged(val);});
        pveToggle.onValueChanged.RemoveAllListeners();
        pveToggle.onValueChanged.AddListener((val) => { pveToggleValue = val; ToggleValueChanged(val); });
        gen1Toggle.onValueChanged.RemoveAllListeners();
        gen1Toggle.onValueChanged.AddListener((val) => { gen1ToggleValue = val; ToggleValueChanged(val); });
        gen2Toggle.onValueChanged.RemoveAllListeners();
        gen2Toggle.onValueChanged.AddListener((val) => { gen2ToggleValue = val; ToggleValueChanged(val); });
        gen3Toggle.onValueChanged.RemoveAllListeners();
        gen3Toggle.onValueChanged.AddListener((val) => { gen3ToggleValue = val; ToggleValueChanged(val); });
        gen4Toggle.onValueChanged.RemoveAllListeners();
        gen4Toggle.onValueChanged.AddListener((val) => { gen4ToggleValue = val; ToggleValueChanged(val); });

        // Subscriptions to the static panel events, paired with the unsubscribes in OnDisable, so
        // a hidden menu does not react and re-enabling does not double the handlers.
        BattleroomPanel.OnJoinPressed += JoinBattleroom;
        CreateBattleroomPanel.OnLaunch += CreateNewBattleroom;
        CreateBattleroomPanel.OnCreatePregame += CreateNewPregame;

        if (clearPregameOnEnable)
        {
            clearPregameOnEnable = false;
            expandedRoomName = string.Empty;
        }

        // Refreshes only after Start has run, since Start opens the list itself, and only when the
        // browser view is the one showing.
        if (launched && IsBattlelistOpen)
        {
            OpenBattleList();
        }
    }

    private void OnDisable()
    {
        ActiveInstance = null;
        
        // Hiding the menu while the expanded room is the pregame the launcher has joined makes the
        // player leave that pregame.
        if (expandedRoomName == PhotonLauncher.Ref.CurrentPregameName)
        {
            PhotonLauncher.Ref.LeavePregame();
        }

        BattleroomPanel.OnJoinPressed -= JoinBattleroom;
        CreateBattleroomPanel.OnLaunch -= CreateNewBattleroom;
        CreateBattleroomPanel.OnCreatePregame -= CreateNewPregame;
    }

    private static void SetTestRoomList()
    {
        var testProps = new ExitGames.Client.Photon.Hashtable();
        testProps.Add("ma", "map_khost");
        testProps.Add("g", new int[] { 3 });
        testProps.Add("t1", new string[] { "I", "D", "V", "K" });
        testProps.Add("t2", new string[] { "R", "I", "K", "A" });

        RoomInfo room1 = new RoomInfo("Room1", testProps);
        RoomInfo room2 = new RoomInfo("Room2", testProps);
        RoomInfo room3 = new RoomInfo("Room3", testProps);
        RoomInfo room4 = new RoomInfo("Room4", testProps);

        lastRoomList = new Dictionary<string, RoomInfo> { { "Room1", room1 }, { "Room2", room2 }, { "Room3", room3 }, { "Room4", room4 } };
    }

    /// <summary>
    /// Called with each new pregame dictionary. When tryOpenCurrentPregame is set and the launcher
    /// is in a pregame, that pregame becomes the expanded one; ExpandAndReduceProperRooms rebuilds
    /// the layouts itself, and the other branches rebuild them directly.
    /// </summary>
    public static void PregameListUpdate(Dictionary<string, PregameRoom> pregameList)
    {
        lastPregameList = pregameList;

        if (ActiveInstance != null)
        {
            ActiveInstance.UpdatePregameList();

            if (ActiveInstance.tryOpenCurrentPregame)
            {
                if (PhotonLauncher.Ref.CurrentPregameName != string.Empty)
                {
                    ActiveInstance.expandedRoomName = PhotonLauncher.Ref.CurrentPregameName;
                    ActiveInstance.ExpandAndReduceProperRooms();
                    ActiveInstance.tryOpenCurrentPregame = false;
                }
                else
                {
                    ActiveInstance.tryOpenCurrentPregame = false;
                    ActiveInstance.RebuildLayouts();
                }
            }
            else
            {
                ActiveInstance.RebuildLayouts();
            }
        }
    }

    /// <summary>
    /// Caches the battle room dictionary and, when the menu is shown, refreshes the panels and
    /// their layout.
    /// </summary>
    public static void RoomListUpdate(Dictionary<string, RoomInfo> roomlist)
    {
        lastRoomList = roomlist;

        if (ActiveInstance != null)
        {
            ActiveInstance.UpdateBattleList();
            ActiveInstance.RebuildLayouts();
        }
    }

    /// <summary>
    /// Handler for CreateBattleroomPanel.OnCreatePregame. The panel's PvP settings are stored in
    /// PlayerData before the request. The password is sent only when the panel enables it, and is
    /// empty otherwise.
    /// </summary>
    public void CreateNewPregame(CreateBattleroomPanel cbr)
    {
        PlayerData.PvPMissionSettings settings = cbr.GetPvPMissionSettings();
        PlayerData.UsePvPSettings(settings);

        string inSteamPass = string.Empty;

        if (cbr.IsPasswordEnabled())
        {
            inSteamPass = cbr.GetPassword();
        }
        
        PhotonLauncher.Ref.CreatePregameRequest(cbr.MapName, cbr.GameMode, cbr.Generations, cbr.GetChoosedTeam(), inSteamPass, false);
    }

    /// <summary>
    /// Handler for CreateBattleroomPanel.OnLaunch. It applies the settings and password the same
    /// way as CreateNewPregame, but asks the launcher to load the map and create the room directly,
    /// with no pregame.
    /// </summary>
    public void CreateNewBattleroom(CreateBattleroomPanel cbr)
    {
        PlayerData.PvPMissionSettings settings = cbr.GetPvPMissionSettings();
        PlayerData.UsePvPSettings(settings);

        string inSteamPass = string.Empty;

        if (cbr.IsPasswordEnabled())
        {
            inSteamPass = cbr.GetPassword();
        }

        PhotonLauncher.Ref.LoadMapThenCreateRoom(cbr.MapName, cbr.Generations, cbr.GameMode, inSteamPass);
    }

    /// <summary>
    /// Handler for BattleroomPanel.OnJoinPressed. The panel supplies the map, mode, room name and
    /// mission flag for the launcher.
    /// </summary>
    public void JoinBattleroom(BattleroomPanel battleRoom)
    {
        Debug.Log("PlayMenuGUI.JoinBattleroom called, isMissionRoom = " + battleRoom.IsMissionRoom);
        PhotonLauncher.Ref.LoadMapThenJoinRoom(battleRoom.MapName, battleRoom.ModeName, battleRoom.RoomName, battleRoom.IsMissionRoom);
    }

    /// <summary>
    /// Prepares the hangar for a new squad of the given gen and nationTeam, then switches the main
    /// menu to the hangar.
    /// </summary>
    public void CreateNewSquadRequested(int gen, int nationTeam)
    {
        mainMenu.hangarMenuScript.PrepareForNewSquad(gen, nationTeam, mainMenu.playMenuScript);
        mainMenu.OpenMenu(mainMenu.hangarMenuScript);
    }

    /// <summary>
    /// The squad is made current first, and the hangar then edits PlayerData.CurrentSquad rather
    /// than the argument directly.
    /// </summary>
    public void EditSquadRequested(SquadData squad)
    {
        PlayerData.SetCurrentSquad(squad);
        mainMenu.hangarMenuScript.PrepareForEdit(PlayerData.CurrentSquad, 0, 0, mainMenu.playMenuScript);
        mainMenu.OpenMenu(mainMenu.hangarMenuScript);
    }

    /// <summary>
    /// After Start, this refreshes the list and finds the pregame panel by name. It expands the
    /// pregame only when PregamePanel.CheckIfJoinable allows it and no password lock remains;
    /// otherwise it just scrolls to the panel after 0.1 s. Before Start, the name is stored for
    /// later.
    /// </summary>
    public void FocusOnPregame(string pregameName)
    {
        Debug.LogFormat("PlayMenuGUI.FocusOnPregame pregameName = {0}", pregameName);

        if (launched)
        {
            OpenBattleList();
            PregamePanel pregameToFocus = pregamePanels.Find(bp => bp.RoomName == pregameName);

            if (pregameToFocus == null)
            {
                Debug.LogErrorFormat("PlayMenuGUI.FocusOnPregame cant find {0} among room list", pregameName);
                return;
            }


            if (PregamePanel.CheckIfJoinable(pregameName))
            {
                // Equivalent to not password protected, or protected and already unlocked.
                if (!pregameToFocus.IsPasswordProtected || (pregameToFocus.IsPasswordProtected && pregameToFocus.WasPasswordUnlocked))
                {
                    expandedRoomName = pregameName;
                    ExpandAndReduceProperRooms();
                }
                else
                {
                    StartCoroutine(MoveBattlesRectScrollPosition(pregameToFocus.GetVerticalPositionValue(), 0.1f));
                }
            }
            else
            {
                StartCoroutine(MoveBattlesRectScrollPosition(pregameToFocus.GetVerticalPositionValue(), 0.1f));
            }
        }
        else
        {
            focusPregame = pregameName;
        }
    }

    /// <summary>
    /// Same flow as FocusOnPregame for a battle room, but without the joinable check.
    /// </summary>
    public void FocusOnGame(string gameName)
    {
        Debug.LogFormat("PlayMenuGUI.FocusOnGame gameName = {0}", gameName);

        if (launched)
        {
            OpenBattleList();
            BattleroomPanel gameToFocus = battleroomPanels.Find(bp => bp.RoomName == gameName);

            if (gameToFocus == null)
            {
                Debug.LogErrorFormat("PlayMenuGUI.FocusOnGame cant find {0} among room list", gameName);
                return;
            }

            if (!gameToFocus.IsPasswordProtected || (gameToFocus.IsPasswordProtected && gameToFocus.WasPasswordUnlocked))
            {
                expandedRoomName = gameName;
                ExpandAndReduceProperRooms();
            }
            else
            {
                StartCoroutine(MoveBattlesRectScrollPosition(gameToFocus.GetVerticalPositionValue(), 0.1f));
            }
        }
        else
        {
            focusGame = gameName;
        }
    }

    /// <summary>
    /// Pregames and battles are refreshed before the expansion step, so ExpandAndReduceProperRooms
    /// checks the current set of active panels.
    /// </summary>
    public void OpenBattleList()
    {
        UpdatePregameList();
        UpdateBattleList();
        ExpandAndReduceProperRooms();
        battleBrowserRoot.SetActiveWithTest(true);
        newBattleRoot.SetActiveWithTest(false);
    }

    private void ExpandAndReduceProperRooms()
    {
        // A pending focus overrides the current expansion, with the pregame taking priority. Both
        // are cleared so each is applied only once.
        if (focusPregame != string.Empty)
        {
            expandedRoomName = focusPregame;
            focusPregame = string.Empty;
            focusGame = string.Empty;
        }
        else if (focusGame != string.Empty)
        {
            expandedRoomName = focusGame;
            focusPregame = string.Empty;
            focusGame = string.Empty;
        }
        
        // The name is looked up among battle panels first, then pregame panels, and only active
        // panels count. Example: if expandedRoomName names a pregame hidden by the PvE toggle,
        // every panel is reduced and the view scrolls to the top, while expandedRoomName keeps its
        // value.
        if (expandedRoomName != string.Empty && battleroomPanels.Exists(b => b.RoomName == expandedRoomName && b.gameObject.activeSelf))
        {
            pregamePanels.ForEach(p => { p.ForceReduce(); });
            battleroomPanels.ForEach(b => { b.ForceExpandOtherwiseReduce(expandedRoomName); });
        }
        else if (expandedRoomName != string.Empty && pregamePanels.Exists(b => b.RoomName == expandedRoomName && b.gameObject.activeSelf))
        {
            battleroomPanels.ForEach(p => { p.ForceReduce(); });
            pregamePanels.ForEach(b => { b.ForceExpandOtherwiseReduce(expandedRoomName); });
        }
        else
        {
            pregamePanels.ForEach(p => { p.ForceReduce(); });
            battleroomPanels.ForEach(b => { b.ForceReduce(); });
            contentRect.verticalNormalizedPosition = 1.0f;
        }

        RebuildLayouts();
    }

    private void RebuildLayouts()
    {
        // Each listed root is rebuilt immediately instead of waiting for the next layout pass.
        if (rebuildLayouts != null)
        {
            rebuildLayouts.ForEach(rl => LayoutRebuilder.ForceRebuildLayoutImmediate(rl));
        }
    }

    private void RealignVerticalPosition()
    {
    }

    /// <summary>
    /// The new value is not needed, because both filters read every toggle directly.
    /// </summary>
    private void ToggleValueChanged(bool toVal)
    {
        FilterBattlerooms();
        FilterPregames();
    }

    /// <summary>
    /// A panel whose name is missing from lastRoomList is hidden. Otherwise it is shown only if its
    /// mode toggle (PvE for mission rooms, PvP otherwise) and the toggle for its generation are
    /// both on. The generation is the first entry of GameData.GetMapGenerations for the panel's
    /// map, and any value outside 1 to 4 leaves pveGenFit false, which hides the room. Example: a
    /// PvP room on a generation 3 map, with PvP on and gen3 off, is hidden.
    /// </summary>
    private void FilterBattlerooms(bool newVal = false)
    {
        if (lastRoomList != null)
        {
            battleroomPanels.ForEach(b => {

                if (!lastRoomList.ContainsKey(b.RoomName))
                {
                    b.gameObject.SetActive(false);
                }
                else
                {
                    int roomGen = GameData.GetMapGenerations(b.MapName)[0];
                    
                    bool pveGenFit = false;

                    if (roomGen == 1) pveGenFit = gen1Toggle.isOn;
                    if (roomGen == 2) pveGenFit = gen2Toggle.isOn;
                    if (roomGen == 3) pveGenFit = gen3Toggle.isOn;
                    if (roomGen == 4) pveGenFit = gen4Toggle.isOn;
                    
                    if (b.IsMissionRoom)
                    {
                        b.gameObject.SetActiveWithTest(pveToggle.isOn && pveGenFit);
                    }
                    else
                    {
                        b.gameObject.SetActiveWithTest(pvpToggle.isOn && pveGenFit);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Orders siblings into four zones: PvP rooms with a Steam friend, other PvP rooms, PvE rooms
    /// with a friend, then other PvE rooms. Only panels lying past their zone are moved. The counts
    /// use membership in lastRoomList, not visibility, so panels hidden by the toggles still count.
    /// </summary>
    private void SortBattlerooms()
    {
        if (lastRoomList != null)
        {
            //0. PVP total room count = PVP with friends room count + PVP without friends room count
            //1. www всегда в PVP начале
            //2. PVE всегда в конце
            List<BattleroomPanel> pvpRooms = battleroomPanels.FindAll(bp => lastRoomList.ContainsKey(bp.RoomName) && !bp.IsMissionRoom);
            int pvpRoomCount = pvpRooms.Count;
            int pvpRoomWithFriendsCount = pvpRooms.FindAll(bp => bp.AtLeastOneSteamFriendInRoom).Count;
            int firstNonFriendPvPIndex = pvpRoomCount - pvpRoomWithFriendsCount;

            List<BattleroomPanel> pveRooms = battleroomPanels.FindAll(bp => lastRoomList.ContainsKey(bp.RoomName) && bp.IsMissionRoom);
            int pveRoomWithFriendsCount = pveRooms.FindAll(bp => bp.AtLeastOneSteamFriendInRoom).Count;

            // Example: 5 PvP rooms with 2 having friends, and 3 PvE rooms with 1 having friends,
            // give firstNonFriendPvPIndex 3, siblingIndexStart 5 and siblingIndexEnd 6. A friend
            // PvP room at index 4 moves to 0, a plain PvP room at index 7 moves to 3, and a friend
            // PvE room at index 8 moves to 5.
            int siblingIndexStart = pvpRoomCount;
            int siblingIndexEnd   = pvpRoomCount + pveRoomWithFriendsCount;

            battleroomPanels.ForEach(b => {

                // Rooms that are no longer listed are hidden here too, the same as in
                // FilterBattlerooms.
                if (!lastRoomList.ContainsKey(b.RoomName))
                {
                    b.gameObject.SetActive(false);
                }
                else if (b.IsMissionRoom)    //    PVE always at the end of the list
                {
                    if (b.AtLeastOneSteamFriendInRoom && b.gameObject.transform.GetSiblingIndex() >= siblingIndexEnd)
                    {
                        b.gameObject.transform.SetSiblingIndex(siblingIndexStart);
                    }
                }
                else   // PVP room
                {
                    if (b.AtLeastOneSteamFriendInRoom)    // may be at the end of the list but with friends should be at the start of the list i.e. www rooms
                    {
                        if (b.gameObject.transform.GetSiblingIndex() >= pvpRoomWithFriendsCount)
                        {
                            b.gameObject.transform.SetAsFirstSibling();
                        }
                    }
                    else  // may be at the start but without friends should be at the end of the pvp rooms
                    {
                        if (b.gameObject.transform.GetSiblingIndex() >= pvpRoomCount)
                        {
                            b.gameObject.transform.SetSiblingIndex(firstNonFriendPvPIndex);
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Each listed room refreshes the panel with its name; if there is none, it reuses the first
    /// inactive panel; if there is none of those either, it spawns a new one. New or reused PvP
    /// panels go to the top, while mission panels keep their position. Filtering, sorting and the
    /// spacer then run over the whole pool.
    /// </summary>
    public void UpdateBattleList()
    {
        if (lastRoomList != null)
        {
            foreach (var pair in lastRoomList)
            {
                string battleName = pair.Key;
                RoomInfo battleRoom = pair.Value;

                // Rooms with MaxPlayers of 1 never get a panel.
                if (battleRoom.MaxPlayers == 1)
                    continue;

                if (battleroomPanels.Exists(b => b.RoomName == battleName))
                {
                    BattleroomPanel battleroomToRefresh = battleroomPanels.Find(b => b.RoomName == battleName);
                    battleroomToRefresh.gameObject.SetActive(true);  //mission room can be created after searching
                    battleroomToRefresh.SetParameters(battleName, pair.Value);
                }
                else if (battleroomPanels.Exists(b => b.gameObject.activeSelf == false))
                {
                    BattleroomPanel battleroomToRepurpose = battleroomPanels.Find(b => b.gameObject.activeSelf == false);
                    battleroomToRepurpose.gameObject.SetActive(true);  //mission room can be created after searching
                    battleroomToRepurpose.SetParameters(battleName, pair.Value);
                    if (!battleroomToRepurpose.IsMissionRoom)
                    {
                        battleroomToRepurpose.transform.SetAsFirstSibling();
                    }
                }
                else
                {
                    GameObject brGO = battlePrefab.Spawn(battleList);
                    brGO.SetActive(true);
                    BattleroomPanel br = brGO.GetComponent<BattleroomPanel>();

                    br.SetParameters(battleName, pair.Value);
                    battleroomPanels.Add(br);

                    if (!br.IsMissionRoom)
                    {
                        br.transform.SetAsFirstSibling();
                    }
                }
            }

            FilterBattlerooms();
            SortBattlerooms();

            // The spacer is created once, then moved after sorting so it stays the last child. It
            // is visible only while a room is expanded.
            if (emptyBattleroom == null)
            {
                emptyBattleroom = emptyElement.Spawn(battleList);
            }

            emptyBattleroom.transform.SetAsLastSibling();

            if (expandedRoomName != string.Empty)
            {
                emptyBattleroom.SetActive(true);
            }
            else
            {
                emptyBattleroom.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same rules as FilterBattlerooms, except that the expanded pregame is never refiltered, so
    /// the toggles cannot hide an open pregame. It returns true if any panel changed its active
    /// state, whether shown or hidden.
    /// </summary>
    private bool FilterPregames(bool newVal = false)
    {
        bool somethingWasDisabled = false;

        if (lastPregameList != null)
        {
            pregamePanels.ForEach(pregame =>
            {
                bool wasActiveOrWillBeFilteredOn = pregame.gameObject.activeSelf;
                
                if (!lastPregameList.ContainsKey(pregame.RoomName))
                {
                    pregame.gameObject.SetActiveWithTest(false);
                }
                else if (pregame.RoomName != expandedRoomName)
                {
                    int roomGen = GameData.GetMapGenerations(pregame.MapName)[0];

                    bool pveGenFit = false;

                    if (roomGen == 1) pveGenFit = gen1Toggle.isOn;
                    if (roomGen == 2) pveGenFit = gen2Toggle.isOn;
                    if (roomGen == 3) pveGenFit = gen3Toggle.isOn;
                    if (roomGen == 4) pveGenFit = gen4Toggle.isOn;

                    if (pregame.IsMissionRoom)
                    {
                        pregame.gameObject.SetActiveWithTest(pveToggle.isOn && pveGenFit);
                    }
                    else
                    {
                        pregame.gameObject.SetActiveWithTest(pvpToggle.isOn && pveGenFit);
                    }
                }

                if (wasActiveOrWillBeFilteredOn != pregame.gameObject.activeSelf)
                {
                    somethingWasDisabled = true;
                }
            });
        }

        return somethingWasDisabled;
    }

    private void SortPregames()
    {
        
    }

    /// <summary>
    /// Same pooling as UpdateBattleList, but every listed pregame gets a panel, since there is no
    /// MaxPlayers check.
    /// </summary>
    public void UpdatePregameList()
    {
        if (lastPregameList != null)
        {
            foreach (var pair in lastPregameList)
            {
                string pregameName = pair.Key;
                PregameRoom pRoom = pair.Value;

                if (pregamePanels.Exists(b => b.RoomName == pregameName))
                {
                    PregamePanel pregameToRefresh = pregamePanels.Find(b => b.RoomName == pregameName);
                    pregameToRefresh.gameObject.SetActiveWithTest(true);  //mission room can be created after searching
                    pregameToRefresh.SetParameters(pregameName, pRoom);
                }
                else if (pregamePanels.Exists(p => p.gameObject.activeSelf == false))
                {
                    PregamePanel pregameToRepurpose = pregamePanels.Find(b => b.gameObject.activeSelf == false);
                    pregameToRepurpose.gameObject.SetActive(true);  //repurpose disabled one
                    pregameToRepurpose.SetParameters(pregameName, pRoom);
                    if (!pregameToRepurpose.IsMissionRoom)
                    {
                        pregameToRepurpose.transform.SetAsFirstSibling();
                    }
                }
                else
                {
                    GameObject prGO = pregamePrefab.Spawn(pregameList);
                    prGO.SetActive(true);
                    PregamePanel pr = prGO.GetComponent<PregamePanel>();

                    pr.SetParameters(pregameName, pRoom);
                    pregamePanels.Add(pr);

                    if (!pr.IsMissionRoom)
                    {
                        pr.transform.SetAsFirstSibling();
                    }
                }
            }

            // The scroll position is recorded before filtering and compared afterwards, only to
            // log when hiding panels moved the view.
            float verticalScrollPos = contentRect.verticalNormalizedPosition;
            FilterPregames();

            if (contentRect.verticalNormalizedPosition != verticalScrollPos)
            {
                Debug.LogFormat("UpdatePregameList scroll position moved from {0} to {1} because of disabling something", verticalScrollPos, contentRect.verticalNormalizedPosition);
            }

            SortPregames();
        }
    }

    /// <summary>
    /// Called by a battle panel when it expands. It records the panel's details area for helicopter
    /// details and forwards the name to the instance if the menu is shown.
    /// </summary>
    public static void BattleroomExpanded(GameObject hdRoot, string roomName)
    {
        if (ActiveInstance != null)
        {
            LastBattleroomDetailsRoot = hdRoot.transform;
            ActiveInstance.ProcessBattleroomExpanded(roomName);
        }
    }

    public static void BattleroomReduced()
    {
        if (ActiveInstance != null)
        {
            LastBattleroomDetailsRoot = null;
            ActiveInstance.ProcessBattleroomReduced();
        }
    }

    public static void PregameExpanded(GameObject hdRoot, string roomName)
    {
        if (ActiveInstance != null)
        {
            LastBattleroomDetailsRoot = hdRoot.transform;
            ActiveInstance.ProcessPregameExpanded(roomName);
        }
    }

    public static void PregameReduced()
    {
        if (ActiveInstance != null)
        {
            LastBattleroomDetailsRoot = null;
            ActiveInstance.ProcessPregameReduced();
        }
    }

    /// <summary>
    /// If another pregame is joined, the player leaves it, because only one room can be expanded.
    /// Every panel is reset, the spacer is shown and layouts are rebuilt before the delayed scroll
    /// to the panel's position value.
    /// </summary>
    public void ProcessBattleroomExpanded(string roomName)
    {
        if (PhotonLauncher.Ref.CurrentPregameName != null && PhotonLauncher.Ref.CurrentPregameName != string.Empty && PhotonLauncher.Ref.CurrentPregameName != roomName)
        {
            PhotonLauncher.Ref.LeavePregame();
        }

        expandedRoomName = roomName;
        battleroomPanels.ForEach(b => { b.ResetParameters(); });
        pregamePanels.ForEach(p => { p.ResetParameters(); });

        BattleroomPanel closestPanel = battleroomPanels.Find(c => c.RoomName == roomName);

        emptyBattleroom.SetActive(true);
        RebuildLayouts();
        StartCoroutine(MoveBattlesRectScrollPosition(closestPanel.GetVerticalPositionValue(), 0.1f));
    }

    /// <summary>
    /// Clears the expansion and resets every panel. The spacer is hidden and layouts are rebuilt so
    /// the list shrinks back.
    /// </summary>
    public void ProcessBattleroomReduced()
    {
        expandedRoomName = string.Empty;
        battleroomPanels.ForEach(b => { b.ResetParameters(); });
        pregamePanels.ForEach(p => { p.ResetParameters(); });
        emptyBattleroom.SetActive(false);
        RebuildLayouts();
    }

    /// <summary>
    /// Same steps as ProcessBattleroomExpanded, for a pregame panel.
    /// </summary>
    public void ProcessPregameExpanded(string roomName)
    {
        if (PhotonLauncher.Ref.CurrentPregameName != null && PhotonLauncher.Ref.CurrentPregameName != string.Empty && PhotonLauncher.Ref.CurrentPregameName != roomName)
        {
            PhotonLauncher.Ref.LeavePregame();
        }

        expandedRoomName = roomName;
        battleroomPanels.ForEach(b => { b.ResetParameters(); });
        pregamePanels.ForEach(p => { p.ResetParameters(); });

        PregamePanel closestPanel = pregamePanels.Find(c => c.RoomName == roomName);

        // Creates the spacer here as well, in case UpdateBattleList has not built it yet.
        if (emptyBattleroom == null)
        {
            emptyBattleroom = emptyElement.Spawn(battleList);
        }
        emptyBattleroom.SetActive(true);
        RebuildLayouts();
        StartCoroutine(MoveBattlesRectScrollPosition(closestPanel.GetVerticalPositionValue(), 0.1f));
    }

    public void ProcessPregameReduced()
    {
        // Unlike collapsing a battle room, collapsing a pregame always leaves the launcher's
        // pregame.
        PhotonLauncher.Ref.LeavePregame();

        expandedRoomName = string.Empty;
        battleroomPanels.ForEach(b => { b.ResetParameters(); });
        pregamePanels.ForEach(p => { p.ResetParameters(); });
        emptyBattleroom.SetActive(false);
        RebuildLayouts();
    }

    /// <summary>
    /// Waits one frame when inTime is 0, otherwise that many seconds, then applies the position.
    /// Every caller in this class passes 0.1 s.
    /// </summary>
    private IEnumerator MoveBattlesRectScrollPosition(float positionValue, float inTime)
    {
        if (inTime == 0)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(inTime);
        }

        contentRect.verticalNormalizedPosition = positionValue;
    }

    /// <summary>
    /// Only records the details area, without expanding or reducing anything.
    /// </summary>
    public static void RegisterHelicopterDetailsRoot(GameObject hdRoot)
    {
        if (ActiveInstance != null)
        {
            LastBattleroomDetailsRoot = hdRoot.transform;
        }
    }

    /// <summary>
    /// Records the create panel's details area and brings that panel into view in the create list.
    /// </summary>
    public static void CreateroomExpanded(GameObject hdRoot, string mapname)
    {
        if (ActiveInstance != null)
        {
            LastBattleroomDetailsRoot = hdRoot.transform;
            ActiveInstance.ProcessCreateroomExpand(mapname);
        }
    }

    public static void CreateroomReduced()
    {
        if (ActiveInstance != null)
        {
            ActiveInstance.ProcessCreateroomReduce();
        }
    }

    /// <summary>
    /// Before the view switches, any expanded room is collapsed and any joined pregame is left. The
    /// create panels are then rebuilt or rebound, all collapsed, and the list is scrolled to the
    /// top.
    /// </summary>
    public void OpenCreateBattle()
    {
        if (expandedRoomName != string.Empty)
        {
            if (PhotonLauncher.Ref.CurrentPregameName != null && PhotonLauncher.Ref.CurrentPregameName != string.Empty)
            {
                PhotonLauncher.Ref.LeavePregame();
            }

            expandedRoomName = string.Empty;
            ExpandAndReduceProperRooms();
        }
        
        UpdateCreateBattleMenu();
        createRooms.ForEach(c => { c.ForceReduce(); });

        createroomsRect.verticalNormalizedPosition = 1.0f;

        battleBrowserRoot.SetActive(false);
        newBattleRoot.SetActive(true);
    }

    /// <summary>
    /// Counts maps with playable PvP. If the count differs from the number of panels, every panel
    /// is rebuilt. Otherwise the existing panels are rebound by child index, in the same key order.
    /// Example: with 4 playable maps and 4 panels, children 0 to 3 get SetMap again; if a fifth map
    /// becomes playable, 5 panels and a spacer are created.
    /// </summary>
    public void UpdateCreateBattleMenu()
    {
        int myMaps = 0;

        foreach (var map in GameData.Maps.Keys)
        {
            if (GameData.Maps[map].HasPlayablePVP())
            {
                myMaps++;
            }
        }

        if (createRooms.Count != myMaps)
        {
            // createRooms is cleared with the children, so it holds only the new panels.
            ClearChildren(newBattleList);
            createRooms.Clear();

            foreach (var mapName in GameData.Maps.Keys)
            {
                if (!GameData.Maps[mapName].HasPlayablePVP())
                    continue;

                GameObject nrGO = newBattlePrefab.Spawn(newBattleList);
                nrGO.SetActive(true);

                CreateBattleroomPanel cbr = nrGO.GetComponent<CreateBattleroomPanel>();
                cbr.SetMap(mapName);
                createRooms.Add(cbr);
            }

            // The spacer is appended after the map panels, so map panels fill children 0 to n-1,
            // the indexes the rebind branch reads.
            emptyCreateroom = emptyElement.Spawn(newBattleList);
            emptyCreateroom.SetActive(false);
        }
        else
        {
            int mapId = 0;

            foreach (var mapName in GameData.Maps.Keys)
            {
                if (!GameData.Maps[mapName].HasPlayablePVP())
                    continue;

                CreateBattleroomPanel cbr = newBattleList.GetChild(mapId).GetComponent<CreateBattleroomPanel>();
                cbr.SetMap(mapName);

                mapId += 1;
            }
        }
    }

    /// <summary>
    /// Every create panel resets its map state first, then the spacer is shown and the chosen panel
    /// is scrolled into view after 0.1 s.
    /// </summary>
    public void ProcessCreateroomExpand(string mapname)
    {
        createRooms.ForEach(c => c.ResetMap());

        CreateBattleroomPanel closestPanel = createRooms.Find(c => c.MapName == mapname);

        emptyCreateroom.SetActive(true);
        StartCoroutine(MoveCreateRectScrollPosition(closestPanel, 0.1f));
    }

    /// <summary>
    /// Resets every create panel and hides the spacer; LastBattleroomDetailsRoot is left as it was.
    /// </summary>
    public void ProcessCreateroomReduce()
    {
        createRooms.ForEach(c => c.ResetMap());
        emptyCreateroom.SetActive(false);
    }

    /// <summary>
    /// Makes the next OnEnable drop the expanded room.
    /// </summary>
    public static void ClearPregameOnEnable()
    {
        clearPregameOnEnable = true;
    }

    /// <summary>
    /// Collapses everything and sets tryOpenCurrentPregame, so the next pregame list update expands
    /// the launcher's current pregame. The pending clear is cancelled so the next OnEnable keeps
    /// that expansion.
    /// </summary>
    public void OnPregameCreated(string pregameName)
    {
        expandedRoomName = string.Empty;
        ExpandAndReduceProperRooms();
        
        tryOpenCurrentPregame = true;
        OpenBattleList();

        clearPregameOnEnable = false;
    }
    
    /// <summary>
    /// Details apply only to the expanded pregame. tryOpenCurrentPregame is cleared so a later list
    /// update does not run the automatic expansion again.
    /// </summary>
    public void PregameDetailsUpdate(string pregameName, PregameRoomDetails details)
    {
        if (expandedRoomName == pregameName)
        {
            tryOpenCurrentPregame = false;
            PregamePanel target = pregamePanels.Find(p => p.RoomName == expandedRoomName);
            target.TriggerUpdateDetails();
        }
    }

    public bool JoinPregameSucceed(string pregameName)
    {
        return true;
    }

    /// <summary>
    /// Reacts only when the pregame that was left is the expanded one. It clears this class's and
    /// BattleroomPanel's record of the expanded room, then reopens the list, which collapses every
    /// panel.
    /// </summary>
    public void OnPregameLeft(string leftFrom)
    {
        if (expandedRoomName == leftFrom)
        {
            expandedRoomName = string.Empty;
            BattleroomPanel.LastExpandedRoom = string.Empty;
            OpenBattleList();
        }
    }

    /// <summary>
    /// Unlike MoveBattlesRectScrollPosition, this reads the panel's position after the delay rather
    /// than when the coroutine starts.
    /// </summary>
    private IEnumerator MoveCreateRectScrollPosition(CreateBattleroomPanel cbp, float inTime)
    {
        if (inTime == 0)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(inTime);
        }

        createroomsRect.verticalNormalizedPosition = cbp.GetVerticalPositionValue();
    }

    /// <summary>
    /// Forwards to the enabled instance, and does nothing while the menu is hidden.
    /// </summary>
    public static void ShowHelicopterDetails(SquadData.HelicopterData helo)
    {
        if (ActiveInstance != null)
        {
            ActiveInstance.ShowHelicopterDetailsLocal(helo);
        }
    }

    /// <summary>
    /// Nothing is shown until a details area has been recorded. The first child of that area is
    /// reused, and the prefab is spawned only when the area is empty. helicopterDetails points to
    /// the most recent object, so ClearHelicopterDetailsLocal hides only that one.
    /// </summary>
    public void ShowHelicopterDetailsLocal(SquadData.HelicopterData helo)
    {
        if (LastBattleroomDetailsRoot == null)
        {
            return;
        }

        if (LastBattleroomDetailsRoot.childCount == 0)
        {
            helicopterDetails = helicopterDetailsPrefab.Spawn(LastBattleroomDetailsRoot);
        }
        else
        {
            helicopterDetails = LastBattleroomDetailsRoot.GetChild(0).gameObject;
            helicopterDetails.SetActive(true);
        }

        helicopterDetails.GetComponent<HelicopterDetailsScript>().SetHelicopter(helo);
    }

    public static void ClearHelicopterDetails()
    {
        if (ActiveInstance != null)
        {
            ActiveInstance.ClearHelicopterDetailsLocal();
        }
    }

    /// <summary>
    /// Hides rather than destroys the details object, so ShowHelicopterDetailsLocal can reuse it as
    /// child 0.
    /// </summary>
    public void ClearHelicopterDetailsLocal()
    {
        if (helicopterDetails != null)
        {
            helicopterDetails.SetActive(false);
        }
    }
}
