/*
 * Base HUD slot for one weapon: SetParameters initialises it from the weapon's sprites, key
 * binding and amount setting. After that, SetActive swaps the sprite and text style, while the
 * SetAmount and SetFillAmount calls update the count and the refill bar. ShowAmount gates every
 * amount write, so it has to be set before SetAmount for the text to change.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.WeaponIndicators
{
	public class WeaponIndicator : GUIBehaviour
	{
		[SerializeField]
		private Color ActiveTextColor = Color.red;
		[SerializeField]
		private Color InactiveTextColor = Color.gray;

		[Space(10)]
		[SerializeField]
		private Image Icon;

		[SerializeField]
		private TextMeshProUGUI AmountText;
		[SerializeField]
		private FillingImage RefillingImage;
		[SerializeField]
		private TextMeshProUGUI KeyText;

		[Space]
		public TextMeshProUGUI ChangeHeliText;


		public bool _ShowAmount = true;
		/// <summary>
		/// Starts at int.MaxValue so the first integer amount differs from the cache and gets
		/// written.
		/// </summary>
		private int _currentIntAmount = int.MaxValue;

		public bool ShowAmount
		{
			get => _ShowAmount;
			set
			{
				_ShowAmount = value;
				if (AmountText != null)
				{
					AmountText.gameObject.SetActive(_ShowAmount);
				}
			}
		}

		private Sprite _activeSprite;
		private Sprite _inactiveSprite;

		public void SetParameters(WeaponsHUD.IndicatorParameters parameters, string keybind)
		{
			if (AmountText != null)
				AmountText.text = "";
			KeyText.text = "";

			// Sprites are stored before SetActive(false) below, because SetActive reads them.
			_activeSprite = parameters.Active;
			_inactiveSprite = parameters.Inactive;

			SetActive(false);
			
			if (!string.IsNullOrEmpty(keybind))
			{
				KeybindUpdated(keybind);
			}

			ShowAmount = parameters.ShowAmountText;
			SetAmount(0);
		}

		public void SetActive(bool active)
		{
			Icon.sprite = active ? _activeSprite : _inactiveSprite;
			Icon.SetNativeSize();
			if (AmountText != null)
			{
				// Text colour and weight change only when AmountText exists, and the key text
				// follows the same check.
				AmountText.color = KeyText.color = active ? ActiveTextColor : InactiveTextColor;
				AmountText.fontStyle = KeyText.fontStyle = active ? FontStyles.Bold : FontStyles.Normal;
			}
		}

		public void SetAmount(int amount)
		{
			if (!ShowAmount)
			{
				return;
			}

			if (amount == _currentIntAmount) {
				return;
			}
			
			if (AmountText != null)
			{
				AmountText.text = amount.ToString();
			}
			_currentIntAmount = amount;
		}

		public void SetAmount(string amount)
		{
			if (AmountText != null && ShowAmount)
			{
				AmountText.text = amount;
			}
		}
		
		public void SetFillAmount(int amount, int maxAmount)
		{
			// A zero maximum, a zero amount or a full load all hide the bar; e.g. 3 of 4 gives a
			// fill of 0.75, while 4 of 4 hides it.
			if (maxAmount == 0 || amount == 0 || amount >= maxAmount)
			{
				SetFillAmount(0f);
				return;
			}
			
			SetFillAmount((float) amount / maxAmount);
		}

		public void SetFillAmount(float value)
		{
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
			// Bindings longer than three characters are left-aligned, e.g. "Space" (5), while "F"
			// stays centred.
			KeyText.alignment = keybind.Length > 3 ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.Midline;
		}
	}
}
