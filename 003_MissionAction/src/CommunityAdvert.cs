/*
 * Each time this component is enabled, it shows every button panel whose language list contains
 * the current localization language and hides the others. The match ignores case. If no entry
 * matches, the whole advert panel is hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.HUD;

public class CommunityAdvert : MonoBehaviour
{
    [System.Serializable]
    public class LanguageButtons
    {
        public List<string> lang;
        public GameObject buttonPanel;
    }

    public GameObject panel;
    public List<LanguageButtons> langButtons;

    private void OnEnable()
    {
        bool isFound = false;
        if (langButtons != null)
        {
            string lang = Localization.CurrentLanguage;
            foreach (LanguageButtons bl in langButtons)
                if (bl.lang.Exists(l => l.ToLower().Equals(lang.ToLower())))
                {
                    bl.buttonPanel.SetActiveWithTest(true);
                    isFound = true;
                }
                else
                {
                    bl.buttonPanel.SetActiveWithTest(false);
                }
        }
        // This is also reached when langButtons is null, which hides the panel.
        if (!isFound)
            panel.SetActiveWithTest(false);
    }
}
