using JEM.Unity.Common;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.HUD;

namespace CombatHelicopters.GUI.Lobby.BattleReport
{
    /// <summary>
    /// Fills the pop-up that announces the player's military rank after a battle. Prepare gets the
    /// rank from PlayersProfilesManager and looks up its localization id in the AwardsManager rank
    /// table to build the title text. It hands the same rank id to the award badge even when the
    /// lookup fails. Body is the panel root, hidden by the close button and checked by IsShowing.
    /// </summary>
    public class RankAchievedGUI : MonoBehaviour
    {
        public Text RankName;
        public AwardView RankView;
        public Button CloseButton;
        public GameObject Body;

        public void Prepare()
        {
            // Existing listeners are cleared, so repeated Prepare calls leave a single close
            // handler.
            CloseButton.onClick.RemoveAllListeners();
            CloseButton.onClick.AddListener(() => Body.SetActive(false));

            var newMilitaryRank = GetCurrentMilitaryRank();
            if (JEMSingletonBehaviour<AwardsManager>.Instance.Ranks.Data.TryGetValue(newMilitaryRank, out var rankInfo))
            {
                RankName.text = Localization.Get($"Lobby.Profile.Rank.{rankInfo.LocalizationID}");
            }
            else
            {
                Debug.LogErrorFormat("RankAchievedGUI.Prepare() ERROR rankID={0} not found", newMilitaryRank);
                // An unknown rank leaves the title blank instead of showing a raw localization
                // key.
                RankName.text = string.Empty;
            }

            RankView.AwardID = newMilitaryRank;
        }

        int GetCurrentMilitaryRank()
        {
            return JEMSingletonBehaviour<PlayersProfilesManager>.Instance.GetPlayerRank(-1);
        }

        public bool IsShowing()
        {
            return Body.activeSelf;
        }
    }
}
