/*
 * Screen-space arrow that turns toward a world target relative to the main camera. It is hidden
 * when the target is nearly straight ahead or nearly behind. Its length grows with the angle away
 * from the view direction. The LifeTime component, through the Time property, controls how long it
 * lives.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LifeTime))]
public class Pointer : MonoBehaviour
{
    [SerializeField]
    private Transform Target;
    [SerializeField]
    private Image Icon;
    [SerializeField]
    private RectTransform IconRectTransform;
    /// <summary>
    /// Raises the angle origin above the camera by this distance along the camera's up axis.
    /// </summary>
    [SerializeField]
    private float CameraOffset = 6f;
    [SerializeField]
    private float StartThreshold = 6f;
    [SerializeField]
    private float FinishThreshold = 30f;

    private RectTransform RectTransform;
    private LifeTime LifeTime;

    public float Time
    {
        get { return LifeTime.Time; }
        set { LifeTime.Time = value; }
    }

    public void SetTarget(Transform target)
    {
        SetTarget(target, Color.white);
    }

    public void SetTarget(Transform target, Color color)
    {
        Target = target;
        Icon.color = color;
    }

    private void UpdatePosition()
    {
        if (Target != null)
        {
            var parentPosition = Camera.main.transform;
            var origin = parentPosition.position + parentPosition.up * CameraOffset;
            var targetDirection = (Target.position - origin).normalized;
            var parentDirection = parentPosition.forward.normalized;
            // Angle between the view direction and the target direction, from 0 when dead ahead to
            // 180 when directly behind.
            var rotationAngle = Vector3.Angle(targetDirection, parentDirection);

            if (rotationAngle < StartThreshold)
            {
                IconRectTransform.gameObject.SetActiveWithTest(false);
            }
            else if (rotationAngle < 180f - FinishThreshold)
            {
                var direction = Vector3.ProjectOnPlane(targetDirection, parentDirection);
                var zRotationAngle = Vector3.Angle(parentPosition.up, direction);
                // The sign of this product tells whether the target lies clockwise or
                // counterclockwise from the camera's up axis.
                var crossProduct = Vector3.Dot(parentPosition.forward, Vector3.Cross(parentPosition.up, direction));
                if (crossProduct < 0) { zRotationAngle = -zRotationAngle; }
                RectTransform.rotation = Quaternion.Euler(0, 0, zRotationAngle);
                var scale = IconRectTransform.localScale;
                // With the defaults, an angle of 60 gives (60 - 6) / (360 - 30 - 6) = 54 / 324,
                // about 0.17.
                scale.y = (rotationAngle - StartThreshold) / (360f - FinishThreshold - StartThreshold);
                IconRectTransform.localScale = scale;
                IconRectTransform.gameObject.SetActiveWithTest(true);
            }
            else
            {
                IconRectTransform.gameObject.SetActiveWithTest(false);
            }
        }
        else
        {
            IconRectTransform.gameObject.SetActiveWithTest(false);
        }
    }

    private void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
        LifeTime = GetComponent<LifeTime>();
    }

    private void Update()
    {
        UpdatePosition();
    }
}
