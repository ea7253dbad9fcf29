/*
 * Shows the ProgressManager's current points count in a Text. It sets the value once at Start and
 * then follows every PointsCountUpdated event.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CurrentPointsCount : MonoBehaviour
{
    private Text Label;

    private void Refresh(int value)
    {
        Label.text = value.ToString();
    }

    void Awake()
    {
        // Fetched in Awake so Label exists before Start's first Refresh.
        Label = GetComponent<Text>();
    }

    void Start()
    {
        Singleton<ProgressManager>.Instance.PointsCountUpdated.AddListener(Refresh);
        Refresh(Singleton<ProgressManager>.Instance.CurrentPointsCount);
    }

    private void OnDestroy()
    {
        // Unsubscribes only when Singleton<ProgressManager>.Exists(false) reports the manager
        // present.
        if (Singleton<ProgressManager>.Exists(false))
        {
            Singleton<ProgressManager>.Instance.PointsCountUpdated.RemoveListener(Refresh);
        }
    }
}
