using System.Linq;
using CombatHelicopters;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD;
using CombatHelicopters.Player;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby's hangar, squadrons, editor, factory, paints and profile, from the offline start.</summary>
[Collection("Engine")]
public class HangarTests
{
    [Fact]
    public void TheSquadronsTabShowsTheSquadInTheHangar() => BootTests.Isolated(GetType(), nameof(SquadronsTab));

    [Fact]
    public void TheFactoryTabBuildsTheTechTree() => BootTests.Isolated(GetType(), nameof(Factory));

    /// <summary>The factory tab draws the tree of the side last viewed (USSR at first); a node opens its helicopter, which offline cannot be bought.</summary>
    public static void Factory()
    {
        TreeNode[] nodes = null;
        LobbyTests.InOfflineLobby(() =>
        {
            LobbyTests.Tab("factory").Button.onClick.Invoke();
            // The research window hides itself once it has started.
            Assert.True(Boot.RunUntil(() => (nodes = Nodes()).Length > 0 && Window() == null), "the tree was not drawn");
            nodes[0].transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        }, () => Window() != null);
        Assert.Equal(new[] { "Node '1'", "Node '2'", "Node '3'", "Node '7'" }, nodes.Select(n => n.name).OrderBy(n => n));
    }

    private static HelicopterWindow Window() => UnityEngine.Object.FindObjectOfType<HelicopterWindow>();

    private static TreeNode[] Nodes() => UnityEngine.Object.FindObjectsOfType<TreeNode>();

    /// <summary>The squadrons tab shows the current squad's helicopters in the hangar, one at each squad position.</summary>
    public static void SquadronsTab() => LobbyTests.InOfflineLobby(() => LobbyTests.Tab("squadrons").Button.onClick.Invoke(),
        () => HangarDescriptor.Instance.SquadPosition.Select(p => p.GetComponentInChildren<EnhancedHelicopterInfo>()?.name)
            .SequenceEqual(PlayerData.CurrentSquad.Helicopters.Select(h => h.Model)));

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

    private static GUIInfoProviderSquadron Row(string squadron) =>
        EnhancedGUISquadrons.Instance.squadronInstanceContent.GetComponentsInChildren<GUIInfoProviderSquadron>().Single(r => r.SquadronData.Name == squadron);
}
