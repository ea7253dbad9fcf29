using System.Collections.Generic;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>The engine stand-in's state is global: the start runs alone, not beside other tests.</summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

[Collection("Engine")]
public class BootTests
{
    [Fact]
    public void TheBootReachesTheMainMenuAndOfflinePlayStarts()
    {
        var problems = new List<string>();
        void OnLog(string text, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error) problems.Add(text);
        }
        Debug.Logged += OnLog;
        try
        {
            EngineLoop.Reset();
            Boot.Start();
            Assert.True(Boot.RunUntil(() => Boot.MainMenuShown), "the main menu was not shown: " + string.Join("; ", problems));
            Boot.PressOffline();
            Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted), "local play did not start: " + string.Join("; ", problems));
            Assert.Empty(problems);
        }
        finally
        {
            Debug.Logged -= OnLog;
            EngineLoop.Reset();
        }
    }
}
