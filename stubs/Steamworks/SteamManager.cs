// Stands in for the game's SteamManager script from the Steamworks.NET package: SteamAPI.Init fails, as no Steam client is running.
using Steamworks;

namespace CombatHelicopters.WorldCommon.Steamworks
{
    public static class SteamManager
    {
        public static bool Initialized { get; } = SteamAPI.Init();

        public static bool InitializationFailed => !Initialized;
    }
}
