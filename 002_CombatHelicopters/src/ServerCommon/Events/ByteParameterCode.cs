namespace ServerCommon.Events
{
    /// <summary>
    /// Parameter keys of matchmaking events; each key's meaning depends on the event.
    /// </summary>
    public enum ByteParameterCode : byte
    {
        PartyIdentity = 0,
        String = 1,
        OwnerId = 2,
        Map = 3,
        Mode = 4,
        GameID = 5,
        Response = 6
    }
}
