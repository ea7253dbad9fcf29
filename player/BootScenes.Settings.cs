using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CombatHelicopters.Client;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Enhanced.Debugging;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.GUI;
using CombatHelicopters.GUI.Lobby;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The settings pages (language, graphics rows, audio, interface and network sliders, key rebinding), the news,
    /// links and tutorials of the lobby, and the kept debugging tools (keybinds, performance reporter, free camera).
    /// </summary>
    public static partial class BootScenes
    {
        /// <summary>
        /// The core's part (keybinds, settings pages, debugging tools) is added only when KeptCore
        /// is false. The proxy's button and the news are wired on every call.
        /// </summary>
        static partial void AddSettingsParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            if (!KeptCore) AddSettingsMenu(core);
            var proxy = Screen<EnhancedGUISettingsProxy>(screens);
            proxy.askForSettings = Button("AskForSettings", proxy);
            AddNewsAndLinks(lobby, screens);
        }

        /// <summary>The kept core's part: the keybinds, the settings menu's pages and the debugging tools.</summary>
        private static void AddSettingsMenu(EnhancedPreparing core)
        {
            // The keybinds live with the kept core: a manager made on demand in the lobby scene would unload with the
            // aerodrome's load, leaving GameKey's cached keybinds unread.
            Node("Keybinds", core.transform).AddComponent<KeybindsManager>();
            AddDebugging(core);

            // Passing true also finds a controller on an inactive object. If none is found, the
            // lines below throw.
            var settings = core.photonRoot.GetComponentInChildren<MenuController>(true);
            // Private throws when the named field is missing or of another type, so these strings
            // must match the controller's private field names exactly.
            Private<GameObject>(settings, "F1HelpHolder").SetActive(false);
            // The pages belong to the settings page; a tab shows its page and, as in a toggle group, turns the others off.
            var pages = new[] { settings.menuCommon, settings.menuGraphics, settings.menuControls, settings.menuInterface, settings.menuAudio };
            var tabs = Node("Tabs", settings.settingsMenu.transform);
            var toggles = pages.Select(page => Node(page.name, tabs.transform).AddComponent<Toggle>()).ToArray();
            // The first tab is turned on before any listener is added, so this changes no page's
            // active state. The pages keep the state the scene gave them.
            toggles[0].isOn = true;
            foreach (var (page, tab) in pages.Zip(toggles))
            {
                // false keeps the page's local position, rotation and scale rather than its world
                // placement.
                page.transform.SetParent(settings.settingsMenu.transform, false);
                tab.onValueChanged.AddListener(on =>
                {
                    page.SetActive(on);
                    // Only a tab turning on switches the others off. Each of those then fires with
                    // false, hides its page and sets nothing further, so the calls do not recurse.
                    foreach (var other in toggles.Where(t => on && t != tab)) other.isOn = false;
                });
            }
            // The indices follow the pages array: 1 is graphics and 2 is controls. Reordering the
            // array moves these handlers to other tabs.
            toggles[1].onValueChanged.AddListener(settings.OnGraphicsActiveChanged);
            toggles[2].onValueChanged.AddListener(settings.OnControlsActiveChanged);
            Clicks(Button("RestoreDefaults", settings.settingsMenu.transform), settings.ButtonRestoreDefaultKeybindsPressed);
            // The close button leaves the page and saves, as the menu's close does.
            Clicks(settings.SettingsCloseButton.AddComponent<Button>(), () =>
            {
                settings.ToggleMenuAndMouseLock();
                settings.MenuSettingsClosed();
            });

            var language = Node("Language", settings.menuCommon.transform).AddComponent<ChangeLanguageOption>();
            Clicks(Button("Next", language), language.NextLanguage);
            Clicks(Button("Previous", language), language.PreviousLanguage);

            AddGraphicsRows(settings);
            AddSliders(settings);
            // These handlers take no argument, so the new toggle value is dropped here.
            foreach (var (toggle, changed) in new (Toggle, Action)[]
                     {
                         (settings.mouseInversionToggle, settings.MenuMouseInversionChanged), (settings.cameraSwayToggle, settings.MenuCameraSwayChanged),
                         (settings.lookAroundToggle, settings.MenuLookAroundTogglableChanged),
                         (settings.advancedLookAroundControlsToggle, settings.MenuAdvancedLookAroundControlsBlockChanged),
                         (settings.combatChatTimestampToggle, settings.MenuCombatChatTimestampChanged), (settings.debugModeToggle, settings.MenuMouseDebugModeChanged),
                         (settings.networkDebugModeToggle, settings.MenuNetworkDebugModeChanged), (settings.fullscreenToggle, settings.MenuGraphicsToggleFullscreenMode)
                     })
                toggle.onValueChanged.AddListener(_ => changed());
            // A count of 3 gives values 0, 1 and 2 with codes Menu.Settings.SpeedometerUnits.0 to
            // .2; the altimeter gets two.
            Options(settings.speedometerType, "Menu.Settings.SpeedometerUnits.", 3);
            Options(settings.altimeterType, "Menu.Settings.AltimeterUnits.", 2);

            // Rebinding: a slot's button starts the capture, the listener on the controls page hands on the next key.
            var binds = Node("menu_open", settings.menuControls.transform);
            for (int slot = 0; slot < 2; slot++)
            {
                // This takes one copy per pass because the lambdas capture variables. Once the
                // loop ends, slot is 2, so without the copy both buttons would pass 2.
                int index = slot;
                // The node's name, menu_open, is the keybind name handed to the menu.
                Clicks(Button(slot.ToString(), binds.transform), () => settings.ChangeKeybindPressed(binds.name, index));
            }
            var listener = Node("KeyPressListener", settings.menuControls.transform).AddComponent<KeyPressListener>();
            // Each event is a new instance, so listeners added to an earlier one are dropped.
            listener.OnKeyPressed = new KeyPressListener.KeyClickedEvent();
            listener.OnKeyPressed.AddListener(settings.SomeKeyPressed);
            listener.OnMousePressed = new KeyPressListener.MouseClickedEvent();
            listener.OnMousePressed.AddListener(settings.SomeMousePressed);
            listener.OnAxisPressed = new KeyPressListener.AxisClickedEvent();
            listener.OnAxisPressed.AddListener(settings.SomeAxisPressed);
        }

        /// <summary>One row a graphics group, named after it, with its title, value and arrows, as the menu reads them.</summary>
        private static void AddGraphicsRows(MenuController settings)
        {
            var rows = Node("GraphicsRows", settings.menuGraphics.transform);
            // Enum.GetNames lists the names by value, so Skip(1) leaves out the lowest-valued
            // group. Each row must be named after its group exactly.
            foreach (var group in Enum.GetNames(typeof(GraphicsSettingsGroup)).Skip(1))
            {
                var row = Node(group, rows.transform);
                Node("Title", row.transform).AddComponent<Text>();
                // The text sits one level down, at ValueName/ValueName.
                Node("ValueName", Node("ValueName", row.transform).transform).AddComponent<Text>();
                Button("NextValue", row.transform);
                Button("PrevValue", row.transform);
            }
            // This replaces whatever panels the menu held with the single rows node.
            settings.settingPanels = new[] { rows };
            Clicks(Button("ResolutionNext", settings.menuGraphics.transform), settings.MenuGraphicsResolutionNext);
            Clicks(Button("ResolutionPrev", settings.menuGraphics.transform), settings.MenuGraphicsResolutionPrev);
            Clicks(Button("ResolutionApply", settings.menuGraphics.transform), settings.MenuGraphicsApplyResolution);
        }

        /// <summary>Each slider's range, its change handler and its step arrows ("Less", "More").</summary>
        private static void AddSliders(MenuController s)
        {
            foreach (var (slider, changed, step, min, max, by) in new (Slider, Action<float>, Action<float>, float, float, float)[]
                     {
                         (s.masterAudioSlider, _ => s.MenuMasterAudioValueChanged(), s.MenuMasterAudioValueStep, 0f, 1f, 0.1f),
                         (s.musicAudioSlider, _ => s.MenuMusicAudioValueChanged(), s.MenuMusicAudioValueStep, 0f, 1f, 0.1f),
                         (s.soundtrackAudioSlider, _ => s.SoundtrackAudioValueChanged(), s.SoundtrackAudioValueStep, 0f, 1f, 0.1f),
                         (s.chatterAudioSlider, _ => s.ChatterAudioValueChanged(), s.ChatterAudioValueStep, 0f, 1f, 0.1f),
                         (s.uiAudioSlider, _ => s.UIAudioValueChanged(), s.UIAudioValueStep, 0f, 1f, 0.1f),
                         (s.sens3DSlider, _ => s.MenuSensivity3DValueChanged(), s.MenuSensivity3DValueStep, 0.1f, 3f, 0.1f),
                         (s.sensFirstPersonSlider, _ => s.MenuSensivityFirstPersonValueChanged(), s.MenuSensivityFirstPersonValueStep, 0.1f, 3f, 0.1f),
                         (s.sensPrecisionSlider, _ => s.MenuPrecisionModeValueChanged(), s.MenuPrecisionModeValueStep, 1f, 10f, 0.5f),
                         (s.advancedCameraLerpSlider, _ => s.MenuAdvancedCameraFollowLerpValueChanged(), s.MenuAdvancedCameraFollowLerpValueStep, 0.1f, 2f, 0.1f),
                         (s.sensLookAroundSlider, _ => s.MenuLookAroundValueChanged(), s.MenuLookAroundValueStep, 0.1f, 3f, 0.1f),
                         (s.sensLookAroundTimeoutSlider, _ => s.MenuLookAroundTimeoutValueChanged(), s.MenuLookAroundTimeoutValueStep, 0f, 5f, 0.5f),
                         (Private<Slider>(s, "InterfaceTangageSlider"), s.InterfaceTangageValueChanged, s.InterfaceTangageValueChangedBy, 0f, 1f, 0.1f),
                         (Private<Slider>(s, "InterfaceAngleOfListSlider"), s.InterfaceAngleOfListValueChanged, s.InterfaceAngleOfListValueChangedBy, 0f, 1f, 0.1f),
                         (Private<Slider>(s, "InterfaceCourseSlider"), s.InterfaceCourseValueChanged, s.InterfaceCourseValueChangedBy, 0f, 1f, 0.1f),
                         (Private<Slider>(s, "InterfaceSpeedAndHeightSlider"), s.InterfaceSpeedAndHeightValueChanged, s.InterfaceSpeedAndHeightValueChangedBy, 0f, 1f, 0.1f),
                         (Private<Slider>(s, "InterfaceColorSlider"), s.InterfaceColorValueChanged, s.InterfaceColorValueChangedBy, 0f, 1f, 0.05f),
                         (s.networkCountAllowanceSlider, _ => s.MenuNetworkCountAllowanceChanged(), v => s.MenuNetworkCountAllowanceStep((int)v), 1f, 20f, 1f),
                     })
            {
                // The range first, so that the handler sees only the values the menu sets.
                slider.minValue = min;
                slider.maxValue = max;
                slider.onValueChanged.AddListener(v => changed(v));
                // Less passes -by and More passes by, e.g. -0.1 and 0.1 for the master volume. The
                // network step casts to int, so its by must stay whole: 0.5 would become 0.
                Clicks(Button("Less", slider.transform), () => step(-by));
                Clicks(Button("More", slider.transform), () => step(by));
            }
            // The night brightness's handlers and arrows are wired by the menu itself.
            Private<Slider>(s, "InterfaceNightTimeBrightnessSlider").maxValue = 1f;
        }

        /// <summary>A picker's values 0 to count-1, each with its text.</summary>
        private static void Options(MultipleOptionElement picker, string code, int count)
        {
            // AddRange appends, so a second call on the same picker would list every value twice.
            picker.intOptions.AddRange(Enumerable.Range(0, count));
            picker.optionCodes.AddRange(Enumerable.Range(0, count).Select(i => code + i));
        }

        /// <summary>The events and patch notes on the main menu, its background, social links, the link confirmation and the tutorials.</summary>
        private static void AddNewsAndLinks(EnhancedLobby lobby, GameObject screens)
        {
            // true includes inactive menus. The lobby must hold at least one, or [0] throws.
            var menu = lobby.GetComponentsInChildren<EnhancedGUIMainMenu>(true)[0];
            Fill(Screen<EventPanel>(menu.rootPanel.gameObject), 2, screens);
            Fill(Screen<PatchPanel>(menu.rootPanel.gameObject), 2, screens);
            var background = Screen<LoginBackgroundEvent>(menu.rootPanel.gameObject);
            background.backgroundImage = background.gameObject.AddComponent<Image>();
            foreach (var (name, link) in new[] { ("Community", "https://community.example/combat-helicopters"), ("News", "https://news.example/combat-helicopters") })
            {
                var social = Node(name, menu.socialLinksRoot.transform).AddComponent<SocialButtonScript>();
                social.buttonLink = link;
                Clicks(social.gameObject.AddComponent<Button>(), social.OpenLinkURL);
            }

            var ask = Screen<EnhancedGUIOpenExternalURL>(screens);
            ask.panel = Panel("Ask", ask);
            ask.panel.gameObject.SetActive(false);
            ask.buttonContinue = Button("Continue", ask.panel);
            ask.buttonCancel = Button("Cancel", ask.panel);

            // The tutorials open from the lobby's button and close with their own.
            var tutorials = Screen<TutorialGUI>(screens);
            tutorials.gameObject.SetActive(false);
            tutorials.tutorialLinksRoot = Node("Links", tutorials.transform).transform;
            tutorials.tutorialLinkPrefab = Node("Link", tutorials.transform);
            SetPrivate(tutorials, "NewLinksIcon", _ => Node("NewLinks", tutorials.transform));
            Clicks(Button("Tutorials", screens.transform), () => tutorials.gameObject.SetActive(true));
            Clicks(Button("Close", tutorials.transform), () => tutorials.gameObject.SetActive(false));
        }

        /// <summary>The kept debugging tools: the performance reporter with its overlay and system texts, and the free camera.</summary>
        private static void AddDebugging(EnhancedPreparing core)
        {
            var performance = Node("Performance", core.transform);
            var reporter = performance.AddComponent<EnhancedPerformanceReporter>();
            var system = performance.AddComponent<EnhancedSystemReporter>();
            var drawer = Node("Overlay", performance.transform).AddComponent<EnhancedPerformanceDrawer>();
            reporter.Drawer = drawer;
            drawer.Panel = Panel("Panel", drawer);
            drawer.SystemPanel = Panel("SystemPanel", drawer);
            system.SettingsText = Node("SettingsText", drawer.SystemPanel.transform).AddComponent<TextMeshProUGUI>();
            system.SystemText = Node("SystemText", drawer.SystemPanel.transform).AddComponent<TextMeshProUGUI>();
            // GetFields with no flags gives only public fields. Every public TextMeshProUGUI field
            // gets a text node named after it, so renaming a field renames its node.
            foreach (var f in typeof(EnhancedPerformanceDrawer).GetFields().Where(f => f.FieldType == typeof(TextMeshProUGUI)))
                f.SetValue(drawer, Node(f.Name, drawer.Panel.transform).AddComponent<TextMeshProUGUI>());
            // The same holds for each public EnhancedPerformanceGraph field. Each graph is built
            // whole before it is stored on the drawer.
            foreach (var f in typeof(EnhancedPerformanceDrawer).GetFields().Where(f => f.FieldType == typeof(EnhancedPerformanceGraph)))
            {
                var graph = Node(f.Name, drawer.Panel.transform).AddComponent<EnhancedPerformanceGraph>();
                graph.GraphFrames = 32;
                graph.FpsGraphContent = Node("Content", graph.transform).AddComponent<RectTransform>();
                graph.FpsGraphItem = Node("Bar", graph.transform);
                graph.FpsGraphItem.AddComponent<RectTransform>();
                Node("Fill Background", graph.FpsGraphItem.transform).AddComponent<Image>();
                Node("Fill Foreground", graph.FpsGraphItem.transform).AddComponent<Image>();
                graph.FpsGraphItem.SetActive(false);
                f.SetValue(drawer, graph);
            }

            // The free camera's prefab is core data (content4).
            var bundle = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, "content4")).assetBundle;
            Node("FreeCamera", core.transform).AddComponent<EnhancedFreeCamera>().FreeCamera =
                (GameObject)bundle.LoadAssetAsync<GameObject>("FreeCamera").asset;
        }

        private static void Clicks(Button button, UnityEngine.Events.UnityAction action) => button.onClick.AddListener(action);

        private static Button Button(string name, Transform parent) => Node(name, parent).AddComponent<Button>();

        /// <summary>A private inspector field's value, as the scene file holds it.</summary>
        private static T Private<T>(Component target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
