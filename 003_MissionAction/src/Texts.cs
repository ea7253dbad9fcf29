/*
 * Fills a fixed set of Text elements from localization IDs in order; an element is shown only when
 * it gets a non-empty ID, and every element past the supplied IDs is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class Texts : MonoBehaviour
{
    public Text[] Elements;

    public void SetTexts(string[] localizationIDs)
    {
        int elementsCount = Elements.N();
        // If these values are 3 and 2, elements 0 and 1 get texts here and element 2 is hidden by
        // the second loop.
        int textsCount = Mathf.Min(elementsCount, localizationIDs.N());

        for (int i = 0; i < textsCount; ++i)
        {
            Text elem = Elements[i];
            if (elem != null)
            {
                string localizationID = localizationIDs[i];
                // A null or empty ID hides its element instead of showing blank text.
                if (string.IsNullOrEmpty(localizationID))
                {
                    elem.gameObject.SetActiveWithTest(false);
                }
                else
                {
                    string text = Localization.Get(localizationIDs[i]);
                    elem.text = text;
                    elem.gameObject.SetActiveWithTest(true);
                }
            }
            else
            {
                // A null element is logged and skipped; the rest are still processed.
                Debug.LogErrorFormat("Texts.SetTexts Elements#{0} is null", i);
            }
        }

        for (int i = textsCount; i < elementsCount; ++i)
        {
            Text elem = Elements[i];
            if (elem != null)
            {
                elem.gameObject.SetActiveWithTest(false);
            }
            else
            {
                Debug.LogErrorFormat("Texts.SetTexts Elements#{0} is null", i);
            }
        }
    }
}
