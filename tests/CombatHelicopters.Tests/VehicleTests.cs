using System.Linq;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>The mission's AI vehicles in an offline battle: the respawn's APC drives its route and fires at the helicopter in range.</summary>
[Collection("Engine")]
public class VehicleTests
{
    [Fact]
    public void AnEnemyApcDrivesItsRouteAndFiresAtTheHelicopter() => BootTests.Isolated(GetType(), nameof(DriveAndFire));

    public static void DriveAndFire() => CombatTests.InSandbox(heli =>
    {
        Assert.True(Boot.RunUntil(() => Object.FindObjectOfType<APCVehicle>() != null), "no vehicle of the mission spawned");
        var apc = Object.FindObjectOfType<APCVehicle>();
        var route = PathMap.GetPath("Route_1");
        var start = apc.transform.position;
        Assert.Equal(Vehicle.STATE_PATH, apc.state);
        // The helicopter climbs off its pad, where the APC's crew can see it.
        var pad = heli.transform.position;
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > pad.y + 60f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        var rounds = apc.GetComponentsInChildren<ParticleSystem>(true);
        Assert.True(Boot.RunUntil(() => rounds.Any(r => r.enableEmission)), "the vehicle did not fire at the helicopter");
        // Its gun is laid on the helicopter.
        var gun = apc.GetComponent<MovingTurretController>().shootingRoot;
        Assert.InRange(Vector3.Angle(gun.forward, heli.GetCenterPosition() - gun.position), 0f, 30f);
        var ahead = VectorExtensions.Distance2DXZ(start, route[route.Count - 1]) - VectorExtensions.Distance2DXZ(apc.transform.position, route[route.Count - 1]);
        Assert.True(ahead > 20f, "the vehicle did not drive along its route: " + ahead);
    });

    [Fact]
    public void AHovercraftKilledUnderWayDriftsOnUntilItStops() => BootTests.Isolated(GetType(), nameof(HovercraftDrift));

    /// <summary>A lander going 15 m/s when it dies coasts on, losing 2 m/s each second, and stops below 1 m/s: (15² - 1²) / 4 = 56 m.</summary>
    public static void HovercraftDrift() => CombatTests.InSandbox(heli =>
    {
        var craft = new GameObject("Lander");
        craft.transform.position = new Vector3(300f, 0f, 0f);
        craft.AddComponent<Rigidbody>();
        var lander = craft.AddComponent<AirCushionLander>();
        lander.aliveRoot = new GameObject("Alive");
        lander.deadRoot = new GameObject("Dead");
        lander.aliveRoot.transform.SetParent(craft.transform);
        lander.deadRoot.transform.SetParent(craft.transform);
        lander.out_speed = 15f;
        EngineLoop.RunFrames(1);
        lander.CommitDieDamage();
        Assert.True(Boot.RunUntil(() => lander.IsDead()), "the lander did not die");
        var start = craft.transform.position;
        var until = Time.time + 12f;
        Boot.RunUntil(() => Time.time > until);
        Assert.InRange(Vector3.Distance(start, craft.transform.position), 50f, 60f);
    });
}
