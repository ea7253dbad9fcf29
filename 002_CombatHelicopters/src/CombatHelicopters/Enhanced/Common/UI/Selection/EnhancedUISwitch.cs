/*
 * Turns left and right arrow input into a SwitchChange event that carries true for right and false
 * for left, and can also fire an Animator trigger on the matching side. The arrow buttons are
 * wired in Awake. An interactable state set before Awake is stored and then applied to the Button
 * found there.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.Common.UI.Selection
{
    public sealed class EnhancedUISwitch : MonoBehaviour
    {
        /// <summary>
        /// Hashed once, so every trigger call uses the same integer id.
        /// </summary>
        private static readonly int OnChangeTrigger = Animator.StringToHash("OnChange");

        public Button Button { get; private set; }
        public Button leftButton, rightButton;
        
        public Animator leftChange;
        public Animator rightChange;

        public event SwitchChange OnChange;

        /// <summary>
        /// When false, the arrow buttons are not wired, and moves must come from calls to
        /// MoveSwitch.
        /// </summary>
        public bool registerInBuildButtonsSwitchHandles = true;
        
        private bool _isEditing;
        private bool _isInteractable;
        /// <summary>
        /// Records that SetInteractable has run, which may happen before Awake has fetched Button.
        /// </summary>
        private bool _isInteractableSet;
        
        private void Awake()
        {
            Button = GetComponent<Button>();

            if (registerInBuildButtonsSwitchHandles)
            {
                if (leftButton != null)
                {
                    // Clicks pass silently as true, so they raise OnChange without setting an
                    // animator trigger.
                    leftButton.onClick.AddListener(() => { MoveSwitch(false, true); });
                }
                
                if (rightButton != null)
                {
                    rightButton.onClick.AddListener(() => { MoveSwitch(true, true); });
                }
            }

            if (_isInteractableSet && Button != null)
            {
                Button.interactable = _isInteractable;
            }
        }
        
        public bool GetInteractable()
        {
            return Button.interactable;
        }

        /// <summary>
        /// The arrows are updated even when Button is absent, and the value is always stored for
        /// Awake.
        /// </summary>
        public void SetInteractable(bool value)
        {
            _isInteractable = value;
            _isInteractableSet = true;

            if (Button != null)
            {
                Button.interactable = value;
            }
            
            if (leftButton != null)
            {
                leftButton.interactable = value;
            }

            if (rightButton != null)
            {
                rightButton.interactable = value;
            }
        }

        public void MoveSwitch(bool isRight, bool silently = false)
        {
            // Both triggers are cleared first so that a trigger left over from an earlier move
            // cannot fire afterwards.
            leftChange.ResetTrigger(OnChangeTrigger);
            rightChange.ResetTrigger(OnChangeTrigger);

            if (isRight)
            {
                if (!silently)
                {
                    rightChange.SetTrigger(OnChangeTrigger);
                }

                // Listeners are notified even when silently is true; that flag only skips the
                // animation.
                OnChange?.Invoke(true);
                return;
            }
            
            if (!silently)
            {
                leftChange.SetTrigger(OnChangeTrigger);
            }

            OnChange?.Invoke(false);
        }
    }
}
