/*
 * Drives the single-player lobby by switching root objects between a sandbox tab, a historic tab
 * and a campaign detail view. Sandbox panels are rebuilt from GameData.Maps, and each is handed
 * one shared MenuCallbackPack. Through that pack, their launch, expand, squad and detail requests
 * come back to this class's handlers. Historic entries are built from GameData.Historics, and
 * opening one fills the campaign view with its missions. A mission's start button stores
 * PlayerData.HistoricSettings and loads the map through PhotonLauncher. Start creates the callback
 * pack before any panel is built, and each panel keeps the pack that exists when it is built.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using JEM.Unity.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.GUI.Squad;
using CombatHelicopters.Common;
using CombatHelicopters.Client;
using CombatHelicopters.HeliborneCommon.Utils;

namespace CombatHelicopters.GUI.Lobby
{
    public class SinglePlayerMenuGUI : ContentMenuBase
    {
        /// <summary>
        /// Used both to set the background on enable and to open the hangar for squad creation and
        /// editing.
        /// </summary>
        public MainMenuGUI mainMenu;

        //Меню выбора между SSP, HCS
        [Space(12)]
        public GameObject SelectionRoot;
        public GameObject CampaignRoot;
        #region элементы ссылок

        [Space(12)]
        public Button sandboxButton;
        public Button historicButton;
        //Меню создания песочницы
        [Space(12)]
        [Header("Корень создания новой комнаты")]
        public GameObject sandboxRoot;
        [Header("Где будет перечень новых комнат")]
        public Transform sandboxList;
        [Header("Префаб новой комнаты")]
        public GameObject newSandboxPrefab;
        public ScrollRect createroomsRect;     //по нему можно будет узнать положение вверх-вниз

        public GameObject emptyElement;         //объект-пустышка для создания разворота компонентов

        //подробный вывод информации о вертолёте
        public GameObject helicopterDetailsPrefab;

        //Меню выбора SSP/HCS Комнаты
        [Space(12)]
        public GameObject historicRoot;
        public Transform historicList;
        public GameObject historicPrefab;
        public Transform CampaignBackground;
        /// <summary>
        /// Parallel to campaignDifficultyValues: the index of the first toggle that is on selects
        /// the enemy AI value used in LaunchMission.
        /// </summary>
        public List<Toggle> campaignDifficultyToggles;
        public List<int> campaignDifficultyValues;
        public Sprite CustomBackground;
        #endregion

        //ERA5 Изменения:
        //1) новый объект MenuCallbackPack
        public class MenuCallbackPack
        {
            //Запуск игрового цикла созданной комнаты
            public CreateBattleroomPanel.LaunchRequested onLaunch;
            //Вывод шаблона отряда
            public CreateBattleroomPanel.ExpandResponse onExpand;
            //Скрытие шаблона отряда
            public CreateBattleroomPanel.ReduceResponse onReduce;

            //2) функции, которые проверяют готовность игровой сессии
            public CreateBattleroomPanel.LaunchRequested onCreatePregame;
            public CreateBattleroomPanel.NewSquadRequest onNewSquad;
            public SmallSquadList.SquadEditRequested onSquadEdit;
            public HelicopterSquadInfo.ShowHelicopterDetailsRequest onShowDetails;
            public HelicopterSquadInfo.ClearHelicopterDetailsRequest onClearDetails;
        }

        void Start()
        {

            // Existing listeners are removed before adding, so each tab button runs exactly one
            // handler.
            sandboxButton.onClick.RemoveAllListeners();
            sandboxButton.onClick.AddListener(() => { SwitchToSandboxList(); });

            historicButton.onClick.RemoveAllListeners();
            historicButton.onClick.AddListener(() => SwitchToHistoricList());

            //ссылка на колбеки
            callbackPack = new MenuCallbackPack();
            //ERA5 Изменения:
            //1) колбек на запуск отдельной игровой сессии (CreateBattleroomPanel)
            callbackPack.onCreatePregame = CreatePregame;
            // All handlers are set here, before the UpdateCreateSandbox call below passes this
            // pack to each sandbox panel.
            callbackPack.onLaunch = LaunchRoom;
            callbackPack.onExpand = ProcessCreateroomExpand;
            callbackPack.onReduce = ProcessCreateroomReduce;
            //2) колбеки создания/изменения отряда (SmallSquadList)
            callbackPack.onNewSquad = OnNewSquad;
            callbackPack.onSquadEdit = OnSquadEdit;
            //3) колбеки управления отображением деталей вертолёта (HelicopterSquadInfo)
            callbackPack.onShowDetails = ShowHelicopterDetails;
            callbackPack.onClearDetails = ClearHelicopterDetails;

            // toHistoric is set by NextStartToHistoric, and Unity runs Start once per component.
            // So the flag only redirects the first activation, jumping straight into the last
            // historic campaign taken from CombatLog.
            if (toHistoric)
            {
                // В этом случае уже нет смысла переключаться на песочницу
                toHistoric = false;
                SwitchToHistoricList();
                StartCampaign(CombatLog.GetLastHistoricCampaign());
            }
            else
            {
                // Default path: the selection view with the sandbox tab active.
                SwitchToSelection();
                SwitchToSandboxList();
            }
        }

        /// <summary>
        /// Unlike Start, this runs on every activation, so CustomBackground is reapplied each time
        /// the menu is shown.
        /// </summary>
        void OnEnable()
        {
            mainMenu.ChangeBack(CustomBackground);
        }

        void SwitchToSandboxList()
        {
            sandboxRoot.SetActive(true);
            historicRoot.SetActive(false);

            // Each tab button needs a child named Highlight, and only the active tab's highlight
            // is shown.
            sandboxButton.transform.Find("Highlight").gameObject.SetActive(true);
            historicButton.transform.Find("Highlight").gameObject.SetActive(false);

            UpdateCreateSandbox();
            // Every freshly built panel is collapsed, so the tab never opens with a panel
            // expanded.
            createRooms.ForEach((CreateBattleroomPanel c) => { c.ForceReduce(); });

            // In a ScrollRect's normalized vertical position, 1 is the top, so the list starts at
            // its first map.
            createroomsRect.verticalNormalizedPosition = 1f;
        }

        void SwitchToHistoricList()
        {
            sandboxRoot.SetActive(false);
            historicRoot.SetActive(true);

            sandboxButton.transform.Find("Highlight").gameObject.SetActive(false);
            historicButton.transform.Find("Highlight").gameObject.SetActive(true);

            // The historic list is rebuilt on every switch rather than kept from the last one.
            UpdateChooseHistoric();
        }

        //
        // ЭТО ДЛЯ КНОПКИ "НАЧАТЬ", ТОЛЬКО ПЕРЕКЛЮЧАЕТ НА ИСТОРИЮ
        public void NextStartToHistoric()
        {
            // Only sets a flag; Start reads and clears it.
            toHistoric = true;
        }

        //////////////////////////////////////////////////////
        //         ФУНКЦИИ СОЗДАНИЯ СПИСКА КОМНАТ           //
        //////////////////////////////////////////////////////
        //
        //ЗАПОЛНЯЕТ ПАНЕЛИ СОЗДАНИЯ КОМНАТЫ ПОСЛЕ ЗАГРУЗКИ МИССИЙ
        public void UpdateCreateSandbox()
        {
            // Both the tracking list and the spawned children are cleared, so createRooms holds
            // exactly the panels of this rebuild.
            createRooms.Clear();
            ClearChildren(sandboxList);

            foreach (string map in GameData.Maps.Keys)
            {
                GameData.MapConditions conditions = GameData.Maps[map];
                // Maps without sandbox missions get no panel. Example: three maps where one has an
                // empty list yield two panels followed by the spacer.
                if (conditions.sandboxMissions == null || conditions.sandboxMissions.Count == 0)
                {
                    continue;
                }

                GameObject panel = this.newSandboxPrefab.Spawn(this.sandboxList);
                panel.SetActive(true);

                CreateBattleroomPanel cbp = panel.GetComponent<CreateBattleroomPanel>();
                // Each panel starts on the map's first sandbox mission and keeps the shared
                // callback pack so it can call back here.
                cbp.SetMap(map, callbackPack, conditions.sandboxMissions[0]);
                createRooms.Add(cbp);
            }

            // Spawned last, so the spacer is the list's final child; it stays hidden until a panel
            // expands.
            emptyCreateroom = emptyElement.Spawn(sandboxList);
            emptyCreateroom.SetActive(false);
        }

        //
        //колбек на кнопку запуска pregame
        public void CreatePregame(CreateBattleroomPanel cbr)
        {
            // The panel's sandbox settings go to PlayerData before the pregame request is sent.
            PlayerData.UseSandboxSettings(cbr.GetSandboxMissionSettings());

            // The password stays empty unless the panel's password option is on, so text typed
            // while the option is off is not sent.
            string password = "";
            if (cbr.IsPasswordEnabled())
            {
                password = cbr.GetPassword();
            }
            Debug.Log("CreatePregame mapName=" + cbr.MapName + ", gameMission=" + cbr.GameMission);

            // Unlike LaunchRoom, this passes the chosen team and sends a pregame request instead
            // of loading the map.
            PhotonLauncher.Instance.CreatePregameRequest(cbr.MapName, cbr.GameMission, cbr.Generations, cbr.GetChoosedTeam(), password, true);
        }


        //
        //колбек на кнопку запуска игрового цикла
        public void LaunchRoom(CreateBattleroomPanel cbr)
        {
            // Same setup as CreatePregame, but it goes straight to loading the single-player map,
            // with no team argument.
            PlayerData.UseSandboxSettings(cbr.GetSandboxMissionSettings());

            string password = "";
            if (cbr.IsPasswordEnabled())
            {
                password = cbr.GetPassword();
            }
            Debug.Log("LaunchRoom mapName=" + cbr.MapName + ", gameMission=" + cbr.GameMission);

            PhotonLauncher.Instance.LoadSinglePlayerMap(cbr.MapName, cbr.GameMission, cbr.Generations, password);
        }


        //////////////////////////////////////////////////////
        //                 ФУНКЦИИ РАЗВОРОТА СПИСКА         //
        //////////////////////////////////////////////////////
        //

        //коллбек Expand
        public void ProcessCreateroomExpand(GameObject helicopterDetailsRoot, string mapname)
        {
            //!!для вывода данных о вертолёте при осмотре отряда!!
            LastBattleroomDetailsRoot = helicopterDetailsRoot != null ? helicopterDetailsRoot.transform : null;
            // The details root is kept in the static LastBattleroomDetailsRoot, which is shared by
            // all instances, so ShowHelicopterDetails knows where to draw. Every panel is reset
            // before the one matching mapname is looked up.
            createRooms.ForEach((CreateBattleroomPanel c) => { c.ResetMap(); });
            // Find returns the first panel whose MapName equals mapname, and the coroutine then
            // scrolls to that panel.
            CreateBattleroomPanel panel = createRooms.Find((CreateBattleroomPanel c) => { return (c.MapName == mapname); });

            //разварачивание списка отрядов 
            emptyCreateroom.SetActive(true);
            // The 0.1 second wait means the panel's position is read only after the spacer is
            // shown and the list has had time to lay out again.
            StartCoroutine(MoveCreateRectScrollPosition(panel, 0.1f));
        }

        //коллбек Reduce
        public void ProcessCreateroomReduce()
        {
            //!!для вывода данных о вертолёте при осмотре отряда!!
            LastBattleroomDetailsRoot = null;
            // With the details root cleared, later ShowHelicopterDetails calls return early until
            // another panel expands.
            createRooms.ForEach((CreateBattleroomPanel c) => { c.ResetMap(); });


            //сворачивание списка отрядов 
            emptyCreateroom.SetActive(false);
        }

        //вывод данных о вертолёте со стороны отряда
        public void ShowHelicopterDetails(SquadData.HelicopterData helo)
        {
            if (LastBattleroomDetailsRoot == null) //если нет объекта для вывода инфы
            {
                return;
            }
            if (LastBattleroomDetailsRoot.childCount == 0)  // если пустой - создаётся
            {
                helicopterDetails = helicopterDetailsPrefab.Spawn(LastBattleroomDetailsRoot);
            }
            else
            {
                // The root's first child is reused and reactivated, so each details root holds a
                // single details object instead of gaining a new one per view.
                helicopterDetails = LastBattleroomDetailsRoot.GetChild(0).gameObject;
                helicopterDetails.SetActive(true);
            }
            // helicopterDetails always ends up pointing at the object shown last, which is the one
            // ClearHelicopterDetails hides.
            helicopterDetails.GetComponent<HelicopterDetailsScript>().SetHelicopter(helo);
        }

        //убирают объект при закрытии отряда
        public void ClearHelicopterDetails()
        {
            // Hidden rather than destroyed, so the next ShowHelicopterDetails finds it as the
            // root's first child and reactivates it.
            if (helicopterDetails != null)
            {
                helicopterDetails.SetActive(false);
            }
        }

        //колбек "Новый отряд"
        public void OnNewSquad(int gen, EnhancedNationTeam nationTeam)
        {
            mainMenu.hangarMenuScript.PrepareForNewSquad(gen, nationTeam, this); //вызываю функцию ангара для переключения на меню создания отряда
            mainMenu.OpenMenu(mainMenu.hangarMenuScript, true);                   //меняю меню на ангар
        }

        //колбек "Редактировать отряд"
        public void OnSquadEdit(SquadData squad)
        {
            PlayerData.SetCurrentSquad(squad); //устанавливаю выбранный отряд
            // Passes PlayerData.CurrentSquad as set on the line above, not the squad argument
            // itself.
            mainMenu.hangarMenuScript.PrepareForEdit(PlayerData.CurrentSquad, 0, 0, this);
            mainMenu.OpenMenu(mainMenu.hangarMenuScript, true);                   //меняю меню на ангар
        }

        /// <summary>
        /// Waits one frame when inTime is 0, otherwise inTime seconds, and then sets the scroll to
        /// the panel's own vertical value. Example: the 0.1 passed from ProcessCreateroomExpand
        /// takes the WaitForSeconds branch.
        /// </summary>
        IEnumerator MoveCreateRectScrollPosition(CreateBattleroomPanel cbp, float inTime)
        {
            if (inTime == 0f)
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(inTime);
            }
            createroomsRect.verticalNormalizedPosition = cbp.GetVerticalPositionValue();
        }

        //////////////////////////////////////////////////////
        //          ФУНКЦИИ ВЫБОРА ИЗ СПИСКА ИСТОРИЙ        //
        //////////////////////////////////////////////////////
        //

        void UpdateChooseHistoric()
        {
            // Old entries are removed first, so repeated switches to this tab never duplicate
            // campaign panels.
            ClearChildren(this.historicList);

            foreach (GameData.HistoricCampaign campaign in GameData.Historics)
            {
                GameObject panel = this.historicPrefab.Spawn(this.historicList);

                Text nameText = panel.transform.Find("TitlePanel").Find("Name").GetComponent<Text>();
                nameText.text = Localization.Get(campaign.codename + ".Scenario.Title");
                Image iconImage = panel.transform.Find("ContentPanel").Find("PicPanel").GetComponent<Image>();
                iconImage.overrideSprite = campaign.logoPic;
                Image flagImage = panel.transform.Find("ContentPanel").Find("FlagPanel").GetComponent<Image>();
                flagImage.overrideSprite = campaign.backgroundTint;

                Button startButton = panel.transform.Find("ContentPanel").Find("TextPanel").Find("Start").GetComponent<Button>();
                startButton.onClick.RemoveAllListeners();
                // foreach gives each iteration its own campaign variable, so each Start button
                // opens the campaign it was built for.
                startButton.onClick.AddListener(() => { StartCampaign(campaign); });

                Transform textsRoot = panel.transform.Find("ContentPanel").Find("TextPanel").Find("Texts");
                Transform textLineTemplate = panel.transform.Find("ContentPanel").Find("TextPanel").Find("Texts").Find("TextLine");

                // The template row itself takes the Place texts, and each clone is spawned from
                // the template and then overwritten with the next label. This gives six rows:
                // Place on the template, then Period, Side, Helicopters, Mode and Enemy on the
                // five clones.
                Transform textLine = textLineTemplate.transform;
                textLine.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Place");
                textLine.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Place");
                GameObject placePanel = textLineTemplate.gameObject.Spawn(textsRoot);

                textLine = placePanel.transform;
                textLine.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Period");
                textLine.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Period");
                GameObject periodPanel = textLineTemplate.gameObject.Spawn(textsRoot);

                textLine = periodPanel.transform;
                textLine.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Side");
                textLine.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Side");
                GameObject sidePanel = textLineTemplate.gameObject.Spawn(textsRoot);

                textLine = sidePanel.transform;
                textLine.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Helicopters");
                string heloText = "";
                // Names are joined with a comma and space, and the separator is added only once
                // heloText is non-empty. Example: codes for A and B give "A, B"; an empty list
                // leaves the row text empty.
                foreach (string heloCode in campaign.allowedHelicopters)
                {
                    if (heloText != "")
                    {
                        heloText += ", ";
                    }
                    heloText += GameData.GetHelicopterName(heloCode);
                }
                textLine.transform.Find("Text").GetComponent<Text>().text = heloText;
                GameObject heloPanel = textLineTemplate.gameObject.Spawn(textsRoot);

                textLine = heloPanel.transform;
                textLine.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Mode");
                textLine.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Mode");
                GameObject modePanel = textLineTemplate.gameObject.Spawn(textsRoot);

                textLine = modePanel.transform;
                textLine.transform.Find("Title").GetComponent<Text>().text = Localization.Get("Lobby.Campaign.Enemy");
                textLine.transform.Find("Text").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Enemy");

                // Forces the text column to lay out at once, so the rows filled above are sized in
                // this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(textsRoot.GetComponent<RectTransform>());
            }
        }

        void StartCampaign(GameData.HistoricCampaign campaign)
        {
            Debug.Log("StartCampaign requested for " + campaign.codename);

            // UI parts are found by fixed child names under CampaignBackground, so those names
            // must match the scene hierarchy.
            Image descPic = this.CampaignBackground.Find("DescriptionPanel").Find("ImagePanel").GetComponent<Image>();
            descPic.overrideSprite = campaign.descriptionPic;

            Text descText = this.CampaignBackground.Find("DescriptionPanel").Find("TextPanel").Find("Text").GetComponent<Text>();
            descText.text = Localization.Get(campaign.codename + ".Scenario.LongDescription");

            //кнопка назад
            Button backToCampaigns = this.CampaignBackground.Find("BottomPanel").Find("Back").GetComponent<Button>();
            // StartCampaign runs for every campaign opened, and without RemoveAllListeners each
            // call would add one more back handler.
            backToCampaigns.onClick.RemoveAllListeners();
            backToCampaigns.onClick.AddListener(() => { BackToHistoricalList(); });

            //миссии
            int countActiveMissions = 0;
            Transform missionsRoot = this.CampaignBackground.Find("MissionPanel").Find("MissionList");
            Transform missionTemplate = this.CampaignBackground.Find("MissionPanel").Find("MissionList").Find("Mission");
            // Example: four missions with the second inactive and two existing rows. Missions 1
            // and 3 reuse rows 0 and 1, mission 4 spawns a third row, and countActiveMissions ends
            // at 3.
            for (int i = 0; i < campaign.missions.Count; ++i)
            {
                GameData.HistoricMission missionInfo = campaign.missions[i];
                if (missionInfo.active == false)
                {
                    continue;
                }
                Transform missionEntry;
                // Rows are looked up by the count of rows filled so far, so skipped inactive
                // missions leave no gaps among the rows shown.
                if (countActiveMissions >= missionsRoot.childCount)
                {
                    missionEntry = missionTemplate.Spawn(missionsRoot);
                }
                else
                {
                    missionEntry = missionsRoot.GetChild(countActiveMissions);
                }

                missionEntry.transform.Find("Num").GetComponent<Text>().text = "№ " + missionInfo.num;
                missionEntry.transform.Find("Name").GetComponent<Text>().text = Localization.Get(campaign.codename + ".Scenario.Mission." + missionInfo.num + ".Title");
                // Inactive missions are skipped above, so every row filled here gets its cover
                // hidden and its start button shown.
                missionEntry.transform.Find("NonActiveCover").gameObject.SetActive(!missionInfo.active);
                missionEntry.transform.Find("Start").gameObject.SetActive(missionInfo.active);

                Button missionStartButton = missionEntry.transform.Find("Start").GetComponent<Button>();
                missionStartButton.onClick.RemoveAllListeners();
                // missionInfo is declared inside the loop, so each button's lambda captures its
                // own mission.
                missionStartButton.onClick.AddListener(() => { LaunchMission(campaign, missionInfo); });

                //результаты миссий
                Transform starsRoot = missionTemplate.transform.Find("Results");
                // The star group is read under the mission template, and its first child is the
                // pattern copied for any missing stars.
                Transform starTemplate = starsRoot.GetChild(0);
                int playerScore = 1;
                // Ensures five star slots exist, spawning any beyond the current count, with the
                // inner star lit for j up to playerScore. With playerScore 1, only the first star
                // is lit; the whole group is then hidden.
                for (int j = 1; j <= 5; ++j)
                {
                    Transform starEntry;
                    if (starsRoot.childCount < j)
                    {
                        starEntry = starTemplate.Spawn(starsRoot);
                    }
                    else
                    {
                        starEntry = starsRoot.GetChild(j - 1);
                    }
                    starEntry.Find("StarInner").gameObject.SetActive(j <= playerScore);
                }
                starsRoot.gameObject.SetActive(false);

                missionEntry.gameObject.SetActive(true);
                countActiveMissions++;
            }
            //отображение миссий
            if (missionsRoot.childCount > countActiveMissions)
            {
                for (int i = countActiveMissions; i < missionsRoot.childCount; ++i)
                {
                    missionsRoot.GetChild(i).gameObject.SetActive(false);
                }
            }

            // Only after all rows are filled is the campaign view shown in place of the selection
            // view.
            SwitchToCampaign();
        }

        void SwitchToCampaign()
        {
            this.CampaignRoot.SetActive(true);
            this.SelectionRoot.SetActive(false);
        }

        void SwitchToSelection()
        {
            this.CampaignRoot.SetActive(false);
            this.SelectionRoot.SetActive(true);
        }

        /// <summary>
        /// Restores the selection view and rebuilds the historic tab.
        /// </summary>
        void BackToHistoricalList()
        {
            SwitchToSelection();
            SwitchToHistoricList();
        }

        void LaunchMission(GameData.HistoricCampaign campaign, GameData.HistoricMission mission)
        {
            Debug.Log("LaunchMission requested for " + campaign.codename + " mission number " + mission.num);

            // The two difficulty lists are matched by index. Example: toggles off, on, off with
            // values 1, 2, 3 give enemyAI 2.
            int enemyAI = this.campaignDifficultyValues[FindFirstOnIndex(this.campaignDifficultyToggles)];

            // Settings are stored in PlayerData before the map load is requested, and the
            // generation list holds only the campaign's own generation.
            PlayerData.HistoricSettings = new PlayerData.HistoricCampaignSettings(campaign, mission, enemyAI);
            PhotonLauncher.Instance.LoadHistoricalMap(false, campaign.mapname, campaign.modename, new List<int>() { campaign.generation }, null);
        }

        int FindFirstOnIndex(List<Toggle> toggles)
        {
            // Returns the index of the first toggle that is on, or -1 from List.FindIndex when
            // none is.
            return toggles.FindIndex ( t => t.isOn );
        }

        ////////////////////////////////////////////////////////
        //                (Copypaste from SandboxMenuGUI)     //
        ////////////////////////////////////////////////////////
        List<CreateBattleroomPanel> createRooms = new List<CreateBattleroomPanel>();

        /// <summary>
        /// Built once in Start and shared by every sandbox panel.
        /// </summary>
        MenuCallbackPack callbackPack;

        /// <summary>
        /// Set by NextStartToHistoric; read and cleared in Start.
        /// </summary>
        bool toHistoric = false;

        /// <summary>
        /// Spacer spawned at the end of sandboxList, shown while a panel is expanded and hidden
        /// otherwise.
        /// </summary>
        GameObject emptyCreateroom;

        //подробный просмотр о вертолёте
        public static Transform LastBattleroomDetailsRoot;
        /// <summary>
        /// The details object shown last, kept so ClearHelicopterDetails can hide it.
        /// </summary>
        GameObject helicopterDetails;
    }
}
