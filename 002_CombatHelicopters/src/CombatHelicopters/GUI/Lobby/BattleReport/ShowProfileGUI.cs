/*
 * Shows a player's profile panel for a given Steam id, side and name. UpdateProfile stores the
 * request and sets shouldInitialize. The PlayerProfile child is found only in Start. Whichever of
 * UpdateProfile, OnEnable or Start runs once both the request and the child exist calls
 * InitializeProfile, which clears the flag so each request is built once.
 */
using UnityEngine;
using UnityEngine.UI;

using CombatHelicopters.Common;

namespace CombatHelicopters.GUI.Lobby.BattleReport
{
    public class ShowProfileGUI : MonoBehaviour
    {
        public Button closeButton;

        private PlayerProfile PlayerProfile;
        
        private string playerName = "";
        private string steamId = "";
        private int sideId;
        private bool shouldInitialize;

        public void UpdateProfile(string profileId, EnhancedNationTeam side, string pname)
        {
            steamId = profileId;
            // The side value is shifted down by one, so an enum value of 1 becomes side index 0.
            sideId = (int)side - 1;
            playerName = pname;

            shouldInitialize = true;

            // The profile is built right away only when the panel is active and Start has already
            // found the child; otherwise OnEnable or Start picks up the pending request.
            if (isActiveAndEnabled && PlayerProfile != null)
            {
                InitializeProfile();
            }
        }

        private void OnEnable()
        {
            if (PlayerProfile != null && shouldInitialize)
            {
                InitializeProfile();
            }
        }

        private void OnDisable()
        {
            gameObject.SetActive(false);
        }

        private void InitializeProfile()
        {
            // The flag is cleared first, so a later OnEnable does not rebuild the same profile.
            shouldInitialize = false;

            this.PlayerProfile.InitBySteamId(steamId, sideId, playerName);
            this.PlayerProfile.HelmetRotator.IsAutoRotation = true;

            PlayerProfile.gameObject.SetActive(true);
        }


        // Start is called before the first frame update
        void Start()
        {
            // The listener is replaced rather than added, so the close button has a single
            // handler.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() => Close());

            this.PlayerProfile = this.GetComponentInChildren<PlayerProfile>();

            if (shouldInitialize)
            {
                InitializeProfile();
            }
        }

        private void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
