/*
 * Fills one helicopter card in the lobby editor from an EnhancedHelicopterInfo and optional squad
 * data, and turns its buttons into calls on the EnhancedGUIEditor and EnhancedTrainingFlight
 * singletons. SetHelicopter must run before the buttons do anything, because every click handler
 * returns early while HelicopterInfo is null. SetHelicopter and SetSelection both end in
 * AdjustContextUsage. That method decides which of the selection panel, squadron header and
 * squadron background are visible, from IsSelected and from whether the editor reports the
 * helicopter as part of its squadron. Awake wires the buttons once and starts with all of those
 * overlays hidden.
 */
using System;
using CombatHelicopters.Common; using CombatHelicopters.HUD;
using JEM.Unity.Common; using JEM.Unity.Extension; using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro; using UnityEngine; using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed partial class EnhancedGUIEditorHelicopter : MonoBehaviour
    {
        // General info.
        [Space]
        public Image iconImage;

        public TextMeshProUGUI[] generationTexts;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI descriptionText;
        public TextMeshProUGUI priceText;
        public GUIInfoProviderHelicopterType helicopterType;

        // Modifications.
        [Space]
        public GameObject[] modifications;

        // Flag.
        [Space]
        public Image imageSoviet;
        public Image imageUSA;

        // Nation.
        [Space]
        public Color colorSoviet;

        public Color colorUSA;

        // Colored things.
        [Space]
        public Image[] colorImages;

        // Header of things.
        [Space]
        public GameObject inActiveSquadronHeader;
        public GameObject inActiveSquadronBackground;

        // Selection.
        [Space(8f)]
        public Button selectButton;
        public UIFadeAnimation selectionPanel;
        public GameObject selectionPanelRaw;

        // Modifications.
        [Space]
        public Button modifyEditButton;

        public Button modifyTestFlightButton;
        public Button modifyDeleteButton;

        /// <summary>
        /// Set only by SetHelicopter; the click handlers treat null as a card that has not been
        /// filled yet and do nothing.
        /// </summary>
        public EnhancedHelicopterInfo HelicopterInfo { get; private set; }
        /// <summary>
        /// Changed only through SetSelection, which reapplies the overlay visibility at once.
        /// </summary>
        public bool IsSelected { get; private set; }

        /// <summary>
        /// Every reference here is null-checked, so a prefab may omit any button or overlay; the
        /// overlays start hidden until AdjustContextUsage shows them.
        /// </summary>
        private void Awake()
        {
            // Select a helicopter.
            if (modifyEditButton != null)
                modifyEditButton.onClick.AddListener(OnHelicopterEdit);

            if (modifyTestFlightButton != null)
                modifyTestFlightButton.onClick.AddListener(OnHelicopterTestFlight);

            if (modifyDeleteButton != null)
                modifyDeleteButton.onClick.AddListener(OnHelicopterRemove);

            if (selectButton != null)
                selectButton.onClick.AddListener(OnHelicopterSelected);

            if (selectionPanel != null)
                selectionPanel.SetActive(false, true);

            if (selectionPanelRaw != null)
                selectionPanelRaw.SetActive(false);

            if (inActiveSquadronHeader != null)
                inActiveSquadronHeader.SetActive(false);

            if (inActiveSquadronBackground != null)
                inActiveSquadronBackground.SetActive(false);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null info. squadData and squadronHelicopterData may
        /// be null; if either is, the card uses the base description and price and marks no
        /// armament as equipped. iconImage, nameText, the flag images and helicopterType are used
        /// without null checks, so the prefab must assign them.
        /// </summary>
        public void SetHelicopter([CanBeNull] global::SquadData squadData, [CanBeNull] global::SquadData.HelicopterData squadronHelicopterData, [NotNull] in EnhancedHelicopterInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            // Set helicopter.
            HelicopterInfo = info;

            // Set icon.
            iconImage.sprite = info.IconActive;

            // Set helicopter name.
            nameText.text = global::GameData.GetHelicopterName(info.name, HelicopterNameType.Formal);

            // Describe the helicopter based on its armament.
            var isSquadMissing = squadData == null || squadronHelicopterData == null;

            if (descriptionText != null)
            {
                // Armament 0 gives the plain history text; otherwise the squad's chosen armament
                // selects the text.
                if (isSquadMissing)
                    descriptionText.text = global::GameData.GetHelicopterHistory(info.name, 0);
                else
                    descriptionText.text = global::GameData.GetHelicopterHistory(info.name, squadronHelicopterData.Armament);
            }

            // Set price.
            if (priceText != null)
            {
                // Without squad data the price is GameData.PriceHelicopter with the fixed
                // arguments 1, 0 and false; with it, the price includes soldiers and depends on
                // the squad's generation.
                priceText.text = isSquadMissing ?
                    global::GameData.PriceHelicopter(info.name, 1, 0, false).ToString() :
                    squadronHelicopterData.GetPriceWithSoldiers(squadData.Generation).ToString();
            }

            // Check generations and set it.
            var generations = info.Generations;

            // Text i stands for generation i + 1: with Generations {2, 3}, texts 1 and 2 are shown
            // and text 0 is hidden.
            for (var i = 0; i < generationTexts.Length; i++)
                generationTexts[i].SetActive(generations.Exists(g => g == i + 1));

            // Adjust modifications.
            const int MIN = 1;

            // Armament slots are numbered 1 to 4 and map to modifications[i - 1]; slots without an
            // array entry are skipped. With ArmamentAmount 2, slots 1 and 2 are shown and slots 3
            // and 4 are hidden.
            for (var i = MIN; i <= 4; i++)
            {
                var index = i - MIN;

                if (index < 0 || index >= modifications.Length)
                    continue;

                var modification = modifications[index];
                var modificationEnabled = modifications[index].transform.Find("Enabled").gameObject;
                var modificationDisabled = modifications[index].transform.Find("Disabled").gameObject;

                modification.SetActive(i <= info.ArmamentAmount);

                // The slot equal to the squad's Armament shows its Enabled child and every other
                // slot shows Disabled; with no squad data, both children stay hidden.
                if (modificationEnabled != null)
                    modificationEnabled.SetActive(squadronHelicopterData != null && squadronHelicopterData.Armament == i);

                if (modificationDisabled != null)
                    modificationDisabled.SetActive(squadronHelicopterData != null && squadronHelicopterData.Armament != i);
            }

            // Disable flags.
            imageSoviet.enabled = false;
            // Both flags are cleared first, so only the current nation's flag stays on when a card
            // is refilled.
            imageUSA.enabled = false;

            // Set flag.
            switch (info.Nation)
            {
                // Each supported nation enables its own flag and tints every image in colorImages
                // with its nation colour.
                case EnhancedNation.USSR:
                    imageSoviet.enabled = true;

                    for (var i = 0; i < colorImages.Length; i++)
                        colorImages[i].color = colorSoviet;

                    break;

                case EnhancedNation.USA:
                    imageUSA.enabled = true;

                    for (var i = 0; i < colorImages.Length; i++)
                        colorImages[i].color = colorUSA;

                    break;

                // Any other nation throws after the icon, texts and slots above have already been
                // updated.
                default:
                    throw new ArgumentOutOfRangeException(nameof(info.Nation), info.Nation, null);
            }

            // Set combat class.
            var combatClass = info.CombatClass;

            helicopterType.SetType(in combatClass);

            // Adjust others.
            AdjustContextUsage();
        }

        /// <summary>
        /// Stores the state and refreshes the overlays, so the selection panel and the squadron
        /// background swap immediately.
        /// </summary>
        public void SetSelection(bool activeState)
        {
            // Set state.
            IsSelected = activeState;

            // Adjust others.
            AdjustContextUsage();
        }

        /// <summary>
        /// The header follows squadron membership in both states. The background shows only while
        /// the card is unselected, so a selected squadron helicopter shows the selection panel in
        /// its place.
        /// </summary>
        public void AdjustContextUsage()
        {
            var instance = JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance();
            var isInSquadron = instance.IsSquadronHelicopter(HelicopterInfo);

            // Set context usage.
            if (inActiveSquadronHeader != null)
                inActiveSquadronHeader.SetActive(isInSquadron);

            if (IsSelected)
            {
                if (selectionPanel != null)
                    selectionPanel.SetActive(true);

                if (selectionPanelRaw != null)
                    selectionPanelRaw.SetActive(true);

                if (inActiveSquadronBackground != null)
                    inActiveSquadronBackground.SetActive(false);
            }
            else
            {
                if (selectionPanel != null)
                    selectionPanel.SetActive(false);

                if (selectionPanelRaw != null)
                    selectionPanelRaw.SetActive(false);

                if (inActiveSquadronBackground != null)
                    inActiveSquadronBackground.SetActive(isInSquadron);
            }
        }

        /// <summary>
        /// Outside helicopter editing, a click selects this card through the editor; while the
        /// editor is editing a helicopter, the same click opens the edit panel instead.
        /// </summary>
        private void OnHelicopterSelected()
        {
            if (HelicopterInfo == null)
                return;

            // Select the helicopter.
            if (!JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().IsEditingHelicopter)
            {
                JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().SelectHelicopter(this);
                return;
            }

            // Show edit panel.
            JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ShowEditHelicopter(this);
        }

        private void OnHelicopterEdit()
        {
            if (HelicopterInfo == null)
                return;

            // Show edit panel.
            JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().ShowEditHelicopter(this);
        }

        /// <summary>
        /// Works only for a helicopter the editor finds in the squadron by name. The flight uses
        /// that squad entry's model, armament, door gunner variant, flares and camo, with false as
        /// the first argument.
        /// </summary>
        private void OnHelicopterTestFlight()
        {
            if (HelicopterInfo == null)
                return;

            // Check if helicopter has been found in squadron and launch the training flight.
            var squadHeli = JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().GetSquadronHelicopter(HelicopterInfo.name);

            if (squadHeli == null)
                return;

            // Launch training flight.
            JEMSingletonBehaviour<EnhancedTrainingFlight>.GetInstance().LaunchTrainingFlight(false, squadHeli.Model,
                squadHeli.Armament, squadHeli.DoorGunnerVariant, squadHeli.Flares, squadHeli.CamoNum);
        }

        /// <summary>
        /// Removal is left to the editor, which receives this card.
        /// </summary>
        private void OnHelicopterRemove()
        {
            if (HelicopterInfo == null)
                return;

            // Remove the helicopter from the squadron being edited.
            JEMSingletonBehaviour<EnhancedGUIEditor>.GetInstance().RemoveSelectedHelicopterFromSquadron(this);
        }
    }
}
