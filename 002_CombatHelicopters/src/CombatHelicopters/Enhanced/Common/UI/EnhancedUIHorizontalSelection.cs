/*
 * A left/right option picker. The previous and next buttons step through Options with wrap-around,
 * and the label shows the current option, localized unless ForceNoLocalization is set. Every
 * change raises OnSelectionChanged with the index and the raw key. SetDisableState greys out the
 * label and blocks the buttons but leaves Selection as it is.
 */
using System;
using CombatHelicopters.HUD;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.Common.UI
{
    [DisallowMultipleComponent]
    public sealed class EnhancedUIHorizontalSelection : MonoBehaviour
    {
        public Button PreviousButton;
        public Button NextButton;
        
        [Space]
        public TextMeshProUGUI SelectedOption;

        [Space]
        public bool ForceNoLocalization;
        public string[] Options;

        public Color NormalColor = Color.white;
        public Color DisableColor = Color.grey;
        
        public int Selection { get; private set; }
        public bool IsDisabled { get; private set; }
        public event Action<int, string> OnSelectionChanged;

        private void Awake()
        {
            NextButton.onClick.AddListener(MoveSelectionNext);
            PreviousButton.onClick.AddListener(MoveSelectionBack);

            // With empty Options the label keeps its text, no event fires, and every selection
            // method returns early.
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
            
            // SetSelection clamps, while the button steps below wrap around: with 3 options,
            // SetSelection(5) gives 2.
            Selection = Mathf.Clamp(index, 0, Options.Length - 1);
            RefreshSelection();
        }

        public void MoveSelectionNext()
        {
            if (Options.Length == 0)
            {
                return;
            }

            // Wraps at the end: with 3 options, Next from index 2 goes to 0.
            Selection++;
            if (Selection >= Options.Length)
            {
                Selection = 0;
            }

            RefreshSelection();
        }

        public void MoveSelectionBack()
        {
            if (Options.Length == 0)
            {
                return;
            }

            // Wraps at the start: with 3 options, Back from index 0 goes to 2.
            Selection--;
            if (Selection < 0)
            {
                Selection = Options.Length - 1;
            }

            RefreshSelection();
        }

        /// <summary>
        /// Drops every handler at once, including handlers added by other objects.
        /// </summary>
        public void RemoveAllSubscriptions()
        {
            OnSelectionChanged = null;
        }

        private void RefreshSelection()
        {
            // The label shows the localized text, but the event still passes the raw key from
            // Options.
            SelectedOption.text = ForceNoLocalization ? Options[Selection] : Localization.Get(Options[Selection]);
            OnSelectionChanged?.Invoke(Selection, Options[Selection]);
        }

        /// <summary>
        /// Only the buttons and the label colour change. SetSelection and the Move methods do not
        /// check IsDisabled, so code can still change the selection.
        /// </summary>
        public void SetDisableState(in bool disableState)
        {
            IsDisabled = disableState;
            
            PreviousButton.interactable = !disableState;
            NextButton.interactable = !disableState;
            SelectedOption.color = disableState ? DisableColor : NormalColor;
        }
    }
}
