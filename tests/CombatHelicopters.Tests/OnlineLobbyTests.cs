using System;
using System.Collections.Generic;
using System.IO;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using CombatHelicopters.WorldCommon.Managers;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The online lobby's jobs. Each begins behind the Steam check: the test sets the state a successful Steam authorization
/// leaves, starts the server stand-in at the special settings' address, and starts the master as a server row does.
/// </summary>
[Collection("Engine")]
public class OnlineLobbyTests
{
    [Fact]
    public void ASignInTheServerWasNotToldToAdmitIsRefused() => BootTests.Isolated(GetType(), nameof(RefusedSignIn));

    [Fact]
    public void SignedInTheLobbyComesUpOnlineWithTheProfile() => BootTests.Isolated(GetType(), nameof(OnlineLobby));

    /// <summary>The platform's own user id, which a Steam authorization certifies.</summary>
    internal static string Identity => EnhancedPlatform.GetController().GetUserID();

    /// <summary>
    /// Boots to the main menu, starts the server (<paramref name="prepare"/> may set the account it will hold), signs in
    /// as Steam would have, and starts the master as a server row does; runs <paramref name="body"/>.
    /// </summary>
    internal static void Online(bool admitted, Action<PhotonServer, List<string>> body, Action<Account> prepare = null)
    {
        BootTests.FromMainMenu(problems =>
        {
            var techTree = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "content4.assets", "tech_tree.json"));
            using var server = PhotonServer.Listen(GameSettings.SpecialServer, techTree);
            if (admitted) PhotonServer.Admit(Identity);
            prepare?.Invoke(server.AccountOf(Identity));
            var platform = EnhancedPlatform.GetInstance();
            typeof(EnhancedPlatform).GetProperty(nameof(EnhancedPlatform.PlatformStatus)).SetValue(platform, EnhancedPlatformStatus.IsAuthorized);
            typeof(EnhancedPlatform).GetProperty(nameof(EnhancedPlatform.AuthorizationCertificate)).SetValue(platform, new EnhancedAuthorizationCertificate("ticket", Identity, "steam"));
            EnhancedMaster.GetInstance().StartWithMaster(new EnhancedServerReference { Name = "Local", Region = "Local", Address = GameSettings.SpecialServer });
            body(server, problems);
        });
    }

    public static void RefusedSignIn() => Online(false, (server, problems) =>
    {
        var master = EnhancedMaster.GetInstance();
        Assert.True(Boot.RunUntil(() => master.masterStartingFailedPanel.IsActive && PhotonLauncher.IsDisconnected), "the refusal was not shown");
        Assert.Equal(EnhancedMasterStatus.IsWaiting, EnhancedMaster.MasterStatus);
        Assert.Equal(EnhancedPlatformStatus.UnAuthorized, EnhancedPlatform.GetInstance().PlatformStatus);
        Assert.Equal(ExitGames.Client.Photon.LoadBalancing.DisconnectCause.CustomAuthenticationFailed, PhotonLauncher.Starter.DisconnectedCause);
        Assert.Empty(server.Accounts);
        Assert.Empty(server.Peers);
        Assert.Contains(problems, p => p.Contains("Authentication failed: CustomAuthenticationFailed"));
    });

    public static void OnlineLobby() => Online(true, (server, problems) =>
    {
        var lobby = EnhancedLobby.GetInstance();
        Assert.True(Boot.RunUntil(() => EnhancedMaster.IsConnected && lobby.lobbyPanel.IsActive && PlayersProfilesManager.GetInstance().GetPlayerProfile() != null || problems.Count > 0),
            "the online lobby did not come up: " + string.Join("; ", problems));
        Assert.Equal(EnhancedMasterStatus.IsConnected, EnhancedMaster.MasterStatus);
        Assert.True(EnhancedGUIPlay.Instance.multiPlayerRoot.activeSelf);
        Assert.False(EnhancedGUILobby.Instance.offlineModeInfo.activeSelf);
        Assert.Equal(Identity, PlayersProfilesManager.GetInstance().GetPlayerProfile().SteamID);
        Assert.Contains(server.Peers, p => p.Account == server.Accounts[Identity] && server.Lobby.Members.Contains(p));
        Assert.Equal(1, PhotonLauncher.Starter.GetLobbyOnlineAmount());
        Assert.Empty(problems);
    });
}
