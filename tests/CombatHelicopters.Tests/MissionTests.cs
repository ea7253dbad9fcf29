using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>A mission's own jobs in an offline battle (radio chatter and music, achievements, fly-bys and airdrops, AI vehicles, mortars, cargo, troops).</summary>
[Collection("Engine")]
public class MissionTests
{
    [Fact]
    public void RadioChatterPlaysItsLinesAndTheMusicItsMapTheme() => BootTests.Isolated(GetType(), nameof(ChatterAndMusic));

    /// <summary>
    /// From the offline lobby into a battle opened with <paramref name="open"/> (the single-player screen's battle by
    /// default), the first squad helicopter chosen in the chooser; runs <paramref name="job"/> with it and fails on any logged error.
    /// </summary>
    internal static void InBattle(Action<PhotonLocalHelicopter> job, Action open = null)
    {
        BootTests.FromMainMenu(problems =>
        {
            Boot.PressOffline();
            Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted), "local play did not start: " + string.Join("; ", problems));
            (open ?? (() =>
            {
                OfflineBattleTests.OpenMode(p => p.singlePlayerButton);
                Assert.True(Boot.RunUntil(() => EnhancedGUIPlaySingleplayer.Instance.startBattleButton.interactable), "the battle could not be started");
                EnhancedGUIPlaySingleplayer.Instance.startBattleButton.onClick.Invoke();
            }))();
            // The loading screen waits for a key once the battle is loaded.
            Assert.True(Boot.RunUntil(() => Private<bool>(EnhancedGUILoading.Instance, "_waitForInput") || problems.Count > 0), "the battle did not load: " + string.Join("; ", problems));
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.RunFrames(2);
            Input.SetKey(KeyCode.Space, false);
            Assert.True(Boot.RunUntil(() => IngameHUD.Ref != null && Private<GameObject>(IngameHUD.Ref, "TabMenuObject").activeSelf || problems.Count > 0),
                "the helicopter chooser was not shown: " + string.Join("; ", problems));
            PhotonLauncher.Instance.HUDHelicopterChoosen(PlayerData.CurrentSquad.Helicopters[0]);
            Assert.True(Boot.RunUntil(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null || problems.Count > 0),
                "no helicopter spawned: " + string.Join("; ", problems));
            Assert.Empty(problems);
            job(PhotonLauncher.Instance.CurrentLocalHelicopter);
            Assert.Empty(problems);
        });
    }

    public static void ChatterAndMusic() => InBattle(heli =>
    {
        var audio = IngameHUD.Ref.GetComponentsInChildren<AudioInHUD>(true).Single();
        Assert.True(Boot.RunUntil(() => audio.soundtrackPlayer.clip != null), "no music was played");
        Assert.Equal("Tonkin.prime.var1", audio.soundtrackPlayer.clip.name);
        // Leaving the pad: the pilot calls it in, his callsign first.
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => OneShots(audio.radioChatterVoice).Count == 2), "no radio chatter was played");
        Input.SetAxis("Climb", 0f);
        Assert.Equal(new[] { "english.hawk.Hawk.1", "english.hawk.10.1" }, OneShots(audio.radioChatterVoice).Select(c => c.name));
    });

    /// <summary>The clips an audio source was given to play over its own (nothing is heard).</summary>
    private static List<AudioClip> OneShots(AudioSource source) => Private<List<AudioClip>>(source, "oneShots");

    private static T Private<T>(object owner, string field) =>
        (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
}
