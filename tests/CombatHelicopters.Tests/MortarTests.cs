using System;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>The infantry weapon in an offline battle: a mortar crew put down and its strike called, with the player's input given through the engine's Input.</summary>
[Collection("Engine")]
public class MortarTests
{
    [Theory]
    [InlineData("Yak-24")]
    [InlineData("H-19")]
    public void AMortarCrewPutDownFromTheHelicopterSetsUpItsMortar(string model) => BootTests.Isolated(GetType(), nameof(DeployMortar), model);

    public static void DeployMortar(string model) => WithMortarCrew(heli =>
    {
        var spot = PutDownMortar(heli);
        var turret = JEM.Unity.Common.JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.Turrets.Single();
        Assert.Equal(DynamicTurretsManager.TurretType.Mortar, turret.TurretType);
        Assert.Equal(heli.GetTeam(), turret.GetTeam());
        Assert.Equal(2, turret.GetSoldiersInside());
        Assert.True(Vector3.Distance(spot, turret.transform.position) < 10f, "the mortar is not where the crew was sent: " + turret.transform.position);
        // The crew became the mortar's, which the team's mortars list for a strike.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<MortarHandler>());
        Assert.Same(turret.GetComponent<MortarController>(), JEM.Unity.Common.JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.TeamMortars.Single().Mortar);
    }, model);

    [Fact]
    public void AMortarStrikeCalledFromTheHelicopterDamagesItsTarget() => BootTests.Isolated(GetType(), nameof(MortarStrike));

    public static void MortarStrike() => WithMortarCrew(heli =>
    {
        PutDownMortar(heli);
        // Weapons are stowed while landed: up into a hover first.
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 40f), "the helicopter did not take off");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(50);
        CombatTests.Press("Select Artillery");
        Assert.Equal(6, heli.GetCurrentWeapon());
        // A target where the artillery view's aim lands, as a mission places a bunker.
        var aim = CameraAim.FarAim;
        var target = new GameObject("Bunker");
        target.SetActive(false);
        target.transform.position = aim;
        target.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
        var bunker = target.AddComponent<DamagableObject>();
        typeof(DamagableObject).GetField("DeadObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(bunker, new GameObject("BunkerRuin"));
        target.SetActive(true);
        // The aim held still: the strike's spread narrows to its least.
        Assert.True(Boot.RunUntil(() => JEM.Unity.Common.JEMSingletonBehaviour<MatchLogic>.Instance.MortarsController.DamageRadius <= 20f), "the strike's spread did not narrow");
        CombatTests.Press("Fire");
        Assert.True(Boot.RunUntil(() => bunker.Health < bunker.MaxHealth), "the strike did not damage the target: " + bunker.Health);
    });

    /// <summary>
    /// Flies 500 m ahead and lands, looks down at the ground in reach and puts the mortar crew down there; returns the
    /// spot, once the crew has set its mortar up.
    /// </summary>
    internal static Vector3 PutDownMortar(PhotonLocalHelicopter heli)
    {
        MissionTests.FlyTo(heli, heli.transform.position + new Vector3(0f, 0f, 500f));
        for (int i = 0; i < 300 && !heli.IsPossibleToDeployTroops(); i++)
        {
            Input.SetAxis("Move Aim Vertical", -0.3f);
            EngineLoop.RunFrames(1);
        }
        Input.SetAxis("Move Aim Vertical", 0f);
        Assert.True(heli.IsPossibleToDeployTroops(), "no ground in reach to put troops down on");
        var spot = CameraAim.Aim;
        // The crew gets off at a press between the regulars' drops: the player presses again until it does.
        for (int i = 0; i < 100 && !UnityEngine.Object.FindObjectsOfType<MortarHandler>().Any(); i++)
        {
            Input.SetAxis("Drop Mortar", i % 2 == 0 ? 1f : 0f);
            EngineLoop.RunFrames(1);
        }
        Input.SetAxis("Drop Mortar", 0f);
        Assert.True(Boot.RunUntil(() => JEM.Unity.Common.JEMSingletonBehaviour<MatchLogic>.Instance.DynamicTurretsManager.Turrets.Count > 0), "no mortar was set up");
        return spot;
    }

    /// <summary>Into a sandbox battle in the Yak-24 (or <paramref name="model"/>), with a mortar crew (two soldiers) aboard as the squad editor adds them.</summary>
    internal static void WithMortarCrew(Action<PhotonLocalHelicopter> job, string model = "Yak-24") => CombatTests.InSandbox(job, () =>
        Assert.True(PlayerData.CurrentSquad.Helicopters.Find(h => h.Model == model).AddSoldierOfType((int)WarriorTypes_Deprecated.Mortar, 2)), model: model);
}
