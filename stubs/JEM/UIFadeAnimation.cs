// Stand-in for JEM's UIFadeAnimation (JEM.Unity.UI.Animation): fades a CanvasGroup's alpha in the frame loop.
using UnityEngine;

namespace JEM.Unity.UI.Animation
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIFadeAnimation : MonoBehaviour
    {
        /// <summary>Alpha change per second.</summary>
        private const float FadeSpeed = 6f;

        private CanvasGroup canvasGroup;
        private bool? isActive;
        private bool deactivateWhenHidden = true;

        /// <summary>The state last asked for; before any call, whether the object is shown.</summary>
        public bool IsActive => isActive ?? gameObject.activeInHierarchy;

        private CanvasGroup Group
        {
            get
            {
                if (canvasGroup == null)
                    canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
                return canvasGroup;
            }
        }

        /// <summary>
        /// Fades in or out. forced (or instant) jumps to the end at once; deactivate (and enablePanel)
        /// turn the GameObject off once it is hidden.
        /// </summary>
        public void SetActive(bool activeState, bool forced = false, bool deactivate = true, bool instant = false, bool enablePanel = true)
        {
            isActive = activeState;
            deactivateWhenHidden = deactivate && enablePanel;
            if (activeState)
                gameObject.SetActive(true);
            if (forced || instant)
            {
                Group.alpha = activeState ? 1f : 0f;
                HideWhenFaded();
            }
        }

        private void Update()
        {
            if (isActive == null) return;
            var target = isActive.Value ? 1f : 0f;
            Group.alpha = Mathf.MoveTowards(Group.alpha, target, FadeSpeed * Time.unscaledDeltaTime);
            HideWhenFaded();
        }

        private void HideWhenFaded()
        {
            if (isActive == false && deactivateWhenHidden && Group.alpha <= 0f)
                gameObject.SetActive(false);
        }
    }
}
