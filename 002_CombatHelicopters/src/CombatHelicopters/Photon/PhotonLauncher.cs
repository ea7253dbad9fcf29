/*
 * Connects the game to its Photon servers through one static PhotonStarter, and turns that
 * connector's callbacks into lobby, pregame, room, chat and helicopter-spawn behaviour. At
 * startup, PrepareBeforePlatform must run before PrepareAfterPlatform. It creates the Starter, and
 * RegularUpdate then drives the Starter's service loop on a fixed timer. A battle goes from a
 * pregame room or a direct request into the LoadMap coroutine. LoadMap loads a map bundle and a
 * mode bundle as scenes, then creates or joins the Photon room, and the WeJoinedRoom callback
 * follows. In a battle, losing or clearing a helicopter schedules the HUD helicopter chooser
 * through one restartable coroutine. Choosing from it calls TakeHelicopter, which spawns the next
 * local helicopter. Leaving a room is handled by WeLeftRoomWorker, which restores the lobby and
 * publishes the "hangar" presence state again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Enhanced.Level;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.GUI;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.GUI.Lobby.Chat;
using CombatHelicopters.GUI.Lobby.SteamFriends;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.WorldCommon.Managers;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using JEM.Unity.Common;
using JEM.Unity.UI;
using JetBrains.Annotations;
using Photon.LoadBalancing.GameCommon.DataClasses;
using ServerCommon.DataClasses;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using GUIPlayBrowser = CombatHelicopters.Enhanced.GUI.Lobby.EnhancedGUIPlayBrowser;
using GUIPlayMultiplayerLobby = CombatHelicopters.Enhanced.GUI.Lobby.EnhancedGUIPlayMultiplayerLobby;
using GUIPlayMenu = CombatHelicopters.GUI.Lobby.PlayMenuGUI;

namespace CombatHelicopters.Photon
{
    public sealed partial class PhotonLauncher : JEMSingletonBehaviour<PhotonLauncher>
    {
        /// <summary>
        /// Callback for one named chat channel; ChatMessageReceived passes it the raw message text
        /// when a message arrives on that channel.
        /// </summary>
        public delegate void CallChatChannel(string withMessage);

        /// <summary>
        /// Holds the arguments of LoadMapThenJoinRoom while the slot reservation is pending, so
        /// ReservationConfirmed can start LoadMap for the same room.
        /// </summary>
        private class LoadMapRequest
        {
            public string MapName;
            public string ModeName;
            public string RoomName;
            public bool IsMission;
        }

        /// <summary>
        /// The four prefabs here are instantiated by LoadCombatScenePrefabs through CreatePrefab,
        /// which reuses an existing active object with the same name.
        /// </summary>
        public GameObject aimAxisPrefab;

        public GameObject weaponBuildingDamagePrefab;

        /// <summary>
        /// Deactivated in OnAwake, so instances created from it start inactive;
        /// LoadCombatScenePrefabs then activates its own instance explicitly.
        /// </summary>
        public GameObject hudPrefab;

        public GameObject atgmPostProcessDayPrefab;
        public GameObject atgmPostProcessNightPrefab;

        public GameObject matchLogicPrefab;

        public PhysicMaterial heliPhysicMaterial;

        public Material defaultTerrainMaterial;

        /// <summary>
        /// Fetched from this GameObject in PrepareBeforePlatform. Update enables it only while the
        /// client is in a room that is no longer waiting, and ClearMap writes the round counters
        /// into it.
        /// </summary>
        private RoundData RoundData;

        internal const int TickRate = 25;
        protected GameObject hangarObject;

        /// <summary>
        /// Set by TryLoginLocalOnInstance and cleared by EndLocalPlay. While it is set, the
        /// network-issue handlers skip Starter adjustments and GetNickname returns a fixed local
        /// name.
        /// </summary>
        private bool offlinePlay;

        /// <summary>
        /// Lets EndBattle send the match results only once per loaded map; LoadMap resets it to
        /// false after each load.
        /// </summary>
        private bool MatchResultsSent;

        private bool SteamCoplaySaved;

        private bool genuineCheckCanBeDone;

        /// <summary>
        /// Set when "-gottagofast" is on the command line during the first ApplyResolution call; it
        /// stops OnNetworkTooSlow from adjusting the Starter.
        /// </summary>
        private bool GottaGoFast = false;

        private int lastFriendIndex;

        /// <summary>
        /// The pending join request; ReservationConfirmed acts only when the confirmed room name
        /// matches this request's RoomName.
        /// </summary>
        private LoadMapRequest lastRequest;

        /// <summary>
        /// Backing field of Playing. Write through the property so that OnPlayingStateChanged fires
        /// on real changes.
        /// </summary>
        private bool PlayingValue;

        /// <summary>
        /// True after InitializeLobby, and false once LoadMap has loaded a map scene.
        /// </summary>
        public bool IsHangar { get; private set; }

        private global::PhotonLocalHelicopter _currentLocalHelicopter;

        private int lostCount;

        private bool HelicopterWasLost;

        /// <summary>
        /// Nullable, so the first Update that has a Starter always sees a difference and reports
        /// the initial state through OnStateWasChanged.
        /// </summary>
        private ClientState? PreviousState;
        /// <summary>
        /// RegularUpdate uses lastUpdate as the start of its current one-second window;
        /// updatesLastSecond counts the ticks in that window.
        /// </summary>
        private float lastUpdate;
        /// <summary>
        /// Time at which RegularUpdate next runs its periodic room check; it is pushed 2 to 4 whole
        /// seconds ahead each time.
        /// </summary>
        private float nextCheckTime;
        private int updatesLastSecond;
        private bool endBattleRecorded;
        /// <summary>
        /// Results of the last battle. EndBattle or an override sets it, ClearMap clears it to
        /// null, and SendEndBattle sends it as it stands, which may be null.
        /// </summary>
        private MatchResults lastMatchResults;
        private bool inRoom;
        /// <summary>
        /// Upper end of loadingProgress; LoadMap reports progress on a 0 to 100 scale.
        /// </summary>
        private const float MaxLoadProgress = 100f;
        public bool LoadingHistorical;
        /// <summary>
        /// Set by PrepareForTrainingFlight. Losing or clearing the helicopter then ends the
        /// training flight instead of scheduling the helicopter chooser.
        /// </summary>
        private bool trainingFlightInProgress;
        private int issuesToClear;

        /// <summary>
        /// Map bundles and multiplayer mode bundles share this folder; only singleplayer mission
        /// modes come from the separate folder below. GetPathToMode picks between the two.
        /// </summary>
        public static string MapsPath
        {
            get { return Application.streamingAssetsPath + "/MapBundles/"; }
        }

        public static string MissionsMultiplayerPath
        {
            get { return Application.streamingAssetsPath + "/MapBundles/"; }
        }

        public static string MissionsSingleplayerPath
        {
            get { return Application.streamingAssetsPath + "/MapBundles_Missions/"; }
        }

        public static string PaintPath
        {
            get { return Application.streamingAssetsPath + "/Paint/"; }
        }

        /// <summary>
        /// Created in PrepareBeforePlatform. Members that dereference it without a null check, such
        /// as RoundTripTime, State and GetRoomsAmount, need that method to have run first.
        /// </summary>
        public static PhotonStarter Starter { get; private set; }

        public string MasterName { get; private set; }

        public string BuildVersion
        {
            get { return Application.version; }
        }

        public int RoundTripTime
        {
            get { return Starter.loadBalancingPeer.RoundTripTime; }
        }

        public ClientState State
        {
            get { return Starter.GetState(); }
        }

        /// <summary>
        /// Also true before PrepareBeforePlatform has created the Starter. Both the freshly created
        /// and the disconnected client states count as disconnected.
        /// </summary>
        public static bool IsDisconnected
        {
            get { return Starter == null || Starter.GetState() == ClientState.PeerCreated || Starter.GetState() == ClientState.Disconnected; }
        }

        public static bool IsLobbyJoined
        {
            get { return Starter != null && Starter.GetState() == ClientState.JoinedLobby; }
        }

        public bool IsOfflinePlay
        {
            get { return offlinePlay; }
        }

        /// <summary>
        /// LoadMap sets LevelIsLoading before it checks this. LoadingWasStarted therefore fires at
        /// once only if the lobby is already joined; otherwise OnStateWasChanged fires it when the
        /// JoinedLobby state arrives.
        /// </summary>
        public static bool IsLevelLoading
        {
            get { return IsLobbyJoined && LevelIsLoading; }
        }

        private readonly string appId = "YOUR_PHOTON_APP_ID";
        /// <summary>
        /// Default master address. PrepareBeforePlatform replaces it with
        /// GameSettings.SpecialServer when that is set. SetServerAddress replaces it later unless
        /// special-address mode is on.
        /// </summary>
        private string MasterAddress = "10.1.231.2:5055";

        public bool steamMode = true;

        private bool firstResolution = true;

        /// <summary>
        /// Set to true by every network-issue handler; when the client state later becomes Joined,
        /// OnStateWasChanged calls ReadjustNetwork because of it.
        /// </summary>
        private ObscuredBool systemWasUnresponsive = false;
        
        private readonly long heliborneId             = 480;
        private readonly int maxFriendIndexesPerCheck = 20;

        /// <summary>
        /// Counts how many times each helicopter model was taken locally in the current room;
        /// WeLeftRoomWorker clears it.
        /// </summary>
        private readonly Dictionary<string, int>      takes = new Dictionary<string, int>();
        /// <summary>
        /// The general chat queue keeps at most chatSize lines. Each combat queue, public and team,
        /// keeps at most combatChatSize lines, and the oldest line is dropped first.
        /// </summary>
        private readonly int chatSize = 90;
        private readonly Queue<string> chatQueue = new Queue<string>();
        private readonly int combatChatSize = 60;
        private readonly Queue<string> combatChatQueue = new Queue<string>();
        private readonly Queue<string> combatTeamchatQueue = new Queue<string>();

        private bool usingSpecialAddress;
        /// <summary>
        /// Static, so it outlives the launcher instance; IsSteamFriend only checks whether a name
        /// is present as a key.
        /// </summary>
        private static readonly Dictionary<string, string> SteamFriendsInGame = new Dictionary<string, string>();

        /// <summary>
        /// Maps a chat channel name to the callback that receives its messages;
        /// RefreshChatChannelCallback removes entries whose callback is null.
        /// </summary>
        private readonly Dictionary<string, CallChatChannel> chatChannels = new Dictionary<string, CallChatChannel>();
        /// <summary>
        /// The single extra chat channel the Starter is subscribed to; an empty string means no
        /// extra subscription.
        /// </summary>
        private string additionalChannelSubscription = "";

        private string lastBattleName = "";

        /// <summary>
        /// Team reported by WeJoinedRoom; HUDHelicopterChoosen passes it on to TakeHelicopter.
        /// </summary>
        private int playerTeam = 1;

        private readonly string battleType = "Skirmish";

        public Vector3 LastLightWorldDirection = Vector3.zero;

        private bool showGUI = true;

        /// <summary>
        /// Static per-pregame deadlines, in Time.time seconds, before which IsPregameJoinable
        /// refuses a pregame the player was kicked from.
        /// </summary>
        private static readonly Dictionary<string, float> PregameKickTimeouts = new Dictionary<string, float>();

        /// <summary>
        /// Set by WeJoinedRoom to the map of the room last joined.
        /// </summary>
        public static string LastMapName = "N/A";

        public static bool WasDisconnectedByUser { get; set; }
        
        #region System Launching

        /// <summary>
        /// Deactivating the prefab asset means clones made from it start inactive until
        /// LoadCombatScenePrefabs turns them on.
        /// </summary>
        protected override void OnAwake()
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("PhotonLauncher.OnAwake()");
            }
            hudPrefab.SetActive(false);
        }

        /// <summary>
        /// Removes the scene-change handler added in PrepareBeforePlatform, so a destroyed launcher
        /// no longer receives scene events.
        /// </summary>
        protected override void OnSingletonDestroyed()
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("PhotonLauncher.OnSingletonDestroyed()");
            }
            
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        }

        /// <summary>
        /// The startup steps run in order. RoundData and the lobby are prepared first. The master
        /// address is then chosen, the Starter is created, and the 0.04-second tick starts, which
        /// is 25 calls per second. runInBackground keeps that tick running while the window is
        /// unfocused. The IsInvoking check stops a second call from scheduling a duplicate tick.
        /// </summary>
        internal IEnumerator PrepareBeforePlatform()
        {
                this.RoundData = GetComponent<RoundData>();
                InitializeLobby();

                if (GameSettings.SpecialServer != "")
                {
                    Debug.Log("Changing master server address to special " + GameSettings.SpecialServer);
                    this.MasterAddress = GameSettings.SpecialServer;
                    usingSpecialAddress = true;
                }

                Starter = new PhotonStarter(this.MasterAddress, appId, BuildVersion);
                Starter.SetLauncher(this);

                Application.runInBackground = true;

                if (!IsInvoking("RegularUpdate"))
                {
                    InvokeRepeating("RegularUpdate", 0.04f, 0.04f);
                }

                ApplyResolution();

            // Unity keeps only root objects across scene loads, so the launcher is marked to
            // survive only when it has no parent. LoadMap's single-mode scene load relies on this.
            if (gameObject.transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }

            genuineCheckCanBeDone = Application.genuineCheckAvailable;

            // The anti-cheat injection detector reports its findings through
            // OnNetworkUnrecognizedOperation, which receives the reason string.
            InjectionDetector.StartDetection(OnNetworkUnrecognizedOperation);

            SceneManager.activeSceneChanged += OnActiveSceneChanged;

            yield return new WaitForEndOfFrame();
            
            // Waits for all systems to prepare; the progress callback passed here ignores its
            // target name.
            yield return PhotonSystemPreparing.PrepareAllSystems(preparingTargetName => { });
        }

        /// <summary>
        /// Needs the Starter from PrepareBeforePlatform. It sets the Photon nickname to the
        /// platform user name and publishes the "hangar" presence state.
        /// </summary>
        internal IEnumerator PrepareAfterPlatform()
        {
            Starter.SetNickname(EnhancedPlatform.GetController().GetUserName());
            EnhancedPlatform.GetController().RPCResolver.UpdateState("hangar");
            yield return new WaitForEndOfFrame();
        }
        
        #endregion

        #region Game Settings

        /// <summary>
        /// Runs at startup and again whenever a lobby scene becomes active. It unloads the bundles
        /// the last LoadMap kept, then clears the list.
        /// </summary>
        public void InitializeLobby()
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("PhotonLauncher.InitializeLobby", this);
            }
            EnhancedAudio.ClearUnusedAudio();
            Resources.UnloadUnusedAssets();

            foreach (var bundle in LastLoadedBundles)
            {
                Debug.Log("PhotonLauncher.InitializeLobby: unloading map bundle - " + bundle.name);
                // Unload(false) frees only the bundle itself; assets already loaded from it stay
                // in memory until Resources.UnloadUnusedAssets or a scene change releases them.
                bundle.Unload(false);
            }

            LastLoadedBundles.Clear();

            IsHangar = true;
        }

        /// <summary>
        /// Applies the saved resolution and fullscreen mode. Only on the first call may the command
        /// line override them, with the "-startupResolution &lt;fullscreen&gt; &lt;width&gt;
        /// &lt;height&gt;" flag.
        /// </summary>
        public void ApplyResolution()
        {
            var currentResolution = GameSettings.GetResolutionPair();

            Debug.Log("PhotonLauncher.ApplyResolution: ApplyResolution currentResolution = " + currentResolution[0] + " x " + currentResolution[1]);

            var requestedFullscreen = GameSettings.GetFullscreenMode();

            if (firstResolution)
            {
                firstResolution = false;

                // "-startupResolution 1 1920 1080" gives a 1920 x 1080 fullscreen mode. Any
                // fullscreen value other than "1" means windowed. Three values must follow the
                // flag, and width and height must be integers or int.Parse throws. If the flag
                // appears more than once, the last occurrence wins.
                String[] args = Environment.GetCommandLineArgs();

                String argWidth  = "";
                String argHeight = "";
                String argFS     = "";

                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "-startupResolution")
                    {
                        argFS     = args[i + 1];
                        argWidth  = args[i + 2];
                        argHeight = args[i + 3];

                        Debug.Log("PhotonLauncher.ApplyResolution: -startupResolution argument found, with following: " + args[i + 1] + ", " + args[i + 2] + "," + args[i + 3]);
                    }
                    else if (args[i] == "-gottagofast")
                    {
                        GottaGoFast = true;
                    }
                }

                if (argFS != "")
                {
                    bool   resFS     = argFS == "1" ? true : false;
                    int    resWidth  = int.Parse(argWidth);
                    int    resHeight = int.Parse(argHeight);

                    Debug.Log("PhotonLauncher.ApplyResolution: We have startup resolution arguments: " + resWidth + " x " + resHeight + ", fullscreen = " + resFS.ToString());

                    currentResolution[0]        = resWidth;
                    currentResolution[1]        = resHeight;
                    requestedFullscreen         = resFS;
                }
            }

            // Later calls skip the command-line block and apply only the values from GameSettings.
            Screen.SetResolution(currentResolution[0], currentResolution[1], requestedFullscreen);
        }

        /// <summary>
        /// All five network-issue handlers set systemWasUnresponsive. They differ in when they
        /// adjust the Starter and call ReadjustNetwork: this one does both only online and only
        /// without "-gottagofast".
        /// </summary>
        public void OnNetworkTooSlow()
        {
            Debug.LogError("PhotonStarter: Network issues - too slow");

            systemWasUnresponsive = true;

            if (!IsOfflinePlay && !GottaGoFast)
            {
                Starter.AdjustForNetworkIssues(NetworkHealth.TooSlow);

                ReadjustNetwork();
            }
        }

        /// <summary>
        /// The adjustment and ReadjustNetwork are both skipped in offline play.
        /// </summary>
        public void OnNetworkSyncDisrupted()
        {
            Debug.LogError("PhotonStarter: Network issues - sync disrupted");

            systemWasUnresponsive = true;

            if (!IsOfflinePlay)
            {
                Starter.AdjustForNetworkIssues(NetworkHealth.SyncLost);

                ReadjustNetwork();
            }
        }

        /// <summary>
        /// The anti-cheat detector's callback. The Starter is adjusted only online, but
        /// ReadjustNetwork runs in every case.
        /// </summary>
        public void OnNetworkUnrecognizedOperation(String reason)
        {
            Debug.LogErrorFormat("PhotonStarter: Network issues - unrecognized operation '{0}'", reason);

            systemWasUnresponsive = true;

            if (!IsOfflinePlay)
            {
                Starter.AdjustForNetworkIssues(NetworkHealth.UnrecognizedOperation, reason);
            }

            ReadjustNetwork();
        }

        public void OnNetworkAddressTableIsWrong()
        {
            Debug.LogError("PhotonStarter: Network issues - address table is wrong");

            systemWasUnresponsive = true;

            if (!IsOfflinePlay)
            {
                Starter.AdjustForNetworkIssues(NetworkHealth.WrongAddressTable);

                ReadjustNetwork();
            }
        }

        /// <summary>
        /// Uses NetworkHealth.Default for the adjustment; ReadjustNetwork runs even in offline
        /// play.
        /// </summary>
        public void OnNetworkIssuesToClear()
        {
            Debug.LogErrorFormat("PhotonStarter: Network issues - have issues to clear");

            systemWasUnresponsive = true;

            if (!IsOfflinePlay)
            {
                Starter.AdjustForNetworkIssues(NetworkHealth.Default);
            }

            ReadjustNetwork();
        }

        /// <summary>
        /// A null address throws even when no launcher exists, and without an instance the call
        /// does nothing more. In special-address mode only the display name changes; otherwise the
        /// address goes to the Starter through NewAddress.
        /// </summary>
        public static void SetServerAddress([NotNull] string adr, string name = "")
        {
            if (adr == null)
                throw new ArgumentNullException("adr");
                
            if (Instance == null)
            {
                return;
            }

            if (Instance.usingSpecialAddress)
            {
                Debug.LogWarning("SPECIAL ADDRESS MODE: supressing server address change to " + adr + ", name = " + name);
                Instance.MasterName = name;
                return;
            }

            Instance.MasterName = name;
            Instance.MasterAddress = adr;

            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.Log("PhotonLauncher.SetServerAddress: Setting address for server: '" + adr + "', name: " + name);
            }

            Starter.NewAddress(Instance.MasterAddress);
        
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.Log("PhotonLauncher.SetServerAddress: Address for server after start: '" + Starter.MasterServerAddress + "'");
            }
        }
        #endregion

        #region Event Registration

        /// <summary>
        /// Initialised to empty lambdas so that OnRoomJoined() and OnRoomLeft() can be called
        /// without null checks; they are static, so subscribers carry over between launcher
        /// instances.
        /// </summary>
        public static Action OnRoomJoined = () => { };
        public static Action OnRoomLeft = () => { };
        /// <summary>
        /// The UnityEvents here are static as well. OnStateWasChanged and LoadMap invoke them, and
        /// FinishTrainingFlightCoroutine invokes TrainingFlightFinished.
        /// </summary>
        public static UnityEvent LoadingWasCompleted = new UnityEvent();
        public static UnityEvent GameWasDisconnected = new UnityEvent();
        public static UnityEvent TrainingFlightFinished = new UnityEvent();

        public static UnityEvent LoadingWasStarted = new UnityEvent();
        public static UnityEvent LobbyWasJoined = new UnityEvent();
        public static UnityEvent BattleWasLoaded = new UnityEvent();
        public static bool roomStarted = false;

        public bool IsSteamFriend(string name)
        {
            return SteamFriendsInGame.ContainsKey(name);
        }

        public static bool LegacyInterpolationEnabled { get; set; } = true;
        #endregion

        #region Launcher Pre-Flight Controls
        public static bool TryLoginLocal()
        {
            return GetInstance().TryLoginLocalOnInstance();
        }
       
        /// <summary>
        /// Offline login: it sets offlinePlay, starts a local match on the Starter and reports
        /// success to EnhancedMaster. It returns true in every case.
        /// </summary>
        public bool TryLoginLocalOnInstance()
        {
            Debug.Log("PhotonLauncher: Starting offline play");
            offlinePlay = true;
            Starter.PhotonStartLocalMatch();
            AuthenthicateSuccess();
            return true;
        }

        public void EndLocalPlay()
        {
            offlinePlay = false;
            Debug.Log("ended local play");
        }

        /// <summary>
        /// These three methods each resume EnhancedMaster's authorization with one outcome:
        /// success, failure, or an invalid version.
        /// </summary>
        public void AuthenthicateSuccess()
        {
            EnhancedMaster.GetInstance().ContinueAuthorizationProcess(EnhancedMasterRespond.Success);
        }

        public void AuthenthicateFailed()
        {
            EnhancedMaster.GetInstance().ContinueAuthorizationProcess(EnhancedMasterRespond.Failed);
        }

        public void AuthenthicateVersionFailed()
        {
            EnhancedMaster.GetInstance().ContinueAuthorizationProcess(EnhancedMasterRespond.InvalidVersion);
        }

        /// <summary>
        /// Stores the language that Localization reports after the change, not the raw langCode
        /// argument.
        /// </summary>
        public static void TrySetLanguage(string langCode)
        {
            CombatHelicopters.HUD.Localization.SetLanguage(langCode);

            EnhancedSettings.SettingsWorker.SetString("Localization.CurrentLanguage", CombatHelicopters.HUD.Localization.CurrentLanguage);
        }
        #endregion

        #region Adjustment and Readjustments

        /// <summary>
        /// Only logs the current stack trace, so the log shows which handler asked for the
        /// readjustment.
        /// </summary>
        public void ReadjustNetwork()
        {
            Debug.Log("Readjusting network stack => " + new System.Diagnostics.StackTrace().ToString());
        }
        #endregion

        /// <summary>
        /// Settings are saved before anything shuts down. The Photon disconnect through DoQuitWork
        /// comes before the Steam API shutdown and the quit; OnApplicationQuit then runs DoQuitWork
        /// again.
        /// </summary>
        public static void QuitGame()
        {
            EnhancedSettings.SettingsWorker.Save();

            Debug.Log("Quit();");
            if (Instance != null)
            {
                Instance.DoQuitWork();
            }
            Steamworks.SteamAPI.Shutdown();
            Application.Quit();
        }

        /// <summary>
        /// Records whether the user caused the disconnect, ends any offline play, and then
        /// disconnects the Starter.
        /// </summary>
        public static void Disconnect(in bool disconnectedByUser)
        {
            WasDisconnectedByUser = disconnectedByUser;

            GetInstance().EndLocalPlay();
            Starter.PhotonDisconnect();
        }

        /// <summary>
        /// The state values match those published through RPCResolver.UpdateState. "lobby" waits to
        /// join a pregame, and "pve" or "pvp" wait to join a running battle. Any other state, or a
        /// missing lobby GUI, does nothing.
        /// </summary>
        public static void ExternalJoinGame(string state, string battle)
        {
            if (GUIPlayMultiplayerLobby.Instance == null)
            {
                return;
            }

            switch (state)
            {
                case "lobby":
                    GUIPlayMultiplayerLobby.Instance.WaitForExternalGameJoin(true, battle);
                    return;
                case "pve":
                case "pvp":
                    GUIPlayMultiplayerLobby.Instance.WaitForExternalGameJoin(false, battle);
                    return;
            }
        }

        #region Server Actors
        
        /// <summary>
        /// Only the first generation is sent, so an empty list throws.
        /// </summary>
        public void CreatePregameRequest(string mapName, string modeName, List<int> generations, EnhancedNationTeam side, string password = "", bool isMission = false)
        {
            Starter.PhotonCreatePregame(mapName, modeName, generations[0], password, side, isMission);
        }

        #region Map Loading routines
        /// <summary>
        /// Loads a historical map with no room name and isHistorical set, so after loading LoadMap
        /// creates a new room when generations is not null. An empty map or mode name is logged and
        /// ignored.
        /// </summary>
        public void LoadHistoricalMap(bool isMatchmaking, string mapName, string modeName, List<int> generations, string password = "")
        {
            if (mapName == "")
            {
                Debug.LogError("LoadHistoricalMap without mapName!");
                return;
            }

            if(modeName == "")
            {
                Debug.LogError("LoadHistoricalMap without modeName!");
                return;
            }

            Debug.Log("Starting LoadHistoricalMap map: " + mapName + ", modeName: " + modeName);
            Starter.PhotonStartLocalMatch();
            StartCoroutine(LoadMap(mapName, isMatchmaking, modeName, "", generations, password, false, true));
        }

        /// <summary>
        /// Plays offline when the sandbox player amount is 0 or offline play is already active.
        /// </summary>
        public void LoadSinglePlayerMap(string mapName, string mission, List<int> generations, string password = "")
        {
            LoadSinglePlayerMap(mapName, mission, generations, PlayerData.SandboxSettings.PlayerAmount == 0 || offlinePlay, password);
        }

        /// <summary>
        /// The mode bundle name is built as map_mission, so map "alpha" with mission "m1" gives
        /// "alpha_m1", lowercased later in LoadMap. Missions always read from the singleplayer
        /// mission folder, and a local match is started first when offline.
        /// </summary>
        public void LoadSinglePlayerMap(string mapName, string mission, List<int> generations, bool isOfflinePlayer, string password = "")
        {
            if (mapName == "")
            {
                Debug.LogError("LoadSinglePlayerMap without mapName!");
                return;
            }
            if (mission == "")
            {
                Debug.LogError("LoadSinglePlayerMap without mission!");
                return;
            }
            Debug.Log("Starting singleplayer map: " + mapName + ", mission: " + mission);
            var modeName = mapName + "_" + mission;

            if (isOfflinePlayer)
            {
                Starter.PhotonStartLocalMatch();
            }
            StartCoroutine(LoadMap(mapName, false, modeName, "", generations, password, true));
        }

        /// <summary>
        /// The pregame's coop or PvP settings are applied before the mode check, so they stay in
        /// place even when an empty mode aborts the load. fromPregame makes LoadMap use
        /// JoinOrCreateRoom, and the pregame's Hash1 value becomes the room password.
        /// </summary>
        public void LoadMapThenJoinOrCreateRoom(string roomName, bool isMatchmaking, PregameRoom pregame)
        {
            if (pregame.IsCoop())
            {
                PlayerData.UseSandboxSettings(pregame.GetCoopSettings());
            }
            else
            {
                PlayerData.UsePvPSettings(pregame.GetPVPSettings());
            }
            
            if (pregame.Mode == "")
            {
                Debug.LogError("LoadMapThenJoinOrCreateRoom no mode info!");
                return;
            }
            
            var mapName                             = pregame.Map;
            var modeName                            = mapName + "_" + pregame.Mode;
            var gen                                 = new List<int>() {pregame.Generation};
            var password                            = pregame.Hash1;
            var isMission                           = pregame.IsCoop();
            var isHistorical                        = false;
            
            Debug.Log("LoadMapThenJoinOrCreateRoom: mapname = '" + mapName + "', modename = '" + modeName + "'");
            StartCoroutine(LoadMap(mapName, isMatchmaking, modeName, roomName, gen, password, isMission, isHistorical, true));
        }

        /// <summary>
        /// Without a mode the suffix "_mode_1" is used, so map "alpha" loads mode bundle
        /// "alpha_mode_1".
        /// </summary>
        public void LoadMapThenCreateRoom(bool isMatchmaking, string mapName, List<int> gen, string mode = "", string password = "")
        {
            var modeName            = mapName + (mode == "" ? "_mode_1" : "_" + mode);
            Debug.Log("LoadMapThenCreateRoom: mapName = '" + mapName + "', modeName = '" + modeName + "'");
            StartCoroutine(LoadMap(mapName, isMatchmaking, modeName, "", gen, password));
        }

        /// <summary>
        /// The first step of a two-step join. The request is stored and a slot is reserved for the
        /// current team; ReservationConfirmed later loads the map. Generations stay null, so
        /// LoadMap joins the named room instead of creating one.
        /// </summary>
        public void LoadMapThenJoinRoom(string mapName, string modeName, string roomName, bool isMissionRoom = false)
        {
            this.lastRequest     = new LoadMapRequest { MapName = mapName, ModeName = modeName, RoomName = roomName, IsMission = isMissionRoom };
            Starter.PhotonReserveSlot(this.lastRequest.RoomName, (int)PlayerData.CurrentTeam);
        }

        /// <summary>
        /// A confirmation for another room is only logged, and the stored request stays pending.
        /// </summary>
        public void ReservationConfirmed(string roomName, bool isMatchmaking )
        {
            Debug.Log("PhotonLauncher.ReservationConfirmed for " + roomName);
            if (this.lastRequest != null && this.lastRequest.RoomName == roomName)
            {
                StartCoroutine(LoadMap(this.lastRequest.MapName, isMatchmaking, this.lastRequest.ModeName, this.lastRequest.RoomName, null, "", this.lastRequest.IsMission));
                return;
            }
            if (this.lastRequest != null)
            {
                Debug.Log("PhotonLauncher.ReservationConfirmed for " + roomName + ", but lastRequest is for " + this.lastRequest.RoomName);
            }
        }
        public void ReservationFailed(string roomName)
        {
            Debug.Log("PhotonLauncher.ReservationFailed for " + roomName);
        }

        /// <summary>
        /// Treats a room failure as leaving the room, asking for a Photon reconnect at the end of
        /// WeLeftRoomWorker.
        /// </summary>
        public void RoomFailed()
        {
            Debug.Log("PhotonLauncher RoomFailed");
            WeLeftRoom(true);
        }
        #endregion

        /// <summary>
        /// While EnhancedMaster is still starting, a disconnect means the server could not be
        /// reached. Otherwise room cleanup runs if the client was in a room, or if the active scene
        /// is anything but the aerodrome.
        /// </summary>
        public void GotDisconnected()
        {
            Debug.Log("PhotonLauncher.GotDisconnected, inRoom=" + this.inRoom + ", masterStatus=" + EnhancedMaster.MasterStatus);


	        if (EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsStarting)
            {
                EnhancedMaster.GetInstance().ContinueAuthorizationProcess(EnhancedMasterRespond.CantReach);
                return;
            }
            var isInAerodrome = SceneManager.GetActiveScene().name.ToLower() == "aerodrome";
            
            if (this.inRoom || !isInAerodrome)
            {
                WeLeftRoom(false);
            }
        }
        #endregion

        #region Dropping Refactors
        public static void SubmitChat(string message)
        {
            Starter.SendChatMessage(message);
        }

        public static void SubmitChat(string channel, string message)
        {
            Starter.SendChatMessage(channel, message);
        }

        /// <summary>
        /// The message is sent, then echoed locally as an allied message, because the local copy is
        /// not read back from the network here.
        /// </summary>
        public void SubmitCombatChat(string nickname, string message, bool isTeamMessage)
        {
            bool devmessage = Starter.IsDevMessage(message);

            Starter.SendCombatMessage(nickname, message, isTeamMessage, devmessage);
            
            CombatMessageReceived(nickname, message, true, isTeamMessage, devmessage);
        }

        /// <summary>
        /// Returns the live queue, so callers see later messages and can change its contents.
        /// </summary>
        public Queue<string> GetChatQueue()
        {
            return (this.chatQueue);
        }

        public Queue<string> GetCombatChatQueue()
        {
            return (this.combatChatQueue);
        }
        #endregion

        #region Rooms
        private void JoinRoom(string roomName)
        {
            Starter.PhotonJoinRoom(roomName);
        }

        private void CreateRoom(string mapName, bool isMatchmaking, string modeName, List<int> gen,  string password = "", bool isMission = false, bool isHistorical = false)
        {
            Starter.PhotonCreateRoom(mapName, isMatchmaking, modeName, gen, password, isMission, isHistorical);
        }

        private void JoinOrCreateRoom(string roomName, bool isMatchmaking, string mapName, string modeName, List<int> gen, string password = "", bool isMission = false, bool isHistorical = false)
        {
            Starter.PhotonJoinOrCreate(roomName, isMatchmaking, mapName, modeName, gen, password, isMission, isHistorical);
        }

        /// <summary>
        /// Returns 0 when there is no Starter; GetRoomsAmount and GetRoomName have no such guard.
        /// </summary>
        public static int GetOnlineAmount()
        {
            return Starter != null ? Starter.GetLobbyOnlineAmount() : 0;
        }

        public static int GetRoomsAmount()
        {
            return Starter.GetInsideRoomsAmount();
        }
        
        public static string GetRoomName()
        {
            return Starter.GetCurrentRoomName();
        }
        #endregion

        public bool IsInGame()
        {
            return Starter.GetState() == ClientState.Joined;
        }

        /// <summary>
        /// Playing alone is not enough; the room must also have left its waiting state.
        /// </summary>
        public bool IsPlaying()
        {
            return Playing && !IsRoomWaiting();
        }

        public bool IsTrainingFlight()
        {
            return trainingFlightInProgress;
        }
        public bool IsRoomWaiting()
        {
            return Starter?.IsRoomWaiting() ?? false;
        }

        /// <summary>
        /// The client with the lowest actor id acts as room boss, which decides who sends match
        /// results in EndBattle. It is false when there is no Starter.
        /// </summary>
        public bool IsRoomBoss()
        {
            return (Starter?.IsLowestActorId() ?? false);
        }

        /// <summary>
        /// EndBattle also calls this by name, through Invoke, 10 seconds after a battle ends.
        /// </summary>
        public void LeaveRoom()
        {
            Starter.PhotonLeaveRoom();
            Playing = false;
        }

        /// <summary>
        /// Offline play takes priority over steamMode, and steamMode over the Starter's own
        /// nickname.
        /// </summary>
        public string GetNickname()
        {
            if (this.offlinePlay)
            {
                return "Player7";
            }
            else if (this.steamMode == true)
            {
                return EnhancedPlatform.GetController().GetUserName();
            }
            else
            {
                return Starter.GetNickname();
            }
        }

        public static string GetSteamIdString()
        {
            return EnhancedPlatform.GetController().GetUserID();
        }

        /// <summary>
        /// Fires OnPlayingStateChanged only when the value changes, so setting the same value again
        /// has no effect.
        /// </summary>
        private bool Playing
        {
            get { return this.PlayingValue; }

            set
            {
                if (this.PlayingValue != value)
                {
                    this.PlayingValue = value;
                    this.OnPlayingStateChanged(value);
                }
            }
        }
        
        /// <summary>
        /// Any pending chooser countdown is stopped so the chooser does not appear again after a
        /// helicopter is taken. The model "camera" loads a spectator camera instead of a
        /// helicopter, and the team is passed on as an EnhancedNationTeam.
        /// </summary>
        private void TakeHelicopter(SquadData.HelicopterData helicopter, int team = 0)
        {
            this.CurrentHelicopterData = helicopter;
            var model = helicopter.Model;
            var armament = helicopter.Armament;
            this.Playing = true;

            if ((WaitReadyForNextHelicopterCoroutine != null))
            {
                Debug.Log("Stopping WaitReadyForNextHelicopterCoroutine coroutine");
                StopCoroutine(this.WaitReadyForNextHelicopterCoroutine);
            }

            if (IngameHUD.Ref != null)
            {
                IngameHUD.Ref.StopHelicopterChooser();
            }

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("take " + model + " locally");
            }

            if (!takes.ContainsKey(model))
            {
                takes.Add(model, 0);
            }

            takes[model]++;

            if (model == "camera")
            {
                JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadLocalCamera(Starter);
            }
            else
            {
                JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadLocalHelicopter(model, Starter, (EnhancedNationTeam)team, armament);
            }
        }

        public void RegisterLocalHelicopter(global::PhotonLocalHelicopter localHeli)
        {
            this.CurrentLocalHelicopter = localHeli;
        }

        /// <summary>
        /// Setting it to null also clears CurrentHelicopterData, so the two are emptied together.
        /// </summary>
        public global::PhotonLocalHelicopter CurrentLocalHelicopter
        {
            get { return this._currentLocalHelicopter; }
            private set
            {
                this._currentLocalHelicopter = value;

                if (_currentLocalHelicopter == null)
                {
                    CurrentHelicopterData = null;
                }
            }
        }

        /// <summary>
        /// 0 when no local helicopter is registered.
        /// </summary>
        public int CurrentTeam
        {
            get { return CurrentLocalHelicopter != null ? (int)CurrentLocalHelicopter.GetTeam() : 0; }
        }

        public SquadData.HelicopterData CurrentHelicopterData { get; private set; }

        /// <summary>
        /// A kill with a killer id greater than 0 shows the killed-by screen after 1 second and the
        /// chooser after 1 + 7 = 8 seconds. Without a killer id the chooser appears after 5
        /// seconds. In a training flight it ends the flight after 2 seconds instead.
        /// </summary>
        public void LostHelicopter(int killerId = 0)
        {
            CurrentLocalHelicopter  = null;

            ToggleMouseLock(false);

            if (trainingFlightInProgress)
            {
                FinishTrainingFlight(false);
            }
            else
            {
                if (killerId > 0)
                {
                    SetDelayForKilledByScreen(1.0f, 7.0f);
                }
                else
                {
                    SetDelayForNextHelicopter(5.0f);
                }
            }

            HelicopterWasLost = true;
            lostCount++;
        }

        /// <summary>
        /// A deliberate clearing brings back the chooser after 0.5 seconds, or ends a training
        /// flight after 0.2 seconds. It does not count as a loss.
        /// </summary>
        public void ClearHelicopter()
        {
            CurrentLocalHelicopter = null;

            ToggleMouseLock(false);
            
            if (trainingFlightInProgress)
            {
                FinishTrainingFlight(true);
            }
            else
            {
                SetDelayForNextHelicopter(0.5f);
            }
        }

        public void SendClearMap(int r1, int r2)
        {
            Starter.SendClearMap(r1, r2);
        }

        public void SendEndBattle()
        {
            Starter.SendEndBattle(lastMatchResults);
        }

        #region Monobehaviour

        /// <summary>
        /// Driven by the F9 toggle in Update; hiding the GUI also hides the cursor tip.
        /// </summary>
        private void OnShowGUIChanged(bool value)
        {
            ShowDebugInfo(value);
            
            if (!value)
            {
                ShowCursorTip(false);
            }
        }

        /// <summary>
        /// Called by Update once for each change in the Starter's client state. Leaving the Joined
        /// state hides the cursor tip. Joining a lobby publishes the server name and replays
        /// LoadingWasStarted if a level load is already running.
        /// </summary>
        private void OnStateWasChanged(ClientState state)
        {
            if (state != ClientState.Joined)
            {
                ShowCursorTip(false);
            }

            if (GameSettings.DebugModeBool)
            {
                Debug.Log($"OnStateWasChanged={state}");
            }

            switch (state)
            {
                case ClientState.Uninitialized:
                case ClientState.Disconnected:

                    if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                    {
                        Debug.Log($"Disconnected. DisconnectionCause={Starter.DisconnectedCause}");
                    }
                    GameWasDisconnected.Invoke();
                    break;
                case ClientState.JoinedLobby:
                    EnhancedPlatform.GetController().RPCResolver.UpdateServer(this.MasterName);
                    LobbyWasJoined.Invoke();

                    if (IsLevelLoading)
                    {
                        LoadingWasStarted.Invoke();
                    }

                    break;
                case ClientState.Joined:
                    BattleWasLoaded.Invoke();

                    if (systemWasUnresponsive)
                    {
                        ReadjustNetwork();
                    }

                    break;
            }
        }
        #endregion

        /// <summary>
        /// Keeps RoundData active only during a room that is no longer waiting, and turns client
        /// state changes into OnStateWasChanged calls.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F9))
            {
                showGUI = !showGUI;
                OnShowGUIChanged(showGUI);
            }

            if (Starter != null)
            {
                RoundData.enabled = IsInGame() && !IsRoomWaiting();
                if (PreviousState != Starter.GetState())
                {
                    OnStateWasChanged(Starter.GetState());
                    PreviousState = Starter.GetState();
                }
            }
        }

        /// <summary>
        /// Runs every 0.04 seconds. The gap messages compare against the start of the last
        /// one-second window. For example, a 4-second stall between ticks logs the 3-second message
        /// once, and then the window is reset.
        /// </summary>
        private void RegularUpdate()
        {
            this.updatesLastSecond++;

            if (Time.time > this.lastUpdate + 1.0f)
            {
                if (Time.time > lastUpdate+3.0f)
                {
                    Debug.Log("PhotonLauncher.RegularUpdate no activity for 3 seconds, levelIsLoading = " + PhotonLauncher.LevelIsLoading);
                }
                if (Time.time > lastUpdate+5.0f)
                {
                    Debug.Log("PhotonLauncher.RegularUpdate no activity for 5 seconds, levelIsLoading = " + PhotonLauncher.LevelIsLoading);
                }
                if (Time.time > lastUpdate+10.0f)
                {
                    Debug.Log("PhotonLauncher.RegularUpdate no activity for 10 seconds, levelIsLoading = " + PhotonLauncher.LevelIsLoading);
                }
                updatesLastSecond = 0;
                this.lastUpdate      = Time.time;
            }

            Starter.ServiceLoop();

            if (Time.time > nextCheckTime)
            {
                // The int overload of Random.Range excludes its maximum, so the next check is 2, 3
                // or 4 whole seconds away.
                this.nextCheckTime = Time.time + UnityEngine.Random.Range(2, 5);
                OnRoomEnded();
            }
        }
        #region Stop and Node Routines

        private void OnApplicationQuit()
        {
            DoQuitWork();
        }

        /// <summary>
        /// Both quitting paths, QuitGame and OnApplicationQuit, end here and disconnect the
        /// Starter.
        /// </summary>
        private void DoQuitWork()
        {
            Starter.PhotonDisconnect();
        }

        /// <summary>
        /// Resets the rounds and the end-of-battle state. A non-zero round total, such as 1 : 0,
        /// also schedules the chooser after 10 seconds and frees the mouse. WeJoinedRoom calls it
        /// with 0 : 0, so no delay starts at join.
        /// </summary>
        public void ClearMap(int r1, int r2)
        {
            Debug.Log(string.Format("ClearMap called, rounds {0} : {1}", r1, r2));
            RoundData.SetRounds(r1, r2);

            this.lastMatchResults = null;
            this.endBattleRecorded = false;

            if (0 < (r1 + r2))
            {
                this.SetDelayForNextHelicopter(10.0f);
                this.ToggleMouseLock(false);
            }
        }

        public MatchResults GetMatchResults()
        {
            return lastMatchResults;
        }

        /// <summary>
        /// Only the room boss computes and sends the results once, then closes the room. A tie goes
        /// to team 2: with 50 and 50 percent, sum1 &gt; sum2 is false, so winner = 2 with 50 points
        /// against 50.
        /// </summary>
        public void EndBattle(ServerCommon.DataClasses.MatchResults overrideResults = null)
        {
            Debug.Log("PhotonLauncher.EndBattle");
            if (IsRoomBoss())
            {
                if (!this.MatchResultsSent)
                {
                    var sum1 = Battlefield.GetTeam1Percent();
                    var sum2 = Battlefield.GetTeam2Percent();

                    var winner = (sum1 > sum2) ? 1 : 2;

                    var results = new MatchResults
                    {
                        WinnerTeam = (EnhancedNationTeam) winner,
                        WinnerPoints = winner == 1 ? sum1 : sum2,
                        LoserPoints = winner == 1 ? sum2 : sum1,
                    };

                    lastMatchResults = results;

                    Starter.CallMatchFinishedResults(results);
                    MatchResultsSent = true;
                }

                Starter.CloseRoom();
            }

            // Every client, boss or not, then takes the override results if any were given.
            if (overrideResults != null)
            {
                lastMatchResults = overrideResults;
            }

            // sometimes we dont receive timer expired event and dont initiate battle reset process, so lets do it
            Battlefield.ExpireTimer();

            // and leave room anyways
            Invoke("LeaveRoom", 10.0f);
            
            if (!endBattleRecorded)
            {
                endBattleRecorded = true;
            }
		}

        /// <summary>
        /// Drops the oldest lines until there is room, so the queue never exceeds chatSize after
        /// the new line is added.
        /// </summary>
        private void AddStringToChat(string newstring)
        {
            while (this.chatQueue.Count >= this.chatSize)
            {
                this.chatQueue.Dequeue();
            }

            this.chatQueue.Enqueue(newstring);
        }

        /// <summary>
        /// Both combat queues are trimmed on every call, whichever one receives the new line.
        /// </summary>
        private void AddStringToCombatChat(string newString, bool isTeam)
        {
            while (this.combatChatQueue.Count >= this.combatChatSize)
            {
                this.combatChatQueue.Dequeue();
            }
            
            while (this.combatTeamchatQueue.Count >= this.combatChatSize)
            {
                this.combatTeamchatQueue.Dequeue();
            }

            if (isTeam)
            {
                this.combatTeamchatQueue.Enqueue(newString);
            }
            else
            {
                this.combatChatQueue.Enqueue(newString);
            }
        }

        /// <summary>
        /// Adds or replaces the callback, then removes every channel whose callback is null. The
        /// keys are copied first because removing entries while enumerating a dictionary throws.
        /// Passing a null call therefore removes that channel as well.
        /// </summary>
        public void RefreshChatChannelCallback(string channel, CallChatChannel call)
        {
            if (this.chatChannels.ContainsKey(channel))
            {
                this.chatChannels[channel] = call;
            }
            else
            {
                this.chatChannels.Add(channel, call);
            }

            foreach (var key in new List<string>(this.chatChannels.Keys))
            {
                if (this.chatChannels[key] == null)
                {
                    this.chatChannels.Remove(key);
                }
            }
        }

        public void DropChatChannelCallback(string channel)
        {
            this.chatChannels.Remove(channel);
        }

        /// <summary>
        /// The shared extra subscription is dropped whatever its channel is, and then this
        /// channel's callback is removed.
        /// </summary>
        public void DropChatSubscriptionAndCallback(string channel)
        {
            this.DropAdditionalChannelSubscription();
            this.DropChatChannelCallback(channel);
        }

        public void SubscribeToChatChannelWithCallback(string channel, CallChatChannel call)
        {
            this.SubscribeToAdditionalChatChannel(channel);
            this.RefreshChatChannelCallback(channel, call);
        }

        /// <summary>
        /// Only one extra channel exists at a time, so subscribing to a new one replaces the
        /// previous subscription.
        /// </summary>
        public void SubscribeToAdditionalChatChannel(string channel)
        {
            this.additionalChannelSubscription = channel;
            Starter.SubscribeToAdditionalChat(this.additionalChannelSubscription);
        }

        /// <summary>
        /// Sends an empty channel name to the Starter to unsubscribe; it does nothing when no extra
        /// channel is set.
        /// </summary>
        public void DropAdditionalChannelSubscription()
        {
            if (this.additionalChannelSubscription != "")
            {
                this.additionalChannelSubscription = "";
                Starter.SubscribeToAdditionalChat(this.additionalChannelSubscription);
            }
        }

        /// <summary>
        /// A message for a named channel goes only to that channel's callback and is not queued; a
        /// channel with no callback drops it. Messages without a channel go to the general queue
        /// and the chat GUIs.
        /// </summary>
        public void ChatMessageReceived(string mess, string channel = "")
        {
            if (channel != "")
            {
                if (this.chatChannels.ContainsKey(channel))
                {
                    this.chatChannels[channel](mess);
                }
            }
            else
            {
                AddStringToChat(mess);
                ChatModuleGUI.ReceiveChatUpdate(chatQueue);

                if (EnhancedGUIGlobalChat.Instance != null)
                {
                    EnhancedGUIGlobalChat.Instance.AddMessage(mess);
                }
            }
        }

        /// <summary>
        /// Expects IngameHUD.Ref to exist; the line is also kept in the combat queue as "nickname:
        /// message".
        /// </summary>
        public void CombatMessageReceived(string nickname, string message, bool isAlly, bool isTeam, bool devmessage)
        {
            AddStringToCombatChat(nickname + ": " + message, isTeam);

            IngameHUD.Ref.GameChat.AddMessage(nickname, message, isAlly, isTeam, devmessage);
        }

        /// <summary>
        /// The current pregame is tracked by three values. The name is empty when there is none,
        /// the details come from pregame updates, and the public entry comes from the pregame list.
        /// Leaving, being kicked or starting clears all three together.
        /// </summary>
        public string CurrentPregameName { get; set; } = "";
        public PregameRoomDetails PregameDetails { get; set; }
        public PregameRoom PregamePublic { get; set; }

        /// <param name="pregameName">The name of the game room</param>
        /// <param name="pregameData">The hashtable data of the game room</param>
        public void OnPregameDetailsUpdate(string pregameName, Hashtable pregameData)
        {
            this.CurrentPregameName = pregameName;
            this.PregameDetails = PregameRoomDetails.CreateFromHashtable(pregameData);

            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameDetailsUpdate for pregameName={0}, BossId={1}", pregameName, PregameDetails.BossId);
            }

            if (this.PregamePublic != null && this.PregamePublic.PregameName != this.CurrentPregameName)
            {
                this.PregamePublic = null;
            }

            foreach (var profile in this.PregameDetails.team1)
            {
                JEMSingletonBehaviour<PlayersProfilesManager>.Instance.ReceivePregamePlayerProfile(profile, 1);
            }
            foreach (var profile in this.PregameDetails.team2)
            {
                JEMSingletonBehaviour<PlayersProfilesManager>.Instance.ReceivePregamePlayerProfile(profile, 2);
            }

            if (GUIPlayMenu.ActiveInstance != null)
            {
                GUIPlayMenu.ActiveInstance.PregameDetailsUpdate(this.CurrentPregameName, this.PregameDetails);
            }
            
            GUIPlayMultiplayerLobby.GetInstance().ValidateLocalToRemoteRoomSync();
            GUIPlayMultiplayerLobby.GetInstance().FullRebuildWaitRoom();

            this.UpdateJoinRichPresences();
        }

        /// <summary>
        /// Ignored for any pregame other than the current one. An update for the local player's own
        /// id also ends the lobby's squad-syncing state.
        /// </summary>
        public void OnPregameUpdateProfile(string pregameName, string playerId, Hashtable newProfile)
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameProfileUpdate from {0} of {1}", pregameName, playerId);
            }

            if (this.CurrentPregameName == pregameName)
            {
                this.PregameDetails.UpdatePlayerProfile(playerId, newProfile);

                if (GUIPlayMenu.ActiveInstance != null)
                {
                    GUIPlayMenu.ActiveInstance.PregameDetailsUpdate(this.CurrentPregameName, this.PregameDetails);
                }
                if (string.Equals(EnhancedPlatform.GetController().GetUserID(), playerId))
                {
                    GUIPlayMultiplayerLobby.GetInstance().SetSquadSyncingState(false);
                }
                
                GUIPlayMultiplayerLobby.GetInstance().ValidateLocalToRemoteRoomSync();
                GUIPlayMultiplayerLobby.GetInstance().FullRebuildWaitRoom();
            }
        }

        /// <summary>
        /// Kicking the local player's id runs OnPregameKicked. Kicking anyone else removes them
        /// from the cached details and rebuilds the lobby views.
        /// </summary>
        public void OnPregameKick(string pregameName, string playerId)
        {
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameKick from {0} of {1}", pregameName, playerId);
            }

            if (this.CurrentPregameName == pregameName)
            {
                if (playerId == GetSteamIdString())
                {
                    OnPregameKicked();
                }
                else
                {
                    this.PregameDetails.KickPlayer(playerId);

                    if (GUIPlayMenu.ActiveInstance != null)
                    {
                        GUIPlayMenu.ActiveInstance.PregameDetailsUpdate(this.CurrentPregameName, this.PregameDetails);
                    }

                    GUIPlayMultiplayerLobby.GetInstance().ValidateLocalToRemoteRoomSync();
                    GUIPlayMultiplayerLobby.GetInstance().FullRebuildWaitRoom();

                    this.UpdateJoinRichPresences();
                }
            }
        }

        /// <summary>
        /// The public entry is saved before the pregame state is cleared, because
        /// LoadMapThenJoinOrCreateRoom reads the map, mode and coop data from it. The pregame name
        /// becomes the room name. The entry must already have been set by OnPregameListUpdate.
        /// </summary>
        public void OnPregameStart([NotNull] string pregameName)
        {
            if (pregameName == null)
                throw new ArgumentNullException("pregameName");

            if (this.CurrentPregameName != pregameName)
            {
                return;
            }

            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameStart for {0}", pregameName);
            }

            var tempPregamePublic = this.PregamePublic;
            CurrentPregameName = "";
            PregameDetails = null;
            PregamePublic = null;

            LoadMapThenJoinOrCreateRoom(pregameName, false, tempPregamePublic);
        }

        private void UpdateJoinRichPresences()
        {
        }

        /// <summary>
        /// Refreshes the public entry when the current pregame is in the list, then passes the
        /// whole list to the play menu and the browser.
        /// </summary>
        public void OnPregameListUpdate(Dictionary<string, PregameRoom> pregameDict)
        {
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameListUpdate of size {0}", pregameDict.Count);
            }

            if (this.CurrentPregameName != null && pregameDict.ContainsKey(this.CurrentPregameName))
            {
                this.PregamePublic = pregameDict[this.CurrentPregameName];

                this.UpdateJoinRichPresences();
            }

            GUIPlayMenu.PregameListUpdate(pregameDict);
            GUIPlayBrowser.SetPregameList(pregameDict);
        }

        /// <summary>
        /// Does nothing when no pregame is current; otherwise it tells the server and clears the
        /// local state at once.
        /// </summary>
        public void LeavePregame()
        {
            if (this.CurrentPregameName != "")
            {
                Starter.PhotonLeavePregame();

                this.CurrentPregameName = "";
                this.PregameDetails = null;
                this.PregamePublic = null;
            }
        }

        /// <summary>
        /// Called when the server reports the pregame was left. The local state and the menu are
        /// cleared if a pregame was current. The lobby, chat and friends GUIs are reset in either
        /// case, and the presence state returns to "hangar".
        /// </summary>
        public void OnPregameLeft()
        {
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameLeft suddenly! '" + CurrentPregameName + "'.");
            }
            GUIPlayBrowser.GetInstance().requestingNewGame.SetActive(false);
            if (this.CurrentPregameName != "")
            {
                var pregameName = this.CurrentPregameName;

                this.CurrentPregameName = "";
                this.PregameDetails = null;
                this.PregamePublic = null;

                if (GUIPlayMenu.ActiveInstance != null)
                {
                    GUIPlayMenu.ActiveInstance.OnPregameLeft(pregameName);
                }
            }
            GUIPlayMultiplayerLobby.GetInstance().TryToLeaveRoom(CurrentPregameName);
            if (ChatModuleGUI.Instance != null)
            {
                ChatModuleGUI.Instance.RequestPregameDrop();
            }
            if (SteamFriendsGUI.Instance != null)
            {
                SteamFriendsGUI.Instance.SwitchToJoinMode();
            }

            EnhancedPlatform.GetController().RPCResolver.UpdateState("hangar");
        }

        /// <summary>
        /// Blocks rejoining the same pregame for 67 seconds: kicked at Time.time 100,
        /// IsPregameJoinable refuses it until 167. The deadline is stored before the name is
        /// cleared, because the name is its key.
        /// </summary>
        public void OnPregameKicked()
        {
            if (this.CurrentPregameName != "")
            {
                var unixTime = Time.time + 67.0f;
                if (PregameKickTimeouts.ContainsKey(CurrentPregameName))
                    PregameKickTimeouts[CurrentPregameName] = unixTime;
                else
                    PregameKickTimeouts.Add(CurrentPregameName, unixTime);
                    
		        var pregameName = this.CurrentPregameName;
		        
                if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
                {
                    Debug.LogFormat("PhotonLauncher.OnPregameKicked suddenly!");
                }

                this.CurrentPregameName = "";
                this.PregameDetails = null;
                this.PregamePublic = null;
		        
                if (GUIPlayMenu.ActiveInstance != null)
                {
                    GUIPlayMenu.ActiveInstance.OnPregameLeft(pregameName);
                }
            }

            if (ChatModuleGUI.Instance != null)
            {
                ChatModuleGUI.Instance.RequestPregameKick();
            }

            EnhancedPlatform.GetController().RPCResolver.UpdateState("hangar");

            if (SteamFriendsGUI.Instance != null)
            {
                SteamFriendsGUI.Instance.SwitchToJoinMode();
            }
        }

        /// <summary>
        /// Names with no recorded kick, or whose deadline has passed, are joinable.
        /// </summary>
        public bool IsPregameJoinable(string name)
        {
            if (PregameKickTimeouts.ContainsKey(name))
            {
                var unixTime = PregameKickTimeouts[name];
                if (Time.time < unixTime)
                {
                    return false;
                }
            }

            return true;
        }

        public void JoinPregame(string pregameName, EnhancedNationTeam side)
        {
            Starter.PhotonJoinPregame(pregameName, side);
        }

        /// <summary>
        /// Recording the name here is what lets OnPregameJoined treat the creator as the owner. It
        /// also switches the GUIs to the new pregame and publishes the "lobby" state.
        /// </summary>
        public void OnPregameCreated(string pregameName)
        {
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameCreated to {0}", pregameName);
            }

            this.CurrentPregameName = pregameName;
            
            GUIPlayBrowser.GetInstance().requestingNewGame.SetActive(false);
            GUIPlayMultiplayerLobby.GetInstance().WaitForNewlyCreateGame(pregameName);
            GUIPlayMenu.ClearPregameOnEnable();
            
            if (MainMenuGUI.Instance != null)
            {
                MainMenuGUI.Instance.MakeSurePlayMenuEnabled();
            }

            if (GUIPlayMenu.ActiveInstance != null)
            {
                GUIPlayMenu.ActiveInstance.OnPregameCreated(pregameName);
            }

            if (ChatModuleGUI.Instance != null)
            {
                ChatModuleGUI.Instance.RequestPregameChat(pregameName);
            }
            
            if (SteamFriendsGUI.Instance != null)
            {
                SteamFriendsGUI.Instance.SwitchToInviteMode();
            }

            EnhancedPlatform.GetController().RPCResolver.UpdateBattle(pregameName);
            EnhancedPlatform.GetController().RPCResolver.UpdateState("lobby");
        }

        public void OnPregameJoined(string pregameName)
        {
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.OnPregameJoined to {0}", pregameName);
            }


            // True only when OnPregameCreated has already stored this same name, that is, for the
            // player who created the pregame.
            var isOwner = !string.IsNullOrEmpty(this.CurrentPregameName) && pregameName == this.CurrentPregameName;

            GUIPlayBrowser.GetInstance().requestingNewGame.SetActive(false);
            GUIPlayMultiplayerLobby.GetInstance().WaitForInternalGameJoin( pregameName, isOwner);
            
            if (ChatModuleGUI.Instance != null)
            {
                ChatModuleGUI.Instance.RequestPregameChat(pregameName);
            }

            if (SteamFriendsGUI.Instance != null)
            {
                SteamFriendsGUI.Instance.SwitchToInviteMode();
            }

            EnhancedPlatform.GetController().RPCResolver.UpdateBattle(pregameName);
            EnhancedPlatform.GetController().RPCResolver.UpdateState("lobby");
        }

        public void PregameRequestHelicopterListUpdate(List<string> heloModel)
        {
            Starter.PhotonPregameUpdateHelicopterList(heloModel);
        }

        public void PregameRequestKick(string playerId)
        {
            Starter.PhotonPregameKick(playerId);
        }

        public void PregameRequestConfigurationUpdate()
        {
        }

        public void PregameRequestStart()
        {
            Starter.PhotonPregameStart();
        }

        public void OnPregameActionSucceed()
        {
        }

        /// <summary>
        /// The room list passed in is not read; the list is fetched from the Starter again and sent
        /// to both the play menu and the browser.
        /// </summary>
        public void OnRoomListUpdate(Dictionary<string, RoomInfo> roomlist)
        {
            var publicList = GetRoomList();
            GUIPlayMenu.RoomListUpdate(publicList);
            GUIPlayBrowser.SetRoomList(publicList);
        }

        public void RegularRoomListUpdate()
        {
            GUIPlayMenu.RoomListUpdate(GetRoomList());
        }

        /// <summary>
        /// Null when no Starter exists yet.
        /// </summary>
        private Dictionary<string, RoomInfo> GetRoomList()
        {
            return (Starter != null ? Starter.GetRoomList() : null);
        }

        /// <summary>
        /// Entering a room resets the map state and records the team and the generation, which
        /// falls back to 1 for an empty list. It then tells the Starter and the OnRoomJoined
        /// subscribers. The presence state is "campaign" for historic battles, "pve" for missions
        /// and "pvp" otherwise. A connect secret is resolved only online and when the battle is not
        /// named "local".
        /// </summary>
        public void WeJoinedRoom(string battleName, string mapName, [NotNull] List<int> generations, int team)
        {
            if (generations == null)
                throw new ArgumentNullException("generations");

            LastMapName             = mapName;

            ClearMap(0, 0);

            this.playerTeam         = team;
            this.inRoom             = true;
            PlayerData.BattleGeneration = generations.Count > 0 ? generations[0] : 1;
            
            if (GameSettings.DebugModeBool || GameSettings.DumpNetworkDebug)
            {
                Debug.LogFormat("PhotonLauncher.WeJoinedRoom battle={0} mapName={1} generation={2}", battleName, mapName, PlayerData.BattleGeneration);
            }

            this.lastBattleName     = battleName;

            PlayerData.UpdateLastBattleSquad();

            PhotonStarter.Ref.CallUpdatePlayerData();
            OnRoomJoined();
            
            EnhancedPlatform.GetController().RPCResolver.UpdateBattle(battleName);
            EnhancedPlatform.GetController().RPCResolver.UpdateMap(mapName);
            
            if (PlayerData.IsHistoric)
            {
                EnhancedPlatform.GetController().RPCResolver.UpdateState("campaign");
            }
            else if (PlayerData.IsMission)
            {
                EnhancedPlatform.GetController().RPCResolver.UpdateState("pve");
            }
            else
            {
                EnhancedPlatform.GetController().RPCResolver.UpdateState("pvp");
            }

            if (!IsOfflinePlay && battleName != "local")
            {
                EnhancedPlatform.GetController().RPCResolver.ResolveConnectSecret();
            }
            
            if (GeforceHighlightsManager.Instance != null)
            {
                GeforceHighlightsManager.Instance.StartGroup(mapName, battleName);
            }
        }

        public void SomeoneJoinedRoom(string battleName, int fromTeam)
        {
        }

        public void SomeoneLeftRoom(string battleName)
        {
        }

        #region Combat Stats

        /// <summary>
        /// Delays the statistics entry by 0.4 seconds; the entry uses the Starter's local player
        /// id, nickname and Steam id.
        /// </summary>
        public void IncludeIntoStatisticsWithDelay()
        {
            Invoke("IncludeIntoStatistics", 0.4f);
        }

        private void IncludeIntoStatistics()
        {
            CombatStatistics.PlayerJoined(Starter.LocalPlayerId(), GetNickname());
            CombatStatistics.PlayerSteamId(Starter.LocalPlayerId(), GetSteamIdString());
        }
        #endregion

        public bool IsBestOf()
        {
            return battleType == "BestOf";
        }

        public bool IsSkirmish()
        {
            return battleType == "Skirmish";
        }

        public bool IsInRoom()
        {
            return this.inRoom;
        }

        public string GetLastBattleName()
        {
            return lastBattleName;
        }

		#endregion

		#region Game Loader

		/// <summary>
		/// Bundles from the last LoadMap stay loaded while their scenes are in use; InitializeLobby
		/// unloads them on return to the lobby.
		/// </summary>
		private readonly List<AssetBundle> LastLoadedBundles = new List<AssetBundle>();

        public static bool LevelIsLoading { get; private set; }

        /// <summary>
        /// Loads the map scene in single mode and the mode scene additively, then enters a room.
        /// loadingProgress moves through these ranges: 0 to 40 for the map bundle, 50 to 90 for the
        /// mode bundle, 80 to 95 for the map scene and 95 to 100 for the mode scene. Each value is
        /// an operation's progress fraction scaled to these bands.
        /// </summary>
        private IEnumerator LoadMap(string mapName, bool isMatchmaking, string modeName, string roomName = "", List<int> generations = null, string password = "", bool isMission = false, bool isHistorical = false, bool fromPregame = false)
        {
            this.LoadedMapName = mapName;
            LevelIsLoading = true;
            this.LoadingHistorical = isHistorical;

            if (IsLevelLoading)
            {
                LoadingWasStarted.Invoke();
                
                global::Battlefield.FlushBattlefield();
            }

            // Waits 2.5 seconds, and then until background streaming is idle, before any bundle is
            // opened.
            yield return new WaitForSeconds(2.5f);

            while (EnhancedBackgroundStreaming.IsWorking)
            {
                yield return new WaitForEndOfFrame();
            }

            PlayerData.IsMission = isMission;

            var pathToMapBundle = GetPathToMap(mapName.ToLower());
            pathToMapBundle = pathToMapBundle.EscapePath();

            var pathToModeBundle = GetPathToMode(modeName.ToLower(), isMission);
            pathToModeBundle = pathToModeBundle.EscapePath();

            Debug.Log("LoadMap: loading map '" + mapName + "' from '" + pathToMapBundle + "' with mode '" + modeName + "' from '" + pathToModeBundle + "'");
            
            var bundleFailed = false;

            var asyncBundleOperation = AssetBundle.LoadFromFileAsync(pathToMapBundle);

            // At most one frame is waited here; reading assetBundle afterwards makes Unity finish
            // the load synchronously if it is still running.
            if (!asyncBundleOperation.isDone)
            {
                loadingProgress = 0.5f * asyncBundleOperation.progress * 0.8f * MaxLoadProgress;
                yield return new WaitForEndOfFrame();
            }

            var mapBundle = asyncBundleOperation.assetBundle;

            if (mapBundle == null)
            {
                bundleFailed = true;
            }

            AssetBundle modeBundle = null;

            if (!bundleFailed)
            {
                asyncBundleOperation = AssetBundle.LoadFromFileAsync(pathToModeBundle);

                if (!asyncBundleOperation.isDone)
                {
                    loadingProgress = 50 + 0.5f * asyncBundleOperation.progress * 0.8f * MaxLoadProgress;
                    yield return new WaitForEndOfFrame();
                }

                modeBundle = asyncBundleOperation.assetBundle;
            }
            
            bundleFailed = mapBundle == null || modeBundle == null;

            loadingProgress = MaxLoadProgress;

            Debug.Log(string.Format("LoadMap: bundle loaded at {0}", Time.time));


            // A failed bundle only shows an error; the rest of the coroutine still runs, including
            // the room step.
            if (bundleFailed)
            {
                Debug.LogError(string.Format("{0} mapBundle={1}::{2}, modeBundle={3}::{4}",
                    "Game was unable to load asset bundles for target map.",
                    pathToMapBundle, mapBundle != null,
                    pathToModeBundle, modeBundle != null));

                ErrorMessage.Instance.AppendText("Game was unable to load asset bundles for target map.");
                ErrorMessage.Instance.Show();
            }
            else
            {
                if (GameSettings.DebugModeBool)
                {
                    Debug.Log("bundle downloaded, lets load assets");
                }

                var scneName = "";

                // Only the first scene path in the bundle is used; the loop stops once a name is
                // set.
                var scenePaths = mapBundle.GetAllScenePaths();
                foreach (var path in scenePaths)
                {
                    if (scneName != "")
                        break;
                    scneName = path;
                }

                Debug.Log("lets try to load scene '" + scneName + "'");

                // Single mode replaces all loaded scenes; the launcher survives because
                // PrepareBeforePlatform marked it DontDestroyOnLoad.
                var asyncOperationMap = SceneManager.LoadSceneAsync(scneName, LoadSceneMode.Single);
                while (!asyncOperationMap.isDone)
                {
                    loadingProgress = 80 + 0.15f * asyncOperationMap.progress * MaxLoadProgress;
                    yield return new WaitForEndOfFrame();
                }
                Debug.Log("done loading map");

                IsHangar = false;
                PlayerData.IsNightMap = GameData.GetMapNightValue(LoadedMapName);

                // The direction of a shadow-casting directional light is recorded; if several
                // exist, the last one found wins.
                Light[] lights = GameObject.FindObjectsOfType(typeof(Light)) as Light[];

                foreach (Light light in lights)
                {
                    if (light.type == LightType.Directional)
                    {
                        if (light.shadows != LightShadows.None)
                        {
                            LastLightWorldDirection = light.transform.forward;
                        }
                    }
                }

                var modeSceneName = "";

                var modeScenePaths = modeBundle.GetAllScenePaths();
                foreach (var path in modeScenePaths)
                {
                    if (modeSceneName != "")
                        break;
                    modeSceneName = path;
                }

                Debug.Log("lets try to load mode scene '" + modeSceneName + "'");

                var asyncOperationMode = SceneManager.LoadSceneAsync(modeSceneName, LoadSceneMode.Additive);
                while (!asyncOperationMode.isDone)
                {
                    loadingProgress = 95 + 0.05f * asyncOperationMode.progress * MaxLoadProgress;
                    yield return new WaitForEndOfFrame();
                }

                loadingProgress = MaxLoadProgress;

                Debug.Log(string.Format("LoadMap: level is loaded at {0:0.0}", Time.time));

                LastLoadedBundles.Add(mapBundle);
                LastLoadedBundles.Add(modeBundle);
            }

            yield return new WaitForSeconds(1f);
            LevelIsLoading = false;

            MatchResultsSent  = false;
            SteamCoplaySaved  = false;

            if (CombatHelicopters.GUI.MenuController.Ref != null)
            {
                CombatHelicopters.GUI.MenuController.Ref.MakeSureToCloseCombatMenu();
            }
            Debug.Log(string.Format("after loading PlayerData.IsNightMap={0}", PlayerData.IsNightMap));
            EnhancedGraphics.ApplyGraphicSettings();

            yield return new WaitForSeconds(1f);

            EnhancedWaterQuality.SetupQualityAll();

            // Room choice: a named room from a pregame uses join-or-create, a named room otherwise
            // is joined, no name with generations creates a room, and no name without generations
            // only logs a warning.
            if (roomName != "")
            {
                if (fromPregame)
                {
                    JoinOrCreateRoom(roomName, isMatchmaking, mapName, modeName, generations, password, isMission, isHistorical);
                }
                else
                {
                    JoinRoom(roomName);
                }
            }
            else if (generations != null)
            {
                CreateRoom(mapName, isMatchmaking, modeName, generations, password, isMission, isHistorical);
            }
            else
            {
                Debug.LogWarning("No Generations.");
            }


            var soundtrackTheme = GameData.GetMapSoundtrackTheme(mapName);
            EnhancedAudio.LoadMapSoundtrack(soundtrackTheme);
            
            LoadingWasCompleted.Invoke();

            yield return new WaitForEndOfFrame();
        }

        private string GetPathToMap(string mapName)
        {
            return (MapsPath + mapName);
        }

        /// <summary>
        /// Missions read from the singleplayer mission folder; other modes share the map folder.
        /// </summary>
        private string GetPathToMode(string modeName, bool isMission)
        {
            return ((isMission ? MissionsSingleplayerPath : MissionsMultiplayerPath) + modeName);
        }

        /// <summary>
        /// The path is built from the lowercased model name alone.
        /// </summary>
        public string GetPatchToPaint(string modelName, int paintId)
        {
            return PaintPath + modelName.ToLower();
        }
        #endregion

        /// <summary>
        /// Scene names are compared case-insensitively by substring. Scenes containing "aerodrome"
        /// are ignored, "lobby" scenes reset the lobby, and every other scene gets the combat
        /// prefabs.
        /// </summary>
        private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.LogFormat("PhotonLauncher.OnActiveSceneChanged: id={0} name='{1}'", currentScene.buildIndex, currentScene.name);
            }
            
            if (currentScene.name.ToLower().Contains("Aerodrome".ToLower()))
            {
                return;
            }

            if (!currentScene.name.ToLower().Contains("Lobby".ToLower()))
            {
                LoadCombatScenePrefabs();
            }
            else
            {                
                InitializeLobby();
            }
        }

        #region Traning Flight

        /// <summary>
        /// A training flight uses the combat prefabs in the current scene without loading a map or
        /// joining a room.
        /// </summary>
        public void PrepareForTrainingFlight()
        {
            this.trainingFlightInProgress = true;
            this.Playing = true;
            this.LoadCombatScenePrefabs();
        }

        public void QuitTrainingFlight()
        {
            if (IsTrainingFlight() && CurrentLocalHelicopter != null)
            {
                this.CurrentLocalHelicopter.DeadByClearing();
            }
        }

        /// <summary>
        /// The 2-second delay follows a lost helicopter and the 0.2-second delay follows a
        /// clearing.
        /// </summary>
        private void FinishTrainingFlight(bool fast = false)
        {
            this.trainingFlightInProgress = false;

            StartCoroutine(this.FinishTrainingFlightCoroutine(fast ? 0.2f : 2.0f));
        }

        /// <summary>
        /// After the delay it stops play, removes the combat prefabs and notifies
        /// TrainingFlightFinished subscribers.
        /// </summary>
        private IEnumerator FinishTrainingFlightCoroutine(float timeoout)
        {
            yield return new WaitForSeconds(timeoout);
            this.Playing = false;
            this.DestroyCombatScenePrefabs();

            TrainingFlightFinished.Invoke();
        }
        #endregion

        #region Combat Scene Prefabs

        private GameObject matchLogic;
        private GameObject aimAxis;
        private GameObject weaponDamage;
        private GameObject hud;
        private readonly int difficulty    = 0;

        public GameObject CursorTipHUD;
        public CombatHelicopters.GUI.DebugInfo DebugInfo;

        /// <summary>
        /// Because CreatePrefab reuses an active object with the prefab's name, repeated calls do
        /// not create duplicates. The combat chat starts empty for each new scene.
        /// </summary>
        private void LoadCombatScenePrefabs()
        {
            Debug.Log("PhotonLauncher.LoadCombatScenePrefabs", this);

            this.matchLogic = CreatePrefab(this.matchLogicPrefab);
            this.aimAxis = CreatePrefab(this.aimAxisPrefab);
            this.weaponDamage = CreatePrefab(this.weaponBuildingDamagePrefab);
            this.hud = CreatePrefab(this.hudPrefab);
            this.hud.SetActive(true);
            this.combatChatQueue.Clear();
        }

        /// <summary>
        /// Clears the cargo system first, then destroys any combat objects that still exist.
        /// </summary>
        private void DestroyCombatScenePrefabs()
        {
            CargoSystem.RemoveAndClear();
            
            if (this.matchLogic != null)
            {
                Destroy(this.matchLogic);
            }
            if (this.aimAxis != null)
            {
                Destroy(this.aimAxis);
            }
            if (this.weaponDamage != null)
            {
                Destroy(this.weaponDamage);
            }
            if (this.hud != null)
            {
                Destroy(this.hud);
            }
        }
        #region Room Events

        public void WeLeftRoom(bool reconnect = false)
        {
            Debug.Log(string.Format("PhotonLauncher.WeLeftRoom({0})", reconnect));
            StartCoroutine(WeLeftRoomWorker(reconnect));
        }

        /// <summary>
        /// The order matters here. Room flags and PvP and sandbox settings are cleared at once. The
        /// mouse, the map, the take counters and the presence state are handled only after the
        /// lobby restore finishes. Coplay recording runs online only, and any exception in it is
        /// logged and not rethrown. A reconnect, if requested, comes last.
        /// </summary>
        public IEnumerator WeLeftRoomWorker(bool reconnect)
        {
            inRoom                  = false;
            Playing                 = false;

            LoadedMapName           = "";

            PlayerData.DropPvPSettings();
            PlayerData.DropSandboxSettings();
            PlayerData.IsNightMap   = false;

            yield return EnhancedLobbyRestoring.GetInstance().RestoreLobby();

            ToggleMouseLock(false);
            
            global::Map.Clear();

            takes.Clear();

            OnRoomLeft();
            
            EnhancedPlatform.GetController().RPCResolver.UpdateState("hangar");

            CombatHelicopters.GUI.MenuController.Ref.MakeSureToCloseCombatMenu();

            if (!PhotonLauncher.Instance.IsOfflinePlay)
            {
                try
                {
                    foreach (var record in global::CombatStatistics.CombatRecords)
                    {
                        var actorId = record.Key;
                        if (actorId != PlayersProfilesManager.CurrentActorIDReal && PlayersProfilesManager.Instance.GetPlayerProfile(actorId) != null)
                        {
                            EnhancedPlatform.GetController().FriendsResolver.SetFriendAsPlayedWith(PlayersProfilesManager.Instance.GetPlayerProfile(actorId).SteamID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(string.Format("EndBattle: caught when trying to save coplay: {0}", ex));
                }
            }

            
            if (reconnect)
            {
                Starter.PhotonReconnect();
            }
        }

        public float loadingProgress { get; private set; }
        public string LoadedMapName { get; private set; }
        #endregion

        /// <summary>
        /// Takes the chosen helicopter for the team from WeJoinedRoom. The mouse stays unlocked
        /// only when the room is still waiting and the local player has the lowest actor id.
        /// </summary>
        public void HUDHelicopterChoosen(SquadData.HelicopterData helicopter)
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("HUDHelicopterChoosed: " + helicopter.Model + " armament " + helicopter.Armament + " team " + this.playerTeam);
            }

            TakeHelicopter(helicopter, this.playerTeam);

            if (!Starter.IsRoomWaiting() || !Starter.IsLowestActorId())
            {
                ToggleMouseLock(true);
            }
        }
		#endregion
		#region Mouse Gameplay

        /// <summary>
        /// True when Rewired's first player has at least one joystick.
        /// </summary>
        public static bool AreControllersConnected()
        {
            return (Rewired.ReInput.players.GetPlayer(0).controllers.Joysticks.Count > 0);
        }

        private bool applicationFocused;
        private bool mouseLock;

        /// <summary>
        /// Reapplies the stored cursor lock whenever the window regains focus.
        /// </summary>
        private void OnApplicationFocus(bool focusStatus)
        {
            applicationFocused = focusStatus;
            if (applicationFocused)
            {
                EnforceMouseLock();
            }
        }

        /// <summary>
        /// The cursor is changed only when the requested state differs from the stored one.
        /// </summary>
        public void ToggleMouseLock(bool mouseLocked)
        {
            if (this.mouseLock != mouseLocked)
            {
                this.mouseLock = mouseLocked;
                EnforceMouseLock();
            }
        }

        /// <summary>
        /// When GameSettings.DontLockAndShowCursor is set, the cursor is left alone, but mouseLock
        /// still records the request.
        /// </summary>
        private void EnforceMouseLock()
        {
            if (!GameSettings.DontLockAndShowCursor)
            {
                Cursor.visible = !mouseLock;
                Cursor.lockState = mouseLock ? CursorLockMode.Locked : CursorLockMode.None;
                VirtualCursorHandle.LockAndShowCursor(mouseLock);
            }
        }
        #endregion

        #region Ready Set Action
        /// <summary>
        /// Asks the Starter to start the waiting room with the fixed difficulty and hides the
        /// start-combat HUD.
        /// </summary>
        public void StartCombat()
        {
            Starter.PhotonRoomIsAGo(difficulty);
            IngameHUD.Ref.DisableStartCombat();
        }

        private Coroutine WaitForRoomCoroutine;

        /// <summary>
        /// If the room is still waiting, players whose actor id is not the lowest see the start
        /// view. In either waiting case a single WaitForRoom coroutine is restarted. A room that is
        /// not waiting is ready at once.
        /// </summary>
        public void OnLoadingScreenClosed()
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("PhotonLauncher.OnLoadingScreenClosed, is room waiting? " + Starter.IsRoomWaiting());
            }
            if (Starter.IsRoomWaiting())
            {
                if (!Starter.IsLowestActorId())
                {
                    var viewMode = StartCombatHUD.ViewMode.Start;
                    IngameHUD.Ref.EnableStartCombat(viewMode);
                }

                if (this.WaitForRoomCoroutine != null)
                {
                    StopCoroutine(WaitForRoomCoroutine);
                }

                WaitForRoomCoroutine = StartCoroutine(WaitForRoom());
            }
            else
            {
                OnRoomWasReady();
            }
        }

        /// <summary>
        /// Polls once per frame until the Starter reports that the room is no longer waiting.
        /// </summary>
        private IEnumerator WaitForRoom()
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("PhotonLauncher.WaitForRoom() coroutine started");
            }

            while (Starter.IsRoomWaiting())
            {
                yield return null;
            }

            WaitForRoomCoroutine = null;

            OnRoomWasReady();
        }
        #endregion
        private void OnRoomEnded()
        {
        }

        /// <summary>
        /// Hides the start prompt and shows the chooser after 0.1 seconds when no helicopter is in
        /// play.
        /// </summary>
        private void OnRoomWasReady()
        {
            IngameHUD.Ref.DisableStartCombat();
            if (!IsPlaying())
            {
                SetDelayForNextHelicopter(0.1f);
            }
        }

        /// <summary>
        /// The cursor tip is shown while playing and hidden otherwise.
        /// </summary>
        private void OnPlayingStateChanged(bool value)
        {
            ShowCursorTip(value);
        }

        private Coroutine WaitKilledByScreenCoroutine;
        private Coroutine WaitReadyForNextHelicopterCoroutine;

        /// <summary>
        /// Restarts the killed-by countdown. The chooser delay is the sum of both values, so 1 and
        /// 7 show the killed-by screen at 1 second and the chooser at 8.
        /// </summary>
        private void SetDelayForKilledByScreen(float delayKilledBy, float delayNextHelicopter)
        {
            if (this.WaitKilledByScreenCoroutine != null)
            {
                StopCoroutine(this.WaitKilledByScreenCoroutine);
            }

            this.WaitKilledByScreenCoroutine = StartCoroutine(this.WaitKilledByScreen(Time.time + delayKilledBy, delayNextHelicopter));

            this.SetDelayForNextHelicopter(delayKilledBy + delayNextHelicopter);
        }

        private IEnumerator WaitKilledByScreen(float time, float delay)
        {
            while (Time.time < time)
            {
                yield return null;
            }

            IngameHUD.Ref.ShowKilledByScreen(delay);
        }
        
        /// <summary>
        /// Stops play and restarts the single chooser countdown, so the last call wins. A 10-second
        /// ClearMap delay replaces a pending 5-second one, and the reverse also holds.
        /// </summary>
        private void SetDelayForNextHelicopter(float delay)
        {
            this.Playing = false;

            if (this.WaitReadyForNextHelicopterCoroutine != null)
            {
                StopCoroutine(this.WaitReadyForNextHelicopterCoroutine);
            }

            this.WaitReadyForNextHelicopterCoroutine = StartCoroutine(this.WaitReadyForNextHelicopter(Time.time + delay));
        }

        /// <summary>
        /// Waits frame by frame until the deadline, clears its handle, then presents the helicopter
        /// chooser.
        /// </summary>
        private IEnumerator WaitReadyForNextHelicopter(float time)
        {
            if (GameSettings.DebugModeBool)
            {
                Debug.Log("PhotonLauncher.WaitReadyForNextHelicopter waiting till " + time + " now is " + Time.time);
            }

            while (Time.time < time)
            {
                yield return null;
            }

            if (GameSettings.DebugModeBool)
            {
                Debug.Log("PhotonLauncher.WaitReadyForNextHelicopter waiting is over at " + Time.time);
            }

            this.WaitReadyForNextHelicopterCoroutine = null;

            IngameHUD.Ref.PresentHelicopterChooser();
        }

        /// <summary>
        /// Sets the tip's active state only when it differs from the requested value.
        /// </summary>
        private void ShowCursorTip(bool value)
        {
            if (value != this.CursorTipHUD.activeSelf)
            {
                this.CursorTipHUD.SetActive(value);
            }
        }

        private void ShowDebugInfo(bool value)
        {
            this.DebugInfo.gameObject.SetActive(value);
        }

        /// <summary>
        /// GameObject.Find returns only active objects, so an inactive object with the same name is
        /// not reused and a new instance is made. A new instance takes the prefab's name, so later
        /// calls find it.
        /// </summary>
        private static GameObject CreatePrefab([NotNull] GameObject prefab)
        {
            if (prefab == null)
                throw new ArgumentNullException("prefab");

            var instantiated = GameObject.Find(prefab.name);

            if (instantiated != null) return instantiated;

            instantiated = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            instantiated.name = prefab.name;

            return instantiated;
        }

        /// <summary>
        /// True for layer 4 or 18 and false for any other layer.
        /// </summary>
        public static bool IsWater(int layer)
        {
            if (4 == layer || 18 == layer)
            {
                return true;
            }

            return false;
        }
    }
}
