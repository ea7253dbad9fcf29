/*
 * Returns the online friends reported by the active platform's friends resolver, giving every
 * friend without an avatar the texture of a default sprite. The resolver is prepared with this
 * component during the early preparation step. The list returned is the resolver's own list,
 * edited in place.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Common;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
    public sealed class EnhancedPlatformFriends : SystemSingleton<EnhancedPlatformFriends>
    {
        [Header("Resources")]
        public Sprite defaultAvatarImage;
        public IPlatformFriendsResolver FriendsResolver => EnhancedPlatform.GetController().FriendsResolver;

        protected override IEnumerator OnPrepareBeforePhoton()
        {
            yield return FriendsResolver.Prepare(this);
        }

        [NotNull]
        public IReadOnlyList<IPlatformFriend> ResolveOnlineFriendsList()
        {
            List<IPlatformFriend> onlineFriendsList = FriendsResolver.ResolveOnlineFriendsList();
            if (onlineFriendsList == null)
            {
                // A null list is treated as an error, not as an empty result.
                throw new System.NullReferenceException("Unable to resolve list of friends from active platform.");
            }
            
            for (int i = 0; i < onlineFriendsList.Count; i++)
            {
                IPlatformFriend friend = onlineFriendsList[i];
                if (friend.Avatar == null)
                {
                    // defaultAvatarImage must be assigned in the inspector; otherwise this line
                    // throws for the first friend without an avatar.
                    friend.Avatar = defaultAvatarImage.texture;
                    onlineFriendsList[i] = friend;
                }
            }

            return onlineFriendsList;
        }
    }
}
