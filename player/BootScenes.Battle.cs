using System.Collections.Generic;
using System.IO;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Pings;
using CombatHelicopters.WorldCommon.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The offline battles' part of the scenes: GameData and the battle systems on the kept core, the lobby's single-player,
    /// campaign and battle-report screens, and the map and mode scenes that the map bundles list (StreamingAssets/MapBundles,
    /// MapBundles_Missions).
    /// </summary>
    public static partial class BootScenes
    {
        /// <summary>The map scenes the bundles list, by scene name, and whether each is the night variant.</summary>
        private static readonly Dictionary<string, bool> MapScenes = new Dictionary<string, bool> { ["map_tonkin"] = false, ["map_tonkin_night"] = true };

        static partial void RegisterBattleScenes()
        {
            foreach (var map in MapScenes)
                SceneManager.RegisterSceneBuilder(map.Key, () => BuildMap(map.Key, map.Value));
            SceneManager.RegisterSceneBuilder("map_tonkin_sandbox", () => BuildSandboxMode<SandboxMissionMaster>("SandboxMissionMaster"));
            SceneManager.RegisterSceneBuilder("map_tonkin_coin", BuildCoinMode);
            SceneManager.RegisterSceneBuilder("map_tonkin_night_coin", BuildCoinMode);
            SceneManager.RegisterSceneBuilder("map_tonkin_nguyen", BuildNguyenMode);
            SceneManager.RegisterSceneBuilder("map_tonkin_khost", BuildKhostMode);
        }

        static partial void AddBattleParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            foreach (var type in new[] { typeof(EnhancedGUIPlaySingleplayer), typeof(EnhancedGUIPlayCampaign), typeof(EnhancedGUIBattleReport) })
                Fill(Screen(type, screens), 3, screens);
            var singleplayer = screens.GetComponentInChildren<EnhancedGUIPlaySingleplayer>(true);
            Template<GUIInfoProviderMap>(singleplayer.mapInstancePrefab, screens);
            var row = Template<GUIInfoProviderSquadron>(singleplayer.squadrons.squadronInstancePrefab, screens);
            Template<GUIInfoProviderSquadronHelicopter>(row.helicopterInstancePrefab, screens);
            GameSettingsPickers(singleplayer.gameSettings);
            // The campaign's difficulty takes the first three difficulties; its mission list gets the missions' texts.
            var campaign = screens.GetComponentInChildren<EnhancedGUIPlayCampaign>(true);
            campaign.campaignDifficulty.options = Keys("Lobby.GameSettings.Difficulty.", 3);
            campaign.campaignMission.forceNoLocalization = true;
            if (KeptCore) return;

            // GameData's inspector data is the bundle "scenedata"'s GameData prefab; its Awake runs before the start's systems read it.
            var data = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, "scenedata")).assetBundle;
            var gameData = Object.Instantiate((GameObject)data.LoadAssetAsync<GameObject>("GameData").asset, core.transform);
            gameData.name = "GameData";
            foreach (var type in new[] { typeof(EnhancedGUILoading), typeof(ErrorMessage), typeof(AchievementsManager), typeof(PingsManager) })
                Fill(Node(type.Name, core.transform).AddComponent(type), 2, screens);
            Node("Battlefield", core.photonRoot.transform).AddComponent<global::Battlefield>();
        }

        /// <summary>
        /// A game settings panel's pickers, each in its own row (the panel shows a mode's rows), holding their options'
        /// localization keys: difficulty, tasks, timer, hardcore, offline or online, concurrent tasks, day or night, players,
        /// prototypes. They keep the selection the panel gives them (its defaults, a room's settings) rather than take the
        /// first on Awake.
        /// </summary>
        private static void GameSettingsPickers(EnhancedGUIGameSettings settings)
        {
            foreach (var (picker, name, count) in new[]
                     {
                         (settings.optionDifficulty, "Difficulty", 4), (settings.optionTotalTasks, "TotalTasks", 5), (settings.optionObjectiveTimer, "ObjectiveTimer", 4),
                         (settings.optionHardcore, "Hardcore", 2), (settings.optionSingleplayerMode, "SingleplayerMode", 2), (settings.optionConcurrentTasks, "ConcurrentTasks", 3),
                         (settings.optionTimeOfDay, "TimeOfDay", 2), (settings.optionPVEPlayers, "PVEPlayers", 2), (settings.optionPVPPlayers, "PVPPlayers", 3),
                         (settings.optionAllowPrototypes, "AllowPrototypes", 2)
                     })
            {
                picker.transform.SetParent(Node(picker.name + "Row", settings.transform).transform, false);
                picker.options = Keys($"Lobby.GameSettings.{name}.", count);
                SetPrivate(picker, "_autoSelectOnAwake", _ => false);
            }
        }

        // ---- map and mode scenes ----

        /// <summary>A map scene: its descriptor and timer, each team's helipads, the bounds, landing zones, cargo places, a vehicle respawn and its path, the camera and the ground.</summary>
        private static GameObject BuildMap(string name, bool night)
        {
            var map = Node(name);
            var descriptor = map.AddComponent<MapDescriptor>();
            descriptor.levelName = name;
            descriptor.nightMap = night;
            descriptor.timer = 2;
            descriptor.vehiclePrefabs = new GameObject[0];
            descriptor.firstLine = new[] { "LZ_1" };
            descriptor.secondLine = new[] { "LZ_2" };
            descriptor.thirdLine = new[] { "LZ_3" };
            descriptor.fourthLine = new[] { "LZ_4" };
            var enabler = map.AddComponent<MissionMasterEnabler>();
            enabler.enableIfHistoric = new List<GameObject>();
            enabler.enableIfNonhistoric = new List<GameObject>();

            // Team A's base lies south, team B's north, the landing zones between them.
            for (int i = 0; i < 2; i++)
            {
                var red = At(Node("RedHelipad" + i, map.transform), new Vector3(-20 + 40 * i, 0, -800)).AddComponent<BaseHelipad>();
                red.red = true;
                red.blu = false;
                At(Node("BluHelipad" + i, map.transform), new Vector3(-20 + 40 * i, 0, 800)).AddComponent<BaseHelipad>();
            }
            Bounds(map.transform);
            // Each landing zone holds a capture point that soldiers take.
            for (int i = 1; i <= 4; i++)
            {
                var zone = At(Node("LZ_" + i, map.transform), new Vector3(0, 0, -600 + 240 * i));
                zone.AddComponent<LandingZone>();
                At(Node("CapturePoint", zone.transform), zone.transform.position).AddComponent<CapturePoint>();
            }
            At(Node("CargoPlaceA", map.transform), new Vector3(60, 0, -800)).AddComponent<CargoPlace>().team = 1;
            At(Node("CargoPlaceB", map.transform), new Vector3(60, 0, 800)).AddComponent<CargoPlace>().team = 2;
            var respawn = At(Node("VehicleRespawn", map.transform), new Vector3(100, 0, -700)).AddComponent<VehicleRespawn>();
            respawn.team = 1;
            respawn.respawnees = new VehicleRespawn.Respawnee[0];
            var path = Node("Route_1", map.transform);
            for (int i = 0; i < 3; i++) At(Node("Point" + i, path.transform), new Vector3(100, 0, -700 + 200 * i));

            CameraRig(map.transform);
            Node("Ground", map.transform);
            AddMapCombatParts(map);
            AddMapMissionParts(map);
            AddMapCargoParts(map);
            AddMapMortarParts(map);
            AddMapVehicleParts(map);
            return map;
        }

        /// <summary>The kill and warning bounds' corners, 1500 m and 1350 m around the scene's centre.</summary>
        private static void Bounds(Transform parent)
        {
            foreach (var corner in new[] { new Vector3(-1500, 0, -1500), new Vector3(1500, 0, 1500) })
            {
                SetPrivate(At(Node("KillBound", parent), corner).AddComponent<MapBound>(), "Type", _ => MapBound.PointType.Kill);
                SetPrivate(At(Node("WarningBound", parent), corner * 0.9f).AddComponent<MapBound>(), "Type", _ => MapBound.PointType.Warning);
            }
        }

        /// <summary>The battle camera: CameraCenter with its controller, the offset that follows the helicopter, and the camera with its view modes.</summary>
        private static GameObject CameraRig(Transform parent)
        {
            var center = Node(global::CameraController.CameraBaseObjectName, parent);
            center.AddComponent<global::CameraController>();
            var offset = Node("CameraOffset", center.transform);
            offset.transform.localPosition = new Vector3(0, 3, -12);
            offset.AddComponent<CameraBump>();
            var camera = Node("Camera", offset.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            var mode = camera.AddComponent<CameraMode>();
            mode.CameraOffset = offset.transform;
            mode.HUDComponents = new MonoBehaviour[0];
            return camera;
        }

        /// <summary>A training flight from the hangar flies under the aerodrome's own battle camera.</summary>
        static partial void AddAerodromeBattleParts(HangarDescriptor hangar)
        {
            // The camera's aim steers the helicopter, as on a map.
            CameraRig(hangar.transform).AddComponent<CameraAim>();
            // The airfield under the test flight's start positions, solid as a map's ground, and its bounds.
            SolidGround(Node("Ground", hangar.transform));
            Bounds(hangar.transform);
        }

        private static T BuildSandboxMode<T>(string name) where T : SandboxMissionMaster
        {
            var mode = Node(name);
            var master = mode.AddComponent<T>();
            master.mapDescriptor = Object.FindObjectOfType<MapDescriptor>();
            master.unitSpawnRoot = Node("UnitSpawns", mode.transform).transform;
            master.difficultySettings = new[] { MissionMaster.SandboxMissionDifficulty.Easy, MissionMaster.SandboxMissionDifficulty.Medium, MissionMaster.SandboxMissionDifficulty.Hard }
                .Select(d => new MissionMaster.DifficultySetting
                {
                    difficulty = d,
                    playerSide = new MissionMaster.SideLZStartSetting { specificallyCaptured = new List<string>() },
                    enemySide = new MissionMaster.SideLZStartSetting { specificallyCaptured = new List<string>() },
                    units = new[] { 1, 2 }.Select(side => new MissionMaster.SideUnitSetting { side = side, smallPost = Post(), bigPost = Post(), boatPost = Post() }).ToList(),
                    simpleSides = new MissionMaster.SimpleStartSetting
                        { specificallyFriendlyLZs = new List<string> { "LZ_1" }, specificallyEnemyLZs = new List<string> { "LZ_4" }, friendlyCaptured = 1, enemyCaptured = 1 }
                }).ToArray();
            master.TankAttackCompositionForTeam1 = new SandboxMissionMaster.TankAttackComposition();
            master.TankAttackCompositionForTeam2 = new SandboxMissionMaster.TankAttackComposition();
            master.EnemyArtilleryWhenTeam1 = new List<GameObject>();
            master.EnemyArtilleryWhenTeam2 = new List<GameObject>();
            return master;
        }

        /// <summary>A post of no units: the map holds no unit spawns.</summary>
        private static MissionMaster.PostSetup Post() => new MissionMaster.PostSetup { choices = new List<MissionMaster.UnitChoice>() };

        private static void BuildCoinMode()
        {
            var master = BuildSandboxMode<COINMissionMaster>("COINMissionMaster");
            COINMissionMaster.SideComposition Side() => new COINMissionMaster.SideComposition
            {
                downedHeloEntities = new List<GameObject>(), destroyedPatrolEntities = new List<GameObject>(),
                enemyVehicles = new COINMissionMaster.VehicleComposition(), friendlyVehicles = new COINMissionMaster.VehicleComposition()
            };
            master.missionSettings = new COINMissionMaster.COINMissionSettings { whenTeam1 = Side(), whenTeam2 = Side() };
            AddCoinSmokeParts(master);
        }

        /// <summary>
        /// A campaign's mode scene: its historic mission master with each team's standard infantry and vehicles (the map's APC),
        /// and the root that the missions' unit spawns stand under.
        /// </summary>
        private static HistoricMissionMaster BuildHistoricMaster()
        {
            var mode = Node("HistoricMissionMaster");
            var master = mode.AddComponent<HistoricMissionMaster>();
            master.mapDescriptor = Object.FindObjectOfType<MapDescriptor>();
            master.unitSpawnRoot = Node("UnitSpawns", mode.transform).transform;
            var infantry = new MissionMaster.InfantryGroup { rifles = new Vector2(3, 5), mg = new Vector2(0, 1) };
            master.standardInfantry = new List<MissionMaster.InfantryGroup> { infantry, infantry };
            var apc = new MissionMaster.UnitChoice { prefab = MapApc, chance = 1f };
            var vehicles = new MissionMaster.PostSetup { unitAmount = new Vector2(1, 2), choices = new List<MissionMaster.UnitChoice> { apc } };
            master.standardVehicles = new List<MissionMaster.PostSetup> { vehicles, vehicles };
            master.missions = new List<CampaignMission>();
            return master;
        }

        private static GameObject At(GameObject go, Vector3 position)
        {
            go.transform.position = position;
            return go;
        }
    }
}
