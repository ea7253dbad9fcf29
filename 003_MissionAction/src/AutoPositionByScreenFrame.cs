/*
 * Keeps this rect beside the Traget rect while holding it inside the screen. Start, Refresh and
 * OnRectTransformDimensionsChange each start at most one coroutine at a time. The coroutine waits
 * a frame and then reads the world corners. It flips the vertical pivot so the rect opens upward
 * or downward. It adjusts a horizontal Offset that is kept between runs, then places the rect at
 * the corner of Traget opposite its pivot.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class AutoPositionByScreenFrame : MonoBehaviour
{
    public RectTransform Traget;

    /// <summary>
    /// Cached in Start, so Refresh must not run before Start.
    /// </summary>
    private RectTransform RectTransform;
    private Vector3[] Corners = new Vector3[4];
    /// <summary>
    /// Horizontal shift that builds up across refreshes and relaxes back toward zero once the rect
    /// is clear of the screen edges.
    /// </summary>
    private Vector3 Offset = Vector3.zero;
    private Coroutine RefreshCoroutineHolder;

    public void Refresh()
    {
        // While a refresh is pending, further requests are dropped; the pending run reads the
        // latest layout anyway.
        if (RefreshCoroutineHolder == null)
        {
            RefreshCoroutineHolder = StartCoroutine(RefreshCoroutine());
        }
    }

    private System.Collections.IEnumerator RefreshCoroutine()
    {
        // Waits one frame before measuring, so the corners reflect layout changes made in the
        // frame Refresh was called from.
        yield return null;

        RectTransform.GetWorldCorners(Corners);
        Vector2 pivot = RectTransform.pivot;

        // Corners[0] is bottom-left and Corners[2] is top-right in the GetWorldCorners order.
        Vector3 minCorner = Corners[0];
        Vector3 maxCorner = Corners[2];

        // If the bottom edge is below the screen, pivot y 0 makes the rect open upward from the
        // top of Traget; if the top edge is above the screen, pivot y 1 makes it hang downward.
        if (minCorner.y < 0)
        {
            pivot.y = 0;
            RectTransform.pivot = pivot;
        }
        else if (Screen.height < maxCorner.y)
        {
            pivot.y = 1;
            RectTransform.pivot = pivot;
        }

        if (minCorner.x < 0)
        {
            // Example: left edge at -20 adds 21, so the edge lands one unit inside.
            Offset.x += 1 - minCorner.x;
        }
        else if (1 < Offset.x)
        {
            // When the rect is back inside with a leftover positive shift, the shift is cut by the
            // free space on the left but never taken below zero.
            Offset.x -= Mathf.Min(minCorner.x, Offset.x);
        }

        if (Screen.width < maxCorner.x)
        {
            // Example: width 1024 and right edge 1030 add 1024 - 1030 - 1 = -7.
            Offset.x += Screen.width - maxCorner.x - 1;
        }
        else if (Offset.x < -1)
        {
            Offset.x -= Mathf.Max(maxCorner.x - Screen.width, Offset.x);
        }

        Vector2 min = Traget.rect.min;
        Vector2 max = Traget.rect.max;
        // Uses 1 - pivot, so with pivot (0, 0) the point is Traget's top-right corner and the rect
        // extends away from Traget.
        Vector3 p = new Vector3(min.x + (max.x - min.x) * (1 - pivot.x), min.y + (max.y - min.y) * (1 - pivot.y), 0);
        RectTransform.position = Traget.TransformPoint(p) + Offset;
        // Cleared only at the end, so Refresh calls made during the wait do not start a second
        // run.
        RefreshCoroutineHolder = null;
    }

    void Start()
    {
        RectTransform = GetComponent<RectTransform>();
        RectTransform.position = Traget.position;
        Refresh();
    }

    void OnRectTransformDimensionsChange()
    {
        Refresh();
    }

    void OnDisable()
    {
        // Unity stops coroutines when the object is deactivated, so the holder is cleared to let a
        // later Refresh start a new one.
        RefreshCoroutineHolder = null;
    }
}
