/*
 * Spectator camera driven by keyboard and mouse. Each frame it takes a screenshot on T, locks onto
 * the next helicopter on a left click and releases it on Space, then either flies freely or orbits
 * the locked target. It expects a child offset transform whose own first child holds the camera.
 * Start records their defaults and Dispose restores them before destroying the component. Locking
 * asks the helicopter's ModelBehaviour to carry this transform along, and DropHeli reverses that.
 */
using System;
using UnityEngine;

public class FreeHelicopterCamera : MonoBehaviour
{
	private float rotationSpeed = 75f;

	private float yawSpeed = 1080f;

	private Transform target;

	private Vector3 speed = new Vector3(0f, 0f, 0f);

	private Vector3 acceleration = new Vector3(4f, 3f, 10f);

	private Vector3 speedMax = new Vector3(30f, 15f, 40f);

	private Transform offset;

	private Transform CameraTransform;

	private Vector3 offsetPosDefault;

	private Quaternion offsetRotDefault;

	private Quaternion cameraRotDefault;

	private Quaternion desiredRotation;

	private Transform prevHeli;

	private void Start()
	{
		Cursor.visible = false;
		offset = base.transform.GetChild(0);
		offsetPosDefault = offset.localPosition;
		offsetRotDefault = offset.localRotation;
		// Sets the offset's world position rather than its local one.
		offset.position = new Vector3(0f, 0f, 20f);
		CameraTransform = offset.GetChild(0);
		cameraRotDefault = CameraTransform.localRotation;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.T))
		{
			this.MakeScreenshot();
		}
		if (Input.GetMouseButtonDown(0))
		{
			this.LockNextHeli();
		}
		// Space also raises the camera in FreeFlight, so one press both releases any target and
		// starts climbing.
		if (Input.GetKeyDown(KeyCode.Space))
		{
			this.DropHeli();
		}
		if (target == null)
		{
			this.FreeFlight();
		}
		else
		{
			this.SmoothFollow();
		}
	}

	public void Dispose()
	{
		base.transform.rotation = Quaternion.identity;
		offset.localPosition = offsetPosDefault;
		offset.localRotation = offsetRotDefault;
		CameraTransform.localRotation = cameraRotDefault;
		Destroy(this);
	}

	private void FreeFlight()
	{
		// Horizontal mouse input scaled by rotationSpeed changes yaw, and vertical input scaled by
		// yawSpeed changes pitch. desiredRotation turns at most rotationSpeed*deltaTime degrees
		// per frame. The transform slerps toward it by deltaTime/2.5, about 0.67% per frame at 60
		// fps.
		float y = Input.GetAxis("Mouse X") * this.rotationSpeed * Time.deltaTime;
		float x = -Input.GetAxis("Mouse Y") * this.yawSpeed * Time.deltaTime;
		this.desiredRotation = Quaternion.RotateTowards(this.desiredRotation, Quaternion.Euler(base.transform.eulerAngles.x + x, this.desiredRotation.eulerAngles.y + y, this.desiredRotation.eulerAngles.z), this.rotationSpeed * Time.deltaTime);
		base.transform.rotation = Quaternion.Slerp(base.transform.rotation, this.desiredRotation, Time.deltaTime / 2.5f);
		float z = 0f;
		float x2 = 0f;
		float y2 = 0f;
		// Later checks win: S overrides W, A overrides D, and Space overrides LeftShift.
		if (Input.GetKey(KeyCode.W))
		{
			z = this.speedMax.z;
		}
		if (Input.GetKey(KeyCode.S))
		{
			z = -this.speedMax.z;
		}
		if (Input.GetKey(KeyCode.D))
		{
			x2 = this.speedMax.x;
		}
		if (Input.GetKey(KeyCode.A))
		{
			x2 = -this.speedMax.x;
		}
		if (Input.GetKey(KeyCode.LeftShift))
		{
			y2 = -this.speedMax.y;
		}
		if (Input.GetKey(KeyCode.Space))
		{
			y2 = this.speedMax.y;
		}
		// Each axis ramps toward its target at acceleration units per second. For example, forward
		// speed goes from 0 to 40 in 4 s at 10/s. The movement is applied in local space.
		this.speed.x = Mathf.MoveTowards(this.speed.x, x2, Time.deltaTime * this.acceleration.x);
		this.speed.y = Mathf.MoveTowards(this.speed.y, y2, Time.deltaTime * this.acceleration.y);
		this.speed.z = Mathf.MoveTowards(this.speed.z, z, Time.deltaTime * this.acceleration.z);
		Debug.Log("speed = " + this.speed);
		base.transform.Translate(this.speed * Time.deltaTime);
	}

	private void SmoothFollow()
	{
		if (this.target == null)
		{
			return;
		}
		if (Input.GetMouseButton(1))
		{
			// While the right button is held, the offset orbits the pivot around its right axis
			// and the pivot yaws, at 40 degrees per second per unit of mouse axis.
			this.offset.RotateAround(base.transform.position, base.transform.right, -Input.GetAxis("Mouse Y") * 40f * Time.deltaTime);
			base.transform.rotation = Quaternion.Euler(base.transform.eulerAngles.x, base.transform.eulerAngles.y + Input.GetAxis("Mouse X") * 40f * Time.deltaTime, base.transform.eulerAngles.z);
		}
		float axis = Input.GetAxis("Mouse ScrollWheel");
		if (axis != 0f)
		{
			// Scrolling moves the offset 7 units along its own forward per unit of wheel axis.
			this.offset.Translate(7f * Vector3.forward * axis);
		}
		this.CameraTransform.LookAt(this.target);
	}

	private void LockNextHeli()
	{
		this.prevHeli = this.PickNextHeli(this.prevHeli);
		if (this.prevHeli != null)
		{
			this.target = this.prevHeli;
			this.target.gameObject.GetComponent<ModelBehaviour>().MoveTogether(base.transform);
		}
	}

	/// <summary>
	/// With no current helicopter, returns the first key. Otherwise it returns the key after
	/// current, falls back to the first key when current is last or missing, and returns null when
	/// there are none. The cycle follows the enumeration order of GetHeliTeams keys.
	/// </summary>
	private Transform PickNextHeli(Transform current)
	{
		bool flag = false;
		foreach (Transform transform in HelicopterLoader.GetHeliTeams().Keys)
		{
			if (!(current != null))
			{
				return transform;
			}
			if (transform == current)
			{
				flag = true;
			}
			else if (flag)
			{
				return transform;
			}
		}
		foreach (Transform result in HelicopterLoader.GetHeliTeams().Keys)
		{
			return result;
		}
		return null;
	}

	private void DropHeli()
	{
		// CameraBump is enabled on every Space press, even when nothing is locked.
		this.offset.GetComponent<CameraBump>().enabled = true;
		if (this.target == null)
		{
			return;
		}
		this.target.gameObject.GetComponent<ModelBehaviour>().DontMoveTogether(base.transform);
		this.target = null;
	}

	private void MakeScreenshot()
	{
		// The name uses local time to the second, so two shots taken within one second get the
		// same name.
		string filename = "Heliborne_" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png";
		Application.CaptureScreenshot(filename);
	}
}
