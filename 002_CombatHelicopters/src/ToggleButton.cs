/*
 * ButtonClicked toggles the ToggleImage and then reports the resulting CurrentIndex through
 * OnToggleClicked; while ToggleOnClick is false, clicks do nothing at all.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ToggleButton : ToggleImage
{
	[Serializable]
	public class ToggleButtonClickedEvent : UnityEvent<int>
	{
	}

	public ToggleButtonClickedEvent OnToggleClicked;

	public bool ToggleOnClick = true;

	public void ButtonClicked()
	{
		if (ToggleOnClick)
		{
			Toggle();
			OnToggleClicked.Invoke(CurrentIndex);
		}
	}
}
