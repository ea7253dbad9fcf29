/*
 * Fills Text elements in order from localization keys: element i is activated and shows the
 * localized text for key i, while an empty key hides it. Elements beyond the number of keys are
 * hidden. A null element is logged and skipped in both passes.
 */
using UnityEngine;
using CombatHelicopters.HUD;

public class Texts : MonoBehaviour
{
    public UnityEngine.UI.Text[] Elements;

    //---------------------------------------------------------------------
    public void SetTexts(string[] localizationIDs)
    {
        int elementCount = Elements.N();
        // If elementCount is 4 and the key count is 2, elements 0 and 1 are filled here and the
        // second loop hides 2 and 3.
        int filledCount = Mathf.Min(elementCount, localizationIDs.N());
        for (int i = 0; i < filledCount; ++i)
        {
            var element = Elements[i];
            if (element != null)
            {
                // A null or empty key hides the element instead of showing a blank line.
                if (string.IsNullOrEmpty(localizationIDs[i]))
                {
                    element.gameObject.SetActive(false);
                }
                else
                {
                    var locText = Localization.Get(localizationIDs[i]);
                    element.text = locText;
                    element.gameObject.SetActive(true);
                }
            }
            else
            {
                Debug.LogErrorFormat("Texts.SetTexts Elements#{0} is null", i);
            }
        }
        // Leftover elements with no matching key are hidden.
        for (int i = filledCount; i < elementCount; ++i)
        {
            var element = Elements[i];
            if (element != null)
            {
                element.gameObject.SetActive(false);
            }
            else
            {
                Debug.LogErrorFormat("Texts.SetTexts Elements#{0} is null", i);
            }
        }
    }
    //---------------------------------------------------------------------
}
