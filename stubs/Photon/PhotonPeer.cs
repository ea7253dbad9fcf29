// Stand-in for ExitGames.Client.Photon.PhotonPeer: the client's connection to a server. No server is reachable here:
// a connect starts and then fails (ExceptionOnConnect, then Disconnect, given to the listener by DispatchIncomingCommands),
// and operations are refused while not connected. Nothing is sent.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class PhotonPeer
    {
        private enum PeerState { Disconnected, Connecting, Disconnecting }

        private static readonly Dictionary<Type, (byte Code, SerializeMethod Serialize, DeserializeMethod Deserialize)> CustomTypes =
            new Dictionary<Type, (byte, SerializeMethod, DeserializeMethod)>();

        protected readonly IPhotonPeerListener Listener;
        private readonly Queue<StatusCode> incomingStatus = new Queue<StatusCode>();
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

        /// <summary>Starts connecting, as the library does, and returns true; the failure to reach the server
        /// comes with the next DispatchIncomingCommands. False while a connection is already up or under way.</summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            if (state != PeerState.Disconnected)
            {
                Listener.DebugReturn(DebugLevel.ERROR, "Connect() refused: the peer is " + state + ".");
                return false;
            }
            state = PeerState.Connecting;
            incomingStatus.Enqueue(StatusCode.ExceptionOnConnect);
            incomingStatus.Enqueue(StatusCode.Disconnect);
            return true;
        }

        public void Disconnect()
        {
            if (state == PeerState.Disconnected || state == PeerState.Disconnecting) return;
            state = PeerState.Disconnecting;
            incomingStatus.Clear();
            incomingStatus.Enqueue(StatusCode.Disconnect);
        }

        /// <summary>Gives the listener one queued report; true while more are waiting.</summary>
        public bool DispatchIncomingCommands()
        {
            if (incomingStatus.Count == 0) return false;
            var status = incomingStatus.Dequeue();
            if (status == StatusCode.Disconnect) state = PeerState.Disconnected;
            Listener.OnStatusChanged(status);
            return incomingStatus.Count > 0;
        }

        /// <summary>Nothing is ever queued to go out: false.</summary>
        public bool SendOutgoingCommands()
        {
            return false;
        }

        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable, byte channelId = 0)
        {
            return CanSend("operation " + customOpCode);
        }

        /// <summary>No connection is ever established, so an operation is refused and reported.</summary>
        protected bool CanSend(string what)
        {
            Listener.DebugReturn(DebugLevel.ERROR, "Cannot send " + what + ": not connected. The peer is " + state + ".");
            return false;
        }
    }
}
