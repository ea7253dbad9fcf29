using System.IO;
using System.Linq;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.HUD;
using CombatHelicopters.WorldCommon.Managers;
using CombatHelicopters.WorldCommon.UI.Hats;
using JEM.Unity.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The hangar's parts of the lobby and the aerodrome: the squadron editor and its dialogs, the factory's tech tree,
    /// the profile's award templates, the helmet and inventory managers on the core, and the hangar's model positions.
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddHangarParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            // The core's parts; a lobby reloaded around the kept core has them already.
            if (!KeptCore)
            {
                // The helmet options and Steam item tables, and the award tables, are the scene's data, shipped in the "profile" bundle.
                var profileData = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, "profile")).assetBundle;
                T Load<T>(string name) where T : Object => (T)profileData.LoadAssetAsync<T>(name).asset;
                var hats = Node("Hats", core.transform).AddComponent<HatsManager>();
                hats.Options = Load<HelmetsCustomizationOptions>("HelmetsCustomizationOptions");
                hats.SteamItemToHelmet = Load<SteamItemToHelmet>("SteamItemToHelmet");
                hats.SteamItemToSticker = Load<SteamItemToSticker>("SteamItemToSticker");
                hats.DBItemToFlag = Load<DBItemToFlag>("DBItemToFlag");
                var awards = core.GetComponentInChildren<AwardsManager>();
                awards.Ranks = Load<Awards>("Ranks");
                awards.Strips = Load<Awards>("Strips");
                awards.Medals = Load<Awards>("Medals");
                awards.LifetimeAchievements = Load<Awards>("LifetimeAchievements");
                Node("Inventory", core.transform).AddComponent<InventoryManager>();
                Node("SteamInventory", core.transform).AddComponent<SteamInventoryManager>();
            }

            BuildEditor(screens);
            foreach (var type in new[] { typeof(EnhancedGUIEditorViewModel), typeof(EnhancedGUISquadronsDelete), typeof(EnhancedTrainingFlight), typeof(EnhancedGUIEditorModifications) })
                Fill(Screen(type, screens), 3, screens);
            // Dragging and scrolling over the hangar view moves the aerodrome camera.
            Screen<EnhancedGUICameraMovement>(screens);

            BuildFactoryTree(screens);

            var profile = screens.GetComponentInChildren<EnhancedGUIProfile>(true);
            // The helmet model choice gets the models' names.
            profile.helmetModel.forceNoLocalization = true;
            ListTemplate<EnhancedGUIProfileAward>(profile.medalPrefab, screens);
            var strip = ListTemplate<EnhancedGUIProfileAwardGroup>(profile.stripPrefab, screens);
            Fill(strip.award1, 1, screens);
            Fill(strip.award2, 1, screens);
        }

        /// <summary>The squadron editor: its add-as-new slots, infantry counts, list templates and the helicopter options panel.</summary>
        private static void BuildEditor(GameObject screens)
        {
            var editor = Screen<EnhancedGUIEditor>(screens);
            foreach (var i in new[] { 0, 1, 2 })
            {
                var slot = Node("AddAsNew" + i, editor.transform);
                Button("Add", slot.transform);
                Panel("Selection", slot.transform);
                typeof(EnhancedGUIEditor).GetField("squadronHelicopterAddAsNew" + i).SetValue(editor, slot);
            }
            editor.squadronInfantryAmountRoot = Node("InfantryAmount", editor.transform).transform;
            for (int i = 0; i < 4; i++) Node(i.ToString(), editor.squadronInfantryAmountRoot).AddComponent<TextMeshProUGUI>();
            // The options panel wakes with the edit view, once a squadron is being edited.
            editor.squadronEditHelicopter = Node("EditHelicopter", editor.transform);
            editor.squadronEditHelicopter.SetActive(false);
            var options = Node("Options", editor.squadronEditHelicopter.transform).AddComponent<GUIInfoProviderHelicopterOptions>();
            editor.squadronEditHelicopterOptions = options;
            Fill(options, 2, screens);
            options.troopsList = Enumerable.Range(0, 4).Select(i =>
            {
                var troop = Node("Troop" + i, options.soldiersPanel.transform);
                troop.AddComponent<RectTransform>();
                var mod = troop.AddComponent<GUIInfoProviderHelicopterOptionsMod>();
                Fill(mod, 1, screens);
                return mod;
            }).ToArray();
            foreach (var prefab in new[] { options.weaponsPrefab, options.defenseFlarePrefab, options.defenseGunnerPrefab, options.camoPrefab })
                ListTemplate<GUIInfoProviderHelicopterOptionsMod>(prefab, screens);
            Fill(editor, 3, screens);
            ListTemplate<EnhancedGUIEditorHelicopter>(editor.helicopterListPrefab, screens);
            ListTemplate<EnhancedGUIEditorHelicopter>(editor.squadronHelicopterPrefab, screens);
        }

        /// <summary>A template of a list entry: the lists place and show their entries by their RectTransform.</summary>
        private static T ListTemplate<T>(GameObject prefab, GameObject screens) where T : Component
        {
            prefab.AddComponent<RectTransform>();
            return Template<T>(prefab, screens);
        }

        /// <summary>The factory tab's tech tree: generation columns, the tree view with its node template, and the helicopter window.</summary>
        private static void BuildFactoryTree(GameObject screens)
        {
            // The factory tab starts hidden, as in the scene: the tree is drawn when the tab is shown, once the tech tree is loaded.
            var panel = TabPanel(screens, "factory");
            panel.gameObject.SetActive(false);
            var tree = Node("HelicoptersTree", panel.transform).AddComponent<HelicoptersTree>();
            SetPrivate(tree, "GenerationHeadPrefab", _ => ColumnTemplate("GenerationHead", tree.transform, typeof(Text)));
            SetPrivate(tree, "GenerationBackPrefab", _ => ColumnTemplate("GenerationBack", tree.transform, typeof(Image)));
            SetPrivate(tree, "BackAlpha", _ => new[] { 0.5f, 0.25f });
            SetPrivate(tree, "SidesToggles", _ => new[] { "USSR", "USA" }.Select(n => Node(n, tree.transform).AddComponent<Toggle>()).ToArray());
            SetPrivate(tree, "Backgrounds", t => Blanks(t.GetElementType(), 2));
            var view = Node("TreeView", tree.transform).AddComponent<TreeView>();
            SetPrivate(tree, "TreeView", _ => view);
            var node = Node("Node", view.transform);
            node.AddComponent<RectTransform>();
            var treeNode = Template<TreeNode>(node, screens);
            SetPrivate(treeNode, "AmmoIcons", _ => Enumerable.Range(0, 4).Select(i => Node("Ammo" + i, node.transform).AddComponent<Image>()).ToArray());
            SetPrivate(treeNode, "ClassIcons", t => Blanks(t.GetElementType(), System.Enum.GetValues(typeof(EnhancedHelicopterCombatClass)).Length));
            SetPrivate(view, "NodePrefab", _ => treeNode);
            // The research window: its confirmation popup is a plain serialized block of the window.
            var window = Node("HelicopterWindow", view.transform).AddComponent<HelicopterWindow>();
            var popup = new HelicopterWindow.Popup { Root = Node("Popup", window.transform) };
            popup.HeaderLabel = Node("Header", popup.Root.transform).AddComponent<Text>();
            popup.PriceLabel = Node("Price", popup.Root.transform).AddComponent<Text>();
            popup.ButtonYes = Button("Yes", popup.Root.transform);
            popup.ButtonNo = Button("No", popup.Root.transform);
            SetPrivate(window, "PopupConfirmation", _ => popup);
            SetPrivate(window, "SpecificationsSlider", _ => Enumerable.Range(0, 4).Select(i => Node("Specification" + i, window.transform).AddComponent<Slider>()).ToArray());
            SetPrivate(window, "ModificationsCells", _ => Cells("Modification", 4, window, screens));
            SetPrivate(window, "FlareCell", _ => Cells("Flare", 1, window, screens)[0]);
            SetPrivate(window, "DoorGunnerCells", _ => Cells("DoorGunner", 2, window, screens));
            Fill(window, 1, screens);
            SetPrivate(view, "HelicopterWindow", _ => window);
            var connection = Node("Connection", view.transform).AddComponent<RectTransform>();
            connection.gameObject.SetActive(false);
            SetPrivate(view, "ConnectionPrefab", _ => connection);
            Fill(view, 2, screens);
            Fill(tree, 2, screens);
        }

        private static EnhancedGUIModificationCell[] Cells(string name, int count, Component parent, GameObject screens) =>
            Enumerable.Range(0, count).Select(i =>
            {
                var cell = Node(name + i, parent.transform).AddComponent<EnhancedGUIModificationCell>();
                Fill(cell, 1, screens);
                return cell;
            }).ToArray();

        private static RectTransform ColumnTemplate(string name, Transform parent, System.Type content)
        {
            var column = Node(name, parent).AddComponent<RectTransform>();
            column.gameObject.AddComponent<LayoutElement>();
            Node("Content", column).AddComponent(content);
            column.gameObject.SetActive(false);
            return column;
        }

        /// <summary>The panel of the lobby's navigation entry of that name.</summary>
        private static UIFadeAnimation TabPanel(GameObject screens, string name) =>
            screens.GetComponentInChildren<EnhancedGUILobby>(true).rootNavigation.Items.First(i => i.Name == name).Panel;

        static partial void AddAerodromeParts(HangarDescriptor hangar)
        {
            hangar.SinglePosition = Node("SinglePosition", hangar.transform).transform;
            hangar.ShootingPosition = Node("ShootingPosition", hangar.transform).transform;
            // The camera zooms by moving its first child.
            foreach (var camera in new[] { hangar.SquadCamera, hangar.SingleCamera, hangar.PlayCamera, hangar.DefaultCamera })
                Node("Camera", camera.transform).AddComponent<Camera>();
        }
    }
}
