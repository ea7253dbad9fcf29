/*
 * Forwards the EventSystem's pointer enter, click and exit callbacks on this object to three
 * UnityEvents set in the Inspector, passing the PointerEventData along. Click fires only when
 * press and release land on the same object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;

public class PointerEvents : ModernBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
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

/// <summary>
/// A non-generic subclass, so Unity can serialize the event and show it in the Inspector.
/// </summary>
[System.Serializable]
public class PointerDataEvent : UnityEngine.Events.UnityEvent<PointerEventData>{}
