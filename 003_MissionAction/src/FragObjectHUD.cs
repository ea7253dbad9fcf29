/*
 * A pooled feed line that stays fully visible for ShowTime seconds after being enabled, fades out
 * linearly over FadeTime, then recycles itself to the pool.
 */
using Pooling.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class FragObjectHUD : ModernBehaviour 
{
    [SerializeField] private Text Text = null;

    private CanvasGroup CanvasGroup = null;
    private float FadeStartTime = 0f;

    [Space(10)]
    [SerializeField] private float ShowTime = 7f;
    [SerializeField] private float FadeTime = 1f;

    private void Awake()
    {
        CanvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        // Reset on every enable, so a reused instance restarts its timer at full opacity.
        FadeStartTime = Time.time + ShowTime;
        CanvasGroup.alpha = 1f;
    }

    private void Update()
    {
        float dif = Time.time - FadeStartTime;

        if(dif > 0f)
        {
            // Example with the defaults: enabled at 0, alpha is 0.5 at 7.5 seconds and the object
            // is recycled at 8.
            float alpha = 1f - dif / FadeTime;
            CanvasGroup.alpha = alpha;

            if(alpha <= 0f)
            {
                gameObject.Recycle();
            }
        }
    }

    public void SetText(string text)
    {
        Text.text = text;
    }
}
