/*
 * Drives one option card in the helicopter editor for an armament, flare, door gunner or camo
 * entry. Each Set method clears the kind flags and records the helicopter data and item, then
 * works out status values. It reads these from the editor's squad constructor when one exists,
 * from ProgressManager, and from the launcher's offline flag. It uses them to show the status
 * panels and to enable the select button. With no constructor, the current choice is read from the
 * saved helicopter data and the option counts as affordable. A click sends the card's kind and
 * item to the EnhancedGUIEditorModifications singleton.
 */
using System;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    public sealed class GUIInfoProviderHelicopterOptionsMod : MonoBehaviour
    {
        public Image iconImage;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI descriptionText;
        [FormerlySerializedAs("priceText")]
        public TextMeshProUGUI pricePrimaryText;
        public TextMeshProUGUI priceSecondaryText;
        public TextMeshProUGUI amountText;
        public GameObject priceRoot;

        [Space]
        public GUIInfoProviderHelicopterType helicopterType;

        [Space]
        public GameObject availablePanel;

        public GameObject selectedPanel;

        public GameObject priceyPanel;

        public GameObject notResearchedPanel;
        
        public GameObject conditionsAreNotMetPanel;
        
        public GameObject canBeResearchedPanel;

        [Space]
        public Button selectButton;

        [Space]
        public Button addButton;

        public Button removeButton;

        /// <summary>
        /// Exactly one of the four kind flags is true after any Set call; OnOptionSelected checks
        /// them in the order armament, flare, door gunner, camo.
        /// </summary>
        public bool IsArmament { get; private set; }

        public bool IsFlare { get; private set; }

        public bool IsDoorGunner { get; private set; }

        public bool IsCamo { get; private set; }

        public SquadData.HelicopterData HelicopterData { get; private set; }

        /// <summary>
        /// Holds the modification id, gunner variant or paint item id, depending on which Set
        /// method ran last; SetFlare leaves it unchanged.
        /// </summary>
        public int ItemId { get; private set; }

        /// <summary>
        /// Written only by SetFlare; a click passes its negation, so selecting a flare card toggles
        /// flares.
        /// </summary>
        public bool FlaresInstalled { get; private set; }

        /// <summary>
        /// Wires the click handler and hides every status panel that is assigned, so a card shows
        /// no status until a Set method runs.
        /// </summary>
        private void Awake()
        {
            if (selectButton != null)
            {
                selectButton.onClick.AddListener(OnOptionSelected);
            }

            if (availablePanel != null)
            {
                availablePanel.SetActive(false);
            }

            if (selectedPanel != null)
            {
                selectedPanel.SetActive(false);
            }

            if (priceyPanel != null)
            {
                priceyPanel.SetActive(false);
            }

            if (notResearchedPanel != null)
            {
                notResearchedPanel.SetActive(false);
            }
            
            if (canBeResearchedPanel != null)
            {
                canBeResearchedPanel.SetActive(false);
            }

            if (conditionsAreNotMetPanel != null)
            {
                conditionsAreNotMetPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the four kind flags before each Set call. The name also matches Unity's editor
        /// Reset message, so the editor calls it when the component is reset.
        /// </summary>
        private void Reset()
        {
            IsArmament = false;
            IsFlare = false;
            IsDoorGunner = false;
            IsCamo = false;
        }

        /// <summary>
        /// Throws if data is null or it has no helicopter info; this happens before any state
        /// changes, so a failed call leaves the card as it was.
        /// </summary>
        public void SetArmament([NotNull] SquadData.HelicopterData data, in Int32 modificationId)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            EnhancedHelicopterInfo info = data.GetHelicopterInfo();

            if (info == null)
            {
                throw new NullReferenceException(nameof(info));
            }

            // The constructor may be null, which switches selection to data.Armament and makes the
            // modification count as affordable.
            SquadConstructor constructor = Lobby.EnhancedGUIEditor.GetConstructor();

            Reset();
            HelicopterData = data;
            ItemId = modificationId;
            IsArmament = true;

            Boolean hasHelicopter = constructor != null && constructor.IsHelicopterInSquad(info.name);
            Boolean isModOpen = ProgressManager.GetInstance().IsModificationOpen(info.name, modificationId);
            // Offline play never allows research, and a modification that is already open is never
            // offered for research.
            Boolean isModResearchable = PhotonLauncher.GetInstance().IsOfflinePlay == false
                                        && isModOpen == false
                                        && ProgressManager.GetInstance()
                                                          .CanBuyModification(info.name, modificationId);

            int heliId = ProgressManager.GetInstance().GetHelicopterId(info.name);
            Boolean isModAvailable = ProgressManager.GetInstance().IsModificationConditionsMet(heliId, modificationId);

            // Without a constructor, the modification is selected when its id equals the armament
            // saved in data.
            Boolean isOptionSelected = constructor == null
                                           ? modificationId == data.Armament
                                           : constructor.IsModificationCurrent(modificationId);

            Boolean isModAffordable = constructor == null || constructor.IsModificationAffordable(
                                                              modificationId,
                                                              hasHelicopter);

            if (nameText != null)
            {
                nameText.text = GameData.GetHelicopterName(info.name, modificationId);
            }

            descriptionText.text = GameData.GetHelicopterArmament(info.name, modificationId);

            pricePrimaryText.text = GameData.PriceHelicopter(info.name, modificationId)
                                            .ToString();

            if (priceSecondaryText != null)
            {
                int price = ProgressManager.GetInstance()
                                           .GetModificationPrice(info.name, modificationId);

                priceSecondaryText.text = price.ToString();
            }

            if (helicopterType != null)
            {
                EnhancedHelicopterCombatClass type = info.GetCombatClass(modificationId);
                helicopterType.SetType(type);
            }

            // Example: open, not selected and too expensive shows both the available and the
            // pricey panels, and the button stays enabled.
            if (availablePanel != null)
            {
                availablePanel.SetActive(isOptionSelected == false && isModOpen);
            }

            if (selectedPanel != null)
            {
                selectedPanel.SetActive(isOptionSelected);
            }

            if (priceyPanel != null)
            {
                priceyPanel.SetActive(isModOpen && isModAffordable == false);
            }

            if (canBeResearchedPanel != null)
            {
                canBeResearchedPanel.SetActive(isModResearchable);
            }

            if (notResearchedPanel != null)
            {
                // The not-researched panel needs the conditions to be met; unmet conditions are
                // shown by their own panel instead.
                notResearchedPanel.SetActive(!isModResearchable && !isModOpen && isModAvailable);
            }

            if (conditionsAreNotMetPanel != null)
            {
                conditionsAreNotMetPanel.SetActive(!isModAvailable);
            }

            // && binds tighter than ||, so the button is enabled when either the available or the
            // can-be-researched panel is active; this must run after those panels are set.
            selectButton.interactable =
                availablePanel != null && availablePanel.activeSelf || canBeResearchedPanel != null &&
                canBeResearchedPanel.activeSelf;
        }

        public void SetFlare([NotNull] SquadData.HelicopterData data)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            EnhancedHelicopterInfo info = data.GetHelicopterInfo();

            if (info == null)
            {
                throw new NullReferenceException(nameof(info));
            }

            SquadConstructor constructor = Lobby.EnhancedGUIEditor.GetConstructor();
            // Flare price uses the constructor's current generation, or else the first entry of
            // the helicopter's generation list.
            Int32 generation = constructor?.Generation ?? info.Generations[0];

            Reset();
            HelicopterData = data;
            IsFlare = true;

            pricePrimaryText.text = GameData.PriceFlares(generation)
                                            .ToString();

            // With a constructor, installed means data.Flares. Without one, flares count as
            // installed only if the helicopter has a flare option, its first generation is above 2
            // and flares are open for it. The result is also stored in FlaresInstalled.
            Boolean isOptionSelected = FlaresInstalled = constructor != null
                                                             ? data.Flares
                                                             : info.HasFlaresOption()
                                                               && info.Generations[0] > 2
                                                               && ProgressManager.GetInstance()
                                                                                 .IsFlareOpen(info.name);

            Boolean isFlareAffordable = constructor?.IsFlareStateAffordable() ?? true;

            Boolean isOpen = ProgressManager.GetInstance()
                                            .IsFlareOpen(info.name);

            Boolean isResearchable = PhotonLauncher.GetInstance().IsOfflinePlay == false
                                     && isOpen == false
                                     && ProgressManager.GetInstance()
                                                       .CanBuyFlares(info.name);

            if (availablePanel != null)
            {
                availablePanel.SetActive(!isOptionSelected && isOpen);
            }

            if (selectedPanel != null)
            {
                selectedPanel.SetActive(isOptionSelected);
            }

            if (priceyPanel != null)
            {
                priceyPanel.SetActive(isOpen && isFlareAffordable == false);
            }

            if (notResearchedPanel != null)
            {
                // Flares that are not open and not researchable, including every case in offline
                // play, show the not-researched panel; flares have no condition panel.
                notResearchedPanel.SetActive(!isOpen && !isResearchable);
            }

            if (canBeResearchedPanel != null)
            {
                canBeResearchedPanel.SetActive(isResearchable);
            }

            if (conditionsAreNotMetPanel != null)
            {
                conditionsAreNotMetPanel.SetActive(false);
            }

            // IsFlare was set true above, so this expression is true for every flare card whatever
            // the panels show.
            selectButton.interactable =
                availablePanel != null && availablePanel.activeSelf || canBeResearchedPanel != null &&
                canBeResearchedPanel.activeSelf || IsFlare;
        }

        /// <summary>
        /// Like SetArmament, except the price also depends on the armament saved in data and the
        /// condition panel always stays hidden.
        /// </summary>
        public void SetDoorGunners([NotNull] SquadData.HelicopterData data, Int32 gunnerVariant)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            EnhancedHelicopterInfo info = data.GetHelicopterInfo();

            if (info == null)
            {
                throw new NullReferenceException(nameof(info));
            }

            SquadConstructor constructor = Lobby.EnhancedGUIEditor.GetConstructor();

            Reset();
            HelicopterData = data;
            ItemId = gunnerVariant;
            IsDoorGunner = true;

            descriptionText.text = GameData.GetHelicopterDoorGunnerDescription(info.name, gunnerVariant);

            pricePrimaryText.text = GameData.PriceDoorGunners(info.name, data.Armament, gunnerVariant)
                                            .ToString();

            // Without a constructor, the variant is selected when it equals the door gunner
            // variant saved in data, and it counts as affordable.
            Boolean isOptionSelected = constructor?.IsDoorGunnerVariantCurrent(gunnerVariant)
                                       ?? gunnerVariant == data.DoorGunnerVariant;

            Boolean isAffordable = constructor?.IsDoorGunnerVariantAffordable(gunnerVariant) ?? true;

            Boolean isOpen = ProgressManager.GetInstance()
                                            .IsDoorGunnerOpen(info.name, gunnerVariant);

            Boolean isResearchable = PhotonLauncher.GetInstance().IsOfflinePlay == false
                                     && isOpen == false
                                     && ProgressManager.GetInstance()
                                                       .CanBuyDoorGunner(info.name, gunnerVariant);

            if (availablePanel != null)
            {
                availablePanel.SetActive(!isOptionSelected && isOpen);
            }

            if (selectedPanel != null)
            {
                selectedPanel.SetActive(isOptionSelected);
            }

            if (priceyPanel != null)
            {
                priceyPanel.SetActive(isOpen && isAffordable == false);
            }

            if (notResearchedPanel != null)
            {
                notResearchedPanel.SetActive(!isOpen && isResearchable == false);
            }

            if (canBeResearchedPanel != null)
            {
                canBeResearchedPanel.SetActive(isResearchable);
            }

            if (conditionsAreNotMetPanel != null)
            {
                conditionsAreNotMetPanel.SetActive(false);
            }

            selectButton.interactable =
                availablePanel != null && availablePanel.activeSelf || canBeResearchedPanel != null &&
                canBeResearchedPanel.activeSelf;
        }

        /// <summary>
        /// The paint id recorded by the last SetCamo call; ItemId holds the paint item id instead.
        /// </summary>
        public int PaintId => _paintId;

        /// <summary>
        /// The price comes from the caller and is not looked up. An item id of 0 always counts as
        /// open and is never buyable or affordable.
        /// </summary>
        public void SetCamo([NotNull] SquadData.HelicopterData data, Int32 itemId, int paintId, int price)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            EnhancedHelicopterInfo info = data.GetHelicopterInfo();

            if (info == null)
            {
                throw new NullReferenceException(nameof(info));
            }

            SquadConstructor constructor = Lobby.EnhancedGUIEditor.GetConstructor();

            Reset();
            HelicopterData = data;
            ItemId = itemId;
            _paintId = paintId;
            IsCamo = true;

            // Without a constructor, selection is read from the saved paint in data.
            Boolean isOptionSelected = (constructor?.GetCurrentCamo() ?? data.CamoNum) == paintId;
            Boolean isOpen = itemId == 0 || ProgressManager.GetInstance()
                                                           .IsPaintOpen(itemId);

            Boolean isPaintBuyable = itemId != 0 && ProgressManager.GetInstance()
                                                                   .IsPaintBuyable(itemId);

            Boolean isAffordable = itemId != 0 && ProgressManager.GetInstance()
                                                                 .IsPaintAffordable(itemId);

            // Equal to isOpen, since isOpen is already true for item 0; the non-short-circuit |
            // evaluates both sides.
            Boolean isAvailable = itemId == 0 | isOpen;

            descriptionText.text = GameData.GetCamoDescription(info.name, paintId);
            pricePrimaryText.text = price.ToString();
            // The price line shows only for paints that are neither available nor buyable.
            priceRoot.SetActive(!isAvailable && !isPaintBuyable);
            if (availablePanel != null)
            {
                availablePanel.SetActive(!isOptionSelected && isOpen);
            }

            if (selectedPanel != null)
            {
                selectedPanel.SetActive(isOptionSelected);
            }

            if (priceyPanel != null)
            {
                priceyPanel.SetActive(isOpen == false && isAffordable == false && isPaintBuyable == false);
            }

            if (canBeResearchedPanel != null)
            {
                canBeResearchedPanel.SetActive(isOpen == false && isAffordable);
            }

            if (notResearchedPanel != null)
            {
                notResearchedPanel.SetActive(isOpen == false && isAffordable == false && isPaintBuyable);
            }

            if (conditionsAreNotMetPanel != null)
            {
                conditionsAreNotMetPanel.SetActive(false);
            }

            // Same rule as the other cards: enabled when the available or the can-be-researched
            // panel shows.
            selectButton.interactable = availablePanel.activeSelf || canBeResearchedPanel.activeSelf;

            // Picks the code WhenCamoSelected receives, and the first match wins. 0 means
            // available and not selected; 1 means locked but affordable; 2 means locked, not
            // affordable but buyable; 3 means locked and neither. A selected open paint matches no
            // branch and keeps the value from an earlier call. Example: item 0 not selected gives
            // 0.
            if (isOptionSelected == false && isAvailable)
            {
                _paintEvent = 0;
            }
            else if (isOpen == false && isAffordable)
            {
                _paintEvent = 1;
            }
            else if (isOpen == false && isAffordable == false && isPaintBuyable)
            {
                _paintEvent = 2;
            }
            else if (isOpen == false && isAffordable == false && isPaintBuyable == false)
            {
                _paintEvent = 3;
            }
        }

        /// <summary>
        /// Set by SetCamo and passed by reference to WhenCamoSelected together with _paintEvent.
        /// </summary>
        private int _paintId;
        private int _paintEvent;

        /// <summary>
        /// Public and also registered in Awake. A click is ignored when there is no button or it is
        /// not interactable, so the rules in the Set methods also guard direct calls.
        /// </summary>
        public void OnOptionSelected()
        {
            if (selectButton == null)
            {
                return;
            }

            if (selectButton.interactable == false)
            {
                return;
            }

            if (IsArmament)
            {
                JEMSingletonBehaviour<Lobby.EnhancedGUIEditorModifications>.GetInstance()
                                                                           .WhenArmamentSelected(ItemId);
            }
            else if (IsFlare)
            {
                JEMSingletonBehaviour<Lobby.EnhancedGUIEditorModifications>.GetInstance()
                                                                           .WhenFlareSelected(!FlaresInstalled);
            }
            else if (IsDoorGunner)
            {
                JEMSingletonBehaviour<Lobby.EnhancedGUIEditorModifications>.GetInstance()
                                                                           .WhenDoorGunnerSelected(ItemId);
            }
            else if (IsCamo)
            {
                JEMSingletonBehaviour<Lobby.EnhancedGUIEditorModifications>.GetInstance()
                                                                           .WhenCamoSelected(in _paintEvent, in _paintId, ItemId);
            }
        }
    }
}
