using CombatHelicopters.EnhancedSettings;
using UnityEngine;
using Xunit;

public class SettingsWorkerTests
{
    [Fact]
    public void BoolsAndArraysRoundTrip()
    {
        SettingsWorker.SetBool("Test.SettingsWorker.Bool", true);
        SettingsWorker.SetStringArray("Test.SettingsWorker.Models", new[] {"mi24", "uh1"});
        SettingsWorker.SetIntArray("Test.SettingsWorker.Ids", new[] {3, 0});

        Assert.True(SettingsWorker.GetBool("Test.SettingsWorker.Bool", false));
        Assert.Equal(new[] {"mi24", "uh1"}, SettingsWorker.GetStringArray("Test.SettingsWorker.Models"));
        Assert.Equal(new[] {3, 0}, SettingsWorker.GetIntArray("Test.SettingsWorker.Ids"));
    }

    [Fact]
    public void MissingArrayIsNullAndMissingValuesGiveTheDefault()
    {
        Assert.Null(SettingsWorker.GetIntArray("Test.SettingsWorker.Missing"));
        Assert.Equal("english", SettingsWorker.GetString("Test.SettingsWorker.Missing", "english"));
        Assert.Equal("", SettingsWorker.GetString("Test.SettingsWorker.Missing"));
    }

    [Fact]
    public void ColourWrittenBySettingsWorkerReadsBackThroughPlayerPrefsX()
    {
        var colour = new Color(0.25f, 0.5f, 0.75f, 1f);
        SettingsWorker.SetColor("Test.SettingsWorker.Colour", colour);
        Assert.Equal(colour, PlayerPrefsX.GetColor("Test.SettingsWorker.Colour", Color.white));
    }
}
