/*
 * Fills one row of a map list with a map's picture, display names and generation label, and tracks
 * whether the row is selected. SetMap must run first: it stores the name and conditions, resets
 * the row to unselected and rewires the select button. SetSelection then only toggles the flag and
 * highlight panel, while SetToNightVariant rebuilds picture and names from the stored conditions.
 */
using System;
using CombatHelicopters.HUD;
using static GameData;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    /// <summary>
    /// GUI helper script for a map in map lists.
    /// </summary>
    public sealed class GUIInfoProviderMap : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Gets the name of the map.
        /// </summary>
        public string MapName { get; private set; }

        /// <summary>
        /// Gets the selected state of this helper.
        /// </summary>
        public bool IsSelected { get; private set; }

        /// <summary>
        /// Gets the map details.
        /// </summary>
        public MapConditions MapInfo { get; private set; }

        #endregion

        #region UI - Common

        [Header("Common")]
        [FormerlySerializedAs("MapImage")]
        public Image mapImage;
        [FormerlySerializedAs("MapNameText")]
        public TextMeshProUGUI mapNameText;
        [FormerlySerializedAs("MapTitleText")]
        public TextMeshProUGUI mapTitleText;
        [FormerlySerializedAs("MapGenerationText")]
        public TextMeshProUGUI mapGenerationText;
        
        #endregion

        #region UI - Events
        
        [Header("Events")]
        [FormerlySerializedAs("MapSelectButton")]
        public Button mapSelectButton;

        #endregion

        #region UI - State

        [Header("State")]
        [FormerlySerializedAs("SelectedPanel")]
        public JEM.Unity.UI.Animation.UIFadeAnimation selectedPanel;

        #endregion

        #region UI - Settings

        [FormerlySerializedAs("MapGenerationTextWithPrefix")]
        public GenerationDisplayType mapGenerationTextWithPrefix = GenerationDisplayType.FullPrefix;

        #endregion

        #region Functions - Unity

        private void Awake()
        {
            // The highlight panel starts hidden so a freshly spawned row never appears selected
            // before a map is assigned.
            selectedPanel.SetActive(false, false);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Set the information of this helper script.
        /// </summary>
        public void SetMap([NotNull] in string mapName, [NotNull] in MapConditions mapInfo, [CanBeNull] Action onSelected)
        {
            MapName = mapName ?? throw new ArgumentNullException(nameof(mapName));
            // A null map name throws before anything changes; a null mapInfo throws after MapName
            // has already been updated.
            MapInfo = mapInfo ?? throw new ArgumentNullException(nameof(mapInfo));
            mapImage.sprite = GameData.GetMapPicture(in mapName);

            // The night flag comes from mapInfo.nightMap, not from the map name.
            GUIHelper.GetMapDisplayNameFull(in mapName, in mapInfo.nightMap, out string nameFull, out string nameShort);
            // Layouts with a title field show full and short names apart; without one, both go
            // into mapNameText through the localized format, full name as argument 0 and short
            // name as argument 1.
            if (mapTitleText != null)
            {
                mapNameText.text = nameFull;
                mapTitleText.text = nameShort;
            }
            else
            {
                mapNameText.text = string.Format(Localization.Get("Lobby.Map.pref_format"), nameFull, nameShort);
            }

            if (mapGenerationText != null)
            {
                mapGenerationText.text = GUIHelper.GetMapGenerationDisplayName(in mapName, mapGenerationTextWithPrefix);
            }
            
            if (selectedPanel != null)
                selectedPanel.SetActive(false, true);

            // A new map always resets the row to unselected, so a reused row does not keep the
            // previous map's highlight.
            IsSelected = false;

            if (mapSelectButton != null)
            {
                // Old listeners are removed first so a reused row invokes only the newest
                // callback; a null onSelected makes clicks do nothing.
                mapSelectButton.onClick.RemoveAllListeners();
                mapSelectButton.onClick.AddListener(() =>
                {
                    onSelected?.Invoke();
                });
            }
        }

        /// <summary>
        /// Set the selection state of this helper script.
        /// </summary>
        public void SetSelection(in bool selectionState)
        {
            IsSelected = selectionState;

            if (selectedPanel != null)
                selectedPanel.SetActive(selectionState, false);
        }

        /// <summary>
        /// Swaps the map information and image to a day or night variant.
        /// </summary>
        public void SetToNightVariant(bool activeState)
        {
            // Reads MapInfo, so SetMap must have run first; e.g. mapname "Valley" with activeState
            // true gives "Valley_night", false gives "Valley". MapName and MapInfo keep their
            // SetMap values.
            string mapName = MapInfo.mapname + (activeState ? "_night" : string.Empty);
            mapImage.sprite = GameData.GetMapPicture(in mapName);
            
            // Here the night flag is the argument itself, and the generation text is left as
            // SetMap wrote it.
            GUIHelper.GetMapDisplayNameFull(in mapName, in activeState, out string nameFull, out string nameShort);
            if (mapTitleText != null)
            {
                mapNameText.text = nameFull;
                mapTitleText.text = nameShort;
            }
            else
            {
                mapNameText.text = string.Format(Localization.Get("Lobby.Map.pref_format"), nameFull, nameShort);
            }
        }

        #endregion
    }
}
