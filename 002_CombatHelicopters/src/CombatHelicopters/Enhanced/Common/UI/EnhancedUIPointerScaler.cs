/*
 * A hover effect. On pointer enter, Target eases toward SuperScale and SuperInfo fades in; on
 * exit, Target eases back to NormalScale and SuperInfo fades out. _scaleWorker holds the
 * ScaleWorker coroutine from the most recent event or enable. Each pointer event stops it before
 * starting a new one, so two directions never fight.
 */
using System.Collections;
using JEM.Unity.UI.Animation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CombatHelicopters.Enhanced.Common.UI
{
    public sealed class EnhancedUIPointerScaler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public RectTransform Target;
        public UIFadeAnimation SuperInfo;
        
        public float ScaleTranslationSpeed = 10.0f;
        
        public Vector3 NormalScale = Vector3.one;
        public Vector3 SuperScale = Vector3.one;

        private Coroutine _scaleWorker;

        private void OnEnable()
        {
            // When enabled with nothing running, the scale eases back to normal and SuperInfo is
            // hidden.
            if (_scaleWorker == null)
            {
                _scaleWorker = StartCoroutine(ScaleWorker(false));
            }
        }

        private void OnDisable()
        {
            if (_scaleWorker != null)
            {
                StopCoroutine(_scaleWorker);
            }

            // Clearing the handle lets the next OnEnable start a worker again.
            _scaleWorker = null;
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (_scaleWorker != null)
            {
                StopCoroutine(_scaleWorker);
            }

            _scaleWorker = StartCoroutine(ScaleWorker(true));
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (_scaleWorker != null)
            {
                StopCoroutine(_scaleWorker);
            }

            _scaleWorker = StartCoroutine(ScaleWorker(false));
        }
        
        private IEnumerator ScaleWorker(bool super)
        {
            if (SuperInfo != null)
            {
                // The info panel switches at the start of the scale animation, not at the end.
                SuperInfo.SetActive(super, false);
            }

            Vector3 scale = super ? SuperScale : NormalScale;
            
            // For example, at 60 fps with speed 10 each frame covers about one sixth of the
            // remaining gap, until the scale is within 0.001 of the target.
            while (Vector3.Distance(Target.localScale, scale) > 0.001f)
            {
                float t = Time.deltaTime * ScaleTranslationSpeed;
                Target.localScale = Vector3.Lerp(Target.localScale, scale, t);
                yield return new WaitForEndOfFrame();
            }

            // Snaps to the exact target once the scale is close enough.
            Target.localScale = scale;
            yield return new WaitForEndOfFrame();
            // Clearing the handle tells OnEnable that no worker is running.
            _scaleWorker = null;
        }
    }
}
