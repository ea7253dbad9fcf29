/*
 * Fetches a JSON list of timed events once and caches the raw text. It parses that text into
 * Events, dropping expired ones and sorting by end time. It then drives a countdown or live badge
 * for the selected event, plus one list cell per event. Start launches the fetch coroutine and a
 * coroutine that refreshes the countdowns every second. LanguageSwitched re-parses the cached text
 * without downloading again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HUD;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class EventPanel : MonoBehaviour
{
	[SerializeField] private GameObject Holder;
	[SerializeField] private GameObject FullInfo;
	[SerializeField] private GameObject EventsList;
	[SerializeField] private Text Title;
	[SerializeField] private Text Details;
	[SerializeField] private Button LinkButton;
	[SerializeField] private GameObject TimerPanel;
	[SerializeField] private Text TimerPanelText;
	[SerializeField] private GameObject LivePanel;

	[SerializeField] private EventPanelCell CellSample;

	[SerializeField] private TextAsset JsonDebug;

	private List<Event> Events = new List<Event>();
	private List<EventPanelCell> EventPanelCells = new List<EventPanelCell>();

	public class Event
	{
		public string Codename { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
	}

	/// <summary>
	/// An empty string means nothing was fetched or the fetch failed. A later gather then downloads
	/// again.
	/// </summary>
	private string previouslyGatheredEventText = "";
	/// <summary>
	/// Index of the event shown in the full-info view. It is clamped into range before each use.
	/// </summary>
	private int EventsIndex = 0;

	public void OnBackButtonPressed()
	{
		FullInfo.SetActive(false);
		EventsList.SetActive(true);
	}

	public void OnButtonCellPressed(Event eventData)
	{
		// IndexOf gives -1 for an event not in Events. UpdateData then clamps it to 0.
		EventsIndex = Events.IndexOf(eventData);
		UpdateData();
		FullInfo.SetActive(true);
		EventsList.SetActive(false);
	}

	public void LanguageSwitched()
	{
		ProcessRawData();
		UpdateData();
		UpdateList();
	}

	private IEnumerator GatherEventsInformation()
	{
		Events.Clear();

		if (previouslyGatheredEventText == "")
		{
			var www = new WWW("http://media.selvolor.com/heliborne/enhanced_tests/data/next_event.json");
			yield return www;

			//process error
			if (www.error == null)
			{
				string json = www.text;
				Debug.Log("Got event text: '" + json + "'");
				previouslyGatheredEventText = json;
			}
			//move on without error
			else
			{
				Debug.Log("GatherNextEventInformation got www.error: " + www.error);
				previouslyGatheredEventText = "";
			}
		}

		// This also runs after a failed download. With an empty cache, Events stays empty and
		// Holder is hidden.
		ProcessRawData();
		UpdateData();
		UpdateList();
	}

	private void ProcessRawData()
	{
		Events.Clear();
		if (previouslyGatheredEventText != "")
		{
			//create list of events
			try
			{
				// If parsing throws, Events keeps the list just cleared above, and the panel shows
				// nothing.
				Events = JsonConvert.DeserializeObject<List<EventPanel.Event>>(previouslyGatheredEventText);
				Debug.Log("Deserialized events amount: " + Events.Count);
			}
			catch (Exception ex)
			{
				Debug.LogError("GatherEventsInformation DeserializeObject error: " + ex);
			}

			//filter out expired events
			var now = DateTime.UtcNow;
			// Only events whose EndTime has passed are removed. An event that has started but not
			// ended stays and shows as live.
			Events.RemoveAll(e => e.EndTime < now);
			Debug.Log("Total count after time parsed: " + Events.Count);

			Debug.Log("Total count of events for language '" + Localization.CurrentLanguage +
			          "' left: " + Events.Count);
			//sort out events by time order
			Events.Sort((a, b) => a.EndTime.CompareTo(b.EndTime));
		}
	}

	public void UpdateData()
	{
		if (Events.Count == 0)
		{
			Holder.SetActive(false);
			return;
		}

		Holder.SetActive(true);

		// Example: EventsIndex 5 with 3 events becomes 2, and -1 becomes 0.
		EventsIndex = Mathf.Clamp(EventsIndex, 0, Events.Count - 1);

		UpdateCountdown();
	}

	public void UpdateList()
	{
		for (int i = 0; i < Events.Count; i++)
		{
			var ev = Events[i];

			EventPanelCell epc = null;

			// Cells are reused by position. A new cell is cloned from CellSample under the same
			// parent, then moved down by i cell heights. With a height of 40, cell 2 sits 80 units
			// below the sample.
			if (i < EventPanelCells.Count)
			{
				epc = EventPanelCells[i];
			}
			else
			{
				epc =
					CellSample.gameObject.Spawn(CellSample. gameObject.transform.parent,
							CellSample. gameObject.transform.localPosition )
						.GetComponent<EventPanelCell>();
				EventPanelCells.Add(epc);

				var pos = epc.GetComponent<RectTransform>().anchoredPosition;
				pos.y -= i * epc.GetComponent<RectTransform>().sizeDelta.y;
				epc.GetComponent<RectTransform>().anchoredPosition = pos;

				// The handler is attached only when a cell is created, so reusing a cell never
				// subscribes it twice.
				epc.OnPressed += OnButtonCellPressed;
			}

			epc.SetEventData(ev);
			epc.gameObject.SetActive(true);
		}

		// Leftover cells from a longer earlier list are hidden, not destroyed, and stay ready for
		// reuse.
		for (int i = Events.Count; i < EventPanelCells.Count; i++)
		{
			EventPanelCells[i].gameObject.SetActive(false);
		}
	}

	private IEnumerator UpdateCountdownRegularly()
	{
		while (this.gameObject.activeSelf)
		{
			UpdateCountdown();
			yield return new WaitForSeconds(1f);
		}
	}

	private void UpdateCountdown()
	{
		if (Events.Count == 0)
		{
			Holder.SetActive(false);
			return;
		}

		EventsIndex = Mathf.Clamp(EventsIndex, 0, Events.Count - 1);
		var ev = Events[EventsIndex];
		var now = DateTime.UtcNow;

		// Before the start it shows a countdown, and between start and end it shows the live
		// badge. After the end, neither panel changes, so the previous state stays until the event
		// is filtered out.
		if (now < ev.StartTime)
		{
			var time = ev.StartTime.Subtract(DateTime.UtcNow);
			// Example: 1 day 2 h 3 min 4 s shows as "01 <DayShort> 02:03:04". Day counts above 99
			// simply grow to more digits.
			var clock = $"{time.Days:00} {Localization.Get("Lobby.DayShort")} {time.Hours:00}:{time.Minutes:00}:{time.Seconds:00}";
			TimerPanelText.text = clock;
			TimerPanel.SetActive(true);
			LivePanel.SetActive(false);
		}
		else if (now < ev.EndTime)
		{
			TimerPanel.SetActive(false);
			LivePanel.SetActive(true);
		}

		// Only visible cells are updated, so hidden leftovers are skipped.
		EventPanelCells.ForEach(epc =>
		{
			if (epc.gameObject.activeSelf)
			{
				epc.UpdateCountdown();
			}
		});
	}

	private void Awake()
	{
		// The panel stays hidden until parsed events exist.
		Holder.SetActive(false);
	}

	// Use this for initialization
	private void Start()
	{
		// The template itself stays hidden. UpdateList activates each clone.
		CellSample.gameObject.SetActive(false);

		FullInfo.SetActive(false);
		EventsList.SetActive(true);

		this.StartCoroutine(GatherEventsInformation());
		this.StartCoroutine(UpdateCountdownRegularly());
	}
}
