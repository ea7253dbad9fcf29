/*
 * Door-gunner HUD slot built on the base weapon indicator: shows the current control mode in an
 * active or a passive label, plus a tip panel and a tip text that holds the mode-change key.
 */
using JEM.Unity.Extension;
using TMPro;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.WeaponIndicators
{
	public class DoorGunnerIndicator : WeaponIndicator
	{
		[Space(15)]
		[SerializeField]
		private RectTransform TipPanel;
		
		[SerializeField]
		private TextMeshProUGUI TipText;
		
		[SerializeField]
		private TextMeshProUGUI ModeActiveText;
		
		[SerializeField]
		private TextMeshProUGUI ModePassiveText;

		public bool ShowTipPanel
		{
			get => TipPanel.gameObject.activeSelf;
			set => SetTipPanelActive(value);
		}
		
		private string _changeModeKey = string.Empty;

		public void SetMode(DoorGunnerController.ControlState mode, bool active)
		{
			// Both labels get the same localized string, keyed by the mode's numeric enum value;
			// only their visibility differs.
			ModeActiveText.text = Localization.Get($"Combat.DoorGunner.Mode.{(int) mode}");
			ModePassiveText.text = Localization.Get($"Combat.DoorGunner.Mode.{(int) mode}");
			
			bool showActive = active || mode == DoorGunnerController.ControlState.Auto;
			ModeActiveText.SetActive(showActive);
			ModePassiveText.SetActive(!showActive);
		}
		
		public void SetChangeModeKey(string keyTag)
		{
			_changeModeKey = keyTag;
			UpdateKeybind();
		}

		private void UpdateKeybind()
		{
			// An empty or null tag is ignored, so the previous key text stays on screen.
			if (!string.IsNullOrEmpty(_changeModeKey))
			{
				TipText.text = _changeModeKey;
			}
		}

		private void SetTipPanelActive(bool value)
		{
			TipPanel.gameObject.SetActive(value);
		}
	}
}
