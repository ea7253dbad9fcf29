/*
 * Builds the tutorial link list for the current language and turns on an alert icon when any
 * available link is new since the panel was last opened. Links arrive through SaveTutorialLinks
 * into a static field shared by all instances. Each OnEnable rebuilds the rows, then stores the
 * current UTC time in PlayerPrefs, then checks again for new links.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class TutorialGUI : MonoBehaviour
{
	private static string TutorialLastOpeninigTime = "Tutorial.LastOpeninigTime";

	/// <summary>
	/// Stays null until SaveTutorialLinks runs; until then the list stays empty and the icon stays
	/// off.
	/// </summary>
	static GUIControl.TutorialLinks tutorialLinks;

    public Transform tutorialLinksRoot;
    public GameObject tutorialLinkPrefab;

	[SerializeField]
	private GameObject NewLinksIcon;

	void Awake()
	{
		NewLinksIcon.SetActiveWithTest(false);
	}

    void OnEnable()
    {
        // Rows are built before the time is saved, so each row's new marker compares against the
        // previous opening and not against now.
        UpdateTutorialLinksList();
		SetLastOpeninigTime();
		CheckForNewLinks();
    }

    void UpdateTutorialLinksList()
    {
        ClearChildren(tutorialLinksRoot);
        if (tutorialLinks != null)
        {
			DateTime lastOpeninig = GetLastOpeninigTime();
            foreach (GUIControl.TutorialLink t in tutorialLinks.Links)
            {
                if (t.LangCode != Localization.CurrentLanguage)
                {
                    continue;
                }
                if (!t.IsAvailable())
                {
                    continue;
                }

				string title = t.Title;
				// Copied into a local so each lambda captures its own URL.
				string link = t.Link;
				bool isNew = t.IsNew(lastOpeninig);
                GameObject line = tutorialLinkPrefab.Spawn(tutorialLinksRoot);
                line.transform.Find("Title").GetComponent<Text>().text = title;
				line.transform.Find("Alarm").gameObject.SetActiveWithTest(isNew);
                // Clears any listeners the spawned row already carries, so a click opens only this
                // link.
                line.transform.GetComponent<Button>().onClick.RemoveAllListeners();
                line.transform.GetComponent<Button>().onClick.AddListener(() => 
                { 
                    Application.OpenURL(link); 
                });

                
            }
        }
    }
    void ClearChildren(Transform from)
    {
        for (int i = from.childCount - 1; i >= 0; i--)
        {
            Destroy(from.GetChild(i).gameObject);
        }
    }

    public void SaveTutorialLinks(GUIControl.TutorialLinks tlinks)
    {
		tutorialLinks = tlinks;
		CheckForNewLinks();
    }

    void CheckForNewLinks()
    {
		bool found = false;
		if (tutorialLinks != null)
		{
			DateTime lastOpeninig = GetLastOpeninigTime();
			// Unlike the list, this check filters by availability only and not by language, so a
			// new link in any language turns the icon on.
			foreach (GUIControl.TutorialLink t in tutorialLinks.Links)
			{
				if (!t.IsAvailable())
				{
					continue;
				}

				if (t.IsNew(lastOpeninig))
				{
					found = true;
					break;
				}
			}
		}

        NewLinksIcon.SetActiveWithTest(found);
    }

	void SetLastOpeninigTime()
	{
		DateTime lastOpeninig = DateTime.UtcNow;
		// Stored as a JSON string that GetLastOpeninigTime reads back; TutorialsGUI uses the same
		// key.
		string str = JsonConvert.SerializeObject(lastOpeninig);
		PlayerPrefs.SetString(TutorialLastOpeninigTime, str);
	}

	DateTime GetLastOpeninigTime()
	{
		string str = PlayerPrefs.GetString(TutorialLastOpeninigTime, string.Empty);
		// With nothing saved, default(DateTime), the earliest possible time, is returned.
		DateTime lastOpeninig = str == string.Empty ? default(DateTime) : JsonConvert.DeserializeObject<DateTime>(str);
		return lastOpeninig;
	}
}
