using System.Collections.Generic;
using UnityEngine;
using WebSocketSharp;
using Discord.Json;
using ServerCommon.DataClasses;
using System;
using Newtonsoft.Json;

/// <summary>
/// Bridges the local voice app's websocket and the game server; all state changes run on the Unity
/// main thread through UnityInvoker, which Update drains.
/// </summary>
public class DiscordClient : Singleton<DiscordClient>
{
    public bool IsConnected { get; private set; }
    public bool IsAutheticated { get; private set; }

    [SerializeField] private string Version = "1";
    public string ClientID = "YOUR_CLIENT_ID";
    [SerializeField] private string SocketOrigin = "http://localhost:3000";

    private const int PortStart = 6463;
    private const int PortsToSearch = 10;

    private const string Encoding = "json";

    private const int ChannelConnectTImeout = 60;

    private const int ErrorAlreadyInVoiceChannel = 5003;

    private WebSocket WebSocket;

    private int UniqueRequestIndex = 1;
    private Dictionary<string, Action<MessageEventArgs, ClientBaseResponce>> Handlers = new Dictionary<string, Action<MessageEventArgs, ClientBaseResponce>>();

    private ConcurrentQueue<Action> UnityInvoker = new ConcurrentQueue<Action>();

    private Dictionary<string, VoiceStateJson> ChannelVoiceStates = new Dictionary<string, VoiceStateJson>();

    public Action OnOpen = () => { };
    public Action OnMessageReady = () => { };
    public Action OnClose = () => { };
    public Action OnCantConnect = () => { };
    public Action<DiscordUser> OnAuthenticated = user => { };

    public static Action UserSpeakStatesRemoved = () => { };
    public static Action<VoiceStateJson, bool> UserSpeakStateChanged = (user, isSpeaking) => { };
    public static Action<VoiceStateJson> UserJoinedVoice = user => { };
    public static Action<VoiceStateJson> UserLeftVoice = state => { };

    public const byte CODE_OPERATION = 1;
    public const byte CODE_INDEX = 2;
    public const byte CODE_TEXT = 3;

    public const byte OPERATION_GET_RPC_TOKEN = 1;
    public const byte OPERATION_AUTHORIZE_USER = 2;
    public const byte OPERATION_CONNECT_TO_CHANNEL = 3;

    private Dictionary<int, Action<Dictionary<byte, object>>> ServerResponseHandlers = new Dictionary<int, Action<Dictionary<byte, object>>>();


    /// <summary>
    /// Socket callbacks arrive off the main thread, so they only enqueue work; draining here keeps
    /// handlers and Unity calls on the main thread. One failing action is logged and the rest still
    /// run.
    /// </summary>
    private void Update()
    {
        if (this.UnityInvoker != null)
        {
            while (this.UnityInvoker.Count > 0)
            {
                try
                {
                    this.UnityInvoker.Dequeue()();
                }
                catch (Exception ex)
                {
                    Debug.LogError("UnityInvoker exception: " + ex);
                }
            }
        }
    }

    public void ConnectSocket(int port)
    {
        CloseSocket();
        TryConnect(port);
    }

    /// <summary>
    /// Starts the port scan at offset 0, so the first attempt is PortStart (6463).
    /// </summary>
    public void ConnectSocket()
    {
        CloseSocket();
        TryConnect(0);
    }

    public void CloseSocket()
    {
        if (IsConnected)
        {
            WebSocket.Close();
        }
    }

    /// <summary>
    /// Values up to PortsToSearch are offsets from PortStart, so 3 means port 6466; larger values
    /// are used as the port itself and are never retried on another port.
    /// </summary>
    private void TryConnect(int port)
    {
        int portOffset = 0;
        bool isPortOffset = port <= PortsToSearch;
        if (isPortOffset)
        {
            portOffset = port;
            port = PortStart + portOffset;
            // Offsets 0 to 9 cover ports 6463 to 6472; reaching offset 10 means every port failed,
            // so report OnCantConnect instead of trying.
            if (portOffset == PortsToSearch) // Last time
            {
                Debug.LogError("Couldnt connect - all ports checked");
                UnityInvoker.Enqueue(OnCantConnect);
                return;
            }
        }

        // The host name, version, client id and encoding all go into the query string the local
        // app expects.
        string websocketUrl = string.Format("wss://discordapp.io:{0}/?v={1}&client_id={2}&encoding={3}", port, Version, ClientID, Encoding);

        Debug.Log("Trying to connect client to " + port);
        WebSocket = new WebSocket(websocketUrl);
        WebSocket.OnMessage += (sender, message) =>
        {
            UnityInvoker.Enqueue(() =>
            {
                Debug.Log("CLIENT Recieved message: " + message.Data);
            });

            // Parsing runs on the socket thread; only the result is handed to the main thread.
            var json = SimpleJSON.JSON.Parse(message.Data);
            var data = new ClientBaseResponce
            {
                cmd = json["cmd"].Value,
                data = json["data"].ToString(),
                evt = json["evt"].Value,
                nonce = json["nonce"].Value
            };


            // Replies to our own requests carry the nonce we sent; messages without one are pushed
            // events.
            if (!string.IsNullOrEmpty(data.nonce))
            {
                UnityInvoker.Enqueue(() =>
                {
                    Action<MessageEventArgs, ClientBaseResponce> callback;
                    // Each handler fires once and is removed, so a repeated nonce is ignored.
                    if (Handlers.TryGetValue(data.nonce, out callback))
                    {
                        Handlers.Remove(data.nonce);
                        callback(message, data);
                    }
                });
            }
            else
            {
                UnityInvoker.Enqueue(() =>
                {
                    HandleEventMessage(data);
                });
            }
        };

        WebSocket.OnOpen += (sender, e) =>
        {
            UnityInvoker.Enqueue(() =>
            {
                Debug.Log("CLIENT OPEN: " + e);
                IsConnected = true;
                OnOpen();
            });
        };

        // Closing drops known voice states and both flags so a reconnect starts from an empty
        // channel list.
        WebSocket.OnClose += (sender, e) =>
        {
            UnityInvoker.Enqueue(() =>
            {
                Debug.Log("CLIENT CLOSE: " + e.Code + ": " + e.Reason + " (clean: " + e.WasClean + ")");
                RemoveVoiceStates();
                IsConnected = false;
                IsAutheticated = false;
                OnClose();
            });
        };

        WebSocket.OnError += (sender, e) =>
        {
            // This error text is what a failed open on a port gives, so only that case moves on to
            // the next offset; any other error ends the scan.
            WebSocket.Close();
            UnityInvoker.Enqueue(() =>
            {
                RemoveVoiceStates();
                IsConnected = false;
                IsAutheticated = false;
                Debug.LogError("CLIENT ERROR: " + e.Message);
                if (isPortOffset && e.Message == "An error has occurred during the OnOpen event.")
                {
                    Debug.Log("Trying another port, offset: " + portOffset);
                    TryConnect(portOffset + 1);
                }
                else
                {
                    UnityInvoker.Enqueue(OnCantConnect);
                }
            });
        };

        // The local app checks Origin, so it must be set before Connect.
        WebSocket.Origin = SocketOrigin;
        WebSocket.Connect();
    }

    private void HandleEventMessage(ClientBaseResponce data)
    {
        switch (data.evt)
        {
            case "READY":
                OnMessageReady();
                break;
            case "VOICE_STATE_CREATE":
                HandleVoiceStateCreateEvent(data.GetData<VoiceStateJson>());
                break;
            case "VOICE_STATE_DELETE":
                HandleVoiceStateDeleteEvent(data.GetData<VoiceStateJson>());
                break;
            case "SPEAKING_START":
                HandleUserSpeaking(data.GetData<SpeakingStateJson>(), true);
                break;
            case "SPEAKING_STOP":
                HandleUserSpeaking(data.GetData<SpeakingStateJson>(), false);
                break;
            default:
                Debug.LogWarning("CLIENT unsupported message event '" + data.evt + "': " + data.GetDataString());
                break;
        }
    }

    /// <summary>
    /// Keyed by user id; a second create for the same user is logged and not raised again.
    /// </summary>
    private void HandleVoiceStateCreateEvent(VoiceStateJson state)
    {
        if (!ChannelVoiceStates.ContainsKey(state.user.id))
        {
            ChannelVoiceStates.Add(state.user.id, state);
            UserJoinedVoice(state);
        }
        else
        {
            Debug.LogError("Created voice state already exists: " + state.user.id + ": " + state.nick);
        }
    }

    private void HandleVoiceStateDeleteEvent(VoiceStateJson state)
    {
        VoiceStateJson foundValue;
        if (ChannelVoiceStates.TryGetValue(state.user.id, out foundValue))
        {
            ChannelVoiceStates.Remove(state.user.id);
            UserLeftVoice(foundValue);
        }
        else
        {
            Debug.LogError("Removed voice state doesnt exist: " + state.user.id + ": " + state.nick);
        }
    }

    /// <summary>
    /// The event fires only when something was actually cleared, so repeated closes don't raise it
    /// twice.
    /// </summary>
    private void RemoveVoiceStates()
    {
        if (ChannelVoiceStates.Count > 0)
        {
            ChannelVoiceStates.Clear();
            UserSpeakStatesRemoved();
        }
    }

    /// <summary>
    /// Speaking events for users not in ChannelVoiceStates are dropped, so a speaker who arrives
    /// before their create event is lost.
    /// </summary>
    private void HandleUserSpeaking(SpeakingStateJson user, bool isStart)
    {
        Debug.LogWarning("Speaking start: " + user.user_id);
        VoiceStateJson discordUser;
        if (ChannelVoiceStates.TryGetValue(user.user_id, out discordUser))
        {
            discordUser.IsUserSpeaking = isStart;
            UserSpeakStateChanged(discordUser, isStart);
        }
        else
        {
            Debug.LogError("Cant find voice state for user: " + user.user_id);
        }
    }

    /// <summary>
    /// Each request gets a fresh index that the server echoes back in CODE_INDEX to route the
    /// response.
    /// </summary>
    private void CallServer(Dictionary<byte, object> data, Action<Dictionary<byte, object>> onServerResponse)
    {
        var index = UniqueRequestIndex++;
        data[CODE_INDEX] = index;
        ServerResponseHandlers.Add(index, onServerResponse);
        PhotonStarter.Ref.CallDiscordApi(data);
    }

    /// <summary>
    /// Handlers stay registered after they run, so the same index could be answered again.
    /// </summary>
    public void HandleServerResponse(Dictionary<byte, object> response)
    {
        int index = (int)response[CODE_INDEX];

        Action<Dictionary<byte, object>> handler;
        if (ServerResponseHandlers.TryGetValue(index, out handler))
        {
            handler(response);
        }
        else
        {
            Debug.LogError("Can't get discord handler for index: " + index + ", command: " + response[CODE_OPERATION]);
        }
    }

    /// <summary>
    /// Flow: server issues an rpc token, the local app authorizes it into a code, the server swaps
    /// the code for a user, then the app authenticates with that user's access token.
    /// </summary>
    public void CreateUserData()
    {
        GetRpcToken(token_server_response =>
        {
            string token = (string)token_server_response[CODE_TEXT];
            Debug.Log("SERVER rpc_token received");

            var authorizeInfo = new ClientAuthorize
            {
                client_id = ClientID,
                rpc_token = token
            };

            Call("AUTHORIZE", authorizeInfo, (MessageEventArgs message, ClientBaseResponce authorizeResponse) =>
            {
                string code = authorizeResponse.GetData<ClientAuthorizeResponse>().code;

                CreateUser(code, (Dictionary<byte, object> user_server_response) =>
                {
                    string userInfo = (string)user_server_response[CODE_TEXT];
                    var user = DiscordUser.FromJson(userInfo);
                    AuthenticateUser(user);
                });
            });
        });
    }

    public void AuthenticateUser(DiscordUser user)
    {
        CallAuthenticate(user);
    }

    private void GetRpcToken(Action<Dictionary<byte, object>> onTokenResponse)
    {
        Dictionary<byte, object> data = new Dictionary<byte, object>
            {
                { CODE_OPERATION, OPERATION_GET_RPC_TOKEN }
            };
        CallServer(data, onTokenResponse);
    }

    private void CreateUser(string authorizeCode, Action<Dictionary<byte, object>> onUserResponse)
    {
        Debug.Log("CLIENT: Sending user token request");
        Dictionary<byte, object> data = new Dictionary<byte, object>
            {
                { CODE_OPERATION, OPERATION_AUTHORIZE_USER },
                { CODE_TEXT, authorizeCode }
            };
        CallServer(data, onUserResponse);
    }

    private void CallAuthenticate(DiscordUser user)
    {
        var authInfo = new ClientAuthenticate
        {
            access_token = user.access_token
        };
        Call("AUTHENTICATE", authInfo, (MessageEventArgs message, ClientBaseResponce authResponse) =>
        {
            Debug.Log("CLIENT Autheticate response: " + authResponse);
            // A failed authenticate closes the socket, which clears state through OnClose.
            if (!IsError(authResponse))
            {
                IsAutheticated = true;
                OnAuthenticated(user);
            }
            else
            {
                var error = authResponse.GetData<ClientResponseError>();
                Debug.LogError("CLIENT authenticate error: " + error);
                WebSocket.Close();
            }
        });
    }
    
    /// <summary>
    /// The server picks the channel id; the local app is then asked to join it within
    /// ChannelConnectTImeout seconds.
    /// </summary>
    public void ConnectToTheChannel(DiscordUserConnect user)
    {
        string userJson = user.GetJson();
        Dictionary<byte, object> data = new Dictionary<byte, object>
            {
                { CODE_OPERATION, OPERATION_CONNECT_TO_CHANNEL },
                { CODE_TEXT, userJson }
            };
        CallServer(data, (Dictionary<byte, object> channelConnectResponse) =>
        {
            string channelID = (string)channelConnectResponse[CODE_TEXT];

            var channelSelectInfo = new ClientChannelSelect
            {
                channel_id = channelID,
                timeout = ChannelConnectTImeout
            };
            Call("SELECT_VOICE_CHANNEL", channelSelectInfo, (MessageEventArgs message, ClientBaseResponce channelSelectResponse) =>
            {
                var channelData = new ClientChannelID
                {
                    channel_id = channelID
                };
                Debug.LogWarning("CLIENT Voice response: " + channelSelectResponse);
                // Only error ErrorAlreadyInVoiceChannel leads to the forced retry; any other error
                // still goes on to ObserveVoiceChannel, and a failure there is logged.
                if (!IsError(channelSelectResponse, ErrorAlreadyInVoiceChannel))
                {
                    ObserveVoiceChannel(channelData);
                }
                else // Rejoin channel
                {
                    Debug.LogWarning("User is prompted to leave discord there - agreeing");
                    // force tells the app to leave its current voice channel without asking the
                    // user.
                    channelSelectInfo.force = true;
                    Call("SELECT_VOICE_CHANNEL", channelSelectInfo, (forceMessage, forceChannelSelectResponse) =>
                    {
                        Debug.LogWarning("CLIENT Voice force response: " + forceChannelSelectResponse);
                        if (!IsError(forceChannelSelectResponse, ErrorAlreadyInVoiceChannel))
                        {
                            ObserveVoiceChannel(channelData);
                        }
                        else
                        {
                            Debug.LogError("CLIENT Voice force error: " + forceChannelSelectResponse.GetDataString());
                        }
                    });
                }
            });
        });
    }

    private void ObserveVoiceChannel(ClientChannelID channel)
    {
        Call("GET_CHANNEL", channel, (MessageEventArgs message, ClientBaseResponce voiceResponse) =>
        {
            if (!IsError(voiceResponse))
            {
                var data = voiceResponse.GetData<ChannelInfoJson>();
                // Members already in the channel are seeded before subscribing, so later create
                // events only add newcomers.
                foreach (var state in data.voice_states)
                {
                    HandleVoiceStateCreateEvent(state);
                }

                Subscribe("VOICE_STATE_CREATE", channel);
                Subscribe("VOICE_STATE_DELETE", channel);
                Subscribe("SPEAKING_START", channel);
                Subscribe("SPEAKING_STOP", channel);
                Debug.Log("CLIENT Joined channel successfully " + channel.channel_id);
                Invoke("CaptureShortcut", 1f);
            }
            else
            {
                var error = voiceResponse.GetData<ClientResponseError>();
                Debug.LogError("CLIENT voice error: " + error);
            }
        });
    }

    /// <summary>
    /// Runs by name through Invoke; StopCapturing schedules this again, so capture start and stop
    /// repeat for as long as the object lives.
    /// </summary>
    private void CaptureShortcut()
    {
        Debug.Log("Capturing...");
        Call("CAPTURE_SHORTCUT", new CaptureShortcutJson { action = "START" }, (MessageEventArgs msgEvent, ClientBaseResponce response) =>
        {
            Debug.LogError("KEY: " + response.GetDataString());
        });
        Invoke("StopCapturing", 5f);
    }

    private void StopCapturing()
    {
        Call("CAPTURE_SHORTCUT", new CaptureShortcutJson { action = "STOP" }, (MessageEventArgs msgStopEvent, ClientBaseResponce stopResponse) =>
        {
            Debug.Log("Start in 1s: " + stopResponse.GetDataString());
            Invoke("CaptureShortcut", 1f);
        });
    }

    /// <summary>
    /// Reads the app's settings, merges the game's settings into them, and writes back only if
    /// something differs.
    /// </summary>
    public void UpdateVoiceSettings()
    {
        Call(
            "GET_VOICE_SETTINGS",
            string.Empty,
            (voiceGetsMsg, voiceGetResponse) =>
            {
                var voiceSettingsGet = voiceGetResponse.GetData<VoiceSettingsGet>();

                var voiceSettingsSet = VoiceSettingsSet.Create(voiceSettingsGet);
                bool isChanged = Singleton<DiscordSettings>.Instance.SetDataToSettings(voiceSettingsSet, voiceSettingsGet);
                // With no push-to-talk shortcut set, a single keyboard key is filled in and the
                // write is forced.
                if (voiceSettingsSet.mode.shortcut == null || voiceSettingsSet.mode.shortcut.Length == 0)
                {
                    isChanged = true;
                    var shortcut = new Discord.Json.VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo { code = 105, name = "i" };
                    shortcut.SetKeyType(Discord.Json.VoiceSettingsBase.VoiceSettingsMode.ShortcutKeyCombo.Type.Keyboard);
                    voiceSettingsSet.mode.shortcut = new[] { shortcut };
                }
                if (isChanged)
                {
                    Debug.Log("Voice settings changed, updating them");
                    Call(
                        "SET_VOICE_SETTINGS",
                        voiceSettingsSet,
                        (voiceSetMsg, voiceSetResponse) =>
                        {
                            // Reads from the GET reply, not the SET reply, so this compares the
                            // sent settings against the earlier read.
                            var setSettings = voiceGetResponse.GetData<VoiceSettingsGet>();
                            var voiceSetSettings2 = VoiceSettingsSet.Create(voiceSettingsGet);
                            bool isChanged2 = Singleton<DiscordSettings>.Instance.UpdateDataFromSettings(voiceSettingsSet, voiceSettingsGet);
                            if (isChanged2)
                            {
                                Debug.LogWarning("Some settings changed after setting them, smth is wrong!");
                                Debug.LogWarning("Send: " + Newtonsoft.Json.JsonConvert.SerializeObject(voiceSettingsSet));
                                Debug.LogWarning("Recieved: " + Newtonsoft.Json.JsonConvert.SerializeObject(setSettings));
                            }
                        });
                }
            });
    }

    private void Send<T>(T jsonData)
    {
        string json = UnityEngine.JsonUtility.ToJson(jsonData);

        WebSocket.Send(json);
        // Credential payloads are kept out of the log.
        if (jsonData is ClientCMD<ClientAuthenticate> || jsonData is ClientCMD<ClientAuthorize>)
        {
            Debug.Log("CLIENT websocket send: credentials request");
        }
        else
        {
            Debug.Log("CLIENT websocket send: " + json);
        }
    }

    /// <summary>
    /// A nonce is always sent, so the reply is routed by nonce even with no handler and then
    /// dropped.
    /// </summary>
    private void Call<T>(string command, T args, Action<MessageEventArgs, ClientBaseResponce> handler = null)
    {
        string nonce = System.Guid.NewGuid().ToString("N");

        if (handler != null)
        {
            Handlers.Add(nonce, handler);
        }

        Send(new ClientCMD<T>
        {
            cmd = command,
            nonce = nonce,
            args = args
        });
    }

    private void Subscribe<T>(string subscribeEvent, T args, Action<MessageEventArgs, ClientBaseResponce> handler = null)
    {
        string nonce = System.Guid.NewGuid().ToString("N");
        if (handler != null)
        {
            Handlers.Add(nonce, handler);
        }
        Send(new ClientEVT<T>
        {
            cmd = "SUBSCRIBE",
            evt = subscribeEvent,
            nonce = nonce,
            args = args
        });
    }
    

    /// <summary>
    /// -1 means any ERROR event counts.
    /// </summary>
    private bool IsError(ClientBaseResponce response)
    {
        return IsError(response, -1);
    }

    /// <summary>
    /// With a specific code, an ERROR event with a different code is not treated as an error.
    /// </summary>
    private bool IsError(ClientBaseResponce response, int code)
    {
        if (response.evt == "ERROR")
        {
            if (code == -1)
            {
                return true;
            }

            var json = SimpleJSON.JSON.Parse(response.GetDataString());
            if (code == json["code"].AsInt)
            {
                return true;
            }
        }
        return false;
    }
}
