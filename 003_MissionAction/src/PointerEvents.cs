/*
 * Forwards the EventSystem's pointer enter, click and exit callbacks to inspector-assigned events,
 * passing the pointer data through unchanged. The object needs a raycast target, so that the
 * EventSystem calls these handlers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PointerEvents : ModernBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public PointerDataEvent PointerEnter;
    public PointerDataEvent PointerClick;
    public PointerDataEvent PointerExit;

    public void OnPointerEnter(PointerEventData eventData)
    {
        PointerEnter.Invoke(eventData);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PointerClick.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PointerExit.Invoke(eventData);
    }
}
