/*
 * Runs the single-player menu, which switches between a selection screen and a campaign mission
 * screen. The selection screen shows either the sandbox map list or the historic campaign list.
 * Start wires the tab buttons and builds one MenuCallbackPack, which UpdateCreateSandbox hands to
 * every sandbox panel it spawns. Each tab rebuilds its list from GameData whenever it opens. The
 * static LastBattleroomDetailsRoot is set on expand and cleared on reduce, and it tells
 * ShowHelicopterDetails where to place the details panel. Picking a campaign fills the mission
 * screen, and a mission's Start button reads the chosen difficulty and hands off to
 * PhotonLauncher.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SinglePlayerMenuGUI : ContentMenuBase
{
    public MainMenuGUI mainMenu;

    [Space(12)]
    public GameObject SelectionRoot;
    public GameObject CampaignRoot;

    [Space(12)]
    public Button sandboxButton;    
    public Button historicButton;

    [Space(12)]
    [Header("Корень создания новой комнаты")]
    public GameObject sandboxRoot;
    [Header("Где будет перечень новых комнат")]
    public Transform sandboxList;
    [Header("Префаб новой комнаты")]
    public GameObject newSandboxPrefab;    
    public ScrollRect createroomsRect;
    public GameObject emptyElement;
    public GameObject helicopterDetailsPrefab;

    [Space(12)]
    public GameObject historicRoot;
    public Transform historicList;
    public GameObject historicPrefab;

    public Transform CampaignBackground;    
    /// <summary>
    /// Paired by index with campaignDifficultyValues: the first toggle that is on selects the value
    /// at the same index, so both lists must keep the same order.
    /// </summary>
    public List<Toggle> campaignDifficultyToggles;
    public List<int> campaignDifficultyValues;

    public Sprite CustomBackground;

    MenuCallbackPack callbackPack;
    /// <summary>
    /// Read only in Start, which Unity runs once per component, so NextStartToHistoric matters only
    /// if it is called before this menu first starts.
    /// </summary>
    private bool toHistoric = false;
    /// <summary>
    /// Spacer spawned after the map panels; it is shown only while a panel is expanded.
    /// </summary>
    GameObject emptyCreateroom;
    /// <summary>
    /// Panels from the latest UpdateCreateSandbox pass, in GameData.Maps order; used to reset them
    /// all and to find one by MapName.
    /// </summary>
    List<CreateBattleroomPanel> createRooms = new List<CreateBattleroomPanel>();
    /// <summary>
    /// Static, so every instance of this menu shares it; while it is null, ShowHelicopterDetails
    /// does nothing.
    /// </summary>
    public static Transform LastBattleroomDetailsRoot;
    GameObject helicopterDetails;

    // Use this for initialization
    void Start()
    {
        // Listeners are cleared before adding so repeated wiring does not stack handlers.
        sandboxButton.onClick.RemoveAllListeners();
        sandboxButton.onClick.AddListener(() => SwitchToSandboxList());

        historicButton.onClick.RemoveAllListeners();
        historicButton.onClick.AddListener(() => SwitchToHistoricList());

        // The pack is built before the branch below because the sandbox path passes it to each
        // panel it spawns.
        callbackPack = new MenuCallbackPack();
        callbackPack.onCreatePregame = CreatePregame;
        callbackPack.onLaunch = LaunchRoom;

        callbackPack.onExpand = ProcessCreateroomExpand;
        callbackPack.onReduce = ProcessCreateroomReduce;
        callbackPack.onNewSquad = OnNewSquad;
        callbackPack.onSquadEdit = OnSquadEdit;
        callbackPack.onShowDetails = ShowHelicopterDetails;
        callbackPack.onClearDetails = ClearHelicopterDetails;

        if (toHistoric)
        {
            toHistoric = false;

            SwitchToHistoricList();
            // Opens the last campaign straight on the mission screen, since StartCampaign ends by
            // switching to it.
            StartCampaign(CombatLog.GetLastHistoricCampaign());
        } else
        {
            SwitchToSelection();
            SwitchToSandboxList();
        }
    }

    private void OnEnable()
    {
        mainMenu.ChangeBack(CustomBackground);
    }

    void SwitchToSandboxList()
    {
        sandboxRoot.SetActiveWithTest(true);
        historicRoot.SetActiveWithTest(false);        
        // Each tab button needs a direct child named Highlight that marks the active tab.
        sandboxButton.transform.Find("Highlight").gameObject.SetActiveWithTest(true);
        historicButton.transform.Find("Highlight").gameObject.SetActiveWithTest(false);

        UpdateCreateSandbox();
        // Закрываем все карты
        createRooms.ForEach(c => c.ForceReduce());
        // 1 is the top on the ScrollRect's normalized scale, so the list opens at its first map.
        createroomsRect.verticalNormalizedPosition = 1;
    }

    void SwitchToHistoricList()
    {
        sandboxRoot.SetActiveWithTest(false);
        historicRoot.SetActiveWithTest(true);
        sandboxButton.transform.Find("Highlight").gameObject.SetActiveWithTest(false);
        historicButton.transform.Find("Highlight").gameObject.SetActiveWithTest(true);

        UpdateChooseHistoric();
    }

    public void NextStartToHistoric()
    {
        toHistoric = true;
    }

    public void UpdateCreateSandbox()
    {
        // Emptied first so it holds only the panels spawned in this pass.
        createRooms.Clear();
        ClearChildren(sandboxList);
        foreach (var item in GameData.Maps.Keys)
        {
            var m = GameData.Maps[item];
            // Maps with a null or empty sandboxMissions list get no panel; any other map gets one
            // panel built from its first sandbox mission only.
            if (m.sandboxMissions == null || m.sandboxMissions.Count == 0)
                continue;

            
            var go = newSandboxPrefab.Spawn(sandboxList);
            go.SetActive(true);
            var cbr = go.GetComponent<CreateBattleroomPanel>();
            cbr.SetMap(item, callbackPack, m.sandboxMissions[0]);
            createRooms.Add(cbr);
        }

        emptyCreateroom = emptyElement.Spawn(sandboxList);
        emptyCreateroom.SetActive(false);
    }

    public void CreatePregame(CreateBattleroomPanel cbr)
    {
        PlayerData.SandboxMissionSettings settings = cbr.GetSandboxMissionSettings();
        PlayerData.UseSandboxSettings(settings);
        string password = String.Empty;
        if (cbr.IsPasswordEnabled())
        {
            password = cbr.GetPassword();
        }
        // Unlike LaunchRoom, this request also passes the team chosen on the panel.
        PhotonLauncher.Ref.CreatePregameRequest(cbr.MapName, cbr.GameMission, cbr.Generations, cbr.GetChoosedTeam(), password);
    }

    /// <summary>
    /// Applies the same settings and password steps as CreatePregame, but loads the map directly
    /// with no team choice.
    /// </summary>
    public void LaunchRoom(CreateBattleroomPanel cbr)
    {
        PlayerData.SandboxMissionSettings settings = cbr.GetSandboxMissionSettings();
        PlayerData.UseSandboxSettings(settings);

        string password = String.Empty;
        if (cbr.IsPasswordEnabled())
        {
            password = cbr.GetPassword();
        }
        PhotonLauncher.Ref.LoadSinglePlayerMap(cbr.MapName, cbr.GameMission, cbr.Generations, password);
    }

    /// <summary>
    /// Вызывается когда на карте в меню создания комнат открываются детали вертолёта
    /// </summary>
    /// <param name="helicopterDetailsRoot">Section into which helicopter's details are to be placed. Could be null</param>
    /// <param name="mapname">Map's nickname to scroll into</param>
    public void ProcessCreateroomExpand(GameObject helicopterDetailsRoot, string mapname)
    {
        // A null root leaves no details root set.
        LastBattleroomDetailsRoot = helicopterDetailsRoot != null ? helicopterDetailsRoot.transform : null;

        // взаимоисключающе открываем карты, если по какому-то то глюку открыто было несколько
        createRooms.ForEach(c => c.ResetMap());
        var cbp = createRooms.Find(c => c.MapName == mapname);
        emptyCreateroom.SetActive(true);
        // After a 0.1 second wait, the list scrolls to the position value of the panel whose
        // MapName matches; the spacer is already active by then.
        StartCoroutine(MoveCreateRectScrollPosition(cbp, 0.1f));
    }

    public void ProcessCreateroomReduce()
    {
        LastBattleroomDetailsRoot = null;
        createRooms.ForEach(c => c.ResetMap());
        emptyCreateroom.SetActive(false);
    }

    public void ShowHelicopterDetails(SquadData.HelicopterData helo)
    {
        if (LastBattleroomDetailsRoot == null)
            return;

        // A details panel is spawned only when the root has no children; otherwise child 0 is
        // reactivated, so repeated calls reuse one panel per root.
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

    public void ClearHelicopterDetails()
    {
        if (helicopterDetails != null)
        {
            // Hidden rather than removed, so the next call under the same root finds it again as
            // child 0.
            helicopterDetails.SetActive(false);
        }
    }

    public void OnNewSquad(int gen, int nationTeam)
    {
        mainMenu.hangarMenuScript.PrepareForNewSquad(gen, nationTeam, this);
        mainMenu.OpenMenu(mainMenu.hangarMenuScript);
    }

    public void OnSquadEdit(SquadData squad)
    {
        // The squad is made current first because PrepareForEdit is given PlayerData.CurrentSquad,
        // not the argument.
        PlayerData.SetCurrentSquad(squad);
        mainMenu.hangarMenuScript.PrepareForEdit(PlayerData.CurrentSquad, 0, 0, this);
        mainMenu.OpenMenu(mainMenu.hangarMenuScript);
    }

    /// <summary>
    /// Waits one frame if inTime is 0 and inTime seconds otherwise, then applies the panel's scroll
    /// value.
    /// </summary>
    IEnumerator MoveCreateRectScrollPosition(CreateBattleroomPanel cbp, float inTime)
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

    void UpdateChooseHistoric()
    {
        ClearChildren(historicList);
        foreach (var campaign in GameData.Historics)
        {
            // One card is spawned per campaign, in GameData.Historics order; the prefab must
            // contain the child paths looked up below.
            var newPanel = ObjectPoolExtensions.Spawn(historicPrefab, historicList);

            newPanel.transform.Find("TitlePanel").Find("Name").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Title");
            newPanel.transform.Find("ContentPanel").Find("PicPanel").GetComponent<Image>().overrideSprite = campaign.logoPic;
            newPanel.transform.Find("ContentPanel").Find("FlagPanel").GetComponent<Image>().overrideSprite = campaign.backgroundTint;

            newPanel.transform.Find("ContentPanel").Find("TextPanel").Find("Start").GetComponent<Button>().onClick.RemoveAllListeners();
            // A C# foreach variable is fresh on each iteration, so each card's button opens its
            // own campaign.
            newPanel.transform.Find("ContentPanel").Find("TextPanel").Find("Start").GetComponent<Button>().onClick.AddListener(() => StartCampaign(campaign));

            var charTextPanel = newPanel.transform.Find("ContentPanel").Find("TextPanel").Find("Texts");

            // The template row already in the card becomes the Place row, and each Spawn adds the
            // next row, giving Place, Period, Side, Helicopters, Mode, Enemy; each variable holds
            // the row after the one its name suggests.
            var charLineTemplate = newPanel.transform.Find("ContentPanel").Find("TextPanel").Find("Texts").Find("TextLine");

            charLineTemplate.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Place");
            charLineTemplate.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Place");

            var charLinePlace = ObjectPoolExtensions.Spawn(charLineTemplate.gameObject, charTextPanel);
            charLinePlace.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Period");
            charLinePlace.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Period");

            var charLinePeriod = ObjectPoolExtensions.Spawn(charLineTemplate.gameObject, charTextPanel);
            charLinePeriod.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Side");
            charLinePeriod.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Side");

            var charLineSide = ObjectPoolExtensions.Spawn(charLineTemplate.gameObject, charTextPanel);
            charLineSide.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Helicopters");
            // Names are joined with a comma and a space: two helicopters give "first, second", and
            // none give an empty text.
            var heloText = string.Empty;
            foreach (var helicopterName in campaign.allowedHelicopters)
            {
                if (heloText != string.Empty)
                {
                    heloText += ", ";
                }
                heloText += GameData.GetHelicopterName(helicopterName);
            }
            charLineSide.transform.Find("Text").GetComponent<Text>().text = heloText;

            var charLineFire = ObjectPoolExtensions.Spawn(charLineTemplate.gameObject, charTextPanel);
            charLineFire.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Mode");
            charLineFire.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Mode");

            var charLineEnemy = ObjectPoolExtensions.Spawn(charLineTemplate.gameObject, charTextPanel);
            charLineEnemy.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Enemy");
            charLineEnemy.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Enemy");

            // Forces layout now, so the card is sized for its new rows at once rather than on a
            // later layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(charTextPanel.GetComponent<RectTransform>());
        }
    }
    
    private void StartCampaign(GameData.HistoricCampaign campaign)
    {
        Debug.Log("StartCampaign requested for " + campaign.codename);

        CampaignBackground.Find("DescriptionPanel").Find("ImagePanel").GetComponent<Image>().overrideSprite = campaign.descriptionPic;
        CampaignBackground.Find("DescriptionPanel").Find("TextPanel").Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.LongDescription");

        CampaignBackground.Find("BottomPanel").Find("Back").GetComponent<Button>().onClick.RemoveAllListeners();
        // Back returns to the selection screen with the historic tab open.
        CampaignBackground.Find("BottomPanel").Find("Back").GetComponent<Button>().onClick.AddListener(() => BackToHistoricalList());

        var missionsAdded = 0;
        var missionsList = CampaignBackground.Find("MissionPanel").Find("MissionList");
        // The template is found as the first Mission child of missionsList, so it is itself reused
        // as a shown row.
        var missionTemplate = CampaignBackground.Find("MissionPanel").Find("MissionList").Find("Mission");
        var missionActiveNum = 0;

        for (int i = 0; i < campaign.missions.Count; i++)
        {
            var missionInfo = campaign.missions[i];
            // Inactive missions get no row, so numbering counts only active ones: missions that
            // are active, inactive, active are shown as № 1 and № 2.
            if (!missionInfo.active)
            {
                continue;
            }
            missionActiveNum++;

            Transform childMission;
            // Children are reused by shown position, not by campaign index i.
            if (missionsAdded >= missionsList.childCount)
            {
                childMission = ObjectPoolExtensions.Spawn(missionTemplate, missionsList);
            } else
            {
                childMission = missionsList.GetChild(missionsAdded);
            }

            childMission.transform.Find("Num").GetComponent<Text>().text = "№ " + missionActiveNum;
            childMission.transform.Find("Name").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Mission." + missionInfo.num + ".Title");
            // Only active missions reach this point, so the cover is hidden and the Start button
            // is shown.
            childMission.transform.Find("NonActiveCover").gameObject.SetActiveWithTest(!missionInfo.active);
            childMission.transform.Find("Start").gameObject.SetActiveWithTest(missionInfo.active);
            childMission.transform.Find("Start").GetComponent<Button>().onClick.RemoveAllListeners();
            // missionInfo is declared inside the loop, so each button launches its own mission.
            childMission.transform.Find("Start").GetComponent<Button>().onClick.AddListener(() => LaunchMission(campaign, missionInfo));

            // Star slots come from the template's Results panel, whose first child is the sample
            // star.
            var detailsPanel = missionTemplate.transform.Find("Results");
            var detailsSample = detailsPanel.GetChild(0);

            var missionStars = 1;

            // Fills five slots and spawns any that are missing: with two existing children, stars
            // 3 to 5 are spawned, and with missionStars at 1 only the first StarInner is on.
            for (int star = 1; star <= 5; star++)
            {
                Transform starItem;
                if (detailsPanel.childCount < star)
                {
                    starItem = ObjectPoolExtensions.Spawn(detailsSample, detailsPanel);
                } else
                {
                    starItem = detailsPanel.GetChild(star - 1);
                }
                starItem.Find("StarInner").gameObject.SetActiveWithTest(star <= missionStars);                
            }
            detailsPanel.gameObject.SetActiveWithTest(false);

            childMission.gameObject.SetActiveWithTest(true);
            missionsAdded++;
        }

        // Rows left over from an earlier campaign are hidden: with 5 rows and 3 filled, children 3
        // and 4 are deactivated.
        if (missionsList.childCount > missionsAdded)
        {
            for (var i = missionsAdded; i < missionsList.childCount; i++)
            {
                missionsList.GetChild(i).gameObject.SetActive(false);
            }
        }

        SwitchToCampaign();
    }

    void SwitchToCampaign()
    {
        CampaignRoot.SetActiveWithTest(true);
        SelectionRoot.SetActiveWithTest(false);
    }

    void SwitchToSelection()
    {
        CampaignRoot.SetActiveWithTest(false);
        SelectionRoot.SetActiveWithTest(true);
    }

    void BackToHistoricalList()
    {
        SwitchToSelection();
        SwitchToHistoricList();
    }

    void LaunchMission(GameData.HistoricCampaign campaign, GameData.HistoricMission mission)
    {
        Debug.Log("LaunchMission requested for " + campaign.codename + " mission number " + mission.num);
        // The index of the first toggle that is on selects the difficulty from the paired values
        // list.
        var difficulty = campaignDifficultyValues[FindFirstOnIndex(campaignDifficultyToggles)];
        PlayerData.HistoricSettings = new PlayerData.HistoricCampaignSettings(campaign, mission, difficulty);
        // The campaign's single generation is wrapped in a one-item list.
        PhotonLauncher.Ref.LoadHistoricalMap(campaign.mapname, campaign.modename, new List<int> { campaign.generation }
            , null
            );
    }

    private int FindFirstOnIndex(List<Toggle> toggles)
    {
        // Returns -1 when no toggle is on.
        return toggles.FindIndex(t => t.isOn == true);
    }

    /// <summary>
    /// Groups the delegates handed to each sandbox panel; onLaunch and onCreatePregame share one
    /// delegate type, and Start sets them to LaunchRoom and CreatePregame.
    /// </summary>
    public class MenuCallbackPack
    {
        public CreateBattleroomPanel.LaunchRequested onLaunch;
        public CreateBattleroomPanel.ExpandResponse onExpand;
        public CreateBattleroomPanel.ReduceResponse onReduce;
        public CreateBattleroomPanel.LaunchRequested onCreatePregame;
        public CreateBattleroomPanel.NewSquadRequest onNewSquad;
        public SmallSquadList.SquadEditRequested onSquadEdit;
        public HelicopterSquadInfo.ShowHelicopterDetailsRequest onShowDetails;
        public HelicopterSquadInfo.ClearHelicopterDetailsRequest onClearDetails;
    }
}
