// Stand-in for ExitGames.Client.Photon.StatusCode and DebugLevel: the peer's status reports and log levels.
namespace ExitGames.Client.Photon
{
    public enum StatusCode
    {
        ExceptionOnConnect,
        Connect,
        Disconnect
    }

    public enum DebugLevel : byte
    {
        ERROR,
        ALL
    }
}
