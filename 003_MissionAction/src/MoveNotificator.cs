/*
 * Fires PositionWasChanged with its transform on any frame where the position differs from the
 * last one seen.
 */
using UnityEngine;
using UnityEngine.Events;

public class MoveNotificator : MonoBehaviour
{
    [System.Serializable]
    public class PositionWasChangedEvent : UnityEvent<Transform>
    {
    }
    public PositionWasChangedEvent PositionWasChanged = new PositionWasChangedEvent();

    private Transform CachedTransform;
    private Vector3 PreviousPosition;

    private void Awake()
    {
        CachedTransform = transform;
    }

    // Update is called once per frame
    void Update()
    {
        // PreviousPosition starts at zero, so an object away from the origin reports once on its
        // first frame.
        if (PreviousPosition != CachedTransform.position)
        {
            PreviousPosition = CachedTransform.position;
            PositionWasChanged.Invoke (CachedTransform);
        }
    }
}
