/*
 * Drives the hangar screen, which either lets the player browse helicopters and start training
 * flights, or, in edit mode, build or change a squad through a SquadConstructor. A caller first
 * runs PrepareForEdit, PrepareForNewSquad or ContinueSavedWithNoCurtain to set the edit state, and
 * OnEnable then builds the helicopter list, the squad cards and the hangar model from that state.
 * Clicks from list items, squad cards, the modification menu and the filter panel go through the
 * constructor. The list, squad cards, cost panel and model are then rebuilt, and the viewing
 * fields hold the configuration currently shown. ReturnToSquadrons saves the working copy into
 * PlayerData only when its price fits the constructor's point limit, and OnDisable clears edit
 * mode, so each edit session needs a new Prepare call.
 */
using UnityEngine;
using UnityEngine.UI;

using Common;

using System.Collections;
using System.Collections.Generic;

using HelicopterWindow;

public class HangarMenuGUI : ContentMenuBase
{
    /// <summary>
    /// Used to open other menus, both on return and after the unsaved-changes popup, and to launch
    /// training flights with the viewed configuration.
    /// </summary>
    public MainMenuGUI                              mainMenu                    = null;

    /// <summary>
    /// OnEnable calls SwitchToSingle on it, passing showCurtain, so the curtain can be skipped once
    /// through ContinueSavedWithNoCurtain.
    /// </summary>
    public AerodromeCameraSwitcher                  cameraSwitcher = null;

    /// <summary>
    /// Set from GameData.GetHelicopterName(model, armament) by UpdateHelicopterInformation and
    /// emptied by ClearHelicopterInformation.
    /// </summary>
    public Text                                     heliName                    = null;
    /// <summary>
    /// Start gives it seven callbacks, for modification, soldier add/remove, door gunner, IRCM,
    /// camo and paint preview. It is activated whenever information is shown and deactivated when
    /// cleared.
    /// </summary>
    public HelicopterModificationGUI                modificationMenu            = null;


    /// <summary>
    /// Parent of the spawned list items, cleared once by PrepareHelicopterList before items for
    /// every listed helicopter are spawned under it.
    /// </summary>
    public Transform                                helicopterList              = null;
    /// <summary>
    /// Spawned once per HelicopterInfo, and must carry a ListHelicopterGUI component, which
    /// AddHelicopterPrefab reads.
    /// </summary>
    public GameObject                               helicopterPrefab            = null;

    [Header("Scrolls")]
    public Button                                   scrollLeft                  = null;
    /// <summary>
    /// The scroll buttons move the list by a tenth of its normalized width per click.
    /// </summary>
    public Button                                   scrollRight                 = null;
    /// <summary>
    /// Its horizontal normalized position is changed by ScrollList and by CenterScrollTo, and held
    /// within 0 to 1 by both.
    /// </summary>
    public ScrollRect                               helicopterListScroll        = null;


    /// <summary>
    /// Holds the squad cards and the add-helicopter placeholder. It is visible only in edit mode,
    /// and RebuildHelicoptersInSquad empties and refills it on each call.
    /// </summary>
    public GameObject                               squadronList                = null;
    /// <summary>
    /// Spawned once per helicopter in the squad, and must carry SquadronHelicopterGUI.
    /// </summary>
    public GameObject                               prefabSquadronHelicopter    = null;
    /// <summary>
    /// Placeholder whose child "Button" with a "Text" child is relabelled and rewired by
    /// RefreshSquadronInfo to add the tried helicopter.
    /// </summary>
    public GameObject                               prefabPossibleHelicopter    = null;

    /// <summary>
    /// Shown only outside edit mode. Its button restarts this menu on a fresh squad.
    /// </summary>
    public GameObject                               createNewSquadronPanel      = null;
    public Button                                   createNewSquadronButton     = null;

    public GameObject                               squadronNamePanel           = null;
    public Text                                     squadronName                = null;
    /// <summary>
    /// Opens the squad setup again for the current constructor, without a cancel callback.
    /// </summary>
    public Button                                   squadronChangeName = null;
    /// <summary>
    /// Element i is shown only when the constructor's Generation equals i + 1, so generation 2
    /// lights element 1 and generation 0 lights none.
    /// </summary>
    public GameObject[]                             squadGeneration             = null;
    /// <summary>
    /// Indexed by nation value. An icon shows only when the nation restriction holds exactly that
    /// one nation.
    /// </summary>
    public GameObject[]                             squadNationIcon             = null;

    public Text                                     squadronCost                = null;
    /// <summary>
    /// Its preferred width is the maximum bar width scaled by price over limit, so overspending
    /// makes it longer than maximumSquadronCost.
    /// </summary>
    public RectTransform                            squadronCostPercent         = null;
    public RectTransform                            maximumSquadronCost         = null;

    public Text                                     squadronBonus               = null;

    public SquadSetupGUI                            squadSetupMenu              = null;

    /// <summary>
    /// The cost text takes this colour while the squad price is within the point limit, and
    /// ColorPriceBad once it goes above.
    /// </summary>
    [SerializeField] private UnityEngine.Color      ColorPriceGood              = Color.white;
    [SerializeField] private UnityEngine.Color      ColorPriceBad               = Color.red;

    [Header("PopUps")]
    public UnityEngine.GameObject    returnPanel = null;
    public UnityEngine.UI.Button     returnButton = null;
    public UnityEngine.UI.Button     cancelButton = null;

    /// <summary>
    /// Yes and No are wired once in Start to invoke Callback with true or false. DecideIfProceedTo
    /// swaps the listener on Callback, so the same buttons serve each question.
    /// </summary>
    public Popup                     UnsavedPopup        = null;
    /// <summary>
    /// Shared by model, modification, flare and door-gunner purchases. Each Show method removes all
    /// listeners on Callback before adding its own, so only the handler for the latest question
    /// runs.
    /// </summary>
    public Popup                     ResearchPopup       = null;


    // training flight button
    public GameObject                trainingFlightMenu;
    /// <summary>
    /// Training flight starts from the base (fromBase true). shootingFlightButton passes false.
    /// Both are ignored in edit mode.
    /// </summary>
    public Button                    trainingFlight;
    public Button                    shootingFlightButton = null;

    // filter panel from Progression Tree
    public RectTransform             FilterPanelBase = null;
    public GameObject                FilterPanelPrefab = null;
    private FilterPanelController    _FilterPanel;
    /// <summary>
    /// Lazily instantiates the filter panel under FilterPanelBase with all nations and generations
    /// on. Any access, including from OnDisable, creates it, so FilterPanelPrefab and
    /// FilterPanelBase must both be assigned.
    /// </summary>
    private FilterPanelController FilterPanel
    {
        get
        {
            if (_FilterPanel == null)
            {
                GameObject panel = GameObject.Instantiate(FilterPanelPrefab, FilterPanelBase, false) as GameObject;
                _FilterPanel = panel.GetComponent<FilterPanelController>();
                _FilterPanel.SetAllNations(true);
                _FilterPanel.SetAllGenerations(true);
            }
            return _FilterPanel;
        }
    }

    /// <summary>
    /// Set in Start and used only by RefreshProgression to reach the live menu from static code.
    /// </summary>
    private static HangarMenuGUI Instance;

    /// <summary>
    /// Once the squad holds a helicopter, nation and generation clicks are dropped, so the squad's
    /// restrictions cannot change under helicopters already chosen.
    /// </summary>
    private bool IgnoreFilterPanelEvents
    {
        get { return squadConstructor != null && squadConstructor.GetSquadHelicopterList().Count > 0; }
    }

    /// <summary>
    /// Set when the player chooses to leave (return, cancel or popup Yes) and cleared on each
    /// OnEnable. While set, HasUnsavedEdits reports false.
    /// </summary>
    private bool          proceedUnsaved;

    // states and switches.
    // editMode is used to check if we want to view list without editing - it prohibits a lot of stuff.
    private bool                                    editMode                    = false;
    /// <summary>
    /// The squad passed to PrepareForEdit, or null for a new squad. ReturnToSquadrons replaces it
    /// with editingSquad on save, and HasUnsavedEdits compares against it.
    /// </summary>
    private SquadData                               savedSquad                  = null;
    private int                                     savedGen                    = 0;
    private int                                     savedNationTeam             = 0;
    /// <summary>
    /// Working squad changed through squadConstructor. OnDisable keeps it while in edit mode, which
    /// lets ContinueSavedWithNoCurtain resume it later.
    /// </summary>
    private SquadData                               editingSquad                = null;
    /// <summary>
    /// Null outside edit mode. RebuildHelicopterList and the filter callbacks choose their branch
    /// on whether it exists.
    /// </summary>
    private SquadConstructor                        squadConstructor            = null;

    // return back to the same menu util.
    private ContentMenuBase                         menuToGetBack               = null;
    /// <summary>
    /// Target held by DecideIfProceedTo until the player answers the unsaved-changes popup.
    /// </summary>
    private ContentMenuBase                         proceedAfterQuestionUnsaved = null;

    /// <summary>
    /// True by default and restored in OnDisable, so a false value from ContinueSavedWithNoCurtain
    /// affects only the next OnEnable.
    /// </summary>
    private bool                                    showCurtain = true;

    /// <summary>
    /// Edits go into a copy made by SquadData.CreateCopy, so the squad passed in stays as it was
    /// until ReturnToSquadrons swaps it out. Generation and nation are read from the squad itself,
    /// and the constructor is built with 0 and -1, the same values ContinueSavedWithNoCurtain uses.
    /// </summary>
    public void PrepareForEdit(SquadData squad, int gen = 0, int nationTeam = 0, ContentMenuBase toGetBack = null)
    {
        editMode           = true;
        savedSquad         = squad;
        savedGen           = squad.Generation;
        savedNationTeam    = squad.NationTeam;
        editingSquad       = SquadData.CreateCopy(squad);
        menuToGetBack      = toGetBack;
        
        squadConstructor   = new SquadConstructor(editingSquad, 0, -1);
        
        FilterPanel.SetInteractable(true);
    }

    /// <summary>
    /// The constructor receives nationTeam - 1, so the default nationTeam 0 gives -1, the value the
    /// existing-squad path passes. The fresh squad comes from PlayerData.ProduceFreshSquad(gen).
    /// </summary>
    public void PrepareForNewSquad(int gen = 0, int nationTeam = 0, ContentMenuBase toGetBack = null)
    {
        editMode           = true;
        savedSquad         = null;
        savedGen           = gen;
        savedNationTeam    = nationTeam;
        editingSquad       = PlayerData.ProduceFreshSquad(gen);
        menuToGetBack      = toGetBack;

        squadConstructor   = new SquadConstructor(editingSquad, gen, nationTeam - 1);
        FilterPanel.SetInteractable(true);
    }

    /// <summary>
    /// Resumes the kept editingSquad with a new constructor. If nothing was kept, only the curtain
    /// is suppressed and the menu opens in browsing mode.
    /// </summary>
    public void ContinueSavedWithNoCurtain()
    {
        showCurtain = false;
        if (editingSquad != null)
        {
            editMode = true;
            squadConstructor = new SquadConstructor(editingSquad, 0, -1);
            FilterPanel.SetInteractable(true);
        }
    }

    private void Start()
    {
        // Set before any callback is wired, so RefreshProgression can reach this menu from then
        // on.
        Instance = this;

        modificationMenu.UpdateCallbacks(WhenModificationSelected, WhenSoldierAdd, WhenSoldierRemove, WhenDoorGunnerSelected, WhenIRCMStateSelected, WhenCamoSelected, WhenCamoJustPaint);
        // OnEnable also calls this, and the prepared flag makes later calls return at once, so the
        // list is built by whichever call comes first.
        PrepareHelicopterList();

        // Each button has its listeners removed before one is added, so it ends up with a single
        // handler.
        returnButton.onClick.RemoveAllListeners();
        returnButton.onClick.AddListener(() => { ReturnToSquadrons(true); });

        trainingFlight.onClick.RemoveAllListeners();
        trainingFlight.onClick.AddListener(() => { TrainingFlightRequested(true); });

        shootingFlightButton.onClick.RemoveAllListeners();
        shootingFlightButton.onClick.AddListener(() => { TrainingFlightRequested(false); });

        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(() => { ReturnToSquadrons(false); });

        scrollLeft.onClick.RemoveAllListeners();
        scrollLeft.onClick.AddListener(() => { ScrollList(-1f); });

        scrollRight.onClick.RemoveAllListeners();
        scrollRight.onClick.AddListener(() => { ScrollList(+1f); });

        squadronChangeName.onClick.RemoveAllListeners();
        squadronChangeName.onClick.AddListener(() => { SquadronSetupEditRequested(); });

        createNewSquadronButton.onClick.RemoveAllListeners();
        createNewSquadronButton.onClick.AddListener(() => { CreateNewSquadronRequested(); });

        UnsavedPopup.ButtonYes.onClick.RemoveAllListeners();
        UnsavedPopup.ButtonYes.onClick.AddListener(() => { UnsavedPopup.Callback.Invoke(true); });

        UnsavedPopup.ButtonNo.onClick.RemoveAllListeners();
        UnsavedPopup.ButtonNo.onClick.AddListener(() => { UnsavedPopup.Callback.Invoke(false); });

        ResearchPopup.ButtonYes.onClick.RemoveAllListeners();
        ResearchPopup.ButtonYes.onClick.AddListener(() => { ResearchPopup.Callback.Invoke(true); });

        ResearchPopup.ButtonNo.onClick.RemoveAllListeners();
        ResearchPopup.ButtonNo.onClick.AddListener(() => { ResearchPopup.Callback.Invoke(false); });
    }

    private void OnEnable()
    {
        // A new opening starts with no leave decision, so HasUnsavedEdits compares the squads
        // again.
        proceedUnsaved = false;

        // Hides the unsaved-changes popup in case it was left open when the menu was closed.
        UnsavedPopup.Root.SetActiveWithTest(false);

        PrepareHelicopterList();

        // Items exist from PrepareHelicopterList, and this pass only sets their visibility and
        // buy/afford state for the current mode.
        RebuildHelicopterList();

        // Squad panels and the return panel appear only while editing. The training flight menu
        // and new-squad panel appear only while browsing.
        squadronList                            .SetActive(editMode);
        returnPanel                             .SetActive(editMode);
        trainingFlightMenu                      .gameObject.SetActive(!editMode);
        squadronNamePanel                       .SetActive(editMode);
        createNewSquadronPanel.SetActive(!editMode);

        if (editMode)
        {
            // For a squad that already holds helicopters, the previously viewed model is selected
            // again when it is in the squad, otherwise a random squad helicopter is.
            if (squadConstructor.GetSquadHelicopterList().Count > 0)
            {
                Debug.Log("existing squadron");
                if (viewingModel != string.Empty && squadConstructor.GetSquadHelicopterList().Exists((h) => h.Model == viewingModel))
                {
                    var item = squadConstructor.GetSquadHelicopterList().Find((h) => h.Model == viewingModel);
                    WhenSquadHelicopterSelected(item);
                }
                else
                {
                    var item = squadConstructor.GetSquadHelicopterList().Random();
                    WhenSquadHelicopterSelected(item);
                }

                squadSetupMenu.Disable();

            }
            else
            {
                // An empty squad opens the setup dialog with a cancel callback, and the
                // information panel and hangar model stay empty until a helicopter is chosen.
                Debug.Log("new squadron");

                RebuildHelicoptersInSquad(squadConstructor.GetSquad());
                RefreshSquadronInfo();

                squadSetupMenu.ShowSetup(ref squadConstructor, SquadSetupDone, SquadSetupChanged, SquadCreationCancelled);

                ClearHelicopterInformation();
                HangarHUD.Ref.UnloadModel();
            }
        }
        else
        {
            // Browsing has no squad, so the references are dropped here even if the last session
            // kept them.
            editingSquad = null;
            savedSquad   = null;

            List<HelicopterInfo> helis = GetListOfHelicopters();

            // try to get the same model as previous time
            HelicopterInfo heli;
            // viewingModel survives between openings, so the list reopens on the last viewed
            // helicopter when it is still listed.
            if (viewingModel != string.Empty && helis.Exists((h) => h.name == viewingModel))
            {
                heli = helis.Find((h) => h.name == viewingModel);
            }
            else
            {
                heli = helis.First();
            }

            viewingModel = heli.name;

            // If the model is not researched and play is online, this opens the research popup
            // rather than showing the model.
            WhenListHelicopterSelected(heli);

            squadSetupMenu.Disable();

            // Waits 0.1 seconds before reading the item's position in its parent and scrolling
            // there.
            StartCoroutine(CenterScrollTo(heli.name,0.1f));
        }
        
        modificationMenu.SetEditMode(editMode);
        cameraSwitcher.SwitchToSingle(showCurtain);
        
        // These subscriptions are removed in OnDisable. ReturnToSquadrons and
        // CreateNewSquadronRequested call OnDisable before OnEnable, so each handler stays
        // subscribed once.
        FilterPanel.OnNationClicked += NationClicked;
        FilterPanel.OnGenerationClicked += GenerationClicked;
    }

    private void OnDisable()
    {
        // Outside edit mode both squads are dropped. In edit mode editingSquad is kept for
        // ContinueSavedWithNoCurtain.
        if (!editMode)
        {
            savedSquad = null;
            editingSquad = null;
            
        }
        editMode               = false;                                                                                                                                                                                          
        showCurtain            = true;
        squadConstructor       = null;
        // Leaves the filter panel interactable and unsubscribes, matching the subscriptions made
        // in OnEnable.
        FilterPanel.SetInteractable(true);
        FilterPanel.OnNationClicked -= NationClicked;
        FilterPanel.OnGenerationClicked -= GenerationClicked;
    }


    /// <summary>
    /// Shows the current viewing configuration again and recomputes list visibility, for example
    /// after research state changes.
    /// </summary>
    public void Refresh()
    {
        if (editMode)
        {
            UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);

            RebuildHelicopterList();
        }
        else
        {
            UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);

            RebuildHelicopterList();
        }
    }

    /// <summary>
    /// Static entry point that refreshes only when a menu instance exists and its GameObject is
    /// active.
    /// </summary>
    public static void RefreshProgression()
    {
        if (Instance != null && Instance.gameObject.activeSelf)
        {
            Instance.Refresh();
        }
    }

    /// <summary>
    /// A new squad counts as unsaved until the player chooses to leave. An edited squad counts as
    /// unsaved only when it differs from the original and is not already in PlayerData.SquadList.
    /// </summary>
    public bool HasUnsavedEdits()
    {
        if (editMode)
        {
            // if proceed button pressed last, then it is impossible to have unsaved changes
            if (proceedUnsaved)
            {
                return false;
            }

            // if this is a new squad
            if (savedSquad == null)
            {
                return true;
            }

            if (!SquadData.AreTheSame(savedSquad, editingSquad))
            {
                return !PlayerData.SquadList.Contains(editingSquad);
            }
        }


        return false;
    }

    /// <summary>
    /// Stores where to go and opens the popup. Navigation happens only in OnUnsavedProceedDecided.
    /// </summary>
    public void DecideIfProceedTo(ContentMenuBase menuToGo)
    {
        proceedAfterQuestionUnsaved = menuToGo;

        UnsavedPopup.Root.SetActiveWithTest(true);
        UnsavedPopup.Callback.RemoveAllListeners();
        UnsavedPopup.Callback.AddListener(OnUnsavedProceedDecided);
    }

    private void OnUnsavedProceedDecided(bool decision)
    {
        if (decision)
        {
            // Set before OpenMenu so that any unsaved-changes check made during the switch finds
            // nothing pending. A No answer only closes the popup.
            proceedUnsaved = true;

            mainMenu.OpenMenu(proceedAfterQuestionUnsaved, true);
        }

        UnsavedPopup.Root.SetActiveWithTest(false);
    }

    private void ScrollList(float dir)
    {
        // Each click moves 0.1 of the normalized range, clamped: from 0.95, a right click gives
        // 1.0 and not 1.05.
        helicopterListScroll.horizontalNormalizedPosition = Mathf.Clamp01(helicopterListScroll.horizontalNormalizedPosition + dir*0.1f);
    }

    /// <summary>
    /// With inTime 0 it waits one frame, otherwise inTime seconds. A model with no list item
    /// scrolls to the start.
    /// </summary>
    private IEnumerator CenterScrollTo(string modelname,float inTime = 0f)
    {
        if (inTime == 0f)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(inTime);
        }


        if (helicoptersInList.Exists((h) => h.GetHelicopterModel() == modelname))
        {
            helicopterListScroll.horizontalNormalizedPosition = helicoptersInList.Find((h) => h.GetHelicopterModel() == modelname).GetHorizontalValueInParent();
        }
        else
        {
            helicopterListScroll.horizontalNormalizedPosition = 0;
        }
    }

    private void SquadCreationCancelled()
    {
        ReturnToSquadrons(false);
    }

    private void ReturnToSquadrons(bool withSave = false)
    {
        Debug.Log("return requested, withSave = " + withSave);
        // Set first so that leaving, whether saved or not, never triggers the unsaved-changes
        // popup.
        proceedUnsaved = true;

        // Saves only when asked to, when the squad is not empty and when its price with soldiers
        // is within MaxPoints. Otherwise the edits are dropped and navigation still happens.
        if (withSave && !editingSquad.IsEmpty)
        {
            float squadPrice = squadConstructor.GetSquad().GetPriceWithSoldiers();
            float maxPoints = squadConstructor.MaxPoints;
            if (squadPrice <= maxPoints)
            {
                if (savedSquad == null)
                {
                    // A squad with no original is added as new, an edited one replaces its
                    // original, and either way it becomes the current squad.
                    PlayerData.NewSquad(editingSquad);
                }
                else
                {
                    PlayerData.ReplaceSquad(savedSquad, editingSquad);
                }

                PlayerData.SetCurrentSquad(editingSquad);
            }
        }

        if (menuToGetBack != null)
        {
            mainMenu.OpenMenu(menuToGetBack, true);
        }
        else
        {
            // With nowhere to go back to, filters reset to all on and the menu restarts through
            // OnDisable and OnEnable. Because OnDisable clears editMode, it reopens in browsing
            // mode.
            FilterPanel.SetAllNations(true);
            FilterPanel.SetAllGenerations(true);
            OnDisable();
            OnEnable();
        }
    }

    private void TrainingFlightRequested(bool fromBase = true)
    {
        // Training flights are launched only while browsing, with the viewed model, modification,
        // door gunner, IRCM and camo.
        if (editMode) return;
        Debug.Log("Hangar TrainingFlightRequested fromBase = " + fromBase + " for " + viewingModel + "." + viewingModification);
        mainMenu.LaunchTrainingFlight(fromBase, viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
    }

    /// <summary>
    /// The setup dialog calls this when done. In edit mode the list and cost panel are rebuilt to
    /// match the constructor's new limits.
    /// </summary>
    public void SquadSetupDone()
    {
        if (editMode)
        {
            RebuildHelicopterList();
            RefreshSquadronInfo();
        }
    }

    public void SquadSetupChanged()
    {
        if (editMode)
        {
            Debug.Log("squad setup changed, rebuilding list");
            RebuildHelicopterList();
            RefreshSquadronInfo();
        }
    }

    public void SquadronSetupEditRequested()
    {
        Debug.Log("SquadronSetupEditRequested");
        squadSetupMenu.ShowSetup(ref squadConstructor, SquadSetupDone, SquadSetupChanged);
    }

    /// <summary>
    /// Runs the disable/enable cycle around PrepareForNewSquad with defaults: generation 0, and
    /// nation team 0, which the constructor receives as -1. menuToGetBack becomes null, so
    /// returning restarts this menu.
    /// </summary>
    public void CreateNewSquadronRequested()
    {
        Debug.Log("SquadronSetupEditRequested");
        OnDisable();
        PrepareForNewSquad();
        OnEnable();
    }

    private bool prepared = false;
    private List<ListHelicopterGUI> helicoptersInList = null;

    /// <summary>
    /// Builds one list item per helicopter from GetListOfHelicopters and runs only once per
    /// component, because prepared is never reset.
    /// </summary>
    private void PrepareHelicopterList()
    {
        if (prepared)
        {
            Debug.Log("PrepareHelicopterList - already prepared");
            return;
        }

        Debug.Log("PrepareHelicopterList");

        int heliModels = HelicopterLoader.Ref.helimodels.Length;

        ClearChildren(helicopterList);

        if (helicoptersInList != null)
        {
            helicoptersInList.Clear();
        }
        else
        {
            helicoptersInList = new List<ListHelicopterGUI>();
        }

        var heliInfos = GetListOfHelicopters();

        foreach(HelicopterInfo hi in heliInfos)
        {
            AddHelicopterPrefab(hi, helicoptersInList);
        }

        prepared = true;
    }

    /// <summary>
    /// In edit mode an item is visible when the constructor allows the model and it is researched
    /// or buyable online. Buyable items show as researchable and unaffordable, and researched ones
    /// take affordability from the constructor. The filter panel is then made to mirror the
    /// constructor's generation and nation restriction.
    /// </summary>
    private void RebuildHelicopterList()
    {
        if (squadConstructor != null)
        {
            helicoptersInList.ForEach(p =>
            {
                string model = p.GetHelicopterModel();
                // Offline, canBuy is always false, so only researched helicopters can appear.
                bool canBuy = ProgressManager.Instance.CanBuyHelicopter(model) && !PhotonLauncher.Ref.IsOfflinePlay;
                bool reseached = ProgressManager.Instance.IsHelicopterOpen(model);
                if (squadConstructor.IsHelicopterPossible(model) && (reseached || canBuy))
                {
                    p.gameObject.SetActiveWithTest(true);
                    if (canBuy)
                    {
                        p.SetupResearchable(true);
                        p.SetupAffordable(false);
                    }
                    else
                    {
                        p.SetupResearchable(false);
                        p.SetupAffordable(squadConstructor.IsHelicopterAffordable(p.GetHelicopterModel()));
                    }
                }
                else
                {
                    p.gameObject.SetActiveWithTest(false); // not in squad or not in present context
                }
            });

            FilterPanel.SetAllGenerations(false);
            // With constructor Generation 0, no generation stays lit in the filter panel.
            if (squadConstructor.Generation > 0) FilterPanel.SetGeneration(squadConstructor.Generation, true);
            FilterPanel.SetAllNations(false);
            squadConstructor.NationRestriction.ForEach(n => FilterPanel.SetNation(n, true));
        }
        else
        {
            
            // While browsing, the filter panel drives the list: a helicopter shows when its
            // generation and nation pass the active filters and it is researched or buyable.
            List<int> allowedNations = FilterPanel.GetActiveNations();
            List<int> allowedGenerations = FilterPanel.GetActiveGenerations();

            helicoptersInList.ForEach((heliGui) =>
            {
                bool isResearchable = ProgressManager.Instance.CanBuyHelicopter(heliGui.GetHelicopterModel()) && !PhotonLauncher.Ref.IsOfflinePlay;
                bool isReseached    = ProgressManager.Instance.IsHelicopterOpen(heliGui.GetHelicopterModel());
                bool isAllowed      = SquadConstructor.HelicopterAllowed(heliGui.heli, allowedGenerations, allowedNations);
                heliGui.gameObject.SetActive(isAllowed && (isResearchable || isReseached));
                heliGui.SetupAffordable(true);
                if (isAllowed)
                {
                    if (isResearchable)
                    {
                        heliGui.SetupResearchable(isResearchable);
                    }
                    else
                    {
                        heliGui.SetupResearchable(false);
                    }
                }
            });

        }

    }

    private void AddHelicopterPrefab(HelicopterInfo hi, List<ListHelicopterGUI> prefabList)
    {
        // Items are spawned inactive, and RebuildHelicopterList decides which ones to show.
        GameObject heliPrefab = helicopterPrefab.Spawn(helicopterList);
        ListHelicopterGUI heliGui = heliPrefab.GetComponent<ListHelicopterGUI>();

        heliGui.SetupHelicopterVisuals(hi, WhenListHelicopterSelected);
        prefabList.Add(heliGui);
        heliPrefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// While editing an empty squad, sets the constructor's nation, drops any tried helicopter,
    /// rebuilds the list, deselects all items and clears the information panel and model. Because
    /// RebuildHelicopterList rewrites the panel's nation flags from NationRestriction, the panel
    /// ends up showing the constructor's view. While browsing, the clicked nation is toggled and
    /// the list refiltered.
    /// </summary>
    private void NationClicked(int nation, bool wasActive)
    {
        if (!IgnoreFilterPanelEvents)
        {
            if (squadConstructor != null)
            {
                squadConstructor.SetInitialNation(nation);
                squadConstructor.LetsNotTryAnything();

                FilterPanel.SetNation(nation, !wasActive);

                RebuildHelicopterList();

                helicoptersInList.ForEach(h => h.Disable());

                RebuildHelicoptersInSquad(squadConstructor.GetSquad());
                RefreshSquadronInfo();

                ClearHelicopterInformation();
                HangarHUD.Ref.UnloadModel();
            }
            else
            {
                FilterPanel.SetNation(nation, !wasActive);

                RebuildHelicopterList();
            }
        }
    }

    /// <summary>
    /// Same flow as NationClicked, applied to the squad generation: in edit mode the panel's
    /// generation flags are rewritten from the constructor's Generation by RebuildHelicopterList.
    /// </summary>
    private void GenerationClicked(int generation, bool wasActive)
    {
        if (!IgnoreFilterPanelEvents)
        {
            if (squadConstructor != null)
            {
                squadConstructor.SetInitialGeneration(generation);
                squadConstructor.LetsNotTryAnything();

                FilterPanel.SetGeneration(generation, !wasActive);

                RebuildHelicopterList();

                helicoptersInList.ForEach(h => h.Disable());

                RebuildHelicoptersInSquad(squadConstructor.GetSquad());
                RefreshSquadronInfo();

                ClearHelicopterInformation();
                HangarHUD.Ref.UnloadModel();
            }
            else
            {
                FilterPanel.SetGeneration(generation, !wasActive);

                RebuildHelicopterList();
            }
        }
    }


    // This is callback for when somebody clicks on canbuy and notopened helicopter in list. This calls popup-menu to check if we wanna buy this fancy helicopter.
    private int LastBuyModelId = 0;
    private void ShowModelResearchPopup(string model)
    {
        LastBuyModelId = ProgressManager.Instance.GetHelicopterId(model);
        ResearchPopup.PriceLabel.text = ProgressManager.Instance.GetHelicopterPrice(LastBuyModelId).ToString();
        // Header is the localized confirmation template filled with the localized name found under
        // "Helicopter.Name." plus GameData.GetHelicopterName(model).
        ResearchPopup.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Helicopter"), Localization.Get(string.Format("Helicopter.Name.{0}",GameData.GetHelicopterName(model))));
        ResearchPopup.Root.SetActiveWithTest(true);
        ResearchPopup.Callback.RemoveAllListeners();
        ResearchPopup.Callback.AddListener(OnModelConfirmation);
    }

    private void OnModelConfirmation(bool letsResearch)
    {
        if (letsResearch)
        {
            // Only Yes sends the purchase. The popup closes on either answer.
            PhotonStarter.Ref.BuyProgressItem(LastBuyModelId);
        }
        LastBuyModelId = 0;
        ResearchPopup.Root.SetActiveWithTest(false);
    }

    // This is callback for when somebody clicks on canbuy and notopened modification in list. This calls popup-menu to check if we wanna buy this fancy modification.
    private int LastBuyModificationId = 0;
    private void ShowModificationResearchPopup(string model, int modificationIndex)
    {
        // The id and price come from the model and modification index, and the header template
        // receives the index itself.
        LastBuyModificationId = ProgressManager.Instance.GetModificationID(model, modificationIndex);
        ResearchPopup.PriceLabel.text = ProgressManager.Instance.GetModificationPrice(model, modificationIndex).ToString();
        ResearchPopup.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Modification"), modificationIndex); ;
        ResearchPopup.Root.SetActiveWithTest(true);
        ResearchPopup.Callback.RemoveAllListeners();
        ResearchPopup.Callback.AddListener(OnModificationConfirmation);
    }

    private void OnModificationConfirmation(bool letsResearch)
    {
        if (letsResearch)
        {
            PhotonStarter.Ref.BuyProgressItem(LastBuyModificationId);
        }
        LastBuyModificationId = 0;
        ResearchPopup.Root.SetActiveWithTest(false);
    }

    // This is callback for when somebody clicks on canbuy and notopened flare in list. This calls popup-menu to check if we wanna buy this flare.
    private int LastFlareId = 0;
    private void ShowFlareResearchPopup(string model)
    {
        // Flare purchase is per model. The price is looked up by the id fetched just before.
        LastFlareId = ProgressManager.Instance.GetFlareID(model);
        ResearchPopup.PriceLabel.text = ProgressManager.Instance.GetFlarePrice(LastFlareId).ToString();
        ResearchPopup.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Flares")); ;
        ResearchPopup.Root.SetActiveWithTest(true);
        ResearchPopup.Callback.RemoveAllListeners();
        ResearchPopup.Callback.AddListener(OnFlareConfirmation);
    }

    private void OnFlareConfirmation(bool letsResearch)
    {
        if (letsResearch)
        {
            PhotonStarter.Ref.BuyProgressItem(LastFlareId);
        }
        LastFlareId = 0;
        ResearchPopup.Root.SetActiveWithTest(false);
    }

    // This is callback for when somebody clicks on canbuy and notopened gunner in list. This calls popup-menu to check if we wanna buy this gunner.
    private int LastGunnerId = 0;
    private void ShowGunnerResearchPopup(string model, int gunnerIndex)
    {
        // Door-gunner variant purchase, keyed by model and variant index like modifications.
        LastGunnerId = ProgressManager.Instance.GetDoorgunnerID(model, gunnerIndex);
        ResearchPopup.PriceLabel.text = ProgressManager.Instance.GetDoorgunnerPrice(model, gunnerIndex).ToString();
        ResearchPopup.HeaderLabel.text = string.Format(Localization.Get("HelicoptersTree.Popup.Confirmation.Doorgunner"), gunnerIndex); ;
        ResearchPopup.Root.SetActiveWithTest(true);
        ResearchPopup.Callback.RemoveAllListeners();
        ResearchPopup.Callback.AddListener(OnGunnerConfirmation);
    }

    private void OnGunnerConfirmation(bool letsResearch)
    {
        if (letsResearch)
        {
            PhotonStarter.Ref.BuyProgressItem(LastGunnerId);
        }
        LastGunnerId = 0;
        ResearchPopup.Root.SetActiveWithTest(false);
    }

    /// <summary>
    /// A model not researched online opens the research popup and changes nothing else. In edit
    /// mode, clicking the model already being tried adds it to the squad. Clicking a different
    /// model tries it with default options.
    /// </summary>
    public void WhenListHelicopterSelected(HelicopterInfo helicopter)
    {
        Debug.Log("clicked on " + helicopter.name);
        if (!ProgressManager.Instance.IsHelicopterOpen(helicopter.name) && !PhotonLauncher.Ref.IsOfflinePlay)
        {
            ShowModelResearchPopup(helicopter.name);
            return;
        }

        if (editMode)
        {
            if (squadConstructor.GetCurrentHelicopterModel() == helicopter.name)
            {
                squadConstructor.AddHelicopterToSquad();
                RebuildHelicopterList();
                WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
            }
            else
            {
                viewingModel = helicopter.name;
                viewingModification = 1;
                // Default options: modification 1, door gunner variant 1 when any options exist
                // else 0, and the camo saved as preferred for the model.
                viewingDoorGunnerVariant = helicopter.GetAmountOfDoorGunnerOptions() > 0 ? 1 : 0;
                // Flares start on only for models with a flare option, in a squad of generation
                // above 2, when flares are researched: a generation 3 squad with flares open gives
                // true, generation 2 gives false.
                viewingIRCM = helicopter.HasFlaresOption() ? squadConstructor.GetSquad().Generation > 2 && ProgressManager.Instance.IsFlareOpen(viewingModel) : false;
                viewingCamo = GameSettings.GetPreferedCamo(viewingModel);

                squadConstructor.LetsTryHelicopter(helicopter.name, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);

                RebuildHelicoptersInSquad(squadConstructor.GetSquad());
                RefreshSquadronInfo();

                helicoptersInList.ForEach(h => h.EnableCurrent(helicopter, squadConstructor.IsCurrentHelicopterPotentiallyAffordable()));

                UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
                UpdateHangarModel();
            }
        }
        else
        {
            // While browsing, clicking the model already shown keeps its current options. Only a
            // new model resets them, judging flares by the model's first listed generation.
            if (helicopter.name != viewingModel)
            {
                viewingModel = helicopter.name;
                viewingModification = 1;
                viewingDoorGunnerVariant = helicopter.GetAmountOfDoorGunnerOptions() > 0 ? 1 : 0;
                viewingIRCM = helicopter.HasFlaresOption() ? helicopter.generations[0] > 2 && ProgressManager.Instance.IsFlareOpen(viewingModel) : false; // yes by default if the model is from gen3+
                viewingCamo = GameSettings.GetPreferedCamo(viewingModel);
            }

            // Marks the clicked item as current, with affordability always false while browsing.
            helicoptersInList.ForEach(h => h.EnableCurrent(helicopter, false));

            UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
            UpdateHangarModel();
        }
    }

    private void UpdateHangarModel()
    {
        HangarHUD.Ref.LoadModel(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
    }

    /// <summary>
    /// Previews a camo on the model without changing viewingCamo, so the next full reload shows the
    /// stored camo again.
    /// </summary>
    private void UpdateHangarPaint(int camoNum)
    {
        HangarHUD.Ref.LoadModel(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, camoNum);
    }

    /// <summary>
    /// Cached sorted list, built on the first call and reused for the life of the component.
    /// </summary>
    private List<HelicopterInfo> preparedList = null;

    /// <summary>
    /// Hidden models are listed only in the editor or for a Steam id marked as a developer's. Sort
    /// order is nation, then manufacturer, then first listed generation, then year, each ascending
    /// except for the zero cases.
    /// </summary>
    private List<HelicopterInfo> GetListOfHelicopters()
    {
        if (preparedList == null)
        {
            var HListWas = HelicopterLoader.Ref.helimodels;
            List<HelicopterInfo> hList = new List<HelicopterInfo>();

            for (int i = 0; i < HListWas.Length; i++)
            {
                HelicopterInfo heli = HListWas[i].GetComponent<HelicopterInfo>();
                if (heli.IsHidden())
                {
                    if (Application.isEditor || PhotonStarter.Ref.IsCurrentSteamIdBelongsToDev())
                    {
                        hList.Add(heli);
                    }
                }
                else
                {
                    hList.Add(heli);
                }
            }

             hList.Sort((hA, hB) =>
                 {
                     // helicopter generations arent weighted. We need to check if first generation is the first 
                     // then they are equal, then compare year
                     if ((int)hA.nation == (int)hB.nation)
                     {
                         int manufacturerA = (int)hA.manufacturer;
                         int manufacturerB = (int)hB.manufacturer;
                         if (manufacturerA == manufacturerB)
                         {
                             int genAfirst = hA.generations.First();
                             int genBfirst = hB.generations.First();
                             if (genAfirst == genBfirst)
                             {
                                 if (hA.year == hB.year)
                                 {
                                     return 0;
                                 }
                                 else
                                 {
                                     return hA.year > hB.year ? 1 : -1;
                                 }
                             }
                             else
                             {
                                 return genAfirst > genBfirst ? 1 : -1;
                             }
                         }
                         else
                         {
                             // Manufacturer 0 sorts after all others: manufacturers 0 and 2 order
                             // 2 first, while 1 and 3 order 1 first.
                             return manufacturerA == 0 ? 1 : manufacturerB == 0 ? -1 : manufacturerA < manufacturerB ? -1 : 1;
                         }
                     }
                     else
                     {
                         // Nation 0 is ordered ahead; other nations sort ascending by value.
                         return (int)hA.nation == 0 ? -1 : (int)hB.nation == 0 ? 1 : (int)hA.nation < (int)hB.nation ? -1 : 1;
                     }
                 }
            );


            preparedList = hList;
        }

        return preparedList;
    }

    /// <summary>
    /// Cards matching squad.Helicopters in order, refilled by RebuildHelicoptersInSquad and used to
    /// mark selection and delete buttons.
    /// </summary>
    private List<SquadronHelicopterGUI> helicoptersInSquad = new List<SquadronHelicopterGUI>();

    /// <summary>
    /// Replaces every card with a new one per squad helicopter. The add placeholder is spawned only
    /// while the squad has fewer than 3 helicopters and the tried one may be affordable.
    /// </summary>
    private void RebuildHelicoptersInSquad(SquadData squad)
    {
        ClearChildren(squadronList.transform);

        helicoptersInSquad.Clear();

        foreach (SquadData.HelicopterData heli in squad.Helicopters)
        {
            helicoptersInSquad.Add(NewSquadHelicopterGUI(squad, heli));
        }

        // add helicopter button replaced by this
        if (squad.Helicopters.Count < 3 && squadConstructor.IsCurrentHelicopterPotentiallyAffordable())
        {
            addHelicopter = prefabPossibleHelicopter.Spawn(squadronList.transform).transform;
        }
        else
        {
            if (addHelicopter != null)
            {
                Destroy(addHelicopter.gameObject);
            }
            addHelicopter = null;
        }
    }

    /// <summary>
    /// Current add placeholder, or null. RefreshSquadronInfo labels and wires its button when
    /// present.
    /// </summary>
    private Transform addHelicopter = null;
    
    private SquadronHelicopterGUI NewSquadHelicopterGUI(SquadData squad, SquadData.HelicopterData heli)
    {
        var heliPrefab = prefabSquadronHelicopter.Spawn(squadronList.transform);
        SquadronHelicopterGUI heliGui = heliPrefab.GetComponent<SquadronHelicopterGUI>();

        heliGui.SetupHelicopterVisuals(squad, heli, WhenSquadHelicopterSelected);

        return heliGui;
    }

    /// <summary>
    /// In edit mode, selecting a card whose model is not the tried one tries that model with
    /// modification 1, no gunner, no flares and camo 0. The viewing fields are then copied from the
    /// card's own data, so the panel and model show the squad helicopter's actual configuration.
    /// </summary>
    public void WhenSquadHelicopterSelected(SquadData.HelicopterData heli)
    {
        if (editMode && squadConstructor.GetCurrentHelicopterModel() != heli.Model)
        {
            squadConstructor.LetsTryHelicopter(heli.Model, 1, 0,false,0);
        }

        RebuildHelicoptersInSquad(squadConstructor.GetSquad());
        RefreshSquadronInfo();

        // Deselects all visible list items so only the chosen squad card appears selected, with
        // its delete button wired.
        helicoptersInList.ForEach(h => { if (h.gameObject.activeSelf) h.Disable(); });
        helicoptersInSquad.ForEach(h =>
        {
            h.EnableSelectedIcon(heli);
            h.EnableDeleteButton(heli, WhenSquadHelicopterDelete);
        });

        viewingModel = heli.Model;
        viewingModification = heli.Armament;
        viewingDoorGunnerVariant = heli.DoorGunnerVariant;
        viewingIRCM = heli.Flares;
        viewingCamo = heli.CamoNum;

        UpdateHelicopterInformation(heli);
        UpdateHangarModel();
    }

    /// <summary>
    /// Wired to the placeholder button: adds the tried helicopter, refreshes the list and selects
    /// the new squad entry.
    /// </summary>
    public void WhenCurrentHelicopterAdd()
    {
        if (squadConstructor.IsTryingHelicopter())
        {
            squadConstructor.AddHelicopterToSquad();
            RebuildHelicopterList();
            WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
        }
    }

    /// <summary>
    /// After removal the tried helicopter is dropped. A random remaining helicopter is selected, or
    /// with none left the panels and model are cleared.
    /// </summary>
    public void WhenSquadHelicopterDelete(SquadData.HelicopterData heli)
    {
        squadConstructor.DeleteHelicopterFromSquad(heli.Model);
        squadConstructor.LetsNotTryAnything();

        RebuildHelicopterList();

        if (squadConstructor.GetSquadHelicopterList().Count > 0)
        {
            var item = squadConstructor.GetSquadHelicopterList().Random();
            WhenSquadHelicopterSelected(item);
        }
        else
        {
            RebuildHelicoptersInSquad(squadConstructor.GetSquad());
            RefreshSquadronInfo();

            ClearHelicopterInformation();
            HangarHUD.Ref.UnloadModel();
        }
    }

    public void UpdateHelicopterInformation(SquadData.HelicopterData heli)
    {
        UpdateHelicopterInformation(heli.Model, heli.Armament, heli.DoorGunnerVariant, heli.Flares, heli.CamoNum);
    }
    
    /// <summary>
    /// Passes squadConstructor, null while browsing, to the modification menu along with the
    /// configuration to show.
    /// </summary>
    public void UpdateHelicopterInformation(string model, int armament, int doorGunner = 0, bool ircm = false, int camo = 0)
    {
        modificationMenu.gameObject.SetActive(true);
        modificationMenu.UpdateInfo(model, armament, squadConstructor, doorGunner, ircm, camo);
        heliName.text = GameData.GetHelicopterName(model, armament);
    }

    public void ClearHelicopterInformation()
    {
        modificationMenu.gameObject.SetActive(false);
        heliName.text = string.Empty;
    }

    /// <summary>
    /// Configuration currently shown and loaded into the hangar. viewingModel persists across
    /// openings so OnEnable can select it again.
    /// </summary>
    private string viewingModel = string.Empty;
    private int viewingModification = 1;
    private int viewingDoorGunnerVariant = 0;
    private bool viewingIRCM = false;
    private int viewingCamo = 0;

    /// <summary>
    /// Unresearched modifications online open the research popup and leave the state unchanged. In
    /// edit mode, a change to a squad helicopter refreshes through WhenSquadHelicopterSelected,
    /// while a change to a candidate rebuilds the squad cards, list marks, panel and model
    /// directly. While browsing, only the panel and model update.
    /// </summary>
    public void WhenModificationSelected(int modId)
    {
        if (!PhotonLauncher.Ref.IsOfflinePlay && !ProgressManager.Instance.IsModificationOpen(viewingModel, modId))
        {
            ShowModificationResearchPopup(viewingModel, modId);
            return;
        }

        viewingModification = modId;

        if (editMode && squadConstructor.IsTryingHelicopter())
        {
            squadConstructor.LetsTryModification(modId);
            if (squadConstructor.IsCurrentHelicopterFromSquad())
            {
                WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
            }
            else
            {
                RebuildHelicoptersInSquad(squadConstructor.GetSquad());
                RefreshSquadronInfo();

                helicoptersInList.ForEach(h => h.EnableCurrent(squadConstructor.GetCurrentHelicopter().GetHelicopterInfo(), squadConstructor.IsCurrentHelicopterPotentiallyAffordable()));

                UpdateHelicopterInformation(squadConstructor.GetCurrentHelicopter());
                UpdateHangarModel();
            }

        }
        else
        {
            UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
            UpdateHangarModel();
        }
    }


    /// <summary>
    /// Same flow as WhenModificationSelected, for the door-gunner variant and its research check.
    /// </summary>
    public void WhenDoorGunnerSelected(int variant)
    {
        if (!PhotonLauncher.Ref.IsOfflinePlay && !ProgressManager.Instance.IsDoorGunnerOpen(viewingModel, variant))
        {
            ShowGunnerResearchPopup(viewingModel, variant);
            return;
        }

        viewingDoorGunnerVariant = variant;

        if (editMode && squadConstructor.IsTryingHelicopter())
        {
            squadConstructor.LetsTryDoorGunnerVariant(viewingDoorGunnerVariant);
            if (squadConstructor.IsCurrentHelicopterFromSquad())
            {
                WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
            }
            else
            {
                RebuildHelicoptersInSquad(squadConstructor.GetSquad());
                RefreshSquadronInfo();

                helicoptersInList.ForEach(h => h.EnableCurrent(squadConstructor.GetCurrentHelicopter().GetHelicopterInfo(), squadConstructor.IsCurrentHelicopterPotentiallyAffordable()));

                UpdateHelicopterInformation(squadConstructor.GetCurrentHelicopter());
                UpdateHangarModel();
            }

        }
        else
        {
            UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
            UpdateHangarModel();
        }
    }

    public void WhenIRCMStateSelected(bool val)
    {
        // Only turning flares on needs research. Turning them off always goes through.
        if (val && !PhotonLauncher.Ref.IsOfflinePlay && !ProgressManager.Instance.IsFlareOpen(viewingModel))
        {
            ShowFlareResearchPopup(viewingModel);
            return;
        }

        viewingIRCM = val;

        if (editMode && squadConstructor.IsTryingHelicopter())
        {
            squadConstructor.LetsTryFlareState(viewingIRCM);
            if (squadConstructor.IsCurrentHelicopterFromSquad())
            {
                WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
            }
            else
            {
                RebuildHelicoptersInSquad(squadConstructor.GetSquad());
                RefreshSquadronInfo();

                helicoptersInList.ForEach(h => h.EnableCurrent(squadConstructor.GetCurrentHelicopter().GetHelicopterInfo(), squadConstructor.IsCurrentHelicopterPotentiallyAffordable()));

                UpdateHelicopterInformation(squadConstructor.GetCurrentHelicopter());
                UpdateHangarModel();
            }

        }
        else
        {
            UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
            UpdateHangarModel();
        }
    }

    /// <summary>
    /// Camo has no research check, and the choice is saved as the model's preferred camo after
    /// every selection, in either mode, so new selections of that model start with it.
    /// </summary>
    public void WhenCamoSelected(int camo)
    {
        viewingCamo = camo;

        if (editMode && squadConstructor.IsTryingHelicopter())
        {
            squadConstructor.LetsTryCamoVariant(camo);
            if (squadConstructor.IsCurrentHelicopterFromSquad())
            {
                WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
            }
            else
            {
                UpdateHelicopterInformation(squadConstructor.GetCurrentHelicopter());
                UpdateHangarModel();
            }
        }
        else
        {
            UpdateHelicopterInformation(viewingModel, viewingModification, viewingDoorGunnerVariant, viewingIRCM, viewingCamo);
            UpdateHangarModel();
        }

        GameSettings.SavePreferedCamo(viewingModel, viewingCamo);
    }

    /// <summary>
    /// Paint preview from the modification menu. The choice is kept only through WhenCamoSelected.
    /// </summary>
    public void WhenCamoJustPaint(int camoNum)
    {
        UpdateHangarPaint(camoNum);
    }

    public void WhenSoldierAdd(int type, int amount)
    {
        // Soldiers change only on a helicopter being tried in edit mode. Reselecting it refreshes
        // the cost panel and cards.
        if (editMode && squadConstructor.IsTryingHelicopter())
        {
            squadConstructor.LetsAddAnotherSoldier(type, amount);
            WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
        }
    }

    public void WhenSoldierRemove(int type, int amount)
    {
        if (editMode && squadConstructor.IsTryingHelicopter())
        {
            squadConstructor.LetsRemoveSoldier(type, amount);
            WhenSquadHelicopterSelected(squadConstructor.GetCurrentHelicopter());
        }
    }

    /// <summary>
    /// Fills the squad panel from the constructor: name, cost text and colour, cost bar, respawn
    /// bonus text, add button label, and generation and nation icons.
    /// </summary>
    private void RefreshSquadronInfo()
    {
        squadronName.text = squadConstructor.GetSquadName().ToUpper();

        float squadPrice = squadConstructor.GetSquad().GetPriceWithSoldiers();
        float maxPoints = squadConstructor.MaxPoints;
        squadronCost.text = string.Format(Localization.Get("Lobby.Constructor.SquadPanel.SquadPointsFull"), squadPrice, maxPoints);
        bool priceOk = squadPrice <= maxPoints;
        squadronCost.color = (priceOk ? ColorPriceGood : ColorPriceBad);
        returnButton.interactable = priceOk;

        // Example: price 80, limit 100 and a 200-wide maximum bar give width 160. Price 120 gives
        // 240, red text and a disabled return button.
        squadronCostPercent.GetComponent<LayoutElement>().preferredWidth = (maximumSquadronCost.rect.width * squadPrice) / maxPoints;

        float utilization = squadConstructor.GetSquad().GetPointUtilization();

        // Lower point utilization earns the respawn bonus text: below BIG_BONUS_REPAIR_LIMIT the
        // big one, else below BONUS_REPAIR_LIMIT the normal one, otherwise none.
        if (utilization < SquadData.BIG_BONUS_REPAIR_LIMIT)
        {
            squadronBonus.text = Localization.Get("Lobby.Constructor.SquadPanel.RespawnBigBonus");
        }
        else if (utilization < SquadData.BONUS_REPAIR_LIMIT)
        {
            squadronBonus.text = Localization.Get("Lobby.Constructor.SquadPanel.RespawnBonus");
        }
        else
        {
            squadronBonus.text = string.Empty;
        }

        if (addHelicopter != null)
        {
            // The label shows the localized name and price of the helicopter being tried. The
            // listener is replaced on every refresh so only one add handler stays attached.
            addHelicopter.Find("Button").Find("Text").GetComponent<Text>().text = string.Format(Localization.Get("Lobby.Constructor.SquadHelicopter.Add"),
                Localization.Get("Helicopter.Name." + squadConstructor.GetCurrentHelicopterModel()), squadConstructor.GetCurrentHelicopterPrice());
            addHelicopter.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();
            addHelicopter.Find("Button").GetComponent<Button>().onClick.AddListener(() => WhenCurrentHelicopterAdd());
        }

        for (int gen = 0, cnt = squadGeneration.Length; gen < cnt; gen++)
        {
            if (squadConstructor.Generation == gen + 1)
            {
                squadGeneration[gen].SetActive(true);
            }
            else
            {
                squadGeneration[gen].SetActive(false);
            }
        }

        // Icon index equals nation value, so a restriction of just nation 1 shows only element 1,
        // and any wider restriction shows none.
        for (int nation = 0, cnt = squadNationIcon.Length; nation < cnt; nation++)
        {
            squadNationIcon[nation].SetActive(squadConstructor.NationRestriction.Count == 1 && squadConstructor.NationRestriction.Contains(nation));
        }
    }
}
