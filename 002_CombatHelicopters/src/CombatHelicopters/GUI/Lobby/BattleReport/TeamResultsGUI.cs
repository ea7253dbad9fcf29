using System.Collections.Generic;
using System.Linq;

using Steamworks;
using UnityEngine;
using UnityEngine.UI;

using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.GUI.Lobby.SteamFriends;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;

using JEM.Unity.Common;

namespace CombatHelicopters.GUI.Lobby.BattleReport
{
    /// <summary>
    /// Builds the two team columns of the battle report from CombatStatistics records and keeps
    /// them in step with Steam persona updates. Start registers a Steam persona-change callback and
    /// calls FillTeams. FillTeams clears both columns and spawns one BattleParticipantGUI for each
    /// non-observer Steam id: TeamA on the left, every other team on the right. Rows are kept in
    /// _participants by Steam id string, so OnPersonaChange can refresh a row's avatar and buttons
    /// when Steam reports new data. Button handlers forward to the platform friends resolver or
    /// open the shared profile panel.
    /// </summary>
    public class TeamResultsGUI : MonoBehaviour
    {
        public Transform    rightSideRoot;
        public Transform    leftSideRoot;
        public GameObject   rightSidePrefab;
        public GameObject   leftSidePrefab;

        public ShowProfileGUI profilePanel;

        /// <summary>
        /// Kept in a field so OnDestroy can unregister and dispose it when this component is
        /// destroyed.
        /// </summary>
        protected Callback<PersonaStateChange_t> callbackPersonaChange = null;

        /// <summary>
        /// Keyed by Steam id string. OnPersonaChange builds the same string form from the
        /// callback's numeric id to find rows.
        /// </summary>
        readonly Dictionary<string, BattleParticipantGUI> _participants = new Dictionary<string, BattleParticipantGUI>();

        void Awake()
        {
            // The profile panel starts hidden, and ProfileRequested shows it with the chosen
            // player's data.
            profilePanel.gameObject.SetActive(false);
        }

        void Start()
        {
            callbackPersonaChange = Callback<PersonaStateChange_t>.Create(OnPersonaChange);

            FillTeams();
        }

        void OnDestroy()
        {
            Debug.Log("Disposing of callbacks");

            if (callbackPersonaChange != null)
            {
                callbackPersonaChange.Unregister();
                callbackPersonaChange.Dispose();
            }
        }

        void FillTeams()
        {
            // Old rows are destroyed and the lookup is emptied, so calling FillTeams again
            // rebuilds everything from scratch.
            ClearChildren(this.rightSideRoot);
            ClearChildren(this.leftSideRoot);
            this._participants.Clear();

            var records = CombatStatistics.FullRecords;
            var keys = new List<int>(records.Keys);

            // Keys are walked from last to first, so rows appear in the reverse of the order Keys
            // returned them.
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                var key = keys[i];
                var playerRecord = records[key];
                var steamPlayer = playerRecord.SteamId;

                // Several records with the same Steam id produce only one row: the first one
                // reached in this backward walk.
                if (this._participants.ContainsKey(steamPlayer))
                {
                    continue;
                }

                // Skip if player is observer
                if (playerRecord.Team == EnhancedNationTeam.Observer)
                {
                    continue;
                }

                var newParticipant = this.CreateFromRecord(steamPlayer, playerRecord);

                if (this._participants.ContainsKey(steamPlayer))
                {
                    this._participants[steamPlayer] = newParticipant;
                }
                else
                {
                    this._participants.Add(steamPlayer, newParticipant);
                }
            }
        }

        BattleParticipantGUI CreateFromRecord(string steamPlayer, CombatStatistics.PlayerRecord record)
        {
            BattleParticipantGUI participantGUI;

            if (record.Team == EnhancedNationTeam.TeamA)
            {
                participantGUI = this.leftSidePrefab.Spawn(this.leftSideRoot).GetComponent<BattleParticipantGUI>();
            }
            else
            {
                participantGUI = this.rightSidePrefab.Spawn(this.rightSideRoot).GetComponent<BattleParticipantGUI>();
            }

            participantGUI.name.text = record.Name;
            // The rank badge comes from the player profile manager's profile for this Steam id,
            // not from the combat record.
            participantGUI.rank.AwardID = JEMSingletonBehaviour<PlayersProfilesManager>.GetInstance().GetUserProfileFor(record.SteamId).Rank;

            // A true result hides the avatar until OnPersonaChange supplies it, and false means
            // the avatar is fetched and shown immediately.
            if (EnhancedPlatform.GetController().FriendsResolver.RequestFriendInformation(steamPlayer))
            {
                participantGUI.avatar.gameObject.SetActive(false);
            }
            else
            {
                EnhancedPlatform.GetController().GetUserAvatar(steamPlayer, out var userAvatar);
                // The sprite takes a fixed 32x32 region from the texture's origin, centered on its
                // pivot.
                participantGUI.avatar.overrideSprite = Sprite.Create(userAvatar, new Rect(0.0f, 0.0f, 32.0f, 32.0f),
                    new Vector2(0.5f, 0.5f));
                participantGUI.avatar.gameObject.SetActive(true);
            }

            UpdateSteamButtons(steamPlayer, participantGUI);

            participantGUI.hiddenButton.onClick.RemoveAllListeners();
            // The lambda captures this row's steamPlayer and record, so each hidden button opens
            // its own player's profile.
            participantGUI.hiddenButton.onClick.AddListener(() => ProfileRequested(steamPlayer, record.Team, record.Name));

            var heliIndex = 0;

            // Each helicopter flown fills the next slot in order. The images, sorties and tooltips
            // lists are indexed alongside helicopters, so they must be at least as long.
            foreach (var heli in record.sortieAmount.Keys)
            {
                var sortie = record.sortieAmount[heli];

                var heliInfo = GameData.GetHelicopterInfo(heli);
                participantGUI.helicopterImages[heliIndex].overrideSprite = heliInfo.IconActive;

                participantGUI.helicopterSorties[heliIndex].text = $"{sortie}";

                participantGUI.helicopterTooltips[heliIndex].SetTexts(0, GameData.GetHelicopterNameCode(heli));
                participantGUI.helicopters[heliIndex].SetActive(true);
                participantGUI.helicopterSorties[heliIndex].gameObject.SetActive(true);

                heliIndex++;

                // Do not accept sortie count more than loaded in UI.
                if (heliIndex >= participantGUI.helicopters.Count)
                {
                    break;
                }
            }

            // Hide unused elements.
            if (heliIndex < participantGUI.helicopters.Count)
            {
                // From the first unused slot onward, the slot and its sortie text are hidden, so a
                // row that earlier showed more helicopters does not keep stale entries.
                for (int i = heliIndex, max = participantGUI.helicopters.Count; i < max; i++)
                {
                    participantGUI.helicopters[i].SetActive(false);
                    participantGUI.helicopterSorties[i].gameObject.SetActive(false);
                }
            }

            return participantGUI;
        }

        void UpdateSteamButtons(string steamPlayer, BattleParticipantGUI participant)
        {
            // There are three cases: the local player's own row gets neither a friend nor a
            // message button, a friend gets only the message button, and anyone else gets only the
            // add-friend button. The profile button is shown in every case.
            if (PhotonLauncher.GetSteamIdString() == steamPlayer)
            {
                participant.steamFriendButton.gameObject.SetActive(false);
                participant.steamMessageButton.gameObject.SetActive(false);
            }
            else if (EnhancedPlatform.GetController().FriendsResolver.HasFriend(steamPlayer))
            {
                participant.steamFriendButton.gameObject.SetActive(false);
                participant.steamMessageButton.gameObject.SetActive(true);
                // Listeners are replaced rather than added, because OnPersonaChange calls this
                // again for rows that already exist.
                participant.steamMessageButton.onClick.RemoveAllListeners();
                participant.steamMessageButton.onClick.AddListener(() => ChatRequested(steamPlayer));
            }
            else
            {
                participant.steamFriendButton.gameObject.SetActive(true);
                participant.steamFriendButton.onClick.RemoveAllListeners();
                participant.steamFriendButton.onClick.AddListener(() => FriendshipRequested(steamPlayer));
                participant.steamMessageButton.gameObject.SetActive(false);
            }

            participant.steamProfileButton.gameObject.SetActive(true);
            participant.steamProfileButton.onClick.RemoveAllListeners();
            participant.steamProfileButton.onClick.AddListener(() => SteamProfileRequested(steamPlayer));
        }

        void OnPersonaChange(PersonaStateChange_t personaChange)
        {
            // The 64-bit id is turned into its decimal string to match the keys stored in
            // _participants.
            CSteamID steamId = new CSteamID(personaChange.m_ulSteamID);
            var playerId = steamId.ToString();

            // Persona changes for players who are not in the report are ignored.
            if (this._participants.ContainsKey(playerId))
            {
                // Here the avatar comes straight from the Steam API and goes through
                // SteamFriendsGUI.GetFlippedTexture before becoming a sprite, unlike the
                // platform-controller path in CreateFromRecord.
                Texture2D userAvatar = SteamFriendsGUI.GetFlippedTexture(Steamworks.SteamFriends.GetSmallFriendAvatar(steamId));
                this._participants[playerId].avatar.overrideSprite = Sprite.Create(userAvatar,
                    new Rect(0.0f, 0.0f, 32.0f, 32.0f), new Vector2(0.5f, 0.5f));
                this._participants[playerId].avatar.gameObject.SetActive(true);

                // Buttons are rebuilt with the current friend state each time the persona changes.
                this.UpdateSteamButtons(playerId, this._participants[playerId]);
            }
        }

        /// <summary>
        /// This handler and the two below only log the request and pass the Steam id string to the
        /// platform friends resolver.
        /// </summary>
        void SteamProfileRequested(string withPlayer)
        {
            Debug.Log($"SteamProfileRequested={withPlayer}");
            EnhancedPlatform.GetController().FriendsResolver.OpenPlatformProfileForFriend(withPlayer);
        }

        void ChatRequested(string withPlayer)
        {
            Debug.Log($"ChatRequested={withPlayer}");
            EnhancedPlatform.GetController().FriendsResolver.OpenPlatformChatForFriend(withPlayer);
        }

        void FriendshipRequested(string withPlayer)
        {
            Debug.Log($"FriendshipRequested={withPlayer}");
            EnhancedPlatform.GetController().FriendsResolver.OpenPlatformFriendAddForTarget(withPlayer);
        }

        void ProfileRequested(string ofPlayer, EnhancedNationTeam side, string playerName)
        {
            Debug.Log($"ProfileRequested={ofPlayer}");
            // UpdateProfile runs before the panel is activated, so ShowProfileGUI can build the
            // profile from its own OnEnable or Start.
            this.profilePanel.UpdateProfile(ofPlayer, side, playerName);
            this.profilePanel.gameObject.SetActive(true);
        }

        void ClearChildren(Transform inside)
        {
            // Destroy is deferred to the end of the frame, so childCount and child indices do not
            // change while this loop runs.
            var last = inside.childCount - 1;

            for (int i = last; i >= 0; --i)
            {
                GameObject.Destroy(inside.GetChild(i).gameObject);
            }
        }
    }
}
