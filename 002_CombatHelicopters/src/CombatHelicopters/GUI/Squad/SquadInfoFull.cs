/*
 * Shows one squad in a list entry. The entry contains a SquadInfo card that is spawned into the
 * container on the first SetSquad and reused after that. It also shows a date label that reads as
 * the current squad when selected, and as the last activity date otherwise.
 */
namespace CombatHelicopters.GUI.Squad
{
    using HeliborneCommon.Utils;
    using HeliborneCommon.Utils.ModernBehaviour;
    using CombatHelicopters.HUD;
    using UnityEngine;
    using UnityEngine.UI;
    
    public class SquadInfoFull : GUIBehaviour
    {
        [SerializeField] [Space(10)] private Transform SquadInfoContainer;
        [SerializeField] private GameObject SquadInfoPrefab;

        private SquadInfo SquadInfo;
        
        [SerializeField] [Space(10)] private Text DateText;
        [SerializeField] private Image DateBackground;
        [SerializeField] private Sprite ActiveSprite;
        [SerializeField] private Sprite InactiveSprite;
        [SerializeField] private Color ActiveColor = Color.white;
        [SerializeField] private Color InactiveColor = Color.grey;

        public Button SelectButton;
        public Button EditButton;
        public Button DeleteButton;

        public void SetSquad(SquadData squad, bool isSelected)
        {
            if (SquadInfo == null)
            {
                GameObject squadInfo = SquadInfoPrefab.Spawn(SquadInfoContainer);
                SquadInfo = squadInfo.GetComponent<SquadInfo>();
            }

            SquadInfo.SetSquad(squad, isSelected);

            DateBackground.sprite = isSelected ? ActiveSprite : InactiveSprite;
            DateBackground.color = isSelected ? ActiveColor : InactiveColor;
            // The last-used date is formatted as day-month-year, for example 05-03-2021, and put
            // into the localized LastActivity pattern.
            DateText.text = isSelected ? Localization.Get("Lobby.Squad.SquadList.CurrentSquad") : string.Format(Localization.Get("Lobby.Squad.SquadList.LastActivity"), squad.LastUsed.ToString("dd-MM-yyyy"));
        }

        /// <summary>
        /// Only valid after SetSquad has spawned the card, because SquadInfo is null until then.
        /// </summary>
        public void DoRecycle()
        {
            SquadInfo.Recycle();
        }
    }
}
