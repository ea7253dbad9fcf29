/*
 * Displays one helicopter entry inside a squadron row, either in full through SetHelicopter or as
 * a bare passive icon through SetHelicopterSimple. The full path resolves the helicopter's info
 * from its data, fills icon, nation theming, name, price, generation markers, combat class and
 * armament slots, rewires the select button to report this entry's data, and resets selection.
 * SetSelection keeps the IsSelected flag and both masks in step, which the parent row relies on
 * when matching entries by HelicopterInfo.
 */
using System;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.HUD;
using static GameData;
using JetBrains.Annotations;
using JEM.Unity.UI.Animation;
using JEM.Unity.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    /// <summary>
    /// GUI helper script for a helicopter model info in the squadron panels.
    /// </summary>
    public sealed class GUIInfoProviderSquadronHelicopter : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Current helicopter data.
        /// </summary>
        public SquadData.HelicopterData HelicopterData { get; private set; }
        /// <summary>
        /// Current helicopter info.
        /// </summary>
        public EnhancedHelicopterInfo HelicopterInfo { get; private set; }
        /// <summary>
        /// Gets if this squad is selected.
        /// </summary>
        public bool IsSelected { get; private set; }
        #endregion

        #region UI - Common
        [FormerlySerializedAs("IconImage")]
        [Header("Common")] 
        public Image iconImage;

        [FormerlySerializedAs("GenerationText")]
        public TextMeshProUGUI generationText;
        [FormerlySerializedAs("GenerationTextDisplayType")]
        public GenerationDisplayType generationTextDisplayType;
        
        [FormerlySerializedAs("GenerationTexts")]
        public TextMeshProUGUI[] generationTexts;

        [FormerlySerializedAs("NameText")]
        public TextMeshProUGUI nameText;
        [FormerlySerializedAs("PriceText")]
        public TextMeshProUGUI priceText;
        
        [FormerlySerializedAs("HelicopterType")]
        [Space]
        public GUIInfoProviderHelicopterType helicopterType;

        [FormerlySerializedAs("Modifications")]
        [Space]
        public GameObject[] modifications;
        #endregion

        #region UI - State
        
        [FormerlySerializedAs("SelectionMask")]
        [Header("State")]
        public UIFadeAnimation selectionMask;
        [FormerlySerializedAs("NoSelectionMask")]
        public UIFadeAnimation noSelectionMask;

        #endregion

        #region UI - Nation

        [FormerlySerializedAs("NationThemeSoviet")]
        [Header("Nation")]
        public Image[] nationThemeSoviet;
        [FormerlySerializedAs("NationThemeUSA")]
        public Image[] nationThemeUSA;

        #endregion

        #region UI - Events

        [FormerlySerializedAs("SelectButton")]
        [Header("Events")]
        public Button selectButton;

        #endregion
        #region Functions - Unity

        private void Awake()
        {
            // Starts in the unselected look: selection mask hidden, no-selection mask shown.
            if (selectionMask != null)
                selectionMask.SetActive(false, true);
            if (noSelectionMask != null)
                noSelectionMask.SetActive(true, true);
        }

        #endregion

        #region Functions - Setters

        /// <summary>
        /// Set the helicopter data of this helper script.
        /// </summary>
        public void SetHelicopter([CanBeNull] SquadData squadron, [NotNull] SquadData.HelicopterData helicopterData, Action<SquadData.HelicopterData> onHelicopterSelected)
        {
            HelicopterData = helicopterData ?? throw new ArgumentNullException(nameof(helicopterData));
            // HelicopterInfo is assigned before the null check, so a failed lookup leaves it null
            // and then throws.
            var helicopterInfo = HelicopterInfo = helicopterData.GetHelicopterInfo();

            if (helicopterInfo == null)
                throw new NullReferenceException($"Unable to get info of helicopter data of model '{helicopterData.Model}'.");
            
            iconImage.sprite = helicopterInfo.IconActive;
            
            foreach (var image in nationThemeSoviet)
                image.enabled = helicopterInfo.Nation == CombatHelicopters.Common.EnhancedNation.USSR;

            foreach (var image in nationThemeUSA)
                image.enabled = helicopterInfo.Nation == CombatHelicopters.Common.EnhancedNation.USA;
            
            if (nameText != null)
                nameText.text = GameData.GetHelicopterName(helicopterInfo.name, HelicopterNameType.Formal);

            if (priceText != null)
            {
                // Without a squadron there is no generation to price against, so the label shows
                // "0".
                priceText.text = squadron != null
                    ? helicopterData.GetPriceWithSoldiers(squadron.generation).ToString()
                    : "0";
            }

            var generations = helicopterInfo.Generations;
            if (generationText != null)
                generationText.text = GUIHelper.GetHelicopterGenerationDisplayName(in generations, generationTextDisplayType);
            
            // Marker i shows when the generations list contains i + 1, e.g. generations {2, 3}
            // turn on markers 1 and 2 and hide marker 0.
            for (int i = 0; i < generationTexts.Length; i++)
                generationTexts[i].SetActive(generations.Exists(g => g == i + 1));
            
            if(helicopterType != null)
            {
                var combatClass = helicopterInfo.GetCombatClass(in helicopterData.Armament);
                helicopterType.SetType(in combatClass);
            }

            // Handles up to four armament slots, slot i at modifications[i - 1], skipping slots
            // past the array. Example: ArmamentAmount 2 and Armament 1 show slots 1 and 2, slot 1
            // on its Enabled child and slot 2 on Disabled, and hide slots 3 and 4.
            for (int i = 1, n = 4; i <= n; i++)
            {
                int index = i - 1;
                if (index < 0 || index >= modifications.Length) 
                    continue;
                
                var modification = modifications[index];
                // Each modification object needs children named "Enabled" and "Disabled"; if one
                // is missing, Find returns null and this line throws.
                var enable = modifications[index].transform.Find("Enabled").gameObject;
                var disable = modifications[index].transform.Find("Disabled").gameObject;
                
                modification.SetActive(helicopterInfo.ArmamentAmount >= i);
                enable.SetActive(helicopterData.Armament == i);
                disable.SetActive(helicopterData.Armament != i);
            }
            if (selectButton != null)
            {
                // Old listeners are removed so a reused entry reports only its current data; the
                // lambda reads the HelicopterData property at click time.
                selectButton.onClick.RemoveAllListeners();
                selectButton.onClick.AddListener(() =>
                {
                    onHelicopterSelected?.Invoke(HelicopterData);
                });
                
                // Audio.
                var button = selectButton.GetComponent<EnhancedAudioButton>();
                // The audio component is optional and is initialised only when present.
                if(button != null)
                    button.Init();
            }

            // Ends unselected, leaving the parent's TrySelectHelicopter to decide which entry is
            // highlighted.
            SetSelection(false);
        }

        /// <summary>
        /// Set the helicopter name of this helper script.
        /// </summary>
        public void SetHelicopterSimple([NotNull] in string helicopterName)
        {
            if (helicopterName == null)
                throw new ArgumentNullException(nameof(helicopterName));

            // An unknown name throws before anything on the entry changes.
            var helicopterInfo = GameData.GetHelicopterInfo(helicopterName);
            if(helicopterInfo == null)
                throw new NullReferenceException($"Failed to get helicopter info of name '{helicopterName}'.");
            
            
            // Only the icon is set; HelicopterData, HelicopterInfo, texts and selection keep their
            // earlier values.
            if (iconImage != null)
                iconImage.sprite = helicopterInfo.IconPassive;
        }

        /// <summary>
        /// Set the selection state of this helper script.
        /// </summary>
        public void SetSelection(in bool selectionState)
        {
            IsSelected = selectionState;
            
            if (selectionMask != null)
                selectionMask.SetActive(IsSelected, false);
            if (noSelectionMask != null)
                noSelectionMask.SetActive(!IsSelected, false);
        }

        #endregion
    }
}
