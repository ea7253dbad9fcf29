// Stand-in for the game's Photon server (stubs/PhotonServer): rooms, as the client library uses them. A peer creates a
// room or joins one (creating it if asked) with its player properties; the room keeps its properties, its players (each
// under the peer's actor number) and its master client (the lowest actor number), and the lobby lists it. Events raised
// in a room go to the others, to all, to the master client or to the target actors, stamped with the sender's actor
// number; cached ones (replaced or removed by their sender, dropped when it leaves) reach each player who joins later.
// The helicopters' positions and controls (21, 23) are kept per actor and sent back to each sender as the others' (22,
// 24), the positions with the room's frame number (149).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ServerCommon.Operations;
using GameEventCode = ServerCommon.Events.EventCode;
using LibraryEventCode = ExitGames.Client.Photon.LoadBalancing.EventCode;

namespace GameServer
{
    public sealed partial class PhotonServer
    {
        /// <summary>The library's code of OpSetProperties and its key of a new master client.</summary>
        public const byte SetPropertiesCode = 252, MasterClientId = 203;

        /// <summary>The game's events of a helicopter's position and controls, and the server's answers and frame number.</summary>
        private const byte SendPosition = 21, ReceivePositions = 22, SendControl = 23, ReceiveControls = 24, ReceiveFrame = 149;

        public ServerRoom RoomOf(ServerPeer peer)
        {
            return Lobby.Rooms.Values.FirstOrDefault(r => r.Players.Contains(peer));
        }

        [Operation(OperationCode.CreateGame)]
        private OperationResponse CreateGame(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var name = (string)parameters[ParameterCode.RoomName];
            if (Lobby.Rooms.ContainsKey(name)) return Refuse("A room " + name + " exists.");
            return JoinRoom(peer, NewRoom(name, (Hashtable)parameters[ParameterCode.GameProperties]), parameters, OperationCode.CreateGame);
        }

        /// <summary>Joins the room if it is open and not full; with JoinMode CreateIfNotExists a missing room is created.</summary>
        [Operation(OperationCode.JoinGame)]
        private OperationResponse JoinGame(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var name = (string)parameters[ParameterCode.RoomName];
            if (!Lobby.Rooms.TryGetValue(name, out var room))
            {
                if (!parameters.TryGetValue(ParameterCode.JoinMode, out var mode) || (byte)mode != (byte)JoinMode.CreateIfNotExists) return Refuse("No room " + name + ".");
                room = NewRoom(name, (Hashtable)parameters[ParameterCode.GameProperties]);
            }
            else if (!room.IsOpen || room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers) return Refuse("The room " + name + " is closed or full.");
            return JoinRoom(peer, room, parameters, OperationCode.JoinGame);
        }

        /// <summary>Reserves a place in a running room (1 name, 2 side, 3 nickname) before the player loads its map: open and not full.</summary>
        [Operation(OperationCode.LobbyReserveSlot)]
        private OperationResponse ReserveSlot(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var name = (string)parameters[1];
            if (!Lobby.Rooms.TryGetValue(name, out var room) || !room.IsOpen || room.MaxPlayers > 0 && room.Players.Count >= room.MaxPlayers)
                return Refuse("No place in " + name + ".");
            return Ok();
        }

        [Operation(OperationCode.Leave)]
        private OperationResponse LeaveGame(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            LeaveRoom(peer);
            return Ok();
        }

        /// <summary>Sets the room's properties, or a player's (ActorNr), and tells the room's other players.</summary>
        [Operation(SetPropertiesCode)]
        private OperationResponse SetProperties(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var room = RoomOf(peer);
            if (room == null) return Refuse("Not in a room.");
            var changes = (Hashtable)parameters[ParameterCode.Properties];
            var actor = parameters.TryGetValue(ParameterCode.ActorNr, out var target) ? (int)target : 0;
            var player = room.Players.FirstOrDefault(p => p.ActorNr == actor);
            Merge(player == null ? room.Properties : room.PlayerProperties[player], changes);
            foreach (var other in room.Players.Where(p => p != peer))
                other.Send(LibraryEventCode.PropertiesChanged, new Dictionary<byte, object> { { ParameterCode.ActorNr, actor }, { ParameterCode.Properties, changes } });
            if (player == null) ListRoom(room);
            return null;
        }

        /// <summary>An event raised in the room (Code, Data, Cache, ReceiverGroup, ActorList), sent on with the sender's actor number.</summary>
        [Operation(LoadBalancingPeer.RaiseEventCode)]
        private OperationResponse RaiseEvent(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var room = RoomOf(peer);
            if (room == null) return Refuse("Not in a room.");
            var code = (byte)parameters[ParameterCode.Code];
            parameters.TryGetValue(ParameterCode.Data, out var data);
            if (code == SendPosition || code == SendControl)
            {
                Aggregate(room, peer, code, data);
                return null;
            }
            var sent = new Dictionary<byte, object> { { ParameterCode.ActorNr, peer.ActorNr } };
            if (data != null) sent[ParameterCode.Data] = data;
            var caching = parameters.TryGetValue(ParameterCode.Cache, out var cache) ? (EventCaching)(byte)cache : EventCaching.DoNotCache;
            if (caching == EventCaching.ReplaceCache || caching == EventCaching.RemoveCache) room.Cache.RemoveAll(e => e.Sender == peer && e.Code == code);
            if (caching == EventCaching.ReplaceCache || caching == EventCaching.AddToRoomCache) room.Cache.Add((peer, code, sent));
            IEnumerable<ServerPeer> receivers;
            if (parameters.TryGetValue(ParameterCode.ActorList, out var targets)) receivers = room.Players.Where(p => ((int[])targets).Contains(p.ActorNr));
            else
                switch (parameters.TryGetValue(ParameterCode.ReceiverGroup, out var group) ? (ReceiverGroup)(byte)group : ReceiverGroup.Others)
                {
                    case ReceiverGroup.All: receivers = room.Players; break;
                    case ReceiverGroup.MasterClient: receivers = room.Players.Take(1); break;
                    default: receivers = room.Players.Where(p => p != peer); break;
                }
            foreach (var receiver in receivers.ToList()) receiver.Send(code, sent);
            return null;
        }

        private ServerRoom NewRoom(string name, Hashtable properties)
        {
            var room = new ServerRoom(name);
            if (properties != null)
                foreach (var entry in properties)
                    switch (entry.Key)
                    {
                        case (byte)255: room.MaxPlayers = (byte)entry.Value; break;
                        case (byte)254: room.IsVisible = (bool)entry.Value; break;
                        case (byte)253: room.IsOpen = (bool)entry.Value; break;
                        case (byte)250: room.PropertiesListedInLobby = (string[])entry.Value; break;
                        default: room.Properties[entry.Key] = entry.Value; break;
                    }
            Lobby.Rooms.Add(name, room);
            return room;
        }

        /// <summary>
        /// The peer joins with its player properties: it is answered with its actor number, the room's properties and its
        /// players', then every player gets the join and the joiner the cached events; the lobby gets the room's listing.
        /// </summary>
        private OperationResponse JoinRoom(ServerPeer peer, ServerRoom room, Dictionary<byte, object> parameters, OperationCode code)
        {
            LeaveRoom(peer);
            var player = new Hashtable();
            if (parameters.TryGetValue(ParameterCode.PlayerProperties, out var properties)) Merge(player, (Hashtable)properties);
            room.Players.Add(peer);
            room.Players.Sort((a, b) => a.ActorNr.CompareTo(b.ActorNr));
            room.PlayerProperties[peer] = player;
            var players = new Hashtable();
            foreach (var p in room.Players) players[p.ActorNr] = room.PlayerProperties[p];
            Answer(peer, code, Ok(new Dictionary<byte, object>
            {
                { ParameterCode.RoomName, room.Name }, { ParameterCode.ActorNr, peer.ActorNr },
                { ParameterCode.GameProperties, RoomProperties(room) }, { ParameterCode.PlayerProperties, players }
            }));
            var join = new Dictionary<byte, object>
            {
                { ParameterCode.ActorNr, peer.ActorNr }, { ParameterCode.PlayerProperties, player }, { ParameterCode.ActorList, room.Players.Select(p => p.ActorNr).ToArray() }
            };
            foreach (var member in room.Players.ToList()) member.Send(LibraryEventCode.Join, join);
            foreach (var cached in room.Cache.ToList()) peer.Send(cached.Code, cached.Event);
            ListRoom(room);
            SendAppStats();
            return null;
        }

        /// <summary>The peer leaves its room, if any: the others get the leave (with the new master client), its cached events go.</summary>
        private void LeaveRoom(ServerPeer peer)
        {
            var room = RoomOf(peer);
            if (room == null) return;
            room.Players.Remove(peer);
            room.PlayerProperties.Remove(peer);
            room.Cache.RemoveAll(e => e.Sender == peer);
            room.Frames.Remove(peer);
            if (room.Players.Count == 0)
            {
                Lobby.Rooms.Remove(room.Name);
                SendToLobby(GameEventCode.GameListUpdate, new Dictionary<byte, object> { { ParameterCode.GameList, new Hashtable { [room.Name] = new Hashtable { [(byte)251] = true } } } });
            }
            else
            {
                foreach (var member in room.Players)
                    member.Send(LibraryEventCode.Leave, new Dictionary<byte, object> { { ParameterCode.ActorNr, peer.ActorNr }, { MasterClientId, room.Players[0].ActorNr } });
                ListRoom(room);
            }
            SendAppStats();
        }

        /// <summary>
        /// A helicopter's position or controls (none: a request): kept as the sender's latest, and the others' latest sent
        /// back to it, keyed by actor number; a position round also brings the room's frame number, counted by the master client.
        /// </summary>
        private static void Aggregate(ServerRoom room, ServerPeer peer, byte code, object data)
        {
            if (!room.Frames.TryGetValue(peer, out var latest)) room.Frames[peer] = latest = new Dictionary<byte, object>();
            if (data != null) latest[code] = data;
            var others = new Hashtable();
            foreach (var other in room.Frames.Where(f => f.Key != peer && f.Value.ContainsKey(code))) others[other.Key.ActorNr] = other.Value[code];
            if (code == SendPosition && peer == room.Players[0]) room.Frame++;
            if (others.Count > 0) peer.Send(code == SendPosition ? ReceivePositions : ReceiveControls, new Dictionary<byte, object> { { ParameterCode.Data, others } });
            if (code == SendPosition) peer.Send(ReceiveFrame, new Dictionary<byte, object> { { ParameterCode.Data, room.Frame } });
        }

        private static Hashtable RoomProperties(ServerRoom room)
        {
            var properties = new Hashtable
            {
                [(byte)255] = room.MaxPlayers, [(byte)254] = room.IsVisible, [(byte)253] = room.IsOpen, [(byte)250] = room.PropertiesListedInLobby
            };
            Merge(properties, room.Properties);
            return properties;
        }

        private void ListRoom(ServerRoom room)
        {
            SendToLobby(GameEventCode.GameListUpdate, new Dictionary<byte, object> { { ParameterCode.GameList, new Hashtable { [room.Name] = room.Listing() } } });
        }

        /// <summary>Merges the changes into the properties; a null value removes its key.</summary>
        private static void Merge(Hashtable properties, Hashtable changes)
        {
            foreach (var entry in changes)
            {
                if (entry.Value == null) properties.Remove(entry.Key);
                else properties[entry.Key] = entry.Value;
            }
        }
    }
}
