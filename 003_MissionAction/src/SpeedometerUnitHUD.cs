/*
 * Shows the speed unit name on the label and sets the slider range from
 * GameSettings.SpeedometerUnits: 178 for unit 1, 205 for unit 2, otherwise 330. It refreshes on
 * enable and whenever the setting changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SpeedometerUnitHUD : MonoBehaviour
{
	public Text label;
	public List<string> values;
	public Slider slider;
	
	// Use this for initialization
	void Start ()
	{
		GameSettings.OnSpeedometerUnitsChanged += Refresh;
	}
	
	void OnEnable() { Refresh(); }
    
    void Refresh()
	{
		label.text = Localization.Get(values[GameSettings.SpeedometerUnits]);
		if(GameSettings.SpeedometerUnits == 1)
		{
			slider.maxValue = 178f;
		}
		else if(GameSettings.SpeedometerUnits == 2)
		{
			slider.maxValue = 205f;
		}
		else
		{
			slider.maxValue = 330f;
		}
	}
	
	void OnDestroy()
	{
		GameSettings.OnSpeedometerUnitsChanged -= Refresh;
	}
}
