/*
 * Drives one gamemode button. A click raises OnGamemodeSelected. SetSelection and SetDisableState
 * each set a flag and then recompute interactability from both flags, and SetSelection also shows
 * or hides the selection mask.
 */
using System;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIPlayBrowserGamemode : MonoBehaviour
    {
        public Button selectionButton;
        public UIFadeAnimation selectionMask;
        
        public bool IsSelected { get; private set; } = false;
        public bool IsDisabled { get; private set; } = false;

        public event Action OnGamemodeSelected;

        private void Awake()
        {
            selectionButton.onClick.AddListener(() => OnGamemodeSelected?.Invoke());
        }

        public void SetSelection(bool isSelected)
        {
            IsSelected = isSelected;
            
            AdjustButtonState();
            
            selectionMask.SetActive(isSelected);
        }

        public void SetDisableState(bool isDisabled)
        {
            IsDisabled = isDisabled;
            
            AdjustButtonState();
        }
        
        private void AdjustButtonState()
        {
            // The button is clickable only when neither flag is set. For example, selected and not
            // disabled gives false, so the current gamemode cannot be chosen again.
            selectionButton.interactable = !IsSelected && !IsDisabled;
        }
    }
}
