/*
 * Turns raw input into UnityEvents: key and mouse events come from OnGUI, and Shift presses and
 * non-zero axes are polled each frame in Update.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class KeyPressListener : MonoBehaviour {
    [Serializable]
	public class KeyClickedEvent : UnityEvent<KeyCode> { }

	[Serializable]
	public class MouseClickedEvent : UnityEvent<int> { }

	[Serializable]
	public class AxisClickedEvent : UnityEvent<string, float> { }

	public KeyClickedEvent OnKeyPressed;
	public MouseClickedEvent OnMousePressed;
	public AxisClickedEvent OnAxisPressed;

	void OnGUI()
	{
		Event e = Event.current;

		// isKey is true for both key-down and key-up events, so a single key can be reported
		// twice.
		if (e.isKey && e.keyCode != KeyCode.None)
		{
			OnKeyPressed.Invoke(e.keyCode);
		}
		if (e.isMouse)
		{
			OnMousePressed.Invoke(e.button);
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.LeftShift)) { OnKeyPressed.Invoke(KeyCode.LeftShift); }
        if (Input.GetKeyDown(KeyCode.RightShift)) { OnKeyPressed.Invoke(KeyCode.RightShift); }

        foreach (string axisName in KeybindsManager.AvailibleAxes)
		{
			float axisValue = Input.GetAxis(axisName);
			// Fires every frame while the axis is off zero, passing its signed value.
			if (axisValue != 0f)
			{
				OnAxisPressed.Invoke(axisName, axisValue);
			}
		}
	}
}
