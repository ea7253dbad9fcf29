/*
 * Shows the assigned fade panel while the pointer is over this object and hides it when the
 * pointer leaves, using the event-system enter and exit callbacks.
 */
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CombatHelicopters.Enhanced.Common.UI
{
    public class EnhancedUIPointerEnter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UIFadeAnimation Panel;

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            Panel.SetActive(true, false);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            Panel.SetActive(false, false);
        }
    }
}
