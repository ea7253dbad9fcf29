/*
 * Fills the rank popup with the player's current rank from the profiles manager: its localized
 * name, looked up through the awards rank table, and its badge ID. It also rebinds Close to hide
 * Body.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class RankAchievedGUI : MonoBehaviour
{
    public Text RankName;
    public AwardView RankView;
	public Button CloseButton;
	public GameObject Body;

    public void Prepare()
    {
        CloseButton.onClick.RemoveAllListeners();
        CloseButton.onClick.AddListener(() => { Body.SetActive(false); });

        int currentRank = GetCurrentMilitaryRank();
        var ranksList = Singleton<AwardsManager>.Instance.Ranks;
        AwardData r;
        // A rank missing from the table logs an error and leaves the name empty, but the badge ID
        // is still set.
        if (ranksList.Data.TryGetValue(currentRank, out r))
        {
            RankName.text = Localization.Get(string.Format("Lobby.Profile.Rank.{0}", r.LocalizationID));
        }
        else
        {
            Debug.LogErrorFormat("RankAchievedGUI.Prepare() ERROR rankID={0} not found", currentRank);
            RankName.text = String.Empty;
        }
        RankView.AwardID = currentRank;
    }

    int GetCurrentMilitaryRank()
    {
        int rankID = Singleton<PlayersProfilesManager>.Instance.GetPlayerRank();

        return rankID;
    }

    public bool IsShowing()
	{
        return Body.activeSelf;
	}
}
