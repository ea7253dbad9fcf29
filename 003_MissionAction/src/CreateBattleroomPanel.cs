/*
 * One map's entry in the battle-room creation list. It collapses to a header row or expands into a
 * nation and squad picker. SetMap fills the entry from GameData and spawns its squad and game-mode
 * panels on first use, so it must run before anything that touches squadChoosingPanel. The static
 * LastExpandedMap is shared by every entry, so only the entry whose map matches it opens when
 * SetMap runs. Launch, pregame, expand and reduce actions go to the callback pack when SetMap was
 * given one, and otherwise to the static events or PlayMenuGUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreateBattleroomPanel : MonoBehaviour
{
	/// <summary>
	/// Shared by all entries: the map whose entry should be expanded. SetMap and OnEnable compare
	/// against it, and ForceReduce and ClearPreferences empty it.
	/// </summary>
	private static string LastExpandedMap = string.Empty;

	[SerializeField]
	private Image MapImage;

	[SerializeField]
	private Text MapNameText;

	[SerializeField]
	private GenerationUISpawner GenerationsSpawner;

	[SerializeField]
	private Button SelectButton;

	[SerializeField]
	public float SizeReduced = 150f;

	[SerializeField]
	public float SizeExpanded = 650f;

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

	[SerializeField]
	private LayoutElement LayoutElement;

	/// <summary>
	/// Null until the first SetMap spawns it. OnEnable checks for null, but most other members
	/// dereference it without a check.
	/// </summary>
	private SquadChoosingPanel squadChoosingPanel;

	private string mapname;

	/// <summary>
	/// Nation team, 1 or 2. It is rolled at random each time the squad panel opens, then set by the
	/// nation buttons.
	/// </summary>
	private int ChoosedNation;

	private List<int> MapGenerations;

	private List<string> MapGameModes;

	private GameModeChoicePanel gameModeChoicePanel;

	private SinglePlayerMenuGUI.MenuCallbackPack callbackPack;

	/// <summary>
	/// Empty means no mode is chosen yet. On a PvP entry, Expand then shows the game-mode chooser
	/// instead of the squad panel.
	/// </summary>
	private string ChoosedGameMode = string.Empty;

	/// <summary>
	/// A non-empty value makes IsMission true and switches the entry to sandbox settings.
	/// </summary>
	public string GameMission = string.Empty;

	/// <summary>
	/// Fallback used only when SetMap got no callback pack. Starting as an empty delegate means
	/// invoking it never hits null.
	/// </summary>
	public static Action<CreateBattleroomPanel> OnLaunch = delegate
	{
	};

	public static Action<CreateBattleroomPanel> OnCreatePregame = delegate
	{
	};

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

	public bool IsMission
	{
		get
		{
			return GameMission != string.Empty;
		}
		private set
		{
		}
	}

	public int GetChoosedTeam()
	{
		return ChoosedNation;
	}

	/// <summary>
	/// When the entry is re-enabled while still the expanded one, this rebuilds the squad list and
	/// start buttons from the current PlayerData squad.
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
	/// Null on PvP entries. Otherwise it takes the sandbox sub-panel's settings and sets the map,
	/// mission and chosen team on them.
	/// </summary>
	public PlayerData.SandboxMissionSettings GetSandboxMissionSettings()
	{
		if (IsMission)
		{
			PlayerData.SandboxMissionSettings sandboxMissionSettings = squadChoosingPanel.SandboxSettings.GetSandboxMissionSettings();
			sandboxMissionSettings.Map = mapname;
			sandboxMissionSettings.Mission = GameMission;
			sandboxMissionSettings.NationTeam = ChoosedNation;
			return sandboxMissionSettings;
		}
		return null;
	}

	/// <summary>
	/// The PvP counterpart: null on missions, otherwise the PvP sub-panel's settings with the map
	/// and mode set.
	/// </summary>
	public PlayerData.PvPMissionSettings GetPvPMissionSettings()
	{
		if (!IsMission)
		{
			PlayerData.PvPMissionSettings pvPMissionSettings = squadChoosingPanel.PvPSettings.GetPvPMissionSettings();
			pvPMissionSettings.Map = mapname;
			pvPMissionSettings.Mode = GameMode;
			return pvPMissionSettings;
		}
		return null;
	}

	/// <summary>
	/// Suitability is checked again at press time. On failure, RefreshEnterBattle hides the buttons
	/// and the error text is shown instead of launching.
	/// </summary>
	public void OnStartPressed()
	{
		if (CheckSquadSuitability())
		{
			if (callbackPack != null)
			{
				callbackPack.onLaunch(this);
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
				callbackPack.onCreatePregame(this);
				return;
			}
			OnCreatePregame(this);
		}
		else
		{
			RefreshEnterBattle();
		}
	}

	/// <summary>
	/// Reduce turns the secure details off, so this reads false while the entry is collapsed.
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

	public static void ClearPreferences()
	{
		LastExpandedMap = string.Empty;
	}

	public void ResetMap()
	{
		SetMap(mapname, callbackPack);
	}

	/// <summary>
	/// The mission argument is only taken while GameMission is still empty. A later call, such as
	/// ResetMap, keeps the existing mission, and a different mission cannot replace it.
	/// </summary>
	public void SetMap(string mname, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null, string mission = "")
	{
		if (squadChoosingPanel == null)
		{
			squadChoosingPanel = SquadChoosingPanelPrefab.Spawn(SquadChoosingPanelRoot).GetComponent<SquadChoosingPanel>();
			// The fresh squad panel starts hidden with its pregame details off; Expand or Reduce
			// decide what shows.
			squadChoosingPanel.gameObject.SetActive(false);
			squadChoosingPanel.PregameDetails.gameObject.SetActiveWithTest(false);
		}
		if (gameModeChoicePanel == null)
		{
			gameModeChoicePanel = GameModeChoicePanelPrefab.Spawn(SquadChoosingPanelRoot).GetComponent<GameModeChoicePanel>();
		}
		// Overwritten on every call, so passing null routes later actions back to the static
		// events and PlayMenuGUI.
		callbackPack = callbacks;
		mapname = mname;
		MapImage.sprite = GameData.GetMapPicture(mapname);
		MapNameText.text = Localization.Get("Lobby.Map." + mapname);
		MapGenerations = GameData.GetMapGenerations(mapname);
		MapGameModes = GameData.GetMapGameModes(mapname);
		if (!IsMission && mission != string.Empty)
		{
			GameMission = mission;
		}
		if (!IsMission)
		{
			// The map's configured PvP mode is used, with "mode_1" when none is configured.
			GameData.PVPMode mapPvPMode = GameData.GetMapPvPMode(mapname);
			if (mapPvPMode != null)
			{
				ChoosedGameMode = mapPvPMode.modeName;
			}
			else
			{
				ChoosedGameMode = "mode_1";
			}
			MaxPlayersPanel.SetActiveWithTest(true);
			int mapMaxPlayers = GameData.GetMapMaxPlayers(mapname);
			// Players per side is half the map maximum, using integer division. For example, 8
			// shows "4 Versus 4", and 7 shows "3 Versus 3".
			int num = mapMaxPlayers / 2;
			MaxPlayersText.text = num + " " + Localization.Get("Lobby.Squad.MapList.Versus") + " " + num;
		}
		else
		{
			MaxPlayersPanel.SetActiveWithTest(false);
		}
		GenerationsSpawner.SetGenerationIcons(MapGenerations, true);
		// Restores the expanded state from the shared static, so rebuilding the list keeps the
		// same map open.
		if (LastExpandedMap == mapname)
		{
			Expand();
		}
		else
		{
			Reduce();
		}
	}

	public void ForceReduce()
	{
		// Clearing the static means later SetMap calls keep this map collapsed, and the game mode
		// is cleared too.
		LastExpandedMap = string.Empty;
		ChoosedGameMode = string.Empty;
		Reduce();
	}

	/// <summary>
	/// Returns a value clamped to 0..1 that is 1 when this entry sits at the top of its parent and
	/// falls toward 0 further down. num is the parent's height minus the grandparent's height. For
	/// example, with a parent height of 1000, a grandparent height of 400 and an anchored y of
	/// -300: num is 600, num2 is 300, and 1 - 0.5 gives 0.5.
	/// </summary>
	public float GetVerticalPositionValue()
	{
		RectTransform component = base.transform.parent.parent.GetComponent<RectTransform>();
		RectTransform component2 = base.transform.parent.GetComponent<RectTransform>();
		RectTransform component3 = base.transform.GetComponent<RectTransform>();
		float num = component2.rect.height - component.rect.height;
		float num2 = 0f - component3.anchoredPosition.y;
		float num3 = Mathf.Clamp01(1f - num2 / num);
		return num3;
	}

	/// <summary>
	/// Only records the map and notifies other code; it does not resize the entry. Expand runs
	/// later from SetMap or SelectGameMode.
	/// </summary>
	private void ExpandRequested()
	{
		LastExpandedMap = mapname;
		if (callbackPack != null)
		{
			callbackPack.onExpand(squadChoosingPanel.HelicopterDetailsRoot, mapname);
		}
		else
		{
			PlayMenuGUI.CreateroomExpanded(squadChoosingPanel.HelicopterDetailsRoot, mapname);
		}
	}

	/// <summary>
	/// Unlike expanding, this collapses the entry immediately. It leaves LastExpandedMap unchanged.
	/// </summary>
	private void ReduceRequested()
	{
		if (callbackPack != null)
		{
			callbackPack.onReduce();
		}
		else
		{
			PlayMenuGUI.CreateroomReduced();
		}
		ChoosedGameMode = string.Empty;
		Reduce();
	}

	private void Expand()
	{
		LayoutElement.preferredHeight = SizeExpanded;
		if (!IsMission && ChoosedGameMode == string.Empty)
		{
			squadChoosingPanel.gameObject.SetActive(false);
			gameModeChoicePanel.gameObject.SetActive(true);
		}
		else
		{
			gameModeChoicePanel.gameObject.SetActive(false);
			ExpandSquadChoosingPanel();
		}
		SelectButton.enabled = true;
		SelectButton.transform.Find("Reduced").gameObject.SetActive(false);
		SelectButton.transform.Find("Expanded").gameObject.SetActive(true);
		// Listeners are removed before each add so that repeated Expand and Reduce calls never
		// stack handlers on the same button.
		SelectButton.onClick.RemoveAllListeners();
		SelectButton.onClick.AddListener(delegate
		{
			ReduceRequested();
		});
	}

	/// <summary>
	/// Shows the sandbox or the PvP settings depending on IsMission, re-rolls the nation, and
	/// rewires every sub-panel button, removing old listeners first.
	/// </summary>
	private void ExpandSquadChoosingPanel()
	{
		squadChoosingPanel.gameObject.SetActive(true);
		squadChoosingPanel.SandboxSettings.gameObject.SetActiveWithTest(IsMission);
		if (squadChoosingPanel.SandboxSettings.gameObject.activeSelf)
		{
			squadChoosingPanel.SandboxSettings.SetSquadlistRefresh(OnSettingsPlayerValueChanged);
		}
		squadChoosingPanel.PvPSettings.gameObject.SetActiveWithTest(!IsMission);
		if (squadChoosingPanel.PvPSettings.gameObject.activeSelf)
		{
			squadChoosingPanel.PvPSettings.SetupPossibleSizes(mapname, true);
		}
		// Random.Range with integers excludes the maximum, so this yields 1 or 2.
		ChoosedNation = UnityEngine.Random.Range(1, 3);
		squadChoosingPanel.SmallSquadList.OnSquadClicked = delegate(SquadData SelectedSquad)
		{
			SelectSquad(SelectedSquad);
		};
		RefreshSquadList();
		squadChoosingPanel.Nation1Button.onClick.RemoveAllListeners();
		squadChoosingPanel.Nation1Button.onClick.AddListener(delegate
		{
			SelectNation(1);
		});
		squadChoosingPanel.Nation2Button.onClick.RemoveAllListeners();
		squadChoosingPanel.Nation2Button.onClick.AddListener(delegate
		{
			SelectNation(2);
		});
		RefreshNationButtons();
		RefreshEnterBattle();
		squadChoosingPanel.CreateNewSquad.onClick.RemoveAllListeners();
		squadChoosingPanel.CreateNewSquad.onClick.AddListener(delegate
		{
			if (callbackPack != null)
			{
				// A new squad uses the map's first generation, so this needs MapGenerations to be
				// non-empty.
				callbackPack.onNewSquad(MapGenerations[0], ChoosedNation);
			}
			else
			{
				PlayMenuGUI.ActiveInstance.CreateNewSquadRequested(MapGenerations[0], ChoosedNation);
			}
		});
		squadChoosingPanel.SecurePanelRoot.SetActive(true);
		SetSecureDetails(false);
		squadChoosingPanel.SecurePanelToggle.onClick.RemoveAllListeners();
		squadChoosingPanel.SecurePanelToggle.onClick.AddListener(delegate
		{
			ToggleSecureDetails();
		});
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
	/// Both password fields are emptied on every call, so toggling the panel off and on again
	/// discards typed passwords. The no-points notice is only driven on PvP entries.
	/// </summary>
	private void SetSecureDetails(bool enabled)
	{
		squadChoosingPanel.SecurePanelDetails.SetActiveWithTest(enabled);
		squadChoosingPanel.SecurePanelToggle.transform.Find("EnableText").gameObject.SetActiveWithTest(!enabled);
		squadChoosingPanel.SecurePanelToggle.transform.Find("DisableText").gameObject.SetActiveWithTest(enabled);
		squadChoosingPanel.SecurePanelPassword1.text = string.Empty;
		squadChoosingPanel.SecurePanelPassword2.text = string.Empty;
		if (!IsMission)
		{
			squadChoosingPanel.PVPPasswordNoPoints.SetActiveWithTest(enabled);
		}
	}

	/// <summary>
	/// Collapses the entry: it hides both sub-panels and the secure details, then rewires the
	/// button to request expansion.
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
		SelectButton.onClick.AddListener(delegate
		{
			ExpandRequested();
		});
	}

	private void SelectGameMode(string gameModeName)
	{
		ChoosedGameMode = gameModeName;
		Expand();
	}

	private void SelectNation(int nationTeam)
	{
		ChoosedNation = nationTeam;
		RefreshNationButtons();
		RefreshSquadList();
		RefreshEnterBattle();
	}

	/// <summary>
	/// Sets the global current squad that CheckSquadSuitability later reads.
	/// </summary>
	private void SelectSquad(SquadData squad)
	{
		PlayerData.SetCurrentSquad(squad);
		RefreshSquadList();
		RefreshEnterBattle();
	}

	private void RefreshNationButtons()
	{
		squadChoosingPanel.Nation1Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == 1);
		squadChoosingPanel.Nation2Button.transform.Find("Active").gameObject.SetActive(ChoosedNation == 2);
	}

	private void OnSettingsPlayerValueChanged()
	{
		if (IsMission && squadChoosingPanel.SandboxSettings.gameObject.activeSelf)
		{
			squadChoosingPanel.SingleNoPoints.SetActiveWithTest(squadChoosingPanel.SandboxSettings.IsOfflinePlay());
			RefreshSquadList();
			RefreshEnterBattle();
		}
	}

	private void RefreshSquadList()
	{
		// Temporary squads are listed only when sandbox settings are active and set to offline
		// play.
		bool isTemporarySquad = squadChoosingPanel.SandboxSettings.gameObject.activeSelf && squadChoosingPanel.SandboxSettings.IsOfflinePlay();
		squadChoosingPanel.SmallSquadList.UpdateSquadList(ChoosedNation, MapGenerations, true, callbackPack, isTemporarySquad);
	}

	/// <summary>
	/// Enter Battle is shown and wired only when the squad suits the map. Create Pregame also needs
	/// a suitable squad, and on missions it is further hidden for offline or single play.
	/// </summary>
	private void RefreshEnterBattle()
	{
		bool flag = CheckSquadSuitability();
		squadChoosingPanel.EnterBattle.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.StartBattle").ToUpper();
		squadChoosingPanel.EnterBattle.onClick.RemoveAllListeners();
		if (flag)
		{
			squadChoosingPanel.EnterBattle.onClick.AddListener(delegate
			{
				OnStartPressed();
			});
		}
		squadChoosingPanel.EnterBattle.gameObject.SetActiveWithTest(flag);
		squadChoosingPanel.CreatePregame.GetComponentInChildren<Text>().text = Localization.Get("Lobby.Squad.SquadChoosing.CreatePregame").ToUpper();
		squadChoosingPanel.CreatePregame.onClick.RemoveAllListeners();
		if (flag)
		{
			if (IsMission)
			{
				squadChoosingPanel.CreatePregame.gameObject.SetActiveWithTest(!squadChoosingPanel.SandboxSettings.IsOfflineOrSinglePlay());
			}
			else
			{
				squadChoosingPanel.CreatePregame.gameObject.SetActiveWithTest(flag);
			}
			squadChoosingPanel.CreatePregame.onClick.AddListener(delegate
			{
				OnCreatePregamePressed();
			});
		}
		else
		{
			squadChoosingPanel.CreatePregame.gameObject.SetActiveWithTest(flag);
		}
	}

	/// <summary>
	/// Fails if the current squad's team differs from the chosen nation, its generation is not one
	/// of the map's, its points or research checks fail, or it is temporary on a mission that is
	/// not offline. It also sets or clears ErrorText as a side effect.
	/// </summary>
	private bool CheckSquadSuitability()
	{
		List<int> mapGenerations = MapGenerations;
		if (PlayerData.CurrentSquad.NationTeam != ChoosedNation || !mapGenerations.Contains(PlayerData.CurrentSquad.Generation) || !PlayerData.CurrentSquad.CheckIfPointValid() || !PlayerData.CurrentSquad.CheckIfResearched() || (PlayerData.CurrentSquad.TemporarySquad && IsMission && !squadChoosingPanel.SandboxSettings.IsOfflinePlay()))
		{
			squadChoosingPanel.ErrorText.text = Localization.Get("Lobby.Squad.MapList.CantJoin.ChooseProperSquadron");
			return false;
		}
		squadChoosingPanel.ErrorText.text = string.Empty;
		return true;
	}

	public delegate void ExpandResponse(GameObject panelRoot, string mapname);

	public delegate void LaunchRequested(CreateBattleroomPanel panel);

	public delegate void NewSquadRequest(int gen, int nation);

	public delegate void ReduceResponse();
}
