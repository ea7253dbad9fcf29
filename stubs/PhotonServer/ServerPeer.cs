// Stand-in for the game's Photon server (stubs/PhotonServer): one connected peer, as the server holds it.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace GameServer
{
    public sealed class ServerPeer : IInProcessConnection
    {
        private readonly PhotonServer server;

        internal ServerPeer(PhotonServer server, PhotonPeer client, int actorNr)
        {
            this.server = server;
            Client = client;
            ActorNr = actorNr;
        }

        internal PhotonPeer Client { get; }

        /// <summary>The number the server gave this peer when it connected.</summary>
        public int ActorNr { get; }

        /// <summary>The signed-in account; null until an Authenticate succeeds.</summary>
        public Account Account { get; internal set; }

        public string NickName { get; internal set; }

        /// <summary>What the client told the server about itself (the "s" steam id and "t" team of its player data).</summary>
        public Hashtable Properties { get; } = new Hashtable();

        public void Send(OperationResponse response)
        {
            Client.Deliver(response);
        }

        public void Send(byte eventCode, Dictionary<byte, object> parameters)
        {
            Client.Deliver(new EventData { Code = eventCode, Parameters = parameters });
        }

        void IInProcessConnection.Receive(byte operationCode, Dictionary<byte, object> parameters)
        {
            server.Receive(this, operationCode, parameters);
        }

        void IInProcessConnection.Closed()
        {
            server.Leave(this);
        }
    }
}
