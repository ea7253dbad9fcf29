/*
 * Switches the hangar view between a menu camera and three hangar cameras, and steers the squadron
 * and single-helicopter cameras from input. Initialize fills Activators with the camera object
 * each Screen enables, and it must run before Update reaches the single-helicopter view. A switch
 * can be wrapped in a curtain fade: DoAppearanceCurtain fades the Image in, then FinishSwitch
 * swaps cameras and starts DoVanishCurtain to fade it out. MoveCamera, ZoomCamera and
 * SetSquadronCameraToPosition only change the target rotation and zoom fields, and Update eases
 * the active camera toward them each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JEM.Unity.Extension;
using CombatHelicopters.GUI;
using CombatHelicopters.HUD;

public class AerodromeCameraSwitcher : Singleton<AerodromeCameraSwitcher>
{
	public enum Screen
	{
		Menu,
		Camera1,
		Camera2,
		Camera3
	}

	/// <summary>
	/// Role aliases for Screen values: Camera1 is the squadron view, Camera2 the single helicopter
	/// and Camera3 play, matching the objects Initialize assigns to them.
	/// </summary>
	public const Screen ScreenMenu = Screen.Menu;

	public const Screen ScreenSquadron = Screen.Camera1;

	public const Screen ScreenHelicopter = Screen.Camera2;

	public const Screen ScreenPlay = Screen.Camera3;

	public Camera defaultCamera;

	[SerializeField]
	private Image Curtain;

	[SerializeField]
	private float CurtainTime = 1f;

	/// <summary>
	/// Camera object enabled for each Screen. Only Initialize fills it, so until then it is empty
	/// and SwitchScreen toggles nothing.
	/// </summary>
	private Dictionary<Screen, GameObject> Activators = new Dictionary<Screen, GameObject>();

	private Dictionary<Screen, Camera> Cameras = new Dictionary<Screen, Camera>();

	private Screen CurrentScreenValue;

	/// <summary>
	/// Object SwitchScreen deactivates before it enables the chosen activator. Start and Initialize
	/// both point it at the default camera's object.
	/// </summary>
	private GameObject AerodromeCamera;

	public float cameraRotationSpeed = 180f;

	public float cameraTangageSpeed = 180f;

	public float fromAngleZ = 6.3f;

	public float toAngleZ = -60f;

	private float StartTime;

	public float ZoomSpeed = 10f;

	public float ZoomFactor = 500f;

	public float ZoomMin = -17f;

	/// <summary>
	/// Starts equal to ZoomMin, so the single-view zoom is pinned at -17 until SetZoomMax widens
	/// the range.
	/// </summary>
	private float ZoomMax = -17f;

	public float ZoomMaxDobavka = 1f;

	public float cameraLerpSpeed = 15f;

	/// <summary>
	/// Hides the inherited Instance. It is set only in Start, so it stays null until this component
	/// has started.
	/// </summary>
	public new static AerodromeCameraSwitcher Instance;

	/// <summary>
	/// Target rotations that Update eases the single and squadron cameras toward. Input handlers
	/// write these targets, never the camera transforms.
	/// </summary>
	private Quaternion SingleCameraRotation;

	private Quaternion SquadronCameraRotation;

	/// <summary>
	/// Yaw targets indexed by SetSquadronCameraToPosition; an index outside the array throws.
	/// </summary>
	public float[] SquadronYAngles;

	/// <summary>
	/// For each helicopter, an open yaw range (x, y) in degrees that HelicopterIndexWeLookingAt
	/// tests.
	/// </summary>
	public Vector2[] SquadronHelicopterAngles;

	/// <summary>
	/// Target local z of the single camera's first child. It starts at 0 and is only clamped once
	/// zoom input or SetZoomMax runs.
	/// </summary>
	private float SingleCameraZoom;

	public Screen CurrentScreen
	{
		get
		{
			return CurrentScreenValue;
		}
	}

	public void SwitchToDefault(bool withCurtain = false)
	{
		StartSwitch(Screen.Menu, withCurtain);
	}

	public void SwitchToSquadron(bool withCurtain = true)
	{
		// Seeds the target with the camera's present rotation, so the eased turn in Update starts
		// without a jump.
		SquadronCameraRotation =  HangarDescriptor.Instance.SquadCamera.transform.rotation;
		StartSwitch(Screen.Camera1, withCurtain);
	}

	public void SwitchToSingle(bool withCurtain = true)
	{
		SingleCameraRotation = HangarDescriptor.Instance.SingleCamera.transform.rotation;
		StartSwitch(Screen.Camera2, withCurtain);
	}

	public void SwitchToPlay()
	{
		StartSwitch(Screen.Camera3, true);
	}

	private void StartSwitch(Screen screen, bool withCurtain = true)
	{
		if (withCurtain)
		{
			// FinishSwitch runs only once the curtain is opaque, so the camera swap happens out of
			// sight.
			StartCoroutine(DoAppearanceCurtain(FinishSwitch, screen));
		}
		else
		{
			SwitchScreen(screen);
		}
	}

	private void SwitchScreen(Screen screen)
	{
		if (AerodromeCamera != null)
		{
			AerodromeCamera.gameObject.SetActiveWithTest(false);
		}
		CurrentScreenValue = screen;
		// This loop runs after the deactivation above. When the menu is chosen, the default camera
		// (also the menu activator) therefore ends up enabled.
		foreach (KeyValuePair<Screen, GameObject> activator in Activators)
		{
			activator.Value.SetActiveWithTest(activator.Key == CurrentScreenValue);
		}
	}

	private void FinishSwitch(Screen screen)
	{
		SwitchScreen(screen);
		StartCoroutine(DoVanishCurtain(null, screen));
	}

	private void Start()
	{
		Instance = this;
		AerodromeCamera = defaultCamera.gameObject;
		// Subscribing calls back at once with the current state; OnAerodromeStateChanged is empty,
		// so nothing changes here.
		Singleton<AerodromeInitializator>.Instance.SubscribeOnAerodromeStateChanged(OnAerodromeStateChanged);
		// Starts the curtain transparent, which is the state DoAppearanceCurtain fades up from.
		Curtain.color = Curtain.color.ChangeAlpha(0f);
	}

	public void MoveCamera(Vector2 delta)
	{
		switch (CurrentScreenValue)
		{
		case Screen.Camera1:
			// The target is passed by ref so it is updated in place; the menu and play screens
			// ignore movement.
			ChangeCameraRotation(delta, ref SquadronCameraRotation);
			break;
		case Screen.Camera2:
			ChangeCameraRotation(delta, ref SingleCameraRotation);
			break;
		}
	}

	public void ZoomCamera(Vector2 delta)
	{
		switch (CurrentScreenValue)
		{
		case Screen.Camera2:
		{
			float zoomDelta = delta.y;
			if (zoomDelta != 0f)
			{
				// Example: delta.y 1, ZoomFactor 500 and deltaTime 0.02 move the target by 10
				// units before the clamp.
				SingleCameraZoom = Mathf.Clamp(SingleCameraZoom + zoomDelta * ZoomFactor * Time.deltaTime, ZoomMin, ZoomMax);
			}
			break;
		}
		}
	}

	public void SetZoomMax(float landingRadius)
	{
		// Example with ZoomMin -17 and ZoomMaxDobavka 1: radius 10 gives max(-10, -17) = -10, so
		// ZoomMax is -9. Radius 30 gives -17, so ZoomMax is -16. The sign of landingRadius is
		// ignored.
		float zoomLimit = Mathf.Max(0f - Mathf.Abs(landingRadius), ZoomMin);
		ZoomMax = zoomLimit + ZoomMaxDobavka;
		// Re-clamps the current target so a narrower range takes effect at once.
		SingleCameraZoom = Mathf.Clamp(SingleCameraZoom, ZoomMin, ZoomMax);
	}

	private void ChangeCameraRotation(Vector2 delta, ref Quaternion CameraRotation)
	{
		if (delta.x != 0f || delta.y != 0f)
		{
			// Horizontal input turns yaw and vertical input turns pitch, each scaled per second by
			// its own speed.
			Vector2 rotationDelta = new Vector2(delta.x * cameraRotationSpeed * Time.deltaTime, delta.y * cameraTangageSpeed * Time.deltaTime);
			Vector3 eulerAngles = CameraRotation.eulerAngles;
			float y = eulerAngles.y;
			eulerAngles.y += rotationDelta.x;
			// Maps roll and pitch above 180 degrees into the negative range, so the pitch clamp
			// below sees signed angles.
			if (eulerAngles.z > 180f)
			{
				eulerAngles.z -= 360f;
			}
			if (eulerAngles.x > 180f)
			{
				eulerAngles.x -= 360f;
			}
			// Pitch stays within [toAngleZ, fromAngleZ], by default -60 to 6.3 degrees; yaw has no
			// limit.
			eulerAngles.x = Mathf.Clamp(eulerAngles.x + rotationDelta.y, toAngleZ, fromAngleZ);
			CameraRotation = Quaternion.Euler(eulerAngles);
		}
	}

	private void SpinCameraRotation(float direction, float speed, ref Quaternion CameraRotation)
	{
		Vector3 eulerAngles = CameraRotation.eulerAngles;
		eulerAngles.y += direction * speed * Time.deltaTime;
		CameraRotation = Quaternion.Euler(eulerAngles);
	}

	public void SetSquadronCameraToPosition(int position)
	{
		SquadronCameraRotation = Quaternion.Euler(SquadronCameraRotation.eulerAngles.x, SquadronYAngles[position], SquadronCameraRotation.eulerAngles.z);
	}

	private void Update()
	{
		if (CurrentScreen == Screen.Camera1)
		{
			// Before Initialize, the squadron view logs the dictionary size instead of rotating.
			if (!Activators.ContainsKey(CurrentScreenValue))
			{
				Debug.Log("Activators size = " + Activators.Count);
			}
			else
			{
				RotateCameraTo(Activators[CurrentScreenValue].transform, SquadronCameraRotation);
			}
		}
		else if (CurrentScreen == Screen.Camera2)
		{
			// Holding X spins the single view in the rotor's direction and at its slow speed,
			// unless a menu or the help screen is open.
			if (!MenuController.IsMenuOpen() && !MenuController.IsF1HelpOpen())
			{
				if (Input.GetKey(KeyCode.X))
				{
					SpinCameraRotation(HangarHUD.Ref.GetSingleModelRotorRotationDir(), StopRotorScript.SlowRotationSpeed, ref SingleCameraRotation);
				}
			}
			// Zoom moves the camera's first child along local z, while rotation turns the camera
			// object itself.
			ZoomCameraTo(Activators[CurrentScreenValue].transform, SingleCameraZoom);
			RotateCameraTo(Activators[CurrentScreenValue].transform, SingleCameraRotation);
		}
	}

	public int HelicopterIndexWeLookingAt()
	{
		if (CurrentScreen == Screen.Camera1)
		{
			// Returns the first helicopter whose range strictly contains the yaw: (30, 60) matches
			// 45 but not 30. It returns -1 when nothing matches or the squadron view is not
			// active.
			for (int i = 0; i < SquadronHelicopterAngles.Length; i++)
			{
				Vector2 angleRange = SquadronHelicopterAngles[i];
				if (SquadronCameraRotation.eulerAngles.y > angleRange.x)
				{
					if (SquadronCameraRotation.eulerAngles.y < angleRange.y)
					{
						return i;
					}
				}
			}
			return -1;
		}
		return -1;
	}

	private void RotateCameraTo(Transform cameraTransform, Quaternion CameraRotation)
	{
		if (cameraTransform.rotation != CameraRotation)
		{
			// t = cameraLerpSpeed * deltaTime; at 15 and 60 fps that is 0.25, closing a quarter of
			// the remaining angle each frame.
			cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation, CameraRotation, cameraLerpSpeed * Time.deltaTime);
		}
	}

	private void ZoomCameraTo(Transform cameraTransform, float CurrentZoom)
	{
		Transform child = cameraTransform.GetChild(0);
		child.SetLocalPositionZ(Mathf.Lerp(child.localPosition.z, CurrentZoom, ZoomSpeed * Time.deltaTime));
	}

	private void OnAerodromeStateChanged(AerodromeInitializator instance, AerodromeInitializator.State state)
	{
	}

	public void Initialize(AerodromeInitializator instance)
	{
		// Clearing first lets Initialize run again without Add throwing on duplicate keys.
		Activators.Clear();
		Activators.Add(Screen.Menu, defaultCamera.gameObject);
		Activators.Add(Screen.Camera1, HangarDescriptor.Instance.SquadCamera);
		Activators.Add(Screen.Camera2, HangarDescriptor.Instance.SingleCamera);
		Activators.Add(Screen.Camera3, HangarDescriptor.Instance.PlayCamera);
		Activators[Screen.Menu].SetActiveWithTest(true);
		Activators[Screen.Camera1].SetActiveWithTest(false);
		Activators[Screen.Camera2].SetActiveWithTest(false);
		Activators[Screen.Camera3].SetActiveWithTest(false);
		AerodromeCamera = Activators[Screen.Menu];
	}

	private IEnumerator DoVanishCurtain(Action<Screen> callback, Screen screen)
	{
		yield return null;
		// Each fade takes half of CurtainTime, so a full curtain switch lasts about CurtainTime:
		// 0.5 s in and 0.5 s out at the default of 1.
		float time = 0.5f * CurtainTime;
		float alpha = 0f;
		while (alpha < 1f)
		{
			Curtain.color = Curtain.color.ChangeAlpha(1f - alpha);
			yield return null;
			alpha += Time.deltaTime / time;
		}
		// Pins alpha at exactly 0, because the loop exits without writing its final value.
		Curtain.color = Curtain.color.ChangeAlpha(0f);
		yield return null;
		if (callback != null)
		{
			callback(screen);
		}
	}

	private IEnumerator DoAppearanceCurtain(Action<Screen> callback, Screen screen)
	{
		yield return null;
		float time = 0.5f * CurtainTime;
		float alpha = 0f;
		while (alpha < 1f)
		{
			Curtain.color = Curtain.color.ChangeAlpha(alpha);
			yield return null;
			alpha += Time.deltaTime / time;
		}
		Curtain.color = Curtain.color.ChangeAlpha(1f);
		yield return null;
		if (callback != null)
		{
			callback(screen);
		}
	}
}
