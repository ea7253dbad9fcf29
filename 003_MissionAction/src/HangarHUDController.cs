/*
 * Sends pointer drag and scroll deltas to AerodromeCameraSwitcher to move and zoom the hangar
 * camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HangarHUDController : ModernBehaviour, IDragHandler, IScrollHandler
{
	public void OnDrag(PointerEventData data)
	{
		AerodromeCameraSwitcher.Instance.MoveCamera(data.delta);
	}

	public void OnScroll(PointerEventData data)
	{
		AerodromeCameraSwitcher.Instance.ZoomCamera(data.scrollDelta);
	}
}
