/*
 * Extends the weapon indicator with two mutually exclusive panels: a landed-troops count and a
 * pick-up-trooper prompt with its key label. Setting ShowTroopsAmount or ShowPickUp to true hides
 * the other panel. Setting one to false leaves the other as it was, so both can end up hidden.
 * Activation calls are skipped when the object is already in the requested state.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroopIndicator : WeaponIndicator
{
    [SerializeField]
    [Space(15)]
    private RectTransform LandedTroops;
    [SerializeField]
    private RectTransform PickUpTrooper;
    [SerializeField]
    private Text PickUpTrooperKeyLabel;
    [SerializeField]
    private GUILocalizeText TroopsAmountGUILocalizeText;
    [SerializeField]
    private Text TroopsAmount;

    private string PickUpTrooperKeyTag = string.Empty;

    public bool ShowTroopsAmount
    {
        get { return LandedTroops.gameObject.activeSelf; }
        set
        {
            SetLandedTroopersActive(value);
            if (value)
            {
                SetPickUpTrooperActive(false);
            }
        }
    }

    public bool ShowPickUp
    {
        get { return PickUpTrooper.gameObject.activeSelf; }
        set
        {
            SetPickUpTrooperActive(value);
            if (value)
            {
                SetLandedTroopersActive(false);
            }
        }
    }

    public void SetTroopsAmount(int amount)
    {
        TroopsAmount.text = amount.ToString();
    }

    /// <summary>
    /// Changes the localization tag of the label beside the count, not the count itself.
    /// </summary>
    public void TroopsAmountLabelText(string localiztionTag)
    {
        TroopsAmountGUILocalizeText.SetTag(localiztionTag);
    }

    public void SetPickUpTrooperKeyTag(string keyTag)
    {
        PickUpTrooperKeyTag = keyTag;
        UpdateKeybind();
    }

    /// <summary>
    /// A null or empty key tag is not written, so the label keeps its previous text.
    /// </summary>
    private void UpdateKeybind()
    {
        if (!string.IsNullOrEmpty(PickUpTrooperKeyTag))
        {
            PickUpTrooperKeyLabel.text = PickUpTrooperKeyTag;
        }
    }

    private void SetLandedTroopersActive(bool value)
    {
        if (LandedTroops.gameObject.activeSelf != value)
        {
            LandedTroops.gameObject.SetActive(value);
        }
    }

    private void SetPickUpTrooperActive(bool value)
    {
        if (PickUpTrooper.gameObject.activeSelf != value)
        {
            PickUpTrooper.gameObject.SetActive(value);
        }
    }
}
