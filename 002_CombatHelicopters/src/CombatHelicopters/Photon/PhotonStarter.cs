/*
 * Wraps a Photon load-balancing client as the game's central network object. It connects and
 * authenticates, sends lobby, profile, pregame and matchmaking operations, creates and joins
 * rooms, and raises in-match events for helicopters, weapons, map objects and scoring. Incoming
 * traffic arrives through OnEvent and OnOperationResponse, which decode each payload and pass it
 * to the launcher, the remote helicopter objects and game-wide managers. ServiceLoop drives the
 * client: each call dispatches incoming commands, streams the latest local control and position on
 * a five-step tick cycle, and flushes outgoing commands. A local mode skips event raising and
 * simulates room creation, joining and leaving, and the static Ref field exposes the current
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Experimental;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.GUI.Lobby.Hangar;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.Pings;
using CombatHelicopters.Server;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using JEM.Unity.Common;
using JetBrains.Annotations;
using ServerCommon;
using ServerCommon.DataClasses;
using ServerCommon.Events;
using ServerCommon.Operations;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using EventCode = ServerCommon.Events.EventCode;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using OperationCode = ServerCommon.Operations.OperationCode;
using ErrorCode = ServerCommon.Operations.ErrorCode;
using PhotonEventCode = ExitGames.Client.Photon.LoadBalancing.EventCode;

namespace CombatHelicopters.Photon
{
    /// <summary>
    /// Derives from LoadBalancingClient so the OnEvent and OnOperationResponse overrides below see
    /// everything the base client dispatches, after the base handling has run.
    /// </summary>
    public sealed class PhotonStarter : LoadBalancingClient
    {
        /// <summary>
        /// UnityEvent carrying a parsed profile and the actor number it belongs to.
        /// RecieveUserProfile passes -1 for a profile not tied to a room actor, while
        /// HandlePlayerProfilesUpdate passes the room actor number.
        /// </summary>
        [Serializable] public class PlayerProfileEvent : UnityEvent<GameUserProfile,int> {}
        public static PlayerProfileEvent PlayerProfileReceived = new PlayerProfileEvent();
        /// <summary>
        /// Raised by RecieveProgressTreeResults once a progress tree has been built from the
        /// server's JSON string; nothing is raised on an error reply.
        /// </summary>
        public static UnityEventExtensions.TechTreeManager TechTreeReceived = new UnityEventExtensions.TechTreeManager();

        /// <summary>
        /// Simulated connection phase, consulted only while _localMode is set. GetState maps Lobby
        /// to JoinedLobby, Game to Joined and Idle to Disconnected, so callers can query state the
        /// same way online and offline.
        /// </summary>
        public enum LocalState
        {
            Idle,
            Lobby,
            Game,
        }
        /// <summary>
        /// Remote helicopters keyed by Photon actor number. Entries are added when helicopter info
        /// arrives and removed on death, clearing or the actor leaving, and RoomLeft empties the
        /// whole map. An actor may appear only once because CreateNewHelicopter uses
        /// Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        private readonly Dictionary<int, PhotonRemoteHelicopter> _remotePlayers;
        /// <summary>
        /// The helicopter this client flies. SendOurHelicopter sets it, and death, clearing and
        /// leaving the room set it back to null, so readers test it for null first.
        /// </summary>
        private PhotonLocalHelicopter _localHelicopter;
        /// <summary>
        /// Reset to false by RoomLeft whenever the client leaves a room or disconnects.
        /// </summary>
        public bool mi8taken, mi24taken, ka52taken;
        /// <summary>
        /// Static handle to the current instance. The constructor assigns it, so LocalMode replaces
        /// it with a fresh offline instance; SendCustomEvent sends through this field rather than
        /// through this.
        /// </summary>
        public static PhotonStarter Ref;
        private PhotonLauncher _launcher;
        /// <summary>
        /// When true, TryRaiseEvent and CallCustomOperatorData drop their sends, and room create,
        /// join and leave are simulated locally. It changes only through EnableLocalMode and
        /// DisableLocalMode.
        /// </summary>
        private bool _localMode;
        private LocalState localState; 
        /// <summary>
        /// Gate for ServiceLoop: nothing is dispatched or sent until a connect method has seen
        /// Connect return true.
        /// </summary>
        private bool connectionDone;
        /// <summary>
        /// Set when PhotonReconnect has to disconnect first; OnStateChanged clears it and starts
        /// the new connection once the Disconnected state arrives.
        /// </summary>
        private bool reconnectPending;
        
        /// <summary>
        /// Delegate shapes matching the static serializer pairs at the end of the class.
        /// </summary>
        public delegate object DeserializeMethod(byte[] serializedCustomObject);

        public delegate byte[] SerializeMethod(object customObject);
        /// <summary>
        /// Steam IDs treated as developer accounts by IsSteamIdBelongsToDev, IsDevMessage, the
        /// combat-message case and the death-log case. Matching is exact string equality.
        /// </summary>
        private readonly List<string> _developerList = new List<string> { "76561190000000001", "76561190000000002" };
        
        /// <summary>
        /// Short keys for room custom properties. BuildRoomOptions lists them in
        /// CustomRoomPropertiesForLobby so lobby room listings carry them. UpdateTeamStatus,
        /// GetTeamSize and ProcessTeamkillStrike read and write the team and kill-strike entries on
        /// the joined room.
        /// </summary>
        public const string LOBBY_PROPERTY_MAP = "ma";
        public const string LOBBY_PROPERTY_MODE = "mo";
        public const string LOBBY_PROPERTY_GENERATION = "g";
        public const string LOBBY_PROPERTY_TEAM1 = "t1";
        public const string LOBBY_PROPERTY_TEAM2 = "t2";
        public const string LOBBY_PROPERTY_RESERVE1 = "r1";
        public const string LOBBY_PROPERTY_RESERVE2 = "r2";
        public const string LOBBY_PROPERTY_KILLSTRIKE = "k";
        public const string LOBBY_PROPERTY_HASH1 = "h1";
        public const string LOBBY_PROPERTY_HASH2 = "h2";
        public const string LOBBY_PROPERTY_COOP = "c";
        public const string LOBBY_PROPERTY_PVP = "p";
        public const string LOBBY_PROPERTY_TIMER = "t";
        public const string LOBBY_PROPERTY_ALLOWPROTOTYPES = "ap";
        
        
        /// <summary>
        /// Room name from the last PhotonReserveSlot call. ReserveSlotDone and ReserveSlotFailed
        /// report this name to the launcher, because the LobbyReserveSlot response itself is not
        /// read for a name.
        /// </summary>
        private string LastReservedRoom = "";
        
        /// <summary>
        /// Latest local control and position handed in by ReceiveInput and ReceivePosition.
        /// ServiceLoop encodes and sends them on its ticks, and they are nulled on death, clearing
        /// and leaving a room so old data is not streamed.
        /// </summary>
        private HeliControl latestInput;
        private HeliPosition latestPosition;
        /// <summary>
        /// Game difficulty from PhotonRoomIsAGo or the EV_ROOM_GO event; it is also pushed to the
        /// local helicopter through SendMessage.
        /// </summary>
        private int difficulty;
        /// <summary>
        /// Pending guided-missile target, where Vector3.zero means nothing is pending. ServiceLoop
        /// sends it on ticks 2 and 4 and then resets it, so only the last value set between two
        /// sends goes out.
        /// </summary>
        private Vector3 atgmControl = Vector3.zero;
        
        /// <summary>
        /// Time.time after which the master client rebuilds the team lists again; ServiceLoop moves
        /// it 5 seconds ahead each time it runs UpdateTeamStatus.
        /// </summary>
        private float nextTimeUpdateTeamStatus;
        private float lastTimeSend;
        /// <summary>
        /// ticker cycles 0 to 4 and longticker cycles 0 to 24, one step per ServiceLoop call;
        /// together they spread sends across calls.
        /// </summary>
        private int ticker;
        private int longticker;
        /// <summary>
        /// Size of the encoded control and position added during one ServiceLoop call. It is reset
        /// at the end of every call and logged when it exceeds 1200.
        /// </summary>
        public int totalBytesSent;
        private float lastEvent1;
        private float lastEvent2;

        /// <summary>
        /// Configures the peer before any connection. It sets an initial nickname, automatic lobby
        /// join, the state-change hook, transfer and resend settings, and custom serializers for
        /// Vector3 and Quaternion, then publishes the instance as Ref.
        /// </summary>
        public PhotonStarter(string masterAddress, string appId, string gameVersion)
            : base(
                masterAddress, appId, gameVersion)
        {
            _remotePlayers = new Dictionary<int, PhotonRemoteHelicopter>();
            
            // The suffix is a number from 0 to 98, because ThreadSafeRandom.Next returns a
            // non-negative int and % 99 keeps it below 99. PhotonConnect or SetNickname replaces
            // the name later.
            NickName = "notconnected" + "_" + SupportClass.ThreadSafeRandom.Next()%99;
            AutoJoinLobby = true;
            // Routes every client state change to OnStateChanged, which handles disconnect cleanup
            // and pending reconnects.
            OnStateChangeAction = OnStateChanged;
            
            loadBalancingPeer.MaximumTransferUnit = 576; // for sure we want to send packets that will not be fragmented! but it also will not affect unreliable packets 
            loadBalancingPeer.DisconnectTimeout = 30000; // for sure we don't want to disconnect before 30 seconds
            if (GameSettings.DumpNetworkDebug)
            {
                loadBalancingPeer.DebugOut = DebugLevel.ALL;
                loadBalancingPeer.TrafficStatsEnabled = true;
            }
            // Quick resends repeat an unacknowledged reliable command sooner. SentCountAllowance
            // bounds how often a reliable command is resent before the connection is treated as
            // lost, and CRC checking drops corrupted datagrams, which are counted in
            // PacketLossByCrc.
            loadBalancingPeer.QuickResendAttempts = 4;
            loadBalancingPeer.SentCountAllowance = GameSettings.NetworkCountAllowance;
            loadBalancingPeer.CrcEnabled = true;
            Debug.Log("PhotoStarter starting with QuickResendAttempts = 3, "+
                      "SentCountAllowance=" + loadBalancingPeer.SentCountAllowance + ", " +
                      "TrafficStatsEnabled="+loadBalancingPeer.TrafficStatsEnabled);
            
            // Registers Vector3 and Quaternion as Photon custom types so they can go directly into
            // event payloads such as helipad, turret and building positions. The type code bytes
            // must be the same on every peer that exchanges these types.
            PhotonPeer.RegisterType(typeof(Vector3), 86, SerializeVector3, DeserializeVector3);
            PhotonPeer.RegisterType(typeof(Quaternion), 81, SerializeQuaternion, DeserializeQuaternion);
            
            Ref = this;
        }
        
        public bool IsInLocalMode()
        {
            return _localMode;
        }
        
        public void EnableLocalMode()
        {
            _localMode = true;
            Debug.Log("PhotonStarter: ENTERING LOCAL MODE");
        }

        public void DisableLocalMode()
        {
            Debug.Log("PhotonStarter: LEAVING LOCAL MODE");
            _localMode = false;
        }   
        
        /// <summary>
        /// Only changes the simulated phase; GetState then reports JoinedLobby while local mode is
        /// on.
        /// </summary>
        private void LocalModeGoLobby()
        {
            Debug.Log("local state go lobby");
            localState = LocalState.Lobby;
        }
        
        private void LocalModeGoGame()
        {
            Debug.Log("local state go game");
            localState = LocalState.Game;
        }
        
        /// <summary>
        /// Builds a new client whose address, app id and version are fixed strings, replaces Ref
        /// with it, attaches the launcher and switches to local mode. No connect method is called,
        /// so ServiceLoop stays idle for this instance.
        /// </summary>
        public static void LocalMode()
        {
            Ref = new PhotonStarter("local", "local", "1");
            Ref.SetLauncher(PhotonLauncher.Instance);
            Ref.EnableLocalMode();
        }

        /// <summary>
        /// Only stores the address; the next PhotonConnect or PhotonConnectThroughSteam passes
        /// MasterServerAddress to Connect.
        /// </summary>
        public void NewAddress(string adr)
        {
            MasterServerAddress = adr;
        }

        public void SetLauncher(PhotonLauncher lau)
        {
            _launcher = lau;
        }

        /// <summary>
        /// Connects with name-only custom authentication: the name is both the nickname and the
        /// auth user id, and the get parameters carry the fixed string "empty". A true result from
        /// Connect only means the request started; progress shows up later in OnStateChanged and in
        /// the Authenticate response.
        /// </summary>
        public void PhotonConnect(string name)
        {
            Debug.Log("connecting to cloud, masterAddress = " + MasterServerAddress + " appId = " + AppId);

            SetNickname(name);
            
            var authVal = new AuthenticationValues(name);
            authVal.AuthType = CustomAuthenticationType.Custom;
            authVal.AuthGetParameters = "empty";
            
            if (Connect(MasterServerAddress, AppId, AppVersion, name, authVal))
            {
                Debug.Log("PhotonConnect: connection done, new state = " + State);
                
                // From here ServiceLoop starts dispatching and sending.
                connectionDone = true;
            }
            else
            {
                DebugReturn(DebugLevel.ERROR, "PhotonConnect: Can't connect to NameServer: " + this.NameServerAddress);
                Debug.Log("PhotonConnect: couldn't connect to master!");
            }
        }

        /// <summary>
        /// Steam-based login in which the steam ID is the custom-auth user id and the session
        /// ticket goes in the get parameters. It returns true when Connect accepted the request;
        /// the authentication outcome arrives later in OnOperationResponse under Authenticate.
        /// </summary>
        public bool PhotonConnectThroughSteam(string steamId, string ticket, string nickname = "")
        {
            // Resets the launcher's disconnected-by-user flag for this new attempt.
            PhotonLauncher.WasDisconnectedByUser = false;

            // An empty nickname keeps the current NickName.
            if (nickname != "")
                NickName = nickname;
            

            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.Log("Connecting to master through steam, masterAddress = " + MasterServerAddress + " appId = " +
                          AppId);
            }

            
            
            var authVal = new AuthenticationValues(steamId);
            authVal.AuthType = CustomAuthenticationType.Custom;
            authVal.AuthGetParameters = ticket;

            // A non-empty GameSettings.DevSecret replaces the ticket in the auth parameters.
            if (GameSettings.DevSecret != "")
            {
                authVal.AuthGetParameters = GameSettings.DevSecret; //development macro key
            }
            
            if (Connect(MasterServerAddress, AppId, AppVersion, nickname, authVal))
            {
                if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                {
                    Debug.Log("PhotonConnectThroughSteam: connection done, new state = " + State);
                }

                connectionDone = true;

                // Publishes the own steam ID as player property "s". FindSteamIdForPlayer, the
                // death-log case, the combat-message case and ProcessTeamkillStrike read it on
                // other clients.
                var playerSteamId = PhotonLauncher.GetSteamIdString();
                
                Hashtable props = new Hashtable() { { "s", playerSteamId} };
                LocalPlayer.SetCustomProperties(props);
                if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                {
                    Debug.Log("PhotonStarter after connect, setting LocalPlayer steamId to " + playerSteamId);
                }

                return true;
            }
            else
            {
                DebugReturn(DebugLevel.ERROR, "PhotonConnectThroughSteam: Can't connect to NameServer: " +
                                              NameServerAddress);
                if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                {
                    Debug.Log("PhotonConnectThroughSteam: couldnt connect to master!");
                }
                return false;
            }

            
        }

        /// <summary>
        /// Enters local mode in the lobby phase with the fixed nickname "Player7". PhotonCreateRoom
        /// or PhotonJoinRoom later moves the phase to Game.
        /// </summary>
        public void PhotonStartLocalMatch()
        {
            NickName = "Player7";
            Debug.Log("PhotonStartLocalMatch"); 
            EnableLocalMode();
            LocalModeGoLobby();
        }
        
        public void PhotonEndLocalMatch()
        {
            Debug.Log("PhotonEndLocalMatch");
            DisableLocalMode();
        }
        
        /// <summary>
        /// Only switches local mode on; localState keeps whatever value it had, so GetState depends
        /// on the previous local session.
        /// </summary>
        public void PhotonStartTrainingFlight()
        {
            Debug.Log("PhotonStartTrainingFlight");
            EnableLocalMode();
        }
        
        public void PhotonEndTrainingFlight()
        {
            Debug.Log("PhotonEndTrainingFlight");
            DisableLocalMode();
        }

        public void PhotonReconnect()
        {
            Debug.Log("Reconnecting");
            // Only Disconnected and PeerCreated count as idle states in which Connect may be
            // called at once; any other state takes the disconnect-first path.
            if (State != ClientState.Disconnected && State != ClientState.PeerCreated)
            {
                // The disconnect completes later; OnStateChanged connects again once it has.
                reconnectPending = true;
                Disconnect();
                return;
            }
            
            // The base client's parameterless Connect; a true result sets connectionDone again so
            // ServiceLoop keeps running.
            if (Connect())
            {
                Debug.Log("PhotonReconnect: connection done, new state = " + State);
                
                connectionDone = true;
            }
            else
            {
                DebugReturn(DebugLevel.ERROR, "PhotonReconnect: Can't connect to NameServer: " + NameServerAddress);
                Debug.Log("PhotonReconnect: couldnt connect to master!");
            }
        }

        public bool IsConnectionDone()
        {
            return connectionDone;
        }

        /// <summary>
        /// Sets the client NickName and both name fields of the local player, so the same name
        /// appears whichever field other code reads.
        /// </summary>
        public void SetNickname(string nick)
        {
            NickName = nick;
            LocalPlayer.Name = nick; //api
            LocalPlayer.NickName = nick; //nickname
        }

        public string GetNickname()
        {
            return NickName;
        }

        /// <summary>
        /// In local mode this only leaves local mode and makes no network call. Online, Disconnect
        /// leads to OnStateChanged, which clears room state and notifies the launcher.
        /// </summary>
        public void PhotonDisconnect()
        {
            if (_localMode)
            {
                DisableLocalMode();
            }
            else
            {
                Disconnect();
            }
            
        }


        
        /// <summary>
        /// Sends one lobby chat line as a reliable custom operation, with null text sent as an
        /// empty string. The LobbyChatMessage response is only logged.
        /// </summary>
        public void SendChatMessage(string text)
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte)1, text ?? "" }, // CloudParameterCode.MessageToPost = 1
            };
            loadBalancingPeer.OpCustom((byte)OperationCode.LobbyChatMessage, opParameters, true /* reliable */);
        }

        /// <summary>
        /// Like the single-argument overload, with parameter 2 naming the channel; a null message
        /// or channel becomes an empty string.
        /// </summary>
        public void SendChatMessage(string channel, string message)
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte)1, message ?? "" }, // CloudParameterCode.MessageToPost = 1
                { (byte)2, channel ?? "" }
            };
            loadBalancingPeer.OpCustom((byte)OperationCode.LobbyChatMessage, opParameters, true /* reliable */);
        }

        /// <summary>
        /// Subscribes to a named chat channel given in parameter 1, with null becoming an empty
        /// string.
        /// </summary>
        public void SubscribeToAdditionalChat(string channel)
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte)1, channel ?? "" },
            };
            loadBalancingPeer.OpCustom((byte) OperationCode.LobbyChatSubscribe, opParameters, true /* reliable */);
        }

        /// <summary>
        /// Forwards the caller's parameter dictionary unchanged as a reliable operation;
        /// OnOperationResponse only logs the CallDiscordAPI reply.
        /// </summary>
        public void CallDiscordApi(Dictionary<byte, object> data)
        {
            loadBalancingPeer.OpCustom((byte) OperationCode.CallDiscordAPI, data, true /* reliable */);
        }

        void HandleDiscordApiResponse(Dictionary<byte, object> response)
        {
            
        }
        
        /// <summary>
        /// Requests a profile, with the steam ID defaulting to an empty string. The
        /// LobbyGetUserProfile response parses parameter 0 as profile JSON, and parameter 1 may
        /// flag a new rank.
        /// </summary>
        public void GetUserProfile(string steamID = "")
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte)0, steamID } 
            };
            loadBalancingPeer.OpCustom((byte) OperationCode.LobbyGetUserProfile, opParameters, true /* reliable */);
        }

        /// <summary>
        /// Parses profile JSON and raises PlayerProfileReceived with actor number -1.
        /// </summary>
        void RecieveUserProfile(string profileJson)
        {
            var profile = GameUserProfile.FromJson(profileJson);
            PlayerProfileReceived.Invoke(profile, -1);
        }

        /// <summary>
        /// Sends the helmet choices serialized to JSON in parameter 0; RecieveEquipHelmetsResult
        /// handles the reply.
        /// </summary>
        public void EquipHelmets(List<DatabaseHelmet> helmets)
        {
            string json = DatabaseHelmet.GetJson(helmets);
            var opParameters = new Dictionary<byte, object>
            {
                { (byte)0, json } 
            };
            loadBalancingPeer.OpCustom((byte) OperationCode.LobbyEquipHelmets, opParameters, true /* reliable */);
        }

        /// <summary>
        /// Parameter 0 is read as profile JSON and applied before the return code is checked, so
        /// the reply must contain it even on failure. Only an Ok reply is read for parameter 1, a
        /// JSON list of per-team results, and each failed entry is logged with the flags showing
        /// which part was rejected.
        /// </summary>
        void RecieveEquipHelmetsResult(OperationResponse operationResponse)
        {
            var profileJson = (string) operationResponse.Parameters[(byte) 0];
            RecieveUserProfile(profileJson);
            
            var code = (ErrorCode) operationResponse.ReturnCode;
            if (code == ErrorCode.Ok)
            {
                string data = (string) operationResponse.Parameters[(byte) 1];
                var parsed_data = HelmetEquipResult.FromJson(data);

                foreach (HelmetEquipResult result in parsed_data)
                {
                    if (!result.Success)
                    {
                        Debug.LogErrorFormat("PhotonStarter.RecieveEquipHelmetsResult helmet for team={0} did't equipped: ModelIsWrong={1} PatchIsWrong={2}", result.Team, result.ModelIsWrong, result.PatchIsWrong);
                    }
                }
            }
            else
            {
                Debug.LogErrorFormat("EQUIP_HELMET RESP: code={0} message={1}", code, operationResponse.DebugMessage);
            }
        }

        /// <summary>
        /// Sends favourite award IDs as an int array; the LobbyFavouriteAwards reply returns a
        /// profile that is applied whatever the return code.
        /// </summary>
        public void SaveFavouriteAwards(int[] awardIds)
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte)0, awardIds }
            };
            loadBalancingPeer.OpCustom((byte) OperationCode.LobbyFavouriteAwards, opParameters, true /* reliable */);
        }
        
        /// <summary>
        /// Requests a purchase by helicopter ID; RecieveBuyProgressItemResults handles the reply.
        /// </summary>
        public void BuyProgressItem(int helicopterID)
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte)0, helicopterID } 
            };
            loadBalancingPeer.OpCustom((byte) OperationCode.LobbyBuyProgressItem, opParameters, true /* reliable */);
        }

        /// <summary>
        /// Applies the returned profile first, so ownership data is current before the GUI
        /// refreshes. On Ok the helicopter, modification and hangar views are refreshed and the
        /// editor GUI is notified; other codes are only logged.
        /// </summary>
        void RecieveBuyProgressItemResults(OperationResponse operationResponse)
        {
            var profileJson = (string) operationResponse.Parameters[(byte) 0];
            RecieveUserProfile(profileJson);
            
            var code = (ErrorCode) operationResponse.ReturnCode;
            if (code == ErrorCode.Ok)
            {
                Debug.Log("PhotoStarter.RecieveBuyHelicopterResults Bought helicopter successfully");
                
                HelicopterWindow.Refresh();
                HelicopterModificationGUI.Refresh();
                HangarMenuGUI.RefreshProgression();
                EnhancedGUIEditor.GetInstance().ProgressItemHasBeenReceived();
            }
            else
            {
                Debug.LogErrorFormat("PhotoStarter.RecieveBuyHelicopterResults Buy helicopter error: {0}, message={1}", code, operationResponse.DebugMessage);
            }
        }

        /// <summary>
        /// Sends an empty parameter set; the tree comes back as a JSON string in parameter 0 of the
        /// LobbyGetProgressItemsTree response.
        /// </summary>
        public void RequestProgressTree()
        {
            var opParameters = new Dictionary<byte, object>();

            loadBalancingPeer.OpCustom((byte) OperationCode.LobbyGetProgressItemsTree, opParameters, true);
            Debug.Log("PhotoStarter.RequestProgressTree");

        }
        
        /// <summary>
        /// On Ok builds a TechTreeManager from the string in parameter 0 and raises
        /// TechTreeReceived; any other code is logged and no event fires.
        /// </summary>
        public void RecieveProgressTreeResults(OperationResponse operationResponse)
        {
            var code = (ErrorCode) operationResponse.ReturnCode;
            
            if (code == ErrorCode.Ok)
            {
                var treeData = (string) operationResponse.Parameters[(byte) 0];
                Debug.Log(treeData);
                var tree = new TechTreeManager(treeData);
                Debug.Log("PhotoStarter.RecieveProgressTreeResults recieved tree successfully");
                
                TechTreeReceived.Invoke(tree);
            }
            else
            {
                Debug.LogErrorFormat("PhotoStarter.RecieveProgressTreeResults recieve tree error: {0}, message={1}", code, operationResponse.DebugMessage);
            }
        }

        /// <summary>
        /// Each entry maps a boxed int actor number to profile JSON, and a key of any other type
        /// makes the cast throw. Listeners get the parsed profile with that actor number, and
        /// CombatStatistics records the profile's steam ID for that actor.
        /// </summary>
        void HandlePlayerProfilesUpdate(Hashtable profilesTable)
        {
            foreach (DictionaryEntry entry in profilesTable)
            {
                var playerId = (int) entry.Key;
                var profile = GameUserProfile.FromJson((string) entry.Value);
                PlayerProfileReceived.Invoke(profile, playerId);
                CombatStatistics.PlayerSteamId(playerId, profile.SteamID);
            }
        }

        /// <summary>
        /// Sends the own steam ID as "s" and the current team as "t"; in local mode nothing is sent
        /// because CallCustomOperatorData returns early.
        /// </summary>
        public void CallUpdatePlayerData()
        {
            var profileData = new Hashtable()
            {
                {"s", PhotonLauncher.GetSteamIdString()},
                {"t", PlayerData.CurrentTeam},
            };

            CallCustomOperatorData((byte) LobbyOperationCode.GetPlayersProfiles, profileData);
        }

        /// <summary>
        /// Converts the results with MatchResults.ToHashtable and sends them as a lobby operation;
        /// nothing is sent in local mode.
        /// </summary>
        public void CallMatchFinishedResults(MatchResults matchResults)
        {
            CallCustomOperatorData((byte) LobbyOperationCode.MatchFinishedResults, MatchResults.ToHashtable(matchResults));
        }

        /// <summary>
        /// Shared wrapper for lobby custom operations: the payload goes under ParameterCode.Data
        /// and is sent reliably unless the caller says otherwise; in local mode the call is
        /// skipped.
        /// </summary>
        private void CallCustomOperatorData(byte opCode, object data, bool reliable = true)
        {
            if (_localMode) return;
            loadBalancingPeer.OpCustom(opCode, new Dictionary<byte, object> {{ParameterCode.Data, data}}, reliable);
        }
        
        public bool IsCurrentSteamIdBelongsToDev()
        {
            return IsSteamIdBelongsToDev(PhotonLauncher.GetSteamIdString());
        }
        
        public bool IsSteamIdBelongsToDev(string steamId)
        {
            if (_developerList.Contains(steamId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the player's "s" property from the current room. It returns "0" when there is no
        /// room, the actor is unknown or the property was never set.
        /// </summary>
        public string FindSteamIdForPlayer(int playerId)
        {
            var id = "0";

            if (CurrentRoom!=null &&
                CurrentRoom.Players.ContainsKey(playerId) &&
                CurrentRoom.Players[playerId].CustomProperties.ContainsKey("s"))
            {
                id = (string) CurrentRoom.Players[playerId].CustomProperties["s"];
            }
            return id;
        }
        
        /// <summary>
        /// An actor without a published steam ID resolves to "0" and is checked like any other ID.
        /// </summary>
        public bool IsPlayerIdBelongsToDev(int playerId)
        {
            return IsSteamIdBelongsToDev(FindSteamIdForPlayer(playerId));
        }
        
        /// <summary>
        /// True only when developer status display is on, the message is non-empty and the local
        /// steam ID is on the developer list; the text itself plays no other part. message must not
        /// be null, because its Length is read.
        /// </summary>
        public bool IsDevMessage(string message)
        {
            return GameSettings.ShowDeveloperStatus && 
                   message.Length > 0 &&
                   _developerList.Contains(PhotonLauncher.GetSteamIdString());
        }
        
        public static string ParseDevMessage(string message)
        {
            return message;
        }
        
        /// <summary>
        /// Packs the message into an integer-keyed table: 0 nickname, 1 text, 2 only for team
        /// messages, 3 the sender's team and 7 only for developer messages. The EV_MESSAGE_COMBAT
        /// case filters on keys 2 and 3 and checks key 7 against the sender's steam ID.
        /// </summary>
        public void SendCombatMessage(string nickname, string message, bool isTeamMessage, bool isDevMessage)
        {
            var messageContent = new Hashtable();
            messageContent.Add(0, nickname);
            messageContent.Add(1, message);
            if (isTeamMessage) messageContent.Add(2, true);
            messageContent.Add(3, PlayerData.CurrentTeam);

            if (isDevMessage)
                messageContent.Add(7, true);
            
            TryRaiseEvent((byte) Constants.Events.EV_MESSAGE_COMBAT, messageContent, true, null);
        }

        /// <summary>
        /// Pregame logging follows the network dump setting.
        /// </summary>
        private static bool PregameOperationDebug => GameSettings.DumpNetworkDebug;

        /// <summary>
        /// Asks the server to create a pregame lobby. Settings travel in a short-keyed table: map,
        /// mode, generation, optional password, and either coop settings with the sandbox player
        /// count as the maximum size, or PvP settings with twice the side size. The CreatePregame
        /// response reports the pregame ID assigned by the server.
        /// </summary>
        public void PhotonCreatePregame(string mapName, string modeName, int generation, string password, EnhancedNationTeam joinSide, bool isMission = false)
        {
            // "PG" plus two random numbers from 0 to 99, for example PG42_7; Random.Range with int
            // bounds excludes the upper bound.
            var roomName = string.Format("PG{0}_{1}", UnityEngine.Random.Range(0, 100), UnityEngine.Random.Range(0, 100));

            var customProps = new Hashtable()
            {
                {(short)PregameSettings.MapName, mapName},
                {(short)PregameSettings.ModeName, modeName},
                {(short)PregameSettings.Generation, generation},
            };

            if (password != "")
                customProps.Add((short)PregameSettings.Password, password);

            if (isMission)
            {
                customProps.Add((short)PregameSettings.CoopSettings, PlayerData.SandboxSettings.GetNetworkVersion().ToArray());
                customProps.Add((short)PregameSettings.MaximumSize, PlayerData.SandboxSettings.PlayerAmount);
            } else
            {
                var pvpSettings = PlayerData.PvPSettings.GetListOfValues().ToArray();
                customProps.Add((short)PregameSettings.PvPSettings, pvpSettings);
                // Both sides together, so a SideAmount of 4 gives a maximum of 8.
                customProps.Add((short)PregameSettings.MaximumSize, PlayerData.PvPSettings.SideAmount * 2);
            }

            if (PregameOperationDebug)
            {
                Debug.Log("PhotonCreatePregame mapName=" + mapName + ", "+
                          string.Format("pvp={0}, ", !isMission) + 
                          string.Format("coop={0}, ", isMission)+
                          string.Format("maxSize={0}, ", customProps[(short) PregameSettings.MaximumSize]) +
                          string.Format("joinSide={0}", joinSide));
            }


            // Parameters 1 to 4 are the room name, the settings table, the chosen side as an int
            // and the nickname.
            var opParameters = new Dictionary<byte, object>
            {
                { (byte) 1, roomName },
                { (byte) 2, customProps },
                { (byte) 3, (int)joinSide },
                { (byte) 4, GetNickname() }
            };

            loadBalancingPeer.OpCustom((byte) OperationCode.CreatePregame, opParameters, true);
        }

        /// <summary>
        /// Sends no parameters. The LeavePregame response calls OnPregameLeft whatever the return
        /// code.
        /// </summary>
        public void PhotonLeavePregame()
        {
            if (PregameOperationDebug)
            {
                Debug.Log("PhotonLeavePregame");
            }
            
            loadBalancingPeer.OpCustom((byte)  OperationCode.LeavePregame, null, true);
        }

        /// <summary>
        /// Joins by pregame ID and side. On Ok the response supplies the pregame ID in parameter 1
        /// for OnPregameJoined, and any other code ends in OnPregameLeft.
        /// </summary>
        public void PhotonJoinPregame(string pregameId, EnhancedNationTeam side)
        {
            if (PregameOperationDebug)
            {
                Debug.LogFormat("PhotonJoinPregame pregameId = {0}, side = {1}", pregameId, side);
            }
            
            var opParameters = new Dictionary<byte, object>
            {
                { (byte) 1, pregameId },
                { (byte) 2, (int)side },
                { (byte) 3, GetNickname() }
            };

            loadBalancingPeer.OpCustom((byte) OperationCode.JoinPregame, opParameters, true);

        }

        /// <summary>
        /// Each pregame change is a table with a PregameMutatedSetting.OperationCode entry naming
        /// the action plus its payload, sent through PhotonPregameAction; here the payload is the
        /// model list as an array.
        /// </summary>
        public void PhotonPregameUpdateHelicopterList(List<string> models)
        {
            if (PregameOperationDebug)
            {
                Debug.LogFormat("PhotonPregameUpdateHelicopterList amount of models = {0}", models.Count);
            }
            
            var details = new Hashtable
            {
                { (short)PregameMutatedSetting.OperationCode, (short)PregameOperationCode.UpdateHelicopters },
                { (short)PregameMutatedSetting.HelicoptersList, models.ToArray() },
            };
            PhotonPregameAction(details);
        }
        
        /// <summary>
        /// The configuration table is sent whole under WholeSettings. in only stops the reference
        /// from being reassigned; the caller's table itself is shared.
        /// </summary>
        public void PhotonPregameUpdateConfiguration(in Hashtable data)
        {
            if (PregameOperationDebug)
            {
                Debug.Log("PhotonPregameUpdateConfiguration.");
            }
            
            var details = new Hashtable
            {
                { (short)PregameMutatedSetting.OperationCode, (short)PregameOperationCode.UpdateSettings },
                { (short)PregameMutatedSetting.WholeSettings, data },
            };
            PhotonPregameAction(details);
        }

        /// <summary>
        /// The player ID string goes under PlayerId next to the kick action code.
        /// </summary>
        public void PhotonPregameKick(string playerId)
        {
            if (PregameOperationDebug)
            {
                Debug.LogFormat("PhotonPregameKick playerId={0}", playerId);
            }
            var details = new Hashtable
            {
                { (short)PregameMutatedSetting.OperationCode, (short)PregameOperationCode.PlayerKick },
                { (short)PregameMutatedSetting.PlayerId, playerId },
            };
            PhotonPregameAction(details);
        }

        public void PhotonPregameStart()
        {
            if (PregameOperationDebug)
            {
                Debug.LogFormat("PhotonPregameStart initiated");   
            }
            
            var details = new Hashtable
            {
                { (short)PregameMutatedSetting.OperationCode, (short)PregameOperationCode.StartGame },
            };
            PhotonPregameAction(details);
        }

        /// <summary>
        /// Every pregame action shares one operation code, with the details table in parameter 1.
        /// The PregameAction response calls OnPregameActionSucceed on Ok and only logs other codes.
        /// </summary>
        private void PhotonPregameAction(Hashtable details)
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte) 1, details }
            };

            loadBalancingPeer.OpCustom((byte) OperationCode.PregameAction, opParameters, true);
        }
        
        /// <summary>
        /// Reports a numeric issue code; parameter 2 is added only when a description is given.
        /// </summary>
        public void AdjustForNetworkIssues(int code, string additional = "")
        {
            var opParameters = new Dictionary<byte, object>
            {
                { (byte) 1, code }
            };

            if (additional != "")
            {
                opParameters.Add((byte) 2, additional);
            }

            loadBalancingPeer.OpCustom((byte) OperationCode.NetworkIssue, opParameters, true);
        }

        /// <summary>
        /// Creates a match room. Before that, the local player's "t" (team) and "a" (nickname)
        /// properties are set, because the Join event handler reads "t" for every joining actor and
        /// "a" for the name. In local mode no operation is sent: the phase moves to Game and
        /// LocalJoinRoomProcedure simulates the join with the team that applies.
        /// </summary>
        public void PhotonCreateRoom(string mapName, bool isMatchmaking, string modeName, List<int> generations, string password, bool isMission = false, bool isHistorical = false)
        {
            // A random name such as Battle_17_63, each number from 0 to 99.
            var roomName = "Battle_" + UnityEngine.Random.Range(0, 100) + "_" + UnityEngine.Random.Range(0, 100);

            var roomOptions = BuildRoomOptions(isMatchmaking, roomName, mapName, modeName, generations, password, isMission, isHistorical);

            Debug.Log(string.Format("PhotonStarter.PhotonCreateRoom({0}, {1}, {2}, generations!, {3}, {4}, {5}) roomName={6}, localMode={7}", mapName, isMatchmaking, modeName, string.IsNullOrEmpty(password) ? "" : "***", isMission, isHistorical, roomName, _localMode));

            var props = new Hashtable();
            // Historical campaigns take the team from the campaign settings, and every other mode
            // takes it from the current squad.
            if (isHistorical)
            {
                props.Add("t", PlayerData.HistoricSettings.campaign.team);
                props.Add("a", GetNickname());
                LocalPlayer.SetCustomProperties(props);
            } 
            else 
            {
                props.Add("t", PlayerData.CurrentSquad.NationTeam);
                props.Add("a", GetNickname());
                LocalPlayer.SetCustomProperties(props);
            }

            if (_localMode)
            {
                LocalModeGoGame();
                if (isHistorical)
                {
                    LocalJoinRoomProcedure(roomName, PlayerData.HistoricSettings.campaign.team);
                }
                else
                {
                    LocalJoinRoomProcedure(roomName, (int) PlayerData.CurrentSquad.NationTeam);
                }
            }
            else
            {
                OpCreateRoom(roomName, roomOptions, null);
            }


        }

        /// <summary>
        /// Builds the options shared by room creation and join-or-create. Custom properties hold
        /// map, mode, the generation list, the prototype flag, an optional password under
        /// LOBBY_PROPERTY_HASH1, coop or PvP settings, and status "s". Outside historical mode they
        /// also hold the creator's nickname in the team list that matches the squad.
        /// </summary>
        private RoomOptions BuildRoomOptions(bool isMatchmaking, string roomName, string mapName, string modeName, List<int> generations, string password, bool isMission = false, bool isHistorical = false)
        {
            var customProps = new Hashtable
            {
                {LOBBY_PROPERTY_MAP, mapName},
                {LOBBY_PROPERTY_MODE, modeName},
                {LOBBY_PROPERTY_GENERATION, generations.ToArray()},
                {LOBBY_PROPERTY_ALLOWPROTOTYPES, 1},
            };
            
            if (password != "") 
                customProps.Add(LOBBY_PROPERTY_HASH1, password);

            // Missions store coop settings, non-historical PvP rooms store PvP settings, and
            // historical rooms store neither.
            if (isMission)
            {
                var opts = PlayerData.SandboxSettings.GetNetworkVersion();
                customProps.Add(LOBBY_PROPERTY_COOP, opts.ToArray());
            } 
            else if (!isHistorical)
            {
                var pvpSettings = PlayerData.PvPSettings.GetListOfValues();
                customProps.Add(LOBBY_PROPERTY_PVP, pvpSettings.ToArray());
            }

            // Status "wait" makes IsRoomWaiting true until PhotonRoomIsAGo writes "go".
            customProps.Add("s", "wait");

            if (!isHistorical) {
                if (PlayerData.CurrentSquad.NationTeam == EnhancedNationTeam.TeamA)
                    customProps.Add(LOBBY_PROPERTY_TEAM1, new[] {GetNickname()});
                else
                    customProps.Add(LOBBY_PROPERTY_TEAM2, new[] {GetNickname()});
            }

            // The lobby key list includes the literal "timer", the key UpdateFinishTimer writes.
            // MaxPlayers is the sandbox player amount for missions, 1 for historical rooms and
            // SideAmount * 2 otherwise (3 per side gives 6), each cast to byte. Matchmaking rooms
            // are created hidden so they stay out of lobby listings.
            var roomOptions = new RoomOptions
            {
                CustomRoomPropertiesForLobby = new[] {LOBBY_PROPERTY_MAP, LOBBY_PROPERTY_MODE, LOBBY_PROPERTY_GENERATION, LOBBY_PROPERTY_TEAM1, LOBBY_PROPERTY_TEAM2, LOBBY_PROPERTY_RESERVE1, LOBBY_PROPERTY_RESERVE2, LOBBY_PROPERTY_KILLSTRIKE, LOBBY_PROPERTY_HASH1, LOBBY_PROPERTY_HASH2, LOBBY_PROPERTY_COOP, LOBBY_PROPERTY_PVP, "timer", LOBBY_PROPERTY_ALLOWPROTOTYPES},
                MaxPlayers = isMission ? (byte) PlayerData.SandboxSettings.PlayerAmount : 
                             isHistorical ? (byte) 1 :(byte) (PlayerData.PvPSettings.SideAmount * 2),
                CustomRoomProperties = customProps,
                IsOpen = true,
                IsVisible = !isMatchmaking
            };
            
            return roomOptions;
        }

        /// <summary>
        /// Detaches the local helicopter first. In local mode the leave completes at once: room
        /// state is cleared, offline play returns to the lobby phase while other local sessions
        /// leave local mode, and the launcher is told. Online, OpLeaveRoom is sent, and the Leave
        /// operation response later runs the same RoomLeft and WeLeftRoom steps.
        /// </summary>
        public void PhotonLeaveRoom()
        {
            if (_localHelicopter != null)
            {
                _localHelicopter.LeaveRoom();
                _localHelicopter = null;
            }

            if (_localMode)
            {
                RoomLeft();
                if (_launcher.IsOfflinePlay)
                {
                    LocalModeGoLobby();
                }
                else
                {
                    PhotonEndLocalMatch();
                }

                if (GameSettings.DebugModeBool) Debug.Log("LOCALLY WE left the room");
                
                _launcher.WeLeftRoom(false);
            }
            else
            {
                OpLeaveRoom();   
            }
        }

        /// <summary>
        /// Stores the room name for the reservation callbacks. In local mode it confirms
        /// immediately as a non-matchmaking reservation; online it sends the room name, team and
        /// nickname, and the LobbyReserveSlot response calls ReserveSlotDone or ReserveSlotFailed.
        /// </summary>
        public void PhotonReserveSlot(string roomName, int team)
        {
            LastReservedRoom = roomName;
            
            if (_localMode)
            {
                ReserveSlotDone(false);
            }
            else
            {
                var customRoomProperties = new Dictionary<byte, object>
                {
                    { (byte) 1, roomName },
                    { (byte) 2, team },
                    { (byte) 3, GetNickname() }
                };
                loadBalancingPeer.OpCustom((byte)  OperationCode.LobbyReserveSlot, customRoomProperties, true /* reliable */);   
            }
        }

        void ReserveSlotDone(bool isMatchmaking)
        {
            PhotonLauncher.Instance.ReservationConfirmed(LastReservedRoom, isMatchmaking);
        }
        
        void ReserveSlotFailed()
        {
            PhotonLauncher.Instance.ReservationFailed(LastReservedRoom);
        }

        /// <summary>
        /// Same player-property setup as PhotonCreateRoom, but with a name chosen by the caller and
        /// OpJoinOrCreateRoom, so an existing room of that name is joined and otherwise created
        /// with these options.
        /// </summary>
        public void PhotonJoinOrCreate(string roomName, bool isMatchmaking, string mapName, string modeName, List<int> generations, string password, bool isMission = false, bool isHistorical = false)
        {
            var roomOptions = BuildRoomOptions(isMatchmaking, roomName, mapName, modeName, generations, password, isMission, isHistorical);
            
            var props = new Hashtable();
            if (isHistorical)
            {
                props.Add("t", PlayerData.HistoricSettings.campaign.team);
                props.Add("a", GetNickname());
                LocalPlayer.SetCustomProperties(props);
            } 
            else 
            {
                props.Add("t", PlayerData.CurrentSquad.NationTeam);
                props.Add("a", GetNickname());
                LocalPlayer.SetCustomProperties(props);
            }
            
            OpJoinOrCreateRoom(roomName,roomOptions,null);
        }

        /// <summary>
        /// Sets team and nickname properties before joining so the Join event handler finds them;
        /// local mode simulates the join with the squad's team.
        /// </summary>
        public void PhotonJoinRoom(string roomName)
        {
            var props = new Hashtable();
            props.Add("t", PlayerData.CurrentSquad.NationTeam);
            props.Add("a", GetNickname());
            LocalPlayer.SetCustomProperties(props);
            
            if (_localMode)
            {
                LocalModeGoGame();
                LocalJoinRoomProcedure(roomName, (int) PlayerData.CurrentSquad.NationTeam);
            }
            else
            {
                OpJoinRoom(roomName);    
            }
        }

        /// <summary>
        /// Online only: closes and hides the current room so it stops accepting players and leaves
        /// lobby listings. CurrentRoom must be non-null here.
        /// </summary>
        public void CloseRoom()
        {
            if (!_localMode)
            {
                CurrentRoom.IsOpen = false;
                CurrentRoom.IsVisible = false;
            }
        }

        /// <summary>
        /// Mirrors the online Join event: it tells the launcher about a room named "local" with the
        /// loaded map and generations 1 to 4, schedules statistics, refreshes the nickname and adds
        /// the HUD joined message for actor 1. IsLowestActorId is true offline, but
        /// UpdateTeamStatus returns at once in local mode.
        /// </summary>
        private void LocalJoinRoomProcedure(string roomName, int withTeam)
        {
            Debug.Log("PhotonStarter: WE LOCALLY joined the room " + roomName +" map = "+_launcher.LoadedMapName);
            _launcher.WeJoinedRoom("local", _launcher.LoadedMapName, new List<int> {1, 2, 3, 4}, withTeam);
            _launcher.IncludeIntoStatisticsWithDelay();
            
            SetNickname(_launcher.GetNickname());
            
            if (IsLowestActorId())
            {
                UpdateTeamStatus();
            }

            if (IngameHUD.Ref != null)
            {
                IngameHUD.Ref.Frags.AddJoinedMessage(LocalPlayerId());
            }
        }

        private void IncludeIntoStatistics()
        {
        }

        /// <summary>
        /// Keeps only the newest input; ServiceLoop sends whatever is current when its control tick
        /// comes, so values overwritten in between never go out.
        /// </summary>
        public void ReceiveInput(HeliControl input)
        {
            
            latestInput = input;
        }

        public void ReceivePosition(HeliPosition position)
        {
            latestPosition = position;
            
        }

        /// <summary>
        /// The master client resolves the helipad itself. Other clients send the request only to
        /// the master, whose EV_YOU_CAN_USE_THIS_HELIPAD case picks a helipad, broadcasts
        /// HELIPAD_APPROVED so the others reserve it, and sends YOU_CAN_START back to the
        /// requester, whose case calls ApprovedHelipadPosition.
        /// </summary>
        public void WeWantToTakeHelipad(Vector3 pos, EnhancedNationTeam team)
        {
            if (IsLowestActorId())
            {
                //host
                var approved = BaseHelipad.HelipadToTake(pos, team);
                HelicopterLoader.Instance.ApprovedHelipadPosition(approved);
            }
            else
            {
                //client
                var content = new Hashtable();
                content.Add("p", pos);
                content.Add("t", team);
                TryRaiseEvent((byte) Constants.Events.EV_YOU_CAN_USE_THIS_HELIPAD, content, true, new RaiseEventOptions{Receivers = ReceiverGroup.MasterClient});   
            }
        }

        /// <summary>
        /// Records the local helicopter and broadcasts its initial data with ReplaceCache. The
        /// server keeps the latest copy and delivers it to players who join later, and receivers
        /// build a remote helicopter from it.
        /// </summary>
        public void SendOurHelicopter(PhotonInitialData pid, PhotonLocalHelicopter pl)
        {
            _localHelicopter = pl;
            _localHelicopter.SetName(PlayerName);
            
            if (GameSettings.DebugModeBool) Debug.Log("PhotonStarter: Local helicopter set");
            
            pid.SetName(_launcher.GetNickname());
            
            TryRaiseEvent((byte) Constants.Events.EV_HELICOPTER_INFO, pid.ToHashtable(), true, new RaiseEventOptions{CachingOption = EventCaching.ReplaceCache});
        }
        
        /// <summary>
        /// Sent unreliably, with no content, to one actor.
        /// </summary>
        public void SendShotInfoToActor(int actorId)
        {
            var opts = new RaiseEventOptions
            {
                TargetActors = new[] {actorId} 
            };

            TryRaiseEvent((byte) Constants.Events.EV_SHOT_INFO, null, false, opts);
        }

        /// <summary>
        /// Asks the owner of a helicopter to apply damage to itself. The request is sent unreliably
        /// and only to that actor, whose EV_REQUEST_HIT case passes the six values to its local
        /// helicopter's hit detector.
        /// </summary>
        public void SendShotRequestToActor(int actorId, float caliber, Vector3 origin, float amount, Vector3 damageIntersection, int colliderId, int shooterObjectId)
        {
            var opts = new RaiseEventOptions
            {
                TargetActors = new[] {actorId} 
            };

            var data = new Hashtable()
            {
                {Constants.RequestHit.ParamCaliber, caliber},
                {Constants.RequestHit.ParamOrigin, origin},
                {Constants.RequestHit.ParamDamage, amount},
                {Constants.RequestHit.ParamIntersection, damageIntersection},
                {Constants.RequestHit.ParamColliderId, colliderId},
                {Constants.RequestHit.ParamShooterId, shooterObjectId},
            };

            TryRaiseEvent((byte) Constants.Events.EV_REQUEST_HIT, data, false, opts);
        }

        /// <summary>
        /// Two ints, the collider and then the value; receivers call HitSmoke on the sender's
        /// remote helicopter.
        /// </summary>
        public void SendSmoking(int collider, int val)
        {
            TryRaiseEvent((byte) Constants.Events.EV_HELICOPTER_SMOKING, new int[] {collider, val}, true, null);
        }
        
        /// <summary>
        /// The local ID returns the local helicopter, which can be null between lives; unknown IDs
        /// log an error and return null.
        /// </summary>
        public PhotonHelicopterBase GetHelicopterByID(int helicopterID)
        {
            if (LocalPlayerId() == helicopterID)
            {
                return _localHelicopter;
            }
            if (_remotePlayers.TryGetValue(helicopterID, out var result))
            {
                return result;
            }

            Debug.LogError("Can't find helicopter with id: " + helicopterID);
            return null;
        }

        /// <summary>
        /// True only for a known remote helicopter whose team equals PlayerData.CurrentTeam. Unlike
        /// IsInOurTeam, the local actor gives false; unknown actors log a warning and also give
        /// false.
        /// </summary>
        public bool IsFriendly(int actorId)
        {
            if (_remotePlayers.TryGetValue(actorId, out var heli))
            {
                return PlayerData.CurrentTeam == heli.GetTeam();
            }
            if (actorId == LocalPlayerId())
                return false;
            
            Debug.LogWarning("Couldn't find remote helicopter with id " + actorId);
            return false;
        }
        
        /// <summary>
        /// Same lookup as IsFriendly, except that the local actor counts as being in our team.
        /// </summary>
        public bool IsInOurTeam(int actorId)
        {
            if (_remotePlayers.TryGetValue(actorId, out var heli))
            {
                return PlayerData.CurrentTeam == heli.GetTeam();
            }
            if (actorId == LocalPlayerId())
                return true;
            
            Debug.LogWarning("Couldn't find remote helicopter with id " + actorId);
            return false;
        }

        /// <summary>
        /// Dealer IDs of 0 or below are ignored. Other clients get the event, and the master, which
        /// does not receive its own raised event, applies the strike here.
        /// </summary>
        public void StrikeTeamkill(int dealerId)
        {
            if (dealerId > 0)
            {
                TryRaiseEvent((byte) Constants.Events.EV_TEAMKILL_STRIKE, dealerId, true, null);
                if (IsLowestActorId())
                {
                    ProcessTeamkillStrike(dealerId);
                }
            }
        }

        /// <summary>
        /// The local player is the victim: the frag is recorded locally first and then broadcast
        /// with victim, killer, door-gunner and ground-fire flags, and receivers run
        /// ProcessDeathLog.
        /// </summary>
        public void SendLogDeath(KillerData killer)
        {
            var localId = LocalPlayerId();
            var data = new Hashtable()
            {
                {"v", localId},
                {"k", killer.KillerID},
                {"dg", killer.DoorGunner},
                {"ground", killer.ShotFromGround},
            };

            CombatStatistics.PlayerFrag(localId, killer);
            TryRaiseEvent((byte) Constants.Events.EV_DEATHLOG, data, true, null);
        }
        
        /// <summary>
        /// Removes the local helicopter without a death. The cached helicopter info is dropped so
        /// later joiners do not spawn it, and EV_DEAD goes out with content true; the EV_DEAD case
        /// runs ClearedInTheRoom when a data parameter is present and DeadInTheRoom otherwise.
        /// </summary>
        public void SendLocalClearing()
        {
            Debug.Log("Local helicopter is cleared");
            latestPosition = null;
            latestInput = null;
            atgmControl = Vector3.zero;
            TryRaiseEvent((byte) Constants.Events.EV_HELICOPTER_INFO, null, true, new RaiseEventOptions{CachingOption = EventCaching.RemoveCache});
            TryRaiseEvent((byte) Constants.Events.EV_DEAD, true, true, null);

            _localHelicopter = null;
            _launcher.ClearHelicopter();
        }

        /// <summary>
        /// Like SendLocalClearing, but EV_DEAD has no content so receivers run DeadInTheRoom; the
        /// launcher gets the killer ID, 0 by default.
        /// </summary>
        public void SendLocalDead(int killerId = 0)
        {
            if (GameSettings.DebugModeBool) Debug.Log("Local helicopter is dead");
            latestPosition = null;
            latestInput = null;
            atgmControl = Vector3.zero;
            TryRaiseEvent((byte) Constants.Events.EV_HELICOPTER_INFO, null, true, new RaiseEventOptions{CachingOption = EventCaching.RemoveCache});
            TryRaiseEvent((byte) Constants.Events.EV_DEAD, null, true, null);

            _localHelicopter = null;
            _launcher.LostHelicopter(killerId);
        }

        /// <summary>
        /// Marks the room "go" (online only), tells the other clients the difficulty, and applies
        /// it locally as well, because the raiser does not receive its own EV_ROOM_GO.
        /// </summary>
        public void PhotonRoomIsAGo(int difficulty)
        {
            if (GameSettings.DumpNetworkDebug) Debug.Log(string.Format("START ROOM difficulty={0}", difficulty));
            
            var props = new Hashtable();
            props.Add("s", "go");
            if (!_localMode) CurrentRoom.SetCustomProperties(props);
            
            TryRaiseEvent((byte) Constants.Events.EV_ROOM_GO, difficulty, true, null);
            this.difficulty = difficulty;
            if (_localHelicopter != null)
                _localHelicopter.gameObject.SendMessage("SetGameDifficulty", difficulty);
        }
        
        /// <summary>
        /// Master-side: sends the whole battlefield state to one newcomer. The EV_CACHE_UPDATE case
        /// accepts it only from the current master client.
        /// </summary>
        private void SendCacheTo(int actorNr)
        {
            var reliable = true;
            var eventCode = (byte) Constants.Events.EV_CACHE_UPDATE;
            var content = Battlefield.FullBattlefieldInfo();
            var opts = new RaiseEventOptions
            {
                TargetActors = new [] {actorNr}
            };
            TryRaiseEvent(eventCode, content, reliable, opts);
        }
        
        /// <summary>
        /// Hands the full table to Battlefield, which rebuilds the map state from it.
        /// </summary>
        private void UpdateCache(Hashtable cache)
        {
            Debug.Log("PhotonStarter: got updated cache! amount = " + cache.Count);
            Battlefield.NetworkFullBattlefieldInfo(cache);
        }

        public void SendBattlefieldUpdate(Hashtable update)
        {
            TryRaiseEvent((byte) Constants.Events.EV_BATTLEFIELD_UPDATE, update, true, null);
        }

        public void SendVehicleMessage(Hashtable m)
        {
            TryRaiseEvent((byte) Constants.Events.EV_VEHICLE_MESSAGE, m, true, null);
        }

        public void SendEntityMessage(Hashtable m)
        {
            TryRaiseEvent((byte) Constants.Events.EV_ENTITY_MESSAGE, m, true, null);
        }

        public void SendLocalStatsEvent(Hashtable eventDetails)
        {
            TryRaiseEvent((byte) Constants.Events.EV_LOCAL_STATS, eventDetails, true, null);
        }
        
        public void SendGunTurretTarget(Vector3 pos, int target)
        {
            var gdata = new Hashtable();
            gdata.Add("g", pos);
            gdata.Add("t", target);
            
            TryRaiseEvent((byte) Constants.Events.EV_TURRET_TARGET, gdata, true, null);
        }

        /// <summary>
        /// The map object is looked up by its world position, so sender and receiver must agree on
        /// the exact position; a miss is only logged.
        /// </summary>
        void ReceiveGunTurretTarget(Hashtable turretTargetData)
        {
            Vector3 pos = (Vector3)turretTargetData["g"];
            int target = (int)turretTargetData["t"];
            
            GameObject turret = HelicopterLoader.Instance.FindMapObject(pos);
            if (turret != null)
            {
                turret.SendMessage("NetworkReceiveTarget", target, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                Debug.Log("Cant find GameObject with position " + pos + " for ReceiveGunTurretTarget");
            }
        }

        public void SendBuildingDead(Vector3 pos)
        {
            TryRaiseEvent((byte) Constants.Events.EV_DISABLED, pos, true, null);
        }

        /// <summary>
        /// Same position-based lookup as ReceiveGunTurretTarget; the building gets DeadExternally,
        /// and a miss is only logged.
        /// </summary>
        void ReceiveBuildingDead(Vector3 pos)
        {
            GameObject building = HelicopterLoader.Instance.FindMapObject(pos);
            if (building != null)
            {
                building.SendMessage("DeadExternally", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                Debug.Log("Cant find GameObject with position " + pos +" for ReceiveBuildingDead");
            }
        }

        public void SendTeamPoints(Hashtable tdata)
        {
            TryRaiseEvent((byte) Constants.Events.EV_TEAM_POINTS_UPDATE, tdata, true, null);
        }
        
        public void SendLostEverything(int team)
        {
            TryRaiseEvent((byte) Constants.Events.EV_NO_REINFORCEMENTS, team, true, null);
        }

        /// <summary>
        /// A null result is sent as null content instead of a converted table.
        /// </summary>
        public void SendEndBattle(MatchResults matchResults)
        {
            TryRaiseEvent((byte) Constants.Events.EV_BATTLE_END, matchResults != null? MatchResults.ToHashtable(matchResults) : null, true, null);
        }
        
        /// <summary>
        /// Packs both round counts into one string such as "3_2"; the EV_CLEAR_MAP case splits it
        /// on the underscore.
        /// </summary>
        public void SendClearMap(int rounds1, int rounds2)
        {
            TryRaiseEvent((byte) Constants.Events.EV_CLEAR_MAP, rounds1 + "_" + rounds2, true, null);
        }

        public void SendIRCMDeploy()
        {
            TryRaiseEvent((byte) Constants.Events.EV_IRCM_DEPLOY, null, true, null);
        }

        public void SendSAMLaunch(Hashtable info)
        {
            TryRaiseEvent((byte) Constants.Events.EV_SAM_LAUNCH, info, true, null);
        }
        
        public void SendATGMLaunch(int atgmId)
        {
            TryRaiseEvent((byte) Constants.Events.EV_ATGM_LAUNCH, atgmId, true, null);
        }

        /// <summary>
        /// Only stores the target; ServiceLoop decides when it is sent.
        /// </summary>
        public void UpdateATGMControl(Vector3 atgmTarget)
        {
            atgmControl = atgmTarget;
        }

        public void SendATGMDead()
        {
            TryRaiseEvent((byte) Constants.Events.EV_ATGM_DEAD, null, true, null);
        }

        public void SendATGMHit(int actNr, int atgmId)
        {
            TryRaiseEvent((byte) Constants.Events.EV_ATGM_HIT, new int[]{actNr, atgmId}, true, null);
        }
        
        public void SendTargetArray(RadioSpotter.TargetArray targets)
        {
            TryRaiseEvent((byte)Constants.Events.EV_TARGETS_UPDATE, targets.ToHashtable(), true, null);
        }

        public void SendDoorGunnerMessage(Hashtable mes)
        {
            TryRaiseEvent((byte) Constants.Events.EV_DOOR_GUNNER_MESSAGE, mes, true, null);
        }

        public void SendHelicopterRefilled(int refillType)
        {
            TryRaiseEvent((byte) Constants.Events.EV_HELICOPTER_REFILLED, refillType, true, null);
        }
        
        /// <summary>
        /// Single gate for in-match events: in local mode nothing is sent, so callers need no mode
        /// check of their own.
        /// </summary>
        private void TryRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            if (_localMode) return;
            OpRaiseEvent(eventCode, customEventContent, sendReliable, raiseEventOptions);   
        }

        public void SendCustomEvent(EventCode eventCode)
        {
            SendCustomEvent(eventCode, new Dictionary<byte, object>());
        }

        public void SendCustomEvent(EventCode eventCode, byte channelId)
        {
            SendCustomEvent(eventCode, channelId, new Dictionary<byte, object>());
        }

        public void SendCustomEvent(EventCode eventCode, [NotNull] Dictionary<byte, object> data)
        {
            SendCustomEvent(eventCode, 0, data);
        }

        /// <summary>
        /// Checks the arguments and then sends the event code as a reliable custom operation on the
        /// given channel through Ref's peer. A code not defined in EventCode throws
        /// InvalidEnumArgumentException; the shorter overloads supply an empty dictionary and
        /// channel 0.
        /// </summary>
        public void SendCustomEvent(EventCode eventCode, byte channelId, [NotNull] Dictionary<byte, object> data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (!Enum.IsDefined(typeof(EventCode), eventCode))
            {
                throw new InvalidEnumArgumentException(nameof(eventCode), (byte)eventCode, typeof(EventCode));
            }

            Ref.loadBalancingPeer.OpCustom((byte) eventCode, data, true, channelId);
        }
        
        /// <summary>
        /// Offline callers get a state derived from localState; online this is the client's real
        /// State.
        /// </summary>
        public ClientState GetState()
        {
            if (_localMode)
            {
                switch (localState)
                {
                    case LocalState.Lobby:
                        return ClientState.JoinedLobby;
                    case LocalState.Game:
                        return ClientState.Joined;
                    default:
                        return ClientState.Disconnected;
                }   
            }

            return State;
        }

        /// <summary>
        /// Only disconnect states are acted on. On Disconnected, room data is cleared and the
        /// launcher is told; if a reconnect was requested, PhotonReconnect runs now that the client
        /// is idle.
        /// </summary>
        private void OnStateChanged(ClientState clientState)
        {
            Debug.Log(string.Format("PHOTON: state changed to {0} ms={1} gs={2}", clientState, MasterServerAddress, CurrentServerAddress));

            switch (clientState)
            {
                case ClientState.Disconnecting:
                case ClientState.DisconnectingFromGameserver:
                case ClientState.DisconnectingFromMasterserver:
                case ClientState.DisconnectingFromNameServer:
                    Debug.Log(string.Format("PHOTON: Disconnecting={0}, cause={1}", clientState, DisconnectedCause));
                    break;
                case ClientState.Disconnected:
                    Debug.Log(string.Format("PHOTON: Disconnected, cause={0}", DisconnectedCause));
                    RoomLeft();
                    _launcher.GotDisconnected();
                    if (reconnectPending)
                    {
                        // The flag is cleared before the call, so PhotonReconnect sees
                        // Disconnected and connects directly instead of scheduling another round.
                        reconnectPending = false;
                        PhotonReconnect();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// ServerFrame is the frame counter this client keeps, ReceivedServerFrame the last value
        /// from event 149 and EstimatedServerFrame the value at the last adjustment.
        /// AdjustServerFrames records that a received frame has overtaken ServerFrame.
        /// </summary>
        public static uint ServerFrame { get; private set; }
        public static uint ReceivedServerFrame { get; private set; }
        public static uint EstimatedServerFrame { get; private set; }
        public static bool AdjustServerFrames { get; private set; }

        /// <summary>
        /// Applies a pending adjustment once per ServiceLoop call. For example, with ServerFrame
        /// 100 and EstimatedServerFrame 100, an event bringing 110 sets the flag because 110 &gt;
        /// 100, and this step makes ServerFrame 110 and EstimatedServerFrame 110.
        /// </summary>
        private static void TryUpdateServerFrame()
        {
            if (AdjustServerFrames)
            {
                ServerFrame += Math.Max(0u, ReceivedServerFrame - EstimatedServerFrame);
                EstimatedServerFrame = ReceivedServerFrame;
                AdjustServerFrames = false;
            }
        }

        /// <summary>
        /// Each call dispatches all incoming commands, applies the frame adjustment and snapshots
        /// helicopters. Online and inside a room it also sends the data due on this tick, then
        /// advances the tickers, flushes outgoing commands and resets the byte counter. Nothing
        /// happens before a connect call has succeeded.
        /// </summary>
        public void ServiceLoop()
        {   //main operative function of photon
            if (!connectionDone)
                return;
            
            // DispatchIncomingCommands handles one command per call and returns true while more
            // remain, so this empty loop drains the queue, and every OnEvent and
            // OnOperationResponse runs here on the calling thread.
            do
            {
            } while (loadBalancingPeer.DispatchIncomingCommands());

            TryUpdateServerFrame();

            HelicopterStateRecorder.PerformSnapshotAll();

            if (!_localMode && State == ClientState.Joined)
            {
                // Over five calls, control goes out on ticks 0, 2 and 4 and position on ticks 1
                // and 3, so calls 0 to 4 send C, P, C, P, C. With no local data, the same event
                // code is raised with no content instead.
                if (ticker==0 || ticker==2 || ticker==4)
                {
                    if(latestInput != null)
                    {
                        SendControl();
                    }
                    else {
                        RequestControl();
                    }
                }
                if (ticker==1 || ticker==3)
                {
                    if(latestPosition != null)
                    {
                        SendPosition();
                    }
                    else {
                        RequestPosition();
                    }
                }
                // Missile guidance rides on control ticks 2 and 4 and is zeroed after sending, so
                // one target is never sent twice.
                if (atgmControl != Vector3.zero)
                {
                    if (ticker==2 || ticker==4)
                    {
                        TryRaiseEvent((byte) Constants.Events.EV_ATGM_CONTROL, atgmControl, true, null);
                        atgmControl = Vector3.zero;
                    }
                }

                // Once every 25 calls, the own round-trip time is published as player property
                // "p"; receivers add it to their own round-trip time when timing remote control
                // updates and missile launches.
                if (longticker == 24)
                {
                    var props = new Hashtable()
                    {
                        {"p", loadBalancingPeer.RoundTripTime} // ping
                    };
                    LocalPlayer.SetCustomProperties(props);
                }

                // Only the master rebuilds team lists, at most every 5 seconds; other clients
                // never move the timer, so they repeat this check on every call.
                if (Time.time > nextTimeUpdateTeamStatus)
                {
                    if (IsLowestActorId())
                    {
                        nextTimeUpdateTeamStatus = Time.time + 5;
                        UpdateTeamStatus();
                    }
                }
            }
            
            // The count covers only the encoded control and position added during this call.
            if (totalBytesSent > 1200)
            {
                Debug.Log("TOTAL BYTES TO SEND MORE THEN 1200 IN ONE DATAGRAM at ticker = "+ticker+" bytes = "+totalBytesSent);
            }
            // ticker wraps after 4 and longticker after 24, so they run 0 to 4 and 0 to 24.
            ticker++;
           if (ticker>4)
            {
               ticker = 0;
            }

            longticker++;
            if (longticker>24)
            {
                longticker = 0;
            }
            // Queued operations and events are sent here, so anything issued between calls goes
            // out with the next ServiceLoop.
            loadBalancingPeer.SendOutgoingCommands();
            
            // Logs when more than 3 seconds passed since the previous call.
            if (Time.time > lastTimeSend+3.0f)
            {
                Debug.Log("PhotonStarter.ServiceLoop lastTimeSend > 3 seconds!");
            }

            lastTimeSend = Time.time;
            
            ClearBytesSent();
        }
        
        public void ClearBytesSent()
        {
            totalBytesSent = 0;
        }

        /// <summary>
        /// A null encoding sends nothing; otherwise the byte count is added to totalBytesSent and
        /// the bytes go out unreliably.
        /// </summary>
        private void SendControl()
        {
            var bytesToSend = PhotonSerializer.EncodeControl(latestInput);
            if (bytesToSend == null)
                return;
            totalBytesSent += bytesToSend.Length;
            TryRaiseEvent((byte) Constants.Events.EV_CONTROL_UPDATE, bytesToSend, false /* not sequenced*/, null /* no additional options */);
        }

        /// <summary>
        /// ToFloat runs on the position before it is encoded, and positions are sent reliably,
        /// unlike control.
        /// </summary>
        private void SendPosition()
        {
            latestPosition.ToFloat();
            var bytesToSend = PhotonSerializer.EncodePosition(latestPosition);
            if (bytesToSend == null)
                return;
            totalBytesSent += bytesToSend.Length;
            TryRaiseEvent((byte) Constants.Events.EV_POSITION_UPDATE, bytesToSend, true, null /* no additional options */);
        }

        /// <summary>
        /// Raises the control event code with no content and unreliably, the path used while there
        /// is no local input.
        /// </summary>
        private void RequestControl()
        {
            TryRaiseEvent((byte) Constants.Events.EV_CONTROL_UPDATE, null, false /* not sequenced*/, null /* no additional options */);
        }
        
        /// <summary>
        /// Raises the position event code with no content, reliably, the path used while there is
        /// no local position.
        /// </summary>
        private void RequestPosition()
        {
            TryRaiseEvent((byte) Constants.Events.EV_POSITION_UPDATE, null, true, null /* no additional options */);
        }
        
        /// <summary>
        /// Rebuilds the two team name lists from each player's "t" property: 1 goes to team 1 and
        /// any other value to team 2, and CombatStatistics names are preferred over player names.
        /// Every player must have "t", or the cast throws.
        /// </summary>
        private void UpdateTeamStatus()
        {
            if (_localMode) return;
            if (CurrentRoom == null) return;
            if (CurrentRoom.Players == null) return;
            if (CurrentRoom.Players.Count == 0) return;
            
            var team1 = new List<string>();
            var team2 = new List<string>();
            
            foreach (var player in CurrentRoom.Players.Values)
            {
                var staticName = CombatStatistics.GetName(player.ID);
                var name = staticName == "" ? player.Name : staticName;
                if ((int)player.CustomProperties["t"] == 1)
                {
                    team1.Add(name);
                }
                else
                {
                    team2.Add(name);
                }
            }

            var existingTeam1 = new List<string>();
            if (CurrentRoom.CustomProperties.ContainsKey(LOBBY_PROPERTY_TEAM1) && CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM1] != null)
            {
                existingTeam1.AddRange((string[]) CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM1]);
            }
            var existingTeam2 = new List<string>();
            if (CurrentRoom.CustomProperties.ContainsKey(LOBBY_PROPERTY_TEAM2) && CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM2] != null)
            {
                existingTeam2.AddRange((string[]) CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM2]);  
            }
            
            // The lists are compared as sets, so order does not matter: [A, B] against a stored
            // [B, A] causes no write, while a name added or removed on either side does.
            if (team1.Exists(name => !existingTeam1.Contains(name)) || // something was added
                existingTeam1.Exists(name => !team1.Contains(name)) || // something was taken
                team2.Exists(name => !existingTeam2.Contains(name)) || // something was added
                existingTeam2.Exists(name => !team2.Contains(name))) // something was taken
            {
                var props = new Hashtable
                {
                    {LOBBY_PROPERTY_TEAM1, team1.ToArray()},
                    {LOBBY_PROPERTY_TEAM2, team2.ToArray()},
                };
                CurrentRoom.SetCustomProperties(props);
            }
            
            
        }

        /// <summary>
        /// Writes whole seconds to the room property "timer", so 12.9 becomes 12. Zero or negative
        /// values are rejected with an error log, and the call does nothing offline.
        /// </summary>
        public void UpdateFinishTimer(float seconds)
        {         
            if (_localMode) return;
            
            if (seconds <= 0)
            {
                Debug.LogError("PhotonStarter.UpdateFinishTimer is <= 0!");
                return;
            }

            var wholeSeconds = (int) seconds;
            
            var props = new Hashtable
            {
                {"timer", wholeSeconds}
            };
            CurrentRoom.SetCustomProperties(props);
        }
        
        /// <summary>
        /// Central dispatcher for incoming events. The sender's actor number is read before base
        /// handling and stays -1 when the event has none. Each case casts the payload to the shape
        /// its sender wrote, so changing a send method means changing its case here too.
        /// </summary>
        public override void OnEvent(EventData eventData)
        {
            var sentByRemote = -1;
            if (eventData.Parameters.TryGetValue(ParameterCode.ActorNr, out var senderActorNumber))
            {
                sentByRemote = (int)senderActorNumber;
            }
            base.OnEvent(eventData);

            byte code = eventData.Code;
            switch (code)
            {
                case (byte) Constants.Events.EV_MESSAGE:
                    var nickname = (string) eventData.Parameters[200];
                    var message = "";
                    if(eventData.Parameters.ContainsKey(199))
                        message = (string) eventData.Parameters[199];
                    _launcher.ChatMessageReceived(nickname, message);
                    break;
                
                case (byte) Constants.Events.EV_DEVELOPER_RESPONSE:
                    HandleDiscordApiResponse((Dictionary<byte, object>) eventData.Parameters);
                    break;
                
                // Event 172 carries a table from actor number to profile JSON in parameter 0.
                case 172:
                    HandlePlayerProfilesUpdate((Hashtable) eventData.Parameters[(byte) 0]);
                    break;
                
                //Pregame:
                case (byte) PregameOperationCode.PregameUpdate:
                    _launcher.OnPregameDetailsUpdate((string) eventData.Parameters[Constants.P_PREGAME_NAME], (Hashtable)eventData.Parameters[Constants.P_PREGAME_DETAILS]);
                    break;
                
                case (byte) PregameOperationCode.ProfileUpdate:
                    var profileRoomName = (string) eventData.Parameters[Constants.P_PREGAME_NAME];
                    var profileNickname = (string) eventData.Parameters[Constants.P_PREGAME_PLAYER_ID];
                    var profileData = (Hashtable)eventData.Parameters[Constants.P_PREGAME_PROFILE];
                    _launcher.OnPregameUpdateProfile(profileRoomName, profileNickname, profileData);
                    break;
                
                case (byte) PregameOperationCode.KickPlayer:
                    var roomNameKick = (string) eventData.Parameters[Constants.P_PREGAME_NAME];
                    var nickNameKick = (string) eventData.Parameters[Constants.P_PREGAME_PLAYER_ID];
                    _launcher.OnPregameKick(roomNameKick, nickNameKick);
                    break;
                
                case (byte) PregameOperationCode.LaunchGame:
                    var pregamePassRoomName = (string) eventData.Parameters[Constants.P_PREGAME_NAME];
                    if (GameSettings.DumpNetworkDebug)
                    {
                        Debug.Log("PREGAME_START pregameId=" + pregamePassRoomName);
                    }
                    _launcher.OnPregameStart(pregamePassRoomName);
                    break;
                
                //Lobby with versions:
                case (byte) LobbyOperationCode.GameList:
                case (byte) LobbyOperationCode.GameListUpdate:
                    // The event payload is not read here; the launcher gets PregameDict as the
                    // client holds it at this point.
                    _launcher.OnPregameListUpdate(PregameDict);
                    break;
                
                case (byte) LobbyOperationCode.RoomList:
                case (byte) LobbyOperationCode.RoomListUpdate:
                    // Same pattern for rooms: the launcher gets the client's RoomInfoList.
                    _launcher.OnRoomListUpdate(RoomInfoList);
                    break;
                
                case (byte) LobbyOperationCode.MatchmakingCreateParty:
                    // Matchmaking events are handed whole to the Matchmaking singleton, one
                    // handler per code.
                    Matchmaking.Instance.HandleMatchmakingCreateParty(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingJoinParty:
                    Matchmaking.Instance.HandleMatchmakingJoinParty(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingLeaveParty:
                    Matchmaking.Instance.HandleMatchmakingLeaveParty(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingReceivePartyInfo:
                    Matchmaking.Instance.HandleMatchmakingReceiveParty(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingPartyPlayerReceived:
                    Matchmaking.Instance.HandleMatchmakingPartyPlayerReceived(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingPartyPlayerLost:
                    Matchmaking.Instance.HandleMatchmakingPartyPlayerLost(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingPartyChatMessage:
                    Matchmaking.Instance.HandleMatchmakingPartyChatMessage(eventData);
                    break;
                
                case (byte) LobbyOperationCode.MatchmakingEnqueue:
                    Matchmaking.Instance.HandleMatchmakingEnqueue(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingDequeue:
                    Matchmaking.Instance.HandleMatchmakingDequeue(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingReadyCheckBegin:
                    Matchmaking.Instance.HandleMatchmakingReadyCheck(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingReadyCheckPeerAction:
                    Matchmaking.Instance.HandleMatchmakingReadyCheckPeerAction(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingReadyBegin:
                    Matchmaking.Instance.HandleMatchmakingReadyBegin(eventData);
                    break;
                case (byte) LobbyOperationCode.MatchmakingReadyEnd:
                    Matchmaking.Instance.HandleMatchmakingReadyEnd(eventData);
                    break;
                
                
                //Photon:
                case PhotonEventCode.Join:
                    // The joining player's "t" is required, and "a" falls back to "someone"; both
                    // come from the properties set before creating or joining.
                    var roomTeam = (int) CurrentRoom.Players[sentByRemote].CustomProperties["t"];
                    var playerName = CurrentRoom.Players[sentByRemote].CustomProperties.ContainsKey("a")? 
                        (string) CurrentRoom.Players[sentByRemote].CustomProperties["a"] : "someone";
                    // On our own join, coop or PvP settings published on the room are applied, the
                    // launcher gets the map and generation list, every player already present is
                    // registered with CombatStatistics, and the nickname is refreshed.
                    if (sentByRemote == LocalPlayer.ID)
                    {
                        Debug.Log("PhotonStarter: WE joined the room " + CurrentRoom.Name + " lobby props: " +
                                CurrentRoom.PropsListedInLobby + " size = " + CurrentRoom.MaxPlayers + " customprops(map) = " + CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP] +
                                     " s=" + CurrentRoom.CustomProperties["s"]);

                        //set coop mission settings
                        if (CurrentRoom.CustomProperties.ContainsKey(LOBBY_PROPERTY_COOP) && CurrentRoom.CustomProperties[LOBBY_PROPERTY_COOP] != null)
                        {
                            PlayerData.UseSandboxSettings(new PlayerData.SandboxMissionSettings((string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP], (string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MODE], (int[])CurrentRoom.CustomProperties[LOBBY_PROPERTY_COOP]));
                            Debug.Log("PhotonStarter: room is coop one, settings are set from network, " +
                                      string.Format("tasks={0}, ", PlayerData.SandboxSettings.TotalTasks) +
                                      string.Format("concurrent={0}, ", PlayerData.SandboxSettings.ConcurrentTasks) +
                                      string.Format("difficulty={0}", PlayerData.SandboxSettings.Difficulty));
                        }
                        
                        //set pvp settings
                        if (CurrentRoom.CustomProperties.ContainsKey(LOBBY_PROPERTY_PVP) && CurrentRoom.CustomProperties[LOBBY_PROPERTY_PVP] != null)
                        {
                            PlayerData.UsePvPSettings(new PlayerData.PvPMissionSettings((string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP], (string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MODE], (int[])CurrentRoom.CustomProperties[LOBBY_PROPERTY_PVP]));
                            Debug.Log("PhotonStarter: room is PvP one, settings are set from network, " +
                                      string.Format("side size={0}", PlayerData.PvPSettings.SideAmount));
                        }

                        _launcher.WeJoinedRoom(CurrentRoom.Name, (string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP], new List<int>((int[]) CurrentRoom.CustomProperties[LOBBY_PROPERTY_GENERATION]), roomTeam);
                        
                        foreach (var player in CurrentRoom.Players.Values)
                        {
                            CombatStatistics.PlayerJoined(player.ID, (string) player.CustomProperties["a"]);
                        }

                        CombatStatistics.PlayerSteamId(LocalPlayer.ID, PhotonLauncher.GetSteamIdString());
                        SetNickname(_launcher.GetNickname());
                    }
                    else
                    {
                        // For another player's join, the master also sends the newcomer a full
                        // battlefield snapshot.
                        _launcher.SomeoneJoinedRoom(CurrentRoom.Name, roomTeam);
                        CombatStatistics.PlayerJoined(sentByRemote, playerName);
                        if (IsLowestActorId())
                        {
                            SendCacheTo(sentByRemote);   
                        }
                    }
                    
                    // After any join the master refreshes the team lists.
                    if (IsLowestActorId())
                    {
                        UpdateTeamStatus();
                    }

                    if (IngameHUD.Ref != null)
                    {
                        IngameHUD.Ref.Frags.AddJoinedMessage(sentByRemote);
                    }
                    
                    break;
                
                
                // The leaver's remote helicopter is told and removed through RoomLeftBy, and
                // statistics forget the actor; the master then refreshes the team lists.
                case PhotonEventCode.Leave:
                    if (GameSettings.DebugModeBool)
                    {
                        Debug.Log("PhotonStarter: room left by "+ sentByRemote);
                    }

                    if (IngameHUD.Ref != null)
                    {
                        IngameHUD.Ref.Frags.AddPlayerLeft(sentByRemote);
                    }

                    RoomLeftBy(sentByRemote);
                    CombatStatistics.PlayerLeave(sentByRemote);
                    
                    if (IsLowestActorId())
                    {
                        UpdateTeamStatus();
                    }
                    
                    break;
                
                // With data present, a remote helicopter is built from it. Without a data
                // parameter, the cache was removed by SendLocalClearing or SendLocalDead and only
                // a debug line is written; the removal itself arrives with EV_DEAD.
                case (byte) Constants.Events.EV_HELICOPTER_INFO:
                    if (eventData != null && eventData.Parameters != null)
                    {
                        if (eventData.Parameters.ContainsKey(ParameterCode.Data))
                        {
                            var newHeliData = eventData.Parameters[ParameterCode.Data];
                            if (newHeliData != null)
                            {
                                if (GameSettings.DebugModeBool)
                                {
                                    Debug.Log("PhotonStarter: new helicopter " + sentByRemote +
                                              " in the room!");
                                }
                                CreateNewHelicopter(sentByRemote, new PhotonInitialData((Hashtable) newHeliData));
                            }
                            else
                            {
                                if (GameSettings.DebugModeBool)
                                {
                                    Debug.Log("PhotonStarter: new helicopter " + sentByRemote +
                                              " with no content in the room!");
                                }
                            }
                        }
                        else
                        {
                            if (GameSettings.DebugModeBool)
                            {
                                Debug.Log("PhotonStarter: Helicopter from " + sentByRemote + " cleared cache!");
                            }
                        }
                    }
                    break;
                
                // Event 1 is one encoded position from the sender and is ignored until that
                // sender's helicopter exists.
                case 1:
                {
                    if (!_remotePlayers.ContainsKey(sentByRemote)) break;
                    HeliPosition hp = PhotonSerializer.DecodePosition((byte[])eventData.Parameters[ParameterCode.Data]);
                    _remotePlayers[sentByRemote].PositionUpdate(hp);
                    break;
                }
                
                // Event 22 is a table from actor number to encoded position; unknown actors are
                // logged and skipped.
                case 22:
                    foreach (DictionaryEntry positionEntry in (Hashtable) eventData.Parameters[ParameterCode.Data])
                    {
                        var positionActorId = (int) positionEntry.Key;
                        if (!_remotePlayers.ContainsKey(positionActorId))
                        {
                            Debug.LogError("EV_RECEIVE_POSITIONS for "+positionActorId+" which is not found");
                            continue;
                        }
                        HeliPosition hp = PhotonSerializer.DecodePosition((byte[])positionEntry.Value);
                        _remotePlayers[positionActorId].PositionUpdate(hp);
                    }
                    break;
                
                // Event 2 decodes one control update. The extrapolation delay is the sender's
                // published ping plus our round-trip time, in seconds, so 80 ms plus 60 ms gives
                // 0.14; without a published ping, 50 ms is assumed.
                case 2:
                {
                    if (!_remotePlayers.ContainsKey(sentByRemote)) return;
                    HeliControl hc = PhotonSerializer.DecodeControl((byte[])eventData.Parameters[ParameterCode.Data]);
                    var rt = 50;
                    if (CurrentRoom.GetPlayer(sentByRemote).CustomProperties.TryGetValue("p", out var pingFromNetwork))
                    {
                        rt = (int) pingFromNetwork;
                    }
                    var delta = (rt + loadBalancingPeer.RoundTripTime) / 1000f;
                    _remotePlayers[sentByRemote].ControlsUpdate(hc, delta);
                    break;
                }
                
                // A bulk table of controls keyed by actor number, with the same delay rule for
                // each entry.
                case (byte) Constants.Events.EV_CONTROL_UPDATE_ALL:
                    foreach (DictionaryEntry entry in (Hashtable) eventData.Parameters[ParameterCode.Data])
                    {
                        var actId = (int) entry.Key;
                        if (!_remotePlayers.ContainsKey(actId))
                        {
                            Debug.LogError("EV_RECEIVE_CONTROLS for "+actId+" which is not found");
                            continue;
                        }
                        HeliControl hc = PhotonSerializer.DecodeControl((byte[])entry.Value);
                        var rt = 50;
                        if (CurrentRoom.GetPlayer(actId).CustomProperties.TryGetValue("p", out var pingFromNetwork))
                        {
                            rt = (int) pingFromNetwork;
                        }
                        var delta = (rt + loadBalancingPeer.RoundTripTime) / 1000f;
                        _remotePlayers[actId].ControlsUpdate(hc, delta);
                    }
                    break;
                
                // Event 149 carries a frame number as an int; TryUpdateServerFrame applies it in
                // the next ServiceLoop call.
                case 149:
                    ReceivedServerFrame = (uint)(int)eventData.Parameters[ParameterCode.Data];
                    AdjustServerFrames = ReceivedServerFrame > ServerFrame;
                    break;
                
                case (byte) Constants.Events.EV_HIT_CONFIRM:
                    // The sender's team decides which kind of confirmation the HUD shows.
                    var isLocalHit = IsFriendly(sentByRemote);
                    IngameHUD.Ref.HitConfirmed(isLocalHit);
                    break;
                
                // Another client asks this one to apply damage. The local helicopter is found by a
                // scene search, and the request is dropped with a warning when there is none.
                case (byte) Constants.Events.EV_REQUEST_HIT:
                {
                    var contents = (Hashtable) eventData.Parameters[ParameterCode.Data];

                    var caliber = (float) contents[Constants.RequestHit.ParamCaliber];
                    var origin = (Vector3) contents[Constants.RequestHit.ParamOrigin];
                    var damage = (float) contents[Constants.RequestHit.ParamDamage];
                    var intersection = (Vector3) contents[Constants.RequestHit.ParamIntersection];
                    var colliderId = (int) contents[Constants.RequestHit.ParamColliderId];
                    var shooterId = (int) contents[Constants.RequestHit.ParamShooterId];

                    var localHeli = UnityEngine.Object.FindObjectOfType<PhotonLocalHelicopter>();
                    if (localHeli == null)
                    {
                        Debug.LogWarning("No local heli found to handle hit request.");
                        break;
                    }

                    localHeli.hitDetector.DamageRequestedFromRemote(caliber, origin, damage, intersection, colliderId,
                        shooterId);
                    break;
                }

                case (byte) Constants.Events.EV_HELICOPTER_SMOKING:
                    if (!_remotePlayers.ContainsKey(sentByRemote)) break;
                    var smokingData = (int[]) eventData.Parameters[ParameterCode.Data];
                    _remotePlayers[sentByRemote].HitSmoke(smokingData[0], smokingData[1]);
                    break;
                
                // EV_DEAD from SendLocalClearing carries data and takes the clearing path, while
                // SendLocalDead carries none and takes the death path. Both helpers index
                // _remotePlayers directly, so the sender must have an entry.
                case (byte) Constants.Events.EV_DEAD:
                    if (eventData != null && eventData.Parameters != null)
                    {
                     
                        if (eventData.Parameters.ContainsKey(ParameterCode.Data))
                        {
                            ClearedInTheRoom(sentByRemote);
                        }
                        else
                        {
                            DeadInTheRoom(sentByRemote);
                        }
                    }
                    else
                    {
                        DeadInTheRoom(sentByRemote);
                    }
                    break;
                
                // The sender is the victim, so the sender's steam ID decides VictimIsDev, with "0"
                // when the property is unset.
                case (byte) Constants.Events.EV_DEATHLOG:
                {
                    var content = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    
                    var killer = "0";
                    if (CurrentRoom.Players[sentByRemote].CustomProperties.TryGetValue("s", out var steamId))
                    {
                        killer = (string) steamId;
                    }
                    
                    var fragger = _developerList.Contains(killer);

                    var data = new KillerData()
                    {
                        KillerID = (int)content["k"],
                        ShotFromGround = (bool)content["ground"],
                        DoorGunner = (bool)content["dg"],
                        VictimIsDev = fragger
                    };
                    var victim = (int) content["v"];
                
                    ProcessDeathLog(data, victim);   
                }
                    break;
                
                case (byte) Constants.Events.EV_DISABLED:
                    ReceiveBuildingDead((Vector3)eventData.Parameters[ParameterCode.Data]);
                    break;                                                     
                
                case (byte) Constants.Events.EV_SAM_LAUNCH:
                    Hashtable samdata = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    HelicopterLoader.Instance.LoadSAM(samdata);
                    break;
                
                case (byte) Constants.Events.EV_IRCM_DEPLOY:
                    _remotePlayers[sentByRemote].NetworkIRCMDeploy();
                    break;
                
                // Launch timing uses the same ping sum as control updates, with 50 ms assumed when
                // the sender has published no ping.
                case (byte) Constants.Events.EV_ATGM_LAUNCH:
                    int atgmid = (int) eventData.Parameters[ParameterCode.Data];
                    var atgmAdvComp = 50;
                    if (CurrentRoom.GetPlayer(sentByRemote).CustomProperties.ContainsKey("p"))
                    {
                        atgmAdvComp = (int) CurrentRoom.GetPlayer(sentByRemote).CustomProperties["p"];
                    }

                    var deltaAtgm = (atgmAdvComp + loadBalancingPeer.RoundTripTime) / 1000f;
                    _remotePlayers[sentByRemote].NetworkATGMDeploy(atgmid, deltaAtgm);
                    break;                            
                
                case (byte) Constants.Events.EV_ATGM_CONTROL:
                    _remotePlayers[sentByRemote].NetworkATGMControl((Vector3)eventData.Parameters[ParameterCode.Data]);
                    break;                            
                
                case (byte) Constants.Events.EV_ATGM_DEAD:
                    _remotePlayers[sentByRemote].NetworkATGMDead();
                    break;                            
                
                // The payload is the hit actor and then the projectile. If the local helicopter
                // was hit, it handles the projectile; for a known remote target, that actor's
                // missile is ended.
                case (byte) Constants.Events.EV_ATGM_HIT:
                    int[] atgmData = (int[]) eventData.Parameters[ParameterCode.Data];
                    int atgmHitId = atgmData[0];
                    int atgmProjectileId = atgmData[1];
                    if (LocalPlayer.ID == atgmHitId)
                    {
                        if (_localHelicopter != null)
                        {
                            _localHelicopter.NetworkATGMHit(atgmProjectileId);
                        }
                    }
                    else if (_remotePlayers.ContainsKey(atgmHitId))
                    {
                        _remotePlayers[atgmHitId].NetworkATGMDead();
                    }
                    break;
                
                case (byte) Constants.Events.EV_HELICOPTER_REFILLED:
                    if (!_remotePlayers.ContainsKey(sentByRemote)) break;
                    _remotePlayers[sentByRemote].NetworkHelicopterRefilled((int) eventData.Parameters[ParameterCode.Data]);
                    break;
                
                case (byte) Constants.Events.EV_ROOM_GO:
                    // Same effect as PhotonRoomIsAGo on the raising client: the difficulty is
                    // stored and pushed to the local helicopter.
                    difficulty = (int) eventData.Parameters[ParameterCode.Data];
                    if (_localHelicopter != null)
                    {
                        _localHelicopter.gameObject.SendMessage("SetGameDifficulty", difficulty);
                    }
                    break;
                
                case (byte) Constants.Events.EV_TURRET_TARGET:
                    Hashtable turretTargetData = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    ReceiveGunTurretTarget(turretTargetData);
                    break;

                //score info update
                case (byte) Constants.Events.EV_TEAM_POINTS_UPDATE:
                    var teamData = (Hashtable)eventData.Parameters[ParameterCode.Data];
                    Battlefield.ReceiveTeamPointsUpdate(teamData);
                    break;
                
                case Constants.Events.EV_MESSAGE_COMBAT:
                    var combatMessage = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    // Key 2 (read into isGlobalCombat) marks a team message. Untagged messages are
                    // always shown, and tagged ones only when key 3 equals our team; a team
                    // message from team 1 arriving at a team 2 client is hidden. The developer
                    // flag needs both key 7 and a sender steam ID on the developer list.
                    var isGlobalCombat = combatMessage.ContainsKey(2);
                    var mySideCombat = (int) combatMessage[3];
                    var isShowForFriendlies = (int) PlayerData.CurrentTeam == mySideCombat;
                    var isTeamMessageForUs = isGlobalCombat && isShowForFriendlies;
                    var showAnyway = !isGlobalCombat || isTeamMessageForUs;
                    if (showAnyway)
                    {
                        var audioMessage = (string) combatMessage[0];
                        var textualMessage = (string) combatMessage[1];
                        var isDevMessage = combatMessage.ContainsKey(7) && _developerList.Contains((string)CurrentRoom.Players[sentByRemote].CustomProperties["s"]);
                        _launcher.CombatMessageReceived(audioMessage, textualMessage, isShowForFriendlies, isTeamMessageForUs, isDevMessage);
                    }
                    break;
                
                //emit end results of battle
                case Constants.Events.EV_BATTLE_END:
                    MatchResults matchResults = MatchResults.FromHashtable((Hashtable) eventData.Parameters[ParameterCode.Data]);
                    _launcher.EndBattle(matchResults);
                    break;
                
                //new round
                case Constants.Events.EV_CLEAR_MAP:
                    // "3_2" gives rounds 3 and 2. A part that is not a number becomes 0 through
                    // TryParse, and a string with no underscore throws at index 1.
                    string roundsText = (string)eventData.Parameters[ParameterCode.Data];
                    string rounds1 = roundsText.Split(new char[] { '_' })[0];
                    string rounds2 = roundsText.Split(new char[] { '_' })[1];
                    var r1 = 0;
                    var r2 = 0;
                    int.TryParse(rounds1, out r1);
                    int.TryParse(rounds2, out r2);
                    if (GameSettings.DebugModeBool) Debug.Log("Got clear map from network, rounds = " + r1 + " : " + r2);
                    _launcher.ClearMap(r1, r2);
                    break;

                //sending full battlefield info
                case Constants.Events.EV_CACHE_UPDATE:
                    // Only a snapshot from the master client is applied; any other sender is
                    // logged as an error.
                    if (sentByRemote == CurrentRoom.MasterClientId)
                    {
                        Debug.Log("PhotonStarter got Constants.EV_CACHE_UPDATE at " + Time.time);
                        UpdateCache((Hashtable)eventData.Parameters[ParameterCode.Data]);
                    }
                    else
                    {
                        Debug.LogError("PhotonStarter got Constants.EV_CACHE_UPDATE from " + sentByRemote + " at " + Time.time);
                    }
                    break;
                
                //battlefield change
                case Constants.Events.EV_BATTLEFIELD_UPDATE:
                    Battlefield.ReceiveBattlefieldUpdate((Hashtable) eventData.Parameters[ParameterCode.Data]);
                    break;
                case Constants.Events.EV_VEHICLE_MESSAGE:
                    Battlefield.ReceiveVehicularMessage((Hashtable) eventData.Parameters[ParameterCode.Data]);
                    break;
                
                // Reached on the master, since clients send this request only to it. It picks a
                // helipad, broadcasts the choice so the others reserve it, and sends the same
                // position only to the requester as its start signal.
                case Constants.Events.EV_YOU_CAN_USE_THIS_HELIPAD:
                    var opHelipadRequest = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    var selectedHelipad = BaseHelipad.HelipadToTake((Vector3)opHelipadRequest["p"], (EnhancedNationTeam)(int)opHelipadRequest["t"]);
                    var responseHelipad = new Hashtable();
                    responseHelipad.Add("p", selectedHelipad);
                    TryRaiseEvent((byte) Constants.Events.HELIPAD_APPROVED, responseHelipad, true, null);
                    
                    var opGo = new RaiseEventOptions
                    {
                        TargetActors = new[] {sentByRemote}
                    };
                    TryRaiseEvent((byte) Constants.Events.YOU_CAN_START, responseHelipad, true, opGo);
                    break;
                
                case Constants.Events.YOU_CAN_START:
                    var opReceive = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    HelicopterLoader.Instance.ApprovedHelipadPosition((Vector3) opReceive["p"]);
                    break;
                
                case Constants.Events.HELIPAD_APPROVED:
                    var helipadApproval = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    BaseHelipad.ReserveHelipad((Vector3) helipadApproval["p"]);
                    break;
                
                //TeamKill strike
                case Constants.Events.EV_TEAMKILL_STRIKE:
                    // The master counts the strike, and the others only show the warning when it
                    // concerns them.
                    var strikedPlayerId = (int)eventData.Parameters[ParameterCode.Data];
                    if (IsLowestActorId())
                    {
                        ProcessTeamkillStrike(strikedPlayerId);   
                    }
                    else
                    {
                        ShowTeamkillStrike(strikedPlayerId);
                    }
                    break;
                //TeamKill punishment
                case Constants.Events.EV_TEAMKILL_KICK:
                    // Every client applies the kick: the kicked player leaves, and everyone else
                    // sees a HUD notice.
                    var kickPlayerId = (int)eventData.Parameters[ParameterCode.Data];
                    ProcessTeamkillKick(kickPlayerId);
                    break;
                    
                case (byte) Constants.Events.MAP_PING_POSTED:
                    var pingData = PingData.Deserialize(eventData.Parameters[ParameterCode.Data]);
                    PingsManager.Instance.ReceivePing(pingData);
                    break;
                
                //weapon switch by user
                case Constants.Events.WEAPON_SWITCH:
                    var switchToWeaponId = (int)eventData.Parameters[ParameterCode.Data];
                    _remotePlayers[sentByRemote].NetworkWeaponSwitch(switchToWeaponId);
                    break;
                
                case Constants.Events.TURRET_SPAWN:
                    var spawnTurretData = DynamicTurretData.Deserialize(eventData.Parameters[ParameterCode.Data]);
                    MatchLogic.Instance.DynamicTurretsManager.SpawnTurretNetwork(spawnTurretData);
                    break;
                
                case Constants.Events.TURRET_DESPAWN:
                    var despawnTurretData = (Hashtable)eventData.Parameters[ParameterCode.Data];
                    MatchLogic.Instance.DynamicTurretsManager.DespawnTurretNetwork((Vector3)despawnTurretData["id"], (int[])despawnTurretData["war"]);
                    break;
                
                case Constants.Events.MORTAR_STRIKE:
                    var mortarData = MortarStrikeData.Deserialize(eventData.Parameters[ParameterCode.Data]);
                    MatchLogic.Instance.MortarsController.ShootMortarsNetwork(mortarData);
                    break;
                
                //status of radio spottings
                case (byte) Constants.Events.EV_TARGETS_UPDATE:
                    if (_localHelicopter != null && eventData.Parameters[ParameterCode.Data] != null)
                    {
                        _localHelicopter.ReceiveSpottedTargets(new RadioSpotter.TargetArray((Hashtable) eventData.Parameters[ParameterCode.Data]), sentByRemote);
                    }
                    break;
                
                case (byte) Constants.Events.EV_DOOR_GUNNER_MESSAGE:
                    var gunnerData = (Hashtable) eventData.Parameters[ParameterCode.Data];
                    if (_remotePlayers.ContainsKey(sentByRemote))
                    {
                        _remotePlayers[sentByRemote].ReceiveDoorGunnerMessage(gunnerData);   
                    }
                    break;
                
                case Constants.Events.EV_ENTITY_MESSAGE:
                    NetworkEntityBehaviour.RouteNetworkMessage((Hashtable)eventData.Parameters[ParameterCode.Data]);
                    break;
                
                //awards and rewards receiving
                case Constants.Events.EV_AWARDS:
                    var awardIds = (int[]) eventData.Parameters[ParameterCode.Data];
                    CombatLog.ReceiveAward(awardIds);
                    break;
                
                
                case Constants.Events.EV_REWARDS:
                    var rewardIds = (int[]) eventData.Parameters[ParameterCode.Data];
                    CombatLog.ReceiveReward(rewardIds);
                    break;
                
                //Received steam items from server
                case Constants.Events.EV_STEAM_ITEM_RECEIVED:
                    var steamItemUpdates = (Hashtable)eventData.Parameters[(byte) 0];
                    CombatLog.SteamItemsReceived(steamItemUpdates);
                    break;
                
                // Event 3, app stats and property changes need no handling here; any other unknown
                // code is logged as unsupported.
                case 3:
                case PhotonEventCode.AppStats:
                case PhotonEventCode.PropertiesChanged:
                    break;
                
                default:
                    Debug.LogWarning("Unsupported event id: "+eventData.Code);
                    break;
            }    
        }

        /// <summary>
        /// Base processing runs first so client state is current. Each case turns a response into a
        /// launcher or GUI callback, and operation codes without a case are ignored.
        /// </summary>
        public override void OnOperationResponse(OperationResponse operationResponse)
        {
            base.OnOperationResponse(operationResponse);
            var returnCode = (ErrorCode) operationResponse.ReturnCode;
            switch ((OperationCode)operationResponse.OperationCode)
            {
                case OperationCode.LobbyChatMessage:
                    if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                    {
                        Debug.Log(string.Format("OperationResponse for OP_LOBBY_CHAT_MESSAGE, returnCode={0}", returnCode));
                    }
                    break;
                case OperationCode.Authenticate:
                    if (GameSettings.DumpNetworkDebug)
                    {
                        Debug.Log(string.Format("OnOperationResponse: OperationCode.Authenticate, returnCode={0}", returnCode));
                    }
                    
                    // Ok signals success, custom-auth failure and an expired ticket both map to
                    // AuthenthicateFailed, and invalid authentication maps to the version failure.
                    // Any other code produces no callback.
                    switch (returnCode)
                    {
                        case ErrorCode.Ok:
                            if (GameSettings.DumpNetworkDebug)
                            {
                                Debug.Log("OnOperationResponse: OperationCode.Authenticate is a success!");
                            }
                            _launcher.AuthenthicateSuccess();
                            break;
                        
                        case ErrorCode.CustomAuthenticationFailed:
                            if (GameSettings.DumpNetworkDebug)
                            {
                                Debug.Log("OnOperationResponse: OperationCode.Authenticate FAILED!");
                            }
                            _launcher.AuthenthicateFailed();
                            break;
                        case ErrorCode.AuthenticationTicketExpired:
                            if (GameSettings.DumpNetworkDebug)
                            {
                                Debug.Log("OnOperationResponse: OperationCode.Authenticate Ticket FAILED!");
                            }
                            _launcher.AuthenthicateFailed();
                            break;
                        
                        case ErrorCode.InvalidAuthentication:
                            if (GameSettings.DumpNetworkDebug)
                            {
                                Debug.Log("OnOperationResponse: OperationCode.Authenticate Version Check FAILED!");
                            }
                            _launcher.AuthenthicateVersionFailed();
                            break;
                    }
                    
                    if (GameSettings.DumpNetworkDebug)
                    {
                        Debug.Log(string.Format("OperationCode.Authenticate MTU: {0}", loadBalancingPeer.MaximumTransferUnit));
                        Debug.Log(string.Format("OperationCode.Authenticate DisconnectTimeout: {0}", loadBalancingPeer.DisconnectTimeout));
                        Debug.Log(string.Format("OperationCode.Authenticate QuickResendAttempts: {0}", loadBalancingPeer.QuickResendAttempts));
                        Debug.Log(string.Format("OperationCode.Authenticate SentCountAllowance: {0}", loadBalancingPeer.SentCountAllowance));
                        Debug.Log(string.Format("OperationCode.Authenticate PacketLossByCrc: {0}", loadBalancingPeer.PacketLossByCrc));   
                    }   
                    break;
                    
                case OperationCode.JoinLobby:
                    if (GameSettings.DumpNetworkDebug)
                    {
                        Debug.Log("(JoinLobby)");   
                    }
                    break;
                    
                // This response completes an online PhotonLeaveRoom: room data is cleared and the
                // launcher is told.
                case OperationCode.Leave:
                    RoomLeft();
                    if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                    {
                        Debug.Log("WE left the room (Leave)");   
                    }
                    _launcher.WeLeftRoom(false);
                    break;
                
                case OperationCode.CreatePregame:
                    // Success needs both Ok and a pregame ID in parameter 1; otherwise the
                    // launcher is told the pregame was left.
                    if (returnCode == ErrorCode.Ok && operationResponse.Parameters.ContainsKey((byte) 1))
                    {
                        var createPregameId = (string) operationResponse.Parameters[(byte) 1];
                        if (GameSettings.DumpNetworkDebug)
                        {
                            Debug.LogFormat("PhotonStarter.OperationResponse for OperationCode.CreatePregame: returnCode={0}, debugMessage={1}, pregameId={2}", operationResponse.ReturnCode, operationResponse.DebugMessage, createPregameId);
                        }
                        _launcher.OnPregameCreated(createPregameId);
                    }
                    else
                    {
                        if (GameSettings.DumpNetworkDebug)
                        {
                            Debug.LogFormat("PhotonStarter.OperationResponse for OperationCode.CreatePregame: returnCode={0}, debugMessage={1}", operationResponse.ReturnCode, operationResponse.DebugMessage);
                        }
                        _launcher.OnPregameLeft();
                    }
                    break;
                
                case OperationCode.JoinPregame:
                    if (returnCode == ErrorCode.Ok)
                    {
                        var joinPregameId = (string) operationResponse.Parameters[(byte) 1];
                        if (GameSettings.DumpNetworkDebug)
                        {
                            Debug.LogFormat("PhotonStarter.OperationResponse for OperationCode.JoinPregame: returnCode={0}, debugMessage={1}, pregameId={2}", operationResponse.ReturnCode, operationResponse.DebugMessage, joinPregameId);
                        }
                        _launcher.OnPregameJoined(joinPregameId);
                    }
                    else
                    {
                        if (GameSettings.DumpNetworkDebug)
                        {
                            Debug.LogFormat("PhotonStarter.OperationResponse for OperationCode.JoinPregame: returnCode={0}, debugMessage={1}", operationResponse.ReturnCode, operationResponse.DebugMessage);
                        }
                        _launcher.OnPregameLeft();
                    }
                    break;
                
                case OperationCode.LeavePregame:
                    if (GameSettings.DumpNetworkDebug)
                    {
                        Debug.LogFormat("PhotonStarter.OperationResponse for LeavePregame: returnCode={0}, debugMessage={1}", returnCode, operationResponse.DebugMessage);
                    }
                    _launcher.OnPregameLeft();
                    break;
                
                case OperationCode.PregameAction:
                    if (returnCode == ErrorCode.Ok)
                    {
                        if (GameSettings.DumpNetworkDebug)
                        {
                            Debug.LogFormat("PhotonStarter.OperationResponse for PregameAction: returnCode={0}, debugMessage={1}", returnCode, operationResponse.DebugMessage);
                        }
                        _launcher.OnPregameActionSucceed();
                    }
                    else
                    {
                        Debug.LogFormat("PhotonStarter.OperationResponse: couldn't perform OperationCode.PregameAction, returnCode={0}, debugMessage={1}", returnCode, operationResponse.DebugMessage);
                    }
                    break;
                
                case OperationCode.CreateGame:
                    if (returnCode == ErrorCode.Ok ||
                        GameSettings.DumpNetworkDebug)
                    {
                        if(GameSettings.DebugModeBool) Debug.Log("Created room!");
                    }
                    else
                    {
                        Debug.Log("Couldn't create game, error code=" + returnCode + ", "+
                                  "debugMessage="+operationResponse.DebugMessage);
                        // The launcher is told the room could not be created.
                        _launcher.RoomFailed();
                    }
                    break;
                
                    
                // Completes PhotonReserveSlot, which stored the room name that ReserveSlotDone and
                // ReserveSlotFailed report.
                case OperationCode.LobbyReserveSlot:
                    if (returnCode == ErrorCode.Ok)
                    {
                        if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                        {
                            Debug.Log("Joined room successfully! (LobbyReserveSlot)");   
                        }

                        ReserveSlotDone(false);
                    }
                    else
                    {
                        Debug.Log("Couldn't reserve slot, error code="+returnCode+", "+
                                  "debugMessage="+operationResponse.DebugMessage);
                        ReserveSlotFailed();
                    }
                    break;
                
                case OperationCode.JoinGame:
                    if (returnCode == ErrorCode.Ok)
                    {
                        if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                        {
                            Debug.Log("Joined room successfully! (JoinGame)");   
                        }
                    }
                    else
                    {
                        Debug.LogError("Couldn't join game, error code=" + returnCode+","+
                                  "debugMessage="+operationResponse.DebugMessage);
                        // A failed join is reported to the launcher the same way as a failed
                        // create.
                        _launcher.RoomFailed();
                    }
                    break;
                
                
                
                
                case OperationCode.CallDiscordAPI:
                        Debug.Log("Server discord api response: " + returnCode +", "+
                                  "debugMessage="+operationResponse.DebugMessage);
                    
                    break;
                
                
                
                // Parameter 1, when present and true, signals a new rank to the combat log and, if
                // it exists, to the battle result screen.
                case OperationCode.LobbyGetUserProfile:
                    if (returnCode == ErrorCode.Ok)
                    {
                        RecieveUserProfile((string)operationResponse.Parameters[(byte) 0]);
                        if (operationResponse.Parameters.ContainsKey((byte) 1) && (bool) operationResponse.Parameters[(byte) 1])
                        {
                            CombatLog.NewRankAcquired();
                            if (BattleResultGUI.Instance != null)
                            {
                                BattleResultGUI.Instance.NewRankAcquired();
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Can't get steam profile, error code: " +returnCode+","+
                                      "debugMessage="+operationResponse.DebugMessage);
                    }
                    break;
                
                
                case OperationCode.LobbyEquipHelmets:
                    RecieveEquipHelmetsResult(operationResponse);
                    break;

                case OperationCode.LobbyBuyProgressItem:
                    RecieveBuyProgressItemResults(operationResponse);
                    break;

                case OperationCode.LobbyGetProgressItemsTree:
                    RecieveProgressTreeResults(operationResponse);
                    break;
                
                case OperationCode.LobbyFavouriteAwards:
                    Debug.Log("PhotonStarter.OnOperationResponse LobbyFavouriteAwards result = "+returnCode + " success = "+ (returnCode == ErrorCode.Ok));
                    // Parameter 0 is read as a profile whatever the return code, so the reply must
                    // carry it.
                    RecieveUserProfile((string)operationResponse.Parameters[(byte) 0]);
                    break;
            }    
        }

        public override void OnStatusChanged(StatusCode statusCode)
        {
            base.OnStatusChanged(statusCode);
        }
        
        #region Loading
        
        /// <summary>
        /// Records statistics for the actor, loads the model through HelicopterLoader, binds the
        /// actor number and name, and stores the result. It throws when the actor already has an
        /// entry.
        /// </summary>
        private void CreateNewHelicopter(int actorIdentity, PhotonInitialData actorInitialData)
        {
            var model = actorInitialData.ModelName;
            
            CombatStatistics.PlayerNameUpdate(actorIdentity, actorInitialData.PlayerName);
            // ReSharper disable once PossibleInvalidCastException
            CombatStatistics.PlayerSortie(actorIdentity, GameData.GetHelicopterName(model, actorInitialData.Armament), (int) actorInitialData.Team, model);

            var remoteHelicopter = HelicopterLoader.GetInstance().LoadRemoteHelicopter(model, actorInitialData, this);
            remoteHelicopter.ActorNr(actorIdentity, actorInitialData.PlayerName);
            _remotePlayers.Add(actorIdentity, remoteHelicopter);
        }
        #endregion

        #region Leaving
        /// <summary>
        /// The actor must be present, because the indexer throws otherwise; the entry is removed
        /// after the helicopter's own Die handling.
        /// </summary>
        private void DeadInTheRoom(int actorNr)
        {
            _remotePlayers[actorNr].Die();
            _remotePlayers.Remove(actorNr);
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug) Debug.Log("PhotonStarter remote helicopter "+ actorNr+ " is dead");
        }

        /// <summary>
        /// Like DeadInTheRoom, but DieByClearing is called instead of Die.
        /// </summary>
        private void ClearedInTheRoom(int actorNr)
        {
            _remotePlayers[actorNr].DieByClearing();
            _remotePlayers.Remove(actorNr);
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug) Debug.Log("PhotonStarter remote helicopter "+ actorNr+ " is cleared");
        }

        /// <summary>
        /// Every client records the frag. The killer's client also adds a combat-log entry with its
        /// own health percent, or -1 when it has no helicopter.
        /// </summary>
        private void ProcessDeathLog(KillerData data, int victim)
        {
            CombatStatistics.PlayerFrag(victim, data);
            if (data.KillerID == LocalPlayerId())
            {
                var type = CombatStatistics.GetLastTeam(victim);
                var unit = CombatStatistics.GetModel(victim);
                CombatLog.AddEvent(new CombatLog.FragHelicopter(type, unit, _localHelicopter != null ? _localHelicopter.GetHealthPercent() : -1, data.DoorGunner, data.ShotFromGround));
            }
            
            BattlefieldNotificationCenter.OnPlayerWasKilled(victim, data);
            
        }
        
        /// <summary>
        /// Resets all per-room state: remote helicopters, buffered input and position, loaded map
        /// objects and the taken flags. Disconnects, the Leave response and local leaving all call
        /// it.
        /// </summary>
        private void RoomLeft()
        {
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug) Debug.Log("room left");
            
            _remotePlayers.Clear();
            latestInput = null;
            latestPosition = null;
            
            if (HelicopterLoader.Instance != null)
                HelicopterLoader.Instance.ClearLoaded();
            
            mi8taken = false;
            mi24taken = false;
            ka52taken = false;
        }
        
        /// <summary>
        /// Unknown actors are skipped, but the launcher is always told that someone left the
        /// current room; CurrentRoom must be non-null here.
        /// </summary>
        private void RoomLeftBy(int actorNr)
        {
            if (_remotePlayers.ContainsKey(actorNr))
            {
                _remotePlayers[actorNr].LeftRoom();
                _remotePlayers.Remove(actorNr);
            }

            PhotonLauncher.Instance.SomeoneLeftRoom(CurrentRoom.Name);
        }
        
        #endregion
        
        #region Kicks
        
        /// <summary>
        /// Master-side. Strikes are counted per steam ID in room property "k", so a player who
        /// rejoins under a new actor number keeps the count, and a missing steam ID aborts. After
        /// the write the strike is shown, and a count of 4 or more broadcasts EV_TEAMKILL_KICK and
        /// applies it locally; counts 1, 2 and 3 only warn.
        /// </summary>
        private void ProcessTeamkillStrike(int teamkillerId)
        {
            if (_localMode) return;
            
            var steamId = "";
            if (CurrentRoom.Players.ContainsKey(teamkillerId) &&
                CurrentRoom.Players[teamkillerId].CustomProperties.ContainsKey("s"))
            {
                steamId = (string) CurrentRoom.Players[teamkillerId].CustomProperties["s"];
            }

            if (steamId == "")
            {
                Debug.Log("PhotonStarter cant find steamId for teamkillerId = " + teamkillerId);
                return;
            }

            Hashtable killstrikes;
            if (CurrentRoom.CustomProperties.ContainsKey(LOBBY_PROPERTY_KILLSTRIKE))
            {
                killstrikes = (Hashtable) CurrentRoom.CustomProperties[LOBBY_PROPERTY_KILLSTRIKE];
            }
            else
            {
                //first teamkill
                killstrikes = new Hashtable();
            }
            
            if (killstrikes.ContainsKey(steamId))
            {
                killstrikes[steamId] = ((int) killstrikes[steamId]) + 1;
            }
            else
            {
                killstrikes.Add(steamId, 1);    
            }
            
            var props = new Hashtable
            {
                {LOBBY_PROPERTY_KILLSTRIKE, killstrikes}
            };
            CurrentRoom.SetCustomProperties(props);
            
            ShowTeamkillStrike(teamkillerId);
            
            if ((int)killstrikes[steamId] >= 4)
            {
                TryRaiseEvent((byte) Constants.Events.EV_TEAMKILL_KICK, teamkillerId, true, null);
                ProcessTeamkillKick(teamkillerId);
            }
        }
        
        /// <summary>
        /// PingData.Serialize prepares the payload, and PingData.Deserialize reverses it in the
        /// MAP_PING_POSTED case.
        /// </summary>
        public void SendMapPing(PingData pingData)
        {
            TryRaiseEvent((byte) Constants.Events.MAP_PING_POSTED, PingData.Serialize(pingData), true, null);   
        }
        
        public void SendWeaponSwitch(int newWeaponID)
        {
            TryRaiseEvent((byte) Constants.Events.WEAPON_SWITCH, newWeaponID, true, null);
        }
        
        /// <summary>
        /// Serialized with DynamicTurretData.Serialize; the TURRET_SPAWN case deserializes and
        /// spawns through DynamicTurretsManager.
        /// </summary>
        public void SendTurretSpawn(DynamicTurretData turretData)
        {
            TryRaiseEvent((byte) Constants.Events.TURRET_SPAWN, DynamicTurretData.Serialize(turretData), true, null);
        }
        
        /// <summary>
        /// The turret position under "id" and the warrior IDs under "war"; the TURRET_DESPAWN case
        /// reads both keys.
        /// </summary>
        public void SendTurretDespawn(Vector3 turretID, int[] warriorIDs)
        {
            var table = new Hashtable()
            {
                {"id", turretID},
                {"war", warriorIDs},
            };
            TryRaiseEvent((byte) Constants.Events.TURRET_DESPAWN, table, true, null);
        }
        
        public void SendMortarStrike(MortarStrikeData strikeData)
        {
            TryRaiseEvent((byte) Constants.Events.MORTAR_STRIKE, MortarStrikeData.Serialize(strikeData), true, null);
        }

        /// <summary>
        /// The local player leaves the room, and for anyone else the HUD announces the kick.
        /// </summary>
        private void ProcessTeamkillKick(int teamkillerId)
        {
            if (teamkillerId == LocalPlayerId())
            {
                Debug.Log("PhotonStarter: leaving room due to maximum teamkill strikes reached");
                PhotonLeaveRoom();
            }
            else
            {
                IngameHUD.Ref.Frags.AddTeamkillKick(teamkillerId);
            }
        }

        /// <summary>
        /// Only the struck player sees the warning.
        /// </summary>
        private void ShowTeamkillStrike(int teamkillerId)
        {
            if (teamkillerId == LocalPlayerId())
            {
                IngameHUD.Ref.Frags.AddTeamkillWarning(teamkillerId);
            }
        }
        #endregion

        #region Getters

        /// <summary>
        /// Team 1 reads t1 and any other value reads t2. It returns the number of names, or 0 when
        /// the property is missing or null or the client is offline.
        /// </summary>
        public int GetTeamSize(int team)
        {
            if (_localMode)
            {
                return 0;
            }
            
            var roomProperty = team == 1 ? LOBBY_PROPERTY_TEAM1 : LOBBY_PROPERTY_TEAM2;
            if (CurrentRoom.CustomProperties.ContainsKey(roomProperty))
            {
                var resultArray = (string[]) CurrentRoom.CustomProperties[roomProperty];
                if(resultArray != null)
                    return resultArray.Length;
            }
            return 0;
        }


        /// <summary>
        /// Returns the actor number that owns the transform, or 0 for null or no match. Offline
        /// only the local helicopter is checked, reported as actor 1.
        /// </summary>
        public int ResolveHelicopterIdentity(Transform tra)
        {
            if (tra == null) return 0;

            if (_localMode)
            {
                if (_localHelicopter != null &&
                    _localHelicopter.GetHeliTransform() == tra)
                {
                    return LocalPlayerId();
                }

                return 0;
            }

            if (_localHelicopter != null &&
                _localHelicopter.GetHeliTransform() == tra)
            {
                return LocalPlayer.ID;
            }

            foreach (var rh in _remotePlayers)
            {
                if (rh.Value.GetHeliTransform() == tra)
                {
                    return rh.Key;
                }
            }

            return 0;
        }

        /// <summary>
        /// Same lookup as the transform overload, matched by game object ID instead.
        /// </summary>
        public int ResolveHelicopterIdentity(in int gameObjectId)
        {
            if (_localMode)
            {
                if (_localHelicopter != null &&
                    _localHelicopter.GetGameObjectId() == gameObjectId)
                {
                    return LocalPlayerId();
                }

                return 0;
            }

            if (_localHelicopter != null &&
                _localHelicopter.GetGameObjectId() == gameObjectId)
            {
                return LocalPlayer.ID;
            }

            foreach (var rh in _remotePlayers)
            {
                if (rh.Value.GetGameObjectId() == gameObjectId)
                {
                    return rh.Key;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so OnEvent can add or remove entries
        /// while a caller holds it.
        /// </summary>
        [NotNull]
        public Dictionary<int, PhotonRemoteHelicopter> GetRemoteHelicopters()
        {
            return _remotePlayers;
        }
        
        [CanBeNull]
        public PhotonRemoteHelicopter GetRemoteHelicopter(int actorIdentity)
        {
            if (_localMode)
            {
                return null;
            }

            return _remotePlayers.TryGetValue(actorIdentity, out var result) ? result : null;
        }


        /// <summary>
        /// Offline, the local player is actor 1, matching IsActorInRoom and
        /// ResolveHelicopterTransform.
        /// </summary>
        public int LocalPlayerId()
        {
            return _localMode ? 1 : LocalPlayer.ID;
        }

        public bool IsActorInRoom(int actorIdentity)
        {
            if (_localMode && actorIdentity == 1)
            {
                return true;
            }

            if (actorIdentity == LocalPlayerId())
            {
                return true;
            }

            // Online, any actor listed in the current room counts; CurrentRoom must be non-null.
            return CurrentRoom.Players.ContainsKey(actorIdentity);
        }
        
        /// <summary>
        /// Returns null when no helicopter matches; remote actors are found by walking the
        /// dictionary.
        /// </summary>
        [CanBeNull]
        public Transform ResolveHelicopterTransform(in int actorIdentity)
        {
            if (_localMode)
            {
                if (_localHelicopter != null &&
                    actorIdentity == 1)
                {
                    return _localHelicopter.GetHeliTransform();
                }

                return null;
            }

            if (LocalPlayer != null &&
                LocalPlayer.ID == actorIdentity &&
                _localHelicopter != null)
            {
                return _localHelicopter.GetHeliTransform();
            }

            foreach (var rh in _remotePlayers)
            {
                if (rh.Key == actorIdentity)
                {
                    return rh.Value.GetHeliTransform();
                }
            }

            return null;
        }

        /// <summary>
        /// Compares the local actor with the room's master client ID. It is always true offline and
        /// false outside a room; ShouldSend delegates here.
        /// </summary>
        public bool IsLowestActorId()
        {
            if (_localMode)
            {
                return true;
            }
            
            if (CurrentRoom == null)
            {
                return false;
            }

            return LocalPlayer.ID == CurrentRoom.MasterClientId;
        }

        public bool ShouldSend()
        {
            return IsLowestActorId();
        }

        public bool IsRoomOpen()
        {
            return _localMode || CurrentRoom.IsOpen;
        }

        /// <summary>
        /// True when room status "s" is "wait", set at creation until PhotonRoomIsAGo writes "go".
        /// </summary>
        public bool IsRoomWaiting()
        {
            if (_localMode)
            {
                return false;
            }
            
            if (CurrentRoom != null)
                return (string) CurrentRoom.CustomProperties["s"] == "wait";
            
            return false;
        }

        /// <summary>
        /// Offline callers get one shared empty dictionary.
        /// </summary>
        [NotNull]
        public Dictionary<string, RoomInfo> GetRoomList()
        {
            return _localMode ? _emptyRooms : RoomInfoList;
        }

        public string GetCurrentRoomName()
        {
            if (_localMode)
            {
                return "Local";
            }

            if (CurrentRoom == null)
            {
                return "";
            }

            return CurrentRoom.Name;
        }

        public int GetLobbyOnlineAmount()
        {
            return !_localMode ? PlayersOnMasterCount : 0;
        }

        public int GetInsideRoomsAmount()
        {
            return !_localMode ? PlayersInRoomsCount : 0;
        }

        private readonly Dictionary<string, RoomInfo> _emptyRooms = new Dictionary<string, RoomInfo>();

        #endregion

        #region CustomTypes
        
        /// <summary>
        /// Writes x, y and z as three 4-byte floats into a 12-byte array with Photon's Protocol
        /// helpers; DeserializeVector3 reads them back in the same order.
        /// </summary>
        [NotNull]
        private static byte[] SerializeVector3(object customObject)
        {
            const int size = (sizeof(float) * 3);

            var value = (Vector3) customObject;
            var outBytes = new byte[size];
            var index = 0;
            Protocol.Serialize(value.x, outBytes, ref index);
            Protocol.Serialize(value.y, outBytes, ref index);
            Protocol.Serialize(value.z, outBytes, ref index);

            return outBytes;
        }
        
        [NotNull]
        private static object DeserializeVector3(byte[] bytes)
        {
            // index advances by 4 after each float, so the three reads cover bytes 0 to 11.
            var vector3 = default(Vector3);
            var index = 0;
            Protocol.Deserialize(out vector3.x, bytes, ref index);
            Protocol.Deserialize(out vector3.y, bytes, ref index);
            Protocol.Deserialize(out vector3.z, bytes, ref index);
            
            return vector3;
        }

        /// <summary>
        /// 16 bytes in x, y, z, w order; DeserializeQuaternion reads them back in the same order.
        /// </summary>
        [NotNull]
        private static byte[] SerializeQuaternion(object customObject) {
            const int size = (sizeof(float) * 4);
            var value = (Quaternion)customObject;


            var outBytes = new byte[size];
            var index = 0;
            Protocol.Serialize(value.x, outBytes, ref index);
            Protocol.Serialize(value.y, outBytes, ref index);
            Protocol.Serialize(value.z, outBytes, ref index);
            Protocol.Serialize(value.w, outBytes, ref index);
            return outBytes;
        }

        [NotNull]
        private static object DeserializeQuaternion(byte[] bytes) {
            var index = 0;
            Protocol.Deserialize(out float x, bytes, ref index);
            Protocol.Deserialize(out float y, bytes, ref index);
            Protocol.Deserialize(out float z, bytes, ref index);
            Protocol.Deserialize(out float w, bytes, ref index);
            
            return new Quaternion(x, y, z, w);
        }
        
        #endregion
    }
}
