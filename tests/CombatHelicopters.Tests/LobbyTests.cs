using System;
using System.Linq;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.EnhancedSettings;
using CombatHelicopters.GUI;
using CombatHelicopters.Player;
using Xunit;

/// <summary>The lobby's jobs, reached as a user would once offline play has started.</summary>
[Collection("Engine")]
public class LobbyTests
{
    /// <summary>From the offline lobby, runs <paramref name="job"/> and frames until <paramref name="done"/>; fails on any error logged meanwhile.</summary>
    private static void InOfflineLobby(Action job, Func<bool> done)
    {
        OfflineStart.Ensure();
        var before = OfflineStart.Problems.Count;
        job();
        Assert.True(Boot.RunUntil(() => done() || OfflineStart.Problems.Count > before), "the job did not finish: " + string.Join("; ", OfflineStart.Problems.Skip(before)));
        Assert.Empty(OfflineStart.Problems.Skip(before));
    }

    /// <summary>The lobby's navigation entry of that name (its button and panel).</summary>
    private static EnhancedUINavigationItem Tab(string name) => EnhancedGUILobby.Instance.rootNavigation.Items.First(i => i.Name == name);

    [Fact]
    public void TheLobbyShowsOfflineMode()
    {
        InOfflineLobby(() => { }, () => EnhancedGUILobby.Instance.offlineModeInfo.activeSelf);
    }

    [Fact]
    public void ThePlayScreenOffersTheModesWithoutMultiplayerOffline()
    {
        InOfflineLobby(() => Tab("play").Button.onClick.Invoke(),
            () => Tab("play").Panel.IsActive && EnhancedGUIPlay.Instance.selectModePanel.IsActive && !EnhancedGUIPlay.Instance.multiPlayerRoot.activeSelf);
    }

    [Fact]
    public void TheSettingsOpenFromTheMainMenuAndAreSavedOnClose()
    {
        var settings = (MenuController)null;
        InOfflineLobby(() =>
        {
            EnhancedGUIMainMenu.Instance.gameSettingsButton.onClick.Invoke();
            settings = MenuController.Ref;
            Assert.True(settings.menuOpen && settings.settingsMenu.activeSelf, "the settings were not shown");
            settings.MenuSensivity3DValueStep(0.25f);
            // Closing, as the menu's close does: leave the page, then save.
            settings.ToggleMenuAndMouseLock();
            settings.MenuSettingsClosed();
        }, () => !settings.menuOpen);
        Assert.Equal(settings.sens3DSlider.value, SettingsWorker.GetFloat("Settings.Sensivity3D"));
    }
}
