// Stand-in for ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient and LoadBalancingPeer: the client of the
// game's server. Connect reaches the server stand-in listening at MasterServerAddress (stubs/PhotonServer); where
// nothing listens, the peer's ExceptionOnConnect and Disconnect reports set DisconnectedCause and State (Disconnected,
// through OnStateChangeAction). Once connected it authenticates with the AuthenticationValues it was given, joins the
// lobby (AutoJoinLobby), and keeps State, the player counts and the lobby's room and pregame lists from the server's
// answers and events, as the library does. The operation and event codes that the game reads are the game's
// (ServerCommon); the parameter codes are the library's.
using System;
using System.Collections.Generic;
using Photon.LoadBalancing.GameCommon.DataClasses;
using GameEventCode = ServerCommon.Events.EventCode;
using GameOperationCode = ServerCommon.Operations.OperationCode;
using GameErrorCode = ServerCommon.Operations.ErrorCode;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>The library's parameter codes that the stand-ins send and read.</summary>
    public static class ParameterCode
    {
        public const byte RoomName = 255;
        public const byte ActorNr = 254;
        public const byte Properties = 251;
        public const byte PlayerProperties = 249;
        public const byte GameProperties = 248;
        public const byte Cache = 247;
        public const byte ReceiverGroup = 246;
        public const byte Data = 245;
        public const byte Code = 244;
        public const byte MasterPeerCount = 227;
        public const byte PeerCount = 229;
        public const byte GameCount = 228;
        public const byte ApplicationId = 224;
        public const byte GameList = 222;
        public const byte AppVersion = 220;
        public const byte ClientAuthenticationType = 217;
        public const byte ClientAuthenticationParams = 216;
        public const byte JoinMode = 215;
        public const byte NickName = 202;
        public const byte UserId = 225;
        public const byte ActorList = 252;
    }

    public class LoadBalancingPeer : PhotonPeer
    {
        /// <summary>The library's own code of OpRaiseEvent (the game's codes name none).</summary>
        public const byte RaiseEventCode = 253;

        public LoadBalancingPeer(IPhotonPeerListener listener) : base(listener)
        {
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

        /// <summary>What the client signs in with, as given to Connect.</summary>
        public AuthenticationValues AuthValues { get; private set; }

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

        /// <summary>The room joined; the server stand-in holds no rooms yet, so it stays null.</summary>
        public Room CurrentRoom { get; private set; }

        /// <summary>The lobby's rooms by name, as the server's room list events give them.</summary>
        public Dictionary<string, RoomInfo> RoomInfoList { get; } = new Dictionary<string, RoomInfo>();

        /// <summary>The players connected to the server outside rooms, from its AppStats events.</summary>
        public int PlayersOnMasterCount { get; private set; }

        /// <summary>The players in rooms, from the server's AppStats events.</summary>
        public int PlayersInRoomsCount { get; private set; }

        /// <summary>Starts connecting to MasterServerAddress; the connection (or the failure to reach a server) is reported
        /// by the next loadBalancingPeer.DispatchIncomingCommands, and authentication follows the connection.</summary>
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
            AuthValues = authValues;
            if (!string.IsNullOrEmpty(nickName)) NickName = nickName;
            return Connect();
        }

        public void Disconnect()
        {
            if (State == ClientState.PeerCreated || State == ClientState.Disconnected) return;
            State = ClientState.Disconnecting;
            loadBalancingPeer.Disconnect();
        }

        /// <summary>Asks to create a room: its name, its properties (the room options under the library's byte keys) and
        /// the local player's properties with the nickname.</summary>
        public bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby)
        {
            return loadBalancingPeer.OpCustom((byte)GameOperationCode.CreateGame, JoinParameters(roomName, roomOptions), true);
        }

        public bool OpJoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby)
        {
            var parameters = JoinParameters(roomName, roomOptions);
            parameters[ParameterCode.JoinMode] = (byte)JoinMode.CreateIfNotExists;
            return loadBalancingPeer.OpCustom((byte)GameOperationCode.JoinGame, parameters, true);
        }

        public bool OpJoinRoom(string roomName)
        {
            return loadBalancingPeer.OpCustom((byte)GameOperationCode.JoinGame, JoinParameters(roomName, null), true);
        }

        public bool OpLeaveRoom()
        {
            return loadBalancingPeer.OpCustom((byte)GameOperationCode.Leave, null, true);
        }

        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            var parameters = new Dictionary<byte, object> { { ParameterCode.Code, eventCode } };
            if (customEventContent != null) parameters[ParameterCode.Data] = customEventContent;
            if (raiseEventOptions != null)
            {
                parameters[ParameterCode.Cache] = (byte)raiseEventOptions.CachingOption;
                parameters[ParameterCode.ReceiverGroup] = (byte)raiseEventOptions.Receivers;
                if (raiseEventOptions.TargetActors != null) parameters[ParameterCode.ActorList] = raiseEventOptions.TargetActors;
            }
            return loadBalancingPeer.OpCustom(LoadBalancingPeer.RaiseEventCode, parameters, sendReliable);
        }

        private Dictionary<byte, object> JoinParameters(string roomName, RoomOptions roomOptions)
        {
            var player = new Hashtable { [(byte)255] = NickName };
            Player.Merge(player, LocalPlayer.CustomProperties);
            var parameters = new Dictionary<byte, object> { { ParameterCode.RoomName, roomName }, { ParameterCode.PlayerProperties, player } };
            if (roomOptions != null)
            {
                var room = new Hashtable { [(byte)255] = roomOptions.MaxPlayers, [(byte)253] = roomOptions.IsOpen, [(byte)254] = roomOptions.IsVisible, [(byte)250] = roomOptions.CustomRoomPropertiesForLobby };
                Player.Merge(room, roomOptions.CustomRoomProperties);
                parameters[ParameterCode.GameProperties] = room;
            }
            return parameters;
        }

        public virtual void DebugReturn(DebugLevel level, string message)
        {
            if (level == DebugLevel.ERROR) UnityEngine.Debug.LogError(message);
            else UnityEngine.Debug.Log(message);
        }

        /// <summary>
        /// An authentication that succeeded takes the nickname the server gives and joins the lobby (AutoJoinLobby); one
        /// that failed sets DisconnectedCause and disconnects. A joined lobby sets State to JoinedLobby.
        /// </summary>
        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            OnRoomResponse(operationResponse);
            switch ((GameOperationCode)operationResponse.OperationCode)
            {
                case GameOperationCode.Authenticate:
                    if (operationResponse.ReturnCode != (short)GameErrorCode.Ok)
                    {
                        DebugReturn(DebugLevel.ERROR, "Authentication failed: " + (GameErrorCode)operationResponse.ReturnCode + ", " + operationResponse.DebugMessage);
                        DisconnectedCause = operationResponse.ReturnCode == (short)GameErrorCode.InvalidAuthentication ? DisconnectCause.InvalidAuthentication : DisconnectCause.CustomAuthenticationFailed;
                        Disconnect();
                        break;
                    }
                    if (operationResponse.Parameters.TryGetValue(ParameterCode.NickName, out var nickName)) NickName = (string)nickName;
                    if (AutoJoinLobby)
                    {
                        State = ClientState.JoiningLobby;
                        loadBalancingPeer.OpCustom((byte)GameOperationCode.JoinLobby, null, true);
                    }
                    else State = ClientState.ConnectedToMasterserver;
                    break;
                case GameOperationCode.JoinLobby:
                    if (operationResponse.ReturnCode == (short)GameErrorCode.Ok) State = ClientState.JoinedLobby;
                    break;
            }
        }

        /// <summary>A connection made authenticates; ExceptionOnConnect sets DisconnectedCause; Disconnect sets State.</summary>
        public virtual void OnStatusChanged(StatusCode statusCode)
        {
            switch (statusCode)
            {
                case StatusCode.Connect:
                    State = ClientState.Authenticating;
                    var parameters = new Dictionary<byte, object> { { ParameterCode.ApplicationId, AppId }, { ParameterCode.AppVersion, AppVersion } };
                    if (AuthValues != null)
                    {
                        if (!string.IsNullOrEmpty(AuthValues.UserId)) parameters[ParameterCode.UserId] = AuthValues.UserId;
                        parameters[ParameterCode.ClientAuthenticationType] = (byte)AuthValues.AuthType;
                        if (!string.IsNullOrEmpty(AuthValues.AuthGetParameters)) parameters[ParameterCode.ClientAuthenticationParams] = AuthValues.AuthGetParameters;
                    }
                    loadBalancingPeer.OpCustom((byte)GameOperationCode.Authenticate, parameters, true);
                    break;
                case StatusCode.ExceptionOnConnect:
                    DisconnectedCause = DisconnectCause.ExceptionOnConnect;
                    break;
                case StatusCode.Disconnect:
                    if (State != ClientState.Disconnecting && DisconnectedCause == DisconnectCause.None) DisconnectedCause = DisconnectCause.DisconnectByServer;
                    CurrentRoom = null;
                    RoomInfoList.Clear();
                    PregameDict.Clear();
                    State = ClientState.Disconnected;
                    break;
            }
        }

        /// <summary>The lobby's events: AppStats gives the player counts, the room and pregame lists (whole or changes)
        /// fill RoomInfoList and PregameDict; a room or pregame marked removed leaves them.</summary>
        public virtual void OnEvent(EventData eventData)
        {
            OnRoomEvent(eventData);
            switch ((GameEventCode)eventData.Code)
            {
                case GameEventCode.AppStats:
                    PlayersOnMasterCount = (int)eventData.Parameters[ParameterCode.MasterPeerCount];
                    PlayersInRoomsCount = (int)eventData.Parameters[ParameterCode.PeerCount];
                    break;
                case GameEventCode.GameList:
                case GameEventCode.GameListUpdate:
                    if (eventData.Code == (byte)GameEventCode.GameList) RoomInfoList.Clear();
                    foreach (var entry in (Hashtable)eventData.Parameters[ParameterCode.GameList])
                    {
                        var room = new RoomInfo((string)entry.Key, (Hashtable)entry.Value);
                        if (room.RemovedFromList) RoomInfoList.Remove(room.Name);
                        else RoomInfoList[room.Name] = room;
                    }
                    break;
                case GameEventCode.PregameList:
                case GameEventCode.PregameListUpdate:
                    if (eventData.Code == (byte)GameEventCode.PregameList) PregameDict.Clear();
                    foreach (var pregame in PregameRoom.GetListFromHashtable((Hashtable)eventData.Parameters[ParameterCode.GameList]))
                    {
                        if (pregame.Value.WasRemoved) PregameDict.Remove(pregame.Key);
                        else PregameDict[pregame.Key] = pregame.Value;
                    }
                    break;
            }
        }
    }
}
