// Stand-in for ExitGames.Client.Photon.LoadBalancing.ClientState: where the client stands on its way to and in a room.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState
    {
        Uninitialized,
        PeerCreated,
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
