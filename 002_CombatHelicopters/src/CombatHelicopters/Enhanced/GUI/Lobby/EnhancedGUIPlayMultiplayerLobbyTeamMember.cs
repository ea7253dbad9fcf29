/*
 * Displays one player in a lobby team. SetPlayerInfo stores identity, name, rank and helicopter
 * list, then RefreshUI pushes them into whichever widgets are assigned. The avatar and the
 * local-player check come from the platform controller, the room-boss badge from the multiplayer
 * lobby singleton, and the rank icon from awardsData. RefreshUI can be called again on its own to
 * redraw from the stored values.
 */
using System.Collections.Generic;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using CombatHelicopters.HUD;

namespace CombatHelicopters.Enhanced.GUI.Lobby;

public sealed class EnhancedGUIPlayMultiplayerLobbyTeamMember : MonoBehaviour
{
    public TextMeshProUGUI displayNameText;
    public RawImage avatarImage;
    public Image bossImage;
    public Image rankImage;
    public Awards awardsData;
    
    [Space]
    public GameObject localPlayerHighlight;
    public GameObject missingSquadronHighlight;
    
    [Space]
    public GUIInfoProviderSquadron squadronProvider;
    
    [Space]
    public Sprite defaultImage;
    
    public string PlayerIdentity { get; private set; }
    public string PlayerDisplayName { get; private set; }
    public int RankID { get; private set; }
    public List<string> Helicopters { get; private set; }
    
    /// <summary>
    /// Starts with both highlights and the squadron preview hidden until RefreshUI decides what to
    /// show.
    /// </summary>
    private void Awake()
    {
        localPlayerHighlight.SetActive(false);
        missingSquadronHighlight.SetActive(false);
        squadronProvider.SetActive(false);
    }

    /// <summary>
    /// Values are kept in properties so RefreshUI can redraw later without the caller passing them
    /// again.
    /// </summary>
    public void SetPlayerInfo(in string identity, in string displayName, in int rankId, in List<string> helicopters)
    {
        PlayerIdentity = identity;
        PlayerDisplayName = displayName;
        RankID = rankId;
        Helicopters = helicopters;
        
        RefreshUI();
    }

    public void RefreshUI()
    {
        if(displayNameText != null)
        {
            displayNameText.text = PlayerDisplayName;
        }

        // Falls back to the texture of defaultImage when the platform returns no avatar for this
        // identity.
        if (avatarImage != null)
        {
            var platformController = Platform.EnhancedPlatform.GetController();
            var identity = PlayerIdentity;
            if (platformController.GetUserAvatar(in identity, out var texture))
            {
                avatarImage.texture = texture;
            }
            else
            {
                avatarImage.texture = defaultImage.texture;
            }
        }
        
        // When RankID has no entry in awardsData, the previously assigned sprite stays in place.
        if (rankImage != null && awardsData.Data.TryGetValue(RankID, out var rankAward))
        {
            rankImage.sprite = rankAward.Icon;
        }

        if (bossImage != null)
        {
            // Asks the multiplayer lobby singleton whether this identity is the room boss and
            // shows the badge only in that case.
            var provider = EnhancedGUIPlayMultiplayerLobby.GetInstance();
            var identity = PlayerIdentity;
            var isBoss = provider.IsPlayerRoomBoss(in identity);
            
            bossImage.SetActive(isBoss);
        }

        // "Select" squadron and display its preview if there is any.
        if (Helicopters == null || Helicopters.Count == 0)
        {
            // A null or empty helicopter list flags the missing squadron and destroys any preview
            // built earlier. The else branch rebuilds the preview from the list instead.
            if (missingSquadronHighlight != null)
            {
                missingSquadronHighlight.SetActive(true);
            }
            
            if (squadronProvider != null)
            {
                squadronProvider.DestroySimpleSquadron();
                squadronProvider.SetActive(false);
            }
        }
        else
        {
            if (missingSquadronHighlight != null)
            {
                missingSquadronHighlight.SetActive(false);
            }
            
            if (squadronProvider != null)
            {
                squadronProvider.SetSimpleSquadron(Helicopters);
                squadronProvider.SetActive(true);
            }
        }

        // Plain string comparison between the stored identity and the platform's current user ID.
        if (localPlayerHighlight != null)
        {
            var isLocalPlayer = PlayerIdentity == Platform.EnhancedPlatform.GetController().GetUserID();
            localPlayerHighlight.SetActive(isLocalPlayer);
        }
    }
}
