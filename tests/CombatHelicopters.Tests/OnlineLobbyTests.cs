using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CombatHelicopters;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.EnhancedSettings;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using CombatHelicopters.WorldCommon.Managers;
using GameServer;
using ServerCommon.DataClasses;
using UnityEngine;
using UnityEngine.UI;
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
    public void WithNoServerAtTheAddressTheMasterCannotBeReached() => BootTests.Isolated(GetType(), nameof(NoServer));

    [Fact]
    public void SignedInTheLobbyComesUpOnlineWithTheProfile() => BootTests.Isolated(GetType(), nameof(OnlineLobby));

    [Fact]
    public void ResearchInTheFactoryIsRecordedByTheServerAndOpensTheHelicopterInTheEditor() => BootTests.Isolated(GetType(), nameof(Research));

    [Fact]
    public void ResearchCostingMoreThanTheServersPointsIsNotOffered() => BootTests.Isolated(GetType(), nameof(TooFewPoints));

    [Fact]
    public void ABattlesResultsCountOnTheServerAndInTheProfile() => BootTests.Isolated(GetType(), nameof(MatchResults));

    [Fact]
    public void APaidPaintIsBoughtInTheEditorFromTheServer() => BootTests.Isolated(GetType(), nameof(PaidPaint));

    [Fact]
    public void TheProfileShowsTheServersStatisticsAndSavesTheFavouriteAwards() => BootTests.Isolated(GetType(), nameof(Profile));

    [Fact]
    public void AMedalsTooltipShowsAgainWhenThePointerComesBack() => BootTests.Isolated(GetType(), nameof(MedalTooltip));

    [Fact]
    public void TheHelmetChosenInTheProfileIsEquippedOnTheServer() => BootTests.Isolated(GetType(), nameof(Helmet));


    /// <summary>The platform's own user id, which a Steam authorization certifies.</summary>
    internal static string Identity => EnhancedPlatform.GetController().GetUserID();

    /// <summary>
    /// Boots to the main menu, starts the server (<paramref name="prepare"/> may set the account it will hold), signs in
    /// as Steam would have, and starts the master as a server row does; runs <paramref name="body"/>.
    /// </summary>
    internal static void Online(bool admitted, Action<PhotonServer, List<string>> body, Action<Account> prepare = null, Action started = null)
    {
        BootTests.FromMainMenu(problems =>
        {
            var techTree = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "content4.assets", "tech_tree.json"));
            using var server = PhotonServer.Listen(GameSettings.SpecialServer, techTree);
            if (admitted) PhotonServer.Admit(Identity);
            prepare?.Invoke(server.AccountOf(Identity));
            StartMasterBehindSteam();
            body(server, problems);
        }, started);
    }

    /// <summary>Sets what a successful Steam authorization leaves (the platform's status and certificate) and starts the master as a server row does.</summary>
    private static void StartMasterBehindSteam()
    {
        var platform = EnhancedPlatform.GetInstance();
        typeof(EnhancedPlatform).GetProperty(nameof(EnhancedPlatform.PlatformStatus)).SetValue(platform, EnhancedPlatformStatus.IsAuthorized);
        typeof(EnhancedPlatform).GetProperty(nameof(EnhancedPlatform.AuthorizationCertificate)).SetValue(platform, new EnhancedAuthorizationCertificate("ticket", Identity, "steam"));
        EnhancedMaster.GetInstance().StartWithMaster(new EnhancedServerReference { Name = "Local", Region = "Local", Address = GameSettings.SpecialServer });
    }

    /// <summary>Signs in (the server's account set by <paramref name="prepare"/>), waits for the online lobby, runs <paramref name="job"/>; fails on any logged error.</summary>
    internal static void InOnlineLobby(Action<Account> prepare, Action<PhotonServer, Account> job, Action started = null) => Online(true, (server, problems) =>
    {
        var lobby = EnhancedLobby.GetInstance();
        Assert.True(Boot.RunUntil(() => EnhancedMaster.IsConnected && EnhancedPlatform.WasPlatformPreparingPerformed && lobby.lobbyPanel.IsActive && PlayersProfilesManager.GetInstance().GetPlayerProfile() != null || problems.Count > 0),
            "the online lobby did not come up: " + string.Join("; ", problems));
        job(server, server.Accounts[Identity]);
        Assert.Empty(problems);
    }, prepare, started);

    public static void RefusedSignIn() => Online(false, (server, problems) =>
    {
        var master = EnhancedMaster.GetInstance();
        Assert.True(Boot.RunUntil(() => master.masterStartingFailedPanel.IsActive && PhotonLauncher.IsDisconnected), "the refusal was not shown");
        Assert.Equal(EnhancedMasterStatus.IsWaiting, EnhancedMaster.MasterStatus);
        Assert.Equal(EnhancedPlatformStatus.UnAuthorized, EnhancedPlatform.GetInstance().PlatformStatus);
        Assert.Equal(ExitGames.Client.Photon.LoadBalancing.DisconnectCause.CustomAuthenticationFailed, PhotonLauncher.Starter.DisconnectedCause);
        Assert.Empty(server.Accounts);
        Assert.Empty(server.Peers);
        Assert.StartsWith("<color=red>", master.masterStartingText.text);
        // The client library reports the refusal (logged, and echoed by the log dump); nothing else fails.
        Assert.NotEmpty(problems);
        Assert.All(problems, p => Assert.Contains("Authentication failed: CustomAuthenticationFailed", p));
    });

    public static void NoServer() => BootTests.FromMainMenu(problems =>
    {
        StartMasterBehindSteam();
        var master = EnhancedMaster.GetInstance();
        Assert.True(Boot.RunUntil(() => master.masterStartingFailedPanel.IsActive && PhotonLauncher.IsDisconnected), "the failure was not shown");
        Assert.Equal("<color=red>Connection failed: the server cannot be reached</color>", master.masterStartingText.text);
        Assert.Equal(ExitGames.Client.Photon.LoadBalancing.DisconnectCause.ExceptionOnConnect, PhotonLauncher.Starter.DisconnectedCause);
        Assert.Equal(EnhancedMasterStatus.IsWaiting, EnhancedMaster.MasterStatus);
        Assert.Empty(problems);
    });

    public static void OnlineLobby() => InOnlineLobby(null, (server, account) =>
    {
        Assert.Equal(EnhancedMasterStatus.IsConnected, EnhancedMaster.MasterStatus);
        Assert.True(EnhancedGUIPlay.Instance.multiPlayerRoot.activeSelf);
        Assert.False(EnhancedGUILobby.Instance.offlineModeInfo.activeSelf);
        Assert.Equal(Identity, PlayersProfilesManager.GetInstance().GetPlayerProfile().SteamID);
        Assert.Contains(server.Peers, p => p.Account == account && server.Lobby.Members.Contains(p));
        Assert.Equal(1, PhotonLauncher.Starter.GetLobbyOnlineAmount());
    });

    /// <summary>
    /// With 1000 points on the server: the factory's Mi-4AV (500), its second modification (200), its flares (100) and
    /// its door gunner (100) are researched through the research window's popup; the server records each, and the
    /// squadron editor then offers the Mi-4AV.
    /// </summary>
    public static void Research() => InOnlineLobby(account => account.Points = 1000, (server, account) =>
    {
        LobbyTests.Tab("factory").Button.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => Node("7") != null && Window() == null), "the tree was not drawn");
        Node("7").transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        var window = Window();
        Buy(window, account, null, 7);
        Buy(window, account, Cells(window, "ModificationsCells")[1], 17);
        Buy(window, account, Cells(window, "FlareCell")[0], 37);
        Buy(window, account, Cells(window, "DoorGunnerCells")[0], 47);
        Assert.Equal(100, account.Points);
        Assert.Equal(100, ProgressManager.GetInstance().CurrentPointsCount);
        Assert.All(Cells(window, "ModificationsCells").Take(2).Concat(Cells(window, "FlareCell")).Concat(Cells(window, "DoorGunnerCells").Take(1)),
            c => Assert.True(c.researchedFront.activeSelf));

        LobbyTests.Tab("squadrons").Button.onClick.Invoke();
        EnhancedGUISquadrons.Instance.squadronNewButton.onClick.Invoke();
        EnhancedGUISquadrons.Instance.squadronAddNewContinueButton.onClick.Invoke();
        var editor = EnhancedGUIEditor.Instance;
        Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
        Assert.Contains("Mi-4AV", editor.helicopterListContent.GetComponentsInChildren<EnhancedGUIEditorHelicopter>().Select(h => h.HelicopterInfo.name));
    });

    /// <summary>
    /// With the Mi-4AV researched and 200 points: a new squadron's Mi-4AV offers its second paint (150 points) for
    /// research in the editor's camouflage list; confirming its popup buys it on the server, and the list then shows it open.
    /// </summary>
    public static void PaidPaint() => InOnlineLobby(account => { account.Points = 200; account.ProgressItems.Add(7); }, (server, account) =>
    {
        LobbyTests.Tab("squadrons").Button.onClick.Invoke();
        EnhancedGUISquadrons.Instance.squadronNewButton.onClick.Invoke();
        EnhancedGUISquadrons.Instance.squadronAddNewContinueButton.onClick.Invoke();
        var editor = EnhancedGUIEditor.Instance;
        Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
        editor.squadronHelicopterAddAsNew0.GetComponentInChildren<Button>().onClick.Invoke();
        editor.helicopterListContent.GetComponentsInChildren<EnhancedGUIEditorHelicopter>().Single(h => h.HelicopterInfo.name == "Mi-4AV").selectButton.onClick.Invoke();
        editor.squadronAddContinueButton.onClick.Invoke();
        var options = editor.squadronEditHelicopterOptions;
        Assert.True(Boot.RunUntil(() => options.isActiveAndEnabled), "the helicopter's options were not shown");
        options.optionToggleCamo.isOn = true;
        var paint = options.camoContent.GetComponentsInChildren<GUIInfoProviderHelicopterOptionsMod>().Single(m => m.ItemId == 57);
        Assert.True(paint.canBeResearchedPanel.activeSelf);
        paint.selectButton.onClick.Invoke();
        var research = EnhancedGUIEditorModifications.Instance;
        Assert.True(research.researchPanel.IsActive, "the research popup was not shown");
        research.researchContinueButton.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => account.ProgressItems.Contains(57) && ProgressManager.GetInstance().IsPaintOpen(57)), "the paint was not bought");
        Assert.Equal(50, account.Points);
        Assert.True(Boot.RunUntil(() => options.camoContent.GetComponentsInChildren<GUIInfoProviderHelicopterOptionsMod>().Single(m => m.ItemId == 57).availablePanel.activeSelf),
            "the paint was not shown open");
    });

    /// <summary>
    /// The server holds 12 battles, 5 wins, rank 2 and two medals: the profile tab shows them, and the hidden medals; a
    /// medal marked as a favourite is saved on the server when the profile closes.
    /// </summary>
    public static void Profile() => InOnlineLobby(account =>
    {
        account.GamesPlayed = 12;
        account.GamesWon = 5;
        account.Rank = 2;
        account.Awards.Add(new GameUserAward(101));
        account.Awards.Add(new GameUserAward(102));
    }, (server, account) =>
    {
        var profile = EnhancedGUIProfile.Instance;
        LobbyTests.Tab("profile").Button.onClick.Invoke();
        Assert.True(profile.rootContentPanel.IsActive && !profile.offlineModeInfo.IsActive);
        Assert.Equal(("12", "5", "Corporal"), (profile.battlesLabel.text, profile.winsLabel.text, profile.rankLabel.text));
        var medals = LobbyTests.Tab("profile").Panel.transform.Find("FavouriteAwards/Table0");
        AwardView Medal(int id) => medals.GetComponentsInChildren<AwardView>().Single(v => v.AwardID == id);
        int[] Listed() => medals.GetComponentsInChildren<AwardView>().Select(v => v.AwardID).OrderBy(id => id).ToArray();
        Assert.True(Boot.RunUntil(() => Listed().SequenceEqual(new[] { 101, 102 })), "the medals were not listed");
        // Once the lists have started (their toggles off), shown hidden, the active medal the player lacks joins the list,
        // and can't be made a favourite.
        EngineLoop.RunFrames(1);
        medals.parent.Find("HiddenMedals").GetComponent<Toggle>().isOn = true;
        Assert.True(Boot.RunUntil(() => Listed().SequenceEqual(new[] { 101, 102, 103 })), "the hidden medals were not listed");
        Assert.False(((Toggle)Private(Medal(103), "publicToggle")).interactable);
        var toggle = (Toggle)Private(Medal(102), "publicToggle");
        Assert.True(toggle.interactable && !toggle.isOn);
        toggle.isOn = true;
        LobbyTests.Tab("start").Button.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => account.FavouriteAwards.SequenceEqual(new[] { 102 })), "the favourite award was not saved");
        Assert.True(Boot.RunUntil(() => CombatHelicopters.WorldCommon.Managers.AwardsManager.Instance.IsPublicAward(102)));
    });

    /// <summary>The pointer enters a medal of the profile tab, leaves it and enters it again: its tooltip shows each time.</summary>
    public static void MedalTooltip() => InOnlineLobby(account => account.Awards.Add(new GameUserAward(101)), (server, account) =>
    {
        LobbyTests.Tab("profile").Button.onClick.Invoke();
        var medals = LobbyTests.Tab("profile").Panel.transform.Find("FavouriteAwards/Table0");
        Assert.True(Boot.RunUntil(() => medals.GetComponentsInChildren<AwardView>().Length == 1), "the medal was not listed");
        EngineLoop.RunFrames(1);
        var medal = medals.GetComponentInChildren<AwardView>().gameObject;
        // The event system hands a pointer's entry and exit to the medal's EventTrigger, which calls its entries.
        void Pointer(UnityEngine.EventSystems.EventTriggerType type) => medal.GetComponent<UnityEngine.EventSystems.EventTrigger>().triggers
            .Where(e => e.eventID == type).ToList().ForEach(e => e.callback.Invoke(new UnityEngine.EventSystems.PointerEventData()));
        int Shown() => medals.GetComponentsInChildren<Texts>().Length;
        Pointer(UnityEngine.EventSystems.EventTriggerType.PointerEnter);
        Assert.Equal(1, Shown());
        Pointer(UnityEngine.EventSystems.EventTriggerType.PointerExit);
        Assert.Equal(0, Shown());
        Pointer(UnityEngine.EventSystems.EventTriggerType.PointerEnter);
        Assert.Equal(1, Shown());
    });

    /// <summary>
    /// A player with no helmets saved from an earlier session picks the Soviet flag for the Soviet side in the profile
    /// tab; closing the tab equips it on the server.
    /// </summary>
    public static void Helmet() => InOnlineLobby(null, (server, account) =>
    {
        LobbyTests.Tab("profile").Button.onClick.Invoke();
        var flags = new ToggleWithImage[0];
        Assert.True(Boot.RunUntil(() => (flags = LobbyTests.Tab("profile").Panel.transform.Find("HelmetsCustomizer/Flags").GetComponentsInChildren<ToggleWithImage>()).Length == 2),
            "the flags were not listed");
        flags[0].Toggle.isOn = true;
        LobbyTests.Tab("start").Button.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => account.Helmets.Any(h => h.Team == 0 && h.FlagID == "1")), "the helmet was not equipped on the server");
        Assert.True(Boot.RunUntil(() => PlayersProfilesManager.GetInstance().GetPlayerProfile().Helmets.Any(h => h.Team == 0 && h.FlagID == "1")));
    });

    /// <summary>With 300 points the Mi-4AV (500) opens without its research popup, its parts stay blocked, and nothing is bought.</summary>
    public static void TooFewPoints() => InOnlineLobby(account => account.Points = 300, (server, account) =>
    {
        LobbyTests.Tab("factory").Button.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => Node("7") != null && Window() == null), "the tree was not drawn");
        Node("7").transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        var window = Window();
        Assert.False(((HelicopterWindow.Popup)Private(window, "PopupConfirmation")).Root.activeSelf);
        Assert.All(Cells(window, "ModificationsCells").Skip(1).Take(1).Concat(Cells(window, "FlareCell")).Concat(Cells(window, "DoorGunnerCells").Take(1)),
            c => Assert.False(c.button.interactable));
        Assert.Empty(account.ProgressItems);
        Assert.Equal(300, ProgressManager.GetInstance().CurrentPointsCount);
    });

    /// <summary>
    /// In a co-op battle with another member, the player (the room's boss) ends the battle: the server counts a battle for
    /// both, a win for the player if its team won, and back in the lobby the profile tab shows the battle.
    /// </summary>
    public static void MatchResults() => OnlinePlayTests.Online(server =>
    {
        var host = OnlinePlayTests.IntoBattle("76561198000000109");
        var won = global::Battlefield.GetTeam1Percent() > global::Battlefield.GetTeam2Percent();
        PhotonLauncher.GetInstance().EndBattle();
        OnlinePlayTests.RunUntil(() => server.Accounts.Values.All(a => a.GamesPlayed == 1), "the results were not recorded");
        Assert.Equal(won ? 1 : 0, server.Accounts[Identity].GamesWon);
        Assert.Equal(0, server.Accounts[host.Identity].GamesWon);
        OnlinePlayTests.RunUntil(() => PhotonLauncher.IsLobbyJoined && PlayersProfilesManager.GetInstance().GetPlayerProfile().GamesPlayed == 1, "the lobby did not get the new profile");
        LobbyTests.Tab("profile").Button.onClick.Invoke();
        Assert.Equal(("1", won ? "1" : "0"), (EnhancedGUIProfile.Instance.battlesLabel.text, EnhancedGUIProfile.Instance.winsLabel.text));
    }, () => true);

    /// <summary>Opens the cell's research popup (or takes the one the window opened with) and confirms; waits for the server's answer.</summary>
    private static void Buy(HelicopterWindow window, Account account, EnhancedGUIModificationCell cell, int item)
    {
        cell?.button.onClick.Invoke();
        var popup = (HelicopterWindow.Popup)Private(window, "PopupConfirmation");
        Assert.True(popup.Root.activeSelf, "no research popup for " + item);
        popup.ButtonYes.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => account.ProgressItems.Contains(item) && ProgressManager.GetInstance().CurrentPointsCount == account.Points), item + " was not bought");
    }

    private static EnhancedGUIModificationCell[] Cells(HelicopterWindow window, string field) =>
        Private(window, field) as EnhancedGUIModificationCell[] ?? new[] { (EnhancedGUIModificationCell)Private(window, field) };

    private static object Private(object target, string field) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    private static TreeNode Node(string id) => UnityEngine.Object.FindObjectsOfType<TreeNode>().FirstOrDefault(n => n.name == "Node '" + id + "'");

    private static HelicopterWindow Window() => UnityEngine.Object.FindObjectOfType<HelicopterWindow>();
}
