/*
 * Troop-carrier HUD slot that shows either a landed-troops count with a localized label, or a
 * pick-up prompt with its key text. Turning either one on through its property hides the other;
 * turning one off leaves the other as it is.
 */
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace CombatHelicopters.HUD.Game.WeaponIndicators
{
	public class TroopIndicator : WeaponIndicator
	{
		[Space(15)]
		[FormerlySerializedAs("LandedTroops")]
		[SerializeField]
		private RectTransform TroopsAmount;
		
		[FormerlySerializedAs("TroopsAmountGUILocalizeText")]
		[SerializeField]
		private EnhancedUILocalizedText TroopsAmountLabelText;
		
		[SerializeField]
		private TextMeshProUGUI TroopsAmountText;

		[Space]
		[SerializeField]
		private RectTransform PickUpTrooper;
		
		[FormerlySerializedAs("PickUpTrooperKeyLabel")]
		[SerializeField]
		private TextMeshProUGUI PickUpTrooperKeyText;
		
		private string _pickUpTrooperKeyTag = string.Empty;
		
		public bool ShowTroopsAmount
		{
			get => TroopsAmount.gameObject.activeSelf;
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
			get => PickUpTrooper.gameObject.activeSelf;
			set
			{
				SetPickUpTrooperActive(value);
				if (value)
				{
					SetLandedTroopersActive(false);
				}
			}
		}
		
		/// <summary>
		/// Writes the raw integer, e.g. 4 becomes "4"; the label beside it is set separately
		/// through SetTroopsAmountLabelText.
		/// </summary>
		public void SetTroopsAmount(int amount) 
		{
			TroopsAmountText.text = amount.ToString();
		}

		public void SetTroopsAmountLabelText(string localiztionTag)
		{
			TroopsAmountLabelText.SetTag(localiztionTag);
		}
		
		public void SetPickUpTrooperKeyTag(string keyTag)
		{
			_pickUpTrooperKeyTag = keyTag;
			UpdateKeybind();
		}

		private void UpdateKeybind()
		{
			// Empty or null tags are skipped, keeping the previous key text.
			if (!string.IsNullOrEmpty(_pickUpTrooperKeyTag))
			{
				PickUpTrooperKeyText.text = _pickUpTrooperKeyTag;
			}
		}
		
		private void SetLandedTroopersActive(bool value)
		{
			// SetActive is only called when the state actually changes, so repeated sets with the
			// same value skip the call.
			if (TroopsAmount.gameObject.activeSelf != value)
			{
				TroopsAmount.gameObject.SetActive(value);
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
}
