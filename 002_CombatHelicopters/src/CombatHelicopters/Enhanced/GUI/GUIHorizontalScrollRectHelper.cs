/*
 * Steps a ScrollRect's horizontal normalized position by a fixed amount per button press, and can
 * save and later re-apply that position. Each step moves by kek / itemAmount plus itemSpace as a
 * fraction of the content width, is clamped to 0..1, and raises OnNext or OnPrevious.
 * _internalPosition tracks the stepped value separately from the ScrollRect, so dragging the view
 * does not change where the next step starts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    [RequireComponent(typeof(ScrollRect))]
    public sealed class GUIHorizontalScrollRectHelper : MonoBehaviour
    {
        [Space]
        public float itemSpace = 6f;
        
        public float kek = 2f;
        
        public ScrollRect ScrollRect { get; private set; }

        [Space]
        public Button nextButton;
        public Button previousButton;
        
        public int itemAmount;

        private float _internalPosition;

        private float _lastScrollPosition;

        public event Action OnNext;
        public event Action OnPrevious;
        
        private void Awake()
        {
            ScrollRect = GetComponent<ScrollRect>();

            if (nextButton != null)
                nextButton.onClick.AddListener(SelectNext);
            
            if (previousButton != null)
                previousButton.onClick.AddListener(SelectPrevious);
        }

        public void SelectNext()
        {
            // Example: itemSpace 6, content width 600, itemAmount 10 and kek 2 give 0.2 + 0.01 =
            // 0.21 per step. An itemAmount of 0 gives an infinite step, which the clamp turns into
            // 1.
            float ratio = itemSpace / ScrollRect.content.sizeDelta.x;
            
            float selectPosition = _internalPosition;
            selectPosition += (1f / itemAmount * kek) + ratio;
            if (selectPosition > 1f)
                selectPosition = 1f;

            ScrollRect.horizontalNormalizedPosition =_internalPosition = selectPosition;
            
            OnNext?.Invoke();
        }

        public void SelectPrevious()
        {
            float ratio = itemSpace / ScrollRect.content.sizeDelta.x;
            
            float selectPosition = _internalPosition;
            selectPosition -= (1f / itemAmount * kek) + ratio;
            if (selectPosition < 0f)
                selectPosition = 0f;
            
            ScrollRect.horizontalNormalizedPosition =_internalPosition = selectPosition;
            
            OnPrevious?.Invoke();
        }
        
        public void KeepScrollPosition()
        {
            if (ScrollRect != null)
            {
                _lastScrollPosition = ScrollRect.horizontalNormalizedPosition;
            }
        }
        
        public void RestoreScrollPosition()
        {
            if (ScrollRect != null)
            {
                // The value is re-applied after 0.1 s through MonoBehaviour.Invoke. Calling this
                // without an earlier KeepScrollPosition applies the default 0.
                Invoke(nameof(Delayed), 0.1f);
            }
        }

        private void Delayed()
        {
            ScrollRect.horizontalNormalizedPosition = _lastScrollPosition;
        }
    }
}
