/*
 * Shows one award from the Awards asset as an icon, an optional counter and two tooltip texts, and
 * offers an optional toggle for marking it public. Setting AwardID or Count stores the value and
 * calls Refresh, which looks the award up and redraws the view. When PublicToggle is assigned,
 * Awake resets it and then subscribes, so later changes reach ToggleSwitched as the award ID plus
 * the new state. OnDestroy removes that subscription.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

[Skip]
[RequireComponent(typeof(Tooltip))]
public class AwardView : MonoBehaviour
{
    [SerializeField]
    private Awards Awards;
    [SerializeField]
    private Image Image;
    [SerializeField]
    private string HeaderID;
    [SerializeField]
    private string DescriptionID;
    [SerializeField]
    private int CountValue = -1;
    [SerializeField]
    private GameObject CounterRoot;
    [SerializeField]
    private Text CounterLabel;
    [SerializeField]
    private Toggle PublicToggle;

    public UnityEventExtensions.IntBool ToggleSwitched;

    private int AwardIDValue;
    private Tooltip TooltipValue;
    /// <summary>
    /// Lazily fetches the Tooltip; RequireComponent guarantees that the GameObject has one.
    /// </summary>
    private bool ShowHidden = false;


    public Tooltip Tooltip
    {
        get
        {
            if (null == TooltipValue)
            {
                TooltipValue = GetComponent<Tooltip>();
            }
            return TooltipValue;
        }
    }

    public int AwardID
    {
        get { return AwardIDValue; }
        set
        {
            AwardIDValue = value;
            Refresh();
        }
    }

    public int Count
    {
        get { return CountValue; }
        set
        {
            CountValue = value;
            Refresh();
        }
    }

    public bool IsPublic
    {
        // Reports true when no toggle is assigned.
        get { return (null == PublicToggle) ? true : PublicToggle.isOn; }
        set
        {
            if (null != PublicToggle)
            {
                PublicToggle.isOn = value;
            }
        }
    }

    /// <summary>
    /// Does nothing when the ID is not in Awards.Data, so the previous visuals stay. HeaderID and
    /// DescriptionID are format strings: a {0} in them is replaced with the award's LocalizationID.
    /// </summary>
    public void Refresh()
    {
        AwardData data;
        if (Awards.Data.TryGetValue(AwardIDValue, out data))
        {
            // A count of zero means the award is not earned: the HiddenIcon is shown without a
            // counter, and the image is hidden entirely when the award has no HiddenIcon.
            if (0 == CountValue)
            {
                if (null != data.HiddenIcon)
                {
                    Image.gameObject.SetActiveWithTest(true);
                    Image.sprite = data.HiddenIcon;
                    if (null != CounterRoot)
                    {
                        CounterRoot.SetActiveWithTest(false);
                    }
                    if (null != CounterLabel)
                    {
                        CounterLabel.text = string.Empty;
                    }
                    Tooltip.SetTexts(0, string.Format(HeaderID, data.LocalizationID));
                    Tooltip.SetTexts(1, string.Format(DescriptionID, data.LocalizationID));
                }
                else
                {
                    Image.gameObject.SetActiveWithTest(false);
                }
            }
            else
            {
                Image.gameObject.SetActiveWithTest(true);
                Image.sprite = data.Icon;
                if (null != CounterRoot)
                {
                    // The counter appears only for positive counts; for example 3 shows the icon
                    // with "3", and -1 shows the icon with no counter.
                    CounterRoot.SetActiveWithTest(0 < CountValue);
                }
                if (null != CounterLabel)
                {
                    CounterLabel.text = CountValue.ToString();
                }
                Tooltip.SetTexts(0, string.Format(HeaderID, data.LocalizationID));
                Tooltip.SetTexts(1, string.Format(DescriptionID, data.LocalizationID));
            }
        }
    }

    /// <summary>
    /// Changes only whether the toggle accepts input; the toggle itself stays on screen.
    /// </summary>
    public void SetPublicityToggleVisibility(bool value)
    {
        if (null != PublicToggle)
        {
            PublicToggle.interactable = value;
        }
    }

    private void SetPublic(bool value)
    {
        // Adds the current award ID to the toggle's new state, so one listener can tell several
        // views apart.
        ToggleSwitched.Invoke(AwardIDValue, value);
    }

    private void Awake()
    {
        TooltipValue = GetComponent<Tooltip>();

        if (null != PublicToggle)
        {
            SetPublicityToggleVisibility(false);
            // Unchecked before the listener is added, so this reset never fires ToggleSwitched.
            PublicToggle.isOn = false;
            PublicToggle.onValueChanged.AddListener(SetPublic);
        }
    }

    private void OnDestroy()
    {
        if (null != PublicToggle)
        {
            PublicToggle.onValueChanged.RemoveListener(SetPublic);
        }
    }
}
