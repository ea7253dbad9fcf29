/*
 * Drives the squadron-selection menu. It spawns one list entry per squad in PlayerData.SquadList
 * plus a trailing new-squad entry, and filters those entries by the nation and generation toggles
 * of a filter panel that is created on first use. It shows the current squad's helicopters, price
 * bar and camera view. Selecting, editing or deleting a squad first makes it
 * PlayerData.CurrentSquad, then refreshes the dependent panels or hands off to the hangar menu.
 * Update tracks which helicopter the camera faces so it can offer a training flight in it.
 * OnEnable rebuilds everything each time the menu opens, and OnDisable detaches the filter
 * handlers it added.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class SquadronsMenuGUI : ContentMenuBase
{
	public MainMenuGUI mainMenu;

		public AerodromeCameraSwitcher cameraSwitcher;

	public Button goBattle;
	public Text squadronName;
	public GameObject[] squadGeneration;
	public GameObject[] squadNationIcon;
	public Text squadronCost;
	/// <summary>
	/// Must contain children named "1", "2", "3", "Soldiers" and "Free", each with a LayoutElement
	/// and a "Text" child; RefreshSquadronInfo looks them up by those names.
	/// </summary>
	public RectTransform fullSplit; // for price splitting
	public Button scrollLeft;
	public Button scrollRight;
	public ScrollRect squadronListScroll;
	public Transform placeForList;
	public GameObject prefabSquadron;
	public GameObject prefabNewSquadron;
	public Transform placeForHelicopters;
	public GameObject prefabHelicopterInSquadron;
	public Transform placeForHelicopterDetail;
	public GameObject prefabHelicopterDetail;

	public Button buttonEditHelicopters;
	public Button buttonDeleteSquadron;

	public Button goTrainingFlight;
	public Text goTrainingFlightText;
	/// <summary>
	/// -1 means no helicopter is targeted. Update stores the index the camera faces only while that
	/// index lies inside the current squad.
	/// </summary>
	int lastHelicopterIndexForTrainingFlight = -1;

	public GameObject deletePanel;

	public Button deleteAgree;
	public Button deleteCancel;

	public GameObject offlineModeNote;

	public RectTransform FilterPanelBase;
	public GameObject FilterPanelPrefab;
	FilterPanelController _FilterPanel = null;

	/// <summary>
	/// Instantiated under FilterPanelBase on first read with every nation and generation switched
	/// on; later reads return the same instance.
	/// </summary>
	FilterPanelController FilterPanel
	{
		get
		{
			if (_FilterPanel == null)
			{
				_FilterPanel = (Instantiate(FilterPanelPrefab, FilterPanelBase, false) as GameObject).GetComponent<FilterPanelController>();

				_FilterPanel.SetAllNations();
				_FilterPanel.SetAllGenerations();
			}

			return _FilterPanel;
		}
	}

	/// <summary>
	/// LaunchWithoutCurtain clears it for the next opening, OnEnable passes it to the camera
	/// switch, and OnDisable sets it back to true, so only one opening skips the curtain.
	/// </summary>
	bool showCurtain = true;

	public SoldiersInSquadronGUI soldiersMenu;
	SquadData.HelicopterData previouslySelectedHeli;
	HelicopterDetailsScript heliDetails;

	/// <summary>
	/// Kept in step with the spawned list entries and helicopter rows so that filtering,
	/// highlighting and selection icons can reach them without searching the hierarchy.
	/// </summary>
	List<SquadronGUI> squadronGuiList = new List<SquadronGUI>();
	List<SquadronHelicopterGUI> helicoptersGuiList = new List<SquadronHelicopterGUI>();

	/// <summary>
	/// Listeners are removed before adding so each button carries exactly one handler.
	/// </summary>
	void Start()
	{
		scrollLeft.onClick.RemoveAllListeners();
		scrollLeft.onClick.AddListener(() => ScrollList(-1f));
		scrollRight.onClick.RemoveAllListeners();
		scrollRight.onClick.AddListener(() => ScrollList(1f));
		goBattle.onClick.RemoveAllListeners();
		goBattle.onClick.AddListener(() => GoBattleRequested());
	}

	void OnEnable()
	{
		// The list must exist before selection refreshes each entry's active state and before the
		// filters hide entries.
		RebuildSquadronList();
		WhenSquadSelected(PlayerData.CurrentSquad);
		PrepareFilters();

		goTrainingFlight.gameObject.SetActive(false);
		goTrainingFlight.onClick.RemoveAllListeners();
		goTrainingFlight.onClick.AddListener(() => TrainingFlightRequested());

		StartCoroutine(CenterSquadronScrollToCurrentSquadron(0.1f));
		cameraSwitcher.SwitchToSquadron(showCurtain);

		// Subscribed on every enable and removed in OnDisable, so handlers do not pile up across
		// openings.
		FilterPanel.OnNationClicked += NationClicked;
		FilterPanel.OnGenerationClicked += GenerationClicked;

		if (offlineModeNote != null)
			offlineModeNote.SetActiveWithTest(PhotonLauncher.Ref.IsOfflinePlay);
	}

	void OnDisable()
	{
		showCurtain = true;

		FilterPanel.OnNationClicked -= NationClicked;
		FilterPanel.OnGenerationClicked -= GenerationClicked;
	}

	void Update()
	{
		int lookingAt = cameraSwitcher.HelicopterIndexWeLookingAt();
		// Example: with three helicopters, index 2 passes (3 >= 3) but index 3 fails, which hides
		// the button and resets the stored index.
		if (lookingAt >= 0 && PlayerData.CurrentSquad.Helicopters.Count >= lookingAt + 1)
		{
			lastHelicopterIndexForTrainingFlight = lookingAt;

			GameObjectExtensions.SetActiveWithTest(goTrainingFlight.gameObject, true);
			// Rebuilt every frame from the localized title plus the helicopter's name on a second
			// line.
			goTrainingFlightText.text = Localization.Get("Lobby.Squadrons.TrainingFlight") + "\r\n" + GameData.GetHelicopterName(PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight]);
		}
		else
		{
			GameObjectExtensions.SetActiveWithTest(goTrainingFlight.gameObject, false);
			lastHelicopterIndexForTrainingFlight = -1;
		}
	}

	void TrainingFlightRequested()
	{
		// Rechecks the button state and the index bounds at click time instead of relying on
		// Update's last result.
		if (goTrainingFlight.gameObject.activeSelf && lastHelicopterIndexForTrainingFlight != -1 && PlayerData.CurrentSquad.Helicopters.Count >= lastHelicopterIndexForTrainingFlight + 1)
		{
			mainMenu.LaunchTrainingFlightFromSquadrons(
				PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].Model,
				PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].Armament,
				PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].DoorGunnerVariant,
				PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].Flares,
				PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].CamoNum);
		}
	}

	public void LaunchWithoutCurtain()
	{
		showCurtain = false;
	}

	/// <summary>
	/// Offline play and a player whose rank, queried with -1, is Pilot both go to the single-player
	/// menu; everyone else goes to the play menu.
	/// </summary>
	void GoBattleRequested()
	{
		if (PhotonLauncher.Ref.IsOfflinePlay)
		{
			mainMenu.OpenMenu(mainMenu.singlePlayerMenuScript);
		}
		else if (Singleton<PlayersProfilesManager>.Instance != null && Singleton<PlayersProfilesManager>.Instance.GetPlayerRank(-1) == PlayersProfilesManager.PlayerRank.Pilot)
		{
			mainMenu.OpenMenu(mainMenu.singlePlayerMenuScript);
		}
		else
		{
			mainMenu.OpenMenu(mainMenu.playMenuScript);
		}
	}

	void ScrollList(float dir)
	{
		// Each click moves a tenth of the normalized range in the given direction, clamped to
		// 0..1; at 0.95 a right click gives 1.
		squadronListScroll.horizontalNormalizedPosition = Mathf.Clamp01(squadronListScroll.horizontalNormalizedPosition + dir * 0.1f);
	}

	/// <summary>
	/// With zero delay it waits one frame, otherwise the given seconds, then jumps to the entry
	/// holding the current squad; nothing moves if no entry matches.
	/// </summary>
	IEnumerator CenterSquadronScrollToCurrentSquadron(float inTime = 0f)
	{
		if (inTime == 0f)
		{
			yield return null;
		}
		else
		{
			yield return new WaitForSeconds(inTime);
		}
		var curSquadUI = squadronGuiList.Find(s => (s.GetSquad() == PlayerData.CurrentSquad));
		if (curSquadUI != null)
		{
			squadronListScroll.horizontalNormalizedPosition = curSquadUI.GetPositionValueInParent();
		}
	}

	IEnumerator ReportCenterSquadronScroll(float period)
	{
		while (gameObject.activeSelf)
		{
			yield return new WaitForSeconds(period);
		}
	}

	void RebuildSquadronList()
	{
		// Clearing the container also removes the old new-squad entry, so repeated rebuilds do not
		// stack duplicates.
		ClearChildren(placeForList);
		squadronGuiList.Clear();

		foreach (var squad in PlayerData.SquadList)
		{
			squadronGuiList.Add(AddSquadron(squad));
		}

		// Spawned after the loop so it sits after every squad entry.
		var newSquad = prefabNewSquadron.Spawn(placeForList);
		newSquad.transform.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();
		newSquad.transform.Find("Button").GetComponent<Button>().onClick.AddListener(() => WhenNewSquadronRequested());
	}

	SquadronGUI AddSquadron(SquadData squad)
	{
		var sgui = prefabSquadron.Spawn(placeForList).GetComponent<SquadronGUI>();
		sgui.SetupSquadronVisuals(squad, WhenSquadSelected, WhenSquadEditPressed);
		return sgui;
	}

	void PrepareFilters()
	{
		FilterPanel.SetAllNations();
		FilterPanel.SetAllGenerations();
		FilterSquadList();
	}

	void NationClicked(int nation, bool wasActive)
	{
		Debug.Log("OnNationClicked " + nation);
		// wasActive is the toggle's state before the click, so it is inverted to flip the toggle
		// before visibility is recomputed.
		FilterPanel.SetNation(nation, !wasActive);
		FilterSquadList();
	}

	void GenerationClicked(int generation, bool wasActive)
	{
		Debug.Log("OnGenerationClicked " + generation);
		FilterPanel.SetGeneration(generation, !wasActive);
		FilterSquadList();
	}

	void FilterSquadList()
	{
		var allowedNations = FilterPanel.GetActiveNations();
		var allowedGenerations = FilterPanel.GetActiveGenerations();
		// An entry stays visible only when both its nation and its generation are active; hidden
		// entries remain in squadronGuiList.
		squadronGuiList.ForEach(s =>
		{
			SquadData sd = s.GetSquad();
			bool nationFits = allowedNations.Contains(sd.Nation);
			bool generationFits = allowedGenerations.Contains(sd.Generation);
			s.gameObject.SetActive(nationFits && generationFits);
		});
	}

	public void WhenSquadSelected(SquadData squad)
	{
		// Switches the current squad only when it differs. Every later step reads
		// PlayerData.CurrentSquad rather than the argument: it closes a pending delete prompt,
		// updates each entry's highlight and refreshes the helicopter row, soldier info, price bar
		// and hangar view.
		if (PlayerData.CurrentSquad != squad)
		{
			PlayerData.SetCurrentSquad(squad);
		}

		HideDeletePanel();

		squadronGuiList.ForEach(s =>
		{
			s.RefreshActiveStatus();
		});

		RebuildHelicoptersInSquad(PlayerData.CurrentSquad);
		soldiersMenu.UpdateSquadInfo(PlayerData.CurrentSquad);
		ClearHelicopterDetails();

		RefreshSquadronInfo(PlayerData.CurrentSquad);

		HangarHUD.Ref.LoadSquadron(PlayerData.CurrentSquad);
	}

	public void WhenSquadEditPressed(SquadData squad)
	{
		if (PlayerData.CurrentSquad != squad)
		{
			PlayerData.SetCurrentSquad(squad);
		}
		// Opens the hangar editor on the current squad with this menu as the return target.
		mainMenu.hangarMenuScript.PrepareForEdit(PlayerData.CurrentSquad, 0, 0, mainMenu.squadronsMenuScript);
		mainMenu.OpenMenu(mainMenu.hangarMenuScript);
	}

	public void WhenSquadDeletePressed(SquadData squad)
	{
		if (PlayerData.CurrentSquad != squad)
		{
			PlayerData.SetCurrentSquad(squad);
		}
		ShowDeletePanel();
	}

	public void ShowDeletePanel()
	{
		deletePanel.SetActive(true);
		deleteAgree.onClick.RemoveAllListeners();
		deleteAgree.onClick.AddListener(() => CurrentSquadDeleteConfirmed());
		deleteCancel.onClick.RemoveAllListeners();
		deleteCancel.onClick.AddListener(() => HideDeletePanel());
	}

	public void CurrentSquadDeleteConfirmed()
	{
		// After deletion the list is rebuilt, and whichever squad PlayerData now reports as
		// current is selected and scrolled to.
		PlayerData.DeleteSquad(PlayerData.CurrentSquad);

		RebuildSquadronList();
		WhenSquadSelected(PlayerData.CurrentSquad);
		StartCoroutine(CenterSquadronScrollToCurrentSquadron(0.1f));
	}

	public void HideDeletePanel()
	{
		deletePanel.SetActive(false);
	}

	public void WhenNewSquadronRequested()
	{
		mainMenu.hangarMenuScript.PrepareForNewSquad(0, 0, mainMenu.squadronsMenuScript);
		mainMenu.OpenMenu(mainMenu.hangarMenuScript);
	}

	void RefreshSquadronInfo(SquadData squad)
	{
		this.squadronName.text = squad.Name.ToUpper();

		// Shows spent points against the generation's cap, for example "820 / 1000".
		this.squadronCost.text = "" + squad.GetPriceWithSoldiers() + " / " + SquadConstructor.MaxPointsForGen(squad.Generation);

		buttonEditHelicopters.onClick.RemoveAllListeners();
		buttonEditHelicopters.onClick.AddListener(() => WhenSquadEditPressed(squad));

		buttonDeleteSquadron.onClick.RemoveAllListeners();
		buttonDeleteSquadron.onClick.AddListener(() => WhenSquadDeletePressed(squad));

		// Generation is 1-based, so generation 2 shows only squadGeneration[1]. The nation loop
		// below is 0-based, so nation 0 shows squadNationIcon[0].
		for (int i = 0, cnt = squadGeneration.Length; i < cnt; i++)
		{
			if (squad.Generation == i + 1)
				squadGeneration[i].SetActive(true);
			else
				squadGeneration[i].SetActive(false);
		}

		for (int i = 0, cnt = squadNationIcon.Length; i < cnt; i++)
		{
			squadNationIcon[i].SetActive(squad.Nation == i);
		}

		int maxprice = SquadConstructor.MaxPointsForGen(squad.Generation);
		int pricecount = 0;

		// Three fixed slots; a slot beyond the squad's helicopter count collapses to zero width
		// and reads "none".
		for (int i = 1, cnt = 3; i <= cnt; i++)
		{
			if (squad.Helicopters.Count >= i)
			{
				fullSplit.Find("" + i).GetComponent<LayoutElement>().preferredWidth = GetPriceCut(fullSplit.rect.width, squad.Helicopters[i - 1].GetPriceWithSoldiers(squad.Generation), maxprice);
				fullSplit.Find("" + i).Find("Text").GetComponent<Text>().text = Localization.Get("Helicopter.Name." + squad.Helicopters[i - 1].Model);
				// Accumulates the helicopter prices so the free segment can take what remains of
				// the cap.
				pricecount += squad.Helicopters[i - 1].GetPriceWithSoldiers(squad.Generation);
			}
			else
			{
				fullSplit.Find("" + i).GetComponent<LayoutElement>().preferredWidth = 0f;
				fullSplit.Find("" + i).Find("Text").GetComponent<Text>().text = "none";
			}
		}

		int soldierprice = 0;

		fullSplit.Find("Soldiers").GetComponent<LayoutElement>().preferredWidth = GetPriceCut(fullSplit.rect.width, soldierprice, maxprice);
		fullSplit.Find("Soldiers").Find("Text").GetComponent<Text>().text = "Soldiers";

		// The free segment fills the rest of the cap, so with full usage it collapses to zero
		// width.
		int freeprice = (maxprice - pricecount - soldierprice);

		fullSplit.Find("Free").GetComponent<LayoutElement>().preferredWidth = GetPriceCut(fullSplit.rect.width, freeprice, maxprice);
		fullSplit.Find("Free").Find("Text").GetComponent<Text>().text = "Free";
	}

	/// <summary>
	/// Scales the bar width by price over cap; width 300, price 250 and cap 1000 give 75.
	/// </summary>
	float GetPriceCut(float full, int price, int fullprice)
	{
		return full * price / fullprice;
	}

	void RebuildHelicoptersInSquad(SquadData squad)
	{
		ClearChildren(placeForHelicopters);
		helicoptersGuiList.Clear();

		foreach (var heli in squad.Helicopters)
		{
			helicoptersGuiList.Add(AddHelicopter(squad, heli));
		}
	}

	SquadronHelicopterGUI AddHelicopter(SquadData squad, SquadData.HelicopterData heli)
	{
		var sgui = prefabHelicopterInSquadron.Spawn(placeForHelicopters).GetComponent<SquadronHelicopterGUI>();
		sgui.SetupHelicopterVisuals(squad, heli, WhenHelicopterSelected, WhenMouseOverHelicopter, WhenMouseOutHelicopter);
		return sgui;
	}

	public void WhenHelicopterSelected(SquadData.HelicopterData heli)
	{
		// Every row is told which helicopter was chosen. A first click on a helicopter moves the
		// squadron camera to its index in the current squad, and a repeat click on the same one
		// only logs.
		helicoptersGuiList.ForEach(h =>
		{
			h.EnableSelectedIcon(heli);
		});

		Debug.Log("got helicopter selected model " + heli.Model);
		if (previouslySelectedHeli == null || previouslySelectedHeli != heli)
		{
			previouslySelectedHeli = heli;
			AerodromeCameraSwitcher.Instance.SetSquadronCameraToPosition(PlayerData.CurrentSquad.Helicopters.IndexOf(heli));
			Debug.Log("freshly selected " + heli.Model);
		}
		else if (previouslySelectedHeli == heli)
		{
			Debug.Log("go edit " + heli.Model);
		}
		else
		{
			Debug.LogError("SquadronsMenuGUI.WhenHelicopterSelected: this should not happen!");
		}
	}

	public void WhenMouseOverHelicopter(SquadData.HelicopterData heli)
	{
		RefreshHelicopterDetails(heli);
	}

	public void WhenMouseOutHelicopter(SquadData.HelicopterData heli)
	{
		ClearHelicopterDetails();
	}

	void RefreshHelicopterDetails(SquadData.HelicopterData heli)
	{
		// Spawned once and reused across hovers until ClearHelicopterDetails drops it.
		if (heliDetails == null)
		{
			heliDetails = prefabHelicopterDetail.Spawn(placeForHelicopterDetail).GetComponent<HelicopterDetailsScript>();
		}

		heliDetails.SetHelicopter(heli);
	}

	void ClearHelicopterDetails()
	{
		// The reference is dropped together with the children, so the next hover spawns a fresh
		// panel.
		heliDetails = null;
		ClearChildren(placeForHelicopterDetail);
	}

	public void WhenNewHelicopterPressed()
	{
		Debug.Log("go add new heli");
	}
}
