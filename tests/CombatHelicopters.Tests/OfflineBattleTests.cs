using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HUD.Game.TabMenu;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>The offline battles: a mode chosen in the lobby loads its map and mode scenes, a battle ends and the lobby comes back.</summary>
[Collection("Engine")]
public class OfflineBattleTests
{
    [Fact]
    public void TheSingleplayerScreenOffersTheDayMapWithAnOfflineSquadron() => BootTests.Isolated(GetType(), nameof(SingleplayerScreen));

    [Fact]
    public void TheSandboxMissionLoadsItsMapAndTheChosenHelicopterSpawnsOnItsTeamsPad() => BootTests.Isolated(GetType(), nameof(SandboxMission));

    [Fact]
    public void TheCoinModeLoadsTheNightMap() => BootTests.Isolated(GetType(), nameof(CoinMode));

    [Fact]
    public void ABattleEndsByItsTimerAndTheLobbyShowsTheBattleReport() => BootTests.Isolated(GetType(), nameof(BattleEndsByTimer));

    [Fact]
    public void TheEditorsTestFlightSpawnsTheHelicopterAndItsQuitReturnsToTheEditor() => BootTests.Isolated(GetType(), nameof(TestFlight));

    [Fact]
    public void AMapWhoseBundlesAreMissingShowsTheErrorMessage() => BootTests.Isolated(GetType(), nameof(MissingMap));

    [Fact]
    public void TheMapTestOpensTheMapAndItsPickerSpawnsTheChosenHelicopter() => BootTests.Isolated(GetType(), nameof(MapTest));

    [Fact]
    public void TheMapTestsPickerLocksTheCursorForTheFlightAndTheScoreboardKeepsItLockedOnceClosed() => BootTests.Isolated(GetType(), nameof(MapTestCursor));

    [Fact]
    public void LeavingABattleFromTheMenuRestoresTheLobby() => BootTests.Isolated(GetType(), nameof(LeaveBattle));

    [Fact]
    public void TheCampaignScreenOffersFiveMissionsAndTheChosenOneStartsWithItsTaskOpenAndItsEnemyInItsAreas() => BootTests.Isolated(GetType(), nameof(CampaignMissionChoice));

    /// <summary>Presses a picker's right arrow: its next option.</summary>
    internal static void Next(CombatHelicopters.Enhanced.Common.UI.EnhancedUITextSelection picker) =>
        picker.GetComponent<CombatHelicopters.Enhanced.Common.UI.Selection.EnhancedUISwitch>().rightButton.onClick.Invoke();

    /// <summary>Opens the play tab and one of its mode buttons, as a user would.</summary>
    internal static void OpenMode(Func<EnhancedGUIPlay, UnityEngine.UI.Button> button)
    {
        LobbyTests.Tab("play").Button.onClick.Invoke();
        button(EnhancedGUIPlay.Instance).onClick.Invoke();
    }

    public static void SingleplayerScreen() => LobbyTests.InOfflineLobby(() => OpenMode(p => p.singlePlayerButton), () =>
    {
        var screen = EnhancedGUIPlaySingleplayer.Instance;
        return screen.rootPanel.IsActive && screen.SelectedMap.MapName == "map_tonkin" && screen.squadrons.HasSquadronSelected() && screen.startBattleButton.interactable;
    });

    /// <summary>
    /// Nguyen's five missions are offered with their titles; the second option is its second mission: the briefing names it,
    /// its script is the mode scene's one active mission, the chooser offers its H-19, its first task is open with the
    /// enemy's soldiers in the mission's control areas, and a minute of it runs without an error.
    /// </summary>
    public static void CampaignMissionChoice() => InBattle(() =>
    {
        OpenMode(p => p.campaignButton);
        var screen = EnhancedGUIPlayCampaign.Instance;
        Assert.True(screen.rootPanel.IsActive && screen.SelectedCampaign == CampaignType.Nguyen, "the campaign screen was not shown");
        Assert.Equal(new[] { "No1", "No2", "No3", "No4", "No5" }, screen.campaignMission.options.Select(o => o.Split(' ')[0]));
        Assert.DoesNotContain(screen.campaignMission.options, o => o.Contains("tr_err", StringComparison.OrdinalIgnoreCase));
        Next(screen.campaignMission);
        Assert.EndsWith("No2 Armor ahead", screen.campaignBriefingHeader.text);
        Assert.Equal("Stop the enemy armor before it reaches the base.", screen.campaignBriefingDescription.text);
        ShowsNoMissingKey(screen);
        screen.startButton.onClick.Invoke();
    }, problems =>
    {
        Assert.Equal(2, PlayerData.HistoricSettings.mission.num);
        Assert.Equal("map_tonkin", PhotonLauncher.Instance.LoadedMapName);
        var master = HistoricMissionMaster.Instance;
        Assert.IsType<MissionTwoScript>(Assert.Single(master.missions, m => m.gameObject.activeSelf));
        Assert.Equal(new[] { "H-19" }, CombatTests.ChooserRows().Select(r => r.name));
        Assert.Equal("H-19", PhotonLauncher.Instance.CurrentLocalHelicopter.GetModelName());
        Assert.True(Boot.RunUntil(() => TaskHUD.Instance.taskRoot.childCount > 0 || problems.Count > 0), "no task was given");
        Assert.NotEqual("Done", TaskStatus(TaskHUD.Instance.taskRoot.GetChild(0)));
        Assert.Contains(master.missionControlAreas, a => Battlefield.GetSoldiersInRange(master.EnemyTeam, a.transform.position, a.controlRadius).Count > 0);
        ShowsNoMissingKey(IngameHUD.Ref);
        Boot.RunUntil(() => problems.Count > 0);
    });

    /// <summary>What a HUD task row's timer shows: the time left, or the task's end ("Done", "Failed").</summary>
    internal static string TaskStatus(Transform row) => row.Find("Task/TimePanel/Time").GetComponent<TMPro.TMP_Text>().text;

    /// <summary>
    /// From the offline lobby: starts a battle with <paramref name="start"/>, closes the loading screen with a key once the
    /// battle has loaded, presses the chooser's first helicopter, and runs <paramref name="job"/>; fails on any
    /// logged error.
    /// </summary>
    internal static void InBattle(Action start, Action<List<string>> job)
    {
        BootTests.FromMainMenu(problems =>
        {
            bool Until(Func<bool> done) => Boot.RunUntil(() => done() || problems.Count > 0) && problems.Count == 0;
            Boot.PressOffline();
            Assert.True(Until(() => Boot.LocalPlayStarted), "local play did not start: " + string.Join("; ", problems));
            start();
            var frame = 0;
            IEnumerable<Transform> Rows() => IngameHUD.Ref.GetComponentsInChildren<SquadHUD>(true).Single().squadList.Cast<Transform>();
            Assert.True(Until(() =>
            {
                Input.SetKey(KeyCode.Space, frame++ % 2 == 0);
                return IngameHUD.Ref != null && !IngameHUD.Ref.CanScrollWeapons() && Rows().Any();
            }), "the helicopter chooser did not open: " + string.Join("; ", problems));
            Input.SetKey(KeyCode.Space, false);
            Rows().First().Find("Base/Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(Until(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null), "no helicopter spawned: " + string.Join("; ", problems));
            job(problems);
            Assert.Empty(problems);
        });
    }

    /// <summary>Starts the single-player screen's battle, by day or by night.</summary>
    internal static void StartSingleplayer(bool night)
    {
        OpenMode(p => p.singlePlayerButton);
        if (night) Next(EnhancedGUIPlaySingleplayer.Instance.gameSettings.optionTimeOfDay);
        EnhancedGUIPlaySingleplayer.Instance.startBattleButton.onClick.Invoke();
    }

    /// <summary>The screen opens on difficulty 2 and 2 concurrent tasks; one press of each right arrow makes them 3.</summary>
    public static void SandboxMission() => InBattle(() =>
    {
        OpenMode(p => p.singlePlayerButton);
        var settings = EnhancedGUIPlaySingleplayer.Instance.gameSettings;
        Next(settings.optionDifficulty);
        Next(settings.optionConcurrentTasks);
        EnhancedGUIPlaySingleplayer.Instance.startBattleButton.onClick.Invoke();
    }, problems =>
    {
        Assert.Equal("map_tonkin", PhotonLauncher.Instance.LoadedMapName);
        // Difficulty 3 loses after five failed tasks; three tasks run at once.
        Assert.Equal(5, SandboxMissionMaster.Instance.MissionsToLose);
        Assert.True(Boot.RunUntil(() => SandboxMissionMaster.Instance.GetAllMissionsForNetwork().Count >= 3 || problems.Count > 0), "three tasks were not given");
        Assert.Equal(3, SandboxMissionMaster.Instance.GetAllMissionsForNetwork().Count);
        Assert.True(Boot.RunUntil(() => SandboxMissionMaster.Instance.GetAllMissionsForNetwork().Count > 0 || problems.Count > 0), "no task was generated");
        var heli = PhotonLauncher.Instance.CurrentLocalHelicopter;
        Assert.Contains(BaseHelipad.redHelipads, pad => Vector3.Distance(new Vector3(pad.x, heli.transform.position.y, pad.z), heli.transform.position) < 1f);
        // In local mode the local player's actor is the starter's local id.
        var starter = PhotonLauncher.Starter;
        Assert.Same(heli, starter.GetHelicopterByID(starter.LocalPlayerId()));
        Assert.True(starter.IsInOurTeam(starter.LocalPlayerId()));
    });

    public static void CoinMode() => InBattle(() => StartSingleplayer(true), problems =>
    {
        Assert.Equal("map_tonkin_night", PhotonLauncher.Instance.LoadedMapName);
        Assert.IsType<COINMissionMaster>(SandboxMissionMaster.Instance);
        Assert.True(Boot.RunUntil(() => SandboxMissionMaster.Instance.GetAllMissionsForNetwork().Count > 0 || problems.Count > 0), "no task was generated");
    });

    /// <summary>The battle's screens show no missing localization key: the single-player screen, the HUD's task rows and the report.</summary>
    public static void BattleEndsByTimer() => InBattle(() =>
    {
        OpenMode(p => p.singlePlayerButton);
        ShowsNoMissingKey(EnhancedGUIPlaySingleplayer.Instance);
        EnhancedGUIPlaySingleplayer.Instance.startBattleButton.onClick.Invoke();
    }, problems =>
    {
        Assert.True(Boot.RunUntil(() => TaskHUD.Instance.taskRoot.childCount > 0 || problems.Count > 0), "no task row was shown");
        ShowsNoMissingKey(IngameHUD.Ref);
        bool ReportShown() => EnhancedGUIBattleReport.Instance != null && EnhancedGUIBattleReport.Instance.reportPanel.IsActive;
        for (int i = 0; i < 5 && !ReportShown() && problems.Count == 0; i++) Boot.RunUntil(() => ReportShown() || problems.Count > 0);
        Assert.True(ReportShown(), "the battle report was not shown: " + string.Join("; ", problems));
        ShowsNoMissingKey(EnhancedGUIBattleReport.Instance);
    });

    private static void ShowsNoMissingKey(Component screen) => Assert.DoesNotContain(
        screen.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).Concat(screen.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text)),
        text => text != null && text.Contains("tr_err", StringComparison.OrdinalIgnoreCase));

    /// <summary>The menu key opens the in-battle menu, and its quit button (the battle's, or the test flight's) leaves.</summary>
    internal static void QuitBattleFromMenu(bool testFlight = false)
    {
        Input.SetKey(KeyCode.Escape, true);
        EngineLoop.RunFrames(1);
        Input.SetKey(KeyCode.Escape, false);
        var menu = CombatHelicopters.GUI.MenuController.Ref;
        var quit = testFlight ? menu.MainMenuButtonQuitTraining : menu.MainMenuButtonQuitCombat;
        Assert.True(Boot.RunUntil(() => quit.gameObject.activeInHierarchy), "the menu did not offer to quit");
        quit.onClick.Invoke();
    }

    public static void LeaveBattle() => InBattle(() => StartSingleplayer(false), problems =>
    {
        var coreParts = EnhancedPreparing.Instance.transform.childCount;
        QuitBattleFromMenu();
        Assert.True(Boot.RunUntil(() => EnhancedLobby.Instance != null && EnhancedLobby.IsHangarLoaded && EnhancedLobby.Instance.lobbyPanel.IsActive
                                        && !EnhancedPreparing.Instance.loadingPanel.IsActive || problems.Count > 0), "the lobby was not restored");
        // The reloaded lobby scene built only its own part: one core, with the parts it had.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<EnhancedPreparing>());
        Assert.Equal(coreParts, EnhancedPreparing.Instance.transform.childCount);
    });

    /// <summary>
    /// The squadron editor's test flight of the current squad's first helicopter, and the menu's quit. The game keeps
    /// statistics only for a room's players, and a training flight joins no room: its sortie and its end are logged
    /// as errors by the game itself, and are the only errors let through.
    /// </summary>
    public static void TestFlight()
    {
        var editor = (EnhancedGUIEditor)null;
        BootTests.FromMainMenu(problems =>
        {
            Debug.Logged += (text, type) => { if (text.Contains("CombatStatistics.PlayerSortie(id=1") || text.Contains("CombatStatistics.PlayerDead(id=1)")) problems.Remove(text); };
            Boot.PressOffline();
            Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted), "local play did not start");
            editor = EnhancedGUIEditor.Instance;
            LobbyTests.Tab("squadrons").Button.onClick.Invoke();
            EnhancedGUISquadrons.Instance.squadronInstanceContent.GetComponentsInChildren<GUIInfoProviderSquadron>()
                .Single(r => r.SquadronData.Name == PlayerData.CurrentSquad.Name).editButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
            var card = editor.squadronHelicopterContent.GetComponentsInChildren<EnhancedGUIEditorHelicopter>().First();
            card.modifyTestFlightButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null && IngameHUD.Ref.LocalHelicopter == PhotonLauncher.Instance.CurrentLocalHelicopter
                                            || problems.Count > 0), "no helicopter spawned: " + string.Join("; ", problems));
            var heli = PhotonLauncher.Instance.CurrentLocalHelicopter;
            Assert.Equal(card.HelicopterInfo.name, heli.GetModelName());
            // It stands on the aerodrome's ground, climbs and flies forward under the user's axes.
            var start = heli.transform.position;
            EngineLoop.RunFrames(100);
            Assert.True(heli.transform.position.y > start.y - 1f, "the helicopter fell from its start: " + heli.transform.position);
            Input.SetAxis("Climb", 1f);
            Assert.True(Boot.RunUntil(() => heli.transform.position.y > start.y + 50f || problems.Count > 0), "the helicopter did not climb: " + string.Join("; ", problems));
            Input.SetAxis("Climb", 0f);
            Input.SetAxis("Move", 1f);
            Assert.True(Boot.RunUntil(() => Vector3.Dot(heli.transform.position - start, heli.transform.forward) > 100f || problems.Count > 0), "the helicopter did not fly forward");
            Assert.True(heli.GetHeliData().position.GetForwardSpeed() > 20f && !heli.IsDead());
            Input.SetAxis("Move", 0f);
            // The menu key opens the menu, and its quit button ends the flight.
            QuitBattleFromMenu(testFlight: true);
            Assert.True(Boot.RunUntil(() => !PhotonLauncher.Instance.IsTrainingFlight() && PhotonLauncher.Instance.CurrentLocalHelicopter == null && editor.editorPanel.IsActive
                                            && EnhancedGUILobby.Instance.lobbyRoot.IsActive || problems.Count > 0), "the test flight did not end");
            Assert.Empty(problems);
        });
    }

    /// <summary>
    /// The developer's map test, as `player -- map map_tonkin` runs it: the map scene opened directly, its LocalLauncher's
    /// picker clicked for team A. As in a test flight, no room is joined, so the sortie's statistics error is let through.
    /// </summary>
    public static void MapTest() => BootTests.FromMainMenu(problems =>
    {
        Debug.Logged += (text, type) => { if (text.Contains("CombatStatistics.PlayerSortie(id=1")) problems.Remove(text); };
        BootScenes.OpenMapTest("map_tonkin");
        Assert.True(Boot.RunUntil(() => LocalLauncher.Ref != null || problems.Count > 0), "the map test did not start: " + string.Join("; ", problems));
        GUI.Click("Ka-15");
        Assert.True(Boot.RunUntil(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null || problems.Count > 0), "no helicopter spawned: " + string.Join("; ", problems));
        var heli = PhotonLauncher.Instance.CurrentLocalHelicopter;
        Assert.Equal("Ka-15", heli.GetModelName());
        Assert.Contains(BaseHelipad.redHelipads, pad => Vector3.Distance(new Vector3(pad.x, heli.transform.position.y, pad.z), heli.transform.position) < 1f);
        Assert.Empty(problems);
    });

    /// <summary>The map test's picker asks for the cursor lock; the scoreboard frees the cursor while open and locks it again once closed.</summary>
    public static void MapTestCursor() => BootTests.FromMainMenu(problems =>
    {
        BootScenes.OpenMapTest("map_tonkin");
        Assert.True(Boot.RunUntil(() => LocalLauncher.Ref != null || problems.Count > 0), "the map test did not start: " + string.Join("; ", problems));
        GUI.Click("Ka-15");
        Assert.True(Boot.RunUntil(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null || problems.Count > 0), "no helicopter spawned: " + string.Join("; ", problems));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Input.SetAxis("Show Teams", 1f);
        EngineLoop.RunFrames(2);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Input.SetAxis("Show Teams", 0f);
        EngineLoop.RunFrames(2);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    });

    /// <summary>A map with no bundles: LoadMap logs its error and the error message shows it.</summary>
    public static void MissingMap() => BootTests.FromMainMenu(problems =>
    {
        Boot.PressOffline();
        Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted), "local play did not start");
        // As the single-player screen starts a battle, on a map no bundle holds.
        PlayerData.UseSandboxSettings(new PlayerData.SandboxMissionSettings { Map = "map_missing", Mission = "sandbox", NationTeam = EnhancedNationTeam.TeamA, Difficulty = 2 });
        PhotonLauncher.Instance.LoadSinglePlayerMap("map_missing", "sandbox", new List<int> { 1 }, true);
        Assert.True(Boot.RunUntil(() => ErrorMessage.Instance.gameObject.activeSelf), "the error message was not shown");
        // The load goes on to the room and completes, the error message still shown.
        Assert.True(Boot.RunUntil(() => PhotonLauncher.Instance.IsInRoom()), "the load did not go on to the room");
        Assert.Contains("Game was unable to load asset bundles for target map.", ErrorMessage.Instance.GetComponentsInChildren<UnityEngine.UI.Text>(true).Single().text);
        Assert.All(problems, p => Assert.Contains("Game was unable to load asset bundles for target map.", p));
    });
}
