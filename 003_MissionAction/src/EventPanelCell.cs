/*
 * Shows one event entry. SetEventData stores the event and fills in the localized title.
 * UpdateCountdown then compares UTC now with the event's times: before StartTime it shows a
 * countdown panel, and before EndTime it shows a live panel instead. Pressing the button passes
 * the stored event to whatever OnPressed holds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

public class EventPanelCell : MonoBehaviour
{
	[SerializeField] private Text Title;
	[SerializeField] private GameObject TimerPanel;
	[SerializeField] private Text TimerPanelText;
	[SerializeField] private GameObject LivePanel;
	[SerializeField] private Button ButtonObject;
	private EventPanel.Event Event;

	/// <summary>
	/// The default is a no-op lambda, so OnButtonPressed can call it without a null check before
	/// any listener is assigned.
	/// </summary>
	public Action<EventPanel.Event> OnPressed = a => { };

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
		if (Event == null)
		{
			return;
		}

		var title = GUIControl.LocalizationString.LookForText(Event.Titles, Localization.CurrentLanguage);
		Title.text = title;
		
		UpdateCountdown();
	}

	/// <summary>
	/// Can be called again and again to refresh the timer. Once EndTime has passed, neither branch
	/// runs, so both panels keep their last state.
	/// </summary>
	public void UpdateCountdown()
	{
		if (Event == null)
			return;

		var cur = DateTime.UtcNow;
		if (cur < Event.StartTime)
		{
			var dt = Event.StartTime.Subtract(cur);
			// Each part is padded to two digits, so 1 day 2 h 3 min 4 s reads "01 <day> 02:03:04".
			// A count above 99 days prints more digits.
			var text = $"{dt.Days:00} {Localization.Get("Lobby.DayShort")} {dt.Hours:00}:{dt.Minutes:00}:{dt.Seconds:00}";
			TimerPanelText.text = text;

			TimerPanel.SetActiveWithTest(true);
			LivePanel.SetActiveWithTest(false);
		}
		else if(cur < Event.EndTime)
		{
			TimerPanel.SetActiveWithTest(false);
			LivePanel.SetActiveWithTest(true);
		}
	}
}
