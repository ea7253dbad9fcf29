// Stand-in for the game's Photon server: a plain server in this process, listening at an address (the special
// settings' 127.0.0.1:5055) for the Photon client stand-in's peers. It holds the peers connected, the accounts of the
// identities signed in, the lobby, and the tech tree it sells from, and answers each operation from that state: one
// handler per operation code (a method marked [Operation]), in the PhotonServer.*.cs files by area. It cannot check a
// Steam ticket: every Authenticate is refused unless a test's own call admitted the identity first (Admit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using ServerCommon.DataClasses;
using ServerCommon.Operations;

namespace GameServer
{
    public sealed partial class PhotonServer : IInProcessServer, IDisposable
    {
        /// <summary>Return codes of the stand-in's own refusals (the game's ErrorCode names only Ok and the sign-in failures).</summary>
        public const short Refused = 1;
        public const short NotHandled = 2;

        private static readonly HashSet<string> Admitted = new HashSet<string>();

        private readonly Dictionary<byte, Func<ServerPeer, Dictionary<byte, object>, OperationResponse>> handlers =
            new Dictionary<byte, Func<ServerPeer, Dictionary<byte, object>, OperationResponse>>();

        private readonly string techTreeJson;
        private int lastActorNr;

        private PhotonServer(string address, string techTreeJson)
        {
            Address = address;
            this.techTreeJson = techTreeJson;
            TechTree = new TechTreeManager(techTreeJson);
            foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                var operation = method.GetCustomAttribute<OperationAttribute>();
                if (operation != null) handlers.Add(operation.Code, method.CreateDelegate<Func<ServerPeer, Dictionary<byte, object>, OperationResponse>>(this));
            }
        }

        public string Address { get; }

        /// <summary>What research and paints cost and need.</summary>
        public TechTreeManager TechTree { get; }

        /// <summary>The peers connected now.</summary>
        public List<ServerPeer> Peers { get; } = new List<ServerPeer>();

        /// <summary>Each signed-in identity's account, kept after its peer leaves.</summary>
        public Dictionary<string, Account> Accounts { get; } = new Dictionary<string, Account>();

        public Lobby Lobby { get; } = new Lobby();

        /// <summary>Lets the identity sign in, whatever ticket it brings. Only a test's own call admits anyone.</summary>
        public static void Admit(string identity)
        {
            Admitted.Add(identity);
        }

        /// <summary>Starts a server at the address, selling from the tech tree given (as the game's tech_tree.json holds it).</summary>
        public static PhotonServer Listen(string address, string techTreeJson)
        {
            if (InProcess.Servers.ContainsKey(address)) throw new InvalidOperationException("A server already listens at " + address + ".");
            var server = new PhotonServer(address, techTreeJson);
            InProcess.Servers.Add(address, server);
            return server;
        }

        /// <summary>Stops listening and drops every peer.</summary>
        public void Dispose()
        {
            InProcess.Servers.Remove(Address);
            foreach (var peer in Peers.ToList())
            {
                peer.Client.DropByServer();
                Leave(peer);
            }
        }

        /// <summary>The account of a signed-in identity, made on its first sign-in.</summary>
        public Account AccountOf(string identity)
        {
            if (!Accounts.TryGetValue(identity, out var account)) Accounts.Add(identity, account = new Account(identity));
            return account;
        }

        IInProcessConnection IInProcessServer.Accept(PhotonPeer client)
        {
            var peer = new ServerPeer(this, client, ++lastActorNr);
            Peers.Add(peer);
            return peer;
        }

        /// <summary>Runs the operation's handler and sends its answer; an operation other than Authenticate needs a signed-in peer.</summary>
        internal void Receive(ServerPeer peer, byte code, Dictionary<byte, object> parameters)
        {
            OperationResponse response;
            if (!handlers.TryGetValue(code, out var handler))
                response = new OperationResponse { ReturnCode = NotHandled, DebugMessage = "The server stand-in has no handler for operation " + code + "." };
            else if (peer.Account == null && code != (byte)OperationCode.Authenticate)
                response = new OperationResponse { ReturnCode = Refused, DebugMessage = "Not signed in." };
            else
                response = handler(peer, parameters);
            if (response == null) return;
            response.OperationCode = code;
            peer.Send(response);
        }

        /// <summary>The peer left (or was dropped): it leaves the lobby, and the lobby's counts change.</summary>
        internal void Leave(ServerPeer peer)
        {
            Peers.Remove(peer);
            LeaveRoom(peer);
            LeavePregame(peer);
            LeaveParty(peer);
            ChatChannels.Remove(peer);
            if (Lobby.Members.Remove(peer)) SendAppStats();
        }

        private static OperationResponse Ok(Dictionary<byte, object> parameters = null)
        {
            return new OperationResponse { ReturnCode = (short)ErrorCode.Ok, Parameters = parameters ?? new Dictionary<byte, object>() };
        }

        private static OperationResponse Refuse(string why, Dictionary<byte, object> parameters = null)
        {
            return new OperationResponse { ReturnCode = Refused, DebugMessage = why, Parameters = parameters ?? new Dictionary<byte, object>() };
        }

        /// <summary>Marks the method that handles an operation code: (peer, parameters) → the response, or null for none.</summary>
        [AttributeUsage(AttributeTargets.Method)]
        private sealed class OperationAttribute : Attribute
        {
            public OperationAttribute(byte code)
            {
                Code = code;
            }

            public OperationAttribute(OperationCode code) : this((byte)code)
            {
            }

            public byte Code { get; }
        }
    }
}
