namespace ServerCommon.Events
{
    /// <summary>
    /// The matchmaking events under the names the client sends and logs them by; each is an
    /// EventCode value.
    /// </summary>
    public static class MatchmakingEvents
    {
        public const EventCode CLIENT_CREATE_PARTY = EventCode.MatchMakingCreateParty;
        public const EventCode CLIENT_JOIN_PARTY = EventCode.MatchMakingJoinParty;
        public const EventCode CLIENT_LEAVE_PARTY = EventCode.MatchMakingLeaveParty;
        public const EventCode CLIENT_SEND_PARTY_CHAT_MESSAGE = EventCode.MatchMakingPartyChatMessage;
        public const EventCode CLIENT_ENQUEUE = EventCode.MatchMakingEnqueue;
        public const EventCode CLIENT_DEQUEUE = EventCode.MatchMakingDequeue;
        public const EventCode CLIENT_READY_CHECK_RESPONSE = EventCode.MatchMakingReadyCheckPeerAction;
        public const EventCode CLIENT_TRY_RESTORE_PARTY = EventCode.MatchMakingPartyRestore;
        public const EventCode MM_READY_END = EventCode.MatchMakingReadyEnd;
    }
}
