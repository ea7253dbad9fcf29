// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient (the game server's pre-match room list),
// apart because it holds the game's own PregameRoom.
using System.Collections.Generic;
using Photon.LoadBalancing.GameCommon.DataClasses;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public partial class LoadBalancingClient
    {
        /// <summary>The lobby's pre-match rooms by name, as the server's pregame list events give them.</summary>
        public Dictionary<string, PregameRoom> PregameDict { get; } = new Dictionary<string, PregameRoom>();
    }
}
