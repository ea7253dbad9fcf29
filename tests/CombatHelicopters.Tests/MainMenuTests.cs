using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>The main menu's other entry paths, pressed as a user would, each ending in the game's own failure state.</summary>
[Collection("Engine")]
public class MainMenuTests
{
    [Fact]
    public void PlayOnlineShowsTheServerListFailureAndItsRetryFailsAgain() => BootTests.Isolated(GetType(), nameof(PlayOnline));

    [Fact]
    public void ServerSelectionIsRefusedAsSteamIsNotRunningAndTheFailedPanelQuits() => BootTests.Isolated(GetType(), nameof(SelectServer));

    public static void PlayOnline()
    {
        BootTests.FromMainMenu(problems =>
        {
            var menu = EnhancedGUIMainMenu.Instance;
            menu.gamePlayOnline.onClick.Invoke();
            Assert.True(menu.serverServerRoot.IsActive && menu.loadingServersPanel.IsActive);
            Assert.True(Boot.RunUntil(() => menu.loadingServersFailedPanel.IsActive), "the server list's failure was not shown");
            Assert.True(EnhancedServerList.GetInstance().IsFailed);
            Assert.False(menu.loadingServersPanel.IsActive || menu.selectServerPanel.IsActive);

            menu.loadingServersRetryButton.onClick.Invoke();
            Assert.True(menu.loadingServersPanel.IsActive && !menu.loadingServersFailedPanel.IsActive);
            Assert.True(Boot.RunUntil(() => menu.loadingServersFailedPanel.IsActive), "the retry's failure was not shown");
            Assert.Equal(0, menu.selectServerContent.childCount);
            menu.gamePlayOnline.onClick.Invoke();
            Assert.False(menu.serverServerRoot.IsActive);
            Assert.Empty(problems);
        });
    }

    public static void SelectServer()
    {
        BootTests.FromMainMenu(problems =>
        {
            var platform = EnhancedPlatform.GetInstance();
            // What a server entry's button calls (no list is downloaded, so no entry is built).
            EnhancedMaster.GetInstance().StartWithMaster(new EnhancedServerReference { Name = "Local", Region = "Local", Address = "127.0.0.1:5055" });
            Assert.True(Boot.RunUntil(() => platform.authorizationFailedPanel.IsActive), "the authorization failure was not shown");
            Assert.Equal("<color=red>Authorization failed: unable to initialize STEAM</color>", platform.authorizingText.text);
            Assert.Equal(EnhancedPlatformStatus.UnAuthorized, platform.PlatformStatus);
            Assert.True(PhotonLauncher.IsDisconnected);
            // The master shows its own failure and waits for another start.
            Assert.True(Boot.RunUntil(() => EnhancedMaster.GetInstance().masterStartingFailedPanel.IsActive), "the master's failure was not shown");
            Assert.Equal(EnhancedMasterStatus.IsWaiting, EnhancedMaster.MasterStatus);
            // The master's worker logs its own error when the platform refused (echoed by the log dump).
            Assert.NotEmpty(problems);
            Assert.All(problems, p => Assert.Contains("Authorization with local platform failed.", p));

            platform.authorizationFailedButton.onClick.Invoke();
            int frame = Time.frameCount;
            EngineLoop.RunFrames(2);
            Assert.Equal(frame + 1, Time.frameCount);
        });
    }
}
