/*
 * A ContentSizeFitter that, whenever its rect changes size while active in the hierarchy, waits
 * one frame and then marks its RectTransform for a layout rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MyContentSizeFitter : ContentSizeFitter
{
    RectTransform RectTransform;

    IEnumerator Refresh()
    {
        // The rebuild is requested on the next frame rather than inside the size-change callback.
        yield return null;
        LayoutRebuilder.MarkLayoutForRebuild(RectTransform);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Unity cannot start a coroutine on an object that is inactive in the hierarchy, so
        // inactive objects are skipped.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(Refresh());
        }
    }

    new void Awake()
    {
        base.Awake();
        RectTransform = GetComponent<RectTransform>();
    }
}
