using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Enhanced.Platform;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using CombatHelicopters.Server;
using CombatHelicopters.WorldCommon.Managers;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using GameServer;
using ServerCommon.Events;
using ServerCommon.Operations;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EventCode = ServerCommon.Events.EventCode;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Online play against the server stand-in: rooms, pregames, parties, friends, chat and battles. Each job begins behind
/// the Steam check, as OnlineLobbyTests do, signed in as the user Steam reports (no Steam running: its nil identity);
/// other players are the test's own connections to the server stand-in.
/// </summary>
[Collection("Engine")]
public class OnlinePlayTests
{
    [Fact]
    public void TheFriendsListShowsNoFriendsAsSteamIsNotRunning() => BootTests.Isolated(GetType(), nameof(Friends));

    [Fact]
    public void APartyWithASecondMemberChatsQueuesAcceptsTheReadyCheckAndLoadsTheMatchFound() => BootTests.Isolated(GetType(), nameof(PartyMatchmaking));

    [Fact]
    public void ChatReachesTheOtherMemberInTheLobbyAndThePregame() => BootTests.Isolated(GetType(), nameof(Chat));

    [Fact]
    public void TheRoomBrowserListsPregamesAndRoomsCreatesAPregameWithPasswordAndCoopSettingsAndJoinsAnother() => BootTests.Isolated(GetType(), nameof(RoomBrowser));

    [Fact]
    public void InThePregameTheBossChangesTeamKicksASecondMemberAndStartsTheBattle() => BootTests.Isolated(GetType(), nameof(Pregame));

    [Fact]
    public void ASteamJoinRequestJoinsTheFriendsPregameOnTheSameServer() => BootTests.Isolated(GetType(), nameof(JoinFriend));

    [Fact]
    public void AJoinSecretCarriesTheServerNameTheStateAndTheBattleOnlyWhenThereIsOne()
    {
        Assert.True(SteamRPCHelper.BuildConnectString("Local", "lobby", "PG1_2", out var secret));
        Assert.True(SteamRPCHelper.DecodeConnectSecret(secret, out var server, out var state, out var battle));
        Assert.Equal(("Local", "lobby", "PG1_2"), (server, state, battle));

        Assert.True(SteamRPCHelper.BuildConnectString("Local", "hangar", "", out secret));
        Assert.Equal("Local:hangar", SteamRPCHelper.Base64Decode(secret));
        Assert.False(SteamRPCHelper.BuildConnectString("", "lobby", "PG1_2", out secret));
        // A name holding the address's ':' splits into too many parts.
        Assert.False(SteamRPCHelper.DecodeConnectSecret(SteamRPCHelper.Base64Encode("127.0.0.1:5055:lobby:PG1_2"), out server, out _, out _));
    }

    [Fact]
    public void ADestroyedPostEventReadsAsDestroyedOnTheClientsItIsSentTo() => BootTests.Isolated(GetType(), nameof(DestroyedPostEvent));

    /// <summary>A co-op host sends each sandbox event by its id; a client decodes the id back into that event's own text.</summary>
    public static void DestroyedPostEvent() => BootTests.FromMainMenu(problems =>
    {
        var sent = new MissionMaster.DestroyDefensePost(null).GetNetworkMessage(false);
        Assert.Equal("Enemy destroyed a defense post", MissionMaster.SandboxEvent.DecodeNetworkMessage(sent));
    });

    /// <summary>Signs in behind the Steam check as OnlineLobbyTests do and waits for the online lobby; runs the job and frames until done.</summary>
    internal static void Online(Action<PhotonServer> job, Func<bool> done)
    {
        OnlineLobbyTests.Online(true, (server, problems) =>
        {
            Assert.True(Boot.RunUntil(() => EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsConnected && PlayersProfilesManager.GetInstance().GetPlayerProfile() != null || problems.Count > 0),
                "the online lobby did not come up: " + string.Join("; ", problems));
            job(server);
            Assert.True(Boot.RunUntil(() => Member.PumpAll() && done() || SteamAnswers(problems) > 0), "the job did not finish");
            Assert.True(SteamAnswers(problems) == 0, string.Join("\n", problems));
        });
    }

    /// <summary>
    /// The errors logged so far, leaving out the game's own answer to Steam not running: joining a battle resolves the
    /// join secret from the rich presence, which only a running Steam sets.
    /// </summary>
    private static int SteamAnswers(List<string> problems)
    {
        problems.RemoveAll(p => p.Contains("SteamRichPresence failed to build connect secret"));
        return problems.Count;
    }

    /// <summary>Frames (the test's members pumped with each) until <paramref name="done"/> holds.</summary>
    internal static void RunUntil(Func<bool> done, string what) => Assert.True(Boot.RunUntil(() => Member.PumpAll() && done()), what);

    public static void Friends()
    {
        var friends = (EnhancedGUIFriends)null;
        var refreshed = 0;
        EnhancedFriends.OnRefreshingFriendsEnd += () => refreshed++;
        Online(_ => friends = EnhancedGUIFriends.Instance, () => refreshed > 0 && friends.noFriendsActivePanel.IsActive);
        Assert.Empty(EnhancedFriends.Friends);
        Assert.Empty(friends.friendInstanceContent.GetComponentsInChildren<EnhancedGUIFriendInstance>(true));
    }

    public static void PartyMatchmaking()
    {
        var gui = (MatchmakingGUI)null;
        Online(server =>
        {
            // The queue plays a co-op match for two on the map the game's data holds.
            server.MatchMaps.Add(new Hashtable
            {
                [(short)1] = "map_tonkin", [(short)2] = "sandbox", [(short)3] = 1, [(short)8] = 2, [(short)9] = new[] { 1, 2, 2, 2, 12, 0, 0, 2 }
            });
            gui = MatchmakingGUI.Instance;
            gui.ResolveCreatePartyButton.onClick.Invoke();
            RunUntil(() => gui.PartyLobby.activeSelf && Matchmaking.Instance.IsPartyOwner, "the party was not created");

            var second = new Member("76561198000000101");
            second.Send((byte)EventCode.MatchMakingJoinParty, new Dictionary<byte, object> { { (byte)ByteParameterCode.PartyIdentity, server.Parties[0].Id } });
            RunUntil(() => second.Last((byte)EventCode.MatchMakingReceiveParty) != null && gui.PartyLobbySlots[1].PlayerId.ToString() == second.Identity, "the second member did not join");
            // Both members in their slots and the owner's name in the header, as the platform names them (no Steam running: blank).
            Assert.Equal(new[] { OnlineLobbyTests.Identity, second.Identity }, gui.PartyLobbySlots.Take(2).Select(slot => slot.PlayerId.ToString()));
            Assert.Equal(new[] { "", "", "EMPTY", "EMPTY", "EMPTY" }, gui.PartyLobbySlots.Select(slot => slot.NameText.text));
            Assert.Equal("'s ROOM", gui.PartyHeaderText.text);
            // Typed into the party's chat field and sent with Enter.
            gui.PartyChatInput.Select();
            gui.PartyChatInput.text = "ready?";
            Input.SetKey(KeyCode.Return, true);
            RunUntil(() => gui.PartyChatInput.text == "", "the party chat was not sent");
            Input.SetKey(KeyCode.Return, false);
            second.Send((byte)EventCode.MatchMakingPartyChatMessage, new Dictionary<byte, object> { { (byte)ByteParameterCode.String, "[Pilot101]: ready" } });
            RunUntil(() => gui.PartyChatContent.GetComponentsInChildren<Text>().Any(t => t.text == "[Pilot101]: ready"), "the party chat did not arrive");
            Assert.Contains(second.Events, e => e.Code == (byte)EventCode.MatchMakingPartyChatMessage && ((string)e.Parameters[(byte)ByteParameterCode.String]).EndsWith("]: ready?"));

            gui.PartyLobbyStartButton.onClick.Invoke();
            RunUntil(() => gui.ReadyCheck.IsActive, "no ready check");
            gui.ReadyCheckAccept.onClick.Invoke();
            second.Send((byte)EventCode.MatchMakingReadyCheckPeerAction, new Dictionary<byte, object> { { (byte)ByteParameterCode.String, true } });
        }, () => PhotonLauncher.GetInstance().IsInGame() && PhotonLauncher.Starter.GetCurrentRoomName() == "MM1");
        // The match found: its map and its room, a co-op one for two.
        Assert.Equal("map_tonkin", Matchmaking.StartingGameMap);
        Assert.True(PlayerData.IsMission && PlayerData.SandboxSettings.PlayerAmount == 2);
    }

    [Fact]
    public void TheSecondPlayerJoinsAMembersPartyByTypingItsIdIntoTheJoinDialog() => BootTests.Isolated(GetType(), nameof(JoinPartyById));

    public static void JoinPartyById() => Online(server =>
    {
        var owner = new Member("76561198000000111");
        owner.Send((byte)EventCode.MatchMakingCreateParty, new Dictionary<byte, object>());
        RunUntil(() => server.Parties.Count == 1, "the member's party was not made");
        var gui = MatchmakingGUI.Instance;
        gui.ResolveJoinPartyButton.onClick.Invoke();
        GUI.Type(server.Parties[0].Id.ToString());
        GUI.Click("Join");
        RunUntil(() => gui.PartyLobby.activeSelf && gui.PartyLobbySlots[0].PlayerId.ToString() == owner.Identity, "the party was not joined");
        // The member owns the party, in its first slot and its header; the game is in the second slot, as the member learnt.
        Assert.False(Matchmaking.Instance.IsPartyOwner);
        Assert.Equal(new[] { "", "", "EMPTY", "EMPTY", "EMPTY" }, gui.PartyLobbySlots.Select(slot => slot.NameText.text));
        Assert.Equal("'s ROOM", gui.PartyHeaderText.text);
        Assert.Equal(OnlineLobbyTests.Identity, (string)owner.Last((byte)EventCode.MatchMakingPartyPlayerReceived).Parameters[(byte)ByteParameterCode.OwnerId]);
    }, () => true);

    /// <summary>A PvP pregame for four on the day map (side size 2), created by a member on side A.</summary>
    internal static string CreatePregame(Member member)
    {
        var name = "PG_" + member.Identity.Substring(member.Identity.Length - 3);
        var settings = new Hashtable { [(short)1] = "map_tonkin", [(short)2] = "mode_1", [(short)3] = 1, [(short)8] = 4, [(short)10] = new[] { 2, 0, 0 } };
        member.Send((byte)ServerCommon.Operations.OperationCode.CreatePregame, new Dictionary<byte, object> { { 1, name }, { 2, settings }, { 3, 1 }, { 4, member.NickName } });
        return name;
    }

    public static void RoomBrowser()
    {
        var browser = (EnhancedGUIPlayBrowser)null;
        var pregame = "";
        Online(server =>
        {
            var host = new Member("76561198000000103");
            pregame = CreatePregame(host);
            var running = new Member("76561198000000104");
            running.OpCreateRoom("Battle_1", new RoomOptions
            {
                MaxPlayers = 4,
                CustomRoomProperties = new Hashtable { ["ma"] = "map_tonkin", ["mo"] = "mode_1", ["g"] = new[] { 1 }, ["p"] = new[] { 2, 0, 0 }, ["t1"] = new[] { running.NickName } },
                CustomRoomPropertiesForLobby = new[] { "ma", "mo", "g", "p", "t1", "t2" }
            }, null);
            RunUntil(() => running.State == ClientState.Joined && server.Pregames.ContainsKey(pregame), "the members' pregame and room were not made");

            LobbyTests.Tab("play").Button.onClick.Invoke();
            EnhancedGUIPlay.Instance.multiPlayerButton.onClick.Invoke();
            browser = EnhancedGUIPlayBrowser.Instance;
            RunUntil(() => Rows(browser).Count == 2 && !browser.refreshingInfo.IsActive, "the browser did not list the pregame and the room");
            Assert.Equal(new[] { "Battle_1", pregame }, Rows(browser).Select(r => r.RoomInfo.RoomName).OrderBy(n => n));

            // A new pregame, then its password and co-op settings from the wait room.
            browser.createNewRoomButton.onClick.Invoke();
            var room = EnhancedGUIPlayMultiplayerLobby.Instance;
            RunUntil(() => room.rootPanel.IsActive && room.IsRoomBoss(), "the new pregame's wait room was not shown");
            var created = PhotonLauncher.GetInstance().CurrentPregameName;
            room.gamePassword.text = "secret";
            room.gamemodeButtonPvE.selectionButton.onClick.Invoke();
            RunUntil(() => server.Pregames[created].IsCoop && (string)server.Pregames[created].Settings[(short)4] == "secret", "the pregame's settings did not reach the server");
            Assert.Equal(1, (int)server.Pregames[created].Settings[(short)3]);
            // The wait room's difficulty arrow raises the co-op difficulty the server holds (third value).
            int Difficulty() => ((int[])server.Pregames[created].Settings[(short)9])[2];
            var difficulty = Difficulty();
            OfflineBattleTests.Next(room.gameSettings.optionDifficulty);
            RunUntil(() => Difficulty() == difficulty + 1, "the wait room's difficulty did not reach the server");

            // Left, and the host's pregame joined from its row.
            room.leaveRoomButton.onClick.Invoke();
            RunUntil(() => !server.Pregames.ContainsKey(created) && browser.rootPanel.IsActive && Rows(browser).Any(r => r.RoomInfo.RoomName == pregame), "the pregame was not left");
            Rows(browser).First(r => r.RoomInfo.RoomName == pregame).selectionButton.onClick.Invoke();
        }, () => EnhancedGUIPlayMultiplayerLobby.Instance.rootPanel.IsActive && EnhancedGUIPlayMultiplayerLobby.Instance.RoomInfo.RoomName == pregame
                 && EnhancedGUIPlayMultiplayerLobby.PregameRoomDetails?.CurrentSize == 2);
    }

    /// <summary>Opens the room browser from the play tab and creates a pregame there, as a user would; waits for its wait room.</summary>
    internal static EnhancedGUIPlayMultiplayerLobby CreatePregameFromBrowser()
    {
        LobbyTests.Tab("play").Button.onClick.Invoke();
        EnhancedGUIPlay.Instance.multiPlayerButton.onClick.Invoke();
        EnhancedGUIPlayBrowser.Instance.createNewRoomButton.onClick.Invoke();
        var room = EnhancedGUIPlayMultiplayerLobby.Instance;
        RunUntil(() => room.rootPanel.IsActive && room.IsRoomBoss(), "the new pregame's wait room was not shown");
        return room;
    }

    public static void Pregame()
    {
        var second = (Member)null;
        var pregame = (GameServer.Pregame)null;
        var squadron = (SquadData)null;
        Online(server =>
        {
            var room = CreatePregameFromBrowser();
            pregame = server.Pregames[room.RoomInfo.RoomName];
            room.optionSelectionNext.onClick.Invoke();
            RunUntil(() => pregame.Team2.Count == 1 && pregame.Team1.Count == 0 && room.SelectedTeam == EnhancedNationTeam.TeamB, "the team did not change");
            // A co-op battle for two, and a squadron of side B chosen for it.
            room.gamemodeButtonPvE.selectionButton.onClick.Invoke();
            RunUntil(() => pregame.IsCoop && pregame.MaxSize == 2, "the co-op settings did not reach the server");
            room.squadronsToSelect.squadronInstanceContent.GetComponentsInChildren<GUIInfoProviderSquadron>()[0].selectButton.onClick.Invoke();
            squadron = room.BroadcastedSquadron;
            RunUntil(() => pregame.Helicopters.Values.Any(models => models.SequenceEqual(squadron.Helicopters.Select(h => h.Model))), "the squadron's helicopters did not reach the server");

            second = new Member("76561198000000105");
            second.Send((byte)ServerCommon.Operations.OperationCode.JoinPregame, new Dictionary<byte, object> { { 1, pregame.Name }, { 2, 2 }, { 3, second.NickName } });
            RunUntil(() => EnhancedGUIPlayMultiplayerLobby.PregameRoomDetails.team2.Count == 2 && room.teamB.GetComponentsInChildren<EnhancedGUIPlayMultiplayerLobbyTeamMember>().Length == 2,
                "the second member was not shown");
            PhotonLauncher.GetInstance().PregameRequestKick(second.Identity);
            RunUntil(() => EnhancedGUIPlayMultiplayerLobby.PregameRoomDetails.team2.Count == 1 && second.Last((byte)EventCode.PregameKick) != null, "the second member was not kicked");
            Assert.Equal(second.Identity, second.Last((byte)EventCode.PregameKick).Parameters[195]);
            Assert.True(pregame.KickList.Count == 1 && pregame.Team2.Count == 1);

            room.startBattleButton.onClick.Invoke();
        }, () => PhotonLauncher.GetInstance().IsInGame() && PhotonLauncher.Starter.GetCurrentRoomName() == pregame.Name && PhotonLauncher.GetInstance().LoadedMapName == "map_tonkin");
        // The battle's room, with the squadron chosen in the pregame; the kicked member was not started.
        Assert.Same(squadron, PlayerData.CurrentSquad);
        Assert.Null(second.Last((byte)EventCode.PregameStart));
    }

    public static void JoinFriend()
    {
        var server = (PhotonServer)null;
        var pregame = "";
        Online(s =>
        {
            server = s;
            var friend = new Member("76561198000000106");
            pregame = CreatePregame(friend);
            RunUntil(() => PhotonLauncher.Starter.PregameDict.ContainsKey(pregame), "the friend's pregame was not listed");
            // The friend's rich presence connect string, handed to the handler SteamRPC registered as Steam would hand it.
            Assert.True(SteamRPCHelper.BuildConnectString("Local", "lobby", pregame, out var secret));
            var rpc = EnhancedPlatform.GetController().RPCResolver;
            var callback = rpc.GetType().GetField("_steamConnectRequested", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rpc);
            var handler = (Delegate)callback.GetType().GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(callback);
            handler.DynamicInvoke(new GameRichPresenceJoinRequested_t { m_steamIDFriend = new CSteamID(76561198000000106), m_rgchConnect = "+connect" + secret });
        }, () => server.Pregames[pregame].Members.Count() == 2 && EnhancedGUIPlayMultiplayerLobby.Instance.rootPanel.IsActive
                 && EnhancedGUIPlayMultiplayerLobby.Instance.RoomInfo.RoomName == pregame && EnhancedGUIPlayMultiplayerLobby.PregameRoomDetails?.CurrentSize == 2);
    }

    /// <summary>
    /// Into a co-op battle for two with another member: the member's pregame is joined from the browser, the member starts
    /// it, and both join its room (the member as its game would, with the room's properties).
    /// </summary>
    internal static Member IntoBattle(string identity)
    {
        var host = new Member(identity);
        var name = "PG_" + identity.Substring(identity.Length - 3);
        var coop = new[] { 1, 2, 2, 2, 12, 0, 0, 2 };
        var settings = new Hashtable { [(short)1] = "map_tonkin", [(short)2] = "sandbox", [(short)3] = 1, [(short)8] = 2, [(short)9] = coop };
        host.Send((byte)ServerCommon.Operations.OperationCode.CreatePregame, new Dictionary<byte, object> { { 1, name }, { 2, settings }, { 3, 1 }, { 4, host.NickName } });
        LobbyTests.Tab("play").Button.onClick.Invoke();
        EnhancedGUIPlay.Instance.multiPlayerButton.onClick.Invoke();
        var browser = EnhancedGUIPlayBrowser.Instance;
        browser.gamemodeButtonPvE.selectionButton.onClick.Invoke();
        RunUntil(() => Rows(browser).Any(r => r.RoomInfo.RoomName == name) && !browser.refreshingInfo.IsActive, "the member's pregame was not listed");
        Rows(browser).First(r => r.RoomInfo.RoomName == name).selectionButton.onClick.Invoke();
        RunUntil(() => EnhancedGUIPlayMultiplayerLobby.PregameRoomDetails?.CurrentSize == 2, "the member's pregame was not joined");
        host.Send((byte)ServerCommon.Operations.OperationCode.PregameAction, new Dictionary<byte, object>
        {
            { 1, new Hashtable { [(short)PregameMutatedSetting.OperationCode] = (short)PregameOperationCode.StartGame } }
        });
        host.LocalPlayer.SetCustomProperties(new Hashtable { ["t"] = 1, ["a"] = host.NickName, ["s"] = host.Identity });
        host.OpJoinOrCreateRoom(name, new RoomOptions
        {
            MaxPlayers = 2,
            CustomRoomProperties = new Hashtable { ["ma"] = "map_tonkin", ["mo"] = "map_tonkin_sandbox", ["g"] = new[] { 1 }, ["c"] = coop, ["s"] = "wait", ["t1"] = new[] { host.NickName } },
            CustomRoomPropertiesForLobby = new[] { "ma", "mo", "g", "t1", "t2", "c" }
        }, null);
        RunUntil(() => PhotonLauncher.GetInstance().IsInGame() && PhotonLauncher.Starter.CurrentRoom.Players.Count == 2 && host.State == ClientState.Joined, "the battle's room was not joined");
        return host;
    }

    private static List<EnhancedGUIPlayBrowserRoom> Rows(EnhancedGUIPlayBrowser browser) =>
        browser.roomContent.GetComponentsInChildren<EnhancedGUIPlayBrowserRoom>().ToList();

    public static void Chat()
    {
        var chat = (EnhancedGUIGlobalChat)null;
        var pregameChat = (EnhancedGUIPlayMultiplayerChat)null;
        var other = (Member)null;
        Online(_ =>
        {
            other = new Member("76561198000000102");
            chat = EnhancedGUIGlobalChat.Instance;
            // Typed into the global chat and sent with the chat key, as the input field's end of editing does.
            chat.chatInputField.text = "hello";
            Input.SetAxis("Send Chat", 1);
            chat.chatInputField.onEndEdit.Invoke(chat.chatInputField.text);
            Input.SetAxis("Send Chat", 0);
            other.Send((byte)ServerCommon.Operations.OperationCode.LobbyChatMessage, new Dictionary<byte, object> { { 1, "[Pilot102]: hi" } });
            RunUntil(() => Texts(chat.chatContent).Contains("[Pilot102]: hi") && other.Chat().Any(t => t.EndsWith("]: hello")), "the lobby chat did not arrive");

            // The pregame's own channel, which the other member follows.
            var room = CreatePregameFromBrowser();
            var channel = room.RoomInfo.RoomName + "_chat";
            other.Send((byte)ServerCommon.Operations.OperationCode.LobbyChatSubscribe, new Dictionary<byte, object> { { 1, channel } });
            pregameChat = EnhancedGUIPlayMultiplayerChat.Instance;
            RunUntil(() => !chat.chatRoot.activeSelf && pregameChat.chatRoot.activeSelf, "the pregame chat was not shown");
            // Typed into the pregame chat's field and sent with Enter.
            pregameChat.chatInput.Select();
            pregameChat.chatInput.text = "in the pregame";
            Input.SetKey(KeyCode.Return, true);
            RunUntil(() => pregameChat.chatInput.text == "", "the pregame chat was not sent");
            Input.SetKey(KeyCode.Return, false);
            other.Send((byte)ServerCommon.Operations.OperationCode.LobbyChatMessage, new Dictionary<byte, object> { { 1, "[Pilot102]: me too" }, { 2, channel } });
        }, () => Texts(pregameChat.chatContent).Contains("[Pilot102]: me too") && other.Chat().Any(t => t.EndsWith(": in the pregame")));
    }

    private static List<string> Texts(Component content) => content.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();

    [Fact]
    public void BattleChatToAllAndToTheTeamReachesTheOtherMember() => BootTests.Isolated(GetType(), nameof(BattleChat));

    public static void BattleChat()
    {
        var other = (Member)null;
        Online(_ =>
        {
            other = IntoBattle("76561198000000107");
            PhotonLauncher.GetInstance().SubmitCombatChat(PhotonLauncher.GetInstance().GetNickname(), "to all", false);
            other.OpRaiseEvent(17, new Hashtable { [0] = other.NickName, [1] = "to the team", [2] = true, [3] = 1 }, true, null);
        }, () => other.Events.Any(e => e.Code == 17 && (string)((Hashtable)e.Parameters[245])[1] == "to all")
                 && IngameHUD.Ref.GameChat.ChatMessageRoot.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(t => t.text.Contains("to the team")));
    }

    [Fact]
    public void InABattleTheHelicoptersSyncThroughTheServerAndTheGhostingRecorderTakesTheServersFrames() => BootTests.Isolated(GetType(), nameof(HelicopterSync));

    public static void HelicopterSync()
    {
        var other = (Member)null;
        var remote = (PhotonRemoteHelicopter)null;
        var local = (PhotonLocalHelicopter)null;
        var start = new Vector3(40, 50, -800);
        var step = 0;
        var localPosition = Vector3.zero;
        var localActor = 0;
        var frames = new List<uint>();
        Online(server =>
        {
            other = IntoBattle("76561198000000108");
            // As <local_hitbox_ghosting>true</local_hitbox_ghosting> in the special settings sets it.
            GameSettings.LocalHitboxGhosting = true;
            (local, remote) = BothHelicopters(other, start);
        }, () =>
        {
            // Each frame the other member's game sends its helicopter's controls and its position, a metre further on.
            var position = new HeliPosition { position = start + new Vector3(0, 0, ++step), direction = Vector3.zero };
            position.ToFloat();
            other.OpRaiseEvent(23, PhotonSerializer.EncodeControl(new HeliControl { forward = true }), false, null);
            other.OpRaiseEvent(21, PhotonSerializer.EncodePosition(position), true, null);
            localPosition = local.GetHeliTransform().position;
            localActor = PhotonLauncher.Starter.LocalPlayer.ID;
            frames = local.StateRecorder.Snapshots.Where(snapshot => snapshot.IsValid).Select(snapshot => snapshot.Frame).ToList();
            return remote.GetHeliTransform().position.z > start.z + 20 && other.Events.Any(e => e.Code == 22) && other.Events.Any(e => e.Code == 24);
        });
        // The local helicopter's position, as the other member received it from the server under the local actor number.
        var received = PhotonSerializer.DecodePosition((byte[])((Hashtable)other.Last(22).Parameters[ParameterCode.Data])[localActor]);
        received.FromFloat();
        Assert.Equal(localPosition.x, received.position.x, 1);
        // The server's frame numbers came with the positions, and the ghosting state recorder took its snapshots at them.
        Assert.True(PhotonStarter.ReceivedServerFrame > 0 && frames.Count > 1 && frames.Last() > frames.First());
    }

    /// <summary>
    /// In the battle: a key closes the loading screen and the boss starts the combat, the local player's first squad
    /// helicopter spawns, and the other member's helicopter, as its game announces it, appears as a remote one.
    /// </summary>
    internal static (PhotonLocalHelicopter, PhotonRemoteHelicopter) BothHelicopters(Member other, Vector3 start)
    {
        RunUntil(() =>
        {
            Input.SetKey(KeyCode.Space, Time.frameCount % 2 == 0);
            return !PhotonLauncher.Starter.IsRoomWaiting();
        }, "the combat did not start");
        Input.SetKey(KeyCode.Space, false);
        RunUntil(() => IngameHUD.Ref != null && CombatTests.ChooserRows().Any(), "the helicopter chooser was not shown");
        CombatTests.ChooserRows().First().Find("Base/Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        RunUntil(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null, "no local helicopter spawned");
        var announced = new PhotonInitialData("Mi-1MU", start, 0f, EnhancedNationTeam.TeamA, 1, 0, false, 0);
        announced.SetName(other.NickName);
        other.OpRaiseEvent(0, announced.ToHashtable(), true, new RaiseEventOptions { CachingOption = ExitGames.Client.Photon.LoadBalancing.EventCaching.ReplaceCache });
        RunUntil(() => PhotonLauncher.Starter.GetRemoteHelicopter(other.LocalPlayer.ID) != null, "the other member's helicopter did not appear");
        return (PhotonLauncher.Instance.CurrentLocalHelicopter, PhotonLauncher.Starter.GetRemoteHelicopter(other.LocalPlayer.ID));
    }

    [Fact]
    public void ALeftBattlesRunningRoomIsRejoinedFromTheBrowserThroughAReservedSlot() => BootTests.Isolated(GetType(), nameof(RejoinRunningRoom));

    public static void RejoinRunningRoom()
    {
        var room = "";
        Online(server =>
        {
            var other = IntoBattle("76561198000000110");
            room = PhotonLauncher.Starter.GetCurrentRoomName();
            // The combat menu's quit leaves the battle; the lobby comes back while the other member stays.
            OfflineBattleTests.QuitBattleFromMenu();
            RunUntil(() => !PhotonLauncher.GetInstance().IsInGame() && EnhancedGUILobby.Instance != null && PhotonLauncher.IsLobbyJoined
                           && server.Lobby.Rooms[room].Players.Count == 1, "the battle was not left");
            // The other member's game, now the room's master client, lists the teams anew.
            other.CurrentRoom.SetCustomProperties(new Hashtable { ["t1"] = new[] { other.NickName }, ["t2"] = new string[0] });
            LobbyTests.Tab("play").Button.onClick.Invoke();
            EnhancedGUIPlay.Instance.multiPlayerButton.onClick.Invoke();
            var browser = EnhancedGUIPlayBrowser.Instance;
            browser.gamemodeButtonPvE.selectionButton.onClick.Invoke();
            RunUntil(() => Rows(browser).Any(r => r.RoomInfo.RoomName == room) && !browser.refreshingInfo.IsActive, "the running room was not listed");
            Rows(browser).First(r => r.RoomInfo.RoomName == room).selectionButton.onClick.Invoke();
        }, () => PhotonLauncher.GetInstance().IsInGame() && PhotonLauncher.Starter.GetCurrentRoomName() == room && PhotonLauncher.Starter.CurrentRoom.Players.Count == 2);
    }

    [Fact]
    public void AJoinRefusedAsTheRoomClosesAfterTheReservationConnectsToTheLobbyAgain() => BootTests.Isolated(GetType(), nameof(RefusedJoin));

    /// <summary>
    /// The running room closes while the map loads for the slot reserved in it: the server refuses the join, the game
    /// leaves for the lobby and reconnects, signed in again.
    /// </summary>
    public static void RefusedJoin() => OnlineLobbyTests.Online(true, (server, problems) =>
    {
        Assert.True(Boot.RunUntil(() => EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsConnected && PlayersProfilesManager.GetInstance().GetPlayerProfile() != null || problems.Count > 0),
            "the online lobby did not come up: " + string.Join("; ", problems));
        var other = IntoBattle("76561198000000111");
        var room = PhotonLauncher.Starter.GetCurrentRoomName();
        OfflineBattleTests.QuitBattleFromMenu();
        RunUntil(() => !PhotonLauncher.GetInstance().IsInGame() && EnhancedGUILobby.Instance != null && PhotonLauncher.IsLobbyJoined
                       && server.Lobby.Rooms[room].Players.Count == 1, "the battle was not left");
        other.CurrentRoom.SetCustomProperties(new Hashtable { ["t1"] = new[] { other.NickName }, ["t2"] = new string[0] });
        LobbyTests.Tab("play").Button.onClick.Invoke();
        EnhancedGUIPlay.Instance.multiPlayerButton.onClick.Invoke();
        var browser = EnhancedGUIPlayBrowser.Instance;
        browser.gamemodeButtonPvE.selectionButton.onClick.Invoke();
        RunUntil(() => Rows(browser).Any(r => r.RoomInfo.RoomName == room) && !browser.refreshingInfo.IsActive, "the running room was not listed");
        Rows(browser).First(r => r.RoomInfo.RoomName == room).selectionButton.onClick.Invoke();
        RunUntil(() => PhotonLauncher.LevelIsLoading, "the map did not load for the reserved slot");
        server.Lobby.Rooms[room].IsOpen = false;
        var disconnected = false;
        Debug.Logged += (text, _) => disconnected |= text.Contains("PHOTON: Disconnected");
        RunUntil(() => disconnected && PhotonLauncher.Starter.State == ClientState.JoinedLobby && EnhancedMaster.MasterStatus == EnhancedMasterStatus.IsConnected,
            "the game did not connect again");
        // The game logs the server's refusal of the join, and the disconnect outside the aerodrome asks for the lobby it is in.
        problems.RemoveAll(p => p.Contains("Couldn't join game") || p.Contains("Can't restore lobby because we are already in hangar"));
        Assert.True(SteamAnswers(problems) == 0, string.Join("\n", problems));
    });

    [Fact]
    public void AfterItsDeathThePlayerSpectatesTheOtherMembersHelicopter() => BootTests.Isolated(GetType(), nameof(Spectate));

    public static void Spectate()
    {
        var remote = (PhotonRemoteHelicopter)null;
        var spectator = (SpectatorHUD)null;
        Online(server =>
        {
            var other = IntoBattle("76561198000000109");
            var (local, r) = BothHelicopters(other, new Vector3(40, 50, -800));
            remote = r;
            // Up, ahead, then diving into the ground: the local helicopter dies.
            Input.SetAxis("Climb", 1f);
            RunUntil(() => local.transform.position.y > 80f, "the helicopter did not climb");
            Input.SetAxis("Climb", 0f);
            Input.SetAxis("Move", 1f);
            EngineLoop.RunFrames(250);
            Input.SetAxis("Climb", -1f);
            RunUntil(() => local.IsDead(), "the helicopter did not die");
            Input.SetAxis("Climb", 0f);
            Input.SetAxis("Move", 0f);
            spectator = IngameHUD.Ref.GetComponentsInChildren<SpectatorHUD>(true).Single();
            RunUntil(() => spectator.isActiveAndEnabled, "the spectator's screen was not shown");
            var next = spectator.GetComponentsInChildren<Button>(true).Single(b => b.name == "Next");
            Assert.False(next.gameObject.activeInHierarchy, "the switch buttons show before spectating");
            spectator.GetComponentsInChildren<Button>(true).Single(b => b.name == "SpectateButton").onClick.Invoke();
            Assert.True(next.gameObject.activeInHierarchy, "the switch buttons were not shown");
            next.onClick.Invoke();
            // A right click on the screen picks the previous helicopter: the one teammate again.
            spectator.GetComponentsInChildren<PointerEvents>(true).Single().OnPointerClick(new UnityEngine.EventSystems.PointerEventData { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right });
        }, () => MatchLogic.Instance.SpectatorManager.IsSpectating && Following(MatchLogic.Instance.SpectatorManager.CameraController)?.IsRemote() == true);
    }

    /// <summary>The helicopter model the camera follows.</summary>
    private static ModelBehaviour Following(CameraController camera) =>
        (ModelBehaviour)typeof(CameraController).GetField("modelBeh", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(camera);

    /// <summary>Another player: the test's own connection to the server stand-in, signed in as its own identity.</summary>
    internal sealed class Member : LoadBalancingClient
    {
        private static readonly List<Member> All = new List<Member>();

        public readonly List<EventData> Events = new List<EventData>();

        public Member(string identity) : base(GameSettings.SpecialServer, "combat-helicopters", "1")
        {
            PhotonServer.Admit(identity);
            Identity = identity;
            All.Add(this);
            Connect(GameSettings.SpecialServer, AppId, AppVersion, "Pilot" + identity.Substring(identity.Length - 3), new AuthenticationValues(identity));
            RunUntil(() => State == ClientState.JoinedLobby, identity + " did not reach the lobby");
        }

        public string Identity { get; }

        public override void OnEvent(EventData eventData)
        {
            base.OnEvent(eventData);
            Events.Add(eventData);
        }

        public void Send(byte code, Dictionary<byte, object> parameters) => loadBalancingPeer.OpCustom(code, parameters, true);

        public EventData Last(byte code) => Events.LastOrDefault(e => e.Code == code);

        /// <summary>The lobby chat's messages received.</summary>
        public IEnumerable<string> Chat() => Events.Where(e => e.Code == (byte)EventCode.LobbyChatMessage).Select(e => (string)e.Parameters[200]);

        /// <summary>Takes each member's responses and events and sends its operations; true, to be used inside a frame's check.</summary>
        public static bool PumpAll()
        {
            foreach (var member in All)
            {
                while (member.loadBalancingPeer.DispatchIncomingCommands()) { }
                member.loadBalancingPeer.SendOutgoingCommands();
            }
            return true;
        }
    }
}
