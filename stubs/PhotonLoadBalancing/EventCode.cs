// Stand-in for ExitGames.Client.Photon.LoadBalancing.EventCode: the library's own event codes, counted down from the top of
// the byte range, clear of the game's own codes.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public static class EventCode
    {
        public const byte AppStats = 252;
        public const byte PropertiesChanged = 253;
        public const byte Leave = 254;
        public const byte Join = 255;
    }
}
