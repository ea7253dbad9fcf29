/*
 * Drives one expandable map entry in a battle-room list. SetMap loads the map's picture, name,
 * generations and game modes, then opens the entry only if its map matches the static
 * LastExpandedMap, which every instance shares. An open entry shows either the game mode chooser
 * or the spawned squad choosing panel, where the player picks a nation and a squad. Each pick
 * re-runs CheckSquadSuitability, which sets the error text and decides whether the start and
 * pregame buttons appear. Launch, pregame, expand, reduce and new-squad actions go to the callback
 * pack given to SetMap if there is one, and otherwise to the static actions or PlayMenuGUI. SetMap
 * must run before any member that touches the spawned panels.
 */
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using System.Collections.Generic;
using CombatHelicopters.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    public class CreateBattleroomPanel : MonoBehaviour
    {
        public delegate void ReduceResponse();
        public delegate void ExpandResponse(GameObject panelRoot, string mapname);
        public delegate void NewSquadRequest(int gen, EnhancedNationTeam nation);
        public delegate void LaunchRequested(CreateBattleroomPanel panel);

        /// <summary>
        /// Static defaults start as empty lambdas, so invoking them needs no null check. They are
        /// used only when SetMap received no callback pack.
        /// </summary>
        public static System.Action<CreateBattleroomPanel> OnLaunch = (a) => { };
        public static System.Action<CreateBattleroomPanel> OnCreatePregame = (a) => { };

        [SerializeField]
		private Image MapImage;
		[SerializeField]
		private Text MapNameText;
        [SerializeField]
        private GenerationUISpawner GenerationsSpawner;
        [SerializeField]
        private Button SelectButton;
        [SerializeField]
        public GameObject MaxPlayersPanel;
        [SerializeField]
        public Text MaxPlayersText;

        [SerializeField]
        private Transform SquadChoosingPanelRoot;
        [SerializeField]
        private GameObject SquadChoosingPanelPrefab;
        [SerializeField]
        private GameObject GameModeChoicePanelPrefab;

        /// <summary>
        /// The two heights are written to LayoutElement.preferredHeight, and the surrounding layout
        /// then resizes the entry between its closed and open states.
        /// </summary>
        [SerializeField]
        public float SizeReduced = 150;
        [SerializeField]
        public float SizeExpanded = 650;
        [SerializeField]
        private LayoutElement LayoutElement;

        private SquadChoosingPanel squadChoosingPanel;
        private string mapname;
        /// <summary>
        /// Set to a random team each time the squad panel opens, and then by the nation buttons.
        /// Squad filtering and the suitability check both compare against it.
        /// </summary>
        private EnhancedNationTeam ChoosedNation;
        private List<int> MapGenerations;
        private List<string> MapGameModes;
        /// <summary>
        /// An empty string means no mode is chosen yet. In that state Expand shows the game mode
        /// chooser instead of the squad panel for PvP maps.
        /// </summary>
        private string ChoosedGameMode = "";

        private GameModeChoicePanel gameModeChoicePanel;

        /// <summary>
        /// Static, so it is shared by all entries: only the entry whose map matches it reopens
        /// expanded after SetMap or OnEnable.
        /// </summary>
        private static string LastExpandedMap = "";

		public string MapName
		{
			get
			{
				return mapname;
			}
		}

        public List<int> Generations
        {
            get
            {
                return MapGenerations;
            }
        }

        public List<string> GameModes
        {
            get
            {
                return MapGameModes;
            }
        }

        public string GameMode
        {
            get
            {
                return ChoosedGameMode;
            }
        }

        /// <summary>
        /// A map counts as a mission exactly when GameMission is non-empty; otherwise it is treated
        /// as PvP.
        /// </summary>
        public bool IsMission
        {
            get
            {
                return GameMission != "";
            }
            private set
            {
            }
        }

        public string GameMission = "";

        public EnhancedNationTeam GetChoosedTeam()
        {
            return ChoosedNation;
        }

        private SinglePlayerMenuGUI.MenuCallbackPack callbackPack;

        /// <summary>
        /// When the entry returns while its map is still the remembered open one, squad list and
        /// buttons are rebuilt, since the current squad may have changed while it was hidden.
        /// </summary>
        private void OnEnable()
        {
            if (squadChoosingPanel != null && LastExpandedMap == mapname)
            {
                RefreshSquadList();
                RefreshEnterBattle();
            }
        }

        /// <summary>
        /// Reads the sandbox panel's values and stamps in map, mission and chosen nation. Returns
        /// null for PvP maps and needs the squad panel spawned by SetMap.
        /// </summary>
        public PlayerData.SandboxMissionSettings GetSandboxMissionSettings()
        {
            if (IsMission)
            {
                PlayerData.SandboxMissionSettings settings = squadChoosingPanel.SandboxSettings.GetSandboxMissionSettings();
                settings.Map = mapname;
                settings.Mission = GameMission;
                settings.NationTeam = ChoosedNation;
                return settings;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// PvP counterpart: adds map and chosen mode to the PvP panel's settings. It returns null
        /// when a mission is set.
        /// </summary>
        public PlayerData.PvPMissionSettings GetPvPMissionSettings()
        {
            if (!IsMission)
            {
                PlayerData.PvPMissionSettings settings = squadChoosingPanel.PvPSettings.GetPvPMissionSettings();
                settings.Map = mapname;
                settings.Mode = GameMode;
                return settings;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A squad that fails the check only refreshes the buttons and error text. A passing one
        /// goes to the pack's onLaunch if a pack exists, otherwise to the static OnLaunch.
        /// </summary>
        public void OnStartPressed()
        {
            if (CheckSquadSuitability())
            {
                if(callbackPack != null)
                {
                    callbackPack.onLaunch.Invoke(this);
                }
                else
                {
                    OnLaunch(this);
                }
            }
            else
            {
                RefreshEnterBattle();
            }
        }

        public void OnCreatePregamePressed()
        {
            if (CheckSquadSuitability())
            {
                if (callbackPack != null)
                {
                    callbackPack.onCreatePregame.Invoke(this);
                }
                else
                {
                    OnCreatePregame(this);
                }
            }
            else
            {
                RefreshEnterBattle();
            }
        }

        /// <summary>
        /// Uses activeInHierarchy, so this is false whenever the squad panel or the entry itself is
        /// hidden, even if the details object is switched on.
        /// </summary>
        public bool IsPasswordEnabled()
        {
            return squadChoosingPanel.SecurePanelDetails.activeInHierarchy;
        }

        public string GetPassword()
        {
            return squadChoosingPanel.SecurePanelPassword1.text;
        }

        public string GetTeam1Password()
        {
            return squadChoosingPanel.SecurePanelPassword1.text;
        }

        public string GetTeam2Password()
        {
            return squadChoosingPanel.SecurePanelPassword2.text;
        }

        /// <summary>
        /// Clearing the remembered map makes every entry open reduced on its next SetMap.
        /// </summary>
        public static void ClearPreferences()
        {
            LastExpandedMap = "";
        }

        /// <summary>
        /// Passing an empty mission leaves GameMission as it is, because SetMap only assigns a
        /// mission when none is held.
        /// </summary>
        public void ResetMap()
        {
            SetMap(mapname, callbackPack, "");
        }

        /// <summary>
        /// On the first call, spawns the squad panel and game mode panel under
        /// SquadChoosingPanelRoot; later calls reuse them. Then loads map data and ends by
        /// expanding or reducing according to LastExpandedMap.
        /// </summary>
        public void SetMap(string mname, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null, string mission = "")
		{
            if(squadChoosingPanel == null)
            {
                squadChoosingPanel = SquadChoosingPanelPrefab.Spawn(SquadChoosingPanelRoot).GetComponent<SquadChoosingPanel>();
                squadChoosingPanel.gameObject.SetActive(false);
                // Pregame details start hidden in this panel.
                squadChoosingPanel.PregameDetails.gameObject.SetActive(false);
            }
            if(gameModeChoicePanel == null)
            {
                gameModeChoicePanel = GameModeChoicePanelPrefab.Spawn(SquadChoosingPanelRoot).GetComponent<GameModeChoicePanel>();
            }

            callbackPack = callbacks;
            mapname = mname;
            MapImage.sprite = GameData.GetMapPicture(in mapname);
            MapNameText.text = Localization.Get("Lobby.Map." + mapname);
            MapGenerations = GameData.GetMapGenerations(mapname);
            MapGameModes = GameData.GetMapGameModes(mapname);
            // A mission is taken only when none is held yet, so once an entry is a mission entry,
            // later SetMap calls keep that mission.
            if(!IsMission && mission != "")
            {
                GameMission = mission;
            }

            // PvP maps preselect the map's own mode, falling back to "mode_1" when there is none.
            // Because of this, the mode chooser is skipped on the first expand.
            if (!IsMission)
            {
                GameData.PVPMode mode = GameData.GetMapPvPMode(mapname);
                if (mode != null)
                {
                    ChoosedGameMode = mode.modeName;
                }
                else
                {
                    ChoosedGameMode = "mode_1";
                }
                MaxPlayersPanel.SetActive(true);
                // Integer division splits the map's player cap per team: a cap of 8 shows "4
                // <versus> 4", and a cap of 7 shows 3 per side.
                int maxplayersonteam = GameData.GetMapMaxPlayers(mapname) / 2;
                MaxPlayersText.text = maxplayersonteam + " " + Localization.Get("Lobby.Squad.MapList.Versus") + " " + maxplayersonteam;
            }
            else
            {
                MaxPlayersPanel.SetActive(false);
            }
            GenerationsSpawner.SetGenerationIcons(MapGenerations, true);

            if(LastExpandedMap == mapname)
            {
                Expand();
            }
            else
            {
                Reduce();
            }
        }

        /// <summary>
        /// Also forgets the chosen mode and the remembered map, so neither this entry nor another
        /// reopens expanded from the old state.
        /// </summary>
        public void ForceReduce()
        {
            LastExpandedMap = "";
            ChoosedGameMode = "";
            Reduce();
        }

        /// <summary>
        /// Reads the entry's offset inside its parent and the height difference between parent and
        /// grandparent, giving a 0 to 1 value where 1 is the top.
        /// </summary>
        public float GetVerticalPositionValue()
        {
            RectTransform mapsListTransform = transform.parent.parent.GetComponent<RectTransform>();
            RectTransform viewportTransform = transform.parent.GetComponent<RectTransform>();
            RectTransform createRoomTransform = transform.GetComponent<RectTransform>();

            // Example: parent 1500 tall, grandparent 500, entry at anchored y -300: space 1000,
            // offset 300, result 1 - 0.3 = 0.7; offsets beyond the space clamp to 0.
            float verticalSpace = viewportTransform.rect.height - mapsListTransform.rect.height;
            float offset = -createRoomTransform.anchoredPosition.y;

            return Mathf.Clamp01(1.0f - (offset / verticalSpace));
        }

        /// <summary>
        /// Remembers this map as the open one before notifying, so a SetMap run in response will
        /// expand this entry. The panel does not resize itself here.
        /// </summary>
        private void ExpandRequested()
        {
            LastExpandedMap = mapname;
            if (callbackPack != null)
            {
                callbackPack.onExpand.Invoke(squadChoosingPanel.HelicopterDetailsRoot, mapname);
            }
            else
            {
                PlayMenuGUI.CreateroomExpanded(squadChoosingPanel.HelicopterDetailsRoot, mapname);
            }
        }

        /// <summary>
        /// Unlike expanding, reducing happens locally at once after the notification. Clearing the
        /// mode means a later Expand without SetMap shows the mode chooser.
        /// </summary>
        private void ReduceRequested()
        {
            if (callbackPack != null)
            {
                callbackPack.onReduce.Invoke();
            }
            else
            {
                PlayMenuGUI.CreateroomReduced();
            }
            ChoosedGameMode = "";
            Reduce();
        }

        /// <summary>
        /// The select button works as a toggle: Expand wires it to ReduceRequested and Reduce wires
        /// it back to ExpandRequested. RemoveAllListeners keeps only one handler active.
        /// </summary>
        private void Expand()
        {
            LayoutElement.preferredHeight = SizeExpanded;
            if (IsMission || ChoosedGameMode != "")
            {
                gameModeChoicePanel.gameObject.SetActive(false);
                ExpandSquadChoosingPanel();
            }
            else
            {
                squadChoosingPanel.gameObject.SetActive(false);
                gameModeChoicePanel.gameObject.SetActive(true);
            }
            SelectButton.enabled = true;
            SelectButton.transform.Find("Reduced").gameObject.SetActive(false);
            SelectButton.transform.Find("Expanded").gameObject.SetActive(true);
            SelectButton.onClick.RemoveAllListeners();
            SelectButton.onClick.AddListener(() => ReduceRequested());
        }

        /// <summary>
        /// Shows the sandbox settings for missions and the PvP settings otherwise, hooking only the
        /// visible one. It picks the nation before building the squad list, since the list is
        /// filtered by nation.
        /// </summary>
        private void ExpandSquadChoosingPanel()
        {
            squadChoosingPanel.gameObject.SetActive(true);
            squadChoosingPanel.SandboxSettings.gameObject.SetActive(IsMission);
            if (squadChoosingPanel.SandboxSettings.gameObject.activeSelf)
            {
                squadChoosingPanel.SandboxSettings.SetSquadlistRefresh(OnSettingsPlayerValueChanged);
            }
            squadChoosingPanel.PvPSettings.gameObject.SetActive(!IsMission);
            if (squadChoosingPanel.PvPSettings.gameObject.activeSelf)
            {
                squadChoosingPanel.PvPSettings.SetupPossibleSizes(mapname, true);
            }
            // With int arguments Random.Range excludes the upper bound, so the result is 1 or 2.
            ChoosedNation = (EnhancedNationTeam)Random.Range(1, 3);

            // Every button is cleared before a listener is added, so expanding many times never
            // stacks duplicate handlers.
            squadChoosingPanel.SmallSquadList.OnSquadClicked = (s) => SelectSquad(s);
            RefreshSquadList();
            squadChoosingPanel.Nation1Button.onClick.RemoveAllListeners();
            squadChoosingPanel.Nation1Button.onClick.AddListener(() => SelectNation(EnhancedNationTeam.TeamA));
            squadChoosingPanel.Nation2Button.onClick.RemoveAllListeners();
            squadChoosingPanel.Nation2Button.onClick.AddListener(() => SelectNation(EnhancedNationTeam.TeamB));
            RefreshNationButtons();
            RefreshEnterBattle();

            squadChoosingPanel.CreateNewSquad.onClick.RemoveAllListeners();
            squadChoosingPanel.CreateNewSquad.onClick.AddListener(() =>
            {
                if(callbackPack != null)
                {
                    // New squads use the map's first generation, so MapGenerations must hold at
                    // least one entry.
                    callbackPack.onNewSquad.Invoke(MapGenerations[0], ChoosedNation);
                }
                else
                {
                    PlayMenuGUI.ActiveInstance.CreateNewSquadRequested(MapGenerations[0], ChoosedNation);
                }
            });

            // Opening always starts with the password details hidden and both fields emptied.
            squadChoosingPanel.SecurePanelRoot.SetActive(true);
            SetSecureDetails(false);
            squadChoosingPanel.SecurePanelToggle.onClick.RemoveAllListeners();
            squadChoosingPanel.SecurePanelToggle.onClick.AddListener(() => ToggleSecureDetails());
        }

        private void ToggleSecureDetails()
        {
            if (squadChoosingPanel.SecurePanelDetails.activeInHierarchy)
            {
                SetSecureDetails(false);
            }
            else
            {
                SetSecureDetails(true);
            }
        }

        /// <summary>
        /// Any switch, including each reduce, wipes both password fields. The no-points notice is
        /// only touched for PvP maps.
        /// </summary>
        private void SetSecureDetails(bool enabled)
        {
            squadChoosingPanel.SecurePanelDetails.SetActive(enabled);
            squadChoosingPanel.SecurePanelToggle.transform.Find("EnableText").gameObject.SetActive(!enabled);
            squadChoosingPanel.SecurePanelToggle.transform.Find("DisableText").gameObject.SetActive(enabled);
            squadChoosingPanel.SecurePanelPassword1.text = "";
            squadChoosingPanel.SecurePanelPassword2.text = "";
            if (!IsMission)
            {
                squadChoosingPanel.PVPPasswordNoPoints.SetActive(enabled);
            }
        }

        /// <summary>
        /// Hides both sub-panels, which also makes IsPasswordEnabled return false.
        /// </summary>
        private void Reduce()
        {
            LayoutElement.preferredHeight = SizeReduced;
            squadChoosingPanel.gameObject.SetActive(false);
            gameModeChoicePanel.gameObject.SetActive(false);
            SetSecureDetails(false);
            SelectButton.enabled = true;
            SelectButton.transform.Find("Reduced").gameObject.SetActive(true);
            SelectButton.transform.Find("Expanded").gameObject.SetActive(false);
            SelectButton.onClick.RemoveAllListeners();
            SelectButton.onClick.AddListener(() => ExpandRequested());
        }

        /// <summary>
        /// Storing a mode and calling Expand switches from the mode chooser to the squad panel,
        /// because Expand checks ChoosedGameMode.
        /// </summary>
        private void SelectGameMode(string gameModeName)
        {
            ChoosedGameMode = gameModeName;
            Expand();
        }

        /// <summary>
        /// Each nation or squad change refreshes the button highlight, the filtered squad list and
        /// the start buttons, in that order.
        /// </summary>
        private void SelectNation(EnhancedNationTeam nationTeam)
        {
            ChoosedNation = nationTeam;
            RefreshNationButtons();
            RefreshSquadList();
            RefreshEnterBattle();
        }

        private void SelectSquad(SquadData squad)
        {
            PlayerData.SetCurrentSquad(squad);
            RefreshSquadList();
            RefreshEnterBattle();
        }

        private void RefreshNationButtons()
        {
            squadChoosingPanel.Nation1Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == EnhancedNationTeam.TeamA);
            squadChoosingPanel.Nation2Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == EnhancedNationTeam.TeamB);
        }

        /// <summary>
        /// The settings panel calls this back; it acts only for missions with the sandbox panel
        /// shown, where offline play also shows the no-points notice.
        /// </summary>
        private void OnSettingsPlayerValueChanged()
        {
            if (IsMission && squadChoosingPanel.SandboxSettings.gameObject.activeSelf)
            {
                squadChoosingPanel.SingleNoPoints.SetActive(squadChoosingPanel.SandboxSettings.IsOfflinePlay());
                RefreshSquadList();
                RefreshEnterBattle();
            }
        }

        private void RefreshSquadList()
        {
            // Offline sandbox play passes a flag to the squad list; PvP and online missions do
            // not.
            bool forcesquad = squadChoosingPanel.SandboxSettings.gameObject.activeSelf && squadChoosingPanel.SandboxSettings.IsOfflinePlay();
            squadChoosingPanel.SmallSquadList.UpdateSquadList(ChoosedNation, MapGenerations, true, callbackPack, forcesquad);
        }

        /// <summary>
        /// Rebuilds both battle buttons from one suitability check. Listeners are cleared first and
        /// re-added only when the squad passes, so a failing squad leaves both buttons hidden and
        /// inert.
        /// </summary>
        private void RefreshEnterBattle()
        {
            bool enterbattle = CheckSquadSuitability();
            squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.StartBattle").ToUpper();
            squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
            if (enterbattle)
            {
                squadChoosingPanel.EnterBattle.onClick.AddListener(() => OnStartPressed());
            }
            squadChoosingPanel.EnterBattle.gameObject.SetActive(enterbattle);

            squadChoosingPanel.CreatePregame.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.CreatePregame").ToUpper();
            squadChoosingPanel.CreatePregame.onClick.RemoveAllListeners();
            if (enterbattle)
            {
                // For missions the pregame button stays hidden in offline or single play; for PvP
                // it shows whenever the squad passes.
                if (IsMission)
                {
                    squadChoosingPanel.CreatePregame.gameObject.SetActive(!squadChoosingPanel.SandboxSettings.IsOfflineOrSinglePlay());
                }
                else
                {
                    squadChoosingPanel.CreatePregame.gameObject.SetActive(enterbattle);
                }
                squadChoosingPanel.CreatePregame.onClick.AddListener(() => OnCreatePregamePressed());
            }
            else
            {
                squadChoosingPanel.CreatePregame.gameObject.SetActive(enterbattle);
            }
        }

        /// <summary>
        /// Sets ErrorText as well as returning the result. The nation, generation, points and
        /// research checks must all pass, and a temporary squad is refused for online missions.
        /// </summary>
        private bool CheckSquadSuitability()
        {
            List<int> gensAvailable = MapGenerations;
            if (PlayerData.CurrentSquad.NationTeam != ChoosedNation || !gensAvailable.Contains(PlayerData.CurrentSquad.Generation) ||
                !PlayerData.CurrentSquad.CheckIfPointValid() || !PlayerData.CurrentSquad.CheckIfResearched() ||
                (PlayerData.CurrentSquad.TemporarySquad && IsMission && !squadChoosingPanel.SandboxSettings.IsOfflinePlay()))
            {
                squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.ChooseProperSquadron");
                return false;
            }
            else
            {
                squadChoosingPanel.ErrorText.text = "";
                return true;
            }
        }
    }
}
