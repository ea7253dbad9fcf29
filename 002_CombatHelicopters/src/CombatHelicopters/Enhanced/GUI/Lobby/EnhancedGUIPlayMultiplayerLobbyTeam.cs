/*
 * Builds the row list for one lobby team. SetTeamInfo first destroys the rows it made last time.
 * It then either shows the AI-controlled marker alone, or creates one member row per profile, open
 * blank rows up to the room's player limit and closed blank rows up to MaxTeamSize. The two lists
 * hold every row this component spawned, so the next call can remove exactly those.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JEM.Unity.Extension;
using Photon.LoadBalancing.GameCommon.DataClasses;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby;

public sealed class EnhancedGUIPlayMultiplayerLobbyTeam : MonoBehaviour
{
    /// <summary>
    /// Total rows a team shows. Closed blanks pad the list up to this count, but rows beyond it are
    /// never removed.
    /// </summary>
    public const int MaxTeamSize = 5;
    public GameObject membersRoot;
    public GameObject teamAIControlled;
    [Space]
    public RectTransform membersContent;
    public GameObject memberPrefab;
    public GameObject memberBlankClosedPrefab;
    public GameObject memberBlankOpenPrefab;
    
    // Helper lists.
    private readonly List<EnhancedGUIPlayMultiplayerLobbyTeamMember> _memberInstances = new();
    private readonly List<GameObject> _blankInstances = new();

    /// <summary>
    /// Hides the templates so they never show as rows themselves. Each clone copies that inactive
    /// state, which is why every Instantiate below is followed by SetActive(true).
    /// </summary>
    private void Awake()
    {
        membersRoot.SetActive(false);
        teamAIControlled.SetActive(false);
        
        memberPrefab.SetActive(false);
        memberBlankClosedPrefab.SetActive(false);
        memberBlankOpenPrefab.SetActive(false);
    }
    
    public void SetTeamInfo([NotNull] in List<PregameProfile> list, int maxPlayers, bool isAI)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        // Destroy old instances which may be present.
        for (var i = 0; i < _memberInstances.Count; i++)
        {
            Destroy(_memberInstances[i].gameObject);
        }
        _memberInstances.Clear();
        
        for (var i = 0; i < _blankInstances.Count; i++)
        {
            Destroy(_blankInstances[i].gameObject);
        }
        _blankInstances.Clear();

        // Rebuild everything.
        membersRoot.SetActive(!isAI);
        teamAIControlled.SetActive(isAI);
        
        // Old rows were already destroyed above, so an AI team ends with no rows and only the
        // marker visible.
        if (isAI) return;
        
        for (var i = 0; i < list.Count; i++)
        {
            var profile = list[i];
            var instance = Instantiate(memberPrefab, membersContent);
            
            instance.transform.ResetLocalPosition();
            instance.SetActive(true);
            
            var instanceProvider = instance.GetComponent<EnhancedGUIPlayMultiplayerLobbyTeamMember>();
            instanceProvider.SetPlayerInfo(in profile.SteamId, in profile.Name, in profile.Rank, in profile.HeloModels);
            
            _memberInstances.Add(instanceProvider);
        }

        // Example: 2 profiles with maxPlayers 4 give 2 member rows and 2 open blanks; actual is
        // then 4, and one closed blank fills the fifth slot. With maxPlayers above 5, the open
        // blanks alone can exceed MaxTeamSize.
        if (maxPlayers > list.Count)
        {
            // Create openly available blank entries.
            var remaining = maxPlayers - list.Count;
            for (var i = 0; i < remaining; i++)
            {
                var blank = Instantiate(memberBlankOpenPrefab, membersContent);
            
                blank.transform.ResetLocalPosition();
                blank.SetActive(true);
            
                _blankInstances.Add(blank);
            }
        }
        
        // Create closed blanks entries. 
        var actual = _blankInstances.Count + _memberInstances.Count;
        if (MaxTeamSize > actual)
        {
            var remaining = MaxTeamSize - actual; 
            for (var i = 0; i < remaining; i++)
            {
                var blank = Instantiate(memberBlankClosedPrefab, membersContent);
            
                blank.transform.ResetLocalPosition();
                blank.SetActive(true);
            
                _blankInstances.Add(blank);
            }
        }
    }
}
