/*
 * Links the game to a locally running Discord client over a WebSocket RPC connection, and through
 * Photon to a server that issues tokens and channel ids. Socket callbacks never act directly: they
 * queue work that Update runs, so handlers, the nonce table and voice state are touched only from
 * the frame loop. Socket requests carry a GUID nonce matched to a one-shot handler, while server
 * requests carry an integer index matched in HandleServerResponse. CreateUserData chains the
 * token, authorize and authenticate steps. ConnectToTheChannel then selects a voice channel, seeds
 * the voice-state table and subscribes to its events.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Photon;
using Discord;
using Discord.Json;
using JEM.Unity.Common;
using Newtonsoft.Json;
using ServerCommon.DataClasses;
using SimpleJSON;
using UnityEngine;
using WebSocketSharp;

public sealed class DiscordClient : JEMSingletonBehaviour<DiscordClient>
{
	[SerializeField] private string Version = "1";
	public string ClientID = "YOUR_DISCORD_CLIENT_ID";
	[SerializeField] private string SocketOrigin = "http://localhost:3000";

	private const string Encoding = "json";
	private const int PortStart = 6463;
	private const int PortsToSearch = 10;
	/// <summary>
	/// Timeout value sent with each SELECT_VOICE_CHANNEL request.
	/// </summary>
	private const int ChannelConnectTImeout = 60;

	public Action OnOpen = () => { };
	public Action OnMessageReady = () => { };
	public Action OnClose = () => { };
	public Action OnCantConnect = () => { };
	public Action<DiscordUser> OnAuthenticated = user => { };

	private WebSocket WebSocket;
	private int UniqueRequestIndex = 1;
	/// <summary>
	/// One-shot handlers for socket requests, keyed by the nonce sent with them; Call or Subscribe
	/// adds them and OnMessage removes each when its reply arrives.
	/// </summary>
	private Dictionary<string, Action<MessageEventArgs, ClientBaseResponce>> Handlers = new Dictionary<string, Action<MessageEventArgs, ClientBaseResponce>>();
	/// <summary>
	/// Work queued from socket callbacks, drained in order by Update.
	/// </summary>
	private ConcurrentQueue<Action> UnityInvoker = new ConcurrentQueue<Action>();
	/// <summary>
	/// Members of the observed voice channel keyed by Discord user id; filled from GET_CHANNEL and
	/// VOICE_STATE_CREATE, emptied on close or error.
	/// </summary>
	private Dictionary<string, VoiceStateJson> ChannelVoiceStates = new Dictionary<string, VoiceStateJson>();
	/// <summary>
	/// Callbacks for requests sent through Photon, keyed by the index CallServer writes under
	/// CODE_INDEX.
	/// </summary>
	private Dictionary<int, Action<Dictionary<byte, object>>> ServerResponseHandlers = new Dictionary<int, Action<Dictionary<byte, object>>>();

	/// <summary>
	/// Error code in an ERROR reply that makes ConnectToTheChannel resend the channel selection
	/// with force set.
	/// </summary>
	private const int ErrorAlreadyInVoiceChannel = 5003;
	
	public static Action UserSpeakStatesRemoved = () => { };
	public static Action<VoiceStateJson, bool> UserSpeakStateChanged = (json, b) => { };
	public static Action<VoiceStateJson> UserJoinedVoice = json => { };
	public static Action<VoiceStateJson> UserLeftVoice = json => { };

	/// <summary>
	/// Keys of the dictionaries exchanged with the server: operation, request index and a text
	/// payload.
	/// </summary>
	public const byte CODE_OPERATION = 1;
	public const byte CODE_INDEX = 2;
	public const byte CODE_TEXT = 3;
	
	/// <summary>
	/// Values stored under CODE_OPERATION.
	/// </summary>
	public const byte OPERATION_GET_RPC_TOKEN = 1;
	public const byte OPERATION_AUTHORIZE_USER = 2;
	public const byte OPERATION_CONNECT_TO_CHANNEL = 3;

	protected override void OnAwake()
	{
	}

	public bool IsConnected { get; private set; }

	public bool IsAutheticated { get; private set; }
	
	/// <summary>
	/// The loop rechecks Count, so actions enqueued by a running action, such as OnCantConnect from
	/// the error path, run in the same frame. An exception is logged and the remaining actions
	/// still run.
	/// </summary>
	void Update()
	{
		if ( UnityInvoker != null )
		{
			while ( UnityInvoker.Count > 0 )
			{
				try
				{
					var action = UnityInvoker.Dequeue();
					action();
				}
				catch (Exception e)
				{
					Debug.LogError( "UnityInvoker exception: " + e );
				}
			}
		}
	}
	
	/// <summary>
	/// A port above PortsToSearch is used as is; 0 to PortsToSearch is taken as an offset from
	/// PortStart.
	/// </summary>
	public void ConnectSocket( int port )
	{
		CloseSocket();
		TryConnect( port );
	}

	/// <summary>
	/// Starts the port scan at offset 0, that is port 6463.
	/// </summary>
	public void ConnectSocket()
	{
		CloseSocket();
		TryConnect( 0 );
	}
	
	/// <summary>
	/// Closes only after the open event has been handled; the close handler then resets state and
	/// raises OnClose.
	/// </summary>
	public void CloseSocket()
	{
		if ( IsConnected )
		{
			WebSocket.Close();
		}
	}

	/// <summary>
	/// Offsets map as 0 to 6463 and 9 to 6472, and offset 10 ends the scan with OnCantConnect. A
	/// failed open therefore walks ConnectSocket() through ports 6463 to 6472 in turn, while an
	/// explicit port above 10 gets one attempt.
	/// </summary>
	private void TryConnect(int port)
	{
		//check if offset is specified as argument
		int portOffset = 0;
		var isPortOffset = port <= PortsToSearch;
		if ( isPortOffset )
		{
			portOffset = port;
			port = PortStart + portOffset;
			if ( portOffset == PortsToSearch )
			{
				Debug.LogError( "Couldnt connect - all ports checked" );
				UnityInvoker.Enqueue( OnCantConnect );
				return;
			}
		}
		
		var uri = string.Format( "wss://discordapp.io:{0}/?v={1}&client_id={2}&encoding={3}", port, Version, ClientID, Encoding );
		Debug.Log( "Trying to connect client to " + port );
		WebSocket = new WebSocket( uri );
		// Each frame is parsed: a reply with a nonce goes to the handler registered for it, and a
		// frame without one is a subscribed event.
		WebSocket.OnMessage += ( sender, message ) =>
		{
			UnityInvoker.Enqueue( () => { Debug.Log( "CLIENT Recieved message: " + message.Data ); } );

			var json = JSON.Parse( message.Data );
			var data = new ClientBaseResponce
			{
				cmd = json["cmd"].Value,
				data = json["data"].ToString(),
				evt = json["evt"].Value,
				nonce = json["nonce"].Value
			};
			if ( !string.IsNullOrEmpty( data.nonce ) )
			{
				UnityInvoker.Enqueue( () =>
				{
					Action<MessageEventArgs, ClientBaseResponce> handler;
					// The handler is removed before it runs, so each nonce is answered once. A
					// nonce with no registered handler is dropped.
					if ( Handlers.TryGetValue( data.nonce, out handler ) )
					{
						Handlers.Remove( data.nonce );
						handler( message, data );
					}
				} );
			}
			else
			{
				//no nonce - event driven request
				UnityInvoker.Enqueue( () => { HandleEventMessage( data ); } );
			}
		};
		WebSocket.OnOpen += ( sender, e ) =>
		{
			UnityInvoker.Enqueue( () =>
			{
				Debug.Log( "CLIENT OPEN: " + e );
				IsConnected = true;
				OnOpen();
			} );
		};
		// The reset of connection, authentication and voice state runs on the frame loop, so
		// listeners see it after earlier queued messages.
		WebSocket.OnClose += ( sender, e ) =>
		{
			UnityInvoker.Enqueue( () =>
			{
				Debug.Log( "CLIENT CLOSE: " + e.Code + ": " + e.Reason + " (clean: " + e.WasClean + ")" );
				RemoveVoiceStates();
				IsConnected = false;
				IsAutheticated = false;
				OnClose();
			} );
		};
		// Closes the socket at once, then on the frame loop clears state and either retries the
		// next port or reports failure.
		WebSocket.OnError += ( sender, e ) =>
		{
			WebSocket.Close();
			UnityInvoker.Enqueue( () =>
			{
				RemoveVoiceStates();
				IsConnected = false;
				IsAutheticated = false;
				Debug.LogError( "CLIENT ERROR: " + e.Message );
				// Only the open-time failure during an offset scan retries; any other error, or an
				// explicit port, raises OnCantConnect.
				if ( isPortOffset && e.Message == "An error has occurred during the OnOpen event." )
				{
					Debug.Log( "Trying another port, offset: " + portOffset );
					TryConnect( portOffset + 1 );
				}
				else
				{
					UnityInvoker.Enqueue( OnCantConnect );
				}
			} );
		};
		// Origin is set before Connect so it goes out with the handshake.
		WebSocket.Origin = SocketOrigin;
		WebSocket.Connect();
	}

	/// <summary>
	/// The voice events arrive only after ObserveVoiceChannel has subscribed to them.
	/// </summary>
	private void HandleEventMessage(ClientBaseResponce data)
	{
		switch ( data.evt )
		{
			case "READY":
				OnMessageReady();
				break;
			case "VOICE_STATE_CREATE":
				HandleVoiceStateCreateEvent( data.GetData<VoiceStateJson>() );
				break;
			case "VOICE_STATE_DELETE":
				HandleVoiceStateDeleteEvent( data.GetData<VoiceStateJson>() );
				break;
			case "SPEAKING_START":
				HandleUserSpeaking( data.GetData<SpeakingStateJson>(), true );
				break;
			case "SPEAKING_STOP":
				HandleUserSpeaking( data.GetData<SpeakingStateJson>(), false );
				break;
			default:
				Debug.LogWarning( "CLIENT unsupported message event '" + data.evt + "': " + data.GetDataString() );
				break;
		}
	}

	/// <summary>
	/// Keyed by user id: a duplicate create keeps the first stored state and only logs, so
	/// UserJoinedVoice fires once per user.
	/// </summary>
	private void HandleVoiceStateCreateEvent(VoiceStateJson state)
	{
		if ( !ChannelVoiceStates.ContainsKey( state.user.id ) )
		{
			ChannelVoiceStates.Add( state.user.id, state );
			UserJoinedVoice( state );
		}
		else
		{
			Debug.LogError( "Created voice state already exists: " + state.user.id + ": " + state.nick );
		}
	}

	/// <summary>
	/// UserLeftVoice gets the stored state rather than the incoming one, so listeners receive the
	/// same object they got on join.
	/// </summary>
	private void HandleVoiceStateDeleteEvent(VoiceStateJson state)
	{
		VoiceStateJson jsonState;
		if ( ChannelVoiceStates.TryGetValue( state.user.id, out jsonState ) )
		{
			ChannelVoiceStates.Remove( state.user.id );
			UserLeftVoice( jsonState );
		}
		else
		{
			Debug.LogError( "Removed voice state doesnt exist: " + state.user.id + ": " + state.nick );
		}
	}

	/// <summary>
	/// UserSpeakStatesRemoved fires only when entries existed, so back-to-back close and error
	/// paths raise it once.
	/// </summary>
	private void RemoveVoiceStates()
	{
		if ( ChannelVoiceStates.Count > 0 )
		{
			ChannelVoiceStates.Clear();
			UserSpeakStatesRemoved();
		}
	}
	
	/// <summary>
	/// Updates the stored voice state in place; a speaking event for a user missing from the table
	/// is logged and dropped.
	/// </summary>
	private void HandleUserSpeaking(SpeakingStateJson user, bool isStart)
	{
		Debug.LogWarning( "Speaking start: " + user.user_id );
		VoiceStateJson state;
		if ( ChannelVoiceStates.TryGetValue( user.user_id, out state ) )
		{
			state.IsUserSpeaking = isStart;
			UserSpeakStateChanged( state, isStart );
		}
		else
		{
			Debug.LogError( "Cant find voice state for user: " + user.user_id );
		}
	}
	
	/// <summary>
	/// Indexes start at 1 and grow per request. For example, the first call sends index 1, and a
	/// reply carrying 1 runs onServerResponse.
	/// </summary>
	private void CallServer(Dictionary<byte, object> data, Action<Dictionary<byte, object>> onServerResponse)
	{
		int index = UniqueRequestIndex++;
		data[CODE_INDEX] = index;
		ServerResponseHandlers.Add( index, onServerResponse );
		
		PhotonStarter.Ref.CallDiscordApi( data );
	}

	public void HandleServerResponse(Dictionary<byte, object> response)
	{
		// The value is unboxed as int, so the server must return the index as an int under
		// CODE_INDEX.
		var index = (int)response[CODE_INDEX];
		Action<Dictionary<byte, object>> value;
		if ( ServerResponseHandlers.TryGetValue (index, out value ) )
		{
			value( response );
		}
		else
		{
			Debug.LogError( "Can't get discord handler for index: " + index + ", command: " + response[CODE_OPERATION] );
		}

	}
	
	/// <summary>
	/// The chain runs: server rpc token, AUTHORIZE on the socket with it, the returned code to the
	/// server, user JSON back, then AUTHENTICATE with its access token. Each step runs inside the
	/// previous reply, so a missing reply stops the chain without an error.
	/// </summary>
	public void CreateUserData()
	{
		//Get rpc token
		GetRpcToken( token_server_response =>
		{
			var token = (string)token_server_response[CODE_TEXT];
			Debug.Log( "SERVER rpc_token received" );
			//call authorize with token
			var authorizeObject = new ClientAuthorize
			{
				client_id = ClientID,
				rpc_token = token
			};
			Call( "AUTHORIZE", authorizeObject, ( message, authorizeResponse ) =>
			{
				var authData = authorizeResponse.GetData<ClientAuthorizeResponse>();
				var authorizationCode = authData.code;
				CreateUser( authorizationCode, user_server_response =>
				{
					var user = DiscordUser.FromJson( (string)user_server_response[CODE_TEXT] );
					AuthenticateUser( user );
				} );
			} );
		} );
	}
	
	public void AuthenticateUser(DiscordUser user)
	{
		CallAuthenticate( user );
	}
	
	private void GetRpcToken(Action<Dictionary<byte, object>> onTokenResponse)
	{
		Dictionary<byte, object> requestData = new Dictionary<byte, object>
		{
			{CODE_OPERATION, OPERATION_GET_RPC_TOKEN}
		};

		CallServer( requestData, onTokenResponse );
	}

	/// <summary>
	/// Authorize_Code
	/// </summary>
	private void CreateUser(string authorizeCode, Action<Dictionary<byte, object>> onUserResponse)
	{
		Debug.Log( "CLIENT: Sending user token request" );
		Dictionary<byte, object> requestData = new Dictionary<byte, object>
		{
			{CODE_OPERATION, OPERATION_AUTHORIZE_USER},
			{CODE_TEXT, authorizeCode}
		};
		
		CallServer( requestData, onUserResponse );
	}

	/// <summary>
	/// On success sets IsAutheticated and raises OnAuthenticated. On an ERROR reply it closes the
	/// socket, and the close handler then clears the flags.
	/// </summary>
	private void CallAuthenticate(DiscordUser user)
	{
		var authenticateObject = new ClientAuthenticate
		{
			access_token = user.access_token
		};
		Call( "AUTHENTICATE", authenticateObject, ( message, authResponse ) =>
		{
			Debug.Log( "CLIENT Autheticate response: " + authResponse );

			if ( !IsError( authResponse ) )
			{
				IsAutheticated = true;
				OnAuthenticated( user );
			}
			else
			{
				var data = authResponse.GetData<ClientResponseError>();
				Debug.LogError( "CLIENT authenticate error: " + data );
				WebSocket.Close();
			}
		} );
	}

	/// <summary>
	/// The server turns the user JSON into a channel id, which is then sent to Discord as
	/// SELECT_VOICE_CHANNEL.
	/// </summary>
	public void ConnectToTheChannel(DiscordUserConnect user)
	{
		var json = user.GetJson();

		Dictionary<byte, object> requestData = new Dictionary<byte, object>
		{
			{CODE_OPERATION, OPERATION_CONNECT_TO_CHANNEL},
			{CODE_TEXT, json}
		};

		CallServer( requestData, channelConnectResponse =>
		{
			var channelID = (string)channelConnectResponse[CODE_TEXT];

			var channelSelectInfo = new ClientChannelSelect()
			{
				channel_id = channelID,
				timeout = ChannelConnectTImeout
			};
			Call( "SELECT_VOICE_CHANNEL", channelSelectInfo, (message, channelSelectResponse) =>
			{
				var channelData = new ClientChannelID()
				{
					channel_id = channelID
				};
					
				Debug.LogWarning( "CLIENT Voice response: " + channelSelectResponse );

				// Only an ERROR carrying code 5003 takes the force branch; any other reply,
				// including other errors, goes on to observing the channel.
				if ( !IsError( channelSelectResponse, ErrorAlreadyInVoiceChannel ) )
				{
					ObserveVoiceChannel( channelData );
				}
				else
				{
					Debug.LogWarning( "User is prompted to leave discord there - agreeing" );
					// The same request object is resent with force set.
					channelSelectInfo.force = true;
					Call( "SELECT_VOICE_CHANNEL", channelSelectInfo, ( forceMessage, forceChannelSelectResponse ) =>
					{
						Debug.LogWarning( "CLIENT Voice force response: " + forceChannelSelectResponse );
						if ( !IsError( forceChannelSelectResponse, ErrorAlreadyInVoiceChannel ) )
						{
							ObserveVoiceChannel( channelData );
						}
						else
						{
							Debug.LogError( "CLIENT Voice force error: " + forceChannelSelectResponse.GetDataString() );
						}
					} );
				}
			} );

		} );
	}

	/// <summary>
	/// Seeds the table with current members through the create handler, so UserJoinedVoice fires
	/// for each, then subscribes to the four voice events. The subscribes pass no handler, so their
	/// acknowledgements are dropped.
	/// </summary>
	private void ObserveVoiceChannel(ClientChannelID channel)
	{
		Call( "GET_CHANNEL", channel, ( message, voiceResponse ) =>
		{
			if ( !IsError( voiceResponse ) )
			{
				var data = voiceResponse.GetData<ChannelInfoJson>();
				foreach ( var state in data.voice_states )
				{
					HandleVoiceStateCreateEvent( state );
				}
				//subscribe events
				Subscribe( "VOICE_STATE_CREATE", channel );
				Subscribe( "VOICE_STATE_DELETE", channel );
				Subscribe( "SPEAKING_START", channel );
				Subscribe( "SPEAKING_STOP", channel );
				Debug.Log( "CLIENT Joined channel successfully " + channel.channel_id );

				//capturing key press
				Invoke( "CaptureShortcut", 1 );
			}
			else
			{
				var data = voiceResponse.GetData<ClientResponseError>();
				Debug.LogError( "CLIENT voice error: " + data );
			}
		} );
	}

	/// <summary>
	/// In the capture cycle, START is sent now and STOP 5 seconds later. Each STOP reply schedules
	/// START 1 second after, so the cycle repeats for as long as replies arrive.
	/// </summary>
	private void CaptureShortcut()
	{
		Debug.Log( "Capturing..." );
		var captureShortcutJson = new CaptureShortcutJson
		{
			action = "START"
		};

		Call( "CAPTURE_SHORTCUT", captureShortcutJson, ( msgEvent, response ) =>
		{
			Debug.LogError( "KEY: " + response.GetDataString() );
		} );
		Invoke( "StopCapturing", 5f );
	}

	private void StopCapturing()
	{
		var captureShortcutJson = new CaptureShortcutJson
		{
			action = "STOP"
		};

		Call( "CAPTURE_SHORTCUT", captureShortcutJson, ( msgEvent, response ) =>
		{
			Debug.Log( "Start in 1s: " + response.GetDataString() );
			Invoke( "CaptureShortcut", 1 );
		} );
	}

	public void UpdateVoiceSettings()
	{
		//Query for current settings
		Call( "GET_VOICE_SETTINGS", "", ( voiceGetsMsg, voiceGetResponse) =>
		{
			var voiceSettingsGot = voiceGetResponse.GetData<VoiceSettingsGet>();
			var voiceSettingsSet = VoiceSettingsSet.Create( voiceSettingsGot);

			bool change = DiscordSettings.Instance.SetDataToSettings( voiceSettingsSet, voiceSettingsGot );
			
			if ( voiceSettingsSet.mode.shortcut == null || voiceSettingsSet.mode.shortcut.Length == 0 )
			{
				change = true;
				var keyboardKey = new VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo
				{
					code = (int)KeyCode.I,
					name = "i"
				};
				keyboardKey.SetKeyType( VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo.Type.Keyboard );

				voiceSettingsSet.mode.shortcut = new VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo[] {keyboardKey};
			}
			
			if ( change )
			{
				//Update settings to the current ones and send kindly update
				Debug.Log( "Voice settings changed, updating them" );
				Call( "SET_VOICE_SETTINGS", voiceSettingsSet, ( voiceSetMsg, voiceSetResponse ) =>
				{
					//Check settings after kind update, for debug purposes
					var voiceSettingsStored = voiceGetResponse.GetData<VoiceSettingsGet>();
					var voiceSettingsVerification = VoiceSettingsSet.Create( voiceSettingsGot );
					var anyChanged = DiscordSettings.Instance.UpdateDataFromSettings( voiceSettingsSet, voiceSettingsGot );
					if ( anyChanged )
					{
						Debug.LogWarning( "Some settings changed after setting them, smth is wrong!" );
						Debug.LogWarning( "Send: " + JsonConvert.SerializeObject( voiceSettingsSet ) );
						Debug.LogWarning( "Recieved: " + JsonConvert.SerializeObject( voiceSettingsStored ) );
					}
				} );
			}
		} );
	}

	/// <summary>
	/// JsonUtility serializes the public and serializable fields of the object.
	/// </summary>
	private void Send<T>(T jsonData)
	{
		var json = JsonUtility.ToJson( jsonData );
		WebSocket.Send( json );
		Debug.Log( "CLIENT websocket send: " + json );
	}

	/// <summary>
	/// The nonce is a GUID as 32 hex digits without dashes. Without a handler, the reply is dropped
	/// in OnMessage.
	/// </summary>
	private void Call<T>(string command, T args, Action<MessageEventArgs, ClientBaseResponce> handler = null)
	{
		var nonce = Guid.NewGuid().ToString( "N" );
		if ( handler != null )
		{
			Handlers.Add( nonce, handler );
		}

		Send( new ClientCMD<T>
		{
			cmd = command,
			nonce = nonce,
			args = args
		} );
	}

	private void Subscribe<T>(string subscribeEvent, T args, Action<MessageEventArgs, ClientBaseResponce> handler = null)
	{
		var nonce = Guid.NewGuid().ToString( "N" );
		if ( handler != null )
		{
			Handlers.Add( nonce, handler );
		}

		Send( new ClientEVT<T>
		{
			cmd = "SUBSCRIBE",
			evt = subscribeEvent,
			nonce = nonce,
			args = args
		} );
	}
	
	private bool IsError(ClientBaseResponce response)
	{
		return IsError( response, -1 );
	}

	/// <summary>
	/// With code -1, any ERROR reply counts; otherwise only an ERROR whose data code matches. For
	/// example, an ERROR with code 4000 gives true for IsError(r) and false for IsError(r, 5003),
	/// and a non-ERROR reply always gives false.
	/// </summary>
	private bool IsError(ClientBaseResponce response, int code)
	{
		if ( response.evt == "ERROR" )
		{
			if ( code == -1 )
			{
				return true;
			}
			else
			{
				var json = JSON.Parse( response.GetDataString() );
				if ( code == json["code"].AsInt )
				{
					return true;
				}
			}
		}
		return false;
	}
}
