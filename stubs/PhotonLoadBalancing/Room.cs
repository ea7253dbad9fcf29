// Stand-in for ExitGames.Client.Photon.LoadBalancing.RoomInfo and Room: a room as listed in the lobby, and the room joined.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomInfo
    {
        /// <summary>The room's name and its properties as the lobby lists them: the library's byte keys (255 maximum
        /// players, 254 visible, 253 open, 252 player count, 251 removed from the list) set the room's fields, the
        /// others are its custom properties.</summary>
        public RoomInfo(string roomName, Hashtable roomProperties)
        {
            Name = roomName;
            if (roomProperties == null) return;
            foreach (var entry in roomProperties)
            {
                switch (entry.Key)
                {
                    case (byte)255: MaxPlayers = (byte)entry.Value; break;
                    case (byte)254: IsVisible = (bool)entry.Value; break;
                    case (byte)253: IsOpen = (bool)entry.Value; break;
                    case (byte)252: PlayerCount = (int)entry.Value; break;
                    case (byte)251: RemovedFromList = (bool)entry.Value; break;
                    default: CustomProperties[entry.Key] = entry.Value; break;
                }
            }
        }

        public string Name { get; }

        public byte MaxPlayers { get; }

        public int PlayerCount { get; }

        /// <summary>A room list change that takes this room off the list.</summary>
        public bool RemovedFromList { get; }

        public bool IsOpen { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public Hashtable CustomProperties { get; } = new Hashtable();
    }

    public class Room : RoomInfo
    {
        /// <summary>The room joined, with its properties as the server gives them (250: those the lobby lists).</summary>
        internal Room(string roomName, Hashtable roomProperties) : base(roomName, roomProperties)
        {
            PropsListedInLobby = CustomProperties[(byte)250] as string[];
            CustomProperties.Remove((byte)250);
        }

        /// <summary>The client in the room, which sends its property changes to the server.</summary>
        internal LoadBalancingClient Client;

        /// <summary>The players, the local one included, by actor number.</summary>
        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        public string[] PropsListedInLobby { get; }

        /// <summary>The actor number of the lowest player, or the one the server names after a leave.</summary>
        public int MasterClientId { get; internal set; }

        internal void Add(Player player)
        {
            Players[player.ID] = player;
            if (MasterClientId == 0 || player.ID < MasterClientId) MasterClientId = player.ID;
        }

        public Player GetPlayer(int id)
        {
            return Players.TryGetValue(id, out var player) ? player : null;
        }

        /// <summary>Merges the given properties into CustomProperties (a null value removes its key) and sends them to the server.</summary>
        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            Player.Merge(CustomProperties, propertiesToSet);
            Client?.OpSetProperties(0, propertiesToSet);
        }
    }
}
