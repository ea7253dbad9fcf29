/*
 * Shows the player's squads as a list of entries, each a container prefab holding a SquadInfo
 * under its "SquadPlace" child plus "SelectSquad" and "EditSquad" buttons. UpdateSquadList takes
 * the squads, optionally filtered by nation and generation, and grows or hides pooled entries
 * through SetItemsAmount. It then fills the entries and runs UpdateSquadronResearch, which also
 * runs on every ProgressManager update. That check marks squads that are not researched or lack
 * valid points, and when the current squad is not usable it picks another through OnSquadClicked.
 * Pointer enter and exit animate the panel height between BaseHeight and the list's height.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.WorldCommon.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace CombatHelicopters.GUI.Squad
{
    public class SmallSquadList : GUIBehaviour
    {
        [SerializeField] //the Squadlist
        private RectTransform ListContents;

        [Space(10), SerializeField] //the item to instantiate
        private GameObject SquadObjectContainerPrefab;

        [SerializeField]
        private GameObject SquadInfoPrefab;

        [Space(10), SerializeField] //the button that allows to create new squads
        private Transform CreateSquadButton;

        /// <summary>
        /// Pool of created entries in list order; 20 is only the starting capacity. Each
        /// SquadInfo's parent.parent is its container, because it is spawned under the container's
        /// SquadPlace child.
        /// </summary>
        private List<SquadInfo> SquadInfos = new List<SquadInfo>(20);
        /// <summary>
        /// Collapsed height, taken from the layout in Awake; OnEnable returns the panel to it.
        /// </summary>
        private float BaseHeight;

        /// <summary>
        /// Starts as an empty handler so SquadSelect can call it without a null check.
        /// </summary>
        public Action<SquadData> OnSquadClicked = (a) => { };

        public delegate void SquadEditRequested(SquadData squadData);

        [Header("Expanding"), SerializeField]
        private float ExpandedHeight = 1000f;

        [SerializeField]
        private float ExpandTime = 0.4f;

        [SerializeField]
        private float ShrinkTime = 0.2f;

        /// <summary>
        /// ExpandRoutine shows this object while shrinking and hides it while expanding.
        /// </summary>
        [SerializeField]
        private GameObject ObjectTodisable;
        /// <summary>
        /// The running height animation; it is stopped before a new one starts so two never drive
        /// the height at once.
        /// </summary>
        private Coroutine ExpandCoroutine;
        private bool firstUpdate = true;
        private SinglePlayerMenuGUI.MenuCallbackPack callbackPack;

        private void Awake()
        {
            BaseHeight = RectTransform.sizeDelta.y;
        }

        private void Start()
        {
            // Added in Start and removed in OnDestroy so a destroyed list is no longer called on
            // progress updates.
            ProgressManager.ProgressManagerUpdated.AddListener(UpdateSquadronResearch);
        }

        private void OnDestroy()
        {
            ProgressManager.ProgressManagerUpdated.RemoveListener(UpdateSquadronResearch);
        }

        private void OnEnable()
        {
            firstUpdate = true;
            // Re-enabling always starts collapsed, even if the panel was hidden while expanded.
            RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, BaseHeight);
        }

        public void UpdateSquadList(EnhancedNationTeam nationTeam = EnhancedNationTeam.Unknown, List<int> generations = null, bool selectSquadIfNone = false, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null, bool showOfflineSquadrons = false)
        {
            // Kept for SquadEdit, which uses its onSquadEdit in place of the active PlayMenuGUI
            // when set.
            callbackPack = callbacks;
            List<SquadData> squadList = PlayerData.SquadList;
            // With a nation given, generations must hold at least one entry, since only its first
            // is used for the filter.
            if (nationTeam != EnhancedNationTeam.Unknown) //then filter the squadlist to show only the ones enabled for that squad
                squadList = PlayerData.GetSquadListFor(nationTeam, generations[0], in showOfflineSquadrons);
            SetItemsAmount(squadList.Count);
            for (int i = 0; i < squadList.Count; i++)
            {
                SquadData data = squadList[i];
                bool isCurrentSquad = data == PlayerData.CurrentSquad;
                var info = SquadInfos[i];
                info.SetSquad(data, isCurrentSquad, callbacks);
                // Temporary squads get no edit button.
                info.transform.parent.parent.Find("EditSquad").gameObject.SetActive(!data.TemporarySquad);
            }
            UpdateSquadronResearch();
        }

        private void UpdateSquadronResearch()
        {
            // foundSelectedSquadron ends true only if the current squad sits on a shown entry and
            // is usable; lastValidSquadron ends as the last usable squad in list order.
            var foundSelectedSquadron = false;
            SquadData lastValidSquadron = null;
            foreach (var squadInfo in SquadInfos)
            {
                // Hidden pool entries may still hold old squads, so they are skipped.
                if (squadInfo.transform.parent.parent.gameObject.activeSelf && squadInfo.Squad != null)
                {
                    var isCurrentSquad = squadInfo.Squad == PlayerData.CurrentSquad;

                    if (ProgressManager.Instance.IsReady())
                    {
                        // A squad is usable only when it is both researched and has valid points;
                        // only then is its select button shown.
                        var validPoints = squadInfo.Squad.CheckIfPointValid();
                        var researched = squadInfo.Squad.CheckIfResearched();

                        //if we have a valid squad, then make this one selectable, otherwise deselect it
                        if (validPoints && researched)
                        {
                            lastValidSquadron = squadInfo.Squad;
                            squadInfo.transform.parent.parent.Find("SelectSquad").gameObject.SetActive(true);
                        }
                        else
                        {
                            squadInfo.transform.parent.parent.Find("SelectSquad").gameObject.SetActive(false);
                        }

                        //if we found the currently selected squadron, check if its researched - otherwise remember it
                        if (isCurrentSquad) {
                            foundSelectedSquadron = validPoints && researched;
                        }

                        //update our info
                        if (!researched)
                        {
                            // Not researched takes precedence: a squad failing both checks shows
                            // only the not-researched front.
                            squadInfo.FrontNotResearched.SetActive(true);
                            squadInfo.FrontNotValidPoints.SetActive(false);
                        }
                        else
                        if (!validPoints)
                        {
                            squadInfo.FrontNotResearched.SetActive(false);
                            squadInfo.FrontNotValidPoints.SetActive(true);
                        }
                        else
                        {
                            squadInfo.FrontNotResearched.SetActive(false);
                            squadInfo.FrontNotValidPoints.SetActive(false);
                        }
                        
                    }
                    else //no progress, everything else blank
                    {
                        // Before progress data is ready nothing is checked: every shown squad is
                        // selectable and the current one counts as found, so no switch happens.
                        if(isCurrentSquad)
                            foundSelectedSquadron = true;

                        squadInfo.FrontNotResearched.SetActive(false);
                        squadInfo.FrontNotValidPoints.SetActive(false);
                        squadInfo.transform.parent.parent.Find("SelectSquad").gameObject.SetActive(true);
                    }
                }
            }
            // Example: A usable, B current but not researched, and C usable gives C, which is
            // passed on as if it were clicked. With no usable squad nothing changes.
            if (!foundSelectedSquadron && lastValidSquadron != null)
            {
                SquadSelect(lastValidSquadron);
            }
        }

        private void SetItemsAmount(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                // The pool grows by one entry only when the loop reaches its end, so existing
                // entries are reused.
                if (i == SquadInfos.Count)
                {
                    GameObject listItemParent = SquadObjectContainerPrefab.Spawn(ListContents);

                    SquadInfo squadInfo = SquadInfoPrefab.Spawn(listItemParent.transform.Find("SquadPlace")).GetComponent<SquadInfo>();

                    // Puts the squad info before the other children under SquadPlace.
                    squadInfo.transform.SetAsFirstSibling();
                    SquadInfos.Add(squadInfo);

                    Button squadButton = listItemParent.transform.Find("SelectSquad").GetComponent<Button>();
                    // The handlers capture the SquadInfo rather than its squad, so a click uses
                    // whatever squad the entry shows at that moment.
                    squadButton.onClick.AddListener(() => SquadSelect(squadInfo));

                    squadInfo.SetSelectButton(squadButton);

                    listItemParent.transform.Find("EditSquad").GetComponent<Button>().onClick.AddListener(() => SquadEdit(squadInfo));
                }
                
                SquadInfos[i].transform.parent.parent.gameObject.SetActive(true);
            }


            // Leftover entries are hidden, not destroyed, so a later, longer list can reuse them.
            for (int i = amount; i < SquadInfos.Count; i++)
            {
                SquadInfos[i].transform.parent.parent.gameObject.SetActive(false);
            }

            // Keeps the create-squad button after all entries.
            if (CreateSquadButton != null)
                CreateSquadButton.SetAsLastSibling();
        }

        private void SquadSelect(SquadInfo squadInfo)
        {
            SquadSelect(squadInfo.Squad);
        }

        private void SquadSelect(SquadData squadData)
        {
            OnSquadClicked(squadData);
        }

        private void SquadEdit(SquadInfo squadInfo)
        {
            if(callbackPack != null) {
                callbackPack.onSquadEdit.Invoke(squadInfo.Squad);
                return;
            }
            PlayMenuGUI.ActiveInstance.EditSquadRequested(squadInfo.Squad);
        }

        #region Expanding List Logic

        public void PointerEnter()
        {
            if (ExpandCoroutine != null)
                StopCoroutine(ExpandCoroutine);

            // The target is the content height clamped between BaseHeight and ExpandedHeight. For
            // example, with base 200 and max 1000, content of 600 gives 600, 1500 gives 1000 and
            // 150 gives 200.
            float finalHeight = Mathf.Max(BaseHeight, Mathf.Min(ListContents.rect.height, ExpandedHeight));
            ExpandCoroutine = StartCoroutine(ExpandRoutine(finalHeight, ExpandTime, false));
        }

        public void PointerExit()
        {
            if (ExpandCoroutine != null)
                StopCoroutine(ExpandCoroutine);

            // Shrinks back from whatever height the interrupted animation had reached.
            ExpandCoroutine = StartCoroutine(ExpandRoutine(BaseHeight, ShrinkTime, true));
        }

        IEnumerator ExpandRoutine(float height, float time, bool enable)
        {
            ObjectTodisable.SetActive(enable);
            float start = RectTransform.sizeDelta.y;

            float delta = height - start;
            // The duration scales with the distance left relative to the full range, keeping the
            // speed constant; e.g. ExpandTime 0.4, a range of 800 and 400 to go gives 0.2 seconds.
            time = time * Mathf.Abs(delta) / (ExpandedHeight - BaseHeight);

            float elapsed = 0;

            while (elapsed < time)
            {
                // Linear step from the start height. elapsed can pass time on the last frame, so
                // the exact height is set after the loop.
                RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, start + delta * (elapsed / time));
                elapsed += Time.deltaTime;
                yield return null;
            }

            RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, height);

            // Cleared so the pointer handlers know no animation is running.
            ExpandCoroutine = null;
        }
        #endregion
    }
}
