/*
 * Byte event codes grouped by number range: list and status events at 225 to 230, lobby and
 * pregame events at 194 to 200, profile and response events at 171 to 172, matchmaking at 101 to
 * 120, and items at 50.
 */
namespace ServerCommon.Events
{
    public enum EventCode : byte
    {
        GameList = 230,
        GameListUpdate = 229,
        QueueState = 228,
        /// <summary>
        /// 227 sits unassigned between QueueState and AppStats.
        /// </summary>
        AppStats = 226,

        GameServerOffline = 225,

        /// <summary>
        /// Values 200 to 196 match the lobby and pregame EV_ codes in Constants.
        /// </summary>
        LobbyChatMessage = 200,
        PregameList = 199,
        PregameListUpdate = 198,

        PregameDetailsProfileUpdate = 197,
        PregameDetails = 196,
        PregameKick = 195,
        PregameStart = 194,

        GameDiscordResponse = 171,
        GameProfilesUpdate = 172,

        SteamItemsReceived = 50,

        MatchMakingCreateParty = 101,
        MatchMakingJoinParty = 102,
        MatchMakingLeaveParty = 103,
        MatchMakingReceiveParty = 104,
        MatchMakingPartyPlayerKicked = 105,
        MatchMakingPartyPlayerReceived = 106,
        MatchMakingPartyPlayerLost = 107,
        MatchMakingPartyChatMessage = 108,
        MatchMakingEnqueue = 109,
        MatchMakingDequeue = 110,
        MatchMakingReadyCheck = 111,
        MatchMakingReadyCheckPeerAction = 112,
        MatchMakingReadyEnd = 113,
        MatchMakingReadyBegin = 114,
        /// <summary>
        /// Jumps to 120, which leaves 115 to 119 unassigned.
        /// </summary>
        MatchMakingPartyRestore = 120
    }
}
