/*
 * Draws an arrow that turns around the screen axis toward Target and grows as the target moves
 * away from the view direction. It hides when the target is near the view centre, nearly behind
 * the camera, or missing. Its lifetime is read and set through the required LifeTime component.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LifeTime))]
public class Pointer : MonoBehaviour
{
	[SerializeField]
	private float CameraOffset = 6f;

	[SerializeField]
	private float StartThreshold = 6f;

	[SerializeField]
	private float FinishThreshold = 30f;

	[SerializeField]
	private Transform Target;

	[SerializeField]
	private Image Icon;

	[SerializeField]
	private RectTransform IconRectTransform;

	private RectTransform RectTransform;

	private LifeTime LifeTime;

	public float Time
	{
		get { return this.LifeTime.Time; }
		set { this.LifeTime.Time = value; }
	}

	public void SetTarget(Transform target)
	{
		this.SetTarget(target, Color.white);
	}

	public void SetTarget(Transform target, Color color)
	{
		this.Target = target;
		Icon.color = color;
	}

	private void UpdatePosition()
	{
		if (this.Target != null)
		{
			var camera_transform = Camera.main.transform;
			// Angles are measured from a point CameraOffset units along the camera's up vector,
			// not from the camera itself.
			var camera_position = camera_transform.position + camera_transform.up*this.CameraOffset;
			var forward = (this.Target.position - camera_position).normalized;
			var direction = camera_transform.forward.normalized;
			var angle = Vector3.Angle(forward, direction);

			// With thresholds 6 and 30: below 6 degrees the arrow hides, from 6 to under 150 it
			// shows, and from 150 on it hides again.
			if (angle < this.StartThreshold)
			{
				this.IconRectTransform.gameObject.SetActive(false);
			}
			else if (angle < (180.0f - this.FinishThreshold))
			{
				var normal = camera_transform.up;
				var actual_forward = Vector3.ProjectOnPlane(forward, direction);
				// Vector3.Angle is unsigned, from 0 to 180. The cross-product test flips it
				// negative on one side, giving a full turn around the screen.
				var actual_angle = Vector3.Angle(normal, actual_forward);
				if (Vector3.Dot(camera_transform.forward, Vector3.Cross(normal, actual_forward)) < 0.0f)
					actual_angle = -actual_angle;

				this.RectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, actual_angle);

				var icon_scale = this.IconRectTransform.localScale;
				// Example with thresholds 6 and 30: at 90 degrees the scale is 84/324 ≈ 0.26. It
				// reaches about 0.44 just before the hiding point at 150.
				icon_scale.y = (angle - this.StartThreshold)/(360.0f - this.FinishThreshold - this.StartThreshold);
				this.IconRectTransform.localScale = icon_scale;

				this.IconRectTransform.gameObject.SetActive(true);
			}
			else
			{
				this.IconRectTransform.gameObject.SetActive(false);
			}

		}
		else
		{
			// With no target, the arrow is hidden.
			this.IconRectTransform.gameObject.SetActive(false);
		}
	}

	private void Awake()
	{
		this.RectTransform = GetComponent<RectTransform>();
		this.LifeTime = GetComponent<LifeTime>();
	}

	private void Update()
	{
		this.UpdatePosition();
	}
}
