/*
 * Keeps this RectTransform attached to a corner of the Traget rect while keeping it inside the
 * screen. When the rect crosses the top or bottom edge, it flips its vertical pivot. It builds a
 * horizontal Offset that pushes it back from the left or right edge. It then places itself at the
 * Traget corner opposite its pivot. Start and any size change call Refresh, which runs at most one
 * pending coroutine. That coroutine does the work one frame later.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class AutoPositionByScreenFrame : MonoBehaviour
{
	public RectTransform Traget;
	private RectTransform RectTransform;
	private Coroutine RefreshCoroutineHolder;
	private Vector3[] Corners = new Vector3[4];
	private Vector3 Offset = Vector3.zero;

	public void Refresh()
	{
		if (RefreshCoroutineHolder != null)
			return;
		RefreshCoroutineHolder = this.StartCoroutine(RefreshCoroutine());
	}

	private IEnumerator RefreshCoroutine()
	{
		// Holding RefreshCoroutineHolder until this point merges repeated Refresh calls in one
		// frame into a single pass.
		yield return null;

		RectTransform.GetWorldCorners(Corners);

		Vector2 pivot = RectTransform.pivot;

		Vector3 bl = Corners[0];
		Vector3 tr = Corners[2];

		if (bl.y < 0.0f)
		{
			pivot.y = 0.0f;
			RectTransform.pivot = pivot;
		}
		else if (Screen.height < tr.y)
		{
			pivot.y = 1.0f;
			RectTransform.pivot = pivot;
		}

		// Left-edge example: bl.x = -5 adds 6 to Offset.x, so the left edge lands one unit inside
		// the screen. Once the rect no longer crosses the edge, a positive Offset is given back,
		// but never more than the current gap bl.x.
		if (bl.x < 0.0f)
			Offset.x += 1.0f - bl.x;
		else if (1.0f < Offset.x)
			Offset.x -= Mathf.Min(bl.x, Offset.x);

		// This mirrors the left edge: crossing the right side subtracts the overrun plus one, and
		// a negative Offset is reduced once there is room.
		if (Screen.width < tr.x)
			Offset.x += Screen.width - tr.x - 1.0f;
		else if (Offset.x < -1.0f)
			Offset.x -= Mathf.Max(tr.x - Screen.width, Offset.x);

		Vector2 min = Traget.rect.min;
		Vector2 max = Traget.rect.max;

		// The 1 - pivot terms choose the opposite corner. With pivot.y = 0 (bottom), y uses max.y,
		// so the rect sits on Traget's top edge. With pivot.y = 1, it hangs from min.y.
		var abs_cursor = new Vector3(min.x + (max.x - min.x) * (1.0f - pivot.x),
		                             min.y + (max.y - min.y) * (1.0f - pivot.y),
		                             0.0f);

		RectTransform.position = Traget.TransformPoint(abs_cursor) + Offset;
		RefreshCoroutineHolder = null;
	}

	private void Start()
	{
		RectTransform = GetComponent<RectTransform>();
		RectTransform.position = Traget.position;
		this.Refresh();
	}

	private void OnRectTransformDimensionsChange()
	{
		this.Refresh();
	}

	private void OnDisable()
	{
		// Deactivating the object stops its coroutines. A holder left set here would block every
		// later Refresh.
		RefreshCoroutineHolder = null;
	}
}
