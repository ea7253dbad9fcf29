// Stand-in for the game's Photon server (stubs/PhotonServer): what a room keeps of its play: its players' properties, the
// events cached for later joiners, the helicopters' latest positions and controls, and its frame number.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace GameServer
{
    public sealed partial class ServerRoom
    {
        public Dictionary<ServerPeer, Hashtable> PlayerProperties { get; } = new Dictionary<ServerPeer, Hashtable>();

        public List<(ServerPeer Sender, byte Code, Dictionary<byte, object> Event)> Cache { get; } = new List<(ServerPeer, byte, Dictionary<byte, object>)>();

        /// <summary>Each player's latest position (21) and controls (23), as sent.</summary>
        public Dictionary<ServerPeer, Dictionary<byte, object>> Frames { get; } = new Dictionary<ServerPeer, Dictionary<byte, object>>();

        public int Frame;
    }
}
