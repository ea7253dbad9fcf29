/*
 * A ScrollRect whose drag handlers do nothing, so pointer drags never scroll it; code, scrollbars
 * and the wheel still can.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UndraggableScrollRect : ScrollRect
{
	public override void OnBeginDrag (PointerEventData eventData)
	{
	}
	
	public override void OnDrag (PointerEventData eventData)
	{
	}
	
	public override void OnEndDrag (PointerEventData eventData)
	{
	}
}
