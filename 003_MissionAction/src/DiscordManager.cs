/*
 * Connects the game to Discord voice once a Photon lobby is joined, either through a socket on its
 * own or through GameBridge, which first reports a port to connect to. Callbacks from GameBridge
 * only enqueue work, and Update runs that work later. The ready callback stores the port, and
 * storing a positive port starts the client. When the socket is ready, the user saved in
 * PlayerPrefs is authenticated, or new user data is created if there is none or its token has
 * expired. After authentication the user record is saved again, voice settings are sent, and the
 * user joins the team channel if a map is being played.
 */
using System;
using ServerCommon.DataClasses;
using Discord.Json;
using UnityEngine;

[RequireComponent(typeof(DiscordClient))]
public class DiscordManager : Singleton<DiscordManager>
{
    [Header("Использовать ли дискорд вообще")]
    public bool UseDiscord = true;
    [SerializeField]
    private bool UseSDK = true;
    [SerializeField]
    private bool PrintSdkLogs = false;

    public bool SocketConnectError { get; private set; }

    private DiscordClient Client;
    private DiscordUser SavedUser;

    private GameBridge.ReadyCallback ReadyCallback;
    private GameBridge.UpdatingCallback UpdatingCallback;
    private GameBridge.ErrorCallback ErrorCallback;

    /// <summary>
    /// GameBridge callbacks never touch game state directly. They queue lambdas here, and Update
    /// drains the queue.
    /// </summary>
    private ConcurrentQueue<Action> PluginInvoker = new ConcurrentQueue<Action>();

    private bool SettingsDiscordEnabled
    {
        get
        {
            return Singleton<DiscordSettings>.Instance.UseDiscord;
        }
    }

    private int _PortToConnect = -1;
    /// <summary>
    /// Assigning a positive port is what starts the client in SDK mode, so DiscordReady's
    /// assignment is the trigger. Assigning -1 in CloseLibrary makes SdkLoaded false again.
    /// </summary>
    private int PortToConnect
    {
        get
        {
            return _PortToConnect;
        }
        set
        {
            _PortToConnect = value;
            if (value > 0)
                StartClientIfNeeded();
        }
    }

    /// <summary>
    /// True when the SDK is not used, or when it has already reported a port, so
    /// StartClientIfNeeded waits on the port only in SDK mode.
    /// </summary>
    private bool SdkLoaded
    {
        get
        {
            return !UseSDK || PortToConnect > 0;
        }
    }

    private bool IsPlayingMap = false;

    private void Awake()
    {
        base.Awake();
        if (UseDiscord)
        {
            Client = GetComponent<DiscordClient>();
            LoadUser();
        }
    }

    private void OnEnable()
    {
        if (UseDiscord)
        {
            Client.OnMessageReady += SocketReady;
            Client.OnCantConnect += SocketCantConnect;
            Client.OnAuthenticated += UserAutheticated;
            PhotonLauncher.Ref.LobbyWasJoined.AddListener(LobbyWasJoined);
            PhotonLauncher.OnRoomJoined += MapLoaded;
            PhotonLauncher.OnRoomLeft += MapUnloading;
        }
    }

    private void OnDisable()
    {
        if (UseDiscord)
        {
            Client.OnMessageReady -= SocketReady;
            Client.OnCantConnect -= SocketCantConnect;
            Client.OnAuthenticated -= UserAutheticated;
            PhotonLauncher.Ref.LobbyWasJoined.RemoveListener(LobbyWasJoined);
            PhotonLauncher.OnRoomJoined -= MapLoaded;
            PhotonLauncher.OnRoomLeft -= MapUnloading;
            // In SDK mode, disabling also shuts GameBridge down and clears the port, so a later
            // lobby join runs InitLibrary from scratch.
            if (UseSDK)
                CloseLibrary();
        }
    }
    void Update()
    {
        // Each action runs in its own try block, so one throwing action is logged and the rest of
        // the queue still runs in the same frame.
        if (PluginInvoker != null)
        {
            while (PluginInvoker.Count > 0)
            {
                try
                {
                    var action = PluginInvoker.Dequeue();
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError("PluginInvoker exception: " + e);
                }
            }
        }
    }

    /// <summary>
    /// A lobby join is the entry point. In SDK mode it loads the library, and the port callback
    /// then starts the client. Without the SDK it starts the client directly.
    /// </summary>
    private void LobbyWasJoined()
    {
        if (UseDiscord)
        {
            if (UseSDK)
                InitLibrary();
            else
                StartClientIfNeeded();
        }
    }
    private void MapLoaded()
    {
        IsPlayingMap = true;
        // The join here and the one in UserAutheticated both need authentication and a map in
        // play, so whichever of the two events comes second sends the join request.
        AddUserToChannelIfNeeded(SavedUser);
    }
    private void MapUnloading()
    {
        IsPlayingMap = false;
    }

    public void StartClientIfNeeded(bool forceRestart = false)
    {
        // Being in a map counts as being in a lobby. Outside both, only a warning is logged and
        // the start condition below fails.
        bool isLobbyJoined = PhotonLauncher.Ref.IsLobbyJoined || IsPlayingMap;
        if (!isLobbyJoined)
            Debug.LogWarning("Trying to call discord start, while not in lobby/game");

        // Without forceRestart, an already authenticated client is not restarted. The user's
        // Discord setting from DiscordSettings must also be on.
        bool canStart = forceRestart || !Client.IsAutheticated;
        if (UseDiscord && SdkLoaded && isLobbyJoined && canStart && SettingsDiscordEnabled)
        {
            Debug.Log("Starting Discord client");
            // Any open socket is closed first, and the error flag is cleared, so a restart begins
            // from a clean connection.
            StopClient();

            if (UseSDK)
                Client.ConnectSocket(PortToConnect);
            else
                Client.ConnectSocket();
        }
    }

    public void StopClient()
    {
        if (Client.IsConnected)
            Client.CloseSocket();
        SocketConnectError = false;
    }

    private void SocketReady()
    {
        // Decides how to log in once the socket is up. With no saved user it creates user data.
        // With a saved token that is still fresh it authenticates. With an expired token it
        // creates user data again.
        if (SavedUser == null)
        {
            Client.CreateUserData();
        }
        else
        {
            if (!SavedUser.NeedTokenRefresh)
                Client.AuthenticateUser(SavedUser);
            else
            {
                Debug.LogWarning("Discord user token expired, creating new, not implemented properly");
                Client.CreateUserData();
            }
        }
    }

    private void SocketCantConnect()
    {
        SocketConnectError = true;
    }

    private void UserAutheticated(DiscordUser user)
    {
        Debug.Log("Discord user " + user.discord_id + " autheticated");

        UpdateUser(user);
        Client.UpdateVoiceSettings();
        // The authenticated user is saved first, so SavedUser is already the fresh record when it
        // is passed on for the channel join.
        AddUserToChannelIfNeeded(SavedUser);
    }

    private void LoadUser()
    {
        // The user is stored as JSON under "USER_DISCORD_DATA". UpdateUser writes the same key, so
        // a login persists across sessions.
        string userJson = PlayerPrefs.GetString("USER_DISCORD_DATA", string.Empty);
        if (!string.IsNullOrEmpty(userJson))
            SavedUser = DiscordUser.FromJson(userJson);
    }
    private void UpdateUser(DiscordUser user)
    {
        SavedUser = user;
        string json = user.GetJson();
        PlayerPrefs.SetString("USER_DISCORD_DATA", json);
    }
    public void VoiceSettingsChanged()
    {
        if (Client.IsAutheticated)
            Client.UpdateVoiceSettings();
    }

    private void AddUserToChannelIfNeeded(DiscordUser user)
    {
        // Leaves silently when not authenticated or not in a map. MapLoaded and UserAutheticated
        // call this again once the missing condition is met.
        if (!Client.IsAutheticated || !IsPlayingMap)
            return;

        Debug.Log(string.Format("Requesting user to join the channel as team: {0}, name: {1}", PlayerData.CurrentTeam, PhotonLauncher.Ref.GetNickname()));
        var json = new DiscordUserConnect()
        {
            nickname = PhotonLauncher.Ref.GetNickname(),
            team = PlayerData.CurrentTeam,
            user = user
        };
        Client.ConnectToTheChannel(json);
    }

    private void InitLibrary(bool forceReload = false)
    {
        // Once a port is known, this skips work unless forceReload is set. CloseLibrary resets the
        // port, so DiscordError's close-then-init does load again.
        if (!SdkLoaded || forceReload)
        {
            Debug.LogWarning("Discord SDK Init");
            Debug.LogWarning("Discord SDK Init1/5");
            // Each delegate is kept in a field, so the object handed to GameBridge stays
            // referenced after this method returns.
            ReadyCallback = DiscordReady;
            Debug.LogWarning("Discord SDK Init2/5");
            GameBridge.SetReadyCallback(ReadyCallback, UIntPtr.Zero);
            Debug.LogWarning("Discord SDK Init3/5");
            UpdatingCallback = DiscordUpdating;
            GameBridge.SetUpdatingCallback(UpdatingCallback, UIntPtr.Zero);
            Debug.LogWarning("Discord SDK Init4/5");
            ErrorCallback = DiscordError;
            GameBridge.SetErrorCallback(ErrorCallback, UIntPtr.Zero);
            Debug.LogWarning("Discord SDK Init5/5");
            GameBridge.Initialize(Client.ClientID, Application.streamingAssetsPath);
            Debug.LogWarning("Discord SDK Init end");
        }
    }

    private void CloseLibrary()
    {
        Debug.LogWarning("Discord SDK Close");
        StopClient();
        GameBridge.Shutdown();
        PortToConnect = -1;
    }

    private void DiscordReady(ushort port, UIntPtr context)
    {
        // The port is assigned inside the queued action, so StartClientIfNeeded runs from Update
        // and not on the callback's own call.
        PluginInvoker.Enqueue(() =>
        {
            Debug.LogWarning("Discord SDK ready, port: " + port);
            PortToConnect = port;
        });
    }

    private void DiscordUpdating(uint progress, UIntPtr context)
    {
        PluginInvoker.Enqueue(() =>
        {
            Debug.Log("Discord SDK update progress: " + progress);
        });
    }

    private void DiscordError(uint code, string message, UIntPtr context)
    {
        PluginInvoker.Enqueue(() =>
        {
            Debug.LogErrorFormat("Discord SDK Error: {0} - {1}", code, message);
            // Only these two codes restart the library, by closing it and loading it again. Other
            // errors are just logged.
            if (code == GameBridge.ERROR_ALREADY_INITIALIZED || code == GameBridge.ERROR_FATAL)
            {
                CloseLibrary();
                InitLibrary();
            }
        });
    }

    private void DiscordOutput(uint type, string message, UIntPtr context)
    {
        PluginInvoker.Enqueue(() =>
        {
            // Type 1 is logged as plain output and type 2 as an error. Any other type is logged as
            // an error along with its code.
            switch (type)
            {
                case 1:
                    Debug.LogFormat("Discord Log || {0}", message);
                    break;
                case 2:
                    Debug.LogErrorFormat("Discord Log || {0}", message);
                    break;
                default:
                    Debug.LogErrorFormat("Discord Log (unknown code: {0}) || {1}", type, message);
                    break;
            }
        });
    }
}
