/*
 * Wraps a TMP dropdown. It fills the dropdown from Options, localized unless ForceNoLocalization
 * is set, and keeps Selection within range. Whenever the selection is refreshed, whether from code
 * or from the user, it raises OnSelectionChanged with the index and the raw option key.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HUD;
using TMPro;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common.UI
{
    [DisallowMultipleComponent]
    public sealed class EnhancedUIDropdownSelection : MonoBehaviour
    {
        public TMP_Dropdown SelectedOption;

        [Space]
        public bool ForceNoLocalization;
        public string[] Options;

        /// <summary>
        /// True while a user change is being applied. Any onValueChanged callback nested inside
        /// that work is ignored.
        /// </summary>
        bool _internalChange;

        public int Selection { get; private set; }

        public event Action<int, string> OnSelectionChanged;

        private void Awake()
        {
            RebuildOptions();
            // User picks go through SetSelection, so they are clamped and raise OnSelectionChanged
            // the same way calls from code do.
            SelectedOption.onValueChanged.AddListener((index) => {
                if (_internalChange)
                    return;
                _internalChange = true;
                SetSelection(index);
                _internalChange = false;
            });
        }

        public void RebuildOptions()
        {
            var options = new List<TMP_Dropdown.OptionData>();
            foreach (string optionText in Options)
            {
                options.Add(new TMP_Dropdown.OptionData { text = ForceNoLocalization ? optionText : Localization.Get(optionText) });
            }
            
            SelectedOption.ClearOptions();
            SelectedOption.AddOptions(options);

            // A rebuild resets the selection to the first option and raises the event. With empty
            // Options the dropdown ends up empty and Selection is left as it was.
            if (Options.Length >= 1)
            {
                Selection = 0;
                RefreshSelection();
            }
        }

        public void SetSelection(int index)
        {
            if (Options.Length == 0)
            {
                return;
            }

            // Out-of-range input is clamped, not wrapped: with 3 options, 7 becomes 2 and -1
            // becomes 0.
            Selection = Mathf.Clamp(index, 0, Options.Length - 1);
            RefreshSelection();
        }

        private void RefreshSelection()
        {
            SelectedOption.value = Selection;
            // Listeners receive the unlocalized key from Options, not the text shown in the
            // dropdown.
            OnSelectionChanged?.Invoke(Selection, Options[Selection]);
        }
    }
}
