/*
 * Forwards drags and scroll-wheel input received by this UI element to the aerodrome camera
 * singleton, passing the drag's pixel delta to MoveCamera and the scroll delta to ZoomCamera.
 */
using CombatHelicopters.Enhanced.Aerodrome;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.EventSystems;

#pragma warning disable IDE1006
// ReSharper disable once InconsistentNaming

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
	public sealed class EnhancedGUICameraMovement : MonoBehaviour, IDragHandler, IScrollHandler
	{
		void IDragHandler.OnDrag(PointerEventData eventData)
		{
			EnhancedAerodromeCamera.GetInstance().MoveCamera(eventData.delta);
		}

		void IScrollHandler.OnScroll(PointerEventData eventData)
		{
			EnhancedAerodromeCamera.GetInstance().ZoomCamera(eventData.scrollDelta);
		}
	}
}
