// Stand-in for ExitGames.Client.Photon.LoadBalancing.RoomInfo and Room: a room as listed in the lobby, and the room joined.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomInfo
    {
        /// <summary>The room's name and a copy of its properties as the lobby lists them.</summary>
        public RoomInfo(string roomName, Hashtable roomProperties)
        {
            Name = roomName;
            if (roomProperties == null) return;
            foreach (var entry in roomProperties)
            {
                CustomProperties[entry.Key] = entry.Value;
            }
        }

        public string Name { get; }

        public byte MaxPlayers { get; }

        public int PlayerCount { get; }

        public bool IsOpen { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public Hashtable CustomProperties { get; } = new Hashtable();
    }

    public class Room : RoomInfo
    {
        internal Room(string roomName, Hashtable roomProperties) : base(roomName, roomProperties)
        {
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public string[] PropsListedInLobby { get; }

        public int MasterClientId { get; }

        public Player GetPlayer(int id)
        {
            return Players.TryGetValue(id, out var player) ? player : null;
        }

        /// <summary>Merges the given properties into CustomProperties; a null value removes its key.</summary>
        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            Player.Merge(CustomProperties, propertiesToSet);
        }
    }
}
