/*
 * Switches a camera between three views (a default chase view, a HUD view and an ATGM sight view)
 * by moving the cameraOffset transform, setting the field of view, and toggling HUD behaviours, an
 * audio low-pass filter and the post-effect behaviours chosen for the current helicopter. The
 * private mode field records the current view, so each switch first turns off what the previous
 * view enabled. IsFarView tracks the zoom level inside the HUD and ATGM views, and the Toggle
 * methods flip it. Until SetParameters stores a HelicopterInfo, SetATGMComponents reuses
 * LastATGMParameters, which starts as a non-grayscale set with no copied behaviours.
 */
using Beebyte.Obfuscator;
using UnityEngine;

[SkipRename]
public class CameraMode : MonoBehaviour
{
	[SkipRename]
	public Transform cameraOffset;
	[SkipRename]
	public MonoBehaviour[] hudComponents;

	[SkipRename]
	public Vector3 simpleOffset = new Vector3(0f, 1.9f, -17f);

	[SkipRename]
	public Vector3 hudOffset = new Vector3(0f, 1f, 10f);

	[SkipRename]
	public Vector3 atgmOffset = new Vector3(0f, 1f, 10f);

	private HelicopterInfo HeliInfo;

	private CameraMode.Mode mode;

	private ISpecialViewArmament ATGMSettings;

	private AudioLowPassFilter lowPassFilter;

	private HelicopterPostEffects.ATGMParameters LastATGMParameters = new HelicopterPostEffects.ATGMParameters();

	public bool IsFarView { get; private set; }

	private void Awake()
	{
		IsFarView = true;
		// Reuses an existing filter or adds one. It starts disabled with a 3000 Hz cutoff. The HUD
		// views enable it and CameraModeSimple disables it, while the ATGM views leave it as they
		// find it.
		lowPassFilter = base.GetComponent<AudioLowPassFilter>();
		if (lowPassFilter == null)
		{
			lowPassFilter = base.gameObject.AddComponent<AudioLowPassFilter>();
		}
		lowPassFilter.enabled = false;
		lowPassFilter.cutoffFrequency = 3000f;
	}

	private void DisableLowPassFilter()
	{
		if (lowPassFilter != null)
		{
			lowPassFilter.enabled = false;
		}
	}

	private void EnableLowPassFilter()
	{
		if (lowPassFilter != null)
		{
			lowPassFilter.enabled = true;
		}
	}

	public void CameraModeSimple(float fovSimple)
	{
		DisableLowPassFilter();
		// Turns off whatever the previous view switched on before moving to the default view.
		if (mode == CameraMode.Mode.ATGM)
		{
			SetATGMComponents(false, false);
		}
		else if (mode == CameraMode.Mode.HUD)
		{
			SetHudComponents(false);
		}
		cameraOffset.localPosition = simpleOffset;
		base.GetComponent<Camera>().fieldOfView = fovSimple;
		mode = CameraMode.Mode.Default;
	}

	public void CameraModeHUDFar(Vector3 relative, float fovFar)
	{
		EnableLowPassFilter();
		base.GetComponent<Camera>().fieldOfView = fovFar;
		this.SetHUDBaseParams(relative);
		IsFarView = true;
	}

	public void CameraModeHUDClose(Vector3 relative, float fovClose)
	{
		EnableLowPassFilter();
		base.GetComponent<Camera>().fieldOfView = fovClose;
		this.SetHUDBaseParams(relative);
		IsFarView = false;
	}

	/// <summary>
	/// IsFarView starts true in Awake, so the first toggle goes to the close view. Both branches
	/// pass through SetHUDBaseParams.
	/// </summary>
	public void ToggleHUDMode(Vector3 relative, float fovFar, float fovClose)
	{
		if (IsFarView)
		{
			this.CameraModeHUDClose(relative, fovClose);
		}
		else
		{
			this.CameraModeHUDFar(relative, fovFar);
		}
	}

	private void SetHUDBaseParams(Vector3 relative)
	{
		// When coming from the ATGM view, its effects are turned off before the HUD components are
		// enabled.
		if (mode == CameraMode.Mode.ATGM)
		{
			SetATGMComponents(false, false);
		}
		SetHudComponents(true);
		cameraOffset.localPosition = relative;
		mode = CameraMode.Mode.HUD;
	}

	/// <summary>
	/// Both hudComponents and every entry in it must be non-null, or this loop throws.
	/// </summary>
	private void SetHudComponents(bool enabled)
	{
		MonoBehaviour[] array = hudComponents;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].enabled = enabled;
		}
	}

	public void CameraModeATGMClose(ISpecialViewArmament viewSettings, float fovClose)
	{
		this.SetATGMBaseParams(viewSettings);
		base.GetComponent<Camera>().fieldOfView = fovClose;
		IsFarView = false;
	}

	public void CameraModeATGMFar(ISpecialViewArmament viewSettings, float fovFar)
	{
		this.SetATGMBaseParams(viewSettings);
		base.GetComponent<Camera>().fieldOfView = fovFar;
		IsFarView = true;
	}

	/// <summary>
	/// Passes the ATGMSettings stored by the last CameraModeATGMClose or CameraModeATGMFar call, so
	/// one of those must have run first.
	/// </summary>
	public void ToggleATGMmode(float fovFar, float fovClose)
	{
		if (IsFarView)
		{
			this.CameraModeATGMClose(ATGMSettings, fovClose);
		}
		else
		{
			this.CameraModeATGMFar(ATGMSettings, fovFar);
		}
	}

	private void SetATGMBaseParams(ISpecialViewArmament viewSettings)
	{
		ATGMSettings = viewSettings;
		if (mode == CameraMode.Mode.HUD)
		{
			SetHudComponents(false);
		}
		// Post-effect filters are requested only when the armament's TurnFiltersIfNeeded is true.
		this.SetATGMComponents(true, ATGMSettings.TurnFiltersIfNeeded);
		cameraOffset.localPosition = atgmOffset;
		mode = CameraMode.Mode.ATGM;
	}

	/// <summary>
	/// For a grayscale (special infrared) helicopter, GrayscaleEffect is on only when both flags
	/// are true, and HUD components follow enabled only when filters are off. On a night map a
	/// non-grayscale helicopter's HUD follows enabled. For example, enabled=true and
	/// enableFilters=false on a grayscale helicopter gives grayscale off, HUD on and behaviours
	/// off.
	/// </summary>
	private void SetATGMComponents(bool enabled, bool enableFilters = false)
	{
		if (HeliInfo != null)
		{
			LastATGMParameters = Singleton<HelicopterPostEffects>.Instance.GetATGMComponents(HeliInfo);
		}
		if (LastATGMParameters.IsGrayscale)
		{
			GrayscaleEffect component = base.GetComponent<GrayscaleEffect>();
			if (component != null)
			{
				component.enabled = (enabled && enableFilters);
			}
			else
			{
				Debug.LogError("No GrayscaleEffect found on camera for ATGM!");
			}
			if (!enableFilters)
			{
				this.SetHudComponents(enabled);
			}
		}
		else if (Battlefield.IsNightMap())
		{
			this.SetHudComponents(enabled);
		}
		LastATGMParameters.Behaviours.SetBehavioursState(enabled && enableFilters);
	}

	public void SetParameters(HelicopterInfo hinfo)
	{
		// Effects are turned off using the previous HeliInfo before the new one is stored, so the
		// old helicopter's set is the one disabled. mode itself is not reset.
		this.SetHudComponents(false);
		SetATGMComponents(false, false);
		HeliInfo = hinfo;
	}

	[SkipRename]
	private enum Mode
	{
		Default,
		HUD,
		ATGM
	}
}
