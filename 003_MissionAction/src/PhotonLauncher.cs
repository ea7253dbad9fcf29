using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Steamworks;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class PhotonLauncher : MonoBehaviour
{
	public GameObject aimAxisPrefab;
	public GameObject weaponBuildingDamagePrefab;
	public GameObject hudPrefab;
	public GameObject matchLogicPrefab;

	private string appId = "YOUR_PHOTON_APP_ID";
	
	private string masterAddress = "203.0.113.10:5055";

	public static PhotonLauncher Ref;

	private PhotonStarter starter;

	private RoundData RoundData;

	public bool steamMode = true;

	private int updateTimesPerSecond = 25;

	private bool firstResolution = true;

	private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool systemWasUnresponsive = false;

	private bool usingSpecialAddress;

	public bool IsHangar { get; private set;}

	public static string MapsPath 				{ get { return Application.dataPath + "/MapBundles/"; } }

	public static string MissionsMultiplayerPath { get { return Application.dataPath + "/MapBundles/"; } }

	public static string MissionsSingleplayerPath { get { return Application.dataPath + "/MissionsSingleplayerBundles/"; } }

    public static string PaintPath { get { return Application.dataPath + "/Paint/"; } }

	public string MasterName { get; private set; }

	public string BuildVersion { get; private set; }

	public int RoundTripTime 	{	get { return starter.loadBalancingPeer.RoundTripTime; } }

	public ExitGames.Client.Photon.LoadBalancing.ClientState State { get { return starter.GetState(); } }

	public bool IsDisconnected 	{	get { return starter.GetState() == 0 || starter.GetState() == ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected; } }

	public bool IsLobbyJoined 	{ 	get { return starter.GetState() == ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby; } }

	protected byte[] latestSteamKey = null;

	protected uint actualSteamKeyLength = 0;

	

	#region Callback methods

	protected Steamworks.Callback<Steamworks.GetAuthSessionTicketResponse_t> m_GetAuthSessionTicketResponse;


	protected Steamworks.HAuthTicket hAuthTicket;
	#endregion

	public static Action OnRoomJoined = () => {};


	public static Action OnRoomLeft = () => {};


	public UnityEvent LoadingWasCompleted = new UnityEvent();

    public UnityEvent TrainingFlightFinished = new UnityEvent();
	private long heliborneId = 433530;

	protected GameObject hangarObject;

	public bool IsOfflinePlay {	get {return offlinePlay;}}

	public bool IsLevelLoading { get { return IsLobbyJoined && levelIsLoading; } }
    private GUIControl guicontrol;

	private bool initialized = false;

	private bool offlinePlay = false;

	public static bool roomStarted = false;

	private bool MatchResultsSent = false;

	private bool SteamCoplaySaved = false;

	private bool genuineCheckCanBeDone = false;

	private bool GottaGoFast = false;

	private static Dictionary<string,CSteamID> SteamFriendsInGame = new Dictionary<string,CSteamID>();

	private int lastFriendIndex = 0;

	public static Dictionary<string,float> pregameKickTimeouts = new Dictionary<string,float>();
	
	private class LoadMapRequest
	{
		public string Mapname;
		public string Modename;
		public string RoomName;
		public bool IsMission;
	};

	private LoadMapRequest lastRequest;

	private bool PlayingValue = false;
	private PhotonLocalHelicopter _CurrentLocalHelicopter = null;

	private SquadData.HelicopterData _CurrentHelicopterData = null;

	private int lostCount = 0;
	private bool HelicopterWasLost = false;

	private ExitGames.Client.Photon.LoadBalancing.ClientState? PreviousState;

	private int maxFriendIndexesPerCheck = 20;

	private Dictionary<string, int> takes = new Dictionary<string, int>();

	private bool showGUI = true;

	private int difficulty;

	void Awake()
	{
		RoundData = GetComponent<RoundData>();
		
		InitializeLobby ();



		if (!initialized)
		{
			Ref = this;
			initialized = true;

			Localization.LoadAll("Localization");
			if (SteamManager.Initialized)
			{
				Localization.SetLanguage(GetSteamLanguage());
			}
			else
			{
				Localization.SetLanguage(PlayerPrefs.GetString("Localization.CurrentLanguage", "english"));
			}

			GameSettings.LoadValues();

			PlayerData.Initialize();

			GameSettings.TryLoadSpecialSettings(UnityEngine.Application.dataPath);
			if (GameSettings.SpecialServer != string.Empty)
			{
				Debug.Log("Changing master server address to special " + GameSettings.SpecialServer);
				masterAddress = GameSettings.SpecialServer;
				usingSpecialAddress = true;
			}

			starter = new PhotonStarter(masterAddress, appId, this.BuildVersion);


			if (SteamManager.Initialized)
			{
				starter.SetNickname(GetSteamName());
                SteamInventoryResult_t pResultHandle;
                SteamInventory.GrantPromoItems(out pResultHandle);

				if(!IsInvoking("RegularSteamFriendsUpdate"))
				{
					InvokeRepeating("RegularSteamFriendsUpdate", 2f, 2f);
				}
				
			}
			starter.SetLauncher(this);
			Application.runInBackground = true;
			if(!IsInvoking("RegularUpdate"))
			{
				InvokeRepeating("RegularUpdate", 1f/updateTimesPerSecond, 1f/updateTimesPerSecond);
			}

			ApplyResolution();

			m_GetAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnSteamAuthTicketResponse);
			GameObject.DontDestroyOnLoad(gameObject);

			genuineCheckCanBeDone = Application.genuineCheckAvailable;

			CodeStage.AntiCheat.Detectors.InjectionDetector.StartDetection(OnNetworkUnrecognizedOperation);
		}
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged += this.OnActiveSceneChanged;
	}
	private void OnDestroy()
	{
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= this.OnActiveSceneChanged;
	}
	protected void InitializeLobby()
	{
		guicontrol = GameObject.Find("GUIControl").GetComponent<GUIControl>();

		BuildVersion = guicontrol.current_version;

		CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat.SetNewCryptoKey(Random.Range(Int32.MinValue, Int32.MaxValue));
		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt.SetNewCryptoKey(Random.Range(Int32.MinValue, Int32.MaxValue));
		CodeStage.AntiCheat.ObscuredTypes.ObscuredBool.SetNewCryptoKey((byte)Random.Range(0, 255));
		CodeStage.AntiCheat.ObscuredTypes.ObscuredVector3.SetNewCryptoKey(Random.Range(Int32.MinValue, Int32.MaxValue));
		CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble.SetNewCryptoKey(Random.Range(Int32.MinValue, Int32.MaxValue));

		AudioData.ClearUnusedAudio ();

		Resources.UnloadUnusedAssets ();

		foreach(AssetBundle bundle in LastLoadedBundles)
		{
			Debug.Log("PhotonLauncher.InitializeLobby: unloading map bundle - " + bundle.name);
			bundle.Unload(false);
		}
		LastLoadedBundles.Clear ();

		if (SteamManager.Initialized && starter != null) {
			starter.SetNickname(GetSteamName());
		}
		IsHangar = true;
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().buildIndex == 0) {
			Application.targetFrameRate = 165;
			Debug.Log ("PhotonLauncher.InitializeLobby: SceneManager active scene is Hangar, frameRate = " + Application.targetFrameRate);
		} else {
			Application.targetFrameRate = -1;
			Debug.Log ("PhotonLauncher.InitializeLobby: SceneManager active scene is NOT Hangar, frameRate = " + Application.targetFrameRate);
		}
		SteamRichPresence.Instance.UpdateState("hangar");
		DiscordRichPresence.Instance.UpdateHangar();

		ApplyGraphicSettings ();
	}

	public void ApplyResolution()
	{
		int[] currentResolution = GameSettings.GetResolutionPair();
		Debug.Log ("PhotonLauncher.ApplyResolution: ApplyResolution currentResolution = " + currentResolution[0] + " x " + currentResolution[1]);

		bool fullscreen = GameSettings.GetFullscreenMode();



		if (firstResolution) {
			firstResolution = false;

			string[] args = System.Environment.GetCommandLineArgs ();
			string resWidth = string.Empty;
			string resHeight = string.Empty;
			string fullScr = string.Empty;
			for (int i = 0; i < args.Length; i++) {
				if (args [i] == "-startupResolution") {
					fullScr = args [i + 1];
					resWidth = args [i + 2];
					resHeight = args [i + 3];
					Debug.Log ("PhotonLauncher.ApplyResolution: -startupResolution argument found, with following: " + args [i + 1] + ", " + args [i + 2] + "," + args [i + 3]);
				} else if (args [i] == "-gottagofast") {
					GottaGoFast = true;
				}
				
			}
			if (fullScr != string.Empty) {
				bool newFullscreenMode = fullScr == "1" ? true : false;
				int newResWidth = int.Parse (resWidth);
				int newResHeight = int.Parse (resHeight);
				Debug.Log ("PhotonLauncher.ApplyResolution: We have startup resolution arguments: " + newResWidth + " x " + newResHeight + ", fullscreen = " + newFullscreenMode);

				currentResolution [0] = newResWidth;
				currentResolution [1] = newResHeight;
				fullscreen = newFullscreenMode;
			}
		}

		Screen.SetResolution(currentResolution[0], currentResolution[1], fullscreen);
	}

	public void ApplyGraphicSettings()
	{
		if (TerrainQualityScript.Ref != null) 
		{
			TerrainQualityScript.Ref.SetupQuality ();
		}

		if (CameraQualityScript.Ref != null) 
		{
			CameraQualityScript.Ref.SetupQuality ();
		}

		int shadows = GameSettings.GetGraphicSetting("shadows", IsHangar);
		QualitySettings.SetQualityLevel(shadows);

		int aa = GameSettings.GetGraphicSetting("antialiasing", IsHangar);
		if (aa == 2)
		{
			QualitySettings.antiAliasing = 8;
		}
		else if (aa == 1)
		{
			QualitySettings.antiAliasing = 4;
		}
		else
		{
			QualitySettings.antiAliasing = 0;
		}

		int skin = GameSettings.GetGraphicSetting("textures", IsHangar);
		if (skin == 2)
		{
			QualitySettings.masterTextureLimit = 0;
		}
		else if (skin == 1)
		{
			QualitySettings.masterTextureLimit = 1;
		}
		else
		{
			QualitySettings.masterTextureLimit = 2;
		}
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().buildIndex == 0) {
			Application.targetFrameRate = 165;
		} else {
			Application.targetFrameRate = -1;
		}

        int vsync = IsHangar ? GameSettings.GetGraphicSetting("vsync_hangar", false) : GameSettings.GetGraphicSetting("vsync", false);
		switch (vsync)
		{
			case 1:
			{
				QualitySettings.vSyncCount = 1;
				break;
			}
			default:
			{
				QualitySettings.vSyncCount = 0;
				break;
			}
		}
	}
	public void OnNetworkTooSlow()
	{
		Debug.LogError("PhotonStarter: Network issues - too slow");
		systemWasUnresponsive = true;
		if (!IsOfflinePlay && !GottaGoFast) {
			starter.AdjustForNetworkIssues (3, string.Empty);
			ReadjustNetwork();
		}
	}
	public void OnNetworkSyncDisrupted()
	{
		Debug.LogError("PhotonStarter: Network issues - sync disrupted");
		systemWasUnresponsive = true;
		if (!IsOfflinePlay) {
			starter.AdjustForNetworkIssues (2, string.Empty);
			ReadjustNetwork ();
		}
	}
	public void OnNetworkUnrecognizedOperation(string reason)
	{
		Debug.LogErrorFormat("PhotonStarter: Network issues - unrecognized operation '{0}'", reason);
		systemWasUnresponsive = true;

		if (!IsOfflinePlay) {
			starter.AdjustForNetworkIssues (4, reason);
		} 

		ReadjustNetwork ();
	}
	public void OnNetworkAddressTableIsWrong()
	{
		Debug.LogError("PhotonStarter: Network issues - address table is wrong");
		systemWasUnresponsive = true;
		if (!IsOfflinePlay) {
			starter.AdjustForNetworkIssues (1, string.Empty);
			ReadjustNetwork();
		}
	}
	public void OnNetworkIssuesToClear()
	{
		Debug.LogErrorFormat("PhotonStarter: Network issues - have issues to clear");
		systemWasUnresponsive = true;
		if (!IsOfflinePlay) {
			starter.AdjustForNetworkIssues (5, string.Empty);
		}
		ReadjustNetwork();
	}

	public static void SetServerAddress(string adr, string name = "")
	{
		if (Ref == null) {
			return;
		}

		if (Ref.usingSpecialAddress)
		{
			Debug.LogWarning("SPECIAL ADDRESS MODE: supressing server address change to " + adr + ", name = " + name);
			Ref.MasterName = name;
			return;
		}

		Ref.MasterName = name;

		Ref.masterAddress = adr;
		Debug.Log("PhotonLauncher.SetServerAddress: Setting address for server: '" + adr + "', name: " + name);


		Ref.starter.NewAddress(Ref.masterAddress);

		Debug.Log("PhotonLauncher.SetServerAddress: Address for server after start: '" + Ref.starter.MasterServerAddress + "'");
	}
	
	public static bool TryLoginSteam()
	{
		if (SteamManager.Initialized) {
			Ref.latestSteamKey = new byte[1024];
			SteamUser.GetAuthSessionTicket (Ref.latestSteamKey, Ref.latestSteamKey.Length, out Ref.actualSteamKeyLength);
			return true;
		} else {
			Debug.LogError ("TryLoginSteam: SteamManager not initialized!");
		}
		return false;
	}

	protected void OnSteamAuthTicketResponse(GetAuthSessionTicketResponse_t response)
	{
		#pragma warning disable 162
		if (GameSettings.DebugModeBool) {
			Debug.Log ("OnSteamAuthTicketResponse.EResult  = " + response.m_eResult + " actualSteamKeyLength = " + actualSteamKeyLength + " m_hAuthTicket = " + response.m_hAuthTicket.ToString () + " latestSteamKey = " + latestSteamKey);
		}
		#pragma warning restore 162

		hAuthTicket = response.m_hAuthTicket;

		byte[] processedKey = new byte[actualSteamKeyLength];
		System.Array.Copy (latestSteamKey, processedKey, (long)actualSteamKeyLength);

		#pragma warning disable 162
		if (GameSettings.DebugModeBool) {
			Debug.Log ("processedKey.Length = " + processedKey.Length);
		}
		#pragma warning restore 162
		System.Text.StringBuilder sb = new System.Text.StringBuilder(processedKey.Length * 2);
		for (int i=0; i < processedKey.Length; i++)
			sb.AppendFormat("{0:x2}", processedKey[i]);

		string str = sb.ToString();


		#pragma warning disable 162
		if (GameSettings.DebugModeBool) {
			Debug.Log ("processedKey to string, length = " + str.Length);
		}
		#pragma warning restore 162
		
		starter.PhotonConnectThroughSteam (SteamUser.GetSteamID().ToString (), str, string.Empty);
		offlinePlay = false;
		StartNetworkDebug ();
		
	}



	void RegularSteamFriendsUpdate()
	{
		float timer = Time.time;
		int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

		int startingIndex = lastFriendIndex;
		{
			for(int n = lastFriendIndex; n < friendCount; n++)
			{
				lastFriendIndex = n;
				if(n >= startingIndex + maxFriendIndexesPerCheck)
				{
					break;
				}
				CSteamID friend = SteamFriends.GetFriendByIndex(n, EFriendFlags.k_EFriendFlagImmediate);
				SteamFriendsInGame.Remove(SteamFriends.GetFriendPersonaName(friend));


				FriendGameInfo_t gameInfo;
				if(SteamFriends.GetFriendGamePlayed(friend, out gameInfo))
				{
					if(heliborneId == (long)gameInfo.m_gameID.m_GameID)
					{
						string friendName = SteamFriends.GetFriendPersonaName(friend);
						SteamFriendsInGame[friendName] = friend;
					}
				}
			}
		}
		if(lastFriendIndex + 1 >= friendCount)
		{
			lastFriendIndex = 0;
		}
	}

	public bool IsSteamFriend(string name)
	{
		return SteamFriendsInGame.ContainsKey(name);
	}

	public static bool TryLoginLocal()
	{
		return Ref.TryLoginLocalOnInstance ();
	}

	public bool TryLoginLocalOnInstance()
	{
		Debug.Log ("PhotonLauncher: Starting offline play");
		offlinePlay = true;
		starter.PhotonStartLocalMatch ();
		AuthenthicateSuccess ();
		return true;
	}

	public void EndLocalPlay()
	{
		offlinePlay = false;
		Debug.Log ("ended local play");
	}

	public void StartNetworkDebug()
	{
		InvokeRepeating ("DumpNetworkDebug", 1, 3);
	}
	public void StopNetworkDebug()
	{
		CancelInvoke ("DumpNetworkDebug");
	}

	void DumpNetworkDebug()
	{
		if (GameSettings.DumpNetworkDebug) {
			starter.DumpNetworkDebug ();
		}
	}


	public void AuthenthicateSuccess()
	{
		if (guicontrol != null) {
			guicontrol.AuthenticateSuccess ();
		}
	}
	
	public void AuthenthicateFailed()
	{
		if (guicontrol != null) {
			guicontrol.AuthenticateFailed ();
		}
	}

	public void AuthenthicateVersionFailed()
	{
		if (guicontrol != null) {
			guicontrol.AuthenticateVersionFailed ();
		}
	}

	public static void TrySetLanguage(string langCode)
	{
		Localization.SetLanguage (langCode);
		PlayerPrefs.SetString("Localization.CurrentLanguage", langCode);
	}
	public void ReadjustNetwork()
	{
		Invoke ("PerformReadjustNetwork", Random.Range (30f, 75f));
	}
	public static void QuitGame()
	{
		PlayerPrefs.Save ();
		if (Ref != null) {
			Ref.DoQuitWork ();
		}
		SteamAPI.Shutdown ();

       Process.GetCurrentProcess().Kill();
    }
    public static void Disconnect()
	{
		Ref.EndLocalPlay ();
		Ref.starter.PhotonDisconnect();
	}

	public void ExternalRequestToJoinSecret(string secretCode)
	{
		Debug.Log("ExternalRequestToJoinSecret, secretCode = " + secretCode);
		string lobbyId;
		string state;
		string battle;
		if (SteamRichPresence.DecodeConnectSecret (secretCode, out lobbyId, out state, out battle)) {
			OnSteamLobbyDetailsArrived (lobbyId, state, battle);
		} else {
			Debug.LogError ("ExternalRequestToJoinSecret failed to decode secret");
		}
	}

	public void ExternalRequestToJoinSteamLobby(string steamLobbyId)
	{
		ulong steamLobbyIdLong = ulong.Parse (steamLobbyId);
		CSteamID steamLobby = new CSteamID (steamLobbyIdLong);
		ExternalRequestToJoinSteamLobby (steamLobby);
	}

	public void ExternalRequestToJoinSteamLobby(CSteamID lobby)
	{
		SteamRichPresence.FindInfoAboutLobby(lobby, OnSteamLobbyDetailsArrived);
	}

	public void OnSteamLobbyDetailsArrived(string server, string state, string battle)
	{
		Debug.LogFormat("OnSteamLobbyDetailsArrived: {0}, {1}, {2}", server, state, battle);
		if (MasterName == server && starter.GetState () == ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby) {
			// we are where we are needed now
			ExternalJoinGame (state, battle);
		} 
		else if(starter.GetState () == ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToGameserver)
		{
			Debug.LogFormat("OnSteamLobbyDetailsArrived: not proceeding, because we are in the ongoing game");
		}
		else
		{
			// lets connect to that server
			StartCoroutine(ReconnectToAnotherServerAndJoinGame(server, state, battle));
		}
	}

	public void JoinFriendRequested(CSteamID friend)
	{
		string server = SteamRichPresence.Instance.GetFriendServer(friend);
		if (server == string.Empty)
		{
			Debug.LogFormat("JoinFriendRequested for {0} cannot proceed, no server info", friend);
			return;
		}
		string state = SteamRichPresence.Instance.GetFriendState(friend);
		string battle = SteamRichPresence.Instance.GetFriendBattle(friend);
		OnSteamLobbyDetailsArrived(server, state, battle);
	}

	private void ExternalJoinGame(string state, string battle)
	{
		MainMenuGUI.Instance.MakeSurePlayMenuEnabled ();

		if (state == "lobby") {
				PlayMenuGUI.ActiveInstance.FocusOnPregame (battle);
		} else if (state == "pve" || state == "pvp") {
				PlayMenuGUI.ActiveInstance.FocusOnGame (battle);
		}
	}

	private IEnumerator ReconnectToAnotherServerAndJoinGame(string serverName, string state, string battle)
	{
		float maximumGUIControlWait = Time.time + 20;
		var waitPeriod = new WaitForSeconds (0.2f);
		while (Time.time < maximumGUIControlWait) {
			if(GUIControl.IsLoginPossible){
				break;
			}
			yield return waitPeriod;
		}
		if (GUIControl.ServerNameToAddress.ContainsKey (serverName) == false) {
			Debug.LogErrorFormat ("ReconnectToAnotherServerAndJoinGame cant proceed, serverName {0} is unknown", serverName);
		} else if (GUIControl.IsLoginPossible == false) {
			Debug.LogError ("ReconnectToAnotherServerAndJoinGame cant proceed, GUIControl.IsLoginPossible == false");
		} else {

			bool proceedableState = false;
			if (MasterName != serverName || starter.GetState () != ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby) {
				Debug.Log ("ReconnectToAnotherServerAndJoinGame MasterName != serverName || starter.GetState() != ClientState.JoinedLobby");
				switch (starter.GetState ()) {
				case ExitGames.Client.Photon.LoadBalancing.ClientState.Uninitialized:
				case ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected:
					{
						SetServerAddress (GUIControl.ServerNameToAddress [serverName], serverName);
						TryLoginSteam ();
						proceedableState = true;
						break;
					}
				case ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby:
					{
						Disconnect ();
						yield return new WaitForSeconds (0.2f);
						SetServerAddress (GUIControl.ServerNameToAddress [serverName], serverName);
						TryLoginSteam ();
						proceedableState = true;
						break;
					}
				default:
					{
						break;
					}
				}
			} else {
				Debug.Log ("ReconnectToAnotherServerAndJoinGame MasterName == serverName");
			}
			if (proceedableState == false) {
				Debug.LogErrorFormat ("ReconnectToAnotherServerAndJoinGame cant proceed, we are not in proceedable state = {0}, ", starter.GetState ());
			} else {
				float maximumWait = Time.time + 20;
				bool connected = false;
				while (Time.time < maximumWait) {
					if (starter.GetState () == ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby) {
						connected = true;
						break;
					}
					yield return waitPeriod;
				}
				if (connected) {
					yield return waitPeriod;
					ExternalJoinGame (state, battle);
				} else {
					Debug.LogError ("ReconnectToAnotherServerAndJoinGame cant finish, we waited and couldnt connect to server");
				}
			}
		}
	}

	/**
	 * PreGAME!
	 */

	public void CreatePregameRequest(string mapname, string modename, List<int> generations, int side, string password = "", bool isMission = false)
	{
		starter.PhotonCreatePregame (mapname, modename, generations [0], password, side, isMission);
	}


	
	
	public void LoadHistoricalMap(string mapName, string modename, List<int> generations, string password = "")
	{
		if (mapName == string.Empty) {
			Debug.LogError ("LoadHistoricalMap without mapName!");
			return;
		}
		if (modename == string.Empty) {
			Debug.LogError ("LoadHistoricalMap without modename!");
			return;
		}
		Debug.Log ("Starting LoadHistoricalMap map: " + mapName + ", modename: " + modename);
		bool localMatch = true;
		if (localMatch) {
			starter.PhotonStartLocalMatch ();
		}
		StartCoroutine (LoadMap (mapName, modename, string.Empty, generations, password, false, true));
	}

	public void LoadSinglePlayerMap(string mapName, string mission, List<int> generations, string password = "")
	{
		if (mapName == string.Empty) {
			Debug.LogError ("LoadSinglePlayerMap without mapName!");
			return;
		}
		if (mission == string.Empty) {
			Debug.LogError ("LoadSinglePlayerMap without mission!");
			return;
		}
		Debug.Log ("Starting singleplayer map: " + mapName + ", mission: " + mission);
		string modename = mapName + "_" + mission;
		bool localMatch = PlayerData.SandboxSettings.PlayerAmount == 0 || offlinePlay; 
		if (localMatch) {
			starter.PhotonStartLocalMatch ();
		}
		StartCoroutine (LoadMap (mapName, modename, string.Empty, generations, password, true));
	}

	public void LoadMapThenJoinOrCreateRoom(string roomName, Photon.LoadBalancing.GameCommon.DataClasses.PregameRoom pregame)
	{
		if (pregame.IsCoop ()) {
			PlayerData.UseSandboxSettings (pregame.GetCoopSettings());
		} else {
			PlayerData.UsePvPSettings (pregame.GetPVPSettings());
		}
		if (pregame.Mode == string.Empty) {
			Debug.LogError ("LoadMapThenJoinOrCreateRoom no mode info!");
			return;
		}
		string mapname = pregame.Map;
		string modename = mapname + "_" + pregame.Mode;

		List<int> generations = new List<int> ();
		generations.Add (pregame.Generation);
		string password = pregame.Hash1;
		bool isMission = pregame.IsCoop ();
		bool isHistoric = false;

		Debug.Log ("LoadMapThenJoinOrCreateRoom: mapname = '" + mapname + "', modename = '" + modename + "'");
		StartCoroutine (LoadMap (mapname, modename, roomName, generations, password, isMission, isHistoric, true));
	}


	public void LoadMapThenCreateRoom(string mapname, List<int> gen, string mode = "", string password = "")
	{
		string modename = mapname + (mode == string.Empty ? "_mode_1" : ("_" + mode));
		
		
		Debug.Log ("LoadMapThenCreateRoom: mapname = '" + mapname + "', modename = '" + modename + "'");
		StartCoroutine (LoadMap (mapname, modename, string.Empty, gen, password));
	}

	public void LoadMapThenJoinRoom(string mapname, string modename, string roomname, bool isMissionRoom = false)
	{
		lastRequest = new LoadMapRequest (){Mapname = mapname, Modename = modename, RoomName = roomname, IsMission = isMissionRoom};
		starter.PhotonReserveSlot (lastRequest.RoomName, PlayerData.CurrentTeam);
	}

	public void ReservationConfirmed(string roomName)
	{
		Debug.Log ("PhotonLauncher.ReservationConfirmed for " + roomName);
		if (lastRequest != null) {
			if (lastRequest.RoomName == roomName) {
				var mapname = lastRequest.Mapname;
				var modename = lastRequest.Modename;
				var roomname = lastRequest.RoomName;
				var isMissionRoom = lastRequest.IsMission;

				StartCoroutine (LoadMap (mapname, modename, roomname, null, string.Empty, isMissionRoom));
			} else {
				Debug.Log ("PhotonLauncher.ReservationConfirmed for " + roomName + ", but lastRequest is for " + lastRequest.RoomName);
			}
		}
	}

	public void ReservationFailed(string roomName)
	{
		Debug.Log ("PhotonLauncher.ReservationFailed for " + roomName);
	}

    public void RoomFailed()
    {
        Debug.Log("PhotonLauncher RoomFailed");
        WeLeftRoom(true);
    }
    public void GotDisconnected()
    {
        Debug.Log("PhotonLauncher GotDisconnected, inroom = " + inroom);
        if (inroom)
        {
            LeaveBattle.Instance.ByDisconnect();
            WeLeftRoom(false);
        }
    }

    public static void SubmitChat(string message)
	{
		PhotonLauncher.Ref.starter.SendChatMessage(message);
	}

	public static void SubmitChat(string channel, string message)
	{
		Ref.starter.SendChatMessage(channel, message);
	}
	
	public void SubmitCombatChat(string nickname, string message, bool isTeamMessage)
	{
		bool isDevMessage = starter.IsDevMessage(message);
		starter.SendCombatMessage(nickname, message, isTeamMessage, isDevMessage);
		CombatMessageReceived(nickname, message, true, isTeamMessage, isDevMessage);
	}
    


	public Queue<string> GetChatQueue()
	{
		return this.chatQueue;
	}

	public Queue<string> GetCombatChatQueue()
	{
		return this.combatChatQueue;
	}

	private void JoinRoom(string roomName)
	{
		starter.PhotonJoinRoom(roomName);
	}
	private void CreateRoom(string mapname, string modename, List<int> gen, string password = "", bool isMission = false, bool isHistorical = false)
	{
		starter.PhotonCreateRoom(mapname, modename, gen, password, isMission, isHistorical);
	}

	
	private void JoinOrCreateRoom(string roomName, string mapname, string modename, List<int> gen, string password = "", bool isMission = false, bool isHistorical = false)
	{
		starter.PhotonJoinOrCreate (roomName, mapname, modename, gen, password, isMission, isHistorical);
	}


	public static int GetOnlineAmount()
	{
		return Ref.starter.GetLobbyOnlineAmount();
	}

	public static int GetRoomsAmount()
	{
		return Ref.starter.GetInsideRoomsAmount();
	}

	public static string GetRoomName()
	{
		return Ref.starter.GetCurrentRoomName();
	}

	public bool IsInGame()
	{	
		return starter.GetState() == ExitGames.Client.Photon.LoadBalancing.ClientState.Joined;
	}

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
		return starter.IsRoomWaiting();
	}

	public bool IsRoomBoss()
	{
		return starter.IsLowestActorId();
	}

	public void LeaveRoom()
	{	
		starter.PhotonLeaveRoom();
		Playing = false;
	}

	public string GetUsername()
	{
		return starter.GetName();
	}
	public string GetSteamName()
	{
		if(offlinePlay)
		{
			return "Player7";
		}
		if(SteamManager.Initialized)
		{
			return SteamFriends.GetPersonaName();
		}
		else
		{
			Debug.LogError("GetSteamName: SteamManager not initialized");
		}
		return string.Empty;
	}

	public string GetSteamLanguage()
	{
		if(SteamManager.Initialized)
		{
			return SteamApps.GetCurrentGameLanguage();
		
		}
		else
		{
			Debug.LogError("GetSteamLanguage: SteamManager not initialized");
		}
		return string.Empty;
	}

	#pragma warning restore 162
	public string GetNickname()
	{
		if(offlinePlay)
		{
			return "Player7";
		}
		else
		{
			if(steamMode)
			{
				return GetSteamName();
			}
			return starter.GetNickname();
		}
	}

	public string GetSteamIdString()
	{
		if (SteamManager.Initialized) {
			return SteamUser.GetSteamID().ToString ();
		} 
		return string.Empty;
	}

	#pragma warning disable 162

	// game events
	
	
	private bool Playing {
		get {
			return this.PlayingValue;
		}
		set {
			if (this.PlayingValue != value) {
				this.PlayingValue = value;
				OnPlayingStateChanged (value);
			}
		}
	}

	private void TakeHelicopter(SquadData.HelicopterData helicopter, int team = 0)
	{
		CurrentHelicopterData = helicopter;
		string choice = helicopter.Model;
		int armament = helicopter.Armament;
		Playing = true;

		if (WaitReadyForNextHelicopterCoroutine != null) {
			Debug.Log ("Stoping WaitReadyForNextHelicopterCoroutine coroutine");
			StopCoroutine (WaitReadyForNextHelicopterCoroutine);
		}
		if (IngameHUD.Ref != null) {
			IngameHUD.Ref.StopHelicopterChooser();
		}

		Debug.Log ("take " + choice + " locally");

		if(!takes.ContainsKey(choice))
		{
			takes.Add(choice, 0);
		}
		
		takes[choice] = takes[choice] + 1;

		if (choice == "camera") {
			HelicopterLoader.Ref.LoadLocalCamera (starter);
		} else {
			HelicopterLoader.Ref.LoadLocalHelicopter (choice, starter, team, armament);
		}
	}

	public void RegisterLocalHelicopter(PhotonLocalHelicopter localHeli)
	{
		CurrentLocalHelicopter = localHeli;
	}

	public PhotonLocalHelicopter CurrentLocalHelicopter {
		get
		{
			return _CurrentLocalHelicopter;
		}
		private set
		{
			_CurrentLocalHelicopter = value;
			if (_CurrentLocalHelicopter == null) {
				CurrentHelicopterData = null;
			}
		}
	}

	public int CurrentTeam {
		get
		{
			return CurrentLocalHelicopter != null ? CurrentLocalHelicopter.GetTeam () : 0;
		}
	}
	

	public SquadData.HelicopterData CurrentHelicopterData {
		get
		{
			return _CurrentHelicopterData;
		}
		private set
		{
			_CurrentHelicopterData = value;
		}
	}

    public void LostHelicopter(int killerId = 0)
	{
		CurrentLocalHelicopter = null;
		ToggleMouseLock (false);
		if (trainingFlightInProgress)
		{
			FinishTrainingFlight(false);
		}	else if (killerId > 0) {
			SetDelayForKilledByScreen(1, 7);
		} else {
        	SetDelayForNextHelicopter(5);
        }
		HelicopterWasLost = true;
		lostCount++;
		
	}

	public void ClearHelicopter()
	{
		CurrentLocalHelicopter = null;
		ToggleMouseLock (false);

        if(trainingFlightInProgress)
        {
            FinishTrainingFlight(true);
        } else {  
        	SetDelayForNextHelicopter(0.5f);
        }
		
	}


	public void SendClearMap(int r1, int r2)
	{
		starter.SendClearMap(r1, r2);
	}

	public void SendEndBattle()
	{
		Debug.LogWarning ("SendEndBattle function");
		starter.SendEndBattle( lastMatchResults);
	}

	private void OnShowGUIChanged(bool value)
	{
		ShowDebugInfo(value);
		if(!value)
		{
			ShowCursorTip(false);
		}
	}

	private void OnStateWasChanged(ExitGames.Client.Photon.LoadBalancing.ClientState state)
	{
		if(state != ExitGames.Client.Photon.LoadBalancing.ClientState.Joined)
		{
            ShowCursorTip(false);
		}

		switch(starter.GetState())
		{
			case ExitGames.Client.Photon.LoadBalancing.ClientState.Uninitialized:
			case ExitGames.Client.Photon.LoadBalancing.ClientState.Disconnected:
				GameWasDisconnected.Invoke();
				break;
			
			case ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby:
				SteamRichPresence.Instance.UpdateServer(MasterName);
				LobbyWasJoined.Invoke();
				if(IsLevelLoading)
				{
					LoadingWasStarted.Invoke();
				}
				break;
			
			case ExitGames.Client.Photon.LoadBalancing.ClientState.Joined:
				BattleWasLoaded.Invoke();
				if (systemWasUnresponsive) {
					ReadjustNetwork ();
				}
				break;
			default:
				
				break;
			}
	}
	
	// Update is called once per frame
	void Update()
	{	
		if(Input.GetKeyDown(KeyCode.F9))
		{
			showGUI = !showGUI;
			OnShowGUIChanged(showGUI);
		}

		RoundData.enabled = IsInGame () && !IsRoomWaiting ();

		if(showGUI)
		{
	
			if(PreviousState == null || (ExitGames.Client.Photon.LoadBalancing.ClientState)PreviousState != starter.GetState())
			{
				OnStateWasChanged(starter.GetState());
				PreviousState = starter.GetState();
			}
		}
	}
	

	private float lastUpdate = 0;
	int updatesLastSecond = 0;

	private float nextCheckTime = 0;

	private void RegularUpdate()
	{
		updatesLastSecond++;
		if(Time.time > lastUpdate + 1f)
		{	
			if(Time.time > lastUpdate + 3f)
			{	
				Debug.Log("PhotonLauncher.RegularUpdate no activity for 3 seconds, levelIsLoading = " + levelIsLoading);
			}
			if(Time.time > lastUpdate + 5f)
			{	
				Debug.Log("PhotonLauncher.RegularUpdate no activity for 5 seconds, levelIsLoading = " + levelIsLoading);
			}
			if(Time.time > lastUpdate + 10f)
			{	
				Debug.Log("PhotonLauncher.RegularUpdate no activity for 10 seconds, levelIsLoading = " + levelIsLoading);
			}
			if(levelIsLoading)
			{
			}
			updatesLastSecond = 0;
			lastUpdate = Time.time;
		}
		starter.ServiceLoop();

		if(Time.time > nextCheckTime)
		{
			nextCheckTime = Time.time + Random.Range(2, 5);
			OnRoomEnded();
		}
		
	}
	
	void OnApplicationQuit()
	{
		DoQuitWork ();
	}

	private void DoQuitWork()
	{
		
		if (!offlinePlay && steamMode && SteamManager.Initialized) {
			SteamUser.CancelAuthTicket (hAuthTicket);
		}
		starter.PhotonDisconnect ();
		if (DiscordRichPresence.Instance != null) {
			DiscordRichPresence.Instance.MakeSureShutdown();
		}
	}

	public void ClearMap(int r1, int r2)
	{
		Debug.Log ("ClearMap called, rounds " + r1 + " : " + r2);
		RoundData.SetRounds (r1, r2);
		lastMatchResults = null;
		endBattleRecorded = false;
		if (0 < (r1+r2)) {
			SetDelayForNextHelicopter(10);
			ToggleMouseLock(false);
		}
	}

	private ServerCommon.DataClasses.MatchResults lastMatchResults = null;
	private bool endBattleRecorded = false;

	public ServerCommon.DataClasses.MatchResults GetMatchResults()
	{
		return lastMatchResults;
	}

	public void EndBattle(ServerCommon.DataClasses.MatchResults overrideResults = null)
	{
		Debug.LogWarning("EndBattle function");
		if(IsRoomBoss())
		{
			if(!this.MatchResultsSent)
			{
				float team1Percent = Battlefield.GetTeam1Percent();
				float team2Percent = Battlefield.GetTeam2Percent();
				int winner = team1Percent > team2Percent ? 1 : 2; 
				ServerCommon.DataClasses.MatchResults results = 
					new ServerCommon.DataClasses.MatchResults(){ WinnerTeam = winner,
					WinnerPoints = winner == 1 ? team1Percent : team2Percent,
					LoserPoints = winner == 1 ? team2Percent : team1Percent};

				lastMatchResults = results;
				starter.CallMatchFinishedResults(results);
				this.MatchResultsSent = true;	
			}
			starter.CloseRoom();
		}
		if (overrideResults != null) {
			lastMatchResults = overrideResults;
		}
		Battlefield.ExpireTimer();
		Invoke("LeaveRoom", 10);
		if (endBattleRecorded == false) {
			endBattleRecorded = true;
			EndBattleAnalytics.Instance.OnBattleEnded();
		}
	}

	public UnityEvent GameWasDisconnected = new UnityEvent();

	public UnityEvent LoadingWasStarted = new UnityEvent();

	public UnityEvent LobbyWasJoined = new UnityEvent();


	public UnityEvent BattleWasLoaded = new UnityEvent();

	private int chatSize = 90;

	private Queue<string> chatQueue = new Queue<string>();
	
	private int combatChatSize = 60;
	
	private Queue<string> combatChatQueue = new Queue<string>();
	
	private Queue<string> combatTeamchatQueue = new Queue<string>();

	private void AddStringToChat(string newstring) {
        while (chatQueue.Count >= chatSize){
				chatQueue.Dequeue();
			}
			chatQueue.Enqueue(newstring);
	}
	
	private void AddStringToCombatChat(string newstring, bool isTeam){
		
		
		while (combatChatQueue.Count >= combatChatSize)
		{
			combatChatQueue.Dequeue();
		}
		
		while (combatTeamchatQueue.Count >= combatChatSize)
		{
			combatTeamchatQueue.Dequeue();
		}
		
		if(isTeam)
		{
			combatTeamchatQueue.Enqueue(newstring);
		}
		else
		{
			combatChatQueue.Enqueue(newstring);
		}
	}




	#region chat combat
	/// <summary>
	/// Methods to provide any chat-channel communications
	/// </summary>
	public delegate void CallChatChannel (string withMessage);
	
	Dictionary<string, CallChatChannel> chatChannels = new Dictionary <string, CallChatChannel>();
	
	string additionalChannelSubscription = string.Empty;
	
	public void RefreshChatChannelCallback(string channel, CallChatChannel call)
	{
		if (chatChannels.ContainsKey (channel)) {
			chatChannels [channel] = call; 
		} else {
			chatChannels.Add (channel, call);
		}
		foreach (string key in new List<string> (chatChannels.Keys)) {
			if (chatChannels [key] == null) {
				chatChannels.Remove (key);
			}
		}
	}
	
	public void DropChatChannelCallback(string channel)
	{
		chatChannels.Remove (channel);
	}
	public void DropChatSubscriptionAndCallback(string channel)
	{
		DropAdditionalChannelSubscription ();
		DropChatChannelCallback (channel);
	}
	
	public void SubscribeToChatChannelWithCallback(string channel, CallChatChannel call)
	{
		SubscribeToAdditionalChatChannel (channel);
		RefreshChatChannelCallback (channel, call);
	}
	public void SubscribeToAdditionalChatChannel(string channel)
	{
		additionalChannelSubscription = channel;
		starter.SubscribeToAdditionalChat (additionalChannelSubscription);
	}
	public void DropAdditionalChannelSubscription()
	{
		if (additionalChannelSubscription != string.Empty) {
			additionalChannelSubscription = string.Empty;
			starter.SubscribeToAdditionalChat(additionalChannelSubscription);
		}
	}
	
	
	public void ChatMessageReceived(string mess, string channel = "")
	{
		if (channel != string.Empty) {
			if(chatChannels.ContainsKey(channel))
			{
				chatChannels[channel](mess);
			}
		} else {
			AddStringToChat (mess);
			ChatModuleGUI.ReceiveChatUpdate(chatQueue);
		}
	}
	
	public void CombatMessageReceived(string nickname, string message, bool isAlly, bool isTeam, bool devmessage)
	{
		AddStringToCombatChat(nickname + ": " + message, isTeam);
		IngameHUD.Ref.GameChat.AddMessage(nickname, message, isAlly, isTeam, devmessage);
	}
	#endregion

	// pregame
	public string CurrentPregameName { get; private set; }
	public Photon.LoadBalancing.GameCommon.DataClasses.PregameRoomDetails PregameDetails { get; private set; }
	public Photon.LoadBalancing.GameCommon.DataClasses.PregameRoom PregamePublic { get; private set; }
	
	public void OnPregameDetailsUpdate(string pregameName, ExitGames.Client.Photon.Hashtable pregameData)
	{
		CurrentPregameName = pregameName;
		PregameDetails = Photon.LoadBalancing.GameCommon.DataClasses.PregameRoomDetails.CreateFromHashtable(pregameData);
		if (PregamePublic != null && PregamePublic.PregameName != CurrentPregameName)
		{
			PregamePublic = null;
		}

		foreach (Photon.LoadBalancing.GameCommon.DataClasses.PregameProfile profile in PregameDetails.team1)
		{
			PlayersProfilesManager.Instance.ReceivePregamePlayerProfile(profile, 1);
		}
		foreach (Photon.LoadBalancing.GameCommon.DataClasses.PregameProfile profile in PregameDetails.team2)
		{
			PlayersProfilesManager.Instance.ReceivePregamePlayerProfile(profile, 2);
		}
		if (PlayMenuGUI.ActiveInstance != null)
		{
			PlayMenuGUI.ActiveInstance.PregameDetailsUpdate(CurrentPregameName, PregameDetails);
		}
		UpdateJoinRichPresences();
	}
	
	public void OnPregameUpdateProfile(string pregameName, string playerId, ExitGames.Client.Photon.Hashtable newProfile)
	{
		if (CurrentPregameName == pregameName)
		{
			PregameDetails.UpdatePlayerProfile(playerId, newProfile);
			if (PlayMenuGUI.ActiveInstance != null)
			{
				PlayMenuGUI.ActiveInstance.PregameDetailsUpdate(CurrentPregameName, PregameDetails);
			}
		}
	}
	
	public void OnPregameKick(string pregameName, string playerId)
	{
		if (CurrentPregameName == pregameName)
		{
			if (playerId == GetSteamIdString())
			{
				OnPregameKicked();
			} else {
				PregameDetails.KickPlayer(playerId);
				if (PlayMenuGUI.ActiveInstance != null)
				{
					PlayMenuGUI.ActiveInstance.PregameDetailsUpdate(CurrentPregameName, PregameDetails);
				}
				UpdateJoinRichPresences();
			}
		}
	}
	
	public void OnPregameStart(string pregameName)
	{
		if (CurrentPregameName == pregameName)
		{

			Debug.LogFormat("PhotonLauncher.OnPregameStart for {0}", pregameName);
			Photon.LoadBalancing.GameCommon.DataClasses.PregameRoom pregamePublic = PregamePublic;
			CurrentPregameName = string.Empty;
			PregameDetails = null;
			PregamePublic = null;
			LoadMapThenJoinOrCreateRoom(pregameName, pregamePublic);
		}
	}

	private void UpdateJoinRichPresences()
	{
		if(PregamePublic != null)
		{

			if (PregamePublic != null) {
				DiscordRichPresence.Instance.UpdateGamePresence (SteamRichPresence.BuildConnectSecret (), PregamePublic.PregameName, 
					PregamePublic.CurrentSize, PregamePublic.MaxSize, true,
					PregamePublic.IsCoop() ? "pve" : "pvp", 
                    PregamePublic.Map);
			}
		}
	}

	
	public void OnPregameListUpdate(Dictionary<string, Photon.LoadBalancing.GameCommon.DataClasses.PregameRoom> pregameDict)
	{
		if (CurrentPregameName != null && pregameDict.ContainsKey(CurrentPregameName))
		{
			PregamePublic = pregameDict[CurrentPregameName];
			UpdateJoinRichPresences();
		}
		
		PlayMenuGUI.PregameListUpdate(pregameDict);
	}
	
	public void LeavePregame()
	{
		if (CurrentPregameName != string.Empty)
		{
			starter.PhotonLeavePregame();
			CurrentPregameName = string.Empty;
			PregameDetails = null;
			PregamePublic = null;
		}
	}
	
	public void OnPregameLeft()
	{
		if (CurrentPregameName != string.Empty)
		{
			string pregameName = CurrentPregameName;
			CurrentPregameName = string.Empty;
			PregameDetails = null;
			PregamePublic = null;
			
			if (PlayMenuGUI.ActiveInstance != null)
			{
				PlayMenuGUI.ActiveInstance.OnPregameLeft(pregameName);
			}
		}

		ChatModuleGUI.Instance.RequestPregameDrop();
		SteamRichPresence.Instance.UpdateState("hangar");
		SteamFriendsGUI.Instance.SwitchToJoinMode();
		DiscordRichPresence.Instance.UpdateHangar();
	}
	
	public void OnPregameKicked()
	{
		if (CurrentPregameName != string.Empty)
		{
			float kickTimeout = Time.time + 67f;
			if (pregameKickTimeouts.ContainsKey(CurrentPregameName))
			{
				pregameKickTimeouts[CurrentPregameName] = kickTimeout;
			} else {
				pregameKickTimeouts.Add(CurrentPregameName, kickTimeout);
			}

			string pregameName = CurrentPregameName;
			CurrentPregameName = string.Empty;
			PregameDetails = null;
			PregamePublic = null;
			
			if (PlayMenuGUI.ActiveInstance != null)
			{
				PlayMenuGUI.ActiveInstance.OnPregameLeft(pregameName);
			}
		}
		if (ChatModuleGUI.Instance != null)
		{
			ChatModuleGUI.Instance.RequestPregameKick();
		}

		SteamRichPresence.Instance.UpdateState("hangar");
		if (SteamFriendsGUI.Instance != null)
		{
			SteamFriendsGUI.Instance.SwitchToJoinMode();
		}
		DiscordRichPresence.Instance.UpdateHangar();
	}

	public bool IsPregameJoinable(string name)
	{
		if(pregameKickTimeouts.ContainsKey(name))
		{
			float pregameTimeout = pregameKickTimeouts[name];
			if(Time.time < pregameTimeout)
			{
				return false;
			}
		}
		return true;
	}

	public void JoinPregame(string pregameName, int side)
	{
		starter.PhotonJoinPregame(pregameName, side);
	}
	
	public void OnPregameCreated(string pregameName)
	{
		CurrentPregameName = pregameName;
		PlayMenuGUI.ClearPregameOnEnable();
		MainMenuGUI.Instance.MakeSurePlayMenuEnabled();
		
		if (PlayMenuGUI.ActiveInstance != null)
		{
			PlayMenuGUI.ActiveInstance.OnPregameCreated(pregameName);
		}
		this.PregameRequestHelicopterListUpdate(PlayerData.CurrentSquad.Helicopters.ConvertAll<string>(helo => helo.Model));
		ChatModuleGUI.Instance.RequestPregameChat(pregameName);
		SteamFriendsGUI.Instance.SwitchToInviteMode();
		SteamRichPresence.Instance.UpdateBattle(pregameName);
		SteamRichPresence.Instance.UpdateState("lobby");
	}

	public void OnPregameJoined(string pregameName)
	{
		PregameRequestHelicopterListUpdate(PlayerData.CurrentSquad.Helicopters.ConvertAll<string>(helo => helo.Model));
		ChatModuleGUI.Instance.RequestPregameChat(pregameName);
		SteamFriendsGUI.Instance.SwitchToInviteMode();
		SteamRichPresence.Instance.UpdateBattle(pregameName);
		SteamRichPresence.Instance.UpdateState("lobby");
	}
	
	public void PregameRequestHelicopterListUpdate(List<string> heloModel)
	{
		starter.PhotonPregameUpdateHelicopterList(heloModel);
	}

	public void PregameRequestKick(string playerId)
	{
		starter.PhotonPregameKick(playerId);
	}
	
	public void PregameRequestStart()
	{
		starter.PhotonPregameStart();
	}
	
	public void OnPregameActionSucceed()
	{
	}
	
	public void OnRoomListUpdate(Dictionary<string, ExitGames.Client.Photon.LoadBalancing.RoomInfo> roomlist)
	{
		PlayMenuGUI.RoomListUpdate (GetRoomList ());
	}

	public void RegularRoomListUpdate()
	{
		PlayMenuGUI.RoomListUpdate (GetRoomList ());
	}

	private Dictionary<string, ExitGames.Client.Photon.LoadBalancing.RoomInfo> GetRoomList()
	{
		if (starter != null) {
			return starter.GetRoomList ();
		}
		return null;
	}

	private int playerTeam = 1;

	private string battleType = "Skirmish";

	private bool inroom = false;

	public void WeJoinedRoom(string battleName, string mapName, List<int> generations, int team)
	{
		ClearMap (0, 0);
		playerTeam = team;
		inroom = true;

		string genstring = string.Empty;
		foreach(int gen in generations)
		{
			genstring += gen + ", ";
		}
		PlayerData.BattleGeneration = generations != null && generations.Count > 0 ? generations[0] : 1;

		Debug.LogFormat("PhotonLauncher.WeJoinedRoom battle={0} mapName={1} generation={2}", battleName, mapName, PlayerData.BattleGeneration);
		lastBattleName = battleName;
        PhotonStarter.Ref.CallUpdatePlayerData();

		OnRoomJoined ();

		SteamRichPresence.Instance.UpdateBattle(battleName);
		SteamRichPresence.Instance.UpdateMap(mapName);
		if (PlayerData.IsHistoric) {
			SteamRichPresence.Instance.UpdateState("campaign");
			DiscordRichPresence.Instance.UpdateMapPresence(mapName, "campaign");
		} else if(PlayerData.IsMission){
			SteamRichPresence.Instance.UpdateState("pve");
			DiscordRichPresence.Instance.UpdateMapPresence(mapName, "pve");
		} else {
			SteamRichPresence.Instance.UpdateState("pvp");
			DiscordRichPresence.Instance.UpdateMapPresence(mapName, "pvp");
		}
		DiscordRichPresence.Instance.UpdateHeloPresence ();
		if (!IsOfflinePlay && battleName != "local") {
			DiscordRichPresence.Instance.UpdateGamePresence (SteamRichPresence.BuildConnectSecret (), battleName, 
				starter.CurrentRoom.PlayerCount, starter.CurrentRoom.MaxPlayers, false);
		}
		if (GeforceHighlightsManager.Instance != null) {
			GeforceHighlightsManager.Instance.StartGroup (mapName, battleName);
		}
	}

	public void SomeoneJoinedRoom(string battleName, int fromTeam)
	{
		
		if (!IsOfflinePlay && battleName != "local") {
			DiscordRichPresence.Instance.UpdateGamePresence (SteamRichPresence.BuildConnectSecret (), battleName, 
				starter.CurrentRoom.PlayerCount, starter.CurrentRoom.MaxPlayers, false);
		}
	}

	public void SomeoneLeftRoom(string battleName)
	{
		if (!IsOfflinePlay && battleName != "local") {
			DiscordRichPresence.Instance.UpdateGamePresence (SteamRichPresence.BuildConnectSecret (), battleName,
				starter.CurrentRoom.PlayerCount, starter.CurrentRoom.MaxPlayers, false);
		}
	}

	public void IncludeIntoStatisticsWithDelay()
	{
		Invoke ("IncludeIntoStatistics", 0.4f);
	}

	private void IncludeIntoStatistics()
	{
		CombatStatistics.PlayerJoined(starter.LocalPlayerId(), GetNickname());
		CombatStatistics.PlayerSteamId(starter.LocalPlayerId(), GetSteamIdString());
	}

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
		return inroom;
	}

	public string GetLastBattleName()
	{
		return lastBattleName;
	}


	public bool levelIsLoading { get; private set; }

	private string lastBattleName = string.Empty;

	public float loadingProgress { get; private set; }

	private float MaxLoadProgress = 100f;

	public string LoadedMapName { get; private set; }

	public bool LoadingHistorical = false;

	public Vector3 LastLightWorldDirection = Vector3.zero;

	private List<AssetBundle> LastLoadedBundles = new List<AssetBundle>();

	private IEnumerator LoadMap (string mapname, string modename, string roomname = "", List<int> generations = null, string password = "",
		bool isMission = false, bool isHistorical = false, bool fromPregame = false) {
		
		LoadedMapName = mapname;
		levelIsLoading = true;
		LoadingHistorical = isHistorical;
		if (IsLevelLoading) {
			LoadingWasStarted.Invoke();
			Battlefield.FlushBattlefield ();
		}
		PlayerData.IsMission = isMission;

		#if UNITY_WEBGL
		string pathToMapBundle = GetPathToMap(mapname.ToLower() + "_webgl");
		#else
		string pathToMapBundle = GetPathToMap(mapname.ToLower());
		#endif
		pathToMapBundle = StringExtensions.EscapePath(pathToMapBundle);

		string pathToModeBundle = GetPathToMode(modename.ToLower(), isMission);
		pathToModeBundle = StringExtensions.EscapePath(pathToModeBundle);
		
		Debug.Log("LoadMap: loading map '" + mapname + "' from '" + pathToMapBundle + "' with mode '" + modename + "' from '" +pathToModeBundle + "'");
		
		var downloadMap = new WWW(pathToMapBundle);
		var downloadMode = new WWW(pathToModeBundle);

		while (!downloadMap.isDone || !downloadMode.isDone)
		{
			loadingProgress = (0.5f * (downloadMap.progress + downloadMode.progress)) * 0.8f * MaxLoadProgress;
			yield return null;
		}
		loadingProgress = MaxLoadProgress;
		
		Debug.Log("LoadMap: bundle loaded at " + Time.time);
		
		
		if (downloadMap.error == null && downloadMode.error == null)
		{	

			Debug.Log("bundle downloaded, lets load assets");
		
			var bundleMap = downloadMap.assetBundle;

			string sceneFromBundleMap = string.Empty;
			foreach(string scene in bundleMap.GetAllScenePaths())
			{
				if (sceneFromBundleMap == string.Empty)
				{
					sceneFromBundleMap = scene;
				} else {
					break;
				}
			}
			Debug.Log("lets try to load scene '" + sceneFromBundleMap + "'");
			AsyncOperation assetLoadingMap = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneFromBundleMap, LoadSceneMode.Single);
			while(!assetLoadingMap.isDone)
			{
				loadingProgress = (0.8f * MaxLoadProgress) + (assetLoadingMap.progress * 0.15f) * MaxLoadProgress;
				yield return null;
			}
			Debug.Log("done loading map");

			IsHangar = false;

			PlayerData.IsNightMap = GameData.GetMapNightValue(LoadedMapName);

			var allLights = FindObjectsOfType(typeof(Light)) as Light[];
			foreach (Light oneLight in allLights)
			{
				oneLight.cullingMask = ~(1 << 22);
				if (oneLight.type == LightType.Directional && oneLight.shadows != LightShadows.None) {
					LastLightWorldDirection = oneLight.transform.forward;
				}
			}

			var bundleMode = downloadMode.assetBundle;
			
			string sceneFromBundleMode = string.Empty;
			foreach(string scene in bundleMode.GetAllScenePaths())
			{
				if (sceneFromBundleMode == string.Empty)
				{
					sceneFromBundleMode = scene;
				} else {
					break;
				}
			}
			Debug.Log("lets try to load mode scene '" + sceneFromBundleMode + "'");
			AsyncOperation assetLoadingMode = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneFromBundleMode, LoadSceneMode.Additive);
			while(!assetLoadingMode.isDone)
			{
				loadingProgress = (0.95f * MaxLoadProgress) + (assetLoadingMode.progress * 0.05f) * MaxLoadProgress;
				yield return null;
			}
			loadingProgress = 100f;
			Debug.Log("LoadMap: level is loaded at " + Time.time);
			LastLoadedBundles.Add(bundleMap);
			LastLoadedBundles.Add(bundleMode);
		}
		else
		{
			if(downloadMap.error != null)
			{
				Debug.LogError(downloadMap.error);
				ErrorMessage.Instance.AppendText(downloadMap.error);
			}
			if(downloadMode.error != null)
			{
				Debug.LogError(downloadMode.error);
				ErrorMessage.Instance.AppendText(downloadMode.error);
			}
			ErrorMessage.Instance.Show();
		}
		
		levelIsLoading = false;
		MatchResultsSent = false;
		SteamCoplaySaved = false;
		Debug.Log("after loading PlayerData.IsNightMap = " + PlayerData.IsNightMap);
		ApplyGraphicSettings ();

		if (roomname != string.Empty) {
			if (fromPregame) {
				JoinOrCreateRoom (roomname, mapname, modename, generations, password, isMission, isHistorical);
			} else {
				JoinRoom (roomname);
			}
		} else if (generations != null) {
			CreateRoom (mapname, modename, generations, password, isMission, isHistorical);
		}
		AudioData.LoadMapSoundtrack (GameData.GetMapSoundtrackTheme (mapname));

		LoadingWasCompleted.Invoke ();
	}

	string GetPathToMap(string mapName) {
		return FilePathPrefix + MapsPath + mapName;
	}

	string GetPathToMode(string modeName, bool isMission) {
		return FilePathPrefix + (isMission ? MissionsSingleplayerPath : MissionsMultiplayerPath) + modeName;
	}

	public string GetPatchToPaint(string modelname, int paintId) {
        return PaintPath + modelname.ToLower();
	}

	private string FilePathPrefix {
		get {
			return Utils.FileServer;
		}
	}

	private void OnActiveSceneChanged(UnityEngine.SceneManagement.Scene previousScene, UnityEngine.SceneManagement.Scene currentScene)
	{
		Debug.LogFormat("PhotonLauncher.OnActiveSceneChanged: id={0} name='{1}'", currentScene.buildIndex, currentScene.name);
		if (currentScene.buildIndex != 0) {
			LoadCombatScenePrefabs();		
		} else {
			InitializeLobby();
		}
	}

	public void PerformReadjustNetwork()
	{
		QuitGame ();
	}

	private bool trainingFlightInProgress = false;

	public void PrepareForTrainingFlight()
	{
		trainingFlightInProgress = true;
		Playing = true;
		LoadCombatScenePrefabs();
	}

	public void QuitTrainingFlight()
	{
		if(IsTrainingFlight())
		{
			if(CurrentLocalHelicopter != null)
			{
				CurrentLocalHelicopter.DeadByClearing();
			}
		}
	}

	private void FinishTrainingFlight(bool fast = false)
	{
		trainingFlightInProgress = false;
		StartCoroutine(FinishTrainingFlightCoroutine(fast ? 0.2f : 2f));
	}

    private IEnumerator FinishTrainingFlightCoroutine(float timeoout)
        {
            yield return new WaitForSeconds(timeoout);
            Playing = false;
            DestroyCombatScenePrefabs();
            TrainingFlightFinished.Invoke();
        }

	private GameObject matchLogic;
	private GameObject aimAxis;
	private GameObject weaponDamage;
	private GameObject hud;

	private void LoadCombatScenePrefabs()
	{
		matchLogic = CreatePrefab(matchLogicPrefab);
		aimAxis = CreatePrefab(aimAxisPrefab);
		weaponDamage = CreatePrefab (weaponBuildingDamagePrefab);
		hud = CreatePrefab (hudPrefab);
		combatChatQueue.Clear();
	}

    private void DestroyCombatScenePrefabs()
	{
		CargoSystem.RemoveAndClear ();
		if(matchLogic != null)
		{
			Destroy (matchLogic);
		}
		if(aimAxis != null)
		{
			Destroy (aimAxis);
		}
		if(weaponDamage != null)
		{
			Destroy (weaponDamage);
		}
		if(hud != null)
		{
			Destroy (hud);
		}
	}

    		
	public void WeLeftRoom(bool reconnect = false)
	{
		inroom = false;
		Playing = false;
		LoadedMapName = string.Empty;

		PlayerData.DropPvPSettings ();
		PlayerData.DropSandboxSettings ();
		PlayerData.IsNightMap = false;
        Application.LoadLevel(0);
		ToggleMouseLock (false);
		Map.Clear();
		takes.Clear();
		OnRoomLeft ();
		DiscordRichPresence.Instance.UpdateHangar ();
		SteamRichPresence.Instance.UpdateState("hangar");
		if (!Ref.IsOfflinePlay) {
			try {
				foreach (KeyValuePair<int, CombatStatistics.PlayerRecord> keyValue in CombatStatistics.CombatRecords) {
					int actorID = keyValue.Key;
					if (actorID != PlayersProfilesManager.CurrentActorIDReal) {
						ulong steamIDlong = 0;
						var steamID = PlayersProfilesManager.Instance.GetPlayerProfile (actorID);
						if (steamID != null && ulong.TryParse (PlayersProfilesManager.Instance.GetPlayerProfile (actorID).SteamID, out steamIDlong)) {
							CSteamID playedWith = new CSteamID (steamIDlong);
							SteamFriends.SetPlayedWith (playedWith);
						}
					}
				}

			} catch (System.Exception e) {
				Debug.LogError ("EndBattle: caught when trying to save coplay: " + e.ToString());
			}
		}
		if (reconnect) {
			starter.PhotonReconnect();
		}
	}


    public void HUDHelicopterChoosen (SquadData.HelicopterData helicopter)
	{
		Debug.Log("HUDHelicopterChoosed: " + helicopter.Model + " armament " + helicopter.Armament + " team " + playerTeam);
		TakeHelicopter(helicopter, playerTeam);
		if(!starter.IsRoomWaiting() || !starter.IsLowestActorId())
		{
			ToggleMouseLock(true);
		}
	}

	public bool AreControllersConnected()
	{
		var player = Rewired.ReInput.players.GetPlayer(0);
		if (player.controllers.Joysticks.Count > 0)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	private bool applicationFocused = false;
	private bool mouseLock = false;
	
	void OnApplicationFocus(bool focusStatus)
	{
		applicationFocused = focusStatus;
		if (applicationFocused)
		{
			EnforceMouseLock();
		}
	}
	
	public void ToggleMouseLock(bool mouseLocked)
	{
		if (mouseLock != mouseLocked)
		{
			mouseLock = mouseLocked;
			EnforceMouseLock();
		}
	}
	
	private void EnforceMouseLock()
	{
		if (!GameSettings.DontLockAndShowCursor)
		{
			Cursor.visible = !mouseLock;
            Cursor.lockState = mouseLock ? CursorLockMode.Locked : CursorLockMode.None;
            VirtualCursorHandle.LockAndShowCursor (mouseLock);
		}
	}

	public void StartCombat ()
	{		
		starter.PhotomRoomIsAGo (difficulty);
		IngameHUD.Ref.DisableStartCombat ();
	}

    public void OnLoadingScreenClosed()
	{
		Debug.Log ("PhotonLauncher.OnLoadingScreenClosed, is room waiting? " + starter.IsRoomWaiting ());
		if (starter.IsRoomWaiting ()) {
			if (!starter.IsLowestActorId ()) {
				StartCombatHUD.ViewMode focusArea = StartCombatHUD.ViewMode.Start;
				IngameHUD.Ref.EnableStartCombat (focusArea);
			}
			if (WaitForRoomCoroutine != null) {
				StopCoroutine (WaitForRoomCoroutine);
			}
			WaitForRoomCoroutine = StartCoroutine (WaitForRoom ());
		} else {
			OnRoomWasReady ();
		}
	}

    private int issuesToClear = 0;

	Coroutine WaitForRoomCoroutine = null;
	
	IEnumerator WaitForRoom()
	{
		Debug.Log ("PhotonLauncher.WaitForRoom() coroutine started");
		while (starter.IsRoomWaiting ()) {
			yield return null;
		}
		WaitForRoomCoroutine = null;
		OnRoomWasReady ();
	}


	private void OnRoomEnded()
	{
	}
	
	private void OnRoomWasReady()
	{
		IngameHUD.Ref.DisableStartCombat ();
		LeaveBattle.Instance.OnBattleWasStarted ();
		if(!IsPlaying())
		{
			SetDelayForNextHelicopter(0.1f);
		}
	}
	
	private void OnPlayingStateChanged(bool value)
	{
		ShowCursorTip(value);
	}
	
	void SetDelayForKilledByScreen(float delayKilledBy, float delayNextHelicopter)
	{
		if (WaitKilledByScreenCoroutine != null) {
			StopCoroutine (WaitKilledByScreenCoroutine);
		}
		WaitKilledByScreenCoroutine = StartCoroutine (WaitKilledByScreen (Time.time + delayKilledBy, delayNextHelicopter));
		SetDelayForNextHelicopter(delayKilledBy + delayNextHelicopter);
	}
	
	Coroutine WaitKilledByScreenCoroutine = null;
	
	IEnumerator WaitKilledByScreen(float time, float delay)
	{
		while(Time.time < time)
		{
			yield return null;
		}
		IngameHUD.Ref.ShowKilledByScreen (delay);
	}
	
	Coroutine WaitReadyForNextHelicopterCoroutine = null;
	
	void SetDelayForNextHelicopter(float delay)
	{
		Playing = false;
		if (WaitReadyForNextHelicopterCoroutine != null) {
			StopCoroutine (WaitReadyForNextHelicopterCoroutine);
		}
		WaitReadyForNextHelicopterCoroutine = StartCoroutine (WaitReadyForNextHelicopter (Time.time + delay));
	}
	
	IEnumerator WaitReadyForNextHelicopter(float time)
	{
		Debug.Log ("PhotonLauncher.WaitReadyForNextHelicopter waiting till " + time + " now is " + Time.time);
		while(Time.time < time)
		{
			yield return null;
		}
		Debug.Log ("PhotonLauncher.WaitReadyForNextHelicopter waiting is over at " + Time.time);

		WaitReadyForNextHelicopterCoroutine = null;
		IngameHUD.Ref.PresentHelicopterChooser();
	}

	// cursor control
	public GameObject CursorTipHUD;
	
	private void ShowCursorTip(bool value)
	{
		if(value != CursorTipHUD.activeSelf)
		{
			CursorTipHUD.SetActive(value);
		}
	}
	
	// show debug function
	public DebugInfo DebugInfo;
	
	private void ShowDebugInfo(bool value)
	{
		DebugInfo.gameObject.SetActiveWithTest(value);
	}
	
	private GameObject CreatePrefab(GameObject prefab)
	{
		if (GameObject.Find (prefab.name) == null) {
            var obj = Instantiate (prefab, Vector3.zero, Quaternion.identity) as GameObject;
			obj.name = prefab.name;
			return obj;
		} else {
			return GameObject.Find (prefab.name);
		}
	}
}
