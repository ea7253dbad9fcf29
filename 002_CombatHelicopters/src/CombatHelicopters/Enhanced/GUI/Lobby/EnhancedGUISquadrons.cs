/*
 * Drives the lobby's squadron page. It lists the player's squadrons from PlayerData.SquadList,
 * filtered by nation and generation, marks one as selected and shows its details, and runs the
 * panel for naming a new squadron. Picking the squadrons entry in the lobby's root navigation
 * rebuilds the list and moves the camera; leaving it hides the detail panels, the editor and the
 * create panel. Each list row gets callbacks that lead back to SelectSquadron, EditSquadron and
 * DeleteSquadron. Editing, creating and deleting go through the editor and delete-confirmation
 * singletons, and the list is rebuilt afterwards.
 */
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    /// <summary>
    /// Unity runs this component's events after those of scripts with a lower execution order
    /// value.
    /// </summary>
    [DefaultExecutionOrder(30)]
    public sealed class EnhancedGUISquadrons : JEMSingletonBehaviour<EnhancedGUISquadrons>
    {
        #region Public fields

        public UIFadeAnimation squadronsPanel;

        [Space]
        public UIFadeAnimation[] selectedSquadronPanels;
        public Image selectedSquadronIconUSA;
        public Image selectedSquadronIconUSSR;
        public TextMeshProUGUI selectedSquadronGeneration;
        public TextMeshProUGUI selectedSquadronName;
        [Space]
        public Transform infantryAmountRoot;

        [Space]
        public EnhancedUITextSelection squadronNationFilter;
        public EnhancedUITextSelection squadronGenerationFilter;
        [Space]
        public RectTransform squadronFiltersTransform;
        public Button squadronNewButton;

        [Space]
        public GameObject squadronInstancePrefab;
        public RectTransform squadronInstanceContent;

        [Space]
        public UIFadeAnimation squadronEmptyPanel;
        public TextMeshProUGUI squadronEmptyPanelText;

        [Space]
        public UIFadeAnimation squadronAddNew;
        public TMP_InputField squadronAddNewInput;
        public EnhancedUITextSelection squadronAddNewNation;
        public EnhancedUITextSelection squadronAddNewGeneration;
        public Button squadronAddNewContinueButton;
        public Button squadronAddNewCancelButton;

        #endregion

        #region Public properties

        /// <summary>
        ///     When <see langword="true"/> the request for squadron in the editor windows was made by the Enhanced Play Multiplayer window.
        /// </summary>
        public static bool CreatedByMultiplayerRequest { get; private set; }

        /// <summary>
        /// Filters read by RebuildSquadronList, where All draws every squadron; they change only
        /// through the filter selection callbacks.
        /// </summary>
        public SquadronNationsDrawn DrawnNation { get; private set; } = SquadronNationsDrawn.All;
        public SquadronGenerationsDrawn DrawnGeneration { get; private set; } = SquadronGenerationsDrawn.All;

        #endregion

        #region Private fields

        /// <summary>
        /// The row currently marked selected, or null when none is; set by SelectSquadron and
        /// cleared by RemoveSquadronSelection.
        /// </summary>
        internal GUIInfoProviderSquadron SelectedSquadronReference;

        private SquadData.HelicopterData _selectedHelicopterReference;
        private readonly List<GUIInfoProviderSquadron> _spawnedSquadrons = new List<GUIInfoProviderSquadron>();
        /// <summary>
        /// _wasActive records that the squadrons page was the last navigation pick, so the cleanup
        /// on leaving runs once.
        /// </summary>
        private bool _wasActive, _isCreateNewSquadronPanelActive;

        #endregion

        #region Unity	

        protected override void OnAwake()
        {
            // Subscribes to the lobby's navigation; OnSingletonDestroyed removes this handler
            // again.
            JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance().rootNavigation.OnItemSelected += OnRootNavigationChanged;

            squadronNationFilter.OnSelectionChanged += (index, n) =>
            {
                switch (index)
                {
                    // Nation filter index 1 is USSR and 2 is USA; any other index shows all
                    // nations.
                    case 1:
                        {
                            SelectNationToDrawSquadronsOf(SquadronNationsDrawn.USSR);
                            break;
                        }

                    case 2:
                        {
                            SelectNationToDrawSquadronsOf(SquadronNationsDrawn.USA);
                            break;
                        }

                    default:
                        {
                            SelectNationToDrawSquadronsOf(SquadronNationsDrawn.All);
                            break;
                        }
                }
            };

            squadronGenerationFilter.OnSelectionChanged += (index, n) =>
            {
                switch (index)
                {
                    // Generation filter indexes 1 to 4 map to Gen1 to Gen4; any other index shows
                    // all generations.
                    case 1:
                        {
                            SelectGenerationToDrawSquadronsOf(SquadronGenerationsDrawn.Gen1);
                            break;
                        }


                    case 2:
                        {
                            SelectGenerationToDrawSquadronsOf(SquadronGenerationsDrawn.Gen2);
                            break;
                        }

                    case 3:
                        {
                            SelectGenerationToDrawSquadronsOf(SquadronGenerationsDrawn.Gen3);
                            break;
                        }

                    case 4:
                        {
                            SelectGenerationToDrawSquadronsOf(SquadronGenerationsDrawn.Gen4);
                            break;
                        }

                    default:
                        {
                            SelectGenerationToDrawSquadronsOf(SquadronGenerationsDrawn.All);
                            break;
                        }
                }
            };

            squadronNewButton.onClick.AddListener(OnCreateNewSquadron);
            squadronAddNewContinueButton.onClick.AddListener(OnCreateNewContinue);
            squadronAddNewCancelButton.onClick.AddListener(OnCreateNewCancel);

            squadronsPanel.SetActive(true, true);
            squadronAddNew.SetActive(false, true);

            for (var i = 0; i < selectedSquadronPanels.Length; i++)
                selectedSquadronPanels[i].SetActive(false, true);

            squadronEmptyPanel.SetActive(false, true);
            // The prefab is a template inside the scene, so it stays hidden and each rebuild
            // activates its own clones.
            squadronInstancePrefab.SetActive(false);
        }

        protected override void OnSingletonDestroyed()
        {
            var lobby = JEMSingletonBehaviour<EnhancedGUILobby>.Instance;
            if (lobby != null)
                lobby.rootNavigation.OnItemSelected -= OnRootNavigationChanged;
        }

        private void OnRootNavigationChanged(EnhancedUINavigationItem item)
        {
            // Check if selected item name is this component one.
            if (item.Name == "squadrons")
            {
                // Hide main background.
                JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance().HideMainBackground();

                // Expand Lobby
                var expandState = true;
                JEMSingletonBehaviour<EnhancedGUIExpandBySocial>.GetInstance().Expand(in expandState, 0.5f);

                // Rebuild squads.
                RebuildSquadronList();

                // Animate camera
                JEMSingletonBehaviour<EnhancedAerodromeCamera>.GetInstance().SwitchToSquadron();

                // Marks the page as shown, so the next navigation away runs the cleanup branch.
                _wasActive = true;
                return;
            }
            else
            {
                // Cleanup runs only when leaving this page; switching between two other pages
                // returns here.
                if (!_wasActive)
                    return;


                for (var i = 0; i < selectedSquadronPanels.Length; i++)
                    selectedSquadronPanels[i].SetActive(false, false);

                squadronEmptyPanel.SetActive(false, false);

                // Closing the editor and the create panel keeps them from staying open over
                // another page.
                JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().SetEditorWindow(false);

                SetCreateNewSquadronActive(false);
            }

            _wasActive = false;
        }

        private void Update()
        {

        }

        #endregion

        /// <summary>
        /// Called with the editor's open state. The list panel hides while the editor is open, and
        /// the list is rebuilt when it closes so that edits show up.
        /// </summary>
        internal void ReportEditorActiveState(in bool activeState)
        {
            squadronsPanel.SetActive(!activeState, false);

            if (activeState == false)
                RebuildSquadronList();
        }

        /// <summary>
        ///     Re-creates drawing squadrons list.
        /// </summary>
        /// <param name="nation">Nation to draw squadrons from.</param>
        private void SelectNationToDrawSquadronsOf(in SquadronNationsDrawn nation)
        {
            if (!Enum.IsDefined(typeof(SquadronNationsDrawn), nation))
                throw new InvalidEnumArgumentException(nameof(nation), (int) nation, typeof(SquadronNationsDrawn));

            DrawnNation = nation;

            RebuildSquadronList();
        }

        /// <summary>
        ///     Re-creates drawing squadrons list.
        /// </summary>
        /// <param name="generation">Generation to draw squadrons from.</param>
        private void SelectGenerationToDrawSquadronsOf(in SquadronGenerationsDrawn generation)
        {
            if (!Enum.IsDefined(typeof(SquadronGenerationsDrawn), generation))
                throw new InvalidEnumArgumentException(nameof(generation), (int) generation, typeof(SquadronGenerationsDrawn));

            DrawnGeneration = generation;

            RebuildSquadronList();
        }

        /// <summary>
        ///     Rebuilds squadron list by iterating threw <see cref="PlayerData.SquadList"/>.
        /// </summary>
        public void RebuildSquadronList()
        {
            if (GameSettings.DebugModeBool)
                Debug.Log($"{nameof(EnhancedGUISquadrons) + '.' + nameof(RebuildSquadronList)}");

            squadronNationFilter.RefreshSelection();
            squadronGenerationFilter.RefreshSelection();

            // Destroy previously instantiated squadrons info providers.
            for (var i = 0; i < _spawnedSquadrons.Count; i++)
            {
                // Rows are destroyed and rebuilt from scratch on every call rather than updated in
                // place.
                Destroy(_spawnedSquadrons[i].gameObject);
            }

            // Clear list.
            _spawnedSquadrons.Clear();

            // A squadron is drawn only when it passes both filters, each compared by its integer
            // value against squadron.Nation and squadron.Generation; with both set to All every
            // squadron gets a row.
            for (var i = 0; i < PlayerData.SquadList.Count; i++)
            {
                var squadron = PlayerData.SquadList[i];

                // Check if can draw.
                if (DrawnNation != SquadronNationsDrawn.All && squadron.Nation != (int) DrawnNation)
                    continue;

                if (DrawnGeneration != SquadronGenerationsDrawn.All && squadron.Generation != (int) DrawnGeneration)
                    continue;

                var instance = Instantiate(squadronInstancePrefab, squadronInstanceContent);
                instance.transform.ResetLocalPosition();

                instance.SetActive(true);

                var squadronInfoProvider = instance.GetComponent<GUIInfoProviderSquadron>();

                // squadron is declared inside the loop, so each row's callbacks capture that row's
                // own squadron.
                squadronInfoProvider.SetSquadron(in squadron, () => { SelectSquadron(in squadron); }, () => { EditSquadron(squadron); }, () => { DeleteSquadron(squadron); });
                _spawnedSquadrons.Add(squadronInfoProvider);
            }


            // Empty covers both having no squadrons at all and having every squadron filtered out.
            var emptyPanelState = _spawnedSquadrons.Count == 0;

            squadronEmptyPanel.SetActive(emptyPanelState, false);

            string nationName;
            switch (DrawnNation)
            {
                case SquadronNationsDrawn.USSR:
                    {
                        nationName = Localization.Get("Lobby.Squad.NationFilter.1");
                        break;
                    }

                case SquadronNationsDrawn.USA:
                    {
                        nationName = Localization.Get("Lobby.Squad.NationFilter.2");
                        break;
                    }

                case SquadronNationsDrawn.All:
                    {
                        // All uses the enum name rather than a localized string.
                        nationName = SquadronNationsDrawn.All.ToString();
                        break;
                    }

                default:
                    throw new ArgumentOutOfRangeException(nameof(DrawnNation), DrawnNation, null);
            }

            // Builds the filter part of the empty-panel text. For example, nation USSR with Gen2
            // gives the localized USSR name followed by "/GEN2".
            squadronEmptyPanelText.text = Localization.GetFormat("Lobby.Squad.NoSquadronCreated.Extra", nationName + "/" + DrawnGeneration.ToString().ToUpper());

            if (!emptyPanelState)
            {
                var containsCurrentSquad = false;

                // Reference equality: the current squad stays selected only if its own row was
                // drawn.
                for (var i = 0; i < _spawnedSquadrons.Count; i++)
                    if (ReferenceEquals(_spawnedSquadrons[i].SquadronData, PlayerData.CurrentSquad))
                    {
                        containsCurrentSquad = true;
                        break;
                    }

                // Otherwise the first drawn row is selected, so a non-empty list always ends a
                // rebuild with a selection.
                if (containsCurrentSquad)
                    SelectSquadron(PlayerData.CurrentSquad);
                else if (_spawnedSquadrons.Count != 0)
                    SelectSquadron(_spawnedSquadrons[0].SquadronData);
            }
            else
            {
                // With nothing drawn, the hangar unloads any squadron it was showing.
                if (HangarHUD.Ref != null)
                    HangarHUD.Ref.UnloadSquadron();
            }

            // New rows are added as later siblings; moving the filters to the front and the
            // new-squadron button to the end keeps the rows between them.
            squadronFiltersTransform.SetAsFirstSibling();
            squadronNewButton.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Marks the row whose SquadronData is this exact instance, fills the detail panel and
        /// loads the squadron into the hangar. If no drawn row matches, the detail panels are
        /// hidden, but soldier counts and the hangar are still updated.
        /// </summary>
        public void SelectSquadron([NotNull] in SquadData squadronToSelect)
        {
            if (squadronToSelect == null)
                throw new ArgumentNullException(nameof(squadronToSelect));

            if (GameSettings.DebugModeBool)
                Debug.Log($"{nameof(EnhancedGUISquadrons) + '.' + nameof(SelectSquadron) + '(' + squadronToSelect.Name + ')'}");

            SelectedSquadronReference = null;

            foreach (var spawnedSquadron in _spawnedSquadrons)
            {
                var selectionState = ReferenceEquals(spawnedSquadron.SquadronData, squadronToSelect);

                spawnedSquadron.SetSelection(in selectionState);

                if (selectionState)
                    SelectedSquadronReference = spawnedSquadron;
            }

            var setPanelsActiveState = SelectedSquadronReference != null;

            if (setPanelsActiveState)
            {
                // Set squadron name
                selectedSquadronName.text = squadronToSelect.Name;

                // Set nation icon
                switch (squadronToSelect.Nation)
                {
                    // Nation 0 shows the USSR icon and 1 the USA icon; any other value leaves both
                    // icons as they were.
                    case 0:
                        selectedSquadronIconUSSR.enabled = true;
                        selectedSquadronIconUSA.enabled = false;
                        break;

                    case 1:
                        selectedSquadronIconUSSR.enabled = false;
                        selectedSquadronIconUSA.enabled = true;
                        break;
                }

                selectedSquadronGeneration.text = GUIHelper.GetGenerationDisplayName(squadronToSelect.Generation, GenerationDisplayType.FullPrefix);
            }

            // Set soldier amounts
            for (var i = 0; i < 4; i++)
            {
                var amount = 0;
                // Sums soldier type i over all helicopters into child "i" of infantryAmountRoot,
                // which must have children named "0" to "3". For example, helicopters with 2 and 3
                // soldiers of type 1 show "x 5" under child "1".
                squadronToSelect.Helicopters.ForEach(h => amount += h.GetSoldierTypeAmount(i));
                infantryAmountRoot.Find($"{i}").GetComponentInChildren<TextMeshProUGUI>().text = string.Format("x {0}", amount);
            }

            // Show status panels
            for (var i = 0; i < selectedSquadronPanels.Length; i++)
                selectedSquadronPanels[i].SetActive(setPanelsActiveState, false);

            HangarHUD.Ref.LoadSquadron(squadronToSelect);
        }

        /// <summary>
        /// Clears the selection on every row and hides the detail panels without rebuilding the
        /// list.
        /// </summary>
        public void RemoveSquadronSelection()
        {
            SelectedSquadronReference = null;

            for (var i = 0; i < _spawnedSquadrons.Count; i++)
            {
                var instanceProvider = _spawnedSquadrons[i];
                var selectState = false;
                instanceProvider.SetSelection(in selectState);
            }

            for (var i = 0; i < selectedSquadronPanels.Length; i++)
                selectedSquadronPanels[i].SetActive(false, false);

            HangarHUD.Ref.UnloadSquadron();
        }

        public void EditSquadron([NotNull] SquadData squadronToEdit)
        {
            if (squadronToEdit == null)
                throw new ArgumentNullException(nameof(squadronToEdit));

            // Editing started from this page is never a multiplayer request.
            CreatedByMultiplayerRequest = false;
            JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().EditSquadron(squadronToEdit);
        }

        public void DeleteSquadron([NotNull] SquadData squadronToDelete)
        {
            if (squadronToDelete == null)
                throw new ArgumentNullException(nameof(squadronToDelete));

            // Deletion waits for confirmation. Only the continue button runs this callback, which
            // drops the selection and redraws the list without the deleted squadron.
            JEMSingletonBehaviour<EnhancedGUISquadronsDelete>.GetInstance().ShowPanel(squadronToDelete, () =>
            {
                RemoveSquadronSelection();
                RebuildSquadronList();
            });
        }

        private Coroutine _c;

        public void MakeSureToDrawSquadronsAndCreateNew(EnhancedNation nation, int generation)
        {
            // Only one worker runs at a time; a new request stops the old one and starts again.
            if (_c != null)
                StopCoroutine(_c);

            _c = StartCoroutine(MakeSureToDrawSquadronsAndCreateNewWorker(nation, generation));
        }

        private IEnumerator MakeSureToDrawSquadronsAndCreateNewWorker(EnhancedNation nation, int generation)
        {
            var lobby = JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance();

            // Selecting the page fires OnRootNavigationChanged, which rebuilds the list. The
            // create panel is opened only after the 0.5 second wait.
            lobby.rootNavigation.Select("squadrons");

            yield return new WaitForSeconds(0.5f);

            SetCreateNewSquadronActive(true, false);

            // Set after SetCreateNewSquadronActive, because that call clears the flag.
            CreatedByMultiplayerRequest = true;

            // Nation index 1 is USA and 0 is USSR. The generation index is the generation minus 1,
            // so generation 3 selects index 2, which OnCreateNewContinue turns back into 3.
            squadronAddNewNation.SetSelection(nation == EnhancedNation.USA ? 1 : 0, true);
            squadronAddNewGeneration.SetSelection(generation - 1, true);


            yield return new WaitForEndOfFrame();

            // Clears the handle, so a later call does not try to stop a finished coroutine.
            _c = null;
        }

        private void OnCreateNewSquadron()
        {
            SetCreateNewSquadronActive(true);
        }

        private void SetCreateNewSquadronActive(bool activeState, bool copyFilters = true)
        {
            // Every open or close clears the flag; the multiplayer path sets it again afterwards.
            CreatedByMultiplayerRequest = false;

            _isCreateNewSquadronPanelActive = activeState;

            squadronAddNew.SetActive(activeState, false);

            if (activeState)
            {
                string squadName = null;
                // Starts at the squadron count and increments before first use. With 3 squadrons
                // the first candidate is the fresh-name text plus " 4"; if that name exists, " 5"
                // is tried, and so on.
                var squadNumber = PlayerData.SquadList.Count;

                while (squadName == null || PlayerData.SquadList.Any(squad => squad.Name == squadName))
                {
                    squadNumber++;
                    squadName = $"{Localization.Get("Squad.FreshName")} {squadNumber}";
                }

                squadronAddNewInput.text = squadName;

                if (copyFilters)
                {
                    // Copies the list filters into the create form. Nation filter 2 (USA) picks
                    // USA, and any other value, including All, picks USSR. Generation All picks
                    // form index 0, and filter index n picks n - 1, so Gen2 (index 2) becomes form
                    // index 1.
                    if (squadronNationFilter.Selection == 2)
                        squadronAddNewNation.SetSelection(1, true);
                    else
                    {
                        squadronAddNewNation.SetSelection(0, true);
                    }

                    if (squadronGenerationFilter.Selection == 0)
                    {
                        squadronAddNewGeneration.SetSelection(0, true);
                    }
                    else
                    {
                        squadronAddNewGeneration.SetSelection(squadronGenerationFilter.Selection - 1, true);
                    }
                }
            }
        }

        private void OnCreateNewContinue()
        {
            var squadName = squadronAddNewInput.text.Trim();

            // The name is trimmed, then compared exactly with ==; a clash logs an error and leaves
            // the panel open.
            if (PlayerData.SquadList.Any(squad => squad.Name == squadName))
            {
                Debug.LogError($"Squadron of name {squadName} already exists and can't be crated.");
                return;
            }

            var nation = squadronAddNewNation.Selection == 1 ? EnhancedNation.USA : EnhancedNation.USSR;
            var gen = squadronAddNewGeneration.Selection + 1;

            // The editor is called before the panel closes, so CreatedByMultiplayerRequest still
            // holds the multiplayer path's value while CreateAndEditSquadron runs.
            JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().CreateAndEditSquadron(squadName, nation, gen);
            SetCreateNewSquadronActive(false);
        }

        private void OnCreateNewCancel()
        {
            SetCreateNewSquadronActive(false);
        }
    }
}
