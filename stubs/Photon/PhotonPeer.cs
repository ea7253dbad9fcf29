// Stand-in for ExitGames.Client.Photon.PhotonPeer: the client's connection to a server. The only servers reachable are
// the server stand-ins listening in this process (InProcess.Servers): a connect to one of their addresses reports
// Connect, and then operations go out with SendOutgoingCommands and the server's responses and events come to the
// listener with DispatchIncomingCommands. A connect to any other address starts and then fails (ExceptionOnConnect,
// then Disconnect). Operations are refused while not connected.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class PhotonPeer
    {
        private enum PeerState { Disconnected, Connecting, Connected, Disconnecting }

        internal static readonly Dictionary<Type, (byte Code, SerializeMethod Serialize, DeserializeMethod Deserialize)> CustomTypes =
            new Dictionary<Type, (byte, SerializeMethod, DeserializeMethod)>();

        protected readonly IPhotonPeerListener Listener;

        /// <summary>What waits for the listener: a StatusCode, an OperationResponse or an EventData.</summary>
        private readonly Queue<object> incoming = new Queue<object>();
        private readonly Queue<(byte Code, Dictionary<byte, object> Parameters)> outgoing = new Queue<(byte, Dictionary<byte, object>)>();
        private IInProcessConnection connection;
        private PeerState state = PeerState.Disconnected;

        public PhotonPeer(IPhotonPeerListener listener)
        {
            Listener = listener;
        }

        public int MaximumTransferUnit { get; set; }

        public int DisconnectTimeout { get; set; }

        public DebugLevel DebugOut { get; set; }

        public bool TrafficStatsEnabled { get; set; }

        public byte QuickResendAttempts { get; set; }

        public int SentCountAllowance { get; set; }

        public bool CrcEnabled { get; set; }

        /// <summary>No round trip was ever measured: 0.</summary>
        public int RoundTripTime { get; }

        public int PacketLossByCrc { get; }

        /// <summary>Keeps the custom type's code and serialize/deserialize pair; a type or code given twice is refused.</summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            lock (CustomTypes)
            {
                if (CustomTypes.ContainsKey(customType)) return false;
                foreach (var registered in CustomTypes.Values)
                {
                    if (registered.Code == code) return false;
                }
                CustomTypes.Add(customType, (code, serializeMethod, constructor));
                return true;
            }
        }

        /// <summary>Starts connecting, as the library does, and returns true; the server's answer (Connect, or the failure to
        /// reach it) comes with the next DispatchIncomingCommands. False while a connection is already up or under way.</summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            if (state != PeerState.Disconnected)
            {
                Listener.DebugReturn(DebugLevel.ERROR, "Connect() refused: the peer is " + state + ".");
                return false;
            }
            state = PeerState.Connecting;
            if (serverAddress != null && InProcess.Servers.TryGetValue(serverAddress, out var server))
            {
                connection = server.Accept(this);
                incoming.Enqueue(StatusCode.Connect);
            }
            else
            {
                incoming.Enqueue(StatusCode.ExceptionOnConnect);
                incoming.Enqueue(StatusCode.Disconnect);
            }
            return true;
        }

        public void Disconnect()
        {
            if (state == PeerState.Disconnected || state == PeerState.Disconnecting) return;
            state = PeerState.Disconnecting;
            incoming.Clear();
            outgoing.Clear();
            var closed = connection;
            connection = null;
            closed?.Closed();
            incoming.Enqueue(StatusCode.Disconnect);
        }

        /// <summary>The server's side: a response or event for this peer, copied as the wire would.</summary>
        internal void Deliver(object message)
        {
            if (connection == null) return;
            switch (message)
            {
                case OperationResponse response:
                    incoming.Enqueue(new OperationResponse { OperationCode = response.OperationCode, ReturnCode = response.ReturnCode, DebugMessage = response.DebugMessage, Parameters = (Dictionary<byte, object>)InProcess.Copy(response.Parameters) });
                    break;
                case EventData data:
                    incoming.Enqueue(new EventData { Code = data.Code, Parameters = (Dictionary<byte, object>)InProcess.Copy(data.Parameters) });
                    break;
            }
        }

        /// <summary>The server's side: the server ends this peer's connection.</summary>
        internal void DropByServer()
        {
            if (connection == null) return;
            connection = null;
            state = PeerState.Disconnecting;
            outgoing.Clear();
            incoming.Enqueue(StatusCode.Disconnect);
        }

        /// <summary>Gives the listener one waiting status report, response or event; true while more are waiting.</summary>
        public bool DispatchIncomingCommands()
        {
            if (incoming.Count == 0) return false;
            switch (incoming.Dequeue())
            {
                case StatusCode status:
                    if (status == StatusCode.Connect) state = PeerState.Connected;
                    if (status == StatusCode.Disconnect) state = PeerState.Disconnected;
                    Listener.OnStatusChanged(status);
                    break;
                case OperationResponse response:
                    Listener.OnOperationResponse(response);
                    break;
                case EventData data:
                    Listener.OnEvent(data);
                    break;
            }
            return incoming.Count > 0;
        }

        /// <summary>Hands the queued operations to the server, which answers through DispatchIncomingCommands; false, as
        /// nothing is left to send.</summary>
        public bool SendOutgoingCommands()
        {
            while (outgoing.Count > 0 && connection != null)
            {
                var operation = outgoing.Dequeue();
                connection.Receive(operation.Code, operation.Parameters);
            }
            return false;
        }

        /// <summary>Queues the operation, copied as it would be sent, for the next SendOutgoingCommands; refused while not connected.</summary>
        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId = 0)
        {
            if (!CanSend("operation " + customOpCode)) return false;
            outgoing.Enqueue((customOpCode, (Dictionary<byte, object>)InProcess.Copy(customOpParameters ?? new Dictionary<byte, object>())));
            return true;
        }

        /// <summary>True while connected; otherwise the refusal is reported and false.</summary>
        protected bool CanSend(string what)
        {
            if (state == PeerState.Connected) return true;
            Listener.DebugReturn(DebugLevel.ERROR, "Cannot send " + what + ": not connected. The peer is " + state + ".");
            return false;
        }
    }
}
