using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.Common.UI.Selection;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.GUI;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JEM.Unity.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The host's part of the start: registers the scenes the boot loads (Entry, Lobby, Aerodrome), each built from the
    /// game's own components with their inspector fields set to blank placeholders (empty objects, texts, buttons).
    /// </summary>
    public static partial class BootScenes
    {
        /// <summary>The loading and status texts of the boot screens, to show what a user would read.</summary>
        public static readonly List<TMP_Text> StatusTexts = new List<TMP_Text>();

        /// <summary>Points the engine at the game's data (002_CombatHelicopters, its StreamingAssets) and a temporary folder, and registers the scenes.</summary>
        public static void Register()
        {
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "002_CombatHelicopters", "StreamingAssets")))
                root = Path.GetDirectoryName(root) ?? throw new DirectoryNotFoundException("002_CombatHelicopters/StreamingAssets");
            Application.dataPath = Path.Combine(root, "002_CombatHelicopters");
            // A fresh profile each start (one folder a process): the saved settings and squads of an earlier run are not read.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "combat-helicopters-player-" + Environment.ProcessId);
            if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
            StatusTexts.Clear();
            SceneManager.RegisterSceneBuilder(EnhancedEntry.EntrySceneName, BuildEntry);
            SceneManager.RegisterSceneBuilder(EnhancedEntry.SceneName, BuildLobby);
            SceneManager.RegisterSceneBuilder("Aerodrome", BuildAerodrome);
            RegisterBattleScenes();
            RegisterPvpScenes();
        }

        // The parts of the scenes that each group of jobs needs, in their own files (BootScenes.*.cs).
        static partial void RegisterBattleScenes();
        static partial void RegisterPvpScenes();
        static partial void AddHangarParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddSettingsParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddBattleParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddOnlineParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddOnlinePlayParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddCombatParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        /// <summary>The in-battle objects of a map scene (ground units, their targets), called by the map scene's builder.</summary>
        static partial void AddMapCombatParts(GameObject map);
        /// <summary>The mission's own objects of a map scene (troops, cargo, mortars, vehicles, fly-bys), after its combat parts.</summary>
        static partial void AddMapMissionParts(GameObject map);
        static partial void AddMissionParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddCargoParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddMortarParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens);
        static partial void AddMapCargoParts(GameObject map);
        static partial void AddMapMortarParts(GameObject map);
        static partial void AddMapVehicleParts(GameObject map);
        /// <summary>The unit spawns of the counter-insurgency mode, under its master's spawn root.</summary>
        static partial void AddCoinSmokeParts(COINMissionMaster master);
        static partial void AddAerodromeParts(HangarDescriptor hangar);
        /// <summary>The aerodrome's objects that a training flight reads (its camera).</summary>
        static partial void AddAerodromeBattleParts(HangarDescriptor hangar);

        private static void BuildEntry()
        {
            var entry = Node("Entry").AddComponent<EnhancedEntry>();
            entry.loadingScreen = Panel("LoadingScreen", entry);
            entry.loadingScreenText = Status("LoadingText", entry.loadingScreen);
        }

        /// <summary>True while a lobby reloaded after a battle is built around the kept core: a hook adds only its lobby part then.</summary>
        private static bool KeptCore;

        private static void BuildLobby()
        {
            // The core lives on (DontDestroyOnLoad) with the systems; the lobby object is kept into the aerodrome with the menus.
            // A lobby reloaded after a battle builds only the lobby's part around the kept core.
            KeptCore = EnhancedPreparing.Instance != null;
            var core = KeptCore ? EnhancedPreparing.Instance : BuildCore();
            var lobby = Node("Lobby").AddComponent<EnhancedLobby>();
            lobby.loginPanel = Panel("Login", lobby);
            lobby.lobbyPanel = Panel("LobbyPanel", lobby);
            lobby.disconnectedInfo = Panel("Disconnected", lobby);
            lobby.disconnectedInfoContinue = Button("Continue", lobby.disconnectedInfo);
            lobby.aerodromeMask = Panel("AerodromeMask", lobby);

            var camera = Node("AerodromeCamera", lobby.transform).AddComponent<EnhancedAerodromeCamera>();
            camera.lobbyCameraReference = Node("LobbyCamera", camera.transform).AddComponent<Camera>();
            SetPrivate(camera, "curtain", _ => Node("Curtain", camera.transform).AddComponent<CanvasGroup>());

            var menu = Node("MainMenu", lobby.transform).AddComponent<EnhancedGUIMainMenu>();
            menu.rootPanel = Panel("Root", menu);
            menu.gamePlayOffline = Button("PlayOffline", menu.rootPanel);
            menu.gamePlayOnline = Button("PlayOnline", menu.rootPanel);
            menu.gameSettingsButton = Button("Settings", menu.rootPanel);
            menu.gameExitButton = Button("Exit", menu.rootPanel);
            menu.serverServerRoot = Panel("Servers", menu.rootPanel);
            menu.selectServerPanel = Panel("SelectServer", menu.serverServerRoot);
            menu.selectServerContent = Node("Content", menu.selectServerPanel.transform).AddComponent<RectTransform>();
            menu.selectServerPrefab = Node("Server", menu.selectServerPanel.transform);
            menu.loadingServersPanel = Panel("LoadingServers", menu.serverServerRoot);
            menu.loadingServersFailedPanel = Panel("LoadingServersFailed", menu.serverServerRoot);
            menu.loadingServersRetryButton = Button("Retry", menu.loadingServersFailedPanel);
            menu.socialLinksRoot = Node("SocialLinks", menu.rootPanel.transform);

            var master = Node("Master", lobby.transform).AddComponent<EnhancedMaster>();
            master.masterStartingPanel = Panel("Starting", master);
            master.masterStartingText = Status("StartingText", master.masterStartingPanel);
            master.masterStartingLoadingPanel = Panel("Loading", master.masterStartingPanel);
            master.masterStartingFailedPanel = Panel("Failed", master.masterStartingPanel);
            master.masterStartingFailedButton = Button("Retry", master.masterStartingFailedPanel);
            master.finishingUpBackground = Panel("FinishingUpBackground", master);
            master.finishingUpForeground = Panel("FinishingUpForeground", master);

            var screens = BuildLobbyScreens(lobby, core.photonRoot);
            AddHangarParts(core, lobby, screens);
            AddSettingsParts(core, lobby, screens);
            AddBattleParts(core, lobby, screens);
            AddOnlineParts(core, lobby, screens);
            AddCombatParts(core, lobby, screens);
            AddOnlinePlayParts(core, lobby, screens);
            AddMissionParts(core, lobby, screens);
            AddCargoParts(core, lobby, screens);
            AddMortarParts(core, lobby, screens);
        }

        private static EnhancedPreparing BuildCore()
        {
            var core = Node("Core").AddComponent<EnhancedPreparing>();
            core.loadingPanel = Panel("Loading", core);
            core.loadingStatus = Status("LoadingStatus", core.loadingPanel);
            core.fatalQuitContinuePanel = Panel("FatalQuit", core);
            core.fatalQuitButton = Button("Quit", core.fatalQuitContinuePanel);
            core.photonRoot = Node("PhotonRoot", core.transform);
            core.photonRoot.SetActive(false);
            var launcher = core.photonRoot.AddComponent<PhotonLauncher>();
            launcher.CursorTipHUD = Node("CursorTip", launcher.transform);
            // The build/ping/FPS label that F9 shows and hides (its Text comes with it).
            launcher.DebugInfo = Node("DebugInfo", launcher.transform).AddComponent<DebugInfo>();
            core.photonRoot.AddComponent<RoundData>().enabled = false;

            Node("AerodromeLoader", core.transform).AddComponent<EnhancedAerodromeLoader>();
            Node("Progress", core.transform).AddComponent<ProgressManager>();
            var awards = Node("Awards", core.transform).AddComponent<AwardsManager>();
            // The award tables are blank (their entries are the scene's data).
            awards.Ranks = ScriptableObject.CreateInstance<Awards>();
            awards.Strips = ScriptableObject.CreateInstance<Awards>();
            awards.Medals = ScriptableObject.CreateInstance<Awards>();
            awards.LifetimeAchievements = ScriptableObject.CreateInstance<Awards>();
            Node("PlayersProfiles", core.transform).AddComponent<PlayersProfilesManager>();
            var loader = Node("HelicopterLoader", core.transform).AddComponent<HelicopterLoader>();
            SetPrivate(loader, "TroopPrefabs", t => Blanks(t.GetElementType(), 4));
            loader.gameObject.AddComponent<HangarHUD>();
            var audio = Node("Audio", core.transform).AddComponent<EnhancedAudio>();
            audio.UIAudioSource = audio.gameObject.AddComponent<AudioSource>();
            Node("BackgroundStreaming", core.transform).AddComponent<EnhancedBackgroundStreaming>();
            Node("Highlights", core.transform).AddComponent<GeforceHighlightsManager>();
            Node("ServerList", core.transform).AddComponent<EnhancedServerList>();

            var platform = Node("Platform", core.transform).AddComponent<EnhancedPlatform>();
            platform.authorizingPanel = Panel("Authorizing", platform);
            platform.authorizingText = Status("AuthorizingText", platform.authorizingPanel);
            platform.authorizationLoadingAnimation = Panel("Loading", platform.authorizingPanel);
            platform.authorizationFailedPanel = Panel("Failed", platform.authorizingPanel);
            platform.authorizationFailedButton = Button("Quit", platform.authorizationFailedPanel);

            // Leaving a battle restores the lobby from the core, as the lobby itself unloads with the map.
            var restoring = Node("Restoring", core.transform).AddComponent<EnhancedLobbyRestoring>();
            restoring.lobbyRestoringScreen = Panel("RestoringScreen", restoring);
            restoring.lobbyPostRestoringScreen = Panel("PostRestoringScreen", restoring);
            return core;
        }

        /// <summary>
        /// The lobby's screens (navigation, play, squadrons, profile, factory, quit to the main menu, and the settings menu),
        /// their inspector fields filled with blanks as the scene file would hold them.
        /// </summary>
        private static GameObject BuildLobbyScreens(EnhancedLobby lobby, GameObject photonRoot)
        {
            var screens = Node("Screens", lobby.transform);
            Node("EventSystem", screens.transform).AddComponent<UnityEngine.EventSystems.EventSystem>();
            var gui = Screen<EnhancedGUILobby>(screens);
            gui.rootNavigation = Node("Navigation", gui.transform).AddComponent<EnhancedUINavigation>();
            gui.rootNavigation.Items = new[] { "start", "play", "squadrons", "profile", "factory" }.Select(name =>
                new EnhancedUINavigationItem { Name = name, Button = Button(name, gui.rootNavigation), Panel = Panel(name + "Panel", gui) }).ToArray();
            foreach (var type in new[]
                     {
                         typeof(EnhancedGUIPlay), typeof(EnhancedGUIPlayBrowser), typeof(EnhancedGUIPlayMultiplayerLobby), typeof(EnhancedGUIExpandBySocial),
                         typeof(EnhancedGUISquadrons), typeof(EnhancedGUIProfile), typeof(EnhancedGUIFactory), typeof(EnhancedGUIQuitToMainMenu)
                     })
                Screen(type, screens);
            // The settings menu starts with the Photon root, which it looks up by name (a kept core has it already).
            if (!KeptCore)
            {
                var settings = Screen<MenuController>(photonRoot);
                Fill(settings, 3, screens);
                // The settings page starts hidden (its pickers' options are in BootScenes.Settings.cs).
                settings.settingsMenu.SetActive(false);
            }
            foreach (var screen in screens.GetComponentsInChildren<MonoBehaviour>(true)) Fill(screen, 3, screens);
            // The squadron filters (all, then each nation or generation) and the new squadron's nation and generation hold
            // their options' localization keys.
            var squadrons = screens.GetComponentInChildren<EnhancedGUISquadrons>(true);
            squadrons.squadronNationFilter.options = Keys("Lobby.Squad.NationFilter.", 3);
            squadrons.squadronGenerationFilter.options = GenerationFilterOptions;
            squadrons.squadronAddNewNation.options = new[] { "Lobby.Squad.NationFilter.1", "Lobby.Squad.NationFilter.2" };
            squadrons.squadronAddNewGeneration.options = GenerationFilterOptions.Skip(1).ToArray();
            // The infantry counts are looked up by name, 0 to 3.
            for (int i = 0; i < 4; i++) Node(i.ToString(), squadrons.infantryAmountRoot).AddComponent<TextMeshProUGUI>();
            // A squadron row and its helicopter cells are templates holding their info providers.
            var row = Template<GUIInfoProviderSquadron>(squadrons.squadronInstancePrefab, screens);
            Template<GUIInfoProviderSquadronHelicopter>(row.helicopterInstancePrefab, screens);
            return screens;
        }

        /// <summary>The localization keys <paramref name="prefix"/>0 to <paramref name="prefix"/>(count - 1), a picker's options.</summary>
        private static string[] Keys(string prefix, int count) => Enumerable.Range(0, count).Select(i => prefix + i).ToArray();

        /// <summary>A generation filter's options: all generations, then generations 1 to 4.</summary>
        private static string[] GenerationFilterOptions => new[] { "Lobby.Squad.GenerationFilter.All" }.Concat(Keys("Generation.", 5).Skip(1)).ToArray();

        private static T Template<T>(GameObject prefab, GameObject screens) where T : Component
        {
            prefab.SetActive(false);
            var component = prefab.AddComponent<T>();
            Fill(component, 2, screens);
            return component;
        }

        private static bool IsSingleton(Type type) =>
            type != null && (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(JEM.Unity.Common.JEMSingletonBehaviour<>) || IsSingleton(type.BaseType));

        private static T Screen<T>(GameObject parent) where T : Component => (T)Screen(typeof(T), parent);

        private static Component Screen(Type type, GameObject parent) => Node(type.Name, parent.transform).AddComponent(type);

        /// <summary>Gives each empty inspector field of the game's own component a blank: an object, a component on a child, an empty list.</summary>
        private static void Fill(Component target, int depth, GameObject screens)
        {
            for (var type = target.GetType(); type != null && type.Assembly == typeof(EnhancedLobby).Assembly; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(target) != null) continue;
                    var t = f.FieldType;
                    object value = null;
                    if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                    else if (t == typeof(GameObject)) value = Node(f.Name, target.transform);
                    else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && depth > 0)
                    {
                        // A singleton screen is the one object of its kind; other fields get their own blank.
                        var existing = screens.GetComponentsInChildren<Component>(true).FirstOrDefault(c => t.IsInstanceOfType(c) && IsSingleton(t));
                        value = existing ?? Node(f.Name, target.transform).AddComponent(t);
                        if (existing == null) Fill((Component)value, depth - 1, screens);
                        // A picker's switch, added with it, holds its arrow buttons and their animators.
                        if (existing == null && ((Component)value).GetComponent<EnhancedUISwitch>() is EnhancedUISwitch arrows) Fill(arrows, 1, screens);
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(t) && !t.IsAbstract && !typeof(Component).IsAssignableFrom(t)
                             && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        value = Activator.CreateInstance(t, true);
                    if (value != null) f.SetValue(target, value);
                }
        }

        private static void BuildAerodrome()
        {
            var hangar = Node("Hangar").AddComponent<HangarDescriptor>();
            hangar.SquadCamera = Node("SquadCamera", hangar.transform);
            hangar.SingleCamera = Node("SingleCamera", hangar.transform);
            hangar.PlayCamera = Node("PlayCamera", hangar.transform);
            hangar.DefaultCamera = Node("DefaultCamera", hangar.transform);
            hangar.SquadPosition = new[] { 1, 2, 3 }.Select(i => Node("SquadPosition" + i, hangar.transform).transform).ToArray();
            hangar.EnableWhenSoviet = new GameObject[0];
            hangar.EnableWhenUS = new GameObject[0];
            AddAerodromeParts(hangar);
            AddAerodromeBattleParts(hangar);
        }

        // ---- placeholders ----

        private static GameObject Node(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        private static UIFadeAnimation Panel(string name, Component parent) =>
            Node(name, parent.transform).AddComponent<UIFadeAnimation>();

        private static TextMeshProUGUI Status(string name, Component parent)
        {
            var text = Node(name, parent.transform).AddComponent<TextMeshProUGUI>();
            StatusTexts.Add(text);
            return text;
        }

        /// <summary>Sets a private inspector field, as the scene file would.</summary>
        private static void SetPrivate(Component target, string field, Func<Type, object> value)
        {
            var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
            f.SetValue(target, value(f.FieldType));
        }

        /// <summary>An inspector array of blank entries.</summary>
        private static Array Blanks(Type type, int count)
        {
            var array = Array.CreateInstance(type, count);
            for (int i = 0; i < count; i++) array.SetValue(Activator.CreateInstance(type, true), i);
            return array;
        }

        private static Button Button(string name, Component parent) => Node(name, parent.transform).AddComponent<Button>();
    }
}
