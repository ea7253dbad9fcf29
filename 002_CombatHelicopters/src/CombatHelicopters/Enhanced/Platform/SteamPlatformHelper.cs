/*
 * Converts platform identities into Steam IDs, from a friend object, a decimal string or a number.
 * The string and friend forms parse the text as ulong, so non-numeric or out-of-range text throws
 * from ulong.Parse.
 */
using System;
using JetBrains.Annotations;
using Steamworks;

namespace CombatHelicopters.Enhanced.Platform
{
    public static class SteamPlatformHelper
    {
        public static CSteamID GetSteamIDFromFriend([NotNull] in IPlatformFriend friend)
        {
            if (friend == null) throw new ArgumentNullException(nameof(friend));
        
            // Any friend that is not a SteamFriend, or that has no identity, gives null here.
            var identity = (friend as SteamFriend)?.Identity;

            if (identity == null)
            {
                throw new InvalidOperationException("Unable to parse friend identity in to ulong. Received friend is not a SteamFriend.");
            }

            return new CSteamID(ulong.Parse(identity));
        }
        
        public static CSteamID GetSteamID([NotNull] in string identity)
        {
            if (identity == null) throw new ArgumentNullException(nameof(identity));
        
            // Example: "42" gives a CSteamID for 42.
            return new CSteamID(ulong.Parse(identity));
        }
        
        public static CSteamID GetSteamID(in ulong identity)
        {
            // Since ulong cannot be negative, this rejects only 0.
            if (identity <= 0) throw new ArgumentOutOfRangeException(nameof(identity));
         
            return new CSteamID(identity);
        }
    }
}
