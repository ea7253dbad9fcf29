using System;
using CombatHelicopters.Client;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SavedSettingsComeBackAfterARestart()
    {
        var colour = new Color(0.25f, 0.5f, 0.75f, 1f);
        GameSettings.MasterAudio = 0.3f;
        GameSettings.SavePreferedCamo("test-mi24", 3);
        GameSettings.InterfaceColor.Value = colour;
        GameSettings.SaveValues();

        // These changes are not saved, so the load must bring back the saved values instead.
        GameSettings.MasterAudio = 1f;
        GameSettings.SavePreferedCamo("test-mi24", 5);
        GameSettings.InterfaceColor.Value = Color.white;
        EngineLoop.Reset();
        GameSettings.LoadValues();

        Assert.Equal(0.3f, GameSettings.MasterAudio);
        Assert.Equal(3, GameSettings.GetPreferedCamo("test-mi24"));
        Assert.Equal(colour, GameSettings.InterfaceColor.Value);
    }

    [Fact]
    public void CamoZeroMeansNoPreferenceAndIsNeverStored()
    {
        GameSettings.SavePreferedCamo("test-uh1", 4);
        // Zero is ignored and the earlier 4 stays. An unknown model also reads 0.
        GameSettings.SavePreferedCamo("test-uh1", 0);
        Assert.Equal(4, GameSettings.GetPreferedCamo("test-uh1"));
        Assert.Equal(0, GameSettings.GetPreferedCamo("test-none"));
    }

    [Fact]
    public void DebugModeIsOffOnTheFirstLoadAndReadFromTheSecond()
    {
        // With the check key gone, the next load counts as the first and forces 0. The second load
        // reads the stored 2.
        PlayerPrefs.DeleteKey("Settings.DebugMode.Check");
        PlayerPrefs.SetInt("Settings.DebugMode", 2);
        GameSettings.LoadValues();
        Assert.Equal(0, GameSettings.DebugMode);
        GameSettings.LoadValues();
        Assert.Equal(2, GameSettings.DebugMode);
        // Both are reset so later tests run with debug mode off.
        PlayerPrefs.SetInt("Settings.DebugMode", 0);
        GameSettings.DebugMode = 0;
    }

    [Fact]
    public void GraphicSettingsFallBackToDefaultsAndRefuseUnknownGroups()
    {
        GameSettings.SaveGraphicSetting(GraphicsSettingsGroup.shadows_quality, 4);
        Assert.Equal(4, GameSettings.GetGraphicSetting("shadows_quality"));
        // Restore puts back the default of 2. An unknown group reads -1, but saving one throws.
        GameSettings.RestoreGraphicSettings();
        Assert.Equal(2, GameSettings.GetGraphicSetting(GraphicsSettingsGroup.shadows_quality));
        Assert.Equal(4, GameSettings.GetGraphicSettingMax("shadows_quality"));
        Assert.Equal(-1, GameSettings.GetGraphicSetting("no_such_group"));
        Assert.Throws<InvalidOperationException>(() => GameSettings.SaveGraphicSetting("no_such_group", 1));
    }

    [Fact]
    public void PlayerPrefsValueIsSavedOnChangeAndLoadedByTheNextHolder()
    {
        var seen = false;
        var first = new PlayerPrefsBoolValue("Test.PlayerPrefsValue", false);
        first.OnValueChanged = v => seen = v;
        first.Value = true;
        Assert.True(seen);
        Assert.True(new PlayerPrefsBoolValue("Test.PlayerPrefsValue", false));
        // The value is saved on every change, so this puts false back for later runs.
        first.Value = false;
    }
}
