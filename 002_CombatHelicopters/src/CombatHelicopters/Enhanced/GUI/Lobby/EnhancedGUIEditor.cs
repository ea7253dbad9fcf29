/*
 * Runs the lobby's squadron editor. It edits a working copy of a squad held in a SquadConstructor,
 * shows that copy as two lists of helicopter UI entries (helicopters that can be added, and
 * helicopters already in the squadron), and writes the copy back to PlayerData only when the squad
 * is saved. The editor opens through SetEditorWindow, whose coroutine fades panels and moves the
 * aerodrome camera; EditSquadron or CreateAndEditSquadron then load the copy and rebuild both
 * lists. Each add, replace or remove goes through the constructor, then rebuilds the lists,
 * refreshes the cost and info panels and marks the squad as unsaved. An edit context (none, add or
 * modify) picks which side panel shows. Quitting, or switching lobby tabs, with unsaved changes
 * waits behind a save, discard or cancel dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace CombatHelicopters.Enhanced.GUI.Lobby {
    
    /// <summary>
    /// Reached as a singleton through JEMSingletonBehaviour.GetInstance. Execution order 30 makes
    /// Unity run its callbacks after scripts with a lower order.
    /// </summary>
    [RequireComponent(typeof(UIFadeAnimation))]
    [RequireComponent(typeof(EnhancedGUIEditorHelicopter))]
    [DefaultExecutionOrder(30)]
    public sealed class EnhancedGUIEditor : JEMSingletonBehaviour<EnhancedGUIEditor> {
        /// <summary>
        /// Holds one entry for each helicopter that is opened in progress and allowed for the
        /// squad's generation and nation. RebuildHelicopters destroys and recreates the entries.
        /// Their order must match the positions of helicopterListContentHelper, whose Position
        /// value indexes this list.
        /// </summary>
        private readonly List<EnhancedGUIEditorHelicopter> _helicoptersToAdd = new List<EnhancedGUIEditorHelicopter>();
        /// <summary>
        /// Holds one entry per helicopter in the constructor's squad, in the squad's order. An
        /// index into this list is the slot index that AddSelectedHelicopterAsReplacement passes to
        /// SetHelicopterInSquad.
        /// </summary>
        private readonly List<EnhancedGUIEditorHelicopter> _helicoptersInSquadron = new List<EnhancedGUIEditorHelicopter>();

        public UIFadeAnimation editorPanel;

        [Space]
        public UIFadeAnimation squadronEditorRoot;

        [Space]
        public Image squadronIconUSA;
        public Image squadronIconUSSR;
        public TextMeshProUGUI squadronGeneration;
        public TextMeshProUGUI squadronName;

        [Space]
        public TextMeshProUGUI squadronCostText;
        public Image squadronCostFill;

        [Space]
        public Button squadronSaveButton;
        public TextMeshProUGUI squadronSaveText;
        public Button squadronRenameButton;
        public Button squadronEditorQuitButton;

        [Space]
        public UIFadeAnimation saveSquadronInfoPanel;
        public Button saveSquadronInfoApproveButton;
        public Button saveSquadronInfoDiscardButton;
        public Button saveSquadronInfoCancelButton;

        [Space]
        public GameObject squadronHelicopterPrefab;
        public RectTransform squadronHelicopterContent;
        public UIFadeAnimation squadronHelicopterEmptyInfo;

        [Space]
        public Transform squadronInfantryAmountRoot;

        [Space]
        public GameObject squadronHelicopterAddAsNew0;
        public GameObject squadronHelicopterAddAsNew1;
        public GameObject squadronHelicopterAddAsNew2;

        [Space]
        public GameObject squadronAddHelicopter;
        public Button squadronAddContinueButton;
        public Button squadronAddTestFlightButton;

        [Space]
        public GameObject squadronEditHelicopter;
        public GUIInfoProviderHelicopterOptions squadronEditHelicopterOptions;

        [Space]
        public GameObject helicopterListPrefab;
        public RectTransform helicopterListContent;
        public UIFadeAnimation helicopterListEmptyInfo;
        public TextMeshProUGUI helicopterListEmptyInfoText;
        public GUIHorizontalContent helicopterListContentHelper;

        [Space]
        public GameObject helicopterInfoRoot;
        public TextMeshProUGUI helicopterInfoName;
        public TextMeshProUGUI helicopterInfoDescription;
        public Image helicopterInfoStatisticDurabilityFill;
        public Image helicopterInfoStatisticSpeedFill;
        public Image helicopterInfoStatisticAgilityFill;
        public Image helicopterInfoStatisticClimbRateFill;
        public Image helicopterInfoStatisticsTroopFill;
        public TextMeshProUGUI helicopterInfoStatisticsTroopFillText;
        public GameObject helicopterInfoStatisticTroopFillRoot;
        public GameObject helicopterInfoStatisticTroopNoneRoot;
        public TextMeshProUGUI helicopterInfoStatisticsTroopStatusText;
        /// <summary>
        /// Divisor that turns a raw helicopter statistic into a bar fill amount. With the default
        /// 130, a Speed of 104 gives a fill of 0.8.
        /// </summary>
        public float helicopterInfoStatisticScale = 130f;

        [Space]
        public UIFadeAnimation squadronRenamePanel;
        public TMP_InputField squadronRenameInput;
        public Button squadronRenameContinue;
        public Button squadronRenameCancel;
        
        [Space]
        public UIFadeAnimation squadronErrorPanel;
        public TextMeshProUGUI squadronErrorText;
        public Button squadronErrorOk;

        /// <summary>
        /// The PlayerData squad that SaveSquadron replaces. It stays null for a squad created in
        /// this session until the first save. After that it points at the stored copy, so later
        /// saves replace that copy instead of adding another one.
        /// </summary>
        private SquadData _savedSquadronReference;
        /// <summary>
        /// Holds the working copy of the squad being edited. It is null while the editor is closed,
        /// because the close path of SetEditorWindowWorker clears it. Most members dereference it
        /// without a check, so they may only run after EditSquadron has loaded a squad.
        /// </summary>
        private SquadConstructor _editingSquadronConstructor;
        private CombatHelicopters.Common.EnhancedNation _editingSquadronNation;
        private int _editingSquadronGeneration;
        /// <summary>
        /// Set when CreateAndEditSquadron opened the window and cleared when the window closes.
        /// While it is set, every EditSquadron call leaves _savedSquadronReference null, so the
        /// first save adds a new squad.
        /// </summary>
        private bool _wasActiveByCreation;
        private bool _wasHelicoptersRebuiltByEditorEnter;
        public bool IsActive { get; private set; }

        /// <summary>
        /// Set by ReportChangeToSave and cleared by ResetSaveState. The quit and tab-switch paths
        /// show the save dialog only while it is true.
        /// </summary>
        public bool HasUnsavedChanges { get; private set; }
        
        [CanBeNull]
        public EnhancedGUIEditorHelicopter SelectedHelicopter { get; private set; }

        /// <summary>
        /// Changed only through SetSquadronEditContext, which also switches the add and modify
        /// panels to match.
        /// </summary>
        private SquadronEditContext _activeContext;
        /// <summary>
        /// The squadron entry that a confirmed add will overwrite; null means a confirmed add
        /// appends a new helicopter. SelectHelicopter never removes this entry's highlight, so the
        /// slot being replaced stays marked while another helicopter is browsed.
        /// </summary>
        private EnhancedGUIEditorHelicopter _replaceHelicopterReference;
        private EnhancedGUIEditorHelicopter _editHelicopterReference;

        /// <summary>
        /// Selection overlays found inside the three "add as new" placeholders in OnAwake. Only one
        /// is shown at a time, for the placeholder that was clicked.
        /// </summary>
        private UIFadeAnimation _squadronHelicopterAddAsNew0Selection;
        private UIFadeAnimation _squadronHelicopterAddAsNew1Selection;
        private UIFadeAnimation _squadronHelicopterAddAsNew2Selection;

        public bool IsEditingHelicopter {
            get { return _activeContext == SquadronEditContext.ModifyHelicopter; }
        }

        [CanBeNull]
        public EnhancedGUIEditorHelicopter GetAnyHelicopter([NotNull] in EnhancedHelicopterInfo helicopter) {
            if (helicopter == null) {
                throw new ArgumentNullException("helicopter");
            }
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                EnhancedGUIEditorHelicopter ui = _helicoptersInSquadron[i];
                if (ui.HelicopterInfo == helicopter) {
                    return ui;
                }
            }
            for (var i = 0; i < _helicoptersToAdd.Count; i++) {
                EnhancedGUIEditorHelicopter ui = _helicoptersToAdd[i];
                if (ui.HelicopterInfo == helicopter) {
                    return ui;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by the helicopter info object, while IsSquadronHelicopterUI below matches the UI
        /// entry itself.
        /// </summary>
        public bool IsSquadronHelicopter([NotNull] in EnhancedHelicopterInfo helicopter) {
            if (helicopter == null) {
                throw new ArgumentNullException("helicopter");
            }
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                if (_helicoptersInSquadron[i].HelicopterInfo == helicopter) {
                    return true;
                }
            }
            return false;
        }
        
        public bool IsSquadronHelicopterUI([NotNull] in EnhancedGUIEditorHelicopter helicopter) {
            if (helicopter == null) {
                throw new ArgumentNullException("helicopter");
            }
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                if (_helicoptersInSquadron[i] == helicopter) {
                    return true;
                }
            }
            return false;
        }

        [CanBeNull]
        public EnhancedGUIEditorHelicopter GetSquadronHelicopterUI([NotNull] string helicopterName) {
            if (helicopterName == null) {
                throw new ArgumentNullException("helicopterName");
            }
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                EnhancedGUIEditorHelicopter ui = _helicoptersInSquadron[i];
                if (ui.HelicopterInfo.name == helicopterName) {
                    return ui;
                }
            }
            return null;
        }

        [CanBeNull]
        public SquadData.HelicopterData GetSquadronHelicopter([NotNull] string helicopterName) {
            if (helicopterName == null) {
                throw new ArgumentNullException("helicopterName");
            }
            List<SquadData.HelicopterData> helicopters = _editingSquadronConstructor.GetSquadHelicopterList();
            for (var i = 0; i < helicopters.Count; i++) {
                if (helicopters[i].Model == helicopterName) {
                    return helicopters[i];
                }
            }
            return null;
        }

        // Observers //

        protected override void OnAwake() {
            // Lets the editor veto lobby tab changes: the return value of
            // OnNavigationLobbySelectionRequested decides whether the switch goes ahead.
            // EnhancedGUILobby must already have an instance when this Awake runs.
            JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance()
                .rootNavigation.OnSelectionRequested += OnNavigationLobbySelectionRequested;
            squadronSaveButton.onClick.AddListener(OnSquadronSaveRequest);
            squadronRenameButton.onClick.AddListener(OnSquadronRenameRequest);
            squadronEditorQuitButton.onClick.AddListener(OnSquadronQuitRequest);

            // Each placeholder button passes its own fixed index, which picks the overlay to show
            // in OnSquadronAddNewHelicopterRequest.
            squadronHelicopterAddAsNew0.GetComponentInChildren<Button>().onClick.AddListener(() => {
                OnSquadronAddNewHelicopterRequest(0);
            });
            squadronHelicopterAddAsNew1.GetComponentInChildren<Button>().onClick.AddListener(() => {
                OnSquadronAddNewHelicopterRequest(1);
            });
            squadronHelicopterAddAsNew2.GetComponentInChildren<Button>().onClick.AddListener(() => {
                OnSquadronAddNewHelicopterRequest(2);
            });

            // Passing true includes inactive children, so the overlays are found even while they
            // start hidden.
            _squadronHelicopterAddAsNew0Selection = squadronHelicopterAddAsNew0.GetComponentInChildren<UIFadeAnimation>(true);
            _squadronHelicopterAddAsNew1Selection = squadronHelicopterAddAsNew1.GetComponentInChildren<UIFadeAnimation>(true);
            _squadronHelicopterAddAsNew2Selection = squadronHelicopterAddAsNew2.GetComponentInChildren<UIFadeAnimation>(true);

            squadronAddContinueButton.onClick.AddListener(OnContinueAddHelicopter);
            squadronAddTestFlightButton.onClick.AddListener(RunTestFlightOfSelectedHelicopter);

            squadronRenameContinue.onClick.AddListener(OnSquadronRenameContinue);
            squadronRenameCancel.onClick.AddListener(OnSquadronRenameCancel);

            // Starts closed without moving the camera. The forced ReadjustUIState then hides every
            // panel at once.
            const bool activeState = false;
            SetEditorWindow(activeState, adjustCamera: false);
            ReadjustUIState(forced: true);
            // Both prefabs are templates kept inactive. Rebuilds instantiate copies and activate
            // only the copies.
            helicopterListPrefab.SetActive(false);
            squadronHelicopterPrefab.SetActive(false);
            squadronRenamePanel.SetActive(false, forced: false);
        }

        /// <summary>
        /// Returns true, letting navigation proceed, when the editor is not open. When it is open
        /// with unsaved changes it returns false, and the callback runs only after the user picks
        /// save or discard. The callback closes the editor and then selects the requested tab
        /// directly through InternalSelect.
        /// </summary>
        private bool OnNavigationLobbySelectionRequested(EnhancedUINavigationItem item) {
            if (!IsActive) {
                return true;
            }
            OnSquadronEditorQuitRequest(out bool canQuit, () => {
                SetEditorWindow(activeState: false);
                JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance()
                    .rootNavigation.InternalSelect(item, requestedByUI: false);
            });
            if (GameSettings.DebugModeBool) {
                Debug.Log($"OnNavigationLobbySelectionRequested returns={canQuit}");
            }
            return canQuit;
        }

        /// <summary>
        /// Hides the editor panel, the squadron root, the save dialog, both empty-list notices and
        /// the error panel. The forced flag is passed through to UIFadeAnimation.
        /// </summary>
        private void ReadjustUIState(bool forced = false) {
            editorPanel.SetActive(false, forced);
            squadronEditorRoot.SetActive(false, forced);
            saveSquadronInfoPanel.SetActive(false, forced);
            helicopterListEmptyInfo.SetActive(false, forced);
            squadronHelicopterEmptyInfo.SetActive(false, forced);
            squadronErrorPanel.SetActive(false, forced);
        }

        /// <summary>
        /// Convenience overload that always moves the aerodrome camera.
        /// </summary>
        public void SetEditorWindow(in bool activeState) {
            const bool adjustCamera = true;
            SetEditorWindow(activeState, adjustCamera);
        }

        public void SetEditorWindow(in bool activeState, in bool adjustCamera) {
            if (GameSettings.DebugModeBool) {
                Debug.Log($"EnhancedGUISquadronEditor.SetEditorActive({activeState}, {adjustCamera})");
            }
            // IsActive changes at once, before the coroutine finishes. A following EditSquadron
            // call, as in CreateAndEditSquadron, therefore sees the editor as active and does not
            // start the window again.
            IsActive = activeState;
            StartCoroutine(SetEditorWindowWorker(activeState, adjustCamera));
        }

        /// <summary>
        /// StartCoroutine runs this worker at once up to its first yield. The hiding in
        /// ReadjustUIState therefore happens before EditSquadron shows squadronEditorRoot, and
        /// without a camera change the whole worker finishes inside SetEditorWindow. With a camera
        /// change, the editor panel appears, or the constructor is cleared, only after the
        /// navigation's SwitchDelay.
        /// </summary>
        private IEnumerator SetEditorWindowWorker(bool activeState, bool adjustCamera) {
            ReadjustUIState(forced: false);
            if (activeState) {
                JEMSingletonBehaviour<EnhancedGUISquadrons>.GetInstance()
                    .ReportEditorActiveState(activeState: true);
            }
            if (!activeState) {
                editorPanel.SetActive(false, forced: false);
            }
            if (adjustCamera) {
                if (activeState) {
                    JEMSingletonBehaviour<EnhancedAerodromeCamera>.GetInstance()
                        .SwitchToSquadronEdit(withCurtain: true);
                } else {
                    JEMSingletonBehaviour<EnhancedAerodromeCamera>.GetInstance()
                        .SwitchToSquadron(withCurtain: true);
                }
                // Waits for the lobby navigation's switch delay so the panel changes after the
                // curtained camera switch has started.
                yield return new WaitForSeconds(JEMSingletonBehaviour<EnhancedGUILobby>.GetInstance()
                    .rootNavigation.SwitchDelay);
            }
            if (activeState) {
                editorPanel.SetActive(true, forced: false);
            }
            if (!activeState) {
                // The working squad is a copy made by EditSquadron, so finding it in
                // PlayerData.SquadList is reported as an error before the reference is dropped.
                SquadData editingSquadron = _editingSquadronConstructor?.GetSquad();
                if (editingSquadron != null) {
                    if (PlayerData.SquadList.Contains(editingSquadron)) {
                        Debug.LogError($"Squad from constructor is present in PlayerData WITH IS BAD ({editingSquadron.Name}).");
                    }
                }
                _editingSquadronConstructor = null;
                _wasActiveByCreation = false;
                JEMSingletonBehaviour<EnhancedGUISquadrons>.GetInstance()
                    .ReportEditorActiveState(activeState: false);
            }
        }

        /// <summary>
        /// Checks that the nation is a defined enum value, builds a fresh squad for the generation,
        /// names it, sets its nation and loads it for editing.
        /// </summary>
        public void CreateAndEditSquadron([NotNull] string squadName, CombatHelicopters.Common.EnhancedNation squadNation, int squadGeneration) {
            if (squadName == null) {
                throw new ArgumentNullException("squadName");
            }
            if (!Enum.IsDefined(typeof(CombatHelicopters.Common.EnhancedNation), squadNation)) {
                throw new InvalidEnumArgumentException("squadNation", (int) squadNation, typeof(CombatHelicopters.Common.EnhancedNation));
            }

            if (!IsActive) {
                // Must be set before EditSquadron runs so that the new squad gets no saved
                // reference. It is not set when the editor was already open.
                _wasActiveByCreation = true;
                const bool activeState = true, adjustCamera = true;
                SetEditorWindow(activeState, adjustCamera);
            }
            SquadData newSquad = PlayerData.ProduceFreshSquad(squadGeneration);
            newSquad.Name = squadName;
            newSquad.SetNation((int) squadNation);
            EditSquadron(newSquad, squadNation, squadGeneration, rebuildHelicopters: true);
            // Comes after EditSquadron, which ends with ResetSaveState. The new squad counts as
            // unsaved, so quitting at once still shows the save dialog.
            ReportChangeToSave();
        }

        /// <summary>
        /// Takes the nation and generation from the squad itself, casting its integer Nation to the
        /// enum.
        /// </summary>
        public void EditSquadron([NotNull] in SquadData squad, bool rebuildHelicopters = true) {
            EditSquadron(squad, (CombatHelicopters.Common.EnhancedNation) squad.Nation, squad.Generation, rebuildHelicopters);
        }

        /// <summary>
        /// The nation and generation arguments only filter the add list, while the constructor
        /// takes the copy's own Generation and Nation. The order matters: first the constructor,
        /// then the squad header, the add list (which reads the two fields set below), the squadron
        /// entries, context None, and finally a clean save state.
        /// </summary>
        public void EditSquadron([NotNull] in SquadData squad, CombatHelicopters.Common.EnhancedNation squadNation, int squadGeneration, bool rebuildHelicopters = true) {
            if (squad == null) {
                throw new ArgumentNullException("squad");
            }
            if (!IsActive) {
                const bool activeState = true, adjustCamera = true;
                SetEditorWindow(activeState, adjustCamera);
            }
            // Focus on this reference (will be used as replacement during save step).
            _savedSquadronReference = squad;
            if (_wasActiveByCreation) {
                // Never set this reference to avoid replacement during save step.
                _savedSquadronReference = null;
            }
            // Create new object from target reference data to allow discard changes.
            SquadData squadCopy = SquadData.CreateCopy(squad);
            // Initialize constructor from given data.
            _editingSquadronConstructor = new SquadConstructor(squadCopy, squadCopy.Generation, squadCopy.Nation);
            // Must be assigned before RebuildHelicopters, which filters the add list by these two
            // values.
            _editingSquadronGeneration = squadGeneration;
            _editingSquadronNation = squadNation;
            // Now load squad options.
            squadronEditorRoot.SetActive(true, false);
            // Fills the name, generation, nation icon, point cost and infantry counts from the
            // freshly built copy.
            RefreshSquadronInfo();
            _wasHelicoptersRebuiltByEditorEnter = false;
            if (!_wasHelicoptersRebuiltByEditorEnter && rebuildHelicopters) {
                RebuildHelicopters();
            }
            // Runs whatever rebuildHelicopters says, because the old squadron entries belong to
            // the previous copy.
            RebuildSquadron();
            SetSquadronEditContext(SquadronEditContext.None);
            ResetSaveState();
        }

        /// <summary>
        /// Reads everything from the constructor's squad, so it shows unsaved edits. For example,
        /// 300 of 1000 points sets the cost bar to 0.3, and the localized format receives the
        /// current points and then the maximum.
        /// </summary>
        public void RefreshSquadronInfo() {
            SquadData squad = _editingSquadronConstructor.GetSquad();
            squadronName.text = squad.Name;
            squadronGeneration.text = GUIHelper.GetGenerationDisplayName(squad.generation, GenerationDisplayType.FullPrefix);
            // A Nation of 0 shows the USSR icon; any other value shows the USA icon.
            squadronIconUSA.enabled = squad.Nation != 0;
            squadronIconUSSR.enabled = squad.Nation == 0;
            float pointsCurrent = squad.GetPriceWithSoldiers();
            float pointsMax = _editingSquadronConstructor.MaxPoints;
            squadronCostText.text = string.Format(Localization.Get("Lobby.Constructor.SquadPanel.SquadPointsFull"), pointsCurrent, pointsMax);
            squadronCostFill.fillAmount = pointsCurrent / pointsMax;
            // There are four soldier types, indexed 0 to 3. Each type's count is summed over every
            // helicopter in the squad: helicopters carrying 4 and 2 of type 1 make child "1" read
            // "x 6". squadronInfantryAmountRoot needs children named "0" to "3", or Find returns
            // null and the lookup throws.
            for (int soldierIndex = 0, soldiersTotal = 4; soldierIndex < soldiersTotal; soldierIndex++) {
                var soldierAmount = 0;
                squad.Helicopters.ForEach(h => {
                    soldierAmount += h.GetSoldierTypeAmount(soldierIndex);
                });
                squadronInfantryAmountRoot.Find($"{soldierIndex}").GetComponentInChildren<TextMeshProUGUI>().text
                        = $"x {soldierAmount}";
            }
        }

        /// <summary>
        /// Clears the selection first; with nothing selected, TrySelectedHelicopter calls
        /// LetsNotTryAnything on the constructor. Destroy removes the old objects at the end of the
        /// frame, but the list is emptied straight away.
        /// </summary>
        private void RebuildHelicopters() {
            SelectedHelicopter = null;
            TrySelectedHelicopter();
            for (var i = 0; i < _helicoptersToAdd.Count; i++) {
                Destroy(_helicoptersToAdd[i].gameObject);
            }
            _helicoptersToAdd.Clear();
            // A helicopter gets an entry only when progress has it opened and HelicopterAllowed
            // accepts it. That check uses the editing generation, no training, and a one-item
            // nation list holding the editing nation.
            List<EnhancedHelicopterInfo> allHelicopters = EnhancedHelicopters.GetListOfHelicopters();
            for (var helicopterIndex = 0; helicopterIndex < allHelicopters.Count; helicopterIndex++) {
                EnhancedHelicopterInfo helicopterInfo = allHelicopters[helicopterIndex];
                string helicopterName = helicopterInfo.name;
                var isOpened = ProgressManager.GetInstance().IsHelicopterOpen(helicopterName);
                int generation = _editingSquadronGeneration;
                var training = false;
                var allowedNations = new List<int> {(int) _editingSquadronNation};
                var isAllowed = SquadConstructor.HelicopterAllowed(helicopterInfo, generation, training, allowedNations);
                if (isOpened) {
                    if (isAllowed) {
                        GameObject newInfo = Instantiate(helicopterListPrefab, helicopterListContent);
                        newInfo.transform.ResetLocalPosition();
                        newInfo.SetActive(true);
                        EnhancedGUIEditorHelicopter uiInfo = newInfo.GetComponent<EnhancedGUIEditorHelicopter>();
                        // Add-list entries get null for the squad and data, while squadron entries
                        // in RebuildSquadron get both.
                        uiInfo.SetHelicopter(null, null, helicopterInfo);
                        _helicoptersToAdd.Add(uiInfo);
                    }
                }
            }
            // The helper receives the entries' RectTransforms in list order. Its selection event
            // ignores the transform argument and maps the helper's Position back into
            // _helicoptersToAdd.
            List<RectTransform> helicopterListToAdd = _helicoptersToAdd.Select(h => h.GetComponent<RectTransform>()).ToList();
            helicopterListContentHelper.SetCollection(helicopterListToAdd);
            helicopterListContentHelper.SetEvent(rectTransform => {
                EnhancedGUIEditorHelicopter uiInfo = _helicoptersToAdd[helicopterListContentHelper.Position];
                SelectHelicopter(uiInfo);
            });

            // The empty notice names the nation and generation from the constructor's
            // initialNation and Generation, not the filter fields set by EditSquadron.
            bool isEmpty = _helicoptersToAdd.Count == 0;
            helicopterListEmptyInfo.SetActive(isEmpty, forced: false);
            var allowedNation = (CombatHelicopters.Common.EnhancedNation) _editingSquadronConstructor.initialNation;
            string nation = GUIHelper.GetNationDisplayName(allowedNation);
            int constructorGeneration = _editingSquadronConstructor.Generation;
            string generationName = GUIHelper.GetGenerationDisplayName(in constructorGeneration, GenerationDisplayType.ShortPrefix);
            helicopterListEmptyInfoText.text = Localization.GetFormat("Lobby.Squad.NoHelicopters.Extra", $"{nation}, {generationName}");
        }

        /// <summary>
        /// Selects the first entry whose helicopter is not yet in the squad, and falls back to
        /// index 0 when every one is. For example, with entries A, B, C where A and B are in the
        /// squad, index 2 is chosen. The early return keeps the clamp range from 0 to Count minus 1
        /// valid.
        /// </summary>
        private void SelectDefaultHelicopterToAdd() {
            if (_helicoptersToAdd.Count == 0) {
                return;
            }

            var defaultFound = false;
            var defaultIndex = 0;
            while (defaultIndex < _helicoptersToAdd.Count) {
                EnhancedGUIEditorHelicopter helicopterUI = _helicoptersToAdd[defaultIndex];
                if (_editingSquadronConstructor.IsHelicopterInSquad(helicopterUI.HelicopterInfo.name)) {
                    ++defaultIndex;
                    continue;
                }
                defaultFound = true;
                break;
            }
            // Clears every highlight before the helper selects, so only the chosen entry ends up
            // marked.
            for (int i = 0; i < _helicoptersToAdd.Count; i++) {
                _helicoptersToAdd[i].SetSelection(false);
            }
            helicopterListContentHelper.Select(Mathf.Clamp(defaultFound ? defaultIndex : 0, 0, _helicoptersToAdd.Count - 1));
        }

        /// <summary>
        /// Destroys and recreates every squadron entry from the constructor's squad, then sets the
        /// empty notice, the placeholders, the overlays and a default selection.
        /// </summary>
        public void RebuildSquadron() {
            SelectedHelicopter = null;
            TrySelectedHelicopter();
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                Destroy(_helicoptersInSquadron[i].gameObject);
            }
            _helicoptersInSquadron.Clear();
            SquadData squad = _editingSquadronConstructor.GetSquad();
            for (var heliIndex = 0; heliIndex < squad.Helicopters.Count; heliIndex++) {
                SquadData.HelicopterData helicopterData = squad.Helicopters[heliIndex];
                EnhancedHelicopterInfo helicopterInfo = helicopterData.GetHelicopterInfo();
                GameObject newInfo = Instantiate(squadronHelicopterPrefab, squadronHelicopterContent);
                newInfo.transform.ResetLocalPosition();
                newInfo.SetActive(true);
                EnhancedGUIEditorHelicopter uiInfo = newInfo.GetComponent<EnhancedGUIEditorHelicopter>();
                uiInfo.SetHelicopter(squad, helicopterData, helicopterInfo);
                _helicoptersInSquadron.Add(uiInfo);
            }
            // The empty notice is moved to the front of the content, so it sits before any
            // entries.
            squadronHelicopterEmptyInfo.SetActive(_helicoptersInSquadron.Count == 0, forced: false);
            squadronHelicopterEmptyInfo.transform.SetAsFirstSibling();

            // Placeholder k shows while the squadron has at most k helicopters. With one
            // helicopter, placeholders 1 and 2 show; with three or more, none do.
            squadronHelicopterAddAsNew0.SetActive((_helicoptersInSquadron.Count <= 0));
            squadronHelicopterAddAsNew1.SetActive((_helicoptersInSquadron.Count <= 1));
            squadronHelicopterAddAsNew2.SetActive((_helicoptersInSquadron.Count <= 2));
            // Moving them last in order 0, 1, 2 keeps the placeholders after the helicopter
            // entries and in their own order.
            squadronHelicopterAddAsNew0.transform.SetAsLastSibling();
            squadronHelicopterAddAsNew1.transform.SetAsLastSibling();
            squadronHelicopterAddAsNew2.transform.SetAsLastSibling();
            ResetAddAsNewSelection();

            SelectDefaultHelicopterInSquadron();
        }

        private void ResetAddAsNewSelection() {
            _squadronHelicopterAddAsNew0Selection.SetActive(false, forced: true);
            _squadronHelicopterAddAsNew1Selection.SetActive(false, forced: true);
            _squadronHelicopterAddAsNew2Selection.SetActive(false, forced: true);
        }

        /// <summary>
        /// An empty squadron leaves nothing to select. It either deselects, or refreshes so that
        /// the info panel hides and the hangar model is cleared.
        /// </summary>
        private void SelectDefaultHelicopterInSquadron() {
            if (_helicoptersInSquadron.Count == 0) {
                if (SelectedHelicopter != null) {
                    DeselectHelicopter();
                }
                else {
                    RefreshHelicopterSelection();
                }
                return;
            }
            EnhancedGUIEditorHelicopter defaultSelection = _helicoptersInSquadron[0];
            // When the hangar already shows a model, the squadron entry whose name matches
            // HangarHUD's previous single model name is preferred. Otherwise the first entry is
            // selected.
            if (HangarHUD.Ref.HasModel()) {
                string helicopterName = HangarHUD.Ref.GetPreviousSingleModelName();
                for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                    EnhancedGUIEditorHelicopter helicopterUI = _helicoptersInSquadron[i];
                    if (helicopterUI.HelicopterInfo.name == helicopterName) {
                        defaultSelection = helicopterUI;
                        break;
                    }
                }
            }
            SelectHelicopter(defaultSelection);
        }

        public void SelectHelicopter([NotNull] EnhancedGUIEditorHelicopter helicopter) {
            if (helicopter == null) {
                throw new ArgumentNullException("helicopter");
            }
            // The previous selection keeps its highlight when it is the slot being replaced.
            if (SelectedHelicopter != null) {
                if (SelectedHelicopter != _replaceHelicopterReference) {
                    SelectedHelicopter.SetSelection(false);
                }
            }
            SelectedHelicopter = helicopter;
            if (SelectedHelicopter != null) {
                SelectedHelicopter.SetSelection(true);
            }
            RefreshHelicopterSelection();
        }

        /// <summary>
        /// Does nothing when nothing is selected, so RefreshHelicopterSelection is skipped in that
        /// case.
        /// </summary>
        public void DeselectHelicopter() {
            if (SelectedHelicopter == null) {
                return;
            }
            SelectedHelicopter.SetSelection(false);
            SelectedHelicopter = null;
            RefreshHelicopterSelection();
        }

        /// <summary>
        /// TrySelectedHelicopter runs first so the constructor's trial helicopter follows the
        /// current selection. The panel and the hangar model are then read from the constructor's
        /// helicopter, not from SelectedHelicopter.
        /// </summary>
        public void RefreshHelicopterSelection() {
            TrySelectedHelicopter();
            if (SelectedHelicopter != null) {
                helicopterInfoRoot.SetActive(true);
                // When no info is found, the root stays visible with its earlier texts, but the
                // hangar model is still updated.
                var helicopterInfo = _editingSquadronConstructor.helicopter.GetHelicopterInfo();
                if (helicopterInfo != null) {
                    helicopterInfoName.text = GameData.GetHelicopterName(helicopterInfo.name);
                    helicopterInfoDescription.text = GameData.GetHelicopterHistory(helicopterInfo.name);
                    // Each bar is the statistic divided by helicopterInfoStatisticScale; an Armor
                    // of 65 with the default 130 fills half the bar.
                    float scale = helicopterInfoStatisticScale;
                    helicopterInfoStatisticDurabilityFill.fillAmount = helicopterInfo.Armor / scale;
                    helicopterInfoStatisticSpeedFill.fillAmount = helicopterInfo.Speed / scale;
                    helicopterInfoStatisticAgilityFill.fillAmount = helicopterInfo.Agility / scale;
                    helicopterInfoStatisticClimbRateFill.fillAmount = helicopterInfo.Climb / scale;
                    // The troop bar shows only for helicopters that can carry infantry. Its fill
                    // is the trial helicopter's SoldierAmount divided by 35 (7 gives 0.2), while
                    // the text shows the maximum capacity.
                    if (helicopterInfo.InfantryMaxAmount > 0) {
                        helicopterInfoStatisticTroopFillRoot.SetActive(true);
                        helicopterInfoStatisticTroopNoneRoot.SetActive(false);
                        helicopterInfoStatisticsTroopFill.fillAmount = _editingSquadronConstructor.helicopter.SoldierAmount / 35f;
                        helicopterInfoStatisticsTroopFillText.text = helicopterInfo.InfantryMaxAmount.ToString();
                    } else {
                        helicopterInfoStatisticTroopFillRoot.SetActive(false);
                        helicopterInfoStatisticTroopNoneRoot.SetActive(true);
                    }
                }
                EnhancedGUIEditorViewModel.GetInstance()
                    .SetHangarModel(_editingSquadronConstructor.helicopter);
            }
            else {
                helicopterInfoRoot.SetActive(false);
                EnhancedGUIEditorViewModel.GetInstance()
                    .ClearHangarModel();
            }
        }

        /// <summary>
        /// Passes a trial setup for the selected helicopter to the constructor, or clears it when
        /// nothing is selected. Both the info panel and the point test read this trial helicopter.
        /// </summary>
        private void TrySelectedHelicopter() {
            if (SelectedHelicopter == null) {
                _editingSquadronConstructor.LetsNotTryAnything();
                return;
            }
            EnhancedHelicopterInfo helicopterInfo = SelectedHelicopter.HelicopterInfo;
            string helicopterName = helicopterInfo.name;
            // Variant 1 when the helicopter has any door gunner options, otherwise 0.
            int doorGunnerVariant = helicopterInfo.GetAmountOfDoorGunnerOptions() > 0 ? 1 : 0;
            // Flares need all three conditions: a flares option, a squad generation above 2, and
            // flares opened in progress for this helicopter. A generation 2 squad gets none even
            // when flares are opened.
            var isFlaresOpen = helicopterInfo.HasFlaresOption()
                && _editingSquadronConstructor.GetSquad().Generation > 2 
                && ProgressManager.GetInstance().IsFlareOpen(helicopterName);
            // The camo comes from the player's stored preference for this helicopter name.
            int preferedCamo = GameSettings.GetPreferedCamo(helicopterName);
            _editingSquadronConstructor.LetsTryHelicopter(helicopterInfo.name, 1, doorGunnerVariant, isFlaresOpen, preferedCamo);
        }

        /// <summary>
        /// Clearing both references makes a confirmed add append a new helicopter instead of
        /// replacing one.
        /// </summary>
        public void ShowAddNewHelicopter() {
            _replaceHelicopterReference = null;
            _editHelicopterReference = null;
            SetSquadronEditContext(SquadronEditContext.AddHelicopter);
            SelectDefaultHelicopterToAdd();
        }

        /// <summary>
        /// Selects the squadron entry itself. Because it is also the replacement reference,
        /// choosing a helicopter from the add list later leaves this slot highlighted.
        /// </summary>
        public void ShowReplaceExistingHelicopter([NotNull] EnhancedGUIEditorHelicopter helicopter) {
            if (helicopter == null) {
                throw new ArgumentNullException("helicopter");
            }
            ResetAddAsNewSelection();
            _replaceHelicopterReference = helicopter;
            _editHelicopterReference = null;
            SetSquadronEditContext(SquadronEditContext.AddHelicopter);
            SelectHelicopter(helicopter);
        }

        /// <summary>
        /// Logs an error and returns without changing anything when the entry's helicopter is not
        /// in the constructor's squad. Otherwise it switches to modify mode and passes the data to
        /// the options panel.
        /// </summary>
        public void ShowEditHelicopter([NotNull] EnhancedGUIEditorHelicopter helicopter) {
            if (helicopter == null) {
                throw new ArgumentNullException("helicopter");
            }
            SquadData.HelicopterData helicopterData = GetSquadronHelicopter(helicopter.HelicopterInfo.name);
            if (helicopterData == null) {
                Debug.LogError($"helicopter '{helicopter.HelicopterInfo.name}' is not a part of target squadron.");
                return;
            }
            ResetAddAsNewSelection();
            _replaceHelicopterReference = null;
            _editHelicopterReference = helicopter;
            SetSquadronEditContext(SquadronEditContext.ModifyHelicopter);
            SelectHelicopter(helicopter);
            squadronEditHelicopterOptions.ProvideHelicopterInfo(helicopterData);
        }

        /// <summary>
        /// Rejects undefined enum values, then handles the selection left over from add mode before
        /// showing the panel for the new context.
        /// </summary>
        private void SetSquadronEditContext(SquadronEditContext context) {
            if (!Enum.IsDefined(typeof(SquadronEditContext), context)) {
                throw new InvalidEnumArgumentException("context", (int) context, typeof(SquadronEditContext));
            }
            // Leaving add mode with a selection: going back into add mode clears the earlier pick,
            // and any other context replaces an add-list pick with the default squadron selection,
            // so the info panel shows a squad member.
            SquadronEditContext prev = _activeContext;
            _activeContext = context;
            // Context on add is moved to temporary one on modify.
            if (prev == SquadronEditContext.AddHelicopter && SelectedHelicopter != null) {
                if (context == SquadronEditContext.AddHelicopter) {
                    DeselectHelicopter();
                } else {
                    if (!IsSquadronHelicopterUI(SelectedHelicopter)) {
                        SelectDefaultHelicopterInSquadron();
                    }
                }
            }
            switch (context) {
                case SquadronEditContext.None: {
                    squadronAddHelicopter.SetActive(false);
                    squadronEditHelicopter.SetActive(false);
                    break;
                }
                case SquadronEditContext.AddHelicopter: {
                    squadronAddHelicopter.SetActive(true);
                    squadronEditHelicopter.SetActive(false);
                    break;
                }
                case SquadronEditContext.ModifyHelicopter: {
                    squadronAddHelicopter.SetActive(false);
                    squadronEditHelicopter.SetActive(true);
                    break;
                }
                default: {
                    throw new ArgumentOutOfRangeException(nameof(context), context, null);
                }
            }
        }

        /// <summary>
        /// Accepts the trial helicopter when its price, minus any credit for the replaced
        /// helicopter, fits the remaining room (MaxPoints minus CurrentPoints). For example, with
        /// Max 1000, Current 800 and a new price of 300, replacing a helicopter worth 150 gives
        /// 150, which is within 200. With no replacement 300 exceeds 200 and the localized error is
        /// shown.
        /// </summary>
        private bool TestPoints([CanBeNull] SquadData.HelicopterData replacedHelicopter = null) {
            var creditedPoints = 0;
            if (replacedHelicopter != null) {
                // The credit is priced at the constructor's generation with the replaced
                // helicopter's armament, flares, door gunner variant and soldiers, so it matches
                // that helicopter's share of CurrentPoints.
                creditedPoints = replacedHelicopter.GetPriceWithSoldiers(_editingSquadronConstructor.Generation);
            }
            if (_editingSquadronConstructor.GetCurrentHelicopterPrice() - creditedPoints
                > _editingSquadronConstructor.MaxPoints - _editingSquadronConstructor.CurrentPoints) {
                string message = Localization.Get("Lobby.Squad.NoEnoughPointsToAdd");
                ShowSquadronError(message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when there is no trial helicopter. Failing the point test or a failed add
        /// leaves the editor unchanged.
        /// </summary>
        private void AddSelectedHelicopterAsNew() {
            if (_editingSquadronConstructor.helicopter == null) {
                return;
            }
            if (!TestPoints()) {
                Debug.Log("points not good");
                return;
            }
            // The name is captured before adding because the rebuilds below destroy the UI
            // entries. It is used afterwards to find the new squadron entry.
            string helicopterName = _editingSquadronConstructor.helicopter.GetHelicopterInfo().name;
            if (!_editingSquadronConstructor.AddHelicopterToSquad()) {
                Debug.LogError("failed to add as new");
                return;
            }
            // Both rebuilds clear the selection, and RebuildSquadron then picks a default. The
            // refreshes that follow update the points and info for the new squad.
            RebuildHelicopters();
            RebuildSquadron();
            RefreshSquadronInfo();
            RefreshHelicopterSelection();
            for (var i = 0; i < _helicoptersToAdd.Count; i++) {
                _helicoptersToAdd[i].AdjustContextUsage();
            }
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                _helicoptersInSquadron[i].AdjustContextUsage();
            }
            ReportChangeToSave();
            
            // After the add, the editor returns to no context, selects the helicopter just added
            // and opens its modify panel.
            SetSquadronEditContext(SquadronEditContext.None);
            ResetAddAsNewSelection();
            ReselectNewlyAddedHelicopter(helicopterName);
            if (SelectedHelicopter != null) {
                ShowEditHelicopter(SelectedHelicopter);
            }

            // Runs again on the add list after the context and selection have changed.
            for (var i = 0; i < _helicoptersToAdd.Count; i++) {
                _helicoptersToAdd[i].AdjustContextUsage();
            }
        }

        /// <summary>
        /// Replaces the squadron slot held by the given entry with the constructor's trial
        /// helicopter, crediting the old helicopter's price in the point test.
        /// </summary>
        internal void AddSelectedHelicopterAsReplacement([NotNull] in EnhancedGUIEditorHelicopter helicopterToReplace) {
            if (helicopterToReplace == null) {
                throw new ArgumentNullException("helicopterToReplace");
            }
            if (_editingSquadronConstructor.helicopter == null) {
                return;
            }

            SquadData.HelicopterData referenceHelicopter = null;
            List<SquadData.HelicopterData> helicopters = _editingSquadronConstructor.GetSquadHelicopterList();
            // No break, so the last record with a matching Model is kept. With no match, no credit
            // is given.
            for (var i = 0; i < helicopters.Count; i++) {
                if (helicopters[i].Model == helicopterToReplace.HelicopterInfo.name) {
                    referenceHelicopter = helicopters[i];
                }
            }

            if (!TestPoints(referenceHelicopter)) {
                return;
            }

            // The slot index is the entry's position in _helicoptersInSquadron, which follows the
            // squad's order. An entry outside the squadron throws.
            var slotIndex = -1;
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                if (_helicoptersInSquadron[i] == helicopterToReplace) {
                    slotIndex = i;
                    break;
                }
            }
            if (slotIndex < 0) {
                throw new InvalidOperationException("Failed to get squadron helicopter at given slot.");
            }

            if (!_editingSquadronConstructor.SetHelicopterInSquad(slotIndex)) {
                Debug.LogError("failed to replace");
                return;
            }
            // Uses the same rebuild and refresh sequence as adding, but leaves the edit context
            // unchanged and does not reselect by name.
            RebuildHelicopters();
            RebuildSquadron();
            RefreshSquadronInfo();
            RefreshHelicopterSelection();
            for (var i = 0; i < _helicoptersToAdd.Count; i++) {
                _helicoptersToAdd[i].AdjustContextUsage();
            }
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                _helicoptersInSquadron[i].AdjustContextUsage();
            }
            ReportChangeToSave();
        }

        /// <summary>
        /// Looks the name up in the rebuilt squadron entries and deselects when none matches.
        /// </summary>
        private void ReselectNewlyAddedHelicopter([NotNull] string helicopterName) {
            if (helicopterName == null) {
                throw new ArgumentNullException("helicopterName");
            }
            EnhancedGUIEditorHelicopter helicopter = null;
            for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                EnhancedGUIEditorHelicopter helicopterUI = _helicoptersInSquadron[i];
                if (helicopterUI.HelicopterInfo.name == helicopterName) {
                    helicopter = helicopterUI;
                    break;
                }
            }
            if (helicopter == null) {
                DeselectHelicopter();
            }
            else {
                SelectHelicopter(helicopter);
            }
        }

        /// <summary>
        /// Logs and does nothing for entries outside the squadron. Removal goes by helicopter name,
        /// and on success the same rebuild sequence as adding follows.
        /// </summary>
        internal void RemoveSelectedHelicopterFromSquadron([NotNull] in EnhancedGUIEditorHelicopter helicopter) {
            if (helicopter == null) {
                throw new ArgumentNullException("helicopter");
            }
            if (!IsSquadronHelicopterUI(helicopter)) {
                Debug.Log("not a squadron helicopter");
            } else {
                if (!_editingSquadronConstructor.DeleteHelicopterFromSquad(helicopter.HelicopterInfo.name)) {
                    Debug.LogError("failed to remove squadron helicopter");
                } else {
                    RebuildHelicopters();
                    RebuildSquadron();
                    RefreshSquadronInfo();
                    RefreshHelicopterSelection();
                    for (var i = 0; i < _helicoptersToAdd.Count; i++) {
                        _helicoptersToAdd[i].AdjustContextUsage();
                    }
                    for (var i = 0; i < _helicoptersInSquadron.Count; i++) {
                        _helicoptersInSquadron[i].AdjustContextUsage();
                    }
                    ReportChangeToSave();
                }
            }
        }

        /// <summary>
        /// Marks the squad as unsaved and adds an asterisk to the save button label.
        /// </summary>
        public void ReportChangeToSave() {
            HasUnsavedChanges = true;
            squadronSaveText.text = Localization.Get("Lobby.Squad.Save.SaveButton") + "*";
        }

        /// <summary>
        /// Resets the save state before the empty check, so an empty squad returns with no change
        /// stored and the flag already cleared. The two callers that show the save prompt reject
        /// empty squads first.
        /// </summary>
        public void SaveSquadron() {
            // Everything's saved anyway, so we will need to replace the referenced squad, if any.
            ResetSaveState();
            // Saves a further copy, so PlayerData never holds the constructor's own squad object.
            SquadData editedSquadron = SquadData.CreateCopy(_editingSquadronConstructor.GetSquad());
            editedSquadron.RecalculateRestrictions();
            if (editedSquadron.Helicopters.Count == 0) {
                return;
            }
            // A missing reference, or a replace that reports failure, stores the squad as a new
            // entry.
            bool squadExists = _savedSquadronReference != null;
            bool replaced = squadExists && PlayerData.ReplaceSquad(_savedSquadronReference, editedSquadron);
            if (!squadExists || !replaced) {
                PlayerData.NewSquad(editedSquadron);
            }
            // Pointing at the stored copy makes the next save in this session replace it, newly
            // created squads included.
            _savedSquadronReference = editedSquadron;

            // Try updating squadrons. Multiplayer only.
            EnhancedRoomInfo roomInfo = JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>
                .GetInstance().RoomInfo;
            // A RoomInfo that differs from a freshly constructed EnhancedRoomInfo means a
            // multiplayer room is set, so its squadrons are rebuilt.
            if (!roomInfo.Equals(new EnhancedRoomInfo())) {
                JEMSingletonBehaviour<EnhancedGUIPlayMultiplayerLobby>
                    .GetInstance().TryRebuildSquadrons();
            }
        }

        /// <summary>
        /// Starts a training flight with the trial helicopter's model, armament, door gunner
        /// variant, flares and camo. It does nothing when there is no trial helicopter.
        /// </summary>
        private void RunTestFlightOfSelectedHelicopter() {
            if (_editingSquadronConstructor.helicopter == null) {
                return;
            }

            JEMSingletonBehaviour<EnhancedTrainingFlight>.GetInstance()
                .LaunchTrainingFlight(
                false,
                _editingSquadronConstructor.helicopter.Model,
                _editingSquadronConstructor.helicopter.Armament,
                _editingSquadronConstructor.helicopter.DoorGunnerVariant,
                _editingSquadronConstructor.helicopter.Flares,
                _editingSquadronConstructor.helicopter.CamoNum);
        }

        private void ResetSaveState() {
            HasUnsavedChanges = false;
            squadronSaveText.text = Localization.Get("Lobby.Squad.Save.SaveButton");
        }

        /// <summary>
        /// Hides all three overlays and shows the one for the clicked index; an index outside 0 to
        /// 2 shows none. It then opens add mode.
        /// </summary>
        private void OnSquadronAddNewHelicopterRequest(int index) {
            _squadronHelicopterAddAsNew0Selection.SetActive(false);
            _squadronHelicopterAddAsNew1Selection.SetActive(false);
            _squadronHelicopterAddAsNew2Selection.SetActive(false);
            switch (index) {
                case 0: {
                    _squadronHelicopterAddAsNew0Selection.SetActive(true);
                    break;
                }
                case 1: {
                    _squadronHelicopterAddAsNew1Selection.SetActive(true);
                    break;
                }
                case 2: {
                    _squadronHelicopterAddAsNew2Selection.SetActive(true);
                    break;
                }
            }
            ShowAddNewHelicopter();
        }

        /// <summary>
        /// Rejects a helicopter that is already in the squad, whether adding or replacing. This
        /// includes confirming a replacement while the slot's own entry is still selected.
        /// </summary>
        private void OnContinueAddHelicopter() {
            if (SelectedHelicopter != null && _editingSquadronConstructor.IsHelicopterInSquad(SelectedHelicopter.HelicopterInfo.name)) {
                string message = Localization.Get("Lobby.Squad.Error.HelicopterAlreadyAdded");
                ShowSquadronError(message);
                return;
            }
            if (_replaceHelicopterReference == null) {
                AddSelectedHelicopterAsNew();
            }
            else {
                AddSelectedHelicopterAsReplacement(_replaceHelicopterReference);
            }
        }

        /// <summary>
        /// The save button refuses an empty squadron with a localized error.
        /// </summary>
        private void OnSquadronSaveRequest() {
            if (_editingSquadronConstructor.GetSquad().Helicopters.Count == 0) {
                string message = Localization.Get("Lobby.Squad.Error.SaveEmptySquadron");
                ShowSquadronError(message);
                return;
            }
            SaveSquadron();
        }

        private void OnSquadronRenameRequest() {
            const bool active = true;
            SetSquadronRename(active);
        }

        /// <summary>
        /// Closes at once when there are no unsaved changes. Otherwise only the dialog's save or
        /// discard runs the callback that closes the editor.
        /// </summary>
        private void OnSquadronQuitRequest() {
            OnSquadronEditorQuitRequest(out bool canQuit, () => {
                SetEditorWindow(activeState: false);
            });
            if (canQuit) {
                const bool activeState = false;
                SetEditorWindow(activeState);
            }
        }

        /// <summary>
        /// Discards the result and passes no callback, so save or discard in the dialog only hides
        /// the dialog.
        /// </summary>
        private void OnSquadronEditorQuitRequest() {
            OnSquadronEditorQuitRequest(out _, onContinue: null);
        }

        /// <summary>
        /// Processes editor quit request.
        /// </summary>
        /// <param name="canQuit">If this parameter is true, current context can be closed without an options.</param>
        /// <param name="onContinue">Callback to perform, when all options are selected.</param>
        private void OnSquadronEditorQuitRequest(out bool canQuit, [CanBeNull] Action onContinue) {
            // canQuit stays true unless the dialog is shown. With no unsaved changes, the callback
            // is never stored or called.
            canQuit = true;
            if (HasUnsavedChanges) {
                saveSquadronInfoPanel.SetActive(true, forced: false);
                // The same buttons are reused on every request, so old listeners are removed to
                // keep earlier callbacks from firing.
                saveSquadronInfoApproveButton.onClick.RemoveAllListeners();
                saveSquadronInfoApproveButton.onClick.AddListener(() => {
                    Debug.Log($"we will save");
                    saveSquadronInfoPanel.SetActive(false, forced: false);
                    // An empty squadron stops here with an error, and the callback does not run.
                    if (_editingSquadronConstructor.GetSquad().Helicopters.Count == 0) {
                        const string message = "CAN'T SAVE EMPTY SQUADRON.";
                        ShowSquadronError(message);
                        return;
                    }
                    SaveSquadron();
                    onContinue?.Invoke();
                });
                saveSquadronInfoDiscardButton.onClick.RemoveAllListeners();
                saveSquadronInfoDiscardButton.onClick.AddListener(() => {
                    Debug.Log($"we will discard");
                    saveSquadronInfoPanel.SetActive(false, forced: false);
                    onContinue?.Invoke();
                });
                // Cancel only hides the dialog, and the editor stays open with its changes.
                saveSquadronInfoCancelButton.onClick.RemoveAllListeners();
                saveSquadronInfoCancelButton.onClick.AddListener(() => {
                    Debug.Log($"we will cancel");
                    saveSquadronInfoPanel.SetActive(false, forced: false);
                });
                canQuit = false;
            }
        }

        /// <summary>
        /// Shows the message and rebinds the OK button so that it hides the panel.
        /// </summary>
        public void ShowSquadronError([NotNull] in string errorMessage) {
            if (errorMessage == null) {
                throw new ArgumentNullException("errorMessage");
            }
            squadronErrorPanel.SetActive(true, forced: false);
            squadronErrorText.text = errorMessage;
            squadronErrorOk.onClick.RemoveAllListeners();
            squadronErrorOk.onClick.AddListener(() => {
                squadronErrorPanel.SetActive(false, forced: false);
            });
        }

        /// <summary>
        /// Does nothing while no squad is loaded. Otherwise it refreshes points, the info panel and
        /// the option panels, but does not rebuild the add list.
        /// </summary>
        public void ProgressItemHasBeenReceived() {
            if (_editingSquadronConstructor == null) {
                return;
            }

            RefreshSquadronInfo();
            RefreshHelicopterSelection();

            squadronEditHelicopterOptions.RefreshPanels(silent: false);
        }

        /// <summary>
        /// Opening the rename panel fills the input with the current working name.
        /// </summary>
        public void SetSquadronRename(in bool activeState) {
            squadronRenamePanel.SetActive(activeState, forced: false);
            if (activeState) {
                squadronRenameInput.text = _editingSquadronConstructor.GetSquadName();
            }
        }

        /// <summary>
        /// Trims the input and rejects any name equal to a saved squad's name, including the saved
        /// name of the squad being edited; for example, "Alpha " is trimmed and refused when
        /// "Alpha" exists. On an error the panel stays open.
        /// </summary>
        public void ApplyNewSquadronName() {
            string squadronName = squadronRenameInput.text.Trim();
            for (var i = 0; i < PlayerData.SquadList.Count; i++) {
                if (PlayerData.SquadList[i].Name == squadronName) {
                    string error = Localization.GetFormat("Lobby.Squad.SquadNameAlreadyTaken", squadronName);
                    ShowSquadronError(error);
                    return;
                }
            }
            // Marks the squad as unsaved before the constructor takes the new name.
            ReportChangeToSave();
            _editingSquadronConstructor.NewSquadName(squadronName);
            RefreshSquadronInfo();
            const bool active = false;
            SetSquadronRename(active);
        }

        private void OnSquadronRenameCancel() {
            const bool active = false;
            SetSquadronRename(active);
        }

        private void OnSquadronRenameContinue() {
            ApplyNewSquadronName();
        }

        /// <summary>
        /// Returns null while the editor is closed or before any squad is loaded.
        /// </summary>
        public static SquadConstructor GetConstructor() {
            return GetInstance()._editingSquadronConstructor;
        }
    }
}
