using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using CombatHelicopters.Mobs.Air;
using UnityEngine;
using Xunit;

/// <summary>A mission's own jobs in an offline battle (a campaign's fly-by and airdrops, troops), with the player's input given through the engine's Input.</summary>
[Collection("Engine")]
public class MissionTests
{
    [Fact]
    public void KhostsParatrooperMissionFliesItsAn12OverTheDropPointsAndItsAirdropsLand() => BootTests.Isolated(GetType(), nameof(FlyByAndAirdrop));

    public static void FlyByAndAirdrop() => OfflineBattleTests.InBattle(() =>
    {
        OfflineBattleTests.OpenMode(p => p.campaignButton);
        var screen = EnhancedGUIPlayCampaign.Instance;
        screen.khostCampaign.selectionButton.onClick.Invoke();
        OfflineBattleTests.Next(screen.campaignMission);
        OfflineBattleTests.Next(screen.campaignMission);
        screen.startButton.onClick.Invoke();
    }, problems =>
    {
        Assert.IsType<MagistralThreeScript>(HistoricMissionMaster.Instance.missions[PlayerData.HistoricSettings.mission.num - 1]);
        // Half a minute in, the An-12 takes off on its route.
        AirplaneFlyBy flyBy = null;
        Assert.True(RunLong(() => (flyBy = UnityEngine.Object.FindObjectOfType<AirplaneFlyBy>()) != null || problems.Count > 0), "no fly-by started");
        // Over each of the three drop points it drops a stick of ten paratroopers, then flies on to its route's end.
        var drops = new HashSet<Airdrop>();
        Assert.True(RunLong(() =>
        {
            foreach (var drop in UnityEngine.Object.FindObjectsOfType<Airdrop>()) drops.Add(drop);
            return flyBy == null || problems.Count > 0;
        }), "the fly-by did not end");
        Assert.Equal(30, drops.Count);
        // Each stick comes down and lands (and is cleared a few seconds later).
        Assert.True(RunLong(() => drops.All(d => d == null || d.IsDead()) || problems.Count > 0), "the airdrops did not all land");
    });

    /// <summary>Runs frames for up to ten of the loop's spans (ten minutes of game time) until <paramref name="done"/>.</summary>
    private static bool RunLong(Func<bool> done)
    {
        for (int i = 0; i < 10; i++)
            if (Boot.RunUntil(done)) return true;
        return false;
    }

    [Fact]
    public void NguyensInfantryHuntStaysOpenWhileItsSoldiersLiveAndIsDoneOnceThePlayersGunsHaveShotThem() => BootTests.Isolated(GetType(), nameof(InfantryHunt));

    /// <summary>
    /// Nguyen's first mission: its secondary task, to find and destroy the enemy infantry at the mission's spawns, is open
    /// while they live; the player flies out to them, turns the aim onto each soldier in turn and fires the helicopter's
    /// gun, and once they are all shot the task is done.
    /// </summary>
    public static void InfantryHunt() => OfflineBattleTests.InBattle(() =>
    {
        OfflineBattleTests.OpenMode(p => p.campaignButton);
        EnhancedGUIPlayCampaign.Instance.startButton.onClick.Invoke();
    }, problems =>
    {
        var heli = PhotonLauncher.Instance.CurrentLocalHelicopter;
        var spawns = Assert.IsType<MissionOneScript>(HistoricMissionMaster.Instance.missions[0]).infantryToKill;
        List<WarriorController> Enemies() => spawns.SelectMany(s => Battlefield.GetSoldiersInRange(EnhancedNationTeam.TeamA, s.transform.position, s.radius)).Distinct().ToList();
        Transform Row() => TaskHUD.Instance.taskRoot.Cast<Transform>().FirstOrDefault(r => r.Find("Text").GetComponent<TMPro.TMP_Text>().text == "Find and destroy the infantry");
        string Status() => OfflineBattleTests.TaskStatus(Row());
        Assert.True(Boot.RunUntil(() => Row() != null || problems.Count > 0), "the hunt was not given");
        Assert.NotEmpty(Enemies());
        var centre = spawns.Aggregate(Vector3.zero, (sum, s) => sum + s.transform.position) / spawns.Count;
        // Out to 150 m short of them, at 30 m.
        var start = heli.transform.position;
        FlyTo(heli, centre + (start - centre).normalized * 150f, () => heli.transform.position.y < 30f);
        Assert.NotEqual("Done", Status());
        var gun = heli.GetWeapons()[1];
        var rounds = gun.Amount();
        for (int i = 0; i < 20000 && Enemies().Count > 0 && problems.Count == 0; i++)
        {
            // The aim turned onto the nearest soldier (his middle), the gun fired while it points at him.
            var target = Enemies().OrderBy(w => Vector3.Distance(w.transform.position, heli.transform.position)).First().transform.position + Vector3.up * 0.5f;
            var ray = CameraAim.ViewerRay;
            var to = target - ray.origin;
            float yaw = Mathf.DeltaAngle(Mathf.Atan2(ray.direction.x, ray.direction.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
            float pitch = Mathf.Asin(to.normalized.y) * Mathf.Rad2Deg - Mathf.Asin(ray.direction.y) * Mathf.Rad2Deg;
            Input.SetAxis("Move Aim Horizontal", Mathf.Clamp(yaw / 5f, -1f, 1f));
            Input.SetAxis("Move Aim Vertical", Mathf.Clamp(pitch / 5f, -1f, 1f));
            var muzzle = ((Component)gun).transform;
            Input.SetAxis("Fire", Vector3.Angle(muzzle.forward, target - muzzle.position) < 1.5f ? 1f : 0f);
            EngineLoop.RunFrames(1);
        }
        foreach (var axis in new[] { "Move Aim Horizontal", "Move Aim Vertical", "Fire" }) Input.SetAxis(axis, 0f);
        Assert.Empty(Enemies());
        Assert.True(gun.Amount() < rounds, "the gun was not fired");
        Assert.True(Boot.RunUntil(() => Status() == "Done" || problems.Count > 0), "the hunt was not done");
    });

    [Theory]
    [InlineData("Yak-24")]
    [InlineData("H-19")]
    public void TroopsDeployAtALandingZoneAndCaptureIt(string model) => BootTests.Isolated(GetType(), nameof(Troops), model);

    public static void Troops(string model) => CombatTests.InSandbox(heli =>
    {
        var aboard = heli.GetCurrentSoldierAmount();
        Assert.True(aboard > 0, "the helicopter carries no troops");
        var zone = UnityEngine.Object.FindObjectsOfType<LandingZone>().First(z => z.GetTeam() == EnhancedNationTeam.Unknown);
        FlyTo(heli, zone.transform.position);
        // Landed in the zone, the troops get off one by one and run to its capture point.
        var point = zone.GetComponentsInChildren<CapturePoint>().Single();
        Assert.True(Boot.RunUntil(() => point.GetSoldiersInside() > 0), "no soldier reached the capture point");
        Assert.True(heli.GetCurrentSoldierAmount() < aboard);
        Assert.Equal(heli.GetTeam(), point.GetTeam());
        Assert.Equal(heli.GetTeam(), zone.GetTeam());
    }, model: model);

    [Fact]
    public void ReconOfAnEnemyPostCountsTheVehiclesParkedAtIt() => BootTests.Isolated(GetType(), nameof(ReconPostVehicles));

    /// <summary>An enemy post where the respawn's APC stands: the recon task waits for the APC to be spotted too.</summary>
    public static void ReconPostVehicles() => CombatTests.InSandbox(heli =>
    {
        Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectOfType<APCVehicle>() != null), "no vehicle of the mission spawned");
        var apc = UnityEngine.Object.FindObjectOfType<APCVehicle>();
        var post = new GameObject("Post").AddComponent<InfantryUnitSpawn>();
        post.transform.position = apc.transform.position;
        post.radius = 50f;
        var master = SandboxMissionMaster.Instance;
        var recon = new MissionMaster.ReconEnemyInfantryPost(post, master.EnemyTeam);
        recon.Prepare(master);
        recon.RegularConditionRefresh(master);
        Assert.Equal("Scout the enemy posts: 1", recon.GetTaskString());
        Assert.False(recon.IsCompleted(master));
    });

    // ---- the rules the jobs rest on ----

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

    [Fact]
    public void AnAirdropShowsEachOfItsStagesWhenItsTimeComes()
    {
        EngineLoop.Reset();
        try
        {
            var crate = new GameObject("Crate");
            var drop = crate.AddComponent<AirdropObject>();
            // A first stage after 1 s, the next after 3 s.
            var first = new GameObject("Chute");
            var second = new GameObject("Landed");
            first.transform.SetParent(crate.transform);
            second.transform.SetParent(crate.transform);
            drop.DropStages.Add(new AirdropObject.AirdropStage { StageRoot = first, activateAt = 1f });
            drop.DropStages.Add(new AirdropObject.AirdropStage { StageRoot = second, activateAt = 3f });
            EngineLoop.RunFrames(75);
            Assert.True(first.activeSelf, "the first stage is not shown once its time came");
            Assert.False(second.activeSelf, "the second stage is shown before its time");
            EngineLoop.RunFrames(125);
            Assert.False(first.activeSelf, "the first stage is still shown after the second one came");
            Assert.True(second.activeSelf, "the second stage is not shown once its time came");
        }
        finally { EngineLoop.Reset(); }
    }

    /// <summary>
    /// Flies the helicopter with the player's axes to <paramref name="target"/> and lands there: up, turned and kept
    /// toward it with the aim, forward at 20 m/s, braked 35 m short, then down holding the spot (until
    /// <paramref name="down"/>, if given, instead of the landing).
    /// </summary>
    internal static void FlyTo(PhotonLocalHelicopter heli, Vector3 target, Func<bool> down = null)
    {
        down ??= heli.IsLanded;
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 70f), "the helicopter did not take off");
        Input.SetAxis("Climb", 0f);
        float Bearing() => Mathf.DeltaAngle(heli.transform.eulerAngles.y, Mathf.Atan2(target.x - heli.transform.position.x, target.z - heli.transform.position.z) * Mathf.Rad2Deg);
        float Distance() => Vector2.Distance(new Vector2(heli.transform.position.x, heli.transform.position.z), new Vector2(target.x, target.z));
        float Speed() => heli.GetHeliData().position.GetForwardSpeed();
        for (int i = 0; i < 500 && Mathf.Abs(Bearing()) > 2f; i++)
        {
            Input.SetAxis("Move Aim Horizontal", Mathf.Clamp(Bearing() / 30f, -1f, 1f));
            EngineLoop.RunFrames(1);
        }
        Input.SetAxis("Move Aim Horizontal", 0f);
        for (int i = 0; i < 5000 && Distance() > 35f; i++)
        {
            Input.SetAxis("Move", Speed() < 20f ? 1f : 0f);
            Input.SetAxis("Move Aim Horizontal", Distance() > 60f ? Mathf.Clamp(Bearing() / 30f, -1f, 1f) : 0f);
            // Over the map's bunkers, at 70 to 90 m.
            Input.SetAxis("Climb", heli.transform.position.y > 90f ? -1f : heli.transform.position.y < 70f ? 1f : 0f);
            EngineLoop.RunFrames(1);
        }
        Input.SetAxis("Move Aim Horizontal", 0f);
        Input.SetAxis("Move", -1f);
        Input.SetAxis("Climb", 0f);
        Assert.True(Boot.RunUntil(() => Speed() < 1f), "the helicopter did not slow down");
        Input.SetAxis("Move", 0f);
        // Down, holding the spot: the speed along the heading (from the last frame's move) steered toward the target.
        Input.SetAxis("Climb", -1f);
        var last = heli.transform.position;
        for (int i = 0; i < 3000 && !down(); i++)
        {
            EngineLoop.RunFrames(1);
            var position = heli.transform.position;
            var along = Vector3.Dot(position - last, heli.transform.forward) / Time.deltaTime;
            var wanted = Mathf.Clamp(Vector3.Dot(target - position, heli.transform.forward) / 5f, -5f, 5f);
            Input.SetAxis("Move", along < wanted - 0.3f ? 1f : along > wanted + 0.3f ? -1f : 0f);
            last = position;
        }
        foreach (var axis in new[] { "Move", "Climb", "Move Aim Horizontal" }) Input.SetAxis(axis, 0f);
        Assert.True(down(), "the helicopter did not come down");
    }

}
