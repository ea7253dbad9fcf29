using ServerCommon.Events;

namespace ServerCommon.Operations
{
    /// <summary>
    /// Lobby codes: two operations the client sends through CallCustomOperatorData, and the lobby
    /// events it receives, which carry the values of EventCode.
    /// </summary>
    public enum LobbyOperationCode : byte
    {
        /// <summary>
        /// These two are written out rather than taken from EventCode. They must differ from every
        /// EventCode value below, or two members would share a byte.
        /// </summary>
        MatchFinishedResults = 168,
        GetPlayersProfiles = 169,

        /// <summary>
        /// Member names do not follow the EventCode names: GameList carries PregameList, and
        /// RoomList carries GameList.
        /// </summary>
        GameList = EventCode.PregameList,
        GameListUpdate = EventCode.PregameListUpdate,
        RoomList = EventCode.GameList,
        RoomListUpdate = EventCode.GameListUpdate,

        MatchmakingCreateParty = EventCode.MatchMakingCreateParty,
        MatchmakingJoinParty = EventCode.MatchMakingJoinParty,
        MatchmakingLeaveParty = EventCode.MatchMakingLeaveParty,
        MatchmakingReceivePartyInfo = EventCode.MatchMakingReceiveParty,
        MatchmakingPartyPlayerReceived = EventCode.MatchMakingPartyPlayerReceived,
        MatchmakingPartyPlayerLost = EventCode.MatchMakingPartyPlayerLost,
        MatchmakingPartyChatMessage = EventCode.MatchMakingPartyChatMessage,
        MatchmakingEnqueue = EventCode.MatchMakingEnqueue,
        MatchmakingDequeue = EventCode.MatchMakingDequeue,
        MatchmakingReadyCheckBegin = EventCode.MatchMakingReadyCheck,
        MatchmakingReadyCheckPeerAction = EventCode.MatchMakingReadyCheckPeerAction,
        MatchmakingReadyEnd = EventCode.MatchMakingReadyEnd,
        MatchmakingReadyBegin = EventCode.MatchMakingReadyBegin
    }
}
