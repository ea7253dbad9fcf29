/*
 * Screenshot mode, toggled by pressing LeftShift while RightShift is held. It freezes time, finds
 * a ModelBehaviour and the MainCamera-tagged camera, and keeps the camera aimed at the model.
 * Arrow keys orbit the camera and keypad plus and minus move it closer or farther. Keypad Enter
 * saves a PNG into a Screenshots folder.
 */
using System;
using System.IO;
using CombatHelicopters.Common;
using UnityEngine;

public class ScreenshotController : MonoBehaviour
{
	// Private Variables
	private Camera mainHelicopterCamera;
	private ModelBehaviour helicopter;
	private bool modeEnabled = false;

	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
		// RightShift must already be held when LeftShift goes down, so the reverse order does
		// nothing.
		if (Input.GetKeyDown(KeyCode.LeftShift) && Input.GetKey(KeyCode.RightShift))
		{
			if (this.modeEnabled)
				this.ScreenShotModeDisabled();
			else
				this.ScreenShotModeEnabled();
		}
		if (this.modeEnabled)
			this.ScreenShotModeCameraControls();
	}

	private void LateUpdate()
	{
		if (!this.modeEnabled)
			return;
		// A Unity object converts to false when it is null or destroyed, so a vanished model or
		// camera skips the aiming.
		if (!(bool) ((UnityEngine.Object) this.helicopter) || !(bool) ((UnityEngine.Object) this.mainHelicopterCamera))
			return;
		// Aiming again after all Update calls makes the camera end the frame facing the model.
		this.mainHelicopterCamera.transform.LookAt(this.helicopter.transform);
	}

	private void ScreenShotModeEnabled()
	{
		// With timeScale at 0, time-based motion stops, but Update still runs, so the controls
		// keep working.
		Time.timeScale = 0.0f;
		this.modeEnabled = true;
		this.helicopter = UnityEngine.Object.FindObjectOfType<ModelBehaviour>();
		GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		// If no camera is found, mainHelicopterCamera keeps its earlier value, which is null on
		// first use, and the controls do nothing.
		if (!((UnityEngine.Object) mainCamera != (UnityEngine.Object) null) || !(bool) ((UnityEngine.Object) mainCamera.GetComponent<Camera>()))
			return;
		this.mainHelicopterCamera = mainCamera.GetComponent<Camera>();
	}

	private void ScreenShotModeDisabled()
	{
		// The scale is always restored to 1, whatever it was before the mode started.
		Time.timeScale = 1f;
		this.modeEnabled = false;
	}

	private void ScreenShotModeCameraControls()
	{
		if (!(bool) ((UnityEngine.Object) this.helicopter) || !(bool) ((UnityEngine.Object) this.mainHelicopterCamera))
			return;
		this.mainHelicopterCamera.transform.LookAt(this.helicopter.transform);
		// Holding LeftControl pivots the camera around itself, turning in place. Otherwise it
		// orbits the model.
		Vector3 position = !Input.GetKey(KeyCode.LeftControl) ? this.helicopter.transform.position : this.mainHelicopterCamera.transform.position;
		if (Input.GetKey(KeyCode.LeftArrow))
			this.mainHelicopterCamera.transform.RotateAround(position, Vector3.up, 2f);
		if (Input.GetKey(KeyCode.RightArrow))
			this.mainHelicopterCamera.transform.RotateAround(position, Vector3.down, 2f);
		if (Input.GetKey(KeyCode.UpArrow))
			this.mainHelicopterCamera.transform.RotateAround(position, Vector3.Cross(Vector3.up, this.helicopter.transform.position - this.mainHelicopterCamera.transform.position), 2f);
		if (Input.GetKey(KeyCode.DownArrow))
			this.mainHelicopterCamera.transform.RotateAround(position, Vector3.Cross(Vector3.down, this.helicopter.transform.position - this.mainHelicopterCamera.transform.position), 2f);
		if (Input.GetKey(KeyCode.KeypadPlus))
			this.mainHelicopterCamera.transform.position += Vector3.Normalize(this.helicopter.transform.position - this.mainHelicopterCamera.transform.position) * 0.2f;
		if (Input.GetKey(KeyCode.KeypadMinus))
			this.mainHelicopterCamera.transform.position -= Vector3.Normalize(this.helicopter.transform.position - this.mainHelicopterCamera.transform.position) * 0.2f;
		if (!Input.GetKeyDown(KeyCode.KeypadEnter))
			return;
		// The folder is relative, so it is resolved against the process working directory.
		if (!Directory.Exists("Screenshots"))
			Directory.CreateDirectory("Screenshots");
		// The name holds the date and the time to the millisecond. Dots and slashes are turned into dashes so the date format
		// cannot create extra path separators.
		DateTime now = DateTime.Now;
		string path = "Screenshots/" + ("Heliborne Screenshot" + now.ToShortDateString()).Replace('.', '-').Replace('/', '-') + " " + now.ToString("HH-mm-ss-fff") + ".png";
		// Unity writes the file after the frame finishes rendering, not during this call.
		UnityEngine.ScreenCapture.CaptureScreenshot(path);
	}
}
