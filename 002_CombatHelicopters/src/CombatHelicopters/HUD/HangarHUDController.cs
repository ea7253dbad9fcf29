using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine.EventSystems;

namespace CombatHelicopters.HUD
{
/// <summary>
/// Handles drag and scroll events so they are consumed here and do nothing.
/// </summary>
public class HangarHUDController : ModernBehaviour, IDragHandler, IScrollHandler
{
    public void OnDrag(PointerEventData data)
    {
        // ignore this. We break the engine touchscreen input to implement
        // our own touchscreen input.
    }

    public void OnScroll(PointerEventData data)
    {
        // see OnDrag
    }
}
}
