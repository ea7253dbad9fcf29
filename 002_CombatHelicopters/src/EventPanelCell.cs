/*
 * One row of the event list. It holds an event and shows a countdown before the start or a live
 * badge until the end, by the same rules as EventPanel. Its button passes that event to OnPressed.
 * SetEventData must be called before the row shows anything.
 */
using System;
using CombatHelicopters.HUD;
using UnityEngine;
using UnityEngine.UI;

public class EventPanelCell : MonoBehaviour
{
	[SerializeField] private Text Title;
	[SerializeField] private GameObject TimerPanel;
	[SerializeField] private Text TimerPanelText;
	[SerializeField] private GameObject LivePanel;
	[SerializeField] private Button ButtonObject;

	private EventPanel.Event Event;

	/// <summary>
	/// The no-op default lets a press before any subscription go through without a null delegate.
	/// </summary>
	public Action<EventPanel.Event> OnPressed = (a) => { };

	public void OnButtonPressed()
	{
		OnPressed(Event);
	}

	public void SetEventData(EventPanel.Event eventData)
	{
		Event = eventData;
		UpdateData();
	}

	public void UpdateData()
	{
		// An event is set only by SetEventData, so until then these updates do nothing.
		if (Event == null)
		{
			return;
		}

		UpdateCountdown();
	}

	public void UpdateCountdown()
	{
		if (Event == null)
		{
			return;
		}

		var now = DateTime.UtcNow;

		if (now < Event.StartTime)
		{
			var time = Event.StartTime.Subtract(now);
			var clock = $"{time.Days:00} {Localization.Get("Lobby.DayShort")} {time.Hours:00}:{time.Minutes:00}:{time.Seconds:00}";
			TimerPanelText.text = clock;
			TimerPanel.SetActive(true);
			LivePanel.SetActive(false);
		}
		else if (now < Event.EndTime)
		{
			TimerPanel.SetActive(false);
			LivePanel.SetActive(true);
		}
	}
}
