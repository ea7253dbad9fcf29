using System.Collections.Generic;
using Steamworks;
using UnityEngine;

namespace CombatHelicopters.GUI.Lobby.SteamFriends
{
    public partial class SteamFriendsGUI
    {
        /// <summary>
        /// Lobby invites received from friends, as the Steam callbacks report them.
        /// </summary>
        private readonly List<FriendInviteToLobby> lobbyInvites = new List<FriendInviteToLobby>();

        /// <summary>
        /// Each friend has at most one pending invite: a newer invite replaces the older one and
        /// expires 40 seconds after it came.
        /// </summary>
        public void AddLobbyInvite(CSteamID friend, CSteamID lobby)
        {
            lobbyInvites.RemoveAll(li => li.friend.Equals(friend));
            lobbyInvites.Add(new FriendInviteToLobby {friend = friend, lobby = lobby, tillTime = Time.time + 40f});
        }

        /// <summary>
        /// Drops every invite to that lobby, whoever sent it.
        /// </summary>
        public void RemoveLobbyInvite(CSteamID friend, CSteamID lobby)
        {
            lobbyInvites.RemoveAll(li => li.lobby.Equals(lobby));
        }

        public class FriendInviteToLobby
        {
            public CSteamID friend;
            public CSteamID lobby;
            public float tillTime;
        }
    }
}
