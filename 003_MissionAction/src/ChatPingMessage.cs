/*
 * Pooled chat line that shows a localized tag with its arguments and returns itself to the pool
 * DestroyTime seconds after each enable, 60 by default.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GUILocalizeText))]
public class ChatPingMessage : ModernBehaviour {

    private GUILocalizeText Text;
    [SerializeField]
    private float DestroyTime = 60;

    void Awake()
    {
        Text = GetComponent<GUILocalizeText>();
    }

    void OnEnable()
    {
        Invoke("RecycleMessage", DestroyTime);
    }

    public void SetMessage(string tag, params object[] args)
    {
        Text.SetTag(tag, args);
    }

    private void RecycleMessage()
    {
        gameObject.Recycle();
    }
}
