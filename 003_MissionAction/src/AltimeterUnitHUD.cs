/*
 * Shows the altimeter unit name on both altimeter labels and sets the range of both sliders from
 * GameSettings.AltimeterUnits. It refreshes on enable and whenever that setting changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AltimeterUnitHUD : MonoBehaviour
{
	public Text label;
    public Text radioLabel;
	public List<string> values;
	public Slider slider;
    public Slider radioSlider;
	
	// Use this for initialization
	void Start ()
	{
		// Subscribed in Start and unsubscribed in OnDestroy.
		GameSettings.OnAltimeterUnitsChanged += Refresh;
	}

	void OnEnable() { Refresh(); }
    
    void Refresh()
	{
		// The setting is used as an index, so values needs an entry for every unit setting.
		label.text = Localization.Get(values[GameSettings.AltimeterUnits]);
        radioLabel.text = Localization.Get(values[GameSettings.AltimeterUnits]);
		// Unit 1 gives a range of 1148; every other unit gives 350.
		if(GameSettings.AltimeterUnits == 1)
		{
			slider.maxValue = 1148;
            radioSlider.maxValue = 1148;
		}	
		else
		{
			slider.maxValue = 350;
            radioSlider.maxValue = 350;
		}
	}
	
	void OnDestroy()
	{
		GameSettings.OnAltimeterUnitsChanged -= Refresh;
	}
}
