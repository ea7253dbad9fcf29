using CombatHelicopters.Common;
using UnityEngine;
using Xunit;

public class FlightModelTests
{
    [Fact]
    public void CargoLowersTopSpeedByTheSpeedDropAndSlowsInertiaDecayByTheInertiaIncrease()
    {
        EngineLoop.Reset();
        var perf = new GameObject("mi8").AddComponent<EnhancedNewFlightPerf>();
        perf.cargoSpeedDropPercent = 20;
        perf.cargoInertiaIncreasePercent = 50;
        // 56 less 20% is 44.8.
        Assert.Equal(44.8f, perf.GetSpeed(56, true), 3);
        Assert.Equal(56f, perf.GetSpeed(56, false));
        // Without cargo, a speed of 8 comes back as 10.
        Assert.Equal(10f, perf.GetSpeed(8, false));
        // With cargo, 2 becomes 1, 0.6 becomes 0.5 and 70 becomes 35.
        Assert.Equal(1f, perf.GetInertiaDecrease(2, true));
        Assert.Equal(0.5f, perf.GetInertiaDecrease(0.6f, true));
        Assert.Equal(35f, perf.GetInertiaRedistribution(70, true));

        // The older flight model applies the same cargo speed drop.
        var older = new GameObject("mi8-003").AddComponent<NewFlightPerf>();
        older.cargoSpeedDropPercent = 20;
        older.cargoInertiaIncreasePercent = 50;
        Assert.Equal(44.8f, older.GetSpeed(56, true), 3);
        EngineLoop.Reset();
    }
}
