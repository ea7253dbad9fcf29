/*
 * Drives the lobby screen that lists the player's squads and shows the selected one. On enable it
 * rebuilds one SquadronGUI entry per squad in PlayerData.SquadList plus a trailing new-squad
 * button, filters them through a lazily created FilterPanelController, selects
 * PlayerData.CurrentSquad and scrolls to it. Selecting, editing or deleting a squad first makes it
 * PlayerData.CurrentSquad, and the steps that follow read that shared value rather than the
 * argument. Selection rebuilds the helicopter row, the soldiers panel, the name, the cost and the
 * budget bar, and reloads HangarHUD. Hovering a helicopter spawns a detail panel, and leaving it
 * or changing squad clears that panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.GUI.Squad;
using CombatHelicopters.GUI.Lobby.Squadron;
using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.Photon;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Common;
using JEM.Unity.Common;
using CombatHelicopters.HUD;

namespace CombatHelicopters.GUI.Lobby {

    public class SquadronsMenuGUI : ContentMenuBase {

        public MainMenuGUI mainMenu;

        public Button goBattle;

        public Text squadronName;
        public GameObject[] squadGeneration;
        public GameObject[] squadNationIcon;
        public Text squadronCost;
        public RectTransform fullSplit;
        public Button scrollLeft;
        public Button scrollRight;
        public ScrollRect squadronListScroll;

        public Transform placeForList;
        public GameObject prefabSquadron;
        public GameObject prefabNewSquadron;
        /// <summary>
        /// Holds entries for the squads only, in PlayerData.SquadList order. The new-squad button
        /// is spawned into the same parent but kept out of this list, so filtering and centering
        /// never touch it.
        /// </summary>
        private List<SquadronGUI> squadronGuiList = new List<SquadronGUI>();

        public Transform placeForHelicopters;
        public GameObject prefabHelicopterInSquadron;
        public Transform placeForHelicopterDetail;
        public GameObject prefabHelicopterDetail;
        /// <summary>
        /// Rebuilt on each squad selection. WhenHelicopterSelected walks it to update each entry's
        /// selected marker.
        /// </summary>
        private List<SquadronHelicopterGUI> helicoptersGuiList = new List<SquadronHelicopterGUI>();

        public Button buttonEditHelicopters;
        public Button buttonDeleteSquadron;
        public Button goTrainingFlight;
        public Text goTrainingFlightText;
        /// <summary>
        /// Index into PlayerData.CurrentSquad.Helicopters read by TrainingFlightRequested. -1 means
        /// none, and Update sets it back to -1 every frame.
        /// </summary>
        int lastHelicopterIndexForTrainingFlight = -1;

        public GameObject deletePanel;
        public Button deleteAgree;
        public Button deleteCancel;

        public GameObject offlineModeNote;

        public RectTransform FilterPanelBase;
        public GameObject FilterPanelPrefab;
        /// <summary>
        /// Backing field for FilterPanel; it stays null until the property is first read.
        /// </summary>
        private FilterPanelController _FilterPanel = null;

        public SoldiersInSquadronGUI soldiersMenu;

        /// <summary>
        /// Passed to the aerodrome camera on enable. LaunchWithoutCurtain clears it for the next
        /// enable only, because OnDisable sets it back to true.
        /// </summary>
        bool showCurtain = true;

        /// <summary>
        /// Creates the filter panel under FilterPanelBase on first access, with every nation and
        /// generation switched on, and returns that same instance afterwards.
        /// </summary>
        FilterPanelController FilterPanel {
            get {
                if (_FilterPanel == null) {
                    _FilterPanel = Instantiate(FilterPanelPrefab, FilterPanelBase, false).GetComponent<FilterPanelController>();
                    _FilterPanel.SetAllNations(true);
                    _FilterPanel.SetAllGenerations(true);
                }
                return _FilterPanel;
            }
        }

        /// <summary>
        /// Clearing runtime listeners before adding means each of these buttons holds exactly one
        /// handler added by this script.
        /// </summary>
        void Start () {
            scrollLeft.onClick.RemoveAllListeners();
            scrollLeft.onClick.AddListener(
                () => {
                    ScrollList(-1);
                }
            );

            scrollRight.onClick.RemoveAllListeners();
            scrollRight.onClick.AddListener(
                () => {
                    ScrollList(+1);
                }
            );

            goBattle.onClick.RemoveAllListeners();
            goBattle.onClick.AddListener(
                () => {
                    GoBattleRequested();
                }
            );
        }

        /// <summary>
        /// Order matters here. The list is rebuilt before WhenSquadSelected so RefreshActiveStatus
        /// reaches the new entries, and the filters are reset after that so all fresh entries are
        /// shown. The filter events are subscribed here and removed in OnDisable, so at most one
        /// subscription is live while the menu is active.
        /// </summary>
        void OnEnable () {
            RebuildSquadronList();
            WhenSquadSelected(PlayerData.CurrentSquad);
            PrepareFilters();
            goTrainingFlight.gameObject.SetActive(false);
            // This button is re-bound on every enable. Clearing it first keeps repeated enables
            // from stacking handlers.
            goTrainingFlight.onClick.RemoveAllListeners();
            goTrainingFlight.onClick.AddListener(
                () => {
                    TrainingFlightRequested();
                }
            );

            // The 0.1 s wait means entry positions are read after the rebuilt list has been laid
            // out.
            StartCoroutine(CenterSquadronScrollToCurrentSquadron(0.1f));
            // Uses the curtain flag as it stood before this enable; OnDisable restores it to true.
            EnhancedAerodromeCamera.GetInstance().SwitchToSquadron(showCurtain);

            FilterPanel.OnNationClicked += NationClicked;
            FilterPanel.OnGenerationClicked += GenerationClicked;
            // The note is optional. When it is assigned, it is shown only in offline play.
            if (offlineModeNote != null) {
                offlineModeNote.SetActive(PhotonLauncher.Instance.IsOfflinePlay);
            }
        }

        void OnDisable() {
            showCurtain = true;
            FilterPanel.OnNationClicked -= NationClicked;
            FilterPanel.OnGenerationClicked -= GenerationClicked;
        }

        /// <summary>
        /// On every frame the training flight button is hidden and the chosen index is cleared back
        /// to -1.
        /// </summary>
        void Update() {
            goTrainingFlight.gameObject.SetActive(false);
            lastHelicopterIndexForTrainingFlight = -1;
        }

        /// <summary>
        /// Launches only when the button is visible, an index is set and that index is in range.
        /// Because the check is Count &gt;= index + 1, index 2 needs at least three helicopters.
        /// The chosen helicopter's model, armament, door gunner variant, flares and camo are passed
        /// to the main menu.
        /// </summary>
        void TrainingFlightRequested() {
            if (goTrainingFlight.gameObject.activeSelf && lastHelicopterIndexForTrainingFlight != -1 && PlayerData.CurrentSquad.Helicopters.Count >= lastHelicopterIndexForTrainingFlight+1) {
                mainMenu.LaunchTrainingFlightFromSquadrons(
                    PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].Model,
                    PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].Armament,
                    PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].DoorGunnerVariant,
                    PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].Flares,
                    PlayerData.CurrentSquad.Helicopters[lastHelicopterIndexForTrainingFlight].CamoNum
                );
            }
        }

        /// <summary>
        /// Must be called before the menu is enabled to take effect, and it affects only that one
        /// enable.
        /// </summary>
        public void LaunchWithoutCurtain() {
            showCurtain = false;
        }

        /// <summary>
        /// Offline play always goes to the single player menu. Online, a profiles manager that
        /// reports rank 1 from GetPlayerRank(-1) also goes there, while a missing manager or any
        /// other rank opens the play menu.
        /// </summary>
        void GoBattleRequested() {
            if (PhotonLauncher.Instance.IsOfflinePlay) {
                mainMenu.OpenMenu(mainMenu.singlePlayerMenuScript);
            }
            else {
                var playerProfilesManager = PlayersProfilesManager.Instance;
                if (playerProfilesManager != null && playerProfilesManager.GetPlayerRank(-1) == 1) {
                    mainMenu.OpenMenu(mainMenu.singlePlayerMenuScript);
                }
                else {
                    mainMenu.OpenMenu(mainMenu.playMenuScript);
                }
            }
        }

        /// <summary>
        /// Moves the horizontal position by a tenth of the range per click and clamps it to 0..1.
        /// From 0.95, a right click gives 1.05, which is clamped to 1.
        /// </summary>
        void ScrollList (float dir) {
            squadronListScroll.horizontalNormalizedPosition = Mathf.Clamp01(squadronListScroll.horizontalNormalizedPosition + dir * 0.1f);
        }

        /// <summary>
        /// With inTime 0 it waits one frame, otherwise it waits inTime seconds. It then moves the
        /// scroll to the entry whose squad equals PlayerData.CurrentSquad; if no entry matches, the
        /// scroll stays where it is.
        /// </summary>
        IEnumerator CenterSquadronScrollToCurrentSquadron(float inTime = 0f) {
            if (inTime == 0f) {
                yield return null;
            } else {
                yield return new WaitForSeconds(inTime);
            }
            SquadronGUI squadronGui = squadronGuiList.Find(s => s.GetSquad() == PlayerData.CurrentSquad);
            if (squadronGui != null) {
                squadronListScroll.horizontalNormalizedPosition = squadronGui.GetPositionValueInParent();
            }
        }

        /// <summary>
        /// Yields in period-second steps for as long as the GameObject is active.
        /// </summary>
        IEnumerator ReportCenterSquadronScroll(float period) {
            while (gameObject.activeSelf) {
                yield return new WaitForSeconds(period);
            }
        }


        /// <summary>
        /// Clears the list parent and the entry list, spawns one entry per squad, then appends the
        /// new-squad button. That button is found through its child named "Button" and wired to
        /// WhenNewSquadronRequested. With no squads, only this button remains.
        /// </summary>
        void RebuildSquadronList() {
            ClearChildren(placeForList);
            squadronGuiList.Clear();
            foreach (SquadData squad in PlayerData.SquadList) {
                squadronGuiList.Add(AddSquadron(squad));
            }
            var nextSquadGo = ObjectPoolExtensions.Spawn(prefabNewSquadron, placeForList);
            var nextSquadButton = nextSquadGo.transform.Find("Button").GetComponent<Button>();
            nextSquadButton.onClick.RemoveAllListeners();
            nextSquadButton.onClick.AddListener(
                    () => {
                        WhenNewSquadronRequested();
                    }
                );
        }

        /// <summary>
        /// Each entry calls back into WhenSquadSelected and WhenSquadEditPressed.
        /// </summary>
        SquadronGUI AddSquadron (SquadData squad) {
            SquadronGUI result = ObjectPoolExtensions.Spawn(prefabSquadron, placeForList).GetComponent<SquadronGUI>();
            result.SetupSquadronVisuals(squad, WhenSquadSelected, WhenSquadEditPressed);
            return result;
        }

        /// <summary>
        /// Switches every nation and generation back on and reapplies the filter, so every entry is
        /// visible after each enable.
        /// </summary>
        private void PrepareFilters() {
            FilterPanel.SetAllNations(true);
            FilterPanel.SetAllGenerations(true);
            FilterSquadList();
        }

        /// <summary>
        /// wasActive is the state before the click, so the nation is flipped to its opposite and
        /// the list is filtered again.
        /// </summary>
        private void NationClicked(int nation, bool wasActive) {
            UnityEngine.Debug.Log("OnNationClicked " + nation);
            FilterPanel.SetNation(nation, !wasActive);
            FilterSquadList();
        }

        /// <summary>
        /// Same toggle as NationClicked, applied to a generation.
        /// </summary>
        private void GenerationClicked(int generation, bool wasActive) {
            UnityEngine.Debug.Log("OnGenerationClicked " + generation);
            FilterPanel.SetGeneration(generation, !wasActive);
            FilterSquadList();
        }

        /// <summary>
        /// An entry stays visible only if both its nation and its generation are in the active
        /// sets. With everything switched off, all entries are hidden.
        /// </summary>
        private void FilterSquadList() {
            var allowedNations = FilterPanel.GetActiveNations();
            var allowedGenerations = FilterPanel.GetActiveGenerations();
            squadronGuiList.ForEach(s => {
                var squadData = s.GetSquad();
                bool matchNation = allowedNations.Contains(squadData.Nation);
                bool matchGeneration = allowedGenerations.Contains(squadData.Generation);
                s.gameObject.SetActive(matchNation && matchGeneration);
            });
        }

        /// <summary>
        /// Stores the squad as current only if it differs, then refreshes everything from
        /// PlayerData.CurrentSquad. The delete panel closes, each entry updates its active state,
        /// helicopters and soldiers are rebuilt, hover details are removed, and the info panel and
        /// hangar HUD are reloaded.
        /// </summary>
        public void WhenSquadSelected (SquadData squad) {
            if (PlayerData.CurrentSquad != squad) {
                PlayerData.SetCurrentSquad(squad);
            }

            HideDeletePanel();
            squadronGuiList.ForEach(s => {
                s.RefreshActiveStatus();
            });
            RebuildHelicoptersInSquad(PlayerData.CurrentSquad);
            soldiersMenu.UpdateSquadInfo(PlayerData.CurrentSquad);
            ClearHelicopterDetails();
            RefreshSquadronInfo(PlayerData.CurrentSquad);

            HangarHUD.Ref.LoadSquadron(PlayerData.CurrentSquad);
        }

        /// <summary>
        /// Makes the squad current and hands it to the hangar's PrepareForEdit before switching to
        /// the hangar menu.
        /// </summary>
        public void WhenSquadEditPressed (SquadData squad) {
            if (PlayerData.CurrentSquad != squad) {
                PlayerData.SetCurrentSquad(squad);
            }
            mainMenu.hangarMenuScript.PrepareForEdit(PlayerData.CurrentSquad, 0, 0, mainMenu.squadronsMenuScript);
            mainMenu.OpenMenu(mainMenu.hangarMenuScript);
        }

        /// <summary>
        /// The squad is made current first because the confirm button deletes
        /// PlayerData.CurrentSquad, not this argument.
        /// </summary>
        public void WhenSquadDeletePressed (SquadData squad) {
            if (PlayerData.CurrentSquad != squad) {
                PlayerData.SetCurrentSquad(squad);
            }
            ShowDeletePanel();
        }

        /// <summary>
        /// Both panel buttons are re-bound each time the panel is shown, so one click runs one
        /// handler.
        /// </summary>
        public void ShowDeletePanel () {
            deletePanel.SetActive(true);
            deleteAgree.onClick.RemoveAllListeners();
            deleteAgree.onClick.AddListener(
                    () => {
                        CurrentSquadDeleteConfirmed();
                    }
                );
            deleteCancel.onClick.RemoveAllListeners();
            deleteCancel.onClick.AddListener(
                    () => {
                        HideDeletePanel();
                    }
                );
        }

        /// <summary>
        /// Deletes the current squad and rebuilds the list without it. It then reselects whatever
        /// PlayerData now holds as current and recenters the scroll after 0.1 s.
        /// </summary>
        public void CurrentSquadDeleteConfirmed () {
            PlayerData.DeleteSquad(PlayerData.CurrentSquad);
            RebuildSquadronList();
            WhenSquadSelected(PlayerData.CurrentSquad);
            StartCoroutine(CenterSquadronScrollToCurrentSquadron(0.1f));
        }

        public void HideDeletePanel() {
            deletePanel.SetActive(false);
        }

        /// <summary>
        /// Prepares the hangar for a new squad before switching to it.
        /// </summary>
        public void WhenNewSquadronRequested () {
            mainMenu.hangarMenuScript.PrepareForNewSquad(0, EnhancedNationTeam.Unknown, mainMenu.squadronsMenuScript);
            mainMenu.OpenMenu(mainMenu.hangarMenuScript);
        }

        /// <summary>
        /// Fills the info panel for the given squad. The edit and delete handlers capture this
        /// squad, so they act on the squad that was last refreshed.
        /// </summary>
        void RefreshSquadronInfo(SquadData squad) {
            squadronName.text = squad.Name.ToUpper();
            // Shows the price with soldiers against the generation's point limit, in the form "750
            // / 1000".
            squadronCost.text = squad.GetPriceWithSoldiers() + " / " + SquadConstructor.MaxPointsForGen(squad.Generation);

            buttonEditHelicopters.onClick.RemoveAllListeners();
            buttonEditHelicopters.onClick.AddListener(
                    () => {
                        WhenSquadEditPressed(squad);
                    }
                );
            buttonDeleteSquadron.onClick.RemoveAllListeners();
            buttonDeleteSquadron.onClick.AddListener(
                    () => {
                        WhenSquadDeletePressed(squad);
                    }
                );

            // Generations count from 1, so Generation 2 shows squadGeneration[1] and hides the
            // rest. A generation outside the array hides them all.
            for (int i = 0, l = squadGeneration.Length; i < l; i++) {
                if (squad.Generation == i + 1) {
                    squadGeneration[i].SetActive(true);
                } else {
                    squadGeneration[i].SetActive(false);
                }
            }

            // Nations count from 0, so Nation 0 shows the first icon.
            for (int i = 0, l = squadNationIcon.Length; i < l; i++) {
                squadNationIcon[i].SetActive(squad.Nation == i);
            }

            // Sizes the budget bar. The children "1" to "3" of fullSplit get widths proportional
            // to the first three helicopters' prices, empty slots get width 0 and the text "none",
            // and "Free" gets whatever is left of maxPrice. With width 500, maxPrice 1000 and
            // helicopters costing 400 and 300, the widths are 200, 150 and 0, then Free has 300
            // points and gets 150, which fills the bar.
            var maxPrice = SquadConstructor.MaxPointsForGen(squad.Generation);
            int curpricetotal = 0;
            for (int i = 1; i <= 3; i++) {
                if (squad.Helicopters.Count >= i) {
                    fullSplit.Find(i + "").GetComponent<LayoutElement>().preferredWidth = GetPriceCut(fullSplit.rect.width, squad.Helicopters[i - 1].GetPriceWithSoldiers(squad.Generation), maxPrice);
                    fullSplit.Find(i + "").Find("Text").GetComponent<Text>().text = Localization.Get("Helicopter.Name." + squad.Helicopters[i - 1].Model);
                    curpricetotal += squad.Helicopters[i - 1].GetPriceWithSoldiers(squad.Generation);
                } else {
                    fullSplit.Find(i + "").GetComponent<LayoutElement>().preferredWidth = 0;
                    fullSplit.Find(i + "").Find("Text").GetComponent<Text>().text = "none";
                }
            }
            // The soldiers share is 0, so the Soldiers segment gets width 0 and Free takes
            // everything not spent on helicopters.
            int curpricesoldiers = 0;
            fullSplit.Find("Soldiers").GetComponent<LayoutElement>().preferredWidth = GetPriceCut(fullSplit.rect.width, curpricesoldiers, maxPrice);
            fullSplit.Find("Soldiers").Find("Text").GetComponent<Text>().text = "Soldiers";

            int curpricefree = maxPrice - curpricetotal - curpricesoldiers;
            fullSplit.Find("Free").GetComponent<LayoutElement>().preferredWidth = GetPriceCut(fullSplit.rect.width, curpricefree, maxPrice);
            fullSplit.Find("Free").Find("Text").GetComponent<Text>().text = "Free";


        }

        /// <summary>
        /// Scales a price into a width as full * price / fullprice, so 150 of 300 points on a
        /// 600-wide bar gives 300. The division is done in float, so a fullprice of 0 yields
        /// infinity or NaN instead of throwing.
        /// </summary>
        float GetPriceCut(float full, int price, int fullprice) {
            return (full * price) / fullprice;
        }

        /// <summary>
        /// Replaces the helicopter row with one entry per helicopter, each wired to the selection
        /// and hover callbacks.
        /// </summary>
        void RebuildHelicoptersInSquad(SquadData squad) {
            ClearChildren(placeForHelicopters);
            helicoptersGuiList.Clear();
            foreach (SquadData.HelicopterData helicopter in squad.Helicopters) {
                helicoptersGuiList.Add(AddHelicopter(squad, helicopter));
            }
        }

        SquadronHelicopterGUI AddHelicopter(SquadData squad, SquadData.HelicopterData heli) {
            SquadronHelicopterGUI result = ObjectPoolExtensions.Spawn(prefabHelicopterInSquadron, placeForHelicopters).GetComponent<SquadronHelicopterGUI>();
            result.SetupHelicopterVisuals(squad, heli, WhenHelicopterSelected, WhenMouseOverHelicopter, WhenMouseOutHelicopter);
            return result;
        }

        /// <summary>
        /// Every entry receives the selected helicopter so it can update its marker. A first click,
        /// or a click on a different helicopter, remembers it and moves the squadron camera to its
        /// index in the current squad, which is -1 if it is not found there. Clicking the same
        /// helicopter again only logs.
        /// </summary>
        public void WhenHelicopterSelected(SquadData.HelicopterData heli) {
            helicoptersGuiList.ForEach(h => {
                h.EnableSelectedIcon(heli);
            });
            UnityEngine.Debug.Log("got helicopter selected model " + heli.Model);
            if (previouslySelectedHeli == null || previouslySelectedHeli != heli) {
                previouslySelectedHeli = heli;
                EnhancedAerodromeCamera.Instance.SetSquadronCameraToPosition(PlayerData.CurrentSquad.Helicopters.IndexOf(heli));
                UnityEngine.Debug.Log("freshly selected " + heli.Model);
            } else if (previouslySelectedHeli == heli) {
                UnityEngine.Debug.Log("go edit " + heli.Model);
            } else {
                Debug.LogError("SquadronsMenuGUI.WhenHelicopterSelected: this should not happen!");
            }
        }

        /// <summary>
        /// Persists across squad changes, since nothing in this class resets it.
        /// </summary>
        SquadData.HelicopterData previouslySelectedHeli = null;

        /// <summary>
        /// A single detail panel, reused across hover events until ClearHelicopterDetails drops it.
        /// </summary>
        HelicopterDetailsScript heliDetails;

        public void WhenMouseOverHelicopter(SquadData.HelicopterData heli) {
            RefreshHelicopterDetails(heli);
        }

        public void WhenMouseOutHelicopter(SquadData.HelicopterData heli) {
            ClearHelicopterDetails();
        }

        /// <summary>
        /// Spawns a panel only when none is held, then points it at heli, so moving between
        /// helicopters reuses one panel.
        /// </summary>
        void RefreshHelicopterDetails(SquadData.HelicopterData heli) {
            if (heliDetails == null) {
                heliDetails = ObjectPoolExtensions.Spawn(prefabHelicopterDetail, placeForHelicopterDetail).GetComponent<HelicopterDetailsScript>();
            }
            heliDetails.SetHelicopter(heli);
        }

        /// <summary>
        /// Drops the reference before clearing the parent, so the next hover spawns a new panel
        /// instead of using a cleared one.
        /// </summary>
        void ClearHelicopterDetails() {
            heliDetails = null;
            ClearChildren(placeForHelicopterDetail);
        }

        /// <summary>
        /// Only writes a log line.
        /// </summary>
        public void WhenNewHelicopterPressed() {
            UnityEngine.Debug.Log("go add new heli");
        }

    }

}
