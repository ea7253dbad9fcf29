using System;
using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>Flight and combat in an offline battle, with the player's input given through the engine's Input.</summary>
[Collection("Engine")]
public class CombatTests
{
    /// <summary>
    /// From the offline start into a sandbox battle: the play tab's single-player mode, its start button, then the
    /// chooser's first helicopter; runs <paramref name="job"/> with the local helicopter and fails on any logged error.
    /// <paramref name="settings"/>, if given, picks the screen's game settings first. With <paramref name="model"/>, the
    /// chooser's row of that model is taken (a model the squad lacks: the US side's squad that holds it picked first).
    /// </summary>
    internal static void InSandbox(Action<PhotonLocalHelicopter> job, Action beforeChoosing = null, int row = 0,
        Action<CombatHelicopters.Enhanced.GUI.Lobby.EnhancedGUIGameSettings> settings = null, Action inLobby = null, string model = null)
    {
        // Every wait below also stops on a logged problem, so a failure reports the errors and not
        // only a timeout.
        BootTests.FromMainMenu(problems =>
        {
            Boot.PressOffline();
            // The lobby's background-event download fails as the server list's does: the stand-in sends nothing.
            Debug.Logged += (t, k) => { if (t.Contains("LoginBackgroundEvent")) problems.Remove(t); };
            Assert.True(Boot.RunUntil(() => Boot.LocalPlayStarted), "local play did not start: " + string.Join("; ", problems));
            inLobby?.Invoke();
            OfflineBattleTests.OpenMode(p => p.singlePlayerButton);
            var screen = CombatHelicopters.Enhanced.GUI.Lobby.EnhancedGUIPlaySingleplayer.Instance;
            Assert.True(Boot.RunUntil(() => screen.startBattleButton.interactable || problems.Count > 0), "the sandbox could not be started: " + string.Join("; ", problems));
            settings?.Invoke(screen.gameSettings);
            // The chooser lists the current squad, so a model outside it needs a US squadron that
            // holds it selected first.
            if (model != null && !PlayerData.CurrentSquad.Helicopters.Exists(h => h.Model == model))
            {
                screen.squadronNationUSA.isOn = true;
                screen.squadrons.GetComponentsInChildren<CombatHelicopters.Enhanced.GUI.GUIInfoProviderSquadron>().First(s => s.SquadronData.Helicopters.Exists(h => h.Model == model)).selectButton.onClick.Invoke();
            }
            screen.startBattleButton.onClick.Invoke();
            var loading = CombatHelicopters.Enhanced.GUI.EnhancedGUILoading.GetInstance();
            // The loading is done when its press-any-key hint shows; Space held for one frame
            // passes it.
            Assert.True(Boot.RunUntil(() => Private<JEM.Unity.UI.Animation.UIFadeAnimation>(loading, "pressAnyKeyInfo").gameObject.activeSelf || problems.Count > 0), "the battle did not load: " + string.Join("; ", problems));
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.RunFrames(1);
            Input.SetKey(KeyCode.Space, false);
            Assert.True(Boot.RunUntil(() => IngameHUD.Ref != null && TabMenuShown() && ChooserRows().Any() || problems.Count > 0),
                "the helicopter chooser was not shown: " + string.Join("; ", problems));
            // The player looks the chooser over while the room is joined.
            Assert.True(Boot.RunUntil(() => CombatStatistics.CombatRecords.ContainsKey(PhotonLauncher.Starter.LocalPlayerId()) || problems.Count > 0),
                "the local player was not recorded: " + string.Join("; ", problems));
            beforeChoosing?.Invoke();
            // Rows follow squad order: with a model, its index in the current squad picks the row,
            // and a model still missing gives -1 and makes ElementAt throw.
            ChooserRows().ElementAt(model == null ? row : PlayerData.CurrentSquad.Helicopters.FindIndex(h => h.Model == model)).Find("Base/Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(Boot.RunUntil(() => PhotonLauncher.Instance.CurrentLocalHelicopter != null || problems.Count > 0),
                "no helicopter spawned: " + string.Join("; ", problems));
            if (model != null) Assert.Equal(model, PhotonLauncher.Instance.CurrentLocalHelicopter.GetModelName());
            // Checked before the job too, so a setup error fails here, before the job runs.
            Assert.Empty(problems);
            job(PhotonLauncher.Instance.CurrentLocalHelicopter);
            Assert.Empty(problems);
        });
    }

    /// <summary>The chooser's rows, one a squad helicopter.</summary>
    internal static IEnumerable<Transform> ChooserRows() =>
        IngameHUD.Ref.GetComponentsInChildren<CombatHelicopters.HUD.Game.TabMenu.SquadHUD>(true).Single().squadList.Cast<Transform>();

    /// <summary>
    /// Each fact runs its static method by name through BootTests.Isolated.
    /// </summary>
    [Fact]
    public void TheHelicopterTakesOffFliesTurnsAndLandsWithTheHudFollowing() => BootTests.Isolated(typeof(CombatTests), nameof(Fly));

    public static void Fly() => InSandbox(heli =>
    {
        var meters = IngameHUD.Ref.GetComponentsInChildren<MetersHUD>(true).Single();
        var pad = heli.transform.position;
        Assert.Equal(PlayerData.CurrentSquad.Helicopters[0].Model, heli.GetModelName());
        // The spawn must lie within 1 m of a red helipad, compared at the spawn's own height.
        Assert.Contains(BaseHelipad.redHelipads, p => Vector3.Distance(new Vector3(p.x, pad.y, p.z), pad) < 1f);
        Assert.True(heli.GetHeliData().position.landing, "the helicopter did not start on its pad");
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > pad.y + 80f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        Assert.False(heli.GetHeliData().position.landing);
        EngineLoop.RunFrames(2);
        // The two frames let the HUD catch up; the altimeter must read the rounded height within
        // 1, e.g. 87.6 m allows 87 to 89.
        Assert.InRange(int.Parse(Reading(meters, "AltimeterReading")), Mathf.RoundToInt(heli.transform.position.y) - 1, Mathf.RoundToInt(heli.transform.position.y) + 1);
        Input.SetAxis("Move", 1f);
        EngineLoop.RunFrames(250);
        var speed = heli.GetHeliData().position.GetForwardSpeed();
        Assert.True(speed > 20f, "the helicopter did not speed up: " + speed);
        Assert.True(Vector3.Distance(pad, heli.transform.position) > 100f, "the helicopter did not fly forward");
        // The speedometer shows km/h, 3.6 times the forward speed in m/s: 25 m/s must read 88 to
        // 92.
        Assert.InRange(int.Parse(Reading(meters, "SpeedometerReading")), Mathf.RoundToInt(3.6f * speed) - 2, Mathf.RoundToInt(3.6f * speed) + 2);
        var heading = heli.transform.eulerAngles.y;
        Hold("Move Aim Horizontal", 50);
        EngineLoop.RunFrames(100);
        // DeltaAngle handles the wrap at 360, so 350 to 15 counts as 25 degrees.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(heading, heli.transform.eulerAngles.y)) > 20f, "the helicopter did not turn: " + heading + " -> " + heli.transform.eulerAngles.y);
        Input.SetAxis("Move", -1f);
        Assert.True(Boot.RunUntil(() => heli.GetHeliData().position.GetForwardSpeed() < 1f), "the helicopter did not slow down");
        Input.SetAxis("Move", 0f);
        Input.SetAxis("Climb", -1f);
        Assert.True(Boot.RunUntil(() => heli.GetHeliData().position.landing), "the helicopter did not land");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(2);
        // On the ground means less than 1 m above the pad's starting height.
        Assert.True(heli.transform.position.y < pad.y + 1f, "the helicopter is not on the ground: " + heli.transform.position);
        Assert.InRange(int.Parse(Reading(meters, "AltimeterReading")), Mathf.RoundToInt(heli.transform.position.y) - 1, Mathf.RoundToInt(heli.transform.position.y) + 1);
        Assert.Same(heli, PhotonLauncher.Instance.CurrentLocalHelicopter);
    });

    [Fact]
    public void ACrashDamagesAndKillsTheHelicopterItsWreckFallsItCoolsDownAndTheChooserReturns() => BootTests.Isolated(typeof(CombatTests), nameof(Crash));

    public static void Crash() => InSandbox(heli =>
    {
        var health = IngameHUD.Ref.GetComponentsInChildren<HealthHUD>(true).Single();
        var model = heli.GetModelName();
        Input.SetAxis("Climb", 1f);
        // The height here is absolute, not above the pad.
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 80f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        Input.SetAxis("Move", 1f);
        EngineLoop.RunFrames(250);
        // Diving at full speed into the ground: the first impact damages, the next kills.
        Input.SetAxis("Climb", -1f);
        var detector = heli.GetComponent<HitLocalDetector>();
        Assert.True(Boot.RunUntil(() => detector.HealthPercent < 100f), "the impact did no damage");
        // The HUD shows the health clamped to 0..100 and rounded up: 42.3 reads 43%.
        Assert.Equal(Mathf.CeilToInt(Mathf.Clamp(detector.HealthPercent, 0f, 100f)) + "%", Private<TMPro.TMP_Text>(health, "HealthText").text);
        Assert.True(Boot.RunUntil(() => heli.IsDead()), "the helicopter did not die");
        Input.SetAxis("Climb", 0f);
        Input.SetAxis("Move", 0f);
        // A dead helicopter is no longer the current local one.
        Assert.Null(PhotonLauncher.Instance.CurrentLocalHelicopter);
        var wreck = heli.GetComponent<Rigidbody>();
        Assert.True(wreck.useGravity, "the wreck is not left to fall");
        // At rest means lower than 3 m and slower than 1 m/s.
        Assert.True(Boot.RunUntil(() => wreck.transform.position.y < 3f && wreck.velocity.magnitude < 1f), "the wreck did not come to rest on the ground");
        Assert.False(PlayerData.IsModelReadyForBattle(model, PhotonLauncher.GetRoomName()), "the lost helicopter is not on cooldown");
        Assert.True(Boot.RunUntil(TabMenuShown), "the helicopter chooser did not come back");
    });

    [Fact]
    public void GunsAndRocketsSwitchFireSpendAmmunitionAndHitATarget() => BootTests.Isolated(typeof(CombatTests), nameof(GunsAndRockets));

    public static void GunsAndRockets() => InSandbox(heli =>
    {
        // The target is the damageable object nearest the spawn, picked before any flying.
        var target = UnityEngine.Object.FindObjectsOfType<DamagableObject>().OrderBy(d => Vector3.Distance(d.transform.position, heli.transform.position)).First();
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 20f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(50);
        // Weapon 1 is the gun, selected at spawn, and 2 the rockets; GetWeapons is indexed the
        // same way.
        Assert.Equal(1, heli.GetCurrentWeapon());
        var weapons = heli.GetWeapons();
        Press("Select Rockets");
        Assert.Equal(2, heli.GetCurrentWeapon());
        var rockets = weapons[2].Amount();
        Hold("Fire", 60);
        Assert.True(weapons[2].Amount() < rockets, "no rocket was fired: " + weapons[2].Amount());
        Press("Select Gun");
        Assert.Equal(1, heli.GetCurrentWeapon());
        var rounds = weapons[1].Amount();
        Hold("Fire", 100);
        // Fifty more frames let the last rounds reach the target before its health is read.
        EngineLoop.RunFrames(50);
        Assert.True(weapons[1].Amount() < rounds, "no round was fired: " + weapons[1].Amount());
        Assert.True(target.Health < target.MaxHealth, "the target was not hit: " + target.Health);
    });

    [Fact]
    public void LandedOnTheBasePadTheHelicopterIsRepairedAndRearmed() => BootTests.Isolated(typeof(CombatTests), nameof(RepairAndRearm));

    public static void RepairAndRearm() => InSandbox(heli =>
    {
        var detector = heli.GetComponent<HitLocalDetector>();
        var rockets = heli.GetWeapons()[2];
        var pad = heli.transform.position;
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > pad.y + 8f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(20);
        Press("Select Rockets");
        Hold("Fire", 60);
        var fired = rockets.Amount();
        Assert.True(fired < rockets.MaxAmount(), "no rocket was fired");
        // A rough touchdown, sliding forward: the skids strike the ground.
        Input.SetAxis("Move", 1f);
        Input.SetAxis("Climb", -1f);
        Assert.True(Boot.RunUntil(() => detector.HealthPercent < 100f || heli.IsDead()), "the touchdown did no damage");
        Input.SetAxis("Move", 0f);
        Input.SetAxis("Climb", 0f);
        Assert.False(heli.IsDead(), "the touchdown killed the helicopter");
        EngineLoop.RunFrames(100);
        // Back to the pad, flying backwards.
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > pad.y + 8f), "the helicopter did not take off again");
        Input.SetAxis("Climb", 0f);
        Input.SetAxis("Move", -1f);
        // Reversing goes on until the helicopter is less than 35 m past the pad along z.
        Assert.True(Boot.RunUntil(() => heli.transform.position.z < pad.z + 35f), "the helicopter did not fly back");
        Input.SetAxis("Move", 1f);
        // Forward input brakes the backward drift until the local backward speed is under 0.5 m/s.
        Assert.True(Boot.RunUntil(() => heli.transform.InverseTransformVector(heli.GetHeliData().position.forwardMovement).z > -0.5f), "the helicopter did not stop");
        Input.SetAxis("Move", 0f);
        Input.SetAxis("Climb", -1f);
        Assert.True(Boot.RunUntil(() => heli.IsLanded()), "the helicopter did not land");
        Input.SetAxis("Climb", 0f);
        Assert.True(heli.IsLandedOnBase(), "the helicopter is not on its pad");
        // Full health and a full rocket count must both be reached on the pad.
        Assert.True(Boot.RunUntil(() => detector.HealthPercent >= 100f && rockets.Amount() == rockets.MaxAmount()),
            "not repaired and rearmed: " + detector.HealthPercent + "%, " + rockets.Amount() + " rockets");
        Assert.Equal("100%", Private<TMPro.TMP_Text>(IngameHUD.Ref.GetComponentsInChildren<HealthHUD>(true).Single(), "HealthText").text);
    });

    [Fact]
    public void TheHudShowsTheMinimapMarkTheScoreboardWithTheLocalRecordTheTasksAndTheKillFeed() => BootTests.Isolated(typeof(CombatTests), nameof(Hud));

    public static void Hud() => InSandbox(heli =>
    {
        // A few frames so the kill feed shows the take-off line.
        EngineLoop.RunFrames(5);
        // Kill feed: the sortie's line.
        var feed = IngameHUD.Ref.GetComponentsInChildren<FragsHUD>(true).Single();
        var line = Private<RectTransform>(feed, "RootObject").GetComponentsInChildren<FragObjectHUD>().Single();
        Assert.Contains("You [" + heli.GetModelName() + "]", Private<TMPro.TMP_Text>(line, "Text").text);
        Assert.Contains("took off", Private<TMPro.TMP_Text>(line, "Text").text);
        // Minimap: the helicopter's mark, placed by its position on the map.
        var marks = IngameHUD.Ref.GetComponentsInChildren<CombatHelicopters.HUD.Game.Minimap.MapHUDHelicopters>(true).Single();
        var mark = Private<RectTransform>(marks, "IconsParent").Cast<Transform>().Single(t => t.gameObject.activeSelf).GetComponent<RectTransform>();
        var map = IngameHUD.Ref.GetComponentsInChildren<CombatHelicopters.HUD.Game.Minimap.MapHUD>(true).Single();
        // Assert.Equal uses Equals, an exact match, not the tolerant == of Vector2.
        Assert.Equal(map.TransformToUI(heli.transform.position), mark.anchoredPosition);
        // Tasks: the mission's task in its row.
        var tasks = IngameHUD.Ref.GetComponentsInChildren<TaskHUD>(true).Single();
        Assert.True(Boot.RunUntil(() => tasks.taskRoot.Cast<Transform>().Any(t => t.gameObject.activeSelf)), "no task was shown");
        var task = tasks.taskRoot.Cast<Transform>().First(t => t.gameObject.activeSelf);
        Assert.False(string.IsNullOrEmpty(task.Find("Text").GetComponent<TMPro.TMP_Text>().text), "the task row is empty");
        // Tab: the scoreboard with the local player's record.
        Input.SetAxis("Show Teams", 1f);
        EngineLoop.RunFrames(60);
        Assert.True(TabMenuShown(), "the scoreboard was not shown");
        var board = IngameHUD.Ref.GetComponentsInChildren<CombatHelicopters.HUD.Game.TabMenu.PlayerListHUD>(true).Single();
        // The local player is the first of the Friends rows.
        var row = Private<List<CombatHelicopters.HUD.Game.TabMenu.PlayerTabLine>>(board, "Friends")[0];
        Assert.Equal("[" + heli.GetModelName() + "] " + PhotonLauncher.Instance.GetNickname(), Private<UnityEngine.UI.Text>(row, "Nickname").text);
        // One sortie so far: the spawn.
        Assert.Equal("1", Private<UnityEngine.UI.Text>(row, "Sorties").text);
        Input.SetAxis("Show Teams", 0f);
        // Releasing the key must hide the scoreboard within two frames.
        EngineLoop.RunFrames(2);
        Assert.False(TabMenuShown(), "the scoreboard stayed open");
    });

    [Fact]
    public void WithTheHudHiddenTheHelicopterSpawnsArmed() => BootTests.Isolated(typeof(CombatTests), nameof(HiddenHud));

    public static void HiddenHud() => InSandbox(heli =>
    {
        // The HUD was hidden before choosing, by the press given as beforeChoosing below.
        Assert.False(IngameHUD.Ref.ShowHUD);
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 20f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(20);
        // Hidden HUD or not, the gun is selected at spawn.
        Assert.Equal(1, heli.GetCurrentWeapon());
    }, () => Press("Hide HUD"));

    [Fact]
    public void AHelicopterFlyingFastDoesNotCountAsHovering() => BootTests.Isolated(typeof(CombatTests), nameof(FastFlight));

    public static void FastFlight() => InSandbox(heli =>
    {
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 40f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        Input.SetAxis("Move", 1f);
        Assert.True(Boot.RunUntil(() => heli.GetHeliData().position.GetForwardSpeed() > 20f), "the helicopter did not fly forward");
        // Longer than the 7 s of slow flight that make a hover.
        EngineLoop.RunFrames(400);
        Assert.True(heli.GetHeliData().position.GetForwardSpeed() > 20f);
        Assert.False(heli.IsHelicopterHovering());
    });

    [Fact]
    public void AnAchievementTheBattleRaisesGoesToSteamWhichIsNotRunning() => BootTests.Isolated(typeof(CombatTests), nameof(Achievement));

    public static void Achievement() => InSandbox(heli =>
    {
        var achievements = CombatHelicopters.WorldCommon.Managers.AchievementsManager.Instance;
        var spent = CombatHelicopters.WorldCommon.Managers.AchievementsManager.Achievement.SPEND_ALL_AMMO;
        // Row 1 must be an attack helicopter.
        Assert.Equal(CombatHelicopters.HUD.EnhancedHelicopterCombatClass.Attack, heli.GetHelicopterInfo().CombatClass);
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 40f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(20);
        var weapons = heli.GetWeapons();
        // Every rocket, then every round: the attack helicopter has spent all its ammunition.
        Press("Select Rockets");
        Input.SetAxis("Fire", 1f);
        Assert.True(Boot.RunUntil(() => weapons[2].Amount() == 0), "the rockets were not all fired");
        Input.SetAxis("Fire", 0f);
        Press("Select Gun");
        Input.SetAxis("Fire", 1f);
        Assert.True(Boot.RunUntil(() => weapons[1].Amount() == 0), "the rounds were not all fired");
        // A pending SaveImmediately invoke is the sign the achievement was raised.
        Assert.True(Boot.RunUntil(() => achievements.IsInvoking("SaveImmediately")), "the achievement was not raised");
        Input.SetAxis("Fire", 0f);
        // Steam is not running: the unlock and the save are refused and nothing is marked achieved.
        Assert.True(Boot.RunUntil(() => !achievements.IsInvoking("SaveImmediately")), "the achievements were not saved");
        Assert.False(achievements.IsAchieved(spent));
    }, row: 1);

    [Fact]
    public void LeavingTheBaseTheRadioChatterPlaysItsLineAndTheMusicPlaysTheMapTheme() => BootTests.Isolated(typeof(CombatTests), nameof(ChatterAndMusic));

    public static void ChatterAndMusic() => InSandbox(heli =>
    {
        var audio = IngameHUD.Ref.GetComponentsInChildren<AudioInHUD>(true).Single();
        var chatter = RadioChatterSystem.Instance;
        // A chatter request later than the spawn time shows it came from leaving the base.
        var spawned = Time.time;
        Assert.True(chatter.Initialized, "the callsigns were not loaded");
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => chatter.LastLocalRequestTime > spawned), "no chatter was asked for on leaving the base");
        Input.SetAxis("Climb", 0f);
        // The line went out over the radio: its background loops under the callsign and the message.
        Assert.True(Boot.RunUntil(() => audio.radioChatterBackground.loop), "the chatter line was not played");
        // The radio's voice gives the helicopter's callsign, then the message.
        Assert.True(Boot.RunUntil(() => audio.radioChatterVoice.oneShotClips.Count == 2), "the callsign and the message were not played");
        Assert.Equal(new[] { "russian.v1.berkut", "russian.v1.10" }, audio.radioChatterVoice.oneShotClips.Select(c => c.name));
        // The map's theme (Nguyen): its prime melody first.
        Assert.True(Boot.RunUntil(() => audio.soundtrackPlayer.clip != null), "no music was played");
        Assert.Equal("nguyen.prime.var1", audio.soundtrackPlayer.clip.name);
    });

    [Fact]
    public void AnEnemySamSiteLaunchesAtTheHelicopterAndDamagesIt() => BootTests.Isolated(typeof(CombatTests), nameof(Sam));

    public static void Sam() => InSandbox(heli =>
    {
        var detector = heli.GetComponent<HitLocalDetector>();
        CombatMoreTests.FlyIntoSamSiteReach(heli);
        // A launch shows as a live SAMBehaviour, or as damage if the missile is gone before a
        // frame sees it.
        Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectsOfType<SAMBehaviour>().Any() || detector.HealthPercent < 100f), "no missile was launched");
        Assert.True(Boot.RunUntil(() => detector.HealthPercent < 100f), "the missile did not damage the helicopter");
    });

    [Fact]
    public void AnEnemySamSiteWhoseKillZoneHasNoCentersLaunchesAtTheHelicopterNearby() => BootTests.Isolated(typeof(CombatTests), nameof(SamWithoutCenters));

    /// <summary>A kill zone with empty center lists leaves the site its own sphere of reach.</summary>
    public static void SamWithoutCenters() => InSandbox(heli =>
    {
        CombatMoreTests.FlyIntoSamSiteReach(heli, noCenters: true);
        Assert.True(Boot.RunUntil(() => UnityEngine.Object.FindObjectsOfType<SAMBehaviour>().Any()), "no missile was launched");
    });

    /// <summary>Presses and releases a button (a Rewired action read from the Input axis of its name).</summary>
    internal static void Press(string action)
    {
        // Two frames held and two released, so the press and the release each land on a frame.
        Input.SetAxis(action, 1f);
        EngineLoop.RunFrames(2);
        Input.SetAxis(action, 0f);
        EngineLoop.RunFrames(2);
    }

    /// <summary>
    /// Unlike Press, no frames run after the release; the caller runs them.
    /// </summary>
    private static void Hold(string action, int frames)
    {
        Input.SetAxis(action, 1f);
        EngineLoop.RunFrames(frames);
        Input.SetAxis(action, 0f);
    }

    private static string Reading(MetersHUD meters, string field) => Private<UnityEngine.UI.Text>(meters, field).text;

    /// <summary>A private inspector field of a HUD component: what the player sees on it.</summary>
    internal static T Private<T>(object owner, string field) =>
        (T)owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);

    /// <summary>
    /// activeSelf reads the tab menu object's own flag, not whether its parents are active.
    /// </summary>
    private static bool TabMenuShown() =>
        Private<GameObject>(IngameHUD.Ref, "TabMenuObject").activeSelf;
}

