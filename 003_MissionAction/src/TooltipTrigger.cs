/*
 * Shows the shared tooltip with this object's text when the object is pointed at or selected, and
 * hides it on pointer exit or deselect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
	public string text;

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Places the tooltip 18 units below the pointer position.
		StartHover(new Vector3(eventData.position.x, eventData.position.y - 18, 0));
	}

	public void OnSelect(BaseEventData eventData)
	{
		// Selection carries no pointer position, so the object's own position is used.
		StartHover(transform.position);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		StopHover();
	}

	public void OnDeselect(BaseEventData eventData)
	{
		StopHover();
	}

	private void StartHover(Vector3 position)
	{
		TooltipView.Instance.ShowTooltip(text, position);
	}

	private void StopHover()
	{
		TooltipView.Instance.HideTooltip();
	}
}
