/*
 * Builds the tutorial link list from GUIControl.Instance rather than from a saved copy. OnEnable
 * rebuilds the rows and then records the opening time. The static AreNewLinksExist lets other code
 * check for new links without an instance. This class shares its PlayerPrefs key with TutorialGUI,
 * so opening either panel resets what counts as new for both.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

[Beebyte.Obfuscator.Skip]
public class TutorialsGUI : MonoBehaviour
{
	private const string TutorialLastOpeninigTime = "Tutorial.LastOpeninigTime";

    public Transform tutorialLinksRoot;
	public GameObject tutorialLinkPrefab;

	void OnEnable()
	{
		UpdateTutorialLinksList();
		SetLastOpeninigTime();
	}

	void UpdateTutorialLinksList()
	{
		ClearChildren(tutorialLinksRoot);
		// With no links loaded, the root is only cleared.
		if (GUIControl.Instance.tutorialLinks != null)
		{
			DateTime lastOpeninig = GetLastOpeninigTime();
			foreach (GUIControl.TutorialLink t in GUIControl.Instance.tutorialLinks.Links)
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

	/// <summary>
	/// Returns true at the first link that matches the current language, is available and is new
	/// since the saved opening time; null links give false.
	/// </summary>
	public static bool AreNewLinksExist(GUIControl.TutorialLinks links)
	{
		if (links != null)
		{
			DateTime lastOpeninig = GetLastOpeninigTime();
			foreach (GUIControl.TutorialLink t in links.Links)
			{
				if (t.LangCode != Localization.CurrentLanguage)
				{
					continue;
				}
				if (!t.IsAvailable())
				{
					continue;
				}

				if (t.IsNew(lastOpeninig))
				{
					return true;
				}
			}
		}

		return false;
	}

	private static void SetLastOpeninigTime()
	{
		DateTime lastOpeninig = DateTime.UtcNow;
		string str = JsonConvert.SerializeObject(lastOpeninig);
		PlayerPrefs.SetString(TutorialLastOpeninigTime, str);
	}

	private static DateTime GetLastOpeninigTime()
	{
		string str = PlayerPrefs.GetString(TutorialLastOpeninigTime, string.Empty);
		// A missing key falls back to default(DateTime).
		DateTime lastOpeninig = str == string.Empty ? default(DateTime) : JsonConvert.DeserializeObject<DateTime>(str);
		return lastOpeninig;
	}
}
