/*
 * Drives a hangar panel that shows one helicopter model's stats and lets the player browse four
 * tabs: armament modifications, carried troops, defensive options (flares and door gunners) and
 * paint schemes. UpdateInfo stores the model, the current choices and an optional
 * SquadConstructor, then rebuilds whichever tab is on. Each tab method destroys the spawned rows
 * and respawns them from prefabs, deciding per row whether it is selected, researched,
 * researchable or affordable. Row clicks change no state here; they forward ids through the
 * delegates set by UpdateCallbacks, so any redraw after a change has to come from UpdateInfo or
 * Refresh. Camo rows that are not owned open one of three popups, whose buttons are wired once in
 * Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HelicopterModificationGUI : MonoBehaviour
{
    public RectTransform rebuildLayoutRoot = null;

    // header
    public Text textHelicopterName = null;
    public GameObject descriptionPanel = null;
    public Text textDescription = null;
    /// <summary>
    /// The four sliders are filled straight from HelicopterInfo stats in UpdateInfo with no
    /// scaling, so their ranges must match the stat ranges.
    /// </summary>
    public Slider HeliArmor = null;
    public Slider HeliSpeed = null;
    public Slider HeliAgility = null;
    public Slider HeliClimb = null;
    public Text InfantryAmountText = null;

    // tabs
    public Toggle buttonMods = null;
    public Toggle buttonTroops = null;
    public Toggle buttonDefense = null;
    public Toggle buttonCamo = null;

    // list of options
    public GameObject listOptionsPanel = null;
    public Transform listOptionsRoot = null;
    public GameObject prefabMod = null;     // used for displaying modification upgrades
    public GameObject prefabIRCM = null;    // used for displaying the IRCM purchasable defense ability (helicopter)
    public GameObject prefabGunners = null; // used for displaying the door gunner purchasable defense ability (helicopter)
    public GameObject prefabCamo = null;
    public GameObject prefabNoDefense = null;
    public GameObject prefabNoCamo = null;

    // screen with adding/removing soldiers
    public GameObject troopOptionsPanel = null;
    public GameObject availableTroopOptionsPanel = null;
    public GameObject noTroopOptionsPanel = null;
    public Text textMaxTroopers = null;
    /// <summary>
    /// Index 0 shows regular soldiers (count only), indexes 1 to 3 map to special soldier types
    /// with the same number, and any later entry is hidden.
    /// </summary>
    public Transform[] troopsList = null;

    /// <summary>
    /// Each popup's Callback receives a bool from its buttons; the listener on that callback is
    /// replaced every time the popup is opened.
    /// </summary>
    public HelicopterWindow.Popup PopupConfirmation = null;
    public HelicopterWindow.Popup PopupNotEnough = null;
    public HelicopterWindow.Popup OpenDLCConfirmation = null;


    /// <summary>
    /// Carries a 1-based modification or door gunner variant, or a paint id where 0 is the default
    /// paint.
    /// </summary>
    public delegate void ReportVariantSelect(int dg);
    public delegate void ReportIRCMSelect(bool value);
    public delegate void ReportSoldierAction(int type, int amount);

    /// <summary>
    /// Assigned at the end of Start, so Refresh does nothing before the first Start has run.
    /// </summary>
    private static HelicopterModificationGUI Instance = null;


    private List<GameObject> lastModifications = new List<GameObject>();

    /// <summary>
    /// Starts empty, so the first UpdateInfo with a model name counts as a model change, loads
    /// helicopterInfo and resets the tabs.
    /// </summary>
    private string model = string.Empty;
    /// <summary>
    /// Used as the current choices when there is no SquadConstructor; camoNum is also the paint
    /// restored after any camo popup closes.
    /// </summary>
    private int modification = 0;
    private bool ircm = false;
    private int doorGunnerVariant = 0;
    private int camoNum = 0;

    /// <summary>
    /// Stays null until UpdateInfo loads a model, and every tab method reads it, so UpdateInfo must
    /// run before any tab toggle fires.
    /// </summary>
    private HelicopterInfo helicopterInfo;

    private SquadConstructor squadConstructor = null;
    /// <summary>
    /// True when UpdateInfo got no SquadConstructor; the panel then only describes the helicopter
    /// and hides the troop and price controls.
    /// </summary>
    private bool onlyShow = true;

    /// <summary>
    /// The click forwarders call these without a null check, except CamoJustPaint, so
    /// UpdateCallbacks must supply them before rows can be clicked.
    /// </summary>
    private ReportVariantSelect ModificationSelect = null;
    private ReportSoldierAction SoldierAdd = null;
    private ReportSoldierAction SoldierRemove = null;
    private ReportVariantSelect DoorGunnerSelect = null;
    private ReportIRCMSelect IRCMSelect = null;
    private ReportVariantSelect CamoSelect = null;
    private ReportVariantSelect CamoJustPaint = null;

    /// <summary>
    /// Hold the item id between opening a camo popup and its answer, because the popup callback
    /// only receives a bool.
    /// </summary>
    private int LastCamoIdResearchRequest;
    private int LastCamoIdBuyRequest;


    /// <summary>
    /// RemoveAllListeners before AddListener leaves each toggle and popup button with a single
    /// listener added from code.
    /// </summary>
    private void Start()
    {
        buttonMods.onValueChanged.RemoveAllListeners();
        buttonMods.onValueChanged.AddListener(val =>
        {
            if (val) SwitchToModifications();
        });

        buttonTroops.onValueChanged.RemoveAllListeners();
        buttonTroops.onValueChanged.AddListener(val =>
        {
            if (val) SwitchToSoldiers();
        });

        buttonDefense.onValueChanged.RemoveAllListeners();
        buttonDefense.onValueChanged.AddListener(val =>
        {
            if (val) SwitchToDefense();
        });
 
        buttonCamo.onValueChanged.RemoveAllListeners();
        buttonCamo.onValueChanged.AddListener(val =>
        {
            if (val) SwitchToCamo();
        });

        // Popup buttons only forward their answer to the popup's Callback; ResearchCamo, BuyCamo
        // and ShowPriceyCamo decide what that answer does.
        PopupConfirmation.ButtonYes.onClick.RemoveAllListeners();
        PopupConfirmation.ButtonYes.onClick.AddListener(() =>
        {
            PopupConfirmation.Callback.Invoke(true);
        });

        PopupConfirmation.ButtonNo.onClick.RemoveAllListeners();
        PopupConfirmation.ButtonNo.onClick.AddListener(() =>
        {
            PopupConfirmation.Callback.Invoke(false);
        });

        OpenDLCConfirmation.ButtonYes.onClick.RemoveAllListeners();
        OpenDLCConfirmation.ButtonYes.onClick.AddListener(() =>
        {
            OpenDLCConfirmation.Callback.Invoke(true);
        });

        OpenDLCConfirmation.ButtonNo.onClick.RemoveAllListeners();
        OpenDLCConfirmation.ButtonNo.onClick.AddListener(() =>
        {
            OpenDLCConfirmation.Callback.Invoke(false);
        });

        // Only the No button of this popup is wired, so its callback always receives false.
        PopupNotEnough.ButtonNo.onClick.RemoveAllListeners();
        PopupNotEnough.ButtonNo.onClick.AddListener(() =>
        {
            PopupNotEnough.Callback.Invoke(false);
        });

        Instance = this;
    }

    public void SetEditMode(bool editMode)
    {
    }

    /// <summary>
    /// Hides the confirmation popup whenever the panel is enabled, so a popup left open does not
    /// reappear.
    /// </summary>
    private void OnEnable()
    {
        PopupConfirmation.Root.SetActiveWithTest(false);
    }

    /// <summary>
    /// Redraws only if the panel is active and the camo tab is on; other tabs are left as they are.
    /// </summary>
    public static void Refresh()
    {
        if (Instance != null && (Instance.gameObject.activeInHierarchy) && Instance.buttonCamo.isOn) Instance.SwitchToCamo();
    }


    /// <summary>
    /// Builds one row per armament variant with ids 1 to armamentAmount; for example armamentAmount
    /// 3 gives rows 1, 2 and 3.
    /// </summary>
    private void SwitchToModifications()
    {
        // clear
        ClearChildren(listOptionsRoot);
        lastModifications.Clear();

        // Passed to the constructor's affordability check for each modification.
        bool isThereHelicopter = (squadConstructor != null) && (squadConstructor.IsHelicopterInSquad(model));

        for (int i = 0, n = helicopterInfo.armamentAmount; i < n; i++)
        {
            GameObject option = prefabMod.Spawn(listOptionsRoot);

            int modificationId = i + 1;
            option.transform.Find("Data").Find("TitlePanel").Find("Text").GetComponent<Text>().text = GameData.GetHelicopterName(model, modificationId);

            // At most one of the three class icons is shown; a class outside these three shows
            // none.
            option.transform.Find("Data").Find("TitlePanel").Find("Attack").gameObject.SetActiveWithTest(helicopterInfo.GetCombatClass(modificationId) == HelicopterInfo.CombatClass.Attack);
            option.transform.Find("Data").Find("TitlePanel").Find("Transport").gameObject.SetActiveWithTest(helicopterInfo.GetCombatClass(modificationId) == HelicopterInfo.CombatClass.Transport);
            option.transform.Find("Data").Find("TitlePanel").Find("Recon").gameObject.SetActiveWithTest(helicopterInfo.GetCombatClass(modificationId) == HelicopterInfo.CombatClass.Reconnaissance);

            option.transform.Find("Data").Find("TextPanel").Find("Text").GetComponent<Text>().text = GameData.GetHelicopterArmament(model, modificationId);

            // Prices are shown only when a SquadConstructor is present.
            option.transform.Find("Data").Find("PicturePanel").Find("PricePanel").gameObject.SetActiveWithTest(squadConstructor != null);
            option.transform.Find("Data").Find("PicturePanel").Find("PricePanel").Find("PriceText").GetComponent<Text>().text = GameData.PriceHelicopter(model, modificationId).ToString();

            bool researched = Singleton<ProgressManager>.Instance.IsModificationOpen(model, modificationId);
            // Research is offered only when playing online, the modification is not yet open, and
            // ProgressManager allows buying it.
            bool canBeResearched = (!PhotonLauncher.Ref.IsOfflinePlay) && (!researched) && Singleton<ProgressManager>.Instance.CanBuyModification(model, modificationId);

            // Without a constructor the row matches the stored modification; with one, the
            // constructor decides.
            bool current = ((squadConstructor == null) && (modificationId == modification)) || ((squadConstructor != null) && squadConstructor.IsModificationCurrent(modificationId));
            bool affordable = (squadConstructor == null) || (squadConstructor.IsModificationAffordable(modificationId, isThereHelicopter));
            
            option.transform.Find("Data").Find("NotePanel").Find("Selected").gameObject.SetActive(current);
            option.transform.Find("Data").Find("TextPanel").Find("Selected").gameObject.SetActive(current);
            // Notes: NotResearched when neither open nor researchable, CanBeResearched when
            // researchable, Pricey when open but not affordable; for example researched true and
            // affordable false shows only Pricey and disables the button.
            option.transform.Find("Data").Find("NotePanel").Find("NotResearched").gameObject.SetActive((!canBeResearched) && (!researched));
            option.transform.Find("Data").Find("NotePanel").Find("CanBeResearched").gameObject.SetActive(canBeResearched);
            option.transform.Find("Data").Find("NotePanel").Find("Pricey").gameObject.SetActive(researched && (!affordable));

            Button optionButton = option.transform.Find("Data").GetComponent<Button>();
            // Disabling the Button component stops clicks without hiding the row; a click only
            // reports the id, it does not research or buy.
            optionButton.enabled = (!current) && affordable && (researched || canBeResearched);
            optionButton.onClick.RemoveAllListeners();
            // The lambda captures the per-iteration modificationId; capturing the shared loop
            // variable i would give every row the value it has after the loop ends.
            optionButton.onClick.AddListener(() =>
            {
                SelectModification(modificationId);
            });
        }

        listOptionsPanel.SetActiveWithTest(true);
        troopOptionsPanel.SetActiveWithTest(false);
    }

    /// <summary>
    /// Has three outcomes: a no-troops panel, a read-only count, or editable per-type rows when a
    /// constructor is present.
    /// </summary>
    private void SwitchToSoldiers()
    {
        // A model that carries no infantry shows only the no-troops panel and stops here.
        if (helicopterInfo.infantryMaxAmount == 0)
        {
            noTroopOptionsPanel.SetActiveWithTest(true);
            availableTroopOptionsPanel.SetActiveWithTest(false);
            listOptionsPanel.SetActiveWithTest(false);
            troopOptionsPanel.SetActiveWithTest(true);

            return;
        }

        // set max amount
        availableTroopOptionsPanel.SetActiveWithTest(true);
        noTroopOptionsPanel.SetActiveWithTest(false);
        textMaxTroopers.text = string.Empty + helicopterInfo.infantryMaxAmount;

        // Child 0 of the available panel always stays visible; the other children are shown only
        // in edit mode.
        for (int i = 0, n = availableTroopOptionsPanel.transform.childCount; i < n; i++)
        {
            if (i == 0) continue;

            availableTroopOptionsPanel.transform.GetChild(i).gameObject.SetActiveWithTest(!(onlyShow || (squadConstructor == null)));
        }

        // In view-only mode troopsList is not touched, so it keeps whatever it showed before.
        if (onlyShow || (squadConstructor == null))
        {
            listOptionsPanel.SetActiveWithTest(false);
            troopOptionsPanel.SetActiveWithTest(true);
            
            return;
        }

        // squad constructor is available
        int j = 0;
        foreach (Transform troop in troopsList)
        {
            if (j == 0) troop.Find("Amount").GetComponent<Text>().text = squadConstructor.GetCurrentRegularSoldiersAmount().ToString();
            else if (j < 4)
            {
                int soldierType = j;
                int current = squadConstructor.GetCurrentSpecialSoldiersAmount(soldierType);
                // Each click adds or removes a whole group of this size; for example a soldier
                // price of 50 and a group of 4 shows 200.
                int addAmount = HelicopterLoader.Ref.GetWarriorsInPrefabAmount(soldierType);
                
                troop.Find("Amount").GetComponent<Text>().text = current.ToString();
                troop.Find("Price").Find("Text").GetComponent<Text>().text = (GameData.PriceSoldier(soldierType) * addAmount).ToString();

                Button buttonAdd = troop.Find("Add").GetComponent<Button>();
                buttonAdd.onClick.RemoveAllListeners();

                // The add button is hidden, not disabled, when another group is not affordable.
                if (squadConstructor.IsAnotherSoldierAffordable(soldierType, addAmount))
                {
                    buttonAdd.gameObject.SetActive(true);
                    buttonAdd.onClick.AddListener(() =>
                    {
                        AddSoldierType(soldierType, addAmount);
                    });
                }
                else buttonAdd.gameObject.SetActive(false);

                Button buttonRemove = troop.Find("Remove").GetComponent<Button>();
                buttonRemove.onClick.RemoveAllListeners();
                // The remove button is always wired but shown only when at least one soldier of
                // this type is aboard.
                buttonRemove.onClick.AddListener(() =>
                {
                    RemoveSoldierType(soldierType, addAmount);
                });

                buttonRemove.gameObject.SetActive(current > 0);
            }
            else
            {
                // Entries past index 3 are hidden and logged each time the tab is built.
                Debug.LogWarning("Disabling temp trooper in constructor: " + j);

                troop.gameObject.SetActive(false);
            }

            j++;
        }


        listOptionsPanel.SetActiveWithTest(false);
        troopOptionsPanel.SetActiveWithTest(true);
    }

    /// <summary>
    /// Spawns an optional flare row and one row per door gunner variant, or a placeholder row if
    /// the model has neither.
    /// </summary>
    private void SwitchToDefense()
    {
        // clear
        ClearChildren(listOptionsRoot);

        // flares (just ircm) and door gunners
        bool defenseNoMods = true;

        // Generation from the constructor, or the model's first listed generation; it sets the
        // flare price.
        int len = (squadConstructor != null) ? squadConstructor.Generation : helicopterInfo.generations[0];
    
        if (helicopterInfo.HasFlaresOption())
        {
            defenseNoMods = false;

            GameObject flareOption = prefabIRCM.Spawn(listOptionsRoot);
            flareOption.transform.Find("Data").Find("PicturePanel").Find("PricePanel").gameObject.SetActiveWithTest(squadConstructor != null);
            flareOption.transform.Find("Data").Find("PicturePanel").Find("PricePanel").Find("PriceText").GetComponent<Text>().text = GameData.PriceFlares(len).ToString();

            // The flare row reads the stored ircm flag even in edit mode, and unlike the other
            // rows its button stays enabled while selected, so a click reports the opposite of the
            // stored flag.
            bool current = ircm;
            
            bool affordable = (squadConstructor != null) ? squadConstructor.IsFlareStateAffordable(true) : true;
            bool researched = Singleton<ProgressManager>.Instance.IsFlareOpen(model);
            bool canBeResearched = (!PhotonLauncher.Ref.IsOfflinePlay) && (!researched) && Singleton<ProgressManager>.Instance.CanBuyFlares(model);

            flareOption.transform.Find("Data").Find("TextPanel").Find("Selected").gameObject.SetActive(current);
            flareOption.transform.Find("Data").Find("NotePanel").Find("Selected").gameObject.SetActive(current);
            flareOption.transform.Find("Data").Find("NotePanel").Find("Pricey").gameObject.SetActive(researched && (!affordable));
            flareOption.transform.Find("Data").Find("NotePanel").Find("NotResearched").gameObject.SetActive((!researched) && (!canBeResearched));
            flareOption.transform.Find("Data").Find("NotePanel").Find("CanBeResearched").gameObject.SetActive(canBeResearched);

            Button optionButton = flareOption.transform.Find("Data").GetComponent<Button>();
            optionButton.enabled = affordable && (researched || canBeResearched);
            optionButton.onClick.RemoveAllListeners();
            optionButton.onClick.AddListener(() =>
            {
                // ircm is read when clicked; it changes only through UpdateInfo.
                SelectIRCMState(!ircm);
            });
        }

        // Door gunner variants are numbered 1 to the option count, matching the ids passed to
        // ProgressManager and the constructor.
        int amountOfDoorGunners = helicopterInfo.GetAmountOfDoorGunnerOptions();
        if (amountOfDoorGunners > 0)
        {
            defenseNoMods = false;

            for (int i = 0, n = amountOfDoorGunners; i < n; i++)
            {
                GameObject dgOption = prefabGunners.Spawn(listOptionsRoot);

                int gunnerVariant = i + 1;

                dgOption.transform.Find("Data").Find("TextPanel").Find("Text").GetComponent<Text>().text = GameData.GetHelicopterDoorGunnerDescription(model, gunnerVariant);
                dgOption.transform.Find("Data").Find("PicturePanel").Find("PricePanel").gameObject.SetActiveWithTest(squadConstructor != null);
                // The price uses the stored modification, not one asked from the constructor.
                dgOption.transform.Find("Data").Find("PicturePanel").Find("PricePanel").Find("PriceText").GetComponent<Text>().text = GameData.PriceDoorGunners(model, modification, gunnerVariant).ToString();

                bool current = (squadConstructor != null) ? squadConstructor.IsDoorGunnerVariantCurrent(gunnerVariant) : gunnerVariant == doorGunnerVariant;

                bool affordable = (squadConstructor != null) ? squadConstructor.IsDoorGunnerVariantAffordable(gunnerVariant, true) : true;
                bool researched = Singleton<ProgressManager>.Instance.IsDoorGunnerOpen(model, gunnerVariant);
                bool canBeResearched = (!PhotonLauncher.Ref.IsOfflinePlay) && (!researched) && Singleton<ProgressManager>.Instance.CanBuyDoorGunner(model, gunnerVariant);

                dgOption.transform.Find("Data").Find("TextPanel").Find("Selected").gameObject.SetActive(current);
                dgOption.transform.Find("Data").Find("NotePanel").Find("Selected").gameObject.SetActive(current);
                dgOption.transform.Find("Data").Find("NotePanel").Find("Pricey").gameObject.SetActive(researched && (!affordable));
                dgOption.transform.Find("Data").Find("NotePanel").Find("NotResearched").gameObject.SetActive((!researched) && (!canBeResearched));
                dgOption.transform.Find("Data").Find("NotePanel").Find("CanBeResearched").gameObject.SetActive(canBeResearched);

                Button optionButton = dgOption.transform.Find("Data").GetComponent<Button>();
                optionButton.enabled = (!current) && affordable && (researched || canBeResearched);
                optionButton.onClick.RemoveAllListeners();
                optionButton.onClick.AddListener(() =>
                {
                    SelectDoorGunner(gunnerVariant);
                });
            }
        }



        // Shown only when the model offers neither flares nor door gunners.
        if (defenseNoMods)
        {
            prefabNoDefense.Spawn(listOptionsRoot);
        }

        listOptionsPanel.SetActiveWithTest(true);
        troopOptionsPanel.SetActiveWithTest(false);
    }

    /// <summary>
    /// Row 0 is the default paint with item id 0, paint id 0 and cost 0; rows after it come from
    /// ProgressManager's list, so a list of 2 gives 3 rows and a null list gives only the default.
    /// </summary>
    private void SwitchToCamo()
    {
        // clear
        ClearChildren(listOptionsRoot);

        // camo options
        int len = (squadConstructor != null) ? squadConstructor.Generation : helicopterInfo.generations[0];
        List<ServerCommon.DataClasses.TechTreePaintScheme> listOfPaintSchemes = Singleton<ProgressManager>.Instance.GetListOfPaintSchemes(model);
        int paintOptionsAmount = 1 + ((listOfPaintSchemes == null) ? 0 : listOfPaintSchemes.Count);
        for (int i = 0, n = paintOptionsAmount; i < n; i++)
        {
            int itemId = 0;
            int paintId = 0;
            int cost = 0;
            if (i > 0)
            {
                itemId = listOfPaintSchemes[i - 1].Id;
                paintId = listOfPaintSchemes[i - 1].PaintId;
                cost = listOfPaintSchemes[i - 1].Cost;
            }

            bool current = (squadConstructor != null) ? squadConstructor.GetCurrentCamo() == paintId : paintId == camoNum;
            
            // Item id 0 counts as always owned, never buyable and never affordable.
            bool researched = itemId == 0 ? true : Singleton<ProgressManager>.Instance.IsPaintOpen(itemId);
            bool canBeBought = itemId == 0 ? false : Singleton<ProgressManager>.Instance.IsPaintBuyable(itemId);
            bool affordable = itemId == 0 ? false : Singleton<ProgressManager>.Instance.IsPaintAffordable(itemId);
            bool canBeUsed = itemId == 0 ? true : researched;

            GameObject camoOption = prefabCamo.Spawn(listOptionsRoot);

            camoOption.transform.Find("Data").Find("TextPanel").Find("Text").GetComponent<Text>().text = GameData.GetCamoDescription(model, paintId);
            // The price shows only for rows that are neither usable nor buyable.
            camoOption.transform.Find("Data").Find("PicturePanel").Find("PricePanel").gameObject.SetActiveWithTest(!canBeUsed && !canBeBought);
            camoOption.transform.Find("Data").Find("PicturePanel").Find("PricePanel").Find("PriceText").GetComponent<Text>().text = cost.ToString();
            camoOption.transform.Find("Data").Find("TextPanel").Find("Selected").gameObject.SetActive(current);
            camoOption.transform.Find("Data").Find("NotePanel").Find("Selected").gameObject.SetActive(current);
            // For an unowned paint exactly one note shows: CanBeResearched if affordable, else
            // CanBeBought if buyable, else NotEnoughToResearch; owned paints show none.
            camoOption.transform.Find("Data").Find("NotePanel").Find("NotEnoughToResearch").gameObject.SetActive((!researched) && (!affordable) && (!canBeBought));
            camoOption.transform.Find("Data").Find("NotePanel").Find("CanBeResearched").gameObject.SetActive((!researched) && affordable);
            camoOption.transform.Find("Data").Find("NotePanel").Find("CanBeBought").gameObject.SetActive((!researched) && (!affordable) && canBeBought);

            Button optionButton = camoOption.transform.Find("Data").GetComponent<Button>();
            // Only the current row is disabled; the other rows stay clickable even when nothing
            // can be bought.
            optionButton.enabled = !current;
            optionButton.onClick.RemoveAllListeners();

            // The first matching case picks the click action: select a usable paint, open the
            // research popup, open the store popup, or show the not-enough popup.
            if ((!current) && (canBeUsed))
            {
                optionButton.onClick.AddListener(() =>
                {
                    SelectCamo(paintId);
                });
            }
            else if ((!researched) && (affordable))
            {
                optionButton.onClick.AddListener(() =>
                {
                    ResearchCamo(itemId, paintId);
                });
            }
            else if ((!researched) && (!affordable) && canBeBought)
            {
                optionButton.onClick.AddListener(() =>
                {
                    BuyCamo(itemId, paintId);
                });
            }
            else if ((!researched) && (!affordable) && (!canBeBought))
            {
                optionButton.onClick.AddListener(() =>
                {
                    ShowPriceyCamo(paintId);
                });
            }
        }

        listOptionsPanel.SetActiveWithTest(true);
        troopOptionsPanel.SetActiveWithTest(false);
    }



    /// <summary>
    /// Stores all incoming choices before rebuilding, because the tab methods read these fields.
    /// </summary>
    public void UpdateInfo(string newModel, int newModification, SquadConstructor newSquadConstructor = null, int newDoorGunnerVariant = 0, bool newIrcm = false, int newCamo = 0)
    {
        onlyShow = (newSquadConstructor == null);

        squadConstructor = newSquadConstructor;
        bool apply = false;
        doorGunnerVariant = newDoorGunnerVariant; 
        ircm = newIrcm;
        modification = newModification;
        camoNum = newCamo;

        // Tabs reset to Modifications only when the model changes; a new modification or loadout
        // keeps the current tab.
        if (model != newModel)
        {
            model = newModel;
            helicopterInfo = GameData.GetHelicopterInfo(model);

            apply = true;
        }

        // The description panel is shown only in view-only mode.
        descriptionPanel.SetActiveWithTest(onlyShow);

        // Name and history follow the stored modification.
        textHelicopterName.text = GameData.GetHelicopterName(model, modification);
        textDescription.text = GameData.GetHelicopterHistory(model, modification);

        HeliArmor.value = helicopterInfo.armor;
        HeliSpeed.value = helicopterInfo.speed;
        HeliAgility.value = helicopterInfo.agility;
        HeliClimb.value = helicopterInfo.climb;

        // Shows a localized count, or a localized none text when the model carries no infantry.
        InfantryAmountText.text = (helicopterInfo.infantryMaxAmount > 0) ? string.Format(Localization.Get("Hangar.AirborneCount"), helicopterInfo.infantryMaxAmount) : Localization.Get("Hangar.AirborneNone"); 

        if (apply)
        {
            // Setting isOn runs the listeners from Start when the value changes, so the mods list
            // may be built here and again below; the rebuild clears first, so the result is the
            // same.
            buttonMods.isOn = true;
            buttonTroops.isOn = false;
            buttonDefense.isOn = false;
            buttonCamo.isOn = false;
        }

        // Only the first tab found on, in this order, is rebuilt.
        if (buttonMods.isOn) SwitchToModifications();
        else if (buttonTroops.isOn) SwitchToSoldiers();
        else if (buttonDefense.isOn) SwitchToDefense();
        else if (buttonCamo.isOn) SwitchToCamo();
    }


    /// <summary>
    /// Destroys every child from last to first; Unity's Destroy takes effect later in the frame, so
    /// childCount does not drop during the loop.
    /// </summary>
    protected void ClearChildren(Transform from)
    {
        for (int i = from.childCount - 1; i >= 0; i--)
        {
            Destroy(from.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Replaces all seven delegates at once; passing null for one makes its forwarder throw when
    /// clicked, except CamoJustPaint, which is checked.
    /// </summary>
    public void UpdateCallbacks(ReportVariantSelect modSelect, ReportSoldierAction soldAdd, ReportSoldierAction soldRem, ReportVariantSelect dgNew, ReportIRCMSelect ircmNew, ReportVariantSelect camoSelect, ReportVariantSelect camoPaint)
    {
        ModificationSelect = modSelect;
        SoldierAdd = soldAdd;
        SoldierRemove = soldRem;
        DoorGunnerSelect = dgNew;
        IRCMSelect = ircmNew;
        CamoSelect = camoSelect;
        CamoJustPaint = camoPaint;
    }

    /// <summary>
    /// The forwarders add nothing of their own and call their delegates without a null check.
    /// </summary>
    private void SelectModification(int modificationId)
    {
        ModificationSelect(modificationId);
    }

    private void AddSoldierType(int soldierType, int addAmount)
    {
        SoldierAdd(soldierType, addAmount);
    }

    private void RemoveSoldierType(int soldierType, int addAmount)
    {
        SoldierRemove(soldierType, addAmount);
    }

    private void SelectDoorGunner(int variant)
    {
        DoorGunnerSelect(variant);
    }

    private void SelectIRCMState(bool value)
    {
        IRCMSelect(value);
    }

    private void SelectCamo(int desiredCamo)
    {
        CamoSelect(desiredCamo);
    }

    /// <summary>
    /// Previews the paint through CamoJustPaint, remembers the item id, hides the other popups and
    /// opens the confirmation popup with the price from ProgressManager.
    /// </summary>
    private void ResearchCamo(int camoId, int paintNum)
    {
        if (CamoJustPaint != null)
        {
            CamoJustPaint(paintNum);
        }

        LastCamoIdResearchRequest = camoId;

        OpenDLCConfirmation.Root.SetActiveWithTest(false);
        PopupNotEnough.Root.SetActiveWithTest(false);
        PopupConfirmation.Root.SetActiveWithTest(true);

        // Replacing the listener keeps a handler from an earlier popup opening from running.
        PopupConfirmation.Callback.RemoveAllListeners();
        PopupConfirmation.Callback.AddListener(new UnityAction<bool>(OnCamoResearchConfirmation));

        int price = Singleton<ProgressManager>.Instance.GetPaintPrice(camoId);
        PopupConfirmation.PriceLabel.text = price.ToString();
        // Index 0 asks GameData for the name with default equipment.
        PopupConfirmation.HeaderLabel.text = string.Format(Localization.Get("Hangar.Popup.Camouflage.Text"), GameData.GetHelicopterName(model, 0)); //0 = default equipment
    }

    /// <summary>
    /// On yes, asks PhotonStarter to buy the remembered item; yes or no, it restores the preview to
    /// camoNum and closes the popup.
    /// </summary>
    private void OnCamoResearchConfirmation(bool letsBuy)
    {
        Debug.LogFormat("HelicopterModificationGUI.OnCamoPurchaseConfirmation({0})", letsBuy);

        if (letsBuy)
        {
            PhotonStarter.Ref.BuyProgressItem(LastCamoIdResearchRequest);
        }

        if (CamoJustPaint != null)
        {
            CamoJustPaint(camoNum);
        }

        PopupConfirmation.Root.SetActiveWithTest(false);
    }

    /// <summary>
    /// The first argument is the item id from SwitchToCamo; it follows the same steps as
    /// ResearchCamo, using the store popup.
    /// </summary>
    private void BuyCamo(int paintId, int paintNum)
    {
        if (CamoJustPaint != null)
        {
            CamoJustPaint(paintNum);
        }

        LastCamoIdBuyRequest = paintId;

        PopupConfirmation.Root.SetActiveWithTest(false);
        PopupNotEnough.Root.SetActiveWithTest(false);
        OpenDLCConfirmation.Root.SetActiveWithTest(true);

        OpenDLCConfirmation.Callback.RemoveAllListeners();
        OpenDLCConfirmation.Callback.AddListener(new UnityAction<bool>(OnCamoBuyConfirmation));

        OpenDLCConfirmation.HeaderLabel.text = string.Format(Localization.Get("Hangar.Popup.FollowToDLC.Title"));
    }

    /// <summary>
    /// On yes, opens an external store page built from the DLC id that ProgressManager gives for
    /// the remembered item, then restores the preview.
    /// </summary>
    private void OnCamoBuyConfirmation(bool letsBuy)
    {
        Debug.LogFormat("HelicopterModificationGUI.OnCamoBuyConfirmation({0})", letsBuy);

        if (letsBuy)
        {
            Application.OpenURL("http://store.steampowered.com/app/" + Singleton<ProgressManager>.Instance.GetPaintDLC(LastCamoIdBuyRequest));
        }

        if (CamoJustPaint != null)
        {
            CamoJustPaint(camoNum);
        }

        OpenDLCConfirmation.Root.SetActiveWithTest(false);
    }

    /// <summary>
    /// Only previews the paint and opens the not-enough popup; nothing is bought or selected.
    /// </summary>
    private void ShowPriceyCamo(int paintNu)
    {
        if (CamoJustPaint != null)
        {
            CamoJustPaint(paintNu);
        }

        Debug.Log("camo to just show " + paintNu);

        PopupConfirmation.Root.SetActiveWithTest(false);
        OpenDLCConfirmation.Root.SetActiveWithTest(false);
        PopupNotEnough.Root.SetActiveWithTest(true);

        PopupNotEnough.Callback.RemoveAllListeners();
        PopupNotEnough.Callback.AddListener(new UnityAction<bool>(OnShowPriceyConfirmation));
    }

    /// <summary>
    /// Restores the preview to the stored camoNum and closes the not-enough popup.
    /// </summary>
    private void OnShowPriceyConfirmation(bool decision)
    {
        if (CamoJustPaint != null)
        {
            CamoJustPaint(camoNum);
        }

        PopupNotEnough.Root.SetActiveWithTest(false);
    }
}
