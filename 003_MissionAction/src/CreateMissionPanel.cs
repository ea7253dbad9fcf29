/*
 * Shows one map's picture, localized name and generation icons, and builds one button per mission
 * name. Each button reports the map name and its own mission through OnMissionClicked. SetMap must
 * run before any click, because the click handler reads Map and Missions as stored by the latest
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement))]
public class CreateMissionPanel : ContentMenuBase
{
    public GameData.MapConditions Map { get; private set; }

    public List<string> Missions { get; private set; }

    /// <summary>
    /// Starts as an empty lambda, so a click with no subscriber does not invoke a null delegate.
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

    private LayoutElement LayoutElement;
    
    private SquadChoosingPanel SquadChoosingPanel;

    private List<Button> MissionsButtons = new List<Button>();

    private void Awake()
    {
        LayoutElement = GetComponent<LayoutElement>();
    }

    public void SetMap(GameData.MapConditions map, List<string> missions)
    {
        Map = map;
        Missions = missions;

        MapImage.sprite = Map.picture;
        MapNameText.text = Localization.Get("Lobby.Map." + Map.mapname);
        GenerationsSpawner.SetGenerationIcons(Map.generations);

        // Old buttons are removed and the list is emptied, so buttons from an earlier map never
        // stay clickable or shift the indices.
        ClearChildren(MissionsListPanel);
        MissionsButtons.Clear();
        for (int i = 0; i < missions.Count; i++)
        {
            Button missionButton = MissionButtonPrefab.Spawn(MissionsListPanel);
            MissionsButtons.Add(missionButton);
            // A copy per iteration is needed because a for-loop variable is shared by all lambdas.
            // Capturing i directly would make every button pass missions.Count.
            int index = i;
            missionButton.onClick.RemoveAllListeners();
            missionButton.onClick.AddListener(() => MissionStartClicked(index));
        }
        for (int i = 0; i < missions.Count; i++)
        {
            MissionsButtons[i].GetComponentInChildren<Text>().text = missions[i];
        }
    }

    private void MissionStartClicked(int missionIndex)
    {
        OnMissionClicked(Map.mapname, Missions[missionIndex]);
    }
}
