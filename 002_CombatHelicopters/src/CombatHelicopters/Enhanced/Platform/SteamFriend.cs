/*
 * Holds one friend's display data for the friends list (identity, name, status text, in-game flag,
 * avatar and sort order), bound at construction to the SteamFriends resolver that owns it, which
 * is also returned through the interface's resolver property.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
	public sealed class SteamFriend : IPlatformFriend
	{
		public string Identity { get; set; }
		public string Name { get; set; }
		public string Status { get; set; }
		public bool InHeliborne { get; set; }
		public Texture2D Avatar { get; set; }
		public int Order { get; set; }
		IPlatformFriendsResolver IPlatformFriend.ParentResolver => ParentResolver;
		public SteamFriends ParentResolver { get; }

		internal SteamFriend([NotNull] in SteamFriends parent)
		{
			this.Identity = null;
			this.Name = null;
			this.Status = null;
			this.Avatar = null;

			// A null parent throws here, so ParentResolver is never null on a constructed friend.
			this.ParentResolver = parent ?? throw new ArgumentNullException(nameof(parent));
		}
	}
}
