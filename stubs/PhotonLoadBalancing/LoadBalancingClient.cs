// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient and LoadBalancingPeer: the client of the
// game's server. No server is reachable here: Connect returns true, then the peer's ExceptionOnConnect and Disconnect
// reports set DisconnectedCause and State (Disconnected, through OnStateChangeAction); room and event operations
// are refused while not connected.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class LoadBalancingPeer : PhotonPeer
    {
        public LoadBalancingPeer(IPhotonPeerListener listener) : base(listener)
        {
        }

        internal bool SendOperation(string name)
        {
            return CanSend(name);
        }
    }

    public partial class LoadBalancingClient : IPhotonPeerListener
    {
        public readonly LoadBalancingPeer loadBalancingPeer;

        public Action<ClientState> OnStateChangeAction;

        private ClientState state = ClientState.PeerCreated;

        public LoadBalancingClient(string masterAddress, string appId, string gameVersion)
        {
            MasterServerAddress = masterAddress;
            AppId = appId;
            AppVersion = gameVersion;
            loadBalancingPeer = new LoadBalancingPeer(this);
            LocalPlayer = new Player(string.Empty, -1);
        }

        public string MasterServerAddress { get; set; }

        public string NameServerAddress { get; } = string.Empty;

        /// <summary>The address of the server the peer last connected to.</summary>
        public string CurrentServerAddress { get; private set; }

        public string AppId { get; private set; }

        public string AppVersion { get; private set; }

        public bool AutoJoinLobby { get; set; } = true;

        public ClientState State
        {
            get { return state; }
            private set
            {
                if (state == value) return;
                state = value;
                OnStateChangeAction?.Invoke(value);
            }
        }

        public DisconnectCause DisconnectedCause { get; private set; }

        public Player LocalPlayer { get; }

        public string NickName
        {
            get { return LocalPlayer.NickName; }
            set { LocalPlayer.NickName = value; }
        }

        /// <summary>The same name as NickName.</summary>
        public string PlayerName
        {
            get { return NickName; }
        }

        /// <summary>The room joined; null, as no room is ever joined here.</summary>
        public Room CurrentRoom { get; private set; }

        /// <summary>The lobby's rooms by name, as the server lists them; empty here.</summary>
        public Dictionary<string, RoomInfo> RoomInfoList { get; } = new Dictionary<string, RoomInfo>();

        public int PlayersOnMasterCount { get; }

        public int PlayersInRoomsCount { get; }

        /// <summary>Starts connecting to MasterServerAddress. Authentication would follow the connection,
        /// which never comes: the failure is reported by the next loadBalancingPeer.DispatchIncomingCommands.</summary>
        public bool Connect()
        {
            if (!loadBalancingPeer.Connect(MasterServerAddress, AppId)) return false;
            DisconnectedCause = DisconnectCause.None;
            CurrentServerAddress = MasterServerAddress;
            State = ClientState.ConnectingToMasterserver;
            return true;
        }

        public bool Connect(string masterServerAddress, string appId, string appVersion, string nickName, AuthenticationValues authValues)
        {
            MasterServerAddress = masterServerAddress;
            AppId = appId;
            AppVersion = appVersion;
            if (!string.IsNullOrEmpty(nickName)) NickName = nickName;
            return Connect();
        }

        public void Disconnect()
        {
            if (State == ClientState.PeerCreated || State == ClientState.Disconnected) return;
            State = ClientState.Disconnecting;
            loadBalancingPeer.Disconnect();
        }

        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby)
        {
            return loadBalancingPeer.SendOperation("OpCreateRoom");
        }

        public bool OpJoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby)
        {
            return loadBalancingPeer.SendOperation("OpJoinOrCreateRoom");
        }

        public bool OpJoinRoom(string roomName)
        {
            return loadBalancingPeer.SendOperation("OpJoinRoom");
        }

        public bool OpLeaveRoom()
        {
            return loadBalancingPeer.SendOperation("OpLeaveRoom");
        }

        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            return loadBalancingPeer.SendOperation("OpRaiseEvent " + eventCode);
        }

        public virtual void DebugReturn(DebugLevel level, string message)
        {
            if (level == DebugLevel.ERROR) UnityEngine.Debug.LogError(message);
            else UnityEngine.Debug.Log(message);
        }

        /// <summary>No response arrives here: nothing is ever sent.</summary>
        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
        }

        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            switch (statusCode)
            {
                case StatusCode.ExceptionOnConnect:
                    DisconnectedCause = DisconnectCause.ExceptionOnConnect;
                    break;
                case StatusCode.Disconnect:
                    CurrentRoom = null;
                    State = ClientState.Disconnected;
                    break;
            }
        }

        /// <summary>No event arrives here: no server is reached.</summary>
        public virtual void OnEvent(EventData eventData)
        {
        }
    }
}
