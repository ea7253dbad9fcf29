/*
 * Shows the squadrons usable on a map and tracks which one is picked. RebuildSuitableSquadrons
 * fetches the list for the chosen nation and the map's first generation, reuses or creates one
 * tile per squadron, and destroys tiles no longer listed. It then selects, clears or re-highlights
 * a squadron. SelectSquadron marks the matching tile, optionally makes it PlayerData's current
 * squad, and raises OnSquadSelected; SquadronCleared raises OnSquadSelectionCleared only when a
 * selection existed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;

namespace CombatHelicopters.Enhanced.GUI.Lobby;

public sealed class EnhancedGUISquadronsSelection : MonoBehaviour
{
    public event Action<SquadData> OnSquadSelected;
    public event Action OnSquadSelectionCleared;
    
    [Space]
    public GameObject squadronInstancePrefab;
    public RectTransform squadronInstanceContent;
    
    [Space]
    public UIFadeAnimation squadronEmptyInfo;
    public TextMeshProUGUI squadronEmptyInfoText;
    
    [Space]
    [FormerlySerializedAs("squadronNoPrototypesAllowed")]
    public UIFadeAnimation squadronPrototypesNotAllowed;
    public UIFadeAnimation squadronPrototypesAllowed;
    
    // Active state.
    private GUIInfoProviderSquadron _selectedSquadron;
    private readonly List<GUIInfoProviderSquadron> _spawnedSquadrons = new();
    /// <summary>
    /// Records whether the last SelectSquadron found a matching tile. SquadronCleared resets it
    /// together with _selectedSquadron.
    /// </summary>
    private bool _hasSelectedSquadron;

    /// <summary>Contains the actual selected squadron data.</summary>
    public SquadData SelectedSquadronData { get; private set; }

    /// <summary>
    /// Matches tiles by squadron Name, so a rebuild reuses a tile whenever the new list has a
    /// squadron with the same name.
    /// </summary>
    [CanBeNull]
    private GUIInfoProviderSquadron GetSquadron([NotNull] string squadronName)
    {
        if (squadronName == null)
        {
            throw new ArgumentNullException(nameof(squadronName));
        }

        for (var i = 0; i < _spawnedSquadrons.Count; i++)
        {
            var squadron = _spawnedSquadrons[i];
            if (squadron.SquadronData.Name == squadronName)
            {
                return squadron;
            }
        }

        return null;
    }

    private void Awake()
    {
        squadronEmptyInfo.SetActive(false, true);
        
        if (squadronPrototypesNotAllowed != null)
        {
            squadronPrototypesNotAllowed.SetActive(false, true);
        }

        if (squadronPrototypesAllowed != null)
        {
            squadronPrototypesAllowed.SetActive(false, true);
        }

        squadronInstancePrefab.SetActive(false);
    }
    
    /// <summary>
    /// allowPrototypes toggles the two info panels and is passed to every tile. dontSelect leaves
    /// the selection state unchanged and only re-highlights the previous squadron. silentSelected
    /// selects without changing PlayerData's current squad.
    /// </summary>
    public void RebuildSuitableSquadrons(in string mapName, in bool isOfflineMode, in EnhancedNation selectedNation, bool allowPrototypes, bool dontSelect, bool silentSelected = false)
    {
        if (squadronPrototypesNotAllowed != null)
        {
            squadronPrototypesNotAllowed.SetActive(!allowPrototypes);
        }
        
        if (squadronPrototypesAllowed != null)
        {
            squadronPrototypesAllowed.SetActive(allowPrototypes);
        }
        
        var mapGenerations = GameData.GetMapGenerations(mapName);
        // Only the first generation of the map is used, both for filtering and for the empty-list
        // message.
        var generation = mapGenerations[0];
        
        // Collect available squadrons using base logic, which is unable to filter missing resources, e.g.
        // missing weapons and missing helicopters.
        var squadrons = PlayerData.SquadList;
        // The nation index plus one gives the team value. Only a team other than NONE replaces the
        // full squad list with the team-specific one.
        var enhancedTeam = (EnhancedNationTeam)((int)selectedNation + 1);
        if (enhancedTeam != EnhancedNationTeam.NONE)
        {
            squadrons = PlayerData.GetSquadListFor(enhancedTeam, generation, in isOfflineMode);
        }
        
        // Sort by their temporary status, since prototypes should be available.
        squadrons.Sort((x, y) => x.TemporarySquad.CompareTo(y.TemporarySquad));
        // Sort puts TemporarySquad false before true, so after reversing, the temporary squadrons
        // come first.
        squadrons.Reverse();
        
        // Instantiate new squadron instances.
        for (var i = 0; i < squadrons.Count; i++)
        {
            var squadronData = squadrons[i];
            var instance = GetSquadron(squadronData.Name);
            if (instance == null)
            {
                // Create new instance.
                var instanceObject = Instantiate(squadronInstancePrefab, squadronInstanceContent);
                instanceObject.transform.ResetLocalPosition();
                instanceObject.SetActive(true);

                instance = instanceObject.GetComponent<GUIInfoProviderSquadron>();
                _spawnedSquadrons.Add(instance);
            }
            
            // Rebuild and reselect.
            instance.SetSquadron(squadronData, () => SelectSquadron(squadronData), allowPrototypes: allowPrototypes);
            
            // Select "current active" squadron every time, since it may consider comparing "Note" map generations instead of per map basis.
            if (squadronData == PlayerData.CurrentSquad && !dontSelect)
            {
                // The click callback was rebound above, for reused tiles too. This call only
                // highlights the tile; selection state and events are set by the step at the end.
                instance.SetSelection(true);
            }
        }
        
        // Remove unused instances.
        for (var i = 0; i < _spawnedSquadrons.Count; i++)
        {
            var instance = _spawnedSquadrons[i];
            // A tile survives only when its data is still in the new list. Contains uses SquadData
            // equality, not the name match used for reuse.
            if (squadrons.Contains(instance.SquadronData))
            {
                continue;
            }
            
            Destroy(_spawnedSquadrons[i].gameObject);
            // RemoveAt(i--) steps the index back so the element that moved into slot i is not
            // skipped.
            _spawnedSquadrons.RemoveAt(i--);
        }
        
        // Show/Hide empty information if needed.
        var isEmpty = _spawnedSquadrons.Count == 0;
        squadronEmptyInfo.SetActive(isEmpty);

        // The message names the nation and the generation short prefix that the search used.
        if (squadronEmptyInfo.IsActive)
        {
            var nationName = GUIHelper.GetNationDisplayName(selectedNation);
            var generationName = GUIHelper.GetGenerationDisplayName(in generation, GenerationDisplayType.ShortPrefix);
            
            squadronEmptyInfoText.text = Localization.GetFormat(
                "Lobby.Play.Mode.Singleplayer.NoSquadronsAvailable.Extra",
                $"{nationName}, {generationName}");
        }
        
        // Select either a random suitable squadron or the same squadron from previous selection, if possible.
        if (!isEmpty && !dontSelect)
        {
            // Picks PlayerData's current squad when a tile holds it, otherwise the data of the
            // first tile in _spawnedSquadrons.
            var squadron = _spawnedSquadrons[0].SquadronData;
            var contains = _spawnedSquadrons.Any(squadron => squadron.SquadronData == PlayerData.CurrentSquad);
            if (contains)
            {
                squadron = PlayerData.CurrentSquad;
            }
            
            SelectSquadron(squadron, silentSelected);
        }
        else if (_hasSelectedSquadron && !dontSelect)
        {
            // Reached when no squadron is listed while one was selected, so the old selection is
            // dropped and OnSquadSelectionCleared fires.
            SquadronCleared();
        }
        else
        {
            // With dontSelect set, or an empty list and no prior selection, only the tile holding
            // SelectedSquadronData is highlighted again.
            for (var i = 0; i < _spawnedSquadrons.Count; i++)
            {
                var squadron = _spawnedSquadrons[i];
                if (squadron.SquadronData != SelectedSquadronData)
                {
                    continue;
                }
                
                squadron.SetSelection(true);
                break;
            }
        }
    }

    public void SelectSquadron([NotNull] SquadData squadronToSelect, bool silentSelection = false)
    {
        if (squadronToSelect == null)
        {
            throw new ArgumentNullException(nameof(squadronToSelect));
        }
        
        // The selection is cleared first, so a squadron with no tile leaves both fields null.
        _selectedSquadron = null;
        SelectedSquadronData = null;
        
        for (var i = 0; i < _spawnedSquadrons.Count; i++)
        {
            var instance = _spawnedSquadrons[i];
            var isMatch = instance.SquadronData == squadronToSelect;
            
            instance.SetSelection(isMatch);
            if (isMatch)
            {
                _selectedSquadron = instance;
            }
        }
            
        _hasSelectedSquadron = _selectedSquadron != null;
        
        if (_hasSelectedSquadron)
        {
            SelectedSquadronData = _selectedSquadron.SquadronData;
        }
        
        // Update current squad.
        if (!silentSelection)
        {
            PlayerData.SetCurrentSquad(squadronToSelect);
        }
            
        // Raised with the requested data even when no tile matched it.
        OnSquadSelected?.Invoke(squadronToSelect);
    }

    private void SquadronCleared()
    {
        // No event fires when nothing was selected, so listeners see each clear only once.
        if (!_hasSelectedSquadron && _selectedSquadron == null)
        {
            return;
        }

        _selectedSquadron = null;
        SelectedSquadronData = null;
        _hasSelectedSquadron = false;
        
        OnSquadSelectionCleared?.Invoke();
    }

    public bool HasSquadronSelected() => _selectedSquadron != null;

    /// <summary>
    /// Removes every OnSquadSelected subscriber; OnSquadSelectionCleared subscribers are kept.
    /// </summary>
    public void ClearSquadronSelectionEvents()
    {
        OnSquadSelected = null;
    }
}
