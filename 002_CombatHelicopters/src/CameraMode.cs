/*
 * Switches a helicopter camera between a plain chase view, a HUD cockpit view and an ATGM sight
 * view. The HUD and ATGM views each have a far and a close field of view. Every switch moves
 * CameraOffset, sets the field of view and records the new mode in _mode, so the next switch knows
 * which overlay to turn off first. The ATGM view also drives a day or night post-process object
 * and behaviours looked up for the helicopter given to SetParameters; until then, default
 * parameters are used.
 */
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using UnityEngine;
using CombatHelicopters.Cameras;
using JEM.Unity.Common;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HUD;
using Beebyte.Obfuscator;
using UnityEngine.Serialization;

[SkipRename]
public class CameraMode : MonoBehaviour
{
    [SkipRename]
    [FormerlySerializedAs("simpleOffset")]
    public Vector3 SimpleOffset = new Vector3(0, 1.9f, -17f);
	
    [SkipRename]
    [FormerlySerializedAs("hudOffset")]
    public Vector3 HUDOffset = new Vector3(0, 1f, 10f);
   
    [SkipRename]
    [FormerlySerializedAs("atgmOffset")]
    public Vector3 ATGMOffset = new Vector3(0, 1f, 10f);
   
    [SkipRename]
    [FormerlySerializedAs("cameraOffset")]
    public Transform CameraOffset;
   
    [SkipRename]
    [FormerlySerializedAs("hudComponents")]
    public MonoBehaviour[] HUDComponents;

    private Camera _camera;
    private ATGMPostProcessHelper _atgmPostProcess;
    /// <summary>
    /// Replaced by a fresh lookup on each SetATGMComponents call once a helicopter is known;
    /// otherwise the last lookup is reused.
    /// </summary>
    private HelicopterPostEffects.ATGMParameters _lastATGMParameters = new HelicopterPostEffects.ATGMParameters();

    private EnhancedHelicopterInfo _helicopterInfo;
	private CameraModeType _mode;
    /// <summary>
    /// Stored by the last ATGM switch for ToggleATGMmode; null until an ATGM view has been applied.
    /// </summary>
    private ISpecialViewArmament _ATGMSettings;
	private AudioLowPassFilter _lowPassFilter;

    /// <summary>
    /// Awake sets it to true, so the first toggle goes to the close view.
    /// </summary>
    public bool IsFarView { get; private set; }

    private void Awake() {
	    IsFarView = true;
	    
	    _camera = GetComponent<Camera>();
	    
	    var atgmPrefab = Battlefield.IsNightMap()
		    ? JEMSingletonBehaviour<PhotonLauncher>.Instance.atgmPostProcessNightPrefab
		    : JEMSingletonBehaviour<PhotonLauncher>.Instance.atgmPostProcessDayPrefab;
	    
        // The copy is parented to the camera and activated, then its helper is switched off so the
        // effect stays hidden until the ATGM view asks for it.
        var go = Instantiate(atgmPrefab, transform);
        go.SetActive(true);


        _atgmPostProcess = go.GetComponent<ATGMPostProcessHelper>();
        if (_atgmPostProcess != null)
            _atgmPostProcess.SetActiveState(false);

        // The filter is added when missing, then kept off with a 3000 Hz cutoff until a HUD view
        // enables it.
        _lowPassFilter = GetComponent<AudioLowPassFilter>();
        if( _lowPassFilter == null)
        {
	        _lowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
        }
        _lowPassFilter.enabled = false;
        _lowPassFilter.cutoffFrequency = 3000;
    }
    private void DisableLowPassFilter() {
        if (_lowPassFilter != null)
            _lowPassFilter.enabled = false;
    }

    private void EnableLowPassFilter() {
        if (_lowPassFilter != null)
            _lowPassFilter.enabled = true;
    }
    
    
	public void CameraModeSimple(in float fovSimple)
    {   
        // The overlay undone depends on the mode recorded before this call; from Default nothing
        // is toggled.
        DisableLowPassFilter();

        switch (_mode)
        {
            case CameraModeType.HUD:
                SetHudComponents(false);
                break;
            case CameraModeType.ATGM:
                SetATGMComponents(false);
                break;
        }

        CameraOffset.localPosition = SimpleOffset;
	    _camera.fieldOfView = fovSimple;
        _mode = CameraModeType.Default;
	}

    public void CameraModeHUDFar(in Vector3 relative, in float fovFar)
    {
        // Both HUD views muffle audio; the ATGM views leave the filter as it was.
        EnableLowPassFilter();
        _camera.fieldOfView = fovFar;
        SetHUDBaseParams(relative);
        IsFarView = true;
    }

    public void CameraModeHUDClose(in Vector3 relative, in float fovClose)
    {
        EnableLowPassFilter();
        _camera.fieldOfView = fovClose;
        SetHUDBaseParams(relative);
        IsFarView = false;
    }

    /// <summary>
    /// Example: with IsFarView true, the close view is applied with fovClose and IsFarView becomes
    /// false, so the next call returns to fovFar.
    /// </summary>
    public void ToggleHUDMode(in Vector3 relative, in float fovFar, in float fovClose)
    {
        if (IsFarView)
            CameraModeHUDClose(relative, fovClose);
        else
            CameraModeHUDFar(relative, fovFar);
    }

    private void SetHUDBaseParams(in Vector3 relative)
    {
        // ATGM teardown may disable the HUD components, so it runs before they are switched on.
        if (_mode == CameraModeType.ATGM)
        {
            SetATGMComponents(false);
        }

        SetHudComponents(true);

        CameraOffset.localPosition = relative;
        _mode = CameraModeType.HUD;
    }

    private void SetHudComponents(in bool hudEnabled)
    {
        foreach (var hudComponent in HUDComponents)
        {
            hudComponent.enabled = hudEnabled;
        }
    }


    public void CameraModeATGMClose(in ISpecialViewArmament viewSettings, in float fovClose)
    {
        SetATGMBaseParams(viewSettings);
        _camera.fieldOfView = fovClose;
        IsFarView = false;
    }

    public void CameraModeATGMFar(in ISpecialViewArmament viewSettings, in float fovFar)
    {
        SetATGMBaseParams(viewSettings);
        _camera.fieldOfView = fovFar;
        IsFarView = true;
    }

    /// <summary>
    /// Needs an earlier CameraModeATGMClose or CameraModeATGMFar call to supply the stored
    /// settings.
    /// </summary>
    public void ToggleATGMmode(in float fovFar, in float fovClose)
    {
        if (IsFarView)
            CameraModeATGMClose(_ATGMSettings, fovClose);
        else
            CameraModeATGMFar(_ATGMSettings, fovFar);
    }

    private void SetATGMBaseParams(in ISpecialViewArmament viewSettings)
    {
        _ATGMSettings = viewSettings;
        // The HUD components go off here, but SetATGMComponents may switch them back on in its
        // grayscale or night-map branch.
        if (_mode == CameraModeType.HUD)
        {
            SetHudComponents(false);
        }

        var enableFilters = _ATGMSettings.TurnFiltersIfNeeded;

        SetATGMComponents(true, enableFilters);
        CameraOffset.localPosition = ATGMOffset;
        _mode = CameraModeType.ATGM;
    }

    private void SetATGMComponents(in bool atgmEnabled, in bool enableFilters = false)
    {
	    if (_helicopterInfo != null)
	    {
		    _lastATGMParameters = JEMSingletonBehaviour<HelicopterPostEffects>
			    .GetInstance()
			    .GetATGMComponents(_helicopterInfo);
	    }

	    // In grayscale, the post-process shows only when enabling with filters, and the HUD
	    // components follow atgmEnabled only when filters are off.
	    if (_lastATGMParameters.IsGrayscale)
	    {
		    if (_atgmPostProcess != null)
		    {
			    _atgmPostProcess.SetActiveState(atgmEnabled && enableFilters);
		    }
		    else
		    {
			    Debug.LogError("No GrayscaleEffect found on camera for ATGM!", this);
		    }
		    if (!enableFilters)
			    SetHudComponents(atgmEnabled);
        } else
        {
	        // Non-grayscale parameters on a day map change only the behaviours below.
	        if(Battlefield.IsNightMap())
	        {
		        SetHudComponents(atgmEnabled);
		        if (_atgmPostProcess != null)
		        {
			        _atgmPostProcess.SetActiveState(atgmEnabled && enableFilters);
		        }
	        }
        }
        
        // Behaviours, when present, follow the same rule as the post-process.
        _lastATGMParameters.Behaviours?.SetBehavioursState(atgmEnabled && enableFilters);
    }
    
    public void SetParameters(in EnhancedHelicopterInfo helicopterInfo)
    {
        // Teardown runs before the new info is stored, so the outgoing helicopter's parameters
        // switch its effects off.
        SetHudComponents(false);
        SetATGMComponents(false);
        _helicopterInfo = helicopterInfo;
    }
}
