/*
 * One friend as the platform reports them: identity, name, status, whether InHeliborne, avatar and
 * sort order, plus the resolver they belong to.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
    public interface IPlatformFriend
	{
		[NotNull]
		string Identity { get; set; }
		[NotNull]
		string Name { get; set; }
		[NotNull]
		string Status { get; set; }
		bool InHeliborne { get; set; }
        [NotNull]
        Texture2D Avatar { get; set; }
        [NotNull]
		IPlatformFriendsResolver ParentResolver { get; }
        int Order { get; set; }
    }
}
