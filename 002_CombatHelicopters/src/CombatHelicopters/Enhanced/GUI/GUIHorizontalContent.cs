/*
 * Shows a window over a list of RectTransforms: the selected item, up to showPreviousAmount items
 * before it and up to showNextAmount after it, wrapping around the ends of the list. The forward
 * and backward buttons, wired in Awake, move Position by one and either wrap or stop at the ends
 * depending on canLoop. Each move or selection redraws by hiding every item, then re-enabling the
 * visible ones and reordering them as last siblings: previous items, then the selected one, then
 * the next ones. The change event fires only when the redrawn Position differs from _lastPosition,
 * and the setters reset that field to -1 to force a notification.
 */
using System;
using System.Collections.Generic;
using JEM.Unity.Extension;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    public sealed class GUIHorizontalContent : MonoBehaviour
    {
        public int Position { get; private set; }
        
        [Space]
        public int showPreviousAmount = 1;
        public int showNextAmount = 1;
        [Space]
        public bool canLoop = true;

        [Space] 
        public List<RectTransform> contentCollection = new List<RectTransform>();
        public Button buttonForward;
        public Button buttonBackward;

        /// <summary>
        /// -1 marks "nothing reported yet", so the next redraw always raises
        /// OnCollectionPositionChanged.
        /// </summary>
        private int _lastPosition = -1;

        public event Action<RectTransform> OnCollectionPositionChanged;

        private void Awake()
        {
            if (buttonForward != null) buttonForward.onClick.AddListener(MoveForward);
            if (buttonBackward != null) buttonBackward.onClick.AddListener(MoveBackward);
        }

        /// <summary>
        /// position is not range-checked. On a non-empty list, an index outside it throws in
        /// RedrawCollection when the list is indexed.
        /// </summary>
        public void SetCollection(List<RectTransform> collection, int position)
        {
            _lastPosition = -1;
            
            Position = position;
            
            contentCollection = collection;
            RedrawCollection(position);
        }
        
        public void SetCollection(List<RectTransform> collection)
        {
            _lastPosition = -1;
            
            Position = 0;
            
            contentCollection = collection;
            RedrawCollection(0);
        }

        public void SetEvent(Action<RectTransform> onCollectionPositionChanged)
        {
            // Replaces any handlers added with += rather than adding to them.
            OnCollectionPositionChanged = onCollectionPositionChanged;
        }

        public void Select(int index)
        {
            _lastPosition = -1;
            
            Position = index;
            // On an empty list, Mathf.Clamp(index, 0, -1) can leave Position at -1 or 0, but the
            // redraw returns at once because the list is empty.
            Position = Mathf.Clamp(Position, 0, contentCollection.Count - 1);
            RedrawCollection();
        }
        
        public void ClearEvents()
        {
            OnCollectionPositionChanged = null;
        }
        
        public void SelectAny()
        {
            // A valid Position is kept, and only an out-of-range one is reset to 0.
            if (Position < 0 || Position >= contentCollection.Count)
                Position = 0;
            
            RedrawCollection();
        }
        
        public void MoveForward()
        {
            // With canLoop off, the last item is a hard stop. With it on, stepping past the end
            // wraps: Count 3 and Position 2 moves to 0.
            if (!canLoop && (Position + 1) >= contentCollection.Count)
                return;
            
            Position++;
            if (Position >= contentCollection.Count)
                Position = 0;
            
            RedrawCollection();
        }

        public void MoveBackward()
        {
            if (!canLoop && (Position - 1) < 0)
                return;
            
            Position--;
            // Wraps to the last index. On an empty list this gives -1, and the redraw does
            // nothing.
            if (Position < 0)
                Position = contentCollection.Count - 1;
            
            RedrawCollection();
        }

        private void RedrawCollection()
        {
            RedrawCollection(Position);
        }

        private void RedrawCollection(int position)
        {
            if (contentCollection.Count == 0)
                return;

            List<Transform> leftTransforms = new List<Transform>();
            
            RectTransform selectedTransform = contentCollection[position];
            
            List<Transform> rightTransforms = new List<Transform>();
            
            int nextPosition = position;
            // The limits are clamped to Count so the loops end even for large amounts. With Count
            // 3, Position 2 and showNextAmount 2, the right side is items 0 and 1. When the
            // amounts reach Count, the neighbours can repeat the selected item or each other.
            int nextLimit = Mathf.Clamp(showNextAmount, 0, contentCollection.Count);
            while(rightTransforms.Count < nextLimit)
            {
                nextPosition++;
                
                if (nextPosition >= contentCollection.Count)
                    nextPosition = 0;
                
                RectTransform t = contentCollection[nextPosition];
                rightTransforms.Add(t);
            }
            
            // Starts from Position rather than the position argument. Every call shown passes a
            // value equal to Position.
            int previousPosition = Position;
            int previousLimit = Mathf.Clamp(showPreviousAmount, 0, contentCollection.Count);
            while(leftTransforms.Count < previousLimit)
            {
                previousPosition--;
                
                if (previousPosition < 0)
                    previousPosition = contentCollection.Count - 1;
                
                RectTransform t = contentCollection[previousPosition];
                leftTransforms.Add(t);
            }
            
            // Hiding everything first keeps items from the previous window from staying visible.
            for (int i = 0; i < contentCollection.Count; i++)
            {
                contentCollection[i].SetActive(false);
            }

            // Each SetAsLastSibling pushes the item to the end, so the final order is previous
            // items, selected, then next items. The left list was gathered moving away from the
            // selection, so with several previous items the nearest one comes first and the
            // farthest sits just before the selected item.
            foreach (Transform t in leftTransforms)
            {
                Component tc = t;
                tc.SetActive(true);
                tc.transform.SetAsLastSibling();
            }

            selectedTransform.SetActive(true);
            selectedTransform.transform.SetAsLastSibling();
            
            foreach (Transform t in rightTransforms)
            {
                Component tc = t;
                tc.SetActive(true);
                tc.transform.SetAsLastSibling();
            }

            // Comparing against _lastPosition keeps a redraw at the same index from notifying
            // again.
            if (_lastPosition != Position)
            {
                _lastPosition = Position;
                OnCollectionPositionChanged?.Invoke(selectedTransform);
            }
        }
    }
}
