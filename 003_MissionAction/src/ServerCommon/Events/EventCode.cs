/*
 * Byte codes for server events, not in numeric order. LobbyChatMessage, PregameList,
 * PregameListUpdate, PregameDetails and SteamItemsReceived equal the matching Constants EV_
 * values.
 */
namespace ServerCommon.Events
{
    public enum EventCode : byte
    {
        GameList = 230,
        GameListUpdate = 229,
        QueueState = 228,
        AppStats = 226,
        GameServerOffline = 225,
        LobbyChatMessage = 200,
        PregameList = 199,
        PregameListUpdate = 198,
        PregameDetailsProfileUpdate = 197,
        PregameDetails = 196,
        PregameKick = 195,
        PregameStart = 194,
        GameDiscordResponse = 171,
        GameProfilesUpdate = 172,
        SteamItemsReceived = 50
    }
}
