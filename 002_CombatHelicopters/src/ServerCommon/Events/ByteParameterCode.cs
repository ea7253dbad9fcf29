namespace ServerCommon.Events
{
    /// <summary>
    /// Parameter keys of matchmaking events; each key's meaning depends on the event. GameID and Response
    /// travel in the match-found event beside the pregame room's own keys (1 to 14), so they follow them.
    /// </summary>
    public enum ByteParameterCode : byte
    {
        PartyIdentity = 0,
        String = 1,
        OwnerId = 2,
        Map = 3,
        Mode = 4,
        GameID = 15,
        Response = 16
    }
}
