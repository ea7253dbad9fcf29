/*
 * Shows one sprite from the options array in the selectedOption Image and lets the player step
 * through the sprites with the EnhancedUISwitch that must sit on the same GameObject. Awake routes
 * the switch's OnChange to MoveSelectionNext or MoveSelectionBack, which wrap around at the ends,
 * while SetSelection clamps instead. Each change goes through RefreshSelection to update the image
 * and then, unless suppressed, through EmitSelectionEvent to notify listeners. An override sprite
 * can replace the shown image for a while without moving Selection.
 */
using CombatHelicopters.Enhanced.Common.UI.Selection;
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.Common.UI
{
    [RequireComponent(typeof(EnhancedUISwitch))]
    public sealed class EnhancedUISpriteSelection : MonoBehaviour
    {
        /// <summary>
        /// Receives the current index and options[Selection], so listeners get the selected option
        /// even while an override sprite is on screen.
        /// </summary>
        public event Action<int, Sprite> OnSelectionChanged; 
        
        [Space]
        public Image selectedOption;

        public Color textColorNormal = Color.white, textColorDisabled = Color.gray;

        public int Selection { get; private set; }
        public bool IsDisabled { get; private set; }
        public EnhancedUISwitch Switch { get; private set; }

        [Space]
        public Sprite[] options;
        
        /// <summary>
        /// Set once SetDisableState has run, so Awake can reapply the state to a Switch that did
        /// not exist yet when the call was made.
        /// </summary>
        private bool _disableSet;
        private Sprite _overrideSprite;

        [SerializeField] private bool _autoSelectOnAwake = true;
        
        private void Awake()
        {
            Switch = GetComponent<EnhancedUISwitch>();
            // The switch passes true for a move to the right and false for a move to the left.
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

            // SetDisableState may run before Awake, while Switch is still null and cannot be
            // updated.
            if (_disableSet)
            {
                Switch.SetInteractable(!IsDisabled);
            }

            if (_autoSelectOnAwake)
            {
                // With no options, Selection stays at its default and no event is raised.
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
        public Sprite GetSelection()
        {
            return options[Selection];
        }

        public void SetSelection(int index, bool emit = true)
        {
            if (options.Length == 0)
            {
                return;
            }

            // Out-of-range indexes are clamped, not wrapped: with three options, 7 becomes 2 and
            // -1 becomes 0.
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

            // Wraps past the end: with three options, index 2 steps to 0.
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

            // Wraps below zero: with three options, index 0 steps back to 2.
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

            // The image tint is set here directly, so the disabled look applies even before Awake
            // has fetched Switch.
            selectedOption.color = disableState ? textColorDisabled : textColorNormal;
        }

        /// <summary>
        /// Selection is kept; it falls back to index 0 when it is past the end of the
        /// new array.
        /// </summary>
        public void SetOptions(Sprite[] array, bool emit = true)
        {
            if (array.Length == 0)
            {
                throw new ArgumentException("Value cannot be an empty collection.", nameof(array));
            }

            options = array;

            if (Selection >= options.Length)
            {
                Selection = 0;
            }

            RefreshSelection();

            if (emit)
            {
                EmitSelectionEvent();
            }
        }

        public void RefreshSelection()
        {
            // An override sprite takes priority over the selected option, and Selection is left
            // untouched, so removing the override shows the option again.
            if (_overrideSprite == null)
            {
                if (options.Length > Selection)
                {
                    selectedOption.sprite = options[Selection];
                    return;
                }

                // Selection is past the end of a non-empty array, so it is reset to the first
                // option.
                if (options.Length != 0)
                {
                    Selection = 0;
                    selectedOption.sprite = options[0];
                    return;
                }

                Debug.LogErrorFormat("{0}: Can't refresh selection, Options == NULL, or empty", name);
                return;
            }
            
            selectedOption.sprite = _overrideSprite;
        }

        public void SetOverrideSprite([NotNull] Sprite sprite)
        {
            if (sprite == null)
            {
                throw new ArgumentNullException(nameof(sprite));
            }

            _overrideSprite = sprite;
            
            RefreshSelection();
        }
        
        public void RemoveOverrideText()
        {
            _overrideSprite = null;
            RefreshSelection();
        }

        public void EmitSelectionEvent()
        {
            // Runs after each selection change unless emit is false, and callers can also use it
            // to announce the current choice again.
            OnSelectionChanged?.Invoke(Selection, options[Selection]);
        }
    }
}
