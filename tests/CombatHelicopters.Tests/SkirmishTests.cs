using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>A PvP capture-zone match (Skirmish) online, on the map's PvP mode (mode_1), against the server stand-in.</summary>
[Collection("Engine")]
public class SkirmishTests
{
    /// <summary>The game's team points event (Constants' EV_TEAM_POINTS_UPDATE, internal to the game).</summary>
    private const byte TeamPointsUpdate = 16;

    [Fact]
    public void APvPMatchCountsBothTeamsPointsFromTheirZonesAndEndsWhenOneTeamReachesThePointsToWin() => BootTests.Isolated(GetType(), nameof(Skirmish));

    [Fact]
    public void AZoneCountMatchEndsWhenOneTeamHoldsEveryLandingZone() => BootTests.Isolated(GetType(), nameof(ZoneCount));

    public static void Skirmish()
    {
        var other = (OnlinePlayTests.Member)null;
        var results = (ServerCommon.DataClasses.MatchResults)null;
        var won = false;
        OnlinePlayTests.Online(_ =>
        {
            other = Start();

            // Side A's soldiers hold two landing zones' capture points, side B's one; a short match.
            MapDescriptor.Ref.pointsToWin = 210;
            var capturePoints = Object.FindObjectsOfType<CapturePoint>().ToDictionary(p => p.transform.parent.name);
            capturePoints["LZ_1"].RestorePosition(EnhancedNationTeam.TeamA);
            capturePoints["LZ_2"].RestorePosition(EnhancedNationTeam.TeamA);
            capturePoints["LZ_4"].RestorePosition(EnhancedNationTeam.TeamB);
        }, () =>
        {
            results = PhotonLauncher.GetInstance().GetMatchResults();
            won = Battlefield.IsGameWon();
            return Battlefield.IsGameEnded() && results != null;
        });

        // Side A gained a point a second for the zone more it holds; both sides' points went to the other member.
        var points = (Hashtable)other.Events.Last(e => e.Code == TeamPointsUpdate).Parameters[ParameterCode.Data];
        Assert.True((int)points[1] > 0 && (int)points[2] == 0);
        Assert.Equal(EnhancedNationTeam.TeamA, results.WinnerTeam);
        Assert.True(results.WinnerPoints >= 100f && results.LoserPoints > 0f && results.LoserPoints < 100f);
        Assert.True(won);
    }

    public static void ZoneCount()
    {
        var results = (ServerCommon.DataClasses.MatchResults)null;
        OnlinePlayTests.Online(_ =>
        {
            Start();
            // The map scored by the share of landing zones held; side A's soldiers take every one.
            MapDescriptor.Ref.gameModeSimple = false;
            MapDescriptor.Ref.gameModeSimpleCount = true;
            foreach (var point in Object.FindObjectsOfType<CapturePoint>()) point.RestorePosition(EnhancedNationTeam.TeamA);
        }, () => (results = PhotonLauncher.GetInstance().GetMatchResults()) != null && Battlefield.IsGameEnded());

        // It ended on the zones, not on the match timer.
        Assert.False(Battlefield.IsTimerExpired());
        Assert.Equal(EnhancedNationTeam.TeamA, results.WinnerTeam);
        Assert.Equal(100f, results.WinnerPoints);
    }

    /// <summary>The local game's PvP pregame, a second member on side B; the local game starts it and is the room's boss.</summary>
    private static OnlinePlayTests.Member Start()
    {
        var room = OnlinePlayTests.CreatePregameFromBrowser();
        var pregame = room.RoomInfo.RoomName;
        var other = new OnlinePlayTests.Member("76561198000000111");
        other.Send((byte)ServerCommon.Operations.OperationCode.JoinPregame, new Dictionary<byte, object> { { 1, pregame }, { 2, 2 }, { 3, other.NickName } });
        OnlinePlayTests.RunUntil(() => EnhancedGUIPlayMultiplayerLobby.PregameRoomDetails?.CurrentSize == 2, "the second member did not join the pregame");
        room.startBattleButton.onClick.Invoke();
        OnlinePlayTests.RunUntil(() => PhotonLauncher.GetInstance().IsInGame() && PhotonLauncher.Starter.GetCurrentRoomName() == pregame, "the PvP battle's room was not joined");
        other.LocalPlayer.SetCustomProperties(new Hashtable { ["t"] = 2, ["a"] = other.NickName, ["s"] = other.Identity });
        other.OpJoinRoom(pregame);
        OnlinePlayTests.RunUntil(() =>
        {
            Input.SetKey(KeyCode.Space, Time.frameCount % 2 == 0);
            return other.State == ClientState.Joined && !PhotonLauncher.Starter.IsRoomWaiting();
        }, "the combat did not start");
        Input.SetKey(KeyCode.Space, false);
        return other;
    }
}
