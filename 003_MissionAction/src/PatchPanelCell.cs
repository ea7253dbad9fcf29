/*
 * List entry for one patch. It shows the patch title in the current language and, when its button
 * is pressed, raises OnPressed with that patch; PatchPanel handles this by opening the full view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PatchPanelCell : MonoBehaviour
{
    [SerializeField]
    Text Title;
    [SerializeField]
    Button ButtonObject;

    PatchPanel.Patch Patch;

    /// <summary>
    /// Starts as an empty delegate, so it can be invoked without a null check.
    /// </summary>
    public Action<PatchPanel.Patch> OnPressed = delegate { };

    public void OnButtonPressed()
    {
        OnPressed(Patch);
    }

    public void SetPatchData(PatchPanel.Patch patchData)
    {
        Patch = patchData;
        UpdateData();
    }

    public void UpdateData()
    {
        // Before SetPatchData has been called there is nothing to show, and the label is left
        // unchanged.
        if (Patch == null)
        {
            return;
        }
        var englishTitle = GUIControl.LocalizationString.LookForText(Patch.Titles, Localization.CurrentLanguage);
        Title.text = englishTitle;
    }
}
