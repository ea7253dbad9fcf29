/*
 * String constants for the platform RPC layer: the prefix for connect strings, the five state
 * values (hangar, lobby, pvp, pve, campaign), and the keys for server, state, battle, helicopter,
 * armament and map.
 */
namespace CombatHelicopters.Enhanced.Platform
{
    public static class EnhancedPlatformRPCHelper
    {
        public const string CONNECT_STRING_PREFIX = "+connect";

        public const string STATE_HANGAR = "hangar";
        public const string STATE_LOBBY = "lobby";
        public const string STATE_PVP = "pvp";
        public const string STATE_PVE = "pve";
        public const string STATE_CAMPAIGN = "campaign";

        public const string ServerKey = "h_server";
        public const string StateKey = "h_state";
        public const string BattleKey = "h_battle";
        /// <summary>
        /// HelicopterViewKey and HelicopterKey differ only in their last letters, so check which
        /// one an edit touches.
        /// </summary>
        public const string HelicopterViewKey = "h_hneat";
        public const string HelicopterKey = "h_hname";
        public const string ArmamentKey = "h_harm";
        public const string MapNameKey = "h_mapname";
    }
}
