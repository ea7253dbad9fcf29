using System.Linq;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Player;
using Xunit;

/// <summary>The squadron editor's defense tab, from the offline start.</summary>
[Collection("Engine")]
public class EditorDefenseTests
{
    [Fact]
    public void TheDefenseTabSwitchesTheHelicoptersFlaresOnAndOff() => BootTests.Isolated(GetType(), nameof(Flares));

    /// <summary>
    /// Editing the current squad's first helicopter, the defense tab shows its flare card and leaves the flares as they
    /// were; pressing the card puts flares on the squad's helicopter, pressing it again takes them off.
    /// </summary>
    public static void Flares() => LobbyTests.InOfflineLobby(() =>
    {
        var editor = EnhancedGUIEditor.Instance;
        LobbyTests.Tab("squadrons").Button.onClick.Invoke();
        HangarTests.Row(PlayerData.CurrentSquad.Name).editButton.onClick.Invoke();
        Assert.True(Boot.RunUntil(() => editor.editorPanel.IsActive), "the editor was not shown");
        var card = editor.squadronHelicopterContent.GetComponentsInChildren<EnhancedGUIEditorHelicopter>().First();
        card.modifyEditButton.onClick.Invoke();
        var options = editor.squadronEditHelicopterOptions;
        options.optionToggleDefense.isOn = true;
        var helicopter = EnhancedGUIEditor.GetConstructor().GetSquad().FindHelicopter(card.HelicopterInfo.name);
        Assert.False(helicopter.Flares);
        Flare(options).selectButton.onClick.Invoke();
        Assert.True(helicopter.Flares);
        Flare(options).selectButton.onClick.Invoke();
        Assert.False(helicopter.Flares);
    }, () => true);

    private static GUIInfoProviderHelicopterOptionsMod Flare(GUIInfoProviderHelicopterOptions options) =>
        options.defenseContent.GetComponentsInChildren<GUIInfoProviderHelicopterOptionsMod>().Single(m => m.IsFlare);
}
