/*
 * Shows the player's squads as a pooled list of slots that can expand on hover. UpdateSquadList
 * chooses the squads, SetItemsAmount grows the pool and shows exactly the needed slots, and each
 * slot's SquadInfo gets its squad. UpdateSquadronResearch then marks which squads can be picked,
 * and it reruns whenever ProgressManager reports an update. Select and edit buttons route to
 * OnSquadClicked and the edit callback, while PointerEnter and PointerExit animate the panel
 * height between the Awake height and a capped expanded height.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SmallSquadList : GuiBehaviour {
    [SerializeField]
    private RectTransform ListContents;

    [Space(10)]
    [SerializeField]
    private GameObject SquadObjectContainerPrefab;
    [SerializeField]
    private GameObject SquadInfoPrefab;

    [Space(10)]
    [SerializeField]
    private Transform CreateSquadButton;

    /// <summary>
    /// Height taken from the layout in Awake; OnEnable restores it and shrinking returns to it.
    /// </summary>
    private float BaseHeight;

    [SerializeField]
    private GameObject ObjectTodisable;

    [Header("Expanding")]
    [SerializeField]
    private float ExpandedHeight = 1000;
    [SerializeField]
    private float ExpandTime = 0.4f;
    [SerializeField]
    private float ShrinkTime = 0.2f;

    public delegate void SquadEditRequested(SquadData squadData);
    public Action<SquadData> OnSquadClicked = delegate { };

    /// <summary>
    /// Slot pool. Each SquadInfo sits under its container's SquadPlace, so transform.parent.parent
    /// is the container holding the SelectSquad and EditSquad buttons.
    /// </summary>
    private List<SquadInfo> SquadInfos = new List<SquadInfo>(20);

    private Coroutine ExpandCoroutine;
    private SinglePlayerMenuGUI.MenuCallbackPack callbackPack;

    private bool firstUpdate = true;

    private void Start() {
        Singleton<ProgressManager>.Instance.ProgressManagerUpdated.AddListener( UpdateSquadronResearch );
    }

    /// <summary>
    /// Skips the removal when the ProgressManager no longer exists.
    /// </summary>
    private void OnDestroy() {
        if (Singleton<ProgressManager>.Exists()) {
            Singleton<ProgressManager>.Instance.ProgressManagerUpdated.RemoveListener( UpdateSquadronResearch );
        }
    }

    private void Awake() {
        BaseHeight = RectTransform.sizeDelta.y;
    }

    void OnEnable(){
        firstUpdate = true;
        RectTransform.sizeDelta = new Vector2( RectTransform.sizeDelta.x, BaseHeight );
    }

    /// <summary>
    /// With nationTeam 0 every squad is listed; otherwise generations must hold at least one entry,
    /// as only its first is used for the filter. Temporary squads get no edit button.
    /// </summary>
    public void UpdateSquadList(int nationTeam = 0, List<int> generations = null, bool selectSquadIfNone = false, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null, bool showOfflineSquadrons = false) {

        callbackPack = callbacks;

        List<SquadData> squadDatas = PlayerData.SquadList;

        if (nationTeam != 0) {
            squadDatas = PlayerData.GetSquadListFor( nationTeam, generations[0], showOfflineSquadrons );
        }

        SetItemsAmount( squadDatas.Count );

        for (int i = 0; i < squadDatas.Count; i++) {
            SquadData squad = squadDatas[i];
            bool isCurrentSquad = (squad == PlayerData.CurrentSquad);
            var infoContainer = SquadInfos[i];
            infoContainer.SetSquad( squad, isCurrentSquad, callbacks );
            infoContainer.transform.parent.parent.Find( "EditSquad" ).gameObject.SetActiveWithTest( !squad.TemporarySquad );
        }

        UpdateSquadronResearch();
    }

    /// <summary>
    /// Only active slots that hold a squad count. When progress is ready, a squad is selectable
    /// only if it is researched and point-valid, and the overlay shows not-researched ahead of
    /// invalid points; when progress isn't ready, every squad is treated as playable. If the
    /// current squad isn't playable, the last playable slot in list order is selected through
    /// OnSquadClicked.
    /// </summary>
    void UpdateSquadronResearch() {

        bool isSelectedSquadPlayable = false;
        SquadData firstPlayable = null;

        foreach (SquadInfo info in SquadInfos) {
            if (info.transform.parent.parent.gameObject.activeSelf == false) {
                continue;
            }

            if (info.Squad == null) {
                continue;
            }

            bool isCurrentSquad = (info.Squad == PlayerData.CurrentSquad);

            if (Singleton<ProgressManager>.Instance.IsReady() == true) {
                bool squadronIsPlayable = info.Squad.CheckIfPointValid();

                bool squadronResearched = info.Squad.CheckIfResearched();

                if (squadronIsPlayable && squadronResearched) {
                    firstPlayable = info.Squad;
                    info.transform.parent.parent.Find("SelectSquad").gameObject.SetActiveWithTest( true );
                }
                else {
                    info.transform.parent.parent.Find("SelectSquad").gameObject.SetActiveWithTest( false );
                }

                if (isCurrentSquad) {
                    isSelectedSquadPlayable = squadronIsPlayable && squadronResearched;
                }

                if (!squadronResearched) {
                    info.FrontNotResearched.SetActiveWithTest( true );
                    info.FrontNotValidPoints.SetActiveWithTest( false );
                }
                else if (!squadronIsPlayable) {
                    info.FrontNotResearched.SetActiveWithTest( false );
                    info.FrontNotValidPoints.SetActiveWithTest( true );
                }
                else {
                    info.FrontNotResearched.SetActiveWithTest( false );
                    info.FrontNotValidPoints.SetActiveWithTest( false );
                }
            }
            else {
                if (isCurrentSquad) {
                    isSelectedSquadPlayable = true;
                }

                info.FrontNotResearched.SetActiveWithTest( false );
                info.FrontNotValidPoints.SetActiveWithTest( false );
                info.transform.parent.parent.Find( "SelectSquad" ).gameObject.SetActiveWithTest( true );
            }
        }

        if (!isSelectedSquadPlayable && firstPlayable != null) {
            SquadSelect( firstPlayable );
        }

    }

    /// <summary>
    /// Slots are only added, one per missing index, and never destroyed; surplus containers are
    /// deactivated for reuse. Example: a pool of 5 slots with amount 3 leaves slots 3 and 4 hidden.
    /// </summary>
    void SetItemsAmount(int amount) {
        for (int i = 0; i < amount; i++) {
            if (i == SquadInfos.Count) {
                var container = SquadObjectContainerPrefab.Spawn(ListContents);
                var script = SquadInfoPrefab.Spawn(container.transform.Find("SquadPlace")).GetComponent<SquadInfo>();

                script.transform.SetAsFirstSibling();
                SquadInfos.Add(script);

                Button button = container.transform.Find("SelectSquad").GetComponent<Button>();

                // The lambda captures this slot's SquadInfo, so the button reports whatever squad
                // the slot holds when clicked.
                button.onClick.AddListener(() => SquadSelect(script));

                script.SetSelectButton( button );

                container.transform.Find("EditSquad").GetComponent<Button>().onClick.AddListener(() => SquadEdit(script));
            }
        }

        // Enable / disable slot UI instances according to item count
        for (int i = 0; i < amount; i++) {
            SquadInfos[i].transform.parent.parent.gameObject.SetActive(true);
        }

        for (int i = amount; i < SquadInfos.Count; i++) {
            SquadInfos[i].transform.parent.parent.gameObject.SetActive(false);
        }

        // Moves the create button to the end among its siblings so it stays after newly spawned
        // containers.
        if (CreateSquadButton != null) {
            CreateSquadButton.SetAsLastSibling();
        }
    }

    private void SquadSelect(SquadInfo squadInfo) {
        SquadSelect(squadInfo.Squad);
    }

    private void SquadSelect(SquadData squadData) {
        #region NEW
        OnSquadClicked(squadData);
        #endregion
    }

    /// <summary>
    /// Prefers the edit callback from the last UpdateSquadList call, and falls back to the active
    /// PlayMenuGUI otherwise.
    /// </summary>
    private void SquadEdit(SquadInfo squadInfo) {
        if (callbackPack != null) {
            callbackPack.onSquadEdit(squadInfo.Squad);
        }
        else {
            PlayMenuGUI.ActiveInstance.EditSquadRequested(squadInfo.Squad);
        }
    }

    public void PointerEnter() {
        if (ExpandCoroutine != null) StopCoroutine(ExpandCoroutine);
        // The target is the content height clamped between BaseHeight and ExpandedHeight. A
        // running animation is stopped first so two never fight.
        float height = Mathf.Max(BaseHeight, Mathf.Min(ListContents.rect.height, ExpandedHeight));
        ExpandCoroutine = StartCoroutine(ExpandRoutine(height, ExpandTime, false));
    }

    public void PointerExit() {
        if (ExpandCoroutine != null) StopCoroutine(ExpandCoroutine);
        ExpandCoroutine = StartCoroutine(ExpandRoutine(BaseHeight, ShrinkTime, true));
    }

    private IEnumerator ExpandRoutine(float height, float time, bool enable) {
        // ObjectTodisable is hidden while expanding and shown again when shrinking begins.
        ObjectTodisable.SetActive(enable);
        float start = RectTransform.sizeDelta.y;
        float delta = height - start;
        // Duration scales with the distance over the full range. For example, BaseHeight 200,
        // ExpandedHeight 1000, ExpandTime 0.4 and a target of 600 from 200 give 0.4 * 400 / 800 =
        // 0.2 s; a zero distance skips the loop.
        time = time * Mathf.Abs(delta) / (ExpandedHeight - BaseHeight);
        float elapsed = 0;
        while (elapsed < time) {
            RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, start + delta * (elapsed / time));
            elapsed += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact target, since the last interpolated step stops short of it.
        RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, height);
        ExpandCoroutine = null;
    }
}
