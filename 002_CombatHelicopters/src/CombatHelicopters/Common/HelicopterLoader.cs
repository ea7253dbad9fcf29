/*
 * Builds helicopters, AI aircraft, airdrops, missiles and troops at runtime from prefab
 * collections, and keeps track of the helicopter roots it creates. A local player spawn happens in
 * two steps: LoadLocalHelicopter stores a pending request and asks PhotonStarter for a helipad,
 * and ApprovedHelipadPosition later uses that request to run PerformLoadLocalHelicopter. Each
 * flying helicopter path clones a body with LoadHelicopter and prunes its parts with
 * EnableArmament. It then parents the body under a new root that carries a Rigidbody and dust
 * particles, attaches ModelBehaviour plus, in the local and remote paths, a Photon component, and
 * finally paints it. Paint textures come from asset bundles through a coroutine that the
 * loadingInProgress flag serializes; they are cached in PaintBundles until the next scene change
 * unloads them. The static heliteams map is shared by every caller and is emptied by Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Behaviours.HeliPartsBehaviours;
using CombatHelicopters.Behaviours.Landing;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD;
using CombatHelicopters.Maps;
using CombatHelicopters.Mobs;
using CombatHelicopters.Mobs.Air;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using JetBrains.Annotations;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace CombatHelicopters.Common
{
	public sealed class HelicopterLoader : JEMSingletonBehaviour<HelicopterLoader>
	{
		/// <summary>
		/// Static prefab collection read by LoadHelicopter and GetHelicopterPrefab, which search it
		/// by exact prefab name; it must be assigned before any helicopter is loaded.
		/// </summary>
		public static EnhancedHelicopterCollection HelicopterCollection;

		/// <summary>
		/// Static map from helicopter root transform to team. PerformLoadLocalHelicopter and
		/// LoadRemoteHelicopter add to it, HelicopterIsDead removes from it, and Initialize empties
		/// it. Because Dictionary.Add is used, the same root cannot be registered twice.
		/// </summary>
		private static Dictionary<Transform, EnhancedNationTeam> heliteams = new Dictionary<Transform, EnhancedNationTeam>();

		/// <summary>
		/// Roots made by the local, remote and training paths, all destroyed together by
		/// ClearLoaded. AI roots and hangar models are not added here.
		/// </summary>
		private readonly List<GameObject> _createdRoots = new List<GameObject>();

		/// <summary>
		/// Indexed by troop type in LoadWarrior, LoadSingleWarrior and GetWarriorsInPrefabAmount;
		/// Initialize logs an error when fewer than four entries are set.
		/// </summary>
		[SerializeField] private TroopPrefabData[] TroopPrefabs;

		public GameObject defaultAim;
		public GameObject CameraCenter;

		public Transform cameraOffset;

		public Object battleBottlePrefab;
		public Object dustAndSplash;

		public GameObject rescueSignalSmoke;
		public GameObject landingSignalSmoke;

		/// <summary>
		/// Holds only one pending local spawn between LoadLocalHelicopter and
		/// ApprovedHelipadPosition; a second request made before approval overwrites the first.
		/// </summary>
		private LoadLocalRequest lastLoadRequest;

		/// <summary>
		/// Set while one LoadPaintScheme coroutine is loading a bundle or texture; other coroutines
		/// poll it so that only one load runs at a time.
		/// </summary>
		private bool loadingInProgress;

		/// <summary>
		/// Cache with one entry per model and paint-scheme pair, filled by LoadPaintScheme and
		/// emptied by UnloadUnusedPaints.
		/// </summary>
		private List<PaintCombination> PaintBundles = new List<PaintCombination>();

		public Object[] samArray;

		/// <summary>
		/// Filled lazily from samArray the first time it is found empty, keyed by each object's
		/// name.
		/// </summary>
		private Dictionary<string, Object> SAMmissiles = new Dictionary<string, Object>();

		/// <summary>
		/// ClearWarriors sends NetworkDeath to each live entry and then empties the map; Initialize
		/// clears it without sending anything.
		/// </summary>
		private Dictionary<int, GameObject> airborneLoaded = new Dictionary<int, GameObject>();
		/// <summary>
		/// Keyed by exact world position, so a lookup only hits when the position is equal to the
		/// registered one component by component.
		/// </summary>
		private Dictionary<Vector3, GameObject> mapObjects = new Dictionary<Vector3, GameObject>();

		/// <summary>
		/// Subscribes to scene changes here and unsubscribes in OnSingletonDestroyed, so a
		/// destroyed loader is no longer called back.
		/// </summary>
		protected override void OnAwake()
		{
			Initialize();
			SceneManager.activeSceneChanged += OnActiveSceneChanged;
		}

		protected override void OnSingletonDestroyed()
		{
			SceneManager.activeSceneChanged -= OnActiveSceneChanged;
		}

		/// <summary>
		/// Reinitializes when no singleton instance exists or when this loader sits on the
		/// PhotonRoot object. In every case it then unloads all cached paint bundles.
		/// </summary>
		private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
		{
			if (HelicopterLoader.Instance == null)
			{
				if (GameSettings.DebugModeBool)
					Debug.Log("HelicopterLoader.OnLevelWasLoaded: no HelicopterLoader.Ref, initializing");

				Initialize();
			}
			else if (gameObject.name == "PhotonRoot")
			{
				if (GameSettings.DebugModeBool)
					Debug.Log("HelicopterLoader.OnLevelWasLoaded: HelicopterLoader on PhotonRoot, initializing anyway");

				Initialize();
			}

			UnloadUnusedPaints();
		}

		/// <summary>
		/// Starts the camera search, announces the deletion of each tracked helicopter, and clears
		/// the helicopter and airborne maps. It is called from OnAwake and again on some scene
		/// changes.
		/// </summary>
		public void Initialize()
		{
			StartCoroutine(FindCamera());

			// Listeners are notified before Clear, while the transforms are still available to
			// iterate.
			foreach (var heliTransform in heliteams.Keys)
				BattlefieldNotificationCenter.OnHelicopterWasDeleted(heliTransform);

			heliteams.Clear();
			airborneLoaded.Clear();

			if (GameSettings.DebugModeBool)
				Debug.Log("HelicopterLoader initialized on " + gameObject.name);

			if (TroopPrefabs.Length < 4)
				Debug.LogError("Set up troops models in HelicopterLoader!");
		}

		/// <summary>
		/// Prefixes the file server base, e.g. base "srv/" and "a.bundle" give "srv/a.bundle"; no
		/// separator is inserted.
		/// </summary>
		private string GetCorrectWWWPath(string filepath)
		{
			return CommonUtils.FileServer + filepath;
		}

		/// <summary>
		/// Polls once per frame until PhotonLauncher exists and no level is loading, then looks up
		/// the camera base by name; cameraOffset stays null if the camera is not found.
		/// </summary>
		private IEnumerator FindCamera()
		{
			while (PhotonLauncher.Instance == null || PhotonLauncher.LevelIsLoading)
			{
				yield return null;
			}

			CameraCenter = GameObject.Find(global::CameraController.CameraBaseObjectName);
			cameraOffset = CameraCenter == null ? null : CameraCenter.transform.Find("CameraOffset");
		}

		/// <summary>
		/// Needs CameraCenter, which FindCamera sets; each call adds another FreeHelicopterCamera
		/// component.
		/// </summary>
		public void LoadLocalCamera(PhotonStarter starter)
		{
			CameraCenter.AddComponent<FreeHelicopterCamera>();
		}

		/// <summary>
		/// Disposes the free camera only when one is attached; CameraCenter itself must be set.
		/// </summary>
		public void RemoveCamera()
		{
			if (CameraCenter.GetComponent<FreeHelicopterCamera>() != null)
			{
				CameraCenter.GetComponent<FreeHelicopterCamera>().Dispose();
			}
		}

		/// <summary>
		/// Returns Unknown for any transform not in the map, such as training, AI, hangar or
		/// already dead helicopters.
		/// </summary>
		public static EnhancedNationTeam GetHelicopterTeam(Transform heli)
		{
			if (!heliteams.ContainsKey(heli))
				return EnhancedNationTeam.Unknown;

			return heliteams[heli];
		}

		/// <summary>
		/// Only a tracked helicopter releases its helipad, raises the deletion notice, leaves the
		/// map and is reported to Battlefield. GameModeManager is told of the death even for
		/// untracked helicopters.
		/// </summary>
		public static void HelicopterIsDead(Transform heli, Vector3 position)
		{
			if (GameSettings.DebugModeBool)
				Debug.Log("Helicopter.Loader: HelicopterIsDead " + heli.name + " ");

			if (heliteams.ContainsKey(heli))
			{
				BaseHelipad.ReleaseHelipad(position);
				BattlefieldNotificationCenter.OnHelicopterWasDeleted(heli);
				heliteams.Remove(heli);
				Battlefield.HelicopterDead(PhotonStarter.Ref.ResolveHelicopterIdentity(heli));
			}

			GameModeManager.OnHelicopterDead();
		}

		/// <summary>
		/// Returns the shared static dictionary itself, so changes made by callers affect the
		/// loader's own tracking.
		/// </summary>
		public static Dictionary<Transform, EnhancedNationTeam> GetHeliTeams()
		{
			return heliteams;
		}

		/// <summary>
		/// Overload for an Unknown team; PerformLoadLocalHelicopter later places an Unknown-team
		/// helicopter at a random point near a fixed spot instead of on the pad.
		/// </summary>
		public void LoadLocalHelicopter(string modelname, PhotonStarter starter, int armament)
		{
			LoadLocalHelicopter(modelname, starter, EnhancedNationTeam.Unknown, armament);
		}

		public void LoadLocalHelicopter(string modelname, PhotonStarter starter, EnhancedNationTeam team, int armament)
		{
			if (GameSettings.DebugModeBool)
				Debug.Log($"HelicopterLoader: got local helicopter load request {modelname} for {team}");

			// The model is not spawned here; the request waits until ApprovedHelipadPosition
			// receives a position.
			lastLoadRequest = new LoadLocalRequest(modelname, team, armament);

			PhotonStarter.Ref.WeWantToTakeHelipad(BaseHelipad.lastTakenHelipad, team);
		}

		/// <summary>
		/// Takes the pending request and clears it before spawning, so a repeated approval cannot
		/// spawn twice. With no pending request it does nothing.
		/// </summary>
		public void ApprovedHelipadPosition(Vector3 pos)
		{
			if (GameSettings.DebugModeBool)
				Debug.Log("HelicopterLoader: got approved helicopter position at " + pos);

			if (lastLoadRequest != null)
			{
				string modelname = lastLoadRequest.name;
				EnhancedNationTeam team = lastLoadRequest.team;
				int armament = lastLoadRequest.armament;

				lastLoadRequest = null;

				BaseHelipad.TakeHelipad(pos);

				PerformLoadLocalHelicopter(modelname, team, armament);
			}
		}

		/// <summary>
		/// Initialises player ownship at the given spawn position.
		/// </summary>
		public void PerformLoadLocalHelicopter([NotNull] string helicopterName, EnhancedNationTeam team, int armament)
		{
			if (helicopterName == null) throw new ArgumentNullException(nameof(helicopterName));

			// The squad entry supplies the door gunner variant, flares, camo and soldier setup
			// used below, so the squad must contain this model.
			SquadData.HelicopterData chosenHelicopterInfo = PlayerData.CurrentSquad.FindHelicopter(helicopterName);

			GameObject body = LoadHelicopter(helicopterName);

			// Unlike LoadHangarHelicopter, a missing prefab raises an exception here instead of
			// returning null.
			if (body == null)
				throw new InvalidOperationException($"Failed to load helicopter of name '{helicopterName}'.");

			// The same layer is set on the remote, training and hangar roots, so every player craft
			// shares the layer.
			GameObject root = new GameObject(helicopterName + "_Root")
			{
				layer = UnityConstants.Layers.Helicopters
			};
			_createdRoots.Add(root);

			int doorGunnerVariant = chosenHelicopterInfo.DoorGunnerVariant;
			bool flares = chosenHelicopterInfo.Flares;
			// An armament of 0 skips EnableArmament, so all armament, gunner and flare parts stay
			// as they are in the prefab.
			if (armament != 0)
				EnableArmament(body.transform, armament, flares, doorGunnerVariant);

			float startrotation = 0;
			Vector3 startpos = body.transform.position;
			bool wasTakingOff = false;
			if (team == EnhancedNationTeam.Unknown)
			{
				// Spawn point for an Unknown team: a random XZ offset of up to 50 in each
				// direction. For example, an offset of (-20, 0, 35) gives (213, 40, 1838).
				startpos = new Vector3(233f, 40f, 1803f) + new Vector3(UnityEngine.Random.Range(-50f, 50f), 0f, UnityEngine.Random.Range(-50f, 50f));
			}
			else
			{
				// adjust position from triggerbox level to actual collider level
				startpos = BaseHelipad.lastTakenHelipad + new Vector3(0, body.GetComponent<EnhancedLandingCenter>().Height, 0);
				// Pads with positive z face yaw -180 and the others face 0; for example z = 12
				// gives -180 and z = -5 gives 0.
				startrotation = startpos.z > 0f ? -180f : 0f;

				// we fall out of the sky a bit
				wasTakingOff = true;
			}

			root.transform.position = startpos;
			body.transform.parent = root.transform;
			
			// Placing the body at the root origin makes the root position the helicopter's
			// position.
			body.transform.localPosition = Vector3.zero;
			// Keeps the body prefab's x and z tilt and replaces only the yaw.
			root.transform.rotation = Quaternion.Euler(body.transform.eulerAngles.x, startrotation, body.transform.eulerAngles.z);

			body.name = "Body";

			// The physics body has no gravity and is not kinematic. Only yaw can rotate, drag is
			// 0.8, mass is 1 and collision detection is continuous.
			root.AddComponent<Rigidbody>();
			root.GetComponent<Rigidbody>().useGravity = false;
			root.GetComponent<Rigidbody>().isKinematic = false;
			root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			root.GetComponent<Rigidbody>().drag = 0.8f;
			root.GetComponent<Rigidbody>().angularDrag = 0.8f;
			root.GetComponent<Rigidbody>().mass = 1f;
			root.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

			// Inactive colliders are included, so parts hidden by EnableArmament also receive the
			// helicopter physic material.
			Collider[] componentsInChildren = root.GetComponentsInChildren<Collider>(true);
			foreach (Collider col in componentsInChildren) col.material = PhotonLauncher.Instance.heliPhysicMaterial;
			EnhancedLandingCenter ilc = body.GetComponent<EnhancedLandingCenter>();
			if (ilc != null) root.GetComponent<Rigidbody>().centerOfMass = ilc.Center;

			Object heliParticles = dustAndSplash;
			// A map-specific dust and splash prefab replaces the default one when the map provides
			// it.
			if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null)
			{
				heliParticles = MapDescriptor.Ref.localDustAndSplash;
			}

			GameObject particles = Instantiate(heliParticles, Vector3.zero, Quaternion.identity) as GameObject;
			particles.transform.parent = root.transform;
			particles.transform.localPosition = new Vector3(0, 0, 0);
			particles.SetActive(true);

			ModelBehaviour mb = root.AddComponent<ModelBehaviour>();
			
			// The yaw passed here is read back from the root after the rotation has been set.
			mb.PreparePhoton(startpos, root.transform.eulerAngles.y, body.GetComponent<EnhancedNewFlightPerf>(),
				team, body.GetComponent<EnhancedLandingCenter>().Height);

			// Pad spawns start in landing mode, matching the step that lifted the start point to
			// collider height.
			if (wasTakingOff) mb.LandingStarted();

			if (ilc != null) mb.ReceiveLandingCoeffs(ilc.ForwardSlide, ilc.StrafeSlide, ilc.YawCoeff, ilc.ForwardLandingForced, ilc.ForwardLandingFree, ilc.StrafeMax);

			// initialise helicopter loading
			var landingController = body.GetComponent<EnhancedLandingBayController>();
			// Fills the cargo bay from the same squad entry that chose the loadout.
			landingController.InitializeSoldierSetup(chosenHelicopterInfo);

			// inform participants
			PhotonLocalHelicopter ph = root.AddComponent<PhotonLocalHelicopter>();
			// Components are initialized before SetInitialData and CallSortie use them. The
			// helicopter is then added to the team map and registered with the HUD, the sky
			// scanner, the launcher and the game mode, in that order.
			ph.InitializeComponents();
			ph.SetInitialData(helicopterName, startpos, startrotation, team, armament, doorGunnerVariant, flares, chosenHelicopterInfo.CamoNum);
			ph.CallSortie();
			heliteams.Add(root.transform, team);
			TargetHUD.Instance.RegisterLocalHelicopter(ph);
			MatchLogic.Instance.SkyScanner.LocalHelicopterChanged(ph);
			PhotonLauncher.Instance.RegisterLocalHelicopter(ph);
			GameModeManager.OnHelicopterLoad(ph);
			// The local helicopter is announced with the Unknown team, not with its own team.
			BattlefieldNotificationCenter.OnHelicopterWasAdded(ph, EnhancedNationTeam.Unknown);

			// paint it
			EnhancedHelicopterInfo heliInfo = body.GetComponent<EnhancedHelicopterInfo>();
			// Painting may finish later in a coroutine when the scheme's bundle is not cached yet.
			PaintHelicopter(body.transform, heliInfo, helicopterName, chosenHelicopterInfo.CamoNum, true);

			QualitySettingReplacer.ReplaceHeliMaterials(body, QualitySettingReplacer.QUALITY_PRESET.QUALITY_PRESET_WIN);
		}

		/// <summary>
		/// Builds another player's helicopter from network initial data and marks that player's
		/// helipad as taken. It does not apply the physic material, soldier setup or landing start
		/// used by the local path.
		/// </summary>
		public PhotonRemoteHelicopter LoadRemoteHelicopter(string modelname, PhotonInitialData pid, PhotonStarter starter)
		{
			Vector3 startpos = pid.Position;
			EnhancedNationTeam heliteam = pid.Team;
			int gunners = pid.Gunners;
			bool flares = pid.Flares;

			BaseHelipad.NetworkHelipadTaken(startpos);

			GameObject body = LoadHelicopter(modelname);
			GameObject root = new GameObject(modelname + "_Root");

			if (pid.Armament != 0)
				EnableArmament(body.transform, pid.Armament, flares, gunners);

			Vector3 rootpos = startpos;
			root.transform.position = rootpos;
			body.transform.parent = root.transform;
			body.transform.localPosition = Vector3.zero;
			// The root is new, so its x and z angles are zero and only the network yaw takes
			// effect.
			root.transform.rotation = Quaternion.Euler(root.transform.eulerAngles.x, pid.YDirection, root.transform.eulerAngles.z);

			body.name = "Body";

			root.AddComponent<Rigidbody>();
			root.GetComponent<Rigidbody>().useGravity = false;
			root.GetComponent<Rigidbody>().isKinematic = false;
			root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			root.GetComponent<Rigidbody>().drag = 0.8f;
			root.GetComponent<Rigidbody>().angularDrag = 0.8f;

			// The layer is set after the Rigidbody here; the other paths set it when the root is
			// created.
			root.layer = UnityConstants.Layers.Helicopters;

			EnhancedLandingCenter ilc = body.GetComponent<EnhancedLandingCenter>();
			if (ilc != null) root.GetComponent<Rigidbody>().centerOfMass = ilc.Center;

			_createdRoots.Add(root);

			UnityEngine.Object heliParticles = dustAndSplash;
			if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null)
			{
				heliParticles = MapDescriptor.Ref.localDustAndSplash;
			}

			GameObject particles = Instantiate(heliParticles, Vector3.zero, Quaternion.identity) as GameObject;
			particles.transform.parent = root.transform;
			particles.transform.localPosition = new Vector3(0, 0, 0);
			particles.SetActive(true);

			ModelBehaviour mb = root.AddComponent<ModelBehaviour>();
			// Perf is assigned directly as well as being passed to PreparePhoton.
			mb.Perf = body.GetComponent<EnhancedNewFlightPerf>();
			mb.PreparePhoton(rootpos, root.transform.eulerAngles.y, body.GetComponent<EnhancedNewFlightPerf>(),
				heliteam, body.GetComponent<EnhancedLandingCenter>().Height);

			if (ilc != null) mb.ReceiveLandingCoeffs(ilc.ForwardSlide, ilc.StrafeSlide, ilc.YawCoeff, ilc.ForwardLandingForced, ilc.ForwardLandingFree, ilc.StrafeMax);

			PhotonRemoteHelicopter ph = root.AddComponent<PhotonRemoteHelicopter>();
			ph.InitializeComponents();
			ph.SetStarter(starter);
			ph.Modelname(modelname, pid.Armament, heliteam, gunners, flares, pid.Camo);
			ph.SetName(pid.PlayerName);
			ph.SetBasePosition(startpos);

			// The remote helicopter is tracked and announced with its real team.
			heliteams.Add(root.transform, heliteam);
			BattlefieldNotificationCenter.OnHelicopterWasAdded(ph, heliteam);

			// paint it
			EnhancedHelicopterInfo heliInfo = body.GetComponent<EnhancedHelicopterInfo>();
			PaintHelicopter(body.transform, heliInfo, modelname, pid.Camo, true);

			QualitySettingReplacer.ReplaceHeliMaterials(body, QualitySettingReplacer.QUALITY_PRESET.QUALITY_PRESET_WIN);

			return ph;
		}

		/// <summary>
		/// Builds a locally flown helicopter for a training flight at the drop point. The team is
		/// fixed to TeamA, and the root is not added to heliteams, so GetHelicopterTeam returns
		/// Unknown for it.
		/// </summary>
		public PhotonLocalHelicopter LoadTrainingFlightHelicopter(Transform dropPoint, SquadData.HelicopterData helicopter)
		{
			// prepare config
			EnhancedNationTeam heliteam = EnhancedNationTeam.TeamA;
			string modelname = helicopter.Model;
			int armamentId = helicopter.Armament;
			int gunners = helicopter.DoorGunnerVariant;
			bool flares = helicopter.Flares;

			// start loading our helicopter
			GameObject body = LoadHelicopter(modelname);
			GameObject root = new GameObject(modelname + "_Root")
			{
				layer = UnityConstants.Layers.Helicopters
			};
			_createdRoots.Add(root);

			// armament generation
			if (armamentId != 0)
				EnableArmament(body.transform, armamentId, flares, gunners);

			// constants
			int landingMode = 1;

			// spawning and rotating the helicopter
			Vector3 startpos = new Vector3(dropPoint.position.x, dropPoint.position.y + body.GetComponent<EnhancedLandingCenter>().Height, dropPoint.position.z);
			root.transform.position = startpos;
			body.transform.parent = root.transform;
			
			// The body's own tilt is cleared and only the drop point's yaw is kept.
			body.transform.localEulerAngles = Vector3.zero;
			body.transform.localPosition = Vector3.zero;
			root.transform.eulerAngles = new Vector3(0f, dropPoint.eulerAngles.y, 0f);

			body.name = "Body";

			root.AddComponent<Rigidbody>();
			root.GetComponent<Rigidbody>().useGravity = false;
			root.GetComponent<Rigidbody>().isKinematic = false;
			root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			root.GetComponent<Rigidbody>().drag = 0.8f;
			root.GetComponent<Rigidbody>().angularDrag = 0.8f;
			root.GetComponent<Rigidbody>().mass = 1f;

			EnhancedLandingCenter ilc = body.GetComponent<EnhancedLandingCenter>();
			if (ilc != null) root.GetComponent<Rigidbody>().centerOfMass = ilc.Center;

			Object heliParticles = dustAndSplash;
			if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null)
			{
				heliParticles = MapDescriptor.Ref.localDustAndSplash;
			}

			GameObject particles = Instantiate(heliParticles, Vector3.zero, Quaternion.identity) as GameObject;
			particles.transform.parent = root.transform;
			particles.transform.localPosition = new Vector3(0, 0, 0);
			particles.SetActive(true);

			ModelBehaviour mb = root.AddComponent<ModelBehaviour>();

			mb.PreparePhoton(startpos, root.transform.eulerAngles.y, body.GetComponent<EnhancedNewFlightPerf>(),
				heliteam, body.GetComponent<EnhancedLandingCenter>().Height);

			// landingMode is always 1 here, so training helicopters always start in landing mode.
			if (landingMode == 1) mb.LandingStarted();

			if (ilc != null) mb.ReceiveLandingCoeffs(ilc.ForwardSlide, ilc.StrafeSlide, ilc.YawCoeff, ilc.ForwardLandingForced, ilc.ForwardLandingFree, ilc.StrafeMax);

			var landingController = body.GetComponent<EnhancedLandingBayController>();
			landingController.InitializeSoldierSetup(helicopter);

			PhotonLocalHelicopter ph = root.AddComponent<PhotonLocalHelicopter>();

			ph.InitializeComponents();
			// The sortie data uses the drop point's yaw directly.
			ph.SetInitialData(modelname, startpos, dropPoint.eulerAngles.y, heliteam, armamentId, gunners, flares, helicopter.CamoNum);
			ph.CallSortie();

			TargetHUD.Instance.RegisterLocalHelicopter(ph);
			MatchLogic.Instance.SkyScanner.LocalHelicopterChanged(ph);
			PhotonLauncher.Instance.RegisterLocalHelicopter(ph);
			GameModeManager.OnHelicopterLoad(ph);
			BattlefieldNotificationCenter.OnHelicopterWasAdded(ph, EnhancedNationTeam.Unknown);

			// paint it
			EnhancedHelicopterInfo heliInfo = body.GetComponent<EnhancedHelicopterInfo>();
			PaintHelicopter(body.transform, heliInfo, modelname, helicopter.CamoNum, true);

			return ph;
		}

		/// <summary>
		/// Loads a helicopter of given model at the given position.
		/// </summary>
		/// <param name="modelName">Model name of the helicopter.</param>
		/// <param name="dropPoint">Given position and rotation.</param>
		/// <param name="armamentId">ID of the armament to use.</param>
		/// <param name="gunner">ID of the door gunner variant.</param>
		/// <param name="flares">True, if the helicopter should have flares; false otherwise.</param>
		/// <param name="camoNum">ID of the paint scheme.</param>
		[CanBeNull]
		public GameObject LoadHangarHelicopter([NotNull] string modelName, [NotNull] Transform dropPoint, int armamentId, int gunner = 0, bool flares = false, int camoNum = 0)
		{
			if (dropPoint == null) throw new ArgumentNullException(nameof(dropPoint));

			GameObject heliModel = LoadHelicopter(modelName);
			if (heliModel == null)
			{
				return null;
			}

			// armament generation
			if (armamentId != 0)
				EnableArmament(heliModel.transform, armamentId, flares, gunner);

			// build the helicopter object
			heliModel.name = modelName;

			heliModel.AddComponent<Rigidbody>();
			heliModel.GetComponent<Rigidbody>().isKinematic = true;
			heliModel.GetComponent<Rigidbody>().useGravity = false;

			// assign its spawn point and put it in scene
			heliModel.transform.position = new Vector3(dropPoint.position.x, dropPoint.position.y + heliModel.GetComponent<EnhancedLandingCenter>().Height, dropPoint.position.z);
			heliModel.transform.parent = dropPoint;
			// Identity local rotation makes the model face the same way as the drop point.
			heliModel.transform.localRotation = Quaternion.identity;

			SquadData.HelicopterData helicopter = PlayerData.CurrentSquad.FindHelicopter(modelName);

			// initialise the hangar cargo space
			EnhancedLandingBayController heliCargoSpace = heliModel.GetComponent<EnhancedLandingBayController>();
			heliCargoSpace.InitializeSoldierSetup(helicopter);

			#region phase out

			// paint it
			EnhancedHelicopterInfo heliInfo = heliModel.GetComponent<EnhancedHelicopterInfo>();
			PaintHelicopter(heliModel.transform, heliInfo, modelName, camoNum, true, true);

			#endregion

			return heliModel;
		}

		/// <summary>
		/// Constructs an attack helicopter that follows the flight route.
		/// </summary>
		public UFOHelicopter LoadAIHelicopter(string modelname, int armamentId, AirFlightDescriptor route, int gunner = 0, bool flares = false, int camoNum = 0)
		{
			Transform startTransform = route.routeRoot.GetChild(0);
			GameObject body = LoadHelicopter(modelname);
			GameObject root = new GameObject(modelname + "_AI");

			// armament generation
			if (armamentId != 0)
				EnableArmament(body.transform, armamentId, flares, gunner);

			// spawning and rotating the helicopter
			Vector3 startpos = new Vector3(startTransform.position.x, startTransform.position.y + body.GetComponent<EnhancedLandingCenter>().Height, startTransform.position.z);
			root.transform.position = startpos;
			body.transform.parent = root.transform;
			
			body.transform.localEulerAngles = Vector3.zero;
			body.transform.localPosition = Vector3.zero;
			root.transform.eulerAngles = new Vector3(0f, startTransform.eulerAngles.y, 0f);

			body.name = "Body";

			root.AddComponent<Rigidbody>();
			root.GetComponent<Rigidbody>().useGravity = false;
			root.GetComponent<Rigidbody>().isKinematic = false;
			root.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			root.GetComponent<Rigidbody>().drag = 0.8f;
			root.GetComponent<Rigidbody>().angularDrag = 0.8f;
			root.GetComponent<Rigidbody>().mass = 1f;

			EnhancedLandingCenter ilc = body.GetComponent<EnhancedLandingCenter>();
			if (ilc != null) root.GetComponent<Rigidbody>().centerOfMass = ilc.Center;

			Object heliParticles = dustAndSplash;
			if (MapDescriptor.Ref != null && MapDescriptor.Ref.localDustAndSplash != null)
			{
				heliParticles = MapDescriptor.Ref.localDustAndSplash;
			}

			GameObject particles = Instantiate(heliParticles, Vector3.zero, Quaternion.identity) as GameObject;
			particles.transform.parent = root.transform;
			particles.transform.localPosition = new Vector3(0, 0, 0);
			particles.SetActive(true);

			// Helicopter loading
			EnhancedLandingBayController heliCargoSpace = body.GetComponent<EnhancedLandingBayController>();
			// Passes null squad data, so the cargo bay is set up without a player's squad entry.
			heliCargoSpace.InitializeSoldierSetup(null);

			#region phase out

			// paint it
			EnhancedHelicopterInfo heliInfo = body.GetComponent<EnhancedHelicopterInfo>();
			PaintHelicopter(body.transform, heliInfo, modelname, camoNum, true);

			UFOHelicopter ai = root.AddComponent<UFOHelicopter>();
			ai.flightRoute = route;
			ai.tiltingBody = body.transform;

			// Fixed flight limits for every AI helicopter, set on the component after it is added.
			ai.speedMax = new Vector3(0f, 7f, 40f);
			ai.acceleration = new Vector3(0f, 4f, 5f);
			ai.rotationSpeed = 45f;

			return ai;

			#endregion
		}

		/// <summary>
		/// Constructs an airplane object that follows the flight route.
		/// </summary>
		public AirplaneFlyBy LoadAirplaneFlyBy(AirplaneObject basePlanePrefab, List<AirplaneFlyBy.FlightWaypoint> flightRoute, Vector3 startPosition, Quaternion startRotation)
		{
			// The spawned object must carry an AirplaneObject, which is handed to the fly-by
			// together with the route.
			var airplaneObj = basePlanePrefab.gameObject.Spawn(startPosition, startRotation);
			airplaneObj.name = basePlanePrefab.name + "_FlyBy";

			var airplaneLoop = airplaneObj.AddComponent<AirplaneFlyBy>();

			airplaneLoop.SetAirplaneObject(airplaneObj.GetComponent<AirplaneObject>());
			airplaneLoop.SetFlightPlan(flightRoute);

			return airplaneLoop;
		}

		/// <summary>
		/// Constructs an airdrop plane object that follows the flight route and drops an airdrop asset.
		/// </summary>
		public Airdrop LoadAirdrop(AirdropObject baseAirdropPrefab, Vector3 dropPosition, float landTime, EnhancedNationTeam team)
		{
			// The drop route is built from the horizontal drop point, the drop height, the landing
			// time and the team before the airdrop object is spawned.
			AirDropRoute airdropRoute = Airdrop.ConstructDropRoute(dropPosition.GetXZ(), dropPosition.y, landTime, team);
			
			var airdropObj = baseAirdropPrefab.gameObject.Spawn(dropPosition, Quaternion.identity);
			airdropObj.name = baseAirdropPrefab.name + "_Drop";

			var airdrop = airdropObj.AddComponent<Airdrop>();
			airdrop.SetDropRoute(airdropRoute);

			var dropObj = airdropObj.GetComponent<AirdropObject>();
			airdrop.SetDropObject(dropObj);

			return airdrop;
		}

		/// <summary>
		/// Walks every transform under the body, depth first. An ArmamentGroup object stays active
		/// only when its id equals armamentId, a door gunner only when its variant matches, and a
		/// DropIRCM object only when flares is true. For example, with armamentId 2, a group with
		/// id 1 is hidden and a group with id 2 is shown. The walk also goes into hidden children,
		/// but a hidden parent hides them in any case.
		/// </summary>
		private void EnableArmament(Transform tr, int armamentId, bool flares = false, int doorGunners = 0)
		{
			if (tr.GetComponent<ArmamentGroup>() != null)
			{
				if (tr.GetComponent<ArmamentGroup>().id == armamentId)
				{
					tr.gameObject.SetActive(true);
				}
				else
				{
					tr.gameObject.SetActive(false);
				}
			}

			if (tr.GetComponent<DoorGunnerController>() != null)
			{
				tr.gameObject.SetActive(tr.GetComponent<DoorGunnerController>().doorGunnerVariant == doorGunners);
			}

			if (tr.GetComponent<DropIRCM>() != null)
			{
				tr.gameObject.SetActive(flares);
			}

			foreach (Transform child in tr)
			{
				EnableArmament(child, armamentId, flares, doorGunners);
			}
		}

		/// <summary>
		/// Creates a helicopter of the given name.
		/// </summary>
		[CanBeNull]
		public GameObject LoadHelicopter([NotNull] string helicopterName)
		{
			if (helicopterName == null) throw new ArgumentNullException(nameof(helicopterName));

			GameObject helicopter = null;
			for (int i = 0; i < HelicopterCollection.Helicopters.Length; i++)
			{
				GameObject heli = HelicopterCollection.Helicopters[i];
				if (heli.name == helicopterName)
				{
					helicopter = heli;
					break;
				}
			}

			if (helicopter == null)
			{
				Debug.LogError("Unable to load helicopter of name '" + helicopterName + "'. HelicopterLoader does not have defined helicopter model of given name.", this);
				return null;
			}

			return Instantiate(helicopter, helicopter.transform.position, helicopter.transform.rotation);
		}

		/// <summary>
		/// Finds a helicopter prefab with the given name.
		/// </summary>
		[CanBeNull]
		public GameObject GetHelicopterPrefab([NotNull] string prefabName)
		{
			if (prefabName == null) throw new ArgumentNullException(nameof(prefabName));

			for (int i = 0; i < HelicopterCollection.Helicopters.Length; i++)
			{
				GameObject heli = HelicopterCollection.Helicopters[i];
				if (heli.name == prefabName)
				{
					return heli;
				}
			}

			return null;
		}

		/// <summary>
		/// Finds a helicopter prefab with the given name.
		/// </summary>
		[CanBeNull]
		public EnhancedHelicopterInfo GetHelicopterInfo([NotNull] string prefabName)
		{
			GameObject helicopter = GetHelicopterPrefab(prefabName);
			return helicopter == null ? null : helicopter.GetComponent<EnhancedHelicopterInfo>();
		}

		/// <summary>
		/// Scheme 0 applies the base texture at once to renderers whose material name starts with
		/// the body material's name. Any other scheme goes through the bundle cache, with local
		/// deciding whether the cached entry is marked to save.
		/// </summary>
		public void PaintHelicopter(Transform rootToPaintFrom, EnhancedHelicopterInfo heliInfo, string name, int paintId, bool local = true, bool tryLoadExternal = false)
		{
			if (heliInfo.BodyRenderer == null || heliInfo.BaseTexture == null)
			{
				Debug.LogError($"PaintHelicopter can't paint helicopter {name} renderer = {heliInfo.BodyRenderer != null} baseTexture = {heliInfo.BaseTexture != null}");
				return;
			}

			if (paintId == 0)
			{
				PaintRenderersRecursive(rootToPaintFrom, heliInfo.BodyRenderer.material.name, heliInfo.BaseTexture);
				return;
			}

			PaintHelicopterRequest phr = new PaintHelicopterRequest
			{
				RootFrom = rootToPaintFrom,
				HeloRenderer = heliInfo.BodyRenderer,
				Model = name,
				PaintScheme = paintId,
				ShouldSave = local
			};

			PaintHelicopter(phr);
		}

		/// <summary>
		/// A cached pair is applied at once; otherwise the coroutine loads it first and applies it
		/// afterwards.
		/// </summary>
		private void PaintHelicopter(PaintHelicopterRequest phr)
		{
			if (PaintBundles.Exists(pb => pb.Model == phr.Model && pb.PaintScheme == phr.PaintScheme))
			{
				ApplyPaintScheme(phr);
				return;
			}

			StartCoroutine(LoadPaintScheme(phr));
		}

		/// <summary>
		/// ShouldSave on a cached entry can only be raised by a request, never lowered.
		/// </summary>
		private void ApplyPaintScheme(PaintHelicopterRequest phr)
		{
			PaintCombination pc = PaintBundles.Find(pb => pb.Model == phr.Model && pb.PaintScheme == phr.PaintScheme);

			if (pc == null)
			{
				Debug.LogError($"ApplyPaintScheme: Cannot apply paint scheme for {phr.Model} {phr.PaintScheme}, PaintCombination not found!");
				return;
			}

			if (phr.ShouldSave)
			{
				pc.ShouldSave = true;
			}

			if (phr.HeloRenderer != null)
			{
				PaintRenderersRecursive(phr.RootFrom, phr.HeloRenderer.material.name, pc.Paint);
			}
			else
			{
				Debug.Log("missing helorenderer " + phr.Model);
			}
		}

		/// <summary>
		/// Depth first over the whole hierarchy. Only MeshRenderer components are checked, and each
		/// material whose name starts with the prefix gets the texture.
		/// </summary>
		public void PaintRenderersRecursive(Transform child, string materialPrefix, Texture paintToApply)
		{
			MeshRenderer rend = child.GetComponent<MeshRenderer>();
			if (rend != null)
			{
				if (rend.material.name.StartsWith(materialPrefix))
				{
					rend.material.mainTexture = paintToApply;
				}
			}

			if (child.childCount > 0)
			{
				foreach (Transform t in child)
				{
					PaintRenderersRecursive(t, materialPrefix, paintToApply);
				}
			}
		}

		/// <summary>
		/// Waits in 0.05 s steps while another load runs, then checks the cache again, because the
		/// earlier load may have fetched the same pair. A bundle already loaded for the same model
		/// is reused; otherwise the bundle is loaded from the path given by the launcher.
		/// </summary>
		private IEnumerator LoadPaintScheme(PaintHelicopterRequest paintHelicopterRequest)
		{
			while (loadingInProgress)
			{
				yield return new WaitForSeconds(0.05f);
			}

			if (PaintBundles.Exists(pb => pb.Model == paintHelicopterRequest.Model && pb.PaintScheme == paintHelicopterRequest.PaintScheme))
			{
				ApplyPaintScheme(paintHelicopterRequest);
				yield break;
			}

			loadingInProgress = true;

			string bundlePath = paintHelicopterRequest.GetPathToPaintSchemeBundle();
			PaintCombination pc = PaintBundles.Find(pb => pb.Model == paintHelicopterRequest.Model);

			AssetBundle bundle = null;
			if (pc != null)
			{
				bundle = pc.Bundle;
			}
			else
			{
				AssetBundleCreateRequest bundleLoad = AssetBundle.LoadFromFileAsync(bundlePath);
				while (!bundleLoad.isDone)
				{
					yield return null;
				}

				bundle = bundleLoad.assetBundle;
			}

			if (bundle == null)
			{
				Debug.LogError("LoadPaintScheme: Unable to resolve asset bundle for PaintScheme " + $"'{paintHelicopterRequest.PaintScheme}' of bundle '{bundlePath}'");

				loadingInProgress = false;
				yield break;
			}

			string paintName = "";

			string[] names = bundle.GetAllAssetNames();
			foreach (var name in names)
			{
				// Drops the extension and requires the name to end in "_" plus the scheme. For
				// scheme 3, "heli_3.png" matches but "heli_13.png" does not.
				if (name.Substring(0, name.LastIndexOf('.')).EndsWith("_" + paintHelicopterRequest.PaintScheme))
				{
					paintName = name;
					break;
				}
			}

			if (paintName == "")
			{
				Debug.LogError("LoadPaintScheme: Cant find texture for PaintScheme " + paintHelicopterRequest.PaintScheme + " in bundle files");
				// Only a bundle loaded by this call is unloaded; a bundle shared with cached
				// schemes stays loaded.
				if (pc == null)
				{
					bundle.Unload(false);
				}

				loadingInProgress = false;
				yield break;
			}

			AssetBundleRequest textureLoading = bundle.LoadAssetAsync(paintName, typeof(Texture));

			while (!textureLoading.isDone)
			{
				yield return null;
			}

			// Adds the pair only if no entry for it exists yet, so the cache never holds two
			// entries for one pair.
			if (!PaintBundles.Exists(pb => pb.Model == paintHelicopterRequest.Model && pb.PaintScheme == paintHelicopterRequest.PaintScheme))
			{
				PaintCombination pa = new PaintCombination
				{
					Model = paintHelicopterRequest.Model,
					PaintScheme = paintHelicopterRequest.PaintScheme,
					Bundle = bundle,
					ShouldSave = paintHelicopterRequest.ShouldSave,
					Paint = (Texture)textureLoading.asset
				};

				PaintBundles.Add(pa);
			}

			// The flag is released before applying, so waiting coroutines can start while this one
			// paints.
			loadingInProgress = false;

			ApplyPaintScheme(paintHelicopterRequest);
		}

		/// <summary>
		/// Removes every cached entry regardless of ShouldSave. Unload(true) also unloads the
		/// assets loaded from each bundle, including textures already applied.
		/// </summary>
		public void UnloadUnusedPaints()
		{
			PaintBundles.RemoveAll(pb =>
			{
				if (pb.Bundle != null)
				{
					pb.Bundle.Unload(true);
				}
				else
				{
					Debug.Log("cannot unload bundle for " + pb.Model + " p " + pb.Paint + " its already unloaded");
				}

				return true;
			});
		}

		/// <summary>
		/// Holds the pending local spawn parameters until a helipad is approved.
		/// </summary>
		private class LoadLocalRequest
		{
			public string name;
			public EnhancedNationTeam team;
			public int armament;

			public LoadLocalRequest(string modelName, EnhancedNationTeam helicopterTeam, int armamentId)
			{
				name = modelName;
				team = helicopterTeam;
				armament = armamentId;
			}
		}

		private class PaintHelicopterRequest
		{
			public Transform RootFrom;
			public Renderer HeloRenderer;
			public string Model;
			public int PaintScheme;
			public bool ShouldSave;

			/// <summary>
			/// The bundle path comes from PhotonLauncher for this model and scheme.
			/// </summary>
			public string GetPathToPaintSchemeBundle()
			{
				return PhotonLauncher.GetInstance().GetPatchToPaint(Model, PaintScheme);
			}
		}

		/// <summary>
		/// One cached paint texture; entries of the same model point to the same Bundle.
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
		/// Loads the given missile type into the scene.
		/// </summary>
		public GameObject LoadSAM(ExitGames.Client.Photon.Hashtable info)
		{
			if (GameSettings.DebugModeBool)
				Debug.Log("load networked SAM!! missile name = " + (string)info["m"]);

			if (SAMmissiles.Count == 0)
				ParseSAM();

			string samName = (string)info["m"];
			Vector3 position = (Vector3)info["p"];
			Vector3 rotation = (Vector3)info["r"];
			var samPrefab = SAMmissiles[samName] as GameObject;

			GameObject sam = samPrefab.Spawn(global::Helper.RocketsRoot, position, Quaternion.Euler(rotation));
			sam.GetComponent<SAMBehaviour>().NetworkLaunch(info);
			return sam;
		}

		/// <summary>
		/// Rebuilds the name map from samArray; two objects with the same name would make Add
		/// throw.
		/// </summary>
		private void ParseSAM()
		{
			SAMmissiles.Clear();

			foreach (var o in samArray)
				SAMmissiles.Add(o.name, o);
		}

		/// <summary>
		/// Unlike LoadSAM, an unknown name logs an error and returns null.
		/// </summary>
		public GameObject GetSAMPrefab(string name)
		{
			if (SAMmissiles.Count == 0)
				ParseSAM();

			if (SAMmissiles.ContainsKey(name))
				return SAMmissiles[name] as GameObject;

			Debug.LogErrorFormat("HelicopterLoader.GetSAMPrefab couldnt find missile '{0}'", name);
			return null;
		}

		/// <summary>
		/// Unparents the camera first, so it is not destroyed together with a helicopter root it
		/// may be attached to. Destroy takes effect at the end of the frame.
		/// </summary>
		public void ClearLoaded()
		{
			if (CameraCenter != null && CameraCenter.transform != null)
			{
				CameraCenter.transform.parent = null;
			}

			foreach (GameObject test in _createdRoots)
			{
				Destroy(test);
			}

			_createdRoots.Clear();
		}


		/// <summary>
		/// Loads the given warrior type into the scene.
		/// </summary>
		public WarriorController[] LoadWarrior(int type, Vector3 dropPoint, Quaternion rotation)
		{
			if (type >= TroopPrefabs.Length)
			{
				Debug.LogError("HelicopterLoader.LoadWarrior type " + type + " of warrior couldnt be found!");
				return null;
			}

			var prefabData = TroopPrefabs[type];
			var warriors = new WarriorController[prefabData.Amount];
			for (int i = 0; i < prefabData.Amount; i++)
			{
				var prefab = prefabData.Prefab;

				var warrior = prefab.Spawn(global::Helper.TroopsRoot, dropPoint, rotation);
				warriors[i] = warrior;
			}

			return warriors;
		}
		
		/// <summary>
		/// Variant 0, a missing list or an index past the end falls back to the base prefab. For
		/// example, with three variants, variant 2 uses Variants[2] and variant 3 uses Prefab;
		/// Variants[0] is never chosen.
		/// </summary>
		public WarriorController LoadSingleWarrior(int type, Vector3 dropPoint, Quaternion rotation, int variant = 0)
		{
			if (type >= TroopPrefabs.Length)
			{
				Debug.LogError("HelicopterLoader.LoadWarrior type " + type + " of warrior couldnt be found!");
				return null;
			}

			var prefab = TroopPrefabs[type].Prefab;
			
			if (variant != 0
				&& TroopPrefabs[type].Variants != null
				&& variant < TroopPrefabs[type].Variants.Count)
			{
				prefab = TroopPrefabs[type].Variants[variant];
			}
			
			var warrior = prefab.Spawn(global::Helper.TroopsRoot, dropPoint, rotation);
			return warrior;
		}

		/// <summary>
		/// Returns 0 instead of failing when the type is out of range.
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

		public void ClearWarriors()
		{
			// Iterates over a copy of the keys. SendMessage uses its default option, which
			// requires a receiver, so an object without a NetworkDeath handler logs an error.
			List<int> removeindexes = new List<int>(airborneLoaded.Keys);

			foreach (int key in removeindexes)
			{
				if (airborneLoaded.ContainsKey(key))
				{
					if (airborneLoaded[key] != null)
					{
						airborneLoaded[key].SendMessage("NetworkDeath");
					}
				}
			}

			airborneLoaded.Clear();
		}

		/// <summary>
		/// Identify the object by its position.
		/// </summary>
		public void RegisterMapObject(GameObject mapObject)
		{
			if (!mapObjects.ContainsKey(mapObject.transform.position))
				mapObjects.Add(mapObject.transform.position, mapObject);
			else
				mapObjects[mapObject.transform.position] = mapObject;
		}

		/// <summary>
		/// Tries to query the map object by its position.
		/// </summary>
		public GameObject FindMapObject(Vector3 pos)
		{
			if (mapObjects.ContainsKey(pos))
				return mapObjects[pos];

			return null;
		}

		/// <summary>
		/// Serializable so it can be set in the inspector; Amount defaults to one warrior per type.
		/// </summary>
		[Serializable]
		private class TroopPrefabData
		{
			public WarriorController Prefab;
			public List<WarriorController> Variants;
			public int Amount = 1;
		}
	}
}
