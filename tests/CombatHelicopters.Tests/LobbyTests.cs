using System;
using System.Linq;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Player;
using Xunit;

/// <summary>The lobby's jobs, reached as a user would once offline play has started.</summary>
[Collection("Engine")]
public class LobbyTests
{
    /// <summary>From the offline lobby, runs <paramref name="job"/> and some frames after it; fails on any error logged meanwhile.</summary>
    private static void InOfflineLobby(Action job, Func<bool> done)
    {
        OfflineStart.Ensure();
        var before = OfflineStart.Problems.Count;
        job();
        Assert.True(Boot.RunUntil(() => done() || OfflineStart.Problems.Count > before), "the job did not finish");
        Assert.Empty(OfflineStart.Problems.Skip(before));
    }

    [Fact]
    public void TheLobbyShowsOfflineMode()
    {
        InOfflineLobby(() => { }, () => EnhancedGUILobby.Instance.offlineModeInfo.activeSelf);
    }
}
