/*
 * Builds helicopters from a list of prefabs for the local player, remote network peers, training
 * flights, the hangar and AI routes, and also spawns fly-by airplanes, airdrops, SAM missiles and
 * troop squads. A local load takes two steps: LoadLocalHelicopter stores a request and asks
 * PhotonStarter for a helipad, and ApprovedHelipadPosition later uses that request to run
 * PerformLoadLocalHelicopter. Each flyable build instantiates the model, wraps it in a root object
 * with a rigidbody, a dust effect, a ModelBehaviour and a controller, and then paints it. Painting
 * uses textures cached in PaintBundles or loads them one at a time in a coroutine. The static team
 * map, the external skin paths and Ref are shared by all instances and are reset by Initialize;
 * every scene change also unloads all cached paint bundles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using System.Linq;
using ExitGames.Client.Photon;
using Rewired;

public class HelicopterLoader : MonoBehaviour 
{
	
	/// <summary>
	/// Root objects built by the local, remote and training loaders; ClearLoaded destroys each one
	/// and empties the list. AI and hangar helicopters are not added here.
	/// </summary>
	List<GameObject> createdRoots = new List<GameObject>();
	
	/// <summary>
	/// Prefabs are matched by exact GameObject name in LoadHelicopter and GetHelicopterPrefab, and
	/// the first match in array order wins.
	/// </summary>
	public GameObject[] helimodels;
	
	/// <summary>
	/// Cache with one entry per model and paint scheme pair; entries for the same model hold the
	/// same AssetBundle, and UnloadUnusedPaints empties it.
	/// </summary>
	List<PaintCombination> PaintBundles = new List<PaintCombination>();
	
	/// <summary>
	/// Holds the one pending local load between the helipad request and its approval.
	/// </summary>
	private class LoadLocalRequest
	{
		public string name;
		public int team;
		public int armament;
		
		public LoadLocalRequest(string n, int t, int a)
		{
			name = n;
			team = t;
			armament = a;
		}
	}
	
	/// <summary>
	/// Static, so it is shared by every loader instance; maps each tracked helicopter root to its
	/// team, is read by GetHelicopterTeam, shrinks in HelicopterIsDead and is cleared by
	/// Initialize.
	/// </summary>
	private static Dictionary<UnityEngine.Transform, int> heliteams = new Dictionary<UnityEngine.Transform, int>();
	
	/// <summary>
	/// Maps a file name without its extension to the file server path built in
	/// LoadExternalTexturesList; it is static and rebuilt from scratch on each Initialize.
	/// </summary>
	static Dictionary<string, string> ExternalHeloTexturePath = new Dictionary<string, string>(); 
	
	/// <summary>
	/// Indexed by troop type in LoadWarrior, LoadSingleWarrior and GetWarriorsInPrefabAmount.
	/// </summary>
	[SerializeField]
	TroopPrefabData[] TroopPrefabs;
	
	public Vector3 spawnPoint;
	public GameObject defaultAim;
	
	// If there are multiple scripts instantiated this value will be overwritten. Therefore, don't reference HelicopterLoader.Ref in scripts used by multiple scenes
	public static HelicopterLoader Ref;

	public GameObject CameraCenter;
	public Transform cameraOffset;

	// helicopter UFO-things
	public UnityEngine.Object battleBottlePrefab;

	public UnityEngine.Object dustAndSplash;

	public GameObject rescueSignalSmoke;

	public GameObject landingSignalSmoke;
	
	/// <summary>
	/// Only one request can be pending: a second LoadLocalHelicopter before approval replaces the
	/// first, and the field is nulled once used so a repeated approval builds nothing.
	/// </summary>
	private LoadLocalRequest lastLoadRequest;

	/// <summary>
	/// Keyed by network id; ClearWarriors sends NetworkDeath to each live entry and Initialize
	/// empties it.
	/// </summary>
	Dictionary<int, GameObject> airborneLoaded = new Dictionary<int, GameObject>();

	/// <summary>
	/// Initializes only when no Ref exists yet or when this object is named PhotonRoot. The
	/// subscription is made in every case, so every instance reacts to scene changes until
	/// OnDestroy removes it.
	/// </summary>
	void Awake()
	{
		if (Ref == null)
		{
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("HelicopterLoader.Awake: no HelicopterLoader.Ref, initializing");
			}
			Initialize();
		}
		else if (this.gameObject.name == "PhotonRoot")
		{
			// always reinitialize on PhotonRoot, cuz it will be recreated after Lobby
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("HelicopterLoader.Awake: HelicopterLoader on PhotonRoot, initializing anyway");
			}
			Initialize();
		}

		// subscribe to scene load event
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnActiveSceneChanged;
	}
	
	/// <summary>
	/// Repeats the Awake decision on each scene change, then unloads the paint cache whether or not
	/// Initialize ran.
	/// </summary>
	void OnActiveSceneChanged(UnityEngine.SceneManagement.Scene previousScene,
	                          UnityEngine.SceneManagement.Scene currentScene)
	{
		if (Ref == null)
		{
			// do this in awake already
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("HelicopterLoader.OnLevelWasLoaded: no HelicopterLoader.Ref, initializing");
			}
			Initialize();
		} 
		else if (this.gameObject.name == "PhotonRoot")
		{
			// always reinitialize on PhotonRoot, cuz it will be recreated after Lobby
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("HelicopterLoader.OnLevelWasLoaded: HelicopterLoader on PhotonRoot, initializing anyway");
			}
			Initialize();
		}
		
		UnloadUnusedPaints();
	}

	void OnDestroy()
	{
		// The scene event is static, so without this it would keep calling into a destroyed
		// component.
		UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= OnActiveSceneChanged;
	}

	/// <summary>
	/// Makes this instance Ref, starts the deferred camera lookup and resets the shared tracking
	/// state before reloading the external skin list.
	/// </summary>
	void Initialize()
	{
		Ref = this;
		StartCoroutine(FindCamera());
		
		//reset all data
		foreach (var pair in heliteams)
		{
			BattlefieldNotificationCenter.Instance.HelicopterWasDeleted.Invoke(pair.Key);
		}
		heliteams.Clear();
		airborneLoaded.Clear();
		
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("HelicopterLoader initialized on " + gameObject.name);
		}
		
		// Fewer than four troop entries is only logged; each warrior method checks the type
		// against the array length on its own.
		if (TroopPrefabs.Length < 4)
		{
			Debug.LogError("Set up troops models in HelicopterLoader!");
		}
		
		LoadExternalTexturesList();
	}

	string GetCorrectWWWPath(String filepath)
	{
		// Prefixes Utils.FileServer to the absolute local file path that LoadExternalTexturesList
		// passes in.
		return Utils.FileServer + filepath;
	}
	
	/// <summary>
	/// Scans Application.dataPath/HeloSkins/ for .png and .jpg files and maps each file name
	/// without its extension to a path, e.g. ".../HeloSkins/Alpha.png" gives the key "Alpha". The
	/// map is cleared first, so a missing folder leaves it empty. The extension test is
	/// case-sensitive, so ".PNG" is skipped.
	/// </summary>
	void LoadExternalTexturesList()
	{
		ExternalHeloTexturePath.Clear();
		
		float time = Time.time;
		if (!System.IO.Directory.Exists(Application.dataPath + "/HeloSkins/"))
		{
			return;
		}
		string[] files = System.IO.Directory.GetFiles(Application.dataPath + "/HeloSkins/");
		foreach (string path in files)
		{
			if (path.EndsWith(".png") || path.EndsWith(".jpg"))
			{
				string[] pp = path.Split('/');
				string name = pp[pp.Length - 1];

				// The text before the last dot is the key, so "Alpha.v2.png" gives "Alpha.v2".
				string heloName = name.Substring(0, name.LastIndexOf('.'));
				// prevent overwriting
				if (!ExternalHeloTexturePath.ContainsKey(heloName))
				{
					String corrPath = GetCorrectWWWPath(path);
					corrPath = corrPath.EscapePath();
					ExternalHeloTexturePath.Add(heloName, corrPath);
					Debug.Log("Added external texture possibility for helo '" + heloName + "'");
				}
				else
				{
					Debug.Log("Not adding external texture for helo '" + heloName + "', because we already have one");
				}
			}
		}
	}

	/// <summary>
	/// Returns true as soon as a path is known and the download has started; the texture arrives
	/// later, so the caller must not paint over it afterwards.
	/// </summary>
	bool CheckForExternalTexture(String heloname, Transform rootToPaintFrom, HelicopterInfo heliInfo)
	{
		if (ExternalHeloTexturePath.ContainsKey(heloname))
		{
			StartCoroutine(LoadExternalTextureFor(heloname, rootToPaintFrom, heliInfo));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Waits one frame, downloads the file with WWW and polls until it is done. It then lets
	/// LoadImageIntoTexture fill a small placeholder texture and paints every renderer whose
	/// material name starts with the body material name.
	/// </summary>
	IEnumerator LoadExternalTextureFor(String heloname, Transform rootToPaintFrom, HelicopterInfo heliInfo)
	{
		if (ExternalHeloTexturePath.ContainsKey(heloname))
		{
			yield return null;
			string path = ExternalHeloTexturePath[heloname];
			path = path.EscapePath();
			WWW loadTexture = new WWW(path);
			while (!loadTexture.isDone)
			{
				yield return null;
			}
			Texture2D heloTex = new Texture2D(4, 4, TextureFormat.DXT1, false);
			loadTexture.LoadImageIntoTexture(heloTex);
			PaintRenderersRecursive(rootToPaintFrom, heliInfo.bodyRenderer.material.name, heloTex); 
		}
	}

	/// <summary>
	/// Waits until PhotonLauncher exists and has finished loading a level, then looks up the camera
	/// base object; cameraOffset stays null when that object is not found.
	/// </summary>
	IEnumerator FindCamera()
	{
		while (PhotonLauncher.Ref == null || PhotonLauncher.Ref.levelIsLoading)
		{
			yield return null;
		}
		CameraCenter = GameObject.Find(CameraController.CameraBaseObjectName);
		cameraOffset = (CameraCenter == null ? null : CameraCenter.transform.Find("CameraOffset"));
	}

	/// <summary>
	/// Needs CameraCenter to have been found by FindCamera.
	/// </summary>
	public void LoadLocalCamera(PhotonStarter starter)
	{
		// FreeFlying camera for follow
		CameraCenter.AddComponent<FreeHelicopterCamera>();
	}
	
	public void RemoveCamera()
	{
		// Dispose is called only when a follow camera was added by LoadLocalCamera.
		if (CameraCenter.GetComponent<FreeHelicopterCamera>() != null)
		{
			CameraCenter.GetComponent<FreeHelicopterCamera>().Dispose();
		}
	}

	/// <summary>
	/// Untracked transforms return 0, the same value team-0 helicopters get.
	/// </summary>
	public static int GetHelicopterTeam(Transform heli)
	{
		if (heliteams.ContainsKey(heli))
		{
			return heliteams[heli];
		}
		return 0;
	}

	/// <summary>
	/// Only tracked helicopters free their helipad, are announced as deleted, leave the team map
	/// and are reported to Battlefield by resolved id. GameModeManager is told in every case,
	/// including untracked or repeated calls.
	/// </summary>
	public static void HelicopterIsDead(Transform heli, Vector3 position)
	{
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("Helicopter.Loader: HelicopterIsDead " + heli.name + " ");
		}

		if (heliteams.ContainsKey(heli))
		{
			BaseHelipad.ReleaseHelipad(position);
			
			BattlefieldNotificationCenter.Instance.HelicopterWasDeleted.Invoke(heli);
			
			heliteams.Remove(heli);

			int heliId = PhotonStarter.Ref.ResolveHeliId(heli);
			Battlefield.HelicopterDead(heliId);

		}
		GameModeManager.OnHelicopterDead();
	}

	/// <summary>
	/// Returns the live static dictionary itself, so changes made by callers change the shared team
	/// state.
	/// </summary>
	public static Dictionary<Transform, int> GetHeliTeams()
	{
		return heliteams;
	}

	/// <summary>
	/// Uses team 0, which PerformLoadLocalHelicopter treats as a free spawn instead of a helipad
	/// landing.
	/// </summary>
	public void LoadLocalHelicopter(string modelname, PhotonStarter starter, int armament)
	{
		LoadLocalHelicopter(modelname, starter, 0, armament);		
	}

	/// <summary>
	/// Nothing is built here; the stored request is used when PhotonStarter answers through
	/// ApprovedHelipadPosition.
	/// </summary>
	public void LoadLocalHelicopter(string modelname, PhotonStarter starter, int team, int armament)
	{
		Debug.Log("HelicopterLoader: got local helicopter load request " + modelname + " for " + team);
		lastLoadRequest = new LoadLocalRequest(modelname, team, armament);
		// object will be loaded in approverd position event!
		PhotonStarter.Ref.WeWantToTakeHelipad(BaseHelipad.lastTakenHelipad, team);
	}

	/// <summary>
	/// Does nothing without a pending request; the request is cleared before building so a
	/// re-entrant call cannot use it again.
	/// </summary>
	public void ApprovedHelipadPosition(Vector3 pos)
	{
		Debug.Log("HelicopterLoader: got approved helicopter position at " + pos);
		if (lastLoadRequest != null)
		{
			string name = lastLoadRequest.name;
			int team = lastLoadRequest.team;
			int armament = lastLoadRequest.armament;
			lastLoadRequest = null;
			BaseHelipad.TakeHelipad(pos);
			PerformLoadLocalHelicopter(name, team, armament);
		}
	}
	
	/// <summary>
	/// The model must be in the current squad, because its door gunner, flare and camo data come
	/// from the squad entry.
	/// </summary>
	public void PerformLoadLocalHelicopter(string modelname, int team, int armament)
	{
		SquadData.HelicopterData takenHeli = PlayerData.CurrentSquad.FindHelicopter(modelname);

		GameObject heli = LoadHelicopter(modelname);
		GameObject root = new GameObject(modelname + "_Root");
		// Layer 12 is set on the root in every loader that builds a root.
		root.layer = 12;
		createdRoots.Add(root);


		int doorGunners = takenHeli.DoorGunnerVariant;
		bool flares = takenHeli.Flares;

		// Armament 0 skips EnableArmament entirely, so every optional group, door gunner and flare
		// node keeps its prefab active state.
		if (armament != 0)
		{
			EnableArmament(heli.transform, armament, flares, doorGunners);
		}
		
		
		float forrot = 0;

		Vector3 position = heli.transform.position;

		bool weAreAlreadyLanding = false;
		
		// Team 0 spawns near a fixed point with a random offset of up to 50 on X and Z, e.g.
		// (233,40,1803)+(-20,0,35) gives (213,40,1838). Other teams spawn above the last taken
		// helipad at LandingCenter height, face yaw -180 when z>0 and 0 otherwise, and start in
		// the landing state.
		if (team == 0)
		{
			position = new Vector3(233, 40, 1803) + new Vector3(UnityEngine.Random.Range(-50f, 50f), 0, UnityEngine.Random.Range(-50f, 50f));
		}
		else
		{
			position = BaseHelipad.lastTakenHelipad + new Vector3(0, heli.GetComponent<LandingCenter>().height, 0);
			forrot = (position.z > 0) ? -180 : 0;
			weAreAlreadyLanding = true;
		}
		
		root.transform.position = position;

		heli.transform.parent = root.transform;
		heli.transform.localPosition = Vector3.zero;
		
		// Keeps the prefab's X and Z tilt and takes the yaw from forrot.
		root.transform.rotation = Quaternion.Euler(heli.transform.eulerAngles.x, forrot, heli.transform.eulerAngles.z);
		
		heli.name = "Body";

		// Without gravity and with X and Z rotation frozen, physics can only move the helicopter
		// and turn it around the vertical axis; the remote, training and AI loaders use the same
		// settings.
		root.AddComponent<Rigidbody>();
		root.GetComponent<Rigidbody>().useGravity = false;
		root.GetComponent<Rigidbody>().isKinematic = false;
		root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		root.GetComponent<Rigidbody>().drag = 0.8f;
		root.GetComponent<Rigidbody>().angularDrag = 0.8f;
		root.GetComponent<Rigidbody>().mass = 1f;

		// The center of mass moves to the LandingCenter point only when that component exists.
		LandingCenter lc = heli.GetComponent<LandingCenter>();
		if (lc != null)
		{
			root.GetComponent<Rigidbody>().centerOfMass = lc.center;
		}

		// A map that provides its own dust and splash effect overrides the default one.
		UnityEngine.Object dnspToUse = dustAndSplash;
		if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null) {
			dnspToUse = MapDescriptor.Ref.localDustAndSplash;
		}
		GameObject dns = UnityEngine.Object.Instantiate(dnspToUse, Vector3.zero, Quaternion.identity) as GameObject;
		dns.transform.parent = root.transform;
		dns.transform.localPosition = new Vector3(0, 0, 0);
		dns.SetActive(true);

		// Gives ModelBehaviour the start position, yaw, flight performance, team and landing
		// height.
		ModelBehaviour mb = root.AddComponent<ModelBehaviour>();
		mb.PreparePhoton(position, 
		                 root.transform.eulerAngles.y, 
		                 heli.GetComponent<NewFlightPerf>(), 
		                 team,
		                 heli.GetComponent<LandingCenter>().height);
		if (weAreAlreadyLanding)
		{
			// if landign really started,
			mb.LandingStarted();
		}
		
		if (lc != null)
		{
			mb.ReceiveLandingCoeffs(lc.forwardSlide, 
			                        lc.strafeSlide,
			                        lc.yawCoeff,
			                        lc.forwardLandingForced,
			                        lc.forwardLandingFree,
			                        lc.strafeMax);
		}
		
		heli.GetComponent<LandingBayController>().InitializeSoldierSetup(takenHeli);

		// Every local loader calls InitializeComponents, SetInitialData and CallSortie in this
		// order.
		PhotonLocalHelicopter control = root.AddComponent<PhotonLocalHelicopter>();

		control.InitializeComponents();
		control.SetInitialData(modelname, position, forrot, team, armament, doorGunners, flares, takenHeli.CamoNum);
		control.CallSortie();
		// The root is tracked with its real team, while the notification below sends team 0.
		heliteams.Add(root.transform, team);

		

		// The new helicopter becomes the local one for the HUD, the sky scanner, the launcher and
		// the game mode.
		Singleton<TargetHUD>.Instance.RegisterLocalHelicopter(control);

		Singleton<MatchLogic>.Instance.SkyScanner.LocalHelicopterChanged(control);

		PhotonLauncher.Ref.RegisterLocalHelicopter(control);
		
		GameModeManager.OnHelicopterLoad(control);

		// helicopter add  : team 0 because its not networked new object
		BattlefieldNotificationCenter.Instance.HelicopterWasAdded.Invoke(control, 0);

		// The external skin check is off here (tryLoadExternal defaults to false); only the hangar
		// loader turns it on.
		HelicopterInfo hi = heli.GetComponent<HelicopterInfo>();
		// false for no special external logic for local, npc and helper
		PaintHelicopter(heli.transform, hi, modelname, takenHeli.CamoNum, true);
	}

	/// <summary>
	/// Builds a peer's helicopter from network initial data and marks the helipad at its spawn
	/// position as taken. Unlike the local loaders it leaves the rigidbody mass at its default,
	/// never starts landing, and announces the helicopter with its real team.
	/// </summary>
	public PhotonRemoteHelicopter LoadRemoteHelicopter(string modelname, Helicopters.PhotonInitialData pid, PhotonStarter starter)
	{
		Vector3 position = pid.position;
		int team = pid.team;
		int gunners = pid.gunners;
		bool flares = pid.flares;

		BaseHelipad.NetworkHelipadTaken(position);

		GameObject heli = LoadHelicopter(modelname);
		GameObject root = new GameObject(modelname + "_Root");
		
		if (pid.armament != 0)
		{
			EnableArmament(heli.transform, pid.armament, flares, gunners);
		}
		
		Vector3 spawnPos = position;
		root.transform.position = spawnPos;
		
		heli.transform.parent = root.transform;
		heli.transform.localPosition = Vector3.zero;
		
		// A new root has zero X and Z angles, so only the network yaw takes effect.
		root.transform.rotation = Quaternion.Euler(root.transform.eulerAngles.x, pid.yDirection, root.transform.eulerAngles.z);
		
		heli.name = "Body";

		root.AddComponent<Rigidbody>();
		root.GetComponent<Rigidbody>().useGravity = false;
		root.GetComponent<Rigidbody>().isKinematic = false;
		root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		root.GetComponent<Rigidbody>().drag = 0.8f;
		root.GetComponent<Rigidbody>().angularDrag = 0.8f;  
		root.layer = 12;
		
		LandingCenter lc = heli.GetComponent<LandingCenter>();
		if (lc != null)
		{
			root.GetComponent<Rigidbody>().centerOfMass = lc.center;
		}
		
		createdRoots.Add(root);


		UnityEngine.Object dnspToUse = dustAndSplash;
		if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null) {
			dnspToUse = MapDescriptor.Ref.localDustAndSplash;
		}
		GameObject dns = UnityEngine.Object.Instantiate(dnspToUse, Vector3.zero, Quaternion.identity) as GameObject;
		dns.transform.parent = root.transform;
		dns.transform.localPosition = new Vector3(0, 0, 0);
		dns.SetActive(true);
		
		ModelBehaviour mb = root.AddComponent<ModelBehaviour>();
		mb.perf = heli.GetComponent<NewFlightPerf>();
		mb.PreparePhoton(spawnPos, 
		                 root.transform.eulerAngles.y, 
						heli.GetComponent<NewFlightPerf>(), 
						team,
						heli.GetComponent<LandingCenter>().height);
		if (lc != null)
		{
			mb.ReceiveLandingCoeffs(lc.forwardSlide, 
			                        lc.strafeSlide,
			                        lc.yawCoeff,
			                        lc.forwardLandingForced,
			                        lc.forwardLandingFree,
			                        lc.strafeMax);
		}

		PhotonRemoteHelicopter control = root.AddComponent<PhotonRemoteHelicopter>();

		control.InitializeComponents();
		control.SetStarter(starter);
		control.Modelname(modelname, pid.armament, team, gunners, flares, pid.camo);
		control.SetName(pid.playerName);
		control.SetBasePosition(position);
		heliteams.Add(root.transform, team);

		BattlefieldNotificationCenter.Instance.HelicopterWasAdded.Invoke((PhotonHelicopterBase)control, team);

		HelicopterInfo hi = heli.GetComponent<HelicopterInfo>();
		// Remote paints are also marked ShouldSave.
		PaintHelicopter(heli.transform, hi, modelname, pid.camo, true);

		return control;
	}


	/// <summary>
	/// Always uses team 1, spawns above dropPoint at LandingCenter height with dropPoint's yaw, and
	/// starts in the landing state. It is not added to the team map, so GetHelicopterTeam returns 0
	/// for it and HelicopterIsDead skips its helipad release.
	/// </summary>
	public PhotonLocalHelicopter LoadTrainingFlightHelicopter(Transform dropPoint, SquadData.HelicopterData helicopter )
	{

		int team = 1; //friendlies;

		String heliname = helicopter.Model;
		int armament = helicopter.Armament;
		int doorGunners = helicopter.DoorGunnerVariant;
		bool flares = helicopter.Flares;

		GameObject heli = LoadHelicopter(heliname);
		GameObject root = new GameObject(heliname + "_Root");
		root.layer = 12;
		createdRoots.Add(root);
		if (armament != 0)
		{
			EnableArmament(heli.transform, armament, flares, doorGunners);
		}

		bool weAreAlreadyLanding = true;

		Vector3 position = new Vector3(dropPoint.position.x, dropPoint.position.y + heli.GetComponent<LandingCenter>().height, dropPoint.position.z);

		root.transform.position = position;

		heli.transform.parent = root.transform;
		// Clearing the model's local rotation leaves the root's yaw as the only orientation.
		heli.transform.localEulerAngles = Vector3.zero;
		heli.transform.localPosition = Vector3.zero;


		root.transform.eulerAngles = new Vector3(0, dropPoint.eulerAngles.y, 0);
		

		heli.name = "Body";

		root.AddComponent<Rigidbody>();
		root.GetComponent<Rigidbody>().useGravity = false;
		root.GetComponent<Rigidbody>().isKinematic = false;
		root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		root.GetComponent<Rigidbody>().drag = 0.8f;
		root.GetComponent<Rigidbody>().angularDrag = 0.8f;
		root.GetComponent<Rigidbody>().mass = 1f;

		LandingCenter lc = heli.GetComponent<LandingCenter>();
		if (lc != null)
		{
			root.GetComponent<Rigidbody>().centerOfMass = lc.center;
		}

		UnityEngine.Object dnspToUse = dustAndSplash;
		if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null) {
			dnspToUse = MapDescriptor.Ref.localDustAndSplash;
		}
		GameObject dns = UnityEngine.Object.Instantiate(dnspToUse, Vector3.zero, Quaternion.identity) as GameObject;
		dns.transform.parent = root.transform;
		dns.transform.localPosition = new Vector3(0, 0, 0);
		dns.SetActive(true);
		
		ModelBehaviour mb = root.AddComponent<ModelBehaviour>();
		mb.PreparePhoton(position, 
		                 root.transform.eulerAngles.y, 
		                 heli.GetComponent<NewFlightPerf>(), 
		                 team,
		                 heli.GetComponent<LandingCenter>().height);
		if (weAreAlreadyLanding)
		{
			// if landign really started,
			mb.LandingStarted();
		}
		
		if (lc != null)
		{
			mb.ReceiveLandingCoeffs(lc.forwardSlide, 
			                        lc.strafeSlide,
			                        lc.yawCoeff,
			                        lc.forwardLandingForced,
			                        lc.forwardLandingFree,
			                        lc.strafeMax);
		}
		
		heli.GetComponent<LandingBayController>().InitializeSoldierSetup(helicopter);
		
		PhotonLocalHelicopter control = root.AddComponent<PhotonLocalHelicopter>();
		
		control.InitializeComponents();
		control.SetInitialData(heliname, position, dropPoint.eulerAngles.y, team, armament, doorGunners, flares, helicopter.CamoNum);
		control.CallSortie();

		

		Singleton<TargetHUD>.Instance.RegisterLocalHelicopter(control);

		Singleton<MatchLogic>.Instance.SkyScanner.LocalHelicopterChanged(control);

		PhotonLauncher.Ref.RegisterLocalHelicopter(control);
		
		GameModeManager.OnHelicopterLoad(control);

		// helicopter add  : team 0 because its not networked new object
		BattlefieldNotificationCenter.Instance.HelicopterWasAdded.Invoke(control, 0);
		
		HelicopterInfo hi = heli.GetComponent<HelicopterInfo>();
		PaintHelicopter(heli.transform, hi, heliname, helicopter.CamoNum, true);

		return control;
	}


	/// <summary>
	/// Builds a static display model with no root: a kinematic rigidbody sits on the model itself,
	/// it is parented to dropPoint with identity local rotation, and it is not tracked in
	/// createdRoots or the team map. An external skin is tried first.
	/// </summary>
	public GameObject LoadHangarHelicopter(string modelname, Transform dropPoint, int armamentId, int gunner = 0, bool flares = false, int camoNum = 0) {

		GameObject heli = LoadHelicopter(modelname);
		if (armamentId != 0) {
			EnableArmament(heli.transform, armamentId, flares, gunner);
		}
		heli.name = modelname;
		heli.AddComponent<Rigidbody>();
		heli.GetComponent<Rigidbody>().isKinematic = true;
		heli.GetComponent<Rigidbody>().useGravity = false; 
		// The world position, raised by the landing height, is set before parenting, so the offset
		// is kept when the model moves under dropPoint.
		heli.transform.position = new Vector3(dropPoint.position.x, dropPoint.position.y + heli.GetComponent<LandingCenter>().height, dropPoint.position.z); 
		heli.transform.parent = dropPoint;
		heli.transform.localRotation = Quaternion.identity;

		// A null squad entry is passed because display models carry no squad data.
		heli.GetComponent<LandingBayController>().InitializeSoldierSetup(null);

		
		HelicopterInfo hi = heli.GetComponent<HelicopterInfo>();
		PaintHelicopter(heli.transform, hi, modelname, camoNum, true, true);
		return heli;
	}

	/// <summary>
	/// Spawns above the first child of the route root, which must have at least one child, and
	/// faces its yaw. The helicopter is painted before the UFOHelicopter controller is added, and
	/// it is not tracked in createdRoots or the team map.
	/// </summary>
	public UFOHelicopter LoadAIHelicopter(string modelname, int armamentId, AirFlightDescriptor route, int gunner = 0, bool flares = false, int camoNum = 0) {
		Transform routefirst = route.routeRoot.GetChild(0);
		
		GameObject heli = LoadHelicopter(modelname);
		GameObject root = new GameObject(modelname + "_AI");
		
		if (armamentId != 0) {
			EnableArmament(heli.transform, armamentId, flares, gunner);
		}

		Vector3 position = new Vector3(routefirst.position.x, routefirst.position.y + heli.GetComponent<LandingCenter>().height, routefirst.position.z);
		
		root.transform.position = position;
		
		heli.transform.parent = root.transform;
		heli.transform.localEulerAngles = Vector3.zero;
		heli.transform.localPosition = Vector3.zero;
		
		
		root.transform.eulerAngles = new Vector3(0, routefirst.eulerAngles.y, 0);
		
		
		heli.name = "Body";
		
		root.AddComponent<Rigidbody>();
		root.GetComponent<Rigidbody>().useGravity = false;
		root.GetComponent<Rigidbody>().isKinematic = false;
		root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		root.GetComponent<Rigidbody>().drag = 0.8f;
		root.GetComponent<Rigidbody>().angularDrag = 0.8f;
		root.GetComponent<Rigidbody>().mass = 1f;
		
		LandingCenter lc = heli.GetComponent<LandingCenter>();
		if (lc != null)
		{
			root.GetComponent<Rigidbody>().centerOfMass = lc.center;
		}
		
		UnityEngine.Object dnspToUse = dustAndSplash;
		if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null) {
			dnspToUse = MapDescriptor.Ref.localDustAndSplash;
		}
		GameObject dns = UnityEngine.Object.Instantiate(dnspToUse, Vector3.zero, Quaternion.identity) as GameObject;
		dns.transform.parent = root.transform;
		dns.transform.localPosition = new Vector3(0, 0, 0);
		dns.SetActive(true);

		heli.GetComponent<LandingBayController>().InitializeSoldierSetup(null);
		
		
		HelicopterInfo hi = heli.GetComponent<HelicopterInfo>();
		PaintHelicopter(heli.transform, hi, modelname, camoNum, true, false);
		
		// only controller!
		UFOHelicopter control = root.AddComponent<UFOHelicopter>();
		control.flightRoute = route;
		control.tiltingBody = heli.transform;
		// Speed and acceleration are set per axis; rotation speed is 45.
		control.speedMax = new Vector3(0, 7, 40);
		control.acceleration = new Vector3(0, 4, 5);
		control.rotationSpeed = 45;
		
		return control;
	}

	/// <summary>
	/// Spawns the plane prefab at the start pose, then gives the added AirplaneFlyBy the prefab's
	/// AirplaneObject and the waypoint list.
	/// </summary>
	public AirplaneFlyBy LoadAirplaneFlyBy(AirplaneObject basePlanePrefab, List<AirplaneFlyBy.FlightWaypoint> flightRoute, Vector3 startPosition, Quaternion startRotation) {		
		GameObject root = basePlanePrefab.gameObject.Spawn(startPosition, startRotation);
		root.name = basePlanePrefab.name+"_FlyBy";
		
		
		AirplaneFlyBy airPlaneFlyBy = root.AddComponent<AirplaneFlyBy>();
		airPlaneFlyBy.SetAirplaneObject(root.GetComponent<AirplaneObject>());
		airPlaneFlyBy.SetFlightPlan(flightRoute);
		
		
		
		return airPlaneFlyBy;
	}
	
	public Airdrop LoadAirdrop(AirdropObject baseAirdropPrefab, Vector3 dropPosition, float landTime, int team) {
		// The route is built from the XZ part of the drop position with its Y as height, together
		// with land time and team, before anything is spawned.
		Airdrop.DropRoute dropRoute= Airdrop.ConstructDropRoute(dropPosition.GetXZ(), dropPosition.y, landTime, team);
		
		
		
		GameObject root = baseAirdropPrefab.gameObject.Spawn(dropPosition, Quaternion.identity);
		root.name = baseAirdropPrefab.name+"_Drop";
		
		
		Airdrop airDrop = root.AddComponent<Airdrop>();
		airDrop.SetDropRoute(dropRoute);
		airDrop.SetDropObject(root.GetComponent<AirdropObject>());
		
		
		return airDrop;
	}

	/// <summary>
	/// Walks the whole hierarchy and sets each node's active state. ArmamentGroup nodes stay on
	/// only when their id equals armamentId, DoorGunnerController nodes only when their variant
	/// equals doorGunners, and DropIRCM nodes only when flares is true. For armamentId 2, groups 1
	/// and 3 turn off and group 2 turns on. A node with several of these components keeps the last
	/// decision made. The recursion also enters nodes just turned off, so nested groups are still
	/// set.
	/// </summary>
	void EnableArmament(Transform tr, int armamentId, bool flares = false, int doorGunners = 0)
	{
		if (tr.GetComponent<ArmamentGroup>() != null)
		{
			if (tr.GetComponent<ArmamentGroup>().id == armamentId)
			{
				tr.gameObject.SetActive (true);
			}
			else
			{
				tr.gameObject.SetActive (false);
			}
		}
		if (tr.GetComponent<DoorGunnerController>() != null)
		{
			if (tr.GetComponent<DoorGunnerController>().doorGunnerVariant == doorGunners)
			{
				tr.gameObject.SetActiveWithTest(true);
			}
			else
			{
				tr.gameObject.SetActiveWithTest(false);
			}
		}
		if (tr.GetComponent<DropIRCM>() != null)
		{
			if (flares)
			{
				tr.gameObject.SetActiveWithTest(true);
			}
			else
			{
				tr.gameObject.SetActiveWithTest(false);
			}
		}


		foreach(Transform t in tr)
		{
			EnableArmament(t, armamentId, flares, doorGunners);
		}
	}

	/// <summary>
	/// Instantiates the first prefab with exactly this name at the prefab's own pose; when none
	/// matches it logs an error and returns null.
	/// </summary>
	public GameObject LoadHelicopter(string name)
	{
		GameObject heli = null;
		
		foreach(var g in helimodels)
		{
			if (g.name == name)
			{
				heli = g;
				break;
			}
		}

		if (heli == null)
		{
			Debug.LogError("HelicopterLoader couldnt find helicopter names '" + name + "' in provided list!");
			return null;
		}
		
		GameObject heliObject = GameObject.Instantiate(heli, heli.transform.position, heli.transform.rotation) as GameObject;
		return heliObject;
	}

	/// <summary>
	/// Same name lookup as LoadHelicopter but returns the prefab itself; null when nothing matches.
	/// </summary>
	public GameObject GetHelicopterPrefab(string name) {
		GameObject heli = null;
		
		foreach(var g in helimodels)
		{
			if (g.name == name)
			{
				heli = g;
				break;
			}
		}
		return heli;
	}

	public HelicopterInfo GetHelicopterInfo(string name) {
		GameObject heli = GetHelicopterPrefab(name);
		if (heli != null) {
			return heli.GetComponent<HelicopterInfo>();
		}
		return null;
	}

	/// <summary>
	/// One paint job; the bundle path for its model and scheme comes from PhotonLauncher.
	/// </summary>
	private class PaintHelicopterRequest
	{
		
		public Transform RootFrom;
		public Renderer HeloRenderer;
		public string Model;
		public int PaintScheme;
		public bool ShouldSave;
		
		
		public PaintHelicopterRequest()
		{
			
		}
		
		public string GetPathToPaintSchemeBundle()
		{
			return PhotonLauncher.Ref.GetPatchToPaint(Model, PaintScheme);
		}
	}

	/// <summary>
	/// Cached texture for one model and scheme pair, together with the bundle it came from.
	/// </summary>
	private class PaintCombination
	{
		public string Model;
		public bool ShouldSave;
		public int PaintScheme;
		public AssetBundle Bundle;
		public Texture Paint;
	}

	/// <summary>
	/// Logs and returns when the body renderer or base texture is missing. An external skin, when
	/// tried and found, replaces all other painting. Paint id 0 puts the base texture back at once;
	/// any other id goes through the bundle cache. The body material name is used as the prefix
	/// that selects which renderers get painted.
	/// </summary>
	public void PaintHelicopter(Transform rootToPaintFrom, HelicopterInfo heliInfo, String name, int paintId, bool local, bool tryLoadExternal = false) {
		if (heliInfo.bodyRenderer == null || heliInfo.baseTexture == null) {
			Debug.LogError("PaintHelicopter can't paint helicopter " + name + " renderer = " + (heliInfo.bodyRenderer != null) + " baseTexture = " + (heliInfo.baseTexture != null));
			return;
		} else {
			if (tryLoadExternal) {
				if (CheckForExternalTexture(name, rootToPaintFrom, heliInfo)) {
					Debug.Log("PaintHelicopter painting helo " + name + " with external texture");
					return;
				}
			}

			if (paintId == 0) {
				PaintRenderersRecursive(rootToPaintFrom, heliInfo.bodyRenderer.material.name, heliInfo.baseTexture);
			} else {		
				PaintHelicopterRequest phr = new PaintHelicopterRequest();
				phr.RootFrom = rootToPaintFrom;
				phr.HeloRenderer = heliInfo.bodyRenderer;
				phr.Model = name;
				phr.PaintScheme = paintId;
				phr.ShouldSave = local;
				
				PaintHelicopter(phr);
			}
		}
	}

	/// <summary>
	/// A cached pair is applied in the same frame; otherwise the coroutine loads it first.
	/// </summary>
	void PaintHelicopter(PaintHelicopterRequest phr)
	{
		// external server paintschemes removed, now switching to different paintschemes only available locally
		if (PaintBundles.Exists(pb => pb.Model == phr.Model && pb.PaintScheme == phr.PaintScheme))
		{
			ApplyPaintScheme(phr);
		}
		else
		{
			StartCoroutine(LoadPaintScheme(phr));
		}
	}


	/// <summary>
	/// Logs and stops when the pair is not cached. ShouldSave can be set to true here but never
	/// back to false.
	/// </summary>
	void ApplyPaintScheme(PaintHelicopterRequest phr)
	{
		PaintCombination pb = PaintBundles.Find(pb1 => pb1.Model == phr.Model && pb1.PaintScheme == phr.PaintScheme);
		if (pb == null)
		{
			Debug.LogError("ApplyPaintScheme: Cannot apply paint scheme for " + phr.Model + " " + phr.PaintScheme +", PaintCombination not found!");
			return;
		}
		if (phr.ShouldSave)
		{
			pb.ShouldSave = true;
		}
		PaintRenderersRecursive(phr.RootFrom, phr.HeloRenderer.material.name, pb.Paint);
	}

	/// <summary>
	/// Only MeshRenderers whose material name starts with the prefix get the texture, and the walk
	/// goes into every child at any depth.
	/// </summary>
	public void PaintRenderersRecursive(Transform child, string materialPrefix, Texture paintToApply)
	{
		MeshRenderer mr = child.GetComponent<MeshRenderer>();
		if (mr != null && mr.material.name.StartsWith(materialPrefix))
		{
			mr.material.mainTexture = paintToApply;
		}
		if (child.childCount > 0)
		{
			foreach(Transform t in child)
			{
				PaintRenderersRecursive(t, materialPrefix, paintToApply);
			}
		}
	}

	/// <summary>
	/// Lets only one LoadPaintScheme coroutine load at a time; the others poll every 0.05 seconds.
	/// </summary>
	bool loadingInProgress = false;

	/// <summary>
	/// After waiting, it checks the cache again, because an earlier coroutine may already have
	/// loaded the same pair. A bundle already cached for the same model is reused; otherwise it is
	/// loaded from file. If the bundle cannot be loaded, the flag is cleared and the helicopter
	/// keeps its current texture.
	/// </summary>
	IEnumerator LoadPaintScheme(PaintHelicopterRequest phr)
	{
		while (loadingInProgress)
		{
			yield return new WaitForSeconds(0.05f);
		}
		if (!PaintBundles.Exists(pb => pb.Model == phr.Model && pb.PaintScheme == phr.PaintScheme))
		{
			loadingInProgress = true;
			PaintCombination pc = PaintBundles.Find(pb => pb.Model == phr.Model);
			
			float st = Time.time;
			bool bundleLoadingPerformed = false;
			
			AssetBundle ab;
			if(pc != null)
			{
				ab = pc.Bundle;
			}
			else
			{
				string loadfrom = phr.GetPathToPaintSchemeBundle();
				AssetBundleCreateRequest loading = AssetBundle.LoadFromFileAsync(loadfrom);
				
				while(!loading.isDone)
				{
					yield return null;
				}
				bundleLoadingPerformed = true;
				ab = loading.assetBundle;
			}

			if (ab == null)
			{
				Debug.LogError("LoadPaintScheme: Cant load paint bundle for " + phr.Model + " " + phr.PaintScheme);
				loadingInProgress = false;
				yield break;
			}

			String properTextureName = string.Empty;

			// Picks the first asset whose name without its extension ends with "_" plus the
			// scheme, e.g. scheme 3 matches ".../body_3.png" but not ".../body_13.png".
			string [] assetNames = ab.GetAllAssetNames();
			foreach(string name in assetNames)
			{
				string truename = name.Substring(0, name.LastIndexOf('.'));
				if (truename.EndsWith("_" + phr.PaintScheme))
				{
					properTextureName = name;
					break;
				}
			}

			if (properTextureName == string.Empty)
			{
				Debug.LogError("LoadPaintScheme: Cant find texture for PaintScheme " + phr.PaintScheme + " in bundle files");
				// Only a bundle loaded by this coroutine is unloaded, because a reused one still
				// belongs to cached entries for other schemes.
				if (bundleLoadingPerformed)
				{
					ab.Unload(false);
				}
				
				loadingInProgress = false;
			}
			else
			{
				AssetBundleRequest textureLoading = ab.LoadAssetAsync(properTextureName, typeof(Texture));
				
				while( !textureLoading.isDone )
				{
					yield return null;
				}
				
				// Checked again so the same pair is never cached twice.
				if (!PaintBundles.Exists(pb => pb.Model == phr.Model && pb.PaintScheme == phr.PaintScheme))
				{
					PaintBundles.Add(
						new PaintCombination()
						{
							Model = phr.Model,
							PaintScheme = phr.PaintScheme,
							Bundle = ab,
							ShouldSave = phr.ShouldSave,
							Paint = (Texture)textureLoading.asset
						}
					);
				}
				
				// The flag is cleared before applying, so waiting coroutines can go on.
				loadingInProgress = false;
				ApplyPaintScheme(phr);
			}
		}
		else
		{
			ApplyPaintScheme(phr);
		}
	}

	/// <summary>
	/// Removes every cached entry and unloads its bundle with Unload(true), which also destroys
	/// textures loaded from it. Entries of one model share a bundle, so later entries may find it
	/// already unloaded and only log this.
	/// </summary>
	public void UnloadUnusedPaints()
	{
		PaintBundles.RemoveAll(x =>
		{
			if (x.Bundle != null) {
				x.Bundle.Unload (true);
			} else {
				Debug.Log("cannot unload bundle for " + x.Model + " p " + x.Paint + " its already unloaded");
			}
			return true;
		});
	}

	// ++++++++++++++++++ SAM

	Dictionary<string, UnityEngine.Object> SAMmissiles = new Dictionary<string, UnityEngine.Object>();

	/// <summary>
	/// Filled into SAMmissiles by object name on first use; two entries with the same name make the
	/// dictionary Add throw.
	/// </summary>
	public UnityEngine.Object[] samArray;

	/// <summary>
	/// Reads the missile name from key "m", the position from "p" and the Euler rotation from "r".
	/// An unknown name makes the dictionary indexer throw. The missile spawns under RocketsRoot and
	/// receives the whole table for its launch.
	/// </summary>
	public GameObject LoadSAM(ExitGames.Client.Photon.Hashtable info)
	{
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("load networked SAM!! missile name = " + (string)info["m"]);
		}
		if (SAMmissiles.Count == 0)
		{
			ParseSAM();
		}
		
		string missileName = (string) info["m"];
		Vector3 pos = (Vector3) info["p"];
		Vector3 rot = (Vector3) info["r"];
		
		GameObject o = SAMmissiles[missileName] as GameObject;
		GameObject rocket = o.Spawn(Helper.RocketsRoot, pos, Quaternion.Euler(rot));
		SAMBehaviour beh = rocket.GetComponent<SAMBehaviour>();
		beh.NetworkLaunch(info);
		
		
		return rocket;
		
	}
	
	/// <summary>
	/// Runs only while the map is empty, so changes to samArray after the first lookup are not
	/// picked up.
	/// </summary>
	void ParseSAM()
	{
		SAMmissiles.Clear();
		foreach(UnityEngine.Object o in samArray)
		{
			SAMmissiles.Add(o.name, o);
		}
	}
	
	/// <summary>
	/// Logs an error and returns null for an unknown name instead of throwing.
	/// </summary>
	public GameObject GetSAMPrefab(string name)
	{
		if (SAMmissiles.Count == 0)
		{
			ParseSAM();
		}
		
		if (SAMmissiles.ContainsKey(name))
		{
			return (SAMmissiles[name] as GameObject);
		}

		Debug.LogErrorFormat("HelicopterLoader.GetSAMPrefab couldnt find missile '{0}'", name);
		return null;
	}

	// +++++++++++++++++++++++++++



	public void ClearLoaded()
	{

		// The camera is detached first so it is not destroyed with a root it might be parented
		// under.
		if (CameraCenter != null && CameraCenter.transform != null)
		{
			CameraCenter.transform.parent = null;
		}

		foreach(GameObject go in createdRoots)
		{
			Destroy(go);
		}
		
		createdRoots.Clear();

	}

	/// <summary>
	/// Spawns Amount copies of the type's base prefab, all at the same point under TroopsRoot; an
	/// Amount of 0 gives an empty array. A type at or past the array length logs an error and
	/// returns null.
	/// </summary>
	public WarriorController[] LoadWarrior(int type, Vector3 dropPoint, Quaternion rotation)
	{

		if (type >= TroopPrefabs.Length)
		{
			Debug.LogError("HelicopterLoader.LoadWarrior type " + type + " of warrior couldnt be found!");
			return null;
		}

		TroopPrefabData tpd = TroopPrefabs[type];

		WarriorController[] wc = new WarriorController[tpd.Amount];

		for(int i=0;i<tpd.Amount;i++)
		{


			WarriorController t = tpd.Prefab.Spawn(Helper.TroopsRoot, dropPoint, rotation);



			wc[i] = t;
		}

		return wc;
		

	}

	public WarriorController LoadSingleWarrior(int type, Vector3 dropPoint, Quaternion rotation, int variant = 0)
	{
		
		if (type >= TroopPrefabs.Length)
		{
			Debug.LogError("HelicopterLoader.LoadWarrior type " + type + " of warrior couldnt be found!");
			return null;
		}
		
		// Variant 0 and out-of-range variants use the base prefab; variant n uses Variants[n], so
		// Variants[0] is never chosen. With three variants, 2 gives Variants[2] and 5 gives the
		// base prefab.
		WarriorController questionableLogic = TroopPrefabs[type].Prefab;
		if (variant != 0 && TroopPrefabs[type].Variants != null && variant < TroopPrefabs[type].Variants.Count)
		{
			questionableLogic = TroopPrefabs[type].Variants[variant];
		}
		
		WarriorController t = questionableLogic.Spawn(Helper.TroopsRoot, dropPoint, rotation);
		
		
		return t;
		
		
	}

	/// <summary>
	/// Returns the squad size for a type, or 0 with an error log when the type is past the array
	/// end.
	/// </summary>
	public int GetWarriorsInPrefabAmount(int type)
	{
		if (type >= TroopPrefabs.Length)
		{
			Debug.LogError("HelicopterLoader.LoadWarrior type " + type + " of warrior couldnt be found!");
			return 0;
		}
		
		return TroopPrefabs[type].Amount; 
	}

	/// <summary>
	/// One troop type as set in the inspector; Amount defaults to 1.
	/// </summary>
	[System.Serializable]
	class TroopPrefabData
	{
		public WarriorController Prefab;
		public List<WarriorController> Variants;
		public int Amount = 1;
	}
	
	public void ClearWarriors()
	{
		// Keys are copied first, so entries can be read while walking the list; null entries are
		// skipped before the map is emptied.
		List<int> netIds = new List<int>(airborneLoaded.Keys);
		foreach(int netId in netIds)
		{
			if (airborneLoaded.ContainsKey(netId) && airborneLoaded[netId] != null)
			{
				airborneLoaded[netId].SendMessage("NetworkDeath");
			}
		}
		airborneLoaded.Clear();
	}

	/// <summary>
	/// Keyed by exact world position, so a lookup must use exactly the same Vector3, and a later
	/// object registered at the same position replaces the earlier one.
	/// </summary>
	Dictionary<Vector3, GameObject> mapObjects = new Dictionary<Vector3, GameObject>();

	public void RegisterMapObject(GameObject obj)
	{
		if (mapObjects.ContainsKey(obj.transform.position))
		{
			mapObjects[obj.transform.position] = obj;
		}
		else
		{
			mapObjects.Add(obj.transform.position, obj);
		}
	}

	public GameObject FindMapObject(Vector3 pos)
	{
		if (mapObjects.ContainsKey(pos))
		{
			return mapObjects[pos];
		}
		return null;
	}
}
