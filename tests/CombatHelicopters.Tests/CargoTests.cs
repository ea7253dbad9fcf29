using System.Linq;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>Cargo in an offline battle: a crate hooked at a cargo place, carried and set down where a mission wants it.</summary>
[Collection("Engine")]
public class CargoTests
{
    [Fact]
    public void ACrateIsHookedAtItsCargoPlaceCarriedAndSetDownWhereTheMissionWantsIt() => BootTests.Isolated(GetType(), nameof(Carry));

    /// <summary>
    /// In the counter-insurgency mode, whose tasks include carrying a crate to a friendly landing zone: the crate put on
    /// the team's cargo place is hooked from a hover, flown to the nearest friendly zone and lowered until it stands.
    /// </summary>
    public static void Carry() => CombatTests.InSandbox(heli =>
    {
        var place = Object.FindObjectsOfType<CargoPlace>().Single(p => p.team == (int)heli.GetTeam());
        Assert.True(Boot.RunUntil(() => Object.FindObjectsOfType<CargoBehaviour>().Any(c => c.cargoTeam == place.team)), "no crate was put on the cargo place");
        var crate = Object.FindObjectsOfType<CargoBehaviour>().Single(c => c.cargoTeam == place.team);
        Assert.Equal(CargoBehaviour.CargoState.CARGO_DEPLOYED, crate.GetState());
        var zone = Object.FindObjectsOfType<LandingZone>().Where(z => z.GetTeam() == heli.GetTeam())
            .OrderBy(z => Vector3.Distance(z.transform.position, place.transform.position)).First();
        var task = new MissionMaster.MissionTransferCargo(zone);
        Assert.False(task.IsCompleted(CombatHelicopters.Common.SandboxMissionMaster.Instance));
        // Over the crate, down until the hook hangs at its connection point, then the hook key.
        MissionTests.FlyTo(heli, crate.transform.position, () => crate.GetAttachingDistance(heli) < 2f);
        Press("Hook Cargo");
        Assert.Equal(CargoBehaviour.CargoState.CARGO_CONNECTED, crate.GetState());
        Assert.True(crate.IsAttachedTo(heli));
        // Carried to the zone and lowered slowly: it stands on the ground by itself and the hook is free.
        MissionTests.FlyTo(heli, zone.transform.position, () => crate.GetState() != CargoBehaviour.CargoState.CARGO_CONNECTED);
        Assert.Equal(CargoBehaviour.CargoState.CARGO_DEPLOYED, crate.GetState());
        Assert.False(crate.IsAttachedTo(heli));
        Assert.True(Vector2.Distance(crate.GetXZ(), zone.transform.position.GetXZ()) < 100f, "the crate stands away from the zone: " + crate.transform.position);
        Assert.True(task.IsCompleted(CombatHelicopters.Common.SandboxMissionMaster.Instance), "the zone's cargo task is not done");
    }, settings: s => OfflineBattleTests.Next(s.optionTimeOfDay));

    private static void Press(string action)
    {
        Input.SetAxis(action, 1f);
        EngineLoop.RunFrames(2);
        Input.SetAxis(action, 0f);
        EngineLoop.RunFrames(2);
    }
}
