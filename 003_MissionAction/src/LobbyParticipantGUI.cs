/*
 * Sets up one lobby row's widgets for a participant in one of several modes. The name-only mode
 * shows just the text. OnlyRegular fills in the name, rank, helicopter icons and tooltips, and
 * binds the profile button and an optional kick button. The self and admin modes call into
 * OnlyRegular first and then turn on the highlight or the admin sign, so later steps override
 * earlier ones. The mute toggle is hidden in every mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LobbyParticipantGUI : MonoBehaviour
{
    public UnityEngine.UI.Text playerName;
    public AwardView rank;
    public List<GameObject> helicopters;
    public List<UnityEngine.UI.Image> helicopterImages;
    public List<Tooltip> helicopterTooltips;
    public UnityEngine.UI.Button hiddenButton;
    public GameObject highlight;
    public Button kickButton;
    public Image adminSign;
    public Toggle muteToggle;

    public CallbackWithSteamId OnProfile;
    public CallbackWithSteamId OnKick;

    public delegate void CallbackWithSteamId(string steamId);

    public void OnlyName(string name)
    {
        playerName.text = name;
        playerName.gameObject.SetActiveWithTest(true);
        rank.gameObject.SetActiveWithTest(false);
        helicopters.ForEach(h => h.SetActiveWithTest(false));
        hiddenButton.gameObject.SetActiveWithTest(false);
        highlight.SetActiveWithTest(false);
        adminSign.gameObject.SetActiveWithTest(false);
        kickButton.gameObject.SetActiveWithTest(false);
        muteToggle.gameObject.SetActiveWithTest(false);
    }

    public void OnlyRegular(string name, int rankId, string steamId, List<string> heloModels, CallbackWithSteamId profileCallback, CallbackWithSteamId kickCallback)
    {
        playerName.text = name;
        rank.AwardID = rankId;
        OnProfile = profileCallback;
        if (kickCallback != null)
        {
            kickButton.gameObject.SetActiveWithTest(true);

            // Clearing first stops a reused row from firing earlier kick handlers.
            kickButton.onClick.RemoveAllListeners();
            // The lambda reads OnKick when clicked, so it calls the callback stored just below.
            kickButton.onClick.AddListener(() => OnKick(steamId));

            OnKick = kickCallback;
        }
        else
        {
            // With no kick callback the button is hidden, but OnKick keeps any earlier value.
            kickButton.gameObject.SetActiveWithTest(false);
        }
        
        // Slots and heloModels match by index: with 3 slots and 1 model, slot 0 shows that
        // helicopter and slots 1 and 2 are hidden, and any extra models are ignored.
        // helicopterImages and helicopterTooltips need at least as many entries as helicopters.
        for (int i = 0, iend = helicopters.Count; i < iend; i++)
        {
            if (i < heloModels.Count)
            {
                var nameCode = heloModels[i];
                helicopterImages[i].overrideSprite = GameData.GetHelicopterInfo(nameCode).iconActive;
                helicopterTooltips[i].SetTexts(0, GameData.GetHelicopterNameCode(nameCode));
                helicopters[i].SetActiveWithTest(true);
            }
            else
            {
                helicopters[i].SetActiveWithTest(false);
            }
        }

        playerName.gameObject.SetActiveWithTest(true);
        rank.gameObject.SetActiveWithTest(true);
        hiddenButton.gameObject.SetActiveWithTest(true);
        muteToggle.gameObject.SetActiveWithTest(false);
        adminSign.gameObject.SetActiveWithTest(false);
        highlight.SetActiveWithTest(false);
        hiddenButton.gameObject.SetActiveWithTest(true);
        hiddenButton.onClick.RemoveAllListeners();
        // Like the kick lambda, this reads OnProfile at click time.
        hiddenButton.onClick.AddListener(() => OnProfile(steamId));
    }

    public void OnlySelf(string name, int rankId, string steamId, List<string> heloModels, CallbackWithSteamId profileCallback)
    {
        // A null kick callback hides the kick button, so the local player's row shows none.
        OnlyRegular(name, rankId, steamId, heloModels, profileCallback, null);
        muteToggle.gameObject.SetActiveWithTest(false);
        highlight.SetActiveWithTest(true);
        hiddenButton.gameObject.SetActiveWithTest(true);
        hiddenButton.onClick.RemoveAllListeners();
        hiddenButton.onClick.AddListener(() => OnProfile(steamId));
    }

    public void OnlySelfAdmin(string name, int rankId, string steamId, List<string> heloModels, CallbackWithSteamId profileCallback)
    {
        // Building on OnlySelf keeps the highlight and adds the admin sign.
        OnlySelf(name, rankId, steamId, heloModels, profileCallback);
        muteToggle.gameObject.SetActiveWithTest(false);
        adminSign.gameObject.SetActiveWithTest(true);
    }

    public void OnlyAdmin(string name, int rankId, string steamId, List<string> heloModels, CallbackWithSteamId profileCallback)
    {
        // Shows the admin sign with no highlight and no kick button.
        OnlyRegular(name, rankId, steamId, heloModels, profileCallback, null);
        muteToggle.gameObject.SetActiveWithTest(false);
        adminSign.gameObject.SetActiveWithTest(true);
    }

    private void MuteToggledTo(string steamId, bool val)
    {
    }
}
