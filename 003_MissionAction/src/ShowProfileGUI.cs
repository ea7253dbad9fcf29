/*
 * Shows another player's profile in a panel by initialising the child PlayerProfile from a Steam
 * ID, side and name. UpdateProfile can be called before Start has found PlayerProfile, so the
 * request is recorded and shouldInitialize is consumed by whichever comes first with the profile
 * available: UpdateProfile itself while active, OnEnable, or Start.
 */
using Steamworks;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShowProfileGUI : MonoBehaviour
{
    public Button closeButton;
    
    private PlayerProfile PlayerProfile;
    private int sideId = 0;
    private bool shouldInitialize = false;
    private string playerName = String.Empty;
    private string steamId = String.Empty;

    public void UpdateProfile(string profileId, int side, string pname)
    {
        steamId = profileId;
        // Side arrives 1-based and is stored 0-based, so team 1 becomes 0.
        sideId = side - 1;
        playerName = pname;

        // http://forum.unity3d.com/threads/how-to-check-if-your-script-is-running-during-awake.280081/
        // изменяем профиль если уже проинициализировали
        shouldInitialize = true;
        if (isActiveAndEnabled && PlayerProfile != null)
        {
            InitializeProfile();
        }
    }

    void OnEnable()
    {
        if (PlayerProfile != null)
        {
            if (shouldInitialize)
            {
                InitializeProfile();
            }
        }
    }

    void OnDisable()
    {
        gameObject.SetActiveWithTest(false);
    }

    void InitializeProfile()
    {
        shouldInitialize = false;
        PlayerProfile.InitBySteamId(steamId, sideId, playerName);
        PlayerProfile.HelmetRotator.IsAutoRotation = true;
        PlayerProfile.gameObject.SetActiveWithTest(true);
    }

    void Start()
    {
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            Close();
        });

        // On the first activation OnEnable runs before this lookup, so a pending request is
        // applied here.
        PlayerProfile = GetComponentInChildren<PlayerProfile>();

        if (shouldInitialize)
        {
            InitializeProfile();
        }
    }

    void Close()
    {
        gameObject.SetActiveWithTest(false);
    }
}
