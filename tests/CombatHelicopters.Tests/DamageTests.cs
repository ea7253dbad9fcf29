using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DamageTests
{
    [Fact]
    public void WeaponTableGivesDamageAndHelicopterRootsCollide()
    {
        EngineLoop.Reset();
        var table = new GameObject("weapons").AddComponent<WeaponDamage>();
        // Both entries share a name, and the first one (30 damage, 57 caliber) is the one looked
        // up.
        table.data = new[]
        {
            new WeaponDamage.WeaponDamageData {name = "S-5", damage = 30, caliber = 57},
            new WeaponDamage.WeaponDamageData {name = "S-5", damage = 99}
        };
        // One frame lets the table load before any lookup.
        EngineLoop.RunFrames(1);
        Assert.Equal((30f, 57f), (WeaponDamage.GetDamage("S-5"), WeaponDamage.GetCaliber("S-5")));
        // A helicopter root missing from the table still deals 150, and any other unknown name
        // deals 0.
        Assert.Equal(150f, WeaponDamage.GetDamage("mi24_Root"));
        Assert.Equal(0f, WeaponDamage.GetDamage("stone"));
        EngineLoop.Reset();
    }

    [Fact]
    public void HealthStaysInRangeAndAtZeroTheRuinReplacesTheObject()
    {
        EngineLoop.Reset();
        var ruin = new GameObject("ruin");
        var bunker = new GameObject("bunker");
        // The ruin is set through reflection while the bunker is inactive, so it is already in
        // place when the component activates.
        bunker.SetActive(false);
        var target = bunker.AddComponent<DamagableObject>();
        typeof(DamagableObject).GetField("DeadObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, ruin);
        bunker.SetActive(true);
        var changes = new List<float>();
        target.OnhealthChanged = (health, death) => changes.Add(health);

        Assert.Equal(10f, target.Health);
        Assert.False(ruin.activeSelf);
        target.SetHealth(4, new DeathData());
        // Negative health is clamped to 0, and setting 0 a second time raises no change event.
        target.SetHealth(-5, new DeathData());
        target.SetHealth(0, new DeathData());
        Assert.Equal(new List<float> {4, 0}, changes);
        Assert.False(target.IsAlive);
        Assert.Equal((false, true), (bunker.activeSelf, ruin.activeSelf));

        // Health above the maximum clamps to 10 and brings the bunker back in place of the ruin.
        // This overload raises no event.
        target.SetHealth(99);
        Assert.Equal(10f, target.Health);
        Assert.Equal(2, changes.Count);
        Assert.Equal((true, false), (bunker.activeSelf, ruin.activeSelf));
        EngineLoop.Reset();
    }
}
