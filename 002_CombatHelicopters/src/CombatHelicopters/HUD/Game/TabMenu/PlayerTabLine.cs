/*
 * Fills one scoreboard row from a PlayerRecord: the name, with the model tag while the player is
 * alive, the rank award, the frag, capture and sortie counts, a dead marker and, when the row is
 * the local player's, a highlight panel. SetParameters stores the player's ID, and a press on the
 * row's button passes that ID to the callback given with it. Clear hides the row's contents.
 */
using System.Text;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using static CombatStatistics;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;


namespace CombatHelicopters.HUD.Game.TabMenu
{
    public class PlayerTabLine : ModernBehaviour
    {
        [Space(10f)]
        [SerializeField]
        private bool ModelFirst = true;
        [SerializeField]
        private int MaximumTextLength = 22;
        [SerializeField]
        private int ThreeDotsLength = 2;
        public Button SelectButton;

        [SerializeField]
        private Text Nickname;
        [SerializeField]
        private AwardView Rank;
        [SerializeField]
        private Text Frags;
        [SerializeField]
        private Text Captures;
        [SerializeField]
        private Text Sorties;
        [SerializeField]
        private GameObject DeadObject;
        [SerializeField]
        private GameObject InfoObject;
        [SerializeField]
        private GameObject SelfPanel;

        private PlayerIdCallback OnPressed;
        private int currentPlayerId;

        /// <summary>
        /// A row can be filled again and again; removing all listeners before adding one keeps each
        /// press to a single callback. whenPressed may be null, and ButtonPressed checks for that.
        /// </summary>
        public void SetParameters(PlayerRecord player, PlayerIdCallback whenPressed = null)
        {
            InfoObject.SetActive(true);
            OnPressed = whenPressed;
            SelectButton.onClick.RemoveAllListeners();
            SelectButton.onClick.AddListener(() => { ButtonPressed(); });
            UpdateName(player);
            UpdateRank(player);
            currentPlayerId = player.ID;
            Frags.text = player.Frag.ToString();
            Captures.text = player.Capture.ToString();
            Sorties.text = player.Sortie.ToString();
            DeadObject.SetActive(!player.alive);
            if (SelfPanel != null)
                SelfPanel.SetActive(player.ID == PhotonStarter.Ref.LocalPlayerId());
        }

        private void UpdateName(PlayerRecord player)
        {
            var sb = new StringBuilder();
            // The 3 covers the brackets and the space around the model. For example, with
            // MaximumTextLength 22 and the live model "Mi-24", the limit is 22 - 8 = 14, so a
            // 20-character name becomes its first 12 characters plus "..." (15 characters).
            int nameMaxLength = MaximumTextLength - (player.alive ? (player.Model.Length + 3) : 0);
            string displayName = player.Name;
            if (displayName.Length > nameMaxLength)
                displayName = displayName.Substring(0, (nameMaxLength - ThreeDotsLength)) + "...";
            // A live player shows "[Model] Name" when ModelFirst is set, or "Name [Model]" when it
            // is not; a dead player shows only the name, with the full MaximumTextLength.
            if (player.alive)
            {
                if (!ModelFirst)
                    sb.Append(displayName).Append(" ");
                sb.Append("[").Append(player.Model).Append("]");
                if (ModelFirst)
                    sb.Append(" ").Append(displayName);
            }
            else
            {
                sb.Append(displayName);
            }
            Nickname.text = sb.ToString();
        }

        private void UpdateRank(PlayerRecord player)
        {
            // The rank comes from the profiles manager by ID, not from the record.
            Rank.AwardID = PlayersProfilesManager.Instance.GetPlayerRank(player.ID);
        }

        private void ButtonPressed()
        {
            if (OnPressed != null)
                OnPressed(currentPlayerId);
        }

        public void Clear()
        {
            InfoObject.SetActive(false);
            DeadObject.SetActive(false);
            if (SelfPanel != null)
                SelfPanel.SetActive(false);
        }

        public delegate void PlayerIdCallback(int playerId);
    }
}
