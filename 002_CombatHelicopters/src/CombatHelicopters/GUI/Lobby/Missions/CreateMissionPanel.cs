/*
 * Shows one map's picture, localized name and generation icons, plus a button for each mission
 * name passed in. SetMap must be called before any button is clicked, because the click handler
 * reads the Map and Missions it stored. Each button remembers only its own index, and a click
 * turns that index back into the map name and mission string and passes them to OnMissionClicked.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.GUI.Squad;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Missions
{
    /// <summary>
    /// RequireComponent makes sure Awake's GetComponent call finds a LayoutElement on this object.
    /// </summary>
    [RequireComponent(typeof(LayoutElement))]
    public class CreateMissionPanel : ContentMenuBase
    {
        public global::GameData.MapConditions Map { get; private set; }
        public List<string> Missions { get; private set; }

        /// <summary>
        /// Starts as an empty lambda, so MissionStartClicked can call it even when nothing has
        /// subscribed.
        /// </summary>
        public Action<string, string> OnMissionClicked = (a, b) => { };

        [SerializeField]
        private Image MapImage;

        [SerializeField]
        private Text MapNameText;

        [SerializeField]
        private GenerationUISpawner GenerationsSpawner;

        [SerializeField]
        private Transform MissionsListPanel;

        [SerializeField]
        private Button MissionButtonPrefab;

        [SerializeField]
        private Transform SquadChoosingPanelRoot;

        [SerializeField]
        private GameObject SquadChoosingPanelPrefab;

        private LayoutElement     LayoutElement;
        private SquadChoosingPanel SquadChoosingPanel;

        private List<Button> MissionsButtons = new List<Button>();

        private void Awake()
        {
            LayoutElement = GetComponent<LayoutElement>();
        }

        /// <summary>
        /// The localization key is built as "Lobby.Map." followed by the map name. Calling this
        /// again rebuilds the mission list from scratch.
        /// </summary>
        public void SetMap(global::GameData.MapConditions map, List<string> missions)
        {
            Map           = map;
            Missions      = missions;
            MapImage.sprite = Map.picture;
            MapNameText.text   = CombatHelicopters.HUD.Localization.Get("Lobby.Map." + Map.mapname);
            GenerationsSpawner.SetGenerationIcons(Map.generations, true);

            // The old children are cleared and the cached button list is emptied together, so that
            // button i always matches missions[i].
            ClearChildren(MissionsListPanel);
            MissionsButtons.Clear();

            for (int i = 0; i < missions.Count; i++)
            {
                Button mission = MissionButtonPrefab.Spawn(MissionsListPanel);
                MissionsButtons.Add(mission);
                // The loop variable is copied into a local on each pass. Otherwise every lambda
                // would share i and see missions.Count once the loop ends.
                int index = i;
                mission.onClick.RemoveAllListeners();
                mission.onClick.AddListener(() => MissionStartClicked(index));
            }

            // Labels are written in a second pass over the cached buttons, using the same indexes
            // the first loop produced.
            for (int i = 0; i < missions.Count; i++)
            {
                MissionsButtons[i].GetComponentInChildren<Text>().text = missions[i];
            }
        }

        /// <summary>
        /// For example, with missions ["A","B"], clicking the second button calls
        /// OnMissionClicked(Map.mapname, "B").
        /// </summary>
        private void MissionStartClicked(int missionIndex)
        {
            OnMissionClicked(Map.mapname, Missions[missionIndex]);
        }
    }
}
