/*
 * Keeps the altitude and radio-altitude unit labels and both slider ranges in line with the
 * altimeter unit setting, refreshing when enabled and on every change event until destroyed.
 */
using System.Collections.Generic;
using CombatHelicopters.Client;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.WeaponsHUD
{
	public sealed class AltimeterUnitHUD : MonoBehaviour
	{

		[FormerlySerializedAs("label")]
		public TextMeshProUGUI Label;
		[FormerlySerializedAs("radioLabel")]
		public TextMeshProUGUI RadioLabel;

		[FormerlySerializedAs("values")]
		public List<string> Values;

		[FormerlySerializedAs("slider")]
		public Slider Slider;
		[FormerlySerializedAs("radioSlider")]
		public Slider RadioSlider;
		
		
		private void Start()
		{
			GameSettings.OnAltimeterUnitsChanged += Refresh;
		}
		private void OnDestroy()
		{
			GameSettings.OnAltimeterUnitsChanged -= Refresh;
		}
		private void OnEnable()
		{
			Refresh();
		}
		private void Refresh()
		{
			// Values is indexed by the unit setting, so it needs an entry for each possible unit
			// index.
			Label.text = Localization.Get(Values[GameSettings.AltimeterUnits]);
			RadioLabel.text = Localization.Get(Values[GameSettings.AltimeterUnits]);
			// Unit index 1 gives both sliders a maximum of 1148; any other index gives 350.
			if (GameSettings.AltimeterUnits == 1)
			{
				Slider.maxValue = 1148f;
				RadioSlider.maxValue = 1148f;
			}
			else
			{
				Slider.maxValue = 350f;
				RadioSlider.maxValue = 350f;
			}
		}
	}
}
