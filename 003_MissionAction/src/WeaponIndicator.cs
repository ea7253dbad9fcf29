/*
 * Drives one weapon slot in the HUD: an icon that swaps between active and inactive sprites, an
 * amount label, a refill fill image and a key label. SetParameters must run first. It supplies the
 * sprites, clears the labels, shows the inactive look and sets whether the amount is visible.
 * Subclasses then feed counts and fill ratios through the SetAmount and SetFillAmount overloads.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponIndicator : GuiBehaviour
{
    [SerializeField]
    private Font ActiveFont;
    [SerializeField]
    private Font InactiveFont;
    [SerializeField]
    [Space(10)]
    private Image Icon;
    [SerializeField]
    private Text AmountText;
    [SerializeField]
    private FillingImage RefillingImage;
    [SerializeField]
    private Text KeyText;
    public Text ChangeHeliText;

    private Sprite ActiveSprite;
    private Sprite InactiveSprite;

    [SerializeField]
    private Color ActiveTextColor = Color.red;
	[SerializeField]
	private Color InactiveTextColor = Color.gray;

    /// <summary>
    /// Last number written. It starts at int.MaxValue so the first smaller count is always written,
    /// and repeated equal counts skip rewriting the text.
    /// </summary>
    private int CurrentIntAmount = int.MaxValue;

    public bool _ShowAmount = true;

    public bool ShowAmount
    {
        get { return _ShowAmount; }
        set
        {
            _ShowAmount = value;
            AmountText.gameObject.SetActive(_ShowAmount);
        }
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public void SetParameters(WeaponsHUD.IndicatorParameters parameters, string keybind)
    {
        AmountText.text = string.Empty;
        KeyText.text = string.Empty;

        ActiveSprite = parameters.Active;
        InactiveSprite = parameters.Inactive;
        SetActive(false);

        if (!string.IsNullOrEmpty(keybind))
            KeybindUpdated(keybind);

        ShowAmount = parameters.ShowAmountText;
        // When ShowAmount is false, this call does nothing and the text stays empty from the reset
        // above.
        SetAmount(0);
	}

    public void SetActive(bool active)
    {
        Icon.sprite = active ? ActiveSprite : InactiveSprite;
        Icon.SetNativeSize();

		Color c = active ? ActiveTextColor : InactiveTextColor;
		AmountText.color = c;
		KeyText.color = c;

		Font font = active ? ActiveFont : InactiveFont;
		AmountText.font = font;
		KeyText.font = font;
    }

    public void SetAmount(int amount)
    {
        // While the amount is hidden the cache is not updated, so a count is written again once it
        // is shown.
        if (ShowAmount && amount != CurrentIntAmount)
        {
            AmountText.text = amount.ToString();
            CurrentIntAmount = amount;
        }
    }

    public void SetAmount(string amount)
    {
        if (ShowAmount)
        {
            AmountText.text = amount;
        }
    }

    public void SetFillAmount(int amount, int maxAmount)
    {
        // The fill is hidden when empty, full or with no maximum. For example, 3 of 10 gives 0.3,
        // while 10 of 10 gives no fill.
        if (maxAmount == 0 || amount == 0 || amount >= maxAmount)
        {
            SetFillAmount(0f);
        }
        else
        {
            SetFillAmount((float)amount / (float)maxAmount);
        }
    }

    public void SetFillAmount(float value)
    {
        // Zero or a negative value hides the image instead of drawing an empty fill.
        if (value <= 0f)
        {
            RefillingImage.gameObject.SetActive(false);
        }
        else
        {
            RefillingImage.gameObject.SetActive(true);
            RefillingImage.SetFill(value, true);
        }
    }

    private void KeybindUpdated(string keybind)
    {
        KeyText.text = keybind;
        // Labels of up to three characters, such as a single key, are centered; longer ones like
        // Space start from the left.
        if (keybind.Length > 3)
        {
            KeyText.alignment = TextAnchor.MiddleLeft;
        }
        else
        {
            KeyText.alignment = TextAnchor.MiddleCenter;
        }
    }
}
