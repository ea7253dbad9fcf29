/*
 * Drives the hangar panel for one helicopter model: it shows the model's stats and four option
 * tabs, which are armament modifications, troops, defensive equipment and paint schemes.
 * UpdateInfo stores the model, the current choices and an optional SquadConstructor, fills the
 * header and stat sliders, then rebuilds whichever tab toggle is on. Each toggle's listener
 * rebuilds its own tab. Clicks on cards do not change state here; they are forwarded through the
 * delegates passed to UpdateCallbacks. Camouflage cards can instead open one of three popups,
 * whose Yes/No buttons are wired to their Callback events in Start, and a static Instance lets
 * Refresh rebuild the camo tab from elsewhere.
 */
namespace CombatHelicopters.GUI.Lobby.Hangar
{
    using System.Collections.Generic;
    using CombatHelicopters.Common;
    using CombatHelicopters.Enhanced.GUI.Lobby;
    using CombatHelicopters.HeliborneCommon.Utils;
    using CombatHelicopters.Photon;
    using ServerCommon.DataClasses;
    
    using JEM.Unity.Common;
    
    using CombatHelicopters.HUD;
    using CombatHelicopters.WorldCommon.Managers;
    
    using UnityEngine;
    using UnityEngine.UI;
    
    /// <summary>
    /// Start, the tab builders and the popup code read the serialized references without null
    /// checks, so every field used below must be assigned in the scene.
    /// </summary>
    public class HelicopterModificationGUI : MonoBehaviour
    {
        /// <summary>
        /// Receives a 1-based number: a modification id, a door gunner variant, or a paint id,
        /// where 0 is the default paint.
        /// </summary>
        public delegate void ReportVariantSelect(int variant);

        /// <summary>
        /// type is the soldier slot 1 to 3 used in SwitchToSoldiers; amount is the batch size added
        /// or removed by one click.
        /// </summary>
        public delegate void ReportSoldierAction(int type, int amount);

        /// <summary>
        /// value is the requested IRCM state; the defense card passes the negation of the current
        /// ircm field, so one click acts as a toggle.
        /// </summary>
        public delegate void ReportIRCMSelect(bool value);

        public RectTransform rebuildLayoutRoot;

        public Text textHelicopterName;

        public GameObject descriptionPanel;

        public Text textDescription;

        /// <summary>
        /// Set straight from helicopterInfo in UpdateInfo, so each slider's min and max in the
        /// scene decide how the raw stat value is drawn.
        /// </summary>
        public Slider HeliArmor;

        public Slider HeliSpeed;

        public Slider HeliAgility;

        public Slider HeliClimb;

        /// <summary>
        /// Shows either the localized troop count or the localized "none" text, depending on
        /// InfantryMaxAmount.
        /// </summary>
        public Text InfantryAmountText;

        // Toggles
        public Toggle buttonMods;

        public Toggle buttonTroops;

        public Toggle buttonDefense;

        public Toggle buttonCamo;

        /// <summary>
        /// Exactly one of listOptionsPanel and troopOptionsPanel is active after any tab is built:
        /// the modification, defense and camo tabs use the list, and the troops tab uses the troop
        /// panel.
        /// </summary>
        public GameObject listOptionsPanel;

        /// <summary>
        /// Parent of every spawned card; ClearChildren empties it before the modification, defense
        /// and camo tabs rebuild.
        /// </summary>
        public Transform listOptionsRoot;

        /// <summary>
        /// Card contents are reached by child paths such as Data/NotePanel/Selected and
        /// Data/PicturePanel/PricePanel, so every card prefab must contain the paths its tab looks
        /// up.
        /// </summary>
        public GameObject prefabMod;

        public GameObject prefabIRCM;

        public GameObject prefabGunners;

        public GameObject prefabCamo;

        /// <summary>
        /// Spawned on its own when the helicopter has neither a flare option nor any door gunner
        /// option.
        /// </summary>
        public GameObject prefabNoDefense;

        public GameObject prefabNoCamo;

        public GameObject troopOptionsPanel;

        /// <summary>
        /// Child 0 is always left as it is; every later child is shown only while a squad is being
        /// edited.
        /// </summary>
        public GameObject availableTroopOptionsPanel;

        public GameObject noTroopOptionsPanel;

        public Text textMaxTroopers;

        /// <summary>
        /// Position matters: entry 0 is regular soldiers, entries 1 to 3 are special soldier types,
        /// and any further entries are hidden with a warning.
        /// </summary>
        public Transform[] troopsList;

        /// <summary>
        /// Opened by ResearchCamo to confirm spending on a paint scheme.
        /// </summary>
        public HelicopterWindow.Popup PopupConfirmation;

        /// <summary>
        /// Opened by ShowPriceyCamo when a paint can be neither researched nor bought.
        /// </summary>
        public HelicopterWindow.Popup PopupNotEnough;

        /// <summary>
        /// Opened by BuyCamo to ask whether to go to the paint's DLC store page.
        /// </summary>
        public HelicopterWindow.Popup OpenDLCConfirmation;
        /// <summary>
        /// Set in Start, so it points at the most recently started panel and stays null until one
        /// has started.
        /// </summary>
        private static HelicopterModificationGUI Instance;

        private List<GameObject> lastModifications = new List<GameObject>();

        /// <summary>
        /// The current 1-based modification. It marks the selected card only when there is no squad
        /// constructor, and it always feeds the door gunner price.
        /// </summary>
        private int modification;

        private bool ircm;

        /// <summary>
        /// Door gunner cards are numbered from 1, so the default of 0 matches no card.
        /// </summary>
        private int doorGunnerVariant;

        /// <summary>
        /// The paint that is actually applied; every popup callback passes it to CamoJustPaint to
        /// undo a preview.
        /// </summary>
        private int camoNum;

        /// <summary>
        /// Compared with the incoming model in UpdateInfo; helicopterInfo is reloaded and the tabs
        /// are reset only when they differ.
        /// </summary>
        private string model = "";

        /// <summary>
        /// The tab builders read this without a check, so UpdateInfo must have run before any tab
        /// is shown.
        /// </summary>
        private EnhancedHelicopterInfo helicopterInfo;

        /// <summary>
        /// Null means a read-only view. When it is set, prices, selection and affordability come
        /// from it instead of the local fields.
        /// </summary>
        private SquadConstructor squadConstructor;

        /// <summary>
        /// True exactly when UpdateInfo received no squad constructor; it hides the troop editing
        /// controls and shows the description panel.
        /// </summary>
        private bool onlyShow;

        /// <summary>
        /// The selection delegates are invoked without null checks, so UpdateCallbacks must run
        /// before any card can be clicked; only CamoJustPaint is checked.
        /// </summary>
        private ReportVariantSelect ModificationSelect;

        private ReportSoldierAction SoldierAdd;

        private ReportSoldierAction SoldierRemove;

        private ReportVariantSelect DoorGunnerSelect;

        private ReportIRCMSelect IRCMSelect;

        private ReportVariantSelect CamoSelect;

        /// <summary>
        /// Previews a paint. It is called with the candidate paint when a popup opens and with
        /// camoNum when that popup closes.
        /// </summary>
        private ReportVariantSelect CamoJustPaint;

        /// <summary>
        /// Holds the item id between opening the research popup and its callback.
        /// </summary>
        private int LastCamoIdResearchRequest;

        /// <summary>
        /// Holds the item id between opening the DLC popup and its callback.
        /// </summary>
        private int LastCamoIdBuyRequest;

        void Start()
        {
            // Toggles fire onValueChanged on both on and off, so each listener rebuilds only on
            // the on transition and a tab switch rebuilds once. RemoveAllListeners clears only
            // listeners added from script, not ones set in the inspector.
            this.buttonMods.onValueChanged.RemoveAllListeners();
            this.buttonMods.onValueChanged.AddListener(delegate(bool isOn)
            {
                if (isOn)
                {
                    SwitchToModifications();
                }
            });
            this.buttonTroops.onValueChanged.RemoveAllListeners();
            this.buttonTroops.onValueChanged.AddListener(delegate(bool isOn)
            {
                if (isOn)
                {
                    SwitchToSoldiers();
                }
            });
            this.buttonDefense.onValueChanged.RemoveAllListeners();
            this.buttonDefense.onValueChanged.AddListener(delegate(bool isOn)
            {
                if (isOn)
                {
                    SwitchToDefense();
                }
            });
            this.buttonCamo.onValueChanged.RemoveAllListeners();
            this.buttonCamo.onValueChanged.AddListener(delegate(bool isOn)
            {
                if (isOn)
                {
                    SwitchToCamo();
                }
            });
            
            // Each popup button forwards its answer to the popup's Callback event, so whichever
            // handler the camo methods attach later receives true or false.
            this.PopupConfirmation.ButtonYes.onClick.RemoveAllListeners();
            this.PopupConfirmation.ButtonYes.onClick.AddListener(() => this.PopupConfirmation.Callback.Invoke(true));

            this.PopupConfirmation.ButtonNo.onClick.RemoveAllListeners();
            this.PopupConfirmation.ButtonNo.onClick.AddListener(() => this.PopupConfirmation.Callback.Invoke(false));

            this.OpenDLCConfirmation.ButtonYes.onClick.RemoveAllListeners();
            this.OpenDLCConfirmation.ButtonYes.onClick.AddListener(() => this.OpenDLCConfirmation.Callback.Invoke(true));

            this.OpenDLCConfirmation.ButtonNo.onClick.RemoveAllListeners();
            this.OpenDLCConfirmation.ButtonNo.onClick.AddListener(() => this.OpenDLCConfirmation.Callback.Invoke(false));

            // Only the No button of the not-enough popup is routed; it ends in
            // OnShowPriceyConfirmation.
            this.PopupNotEnough.ButtonNo.onClick.RemoveAllListeners();
            this.PopupNotEnough.ButtonNo.onClick.AddListener(() => this.PopupNotEnough.Callback.Invoke(false));

            Instance = this;

        }

        public void SetEditMode(bool editMode)
        {
        }

        void OnEnable()
        {
            // Hides a research popup left open, so it does not come back when the panel is shown
            // again.
            this.PopupConfirmation.Root.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the camo cards only when a panel exists, is active and has the camo tab
        /// selected; otherwise it does nothing.
        /// </summary>
        public static void Refresh()
        {
            if (Instance != null && Instance.gameObject.activeInHierarchy && Instance.buttonCamo.isOn)
            {
                Instance.SwitchToCamo();
            }
        }

        private void SwitchToModifications()
        {
            // Destroy takes effect at the end of the frame, so the old cards still exist while new
            // ones are spawned in this call.
            ClearChildren(this.listOptionsRoot);
            this.lastModifications.Clear();

            // Passed to IsModificationAffordable, which may price a helicopter that is already in
            // the squad differently.
            bool hasSquad = this.squadConstructor != null && this.squadConstructor.IsHelicopterInSquad(this.model);
            // One card per armament variant, numbered from 1: an ArmamentAmount of 3 yields cards
            // 1, 2 and 3.
            for (int i = 0, len = this.helicopterInfo.ArmamentAmount; i < len; i++)
            {
                GameObject card = this.prefabMod.Spawn(this.listOptionsRoot);
                // A fresh local in each iteration, so each click lambda captures its own id
                // instead of the loop counter.
                int modificationId = i + 1;
                card.transform.Find("Data/TitlePanel/Text").GetComponent<Text>().text =
                    GameData.GetHelicopterName(this.model, modificationId);

                // Each class icon is shown only when GetCombatClass matches it, so at most one of
                // the three is lit.
                card.transform.Find("Data/TitlePanel/Attack").gameObject.SetActive(
                    this.helicopterInfo.GetCombatClass(in modificationId) == EnhancedHelicopterCombatClass.Attack);
                card.transform.Find("Data/TitlePanel/Transport").gameObject.SetActive(
                    this.helicopterInfo.GetCombatClass(in modificationId) == EnhancedHelicopterCombatClass.Transport);
                card.transform.Find("Data/TitlePanel/Recon").gameObject.SetActive(
                    this.helicopterInfo.GetCombatClass(in modificationId) ==
                    EnhancedHelicopterCombatClass.Reconnaissance);

                card.transform.Find("Data/TextPanel/Text")
                    .GetComponent<Text>().text = GameData.GetHelicopterArmament(this.model, modificationId);
                // Prices are shown only while editing a squad.
                card.transform.Find("Data/PicturePanel/PricePanel").gameObject.SetActive(this.squadConstructor != null);
                card.transform.Find("Data/PicturePanel/PricePanel/PriceText").GetComponent<Text>().text =  GameData.PriceHelicopter(this.model, modificationId, 0).ToString();

                bool isOpen = ProgressManager.Instance.IsModificationOpen(this.model, modificationId);
                // A locked modification counts as researchable only online, and only when
                // ProgressManager allows buying it.
                bool isResearchable = !PhotonLauncher.Instance.IsOfflinePlay && !isOpen &&
                                      ProgressManager.Instance.CanBuyModification(this.model, modificationId);
                // When editing, the constructor decides which card is current; otherwise the
                // modification field does.
                bool isSelected = (this.squadConstructor == null && modificationId == this.modification) ||
                                  (this.squadConstructor != null &&
                                   this.squadConstructor.IsModificationCurrent(modificationId));
                // Without a squad constructor every modification counts as affordable.
                bool isAffordable = this.squadConstructor == null ||
                                    this.squadConstructor.IsModificationAffordable(modificationId, hasSquad);
                
                card.transform.Find("Data/NotePanel/Selected").gameObject.SetActive(isSelected);
                card.transform.Find("Data/TextPanel/Selected").gameObject.SetActive(isSelected);
                // Exactly one of NotResearched and CanBeResearched is lit for a locked card; open
                // cards show neither and show Pricey instead when unaffordable.
                card.transform.Find("Data/NotePanel/NotResearched").gameObject.SetActive(!isResearchable && !isOpen);
                card.transform.Find("Data/NotePanel/CanBeResearched").gameObject.SetActive(isResearchable);
                card.transform.Find("Data/NotePanel/Pricey").gameObject.SetActive(isOpen && !isAffordable);

                Button card_button = card.transform.Find("Data").GetComponent<Button>();
                // Clickable only if not already chosen, affordable, and either open or
                // researchable. For example, an open but unaffordable card stays disabled with its
                // Pricey note.
                card_button.enabled = !isSelected && isAffordable && (isOpen || isResearchable);
                card_button.onClick.RemoveAllListeners();
                card_button.onClick.AddListener(() => SelectModification(modificationId));
            }

            listOptionsPanel.SetActive(true);
            troopOptionsPanel.SetActive(false);
        }

        private void SwitchToSoldiers()
        {
            // A helicopter without troop capacity only shows the "no troops" panel; nothing else
            // in the troop panel is updated.
            if (helicopterInfo.InfantryMaxAmount == 0)
            {
                noTroopOptionsPanel.SetActive(true);
                availableTroopOptionsPanel.SetActive(false);
                this.listOptionsPanel.SetActive(false);
                this.troopOptionsPanel.SetActive(true);

                return;
            } 
            
            availableTroopOptionsPanel.SetActive(true);
            noTroopOptionsPanel.SetActive(false);
            
            this.textMaxTroopers.text = this.helicopterInfo.InfantryMaxAmount.ToString();

            // Child 0 is skipped; all other children are shown only when editing, so a read-only
            // view shows just the capacity.
            for (int i = 0, len = this.availableTroopOptionsPanel.transform.childCount; i < len; i++)
            {
                if (i != 0)
                {
                    this.availableTroopOptionsPanel.transform.GetChild(i).gameObject
                        .SetActive(!this.onlyShow && this.squadConstructor != null);
                }
            }

            // In a read-only view the troop counts are not filled in and no buttons are wired.
            if (this.onlyShow || this.squadConstructor == null)
            {
                this.listOptionsPanel.SetActive(false);
                this.troopOptionsPanel.SetActive(true);

                return;
            }

            // index follows the troopsList order and chooses how each entry is filled.
            int index = 0;
            foreach (Transform child in this.troopsList)
            {
                switch (index)
                {
                    case 0:
                        child.Find("Amount").GetComponent<Text>().text =
                            this.squadConstructor.GetCurrentRegularSoldiersAmount().ToString();
                        break;

                    case 1:
                    case 2:
                    case 3:
                        // Copied into a case-local so the Add and Remove lambdas keep this slot's
                        // type.
                        int soldierType = index;
                        int current = this.squadConstructor.GetCurrentSpecialSoldiersAmount(soldierType);
                        // One click adds a whole batch of this size, so the shown price is the
                        // unit price times the batch. For example, a unit price of 50 and a batch
                        // of 4 shows 200.
                        int addAmount = JEMSingletonBehaviour<HelicopterLoader>.Instance.GetWarriorsInPrefabAmount(soldierType);
                        
                        child.Find("Amount").GetComponent<Text>().text = current.ToString();
                        child.Find("Price/Text").GetComponent<Text>().text =
                            (GameData.PriceSoldier(soldierType) * addAmount).ToString();

                        Button add = child.Find("Add").GetComponent<Button>();
                        add.onClick.RemoveAllListeners();
                        // Add is hidden rather than disabled when another batch is unaffordable,
                        // and its old listener is already removed.
                        if (this.squadConstructor.IsAnotherSoldierAffordable(soldierType, addAmount))
                        {
                            add.gameObject.SetActive(true);
                            add.onClick.AddListener(() => this.AddSoldierType(soldierType, addAmount));
                        }
                        else
                        {
                            add.gameObject.SetActive(false);
                        }

                        Button remove = child.Find("Remove").GetComponent<Button>();
                        remove.onClick.RemoveAllListeners();
                        // Remove takes away the same batch size and is shown only while this type
                        // has at least one soldier.
                        remove.onClick.AddListener(() => RemoveSoldierType(soldierType, addAmount));

                        remove.gameObject.SetActive(current > 0);
                        break;
                    
                    // Entries past slot 3 have no soldier type here and are hidden.
                    default:
                        Debug.LogWarning("Disabling temp trooper in constructor: " + index);
                        child.gameObject.SetActive(false);
                        break;
                }

                index++;
            }

            this.listOptionsPanel.SetActive(false);
            this.troopOptionsPanel.SetActive(true);
        }

        private void SwitchToDefense()
        {
            ClearChildren(this.listOptionsRoot);

            // Stays true only if neither the flare card nor any door gunner card is spawned.
            bool hasNoDefense = true;
            // Flare price depends on generation: the squad's generation when editing, otherwise
            // the helicopter's first listed generation.
            int generation = this.squadConstructor != null ? this.squadConstructor.Generation : this.helicopterInfo.Generations[0];
            if (helicopterInfo.HasFlaresOption())
            {
                hasNoDefense = false;
                GameObject card = this.prefabIRCM.Spawn(this.listOptionsRoot);

                card.transform.Find("Data/PicturePanel/PricePanel").gameObject.SetActive(this.squadConstructor != null);
                card.transform.Find("Data/PicturePanel/PricePanel/PriceText").GetComponent<Text>().text =  GameData.PriceFlares(generation).ToString();

                // Flare selection always comes from the local ircm field, even when a squad
                // constructor is set.
                bool isSelected = this.ircm;
                // Checks whether switching flares on is affordable; without a squad it is always
                // true.
                bool isAffordable = this.squadConstructor != null ? this.squadConstructor.IsFlareStateAffordable(true) : true;
                bool isOpen = ProgressManager.Instance.IsFlareOpen(model);
                bool isResearchable = !PhotonLauncher.Instance.IsOfflinePlay && !isOpen && ProgressManager.Instance.CanBuyFlares(model);

                card.transform.Find("Data/TextPanel/Selected").gameObject.SetActive(isSelected);
                card.transform.Find("Data/NotePanel/Selected").gameObject.SetActive(isSelected);
                card.transform.Find("Data/NotePanel/Pricey").gameObject.SetActive(isOpen && !isAffordable);
                card.transform.Find("Data/NotePanel/NotResearched").gameObject.SetActive(!isOpen && !isResearchable);
                card.transform.Find("Data/NotePanel/CanBeResearched").gameObject.SetActive(isResearchable);

                Button card_button = card.transform.Find("Data").GetComponent<Button>();
                // Unlike the other cards, this one stays clickable when selected, because a click
                // switches flares off.
                card_button.enabled = isAffordable && (isOpen || isResearchable);
                card_button.onClick.RemoveAllListeners();
                // ircm is read when the click happens, so the request is the opposite of the state
                // last passed to UpdateInfo.
                card_button.onClick.AddListener(() => SelectIRCMState(!this.ircm));
            }

            // Zero or fewer gunner options spawns no gunner cards.
            int gunnersAmount = this.helicopterInfo.GetAmountOfDoorGunnerOptions();
            if (gunnersAmount > 0)
            {
                hasNoDefense = false;
                for (int i = 0, len = gunnersAmount; i < len; i++)
                {
                    GameObject card = this.prefabGunners.Spawn(this.listOptionsRoot);
                    // Gunner variants are numbered from 1, matching doorGunnerVariant and the ids
                    // passed to SelectDoorGunner.
                    int gunnerVariant = i + 1;
                    card.transform.Find("Data/TextPanel/Text")
                        .GetComponent<Text>().text = GameData.GetHelicopterDoorGunnerDescription(this.model, gunnerVariant);
                    card.transform.Find("Data/PicturePanel/PricePanel").gameObject.SetActive(this.squadConstructor != null);
                    // The price depends on the stored modification as well as the gunner variant.
                    card.transform.Find("Data/PicturePanel/PricePanel/PriceText").GetComponent<Text>().text =  GameData.PriceDoorGunners(this.model, this.modification, gunnerVariant).ToString();

                    // When editing, the constructor decides the current variant; otherwise
                    // doorGunnerVariant does.
                    bool isSelected = this.squadConstructor != null ? this.squadConstructor.IsDoorGunnerVariantCurrent(gunnerVariant) : gunnerVariant == this.doorGunnerVariant;
                    bool isAffordable = this.squadConstructor != null ? this.squadConstructor.IsDoorGunnerVariantAffordable(gunnerVariant, true) : true;
                    bool isOpen = ProgressManager.Instance.IsDoorGunnerOpen(this.model, gunnerVariant);
                    bool isResearchable = !PhotonLauncher.Instance.IsOfflinePlay && !isOpen && ProgressManager.Instance.CanBuyDoorGunner(this.model, gunnerVariant);

                    card.transform.Find("Data/TextPanel/Selected").gameObject.SetActive(isSelected);
                    card.transform.Find("Data/NotePanel/Selected").gameObject.SetActive(isSelected);
                    card.transform.Find("Data/NotePanel/Pricey").gameObject.SetActive(isOpen && !isAffordable);
                    card.transform.Find("Data/NotePanel/NotResearched").gameObject.SetActive(!isOpen && !isResearchable);
                    card.transform.Find("Data/NotePanel/CanBeResearched").gameObject.SetActive(isResearchable);

                    Button card_button = card.transform.Find("Data").GetComponent<Button>();
                    // Same rule as the modification cards: not selected, affordable, and open or
                    // researchable.
                    card_button.enabled = !isSelected && isAffordable && (isOpen || isResearchable);
                    card_button.onClick.RemoveAllListeners();
                    card_button.onClick.AddListener(() => SelectDoorGunner(gunnerVariant));
                }
            }

            if (hasNoDefense)
            {
                this.prefabNoDefense.Spawn(this.listOptionsRoot);
            }

            this.listOptionsPanel.SetActive(true);
            this.troopOptionsPanel.SetActive(false);
        }

        private void SwitchToCamo()
        {
            ClearChildren(this.listOptionsRoot);

            List<TechTreePaintScheme> availablePaints = ProgressManager.Instance.GetListOfPaintSchemes(model);
            
            // The first card is always the default paint, followed by one per scheme; three
            // schemes give four cards, and a null list gives only the default.
            int paintCount = 1 + (availablePaints == null ? 0 : availablePaints.Count);

            for (int i = 0; i < paintCount; i++)
            {
                int itemId = 0;
                int paintId = 0;
                int price = 0;

                // The default card keeps item id, paint id and price at 0.
                if (i > 0)
                {
                    itemId = availablePaints[i - 1].Id;
                    paintId = availablePaints[i - 1].PaintId;
                    price = availablePaints[i - 1].Cost;
                }

                // Compares paint ids: the constructor's current camo when editing, otherwise
                // camoNum.
                bool isSelected = this.squadConstructor != null
                    ? this.squadConstructor.GetCurrentCamo() == paintId
                    : paintId == camoNum;
                // The default paint is always open, and it is never buyable or affordable through
                // ProgressManager.
                bool isOpen = itemId == 0 || ProgressManager.Instance.IsPaintOpen(itemId);
                bool isBuyable = itemId != 0 && ProgressManager.Instance.IsPaintBuyable(itemId);
                bool isAffordable = itemId != 0 && ProgressManager.Instance.IsPaintAffordable(itemId);
                
                // True for the default paint and for any open paint, and used to tell usable cards
                // from locked ones.
                bool showPrice = itemId == 0 ? true : isOpen;

                GameObject card = prefabCamo.Spawn(this.listOptionsRoot);

                card.transform.Find("Data/TextPanel/Text").GetComponent<Text>().text = GameData.GetCamoDescription(this.model,paintId);
                // The price panel appears only on a locked paint that is not buyable.
                card.transform.Find("Data/PicturePanel/PricePanel").gameObject.SetActive(!showPrice && !isBuyable);
                card.transform.Find("Data/PicturePanel/PricePanel/PriceText").GetComponent<Text>().text = price.ToString();
                card.transform.Find("Data/TextPanel/Selected").gameObject.SetActive(isSelected);
                card.transform.Find("Data/NotePanel/Selected").gameObject.SetActive(isSelected);
                // The three notes split locked paints: affordable means researchable, unaffordable
                // but buyable means a DLC purchase, and neither means not enough.
                card.transform.Find("Data/NotePanel/NotEnoughToResearch").gameObject.SetActive(!isOpen && !isAffordable && !isBuyable);
                card.transform.Find("Data/NotePanel/CanBeResearched").gameObject.SetActive(!isOpen && isAffordable);
                card.transform.Find("Data/NotePanel/CanBeBought").gameObject.SetActive(!isOpen && !isAffordable && isBuyable);

                Button card_button = card.transform.Find("Data").GetComponent<Button>();
                // A selected card is disabled and gets no listener because the first branch below
                // needs it to be unselected.
                card_button.enabled = !isSelected;
                card_button.onClick.RemoveAllListeners();

                // Priority order: a usable paint is applied, then a locked one is researched,
                // bought or shown as too expensive. ResearchCamo receives the item id and the
                // paint id, since the popup charges by item and previews by paint.
                if (!isSelected && showPrice)
                {
                    card_button.onClick.AddListener(() => SelectCamo(paintId));
                }
                else if (!isOpen && isAffordable)
                {
                    card_button.onClick.AddListener(() => ResearchCamo(itemId, paintId));
                }
                else if (!isOpen && !isAffordable && isBuyable) //should buy
                {
                    card_button.onClick.AddListener(() => BuyCamo(itemId, paintId));
                }
                else if ((!isOpen && !isAffordable && !isBuyable))
                {
                    card_button.onClick.AddListener(() => ShowPriceyCamo(paintId));
                }
            }

            this.listOptionsPanel.SetActive(true);
            this.troopOptionsPanel.SetActive(false);
        }

        public void UpdateInfo(string newModel, int newModification,
            SquadConstructor newSquadConstructor = null, int newDoorGunnerVariant = 0,
            bool newIrcm = false, int newCamo = 0)
        {
            // Passing no squad constructor switches the panel to read-only mode.
            this.onlyShow = newSquadConstructor == null;
            this.squadConstructor = newSquadConstructor;

            bool modelChanged = false;

            // The choices are always replaced, even when the model is unchanged.
            this.doorGunnerVariant = newDoorGunnerVariant;
            this.ircm = newIrcm;
            this.modification = newModification;
            this.camoNum = newCamo;

            if (this.model != newModel)
            {
                this.model = newModel;
                // Info is loaded only on a model change and is reused for later calls with the
                // same model.
                this.helicopterInfo = GameData.GetHelicopterInfo(this.model);
                modelChanged = true;
            }

            // The history text is shown only in the read-only view.
            this.descriptionPanel.SetActive(this.onlyShow);
            this.textHelicopterName.text = GameData.GetHelicopterName(this.model, this.modification);
            this.textDescription.text = GameData.GetHelicopterHistory(this.model, this.modification);
            this.HeliArmor.value = this.helicopterInfo.Armor;
            this.HeliSpeed.value = this.helicopterInfo.Speed;
            this.HeliAgility.value = this.helicopterInfo.Agility;
            this.HeliClimb.value = this.helicopterInfo.Climb;
            this.InfantryAmountText.text = this.helicopterInfo.InfantryMaxAmount > 0
                ? string.Format(Localization.Get("Hangar.AirborneCount"), this.helicopterInfo.InfantryMaxAmount)
                : Localization.Get("Hangar.AirborneNone");

            // A new model always opens on the Mods tab. Setting isOn raises onValueChanged when
            // the value changes, so the list may be built by the listener and again just below.
            if (modelChanged)
            {
                this.buttonMods.isOn = true;
                this.buttonTroops.isOn = false;
                this.buttonDefense.isOn = false;
                this.buttonCamo.isOn = false;
            }

            // Rebuilds only the tab that is currently on, using the new data.
            if (this.buttonMods.isOn)
            {
                SwitchToModifications();
            }
            else if (this.buttonTroops.isOn)
            {
                this.SwitchToSoldiers();
            }
            else if (this.buttonDefense.isOn)
            {
                this.SwitchToDefense();
            }
            else if (this.buttonCamo.isOn)
            {
                this.SwitchToCamo();
            }
        }

        protected void ClearChildren(Transform from)
        {
            // Walks from the last child down to index 0; Destroy is deferred, so childCount stays
            // the same during the loop either way.
            for (int i = from.childCount - 1; i >= 0; i--)
            {
                Destroy(from.GetChild(i).gameObject);
            }
        }


        /// <summary>
        /// Replaces all seven delegates at once; a null argument leaves that action unhandled.
        /// </summary>
        public void UpdateCallbacks(ReportVariantSelect modSelect,
            ReportSoldierAction soldAdd, ReportSoldierAction soldRem, ReportVariantSelect dgNew,
            ReportIRCMSelect ircmNew, ReportVariantSelect camoSelect, ReportVariantSelect camoPaint)
        {
            this.ModificationSelect = modSelect;
            this.SoldierAdd = soldAdd;
            this.SoldierRemove = soldRem;
            this.DoorGunnerSelect = dgNew;
            this.IRCMSelect = ircmNew;
            this.CamoSelect = camoSelect;
            this.CamoJustPaint = camoPaint;
        }

        /// <summary>
        /// The id is forwarded unchanged; whether a locked modification is researched or equipped
        /// is left to the callback.
        /// </summary>
        private void SelectModification(int modificationId)
        {
            this.ModificationSelect.Invoke(modificationId);
        }

        private void AddSoldierType(int soldierType, int addAmount)
        {
            this.SoldierAdd.Invoke(soldierType, addAmount);
        }

        private void RemoveSoldierType(int soldierType, int addAmount)
        {
            this.SoldierRemove.Invoke(soldierType, addAmount);
        }

        private void SelectDoorGunner(int variant)
        {
            this.DoorGunnerSelect.Invoke(variant);
        }

        private void SelectIRCMState(bool value)
        {
            this.IRCMSelect.Invoke(value);
        }

        private void SelectCamo(int desiredCamo)
        {
            this.CamoSelect.Invoke(desiredCamo);
        }
        
        /// <summary>
        /// Previews the paint, remembers the item id, hides the other two popups and shows the
        /// research confirmation.
        /// </summary>
        private void ResearchCamo(int camoId, int paintNum)
        {
            if (this.CamoJustPaint != null)
                this.CamoJustPaint.Invoke(paintNum);
            LastCamoIdResearchRequest = camoId;
            OpenDLCConfirmation.Root.SetActive(false);
            PopupNotEnough.Root.SetActive(false);
            PopupConfirmation.Root.SetActive(true);

            // The old listener is removed first, so an answer triggers only this request's
            // handler.
            PopupConfirmation.Callback.RemoveAllListeners();
            PopupConfirmation.Callback.AddListener(OnCamoResearchConfirmation);
            
            // The popup price comes from ProgressManager for the item, not from the Cost shown on
            // the card.
            int priceBuy = ProgressManager.Instance.GetPaintPrice(camoId);
            PopupConfirmation.PriceLabel.text = priceBuy.ToString();
            // The header names the helicopter through modification 0.
            PopupConfirmation.HeaderLabel.text = string.Format(Localization.Get("Hangar.Popup.Camouflage.Text"),GameData.GetHelicopterName(model, 0));
        }
        
        private void OnCamoResearchConfirmation(bool letsBuy)
        {
            // Either answer restores the applied paint with camoNum and closes the popup; only yes
            // sends the purchase request for the remembered item id.
            Debug.LogFormat("HelicopterModificationGUI.OnCamoPurchaseConfirmation({0})", letsBuy);

            if (letsBuy)
            {
                PhotonStarter.Ref.BuyProgressItem(LastCamoIdResearchRequest);
            }

            if (this.CamoJustPaint != null)
                this.CamoJustPaint.Invoke(camoNum);
            
            PopupConfirmation.Root.SetActive(false);
        }
        
        /// <summary>
        /// The first argument receives the item id from SwitchToCamo and is kept for the DLC
        /// lookup; the second is only previewed.
        /// </summary>
        private void BuyCamo(int paintId, int paintNum)
        {
            if (this.CamoJustPaint != null)
                this.CamoJustPaint.Invoke(paintNum);
            
            this.LastCamoIdBuyRequest = paintId;
            PopupConfirmation.Root.SetActive(false);
            PopupNotEnough.Root.SetActive(false);
            OpenDLCConfirmation.Root.SetActive(true);
            OpenDLCConfirmation.Callback.RemoveAllListeners();
            OpenDLCConfirmation.Callback.AddListener(OnCamoBuyConfirmation);
            // string.Format gets no arguments here, so the localized title is used unchanged.
            OpenDLCConfirmation.HeaderLabel.text = string.Format(Localization.Get("Hangar.Popup.FollowToDLC.Title"));
        }

        private void OnCamoBuyConfirmation(bool letsBuy)
        {
            // On yes, the DLC app id for the remembered item is used to build a store page
            // address, which TryToAskToOpenURL is asked to open; either answer undoes the preview
            // and closes the popup.
            Debug.LogFormat("HelicopterModificationGUI.OnCamoBuyConfirmation({0})", letsBuy);

            if (letsBuy)
            {
                int appId = ProgressManager.GetInstance().GetPaintDLC(LastCamoIdBuyRequest);
                EnhancedGUIOpenExternalURL.TryToAskToOpenURL (string.Format("http://store.steampowered.com/app/{0}", appId));
            }
            
            if (this.CamoJustPaint != null)
                this.CamoJustPaint.Invoke(camoNum);
            
            OpenDLCConfirmation.Root.SetActive(false);
        }
        
        /// <summary>
        /// Previews the paint, logs it, and opens the not-enough popup after hiding the other two.
        /// </summary>
        private void ShowPriceyCamo(int paintNu) {
            if (this.CamoJustPaint != null)
                this.CamoJustPaint.Invoke(paintNu);
            
            Debug.Log("camo to just show " + paintNu);
            
            PopupConfirmation.Root.SetActive(false);
            OpenDLCConfirmation.Root.SetActive(false);

            PopupNotEnough.Root.SetActive(true);
            PopupNotEnough.Callback.RemoveAllListeners();
            PopupNotEnough.Callback.AddListener(OnShowPriceyConfirmation);
        }

        /// <summary>
        /// The decision is ignored; only the preview is undone and the popup closed.
        /// </summary>
        private void OnShowPriceyConfirmation(bool decision) {
            if (this.CamoJustPaint != null)
                this.CamoJustPaint.Invoke(camoNum);
            
            PopupNotEnough.Root.SetActive(false);
        }
    }
}
