/*
 * Keeps the speed unit label and the slider range matching the speedometer unit setting,
 * refreshing when enabled and on each change event until destroyed.
 */
using System.Collections.Generic;
using CombatHelicopters.Client;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.WeaponsHUD
{
	public sealed class SpeedometerUnitHUD : MonoBehaviour
	{
		[FormerlySerializedAs("label")]
		public TextMeshProUGUI Label;
		
		[FormerlySerializedAs("values")]
		public List<string> Values;
		
		[FormerlySerializedAs("slider")]
		public Slider Slider;
		
		private void Start()
		{
			GameSettings.OnSpeedometerUnitsChanged += Refresh;
		}

		private void OnDestroy()
		{
			GameSettings.OnSpeedometerUnitsChanged -= Refresh;
		}
		private void OnEnable()
		{
			Refresh();
		}
		private void Refresh()
		{
			this.Label.text = Localization.Get(Values[GameSettings.SpeedometerUnits]);
			// Unit index 1 caps the slider at 178, index 2 at 205, and every other index at 330;
			// Values needs an entry for each index.
			switch (GameSettings.SpeedometerUnits)
			{
				case 1:
				{
					Slider.maxValue = 178f;
					break;
				}
				
				case 2:
				{
					Slider.maxValue = 205f;
					break;
				}
				default:
				{
					Slider.maxValue = 330f;
					break;
				}
			}
		}
	}
}
