/*
 * Keeps two side toggles in step with the helmet side stored in GameSettings and fills a child
 * PlayerProfile for that side. Picking a side writes it to GameSettings and calls Refresh, which
 * syncs the toggles, re-initialises the profile and forwards the profile's empty-cell clicks to
 * OnEmptyCellClicked.
 */
using CombatHelicopters.Client;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CurrentProfileUI : MonoBehaviour
{
    [Header("Side's Toggles")]
    [SerializeField] private Toggle RUToggle;
    [SerializeField] private Toggle USAToggle;

    public UnityEvent OnEmptyCellClicked = new UnityEvent();
    /// <summary>
    /// Reads and writes go through GameSettings, so the side is shared with anything else that uses
    /// LastHelmetSide.
    /// </summary>
    public string CurrentSideName
    {
        get
        {
            return GameSettings.LastHelmetSide;
        }
        set
        {
            GameSettings.HelmetSideChanged(value);
        }
    }

    private void Start()
    {
        RUToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                CurrentSideName = "RU";
                Refresh();
            }
        });
        USAToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                CurrentSideName = "US";
                Refresh();
            }
        });

        Refresh();
    }

    private void OnEnable()
    {
        if (PhotonStarter.Ref != null)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        // Any value other than "RU" selects the US toggle. Switching a toggle on here fires its
        // listener, which re-enters Refresh once; the nested call finds the toggles already
        // matching and goes no deeper.
        if (CurrentSideName == "RU")
        {
            RUToggle.isOn = true;
            USAToggle.isOn = false;
        }
        else
        {
            RUToggle.isOn = false;
            USAToggle.isOn = true;
        }

        PlayerProfile currentProfile = GetComponentInChildren<PlayerProfile>();

        if (currentProfile == null)
        {
            return;
        }

        int sideID = Sides.StringToInt(CurrentSideName);


        currentProfile.InitwithCurrentPlayer(sideID, true);

        // Clearing first keeps a single forwarder on the profile's event, however often Refresh
        // runs.
        currentProfile.OnEmptyCellClicked.RemoveAllListeners();
        currentProfile.OnEmptyCellClicked.AddListener(() =>
        {
            OnEmptyCellClicked.Invoke();
        });


    }
}
