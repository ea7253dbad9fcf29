/*
 * Cell for one patch in the list; its button passes the patch it was last given to every
 * subscriber of OnPressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PatchPanelCell: MonoBehaviour
{
    [SerializeField]
    private Text Title;
    [SerializeField]
    private Button ButtonObject;

    private PatchPanel.Patch Patch;

    /// <summary>
    /// Starts as an empty lambda, so invoking it with no subscriber does nothing.
    /// </summary>
    public Action<PatchPanel.Patch> OnPressed = a=>{};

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
        var patch = Patch;
        if (patch == null)
            return;
    }
}
