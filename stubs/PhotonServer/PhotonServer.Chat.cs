// Stand-in for the game's Photon server (stubs/PhotonServer): the lobby chat. A message without a channel goes to every
// lobby member, one with a channel to the peers subscribed to it (each peer holds one further channel, "" for none),
// the sender included.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ServerCommon.Operations;
using GameEventCode = ServerCommon.Events.EventCode;

namespace GameServer
{
    public sealed partial class PhotonServer
    {
        /// <summary>The keys of a chat message event: the text and its channel.</summary>
        private const byte ChatText = 200, ChatChannel = 199;

        /// <summary>The further chat channel each peer subscribed to.</summary>
        public Dictionary<ServerPeer, string> ChatChannels { get; } = new Dictionary<ServerPeer, string>();

        /// <summary>A message (1 text, 2 channel) for the lobby or a channel.</summary>
        [Operation(OperationCode.LobbyChatMessage)]
        private OperationResponse LobbyChatMessage(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var channel = parameters.TryGetValue(2, out var named) ? (string)named : "";
            var message = new Dictionary<byte, object> { { ChatText, (string)parameters[1] } };
            var receivers = Lobby.Members;
            if (channel != "")
            {
                message[ChatChannel] = channel;
                receivers = ChatChannels.Where(c => c.Value == channel).Select(c => c.Key).ToList();
            }
            foreach (var receiver in receivers) receiver.Send((byte)GameEventCode.LobbyChatMessage, message);
            return Ok();
        }

        /// <summary>Subscribes the peer to a further channel (1 its name; "" drops it).</summary>
        [Operation(OperationCode.LobbyChatSubscribe)]
        private OperationResponse LobbyChatSubscribe(ServerPeer peer, Dictionary<byte, object> parameters)
        {
            var channel = (string)parameters[1];
            if (channel == "") ChatChannels.Remove(peer);
            else ChatChannels[peer] = channel;
            return Ok();
        }
    }
}
