// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient (the room joined), apart from the lobby's part:
// a room created or joined becomes CurrentRoom with its properties, its players (the local one under the actor number the
// server gave) and its master client, and State Joined; the server's join, leave and property events keep it, as the
// library does, before the game's own handling; leaving the room returns to the lobby.
using System.Collections.Generic;
using GameOperationCode = ServerCommon.Operations.OperationCode;
using GameErrorCode = ServerCommon.Operations.ErrorCode;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public partial class LoadBalancingClient
    {
        /// <summary>The library's code of OpSetProperties and its key of a new master client.</summary>
        internal const byte SetPropertiesCode = 252, MasterClientIdKey = 203;

        /// <summary>A room created or joined (its name, the local actor number, its properties and its players'), or left.</summary>
        private void OnRoomResponse(OperationResponse response)
        {
            switch ((GameOperationCode)response.OperationCode)
            {
                case GameOperationCode.CreateGame:
                case GameOperationCode.JoinGame:
                    if (response.ReturnCode != (short)GameErrorCode.Ok) break;
                    var room = new Room((string)response.Parameters[ParameterCode.RoomName], (Hashtable)response.Parameters[ParameterCode.GameProperties]) { Client = this };
                    LocalPlayer.ID = (int)response.Parameters[ParameterCode.ActorNr];
                    LocalPlayer.Client = this;
                    foreach (var entry in (Hashtable)response.Parameters[ParameterCode.PlayerProperties]) room.Add(PlayerOf((int)entry.Key, (Hashtable)entry.Value));
                    CurrentRoom = room;
                    State = ClientState.Joined;
                    break;
                case GameOperationCode.Leave:
                    CurrentRoom = null;
                    LocalPlayer.ID = -1;
                    LocalPlayer.Client = null;
                    State = ClientState.JoinedLobby;
                    break;
            }
        }

        /// <summary>A player joined or left the room, or the room's or a player's properties changed.</summary>
        private void OnRoomEvent(EventData eventData)
        {
            if (CurrentRoom == null) return;
            var actor = eventData.Parameters.TryGetValue(ParameterCode.ActorNr, out var number) ? (int)number : 0;
            switch (eventData.Code)
            {
                case EventCode.Join:
                    if (!CurrentRoom.Players.ContainsKey(actor)) CurrentRoom.Add(PlayerOf(actor, (Hashtable)eventData.Parameters[ParameterCode.PlayerProperties]));
                    break;
                case EventCode.Leave:
                    CurrentRoom.Players.Remove(actor);
                    if (eventData.Parameters.TryGetValue(MasterClientIdKey, out var master)) CurrentRoom.MasterClientId = (int)master;
                    break;
                case EventCode.PropertiesChanged:
                    var changes = (Hashtable)eventData.Parameters[ParameterCode.Properties];
                    if (actor == 0) Player.Merge(CurrentRoom.CustomProperties, changes);
                    else if (CurrentRoom.Players.TryGetValue(actor, out var player)) Player.Merge(player.CustomProperties, changes);
                    break;
            }
        }

        /// <summary>The player of that actor number: the local one, or another with its nickname and properties.</summary>
        private Player PlayerOf(int actor, Hashtable properties)
        {
            if (actor == LocalPlayer.ID) return LocalPlayer;
            var player = new Player((string)properties[(byte)255], actor);
            properties.Remove((byte)255);
            Player.Merge(player.CustomProperties, properties);
            return player;
        }

        /// <summary>Sends changed properties of the room (actor 0) or of a player to the server.</summary>
        internal void OpSetProperties(int actor, Hashtable changes)
        {
            var parameters = new Dictionary<byte, object> { { ParameterCode.Properties, changes } };
            if (actor != 0) parameters[ParameterCode.ActorNr] = actor;
            loadBalancingPeer.OpCustom(SetPropertiesCode, parameters, true);
        }
    }
}
