/*
 * Each time the panel is enabled, it destroys every child under tutorialLinksRoot and records the
 * current UTC time in the settings store under a fixed key. GetLastOpeninigTime reads that value
 * back as a DateTime. NewLinksIcon is hidden once, in Awake.
 */
using System;
using CombatHelicopters.Enhanced.GUI.Lobby;
using Newtonsoft.Json;
using UnityEngine;

namespace CombatHelicopters.GUI
{
  public class TutorialGUI : MonoBehaviour
  {
    private const string TutorialLastOpeninigTime = "Tutorial.LastOpeninigTime";

    public Transform tutorialLinksRoot;
    public GameObject tutorialLinkPrefab;
    
    [SerializeField]
    private GameObject NewLinksIcon;

    private void Awake()
    {
      NewLinksIcon.SetActive(false);
    }

    private void OnEnable()
    {
      UpdateTutorialLinksList();
      SetLastOpeninigTime();
      CheckForNewLinks();
    }

    private void UpdateTutorialLinksList()
    {
      ClearChildren(tutorialLinksRoot);
    }

    private void ClearChildren(Transform from)
    {
      // Walking from the last index down visits each child once; Destroy only takes effect at the
      // end of the frame.
      for (int i = from.childCount - 1; i >= 0; i--)
      {
        Destroy(from.GetChild(i).gameObject);
      }
    }

    private void CheckForNewLinks()
    {
    }

    private void SetLastOpeninigTime()
    {
      // Newtonsoft writes the DateTime as a quoted ISO 8601 string, which GetLastOpeninigTime
      // parses back.
      string serialized = JsonConvert.SerializeObject(DateTime.UtcNow);
      EnhancedSettings.SettingsWorker.SetString(TutorialLastOpeninigTime, serialized);
    }

    private DateTime GetLastOpeninigTime()
    {
      string serialized = EnhancedSettings.SettingsWorker.GetString(TutorialLastOpeninigTime, string.Empty);

      if (serialized != string.Empty)
      {
        return JsonConvert.DeserializeObject<DateTime>(serialized);
      }
      else
      {
        // When nothing was stored, the result is DateTime.MinValue.
        return default(DateTime);
      }
    }
  }
}
