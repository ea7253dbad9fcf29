using System;
using System.Collections.Generic;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>The engine stand-in's state is global: the start runs alone, not beside other tests.</summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

/// <summary>
/// The offline start, run once for every test of the collection: the game prepares its core once a process
/// (a second start is a fatal error by design), so the lobby's tests go on from the same start.
/// </summary>
public static class OfflineStart
{
    /// <summary>The errors and exceptions logged since the start began.</summary>
    public static readonly List<string> Problems = new List<string>();

    private static readonly Lazy<string> failure = new Lazy<string>(() =>
    {
        Debug.Logged += (text, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error) Problems.Add(text);
        };
        EngineLoop.Reset();
        Boot.Start();
        if (!Boot.RunUntil(() => Boot.MainMenuShown)) return "the main menu was not shown: " + string.Join("; ", Problems);
        Boot.PressOffline();
        if (!Boot.RunUntil(() => Boot.LocalPlayStarted)) return "local play did not start: " + string.Join("; ", Problems);
        return Problems.Count == 0 ? null : "the start logged errors: " + string.Join("; ", Problems);
    });

    /// <summary>Runs the start once; fails the calling test when it did not reach offline play or logged an error.</summary>
    public static void Ensure() => Assert.True(failure.Value == null, failure.Value);
}

[Collection("Engine")]
public class BootTests
{
    [Fact]
    public void TheBootReachesTheMainMenuAndOfflinePlayStarts()
    {
        OfflineStart.Ensure();
    }
}
