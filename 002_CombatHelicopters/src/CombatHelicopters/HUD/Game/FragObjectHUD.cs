/*
 * Shows a HUD text entry fully opaque for ShowTime seconds after each enable, then fades its
 * CanvasGroup over FadeTime seconds and calls Recycle on its GameObject once it is transparent.
 */
using UnityEngine;

using TMPro;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HeliborneCommon.Utils;


namespace CombatHelicopters.HUD.Game
{
    public class FragObjectHUD : ModernBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI Text;

        [SerializeField, Space(10)]
        private float ShowTime = 7;
        [SerializeField]
        private float FadeTime = 1;

        private CanvasGroup _canvasGroup;
        private float _fadeStartTime;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            // Reset on every enable, so a re-enabled object restarts its full timer.
            _fadeStartTime = Time.time + ShowTime;

            _canvasGroup.alpha = 1;
        }
        private void Update()
        {
            float fadeProgressTime = Time.time - _fadeStartTime;
            if (fadeProgressTime > 0)
            {
                // With ShowTime 7 and FadeTime 1, alpha is 0.5 at 7.5 s and reaches 0 at 8 s,
                // which triggers Recycle.
                float alpha = 1 - fadeProgressTime / FadeTime;

                _canvasGroup.alpha = alpha;

                if (alpha <= 0)
                    gameObject.Recycle();
            }
        }

        public void SetText(string text)
        {
            Text.text = text;
        }
    }
}
