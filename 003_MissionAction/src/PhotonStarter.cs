/*
 * Wraps a Photon LoadBalancingClient and exposes the most recently constructed instance through
 * the static Ref. It sends lobby, pregame, profile and chat requests as custom operations, and
 * in-match traffic as raised events. The rest of the game stages outgoing flight state in fields
 * (latest input, latest position, ATGM steering), and ServiceLoop sends that state. ServiceLoop
 * also dispatches incoming traffic into OnEvent and OnOperationResponse, which pass results to the
 * launcher, HUD, statistics and battlefield systems and keep remotePlayers in step with the room.
 * A local mode stops all outgoing events and answers room and identity queries with fixed values.
 * The master client (IsLowestActorId) arbitrates helipads, team lists, the battlefield cache and
 * teamkill strikes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ServerCommon.DataClasses;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonStarter : LoadBalancingClient
{
	/// <summary>
	/// These nested delegates share their names with the library's serializer delegates, so the
	/// constructor writes out ExitGames.Client.Photon.DeserializeMethod in full for its cast.
	/// </summary>
	public delegate object DeserializeMethod(byte[] serializedCustomObject);

	public delegate byte[] SerializeMethod(object customObject);

	/// <summary>
	/// Remote helicopters keyed by Photon actor number. Entries are added by event 0 and removed on
	/// death, clearing, leaving or RoomLeft. The local player's helicopter is never stored here; it
	/// lives in plh.
	/// </summary>
	private Dictionary<int, PhotonRemoteHelicopter> remotePlayers = new Dictionary<int, PhotonRemoteHelicopter>();

	/// <summary>
	/// The local helicopter, set by SendOurHelicopter and nulled on death, clearing or leaving the
	/// room. Handlers test it for null because the player can be in a room without a helicopter.
	/// </summary>
	private PhotonLocalHelicopter plh;

	private PhotonLauncher launcher;

	/// <summary>
	/// These three flags are reset to false in RoomLeft, and nothing else in this class assigns
	/// them.
	/// </summary>
	public bool mi8taken;

	public bool mi24taken;

	public bool ka52taken;

	/// <summary>
	/// While true, TryRaiseEvent sends nothing, and queries such as LocalPlayerId, IsLowestActorId
	/// and GetRoomList return fixed local answers instead of reading CurrentRoom.
	/// </summary>
	private bool localMode;

	/// <summary>
	/// Raised with a parsed profile and an actor number. RecieveUserProfile passes -1; profiles
	/// pushed by event 172 carry the room actor number they belong to.
	/// </summary>
	public PlayerProfileEvent PlayerProfileReceived = new PlayerProfileEvent();

	public UnityEventExtensions.TechTreeManager TechTreeReceived = new UnityEventExtensions.TechTreeManager();

    /// <summary>
    /// Steam ids compared by exact string match in the developer checks, in the chat handler and in
    /// the death-log handler.
    /// </summary>
    private List<string> developerList = new List<string> { 
        "76561190000000001", 
        "76561190000000002", 
        "76561190000000003", 
        "76561190000000004", 
        "76561190000000005", 
        "76561190000000006", 
        "76561190000000007"
    };

    public static PhotonStarter Ref;

	[Serializable]
	public class PlayerProfileEvent : UnityEvent<GameUserProfile, int>
	{
	}

	/// <summary>
	/// Used only while localMode is set. GetState maps Lobby to JoinedLobby, Game to Joined, and
	/// Idle or anything else to Disconnected.
	/// </summary>
	public enum LocalState
	{
		Idle = 0,
		Lobby = 1,
		Game = 2,
	}

	private LocalState localState;

	/// <summary>
	/// Set only after a Connect call returns true, and never cleared in this class. ServiceLoop
	/// returns at once until it is set, so nothing is dispatched or flushed before the first
	/// accepted connect.
	/// </summary>
	private bool connectionDone;

	private bool PregameOperationDebug;

	/// <summary>
	/// Short keys for room custom properties. Several other places use literal strings equal to
	/// these values ("g", "c", "p", "k"), so changing a constant's value does not change those
	/// literal uses.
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

	/// <summary>
	/// The control state most recently staged by ReceiveInput. On control ticks ServiceLoop encodes
	/// and sends it; while it is null, an empty request goes out instead.
	/// </summary>
	private Helicopters.HeliControl latestInput;

	private Helicopters.HeliPosition latestPosition;

	private int difficulty;

	/// <summary>
	/// Time.time after which the master client next rebuilds the team lists in ServiceLoop. Each
	/// rebuild moves it 5 seconds ahead.
	/// </summary>
	private float nextTimeUpdateTeamStatus;

	/// <summary>
	/// Keeps the room name so the later reservation response, which arrives without it, can be
	/// reported against the right room.
	/// </summary>
	private string LastReservedRoom = string.Empty;

	/// <summary>
	/// Vector3.zero means no steering is pending. ServiceLoop sends any non-zero value on ticks 2
	/// and 4 and then sets it back to zero, so a target exactly at the origin is never sent.
	/// </summary>
	private Vector3 atgmControl = Vector3.zero;

	/// <summary>
	/// Time.time of the previous ServiceLoop flush, used only to log gaps longer than 3 seconds
	/// between calls.
	/// </summary>
	private float lastTimeSend;

	/// <summary>
	/// ticker runs 0 to 4 and longticker runs 0 to 24. Both advance once per ServiceLoop call after
	/// the connection is made, and they spread periodic sends across calls.
	/// </summary>
	private int ticker;

	private int longticker;

	/// <summary>
	/// Bytes of control and position payloads queued during the current ServiceLoop call. It is
	/// reset at the end of every call.
	/// </summary>
	public int totalBytesSent;

	/// <summary>
	/// Never filled; returned as the room list while in local mode.
	/// </summary>
	private Dictionary<string, RoomInfo> emptyRooms = new Dictionary<string, RoomInfo>();

	/// <summary>
	/// Set when PhotonReconnect has to disconnect first. The Disconnected branch of OnStateChanged
	/// clears it and calls PhotonReconnect again.
	/// </summary>
	private bool reconnectPending;
        
	/// <summary>
	/// Configures the peer before any connection: UDP, a 1020-byte MTU, a 30000 ms disconnect
	/// timeout, three quick resends and CRC checks. Full debug output and traffic statistics are
	/// switched on only when GameSettings.DumpNetworkDebug is set. It registers the Vector3 and
	/// Quaternion serializers under custom type codes 86 and 81, and every peer must register the
	/// same codes for these values to decode. AutoJoinLobby makes the client enter the lobby by
	/// itself once it reaches the master server.
	/// </summary>
	public PhotonStarter(string masterAddress, string appId, string gameVersion)
		: base(masterAddress, appId, gameVersion, ConnectionProtocol.Udp)
	{
		// A temporary name until a real one is set. Taking the random number modulo 99 keeps the
		// suffix to at most two digits.
		NickName = "notconnected_" + SupportClass.ThreadSafeRandom.Next() % 99;
		AutoJoinLobby = true;
		// Every client state change passes through OnStateChanged, which handles disconnect
		// cleanup and completes pending reconnects.
		OnStateChangeAction = OnStateChanged;
		loadBalancingPeer.MaximumTransferUnit = 1020;
		loadBalancingPeer.DisconnectTimeout = 30000;
		if (GameSettings.DumpNetworkDebug)
		{
			loadBalancingPeer.DebugOut = DebugLevel.ALL;
            loadBalancingPeer.TrafficStatsEnabled = true;
		}
		loadBalancingPeer.QuickResendAttempts = 3;
		loadBalancingPeer.SentCountAllowance = GameSettings.NetworkCountAllowance;
		loadBalancingPeer.CrcEnabled = true;
		Debug.Log("PhotoStarter starting with QuickResendAttempts = 3, SentCountAllowance = " + loadBalancingPeer.SentCountAllowance + ", TrafficStatsEnabled = " + loadBalancingPeer.TrafficStatsEnabled);
		PhotonPeer.RegisterType(typeof(Vector3), 86, SerializeVector3, (ExitGames.Client.Photon.DeserializeMethod)DeserializeVector3);
		PhotonPeer.RegisterType(typeof(Quaternion), 81, SerializeQuaternion, (ExitGames.Client.Photon.DeserializeMethod)DeserializeQuaternion);
		Ref = this;
	}

	public bool IsInLocalMode()
	{
		return localMode;
	}

	public void EnableLocalMode()
	{
		localMode = true;
		Debug.Log("PhotonStarter: ENTERING LOCAL MODE");
	}

	public void DisableLocalMode()
	{
		Debug.Log("PhotonStarter: LEAVING LOCAL MODE");
		localMode = false;
	}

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
	/// Replaces Ref with an instance built from fixed strings and switches it to local mode at
	/// once; that instance is not connected here.
	/// </summary>
	public static void LocalMode()
	{
		Ref = new PhotonStarter("local", "local", "1");
		Ref.EnableLocalMode();
	}

	public void NewAddress(string adr)
	{
		MasterServerAddress = adr;
	}

	public void SetLauncher(PhotonLauncher lau)
	{
		launcher = lau;
	}

	/// <summary>
	/// Connects with custom authentication, using the given name as user id and the fixed text
	/// "empty" as auth parameters. connectionDone means only that Connect accepted the request; the
	/// authentication result arrives later in OnOperationResponse.
	/// </summary>
	public void PhotonConnect(string name)
	{
		Debug.Log("connecting to cloud, masterAddress = " + MasterServerAddress + " appId = " + AppId);
		SetNickname(name);
		AuthenticationValues authenticationValues = new AuthenticationValues(name);
		authenticationValues.AuthType = CustomAuthenticationType.Custom;
		authenticationValues.AuthGetParameters = "empty";
		if (Connect(MasterServerAddress, AppId, AppVersion, name, authenticationValues))
		{
			Debug.Log("PhotonConnect: connection done, new state = " + State);
			connectionDone = true;
		}
		else
		{
			DebugReturn(DebugLevel.ERROR, "PhotonConnect: Can't connect to NameServer: " + NameServerAddress);
			Debug.Log("PhotonConnect: couldnt connect to master!");
		}
	}

	/// <summary>
	/// Authenticates with the Steam id as user id and the ticket as auth parameters. A non-empty
	/// GameSettings.DevSecret replaces the ticket. After Connect returns true, the Steam id is
	/// stored as player property "s", which FindSteamIdForPlayer, the death-log handler and the
	/// teamkill counter read from other players' properties.
	/// </summary>
	public void PhotonConnectThroughSteam(string steamId, string ticket, string nickname = "")
	{
		// An empty nickname leaves the current NickName unchanged.
		if (nickname != string.Empty)
		{
			NickName = nickname;
		}
		Debug.Log("connecting to cloud, masterAddress = " + MasterServerAddress + " appId = " + AppId);
		AuthenticationValues authenticationValues = new AuthenticationValues(steamId);
		authenticationValues.AuthType = CustomAuthenticationType.Custom;
		authenticationValues.AuthGetParameters = ticket;
		if (GameSettings.DevSecret != string.Empty)
		{
			authenticationValues.AuthGetParameters = GameSettings.DevSecret;
		}
		if (Connect(MasterServerAddress, AppId, AppVersion, nickname, authenticationValues))
		{
			Debug.Log("PhotonConnectThroughSteam: connection done, new state = " + State);
			connectionDone = true;
			
			Hashtable hashtable = new Hashtable();
			string value = launcher.GetSteamIdString();
			hashtable.Add("s", value);
			
			LocalPlayer.SetCustomProperties(hashtable);
			Debug.Log("PhotonStarter after connect, setting LocalPlayer steamId to " + value);
		}
		else
		{
			DebugReturn(DebugLevel.ERROR, "PhotonConnectThroughSteam: Can't connect to NameServer: " + NameServerAddress);
			Debug.Log("PhotonConnectThroughSteam: couldnt connect to master!");
		}
	}

	/// <summary>
	/// Enters local mode in the Lobby local state with a fixed nickname, so GetState reports
	/// JoinedLobby without contacting any server.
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
	/// Training flights switch on local mode but do not change localState, so GetState keeps
	/// reporting the last local state that was set.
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

	/// <summary>
	/// Returns early unless both full debug output and traffic statistics were switched on in the
	/// constructor.
	/// </summary>
	public void DumpNetworkDebug()
	{
		if (loadBalancingPeer.DebugOut != DebugLevel.ALL || !loadBalancingPeer.TrafficStatsEnabled)
		{
			return;
		}
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(string.Format("NetworkDebug at {0}, PacketLoss = {1}, ResentReliable = {2}, Traffic Game = {3} Inc = {4} Out = {5}", Time.time, loadBalancingPeer.PacketLossByCrc, loadBalancingPeer.ResentReliableCommands, loadBalancingPeer.TrafficStatsGameLevel.ToStringVitalStats(), loadBalancingPeer.TrafficStatsIncoming, loadBalancingPeer.TrafficStatsOutgoing));
	}

	/// <summary>
	/// Reconnecting takes two steps when the peer is not yet disconnected. This call sets
	/// reconnectPending and disconnects; once the state reaches Disconnected, OnStateChanged calls
	/// this method again. On that second call the parameterless Connect runs with the address and
	/// settings already held by the client.
	/// </summary>
	public void PhotonReconnect()
	{
		Debug.Log("Reconnecting");
		if (loadBalancingPeer.PeerState != PeerStateValue.Disconnected)
		{
			reconnectPending = true;
			Disconnect();
			return;
		}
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
	/// Writes the name to the client and to both player name fields, so lobby, room and lookups
	/// based on Name (such as UpdateTeamStatus) all see the same value.
	/// </summary>
	public void SetNickname(string nick)
	{
		NickName = nick;
		LocalPlayer.Name = nick;
		LocalPlayer.NickName = nick;
	}

	public string GetNickname()
	{
		return NickName;
	}

	/// <summary>
	/// In local mode there is no connection to close, so only local mode is switched off. Online,
	/// Disconnect eventually triggers OnStateChanged(Disconnected), which clears the room state.
	/// </summary>
	public void PhotonDisconnect()
	{
		if (localMode)
		{
			DisableLocalMode();
		}
		else
		{
			Disconnect();
		}
	}

	/// <summary>
	/// Both chat overloads send custom operation 177 with the text under key 1; the two-argument
	/// form also puts the channel under key 2. Concatenating with string.Empty turns a null
	/// argument into an empty string.
	/// </summary>
	public void SendChatMessage(string text)
	{
		var values = new Dictionary<byte, object>();
		values.Add(1, string.Empty + text);
		loadBalancingPeer.OpCustom(177, values, true);
	}

	public void SendChatMessage(string channel, string message)
	{
		var values = new Dictionary<byte, object>();
		values.Add(1, string.Empty + message);
		values.Add(2, string.Empty + channel);
		loadBalancingPeer.OpCustom(177, values, true);
	}

	/// <summary>
	/// Sends operation 179 with the channel under key 1; a null channel becomes an empty string.
	/// </summary>
	public void SubscribeToAdditionalChat(string channel)
	{
		var values = new Dictionary<byte, object>();
		values.Add(1, string.Empty + channel);
		loadBalancingPeer.OpCustom(179, values, true);
	}

	/// <summary>
	/// Sends the caller's parameter dictionary unchanged as operation 170. Event 171 delivers
	/// server data to DiscordClient; the CallDiscordAPI operation response is only logged.
	/// </summary>
	public void CallDiscordApi(Dictionary<byte, object> data)
	{
		loadBalancingPeer.OpCustom(170, data, true);
	}

	private void HandleDiscordApiResponse(Dictionary<byte, object> response)
	{
		Singleton<DiscordClient>.Instance.HandleServerResponse(response);
	}

	/// <summary>
	/// Sends operation 175 with the Steam id under key 0; the default empty string is sent as it
	/// is.
	/// </summary>
	public void GetUserProfile(string steamID = "")
	{
		var values = new Dictionary<byte, object>
		{
			{
				0,
				steamID
			}
		};
		loadBalancingPeer.OpCustom(175, values, true);
	}

	/// <summary>
	/// Always reports actor -1, which keeps these profiles apart from the actor-numbered profiles
	/// that event 172 pushes.
	/// </summary>
	private void RecieveUserProfile(string profileJson)
	{
		GameUserProfile gameUserProfile = GameUserProfile.FromJson(profileJson);
		PlayerProfileReceived.Invoke(gameUserProfile, -1);
	}

	/// <summary>
	/// Serialises the helmets to JSON and sends the result as operation 174 under key 0.
	/// </summary>
	public void EquipHelmets(List<DatabaseHelmet> helmets)
	{
		string json = DatabaseHelmet.GetJson(helmets);
		var values = new Dictionary<byte, object>
		{
			{
				0,
				json
			}
		};
		loadBalancingPeer.OpCustom(174, values, true);
	}

	/// <summary>
	/// The profile in parameter 0 is parsed and published before the return code is checked, so it
	/// is applied on failure too. Parameter 1, holding the per-team equip results, is read only
	/// when the code is Ok, and each unsuccessful entry is logged with its reasons.
	/// </summary>
	private void RecieveEquipHelmetsResult(OperationResponse operationResponse)
	{
		string json = (string)operationResponse.Parameters[0];
		RecieveUserProfile(json);
		ServerCommon.Operations.ErrorCode returnCode = (ServerCommon.Operations.ErrorCode)operationResponse.ReturnCode;
		if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
		{
			string json2 = (string)operationResponse.Parameters[1];
			List<HelmetEquipResult> list = HelmetEquipResult.FromJson(json2);
			foreach (HelmetEquipResult item in list)
			{
				if (!item.Success)
				{
					Debug.LogErrorFormat("PhotonStarter.RecieveEquipHelmetsResult helmet for team={0} did't equipped: ModelIsWrong={1} PatchIsWrong={2}", new object[]
					{
						item.Team,
						item.ModelIsWrong,
						item.PatchIsWrong
					});
				}
			}
		}
		else
		{
			Debug.LogErrorFormat("EQUIP_HELMET RESP: code={0} message={1}", new object[]
			{
				returnCode,
				operationResponse.DebugMessage
			});
		}
	}

	/// <summary>
	/// Sends operation 171 with the award id array under key 0. The LobbyFavouriteAwards response
	/// republishes the profile from parameter 0.
	/// </summary>
	public void SaveFavouriteAwards(int[] awardIds)
	{
		var values = new Dictionary<byte, object>
		{
			{
				0,
				awardIds
			}
		};
		loadBalancingPeer.OpCustom(171, values, true);
	}

	/// <summary>
	/// Sends operation 173 with the helicopter id under key 0.
	/// </summary>
	public void BuyProgressItem(int helicopterID)
	{
		var values = new Dictionary<byte, object>
		{
			{
				0,
				helicopterID
			}
		};
		loadBalancingPeer.OpCustom(173, values, true);
	}

	/// <summary>
	/// As with helmets, the profile is published before the return code is checked. Only an Ok
	/// result refreshes the helicopter window, the modification view and the hangar progression.
	/// </summary>
	private void RecieveBuyProgressItemResults(OperationResponse operationResponse)
	{
		string profileJson = (string)operationResponse.Parameters[0];
		RecieveUserProfile(profileJson);
		ServerCommon.Operations.ErrorCode returnCode = (ServerCommon.Operations.ErrorCode)operationResponse.ReturnCode;
		if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
		{
			Debug.Log("PhotoStarter.RecieveBuyHelicopterResults Bought helicopter successfully");
			HelicopterWindow.Refresh();
			HelicopterModificationGUI.Refresh();
			HangarMenuGUI.RefreshProgression();
		}
		else
		{
			Debug.LogErrorFormat("PhotoStarter.RecieveBuyHelicopterResults Buy helicopter error: {0}, message={1}", new object[]
			{
				returnCode,
				operationResponse.DebugMessage
			});
		}
	}

	/// <summary>
	/// Sends operation 172 with an empty parameter table. This operation code is separate from
	/// event 172, which carries player profiles.
	/// </summary>
	public void RequestProgressTree()
	{
		loadBalancingPeer.OpCustom(172, new Dictionary<byte, object>(), true);
		Debug.Log("PhotoStarter.RequestProgressTree");
	}

	/// <summary>
	/// On Ok, builds a TechTreeManager from the JSON in parameter 0 and hands it to the
	/// TechTreeReceived listeners; any other code is only logged.
	/// </summary>
	public void RecieveProgressTreeResults(OperationResponse operationResponse)
	{
		ServerCommon.Operations.ErrorCode returnCode = (ServerCommon.Operations.ErrorCode)operationResponse.ReturnCode;
		if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
		{
			string json = (string)operationResponse.Parameters[0];
			TechTreeManager techTree = new TechTreeManager(json);
			Debug.Log("PhotoStarter.RecieveProgressTreeResults recieved tree successfully");
			TechTreeReceived.Invoke(techTree);
		}
		else
		{
			Debug.LogErrorFormat("PhotoStarter.RecieveProgressTreeResults recieve tree error: {0}, message={1}", new object[]
			{
				returnCode,
				operationResponse.DebugMessage
			});
		}
	}

	/// <summary>
	/// Each entry maps an int actor number to a profile JSON string, and other key or value types
	/// make the casts throw. Every profile is published with its actor number, and its Steam id is
	/// recorded for that actor in CombatStatistics.
	/// </summary>
	private void HandlePlayerProfilesUpdate(Hashtable profilesTable)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (DictionaryEntry item in profilesTable)
		{
			int num = (int)item.Key;
			string json = (string)item.Value;
			GameUserProfile gameUserProfile = GameUserProfile.FromJson(json);
			PlayerProfileReceived.Invoke(gameUserProfile, num);
			CombatStatistics.PlayerSteamId(num, gameUserProfile.SteamID);
		}
		Debug.Log(stringBuilder);
	}

	/// <summary>
	/// Sends operation 169 with the Steam id under "s" and the current team under "t", wrapped by
	/// CallCustomOperatorData.
	/// </summary>
	public void CallUpdatePlayerData()
	{
		var data = new Hashtable();
		data["s"] = launcher.GetSteamIdString();
		data["t"] = PlayerData.CurrentTeam;

		CallCustomOperatorData(169, data);
	}

	public void CallMatchFinishedResults(MatchResults matchResults)
	{
		Debug.LogWarning("CallMatchFinishedResults function");
		CallCustomOperatorData(168, MatchResults.ToHashtable(matchResults));
	}

	/// <summary>
	/// Wraps the payload under parameter key 245, the same key the event handlers read game
	/// payloads from.
	/// </summary>
	private void CallCustomOperatorData(byte opCode, object data, bool reliable = true)
	{
		loadBalancingPeer.OpCustom(opCode, new Dictionary<byte, object>
		{
			{
				245,
				data
			}
		}, reliable);
	}

	public bool IsCurrentSteamIdBelongsToDev()
	{
		return IsSteamIdBelongsToDev(launcher.GetSteamIdString());
	}

	public bool IsSteamIdBelongsToDev(string steamId)
	{
		if (developerList.Contains(steamId))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns "0", not null, when there is no room, no such actor, or no "s" property for that
	/// actor. "0" is not in developerList, so the developer checks treat such a player as a
	/// non-developer.
	/// </summary>
	public string FindSteamIdForPlayer(int playerId)
	{
		string result = "0";
		if (CurrentRoom != null && CurrentRoom.Players.ContainsKey(playerId) && CurrentRoom.Players[playerId].CustomProperties.ContainsKey("s"))
		{
			result = (string)CurrentRoom.Players[playerId].CustomProperties["s"];
		}
		return result;
	}

	public bool IsPlayerIdBelongsToDev(int playerId)
	{
		return IsSteamIdBelongsToDev(FindSteamIdForPlayer(playerId));
	}

	/// <summary>
	/// The message text only has to be non-empty. Developer status comes from the
	/// ShowDeveloperStatus setting and the local player's own Steam id.
	/// </summary>
	public bool IsDevMessage(string message)
	{
		return GameSettings.ShowDeveloperStatus && message.Length > 0 && developerList.Contains(launcher.GetSteamIdString());
	}

	public static string ParseDevMessage(string message)
	{
		return message;
	}

	/// <summary>
	/// Event 17 payload: key 0 is the nickname, 1 the text, 3 the sender's team. Key 2 is added
	/// only for team messages and key 7 only for developer messages, and the receiver tests those
	/// keys for presence, not for their value.
	/// </summary>
	public void SendCombatMessage(string nickname, string message, bool isTeamMessage, bool isDevMessage)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, nickname);
		hashtable.Add(1, message);
		if (isTeamMessage)
		{
			hashtable.Add(2, true);
		}
		hashtable.Add(3, PlayerData.CurrentTeam);
		if (isDevMessage)
		{
			hashtable.Add(7, true);
		}
		TryRaiseEvent(17, hashtable, true);
	}

	/// <summary>
	/// Creates a pregame through operation 180: key 1 is a random id, key 2 the settings, key 3 the
	/// side to join and key 4 the nickname. Settings use short keys: 1 map, 2 mode, 3 generation, 4
	/// password (only if non-empty) and 8 maximum size. Missions add 9 with sandbox settings; other
	/// pregames add 10 with PvP values. For example, PvP with SideAmount 4 gives a maximum size of
	/// 8.
	/// </summary>
	public void PhotonCreatePregame(string mapname, string modename, int generation, string password, int joinSide,
		bool isMission = false)
	{
		// Integer Random.Range excludes its upper bound, so each part runs from 0 to 99, as in
		// "PG42_7". Two pregames can get the same id.
		string value = "PG" + UnityEngine.Random.Range(0, 100) + "_" + UnityEngine.Random.Range(0, 100);
		Hashtable hashtable = new Hashtable();
		hashtable.Add((short)1, mapname);
		hashtable.Add((short)2, modename);
		hashtable.Add((short)3, generation);
		if (password != string.Empty)
		{
			hashtable.Add((short)4, password);
		}
		if (isMission)
		{
			hashtable.Add((short)9, PlayerData.SandboxSettings.GetNetworkVersion().ToArray());
			hashtable.Add((short)8, PlayerData.SandboxSettings.PlayerAmount);
		}
		else
		{
			int[] array = PlayerData.PvPSettings.GetListOfValues().ToArray();
			hashtable.Add((short)10, array);
			hashtable.Add((short)8, PlayerData.PvPSettings.SideAmount * 2);
		}
		if (PregameOperationDebug)
		{
			Debug.LogFormat("PhotonCreatePregame mapname = {0}, pvp = {1}, coop = {2}, maxSize = {3}", new object[]
			{
				mapname,
				!isMission,
				isMission,
				hashtable[(short)8]
			});
		}
		var values = new Dictionary<byte, object>
		{
			{
				1,
				value
			},
			{
				2,
				hashtable
			},
			{
				3,
				joinSide
			},
			{
				4,
				GetNickname()
			}
		};
		loadBalancingPeer.OpCustom(180, values, true);
	}

	/// <summary>
	/// Sends operation 182 with no parameters. The LeavePregame response calls
	/// launcher.OnPregameLeft whatever the return code is.
	/// </summary>
	public void PhotonLeavePregame()
	{
		if (PregameOperationDebug)
		{
			Debug.Log("PhotonLeavePregame");
		}
		loadBalancingPeer.OpCustom(182, null, true);
	}

	/// <summary>
	/// Sends operation 181 with the pregame id, side and nickname under keys 1 to 3. A failed
	/// response also calls OnPregameLeft.
	/// </summary>
	public void PhotonJoinPregame(string pregameId, int side)
	{
		if (PregameOperationDebug)
		{
			Debug.LogFormat("PhotonJoinPregame pregameId = {0}, side = {1}", new object[]
			{
				pregameId,
				side
			});
		}
		var values = new Dictionary<byte, object>
		{
			{
				1,
				pregameId
			},
			{
				2,
				side
			},
			{
				3,
				GetNickname()
			}
		};
		loadBalancingPeer.OpCustom(181, values, true);
	}

	/// <summary>
	/// All pregame actions go out as operation 183 through PhotonPregameAction, and the short at
	/// key 0 selects the action. This method uses 3 with the model list at key 5; a kick uses 1
	/// with the player id at key 4; start uses 2 on its own.
	/// </summary>
	public void PhotonPregameUpdateHelicopterList(List<string> models)
	{
		if (PregameOperationDebug)
		{
			Debug.LogFormat("PhotonPregameUpdateHelicopterList amount of models = {0}", new object[]
			{
				models.Count
			});
		}
		Hashtable hashtable = new Hashtable();
		hashtable.Add((short)0, (short)3);
		hashtable.Add((short)5, models.ToArray());
		PhotonPregameAction(hashtable);
	}

	public void PhotonPregameKick(string playerId)
	{
		if (PregameOperationDebug)
		{
			Debug.LogFormat("PhotonPregameKick playerId = {0}", new object[1]
			{
				playerId
			});
		}
		Hashtable hashtable = new Hashtable();
		hashtable.Add((short)0, (short)1);
		hashtable.Add((short)4, playerId);
		PhotonPregameAction(hashtable);
	}

	public void PhotonPregameStart()
	{
		if (PregameOperationDebug)
		{
			Debug.LogFormat("PhotonPregameStart initiated", new object[0]);
		}
		Hashtable hashtable = new Hashtable();
		hashtable.Add((short)0, (short)2);
		PhotonPregameAction(hashtable);
	}

	private void PhotonPregameAction(Hashtable details)
	{
		
		var values = new Dictionary<byte, object>
		{
			{
				1,
				details
			}
		};
		loadBalancingPeer.OpCustom(183, values, true);
	}

	/// <summary>
	/// Sends operation 184 with the code under key 1. The extra text goes under key 2 only when it
	/// is non-empty.
	/// </summary>
	public void AdjustForNetworkIssues(int code, string additional = "")
	{
		
		var val = new Dictionary<byte, object>
		{
			{
				1,
				code
			}
		};
		if (additional != string.Empty)
		{
			val.Add(2, additional);
		}
		loadBalancingPeer.OpCustom(184, val, true);
	}

	/// <summary>
	/// Creates a room named like "Battle_12_87", each part 0 to 99. The player's team "t" and
	/// nickname "a" are set first because every client's join handling reads them from the player's
	/// properties. In local mode the server is not asked; instead the local state switches to Game
	/// and LocalJoinRoomProcedure runs.
	/// </summary>
	public void PhotonCreateRoom(string mapname, string modename, List<int> generations, string password, bool isMission = false, 
		bool isHistorical = false)
	{
		string roomname = "Battle_" + UnityEngine.Random.Range(0, 100) + "_" + UnityEngine.Random.Range(0, 100);
		RoomOptions roomOptions = BuildRoomOptions(roomname, mapname, modename, generations, password, isMission, isHistorical);
		Hashtable hashtable = new Hashtable();
		
		if (isHistorical)
		{
			hashtable.Add("t", PlayerData.HistoricSettings.campaign.team);
			hashtable.Add("a", GetNickname());
			LocalPlayer.SetCustomProperties(hashtable);
		}
		else
		{
			hashtable.Add("t", PlayerData.CurrentSquad.NationTeam);
			hashtable.Add("a", GetNickname());
			LocalPlayer.SetCustomProperties(hashtable);
		}
		if (localMode)
		{
			LocalModeGoGame();

			if (isHistorical)
			{
				LocalJoinRoomProcedure(roomname, PlayerData.HistoricSettings.campaign.team);
			}
			else
			{
				LocalJoinRoomProcedure(roomname, PlayerData.CurrentSquad.NationTeam);
			}
		}
		else
		{
			OpCreateRoom(roomname, roomOptions, null);
		}
	}

	/// <summary>
	/// Builds the room's properties and options. Missions store sandbox settings under "c";
	/// non-historical rooms that are not missions store PvP values under "p"; historical rooms
	/// store neither and get no starting team list. Every room starts with "s" = "wait", which
	/// PhotomRoomIsAGo changes to "go". Otherwise the creator's nickname seeds team one when the
	/// squad's nation team is 1, and team two for any other value.
	/// </summary>
	private RoomOptions BuildRoomOptions(string roomname, string mapname, string modename, List<int> generations, 
		string password, bool isMission = false, bool isHistorical = false)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(LOBBY_PROPERTY_MAP, mapname);
		hashtable.Add(LOBBY_PROPERTY_MODE, modename);
		hashtable.Add("g", generations.ToArray());
		if (password != string.Empty)
		{
			hashtable.Add(LOBBY_PROPERTY_HASH1, password);
		}

		if (isMission)
		{
			hashtable.Add("c", PlayerData.SandboxSettings.GetNetworkVersion().ToArray());
		}
		else if (!isHistorical)
		{
			int[] array = PlayerData.PvPSettings.GetListOfValues().ToArray();
			hashtable.Add("p", array);
		}
		hashtable.Add("s", "wait");
		if (!isHistorical)
		{
			if (PlayerData.CurrentSquad.NationTeam == 1)
			{
				hashtable.Add(LOBBY_PROPERTY_TEAM1, new string[1]
				{
					GetNickname()
				});
			}
			else
			{
				hashtable.Add(LOBBY_PROPERTY_TEAM2, new string[1]
				{
					GetNickname()
				});
			}
		}
		
		RoomOptions roomOptions = new RoomOptions();
		// Only the keys listed here appear in lobby room listings; other custom properties are
		// visible only inside the room. "timer" is the key UpdateFinishTimer writes.
		roomOptions.CustomRoomPropertiesForLobby = new string[13]
		{
			LOBBY_PROPERTY_MAP,
			LOBBY_PROPERTY_MODE,
			"g",
			LOBBY_PROPERTY_TEAM1,
			LOBBY_PROPERTY_TEAM2,
			LOBBY_PROPERTY_RESERVE1,
			LOBBY_PROPERTY_RESERVE2,
			"k",
			LOBBY_PROPERTY_HASH1,
			LOBBY_PROPERTY_HASH2,
			"c",
			"p",
			"timer"
		};
		// Maximum players: the sandbox PlayerAmount for missions, 1 for historical rooms, and
		// otherwise twice SideAmount (3 per side gives 6). The byte cast wraps any value above
		// 255.
		if (isMission)
		{
			roomOptions.MaxPlayers = (byte)PlayerData.SandboxSettings.PlayerAmount;
		}
		else if (isHistorical)
		{
			roomOptions.MaxPlayers = 1;
		}
		else
		{
			roomOptions.MaxPlayers = (byte)(PlayerData.PvPSettings.SideAmount * 2);
		}
		roomOptions.CustomRoomProperties = hashtable;
		roomOptions.IsOpen = true;
		roomOptions.IsVisible = true;
		return roomOptions;
	}

	/// <summary>
	/// Leaves through the local helicopter first. In local mode the leave is handled here: RoomLeft
	/// cleans up, offline play returns to the local lobby, anything else leaves local mode, and the
	/// launcher is told. Online, OpLeaveRoom is sent, and the Leave operation response does the
	/// same RoomLeft and launcher call.
	/// </summary>
	public void PhotonLeaveRoom()
	{
		if (plh != null)
		{
			plh.LeaveRoom();
			plh = null;
		}
		if (localMode)
		{
			RoomLeft();
			if (launcher.IsOfflinePlay)
			{
				LocalModeGoLobby();
			}
			else
			{
				PhotonEndLocalMatch();
			}
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("LOCALLY WE left the room");
			}
			launcher.WeLeftRoom(false);
		}
		else
		{
			OpLeaveRoom();
		}
	}

	/// <summary>
	/// The name is stored before the request so the response handler can report it. Local mode
	/// confirms at once. Online, operation 178 carries the room, team and nickname, and the
	/// LobbyReserveSlot response confirms or fails the reservation.
	/// </summary>
	public void PhotonReserveSlot(string roomName, int team)
	{
		LastReservedRoom = roomName;
		if (localMode)
		{
			ReserveSlotDone();
		}
		else
		{
			var values = new Dictionary<byte, object>
			{
				{
					1,
					roomName
				},
				{
					2,
					team
				},
				{
					3,
					GetNickname()
				}
			};
			loadBalancingPeer.OpCustom(178, values, true);
		}
	}

	private void ReserveSlotDone()
	{
		PhotonLauncher.Ref.ReservationConfirmed(LastReservedRoom);
	}

	private void ReserveSlotFailed()
	{
		PhotonLauncher.Ref.ReservationFailed(LastReservedRoom);
	}

	/// <summary>
	/// Sets up properties the same way as PhotonCreateRoom but asks the server to join or create
	/// the named room, and it has no local-mode branch.
	/// </summary>
	public void PhotonJoinOrCreate(string roomName, string mapname, string modename, List<int> generations, string password, bool isMission = false, bool isHistorical = false)
	{
		RoomOptions opts = BuildRoomOptions(roomName, mapname, modename, generations, password, isMission, isHistorical);
		Hashtable hashtable = new Hashtable();
		if (isHistorical)
		{
			hashtable.Add("t", PlayerData.HistoricSettings.campaign.team);
			hashtable.Add("a", GetNickname());
			LocalPlayer.SetCustomProperties(hashtable);
		}
		else
		{
			hashtable.Add("t", PlayerData.CurrentSquad.NationTeam);
			hashtable.Add("a", GetNickname());
			LocalPlayer.SetCustomProperties(hashtable);
		}
		OpJoinOrCreateRoom(roomName, opts, null);
	}

	/// <summary>
	/// Always uses the squad's nation team, whereas create and join-or-create use the campaign team
	/// for historical rooms.
	/// </summary>
	public void PhotonJoinRoom(string roomName)
	{
		var hashtable = new Hashtable();
			hashtable.Add("t", PlayerData.CurrentSquad.NationTeam);
			hashtable.Add("a", GetNickname());
		LocalPlayer.SetCustomProperties(hashtable);
		if (localMode)
		{
			LocalModeGoGame();
			LocalJoinRoomProcedure(roomName, PlayerData.CurrentSquad.NationTeam);
		}
		else
		{
			OpJoinRoom(roomName);
		}
	}

	/// <summary>
	/// Local mode has nothing to close. Online, clearing IsOpen and IsVisible stops new joins and
	/// removes the room from lobby listings.
	/// </summary>
	public void CloseRoom()
	{
		if (localMode)
		{
		}
		else
		{
			CurrentRoom.IsOpen = false;
			CurrentRoom.IsVisible = false;
		}
	}

	/// <summary>
	/// Mirrors the event 255 path for the local player: it reports a room named "local" on the
	/// already loaded map with generations 1 to 4, restores the nickname and adds the join message.
	/// IsLowestActorId is always true in local mode, but UpdateTeamStatus returns at once there.
	/// </summary>
	private void LocalJoinRoomProcedure(string roomName, int withTeam)
	{
		Debug.Log("PhotonStarter: WE LOCALLY joined the room " + roomName + " map = " + launcher.LoadedMapName);
		launcher.WeJoinedRoom("local", launcher.LoadedMapName, new List<int>
		{
			1,
			2,
			3,
			4
		}, withTeam);
		launcher.IncludeIntoStatisticsWithDelay();
		SetNickname(launcher.GetNickname());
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
	/// Only stages the value. Nothing is sent until the next control tick of ServiceLoop, and a
	/// later call overwrites an earlier one.
	/// </summary>
	public void ReceiveInput(Helicopters.HeliControl input)
	{
		latestInput = input;
	}

	public void ReceivePosition(Helicopters.HeliPosition position)
	{
		latestPosition = position;
	}

	/// <summary>
	/// The master client arbitrates helipads. It picks and approves a pad directly for itself. Any
	/// other player sends event 33 to the master only; the master answers the requester with event
	/// 34 and broadcasts event 35 so the others reserve that pad.
	/// </summary>
	public void WeWantToTakeHelipad(Vector3 pos, int team)
	{
		if (IsLowestActorId())
		{
			Vector3 position = BaseHelipad.HelipadToTake(pos, team);
			HelicopterLoader.Ref.ApprovedHelipadPosition(position);
		}
		else
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add("p", pos);
			hashtable.Add("t", team);
			TryRaiseEvent(33, hashtable, true, new RaiseEventOptions
			{
				Receivers = ReceiverGroup.MasterClient
			});
		}
	}

	/// <summary>
	/// Event 0 is sent with ReplaceCache, so the room cache keeps this helicopter's latest
	/// description and players who join later still receive it. SendLocalClearing and SendLocalDead
	/// remove it again with RemoveCache.
	/// </summary>
	public void SendOurHelicopter(Helicopters.PhotonInitialData pid, PhotonLocalHelicopter pl)
	{
		plh = pl;
		plh.SetName(PlayerName);
		Debug.Log("PhotonStarter: Local helicopter set");
		pid.SetName(launcher.GetNickname());
		TryRaiseEvent(0, pid.ToHashtable(), true, new RaiseEventOptions
		{
			CachingOption = EventCaching.ReplaceCache
		});
	}

	/// <summary>
	/// Event 30 is addressed only to the given actor, whose handler shows a hit confirmation.
	/// </summary>
	public void SendShotBy(int byId)
	{
		int code = 30;
		bool encrypt = false;
		RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
		raiseEventOptions.TargetActors = new int[1]
		{
			byId
		};
		TryRaiseEvent((byte)code, null, encrypt, raiseEventOptions);
	}

	public void SendSmoking(int collider, int val)
	{
		TryRaiseEvent(38, new int[2]
		{
			collider,
			val
		}, true);
	}

	/// <summary>
	/// The local id returns plh, which can be null. Unknown ids are logged and return null.
	/// </summary>
	public PhotonHelicopterBase GetHelicopterByID(int helicopterID)
	{
		if (LocalPlayer.ID == helicopterID)
		{
			return plh;
		}
		if (remotePlayers.TryGetValue(helicopterID, out var value))
		{
			return value;
		}
		Debug.LogError("Can't find helicopter with id: " + helicopterID);
		return null;
	}

	/// <summary>
	/// Remote helicopters count as friendly when their team equals PlayerData.CurrentTeam, and
	/// unknown ids return false. Unlike IsInOurTeam, the local player's own id returns false here.
	/// </summary>
	public bool IsFriendly(int heliID)
	{
		if (remotePlayers.TryGetValue(heliID, out var value))
		{
			return PlayerData.CurrentTeam == value.GetTeam();
		}
		if (heliID == LocalPlayer.ID)
		{
			return false;
		}
		Debug.LogWarning("Couldn't find remote helicopter with id " + heliID);
		return false;
	}

	/// <summary>
	/// Matches IsFriendly except that the local player's own id returns true.
	/// </summary>
	public bool IsInOurTeam(int heliID)
	{
		if (remotePlayers.TryGetValue(heliID, out var value))
		{
			return PlayerData.CurrentTeam == value.GetTeam();
		}
		if (heliID == LocalPlayer.ID)
		{
			return true;
		}
		Debug.LogWarning("Couldn't find remote helicopter with id " + heliID);
		return false;
	}

	/// <summary>
	/// Non-positive dealer ids are ignored. A client does not receive its own raised events by
	/// default, so the master also processes the strike directly; other players get it through
	/// event 36.
	/// </summary>
	public void StrikeTeamkill(int dealerId)
	{
		if (dealerId > 0)
		{
			TryRaiseEvent(36, dealerId, true);
			if (IsLowestActorId())
			{
				ProcessTeamkillStrike(dealerId);
			}
		}
	}

	/// <summary>
	/// The frag is recorded locally before event 29 is raised, since the sender does not receive
	/// its own event. Receivers rebuild KillerData from "k", "ground" and "dg", and take the victim
	/// id from "v".
	/// </summary>
	public void SendLogDeath(KillerData data)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("v", LocalPlayerId());
		hashtable.Add("k", data.KillerID);
		hashtable.Add("dg", data.DoorGunner);
		hashtable.Add("ground", data.ShotFromGround);
		CombatStatistics.PlayerFrag(LocalPlayerId(), data);
		TryRaiseEvent(29, hashtable, true);
	}

	/// <summary>
	/// Stops staging flight data, removes the cached event 0 and raises event 4 with true as
	/// content. Receivers treat an event 4 with a payload as clearing and one without as death,
	/// which is how they tell this call apart from SendLocalDead.
	/// </summary>
	public void SendLocalClearing()
	{
		Debug.Log("Local helicopter is cleared");
		latestPosition = null;
		latestInput = null;
		atgmControl = Vector3.zero;
		int code = 0;
		bool encrypt = true;
		RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
		raiseEventOptions.CachingOption = EventCaching.RemoveCache;
		TryRaiseEvent((byte)code, null, encrypt, raiseEventOptions);
		TryRaiseEvent(4, true, true);
		plh = null;
		launcher.ClearHelicopter();
	}

	/// <summary>
	/// Same teardown as SendLocalClearing, but event 4 carries no payload, so receivers run the
	/// death path. The launcher is told the killer id, which defaults to 0.
	/// </summary>
	public void SendLocalDead(int killerId = 0)
	{
		Debug.Log("Local helicopter is dead");
		latestPosition = null;
		latestInput = null;
		atgmControl = Vector3.zero;
		int code = 0;
		bool encrypt = true;
		RaiseEventOptions raiseEventOptions = new RaiseEventOptions();
		raiseEventOptions.CachingOption = EventCaching.RemoveCache;
		TryRaiseEvent((byte)code, null, encrypt, raiseEventOptions);
		TryRaiseEvent(4, null, true);
		plh = null;
		launcher.LostHelicopter(killerId);
	}

	/// <summary>
	/// Sets room property "s" to "go" (online only), which makes IsRoomWaiting false. It then
	/// raises event 11 with the difficulty and applies the difficulty to the local helicopter
	/// directly, because the sender does not get its own event.
	/// </summary>
	public void PhotomRoomIsAGo(int difficulty)
	{
		Debug.Log("START ROOM");
		var value = new Hashtable();
		value.Add("s", "go");
		if (!localMode)
		{
			CurrentRoom.SetCustomProperties(value);
		}
		TryRaiseEvent(11, difficulty, true);
		this.difficulty = difficulty;
		if (plh != null)
		{
			((Component)plh).gameObject.SendMessage("SetGameDifficulty", this.difficulty);
		}
	}

	/// <summary>
	/// The master sends this to a newly joined actor only. The receiver accepts event 28 only when
	/// it comes from the master client.
	/// </summary>
	private void SendCacheTo(int actorNr)
	{
		Hashtable content = Battlefield.FullBattlefieldInfo();
		TryRaiseEvent(28, content, true, new RaiseEventOptions
		{
			TargetActors = new int[1]
			{
				actorNr
			}
		});
	}

	private void UpdateCache(Hashtable cache)
	{
		Debug.Log("PhotonStarter: got updated cache! amount = " + cache.Count);
		Battlefield.NetworkFullBattlefieldInfo(cache);
	}

	public void SendBattlefieldUpdate(Hashtable update)
	{
		TryRaiseEvent(31, update, true);
	}

	public void SendVehicleMessage(Hashtable m)
	{
		TryRaiseEvent(32, m, true);
	}

	public void SendEntityMessage(Hashtable m)
	{
		TryRaiseEvent(46, m, true);
	}

	public void SendLocalStatsEvent(Hashtable eventDetails)
	{
		TryRaiseEvent(47, eventDetails, true);
	}

	/// <summary>
	/// Turret targets and destroyed buildings identify map objects by position. Receivers look the
	/// object up with FindMapObject, send it a message that needs no receiver, and log when nothing
	/// matches.
	/// </summary>
	public void SendGunTurretTarget(Vector3 pos, int target)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("g", pos);
		hashtable.Add("t", target);
		TryRaiseEvent(15, hashtable, true);
	}

	private void ReceiveGunTurretTarget(Hashtable gtata)
	{
		Vector3 position = (Vector3)gtata["g"];
		int num = (int)gtata["t"];
		GameObject gameObject = HelicopterLoader.Ref.FindMapObject(position);
		if (gameObject != null)
		{
			gameObject.SendMessage("NetworkReceiveTarget", num, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Debug.Log("Cant find GameObject with position " + position + " for ReceiveGunTurretTarget");
		}
	}

	public void SendBuildingDead(Vector3 pos)
	{
		TryRaiseEvent(5, pos, true);
	}

	private void ReceiveBuildingDead(Vector3 pos)
	{
		GameObject gameObject = HelicopterLoader.Ref.FindMapObject(pos);
		if (gameObject != null)
		{
			gameObject.SendMessage("DeadExternally", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Debug.Log("Cant find GameObject with position " + pos + " for ReceiveBuildingDead");
		}
	}

	public void SendTeamPoints(Hashtable tdata)
	{
		TryRaiseEvent(16, tdata, true);
	}

	public void SendLostEverything(int team)
	{
		TryRaiseEvent(18, team, true);
	}

	public void SendEndBattle(MatchResults matchResults)
	{
		TryRaiseEvent(19, matchResults != null ? MatchResults.ToHashtable(matchResults) : null, true);
	}

	/// <summary>
	/// The round counts travel as text, so 3 and 1 become "3_1"; the event 20 handler splits on '_'
	/// and parses each half.
	/// </summary>
	public void SendClearMap(int rounds1, int rounds2)
	{
		TryRaiseEvent(20, string.Empty + rounds1 + "_" + rounds2, true);
	}

	public void SendIRCMDeploy()
	{
		TryRaiseEvent(7, null, true);
	}

	public void SendSAMLaunch(Hashtable info)
	{
		TryRaiseEvent(6, info, true);
	}

	public void SendATGMLaunch(int atgmId)
	{
		TryRaiseEvent(8, atgmId, true);
	}

	/// <summary>
	/// Only stages the target; ServiceLoop sends it on its next ATGM tick.
	/// </summary>
	public void UpdateATGMControl(Vector3 atgmTarget)
	{
		atgmControl = atgmTarget;
	}

	public void SendATGMDead()
	{
		TryRaiseEvent(25, null, true);
	}

	public void SendATGMHit(int actNr, int atgmId)
	{
		TryRaiseEvent(26, new int[2]
		{
			actNr,
			atgmId
		}, true);
	}

	public void SendTargetArray(RadioSpotter.TargetArray targets)
	{
		TryRaiseEvent(44, targets.ToHashtable(), true);
	}

	public void SendDoorGunnerMessage(Hashtable mes)
	{
		TryRaiseEvent(45, mes, true);
	}

	public void SendHelicopterRefilled(int refillType)
	{
		TryRaiseEvent(27, refillType, true);
	}

	/// <summary>
	/// Every event goes through here, so local mode drops all outgoing events. The flag is passed
	/// as OpRaiseEvent's reliability argument, and null options fall back to the library's
	/// defaults.
	/// </summary>
	private void TryRaiseEvent(byte b, object o, bool t, RaiseEventOptions reo = null)
	{
		if (!localMode)
		{
			OpRaiseEvent(b, o, t, reo);
		}
	}

	/// <summary>
	/// Local mode reports a state derived from localState; otherwise the library's State is
	/// returned.
	/// </summary>
	public ClientState GetState()
	{
		if (localMode)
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
		return base.State;
	}

	/// <summary>
	/// Only Disconnected does any work: it clears room state, notifies the launcher and finishes a
	/// pending reconnect. The two connecting and disconnecting states listed above it do nothing,
	/// and all other states return.
	/// </summary>
	private void OnStateChanged(ClientState clientState)
	{
		Debug.Log("PHOTON: state changed to " + clientState + " ms = " + MasterServerAddress + " gs = " + CurrentServerAddress);
		switch (clientState)
		{
		default:
			return;
		case ClientState.ConnectingToMasterserver:
			break;
		case ClientState.DisconnectingFromGameserver:
			break;
		case ClientState.Disconnected:
			RoomLeft();
            launcher.GotDisconnected();
			if (reconnectPending)
			{
				reconnectPending = false;
				PhotonReconnect();
			}
            break;
		}
	}

	/// <summary>
	/// Drives all networking and must be called regularly. It first drains every incoming command,
	/// which runs OnEvent and OnOperationResponse. While joined online, it stages sends according
	/// to the ticker, then flushes everything with a single SendOutgoingCommands. With input and
	/// position staged, five calls send control on ticks 0, 2 and 4 and position on ticks 1 and 3.
	/// Because tick 4 wraps to 0, two control sends come back to back.
	/// </summary>
	public void ServiceLoop()
	{
		if (!connectionDone)
		{
			return;
		}
		while (loadBalancingPeer.DispatchIncomingCommands()) { }
		if (!localMode && State == ClientState.Joined)
		{
			if (ticker == 0 || ticker == 2 || ticker == 4)
			{
				if (latestInput != null)
				{
					SendControl();
				}
				else
				{
					RequestControl();
				}
			}
			if (ticker == 1 || ticker == 3)
			{
				if (latestPosition != null)
				{
					SendPosition();
				}
				else
				{
					RequestPosition();
				}
			}
			// ATGM steering goes out on ticks 2 and 4, at most twice per five calls, and only the
			// latest staged target is sent.
			if (atgmControl != Vector3.zero && (ticker == 2 || ticker == 4))
			{
				TryRaiseEvent(9, atgmControl, true);
				atgmControl = Vector3.zero;
			}
			// Once every 25 calls, the current round-trip time is published as player property
			// "p". Receivers add it to their own round-trip time when estimating a sender's
			// latency.
			if (longticker == 24)
			{
				var hashtable = new Hashtable();
				hashtable.Add("p", loadBalancingPeer.RoundTripTime);
				LocalPlayer.SetCustomProperties(hashtable);
			}
			// Only the master client rebuilds the team lists, and at most once every 5 seconds.
			if (Time.time > nextTimeUpdateTeamStatus && IsLowestActorId())
			{
				nextTimeUpdateTeamStatus = Time.time + 5f;
				UpdateTeamStatus();
			}
		}
		// Only control and position payloads are counted, and exceeding 1200 bytes only produces a
		// log line.
		if (totalBytesSent > 1200)
		{
			Debug.Log("TOTAL BYTES TO SEND MORE THEN 1200 IN ONE DATAGRAM at ticker = " + ticker + " bytes = " + totalBytesSent);
		}
		ticker++;
		if (ticker > 4)
		{
			ticker = 0;
		}
		longticker++;
		if (longticker > 24)
		{
			longticker = 0;
		}
		loadBalancingPeer.SendOutgoingCommands();
		if (Time.time > lastTimeSend + 3f)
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
	/// Control is sent as event 23 with the reliability flag false. RequestControl sends the same
	/// code with no payload.
	/// </summary>
	private void SendControl()
	{
		byte[] array = Helicopters.PhotonSerializer.EncodeControl(latestInput);
		totalBytesSent += array.Length;
		TryRaiseEvent(23, array, false);
	}

	/// <summary>
	/// ToFloat is called before encoding. The same staged object is encoded again on every position
	/// tick until a new one replaces it. Positions are sent reliably.
	/// </summary>
	private void SendPosition()
	{
		latestPosition.ToFloat();
		byte[] array = Helicopters.PhotonSerializer.EncodePosition(latestPosition);
		totalBytesSent += array.Length;
		TryRaiseEvent(21, array, true);
	}

	private void RequestControl()
	{
		TryRaiseEvent(23, null, false);
	}

	private void RequestPosition()
	{
		TryRaiseEvent(21, null, true);
	}

	/// <summary>
	/// Rebuilds the team name lists from each player's "t" property: 1 means team one and any other
	/// value team two. CombatStatistics names are preferred, falling back to the player's Name. The
	/// room's t1 and t2 are rewritten only when a name is missing on either side of either team.
	/// Order alone never triggers a write. Example: t1 holds {A} while team-1 players are {A, B}; B
	/// is missing, so both lists are replaced.
	/// </summary>
	private void UpdateTeamStatus()
	{
		if (localMode
            || CurrentRoom == null 
            || CurrentRoom.Players == null 
            || CurrentRoom.Players.Count == 0)
		{
			return;
		}
		List<string> players = new List<string>();
		List<string> players2 = new List<string>();
		foreach (Player value in CurrentRoom.Players.Values)
		{
			string name = CombatStatistics.GetName(value.ID);
			if (name == string.Empty)
			{
				name = value.Name;
			}
			// Every player must have an int "t" property, or the cast fails; the create and join
			// paths set it before entering a room.
			int num = (int)value.CustomProperties["t"];
			if (num == 1)
			{
				players.Add(name);
			}
			else
			{
				players2.Add(name);
			}
		}
		List<string> existingTeam = new List<string>();
		if (CurrentRoom.CustomProperties.ContainsKey(LOBBY_PROPERTY_TEAM1) && CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM1] != null)
		{
			existingTeam.AddRange((string[])CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM1]);
		}
		List<string> existingTeam2 = new List<string>();
		if (CurrentRoom.CustomProperties.ContainsKey(LOBBY_PROPERTY_TEAM2) && CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM2] != null)
		{
			existingTeam2.AddRange((string[])CurrentRoom.CustomProperties[LOBBY_PROPERTY_TEAM2]);
		}
		if (players.Exists((string name) => !existingTeam.Contains(name)) || existingTeam.Exists((string name) => !players.Contains(name)) || players2.Exists((string name) => !existingTeam2.Contains(name)) || existingTeam2.Exists((string name) => !players2.Contains(name)))
		{
			var hashtable = new Hashtable();
			string[] value2 = players.ToArray();
			string[] value3 = players2.ToArray();
			hashtable.Add(LOBBY_PROPERTY_TEAM1, value2);
			hashtable.Add(LOBBY_PROPERTY_TEAM2, value3);
			CurrentRoom.SetCustomProperties(hashtable);
		}
	}

	/// <summary>
	/// Publishes the remaining time as room property "timer", cut to whole seconds (59.9 becomes
	/// 59). Zero or negative values are logged and not sent.
	/// </summary>
	public void UpdateFinishTimer(float seconds)
	{
		if (localMode)
		{
			return;
		}
		if (seconds <= 0f)
		{
			Debug.LogError("PhotonStarter.UpdateFinishTimer is <= 0!");
			return;
		}
		int value = (int)seconds;
		var hashtable = new Hashtable();
		hashtable.Add("timer", value);
		CurrentRoom.SetCustomProperties(hashtable);
	}

	/// <summary>
	/// The sender's actor number comes from parameter 254 and stays -1 if that parameter is absent.
	/// The base call runs first so the library's room and player bookkeeping is up to date before
	/// the cases below read CurrentRoom.Players. Game events read their payload from parameter 245.
	/// </summary>
	public override void OnEvent(EventData eventData)
	{
		int actorNr = -1;
		if (eventData.Parameters.TryGetValue(254, out var value))
		{
			actorNr = (int)value;
		}
		base.OnEvent(eventData);
		Hashtable parameters;
		switch (eventData.Code)
		{
		// Chat text sits at parameter 200. The channel at 199 is optional and is passed as an
		// empty string when absent.
		case 200:
			string text = (string)eventData.Parameters[200];
			string additionalChatChannel = string.Empty;
			if (eventData.Parameters.ContainsKey(199))
			{
				additionalChatChannel = (string)eventData.Parameters[199];
			}
			launcher.ChatMessageReceived(text, additionalChatChannel);
			break;
		case 171:
			HandleDiscordApiResponse((Dictionary<byte, object>)eventData.Parameters);
			break;
		case 172:
			HandlePlayerProfilesUpdate((Hashtable)(eventData.Parameters[0]));
			break;
		case 196:
			launcher.OnPregameDetailsUpdate((string)eventData.Parameters[196], (Hashtable)eventData.Parameters[197]);
			break;
		case 197:
		{
			string pregameID4 = (string)eventData.Parameters[196];
			string playerId3 = (string)eventData.Parameters[195];
			Hashtable playerInfo3 = (Hashtable)eventData.Parameters[194];
			launcher.OnPregameUpdateProfile(pregameID4, playerId3, playerInfo3);
			break;
		}
		case 195:
		{
			string pregameID3 = (string)eventData.Parameters[196];
			string playerId2 = (string)eventData.Parameters[195];
			launcher.OnPregameKick(pregameID3, playerId2);
			break;
		}
		case 194:
		{
			string pregameID2 = (string)eventData.Parameters[196];
			launcher.OnPregameStart(pregameID2);
			break;
		}
		// Both pairs only refresh the launcher from lists the library maintains.
		case 198:
		case 199:
			launcher.OnPregameListUpdate(PregameDict);
			break;
		case 229:
		case 230:
			launcher.OnRoomListUpdate(RoomInfoList);
			break;
		case 226:
			break;
		case 253:
			break;
		// Join event. The joining player's "t" must be present; a missing "a" shows as "someone".
		// When the joiner is the local player, room settings are applied and the launcher is told.
		// When it is someone else, the master sends that actor the battlefield cache. In both
		// cases the master refreshes the team lists.
		case 255:
		{
			int value2 = (int)CurrentRoom.Players[actorNr].CustomProperties["t"];
			string value3 = CurrentRoom.Players[actorNr].CustomProperties.ContainsKey("a") ? ((string)CurrentRoom.Players[actorNr].CustomProperties["a"]) : "someone";
			if (actorNr == LocalPlayer.ID)
			{
				Debug.Log("PhotonStarter: WE joined the room " + CurrentRoom.Name + " lobby props: " + CurrentRoom.PropsListedInLobby + " size = " + CurrentRoom.MaxPlayers + " customprops(map) = " + CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP] + " s=" + CurrentRoom.CustomProperties["s"]);
				// Coop and PvP settings are rebuilt from room properties "c" and "p", so a joining
				// player uses the creator's settings instead of local ones.
				if (CurrentRoom.CustomProperties.ContainsKey("c") && CurrentRoom.CustomProperties["c"] != null)
				{
					PlayerData.UseSandboxSettings(new PlayerData.SandboxMissionSettings((string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP], (string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MODE], (int[])CurrentRoom.CustomProperties["c"]));
					Debug.Log("PhotonStarter: room is coop one, settings are set from network, tasks = " + PlayerData.SandboxSettings.TotalTasks + ", concurrent = " + PlayerData.SandboxSettings.ConcurrentTasks + ", difficulty = " + PlayerData.SandboxSettings.Difficulty);
				}
				if (CurrentRoom.CustomProperties.ContainsKey("p") && CurrentRoom.CustomProperties["p"] != null)
				{
					PlayerData.UsePvPSettings(new PlayerData.PvPMissionSettings((string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP], (string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MODE], (int[])CurrentRoom.CustomProperties["p"]));
					Debug.Log("PhotonStarter: room is PvP one, settings are set from network, side size = " + PlayerData.PvPSettings.SideAmount);
				}
				launcher.WeJoinedRoom(CurrentRoom.Name, (string)CurrentRoom.CustomProperties[LOBBY_PROPERTY_MAP], new List<int>((int[])CurrentRoom.CustomProperties["g"]), value2);
				// Everyone already in the room is registered with CombatStatistics under their "a"
				// property.
				foreach (Player value6 in CurrentRoom.Players.Values)
				{
					CombatStatistics.PlayerJoined(value6.ID, (string)value6.CustomProperties["a"]);
				}
				CombatStatistics.PlayerSteamId(LocalPlayer.ID, launcher.GetSteamIdString());
				SetNickname(launcher.GetNickname());
			}
			else
			{
				launcher.SomeoneJoinedRoom(CurrentRoom.Name, value2);
				CombatStatistics.PlayerJoined(actorNr, value3);
				if (IsLowestActorId())
				{
					SendCacheTo(actorNr);
				}
			}
			if (IsLowestActorId())
			{
				UpdateTeamStatus();
			}
			if (IngameHUD.Ref != null)
			{
				IngameHUD.Ref.Frags.AddJoinedMessage(actorNr);
			}
			break;
		}
		case 254:
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("PhotonStarter: room left by " + actorNr);
			}
			if (IngameHUD.Ref != null)
			{
				IngameHUD.Ref.Frags.AddPlayerLeft(actorNr);
			}
			RoomLeftBy(actorNr);
			CombatStatistics.PlayerLeave(actorNr);
			if (IsLowestActorId())
			{
				UpdateTeamStatus();
			}
			break;
		// A payload under 245 creates a remote helicopter. A 245 key holding null creates nothing.
		// A missing 245 means the sender removed its cached event 0.
		case 0:
			if (!(eventData.Parameters != null))
			{
				break;
			}
			if (eventData.Parameters.ContainsKey(245))
			{
				object obj2 = eventData.Parameters[245];
				if (obj2 != null)
				{
					if (GameSettings.DebugModeBool)
					{
						Debug.Log("PhotonStarter: new helicopter " + actorNr + " in the room!");
					}
					CreateNewHelicopter(actorNr, new Helicopters.PhotonInitialData((Hashtable)obj2));
				}
				else if (GameSettings.DebugModeBool)
				{
					Debug.Log("PhotonStarter: new helicopter " + actorNr + " with no content in the room!");
				}
			}
			else if (GameSettings.DebugModeBool)
			{
				Debug.Log("PhotonStarter: Helicopter from " + actorNr + " cleared cache!");
			}
			break;
		// Events 1 and 22 carry a single position and a batch of positions. Batches are keyed by
		// actor number, and unknown actors are logged and skipped.
		case 1:
			if (remotePlayers.ContainsKey(actorNr))
			{
				remotePlayers[actorNr].PositionUpdate(Helicopters.PhotonSerializer.DecodePosition((byte[])eventData.Parameters[245]));
			}
			break;
		case 22:
			parameters = (Hashtable)eventData.Parameters[245];
			foreach (DictionaryEntry item2 in parameters)
			{
				if (!remotePlayers.ContainsKey((int)item2.Key))
				{
					Debug.LogError("EV_RECEIVE_POSITIONS for " + (int)item2.Key + " which is not found");
				}
				else
				{
					remotePlayers[(int)item2.Key].PositionUpdate(Helicopters.PhotonSerializer.DecodePosition((byte[])item2.Value));
				}
			}
			break;
		// Latency in seconds is the sender's published round-trip ms (50 if it has published none)
		// plus our own round-trip time, divided by 1000. For example, 80 and 40 give 0.12 s. Event
		// 8 uses the same formula.
		case 2:
			if (remotePlayers.ContainsKey(actorNr))
			{
				Helicopters.HeliControl input = Helicopters.PhotonSerializer.DecodeControl((byte[])eventData.Parameters[245]);
				int num = 50;
				if (CurrentRoom.GetPlayer(actorNr).CustomProperties.ContainsKey("p"))
				{
					num = (int)CurrentRoom.GetPlayer(actorNr).CustomProperties["p"];
				}
				float latency = (float)(num + loadBalancingPeer.RoundTripTime) / 1000f;
				remotePlayers[actorNr].ControlsUpdate(input, latency);
			}
			break;
		case 24:
		{
			parameters = (Hashtable)eventData.Parameters[245];
			foreach (DictionaryEntry item3 in parameters)
			{
				if (!remotePlayers.ContainsKey((int)item3.Key))
				{
					Debug.LogError("EV_RECEIVE_CONTROLS for " + (int)item3.Key + " which is not found");
					continue;
				}
				Helicopters.HeliControl input2 = Helicopters.PhotonSerializer.DecodeControl((byte[])item3.Value);
				int num2 = 50;
				if (CurrentRoom.GetPlayer((int)item3.Key).CustomProperties.ContainsKey("p"))
				{
					num2 = (int)CurrentRoom.GetPlayer((int)item3.Key).CustomProperties["p"];
				}
				float latency2 = (float)(num2 + loadBalancingPeer.RoundTripTime) / 1000f;
				remotePlayers[(int)item3.Key].ControlsUpdate(input2, latency2);
			}
			break;
		}
		case 3:
			break;
		// The hit confirmation is marked friendly from the sending actor's team.
		case 30:
			IngameHUD.Ref.HitConfirmed(IsFriendly(actorNr));
			break;
		case 38:
			if (remotePlayers.ContainsKey(actorNr))
			{
				int[] array = (int[])eventData.Parameters[245];
				remotePlayers[actorNr].HitSmoke(array[0], array[1]);
			}
			break;
		// A payload means the sender cleared its helicopter; no payload means it died. Both paths
		// remove the remote entry.
		case 4:
			if (eventData != null && eventData.Parameters != null && eventData.Parameters.ContainsKey(245))
			{
				ClearedInTheRoom(actorNr);
			}
			else
			{
				DeadInTheRoom(actorNr);
			}
			break;
		// SendLogDeath raises this for the local player, so the sender is the victim. Developer
		// status is therefore read from the sender's "s" property, with "0" when it is missing.
		case 29:
		{
			Hashtable hashtable = (Hashtable)eventData.Parameters[245];
			string value4 = "0";
			if (CurrentRoom.Players[actorNr].CustomProperties.ContainsKey("s"))
			{
				value4 = (string)CurrentRoom.Players[actorNr].CustomProperties["s"];
			}
			bool victIsDev = developerList.Contains(value4);
			KillerData data2 = new KillerData
			{
				KillerID = (int)hashtable["k"],
				ShotFromGround = (bool)hashtable["ground"],
				DoorGunner = (bool)hashtable["dg"],
				VictimIsDev = victIsDev
			};
			ProcessDeathLog(data2, (int)hashtable["v"]);
			break;
		}
		case 5:
			ReceiveBuildingDead((Vector3)eventData.Parameters[245]);
			break;
		case 6:
			HelicopterLoader.Ref.LoadSAM((Hashtable)eventData.Parameters[245]);
			break;
		case 7:
			remotePlayers[actorNr].NetworkIRCMDeploy();
			break;
        case 8:
            int rstate = (int)eventData.Parameters[245];
			int value5 = 50;
			if (CurrentRoom.GetPlayer(actorNr).CustomProperties.ContainsKey("p"))
			{
				value5 = (int)CurrentRoom.GetPlayer(actorNr).CustomProperties["p"];
			}
			float latency3 = (float)(value5 + loadBalancingPeer.RoundTripTime) / 1000f;
            remotePlayers[actorNr].NetworkATGMDeploy(rstate, latency3);
			break;
		case 9:
			remotePlayers[actorNr].NetworkATGMControl((Vector3)eventData.Parameters[245]);
			break;
		case 25:
			remotePlayers[actorNr].NetworkATGMDead();
			break;
		// Payload is [target actor, ATGM id]. If we are the target, the local helicopter registers
		// the hit; a remote target only has that actor's ATGM ended.
		case 26:
		{
			int[] array2 = (int[])eventData.Parameters[245];
			int num3 = array2[0];
			int atgmId = array2[1];
			if (LocalPlayer.ID == num3)
			{
				if (plh != null)
				{
					plh.NetworkATGMHit(atgmId);
				}
			}
			else if (remotePlayers.ContainsKey(num3))
			{
				remotePlayers[num3].NetworkATGMDead();
			}
			break;
		}
		case 27:
			if (remotePlayers.ContainsKey(actorNr))
			{
				int state = (int)eventData.Parameters[245];
				remotePlayers[actorNr].NetworkHelicopterRefilled(state);
			}
			break;
		// Same difficulty handling as the sender's own path in PhotomRoomIsAGo.
		case 11:
			difficulty = (int)eventData.Parameters[245];
			if (plh != null)
			{
				((Component)plh).gameObject.SendMessage("SetGameDifficulty", this.difficulty);
			}
			break;
		case 15:
		{
			Hashtable gtata = (Hashtable)eventData.Parameters[245];
			ReceiveGunTurretTarget(gtata);
			break;
		}
		case 16:
			Battlefield.ReceiveTeamPointsUpdate((Hashtable)eventData.Parameters[245]);
			break;
		// Public messages are always shown. Team messages are shown only when the sender's team
		// equals ours. The developer flag needs both key 7 and the sender's Steam id in
		// developerList.
		case 17:
		{
			Hashtable hashtable9 = (Hashtable)eventData.Parameters[245];
			bool teamMessage = hashtable9.ContainsKey(2);
			int num9 = (int)hashtable9[3];
			bool flag = PlayerData.CurrentTeam == num9;
			bool teamMessageWasSent = teamMessage && flag;
			if (!teamMessage || teamMessageWasSent)
			{
				string value7 = (string)hashtable9[0];
				string text2 = (string)hashtable9[1];
				bool flag2 = hashtable9.ContainsKey(7) && developerList.Contains((string)CurrentRoom.Players[actorNr].CustomProperties["s"]);
				launcher.CombatMessageReceived(value7, text2, flag, teamMessageWasSent, flag2);
			}
			break;
		}
		case 19:
		{
			Hashtable data = (Hashtable)eventData.Parameters[245];
			MatchResults results = MatchResults.FromHashtable(data);
			launcher.EndBattle(results);
			break;
		}
		// A half that fails to parse becomes 0.
		case 20:
		{
			string text3 = (string)eventData.Parameters[245];
			string s = text3.Split('_')[0];
			string s2 = text3.Split('_')[1];
			int result = 0;
			int result2 = 0;
			int.TryParse(s, out result);
			int.TryParse(s2, out result2);
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("Got clear map from network, rounds = " + result + " : " + result2);
			}
			launcher.ClearMap(result, result2);
			break;
		}
		// Only the master client's cache is applied; a cache from anyone else is logged and
		// ignored.
		case 28:
			if (actorNr == CurrentRoom.MasterClientId)
			{
				Debug.Log("PhotonStarter got Constants.EV_CACHE_UPDATE at " + Time.time);
				Hashtable cache = (Hashtable)eventData.Parameters[245];
				UpdateCache(cache);
			}
			else
			{
				Debug.LogError("PhotonStarter got Constants.EV_CACHE_UPDATE from " + actorNr + " at " + Time.time);
			}
			break;
		case 31:
		{
			Hashtable update = (Hashtable)eventData.Parameters[245];
			Battlefield.ReceiveBattlefieldUpdate(update);
			break;
		}
		case 32:
		{
			Hashtable vehicularMessage = (Hashtable)eventData.Parameters[245];
			Battlefield.ReceiveVehicularMessage(vehicularMessage);
			break;
		}
		// Runs on the master for a helipad request: it picks the pad, broadcasts event 35 so the
		// others reserve it, and answers the requester alone with event 34.
		case 33:
		{
			Hashtable hashtable2 = (Hashtable)eventData.Parameters[245];
			Vector3 vector = BaseHelipad.HelipadToTake((Vector3)hashtable2["p"], (int)hashtable2["t"]);
			Hashtable hashtable6 = new Hashtable();
			hashtable6.Add("p", vector);
			TryRaiseEvent(35, hashtable6, true);
			TryRaiseEvent(34, hashtable6, true, new RaiseEventOptions
			{
				TargetActors = new int[1]
				{
					actorNr
				}
			});
			break;
		}
		case 34:
		{
			Hashtable hashtable4 = (Hashtable)eventData.Parameters[245];
			HelicopterLoader.Ref.ApprovedHelipadPosition((Vector3)hashtable4["p"]);
			break;
		}
		case 35:
		{
			Hashtable hashtable3 = (Hashtable)eventData.Parameters[245];
			BaseHelipad.ReserveHelipad((Vector3)hashtable3["p"]);
			break;
		}
		// The master counts the strike. Other clients only show a warning, and only if they are
		// the teamkiller.
		case 36:
		{
			int num2 = (int)eventData.Parameters[245];
			if (IsLowestActorId())
			{
				ProcessTeamkillStrike(num2);
			}
			else
			{
				ShowTeamkillStrike(num2);
			}
			break;
		}
		// Kicks are obeyed only when they come from the master client.
		case 37:
		{
			int num4 = (int)eventData.Parameters[245];
			if (actorNr == CurrentRoom.MasterClientId)
			{
				ProcessTeamkillKick(num4);
			}
			else
			{
				Debug.LogError("PhotonStarter got teamkill kick from " + actorNr + " at " + Time.time);
			}
			break;
		}
		case 39:
		{
			PingData pingData = PingData.Deserialize(eventData.Parameters[245]);
			Singleton<PingsManager>.Instance.ReceivePing(pingData);
			break;
		}
		case 40:
		{
			int weaponID = (int)eventData.Parameters[245];
			remotePlayers[actorNr].NetworkWeaponSwitch(weaponID);
			break;
		}
		case 41:
		{
			DynamicTurretData data;
			data = DynamicTurretData.Deserialize(eventData.Parameters[245]);
			Singleton<MatchLogic>.Instance.DynamicTurretsManager.SpawnTurretNetwork(data);
			break;
		}
		case 42:
            Hashtable l1 = (Hashtable)eventData.Parameters[245];
			Singleton<MatchLogic>.Instance.DynamicTurretsManager.DespawnTurretNetwork((Vector3)l1["id"], (int[])l1["war"]);
			break;
		case 43:
			MortarStrikeData md = MortarStrikeData.Deserialize(eventData.Parameters[245]);
			Singleton<MatchLogic>.Instance.MortarsController.ShootMortarsNetwork(md);
			break;
		case 44:
			if (plh != null && eventData.Parameters[245] != null)
			{
				plh.ReceiveSpottedTargets(new RadioSpotter.TargetArray((Hashtable)eventData.Parameters[245]), actorNr);
			}
			break;
		case 45:
		{
			Hashtable message = (Hashtable)eventData.Parameters[245];
			if (remotePlayers.ContainsKey(actorNr))
			{
				remotePlayers[actorNr].ReceiveDoorGunnerMessage(message);
			}
			break;
		}
		case 46:
			Hashtable entityMessage = (Hashtable)eventData.Parameters[245];
			NetworkEntityBehaviour.RouteNetworkMessage(entityMessage);
			break;
		case 48:
			int[] receivedAward = (int[])eventData.Parameters[245];
			CombatLog.ReceiveAward(receivedAward);
			break;
		case 49:
			int[] receivedReward = (int[])eventData.Parameters[245];
			CombatLog.ReceiveReward(receivedReward);
			break;
		case 50:
			var items = (Hashtable)eventData.Parameters[0];
			CombatLog.SteamItemsReceived(items);
			break;
		default:
			Debug.LogWarning("Unsupported event id: " + eventData.Code);
			break;
		}
	}

	/// <summary>
	/// The base call runs first. The return code is cast to the server's error enum for every case
	/// below.
	/// </summary>
	public override void OnOperationResponse(OperationResponse operationResponse)
	{
		base.OnOperationResponse(operationResponse);
		ServerCommon.Operations.ErrorCode returnCode = (ServerCommon.Operations.ErrorCode)operationResponse.ReturnCode;
		switch ((ServerCommon.Operations.OperationCode)operationResponse.OperationCode)
		{
		case ServerCommon.Operations.OperationCode.LobbyChatMessage:
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("OperationResponse for OP_LOBBY_CHAT_MESSAGE, returnCode = " + returnCode);
			}
			break;
		// Ok, custom-auth failure, expired ticket and invalid authentication each reach the
		// launcher; any other code is only logged.
		case ServerCommon.Operations.OperationCode.Authenticate:
			Debug.Log("OnOperationResponse: OperationCode.Authenticate, returnCode = " + returnCode);
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				Debug.Log("OnOperationResponse: OperationCode.Authenticate is a success!");
				launcher.AuthenthicateSuccess();
			}
			else if (returnCode == ServerCommon.Operations.ErrorCode.CustomAuthenticationFailed)
			{
				Debug.Log("OnOperationResponse: OperationCode.Authenticate FAILED!");
				launcher.AuthenthicateFailed();
			}
			else if (returnCode == ServerCommon.Operations.ErrorCode.AuthenticationTicketExpired)
			{
				Debug.Log("OnOperationResponse: OperationCode.Authenticate Ticket FAILED!");
				launcher.AuthenthicateFailed();
			}
            else if (returnCode == ServerCommon.Operations.ErrorCode.InvalidAuthentication)
            {
                Debug.Log("OnOperationResponse: OperationCode.Authenticate Version Check FAILED!");
                launcher.AuthenthicateVersionFailed();
            }
            break;
		case ServerCommon.Operations.OperationCode.JoinLobby:
			break;
		case ServerCommon.Operations.OperationCode.Leave:
			RoomLeft();
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("WE left the room");
			}
			launcher.WeLeftRoom(false);
			break;
		// A failed create or join pregame calls OnPregameLeft, the same as leaving.
		case ServerCommon.Operations.OperationCode.CreatePregame:
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				string pID = (string)operationResponse.Parameters[(byte)1];
				launcher.OnPregameCreated(pID);
			}
			else
			{
				Debug.LogFormat("PhotonStarter.OperationResponse for OperationCode.CreatePregame {0}: returnCode = {1}, message = {2}", new object[]
				{
					operationResponse.OperationCode,
					operationResponse.ReturnCode,
					operationResponse.DebugMessage
				});
				launcher.OnPregameLeft();
			}
			break;
		case ServerCommon.Operations.OperationCode.JoinPregame:
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				string pID = (string)operationResponse.Parameters[1];
				launcher.OnPregameJoined(pID);
			}
			else
			{
				Debug.LogFormat("PhotonStarter.OperationResponse for OperationCode.JoinPregame {0}: returnCode = {1}, message = {2}", new object[]
				{
					operationResponse.OperationCode,
					operationResponse.ReturnCode,
					operationResponse.DebugMessage
				});
				launcher.OnPregameLeft();
			}
			break;
		case ServerCommon.Operations.OperationCode.LeavePregame:
			launcher.OnPregameLeft();
			break;
		case ServerCommon.Operations.OperationCode.PregameAction:
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				launcher.OnPregameActionSucceed();
			}
			else
			{
				Debug.LogFormat("PhotonStarter.OperationResponse: couldnt perform OperationCode.PregameAction, returnCode = {0}, message = {1}", new object[]
				{
					returnCode,
					operationResponse.DebugMessage
				});
			}
			break;
		// Success for create or join only logs; the room itself is set up when join event 255
		// arrives. Failure tells the launcher.
		case ServerCommon.Operations.OperationCode.CreateGame:
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				if (GameSettings.DebugModeBool)
				{
					Debug.Log("Created room!");
				}
			}
			else
			{
				Debug.Log("Couldnt create game, error code = " + returnCode + " debug = " + operationResponse.DebugMessage);
				launcher.RoomFailed();
			}
			break;
		case ServerCommon.Operations.OperationCode.LobbyReserveSlot:
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				if (GameSettings.DebugModeBool)
				{
					Debug.Log("Joined room succesfully!");
				}
				ReserveSlotDone();
			}
			else
			{
				Debug.Log("Couldnt reserve slot, error code = " + returnCode + " debug = " + operationResponse.DebugMessage);
				ReserveSlotFailed();
			}
			break;
		case ServerCommon.Operations.OperationCode.JoinGame:
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				if (GameSettings.DebugModeBool)
				{
					Debug.Log("Joined room succesfully!");
				}
			}
			else
			{
				Debug.Log("Couldnt join game, error code = " + returnCode + " debug = " + operationResponse.DebugMessage);
				launcher.RoomFailed();
			}
			break;
		case ServerCommon.Operations.OperationCode.CallDiscordAPI:
			Debug.Log("Server discord api response: " + returnCode + ", " + operationResponse.DebugMessage);
			break;
		// Optional parameter 1 flags a new rank, which the combat log and the battle result view
		// both show.
		case ServerCommon.Operations.OperationCode.LobbyGetUserProfile:
			if (returnCode == ServerCommon.Operations.ErrorCode.Ok)
			{
				RecieveUserProfile((string)operationResponse.Parameters[0]);
				if (operationResponse.Parameters.ContainsKey(1))
				{
					bool flag = (bool)operationResponse.Parameters[(byte)1];
					if (flag)
					{
						CombatLog.NewRankAcquired();
                        BattleResultGUI.Instance.NewRankAcquired();
                    }
				}
			}
			else
			{
				Debug.LogError("Can't get steam profile, error code: " + returnCode + " debug = " + operationResponse.DebugMessage);
			}
			break;
		case ServerCommon.Operations.OperationCode.LobbyEquipHelmets:
			RecieveEquipHelmetsResult(operationResponse);
			break;
		case ServerCommon.Operations.OperationCode.LobbyBuyProgressItem:
			RecieveBuyProgressItemResults(operationResponse);
			break;
		case ServerCommon.Operations.OperationCode.LobbyGetProgressItemsTree:
			RecieveProgressTreeResults(operationResponse);
			break;
		case ServerCommon.Operations.OperationCode.LobbyFavouriteAwards:
			Debug.Log("PhotonStarter.OnOperationResponse LobbyFavouriteAwards result = " + returnCode + " success = " + (returnCode == ServerCommon.Operations.ErrorCode.Ok));
			RecieveUserProfile((string)operationResponse.Parameters[(byte)0]);
			break;
		}
	}

	public override void OnStatusChanged(StatusCode statusCode)
	{
		base.OnStatusChanged(statusCode);
	}

	/// <summary>
	/// Records statistics first, then loads the remote helicopter. Dictionary.Add throws if this
	/// actor already has an entry, so an earlier one must be removed through event 4, a leave or
	/// RoomLeft first.
	/// </summary>
	private void CreateNewHelicopter(int actorNr, Helicopters.PhotonInitialData pid)
	{
		string text = pid.modelname;
		CombatStatistics.PlayerNameUpdate(actorNr, pid.playerName);
		CombatStatistics.PlayerSortie(actorNr, GameData.GetHelicopterName(text, pid.armament), pid.team, text);
		PhotonRemoteHelicopter photonRemoteHelicopter = HelicopterLoader.Ref.LoadRemoteHelicopter(text, pid, this);
		photonRemoteHelicopter.ActorNr(actorNr, pid.playerName);
		remotePlayers.Add(actorNr, photonRemoteHelicopter);
	}

	/// <summary>
	/// Both removal paths index remotePlayers directly, so the actor must already have an entry.
	/// </summary>
	private void DeadInTheRoom(int actorNr)
	{
		remotePlayers[actorNr].Die();
		remotePlayers.Remove(actorNr);
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("PhotonStarter remote helicopter " + actorNr + " is dead");
		}
	}

	private void ClearedInTheRoom(int actorNr)
	{
		remotePlayers[actorNr].DieByClearing();
		remotePlayers.Remove(actorNr);
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("PhotonStarter remote helicopter " + actorNr + " is cleared");
		}
	}

	/// <summary>
	/// Credits the frag in statistics. A combat log entry is added only when the local player is
	/// the killer, and the health value is -1 when there is no local helicopter. The notification
	/// fires for every death.
	/// </summary>
	private void ProcessDeathLog(KillerData data, int victim)
	{
		CombatStatistics.PlayerFrag(victim, data);
		if (data.KillerID == LocalPlayerId())
		{
            CombatLog.AddEvent(new CombatLog.FragHelicopter(
                CombatStatistics.GetLastTeam(victim),
                CombatStatistics.GetModel(victim),
                (plh != null) ? plh.GetHealthPercent() : -1.0f,
                data.DoorGunner,
                data.ShotFromGround));
        }

        BattlefieldNotificationCenter.Instance.PlayerWasKilled.Invoke(victim, data);
	}

	/// <summary>
	/// Resets everything tied to a room. It is called on the Leave response, on a local leave and
	/// on disconnect.
	/// </summary>
	private void RoomLeft()
	{
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("room left");
		}
		remotePlayers.Clear();
		latestInput = null;
		latestPosition = null;
		if (HelicopterLoader.Ref != null)
		{
			HelicopterLoader.Ref.ClearLoaded();
		}
		mi8taken = false;
		mi24taken = false;
		ka52taken = false;
	}

	/// <summary>
	/// Actors without a helicopter are skipped, but the launcher is still told that someone left.
	/// </summary>
	private void RoomLeftBy(int actorNr)
	{
		if (remotePlayers.ContainsKey(actorNr))
		{
			remotePlayers[actorNr].LeftRoom();
			remotePlayers.Remove(actorNr);
		}
		PhotonLauncher.Ref.SomeoneLeftRoom(CurrentRoom.Name);
	}

	/// <summary>
	/// Keeps per-Steam-id strike counts in room property "k" and writes the whole table back after
	/// each increment. Players without "s" are not counted. Example: a fourth strike raises the
	/// count to 4, which meets the limit, so event 37 goes out and the kick is also processed
	/// locally.
	/// </summary>
	private void ProcessTeamkillStrike(int teamkillerId)
	{
		if (localMode)
		{
			return;
		}
		string text = string.Empty;
		if (CurrentRoom.Players.ContainsKey(teamkillerId) && CurrentRoom.Players[teamkillerId].CustomProperties.ContainsKey("s"))
		{
			text = (string)CurrentRoom.Players[teamkillerId].CustomProperties["s"];
		}
		if (text == string.Empty)
		{
			Debug.Log("PhotonStarter cant find steamId for teamkillerId = " + teamkillerId);
			return;
		}
		Hashtable hashtable;
		if (CurrentRoom.CustomProperties.ContainsKey("k"))
		{
			hashtable = (Hashtable)CurrentRoom.CustomProperties["k"];
		}
		else
		{
			hashtable = new Hashtable();
		}
		if (hashtable.ContainsKey(text))
		{
			hashtable[text] = (int)hashtable[text] + 1;
		}
		else
		{
			hashtable.Add(text, 1);
		}
		Hashtable hashtable2 = new Hashtable();
		hashtable2.Add("k", hashtable);
		CurrentRoom.SetCustomProperties(hashtable2);
		ShowTeamkillStrike(teamkillerId);
		if ((int)hashtable[text] >= 4)
		{
			TryRaiseEvent(37, teamkillerId, true);
			ProcessTeamkillKick(teamkillerId);
		}
	}

	public void SendMapPing(PingData pingData)
	{
		TryRaiseEvent(39, PingData.Serialize(pingData), true);
	}

	public void SendWeaponSwitch(int newWeaponID)
	{
		TryRaiseEvent(40, newWeaponID, true);
	}

	public void SendTurretSpawn(DynamicTurretData turretData)
	{
		TryRaiseEvent(41, DynamicTurretData.Serialize(turretData), true);
	}

	public void SendTurretDespawn(Vector3 turretID, int[] warriorIDs)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("id", turretID);
		hashtable.Add("war", warriorIDs);
		TryRaiseEvent(42, hashtable, true);
	}

	public void SendMortarStrike(MortarStrikeData strikeData)
	{
		TryRaiseEvent(43, MortarStrikeData.Serialize(strikeData), true);
	}

	/// <summary>
	/// If we are the player being kicked, we leave the battle and the room; otherwise the HUD shows
	/// a kick notice.
	/// </summary>
	private void ProcessTeamkillKick(int teamkillerId)
	{
		if (teamkillerId == LocalPlayerId())
		{
			Debug.Log("PhotonStarter: leaving room due to maximum teamkill strikes reached");
			Singleton<LeaveBattle>.Instance.ByTeamkills();
			PhotonLeaveRoom();
		}
		else
		{
			IngameHUD.Ref.Frags.AddTeamkillKick(teamkillerId);
		}
	}

	private void ShowTeamkillStrike(int teamkillerId)
	{
		if (teamkillerId == LocalPlayerId())
		{
			IngameHUD.Ref.Frags.AddTeamkillWarning(teamkillerId);
		}
	}

	/// <summary>
	/// Reads the size from the t1/t2 lists kept by UpdateTeamStatus; local mode and missing lists
	/// give 0.
	/// </summary>
	public int GetTeamSize(int team)
	{
		if (localMode)
		{
			return 0;
		}
		string key = (team == 1) ? LOBBY_PROPERTY_TEAM1 : LOBBY_PROPERTY_TEAM2;
		if (CurrentRoom.CustomProperties.ContainsKey(key))
		{
			string[] array = (string[])CurrentRoom.CustomProperties[key];
			if (array != null)
			{
				return array.Length;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 when nothing matches. In local mode only the local helicopter can match, and it
	/// resolves to 1.
	/// </summary>
	public int ResolveHeliId(Transform tra)
	{
		if (localMode)
		{
			if (plh != null && plh.GetHeliTransform() == tra)
			{
				return LocalPlayerId();
			}
			return 0;
		}
		if (plh != null && plh.GetHeliTransform() == tra)
		{
			return LocalPlayer.ID;
		}
		foreach (KeyValuePair<int, PhotonRemoteHelicopter> remotePlayer in remotePlayers)
		{
			if (remotePlayer.Value.GetHeliTransform() == tra)
			{
				return remotePlayer.Key;
			}
		}
		return 0;
	}

	/// <summary>
	/// Same lookup as the Transform overload, matching on game object id instead.
	/// </summary>
	public int ResolveHeliId(int gameObjectId)
	{
		if (localMode)
		{
			if (plh != null && plh.GetGameObjectId() == gameObjectId)
			{
				return LocalPlayerId();
			}
			return 0;
		}
		if (plh != null && plh.GetGameObjectId() == gameObjectId)
		{
			return LocalPlayer.ID;
		}
		foreach (KeyValuePair<int, PhotonRemoteHelicopter> remotePlayer in remotePlayers)
		{
			if (remotePlayer.Value.GetGameObjectId() == gameObjectId)
			{
				return remotePlayer.Key;
			}
		}
		return 0;
	}

	public Dictionary<int, PhotonRemoteHelicopter> GetRemoteHelicopters()
	{
		return remotePlayers;
	}

	public PhotonRemoteHelicopter GetRemoteHelicopter(int id)
	{
		if (localMode)
		{
			return null;
		}
		if (remotePlayers.TryGetValue(id, out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Local mode always uses actor 1, which the local checks in IsActorInRoom and
	/// ResolveHeliTransform rely on.
	/// </summary>
	public int LocalPlayerId()
	{
		if (localMode)
		{
			return 1;
		}
		return LocalPlayer.ID;
	}

	/// <summary>
	/// Outside local mode this reads CurrentRoom, so a room must exist unless the id is our own.
	/// </summary>
	public bool IsActorInRoom(int actorId)
	{
		if (localMode && actorId == 1)
		{
			return true;
		}
		if (actorId == LocalPlayerId())
		{
			return true;
		}
		if (CurrentRoom.Players.ContainsKey(actorId))
		{
			return true;
		}
		return false;
	}

	public Transform ResolveHeliTransform(int id)
	{
		if (localMode)
		{
			if (plh != null && id == 1)
			{
				return plh.GetHeliTransform();
			}
			return null;
		}
		if (LocalPlayer != null && LocalPlayer.ID == id && plh != null)
		{
			return plh.GetHeliTransform();
		}
		foreach (KeyValuePair<int, PhotonRemoteHelicopter> remotePlayer in remotePlayers)
		{
			if (remotePlayer.Key == id)
			{
				return remotePlayer.Value.GetHeliTransform();
			}
		}
		return null;
	}

	/// <summary>
	/// Despite the name, this is true when the local actor is the room's master client. It is
	/// always true in local mode and false when there is no room.
	/// </summary>
	public bool IsLowestActorId()
	{
		if (localMode)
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
		if (localMode)
		{
			return true;
		}
		return CurrentRoom.IsOpen;
	}

	/// <summary>
	/// True while room property "s" still holds "wait", the value BuildRoomOptions sets;
	/// PhotomRoomIsAGo changes it to "go".
	/// </summary>
	public bool IsRoomWaiting()
	{
		if (localMode)
		{
			return false;
		}
		if (CurrentRoom != null)
		{
			return (string)CurrentRoom.CustomProperties["s"] == "wait";
		}
		return false;
	}

	public Dictionary<string, RoomInfo> GetRoomList()
	{
		if (localMode)
		{
			return emptyRooms;
		}
		return RoomInfoList;
	}

	public string GetCurrentRoomName()
	{
		if (localMode)
		{
			return "Local";
		}
		if (CurrentRoom != null)
		{
			return CurrentRoom.Name;
		}
		return string.Empty;
	}

	public int GetLobbyOnlineAmount()
	{
		if (localMode)
		{
			return 0;
		}
		return PlayersOnMasterCount;
	}

	public int GetInsideRoomsAmount()
	{
		if (localMode)
		{
			return 0;
		}
		return PlayersInRoomsCount;
	}

	public string GetName()
	{
		if (localMode)
		{
			return "PlayerLocal";
		}
		return LocalPlayer.Name;
	}

	public string GetNickName()
	{
		if (localMode)
		{
			return "PlayerLocal";
		}
		return LocalPlayer.Name;
	}

	/// <summary>
	/// Writes x, y and z as three 4-byte floats into 12 bytes; DeserializeVector3 reads them back
	/// in the same order.
	/// </summary>
	private static byte[] SerializeVector3(object customobject)
	{
		Vector3 val = (Vector3)customobject;
		byte[] array = new byte[12];
		int targetOffset = 0;
		Protocol.Serialize(val.x, array, ref targetOffset);
		Protocol.Serialize(val.y, array, ref targetOffset);
		Protocol.Serialize(val.z, array, ref targetOffset);
		return array;
	}

	private static object DeserializeVector3(byte[] bytes)
	{
		Vector3 val = default(Vector3);
		int offset = 0;
		Protocol.Deserialize(out val.x, bytes, ref offset);
		Protocol.Deserialize(out val.y, bytes, ref offset);
		Protocol.Deserialize(out val.z, bytes, ref offset);
		return val;
	}

	/// <summary>
	/// Writes x, y, z and w into 16 bytes; DeserializeQuaternion reads them in the same order.
	/// </summary>
	private static byte[] SerializeQuaternion(object customobject)
	{
		Quaternion val = (Quaternion)customobject;
		byte[] array = new byte[16];
		int targetOffset = 0;
		Protocol.Serialize(val.x, array, ref targetOffset);
		Protocol.Serialize(val.y, array, ref targetOffset);
		Protocol.Serialize(val.z, array, ref targetOffset);
		Protocol.Serialize(val.w, array, ref targetOffset);
		return array;
	}

	private static object DeserializeQuaternion(byte[] bytes)
	{
		float x = default(float);
		float y = default(float);
		float z = default(float);
		float w = default(float);
		int offset = 0;
		Protocol.Deserialize(out x, bytes, ref offset);
		Protocol.Deserialize(out y, bytes, ref offset);
		Protocol.Deserialize(out z, bytes, ref offset);
		Protocol.Deserialize(out w, bytes, ref offset);
		return new Quaternion(x, y, z, w);
	}
}
