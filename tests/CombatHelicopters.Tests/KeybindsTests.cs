using UnityEngine;
using Xunit;

public class KeybindsTests
{
    /// <summary>
    /// Each test starts from a reset engine and the default binds, with the multiple-binds flag set
    /// as given.
    /// </summary>
    private static KeybindsManager FreshDefaults(bool allowMultiple)
    {
        EngineLoop.Reset();
        var keybinds = KeybindsManager.Instance;
        keybinds.Restore();
        keybinds.AllowKeyMultipleBinds = allowMultiple;
        return keybinds;
    }

    /// <summary>
    /// Restores the defaults and the flag so that no later test sees this test's binds.
    /// </summary>
    private static void Done()
    {
        KeybindsManager.Instance.Restore();
        KeybindsManager.Instance.AllowKeyMultipleBinds = false;
        EngineLoop.Reset();
    }

    [Fact]
    public void AReboundKeyDrivesItsActionIsTakenFromOthersIsLoadedBackAndRestoreUndoesIt()
    {
        var keybinds = FreshDefaults(false);
        // S is the default for backward. With multiple binds off, giving it to forward clears it
        // from backward.
        keybinds.SetBind("forward", 0, KeyCode.S);
        Input.SetKey(KeyCode.S, true);
        EngineLoop.RunFrames(1);
        Assert.True(KeybindsManager.IsKeyDown("forward"));
        Assert.False(KeybindsManager.IsKey("backward"));
        Assert.Equal("", KeybindsManager.GetKeybindKey("backward"));

        // The rebind survives a load, and Restore then returns W and S to their defaults.
        keybinds.Load();
        Assert.Equal(KeyCode.S, KeybindsManager.GetKeybind("forward").GetKeyParameter(0).KeyCode);
        keybinds.Restore();
        Assert.Equal((KeyCode.W, KeyCode.S), (KeybindsManager.GetKeybind("forward").GetKeyParameter(0).KeyCode,
            KeybindsManager.GetKeybind("backward").GetKeyParameter(0).KeyCode));
        Done();
    }

    [Fact]
    public void WithMultipleBindsAllowedOtherActionsKeepTheKeyAndUnknownActionsAreNeverPressed()
    {
        var keybinds = FreshDefaults(true);
        // With multiple binds allowed, backward keeps S, so the one key drives both actions.
        keybinds.SetBind("forward", 0, KeyCode.S);
        Input.SetKey(KeyCode.S, true);
        EngineLoop.RunFrames(1);
        Assert.True(KeybindsManager.IsKey("forward"));
        Assert.True(KeybindsManager.IsKey("backward"));
        Assert.False(KeybindsManager.IsKey("no_such_action"));
        Done();
    }

    [Fact]
    public void WheelBindsFireOnlyForTheirSideAndOnlyOnTheFirstFrame()
    {
        FreshDefaults(false);
        // A negative wheel value counts as Weapon_Next only. IsKeyDown holds for the first frame
        // alone, while IsKey holds for as long as the wheel value stays.
        Input.SetAxis(KeybindsManager.MousewheelAxis, -0.1f);
        EngineLoop.RunFrames(1);
        Assert.True(KeybindsManager.IsKeyDown("Weapon_Next"));
        Assert.False(KeybindsManager.IsKey("Weapon_Prev"));
        EngineLoop.RunFrames(1);
        Assert.False(KeybindsManager.IsKeyDown("Weapon_Next"));
        Assert.True(KeybindsManager.IsKey("Weapon_Next"));
        // The wheel is zeroed so no later test sees it turning.
        Input.SetAxis(KeybindsManager.MousewheelAxis, 0f);
        Done();
    }
}
