/*
 * Keeps a static list of the player's online friends. The list is refreshed every ten seconds by a
 * single looping coroutine, which starts once the platform is ready and the master connection is
 * not offline. Each refresh swaps in a new list, raises begin and end events around the swap, and
 * then destroys the avatar textures of the old list. GetFriend searches the current list by
 * identity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Platform;
using JEM.Unity.Common;
using JetBrains.Annotations;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace CombatHelicopters.Enhanced
{
    public sealed class EnhancedFriends : SystemSingleton<EnhancedFriends>
    {
        public const float FriendsRefreshInterval = 10f;

        private Coroutine _rebuildWorker;

        /// <summary>
        /// Starts empty, so GetFriend and other readers work before the first refresh.
        /// </summary>
        [NotNull] public static IReadOnlyList<IPlatformFriend> Friends { get; private set; } = new List<IPlatformFriend>();

        protected override IEnumerator OnPrepareBeforePhoton()
        {
            yield return null;
        }

        protected override IEnumerator OnPrepareAfterPlatform()
        {
            if (EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsOffline) yield break;

            CheckRebuildWorker();

            yield return null;
        }

        protected override IEnumerator OnReinitializeFirstPhase()
        {
            // Reinitialisation only starts the loop while connected, and CheckRebuildWorker does
            // nothing if the loop is already running.
            if (EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsConnected) CheckRebuildWorker();

            yield return null;
        }

        private void CheckRebuildWorker()
        {
            // _rebuildWorker is never cleared here, so however many phases call this, only one
            // refresh loop runs per instance.
            if (_rebuildWorker != null) return;

            _rebuildWorker = StartCoroutine(RebuildWorker());
        }

        private IEnumerator RebuildWorker()
        {
            while (true)
            {
                yield return RefreshAllFriends();

                yield return new WaitForSeconds(FriendsRefreshInterval);
            }
        }

        private IEnumerator RefreshAllFriends()
        {
            OnRefreshingFriendsBegin?.Invoke();

            var previousFriends = Friends;
            Friends = EnhancedPlatformFriends.GetInstance().ResolveOnlineFriendsList();
            yield return Friends;

            // Listeners learn about the new list before the old avatars are destroyed below.
            OnRefreshingFriendsEnd?.Invoke();

            // Each refresh makes new avatars, so the previous list's are destroyed (the shared
            // default avatar is kept).
            var defaultAvatar = EnhancedPlatformFriends.GetInstance().defaultAvatarImage;
            foreach (var friend in previousFriends)
            {
                if (friend.Avatar != null && (defaultAvatar == null || friend.Avatar != defaultAvatar.texture))
                    Destroy(friend.Avatar);
            }
        }

        public static event Action OnRefreshingFriendsBegin;
        public static event Action OnRefreshingFriendsEnd;

        [CanBeNull]
        public static IPlatformFriend GetFriend([NotNull] in string identity)
        {
            // A null identity throws. The list is scanned linearly, and an identity with no match
            // returns null.
            if (identity == null) throw new ArgumentNullException(nameof(identity));

            for (var i = 0; i < Friends.Count; i++)
            {
                var friend = Friends[i];
                if (friend.Identity == identity) return friend;
            }

            return null;
        }
    }
}
