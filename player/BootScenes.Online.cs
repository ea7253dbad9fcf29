using System.Collections.Generic;
using System.Linq;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.WorldCommon.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CombatHelicopters.Player
{
    public static partial class BootScenes
    {
        /// <summary>
        /// The lobby's parts that only the online path reaches: the profile tab holds the award lists whose toggles choose
        /// the favourite awards and the helmet customizer whose choice the server equips (both saved when the tab closes);
        /// and the achievements' research lineups, which online progress checks, name the data's helicopters: none of the
        /// Cobras, Mi-24s or the Ka-60 are in it.
        /// </summary>
        static partial void AddOnlineParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            // The profile tab starts hidden, as in the scene: its lists fill when the tab is shown, once the systems are prepared.
            ProfileTab(screens).gameObject.SetActive(false);
            BuildFavouriteAwards(core, screens);
            BuildHelmetsCustomizer(screens);
            var achievements = core.gameObject.GetComponentInChildren<AchievementsManager>(true);
            if (achievements == null) return;
            achievements.USCobraLineup = new List<string>();
            achievements.USSRMi24Lineup = new List<string>();
            achievements.USSRKa60 = new List<string>();
        }

        /// <summary>The award lists (medals, strips, lifetime achievements): a cell shows an owned award with its public toggle and tooltip.</summary>
        private static void BuildFavouriteAwards(EnhancedPreparing core, GameObject screens)
        {
            var awards = core.gameObject.GetComponentInChildren<AwardsManager>(true);
            var root = Node("FavouriteAwards", ProfileTab(screens));
            root.SetActive(false);
            var tooltip = Node("Tooltip", root.transform);
            tooltip.SetActive(false);
            tooltip.AddComponent<Texts>().Elements = Enumerable.Range(0, 3).Select(i => Node("Text" + i, tooltip.transform).AddComponent<Text>()).ToArray();
            var list = root.AddComponent<PlayerAwardsUI>();
            SetPrivate(list, "Tables", _ => new[] { awards.Medals, awards.Strips, awards.LifetimeAchievements }.Select((data, i) =>
            {
                var table = Node("Table" + i, root.transform);
                var cell = Node("Cell", table.transform);
                cell.SetActive(false);
                cell.AddComponent<EventTrigger>();
                SetPrivate(cell.AddComponent<Tooltip>(), "TooltipPrefab", _ => tooltip);
                var view = cell.AddComponent<AwardView>();
                SetPrivate(view, "awards", _ => data);
                SetPrivate(view, "headerID", _ => "Award.Name.{0}");
                SetPrivate(view, "descriptionID", _ => "Award.Description.{0}");
                SetPrivate(view, "image", _ => Node("Image", cell.transform).AddComponent<Image>());
                SetPrivate(view, "publicToggle", _ => Node("Public", cell.transform).AddComponent<Toggle>());
                view.toggleSwitched = new UnityEventExtensions.IntBool();
                return new PlayerAwardsUI.Table { Root = table.transform, TooltipRoot = table.transform, CellPrefab = cell, EmptyLabel = Node("Empty", table.transform) };
            }).ToArray());
            SetPrivate(list, "HiddenMedalsToggle", _ => Node("HiddenMedals", root.transform).AddComponent<Toggle>());
            SetPrivate(list, "HiddenRibbonsToggle", _ => Node("HiddenRibbons", root.transform).AddComponent<Toggle>());
            root.SetActive(true);
        }
    

        /// <summary>The helmet customizer: side toggles and the lists of models, paints, stickers and flags, each cell a toggle with its image and label.</summary>
        private static void BuildHelmetsCustomizer(GameObject screens)
        {
            var root = Node("HelmetsCustomizer", ProfileTab(screens));
            root.SetActive(false);
            var customizer = root.AddComponent<HelmetsCustomizerUI>();
            SetPrivate(customizer, "RUToggle", _ => Node("RU", root.transform).AddComponent<Toggle>());
            SetPrivate(customizer, "USAToggle", _ => Node("US", root.transform).AddComponent<Toggle>());
            foreach (var part in new[] { "Model", "Paint", "Sticker", "Flag" })
            {
                var list = Node(part + "s", root.transform);
                var cell = Node(part + "Cell", list.transform);
                cell.SetActive(false);
                cell.AddComponent<Toggle>();
                var toggle = cell.AddComponent<ToggleWithImage>();
                toggle.OnValueChangedInverted = new UnityEventExtensions.Bool();
                SetPrivate(toggle, "Image", _ => Node("Image", cell.transform).AddComponent<Image>());
                Node("Label", cell.transform).AddComponent<TextMeshProUGUI>();
                SetPrivate(customizer, part + "Cell", _ => cell);
                SetPrivate(customizer, part + "sRoot", _ => list.transform);
                SetPrivate(customizer, part + "sEmptyLabel", _ => Node("Empty", list.transform));
            }
            root.SetActive(true);
        }

        private static Transform ProfileTab(GameObject screens) =>
            screens.GetComponentInChildren<EnhancedGUILobby>(true).rootNavigation.Items.First(i => i.Name == "profile").Panel.transform;
    }
}
