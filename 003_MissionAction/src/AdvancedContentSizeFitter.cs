/*
 * Exposes ContentSizeFitter's protected SetDirty so outside code can queue a layout rebuild.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AdvancedContentSizeFitter : ContentSizeFitter
{
    public void MarkForRefresh()
    {
        this.SetDirty();
    }
}
