using System;
using System.IO;
using System.Linq;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Debugging;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.EnhancedSettings;
using CombatHelicopters.GUI;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The settings pages, language, news and links, the performance reporter and the free camera, reached as a user would.</summary>
[Collection("Engine")]
public class SettingsJobsTests
{
    /// <summary>Where the first start's saved profile waits for the restart.</summary>
    private static readonly string SavedProfile = Path.Combine(Path.GetTempPath(), "combat-helicopters-settings-restart.json");

    [Fact]
    public void TheLanguageSwitchesIsSavedAndTheNextStartShowsItsTexts()
    {
        // Order matters: SwitchLanguage leaves the saved profile in the temp file that
        // RestartInLanguage starts from.
        BootTests.Isolated(GetType(), nameof(SwitchLanguage));
        BootTests.Isolated(GetType(), nameof(RestartInLanguage));
    }

    [Fact]
    public void GraphicsAudioInterfaceAndNetworkSettingsChangeAndTheNextStartReadsThem()
    {
        // ChangeSettings saves the profile, and ReadSettingsBack starts from it and expects every
        // change made there.
        BootTests.Isolated(GetType(), nameof(ChangeSettings));
        BootTests.Isolated(GetType(), nameof(ReadSettingsBack));
    }

    [Fact]
    public void AKeyRebindFreesTheOldKeysAndTheNewKeyOpensTheMenu() => BootTests.Isolated(GetType(), nameof(RebindMenuKey));

    [Fact]
    public void TheEventsAndPatchNotesStayHiddenAndASocialLinkIsAskedBeforeOpening() => BootTests.Isolated(GetType(), nameof(NewsAndLinks));

    [Fact]
    public void TheTutorialsOpenFromTheLobbyAndRememberWhen() => BootTests.Isolated(GetType(), nameof(Tutorials));

    [Fact]
    public void Keypad6ShowsThePerformanceOverlayAndKeypad9WritesAReport() => BootTests.Isolated(GetType(), nameof(PerformanceReport));

    [Fact]
    public void Keypad7TogglesTheFreeCamera() => BootTests.Isolated(GetType(), nameof(FreeCamera));

    [Fact]
    public void ALanguageThatIsNotLoadedFallsBackToEnglishAndEnglishIsSaved() => BootTests.Isolated(GetType(), nameof(UnknownLanguage));

    [Fact]
    public void TheMenuKeyOpensTheMenuInABattleMap() => BootTests.Isolated(GetType(), nameof(MenuKeyInBattle));

    [Fact]
    public void F9HidesAndShowsTheDebugInfoInTheLobbyAndInABattle() => BootTests.Isolated(GetType(), nameof(DebugInfoKey));

    [Fact]
    public void ACancelledLinkWaitsAndOpensWithTheNextContinue() => BootTests.Isolated(GetType(), nameof(CancelledLink));

    /// <summary>Presses and releases a key, a frame each.</summary>
    private static void Press(KeyCode key)
    {
        // The key is held for one frame and released the next, so key-down and key-up land in
        // separate frames.
        Input.SetKey(key, true);
        EngineLoop.RunFrames(1);
        Input.SetKey(key, false);
        EngineLoop.RunFrames(1);
    }

    /// <summary>
    /// transform.Find gives null on a wrong path, so a bad path fails here with a
    /// NullReferenceException rather than an assertion.
    /// </summary>
    private static Button Find(Component root, string path) => root.transform.Find(path).GetComponent<Button>();

    private static string SavedProfileFile => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

    public static void SwitchLanguage() => LobbyTests.InOfflineLobby(() =>
    {
        EnhancedGUIMainMenu.Instance.gameSettingsButton.onClick.Invoke();
        var settings = MenuController.Ref;
        // One Next from the starting language lands on russian, and the speedometer unit is
        // relabelled with it.
        Find(settings.menuCommon.transform, "Language/Next").onClick.Invoke();
        Assert.Equal("russian", Localization.CurrentLanguage);
        Assert.Equal("км/ч", settings.speedometerType.label.text);
        settings.SettingsCloseButton.GetComponent<Button>().onClick.Invoke();
        // Copied only after the close, so the file holds the profile as the close left it.
        File.Copy(SavedProfileFile, SavedProfile, true);
    }, () => !MenuController.IsMenuOpen());

    /// <summary>Starts again with the profile an earlier start saved, and runs <paramref name="body"/> from the main menu.</summary>
    private static void Restarted(Action<System.Collections.Generic.List<string>> body) => BootTests.FromMainMenu(body, () =>
    {
        // A fresh start may have no data folder yet, and File.Copy fails on a missing directory.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.Copy(SavedProfile, SavedProfileFile, true);
    });

    public static void RestartInLanguage() => Restarted(problems =>
    {
        Assert.Equal("russian", Localization.CurrentLanguage);
        // The loading status text also comes out in the saved language.
        Assert.Contains(BootScenes.StatusTexts, t => t.name == "LoadingStatus" && t.text == "ГОТОВО");
        Assert.Empty(problems);
    });

    public static void ChangeSettings()
    {
        LobbyTests.InOfflineLobby(() =>
        {
            EnhancedGUISettingsProxy.Instance.askForSettings.onClick.Invoke();
            var settings = MenuController.Ref;
            Assert.True(settings.menuOpen && settings.settingsMenu.activeSelf, "the settings were not shown");
            // Tabs switch through their toggle, and the common page is then hidden, as checked
            // below.
            settings.settingsMenu.transform.Find("Tabs/" + settings.menuGraphics.name).GetComponent<Toggle>().isOn = true;
            var shadows = settings.menuGraphics.transform.Find("GraphicsRows/shadows_quality");
            // One step past the starting value gives High, which ReadSettingsBack expects after
            // the restart.
            Find(shadows, "NextValue").onClick.Invoke();
            Assert.Equal("High", shadows.Find("ValueName/ValueName").GetComponent<Text>().text);
            Assert.False(settings.menuCommon.activeSelf);
            // One step each: the restart expects 0.9 for the three Less sliders and 8 for the
            // network allowance.
            Find(settings, "masterAudioSlider/Less").onClick.Invoke();
            Find(settings, "uiAudioSlider/Less").onClick.Invoke();
            Find(settings, "InterfaceTangageSlider/Less").onClick.Invoke();
            Find(settings, "networkCountAllowanceSlider/More").onClick.Invoke();
            settings.speedometerType.right.onClick.Invoke();
            Assert.Equal("knots", settings.speedometerType.label.text);
            // Opened straight from the lobby, the close shuts the whole menu.
            settings.SettingsCloseButton.GetComponent<Button>().onClick.Invoke();
        }, () => !MenuController.IsMenuOpen());
        // Taken once the lobby run has returned, so the copy holds everything that run saved.
        File.Copy(SavedProfileFile, SavedProfile, true);
    }

    public static void ReadSettingsBack() => Restarted(problems =>
    {
        EnhancedGUIMainMenu.Instance.gameSettingsButton.onClick.Invoke();
        var settings = MenuController.Ref;
        Assert.Equal("High", settings.menuGraphics.transform.Find("GraphicsRows/shadows_quality/ValueName/ValueName").GetComponent<Text>().text);
        // Float sliders are compared to four decimals. The whole-number allowance below is
        // compared exactly.
        Assert.Equal(0.9f, settings.masterAudioSlider.value, 4);
        Assert.Equal(0.9f, settings.uiAudioSlider.value, 4);
        Assert.Equal(0.9f, settings.transform.Find("InterfaceTangageSlider").GetComponent<Slider>().value, 4);
        Assert.Equal(8f, settings.networkCountAllowanceSlider.value);
        Assert.Equal("knots", settings.speedometerType.label.text);
        Assert.Empty(problems);
    });

    public static void RebindMenuKey() => LobbyTests.InOfflineLobby(() =>
    {
        var settings = MenuController.Ref;
        // The aerodrome has loaded before the lobby shows; the menu key still opens the menu.
        Press(KeyCode.Escape);
        Assert.True(settings.menuOpen);
        settings.MainMenuButtonGoToSettings.onClick.Invoke();
        settings.settingsMenu.transform.Find("Tabs/" + settings.menuControls.name).GetComponent<Toggle>().isOn = true;
        // Clicking menu_open's first key slot starts a capture, and the next key pressed becomes
        // the binding.
        Find(settings.menuControls.transform, "menu_open/0").onClick.Invoke();
        Press(KeyCode.Q);
        Assert.Equal(KeyCode.Q, KeybindsManager.GetKeybind("menu_open").GetKeyParameter(0).KeyCode);
        // Taking Q leaves deploy_ircm's first slot with no key.
        Assert.Equal(KeybindParameters.KeyType.None, KeybindsManager.GetKeybind("deploy_ircm").GetKeyParameter(0).Type);
        settings.SettingsCloseButton.GetComponent<Button>().onClick.Invoke();
        settings.MainMenuButtonContinue.onClick.Invoke();
        Press(KeyCode.Escape);
        Assert.False(settings.menuOpen, "the old key still opens the menu");
        // The capture also set the stop meant for an Escape that cancels it: the next menu key is used up.
        Press(KeyCode.Q);
        Assert.False(settings.menuOpen);
        // This press opens the menu, which the run's closing check requires.
        Press(KeyCode.Q);
    }, () => MenuController.IsMenuOpen());

    public static void NewsAndLinks() => BootTests.FromMainMenu(problems =>
    {
        var menu = EnhancedGUIMainMenu.Instance;
        // The news downloads fail at once, and the panels stay hidden.
        EngineLoop.RunFrames(10);
        // Holder is private and the panels are inactive, so they are found with
        // GetComponentsInChildren(true) and read by reflection.
        Assert.False(Private<GameObject>(menu.GetComponentsInChildren<EventPanel>(true)[0], "Holder").activeSelf);
        Assert.False(Private<GameObject>(menu.GetComponentsInChildren<PatchPanel>(true)[0], "Holder").activeSelf);

        // Without includeInactive only active links are found, so this is the first shown link.
        var link = menu.socialLinksRoot.GetComponentsInChildren<SocialButtonScript>()[0];
        link.GetComponent<Button>().onClick.Invoke();
        var ask = EnhancedGUIOpenExternalURL.Instance;
        Assert.True(ask.panel.IsActive);
        // The click only shows the prompt. Nothing opens until Continue.
        Assert.Empty(Application.OpenedURLs);
        ask.buttonContinue.onClick.Invoke();
        Assert.Equal(new[] { link.buttonLink }, Application.OpenedURLs);
        Assert.False(ask.panel.IsActive);
        Assert.Empty(problems);
    });

    public static void Tutorials() => LobbyTests.InOfflineLobby(() =>
    {
        var lobby = EnhancedGUILobby.Instance.transform.parent;
        Find(lobby, "Tutorials").onClick.Invoke();
    }, () => SettingsWorker.GetString("Tutorial.LastOpeninigTime") != "" && UnityEngine.Object.FindObjectOfType<TutorialGUI>() != null);

    public static void PerformanceReport()
    {
        var folder = Path.Combine(Environment.CurrentDirectory, "PerformanceReports");
        // Existing reports are listed first so only the new one is picked; a missing folder counts
        // as none.
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        var reporter = (EnhancedPerformanceReporter)null;
        LobbyTests.InOfflineLobby(() =>
        {
            reporter = EnhancedPerformanceReporter.Instance;
            Press(KeyCode.Keypad6);
            Assert.True(reporter.IsReporterEnabled && reporter.Drawer.IsDrawn && reporter.Drawer.Panel.IsActive);
            Press(KeyCode.Keypad9);
        }, () => true);
        // Exactly one new file must appear. GetFiles also needs the report to have created the
        // folder.
        var report = Assert.Single(Directory.GetFiles(folder).Except(before));
        Assert.Contains("Performance Report", File.ReadAllText(report));
        Assert.Contains("Settings:", File.ReadAllText(report));
        File.Delete(report);
    }

    public static void FreeCamera() => LobbyTests.InOfflineLobby(() =>
    {
        Press(KeyCode.Keypad7);
        Assert.NotNull(EnhancedFreeCameraHelper.ActiveInstance);
        // The second press turns the camera off, which the closing check expects.
        Press(KeyCode.Keypad7);
    }, () => EnhancedFreeCameraHelper.ActiveInstance == null);

    public static void UnknownLanguage() => BootTests.FromMainMenu(problems =>
    {
        PhotonLauncher.TrySetLanguage("klingon");
        Assert.Equal("english", Localization.CurrentLanguage);
        Assert.Equal("english", SettingsWorker.GetString("Localization.CurrentLanguage"));
        // Engine lines tagged "[UNITY]" are ignored, and the only other problem must name the
        // missing language.
        Assert.Contains("NO LOCALIZATION LANGUAGE klingon", Assert.Single(problems.Where(p => !p.StartsWith("[UNITY]"))));
    });

    public static void MenuKeyInBattle() => OfflineBattleTests.InBattle(() => OfflineBattleTests.StartSingleplayer(false), problems =>
    {
        Press(KeyCode.Escape);
        // The quit-combat button tells the battle's menu apart from the lobby's.
        Assert.True(MenuController.IsMenuOpen() && MenuController.Ref.MainMenuButtonQuitCombat.gameObject.activeSelf, "the menu key did not open the battle's menu");
    });

    /// <summary>F9 twice in the lobby, then twice in a battle: the launcher's debug info goes and comes back.</summary>
    public static void DebugInfoKey() => OfflineBattleTests.InBattle(() =>
    {
        // Runs in the lobby before the battle starts, and leaves the info shown for the battle
        // half.
        TogglesDebugInfo();
        Assert.StartsWith("Build: ", PhotonLauncher.Instance.DebugInfo.GetComponent<Text>().text);
        OfflineBattleTests.StartSingleplayer(false);
    }, problems => TogglesDebugInfo());

    private static void TogglesDebugInfo()
    {
        var info = PhotonLauncher.Instance.DebugInfo.gameObject;
        // Each call needs the info shown at the start and leaves it shown.
        Assert.True(info.activeSelf);
        Press(KeyCode.F9);
        Assert.False(info.activeSelf);
        Press(KeyCode.F9);
        Assert.True(info.activeSelf);
    }

    public static void CancelledLink() => BootTests.FromMainMenu(problems =>
    {
        var links = EnhancedGUIMainMenu.Instance.socialLinksRoot.GetComponentsInChildren<SocialButtonScript>();
        var ask = EnhancedGUIOpenExternalURL.Instance;
        links[0].GetComponent<Button>().onClick.Invoke();
        // Cancel hides the prompt but keeps the link waiting, and the next Continue opens it ahead
        // of the new one.
        ask.buttonCancel.onClick.Invoke();
        Assert.False(ask.panel.IsActive);
        links[1].GetComponent<Button>().onClick.Invoke();
        ask.buttonContinue.onClick.Invoke();
        Assert.Equal(new[] { links[0].buttonLink, links[1].buttonLink }, Application.OpenedURLs);
        Assert.Empty(problems);
    });

    private static T Private<T>(object target, string field) =>
        (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
}
