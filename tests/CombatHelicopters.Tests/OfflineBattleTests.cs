using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD.Game;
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
    public void TheFirstNguyenMissionLoadsAndItsScriptStarts() => BootTests.Isolated(GetType(), nameof(NguyenMissionOne));

    [Fact]
    public void LeavingABattleFromTheMenuRestoresTheLobby() => BootTests.Isolated(GetType(), nameof(LeaveBattle));

    [Fact]
    public void TheCampaignScreenStartsTheMissionOfTheChosenOptionPastAnInactiveOne() => BootTests.Isolated(GetType(), nameof(CampaignMissionChoice));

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

    public static void CampaignMissionChoice() => LobbyTests.InOfflineLobby(() =>
    {
        OpenMode(p => p.campaignButton);
        var screen = EnhancedGUIPlayCampaign.Instance;
        Assert.True(screen.rootPanel.IsActive && screen.SelectedCampaign == CampaignType.Nguyen, "the campaign screen was not shown");
        // Nguyen's mission 2 is inactive: the options are missions 1 and 3.
        Assert.Equal(2, screen.campaignMission.options.Length);
        screen.campaignMission.SetSelection(1);
        screen.startButton.onClick.Invoke();
    }, () => PlayerData.HistoricSettings?.mission.num == 3 && PhotonLauncher.Instance.LoadedMapName == "map_tonkin");

    /// <summary>
    /// From the offline lobby: starts a battle with <paramref name="start"/>, closes the loading screen with a key once the
    /// battle has loaded, takes the squad's first helicopter in the chooser, and runs <paramref name="job"/>; fails on any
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
            Assert.True(Until(() =>
            {
                Input.SetKey(KeyCode.Space, frame++ % 2 == 0);
                return IngameHUD.Ref != null && !IngameHUD.Ref.CanScrollWeapons();
            }), "the helicopter chooser did not open: " + string.Join("; ", problems));
            Input.SetKey(KeyCode.Space, false);
            // The chooser's helicopter button hands its helicopter to the launcher.
            PhotonLauncher.Instance.HUDHelicopterChoosen(PlayerData.CurrentSquad.Helicopters[0]);
            Assert.True(Until(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null), "no helicopter spawned: " + string.Join("; ", problems));
            job(problems);
            Assert.Empty(problems);
        });
    }

    /// <summary>Starts the single-player screen's battle, by day or by night.</summary>
    internal static void StartSingleplayer(bool night)
    {
        OpenMode(p => p.singlePlayerButton);
        if (night) EnhancedGUIPlaySingleplayer.Instance.gameSettings.optionTimeOfDay.SetSelection(1);
        EnhancedGUIPlaySingleplayer.Instance.startBattleButton.onClick.Invoke();
    }

    public static void NguyenMissionOne() => InBattle(() =>
    {
        OpenMode(p => p.campaignButton);
        EnhancedGUIPlayCampaign.Instance.startButton.onClick.Invoke();
    }, problems =>
    {
        Assert.Equal(1, PlayerData.HistoricSettings.mission.num);
        Assert.IsType<MissionOneScript>(HistoricMissionMaster.Instance.missions[0]);
        // The mission's clock starts with the local helicopter, and its script runs from then on.
        Assert.True(Boot.RunUntil(() => HistoricMissionMaster.Instance.MissionStartTime > 0 || problems.Count > 0), "the mission did not start");
    });

    public static void LeaveBattle() => InBattle(() => StartSingleplayer(false), problems =>
    {
        // The in-battle menu's quit button.
        CombatHelicopters.GUI.MenuController.Ref.ButtonQuitGame();
        Assert.True(Boot.RunUntil(() => EnhancedLobby.Instance != null && EnhancedLobby.IsHangarLoaded && EnhancedLobby.Instance.lobbyPanel.IsActive
                                        && !EnhancedPreparing.Instance.loadingPanel.IsActive || problems.Count > 0), "the lobby was not restored");
        Assert.Single(UnityEngine.Object.FindObjectsOfType<EnhancedPreparing>());
    });
}
