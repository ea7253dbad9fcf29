/*
 * Shows one string from the options array in a TextMeshPro label and passes it through
 * Localization.Get unless forceNoLocalization is set. The player steps through the array with the
 * EnhancedUISwitch required on the same GameObject. Awake hooks the switch's left and right moves
 * to MoveSelectionBack and MoveSelectionNext, which wrap, while SetSelection clamps. Each change
 * refreshes the label and, unless suppressed, raises OnSelectionChanged with the index and the raw
 * option string. Override text can replace the label without moving Selection.
 */
using CombatHelicopters.Enhanced.Common.UI.Selection;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.Common.UI
{
    [RequireComponent(typeof(EnhancedUISwitch))]
    public sealed class EnhancedUITextSelection : MonoBehaviour
    {
        /// <summary>
        /// Carries the option string as stored in options, not the localized text shown in the
        /// label.
        /// </summary>
        public event Action<int, string> OnSelectionChanged; 
        
        [Space]
        public TextMeshProUGUI selectedOption;

        /// <summary>
        /// When true, option strings are shown exactly as written; otherwise each one is used as a
        /// key for Localization.Get.
        /// </summary>
        [Space]
        public bool forceNoLocalization = false;
        public Color textColorNormal = Color.white, textColorDisabled = Color.gray;

        public int Selection { get; private set; }
        public bool IsDisabled { get; private set; }
        public EnhancedUISwitch Switch { get; private set; }

        public string[] options;
        
        /// <summary>
        /// Lets Awake apply a disable state that was set before Switch was fetched.
        /// </summary>
        private bool _disableSet;
        private string _overrideText;

        [SerializeField] private bool _autoSelectOnAwake = true;
        
        private void Awake()
        {
            Switch = GetComponent<EnhancedUISwitch>();
            Switch.OnChange += (right) =>
            {
                if (right)
                {
                    MoveSelectionNext();
                }
                else
                {
                    MoveSelectionBack();
                }
            };

            if (_disableSet)
            {
                Switch.SetInteractable(!IsDisabled);
            }

            if (_autoSelectOnAwake)
            {
                // An empty array leaves Selection at 0 and raises no event.
                if (options.Length < 1)
                {
                    return;
                }
                
                Selection = 0;
                RefreshSelection();
                EmitSelectionEvent();
            }
        }

        [UsedImplicitly]
        public string GetSelection()
        {
            return options[Selection];
        }

        public void SetSelection(int index, bool emit = true)
        {
            if (options.Length == 0)
            {
                return;
            }

            // Clamped, not wrapped: with four options, 9 becomes 3.
            Selection = Mathf.Clamp(index, 0, options.Length - 1);
            RefreshSelection();
            
            if (emit)
            {
                EmitSelectionEvent();
            }
        }

        public void MoveSelectionNext()
        {
            if (options.Length == 0)
            {
                return;
            }

            // Wraps to 0 after the last option, for example from 3 to 0 with four options.
            Selection++;
            if (Selection >= options.Length)
            {
                Selection = 0;
            }
            
            RefreshSelection();
            EmitSelectionEvent();
        }

        public void MoveSelectionBack()
        {
            if (options.Length == 0)
            {
                return;
            }

            // Wraps to the last option below zero, for example from 0 to 3 with four options.
            Selection--;
            if (Selection < 0)
            {
                Selection = options.Length - 1;
            }

            RefreshSelection();
            EmitSelectionEvent();
        }

        public void RemoveAllSubscriptions()
        {
            OnSelectionChanged = null;
        }

        public void SetDisableState(in bool disableState)
        {
            _disableSet = true;
            
            IsDisabled = disableState;

            if (Switch != null)
            {
                Switch.SetInteractable(!disableState);
            }

            // Only the label colour changes here; the arrows are handled by
            // Switch.SetInteractable.
            selectedOption.color = disableState ? textColorDisabled : textColorNormal;
        }

        /// <summary>
        /// Selection is not reset here; a new array shorter than the current index clamps it to
        /// the last option.
        /// </summary>
        public void SetOptions(string[] array, bool emit = true)
        {
            if (array.Length == 0)
            {
                throw new ArgumentException("Value cannot be an empty collection.", nameof(array));
            }

            options = array;
            Selection = Mathf.Clamp(Selection, 0, options.Length - 1);

            RefreshSelection();
            
            if (emit)
            {
                EmitSelectionEvent();
            }
        }

        public void RefreshSelection()
        {
            // Override text takes priority over the option while it is set, and Selection keeps
            // its value, so RemoveOverrideText brings the option back.
            if (string.IsNullOrEmpty(_overrideText))
            {
                // Indexes options[Selection] directly with no range fallback, so Selection must
                // already be valid, which the clamping and wrapping above keep it.
                selectedOption.text = forceNoLocalization ? options[Selection] : Localization.Get(options[Selection]);
                return;
            }

            selectedOption.text = _overrideText;
        }

        public void SetOverrideText([NotNull] string text)
        {
            _overrideText = text ?? throw new ArgumentNullException(nameof(text));
            RefreshSelection();
        }

        public void RemoveOverrideText()
        {
            _overrideText = null;
            RefreshSelection();
        }

        /// <summary>
        /// Private here, so the choice is announced only by the selection changes made inside this
        /// class.
        /// </summary>
        private void EmitSelectionEvent()
        {
            OnSelectionChanged?.Invoke(Selection, options[Selection]);
        }
    }
}
