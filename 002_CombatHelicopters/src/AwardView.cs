/*
 * Shows one award in the UI. Refresh looks up the award's AwardData by ID in the Awards asset,
 * then sets the image, counter and localization keys from that data and from the current count.
 * Setting AwardID or Count runs Refresh at once, so awards and image must be assigned before
 * either is set. An optional toggle marks the award as public, and changes to it are passed on
 * through toggleSwitched together with the award ID.
 */
using Beebyte.Obfuscator;
using CombatHelicopters.HUD;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Skip]
public class AwardView : MonoBehaviour
{
    [FormerlySerializedAs("Awards")]
    [SerializeField]
    private Awards awards;

    [FormerlySerializedAs("Image")]
    [SerializeField]
    private Image image;

    [FormerlySerializedAs("HeaderID")]
    [SerializeField]
    private string headerID;

    [FormerlySerializedAs("DescriptionID")]
    [SerializeField]
    private string descriptionID;

    [FormerlySerializedAs("CounterRoot")]
    [SerializeField]
    private GameObject counterRoot;

    [FormerlySerializedAs("CounterLabel")]
    [SerializeField]
    private Text counterLabel;

    [FormerlySerializedAs("PublicToggle")]
    [SerializeField]
    private Toggle publicToggle;
    public TextMeshProUGUI rankNameText;
    [FormerlySerializedAs("ToggleSwitched")]
    public UnityEventExtensions.IntBool toggleSwitched;

    private int _awardIDValue;
    private Tooltip _tooltipValue;

    [FormerlySerializedAs("CountValue")]
    [SerializeField]
    private int countValue = -1;

    public Tooltip Tooltip
    {
        get
        {
            // The cache is queried again whenever it is null, so a view with no Tooltip calls
            // GetComponent on every access.
            if (this._tooltipValue == null)
            {
                this._tooltipValue = GetComponent<Tooltip>();
            }
            return this._tooltipValue;
        }
    }

    public int AwardID
    {
        get
        {
            return this._awardIDValue;
        }
        set
        {
            this._awardIDValue = value;
            this.Refresh();
        }
    }

    public int Count
    {
        get
        {
            return this.countValue;
        }
        set
        {
            this.countValue = value;
            this.Refresh();
        }
    }

    public bool IsPublic
    {
        get
        {
            // When no toggle is assigned, every award counts as public.
            return this.publicToggle == null || this.publicToggle.isOn;
        }
        set
        {
            if (this.publicToggle != null)
            {
                // Unity's Toggle raises onValueChanged when isOn changes, so setting a new value
                // here also reaches SetPublic and raises toggleSwitched.
                this.publicToggle.isOn = value;
            }
        }
    }

    private void Awake()
    {
        this._tooltipValue = GetComponent<Tooltip>();

        if (this.publicToggle != null)
        {
            // The toggle starts locked and off. isOn is reset before AddListener so that this
            // reset does not raise toggleSwitched.
            this.SetPublicityToggleVisibility(false);
            this.publicToggle.isOn = false;
            this.publicToggle.onValueChanged.AddListener(this.SetPublic);
        }
    }

    private void OnDestroy()
    {
        if (this.publicToggle != null)
        {
            // Removes the listener that Awake added.
            this.publicToggle.onValueChanged.RemoveListener(this.SetPublic);
        }
    }

    private void SetPublic(bool value)
    {
        // Sends the current award ID together with the new toggle state.
        this.toggleSwitched.Invoke(this._awardIDValue, value);
    }

    private void Refresh()
    {
        AwardData awardData;
        // If Awards has no entry for this ID, the view is left unchanged.
        if (!this.awards.Data.TryGetValue(this._awardIDValue, out awardData))
        {
            return;
        }

        // A count of zero shows the hidden icon if the award has one and otherwise hides the image
        // entirely. Any other count, negative ones included, shows the normal icon.
        if (this.countValue == 0)
        {
            if (awardData.HiddenIcon != null)
            {
                this.image.gameObject.SetActive(true);
                this.image.sprite = awardData.HiddenIcon;

                if (this.counterRoot != null)
                {
                    this.counterRoot.SetActive(false);
                }

                if (this.counterLabel != null)
                {
                    this.counterLabel.text = "";
                }

                // descriptionID and headerID are format strings in which {0} becomes
                // LocalizationID. For example, "{0}_desc" with "ace" gives "ace_desc".
                string descriptionKey = string.Format(this.descriptionID, awardData.LocalizationID);

                if (this.Tooltip != null)
                {
                    // The formatted header goes to tooltip slot 0 and the description to slot 1.
                    // rankNameText gets what Localization.Get returns for the description key.
                    this.Tooltip.SetTexts(0, string.Format(this.headerID, awardData.LocalizationID));
                    this.Tooltip.SetTexts(1, descriptionKey);
                }

                if (this.rankNameText != null)
                {
                    rankNameText.text = Localization.Get(descriptionKey);
                }
            }
            else
            {
                this.image.gameObject.SetActive(false);
            }
        }
        else
        {
            this.image.gameObject.SetActive(true);
            this.image.sprite = awardData.Icon;

            if (this.counterRoot != null)
            {
                // The counter shows only for counts above zero, so a count of -1 hides it even
                // though the label still receives "-1".
                this.counterRoot.SetActive(0 < this.countValue);
            }

            if (this.counterLabel != null)
            {
                this.counterLabel.text = this.countValue.ToString();
            }
        
            string descriptionKey = string.Format(this.descriptionID, awardData.LocalizationID);

            if (this.Tooltip != null)
            {
                this.Tooltip.SetTexts(0, string.Format(this.headerID, awardData.LocalizationID));
                this.Tooltip.SetTexts(1, descriptionKey);
            }

            if (this.rankNameText != null)
            {
                rankNameText.text = Localization.Get(descriptionKey);
            }
        }
    }

    public void SetPublicityToggleVisibility(bool value)
    {
        if (this.publicToggle != null)
        {
            // This changes only whether the toggle accepts input; its active state is not touched.
            this.publicToggle.interactable = value;
        }
    }
}
