/*
 * Tab-style navigation. Clicking an item's button selects that item: the previous item's panel
 * fades out and, SwitchDelay seconds later, the new item's panel fades in. At the same time a
 * selection shadow slides and resizes toward the selected button, and the dummy shadows copy its x
 * position and width. Every selection goes through InternalSelect. For UI clicks it first checks
 * for a repeat click and lets OnSelectionRequested cancel the change, and it then raises
 * OnItemSelected. Start selects an item automatically only once EnhancedPreparing.WasPreparedOnce
 * is true; otherwise a later OnEnable runs Start again. Two coroutines drive the shadow: the first
 * animates SelectionShadow and clears _isAdjustingPosition when it finishes, and the second
 * mirrors it while that flag is true.
 */
using System;
using System.Collections;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CombatHelicopters.Enhanced.Common.UI
{
    public sealed class EnhancedUINavigation : MonoBehaviour
    {
        public EnhancedUINavigationItem[] Items;
        
        [Space]
        public RectTransform SelectionShadow;
        public RectTransform[] DummySelectionShadows;

        [Space]
        public float SelectionTranslationSpeed = 10.0f;

        [Space]
        public bool AutoSelectAtStart;
        public string AutoSelectName;

        public EnhancedUINavigationItem SelectedItem;
        public RectTransform SelectedTransform;

        /// <summary>
        /// True while a shadow slide is running. OnEnable checks it so it does not start a second
        /// pair of coroutines.
        /// </summary>
        private bool _isAdjustingPosition;
        private Coroutine _adjustingPositionRoutine1;
        private Coroutine _adjustingPositionRoutine2;
        /// <summary>
        /// Set when Start ran before preparation had finished, so that OnEnable runs it again
        /// later.
        /// </summary>
        private bool _notStartedProperly;
        private Coroutine _delayedSelectionSwitchWorker;
        
        [Space] 
        public float SwitchDelay = 0.5f;

        /// <summary>
        /// Raised when a UI click hits the item that is already selected, instead of selecting it
        /// again.
        /// </summary>
        public event Action<EnhancedUINavigationItem> OnDuplicateRequested;
        /// <summary>
        /// Asked only for UI clicks, and returning false cancels the selection. With several
        /// handlers, the invocation returns the result of the last one.
        /// </summary>
        public event Func<EnhancedUINavigationItem, bool> OnSelectionRequested;
        public event Action<EnhancedUINavigationItem> OnItemSelected;


        private void Awake()
        {
            for (int i = 0; i < Items.Length; i++)
            {
                EnhancedUINavigationItem item = Items[i];
                
                if (item.Button == null)
                {
                    continue;
                }
                
                // item is declared inside the loop body, so each lambda captures its own item.
                // Items without a button are skipped and can only be selected from code.
                item.Button.onClick.AddListener(() => InternalSelect(item, true));
            }
        }

        private void Start()
        {
            if (!EnhancedPreparing.WasPreparedOnce)
            {
                _notStartedProperly = true;
                return;
            }

            if (!AutoSelectAtStart || Items.Length == 0)
            {
                return;
            }

            // An empty AutoSelectName picks the first item, and a name that is not found also
            // falls back to the first item.
            if (string.IsNullOrEmpty(AutoSelectName))
            {
                InternalSelect(Items[0], true);
            }
            else
            {
                if (GetItem(AutoSelectName, out EnhancedUINavigationItem item))
                {
                    InternalSelect(item, true);
                }
                else
                {
                    InternalSelect(Items[0], true);
                }
            }
        }

        private void OnEnable()
        {
            if (_notStartedProperly && EnhancedPreparing.WasPreparedOnce)
            {
                _notStartedProperly = false;
                // Runs Start once now that preparation has finished. The flag is cleared first, so
                // this happens only once.
                Start();
            }
            
            // When a slide is already running, the focus change below is skipped as well.
            if (_isAdjustingPosition)
            {
                return;
            }

            _isAdjustingPosition = true;
            
            _adjustingPositionRoutine1 = StartCoroutine(AdjustSelectionPosition1());
            _adjustingPositionRoutine2 = StartCoroutine(AdjustSelectionPosition2());
            
            // Gives event-system focus to the first item's button, whatever SelectedItem is.
            EventSystem.current.SetSelectedGameObject(Items[0].Button.gameObject);
        }

        /// <summary>
        /// Stopping both routines and clearing the flag lets the next OnEnable start a fresh slide.
        /// </summary>
        private void OnDisable()
        {
            if (_adjustingPositionRoutine1 != null)
            {
                StopCoroutine(_adjustingPositionRoutine1);
            }

            if (_adjustingPositionRoutine2 != null)
            {
                StopCoroutine(_adjustingPositionRoutine2);
            }

            _isAdjustingPosition = false;
        }

        /// <summary>
        /// A linear search by Name in which the first match wins. When nothing matches, item is set
        /// to default.
        /// </summary>
        public bool GetItem([NotNull] in string itemName, out EnhancedUINavigationItem item)
        {
            if (itemName == null)
            {
                throw new ArgumentNullException(nameof(itemName));
            }

            item = default;
            
            for (int i = 0; i < Items.Length; i++)
            {
                EnhancedUINavigationItem candidate = Items[i];
                if (candidate.Name == itemName)
                {
                    item = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Selection from code passes requestedByUI as false, so there is no repeat-click check and
        /// no chance to cancel, and selecting the current item again repeats the switch.
        /// </summary>
        public bool Select([NotNull] in string itemName)
        {
            if (itemName == null)
            {
                throw new ArgumentNullException(nameof(itemName));
            }
            
            if (GetItem(itemName, out EnhancedUINavigationItem item))
            {
                Select(item);
                return true;
            }

            return false;
        }

        public void Select(in EnhancedUINavigationItem item)
        {
            InternalSelect(item, false);
        }

        public void InternalSelect(in EnhancedUINavigationItem item, in bool requestedByUI)
        {
            // A repeat click only raises OnDuplicateRequested. Panels, the shadow and
            // OnItemSelected are left untouched.
            if (SelectedItem.Equals(item) && requestedByUI)
            {
                OnDuplicateRequested?.Invoke(item);
                return;
            }

            if (requestedByUI && OnSelectionRequested != null)
            {
                bool success = OnSelectionRequested.Invoke(item);

                if (!success)
                {
                    return;
                }
            }

            UIFadeAnimation previousPanel = null;
            
            // When there is no current panel, for example on the first selection, every item's
            // panel is hidden at once. Otherwise only the previous panel is hidden.
            if (SelectedItem.Panel == null)
            {
                foreach (EnhancedUINavigationItem itemToDisable in Items)
                {
                    if (itemToDisable.Panel == null)
                        continue;
                    
                    itemToDisable.Panel.SetActive(false, false);
                }
            }
            else
            {
                previousPanel = SelectedItem.Panel;
            }

            SelectedItem = item;
            
            // Cancels a switch still waiting on its delay. The new switch hides the panel of the
            // selection it is replacing.
            if (_delayedSelectionSwitchWorker != null)
            {
                StopCoroutine(_delayedSelectionSwitchWorker);
            }

            // A coroutine cannot start on an inactive object, so in that case the panels are
            // switched at once, with no delay.
            if (isActiveAndEnabled)
            {
                _delayedSelectionSwitchWorker = StartCoroutine(DelayedSelectionSwitch(previousPanel, SelectedItem.Panel));
            }
            else
            {
                _delayedSelectionSwitchWorker = null;
                
                if (previousPanel != null)
                {
                    previousPanel.SetActive(false, false);
                }

                if (SelectedItem.Panel != null)
                {
                    SelectedItem.Panel.SetActive(true, false);
                }
            }

            // The shadow's target is the selected button's RectTransform.
            SelectedTransform = item.Button.GetComponent<RectTransform>();

            if (_adjustingPositionRoutine1 != null)
            {
                StopCoroutine(_adjustingPositionRoutine1);
            }

            if (_adjustingPositionRoutine2 != null)
            {
                StopCoroutine(_adjustingPositionRoutine2);
            }

            // Set only while active; when inactive, OnEnable starts the slide later. It stays true
            // only while a slide runs.
            if (isActiveAndEnabled)
            {
                _isAdjustingPosition = true;
                _adjustingPositionRoutine1 = StartCoroutine(AdjustSelectionPosition1());
                _adjustingPositionRoutine2 = StartCoroutine(AdjustSelectionPosition2());
            }

            OnItemSelected?.Invoke(SelectedItem);
        }

        /// <summary>
        /// Hides the previous panel at once, waits SwitchDelay, then shows the next one. If this
        /// coroutine is stopped during the wait, the next panel stays hidden.
        /// </summary>
        private IEnumerator DelayedSelectionSwitch(UIFadeAnimation prev, UIFadeAnimation next)
        {
            if (prev != null)
            {
                prev.SetActive(false, false);
            }

            yield return new WaitForSeconds(SwitchDelay);

            if (next != null)
            {
                next.SetActive(true, false);
            }
            
            _delayedSelectionSwitchWorker = null;
        }

        private IEnumerator AdjustSelectionPosition1()
        {
            // With no target, the flag stays true, so AdjustSelectionPosition2 keeps running until
            // OnDisable or the next selection stops it.
            if (SelectedTransform == null)
            {
                yield break;
            }
            
            // Each frame moves deltaTime times speed of the remaining gap. At 60 fps with speed 10
            // that is about one sixth of the gap per frame, and at higher values Lerp clamps to a
            // jump. The loop ends when both x position and width are within 0.01.
            while (Math.Abs(SelectionShadow.anchoredPosition.x - SelectedTransform.anchoredPosition.x) > 0.01f || Math.Abs(SelectionShadow.sizeDelta.x - SelectedTransform.sizeDelta.x) > 0.01f)
            {
                float translationDelta = Time.deltaTime * SelectionTranslationSpeed;
            
                float x = Mathf.Lerp(SelectionShadow.anchoredPosition.x, SelectedTransform.anchoredPosition.x, translationDelta);
                SelectionShadow.anchoredPosition = new Vector2(x, SelectionShadow.anchoredPosition.y);

                x = Mathf.Lerp(SelectionShadow.sizeDelta.x, SelectedTransform.sizeDelta.x, translationDelta);
                SelectionShadow.sizeDelta = new Vector2(x, SelectionShadow.sizeDelta.y);
                
                yield return new WaitForEndOfFrame();
            }

            // Snaps to the exact target values once the gap is within the tolerance.
            SelectionShadow.anchoredPosition = new Vector2(SelectedTransform.anchoredPosition.x, SelectionShadow.anchoredPosition.y);
            SelectionShadow.sizeDelta = new Vector2(SelectedTransform.sizeDelta.x, SelectionShadow.sizeDelta.y);
            
            // Waiting one more frame before the flag is cleared gives AdjustSelectionPosition2 a
            // pass with the final values in place.
            yield return new WaitForEndOfFrame();
            
            _isAdjustingPosition = false;
            _adjustingPositionRoutine1 = null;
        }

        private IEnumerator AdjustSelectionPosition2()
        {
            // Copies only x position and width, and each dummy keeps its own y position and
            // height.
            while (_isAdjustingPosition)
            {
                for (int i = 0; i < DummySelectionShadows.Length; i++)
                {
                    RectTransform selectionShadow = DummySelectionShadows[i];
                    selectionShadow.anchoredPosition = new Vector2(SelectionShadow.anchoredPosition.x, selectionShadow.anchoredPosition.y);
                    selectionShadow.sizeDelta = new Vector2(SelectionShadow.sizeDelta.x, selectionShadow.sizeDelta.y);    
                }

                yield return new WaitForEndOfFrame();
            }
            
            _adjustingPositionRoutine2 = null;
        }
    }
}
