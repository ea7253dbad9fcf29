using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.HUD.Game.Minimap;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using UnityEngine;
using Xunit;

/// <summary>More combat jobs in an offline battle, with the player's input given through the engine's Input.</summary>
[Collection("Engine")]
public class CombatMoreTests
{
    [Theory]
    [InlineData("Yak-24")]
    [InlineData("H-19")]
    public void TheDoorGunnersShootAnEnemySoldierInRange(string model) => BootTests.Isolated(typeof(CombatMoreTests), nameof(DoorGunners), model);

    /// <summary>Hovering in the helicopter beside an enemy soldier that a mission drops, its door gunner shoots and hits him.</summary>
    public static void DoorGunners(string model) => CombatTests.InSandbox(heli =>
    {
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 15f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(20);
        var ground = heli.transform.position + heli.transform.right * 40f;
        ground.y = 0f;
        var enemy = heli.GetTeam() == CombatHelicopters.Common.EnhancedNationTeam.TeamA ? CombatHelicopters.Common.EnhancedNationTeam.TeamB : CombatHelicopters.Common.EnhancedNationTeam.TeamA;
        var soldier = Battlefield.LocalSoldierImmediateDrop(ground, ground, Quaternion.identity, enemy, 0, 0);
        Assert.True(Boot.RunUntil(() => CombatTests.Private<float>(soldier, "hits") > 0f), "the soldier was not hit");
    }, model: model);

    [Fact]
    public void ARadioSpotOfEnemySoldiersPutsItsMarkOnTheMinimap() => BootTests.Isolated(typeof(CombatMoreTests), nameof(RadioSpot));

    /// <summary>In the Mi-1MU, a reconnaissance helicopter, the radio spot pressed with enemy soldiers where the aim meets the ground puts a ping's mark at their place on the minimap.</summary>
    public static void RadioSpot() => CombatTests.InSandbox(heli =>
    {
        Assert.Equal("Mi-1MU", heli.GetModelName());
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 30f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        // The aim tilted down until it meets the ground ahead.
        Input.SetAxis("Move Aim Vertical", -1f);
        var hit = new RaycastHit();
        Assert.True(Boot.RunUntil(() => Physics.Raycast(CameraAim.ViewerRay, out hit, 500f) && hit.collider.gameObject.layer == 8), "the aim does not meet the ground");
        Input.SetAxis("Move Aim Vertical", 0f);
        EngineLoop.RunFrames(2);
        Assert.True(Physics.Raycast(CameraAim.ViewerRay, out hit, 500f));
        Battlefield.LocalSoldierImmediateDrop(hit.point, hit.point, Quaternion.identity, CombatHelicopters.Common.EnhancedNationTeam.TeamB, 0, 0);
        var map = IngameHUD.Ref.GetComponentsInChildren<MapHUD>(true).Single();
        var marks = CombatTests.Private<RectTransform>(map.GetComponent<MapHUDPings>(), "PingsRoot");
        CombatTests.Press("Radio Spot");
        var mark = marks.GetComponentsInChildren<MapPingHUD>().Single();
        Assert.True(Vector2.Distance(map.TransformToUI(hit.point), mark.transform.localPosition) < 1f, "the mark is not at the soldiers' place");
    });

    [Fact]
    public void FlaresDroppedUnderASamMissileDecoyIt() => BootTests.Isolated(typeof(CombatMoreTests), nameof(Flares));

    /// <summary>
    /// The squad's first helicopter gets its flares in the squadron editor's defense tab and the squad is saved; in the
    /// battle an enemy SAM site launches at it, and flares dropped as the missile closes in draw the missile away.
    /// </summary>
    public static void Flares() => CombatTests.InSandbox(heli =>
    {
        var detector = heli.GetComponent<HitLocalDetector>();
        var flares = heli.GetIRCM();
        Assert.NotNull(flares);
        FlyIntoSamSiteReach(heli);
        SAMBehaviour missile = null;
        Assert.True(Boot.RunUntil(() => (missile = Object.FindObjectsOfType<SAMBehaviour>().FirstOrDefault()) != null && Vector3.Distance(missile.transform.position, heli.transform.position) < 250f),
            "no missile closed in");
        var full = flares.CurrentAmount;
        Assert.True(Boot.RunUntil(() =>
        {
            if (flares.CanDrop) CombatTests.Press("Drop IRCM");
            return CombatTests.Private<bool>(missile, "ircmSpooked") || missile == null;
        }), "the missile was not decoyed");
        Assert.True(flares.CurrentAmount < full, "no flare was dropped");
        Assert.True(Boot.RunUntil(() => missile == null || Vector3.Distance(missile.transform.position, heli.transform.position) > 600f), "the missile did not fly away");
        Assert.Equal(100f, detector.HealthPercent);
    }, inLobby: () => EditAndTake(0, options =>
    {
        options.optionToggleDefense.isOn = true;
        return options.defenseContent.GetComponentsInChildren<GUIInfoProviderHelicopterOptionsMod>().Single(m => m.IsFlare);
    }, h => h.Flares));

    [Fact]
    public void AnAtgmLaunchedIsGuidedToTheAimAndHitsTheTarget() => BootTests.Isolated(typeof(CombatMoreTests), nameof(Atgm));

    /// <summary>
    /// The squad's second helicopter takes its second weapon variant, with an ATGM, in the editor's weapons tab; in the
    /// battle the ATGM is selected and fired, flies where the sight aims and its blast damages the bunker ahead.
    /// </summary>
    public static void Atgm() => CombatTests.InSandbox(heli =>
    {
        var target = Object.FindObjectsOfType<DamagableObject>().OrderBy(d => Vector3.Distance(d.transform.position, heli.transform.position)).First();
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 20f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        EngineLoop.RunFrames(50);
        var launcher = heli.GetWeapons()[4];
        CombatTests.Press("Select ATGM");
        Assert.Equal(4, heli.GetCurrentWeapon());
        CombatTests.Press("Fire");
        Assert.Equal(launcher.MaxAmount() - 1, launcher.Amount());
        var missile = Object.FindObjectsOfType<ATGMBehaviour>().Single();
        Assert.True(Boot.RunUntil(() => Vector3.Distance(missile.GetLastTargetCoordinates(), CameraAim.FarAim) < 1f), "the missile was not guided to the aim");
        Assert.True(Boot.RunUntil(() => target.Health < target.MaxHealth), "the missile did not hit the target");
    }, row: 1, inLobby: () => EditAndTake(1, options =>
    {
        options.optionToggleWeapons.isOn = true;
        return options.weaponsContent.GetComponentsInChildren<GUIInfoProviderHelicopterOptionsMod>().Single(m => m.IsArmament && m.ItemId == 2);
    }, h => h.Armament == 2));

    /// <summary>
    /// In the squadron editor, the current squad's helicopter <paramref name="index"/> gets the option card that
    /// <paramref name="card"/> finds; the squad is saved and taken for the battle on the single-player screen.
    /// </summary>
    private static void EditAndTake(int index, System.Func<GUIInfoProviderHelicopterOptions, GUIInfoProviderHelicopterOptionsMod> card, System.Func<SquadData.HelicopterData, bool> edited)
    {
        var editor = EnhancedGUIEditor.Instance;
        var squad = PlayerData.CurrentSquad.Name;
        LobbyTests.Tab("squadrons").Button.onClick.Invoke();
        HangarTests.Row(squad).editButton.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
        editor.squadronHelicopterContent.GetComponentsInChildren<EnhancedGUIEditorHelicopter>().ElementAt(index).modifyEditButton.onClick.Invoke();
        card(editor.squadronEditHelicopterOptions).selectButton.onClick.Invoke();
        editor.squadronSaveButton.onClick.Invoke();
        editor.squadronEditorQuitButton.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => !editor.IsActive), "the editor did not close");
        OfflineBattleTests.OpenMode(p => p.singlePlayerButton);
        EnhancedGUIPlaySingleplayer.Instance.squadrons.squadronInstanceContent.GetComponentsInChildren<GUIInfoProviderSquadron>()
            .Single(r => r.SquadronData.Name == squad).selectButton.onClick.Invoke();
        Assert.True(edited(PlayerData.CurrentSquad.Helicopters[index]), "the edited squad was not taken");
    }

    /// <summary>
    /// An enemy SAM site on the far half of the map, as a mission places one (a launcher and its kill zone of 500 m),
    /// and the helicopter flown into its reach with the player's axes: up, then north over the enemy's half.
    /// With <paramref name="noCenters"/>, the kill zone lists no centers, as the inspector leaves its lists empty.
    /// </summary>
    internal static void FlyIntoSamSiteReach(PhotonLocalHelicopter heli, bool noCenters = false)
    {
        var position = new Vector3(200f, 0f, 400f);
        var site = new GameObject("SAMSite");
        site.SetActive(false);
        site.transform.position = position;
        var launcher = site.AddComponent<MissileTurretEntity>();
        launcher.Team = 2;
        launcher.RotationalLaunch = false;
        launcher.DirectionLaunch = true;
        launcher.DirectionStart = new GameObject("Launch").transform;
        launcher.DirectionStart.SetParent(site.transform, false);
        launcher.DirectionStart.localPosition = new Vector3(0f, 3f, 0f);
        var zone = site.AddComponent<MissileTurretKillzone>();
        zone.VectorCenter = noCenters ? new List<Vector3>() : new List<Vector3> { position };
        zone.Radius = noCenters ? new List<float>() : new List<float> { 500f };
        zone.TransformCenter = new List<Transform>();
        site.SetActive(true);
        Input.SetAxis("Climb", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.y > 40f), "the helicopter did not climb");
        Input.SetAxis("Climb", 0f);
        Input.SetAxis("Move", 1f);
        Assert.True(Boot.RunUntil(() => heli.transform.position.z > 0f), "the helicopter did not fly north");
        Input.SetAxis("Move", 0f);
    }
}
