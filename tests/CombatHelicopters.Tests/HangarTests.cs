using System.Linq;
using CombatHelicopters;
using CombatHelicopters.Enhanced.Aerodrome;
using CombatHelicopters.Enhanced.Data;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.EnhancedSettings;
using CombatHelicopters.HUD;
using CombatHelicopters.Player;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby's hangar, squadrons, editor, factory, paints and profile, from the offline start.</summary>
[Collection("Engine")]
public class HangarTests
{
    [Fact]
    public void TheSquadronsTabShowsTheSquadInTheHangar() => BootTests.Isolated(GetType(), nameof(SquadronsTab));

    /// <summary>
    /// The squadrons tab shows the current squad's helicopters in the hangar, one at each squad position, under the
    /// squad camera; dragging over the hangar view turns the camera around them.
    /// </summary>
    public static void SquadronsTab()
    {
        var camera = (UnityEngine.Transform)null;
        LobbyTests.InOfflineLobby(() =>
        {
            LobbyTests.Tab("squadrons").Button.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => EnhancedAerodromeCamera.Instance.CurrentCamera == AerodromeCameraName.CameraSquad), "the squad camera was not shown");
            Assert.Equal(PlayerData.CurrentSquad.Helicopters.Select(h => h.Model),
                HangarDescriptor.Instance.SquadPosition.Select(p => p.GetComponentInChildren<EnhancedHelicopterInfo>()?.name));
            camera = HangarDescriptor.Instance.SquadCamera.transform;
            IDragHandler movement = UnityEngine.Object.FindObjectOfType<EnhancedGUICameraMovement>();
            movement.OnDrag(new PointerEventData { delta = new UnityEngine.Vector2(40, 0) });
        }, () => camera.rotation.eulerAngles.y > 1);
    }

    [Fact]
    public void ASquadronIsCreatedEditedSavedRenamedAndDeleted() => BootTests.Isolated(GetType(), nameof(Editor));

    /// <summary>
    /// A new squadron gets a helicopter through the editor's first free slot, a new name and is saved; closing the editor
    /// lists it, and its row's delete button removes it again.
    /// </summary>
    public static void Editor()
    {
        var squadrons = (EnhancedGUISquadrons)null;
        LobbyTests.InOfflineLobby(() =>
        {
            squadrons = EnhancedGUISquadrons.Instance;
            var editor = EnhancedGUIEditor.Instance;
            LobbyTests.Tab("squadrons").Button.onClick.Invoke();
            squadrons.squadronNewButton.onClick.Invoke();
            squadrons.squadronAddNewContinueButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
            editor.squadronHelicopterAddAsNew0.GetComponentInChildren<Button>().onClick.Invoke();
            editor.squadronAddContinueButton.onClick.Invoke();
            Assert.Equal("Mi-1MU", editor.helicopterInfoName.text);
            editor.squadronRenameButton.onClick.Invoke();
            editor.squadronRenameInput.text = "Hawks";
            editor.squadronRenameContinue.onClick.Invoke();
            editor.squadronSaveButton.onClick.Invoke();
            var saved = PlayerData.SquadList.Single(s => s.Name == "Hawks");
            Assert.Equal(new[] { "Mi-1MU" }, saved.Helicopters.Select(h => h.Model));
            editor.squadronEditorQuitButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => squadrons.squadronsPanel.IsActive && !editor.IsActive), "the editor did not close");
            Row("Hawks").deleteButton.onClick.Invoke();
            EnhancedGUISquadronsDelete.Instance.deleteSquadronContinueButton.onClick.Invoke();
        }, () => PlayerData.SquadList.All(s => s.Name != "Hawks"));
    }

    [Fact]
    public void TheNewSquadronsNationArrowCreatesAUsaSquadron() => BootTests.Isolated(GetType(), nameof(UsaSquadron));

    /// <summary>The new-squadron dialog's nation arrow turns USSR into USA: the editor's first free slot gives an American helicopter, saved in a USA squadron.</summary>
    public static void UsaSquadron()
    {
        var name = (string)null;
        LobbyTests.InOfflineLobby(() =>
        {
            var squadrons = EnhancedGUISquadrons.Instance;
            var editor = EnhancedGUIEditor.Instance;
            LobbyTests.Tab("squadrons").Button.onClick.Invoke();
            squadrons.squadronNewButton.onClick.Invoke();
            OfflineBattleTests.Next(squadrons.squadronAddNewNation);
            name = squadrons.squadronAddNewInput.text;
            squadrons.squadronAddNewContinueButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
            editor.squadronHelicopterAddAsNew0.GetComponentInChildren<Button>().onClick.Invoke();
            editor.squadronAddContinueButton.onClick.Invoke();
            editor.squadronSaveButton.onClick.Invoke();
        }, () => PlayerData.SquadList.Any(s => s.Name == name));
        var saved = PlayerData.SquadList.Single(s => s.Name == name);
        Assert.Equal((int)CombatHelicopters.Common.EnhancedNation.USA, saved.Nation);
        Assert.Equal((int)CombatHelicopters.Common.EnhancedNation.USA, saved.Helicopters.Single().GetNationRestrictions());
    }

    [Fact]
    public void ChangesDiscardedAfterASaveLeaveTheSavedSquadron() => BootTests.Isolated(GetType(), nameof(DiscardAfterSave));

    /// <summary>The editor stores a copy of the squadron it edits: a rename after the save, discarded on quitting, leaves the saved one as it was.</summary>
    public static void DiscardAfterSave()
    {
        var editor = (EnhancedGUIEditor)null;
        var name = (string)null;
        LobbyTests.InOfflineLobby(() =>
        {
            editor = EnhancedGUIEditor.Instance;
            LobbyTests.Tab("squadrons").Button.onClick.Invoke();
            name = PlayerData.CurrentSquad.Name;
            Row(name).editButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
            editor.squadronSaveButton.onClick.Invoke();
            editor.squadronRenameButton.onClick.Invoke();
            editor.squadronRenameInput.text = "Eagles";
            editor.squadronRenameContinue.onClick.Invoke();
            editor.squadronEditorQuitButton.onClick.Invoke();
            editor.saveSquadronInfoDiscardButton.onClick.Invoke();
        }, () => !editor.IsActive && EnhancedGUISquadrons.Instance.squadronsPanel.IsActive);
        Assert.Contains(PlayerData.SquadList, s => s.Name == name);
        Assert.DoesNotContain(PlayerData.SquadList, s => s.Name == "Eagles");
    }

    [Fact]
    public void TheCurrentSquadronSavedRenamedInTheEditorStaysTheCurrentOne() => BootTests.Isolated(GetType(), nameof(SaveCurrent));

    /// <summary>The current squadron, renamed and saved in the editor, is replaced by the saved copy as the current squadron, whose name is stored.</summary>
    public static void SaveCurrent()
    {
        LobbyTests.InOfflineLobby(() =>
        {
            var editor = EnhancedGUIEditor.Instance;
            LobbyTests.Tab("squadrons").Button.onClick.Invoke();
            Row(PlayerData.CurrentSquad.Name).editButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
            editor.squadronRenameButton.onClick.Invoke();
            editor.squadronRenameInput.text = "Eagles";
            editor.squadronRenameContinue.onClick.Invoke();
            editor.squadronSaveButton.onClick.Invoke();
        }, () => PlayerData.CurrentSquad.Name == "Eagles" && (string)PlayerPrefsSerializer.Load("CurrentSquadName") == "Eagles");
        Assert.Same(PlayerData.SquadList.Single(s => s.Name == "Eagles"), PlayerData.CurrentSquad);
    }

    [Fact]
    public void TheFactoryTabBuildsTheTechTree() => BootTests.Isolated(GetType(), nameof(Factory));

    /// <summary>
    /// The factory tab, with its offline notice, draws the tree of the side last viewed (USSR at first) and the other
    /// side's on the side switch; a node opens its helicopter in the research window.
    /// </summary>
    public static void Factory()
    {
        string[] ussr = null, usa = null;
        LobbyTests.InOfflineLobby(() =>
        {
            LobbyTests.Tab("factory").Button.onClick.Invoke();
            // The research window hides itself once it has started.
            Assert.True(Boot.RunUntil(() => NodeNames().Length > 0 && Window() == null), "the tree was not drawn");
            Assert.True(EnhancedGUIFactory.Instance.offlineModeInfo.IsActive);
            ussr = NodeNames();
            UnityEngine.Object.FindObjectOfType<HelicoptersTree>().sideNext.onClick.Invoke();
            usa = NodeNames();
            UnityEngine.Object.FindObjectOfType<TreeNode>().transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        }, () => Window() != null);
        Assert.Equal(new[] { "Node '1'", "Node '2'", "Node '3'", "Node '7'" }, ussr);
        Assert.Equal(new[] { "Node '4'", "Node '5'", "Node '6'", "Node '8'" }, usa);
    }

    [Fact]
    public void APaintChosenInTheEditorIsAppliedToTheHangarModel() => BootTests.Isolated(GetType(), nameof(Paint));

    /// <summary>Editing the current squad's first helicopter, the camo list offers the data's paint; choosing it paints the model in the hangar.</summary>
    public static void Paint()
    {
        var model = (string)null;
        LobbyTests.InOfflineLobby(() =>
        {
            var editor = EnhancedGUIEditor.Instance;
            LobbyTests.Tab("squadrons").Button.onClick.Invoke();
            Row(PlayerData.CurrentSquad.Name).editButton.onClick.Invoke();
            Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
            var card = editor.squadronHelicopterContent.GetComponentsInChildren<EnhancedGUIEditorHelicopter>().First();
            model = card.HelicopterInfo.name;
            card.modifyEditButton.onClick.Invoke();
            var options = editor.squadronEditHelicopterOptions;
            options.optionToggleCamo.isOn = true;
            Assert.Equal(2, options.camoContent.GetComponentsInChildren<GUIInfoProviderHelicopterOptionsMod>(true).Length);
            options.horizontalContentCamo.buttonForward.onClick.Invoke();
        }, () => HullTexture(HangarDescriptor.Instance.SinglePosition) == model + "_1" && EnhancedGUIEditor.GetConstructor().GetCurrentCamo() == 1);
    }

    [Fact]
    public void TheProfileShowsEachSidesHelmetAndSavesTheChoice() => BootTests.Isolated(GetType(), nameof(Helmet));

    /// <summary>
    /// The profile shows the Soviet side's helmet; switching to the US side saves the Soviet choice and shows the US
    /// helmet, leaving the tab saves the US choice, and the profile opened again loads both.
    /// </summary>
    public static void Helmet() => LobbyTests.InOfflineLobby(() =>
    {
        var profile = EnhancedGUIProfile.Instance;
        LobbyTests.Tab("profile").Button.onClick.Invoke();
        Assert.Equal("HelmetRUPrefab", profile.helmetView.CurrentPrefab.name);
        profile.usaToggle.onClick.Invoke();
        Assert.Equal("HelmetUSPrefab", profile.helmetView.CurrentPrefab.name);
        Assert.Equal(Saved(profile.ussrData), SettingsWorker.GetString("ussr_helmet"));
        LobbyTests.Tab("start").Button.onClick.Invoke();
        Assert.Equal(Saved(profile.usaData), SettingsWorker.GetString("usa_helmet"));
        profile.usaData = profile.ussrData = null;
        LobbyTests.Tab("profile").Button.onClick.Invoke();
    }, () => Saved(EnhancedGUIProfile.Instance.usaData) == SettingsWorker.GetString("usa_helmet")
             && Saved(EnhancedGUIProfile.Instance.ussrData) == SettingsWorker.GetString("ussr_helmet"));

    private static string Saved(HelmetData data) => data == null ? null : UnityEngine.JsonUtility.ToJson(data);

    [Fact]
    public void TheProfileListsTheAwardsAndShowsItIsOffline() => BootTests.Isolated(GetType(), nameof(Awards));

    /// <summary>Offline the profile's statistics give way to the offline notice; its medals and strips (two to a group) are listed from the award tables.</summary>
    public static void Awards() => LobbyTests.InOfflineLobby(() => LobbyTests.Tab("profile").Button.onClick.Invoke(), () =>
    {
        var profile = EnhancedGUIProfile.Instance;
        var medals = profile.medalContent.GetComponentsInChildren<EnhancedGUIProfileAward>().Select(a => a.awardName.text);
        var strips = profile.stripContent.GetComponentsInChildren<EnhancedGUIProfileAwardGroup>();
        return profile.offlineModeInfo.IsActive && !profile.rootContentPanel.gameObject.activeSelf
               && medals.OrderBy(n => n).SequenceEqual(new[] { "First flight", "Marksman", "Rescuer" }) && strips.Length == 2;
    });

    private static HelicopterWindow Window() => UnityEngine.Object.FindObjectOfType<HelicopterWindow>();

    private static string[] NodeNames() => UnityEngine.Object.FindObjectsOfType<TreeNode>().Select(n => n.name).OrderBy(n => n).ToArray();

    /// <summary>The texture on the body of the helicopter shown at that position.</summary>
    private static string HullTexture(UnityEngine.Transform position) =>
        position.GetComponentInChildren<EnhancedHelicopterInfo>()?.BodyRenderer.material.mainTexture?.name;

    internal static GUIInfoProviderSquadron Row(string squadron) =>
        EnhancedGUISquadrons.Instance.squadronInstanceContent.GetComponentsInChildren<GUIInfoProviderSquadron>().Single(r => r.SquadronData.Name == squadron);
}
