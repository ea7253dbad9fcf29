using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Player;
using CombatHelicopters.Mobs.Air;
using UnityEngine;
using Xunit;

/// <summary>A mission's own jobs in an offline battle (radio chatter and music, airdrops), with the player's input given through the engine's Input.</summary>
[Collection("Engine")]
public class MissionTests
{
    [Fact]
    public void RadioChatterPlaysItsLinesAndTheMusicItsMapTheme() => BootTests.Isolated(GetType(), nameof(ChatterAndMusic));

    public static void ChatterAndMusic() => CombatTests.InSandbox(heli =>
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

    [Fact]
    public void AnAirdropStillFallingAtItsLandingTimeStaysOverItsLandingPoint()
    {
        EngineLoop.Reset();
        try
        {
            var crate = new GameObject("Crate");
            crate.transform.position = new Vector3(0f, 100f, 0f);
            var drop = crate.AddComponent<Airdrop>();
            drop.SetDropObject(crate.AddComponent<AirdropObject>());
            // A slow fall: still in the air when its second of flight is over.
            drop.SetDropRoute(new AirDropRoute { Altitude = 100f, LandPosition2D = new Vector2(30f, -40f), AirtimeSeconds = 1f, DropSpeed = 10f });
            EngineLoop.RunFrames(150);
            Assert.InRange(crate.transform.position.x, 29.9f, 30.1f);
            Assert.InRange(crate.transform.position.z, -40.1f, -39.9f);
            Assert.InRange(crate.transform.position.y, 60f, 75f);
        }
        finally { EngineLoop.Reset(); }
    }

    /// <summary>The clips an audio source was given to play over its own (nothing is heard).</summary>
    private static List<AudioClip> OneShots(AudioSource source) =>
        (List<AudioClip>)typeof(AudioSource).GetField("oneShots", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source);
}
