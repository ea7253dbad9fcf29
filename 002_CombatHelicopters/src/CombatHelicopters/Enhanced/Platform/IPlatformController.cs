/*
 * Contract for a platform backend. It exposes the friends, achievements and RPC sub-systems, gets
 * ready in two enumerator steps (PrepareCritical, then Prepare), and authorizes the user. It also
 * answers user name, ID, language and avatar lookups.
 */
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
    public interface IPlatformController
    {
        string BackendName { get; }
        IPlatformFriendsResolver FriendsResolver { get; }
        IPlatformAchievementsResolver AchievementsResolver { get; }
        IPlatformRPCResolver RPCResolver { get; }

        IEnumerator PrepareCritical([NotNull] EnhancedPlatform platformBase);
        IEnumerator Prepare();
        void Destroy();

        /// <summary>
        /// The outcome and certificate come through onRespond; the enumerator only drives the work.
        /// </summary>
        IEnumerator Authorize([NotNull] System.Action<EnhancedAuthorizationRespond, EnhancedAuthorizationCertificate> onRespond);
        IEnumerator EnteringOffline();
        void UnAuthorize();
        [NotNull]
        string GetUserName();
        [NotNull]
        string GetUserID();
        [NotNull]
        string GetLanguage();
        /// <summary>
        /// The bool tells whether an avatar was found, and the texture comes back in avatarTexture.
        /// </summary>
        bool GetUserAvatar(in string identity, out Texture2D avatarTexture);
    }
}
