/*
 * Downloads a JSON list of events once and caches the raw text. It parses that text into Events,
 * drops events that have ended or lack a title in the current or default English language, and
 * sorts them by end time. The selected event fills the detail view, and each event gets a reused
 * or newly spawned list cell. A coroutine refreshes the countdown every second. LanguageSwitched
 * parses the cached text again without any network access.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventPanel : MonoBehaviour
{
    /// <summary>
    /// Shape of one JSON entry; StartTime and EndTime are compared against UtcNow.
    /// </summary>
    public class Event
    {
        public string Codename { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public List<GUIControl.LocalizationString> Titles { get; set; }
        public List<GUIControl.LocalizationString> Descriptions { get; set; }
        public List<GUIControl.LocalizationString> Links { get; set; }
    }

    #region setup
    [SerializeField] private GameObject Holder;

    [SerializeField] private GameObject FullInfo;
    [SerializeField] private GameObject EventsList;

    [SerializeField] private Text Title;
    [SerializeField] private Text Details;
    [SerializeField] private UnityEngine.UI.Button LinkButton;
    [SerializeField] private GameObject TimerPanel;
    [SerializeField] private Text TimerPanelText;
    [SerializeField] private GameObject LivePanel;

    [SerializeField] private EventPanelCell CellSample;
    [SerializeField] private TextAsset JsonDebug;
    #endregion
    #region variables
    private List<Event> Events = new List<Event>();
    private List<EventPanelCell> EventPanelCells = new List<EventPanelCell>();
    /// <summary>
    /// Selected position in Events; every reader clamps it to the list bounds first.
    /// </summary>
    private int EventsIndex;
    /// <summary>
    /// Raw text from the last successful download; empty means it was never fetched or the fetch
    /// failed, and a non-empty value skips the download.
    /// </summary>
    private string previouslyGatheredEventText = string.Empty;
    #endregion
    #region methods
    void Awake()
    {
        // Stays hidden until at least one event survives filtering.
        Holder.SetActiveWithTest(false);
    }

    void Start()
    {
        CellSample.gameObject.SetActiveWithTest(false);
        FullInfo.SetActiveWithTest(false);
        EventsList.SetActiveWithTest(true);
        StartCoroutine(GatherEventsInformation());
        StartCoroutine(UpdateCountdownRegularly());
    }

    public void OnBackButtonPressed()
    {
        FullInfo.SetActiveWithTest(false);
        EventsList.SetActiveWithTest(true);
    }

    public void OnButtonCellPressed(Event eventData)
    {
        EventsIndex = Events.IndexOf(eventData);
        UpdateData();

        FullInfo.SetActiveWithTest(true);
        EventsList.SetActiveWithTest(false);
    }

    public void LanguageSwitched()
    {
        ProcessRawData();
        UpdateData();
        UpdateList();
    }

    IEnumerator GatherEventsInformation()
    {
        Events.Clear();
        if (previouslyGatheredEventText == string.Empty)
        {
            WWW www = new WWW("http://media.publisher.example/heliborne/data/next_event.json");
            yield return www;
            if (www.error == null)
            {
                string text = www.text;
                Debug.Log("Got event text: '" + text + "'");
                previouslyGatheredEventText = text;
            }
            else
            {
                Debug.Log("GatherNextEventInformation got www.error: " + www.error);
                // A failed request leaves the text empty, so Events stays empty and the panel
                // stays hidden.
                previouslyGatheredEventText = string.Empty;
            }
        }
        ProcessRawData();
        UpdateData();
        UpdateList();
    }

    void ProcessRawData()
    {
        Events.Clear();

        if (previouslyGatheredEventText != string.Empty)
        {
            try
            {
                // If parsing throws, Events keeps the list that was just cleared, so later steps
                // see zero events.
                Events = JsonConvert.DeserializeObject<List<Event>>(previouslyGatheredEventText);
                Debug.Log("Deserialized events amount: " + Events.Count);
            }
            catch (Exception e)
            {
                Debug.LogError("GatherEventsInformation DeserializeObject error: " + e);
            }

            DateTime dtNow = DateTime.UtcNow;
            // Example: an event whose EndTime was an hour ago is removed.
            Events.RemoveAll(e => { return e.EndTime < dtNow; });
            Debug.Log("Total count after time parsed: " + Events.Count);

            // Keeps an event if its Titles contain the current language or the default English
            // code.
            Events.RemoveAll(e => { return !e.Titles.Exists(t => { return t.LangCode == Localization.CurrentLanguage; }) && !e.Titles.Exists(t => { return t.LangCode == Localization.DefaultEnglish; }); });
            Debug.Log
                (
                "Total count of events for language '" + Localization.CurrentLanguage + "' left: " + Events.Count
                );

            // Ascending EndTime puts the event ending soonest at index 0.
            Events.Sort((a, b) => { return a.EndTime.CompareTo(b.EndTime); });
        }
    }

    public void UpdateData()
    {
        if (Events.Count == 0)
        {
            Holder.SetActiveWithTest(false);
            return;
        }

        Holder.SetActiveWithTest(true);

        // Example: an index of 5 with 3 events becomes 2.
        EventsIndex = Mathf.Clamp(EventsIndex, 0, Events.Count - 1);

        var currentEvent = Events[EventsIndex];

        string title = GUIControl.LocalizationString.LookForText(currentEvent.Titles);
        string details = GUIControl.LocalizationString.LookForText(currentEvent.Descriptions);
        string link = GUIControl.LocalizationString.LookForText(currentEvent.Links);

        Title.text = title;
        Details.text = details;

        // Clears old listeners first, so a click opens only the current event's link.
        LinkButton.onClick.RemoveAllListeners();
        LinkButton.onClick.AddListener(() =>
        {
            if (IsWebLink(link))
            {
                Application.OpenURL(link);
            }
        }
        );

        UpdateCountdown();
    }

    private static bool IsWebLink(string link)
    {
        // Only absolute http or https addresses pass; a relative path or another scheme returns
        // false.
        Uri uri;
        return Uri.TryCreate(link, UriKind.Absolute, out uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    public void UpdateList()
    {
        for (int i = 0, count = Events.Count; i < count; ++i)
        {
            Event nextEvent = Events[i];

            EventPanelCell cell = null;
            // Cells are reused by position; new ones are spawned only when the list is longer than
            // any earlier one.
            if (i < EventPanelCells.Count)
            {
                cell = EventPanelCells[i];
            }
            else
            {
                GameObject go = ObjectPoolExtensions.Spawn(CellSample.gameObject, CellSample.transform.parent, CellSample.gameObject.transform.localPosition);
                cell = go.GetComponent<EventPanelCell>();
                EventPanelCells.Add(cell);

                var anchoredPosition = cell.GetComponent<RectTransform>().anchoredPosition;
                // Stacks each new cell below the sample by its height; with a height of 80, cell 2
                // sits 160 lower.
                anchoredPosition.y -= i * cell.GetComponent<RectTransform>().sizeDelta.y;
                cell.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;

                // Subscribed only at spawn, so reused cells never get a second handler.
                cell.OnPressed += OnButtonCellPressed;
            }
            cell.SetEventData(nextEvent);
            cell.gameObject.SetActiveWithTest(true);
        }

        // Hides surplus cells left over from a longer earlier list.
        for (int i = Events.Count, count = EventPanelCells.Count; i < count; ++i)
        {
            EventPanelCells[i].gameObject.SetActiveWithTest(false);
        }
    }

    private IEnumerator UpdateCountdownRegularly()
    {
        // Ticks once a second while the object is active.
        while (gameObject.activeSelf)
        {
            UpdateCountdown();
            yield return new WaitForSeconds(1f);
        }
    }

    private void UpdateCountdown()
    {
        if (Events.Count == 0)
        {
            Holder.SetActiveWithTest(false);
            return;
        }

        EventsIndex = Mathf.Clamp(EventsIndex, 0, Events.Count - 1);

        var currentEvent = Events[EventsIndex];
        var now = System.DateTime.UtcNow;
        if (now < currentEvent.StartTime)
        {
            System.TimeSpan time = currentEvent.StartTime.Subtract(System.DateTime.UtcNow);
            // Example: 1 day 2 h 3 m 4 s until start shows "01 <DayShort> 02:03:04".
            string timerString = string.Format("{0:00} {1} {2:00}:{3:00}:{4:00}", time.Days, Localization.Get("Lobby.DayShort"), time.Hours, time.Minutes, time.Seconds);
            TimerPanelText.text = timerString;
            TimerPanel.SetActiveWithTest(true);
            LivePanel.SetActiveWithTest(false);
        }
        else
        if (now < currentEvent.EndTime)
        {
            TimerPanel.SetActiveWithTest(false);
            LivePanel.SetActiveWithTest(true);
        }

        // Visible cells refresh their own countdowns on the same tick.
        EventPanelCells.ForEach(epc => { if (epc.gameObject.activeSelf) epc.UpdateCountdown(); });
    }
    #endregion
}
