namespace ServerCommon.Operations
{
    /// <summary>
    /// Operations the client sends to the lobby and game servers. The first five are the
    /// load-balancing operations; the lobby's own run from 168 to 184.
    /// </summary>
    public enum OperationCode : byte
    {
        Authenticate = 190,
        JoinLobby = 191,
        Leave = 192,
        CreateGame = 193,
        JoinGame = 194,

        CallDiscordAPI = 170,
        LobbyFavouriteAwards = 171,
        LobbyGetProgressItemsTree = 172,
        LobbyBuyProgressItem = 173,
        LobbyEquipHelmets = 174,
        LobbyGetUserProfile = 175,
        LobbyChatMessage = 177,
        LobbyReserveSlot = 178,
        LobbyChatSubscribe = 179,
        CreatePregame = 180,
        JoinPregame = 181,
        LeavePregame = 182,
        PregameAction = 183,
        NetworkIssue = 184
    }
}
