// Stand-in for ExitGames.Client.Photon.LoadBalancing.ClientState: where the client stands on its way to and in a room.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        /// <summary>Created and never connected: a new client's state.</summary>
        PeerCreated,
        /// <summary>PeerCreated's older name, the same state (the game's files use both).</summary>
        Uninitialized = PeerCreated,
        ConnectingToMasterserver,
        Authenticating,
        ConnectedToMasterserver,
        JoiningLobby,
        JoinedLobby,
        ConnectedToGameserver,
        Joined,
        Disconnecting,
        DisconnectingFromMasterserver,
        DisconnectingFromGameserver,
        DisconnectingFromNameServer,
        Disconnected
    }
}
