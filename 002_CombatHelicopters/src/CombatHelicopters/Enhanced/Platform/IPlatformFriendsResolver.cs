/*
 * Contract for a platform friend list. It is prepared with an EnhancedPlatformFriends base,
 * returns the online friends, and runs actions and queries for each friend by identity string.
 * HasFriend and RequestFriendInformation answer with a bool, while the Open methods open the
 * platform's chat, profile or friend-add view.
 */
using JetBrains.Annotations;
using System.Collections;
using System.Collections.Generic;

namespace CombatHelicopters.Enhanced.Platform
{
    public interface IPlatformFriendsResolver : IPlatformSubSystem
    {
        IEnumerator Prepare([NotNull] EnhancedPlatformFriends resolverBase);
        [NotNull]
        List<IPlatformFriend> ResolveOnlineFriendsList();
        void SetFriendAsPlayedWith(in string friendIdentity);
        bool RequestFriendInformation(in string friendIdentity);
        bool HasFriend(in string friendIdentity);
        void OpenPlatformChatForFriend(in string userId);
        void OpenPlatformProfileForFriend(in string userId);
        void OpenPlatformFriendAddForTarget(in string userId);
    }
}
