/*
 * ScrollRect whose empty drag handlers ignore pointer drags, so dragging never moves the content.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UndraggableScrollRect : ScrollRect
{
    public override void OnBeginDrag(PointerEventData eventData)
    {
    }

    public override void OnDrag(PointerEventData eventData)
    {
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
    }
}
