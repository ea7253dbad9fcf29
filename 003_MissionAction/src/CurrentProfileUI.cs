/*
 * Keeps two side toggles and a child PlayerProfile in step with the side stored in GameSettings.
 * Turning a toggle on writes "RU" or "US" to the settings and calls Refresh. Refresh sets both
 * toggles from the stored side, reinitialises the profile for that side and routes the profile's
 * empty-cell event to this component's own event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CurrentProfileUI : MonoBehaviour
{
    [SerializeField, Header("Side's Toggles")]
    Toggle RUToggle;

    [SerializeField]
    Toggle USAToggle;

    public UnityEvent OnEmptyCellClicked = new UnityEvent();

    /// <summary>
    /// Reads and writes go straight to GameSettings, so nothing is cached here.
    /// </summary>
    public string CurrentSideName
    {
        get { return GameSettings.LastHelmetSide; }
        set { GameSettings.HelmetSideChanged(value); }
    }

    void Refresh()
    {
        // Any value other than "RU", including "US" or an empty string, selects the USA toggle.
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

        var currentPlayerProfile = GetComponentInChildren<PlayerProfile>();
        if (currentPlayerProfile != null)
        {
            var side = Sides.StringToInt(CurrentSideName);
            currentPlayerProfile.InitwithCurrentPlayer(side, true);

            // Listeners are cleared first so that repeated Refresh calls do not stack duplicate
            // forwarders.
            currentPlayerProfile.OnEmptyCellClicked.RemoveAllListeners();
            currentPlayerProfile.OnEmptyCellClicked.AddListener(() => { OnEmptyCellClicked.Invoke(); });
        }
    }

    void Start()
    {
        RUToggle.onValueChanged.AddListener((value) =>
        {
            // Only a toggle turning on reacts, so the other toggle being switched off inside
            // Refresh is ignored.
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

    void OnEnable()
    {
        Refresh();
    }
}
