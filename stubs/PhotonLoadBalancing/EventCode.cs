// Stand-in for ExitGames.Client.Photon.LoadBalancing.EventCode: the library's own event codes, at the top of the byte range.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public static class EventCode
    {
        public const byte AppStats = 226;
        public const byte PropertiesChanged = 253;
        public const byte Leave = 254;
        public const byte Join = 255;
    }
}
