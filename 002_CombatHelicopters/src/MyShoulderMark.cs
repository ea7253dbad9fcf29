/*
 * Shows the current rank of profile -1 on the attached AwardView. For the rank after it, shows
 * that rank's icon and a progress percentage. Start fills both and subscribes ProfileUpdated to
 * the static OwnProfileUpdated event, and each later update repeats the same two steps.
 */
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.Common;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(AwardView))]
public class MyShoulderMark : MonoBehaviour
{
    [FormerlySerializedAs("TriggerForNextRank")] public EventTrigger triggerForNextRank;
    [FormerlySerializedAs("NextRankRoot")]public GameObject nextRankRoot;

    [SerializeField, FormerlySerializedAs("RankData")] Awards rankData;
    [FormerlySerializedAs("NextRankImage")] public Image nextRankImage;
    [FormerlySerializedAs("NextRankProgress")] public TextMeshProUGUI nextRankProgress;

    private void Start()
    {
        Refresh();

        PlayersProfilesManager _profile = JEMSingletonBehaviour<PlayersProfilesManager>.GetInstance();
        PrepareNextRank(_profile.GetPlayerRank(-1),_profile.GetRankProgress(-1));

        // Подписываемся на обновления профиля
        PlayersProfilesManager.OwnProfileUpdated.AddListener(ProfileUpdated);
    }

    private void OnDestroy()
    {
        // The event is static and outlives this component, so without this removal it would keep a
        // reference to the component and call ProfileUpdated after destruction.
        PlayersProfilesManager.OwnProfileUpdated.RemoveListener(ProfileUpdated);
    }

    private void Refresh()
    {
        var _view = this.GetComponent<AwardView>();
        if (_view != null)
        {
            _view.AwardID = GetCurrentMilitaryRank();
        }
    }
    private void ProfileUpdated()
    {
        Refresh();
        PlayersProfilesManager _profile = JEMSingletonBehaviour<PlayersProfilesManager>.GetInstance();
        PrepareNextRank(_profile.GetPlayerRank(-1),_profile.GetRankProgress(-1));
    }
    
    
    private void PrepareNextRank(int currentRank, int progressPercent)
    {
        // Looks up the rank after currentRank, so rank 4 with progress 60 shows rank 5's icon and
        // the text "60%". If rankData has no next entry, as at the last rank, only the image
        // object is hidden and the progress text is not touched here.
        if (rankData.Data.TryGetValue(currentRank+1,out var _ranksData))
        {
            nextRankImage.sprite = _ranksData.Icon;
            nextRankProgress.text = $"{progressPercent}%";
            nextRankImage.gameObject.SetActive(true);
        }
        else
        {
            nextRankImage.gameObject.SetActive(false);
        }
    }
        
    
    private static int GetCurrentMilitaryRank()
    {
        return JEMSingletonBehaviour<PlayersProfilesManager>.GetInstance().GetPlayerRank(-1);
    }
}
