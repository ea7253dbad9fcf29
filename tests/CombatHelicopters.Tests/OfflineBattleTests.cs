using System;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.GUI.Lobby;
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
}
