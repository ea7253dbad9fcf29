using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Signal smoke in an offline battle: the player drops none himself (no action of his does); a mission marks its zone.</summary>
[Collection("Engine")]
public class SmokeTests
{
    [Fact]
    public void TheReconInfiltrationTaskMarksItsLandingPlaceWithSignalSmoke() => BootTests.Isolated(GetType(), nameof(Infiltrate));

    /// <summary>
    /// In the counter-insurgency mode an empty infantry spawn with a friendly landing zone gives the task of landing a
    /// recon group there: prepared, it drops the loader's landing signal smoke on the ground at the spawn.
    /// </summary>
    public static void Infiltrate() => CombatTests.InSandbox(heli =>
    {
        var master = COINMissionMaster.Instance;
        var spawn = Object.FindObjectsOfType<InfantryUnitSpawn>().Single();
        Assert.True(spawn.IsEmpty());
        var zone = Battlefield.GetLandingZoneCloseBy(spawn.transform.position, heli.GetTeam());
        Assert.NotNull(zone);
        Assert.Empty(Object.FindObjectsOfType<SignalSmokeEntity>());
        var task = new MissionMaster.InfiltrateReconGroup(spawn, zone);
        task.Prepare(master);
        EngineLoop.RunFrames(2);
        var smoke = Object.FindObjectsOfType<SignalSmokeEntity>().Single();
        Assert.StartsWith(CombatHelicopters.Common.HelicopterLoader.Instance.landingSignalSmoke.name, smoke.name);
        Assert.True(Vector2.Distance(smoke.transform.position.GetXZ(), spawn.transform.position.GetXZ()) <= spawn.radius, "the smoke is away from the spawn: " + smoke.transform.position);
        Assert.InRange(smoke.transform.position.y, -0.5f, 0.5f);
        // Prepared again (as after the network), the same place keeps its one smoke.
        task.PrepareAfterNetwork(master);
        EngineLoop.RunFrames(2);
        Assert.Single(Object.FindObjectsOfType<SignalSmokeEntity>());
    }, settings: s => OfflineBattleTests.Next(s.optionTimeOfDay));
}
