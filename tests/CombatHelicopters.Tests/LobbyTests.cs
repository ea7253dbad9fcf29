using System;
using System.Linq;
using CombatHelicopters.Enhanced;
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
    /// <summary>
    /// Each test runs in isolation, naming its static body by nameof so the name follows any
    /// rename.
    /// </summary>
    [Fact]
    public void TheLobbyShowsOfflineMode() => BootTests.Isolated(GetType(), nameof(OfflineMode));

    [Fact]
    public void ThePlayTabOffersTheModesWithoutMultiplayerOfflineAndLeadsBack() => BootTests.Isolated(GetType(), nameof(PlayTab));

    [Fact]
    public void TheFactoryTabShowsTheFactory() => BootTests.Isolated(GetType(), nameof(FactoryTab));

    [Fact]
    public void QuittingToTheMainMenuAndPressingOfflineBringsTheLobbyBack() => BootTests.Isolated(GetType(), nameof(QuitToMainMenu));

    [Fact]
    public void TheSettingsOpenFromTheMainMenuAndAreSavedOnClose() => BootTests.Isolated(GetType(), nameof(Settings));

    /// <summary>Starts offline play as BootTests does, runs <paramref name="job"/> and frames until <paramref name="done"/>; fails on any logged error.</summary>
    internal static void InOfflineLobby(Action job, Func<bool> done)
    {
        // problems collects the errors logged while this runs.
        BootTests.FromMainMenu(problems =>
        {
            Boot.PressOffline();
            // The failure message lists the logged errors that may have stopped local play.
            Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted), "local play did not start: " + string.Join("; ", problems));
            job();
            // The wait also ends on the first logged error, which Assert.Empty then reports.
            Assert.True(Boot.RunUntil(() => done() || problems.Count > 0), "the job did not finish");
            Assert.Empty(problems);
        });
    }

    /// <summary>The lobby's navigation entry of that name (its button and panel).</summary>
    internal static EnhancedUINavigationItem Tab(string name) => EnhancedGUILobby.Instance.rootNavigation.Items.First(i => i.Name == name);

    /// <summary>
    /// There is no job here. The lobby only has to show its offline notice.
    /// </summary>
    public static void OfflineMode() => InOfflineLobby(() => { }, () => EnhancedGUILobby.Instance.offlineModeInfo.activeSelf);

    public static void PlayTab() => InOfflineLobby(() =>
    {
        Tab("play").Button.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => Tab("play").Panel.IsActive && EnhancedGUIPlay.Instance.selectModePanel.IsActive), "the play tab was not shown");
        // Offline, the multiplayer part of the play tab stays hidden.
        Assert.False(EnhancedGUIPlay.Instance.multiPlayerRoot.activeSelf);
        Tab("start").Button.onClick.Invoke();
    }, () => Tab("start").Panel.IsActive && !Tab("play").Panel.IsActive && EnhancedGUILobby.Instance.mainBackground.IsActive);

    public static void FactoryTab() => InOfflineLobby(() => Tab("factory").Button.onClick.Invoke(), () => Tab("factory").Panel.IsActive);

    /// <summary>Quits to the main menu and presses offline again, twice over: the lobby comes back each time.</summary>
    public static void QuitToMainMenu() => InOfflineLobby(() =>
    {
        var quit = EnhancedGUIQuitToMainMenu.Instance;
        for (int i = 0; i < 2; i++)
        {
            quit.askToQuitButton.onClick.Invoke();
            // Offline, there is no server to lose, so the disconnection warning must not show.
            Assert.True(quit.askToQuitPanel.IsActive && !quit.serverDisconnectionWarning.activeSelf);
            quit.continueButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => Boot.MainMenuShown && !Boot.LocalPlayStarted && !quit.askToQuitPanel.IsActive), "the main menu did not come back");
            Boot.PressOffline();
            Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted && EnhancedLobby.Instance.lobbyPanel.IsActive), "the lobby did not come back");
        }
    }, () => true);

    public static void Settings()
    {
        // Assigned inside the job, which runs before done is first checked, so done never sees
        // null.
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
        // The saved value matches the slider, which shows that closing saved it.
        Assert.Equal(settings.sens3DSlider.value, SettingsWorker.GetFloat("Settings.Sensivity3D"));
    }
}
