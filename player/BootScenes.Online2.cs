using System.Linq;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.GUI.Lobby.Matchmaking;
using CombatHelicopters.HUD.Game.Chat;
using CombatHelicopters.Photon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Player
{
    public static partial class BootScenes
    {
        /// <summary>
        /// The lobby's parts for online play: the friends list (with the platform's friends system), the room browser's
        /// rows and generation choice, the pregame lobby's team rows and option choices, the pregame and global chats,
        /// party matchmaking (Matchmaking under the Photon root, MatchmakingGUI with its player and ready-check slots), and the
        /// battle chat's line template in the HUD.
        /// </summary>
        static partial void AddOnlinePlayParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            if (!KeptCore)
            {
                Node("Friends", core.transform).AddComponent<EnhancedFriends>();
                var platformFriends = Node("PlatformFriends", core.transform).AddComponent<EnhancedPlatformFriends>();
                Fill(platformFriends, 0, screens);
                core.photonRoot.AddComponent<Matchmaking>();
                // The battle chat's lines are templates holding their text.
                PrefabField<TextMeshProUGUI>(core.photonRoot.GetComponent<PhotonLauncher>().hudPrefab.GetComponentsInChildren<ChatHUD>(true).First(), "ChatMessagePrefab");
            }

            var friends = Screen<EnhancedGUIFriends>(screens);
            var globalChat = Screen<EnhancedGUIGlobalChat>(screens);
            var pregameChat = Screen<EnhancedGUIPlayMultiplayerChat>(screens);
            var matchmaking = Screen<MatchmakingGUI>(screens);
            // Five party slots, each a row the scene would hold.
            matchmaking.PartyLobbySlots = Enumerable.Range(0, 5).Select(i => Node("Slot" + i, matchmaking.transform).AddComponent<MMPlayerSlot>()).ToArray();
            foreach (var part in new Component[] { friends, globalChat, pregameChat, matchmaking }.Concat(matchmaking.PartyLobbySlots)) Fill(part, 3, screens);

            // Rows and chat lines are templates holding their components.
            Template<EnhancedGUIFriendInstance>(friends.friendInstancePrefab, screens);
            Template<TextMeshProUGUI>(globalChat.chatTextPrefab, screens);
            Template<TextMeshProUGUI>(pregameChat.chatTextPrefab, screens);
            Template<Text>(matchmaking.PartyChatPrefab, screens);
            Template<MMReadyCheckSlot>(matchmaking.ReadyCheckSlot, screens);
            var browser = screens.GetComponentInChildren<EnhancedGUIPlayBrowser>(true);
            Template<EnhancedGUIPlayBrowserRoom>(browser.roomPrefab, screens);
            var room = screens.GetComponentInChildren<EnhancedGUIPlayMultiplayerLobby>(true);
            foreach (var team in new[] { room.teamA, room.teamB })
                Template<GUIInfoProviderSquadronHelicopter>(Template<EnhancedGUIPlayMultiplayerLobbyTeamMember>(team.memberPrefab, screens).squadronProvider.helicopterInstancePrefab, screens);
            var squadron = Template<GUIInfoProviderSquadron>(room.squadronsToSelect.squadronInstancePrefab, screens);
            Template<GUIInfoProviderSquadronHelicopter>(squadron.helicopterInstancePrefab, screens);

            // The browser's generation choice (all, then generations 1 to 4), the room's team choice and its game settings
            // hold their options' keys; the room's map choice gets its options' texts from the maps, its game settings take
            // their selection from the room.
            browser.generationSelection.options = GenerationFilterOptions;
            room.optionSelectionTeam.options = new[] { "Lobby.Squad.NationFilter.1", "Lobby.Squad.NationFilter.2" };
            room.optionSelectionMap.forceNoLocalization = true;
            GameSettingsPickers(room.gameSettings);
        }
    }
}
