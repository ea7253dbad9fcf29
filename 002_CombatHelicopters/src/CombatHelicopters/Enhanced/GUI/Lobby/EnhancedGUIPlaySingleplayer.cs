/*
 * Runs the singleplayer setup panel: it lists playable maps as tiles, keeps the selected map and
 * nation, drives the shared squadron selector and launches a sandbox mission. Maps are rebuilt
 * from GameData.Maps after Photon preparation and on reinitialization. Choosing a map calls
 * SelectNation, which has the squadron selector rebuild for that map; the selector's
 * OnSquadSelected and OnSquadSelectionCleared events then enable or disable the start button.
 * Night is not a separate tile: SelectedMap points at the day tile, and a "_night" suffix is added
 * to the name when showing info or launching.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CombatHelicopters.Enhanced.GUI.Lobby;

public sealed class EnhancedGUIPlaySingleplayer : SystemSingleton<EnhancedGUIPlaySingleplayer>
{
   public UIFadeAnimation rootPanel;
   public Button backButton;

   [Space]
   public GameObject mapInstancePrefab;
   public RectTransform mapInstanceContent;

   [Space]
   public TextMeshProUGUI selectedMapName;
   public TextMeshProUGUI selectedMapObjectiveText;
   public TextMeshProUGUI selectedMapRulesText;
   
   [Space]
   public EnhancedGUIGameSettings gameSettings;
   
   [Space]
   public Button squadronNationPrevious;
   public Button squadronNationNext;
   public Toggle squadronNationUSSR;
   public Toggle squadronNationUSA;
   public EnhancedGUISquadronsSelection squadrons;
   
   [Space]
   public Button startBattleButton;
   
   // Globally selected map used by various other entries in the player lobby.
   // This is necessary, since weathers, time of day and the game mode needs to be updated, if necessary.

   public GUIInfoProviderMap SelectedMap { get; private set; }
   /// <summary>
   /// Nation chosen through the toggles or arrow buttons. Its integer value plus one is used as the
   /// team enum value for missions and squadron lookup.
   /// </summary>
   public EnhancedNation SelectedNation { get; private set; }
   
   // Helper store to keep track of map instances.
   private readonly List<GUIInfoProviderMap> _mapInstances = new();

   /// <summary>
   /// Linear search over the spawned tiles by exact map name. Returns null when no tile matches, as
   /// happens for a name still carrying the night suffix.
   /// </summary>
   [CanBeNull]
   // ReSharper disable once SuggestBaseTypeForParameter
   public GUIInfoProviderMap GetMapInstance([NotNull] in string mapName)
   {
      if (mapName == null)
      {
         throw new ArgumentNullException(nameof(mapName));
      }
      
      for (var i = 0; i < _mapInstances.Count; i++)
      {
         var provider = _mapInstances[i];
         if (provider.MapName == mapName)
         {
            return provider;
         }
      }

      return null;
   }

   protected override void OnAwake()
   {
      base.OnAwake();
      
      // Subscribe to game setting change events and update the game dependencies.
      gameSettings.OnTimeOfDayChanged += OnTimeOfDayChanged;
      gameSettings.OnSingleplayerModeChanged += OnSingleplayerModeChanged;
      
      // Get back from squadron section to game modes.
      backButton.onClick.AddListener(() => SetSingleplayerSelectionActive(false));
      
      // Setup squadron selection.
      squadronNationPrevious.onClick.AddListener(() =>
      {
         // Unsafe, but ok.
         var selected = (int)SelectedNation == 0 ? 1 : 0;
         // With two nations, index 0 becomes 1 and any other index becomes 0; the Next arrow below
         // does the same. Passing silent false makes SelectNation sync the toggles.
         var nation = (EnhancedNation)selected;
         
         SelectNation(in nation, false);
      });
      squadronNationNext.onClick.AddListener(() =>
      {
         // Unsafe, but ok.
         var selected = (int)SelectedNation == 0 ? 1 : 0;
         var nation = (EnhancedNation)selected;
         
         SelectNation(in nation, false);
      });

      // Only the toggle being switched on reacts. Silent is true, so SelectNation does not write
      // back to the toggles that raised this event.
      squadronNationUSSR.onValueChanged.AddListener(value =>
      {
         if (!value) return;

         var nation = EnhancedNation.USSR;
         SelectNation(in nation, true);
      });
      
      squadronNationUSA.onValueChanged.AddListener(value =>
      {
         if (!value) return;

         var nation = EnhancedNation.USA;
         SelectNation(in nation, true);
      });
      
      // Setup start battle button.
      startBattleButton.onClick.AddListener(OnStartBattleRequested);
      // Stays disabled until the squadron selector reports a selection through OnSquadSelected.
      startBattleButton.interactable = false;

      squadrons.OnSquadSelected += OnSquadronSelected;
      squadrons.OnSquadSelectionCleared += OnSquadronSelectionCleared;
      
      // Close all instance panels.
      rootPanel.SetActive(false, true);
      mapInstancePrefab.SetActive(false);
   }

   protected override IEnumerator OnPrepareBeforePhoton()
   {
      yield return null;
   }

   protected override IEnumerator OnPrepareAfterPhoton()
   {
      RebuildMaps();
      yield return new WaitForEndOfFrame();
   }

   protected override IEnumerator OnReinitializeFirstPhase()
   {
      RebuildMaps();
      yield return new WaitForEndOfFrame();
   }

   /// <summary>
   /// Opening the panel reselects the current map, or the first tile when none is chosen, which
   /// also resets game settings and rebuilds squadrons. The state is reported to EnhancedGUIPlay on
   /// both opening and closing.
   /// </summary>
   public void SetSingleplayerSelectionActive(in bool activeState)
   {
      rootPanel.SetActive(activeState);

      if (activeState)
      {
         if (SelectedMap != null)
         {
            var mapName = SelectedMap.MapName;
            SelectMap(in mapName);
         }
         else if (_mapInstances.Count >= 1)
         {
            var mapName = _mapInstances[0].MapName;
            SelectMap(in mapName);
         }
      }
      
      // Propagate states back to the lobby.
      EnhancedGUIPlay.GetInstance().ReportSingleplayerActiveState(activeState);
   }

   private void RebuildMaps()
   {
      // Destroy existing instances.
      for (var i = 0; i < _mapInstances.Count; i++)
      {
         var instance = _mapInstances[i];
         Destroy(instance.gameObject);
      }
      _mapInstances.Clear();

      // Create new instances.
      foreach (var pair in GameData.Maps)
      {
         var map = pair.Value;
         // Maps without sandbox missions and maps flagged as night are skipped, so only day maps
         // get tiles and night play goes through the suffix.
         if (map.sandboxMissions == null || map.sandboxMissions.Count == 0 || map.nightMap) continue;
         
         var instance = Instantiate(mapInstancePrefab, mapInstanceContent);
         instance.transform.ResetLocalPosition();
         instance.SetActive(true);

         var provider = instance.GetComponent<GUIInfoProviderMap>();
         var mapName = pair.Key;
         // The foreach variable is fresh on each iteration, so each tile's callback selects its
         // own key.
         provider.SetMap(in mapName, in map, () => SelectMap(pair.Key));
         provider.SetToNightVariant(gameSettings.IsNight);
         
         _mapInstances.Add(provider);
      }
      
      // Select a default map, if there is not one present.
      if (SelectedMap == null)
      {
         var mapName = _mapInstances[0].MapName;
         SelectMap(in mapName);
      }
   }

   public void SelectMap([NotNull] in string mapName, bool doNotResetOptions = false)
   {
      if (mapName == null)
      {
         throw new ArgumentNullException(nameof(mapName));
      }
      
      // Reset local selection states.
      for (var i = 0; i < _mapInstances.Count; i++)
      {
         var provider = _mapInstances[i];
         provider.SetSelection(false);
      }

      // Example: "mapA_night" sets isNightMission and looks up the tile "mapA". The display name,
      // objectives and rules below are still read with the full night name.
      var isNightMission = mapName.ToLower().Contains("_night");
      
      var baseMapName = mapName;
      if (isNightMission)
      {
         baseMapName = baseMapName.Replace("_night", string.Empty);
      }
      
      SelectedMap = GetMapInstance(in baseMapName);

      if (SelectedMap != null)
      {
         SelectedMap.SetSelection(true);
      }
      
      // Update all custom displays for given map.
      
      // Update the global info screen and selected map.
      GUIHelper.GetMapDisplayName(in mapName, in isNightMission, out var displayName);
      selectedMapName.text = $"{Localization.Get("Lobby.Play.Mode.Singleplayer.Objectives")} {displayName}";

      GUIHelper.GetMapDisplayInfo(in mapName, in isNightMission, out var objectives, out var rules, out var numbers);
      
      selectedMapObjectiveText.text = objectives;
      selectedMapRulesText.text = rules;
      
      // Reset game settings.
      if (!doNotResetOptions)
      {
         // Callers that only switch time of day pass true, so the user's other settings are kept.
         gameSettings.ResetSettings();
      }

      // Rebuild squadron instances.
      var nation = SelectedNation;
      // Reapplying the current nation rebuilds the squadron list for the newly selected map.
      SelectNation(in nation, false);
   }

   public void SelectNation(in EnhancedNation nation, bool silent)
   {
      SelectedNation = nation;

      // Update GUI.
      if (!silent)
      {
         // Setting isOn raises the toggles' onValueChanged. That calls back here with silent true
         // and rebuilds the squadrons again for the nation switched on.
         squadronNationUSSR.isOn = nation == EnhancedNation.USSR;
         squadronNationUSA.isOn  = nation == EnhancedNation.USA;
      }

      if (SelectedMap != null)
      {
         // Squadrons are filtered as offline when either the platform is offline or the settings
         // request offline mode. Prototypes are allowed, and the selector may auto-select a
         // squadron.
         var isOffline = Platform.EnhancedPlatform.GetInstance().IsOffline || gameSettings.IsOfflineMode;
         var selectedNation = SelectedNation;
         
         squadrons.RebuildSuitableSquadrons(SelectedMap.MapName, in isOffline, in selectedNation, true, false);
      }
   }

   private void OnTimeOfDayChanged(int index)
   {
      if (SelectedMap == null)
      {
         return;
      }

      // Index 1 is treated as night and any other index as day. The map is reselected without
      // resetting settings, then every tile switches its night look.
      var isNight = index == 1;
      
      // Select custom amount of day here.
      if (isNight)
      {
         var mapSelect = SelectedMap.MapName + "_night";
         SelectMap(in mapSelect, true);
      }
      else
      {
         var mapSelect = SelectedMap.MapName.Replace("_night", string.Empty);
         SelectMap(in mapSelect, true);
      }

      for (var i = 0; i < _mapInstances.Count; i++)
      {
         var mapInstance = _mapInstances[i];
         mapInstance.SetToNightVariant(isNight);
      }
   }

   /// <summary>
   /// Rebuilds squadrons with the same offline rule as SelectNation when the singleplayer mode
   /// changes.
   /// </summary>
   private void OnSingleplayerModeChanged()
   {
      if (SelectedMap == null)
      {
         return;
      }
      
      var isOffline = Platform.EnhancedPlatform.GetInstance().IsOffline || gameSettings.IsOfflineMode;
      var selectedNation = SelectedNation;
         
      squadrons.RebuildSuitableSquadrons(SelectedMap.MapName, in isOffline, in selectedNation, true, false);
   }

   private void OnSquadronSelected(SquadData squadron)
   {
      startBattleButton.interactable = squadron != null;
   }

   private void OnSquadronSelectionCleared()
   {
      startBattleButton.interactable = false;
   }

   private void OnStartBattleRequested()
   {
      if (SelectedMap == null || !squadrons.HasSquadronSelected())
      {
         return;
      }
      
      // Start the launching as singleplayer.
      var selectedMap = SelectedMap.MapName;
      var sandboxMissions = SelectedMap.MapInfo.sandboxMissions;
      
      // At night the name gets the suffix and the sandbox missions are looked up for the night
      // map, since the day tile holds only its own missions.
      if (gameSettings.IsNight)
      {
         selectedMap = selectedMap + "_night";
         sandboxMissions = GameData.GetMapSandboxMissions(selectedMap);
      }

      // The first sandbox mission is always used. NationTeam is the nation index plus one, so
      // index 0 gives team value 1. The settings are stored in PlayerData before the load starts.
      var settings = new PlayerData.SandboxMissionSettings
      {
         Map = selectedMap,
         Mission = sandboxMissions[0],
         NationTeam = (EnhancedNationTeam)((int)SelectedNation + 1),
         Difficulty = gameSettings.Difficulty,
         ConcurrentTasks = gameSettings.ConcurrentTasks,
         TotalTasks = gameSettings.TotalTasks,
         AdditionalTimer = gameSettings.AdditionalTimer,
         HardcoreModeValue = gameSettings.HardcoreModeValue
      };
      
      PlayerData.UseSandboxSettings(settings);

      // Start the multiplayer backed match.
      var mapGenerations = GameData.GetMapGenerations(settings.Map);
      var isOfflineMode = gameSettings.IsOfflineMode;

      // The last argument is a random integer from -3000 to 2999 passed as a string; Random.Range
      // with int arguments excludes the maximum.
      PhotonLauncher.GetInstance().LoadSinglePlayerMap(
         settings.Map,
         settings.Mission,
         mapGenerations,
         isOfflineMode,
         Random.Range(-3000, 3000).ToString());
   }
}
