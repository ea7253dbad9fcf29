/*
 * Fills one participant row in the pregame lobby. OnlyName shows a bare name and hides everything
 * else. OnlyRegular fills in the rank, the helicopter icons, the profile button and an optional
 * kick button. OnlySelf, OnlyAdmin and OnlySelfAdmin each call OnlyRegular first and then switch
 * on the highlight or the admin sign. Every mode keeps the mute toggle hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Pregame
{
    public class LobbyParticipantGUI : MonoBehaviour
    {
        public delegate void CallbackWithSteamId(string steamId);


        public Text                     playerName;
        public AwardView                rank;
        public List<GameObject>         helicopters;
        public List<Image>              helicopterImages;
        public List<Tooltip>            helicopterTooltips;
        public Button                   hiddenButton;
        public GameObject               highlight;
        public Button                   kickButton;
        public Image                    adminSign;
        public Toggle                   muteToggle;
        public CallbackWithSteamId      OnProfile;
        public CallbackWithSteamId      OnKick;

        /// <summary>
        /// Used for a row that shows only text: every other widget, including the kick button and
        /// the profile button, is switched off.
        /// </summary>
        public void OnlyName(string name)
        {
            playerName.text = name;
            playerName.gameObject.SetActive(true);
            rank.gameObject.SetActive(false);
            helicopters.ForEach(h => h.SetActive(false));
            hiddenButton.gameObject.SetActive(false);
            highlight.SetActive(false);
            adminSign.gameObject.SetActive(false);
            kickButton.gameObject.SetActive(false);
            muteToggle.gameObject.SetActive(false);
        }

        /// <summary>
        /// The kick button is shown only when kickCallback is not null. Every derived mode passes
        /// null, so only a direct OnlyRegular call can show it.
        /// </summary>
        public void OnlyRegular(string name, int rankId, string steamId, List<string> heloModels,
            CallbackWithSteamId profileCallback, CallbackWithSteamId kickCallback = null)
        {
            playerName.text = name;
            rank.AwardID    = rankId;
            OnProfile       = profileCallback;
            if (kickCallback != null)
            {
                kickButton.gameObject.SetActive(true);
                kickButton.onClick.RemoveAllListeners();
                // The listener reads the OnKick field when it is clicked, not when it is added.
                // That is why assigning OnKick on the next line still takes effect.
                kickButton.onClick.AddListener(() => { OnKick(steamId); });
                this.OnKick = kickCallback;
            }
            else
            {
                kickButton.gameObject.SetActive(false);
            }

            // Slots past the end of heloModels are hidden. For example, 3 slots and 2 models show
            // slots 0 and 1 and hide slot 2. helicopterImages and helicopterTooltips need entries
            // at every index that gets filled.
            for (int i = 0, c = helicopters.Count; i < c; i++)
            {
                if (i < heloModels.Count)
                {
                    string heloId = heloModels[i];
                    helicopterImages[i].overrideSprite = GameData.GetHelicopterInfo(heloId).IconActive;
                    helicopterTooltips[i].SetTexts(0, GameData.GetHelicopterNameCode(heloId));
                    helicopters[i].SetActive(true);
                }
                else
                {
                    helicopters[i].SetActive(false);
                }
            }

            playerName.gameObject.SetActive(true);
            rank.gameObject.SetActive(true);
            hiddenButton.gameObject.SetActive(true);
            muteToggle.gameObject.SetActive(false);
            adminSign.gameObject.SetActive(false);
            highlight.SetActive(false);
            hiddenButton.gameObject.SetActive(true);
            // Old listeners are removed first, so filling the row again does not stack profile
            // callbacks. The steamId is captured per call.
            hiddenButton.onClick.RemoveAllListeners();
            hiddenButton.onClick.AddListener(() => { OnProfile(steamId); });
        }

        /// <summary>
        /// Builds on the regular row and turns on the highlight, which marks the local player. The
        /// profile listener is registered again with the same steamId.
        /// </summary>
        public void OnlySelf(string name, int rankId, string steamId, List<string> heloModels,
            CallbackWithSteamId profileCallback)
        {
            OnlyRegular(name, rankId, steamId, heloModels, profileCallback, null);
            muteToggle.gameObject.SetActive(false);
            highlight.SetActive(true);
            hiddenButton.gameObject.SetActive(true);
            hiddenButton.onClick.RemoveAllListeners();
            hiddenButton.onClick.AddListener(() => { OnProfile(steamId); });
        }

        /// <summary>
        /// Combines the self highlight from OnlySelf with the admin sign.
        /// </summary>
        public void OnlySelfAdmin(string name, int rankId, string steamId, List<string> heloModels,
            CallbackWithSteamId profileCallback)
        {
            OnlySelf(name, rankId, steamId, heloModels, profileCallback);
            muteToggle.gameObject.SetActive(false);
            adminSign.gameObject.SetActive(true);
        }

        /// <summary>
        /// Like OnlySelf but without the highlight: a regular row plus the admin sign.
        /// </summary>
        public void OnlyAdmin(string name, int rankId, string steamId, List<string> heloModels,
            CallbackWithSteamId profileCallback)
        {
            OnlyRegular(name, rankId, steamId, heloModels, profileCallback, null);
            muteToggle.gameObject.SetActive(false);
            adminSign.gameObject.SetActive(true);
        }

        private void MuteToggledTo(string steamId, bool val)
        {
        }
    }
}
