/*
 * Shows the player's current military rank through the attached AwardView. While the pointer is
 * over TriggerForNextRank, it also shows a popup with the next rank's icon and the progress
 * percent. Rank and progress are read from PlayersProfilesManager, called with -1, at start and
 * whenever the own-profile update event fires.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(AwardView))]
public class MyShoulderMark : MonoBehaviour
{
    public EventTrigger TriggerForNextRank;
    public GameObject NextRankRoot;

    [SerializeField]
    private Awards RankData;
    public Image NextRankImage;
    public Text NextRankProgress;

    public void Refresh()
    {
        var awardControl = GetComponent<AwardView>();
        if (null != awardControl)
        {
            awardControl.AwardID = GetCurrentMilitaryRank();
        }
    }

    private int GetCurrentMilitaryRank()
    {
        return Singleton<PlayersProfilesManager>.Instance.GetPlayerRank(-1);
    }

    public void ProfileUpdated()
    {
        Refresh();

        PrepareNextRank(Singleton<PlayersProfilesManager>.Instance.GetPlayerRank(-1), Singleton<PlayersProfilesManager>.Instance.GetRankProgress(-1));
    }

    private void Start()
    {
        Refresh();

        PrepareNextRank(Singleton<PlayersProfilesManager>.Instance.GetPlayerRank(-1), Singleton<PlayersProfilesManager>.Instance.GetRankProgress(-1));

        // The subscription lasts from Start to OnDestroy, so profile updates are still applied
        // while the object is disabled.
        Singleton<PlayersProfilesManager>.Instance.OwnProfileUpdated.AddListener(ProfileUpdated);

        TriggerForNextRank.AddTrigger(EventTriggerType.PointerEnter, ShowNextRank);
        TriggerForNextRank.AddTrigger(EventTriggerType.PointerExit, HideNextRank);
        HideNextRank();
    }

    private void OnDisable()
    {
        // Hiding here means the popup is not visible when the object is enabled again.
        HideNextRank();
    }

    private void OnDestroy()
    {
        Singleton<PlayersProfilesManager>.Instance.OwnProfileUpdated.RemoveListener(ProfileUpdated);
        TriggerForNextRank.DelTrigger(EventTriggerType.PointerEnter, ShowNextRank);
        TriggerForNextRank.DelTrigger(EventTriggerType.PointerExit, HideNextRank);
    }

    private void ShowNextRank(BaseEventData data = null)
    {
        NextRankRoot.SetActiveWithTest(true);
    }

    private void HideNextRank(BaseEventData data = null)
    {
        NextRankRoot.SetActiveWithTest(false);
    }

    /// <summary>
    /// Looks up the rank after currentRank in RankData. Example: rank 4 with progress 37 shows rank
    /// 5's icon and the text "37%". When there is no entry for the next rank, the icon is hidden
    /// and the text keeps its previous value.
    /// </summary>
    private void PrepareNextRank(int currentRank, int progressPercent)
    {
        AwardData data;
        if (RankData.Data.TryGetValue(currentRank + 1, out data))
        {
            NextRankImage.sprite = data.Icon;
            NextRankProgress.text = string.Empty + progressPercent + "%";

            NextRankImage.gameObject.SetActiveWithTest(true);
        }
        else
        {
            // hide icon
            NextRankImage.gameObject.SetActiveWithTest(false);
        }
    }
}
