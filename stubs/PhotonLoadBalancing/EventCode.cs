// Stand-in for ExitGames.Client.Photon.LoadBalancing.EventCode: the library's own event codes, counted down from the top of
// the byte range, clear of the game's own codes; AppStats is the code the game's server sends (ServerCommon's EventCode).
namespace ExitGames.Client.Photon.LoadBalancing
{
    public static class EventCode
    {
        public const byte AppStats = (byte)ServerCommon.Events.EventCode.AppStats;
        public const byte PropertiesChanged = 253;
        public const byte Leave = 254;
        public const byte Join = 255;
    }
}
