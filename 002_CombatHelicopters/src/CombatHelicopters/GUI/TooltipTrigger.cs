/*
 * Shows the shared tooltip with this object's text when the pointer enters or the object is
 * selected, and hides it on pointer exit or deselect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CombatHelicopters.GUI
{
public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
    ISelectHandler, IDeselectHandler
{
  public string text;

  public void OnPointerEnter(PointerEventData eventData)
  {
    // Places the tooltip 18 units below the pointer's screen position.
    StartHover(new Vector3(eventData.position.x, eventData.position.y - 18, 0));
  }

  public void OnSelect(BaseEventData eventData)
  {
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
}
