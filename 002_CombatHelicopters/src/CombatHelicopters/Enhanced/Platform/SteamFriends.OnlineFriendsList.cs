using System.Collections.Generic;
using CombatHelicopters.WorldCommon.Steamworks;
using Steamworks;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
	public sealed partial class SteamFriends
	{
		/// <summary>
		/// One row per immediate Steam friend who is not offline. Friends in this game sort first,
		/// then those who can be invited; an empty list while Steam is not running.
		/// </summary>
		List<IPlatformFriend> IPlatformFriendsResolver.ResolveOnlineFriendsList()
		{
			var friends = new List<IPlatformFriend>();
			// No Steam call is made until SteamManager reports Steam as initialized.
			if (!SteamManager.Initialized)
				return friends;

			int count = Steamworks.SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
			for (int i = 0; i < count; i++)
			{
				var sample = new SteamFriendSample
				{
					Identity = Steamworks.SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate)
				};
				sample.Status = Steamworks.SteamFriends.GetFriendPersonaState(sample.Identity);
				if (sample.Status == EPersonaState.k_EPersonaStateOffline)
					continue;

				if (Steamworks.SteamFriends.GetFriendGamePlayed(sample.Identity, out FriendGameInfo_t gameInfo))
				{
					sample.InGame = true;
					sample.GameId = gameInfo.m_gameID.m_GameID;
					// This compares the friend's game id with this app's own id. A friend in any
					// other game is InGame but not InHeliborne.
					sample.InHeliborne = sample.GameId == SteamUtils.GetAppID().m_AppId;
				}
				sample.Name = Steamworks.SteamFriends.GetFriendPersonaName(sample.Identity);

				ResolveSteamFriendStatus(in sample, out string status, out bool canBeInvited, out bool _);
				ResolveSteamAvatarSprite(in sample, out Texture2D avatar);
				// Order is the sort key: 0 for friends in this game, 1 for friends who can be
				// invited, 2 for everyone else. Lower values come first.
				friends.Add(new SteamFriend(this)
				{
					Identity = sample.Identity.ToString(),
					Name = sample.Name,
					Status = status,
					InHeliborne = sample.InHeliborne,
					Avatar = avatar,
					Order = sample.InHeliborne ? 0 : canBeInvited ? 1 : 2
				});
			}
			return friends;
		}
	}
}
