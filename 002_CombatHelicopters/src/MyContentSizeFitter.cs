/*
 * Extends the content size fitter so that each size change of its rect queues a layout rebuild one
 * frame later, but only while the object is active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MyContentSizeFitter : ContentSizeFitter
{
    RectTransform _rectTransform;

    void Awake()
    {
        base.Awake();

        _rectTransform = GetComponent<RectTransform>();
    }


    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        // Unity cannot start a coroutine on an inactive object, hence the check.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(Refresh());            
        }       
    }

    IEnumerator Refresh()
    {
        // Waiting one frame moves the rebuild out of the current layout pass.
        yield return null;

        LayoutRebuilder.MarkLayoutForRebuild(_rectTransform);   
    }
}
