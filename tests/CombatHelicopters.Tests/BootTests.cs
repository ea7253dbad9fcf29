using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>The engine stand-in's state is global: the start runs alone, not beside other tests.</summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

[Collection("Engine")]
public class BootTests
{
    /// <summary>
    /// Boots to the main menu and runs <paramref name="body"/> with the errors and exceptions logged so far. The server
    /// list's and the login background's download errors are left out: their fixed web addresses are never reached, as
    /// the stand-in sends nothing. <paramref name="started"/>, if given, runs once the scenes are registered, before the
    /// first frame.
    /// </summary>
    internal static void FromMainMenu(Action<List<string>> body, Action started = null)
    {
        var problems = new List<string>();
        void OnLog(string text, LogType type)
        {
            if ((type == LogType.Exception || type == LogType.Error) && !text.Contains("EnhancedServerList.DownloadServerList")
                && !text.Contains("LoginBackgroundEvent.CheckBackgroundEvents")) problems.Add(text);
        }
        Debug.Logged += OnLog;
        try
        {
            EngineLoop.Reset();
            Boot.Start();
            started?.Invoke();
            Assert.True(Boot.RunUntil(() => Boot.MainMenuShown), "the main menu was not shown: " + string.Join("; ", problems));
            body(problems);
        }
        finally
        {
            Debug.Logged -= OnLog;
            EngineLoop.Reset();
        }
    }

    /// <summary>
    /// Runs a public static method of this test assembly (with <paramref name="args"/>) in a fresh load context: the game's own static state (a start
    /// that was made, the master's status) lasts after <see cref="EngineLoop.Reset"/>, so each further start runs in its own copy.
    /// Types named by saved data (the squads' BinaryFormatter stream) are looked up in that copy too.
    /// </summary>
    internal static void Isolated(Type type, string method, params object[] args)
    {
        var context = new FreshContext();
        var copy = context.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
        using var reflection = context.EnterContextualReflection();
        try { copy.GetMethod(method).Invoke(null, args); }
        catch (TargetInvocationException e) { throw new Exception(e.InnerException?.ToString()); }
    }

    private sealed class FreshContext : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    [Fact]
    public void TheBootReachesTheMainMenuAndOfflinePlayStarts()
    {
        FromMainMenu(problems =>
        {
            Boot.PressOffline();
            Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted), "local play did not start: " + string.Join("; ", problems));
            Assert.Empty(problems);
        });
    }
}
