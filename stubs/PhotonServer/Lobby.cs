// Stand-in for the game's Photon server (stubs/PhotonServer): the lobby, its members and the rooms and pregames it lists.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace GameServer
{
    public sealed class Lobby
    {
        public List<ServerPeer> Members { get; } = new List<ServerPeer>();

        public Dictionary<string, ServerRoom> Rooms { get; } = new Dictionary<string, ServerRoom>();

        /// <summary>The pre-match rooms by name, each listed under the keys the game's PregameRoom reads (short 1 map, 2 mode, ...).</summary>
        public Dictionary<string, Hashtable> Pregames { get; } = new Dictionary<string, Hashtable>();

        /// <summary>The visible rooms, each under its listing.</summary>
        public Hashtable RoomList()
        {
            var list = new Hashtable();
            foreach (var room in Rooms.Values.Where(r => r.IsVisible)) list[room.Name] = room.Listing();
            return list;
        }

        public Hashtable PregameList()
        {
            var list = new Hashtable();
            foreach (var pregame in Pregames) list[pregame.Key] = pregame.Value;
            return list;
        }
    }

    public sealed partial class ServerRoom
    {
        public ServerRoom(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public byte MaxPlayers;
        public bool IsOpen = true;
        public bool IsVisible = true;

        /// <summary>The room's custom properties, and which of them the lobby lists.</summary>
        public Hashtable Properties = new Hashtable();
        public string[] PropertiesListedInLobby = new string[0];

        public List<ServerPeer> Players { get; } = new List<ServerPeer>();

        /// <summary>The room as the lobby lists it: the library's byte keys and the listed custom properties.</summary>
        public Hashtable Listing()
        {
            var listing = new Hashtable { [(byte)255] = MaxPlayers, [(byte)254] = IsVisible, [(byte)253] = IsOpen, [(byte)252] = Players.Count };
            foreach (var key in PropertiesListedInLobby)
                if (Properties.ContainsKey(key)) listing[key] = Properties[key];
            return listing;
        }
    }
}
