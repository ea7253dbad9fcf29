// Stand-in for the game's Photon server (stubs/PhotonServer): signing in and the lobby.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ServerCommon.Operations;
using GameEventCode = ServerCommon.Events.EventCode;

namespace GameServer
{
    public sealed partial class PhotonServer
    {
        /// <summary>
        /// The client library's sign-in, with the identity (UserId) and its Steam ticket. A ticket cannot be checked here,
        /// so only an identity that a test admitted signs in; any other gets the game's "failed" answer. A signed-in peer
        /// gets its account and the account's nickname.
        /// </summary>
        [Operation(OperationCode.Authenticate)]
        private OperationResponse Authenticate(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var identity = parameters.TryGetValue(ParameterCode.UserId, out var userId) ? userId as string : null;
            if (identity == null || !Admitted.Contains(identity))
                return new OperationResponse { ReturnCode = (short)ErrorCode.CustomAuthenticationFailed, DebugMessage = "The Steam ticket cannot be checked here." };
            peer.Account = AccountOf(identity);
            peer.NickName = peer.Account.NickName;
            return Ok(new Dictionary<byte, object> { { ParameterCode.NickName, peer.NickName }, { ParameterCode.UserId, identity } });
        }

        /// <summary>The peer joins the lobby: it is answered, then given the room and pregame lists, and every member the new counts.</summary>
        [Operation(OperationCode.JoinLobby)]
        private OperationResponse JoinLobby(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            if (!Lobby.Members.Contains(peer)) Lobby.Members.Add(peer);
            var joined = Ok();
            joined.OperationCode = (byte)OperationCode.JoinLobby;
            peer.Send(joined);
            peer.Send((byte)GameEventCode.GameList, new Dictionary<byte, object> { { ParameterCode.GameList, Lobby.RoomList() } });
            peer.Send((byte)GameEventCode.PregameList, new Dictionary<byte, object> { { ParameterCode.GameList, Lobby.PregameList() } });
            SendAppStats();
            return null;
        }

        /// <summary>Tells every lobby member how many signed-in players are outside rooms and in rooms, and how many rooms there are.</summary>
        private void SendAppStats()
        {
            var inRooms = Lobby.Rooms.Values.Sum(r => r.Players.Count);
            var stats = new Dictionary<byte, object>
            {
                { ParameterCode.MasterPeerCount, Peers.Count(p => p.Account != null) - inRooms },
                { ParameterCode.PeerCount, inRooms },
                { ParameterCode.GameCount, Lobby.Rooms.Count }
            };
            foreach (var member in Lobby.Members) member.Send((byte)GameEventCode.AppStats, stats);
        }
    }
}
